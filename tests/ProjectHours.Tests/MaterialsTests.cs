/*
 * Drives the materials screens end to end through a TestApp. Each test logs in, selects a project
 * on the materials list page through its picker, then acts through named buttons and the modal
 * MaterialEntryPage. It checks both the list's ItemsSource and the server's Store. OpenMaterials
 * has to run before Entries or Tap are used, because the list only holds the chosen project's
 * entries once the picker index is set. Fill writes texts into the entry page's Entry fields in
 * the order they are found, so its arguments follow that field order.
 */
using System.Collections.Generic;
using System.Linq;
using ProjectHours.Services;
using ProjectHoursApp.Model;
using ProjectHoursApp.Views;
using Xamarin.Forms;
using Xunit;

namespace ProjectHours.Tests
{
    public class MaterialsTests
    {
        [Fact]
        public void ListShowsProjectsEntriesWithUnitNameAndUser()
        {
            using var app = new TestApp();
            app.StartLoggedIn(TestApp.UserEmail, TestApp.UserPassword);

            var list = OpenMaterials(app, "Office move");

            TestApp.AssertNoHandlerExceptions();
            // Each row is rendered by creating the list's item template and binding it to the
            // entry. The assertions therefore see the label texts a user would see, not the
            // model's properties.
            var rows = Entries(list).Select(e =>
            {
                var cell = (ViewCell)list.ItemTemplate.CreateContent();
                cell.BindingContext = e;
                return TestApp.FindAll<Label>(cell).Select(l => l.Text).ToList();
            }).ToList();
            // The chosen project has two entries in this data: the first row shows its unit,
            // description and owner's name, and the second its unit and owner's name.
            Assert.Equal(2, rows.Count);
            Assert.Contains("Meter", rows[0]);
            Assert.Contains("Network cable", rows[0]);
            Assert.Contains("Anna Admin", rows[0]);
            Assert.Contains("Box", rows[1]);
            Assert.Contains("Piet Plain", rows[1]);
        }

        [Fact]
        public void AddSavesEntryInBackEndAndList()
        {
            using var app = new TestApp();
            app.StartLoggedIn(TestApp.UserEmail, TestApp.UserPassword);
            var list = OpenMaterials(app, "Website redesign");

            // AddButton sits on the list page shown in front and opens the entry page modally; the
            // cast on the next line fails if anything else appears.
            TestApp.ButtonOf(app.Shown, "AddButton").SendClicked();
            var page = Assert.IsType<MaterialEntryPage>(app.Modal);
            var picker = TestApp.Find<Picker>(page);
            // The unit is picked by its display text; IndexOf gives -1 when that unit is not
            // offered, which leaves the picker without a selection.
            picker.SelectedIndex = picker.Items.IndexOf("Piece");
            Fill(page, "3", "12", "Cable ties");
            TestApp.ButtonOf(page, "SaveButton").SendClicked();

            TestApp.AssertNoHandlerExceptions();
            Assert.Null(app.Modal);
            // Assert.Single with a predicate fails when zero or several stored entries match, so a
            // double save also fails the test.
            var stored = Assert.Single(app.Server.Store.MaterialsEntries, m => m.Description == "Cable ties");
            // WithNames resolves the stored ids to the unit and user names; the expected user is
            // the account logged in at the start.
            Assert.Equal((3m, 12m, "Piece", "Piet Plain"), (stored.Amount, stored.Costs, app.Server.Store.WithNames(stored).MaterialUnitName, app.Server.Store.WithNames(stored).UserName));
            // Assert.Single shows that this project held no materials before, so the list now
            // holds only the new entry.
            Assert.Equal("Cable ties", Assert.Single(Entries(list)).Description);
        }

        [Fact]
        public void UpdateOfOwnEntrySavesChangedAmount()
        {
            using var app = new TestApp();
            app.StartLoggedIn(TestApp.UserEmail, TestApp.UserPassword);
            var list = OpenMaterials(app, "Office move");
            // Tapping selects the row, and the Update and Delete buttons act on that selection.
            TestApp.Tap(list, Entries(list).Single(e => e.Description == "Moving boxes"));

            TestApp.ButtonOf(app.Shown, "UpdateButton").SendClicked();
            var page = Assert.IsType<MaterialEntryPage>(app.Modal);
            // The costs field is compared with the culture-dependent decimal text, e.g. 35.50 or
            // 35,50, so the test passes under any current culture.
            Assert.Equal(new[] { "20", 35.50m.ToString(), "Moving boxes" }, TestApp.FindAll<Entry>(page).Select(e => e.Text));
            Fill(page, "25", "40", "More boxes");
            TestApp.ButtonOf(page, "SaveButton").SendClicked();

            TestApp.AssertNoHandlerExceptions();
            // The entry is looked up by its fixed id rather than its description, because this
            // test changes the description.
            var stored = app.Server.Store.MaterialsEntries.Single(m => m.Id.ToString() == "19000000-0000-0000-0000-000000000001");
            Assert.Equal((25m, 40m, "More boxes"), (stored.Amount, stored.Costs, stored.Description));
            Assert.Contains(Entries(list), e => e.Description == "More boxes" && e.Amount == 25m);
        }

        [Fact]
        public void DeleteAfterConfirmRemovesEntry()
        {
            using var app = new TestApp();
            app.StartLoggedIn(TestApp.AdminEmail, TestApp.AdminPassword);
            var list = OpenMaterials(app, "Office move");
            TestApp.Tap(list, Entries(list).Single(e => e.Description == "Moving boxes"));

            // An admin is logged in because this entry belongs to another user; the entry must be
            // gone afterwards, so the confirmation has to be accepted.
            TestApp.ButtonOf(app.Shown, "DeleteButton").SendClicked();

            TestApp.AssertNoHandlerExceptions();
            Assert.Equal(L10n.Localize("DeleteMaterialsEntryConfirmation"), TestApp.Alerts.Last().Message);
            Assert.DoesNotContain(app.Server.Store.MaterialsEntries, m => m.Description == "Moving boxes");
            Assert.Equal(new[] { "Network cable" }, Entries(list).Select(e => e.Description));
        }

        /// <summary>Only an admin or the entry's owner may open another user's entry for editing.</summary>
        [Theory]
        [InlineData(TestApp.UserEmail, TestApp.UserPassword, "Network cable", false)]
        [InlineData(TestApp.AdminEmail, TestApp.AdminPassword, "Moving boxes", true)]
        public void UpdateOfAnotherUsersEntryNeedsAdmin(string email, string password, string description, bool allowed)
        {
            using var app = new TestApp();
            app.StartLoggedIn(email, password);
            var list = OpenMaterials(app, "Office move");
            TestApp.Tap(list, Entries(list).Single(e => e.Description == description));

            TestApp.ButtonOf(app.Shown, "UpdateButton").SendClicked();

            TestApp.AssertNoHandlerExceptions();
            // The two outcomes exclude each other: either the entry page opens modally, or the
            // admin-required alert appears and no page opens.
            Assert.Equal(allowed, app.Modal is MaterialEntryPage);
            Assert.Equal(!allowed, TestApp.Alerts.Any(a => a.Message == L10n.Localize("MustBeAdminToUpdateMaterialEntry")));
        }

        private static ListView OpenMaterials(TestApp app, string project)
        {
            app.ChooseMenu("Materials");
            var page = Assert.IsType<ListMaterialEntriesPage>(app.Shown);
            var picker = TestApp.Find<Picker>(page);
            // The picker's ItemsSource holds Project objects; FindIndex returns -1 for an unknown
            // name, which clears the selection.
            picker.SelectedIndex = picker.ItemsSource.Cast<Project>().ToList().FindIndex(p => p.Name == project);
            return TestApp.Find<ListView>(page);
        }

        /// <summary>
        /// Takes a snapshot of the current items, so a later change to ItemsSource needs a new
        /// call.
        /// </summary>
        private static List<MaterialsEntry> Entries(ListView list) => list.ItemsSource.Cast<MaterialsEntry>().ToList();

        /// <summary>Amount, costs and comment, the entry page's three fields in order.</summary>
        private static void Fill(Page page, params string[] texts)
        {
            // Entries come back in tree order, and text i goes to field i. Passing more texts than
            // fields throws ArgumentOutOfRangeException, while passing fewer leaves the remaining
            // fields as they were.
            var entries = TestApp.FindAll<Entry>(page).ToList();
            for (int i = 0; i < texts.Length; i++)
            {
                entries[i].Text = texts[i];
            }
        }
    }
}
