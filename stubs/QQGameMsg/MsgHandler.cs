// 替身(stand-in):游戏平台消息库 QQGameMsg 的替身。平台是用 --winid 启动本启动器的宿主程序,这里拿不到;
// 只有 MainWindow 调用的成员:Instance、InitParam、GameExit。
using System.Diagnostics;

namespace QQGameMsg
{
    /// <summary>
    /// 与游戏平台的消息通道(替身)
    /// </summary>
    public class MsgHandler
    {
        private string winid;

        public static MsgHandler Instance { get; set; }

        /// <summary>
        /// 记下平台窗口 id
        /// </summary>
        public void InitParam(string winid)
        {
            this.winid = winid;
        }

        /// <summary>
        /// 向平台报告游戏退出
        /// </summary>
        public void GameExit()
        {
            Trace.WriteLine("GameExit winid=" + winid);
        }
    }
}
