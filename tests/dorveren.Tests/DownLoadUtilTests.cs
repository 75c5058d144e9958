/*
 * Runs HttpFileExist against a local HttpListener that answers 200 for /pc/tj.zip and 404 for any
 * other path, covering both results.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace dorveren.Tests
{
    /// <summary>
    /// DownLoadCheck 靠 HttpFileExist 决定下载还是报“服务器文件不存在”
    /// </summary>
    public class DownLoadUtilTests
    {
        [Fact]
        public void HttpFileExist_ServedFileIsTrue_MissingFileIsFalse()
        {
            // Binding to port 0 makes the OS pick a free port. The probe is stopped so that
            // HttpListener can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            string baseUrl = "http://127.0.0.1:" + port + "/";
            HttpListener server = new HttpListener();
            server.Prefixes.Add(baseUrl);
            server.Start();
            Task.Run(() =>
            {
                while (server.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = server.GetContext();
                    }
                    catch (HttpListenerException)
                    {
                        // GetContext throws once server.Close runs in the finally block, which
                        // ends this background loop.
                        return;
                    }
                    // The HEAD request reaches this handler like any other method, so only the
                    // path decides the status.
                    context.Response.StatusCode = context.Request.Url.AbsolutePath == "/pc/tj.zip" ? 200 : 404;
                    context.Response.Close();
                }
            });

            try
            {
                Assert.True(DownLoadUtil.HttpFileExist(baseUrl + "pc/tj.zip"));
                Assert.False(DownLoadUtil.HttpFileExist(baseUrl + "pc/missing.zip"));
            }
            finally
            {
                server.Close();
            }
        }
    }
}
