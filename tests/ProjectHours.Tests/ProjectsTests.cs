/*
 * Exercises the admin pages for projects and their activities through TestApp. Every test logs in
 * as admin through OpenProjects and works on the "Projects" ListView, checking both the list items
 * and the server Store. Activity tests go one level deeper through OpenActivities, which taps a
 * project and opens the ListActivitiesPage modally from the ManageActivitiesForProject button.
 * Rows are read either as model items through Items, or as rendered label texts through Shown,
 * which skips labels hidden anywhere between the label and its cell. The culture test changes
 * CultureInfo.CurrentCulture and restores it in a finally block, so later tests run in the
 * original culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ProjectHours.Models;
using ProjectHours.Phone;
using ProjectHoursApp.Views;
using Xamarin.Forms;
using Xunit;

namespace ProjectHours.Tests
{
    public class ProjectsTests
    {
        [Fact]
        public void ProjectsListShowsProjectsAndOnTapTheirDetails()
        {
            using var app = new TestApp();
            var page = OpenProjects(app);
            var list = page.FindByName<ListView>("Projects");

            // Projects appear sorted by name.
            Assert.Equal(new[] { "Office move", "Old archive", "Website redesign" }, Items<ProjectListItem>(list).Select(p => p.Name));
            var website = Project(page, "Website redesign");
            // Before the tap, only the name label of the row is visible; the detail labels exist
            // in the cell but are hidden.
            Assert.Equal(new[] { "Website redesign" }, Shown(list, website));

            // Tapping the row expands it in place rather than opening another page.
            TestApp.Tap(list, website);

            // After the tap, the same row shows the status, the report flag, the description and
            // the project's activities in alphabetical order.
            Assert.Equal(new[] { "Website redesign", L10n.Localize("StatusActive"), L10n.Localize("DisplayInReportYes"),
                L10n.Localize("DescriptionLabel"), "New company website", L10n.Localize("ActivitiesLabel"),
                "Design", "Development", "Legacy support", "Testing" }, Shown(list, website));
            TestApp.AssertNoHandlerExceptions();
        }

        [Fact]
        public void AddProjectSavesItAndListShowsIt()
        {
            using var app = new TestApp();
            var page = OpenProjects(app);

            TestApp.ButtonOf(page, "AddButton").SendClicked();
            // The Add button opens ProjectPage as the modal page; the cast throws if a different
            // page is shown.
            var form = (ProjectPage)app.Modal;
            form.FindByName<Entry>("ProjectName").Text = "Kitchen refit";
            form.FindByName<Entry>("ProjectDescription").Text = "Canteen";
            form.FindByName<Switch>("SwitchDisplayInReports").IsToggled = false;
            TestApp.ButtonOf(form, "SaveButton").SendClicked();

            Assert.Null(app.Modal);
            Assert.Contains("Kitchen refit", Items<ProjectListItem>(page.FindByName<ListView>("Projects")).Select(p => p.Name));
            var stored = Assert.Single(app.Server.Store.Projects, p => p.Name == "Kitchen refit");
            // The organisation is not chosen on the form: the stored project takes the id held in
            // Application.Current.Properties.
            Assert.Equal((Guid)Application.Current.Properties["UserOrganisationId"], stored.OrganisationId);
            // Active was never touched on the form yet is stored as true, so new projects start
            // active; the report switch was cleared and is stored as false.
            Assert.Equal(("Canteen", true, false), (stored.Description, stored.Active, stored.DisplayInReports));
            TestApp.AssertNoHandlerExceptions();
        }

        [Fact]
        public void UpdateProjectSavesChangesAndListShowsThem()
        {
            using var app = new TestApp();
            var page = OpenProjects(app);
            TestApp.Tap(page.FindByName<ListView>("Projects"), Project(page, "Office move"));

            TestApp.ButtonOf(page, "UpdateButton").SendClicked();
            var form = (ProjectPage)app.Modal;
            // The form opens prefilled from the selected project, and fields left alone keep their
            // values, as the stored description checks below.
            Assert.Equal("Move to the new office", form.FindByName<Entry>("ProjectDescription").Text);
            form.FindByName<Entry>("ProjectName").Text = "Office relocation";
            form.FindByName<Switch>("SwitchActive").IsToggled = false;
            TestApp.ButtonOf(form, "SaveButton").SendClicked();

            Assert.Null(app.Modal);
            // The list still follows name order: "Office relocation" sorts before "Old archive"
            // because f comes before l.
            Assert.Equal(new[] { "Office relocation", "Old archive", "Website redesign" },
                Items<ProjectListItem>(page.FindByName<ListView>("Projects")).Select(p => p.Name));
            // The project is fetched by its fixed id because its name has changed.
            var stored = app.Server.Store.FindProject(new Guid("1a000000-0000-0000-0000-000000000002"));
            Assert.Equal(("Office relocation", "Move to the new office", false), (stored.Name, stored.Description, stored.Active));
            TestApp.AssertNoHandlerExceptions();
        }

        [Fact]
        public void DeleteProjectAsksConfirmationThenRemovesIt()
        {
            using var app = new TestApp();
            var page = OpenProjects(app);
            TestApp.Tap(page.FindByName<ListView>("Projects"), Project(page, "Old archive"));

            // With AcceptAlerts off, the confirmation is declined and the project must stay
            // listed; the second click then accepts it.
            Platform.AcceptAlerts = false;
            TestApp.ButtonOf(page, "DeleteButton").SendClicked();
            Assert.NotNull(Project(page, "Old archive"));

            Platform.AcceptAlerts = true;
            TestApp.ButtonOf(page, "DeleteButton").SendClicked();

            // Both attempts raise the same confirmation with the project name filled into the
            // format, and nothing else is shown, so exactly two alerts are recorded.
            Assert.All(TestApp.Alerts, a => Assert.Equal(string.Format(L10n.Localize("DeleteProjectConfirmation"), "Old archive"), a.Message));
            Assert.Equal(2, TestApp.Alerts.Count);
            Assert.Null(Project(page, "Old archive"));
            Assert.DoesNotContain(app.Server.Store.Projects, p => p.Name == "Old archive");
            TestApp.AssertNoHandlerExceptions();
        }

        [Fact]
        public void ActivitiesListOpensFromProjectsListWithThatProjectsActivities()
        {
            using var app = new TestApp();
            var activities = OpenActivities(app, "Office move");

            // The activities page opens with the tapped project preselected; the picker's
            // SelectedItem is the project name as a string.
            Assert.Equal("Office move", activities.FindByName<Picker>("ProjectPicker").SelectedItem);
            Assert.Equal(new[] { "Packing", "Transport" }, ActivityNames(activities));

            // Setting SelectedItem by name reloads the list with the other project's activities.
            activities.FindByName<Picker>("ProjectPicker").SelectedItem = "Website redesign";

            Assert.Equal(new[] { "Design", "Development", "Legacy support", "Testing" }, ActivityNames(activities));
            TestApp.AssertNoHandlerExceptions();
        }

        [Fact]
        public void AddActivitySavesItAndListShowsIt()
        {
            using var app = new TestApp();
            var activities = OpenActivities(app, "Office move");

            TestApp.ButtonOf(activities, "AddButton").SendClicked();
            var form = (ActivityPage)app.Modal;
            form.FindByName<Entry>("ActivityName").Text = "Cleaning";
            form.FindByName<Entry>("ActivityDescription").Text = "Old office";
            TestApp.ButtonOf(form, "SaveButton").SendClicked();

            // Saving closes the activity form, so the activities page is again the topmost modal.
            Assert.Same(activities, app.Modal);
            Assert.Equal(new[] { "Cleaning", "Packing", "Transport" }, ActivityNames(activities));
            var stored = Assert.Single(app.Server.Store.Activities, a => a.Name == "Cleaning");
            // The activity is linked to the project the page was opened for, and Active and
            // DisplayInReports are both true even though the form never set them.
            Assert.Equal((new Guid("1a000000-0000-0000-0000-000000000002"), "Old office", true, true),
                (stored.ProjectId, stored.Description, stored.Active, stored.DisplayInReports));
            TestApp.AssertNoHandlerExceptions();
        }

        [Fact]
        public void UpdateActivitySavesChangesAndListShowsThem()
        {
            using var app = new TestApp();
            var activities = OpenActivities(app, "Office move");
            TapActivity(activities, "Transport");

            TestApp.ButtonOf(activities, "UpdateButton").SendClicked();
            var form = (ActivityPage)app.Modal;
            Assert.Equal("Transport", form.FindByName<Entry>("ActivityName").Text);
            form.FindByName<Entry>("ActivityName").Text = "Driving";
            form.FindByName<Switch>("SwitchDisplayInReports").IsToggled = false;
            TestApp.ButtonOf(form, "SaveButton").SendClicked();

            Assert.Same(activities, app.Modal);
            // Driving sorts before Packing, so the rename also moves the row to the top.
            Assert.Equal(new[] { "Driving", "Packing" }, ActivityNames(activities));
            var stored = app.Server.Store.FindActivity(new Guid("1b000000-0000-0000-0000-000000000006"));
            Assert.Equal(("Driving", true, false), (stored.Name, stored.Active, stored.DisplayInReports));
            TestApp.AssertNoHandlerExceptions();
        }

        [Fact]
        public void DeleteActivityAsksConfirmationThenRemovesIt()
        {
            using var app = new TestApp();
            var activities = OpenActivities(app, "Website redesign");
            TapActivity(activities, "Legacy support");

            TestApp.ButtonOf(activities, "DeleteButton").SendClicked();

            // The single alert is the confirmation; no refusal message follows, so the delete went
            // through.
            var alert = Assert.Single(TestApp.Alerts);
            Assert.Equal(string.Format(L10n.Localize("DeleteActivityConfirmation"), "Legacy support"), alert.Message);
            Assert.Equal(new[] { "Design", "Development", "Testing" }, ActivityNames(activities));
            // FindActivity returns null once the activity is removed from the store.
            Assert.Null(app.Server.Store.FindActivity(new Guid("1b000000-0000-0000-0000-000000000004")));
            TestApp.AssertNoHandlerExceptions();
        }

        // The back end refuses to delete what hours are booked on; the page shows its reason, in
        // the language of the phone's locale (Dutch for nl, English otherwise), and keeps the item.
        [Theory]
        [InlineData("en-US", "The project cannot be deleted because hours or materials are booked on it.", "The activity cannot be deleted because hours are booked on it.")]
        [InlineData("nl-NL", "Het project kan niet worden verwijderd, omdat er uren of materialen op geboekt zijn.", "De activiteit kan niet worden verwijderd, omdat er uren op geboekt zijn.")]
        public void DeleteOfBookedProjectOrActivityShowsBackEndReasonInLocaleLanguage(string culture, string projectReason, string activityReason)
        {
            var previous = CultureInfo.CurrentCulture;
            try
            {
                using var app = new TestApp();
                var page = OpenProjects(app);
                // The culture is switched only after login and opening the page, so it applies to
                // the later delete messages that are checked.
                CultureInfo.CurrentCulture = new CultureInfo(culture);

                TestApp.Tap(page.FindByName<ListView>("Projects"), Project(page, "Website redesign"));
                TestApp.ButtonOf(page, "DeleteButton").SendClicked();
                // The project stays selected after the refused delete, so this button opens that
                // project's activities.
                TestApp.ButtonOf(page, "ManageActivitiesForProject").SendClicked();
                var activities = (ListActivitiesPage)app.Modal;
                TapActivity(activities, "Design");
                TestApp.ButtonOf(activities, "DeleteButton").SendClicked();

                // Filtering on the Ok cancel text picks out the refusal messages, which must come
                // in the order the deletes were tried: project first, then activity.
                Assert.Equal(new[] { projectReason, activityReason },
                    TestApp.Alerts.Where(a => a.Cancel == "Ok").Select(a => a.Message));
                Assert.NotNull(Project(page, "Website redesign"));
                Assert.Contains("Design", ActivityNames(activities));
                Assert.NotNull(app.Server.Store.FindActivity(new Guid("1b000000-0000-0000-0000-000000000001")));
                TestApp.AssertNoHandlerExceptions();
            }
            finally
            {
                // Restoring the culture in finally keeps a failing assertion from leaking the test
                // culture into other tests.
                CultureInfo.CurrentCulture = previous;
            }
        }

        private static ListProjectsPage OpenProjects(TestApp app)
        {
            // Every project test runs as admin, and the projects page is reached through the
            // ManageProjects menu.
            app.StartLoggedIn(TestApp.AdminEmail, TestApp.AdminPassword);
            app.ChooseMenu("ManageProjects");
            return (ListProjectsPage)app.Shown;
        }

        private static ListActivitiesPage OpenActivities(TestApp app, string project)
        {
            var page = OpenProjects(app);
            TestApp.Tap(page.FindByName<ListView>("Projects"), Project(page, project));
            TestApp.ButtonOf(page, "ManageActivitiesForProject").SendClicked();
            // The activities page is shown modally over the projects page, so it is read from
            // app.Modal.
            return (ListActivitiesPage)app.Modal;
        }

        private static ProjectListItem Project(ListProjectsPage page, string name) =>
            Items<ProjectListItem>(page.FindByName<ListView>("Projects")).SingleOrDefault(p => p.Name == name);

        private static IEnumerable<string> ActivityNames(ListActivitiesPage page) =>
            Items<ActivityListItem>(page.FindByName<ListView>("Activities")).Select(a => a.Name);

        // The activities list is a query that makes new items on each enumeration: tap by index.
        private static void TapActivity(ListActivitiesPage page, string name) =>
            ((IListViewController)page.FindByName<ListView>("Activities")).NotifyRowTapped(ActivityNames(page).ToList().IndexOf(name), null);

        /// <summary>
        /// A null ItemsSource yields an empty sequence instead of throwing.
        /// </summary>
        private static IEnumerable<T> Items<T>(ListView list) => list.ItemsSource?.Cast<T>() ?? Enumerable.Empty<T>();

        /// <summary>The texts of the labels the row of the item shows (hidden ones left out).</summary>
        private static List<string> Shown(ListView list, object item)
        {
            // TemplatedItems is indexed by the item's position in ItemsSource. If the item is not
            // found by Equals, IndexOf gives -1 and the indexer throws.
            var cell = list.TemplatedItems[list.ItemsSource.Cast<object>().ToList().IndexOf(item)];
            return TestApp.FindAll<Label>(cell).Where(l => Visible(l, cell)).Select(l => l.Text).ToList();
        }

        private static bool Visible(Element element, Element root)
        {
            // Walks from the label up through its parents until it reaches the cell. Any invisible
            // VisualElement on the way hides the label, e.g. a label in a hidden layout counts as
            // hidden even when its own IsVisible is true.
            for (; element != null && element != root; element = element.Parent)
            {
                if (element is VisualElement visual && !visual.IsVisible) return false;
            }
            return true;
        }
    }
}
