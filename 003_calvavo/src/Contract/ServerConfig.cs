using System.Globalization;
using Newtonsoft.Json;

namespace ZalraNia.Contract
{
    /// <summary>
    /// The settings the server runs with: the command line sets logging and locale,
    /// workspace/didChangeConfiguration updates the rest.
    /// </summary>
    public static class ServerConfig
    {
        /// <summary>
        /// Starts with default values, so Instance can be read before any configuration arrives.
        /// </summary>
        public static OracleLangServerSettings LanguageServerSettings { get; } = new OracleLangServerSettings() { OracleLangServerSettingValues = new OracleLangServerSettingsValues() };

        /// <summary>
        /// Read through each time, so replacing OracleLangServerSettingValues is seen by every
        /// later reader.
        /// </summary>
        public static IOracleLangServerSettingsValues Instance
        {
            get { return LanguageServerSettings.OracleLangServerSettingValues; }
        }
    }

    public enum LogLevel
    {
        Off,
        Error,
        Warning,
        Information,
        Verbose
    }

    public interface IOracleLangServerSettingsValues
    {
        OracleLangServerLoggingSettings Logging { get; }
        OracleLangServerGeneralSettings General { get; }
        OracleLangServerConnectionSettings Connection { get; }
        OracleLangServerQueryExecutionSettings QueryExecutionSettings { get; }
        OracleLangServerIntellisenseSettings Intellisense { get; }
    }

    /// <summary>
    /// The settings object of workspace/didChangeConfiguration: <c>{"settings": {"oracledevtools": {...}}}</c>.
    /// </summary>
    public class OracleLangServerSettings
    {
        /// <summary>
        /// The JSON key under "settings" that these values are read from.
        /// </summary>
        [JsonProperty("oracledevtools")]
        public OracleLangServerSettingsValues OracleLangServerSettingValues { get; set; }
    }

    /// <summary>
    /// Each section starts with defaults. A section absent from the JSON keeps its default object.
    /// </summary>
    public class OracleLangServerSettingsValues : IOracleLangServerSettingsValues
    {
        public OracleLangServerLoggingSettings Logging { get; set; } = new OracleLangServerLoggingSettings();
        public OracleLangServerGeneralSettings General { get; set; } = new OracleLangServerGeneralSettings();
        public OracleLangServerConnectionSettings Connection { get; set; } = new OracleLangServerConnectionSettings();
        public OracleLangServerQueryExecutionSettings QueryExecutionSettings { get; set; } = new OracleLangServerQueryExecutionSettings();
        public OracleLangServerIntellisenseSettings Intellisense { get; set; } = new OracleLangServerIntellisenseSettings();
    }

    public class OracleLangServerLoggingSettings
    {
        public bool Enable { get; set; }
        /// <summary>
        /// The level applies only once Enable is true.
        /// </summary>
        public LogLevel Level { get; set; } = LogLevel.Information;
        /// <summary>
        /// The file the log is appended to; standard error when not set.
        /// </summary>
        public string LogFile { get; set; }
    }

    public class OracleLangServerGeneralSettings
    {
        /// <summary>
        /// The culture of the messages (-Locale); the current UI culture when not set.
        /// </summary>
        [JsonIgnore]
        public CultureInfo Culture { get; set; }
        /// <summary>
        /// The folder SQL*Plus scripts are looked up in (SQLPATH).
        /// </summary>
        public string SQLPLUS_STARTPATH { get; set; }
    }

    public class OracleLangServerConnectionSettings
    {
        /// <summary>
        /// The folder of tnsnames.ora and sqlnet.ora (TNS_ADMIN).
        /// </summary>
        public string ConfigFilesLocation { get; set; }
        public string WalletFileLocation { get; set; }

        /// <summary>
        /// Both locations are copied even when null, so a missing location clears the previous one.
        /// A null argument changes nothing.
        /// </summary>
        public void UpdateSettings(OracleLangServerConnectionSettings settings)
        {
            if (settings != null)
            {
                ConfigFilesLocation = settings.ConfigFilesLocation;
                WalletFileLocation = settings.WalletFileLocation;
            }
        }
    }

    public class OracleLangServerQueryExecutionSettings
    {
        /// <summary>
        /// The initial fetch size of LOB and LONG columns.
        /// </summary>
        public int MaxFetchSize { get; set; } = 4000;
        public OracleLangServerResultSetSettings ResultSetSettings { get; set; } = new OracleLangServerResultSetSettings();

        /// <summary>
        /// The page size and max rows are copied into the existing ResultSetSettings object rather
        /// than replacing it. A null ResultSetSettings keeps the old values.
        /// </summary>
        public void UpdateSettings(OracleLangServerQueryExecutionSettings settings)
        {
            if (settings != null)
            {
                MaxFetchSize = settings.MaxFetchSize;
                if (settings.ResultSetSettings != null)
                {
                    ResultSetSettings.PageSize = settings.ResultSetSettings.PageSize;
                    ResultSetSettings.MaxRows = settings.ResultSetSettings.MaxRows;
                }
            }
        }
    }

    public class OracleLangServerResultSetSettings
    {
        /// <summary>
        /// The rows sent to the client in one batch.
        /// </summary>
        public int PageSize { get; set; } = 50;
        /// <summary>
        /// The rows fetched at most for a result set; -1 for no limit.
        /// </summary>
        public int MaxRows { get; set; } = 5000;
    }

    public class OracleLangServerIntellisenseSettings
    {
        public bool Enable { get; set; } = true;

        /// <summary>
        /// A null argument keeps the current value. Otherwise Enable is taken as sent, including
        /// false.
        /// </summary>
        public void UpdateSettings(OracleLangServerIntellisenseSettings settings)
        {
            if (settings != null)
            {
                Enable = settings.Enable;
            }
        }
    }
}
