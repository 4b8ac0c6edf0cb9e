/*
 * Shows the reports screen, sends users who are not logged in back to the main page, and opens web
 * report pages in the device browser, signing in there with the current access token placed in the
 * link.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ProjectHoursApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportsPage : ContentPage
    {
        public ReportsPage()
        {
            InitializeComponent();

            var loginManager = new ProjectHours.LoginManager();
            if (!loginManager.IsLoggedIn())
            {
                // Swapping the application's root page leaves this page out of view, but the
                // constructor still runs to its end.
                Application.Current.MainPage = new ProjectHoursApp2.Views.MainPage();
            }

            ReportInfoIOS.IsVisible = false;
        }

        private async void DownloadExcel_Clicked(object sender, EventArgs e)
        {
            await OpenWebsiteAsync("Report/DownloadReport");
        }

        private async void DisplayOverviews_Clicked(object sender, EventArgs e)
        {
            await OpenWebsiteAsync("Report");
        }

        private async Task OpenWebsiteAsync(string page)
        {
            // Keeps the first two characters of the locale, so "nl-NL" becomes "nl"; a locale
            // shorter than two characters makes Substring throw.
            var language = ProjectHours.L10n.Locale().Substring(0, 2);
            var loginManager = new ProjectHours.LoginManager();
            var tokenInfo = loginManager.GetAccessToken(true);
            string token = tokenInfo.AccessToken;
            // The token is URL-encoded so characters such as '+' or '/' survive in the query
            // string.
            var uri = $"{ProjectHours.App.Url}/{language}/Account/LoginToken?destUrl={page}&access_token={System.Net.WebUtility.UrlEncode(token)}";
            await Launcher.OpenAsync(new Uri(uri));
        }
    }
}
