using System.Collections.Generic;

namespace AppFrm.Core.EntityFramework;

/// <summary>
/// Ez az information amiből felépíthető a database kapcsolati string, de jelszó nélkül!
/// </summary>
/// <remarks>
/// Azért jelszó nélkül, mert a jelszó később fog csak felépülni.
/// Ez mindenféle mlm műveletnél egy jó kiindulási állapot, ahol már minden adva van, ami megadható, de a bizalmas információt (jelszó) még nem tartalmazza.
/// 
/// El lehet dönteni, hogy milyen context számára legyen felépítve, mivel belül minden ConnectionStringParameters-nak van egy listája, ami a felhasználók jelszavait is, típusaikkal együtt tartalmazza (Ettől még egyelőre nincs jelszavak)
/// </remarks>
public class ConnectionStringParameters
{
    /// <summary>
    /// Identifies this entry within DatabaseOptions.ConnectionStrings.
    /// </summary>
    public string ConnectionStringName { get; set; }

    /// <summary>
    /// Az adatbázis provider típusa (pl. PostgreSQL vagy Microsoft SQL)
    /// </summary>
    public EfCoreProvider EfCoreProvider { get; set; }

    /// <summary>
    /// Az adatbázis szerverének címe.
    /// </summary>
    public string Server { get; set; }

    /// <summary>
    /// Az adatbázis szerver portja.
    /// </summary>
    public int? Port { get; set; }

    /// <summary>
    /// A csatlakozó adatbázis neve.
    /// </summary>
    public string Database { get; set; }

    /// <summary>
    /// Gépészeti fenntatások.
    /// Misc pl. ilyen lesz: Connection Timeout=60 (másodpercben)
    /// Integrated Security=false; Encrypt=false; Trust Server Certificate=false; Application Intent=ReadWrite; 
    /// </summary>
    public string Misc { get; set; }

    /// <summary>
    /// A felhasználóneveket és jelszavakat tartalmazó lista.
    /// A felhasználók nem konkrét nevekkel lesznek megadva, hanem csoportosan, mint pl. Owner,Reader,Writer,Executer,Migrator, SuperUser, CachedTable, Report stb..
    /// </summary>
    public List<UserNamePassword> Users { get; set; }
}
