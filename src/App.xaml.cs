/*
 * Starts the clock application. It checks the registry for a recent enough .NET Framework, parses
 * the command-line switches, and refuses to start a second copy unless asked to. It then
 * initializes and shows the main window. Switch parsing fills local flags that are handed to
 * CMainWindow before Initialize and Show are called. The instance check compares processes that
 * share this process's name, skipping the current process and the one whose id was passed as a
 * bare number.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Windows;
using Microsoft.Win32;

namespace WpfAnalogClock
{
    public partial class App : Application
    {
        /// <summary>
        /// Created at the very start of AppStartup, so its title can label the error and usage
        /// message boxes even when startup is aborted.
        /// </summary>
        private CMainWindow m_wndMainWindow = null;
        /// <summary>
        /// Process id given as a bare numeric argument. It stays 0 when none is given or it does
        /// not parse, and a process with this id is not counted as a competing instance.
        /// </summary>
        private int m_iParentId;

        /// <summary>
        /// Brings the top-level window with exactly this title to the front. FindWindow gets a null
        /// class name, so only the title is matched, and nothing happens when no window is found.
        /// </summary>
        private void Activate(string title)
        {
            IntPtr ipHWnd = Win32.FindWindow(null, title);

            if (ipHWnd.ToInt32() > 0)
                Win32.SetForegroundWindow(ipHWnd);
        }

        private void AppStartup(object obj, StartupEventArgs e)
        {
            m_wndMainWindow = new CMainWindow();
            bool bAeroGlass = false, bLoadTheme = false, bMultiInstances = false;
            string strThemeName = "";

            if (!DotNet45Found())
            {
                Application.Current.Shutdown();
                MessageBox.Show(@"WpfAnalogClock requires .NET Framework 4.5 or later.",
                m_wndMainWindow.GetAppTitle(), MessageBoxButton.OK,
                MessageBoxImage.Hand);
                return;
            }

            if (e.Args.Length > 0)
            {
                // Only the first argument is checked for /?, without regard to case, and the usage
                // box then ends the application.
                if (e.Args[0].ToLower().CompareTo(@"/?") == 0)
                {
                    MessageBox.Show(@"Usage: " +
                 "WpfAnalogClock {/t} {/c}\n" +
                 "       /m to enable multiple instances of\n" +
                 "          the clock application\n" +
                 "       /l<theme name> to load saved theme\n" +
                 "          (theme name without the angle\n" +
                 "          brackets; must be enclosed in\n" +
                 "          quotes if contains embedded spaces,\n" +
                 "          the leading quote after '/l')\n",
                 m_wndMainWindow.GetAppTitle(), MessageBoxButton.OK,
                 MessageBoxImage.Asterisk);
                    Application.Current.Shutdown();
                    return;
                }
                else
                {
                    foreach (string strData in e.Args)
                    {
                        // An empty argument passes IsNumeric, and a long digit run such as
                        // 99999999999 overflows Int32. Both make Convert throw, which is swallowed
                        // and leaves m_iParentId unchanged.
                        if (IsNumeric(strData))
                        {
                            try
                            {
                                m_iParentId = Convert.ToInt32(strData);
                            }
                            catch (Exception)
                            { // Don't do anything; just ignore it
                            }
                        }
                        else if (strData.ToLower().CompareTo(@"/g") == 0)
                        {
                            bAeroGlass = true;
                        }
                        else if (strData.ToLower().CompareTo(@"/m") == 0)
                        {
                            bMultiInstances = true;
                        }
                        else if (strData.Length > 1 &&
                                 strData.ToLower().Substring(0, 2).CompareTo(@"/l") == 0)
                        {
                            bLoadTheme = true;
                            if (strData.Length > 2)
                            {
                                strThemeName = strData.Substring(2);
                            }
                        }
                    }
                }
            }

            if (bAeroGlass)
            {
                m_wndMainWindow.SetEnableAeroGlass();
            }

            if (bLoadTheme)
            {
                m_wndMainWindow.SetThemeName(strThemeName);
            }

            {
                Process currentProcess = Process.GetCurrentProcess();
                String strAppName = currentProcess.ProcessName;
                bool bOkToRun = true;

                Process[] processes = Process.GetProcessesByName(strAppName);
                // Each other process with the same name, other than the given parent id, marks
                // this run as a duplicate and activates the existing clock window by its title.
                if (processes.Length > 1)
                {
                    foreach (Process target in processes)
                    {
                        if (m_iParentId != target.Id &&
                            currentProcess.Id != target.Id)
                        {
                            bOkToRun = false; // therefore, another instance is running;
                            Activate(@"Wpf Analog Clock");
                        }
                    }
                }
                foreach (Process target in processes)
                {
                    target.Dispose();
                }
                currentProcess.Dispose();
                if (!bOkToRun)
                {
                    if (!bMultiInstances) // abort if another instance is running
                    { // unless we request multiple instances
                        Application.Current.Shutdown();
                        return;
                    }
                }
                m_wndMainWindow.Initialize();
                try
                {
                    m_wndMainWindow.Show();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Returns true only when every character is an ASCII digit 0-9. An empty string yields
        /// true because the loop never runs.
        /// </summary>
        private bool IsNumeric(string strTest)
        {
            foreach (char cTest in strTest)
            {
                if (!IsNumeric(cTest))
                    return false; // at least one is false
            }

            return true;
        }
        private bool IsNumeric(char cTest)
        {
            if (cTest >= '0' && cTest <= '9')
                return true;

            return false;
        }

        private void OnExit(object sender, ExitEventArgs e)
        {
        }

        /// <summary>
        /// Reads the Release value from the 32-bit registry view under the .NET 4 Full setup key. A
        /// missing key, an unconvertible value or a Release below 378389 returns false.
        /// </summary>
        private bool DotNet45Found()
        {
            int iKeyValue = 0;
            RegistryKey keybase = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32);
            RegistryKey keysub = keybase.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\");
            keybase.Close();
            if (keysub == null)
            {
                return false;
            }
            try
            {
                // A missing Release value gives null, which Convert.ToInt32 turns into 0, so it
                // fails every threshold below.
                iKeyValue = Convert.ToInt32(keysub.GetValue("Release"));
            } catch (Exception)
            {
                return false;
            }
            finally
            {
                keysub.Close();
            }
            // The checks pass for any value at or above the smallest threshold. For example,
            // 378400 fails the first three checks and succeeds at 378389.
            if (iKeyValue >= 393273)
            {
                return true;
            }
            if (iKeyValue >= 379893)
            {
                return true;
            }
            if (iKeyValue >= 378675)
            {
                return true;
            }
            if (iKeyValue >= 378389)
            {
                return true;
            }
            return false;
        }

        private void AppDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show(@"An unhandled exception just occurred: " + e.Exception.Message, @"Wpf Clock App", MessageBoxButton.OK, MessageBoxImage.Warning);
            // Marking the exception handled keeps the application running after the message box is
            // closed.
            e.Handled = true;
        }
    }
}
