/*
 * Walks the trial sign-up from the logged-out menu. The first page takes name, company and e-mail,
 * the second a password, and the third one project with two activities; a completion page's button
 * then logs the new user in. The first test checks the new admin user, organisation, project and
 * activities in the back end's store. The second checks that the password page lists one localized
 * message per failed rule and does not move on. OpenPasswordPage fills the first page for both
 * tests.
 */
using System;
using System.Linq;
using ProjectHoursApp.Views;
using Xamarin.Forms;
using Xunit;

namespace ProjectHours.Tests
{
    /// <summary>The trial sign-up through its four pages, and its password rules.</summary>
    public class TryOutTests
    {
        [Fact]
        public void TrialSignUpThroughFourPagesEndsLoggedInWithNewOrganisation()
        {
            using var app = new TestApp();
            var passwordPage = OpenPasswordPage(app);
            passwordPage.FindByName<Entry>("Password").Text = "Gard1!"; // six characters: the shortest allowed
            TestApp.ButtonOf(passwordPage, "Next").SendClicked();

            var projectsPage = Assert.IsType<TryOutDefineProjects>(app.Shown);
            projectsPage.FindByName<Entry>("Project1").Text = "Park";
            projectsPage.FindByName<Entry>("Project1Activity1").Text = "Mowing";
            projectsPage.FindByName<Entry>("Project1Activity2").Text = "Planting";
            TestApp.ButtonOf(projectsPage, "Next").SendClicked();

            // Ending on the hours list with LogOff in the menu shows that finishing the sign-up
            // also logs the new user in.
            TestApp.ButtonOf(Assert.IsType<TryOutSignUpCompleted>(app.Shown), "TryOutButtonStartTrackingHours").SendClicked();

            Assert.IsType<ListHoursPage>(app.Shown);
            Assert.Contains(L10n.Localize("LogOff"), app.MenuTitles);
            var store = app.Server.Store;
            var user = store.FindUserByEmail("gina@green.example");
            // The new user is an Admin, and the organisation takes its name from the company entry
            // on the first page.
            Assert.Equal(("Gina Green", "Admin", "Green Gardens"), (user.Name, user.Role, store.OrganisationOf(user).Name));
            var project = store.Projects.Single(p => p.OrganisationId == user.OrganisationId);
            Assert.Equal("Park", project.Name);
            // Activity names are sorted before comparing, because their stored order is not part
            // of the check.
            Assert.Equal(new[] { "Mowing", "Planting" }, store.Activities.Where(a => a.ProjectId == project.Id).Select(a => a.Name).OrderBy(n => n));
            TestApp.AssertNoHandlerExceptions();
        }

        /// <summary>One message per failed rule (five characters are too short); an empty password only asks for one.</summary>
        [Theory]
        [InlineData("", "PasswordRequired")]
        [InlineData("Ab1!x", "PasswordValidationLength")]
        [InlineData("abc", "PasswordValidationLength", "PasswordValidationIncludeNumber", "PasswordValidationNonAlphaNumericChar", "PasswordValidationUpperLowerCase")]
        public void TrialPasswordShowsOneMessagePerFailedRule(string password, params string[] keys)
        {
            using var app = new TestApp();
            var passwordPage = OpenPasswordPage(app);

            passwordPage.FindByName<Entry>("Password").Text = password;
            TestApp.ButtonOf(passwordPage, "Next").SendClicked();

            // Messages are split on line breaks with empties dropped and compared sorted, so rule
            // order is free but the count is not. "abc" fails four rules, "Ab1!x" fails only the
            // length rule, and "" yields only PasswordRequired.
            var messages = passwordPage.FindByName<Label>("ValidationErrors").Text.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(keys.Select(L10n.Localize).OrderBy(m => m), messages.OrderBy(m => m));
            // The same page instance shows that a rejected password keeps the user on the password
            // page.
            Assert.Same(passwordPage, app.Shown);
            TestApp.AssertNoHandlerExceptions();
        }

        /// <summary>Fills the first page (name, company, e-mail) and goes on to the password page.</summary>
        private static TryOutNextPage OpenPasswordPage(TestApp app)
        {
            app.Start();
            app.ChooseMenu("TryOut");
            var page = Assert.IsType<TryOutPage>(app.Shown);
            page.FindByName<Entry>("Name").Text = "Gina Green";
            page.FindByName<Entry>("Company").Text = "Green Gardens";
            page.FindByName<Entry>("Email").Text = "gina@green.example";
            TestApp.ButtonOf(page, "Next").SendClicked();
            // The page is returned only after the Next button has replaced the first page, so
            // callers start from a shown password page.
            return Assert.IsType<TryOutNextPage>(app.Shown);
        }
    }
}
