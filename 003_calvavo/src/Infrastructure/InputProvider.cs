/*
 * Applies command-line arguments to the shared ServerConfig.Instance settings. A static table maps
 * lowercased option names to setter lambdas, so option matching is case-insensitive. SetArgs walks
 * the array, and each recognized name takes the next element as its value. Unrecognized elements
 * are skipped. Invalid values for logging enablement, locale or log level throw the server's own
 * exception type with a message naming the option and value.
 */
using ZalraNia.Contract;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ZalraNia.Infrastructure
{
    internal class InputProvider:IInputProvider
    {

        // Command Line Param Names
        private const string Enable_Logging_ParameterName = "-EnableLogging";
        private const string Locale_ParameterName = "-Locale";
        private const string LogLevel_ParameterName = "-LogLevel";
        private const string LogFile_ParameterName = "-LogFile";

        /// <summary>
        /// Keys are lowercased when the table is built, so lookups must use lowercased names.
        /// </summary>
        private static Dictionary<string, Action<IOracleLangServerSettingsValues, string>> argsNames = new Dictionary<string, Action<IOracleLangServerSettingsValues, string>>()
        {
            { Enable_Logging_ParameterName.ToLowerInvariant(), (instance,input) =>
            {
                // bool.TryParse accepts "true" or "false" in any letter case, and anything else
                // throws.
                if(bool.TryParse(input,out bool enableLogging))
                {
                    instance.Logging.Enable = enableLogging;
                }else
                {
                    throw new OracleVSLangServerException(string.Empty, ("Incorrect parameter " + Enable_Logging_ParameterName + " " + input));
                }
            }
            },
            { Locale_ParameterName.ToLowerInvariant(), (instance,input)=>
            {
                try
                {
                    instance.General.Culture = new CultureInfo(input);
                }
                catch(Exception e)
                {
                    Logger.Log(e);
                    // Only invalid or null culture names are rewrapped as parameter errors, and
                    // every other exception is rethrown unchanged after logging.
                    if(e is CultureNotFoundException || e is ArgumentNullException)
                    {
                        throw new OracleVSLangServerException(e.Message, ("Incorrect parameter " + Locale_ParameterName + " " + input));
                    }
                    throw;
                }
            }
            },
            { LogLevel_ParameterName.ToLowerInvariant(), (instance,input)=>
            {
                // With ignoreCase true, member names match in any case. Enum.TryParse also accepts
                // numeric strings.
                if(Enum.TryParse<LogLevel>(input,true,out LogLevel logLevel))
                {
                    instance.Logging.Level = logLevel;
                }else
                {
                    throw new OracleVSLangServerException(string.Empty, ("Incorrect parameter " + LogLevel_ParameterName + " " + input));
                }
            }
        },
            { LogFile_ParameterName.ToLowerInvariant(), (instance,input)=>
            {
                // The log file path is stored as given, without validation.
                instance.Logging.LogFile = input;
            }
            }
        };

        /// <summary>
        /// For example, ["-LOCALE", "fr-FR", "x"] lowercases "-LOCALE" to "-locale", applies
        /// "fr-FR", skips that value through c++, and then ignores "x".
        /// </summary>
        internal static void SetArgs(string[] args)
        {
            if (args != null && args.Length > 0)
            {
                for (int c = 0; c < args.Length; c++)
                {
                    string name = args[c].ToLowerInvariant();
                    if (argsNames.ContainsKey(name))
                    {
                        string value = args[c + 1];
                        argsNames[name.ToLowerInvariant()](ServerConfig.Instance, value);

                        c++;
                    }
                }
            }
        }
    }
}
