/*
 * Part of DataExplorerService that holds shared state fields and handles three requests for PL/SQL
 * debugger settings: checking the syntax of a host IP, listing the host's IP addresses, and
 * checking that an address belongs to this machine. Each handler logs, catches its own exceptions,
 * and sends its reply through the context inside a finally block, so the client gets a reply even
 * when something fails. The reply is not the task's result. The file also declares the error-code
 * exception, a column descriptor, and the per-session state used to cancel and release debug runs.
 */
using Oracle.Management.Omo;
using ZalraNia.Contract;
using ZalraNia.Infrastructure;
using ZalraNia.Localization;
using ZalraNia.Services.DataExplorer.Contracts;
using ZalraNia.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using ZalraNia.Services.LanguageService.Contracts;

namespace ZalraNia.Services.DataExplorer
{
    partial class DataExplorerService : IHostedService, IOracleDbProviderNotify
    {
        public string WarningMessge { get; set; } = string.Empty;

        #region Private Fields

        /// <summary>
        /// Cancellation source for query work, created when the service is constructed.
        /// </summary>
        private CancellationTokenSource QueryCancelTokenSrc = new CancellationTokenSource();

        /// <summary>
        /// Allows one holder at a time (initial and maximum count 1); the semaphore is only created
        /// on the first access to Value.
        /// </summary>
        private Lazy<SemaphoreSlim> explorerConnSemaphoreObj = new Lazy<SemaphoreSlim>(() =>
        {
            return new SemaphoreSlim(1, 1);
        });

        /// <summary>
        /// Maps one string key to another and is created lazily like the semaphore.
        /// </summary>
        private Lazy<ConcurrentDictionary<string, string>> editors = new Lazy<ConcurrentDictionary<string, string>>(() =>
        {
            return new ConcurrentDictionary<string, string>();
        });

        /// <summary>
        /// A plain Dictionary, unlike the concurrent maps beside it, so writes from several threads
        /// need outside locking.
        /// </summary>
        public Dictionary<string, List<ZalraNia.Services.LanguageService.Contracts.Diagnostic>>  ObjectDiagnosticsMap = new Dictionary<string, List<ZalraNia.Services.LanguageService.Contracts.Diagnostic>>();
        
        /// <summary>
        /// The dictionary is concurrent, but each List&lt;Task&gt; value is not, so changes to a
        /// list need locking of their own.
        /// </summary>
        private ConcurrentDictionary<string, List<Task>> m_dataExplorerTasksInProgress = new System.Collections.Concurrent.ConcurrentDictionary<string, List<Task>>();

        private readonly object tasksInProgressLockObj = new object();

        /// <summary>
        /// Maps a string key to each debug session's cancel source and start signal.
        /// </summary>
        private ConcurrentDictionary<string, DebugSessionProps> m_debugSessions = new ConcurrentDictionary<string, DebugSessionProps>();
        #endregion;

        #region OracleIDE PLSQL Script Debugging Methods

        private async Task<PlsqlValidateSettingsResponse> PlsqlValidateSettingsRequestProcessorAsync(IContext<PlsqlValidateSettingsResponse> context, PlsqlValidateSettingsRequestParams requestParams)
        {
            Logger.Log("PL/SQL validate settings request processing - Start");
            bool isValidIpAddress = false;
            string inputIpAddress = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(requestParams.HostIp))
                {
                    inputIpAddress = requestParams.HostIp; 
                    if (IPAddress.TryParse(inputIpAddress, out _))
                    {
                        isValidIpAddress = true;
                        Logger.Log("The IP Address entered is valid");
                    }
                    else
                    {
                        Logger.Log("The IP Address entered is not valid");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log("PL/SQL validate settings request processing -  Error on validating IP Address");
                Logger.Log(ex);
            }
            finally
            {
                // Built in finally, so an exception above still produces an error reply, because
                // isValidIpAddress is still false.
                var response = new PlsqlValidateSettingsResponse
                {
                    Message = isValidIpAddress ? string.Empty : string.Format(LocalizedResources.InvalidIPAddress, inputIpAddress),
                    MessageType = isValidIpAddress ? PlsqlValidateSettingsMessageType.success : PlsqlValidateSettingsMessageType.error
                };
                await context.SendResultAsync(response);
            }
            Logger.Log("PL/SQL validate settings request processing - Done");
            return null;
        }

        /// <summary>
        /// Returns the addresses from Utils.GetHostIPAddresses; if that call throws, an empty list
        /// is sent.
        /// </summary>
        private async Task<GetIPAddressesResponse> GetIPAddressesRequestProcessorAsync(IContext<GetIPAddressesResponse> context, GetIPAddressesRequestParameters requestParams)
        {
            Logger.Log("Get IPAddresses request processing - Start");
            var ipAddressesList = new List<string>();
            try
            {
                ipAddressesList = Utils.GetHostIPAddresses(false);
            }
            catch (Exception ex)
            {
                Logger.Log("Get IPAddresses request processing - Error on fetching host IP Address");
                Logger.Log(ex);
            }
            finally
            {
                var response = new GetIPAddressesResponse
                {
                    ipAddresses = ipAddressesList 
                };
                await context.SendResultAsync(response);
            }
            Logger.Log("Get IPAddresses request processing - Done");
            return null;
        }

        private async Task<PlsqlVerifyIPAddressResponse> PlsqlVerifyIPAddressRequestProcessorAsync(IContext<PlsqlVerifyIPAddressResponse> context, PlsqlVerifyIPAddressRequestParams requestParams)
        {
            bool isIpAddressValid = false;
            try
            {
                Logger.Log("PL/SQL verify IPAddress request processing - Start");
                if (!string.IsNullOrEmpty(requestParams.ipAddress) && IPAddress.TryParse(requestParams.ipAddress, out var iPAddress))
                {
                    var ipAddresses = new List<string>();
                    try
                    {
                        Logger.Log("Getting host IP Addresses");
                        ipAddresses = Utils.GetHostIPAddresses(false);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log("PL/SQL verify IPAddress request processing - Error on fetching host IP Address");
                        Logger.Log(ex);
                    }
                    // Contains compares strings exactly, so the input must be written the same way
                    // as the host list entry.
                    if (ipAddresses.Contains(requestParams.ipAddress) || IPAddress.IsLoopback(iPAddress))
                    {
                        Logger.Log("IP Address is valid");
                        isIpAddressValid = true;
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Log("PL/SQL verify IPAddress request processing - Error on verifying IP Address");
                Logger.Log(ex);
            }
            finally
            {
                var response = new PlsqlVerifyIPAddressResponse
                {
                    isValid = isIpAddressValid
                };
                await context.SendResultAsync(response);
            }
            Logger.Log("PL/SQL verify IPAddress request processing - Done");
            return null;
        }

        #endregion
    }

    /// <summary>
    /// Error codes that DataExplorerException places in HResult.
    /// </summary>
    public static class DataExplorerExceptionCodes
    {
        internal static int Error_NotConnectedToOracle = -1000;
    }

    public class DataExplorerException : Exception
    {
        /// <summary>
        /// Stores the code in HResult, so callers tell errors apart by ex.HResult rather than by
        /// message text.
        /// </summary>
        public DataExplorerException(int errorCode, string errorMessage) : base(errorMessage)
        {
            this.HResult = errorCode;
        }
    }

    public class TableColumn
    { 
        public string ColumnName;
        public bool NotNull;
        public string Datatype;
        /// <summary>
        /// Flags whether Datatype is a string type, so callers need not read the type name again.
        /// </summary>
        public bool StringDatatype;
    }

    /// <summary>
    /// Per-session state for a debug run: the token source cancels it, and the event starts
    /// unsignaled, so waiters block until Set, then all pass until Reset.
    /// </summary>
    public class DebugSessionProps
    {
        public CancellationTokenSource CancelTokenSource = new CancellationTokenSource();
        public ManualResetEvent BlockExecutionStartSignal = new ManualResetEvent(false);
    }
}
