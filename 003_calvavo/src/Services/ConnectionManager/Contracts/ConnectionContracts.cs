using System;
using System.Collections.Generic;
using System.Threading;
using Oracle.Tools.Shared.DataModel;
using ZalraNia.Contract;

namespace ZalraNia.Services.ConnectionManager.Contracts
{
    /// <summary>
    /// Connection usage types; a document's default connection and the extra ones opened for it.
    /// </summary>
    public static class ConnectionType
    {
        /// <summary>
        /// Type of every request that leaves Type out. Pending-connect keys compare types
        /// ordinally, so another spelling or case of this value counts as a different type.
        /// </summary>
        public const string Default = "Default";
    }

    /// <summary>
    /// Where a connect request comes from: an editor or another part of the client.
    /// </summary>
    public enum ConnectionSource
    {
        Editor,
        Other
    }

    /// <summary>
    /// The attributes of a connection as the client sends them: a full connection string, or user, password
    /// and data source; the locations of tnsnames.ora and the wallet; the schema to switch to.
    /// </summary>
    public class ConnectionProperties
    {
        public string ConnectionString { get; set; }
        public string DataSource { get; set; }
        public string UserID { get; set; }
        public string Password { get; set; }
        public string DBAPrivilege { get; set; }
        public string TnsAdmin { get; set; }
        public string WalletLocation { get; set; }
        public string CurrentSchema { get; set; }
        public bool? Pooling { get; set; }
        public bool? MetadataPooling { get; set; }
        public bool? PersistSecurityInfo { get; set; }
        public int? ConnectionTimeout { get; set; }
    }

    /// <summary>
    /// What the connection service keeps for a document: its connections, the current user and the data model.
    /// </summary>
    public class ConnectionInfo
    {
        public OracleConnectionInfoStorage ConnInfoStorage { get; set; }
        public string CurrentUser { get; set; }
        public CancellationTokenSource CancelTokenSrc { get; set; }
        public bool NotifiedSubscribers { get; set; }
        public bool Disconnected { get; set; }
        public DataModelConnection DataModelConnection { get; set; }
    }

    /// <summary>
    /// Key of a pending connect: the owner uri and the connection type.
    /// </summary>
    public class ConnectCancelTokenHashKey : IEquatable<ConnectCancelTokenHashKey>
    {
        /// <summary>
        /// Two keys are equal only when both Uri and Type match ordinally, so uris that differ only
        /// in case name different pending connects.
        /// </summary>
        public string Uri { get; set; }
        public string Type { get; set; }

        public bool Equals(ConnectCancelTokenHashKey other) =>
            other != null && string.Equals(Uri, other.Uri, StringComparison.Ordinal) && string.Equals(Type, other.Type, StringComparison.Ordinal);

        /// <summary>
        /// Anything that is not a key, null included, arrives here as null and compares unequal.
        /// </summary>
        public override bool Equals(object obj) => Equals(obj as ConnectCancelTokenHashKey);

        /// <summary>
        /// Must stay consistent with Equals. Both parts feed the hash, and HashCode.Combine accepts
        /// null parts, so a key missing either part still hashes.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(Uri, Type);
    }

    #region Connect

    public class ConnectionRequest
    {
        /// <summary>
        /// The method name string must match what the client sends; the same holds for every
        /// request and event name in this file.
        /// </summary>
        public static readonly RequestStronglyTyped<ConnectRequestParameters, bool> Request =
            RequestStronglyTyped<ConnectRequestParameters, bool>.GetInstance("connection/connect");
    }

    public class ConnectRequestParameters
    {
        public string OwnerUri { get; set; }
        public string WindowUri { get; set; }
        /// <summary>
        /// A request that leaves out the type keeps Default; one that sends an empty or whitespace
        /// type fails Validate.
        /// </summary>
        public string Type { get; set; } = ConnectionType.Default;
        public ConnectionSource ConnectionSource { get; set; }
        public ConnectionProperties ConnectionAttributes { get; set; }
    }

    public static class ConnectRequestParametersExtension
    {
        /// <summary>
        /// A connect request needs an owner uri, a type and connection attributes with a connection string or a data source.
        /// </summary>
        public static bool Validate(this ConnectRequestParameters parameters, out string errorMessage)
        {
            // Checks run in order and only the first failure is reported. Whitespace counts as
            // missing. A connection string or a data source is enough; user and password are not
            // checked here. parameters itself must not be null.
            errorMessage = string.IsNullOrWhiteSpace(parameters.OwnerUri) ? "The connect request has no owner uri."
                : string.IsNullOrWhiteSpace(parameters.Type) ? "The connect request has no connection type."
                : parameters.ConnectionAttributes == null ? "The connect request has no connection attributes."
                : string.IsNullOrWhiteSpace(parameters.ConnectionAttributes.ConnectionString) && string.IsNullOrWhiteSpace(parameters.ConnectionAttributes.DataSource)
                    ? "The connect request has neither a connection string nor a data source." : null;
            // errorMessage is null exactly when the request is valid.
            return errorMessage == null;
        }
    }

    public class ConnectionCompleteEvent
    {
        public static readonly EventStronglyTyped<ConnectionCompleteRequestParameters> Event =
            EventStronglyTyped<ConnectionCompleteRequestParameters>.GetInstance("connection/connectionComplete");
    }

    public class ConnectionCompleteRequestParameters
    {
        /// <summary>
        /// Renaming a property, even only its case, can change what the client receives.
        /// </summary>
        public string Uri { get; set; }
        public string windowUri { get; set; }
        public string Type { get; set; }
        public string ConnectionId { get; set; }
        public string connectionString { get; set; }
        public string currentSchema { get; set; }
        public ConnectionBriefInfo ConnectionSummary { get; set; }
        public string Messages { get; set; }
        public int ErrorNumber { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class ConnectionBriefInfo
    {
        public string DataSource { get; set; }
        public string UserID { get; set; }
    }

    #endregion

    #region Cancel connect and disconnect

    public class CancelOnGoingConnectRequests
    {
        public static readonly RequestStronglyTyped<CancelConnectRequestParameters, bool> Request =
            RequestStronglyTyped<CancelConnectRequestParameters, bool>.GetInstance("connection/cancelConnect");
    }

    public class CancelConnectRequestParameters
    {
        public string Uri { get; set; }
        public string WindowUri { get; set; }
        /// <summary>
        /// Defaults like the connect request, so a cancel without a type matches a connect that
        /// also left its type out.
        /// </summary>
        public string Type { get; set; } = ConnectionType.Default;
    }

    public static class CancelConnectRequestParametersExtension
    {
        /// <summary>
        /// A null parameters object yields false instead of throwing; Uri and Type must hold more
        /// than whitespace.
        /// </summary>
        public static bool Validate(this CancelConnectRequestParameters parameters) =>
            parameters != null && !string.IsNullOrWhiteSpace(parameters.Uri) && !string.IsNullOrWhiteSpace(parameters.Type);
    }

    public class DisconnectConnectionRequest
    {
        public static readonly RequestStronglyTyped<DisconnectRequestParameters, bool> Request =
            RequestStronglyTyped<DisconnectRequestParameters, bool>.GetInstance("connection/disconnect");
    }

    public class DisconnectRequestParameters
    {
        public string uri { get; set; }
        public string WindowUri { get; set; }
        public string Type { get; set; } = ConnectionType.Default;
    }

    public static class DisconnectRequestParametersExtension
    {
        /// <summary>
        /// Same rule as for cancel: null parameters or a blank uri or type yields false.
        /// </summary>
        public static bool Validate(this DisconnectRequestParameters parameters) =>
            parameters != null && !string.IsNullOrWhiteSpace(parameters.uri) && !string.IsNullOrWhiteSpace(parameters.Type);
    }

    public class dbConnectDisconnectEvent
    {
        public static readonly EventStronglyTyped<dbConnectDisconnectEventParams> Event =
            EventStronglyTyped<dbConnectDisconnectEventParams>.GetInstance("connection/dbConnectDisconnect");
    }

    public class dbConnectDisconnectEventParams
    {
        public string OwnerUri { get; set; }
        public bool Connected { get; set; }
        public bool ShowMessage { get; set; }
        public string UserId { get; set; }
        public string DataSource { get; set; }
        public string DbaPrivilege { get; set; }
        public string connectionId { get; set; }
    }

    #endregion

    #region Data sources, schemas, TNS admin

    public class GetDataSourcesRequest
    {
        public static readonly RequestStronglyTyped<GetDataSourcesRequestParameters, GetDataSourcesResponse> Request =
            RequestStronglyTyped<GetDataSourcesRequestParameters, GetDataSourcesResponse>.GetInstance("connection/getDataSources");
    }

    public class GetDataSourcesRequestParameters
    {
        public string OwnerUri { get; set; }
        public string WindowUri { get; set; }
        public string ExecutionId { get; set; }
        /// <summary>The folder of tnsnames.ora; the configured one when empty.</summary>
        public string Location { get; set; }
    }

    public class GetDataSourcesResponse
    {
        public string OwnerUri { get; set; }
        public string WindowUri { get; set; }
        public string ExecutionId { get; set; }
        public List<string> dataSources { get; set; }
    }

    public class GetSchemasRequest
    {
        public static readonly RequestStronglyTyped<GetSchemasRequestParameters, GetSchemasResponse> Request =
            RequestStronglyTyped<GetSchemasRequestParameters, GetSchemasResponse>.GetInstance("connection/getSchemas");
    }

    public class GetSchemasRequestParameters
    {
        public string OwnerUri { get; set; }
        public string WindowUri { get; set; }
        public string ExecutionId { get; set; }
        public ConnectionProperties ConnectionAttributes { get; set; }
    }

    public class GetSchemasResponse
    {
        public string OwnerUri { get; set; }
        public string WindowUri { get; set; }
        public string ExecutionId { get; set; }
        public List<string> Schemas { get; set; }
        public string UserIdUsedToConnect { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class TNSAdminUpdatedEvent
    {
        public static readonly EventStronglyTyped<TNSAdminUpdatedEventParams> Event =
            EventStronglyTyped<TNSAdminUpdatedEventParams>.GetInstance("connection/tnsAdminUpdated");
    }

    public class TNSAdminUpdatedEventParams
    {
        public bool Updated { get; set; }
        public string TnsAdmin { get; set; }
        public string WalletFileLocation { get; set; }
    }

    #endregion
}
