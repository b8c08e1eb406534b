namespace ZalraNia.Services.DataExplorer
{
    internal static class ExplorerExtensions
    {
        /// <summary>
        /// The name in double quotes, as a part of a qualified name
        /// </summary>
        internal static string AddQuotes(this string name)
        {
            return "\"" + name + "\"";
        }
    }
}

// named by the using lines of the explorer's files; they hold no type the explorer uses
namespace Oracle.Tools.Shared.Extensions { }
namespace Oracle.ManagedDataAccess.Client { }
namespace Oracle.VsDevTools.CommonTools { }
namespace Oracle.VsDevTools.Contracts.VsCodeLanguageServer.DiagnosticRules { }
namespace Oracle.VsDevTools.SqlParser.VsOracleTypes { }
namespace Oracle.VsDevTools.Debugger { }
namespace ZalraNia.CmdLine { }
namespace ZalraNia.Services.CmdLine { }
namespace ZalraNia.Services.ScriptExecutionService.Helpers { }
namespace ZalraNia.Connection { }
namespace ZalraNia.Services.Common { }
namespace Oracle.Management.Debug { }
namespace Oracle.Tools.Shared.Globals { }
namespace ZalraNia.ManagedSqlPlus.SqlMonitor { }
namespace Oracle.Tools.Shared.Contracts { }
namespace Oracle.Tools.Shared.TnsNamesHelper { }
namespace ZalraNia.Live.LMS { }
namespace Oracle.Tools.Common.Service.Messages { }
namespace Oracle.Tools.Common.Service.OmoUI { }
namespace Oracle.Tools.Data.Logger { }
namespace Oracle.Tools.Scripter { }
namespace Oracle.Tools.Shared.DataModel.MetadataProviders { }
namespace Oracle.Tools.Shared.Connection.Enum { }
