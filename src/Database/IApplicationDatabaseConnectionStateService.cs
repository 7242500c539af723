/*
 * Tracks the database connection state and lets callers mark credentials as entered or await that
 * state.
 */
using AppFrm.Core.Enums;

namespace AppFrm.Core.Database;

public interface IApplicationDatabaseConnectionStateService
{
    public ApplicationDatabaseConnectionState State { get; set; }

    /// <summary>
    /// Sets State to DatabaseCredentialsEntered
    /// </summary>
    void SetCredentialsEntered();

    Task WaitCredentialsEnteredAsync();
}
