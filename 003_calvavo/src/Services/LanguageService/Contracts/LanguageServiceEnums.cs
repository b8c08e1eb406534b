namespace ZalraNia.Services.LanguageService.Contracts
{
    /// <summary>
    /// What asks for the tokens at the caret.
    /// </summary>
    public enum TokenSource
    {
        AutoComplete,
        Hover,
        MethodParameter
    }

    /// <summary>
    /// The editor feature a statement context is asked for.
    /// </summary>
    public enum IntellisenseProviderType
    {
        Hover,
        Definition,
        TypeDefinition,
        Implementation
    }

    /// <summary>
    /// Severity of a diagnostic, as the LSP numbers it.
    /// </summary>
    public enum DiagnosticSeverity
    {
        /// <summary>
        /// Numbering starts at 1, as the protocol sends it, so 0 is not a named severity.
        /// </summary>
        Error = 1,
        Warning = 2,
        Information = 3
    }
}
