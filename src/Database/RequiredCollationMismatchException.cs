/*
 * Serializable exception that DatabaseCollationValidator throws when columns differ from the
 * required collation; its message lists each mismatched table, column and collation. It offers the
 * usual constructors, including the one used for deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace AppFrm.Core.Database;

[Serializable()]
public class RequiredCollationMismatchException : Exception
{
    public RequiredCollationMismatchException()
    {
    }

    public RequiredCollationMismatchException(string message)
        : base(message)
    {

    }

    public RequiredCollationMismatchException(string message, Exception innerException)
        : base(message, innerException)
    {

    }

    protected RequiredCollationMismatchException(SerializationInfo info, StreamingContext context) : base(info, context)
    {

    }
}
