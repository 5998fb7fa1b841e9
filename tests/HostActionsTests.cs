using System;
using System.Linq;
using Xunit;

namespace GarsaNix.Tests
{
    /// <summary>What the host hands the add-in: the start's restore, copy and paste, CDO deletes.</summary>
    public class HostActionsTests : IDisposable
    {
        readonly Host host = new Host();
        /// <summary>
        /// The entries' date, two days ahead, converted by retornaData into the value Db.Entry
        /// takes.
        /// </summary>
        readonly int date = new Utilitarios().retornaData(DateTime.Today.AddDays(2));

        public HostActionsTests()
        {
            Db.Reset();
            Settings.Clear();
            Settings.Store("ana");
        }

        public void Dispose()
        {
            host.Dispose();
            Boxes.Take();
        }

        [Fact]
        public void The_start_empties_the_calendars_and_resets_the_server_side()
        {
            Db.Entry(1, "ana", "ana", "Ana meeting", date);
            Db.Entry(2, "ana", "ana", "Ana, deleted", date, status: "D");
            Db.Exec(Db.DbDoc, "update webcal_entry_user set id_outlook = 'from the last session'");
            // A leftover calendar folder holding one saved item; the start must reuse it as the
            // add-in's first folder and empty it.
            Outlook.MAPIFolder kept = ((Outlook.MAPIFolder)host.Calendar.Parent).Folders.Add("Calendar_iPC ana WALL", Outlook.OlDefaultFolders.olFolderCalendar);
            ((Outlook.AppointmentItem)kept.Items.Add(Outlook.OlItemType.olAppointmentItem)).Save();
            host.Load();

            Assert.Same(kept, host.AddIn.myMAPIFolders[0]);
            Assert.Equal(0, kept.Items.Count);
            // Load clears id_outlook for the live entry but leaves the one with status D as it
            // was.
            Assert.Equal(DBNull.Value, Db.Value("select id_outlook from webcal_entry_user where cal_id = 1"));
            Assert.Equal("from the last session", Db.Value("select id_outlook from webcal_entry_user where cal_id = 2"));
            Assert.Equal(Db.Today, Db.Value("select sincro_date from webcal_sincro where login = 'ana'"));
        }

        [Fact]
        public void A_pasted_appointment_gets_calid_minus_one()
        {
            Db.Entry(1, "ana", "ana", "Ana meeting", date);
            host.Load();
            host.Press("Synchronize");
            Outlook.MAPIFolder folder = host.Folder("Calendar_iPC ana WALL");
            host.Explorer.CurrentFolder = folder;
            host.Explorer.AddToSelection(folder.Items[1]);
            host.Explorer.Copy();
            host.Explorer.Paste(folder);

            // The original keeps cal_id 1 and the pasted copy carries -1, both with the same
            // subject.
            Assert.Equal(new[] { "Ana meeting", "Ana meeting" }, new[] { Host.WithCalid(folder, 1).Single().Subject, Host.WithCalid(folder, -1).Single().Subject });
        }

        [Fact]
        public void DelAppt_deletes_an_item_for_good_through_CDO()
        {
            host.Load();
            host.AddIn.delAppt(host.AddIn.appointmentItem);

            // Gone from the calendar without reaching Deleted Items, unlike
            // AppointmentItem.Delete, which moves the item there.
            Assert.Equal(0, host.Calendar.Items.Count);
            Assert.Equal(0, host.App.GetNamespace("MAPI").GetDefaultFolder(Outlook.OlDefaultFolders.olFolderDeletedItems).Items.Count);
        }
    }
}
