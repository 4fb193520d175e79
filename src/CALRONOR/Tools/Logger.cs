using AViewer.Service.Data;
using System;
using System.IO;

namespace CALRONOR.Tools
{
    /// <summary>
    /// 日志，写入程序目录下的 log.txt
    /// </summary>
    internal static class Logger
    {
        private static readonly object locker = new object();

        internal static void WriteLog(string title, string message, string stackTrace = "")
        {
            // The lock keeps entries from concurrent threads whole, within this process only.
            lock (locker)
            {
                try
                {
                    // Write failures are swallowed so logging never breaks the caller. AppPath
                    // must end with a separator.
                    File.AppendAllText(AppData.AppPath + "log.txt", $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {title}{Environment.NewLine}{message}{Environment.NewLine}{stackTrace}{Environment.NewLine}");
                }
                catch { }
            }
        }
    }
}
