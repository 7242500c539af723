/*
 * Serializable exception type that carries only a message.
 */
using System;

namespace AppFrm.Core.Database;
[Serializable()]
public class NoFullTextSearchInstalledException : Exception
{
    public NoFullTextSearchInstalledException(string message) : base(message)
    {
    }

}
