using Oracle.Tools.Shared.DataModel;
using ZalraNia.Contract;
using System.Collections.Generic;

namespace ZalraNia.Services.CodeNavigation.Contracts
{
    /// <summary>
    /// Symbol information request for a document
    /// </summary>
    public class SymbolInformationRequest
    {
        /// <summary>
        /// The method name must match the string the client sends. This request returns the symbols
        /// for a text document as a list, which may hold several entries.
        /// </summary>
        public static readonly RequestStronglyTyped<SymbolInformationRequestParam, List<SymbolInformationResponse>> Type =
        RequestStronglyTyped<SymbolInformationRequestParam, List<SymbolInformationResponse>>.GetInstance("textDocument/symbolInformationRequest");
    }

    /// <summary>
    /// Symbol Information params for code objects
    /// </summary>
    public class CodeObjectSymbolsRequestParam
    {
        public OracleDDEXObjectTypes ObjectType { get; set; }
        public string ObjectName { get; set; }
        public string ObjectSchema { get; set; }
        public string ConnectedSchema { get; set; }
        public string OwnerUri { get; set; }
    }

    /// <summary>
    /// Symbol Information request for code object like Procedure/package etc
    /// </summary>
    public class CodeObjectSymbolsRequest
    {
        /// <summary>
        /// A separate method name from the document request, so code objects such as procedures and
        /// packages get their own handler while sharing the same response list type.
        /// </summary>
        public static readonly RequestStronglyTyped<CodeObjectSymbolsRequestParam, List<SymbolInformationResponse>> Type =
        RequestStronglyTyped<CodeObjectSymbolsRequestParam, List<SymbolInformationResponse>>.GetInstance("textDocument/codeObjectSymbolInformationRequest");
    }
}
