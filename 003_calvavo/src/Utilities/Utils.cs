/*
 * Provides static helpers for several services. It deletes directory trees, turns the compile
 * errors fetched for a database object into a summary text plus zero-based editor diagnostics,
 * quotes and encodes column names, and decides whether a connection is lost. It keeps per-owner
 * lists of running tasks in a caller-supplied dictionary; every call for one dictionary must pass
 * the same lock object. It also collects the host's IP addresses with IPv4 first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ZalraNia.Infrastructure;
using ZalraNia.Localization;
using ZalraNia.Services.LanguageService.Contracts;
using ZalraNia.Services.ScriptExecutionService.Contracts;
using ZalraNia.Services.Workspace.Contracts;
using Oracle.Management.Omo;
using Oracle.Tools.Shared.DataModel;
using System.Net;
using Contracts = ZalraNia.Services.LanguageService.Contracts;

namespace ZalraNia.Utilities
{
    /// <summary>
    /// Contains a set of util functions
    /// </summary>
    internal class Utils
    {
        /// <summary>
        /// This will recursively delete all files and folders a directory.
        /// </summary>
        /// <param name="dir">directory to delete.</param>
        public static void DeleteDirectory(DirectoryInfo dir)
        {
            // A missing directory returns quietly, which also ends the recursion at leaves that
            // vanished meanwhile.
            if (!dir.Exists)
            {
                return;
            }
            // Subdirectories are emptied and removed first because the non-recursive dir.Delete
            // below fails on a directory that still has contents.
            foreach (var childDir in dir.EnumerateDirectories())
                DeleteDirectory(childDir);
            foreach (var file in dir.GetFiles())
            {
                // Clearing the read-only flag lets Delete remove protected files. A file that
                // still fails is only logged and the loop goes on, so the directory stays
                // non-empty and its own Delete below fails and is logged too.
                file.IsReadOnly = false;
                try
                {
                    file.Delete();
                }
                catch (Exception ex)
                {
                    Logger.Log(ex);
                }
            }
            try
            {
                dir.Delete();
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }
        /// <summary>
        /// Maps the DDEX object type to its schema object type name and reuses the string-typed
        /// overload.
        /// </summary>
        public static Tuple<string, List<Contracts.Diagnostic>> FetchSourceTypeErrorText(DbConnection conn, DbProvider provider, string objName, OracleDDEXObjectTypes ddexType, string objSchema)
        {
            string objectType = CommonMethods.GetSchemaObjectTypeFromDDEXType(ddexType);
            return FetchSourceTypeErrorText(conn, provider, objName, objectType, objSchema);
        }
        public static Tuple<string, List<Contracts.Diagnostic>> FetchSourceTypeErrorText(DbConnection conn, DbProvider provider, string objName, string objectType, string objSchema)
        {
            // The result may be null, which yields an empty text and an empty diagnostic list
            // below.
            List<Error> errors = CodeObjectUtilities.FetchErrors(conn, provider, objName, objectType, objSchema, false);

            List<Contracts.Diagnostic> diagnosticErrors = new List<Contracts.Diagnostic>();

            // Both resources are format strings that receive the line or column number as argument
            // 0.
            string errorLine = LocalizedResources.ErrorLine;
            string errorColumn = LocalizedResources.ErrorColumn;
            StringBuilder errorTextBuffer = new StringBuilder(1024);
            // Entries of a type other than Warning or Error add to neither counter, but their text
            // and diagnostic are still produced.
            int errorCount = 0;
            int errorWarningCount = 0;
            if (errors != null)
            {
                foreach (Error e in errors)
                {
                    if (e.ErrorType == ErrorType.Warning)
                    {
                        errorWarningCount++;
                    }
                    else if (e.ErrorType == ErrorType.Error)
                    {
                        errorCount++;
                    }
                    if (e.LineNumber != 0)
                    {
                        errorTextBuffer.Append("\n");
                        errorTextBuffer.Append(string.Format(errorLine, e.LineNumber));
                    }
                    if (e.ColumnNumber != 0)
                    {
                        errorTextBuffer.Append(", ");
                        errorTextBuffer.Append(string.Format(errorColumn, e.ColumnNumber));
                    }
                    errorTextBuffer.Append("\n");
                    errorTextBuffer.Append(e.Message + "\n");
                    var diagnosticError = ConvertErrorToDiagnostic(e);
                    if (diagnosticError != null)
                    {
                        diagnosticErrors.Add(diagnosticError);
                    }
                }
            }
            StringBuilder result = new StringBuilder();
            // Warnings alone pick the success message, any error picks the failure message, and no
            // counted entries give no header. For example, 0 errors and 2 warnings format
            // SaveToDBSuccessMsg with (0, 2); both messages get the error count first.
            if (errorWarningCount > 0 && errorCount == 0)
            {
                result.Append(string.Format(LocalizedResources.SaveToDBSuccessMsg, errorCount, errorWarningCount));
            }
            else if ((errorCount > 0) || (errorWarningCount > 0))
            {
                result.Append(string.Format(LocalizedResources.SaveToDBFailedMsg, errorCount, errorWarningCount));
            }
            // The detail text follows the header, so the result is header then details, or just
            // the details when every entry was uncounted.
            if (errorTextBuffer.Length > 0)
            {
                result.AppendLine(errorTextBuffer.ToString());
            }
            return new Tuple<string, List<Contracts.Diagnostic>>(result.ToString(), diagnosticErrors);
        }

        /// <summary>
        /// Returns null only for a null error. A failing conversion is logged and leaves that field
        /// at its default, so one bad value never drops the whole diagnostic.
        /// </summary>
        private static Contracts.Diagnostic ConvertErrorToDiagnostic(Error errorObj)
        {
            Contracts.Diagnostic diagnostic = null;
            if (null != errorObj)
            {
                diagnostic = new Contracts.Diagnostic();
                try
                {
                    // decimal.ToInt32 throws OverflowException when the message number is outside
                    // the int range; Code then keeps its default.
                    diagnostic.Code = decimal.ToInt32(errorObj.MessageNumber);
                }
                catch (Exception ex)
                {
                    Logger.Log(ex);
                }
                diagnostic.Message = errorObj.Message;

                /* Convert the line, column numbers to base 0 as required by VSCode */
                try
                {
                    int lineNumber = (errorObj.LineNumber <= 0) ? 0 : decimal.ToInt32(errorObj.LineNumber) - 1;
                    int columnNumber = (errorObj.ColumnNumber <= 0) ? 0 : decimal.ToInt32(errorObj.ColumnNumber) - 1;
                    var errorStartPosition = new TextPositionStartAtZero(lineNumber, columnNumber);
                    diagnostic.Range = new TextRangeStartAtZero(errorStartPosition, errorStartPosition);
                }
                catch (Exception ex)
                {
                    Logger.Log(ex);
                }
                diagnostic.RelatedInformation = null;
                diagnostic.Source = "Oracle-SQL and PLSQL";
                // Error and Warning map directly; every other error type is reported as
                // Information.
                switch (errorObj.ErrorType)
                {
                    case ErrorType.Error:
                        diagnostic.Severity = DiagnosticSeverity.Error;
                        break;
                    case ErrorType.Warning:
                        diagnostic.Severity = DiagnosticSeverity.Warning;
                        break;
                    default:
                        diagnostic.Severity = DiagnosticSeverity.Information;
                        break;
                }
            }
            return diagnostic;
        }

        /// <summary>
        /// Will add the given string in double quotes if not quoted already.
        /// </summary>
        internal static string AddQuotesIfNotQuoted(string stringToQuote)
        {
            // Null, empty and whitespace-only values come back unchanged.
            if (string.IsNullOrWhiteSpace(stringToQuote))
            {
                return stringToQuote;
            }
            // Only values longer than two characters that start and end with a double quote count
            // as quoted. "\"EMP\"" is kept, while EMP becomes "\"EMP\"".
            if (stringToQuote.Length > 2 && stringToQuote.StartsWith("\"") && stringToQuote.EndsWith("\""))
            {
                return stringToQuote;
            }
            return "\"" + stringToQuote + "\"";
        }

        /// <summary>
        /// Encodes the column name, required to support select queries with columns that have [ ] characters in the names.
        /// </summary>
        public static string EncodeColumn(string columName)
        {
            char bracket = '[';
            // Only the opening bracket is encoded, so "a[1]" becomes "a%5B1]".
            if (columName.Contains(bracket))
            {
                return columName.Replace("[", "%5B");
            }
            return columName;
        }

        /// <summary>
        /// Sets the caption of each table column to the original name of the column.
        /// </summary>
        public static void DecodeColumns(DataTable table, List<ColumnInfo> columns)
        {
            // Relies on columns being index-aligned with the table's columns and at least as long;
            // a shorter list throws ArgumentOutOfRangeException.
            for (int i = 0; i < table.Columns.Count; i++)
            {
                table.Columns[i].Caption = columns[i].OriginalName;
            }
        }


        /// <summary>
        /// Checks if the connection is lost by checking the exception and the connection status. 
        /// Returns true if the connection is lost (error 12570 or state not open)
        /// </summary>
        /// <param name="connection"> The connection to test</param>
        /// <param name="dbProvider">The DbProvider</param>
        /// <param name="ex">Exception thrown, if any</param>
        /// <returns> True if connection lost, False otherwise</returns> 
        public static bool IsConnectionLost(DbConnection connection, DbProvider dbProvider, Exception ex)
        {
            // errNum stays -1 unless the exception is a DbException whose number the provider can
            // read.
            bool connLost = false;
            int errNum = -1;
            try
            {
                if (ex != null && ex is DbException)
                {
                    errNum = dbProvider.GetDbProviderExceptionNumber(ex);
                }
            }
            catch (Exception e)
            {
                // A failed lookup is only logged, so the decision falls back to the connection
                // state check.
                Logger.Log(e);
            }

            // Lost means error 12570 or a non-null connection whose state is not Open. A null
            // connection with any other error gives false.
            if ((errNum == 12570 || ((connection != null) && connection.State != System.Data.ConnectionState.Open)))
            {
                connLost = true;
            }
            return connLost;
        }

        /// <summary>
        /// Adds them to the tasks in progress dictionary for texts where there could be a concurrent requests. 
        /// </summary>
        public static void AddToTasksInProgress(ConcurrentDictionary<string, List<Task>> tasksInProgressDictionary, string ownerUri,
                                        Task task, object tasksInProgressLockObj)
        {
            // The lock makes the get-or-create and List.Add one step. ConcurrentDictionary guards
            // only its own entries, not the List<Task> values shared across threads.
            lock (tasksInProgressLockObj)
            {
                List<Task> taskList;
                tasksInProgressDictionary.TryGetValue(ownerUri, out taskList);
                if(taskList == null)
                {
                    taskList = new List<Task>();
                    // Under the shared lock no other writer can add this key first, so TryAdd
                    // stores the list just created.
                    tasksInProgressDictionary.TryAdd(ownerUri, taskList);
                }
                taskList.Add(task);
            }
        }
        /// <summary>
        /// Removes tasks from the tasks in progress dictionary for texts where there could be a concurrent requests. 
        /// </summary>

        public static void RemoveFromTasksInProgress(ConcurrentDictionary<string, List<Task>> tasksInProgressDictionary, string ownerUri, object tasksInProgressLockObj,
                                                            Task currentTask)
        {
            lock (tasksInProgressLockObj)
            {
                List<Task> taskList;
                if(tasksInProgressDictionary.TryGetValue(ownerUri, out taskList))
                {
                    if (taskList != null) // should not be null, just added this check to make the code reliable
                    {
                        // Removes one occurrence of the task. Once the list empties the key is
                        // dropped, so a later GetTasksInProgress for that owner returns null.
                        taskList.Remove(currentTask);
                        if(taskList.Count == 0)
                        {
                            List<Task> tasksAfterRemoval;
                            tasksInProgressDictionary.TryRemove(ownerUri, out tasksAfterRemoval);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get the tasks in progress to be cancelled, once cancelled it will be removed.
        /// </summary>
        public static List<Task> GetTasksInProgress(ConcurrentDictionary<string, List<Task>> tasksInProgressDictionary,
                                                    string ownerUri, object tasksInProgressLockObj)
        {
            List<Task> taskListForUri = null; 
            lock (tasksInProgressLockObj)
            {
                // Takes the whole list out, handing the tasks to the caller. Returns null when the
                // owner has none, and later removals of those tasks find no entry and do nothing.
                tasksInProgressDictionary.TryRemove(ownerUri, out taskListForUri);
            }
            return taskListForUri;
        }

        /// <summary>
        /// Order of the result: host IPv4 addresses, IPv4 loopback, then, unless IPv4 only, host
        /// IPv6 addresses and IPv6 loopback. A failing DNS lookup is logged and yields an empty
        /// list.
        /// </summary>
        internal static List<string> GetHostIPAddresses(bool useIPv4AddrOnly)
        {
            Logger.Log("GetHostIPAddresses - Start");

            var ipv4Addresses = new List<string>();
            var ipv6Addresses = new List<string>();
            var allAddresses = new List<string>();
            try
            {

                string hostName = Dns.GetHostName();
                if (string.IsNullOrEmpty(hostName))
                {
                    Logger.Log("Failed to get hostname. Number of IPAddrs returned: 0");
                    return allAddresses; // Return empty list
                }

                IPHostEntry hostInfo = Dns.GetHostEntry(hostName);
                if (hostInfo == null)
                {
                    Logger.Log("Failed to get IPHostEntry. Number of IPAddrs returned: 0");
                    return allAddresses; // Return empty list
                }

                string addrFamilyStr = null;
                // Add addresses from the IPHostInfo as is. 
                foreach (var ipAddr in hostInfo.AddressList)
                {
                    addrFamilyStr = ipAddr.AddressFamily.ToString();
                    // Families are compared by enum name, which AddressFamily and ProtocolFamily
                    // share for InterNetwork and InterNetworkV6; addresses of any other family are
                    // skipped.
                    if (string.Compare(addrFamilyStr, System.Net.Sockets.ProtocolFamily.InterNetworkV6.ToString()) == 0)
                    {
                        Logger.Log("Adding IPv6 address");
                        ipv6Addresses.Add(ipAddr.ToString());
                    }
                    else if (string.Compare(addrFamilyStr, System.Net.Sockets.ProtocolFamily.InterNetwork.ToString()) == 0)
                    {
                        Logger.Log("Adding IPv4 address");
                        ipv4Addresses.Add(ipAddr.ToString());
                    }
                }

                // Add the IPv4 Loopback address if needed.
                if (Socket.OSSupportsIPv4)
                {
                    Logger.Log("Adding IPV4 Loopback Address");
                    // The loopback is added whether or not the host entry already listed it.
                    ipv4Addresses.Add(IPAddress.Loopback.ToString());
                }

                // Put all IPv4 addresses in the list first
                if (ipv4Addresses.Count > 0)
                {
                    allAddresses.AddRange(ipv4Addresses);
                }
                // The IPv6 loopback is added only when IPv6 addresses are wanted, so an IPv4-only
                // call never includes it.
                if (!useIPv4AddrOnly)
                {
                    // Add the IPv6 loopback if needed
                    if (Socket.OSSupportsIPv6)
                    {
                        Logger.Log("Adding IPv6Loopback address");
                        ipv6Addresses.Add(IPAddress.IPv6Loopback.ToString());
                    }

                    // Put all IPv6 addresses in the list now
                    if (ipv6Addresses.Count > 0)
                    {
                        allAddresses.AddRange(ipv6Addresses);
                    }
                }
                Logger.Log($"GetHostIPAddresses - Done - Number of IPAddresses returned: {allAddresses.Count}");
            }
            catch (Exception e)
            {
                Logger.Log("Error on getting host IP Addresses");
                Logger.Log(e);
            }

            return allAddresses;
        }

    }
}
