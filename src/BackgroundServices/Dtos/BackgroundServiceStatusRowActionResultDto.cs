namespace AppFrm.BackgroundServices.Dtos;

public class BackgroundServiceStatusRowActionResultDto
{
    public bool IsSuccess { get; set; }
    public string Message { get; set; }
    public DateTime? CanceledAt { get; set; }
}
