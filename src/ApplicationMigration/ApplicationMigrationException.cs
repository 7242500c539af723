/*
 * Exception for failures in application migrations, offering the standard constructors:
 * parameterless, with a message, with a message and an inner exception, and the protected
 * serialization constructor.
 */
using System.Runtime.Serialization;

namespace AppFrm.Core.ApplicationMigration;

[Serializable]
public class ApplicationMigrationException : Exception
{
    public ApplicationMigrationException()
    {
    }

    public ApplicationMigrationException(string message)
        : base(message)
    {
    }

    public ApplicationMigrationException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    protected ApplicationMigrationException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}
