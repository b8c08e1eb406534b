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
