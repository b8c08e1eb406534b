/*
 * Static helpers that read stored source and compile errors from the data dictionary, and check
 * whether edited script text targets a given object. GetSourceFromDB sends tables, views and
 * materialized views to a separate DDL helper. For other types it joins ALL_SOURCE rows in LINE
 * order and prefixes the body with CREATE OR REPLACE. CreatingSameObject tries three parsers in
 * turn to get type, schema and name from script text, normalizes them, and hands them to
 * IsValidText, which uses IsObjectNameMatch for schema and name. FetchErrors binds name, type and
 * schema, and GetErrors turns each row into an Error; EnableDBMSOuts and GetDBMSOuts switch on and
 * read DBMS_OUTPUT for a connection.
 */
using System.Collections.Generic;
using System;
using System.Data.Common;
using System.Data;
using System.Text;
using System.Collections;

using Oracle.Management.Omo;

using Oracle.Tools.Shared.QueryContainer;
using Oracle.VsDevTools.ManagedSqlPlus;

namespace Oracle.Tools.Shared.DataModel
{

  /// <summary>
  /// Static class that can be used by all module
  /// </summary>
  public static class CodeObjectUtilities
  {
    /// <summary>
    /// Column names read from error result rows; ERR_TYPE is also a bind parameter name and the
    /// keyword compared for user types, and ERR_TEXT also names the source text column in
    /// GetSourceFromDB.
    /// </summary>
    internal const string ERR_TYPE = "TYPE";
    internal const string ERR_SEQUENCE = "SEQUENCE";
    internal const string ERR_LINE = "LINE";
    internal const string ERR_POSITION = "POSITION";
    internal const string ERR_TEXT = "TEXT";
    internal const string ERR_ATTRIBUTE = "ATTRIBUTE";
    internal const string ERR_MESSAGE_NUMBER = "MESSAGE_NUMBER";

    /// <summary>
    /// This is common method to fetch source from db based on object type
    /// </summary>
    /// <param name="objType"></param>
    /// <param name="objectName"></param>
    /// <param name="objectSchema"></param>
    /// <param name="conn"></param>
    /// <returns></returns>
    public static string GetSourceFromDB(OracleDDEXObjectTypes objType, string objectName, string objectSchema,
                                       DbConnection conn, DbProvider provider, string connectionSchema, bool appendSchema = false)
    {
      // These three types are not read from ALL_SOURCE; their definition comes back from the
      // helper as is, without the CREATE OR REPLACE prefix added below.
      if (objType == OracleDDEXObjectTypes.OraDDEX_Table || objType == OracleDDEXObjectTypes.OraDDEX_View
            || objType == OracleDDEXObjectTypes.OraDDEX_MaterializedView)
        return CommonMethods.ExecuteNonQueryForSrcTypes(objectName, objectSchema, objType, conn, provider);

      StringBuilder source = new StringBuilder();

      DbDataReader reader = null;
      try
      {
        object srcObject = null;
        // Rows come back ordered by LINE and are appended with no separator, so each row's text is
        // joined exactly as stored.
        reader = CommonMethods.ExecuteQueryForSrcTypes(
                "SELECT  OWNER,\r\n        NAME,\r\n        LINE,\r\n        TEXT \r\nFROM    ALL_SOURCE \r\nWHERE   NAME = :NAME \r\nAND     OWNER = :SCHEMA\r\nAND     TYPE = :TYPE ORDER BY LINE",
                objectName, objectSchema, objType, conn, provider);
        int lineCounter = 0;
        while (reader.Read())
        {
          lineCounter++;
          srcObject = reader[ERR_TEXT];
          // A null TEXT row is skipped instead of being appended.
          if (srcObject != null && !(srcObject is System.DBNull))
            source.Append((string)srcObject);
        }
      }
      finally
      {
        // The reader is closed whether or not the query or a read threw.
        if (reader != null)
        {
          reader.Close();
          reader.Dispose();
        }
      }

      // GetBodyText receives the joined source, both schemas and appendSchema; an empty result
      // makes the method return an empty string rather than a bare CREATE OR REPLACE.
      string bodyPart = CommonMethods.GetBodyText(source.ToString(), objType, objectSchema, connectionSchema, appendSchema);
      if (!string.IsNullOrEmpty(bodyPart))
      {
        // The builder is reused: cleared, then rebuilt, so a body of 'PROCEDURE P IS ...' returns
        // 'CREATE OR REPLACE PROCEDURE P IS ...'.
        source.Clear();
        source.Append("CREATE OR REPLACE ");
        source.Append(bodyPart);
        return source.ToString();
      }
      return string.Empty;
    }

    /// <summary>
    /// True only when the type, schema and name parsed from the text all match the node's. Parsers
    /// are tried in order: Java source or resource, then CREATE, then ALTER. A parser counts only
    /// if it yields a non-empty name (Item3). If none does, all three parts become empty, and the
    /// type check in IsValidText then fails for every node type.
    /// </summary>
    public static bool CreatingSameObject(string m_newTextData, OracleDDEXObjectTypes objectTypeInNode, string schemanameInNode, string objectnameInNode,string ownerSchemaName)
    {
      string objectType = null;
      string schemaNameInText = null;
      string objectNameInText = null;
      Tuple<string, string, string> parsedData=null;

      parsedData = OracleSQLPlusScriptParser.ParseJavaSourceOrResource(m_newTextData);
      objectNameInText = parsedData.Item3;
      if (string.IsNullOrEmpty(objectNameInText))
      {
        parsedData = OracleSQLPlusHelper.ParseCreate(m_newTextData);
        objectNameInText = parsedData.Item3;
        if (string.IsNullOrEmpty(objectNameInText))
        {
          parsedData = OracleSQLPlusHelper.ParseAlter(m_newTextData);
          objectNameInText = parsedData.Item3;
          if (string.IsNullOrEmpty(objectNameInText))
          {
            parsedData = new Tuple<string, string, string>(string.Empty, string.Empty, string.Empty);
          }
        }
      }

      objectType = parsedData.Item1;
      schemaNameInText = parsedData.Item2;
      objectNameInText = parsedData.Item3;

      // With no schema in the text the owner schema is assumed, so 'CREATE PROCEDURE P' against
      // node schema HR passes when ownerSchemaName is HR.
      if (string.IsNullOrEmpty(schemaNameInText))
      {
        schemaNameInText = ownerSchemaName;
      }
      // Names go through PreProcessName and tab replacement before matching; the type is also
      // uppercased, though IsValidText compares it ignoring case.
      schemaNameInText = OracleSQLPlusHelper.PreProcessName(schemaNameInText);
      objectNameInText = OracleSQLPlusHelper.PreProcessName(objectNameInText);

      objectType = OracleSQLPlusHelper.ReplaceTabWithSpace(objectType).ToUpper();
      schemaNameInText = OracleSQLPlusHelper.ReplaceTabWithSpace(schemaNameInText);
      objectNameInText = OracleSQLPlusHelper.ReplaceTabWithSpace(objectNameInText);

      // Strips every carriage return by splitting on '\r' and joining the pieces back with nothing
      // between them.
      string[] textSplit = m_newTextData.Split('\r');
      StringBuilder m_scriptText = new StringBuilder(1024);
      foreach (string s in textSplit)
      {
        m_scriptText.Append(s);
      }
      m_newTextData = m_scriptText.ToString();

      if (!IsValidText(m_newTextData, objectTypeInNode, schemanameInNode, objectnameInNode, objectType, schemaNameInText, objectNameInText))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// The type check is case-insensitive and keyed on the node type; a node type missing from the
    /// switch leaves isValidType false, and the schema and name must then also match.
    /// </summary>
    private static bool IsValidText(string text, OracleDDEXObjectTypes objectTypeInNode, string schemaNameInNode, string objectNameInNode, 
                                    string objectTypeInText, string schemaNameInText, string objectNameInText)

    {
      bool isValidType = false;
      switch (objectTypeInNode)
      {
          case OracleDDEXObjectTypes.OraDDEX_Procedure:
              isValidType = (string.Compare(objectTypeInText, "PROCEDURE", true) == 0);
              break;
          case OracleDDEXObjectTypes.OraDDEX_Function:
              isValidType = (string.Compare(objectTypeInText, "FUNCTION", true) == 0);
              break;
          case OracleDDEXObjectTypes.OraDDEX_Package:
              isValidType = (string.Compare(objectTypeInText, "PACKAGE", true) == 0);
              break;
          case OracleDDEXObjectTypes.OraDDEX_PackageBody:
              //SQLPLUS treats PACKAGE and PACKAGE BODY as two sepearate types,but for all other
              //types its ok to have two words, so keep the below comparison for package type only
              isValidType = (string.Compare(objectTypeInText, "PACKAGE BODY", true) == 0);
              break;
          // Every trigger node kind, whether main or on a table, view or materialized view, maps
          // to the single keyword TRIGGER.
          case OracleDDEXObjectTypes.OraDDEX_TableTriggerMain:
          case OracleDDEXObjectTypes.OraDDEX_ViewTriggerMain:
          case OracleDDEXObjectTypes.OraDDEX_DatabaseTriggerMain:
          case OracleDDEXObjectTypes.OraDDEX_SchemaTriggerMain:
          case OracleDDEXObjectTypes.OraDDEX_RelationalTableTrigger:
          case OracleDDEXObjectTypes.OraDDEX_XMLTableTrigger:
          case OracleDDEXObjectTypes.OraDDEX_ObjectTableTrigger:
          case OracleDDEXObjectTypes.OraDDEX_RelationalViewTrigger:
          case OracleDDEXObjectTypes.OraDDEX_XMLViewTrigger:
          case OracleDDEXObjectTypes.OraDDEX_ObjectViewTrigger:
          case OracleDDEXObjectTypes.OraDDEX_MaterializedViewTrigger:
              isValidType = (string.Compare(objectTypeInText, "TRIGGER", true) == 0);
              break;
          case OracleDDEXObjectTypes.OraDDEX_UserDataType:
              // ERR_TYPE holds the keyword TYPE here; a type body is matched by its own case
              // below.
              isValidType = (string.Compare(objectTypeInText, ERR_TYPE, true) == 0);
              break;
          case OracleDDEXObjectTypes.OraDDEX_UDTTypeBody:
              isValidType = (string.Compare(objectTypeInText, "TYPE BODY", true) == 0);
              break;
          case OracleDDEXObjectTypes.OraDDEX_Table:
              isValidType = (string.Compare(objectTypeInText, "TABLE", true) == 0);
              break;
          case OracleDDEXObjectTypes.OraDDEX_MaterializedView:
              isValidType = (string.Compare(objectTypeInText, "MATERIALIZED VIEW", true) == 0);
              break;
          case OracleDDEXObjectTypes.OraDDEX_View:
              isValidType = (string.Compare(objectTypeInText, "VIEW", true) == 0);
              break;
      }
      return isValidType && IsObjectNameMatch(schemaNameInText, schemaNameInNode) && IsObjectNameMatch(objectNameInText, objectNameInNode);
    }
    /// <summary>
    /// A double-quoted token is compared by its inner text against the whole node name: '"Emp"' has
    /// length 5, so the node name must have length 3 and equal characters 1 to 3 of the token. An
    /// unquoted token must equal the node name exactly. Both comparisons are case-sensitive, so any
    /// case folding must happen before this call.
    /// </summary>
    private static bool IsObjectNameMatch(string tokenName, string omoObjectName)
    {
      int lengthToken = tokenName.Length;
      // A lone '"' has length 1 and falls through to the plain comparison.
      if (lengthToken >= 2 && tokenName[0] == '"' && tokenName[lengthToken - 1] == '"')
      {
        return omoObjectName != null && omoObjectName.Length == lengthToken - 2
               && string.Compare(tokenName, 1, omoObjectName, 0, lengthToken - 2) == 0;
      }
      return string.Compare(tokenName, omoObjectName) == 0;
    }

    /// <summary>
    /// Fetches the errors from all_source table
    /// </summary>
    /// <param name="conn"></param>
    /// <param name="objName"></param>
    /// <param name="type"></param>
    /// <param name="objSchema"></param>
    /// <returns></returns>
    public static List<Error> FetchErrors(DbConnection conn, DbProvider provider, string objName, string type,
                                                string objSchema, bool bFetchAll = false)
    {
        DbDataReader reader = null;
        AdapterParameter param = null;
        ArrayList paramVector = new ArrayList();

        try
        {
            // A missing type, schema or name returns an empty list with no query; GetErrors, by
            // contrast, returns null when the query yields no rows.
            if (string.IsNullOrEmpty(type) || string.IsNullOrEmpty(objSchema) ||
                string.IsNullOrEmpty(objName))
                return new List<Error>();

            paramVector.Add(new AdapterParameter("NAME", DbType.String, objName, ParameterDirection.Input));
            paramVector.Add(new AdapterParameter(ERR_TYPE, DbType.String, type, ParameterDirection.Input));
            paramVector.Add(new AdapterParameter("SCHEMA", DbType.String, objSchema, ParameterDirection.Input));

            // With bFetchAll a TYPE1 parameter holding the type plus ' BODY' is added, e.g.
            // PACKAGE gives PACKAGE BODY, for the query that GetSrcTypeErrorsSQL(true) returns.
            if (bFetchAll)
            {
                param = new AdapterParameter("TYPE1", DbType.String, type + " BODY", ParameterDirection.Input);
                param.SourceColumn = ERR_TYPE;
                paramVector.Add(param);
            }

            string qCommand = ExplorerSqlContainer.GetSrcTypeErrorsSQL(bFetchAll);
            ConnectionAdapterBase adapter = new ConnectionAdapterBase(conn, provider);
            reader = adapter.ExecuteQueryAdapter(qCommand, paramVector);

            // GetErrors reads the reader to its end before the finally block closes it.
            return GetErrors(reader, conn);
        }
        finally
        {
            paramVector = null;
            if (reader != null)
            {
                reader.Close();
                reader.Dispose();
            }
        }
    }

  /// <summary>
  ///  Method to enable dbms_ouput for a database connection
  /// </summary>
  /// <param name="connTouse"></param>
  /// <param name="size"></param>
  public static void EnableDBMSOuts(DbConnection connTouse, DbProvider provider, int? size = null)
    {
      try
      {
        // A null size becomes the literal NULL in the PL/SQL call; otherwise the number is put
        // into the text, so 20000 gives DBMS_OUTPUT.ENABLE(20000).
        string sizeArg = size == null ? "NULL" : size.ToString();
        //Fix for bug#25161698 : EXECUTE DBMS_OUTPUT.ENABLE IN BEGIN END BLOCK                
        string commandStr = "BEGIN DBMS_OUTPUT.ENABLE(" + sizeArg + "); DBMS_OUTPUT.PUT(''); END;";
        // Runs with no bind parameters, because the size is already part of the command text.
        ConnectionAdapterBase adapter = new ConnectionAdapterBase(connTouse, provider);
        adapter.ExecuteNonQueryAdapter(commandStr, (ArrayList)null);
      }
      catch (Exception)
      {
        throw;//just rethrow
      }
    }

    /// <summary>
    /// To get the DBMS output lines from database
    /// </summary>
    /// <param name="connTouse"></param>
    /// <param name="outPutLines"></param>
    public static void GetDBMSOuts(DbConnection connTouse, DbProvider provider, ArrayList outPutLines)
    {
      try
      {
        // The provider fills the caller's outPutLines list; lines are buffered only once
        // DBMS_OUTPUT is enabled, as EnableDBMSOuts does, on the same connection.
        provider.GetDBMSOutPut(outPutLines, connTouse);
      }
      catch (Exception)
      {
        throw;//just rethrow
      }
    }

    /// <summary>
    /// The list is created on the first row, so a result with no rows returns null. SEQUENCE, LINE,
    /// POSITION and TEXT are cast directly and must be non-null. MESSAGE_NUMBER, ATTRIBUTE and TYPE
    /// fall back to 0, Error and an empty string when null.
    /// </summary>
    private static List<Error> GetErrors(DbDataReader reader, DbConnection conn)
    {
        List<Error> errSource = null;
        int counter = 0;
        while (reader.Read())
        {
            counter++;
            if (counter == 1)
            {
                errSource = new List<Error>();
            }
            // The direct casts expect the provider to return these numeric columns as decimal.
            decimal sequence = (decimal)reader[ERR_SEQUENCE];
            decimal lineNumber = 0;
            lineNumber = (decimal)reader[ERR_LINE];
            decimal columNumber = 0;
            columNumber = (decimal)reader[ERR_POSITION];
            string message = string.Empty;
            message = (string)reader[ERR_TEXT];
            decimal messageNumber = 0;
            ErrorType type = ErrorType.Error;
            object value = reader[ERR_MESSAGE_NUMBER];
            if (value is DBNull != true)
                messageNumber = (decimal)value;
            value = reader[ERR_ATTRIBUTE];
            // Only the exact value ERROR marks an error; any other non-null attribute, such as
            // WARNING, becomes a warning.
            if (value is DBNull != true)
                type = (((string)value) == "ERROR") ? ErrorType.Error : ErrorType.Warning;
            string objType = string.Empty;
            value = reader[ERR_TYPE];
            if (value is DBNull != true)
                objType = (string)value;
            Error err = new Error(sequence, lineNumber, columNumber, message, messageNumber, type, objType);
            if (errSource != null)
              errSource.Add(err);
        }
        return errSource;
    }

    }
}
