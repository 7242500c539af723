/*
 * Writes audit log entries for an event type, with an optional message, user id, data and
 * correlation id, which defaults to 0. When no caller name is given, CallerMemberName supplies the
 * calling member's name.
 */
using System.Runtime.CompilerServices;

namespace AppFrm.Core.AuditLogging;

public interface IAuditLogService
{
    void CreateLog(AuditLogEventType eventType, string message = null, string currentUserId = null, object data = null, int correlationID = 0, [CallerMemberName] string callerMethod = null);

    void CreateLog(AuditLogEventType eventType, object data = null, int correlationID = 0, [CallerMemberName] string callerMethod = null);
}
