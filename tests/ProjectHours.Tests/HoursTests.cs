/*
 * Exercises the hours list page and the hour-entry page the way a user does. Each test logs in,
 * sets or swipes the date, then adds, updates or deletes entries. It then reads back the list, the
 * footer total and the entries stored in app.Server.Store. Pages are searched by walking their
 * element tree with TestApp.Find and FindAll, not by name, so Pickers and Total depend on layout
 * order. The internal helpers at the end are shared with HoursRulesTests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace ProjectHours.Tests
{
    /// <summary>The hours page and the hour-entry page: a day's hours, add, update, delete, lock.</summary>
    public class HoursTests
    {
        private static readonly DateTime Jan6 = new DateTime(2025, 1, 6), Feb4 = new DateTime(2025, 2, 4);
        /// <summary>
        /// Project id that the added entry, and the entry updated to "Office move", are expected to
        /// store.
        /// </summary>
        private static readonly Guid OfficeMove = Guid.Parse("1a000000-0000-0000-0000-000000000002");
        /// <summary>
        /// User id string that an entry added by the plain user is expected to carry.
        /// </summary>
        private const string AcmeUserId = "10000000-0000-0000-0000-000000000002";

        [Fact]
        public void DayShowsItsHoursAndTotalAndFollowsPickerAndSwipe()
        {
            using var app = new TestApp();
            var page = LogIn(app, TestApp.UserEmail, TestApp.UserPassword);

            // Setting the date reloads both the list and the footer total.
            DatePicker(page).Date = Jan6;
            Assert.Equal(new[] { "Home page", "Wireframes" }, Listed(page).Select(h => h.Comment));
            Assert.Equal("07:30", Total(page));

            // A left swipe moves one day forward.
            DatePicker(page).RaiseSwiped(MR.Gestures.Direction.Left);
            Assert.Equal(Jan6.AddDays(1), DatePicker(page).Date);
            Assert.Equal("02:15", Total(page));

            DatePicker(page).RaiseSwiped(MR.Gestures.Direction.Right);
            DatePicker(page).RaiseSwiped(MR.Gestures.Direction.Right);
            // Two right swipes from the 7th land on the day before Jan6, which has no entries and
            // a zero total.
            Assert.Equal(Jan6.AddDays(-1), DatePicker(page).Date);
            Assert.Empty(Listed(page));
            Assert.Equal("00:00", Total(page));
            TestApp.AssertNoHandlerExceptions();
        }

        [Fact]
        public void ApprovedPeriodLocksTheDayAndAnOpenDayUnlocksIt()
        {
            using var app = new TestApp();
            var page = LogIn(app, TestApp.UserEmail, TestApp.UserPassword);
            // Found once, before any date change; its IsVisible then follows the selected day.
            var warning = TestApp.Find<Label>(page, l => l.Text == L10n.Localize("SelectedDateInApprovedPeriod"));
            var actions = new[] { "AddButton", "UpdateButton", "DeleteButton", "Timer" }.Select(k => TestApp.ButtonOf(page, k)).ToList();

            // January 31 lies in an approved period, so all four actions are disabled.
            DatePicker(page).Date = new DateTime(2025, 1, 31);
            Assert.True(warning.IsVisible);
            Assert.All(actions, b => Assert.False(b.IsEnabled));
            // Even clicking the disabled AddButton must open no modal.
            actions[0].SendClicked();
            Assert.Empty(app.App.MainPage.Navigation.ModalStack);

            // February 1 is not locked, so the warning hides and all actions come back.
            DatePicker(page).RaiseSwiped(MR.Gestures.Direction.Left);
            Assert.False(warning.IsVisible);
            Assert.All(actions, b => Assert.True(b.IsEnabled));
        }

        [Fact]
        public void AddHoursInHoursMinutesMode()
        {
            using var app = new TestApp();
            var page = LogIn(app, TestApp.UserEmail, TestApp.UserPassword);
            DatePicker(page).Date = Feb4;

            var entry = OpenAdd(app, page);
            var p = Pickers(entry);
            p.Project.SelectedItem = "Office move";
            p.Activity.SelectedItem = "Transport";
            p.Hours.SelectedItem = "2";
            p.Minutes.SelectedItem = "30";
            TestApp.Find<Entry>(entry).Text = "Boxes";
            // A StartDate 14 days back makes the save also fire the rating prompt, which Requests
            // counts.
            Application.Current.Properties["StartDate"] = DateTime.Today.AddDays(-14); // due for the rating prompt
            var reviews = Plugin.StoreReview.CrossStoreReview.Current.Requests.Count;
            Save(entry);

            TestApp.AssertNoHandlerExceptions();
            Assert.Empty(app.App.MainPage.Navigation.ModalStack);
            var stored = Assert.Single(app.Server.Store.HoursEntries, h => h.Date == Feb4);
            Assert.Equal((OfficeMove, AcmeUserId, 2, 30, "Boxes"), (stored.ProjectId, stored.ApplicationUserId, stored.Hours.Value, stored.Minutes.Value, stored.Comment));
            Assert.Equal("Transport", Assert.Single(Listed(page)).ActivityName);
            Assert.Equal("02:30", Total(page));
            Assert.Equal(reviews + 1, Plugin.StoreReview.CrossStoreReview.Current.Requests.Count);
        }

        [Fact]
        public void AddHoursInBeginEndMode()
        {
            using var app = new TestApp();
            var page = LogIn(app, TestApp.UserEmail, TestApp.UserPassword);
            Application.Current.Properties["TimeEntryMode"] = "EnterBeginTimeEndTime"; // as Settings stores it
            DatePicker(page).Date = Feb4;

            var entry = OpenAdd(app, page);
            Pickers(entry).Project.SelectedItem = "Office move";
            // The first TimePicker is the begin time and the second is the end time.
            var times = TestApp.FindAll<TimePicker>(entry).ToList();
            times[0].Time = new TimeSpan(8, 0, 0);
            times[1].Time = new TimeSpan(10, 15, 0);
            Save(entry);

            TestApp.AssertNoHandlerExceptions();
            var stored = Assert.Single(app.Server.Store.HoursEntries, h => h.Date == Feb4);
            // The times are stored as moments on the day, 08:00 and 10:15, and the list totals
            // them as 02:15.
            Assert.Equal((Feb4.AddHours(8), Feb4.AddHours(10.25)), (stored.StartTime, stored.EndTime));
            Assert.Equal("02:15", Total(page));
        }

        [Fact]
        public void AddHoursWithSubProject()
        {
            using var app = new TestApp();
            var page = LogIn(app, TestApp.BouwUserEmail, TestApp.UserPassword);
            var day = new DateTime(2025, 1, 16);
            DatePicker(page).Date = day;

            var entry = OpenAdd(app, page);
            var p = Pickers(entry);
            // The parent picker shows for this user's organisation. Choosing a parent fills the
            // project picker with only that parent's sub-projects.
            Assert.True(p.Parent.IsVisible);
            p.Parent.SelectedItem = "Housing Amstel";
            Assert.Equal(new[] { "Block A", "Block B" }, p.Project.Items);
            p.Project.SelectedItem = "Block B";
            Assert.Equal("Carpentry", p.Activity.SelectedItem); // the first activity is the default
            p.Hours.SelectedItem = "3";
            Save(entry);

            TestApp.AssertNoHandlerExceptions();
            var stored = Assert.Single(app.Server.Store.HoursEntries, h => h.Date == day);
            Assert.Equal(Guid.Parse("2a000000-0000-0000-0000-000000000003"), stored.ProjectId);
            Assert.Equal(Guid.Parse("2a000000-0000-0000-0000-000000000001"), stored.ParentProjectId);
            Assert.Equal(Guid.Parse("2b000000-0000-0000-0000-000000000002"), stored.ActivityId);
            var shown = Assert.Single(Listed(page));
            Assert.Equal(("Housing Amstel", "Block B"), (shown.ParentProjectName, shown.ProjectName));
        }

        [Fact]
        public void UpdateHours()
        {
            using var app = new TestApp();
            var page = LogIn(app, TestApp.UserEmail, TestApp.UserPassword);
            DatePicker(page).Date = new DateTime(2025, 2, 3);
            // February 3 lists a single entry; Single throws otherwise.
            TestApp.Tap(Find<ListView>(page), Listed(page).Single());

            TestApp.ButtonOf(page, "UpdateButton").SendClicked();
            var entry = (HourEntryPage)app.Modal;
            var p = Pickers(entry);
            // The update page opens prefilled with the stored entry's project, activity, hours and
            // minutes.
            Assert.Equal(("Website redesign", "Development", "5", "45"), ((string)p.Project.SelectedItem, (string)p.Activity.SelectedItem, (string)p.Hours.SelectedItem, (string)p.Minutes.SelectedItem));
            p.Project.SelectedItem = "Office move";
            p.Hours.SelectedItem = "6";
            p.Minutes.SelectedItem = "10";
            Save(entry);

            TestApp.AssertNoHandlerExceptions();
            var stored = app.Server.Store.HoursEntries.Single(h => h.Id == Guid.Parse("1f000000-0000-0000-0000-000000000005"));
            Assert.Equal((OfficeMove, 6, 10), (stored.ProjectId, stored.Hours.Value, stored.Minutes.Value));
            Assert.Equal("Office move", Listed(page).Single().ProjectName);
            Assert.Equal("06:10", Total(page));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DeleteHoursOnlyWhenConfirmed(bool confirm)
        {
            using var app = new TestApp();
            var page = LogIn(app, TestApp.UserEmail, TestApp.UserPassword);
            DatePicker(page).Date = new DateTime(2025, 2, 3);
            TestApp.Tap(Find<ListView>(page), Listed(page).Single());
            // Sets the answer given to the delete-confirmation alert, so one case confirms and the
            // other declines.
            ProjectHours.Phone.Platform.AcceptAlerts = confirm;

            TestApp.ButtonOf(page, "DeleteButton").SendClicked();

            TestApp.AssertNoHandlerExceptions();
            Assert.Equal(L10n.Localize("DeleteConfirm"), TestApp.Alerts.Last().Message);
            Assert.Equal(confirm, !app.Server.Store.HoursEntries.Any(h => h.Id == Guid.Parse("1f000000-0000-0000-0000-000000000005")));
            // Deleting the day's only entry drops the total from 05:45 to 00:00; declining leaves
            // it unchanged.
            Assert.Equal(confirm ? "00:00" : "05:45", Total(page));
        }

        [Fact]
        public void AfterLogOffAndLogInAsAnotherUserHoursAreAddedAndShown()
        {
            using var app = new TestApp();
            // The admin's page stays referenced until the test ends, through the GC.KeepAlive call
            // below, while the second user adds hours.
            var earlier = LogIn(app, TestApp.AdminEmail, TestApp.AdminPassword);
            DatePicker(earlier).Date = Jan6;
            app.ChooseMenu("LogOff");
            app.LogIn(TestApp.BouwUserEmail, TestApp.UserPassword);
            var page = (ListHoursPage)app.Shown;
            DatePicker(page).Date = new DateTime(2025, 1, 16);

            var entry = OpenAdd(app, page);
            var p = Pickers(entry);
            p.Parent.SelectedItem = "Housing Amstel";
            p.Project.SelectedItem = "Block B";
            p.Hours.SelectedItem = "3";
            Save(entry);

            TestApp.AssertNoHandlerExceptions();
            Assert.Equal("Block B", Assert.Single(Listed(page)).ProjectName);
            Assert.Equal("03:00", Total(page));
            GC.KeepAlive(earlier); // the earlier session's page is not collected yet, as on a phone
        }

        // ---- helpers -----------------------------------------------------------------------

        internal static ListHoursPage LogIn(TestApp app, string email, string password)
        {
            // The cast fails unless the first page shown after login is the hours list.
            app.StartLoggedIn(email, password);
            return (ListHoursPage)app.Shown;
        }

        private static T Find<T>(Element root) where T : Element => TestApp.Find<T>(root);

        internal static MR.Gestures.DatePicker DatePicker(ListHoursPage page) => Find<MR.Gestures.DatePicker>(page);

        /// <summary>
        /// Reads ItemsSource afresh on each call, so the result reflects the day currently
        /// selected.
        /// </summary>
        internal static List<HoursEntry> Listed(ListHoursPage page) => Find<ListView>(page).ItemsSource.Cast<HoursEntry>().ToList();

        /// <summary>
        /// The day's total is taken to be the last label in the footer grid.
        /// </summary>
        private static string Total(ListHoursPage page) => TestApp.FindAll<Label>(Find<HourListFooterGrid>(page)).Last().Text;

        internal static HourEntryPage OpenAdd(TestApp app, ListHoursPage page)
        {
            TestApp.ButtonOf(page, "AddButton").SendClicked();
            // The add button opens the entry page as the top modal; the cast fails if anything
            // else opened.
            return (HourEntryPage)app.Modal;
        }

        /// <summary>The entry page's pickers in layout order.</summary>
        internal static (Picker Parent, Picker Project, Picker Activity, Picker Rate, Picker Hours, Picker Minutes) Pickers(HourEntryPage page)
        {
            // The indexes follow layout order: parent, project, activity, rate, hours, minutes.
            // Fewer than six pickers makes the indexer throw.
            var p = TestApp.FindAll<Picker>(page).ToList();
            return (p[0], p[1], p[2], p[3], p[4], p[5]);
        }

        /// <summary>
        /// The button is matched by its literal "Save" text, and the first match is clicked.
        /// </summary>
        internal static void Save(HourEntryPage page) => TestApp.Find<Button>(page, b => b.Text == "Save").SendClicked();
    }
}
