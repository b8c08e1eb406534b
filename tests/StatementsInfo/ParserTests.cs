using System.Collections.Generic;
using System.Linq;
using OracleInternal.SqlAndPlsqlParser;
using OracleInternal.StatementsInfo;
using Xunit;

namespace Tests.StatementsInfo
{
    public class ParserTests
    {
        private static readonly OracleLpParser s_parser = new OracleLpParser(0);

        /// <summary>
        /// Range.End is exclusive, so a range with Start 5 and End 9 yields the four characters
        /// from index 5 to 8.
        /// </summary>
        private static string Text(string s, ParsedItemRange r) => s.Substring(r.Start, r.End - r.Start);

        [Fact]
        public void AliasesInScopeAtCaret_SelectJoinAndSubquery()
        {
            // The caret at sql.Length lands just after "AND ". Appending "d.id = 1;" lets the
            // whole statement parse while the caret still sits in the outer WHERE clause.
            string sql = "SELECT e.name n, d.dname FROM hr.emp e JOIN dept d ON e.d = d.id WHERE e.id IN (SELECT x.id FROM ext x) AND ";
            ParseContext pc = s_parser.CheckStatements(sql + "d.id = 1;");
            Assert.True(pc.Success);

            List<AliasedItem> outer = pc.GetInScopeAliasedItems(sql.Length, ParsedObjectType.Unknown);
            // x belongs to the subquery, so it must not appear among the outer scope's table
            // aliases.
            Assert.Equal(new[] { "d", "e" }, outer.Where(a => a.ParsedObject is ParsedTable).Select(a => a.Alias).OrderBy(a => a));
            ParsedTable emp = (ParsedTable)outer.First(a => a.Alias == "e").ParsedObject;
            Assert.Equal(("hr", "emp"), (emp.Schema, emp.Name));
            AliasedItem n = outer.First(a => a.Alias == "n");
            Assert.Equal(("e", "name"), (((ParsedColumn)n.ParsedObject).Table, ((ParsedColumn)n.ParsedObject).Name));
            // A select-list column with no alias is returned with a null Alias.
            Assert.Contains(outer, a => a.Alias == null && ((a.ParsedObject as ParsedColumn)?.Name == "dname"));

            // Inside the subquery, filtering to tables must yield only ext. Single() fails if the
            // outer e or d leak in.
            List<AliasedItem> inner = pc.GetInScopeAliasedItems(sql.IndexOf("x.id"), ParsedObjectType.Table);
            Assert.Equal("ext", ((ParsedTable)inner.Single().ParsedObject).Name);
            // Peek returns the innermost context at the caret.
            Assert.Equal(StatementContext.where_clause, pc.GetStatementsContexts(sql.Length).Peek());
        }

        [Fact]
        public void IncompleteStatement_GivesStatementContext()
        {
            ParseContext pc = s_parser.CheckStatements("SELECT * FROM t WHERE");
            Assert.False(pc.Success);
            Assert.Equal(ParseErrorType.EndOfText, pc.ErrorInfo.ErrorType);
            Assert.Equal(StatementContext.where_clause, pc.ErrorInfo.StatementContext);
            Assert.True(pc.ErrorInfo.ParseRecovered);

            // as the language service sends it: with a ';' the parse recovers and the tree gives the context
            string sql = "SELECT * FROM t x WHERE ;";
            pc = s_parser.CheckStatements(sql);
            Assert.False(pc.Success);
            Assert.True(pc.ErrorInfo.ParseRecovered);
            // sql.Length - 2 is the space between WHERE and ';'. sql.Length - 1 would be the ';'
            // itself.
            Assert.Equal(StatementContext.where_clause, pc.GetStatementsContexts(sql.Length - 2).Peek());
            Assert.Equal("x", pc.GetInScopeAliasedItems(sql.Length - 2, ParsedObjectType.Table).Single().Alias);
        }

        [Fact]
        public void PlsqlBlock_Declarations()
        {
            string sql =
                "DECLARE\n" +
                "  v NUMBER := 1;\n" +
                "  c CONSTANT VARCHAR2(10) := 'x';\n" +
                "  e EXCEPTION;\n" +
                "  TYPE r IS RECORD (a NUMBER);\n" +
                "  SUBTYPE s IS NUMBER;\n" +
                "  CURSOR cur(p NUMBER) IS SELECT * FROM emp WHERE id = p;\n" +
                "  PROCEDURE pr(a IN NUMBER, b IN OUT VARCHAR2 := 'y') IS\n" +
                "    w DATE;\n" +
                "  BEGIN NULL; END;\n" +
                "  FUNCTION f(x NUMBER) RETURN NUMBER IS BEGIN RETURN x; END f;\n" +
                "BEGIN\n  v := f(2);\nEND;";
            ParseContext pc = s_parser.CheckStatements(sql);
            Assert.True(pc.Success);
            // Names such as a and x are declared more than once, as a record field, a parameter
            // and so on. The first item for each name is kept.
            Dictionary<string, CodeBlockItem> items = pc.CodeBlockItems.Where(i => i.Identifier != null).GroupBy(i => i.Identifier.Name).ToDictionary(g => g.Key, g => g.First());

            CodeBlockAnonymous block = (CodeBlockAnonymous)pc.CodeBlockItems.First(i => i is CodeBlockAnonymous);
            Assert.Equal(sql, Text(sql, block.Range));
            // A declaration's range includes its trailing semicolon.
            Assert.Equal("v NUMBER := 1;", Text(sql, items["v"].Range));
            Assert.Equal(("NUMBER", "1"), (((CodeBlockVariable)items["v"]).DataType, ((CodeBlockVariable)items["v"]).Default));
            Assert.Equal("VARCHAR2(10)", ((CodeBlockConstant)items["c"]).DataType);
            Assert.IsType<CodeBlockException>(items["e"]);
            Assert.Equal("RECORD (a NUMBER)", ((CodeBlockType)items["r"]).TypeDefintion);
            Assert.Equal("NUMBER", ((CodeBlockSubtype)items["s"]).DataType);
            CodeBlockCursor cur = (CodeBlockCursor)items["cur"];
            Assert.Equal("SELECT * FROM emp WHERE id = p", cur.SelectStatement);
            Assert.Equal("p", cur.Parameters.Single().Identifier.Name);

            CodeBlockProcedure pr = (CodeBlockProcedure)items["pr"];
            Assert.Same(block, pr.Parent);
            Assert.Equal(new[] { ParmeterMode.In, ParmeterMode.In_Out }, pr.Parameters.Select(p => p.Mode));
            Assert.Equal("b IN OUT VARCHAR2 := 'y'", Text(sql, pr.Parameters[1].Range));
            Assert.Equal("'y'", pr.Parameters[1].Default);
            Assert.Same(pr, items["w"].Parent);
            Assert.StartsWith("PROCEDURE pr", Text(sql, pr.Range));
            Assert.Equal("NUMBER", ((CodeBlockFunction)items["f"]).ReturnDataType);

            // The returned stack holds the items enclosing the offset, and NULL sits inside pr's
            // body.
            Stack<CodeBlockItem> at = pc.GetCodeBlockItems(sql.IndexOf("NULL"));
            Assert.Contains(pr, at);
        }

        [Fact]
        public void StatementThatDoesNotParse_GivesErrorInfo()
        {
            ParseContext pc = s_parser.CheckStatements("SELECT a FROM t;\nFOO BAR;");
            Assert.False(pc.Success);
            Assert.False(pc.ErrorInfo.ParseRecovered);
            Assert.Equal(ParseErrorType.Scan, pc.ErrorInfo.ErrorType);
            Assert.Contains("\"FOO\"", pc.ErrorInfo.ErrorText);
            Assert.Contains("'SELECT'", pc.ErrorInfo.FollowupTokens);
            // No tree is produced when the parse does not recover.
            Assert.Null(pc.ParseTree);

            // a missing keyword the error context knows is inserted and the statement parsed again
            pc = s_parser.CheckStatements("SELECT a FROM t ORDER x;");
            Assert.Equal(StatementContext.order_by_clause, pc.ErrorInfo.StatementContext);
            Assert.True(pc.ErrorInfo.ParseRecovered);
        }
    }
}
