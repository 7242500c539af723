/*
 * Runs startup setup of the database behind an EF Core context, connecting as named users such as
 * "DbCreator" and "DbMigrator". In development on SQL Server, when a "DbCreator" user is
 * configured, it first creates the database and a SecretOwner.Secrets table and grants any
 * permissions the validator reports as missing. On PostgreSQL it enables pgcrypto. It then checks
 * permissions, migrates, grants post-migration permissions in that same development case, and
 * checks again. A failed check writes the missing SQL to a file under the app data path and
 * throws, which stops every later step.
 */
using AppFrm.Core.EntityFramework;
using AppFrm.Core.Helpers;
using AppFrm.Core.SqlPermissions;
using AppFrm.Database;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace AppFrm.Core.Database
{
    /// <summary>
    /// The steps are protected virtual so a subclass can override them, but InitializeDatabaseAsync
    /// fixes their order. DatabaseExists is protected and not virtual.
    /// </summary>
    public class ApplicationDatabaseInitializerBase<TApplicationDbContext> : IApplicationDatabaseInitializer
        where TApplicationDbContext : DbContext
    {
        private readonly IConnectionStringBuilder _connectionStringBuilder;
        private readonly IUserSpecificDbContextFactory<TApplicationDbContext> _applicationDbMigratorDbContextFactory;
        private readonly IHostEnvironment _hostEnvironment;
        private readonly IConnectionStringParametersProvider _connectionStringParametersProvider;
        private readonly ISqlPermissionValidator _sqlPermissionValidator;
        private readonly IConfiguration _configuration;
        /// <summary>
        /// Used only as the parent folder for the SqlPermissionValidator output files.
        /// </summary>
        private readonly string _appDataPath;
        /// <summary>
        /// Applied only to the context MigrateDatabase creates; the other contexts and SqlCommands
        /// keep their own timeouts.
        /// </summary>
        private readonly int _migrationCommandTimeoutInSecs;
        /// <summary>
        /// Read once in the constructor and may be null. InitializeDatabaseAsync guards it with ?.,
        /// and the SQL Server creation steps dereference it only when withCreateDb proved it
        /// non-null.
        /// </summary>
        private readonly ConnectionStringParameters _connectionStringParameters;
        private readonly ILogger<ApplicationDatabaseInitializerBase<TApplicationDbContext>> _logger;

        public ApplicationDatabaseInitializerBase(
            IUserSpecificDbContextFactory<TApplicationDbContext> applicationDbMigratorDbContextFactory,
            IHostEnvironment hostEnvironment,
            IConnectionStringBuilder connectionStringBuilder,
            IConnectionStringParametersProvider connectionStringParametersProvider,
            ISqlPermissionValidator sqlPermissionValidator,
            IConfiguration configuration,
            ILogger<ApplicationDatabaseInitializerBase<TApplicationDbContext>> logger)
        {
            _applicationDbMigratorDbContextFactory = applicationDbMigratorDbContextFactory;
            _hostEnvironment = hostEnvironment;
            _connectionStringBuilder = connectionStringBuilder;
            _connectionStringParametersProvider = connectionStringParametersProvider;
            _sqlPermissionValidator = sqlPermissionValidator;
            _configuration = configuration;
            // With no APP_DATA_PATH setting, falls back to an AppData folder beside the binaries.
            _appDataPath = _configuration["APP_DATA_PATH"] ?? Path.Combine(BinDirectoryHelper.GetBinDirectory(), "AppData");

            _connectionStringParameters = _connectionStringParametersProvider.ConnectionStringParameters;
            _logger = logger;

            DatabaseOptions databaseOptions = new();
            // Bind sets only keys present under "Database"; any others keep the values
            // DatabaseOptions starts with.
            _configuration!.GetSection("Database").Bind(databaseOptions);

            _migrationCommandTimeoutInSecs = databaseOptions.MigrationCommandTimeoutInSecs;
        }

        public async Task InitializeDatabaseAsync(string collationName)
        {
            // All three conditions must hold. The trailing "== true" turns a null from ?. into
            // false, so missing parameters skip creation rather than throw.
            bool withCreateDb = _hostEnvironment.IsDevelopment()
                                && _connectionStringParameters?.EfCoreProvider == EfCoreProvider.SqlServer
                                && _connectionStringParameters?.Users.Any(u => u.Type == "DbCreator") == true;

            if (withCreateDb)
            {
                await CreateDatabaseIfNotExistsAsync(collationName);
                await CreateSecretOwnerTableIfNotExists();
                // Grants must run before the validation below, otherwise a fresh development
                // database would always fail validation and throw before migrating.
                await GrantPermissionsBeforeMigration();
            }

            // Runs as "DbMigrator" before validation and migration. IF NOT EXISTS makes a repeat
            // run a no-op.
            if (_connectionStringParameters?.EfCoreProvider == EfCoreProvider.Npgsql)
            {
                using var dbContext = _applicationDbMigratorDbContextFactory.CreateDbContext("DbMigrator");
                await dbContext.Database.ExecuteSqlRawAsync("CREATE EXTENSION IF NOT EXISTS pgcrypto;");
            }

            // If anything is still missing this throws ApplicationDatabaseInitializerException, so
            // MigrateDatabase is never reached.
            await ValidatePermissionsBeforeMigration();
            await MigrateDatabase();

            // Runs only after MigrateDatabase, so the validator's after-migration list is computed
            // against the migrated schema.
            if (withCreateDb)
                await GrantPermissionsAfterMigration();

            await ValidatePermissionsAfterMigration();
        }

        /// <summary>
        /// Connects as "DbCreator" and creates the database only when sys.databases has no row with
        /// its name, so repeated runs leave an existing database alone.
        /// </summary>
        protected virtual async Task CreateDatabaseIfNotExistsAsync(string collationName)
        {
            _logger.LogInformation($"Checking if database '{_connectionStringParameters.Database}' already exists");

            string connectionString = _connectionStringBuilder.BuildConnectionString(_connectionStringParameters, "DbCreator", false);

            if (!await DatabaseExists(connectionString, _connectionStringParameters.Database))
            {
                _logger.LogInformation($"The database '{_connectionStringParameters.Database}' does not exists. It will be created.");

                // The collation is placed unquoted into the SQL, so only letters, digits and
                // underscores pass. For example, "Latin1_General_CI_AS" passes, while "Latin1
                // General" or null (tested as empty) throws before any connection opens.
                if (!Regex.IsMatch(collationName ?? string.Empty, "^[A-Za-z0-9_]+$"))
                    throw new ArgumentException($"Invalid collation name '{collationName}'", nameof(collationName));

                // Doubling "]" keeps the name inside its brackets; a name a]b becomes [a]]b].
                string escapedDatabase = _connectionStringParameters.Database?.Replace("]", "]]");

                using var sqlConnection = new SqlConnection(connectionString);
                await sqlConnection.OpenAsync();
                // Identifiers and collations can't be SQL parameters, which is why the two checks
                // above guard this string.
                using var sqlCommand = new SqlCommand($"CREATE DATABASE [{escapedDatabase}] COLLATE {collationName}", sqlConnection);

                await sqlCommand.ExecuteNonQueryAsync();
                await sqlConnection.CloseAsync();

                _logger.LogInformation($"The database '{_connectionStringParameters.Database}' has been created.");
            }
            else
            {
                _logger.LogInformation($"The database '{_connectionStringParameters.Database}' already exists.");
            }
        }

        /// <summary>
        /// Idempotent: the schema and the table are each created only if absent, so running it on
        /// every development start is harmless.
        /// </summary>
        protected virtual async Task CreateSecretOwnerTableIfNotExists()
        {
            _logger.LogInformation($"Checking if SecretOwner.Secrects table in '{_connectionStringParameters.Database}' already exists");

            string connectionString = _connectionStringBuilder.BuildConnectionString(_connectionStringParameters, "DbCreator", false);

            using var sqlConnection = new SqlConnection(connectionString);
            await sqlConnection.OpenAsync();

            // Same bracket escaping as in CreateDatabaseIfNotExistsAsync, here for the USE
            // statement.
            string escapedDatabase = _connectionStringParameters.Database?.Replace("]", "]]");

            // USE moves the batch into the target database whatever the connection's default is.
            // CREATE SCHEMA is wrapped in EXEC because T-SQL requires it to be the only statement
            // in its batch. OBJECT_ID with type 'U' checks for a user table.
            string createSecretOwnerTableCommandText = $@"
                USE [{escapedDatabase}];

                IF NOT EXISTS ( SELECT  *
                        FROM    sys.schemas
                        WHERE   name = N'SecretOwner' ) BEGIN
	                EXEC('CREATE SCHEMA [SecretOwner] AUTHORIZATION [DBO]');
                END;

                IF OBJECT_ID(N'SecretOwner.Secrets', N'U') IS NULL BEGIN
                CREATE TABLE [SecretOwner].[Secrets](
	                [SqlUserName] [nvarchar](100) NOT NULL,
	                [Password] [nvarchar](255) NOT NULL,
                 CONSTRAINT [PK_SqlUserName] PRIMARY KEY ([SqlUserName]));
                END;";

            using var sqlCommand = new SqlCommand(createSecretOwnerTableCommandText, sqlConnection);

            await sqlCommand.ExecuteNonQueryAsync();
            await sqlConnection.CloseAsync();

            _logger.LogInformation($"The SecretOwner.Secrects table in '{_connectionStringParameters.Database}' has been created if not exists.");
        }

        /// <summary>
        /// Asks the validator for the missing before-migration permissions and executes each
        /// returned command as "DbCreator", logging the value ExecuteSqlRawAsync returns.
        /// </summary>
        protected virtual async Task GrantPermissionsBeforeMigration()
        {
            // With validateByDbCreator false, the validator only returns the commands; this method
            // executes them itself, as "DbCreator".
            List<string> missingPermissionsSqlCommandsBeforeMigration = await _sqlPermissionValidator.ValidatePermissionsBeforeMigration(validateByDbCreator: false);

            // With an empty list no context is created and nothing runs.
            if (missingPermissionsSqlCommandsBeforeMigration.Any())
            {
                using TApplicationDbContext dbContext = _applicationDbMigratorDbContextFactory.CreateDbContext("DbCreator");

                // Commands run one at a time in list order; an exception from any of them stops
                // the loop and the whole initialization.
                foreach (string command in missingPermissionsSqlCommandsBeforeMigration)
                {
                    int result = await dbContext.Database.ExecuteSqlRawAsync(command);
                    _logger.LogInformation($"Granting permissions to database: '{command}' Result={result}");
                }
            }
        }

        /// <summary>
        /// Asks the validator again, so after GrantPermissionsBeforeMigration only commands that
        /// didn't take effect remain.
        /// </summary>
        protected virtual async Task ValidatePermissionsBeforeMigration()
        {
            List<string> missingPermissionsSqlCommandsBeforeMigration = await _sqlPermissionValidator.ValidatePermissionsBeforeMigration(validateByDbCreator: false);

            if (missingPermissionsSqlCommandsBeforeMigration.Any())
            {
                string sqlDirectory = CreateSqlValidatorDirectory();
                string sqlPermissionsBeforeMigrationFile = Path.Combine(sqlDirectory, "BeforeMigrationSqlPermissions.sql");
                // The file holds the exact commands to run by hand before restarting.
                await _sqlPermissionValidator.WriteMissingPermissionsToFile(sqlPermissionsBeforeMigrationFile, missingPermissionsSqlCommandsBeforeMigration);

                throw new ApplicationDatabaseInitializerException($"There are some missing DB permissions before DB migrations. Run commands of '{sqlPermissionsBeforeMigrationFile}' in the SqlServer");
            }
        }

        /// <summary>
        /// Directory.CreateDirectory does nothing when the folder already exists, so both
        /// validation methods can call this.
        /// </summary>
        private string CreateSqlValidatorDirectory()
        {
            string sqlDirectory = Path.Combine(_appDataPath, "SqlPermissionValidator");
            Directory.CreateDirectory(sqlDirectory);

            return sqlDirectory;
        }

        /// <summary>
        /// Migrates as "DbMigrator"; MigrateAsync applies only the migrations not yet recorded in
        /// the database.
        /// </summary>
        protected virtual async Task MigrateDatabase()
        {
            _logger.LogInformation("Database migration started");

            using var dbContext = _applicationDbMigratorDbContextFactory.CreateDbContext("DbMigrator");
            // Set on this context only, before MigrateAsync, so long migration commands use the
            // configured timeout.
            dbContext.Database.SetCommandTimeout(TimeSpan.FromSeconds(_migrationCommandTimeoutInSecs));
            await dbContext.Database.MigrateAsync();

            _logger.LogInformation("Database migration completed");
        }

        /// <summary>
        /// Same pattern as GrantPermissionsBeforeMigration, but uses the validator's
        /// after-migration list; called only in the development SQL Server case.
        /// </summary>
        protected virtual async Task GrantPermissionsAfterMigration()
        {
            List<string> missingPermissionsSqlCommandsAfterMigration = await _sqlPermissionValidator.ValidatePermissionsAfterMigration(validateByDbCreator: false);

            if (missingPermissionsSqlCommandsAfterMigration.Any())
            {
                using TApplicationDbContext dbContext = _applicationDbMigratorDbContextFactory.CreateDbContext("DbCreator");

                foreach (string command in missingPermissionsSqlCommandsAfterMigration)
                {
                    int result = await dbContext.Database.ExecuteSqlRawAsync(command);

                    _logger.LogInformation($"Granting permissions to database: '{command}' Result={result}");
                }
            }
        }

        /// <summary>
        /// Runs in every environment. Outside development nothing grants these permissions first,
        /// so any missing ones end up in AfterMigrationSqlPermissions.sql and throw.
        /// </summary>
        protected virtual async Task ValidatePermissionsAfterMigration()
        {
            List<string> missingPermissionsSqlCommandsAfterMigration = await _sqlPermissionValidator.ValidatePermissionsAfterMigration(validateByDbCreator: false);

            if (missingPermissionsSqlCommandsAfterMigration.Any())
            {
                string sqlDirectory = CreateSqlValidatorDirectory();
                string sqlPermissionsAfterMigrationFile = Path.Combine(sqlDirectory, "AfterMigrationSqlPermissions.sql");
                await _sqlPermissionValidator.WriteMissingPermissionsToFile(sqlPermissionsAfterMigrationFile, missingPermissionsSqlCommandsAfterMigration);

                throw new ApplicationDatabaseInitializerException($"There are some missing DB permissions after DB migrations. Run commands of '{sqlPermissionsAfterMigrationFile}' in the SqlServer");
            }
        }

        /// <summary>
        /// Queries sys.databases through a parameter, so the name needs no escaping here.
        /// </summary>
        protected async Task<bool> DatabaseExists(string connectionString, string databaseName)
        {
            await using var sqlConnection = new SqlConnection(connectionString);
            await using var databaseExistsCommand = new SqlCommand(@"SELECT 1
	FROM sys.databases 
	WHERE name = @databaseName", sqlConnection);
            // A null name is sent as DBNull. "name = NULL" matches no row, so the result is false.
            databaseExistsCommand.Parameters.AddWithValue("@databaseName", (object)databaseName ?? DBNull.Value);

            await sqlConnection.OpenAsync();

            await using var reader = await databaseExistsCommand.ExecuteReaderAsync();

            bool exists = false;
            // No row means the database is absent. SELECT 1 returns an int, so the cast holds when
            // a row exists.
            if (await reader.ReadAsync())
            {
                exists = (int)reader[0] == 1;
            }

            // The await using declarations would also dispose the reader, command and connection
            // when the method returns.
            await sqlConnection.CloseAsync();

            return exists;
        }
    }
}
