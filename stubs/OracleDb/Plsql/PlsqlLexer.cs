// Stand-in for the Oracle database's PL/SQL engine (not the real thing): the lexer of the plain PL/SQL runner.
using System;
using System.Collections.Generic;

namespace OracleDb.Plsql
{
    public enum TokKind { Word, Number, String, Symbol, Bind }

    public sealed class Tok
    {
        public TokKind Kind;
        public string Text;
        public int Start, End, Line, Column;
        public string Upper => Kind == TokKind.Word ? Text.ToUpperInvariant() : Text;
        public bool Is(string s) => (Kind == TokKind.Word || Kind == TokKind.Symbol) && string.Equals(Text, s, StringComparison.OrdinalIgnoreCase);
        public override string ToString() => Text;
    }

    /// <summary>Splits PL/SQL text into words, numbers, strings and symbols, skipping comments.</summary>
    public static class PlsqlLexer
    {
        static readonly string[] s_symbols = { ":=", "..", "||", "<>", "!=", "<=", ">=", "=>", "**" };

        public static List<Tok> Tokenize(string src)
        {
            var toks = new List<Tok>();
            int i = 0, line = 1, lineStart = 0;
            while (i < src.Length)
            {
                char c = src[i];
                if (c == '\n') { line++; lineStart = i + 1; i++; continue; }
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < src.Length && src[i + 1] == '-') { while (i < src.Length && src[i] != '\n') i++; continue; }
                if (c == '/' && i + 1 < src.Length && src[i + 1] == '*')
                {
                    int e = src.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    e = e < 0 ? src.Length : e + 2;
                    for (int k = i; k < e; k++) if (src[k] == '\n') { line++; lineStart = k + 1; }
                    i = e; continue;
                }
                var t = new Tok { Start = i, Line = line, Column = i - lineStart + 1 };
                // A string with no closing quote runs to the end of the text here and still
                // becomes a token, whereas Oracle reports a missing closing quote instead.
                if (c == '\'')
                {
                    int k = i + 1;
                    while (k < src.Length) { if (src[k] == '\'') { if (k + 1 < src.Length && src[k + 1] == '\'') { k += 2; continue; } break; } if (src[k] == '\n') { line++; lineStart = k + 1; } k++; }
                    t.Kind = TokKind.String; i = Math.Min(k + 1, src.Length);
                }
                else if (c == '"')
                {
                    int k = src.IndexOf('"', i + 1); i = k < 0 ? src.Length : k + 1; t.Kind = TokKind.Word;
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < src.Length && char.IsDigit(src[i + 1])))
                {
                    int k = i; while (k < src.Length && char.IsDigit(src[k])) k++;
                    if (k + 1 < src.Length && src[k] == '.' && src[k + 1] != '.') { k++; while (k < src.Length && char.IsDigit(src[k])) k++; }
                    if (k < src.Length && (src[k] == 'e' || src[k] == 'E') && k + 1 < src.Length && (char.IsDigit(src[k + 1]) || src[k + 1] == '-' || src[k + 1] == '+')) { k += 2; while (k < src.Length && char.IsDigit(src[k])) k++; }
                    t.Kind = TokKind.Number; i = k;
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    // A prefix such as q or N directly before a quote becomes a separate word,
                    // followed by a plain string token. Oracle reads q'[...]' and N'...' as one
                    // literal each.
                    int k = i; while (k < src.Length && (char.IsLetterOrDigit(src[k]) || src[k] == '_' || src[k] == '$' || src[k] == '#')) k++;
                    t.Kind = TokKind.Word; i = k;
                }
                else if (c == ':' && i + 1 < src.Length && (char.IsLetter(src[i + 1]) || char.IsDigit(src[i + 1])))
                {
                    int k = i + 1; while (k < src.Length && (char.IsLetterOrDigit(src[k]) || src[k] == '_')) k++;
                    t.Kind = TokKind.Bind; i = k;
                }
                else
                {
                    t.Kind = TokKind.Symbol;
                    string two = i + 1 < src.Length ? src.Substring(i, 2) : null;
                    i += two != null && Array.IndexOf(s_symbols, two) >= 0 ? 2 : 1;
                }
                t.End = i;
                t.Text = src.Substring(t.Start, t.End - t.Start);
                toks.Add(t);
            }
            return toks;
        }
    }
}
