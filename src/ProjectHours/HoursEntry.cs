/*
 * Represents one logged time entry: the project and parent project, activity, hourly rate,
 * duration, optional start and end times, a travel flag and time-zone data. Its formatted
 * properties compute display text from the raw fields on every read and store nothing, so changing
 * Hours, Minutes, StartTime, EndTime or Travel changes what they return.
 */
using System;
using ProjectHours.Services;
using ProjectHoursApp.Model;
using Xamarin.Forms;

// ReSharper disable once CheckNamespace
namespace ProjectHours
{
    public class HoursEntry
    {
        public Guid Id { get; set; }

        public string ApplicationUserId { get; set; }

        public Guid ProjectId { get; set; }
        public Guid? ParentProjectId { get; set; }

        public string ProjectName { get; set; }

        public string ParentProjectName { get; set; }

        public Guid? ActivityId { get; set; }

        public Guid? HourlyRateId { get; set; }

        public string HourlyRateName { get; set; }

        public string ActivityName { get; set; }

        public int? Hours { get; set; }

        public int? Minutes { get; set; }

        /// <summary>
        /// Each part is padded to two digits, and a null part becomes "00". For example, Hours 7
        /// and Minutes 5 give "07:05", and Hours null with Minutes 30 gives "00:30". Values with
        /// three or more digits are not cut, so Hours 123 gives "123:00".
        /// </summary>
        public string FormattedTimeAmount
        {
            get
            {
                var hour = "00";
                if (Hours.HasValue)
                {
                    hour = Hours.ToString();
                    hour = hour.PadLeft(2, '0');
                }

                var minute = "00";
                if (Minutes.HasValue)
                {
                    minute = Minutes.ToString();
                    minute = minute.PadLeft(2, '0');
                }

                return $"{hour}:{minute}";
            }
        }

        public string FormattedStartEndTime
        {
            get
            {
                // Both times must be set. If either is missing, the result is null and no range is
                // shown. The localized "To" word goes between the two short time strings.
                if (StartTime.HasValue && EndTime.HasValue )
                {
                    return StartTime.Value.ToShortTimeString()+" "+L10n.Localize("To")+" "+EndTime.Value.ToShortTimeString();
                }

                return null;
            }
        }

        public DateTime? StartTime { get; set; }

        public DateTime? EndTime { get; set; }

        public bool Travel { get; set; }

        public string TravelText
        {
            get
            {
                // Returns localized travel text only for travel entries, and null otherwise.
                if (Travel)
                {
                    return L10n.Localize("TravelTimeListItem");
                }
                else
                {
                    return null;
                }
               
            }
        }

        /// <summary>
        /// DateTime.Today is read when the entry is created, so a new entry defaults to that day at
        /// midnight.
        /// </summary>
        private DateTime _date = DateTime.Today;
        public DateTime Date {
            
            get=>_date;
            set {
                _date = value;
            }
        }

        public DateTime EntryCreated { get; set; }

        public string Comment { get; set; }

        public string TimeZone { get; set; }

        public long UtcTimeOffSet { get; set; }
    }
}
