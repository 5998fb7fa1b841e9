using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace GarsaNix.Tests
{
    /// <summary>The toolbar's Settings and Calendars, and the add-in's unloading.</summary>
    public class ToolbarTests : IDisposable
    {
        readonly Host host = new Host();
        readonly Utilitarios u = new Utilitarios();

        public ToolbarTests()
        {
            Db.Reset();
            Settings.Clear();
        }

        public void Dispose()
        {
            host.Dispose();
            Boxes.Take();
        }

        static void Fill(Form form, string name, string text)
        {
            form.Controls.Find(name, false)[0].Text = text;
        }

        [Fact]
        public void Settings_stores_what_was_typed()
        {
            host.Load();
            host.Press("Settings");
            Form form = Host.OpenForm<FormConnector>();
            Fill(form, "textServer", "localhost");
            Fill(form, "textLogin", "ana");
            Fill(form, "textTimesincro", "15");
            Fill(form, "textEspacotempo", "2");
            ((Button)form.Controls.Find("buttonSave", false)[0]).PerformClick();

            Assert.Equal(new[] { "localhost", "ana", "ana", "15", "2" },
                new[] { u.getServerHKCU(), u.getLoginHKCU(), u.getAssistenteHKCU(), u.getTimesincroHKCU(), u.getEspacotempoHKCU() });
            Assert.True(form.IsDisposed);
            Assert.Empty(Boxes.Take());
        }

        [Fact]
        public void Settings_tells_the_user_when_the_server_name_is_unknown()
        {
            host.Load();
            host.Press("Settings");
            Form form = Host.OpenForm<FormConnector>();
            Fill(form, "textServer", "no-such-host.invalid");
            Fill(form, "textLogin", "ana");
            ((Button)form.Controls.Find("buttonSave", false)[0]).PerformClick();

            Assert.Equal("no-such-host.invalid", u.getServerHKCU());
            Assert.Contains(Boxes.Take(), b => b.StartsWith("Did not connect to the server no-such-host.invalid"));
            Assert.False(form.IsDisposed);
            form.Close();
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
            Assert.Equal(new[] { "ana", "bob", "carl" }, list.Items.Cast<string>().OrderBy(s => s).ToArray());

            list.SelectedItem = "bob";
            ((Button)form.Controls.Find("buttonOk", false)[0]).PerformClick();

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
            Assert.Throws<ArgumentException>(() => host.Folder("Contacts_iPC error"));
        }

        [Fact]
        public void Unloading_removes_the_toolbar()
        {
            Settings.Store("ana");
            host.Load();
            Assert.NotNull(host.Explorer.CommandBars["GarsaNix"]);

            host.Dispose();

            Assert.Throws<ArgumentException>(() => host.Explorer.CommandBars["GarsaNix"]);
        }
    }
}
