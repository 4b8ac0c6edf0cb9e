/*
 * Offers two Pickers for a duration: hours as the strings "0" to "40" and minutes as "0" to "55"
 * in steps of 5, each starting on its first item. Values go in as nullable ints and come out as
 * the selected item's text, or null when nothing is selected.
 */
using System;
using Xamarin.Forms;

namespace ProjectHours.UIComponents
{
    public class TimeSelectorHoursMinutes : ContentView
    {
		Picker hoursPicker;
		Picker minutesPicker;

		public TimeSelectorHoursMinutes()
		{

			InitiateHoursPicker();
			InitiateMinutesPicker();

			Content = new StackLayout
			{
				Children =
				{
			
						new Label { HorizontalTextAlignment = TextAlignment.Start, Text = L10n.Localize("EnterHours"), TextColor = Color.Black },
						hoursPicker,
						new Label { HorizontalTextAlignment = TextAlignment.Start, Text = L10n.Localize("EnterMinutes"), TextColor = Color.Black },
						minutesPicker
					
				}
			};
		}

		/// <summary>
		/// A value missing from the list is appended to the end and selected, and it stays in the
		/// list afterwards; for example, minutes 7 becomes the 13th item, at index 12. A null
		/// argument leaves that picker's selection unchanged.
		/// </summary>
		public void SelectValues(int? hours, int? minutes)
		{
			if (hours.HasValue)
			{
				// The unpadded text, such as "8", matches the generated items; a padded string
				// like "08" would not.
				var hourString = hours.ToString();
				if(! hoursPicker.Items.Contains(hourString))
				{
					hoursPicker.Items.Add(hourString);
				}
				hoursPicker.SelectedIndex = hoursPicker.Items.IndexOf(hourString);
			}

			if (minutes.HasValue)
			{
				var minuteString = minutes.ToString();
				if (!minutesPicker.Items.Contains(minuteString))
				{
					minutesPicker.Items.Add(minuteString);
				}
				minutesPicker.SelectedIndex = minutesPicker.Items.IndexOf(minuteString);
			}
		}

		public string GetSelectedHours()
		{
			// SelectedIndex is -1 when no item is selected, which yields null here.
			if (hoursPicker.SelectedIndex >= 0) return hoursPicker.Items[hoursPicker.SelectedIndex];
			return null;
		}

		public string GetSelectedMinutes()
		{
			if (minutesPicker.SelectedIndex >= 0) return minutesPicker.Items[minutesPicker.SelectedIndex];
			return null;
		}

		private void InitiateHoursPicker()
		{
			hoursPicker = new Picker()
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
			};

			// Adds 41 items, so until SelectValues appends anything, each index equals the hour it
			// shows.
			for (int i = 0; i <= 40; i++)
			{
				hoursPicker.Items.Add(i.ToString());
			}
			hoursPicker.SelectedIndex = 0;
		}

		private void InitiateMinutesPicker()
		{
			minutesPicker = new Picker()
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
			};

			// Adds 12 items (0, 5, …, 55), so index i stands for i × 5 minutes until SelectValues
			// appends an extra value.
			for (int i = 0; i <= 55; i += 5)
			{
				minutesPicker.Items.Add(i.ToString());
			}
			minutesPicker.SelectedIndex = 0;
		}
	}
}
