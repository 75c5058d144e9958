/*
 * Startup handler that clears browser state, then builds the main window from the command-line
 * arguments joined by spaces, shows it, and starts the launch.
 */
using System.Windows;

namespace dorveren
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// 启动:清理浏览器会话,打开主窗口,登录的同时检查下载安装
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            dorveren.MainWindow.ClearBrowserCache();

            dorveren.MainWindow window = new dorveren.MainWindow(string.Join(" ", e.Args));
            window.Show();
            window.StartLaunch();
        }
    }
}
