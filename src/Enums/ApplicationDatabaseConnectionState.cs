/*
 * Database connection states, numbered 1 to 3: awaiting credentials, credentials entered, database
 * initialized.
 */
namespace AppFrm.Core.Enums;

public enum ApplicationDatabaseConnectionState
{
    WaitingForDatabaseCredentials = 1,
    DatabaseCredentialsEntered = 2,
    DatabaseInitialized = 3
}
