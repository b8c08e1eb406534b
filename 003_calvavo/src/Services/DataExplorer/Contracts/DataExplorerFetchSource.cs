/*
 * Request and response for fetching an object's source text. The response carries created and
 * modified timestamps as strings, along with a message type and text that report the outcome.
 */
using Oracle.Tools.Shared.DataModel;
using ZalraNia.Contract;

namespace ZalraNia.Services.DataExplorer.Contracts
{
    public class DataExplorerFetchSourceRequest
    {
        public static readonly RequestStronglyTyped<DataExplorerFetchSourceRequestParams, DataExplorerFetchSourceResponse> Type =
             RequestStronglyTyped<DataExplorerFetchSourceRequestParams, DataExplorerFetchSourceResponse>.GetInstance("dataExplorer/fetchSource");
    }

    public class DataExplorerFetchSourceRequestParams
    {
        public string OwnerUri { get; set; }

        public OracleDDEXObjectTypes ObjectType { get; set; }

        public string ObjectName { get; set; }
        public string SchemaName { get; set; }
        /// <summary>
        /// Tells the handler whether to qualify the object name with SchemaName in the returned
        /// source.
        /// </summary>
        public bool appendSchema { get; set; }
    }

    public class DataExplorerFetchSourceResponse
    {
        public string SourceText { get; set; }

        /// <summary>
        /// Kept as text, so it can be passed back unchanged as ModifiedDateTime when saving.
        /// </summary>
        public string ModifiedDateTime { get; set; }

        public string CreatedDateTime { get; set; }

        public DataExplorerFetchMessageType MessageType { get; set; }

        public string Message { get; set; }
    }
}
