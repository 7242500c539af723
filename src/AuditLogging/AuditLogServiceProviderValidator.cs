using Microsoft.Extensions.Hosting;

namespace AppFrm.Core.AuditLogging
{
    /// <summary>
    /// Hosted service that throws at startup when no service provider has been assigned to the
    /// audit log service provider, which stops the host from starting instead of failing at the
    /// first audit write.
    /// </summary>
    internal class AuditLogServiceProviderValidator: IHostedService
    {
        private readonly IAuditLogServiceProvider _auditLogServiceProvider;
        public AuditLogServiceProviderValidator(IAuditLogServiceProvider auditLogServiceProvider)
        {
            _auditLogServiceProvider = auditLogServiceProvider;
        }
        public Task StartAsync(CancellationToken cancellationToken)
        {
            if (!_auditLogServiceProvider.Initialized)
            {
                throw new InvalidOperationException("The AuditLogServiceProviderValidator is not initialized");
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Nothing to release on shutdown.
        /// </summary>
        public Task StopAsync(CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }
    }
}
