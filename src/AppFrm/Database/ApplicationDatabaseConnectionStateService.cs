/*
 * Tracks whether database credentials have been entered and lets callers await that moment through
 * one shared task. SetCredentialsEntered moves State from WaitingForDatabaseCredentials to
 * DatabaseCredentialsEntered and completes the task. A second call throws because State no longer
 * matches.
 */
namespace AppFrm.Database;

using System.Threading.Tasks;
using AppFrm.Core.Database;
using AppFrm.Core.Enums;

public class ApplicationDatabaseConnectionStateService : IApplicationDatabaseConnectionStateService
{
    /// <summary>
    /// Completed at most once; every awaiter gets the same task, and all are released together.
    /// </summary>
    private TaskCompletionSource CredentialsEntered { get; } = new();

    public ApplicationDatabaseConnectionState State { get; set; }

    public ApplicationDatabaseConnectionStateService()
    {
        State = ApplicationDatabaseConnectionState.WaitingForDatabaseCredentials;
    }

    /// <summary>
    /// A service that starts past WaitingForDatabaseCredentials releases its waiters at once.
    /// </summary>
    public ApplicationDatabaseConnectionStateService(ApplicationDatabaseConnectionState state)
    {
        State = state;
        if (state > ApplicationDatabaseConnectionState.WaitingForDatabaseCredentials)
        {
            CredentialsEntered.SetResult();
        }
    }

    public void SetCredentialsEntered()
    {
        if (State != ApplicationDatabaseConnectionState.WaitingForDatabaseCredentials)
        {
            throw new System.InvalidOperationException("The ApplicationDatabaseConnectionStateService.State != WaitingForDatabaseCredentials when trying to set state=DatabaseCredentialsEntered");
        }

        State = ApplicationDatabaseConnectionState.DatabaseCredentialsEntered;
        CredentialsEntered.SetResult();
    }

    /// <summary>
    /// After completion the returned task is already done, so awaiting it does not block.
    /// </summary>
    public Task WaitCredentialsEnteredAsync() => CredentialsEntered.Task;
}
