/*
 * Collects the project name and two optional activity names for a try-out sign-up, then submits
 * the whole TryOutInfo, which arrives from the caller with email and password already set. On
 * success it logs in with those credentials and shows the completion page in the main page's
 * detail; on failure it shows the service's message.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ProjectHours;
using ProjectHoursApp.UIComponents;
using ProjectHoursApp2.Views;
using ProjectHoursApp2.Models;
using ProjectHoursApp.Model;
using ProjectHoursApp.Utilities;
using Xamarin.Essentials;

namespace ProjectHoursApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TryOutDefineProjects : ContentPage
    {
        /// <summary>
        /// Received in the constructor and filled in further before being sent to the sign-up
        /// service.
        /// </summary>
        TryOutInfo TryOutInfo;

        public TryOutDefineProjects(TryOutInfo tryOutInfo)
        {
            InitializeComponent();
            TryOutInfo = tryOutInfo;

            // Small devices hide the header image to save space.
            if (Utilities.Utilities.IsASmallDevice())
            {
                HeaderImage.IsVisible = false;
            }

            // Larger iOS devices get a 30-unit bottom margin on the Next button.
            if (Device.RuntimePlatform == Device.iOS && !Utilities.Utilities.IsASmallDevice())
            {
                ButtonNext.Margin = new Thickness(6, 6, 6, 30);
            }
        }

        private void NextButton_Clicked(object sender, EventArgs e)
        {
            // Cleared on each click so earlier messages don't linger.
            ValidationErrors.Text = "";
            bool formIsValid = true;

            // Only the project name is required; the activities may stay empty.
            if (string.IsNullOrEmpty(Project1.Text)) { ValidationErrors.Text += L10n.Localize("TryOutProjectValidation") + Environment.NewLine; formIsValid = false; }

            if (formIsValid)
            {
                TryOutInfo.Project = Project1.Text;
                TryOutInfo.Activity1 = Project1Activity1.Text;
                TryOutInfo.Activity2 = Project1Activity2.Text;
                if (Device.RuntimePlatform == Device.iOS) TryOutInfo.Source = "Apple"; else TryOutInfo.Source = "Google";
                // Keeps the first two characters of the locale, e.g. "en-US" becomes "en".
                TryOutInfo.Language = L10n.Locale().Substring(0, 2);

                ProjectHours.Services.TryOutSignUpService tryOutSignUpService = new ProjectHours.Services.TryOutSignUpService();
                ProjectHoursApp.Services.ServiceReturnMessage result = tryOutSignUpService.SignUp(TryOutInfo);
                if (result.Success)
                {
                    LoginManager loginManager = new LoginManager();
                    // Logs in with the email and password carried in TryOutInfo.
                    loginManager.Login(TryOutInfo.Email, TryOutInfo.Password);

                    MainPage mainPage = (MainPage)Application.Current.MainPage;
                    mainPage.Detail = new NavigationPage(new TryOutSignUpCompleted());
                    mainPage.ResetMenu(MenuItemType.TryOutNext);
                }
                else
                {
                    // Replaces the error text with the service's message.
                    ValidationErrors.Text = result.Message;
                }
            }
        }
    }
}
