namespace AppFrm.BackgroundServices.Dtos;

/// <summary>
/// Asks for the action named ActionId on the status row StatusRowId.
/// </summary>
public class BackgroundServiceStatusRowActionCallDto
{
    public string ActionId { get; set; }
    public string StatusRowId { get; set; }
}
