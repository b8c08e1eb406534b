using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Oracle.VsDevTools.ManagedSqlPlus.Commands
{
    /// <summary>
    /// SET option value [option value ...]: each option goes to the session's SET option it names.
    /// </summary>
    internal class OracleSQLPlusSetOptionsCommand : OracleSQLPlusISQLPlusCommand
    {
        /// <summary>
        /// The first word of the text is SET itself, so options are read from index 1. Every option
        /// is applied as soon as its value is read, so an error leaves the earlier options of the
        /// same command already set.
        /// </summary>
        public override OracleSQLPlusIResultContainer Execute(OracleSQLPlusISQLCommand iSQLCommand, OracleSQLPlusSession sQLPLUSSession)
        {
            string text = OracleSQLPlusHelper.RemoveContinuationChar(iSQLCommand.ModifiedSQL ?? string.Empty).Trim();
            // a ';' after a value ends the command; one standing alone is the value (SET SQLTERMINATOR ;),
            // also where the script parser took it for the terminator (the displayed command keeps it)
            text = Regex.IsMatch(iSQLCommand.DisplaySQL ?? text, @"\s;\s*$") ? text.TrimEnd(';').TrimEnd() + " ;" : text.TrimEnd(';');
            string[] words = text.Split(OracleSQLPlusConstants.SEPRATOR_CHARS, StringSplitOptions.RemoveEmptyEntries);
            int i = 1;
            while (i < words.Length)
            {
                string optionWord = words[i++];
                OracleSQLPlusSetCommand option = GetOption(optionWord, sQLPLUSSession);
                if (option == null)
                {
                    throw new OracleSQLPlusException(OracleSQLPlusErrorCode.UNKNOWN_COMMAND_IGNORED,
                        string.Format("SP2-0158: unknown SET option \"{0}\"", optionWord));
                }
                // the first word is the value; more words belong to it until one names an option
                var value = new List<string>();
                // The first word after an option is always its value, even when it names an
                // option. With "SET DEFINE OFF FEEDBACK ON", DEFINE gets "OFF" and FEEDBACK gets
                // "ON". An option standing last gets an empty value.
                while (i < words.Length && (value.Count == 0 || GetOption(words[i], sQLPLUSSession) == null))
                {
                    value.Add(words[i++]);
                }
                // Words of one value are joined with single spaces, and one pair of enclosing
                // quotes is removed.
                if (!option.Apply(OracleSQLPlusHelper.RemoveQuotesFromStringIfQuoted(string.Join(" ", value))))
                {
                    throw new OracleSQLPlusException(OracleSQLPlusErrorCode.UNKNOWN_COMMAND_IGNORED,
                        string.Format("SP2-0268: {0} option not a valid number or value", optionWord.ToLowerInvariant()));
                }
            }
            return new OracleSQLPlusResultContainer(iSQLCommand);
        }

        /// <summary>
        /// Finds the option whose key begins the word. The word is lower-cased first, so only
        /// lower-case keys can match, and the first key in enumeration order that begins the word
        /// wins.
        /// </summary>
        private static OracleSQLPlusSetCommand GetOption(string word, OracleSQLPlusSession session)
        {
            string lower = word.ToLowerInvariant();
            foreach (string key in OracleSQLPlusSQLStatementTypes.SetCommands.Keys)
            {
                if (lower.StartsWith(key))
                {
                    return session.GetSetOption(OracleSQLPlusSQLStatementTypes.SetCommands[key].StmtSubType);
                }
            }
            return null;
        }
    }
}
