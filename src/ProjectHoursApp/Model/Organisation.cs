using System;

namespace ProjectHoursApp.Model
{
    /// <summary>
    /// The settings of the signed-in user's organisation, as the back end sends them.
    /// </summary>
    public class Organisation
    {
        public bool TimerEnabled { get; set; }
        public bool DemoOrganisation { get; set; }
        public bool HourlyRatesEnabled { get; set; }
        public bool SubprojectsEnabled { get; set; }
        public bool OverlappingTimeEntriesNotAllowed { get; set; }
        public bool ActivityEntryRequired { get; set; }
        public bool DisplayFirstActivityAsDefault { get; set; }
        public bool SpecifyCostsPerMaterialEntry { get; set; }
    }

    public class HourlyRate
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
