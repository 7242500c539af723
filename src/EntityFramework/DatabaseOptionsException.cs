/*
 * A serializable exception type for database option errors, with the usual parameterless, message,
 * message-plus-inner and serialization constructors.
 */
using System;
using System.Runtime.Serialization;

namespace AppFrm.Core.EntityFramework;

[Serializable]
public class DatabaseOptionsException : Exception
{
    public DatabaseOptionsException()
    {
    }

    public DatabaseOptionsException(string message) : base(message)
    {
    }

    public DatabaseOptionsException(string message, Exception inner) : base(message, inner)
    {
    }

    protected DatabaseOptionsException(
        SerializationInfo info,
        StreamingContext context) : base(info, context)
    {
    }
}
