using System;

namespace Oracle.Tools.Shared.DataModel
{
    /// <summary>
    /// Types of the database objects the explorer lists, fetches and runs.
    /// The explorer nodes use the upper case names; the other names are aliases
    /// of the same values used by the code object, DDEX and schema node callers.
    /// </summary>
    public enum OracleDDEXObjectTypes
    {
        /// <summary>
        /// Values count from 0 in declaration order. The aliases reuse them, so inserting a member
        /// shifts every later value.
        /// </summary>
        TABLE,
        EXTERNAL_TABLE,
        GLOBAL_TEMPORARY_TABLE,
        VIEW,
        EDITIONING_VIEW,
        EXTERNAL_VIEW,
        MATERIALIZED_VIEW,
        TABLE_COLUMN,
        EXTERNAL_TABLE_COLUMN,
        GLOBAL_TEMPORARY_TABLE_COLUMN,
        VIEW_COLUMN,
        EDITIONING_VIEW_COLUMN,
        EXTERNAL_VIEW_COLUMN,
        MATERIALIZED_VIEW_COLUMN,
        INDEX,
        NONUNIQUE_INDEX,
        PRIMARY_KEY_INDEX,
        UNIQUE_INDEX,
        DOMAIN_INDEX,
        DOMAIN_VALIDATE_INDEX,
        TABLE_CONSTRAINT,
        CHECK_CONSTRAINT,
        MATERIALIZED_VIEW_CONSTRAINT,
        PRIMARY_KEY_CONSTRAINT,
        REF_CONSTRAINT,
        UNIQUE_CONSTRAINT,
        TRIGGER,
        DATABASE_LOGON_TRIGGER,
        MATERIALIZED_VIEW_TRIGGER,
        SYSTEM_TRIGGER,
        VIEW_TRIGGER,
        EDITIONING_VIEW_TRIGGER,
        EXTERNAL_VIEW_TRIGGER,
        PACKAGE_TRIGGER,
        ANY_TRIGGER,
        DML_TRIGGER,
        DDL_TRIGGER,
        PACKAGE,
        PACKAGE_BODY,
        PACKAGE_PROCEDURE,
        PACKAGE_FUNCTION,
        PACKAGE_PROCEDURE_PARAMETER,
        PROCEDURE,
        FUNCTION,
        PROCEDURE_PARAMETER,
        FUNCTION_PARAMETER,
        SEQUENCE,
        SYNONYM,
        USER,
        CURRENT_USER,
        // schema folder nodes and the kinds only the code object helpers name
        ORACLE_SCHEMA_TABLES,
        ORACLE_SCHEMA_VIEWS,
        ORACLE_SCHEMA_MVIEWS,
        ORACLE_USERS,
        OraDDEX_RelationalTableTrigger,
        OraDDEX_XMLTableTrigger,
        OraDDEX_ObjectTableTrigger,
        OraDDEX_RelationalViewTrigger,
        OraDDEX_XMLViewTrigger,
        OraDDEX_ObjectViewTrigger,
        OraDDEX_UserDataType,
        OraDDEX_UDTTypeBody,

        /// <summary>
        /// An alias equals its target, so a switch cannot have case labels for both. ToString may
        /// return either name, and GetObjects names its table by it.
        /// </summary>
        TABLECOLUMN = TABLE_COLUMN,
        PACKAGEBODY = PACKAGE_BODY,
        ORACLE_SCHEMA_TABLE = TABLE,
        ORACLE_SCHEMA_VIEW = VIEW,
        ORACLE_USER = USER,
        OraDDEX_Table = TABLE,
        OraDDEX_View = VIEW,
        OraDDEX_MaterializedView = MATERIALIZED_VIEW,
        OraDDEX_Procedure = PROCEDURE,
        OraDDEX_Function = FUNCTION,
        OraDDEX_Package = PACKAGE,
        OraDDEX_PackageBody = PACKAGE_BODY,
        OraDDEX_TableTriggerMain = TRIGGER,
        OraDDEX_ViewTriggerMain = VIEW_TRIGGER,
        OraDDEX_SchemaTriggerMain = DDL_TRIGGER,
        OraDDEX_DatabaseTriggerMain = SYSTEM_TRIGGER,
        OraDDEX_MaterializedViewTrigger = MATERIALIZED_VIEW_TRIGGER,
        Procedure = PROCEDURE,
        Function = FUNCTION,
        PackageBody = PACKAGE_BODY,
        PackageProcedure = PACKAGE_PROCEDURE,
        PackageFunction = PACKAGE_FUNCTION,
        ProcedureParameter = PROCEDURE_PARAMETER,
        FunctionParameter = FUNCTION_PARAMETER,
        PackageMethodParameter = PACKAGE_PROCEDURE_PARAMETER,
        // parameter lists are fetched under their parent's DDEX name (PopulateDefaultArgumentInfo)
        OracleDDEXObjectTypeProcedure = PROCEDURE_PARAMETER,
        OracleDDEXObjectTypeFunction = FUNCTION_PARAMETER,
        OracleDDEXObjectTypeSubprogram = PACKAGE_PROCEDURE_PARAMETER,
        OracleDDEXObjectTypePackage = PACKAGE,
        OracleDDEXObjectTypePackageBody = PACKAGE_BODY
    }

    /// <summary>
    /// Kind of an OracleDDEXRestriction: owner, object name, parent (package) name, overload number
    /// </summary>
    public enum OracleDDEXRestrictionType
    {
        /// <summary>
        /// GetObjects reads only these four; Integer carries the overload number.
        /// </summary>
        Owner,
        Name,
        ParentName,
        Integer,

        /// <summary>
        /// These are aliases, not separate kinds.
        /// </summary>
        Schema = Owner,
        OracleDDEXRestrictionTypeOwner = Owner,
        OracleDDEXRestrictionTypeProcedure = Name,
        OracleDDEXRestrictionTypePackage = ParentName
    }

    /// <summary>
    /// Status of a database object
    /// </summary>
    public enum Status
    {
        Valid,
        Invalid,
        /// <summary>
        /// Equal to Invalid, so a value never shows which name was used.
        /// </summary>
        INVALID = Invalid
    }

    /// <summary>
    /// Kind of a compilation message in ALL_ERRORS
    /// </summary>
    public enum ErrorType
    {
        /// <summary>
        /// Error is 0, so default(ErrorType) is Error.
        /// </summary>
        Error,
        Warning
    }
}
