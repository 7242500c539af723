using DevExtreme.AspNet.Data;

namespace AppFrm.BackgroundServices.Dtos;

/// <summary>
/// The status grid of a background service: the columns to show and one page of rows.
/// </summary>
public class BackgroundServiceStatusDto
{
    public List<string> Columns { get; set; }

    public LoadResult Rows { get; set; }

    public static List<string> GetDefaultColumns() =>
    [
        nameof(BackgroundServiceStatusRowDto.Id),
        nameof(BackgroundServiceStatusRowDto.CreatedBy),
        nameof(BackgroundServiceStatusRowDto.CreatedAt),
        nameof(BackgroundServiceStatusRowDto.UpdatedBy),
        nameof(BackgroundServiceStatusRowDto.UpdatedAt),
        nameof(BackgroundServiceStatusRowDto.StartedAt),
        nameof(BackgroundServiceStatusRowDto.FinishedAt),
        nameof(BackgroundServiceStatusRowDto.PlannedStartAt),
        nameof(BackgroundServiceStatusRowDto.CanceledAt),
        nameof(BackgroundServiceStatusRowDto.Message),
        nameof(BackgroundServiceStatusRowDto.Actions)
    ];
}
