/*
 * A COM-visible object whose setLoginParam page script can call; it passes the string unchanged to
 * the MainWindow given at construction.
 */
using System.Runtime.InteropServices;

namespace dorveren
{
    /// <summary>
    /// 网页脚本通过 window.external 调用的对象
    /// </summary>
    [ComVisible(true)]
    public class ObjectForScriptingHelper
    {
        private MainWindow mainWindow;

        public ObjectForScriptingHelper(MainWindow mainWindow)
        {
            this.mainWindow = mainWindow;
        }

        //平台传回登陆参数
        public void setLoginParam(string param)
        {
            mainWindow.setLoginParam(param);
        }
    }
}
