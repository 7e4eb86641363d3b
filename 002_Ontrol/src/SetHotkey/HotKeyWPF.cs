/*
 * Registers a system-wide hot key for a WPF window with user32's RegisterHotKey and raises
 * OnHotKey when WM_HOTKEY for it reaches the window's message hook.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace SetHotkey
{
    public class HotKeyWPF
    {
        [DllImport("user32.dll", SetLastError = true)]
        static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        const int WM_HOTKEY = 0x0312;

        /// <summary>
        /// Modifier flags as RegisterHotKey takes them.
        /// </summary>
        public enum KeyFlags
        {
            Alt = 0x0001
        }

        public delegate void HotKeyHandler();

        public event HotKeyHandler OnHotKey;

        static int lastKeyId = 0;

        readonly int keyId;

        public HotKeyWPF(Window window, KeyFlags keyFlags, System.Windows.Forms.Keys key)
        {
            IntPtr handle = new WindowInteropHelper(window).Handle;
            keyId = ++lastKeyId;
            RegisterHotKey(handle, keyId, (uint)keyFlags, (uint)key);
            HwndSource.FromHwnd(handle).AddHook(WndProc);
        }

        IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_HOTKEY && wParam.ToInt32() == keyId)
            {
                OnHotKey?.Invoke();
                handled = true;
            }
            return IntPtr.Zero;
        }
    }
}
