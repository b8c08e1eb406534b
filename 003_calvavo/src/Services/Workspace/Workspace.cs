using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using ZalraNia.Infrastructure;
using ZalraNia.Localization;
using ZalraNia.Services.Workspace.Contracts;
using ZalraNia.Utilities;

namespace ZalraNia.Services.Workspace
{
    /// <summary>
    /// A class for managing the files open in the editor and caching their contents in memory
    /// </summary>
    public class Workspace: IDisposable
    {
        #region Private Fields

        private const string EscapeCharacter = "~";
        /// <summary>
        /// Removes a backtick only when a space, '[' or ']' follows; the lookahead keeps that
        /// character. For example, "a` b" becomes "a b".
        /// </summary>
        private const string UnEscapePathRegex = @"`(?=[ \[\]])";
        private const string VSCodeColonEscapeString = "%3A/";
        private const string ColonWithForwardSlash = ":/";

        /// <summary>
        /// Regex to extract the scheme from an URI.This uri pattern is defined in RFC 3986.
        /// </summary>
        private const string SchemeExtractionPattern = @"^([a-z][a-z0-9+.-]*):";

        // Supported Uri scheme - Note: These entries should be all lower case. 
        private const string UntitledScheme = "untitled";
        private const string FileScheme = "file";
        private const string OracleScheme = "oracle";
        /// <summary>
        /// The set ignores case, but the scheme pattern only admits lower case letters, so "FILE:"
        /// yields no scheme and is not supported.
        /// </summary>
        private static readonly HashSet<string> SupportedUriSchemes = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { UntitledScheme, FileScheme, OracleScheme };

        #endregion

        /// <summary>
        /// Gets or sets the base path of the current workspace. 
        /// At this point, this corresponds to the folder opened in VSCode.
        /// </summary>
        public string WorkspacePath { get; set; }

        /// <summary>
        /// The open files, keyed by their lower case path.
        /// </summary>
        private readonly Dictionary<string, PLSQLScriptFile> workspaceFiles = new Dictionary<string, PLSQLScriptFile>();

        /// <summary>
        /// Default constructor
        /// </summary>
        public Workspace()
        {
        }


        #region Public methods
        /// <summary>
        /// Unlike GetExistingFile and AddFileToWorkspaceIfNeeded, the scheme is not checked here. A
        /// string that is not a file URI is looked up by its lower case form as it stands.
        /// </summary>
        public bool ContainsFile(string filePath)
        {
            Validator.IsStringNotNullOrEmpty("filePath", filePath);

            string uri = SimplifyFileURItoPath(filePath).LowercaseFilePath;
            PLSQLScriptFile scriptFile;
            return workspaceFiles.TryGetValue(uri, out scriptFile);
        }

        /// <summary>
        /// Get an existing ScriptFile that is being tracked by the workspace if it exists
        /// </summary>
        /// <param name="filePath">The URI of the file, which for file:// URIs may be a relative path</param>
        /// <returns>A ScriptFile, or null if the file doesn't exist in the workspace</returns>
        public virtual PLSQLScriptFile GetExistingFile(string filePath)
        {
            Logger.Log("Trying to retrieve an existing file from the workspace manager", "GetExistingFile");
            PLSQLScriptFile scriptFile = null;

            Validator.IsStringNotNullOrEmpty("filePath", filePath);

            // first, resolve the file URI and convert it to an absolute file path
            if (IsUriSchemeSupported(filePath))
            {
                var pathResolveAttribs = this.SimplifyFileURItoPath(filePath);
                string keyUri = pathResolveAttribs.LowercaseFilePath;

                // attempt to retrieve the file from the dictionary, return null if it doesn't exist
                if (!this.workspaceFiles.TryGetValue(keyUri, out scriptFile))
                {
                    // Note: This happens sometimes, reason is not understood
                    Logger.Warning("File is not found in workspace:" + pathResolveAttribs.LocalFilePath, "GetExistingFile");
                }
            }
            Logger.Log("Existing file retrieved from Workspace Manager", "GetExistingFile");
            return scriptFile;
        }

        /// <summary>
        /// Add a new ScriptFile to the workspace, if the file doesn't already exist
        /// </summary>
        /// <param name="filePath">The path at which the script resides</param>
        /// <param name="initialBuffer">If the file is not on disk, the contents that the file should have</param>
        /// <returns>A new ScriptFile if the file didn't exist, the existing ScriptFile otherwise</returns>
        public PLSQLScriptFile AddFileToWorkspaceIfNeeded(string filePath, string initialBuffer)
        {
            Logger.Log("Adding a file in Workspace", "AddFileToWorkspaceIfNeeded");
            PLSQLScriptFile newFile = null;

            Validator.IsStringNotNullOrEmpty("filePath", filePath);

            // first make sure the file exists if it has to be on disk.
            if (IsUriSchemeSupported(filePath))
            {
                var pathResolveAttribs = this.SimplifyFileURItoPath(filePath);
                string keyUri = pathResolveAttribs.LowercaseFilePath;
                // An existing entry is returned as it is and initialBuffer is ignored. The didOpen
                // handler reapplies the text itself.
                if (!this.workspaceFiles.TryGetValue(keyUri, out newFile))
                {
                    // The local path goes to FilePath and the original string to FileUri. The
                    // file's Id equals keyUri because both lower case the same local path.
                    newFile = new PLSQLScriptFile(pathResolveAttribs.LocalFilePath, filePath, initialBuffer, pathResolveAttribs.FileResidesOnDisk);
                    this.workspaceFiles.Add(keyUri, newFile);
                    Logger.Log("Created a new file and added it to workspace in memory.", "AddFileToWorkspaceIfNeeded");
                }
            }
            Logger.Log("Finished adding a file in Workspace", "AddFileToWorkspaceIfNeeded");
            return newFile;
        }

        /// <summary>
        /// Removes the given file from the list of opened files. It is up to the caller
        /// to perform any relevant cleanup on the file.
        /// </summary>
        /// <param name="scriptFile">The script to remove from the list of opened files</param>
        public void CloseFile(PLSQLScriptFile scriptFile)
        {
            Logger.Log("Removing a file from Workspace Manager", "CloseFile");
            Validator.IsParamNotNull("scriptFile", scriptFile);   // value can't be null as this method not called when script doesn't exist
            // Removing a key that is not present does nothing.
            this.workspaceFiles.Remove(scriptFile.Id);
            Logger.Log("Done Removing a file from Workspace Manager", "CloseFile");
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Unescapes special characters like spaces and brackets by removing the backtick prefix before them.
        /// </summary>
        /// <param name="docPath">The document path to modify.</param>
        private static string UnescapePathForDotNetUse(string docPath)
        {
            if (docPath.Contains(EscapeCharacter))
            {
                return Regex.Replace(docPath, UnEscapePathRegex, string.Empty);
            }
            return docPath;
        }

        /// <summary>
        /// Convert file URIs to an absolute file OS specific path
        /// </summary>
        /// <param name="filePath">The URI to convert</param>
        /// <returns>An absolute file path</returns>
        private ScriptPathResolvedAttributes SimplifyFileURItoPath(string filePath)
        {
            Logger.Log("Extracting file path from the URI", "SimplifyFileURItoPath");

            ScriptPathResolvedAttributes pathResolveAttribs = null;

            if (IsPathUriSchemeFileBased(filePath))
            {
                // This must run before the Uri is built, so the drive colon is parsed as a colon.
                filePath = filePath.Replace(VSCodeColonEscapeString, ColonWithForwardSlash, StringComparison.OrdinalIgnoreCase);

                // Unescape characters like double space " " etc.
                filePath = UnescapePathForDotNetUse(filePath);

                // VSCode always sends a URI encoded path from the host... which this decoding process then
                // treats as a file path even though it is really a a file URI
                var uri = new Uri(filePath);
                filePath = uri.LocalPath;

                // Always use \ for Windows, and / otherwise
                filePath = this.ReplaceSlashes(filePath);

                if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    // On other platforms any backslash left in the path becomes '/'.
                    filePath = filePath.Replace('\\', '/');
                }

                // Attempt to validate path file presence
                pathResolveAttribs = PathUtils.ChkPathIsValid(filePath);
            }
            else
            {
                // Paths of other schemes, such as untitled files, are kept as they are and are not on disk.
                pathResolveAttribs = new ScriptPathResolvedAttributes(filePath, false);
            }
            Logger.Log("Resolved the document path.", "SimplifyFileURItoPath");
            return pathResolveAttribs;
        }

        /// <summary>
        /// On Windows, removes one leading slash (/) or backslash character from the file path.
        /// </summary>
        /// <param name="docPath">The document path to modify.</param>
        private string ReplaceSlashes(string docPath)
        {
            // Only one character is removed: "//server/x" becomes "/server/x" and "/c:/x" becomes
            // "c:/x".
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && (docPath.StartsWith("//") || docPath.StartsWith(@"\\") || docPath.StartsWith("/")))
            {
                docPath = docPath.Substring(1);
            }
            return docPath;
        }

        /// <summary>
        /// Checks if the uri scheme is file scheme (or pathless scheme).
        /// </summary>
        /// <param name="path">Path or the URI for the buffer</param>
        /// <returns>True, if the given path is a file path</returns>
        private static bool IsPathUriSchemeFileBased(string path)
        {
            bool isFilestore = false;
            string scheme = GetDocumentScheme(path);

            // A path with no scheme is never treated as file based.
            if (false == string.IsNullOrEmpty(scheme))
            {
                isFilestore = scheme.Equals(FileScheme, StringComparison.OrdinalIgnoreCase);
            }
            return isFilestore;
        }

        /// <summary>
        /// Extracts the scheme from the path(doc id)
        /// </summary>
        /// <param name="uri">path or the URI</param>
        private static string GetDocumentScheme(string uri)
        {
            // Note: Do not use System.Uri - it fails when special characters are in the path(doc id)
            // Ex: scheme1:schemenonstandard://userid@terminal$0008/something/xxx.cs 
            // Only place where we can have special characters for the scheme is in the file path.
            // It could also be in the user name or password but we aren't verifying that right now.
            string scheme = null;
            // The pattern is anchored at the start. A bare Windows path "c:\a.sql" gives the
            // scheme "c", which is not supported.
            Match m = Regex.Match(uri, SchemeExtractionPattern);
            if (m != null && m.Success)
            {
                scheme = m.Groups[1].Value;
            }
            return scheme;
        }

        /// <summary>
        /// Checks for support for the path(doc id)
        /// </summary>
        /// <param name="path">path or the URI</param>
        /// <returns>Returns the supported or unsupported</returns>
        private bool IsUriSchemeSupported(string path)
        {
            bool isSupported = false;
            string scheme = GetDocumentScheme(path);
            if (!string.IsNullOrEmpty(scheme))
            {
                isSupported = SupportedUriSchemes.Contains(scheme);
            }
            return isSupported;
        }

        public void Dispose()
        {
        }
        #endregion
    }
}
