namespace AppFrm.BackgroundServices.Services;

/// <summary>
/// Work that the background task scheduler runs again and again, in a DI scope of its own, until
/// the host stops.
/// </summary>
public interface IBackgroundService
{
    /// <summary>
    /// Set by the scheduler to the name of the service's type.
    /// </summary>
    string Name { get; set; }

    Task DoWorkAsync(CancellationToken cancellationToken);
}
