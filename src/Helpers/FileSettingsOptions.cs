/*
 * Root folder for FileSystemRepository; a blank value makes every read and write throw.
 */
namespace AppFrm.Core.Helpers;

public class FileSettingsOptions
{
    public string FileSharePath { get; set; }
}
