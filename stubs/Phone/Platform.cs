// Stand-in for the phone platform (the host), which doesn't run here. Install() does what the phone
// does before it creates the app: it gives Xamarin.Forms its platform services, registers the
// phone's services, sets the phone idiom and takes over what the renderers would do for the app:
// every page shown is marked as shown (IsPlatformEnabled), and every alert is recorded and
// answered the way the stand-in's user (a test, or the default: the accept button) chose.
// Exceptions thrown in page handlers are printed and recorded instead of ending the process.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ProjectHours.Phone
{
    /// <summary>An alert the app showed, and the answer it got.</summary>
    public sealed record Alert(string Title, string Message, string Accept, string Cancel, bool Answer);

    public static class Platform
    {
        private static readonly object gate = new object();
        private static readonly object subscriber = new object();
        private static readonly List<Alert> alerts = new List<Alert>();
        private static readonly List<Exception> exceptions = new List<Exception>();
        private static readonly List<Uri> openedUris = new List<Uri>();
        private static readonly HashSet<Application> attached = new HashSet<Application>();
        private static bool installed;

        /// <summary>The store behind Application.Properties (kept for the process).</summary>
        public static PhonePropertiesStore Properties { get; } = new PhonePropertiesStore();

        /// <summary>Runs posted callbacks inline and records what they throw (see UseHandlerContext).</summary>
        public static HandlerContext Context { get; } = new HandlerContext();

        /// <summary>
        /// How the user answers alerts: true = the accept button (the default), false = the cancel
        /// button. An alert with only one button (DisplayAlert(title, message, cancel)) always gets false.
        /// </summary>
        public static bool AcceptAlerts { get; set; } = true;

        /// <summary>The alerts shown so far (a copy), oldest first.</summary>
        public static IReadOnlyList<Alert> Alerts
        {
            get { lock (gate) return alerts.ToList(); }
        }

        /// <summary>The exceptions that page handlers threw so far (a copy), oldest first.</summary>
        public static IReadOnlyList<Exception> HandlerExceptions
        {
            get { lock (gate) return exceptions.ToList(); }
        }

        /// <summary>The addresses given to Device.OpenUri (a copy).</summary>
        public static IReadOnlyList<Uri> OpenedUris
        {
            get { lock (gate) return openedUris.ToList(); }
        }

        /// <summary>Raised for each alert, after it has been recorded and answered.</summary>
        public static event Action<Alert> AlertShown;

        /// <summary>Puts the phone in place. Call once before creating the App; calling again does nothing.</summary>
        public static void Install()
        {
            lock (gate)
            {
                if (installed) return;
                installed = true;
            }

            Device.PlatformServices = new PhonePlatformServices();
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);

            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new PhoneSystemResources());
            DependencyService.RegisterSingleton<IDeserializer>(Properties);
            DependencyService.RegisterSingleton<ILocale>(new PhoneLocale());

            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, OnAlert);

            UseHandlerContext();
        }

        /// <summary>
        /// Makes the calling thread post async continuations (and the exceptions of async void
        /// handlers) to Context, which runs them inline and records what they throw. Install()
        /// does it for its own thread; a test framework that sets its own context needs it again
        /// at the start of each test.
        /// </summary>
        public static void UseHandlerContext() => SynchronizationContext.SetSynchronizationContext(Context);

        /// <summary>
        /// Starts afresh as a new launch of the app does: forgets the alerts, exceptions and opened
        /// addresses recorded so far, accepts alerts again, and drops the message subscriptions of
        /// the pages of earlier runs (Xamarin.Forms offers that only internally).
        /// </summary>
        public static void Reset()
        {
            lock (gate)
            {
                alerts.Clear();
                exceptions.Clear();
                openedUris.Clear();
            }
            AcceptAlerts = true;
            typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance)
                .Invoke(MessagingCenter.Instance, null);
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, OnAlert);
        }

        /// <summary>Runs an action as the phone's main loop would: what it throws is printed and recorded.</summary>
        public static void RunHandler(Action action)
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(Context);
            try
            {
                action();
            }
            catch (Exception e)
            {
                Report(e);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        /// <summary>Prints an exception from a handler to standard error and records it.</summary>
        public static void Report(Exception e)
        {
            lock (gate) exceptions.Add(e);
            Console.Error.WriteLine("[phone] exception in a page handler: " + e);
        }

        internal static void OpenUri(Uri uri)
        {
            lock (gate) openedUris.Add(uri);
            Console.WriteLine("[phone] open " + uri);
        }

        // Called by the system resources provider, which every new Application asks for while it is
        // being built (after it has become Application.Current).
        internal static void OnApplicationCreating()
        {
            var app = Application.Current;
            if (app != null) Attach(app);
        }

        /// <summary>
        /// Watches an application so that every page it shows is marked as shown. New applications
        /// are attached on their own; calling it again does nothing.
        /// </summary>
        public static void Attach(Application app)
        {
            lock (gate)
            {
                if (!attached.Add(app)) return;
            }
            app.DescendantAdded += (sender, e) => Show(e.Element);
            app.ModalPushing += (sender, e) => Show(e.Modal);
            app.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage)) Show(((Application)sender).MainPage);
            };
            Show(app.MainPage);
        }

        /// <summary>
        /// Marks a page, and the pages it holds (navigation stack, master and detail, tabs), as shown
        /// by the platform, which is what lets its DisplayAlert reach the alert handler.
        /// </summary>
        public static void Show(Element element)
        {
            if (!(element is Page page)) return;
            if (!page.IsPlatformEnabled) page.IsPlatformEnabled = true;
            foreach (var child in ((IElementController)page).LogicalChildren.ToList())
                Show(child);
        }

        private static void OnAlert(Page sender, AlertArguments args)
        {
            bool answer = args.Accept != null && AcceptAlerts;
            var alert = new Alert(args.Title, args.Message, args.Accept, args.Cancel, answer);
            lock (gate) alerts.Add(alert);
            Console.WriteLine($"[phone] alert \"{args.Title}\": {args.Message} -> {(answer ? args.Accept : args.Cancel)}");
            AlertShown?.Invoke(alert);
            args.SetResult(answer);
        }
    }

    /// <summary>
    /// The phone's main-thread context, reduced: what is posted runs at once on the poster's thread,
    /// with this context current, and an exception it throws (an async void handler's, posted here
    /// by the compiler-built code) is printed and recorded instead of ending the process.
    /// </summary>
    public sealed class HandlerContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => Platform.RunHandler(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Platform.RunHandler(() => d(state));

        public override SynchronizationContext CreateCopy() => this;
    }
}
