/*
 * Wraps two Desktop Window Manager functions from dwmapi.dll. One is a composition check that
 * turns any failure into false. The other is a blur-behind call that takes a DWM_BLURBEHIND struct
 * whose flags say which of its fields apply.
 */
using System;
using System.Runtime.InteropServices;

namespace WpfAnalogClock
{
    /// <summary>
    /// Desktop Window Manager calls used by the Translucent display mode.
    /// </summary>
    static class CNativeMethods
    {
        /// <summary>
        /// Values combine as bits, and each set bit tells DWM to read the matching struct field.
        /// </summary>
        [Flags]
        public enum DWM_BB
        {
            DWM_BB_ENABLE                = 1,
            DWM_BB_BLURREGION            = 2,
            DWM_BB_TRANSITIONONMAXIMIZED = 4
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct DWM_BLURBEHIND
        {
            public DWM_BB dwFlags;
            /// <summary>
            /// By default, bool fields marshal as four-byte Win32 BOOLs, which keeps the sequential
            /// layout aligned with the native struct.
            /// </summary>
            public bool   bEnable;
            public IntPtr hRgnBlur;
            public bool   bTransitionOnMaximized;
        }

        [DllImport("dwmapi.dll", EntryPoint = "DwmIsCompositionEnabled")]
        private static extern int DwmIsCompositionEnabledNative(out bool bEnabled);

        [DllImport("dwmapi.dll")]
        public static extern int DwmEnableBlurBehindWindow(IntPtr hWnd, ref DWM_BLURBEHIND pBlurBehind);

        /// <summary>
        /// A failed call counts as composition disabled.
        /// </summary>
        public static bool DwmIsCompositionEnabled()
        {
            bool bEnabled;
            // A return of zero is S_OK, and bEnabled is only read when the call reported success.
            return (DwmIsCompositionEnabledNative(out bEnabled) == 0) && bEnabled;
        }
    }
}
