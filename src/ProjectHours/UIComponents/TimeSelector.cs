/*
 * Wraps both time-entry views in one stack and shows only one of them. The choice is made once, in
 * the constructor, from the "TimeEntryMode" entry in Application.Current.Properties. The select
 * and get methods forward to the matching child, and the hidden child keeps its own values.
 * Callers check BeginTimeEndTimeMode to know whether the start/end getters or the hours/minutes
 * getters apply.
 */
using ProjectHours.Models;
using Xamarin.Forms;


namespace ProjectHours.UIComponents
{
    public class TimeSelector : ContentView
    {
		TimeSelectorHoursMinutes timeSelectorHoursMinutes;
		TimeSelectorBeginTimeEndTime timeSelectorBeginTimeEndTime;

        public TimeSelector()
		{
			timeSelectorHoursMinutes = new TimeSelectorHoursMinutes();
			timeSelectorBeginTimeEndTime = new TimeSelectorBeginTimeEndTime();
			// This call must come after both children are created, because it sets their
			// IsVisible; calling it earlier would dereference unassigned fields.
			SetTimeEntryUI();//this calls IsVisible from the child views
			Content = new StackLayout
			{
				Children =
				{
					timeSelectorHoursMinutes,
					timeSelectorBeginTimeEndTime
				}
			};
		}

		public void SelectStartEndTime(System.DateTime start, System.DateTime end)
		{
			timeSelectorBeginTimeEndTime.SelectValues(start, end);
		}

		public void SelectHoursMinutes(int? hours, int? minutes)
		{
			if (timeSelectorHoursMinutes != null) 
			{
				timeSelectorHoursMinutes.SelectValues(hours,minutes);
			}
		}


		public string GetSelectedHours()
		{
			if (timeSelectorHoursMinutes != null) { return timeSelectorHoursMinutes.GetSelectedHours(); }
			else { return null; }
		}
		public string GetSelectedMinutes()
		{
			if (timeSelectorHoursMinutes != null) { return timeSelectorHoursMinutes.GetSelectedMinutes(); }
			else { return null; }
		}

		public System.TimeSpan GetSelectedStartTime()
		{
			return timeSelectorBeginTimeEndTime.GetSelectedStartTime();
		}
		public System.TimeSpan GetSelectedEndTime()
		{
			return timeSelectorBeginTimeEndTime.GetSelectedEndTime();
		}

		/// <summary>
		/// Set only by SetTimeEntryUI during construction. Assigning it later does not swap which
		/// child is visible.
		/// </summary>
		public bool BeginTimeEndTimeMode { get; set; }

		private void SetTimeEntryUI()
		{
			if (Application.Current.Properties.ContainsKey("TimeEntryMode") == true)
			{
				var timeEntryMode = (string)Application.Current.Properties["TimeEntryMode"];
				// Any stored value other than "EnterBeginTimeEndTime" falls through to
				// hours-and-minutes entry.
				if (timeEntryMode == "EnterBeginTimeEndTime")
				{
					BeginTimeEndTimeMode = true;
					timeSelectorBeginTimeEndTime.IsVisible = true;
					timeSelectorHoursMinutes.IsVisible = false;
				}
				else
				{
					BeginTimeEndTimeMode = false;
					timeSelectorBeginTimeEndTime.IsVisible = false;
					timeSelectorHoursMinutes.IsVisible = true;
				}
			}
			else
			{
				// Storing the default means selectors built later find the key and take the first
				// branch instead of adding it again.
				Application.Current.Properties.Add("TimeEntryMode", "EnterHoursMinutes");
				BeginTimeEndTimeMode = false;
				timeSelectorBeginTimeEndTime.IsVisible = false;
				timeSelectorHoursMinutes.IsVisible = true;
			}	
		}

	}



}
