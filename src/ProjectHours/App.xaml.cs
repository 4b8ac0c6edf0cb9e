/*
 * Holds app-wide static state: settings, a shared memory cache and the account store handed in
 * through Init. The constructor turns off new-organisation signup on iOS, records a first-run
 * start date, runs the login manager's startup routine and then shows the main page. If any of
 * those steps throws, the error is reported to crash tracking and the current thread is aborted.
 * The Organisation property reads through the cache and falls back to the organisation service. On
 * iOS, resuming the app shows a rating prompt.
 */
using System;
using System.Threading;
using ProjectHours.Security;
using ProjectHours.Services;
using ProjectHoursApp.Model;
using ProjectHoursApp2.Views;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ProjectHoursApp.Utilities;

namespace ProjectHours
{
    public partial class App: Application
    {
        public static readonly GlobalTimerState TimerState= new GlobalTimerState();
        public static readonly string Version = "4.5.29";
        public static string Url = "https://app-backend.example";
        public static string ApiUrl = Url + "/api";
        public static string cS = "<app-center-secret>";
        public static bool UseBasicAuthentication = false;
        public static bool EnableNewOrganisationSignup = true;
        public static int RefreshTokenLifeTime = 7200;
        
        /// <summary>
        /// One cache instance for the whole process, so values cached here are visible to every
        /// reader of App.MemoryCache.
        /// </summary>
        public static MemoryCache MemoryCache = new MemoryCache(new MemoryCacheOptions());

        /// <summary>
        /// Stays null until Init is called.
        /// </summary>
        public static IAccountStore AccountStore { get; private set; }

        public App()
        {
      
            if (Device.RuntimePlatform == Device.iOS)
            {
                EnableNewOrganisationSignup = false;
            }

            try
            {
                InitializeComponent();
               
           
                // The key is added only when it is absent, so the date from the first launch is
                // kept and not overwritten on later launches.
                if (!Application.Current.Properties.ContainsKey("StartDate"))
                {
                    Application.Current.Properties.Add("StartDate", DateTime.Today);
                }
                
                var loginManager = new LoginManager();
                loginManager.AppInit();
            
                MainPage = new MainPage();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                // Startup does not continue after a failure: the error is tracked first, then the
                // thread is aborted, and MainPage is left unset.
                Thread.CurrentThread.Abort();
            }
        }

        public static void Init(IAccountStore accountStore)
        {
            AccountStore = accountStore;
           
        }

        public static Organisation Organisation
        {
            get
            {
                if (MemoryCache.TryGetValue("Organisation", out Organisation cachedOrganisation))
                {
                    return cachedOrganisation;
                }
                else
                {
                    // On a cache miss the service is called synchronously. A null result is not
                    // cached, so the next read calls the service again.
                    var organisation = new OrganisationService().GetOrganisation();
                    if (organisation != null)
                    {
                        // The entry expires 60 seconds after it is set, so reads within that
                        // window skip the service call.
                        MemoryCache.Set("Organisation", organisation, TimeSpan.FromSeconds(60));
                        return organisation;
                    }
                    else
                    {
                        return null;
                    }
                   
                }
           
            }
        }
        protected override void OnStart()
        {
           

        }
        
        protected override void OnResume()
        {
          
            base.OnResume();
            if (Device.RuntimePlatform == Device.iOS)
            {
                // The prompt comes from a platform service resolved at runtime, and only iOS
                // requests it here.
                DependencyService.Get<IRatingService>().ShowRatingPrompt();
            }
        }
    }
}
