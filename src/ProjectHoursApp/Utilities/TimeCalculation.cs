/*
 * Adds up the hours and minutes across a list of entries and normalises the total, carrying whole
 * hours out of the summed minutes.
 */
using System.Collections.Generic;
using ProjectHours;

namespace ProjectHoursApp.Utilities
{
    public class TimeCalculation
    {
        public static TimeAmount SumHourEntries(List<HoursEntry> hourEntries)
        {
            int totalHours = 0;
            int totalMinutes = 0;
            
            if (hourEntries != null && hourEntries.Count > 0)
            {
                foreach (var entry in hourEntries)
                {
                    // A null Hours or Minutes on an entry counts as zero, and a null or empty list
                    // gives 0 hours 0 minutes.
                    if (entry.Hours != null)
                        totalHours += entry.Hours.Value;
                    if (entry.Minutes != null)
                        totalMinutes += entry.Minutes.Value;
                }
            }
            return CalculateTime(totalHours, totalMinutes);
        }
        
        public static TimeAmount CalculateTime(int hours, int minutes)
        {
            TimeAmount time = new TimeAmount();
            time.Hours = hours;
            // Minutes over 59 are split into whole hours and a remainder, e.g. 135 minutes adds 2
            // hours and leaves 15; negative minutes are kept as given.
            if (minutes > 59)
            {
                time.Hours += (minutes / 60);
                time.Minutes = (minutes % 60);
            }
            else
            {
                time.Minutes += minutes;
            }

            if (time.Minutes == 60)
            {
                time.Hours += 1;
                time.Minutes = 0;
            }

            return time;
        }
        
        /// <summary>
        /// A plain result holder whose Minutes lies between 0 and 59 when CalculateTime is given
        /// non-negative minutes.
        /// </summary>
        public class TimeAmount
        {
            public int Hours { get; set; }
            public int Minutes { get; set; }
        }
    }

   
}
