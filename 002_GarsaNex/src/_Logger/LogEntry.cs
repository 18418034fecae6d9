/*
 * Holds one log record. Every constructor captures the local time and the managed thread id, and
 * ToString renders them with the level and message as a single text line.
 */
using System;
using System.Threading;

namespace _Logger
{
    class LogEntry
    {
        /// <summary>
        /// Entries built without an explicit level keep Information.
        /// </summary>
        private LogLevel m_eLogLevel = LogLevel.Information;

        private DateTime m_dtLogEntry;

        private int m_iCurrentThreadId;

        public LogEntry()
        {
            m_dtLogEntry = DateTime.Now;

            m_iCurrentThreadId = Thread.CurrentThread.ManagedThreadId;

            Message = "";
        }

        public LogEntry(object objMessage)
        {
            m_dtLogEntry = DateTime.Now;

            m_iCurrentThreadId = Thread.CurrentThread.ManagedThreadId;

            Message = objMessage;
        }

        public LogEntry(LogLevel eLogLevel, object objMessage)
        {
            m_dtLogEntry = DateTime.Now;

            m_iCurrentThreadId = Thread.CurrentThread.ManagedThreadId;

            Message = objMessage;

            Level = eLogLevel;
        }

        public LogLevel Level
        {
            get
            {
                return m_eLogLevel;
            }

            set
            {
                m_eLogLevel = value;
            }
        }

        public object Message { get; set; }

        public override string ToString()
        {
            string strLog;

            // The thread id is left-aligned and padded to 10 characters and the level to 11. For
            // example, thread 7 at level Error gives "<time> 7          Error       <message>".
            // The time uses the current culture's format, and a null message prints as empty.
            strLog = string.Format("{0} {1, -10} {2, -11} {3}", m_dtLogEntry, m_iCurrentThreadId, Level, Message);

            return strLog;
        }
    }
}
