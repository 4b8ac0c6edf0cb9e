/*
 * Lists the approved periods returned by ApprovalService, newest start first, and lets the user
 * open one on an ApprovedPeriodPage. The constructor replaces the app's main page when
 * LoginManager reports no login, then loads the list. It loads the list again whenever a
 * ProjectPage or ListActivitiesPage sends "popped" through MessagingCenter. Tapping a row moves
 * the highlight from the row in lastItemSelected to the tapped row, and the button opens whichever
 * row the ListView has selected.
 */
using ProjectHours;
using ProjectHours.Models;
using ProjectHours.Services;
using ProjectHoursApp.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using ProjectHoursApp.UIComponents;

using ProjectHoursApp.Utilities;

namespace ProjectHoursApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListApprovedPeriodsPage : ContentPage
    {
        /// <summary>
        /// Row whose IsSelected is currently true, so the next tap can switch it off; null after a
        /// reload clears the highlight.
        /// </summary>
        ApprovedPeriodListItem lastItemSelected;

        public ListApprovedPeriodsPage()
        {
            InitializeComponent();

            if (!new LoginManager().IsLoggedIn())
            {
                Application.Current.MainPage = new ProjectHoursApp2.Views.MainPage();
            }

            if (Device.RuntimePlatform == Device.iOS && !Utilities.Utilities.IsASmallDevice())
            {
                ApproveHoursButton.Margin = new Thickness(6, 6, 6, 30);
            }

            // Both subscriptions only fetch the list again; the sender is passed on but not used.
            MessagingCenter.Subscribe<ProjectPage>(this, "popped", (sender) =>
            {
                this.RefreshList(sender);
            });

            MessagingCenter.Subscribe<ListActivitiesPage>(this, "popped", (sender) =>
            {
                this.RefreshList(sender);
            });

            GetApprovedPeriods();
        }

        private void GetApprovedPeriods()
        {
            // Selection is cleared on every load, even when the null branch keeps the old source,
            // so the button needs a new tap afterwards.
            ApprovedPeriods.SelectedItem = null;
            
            ApprovalService approvalService = new ApprovalService();
            List<ApprovedPeriod> approvedPeriods = approvalService.GetApprovedPeriods();

            // On a null result the ItemsSource is left as it was; an empty result (also from a
            // failed request) empties the list, so no period from an earlier load stays to be opened.
            if (approvedPeriods != null && approvedPeriods.Count > 0)
            {
                // A period that starts later comes first; periods with equal start dates keep the
                // service's order, since OrderByDescending is a stable sort.
                IOrderedEnumerable<ApprovedPeriodListItem> results = approvedPeriods.Select(ap => new ApprovedPeriodListItem
                {
                    Id = ap.Id,
                    Comment = ap.Comment,
                    EndDate = ap.EndDate,
                    StartDate = ap.StartDate,
                })
                .OrderByDescending(i => i.StartDate);


                ObservableCollection<ApprovedPeriodListItem> source = new ObservableCollection<ApprovedPeriodListItem>();

                foreach (ApprovedPeriodListItem item in results)
                {
                    source.Add(item);
                }
                ApprovedPeriods.ItemsSource = source;
            }
            else if (approvedPeriods != null)
            {
                ApprovedPeriods.ItemsSource = new ObservableCollection<ApprovedPeriodListItem>();
            }
        }

        private void RefreshList(object sender)
        {
            GetApprovedPeriods();
        }

        private void ApproveHoursButton_Clicked(object sender, EventArgs e)
        {
            if (ApprovedPeriods.SelectedItem != null)
            {
                // Wrapping the page in a NavigationPage gives the modal page its own navigation
                // stack.
                Navigation.PushModalAsync(new NavigationPage(new ApprovedPeriodPage(((ApprovedPeriodListItem)ApprovedPeriods.SelectedItem))));
            }
            else
            {
                DisplayAlert(L10n.Localize("ApproveHours"), L10n.Localize("ValidatePeriod"), "OK");
            }
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Tapping the row that is already highlighted reloads the list, which removes both the
            // highlight and the selection. Tapping any other row switches the new row on before
            // switching the previous one off.
            var selectedItem = ((ApprovedPeriodListItem)ApprovedPeriods.SelectedItem);
            if (selectedItem.IsSelected)
            {
                GetApprovedPeriods();
                lastItemSelected = null;
            }
            else
            {
                selectedItem.IsSelected = true;

                if (lastItemSelected != null)
                {
                    lastItemSelected.IsSelected = false;
                }

                lastItemSelected = selectedItem;
            }
        }

    }
}
