/*
 * Maps a column type to a provider's data type name, and tests whether a given name matches.
 */
namespace AppFrm.Core.EntityFramework.ColumnType;

public interface IColumnType
{
    string ToProviderType(EfCoreProvider efCoreProvider);

    bool IsProviderType(EfCoreProvider efCoreProvider, string dataType);
}
