// Stand-in for Office's command bars (Microsoft.Office.Core) as the Outlook stand-in's explorer
// shows them: bars of buttons with a caption and a Click event. Only what GarsaNix calls.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
    public delegate void CommandBarButtonClickHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public class CommandBars
    {
        internal readonly List<CommandBar> List = new List<CommandBar>();
        internal event Action Changed;

        /// <summary>The bar of that name; like the host's, it throws when there is none.</summary>
        public CommandBar this[object Index]
        {
            get
            {
                lock (List)
                {
                    CommandBar bar = List.Find(b => b.Name == (string)Index);
                    if (bar == null)
                    {
                        throw new ArgumentException("No command bar named " + Index);
                    }
                    return bar;
                }
            }
        }

        public CommandBar Add(object Name, object Position, object MenuBar, object Temporary)
        {
            CommandBar bar = new CommandBar(this, (string)Name);
            lock (List)
            {
                List.Add(bar);
            }
            OnChanged();
            return bar;
        }

        internal void OnChanged()
        {
            Changed?.Invoke();
        }
    }

    public class CommandBar
    {
        internal readonly CommandBars Owner;
        internal readonly string Name;

        internal CommandBar(CommandBars owner, string name)
        {
            Owner = owner;
            Name = name;
            Controls = new CommandBarControls(this);
        }

        public CommandBarControls Controls { get; }

        public void Delete()
        {
            lock (Owner.List)
            {
                Owner.List.Remove(this);
            }
            Owner.OnChanged();
        }
    }

    public class CommandBarControls
    {
        internal readonly List<CommandBarButton> List = new List<CommandBarButton>();
        readonly CommandBar bar;

        internal CommandBarControls(CommandBar bar)
        {
            this.bar = bar;
        }

        /// <summary>Adds a button at the end of the bar; the stand-in's bars hold buttons only.</summary>
        public CommandBarButton Add(object Type, object Id, object Parameter, object Before, object Temporary)
        {
            CommandBarButton button = new CommandBarButton(bar.Owner);
            lock (bar.Owner.List)
            {
                List.Add(button);
            }
            bar.Owner.OnChanged();
            return button;
        }
    }

    public class CommandBarButton
    {
        readonly CommandBars owner;
        string caption = "";

        internal CommandBarButton(CommandBars owner)
        {
            this.owner = owner;
        }

        public event CommandBarButtonClickHandler Click;

        public string Caption
        {
            get { return caption; }
            set { caption = value; owner.OnChanged(); }
        }

        /// <summary>Raises Click, as a press of the button does; a handler's exception goes to the console.</summary>
        public void Execute()
        {
            bool cancel = false;
            Outlook.Host.Call(() => Click?.Invoke(this, ref cancel));
        }
    }
}
