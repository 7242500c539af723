/*
 * Entity fields recording who created and last updated it, and when.
 */
using System;

namespace AppFrm.Core.Auditing;

public interface IAuditableEntity
{
    string CreatedBy { get; set; }

    string UpdatedBy { get; set; }

    DateTime CreatedDate { get; set; }

    DateTime UpdatedDate { get; set; }
}
