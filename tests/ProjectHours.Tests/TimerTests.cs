/*
 * Drives the timer page through its pickers and tapped images, then checks both the page and the
 * back end's store. The tests cover start, pause, resume, stop and save into an hours entry,
 * cancelling, refusing a start inside an approved period, showing server-reported progress, and
 * dropping a paused timer of a deactivated project. A test either starts a timer through the page
 * with StartOfficeMoveTimer or writes one straight into the store with AddWebsiteTimer before
 * opening the page from the menu. The refusal tests clear the store's timers after the page holds
 * one, so the server rejects the next call and the page must show an error alert and stay put.
 */
using System;
using System.Linq;
using ProjectHours.Phone;
using Xamarin.Forms;
using Xunit;

namespace ProjectHours.Tests
{
    public class TimerTests
    {
        /// <summary>
        /// These are the ids the assertions expect for the admin and for the Website redesign
        /// project, Design activity and Normal rate, tying choices made by name in the pickers to
        /// store rows.
        /// </summary>
        private static readonly Guid AdminId = Guid.Parse("10000000-0000-0000-0000-000000000001");
        private static readonly Guid WebsiteId = Guid.Parse("1a000000-0000-0000-0000-000000000001");
        private static readonly Guid DesignId = Guid.Parse("1b000000-0000-0000-0000-000000000001");
        private static readonly Guid NormalRateId = Guid.Parse("1c000000-0000-0000-0000-000000000001");

        [Fact]
        public void StartPauseContinueStopAndSaveBooksHoursForTimersProjectAndActivity()
        {
            using var app = new TestApp();
            app.StartLoggedIn(TestApp.AdminEmail, TestApp.AdminPassword);
            // This test reaches the page through the hours list's own Timer button; the other
            // tests use the menu entry.
            TestApp.ButtonOf(app.Shown, "Timer").SendClicked();
            var page = Assert.IsType<TimerPage>(app.Shown);
            // Pickers are taken in tree order: project, activity, rate. Select fails the test if a
            // name is not offered.
            var pickers = TestApp.FindAll<Picker>(page).ToList();
            Select(pickers[0], "Website redesign");
            Select(pickers[1], "Design");
            Select(pickers[2], "Normal");

            // Starting creates the timer on the server at once, so exactly one stored timer must
            // exist before stop is tapped.
            TapImage(page, "play.png");
            var timer = Assert.Single(app.Server.Store.Timers);
            Assert.Equal((WebsiteId, DesignId, NormalRateId), (timer.ProjectId, timer.ActivityId.Value, timer.HourlyRateId.Value));
            Assert.Equal(L10n.Localize("Running"), StateText(page));

            TapImage(page, "pause.png");
            Assert.Equal(Backend.TimerState.Paused, timer.State);
            Assert.Equal(L10n.Localize("Paused"), StateText(page));

            // Resuming after a pause adds a second interval rather than reopening the first, hence
            // the count of two.
            TapImage(page, "play.png");
            Assert.Equal(Backend.TimerState.Running, timer.State);
            Assert.Equal(2, timer.TimerIntervals.Count);

            // Stop books nothing by itself; it opens the save page as a modal, where the comment
            // and the travel switch are filled in.
            TapImage(page, "stop.png");
            var save = Assert.IsType<TimerSavePage>(app.Modal);
            TestApp.Find<Entry>(save).Text = "Timed design";
            TestApp.Find<Switch>(save).IsToggled = true;
            TestApp.ButtonOf(save, "SaveButton").SendClicked();

            TestApp.AssertNoHandlerExceptions();
            // A successful save removes the timer and books one entry. That entry is dated today
            // and carries the timer's project, activity and rate, the comment and the switch
            // value. The modal closes and the hours list is shown again.
            Assert.Empty(app.Server.Store.Timers);
            var entry = Assert.Single(app.Server.Store.HoursEntries, h => h.Comment == "Timed design");
            Assert.Equal((AdminId.ToString(), WebsiteId, DesignId, NormalRateId, true, DateTime.Today),
                (entry.ApplicationUserId, entry.ProjectId, entry.ActivityId.Value, entry.HourlyRateId.Value, entry.Travel, entry.Date));
            Assert.Null(app.Modal);
            Assert.IsType<ListHoursPage>(app.Shown);
        }

        [Fact]
        public void CancelFromMenuAfterConfirmRemovesTimer()
        {
            using var app = new TestApp();
            var page = StartOfficeMoveTimer(app);
            Assert.Single(app.Server.Store.Timers);

            // The last alert must be the cancel confirmation, and the timer must be gone
            // afterwards.
            TapImage(page, "delete.png");

            TestApp.AssertNoHandlerExceptions();
            Assert.Equal(L10n.Localize("CancelTimerConfirm"), TestApp.Alerts.Last().Message);
            Assert.Empty(app.Server.Store.Timers);
            // Cancelling must not book any hours for the admin.
            Assert.DoesNotContain(app.Server.Store.HoursEntries, h => h.ApplicationUserId == AdminId.ToString());
            Assert.IsType<ListHoursPage>(app.Shown);
        }

        [Fact]
        public void TimerButtonWhenTodayIsInApprovedPeriodShowsAlertAndNoTimerPage()
        {
            using var app = new TestApp();
            app.StartLoggedIn(TestApp.AdminEmail, TestApp.AdminPassword);
            var hours = app.Shown;
            // The period runs from yesterday to tomorrow and lists the admin, so today falls
            // inside it. It is added after login, straight into the store, so the Timer button's
            // request is the first to meet it.
            app.Server.Store.ApprovedPeriods.Add(new Backend.ApprovedPeriod
            {
                Id = Guid.NewGuid(),
                OrganisationId = Guid.Parse("11111111-1111-1111-1111-111111111111"),
                StartDate = DateTime.Today.AddDays(-1),
                EndDate = DateTime.Today.AddDays(1),
                ApprovedUserIds = { AdminId },
            });

            TestApp.ButtonOf(hours, "Timer").SendClicked();

            TestApp.AssertNoHandlerExceptions();
            Assert.Equal(L10n.Localize("CannotStartTimerTodayIsInApprovedPeriod"), Assert.Single(TestApp.Alerts).Message);
            // Single means this is the only alert of the run, and the same page instance means no
            // navigation took place.
            Assert.Same(hours, app.Shown);
        }

        /// <summary>
        /// A running timer is shown with the progress the server reports ("hh:mm:ss" as a JSON
        /// string); a timer whose interval starts in the future has a negative progress, which the
        /// page must ignore rather than show.
        /// </summary>
        [Theory]
        [InlineData(-2, "02:00:")]
        [InlineData(2, null)]
        public void RunningTimerPageShowsServerProgressIgnoringNegativeOne(int startInHours, string expectedStart)
        {
            using var app = new TestApp();
            app.StartLoggedIn(TestApp.AdminEmail, TestApp.AdminPassword);
            // With -2 the open interval began two hours ago, so the progress starts with "02:00:".
            // With 2 it starts two hours ahead, the server's progress is negative, and only the
            // absence of a minus sign is checked.
            AddWebsiteTimer(app, Backend.TimerState.Running, DateTime.Now.AddHours(startInHours), DateTime.MaxValue);

            app.ChooseMenu("Timer");

            TestApp.AssertNoHandlerExceptions();
            var page = Assert.IsType<TimerPage>(app.Shown);
            Assert.Equal(L10n.Localize("Running"), StateText(page));
            // The progress label is found as the first label scaled by 4 whose text is not the
            // localized Timer title.
            var text = TestApp.Find<Label>(page, l => l.Scale == 4 && l.Text != L10n.Localize("Timer")).Text;
            if (expectedStart != null)
            {
                Assert.StartsWith(expectedStart, text);
            }
            else
            {
                Assert.DoesNotContain("-", text);
            }
        }

        [Fact]
        public void PausedTimerOfDeactivatedProjectIsCancelledWhenPageOpens()
        {
            using var app = new TestApp();
            app.StartLoggedIn(TestApp.AdminEmail, TestApp.AdminPassword);
            // The paused interval ran from an hour ago until now. Deactivating Website redesign
            // afterwards means the page must cancel the timer when it loads, leaving no state
            // label and no stored timer.
            AddWebsiteTimer(app, Backend.TimerState.Paused, DateTime.Now.AddHours(-1), DateTime.Now);
            app.Server.Store.Projects.Single(p => p.Id == WebsiteId).Active = false;

            app.ChooseMenu("Timer");

            TestApp.AssertNoHandlerExceptions();
            var page = Assert.IsType<TimerPage>(app.Shown);
            Assert.Null(StateText(page));
            Assert.Empty(app.Server.Store.Timers);
        }

        [Fact]
        public void CancelThatServerRefusesShowsErrorAndKeepsPage()
        {
            using var app = new TestApp();
            var page = StartOfficeMoveTimer(app);
            // Clearing the store after the page started its timer makes the server refuse the
            // cancel. Its message reaches the alert verbatim, under the localized Error title.
            app.Server.Store.Timers.Clear();

            TapImage(page, "delete.png");

            TestApp.AssertNoHandlerExceptions();
            Assert.Equal((L10n.Localize("Error"), "There is no such timer of yours."), (TestApp.Alerts.Last().Title, TestApp.Alerts.Last().Message));
            Assert.Same(page, app.Shown);
        }

        [Fact]
        public void SaveThatServerRefusesShowsErrorAndKeepsSavePage()
        {
            using var app = new TestApp();
            var page = StartOfficeMoveTimer(app);
            TapImage(page, "stop.png");
            var save = Assert.IsType<TimerSavePage>(app.Modal);
            // Clearing after stop lets the stop succeed and makes only the save fail, and the
            // modal must then stay open.
            app.Server.Store.Timers.Clear();

            TestApp.ButtonOf(save, "SaveButton").SendClicked();

            TestApp.AssertNoHandlerExceptions();
            Assert.Equal((L10n.Localize("Error"), "There is no such timer of yours."), (TestApp.Alerts.Last().Title, TestApp.Alerts.Last().Message));
            Assert.Same(save, app.Modal);
        }

        /// <summary>Logs in as the admin and starts a timer on Office move from the menu's timer page.</summary>
        private static TimerPage StartOfficeMoveTimer(TestApp app)
        {
            app.StartLoggedIn(TestApp.AdminEmail, TestApp.AdminPassword);
            app.ChooseMenu("Timer");
            var page = Assert.IsType<TimerPage>(app.Shown);
            // Find returns only the first picker, the project picker, so activity and rate stay
            // unselected.
            Select(TestApp.Find<Picker>(page), "Office move");
            TapImage(page, "play.png");
            return page;
        }

        /// <summary>Puts a timer of the admin on Website redesign in the back end, with one interval (open when it ends at DateTime.MaxValue).</summary>
        private static void AddWebsiteTimer(TestApp app, Backend.TimerState state, DateTime start, DateTime end)
        {
            var timerId = Guid.NewGuid();
            // The timer goes into the store without passing through the app, so a page shows it
            // only if it is opened afterwards.
            app.Server.Store.Timers.Add(new Backend.Timer
            {
                Id = timerId,
                ApplicationUserId = AdminId.ToString(),
                ProjectId = WebsiteId,
                State = state,
                TimerIntervals = { new Backend.TimerInterval { Id = Guid.NewGuid(), TimerId = timerId, StartTime = start, EndTime = end } },
            });
        }

        private static void Select(Picker picker, string item)
        {
            // IndexOf gives -1 for a name the picker does not list, and the next assertion turns
            // that into a failure.
            picker.SelectedIndex = picker.Items.IndexOf(item);
            Assert.NotEqual(-1, picker.SelectedIndex);
        }

        private static void TapImage(Page page, string file)
        {
            // When several images use the file, the last one in tree order is tapped, and every
            // tap recognizer on it is fired.
            var image = TestApp.FindAll<Image>(page).Last(i => ((FileImageSource)i.Source).File == file);
            foreach (var tap in image.GestureRecognizers.OfType<TapGestureRecognizer>())
            {
                tap.SendTapped(image);
            }
        }

        /// <summary>The label under the progress that shows Running or Paused.</summary>
        private static string StateText(Page page) =>
            TestApp.FindAll<Label>(page).Select(l => l.Text).FirstOrDefault(t => t == L10n.Localize("Running") || t == L10n.Localize("Paused"));
    }
}
