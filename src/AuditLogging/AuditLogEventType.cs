/*
 * Wraps an audit event type name in an immutable value that can only be made through Create;
 * ToString returns the name.
 */
namespace AppFrm.Core.AuditLogging
{
    public sealed class AuditLogEventType
    {
        private readonly string value;
        public static AuditLogEventType Create(string value)
        {
            return new AuditLogEventType(value);
        }
        private AuditLogEventType(string value)
        {            
            this.value = value;
        }
        public override string ToString()
        {
            return value;
        }

    }
}
