/*
 * Parses and stores SQL*Plus COMPUTE definitions. Parse strips continuation characters and hands
 * the text to ParseSQL, which matches the command keyword and passes the arguments to
 * GetComputeSpecs. GetComputeSpecs consumes the text from left to right through
 * GetComputeFunctions and two GetColumns calls, each of which shortens a shared ref string, and it
 * emits one ComputeSpecification per OF column and ON column pair. SetValues then merges the
 * parsed list into the session's COMPUTE list, or lists the current definitions when no arguments
 * were given, and raises ComputeChanged. ComputeSpecification and ComputeFunction each keep the
 * typed text for display next to a processed form used for matching.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Oracle.VsData.SqlModel;
using Oracle.VsData.SqlModel.Internal;
using ZalraNia.Localization;

namespace Oracle.VsDevTools.ManagedSqlPlus.Commands
{
    internal class OracleSQLPlusComputeCommand : OracleSQLPlusISystemVariable
    {
        /// <summary>
        /// Cache for the keyword pattern, filled on the first read of KeywordRegex and then shared
        /// by every instance.
        /// </summary>
        internal static string _KeywordRegex;

        /// <summary>
        /// Built from Keyword on first read and cached, so the pattern is generated once; assigning
        /// replaces the cache, and assigning null or empty makes the next read generate it again.
        /// </summary>
        private static string KeywordRegex
        {
            get
            {
                if (String.IsNullOrEmpty(_KeywordRegex) == true)
                {
                    _KeywordRegex = OracleSQLPlusHelper.GenerateShortCutRegex(Keyword);
                }
                return _KeywordRegex;
            }
            set
            {
                _KeywordRegex = value; ;
            }
        }

        /// <summary>
        /// The bracketed part marks the optional tail of the abbreviation; the same notation is
        /// passed to GenerateShortCutRegex for the function names below.
        /// </summary>
        internal static string Keyword
        {
            get
            {
                return "COMP[UTE]";
            }
        }

        public override string Name
        {
            get
            {
                return OracleSQLPlusConstants.COMPUTE;
            }
        }

        Regex commandRegex;
        Regex regexFunction;

        /// <summary>
        /// COMPUTE is marked as neither showable nor storable as a system variable.
        /// </summary>
        public OracleSQLPlusComputeCommand()
        {
            this.m_ShowSupported = false;
            this.m_StoreSupported = false;
            this.ComputeSpecs = new List<ComputeSpecification>();

            // commandArgs takes everything after the keyword; without Singleline the dot stops at
            // a line break, so it captures only the rest of that line.
            string regexTemp = this.GetKeywordRegex() + @"(?<commandArgs>.*)";

            this.commandRegex = new Regex(regexTemp, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace | RegexOptions.CultureInvariant);

            // IgnorePatternWhitespace makes the layout spaces and newlines in this pattern
            // insignificant. The word boundaries stop a name from matching inside a longer word,
            // so SUMMARY gives no match. Each alternative has its own named group, which
            // GetFunctionNameFromToken reads to learn which function matched.
            this.regexFunction = new Regex(@"\b(
                                (?<avg>AVG)|
                                (?<count>" + OracleSQLPlusHelper.GenerateShortCutRegex("COU[NT]") + @")|
                                (?<min>" + OracleSQLPlusHelper.GenerateShortCutRegex("MIN[IMUM]") + @")|
                                (?<max>" + OracleSQLPlusHelper.GenerateShortCutRegex("MAX[IMUM]") + @")|
                                (?<number>" + OracleSQLPlusHelper.GenerateShortCutRegex("NUM[BER]") + @")|
                                (?<sum>SUM) |
                                (?<std>STD) |
                                (?<var>" + OracleSQLPlusHelper.GenerateShortCutRegex("VAR[IANCE]") + @")
                                )\b", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnorePatternWhitespace | RegexOptions.CultureInvariant);

        }

        /// <summary>
        /// Raised by SetValues after the parsed definitions have been merged; subscribers receive
        /// the list held by this instance.
        /// </summary>
        public event EventHandler<ComputeEventArgs> ComputeChanged;


        /// <summary>
        /// Holds the active definitions. SetValues edits the session's COMPUTE list in place, and
        /// ClearComputes empties it.
        /// </summary>
        internal List<ComputeSpecification> ComputeSpecs
        {
            get;
            set;
        }

        internal bool ComputesDefined
        {
            get
            {
                if (this.ComputeSpecs.Count > 0)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// result is the list returned by Parse; the merge goes into the session's COMPUTE
        /// instance, not necessarily this one.
        /// </summary>
        protected override void SetValues(OracleSQLPlusISQLCommand command, object result, OracleSQLPlusSession sQLPLUSSession)
        {
            List<ComputeSpecification> newComputeSpecs = result as List<ComputeSpecification>;
            if (newComputeSpecs != null)
            {
                List<ComputeSpecification> oldComputeSpecs = sQLPLUSSession.COMPUTE.ComputeSpecs;
                // A bare COMPUTE parses to an empty list. It only prints the current definitions
                // through ToString and returns before the event is raised.
                if (newComputeSpecs.Count <= 0)   
                {
                    sQLPLUSSession.WriteToOutputWindow(command, sQLPLUSSession.COMPUTE.ToString(), false, false, false);
                    return;
                }
                else
                {
                    foreach (ComputeSpecification newComputeSpec in newComputeSpecs)
                    {
                        // Matching uses the processed ColumnName and BreakColumn, not Equals, so a
                        // new definition replaces only the one for the same column and break pair.
                        // For example, COMPUTE SUM OF sal ON dept after COMPUTE AVG OF sal ON dept
                        // leaves only the SUM entry, now at the end of the list.
                        ComputeSpecification oldComputeSpec = oldComputeSpecs.Find(old => { return (old.ColumnName == newComputeSpec.ColumnName && old.BreakColumn == newComputeSpec.BreakColumn); });
                        if (oldComputeSpec != null)
                        {
                            // Removes exactly the instance that was found, by reference, before
                            // the new one is appended.
                            oldComputeSpecs.RemoveAll(old => Object.ReferenceEquals(old, oldComputeSpec));
                        }
                        oldComputeSpecs.Add(newComputeSpec);
                    }
                }
            }
            // Also reached when result is not a list; nothing is merged then, but the event still
            // fires.
            this.RaiseComputeChanged(this.ComputeSpecs);
        }

        private void RaiseComputeChanged(List<ComputeSpecification> list)
        {
            
            if (this.ComputeChanged != null)
            {
                this.ComputeChanged(this, new ComputeEventArgs() { Computes = list });
            }
        }

        internal override string GetKeywordRegex()
        {
            return OracleSQLPlusComputeCommand.KeywordRegex;
        }

        /// <summary>
        /// Continuation characters are removed first so that a command split over several lines
        /// parses as one.
        /// </summary>
        protected override object Parse(OracleSQLPlusISQLCommand iSQLCommand)
        {
            return this.ParseSQL(OracleSQLPlusHelper.RemoveContinuationChar(iSQLCommand.ModifiedSQL));
        }

        /// <summary>
        /// Returns an empty list when the keyword does not match or nothing follows it. Otherwise
        /// it returns the list from GetComputeSpecs, which throws on malformed arguments.
        /// </summary>
        private List<ComputeSpecification> ParseSQL(string commandText)
        {
            Match match = this.commandRegex.Match(commandText);
            List<ComputeSpecification> cs = new List<ComputeSpecification>();

            if (match.Success)
            {
                string args = match.Groups["commandArgs"].Captures[0].Value.Trim();
                if (String.IsNullOrEmpty(args))
                {
                    return cs;
                }
                cs = this.GetComputeSpecs(args);
            }
            return cs;
        }

        /// <summary>
        /// Maps the named group that succeeded in match to the name stored in ComputeFunction,
        /// expanding abbreviations: MIN gives "minimum" and NUM gives "NUMBER". Numbered group
        /// names fall through the switch unchanged.
        /// </summary>
        private String GetFunctionNameFromToken(string token, Match match)
        {
            String sFunctionName = string.Empty;
            foreach (string name in regexFunction.GetGroupNames())
            {
                if (match.Groups[name].Success)
                {
                    switch (name)
                    {
                        case "avg":
                            sFunctionName = "avg";
                            break;
                        case "count":
                            sFunctionName = "count";
                            break;
                        case "min":
                            sFunctionName = "minimum";
                            break;
                        case "max":
                            sFunctionName = "maximum";
                            break;
                        case "number":
                            // This name comes out upper case; every other name here is lower case.
                            sFunctionName = "number".ToUpperInvariant();
                            break;
                        case "sum":
                            sFunctionName = "sum";
                            break;
                        case "std":
                            sFunctionName = "std";
                            break;
                        case "var":
                            sFunctionName = "variance";
                            break;
                    }
                }
            }
            return sFunctionName;
        }
        /// <summary>
        /// Consumes function entries from the front of computespec and leaves the rest in it for
        /// the caller. Each entry is a function name, optionally followed by LABEL and one token;
        /// without LABEL the label is the function name. For example, "SUM LABEL Total AVG OF sal
        /// ON dept" yields (sum, Total) and (avg, avg) and leaves "OF sal ON dept". Throws
        /// NoComputeFunctions when the first token is not a function.
        /// </summary>
        internal List<ComputeFunction> GetComputeFunctions(ref string computespec)
        {
            List<ComputeFunction> functionList = new List<ComputeFunction>();
            String computeFuncName = String.Empty;
            String labelText = String.Empty;
            Tuple<string, int> token = null;
            Match match = null;

            computespec = computespec.Trim();
            while (computespec.Length > 0)
            {
                // Item2 is used as the count of characters to skip in the trimmed text to move
                // past the token.
                token = OracleSQLPlusHelper.GetFirstStringToken(computespec, true, true);
                match = regexFunction.Match(token.Item1);
                // The first token that is not a function name, normally OF, ends the list.
                if (!match.Success)
                {
                    break;
                }
                computeFuncName = GetFunctionNameFromToken(token.Item1.Trim(), match);
                computespec = computespec.Trim().Substring(token.Item2).Trim();
                token = OracleSQLPlusHelper.GetFirstStringToken(computespec, true, true);
                // LABEL takes exactly one following token as its text; ComputeFunction keeps that
                // raw text for display.
                if (String.Equals(token.Item1, OracleSQLPlusConstants.LABEL, StringComparison.InvariantCultureIgnoreCase))
                {
                    computespec = computespec.Trim().Substring((token.Item2)).Trim();
                    token = OracleSQLPlusHelper.GetFirstStringToken(computespec, true, true);
                    labelText = token.Item1.Trim();
                    computespec = computespec.Trim().Substring((token.Item2)).Trim();
                }
                else
                {
                    labelText = computeFuncName.ToString();
                }
                functionList.Add(new ComputeFunction(computeFuncName, labelText));
            }
            if (functionList.Count == 0)
            {
                throw OracleSQLPlusExceptionFactory.GetException(OracleSQLPlusErrorCode.NoComputeFunctions);
            }
            return functionList;
        }

        /// <summary>
        /// Writes one line per definition in the form COMPUTE fn LABEL label ... OF col ON
        /// breakcol, using the text as typed. An empty list produces the localized no-definitions
        /// message instead.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            if (this.ComputeSpecs.Count > 0)
            {
                foreach (ComputeSpecification cs in this.ComputeSpecs)
                {
                    sb.Append(OracleSQLPlusConstants.COMPUTE).Append(OracleSQLPlusConstants.SPACE);
                    foreach (ComputeFunction function in cs.ComputeFunctions)
                    {
                        sb.Append(function.Name).Append(OracleSQLPlusConstants.SPACE);
                        sb.Append(OracleSQLPlusConstants.LABEL).Append(OracleSQLPlusConstants.SPACE);
                        sb.Append(function.DisplayLabelText).Append(OracleSQLPlusConstants.SPACE);
                    }
                    sb.Append(OracleSQLPlusConstants.OF).Append(OracleSQLPlusConstants.SPACE);
                    sb.Append(cs.DisplayColumn).Append(OracleSQLPlusConstants.SPACE);
                    sb.Append("ON").Append(OracleSQLPlusConstants.SPACE);
                    sb.Append(cs.BreakDisplayColumn);
                    sb.AppendLine();
                }
            }
            else
            {
                sb.Append(LocalizedResources.NoComputeDefined);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Reads column tokens from the front of computeSpec, consuming each one, until a stop word
        /// or the end. With ofCol true it reads the OF list and stops before ON, and a second OF
        /// throws. With ofCol false it reads the ON list to the end, and any ON or OF there throws.
        /// An empty list throws MissingColsForONOFFKeyword.
        /// </summary>
        private List<string> GetColumns(bool ofCol, ref string computeSpec)
        {
            List<string> columnList = new List<string>();
            Tuple<string, int> token = null;

            while (computeSpec.Length > 0)
            {
                token = OracleSQLPlusHelper.GetFirstStringToken(computeSpec, true, true);
                if (ofCol)
                {
                    if (String.Equals(token.Item1, OracleSQLPlusConstants.OF, StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw OracleSQLPlusExceptionFactory.GetException(OracleSQLPlusErrorCode.ComputeONOFAlreadySpecified, new Object[] { OracleSQLPlusConstants.OF });
                    }
                    else if (String.Equals(token.Item1, "ON", StringComparison.InvariantCultureIgnoreCase)) //Do not compare with OracleSQLPlusConstants.ON
                    {//Done!!
                        // ON is left in computeSpec for GetComputeSpecs to consume.
                        break;
                    }
                }
                else
                {
                    if (String.Equals(token.Item1, "ON", StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw OracleSQLPlusExceptionFactory.GetException(OracleSQLPlusErrorCode.ComputeONOFAlreadySpecified, new Object[] { "ON" });
                    }
                    else if (String.Equals(token.Item1, OracleSQLPlusConstants.OF, StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw OracleSQLPlusExceptionFactory.GetException(OracleSQLPlusErrorCode.ComputeONOFAlreadySpecified, new Object[] { OracleSQLPlusConstants.OF });
                    }
                }
               
                columnList.Add(token.Item1.Trim());
                computeSpec = computeSpec.Trim().Substring((token.Item2)).Trim();
            }
            if (columnList.Count == 0)
            {
                if (ofCol)
                {
                    throw OracleSQLPlusExceptionFactory.GetException(OracleSQLPlusErrorCode.MissingColsForONOFFKeyword, new Object[] { "OFF" });
                }
                else
                {
                    throw OracleSQLPlusExceptionFactory.GetException(OracleSQLPlusErrorCode.MissingColsForONOFFKeyword, new Object[] { "ON" });
                }
            }

            return columnList;
        }

        /// <summary>
        /// The clause order is fixed: functions, then OF and its columns, then ON and its columns.
        /// The result is the cross product of OF and ON columns, so OF a b ON x y gives four
        /// specifications: (a,x), (a,y), (b,x), (b,y).
        /// </summary>
        private List<ComputeSpecification> GetComputeSpecs(string strcomputespec)
        {
            Tuple<string, int> tok = null;
            List<ComputeFunction> functionList = this.GetComputeFunctions(ref strcomputespec);

            tok = OracleSQLPlusHelper.GetFirstStringToken(strcomputespec.Trim(), true, true);
            // Anything other than OF after the functions is rejected, with a separate error when
            // nothing is left at all.
            if (String.Equals(tok.Item1, OracleSQLPlusConstants.OF, StringComparison.InvariantCultureIgnoreCase))
            {
                strcomputespec = strcomputespec.Substring((tok.Item2)).Trim();
            }
            else if (strcomputespec.Length == 0)
            {
                throw OracleSQLPlusExceptionFactory.GetException(OracleSQLPlusErrorCode.ONOFFKeyword);
            }
            else
            {
                throw OracleSQLPlusExceptionFactory.GetException(OracleSQLPlusErrorCode.UnKnownComputeOption, new Object[] { tok.Item1 });
            }

            List<string> computeCols = GetColumns(true, ref strcomputespec);

            // GetColumns(true) stops only at ON or at the end, so the text here either starts with
            // ON or is empty.
            tok = OracleSQLPlusHelper.GetFirstStringToken(strcomputespec.Trim(), true, true);
            if (String.Equals(tok.Item1, "ON", StringComparison.InvariantCultureIgnoreCase))
            {
                strcomputespec = strcomputespec.Substring((tok.Item2)).Trim();
            }
            else if (strcomputespec.Length == 0)
            {
                throw OracleSQLPlusExceptionFactory.GetException(OracleSQLPlusErrorCode.MissingONKeyword);
            }

            List<string> breakCols = GetColumns(false, ref strcomputespec);

            List<ComputeSpecification> cs = new List<ComputeSpecification>();
            foreach (String col in computeCols)
            {
                foreach (String bcol in breakCols)
                {
                    ComputeSpecification spec = new ComputeSpecification();
                    spec.ColumnName = col;
                    spec.BreakColumn = bcol;
                    // Every specification built from one command shares this same list instance.
                    spec.ComputeFunctions = functionList;
                    cs.Add(spec);
                }
            }
            return cs;
        }

        #region CLEAR

        /// <summary>
        /// Empties the list in place without raising ComputeChanged; a null list is left alone.
        /// </summary>
        public void ClearComputes()
        {
            if (this.ComputeSpecs != null)
            {
                this.ComputeSpecs.Clear();
            }
        }

        #endregion CLEAR


    }

    /// <summary>
    /// Carries the definitions to ComputeChanged subscribers; RaiseComputeChanged passes the list
    /// reference itself.
    /// </summary>
    internal class ComputeEventArgs : EventArgs
    {
        public List<ComputeSpecification> Computes { get; set; }
    }

    /// <summary>
    /// One COMPUTE entry for a single column and break column pair. Each name setter keeps the
    /// typed value in its Display property and stores the value after ProcessCharacterCase and
    /// RemoveQuotesFromStringIfQuoted; SetValues uses the stored form for matching.
    /// </summary>
    internal class ComputeSpecification
    {
        private String m_BreakColumn;

        public String BreakColumn
        {
            get
            {
                return m_BreakColumn;
            }
            set
            {
                // The display text is saved before processing, so ToString can echo the column
                // exactly as typed.
                this.BreakDisplayColumn = value;
                String processedText = OracleSQLPlusHelper.ProcessCharacterCase(value);
                processedText = OracleSQLPlusHelper.RemoveQuotesFromStringIfQuoted(processedText);
                this.m_BreakColumn = processedText;
            }
        }

        private String m_ColumnName;


        public String ColumnName
        {
            get
            {
                return m_ColumnName;
            }
            set
            {
                this.DisplayColumn = value;
                String processedText = OracleSQLPlusHelper.ProcessCharacterCase(value);
                processedText = OracleSQLPlusHelper.RemoveQuotesFromStringIfQuoted(processedText);
                this.m_ColumnName = processedText;
            }
        }

        public string DisplayColumn { get; set; }
        public string BreakDisplayColumn { get; set; }

        internal List<ComputeFunction> ComputeFunctions
        {
            get;
            set;
        }

        /// <summary>
        /// Both names are set through their setters, so the display properties also start as empty
        /// strings.
        /// </summary>
        public ComputeSpecification()
        {
            this.ColumnName = String.Empty;
            this.BreakColumn = String.Empty;
            this.ComputeFunctions = new List<ComputeFunction>();
        }


        /// <summary>
        /// Hashing and equality use ColumnName alone, so two specifications for the same column but
        /// different break columns compare equal.
        /// </summary>
        public override int GetHashCode()
        {
            return this.ColumnName.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if ((obj is ComputeSpecification) == false)
            {
                return false;
            }
            if (((ComputeSpecification)obj).ColumnName == this.ColumnName)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// One function of a definition, together with its label. The static table maps each
    /// ComputeFunctionType to its abbreviation pattern, and the constructor tests these patterns
    /// against the function name to set FunctionType.
    /// </summary>
    internal class ComputeFunction
    {
        private string m_LabelText;

        static private Dictionary<ComputeFunctionType, String> m_FunctionOrder;

        static ComputeFunction()
        {
            m_FunctionOrder = new Dictionary<ComputeFunctionType,string>();
            m_FunctionOrder.Add(ComputeFunctionType.AVG, "avg");
            m_FunctionOrder.Add(ComputeFunctionType.COUNT, @"COU[NT]");
            m_FunctionOrder.Add(ComputeFunctionType.MINIMUM, @"MIN[IMUM]");
            m_FunctionOrder.Add(ComputeFunctionType.MAXIMUM, @"MAX[IMUM]");
            m_FunctionOrder.Add(ComputeFunctionType.NUMBER, @"NUM[BER]");
            m_FunctionOrder.Add(ComputeFunctionType.SUM, "sum");
            m_FunctionOrder.Add(ComputeFunctionType.STD, "std");
            m_FunctionOrder.Add(ComputeFunctionType.VARIANCE, @"VAR[IANCE]");
        }

        internal string Name
        {
            set;
            get;
        }

        public string LabelText
        {
            get
            {
                return m_LabelText;
            }
            // DisplayLabelText keeps the value as given, and the stored label is the value after
            // RemoveQuotesFromStringIfQuoted.
            set
            {
                this.DisplayLabelText = value;
                String processedText = OracleSQLPlusHelper.RemoveQuotesFromStringIfQuoted(value);
                this.m_LabelText = processedText;
            }
        }

        public string DisplayLabelText { get; set; }

        /// <summary>
        /// Every type whose pattern matches functionName assigns FunctionType; when none matches,
        /// it keeps the enum's default value.
        /// </summary>
        internal ComputeFunction(String functionName, String labelText)
        {
            this.Name = functionName;
            foreach (ComputeFunctionType type in m_FunctionOrder.Keys)
            {
                if (OracleSQLPlusHelper.IsMatch(OracleSQLPlusHelper.GenerateShortCutRegex(m_FunctionOrder[type]), functionName))
                {
                    this.FunctionType = type;
                }
            }
            this.LabelText = labelText;

        }

        /// <summary>
        /// Puts the label first, then the function name.
        /// </summary>
        public override string ToString()
        {
            return this.LabelText + " " + this.Name;
        }

        public ComputeFunctionType FunctionType
        {
            set
            {
                this.m_FunctionType = value;
            }
            get
            {
                return this.m_FunctionType;
            }
        }

        private ComputeFunctionType m_FunctionType;
    }
}
