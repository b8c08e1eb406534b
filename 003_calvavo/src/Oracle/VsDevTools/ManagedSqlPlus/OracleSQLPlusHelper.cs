using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Oracle.Tools.Shared.Stackparser;

namespace Oracle.VsDevTools.ManagedSqlPlus
{
    /// <summary>
    /// Text helpers of the SQL*Plus core.
    /// </summary>
    internal static partial class OracleSQLPlusHelper
    {
        /// <summary>
        /// A name is either quoted (any characters but a double quote) or made of word characters,
        /// $ and #.
        /// </summary>
        private const string NamePattern = @"(""[^""]+""|[\w$#]+)";

        /// <summary>
        /// PACKAGE BODY and TYPE BODY come before PACKAGE and TYPE; otherwise BODY would be taken
        /// as the name.
        /// </summary>
        private static readonly Regex createRegex = new Regex(
            @"^\s*CREATE\s+(OR\s+REPLACE\s+)?((NO)?FORCE\s+)?((NON)?EDITIONABLE\s+)?(?<type>PACKAGE\s+BODY|TYPE\s+BODY|PACKAGE|PROCEDURE|FUNCTION|TRIGGER|TYPE|VIEW|TABLE|SEQUENCE|(UNIQUE\s+|BITMAP\s+)?INDEX|(PUBLIC\s+)?SYNONYM|LIBRARY)\s+((?<owner>" + NamePattern + @")\s*\.\s*)?(?<name>" + NamePattern + ")",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private static readonly Regex alterRegex = new Regex(
            @"^\s*ALTER\s+(?<type>PACKAGE\s+BODY|TYPE\s+BODY|PACKAGE|PROCEDURE|FUNCTION|TRIGGER|TYPE|VIEW|TABLE|SEQUENCE|INDEX|(PUBLIC\s+)?SYNONYM|LIBRARY)\s+((?<owner>" + NamePattern + @")\s*\.\s*)?(?<name>" + NamePattern + ")",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Turns a SQL*Plus keyword with its optional tail in brackets ("CONN[ECT]") into a regular
        /// expression matching every allowed abbreviation (CONN, CONNE, CONNEC, CONNECT).
        /// </summary>
        internal static string GenerateShortCutRegex(string keyword)
        {
            // "CONN[ECT]" gives "(?:CONN(?:E(?:C(?:T)?)?)?)". The optional groups are nested from
            // the last character inward, so only a prefix of the tail can match.
            int open = keyword.IndexOf('[');
            if (open < 0)
            {
                return "(?:" + Regex.Escape(keyword) + ")";
            }
            string tail = keyword.Substring(open + 1).TrimEnd(']');
            string optional = string.Empty;
            for (int i = tail.Length - 1; i >= 0; i--)
            {
                optional = "(?:" + Regex.Escape(tail[i].ToString()) + optional + ")?";
            }
            return "(?:" + Regex.Escape(keyword.Substring(0, open)) + optional + ")";
        }

        /// <summary>
        /// True when the whole text matches the regular expression, ignoring case.
        /// </summary>
        internal static bool IsMatch(string regex, string text)
        {
            // The whole trimmed text must match, and null never matches.
            return text != null && Regex.IsMatch(text.Trim(), "^(?:" + regex + ")$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }

        /// <summary>
        /// Returns the first token of the trimmed text and the index just after it.
        /// </summary>
        /// <param name="text">text</param>
        /// <param name="keepQuotedTogether">a token starting with a quote runs to the closing quote</param>
        /// <param name="stopAtComma">a comma ends the token</param>
        internal static Tuple<string, int> GetFirstStringToken(string text, bool keepQuotedTogether, bool stopAtComma)
        {
            // The returned index counts in the trimmed text, not in the text passed in.
            text = text.Trim();
            int end = 0;
            if (keepQuotedTogether && text.Length > 0 && (text[0] == '\'' || text[0] == '"'))
            {
                // The token keeps both quotes. An unclosed quote runs to the end of the text.
                end = text.IndexOf(text[0], 1);
                end = end < 0 ? text.Length : end + 1;
            }
            else
            {
                while (end < text.Length && !char.IsWhiteSpace(text[end]) && !(stopAtComma && text[end] == ','))
                {
                    end++;
                }
                // A leading comma becomes a one-character token, so a caller advancing by the
                // index always moves forward.
                if (end == 0 && text.Length > 0)
                {
                    end = 1;
                }
            }
            return new Tuple<string, int>(text.Substring(0, end), end);
        }

        internal static string ReplaceTabWithSpace(string text)
        {
            return text?.Replace('\t', ' ');
        }

        /// <summary>
        /// Unquoted names are upper-cased as the database stores them; quoted names keep their case.
        /// </summary>
        internal static string ProcessCharacterCase(string text)
        {
            if (string.IsNullOrEmpty(text) || text.StartsWith("\"") || text.StartsWith("'"))
            {
                return text;
            }
            // Upper-casing runs before the quotes are removed, so "MyTab" in quotes gives MyTab
            // and abc gives ABC.
            return text.ToUpperInvariant();
        }

        internal static string RemoveQuotesFromStringIfQuoted(string text)
        {
            if (text != null && text.Length >= 2 && (text[0] == '"' || text[0] == '\'') && text[text.Length - 1] == text[0])
            {
                return text.Substring(1, text.Length - 2);
            }
            return text;
        }

        /// <summary>
        /// Gives a name as the data dictionary holds it.
        /// </summary>
        internal static string PreProcessName(string name)
        {
            return RemoveQuotesFromStringIfQuoted(ProcessCharacterCase(name?.Trim()));
        }

        internal static string RemovePublicFromStartofString(string text)
        {
            if (text == null)
            {
                return null;
            }
            return Regex.Replace(text, @"^\s*PUBLIC\s+", string.Empty, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Joins the lines ending with the SQL*Plus continuation character '-'.
        /// </summary>
        internal static string RemoveContinuationChar(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            // A '-' ending a line, with any trailing blanks, becomes one space: "SET LINESIZE -"
            // then "100" gives one line.
            return Regex.Replace(text, @"-[ \t]*\r?\n", " ");
        }

        /// <summary>
        /// Removes the -- and /* */ comments outside string literals.
        /// </summary>
        internal static string RemoveComments(string text)
        {
            var result = new StringBuilder();
            foreach (LexerToken token in LexerToken.parse(text, true, false))
            {
                result.Append(token.content);
            }
            return result.ToString();
        }

        internal static string[] SplitTextOnNewLine(string text, bool removeEmptyLines, bool trimLineEnds)
        {
            if (text == null)
            {
                return new string[0];
            }
            // "\r\n" is listed first, so it counts as one break.
            string[] lines = text.Split(new[] { "\r\n", "\n", "\r" }, removeEmptyLines ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None);
            if (trimLineEnds)
            {
                // a text ending with a line break has no further line
                if (!removeEmptyLines && lines.Length > 1 && lines[lines.Length - 1].Length == 0)
                {
                    Array.Resize(ref lines, lines.Length - 1);
                }
            }
            return lines;
        }

        internal static string JoinTheLinesUsingNewLine(string[] lines, bool skipNullLines)
        {
            var kept = new List<string>();
            foreach (string line in lines)
            {
                if (line != null || !skipNullLines)
                {
                    kept.Add(line);
                }
            }
            // Lines are always joined with "\n", whatever breaks they were split on.
            return string.Join("\n", kept);
        }

        /// <summary>
        /// Type, owner and name of the object a CREATE statement makes (as ParseJavaSourceOrResource gives them).
        /// </summary>
        internal static Tuple<string, string, string> ParseCreate(string text)
        {
            return ParseObject(createRegex, text);
        }

        /// <summary>
        /// Type, owner and name of the object an ALTER statement changes.
        /// </summary>
        internal static Tuple<string, string, string> ParseAlter(string text)
        {
            return ParseObject(alterRegex, text);
        }

        private static Tuple<string, string, string> ParseObject(Regex regex, string text)
        {
            Match match = regex.Match(RemoveComments(text ?? string.Empty));
            if (!match.Success)
            {
                return new Tuple<string, string, string>(string.Empty, string.Empty, string.Empty);
            }
            // PUBLIC is dropped and blanks are collapsed: "public  synonym" gives "SYNONYM". Owner
            // and name come back as written, with their quotes.
            string type = Regex.Replace(RemovePublicFromStartofString(match.Groups["type"].Value), @"\s+", " ").ToUpperInvariant();
            return new Tuple<string, string, string>(type, match.Groups["owner"].Value, match.Groups["name"].Value);
        }
    }
}
