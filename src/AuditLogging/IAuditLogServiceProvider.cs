/*
 * Holds the service provider used for audit logging and whether it is initialized.
 */
using System;

namespace AppFrm.Core.AuditLogging;

public interface IAuditLogServiceProvider
{
    IServiceProvider ServiceProvider { get; set; }
    bool Initialized { get; }
}
