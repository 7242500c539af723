using System;
using System.Collections.Generic;
using AppFrm.Core.Auditing;
using Microsoft.AspNetCore.Identity;

namespace AppFrm.Core.Entities;

public class ApplicationUser : IdentityUser, IAuditableEntity
{
    public ICollection<IdentityUserRole<string>> Roles { get; set; }
    public ICollection<IdentityUserClaim<string>> Claims { get; set; }

    public string CreatedBy { get; set; }
    public string UpdatedBy { get; set; }
    public DateTime CreatedDate { get; set; }
    public DateTime UpdatedDate { get; set; }
}
