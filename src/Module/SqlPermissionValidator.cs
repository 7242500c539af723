/*
 * Finds which SQL Server permissions that module providers require are missing for each database
 * user type, and can grant them. Both validate methods pass a selector, for the before-migration
 * or after-migration lists, into ValidatePermissions. It collects user types, reads each user's
 * rows from sys.database_principals and sys.database_permissions, and returns one script per
 * missing permission or user. The grant methods validate first and then run the returned scripts
 * on a DbCreator connection, in order. With PostgreSQL every step only logs a warning, so
 * validation returns an empty list.
 */
using AppFrm.Core.Database;
using AppFrm.Core.EntityFramework;
using AppFrm.Core.SqlPermissions;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using AppFrm.Core.SqlPermissions.Permissions;

namespace AppFrm.Core.Module;

public class SqlPermissionValidator : ISqlPermissionValidator
{
	private readonly IEnumerable<IModuleSqlPermissionProvider> _moduleSqlPermissionProviders;
	private readonly IConnectionStringBuilder _connectionStringBuilder;
	private readonly IConnectionStringParametersProvider _connectionStringParametersProvider;
	private readonly ILogger<SqlPermissionValidator> _logger;
	/// <summary>
	/// Holds the credentials for each user type. Every user type a permission names must be present
	/// here, because lookups index this dictionary directly and throw KeyNotFoundException
	/// otherwise.
	/// </summary>
	private readonly Dictionary<string, UserNamePassword> _usersByType;
	private readonly IOptions<SqlPermissionValidatorOptions> _sqlPermissionValidatorOptions;
	/// <summary>
	/// UserExists uses this collation so the user-name comparison ignores case but still respects
	/// accents.
	/// </summary>
	private const string USERNAME_COMPARE_COLLATION = "Hungarian_CI_AS";

	public SqlPermissionValidator(
		IEnumerable<IModuleSqlPermissionProvider> moduleSqlPermissionProviders,
		IConnectionStringParametersProvider connectionStringParametersProvider,
		ILogger<SqlPermissionValidator> logger,
		IConnectionStringBuilder connectionStringBuilder,
		IOptions<SqlPermissionValidatorOptions> sqlPermissionValidatorOptions)
	{
		_moduleSqlPermissionProviders = moduleSqlPermissionProviders;
		_connectionStringParametersProvider = connectionStringParametersProvider;
		_logger = logger;
		// ToDictionary throws if two configured users share a type, so each type must appear only
		// once.
		_usersByType = _connectionStringParametersProvider.ConnectionStringParameters.Users.ToDictionary(u => u.Type);
		_connectionStringBuilder = connectionStringBuilder;
		_sqlPermissionValidatorOptions = sqlPermissionValidatorOptions;
	}

	public async Task<List<string>> ValidatePermissionsBeforeMigration(bool validateByDbCreator = false)
	{
		return await ValidatePermissions(pp => pp.BeforeMigrationPermissions, validateByDbCreator);
	}

	public async Task<List<string>> ValidatePermissionsAfterMigration(bool validateByDbCreator = false)
	{
		return await ValidatePermissions(pp => pp.AfterMigrationPermissions, validateByDbCreator);
	}

	public virtual async Task GrantPermissionsBeforeMigration(bool validateByDbCreator = false)
	{
		// Grants exactly what validation reports as missing. When that list is empty, no grant
		// connection is opened.
		List<string> permissionsToGrantBeforeMigration = await ValidatePermissionsBeforeMigration(validateByDbCreator);
		if (permissionsToGrantBeforeMigration.Any())
		{
			await GrantPermissionsAsync(permissionsToGrantBeforeMigration);
		}
	}

	public virtual async Task GrantPermissionsAfterMigration(bool validateByDbCreator = false)
	{
		List<string> permissionsToGrantAfterMigration = await ValidatePermissionsAfterMigration(validateByDbCreator);
		if (permissionsToGrantAfterMigration.Any())
		{
			await GrantPermissionsAsync(permissionsToGrantAfterMigration);
		}
	}

	private async Task GrantPermissionsAsync(List<string> permissionsToGrant)
	{
		// Grants always connect as DbCreator, whatever validateByDbCreator was. The connection
		// string is built once and reused for every script.
		string connectionString = _connectionStringBuilder.BuildConnectionString(_connectionStringParametersProvider.ConnectionStringParameters, "DbCreator", true);
		foreach (string sqlCommandText in permissionsToGrant)
		{
			if (_connectionStringParametersProvider.ConnectionStringParameters.EfCoreProvider == EfCoreProvider.SqlServer)
			{
				// Each script gets a fresh connection. An exception stops the loop, and scripts
				// that ran earlier stay applied.
				await using SqlConnection conn = new(connectionString);
				await conn.OpenAsync();
				await using SqlCommand grantPermissionCommand = new(sqlCommandText, conn);
				int result = await grantPermissionCommand.ExecuteNonQueryAsync();
				_logger.LogInformation($"Granting permissions to database: '{sqlCommandText}' Result={result}");
			}
			else
			{
				// With PostgreSQL this warning is logged once per script, and nothing is executed.
				_logger.LogWarning("Granting permissions to PostgreSql database not supported!");
			}
		}
	}

	/// <summary>
	/// getPermissions picks the before-migration or after-migration list from a provider. It is
	/// called for every provider once while collecting user types, and again for each user type
	/// that gets checked.
	/// </summary>
	private async Task<List<string>> ValidatePermissions(Func<IModuleSqlPermissionProvider, List<IModuleSqlPermission>> getPermissions, bool validateByDbCreator)
	{
		List<string> userTypesForTest = new();
		foreach (IModuleSqlPermissionProvider provider in _moduleSqlPermissionProviders)
		{
			foreach (IModuleSqlPermission permission in getPermissions(provider))
			{
				// Only an explicit false skips a permission; a missing key or a null value keeps
				// it. For example, {"Reader": false} keeps the Reader type out of the collected
				// types, so its permissions are never compared.
				if (_sqlPermissionValidatorOptions.Value.UsersToValidate.TryGetValue(permission.DbUserType, out bool? usersToValidate) && usersToValidate != null && !usersToValidate.Value)
				{
					continue;
				}
				// Keeps the user types unique, in first-seen order.
				if (!userTypesForTest.Any((string ut) => ut == permission.DbUserType))
				{
					userTypesForTest.Add(permission.DbUserType);
				}
			}
		}
		List<IModuleSqlPermission> missingPermissions = new();
		List<SqlPermissionRecord> existingPermissions = new();
		// SecretOwnerSqlUser and DbCreator are collected but never checked, so none of their
		// permissions reach the result.
		foreach (string dbUserType in userTypesForTest.Where((string ut) => ut != "SecretOwnerSqlUser" && ut != "DbCreator"))
		{
			// This lookup sits outside the try, so a user type missing from the configured users
			// aborts the whole validation.
			UserNamePassword currentUser = _usersByType[dbUserType];
			string currentUserName = currentUser.UserName;
			try
			{
				if (_connectionStringParametersProvider.ConnectionStringParameters.EfCoreProvider == EfCoreProvider.SqlServer)
				{
					// Empties every connection pool, so the connections below perform a new login
					// instead of reusing pooled ones.
					SqlConnection.ClearAllPools();
					_logger.LogInformation("Checking permissions for userType=" + dbUserType + ", username=" + currentUserName);
					// With validateByDbCreator the check connects as DbCreator but still queries
					// this type's user name. Otherwise it connects as that user itself.
					string connectionString = _connectionStringBuilder.BuildConnectionString(_connectionStringParametersProvider.ConnectionStringParameters, validateByDbCreator ? "DbCreator" : dbUserType, true);
					// Create user if not exists
					if (!await UserExists(connectionString, _usersByType[dbUserType].UserName))
					{
						// An absent user is recorded as a CreateUserForLogin entry. The permission
						// query still runs and simply returns no rows for that name.
						missingPermissions.Add(new CreateUserForLogin(dbUserType));
					}
					await using SqlConnection connectionToValidate = new(connectionString);
					// The LEFT JOIN yields one row per permission, or a single row with null
					// permission columns when the user has none. Rows for all checked users
					// collect in the same existingPermissions list.
					string text = "SELECT pri.name AS [UserName], \n\t\t\t\t\t\t\t\tpri.type_desc AS [UserType], \n\t\t\t\t\t\t\t\tpermit.permission_name AS [PermissionName],\n\t\t\t\t\t\t\t\tpermit.state_desc AS [PermissionState],\n\t\t\t\t\t\t\t\tpermit.class_desc [Class],\n\t\t\t\t\t\t\t\tobject_name(permit.major_id) AS [ObjectName]\n\t\t\t\t\t\t\t\tFROM sys.database_principals pri\n\t\t\t\t\t\t\t\tLEFT JOIN sys.database_permissions permit ON permit.grantee_principal_id = pri.principal_id\n\t\t\t\t\t\t\t\tWHERE pri.name = @userName AND pri.type_desc = 'SQL_USER'\n\t\t\t\t\t\t\t\tORDER BY object_name(permit.major_id);";
					await using SqlCommand permissionsCommand = new(text, connectionToValidate);
					permissionsCommand.Parameters.AddWithValue("@userName", _usersByType[dbUserType].UserName ?? string.Empty);
					await connectionToValidate.OpenAsync();
					await using (SqlDataReader reader = await permissionsCommand.ExecuteReaderAsync())
					{
						while (await reader.ReadAsync())
						{
							// Each null column maps to null, which the log further down prints as
							// "-".
							existingPermissions.Add(new SqlPermissionRecord
							{
								UserName = ((await reader.IsDBNullAsync(0)) ? null : reader.GetString(0)),
								UserType = ((await reader.IsDBNullAsync(1)) ? null : reader.GetString(1)),
								PermissionName = ((await reader.IsDBNullAsync(2)) ? null : reader.GetString(2)),
								PermissionState = ((await reader.IsDBNullAsync(3)) ? null : reader.GetString(3)),
								Class = ((await reader.IsDBNullAsync(4)) ? null : reader.GetString(4)),
								ObjectName = ((await reader.IsDBNullAsync(5)) ? null : reader.GetString(5))
							});
						}
						await connectionToValidate.CloseAsync();
					}
				}
				else
				{
					_logger.LogWarning("Validating permissions in PostgreSql database not supported!");
				}
			}
			catch (Exception ex)
			{
				// Any failure here, such as a rejected login, is recorded as a missing user, so a
				// CreateUserForLogin script is produced for this type.
				missingPermissions.Add(new CreateUserForLogin(dbUserType));
				_logger.LogError($"Login user error userType={dbUserType}, userName={currentUserName}, exception: {ex}");
			}
			// existingPermissions holds the rows of every user checked so far. IsPermissionSet
			// therefore receives this type's user name alongside them.
			bool missingPermissionsFound = false;
			if (_connectionStringParametersProvider.ConnectionStringParameters.EfCoreProvider == EfCoreProvider.SqlServer)
			{
				foreach (IModuleSqlPermissionProvider permissionProvider in _moduleSqlPermissionProviders)
				{
					using List<IModuleSqlPermission>.Enumerator permissionEnumerator = getPermissions(permissionProvider).Where((IModuleSqlPermission p) => p.DbUserType == dbUserType).ToList().GetEnumerator();
					while (permissionEnumerator.MoveNext())
					{
						IModuleSqlPermission providerPermission = permissionEnumerator.Current;
						if (!providerPermission.IsPermissionSet(existingPermissions, _usersByType[providerPermission.DbUserType].UserName))
						{
							missingPermissionsFound = true;
							// The logged text is the same script that will later be returned for
							// this permission.
							_logger.LogError("Permission not found for " + providerPermission.BuildScript(_connectionStringParametersProvider.ConnectionStringParameters.Database, _usersByType[providerPermission.DbUserType].UserName));
							AddMissingPermissionToList(providerPermission);
						}
					}
				}
			}
			else
			{
				_logger.LogWarning("Checking permissions in PostgreSql database not supported!");
			}
			if (missingPermissionsFound)
			{
				_logger.LogError($"Permissions for userType={dbUserType}, username={currentUserName} are not OK.");
			}
			else
			{
				_logger.LogInformation($"Permissions for userType={dbUserType}, username={currentUserName} are OK.");
			}
			// The continue ends the loop body's statements. AddMissingPermissionToList is a local
			// function, reached only through the call above.
			continue;
			void AddMissingPermissionToList(IModuleSqlPermission providerPermission)
			{
				// Two permissions count as one when user type, name, class, object name and script
				// value all match. A permission required by several providers therefore yields a
				// single script.
				if (!missingPermissions.Any((IModuleSqlPermission p) => p.DbUserType == providerPermission.DbUserType && p.PermissionName == providerPermission.PermissionName && p.PermissionClass == providerPermission.PermissionClass && p.ObjectName == providerPermission.ObjectName && p.ObjectScriptValue == providerPermission.ObjectScriptValue))
				{
					missingPermissions.Add(providerPermission);
				}
			}
		}
		// Existing permissions are logged only when something is missing, as context for the
		// errors above.
		if (missingPermissions.Any())
		{
			if (existingPermissions.Any())
			{
				foreach (SqlPermissionRecord objectExistingPermission in existingPermissions)
				{
					_logger.LogInformation($"Existing permission: UserName={objectExistingPermission.UserName}, UserType={objectExistingPermission.UserType}, PermissionName={objectExistingPermission.PermissionName ?? "-"}, PermissionState={objectExistingPermission.PermissionState ?? "-"}, Class={objectExistingPermission.Class ?? "-"}, ObjectName={objectExistingPermission.ObjectName ?? "-"}");
				}
			}
			else
			{
				_logger.LogInformation("There are no existing permissions before migration for the users.");
			}
		}
		ConnectionStringParameters dbSettings = _connectionStringParametersProvider.ConnectionStringParameters;
		// Each entry becomes a script for the configured database and that type's user name. Order
		// follows detection, so a type's CreateUserForLogin comes before its permissions, and
		// grants run in this order.
		return (from p in missingPermissions
			select p.BuildScript(dbSettings.Database, _usersByType[p.DbUserType].UserName)).ToList();
	}

	/// <summary>
	/// Writes a UTC timestamp comment line followed by each script, joined with CRLF and saved as
	/// UTF-8, replacing any existing file.
	/// </summary>
	public async Task WriteMissingPermissionsToFile(string filename, List<string> missingPermissions)
	{
		List<string> lines = new()
		{
			$"-- Script generated at {DateTime.UtcNow} (UTC)"
		};
		foreach (string missingPermission in missingPermissions)
		{
			lines.Add(missingPermission);
		}
		string script = string.Join("\r\n", lines);
		await File.WriteAllTextAsync(filename, script, Encoding.UTF8);
	}

	/// <summary>
	/// Looks for a principal of type 'S', a SQL user, with this name, compared case-insensitively.
	/// Any returned row means the user exists.
	/// </summary>
	private async Task<bool> UserExists(string connectionString, string userName)
	{
		await using SqlConnection connection = new(connectionString);
		await using SqlCommand userExistsCommand = new($"SELECT 1\n\tFROM [sys].[database_principals]\n    WHERE [type] = N'S' AND [name] COLLATE {USERNAME_COMPARE_COLLATION} = @userName", connection);
		userExistsCommand.Parameters.AddWithValue("@userName", userName ?? string.Empty);
		await connection.OpenAsync();
		await using SqlDataReader reader = await userExistsCommand.ExecuteReaderAsync();
		bool exists = false;
		if (await reader.ReadAsync())
		{
			exists = (int)reader[0] == 1;
		}
		await connection.CloseAsync();
		return exists;
	}
	
}
