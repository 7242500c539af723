/*
 * Serializable exception type that carries only a message.
 */
using System;

namespace AppFrm.Core.Database;
[Serializable()]
public class ApplicationDatabaseInitializerException : Exception
{
    public ApplicationDatabaseInitializerException(string message) : base(message)
    {
    }
}
