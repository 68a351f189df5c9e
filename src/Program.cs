/*
 * Lets only one copy of the program run, then starts the main window.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace Socket测试工具
{
    internal static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            string processName = Process.GetCurrentProcess().ProcessName;
            Process[] processes = Process.GetProcessesByName(processName);
            // The list includes this process, so a count above one means another copy is already
            // running.
            if (processes.Length > 1)
            {
                MessageBox.Show("程序已运行，请勿重复启动！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                Environment.Exit(1);
            }
            else
            {
                // These two calls must come before Application.Run creates any window.
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new FormMain());
            }
        }
    }
}
