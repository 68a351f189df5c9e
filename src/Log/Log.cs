/*
 * Appends timestamped entries to a text file under Logs/yyyy_MM_dd below the startup folder,
 * creating that folder on demand. Without a name, each day gets a default file. A lock lets only
 * one thread write at a time, and any error is swallowed, so logging never throws to the caller.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Socket测试工具.Tools
{
    public  class Log
    {
        
        /// <summary>
        /// 写日志    文件保存在\Logs\
        /// </summary>
        /// <param name="content">日志内容</param>
        /// <param name="logName">日志名字</param>
        static object lock_obj = new object();
        public static void WriteLog(string content, string logName = "")
        {
            // Serialises writers in this process so entries from different threads do not
            // interleave.
            lock (lock_obj)
            {
                try
                {
                    string filePath = Application.StartupPath + "/Logs/" + DateTime.Now.ToString("yyyy_MM_dd");
                    if (!Directory.Exists(filePath))
                    {
                        Directory.CreateDirectory(filePath);
                    }
                    if (string.IsNullOrEmpty(logName))
                    {
                        logName = "日志" + DateTime.Now.ToString("yyyyMMdd");
                    }
                    filePath = filePath + "/" + logName + ".txt";
                    // An entry is the current time, a newline, the content, then a blank line.
                    content = string.Format("{0}\n{1}\n\n", DateTime.Now, content);
                    File.AppendAllText(filePath, content, Encoding.UTF8);
                }
                catch { }
            }
            
        }
    }
}
