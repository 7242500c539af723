namespace AppFrm.BackgroundServices.Dtos;

public class BackgroundServiceStatusRowDto
{
    public string Id { get; set; }
    public string CreatedBy { get; set; }
    public DateTime? CreatedAt { get; set; }
    public string UpdatedBy { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public DateTime? StartedAt { get; set; }
    public DateTime? FinishedAt { get; set; }
    public DateTime? PlannedStartAt { get; set; }
    public DateTime? CanceledAt { get; set; }
    public string Message { get; set; }

    /// <summary>
    /// The actions that DoActionAsync accepts for this row, by name.
    /// </summary>
    public List<BackgroundServiceStatusRowActionDto> Actions { get; set; }
}
