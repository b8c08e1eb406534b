/*
 * Reads the creation time, last DDL time and validity of one database object, or the creation time
 * of one user, into a DBObjectBasicProps. GetBasicPropertiesFromDB queries ALL_OBJECTS. For
 * procedures, functions, packages, package bodies and main trigger nodes it joins
 * ALL_PLSQL_OBJECT_SETTINGS to learn whether debug compilation is in effect.
 * GetBasicPropertiesForUserFromDB queries ALL_USERS. Both read only the first row, set
 * ObjectExists by whether a row came back, and close the reader before returning.
 */
using Oracle.Management.Omo;
using Oracle.Tools.Shared.QueryContainer;
using System;
using System.Collections;
using System.Data;
using System.Data.Common;

namespace Oracle.Tools.Shared.DataModel
{
    /// <summary>
    /// When no row is found only ObjectExists is set, and the rest keep their defaults: null times,
    /// Invalid status, compiledWithDebug false.
    /// </summary>
    public class DBObjectBasicProps
    {
        private const string OBJ_CREATED = "CREATED";
        private const string OBJ_LAST_MODIFIED = "LAST_DDL_TIME";
        private const string OBJ_STATUS = "STATUS";
        public bool ObjectExists { get; set; }
        public DateTime? createdDateTime { get; set; }
        public DateTime? modifiedDateTime { get; set; }
        /// <summary>
        /// Starts as Invalid, so a missing object or a null STATUS reads as invalid.
        /// </summary>
        public Status status { get; set; } = Status.Invalid;
        public bool compiledWithDebug { get; set; }

        public static DBObjectBasicProps GetBasicPropertiesFromDB(OracleDDEXObjectTypes objType, string objectName, string objectSchema,
                                       DbConnection conn, DbProvider provider)
        {
            DbDataReader reader = null;
            DBObjectBasicProps dbBasicProps = new DBObjectBasicProps();

            try
            {
                // Default query for object types that have no PL/SQL settings; it has no
                // PLSQL_DEBUG column.
                string queryStr = "SELECT  AO.OWNER,\r\n        AO.OBJECT_NAME NAME, \r\n        CREATED, \r\n        LAST_DDL_TIME, \r\n        STATUS\r\nFROM    ALL_OBJECTS AO\r\nWHERE   AO.OBJECT_NAME = :NAME \r\nAND     AO.OWNER = :SCHEMA\r\nAND     OBJECT_TYPE = :TYPE ";
                bool bIsProcedureOrPackage = false;
                switch (objType)
                {
                    case OracleDDEXObjectTypes.OraDDEX_Procedure:
                    case OracleDDEXObjectTypes.OraDDEX_Function:
                    case OracleDDEXObjectTypes.OraDDEX_Package:
                    case OracleDDEXObjectTypes.OraDDEX_PackageBody:
                    case OracleDDEXObjectTypes.OraDDEX_TableTriggerMain:
                    case OracleDDEXObjectTypes.OraDDEX_ViewTriggerMain:
                    case OracleDDEXObjectTypes.OraDDEX_SchemaTriggerMain:
                    case OracleDDEXObjectTypes.OraDDEX_DatabaseTriggerMain:
                        bIsProcedureOrPackage = true;
                        // Debug counts as on when PLSQL_DEBUG is TRUE or the optimize level is 0
                        // or 1. The CASE yields 'True' or 'False' so that bool.TryParse can read
                        // it. Because of the inner join, an object with no settings row is
                        // reported as not existing.
                        queryStr = "SELECT  AO.OWNER,\r\n        AO.OBJECT_NAME NAME, \r\n        AO.CREATED, \r\n        AO.LAST_DDL_TIME, \r\n        AO.STATUS,\r\n        CASE WHEN PLSSETTINGS.PLSQL_DEBUG = 'TRUE' OR PLSSETTINGS.PLSQL_OPTIMIZE_LEVEL = 0 OR PLSSETTINGS.PLSQL_OPTIMIZE_LEVEL = 1 THEN 'True' ELSE 'False' END AS PLSQL_DEBUG\r\nFROM ALL_OBJECTS AO, ALL_PLSQL_OBJECT_SETTINGS PLSSETTINGS\r\nWHERE AO.OWNER = PLSSETTINGS.OWNER\r\nAND   AO.OBJECT_NAME = PLSSETTINGS.NAME\r\nAND   AO.OBJECT_TYPE = PLSSETTINGS.TYPE\r\nAND   AO.OBJECT_NAME = :NAME \r\nAND   AO.OWNER = :SCHEMA\r\nAND   OBJECT_TYPE = :TYPE ";
                        break;
                }

                reader = CommonMethods.ExecuteQueryForSrcTypes(queryStr,
                        objectName, objectSchema, objType, conn, provider);
                if (reader.Read())
                {
                    dbBasicProps.ObjectExists = true;
                    // GetDateTime expects CREATED and LAST_DDL_TIME to be non-null.
                    dbBasicProps.createdDateTime = reader.GetDateTime(reader.GetOrdinal(OBJ_CREATED));
                    dbBasicProps.modifiedDateTime = reader.GetDateTime(reader.GetOrdinal(OBJ_LAST_MODIFIED));
                    object stateVal = reader[OBJ_STATUS];
                    if (stateVal != null && !(stateVal is System.DBNull))
                    {
                        // Only the exact string VALID gives Valid; any other value gives Invalid.
                        if (((string)stateVal) == "VALID")
                            dbBasicProps.status = Status.Valid;
                        else
                            dbBasicProps.status = Status.Invalid;
                    }
                    else
                        dbBasicProps.status = Status.Invalid;

                    if (bIsProcedureOrPackage)
                    {
                        bool compileWithPlSqlDebug = false;
                        // A value TryParse cannot read leaves compiledWithDebug false.
                        bool.TryParse((string)reader["PLSQL_DEBUG"], out compileWithPlSqlDebug);
                        dbBasicProps.compiledWithDebug = compileWithPlSqlDebug;
                    }
                }
                else
                {
                    dbBasicProps.ObjectExists = false;
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
            }
            return dbBasicProps;
        }

        public static DBObjectBasicProps GetBasicPropertiesForUserFromDB(string username,
                                       DbConnection conn, DbProvider provider)
        {
            DbDataReader reader = null;
            DBObjectBasicProps dbBasicProps = new DBObjectBasicProps();

            try
            {
                string queryStr = "SELECT  USERNAME,\r\n        CREATED\r\n        FROM    ALL_USERS WHERE \r\n        USERNAME = :NAME";

                ArrayList paramVector = new ArrayList();
                paramVector.Add(new AdapterParameter("NAME", DbType.String,
                    username, ParameterDirection.Input));
                ConnectionAdapterBase adapter = new ConnectionAdapterBase(conn, provider);
                reader = adapter.ExecuteQueryAdapter(queryStr, paramVector);

                if (reader.Read())
                {
                    dbBasicProps.ObjectExists = true;
                    dbBasicProps.createdDateTime = reader.GetDateTime(reader.GetOrdinal(OBJ_CREATED));
                    // ALL_USERS is read only for CREATED, so the modified time copies the created
                    // time and a found user is always Valid.
                    dbBasicProps.modifiedDateTime = dbBasicProps.createdDateTime;
                    dbBasicProps.status = Status.Valid;
                }
                else
                {
                    dbBasicProps.ObjectExists = false;
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
            }
            return dbBasicProps;
        }
    }
}
