// Stand-in for CefSharp (the embedded Chromium, not served by any registry): the browser interfaces
// that the H5 bridge and the launcher window's handlers call. No renderer stands behind them.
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
        void ExecuteJavaScriptAsync(string code, string scriptUrl = "about:blank", int startLine = 1);
    }
}
