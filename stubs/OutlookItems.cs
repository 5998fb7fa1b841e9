// Stand-in for Outlook's appointment and contact items, recurrence patterns and their
// exceptions, part of the Outlook stand-in (see Outlook.cs). Start, End and Duration stay in
// step; a recurring series works out its own occurrences.
using System;
using System.Collections.Generic;

namespace Outlook
{
    public class AppointmentItem : IStoredItem
    {
        readonly AppointmentItem master;
        DateTime start;
        DateTime end;
        bool allDay;
        string requiredAttendees = "";
        RecurrencePattern pattern;

        internal AppointmentItem(MAPIFolder folder)
        {
            Parent = folder;
            CreationTime = DateTime.Now;
            start = CreationTime.Date.AddHours(CreationTime.Hour + 1);
            end = start.AddMinutes(30);
            UserProperties = new UserProperties();
            Recipients = new Recipients();
        }

        /// <summary>An occurrence of master's series starting at start.</summary>
        internal AppointmentItem(AppointmentItem master, DateTime start) : this((MAPIFolder)master.Parent)
        {
            this.master = master;
            Subject = master.Subject;
            Body = master.Body;
            Location = master.Location;
            Categories = master.Categories;
            BusyStatus = master.BusyStatus;
            UserProperties = master.UserProperties;
            this.start = start;
            end = start.AddMinutes(master.Duration);
            allDay = master.allDay;
        }

        public event CancelEventHandler Write;
#pragma warning disable 67, 414
        // Hooked by the add-in; the stand-in opens no inspector and sends no mail, so never raises them.
        public event CancelEventHandler Open;
        public event CancelEventHandler Send;
#pragma warning restore 67, 414
        public event BeforeDeleteEventHandler BeforeDelete;

        /// <summary>The folder; public, as the add-in reads it by reflection.</summary>
        public object Parent { get; internal set; }

        /// <summary>Set at the first save; public, as the add-in reads it by reflection.</summary>
        public string EntryID { get; internal set; }

        /// <summary>Public, as the add-in sets it by reflection.</summary>
        public string Organizer { get; set; }

        public DateTime CreationTime { get; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string Location { get; set; }
        public string Categories { get; set; }
        public bool IsOnlineMeeting { get; set; }
        public bool ReminderSet { get; set; }
        public int ReminderMinutesBeforeStart { get; set; } = 15;
        public bool ResponseRequested { get; set; }
        public OlBusyStatus BusyStatus { get; set; } = OlBusyStatus.olBusy;
        public OlImportance Importance { get; set; } = OlImportance.olImportanceNormal;
        public OlMeetingStatus MeetingStatus { get; set; }
        public OlSensitivity Sensitivity { get; set; }
        public UserProperties UserProperties { get; private set; }
        public Recipients Recipients { get; private set; }

        /// <summary>Moving the start keeps the duration.</summary>
        public DateTime Start
        {
            get { return start; }
            set { end = value + (end - start); start = value; }
        }

        public DateTime End
        {
            get { return end; }
            set { end = value; }
        }

        /// <summary>Minutes from Start to End.</summary>
        public int Duration
        {
            get { return (int)(end - start).TotalMinutes; }
            set { end = start.AddMinutes(value); }
        }

        /// <summary>An all-day item runs from midnight over whole days.</summary>
        public bool AllDayEvent
        {
            get { return allDay; }
            set
            {
                allDay = value;
                if (value)
                {
                    int days = Math.Max(1, (int)Math.Ceiling((end - start.Date).TotalDays));
                    start = start.Date;
                    end = start.AddDays(days);
                }
            }
        }

        /// <summary>"a;b;" gives one required recipient per name.</summary>
        public string RequiredAttendees
        {
            get { return requiredAttendees; }
            set { requiredAttendees = value ?? ""; Recipients.Set(requiredAttendees); }
        }

        public bool IsRecurring
        {
            get { return pattern != null; }
        }

        MAPIFolder IStoredItem.Folder
        {
            get { return (MAPIFolder)Parent; }
            set { Parent = value; }
        }

        string IStoredItem.EntryID
        {
            get { return EntryID; }
            set { EntryID = value; }
        }

        /// <summary>Makes the item recurring: weekly on the start's day from its date, with no end.</summary>
        public RecurrencePattern GetRecurrencePattern()
        {
            if (pattern == null)
            {
                pattern = new RecurrencePattern(this);
            }
            return pattern;
        }

        /// <summary>
        /// Raises Write, which may cancel; then adds a new item to its folder or reports the
        /// change of a saved one. An occurrence is kept as a changed exception of its series.
        /// </summary>
        public void Save()
        {
            if (master != null)
            {
                master.pattern.Exceptions.Set(new Exception(this, false));
                return;
            }
            bool cancel = false;
            Host.Call(() => Write?.Invoke(ref cancel));
            if (!cancel)
            {
                ((MAPIFolder)Parent).Items.Save(this);
            }
        }

        /// <summary>
        /// Raises BeforeDelete, which may cancel; then moves the item to Deleted Items. An
        /// occurrence becomes a deleted exception of its series.
        /// </summary>
        public void Delete()
        {
            if (master != null)
            {
                master.pattern.Exceptions.Set(new Exception(this, true));
                return;
            }
            bool cancel = false;
            Host.Call(() => BeforeDelete?.Invoke(this, ref cancel));
            if (!cancel)
            {
                ((MAPIFolder)Parent).Store.Delete(this);
            }
        }

        /// <summary>No inspector is ever open in the stand-in, so there is nothing to close.</summary>
        public void Close(OlInspectorClose SaveMode)
        {
        }

        internal DateTime OriginalDate
        {
            get { return start; }
        }

        /// <summary>An unsaved copy with its own properties and no handlers.</summary>
        internal AppointmentItem Copy()
        {
            AppointmentItem copy = (AppointmentItem)MemberwiseClone();
            copy.Write = null;
            copy.Open = null;
            copy.Send = null;
            copy.BeforeDelete = null;
            copy.EntryID = null;
            copy.UserProperties = UserProperties.Copy();
            copy.Recipients = new Recipients();
            copy.Recipients.Set(requiredAttendees);
            copy.pattern = pattern == null ? null : pattern.CopyFor(copy);
            return copy;
        }
    }

    public class RecurrencePattern
    {
        AppointmentItem master;

        internal RecurrencePattern(AppointmentItem master)
        {
            this.master = master;
            RecurrenceType = OlRecurrenceType.olRecursWeekly;
            DayOfWeekMask = (OlDaysOfWeek)(1 << (int)master.Start.DayOfWeek);
            Interval = 1;
            PatternStartDate = master.Start.Date;
            PatternEndDate = new DateTime(4500, 12, 31);
            Exceptions = new Exceptions();
        }

        public OlRecurrenceType RecurrenceType { get; set; }
        public OlDaysOfWeek DayOfWeekMask { get; set; }
        public int Interval { get; set; }

        /// <summary>For a monthly series by weekday: the week of the month, 5 for the last.</summary>
        public int Instance { get; set; }

        /// <summary>The series' start time of day, which is its item's.</summary>
        public DateTime StartTime
        {
            get { return master.Start; }
            set { master.Start = master.Start.Date + value.TimeOfDay; }
        }

        /// <summary>The series' end time of day, which is its item's.</summary>
        public DateTime EndTime
        {
            get { return master.End; }
            set { master.End = master.Start.Date + value.TimeOfDay; }
        }

        /// <summary>The length of each occurrence, which is its item's Duration.</summary>
        public int Duration
        {
            get { return master.Duration; }
            set { master.Duration = value; }
        }
        public DateTime PatternStartDate { get; set; }
        public DateTime PatternEndDate { get; set; }
        public Exceptions Exceptions { get; private set; }

        /// <summary>How many days from PatternStartDate to PatternEndDate the series falls on.</summary>
        public int Occurrences
        {
            get
            {
                int count = 0;
                for (DateTime day = PatternStartDate.Date; day <= PatternEndDate.Date; day = day.AddDays(1))
                {
                    if (Occurs(day))
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        /// <summary>The occurrence that starts at StartDate; it throws when none of the series does.</summary>
        public AppointmentItem GetOccurrence(DateTime StartDate)
        {
            if (!Occurs(StartDate.Date) || StartDate.TimeOfDay != master.Start.TimeOfDay)
            {
                throw new ArgumentException("No occurrence of the series starts at " + StartDate);
            }
            Exception exception = Exceptions.Find(StartDate);
            if (exception == null)
            {
                return new AppointmentItem(master, StartDate);
            }
            if (exception.Deleted)
            {
                throw new ArgumentException("The occurrence at " + StartDate + " was deleted");
            }
            return exception.AppointmentItem;
        }

        internal bool Occurs(DateTime day)
        {
            DateTime first = PatternStartDate.Date;
            if (day < first || day > PatternEndDate.Date)
            {
                return false;
            }
            int interval = Math.Max(1, Interval);
            int months = (day.Year - first.Year) * 12 + day.Month - first.Month;
            bool onWeekday = ((int)DayOfWeekMask & (1 << (int)day.DayOfWeek)) != 0;
            switch (RecurrenceType)
            {
                case OlRecurrenceType.olRecursDaily:
                    return (day - first).Days % interval == 0;
                case OlRecurrenceType.olRecursWeekly:
                    return onWeekday && (((day - first).Days + (int)first.DayOfWeek) / 7) % interval == 0;
                case OlRecurrenceType.olRecursMonthly:
                    return day.Day == first.Day && months % interval == 0;
                case OlRecurrenceType.olRecursMonthNth:
                    int week = Instance == 5 && day.AddDays(7).Month != day.Month ? 5 : (day.Day - 1) / 7 + 1;
                    return onWeekday && week == Instance && months % interval == 0;
                default:
                    return day.Month == first.Month && day.Day == first.Day && (day.Year - first.Year) % interval == 0;
            }
        }

        internal RecurrencePattern CopyFor(AppointmentItem copy)
        {
            RecurrencePattern pattern = (RecurrencePattern)MemberwiseClone();
            pattern.master = copy;
            pattern.Exceptions = Exceptions.Copy();
            return pattern;
        }
    }

    public class Exceptions
    {
        readonly List<Exception> list = new List<Exception>();

        public int Count
        {
            get { return list.Count; }
        }

        /// <summary>From 1, as in Outlook.</summary>
        public Exception this[int Index]
        {
            get { return list[Index - 1]; }
        }

        internal Exception Find(DateTime originalDate)
        {
            return list.Find(e => e.OriginalDate == originalDate);
        }

        /// <summary>An occurrence changed or deleted again replaces its earlier exception.</summary>
        internal void Set(Exception exception)
        {
            list.RemoveAll(e => e.OriginalDate == exception.OriginalDate);
            list.Add(exception);
        }

        internal Exceptions Copy()
        {
            Exceptions copy = new Exceptions();
            copy.list.AddRange(list);
            return copy;
        }
    }

    /// <summary>An occurrence of a series that was changed or deleted.</summary>
    public class Exception
    {
        internal Exception(AppointmentItem occurrence, bool deleted)
        {
            AppointmentItem = occurrence;
            Deleted = deleted;
            OriginalDate = occurrence.OriginalDate;
        }

        public AppointmentItem AppointmentItem { get; }
        public bool Deleted { get; }
        public DateTime OriginalDate { get; }
    }

    public class ContactItem : IStoredItem
    {
        MAPIFolder folder;
        string entryId;

        internal ContactItem(MAPIFolder folder)
        {
            this.folder = folder;
        }

        public string BusinessFaxNumber { get; set; }
        public string BusinessTelephoneNumber { get; set; }
        public string Categories { get; set; }
        public string CompanyName { get; set; }
        public string Email1Address { get; set; }
        public string Email2Address { get; set; }
        public string Email3Address { get; set; }
        public string Email1AddressType { get; set; }
        public string Email2AddressType { get; set; }
        public string Email3AddressType { get; set; }
        public string Email1DisplayName { get; set; }
        public string Email2DisplayName { get; set; }
        public string Email3DisplayName { get; set; }
        public string FileAs { get; set; }
        public string FullName { get; set; }
        public string JobTitle { get; set; }
        public string MobileTelephoneNumber { get; set; }

        MAPIFolder IStoredItem.Folder
        {
            get { return folder; }
            set { folder = value; }
        }

        string IStoredItem.EntryID
        {
            get { return entryId; }
            set { entryId = value; }
        }

        public void Save()
        {
            folder.Items.Save(this);
        }

        public void Close(OlInspectorClose SaveMode)
        {
        }
    }
}
