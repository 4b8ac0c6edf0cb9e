/*
 * A plain holder that pairs a title and an icon source with a Type.
 */
using System;

namespace ProjectHours
{
	public class MasterPageItem
	{
		public string Title { get; set; }

		public string IconSource { get; set; }

		public Type TargetType { get; set; }
	}
}
