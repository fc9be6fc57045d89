/*
 * Abstract root of the audit-log change tree; every node carries a Name.
 */
namespace Spa.Models
{
    public abstract class AuditLogChange
    {
        public string Name { get; set; } = default!;
    }
}
