/*
 * Logged-out home page built in code: a welcome label, a Login button and a Try out button. The
 * Try out button is shown only when App.EnableNewOrganisationSignup is set. Each button opens its
 * page through Open, which requires the application's root to be the app's MainPage. Open wraps
 * the chosen page in a NavigationPage, sets it as the detail and resets the menu so the matching
 * entry is marked.
 */
using ProjectHours;
using ProjectHoursApp.UIComponents;
using ProjectHoursApp.Views;
using ProjectHoursApp2.Models;
using Xamarin.Forms;

namespace ProjectHoursApp2.Views
{
    /// <summary>
    /// The home page while logged out: log in, or, while sign-up is open, try the app out.
    /// </summary>
    public class LandingPage : ContentPage
    {
        public LandingPage()
        {
            NavigationPage.SetTitleView(this, new PageTitle());

            var loginButton = new Button { Text = L10n.Localize("Login") };
            loginButton.Style = (Style)Application.Current.Resources["ButtonStyle"];
            loginButton.Clicked += (sender, e) => Open(new LoginPage(Application.Current), MenuItemType.Login);

            // The flag is read once, when the page is built, so a later change neither shows nor
            // hides the button.
            var tryOutButton = new Button { Text = L10n.Localize("TryOut"), IsVisible = App.EnableNewOrganisationSignup };
            tryOutButton.Style = (Style)Application.Current.Resources["ButtonStyleHighlighted"];
            tryOutButton.Clicked += (sender, e) => Open(new TryOutPage(), MenuItemType.TryOut);

            Content = new StackLayout
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(10, 40, 10, 10),
                Children =
                {
                    new Label { Text = L10n.Localize("Welcome"), TextColor = Color.Black, FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)), HorizontalTextAlignment = TextAlignment.Center },
                    loginButton,
                    tryOutButton
                }
            };
        }

        private void Open(Page page, MenuItemType menuItemType)
        {
            // The cast throws InvalidCastException if the root page is anything other than
            // MainPage.
            var mainPage = (MainPage)Application.Current.MainPage;
            mainPage.Detail = new NavigationPage(page);
            mainPage.ResetMenu(menuItemType);
        }
    }
}
