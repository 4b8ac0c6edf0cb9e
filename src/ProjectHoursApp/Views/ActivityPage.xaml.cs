/*
 * Modal page for editing an existing activity or adding one to a project. Each constructor puts
 * the data into a private Activity2 and fills the name and description fields and the two
 * switches. Save checks the name, copies the fields back into that Activity2 and posts it. Only
 * when the post succeeds does Save close the modal and send "popped", so subscribed pages can
 * react. Cancel closes the modal without saving anything.
 */
using ProjectHours;
using ProjectHours.Models;
using ProjectHours.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ProjectHoursApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivityPage : ContentPage
    {
        private Activity2 Activity;

        public ActivityPage(ActivityListItem activity)
        {
            InitializeComponent();

            // Without a session, the root page is swapped for a new MainPage, which shows the
            // logged-out menu and landing page; the rest of this constructor still runs.
            if (!new LoginManager().IsLoggedIn())
            {
                Application.Current.MainPage = new ProjectHoursApp2.Views.MainPage();
            }

            // The list item is copied field by field, so values typed on this page never reach the
            // ActivityListItem that was passed in.
            Activity = new Activity2
            {
                Id = activity.Id,
                ProjectId = activity.ProjectId,
                Active = activity.Active,
                DisplayInReports = activity.DisplayInReports,
                Name = activity.Name,
                Description = activity.Description
            };

            LabelTitle.Text = L10n.Localize("UpdateActivity");

            ActivityName.Text = Activity.Name;
            ActivityDescription.Text = Activity.Description;
            SwitchActive.IsToggled = Activity.Active;
            SwitchDisplayInReports.IsToggled = Activity.DisplayInReports;
        }

        public ActivityPage(Guid projectId)
        {
            InitializeComponent();

            if (!new LoginManager().IsLoggedIn())
            {
                Application.Current.MainPage = new ProjectHoursApp2.Views.MainPage();
            }

            // A new activity belongs to the given project and starts out active and shown in
            // reports.
            Activity = new Activity2 { Id = Guid.NewGuid(), ProjectId = projectId };

            LabelTitle.Text = L10n.Localize("AddActivity");

            SwitchActive.IsToggled = true;
            SwitchDisplayInReports.IsToggled = true;
        }

        private void ButtonSave_Clicked(object sender, EventArgs e)
        {
            // When validation fails, ValidationErrors already shows the reason and the page stays
            // open with the input kept.
            if (ValidateInput())
            {
                Activity.Name = ActivityName.Text;
                Activity.Description = ActivityDescription.Text;
                Activity.Active = SwitchActive.IsToggled;
                Activity.DisplayInReports = SwitchDisplayInReports.IsToggled;

                // A failed post leaves the page open with ErrorSavingActivity shown, so the user
                // can retry.
                if (SaveActivity())
                {
                    Navigation.PopModalAsync();
                    MessagingCenter.Send<ActivityPage>(this, "popped");
                }
            }
        }

        private bool SaveActivity()
        {
            var saved = new ActivityService().PostActivity(Activity);

            if (!saved)
            {
                ValidationErrors.Text = L10n.Localize("ErrorSavingActivity");
            }
            return saved;
        }

        private bool ValidateInput()
        {
            var valid = true;

            // Only the name is required, and only a null or empty name is refused; a name of
            // spaces passes.
            if (string.IsNullOrEmpty(ActivityName.Text))
            {
                ValidationErrors.Text = L10n.Localize("ValidateName");
                valid = false;
            }

            return valid;
        }

        private void ButtonCancel_Clicked(object sender, EventArgs e)
        {
            Navigation.PopModalAsync();
        }
    }
}
