using System;
using System.Collections.Generic;
using System.Drawing;
using CefSharp;
using Star.LauncherCore;

namespace LauncherGame
{
    /// <summary>
    /// 屏蔽 Chromium 的右键菜单
    /// </summary>
    public class MenuHandler : IContextMenuHandler
    {
        public void OnBeforeContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
        {
            model.Clear();
        }

        public bool OnContextMenuCommand(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags)
        {
            return false;
        }

        public void OnContextMenuDismissed(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame)
        {
        }

        public bool RunContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback)
        {
            return false;
        }
    }

    /// <summary>
    /// 页面中可拖动区域（-webkit-app-region: drag）变化时给出窗口可拖动的区域，没有时为 null
    /// </summary>
    public class DragDropHandler : IDragHandler
    {
        public event Action<Region> regionsChanged;

        public bool OnDragEnter(IWebBrowser chromiumWebBrowser, IBrowser browser, IDragData dragData, DragOperationsMask mask)
        {
            return false;
        }

        public void OnDraggableRegionsChanged(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IList<DraggableRegion> regions)
        {
            Region region = null;
            foreach (var item in regions ?? new DraggableRegion[0])
            {
                if (region == null)
                {
                    region = new Region(Rectangle.Empty);
                }
                var rect = new Rectangle(item.X, item.Y, item.Width, item.Height);
                if (item.Draggable)
                {
                    region.Union(rect);
                }
                else
                {
                    region.Exclude(rect);
                }
            }
            regionsChanged?.Invoke(region);
        }
    }

    /// <summary>
    /// 页面 OpenLoginWin 的参数
    /// </summary>
    public class EventDataUrl
    {
        public string url;
        public int width;
        public int height;
    }

    /// <summary>
    /// 渠道登录窗口打开或关闭
    /// </summary>
    public class LoginWinStateNotify : BaseNotify
    {
        public bool isClose;
    }

    /// <summary>
    /// 游戏运行中退出启动器，请页面确认
    /// </summary>
    public class CloseAppConfirmNotify : BaseNotify
    {
    }
}
