// Stand-in for CefSharp.Wpf (the WPF Chromium control and CEF's start-up, not served by any registry).
// A plain control with the members the launcher window uses: it keeps the address it is told to load and
// the handlers it is given; no page is rendered, so no frame events are raised and scripts run nowhere.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : Control, IWebBrowser, IBrowser, IFrame, IDisposable
    {
        public static readonly DependencyProperty AddressProperty = DependencyProperty.Register("Address", typeof(string), typeof(ChromiumWebBrowser),
            new PropertyMetadata(null, (d, e) => ((ChromiumWebBrowser)d).AddressChanged?.Invoke(d, e)));

        public string Address
        {
            get { return (string)GetValue(AddressProperty); }
            set { SetValue(AddressProperty, value); }
        }

        public event DependencyPropertyChangedEventHandler AddressChanged;
        public event EventHandler<FrameLoadStartEventArgs> FrameLoadStart;
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;
        public event EventHandler<JavascriptMessageReceivedEventArgs> JavascriptMessageReceived;
        public event EventHandler<ConsoleMessageEventArgs> ConsoleMessage;

        public IContextMenuHandler MenuHandler { get; set; }
        public IDragHandler DragHandler { get; set; }
        public IRequestHandler RequestHandler { get; set; }
        public BrowserSettings BrowserSettings { get; set; }
        public IJavascriptObjectRepository JavascriptObjectRepository { get; } = new ObjectRepository();

        public void Load(string url)
        {
            Address = url;
        }

        public IBrowser GetBrowser()
        {
            return this;
        }

        IFrame IBrowser.MainFrame => this;
        bool IFrame.IsValid => false;
        bool IFrame.IsMain => true;

        void IFrame.ExecuteJavaScriptAsync(string code, string scriptUrl, int startLine)
        {
        }

        Task<JavascriptResponse> IFrame.EvaluateScriptAsync(string script)
        {
            return Task.FromResult(new JavascriptResponse());
        }

        public void Dispose()
        {
        }

        private class ObjectRepository : IJavascriptObjectRepository
        {
            public IJavascriptNameConverter NameConverter { get; set; }
        }
    }

    public class CefSettings
    {
        public string CachePath { get; set; }
        public bool WindowlessRenderingEnabled { get; set; }
        public bool MultiThreadedMessageLoop { get; set; }
        public string Locale { get; set; }
        public IDictionary<string, string> CefCommandLineArgs { get; } = new Dictionary<string, string>();
    }
}

namespace CefSharp
{
    public class BrowserSettings
    {
        public BrowserSettings(bool autoDispose = false)
        {
        }

        public string DefaultEncoding { get; set; }
        public uint BackgroundColor { get; set; }
    }

    public static class CefSharpSettings
    {
        public static bool ConcurrentTaskExecution { get; set; }
    }

    public static class Cef
    {
        private static readonly CookieManager cookies = new CookieManager();

        public static bool IsInitialized { get; private set; }

        public static bool Initialize(Wpf.CefSettings settings)
        {
            IsInitialized = true;
            return true;
        }

        public static void Shutdown()
        {
            IsInitialized = false;
        }

        public static ICookieManager GetGlobalCookieManager()
        {
            return cookies;
        }

        private class CookieManager : ICookieManager
        {
            public bool DeleteCookies(string url = null, string name = null)
            {
                return true;
            }
        }
    }
}
