/*
 * Data shapes of a server-side timer and its intervals, filled from the back end's JSON. A Timer
 * holds its project, optional activity and hourly rate, its state, comment and time-zone data, and
 * a list of intervals. Each interval has a start time, an end time and the Id of the timer it
 * belongs to.
 */
using System;
using System.Collections.Generic;

namespace ProjectHours.Services
{
    /// <summary>
    /// A timer that runs on the server; its elapsed time is the sum of its intervals.
    /// </summary>
    public class Timer
    {
        public Guid Id { get; set; }
        public TimerState State { get; set; }
        public Guid ProjectId { get; set; }
        public Guid? ActivityId { get; set; }
        public Guid? HourlyRateId { get; set; }
        public string ApplicationUserId { get; set; }
        public DateTime Created { get; set; }
        public DateTime? StopDateTime { get; set; }
        public string Progress { get; set; }
        public bool StoreStartEndTime { get; set; }
        public string Comment { get; set; }
        public bool Travel { get; set; }
        public string TimeZone { get; set; }
        public long UtcTimeOffSet { get; set; }
        public List<TimerInterval> TimerIntervals { get; set; }
    }

    public class TimerInterval
    {
        public Guid Id { get; set; }
        public Guid TimerId { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }
}
