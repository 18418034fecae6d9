/*
 * Static entry points that forward each call through ILogWriter to the shared LogWriter instance,
 * creating it on first use.
 */
namespace _Logger
{
    public class Logger
    {
        public static void Write(LogLevel eLogEntryLevel, object objMessage)
        {
            ILogWriter logWriter = LogWriter.Instance;
            logWriter.Write(eLogEntryLevel, objMessage);
        }

        public static void Write(object objMessage)
        {
            ILogWriter logWriter = LogWriter.Instance;
            logWriter.Write(objMessage);
        }
    }
}
