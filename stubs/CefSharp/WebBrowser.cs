// Stand-in for CefSharp (the embedded Chromium, not served by any registry): the browser interfaces
// that the H5 bridge and the launcher window's handlers call. No renderer stands behind them.
using System.Collections.Specialized;
using System.Threading.Tasks;

namespace CefSharp
{
    public interface IWebBrowser
    {
        IBrowser GetBrowser();
    }

    public interface IBrowser
    {
        IFrame MainFrame { get; }
    }

    public interface IFrame
    {
        bool IsValid { get; }
        bool IsMain { get; }
        void ExecuteJavaScriptAsync(string code, string scriptUrl = "about:blank", int startLine = 1);
        Task<JavascriptResponse> EvaluateScriptAsync(string script);
    }

    public class JavascriptResponse
    {
    }

    public enum ResourceType
    {
        MainFrame
    }

    public interface IRequest
    {
        ResourceType ResourceType { get; }
        NameValueCollection Headers { get; }
    }

    public interface IResponse
    {
    }

    public interface ICookieManager
    {
        bool DeleteCookies(string url = null, string name = null);
    }

    public interface IJavascriptNameConverter
    {
    }

    public interface IJavascriptObjectRepository
    {
        IJavascriptNameConverter NameConverter { get; set; }
    }
}
