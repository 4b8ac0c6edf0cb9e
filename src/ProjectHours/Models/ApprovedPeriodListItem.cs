/*
 * Models one approved period row in a list: its id, comment and start and end dates, with the
 * dates also shown as current-culture short date strings and joined into one range. The Comment
 * setter swaps empty input for a localized fallback, and only IsSelected raises PropertyChanged.
 */
using System;
using System.ComponentModel;

namespace ProjectHours.Models
{
    public class ApprovedPeriodListItem : INotifyPropertyChanged
    {
        private string _comment;

        public Guid Id { get; set; }
        public string Comment
        {
            get => _comment;
            // Null or empty input stores the localized "Period" text, so the getter can return
            // null only before any assignment.
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    _comment = value;
                }
                else
                {
                    _comment = L10n.Localize("Period");
                }
            }
        }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        /// <summary>
        /// Both ends use the culture current at read time; with pattern M/d/yyyy, March 1 to March
        /// 31 reads "3/1/… - 3/31/…" with the year filled in.
        /// </summary>
        public string FormattedDateRange => FormattedStartDate + " - " + FormattedEndDate;
        public string FormattedStartDate => StartDate.ToString(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
        public string FormattedEndDate => EndDate.ToString(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);

        private bool isSelected = false;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelected"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
