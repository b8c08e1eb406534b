/*
 * Request for running a stored procedure, function or package method. It identifies the object by
 * schema, name, parent and type, and MethodId picks a package member. It also holds optional
 * debug-connection details, and the reply is a message type and text.
 */
using System;
using ZalraNia.Contract;

namespace ZalraNia.Services.DataExplorer.Contracts
{
    public class RunCodeObjectRequest
    {
        public static readonly RequestStronglyTyped<RunCodeObjectRequestParams, RunCodeObjectResponse> Type =
             RequestStronglyTyped<RunCodeObjectRequestParams, RunCodeObjectResponse>.GetInstance("dataExplorer/runCodeObject");
    }

    public class RunCodeObjectResponse
    {
        public RunCodeObjectResponseMessageType MessageType { get; set; }

        public string Message { get; set; }
    }

    public class RunCodeObjectRequestParams
    {
        public string OwnerUri { get; set; }
        public string ConnectionUri { get; set; }
        public string ExecutionId { get; set; }

        public string SchemaName { get; set; }
        public string ObjectName { get; set; }
        public string ParentName { get; set; }

        public Oracle.Tools.Shared.DataModel.OracleDDEXObjectTypes ObjectType { get; set; } 

        /// <summary>
        /// Kept as a string, unlike the numeric Id on PackageMethod.
        /// </summary>
        public string MethodId { get; set; }

        public bool IsDebug { get; set; }

        /// <summary>
        /// The class ties these debug endpoint fields to IsDebug in no way, so nothing here checks
        /// them.
        /// </summary>
        public string DebugHostIP { get; set; }

        public int DebugPort { get; set; }

        public string DebugSessionId { get; set; }

    }

}
