/*
 * Turns one row of a catalog query result into a typed model object, picking the model class from
 * the requested object-type value. A single switch maps groups of related type values onto one
 * shared class and copies that group's columns, named through DataColumnMapping, into its
 * properties. A database null becomes a null property, except for the parameter ordinal and
 * overload fields, which get fixed defaults. User rows can be dropped through an optional
 * exclusion list. Any type value without a case gives back null, so callers must check the result
 * before casting it to the expected class.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Oracle.Management.Omo;
using Oracle.Tools.Shared.DataModel;
using ZalraNia.Contract;
using ZalraNia.Services.DataExplorer.Contracts;

namespace ZalraNia.Services.DataExplorer {
  partial class DataExplorerService : IHostedService, IOracleDbProviderNotify {
    /// <summary>
    /// Each case reads only its own set of columns, so the row must come from a table that holds
    /// the columns the mapping names for that type; a missing column makes the indexer throw. The
    /// casts unbox directly, so a cell must hold exactly the boxed type being cast to. For example,
    /// (int) on a boxed decimal or long throws InvalidCastException instead of converting. dv must
    /// be non-null because its Row is read at once. excludeSchemas is read only by the user cases.
    /// </summary>
    private object CreateChildObject(DataRowView dv, OracleDDEXObjectTypes type, List<string> excludeSchemas = null) {
      // Stays null when type matches no case, or when a user row is filtered out below.
      object result = null;
      // Values are read from the underlying DataRow. IsNull on it is true for DBNull cells, which
      // is what each property's null check tests.
      DataRow row = dv.Row;
      switch (type) {
        // Regular, external and global temporary tables all produce the same Table class. Only
        // this group fills Temporary; the other properties match the view group below.
        case OracleDDEXObjectTypes.TABLE:
        case OracleDDEXObjectTypes.EXTERNAL_TABLE:
        case OracleDDEXObjectTypes.GLOBAL_TEMPORARY_TABLE:
          result = new Table {
            Schema = (row.IsNull(DataColumnMapping.TableOWNER)) ? null : (string)row[DataColumnMapping.TableOWNER],
            Name = (row.IsNull(DataColumnMapping.TableTABLE_NAME)) ? null : (string)row[DataColumnMapping.TableTABLE_NAME],
            Kind = (row.IsNull(DataColumnMapping.TableTABLE_KIND)) ? null : (string)row[DataColumnMapping.TableTABLE_KIND],
            TypeOwner = (row.IsNull(DataColumnMapping.TableTABLE_TYPE_OWNER)) ? null : (string)row[DataColumnMapping.TableTABLE_TYPE_OWNER],
            TypeName = (row.IsNull(DataColumnMapping.TableTABLE_TYPE)) ? null : (string)row[DataColumnMapping.TableTABLE_TYPE],
            Temporary = (row.IsNull(DataColumnMapping.TableTEMPORARY)) ? null : (string)row[DataColumnMapping.TableTEMPORARY]
          };
          // Without the break the case would fall into the view group, which is a compile error in
          // C#; every case here ends with one.
          break;
        // The three view kinds share the View class and read the View* columns. That set has no
        // temporary flag, unlike tables.
        case OracleDDEXObjectTypes.VIEW:
        case OracleDDEXObjectTypes.EDITIONING_VIEW:
        case OracleDDEXObjectTypes.EXTERNAL_VIEW:
          result = new View {
            Schema = (row.IsNull(DataColumnMapping.ViewOWNER)) ? null : (string)row[DataColumnMapping.ViewOWNER],
            Name = (row.IsNull(DataColumnMapping.ViewVIEW_NAME)) ? null : (string)row[DataColumnMapping.ViewVIEW_NAME],
            Kind = (row.IsNull(DataColumnMapping.ViewVIEW_KIND)) ? null : (string)row[DataColumnMapping.ViewVIEW_KIND],
            TypeOwner = (row.IsNull(DataColumnMapping.ViewVIEW_TYPE_OWNER)) ? null : (string)row[DataColumnMapping.ViewVIEW_TYPE_OWNER],
            TypeName = (row.IsNull(DataColumnMapping.ViewVIEW_TYPE)) ? null : (string)row[DataColumnMapping.ViewVIEW_TYPE]
          };
          break;
        // Materialized views are built from owner and name only; no kind or type columns are read
        // for them.
        case OracleDDEXObjectTypes.MATERIALIZED_VIEW:
          result = new MaterializedView {
            Schema = (row.IsNull(DataColumnMapping.MaterializedViewOWNER)) ? null : (string)row[DataColumnMapping.MaterializedViewOWNER],
            Name = (row.IsNull(DataColumnMapping.MaterializedViewMVIEW_NAME)) ? null : (string)row[DataColumnMapping.MaterializedViewMVIEW_NAME]
          };
          // Leaves the switch with a MaterializedView carrying just Schema and Name.
          break;
        // Columns of tables, views and materialized views all become TableViewColumn and all read
        // the TableColumn* names. A view-column row must therefore use the same column names as a
        // table-column row. Parent holds the owning table or view name, and Ordinal comes from
        // COLUMN_ID.
        case OracleDDEXObjectTypes.TABLE_COLUMN:
        case OracleDDEXObjectTypes.EXTERNAL_TABLE_COLUMN:
        case OracleDDEXObjectTypes.GLOBAL_TEMPORARY_TABLE_COLUMN:
        case OracleDDEXObjectTypes.VIEW_COLUMN:
        case OracleDDEXObjectTypes.EDITIONING_VIEW_COLUMN:
        case OracleDDEXObjectTypes.EXTERNAL_VIEW_COLUMN:
        case OracleDDEXObjectTypes.MATERIALIZED_VIEW_COLUMN:
          // Numeric fields stay null when the cell is DBNull. For example, a DATA_PRECISION of
          // DBNull with DATA_LENGTH 22 gives Precision null and Length 22. Nullable, DataDefault
          // and IdentityCol are copied as raw strings with no parsing.
          result = new TableViewColumn {
            Schema = (row.IsNull(DataColumnMapping.TableColumnOWNER)) ? null : (string)row[DataColumnMapping.TableColumnOWNER],
            Parent = (row.IsNull(DataColumnMapping.TableColumnTABLE_NAME)) ? null : (string)row[DataColumnMapping.TableColumnTABLE_NAME],
            Ordinal = (row.IsNull(DataColumnMapping.TableColumnCOLUMN_ID)) ? (int?)null : (int)row[DataColumnMapping.TableColumnCOLUMN_ID],
            Name = (row.IsNull(DataColumnMapping.TableColumnCOLUMN_NAME)) ? null : (string)row[DataColumnMapping.TableColumnCOLUMN_NAME],
            DataTypeName = (row.IsNull(DataColumnMapping.TableColumnDATA_TYPE)) ? null : (string)row[DataColumnMapping.TableColumnDATA_TYPE],
            DataTypeModifier = (row.IsNull(DataColumnMapping.TableColumnDATA_TYPE_MOD)) ? null : (string)row[DataColumnMapping.TableColumnDATA_TYPE_MOD],
            DataTypeOwner = (row.IsNull(DataColumnMapping.TableColumnDATA_TYPE_OWNER)) ? null : (string)row[DataColumnMapping.TableColumnDATA_TYPE_OWNER],
            Length = (row.IsNull(DataColumnMapping.TableColumnDATA_LENGTH)) ? (int?)null : (int)row[DataColumnMapping.TableColumnDATA_LENGTH],
            Precision = (row.IsNull(DataColumnMapping.TableColumnDATA_PRECISION)) ? (int?)null : (int)row[DataColumnMapping.TableColumnDATA_PRECISION],
            Scale = (row.IsNull(DataColumnMapping.TableColumnDATA_SCALE)) ? (int?)null : (int)row[DataColumnMapping.TableColumnDATA_SCALE],
            Nullable = (row.IsNull(DataColumnMapping.TableColumnNULLABLE)) ? null : (string)row[DataColumnMapping.TableColumnNULLABLE],
            DataDefault = (row.IsNull(DataColumnMapping.TableColumnDATA_DEFAULT)) ? null : (string)row[DataColumnMapping.TableColumnDATA_DEFAULT],
            IdentityCol = (row.IsNull(DataColumnMapping.TableColumnIDENTITY_COLUMN)) ? null : (string)row[DataColumnMapping.TableColumnIDENTITY_COLUMN]
          };
          // The result is one column object per row; the caller builds collections from many rows.
          break;

        // All six index kinds produce TableIndex, with no way to tell them apart in the result.
        // Schema comes from the table owner column, while IndexOwner holds the index's own owner,
        // so the two may differ. Each row carries one ColumnName and its position in Ordinal, so
        // an index over several columns is described by several rows, one object each.
        case OracleDDEXObjectTypes.INDEX:
        case OracleDDEXObjectTypes.NONUNIQUE_INDEX:
        case OracleDDEXObjectTypes.PRIMARY_KEY_INDEX:
        case OracleDDEXObjectTypes.UNIQUE_INDEX:
        case OracleDDEXObjectTypes.DOMAIN_INDEX:
        case OracleDDEXObjectTypes.DOMAIN_VALIDATE_INDEX:
          result = new TableIndex {
            Schema = (row.IsNull(DataColumnMapping.TableIndexTABLE_OWNER)) ? null : (string)row[DataColumnMapping.TableIndexTABLE_OWNER],
            Parent = (row.IsNull(DataColumnMapping.TableIndexTABLE_NAME)) ? null : (string)row[DataColumnMapping.TableIndexTABLE_NAME],
            IndexOwner = (row.IsNull(DataColumnMapping.TableIndexOWNER)) ? null : (string)row[DataColumnMapping.TableIndexOWNER],
            Name = (row.IsNull(DataColumnMapping.TableIndexINDEX_NAME)) ? null : (string)row[DataColumnMapping.TableIndexINDEX_NAME],
            ColumnName = (row.IsNull(DataColumnMapping.TableIndexCOLUMN_NAME)) ? null : (string)row[DataColumnMapping.TableIndexCOLUMN_NAME],
            Ordinal = (row.IsNull(DataColumnMapping.TableIndexCOLUMN_POSITION)) ? (int?)null : (int)row[DataColumnMapping.TableIndexCOLUMN_POSITION]
          };
          break;
        // Six constraint kinds share TableConstraint. Here Schema is the constraint owner and
        // TableOwner the owning table's owner, the reverse of how the index case fills Schema. The
        // R_* cells go into the Referenced* properties and are null wherever the row holds DBNull.
        case OracleDDEXObjectTypes.TABLE_CONSTRAINT:
        case OracleDDEXObjectTypes.CHECK_CONSTRAINT:
        case OracleDDEXObjectTypes.MATERIALIZED_VIEW_CONSTRAINT:
        case OracleDDEXObjectTypes.PRIMARY_KEY_CONSTRAINT:
        case OracleDDEXObjectTypes.REF_CONSTRAINT:
        case OracleDDEXObjectTypes.UNIQUE_CONSTRAINT:
          // Type and Status are kept as the raw strings from the row, so the specific constraint
          // kind is recoverable only from Type, not from the class.
          result = new TableConstraint {
            TableOwner = (row.IsNull(DataColumnMapping.TableConstraintTABLE_OWNER)) ? null : (string)row[DataColumnMapping.TableConstraintTABLE_OWNER],
            Parent = (row.IsNull(DataColumnMapping.TableConstraintTABLE_NAME)) ? null : (string)row[DataColumnMapping.TableConstraintTABLE_NAME],
            Schema = (row.IsNull(DataColumnMapping.TableConstraintOWNER)) ? null : (string)row[DataColumnMapping.TableConstraintOWNER],
            Name = (row.IsNull(DataColumnMapping.TableConstraintCONSTRAINT_NAME)) ? null : (string)row[DataColumnMapping.TableConstraintCONSTRAINT_NAME],
            Type = (row.IsNull(DataColumnMapping.TableConstraintCONSTRAINT_TYPE)) ? null : (string)row[DataColumnMapping.TableConstraintCONSTRAINT_TYPE],
            Status = (row.IsNull(DataColumnMapping.TableConstraintSTATUS)) ? null : (string)row[DataColumnMapping.TableConstraintSTATUS],
            Ordinal = (row.IsNull(DataColumnMapping.TableConstraintPOSITION)) ? (int?)null : (int)row[DataColumnMapping.TableConstraintPOSITION],
            ReferencedTableOwner = (row.IsNull(DataColumnMapping.TableConstraintR_OWNER)) ? null : (string)row[DataColumnMapping.TableConstraintR_OWNER],
            ReferencedTable = (row.IsNull(DataColumnMapping.TableConstraintR_TABLE_NAME)) ? null : (string)row[DataColumnMapping.TableConstraintR_TABLE_NAME],
            ReferencedColumnName = (row.IsNull(DataColumnMapping.TableConstraintR_COLUMN_NAME)) ? null : (string)row[DataColumnMapping.TableConstraintR_COLUMN_NAME],
            ColumnName = (row.IsNull(DataColumnMapping.TableConstraintCOLUMN_NAME)) ? null : (string)row[DataColumnMapping.TableConstraintCOLUMN_NAME]
          };
          break;
        // Triggers on tables, views and materialized views, and database logon and system
        // triggers, read the TableTrigger* column names. Schema is the owning table's owner, and
        // TriggerOwner is the trigger's own owner.
        case OracleDDEXObjectTypes.TRIGGER:
        case OracleDDEXObjectTypes.DATABASE_LOGON_TRIGGER:
        case OracleDDEXObjectTypes.MATERIALIZED_VIEW_TRIGGER:
        case OracleDDEXObjectTypes.SYSTEM_TRIGGER:
        case OracleDDEXObjectTypes.VIEW_TRIGGER:
        case OracleDDEXObjectTypes.EDITIONING_VIEW_TRIGGER:
        case OracleDDEXObjectTypes.EXTERNAL_VIEW_TRIGGER:
          // A non-null PLSQL_DEBUG cell must be a boxed bool for the bool? cast to succeed.
          result = new TableViewTrigger {
            Schema = (row.IsNull(DataColumnMapping.TableTriggerTABLE_OWNER)) ? null : (string)row[DataColumnMapping.TableTriggerTABLE_OWNER],
            Parent = (row.IsNull(DataColumnMapping.TableTriggerTABLE_NAME)) ? null : (string)row[DataColumnMapping.TableTriggerTABLE_NAME],
            TriggerOwner = (row.IsNull(DataColumnMapping.TableTriggerOWNER)) ? null : (string)row[DataColumnMapping.TableTriggerOWNER],
            Name = (row.IsNull(DataColumnMapping.TableTriggerTRIGGER_NAME)) ? null : (string)row[DataColumnMapping.TableTriggerTRIGGER_NAME],
            Status = (row.IsNull(DataColumnMapping.TableTriggerSTATUS)) ? null : (string)row[DataColumnMapping.TableTriggerSTATUS],
            IsCompiledWithDebug = (row.IsNull(DataColumnMapping.TableTriggerPLSQL_DEBUG)) ? null : (bool?)row[DataColumnMapping.TableTriggerPLSQL_DEBUG],
            BaseObjectType = (row.IsNull(DataColumnMapping.TableTriggerBASE_OBJECT_TYPE)) ? null : (string)row[DataColumnMapping.TableTriggerBASE_OBJECT_TYPE]
          };
          break;
        // These trigger kinds build the same TableViewTrigger class but read the TriggerMain*
        // column names instead. The result type alone does not show which column set produced it.
        case OracleDDEXObjectTypes.PACKAGE_TRIGGER:
        case OracleDDEXObjectTypes.ANY_TRIGGER:
        case OracleDDEXObjectTypes.DML_TRIGGER:
        case OracleDDEXObjectTypes.DDL_TRIGGER:
          // Schema and TriggerOwner both read TriggerMainOWNER, so they always hold the same value
          // in this branch.
          result = new TableViewTrigger {
            Schema = (row.IsNull(DataColumnMapping.TriggerMainOWNER)) ? null : (string)row[DataColumnMapping.TriggerMainOWNER],
            Parent = (row.IsNull(DataColumnMapping.TriggerMainTABLE_NAME)) ? null : (string)row[DataColumnMapping.TriggerMainTABLE_NAME],
            TriggerOwner = (row.IsNull(DataColumnMapping.TriggerMainOWNER)) ? null : (string)row[DataColumnMapping.TriggerMainOWNER],
            Name = (row.IsNull(DataColumnMapping.TriggerMainTRIGGER_NAME)) ? null : (string)row[DataColumnMapping.TriggerMainTRIGGER_NAME],
            Status = (row.IsNull(DataColumnMapping.TriggerMainSTATUS)) ? null : (string)row[DataColumnMapping.TriggerMainSTATUS],
            IsCompiledWithDebug = (row.IsNull(DataColumnMapping.TriggerMainPLSQL_DEBUG)) ? null : (bool?)row[DataColumnMapping.TriggerMainPLSQL_DEBUG],
            BaseObjectType = (row.IsNull(DataColumnMapping.TriggerMainBASE_OBJECT_TYPE)) ? null : (string)row[DataColumnMapping.TriggerMainBASE_OBJECT_TYPE]
          };
          break;
        // A package body carries owner, name, status and debug flag, but no parent, since it is
        // read from its own PackageBody* columns.
        case OracleDDEXObjectTypes.PACKAGE_BODY:
          result = new PackageBody {
            Schema = (row.IsNull(DataColumnMapping.PackageBodyOWNER)) ? null : (string)row[DataColumnMapping.PackageBodyOWNER],
            Name = (row.IsNull(DataColumnMapping.PackageBodyNAME)) ? null : (string)row[DataColumnMapping.PackageBodyNAME],
            Status = (row.IsNull(DataColumnMapping.PackageBodySTATUS)) ? null : (string)row[DataColumnMapping.PackageBodySTATUS],
            IsCompiledWithDebug = (row.IsNull(DataColumnMapping.PackageBodyISDEBUG)) ? null : (bool?)row[DataColumnMapping.PackageBodyISDEBUG]
          };
          break;
        // Package procedures and functions share PackageMethod. IsProcedure, when present, is the
        // only field in the result that tells the two apart.
        case OracleDDEXObjectTypes.PACKAGE_PROCEDURE:
        case OracleDDEXObjectTypes.PACKAGE_FUNCTION:
          // Id is read from the overload cell as uint?, so a non-null cell must hold a boxed uint;
          // an int or decimal cell throws.
          result = new PackageMethod {
            Schema = (row.IsNull(DataColumnMapping.PackageMethodOWNER)) ? null : (string)row[DataColumnMapping.PackageMethodOWNER],
            Parent = (row.IsNull(DataColumnMapping.PackageMethodPACKNAME)) ? null : (string)row[DataColumnMapping.PackageMethodPACKNAME],
            Name = (row.IsNull(DataColumnMapping.PackageMethodNAME)) ? null : (string)row[DataColumnMapping.PackageMethodNAME],
            Id = (row.IsNull(DataColumnMapping.PackageMethodOVERLOAD)) ? (uint?)null : (uint)row[DataColumnMapping.PackageMethodOVERLOAD],
            IsProcedure = (row.IsNull(DataColumnMapping.PackageMethodISPROCEDURE)) ? null : (bool?)row[DataColumnMapping.PackageMethodISPROCEDURE],
            QualifiedName = (row.IsNull(DataColumnMapping.PackageMethodQUALIFIEDNAME)) ? null : (string)row[DataColumnMapping.PackageMethodQUALIFIEDNAME]
          };
          break;
        // Only this case fills Package, naming the enclosing package. Parent comes from the shared
        // Parameter* columns.
        case OracleDDEXObjectTypes.PACKAGE_PROCEDURE_PARAMETER:
          // Unlike other nullable fields, missing values get defaults here: a DBNull position
          // gives Ordinal 1 and a DBNull overload gives Id 0. For example, a row with POSITION
          // DBNull and OVERLOAD 2 yields Ordinal 1, Id 2. This means a missing position cannot be
          // told apart from a real position of 1.
          result = new PackageMethodParameter() {
            Schema = (row.IsNull(DataColumnMapping.ParameterSchema)) ? null : (string)row[DataColumnMapping.ParameterSchema],
            Package = (row.IsNull(DataColumnMapping.PackageProcParamPACKNAME)) ? null : (string)row[DataColumnMapping.PackageProcParamPACKNAME],
            Parent = (row.IsNull(DataColumnMapping.ParameterParent)) ? null : (string)row[DataColumnMapping.ParameterParent],
            Name = (row.IsNull(DataColumnMapping.ParameterName)) ? null : (string)row[DataColumnMapping.ParameterName],
            Ordinal = (row.IsNull(DataColumnMapping.ParameterPostion)) ? 1 : (int)row[DataColumnMapping.ParameterPostion],
            Id = (row.IsNull(DataColumnMapping.PackageProcParamOVERLOAD)) ? (uint)0 : (uint)row[DataColumnMapping.PackageProcParamOVERLOAD],
            QualifiedName = (row.IsNull(DataColumnMapping.PackageProcParamQUALIFIEDNAME)) ? null : (string)row[DataColumnMapping.PackageProcParamQUALIFIEDNAME],
            Direction = (row.IsNull(DataColumnMapping.ParameterDirection)) ? null : (string)row[DataColumnMapping.ParameterDirection],
            DataType = (row.IsNull(DataColumnMapping.ParameterDataType)) ? null : (string)row[DataColumnMapping.ParameterDataType],
            DataTypeName = (row.IsNull(DataColumnMapping.ParameterDataTypeName)) ? null : (string)row[DataColumnMapping.ParameterDataTypeName],
            DataTypeOwner = (row.IsNull(DataColumnMapping.ParameterTypeOwner)) ? null : (string)row[DataColumnMapping.ParameterTypeOwner],
            Length = (row.IsNull(DataColumnMapping.ParameterDataLength)) ? (int?)null : (int)row[DataColumnMapping.ParameterDataLength],
            Precision = (row.IsNull(DataColumnMapping.ParameterDataPrecision)) ? (int?)null : (int)row[DataColumnMapping.ParameterDataPrecision],
            Scale = (row.IsNull(DataColumnMapping.ParameterDataScale)) ? (int?)null : (int)row[DataColumnMapping.ParameterDataScale],
            TypeName = (row.IsNull(DataColumnMapping.ParameterTypeName)) ? null : (string)row[DataColumnMapping.ParameterTypeName],
            TypeSubName = (row.IsNull(DataColumnMapping.ParameterTypeSubName)) ? null : (string)row[DataColumnMapping.ParameterTypeSubName],
            PlsType = (row.IsNull(DataColumnMapping.ParameterPlsType)) ? null : (string)row[DataColumnMapping.ParameterPlsType]
          };
          // Leaves the switch with a PackageMethodParameter whose Ordinal and Id are never null.
          break;
        // Standalone function and procedure parameters read the same Parameter* columns as package
        // parameters. They have no Package, overload Id or qualified name.
        case OracleDDEXObjectTypes.FUNCTION_PARAMETER:
        case OracleDDEXObjectTypes.PROCEDURE_PARAMETER:
          // Ordinal also falls back to 1 here when the position cell is DBNull. The remaining
          // numeric fields stay null in that case.
          result = new FunctionProcedureParameter {
            Schema = (row.IsNull(DataColumnMapping.ParameterSchema)) ? null : (string)row[DataColumnMapping.ParameterSchema],
            Parent = (row.IsNull(DataColumnMapping.ParameterParent)) ? null : (string)row[DataColumnMapping.ParameterParent],
            Name = (row.IsNull(DataColumnMapping.ParameterName)) ? null : (string)row[DataColumnMapping.ParameterName],
            Ordinal = (row.IsNull(DataColumnMapping.ParameterPostion)) ? 1 : (int)row[DataColumnMapping.ParameterPostion],
            Direction = (row.IsNull(DataColumnMapping.ParameterDirection)) ? null : (string)row[DataColumnMapping.ParameterDirection],
            DataType = (row.IsNull(DataColumnMapping.ParameterDataType)) ? null : (string)row[DataColumnMapping.ParameterDataType],
            DataTypeName = (row.IsNull(DataColumnMapping.ParameterDataTypeName)) ? null : (string)row[DataColumnMapping.ParameterDataTypeName],
            DataTypeOwner = (row.IsNull(DataColumnMapping.ParameterTypeOwner)) ? null : (string)row[DataColumnMapping.ParameterTypeOwner],
            Length = (row.IsNull(DataColumnMapping.ParameterDataLength)) ? (int?)null : (int)row[DataColumnMapping.ParameterDataLength],
            Precision = (row.IsNull(DataColumnMapping.ParameterDataPrecision)) ? (int?)null : (int)row[DataColumnMapping.ParameterDataPrecision],
            Scale = (row.IsNull(DataColumnMapping.ParameterDataScale)) ? (int?)null : (int)row[DataColumnMapping.ParameterDataScale],
            TypeName = (row.IsNull(DataColumnMapping.ParameterTypeName)) ? null : (string)row[DataColumnMapping.ParameterTypeName],
            TypeSubName = (row.IsNull(DataColumnMapping.ParameterTypeSubName)) ? null : (string)row[DataColumnMapping.ParameterTypeSubName],
            PlsType = (row.IsNull(DataColumnMapping.ParameterPlsType)) ? null : (string)row[DataColumnMapping.ParameterPlsType]
          };
          break;
        // Standalone functions and procedures both produce the plain CodeObjectBase, so the result
        // does not record which of the two it is.
        case OracleDDEXObjectTypes.FUNCTION:
        case OracleDDEXObjectTypes.PROCEDURE:
          result = new CodeObjectBase {
            Schema = (row.IsNull(DataColumnMapping.FunctionProcOWNER)) ? null : (string)row[DataColumnMapping.FunctionProcOWNER],
            Name = (row.IsNull(DataColumnMapping.FunctionProcNAME)) ? null : (string)row[DataColumnMapping.FunctionProcNAME],
            Status = (row.IsNull(DataColumnMapping.FunctionProcSTATUS)) ? null : (string)row[DataColumnMapping.FunctionProcSTATUS],
            IsCompiledWithDebug = (row.IsNull(DataColumnMapping.FunctionProcISDEBUG)) ? null : (bool?)row[DataColumnMapping.FunctionProcISDEBUG]
          };
          break;
        // Packages copy the same four fields as functions and procedures, but from the Package*
        // columns and into the Package class.
        case OracleDDEXObjectTypes.PACKAGE:
          result = new Package {
            Schema = (row.IsNull(DataColumnMapping.PackageOWNER)) ? null : (string)row[DataColumnMapping.PackageOWNER],
            Name = (row.IsNull(DataColumnMapping.PackageNAME)) ? null : (string)row[DataColumnMapping.PackageNAME],
            Status = (row.IsNull(DataColumnMapping.PackageSTATUS)) ? null : (string)row[DataColumnMapping.PackageSTATUS],
            IsCompiledWithDebug = (row.IsNull(DataColumnMapping.PackageISDEBUG)) ? null : (bool?)row[DataColumnMapping.PackageISDEBUG]
          };
          break;
        // Sequences are built from owner and name only; no other sequence columns are read.
        case OracleDDEXObjectTypes.SEQUENCE:
          result = new Sequence {
            Schema = (row.IsNull(DataColumnMapping.SequenceOWNER)) ? null : (string)row[DataColumnMapping.SequenceOWNER],
            Name = (row.IsNull(DataColumnMapping.SequenceNAME)) ? null : (string)row[DataColumnMapping.SequenceNAME]
          };
          break;
        // Synonyms copy what they point at into the Referenced* properties: owner, name, db link
        // and type. Each is null when its cell is DBNull, for example a synonym without a db link.
        case OracleDDEXObjectTypes.SYNONYM:
          result = new Synonym {
            Schema = (row.IsNull(DataColumnMapping.SynonymOWNER)) ? null : (string)row[DataColumnMapping.SynonymOWNER],
            Name = (row.IsNull(DataColumnMapping.SynonymNAME)) ? null : (string)row[DataColumnMapping.SynonymNAME],
            ReferencedOwner = (row.IsNull(DataColumnMapping.SynonymREFOWNER)) ? null : (string)row[DataColumnMapping.SynonymREFOWNER],
            ReferencedName = (row.IsNull(DataColumnMapping.SynonymREFNAME)) ? null : (string)row[DataColumnMapping.SynonymREFNAME],
            ReferencedDBLink = (row.IsNull(DataColumnMapping.SynonymREFDBLINK)) ? null : (string)row[DataColumnMapping.SynonymREFDBLINK],
            ReferencedType = (row.IsNull(DataColumnMapping.SynonymREFTYPE)) ? null : (string)row[DataColumnMapping.SynonymREFTYPE]
          };
          break;
        // Current user and user rows both become User, with Schema set to an empty string rather
        // than null. Name comes from the USERNAME column.
        case OracleDDEXObjectTypes.CURRENT_USER:
        case OracleDDEXObjectTypes.USER:
          // The user is built first and kept in a local, because it becomes the result only if it
          // passes the exclusion check below.
          var user = new User {
            Schema = "",
            Name = (row.IsNull(DataColumnMapping.USERNAME)) ? null : (string)row[DataColumnMapping.USERNAME]
          };
          // A null or empty list keeps every user. Otherwise List<string>.Contains uses
          // case-sensitive string equality, so ["SYS"] drops user "SYS" but keeps "sys". A dropped
          // user leaves result null, the same outcome as an unknown type.
          if (excludeSchemas == null || excludeSchemas.Count < 1 || !excludeSchemas.Contains(user.Name)) { result = user; }
          break;
      }
      // Returned as object; null means either an unhandled type or an excluded user, and callers
      // cannot tell these apart from the value.
      return result;
    }
  }
}
