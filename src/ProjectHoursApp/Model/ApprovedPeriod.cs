/*
 * Data shapes for hour approval as the back end sends them: a period with its dates and comment,
 * and per user that period's totals. The totals nest from parent projects or projects down to
 * activities, and each total arrives as a preformatted string rather than a number. Every type
 * that carries a name adds a Decoded property. That property runs WebUtility.HtmlDecode on the raw
 * name at each read, so views can bind to readable text; "R&amp;D" reads as "R&D". A User carries
 * both a parent-project list and a project list.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace ProjectHoursApp.Model
{
    public class ApprovedPeriod
    {
        public Guid Id { get; set; }
        public string Comment { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }

    /// <summary>
    /// A user of the organisation with the hours of one period; names arrive HTML-encoded.
    /// </summary>
    public class User
    {
        public Guid Id { get; set; }
        public string UserName { get; set; }
        public string DecodedUserName => WebUtility.HtmlDecode(UserName);
        public bool Approved { get; set; }
        public string TotalTime { get; set; }
        public string FormattedContractHours { get; set; }
        public List<ParentProjectTotal> ParentProjects { get; set; }
        public List<ProjectTotal> Projects { get; set; }
    }

    public class ParentProjectTotal
    {
        public string Name { get; set; }
        public string DecodedName => WebUtility.HtmlDecode(Name);
        public string ProjectTotalTime { get; set; }
        public List<ProjectTotal> SubProjects { get; set; }
    }

    public class ProjectTotal
    {
        public string Name { get; set; }
        public string DecodedName => WebUtility.HtmlDecode(Name);
        public string ProjectTotalTime { get; set; }
        public List<ActivityTotal> Activities { get; set; }
    }

    public class ActivityTotal
    {
        public string Name { get; set; }
        public string DecodedName => WebUtility.HtmlDecode(Name);
        public string TotalTime { get; set; }
    }
}
