using System;
using System.Text.RegularExpressions;

namespace Oracle.VsDevTools.ManagedSqlPlus.Commands
{
    /// <summary>
    /// SET option value: the text after the option word is handed to <see cref="Apply"/>.
    /// </summary>
    internal abstract class OracleSQLPlusSetCommand : OracleSQLPlusISystemVariable
    {
        /// <summary>
        /// Returns everything after the option word, trimmed, with all trailing semicolons removed.
        /// For example, "SET FEEDBACK 10;" gives "10" and "SET HEADING" gives "". Text that does
        /// not match also gives "".
        /// </summary>
        protected override object Parse(OracleSQLPlusISQLCommand iSQLCommand)
        {
            string text = OracleSQLPlusHelper.RemoveContinuationChar(iSQLCommand.ModifiedSQL ?? string.Empty).Trim().TrimEnd(';').Trim();
            Match match = Regex.Match(text, @"^SET\s+\S+\s*(?<value>.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return match.Success ? match.Groups["value"].Value.Trim() : string.Empty;
        }

        protected override void SetValues(OracleSQLPlusISQLCommand command, object result, OracleSQLPlusSession sQLPLUSSession)
        {
            string value = (string)result;
            // Quotes are removed before validation, but the error message shows the value as
            // typed.
            if (!Apply(OracleSQLPlusHelper.RemoveQuotesFromStringIfQuoted(value)))
            {
                throw new OracleSQLPlusException(OracleSQLPlusErrorCode.UNKNOWN_COMMAND_IGNORED,
                    string.Format("SP2-0268: {0} option not a valid number or value \"{1}\"", Name.ToLowerInvariant(), value));
            }
        }

        /// <summary>Stores the value; false when it is not valid for the option.</summary>
        internal abstract bool Apply(string value);

        protected static bool? OnOff(string value)
        {
            if (value.Equals("ON", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (value.Equals("OFF", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            return null;
        }

        /// <summary>
        /// Matches the option name down to the abbreviation the SET table keeps for it.
        /// </summary>
        internal override string GetKeywordRegex()
        {
            string name = Name.ToLowerInvariant();
            // The first table key that prefixes the lowercased name sets the shortest accepted
            // form. With a key "feed", the pattern comes from "FEED[BACK]" and accepts FEED
            // through FEEDBACK. With no matching key, only the full name is accepted.
            foreach (string key in OracleSQLPlusSQLStatementTypes.SetCommands.Keys)
            {
                if (name.StartsWith(key))
                {
                    return OracleSQLPlusHelper.GenerateShortCutRegex(Name.Substring(0, key.Length) + "[" + Name.Substring(key.Length) + "]");
                }
            }
            return OracleSQLPlusHelper.GenerateShortCutRegex(Name);
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>An option that is ON/OFF or one character, which turns it on.</summary>
    internal abstract class OracleSQLPlusSetCharacterCommand : OracleSQLPlusSetCommand
    {
        private readonly string m_default;
        private readonly bool m_emptyWhenOff;
        private string m_character;

        /// <summary>
        /// With emptyWhenOff, SpecialCharacter is empty while off. Otherwise the stored character
        /// is returned even when off.
        /// </summary>
        protected OracleSQLPlusSetCharacterCommand(string defaultCharacter, bool on, bool emptyWhenOff = false)
        {
            m_default = m_character = defaultCharacter;
            On = on;
            m_emptyWhenOff = emptyWhenOff;
        }

        public bool On { get; set; }

        public bool IsOn => On;

        public string SpecialCharacter => (On || !m_emptyWhenOff) ? m_character : string.Empty;

        internal override bool Apply(string value)
        {
            bool? onOff = OnOff(value);
            if (onOff.HasValue)
            {
                On = onOff.Value;
                // Turning the option ON keeps the character last set. The default is restored only
                // when none is stored.
                if (On && string.IsNullOrEmpty(m_character))
                {
                    m_character = m_default;
                }
                return true;
            }
            // A value is accepted only if it is exactly one character that is not a letter, a
            // digit or whitespace. Setting it also turns the option on, so "^" gives On with "^".
            if (value.Length != 1 || char.IsLetterOrDigit(value[0]) || char.IsWhiteSpace(value[0]))
            {
                return false;
            }
            m_character = value;
            On = true;
            return true;
        }
    }

    internal class OracleSQLPlusSetSQLTerminatorCommand : OracleSQLPlusSetCharacterCommand
    {
        public OracleSQLPlusSetSQLTerminatorCommand() : base(";", true) { }
        public override string Name => "SQLTERMINATOR";
    }

    internal class OracleSQLPlusSetBlockTerminatorCommand : OracleSQLPlusSetCharacterCommand
    {
        public OracleSQLPlusSetBlockTerminatorCommand() : base(".", true) { }
        public override string Name => "BLOCKTERMINATOR";
    }

    internal class OracleSQLPlusSetSQLPrefixCommand : OracleSQLPlusSetCharacterCommand
    {
        public OracleSQLPlusSetSQLPrefixCommand() : base("#", true) { }
        public override string Name => "SQLPREFIX";
    }

    internal class OracleSQLPlusSetCmdsepCommand : OracleSQLPlusSetCharacterCommand
    {
        public OracleSQLPlusSetCmdsepCommand() : base(";", false) { }
        public override string Name => "CMDSEP";
    }

    internal class OracleSQLPlusSetEscapeCommand : OracleSQLPlusSetCharacterCommand
    {
        public OracleSQLPlusSetEscapeCommand() : base("\\", false, true) { }
        public override string Name => "ESCAPE";
    }

    internal class OracleSQLPlusSetUnderlineCommand : OracleSQLPlusSetCharacterCommand
    {
        public OracleSQLPlusSetUnderlineCommand() : base("-", true, true) { }
        public override string Name => "UNDERLINE";
    }

    internal class OracleSQLPlusSetDefineCommand : OracleSQLPlusSetCharacterCommand
    {
        public OracleSQLPlusSetDefineCommand() : base("&", true) { }
        public override string Name => "DEFINE";
        public string SubtitutionCharacter => SpecialCharacter;
    }

    internal class OracleSQLPlusSetConcatCommand : OracleSQLPlusSetCharacterCommand
    {
        public OracleSQLPlusSetConcatCommand() : base(".", true) { }
        public override string Name => "CONCAT";

        /// <summary>
        /// The optional group named terminator that ends a substitution variable reference.
        /// </summary>
        public string GetSubtitutionVariableTerminatorExpression()
        {
            // When off, (?!) never matches. The terminator group still exists, so callers can
            // refer to it either way.
            return On ? "(?<terminator>" + Regex.Escape(SpecialCharacter) + ")" : "(?<terminator>(?!))";
        }
    }

    /// <summary>An ON/OFF option.</summary>
    internal class OracleSQLPlusSetBooleanCommand : OracleSQLPlusSetCommand
    {
        private readonly string m_name;

        public OracleSQLPlusSetBooleanCommand(string name, bool on)
        {
            m_name = name;
            IsOn = on;
        }

        public override string Name => m_name;

        public bool IsOn { get; set; }

        internal override bool Apply(string value)
        {
            bool? onOff = OnOff(value);
            // An invalid value leaves the current state unchanged and reports false.
            IsOn = onOff ?? IsOn;
            return onOff.HasValue;
        }
    }

    internal class OracleSQLPlusSetSQLBlanklinesCommand : OracleSQLPlusSetBooleanCommand
    {
        public OracleSQLPlusSetSQLBlanklinesCommand() : base("SQLBLANKLINES", false) { }
    }

    internal class OracleSQLPlusSetHeadingCommand : OracleSQLPlusSetBooleanCommand
    {
        public OracleSQLPlusSetHeadingCommand() : base("HEADING", true) { }
    }

    /// <summary>FEEDBACK {6|n|ON|OFF}: the row count shown once a query gives at least n rows.</summary>
    internal class OracleSQLPlusSetFeedbackCommand : OracleSQLPlusSetCommand
    {
        public override string Name => "FEEDBACK";

        public bool IsOn { get; set; } = true;

        public int RecordCount { get; set; } = 6;

        internal override bool Apply(string value)
        {
            bool? onOff = OnOff(value);
            if (onOff.HasValue)
            {
                IsOn = onOff.Value;
                // ON resets the threshold to 1. OFF keeps the previous count.
                RecordCount = IsOn ? 1 : RecordCount;
                return true;
            }
            if (!int.TryParse(value, out int count) || count < 0)
            {
                return false;
            }
            // A count of 0 acts as OFF but is stored as 0, so "0" gives IsOn false and RecordCount
            // 0.
            IsOn = count > 0;
            RecordCount = count;
            return true;
        }
    }

    /// <summary>A numeric option.</summary>
    internal class OracleSQLPlusSetNumberCommand : OracleSQLPlusSetCommand
    {
        private readonly string m_name;
        private readonly int m_min;
        private readonly int m_max;

        public OracleSQLPlusSetNumberCommand(string name, int value, int min, int max)
        {
            m_name = name;
            Value = value;
            m_min = min;
            m_max = max;
        }

        public override string Name => m_name;

        public int Value { get; set; }

        public int LINE_SIZE => Value;

        internal override bool Apply(string value)
        {
            // Both bounds are inclusive, so min and max themselves are accepted.
            if (!int.TryParse(value, out int number) || number < m_min || number > m_max)
            {
                return false;
            }
            Value = number;
            return true;
        }
    }

    /// <summary>A text option.</summary>
    internal class OracleSQLPlusSetTextCommand : OracleSQLPlusSetCommand
    {
        private readonly string m_name;

        public OracleSQLPlusSetTextCommand(string name, string value)
        {
            m_name = name;
            Text = value;
        }

        public override string Name => m_name;

        public string Text { get; set; }

        public string Seprator => Text;

        public string NullText => Text;

        /// <summary>INSTANCE LOCAL is no instance</summary>
        public string Instance => Text.Equals("LOCAL", StringComparison.OrdinalIgnoreCase) ? string.Empty : Text;

        internal override bool Apply(string value)
        {
            // Any text is accepted, including an empty value.
            Text = value;
            return true;
        }
    }

    /// <summary>MARKUP HTML {ON|OFF} [TABLE text]</summary>
    internal class OracleSQLPlusSetMarkupCommand : OracleSQLPlusSetCommand
    {
        public override string Name => "MARKUP";

        public bool PrintInHTMLFormat { get; set; }

        public string Table { get; set; } = string.Empty;

        internal override bool Apply(string value)
        {
            // HTML must come first. ON/OFF and TABLE are each optional, and a part that is left
            // out keeps its current setting. OnOff(...).Value cannot be null here because the
            // group matches only ON or OFF.
            Match match = Regex.Match(value, @"^HTML(\s+(?<on>ON|OFF))?(\s+TABLE\s+(?<table>.+))?$", RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                return false;
            }
            if (match.Groups["on"].Success)
            {
                PrintInHTMLFormat = OnOff(match.Groups["on"].Value).Value;
            }
            if (match.Groups["table"].Success)
            {
                Table = OracleSQLPlusHelper.RemoveQuotesFromStringIfQuoted(match.Groups["table"].Value.Trim());
            }
            return true;
        }
    }

    /// <summary>RECSEP {WRAPPED|EACH|OFF}: the line printed after each record (EACH) or after wrapped ones.</summary>
    internal class OracleSQLPlusSetRecsepCommand : OracleSQLPlusSetCommand
    {
        public override string Name => "RECSEP";

        public string Mode { get; set; } = "WRAPPED";

        public char RecordSeparatorChar { get; set; } = ' ';

        internal override bool Apply(string value)
        {
            string mode = value.ToUpperInvariant();
            // Any value starting with WR counts as WRAPPED, for example "WRAP". Values are stored
            // upper-case.
            if (mode.StartsWith("WR"))
            {
                mode = "WRAPPED";
            }
            if (mode != "WRAPPED" && mode != "EACH" && mode != "OFF")
            {
                return false;
            }
            Mode = mode;
            return true;
        }

        public string AppendRecordSeprator(string record, OracleSQLPlusSession session)
        {
            int lineSize = session.SET_LINE_SIZE.LINE_SIZE;
            // In EACH mode every record gets the separator; in WRAPPED mode only records longer
            // than LINESIZE do. The separator is a newline and lineSize separator characters, so
            // the default ' ' with a line size of 80 adds 80 spaces. OFF never appends anything.
            if (Mode == "EACH" || (Mode == "WRAPPED" && record.Length > lineSize))
            {
                return record + Environment.NewLine + new string(RecordSeparatorChar, lineSize);
            }
            return record;
        }
    }
}
