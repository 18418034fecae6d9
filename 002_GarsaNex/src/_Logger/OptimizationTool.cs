/*
 * Defines log levels numbered from Error 0 to Debug 3, and a log writer with a settable level, a
 * file path and two Write overloads.
 */
namespace _Logger
{
    public enum LogLevel
    {
        Error = 0,
        Information = 1,
        Trace = 2,
        Debug = 3
    };

    public interface ILogWriter
    {
        LogLevel Level { get; set; }
        string LogFilePath { get; set; }
        void Write(LogLevel eLogEntryLevel, object objMessage);
        void Write(object objMessage);
    };
}
