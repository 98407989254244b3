using System;
using System.IO;

namespace ToolsLibrary
{
    public enum MsgType
    {
        Error
    }

    /// <summary>
    /// Appends one line a call to a daily file in the Log folder beside the program. It never throws.
    /// </summary>
    public static class Logger
    {
        private static readonly object m_oLock = new object();

        public static void wirte(MsgType type, string message)
        {
            try
            {
                lock (m_oLock)
                {
                    string folder = Path.Combine(AppContext.BaseDirectory, "Log");
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd") + ".log"),
                        string.Format("{0:HH:mm:ss.fff} {1} {2}{3}", DateTime.Now, type, message, Environment.NewLine));
                }
            }
            catch
            {
            }
        }
    }
}
