using System.Collections.Generic;

namespace Oracle.VsDevTools.ManagedSqlPlus
{
    /// <summary>
    /// The keyword tables the script parser recognises a command by; each lookup hands out a copy.
    /// </summary>
    internal static class OracleSQLPlusSQLStatementTypes
    {
        /// <summary>parser hints in a leading comment</summary>
        internal static readonly OracleSQLPlusSQLCommandInstanceProvider HintTokens = new OracleSQLPlusSQLCommandInstanceProvider();

        /// <summary>a line that is only the block or SQL terminator</summary>
        internal static readonly OracleSQLPlusSQLCommandInstanceProvider TerminatorTokens = new OracleSQLPlusSQLCommandInstanceProvider();

        /// <summary>commands recognised by their first one or two characters</summary>
        internal static readonly OracleSQLPlusSQLCommandInstanceProvider NoSpaceRequiredTokens = new OracleSQLPlusSQLCommandInstanceProvider();

        /// <summary>commands recognised by their first word (SQL*Plus abbreviations included)</summary>
        internal static readonly OracleSQLPlusSQLCommandInstanceProvider SpaceRequiredTokens = new OracleSQLPlusSQLCommandInstanceProvider();

        /// <summary>commands recognised by their first words written without blanks, in lower case</summary>
        internal static readonly OracleSQLPlusSQLCommandInstanceProvider MultiToken = new OracleSQLPlusSQLCommandInstanceProvider();

        /// <summary>commands recognised by a first word that others share</summary>
        internal static readonly OracleSQLPlusSQLCommandInstanceProvider HalfRecognizedMultiToken = new OracleSQLPlusSQLCommandInstanceProvider();

        /// <summary>SET options by their shortest abbreviation; the first key the option starts with wins</summary>
        internal static readonly OracleSQLPlusSQLCommandInstanceProvider SetCommands = new OracleSQLPlusSQLCommandInstanceProvider();

        private static OracleSQLPlusSQLCommand Cmd(OracleSQLPlusStmtType type, OracleSQLPlusStmtSubType subType, OracleSQLPlusStmtResultType resultType)
        {
            return new OracleSQLPlusSQLCommand(type, subType, resultType, true);
        }

        /// <summary>
        /// Registers every prefix from the part before "[" up to the full word, in lower case,
        /// under one subtype. "ACC[EPT]" adds acc, acce, accep and accept. "EXIT" has no bracket,
        /// so it adds only exit.
        /// </summary>
        private static void AddSqlPlus(string keyword, OracleSQLPlusStmtSubType subType)
        {
            // "ACC[EPT]": every abbreviation from ACC to ACCEPT
            int open = keyword.IndexOf('[');
            string head = open < 0 ? keyword : keyword.Substring(0, open);
            string full = keyword.Replace("[", string.Empty).Replace("]", string.Empty).ToLowerInvariant();
            for (int length = head.Length; length <= full.Length; length++)
            {
                // TryAdd keeps the first value for a key, so an abbreviation never replaces a
                // keyword added earlier, such as the SQL words, begin, declare or rem.
                SpaceRequiredTokens.TryAdd(full.Substring(0, length), Cmd(OracleSQLPlusStmtType.G_C_SQLPLUS, subType, OracleSQLPlusStmtResultType.G_R_SQLPLUS));
            }
        }

        static OracleSQLPlusSQLStatementTypes()
        {
            // These keys are looked up by name ("blo", "sqlT") by the terminator recogniser; they
            // are never matched against script text.
            TerminatorTokens.TryAdd("blo", Cmd(OracleSQLPlusStmtType.G_C_SQLPLUS, OracleSQLPlusStmtSubType.G_S_BLOCKTERMINATOR_CHAR, OracleSQLPlusStmtResultType.G_R_NONE));
            TerminatorTokens.TryAdd("sqlT", Cmd(OracleSQLPlusStmtType.G_C_SQLPLUS, OracleSQLPlusStmtSubType.G_S_SQLTERMINATOR_CHAR, OracleSQLPlusStmtResultType.G_R_NONE));

            NoSpaceRequiredTokens.TryAdd("--", Cmd(OracleSQLPlusStmtType.G_C_COMMENT, OracleSQLPlusStmtSubType.G_S_COMMENT_SQL, OracleSQLPlusStmtResultType.G_R_NONE));
            NoSpaceRequiredTokens.TryAdd("/*", Cmd(OracleSQLPlusStmtType.G_C_MULTILINECOMMENT, OracleSQLPlusStmtSubType.G_S_COMMENT_SQL, OracleSQLPlusStmtResultType.G_R_NONE));
            NoSpaceRequiredTokens.TryAdd("@@", Cmd(OracleSQLPlusStmtType.G_C_SQLPLUS, OracleSQLPlusStmtSubType.G_S_ATNESTED, OracleSQLPlusStmtResultType.G_R_SQLPLUS));
            NoSpaceRequiredTokens.TryAdd("@", Cmd(OracleSQLPlusStmtType.G_C_SQLPLUS, OracleSQLPlusStmtSubType.G_S_AT, OracleSQLPlusStmtResultType.G_R_SQLPLUS));
            NoSpaceRequiredTokens.TryAdd("/", Cmd(OracleSQLPlusStmtType.G_C_SQLPLUS, OracleSQLPlusStmtSubType.G_S_RUN, OracleSQLPlusStmtResultType.G_R_SQLPLUS));
            // A "<<" label starts a PL/SQL block, as BEGIN does.
            NoSpaceRequiredTokens.TryAdd("<<", Cmd(OracleSQLPlusStmtType.G_C_PLSQL, OracleSQLPlusStmtSubType.G_S_PLSQLLABEL, OracleSQLPlusStmtResultType.G_R_PLSQL));

            // Result type per keyword: queries, DML, DDL, or none for COMMIT, ROLLBACK, SAVEPOINT,
            // LOCK, EXPLAIN and CALL.
            var sql = new Dictionary<string, (OracleSQLPlusStmtSubType, OracleSQLPlusStmtResultType)>
            {
                ["select"] = (OracleSQLPlusStmtSubType.G_S_SELECT, OracleSQLPlusStmtResultType.G_R_QUERY),
                ["with"] = (OracleSQLPlusStmtSubType.G_S_WITH, OracleSQLPlusStmtResultType.G_R_QUERY),
                ["insert"] = (OracleSQLPlusStmtSubType.G_S_INSERT, OracleSQLPlusStmtResultType.G_R_DML),
                ["update"] = (OracleSQLPlusStmtSubType.G_S_UPDATE, OracleSQLPlusStmtResultType.G_R_DML),
                ["delete"] = (OracleSQLPlusStmtSubType.G_S_DELETE, OracleSQLPlusStmtResultType.G_R_DML),
                ["merge"] = (OracleSQLPlusStmtSubType.G_S_MERGE, OracleSQLPlusStmtResultType.G_R_DML),
                ["alter"] = (OracleSQLPlusStmtSubType.G_S_ALTER, OracleSQLPlusStmtResultType.G_R_DDL),
                ["drop"] = (OracleSQLPlusStmtSubType.G_S_DROP, OracleSQLPlusStmtResultType.G_R_DDL),
                ["truncate"] = (OracleSQLPlusStmtSubType.G_S_TRUNCATE, OracleSQLPlusStmtResultType.G_R_DDL),
                ["analyze"] = (OracleSQLPlusStmtSubType.G_S_ANALYZE, OracleSQLPlusStmtResultType.G_R_DDL),
                ["grant"] = (OracleSQLPlusStmtSubType.G_S_GRANT, OracleSQLPlusStmtResultType.G_R_DDL),
                ["revoke"] = (OracleSQLPlusStmtSubType.G_S_REVOKE, OracleSQLPlusStmtResultType.G_R_DDL),
                ["commit"] = (OracleSQLPlusStmtSubType.G_S_COMMIT, OracleSQLPlusStmtResultType.G_R_NONE),
                ["rollback"] = (OracleSQLPlusStmtSubType.G_S_ROLLBACK, OracleSQLPlusStmtResultType.G_R_NONE),
                ["savepoint"] = (OracleSQLPlusStmtSubType.G_S_SAVEPOINT, OracleSQLPlusStmtResultType.G_R_NONE),
                ["lock"] = (OracleSQLPlusStmtSubType.G_S_LOCK, OracleSQLPlusStmtResultType.G_R_NONE),
                ["comment"] = (OracleSQLPlusStmtSubType.G_S_COMMENT, OracleSQLPlusStmtResultType.G_R_DDL),
                ["rename"] = (OracleSQLPlusStmtSubType.G_S_RENAME, OracleSQLPlusStmtResultType.G_R_DDL),
                ["audit"] = (OracleSQLPlusStmtSubType.G_S_AUDIT, OracleSQLPlusStmtResultType.G_R_DDL),
                ["noaudit"] = (OracleSQLPlusStmtSubType.G_S_NOAUDIT, OracleSQLPlusStmtResultType.G_R_DDL),
                ["explain"] = (OracleSQLPlusStmtSubType.G_S_EXPLAIN, OracleSQLPlusStmtResultType.G_R_NONE),
                ["purge"] = (OracleSQLPlusStmtSubType.G_S_PURGE, OracleSQLPlusStmtResultType.G_R_DDL),
                ["flashback"] = (OracleSQLPlusStmtSubType.G_S_FLASHBACK, OracleSQLPlusStmtResultType.G_R_DDL),
                ["call"] = (OracleSQLPlusStmtSubType.G_S_CALL, OracleSQLPlusStmtResultType.G_R_NONE),
            };
            foreach (var entry in sql)
            {
                SpaceRequiredTokens.TryAdd(entry.Key, Cmd(OracleSQLPlusStmtType.G_C_SQL, entry.Value.Item1, entry.Value.Item2));
            }
            // BEGIN and DECLARE start PL/SQL blocks. The parser ends these at a slash, RUN, a
            // block terminator or end of input, never at a semicolon.
            SpaceRequiredTokens.TryAdd("begin", Cmd(OracleSQLPlusStmtType.G_C_PLSQL, OracleSQLPlusStmtSubType.G_S_BEGIN, OracleSQLPlusStmtResultType.G_R_PLSQL));
            SpaceRequiredTokens.TryAdd("declare", Cmd(OracleSQLPlusStmtType.G_C_PLSQL, OracleSQLPlusStmtSubType.G_S_DECLARE, OracleSQLPlusStmtResultType.G_R_PLSQL));
            // REM and REMARK are comments that end with their line.
            SpaceRequiredTokens.TryAdd("rem", Cmd(OracleSQLPlusStmtType.G_C_COMMENT, OracleSQLPlusStmtSubType.G_S_COMMENT_PLUS, OracleSQLPlusStmtResultType.G_R_NONE));
            SpaceRequiredTokens.TryAdd("remark", Cmd(OracleSQLPlusStmtType.G_C_COMMENT, OracleSQLPlusStmtSubType.G_S_COMMENT_PLUS, OracleSQLPlusStmtResultType.G_R_NONE));

            AddSqlPlus("ACC[EPT]", OracleSQLPlusStmtSubType.G_S_ACCEPT);
            AddSqlPlus("STA[RT]", OracleSQLPlusStmtSubType.G_S_START);
            AddSqlPlus("CONN[ECT]", OracleSQLPlusStmtSubType.G_S_CONNECT);
            AddSqlPlus("DISC[ONNECT]", OracleSQLPlusStmtSubType.G_S_DISCONNECT);
            AddSqlPlus("COMP[UTE]", OracleSQLPlusStmtSubType.G_S_COMPUTE);
            AddSqlPlus("DEF[INE]", OracleSQLPlusStmtSubType.G_S_DEFINE);
            AddSqlPlus("UNDEF[INE]", OracleSQLPlusStmtSubType.G_S_UNDEFINE);
            AddSqlPlus("DESC[RIBE]", OracleSQLPlusStmtSubType.G_S_DESCRIBE);
            AddSqlPlus("EXEC[UTE]", OracleSQLPlusStmtSubType.G_S_EXECUTE);
            AddSqlPlus("EXIT", OracleSQLPlusStmtSubType.G_S_EXIT);
            AddSqlPlus("QUIT", OracleSQLPlusStmtSubType.G_S_EXIT);
            AddSqlPlus("I[NPUT]", OracleSQLPlusStmtSubType.G_S_INPUT);
            AddSqlPlus("PRO[MPT]", OracleSQLPlusStmtSubType.G_S_PROMPT);
            AddSqlPlus("PASSW[ORD]", OracleSQLPlusStmtSubType.G_S_PWORD);
            AddSqlPlus("PRI[NT]", OracleSQLPlusStmtSubType.G_S_PRINT);
            AddSqlPlus("R[UN]", OracleSQLPlusStmtSubType.G_S_RUN);
            AddSqlPlus("L[IST]", OracleSQLPlusStmtSubType.G_S_LIST);
            // C[HANGE] also supplies the "change" key, which the parser uses when a line starts
            // with a number.
            AddSqlPlus("C[HANGE]", OracleSQLPlusStmtSubType.G_S_CHANGE);
            AddSqlPlus("SPO[OL]", OracleSQLPlusStmtSubType.G_S_SPOOL);
            AddSqlPlus("VAR[IABLE]", OracleSQLPlusStmtSubType.G_S_VARIABLE);
            AddSqlPlus("WHENEVER", OracleSQLPlusStmtSubType.G_S_WHENEVER);
            AddSqlPlus("XQUERY", OracleSQLPlusStmtSubType.G_S_XQUERY);
            AddSqlPlus("SHO[W]", OracleSQLPlusStmtSubType.G_S_SHOW);
            AddSqlPlus("HO[ST]", OracleSQLPlusStmtSubType.G_S_HOST);
            AddSqlPlus("CL[EAR]", OracleSQLPlusStmtSubType.G_S_CLEAR);
            AddSqlPlus("COL[UMN]", OracleSQLPlusStmtSubType.G_S_COLUMN);
            AddSqlPlus("BRE[AK]", OracleSQLPlusStmtSubType.G_S_BREAK);

            // A stripped line starting with "createpackagebody" also starts with "createpackage",
            // and one starting with "createtypebody" also starts with "createtype". Which key the
            // parser tries first decides the subtype.
            var plsqlObjects = new Dictionary<string, OracleSQLPlusStmtSubType>
            {
                ["packagebody"] = OracleSQLPlusStmtSubType.G_S_CREATE_PACKAGE_BODY,
                ["package"] = OracleSQLPlusStmtSubType.G_S_CREATE_PACKAGE_HEADER,
                ["procedure"] = OracleSQLPlusStmtSubType.G_S_CREATE_PROCEDURE,
                ["function"] = OracleSQLPlusStmtSubType.G_S_CREATE_FUNCTION,
                ["trigger"] = OracleSQLPlusStmtSubType.G_S_CREATE_TRIGGER,
                ["typebody"] = OracleSQLPlusStmtSubType.G_S_CREATE_TYPE_BODY,
                ["type"] = OracleSQLPlusStmtSubType.G_S_CREATE_TYPE,
                ["library"] = OracleSQLPlusStmtSubType.G_S_CREATE_LIBRARY,
                ["andcompilejava"] = OracleSQLPlusStmtSubType.G_S_CREATE_JAVA,
                ["andresolvejava"] = OracleSQLPlusStmtSubType.G_S_CREATE_JAVA,
                ["java"] = OracleSQLPlusStmtSubType.G_S_CREATE_JAVA,
            };
            var sqlObjects = new Dictionary<string, OracleSQLPlusStmtSubType>
            {
                ["table"] = OracleSQLPlusStmtSubType.G_S_CREATE_TABLE,
                ["globaltemporarytable"] = OracleSQLPlusStmtSubType.G_S_CREATE_TABLE,
                ["view"] = OracleSQLPlusStmtSubType.G_S_CREATE_VIEW,
                ["forceview"] = OracleSQLPlusStmtSubType.G_S_CREATE_VIEW,
                ["noforceview"] = OracleSQLPlusStmtSubType.G_S_CREATE_VIEW,
                ["materializedview"] = OracleSQLPlusStmtSubType.G_S_CREATE_VIEW,
                ["index"] = OracleSQLPlusStmtSubType.G_S_CREATE_INDEX,
                ["uniqueindex"] = OracleSQLPlusStmtSubType.G_S_CREATE_INDEX,
                ["bitmapindex"] = OracleSQLPlusStmtSubType.G_S_CREATE_INDEX,
                ["sequence"] = OracleSQLPlusStmtSubType.G_S_CREATE_SEQUENCE,
                ["synonym"] = OracleSQLPlusStmtSubType.G_S_CREATE_SYNONYM,
                ["publicsynonym"] = OracleSQLPlusStmtSubType.G_S_CREATE_SYNONYM,
                ["user"] = OracleSQLPlusStmtSubType.G_S_CREATE_USER,
                ["role"] = OracleSQLPlusStmtSubType.G_S_CREATE_ROLE,
            };
            // Builds every combination of create form, edition clause and object word. That is 2 x
            // 3 x 25 = 150 keys, such as "createorreplaceeditionablepackagebody" and
            // "createtable". They are compared with a line that has its blanks removed and is
            // lower-cased.
            foreach (string create in new[] { "createorreplace", "create" })
            {
                // The empty string yields the forms without EDITIONABLE or NONEDITIONABLE.
                foreach (string edition in new[] { "editionable", "noneditionable", string.Empty })
                {
                    foreach (var entry in plsqlObjects)
                    {
                        MultiToken.TryAdd(create + edition + entry.Key, Cmd(OracleSQLPlusStmtType.G_C_PLSQL, entry.Value, OracleSQLPlusStmtResultType.G_R_PLSQL));
                    }
                    foreach (var entry in sqlObjects)
                    {
                        MultiToken.TryAdd(create + edition + entry.Key, Cmd(OracleSQLPlusStmtType.G_C_SQL, entry.Value, OracleSQLPlusStmtResultType.G_R_DDL));
                    }
                }
            }
            // The SQL SET statements get full keys so they are told apart from SQL*Plus SET before
            // the generic "set" fallback is tried.
            MultiToken.TryAdd("settransaction", Cmd(OracleSQLPlusStmtType.G_C_SQL, OracleSQLPlusStmtSubType.G_S_SET_TRANSACTION, OracleSQLPlusStmtResultType.G_R_NONE));
            MultiToken.TryAdd("setrole", Cmd(OracleSQLPlusStmtType.G_C_SQL, OracleSQLPlusStmtSubType.G_S_SET_ROLE, OracleSQLPlusStmtResultType.G_R_NONE));
            MultiToken.TryAdd("setconstraint", Cmd(OracleSQLPlusStmtType.G_C_SQL, OracleSQLPlusStmtSubType.G_S_SET_CONSTRAINT, OracleSQLPlusStmtResultType.G_R_NONE));

            // Fallbacks looked at only when no full key matched, such as "set echo on" or a CREATE
            // of an object word missing from the tables above.
            HalfRecognizedMultiToken.TryAdd("set", Cmd(OracleSQLPlusStmtType.G_C_SQLPLUS, OracleSQLPlusStmtSubType.G_S_SET, OracleSQLPlusStmtResultType.G_R_SQLPLUS));
            HalfRecognizedMultiToken.TryAdd("create", Cmd(OracleSQLPlusStmtType.G_C_SQL, OracleSQLPlusStmtSubType.G_S_CREATE_UNKNOWN, OracleSQLPlusStmtResultType.G_R_DDL));

            // Under the first-match rule, "constraint" must stay ahead of "con", which it also
            // starts with. "constraints" still finds "constraint" by prefix.
            var setOptions = new (string, OracleSQLPlusStmtSubType)[]
            {
                ("constraint", OracleSQLPlusStmtSubType.G_S_SET_CONSTRAINT),
                ("role", OracleSQLPlusStmtSubType.G_S_SET_ROLE),
                ("transaction", OracleSQLPlusStmtSubType.G_S_SET_TRANSACTION),
                ("sqlt", OracleSQLPlusStmtSubType.G_S_SET_SQLTERMINATOR),
                ("blo", OracleSQLPlusStmtSubType.G_S_SET_BLOCKTERMINATOR),
                ("sqlpre", OracleSQLPlusStmtSubType.G_S_SET_SQLPREFIX),
                ("sqlbl", OracleSQLPlusStmtSubType.G_S_SET_SQLBLANKLINES),
                ("cmds", OracleSQLPlusStmtSubType.G_S_SET_CMDSEP),
                ("def", OracleSQLPlusStmtSubType.G_S_SET_DEFINE),
                ("esc", OracleSQLPlusStmtSubType.G_S_SET_ESCAPE),
                ("con", OracleSQLPlusStmtSubType.G_S_SET_CONCAT),
                ("colsep", OracleSQLPlusStmtSubType.G_S_SET_COLSEP),
                ("hea", OracleSQLPlusStmtSubType.G_S_SET_HEADING),
                ("feed", OracleSQLPlusStmtSubType.G_S_SET_FEEDBACK),
                ("lin", OracleSQLPlusStmtSubType.G_S_SET_LINESIZE),
                ("long", OracleSQLPlusStmtSubType.G_S_SET_LONG),
                ("lobof", OracleSQLPlusStmtSubType.G_S_SET_LOBOFFSET),
                ("mark", OracleSQLPlusStmtSubType.G_S_SET_MARKUP),
                ("null", OracleSQLPlusStmtSubType.G_S_SET_NULL),
                ("recsep", OracleSQLPlusStmtSubType.G_S_SET_RECSEP),
                ("und", OracleSQLPlusStmtSubType.G_S_SET_UNDERLINE),
                ("instance", OracleSQLPlusStmtSubType.G_S_SET_INSTANCE),
                ("worksheetname", OracleSQLPlusStmtSubType.G_S_SET_WORKSHEETNAME),
                ("serverout", OracleSQLPlusStmtSubType.G_S_SET_SERVEROUTPUT),
                ("echo", OracleSQLPlusStmtSubType.G_S_SET_ECHO),
                ("term", OracleSQLPlusStmtSubType.G_S_SET_TERMOUT),
                ("ver", OracleSQLPlusStmtSubType.G_S_SET_VERIFY),
                ("pages", OracleSQLPlusStmtSubType.G_S_SET_PAGESIZE),
                ("timi", OracleSQLPlusStmtSubType.G_S_SET_TIMING),
            };
            foreach (var (key, subType) in setOptions)
            {
                // CONSTRAINT, ROLE and TRANSACTION are SQL statements with no result; every other
                // option is a SQL*Plus setting.
                bool sqlSet = key == "constraint" || key == "role" || key == "transaction";
                SetCommands.TryAdd(key, Cmd(sqlSet ? OracleSQLPlusStmtType.G_C_SQL : OracleSQLPlusStmtType.G_C_SQLPLUS, subType,
                    sqlSet ? OracleSQLPlusStmtResultType.G_R_NONE : OracleSQLPlusStmtResultType.G_R_SQLPLUS));
            }
        }
    }
}
