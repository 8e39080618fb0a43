// Stand-in for the Norvevia.LogManager.DataTransferObjects package: LogLevel, numbered as Core's Logging.LogLevel.
namespace Norvevia.LogManager.DataTransferObjects
{
    public enum LogLevel
    {
        Debug = 1,
        Info = 2,
        Warn = 3,
        Error = 4,
        Fatal = 5
    }
}
