/*
 * Signals a credential that can't be read; validation prints its message.
 */
namespace AppFrm.Core.Security;

using System;

public class CredentialException : System.Exception
{
    public CredentialException(string message) : base(message)
    {
        
    }
}
