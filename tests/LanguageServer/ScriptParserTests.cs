using System.Linq;
using Oracle.VsDevTools.ManagedSqlPlus;
using Xunit;

namespace Tests.LanguageServer
{
    public class ScriptParserTests
    {
        /// <summary>
        /// Parsing needs no connection, client or folder, so every dependency is null.
        /// </summary>
        private static OracleSQLPlusSession NewSession()
        {
            return new OracleSQLPlusSession(null, null, null, null, null, null, false, null, null, null, null);
        }

        [Fact]
        public void ScriptSplitsIntoTypedCommandsWithTerminators()
        {
            // The ";" inside quotes does not end the insert. The block and the procedure end only
            // at "/". The comment line is a command of its own.
            string script = string.Join("\n",
                "set define off",
                "-- a comment",
                "select *",
                "  from dual;",
                "insert into t values (1, 'a;b');",
                "begin",
                "  dbms_output.put_line('x');",
                "end;",
                "/",
                "create or replace procedure p as",
                "begin null; end;",
                "/",
                "prompt done",
                "foo bar");
            var commands = NewSession().FetchParsedQueries(script, ScriptSourceType.Text).Cast<OracleSQLPlusSQLCommand>().ToList();

            Assert.Equal(
                new[]
                {
                    OracleSQLPlusStmtSubType.G_S_SET_DEFINE, OracleSQLPlusStmtSubType.G_S_COMMENT_SQL, OracleSQLPlusStmtSubType.G_S_SELECT,
                    OracleSQLPlusStmtSubType.G_S_INSERT, OracleSQLPlusStmtSubType.G_S_BEGIN, OracleSQLPlusStmtSubType.G_S_CREATE_PROCEDURE,
                    OracleSQLPlusStmtSubType.G_S_PROMPT, OracleSQLPlusStmtSubType.G_S_UNKNOWN
                },
                commands.Select(c => c.StmtSubType));
            Assert.Equal(OracleSQLPlusStmtType.G_C_SQLPLUS, commands[0].StmtType);
            Assert.Equal(OracleSQLPlusStmtType.G_C_SQL, commands[2].StmtType);
            Assert.Equal(";", commands[2].StatementTerminator);
            Assert.Equal(3, commands[2].EndLine);
            Assert.Contains("'a;b'", commands[3].ModifiedSQL);
            Assert.Equal(OracleSQLPlusStmtType.G_C_PLSQL, commands[4].StmtType);
            Assert.Equal("/", commands[4].StatementTerminator);
            Assert.EndsWith("end;", commands[4].ModifiedSQL.Trim());
            Assert.Equal("Procedure", commands[5].ObjectType);
        }

        [Fact]
        public void SqlTerminatorChangedBySetIsUsedForTheFollowingStatements()
        {
            OracleSQLPlusSession session = NewSession();
            // Once "!" is the terminator, ";" ends nothing. The second command therefore runs from
            // "select 2" through "select 3 from dual!".
            session.SET_SQLTERMINATOR.Apply("!");
            var commands = session.FetchParsedQueries("select 1 from dual!\nselect 2 from dual;\nselect 3 from dual!", ScriptSourceType.Text)
                .Cast<OracleSQLPlusSQLCommand>().ToList();

            Assert.Equal(2, commands.Count);
            Assert.Equal("!", commands[0].StatementTerminator);
            Assert.Contains("select 2 from dual;", commands[1].ModifiedSQL);
        }
    }
}
