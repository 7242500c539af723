namespace AppFrm.Hubs;

using Microsoft.AspNetCore.SignalR;
using AppFrm.Core.Account;

/// <summary>
/// SignalR's user id is the "sub" claim, the same id that CurrentUserProvider gives.
/// </summary>
public class SubjectUserIdProvider : IUserIdProvider
{
    public string GetUserId(HubConnectionContext connection) => Utilities.GetUserId(connection.User);
}
