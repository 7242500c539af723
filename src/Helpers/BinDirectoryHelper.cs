/*
 * Returns the directory that holds the entry assembly's file.
 */
using System.Reflection;

namespace AppFrm.Core.Helpers;

public static class BinDirectoryHelper
{
	public static string? GetBinDirectory()
	{
		return Path.GetDirectoryName(Assembly.GetEntryAssembly()!.Location);
	}
}
