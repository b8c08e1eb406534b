namespace Oracle.Tools.Shared.DataModel
{
    /// <summary>
    /// Names of the columns in the rows DataModelConnection.GetObjects hands back, per object kind
    /// </summary>
    public static class DataColumnMapping
    {
        /// <summary>
        /// Values repeat across kinds (OWNER, TABLE_NAME, STATUS). Change a constant only for the
        /// kind whose rows changed.
        /// </summary>
        public const string USERNAME = "USERNAME";

        public const string TableOWNER = "OWNER";
        public const string TableTABLE_NAME = "TABLE_NAME";
        public const string TableTABLE_KIND = "TABLE_KIND";
        public const string TableTABLE_TYPE_OWNER = "TABLE_TYPE_OWNER";
        public const string TableTABLE_TYPE = "TABLE_TYPE";
        public const string TableTEMPORARY = "TEMPORARY";

        public const string ViewOWNER = "OWNER";
        public const string ViewVIEW_NAME = "VIEW_NAME";
        public const string ViewVIEW_KIND = "VIEW_KIND";
        public const string ViewVIEW_TYPE_OWNER = "VIEW_TYPE_OWNER";
        public const string ViewVIEW_TYPE = "VIEW_TYPE";

        public const string MaterializedViewOWNER = "OWNER";
        public const string MaterializedViewMVIEW_NAME = "MVIEW_NAME";

        public const string TableColumnOWNER = "OWNER";
        public const string TableColumnTABLE_NAME = "TABLE_NAME";
        public const string TableColumnCOLUMN_ID = "COLUMN_ID";
        public const string TableColumnCOLUMN_NAME = "COLUMN_NAME";
        /// <summary>
        /// DATA_TYPE and DATA_TYPE_MOD go to SetDataTypeAttributes together. DATA_LENGTH,
        /// DATA_PRECISION and DATA_SCALE may be null and otherwise must unbox as int.
        /// </summary>
        public const string TableColumnDATA_TYPE = "DATA_TYPE";
        public const string TableColumnDATA_TYPE_MOD = "DATA_TYPE_MOD";
        public const string TableColumnDATA_TYPE_OWNER = "DATA_TYPE_OWNER";
        public const string TableColumnDATA_LENGTH = "DATA_LENGTH";
        public const string TableColumnDATA_PRECISION = "DATA_PRECISION";
        public const string TableColumnDATA_SCALE = "DATA_SCALE";
        public const string TableColumnNULLABLE = "NULLABLE";
        /// <summary>
        /// DATA_DEFAULT is read as a string and trimmed. NULLABLE is compared with "N" exactly.
        /// </summary>
        public const string TableColumnDATA_DEFAULT = "DATA_DEFAULT";
        public const string TableColumnIDENTITY_COLUMN = "IDENTITY_COLUMN";

        public const string TableIndexTABLE_OWNER = "TABLE_OWNER";
        public const string TableIndexTABLE_NAME = "TABLE_NAME";
        public const string TableIndexOWNER = "OWNER";
        public const string TableIndexINDEX_NAME = "INDEX_NAME";
        public const string TableIndexCOLUMN_NAME = "COLUMN_NAME";
        public const string TableIndexCOLUMN_POSITION = "COLUMN_POSITION";

        public const string TableConstraintTABLE_OWNER = "TABLE_OWNER";
        public const string TableConstraintTABLE_NAME = "TABLE_NAME";
        public const string TableConstraintOWNER = "OWNER";
        /// <summary>
        /// Constraint rows are read one column per row, grouped by CONSTRAINT_NAME and filtered by
        /// CONSTRAINT_TYPE (P, U, R).
        /// </summary>
        public const string TableConstraintCONSTRAINT_NAME = "CONSTRAINT_NAME";
        public const string TableConstraintCONSTRAINT_TYPE = "CONSTRAINT_TYPE";
        public const string TableConstraintSTATUS = "STATUS";
        public const string TableConstraintPOSITION = "POSITION";
        public const string TableConstraintCOLUMN_NAME = "COLUMN_NAME";
        /// <summary>
        /// Read only for R constraints; R_COLUMN_NAME pairs with COLUMN_NAME on the same row.
        /// </summary>
        public const string TableConstraintR_OWNER = "R_OWNER";
        public const string TableConstraintR_TABLE_NAME = "R_TABLE_NAME";
        public const string TableConstraintR_COLUMN_NAME = "R_COLUMN_NAME";

        public const string TableTriggerTABLE_OWNER = "TABLE_OWNER";
        public const string TableTriggerTABLE_NAME = "TABLE_NAME";
        public const string TableTriggerOWNER = "OWNER";
        public const string TableTriggerTRIGGER_NAME = "TRIGGER_NAME";
        public const string TableTriggerSTATUS = "STATUS";
        public const string TableTriggerPLSQL_DEBUG = "PLSQL_DEBUG";
        public const string TableTriggerBASE_OBJECT_TYPE = "BASE_OBJECT_TYPE";

        public const string TriggerMainOWNER = "OWNER";
        public const string TriggerMainTABLE_NAME = "TABLE_NAME";
        public const string TriggerMainTRIGGER_NAME = "TRIGGER_NAME";
        public const string TriggerMainSTATUS = "STATUS";
        public const string TriggerMainPLSQL_DEBUG = "PLSQL_DEBUG";
        public const string TriggerMainBASE_OBJECT_TYPE = "BASE_OBJECT_TYPE";

        public const string FunctionProcOWNER = "OWNER";
        public const string FunctionProcNAME = "NAME";
        public const string FunctionProcSTATUS = "STATUS";
        public const string FunctionProcISDEBUG = "ISDEBUG";
        public const string PackageOWNER = "OWNER";
        public const string PackageNAME = "NAME";
        public const string PackageSTATUS = "STATUS";
        public const string PackageISDEBUG = "ISDEBUG";
        public const string PackageBodyOWNER = "OWNER";
        public const string PackageBodyNAME = "NAME";
        public const string PackageBodySTATUS = "STATUS";
        public const string PackageBodyISDEBUG = "ISDEBUG";

        public const string PackageMethodOWNER = "OWNER";
        public const string PackageMethodPACKNAME = "PACKNAME";
        public const string PackageMethodNAME = "NAME";
        public const string PackageMethodOVERLOAD = "OVERLOAD";
        public const string PackageMethodISPROCEDURE = "ISPROCEDURE";
        public const string PackageMethodQUALIFIEDNAME = "QUALIFIEDNAME";

        /// <summary>
        /// These constants are named after the property, not the column: ParameterParent is
        /// OBJECT_NAME and ParameterDirection is IN_OUT. Inside this class, ParameterDirection
        /// hides System.Data.ParameterDirection.
        /// </summary>
        public const string ParameterSchema = "OWNER";
        public const string ParameterParent = "OBJECT_NAME";
        public const string ParameterName = "ARGUMENT_NAME";
        public const string ParameterPostion = "POSITION";
        public const string ParameterDirection = "IN_OUT";
        public const string ParameterDataType = "DATA_TYPE";
        public const string ParameterDataTypeName = "DATA_TYPE_NAME";
        public const string ParameterTypeOwner = "TYPE_OWNER";
        public const string ParameterDataLength = "DATA_LENGTH";
        public const string ParameterDataPrecision = "DATA_PRECISION";
        public const string ParameterDataScale = "DATA_SCALE";
        public const string ParameterTypeName = "TYPE_NAME";
        public const string ParameterTypeSubName = "TYPE_SUBNAME";
        public const string ParameterPlsType = "PLS_TYPE";
        public const string ParameterDefaulted = "DEFAULTED";
        public const string PackageProcParamPACKNAME = "PACKNAME";
        public const string PackageProcParamOVERLOAD = "OVERLOAD";
        public const string PackageProcParamQUALIFIEDNAME = "QUALIFIEDNAME";

        public const string SequenceOWNER = "OWNER";
        public const string SequenceNAME = "NAME";

        public const string SynonymOWNER = "OWNER";
        public const string SynonymNAME = "NAME";
        /// <summary>
        /// The REF constants describe the object the synonym points to.
        /// </summary>
        public const string SynonymREFOWNER = "REFOWNER";
        public const string SynonymREFNAME = "REFNAME";
        public const string SynonymREFDBLINK = "REFDBLINK";
        public const string SynonymREFTYPE = "REFTYPE";
    }
}
