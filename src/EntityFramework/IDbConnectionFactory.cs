/*
 * Creates an ADO.NET connection for a given database user type.
 */
using System.Data;

namespace AppFrm.Core.EntityFramework;

public interface IDbConnectionFactory
{
    IDbConnection CreateConnection(string userType);
}
