/*
 * Defines the exception the parser throws, tagged with a broad kind and a specific error, plus the
 * message format for each error. The formats are composite strings with {0} and {1} placeholders.
 * Every error other than GrammarError and NoParseFollowUp, StatementsAreIncomplete included, falls
 * to the default incomplete-statement format.
 */
using System;

namespace OracleInternal.SqlAndPlsqlParser
{
    public enum ParserExceptionType
    {
        Grammar,
        Parser
    }

    public enum ParserExceptionError
    {
        GrammarError,
        NoParseFollowUp,
        StatementsAreIncomplete
    }

    public class ParserException : Exception
    {
        public ParserExceptionType Type { get; }
        public ParserExceptionError Error { get; }

        /// <summary>
        /// The message goes to the base Exception unchanged; Type and Error are set only here and
        /// are read-only afterwards.
        /// </summary>
        public ParserException(ParserExceptionType type, ParserExceptionError error, string message) : base(message)
        {
            Type = type;
            Error = error;
        }
    }

    /// <summary>
    /// Message formats of the parser errors.
    /// </summary>
    public static class OracleScParserErrorStrings
    {
        public static string GetErrorString(ParserExceptionError error)
        {
            switch (error)
            {
                case ParserExceptionError.GrammarError:
                    return "Grammar error: {0}";
                case ParserExceptionError.NoParseFollowUp:
                    return "Syntax error at \"{0}\": no rule continues with it\n{1}";
                default:
                    return "Statement is incomplete\n{0}";
            }
        }
    }
}
