/*
 * Finds the executable path of the process that owns the foreground window, and uses it to tell
 * whether a screen saver is in front.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace WpfAnalogClock
{
    static class CGetActiveProcess
    {
        [DllImport("user32.dll")]
        public static extern IntPtr GetWindowThreadProcessId(
        IntPtr hWnd,
  out uint uiProcessId);

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        public static string GetActiveProcessFileName()
        {
            IntPtr hwnd = GetForegroundWindow();
            uint pid;
            GetWindowThreadProcessId(hwnd, out pid);
            Process p = Process.GetProcessById((int)pid);
            return p.MainModule.FileName;
        }

        public static bool IsScreenSaverRunning()
        {
            bool bRetVal = false;
            try
            {
                // Any failure, such as a process whose main module cannot be read, counts as no
                // screen saver. The text .scr must appear after the first character of the
                // lowercased path.
                bRetVal = GetActiveProcessFileName().ToLower().IndexOf(@".scr") > 0;
            } catch (Exception)
            {
                bRetVal = false;
            }
            return bRetVal;
        }
    }
}
