/*
 * Writes filtered log lines to a timestamped file through a lazily created, process-wide
 * singleton. When the instance is first built, Configure reads the level threshold from an INI
 * file named after the executable in the public template root and chooses a file under its Log
 * folder. Both settings are fixed until reassigned. Each Write call then appends one line under a
 * lock, opening and closing the file each time. Any failure in configuration or writing is
 * swallowed, so logging never throws to callers.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace _Logger
{
    public class LogWriter : ILogWriter
    {
        private const string m_LogDirName = "Log";

        private const string m_LfNameFormat = "yyyyMMddHHmmss";

        private const string m_LogFileExetension = ".log";

        private const string m_CfExetension = ".ini";

        private const string m_CsConfig = "CONFIG";

        private const string m_CkLogLevel = "LogLevel";

        /// <summary>
        /// volatile lets the unlocked null check in Instance see a fully published object.
        /// </summary>
        private static volatile LogWriter m_objLogWriter = null;

        /// <summary>
        /// The same lock guards singleton creation and every file append.
        /// </summary>
        private static object m_objLogWriterLock = new object();

        public static LogWriter Instance
        {
            get
            {
                if (m_objLogWriter == null)
                {
                    lock (m_objLogWriterLock)
                    {
                        // This second check stops two threads that both passed the first check
                        // from creating two instances.
                        if (m_objLogWriter == null)
                        {
                            m_objLogWriter = new LogWriter();
                        }
                    }
                }

                return m_objLogWriter;
            }
        }

        private LogLevel m_eLogLevel = LogLevel.Information;

        private LogWriter()
        {
            Configure();
        }

        private LogLevel GetLogLevel()
        {
            LogLevel eLogLevel = LogLevel.Information;

            try
            {
                // exe 파일명.
                string strExeFilePath = Process.GetCurrentProcess().MainModule.FileName;

                // 구성 파일 경로.
                string strTempalteRootPath = GarsaNex.LocalTemplate.LocalTemplateManager.GetPublicTemplateRootPath();
                // For example, an executable "Foo.exe" gives "<template root>\Foo.ini".
                string strConfigFilePath = Path.Combine(strTempalteRootPath, (Path.GetFileNameWithoutExtension(strExeFilePath) + m_CfExetension));

                IniFileManager objIni = new IniFileManager(strConfigFilePath);

                string strLogLevel;

                if (objIni.ReadValue(m_CsConfig, m_CkLogLevel, out strLogLevel))
                {
                    // An unparsable value makes Enum.Parse throw. The empty catch then leaves the
                    // default Information.
                    eLogLevel = (LogLevel)Enum.Parse(typeof(LogLevel), strLogLevel);
                }
            }
            catch
            {
            }

            return eLogLevel;
        }

        private string GetLogFilePath()
        {
            string strLogFilePath = "";

            try
            {
                string strTempalteRootPath = GarsaNex.LocalTemplate.LocalTemplateManager.GetPublicTemplateRootPath();
                string strLogDirPath = Path.Combine(strTempalteRootPath, m_LogDirName);

                // CreateDirectory does nothing if the folder already exists.
                Directory.CreateDirectory(strLogDirPath);

                // The name is a 14-digit yyyyMMddHHmmss timestamp plus ".log". It is computed once
                // here, so a process writes to one file.
                strLogFilePath = Path.Combine(strLogDirPath, (DateTime.Now.ToString(m_LfNameFormat) + m_LogFileExetension));
            }
            catch
            {
            }

            return strLogFilePath;
        }

        private void Configure()
        {
            Level = GetLogLevel();
            LogFilePath = GetLogFilePath();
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

        public string LogFilePath { get; set; }

        public void Write(LogLevel eLogEntryLevel, object objMessage)
        {
            try
            {
                // An entry is written only when its level's enum value is not greater than the
                // configured one. With a configured value of 2, an entry of value 3 is dropped.
                if (Level < eLogEntryLevel)
                {
                    return;
                }

                // An empty path means GetLogFilePath failed, which turns logging off.
                if (string.IsNullOrEmpty(LogFilePath))
                {
                    return;
                }

                lock (m_objLogWriterLock)
                {
                    // The true argument appends, so earlier lines are kept.
                    using (StreamWriter objLogFile = new StreamWriter(LogFilePath, true))
                    {
                        LogEntry objLogEntry = new LogEntry(eLogEntryLevel, objMessage);

                        objLogFile.WriteLine(objLogEntry);
                        objLogFile.Flush();
                        objLogFile.Close();
                    }
                }
            }
            catch
            {
            }
        }

        public void Write(object objMessage)
        {
            Write(LogLevel.Information, objMessage);
        }
    }
}
