using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SDKBase
{
    /// <summary>
    /// 全局低级键盘钩子（user32 SetWindowsHookEx）
    /// </summary>
    public class KeyboardHook
    {
        public event KeyEventHandler KeyDownEvent;
        public event KeyEventHandler KeyUpEvent;

        private delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);

        private const int WH_KEYBOARD_LL = 13;
        private const int WM_KEYDOWN = 0x100;
        private const int WM_KEYUP = 0x101;
        private const int WM_SYSKEYDOWN = 0x104;
        private const int WM_SYSKEYUP = 0x105;

        private HookProc hookProc;
        private IntPtr hHook = IntPtr.Zero;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hInstance, int threadId);

        [DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(IntPtr hHook, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetModuleHandle(string name);

        public void Start()
        {
            //保存委托，防止被回收
            hookProc = KeyboardHookProc;
            hHook = SetWindowsHookEx(WH_KEYBOARD_LL, hookProc, GetModuleHandle(Process.GetCurrentProcess().MainModule.ModuleName), 0);
            if (hHook == IntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        private IntPtr KeyboardHookProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0)
            {
                //KBDLLHOOKSTRUCT 第一个字段为虚拟键码
                var e = new KeyEventArgs((Keys)Marshal.ReadInt32(lParam));
                int msg = wParam.ToInt32();
                if (msg == WM_KEYDOWN || msg == WM_SYSKEYDOWN)
                {
                    KeyDownEvent?.Invoke(this, e);
                }
                else if (msg == WM_KEYUP || msg == WM_SYSKEYUP)
                {
                    KeyUpEvent?.Invoke(this, e);
                }
            }
            return CallNextHookEx(hHook, nCode, wParam, lParam);
        }
    }
}
