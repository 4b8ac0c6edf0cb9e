/*
 * Checks what the app shows right after start. Without a login it shows the landing page and a
 * three-entry menu. After logging in through the login page it shows the hours list, with a menu
 * that depends on the account. Each test builds its own TestApp, which starts a fresh back end,
 * and disposes it when its using scope ends.
 */
using System.Linq;
using ProjectHours.Phone;
using ProjectHoursApp2.Views;
using Xunit;

namespace ProjectHours.Tests
{
    public class StartTests
    {
        [Fact]
        public void LoggedOutStartShowsLandingPageAndLoggedOutMenu()
        {
            using var app = new TestApp();
            app.Start();

            Assert.IsType<LandingPage>(app.Shown);
            // Titles are compared in order after each key is localized, so a reordered, missing or
            // extra entry fails the test.
            Assert.Equal(new[] { "Home", "Login", "TryOut" }.Select(L10n.Localize), app.MenuTitles);

            // The landing page's Login button must both show the login page and move the menu's
            // selection to the Login entry.
            TestApp.ButtonOf(app.Shown, "Login").SendClicked();

            Assert.IsType<LoginPage>(app.Shown);
            Assert.Equal(L10n.Localize("Login"), ((MasterPageItem)app.MenuList.SelectedItem).Title);
        }

        [Theory]
        [InlineData(TestApp.UserEmail, new[] { "Hours", "Materials", "Timer", "Reports", "Settings", "LogOff" })]
        [InlineData(TestApp.ApproverEmail, new[] { "Hours", "Materials", "Timer", "ApproveHours", "Reports", "Settings", "LogOff" })]
        [InlineData(TestApp.BouwUserEmail, new[] { "Hours", "Materials", "Reports", "Settings", "LogOff" })]
        public void MenuFollowsRoleTimerSettingAndApprovalGroup(string email, string[] menuKeys)
        {
            using var app = new TestApp();
            // The password is read from the seeded store, so each data row needs only an e-mail.
            var password = app.Server.Store.FindUserByEmail(email).Password;
            app.StartLoggedIn(email, password);

            Assert.Equal(menuKeys.Select(L10n.Localize), app.MenuTitles);
            Assert.Equal(L10n.Localize("Hours"), ((MasterPageItem)app.MenuList.SelectedItem).Title);
        }

        [Fact]
        public void LoginShowsHoursPageAndLoggedInMenu()
        {
            using var app = new TestApp();
            app.StartLoggedIn(TestApp.AdminEmail, TestApp.AdminPassword);

            Assert.IsType<ListHoursPage>(app.Shown);
            Assert.Contains(L10n.Localize("ManageProjects"), app.MenuTitles);
            Assert.Contains(L10n.Localize("LogOff"), app.MenuTitles);
        }
    }
}
