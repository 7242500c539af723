/*
 * Runs CredentialsManager.ReadEncryptValidateCredentials against the fixture's services while
 * capturing console output, checking that a run with no arguments validates the stored protected
 * passwords and reports invalid ones, and that another argument is refused with usage text. A
 * second test builds data protection from in-memory settings with a self-signed certificate and
 * checks that the key file it writes is encrypted.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using AppFrm.Core.Database;
using AppFrm.Core.Module;
using AppFrm.Core.Security;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace AppFrm.Tests;

[Collection("app")]
public class CredentialsTests(AppFixture fixture)
{
    /// <summary>
    /// Console.Out is process-wide, so it is swapped for a writer and restored in finally even if
    /// the call throws.
    /// </summary>
    private (bool Result, string Output) Run(params string[] args)
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try
        {
            return (new CredentialsManager(fixture.App.Services, CredentialsManager.BuildDbCredentials()).ReadEncryptValidateCredentials(args), output.ToString());
        }
        finally
        {
            Console.SetOut(console);
        }
    }

    [Fact]
    public void StartChecksTheProtectedPasswords()
    {
        // With the fixture's protected passwords, the run with no arguments succeeds.
        Assert.True(Run().Result);

        var parameters = fixture.App.Services.GetRequiredService<IConnectionStringParametersProvider>();
        var protectedPassword = parameters.ConnectionStringParameters.Users.Find(u => u.Type == "Default").Password;
        // A plain value that isn't in protected form makes validation of Default fail.
        parameters.SetUserPassword("Default", "not a protected password");
        try
        {
            var (result, output) = Run();
            Assert.False(result);
            Assert.Contains("'Default Db user': A jelszó érvénytelen.", output);
            // The DbMigrator password, still valid, is not named in the output.
            Assert.DoesNotContain("'DbMigrator Db user'", output);
            Assert.Contains("Alkalmazás jelszavainak beállítása: <alkalmazásnév> pw", output);
        }
        finally
        {
            // Restored so later tests in the collection can still connect as Default.
            parameters.SetUserPassword("Default", protectedPassword);
        }

        // An argument other than the password command is refused, and the output shows how to run
        // the application.
        var (otherResult, otherOutput) = Run("start");
        Assert.False(otherResult);
        Assert.Contains("Alkalmazás futtatása: <alkalmazásnév>", otherOutput);
    }

    [Fact]
    public void SettingsWithProtectByCertificateProtectTheKeysWithTheCertificate()
    {
        // A folder of its own, so the test finds exactly one key file.
        var folder = Directory.CreateTempSubdirectory("appfrm-keys").FullName;
        using var rsa = RSA.Create(2048);
        using var certificate = new CertificateRequest("CN=AppFrm", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddDays(1));
        // The file name and password match the ProtectorCertificate settings below.
        File.WriteAllBytes(Path.Combine(folder, "keys.pfx"), certificate.Export(X509ContentType.Pfx, "jelszo"));
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["DataProtection:KeyFolderName"] = folder,
            ["DataProtection:TopLevelPurpose"] = "AppFrm.DatabasePasswords",
            ["DataProtection:ProtectByCertificate"] = "true",
            ["DataProtection:ProtectorCertificateFileName"] = Path.Combine(folder, "keys.pfx"),
            ["DataProtection:ProtectorCertificatePassword"] = "jelszo"
        }).Build();
        var services = new ServiceCollection();
#pragma warning disable CS0618
        // Suppresses the obsolete-member warning for this call.
        services.AddApplicationFrameworkDataProtection(configuration, false);
#pragma warning restore CS0618

        using var provider = services.BuildServiceProvider();
        // The first Protect creates a key; the encryptedSecret element in its XML shows the key
        // was encrypted at rest with the certificate.
        provider.GetRequiredService<IAppFrmDataProtectionService>().Protect("appfrm", "Default");
        Assert.Contains("encryptedSecret", File.ReadAllText(Assert.Single(Directory.GetFiles(folder, "key-*.xml"))));
        Directory.Delete(folder, true);
    }
}
