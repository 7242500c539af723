using AppFrm.BackgroundServices.Dtos;
using DevExtreme.AspNet.Data;

namespace AppFrm.BackgroundServices.Services;

public interface IBackgroundServiceStatusProvider
{
    /// <summary>
    /// Lists the service's status rows, paged by the load options.
    /// </summary>
    Task<BackgroundServiceStatusDto> GetStatusAsync(DataSourceLoadOptionsBase loadOptions, CancellationToken cancellationToken);
}
