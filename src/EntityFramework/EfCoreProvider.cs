/*
 * Supported database providers, Npgsql and SQL Server, with values starting at 1.
 */
namespace AppFrm.Core.EntityFramework
{
    public enum EfCoreProvider
    {
        Npgsql = 1,
        SqlServer = 2
    }
}
