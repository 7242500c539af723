/*
 * Stores an object in a named file, optionally under a folder, and reads it back as T.
 */
namespace AppFrm.Core.Abstractions;

public interface IFileSystemRepository
{
    Task SaveToFileAsync(string fileName, object data, string folder = "");

    Task<T> ReadFromFileAsync<T>(string fileName, string folder = "");
}
