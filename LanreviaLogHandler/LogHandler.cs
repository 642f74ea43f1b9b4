using System;
using System.IO;

namespace LanreviaLogHandler
{
    /// <summary>
    /// Appends each logged exception, with the time, to the program's log file in the user's local
    /// application data folder. Logging never throws.
    /// </summary>
    public static class LogHandler
    {
        private static string LogFilePath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppDomain.CurrentDomain.FriendlyName + ".log");
            }
        }

        public static void LogError(Exception ex)
        {
            try
            {
                lock (typeof(LogHandler))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
                    File.AppendAllText(LogFilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + ex + Environment.NewLine);
                }
            }
            catch
            {
            }
        }
    }
}
