namespace AppFrm.BackgroundServices.Dtos;

public class BackgroundServiceStatusRowActionDto
{
    public string Name { get; set; }
    public string Icon { get; set; }
}
