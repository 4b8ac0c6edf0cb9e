/*
 * Collects a password for the try-out flow and checks it for length, digits, symbols and mixed
 * case, listing a localized message for each failed check. Once the password passes, it is stored
 * in the TryOutInfo passed in by the previous step, and the app's root page switches its Detail to
 * the project-definition step.
 */
using EzPasswordValidator.Checks;
using EzPasswordValidator.Validators;
using ProjectHours;
using ProjectHoursApp2.Models;
using ProjectHoursApp.Model;
using ProjectHoursApp.Utilities;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ProjectHoursApp2.Views;

namespace ProjectHoursApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TryOutNextPage : ContentPage
    {
        /// <summary>
        /// Shared with the neighbouring steps of the flow; this page only fills in its Password.
        /// </summary>
        TryOutInfo TryOutInfo;
        
        public TryOutNextPage(TryOutInfo tryOutInfo)
        {
            InitializeComponent();

            TryOutInfo = tryOutInfo;
            //hide headerimage for small devices
            if (Utilities.Utilities.IsASmallDevice())
            {
                HeaderImage.IsVisible = false;
            }
            // On iOS, larger devices get extra bottom margin under the Next button; small devices
            // keep their default margin.
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (!Utilities.Utilities.IsASmallDevice())
                {
                    this.ButtonNext.Margin = new Thickness(6, 6, 6, 30);
                }
            }
        }

        private void NextButton_Clicked(object sender, EventArgs e)
        {
            // Cleared first so messages from an earlier tap don't pile up, since the failure
            // branch appends with +=.
            ValidationErrors.Text = "";
            bool validated = true;
            PasswordValidator passwordValidator = new PasswordValidator(CheckTypes.Length | CheckTypes.Numbers | CheckTypes.Symbols | CheckTypes.CaseUpperLower);
            // Length must fall between 6 and 60 characters; for example, "Ab1!" has a digit, a
            // symbol and both cases, so it fails only the length check.
            passwordValidator.SetLengthBounds(6, 60);

            if (string.IsNullOrEmpty(Password.Text))
            {
                ValidationErrors.Text = ProjectHours.L10n.Localize("PasswordRequired") + Environment.NewLine;
                validated = false;
            }
            else if (!passwordValidator.Validate(Password.Text))
            {
                foreach (var check in passwordValidator.FailedChecks)
                {
                    // Failed checks are matched by their enum name; any other check type adds no
                    // message but still blocks navigation.
                    switch (check.ToString())
                    {
                        case "Length":
                            ValidationErrors.Text += ProjectHours.L10n.Localize("PasswordValidationLength") + Environment.NewLine;
                            break;
                        case "Numbers":
                            ValidationErrors.Text += ProjectHours.L10n.Localize("PasswordValidationIncludeNumber") + Environment.NewLine;
                            break;
                        case "CaseUpperLower":
                            ValidationErrors.Text += ProjectHours.L10n.Localize("PasswordValidationUpperLowerCase") + Environment.NewLine;
                            break;
                        case "Symbols":
                            ValidationErrors.Text += ProjectHours.L10n.Localize("PasswordValidationNonAlphaNumericChar") + Environment.NewLine;
                            break;
                        default:
                            break;
                    }
                }
                validated = false;
            }
            if (validated)
            {
                TryOutInfo.Password = this.Password.Text;
                // Assumes the application's main page is a MainPage; the cast throws otherwise.
                MainPage root = (MainPage)Application.Current.MainPage;
                root.Detail = new NavigationPage(new TryOutDefineProjects(TryOutInfo));
                root.ResetMenu(MenuItemType.TryOutNext);
            }
        }

        private void ShowPassword_Toggled(object sender, ToggledEventArgs e)
        {
            // The switch shows plain text when on and masked text when off.
            this.Password.IsPassword = !(this.ShowPassword.IsToggled);
        }
    }
}
