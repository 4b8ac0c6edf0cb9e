// Stand-in for the phone platform (the host), which doesn't run here: the platform services that
// Xamarin.Forms asks the phone for (Device.PlatformServices), the screen it reports (Device.Info)
// and its animation ticker. Android is the platform it plays.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ProjectHours.Phone
{
    /// <summary>The phone's answers to Xamarin.Forms (all members of IPlatformServices).</summary>
    public sealed class PhonePlatformServices : IPlatformServices
    {
        private static readonly HttpClient http = new HttpClient();
        private readonly List<Timer> timers = new List<Timer>();

        // Everything runs on the caller's thread: there is no separate UI thread to hop to.
        public bool IsInvokeRequired => false;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Platform.RunHandler(action);

        public Ticker CreateTicker() => new PhoneTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                var bytes = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                return string.Concat(bytes.Select(b => b.ToString("x2")));
            }
        }

        // Android's sizes (sp) for the named font sizes.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Default: return 14;
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 18;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: throw new ArgumentOutOfRangeException(nameof(size));
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            http.GetStreamAsync(uri);

        public IIsolatedStorageFile GetUserStoreForApplication() => PhoneAppStorage.Instance;

        public void OpenUriAction(Uri uri) => Platform.OpenUri(uri);

        // Calls the callback every interval until it returns false, on a timer thread
        // (the phone calls it on its main thread; here there is none).
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ =>
            {
                bool again = false;
                Platform.RunHandler(() => again = callback());
                lock (timers)
                {
                    if (again) timer.Change(interval, Timeout.InfiniteTimeSpan);
                    else { timers.Remove(timer); timer.Dispose(); }
                }
            });
            lock (timers) timers.Add(timer); // keeps the timer alive
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => Console.WriteLine("[phone] the app asked to quit");

        // No native control measures anything here.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(0, 0));
    }

    /// <summary>Animations are off on this phone ("remove animations"), so they end at once.</summary>
    public sealed class PhoneTicker : Ticker
    {
        public override bool SystemEnabled => false;
        protected override void EnableTimer() { }
        protected override void DisableTimer() { }
    }

    /// <summary>A phone screen: 1080 x 2340 pixels at 2.75 pixels a unit, upright.</summary>
    public sealed class PhoneDeviceInfo : DeviceInfo
    {
        public PhoneDeviceInfo() { CurrentOrientation = DeviceOrientation.Portrait; }
        public override Size PixelScreenSize => new Size(1080, 2340);
        public override Size ScaledScreenSize => new Size(1080 / 2.75, 2340 / 2.75);
        public override double ScalingFactor => 2.75;
    }

    /// <summary>The app's own storage (used by Xamarin.Forms for its image cache): a folder under the temp folder.</summary>
    public sealed class PhoneAppStorage : IIsolatedStorageFile
    {
        public static readonly PhoneAppStorage Instance = new PhoneAppStorage();

        private readonly string root = Path.Combine(Path.GetTempPath(), "ProjectHours.Phone", Environment.ProcessId.ToString());

        private string Full(string path) => Path.Combine(root, path.TrimStart('/', '\\'));

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) =>
            Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path)), TimeSpan.Zero));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
            OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            var full = Full(path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            return Task.FromResult<Stream>(new FileStream(full, mode, access, share));
        }
    }
}
