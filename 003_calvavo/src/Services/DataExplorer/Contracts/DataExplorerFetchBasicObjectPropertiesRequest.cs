/*
 * Request messages for an object's basic properties. fetchBasicObjectProperties identifies the
 * object by schema, name, parent and type, while showObjectData sends schema, name, an execution
 * id and a fetch size. Both reply with the same response, which holds a DBObjectBasicProps.
 */
using Oracle.Management.Omo;
using Oracle.Tools.Shared.DataModel;
using ZalraNia.Contract;

namespace ZalraNia.Services.DataExplorer.Contracts
{
    public class DataExplorerFetchBasicObjectPropertiesRequest
    {

        public static readonly RequestStronglyTyped<DataExplorerFetchBasicObjectPropertiesParams, DataExplorerFetchBasicObjectPropertiesResponse> Type =
             RequestStronglyTyped<DataExplorerFetchBasicObjectPropertiesParams, DataExplorerFetchBasicObjectPropertiesResponse>.GetInstance("dataExplorer/fetchBasicObjectProperties");
    }

    /// <summary>
    /// Same response type as the fetch request, but a different parameter class that carries
    /// execution details instead of object type and parent.
    /// </summary>
    public class DataExplorerShowObjectDataRequest
    {

        public static readonly RequestStronglyTyped<DataExplorerBasicObjectPropertiesParams, DataExplorerFetchBasicObjectPropertiesResponse> Type =
             RequestStronglyTyped<DataExplorerBasicObjectPropertiesParams, DataExplorerFetchBasicObjectPropertiesResponse>.GetInstance("dataExplorer/showObjectData");
    }

    public class DataExplorerBasicObjectPropertiesParams
    {
        public string OwnerUri { get; set; }
        public string ConnectionUri { get; set; }
        public string SchemaName { get; set; }
        public string ObjectName { get; set; }
        public string ExecutionId { get; set; }
        /// <summary>
        /// Number of rows requested when showing data; the class itself sets no default or range.
        /// </summary>
        public int ShowDataFetchSize { get; set; }
    }

    public class DataExplorerFetchBasicObjectPropertiesResponse
    {
        /// <summary>
        /// Internal setter: only this assembly can fill in Object.
        /// </summary>
        public DBObjectBasicProps Object { get; internal set; }
    }

    public class DataExplorerFetchBasicObjectPropertiesParams
    {
        public string OwnerUri { get; set; }
        public string ConnectionUri { get; set; }
        public string SchemaName { get; set; }
        public string ObjectName { get; set; }
        public string ParentName { get; set; }
        /// <summary>
        /// With ParentName this picks out objects that sit under another object, such as members of
        /// a package.
        /// </summary>
        public OracleDDEXObjectTypes ObjectType { get; set; }
    }


}
