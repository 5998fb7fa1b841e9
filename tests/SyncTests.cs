/*
 * Tests Synchronize with a fresh add-in for each test. The constructor empties the server tables
 * and registry, stores ana as login and assistant, and seeds the mail users. Most tests then seed
 * their own rows, load the add-in with its startup timer stopped, press Synchronize and compare
 * Outlook items with server rows in both directions. Dispose unloads the add-in and drains the
 * message boxes, so neither the add-in nor its boxes carry into the next test. Dates are pinned to
 * the next Monday, and New makes every Outlook appointment on that day at 10:00 for 45 minutes.
 */
using System;
using System.Linq;
using System.Threading;
using Npgsql;
using Xunit;

namespace GarsaNix.Tests
{
    /// <summary>Synchronize: contacts, users and both directions of the calendar sync.</summary>
    public class SyncTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own Host and add-in.
        /// </summary>
        readonly Host host = new Host();
        readonly Utilitarios u = new Utilitarios();
        /// <summary>
        /// Always a day after today, so the seeded entries and new appointments fall in the future.
        /// </summary>
        readonly DateTime monday = NextMonday();

        public SyncTests()
        {
            Db.Reset();
            Settings.Clear();
            Settings.Store("ana");
            Db.MailUsers();
        }

        public void Dispose()
        {
            host.Dispose();
            Boxes.Take();
        }

        static DateTime NextMonday()
        {
            // The search starts tomorrow, so on a Monday it finds the Monday a week later, at most
            // seven days ahead.
            DateTime day = DateTime.Today.AddDays(1);
            while (day.DayOfWeek != DayOfWeek.Monday)
            {
                day = day.AddDays(1);
            }
            return day;
        }

        Outlook.AppointmentItem Only(string folder, int calId)
        {
            return Host.WithCalid(host.Folder(folder), calId).Single();
        }

        Outlook.AppointmentItem New(string folder, string subject)
        {
            // The item is returned unsaved, so callers can set more fields before the single Save
            // that the add-in handles.
            Outlook.AppointmentItem item = (Outlook.AppointmentItem)host.Folder(folder).Items.Add(Outlook.OlItemType.olAppointmentItem);
            item.Subject = subject;
            item.Body = "";
            item.Location = "Here";
            item.Start = monday.AddHours(10);
            item.Duration = 45;
            return item;
        }

        static Outlook.ContactItem[] Contacts(Outlook.MAPIFolder folder)
        {
            // Items are 1-based; sorting by full name keeps the asserts independent of the order
            // the sync added contacts in.
            return Enumerable.Range(1, folder.Items.Count).Select(i => (Outlook.ContactItem)folder.Items[i]).OrderBy(c => c.FullName).ToArray();
        }

        [Fact]
        public void Synchronize_fills_the_contact_folders_and_the_calendars()
        {
            // An entity of type Cliente named Acme Lda with two contacts: the sync makes one
            // contact for the company and one per person, each person carrying the company,
            // category, title, mail and phone.
            Db.Exec(Db.DbDoc, "insert into tipoentidade values (1, 'Cliente'); insert into entidade values (1, 1); " +
                "insert into atributo_entidade (idatributo, nome) values (1, 'Acme Lda'); " +
                "insert into contacto (idcontacto, idatributo, nome, telfixo, email, cargo) values " +
                "(1, 1, 'Rui Costa', '210000001', 'rui@example.org', 'CEO'), (2, 1, 'Eva Lopes', '210000002', 'eva@example.org', 'CTO')");
            // ana's two aliases become Email1 and Email2 of her user contact.
            Db.Exec(Db.IpBox, "insert into mailaliases values ('ana', 'ana@example.org'), ('ana', 'asilva@example.org')");
            Db.Assistant("bob", "ana", "WALL");
            Db.Entry(1, "ana", "ana", "Ana meeting", u.retornaData(monday));
            Db.Entry(2, "bob", "bob", "Bob call", u.retornaData(monday));
            // Load without startupSync stops the startup timer, so only the press below syncs.
            host.Load();
            host.Press("Synchronize");

            Outlook.ContactItem[] contacts = Contacts(host.Folder("Contacts_iPC ana"));
            Assert.Equal(new[] { "Acme Lda", "Eva Lopes", "Rui Costa" }, contacts.Select(c => c.FullName).ToArray());
            Assert.Equal(new[] { "Acme Lda", "Cliente", "CEO", "rui@example.org", "210000001" },
                new[] { contacts[2].CompanyName, contacts[2].Categories, contacts[2].JobTitle, contacts[2].Email1Address, contacts[2].BusinessTelephoneNumber });
            Outlook.ContactItem[] users = Contacts(host.Folder("ContactsUsers_iPC ana"));
            Assert.Equal(new[] { "Ana Silva", "Bob Boss", "Carl Chief", "Dora Head" }, users.Select(c => c.FullName).ToArray());
            Assert.Equal(new[] { "ana@example.org", "asilva@example.org" }, new[] { users[0].Email1Address, users[0].Email2Address });
            Assert.True(host.Folder("Contacts_iPC ana").ShowAsOutlookAB && host.Folder("ContactsUsers_iPC ana").ShowAsOutlookAB);

            Outlook.AppointmentItem ana = Only("Calendar_iPC ana WALL", 1);
            // Location comes from the Room extra that Entry adds; the default time 100000 gives a
            // 10:00 start on Monday, and the default duration gives 60 minutes.
            Assert.Equal(new object[] { "Ana meeting", "Room 1", monday.AddHours(10), 60 }, new object[] { ana.Subject, ana.Location, ana.Start, ana.Duration });
            Assert.Equal("Bob call", Only("Calendar_iPC bob WALL", 2).Subject);
        }

        [Fact]
        public void A_second_sync_updates_the_copy_instead_of_adding_one()
        {
            // Priority 1 must come out as normal importance.
            Db.Entry(1, "ana", "ana", "Ana meeting", u.retornaData(monday), priority: 1);
            host.Load();
            host.Press("Synchronize");
            Assert.Equal(Outlook.OlImportance.olImportanceNormal, Only("Calendar_iPC ana WALL", 1).Importance);

            // Time 150000 moves the start to 15:00, as the assert below checks.
            Db.Exec(Db.DbDoc, "update webcal_entry set cal_name = 'Ana meeting, moved', cal_time = 150000 where cal_id = 1");
            host.Press("Synchronize");

            // Only fails if the second sync added a copy instead of updating the first.
            Outlook.AppointmentItem ana = Only("Calendar_iPC ana WALL", 1);
            Assert.Equal(new object[] { "Ana meeting, moved", monday.AddHours(15), Outlook.OlImportance.olImportanceNormal },
                new object[] { ana.Subject, ana.Start, ana.Importance });
        }

        [Fact]
        public void A_sync_takes_the_entries_changed_within_the_time_window()
        {
            // Both entries fall on Monday, but only the one changed 20 days ago is inside the
            // window the sync looks back over; the 40-day one is skipped.
            Db.Entry(1, "ana", "ana", "Changed 20 days ago", u.retornaData(monday));
            Db.Entry(2, "ana", "ana", "Changed 40 days ago", u.retornaData(monday));
            Db.Exec(Db.DbDoc, "update webcal_entry set cal_mod_date = @p0 where cal_id = 1", u.retornaData(DateTime.Today.AddDays(-20)));
            Db.Exec(Db.DbDoc, "update webcal_entry set cal_mod_date = @p0 where cal_id = 2", u.retornaData(DateTime.Today.AddDays(-40)));
            host.Load();
            host.Press("Synchronize");

            Assert.Equal("Changed 20 days ago", Only("Calendar_iPC ana WALL", 1).Subject);
            Assert.Empty(Host.WithCalid(host.Folder("Calendar_iPC ana WALL"), 2));
        }

        [Fact]
        public void Appointments_made_in_Outlook_reach_the_server_with_their_mapping()
        {
            host.Load();
            Thread.Sleep(1100);
            Outlook.AppointmentItem plain = New("Calendar_iPC ana WALL", "Made in Outlook");
            // High importance must reach the server as priority 2, private as access R, and the
            // reminder as a Reminder extra holding 10.
            plain.Importance = Outlook.OlImportance.olImportanceHigh;
            plain.Sensitivity = Outlook.OlSensitivity.olPrivate;
            plain.ReminderSet = true;
            plain.ReminderMinutesBeforeStart = 10;
            plain.Save();
            Outlook.AppointmentItem weekly = New("Calendar_iPC ana WALL", "Every other Monday and Wednesday");
            Outlook.RecurrencePattern pattern = weekly.GetRecurrencePattern();
            // Every second week on Monday and Wednesday for 60 days must reach the server as a
            // weekly repeat with frequency 2, that end date and its day string.
            pattern.DayOfWeekMask = Outlook.OlDaysOfWeek.olMonday | Outlook.OlDaysOfWeek.olWednesday;
            pattern.Interval = 2;
            pattern.PatternEndDate = monday.AddDays(60);
            weekly.Save();
            Outlook.AppointmentItem allDay = New("Calendar_iPC ana WALL", "All day");
            allDay.Importance = Outlook.OlImportance.olImportanceLow;
            // An all-day item with low importance must reach the server with time -1, duration 0,
            // priority 0 and access P.
            allDay.AllDayEvent = true;
            allDay.Save();
            host.Press("Synchronize");
            // No box appeared, so no save was refused or failed.
            Assert.Empty(Boxes.Take());

            // The sync writes the new server id back into the item's calid property, which is how
            // each row below is found.
            int id = Convert.ToInt32(plain.UserProperties["calid"].Value);
            Assert.Equal(new object[] { "Made in Outlook", "ana", u.retornaData(monday), 100000, 45, 2, "R" }, Db.Query(Db.DbDoc,
                "select cal_name, cal_create_by, cal_date, cal_time, cal_duration, cal_priority, cal_access from webcal_entry where cal_id = @p0", id).Rows[0].ItemArray);
            Assert.Equal("O", Db.Status(id, "ana"));
            Assert.Equal("Here", Db.Value("select cal_data from webcal_site_extras where cal_id = @p0 and cal_name = 'Location'", id));
            Assert.Equal("10", Db.Value("select cal_data from webcal_site_extras where cal_id = @p0 and cal_name = 'Reminder' and cal_remind = 1", id));
            Assert.Equal(new object[] { "weekly", u.retornaData(monday.AddDays(60)), 2, "nynynnn" }, Db.Query(Db.DbDoc,
                "select cal_type, cal_end, cal_frequency, cal_days from webcal_entry_repeats where cal_id = @p0", weekly.UserProperties["calid"].Value).Rows[0].ItemArray);
            Assert.Equal(new object[] { -1, 0, 0, "P" }, Db.Query(Db.DbDoc,
                "select cal_time, cal_duration, cal_priority, cal_access from webcal_entry where cal_id = @p0", allDay.UserProperties["calid"].Value).Rows[0].ItemArray);
        }

        [Fact]
        public void Server_entries_reach_Outlook_with_their_mapping()
        {
            // Priority 0 must come out as low importance, and access R as private.
            Db.Entry(1, "ana", "ana", "Mondays and Fridays", u.retornaData(monday), priority: 0, access: "R");
            // A weekly repeat with no end date, with the date one week on excluded and a 30-minute
            // reminder.
            Db.Exec(Db.DbDoc, "insert into webcal_entry_repeats values (1, 'weekly', NULL, 1, 'nynnnyn'); " +
                "insert into webcal_entry_repeats_not values (1, @p0); insert into webcal_site_extras values (1, 'Reminder', 7, 0, 1, '30')",
                u.retornaData(monday.AddDays(7)));
            // Time -1 with duration 0 must come out as an all-day item of 1440 minutes, with high
            // importance and no reminder.
            Db.Entry(2, "ana", "ana", "All day", u.retornaData(monday), time: -1, duration: 0, priority: 2);
            // A second Tuesday on the 8th to the 10th, which is in the month's second week all the same.
            DateTime secondTuesday = DateTime.Today.AddDays(1);
            while (secondTuesday.DayOfWeek != DayOfWeek.Tuesday || secondTuesday.Day < 8 || secondTuesday.Day > 10)
            {
                secondTuesday = secondTuesday.AddDays(1);
            }
            Db.Entry(3, "ana", "ana", "Second Tuesday", u.retornaData(secondTuesday));
            // monthlyByDay on a second Tuesday must come out as the month's second Tuesday in
            // Outlook.
            Db.Exec(Db.DbDoc, "insert into webcal_entry_repeats values (3, 'monthlyByDay', NULL, 1, 'nnnnnnn')");
            Db.Entry(4, "ana", "ana", "Meeting", u.retornaData(monday));
            // A second participant, bob with status W, turns entry 4 into a meeting with both
            // users as attendees and ana as organizer.
            Db.Exec(Db.DbDoc, "insert into webcal_entry_user values (4, 'bob', 'W', NULL, NULL)");
            host.Load();
            host.Press("Synchronize");

            Outlook.AppointmentItem weekly = Only("Calendar_iPC ana WALL", 1);
            Outlook.RecurrencePattern pattern = weekly.GetRecurrencePattern();
            // A repeat with no end date on the server comes out in Outlook as ending 4500-12-31.
            Assert.Equal(new object[] { Outlook.OlRecurrenceType.olRecursWeekly, Outlook.OlDaysOfWeek.olMonday | Outlook.OlDaysOfWeek.olFriday, 1, new DateTime(4500, 12, 31) },
                new object[] { pattern.RecurrenceType, pattern.DayOfWeekMask, pattern.Interval, pattern.PatternEndDate });
            Assert.Equal(1, pattern.Exceptions.Count);
            // The excluded date becomes a deleted exception whose original start is that day at
            // 10:00.
            Assert.Equal(new object[] { true, monday.AddDays(7).AddHours(10) }, new object[] { pattern.Exceptions[1].Deleted, pattern.Exceptions[1].OriginalDate });
            Assert.Equal(new object[] { true, 30, Outlook.OlImportance.olImportanceLow, Outlook.OlSensitivity.olPrivate, 60 },
                new object[] { weekly.ReminderSet, weekly.ReminderMinutesBeforeStart, weekly.Importance, weekly.Sensitivity, weekly.Duration });
            Outlook.AppointmentItem allDay = Only("Calendar_iPC ana WALL", 2);
            Assert.Equal(new object[] { true, monday, 1440, Outlook.OlImportance.olImportanceHigh, false },
                new object[] { allDay.AllDayEvent, allDay.Start, allDay.Duration, allDay.Importance, allDay.ReminderSet });
            Outlook.RecurrencePattern monthly = Only("Calendar_iPC ana WALL", 3).GetRecurrencePattern();
            Assert.Equal(new object[] { Outlook.OlRecurrenceType.olRecursMonthNth, 2, Outlook.OlDaysOfWeek.olTuesday },
                new object[] { monthly.RecurrenceType, monthly.Instance, monthly.DayOfWeekMask });
            Outlook.AppointmentItem meeting = Only("Calendar_iPC ana WALL", 4);
            Assert.Equal(new object[] { Outlook.OlMeetingStatus.olMeeting, "Ana Silva;Bob Boss;", "Ana Silva" },
                new object[] { meeting.MeetingStatus, meeting.RequiredAttendees, meeting.Organizer });
        }

        [Fact]
        public void A_sync_removes_copies_the_server_no_longer_has_and_local_items_of_a_READ_calendar()
        {
            // ana may only read carl's calendar, so an item made there locally is removed by the
            // next sync instead of being sent.
            Db.Assistant("carl", "ana", "READ");
            Db.Entry(1, "ana", "ana", "Ana meeting", u.retornaData(monday));
            host.Load();
            host.Press("Synchronize");
            // Marking entry 1 D after the first sync makes the second sync remove its Outlook
            // copy.
            Db.Exec(Db.DbDoc, "update webcal_entry_user set cal_status = 'D' where cal_id = 1");
            Thread.Sleep(1100);
            New("Calendar_iPC carl READ", "Made where ana may only read").Save();
            host.Press("Synchronize");

            Assert.Equal(0, host.Folder("Calendar_iPC ana WALL").Items.Count);
            Assert.Equal(0, host.Folder("Calendar_iPC carl READ").Items.Count);
            Assert.Equal(0, Db.Query(Db.DbDoc, "select * from webcal_entry where cal_name = 'Made where ana may only read'").Rows.Count);
        }

        [Fact]
        public void An_edit_made_when_a_sync_is_due_is_checked_before_the_sync_runs()
        {
            Db.Assistant("carl", "ana", "READ");
            Db.Entry(1, "carl", "carl", "Carl board", u.retornaData(monday));
            host.Load();
            host.Press("Synchronize");
            Outlook.AppointmentItem board = Only("Calendar_iPC carl READ", 1);
            // A server slow to answer: the sync's first read of its last run waits 40 s.
            Thread slowServer = new Thread(() =>
            {
                // This connection holds the lock on its own thread, apart from the add-in's
                // connections.
                using (NpgsqlConnection connection = new NpgsqlConnection(Db.DbDoc + ";Pooling=false"))
                {
                    connection.Open();
                    // The table lock lasts until the transaction ends with the connection after 40
                    // s, so the sync's read of webcal_sincro waits meanwhile.
                    new NpgsqlCommand("lock table webcal_sincro", connection, connection.BeginTransaction()).ExecuteNonQuery();
                    Thread.Sleep(40000);
                }
            });
            slowServer.Start();
            // Starts the startup timer that Load stopped, so a sync begins 30 s later and then
            // blocks on the lock.
            host.AddIn.startTimerIni();
            // 32 s is past the 30 s delay, so the edit below is saved while the sync is blocked,
            // and it must still be refused at once.
            Thread.Sleep(32000);
            board.Subject = "changed in Outlook";
            board.Save();

            Assert.Equal("Carl board", Only("Calendar_iPC carl READ", 1).Subject);
            Assert.Contains("Does not have permissions to modify this appointment!!!", Boxes.Take());
            // The lock is released only when this thread ends, so the test joins it before waiting
            // for the sync to finish.
            slowServer.Join();
            // Then the sync runs, and arms the regular timer when it ends.
            host.Pump(() => host.Timer("Clock") != null, 60, "the sync did not arm the regular timer");
        }

        [Fact]
        public void An_edit_of_an_item_without_calid_is_only_reported()
        {
            host.Load();
            // An item saved before any sync has no calid.
            Outlook.AppointmentItem item = New("Calendar_iPC ana WALL", "Not synced yet");
            item.Save();
            // Drops any box from the first save, so the assert below sees only the edit's boxes.
            Boxes.Take();
            item.Subject = "Not synced, changed";
            item.Save();

            Assert.Contains(Boxes.Take(), b => b.StartsWith("erro ItemChange_"));
            // The edit is only reported, and nothing reaches the server.
            Assert.Equal(0, Db.Query(Db.DbDoc, "select * from webcal_entry").Rows.Count);
        }
    }
}
