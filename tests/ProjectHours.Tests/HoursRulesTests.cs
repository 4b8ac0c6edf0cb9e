/*
 * Checks the rules behind hour entry: save-time validation on HourEntryPage, when the rating
 * prompt appears, and how TimeCalculation carries and sums time. The validation theories first
 * change the store seeded in app.Server.Store, then log in, pick a day, open the add or update
 * page, fill its pickers and save. They finish by comparing the last alert and the stored entries.
 * They reuse the internal page helpers of HoursTests through a static using, plus the local
 * SetTimes, Copy and OpenUpdate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.StoreReview;
using ProjectHoursApp.Utilities;
using Xamarin.Forms;
using Xunit;
using static ProjectHours.Tests.HoursTests;

namespace ProjectHours.Tests
{
    /// <summary>The rules behind the hours jobs: hour-entry validation, the rating prompt, time sums.</summary>
    public class HoursRulesTests
    {
        private static readonly DateTime Feb3 = new DateTime(2025, 2, 3), Jan13 = new DateTime(2025, 1, 13);
        /// <summary>
        /// Stored entries that SetTimes and Copy start from. Each lies on the day of the same name,
        /// which the day counts in HourEntryValidationAcceptsTheLimits rely on.
        /// </summary>
        private static readonly Guid Feb3Entry = Guid.Parse("1f000000-0000-0000-0000-000000000005");
        private static readonly Guid Jan13Entry = Guid.Parse("2f000000-0000-0000-0000-000000000001");

        [Theory]
        [InlineData("no time", "ValidateTime")]
        [InlineData("minutes over 59", "ValidateMinutesMaxValue")]
        [InlineData("end not after start", "ValidateStartEndTime")]
        [InlineData("overlap", "ValidateStartEndTimeCannotOverlap")]
        [InlineData("no activity", "ValidateSelectActivity")]
        [InlineData("no sub-project", "ValidateSelectSubProject")]
        [InlineData("long comment", "ValidateComment")]
        public void HourEntryValidationRefusesWithItsMessage(string rule, string messageKey)
        {
            using var app = new TestApp();
            var store = app.Server.Store;
            // Both sub-project rules need the user whose organisation has parent projects; the
            // other rules use the plain user.
            bool bouw = rule is "no activity" or "no sub-project";
            // With no default activity, choosing a sub-project leaves the activity picker empty.
            if (rule == "no activity") store.Organisations.Single(o => o.Name.StartsWith("Bouw")).DisplayFirstActivityAsDefault = false;
            if (rule == "minutes over 59") store.HoursEntries.Single(h => h.Id == Feb3Entry).Minutes = 75; // as booked on the web
            // Moving the stored entry to 11:00-14:00 overlaps the new entry's default 09:00-12:00
            // by one hour.
            if (rule == "overlap") SetTimes(store, Feb3Entry, 11, 14);
            var page = LogIn(app, bouw ? TestApp.BouwUserEmail : TestApp.UserEmail, TestApp.UserPassword);
            // Only the time-range rules switch to begin/end time mode; the other rules keep the
            // hours and minutes pickers.
            if (rule is "end not after start" or "overlap") Application.Current.Properties["TimeEntryMode"] = "EnterBeginTimeEndTime";
            DatePicker(page).Date = bouw ? Jan13 : Feb3;

            // Minutes over 59 can only come from a stored entry, so that case updates the existing
            // entry instead of adding one.
            var entry = rule == "minutes over 59" ? OpenUpdate(app, page) : OpenAdd(app, page);
            var p = Pickers(entry);
            if (bouw) p.Parent.SelectedItem = "Housing Amstel";
            if (rule == "no activity") p.Project.SelectedItem = "Block A";
            if (!bouw) p.Project.SelectedItem = "Office move";
            // Setting both indexes to -1 clears the pickers, so no time is given at all.
            if (rule == "no time") p.Hours.SelectedIndex = p.Minutes.SelectedIndex = -1;
            if (rule == "end not after start") TestApp.FindAll<TimePicker>(entry).First().Time = new TimeSpan(12, 0, 0); // equal to the default end
            // 141 characters is one past the 140 that HourEntryValidationAcceptsTheLimits shows is
            // still saved.
            if (rule == "long comment") TestApp.Find<Entry>(entry).Text = new string('x', 141);
            // Snapshot of each entry's id and total, compared after the save to prove that nothing
            // was stored or changed.
            var before = store.HoursEntries.Select(h => (h.Id, h.TotalMinutes)).ToList();
            Save(entry);

            TestApp.AssertNoHandlerExceptions();
            var alert = TestApp.Alerts.Last();
            Assert.Equal(L10n.Localize("Error"), alert.Title);
            // The rule's message comes first (a missing sub-project also leaves no activity to pick).
            Assert.Equal(string.Format(L10n.Localize(messageKey), 141), alert.Message.Split(Environment.NewLine)[0]);
            Assert.Same(entry, app.Modal);
            Assert.Equal(before, store.HoursEntries.Select(h => (h.Id, h.TotalMinutes)));
        }

        [Theory]
        [InlineData("adjacent times")]
        [InlineData("own times on update")]
        [InlineData("overlap where allowed")]
        public void HourEntryValidationAcceptsTheLimits(string rule)
        {
            using var app = new TestApp();
            var store = app.Server.Store;
            bool bouw = rule == "overlap where allowed";
            // For the sub-project user the stored entry covers 08:00-16:00, which encloses the new
            // default 09:00-12:00. For the plain user it moves to 12:00-14:00 and just touches
            // that default.
            if (bouw) SetTimes(store, Jan13Entry, 8, 16);
            else SetTimes(store, Feb3Entry, 12, 14); // the new entry's default times are 09:00-12:00
            // The copy at 07:00-09:00 ends where the new entry begins, so the new entry touches a
            // neighbour on both sides.
            if (rule == "adjacent times") store.HoursEntries.Add(Copy(store, Feb3Entry, 7, 9));
            var page = LogIn(app, bouw ? TestApp.BouwUserEmail : TestApp.UserEmail, TestApp.UserPassword);
            Application.Current.Properties["TimeEntryMode"] = "EnterBeginTimeEndTime";
            DatePicker(page).Date = bouw ? Jan13 : Feb3;

            // An update keeps the stored entry's own 12:00-14:00, which must not count as
            // overlapping itself.
            var entry = rule == "own times on update" ? OpenUpdate(app, page) : OpenAdd(app, page);
            var p = Pickers(entry);
            if (bouw) p.Parent.SelectedItem = "Housing Amstel";
            if (rule != "own times on update") p.Project.SelectedItem = bouw ? "Block A" : "Office move";
            TestApp.Find<Entry>(entry).Text = new string('x', 140);
            Save(entry);

            TestApp.AssertNoHandlerExceptions();
            Assert.Empty(TestApp.Alerts);
            Assert.Empty(app.App.MainPage.Navigation.ModalStack);
            var onDay = store.HoursEntries.Where(h => h.Date == (bouw ? Jan13 : Feb3)).ToList();
            // An update changes one entry in place, giving 1. Adjacent times adds to the stored
            // entry and its copy, giving 3. Overlap where allowed adds to one stored entry, giving
            // 2.
            Assert.Equal(rule == "own times on update" ? 1 : rule == "adjacent times" ? 3 : 2, onDay.Count);
            Assert.Single(onDay, h => h.Comment?.Length == 140);
        }

        /// <summary>
        /// The cases sit on both sides of each limit: 12 and 14 days since StartDate for the first
        /// prompt, then 29 and 31 days since the last ask for an app started 100 days ago.
        /// </summary>
        [Theory]
        [InlineData(12, null, false)]
        [InlineData(14, null, true)]
        [InlineData(100, 29, false)]
        [InlineData(100, 31, true)]
        public void RatingPromptAfter13DaysThenAtMostEvery30(int startedDaysAgo, int? askedDaysAgo, bool asks)
        {
            using var app = new TestApp();
            var page = LogIn(app, TestApp.UserEmail, TestApp.UserPassword);
            var properties = Application.Current.Properties;
            properties["StartDate"] = DateTime.Today.AddDays(-startedDaysAgo);
            if (askedDaysAgo.HasValue) properties["ReviewQuestionDate"] = DateTime.Today.AddDays(-askedDaysAgo.Value);
            var requests = CrossStoreReview.Current.Requests.Count;

            page.AskForRating();

            Assert.Equal(requests + (asks ? 1 : 0), CrossStoreReview.Current.Requests.Count);
            // After an ask, ReviewQuestionDate is today. Otherwise it is the earlier date,
            // unchanged, or absent when none was set.
            var askedOn = asks ? DateTime.Today : askedDaysAgo.HasValue ? DateTime.Today.AddDays(-askedDaysAgo.Value) : (DateTime?)null;
            Assert.Equal(askedOn, properties.TryGetValue("ReviewQuestionDate", out var date) ? (DateTime?)date : null);
        }

        /// <summary>
        /// 2h 135m carries two hours out of 135 minutes: 4:15. 60 minutes carry exactly one hour:
        /// 2:00. 59 minutes stay as they are.
        /// </summary>
        [Theory]
        [InlineData(2, 135, 4, 15)]
        [InlineData(1, 60, 2, 0)]
        [InlineData(3, 59, 3, 59)]
        public void TimeCalculationCarriesMinutesIntoHours(int hours, int minutes, int carriedHours, int carriedMinutes)
        {
            var time = TimeCalculation.CalculateTime(hours, minutes);
            Assert.Equal((carriedHours, carriedMinutes), (time.Hours, time.Minutes));
        }

        [Fact]
        public void TimeCalculationSumsEntriesCountingMissingPartsAsZero()
        {
            var entries = new List<HoursEntry>
            {
                new HoursEntry { Hours = 4, Minutes = 40 },
                new HoursEntry { Hours = 3, Minutes = null },
                new HoursEntry { Hours = null, Minutes = 45 }
            };
            // 4:40 + 3:00 + 0:45 gives 7 hours and 85 minutes, which carries to 8:25.
            var total = TimeCalculation.SumHourEntries(entries);
            Assert.Equal((8, 25), (total.Hours, total.Minutes));
        }

        private static void SetTimes(Backend.Store store, Guid id, int startHour, int endHour)
        {
            // Start and end are set as whole hours after the entry's Date, both in one tuple
            // assignment.
            var entry = store.HoursEntries.Single(h => h.Id == id);
            (entry.StartTime, entry.EndTime) = (entry.Date.AddHours(startHour), entry.Date.AddHours(endHour));
        }

        private static Backend.HoursEntry Copy(Backend.Store store, Guid id, int startHour, int endHour)
        {
            // The copy gets a new Guid, so it is stored as a separate entry on the same day.
            var copy = store.HoursEntries.Single(h => h.Id == id).Copy();
            copy.Id = Guid.NewGuid();
            (copy.StartTime, copy.EndTime) = (copy.Date.AddHours(startHour), copy.Date.AddHours(endHour));
            return copy;
        }

        private static HourEntryPage OpenUpdate(TestApp app, ListHoursPage page)
        {
            // Single throws unless the day lists exactly one entry.
            TestApp.Tap(TestApp.Find<ListView>(page), Listed(page).Single());
            TestApp.ButtonOf(page, "UpdateButton").SendClicked();
            return (HourEntryPage)app.Modal;
        }
    }
}
