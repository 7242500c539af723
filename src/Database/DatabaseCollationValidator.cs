/*
 * Checks that every collated column in user tables of a SQL Server database uses a required
 * collation. IsValidAsync opens its own connection from the context's connection string and lists
 * the columns in non-system tables whose collation differs from the given one. If any exist it
 * throws RequiredCollationMismatchException naming each one; otherwise it returns true, so it
 * never returns false. A context on any other provider throws NotImplementedException.
 */
using AppFrm.Core.EntityFramework;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using System.Text;
using System.Threading;

namespace AppFrm.Core.Database
{
    public static class DatabaseCollationValidator
    {
        /// <summary>
        /// Because the Obsolete attribute has error set to true, any call to this method is a
        /// compile error.
        /// </summary>
        [Obsolete("This method is deprecated, use IsValidAsync().", true)]
        public static bool Valide(IDomainSpecificDbContext dbContext, string collation)
        {
            throw new NotImplementedException("This method is deprecated, use IsValidAsync().");
        }

        public static async Task<bool> IsValidAsync(IDomainSpecificDbContext dbContext, string collation, CancellationToken cancellationToken)
        {
            if (dbContext.Database.IsSqlServer())
            {
                using (SqlConnection connection = new SqlConnection(dbContext.Database.GetConnectionString()))
                {
                    await connection.OpenAsync(cancellationToken);
                    // Columns without a collation, such as numeric columns, have a NULL
                    // collation_name, and the comparison with NULL is not true, so those columns
                    // are never listed.
                    string sql = @"
                    SELECT
                        t.name AS 'TableName',
                        c.name AS 'ColumnName',
                        ty.name AS 'TypeName',
                        c.collation_name AS 'CollationName'
                    FROM
                        sys.columns c
                    INNER JOIN
                        sys.tables t ON c.object_id = t.object_id
                    INNER JOIN
                        sys.types ty ON c.user_type_id = ty.user_type_id
                    WHERE
                        t.is_ms_shipped = 0
                        AND
                        c.collation_name <> @collation";
                    using (SqlCommand command = new SqlCommand(sql, connection))
                    {
                        // A null collation becomes an empty string, which no real collation
                        // equals, so every collated column is reported.
                        command.Parameters.AddWithValue("@collation", collation ?? string.Empty);
                        using (SqlDataReader reader = await command.ExecuteReaderAsync(cancellationToken))
                        {
                            var count = 0;
                            var badLocations = new StringBuilder();
                            while (await reader.ReadAsync(cancellationToken))
                            {
                                // The separator goes only before the second and later rows; two
                                // mismatches yield "TableName: A, ColumnName: X, Collation: C1,
                                // TableName: B, ColumnName: Y, Collation: C2".
                                badLocations.Append(count == 0 ? "" : ", ")
                                    .Append($"TableName: {reader.GetString(reader.GetOrdinal("TableName"))}, ")
                                    .Append($"ColumnName: {reader.GetString(reader.GetOrdinal("ColumnName"))}, ")
                                    .Append($"Collation: {reader.GetString(reader.GetOrdinal("CollationName"))}");
                                count++;
                            }
                            
                            if (count > 0)
                                throw new RequiredCollationMismatchException($"Required collation mismatch: {badLocations}");
                            
                            return true;

                        }
                    }

                }
            }
            else
            {
                throw new NotImplementedException("Collation check not implemented only in Sql Server environment");
            }
        }
    }
}
