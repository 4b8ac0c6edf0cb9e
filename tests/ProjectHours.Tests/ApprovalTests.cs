/*
 * Drives the hours-approval screens through a TestApp the way a user does it. Each test logs in,
 * chooses the ApproveHours menu entry, taps a period in the ApprovedPeriods list and presses
 * ApproveHours, which opens an ApprovedPeriodPage as the top modal. Each test then reads what the
 * pages show through their named views and list rows, checks back-end effects in app.Server.Store,
 * and ends by asserting that no handler threw. The private helpers share that path: OpenPeriod
 * reaches a period page, Users and User pick rows by user name, and Row and Shown read the visible
 * labels of one row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProjectHours.Models;
using ProjectHoursApp.Views;
using Xamarin.Forms;
using Xunit;

namespace ProjectHours.Tests
{
    public class ApprovalTests
    {
        /// <summary>
        /// Id of the stored approved period that ApprovedIds reads. The approve test opens the
        /// "February 2025" period and expects its clicks to show up in this period's
        /// ApprovedUserIds.
        /// </summary>
        private static readonly Guid February = new Guid("1e000000-0000-0000-0000-000000000002");
        /// <summary>
        /// Id of the user that the approve test expects to enter and then leave that period's
        /// ApprovedUserIds after it approves "Piet Plain" and then removes the approval.
        /// </summary>
        private static readonly Guid Piet = new Guid("10000000-0000-0000-0000-000000000002");

        [Fact]
        public void PeriodsListShowsPeriodsAndOpensTheChosenOne()
        {
            using var app = new TestApp();
            app.StartLoggedIn(TestApp.AdminEmail, TestApp.AdminPassword);
            app.ChooseMenu("ApproveHours");
            // The cast throws if the menu choice showed any other page, so a wrong page fails the
            // test here rather than later.
            var page = (ListApprovedPeriodsPage)app.Shown;
            var list = page.FindByName<ListView>("ApprovedPeriods");
            var periods = list.ItemsSource.Cast<ApprovedPeriodListItem>().ToList();

            // Expected order of the list: the February period first, then January.
            Assert.Equal(new[] { "February 2025", "January 2025" }, periods.Select(p => p.Comment));
            // No period is selected yet, so the button may only raise the ValidatePeriod alert and
            // must open no modal.
            TestApp.ButtonOf(page, "ApproveHours").SendClicked();
            Assert.Equal(L10n.Localize("ValidatePeriod"), Assert.Single(TestApp.Alerts).Message);
            Assert.Null(app.Modal);

            // periods[1] is the January period, per the order asserted above.
            TestApp.Tap(list, periods[1]);
            TestApp.ButtonOf(page, "ApproveHours").SendClicked();

            var period = Assert.IsType<ApprovedPeriodPage>(app.Modal);
            // The period page's heading is the chosen item's formatted start and end dates joined
            // by " - ".
            Assert.Equal(periods[1].FormattedStartDate + " - " + periods[1].FormattedEndDate, period.FindByName<Label>("LabelPeriod").Text);
            TestApp.AssertNoHandlerExceptions();
        }

        [Fact]
        public void PeriodShowsUsersWithTotalsAndOnTapTheirProjectAndActivityTotals()
        {
            using var app = new TestApp();
            var page = OpenPeriod(app, "January 2025");
            var list = page.FindByName<ListView>("UsersForApproval");

            Assert.Equal(new[] { "Alice Approver", "Anna Admin", "Piet Plain", "Tom Twofactor" }, Users(page).Select(u => u.UserName));
            // Before any tap, the row shows only the name and two time totals. Its project and
            // activity labels exist but are hidden, so Shown leaves them out.
            Assert.Equal(new[] { "Piet Plain", "32:00", "09:45" }, Shown(list, User(page, "Piet Plain")));

            TestApp.Tap(list, User(page, "Piet Plain"));

            // The tap expands the row. Each project follows with its total, then its activities,
            // each after an indented "   - " label. The project totals add up to the row's second
            // total: 02:15 + 07:30 = 09:45.
            Assert.Equal(new[] { "Piet Plain", "32:00", "09:45",
                "Office move", "02:15", "   - ", "Packing", "02:15",
                "Website redesign", "07:30", "   - ", "Design", "04:00", "   - ", "Development", "03:30" }, Shown(list, User(page, "Piet Plain")));
            // Only the tapped row expands: Alice's row still shows its three labels.
            Assert.Equal(new[] { "Alice Approver", "36:30", "06:00" }, Shown(list, User(page, "Alice Approver")));
            TestApp.AssertNoHandlerExceptions();
        }

        [Fact]
        public void ApproveThenRemoveApprovalChangesBackEndAndButtonText()
        {
            using var app = new TestApp();
            var page = OpenPeriod(app, "February 2025");
            var list = page.FindByName<ListView>("UsersForApproval");
            var button = page.FindByName<Button>("ApproveUserButton");

            TestApp.Tap(list, User(page, "Piet Plain"));
            // The button text follows the selected user's state: Approve for an unapproved user,
            // and RemoveApproval once that user is approved.
            Assert.Equal(L10n.Localize("Approve"), button.Text);
            button.SendClicked();

            // Approving writes the user's id into the stored period and ticks the row's CheckBox.
            Assert.Contains(Piet, ApprovedIds(app));
            Assert.True(TestApp.Find<CheckBox>(Row(list, User(page, "Piet Plain"))).IsChecked);
            // Tapping again reselects the user so the button text is read afresh. The second click
            // then removes the approval.
            TestApp.Tap(list, User(page, "Piet Plain"));
            Assert.Equal(L10n.Localize("RemoveApproval"), button.Text);
            button.SendClicked();

            Assert.DoesNotContain(Piet, ApprovedIds(app));
            Assert.False(TestApp.Find<CheckBox>(Row(list, User(page, "Piet Plain"))).IsChecked);
            TestApp.Tap(list, User(page, "Piet Plain"));
            Assert.Equal(L10n.Localize("Approve"), button.Text);
            TestApp.AssertNoHandlerExceptions();
        }

        [Fact]
        public void EditHoursOpensHoursPageOfThatUser()
        {
            using var app = new TestApp();
            var page = OpenPeriod(app, "February 2025");
            TestApp.Tap(page.FindByName<ListView>("UsersForApproval"), User(page, "Piet Plain"));

            TestApp.ButtonOf(page, "UpdateHours").SendClicked();
            var hours = Assert.IsType<ListHoursPage>(app.Modal);
            // Setting the date reloads the edited user's hours for that day, which has exactly one
            // entry.
            TestApp.Find<DatePicker>(hours).Date = new DateTime(2025, 2, 3);

            // The hours page names the user whose hours it edits, not the approver who opened it.
            Assert.NotNull(TestApp.Find<Label>(hours, l => l.Text == "Piet Plain"));
            var entry = Assert.Single(TestApp.Find<ListView>(hours).ItemsSource.Cast<HoursEntry>());
            Assert.Equal("Contact form", entry.Comment);
            // This day is not in a period approved for that user, so AddButton stays enabled.
            Assert.True(TestApp.ButtonOf(hours, "AddButton").IsEnabled);
            TestApp.AssertNoHandlerExceptions();
        }

        // The hours page of another user locks the days approved for that user (not those of the
        // approver looking at them): Piet's January is approved, Anna's is not.
        [Fact]
        public void EditedUsersHoursPageLocksThatUsersApprovedDays()
        {
            using var app = new TestApp();
            var page = OpenPeriod(app, "February 2025");
            TestApp.Tap(page.FindByName<ListView>("UsersForApproval"), User(page, "Piet Plain"));
            TestApp.ButtonOf(page, "UpdateHours").SendClicked();
            var hours = (ListHoursPage)app.Modal;

            // The list still shows both of that day's entries. The day is locked, though: the
            // approved-period warning shows and AddButton is disabled.
            TestApp.Find<DatePicker>(hours).Date = new DateTime(2025, 1, 6);

            Assert.Equal(2, TestApp.Find<ListView>(hours).ItemsSource.Cast<HoursEntry>().Count());
            Assert.True(TestApp.Find<Label>(hours, l => l.Text == L10n.Localize("SelectedDateInApprovedPeriod")).IsVisible);
            Assert.False(TestApp.ButtonOf(hours, "AddButton").IsEnabled);
            TestApp.AssertNoHandlerExceptions();
        }

        // Approve and edit hours need a user; an approved user's hours can't be edited.
        [Theory]
        [InlineData("Approve", null, "ValidateViewApproveHours")]
        [InlineData("UpdateHours", null, "ValidateUpdate")]
        [InlineData("UpdateHours", "Piet Plain", "CannotEditHoursForApprovedUser")]
        public void ApprovalPageActionRefusedWithAlert(string button, string user, string message)
        {
            using var app = new TestApp();
            var page = OpenPeriod(app, "January 2025");
            // When user is null no row is selected; the first two cases rely on this.
            if (user != null) TestApp.Tap(page.FindByName<ListView>("UsersForApproval"), User(page, user));
            // Snapshot of each period's approved-user count. It is compared after the click to
            // prove that the refused action changed nothing in the store.
            var approved = app.Server.Store.ApprovedPeriods.Select(p => p.ApprovedUserIds.Count).ToList();

            TestApp.ButtonOf(page, button).SendClicked();

            Assert.Equal(L10n.Localize(message), Assert.Single(TestApp.Alerts).Message);
            // The period page is still the top modal: the refusal opened nothing on top of it.
            Assert.Same(page, app.Modal);
            Assert.Equal(approved, app.Server.Store.ApprovedPeriods.Select(p => p.ApprovedUserIds.Count));
            TestApp.AssertNoHandlerExceptions();
        }

        [Fact]
        public void SubProjectOrganisationShowsParentProjectsWithTheirSubProjects()
        {
            using var app = new TestApp();
            // This login belongs to an organisation whose projects have sub-projects, which is why
            // OpenPeriod takes the email as a parameter.
            var page = OpenPeriod(app, "January 2025", TestApp.BouwAdminEmail);
            var list = page.FindByName<ListView>("UsersForApproval");

            TestApp.Tap(list, User(page, "Sanne Steiger"));

            // With sub-projects the row nests three levels: parent project, " - " sub-project,
            // then "   - " activity, each with its total. The parts add up: Block A 08:00 + Block
            // B 04:30 = Housing Amstel 12:30, and 12:30 + 02:00 = 14:30.
            Assert.Equal(new[] { "Sanne Steiger", "38:00", "14:30",
                "Housing Amstel", "12:30",
                " - ", "Block A", "08:00", "   - ", "Masonry", "08:00",
                " - ", "Block B", "04:30", "   - ", "Carpentry", "04:30",
                "School Noord", "02:00",
                " - ", "Gym", "02:00", "   - ", "Inspection", "02:00" }, Shown(list, User(page, "Sanne Steiger")));
            TestApp.AssertNoHandlerExceptions();
        }

        /// <summary>
        /// Logs in, opens the period whose Comment matches and returns the modal it opens. Single
        /// throws if no period, or more than one, carries that comment.
        /// </summary>
        private static ApprovedPeriodPage OpenPeriod(TestApp app, string comment, string email = TestApp.AdminEmail)
        {
            app.StartLoggedIn(email, TestApp.AdminPassword);
            app.ChooseMenu("ApproveHours");
            var periods = (ListApprovedPeriodsPage)app.Shown;
            var list = periods.FindByName<ListView>("ApprovedPeriods");
            TestApp.Tap(list, list.ItemsSource.Cast<ApprovedPeriodListItem>().Single(p => p.Comment == comment));
            TestApp.ButtonOf(periods, "ApproveHours").SendClicked();
            return (ApprovedPeriodPage)app.Modal;
        }

        /// <summary>
        /// Reads ItemsSource afresh on each call, so the rows reflect the list's current items.
        /// </summary>
        private static List<UserListItem> Users(ApprovedPeriodPage page) =>
            page.FindByName<ListView>("UsersForApproval").ItemsSource.Cast<UserListItem>().ToList();

        /// <summary>
        /// Single throws when no user, or more than one user, has that name.
        /// </summary>
        private static UserListItem User(ApprovedPeriodPage page, string name) => Users(page).Single(u => u.UserName == name);

        /// <summary>
        /// Single throws unless exactly one stored period has the February id. Tests call this
        /// again after each click so that they see the current ids.
        /// </summary>
        private static List<Guid> ApprovedIds(TestApp app) =>
            app.Server.Store.ApprovedPeriods.Single(p => p.Id == February).ApprovedUserIds;

        /// <summary>The texts of the labels the row of the item shows (hidden ones left out).</summary>
        private static List<string> Shown(ListView list, object item)
        {
            var cell = Row(list, item);
            // FindAll also returns labels inside hidden layouts, so Visible filters them out.
            return TestApp.FindAll<Label>(cell).Where(l => Visible(l, cell)).Select(l => l.Text).ToList();
        }

        /// <summary>
        /// Finds the cell by the item's position in ItemsSource, which must match TemplatedItems.
        /// IndexOf compares items by Equals and returns -1 for an item that is not in the list.
        /// </summary>
        private static Cell Row(ListView list, object item) => list.TemplatedItems[list.ItemsSource.Cast<object>().ToList().IndexOf(item)];

        private static bool Visible(Element element, Element root)
        {
            // Walks from the label up through its parents to the cell; any hidden VisualElement on
            // the way hides the label. The root itself is not checked, and reaching a null parent
            // ends the walk as visible.
            for (; element != null && element != root; element = element.Parent)
            {
                if (element is VisualElement visual && !visual.IsVisible) return false;
            }
            return true;
        }
    }
}
