/*
 * Exposes FindWindow and SetForegroundWindow from User32 through thin public wrappers that pass
 * arguments and results through unchanged. App uses them to find an already running clock window
 * by its title and bring it to the front.
 */
using System;
using System.Runtime.InteropServices;

namespace WpfAnalogClock
{
    public static class Win32
    {
        [DllImport("User32.dll", EntryPoint = "FindWindow")]
        private static extern IntPtr FindWindowNative(
          string strClassName,
          string strWindowName);

        [DllImport("User32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern IntPtr SetForegroundWindowNative(IntPtr ipHWnd);

        public static IntPtr FindWindow(string strClassName, string strWindowName)
        {
            return FindWindowNative(strClassName, strWindowName);
        }

        public static IntPtr SetForegroundWindow(IntPtr ipHWnd)
        {
            return SetForegroundWindowNative(ipHWnd);
        }
    }
}
