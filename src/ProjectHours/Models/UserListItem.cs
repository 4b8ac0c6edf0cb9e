/*
 * Holds one user as a row for a list: hour totals kept as preformatted strings, per-project and
 * parent-project totals, and a selection flag that raises change notification.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ProjectHoursApp.Model;

namespace ProjectHours.Models
{
    public class UserListItem : INotifyPropertyChanged
    {
        public Guid Id { get; set; }
        public string UserName { get; set; }
        public bool Approved { get; set; }

        public string ProjectTotalTime { get; set; }

        public string ContractHours { get; set; }

        public List<ParentProjectTotal> ParentProjects { get; set; }
        public List<ProjectTotal> Projects { get; set; }

        private bool isSelected = false;
        public bool IsSelected
        {
            get => isSelected;
            // Notifies on every assignment, even an unchanged one; no other property here raises
            // PropertyChanged.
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
