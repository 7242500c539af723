using AppFrm.Core.Database;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace AppFrm.Tests;

[Collection("app")]
public class CredentialsTests(AppFixture fixture)
{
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
        Assert.True(Run().Result);

        var parameters = fixture.App.Services.GetRequiredService<IConnectionStringParametersProvider>();
        var protectedPassword = parameters.ConnectionStringParameters.Users.Find(u => u.Type == "Default").Password;
        parameters.SetUserPassword("Default", "not a protected password");
        try
        {
            var (result, output) = Run();
            Assert.False(result);
            Assert.Contains("'Default Db user': A jelszó érvénytelen.", output);
            Assert.DoesNotContain("'DbMigrator Db user'", output);
            Assert.Contains("Alkalmazás jelszavainak beállítása: <alkalmazásnév> pw", output);
        }
        finally
        {
            parameters.SetUserPassword("Default", protectedPassword);
        }

        var (otherResult, otherOutput) = Run("start");
        Assert.False(otherResult);
        Assert.Contains("Alkalmazás futtatása: <alkalmazásnév>", otherOutput);
    }
}
