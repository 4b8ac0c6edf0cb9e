/*
 * A page that asks for a two-factor code after a password login. Its Login button rejects an empty
 * entry. Otherwise it checks the code through LoginManager.ValidateTwoFactorCode and, on success,
 * replaces the app's main page with MainPage.
 */
using ProjectHours;
using ProjectHoursApp.Utilities;
using ProjectHoursApp2.Views;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ProjectHours
{
    public class TwoFactorLoginPage : ContentPage
    {
        Entry code;
        public TwoFactorLoginPage()
        {
            var login = new Button() { Text = L10n.Localize("Login") };
            login.Style = (Style)Application.Current.Resources["ButtonStyle"];
            NavigationPage.SetTitleView(this, new ProjectHoursApp.UIComponents.PageTitle());
            // The handler reads code, which is assigned further down. This works because the
            // handler only runs on a click, after the constructor has finished.
            login.Clicked += (object sender, System.EventArgs e) => {

                if (String.IsNullOrEmpty(code.Text))
                {
                    DisplayAlert(L10n.Localize("ValidationError"), L10n.Localize("LoginDataRequired"), L10n.Localize("Retry"));
                }
                else
                {
                    LoginManager loginManager = new LoginManager();
                    // Waits synchronously on the check, so the handler does not return until the
                    // service answers.
                    bool loggedIn = loginManager.ValidateTwoFactorCode(code.Text).Result;
                   
                    if (loggedIn)
                    {
                        App.Current.MainPage = new MainPage();
                    }
                    else
                    {
                        DisplayAlert(L10n.Localize("LoginError"), L10n.Localize("LoginFailed"), L10n.Localize("Retry"));
                    }

                }
            };
            code = new Entry { Text = "", TextColor = Color.Black };


            var stackLayout = new StackLayout
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(10, 40, 10, 10),
                Children = {
                                new Label() { Text = L10n.Localize("EnterTwoFactorCode"), TextColor = Color.Black },
                                code,
                                login,
                                new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand }
                            }
            };
            Content = stackLayout;
        }
    }
}
