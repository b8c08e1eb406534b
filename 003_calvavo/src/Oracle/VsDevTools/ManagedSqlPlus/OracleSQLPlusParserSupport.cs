using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Oracle.Tools.Shared.Stackparser;
using Oracle.VsDevTools.ManagedSqlPlus.Commands;
using ZalraNia.Services.ScriptExecutionService.Contracts;

namespace Oracle.VsDevTools.ManagedSqlPlus
{
    /// <summary>
    /// What the script parser reads of the session: the SET options shaping the parse, and the run of SQLPREFIX lines.
    /// </summary>
    internal interface IEnviornmentProvider
    {
        OracleSQLPlusSetSQLTerminatorCommand SET_SQLTERMINATOR { get; }
        OracleSQLPlusSetBlockTerminatorCommand SET_BLOCKTERMINATOR { get; }
        OracleSQLPlusSetSQLPrefixCommand SET_SQLPREFIX { get; }
        OracleSQLPlusSetSQLBlanklinesCommand SET_SQLBLANKLINES { get; }
        OracleSQLPlusSetCmdsepCommand SET_CMDSEP { get; }
        OracleSQLPlusSetDefineCommand SET_DEFINE { get; }
        OracleSQLPlusSetEscapeCommand SET_ESCAPE { get; }
        OracleSQLPlusSetConcatCommand SET_CONCAT { get; }
        ScriptExecutionRequestParams ExecutionRequestParams { get; }
        string OwnerUri { get; }

        /// <summary>
        /// The parser calls this for a SQLPREFIX line met inside a SQL statement while it parses in
        /// ParseAndExecute mode.
        /// </summary>
        void ExecuteScript(string script, ScriptSourceType sourceType, ScriptExecutionRequestSource requestSource);
    }

    internal interface OracleSQLPlusIScriptParser
    {
        OracleSQLPlusISQLCommand Next();

        List<OracleSQLPlusISQLCommand> Parse(string script, ScriptSourceType source);

        List<ZalraNia.Services.CodeNavigation.Contracts.SymbolInformationResponse> SymbolParse(string scriptContents);
    }

    /// <summary>
    /// The reader of a script for the parser, with the splitting of a line at a terminator.
    /// </summary>
    internal class StreamReaderWrapper : IDisposable
    {
        private readonly StreamReader m_reader;

        public StreamReaderWrapper(StreamReader reader, IEnviornmentProvider session)
        {
            m_reader = reader;
            Session = session;
        }

        public IEnviornmentProvider Session { get; }

        public string ReadLine()
        {
            return m_reader.ReadLine();
        }

        public void DiscardBufferedData()
        {
            m_reader.DiscardBufferedData();
        }

        public long Seek(long offset, SeekOrigin origin)
        {
            return m_reader.BaseStream.Seek(offset, origin);
        }

        /// <summary>
        /// Moves the reader past a byte order mark at the start of the stream.
        /// </summary>
        public static void RemoveByteOrderMark(StreamReaderWrapper wrapper)
        {
            // Peek returns the next character as an int, so a leading U+FEFF compares equal to
            // 0xFEFF. It is consumed only when it is the very next character.
            if (wrapper.m_reader.Peek() == 0xFEFF)
            {
                wrapper.m_reader.Read();
            }
        }

        public string RemoveByteOrderMark(string line)
        {
            // Removes only one leading U+FEFF; null and empty lines come back as they are.
            return line != null && line.Length > 0 && line[0] == '\uFEFF' ? line.Substring(1) : line;
        }

        public static List<string> GetLines(string text, string terminator)
        {
            List<LexerToken> tokens = null;
            return GetLines(text, terminator, ref tokens);
        }

        /// <summary>
        /// Splits the text after each terminator outside literals and comments; the terminator stays at the end
        /// of its part and the text after the last one (maybe empty) is the last part.
        /// </summary>
        public static List<string> GetLines(string text, string terminator, ref List<LexerToken> tokens)
        {
            tokens = LexerToken.parse(text, true, true);
            var lines = new List<string>();
            var current = new StringBuilder();
            bool split = false;
            foreach (LexerToken token in tokens)
            {
                current.Append(token.content);
                if (token.content == terminator)
                {
                    lines.Add(current.ToString());
                    current.Clear();
                    split = true;
                }
            }
            // The split flag adds a trailing empty part when the text ends with the terminator.
            // "a;" gives ["a;", ""], "a" gives ["a"] and "" gives an empty list, so callers can
            // tell a terminated command from an unterminated one.
            if (current.Length > 0 || split)
            {
                lines.Add(current.ToString());
            }
            return lines;
        }

        public void Dispose()
        {
            m_reader.Dispose();
        }
    }
}
