/*
 * Holds one project as a row for a list, with localized status text derived from its Active and
 * DisplayInReports flags and a selection flag that raises change notification. IsSelected is the
 * only property here that raises PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ProjectHours.Models
{
    public class ProjectListItem : INotifyPropertyChanged
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid OrganisationId { get; set; }
        public bool Active { get; set; }
        /// <summary>
        /// Each read calls L10n.Localize again, so the text follows the current Active value, but
        /// changing Active raises no notification for this property.
        /// </summary>
        public string ActiveText {
            get {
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

        public List<ApiActivityInfo> Activities { get; set; }

        private bool isSelected = false;
        public bool IsSelected
        {
            get => isSelected;
            // Every assignment raises PropertyChanged, even when the value is unchanged.
            set
            {
                isSelected = value;
                PropertyChanged?.Invoke(
                    this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
