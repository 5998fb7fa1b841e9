using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Npgsql;
using Xunit;

// One server and one registry serve every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarsaNix.Tests
{
    /// <summary>
    /// Closes each message box the add-in shows, on whatever thread, and keeps its text, which
    /// Mono's message box holds in its field msgbox_text.
    /// </summary>
    static class Boxes
    {
        static readonly List<string> shown = new List<string>();
        static readonly HashSet<Form> closed = new HashSet<Form>();
        static readonly FieldInfo text = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic)
            .GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
        static Thread watcher;

        public static void Watch()
        {
            lock (shown)
            {
                if (watcher == null)
                {
                    watcher = new Thread(Close) { IsBackground = true };
                    watcher.Start();
                }
            }
        }

        static void Close()
        {
            while (true)
            {
                Thread.Sleep(50);
                Form[] forms;
                try
                {
                    forms = Application.OpenForms.Cast<Form>().ToArray();
                }
                catch (InvalidOperationException)
                {
                    continue;
                }
                foreach (Form form in forms.Where(f => f.GetType().Name == "MessageBoxForm" && f.IsHandleCreated && !closed.Contains(f)))
                {
                    lock (shown)
                    {
                        shown.Add((string)text.GetValue(form));
                    }
                    closed.Add(form);
                    form.BeginInvoke((MethodInvoker)form.Close);
                }
            }
        }

        /// <summary>The texts shown since the last call.</summary>
        public static List<string> Take()
        {
            lock (shown)
            {
                List<string> all = new List<string>(shown);
                shown.Clear();
                return all;
            }
        }
    }

    /// <summary>The server's tables, emptied and filled by the tests.</summary>
    static class Db
    {
        public const string DbDoc = "Host=localhost;Port=5433;Username=www-data;Database=dbdoc";
        public const string IpBox = "Host=localhost;Port=5433;Username=www-data;Database=ipbox";
        public static readonly int Today = new Utilitarios().retornaData(DateTime.Today);

        public static void Reset()
        {
            Exec(DbDoc, "truncate webcal_entry, webcal_entry_user, webcal_site_extras, webcal_entry_repeats, webcal_entry_repeats_not, " +
                "webcal_categories, webcal_sincro, webcal_asst, contacto, atributo_entidade, entidade, tipoentidade");
            Exec(IpBox, "truncate mailutilizador, mailaliases");
        }

        public static DataTable Query(string database, string sql, params object[] values)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(database))
            using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
                }
                DataTable table = new DataTable();
                new NpgsqlDataAdapter(command).Fill(table);
                return table;
            }
        }

        public static void Exec(string database, string sql, params object[] values)
        {
            Query(database, sql, values);
        }

        public static object Value(string sql, params object[] values)
        {
            DataTable table = Query(DbDoc, sql, values);
            return table.Rows.Count == 0 ? null : table.Rows[0][0];
        }

        public static string Status(int calId, string login)
        {
            return (string)Value("select cal_status from webcal_entry_user where cal_id = @p0 and cal_login = @p1", calId, login);
        }

        /// <summary>The mail server's users ana, bob, carl and dora, each at login@example.org.</summary>
        public static void MailUsers()
        {
            string[] names = { "ana", "Ana Silva", "bob", "Bob Boss", "carl", "Carl Chief", "dora", "Dora Head" };
            for (int i = 0; i < names.Length; i += 2)
            {
                Exec(IpBox, "insert into mailutilizador values (@p0, @p1, @p2, @p0)", names[i], names[i + 1], names[i] + "@example.org");
            }
        }

        public static void Assistant(string boss, string assistant, string permission)
        {
            Exec(DbDoc, "insert into webcal_asst values (@p0, @p1, @p2)", boss, assistant, permission);
        }

        /// <summary>An entry in owner's calendar, changed today, with status for owner.</summary>
        public static void Entry(int id, string owner, string createdBy, string name, int date, int time = 100000,
            int duration = 60, int priority = 1, string access = "P", string status = "O", int? group = null)
        {
            Exec(DbDoc, "insert into webcal_entry values (@p0, @p1, NULL, @p2, @p3, @p4, @p5, 80000, @p6, @p7, 'E', @p8, @p9, 'about ' || @p9)",
                id, group, createdBy, date, time, Today, duration, priority, access, name);
            Exec(DbDoc, "insert into webcal_entry_user values (@p0, @p1, @p2, NULL, NULL)", id, owner, status);
            Exec(DbDoc, "insert into webcal_site_extras values (@p0, 'Location', 2, 0, 0, 'Room ' || @p0)", id);
        }
    }

    /// <summary>The add-in's settings in the registry.</summary>
    static class Settings
    {
        public static void Clear()
        {
            using (RegistryKey software = Registry.CurrentUser.OpenSubKey("Software", true))
            {
                software.DeleteSubKeyTree("GarsaNix", false);
            }
        }

        public static void Store(string login)
        {
            Utilitarios u = new Utilitarios();
            u.setServerHKCU("localhost");
            u.setLoginHKCU(login);
            u.setAssistenteHKCU(login);
            u.setTimesincroHKCU("60");
            u.setEspacotempoHKCU("1");
        }
    }

    /// <summary>
    /// The host's part, as Outlook and the example play it: the Outlook stand-in with the add-in
    /// loaded into it, the toolbar's buttons pressed as the window presses them.
    /// </summary>
    public sealed class Host : IDisposable
    {
        public readonly Outlook.Application App = new Outlook.Application();
        public readonly Connect AddIn = new Connect();
        Array custom = new object[0];
        bool unloaded;

        public Host()
        {
            Boxes.Watch();
        }

        public Outlook.Explorer Explorer
        {
            get { return App.ActiveExplorer(); }
        }

        public Outlook.MAPIFolder Calendar
        {
            get { return App.GetNamespace("MAPI").GetDefaultFolder(Outlook.OlDefaultFolders.olFolderCalendar); }
        }

        public Outlook.MAPIFolder Folder(string name)
        {
            return ((Outlook.MAPIFolder)Calendar.Parent).Folders[name];
        }

        /// <summary>Loads the add-in; with startupSync, waits for the sync it runs 30 s later.</summary>
        public Host Load(bool startupSync = false)
        {
            AddIn.OnConnection(App, Extensibility.ext_ConnectMode.ext_cm_Startup, AddIn, ref custom);
            AddIn.OnStartupComplete(ref custom);
            if (!startupSync)
            {
                Timer("Clockini").Stop();
                return this;
            }
            Pump(() => AddIn.oUserContactsUsers != null && AddIn.oUserContactsUsers.ShowAsOutlookAB && AddIn.del == 0, 90, "the startup sync did not run");
            return this;
        }

        /// <summary>
        /// Lets this thread handle its messages until done holds: the add-in's ticks run on the
        /// thread that loaded it, as on Outlook's, once their messages come.
        /// </summary>
        public void Pump(Func<bool> done, int seconds, string failure)
        {
            DateTime until = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                Assert.True(DateTime.Now < until, failure);
                Application.DoEvents();
                Thread.Sleep(200);
            }
        }

        public void Press(string caption)
        {
            Explorer.CommandBars["GarsaNix"].Controls.List.Find(b => b.Caption == caption).Execute();
        }

        /// <summary>
        /// The add-in's startup timer Clockini, which an unloaded add-in would otherwise run inside a
        /// later test, or its regular timer Clock.
        /// </summary>
        public System.Timers.Timer Timer(string field)
        {
            return (System.Timers.Timer)typeof(Connect).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AddIn);
        }

        /// <summary>Unloads the add-in as the host does, once; what it throws fails the test.</summary>
        public void Dispose()
        {
            if (unloaded)
            {
                return;
            }
            unloaded = true;
            if (Timer("Clockini") != null)
            {
                Timer("Clockini").Stop();
            }
            AddIn.OnBeginShutdown(ref custom);
            AddIn.OnDisconnection(Extensibility.ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
        }

        /// <summary>The items of a folder whose calid is that id.</summary>
        public static List<Outlook.AppointmentItem> WithCalid(Outlook.MAPIFolder folder, int calId)
        {
            List<Outlook.AppointmentItem> found = new List<Outlook.AppointmentItem>();
            for (int i = 1; i <= folder.Items.Count; i++)
            {
                Outlook.AppointmentItem item = folder.Items[i] as Outlook.AppointmentItem;
                if (item != null && item.UserProperties["calid"] != null && Convert.ToInt32(item.UserProperties["calid"].Value) == calId)
                {
                    found.Add(item);
                }
            }
            return found;
        }

        public static Form OpenForm<T>()
        {
            return Application.OpenForms.Cast<Form>().FirstOrDefault(f => f is T);
        }
    }
}
