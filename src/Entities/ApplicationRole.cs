using System;
using System.Collections.Generic;
using AppFrm.Core.Auditing;
using Microsoft.AspNetCore.Identity;

namespace AppFrm.Core.Entities;

public class ApplicationRole : IdentityRole, IAuditableEntity
{
    public ICollection<IdentityUserRole<string>> Users { get; set; }
    public ICollection<IdentityRoleClaim<string>> Claims { get; set; }

    public string CreatedBy { get; set; }
    public string UpdatedBy { get; set; }
    public DateTime CreatedDate { get; set; }
    public DateTime UpdatedDate { get; set; }
}
