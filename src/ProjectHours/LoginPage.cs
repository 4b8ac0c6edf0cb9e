/*
 * Builds the sign-in screen and turns a successful login into a swap of the application's main
 * page. The constructor first clears any existing session, then creates the buttons, attaches
 * their handlers and lays the controls out in a white stack, wrapped in a scroll view on every
 * platform except iOS. Both the login and demo buttons go through LoginManager.Login, and on
 * success replace app.MainPage. The forgot-password and website buttons only open external pages
 * through Launcher.
 */
using System;
using ProjectHours;
using ProjectHours.Models;
using ProjectHoursApp.UIComponents;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ProjectHours
{
	public class LoginPage : ContentPage
	{
		/// <summary>
		/// Read by the login handler when it runs, not when it is attached; assigned further down
		/// the constructor, before the page can be shown.
		/// </summary>
		Entry username;
		Entry password;
		public LoginPage(Xamarin.Forms.Application app)
		{
            // Runs on every construction, so returning to this page always starts from a
            // logged-off state.
            new LoginManager().Logoff();
            Xamarin.Forms.Button loginButton = new Xamarin.Forms.Button { Text = L10n.Localize("Login") };
            loginButton.Style = (Style)Xamarin.Forms.Application.Current.Resources["ButtonStyle"];
            Xamarin.Forms.Button forgotPassword;
            forgotPassword = new Xamarin.Forms.Button
			{
                Text = L10n.Localize("ForgotPassword"),
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                BorderWidth = 0,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Xamarin.Forms.Button)),
                TextColor = Xamarin.Forms.Color.DarkGray
			};
            Xamarin.Forms.Button tryDemoLoginButton = new Xamarin.Forms.Button { Text = L10n.Localize("DemoLogin"), Scale = 0.8 };
            tryDemoLoginButton.Style = (Style)Xamarin.Forms.Application.Current.Resources["ButtonStyle"];
            Xamarin.Forms.Button visitWebsiteButton = new Xamarin.Forms.Button { Text = L10n.Localize("Website"), Scale = 0.8 };
            visitWebsiteButton.Style = (Style)Xamarin.Forms.Application.Current.Resources["ButtonStyle"];
            NavigationPage.SetTitleView(this, new PageTitle());
            forgotPassword.Clicked += LinkForgotPassword_Clicked;
            // Blank fields are rejected before any login attempt, so LoginManager.Login only
            // receives two non-empty strings from this handler.
            loginButton.Clicked += async (sender, e) =>
            {
                if (string.IsNullOrEmpty(username.Text) || string.IsNullOrEmpty(password.Text))
                {
                    await DisplayAlert(L10n.Localize("ValidationError"), L10n.Localize("LoginDataRequired"), L10n.Localize("Retry"));
                    return;
                }

                var loginManager = new LoginManager();
                bool loggedIn = loginManager.Login(username.Text, password.Text);
                if (loggedIn)
                {
                    // With two-factor enabled, the main page is still replaced, but its detail
                    // area is swapped for a NavigationPage around TwoFactorLoginPage, so the
                    // second step shows inside the main shell.
                    if (loginManager.TwoFactorEnabled)
                    {
                        app.MainPage = new ProjectHoursApp2.Views.MainPage();
                        (app.MainPage as Xamarin.Forms.MasterDetailPage).Detail = new NavigationPage(new TwoFactorLoginPage());
                    }
                    else
                    {
                        app.MainPage = new ProjectHoursApp2.Views.MainPage();
                    }
                }
                else
                {
                    // After a failed login only the password is cleared, so the user can retry
                    // without retyping the email.
                    await DisplayAlert(L10n.Localize("LoginError"), L10n.Localize("LoginFailed"), L10n.Localize("Retry"));
                    if (password != null)
                        password.Text = "";
                }
            };

            // Same flow as the login button but with fixed credentials and no two-factor branch; a
            // successful result always lands on the plain main page.
            tryDemoLoginButton.Clicked += (sender, e) =>
            {
                var loginManager = new LoginManager();
                bool loggedIn = loginManager.Login("trial-user@sample.example", "DEMO_PASSWORD_PLACEHOLDER");
                if (loggedIn)
                {
                    app.MainPage = new ProjectHoursApp2.Views.MainPage();
                }
                else
                {
                    DisplayAlert(L10n.Localize("LoginError"), L10n.Localize("LoginFailed"), L10n.Localize("Retry"));
                }
            };

            visitWebsiteButton.Clicked += (sender, e) =>
            {
                Launcher.OpenAsync(new Uri("https://www.worklog-site.example"));
            };

            // Both entries start with empty text, so the blank check in the login handler catches
            // an untouched form.
            username = new Entry { Text = "", TextColor = Color.Black };
            password = new Entry { Text = "", TextColor = Color.Black, IsPassword = true };

            // On iOS the stack becomes the page content directly, while other platforms get a
            // ScrollView so the controls stay reachable when the keyboard or a small screen hides
            // part of them.
            if (Device.RuntimePlatform == Device.iOS)
            {
                var stack = new StackLayout
                {
                    BackgroundColor = Color.White,
                    Padding = new Thickness(10, 40, 10, 10),
                    Children =
                {
                    new Label { Text=L10n.Localize("Email"), TextColor=Color.Black},
                    username,
                    new Label { Text=L10n.Localize("Password"), TextColor=Color.Black },
                    password,
                    loginButton,
                    forgotPassword,
                    tryDemoLoginButton,
                    visitWebsiteButton,
                    new BoxView { HorizontalOptions=LayoutOptions.FillAndExpand }
                }

                };
                Content = stack;
            }
            else
            {
                var scroll = new ScrollView();
                var stack = new StackLayout
                {
                    BackgroundColor = Color.White,
                    Padding = new Thickness(10, 40, 10, 10),
                    Children =
                {
                    new Label { Text=L10n.Localize("Email"), TextColor=Color.Black},
                    username,
                    new Label { Text=L10n.Localize("Password"), TextColor=Color.Black },
                    password,
                    loginButton,
                    forgotPassword,
                    tryDemoLoginButton,
                    visitWebsiteButton,
                    new BoxView { HorizontalOptions=LayoutOptions.FillAndExpand }
                }
                };
                scroll.Content = stack;
                Content = scroll;
            }
        }

        void LinkForgotPassword_Clicked(object sender, EventArgs e)
        {
            // Only the first two characters of the locale are used, e.g. "de-DE" gives "de";
            // Substring throws if the locale string is shorter than two characters.
            var language = L10n.Locale().Substring(0, 2);
            // For "de" this builds "{App.Url}/de/Account/ForgotPassword", so the reset page opens
            // in the user's language.
            var url = $"{App.Url}/{language}/Account/ForgotPassword";
            Launcher.OpenAsync(new Uri(url));
        }
    }
}
