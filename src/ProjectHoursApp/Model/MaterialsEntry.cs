/*
 * Data shapes for booking materials. An entry records the amount and costs of one material unit on
 * a project, on a date, for a user. A material unit has a name and an active flag.
 */
using System;

namespace ProjectHoursApp.Model
{
    public class MaterialsEntry
    {
        public Guid Id { get; set; }
        public Guid MaterialUnitId { get; set; }
        public Guid ProjectId { get; set; }
        public DateTime Date { get; set; }
        public decimal Amount { get; set; }
        public decimal Costs { get; set; }
        public string Description { get; set; }
        public string ApplicationUserId { get; set; }
        public DateTime EntryCreated { get; set; }
        public bool FromRestService { get; set; }

        /// <summary>
        /// Filled in by the back end for the list.
        /// </summary>
        public string MaterialUnitName { get; set; }
        public string UserName { get; set; }
    }

    public class MaterialUnit
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool Active { get; set; }
    }
}
