/*
 * Builds a module's folder path under a file share, creates any missing folders on disk and
 * returns the deepest one.
 */
using System;
using System.IO;

namespace AppFrm.Core.Module
{
    public static class ModuleHelper
    {

        public static string BuildAndEnsureModuleDirectory(string fileShareBasePath, string moduleBasePath, string directory)
        {
            if (string.IsNullOrWhiteSpace(fileShareBasePath))
            {
                throw new ArgumentException("fileShareBasePath is null or whitespace.", "fileShareBasePath");
            }

            var baseDirectoryOfModule = Path.Combine(fileShareBasePath, moduleBasePath);
            if (!Directory.Exists(baseDirectoryOfModule))
            {
                Directory.CreateDirectory(baseDirectoryOfModule);
            }
            // A null directory returns the module base folder itself. Combining share, Reports and
            // Exports returns the Exports folder inside share/Reports. An empty string ends at the
            // base path too, since Path.Combine ignores empty parts.
            if (directory != null)
            {
                var directoryToBuild = Path.Combine(baseDirectoryOfModule, directory);
                if (!Directory.Exists(directoryToBuild))
                {
                    Directory.CreateDirectory(directoryToBuild);
                }
                return directoryToBuild;

            }
            return baseDirectoryOfModule;
        }


    }
}
