/*
 * Collects a trial user's name, company and email and moves on to the next trial step. The
 * constructor adjusts layout by device size and platform. The Next handler checks all three fields
 * and shows localized errors. Only when every check passes does it pass a TryOutInfo to
 * TryOutNextPage in the main page's detail area.
 */
using ProjectHours;
using ProjectHoursApp.Model;
using ProjectHoursApp.Utilities;
using ProjectHoursApp2.Models;
using ProjectHoursApp2.Views;
using System;
using System.Net.Mail;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ProjectHoursApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TryOutPage : ContentPage
    {
        public TryOutPage()
        {
            InitializeComponent();
            // Small devices hide the header image; larger iOS devices instead give the Next button
            // a 30-unit bottom margin.
            if (Utilities.Utilities.IsASmallDevice())
                HeaderImage.IsVisible = false;
            if (Device.RuntimePlatform == Device.iOS && !Utilities.Utilities.IsASmallDevice())
                ButtonNext.Margin = new Thickness(6, 6, 6, 30);
        }

        private void NextButton_Clicked(object sender, EventArgs e)
        {
            var valid = true;
            // Cleared first so messages from an earlier tap don't pile up; each failed check then
            // appends its own message.
            ValidationErrors.Text = "";
            if (string.IsNullOrEmpty(Name.Text))
            {
                ValidationErrors.Text = L10n.Localize("NameRequired") + Environment.NewLine;
                valid = false;
            }

            if (string.IsNullOrEmpty(Company.Text))
            {
                ValidationErrors.Text += L10n.Localize("CompanyRequired") + Environment.NewLine;
                valid = false;
            }

            if (string.IsNullOrEmpty(Email.Text))
            {
                ValidationErrors.Text += L10n.Localize("EmailRequired");
                valid = false;
            }
            else if (!IsValidEmail(Email.Text))
            {
                ValidationErrors.Text += L10n.Localize("EmailInvalid");
                valid = false;
            }

            if (valid)
            {
                var tryOutInfo = new TryOutInfo {Name = Name.Text, Email = Email.Text, Company = Company.Text};
                // The cast requires the root page to be a MainPage; replacing Detail leaves this
                // page off the new navigation stack.
                var mainPage = (MainPage)Application.Current.MainPage;
                mainPage.Detail = new NavigationPage(new TryOutNextPage(tryOutInfo));
                mainPage.ResetMenu(MenuItemType.TryOutNext);
            }
        }

        private bool IsValidEmail(string emailaddress)
        {
            try
            {
                // The MailAddress constructor rejects a malformed address with FormatException;
                // null and empty input are already excluded by the caller.
                var mailAddress = new MailAddress(emailaddress);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
