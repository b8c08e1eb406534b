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
