/*
 * A window message hook that handles nothing: it returns zero and leaves handled false, so each
 * message goes on to normal processing.
 */
using System;

namespace Solredex.CC.AppStaticHelper
{
    /// <summary>
    /// 窗体消息钩子
    /// </summary>
    public static class Win32
    {
        /// <summary>
        /// 所有消息都交给窗体自己处理
        /// </summary>
        public static IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            return IntPtr.Zero;
        }
    }
}
