/*
 * Lets a logged-in user pick a project from a sorted list of HTML-decoded names, see that
 * project's activities ordered by name, and add, edit or delete one. FillProjectDropdownList loads
 * the Projects field, and GetActivities and AddActivity_Clicked use it to turn the picker's
 * selected text back into a project by name. When an ActivityPage sends "popped", the activity
 * list is reloaded, and Back_Clicked sends its own "popped" after closing this page. The
 * lastItemSelected field tracks which list item carries the IsSelected highlight between taps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ProjectHours;
using ProjectHours.Models;
using ProjectHours.Services;
using ProjectHoursApp.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ProjectHoursApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListActivitiesPage : ContentPage
    {
        /// <summary>
        /// Holds the fetched projects with names already HTML-decoded, because lookups compare the
        /// picker's text with Name; if two projects share a name, the first match wins.
        /// </summary>
        List<Project> Projects;
        /// <summary>
        /// The item most recently marked IsSelected, kept so the next tap can clear its mark.
        /// </summary>
        ActivityListItem lastItemSelected;

        public ListActivitiesPage()
        {
            InitializeComponent();

            // When the user is not logged in, the main page is replaced, but construction still
            // continues and projects are still fetched.
            if (!new LoginManager().IsLoggedIn())
            {
                Application.Current.MainPage = new ProjectHoursApp2.Views.MainPage();
            }

            // Larger iOS devices get a 30-unit bottom margin on the Back button.
            if (Device.RuntimePlatform == Device.iOS && !Utilities.Utilities.IsASmallDevice())
            {
                Back.Margin = new Thickness(6, 6, 6, 30);
            }

            ProjectPicker.Title = L10n.Localize("SelectProject");

            // Fills the picker and preselects its first entry when there is one.
            FillProjectDropdownList();

            // Reloads the list whenever an ActivityPage reports that it was closed, so adds and
            // edits show up here.
            MessagingCenter.Subscribe<ActivityPage>(this, "popped", (sender) =>
            {
                this.GetActivities();
            });

        }

        public ListActivitiesPage(ProjectListItem selectedProject)
        {
            InitializeComponent();

            if (!new LoginManager().IsLoggedIn())
            {
                Application.Current.MainPage = new ProjectHoursApp2.Views.MainPage();
            }

            if (Device.RuntimePlatform == Device.iOS && !Utilities.Utilities.IsASmallDevice())
            {
                Back.Margin = new Thickness(6, 6, 6, 30);
            }

            FillProjectDropdownList();

            MessagingCenter.Subscribe<ActivityPage>(this, "popped", (sender) => GetActivities());

            // The project's name is decoded to match the decoded picker entries; when no entry
            // matches, FirstOrDefault yields null.
            ProjectPicker.SelectedItem = ProjectPicker.Items.Where(i => i == WebUtility.HtmlDecode(selectedProject.Name)).FirstOrDefault();

            // Loads the activities explicitly for the preselected project.
            GetActivities();
        }

        void FillProjectDropdownList()
        {
            var service = new ProjectService();

            Projects = service.GetProjects();

            List<string> projectNames = new List<string>();

            // Names are decoded in place on the shared Projects list so later comparisons with
            // picker text succeed.
            foreach (Project project in Projects)
            {
                project.Name = WebUtility.HtmlDecode(project.Name);
            }

            foreach (Project project in Projects)
            {
                projectNames.Add(project.Name);
            }

            // Uses the default string comparer, so for example "Beta" and "alpha" become "alpha",
            // "Beta" under a culture-aware comparison.
            projectNames.Sort();

            foreach (string project in projectNames)
            {
                ProjectPicker.Items.Add(project);
            }

            // With no projects, nothing is selected, and GetActivities then finds no project and
            // clears the list.
            if (ProjectPicker.Items != null && ProjectPicker.Items.Count() > 0)
            {
                ProjectPicker.SelectedIndex = 0;
            }
        }
        #region "Event handlers"

        void GetActivities()
        {
            // Finds the project whose decoded name equals the picker's current text; a null
            // selection matches nothing.
            Project pickedProject = this.Projects.Where(p => p.Name == (string)ProjectPicker.SelectedItem).FirstOrDefault();
            if (pickedProject != null)
            {
                List<Activity2> activities = new ActivityService().GetActivities2(pickedProject.Id.ToString());
                if (activities != null && activities.Count > 0)
                {
                    // Each Activity2 is copied into a list item and ordered by Name; the ordering
                    // is deferred until the list view enumerates it.
                    IOrderedEnumerable<ActivityListItem> resultActivities = activities.Select
                                    (a => new ActivityListItem()
                                    {
                                        Id = a.Id,
                                        Active = a.Active,
                                        Description = a.Description,
                                        DisplayInReports = a.DisplayInReports,
                                        ProjectId = a.ProjectId,
                                        Name = a.Name
                                    })
                                    .OrderBy(a => a.Name);

                    Activities.ItemsSource = resultActivities;
                }
                else
                {
                    // Clears the list when the service returns null or no activities.
                    Activities.ItemsSource = null;
                }
            }
            else
            {
                Activities.ItemsSource = null;
            }

        }

        void AddActivity_Clicked(object sender, EventArgs e)
        {
            Project pickedProject = this.Projects.Where(p => p.Name == (string)ProjectPicker.SelectedItem).FirstOrDefault();
            if (pickedProject != null)
            {
                // Opens the page for a new activity under the picked project's Id, without
                // awaiting the navigation.
                Navigation.PushModalAsync(new NavigationPage(new ActivityPage(pickedProject.Id)));
            }
            else
            {
                DisplayAlert(L10n.Localize("AddActivity"), L10n.Localize("MustSelectProject"), "OK");
            }
        }

        void ModifyActivity_Clicked(object sender, EventArgs e)
        {
            EditActivity();
        }

        void DeleteActivity_Clicked(object sender, EventArgs e)
        {
            RemoveActivity();
        }

        async void EditActivity()
        {
            if (Activities.SelectedItem != null)
            {
                await Navigation.PushModalAsync(
                    new NavigationPage(new ActivityPage((ActivityListItem)Activities.SelectedItem)));
            }
            else
            {
                await DisplayAlert(L10n.Localize("Update"),
                             L10n.Localize("MustSelectActivity"), "OK");
            }
        }

        void Back_Clicked(object sender, EventArgs e)
        {
            // The pop is not awaited, and the message is sent with this page's type, so the
            // subscriptions above, which listen for ActivityPage, do not receive it.
            Navigation.PopModalAsync();
            MessagingCenter.Send(this, "popped");
        }

        void ProjectPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.GetActivities();
        }

        async void RemoveActivity()
        {
            if (Activities.SelectedItem != null)
            {
                ActivityListItem activity = (ActivityListItem)Activities.SelectedItem;

                // Asks for confirmation, formatting the activity's name into the localized prompt.
                bool confirmation = await DisplayAlert(
                    L10n.Localize("DeleteActivity"),
                    string.Format(L10n.Localize("DeleteActivityConfirmation"), activity.Name),
                    L10n.Localize("Yes"),
                    L10n.Localize("No")
                );

                if (confirmation)
                {
                    var service = new ActivityService();
                    var result = service.DeleteActivity(activity.Id);

                    // On success the list is rebuilt from the service; on failure the service's
                    // message is shown and the list is left as is.
                    if (result.Success)
                    {
                        GetActivities();
                    }
                    else
                    {
                        await DisplayAlert(
                           L10n.Localize("DeleteActivity"),
                           result.Message,
                           "Ok");
                    }

                }
            }
            else
            {
                await DisplayAlert(L10n.Localize("DeleteActivity"),
                               L10n.Localize("MustSelectActivity"), "OK");
            }
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            var itemSelected = (ActivityListItem)Activities.SelectedItem;

            // Tapping an item that is already marked reloads the list, which creates new items
            // without setting IsSelected, so the highlight goes away.
            if (itemSelected.IsSelected)
            {
                GetActivities();
                lastItemSelected = null;
            }
            else
            {
                // Marks the tapped item, clears the previous one, and records the tapped item for
                // the next tap.
                itemSelected.IsSelected = true;

                if (lastItemSelected != null)
                {
                    lastItemSelected.IsSelected = false;
                }

                lastItemSelected = itemSelected;
            }
        }

        #endregion
    }
}
