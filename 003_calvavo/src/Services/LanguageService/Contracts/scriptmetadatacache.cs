/*
 * Keeps the IntelliSense metadata built for one script together with the database connection it is
 * bound to, and forwards metadata lookups to that metadata. BuildMetaDataForScriptFileAsync must
 * run first: it creates the metadata object from the passed connection's server version and queues
 * a full fetch for the connected user's schema. FetchObjectsAsync and both GetObjectsAsync
 * overloads then use that metadata with the Connection property, which the caller sets separately.
 * Only the build step is guarded by the semaphore.
 */
using System.Data.Common;
using Oracle.Management.Omo;
using System.Threading.Tasks;
using Oracle.Tools.Shared.Intellisense;
using ZalraNia.Contract;
using System.Collections.Generic;
using ZalraNia.Infrastructure;

namespace ZalraNia.Services.LanguageService.Contracts
{
    /// <summary>
    /// Holds Meta Data for each script with unique DB connection.
    /// </summary>
    internal class ScriptMetadataCache
    {
        /// <summary>
        /// Stores Metadata for individual scripts
        /// </summary>
        public IntellisenseMetadata IntellisenseData { get; private set; }

        /// <summary>
        /// Stores Db Connection Bound to the scipt
        /// </summary>
        public DbConnection Connection { get; set; }

        /// <summary>
        /// Time in milliseconds to wait for the metadata fetching lock
        /// </summary>
        private const int MetaDataBuildWaitTime = 300000;

        /// <summary>
        /// Allows one holder at a time, so two builds on the same cache cannot overlap.
        /// </summary>
        private readonly System.Threading.SemaphoreSlim fetchingMetadataLock = new System.Threading.SemaphoreSlim(1, 1);

        private System.Threading.SemaphoreSlim FetchingMetaDataLock
        {
            get { return fetchingMetadataLock; }
        }

        /// <summary>
        /// function to build metadata 
        /// </summary>
        /// <param name="dbConn"></param>
        /// <returns></returns>
        public async Task BuildMetaDataForScriptFileAsync(DbConnection dbConn, DbProvider dbProvider, string connectedUser, string docURI,
            ICommunicationManager hostingProviderService)
        {
            // If the lock is not obtained within 300000 ms, that is five minutes, the method
            // returns without building and without sending any event.
            if (await FetchingMetaDataLock.WaitAsync(MetaDataBuildWaitTime))
            {
                try
                {
                    DatabaseVersion dbVersion = UtilsBase.GetDBVersion(dbConn.ServerVersion);
                    // Each build creates a new metadata object in place of any earlier one.
                    IntellisenseData = new IntellisenseMetadata(dbProvider, connectedUser, docURI, dbVersion);
                    IntellisenseData.AddIntelliseFechRequestToList(false, new IntelliSenseRequest
                    {
                        Schema = connectedUser,
                        ConnectedUser = true,
                        DataToFetch = DataToFetch.All
                    });
                    // The fetch uses dbConn, not the Connection property.
                    await IntellisenseData.FetchObjectsAsync(dbConn, hostingProviderService);
                }
                catch
                {
                    Infrastructure.Logger.Log($"Sending Intellisense built notification for uri {docURI}", "BuildMetaDataForScriptFileAsync");
                    // On any failure the ready event still goes out with the document URI and
                    // schema before the exception is rethrown to the caller.
                    await hostingProviderService.SendEventToChannelAsync(IntelliSenseReadyEvent.Event, new IntellisenseReadyParameters
                    {
                        Uri = docURI,
                        Schema = connectedUser,
                    });
                    Logger.Log($"Intellisense built notification sent for uri {docURI}", "BuildMetaDataForScriptFileAsync");
                    throw;
                }
                finally
                {
                    // Released in finally, so a failed build does not keep later builds waiting
                    // for the full timeout.
                    FetchingMetaDataLock.Release();
                }
            }
        }

        /// <summary>
        /// Method to build metadata for specific scripts opened for different schema in same connection
        /// </summary>
        /// <param name="schema"></param>
        /// <returns></returns>
        public async Task FetchObjectsAsync(string schema, string documentURI, ICommunicationManager hostingProviderService)
        {
            // Queues a full fetch for another schema on the existing metadata; this throws if no
            // build has created IntellisenseData yet.
            IntellisenseData.AddIntelliseFechRequestToList(true, new IntelliSenseRequest
            {
                Schema = schema,
                ConnectedUser = false,
                DataToFetch = DataToFetch.All
            });
            Logger.Log("Added request for user: other.", "FetchObjectsAsync");

            // When a schema fetch is already in progress, no second fetch is started here; the
            // request has only been added.
            if (!IntellisenseData.IntelliSenseFetchForSchemaInProgress)
            {
                // Uses the Connection property, so it must be set before this call.
                await IntellisenseData.FetchObjectsAsync(Connection, hostingProviderService);
            }
        }

        /// <summary>
        /// Passes the lookup to the metadata with the script's Connection; this method and the
        /// overload below take no lock.
        /// </summary>
        public async Task<List<CompletionItem>> GetObjectsAsync(string name, string ChildObjectName, string owner, SchemaObjectType objType)
        {

            return await IntellisenseData.GetObjectsAsync(name, ChildObjectName, owner, objType, Connection);
        }

        public async Task<List<CompletionItem>> GetObjectsAsync(FetchMultipleObjectsRequestParameter reqParameter)
        {
            return await IntellisenseData.GetObjectsAsync(reqParameter, Connection);
        }
    }
}
