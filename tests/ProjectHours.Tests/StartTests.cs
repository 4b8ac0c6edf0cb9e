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
            Assert.Equal(new[] { "Home", "Login", "TryOut" }.Select(L10n.Localize), app.MenuTitles);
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
