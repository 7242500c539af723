/*
 * Reports whether SQL Server full-text search is installed by querying
 * FULLTEXTSERVICEPROPERTY('IsFullTextInstalled') on a new connection built from the context's
 * connection string. It returns true only when the server returns 1. Any other integer, an empty
 * result or a provider other than SQL Server gives false.
 */
using AppFrm.Core.EntityFramework;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;

namespace AppFrm.Core.Database
{
    public class DatabaseFullTextSearchValidator
    {
        public static bool Valide(IDomainSpecificDbContext dbContext)
        {
            if (dbContext.Database.IsSqlServer())
            {
                using (SqlConnection connection = new SqlConnection(dbContext.Database.GetConnectionString()))
                {
                    using (SqlCommand command = new SqlCommand("SELECT FULLTEXTSERVICEPROPERTY('IsFullTextInstalled') AS IsFullTextInstalled", connection))
                    {
                        connection.Open();
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            // Blocks synchronously on the async read, because this method is
                            // synchronous.
                            if (reader.ReadAsync().Result)
                            {
                                return reader.GetInt32(0) == 1;
                            }
                            else return false;
                        }
                    }

                }
            }
            else return false;
        }
    }
}
