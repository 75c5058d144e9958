/*
 * Appends timestamped, level-tagged lines to dorveren.log. Info and Error both go through the
 * single locked Write.
 */
using System;
using System.IO;

namespace dorveren
{
    /// <summary>
    /// 日志:带时间和级别追加到程序目录下的日志文件
    /// </summary>
    public static class LogMgr
    {
        private static readonly object locker = new object();
        /// <summary>
        /// The path comes from the application base directory, not the working directory, so the
        /// log location doesn't depend on how the process was started.
        /// </summary>
        private static readonly string logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dorveren.log");

        public static void Info(string msg)
        {
            Write("INFO", msg);
        }

        public static void Error(string msg)
        {
            Write("ERROR", msg);
        }

        /// <summary>
        /// UI 线程和下载、解压线程都会写日志,所以加锁;写失败不影响启动器
        /// </summary>
        private static void Write(string level, string msg)
        {
            lock (locker)
            {
                try
                {
                    // Each call opens, appends and closes the file, so no handle stays open
                    // between writes. On an IO error that message is silently dropped.
                    File.AppendAllText(logFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + level + "] " + msg + Environment.NewLine);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
