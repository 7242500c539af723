/*
 * Stores objects as JSON text files under a configured root folder and reads them back. Both
 * public methods resolve the path through GetFilePath, which checks the inputs and creates the
 * target folder if needed, then use System.Text.Json with default options to convert the data.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using System.Text.Json;
using AppFrm.Core.Abstractions;

namespace AppFrm.Core.Helpers;

public class FileSystemRepository : IFileSystemRepository
{
    private readonly IOptions<FileSettingsOptions> _fileSettingsOptions;

    public FileSystemRepository(IOptions<FileSettingsOptions> fileSettingsOptions, IConfiguration configuration)
    {
        this._fileSettingsOptions = fileSettingsOptions;
    }

    public async Task<T> ReadFromFileAsync<T>(string fileName, string folder = "")
    {
        string filePath = this.GetFilePath(fileName, folder);
        // A missing file gives default(T): null for reference types and the zero value for value
        // types. Because GetFilePath runs first, even a read creates the folder.
        if (!File.Exists(filePath))
        {
            return default;
        }

        string json = await File.ReadAllTextAsync(filePath);
        // Uses default serializer options, so property names must match in case; malformed JSON
        // throws JsonException.
        return JsonSerializer.Deserialize<T>(json);
    }

    public async Task SaveToFileAsync(string fileName, object data, string folder = "")
    {
        string filePath = this.GetFilePath(fileName, folder);

        string json = JsonSerializer.Serialize(data);

        // Overwrites any existing file with the same name.
        await File.WriteAllTextAsync(filePath, json);
    }

    /// <summary>
    /// With root /data, folder x and file a.json, this creates /data/x if it is missing and returns
    /// /data/x/a.json. An empty folder gives /data/a.json.
    /// </summary>
    private string GetFilePath(string fileName, string folder)
    {
        if (string.IsNullOrWhiteSpace(fileName))
        {
            throw new ArgumentException("Missing argument fileName");
        }

        if (string.IsNullOrWhiteSpace(this._fileSettingsOptions.Value.FileSharePath))
        {
            throw new ArgumentException("Missing options FileSharePath");
        }

        string finalFolder = Path.Combine(this._fileSettingsOptions.Value.FileSharePath, folder);

        if (!Directory.Exists(finalFolder))
        {
            // CreateDirectory also creates any missing parent folders.
            Directory.CreateDirectory(finalFolder);
        }

        return Path.Combine(this._fileSettingsOptions.Value.FileSharePath, folder, fileName);
    }
}
