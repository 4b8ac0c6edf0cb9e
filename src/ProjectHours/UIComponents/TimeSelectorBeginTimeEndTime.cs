/*
 * Offers two TimePickers with localized captions for the start and end of a work period, starting
 * at 09:00 and 12:00. The getters return the picker times as TimeSpans, and nothing compares the
 * end time with the start time.
 */
using System;
using Xamarin.Forms;

namespace ProjectHours.UIComponents
{
    public class TimeSelectorBeginTimeEndTime : ContentView
    {
		TimePicker startTime;
		TimePicker endTime;

		public TimeSelectorBeginTimeEndTime()
		{

			startTime = new TimePicker() { Time = new TimeSpan(9, 0, 0) };
			endTime = new TimePicker() {  Time = new TimeSpan(12, 0, 0) };

			Content = new StackLayout
			{
				Children =
				{
					new Label { HorizontalTextAlignment = TextAlignment.Start, Text = L10n.Localize("EnterStartTime"), TextColor = Color.Black }, startTime,
					new Label { HorizontalTextAlignment = TextAlignment.Start,Text = L10n.Localize("EnterEndTime"), TextColor = Color.Black }, endTime,
				},
			  
			};
		}

		/// <summary>
		/// Keeps only the hour and minute of each DateTime and drops the date and seconds; for
		/// example, 14:37:52 on any day becomes 14:37:00 in the picker.
		/// </summary>
		public void SelectValues(System.DateTime start, System.DateTime end)
		{
			startTime.Time = new TimeSpan(start.Hour, start.Minute, 0);
			endTime.Time = new TimeSpan(end.Hour, end.Minute, 0);
		}

		public TimeSpan GetSelectedStartTime()
		{
			if (startTime != null) { return startTime.Time; }
			return TimeSpan.Zero;
		}
		public TimeSpan GetSelectedEndTime()
		{
			if (endTime != null) { return endTime.Time; }
			return TimeSpan.Zero;
		}
    }
}
