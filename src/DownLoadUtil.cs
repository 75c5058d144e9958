/*
 * Checks whether a file is on the server by sending an HTTP HEAD request, so no file body is
 * downloaded.
 */
using System;
using System.Net;

namespace dorveren
{
    /// <summary>
    /// 下载辅助
    /// </summary>
    public static class DownLoadUtil
    {
        /// <summary>
        /// 用 HEAD 请求检查服务器文件是否存在:200 为存在,404 或连不上为不存在
        /// </summary>
        public static bool HttpFileExist(string url)
        {
            HttpWebResponse response = null;
            try
            {
                HttpWebRequest httpReq = (HttpWebRequest)WebRequest.Create(url);
                httpReq.Method = "HEAD";
                response = (HttpWebResponse)httpReq.GetResponse();
                // GetResponse throws for error statuses such as 404. That exception lands in the
                // catch, is logged, and yields false, just as an unreachable host does.
                return response.StatusCode == HttpStatusCode.OK;
            }
            catch (Exception ex)
            {
                LogMgr.Error("HttpFileExist " + url + " " + ex.Message);
                return false;
            }
            finally
            {
                // Closing in finally releases the connection on both the success path and the
                // exception path.
                response?.Close();
            }
        }
    }
}
