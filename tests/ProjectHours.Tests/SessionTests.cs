/*
 * Runs the app's session flows against the in-process server that TestApp provides: start,
 * password, second-factor and demo login, log off, ending the subscription, and reports opened
 * through the launcher. Tests read the page in app.Shown, the menu titles, the recorded alerts,
 * the account and tokens in SecureStorageAccountStore, and the server Store. They also edit the
 * Store directly to simulate back-end changes such as a new role, cleared tokens or a changed
 * password. Token expiry is forced by moving LoginManager.AccessTokenCreated a day back before the
 * next menu choice that calls the back end.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using ProjectHours.Security;
using ProjectHoursApp.Views;
using ProjectHoursApp2.Views;
using ProjectHours.UIComponents;
using Xamarin.Forms;
using Xunit;

namespace ProjectHours.Tests
{
    /// <summary>Start, log in and off, second factor, demo, reports, settings and the token rules.</summary>
    public class SessionTests
    {
        /// <summary>
        /// Localization keys of the menu shown when nobody is logged in, compared after passing
        /// them through L10n.Localize.
        /// </summary>
        private static readonly string[] LoggedOutMenu = { "Home", "Login", "TryOut" };

        [Fact]
        public void LoggedInStartShowsHoursPageWithRefreshedDetails()
        {
            using var app = new TestApp();
            app.StartLoggedIn(TestApp.UserEmail, TestApp.UserPassword);
            Assert.DoesNotContain(L10n.Localize("ManageProjects"), app.MenuTitles);
            // The role changes only on the server, so the menu can gain ManageProjects only if the
            // next start fetches the account details again.
            app.Server.Store.FindUserByEmail(TestApp.UserEmail).Role = "Admin";

            app.Start();

            Assert.IsType<ListHoursPage>(app.Shown);
            Assert.Equal("Admin", SecureStorageAccountStore.GetAccountAsync().Result.Role);
            Assert.Contains(L10n.Localize("ManageProjects"), app.MenuTitles);
            TestApp.AssertNoHandlerExceptions();
        }

        [Fact]
        public void DemoLoginShowsDemoWarningAndIsEndedAtNextStart()
        {
            using var app = new TestApp();
            app.Start();
            app.ChooseMenu("Login");
            TestApp.ButtonOf(app.Shown, "DemoLogin").SendClicked();

            Assert.IsType<ListHoursPage>(app.Shown);
            Assert.NotNull(TestApp.Find<Label>(app.Shown, l => l.Text == L10n.Localize("DemoWarning")));

            // A demo session does not survive a restart: the next Start lands on the logged-out
            // landing page.
            app.Start();

            Assert.IsType<LandingPage>(app.Shown);
            Assert.Equal(LoggedOutMenu.Select(L10n.Localize), app.MenuTitles);
            TestApp.AssertNoHandlerExceptions();
        }

        [Fact]
        public void WrongPasswordShowsLoginFailedAndClearsPassword()
        {
            using var app = new TestApp();
            var login = OpenLogin(app, TestApp.AdminEmail, "Wrong123!");

            TestApp.ButtonOf(login, "Login").SendClicked();

            Assert.Equal(L10n.Localize("LoginFailed"), TestApp.Alerts.Last().Message);
            var entries = TestApp.FindAll<Entry>(login).ToList();
            Assert.Equal(TestApp.AdminEmail, entries[0].Text);
            // After a failed login the email field keeps its text and the password field is
            // emptied.
            Assert.Equal("", entries[1].Text);
            Assert.Same(login, app.Shown);
            Assert.Equal(LoggedOutMenu.Select(L10n.Localize), app.MenuTitles);
            TestApp.AssertNoHandlerExceptions();
        }

        [Theory]
        [InlineData("", TestApp.AdminPassword)]
        [InlineData(TestApp.AdminEmail, "")]
        public void EmptyLoginFieldShowsLoginDataRequiredWithoutSignIn(string email, string password)
        {
            using var app = new TestApp();
            var login = OpenLogin(app, email, password);

            TestApp.ButtonOf(login, "Login").SendClicked();

            Assert.Equal(L10n.Localize("LoginDataRequired"), Assert.Single(TestApp.Alerts).Message);
            // The server holds no access token, so the empty-field check stops the login before
            // any sign-in request.
            Assert.Empty(app.Server.Store.AccessTokens);
            Assert.Same(login, app.Shown);
            TestApp.AssertNoHandlerExceptions();
        }

        [Fact]
        public void ForgotPasswordOpensResetPageInBrowser()
        {
            using var app = new TestApp();
            var login = OpenLogin(app, "", "");

            TestApp.ButtonOf(login, "ForgotPassword").SendClicked();

            // The site path begins with the first two letters of the locale, e.g. nl for nl-NL.
            var language = L10n.Locale().Substring(0, 2);
            Assert.Equal(new Uri($"{App.Url}/{language}/Account/ForgotPassword"), Xamarin.Essentials.Launcher.Opened.Single());
        }

        [Fact]
        public void SecondFactorLoginRefusesWrongCodeAndAcceptsRightCode()
        {
            using var app = new TestApp();
            app.StartLoggedIn(TestApp.TwoFactorEmail, TestApp.TwoFactorPassword);
            var page = Assert.IsType<TwoFactorLoginPage>(app.Shown);
            var code = TestApp.Find<Entry>(page);

            code.Text = "654321";
            TestApp.ButtonOf(page, "Login").SendClicked();
            Assert.Equal(L10n.Localize("LoginFailed"), TestApp.Alerts.Last().Message);
            Assert.Same(page, app.Shown);

            // The right code is accepted even though it is typed with a space in the middle.
            code.Text = "123 456";
            TestApp.ButtonOf(page, "Login").SendClicked();
            Assert.IsType<ListHoursPage>(app.Shown);
            Assert.Contains(L10n.Localize("LogOff"), app.MenuTitles);
            TestApp.AssertNoHandlerExceptions();
        }

        [Fact]
        public void ReportsOpenWebsiteWithFreshTokensTheBackEndAccepts()
        {
            using var app = new TestApp();
            app.StartLoggedIn(TestApp.AdminEmail, TestApp.AdminPassword);
            app.ChooseMenu("Reports");

            TestApp.ButtonOf(app.Shown, "ButtonDownloadExcel").SendClicked();
            TestApp.ButtonOf(app.Shown, "ButtonDisplayOverviews").SendClicked();

            var opened = Xamarin.Essentials.Launcher.Opened;
            Assert.Equal(2, opened.Count);
            var language = L10n.Locale().Substring(0, 2);
            // Both buttons open the site through Account/LoginToken, passing the report page in
            // destUrl and a token in access_token.
            Assert.All(opened, uri => Assert.StartsWith($"{App.Url}/{language}/Account/LoginToken?", uri.ToString()));
            var queries = opened.Select(uri => System.Web.HttpUtility.ParseQueryString(uri.Query)).ToList();
            Assert.Equal(new[] { "Report/DownloadReport", "Report" }, queries.Select(q => q["destUrl"]));
            var tokens = queries.Select(q => q["access_token"]).ToList();
            // Each button obtains its own token: the two must differ, and the back end must accept
            // both.
            Assert.NotEqual(tokens[0], tokens[1]);
            Assert.All(tokens, token => Assert.True(BackEndAccepts(token)));
            TestApp.AssertNoHandlerExceptions();
        }

        [Fact]
        public void SettingsShowAccountAndTimeEntryModeIsUsedByHourEntryPage()
        {
            using var app = new TestApp();
            app.StartLoggedIn(TestApp.AdminEmail, TestApp.AdminPassword);
            app.ChooseMenu("Settings");
            var settings = app.Shown;
            Assert.NotNull(TestApp.Find<Label>(settings, l => l.Text == "Acme Installations"));
            Assert.NotNull(TestApp.Find<Label>(settings, l => l.Text == TestApp.AdminEmail));

            // The settings page's switch selects begin/end time entry, which the hour entry page
            // then shows instead of the hours/minutes selector.
            TestApp.Find<Switch>(settings).IsToggled = true;
            app.ChooseMenu("Hours");
            TestApp.ButtonOf(app.Shown, "AddButton").SendClicked();

            var entryPage = Assert.IsType<HourEntryPage>(app.Modal);
            Assert.True(TestApp.Find<TimeSelectorBeginTimeEndTime>(entryPage).IsVisible);
            Assert.False(TestApp.Find<TimeSelectorHoursMinutes>(entryPage).IsVisible);
            TestApp.AssertNoHandlerExceptions();
        }

        [Fact]
        public void EndSubscriptionLogsOffToLandingPageAndBackEndRefusesTokens()
        {
            using var app = new TestApp();
            app.StartLoggedIn(TestApp.AdminEmail, TestApp.AdminPassword);
            app.ChooseMenu("Settings");

            TestApp.ButtonOf(app.Shown, "EndSubscription").SendClicked();

            Assert.Equal(new[] { "EndSubscriptionConfirm", "EndSubscriptionCompleted" }.Select(L10n.Localize), TestApp.Alerts.Select(a => a.Message));
            Assert.IsType<LandingPage>(app.Shown);
            Assert.Equal(LoggedOutMenu.Select(L10n.Localize), app.MenuTitles);
            Assert.True(app.Server.Store.Organisations.Single(o => o.Name == "Acme Installations").SubscriptionEnded);
            // A fresh LoginManager can no longer log in with the same credentials after the
            // subscription ends.
            Assert.False(new LoginManager().Login(TestApp.AdminEmail, TestApp.AdminPassword));
            TestApp.AssertNoHandlerExceptions();
        }

        [Fact]
        public void LogOffShowsLoginPageAndLoggedOutMenu()
        {
            using var app = new TestApp();
            app.StartLoggedIn(TestApp.AdminEmail, TestApp.AdminPassword);

            app.ChooseMenu("LogOff");

            Assert.IsType<LoginPage>(app.Shown);
            Assert.Equal(LoggedOutMenu.Select(L10n.Localize), app.MenuTitles);
            // A new LoginManager reports logged out, so the stored session itself was cleared and
            // not just the menu.
            Assert.False(new LoginManager().IsLoggedIn());
            TestApp.AssertNoHandlerExceptions();
        }

        [Fact]
        public void ExpiredAccessTokenIsRenewedAndUsed()
        {
            using var app = new TestApp();
            app.StartLoggedIn(TestApp.AdminEmail, TestApp.AdminPassword);
            var store = app.Server.Store;
            var old = StoredAccessToken();
            // The token is removed on the server and its creation time moved a day back, so
            // fetching hours only succeeds after a renewal; the added hours entry shows the fetch
            // worked.
            store.AccessTokens.Remove(old);
            var admin = store.FindUserByEmail(TestApp.AdminEmail);
            store.HoursEntries.Add(new Backend.HoursEntry
            {
                Id = Guid.NewGuid(), ApplicationUserId = admin.UserId, ProjectId = store.Projects[0].Id,
                Date = DateTime.Today, Hours = 2, EntryCreated = DateTime.Now,
            });
            LoginManager.AccessTokenCreated = DateTime.Now.AddDays(-1);

            app.ChooseMenu("Hours");

            // The single list item is the hours entry added directly to the store above.
            Assert.Single(TestApp.Find<ListView>(app.Shown).ItemsSource.Cast<object>());
            Assert.NotEqual(old, StoredAccessToken());
            Assert.True(store.AccessTokens.ContainsKey(StoredAccessToken()));
            TestApp.AssertNoHandlerExceptions();
        }

        /// <summary>
        /// On a later launch the back end forgets the refresh token: the app signs in again with
        /// the stored password, or, when that is refused too, logs off.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RefusedRefreshTokenFallsBackToPasswordElseLogsOff(bool passwordChanged)
        {
            using var app = new TestApp();
            app.StartLoggedIn(TestApp.AdminEmail, TestApp.AdminPassword);
            app.Start();
            var store = app.Server.Store;
            // Clearing both token sets leaves a login with the stored password as the only way
            // back in.
            store.RefreshTokens.Clear();
            store.AccessTokens.Clear();
            if (passwordChanged)
            {
                store.FindUserByEmail(TestApp.AdminEmail).Password = "Changed123!";
            }
            LoginManager.AccessTokenCreated = DateTime.Now.AddDays(-1);

            app.ChooseMenu("Hours");

            if (passwordChanged)
            {
                Assert.IsType<LandingPage>(app.Shown);
                // When the password is refused as well, the stored account is removed and the app
                // returns to the landing page.
                Assert.Null(SecureStorageAccountStore.GetAccountAsync().Result);
            }
            else
            {
                Assert.IsType<ListHoursPage>(app.Shown);
                Assert.True(store.AccessTokens.ContainsKey(StoredAccessToken()));
            }
            TestApp.AssertNoHandlerExceptions();
        }

        [Fact]
        public void OrganisationRefusedByTheBackEndIsNull()
        {
            using var app = new TestApp();
            app.StartLoggedIn(TestApp.AdminEmail, TestApp.AdminPassword);
            app.Server.Store.AccessTokens.Clear();
            // Evicting the cached organisation makes App.Organisation ask the back end, which now
            // refuses the cleared token, so the result is null.
            App.MemoryCache.Remove("Organisation");

            Assert.Null(App.Organisation);
        }

        private static Page OpenLogin(TestApp app, string email, string password)
        {
            app.Start();
            app.ChooseMenu("Login");
            var entries = TestApp.FindAll<Entry>(app.Shown).ToList();
            entries[0].Text = email;
            entries[1].Text = password;
            return app.Shown;
        }

        /// <summary>
        /// Blocks on .Result to read the access token the app stored last.
        /// </summary>
        private static string StoredAccessToken() => SecureStorageAccountStore.GetAccessTokenInfoAsync().Result.AccessToken;

        private static bool BackEndAccepts(string token)
        {
            using var client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            // Sends the token as a Bearer header to Login2; any success status counts as accepted.
            return client.GetAsync(App.ApiUrl + "/Login2").Result.IsSuccessStatusCode;
        }
    }
}
