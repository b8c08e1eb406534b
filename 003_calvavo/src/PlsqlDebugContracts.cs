/*
 * Defines the message contracts for PL/SQL debugging and code compilation. They cover starting a
 * debugged block, compiling a schema code object, validating debugger network settings, listing IP
 * addresses and checking a single address. Each request class holds one static Type that binds its
 * parameter and response classes to a method name string. The remaining classes are property bags
 * carried by those messages; the only behaviour is the compile response constructor's initial
 * values.
 */
using System.Collections.Generic;
using Oracle.Tools.Shared.DataModel;
using ZalraNia.Contract;
using ZalraNia.Services.ScriptExecutionService.Contracts;

public class PlsqlDebugRequest
{
    /// <summary>
    /// The start request carries only a connection URI, and its response has no fields.
    /// </summary>
    public static readonly RequestStronglyTyped<PlsqlDebugRequestParams, PlsqlDebugResponse> Type = RequestStronglyTyped<PlsqlDebugRequestParams, PlsqlDebugResponse>.GetInstance("plsqlDebug/startBlockExecution");
}

public class PlsqlDebugRequestParams
{
    public string ConnectionUri { get; set; }
}

public class PlsqlDebugResponse
{

}

public class CompileCodeObjectRequest
{
    /// <summary>
    /// Compile requests use the dataExplorer method prefix, unlike the plsqlDebug messages in this
    /// group.
    /// </summary>
    public static readonly RequestStronglyTyped<CompileCodeObjectRequestParams, CompileCodeObjectResponse> Type = RequestStronglyTyped<CompileCodeObjectRequestParams, CompileCodeObjectResponse>.GetInstance("dataExplorer/compileCodeObject");
}

public class CompileCodeObjectRequestParams 
{
    public string ConnectionUri {get;set;}
    public OracleDDEXObjectTypes ObjectType {get;set;}
    public string ObjectName {get;set;}
    public string SchemaName {get;set;}
    public string ExecutionId {get;set;}
    /// <summary>
    /// Compiler settings travel grouped in CompileFlags, while Debug, FileUri and BodyFileUri sit
    /// beside them on the request.
    /// </summary>
    public CompileFlags Parameters {get;set;}  
    public bool Debug { get; set; }
    public string FileUri { get; set; }
    public string BodyFileUri { get; set; }
}

/// <summary>
/// The optimize level is the only numeric setting and EnableFlags the only bool; the PL/Scope and
/// warning settings are passed as strings.
/// </summary>
public class CompileFlags
{
    public bool EnableFlags {get;set;}
    public int  OptimizeLevel {get;set;}
    public string PlscopeIdentifiers {get;set;}
    public string PlscopeStatements {get;set;}
    public string AllWarnings {get;set;}
    public string InformationalWarnings {get;set;}
    public string PerformanceWarnings {get;set;}
    public string SevereWarnings {get;set;}
}

public class CompileCodeObjectResponse 
{
    public string QueryText { get;set;}
    public string ResultDetails { get;set;}
    public ScriptExecutionMessageType MessageType { get;set;}
    public bool OpenObject { get;set;}
    public bool OpenObjectBody {get;set;}
    public string ModifiedDateTime { get;set;}
    /// <summary>
    /// Both open flags start false and change only through their setters; the modified time is
    /// stored as the given string.
    /// </summary>
    public CompileCodeObjectResponse(string queryText, string message, ScriptExecutionMessageType messageType, string modifiedTime)
    {
        QueryText = queryText;
        ResultDetails = message;
        MessageType = messageType;
        OpenObjectBody = false;
        OpenObject = false;
        ModifiedDateTime = modifiedTime;
    }
}


public class PlsqlValidateSettingsRequest
{
    public static readonly RequestStronglyTyped<PlsqlValidateSettingsRequestParams, PlsqlValidateSettingsResponse> Type = RequestStronglyTyped<PlsqlValidateSettingsRequestParams, PlsqlValidateSettingsResponse>.GetInstance("plsqlDebug/validateSettings");
}

public class PlsqlValidateSettingsRequestParams
{
    /// <summary>
    /// A port range and host address go in, and the response reports the outcome as a message type
    /// plus text.
    /// </summary>
    public int StartPort { get; set; }

    public int EndPort { get; set; }

    public string HostIp { get; set; }
}

public class PlsqlValidateSettingsResponse
{
    public PlsqlValidateSettingsMessageType MessageType { get; set; }
    public string Message { get; set; }
}

public class GetIPAddressesRequest
{
    public static readonly RequestStronglyTyped<GetIPAddressesRequestParameters, GetIPAddressesResponse> Type = RequestStronglyTyped<GetIPAddressesRequestParameters, GetIPAddressesResponse>.GetInstance("plsqlDebug/getIPAddresses");
}

public class GetIPAddressesRequestParameters
{
}

public class GetIPAddressesResponse
{
    public List<string> ipAddresses { get; set; }
}

public class PlsqlVerifyIPAddressRequest
{
    public static readonly RequestStronglyTyped<PlsqlVerifyIPAddressRequestParams, PlsqlVerifyIPAddressResponse> Type = RequestStronglyTyped<PlsqlVerifyIPAddressRequestParams, PlsqlVerifyIPAddressResponse>.GetInstance("plsqlDebug/verifyIPAddress");
}
public class PlsqlVerifyIPAddressRequestParams
{
    public string ipAddress { get; set; }
}

public class PlsqlVerifyIPAddressResponse
{
    /// <summary>
    /// Single result flag for the address sent in the verify request.
    /// </summary>
    public bool isValid { get; set; }
}
