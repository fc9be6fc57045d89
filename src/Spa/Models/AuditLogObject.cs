/*
 * Audit-log node that nests further changes of any kind under Children.
 */
using System.Collections.Generic;

namespace Spa.Models
{
    public class AuditLogObject : AuditLogChange
    {
        public IList<AuditLogChange>? Children { get; set; } = default!;
    }
}
