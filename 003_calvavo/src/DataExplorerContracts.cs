/*
 * Declares the message contracts for two data-explorer calls: describing a schema object and
 * generating a statement for it. Each request class holds one static Type that binds its parameter
 * and response classes to a method name string. Both parameter classes identify the object by
 * connection URI, schema, name and object type. Both responses return a message type with text.
 */
using Oracle.Tools.Shared.DataModel;
using ZalraNia.Contract;

public class DataExplorerDescribeObjectRequest
{
    public static readonly RequestStronglyTyped<DataExplorerDescribeObjectParams, DataExplorerDescribeObjectResponse> Type = RequestStronglyTyped<DataExplorerDescribeObjectParams, DataExplorerDescribeObjectResponse>.GetInstance("dataExplorer/describeObject");
}

public class DataExplorerDescribeObjectParams
{
    public string ConnectionUri {get;set;}
    public string SchemaName {get;set;}
    public string ObjectName {get;set;}
    public OracleDDEXObjectTypes ObjectType {get;set;}
}

public class DataExplorerDescribeObjectResponse
{
    public DataExplorerDescribeObjectMessageType MessageType {get;set;}
    public string Message {get; set;}
}

public class DataExplorerGenerateStatementRequest
{
    public static readonly RequestStronglyTyped<DataExplorerGenerateStatementParams, DataExplorerGenerateStatementResponse> Type = RequestStronglyTyped<DataExplorerGenerateStatementParams, DataExplorerGenerateStatementResponse>.GetInstance("dataExplorer/generateStatement");
}

public class DataExplorerGenerateStatementParams
{
    public string ConnectionUri {get;set;}
    public string SchemaName {get;set;}
    public string ObjectName {get;set;}
    public OracleDDEXObjectTypes ObjectType {get;set;}
    /// <summary>
    /// Selects which kind of statement is generated; the other four fields match the describe
    /// parameters.
    /// </summary>
    public DataExplorerGenerateStatementType StatementType {get;set;}
}

public class DataExplorerGenerateStatementResponse
{
    public DataExplorerGenerateStatementMessageType MessageType {get;set;}
    public string Message {get; set;}
}
