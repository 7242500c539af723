/*
 * Holds a credential's id, protection purpose and optional reader of its stored protected
 * password.
 */
namespace AppFrm;

using System;

public class Credential
{
    public string Id { get; set; }

    public Func<IServiceProvider, Credential, string> PasswordReader { get; set; }

    public string Purpose { get; set; }
}
