// Stand-in for the DevExtreme.AspNet.Data package (not served here): paging by Skip and Take, the
// one part of the load options that the status providers hand on.
using System.Collections;

namespace DevExtreme.AspNet.Data;

public class DataSourceLoadOptionsBase
{
    public int Skip { get; set; }

    /// <summary>
    /// 0 takes every row from Skip on.
    /// </summary>
    public int Take { get; set; }
}

public class LoadResult
{
    public IEnumerable Data { get; set; }

    public int TotalCount { get; set; }
}

public static class DataSourceLoader
{
    /// <summary>
    /// Returns the page of the source that Skip and Take name, with the count of the whole source.
    /// </summary>
    public static LoadResult Load<T>(IEnumerable<T> source, DataSourceLoadOptionsBase loadOptions)
    {
        var rows = source.ToList();
        var page = rows.Skip(loadOptions.Skip);
        return new LoadResult
        {
            Data = (loadOptions.Take > 0 ? page.Take(loadOptions.Take) : page).ToList(),
            TotalCount = rows.Count
        };
    }
}
