/*
 * Plain data classes with Guid identifiers and settable properties, and no behavior. Activity2
 * links to a project through ProjectId. NewUserRequest is tied to an organisation and has an
 * expiration date. Project2 is tied to an organisation.
 */
using System;
using System.Collections.Generic;

namespace ProjectHours.Models
{
    public class Activity2
    {
		public Guid Id { get; set; }
		public Guid ProjectId { get; set; }
		public string Name { get; set; }
		public bool Active { get; set; }
		public bool DisplayInReports { get; set; }
		public string Description { get; set; }
	}

	public class NewUserRequest
	{
		public Guid Id { get; set; }
		public Guid OrganisationId { get; set; }
		public string Email { get; set; }
		public string RequestorEmail { get; set; }
		public string Role { get; set; }
		public DateTime ExpirationDate { get; set; }
		public string Language { get; set; }
	}

    public class Project2
    {
		public Guid Id { get; set; }
		public string Name { get; set; }
		public Guid OrganisationId { get; set; }
		public bool Active { get; set; }
		public bool DisplayInReports { get; set; }
		public string Description { get; set; }
		/// <summary>
		/// The entries carry only an activity name, not the Activity2 records with their ids.
		/// </summary>
		public List<ApiActivityInfo> Activities { get; set; }
	}

	public class ApiActivityInfo
	{
		public string ActivityName { get; set; }
	}
}
