/*
 * Holds whether logging is on, its level and its file; UpdateSettings copies only Enable and
 * Level, leaving LogFile unchanged.
 */
namespace QuaveVel.Common
{
    internal class LoggingSettings
    {
        internal bool Enable { get; set; } = false;
        internal LogLevel Level { get; set; }
        internal string LogFile { get; set; } = "QuaveVel.log";

        internal void UpdateSettings(LoggingSettings settings)
        {
            Enable = settings.Enable;
            Level = settings.Level;
        }
    }
}
