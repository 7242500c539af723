/*
 * Writes audit entries through Audit.NET's static AuditScope.Log. The detailed overload serializes
 * the optional payload to JSON, fills in the current user's id when none is passed, and logs an
 * event whose custom fields are the user, caller, correlation id, UTC time and message. The short
 * overload takes the user id from the identity's "sub" claim and passes a null message. Any
 * exception inside the detailed overload is caught and logged as critical, so a failed audit write
 * does not reach the caller.
 */
using System.Runtime.CompilerServices;
using System.Security.Claims;
using Microsoft.Extensions.Logging;
using Audit.Core;
using AppFrm.Core.EntityFramework;
using AppFrm.Core.User;
using Newtonsoft.Json;

namespace AppFrm.Core.AuditLogging
{
    public class AuditLogService : IAuditLogService
    {
        private readonly IDomainSpecificDbContextFactory<ICoreDbContext> _dbContextFactory;
        private readonly ICurrentUserProvider? _currentUserProvider;
        private readonly ILogger<AuditLogService> _logger;

        public AuditLogService(IDomainSpecificDbContextFactory<ICoreDbContext> dbContextFactory,
            ICurrentUserProvider? currentUserProvider,
            ILogger<AuditLogService> logger)
        {
            _dbContextFactory = dbContextFactory;
            _currentUserProvider = currentUserProvider;
            _logger = logger;
        }
        
        public void CreateLog(AuditLogEventType eventType,
            string? message,
            string? currentUserId,
            object? data = null,
            int correlationID = 0,
            [CallerMemberName] string? callerMethod = null)
        {
            try
            {
                string? json = data == null 
                    ? null 
                    : JsonConvert.SerializeObject(data);
                // An id the caller passed is kept; only a null id falls back to the provider, and
                // it stays null if there is no provider.
                currentUserId ??= _currentUserProvider?.UserId;
                // These property names become the custom fields that the columns of the audit data
                // provider read by name, so renaming one breaks that mapping.
                Audit.Core.AuditScope.Log(eventType.ToString(), new
                {
                    AspNetUsers_Id = currentUserId,
                    CallerMethod = callerMethod,
                    CorrelationID = correlationID,
                    Data = json,
                    InsertedDate = DateTime.UtcNow,
                    Message = message,

                });
            }
            catch (Exception e)
            {
                _logger.LogCritical(exception: e, message: "Audit log fatal exception: " + e.Message);
            }
        }
        public void CreateLog(AuditLogEventType eventType,
            object? data = null,
            int correlationID = 0,
            [CallerMemberName] string? callerMethod = null)
        {
            // use current user claims identity
            var claimsIdentity = _currentUserProvider?.User?.Identity as ClaimsIdentity;
            var claim = claimsIdentity?.FindFirst("sub");
            var userId = claim?.Value.Trim();
            // If there is no ClaimsIdentity or no "sub" claim, userId is null and the detailed
            // overload falls back to _currentUserProvider.UserId.
            CreateLog(eventType, null, userId, data, correlationID, callerMethod);
        }
    }
}
