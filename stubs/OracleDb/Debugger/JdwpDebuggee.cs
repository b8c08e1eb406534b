using System.Collections.Generic; using System.Threading.Tasks; using OracleDb.Plsql;
namespace OracleDb.Debugger { public sealed class JdwpDebuggee { public static Task<PlsqlResult> Start(string host, int port, string source, IDictionary<string, object> args, IPlsqlSqlHost sql, string schema) => null; } }
