using System.Resources;
using Xamarin.Forms;

namespace ProjectHours
{
    /// <summary>
    /// The app's texts, read from Resources/AppResources.resx, and the device locale.
    /// </summary>
    public static class L10n
    {
        // The SDK names the embedded resource after the root namespace and the folder path of
        // the .resx file.
        private const string ResourceName = "ProjectHoursApp.ProjectHours.Resources.AppResources";

        private static readonly ResourceManager resourceManager = new ResourceManager(ResourceName, typeof(L10n).Assembly);

        /// <summary>
        /// Returns the text of key, or key itself when the resource file has no text for it.
        /// </summary>
        public static string Localize(string key)
        {
            return resourceManager.GetString(key) ?? key;
        }

        public static string Locale()
        {
            return DependencyService.Get<ILocale>().GetCurrent();
        }
    }
}
