using System;

namespace AppFrm.Core.Entities;

/// <summary>
/// Ez a tábla csak arra szolgál, hogy meggátolja a kétszeresen migráció elvégzését más programok használatával.
/// Jelenleg ugyanis, ha fejlesztés során is próbáljuk ki az aktuális migrátor.exe-t, akkor nem fogja tudni elfogadni, hogyha már korábban elvégeztük a migrációt.
/// </summary>
public class ApplicationMigrationHistoryItem
{
    /// <summary>
    /// Key of the history row; several rows may share one ApplicationMigrationType.
    /// </summary>
    public Guid Id { get; set; }
    
    /// <summary>
    /// In example AppFrmMigration, MyProjectLevel0Migration
    /// </summary>
    public string ApplicationMigrationType { get; set; }
    
    /// <summary>
    /// In example: 1.16 AppFrm migration
    /// </summary>
    public string Description { get; set; }
    /// <summary>
    /// Records when the application-level migration was applied.
    /// </summary>
    public DateTime AppliedAt { get; set; }
}
