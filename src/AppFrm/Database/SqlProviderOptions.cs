namespace AppFrm.Database
{
    using System.Collections.Generic;
    using Microsoft.Extensions.Options;
    using AppFrm.Core.EntityFramework;

    /// <summary>
    /// Settings for choosing the database provider and its migrations assembly.
    /// </summary>
    public class SqlProviderOptions
    {
        public ConnectionStringParameters ConnectionStringParameters { get; set; }

        /// <summary>
        /// EfCoreProvider => csatlakozás alapértelmezett connection stringhez (és a migrációk projektjéhez is) 
        /// ha nincsenek felhasználói felülírások.
        /// 
        /// Az AssemlyNames dictionaryben megmondjuk, hogy az EfCoreProvider mellé, melyik assemlbynév tartozik majd.
        /// </summary>
        public Dictionary<EfCoreProvider, string> AssemblyNames { get; set; }
    }

    /// <summary>
    /// Megvalósítja a IOptions interfészt, de csak a Value propertyt.
    /// A Value tulajdonsága tartalmazza a saját paraméter folyamomon összeállított beállításokat.
    /// </summary>
    public class DesignTimeSqlProviderOptions : IOptions<SqlProviderOptions>
    {
        /// <summary>
        /// Lets settings built outside dependency injection, such as at design time for migrations,
        /// be passed where IOptions is expected.
        /// </summary>
        private readonly SqlProviderOptions _sqlProviderOptions;

        public DesignTimeSqlProviderOptions(SqlProviderOptions sqlProviderOptions) 
            => _sqlProviderOptions = sqlProviderOptions;

        /// <summary>
        /// Returns the same instance on every access, so changes made to it are visible to every
        /// holder.
        /// </summary>
        public SqlProviderOptions Value => _sqlProviderOptions;
    }
}
