namespace AppFrm.Core.EntityFramework;

/// <summary>
/// One database user of a connection entry, found by its Type (e.g. Default, DbMigrator).
/// </summary>
public class UserNamePassword
{
    public string Type { get; set; }

    public string UserName { get; set; }

    public string Password { get; set; }

    public bool IntegratedSecurity { get; set; }
}
