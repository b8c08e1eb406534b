/*
 * Request for listing database objects of one OracleDDEXObjectTypes kind, narrowed by
 * restrictions, on the connection named by OwnerUri. The response returns the matches as an
 * untyped object array, together with a message type and text.
 */
using Oracle.Management.Omo;
using Oracle.Tools.Shared.DataModel;
using ZalraNia.Contract;
using System;

namespace ZalraNia.Services.DataExplorer.Contracts
{
    public class DataExplorerGetObjectsRequest
    {

        public static readonly RequestStronglyTyped<DataExplorerGetObjectsRequestParams, DataExplorerGetObjectsResponse> Type =
             RequestStronglyTyped<DataExplorerGetObjectsRequestParams, DataExplorerGetObjectsResponse>.GetInstance("dataExplorer/getObjects");
    }

    public class DataExplorerGetObjectsRequestParams
    {

        public string OwnerUri { get; set; }
        public OracleDDEXObjectTypes Type { get; set; }
        /// <summary>
        /// Each OracleDDEXRestriction narrows the listing.
        /// </summary>
        public OracleDDEXRestriction[] Restrictions { get; set; }
        string Sort { get; set; } = string.Empty;

    }

    public class DataExplorerGetObjectsResponse
    {
        /// <summary>
        /// Typed as object[], so entries can be any of the object classes, and receivers must check
        /// or cast them.
        /// </summary>
        public object[] Objects { get; set; }
        public DataExplorerGetObjectsMessageType MessageType { get; set; }

        public string Message { get; set; }
    }
}
