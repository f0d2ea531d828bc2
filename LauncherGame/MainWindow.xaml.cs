using CefSharp;
using CefSharp.Handler;
using CefSharp.Wpf;
using LauncherGame;
using Newtonsoft.Json;
using SDKBase;
using Star.LauncherCore;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using Application = System.Windows.Application;
using ContextMenu = System.Windows.Forms.ContextMenu;
using MenuItem = System.Windows.Forms.MenuItem;
using MessageBox = System.Windows.MessageBox;

namespace Star.Launcher
{
    public partial class MainWindow : Window
    {
        private CEFMessageBridge m_messageBridge;
        private LauncherConfig m_config;
        private Region region = null;

        [DllImport("wininet.dll")]
        private static extern bool InternetGetConnectedState(ref int Description, int ReservedValue);

        private string bgPath
        {
            get { return Path.GetFullPath("image/bg.png"); }
        }
        private string newBgPath
        {
            get { return Path.GetFullPath("image/bg_new.png"); }
        }

        /// <summary>
        /// 检测网络管理
        /// </summary>
        public static bool IsConnectInternet()
        {
            int Description = 0;
            return InternetGetConnectedState(ref Description, 0);
        }

        private void InitSSL()
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.DefaultConnectionLimit = 1000;
            ServicePointManager.MaxServicePointIdleTime = 10000;
        }

        NotifyIcon m_notifyIcon = new NotifyIcon();
        private bool canMove = true;
        public MainWindow()
        {
            Title = ApplicationConfig.config.windowTitle;
            if (File.Exists(newBgPath))
            {
                if (File.Exists(bgPath))
                {
                    File.Delete(bgPath);
                }
                File.Move(newBgPath, bgPath);
            }
            InitSSL(); //强制电脑支持新加密证书
            InitNotifyIcon();
            InitCEF();
            InitializeComponent();
            Application.Current.MainWindow.ShowInTaskbar = true;   //是否任务栏显示

            if (UserSetting.defaultSetting.appWidth == 0)
            {
                UserSetting.defaultSetting.appWidth = ApplicationConfig.config.width;
            }
            if (UserSetting.defaultSetting.appHeight == 0)
            {
                UserSetting.defaultSetting.appHeight = ApplicationConfig.config.height;
            }
            Width = UserSetting.defaultSetting.appWidth;
            Height = UserSetting.defaultSetting.appHeight;

            grid.Width = Width;
            grid.Height = Height;


            CefSharpSettings.ConcurrentTaskExecution = true;
            browser.AllowDrop = true;
            loginWindow.AllowDrop = true;
            browser.MenuHandler = new MenuHandler();
            loginWindow.MenuHandler = new MenuHandler();
            var dragHandler = new DragDropHandler();
            dragHandler.regionsChanged += OnDragHandlerRegionsChanged;
            browser.DragHandler = dragHandler;
            browser.JavascriptObjectRepository.NameConverter = null;
            browser.FrameLoadEnd += FrameLoadEndHandler;
            browser.FrameLoadStart += FrameLoadHandler;
            browser.JavascriptMessageReceived += OnBrowserJavascriptMessageReceived;
            this.Closing += OnClosingHandler;
            m_messageBridge = new CEFMessageBridge(browser);
            APIService.InitBrige(m_messageBridge);
            EVLELIX.Instance().Init();

            ShowBG();
            browser.RequestHandler = new MyRequestHandler(m_messageBridge.GetInitScript());
            browser.BrowserSettings = new BrowserSettings(false)
            {
                DefaultEncoding = "utf-8",
                BackgroundColor = 0
            };
            loginWindow.BrowserSettings = new BrowserSettings(false)
            {
                DefaultEncoding = "utf-8",
                BackgroundColor = 0
            };
            loginWindow.AddressChanged += OnAddressChange;
            loginWindow.ConsoleMessage += OnConsoleMessage;
            MessageDispatcher.Instance().RegisterMessageHandler("OpenLoginWin", OpenLoginWin);
            MessageDispatcher.Instance().RegisterMessageHandler("CloseLoginWin", CloseLoginWin);
            MessageDispatcher.Instance().RegisterMessageHandler("DeleteCookies", DeleteCookies);
            MessageDispatcher.Instance().RegisterMessageHandler("H5LoadComplete", H5LoadComplete);
            MessageDispatcher.Instance().RegisterMessageHandler("CanMoveH5Win", CanMoveH5Win);
            MessageDispatcher.Instance().RegisterMessageHandler("CannotMoveH5Win", CannotMoveH5Win);
            MessageDispatcher.Instance().RegisterMessageHandler("EVLELIX_SetDevelop", EVLELIX_SetDevelop);
        }

        private void EVLELIX_SetDevelop(string obj)
        {
            Logger.SetDevelop(true);
            btnDebug.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// H5设置为不可拖动窗口
        /// </summary>
        private void CannotMoveH5Win(string obj)
        {
            canMove = false;
        }

        private void CanMoveH5Win(string obj)
        {
            canMove = true;
        }

        private void OnConsoleMessage(object sender, ConsoleMessageEventArgs e)
        {
            try
            {
                if ("CloseLoginWin".Equals(e.Message))
                {
                    Dispatcher.Invoke(() =>
                    {
                        CloseLoginWin("");
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }

        private void OnAddressChange(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                Logger.Info("OnAddressChange new" + e.NewValue?.ToString());
                if (e.NewValue.ToString().StartsWith("https://launch.example/pages/channelback.html?") ||
                    e.NewValue.ToString().StartsWith("https://launchtest.example/pages/channelback.html?") ||
                    e.NewValue.ToString().StartsWith("https://testpage.example/portal/channelback.html?") ||
                    e.NewValue.ToString().StartsWith("https://cdnpage.example/portal/channelback.html?")
                    )
                {
                    var data = e.NewValue.ToString().Split(new char[] { '?' }, 2);
                    if (data.Length == 2)
                    {
                        MessageDispatcher.Instance().SendMessage("LoginSuccess", data[1]);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }

        private void H5LoadComplete(string obj)
        {
            browser.Visibility = Visibility.Visible;
        }

        private void DeleteCookies(string _obj)
        {
            Cef.GetGlobalCookieManager().DeleteCookies();
        }

        private void OpenLoginWin(string obj)
        {
            var Info = JsonConvert.DeserializeObject<EventDataUrl>(obj);
            loginWindow.Load(Info.url);
            if (Info.width != 0 && Info.height != 0)
            {
                loginWindow.Width = Info.width;
                loginWindow.Height = Info.height;
            }
            loginWindow.Focus();
            Task.Run(async () =>
            {
                await APIService.Notify(new LoginWinStateNotify() { isClose = false });
            }).ConfigureAwait(false);
            loginWindow.Visibility = Visibility.Visible;
            btnCloseLogin.Visibility = Visibility.Visible;
        }

        private async void CloseLoginWin(string obj)
        {
            loginWindow.Load("about:blank");
            await APIService.Notify(new LoginWinStateNotify() { isClose = true });
            await Task.Delay(100);
            loginWindow.Visibility = Visibility.Hidden;
            btnCloseLogin.Visibility = Visibility.Hidden;
        }

        private void OnCloseLoginWin(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                CloseLoginWin("");
                e.Handled = true;
            }
        }

        private void OnDragHandlerRegionsChanged(Region region)
        {
            if (region != null)
            {
                if (this.region == null)
                {
                    browser.PreviewMouseLeftButtonDown += OnBrowserMouseLeftButtonDown;
                }
                this.region = region;
            }
            else
            {
                this.region = null;
            }
        }

        private void ShowBG()
        {
            try
            {
                var path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "image", "bg.png");
                if (File.Exists(path))
                {
                    bg.Source = new BitmapImage(new Uri(path));
                }
            }
            catch (Exception)
            {
            }
        }

        private void OnClosingHandler(object sender, CancelEventArgs e)
        {
            try
            {
                m_messageBridge.Dispose();
                browser.Dispose();
                loginWindow.Dispose();
                Cef.Shutdown();
                m_notifyIcon.Icon.Dispose();
                m_notifyIcon.Dispose();
                MessageDispatcher.Instance().UnRegisterMessageHandler("OpenLoginWin", OpenLoginWin);
                MessageDispatcher.Instance().UnRegisterMessageHandler("CloseLoginWin", CloseLoginWin);
                MessageDispatcher.Instance().UnRegisterMessageHandler("DeleteCookies", DeleteCookies);
                MessageDispatcher.Instance().UnRegisterMessageHandler("H5LoadComplete", H5LoadComplete);
                MessageDispatcher.Instance().UnRegisterMessageHandler("CanMoveH5Win", CanMoveH5Win);
                MessageDispatcher.Instance().UnRegisterMessageHandler("CannotMoveH5Win", CannotMoveH5Win);
                MessageDispatcher.Instance().UnRegisterMessageHandler("EVLELIX_SetDevelop", EVLELIX_SetDevelop);
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
            finally
            {
                UserSetting.defaultSetting.Save();
                GameDepository.SaveSetting();
            }
        }
        private void OpenWindow()
        {
            Width = UserSetting.defaultSetting.appWidth;
            Height = UserSetting.defaultSetting.appHeight;
            Application.Current.MainWindow.WindowState = WindowState.Normal;
            Application.Current.MainWindow.ShowInTaskbar = true;
            Application.Current.MainWindow.Show();
            Application.Current.MainWindow.Activate();
        }

        private void InitNotifyIcon()
        {
            m_notifyIcon.Icon = Star.Launcher.Properties.Resources.icon;
            m_notifyIcon.Visible = true;
            m_notifyIcon.DoubleClick += (object obj, EventArgs evt) =>
            {
                OpenWindow();
            };
            m_notifyIcon.ContextMenu = new ContextMenu();
            MenuItem openItem = new MenuItem();
            openItem.Text = "打开主界面";
            openItem.Click += (object obj, EventArgs evt) =>
            {
                OpenWindow();
            };
            m_notifyIcon.ContextMenu.MenuItems.Add(openItem);
            MenuItem closeItem = new MenuItem();
            closeItem.Text = "退出";
            closeItem.Click += (object obj, EventArgs evt) =>
            {
                EVLELIX.Instance().Destroy();
                OpenWindow();
                var game = GameDepository.GetDefault();
                if (game.isRunning)
                {
                    APIService.Notify(new CloseAppConfirmNotify());
                }
                else
                {
                    MessageDispatcher.Instance().SendMessage("CloseDownLoad", "");
                    Task.Run(() => { Thread.Sleep(100); }).Wait();

                    Application.Current.Shutdown();
                }
            };
            m_notifyIcon.ContextMenu.MenuItems.Add(closeItem);
        }

        private void InitCEF()
        {
            try
            {
                var settings = new CefSettings();
                settings.CachePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GPMDP");
                settings.WindowlessRenderingEnabled = true;
                settings.MultiThreadedMessageLoop = true;
                settings.Locale = "zh-CN";
                settings.CefCommandLineArgs.Add("enable-smooth-scrolling", "1");
                settings.CefCommandLineArgs.Add("enable-overlay-scrollbar", "1");
                settings.CefCommandLineArgs.Add("disable-gpu", "1");
                Cef.Initialize(settings);
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                MessageBox.Show($"请下载VC ");
                throw;
            }

        }


        private async void ShowUI(int tryCount = 0)
        {
            try
            {
                m_config = await UpgradeManager.instance.LoadConfig();

                while (!Cef.IsInitialized)
                {
                    this.InitCEF();
                }

                this.h5Hosts = m_config.h5Host.Split(';').Select(x => x.Trim()).Where(x => !string.IsNullOrEmpty(x)).ToArray();
                Random randomValue = new Random();
                var url = "";
                if (h5Hosts[0].Contains("?"))
                    url = h5Hosts[0] + "&v=" + randomValue.Next(0, 100000);
                else
                    url = h5Hosts[0] + "?v=" + randomValue.Next(0, 100000);
                browser.Load(url);
                browser.Focus();
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);

                if (tryCount >= 3)
                {
                    ShowErrorMessageBoxAndExit("界面加载失败，请检查网络");
                    Logger.Error("异常监控点1：" + ex.Message);
                }
                else
                {
                    ShowUI(tryCount + 1);
                }
            }
        }

        private void ShowErrorMessageBoxAndExit(string msg)
        {
            EVLELIX.Instance().Destroy();
            var caption = m_config?.gameName ?? "";
            MessageBox.Show(
                            msg
                            , caption, MessageBoxButton.OK,
                            MessageBoxImage.Error, MessageBoxResult.OK,
                            System.Windows.MessageBoxOptions.ServiceNotification);
            MessageDispatcher.Instance().SendMessage("CloseDownLoad", "");
            Thread.Sleep(200);
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                Logger.Info("主动退出");
                Application.Current.Shutdown();
            }));
        }

        bool m_isFirstLoad = true;
        /// <summary>
        /// 加载框架的回调事件
        /// </summary>
        private void FrameLoadHandler(object sender, FrameLoadStartEventArgs e)
        {
            try
            {
                if (m_isFirstLoad)
                {
                    UpgradeManager.instance.Init(m_config);
                    var productCode = AppUtils.GetProductCode(m_config.gameName);
                    AppUtils.SetUninstallString(productCode);
                    m_isFirstLoad = false;
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }

        /// <summary>
        /// 收到浏览器传来的自定义消息
        /// </summary>
        private async void OnBrowserJavascriptMessageReceived(object sender, JavascriptMessageReceivedEventArgs e)
        {
            try
            {
                if (e.Message == null)
                    return;
                await Dispatcher.Invoke(async () =>
                {
                    await m_messageBridge.HandMessage(e.Message.ToString());
                });
            }
            catch(Exception ex)
            {
                Logger.Exception(ex);
            }
        }
        int h5Index = 0;
        string[] h5Hosts;
        private void FrameLoadEndHandler(object sender, FrameLoadEndEventArgs e)
        {
            if (e.Frame.IsMain)
            {
                if (e.HttpStatusCode != 200)
                {
                    h5Index++;
                    if (h5Index >= h5Hosts.Length)
                    {
                        ShowErrorMessageBoxAndExit("界面加载失败，请检查网络");
                        Logger.Error(string.Format("异常监控点1：url = {0} \n code = {1}", h5Hosts[h5Index - 1], e.HttpStatusCode));
                    }
                    else
                    {
                        browser.Load(h5Hosts[h5Index]);
                    }
                }
                else
                {
                    Task.Run(async () =>
                    {
                        await Task.Delay(100);
                        UpgradeManager.instance.InitAfter();
                    });
                }
            }
        }

        private void DownloadBG(string path)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(path, newBgPath);
                }
            }
            catch (Exception)
            {
                if (Debugger.IsAttached) Debugger.Break();
            }
        }

        private void InitJavaScript(IFrame frame)
        {
            var task = frame.EvaluateScriptAsync(m_messageBridge.GetInitScript());
            task.ContinueWith((x) =>
            {
                Logger.Info(x.Result.ToString());
            });
        }

        private void OnBrowserMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (region == null)
                return;
            var pos = e.GetPosition(browser);
            if (region.IsVisible((float)pos.X, (float)pos.Y) && canMove)
            {
                var window = System.Windows.Window.GetWindow(this);
                window.DragMove();
                e.Handled = true;
            }
        }

        public class MyRequestHandler : RequestHandler
        {
            private string m_injection;
            public MyRequestHandler(string injection)
            {
                m_injection = injection;
            }

            protected override IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling)
            {
                var handler = new JavascriptManager();
                handler.injection = this.m_injection;
                return handler;
            }
        }


        public class JavascriptManager : ResourceRequestHandler
        {
            public string injection;

            protected override IResponseFilter GetResourceResponseFilter(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response)
            {
                if (frame.IsValid && frame.IsMain && request.ResourceType == ResourceType.MainFrame)
                {
                    return new JavascriptInjectionFilter(this.injection, JavascriptInjectionFilter.Locations.head);
                }

                return null;
            }
        }

        /// <summary>
        /// 遍历Stream中字节是否有location，进行注入
        /// </summary>
        public class JavascriptInjectionFilter : IResponseFilter
        {

            private string injection;
            private string location;
            public enum Locations
            {
                head,
                body
            }

            private int offset = 0;
            /// <summary>
            /// 当前Stream剩余无法一次性送出的字节
            /// </summary>
            private List<byte> overflow = new List<byte>();

            public JavascriptInjectionFilter(string injection, Locations location = Locations.head)
            {
                this.injection = "<script>" + injection + "</script>";
                switch (location)
                {
                    case Locations.head:
                        {
                            this.location = "<head>";
                            break;
                        }
                    case Locations.body:
                        {
                            this.location = "<body>";
                            break;
                        }
                    default:
                        {
                            this.location = "<head>";
                            break;
                        }
                }
            }

            public void Dispose()
            {
            }

            public bool InitFilter()
            {
                return true;
            }

            public FilterStatus Filter(Stream dataIn, out long dataInRead, Stream dataOut, out long dataOutWritten)
            {
                dataInRead = dataIn == null ? 0 : dataIn.Length;
                dataOutWritten = 0;
                if (overflow.Count > 0)
                {
                    var size = Math.Min(overflow.Count, dataOut.Length);
                    dataOut.Write(overflow.ToArray(), 0, (int)size);
                    dataOutWritten += size;
                    if (size < overflow.Count)
                    {
                        overflow.RemoveRange(0, (int)size);
                    }
                    else
                    {
                        overflow.Clear();
                    }
                }

                for (var i = 0; i < dataInRead; i++)
                {
                    var b = (byte)dataIn.ReadByte();
                    char c = Convert.ToChar(b);
                    long writeSize = dataOut.Length - dataOutWritten;
                    if (writeSize > 0)
                    {
                        dataOut.WriteByte(b);
                        dataOutWritten += 1;
                    }
                    else
                    {
                        overflow.Add(b);
                    }
                    if (char.ToLower(c) == location[offset])
                    {
                        offset++;
                        //location字符串全部匹配
                        if (offset >= location.Length)
                        {
                            offset = 0;
                            byte[] bytesTemp = Encoding.UTF8.GetBytes(injection);
                            writeSize = Math.Min(bytesTemp.Length, dataOut.Length - dataOutWritten);
                            if (writeSize > 0)
                            {
                                dataOut.Write(bytesTemp, 0, (int)writeSize);
                                dataOutWritten += writeSize;
                            }
                            //inject字符串尚未copy完
                            if (writeSize < bytesTemp.Length)
                            {
                                overflow.AddRange(bytesTemp.Skip((int)writeSize));
                            }
                        }
                    }
                    else
                    {
                        offset = 0;
                    }
                }
                if (overflow.Count > 0 || offset > 0)
                {
                    return FilterStatus.NeedMoreData;
                }
                else
                {
                    return FilterStatus.Done;
                }
            }
        }

        public class CustomRequestHandler : RequestHandler
        {
            protected override bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect)
            {
                request.Headers.Add("Cache-Control", "no-cache");
                return true;
            }

        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ShowUI(0);
        }

        bool isSend = false;
        /// <summary>
        /// 上传日志
        /// </summary>
        private void btnDebug_Click(object sender, RoutedEventArgs e)
        {
            if (isSend)
            {
                MessageBox.Show("请勿重复上传!");
                return;
            }
            isSend = true;
            string dirPath = Path.Combine(Directory.GetCurrentDirectory(), "log");
            DirectoryInfo dirInfo = new DirectoryInfo(dirPath);
            Thread staThread = new Thread(new ThreadStart(async () =>
            {
                try
                {

                    if (dirInfo.Exists)
                    {
                        foreach (FileInfo file in dirInfo.GetFiles())
                        {
                            if ((file.Length < (1024 * 1024 * 100)) && (file.Name.EndsWith(".log")))
                            {
                                var tmpFile = file.CopyTo("log/log_" + file.Name,true);
                                await OSSManager.AsyncPutObject(tmpFile.FullName, AppUtils.GetLauncherUid(),null,"text/plain");
                                tmpFile.Delete();
                            }
                        }
                        // 剪切板只能在界面线程(STA)上设置，上传完成后回到这里的已是线程池线程
                        Dispatcher.Invoke(() => System.Windows.Clipboard.SetText(AppUtils.GetLauncherUid()));
                        System.Windows.MessageBox.Show("上传成功，uuid已复制到剪切板。");
                    }
                    else
                    {
                        isSend = false;
                        MessageBox.Show("上传失败，日志不存在");
                    }
                }
                catch (Exception ex)
                {
                    isSend = false;
                    System.Windows.MessageBox.Show("上传失败，" + ex.Message);
                }
            }));
            staThread.SetApartmentState(ApartmentState.STA);
            staThread.Start();
            staThread.Join();
        }
    }
}
