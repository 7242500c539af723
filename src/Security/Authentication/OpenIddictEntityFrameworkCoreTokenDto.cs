namespace AppFrm.Core.Security.Authentication;

using System;

/// <summary>
/// A token tábla adatait tartalmazza, csak a lényeges tulajdonságok
/// </summary>
public class OpenIddictEntityFrameworkCoreTokenDto
{
    public string Id { get; set; }

    public string Subject { get; set; }

    public DateTime ExpirationDate { get; set; }
}
