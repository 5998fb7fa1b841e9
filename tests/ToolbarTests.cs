/*
 * These tests drive the add-in's toolbar buttons, its logon at start, the rebuilding of its
 * toolbar and its release when the main window closes, all through a Host that loads the add-in
 * and presses buttons by caption. Each test reads back stored values through the Utilitarios
 * getters and compares the shown messages that Boxes.Take returns. The constructor and Dispose
 * reset this shared state, so no test sees another's settings, rows or messages.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace GarsaNix.Tests
{
    /// <summary>The toolbar's Settings and Calendars, and the add-in's unloading.</summary>
    public class ToolbarTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each Fact, so every test gets its own host
        /// and Utilitarios.
        /// </summary>
        readonly Host host = new Host();
        readonly Utilitarios u = new Utilitarios();

        public ToolbarTests()
        {
            // Empties the database and the stored settings before each test, so a test that stores
            // nothing starts with no settings at all.
            Db.Reset();
            Settings.Clear();
        }

        public void Dispose()
        {
            host.Dispose();
            // Takes any messages still pending, so they cannot show up in the next test's
            // assertions.
            Boxes.Take();
        }

        /// <summary>Presses Settings, types into the window and saves.</summary>
        Form SaveSettings(string server, string login, string timesincro, string espacotempo)
        {
            // The add-in must be loaded before Press can find the toolbar button.
            host.Load();
            host.Press("Settings");
            // Controls.Find with false searches only the form's direct children, and [0] throws if
            // the control is missing.
            Form form = Host.OpenForm<FormConnector>();
            form.Controls.Find("textServer", false)[0].Text = server;
            form.Controls.Find("textLogin", false)[0].Text = login;
            form.Controls.Find("textTimesincro", false)[0].Text = timesincro;
            form.Controls.Find("textEspacotempo", false)[0].Text = espacotempo;
            ((Button)form.Controls.Find("buttonSave", false)[0]).PerformClick();
            // The form is returned so the caller can check whether saving closed it or left it
            // open after an error.
            return form;
        }

        [Fact]
        public void Settings_stores_what_was_typed()
        {
            Form form = SaveSettings("localhost", "ana", "15", "2");

            // The assistant read back is "ana" as well, so saving also stores the login as the
            // calendar being used.
            Assert.Equal(new[] { "localhost", "ana", "ana", "15", "2" },
                new[] { u.getServerHKCU(), u.getLoginHKCU(), u.getAssistenteHKCU(), u.getTimesincroHKCU(), u.getEspacotempoHKCU() });
            Assert.True(form.IsDisposed);
            Assert.Empty(Boxes.Take());
        }

        [Fact]
        public void Settings_tells_the_user_when_the_server_name_is_unknown()
        {
            Form form = SaveSettings("no-such-host.invalid", "ana", "15", "2");

            Assert.Equal("no-such-host.invalid", u.getServerHKCU());
            Assert.Contains(Boxes.Take(), b => b.StartsWith("Did not connect to the server no-such-host.invalid"));
            // A failed connection leaves the window open, so the test closes it itself.
            Assert.False(form.IsDisposed);
            form.Close();
        }

        [Fact]
        public void A_start_with_settings_logs_on_without_a_message()
        {
            Settings.Store("ana");
            host.Load();

            Assert.True(host.AddIn.logonOk);
            Assert.Empty(Boxes.Take());
        }

        [Fact]
        public void A_sync_interval_that_is_no_number_is_reported()
        {
            Settings.Store("ana");
            // An empty sync interval cannot be parsed, and startTimer reports this in a message
            // beginning "erro startTimer".
            u.setTimesincroHKCU("");
            host.Load();
            host.AddIn.startTimer();

            Assert.Contains(Boxes.Take(), b => b.StartsWith("erro startTimer"));
        }

        [Fact]
        public void Calendars_lets_an_assistant_pick_a_boss_calendar()
        {
            Db.Assistant("bob", "ana", "WALL");
            Db.Assistant("carl", "ana", "READ");
            Settings.Store("ana");
            host.Load();
            host.Press("Calendars");
            Form form = Host.OpenForm<Assist>();
            ListBox list = (ListBox)form.Controls.Find("listCalendars", false)[0];
            // Both rows that name "ana" put bob and carl beside the login itself; the items are
            // sorted because their order is not part of the check.
            Assert.Equal(new[] { "ana", "bob", "carl" }, list.Items.Cast<string>().OrderBy(s => s).ToArray());

            list.SelectedItem = "bob";
            ((Button)form.Controls.Find("buttonOk", false)[0]).PerformClick();

            // The chosen calendar is stored as the assistant setting.
            Assert.Equal("bob", u.getAssistenteHKCU());
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void Calendars_keeps_a_login_with_no_bosses_on_its_own_calendar_with_full_rights()
        {
            Settings.Store("ana");
            host.Load();
            u.setAssistenteHKCU("bob");
            host.Press("Calendars");

            // With no rows for the login, no window opens, the assistant falls back to the login,
            // and the rights become "WALL".
            Assert.Null(Host.OpenForm<Assist>());
            Assert.Equal("ana", u.getAssistenteHKCU());
            Assert.Equal("WALL", host.AddIn.permi);
        }

        [Fact]
        public void Buttons_without_settings_ask_for_them()
        {
            host.Load();
            host.Press("Synchronize");
            host.Press("Calendars");

            Assert.Equal(new[] { "Configure GarsaNix Settings", "Configure TalbeNex Settings" }, Boxes.Take().ToArray());
            // Folder throws ArgumentException for an unknown name, so this checks that no folder
            // of that name was made.
            Assert.Throws<ArgumentException>(() => host.Folder("Contacts_iPC error"));
        }

        [Fact]
        public void An_activation_puts_the_toolbar_back()
        {
            host.Load();
            // After the toolbar is deleted, the activation must rebuild it with the same three
            // buttons in the same order.
            host.AddIn.newToolBar.Delete();
            ((Outlook._Explorer)host.Explorer).Activate();

            Assert.Equal(new[] { "Settings", "Calendars", "Synchronize" },
                host.Explorer.CommandBars["GarsaNix"].Controls.List.Select(b => b.Caption).ToArray());
        }

        [Fact]
        public void Closing_Outlook_within_30_s_of_the_start_releases_the_add_in_without_an_exception()
        {
            Settings.Store("ana");
            host.Load();
            Outlook.Explorer explorer = host.Explorer;
            // The host writes each exception of the add-in's Close and Quit handlers to the console.
            TextWriter console = Console.Out;
            StringWriter written = new StringWriter();
            Console.SetOut(written);
            try
            {
                // The message loop runs on its own thread so this thread can wait for the window
                // and then close it.
                Thread outlook = new Thread(() => host.App.Run());
                outlook.Start();
                // BeginInvoke needs a created handle, so the test polls until the window exists.
                while (explorer.Window == null || !explorer.Window.IsHandleCreated)
                {
                    Thread.Sleep(50);
                }
                // The close is queued onto the loop's thread, and Join waits until Run returns.
                explorer.Window.BeginInvoke((MethodInvoker)explorer.Window.Close);
                outlook.Join();
            }
            finally
            {
                // Restored in finally, so output is not lost for later tests even when the run
                // throws.
                Console.SetOut(console);
            }

            Assert.Equal("", written.ToString());
            Assert.Null(host.AddIn.explorer);
            Assert.Null(host.AddIn.assistentes);
            host.Dispose();
            // Disposing the host removes the toolbar, so looking it up by name then throws.
            Assert.Throws<ArgumentException>(() => explorer.CommandBars["GarsaNix"]);
        }
    }
}
