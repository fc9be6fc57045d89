/*
 * Audit-log leaf holding a previous and a new value, both optional strings.
 */
namespace Spa.Models
{
    public class AuditLogPrimitive : AuditLogChange
    {
        public string? PreviousValue { get; set; }
        public string? NewValue { get; set; }
    }
}
