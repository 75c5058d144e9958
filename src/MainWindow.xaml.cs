/*
 * Drives a launcher window that picks a drive for the game folder, downloads a zip archive with
 * resume support, unpacks it, copies itself beside the game, registers an uninstall entry and then
 * starts the game with login data from an embedded web page. The argument constructor wires a
 * WinForms browser to the login page and runs getWinId and InitParam, which fix FilePath and the
 * derived gameZip, gameExe and uninstgameExe paths that every later step uses. StartLaunch goes
 * through DownLoadCheck to DownloadHttpFile, whose callback OnFileDownLoad unpacks through
 * ZipUtil, and OnFileUnpack installs and calls StartGame, which sets download_complete and isDown.
 * Those flags gate setLoginParam, Web_Navigated and the close button, while progress from worker
 * and timer threads reaches the UI through Dispatcher.Invoke.
 */
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.Timers;
using QQGameMsg;

namespace dorveren
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
		/// <summary>
		/// Native WinInet call; ClearBrowserCache passes option 42 with no handle and no buffer, so
		/// it applies to the whole process rather than one connection.
		/// </summary>
		[DllImport("wininet.dll", SetLastError = true)]
        private static extern long InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int lpdwBufferLength);

        private const int INTERNET_OPTION_END_BROWSER_SESSION = 42;

        /// <summary>
        /// 清理缓存
        /// </summary>
        public static void ClearBrowserCache()
        {
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_END_BROWSER_SESSION, IntPtr.Zero, 0);
        }

        public delegate void ProgressBarSetter(double value);
        /// <summary>
        /// Resting margin of the bar icon; SetProgressBar and StartGame add an offset to Left and
        /// subtract it from Right so the icon slides along the bar.
        /// </summary>
        private Thickness barIconMargin = new Thickness(10, 0, 0, 33);
        /// <summary>
        /// Working copy that is changed and then assigned to barIcon.Margin; Thickness is a struct,
        /// so the assignment copies it and barIconMargin stays untouched.
        /// </summary>
        private Thickness currentMargin = new Thickness(10, 0, 0, 33);
        private System.Timers.Timer updateTimer;
        /// <summary>
        /// Byte counts: Update subtracts lastValue from currentValue every 500 ms to get the speed,
        /// and DownloadHttpFile seeds both with the resume offset so bytes already on disk are not
        /// counted as speed.
        /// </summary>
        private double lastValue;
        private double currentValue;
        private const string zipName = "tj.zip";
        private const string exeName = "DSGame.exe";
        private const string exeDir = @"\tj\";
        private const string uninstexeName = "uninstallGame.exe";
        /// <summary>
        /// Set by getWinId when the command line carries --source=FC.
        /// </summary>
        private bool isFC = false;
        /// <summary>
        /// Driven by OnTimedEvent; StartGame disables it once installation is done.
        /// </summary>
        private System.Timers.Timer timer = new System.Timers.Timer();
        private string PlayerInfoData = "";
        /// <summary>
        /// Drive root such as "D:\" chosen by InitParam; all install paths are built by appending
        /// to it.
        /// </summary>
        private string FilePath = "";
        public bool isInstallation = false;
		private string gameZip;
        /// <summary>
        /// True only after StartGame found the game exe; closing the window and URL-based launching
        /// wait for it.
        /// </summary>
        private bool isDown = false;
        private string gameExe;
        private string exepath;
        private string exeFileName;
        private string uninstgameExe;
        private const string gameFilePath = @"Games";
        private string weiduanexe;
        /// <summary>
        /// 100 MiB, 104,857,600 bytes; above it Update shows the downloaded size without decimals.
        /// </summary>
        private int M100 = 1024 * 1024 * 100;
        /// <summary>
        /// Horizontal distance in pixels the bar icon travels between 0 and 100 percent.
        /// </summary>
        private const int totalOffset = 235;
        private double marginOffset;    
        private double value;
        /// <summary>
        /// Set by StartGame; setLoginParam refuses to launch while it is false.
        /// </summary>
        public bool download_complete = false;
        private const string shortcutName = "天界.lnk";
        private const string shortcut = "天界";
        private const string gamePlatformPath = @"\dranorio";       
        private  const string originZipPath= "http://cdn.gamehost.example/pc/pc_01/tj.zip";
        private const string login_url = "http://play.gameportal.example/tj/index.htm";
        private System.Windows.Forms.Integration.WindowsFormsHost host = new WindowsFormsHost();
        public System.Windows.Forms.WebBrowser wb = new System.Windows.Forms.WebBrowser();

        public MainWindow()
        {
            InitializeComponent();
        }

        public MainWindow(string args)
        {
            InitializeComponent();

            // The overlay supplies the browser positioned over _webBrowserPlacementTarget,
            // replacing the instance created by the field initializer.
            WebBrowserOverlayWF wf = new WebBrowserOverlayWF(this._webBrowserPlacementTarget);
            wb = wf.WebBrowser;
            wb.Navigate(login_url);

            if (wb.Document != null && !string.IsNullOrWhiteSpace(wb.Document.Cookie))
            {
                var sct = wb.Document.Cookie.Remove(0, wb.Document.Cookie.Count() - 1);
            }
            wb.Navigated += new WebBrowserNavigatedEventHandler(Web_Navigated);
            wb.NewWindow += new System.ComponentModel.CancelEventHandler(Web_NewWindow);
            wb.ScriptErrorsSuppressed = true;

            // Script in the loaded page reaches the host through window.external, which maps to
            // this helper object built with this window.
            ObjectForScriptingHelper winFromWeb = new ObjectForScriptingHelper(this);
            wb.ObjectForScripting = winFromWeb;
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            WindowUtil.GetDpiByWin32();
            barIcon.Visibility = Visibility.Visible;
            // Called for its side effects, setting isFC and creating MsgHandler.Instance once; the
            // returned id is discarded here.
            getWinId();
            // Must run before StartLaunch, because it sets FilePath and every path the download,
            // unpack and launch steps use.
            InitParam(args);     
        }

        /// <summary>
        /// Creates or reopens the per-user uninstall entry named ddzf, listing the existing subkeys
        /// first so a present entry is opened writable instead of created.
        /// </summary>
        public  void setRegistry()
        {
          // Opened read-only since the root key is only used to list subkey names and is closed
          // right after.
          RegistryKey softRootKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall");
            if (softRootKey == null)
            {
                softRootKey = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall");
            }

            string[] subkeyNames;
            RegistryKey subKey;

            subkeyNames = softRootKey.GetSubKeyNames();

            softRootKey.Close();
            bool hasAdded = false;
            foreach (string keyName in subkeyNames)
            {
                if (keyName == "ddzf")
                {
                    hasAdded = true;
                    break;
                }
                else
                {
                    hasAdded = false;
                }
            }
            if (hasAdded == false)
            {
                subKey = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\ddzf");
            }
            else
            {
                 subKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\ddzf", true);
            }

            // Points at the launcher copy that MoveFile places in the tj folder, using the same
            // space-stripped file name, so it resolves only once MoveFile has run.
            subKey.SetValue("DisplayIcon", FilePath+gameFilePath+gamePlatformPath+exeDir+exeFileName.Replace(" ", ""));
            subKey.SetValue("UninstallString", uninstgameExe);
            // A double is not an int, string or array, so SetValue stores its text form as a
            // string value.
            subKey.SetValue("DisplayVersion",1.3);
            subKey.SetValue("DisplayName",shortcut);
            subKey.Close();
        }
       

        /// <summary>
        /// Chooses the install root: first any drive already holding the game exe, otherwise the
        /// first fixed drive other than A:, B: and C:, otherwise C:\. Example: fixed drives C: and
        /// D: with no install give FilePath "D:\" and gameZip "D:\Games\dranorio\tj\tj.zip".
        /// </summary>
        private void InitParam(string args)
        {
            DriveInfo[] allDrives = System.IO.DriveInfo.GetDrives();          
            for (int i = 0; i < allDrives.Length; i++)
            {
                // DriveInfo.ToString gives the root name such as "D:\", so the concatenation forms
                // a full path; a drive that is not ready simply makes File.Exists return false.
                if (File.Exists(allDrives[i].ToString() + gameFilePath + gamePlatformPath+ exeDir + exeName))
                {
                    FilePath = allDrives[i].ToString();
                    isInstallation = true;
                    break;
                }
            }
            if (isInstallation==false)
            {
                if (FilePath == "")
                {
                    for (int i = 0; i < allDrives.Length; i++)
                    {
                        // Compares root strings, so network, removable and optical drives are
                        // never chosen even when they are the only non-C: drives.
                        if (allDrives[i].DriveType == DriveType.Fixed && allDrives[i].ToString()!="C:\\"&& allDrives[i].ToString() != "B:\\"&& allDrives[i].ToString() != "A:\\")
                        {
                            FilePath = allDrives[i].ToString();
                            break;
                        }
                    }                                    
                }
            }           

            if (FilePath == "")
            {
                FilePath= "C:\\";
            }

            // Only a fresh install creates the folder, so the download has somewhere to write
            // tj.zip; CreateDirectory builds the whole chain at once.
            if (!isInstallation && !Directory.Exists(FilePath + gameFilePath + gamePlatformPath + exeDir))
            {
                Directory.CreateDirectory(FilePath + gameFilePath + gamePlatformPath + exeDir);

            }

            // Lifts the per-host concurrent connection limit of ServicePointManager, which
            // defaults to 2 for client applications.
            ServicePointManager.DefaultConnectionLimit = 50;

            this.gameZip = FilePath + gameFilePath + gamePlatformPath + exeDir +zipName;
            this.gameExe = FilePath + gameFilePath + gamePlatformPath + exeDir + exeName;
            this.uninstgameExe = FilePath + gameFilePath + gamePlatformPath + exeDir + uninstexeName;

            SetBG();

            // The URL it builds is discarded here; the call still sets exepath and exeFileName,
            // which MoveFile, setRegistry and OnFileUnpack depend on.
            InitChannelArgs();
            download_complete = false;
        }

		private void Web_NewWindow(object sender, System.ComponentModel.CancelEventArgs e)//当网页需要弹出新窗口时简单的进行屏蔽处理
        {
            e.Cancel = true;
            // The href of the focused element is read, which for a clicked link is the anchor;
            // only absolute http or https URLs go to the default browser, anything else is dropped
            // because the popup is already cancelled.
            string href = ((System.Windows.Forms.WebBrowser)sender).Document.ActiveElement.GetAttribute("href");
            Uri link;
            if (Uri.TryCreate(href, UriKind.Absolute, out link) && (link.Scheme == Uri.UriSchemeHttp || link.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(href);
            }
        }

        public string getWinId()
        {
            string winid = "";
            string command = Environment.CommandLine;
            string[] args = Environment.GetCommandLineArgs();

            if (command == "")
            {
                return winid;
            }

            for (int i = 0; i < args.Length; i++)
            {
                // Each token is split as key=value; for example "--winid=42" yields ["--winid",
                // "42"] and the method returns "42".
                string[] args_pare = args[i].Split('=');
                if (args_pare.Length != 0)
                {
                    switch (args_pare[0])
                    {
                        case "--winid":
                            winid = args_pare[1];
                            break;
                        case "--source":
                            if (args_pare[1] == "FC")
                            {
                                isFC = true;
                            }

                            break;
                        default:
                            break;

                    }

                }
            }

            // The handler is created and given the id only on the first call; later calls, such as
            // from setLoginParam, just reparse the command line.
            if (MsgHandler.Instance == null)
            {
                MsgHandler.Instance = new MsgHandler();
                MsgHandler.Instance.InitParam(winid);
            }

            return winid;
        }

        //平台传回登陆参数
        public void setLoginParam(string param)
        {
            // Null or empty login data is ignored; otherwise the launch waits for
            // download_complete, and the arguments become like "--LoginType=1 --LoginData=abc
            // --winid=7", with two spaces because winid already starts with one.
            if (param == null || param == "")
            {
            }
            else
            {
                if (!download_complete)
                {
                    System.Windows.MessageBox.Show("正在下载安装,请稍后...");
                    return;
                }
                StringBuilder _b = new StringBuilder();
                _b.Append("--LoginType=1 --LoginData=");
                _b.Append(param);

                string winid = " --winid=" + getWinId();
                _b.Append(" " + winid);

                // RealStartGame ends this process whether the game starts or not, so nothing after
                // it runs.
                RealStartGame(_b.ToString());
            }


        }

        /// <summary>
        /// Returns the text between the first startstr and the next endstr after it, or empty when
        /// either is missing; for "launcher_123.exe" with "_" and "." it returns "123". Any
        /// exception, such as a null source, is logged and yields empty.
        /// </summary>
        public static string MidStrEx(string source, string startstr, string endstr)
        {
            string result = string.Empty;

            try
            {
                int startindex, endindex;
                startindex = source.IndexOf(startstr);
                if (startindex == -1)
                {
                    return result;
                }
                string tmpstr = source.Substring(startindex + startstr.Length);
                endindex = tmpstr.IndexOf(endstr);
                if (endindex == -1)
                {
                    return result;
                }
                // Remove keeps only the characters before the end marker.
                result = tmpstr.Remove(endindex);
            }
            catch (Exception ex)
            {
                LogMgr.Info("MidStrEx Err:" + ex.Message);
            }

            return result;
        }

       

        /// <summary>
        /// Builds login_url with "?fileparam=" plus the number in the launcher's own file name,
        /// then appends each argument containing "--" with all hyphens removed; launcher_123.exe
        /// started with --winid=7 gives login_url plus "?fileparam=123&amp;winid=7". Hyphens inside
        /// values are stripped too.
        /// </summary>
        private string InitChannelArgs()
        {
            string[] args = Environment.GetCommandLineArgs();

            StringBuilder urlSb = new StringBuilder(login_url);

            if (args != null)
            {
                // args[0] is the running launcher's path, so exeFileName is its bare file name,
                // spaces included; callers strip spaces when they build target paths.
                exepath = args[0];
                string[] exesplit = exepath.Split('\\');
                exeFileName = exesplit[exesplit.Length - 1];
                string exenumstr = MidStrEx(exeFileName, "_", ".");
                urlSb.Append("?");
                urlSb.Append("fileparam=" + exenumstr);
                int argsLen = args.Length;
                if (argsLen > 1)
                {
                    for (int i = 1; i < argsLen; i++)
                    {
                        string sArgs = args[i];
                        if (sArgs.Contains("--"))
                        {
                            sArgs = sArgs.Replace("-", "");
                            urlSb.Append("&" + sArgs);
                        }
                    }
                }
            }

            return urlSb.ToString();
        }


        private void Web_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            // Only a navigation whose URL contains this marker launches the game, passing the
            // whole URL as the argument string, and only after isDown is set.
            if (e.Url != null && e.Url.ToString().Contains("cy_tj=8dsd5d56sdcgh6vb56xz66c"))
            {
               if (isDown==false)
                {
                    System.Windows.MessageBox.Show("正在安装,请稍后登录");
                    return;
                }
                 RealStartGame(e.Url.ToString());

            }
        }

        private void WebBrowser1_Navigated(object sender, NavigationEventArgs e)
        {
            System.Windows.MessageBox.Show("WebBrowser1_Navigated");
        }

        private void SetBG()
        {
            bg.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/bg.png"));
        }

        /// <summary>
        /// Relies on the paths that InitParam set in the argument constructor.
        /// </summary>
        public void StartLaunch()
        {
            DownLoadCheck();
        }

        #region 检查文件并下载

        /// <summary>
        /// Downloads http_url into save_url, resuming a partial file with a Range request, then
        /// reads the body on a thread-pool thread and invokes OnFileDown there, not on the UI
        /// thread.
        /// </summary>
        public void DownloadHttpFile(string http_url, string save_url, Action OnFileDown)
        {
            WebResponse response = null;
            HttpWebRequest httpReq = (HttpWebRequest)WebRequest.Create(http_url);
            long lStartPos = 0;
            FileStream fileStream = null;
            LogMgr.Info("文件检查...");
            // if a File exists locally, resume from where the download left off
            if (File.Exists(save_url))
            {
                // This first full request serves only to compare Content-Length with the local
                // size; equal sizes mean the file is complete and the callback is queued without
                // downloading.
                response = httpReq.GetResponse();
                fileStream = File.OpenWrite(save_url);
                lStartPos = fileStream.Length;

                if (response.ContentLength == lStartPos)
                {
                    LogMgr.Info("文件已存在 无需下载");
                    fileStream.Close();
                    response.Close();
                    httpReq.Abort();
                    ThreadPool.QueueUserWorkItem(obj => { OnFileDown?.Invoke(); });
                    return;
                }

                response.Close(); //需要重新生成
                httpReq.Abort();
                httpReq = (HttpWebRequest)WebRequest.Create(http_url); //需要重新生成
                // AddRange asks for bytes from that offset to the end, so the second response's
                // ContentLength covers only the rest, and totalLength adds lStartPos back.
                // Example: 40 MB on disk of a 100 MB file gives ContentLength 60 MB and Maximum
                // 100 MB.
                httpReq.AddRange(lStartPos);
                fileStream.Seek(lStartPos, SeekOrigin.Current);
            }
            else
            {
                fileStream = new FileStream(save_url, FileMode.Create);
                lStartPos = 0;
            }
            try
            {
                response = httpReq.GetResponse();
            }
            catch (Exception ex)
            {
                LogMgr.Error("Exception " + ex.Message);
                fileStream.Close();
                response?.Close();
                httpReq.Abort();
                // The file is deleted on failure; a fresh download then ends the app, while a
                // resumed one calls this method again, which starts from an empty file because the
                // partial one is gone.
                File.Delete(save_url);
                if (lStartPos == 0)
                {
                    System.Windows.MessageBox.Show("文件下载超时，请重新下载!");
                    System.Environment.Exit(0);
                }
                DownloadHttpFile(http_url, save_url, OnFileDown);
                return;
            }

            if (response == null)
            {
                return;
            }

            double totalLength = response.ContentLength + lStartPos;
            // pbDown and TotalSize are set directly, so this method has to be called on the UI
            // thread.
            pbDown.Maximum = totalLength;
            string totalSizeFlag = GetFormatString(totalLength, "{0:N0}{1}");
            TotalSize.Content = totalSizeFlag;
            lastValue = lStartPos;
            currentValue = lStartPos;
            ThreadPool.QueueUserWorkItem(obj =>
            {
                Stream netStream = null;
                try
                {
                    netStream = response.GetResponseStream();
                    netStream.ReadTimeout = 30000;
                    netStream.WriteTimeout = 30000;
                    // Reads in 1 KB chunks; each chunk updates currentValue for the speed timer
                    // and the bar through Dispatcher.Invoke, which blocks this thread until the UI
                    // applies it.
                    byte[] read = new byte[1024];
                    long value = lStartPos;
                    int realReadLen = netStream.Read(read, 0, read.Length);
                    while (realReadLen > 0)
                    {
                        fileStream.Write(read, 0, realReadLen);
                        value += realReadLen;
                        currentValue = value;
                        StartSetProgressBar(value);
                        realReadLen = netStream.Read(read, 0, read.Length);
                    }
                    netStream.Close();
                    fileStream.Close();
                    response.Close();
                    // The streams are closed before the callback so unpacking can open the
                    // finished zip.
                    OnFileDown?.Invoke();
                }
                catch (Exception ex)
                {
                    LogMgr.Error("netStream Exception " + ex.Message);
                    netStream?.Close();
                    fileStream.Close();
                    response.Close();       

                    // Any read or write error, including the 30 second timeouts, shows a message
                    // and exits the process from this worker thread.
                    System.Windows.MessageBox.Show("文件下载超时，请重新下载!");
                    System.Environment.Exit(0);
                }
            });
        }

        /// <summary>
        /// Runs on the download's worker thread; it stops the speed timer and resets the labels
        /// before unpacking into the tj folder.
        /// </summary>
        private void OnFileDownLoad()
        {          
            StopUpdate();
            string gameDir = FilePath+ gameFilePath + gamePlatformPath + exeDir;

            UnPack(this.gameZip, gameDir);
        }

        public void MoveFile()
        {
          // Moves the running launcher into the tj folder under its space-stripped name, only when
          // that file is not already there.
          if ( File.Exists(exepath)&& !File.Exists(FilePath + gameFilePath + gamePlatformPath + exeDir + exeFileName.Replace(" ", "")))
            {
                // Compares with the unstripped name, so a launcher already running from the target
                // folder is not moved onto itself.
                if((FilePath + gameFilePath + gamePlatformPath + exeDir + exeFileName)!= exepath)
                {
                    System.Windows.MessageBox.Show(gameFilePath + gamePlatformPath + exeDir +exeFileName.Replace(" ", ""));
                    File.Move(exepath, FilePath + gameFilePath + gamePlatformPath + exeDir + exeFileName.Replace(" ", ""));
                }             
            }
          
        }

        private void UnPack(string file, string dir)
        {
            // Progress goes to the long overload of StartSetProgressBar and the result to
            // OnFileUnpack.
            ZipUtil.Unpack(file, dir, this.pbDown, new Action<long>(StartSetProgressBar), new Action<bool>(OnFileUnpack));
        }

        private void StartSetProgressBar(long value)
        {
            // Both overloads marshal to the UI thread synchronously; this one serves the download
            // and unpack callbacks, the double one OnTimedEvent.
            Dispatcher.Invoke(new Action<double>((obj) => { SetProgressBar(obj); }), value);
        }

        private void StartSetProgressBar(double value)
        {
            Dispatcher.Invoke(new Action<double>((obj) => { SetProgressBar(obj); }), value);
        }

        private void OnFileUnpack(bool success)
        {
           

            // Order matters: ChangeExeName sets weiduanexe used in the helper arguments, MoveFile
            // places the launcher where setRegistry's DisplayIcon points, and StartGame runs last
            // to delete the zip and allow closing.
            if (success)
            {
                ChangeExeName();
                MoveFile();
                setRegistry();

                string desktopPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);

                // The shortcut helper is started only when the desktop shortcut is absent, with
                // the copied exe path and launcher file name as arguments, and it is not waited
                // on.
                if (File.Exists(System.IO.Path.Combine(desktopPath, shortcutName))==false)
                {
                      Process helperProcess = new Process();
                     ProcessStartInfo startInfo = new ProcessStartInfo(uninstgameExe, "type=Set name=天界 exe="+ weiduanexe+" "+exeFileName.Replace(" ", "")); //.//这也就是需要调用程序。
                   
                    helperProcess.StartInfo = startInfo;

                    helperProcess.Start();

                }

                                   
                StartGame();
            } else
            {
                System.Windows.MessageBox.Show("文件丢失，请重新下载!");

                // A failed unpack removes the zip and the whole tj folder so the next run starts
                // from scratch, then the app exits.
                File.Delete(this.gameZip);
                System.IO.DirectoryInfo di = new DirectoryInfo(FilePath + gameFilePath + gamePlatformPath + exeDir);
                di.Delete(true);
                System.Environment.Exit(0);
            }
        }

        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            // Adds 0.004 per tick and disables the timer at 0.9, which takes 225 ticks.
            value += 0.004;
            StartSetProgressBar(value);
            if (value >= 0.9)
            {
                timer.Enabled = false;
            }
        }

        /// <summary>
        /// Custom window message number; MainWindowProc acts on it only when wParam is 1024.
        /// </summary>
        public const int LOGINFORM_MSG = 1226;

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The hook needs the window handle, which exists only from OnSourceInitialized on.
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(MainWindowProc);
        }

        private IntPtr MainWindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == LOGINFORM_MSG && (int)wParam == 1024)
            {   
                // Codes 1 and 2 report failures and exit, 3 completes like a normal install
                // through StartGame, and other codes are ignored; handled stays false so WPF keeps
                // processing the message.
                switch ((int)lParam)
                {
                    case 1:
                        System.Windows.MessageBox.Show("C磁盘空间不足,请清理后再安装");
                        System.Environment.Exit(0);
                        break;
                    case 2:
                        System.Windows.MessageBox.Show("安装失败,请重试");
                        System.Environment.Exit(0);
                        break;
                    case 3:
                        StartGame();
                        break;
                    default:
                        break;
                }
            }
            return IntPtr.Zero;
        }

        private void ChangeExeName()
        {
            // Copies the running executable into the tj folder under a fixed name, overwriting any
            // earlier copy, and keeps the path for the shortcut helper.
            weiduanexe = FilePath + gameFilePath + gamePlatformPath + exeDir + "天界.exe";

            File.Copy(Process.GetCurrentProcess().MainModule.FileName, weiduanexe, true);
        }

        private void StartGame()
        {      
            // Does not start a process; it marks installation complete, and because it runs from
            // worker threads too, UI changes go through the dispatcher. File.Delete does nothing
            // when the zip is already gone, as on the already-installed path.
            if (File.Exists(gameExe))
            {       
                    File.Delete(this.gameZip);
                    download_complete = true;
                    isInstallation = true;
                    isDown = true;
                    timer.Enabled = false;

                    speedText.Dispatcher.Invoke(new Action(() =>
                    {
                        speedText.Content = "安装完成";
                        pbDown.Value= pbDown.Maximum;


                        // With the resting margin, Left becomes 10 + 235 = 245 and Right 0 - 235 =
                        // -235, the icon's full-bar position.
                        currentMargin.Left = barIconMargin.Left + totalOffset;
                        currentMargin.Right = barIconMargin.Right - totalOffset;
                        barIcon.Margin = currentMargin;
                    }));
                    
            }
            else
            {
                System.Windows.MessageBox.Show("文件丢失，请重新下载！！");
                System.Environment.Exit(0);
            }
        }

        private void Colose_Click(object sender, RoutedEventArgs e)
        {
            // Closing is refused until installation finished; afterwards MsgHandler is told the
            // game exited before the process ends.
            if (!isDown)
            {
                System.Windows.MessageBox.Show("正在安装请稍后关闭");
                return;
            }
            wb.Dispose();

            if (MsgHandler.Instance!=null)
            {
                MsgHandler.Instance.GameExit();
             
            }
          
            Process.GetCurrentProcess().Kill();
            System.Environment.Exit(0);
        }

        private void RealStartGame(string param)
        {
            // Starts the game exe with param and ends the launcher whether the start succeeds,
            // fails or throws; success disposes the browser first.
            if (File.Exists(gameExe))
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(gameExe, param); //.//这也就是需要调用程序。
                Process gameProcess = new Process();
                gameProcess.StartInfo = startInfo;
                try
                {
                    if (gameProcess.Start())
                    {
                        wb.Dispose();

                        System.Environment.Exit(0);
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("启动失败，请重新启动！");
                        System.Environment.Exit(0);
                    }
                }
                catch (Exception ex)
                {
                    LogMgr.Info("process error " + ex.Message);
                    System.Windows.MessageBox.Show("启动失败，请检查游戏程序是否被占用, 重新启动！");
                    System.Environment.Exit(0);
                }

            }
            else
            {
                System.Windows.MessageBox.Show("文件丢失，请重新下载");
                System.Environment.Exit(0);
            }
        }

        public void SetProgressBar(double value)
        {
            pbDown.Value = value;
            // Example: Maximum 100 MB and value 40 MB give 0.4, an offset of 94, and a margin with
            // Left 104 and Right -94.
            var percentage = value / pbDown.Maximum;
            marginOffset = totalOffset * percentage;
            currentMargin.Left = barIconMargin.Left + marginOffset;
            currentMargin.Right = barIconMargin.Right - marginOffset;
            barIcon.Margin = currentMargin;
        }
        #endregion

        private void StartUpdate()
        {
            // Ticks every 500 ms on a pool thread, which is why Update doubles the byte delta to
            // get a per-second speed.
            updateTimer = new System.Timers.Timer(500);
            updateTimer.Elapsed += Update;
            updateTimer.AutoReset = true;
            updateTimer.Enabled = true;
        }

        private void StopUpdate()
        {
            // updateTimer exists only after StartUpdate; this runs from OnFileDownLoad, which
            // follows only a download DownLoadCheck began after StartUpdate.
            updateTimer.Enabled = false;
            speedText.Dispatcher.Invoke(new Action(() =>
                {
                    speedText.Content = "正在安装...";
                    label1.Content = "";                
                    label1.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
                    label1.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                    TotalSize.Content = "";
                })
            );
        }

        private void Update(object sender, ElapsedEventArgs e)
        {
            speedText.Dispatcher.Invoke(new Action(() =>
                {
                    // Example: 256 KB read since the last tick gives 524,288 bytes per second,
                    // shown as "512K/s".
                    var value = currentValue - lastValue;
                    var speedFlag = GetFormatString(value * 2, "{0:0.##}{1}");

                    // Example: 150 MB downloaded exceeds M100 and prints as "150M"; smaller sizes
                    // keep one decimal.
                    var currentSizeFlag = GetFormatString(currentValue, currentValue > M100 ? "{0:N0}{1}" : "{0:0.#}{1}");
                    speedText.Content = string.Format("下载中... {0}/s", speedFlag);
                    label1.Content = string.Format("/ {0}", currentSizeFlag);
                    lastValue = currentValue;
                })
            );
        }

        private string GetFormatString(double value, string format)
        {
            int i = 0;
            // Divides by 1024 while above 1024, at most three times; 5 GiB ends with i = 3, for
            // which GetFlag returns no unit, so it prints as "5".
            for (; value > 1024 && i <= 2; ++i, value = value / 1024)
            {
            }
            return string.Format(format, value, GetFlag(i));
        }

        private string GetFlag(int count)
        {
            switch (count)
            {
                case 0:
                {
                    return "B";
                }
                case 1:
                {
                    return "K";
                }
                case 2:
                {
                    return "M";
                }
                default:
                {
                    return "";
                }
            }
        }

        private void ClickArea_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // DragMove only works while the left button is down, hence the check.
                this.DragMove();
            }
        }

        private void DownLoadCheck()
        {
            var zipUrl = GetRemoteZipPath();

            // An existing exe skips the download; a missing remote zip also calls StartGame, which
            // without the exe shows a message and exits.
            if (!File.Exists(this.gameExe))
            {
                if (DownLoadUtil.HttpFileExist(zipUrl))
                {
                    this.StartUpdate();
                    this.DownloadHttpFile(zipUrl, this.gameZip, this.OnFileDownLoad);
                }
                else
                {
                    LogMgr.Error("服务器文件不存在！");
                    this.StartGame();
                }
            }
            else
            {
                this.StartGame();
            }
        }

        private string GetRemoteZipPath()
        {
            // Always the fixed constant.
            return originZipPath;
        }
    }
}
