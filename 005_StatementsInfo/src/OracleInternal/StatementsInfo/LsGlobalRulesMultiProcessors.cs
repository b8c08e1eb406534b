/*
 * Collects statement metadata from an Earley parse tree of SQL or PL/SQL. The array
 * s_vRuleProcessorItems ties grammar head symbols and right-hand-side symbol lists to the static
 * processor methods below, which the multi-rule processor calls while it walks the tree after a
 * successful parse. Each processor casts the shared context to LsRuleProcessorContext and reads
 * the current node, the token list and the script text. It then appends results to the shared
 * ParseContext: column and table aliases, DML table aliases, query scopes, DML scopes or anonymous
 * code blocks. Positions are character offsets taken from token m_vBegin and m_vEnd, with a node's
 * To being one past its last token. Three processors swap in a named rule processor table, process
 * a subtree themselves, and restore the context's table and child-processing flag in a finally
 * block.
 */
using System;
using System.Collections.Generic;
using OracleInternal.SqlAndPlsqlParser;
using OracleInternal.SqlAndPlsqlParser.RuleProcessors;

namespace OracleInternal.StatementsInfo
{
  /// <summary>
  /// Holds no per-parse state of its own; every processor writes only into the ParseContext carried
  /// by the context it receives.
  /// </summary>
  internal static class LsGlobalRulesMultiProcessors
  {
    #region Global rule processors
    /// <summary>
    /// Global rule processors.  These are executed for currently registered rules upon successful parse when
    /// their head symbols are found during a traversal of a parse tree.
    /// </summary>

    #region Multi-rule Rule Processors for all syntaxes
    internal static OracleMbEarleyRuleMultiProcessorAddItem[] s_vRuleProcessorItems =
      new OracleMbEarleyRuleMultiProcessorAddItem[]
      {
        new OracleMbEarleyRuleMultiProcessorAddItem()
        {
          // Each entry pairs a head symbol with right-hand-side symbols and an add type.
          // SpecificRule entries spell out a whole right-hand side, AllRulesStartingWith entries
          // give only a leading symbol, and the block_stmt AllRules entry has an empty list.
          // Several heads appear more than once: three query_table_expression shapes share
          // GetQueryTableExpressionScope, and block_stmt is registered both for its scope and for
          // its DECLARE declarations. Only the second table_reference entry sets m_vUseBaseRules
          // to false; its symbol string is used verbatim.
          m_vHeadSymbol = "select_term",
          m_vRHSSymbols = new string[]{"\"aliased_expr\""},
          m_vRuleProcessor = GetSelectListColumnAliases,
          m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
        },
        new OracleMbEarleyRuleMultiProcessorAddItem()
        {
          m_vHeadSymbol = "select_term",
          m_vRHSSymbols = new string[]{"expr"},
          m_vRuleProcessor = GetSelectListColumnSimple,
          m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
        },
        new OracleMbEarleyRuleMultiProcessorAddItem()
        {
          m_vHeadSymbol = "select_term",
          m_vRHSSymbols = new string[]{"identifier", "'.'", "'*'"},
          m_vRuleProcessor = GetSelectListColumnWithTable,
          m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
        },
        new OracleMbEarleyRuleMultiProcessorAddItem()
        {
          m_vHeadSymbol = "select_term",
          m_vRHSSymbols = new string[]{"identifier", "'.'", "identifier", "'.'", "'*'"},
          m_vRuleProcessor = GetSelectListColumnWithSchemaAndTable,
          m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
        },
        new OracleMbEarleyRuleMultiProcessorAddItem()
        {
          m_vHeadSymbol = "table_reference",
          m_vRHSSymbols = new string[]{"table_reference", "identifier"},
          m_vRuleProcessor = GetFromClauseTableReferenceAliases,
          m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
        },
        new OracleMbEarleyRuleMultiProcessorAddItem()
        {
          m_vHeadSymbol = "table_reference",
          m_vRHSSymbols = new string[]{"table_reference[4,54)"},
          m_vRuleProcessor = GetFromClauseTableReference,
          m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule,
          m_vUseBaseRules = false
        },
        new OracleMbEarleyRuleMultiProcessorAddItem()
        {
          m_vHeadSymbol = "table_reference_or_join_clause",
          m_vRHSSymbols = new string[]{"'('", "table_reference_or_join_clause", "')'", "identifier"},
          m_vRuleProcessor = GetFromClauseTableReferenceOrJoinClauseAliases,
          m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
        },
        new OracleMbEarleyRuleMultiProcessorAddItem()
        {
          m_vHeadSymbol = "table_reference_or_join_clause",
          m_vRHSSymbols = new string[]{"'('", "table_reference_or_join_clause", "')'"},
          m_vRuleProcessor = GetTableReferenceOrJoinClauseScope,
          m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
        },
        new OracleMbEarleyRuleMultiProcessorAddItem()
        {
          m_vHeadSymbol = "scalar_subquery_expression",
          m_vRHSSymbols = new string[]{"'('", "subquery", "')'"},
          m_vRuleProcessor = GetScalarSubqueryExpressionScope,
          m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
        },
        new OracleMbEarleyRuleMultiProcessorAddItem()
        {
          m_vHeadSymbol = "query_table_expression",
          m_vRHSSymbols = new string[]{"'('", "query_table_expression", "')'"},
          m_vRuleProcessor = GetQueryTableExpressionScope,
          m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
        },
        new OracleMbEarleyRuleMultiProcessorAddItem()
        {
          m_vHeadSymbol = "query_table_expression",
          m_vRHSSymbols = new string[]{"'('", "subquery", "subquery_restriction_clause", "')'"},
          m_vRuleProcessor = GetQueryTableExpressionScope,
          m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
        },
        new OracleMbEarleyRuleMultiProcessorAddItem()
        {
          m_vHeadSymbol = "query_table_expression",
          m_vRHSSymbols = new string[]{"'('", "subquery", "')'"},
          m_vRuleProcessor = GetQueryTableExpressionScope,
          m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
        },
        new OracleMbEarleyRuleMultiProcessorAddItem()
        {
          m_vHeadSymbol = "block_stmt",
          m_vRHSSymbols = new string[]{},
          m_vRuleProcessor = GetBlockStatementScope,
          m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.AllRules
        },
        new OracleMbEarleyRuleMultiProcessorAddItem()
        {
          m_vHeadSymbol = "select",
          m_vRHSSymbols = new string[]{"subquery"},
          m_vRuleProcessor = GetSelectScope,
          m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.AllRulesStartingWith
        },
        new OracleMbEarleyRuleMultiProcessorAddItem()
        {
          m_vHeadSymbol = "insert",
          m_vRHSSymbols = new string[]{"'INSERT'"},
          m_vRuleProcessor = GetInsertScope,
          m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.AllRulesStartingWith
        },
        new OracleMbEarleyRuleMultiProcessorAddItem()
        {
          m_vHeadSymbol = "update",
          m_vRHSSymbols = new string[]{"'UPDATE'"},
          m_vRuleProcessor = GetUpdateScope,
          m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.AllRulesStartingWith
        },
        new OracleMbEarleyRuleMultiProcessorAddItem()
        {
          m_vHeadSymbol = "delete",
          m_vRHSSymbols = new string[]{"'DELETE'"},
          m_vRuleProcessor = GetDeleteScope,
          m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.AllRulesStartingWith
        },
        new OracleMbEarleyRuleMultiProcessorAddItem()
        {
          m_vHeadSymbol = "insert_into_clause",
          m_vRHSSymbols = new string[]{"'INTO'"},
          m_vRuleProcessor = GetInsertIntoClauseScope,
          m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.AllRulesStartingWith
        },
        new OracleMbEarleyRuleMultiProcessorAddItem()
        {
         m_vHeadSymbol = "block_stmt",
         m_vRHSSymbols = new string[]{"DECLARE_decls_opt"},
         m_vRuleProcessor = GetBlockStatementDeclarations,
         m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.AllRulesStartingWith
        },
        new OracleMbEarleyRuleMultiProcessorAddItem()
        {
         m_vHeadSymbol = "aliased_dml_table_expression_clause",
         m_vRHSSymbols = new string[]{"aliased_dml_table_expression_clause"},
         m_vRuleProcessor = GetAliasedDmlTableExpressionClause,
         m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
        },
        new OracleMbEarleyRuleMultiProcessorAddItem()
        {
          m_vHeadSymbol = "aliased_dml_table_expression_clause",
          m_vRHSSymbols = new string[]{"aliased_dml_table_expression_clause", "identifier"},
          m_vRuleProcessor = GetAliasedDmlTableExpressionClause_Identifier,
          m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
         }
      };
    #endregion
    #endregion

    #region Supporting methods

      /// <summary>
      /// Handles a select term that has an alias. The AliasedItem range spans the whole term
      /// including the alias, while the ParsedColumn range spans only the first child, the
      /// expression. The item is added to ColumnAliases on every path, and the method returns null.
      /// </summary>
      internal static object GetSelectListColumnAliases(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
      {
        LsRuleProcessorContext ctx = (LsRuleProcessorContext)oCtx;
        ParseContext parseInfo = ctx.ParseInfo;
        ParseNode subtree = ctx.CurrentParseNode;
        List<LexerToken> tokens = ctx.Tokens;

        AliasedItem aliasedItem = new AliasedItem();
        // To is exclusive, so To - 1 is the last token; e.g. From 4 and To 7 cover tokens 4 to 6,
        // from the begin offset of token 4 to the end offset of token 6.
        aliasedItem.Range.Start = tokens[subtree.From].m_vBegin;
        aliasedItem.Range.End = tokens[subtree.To - 1].m_vEnd;

        ParsedColumn parsedColumn = new ParsedColumn();
        aliasedItem.ParsedObject = parsedColumn;

        subtree = subtree.FirstChildNode;
        // The alias is searched for under the node that follows the expression; when no alias node
        // is found, Alias stays unset but the item is still recorded.
        ParseNode aliasNode = subtree.NextNode.FindNode(ctx._c_aliasIdx, ctx.Parser.EarleyGrammar);
        parsedColumn.Range.Start = tokens[subtree.From].m_vBegin;
        parsedColumn.Range.End = tokens[subtree.To - 1].m_vEnd;

        if (aliasNode != null)
          aliasedItem.Alias = tokens[aliasNode.From].m_vContent;

        ParseNode columnNode = subtree.FindNode(ctx._columnIdx, ctx.Parser.EarleyGrammar);

        // A column node that is missing, or that is found only deeper inside the expression rather
        // than being the expression itself, means the term is not a plain column reference, so the
        // raw expression text is stored instead of a name.
        if (columnNode == null || columnNode != subtree)
        {
          parsedColumn.ColumnExpression = subtree.Content(tokens, oCtx.Script);
        }
        else
        {
          // Here the expression itself is the column node: a leaf is an unqualified name,
          // otherwise child 1 holds the column name and child 0 the qualifier.
          List<ParseNode> children = columnNode.Children;

          if (children == null || children.Count == 0)
          {
            parsedColumn.Name = tokens[columnNode.From].m_vContent;
          }
          else
          {
            parsedColumn.Name = tokens[children[1].From].m_vContent;

            subtree = children[0];
            children = subtree.Children;

            // table name or schema, table name
            if (children.Count == 2)
            {
              // A qualifier with two children yields only a table, taken from child 0.
              parsedColumn.Table = tokens[children[0].From].m_vContent;
            }
            else
            {
              // Any other child count is read as schema at child 0 and table at child 2, so the
              // qualifier must then have at least three children.
              parsedColumn.Schema = tokens[children[0].From].m_vContent;
              parsedColumn.Table = tokens[children[2].From].m_vContent;
            }
          }
        }

        // The name _aux_ is reported as ???; unlike GetSelectListColumnSimple, this method keeps
        // the item even when the name is unqualified.
        if (parsedColumn.Name == "_aux_")
        {
          parsedColumn.Name = "???";
        }

        parseInfo.ColumnAliases.Add(aliasedItem);

        return null;
      } //end LsGlobalRulesMultiProcessors.GetSelectListColumnAliases

      /// <summary>
      /// Handles a select term that is a bare expression with no alias, so the item and the column
      /// share one range and Alias is never set. Returns null whether or not the item was added.
      /// </summary>
      internal static object GetSelectListColumnSimple(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
      {
        LsRuleProcessorContext ctx = (LsRuleProcessorContext)oCtx;
        ParseContext parseInfo = ctx.ParseInfo;
        ParseNode subtree = ctx.CurrentParseNode;
        List<LexerToken> tokens = ctx.Tokens;

        AliasedItem aliasedItem = new AliasedItem();
        aliasedItem.Range.Start = tokens[subtree.From].m_vBegin;
        aliasedItem.Range.End = tokens[subtree.To - 1].m_vEnd;

        ParsedColumn parsedColumn = new ParsedColumn();
        aliasedItem.ParsedObject = parsedColumn;
        parsedColumn.Range = aliasedItem.Range;

        // A null result means no column reference was found anywhere in the term, and the whole
        // term text becomes ColumnExpression. A found node is read as a column even when it is
        // nested, which differs from GetSelectListColumnAliases.
        ParseNode columnNode = subtree.FindNode(ctx._columnIdx, ctx.Parser.EarleyGrammar);

        if (columnNode == null)
        {
          parsedColumn.ColumnExpression = subtree.Content(tokens, oCtx.Script);
        }
        else
        {
          List<ParseNode> children = columnNode.Children;

          if (children.Count <= 1)
          {
            parsedColumn.Name = tokens[columnNode.From].m_vContent;
            // An unqualified _aux_ drops the term entirely: the method returns before anything is
            // added to ColumnAliases.
            if (parsedColumn.Name == "_aux_") return null;
          }
          else
          {
            parsedColumn.Name = tokens[children[1].From].m_vContent;
            // A qualified _aux_ is kept but shown as ???.
            if (parsedColumn.Name == "_aux_")
            {
              parsedColumn.Name = "???";
            }

            // Child 0 is the qualifier. With 2 children it names a table, with 4 a schema and a
            // table, and any other count leaves both unset.
            children = children[0].Children;

            // table name or schema, table name
            if (children.Count == 2)
            {
              parsedColumn.Table = tokens[children[0].From].m_vContent;
            }
            else if (children.Count == 4)
            {
              parsedColumn.Schema = tokens[children[0].From].m_vContent;
              parsedColumn.Table = tokens[children[2].From].m_vContent;
            }
          }
        }

        parseInfo.ColumnAliases.Add(aliasedItem);

        return null;
      } //end LsGlobalRulesMultiProcessors.GetSelectListColumnSimple

      /// <summary>
      /// Handles identifier . * in the select list. Child 0 becomes Table and child 2, the asterisk
      /// token, becomes Name, so t.* yields Table t and Name *. No alias is set, and the item is
      /// added to ColumnAliases.
      /// </summary>
      internal static object GetSelectListColumnWithTable(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
      {
        LsRuleProcessorContext ctx = (LsRuleProcessorContext)oCtx;
        ParseContext parseInfo = ctx.ParseInfo;
        ParseNode subtree = ctx.CurrentParseNode;
        List<LexerToken> tokens = ctx.Tokens;

        AliasedItem aliasedItem = new AliasedItem();
        aliasedItem.Range.Start = ctx.Tokens[subtree.From].m_vBegin;
        aliasedItem.Range.End = tokens[subtree.To - 1].m_vEnd;

        ParsedColumn parsedColumn = new ParsedColumn();
        parsedColumn.Range = aliasedItem.Range;
        aliasedItem.ParsedObject = parsedColumn;

        List<ParseNode> children = subtree.Children;
        parsedColumn.Table = tokens[children[0].From].m_vContent;
        parsedColumn.Name = tokens[children[2].From].m_vContent;

        parseInfo.ColumnAliases.Add(aliasedItem);

        return null;
      }

      /// <summary>
      /// Same as GetSelectListColumnWithTable with one more qualifier: children 0, 2 and 4 of s.t.*
      /// give Schema s, Table t and Name *, with the dots at the odd indexes.
      /// </summary>
      internal static object GetSelectListColumnWithSchemaAndTable(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
      {
        LsRuleProcessorContext ctx = (LsRuleProcessorContext)oCtx;
        ParseContext parseInfo = ctx.ParseInfo;
        ParseNode subtree = ctx.CurrentParseNode;
        List<LexerToken> tokens = ctx.Tokens;

        AliasedItem aliasedItem = new AliasedItem();
        aliasedItem.Range.Start = ctx.Tokens[subtree.From].m_vBegin;
        aliasedItem.Range.End = tokens[subtree.To - 1].m_vEnd;

        ParsedColumn parsedColumn = new ParsedColumn();
        parsedColumn.Range = aliasedItem.Range;
        aliasedItem.ParsedObject = parsedColumn;

        List<ParseNode> children = subtree.Children;
        parsedColumn.Schema = tokens[children[0].From].m_vContent;
        parsedColumn.Table = tokens[children[2].From].m_vContent;
        parsedColumn.Name = tokens[children[4].From].m_vContent;

        parseInfo.ColumnAliases.Add(aliasedItem);

        return null;
      }

      /// <summary>
      /// Handles a table reference followed by an alias identifier. The aliased item spans both,
      /// the ParsedTable spans only the inner table reference, and the table's parts are read from
      /// the query_table_expression node found inside it. The item is added to TableAliases on
      /// every path except an unqualified _aux_ name, which returns null without adding anything.
      /// </summary>
      internal static object GetFromClauseTableReferenceAliases(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
      {
        LsRuleProcessorContext ctx = (LsRuleProcessorContext)oCtx;
        ParseContext parseInfo = ctx.ParseInfo;
        ParseNode subtree = ctx.CurrentParseNode;
        List<LexerToken> tokens = ctx.Tokens;

        AliasedItem aliasedItem = new AliasedItem();
        aliasedItem.Range.Start = tokens[subtree.From].m_vBegin;
        aliasedItem.Range.End = tokens[subtree.To - 1].m_vEnd;

        ParsedTable parsedTable = new ParsedTable();
        aliasedItem.ParsedObject = parsedTable;

        ParseNode qTableExprNode = subtree.FirstChildNode;
        // The sibling after the inner table reference is the alias; if there is no sibling, Alias
        // stays unset.
        ParseNode aliasNode = qTableExprNode.NextNode;
        if (aliasNode != null)
          aliasedItem.Alias = tokens[aliasNode.From].m_vContent;

        parsedTable.Range.Start = tokens[qTableExprNode.From].m_vBegin;
        parsedTable.Range.End = tokens[qTableExprNode.To - 1].m_vEnd;

        // The lookup replaces qTableExprNode only after the ParsedTable range was taken, so that
        // range keeps covering the whole inner reference rather than just this node.
        qTableExprNode = qTableExprNode.FindNode(ctx._qteIdx, ctx.Parser.EarleyGrammar);
        List<ParseNode> children = qTableExprNode.Children;

        // Null children leave every table field unset, yet the item is still recorded below.
        if (children != null)
        {
          if (children.Count == 0)
          {
            // A leaf counts as a name only if its payload is an identifier; other leaves record a
            // table with no name.
            if (qTableExprNode.PayloadIn == ctx._idIdx)
            {
              parsedTable.Name = tokens[qTableExprNode.From].m_vContent;
            }
          }
          else if (children[0].PayloadIn == ctx._idIdx)
          {
            // A single identifier child is an unqualified table name.
            if (children.Count == 1)
            {
              parsedTable.Name = tokens[children[0].From].m_vContent;
              if (parsedTable.Name == "_aux_")
                return null;
            }
            else
            {
              //schema name
              parsedTable.Schema = tokens[children[0].From].m_vContent;

              // table name
              if (children[2].PayloadIn == ctx._idIdx)
              {
                // When child 2 is itself an identifier, it is the table name. Otherwise child 2 is
                // a subtree whose child 0 is the name, and when that subtree has three children,
                // its child 2 is the database link.
                parsedTable.Name = tokens[children[2].From].m_vContent;
              }
              else
              {
                children = children[2].Children;

                parsedTable.Name = tokens[children[0].From].m_vContent;
                if (children.Count == 3)
                {
                  // DB link
                  parsedTable.DbLink = tokens[children[2].From].m_vContent;
                }
              }

              // A qualified _aux_ is kept but shown as ???, unlike the unqualified case above.
              if (parsedTable.Name == "_aux_")
              {
                parsedTable.Name = "???";
              }
            } //end else
          }
          else
          {
            // Table function call or such.
            int start = tokens[children[0].From].m_vBegin;
            // When the first child is not an identifier, the raw script text from the start of
            // child 0 through the end of child 2 is kept. Substring takes a length, so begin 20
            // and end 35 give 15 characters.
            parsedTable.TableReferenceExpression = ctx.Script.Substring(start, tokens[children[2].From].m_vEnd - start);
          }
        }

        parseInfo.TableAliases.Add(aliasedItem);

        return null;
      }

      /// <summary>
      /// Handles a table reference without an alias, registered for the table_reference[4,54)
      /// entry. The item and the table share one range and Alias is never set. The parts are
      /// decoded as in GetFromClauseTableReferenceAliases, except that an unqualified _aux_ leaf
      /// here also returns null without adding anything.
      /// </summary>
      internal static object GetFromClauseTableReference(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
      {
        LsRuleProcessorContext ctx = (LsRuleProcessorContext)oCtx;
        ParseContext parseInfo = ctx.ParseInfo;
        ParseNode subtree = ctx.CurrentParseNode;
        List<LexerToken> tokens = ctx.Tokens;

        // The code below reads this node's Children directly, so a query_table_expression node
        // must be found for every registered match.
        ParseNode qTableExprNode = subtree.FindNode(ctx._qteIdx, ctx.Parser.EarleyGrammar);

        AliasedItem aliasedItem = new AliasedItem();
        aliasedItem.Range.Start = tokens[subtree.From].m_vBegin;
        aliasedItem.Range.End = tokens[subtree.To - 1].m_vEnd;

        ParsedTable parsedTable = new ParsedTable();
        parsedTable.Range = aliasedItem.Range;
        aliasedItem.ParsedObject = parsedTable;

        List<ParseNode> children = qTableExprNode.Children;
        if (children != null)
        {
          if (children.Count == 0)
          {
            if (qTableExprNode.PayloadIn == ctx._idIdx)
            {
              parsedTable.Name = tokens[qTableExprNode.From].m_vContent;
              if (parsedTable.Name == "_aux_") return null;
            }
          }
          else if (children[0].PayloadIn == ctx._idIdx)
          {
            if (children.Count == 1)
            {
              parsedTable.Name = tokens[children[0].From].m_vContent;
              if (parsedTable.Name == "_aux_") return null;
            }
            else
            {
              //schema name
              parsedTable.Schema = tokens[children[0].From].m_vContent;

              // table name
              if (children[2].PayloadIn == ctx._idIdx)
              {
                parsedTable.Name = tokens[children[2].From].m_vContent;
              }
              else
              {
                children = children[2].Children;

                parsedTable.Name = tokens[children[0].From].m_vContent;
                if (children.Count == 3)
                {
                  // DB link
                  parsedTable.DbLink = tokens[children[2].From].m_vContent;
                }
              }

              if (parsedTable.Name == "_aux_")
              {
                parsedTable.Name = "???";
              }
            } //end else
          }
          else
          {
            // Table function call or such.
            int start = tokens[children[0].From].m_vBegin;
            parsedTable.TableReferenceExpression = ctx.Script.Substring(start, tokens[children[2].From].m_vEnd - start);
          }
        }

        parseInfo.TableAliases.Add(aliasedItem);

        return null;
      }

      /// <summary>
      /// Handles a parenthesised table reference or join clause followed by an alias; children 0 to
      /// 3 are '(', the inner clause, ')' and the alias. The ParsedTable gets no name, only the
      /// text of the parenthesised part, parentheses included, as TableReferenceExpression.
      /// </summary>
      internal static object GetFromClauseTableReferenceOrJoinClauseAliases(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
      {
        LsRuleProcessorContext ctx = (LsRuleProcessorContext)oCtx;
        ParseContext parseInfo = ctx.ParseInfo;
        ParseNode subtree = ctx.CurrentParseNode;
        List<LexerToken> tokens = ctx.Tokens;
        List<ParseNode> children = subtree.Children;

        AliasedItem aliasedItem = new AliasedItem();
        aliasedItem.Range.Start = tokens[subtree.From].m_vBegin;
        aliasedItem.Range.End = tokens[subtree.To - 1].m_vEnd;

        ParsedTable parsedTable = new ParsedTable();
        aliasedItem.ParsedObject = parsedTable;

        aliasedItem.Alias = tokens[children[3].From].m_vContent;

        parsedTable.Range.Start = tokens[children[0].From].m_vBegin;
        parsedTable.Range.End = tokens[children[2].From].m_vEnd;
        // The length is End - Start; e.g. parentheses at offsets 10 and 30 give Start 10, End 31
        // and 21 characters.
        parsedTable.TableReferenceExpression = ctx.Script.Substring(parsedTable.Range.Start, parsedTable.Range.End - parsedTable.Range.Start);

        parseInfo.TableAliases.Add(aliasedItem);
        // Besides the alias, a query scope is recorded: the whole aliased item's range with one
        // character removed from each end.
        parseInfo.QueryScopes.Add(new QueryScope()
        {
           Start = aliasedItem.Range.Start + 1,
           End = aliasedItem.Range.End - 1,
           QueryScopeType = QueryScopeType.TableReferenceOrJoinClause
        });

        return null;
      }

      /// <summary>
      /// Records a query scope for a parenthesised query_table_expression. All three registered
      /// shapes open with '(' and close with ')', so adding 1 to the start and subtracting 1 from
      /// the end leaves only the text between them. For (x) at offset 10, '(' begins at 10 and ')'
      /// ends at 13, giving a scope from 11 to 12.
      /// </summary>
      internal static object GetQueryTableExpressionScope(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
      {
        LsRuleProcessorContext ctx = (LsRuleProcessorContext)oCtx;
        ParseContext parseInfo = ctx.ParseInfo;
        ParseNode subtree = ctx.CurrentParseNode;
        List<LexerToken> tokens = ctx.Tokens;

        parseInfo.QueryScopes.Add(new QueryScope()
        {
          Start = tokens[subtree.From].m_vBegin + 1,
          End = tokens[subtree.To - 1].m_vEnd - 1,
          QueryScopeType = QueryScopeType.QueryTableExpression
        });

        return null;
      }

      /// <summary>
      /// Applies the same trimming to a parenthesised table_reference_or_join_clause that has no
      /// alias, recorded with the TableReferenceOrJoinClause type.
      /// </summary>
      internal static object GetTableReferenceOrJoinClauseScope(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
      {
        LsRuleProcessorContext ctx = (LsRuleProcessorContext)oCtx;
        ParseContext parseInfo = ctx.ParseInfo;
        ParseNode subtree = ctx.CurrentParseNode;
        List<LexerToken> tokens = ctx.Tokens;

        parseInfo.QueryScopes.Add(new QueryScope()
        {
          Start = tokens[subtree.From].m_vBegin + 1,
          End = tokens[subtree.To - 1].m_vEnd - 1,
          QueryScopeType = QueryScopeType.TableReferenceOrJoinClause
        });

        return null;
      }

      /// <summary>
      /// Applies the same trimming to a scalar subquery in parentheses, so the scope covers the
      /// subquery text only.
      /// </summary>
      internal static object GetScalarSubqueryExpressionScope(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
      {
        LsRuleProcessorContext ctx = (LsRuleProcessorContext)oCtx;
        ParseContext parseInfo = ctx.ParseInfo;
        ParseNode subtree = ctx.CurrentParseNode;
        List<LexerToken> tokens = ctx.Tokens;

        parseInfo.QueryScopes.Add(new QueryScope()
        {
          Start = tokens[subtree.From].m_vBegin + 1,
          End = tokens[subtree.To - 1].m_vEnd - 1,
          QueryScopeType = QueryScopeType.ScalarSubqueryExpression
        });

        return null;
      }

      /// <summary>
      /// Records an anonymous code block spanning the whole block_stmt and makes it the
      /// ParseContext's current block, replacing whichever block was current before. Unlike the
      /// alias processors, it returns the created item.
      /// </summary>
      internal static object GetBlockStatementScope(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
      {
        LsRuleProcessorContext ctx = (LsRuleProcessorContext)oCtx;
        ParseContext parseInfo = ctx.ParseInfo;
        ParseNode subtree = ctx.CurrentParseNode;
        List<LexerToken> tokens = ctx.Tokens;

        CodeBlockAnonymous codeBlockItem = new CodeBlockAnonymous();
        codeBlockItem.Range.Start = tokens[subtree.From].m_vBegin;
        codeBlockItem.Range.End = tokens[subtree.To - 1].m_vEnd;

        parseInfo.CodeBlockItems.Add(codeBlockItem);
        parseInfo.CurrentBlockSubprogram = codeBlockItem;

        return codeBlockItem;
      }

      /// <summary>
      /// Records an untrimmed Select query scope over the whole match. Returns the ParseContext
      /// rather than null, as the DML scope processors below also do.
      /// </summary>
      internal static object GetSelectScope(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
      {
        LsRuleProcessorContext ctx = (LsRuleProcessorContext)oCtx;
        ParseContext parseInfo = ctx.ParseInfo;
        ParseNode subtree = ctx.CurrentParseNode;
        List<LexerToken> tokens = ctx.Tokens;

        parseInfo.QueryScopes.Add(new QueryScope()
        {
          Start = tokens[subtree.From].m_vBegin,
          End = tokens[subtree.To - 1].m_vEnd,
          QueryScopeType = QueryScopeType.Select
        });

        return parseInfo;
      }

      /// <summary>
      /// Records an Insert DML scope over the whole match. The update, delete and INTO clause
      /// processors below follow the same pattern and differ only in DmlScopeType.
      /// </summary>
      internal static object GetInsertScope(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
      {
        LsRuleProcessorContext ctx = (LsRuleProcessorContext)oCtx;
        ParseContext parseInfo = ctx.ParseInfo;
        ParseNode subtree = ctx.CurrentParseNode;
        List<LexerToken> tokens = ctx.Tokens;
        parseInfo.DmlScopes.Add(new DmlScope()
        {
          Start = tokens[subtree.From].m_vBegin,
          End = tokens[subtree.To - 1].m_vEnd,
          DmlScopeType = DmlScopeType.Insert
        });
        return parseInfo;
      }

      internal static object GetUpdateScope(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
      {
        LsRuleProcessorContext ctx = (LsRuleProcessorContext)oCtx;
        ParseContext parseInfo = ctx.ParseInfo;
        ParseNode subtree = ctx.CurrentParseNode;
        List<LexerToken> tokens = ctx.Tokens;
        parseInfo.DmlScopes.Add(new DmlScope()
        {
          Start = tokens[subtree.From].m_vBegin,
          End = tokens[subtree.To - 1].m_vEnd,
          DmlScopeType = DmlScopeType.Update
        });
        return parseInfo;
      }

      internal static object GetDeleteScope(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
      {
        LsRuleProcessorContext ctx = (LsRuleProcessorContext)oCtx;
        ParseContext parseInfo = ctx.ParseInfo;
        ParseNode subtree = ctx.CurrentParseNode;
        List<LexerToken> tokens = ctx.Tokens;
        parseInfo.DmlScopes.Add(new DmlScope()
        {
          Start = tokens[subtree.From].m_vBegin,
          End = tokens[subtree.To - 1].m_vEnd,
          DmlScopeType = DmlScopeType.Delete
        });
        return parseInfo;
      }

      /// <summary>
      /// An INSERT INTO clause gets its own DmlScope entry, recorded in addition to the Insert
      /// scope of its statement.
      /// </summary>
      internal static object GetInsertIntoClauseScope(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
      {
        LsRuleProcessorContext ctx = (LsRuleProcessorContext)oCtx;
        ParseContext parseInfo = ctx.ParseInfo;
        ParseNode subtree = ctx.CurrentParseNode;
        List<LexerToken> tokens = ctx.Tokens;

        parseInfo.DmlScopes.Add(new DmlScope()
        {
          Start = tokens[subtree.From].m_vBegin,
          End = tokens[subtree.To - 1].m_vEnd,
          DmlScopeType = DmlScopeType.InsertIntoClause
        });

        return parseInfo;
      }

      /// <summary>
      /// Processes a block's declaration section with the decl_list rule table instead of the
      /// global one. Child 0 is the DECLARE_decls_opt node, which the registration requires as the
      /// leading symbol.
      /// </summary>
      internal static object GetBlockStatementDeclarations(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
      {
        LsRuleProcessorContext ctx = (LsRuleProcessorContext)oCtx;
        ParseNode subtree = (ParseNode)ctx.CurrentParseNode;

        object result;
        // Both context settings are saved first and restored in finally. The caller's traversal
        // therefore resumes with its own table and child-processing flag even if the nested pass
        // throws; child processing is off only during the nested call.
        OracleMbEarleyRuleMultiProcessorTable savedRuleProcessorTable = ctx.RuleProcessorTable;
        bool savedContinueChildrenProcessing = ctx.ContinueChildrenProcessing;
        try
        {
          ctx.RuleProcessorTable = ctx.GetRuleProcessorTable("decl_list");
          ctx.ContinueChildrenProcessing = false;
          // The nested pass's result is returned unchanged to the caller.
          result = OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(subtree.Children[0], 0, -1, ctx);
        }
        finally
        {
          ctx.RuleProcessorTable = savedRuleProcessorTable;
          ctx.ContinueChildrenProcessing = savedContinueChildrenProcessing;
        }

        return result;
      } //end GetBlockStatementDeclarations

    /// <summary>
    /// Handles a DML table expression without an alias by processing the same subtree again with
    /// the aliased_dml_table_expression_clause rule table. That table's processors must return a
    /// non-null AliasedItem, since its Range is written right after the cast. The item is then
    /// added to DmlTableAliases.
    /// </summary>
    internal static object GetAliasedDmlTableExpressionClause(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
    {
      LsRuleProcessorContext ctx = (LsRuleProcessorContext)oCtx;
      ParseContext parseInfo = ctx.ParseInfo;
      ParseNode subtree = (ParseNode)ctx.CurrentParseNode;

      AliasedItem aliasedItem;
      OracleMbEarleyRuleMultiProcessorTable savedRuleProcessorTable = ctx.RuleProcessorTable;
      bool savedContinueChildrenProcessing = ctx.ContinueChildrenProcessing;
      try
      {
        ctx.RuleProcessorTable = ctx.GetRuleProcessorTable("aliased_dml_table_expression_clause");
        ctx.ContinueChildrenProcessing = false;
        aliasedItem = (AliasedItem)OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(subtree, 0, -1, ctx);

        // Any range the nested processors set is overwritten with the span of the whole subtree.
        aliasedItem.Range.Start = ctx.Tokens[subtree.From].m_vBegin;
        aliasedItem.Range.End = ctx.Tokens[subtree.To-1].m_vEnd;
        parseInfo.DmlTableAliases.Add(aliasedItem);
      }
      finally
      {
        ctx.RuleProcessorTable = savedRuleProcessorTable;
        ctx.ContinueChildrenProcessing = savedContinueChildrenProcessing;
      }

      return aliasedItem;
    } //end GetAliasedDmlTableExpressionClause

    /// <summary>
    /// Handles a DML table expression followed by an alias identifier. Child 0 is processed with
    /// the nested table, the range covers child 0 and the alias together, and Alias is the text of
    /// child 1.
    /// </summary>
    internal static object GetAliasedDmlTableExpressionClause_Identifier(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
    {
      LsRuleProcessorContext ctx = (LsRuleProcessorContext)oCtx;
      ParseContext parseInfo = ctx.ParseInfo;
      ParseNode subtree = (ParseNode)ctx.CurrentParseNode;

      AliasedItem aliasedItem;
      OracleMbEarleyRuleMultiProcessorTable savedRuleProcessorTable = ctx.RuleProcessorTable;
      bool savedContinueChildrenProcessing = ctx.ContinueChildrenProcessing;
      try
      {
        ctx.RuleProcessorTable = ctx.GetRuleProcessorTable("aliased_dml_table_expression_clause");
        ctx.ContinueChildrenProcessing = false;
        aliasedItem = (AliasedItem)OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(subtree.Children[0], 0, -1, ctx);

        aliasedItem.Range.Start = ctx.Tokens[subtree.From].m_vBegin;
        aliasedItem.Range.End = ctx.Tokens[subtree.To-1].m_vEnd;
        // The alias is read through Content over the tokens and script, rather than through a
        // single token's m_vContent as elsewhere in this class.
        aliasedItem.Alias = subtree.Children[1].Content(ctx.Tokens, ctx.Script);
        parseInfo.DmlTableAliases.Add(aliasedItem);
      }
      finally
      {
        // This restore runs whether or not the cast or the nested pass threw, so a failed nested
        // pass cannot leave the context on the aliased_dml_table_expression_clause table.
        ctx.RuleProcessorTable = savedRuleProcessorTable;
        ctx.ContinueChildrenProcessing = savedContinueChildrenProcessing;
      }

      return aliasedItem;
    } //end GetAliasedDmlTableExpressionClause_Identifier
    #endregion
  } //end class LsGlobalRulesMultiProcessors
} //end namespace OracleInternal.StatementsInfo
