using System;

namespace AppFrm.Core.Entities;

public class AuditLog
{
    public int Id { get; set; }
   
    /// <summary>
    /// Ez a mező arra szolgál, hogy előfordulhat, hogy az utána bejövő eseményel nem tudjuk felvenni bedobni, mert az biztonságosabb lehet. Ilyen esetben ez a mező azonnal be kell, hogy dobja az eventet.
    /// </summary>
    public DateTime InsertedDate { get; set; }
    public string EventType { get; set; }
    public string AspNetUsers_Id { get; set; }
   
    /// <summary>
    /// Group code for multiple operations
    /// </summary>
    public int CorrelationID { get; set; }
    public string CallerMethod { get; set; }
    
    /// <summary>
    /// jsonb
    /// </summary>
    public string Data { get; set; }
    public string Message { get; set; }
}
