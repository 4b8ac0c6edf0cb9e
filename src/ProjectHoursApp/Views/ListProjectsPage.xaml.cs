/*
 * Shows projects from ProjectService in a list sorted by name, and lets the user add, edit or
 * delete the selected project or manage its activities through modal pages. The constructor sends
 * a logged-out user to MainPage, subscribes to "popped" messages from ProjectPage and
 * ListActivitiesPage, and loads the list. Those messages and a successful delete all reload the
 * list through GetProjects. Tapping a row toggles its IsSelected flag, and lastItemSelected
 * remembers the flagged row so it can be cleared when another row is tapped.
 */
using ProjectHours;
using ProjectHours.Models;
using ProjectHours.Services;
using ProjectHoursApp;
using ProjectHoursApp2.Views;
using System;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ProjectHoursApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListProjectsPage : ContentPage
    {
        /// <summary>
        /// The row whose IsSelected flag was last set by a tap, or null after the flagged row is
        /// tapped again.
        /// </summary>
        private ProjectListItem lastItemSelected;
        public ListProjectsPage()
        {
            InitializeComponent();
            // Replacing MainPage does not end the constructor, so the subscriptions and the first
            // load still run.
            if (!new LoginManager().IsLoggedIn())
            {
                Application.Current.MainPage = new MainPage();
            }
            // Only on iOS devices that are not small does the ManageActivities button get a
            // 30-unit bottom margin.
            if (Device.RuntimePlatform == Device.iOS && !ProjectHoursApp.Utilities.Utilities.IsASmallDevice())
            {
                ManageActivities.Margin = new Thickness(6, 6, 6, 30);
            }   
            // Both subscriptions use the same "popped" message name but are keyed by sender type,
            // and each simply reloads the list.
            MessagingCenter.Subscribe<ProjectPage>(this, "popped", (sender) =>
            {
                RefreshList(sender);
            });
            MessagingCenter.Subscribe<ListActivitiesPage>(this, "popped", (sender) =>
            {
                RefreshList(sender);
            });

            GetProjects();
        }

        private void GetProjects()
        {
            // The selection is cleared first so it does not point into the collection about to be
            // replaced.
            Projects.SelectedItem = null;
            var serviceProject = new ProjectService();
            var projects = serviceProject.GetProjects2();
            // A null result leaves the current ItemsSource as it was, while an empty result shows
            // an empty collection.
            if(projects!=null && projects.Count>0)
            {
                // Each project is copied into a ProjectListItem so that its row can carry the
                // IsSelected flag used by the tap handler.
                var projectsample = from p in projects select new ProjectListItem { Id = p.Id, OrganisationId = p.OrganisationId, Description = p.Description, Active = p.Active, DisplayInReports = p.DisplayInReports, Name = p.Name, Activities = p.Activities };
                var orderedSample = projectsample.OrderBy(p => p.Name);
                var projectLists = new System.Collections.ObjectModel.ObservableCollection<ProjectListItem>();
                foreach (var project in orderedSample)
                {
                    projectLists.Add(project);
                }
                Projects.ItemsSource = projectLists;
            }
            else if (projects != null)
            {
                Projects.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<ProjectListItem>();
            }
        }

        private void RefreshList(object sender)
        {
           GetProjects();
        }

        private void AddProject_Clicked(object sender, EventArgs e)
        {
            Navigation.PushModalAsync(new NavigationPage(new ProjectPage()));

        }

        private void ModifyProject_Clicked(object sender, EventArgs e)
        {
            EditProject();
        }
        private void DeleteProject_Clicked(object sender, EventArgs e)
        {
            RemoveProject();

        }
        private void ManageActivities_Clicked(object sender, EventArgs e)
        {
            
            // With no selection, the activities page is opened through its parameterless
            // constructor.
            if (Projects.SelectedItem != null)
            {
                Navigation.PushModalAsync(new NavigationPage(new ListActivitiesPage((ProjectListItem)Projects.SelectedItem)));
            }
            else
            {
                Navigation.PushModalAsync(new NavigationPage(new ListActivitiesPage()));
            }
        }

        private async void EditProject()
        {
            if (Projects.SelectedItem != null)
            {
                await Navigation.PushModalAsync(new NavigationPage(new ProjectPage((ProjectListItem)Projects.SelectedItem)));
            }
            else
            {
                await DisplayAlert(ProjectHours.L10n.Localize("Update"), ProjectHours.L10n.Localize("MustSelectProject"), "OK");
            }
        }
        private async void RemoveProject()
        {
            if (Projects.SelectedItem != null)
            {
                var project = ((ProjectListItem)Projects.SelectedItem);
                // The localized confirmation text is a format string that is filled with the
                // project's name.
                bool confirmation = await DisplayAlert(ProjectHours.L10n.Localize("DeleteProject"), string.Format(ProjectHours.L10n.Localize("DeleteProjectConfirmation"), project.Name), ProjectHours.L10n.Localize("Yes"), ProjectHours.L10n.Localize("No"));
                if (confirmation)
                {

                    var service = new ProjectService();
                    var result = service.DeleteProject(project.Id);
                    // On failure the service's message is shown and the list is not reloaded.
                    if (result.Success)
                    {
                        GetProjects();
                    }
                    else
                    {
                        await DisplayAlert(ProjectHours.L10n.Localize("DeleteProject"), result.Message, "Ok");
                    }

                }               
                

            }
            else
            {
                await DisplayAlert(ProjectHours.L10n.Localize("DeleteProject"), ProjectHours.L10n.Localize("MustSelectProject"), "OK");
            }

        }
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            var selectedItem = ((ProjectListItem)Projects.SelectedItem);
            // Nothing to expand or collapse without a selected project.
            if (selectedItem == null)
            {
                return;
            }
            // Tapping the row that is already flagged rebuilds the items from the service and
            // clears the selection. For example, tapping A flags A. Tapping B then flags B and
            // unflags A. Tapping B again reloads the list and sets lastItemSelected to null.
            if (selectedItem.IsSelected)
            {
                GetProjects();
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
