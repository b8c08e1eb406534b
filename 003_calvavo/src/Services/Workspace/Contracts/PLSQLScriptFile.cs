using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ZalraNia.Services.Workspace.Contracts
{
    /// <summary>
    /// A document open in the editor, with its current text.
    /// </summary>
    public class PLSQLScriptFile
    {
        private string contents;

        /// <param name="filePath">The local path of the file (or the URI when it is not a file).</param>
        /// <param name="fileUri">The URI the client names the document by.</param>
        /// <param name="initialBuffer">The text of the document; read from disk when null and the file is there.</param>
        /// <param name="residesOnDisk">Whether the file exists on disk.</param>
        public PLSQLScriptFile(string filePath, string fileUri, string initialBuffer, bool residesOnDisk)
        {
            FilePath = filePath;
            FileUri = fileUri;
            // An empty string is kept as the text; only a null buffer reads the disk.
            // File.ReadAllText throws if the file is gone by the time it is read.
            Contents = initialBuffer ?? (residesOnDisk ? File.ReadAllText(filePath) : string.Empty);
        }

        /// <summary>
        /// The key of the file in the workspace: its lower case path, as <see cref="ScriptPathResolvedAttributes.LowercaseFilePath"/>.
        /// </summary>
        public string Id
        {
            // Must give the same key the workspace stored the file under. FilePath is the resolved
            // local path, so this equals LowercaseFilePath and CloseFile can remove by it.
            get { return FilePath.ToLowerInvariant(); }
        }

        public string FilePath { get; private set; }

        public string FileUri { get; private set; }

        public string Contents
        {
            get { return contents; }
            private set
            {
                contents = value;
                List<string> lines = new List<string>();
                // Splitting on '\n' and trimming '\r' gives the same lines for LF and CRLF text.
                // There is always at least one line: "" gives [""], and "a\r\nb\n" gives ["a",
                // "b", ""].
                foreach (string line in value.Split('\n'))
                {
                    lines.Add(line.TrimEnd('\r'));
                }
                FileLines = lines;
            }
        }

        /// <summary>
        /// The lines of the text, without their line ends; index 0 is the first line.
        /// </summary>
        public IList<string> FileLines { get; private set; }

        /// <summary>
        /// Applies a change sent in textDocument/didChange: the text replaces the range, or the whole document when there is no range.
        /// </summary>
        public void ApplyChange(TextDocumentContentChangeEvent change)
        {
            if (change.Range == null)
            {
                Contents = change.Text ?? string.Empty;
                return;
            }
            int start = GetOffset(change.Range.Start.Line, change.Range.Start.Character);
            int end = GetOffset(change.Range.End.Line, change.Range.End.Character);
            // Offsets are clamped, but the range start must not come after its end, because Remove
            // throws on a negative count.
            Contents = new StringBuilder(contents).Remove(start, end - start).Insert(start, change.Text ?? string.Empty).ToString();
        }

        /// <summary>
        /// The text from the start position up to (not including) the end position.
        /// </summary>
        public string GetFileContentBetweenRange(FileRangeStartAtOne range)
        {
            int start = GetOffset(range.Start.Line - 1, range.Start.Column - 1);
            int end = GetOffset(range.End.Line - 1, range.End.Column - 1);
            // An empty or reversed range gives an empty string instead of throwing.
            return end > start ? contents.Substring(start, end - start) : string.Empty;
        }

        /// <summary>
        /// The offset in the text of a zero based line and character, kept within the line and the text.
        /// </summary>
        private int GetOffset(int line, int character)
        {
            // A line past the last one maps to the end of the text.
            if (line >= FileLines.Count)
            {
                return contents.Length;
            }
            int offset = 0;
            for (int l = 0; l < line; l++)
            {
                // FileLines comes from the same split, so every line below Count has that many
                // '\n' before it.
                offset = contents.IndexOf('\n', offset) + 1;
            }
            // The character is clamped to the line length without its '\r'. For line "ab\r",
            // character 5 gives the line start plus 2, so the offset never lands between '\r' and
            // '\n'.
            return offset + Math.Max(0, Math.Min(character, FileLines[line].Length));
        }
    }

    /// <summary>
    /// A document path resolved from its URI.
    /// </summary>
    public class ScriptPathResolvedAttributes
    {
        public ScriptPathResolvedAttributes(string localFilePath, bool fileResidesOnDisk)
        {
            LocalFilePath = localFilePath;
            FileResidesOnDisk = fileResidesOnDisk;
        }

        public string LocalFilePath { get; private set; }

        /// <summary>
        /// The key the workspace keeps the file under.
        /// </summary>
        public string LowercaseFilePath
        {
            get { return LocalFilePath.ToLowerInvariant(); }
        }

        public bool FileResidesOnDisk { get; private set; }
    }
}
