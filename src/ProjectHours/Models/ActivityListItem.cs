/*
 * Models one activity row in a list: its ids, name, description and two flags, with each flag also
 * given as localized text through L10n.Localize. Only IsSelected raises PropertyChanged, so a
 * bound view refreshes when selection toggles but not when the other properties change.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace ProjectHours.Models
{
    public class ActivityListItem : INotifyPropertyChanged
    {
        public Guid Id { get; set; }
        public Guid ProjectId { get; set; }
        public string Name { get; set; }
        public bool Active { get; set; }
        /// <summary>
        /// Recomputed on every read from Active, so it never goes stale; it raises no change
        /// notification of its own.
        /// </summary>
        public string ActiveText
        {
            get
            {
                if (Active)
                    return L10n.Localize("StatusActive");
                else
                    return L10n.Localize("StatusInactive");
            }
        }
        public string DisplayInReportsText
        {
            get
            {
                if (DisplayInReports)
                    return L10n.Localize("DisplayInReportYes");
                else
                    return L10n.Localize("DisplayInReportNo");
            }
        }
        public bool DisplayInReports { get; set; }
        public string Description { get; set; }
        private bool isSelected = false;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                // Fires even when the new value equals the old one.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelected"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
