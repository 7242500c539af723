using System;
using AppFrm.Core.Auditing;
using AppFrm.Core.FileDownloadTokens;

namespace AppFrm.Core.Entities;

/// <summary>
/// A single-use download token; its Id is the token itself.
/// </summary>
public class FileDownloadToken : IAuditableEntity
{
    public Guid Id { get; set; }
    public FileDownloadTokenStatus Status { get; set; }
    public string UsedBy { get; set; }
    public string UserId { get; set; }
    public string TokenParameters { get; set; }
    public DateTime ExpiresAt { get; set; }

    public string CreatedBy { get; set; }
    public string UpdatedBy { get; set; }
    public DateTime CreatedDate { get; set; }
    public DateTime UpdatedDate { get; set; }
}
