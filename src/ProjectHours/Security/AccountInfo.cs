/*
 * A plain settable account record: credentials, role, organisation and two feature flags.
 */
namespace ProjectHours.Security
{
	public class AccountInfo
	{
		public string UserName { get; set; }
		public string Password { get; set; }
		public string Role { get; set; }
		public string Organisation { get; set; }
		public bool HourlyRatesEnabled { get; set; }
		public bool TwoFactorEnabled { get; set; }




	}
}
