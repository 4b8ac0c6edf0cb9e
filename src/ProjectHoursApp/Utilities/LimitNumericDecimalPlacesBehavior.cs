/*
 * Attaches to an Entry and, as the user types, trims the text whenever the number it parses to has
 * more decimal places than allowed.
 */
using System;
using Xamarin.Forms;

namespace ProjectHoursApp.Utilities
{
    public class LimitNumericDecimalPlacesBehavior : Behavior<Entry>
    {
        /// <summary>
        /// The number of digits allowed after the decimal point; zero allows only whole numbers.
        /// </summary>
        public int MaxNumberOfDecimalPlaces { get; set; }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnEntryTextChanged;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.TextChanged -= OnEntryTextChanged;
        }

        void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            decimal decimalTest;
            // Text that does not parse, such as an empty string or a lone minus sign, is left
            // unchanged.
            if (decimal.TryParse(entry.Text, out decimalTest))
            {
                if (Math.Round(decimalTest, MaxNumberOfDecimalPlaces) != decimalTest)
                {
                    // Only the last character is removed, e.g. with a limit of 2, typing "1.234"
                    // becomes "1.23"; setting Text raises TextChanged again, which re-checks the
                    // shortened text.
                    entry.Text = entry.Text.Remove(entry.Text.Length - 1);
                }
            }
        }
    }
}
