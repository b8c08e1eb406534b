// Stand-in for the Oracle database's PL/SQL debugger (not the real thing): starts the plain PL/SQL runner on
// one unit, on its own (--run) or under the debugger, dialing a debug adapter's JDWP listener (--debug).
using System;
using System.Collections.Generic;
using System.IO;
using OracleDb.Plsql;

namespace OracleDb.Debugger
{
    public static class Program
    {
        const string Usage = "usage: ObriVan --debug HOST PORT unit.sql [called-unit.sql ...] [NAME=value ...] | --run unit.sql [...] [NAME=value ...]   (option: --schema NAME)";

        public static int Main(string[] argv)
        {
            var rest = new List<string>(argv);
            string schema = "HR";
            int si = rest.IndexOf("--schema");
            if (si >= 0 && si + 1 < rest.Count) { schema = rest[si + 1]; rest.RemoveRange(si, 2); }
            bool debug = rest.Count >= 4 && rest[0] == "--debug";
            if (!debug && !(rest.Count >= 2 && rest[0] == "--run")) { Console.Error.WriteLine(Usage); return 2; }
            int first = debug ? 4 : 2;
            var args = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            using var host = new SqlitePlsqlHost();
            for (int i = first; i < rest.Count; i++)
            {
                int eq = rest[i].IndexOf('=');
                if (eq > 0) args[rest[i][..eq]] = rest[i][(eq + 1)..];
                else host.AddUnit(File.ReadAllText(rest[i]), schema);
            }
            string source = File.ReadAllText(rest[first - 1]);
            PlsqlResult res;
            try
            {
                res = debug
                    ? JdwpDebuggee.Start(rest[1], int.Parse(rest[2]), source, args, host, schema).Result
                    : new PlsqlRunner(host).Run(PlsqlUnit.Parse(source, schema), args);
            }
            catch (Exception e) when (e is PlsqlException || e is System.Net.Sockets.SocketException || e is IOException || e is FormatException)
            {
                Console.Error.WriteLine(e is PlsqlException ? e.Message : "ORA-30683: failure establishing connection to debugger: " + e.Message);
                return 2;
            }
            foreach (var line in res.Output) Console.WriteLine(line);
            foreach (var kv in res.OutValues) Console.WriteLine($"{kv.Key} = {PlsqlRunner.ToText(kv.Value) ?? "NULL"}");
            if (res.ReturnValue != null) Console.WriteLine($"RETURN = {PlsqlRunner.ToText(res.ReturnValue)}");
            if (res.Error != null) { Console.Error.WriteLine(res.Error.Message); return 1; }
            return 0;
        }
    }
}
