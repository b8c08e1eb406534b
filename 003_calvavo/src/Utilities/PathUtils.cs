using System;
using System.IO;
using ZalraNia.Services.Workspace.Contracts;

namespace ZalraNia.Utilities
{
    /// <summary>
    /// Turns document URIs into local paths.
    /// </summary>
    internal static class PathUtils
    {
        /// <summary>
        /// Resolves the path and tells whether the file is on disk.
        /// </summary>
        public static ScriptPathResolvedAttributes ChkPathIsValid(string filePath)
        {
            return new ScriptPathResolvedAttributes(filePath, File.Exists(filePath));
        }

        /// <summary>
        /// Converts a file:// URI to the local path of the file; other URIs (untitled:, oracle:) stay as they are.
        /// </summary>
        public static ScriptPathResolvedAttributes SimplifyFileURItoPath(string fileUri)
        {
            if (fileUri.StartsWith(Uri.UriSchemeFile + ":", StringComparison.OrdinalIgnoreCase))
            {
                // LocalPath unescapes the URI, so "%20" in the URI becomes a space in the path.
                return ChkPathIsValid(new Uri(fileUri).LocalPath);
            }
            return new ScriptPathResolvedAttributes(fileUri, false);
        }
    }
}
