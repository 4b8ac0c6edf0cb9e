using System;
using System.Collections.Generic;
using System.Linq;
using ProjectHours.Phone;
using ProjectHoursApp2.Views;
using Xamarin.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ProjectHours.Tests
{
    /// <summary>
    /// One run of the app as a user starts it: the phone stand-in installed, a fresh back end
    /// loaded from its seed, the phone's storage empty. Pages are driven through their controls.
    /// </summary>
    public sealed class TestApp : IDisposable
    {
        public const string AdminEmail = "admin@acme.example", AdminPassword = "Admin123!";
        public const string UserEmail = "user@acme.example", UserPassword = "User123!";
        public const string ApproverEmail = "approver@acme.example", ApproverPassword = "Approver123!";
        public const string TwoFactorEmail = "twofactor@acme.example", TwoFactorPassword = "TwoFactor123!";
        public const string BouwUserEmail = "user@bouw.example", BouwAdminEmail = "admin@bouw.example";

        public Backend.Server Server { get; }
        public App App { get; private set; }

        public TestApp(string seedPath = null)
        {
            Platform.Install();
            Platform.UseHandlerContext();
            Platform.Reset();
            Platform.Properties.Clear();
            foreach (var key in new[] { "Account", "AccessTokenInfo", "RefreshTokenInfo", "RefreshTokenCreateDateTime", "TwoFactorToken" })
            {
                Xamarin.Essentials.SecureStorage.Remove(key);
            }
            Xamarin.Essentials.Launcher.Opened.Clear();
            App.MemoryCache.Remove("Organisation");
            LoginManager.AccessTokenCreated = default;

            Server = Backend.Server.Start("http://127.0.0.1:0", seedPath);
            App.Url = Server.Address.TrimEnd('/');
            App.ApiUrl = App.Url + "/api";
        }

        /// <summary>Starts the app as the phone does.</summary>
        public App Start()
        {
            App = new App();
            return App;
        }

        /// <summary>Starts the app and logs in through the login page.</summary>
        public App StartLoggedIn(string email, string password)
        {
            Start();
            LogIn(email, password);
            return App;
        }

        /// <summary>Logs in through the login page chosen from the menu.</summary>
        public void LogIn(string email, string password)
        {
            ChooseMenu("Login");
            var login = Shown;
            var entries = FindAll<Entry>(login).ToList();
            entries[0].Text = email;
            entries[1].Text = password;
            ButtonOf(login, "Login").SendClicked();
            AssertNoHandlerExceptions();
        }

        public MainPage Main => (MainPage)App.MainPage;

        /// <summary>The page shown in the main page's detail.</summary>
        public Page Shown => Current(Main.Detail);

        /// <summary>The modal page on top, if any.</summary>
        public Page Modal => Current(App.MainPage.Navigation.ModalStack.LastOrDefault());

        public List<string> MenuTitles => MenuItems.Select(m => m.Title).ToList();

        public IEnumerable<MasterPageItem> MenuItems => MenuList.ItemsSource.Cast<MasterPageItem>();

        public ListView MenuList => Find<ListView>(Main.Master);

        /// <summary>Taps the menu entry with the text of the given key.</summary>
        public void ChooseMenu(string key)
        {
            var item = MenuItems.First(m => m.Title == L10n.Localize(key));
            Tap(MenuList, item);
        }

        public static Page Current(Page page) => page is NavigationPage navigation ? navigation.CurrentPage : page;

        public static void Tap(ListView list, object item)
        {
            ((IListViewController)list).NotifyRowTapped(list.ItemsSource.Cast<object>().ToList().IndexOf(item), null);
        }

        public static T Find<T>(Element root, Func<T, bool> predicate = null) where T : Element
        {
            return FindAll<T>(root).FirstOrDefault(e => predicate == null || predicate(e));
        }

        public static IEnumerable<T> FindAll<T>(Element root) where T : Element
        {
            if (root is T match)
            {
                yield return match;
            }
            var children = root is ViewCell cell ? new Element[] { cell.View } : ((IElementController)root).LogicalChildren.ToArray();
            foreach (var child in children)
            {
                foreach (var found in FindAll<T>(child))
                {
                    yield return found;
                }
            }
        }

        /// <summary>The button showing the text of the given key.</summary>
        public static Button ButtonOf(Element root, string key)
        {
            return Find<Button>(root, b => b.Text == L10n.Localize(key)) ?? throw new InvalidOperationException("No button " + key);
        }

        public static IReadOnlyList<Alert> Alerts => Platform.Alerts;

        public static void AssertNoHandlerExceptions()
        {
            Xunit.Assert.Empty(Platform.HandlerExceptions);
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }
}
