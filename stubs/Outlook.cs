// Stand-in for the Outlook object model, the host that loads GarsaNix. One in-memory store per
// Application: a root folder with the default Calendar, Contacts and Deleted Items, folders of
// appointments and contacts, and the events the add-in hooks. Written from the add-in's calls;
// it holds what GarsaNix and its start call and what a test does in the host's place, no more.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Office.Core;

namespace Outlook
{
    public enum OlBusyStatus { olFree = 0, olBusy = 2 }

    /// <summary>Not [Flags]: a combined mask prints as digits, which BdPostgres relies on.</summary>
    public enum OlDaysOfWeek
    {
        olSunday = 1, olMonday = 2, olTuesday = 4, olWednesday = 8, olThursday = 16, olFriday = 32, olSaturday = 64
    }

    public enum OlDefaultFolders { olFolderDeletedItems, olFolderCalendar, olFolderContacts }

    public enum OlImportance { olImportanceLow, olImportanceNormal, olImportanceHigh }

    public enum OlInspectorClose { olSave }

    public enum OlItemType { olAppointmentItem, olContactItem }

    public enum OlMeetingStatus { olNonMeeting, olMeeting }

    public enum OlRecurrenceType { olRecursDaily, olRecursWeekly, olRecursMonthly, olRecursMonthNth, olRecursYearly }

    public enum OlSensitivity { olNormal, olPrivate }

    public enum OlUserPropertyType { olText, olNumber, olDateTime }

    public delegate void ItemEventHandler(object Item);

    public delegate void CancelEventHandler(ref bool Cancel);

    public delegate void BeforeDeleteEventHandler(object Item, ref bool Cancel);

    public delegate void BeforeItemPasteEventHandler(ref object ClipboardContent, MAPIFolder Target, ref bool Cancel);

    /// <summary>As in Outlook, an add-in's handler that throws is written to the console and the host goes on.</summary>
    internal static class Host
    {
        internal static void Call(Action action)
        {
            try
            {
                action();
            }
            catch (System.Exception e)
            {
                Console.WriteLine("An add-in's handler failed: " + e);
            }
        }
    }

    public class Application
    {
        readonly NameSpace session;

        public Application()
        {
            Explorers = new Explorers();
            session = new NameSpace(this);
            Explorers.List.Add(new Explorer(session.Calendar));
        }

        public event Action Quit;

        public Explorers Explorers { get; }

        public NameSpace GetNamespace(string Type)
        {
            return session;
        }

        public Explorer ActiveExplorer()
        {
            lock (Explorers.List)
            {
                return Explorers.List.Count > 0 ? Explorers.List[0] : null;
            }
        }

        /// <summary>
        /// The host's loop: shows the explorer's window until it is closed, then raises the
        /// explorer's Close and the application's Quit, as Outlook does at exit.
        /// </summary>
        public void Run()
        {
            Explorer explorer = ActiveExplorer();
            using (ExplorerWindow window = new ExplorerWindow(explorer))
            {
                explorer.Window = window;
                System.Windows.Forms.Application.Run(window);
                explorer.Window = null;
            }
            Host.Call(explorer.OnClose);
            lock (Explorers.List)
            {
                Explorers.List.Remove(explorer);
            }
            Host.Call(() => Quit?.Invoke());
        }

        internal void Changed()
        {
            Explorer[] all;
            lock (Explorers.List)
            {
                all = Explorers.List.ToArray();
            }
            foreach (Explorer explorer in all)
            {
                explorer.Refresh();
            }
        }
    }

    public class Explorers
    {
        internal readonly List<Explorer> List = new List<Explorer>();

        public int Count
        {
            get { lock (List) { return List.Count; } }
        }
    }

    public interface _Explorer
    {
        MAPIFolder CurrentFolder { get; set; }
        Selection Selection { get; }
        void Activate();
    }

    /// <summary>
    /// The explorer: the current folder, the selection and the command bars, shown by its window
    /// while Application.Run runs. Copy and Paste do what the user's copy and paste do.
    /// </summary>
    public class Explorer : _Explorer
    {
        readonly List<object> selection = new List<object>();
        AppointmentItem[] clipboard = new AppointmentItem[0];
        MAPIFolder current;
        internal ExplorerWindow Window;

        internal Explorer(MAPIFolder folder)
        {
            current = folder;
            CommandBars = new CommandBars();
            CommandBars.Changed += Refresh;
        }

        public event Action Activate;
        public event Action Close;
        public event CancelEventHandler BeforeItemCopy;
        public event BeforeItemPasteEventHandler BeforeItemPaste;

        public CommandBars CommandBars { get; }

        public MAPIFolder CurrentFolder
        {
            get { return current; }
            set
            {
                current = value;
                Select(new object[0]);
                Refresh();
            }
        }

        public Selection Selection
        {
            get { lock (selection) { return new Selection(selection.ToArray()); } }
        }

        public void AddToSelection(object Item)
        {
            lock (selection)
            {
                selection.Add(Item);
            }
        }

        void _Explorer.Activate()
        {
            OnActivate();
        }

        /// <summary>Puts copies of the selected appointments on the clipboard unless BeforeItemCopy cancels.</summary>
        public void Copy()
        {
            bool cancel = false;
            Host.Call(() => BeforeItemCopy?.Invoke(ref cancel));
            if (cancel)
            {
                return;
            }
            List<AppointmentItem> copies = new List<AppointmentItem>();
            foreach (object item in Selection)
            {
                if (item is AppointmentItem)
                {
                    copies.Add(((AppointmentItem)item).Copy());
                }
            }
            clipboard = copies.ToArray();
        }

        /// <summary>
        /// Hands BeforeItemPaste a Selection of new copies of the clipboard and, unless it cancels,
        /// saves them into the target folder as they are then.
        /// </summary>
        public void Paste(MAPIFolder Target)
        {
            List<object> copies = new List<object>();
            foreach (AppointmentItem item in clipboard)
            {
                copies.Add(item.Copy());
            }
            object content = new Selection(copies.ToArray());
            bool cancel = false;
            Host.Call(() => BeforeItemPaste?.Invoke(ref content, Target, ref cancel));
            if (cancel)
            {
                return;
            }
            foreach (AppointmentItem copy in copies)
            {
                copy.Parent = Target;
                copy.Save();
            }
        }

        internal void Select(object[] items)
        {
            lock (selection)
            {
                selection.Clear();
                selection.AddRange(items);
            }
        }

        internal void OnActivate()
        {
            Host.Call(() => Activate?.Invoke());
        }

        internal void OnClose()
        {
            Close?.Invoke();
        }

        internal void Refresh()
        {
            ExplorerWindow window = Window;
            if (window != null)
            {
                window.RefreshLater();
            }
        }
    }

    public class Selection : IEnumerable
    {
        readonly object[] items;

        internal Selection(object[] items)
        {
            this.items = items;
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    /// <summary>Declared by the add-in for an inspector toolbar it never builds; nothing creates one.</summary>
    public class Inspector
    {
    }

    /// <summary>Declared by the add-in beside Inspector; nothing creates one.</summary>
    public class Inspectors
    {
    }

    public interface _NameSpace
    {
        MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);
        void Logon(object Profile, object Password, object ShowDialog, object NewSession);
        void Logoff();
    }

    /// <summary>The session and its store. Stores are found again by StoreID for CDO.</summary>
    public class NameSpace : _NameSpace
    {
        static readonly List<NameSpace> stores = new List<NameSpace>();
        internal readonly string Id = Guid.NewGuid().ToString("N").ToUpperInvariant();
        internal readonly MAPIFolder Calendar;
        internal readonly MAPIFolder Contacts;
        internal readonly MAPIFolder DeletedItems;
        readonly Application application;
        readonly MAPIFolder root;
        int lastEntry;

        internal NameSpace(Application application)
        {
            this.application = application;
            root = new MAPIFolder(this, null, "Mailbox");
            Calendar = root.Folders.Add("Calendar", OlDefaultFolders.olFolderCalendar);
            Contacts = root.Folders.Add("Contacts", OlDefaultFolders.olFolderContacts);
            DeletedItems = root.Folders.Add("Deleted Items", OlDefaultFolders.olFolderDeletedItems);
            lock (stores)
            {
                stores.Add(this);
            }
        }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            switch (FolderType)
            {
                case OlDefaultFolders.olFolderCalendar:
                    return Calendar;
                case OlDefaultFolders.olFolderContacts:
                    return Contacts;
                default:
                    return DeletedItems;
            }
        }

        /// <summary>The store is in memory and always open, so there is nothing to log on to.</summary>
        public void Logon(object Profile, object Password, object ShowDialog, object NewSession)
        {
        }

        public void Logoff()
        {
        }

        internal static NameSpace Open(string storeId)
        {
            lock (stores)
            {
                return stores.Find(s => s.Id == storeId);
            }
        }

        internal static MAPIFolder FolderOf(object item)
        {
            return ((IStoredItem)item).Folder;
        }

        /// <summary>Every folder of the store below its root, each followed by its own folders.</summary>
        internal MAPIFolder[] AllFolders()
        {
            List<MAPIFolder> all = new List<MAPIFolder>();
            AddFolders(root, all);
            return all.ToArray();
        }

        static void AddFolders(MAPIFolder folder, List<MAPIFolder> all)
        {
            foreach (MAPIFolder child in folder.Folders)
            {
                all.Add(child);
                AddFolders(child, all);
            }
        }

        internal object Find(string entryId)
        {
            foreach (MAPIFolder folder in AllFolders())
            {
                foreach (object item in folder.Items.Snapshot())
                {
                    if (((IStoredItem)item).EntryID == entryId)
                    {
                        return item;
                    }
                }
            }
            return null;
        }

        internal string NewEntryID()
        {
            return Id + Interlocked.Increment(ref lastEntry).ToString("X8");
        }

        /// <summary>
        /// Moves an item to the end of Deleted Items, then raises ItemRemove on the folder it left;
        /// from Deleted Items itself it goes for good.
        /// </summary>
        internal void Delete(object item)
        {
            MAPIFolder from = FolderOf(item);
            if (from == DeletedItems)
            {
                from.Items.Remove(item);
            }
            else if (from.Items.Take(item))
            {
                ((IStoredItem)item).Folder = DeletedItems;
                DeletedItems.Items.Put(item);
                from.Items.RaiseRemove();
            }
        }

        internal void Changed()
        {
            application.Changed();
        }
    }

    /// <summary>What the store needs of an appointment or a contact.</summary>
    internal interface IStoredItem
    {
        MAPIFolder Folder { get; set; }
        string EntryID { get; set; }
    }

    public class MAPIFolder
    {
        internal readonly NameSpace Store;

        internal MAPIFolder(NameSpace store, MAPIFolder parent, string name)
        {
            Store = store;
            Parent = parent;
            Name = name;
            Items = new Items(this, new List<object>());
            Folders = new Folders(this);
        }

        public string Name { get; }

        public object Parent { get; internal set; }

        public Items Items { get; }

        public Folders Folders { get; }

        public bool ShowAsOutlookAB { get; set; }

        public string StoreID
        {
            get { return Store.Id; }
        }

        /// <summary>Moves the folder under Deleted Items, or drops it when it is there already.</summary>
        public void Delete()
        {
            MAPIFolder from = (MAPIFolder)Parent;
            from.Folders.Take(this);
            if (from != Store.DeletedItems)
            {
                Parent = Store.DeletedItems;
                Store.DeletedItems.Folders.Put(this);
            }
            Store.Changed();
        }
    }

    public class Folders : IEnumerable
    {
        readonly MAPIFolder owner;
        readonly List<MAPIFolder> list = new List<MAPIFolder>();

        internal Folders(MAPIFolder owner)
        {
            this.owner = owner;
        }

        public MAPIFolder this[string Name]
        {
            get
            {
                lock (list)
                {
                    MAPIFolder folder = list.Find(f => f.Name == Name);
                    if (folder == null)
                    {
                        throw new ArgumentException("No folder named " + Name + " in " + owner.Name);
                    }
                    return folder;
                }
            }
        }

        public MAPIFolder Add(string Name, OlDefaultFolders Type)
        {
            MAPIFolder folder = new MAPIFolder(owner.Store, owner, Name);
            lock (list)
            {
                if (list.Exists(f => f.Name == Name))
                {
                    throw new ArgumentException("A folder named " + Name + " is in " + owner.Name + " already");
                }
                list.Add(folder);
            }
            owner.Store.Changed();
            return folder;
        }

        /// <summary>Enumerates a copy, so a folder may be deleted inside the loop.</summary>
        public IEnumerator GetEnumerator()
        {
            lock (list)
            {
                return list.ToArray().GetEnumerator();
            }
        }

        internal void Take(MAPIFolder folder)
        {
            lock (list)
            {
                list.Remove(folder);
            }
        }

        internal void Put(MAPIFolder folder)
        {
            lock (list)
            {
                list.Add(folder);
            }
        }
    }

    /// <summary>
    /// A folder's items, the same object each time, with their events; Restrict gives a detached
    /// copy that raises none. A Save made while this folder's ItemChange handler runs on the same
    /// thread raises no second ItemChange.
    /// </summary>
    public class Items
    {
        readonly MAPIFolder folder;
        readonly List<object> list;
        int cursor;
        int changingThread;

        internal Items(MAPIFolder folder, List<object> list)
        {
            this.folder = folder;
            this.list = list;
        }

        public event ItemEventHandler ItemAdd;
        public event ItemEventHandler ItemChange;
        public event Action ItemRemove;

        public int Count
        {
            get { lock (list) { return list.Count; } }
        }

        /// <summary>From 1, as in Outlook.</summary>
        public object this[int Index]
        {
            get { lock (list) { return list[Index - 1]; } }
        }

        public object Add(OlItemType Type)
        {
            if (Type == OlItemType.olContactItem)
            {
                return new ContactItem(folder);
            }
            return new AppointmentItem(folder);
        }

        public object GetFirst()
        {
            return At(cursor = 0);
        }

        public object GetNext()
        {
            return At(++cursor);
        }

        public object GetLast()
        {
            return At(cursor = Count - 1);
        }

        /// <summary>Takes a filter "[property] = value" on a user property.</summary>
        public Items Restrict(string Filter)
        {
            int close = Filter.IndexOf(']');
            int equals = Filter.IndexOf('=', close + 1);
            if (!Filter.StartsWith("[") || close < 0 || equals < 0)
            {
                throw new ArgumentException("Cannot read the filter " + Filter);
            }
            string name = Filter.Substring(1, close - 1);
            string value = Filter.Substring(equals + 1).Trim().Trim('\'', '"');
            List<object> found = new List<object>();
            foreach (object item in Snapshot())
            {
                AppointmentItem appointment = item as AppointmentItem;
                UserProperty property = appointment == null ? null : appointment.UserProperties[name];
                if (property != null && Convert.ToString(property.Value, System.Globalization.CultureInfo.InvariantCulture) == value)
                {
                    found.Add(item);
                }
            }
            return new Items(folder, found);
        }

        internal object[] Snapshot()
        {
            lock (list)
            {
                return list.ToArray();
            }
        }

        object At(int index)
        {
            lock (list)
            {
                return index >= 0 && index < list.Count ? list[index] : null;
            }
        }

        /// <summary>A new item is added and raises ItemAdd; a saved one raises ItemChange.</summary>
        internal void Save(object item)
        {
            IStoredItem stored = (IStoredItem)item;
            bool added = false;
            lock (list)
            {
                if (!list.Contains(item))
                {
                    stored.EntryID = stored.EntryID ?? folder.Store.NewEntryID();
                    list.Add(item);
                    added = true;
                }
            }
            if (added)
            {
                folder.Store.Changed();
                Host.Call(() => ItemAdd?.Invoke(item));
            }
            else if (changingThread != Thread.CurrentThread.ManagedThreadId)
            {
                folder.Store.Changed();
                changingThread = Thread.CurrentThread.ManagedThreadId;
                try
                {
                    Host.Call(() => ItemChange?.Invoke(item));
                }
                finally
                {
                    changingThread = 0;
                }
            }
        }

        internal void Put(object item)
        {
            lock (list)
            {
                list.Add(item);
            }
            folder.Store.Changed();
            Host.Call(() => ItemAdd?.Invoke(item));
        }

        internal bool Take(object item)
        {
            lock (list)
            {
                return list.Remove(item);
            }
        }

        internal void Remove(object item)
        {
            if (Take(item))
            {
                RaiseRemove();
            }
        }

        internal void RaiseRemove()
        {
            folder.Store.Changed();
            Host.Call(() => ItemRemove?.Invoke());
        }
    }

    public class UserProperties
    {
        readonly List<UserProperty> list = new List<UserProperty>();

        /// <summary>Null when the item has no property of that name.</summary>
        public UserProperty this[string Name]
        {
            get { lock (list) { return list.Find(p => p.Name == Name); } }
        }

        /// <summary>Gives the property of that name, made when the item has none yet.</summary>
        public UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields, object DisplayFormat)
        {
            lock (list)
            {
                UserProperty property = list.Find(p => p.Name == Name);
                if (property == null)
                {
                    property = new UserProperty(Name);
                    list.Add(property);
                }
                return property;
            }
        }

        public UserProperty Find(string Name, object Custom)
        {
            return this[Name];
        }

        internal UserProperties Copy()
        {
            UserProperties copy = new UserProperties();
            lock (list)
            {
                foreach (UserProperty property in list)
                {
                    copy.Add(property.Name, OlUserPropertyType.olText, null, null).Value = property.Value;
                }
            }
            return copy;
        }
    }

    public class UserProperty
    {
        internal readonly string Name;

        internal UserProperty(string name)
        {
            Name = name;
        }

        public object Value { get; set; }
    }

    public class Recipients
    {
        readonly List<Recipient> list = new List<Recipient>();

        public int Count
        {
            get { return list.Count; }
        }

        /// <summary>From 1, as in Outlook.</summary>
        public Recipient this[int Index]
        {
            get { return list[Index - 1]; }
        }

        /// <summary>The stand-in has no address book: each name stands as its own address.</summary>
        public bool ResolveAll()
        {
            return true;
        }

        internal void Set(string attendees)
        {
            list.Clear();
            foreach (string name in attendees.Split(';'))
            {
                if (name.Trim() != "")
                {
                    list.Add(new Recipient(name.Trim()));
                }
            }
        }
    }

    public class Recipient
    {
        internal Recipient(string address)
        {
            Address = address;
            Type = 1;
        }

        public string Address { get; }

        /// <summary>1 for a required attendee.</summary>
        public int Type { get; }
    }
}
