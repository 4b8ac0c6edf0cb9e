/*
 * Lists the users of one approved period so an approver can approve each one, remove their
 * approval, or open their hours for editing. The constructor shows the period's dates and loads
 * its users from ApprovalService. The users are sorted by decoded name and bound to the list as a
 * new ObservableCollection. Each approve or remove-approval action, each collapse of an expanded
 * row, and each "popped" message from ListHoursPage reloads the list from the service. Tapping
 * rows keeps at most one row expanded and sets the approve button's text and font size from that
 * user's approval.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using ProjectHours;
using ProjectHours.Models;
using ProjectHours.Services;
using ProjectHoursApp.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ProjectHoursApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApprovedPeriodPage : ContentPage
    {
        /// <summary>
        /// The one row currently marked IsSelected, so the next tap on another row can collapse it.
        /// It is set back to null when that row is tapped again.
        /// </summary>
        private UserListItem lastItemSelected = null;
        /// <summary>
        /// The period passed in by the caller. Its Id keys every ApprovalService call on this page.
        /// </summary>
        private ApprovedPeriodListItem approvedPeriodSelected = null;

        public ApprovedPeriodPage(ApprovedPeriodListItem selectedItem)
        {
            InitializeComponent();
            // Rows are built in code (LoadDataTemplate): tap to expand, highlight and the totals.
            UsersForApproval.ItemTemplate = LoadDataTemplate();

            this.approvedPeriodSelected = selectedItem;

            LabelPeriod.Text = selectedItem.FormattedStartDate + " - " + selectedItem.FormattedEndDate;

            GetUsersForApproval();

            // Reloads users whenever a ListHoursPage sends "popped", so totals reflect hours
            // edited there. MainPage removes the subscription when this modal page closes.
            MessagingCenter.Subscribe<ListHoursPage>(this, "popped", (ListHoursPage sender)
                 => { RefreshList(sender); });
        }

        private void Back_Clicked(object sender, EventArgs e)
        {
            Navigation.PopModalAsync();
            // The "popped" message is sent right after the pop starts, without waiting for it to
            // finish.
            MessagingCenter.Send<ApprovedPeriodPage>(this, "popped");
        }

        private void GetUsersForApproval()
        {
            // Clearing the selection first means that after any reload no row is selected. The
            // approve and modify buttons then ask the user to pick a row again.
            this.UsersForApproval.SelectedItem = null;

            List<User> users = new ApprovalService().GetUsersForApproval(this.approvedPeriodSelected.Id);

            // If the service returns null or no users, ItemsSource is left as it was, so the
            // earlier rows stay on screen.
            if (users != null && users.Count > 0)
            {
                // Each User becomes a fresh UserListItem, so row state such as IsSelected from the
                // previous load is not carried over.
                var usersList = users.Select(u =>

                                        new UserListItem
                                        {
                                            Id = u.Id
                                            ,UserName = u.DecodedUserName
                                            ,Approved = u.Approved
                                            ,ParentProjects = u.ParentProjects
                                            ,Projects = u.Projects
                                            ,ProjectTotalTime = u.TotalTime
                                            ,ContractHours = u.FormattedContractHours
                                        }).OrderBy(i => i.UserName);

                    
                ObservableCollection<UserListItem> userListItems = new ObservableCollection < UserListItem >();

                foreach (UserListItem userListItem in usersList)
                {
                    userListItems.Add(userListItem);
                }

                this.UsersForApproval.ItemsSource = userListItems;
            }
        }

        /// <summary>
        /// The sender is ignored; the parameter only matches the subscription callback.
        /// </summary>
        private void RefreshList(object sender)
        {
            GetUsersForApproval();
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Reads the list's SelectedItem rather than the sender, so it relies on the list
            // having selected the tapped row before this handler runs.
            UserListItem item = (UserListItem)this.UsersForApproval.SelectedItem;

            // Tapping the expanded row again collapses it by reloading the whole list, which also
            // clears the selection.
            if (item.IsSelected == true)
            {
                GetUsersForApproval();
                this.lastItemSelected = null;
            }
            else
            {
                item.IsSelected = true;

                // The new row is expanded before the previous one is collapsed, so at most one row
                // stays expanded.
                if (this.lastItemSelected != null)
                {
                    this.lastItemSelected.IsSelected = false;
                }

                this.lastItemSelected = item;
            }

            // The label names the action the button will take for this user: remove approval in
            // Micro size, or approve in Small size.
            if (item.Approved)
            {
                ApproveUserButton.Text = L10n.Localize("RemoveApproval");
                ApproveUserButton.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));
            }
            else
            {
                ApproveUserButton.Text = L10n.Localize("Approve");
                ApproveUserButton.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            }

        }

        private void ApproveUserButton_Clicked(object sender, EventArgs e)
        {
            if (this.UsersForApproval.SelectedItem != null)
            {
                UserListItem item = (UserListItem)this.UsersForApproval.SelectedItem;

                // The button toggles approval for this user within the selected period.
                if (item.Approved)
                {
                   new ApprovalService().UnApprove(this.approvedPeriodSelected.Id, item.Id);
                }
                else
                {
                    new ApprovalService().Approve(this.approvedPeriodSelected.Id, item.Id);
                }

                // Reloading takes the Approved flags from the service, and it also clears the
                // selection.
                GetUsersForApproval();
            }
            else
            {
                DisplayAlert(L10n.Localize("Approve"), L10n.Localize("ValidateViewApproveHours"), "OK");
            }
        }

        private void CheckboxApproved_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
        }

        private void ModifyHours_Clicked(object sender, EventArgs e)
        {
            if (this.UsersForApproval.SelectedItem != null)
            {
                UserListItem item = (UserListItem)this.UsersForApproval.SelectedItem;

                // Hours of an approved user cannot be edited until the approval is removed.
                if (item.Approved)
                {
                    DisplayAlert(L10n.Localize("UpdateHours"), L10n.Localize("CannotEditHoursForApprovedUser"), "OK");
                }
                else
                {
                    // Wrapping ListHoursPage in a NavigationPage gives the modal page its own
                    // navigation stack.
                    Navigation.PushModalAsync(new NavigationPage(new ListHoursPage(item)));
                }
            }
            else
            {
                DisplayAlert(L10n.Localize("UpdateHours"), L10n.Localize("ValidateUpdate"), "OK");
            }
        }
    }
}
