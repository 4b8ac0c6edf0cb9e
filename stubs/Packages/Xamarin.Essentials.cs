// Stand-in for the phone services of Xamarin.Essentials, which throw off a phone: SecureStorage
// kept in memory for the process (each call completes at once), Launcher recording and printing
// the address the phone's browser would open, and the screen size of a phone.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        private static readonly ConcurrentDictionary<string, string> items = new ConcurrentDictionary<string, string>();

        public static Task<string> GetAsync(string key)
        {
            items.TryGetValue(key, out var value);
            return Task.FromResult(value);
        }

        public static Task SetAsync(string key, string value)
        {
            items[key] = value;
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            return items.TryRemove(key, out _);
        }
    }

    public static class Launcher
    {
        public static List<Uri> Opened { get; } = new List<Uri>();

        public static Task OpenAsync(Uri uri)
        {
            Opened.Add(uri);
            Console.WriteLine("Open in browser: " + uri);
            return Task.CompletedTask;
        }
    }

    public struct DisplayInfo
    {
        public DisplayInfo(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; }

        public double Height { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo { get; set; } = new DisplayInfo(1080, 1920);
    }
}
