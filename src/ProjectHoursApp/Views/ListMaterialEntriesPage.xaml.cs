/*
 * Lists the current user's material entries for a project chosen in a picker, and lets the user
 * add, edit or delete them. The constructor builds a view model holding the project list, binds
 * the picker and the list to it, and subscribes to a "popped" message from the entry page. Picking
 * a project, finishing a delete and receiving that message all go through RefreshList, which
 * reloads entries for the stored user id and the selected project. Editing is allowed only for the
 * Admin role or the entry's owner.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using ProjectHours;
using ProjectHours.Security;
using ProjectHours.Services;
using ProjectHoursApp.Model;
using ProjectHoursApp2.Views;
using Xamarin.Forms;

namespace ProjectHoursApp.Views
{
    public partial class ListMaterialEntriesPage : ContentPage
    {
        MaterialsPageViewModel ViewModel;

        public ListMaterialEntriesPage()
        {
            InitializeComponent();
            // When no one is logged in the app's main page is replaced, but the constructor still
            // goes on to build this page.
            if (!new LoginManager().IsLoggedIn())
            {
                Application.Current.MainPage = new MainPage();
            }

            ViewModel = new MaterialsPageViewModel();
            ViewModel.Projects = new ProjectService().GetProjects();

            // Any MaterialEntryPage that sends "popped" makes this page reload its list, so
            // changes made there show up here.
            MessagingCenter.Subscribe<MaterialEntryPage>(this, "popped", (sender) =>
            {
                RefreshList(sender);
            });

            configureProjectPicker();
            configureMaterialEntriesList();
        }

        private void configureProjectPicker()
        {
            projectPicker.Title = L10n.Localize("SelectMaterialsProject");
            projectPicker.BindingContext = ViewModel;

            projectPicker.SetBinding(Picker.ItemsSourceProperty, nameof(ViewModel.Projects));
            projectPicker.ItemDisplayBinding = new Binding("Name");
            // The picker's selection flows into ViewModel.SelectedProject, which RefreshList and
            // the add and edit handlers read.
            projectPicker.SetBinding(Picker.SelectedItemProperty, nameof(ViewModel.SelectedProject));
        }

        /// <summary>
        /// Returns true for any entry when the stored account's role is "Admin"; otherwise only
        /// when the entry's ApplicationUserId equals the "UserId" kept in application properties.
        /// </summary>
        private bool IsAllowedToEdit(MaterialsEntry entry)
        {
            Task<AccountInfo> accountInfoTask = SecureStorageAccountStore.GetAccountAsync();
            // Blocks until the account lookup finishes, because this check is synchronous.
            AccountInfo accountInfo = accountInfoTask.Result;

            if (accountInfo.Role == "Admin")
            {
                return true;
            }

            string CurrentUserId;
            CurrentUserId = (string)App.Current.Properties["UserId"];

            if (entry.ApplicationUserId == CurrentUserId)
            {
                return true;
            }
            return false;
        }

        private void configureMaterialEntriesList()
        {
            MaterialEntries.SetBinding(ListView.SelectedItemProperty, nameof(ViewModel.SelectedMaterialsEntry));
        }

        /// <summary>
        /// Matches the message callback's signature; the sender is ignored.
        /// </summary>
        void RefreshList(object sender)
        {
            RefreshList();
        }

        void RefreshList()
        {
            // With no project chosen there is nothing to query, so the current list stays as it
            // is.
            if (ViewModel.SelectedProject == null)
            {
                return;
            }

            string CurrentUserId;
            CurrentUserId = (string)App.Current.Properties["UserId"];

            List < MaterialsEntry > materials = new MaterialsEntryService().GetMaterialEntries(CurrentUserId, ViewModel.SelectedProject.Id.ToString());
            ViewModel.MaterialEntries = new ObservableCollection<MaterialsEntry>(materials);
            // Clears the selection before swapping the item source, so no entry from the old list
            // stays selected.
            MaterialEntries.SelectedItem = null;
            MaterialEntries.ItemsSource = ViewModel.MaterialEntries;
        }

        async void AddMaterialEntry_Clicked(object sender, EventArgs e)
        {
            if (ViewModel.SelectedProject != null)
            {
                // The chosen project is passed along so that the new entry is created for it.
                await Navigation.PushModalAsync(new NavigationPage(new MaterialEntryPage(ViewModel.SelectedProject)));
            }
            else
            {
                await DisplayAlert(L10n.Localize("Add"), L10n.Localize("MustSelectProject"), "OK"); ;
            }
        }

        void ModifyMaterialEntry_Clicked(object sender, EventArgs e)
        {
            EditMaterialEntry();
        }

        async void DeleteMaterialEntry_Clicked(object sender, EventArgs e)
        {
            await RemoveMaterialEntry();
            // Runs whether or not the user confirmed, so the list reloads even when nothing was
            // deleted.
            RefreshList();
        }

        async void EditMaterialEntry()
        {
            if (MaterialEntries.SelectedItem != null)
            {

                var entry = (MaterialsEntry)MaterialEntries.SelectedItem;
                if (IsAllowedToEdit(entry))
                {
                    // Opens the entry page with both the entry and its project so it can edit that
                    // entry.
                    await Navigation.PushModalAsync(new NavigationPage(new MaterialEntryPage(entry, ViewModel.SelectedProject)));
                }
                else
                {
                    await DisplayAlert(L10n.Localize("Update"), L10n.Localize("MustBeAdminToUpdateMaterialEntry"), "OK"); ;
                }
            }
            else
            {
                await DisplayAlert(L10n.Localize("Update"), L10n.Localize("MustSelectMaterialEntry"), "OK");
            }
        }

        async Task RemoveMaterialEntry()
        {

            if (MaterialEntries.SelectedItem != null)
            {
                var entry = (MaterialsEntry)MaterialEntries.SelectedItem;

                // Returns true only when the user taps "Yes"; "No" leaves the entry in place.
                bool confirmation = await DisplayAlert(L10n.Localize("DeleteMaterialsEntry"), L10n.Localize("DeleteMaterialsEntryConfirmation"), L10n.Localize("Yes"), L10n.Localize("No"));
                if (confirmation)
                {
                    new MaterialsEntryService().DeleteMaterialsEntry(entry.Id);
                }
            }
            else
            {
                await DisplayAlert(L10n.Localize("DeleteMaterialsEntry"), L10n.Localize("MustSelectMaterialEntry"), "OK");
            }
        }

        /// <summary>
        /// Changing the project reloads the list for the new selection.
        /// </summary>
        private void projectPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            RefreshList();
        }
    }
}
