// Stand-in for the phone platform (the host), which doesn't run here: the start of the app, doing
// what the phone does at launch and no more. It installs the platform stand-in, points the app at
// the back end given on the command line, creates the App, prints the page it shows and its menu,
// and ends when standard input ends (each line read prints the page shown again).
//
//   dotnet run --project stubs/Phone -- http://127.0.0.1:5080
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace ProjectHours.Phone
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Platform.Install();

            var url = (args.Length > 0 ? args[0] : "http://127.0.0.1:5080").TrimEnd('/');
            App.Url = url;
            App.ApiUrl = url + "/api";
            Console.WriteLine($"[phone] back end: {App.Url} (api {App.ApiUrl})");

            App app;
            try
            {
                app = new App();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[phone] the app failed to start: " + e);
                return 1;
            }

            PrintShown(app);
            while (Console.ReadLine() != null)
            {
                PrintShown(app);
            }
            return 0;
        }

        /// <summary>Prints the page the app shows and the entries of its menu.</summary>
        public static void PrintShown(Application app)
        {
            var main = app.MainPage;
            Console.WriteLine($"[phone] main page: {Describe(main)}");

            var shown = main is FlyoutPage flyout ? flyout.Detail : main;
            if (shown is NavigationPage navigation) shown = navigation.CurrentPage;
            Console.WriteLine($"[phone] page: {Describe(shown)}");

            var modal = main?.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (modal is NavigationPage modalNavigation) modal = modalNavigation.CurrentPage;
                Console.WriteLine($"[phone] modal page on top: {Describe(modal)}");
            }

            if (main is FlyoutPage withMenu)
            {
                var menu = FindListView(withMenu.Flyout);
                var items = menu?.ItemsSource?.Cast<object>().ToList();
                if (items == null)
                {
                    Console.WriteLine("[phone] menu: (none found)");
                }
                else
                {
                    Console.WriteLine($"[phone] menu ({items.Count}):");
                    foreach (var item in items)
                        Console.WriteLine("  - " + (item is MasterPageItem entry ? entry.Title : item?.ToString()));
                }
            }
        }

        private static string Describe(Page page) =>
            page == null ? "(none)" : $"{page.GetType().FullName} \"{page.Title}\"";

        private static ListView FindListView(Element element)
        {
            if (element == null) return null;
            if (element is ListView list) return list;
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                var found = FindListView(child);
                if (found != null) return found;
            }
            return null;
        }
    }
}
