/*
 * Runs the console side of credential setup. It either prompts for each credential's password and
 * prints the protected form, or checks that every stored protected password can be unprotected
 * under its credential's purpose. ReadEncryptValidateCredentials chooses the mode from the
 * command-line arguments. It returns true only when no arguments were given and validation passed.
 * Validation passes at once unless the registered IConnectionStringBuilder is a
 * ProtectedPasswordConnectionStringBuilder. BuildDbCredentials supplies three database credentials
 * whose readers look up the password by user type.
 */
namespace AppFrm;

using System;
using System.Collections.Generic;
using AppFrm.Core.Database;
using AppFrm.Core.EntityFramework;
using AppFrm.Core.Security;
using Microsoft.Extensions.DependencyInjection;

public class CredentialsManager
{
    private readonly IServiceProvider _serviceProvider;

    private readonly IAppFrmDataProtectionService _appFrmDataProtectionService;

    private readonly List<Credential> _credentials;

    public CredentialsManager(IServiceProvider serviceProvider, List<Credential> credentials)
    {
        _serviceProvider = serviceProvider;
        // Resolved once here, so the protection service must be registered before the manager is
        // built; GetRequiredService throws otherwise.
        _appFrmDataProtectionService = serviceProvider.GetRequiredService<IAppFrmDataProtectionService>();
        _credentials = credentials;
    }

    public void ReadAndEncryptCredentials()
    {
        foreach (var credential in _credentials)
        {
            // Protected under the credential's Purpose; ValidateCredentials must later unprotect
            // with the same Purpose, or the value reads as invalid.
            var password = ReadPassword($"Írd be a jelszót a '{credential.Id}'-nak: ");
            var protectedPassword = _appFrmDataProtectionService.Protect(password, credential.Purpose);
            Console.WriteLine($"Kódolt jelszó: {protectedPassword}");
            Console.WriteLine();
        }
    }

    /// <summary>
    /// Reads keys with interception on, so nothing is echoed. Backspace drops the last character,
    /// other control keys are ignored, and Enter ends the line. Typing a, b, Backspace, c, Enter
    /// yields "ac". Blank or whitespace-only input is rejected and the prompt repeats.
    /// </summary>
    private string ReadPassword(string passwordMessage)
    {
        string password;
        do
        {
            // Reset on every retry so characters from a rejected attempt are not kept.
            password = string.Empty;
            Console.Write(passwordMessage);
            ConsoleKey key;
            do
            {
                var keyInfo = Console.ReadKey(true);
                key = keyInfo.Key;
                if (key == ConsoleKey.Backspace && password?.Length > 0)
                {
                    password = password[..^1];
                }
                else if (!char.IsControl(keyInfo.KeyChar))
                {
                    password += keyInfo.KeyChar;
                }
            } while (key != ConsoleKey.Enter);
            // Ends the prompt line, since the typed keys were not echoed.
            Console.WriteLine();
            if (string.IsNullOrWhiteSpace(password))
            {
                Console.WriteLine("A megadott jelszó üres string, kérlek adj meg új jelszót!");
            }
        } while (string.IsNullOrWhiteSpace(password));

        return password;
    }

    /// <summary>
    /// Checks every credential and prints each failure instead of stopping at the first, so one run
    /// lists all problems; returns true only if none failed.
    /// </summary>
    public bool ValidateCredentials()
    {
        if (_serviceProvider.GetRequiredService<IConnectionStringBuilder>() is not ProtectedPasswordConnectionStringBuilder)
        {
            return true;
        }

        var allValid = true;
        foreach (var credential in _credentials)
        {
            // A credential with no reader cannot be checked and counts as invalid.
            if (credential.PasswordReader is null)
            {
                Console.WriteLine($"'{credential.Id}': Nincsen definiálva jelszóvalidátor.");
                allValid = false;
            }
            else
            {
                string protectedPassword;
                try
                {
                    // Only CredentialException is turned into a reported failure; any other
                    // exception from the reader propagates out.
                    protectedPassword = credential.PasswordReader.Invoke(_serviceProvider, credential);
                }
                catch (CredentialException e)
                {
                    Console.WriteLine($"'{credential.Id}': {e.Message}");
                    allValid = false;
                    continue;
                }

                // Only success matters here; the decrypted text is discarded.
                if (!_appFrmDataProtectionService.TryUnprotect(protectedPassword, credential.Purpose, out _))
                {
                    Console.WriteLine($"'{credential.Id}': A jelszó érvénytelen.");
                    allValid = false;
                }
            }
        }

        return allValid;
    }

    public bool ReadEncryptValidateCredentials(string[] args)
    {
        var result = true;
        if (args.Length == 0)
        {
            if (!ValidateCredentials())
            {
                Console.WriteLine();
                PrintUsage();
                result = false;
            }
        }
        else if (args.Length == 1 && args[0] == "pw")
        {
            ReadAndEncryptCredentials();
            // Returns false after printing the protected passwords, so the caller does not go on
            // starting the application.
            result = false;
        }
        else
        {
            PrintUsage();
            result = false;
        }

        return result;
    }

    private static void PrintUsage()
    {
        Console.WriteLine("Alkalmazás futtatása: <alkalmazásnév>");
        Console.WriteLine("Alkalmazás jelszavainak beállítása: <alkalmazásnév> pw");
        Console.WriteLine("Alkalmazás jelszavainak beállítása dockerből: docker run -it <alkalmazásimagenév> pw");
    }

    /// <summary>
    /// Each Purpose must equal the Type of a user in the connection string parameters, or reading
    /// the password throws and the validation reports it as a failure.
    /// </summary>
    public static List<Credential> BuildDbCredentials() => 
        [
            new Credential { Id = "Default Db user", Purpose = "Default", PasswordReader = BuildOneDbCredential },
            new Credential { Id = "DbMigrator Db user", Purpose = "DbMigrator", PasswordReader = BuildOneDbCredential },
            new Credential { Id = "DataContainerManager Db user", Purpose = "DataContainerManager", PasswordReader = BuildOneDbCredential }
        ];

    /// <summary>
    /// Returns the first user whose Type equals the Purpose; with no match it throws
    /// CredentialException, which ValidateCredentials reports as that credential's failure.
    /// </summary>
    private static string BuildOneDbCredential(IServiceProvider services, Credential credential)
    {
        // A BuildDbCredentials()-ben létrehozott credentialoknak a Purpose tulajdonságukat egyeztetni kell a UserNamePassword.Type tulajdonsággal
        var userNamePassword = services.GetRequiredService<IConnectionStringParametersProvider>().ConnectionStringParameters.Users.Find(u => u.Type == credential.Purpose) 
            ?? throw new CredentialException($"Nem található a '{credential.Purpose}' típusú felhasználó.");
        return userNamePassword!.Password;
    }
}
