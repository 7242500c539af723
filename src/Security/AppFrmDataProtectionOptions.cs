namespace AppFrm.Core.Security;

using Microsoft.AspNetCore.DataProtection;

public class AppFrmDataProtectionOptions
{
    public string ApplicationName { get; set; }

    /// <summary>
    /// Muszáj különböző alkalmazásokra megadni a keressűmappát, mert különböző kulcsokal kriptolunk.
    /// </summary>
    public string KeyFolderName { get; set; }

    /// <summary>
    /// Outer data protection purpose; changing it makes earlier protected passwords unreadable.
    /// </summary>
    public string TopLevelPurpose { get; set; }

    /// <summary>
    /// When true, the key ring is protected with the certificate named below.
    /// </summary>
    public bool ProtectByCertificate { get; set; }

    public string ProtectorCertificateFileName { get; set; }

    public string ProtectorCertificatePassword { get; set; }
}
