// The Outlook stand-in's explorer window (see Outlook.cs): its command bars as rows of buttons,
// the current folder, which the list of folders changes, and its items one line each; the Delete
// key deletes the selected appointments. Changes made on other threads reach it through
// BeginInvoke.
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace Outlook
{
    internal class ExplorerWindow : Form
    {
        readonly Explorer explorer;
        readonly FlowLayoutPanel bars = new FlowLayoutPanel();
        readonly ComboBox folders = new ComboBox();
        readonly ListBox items = new ListBox();
        object[] shown = new object[0];
        MAPIFolder[] listed = new MAPIFolder[0];
        bool filling;
        int pending;

        internal ExplorerWindow(Explorer explorer)
        {
            this.explorer = explorer;
            Text = "Outlook (stand-in)";
            Size = new Size(720, 480);
            bars.Dock = DockStyle.Top;
            bars.AutoSize = true;
            bars.FlowDirection = FlowDirection.TopDown;
            folders.Dock = DockStyle.Top;
            folders.DropDownStyle = ComboBoxStyle.DropDownList;
            folders.SelectionChangeCommitted += (s, e) => explorer.CurrentFolder = listed[folders.SelectedIndex];
            items.Dock = DockStyle.Fill;
            items.SelectionMode = SelectionMode.MultiExtended;
            items.SelectedIndexChanged += (s, e) => SelectionChanged();
            items.KeyDown += (s, e) => { if (e.KeyCode == Keys.Delete) DeleteSelection(); };
            Controls.Add(items);
            Controls.Add(folders);
            Controls.Add(bars);
            Load += (s, e) => Fill();
            Activated += (s, e) => explorer.OnActivate();
        }

        internal void RefreshLater()
        {
            try
            {
                if (IsHandleCreated && !IsDisposed && Interlocked.Exchange(ref pending, 1) == 0)
                {
                    BeginInvoke((MethodInvoker)Fill);
                }
            }
            catch (InvalidOperationException)
            {
                // The window is closing.
            }
        }

        void Fill()
        {
            pending = 0;
            while (bars.Controls.Count > 0)
            {
                bars.Controls[0].Dispose();
            }
            CommandBar[] all;
            lock (explorer.CommandBars.List)
            {
                all = explorer.CommandBars.List.ToArray();
            }
            foreach (CommandBar bar in all)
            {
                FlowLayoutPanel row = new FlowLayoutPanel();
                row.AutoSize = true;
                CommandBarButton[] buttons;
                lock (explorer.CommandBars.List)
                {
                    buttons = bar.Controls.List.ToArray();
                }
                foreach (CommandBarButton command in buttons)
                {
                    Button button = new Button();
                    button.Text = command.Caption;
                    button.AutoSize = true;
                    button.Click += (s, e) => command.Execute();
                    row.Controls.Add(button);
                }
                bars.Controls.Add(row);
            }
            MAPIFolder current = explorer.CurrentFolder;
            listed = current.Store.AllFolders();
            shown = current.Items.Snapshot();
            filling = true;
            folders.Items.Clear();
            foreach (MAPIFolder folder in listed)
            {
                folders.Items.Add(folder.Name);
            }
            folders.SelectedIndex = Array.IndexOf(listed, current);
            items.BeginUpdate();
            items.Items.Clear();
            foreach (object item in shown)
            {
                items.Items.Add(Describe(item));
            }
            items.EndUpdate();
            filling = false;
        }

        void SelectionChanged()
        {
            if (filling)
            {
                return;
            }
            object[] selected = new object[items.SelectedIndices.Count];
            for (int i = 0; i < selected.Length; i++)
            {
                selected[i] = shown[items.SelectedIndices[i]];
            }
            explorer.Select(selected);
        }

        void DeleteSelection()
        {
            // Only appointments in the selection are deleted here, and contacts are skipped; in
            // Outlook, the Delete key deletes every kind of selected item.
            foreach (object item in explorer.Selection)
            {
                AppointmentItem appointment = item as AppointmentItem;
                if (appointment != null)
                {
                    appointment.Delete();
                }
            }
        }

        static string Describe(object item)
        {
            AppointmentItem appointment = item as AppointmentItem;
            if (appointment != null)
            {
                return appointment.Start.ToString("g") + "  " + appointment.Subject;
            }
            ContactItem contact = (ContactItem)item;
            return contact.FullName + "  " + contact.Email1Address;
        }
    }
}
