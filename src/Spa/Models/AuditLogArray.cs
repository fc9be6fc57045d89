/*
 * Adds nothing to AuditLogObject; it exists as a distinct type in the audit-log change tree.
 */
namespace Spa.Models
{
    public class AuditLogArray : AuditLogObject
    {
        public AuditLogArray()
            : base()
        {
        }
    }
}
