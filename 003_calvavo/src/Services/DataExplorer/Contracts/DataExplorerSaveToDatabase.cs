/*
 * Request for saving an edited object's source from FileUri back to the database, with options for
 * state checking and compilation. The response reports the outcome together with the object's new
 * created and modified timestamps.
 */
using Oracle.Tools.Shared.DataModel;
using ZalraNia.Contract;

namespace ZalraNia.Services.DataExplorer.Contracts
{
    public class DataExplorerSaveToDatabaseRequest
    {
        public static readonly RequestStronglyTyped<DataExplorerSaveToDatabaseRequestParams, DataExplorerSaveToDatabaseResponse> Type =
             RequestStronglyTyped<DataExplorerSaveToDatabaseRequestParams, DataExplorerSaveToDatabaseResponse>.GetInstance("dataExplorer/saveToDatabase");
    }

    public class DataExplorerSaveToDatabaseRequestParams
    {
        public string FileUri { get; set; }

        public string OwnerUri { get; set; }

        public OracleDDEXObjectTypes ObjectType { get; set; }

        public string ObjectName { get; set; }

        public string SchemaName { get; set; }

        /// <summary>
        /// Paired with ModifiedDateTime, the timestamp the client last saw, so the save can check
        /// whether the object has changed since then.
        /// </summary>
        public bool CheckObjectState { get; set; }
        
        public string ModifiedDateTime { get; set; }

        /// <summary>
        /// CompileDebug picks debug compilation, and the two flag sets give the options for normal
        /// and debug compiles.
        /// </summary>
        public bool CompileDebug { get; set; }

        public CompileFlags CompileFlags { get; set; }
        public CompileFlags CompileDebugFlags { get; set; }
    }

    public class DataExplorerSaveToDatabaseResponse
    {
        public DataExplorerSaveToDatabaseMessageType MessageType { get; set; }

        public string Message { get; set; }

        public string CreatedDateTime { get; set; }

        public string ModifiedDateTime { get; set; }
    }
}
