using System.Globalization;
using System.Resources;
using ZalraNia.Contract;

namespace ZalraNia.Localization
{
    /// <summary>
    /// The messages of the server, from LocalizedResources.resx (embedded), in the culture of -Locale.
    /// </summary>
    internal static class LocalizedResources
    {
        /// <summary>
        /// The base name must match the namespace and file name of the embedded .resx. Otherwise
        /// every lookup throws MissingManifestResourceException.
        /// </summary>
        private static readonly ResourceManager resourceManager = new ResourceManager("ZalraNia.Localization.LocalizedResources", typeof(LocalizedResources).Assembly);

        /// <summary>
        /// The culture is read on every lookup. Without -Locale the thread's UI culture is used. A
        /// missing culture falls back through its parents to the neutral resources. An unknown name
        /// gives null.
        /// </summary>
        private static string Get(string name)
        {
            return resourceManager.GetString(name, ServerConfig.Instance.General.Culture ?? CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// Each property name must equal a resource key. nameof follows renames of the property but
        /// not of the key, so renaming only the property makes it return null.
        /// </summary>
        public static string CannotCreateOtherSchemaObjects => Get(nameof(CannotCreateOtherSchemaObjects));
        public static string CodeObjNotExistOrInvalid => Get(nameof(CodeObjNotExistOrInvalid));
        public static string CompletedSuccessfully => Get(nameof(CompletedSuccessfully));
        public static string ConnectionDoesNotExist => Get(nameof(ConnectionDoesNotExist));
        public static string ConsoleOutBegin => Get(nameof(ConsoleOutBegin));
        public static string ConsoleOutEnd => Get(nameof(ConsoleOutEnd));
        public static string CouldnotFindConnection => Get(nameof(CouldnotFindConnection));
        public static string CurrentOperationCancelled => Get(nameof(CurrentOperationCancelled));
        public static string CyclicSynonym => Get(nameof(CyclicSynonym));
        public static string ErrCannotGenerateStatement => Get(nameof(ErrCannotGenerateStatement));
        public static string ErrObjInvalid => Get(nameof(ErrObjInvalid));
        public static string ErrObjNotExist => Get(nameof(ErrObjNotExist));
        public static string ErrorColumn => Get(nameof(ErrorColumn));
        public static string ErrorConnectionServiceCancelledConnection => Get(nameof(ErrorConnectionServiceCancelledConnection));
        public static string ErrorConnectionServiceNullRequestParams => Get(nameof(ErrorConnectionServiceNullRequestParams));
        public static string ErrorLine => Get(nameof(ErrorLine));
        public static string InvalidIPAddress => Get(nameof(InvalidIPAddress));
        public static string InvalidQuery => Get(nameof(InvalidQuery));
        public static string MsgCancelledByUser => Get(nameof(MsgCancelledByUser));
        public static string MsgIdentifierDelimiterNoToken => Get(nameof(MsgIdentifierDelimiterNoToken));
        public static string MsgIdentifierEmpty => Get(nameof(MsgIdentifierEmpty));
        public static string MsgIdentifierNoDelimiter => Get(nameof(MsgIdentifierNoDelimiter));
        public static string MsgIdentifierTooManyTokens => Get(nameof(MsgIdentifierTooManyTokens));
        public static string MsgIdentifierUnquotedCanOnlyContainAlphaNum => Get(nameof(MsgIdentifierUnquotedCanOnlyContainAlphaNum));
        public static string MsgIdentifierUnquotedMustBeginWithLetter => Get(nameof(MsgIdentifierUnquotedMustBeginWithLetter));
        public static string MsgScriptExecutingHeader => Get(nameof(MsgScriptExecutingHeader));
        public static string NoComputeDefined => Get(nameof(NoComputeDefined));
        public static string NoQuerySelected => Get(nameof(NoQuerySelected));
        public static string PLSQLCompleted => Get(nameof(PLSQLCompleted));
        public static string QueryAlreadyCancelled => Get(nameof(QueryAlreadyCancelled));
        public static string QueryNotExecuted => Get(nameof(QueryNotExecuted));
        public static string QueryNotFound => Get(nameof(QueryNotFound));
        public static string RemoveAdditionalStmtAndRetry => Get(nameof(RemoveAdditionalStmtAndRetry));
        public static string Request => Get(nameof(Request));
        public static string RowsAffected => Get(nameof(RowsAffected));
        public static string SaveToDBFailedMsg => Get(nameof(SaveToDBFailedMsg));
        public static string SaveToDBSuccessMsg => Get(nameof(SaveToDBSuccessMsg));
        public static string ScriptExecutionCancelled => Get(nameof(ScriptExecutionCancelled));
        public static string SuccessfullySavedToFile => Get(nameof(SuccessfullySavedToFile));
        public static string UserInputTimedOut => Get(nameof(UserInputTimedOut));
        public static string ValidationEntityCannotBeNull => Get(nameof(ValidationEntityCannotBeNull));
        public static string WorkSpaceFileNotFound => Get(nameof(WorkSpaceFileNotFound));
    }
}
