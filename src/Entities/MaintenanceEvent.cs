using System;
using AppFrm.Core.Auditing;

namespace AppFrm.Core.Entities;

/// <summary>
/// A planned maintenance that users are reminded of before it starts.
/// </summary>
public class MaintenanceEvent : IAuditableEntity
{
    public int Id { get; set; }
    public DateTime PlannedStartDate { get; set; }
    public string Message { get; set; }
    public DateTime? StartedDate { get; set; }
    public DateTime? FinishedDate { get; set; }
    public DateTime? CanceledDate { get; set; }

    public string CreatedBy { get; set; }
    public string UpdatedBy { get; set; }
    public DateTime CreatedDate { get; set; }
    public DateTime UpdatedDate { get; set; }
}
