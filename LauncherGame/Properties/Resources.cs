using System.Drawing;

namespace Star.Launcher.Properties
{
    /// <summary>
    /// 程序资源：托盘图标（空白占位图）
    /// </summary>
    internal static class Resources
    {
        internal static Icon icon => new Icon(typeof(Resources).Assembly.GetManifestResourceStream("Star.Launcher.Properties.icon.ico"));
    }
}
