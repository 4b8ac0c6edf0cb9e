/*
 * Offers two static helpers: a test of the main display's pixel size against fixed limits, and a
 * string extension that drops all whitespace.
 */
using System;
using System.Linq;
using Xamarin.Essentials;

namespace ProjectHoursApp.Utilities {
    public static class Utilities {


        const int smallWightResolution = 768;
        const int smallHeightResolution = 1280;
        /// <summary>
        /// A device is small only when both limits hold; a 720x1600 screen is not small because its
        /// height exceeds 1280.
        /// </summary>
        public static bool IsASmallDevice()
        {
            var displayInfo = DeviceDisplay.MainDisplayInfo;

            var width = displayInfo.Width;
            var height = displayInfo.Height;

            bool isSmallMachineBecauseOfWidth = width <= smallWightResolution;
            bool isSmallMachineBecauseOfHeight = height <= smallHeightResolution;
            var isSmallMachine = isSmallMachineBecauseOfWidth && isSmallMachineBecauseOfHeight;

            return isSmallMachine;
        }


        public static string RemoveWhitespace(this string input)
        {
           

            // Char.IsWhiteSpace also matches tabs and newlines, so "a\tb c" becomes "abc".
            return new string(input.ToCharArray()
                .Where(c => !Char.IsWhiteSpace(c))
                .ToArray());
        }




    }
}
