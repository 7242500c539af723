using System;
using System.Runtime.Serialization;

namespace AppFrm.Core.EntityFramework;

/// <summary>
/// Thrown by ProtectedPasswordConnectionStringBuilder when a stored password cannot be unprotected.
/// </summary>
[Serializable]
internal class PasswordDecryptionException : Exception
{
    public PasswordDecryptionException()
    {
    }

    public PasswordDecryptionException(string message) : base(message)
    {
    }

    public PasswordDecryptionException(string message, Exception innerException) : base(message, innerException)
    {
    }

    protected PasswordDecryptionException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
}
