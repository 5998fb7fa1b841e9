/*
 * Tests the add-in after one shared start. The StartedAddIn fixture empties the server tables and
 * registry settings, then seeds mail users, three assistant rights for ana and entries 1 to 15. It
 * loads the add-in with its startup sync and presses Synchronize once, and xUnit hands that one
 * Host to every test in StartedAddInTests. Each test finds Outlook copies by their calid property,
 * edits, saves or deletes them, and checks the server rows through Db and the refusals through
 * Boxes.Take.
 */
using System;
using System.Linq;
using Xunit;

namespace GarsaNix.Tests
{
    /// <summary>
    /// The add-in loaded for ana, who assists bob (WALL), carl (READ) and dora (WOWN), after the
    /// sync it runs 30 s after the start and a press of Synchronize; each test acts on entries of
    /// its own.
    /// </summary>
    public sealed class StartedAddIn : IDisposable
    {
        /// <summary>
        /// One Host and one loaded add-in serve the whole class; Dispose unloads it after the
        /// class's last test.
        /// </summary>
        public readonly Host Host = new Host();
        /// <summary>
        /// All fixture entries share this date, three days after today, as the number retornaData
        /// gives; Entry stores it as the entry's date.
        /// </summary>
        public static readonly int Date = new Utilitarios().retornaData(DateTime.Today.AddDays(3));

        public StartedAddIn()
        {
            // The tables are emptied first so ids 1 to 15 cannot clash with rows left by another
            // test class.
            Db.Reset();
            Settings.Clear();
            // ana becomes both login and assistant in the registry, so the add-in syncs as ana;
            // this must precede Load.
            Settings.Store("ana");
            Db.MailUsers();
            Db.Assistant("bob", "ana", "WALL");
            Db.Assistant("carl", "ana", "READ");
            Db.Assistant("dora", "ana", "WOWN");
            Db.Entry(1, "ana", "ana", "Ana meeting", Date);
            Db.Entry(2, "ana", "ana", "Ana dentist", Date);
            Db.Entry(3, "carl", "carl", "Carl board", Date);
            Db.Entry(4, "carl", "carl", "Carl lunch", Date);
            Db.Entry(5, "dora", "ana", "Dora, by Ana", Date);
            Db.Entry(6, "dora", "dora", "Dora, by Dora", Date);
            // Entry 7 sits in bob's calendar with status W and was created by zed, so even a WALL
            // right does not let ana write it.
            Db.Entry(7, "bob", "zed", "Bob invited", Date, status: "W");
            Db.Entry(8, "ana", "ana", "Ana weekly", Date);
            // Makes entry 8 a weekly series; entry 9, grouped under 8, is one of its occurrences
            // moved, and deleting the series must mark both.
            Db.Exec(Db.DbDoc, "insert into webcal_entry_repeats values (8, 'weekly', NULL, 1, 'yyyyyyy')");
            Db.Entry(9, "ana", "ana", "Ana weekly, moved", Date, group: 8);
            Db.Entry(10, "carl", "carl", "Carl review", Date);
            Db.Entry(11, "ana", "ana", "Ana call", Date);
            Db.Entry(12, "ana", "ana", "Ana review", Date);
            Db.Entry(13, "ana", "ana", "Ana standup", Date);
            Db.Entry(14, "carl", "carl", "Carl audit", Date);
            Db.Entry(15, "carl", "carl", "Carl visit", Date);
            // Blocks for up to 90 s until the startup sync has finished.
            Host.Load(startupSync: true);
            // Edits and deletes then go through the connection Synchronize leaves behind.
            Host.Press("Synchronize");
            // Drops the texts of boxes shown during load and sync, so tests see only the boxes
            // they cause.
            Boxes.Take();
        }

        public void Dispose()
        {
            Host.Dispose();
        }
    }

    /// <summary>
    /// xUnit builds StartedAddIn once and passes the same instance to each test, so a change made
    /// by one test stays visible to the rest.
    /// </summary>
    public class StartedAddInTests : IClassFixture<StartedAddIn>
    {
        readonly Host host;

        public StartedAddInTests(StartedAddIn started)
        {
            host = started.Host;
        }

        /// <summary>
        /// Single fails the test when the folder holds no copy or several copies with that calid,
        /// which also catches a duplicated sync.
        /// </summary>
        Outlook.AppointmentItem Item(string folder, int calId)
        {
            return Host.WithCalid(host.Folder(folder), calId).Single();
        }

        static string Name(int calId)
        {
            // Reads the name straight from the server, so asserts see what the add-in wrote there;
            // it returns null when no row has that id.
            return (string)Db.Value("select cal_name from webcal_entry where cal_id = @p0", calId);
        }

        [Fact]
        public void Loading_adds_the_toolbar_and_the_calendars_and_syncs_30_s_later()
        {
            Assert.Equal(new[] { "Settings", "Calendars", "Synchronize" },
                host.Explorer.CommandBars["GarsaNix"].Controls.List.Select(b => b.Caption).ToArray());
            // The add-in's own event item is the first item of the default calendar.
            Assert.Same(host.AddIn.appointmentItem, host.Calendar.Items[1]);
            // Each assistant right gets a folder named after the boss and the right, holding that
            // boss's entries.
            Assert.Single(Host.WithCalid(host.Folder("Calendar_iPC ana WALL"), 1));
            Assert.Single(Host.WithCalid(host.Folder("Calendar_iPC bob WALL"), 7));
            Assert.Single(Host.WithCalid(host.Folder("Calendar_iPC carl READ"), 3));
            Assert.Single(Host.WithCalid(host.Folder("Calendar_iPC dora WOWN"), 6));
            Assert.True(host.Folder("Contacts_iPC ana").ShowAsOutlookAB);
        }

        [Fact]
        public void An_edit_with_the_rights_reaches_the_server()
        {
            Outlook.AppointmentItem item = Item("Calendar_iPC ana WALL", 1);
            item.Subject = "Ana meeting, moved";
            item.Save();

            Assert.Equal("Ana meeting, moved", Name(1));
        }

        [Fact]
        public void A_reminder_set_on_an_entry_without_one_reaches_the_server()
        {
            // The first save comes before the reminder is set, so the reminder reaches the server
            // as a change to an entry that had none.
            Outlook.AppointmentItem item = Item("Calendar_iPC ana WALL", 12);
            item.Save();
            item.ReminderSet = true;
            item.ReminderMinutesBeforeStart = 15;
            item.Save();

            // The reminder is stored as a Reminder extra, with cal_remind 1 and the minutes as
            // text.
            Assert.Equal(new object[] { 1, "15" }, Db.Query(Db.DbDoc,
                "select cal_remind, cal_data from webcal_site_extras where cal_id = 12 and cal_name = 'Reminder'").Rows[0].ItemArray);
        }

        [Fact]
        public void An_entry_made_a_series_in_Outlook_keeps_its_removed_occurrence_on_the_server()
        {
            Outlook.AppointmentItem item = Item("Calendar_iPC ana WALL", 13);
            // GetRecurrencePattern turns the single entry into a series; the occurrence one week
            // after its start is removed and must be recorded as an excluded date.
            DateTime removed = item.Start.AddDays(7);
            item.GetRecurrencePattern().GetOccurrence(removed).Delete();
            item.Save();

            Assert.Equal("weekly", Db.Value("select cal_type from webcal_entry_repeats where cal_id = 13"));
            Assert.Equal(new Utilitarios().retornaData(removed), Db.Value("select cal_date from webcal_entry_repeats_not where cal_id = 13"));
        }

        [Fact]
        public void An_edit_without_the_rights_is_undone_from_the_server()
        {
            // READ never writes; WOWN writes what the login created; WALL writes what its owner holds as "O".
            Outlook.AppointmentItem read = Item("Calendar_iPC carl READ", 3);
            Outlook.AppointmentItem ownByLogin = Item("Calendar_iPC dora WOWN", 5);
            Outlook.AppointmentItem ownByBoss = Item("Calendar_iPC dora WOWN", 6);
            Outlook.AppointmentItem invited = Item("Calendar_iPC bob WALL", 7);
            foreach (Outlook.AppointmentItem item in new[] { read, ownByLogin, ownByBoss, invited })
            {
                item.Subject = "changed in Outlook";
                item.Save();
            }

            // Only entry 5 keeps the change, because ana created it in dora's WOWN calendar; the
            // other three are put back from the server.
            Assert.Equal(new[] { "Carl board", "changed in Outlook", "Dora, by Dora", "Bob invited" },
                new[] { Name(3), Name(5), Name(6), Name(7) });
            Assert.Equal("Carl board", Item("Calendar_iPC carl READ", 3).Subject);
            Assert.Equal("Dora, by Dora", Item("Calendar_iPC dora WOWN", 6).Subject);
            Assert.Equal("Bob invited", Item("Calendar_iPC bob WALL", 7).Subject);
            // One refusal for each undone item, three in all; entry 5 raises none.
            Assert.Equal(3, Boxes.Take().Count(b => b == "Does not have permissions to modify this appointment!!!"));
        }

        [Fact]
        public void Edits_after_an_undo_that_failed_are_still_checked()
        {
            // A NULL priority on entry 14 makes undoing its edit fail with an erro ItemChange_
            // box; entry 15 then shows that later edits are still refused and restored.
            Db.Exec(Db.DbDoc, "update webcal_entry set cal_priority = NULL where cal_id = 14");
            foreach (int calId in new[] { 14, 15 })
            {
                Outlook.AppointmentItem item = Item("Calendar_iPC carl READ", calId);
                item.Subject = "changed in Outlook";
                item.Save();
            }

            Assert.Contains(Boxes.Take(), b => b.StartsWith("erro ItemChange_"));
            Assert.Equal("Carl visit", Item("Calendar_iPC carl READ", 15).Subject);
        }

        [Fact]
        public void A_delete_with_the_rights_marks_the_entry_deleted()
        {
            // The add-in judges the delete by the explorer's current folder, as the event-item
            // test shows, so the folder is set first.
            host.Explorer.CurrentFolder = host.Folder("Calendar_iPC ana WALL");
            Item("Calendar_iPC ana WALL", 2).Delete();

            // Marked D for ana on the server, and the copy is gone both from the folder and from
            // Deleted Items.
            Assert.Equal("D", Db.Status(2, "ana"));
            Assert.Empty(Host.WithCalid(host.Folder("Calendar_iPC ana WALL"), 2));
            Assert.Empty(Host.WithCalid(host.App.GetNamespace("MAPI").GetDefaultFolder(Outlook.OlDefaultFolders.olFolderDeletedItems), 2));
        }

        [Fact]
        public void A_delete_without_the_rights_is_put_back()
        {
            host.Explorer.CurrentFolder = host.Folder("Calendar_iPC carl READ");
            Item("Calendar_iPC carl READ", 4).Delete();

            // Status stays O and the copy comes back with its server subject.
            Assert.Equal("O", Db.Status(4, "carl"));
            Assert.Equal("Carl lunch", Item("Calendar_iPC carl READ", 4).Subject);
            Assert.Contains("Does not have permissions to erase this appointment!!!", Boxes.Take());
        }

        [Fact]
        public void Deleting_a_series_deletes_its_grouped_entries()
        {
            host.Explorer.CurrentFolder = host.Folder("Calendar_iPC ana WALL");
            Outlook.AppointmentItem series = Item("Calendar_iPC ana WALL", 8);
            // The sync turned entry 8 and its repeat row into a recurring item.
            Assert.True(series.IsRecurring);
            series.Delete();

            Assert.Equal(new[] { "D", "D" }, new[] { Db.Status(8, "ana"), Db.Status(9, "ana") });
        }

        [Fact]
        public void The_event_item_cancels_writes_and_deletes_without_the_rights()
        {
            Outlook.AppointmentItem events = host.AddIn.appointmentItem;
            int changes = 0;
            // Counts change events on the default calendar, to tell whether the add-in let a save
            // through.
            host.Calendar.Items.ItemChange += item => changes++;

            host.Explorer.CurrentFolder = host.Folder("Calendar_iPC carl READ");
            // With a READ folder current, the save is cancelled, so no change event fires and a
            // refusal box appears.
            events.Save();
            Assert.Equal(0, changes);
            Assert.Contains("Does not have permissions to modify!!", Boxes.Take());
            host.Explorer.CurrentFolder = host.Folder("Calendar_iPC ana WALL");
            events.Save();
            Assert.Equal(1, changes);

            // A calid on the event item ties its delete to that server entry: 10 is carl's and 11
            // is ana's.
            events.UserProperties.Add("calid", Outlook.OlUserPropertyType.olNumber, Type.Missing, Type.Missing).Value = 10;
            host.Explorer.CurrentFolder = host.Folder("Calendar_iPC carl READ");
            events.Delete();
            // The cancelled delete leaves the item first in the calendar and entry 10 still O.
            Assert.Same(events, host.Calendar.Items[1]);
            Assert.Equal("O", Db.Status(10, "carl"));

            events.UserProperties["calid"].Value = 11;
            host.Explorer.CurrentFolder = host.Folder("Calendar_iPC ana WALL");
            events.Delete();
            Assert.Equal(0, host.Calendar.Items.Count);
            Assert.Equal("D", Db.Status(11, "ana"));
        }
    }
}
