using System;
using System.Collections.Generic;

namespace Oracle.Tools.Shared.Stackparser
{
    /// <summary>
    /// Token kinds. TOKEN_* are given by <see cref="LexerToken.parse"/> (SQL*Plus parser),
    /// TK_* by <see cref="LexerToken.tokenize"/> (language service).
    /// </summary>
    public enum Token
    {
        TOKEN_SPACE,
        TOKEN_COMMENT,
        /// <summary>'literal' or "identifier", possibly not closed on the text</summary>
        TOKEN_STRING,
        /// <summary>q'[literal]'</summary>
        TOKEN_QSTRING,
        TOKEN_SEMICOLON,
        /// <summary>word: identifier or keyword</summary>
        TOKEN_MISC,
        /// <summary>number</summary>
        TOKEN_SYMB,
        /// <summary>operator or punctuation, one character</summary>
        TOKEN_OPER,

        TK_WHITESPACE,
        TK_LINE_COMMENT,
        TK_BLOCK_COMMENT,
        TK_STRING,
        TK_ID,
        TK_RESERVED,
        /// <summary>( ) , . and ;</summary>
        TK_PAREN,
        TK_GENERIC
    }

    /// <summary>
    /// A token of the light SQL and PL/SQL lexer.
    /// </summary>
    public class LexerToken
    {
        public string content;
        public Token type;
        /// <summary>offset of the first character in the text</summary>
        public int begin;
        /// <summary>offset after the last character</summary>
        public int end;
        /// <summary>zero based line of the first character</summary>
        public int line;

        /// <summary>
        /// Used only by tokenize. The comparer ignores case, so "select" and "Select" are both
        /// TK_RESERVED.
        /// </summary>
        private static readonly HashSet<string> ReservedWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "ACCESS", "ADD", "ALL", "ALTER", "AND", "ANY", "AS", "ASC", "AUDIT", "BEGIN", "BETWEEN", "BY", "CASE", "CHAR", "CHECK",
            "CLUSTER", "COLUMN", "COMMENT", "COMPRESS", "CONNECT", "CREATE", "CURRENT", "DATE", "DECIMAL", "DECLARE", "DEFAULT",
            "DELETE", "DESC", "DISTINCT", "DROP", "ELSE", "END", "EXCLUSIVE", "EXISTS", "FILE", "FLOAT", "FOR", "FROM", "FUNCTION",
            "GRANT", "GROUP", "HAVING", "IDENTIFIED", "IF", "IMMEDIATE", "IN", "INCREMENT", "INDEX", "INITIAL", "INSERT", "INTEGER",
            "INTERSECT", "INTO", "IS", "LEVEL", "LIKE", "LOCK", "LONG", "LOOP", "MAXEXTENTS", "MINUS", "MLSLABEL", "MODE", "MODIFY",
            "NOAUDIT", "NOCOMPRESS", "NOT", "NOWAIT", "NULL", "NUMBER", "OF", "OFFLINE", "ON", "ONLINE", "OPTION", "OR", "ORDER",
            "PACKAGE", "PCTFREE", "PRIOR", "PROCEDURE", "PUBLIC", "RAW", "RENAME", "RESOURCE", "RETURN", "REVOKE", "ROW", "ROWID",
            "ROWNUM", "ROWS", "SELECT", "SESSION", "SET", "SHARE", "SIZE", "SMALLINT", "START", "SUCCESSFUL", "SYNONYM", "SYSDATE",
            "TABLE", "THEN", "TO", "TRIGGER", "UID", "UNION", "UNIQUE", "UPDATE", "USER", "VALIDATE", "VALUES", "VARCHAR",
            "VARCHAR2", "VIEW", "WHEN", "WHENEVER", "WHERE", "WHILE", "WITH"
        };

        public LexerToken(string content, Token type, int begin, int line)
        {
            this.content = content;
            this.type = type;
            this.begin = begin;
            // end is exclusive: content "abc" at begin 5 gives end 8. content must not be null.
            this.end = begin + content.Length;
            this.line = line;
        }

        public override string ToString()
        {
            return content;
        }

        /// <summary>
        /// Splits the text into TOKEN_* tokens.
        /// </summary>
        /// <param name="text">SQL, PL/SQL or SQL*Plus text</param>
        /// <param name="keepWhitespace">keep TOKEN_SPACE tokens</param>
        /// <param name="keepComments">keep TOKEN_COMMENT tokens</param>
        public static List<LexerToken> parse(string text, bool keepWhitespace = false, bool keepComments = false)
        {
            var result = new List<LexerToken>();
            foreach (LexerToken token in scan(text))
            {
                // Dropped tokens are filtered only after scanning, so begin and line of the kept
                // tokens still count the skipped text.
                if ((token.type == Token.TOKEN_SPACE && !keepWhitespace) || (token.type == Token.TOKEN_COMMENT && !keepComments))
                {
                    continue;
                }
                result.Add(token);
            }
            return result;
        }

        public static List<LexerToken> ParseWithSpacesWithoutComments(string text)
        {
            return parse(text, true, false);
        }

        /// <summary>
        /// Splits the text into TK_* tokens.
        /// </summary>
        /// <param name="text">the text</param>
        /// <param name="keepWhitespaceAndComments">keep the whitespace and comment tokens</param>
        public static List<LexerToken> tokenize(string text, bool keepWhitespaceAndComments)
        {
            var result = new List<LexerToken>();
            foreach (LexerToken token in scan(text))
            {
                // Each token is retyped in place. scan creates new tokens on every call, so lists
                // from parse are not affected.
                switch (token.type)
                {
                    case Token.TOKEN_SPACE:
                        token.type = Token.TK_WHITESPACE;
                        break;
                    case Token.TOKEN_COMMENT:
                        token.type = token.content.StartsWith("--") ? Token.TK_LINE_COMMENT : Token.TK_BLOCK_COMMENT;
                        break;
                    case Token.TOKEN_STRING:
                    case Token.TOKEN_QSTRING:
                        token.type = Token.TK_STRING;
                        break;
                    case Token.TOKEN_MISC:
                        // TOKEN_SYMB numbers have no case here and fall to the default,
                        // TK_GENERIC.
                        token.type = ReservedWords.Contains(token.content) ? Token.TK_RESERVED : Token.TK_ID;
                        break;
                    case Token.TOKEN_SEMICOLON:
                        token.type = Token.TK_PAREN;
                        break;
                    case Token.TOKEN_OPER:
                        // TOKEN_OPER content is always one character, so this substring test acts
                        // as a character test. The semicolon is handled above.
                        token.type = "(),.".Contains(token.content) ? Token.TK_PAREN : Token.TK_GENERIC;
                        break;
                    default:
                        token.type = Token.TK_GENERIC;
                        break;
                }
                if (!keepWhitespaceAndComments &&
                    (token.type == Token.TK_WHITESPACE || token.type == Token.TK_LINE_COMMENT || token.type == Token.TK_BLOCK_COMMENT))
                {
                    continue;
                }
                result.Add(token);
            }
            return result;
        }

        /// <summary>
        /// Returns the index of the token holding the character at the offset
        /// (the last token starting at or before it), -1 when there is none.
        /// </summary>
        public static int scanner2parserOffset(IList<LexerToken> tokens, int offset)
        {
            int result = -1;
            // tokens must be ordered by begin. Example: begins 0, 4, 9 and offset 6 give 1. An
            // offset before the first token gives -1, and one inside dropped whitespace gives the
            // token before it.
            for (int i = 0; i < tokens.Count && tokens[i].begin <= offset; i++)
            {
                result = i;
            }
            return result;
        }

        private static bool IsWordChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '$' || c == '#';
        }

        private static IEnumerable<LexerToken> scan(string text)
        {
            // A null or empty text yields no tokens.
            if (string.IsNullOrEmpty(text))
            {
                yield break;
            }
            int pos = 0;
            int line = 0;
            while (pos < text.Length)
            {
                int start = pos;
                char c = text[pos];
                Token type;
                if (char.IsWhiteSpace(c))
                {
                    while (pos < text.Length && char.IsWhiteSpace(text[pos]))
                    {
                        pos++;
                    }
                    type = Token.TOKEN_SPACE;
                }
                else if (c == '-' && pos + 1 < text.Length && text[pos + 1] == '-')
                {
                    // A match is at least two characters after pos, so text[pos - 1] is always
                    // inside the text.
                    pos = text.IndexOf('\n', pos);
                    // The comment stops before "\n", and before a "\r" in front of it, so a CRLF
                    // line end stays in the next whitespace token. Without a newline the comment
                    // runs to the end of the text.
                    pos = pos < 0 ? text.Length : (text[pos - 1] == '\r' ? pos - 1 : pos);
                    type = Token.TOKEN_COMMENT;
                }
                else if (c == '/' && pos + 1 < text.Length && text[pos + 1] == '*')
                {
                    pos = text.IndexOf("*/", pos + 2, StringComparison.Ordinal);
                    // An unclosed block comment runs to the end of the text.
                    pos = pos < 0 ? text.Length : pos + 2;
                    type = Token.TOKEN_COMMENT;
                }
                else if ((c == 'q' || c == 'Q') && pos + 2 < text.Length && text[pos + 1] == '\'')
                {
                    char open = text[pos + 2];
                    // [ { < ( close with their mate, and any other delimiter closes itself.
                    // Example: q'[it's]' is one token. Unclosed, it runs to the end of the text.
                    char close = open == '[' ? ']' : open == '{' ? '}' : open == '<' ? '>' : open == '(' ? ')' : open;
                    pos = text.IndexOf(close.ToString() + "'", pos + 3, StringComparison.Ordinal);
                    pos = pos < 0 ? text.Length : pos + 2;
                    type = Token.TOKEN_QSTRING;
                }
                else if (c == '\'' || c == '"')
                {
                    pos++;
                    // A quote that is never closed runs to the end of the text. 'it''s' is one
                    // token because the doubled quote is skipped.
                    while (pos < text.Length)
                    {
                        if (text[pos] == c)
                        {
                            // a doubled quote stays in the string
                            if (pos + 1 < text.Length && text[pos + 1] == c)
                            {
                                pos += 2;
                                continue;
                            }
                            pos++;
                            break;
                        }
                        pos++;
                    }
                    type = Token.TOKEN_STRING;
                }
                else if (c == ';')
                {
                    pos++;
                    type = Token.TOKEN_SEMICOLON;
                }
                else if (char.IsDigit(c))
                {
                    // A dot joins only when a digit follows: "1.5" is one token, while "1." gives
                    // "1" and ".". "1e5" gives "1" and the word "e5".
                    while (pos < text.Length && (char.IsDigit(text[pos]) || (text[pos] == '.' && pos + 1 < text.Length && char.IsDigit(text[pos + 1]))))
                    {
                        pos++;
                    }
                    type = Token.TOKEN_SYMB;
                }
                else if (IsWordChar(c))
                {
                    // $ and # are word characters, so SYS$X and A#B are single words, and digits
                    // after a letter stay in the word.
                    while (pos < text.Length && IsWordChar(text[pos]))
                    {
                        pos++;
                    }
                    type = Token.TOKEN_MISC;
                }
                else
                {
                    // Any other character is a one-character operator token.
                    pos++;
                    type = Token.TOKEN_OPER;
                }
                string content = text.Substring(start, pos - start);
                yield return new LexerToken(content, type, start, line);
                // Lines are counted after the yield, so a token carries the line where it starts.
                // A multi-line comment or string moves later tokens down by its "\n" count; a lone
                // "\r" is not counted.
                foreach (char ch in content)
                {
                    if (ch == '\n')
                    {
                        line++;
                    }
                }
            }
        }
    }
}
