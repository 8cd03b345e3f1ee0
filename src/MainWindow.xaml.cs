/*
 * Drives a square, borderless analog clock window: it builds the color menus, reads the user's
 * settings from the current-user registry (the base key, or a theme subkey under it), applies them
 * to the border, background, hands, marks and face, and writes them back on close, on suspend or
 * on request. Initialize must be called once after construction, and SetEnableAeroGlass and
 * SetThemeName only take effect when called before it, because Initialize reads the fields they
 * set. Monitor work areas are captured once into m_lstMonDim, and the sizing and placement methods
 * ask IdentifyMonitor for an index into that list and keep the window inside, or docked to, that
 * area. Keyboard, mouse and menu events change the shared fields and menu check states, then call
 * SyncMenuItems and UpdateChangedState so the menus stay consistent. A one-second timer reasserts
 * always-on-top and, when a restart option is set, starts a fresh copy of the executable and
 * closes this one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Win32;
using Point = System.Windows.Point;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Windows.Size;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;


namespace WpfAnalogClock
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    
    
    public partial class CMainWindow : Window
    {

        #region Constants
        // Window constants
        private const double DEFAULT_CORNER_RADIUS           = 8.0;
        /// <summary>
        /// Side length, in WPF units, used when no valid size is stored. It is also the size
        /// written to the registry while the window is maximized, so a reload starts at this size
        /// before SetMaximized enlarges it again.
        /// </summary>
        private const double INITIAL_WINDOW_SIZE              = 250.0;

        /// <summary>
        /// Upper bound for the border thickness: IncreaseBorderThickness stops adding at this
        /// value, and SyncMenuItems disables the Thicker item once it is reached.
        /// </summary>
        private const double MAX_BORDER_THICKNESS              = 10;
        /// <summary>
        /// Border thickness used when the stored value is missing or cannot be parsed as a number.
        /// </summary>
        private const double DEFAULT_BORDER_THICKNESS           = 1.0;
        /// <summary>
        /// ResizeWindow refuses to shrink once the width or height is at or below this value. The
        /// test comes before the step, so a 26-wide window shrunk by the small-size step of 2 ends
        /// at 24.
        /// </summary>
        private const double MINIMUM_WINDOW_SIZE               = 25.0;


        // Registry path entry constants
        private const string CAPTION_STRING                   = "Wpf Analong Clock App";
        /// <summary>
        /// Key-name pieces used by OnCloseClearRegistryApp: the clock's key is deleted from under
        /// its parent, and the parent is deleted from under the software root only when nothing
        /// else is left in it.
        /// </summary>
        private const string SYVATOR_SOFTWARE_STRING       = "SyvaTor Software";
        private const string WPF_CLOCK_STRING                 = "WpfAnalogClock";
        private const string SOFTWARE_PATH_STRING             = "Software";
        private const string SYVATOR_PATH_STRING           = "Software\\SyvaTor Software";
        /// <summary>
        /// Key that holds the default settings; SaveStateSettings and LoadStateSettings use it
        /// whenever the theme name is empty.
        /// </summary>
        private const string WPF_CLOCK_PATH_STRING            = "Software\\SyvaTor Software\\WpfAnalogClock";
        /// <summary>
        /// Each saved theme is a subkey of this key named after the theme and holding the same
        /// value names as the base key; EnumerateThemes lists these subkey names to build the theme
        /// menus.
        /// </summary>
        private const string WPF_CLOCK_THEMES_PATH_STRING     = "Software\\SyvaTor Software\\WpfAnalogClock\\Themes";
        /// <summary>
        /// Per-user Run key whose values the shell starts at logon; OnClickStartup writes or
        /// deletes the value named below, and Initialize checks for it to set the startup menu
        /// check.
        /// </summary>
        private const string WINDOWS_START_KEY_STRING         = "Software\\Microsoft\\Windows\\CurrentVersion\\Run";
        private const string WINDOWS_START_VALUE_STRING       = "SyvaTorAnalogClockApp";


        // Registry value entry constants
        private const string WINDOW_POS_TOP_STRING            = "WindowPosTop";
        private const string WINDOW_POS_LEFT_STRING           = "WindowPosLeft";
       	private const string BORDER_THICKNESS_STRING          = "BorderThickness";
        private const string CORNER_RADIUS_STRING             = "CornerRadius";
        private const string ALWAYS_ON_TOP_STRING             = "AlwaysOnTop";
        private const string DRAGGABLE_STRING                 = "Draggable";
        private const string MAXIMIZABLE_STRING               = "Maximizable";
        private const string MAXIMIZED_STRING                 = "Maximized";
        private const string ROUND_BORDER_STRING              = "RoundBorder";
        private const string WINDOW_SIDE_SIZE_STRING          = "WindowSideSize";
        private const string SHOW_MOUSE_OVER_STRING           = "ShowMouseOver";
        private const string SHOW_TASKBAR_ICON_STRING         = "ShowTaskbarIcon";

        /// <summary>
        /// Holds the EOpacity value as an integer, so the enum's numeric order is part of the
        /// stored format.
        /// </summary>
        private const string DISPLAY_MODE_STRING              = "DisplayMode";

        /// <summary>
        /// Boolean settings are written through SetValue as the text of the bool and read back as
        /// true unless the text is empty, "0" or "false" in any case.
        /// </summary>
        private const string SORT_COLORS_STRING               = "SortColors";
        private const string SHOW_SECONDS_STRING              = "ShowSeconds";
        /// <summary>
        /// Colors are stored by name, usually as the menu shows them with spaces, and pass through
        /// CleanString before being converted back into brushes.
        /// </summary>
        private const string BORDER_COLOR_STRING              = "BorderColor";
        private const string BACKGROUND_COLOR_STRING          = "BackgroundColor";
        private const string CLOCK_FACE_COLOR_STRING          = "ClockFaceColor";
        private const string CLOCK_OUTLINE_COLOR_STRING       = "ClockOutlineColor";
        private const string CLOCK_HAND_OUTLINE_COLOR_STRING  = "ClockHandOutlineColor";
        private const string HOUR_HAND_COLOR_STRING           = "HourHandColor";
        private const string MINUTE_HAND_COLOR_STRING         = "MinuteHandColor";
        private const string SECOND_HAND_COLOR_STRING         = "SecondHandColor";
        private const string HOUR_MARK_COLOR_STRING           = "HourMarkColor";
        private const string MINUTE_MARK_COLOR_STRING         = "MinuteMarkColor";
        private const string STEPPED_SECOND_HAND_STRING       = "SteppedSecondHand";
        private const string SHOW_MINUTE_MARKS_STRING         = "ShowMinuteMarks";
        private const string SHOW_HOUR_MARKS_STRING           = "ShowHourMarks";
        private const string SHOW_CLOCK_BORDER_STRING         = "ShowClockBorder";
        private const string SHOW_TOOLTIP_STRING              = "ShowTooltip";


        /// <summary>
        /// Restart-on-wake flag and the hour interval that OnTimerTick and LaunchNewProcess act on.
        /// </summary>
        private const string RESTART_VALUE_STRING             = "RestartOnWakeUp";
        private const string RESTART_INTERVAL_VALUE_STRING    = "RestartInterval";


        /// <summary>
        /// Both hold enum values as integers, from 1 for 0% up to 5 for 100%, with 0 meaning no
        /// item was checked when saving.
        /// </summary>
        private const string CLOCK_FACE_OPACITY_STRING        = "ClockFaceOpacity";
        private const string CLOCK_OUTLINE_OPACITY_STRING     = "ClockOutlineOpacity";

        /// <summary>
        /// Question shown by OnCloseClearRegistryApp with Yes, No and Cancel buttons.
        /// </summary>
        private const string CONFIRM_REGISTRY_PURGE_STRING    = "Do you wish to remove all settings stored in the registry?";
        private const string WPF_ANALOG_CLOCK_STRING          = "Wpf Analog Clock";
        #endregion Constants


        /// <summary>
        /// Most recently opened About box, closed by OnWindowClosing and LaunchNewProcess; OnAbout
        /// replaces the reference on every call, so only the newest box is tracked.
        /// </summary>
        CAboutBox                            m_wndAboutBox                    = null;

        /// <summary>
        /// Border thickness in WPF units, kept between 0 and MAX_BORDER_THICKNESS by the step
        /// methods; SetThickness copies it to all four sides of x_brdrMain.
        /// </summary>
        double                               m_dBorderThickness               = 0;
        /// <summary>
        /// Side length to return to after SetMaximized; it holds the window's width from before the
        /// last maximize, and SetNormal reads it.
        /// </summary>
        double                               m_dSaveDimension                 = INITIAL_WINDOW_SIZE;
        /// <summary>
        /// Current corner radius applied to x_brdrMain; half the width turns the square window into
        /// a circle.
        /// </summary>
        double                               m_dCornerRadius                  = 0;
        /// <summary>
        /// Background opacity last chosen by SetAppearance, restored by OnMouseLeavePanel after the
        /// hover highlight.
        /// </summary>
        double                               m_dSavedOpacity                  = 1.0;
        /// <summary>
        /// Width at the end of Initialize, restored together with m_dInitialWindowTop and
        /// m_dInitialWindowLeft by the Home key.
        /// </summary>
        double                               m_dInitialWindowSideLength       = INITIAL_WINDOW_SIZE;

        /// <summary>
        /// Hours between scheduled restarts: 3, 4, 6 or 12, or 0 for none, as mapped by
        /// SetRestartIntervalMenuExclusive.
        /// </summary>
        int                                  m_iRestartInterval               = 0;

        /// <summary>
        /// Work area of each screen, filled once by GetDesktopMonitorDimensions in
        /// Screen.AllScreens order. Indexes returned by IdentifyMonitor refer to this list, so it
        /// must be filled before any sizing or placement code runs.
        /// </summary>
        List<CMonitorDimensions>             m_lstMonDim                      = new List<CMonitorDimensions>();

        /// <summary>
        /// Set by SetEnableAeroGlass; Initialize combines it into m_bOkForGlass.
        /// </summary>
        bool                                 m_bEnableAeroGlass               = false;
        /// <summary>
        /// True only when the constructor's OS check passed and glass was enabled before
        /// Initialize; it gates the Translucent mode and ApplyAeroGlass.
        /// </summary>
        bool                                 m_bOkForGlass                    = false;
        /// <summary>
        /// Set when a left-button drag starts; OnLocationChanged copies it into m_bInDragging, so
        /// OnWindowMouseUp only repositions after the window really moved while the button was
        /// down.
        /// </summary>
        bool                                 m_bMouseButtonDown               = false;
        bool                                 m_bInDragging                    = false;

        /// <summary>
        /// Set by OnWindowSizeChanged and cleared by OnLayoutUpdated, so the repositioning in
        /// OnLayoutUpdated runs once per size change rather than on every layout pass.
        /// </summary>
        bool                                 m_bSizeChanged                   = false;

        /// <summary>
        /// Which work-area edges the window touched when its size last changed; OnLayoutUpdated
        /// keeps the window against those edges and then clears all four.
        /// </summary>
        bool                                 m_bAtTop                         = false;
        bool                                 m_bAtBottom                      = false;
        bool                                 m_bAtLeft                        = false;
        bool                                 m_bAtRight                       = false;


        /// <summary>
        /// True while the tray balloon is showing, so mouse moves over the tray icon do not reopen
        /// it and OnTimerTick does not toggle Topmost while it is up.
        /// </summary>
        bool                                 m_bTrayBalloonActive             = false;

        /// <summary>
        /// Alternates the rounding of the horizontal re-centering in OnLayoutUpdated between
        /// Math.Ceiling and the exact half.
        /// </summary>
        bool                                 m_bMathCeilingUsedLast           = false;


        /// <summary>
        /// True while the window is enlarged by SetMaximized; WindowState itself stays Normal,
        /// because OnSizeChanged turns a system maximize into a call to SetMaximized.
        /// </summary>
        bool                                 m_bWindowMaximized               = false;

        /// <summary>
        /// One-second timer whose Tick is attached in ManageSubscriptions and which is started at
        /// the end of Initialize.
        /// </summary>
        DispatcherTimer                      SystemTimer                      = new DispatcherTimer();

        /// <summary>
        /// Tray icon made visible only while the window is hidden by ShowSystrayIcon; disposed in
        /// OnWindowClosing.
        /// </summary>
        System.Windows.Forms.NotifyIcon      m_niSysTray                      = new System.Windows.Forms.NotifyIcon();

        /// <summary>
        /// Filled by LoadVersionData from the assembly attributes; an attribute that is not found
        /// leaves its field empty.
        /// </summary>
        string                               m_strAssemblyTitle               = "";
        string                               m_strAssemblyVersion             = "";
        string                               m_strCompanyName                 = "";

        /// <summary>
        /// Chosen color per clock part, held as the menu header text with spaces or as read from
        /// the registry; CleanString removes the spaces before conversion into a brush, and
        /// InsertSpaces matches the name back to menu headers.
        /// </summary>
        string                               m_strBorderColor                 = "";
        string                               m_strBackgroundColor             = "";
        string                               m_strClockFaceColor              = "";
        string                               m_strClockOutlineColor           = "";
        string                               m_strClockHandOutlineColor       = "";
        string                               m_strHourHandColor               = "";
        string                               m_strMinuteHandColor             = "";
        string                               m_strSecondHandColor             = "";
        string                               m_strHourMarkColor               = "";
        string                               m_strMinuteMarkColor             = "";

        /// <summary>
        /// Name of the loaded theme; empty means settings come from and go to the base key.
        /// </summary>
        string                               m_strActiveTheme                 = "";

        /// <summary>
        /// Version and build date text; OnToolTipOpening appends the uptime to it each time the
        /// tooltip opens.
        /// </summary>
        string                               m_strToolTip                     = "";


        /// <summary>
        /// Last-write time of the executable file, shown as the build date in the tooltip and the
        /// About box.
        /// </summary>
        DateTime                             m_dtBuildDate                    = new System.IO.FileInfo(Assembly.GetExecutingAssembly().Location).LastWriteTime;
        /// <summary>
        /// Start of this process, used for the uptime in the tooltip and to skip the start hour in
        /// OnTimerTick's interval restart.
        /// </summary>
        DateTime                             m_dtStartTime                    = DateTime.Now;

        /// <summary>
        /// Radius to go back to when round border is turned off; SetRoundBorder stores here the
        /// radius that was in force before it switched to half the width.
        /// </summary>
        double                               m_dSaveRadius                    = DEFAULT_CORNER_RADIUS;

        /// <summary>
        /// Geometry recorded by OnWindowSizeChanged; OnLayoutUpdated compares m_dWidth with the
        /// width after layout to re-center the window. The value -1 means no size change has been
        /// seen yet, which skips that step.
        /// </summary>
        double                               m_dRight                         = -1;
        double                               m_dBottom                        = -1;
        double                               m_dWidth                         = -1;

        /// <summary>
        /// Position at the end of Initialize, restored by the Home key; -1 until Initialize sets
        /// it.
        /// </summary>
        double                               m_dInitialWindowTop              = -1;
        double                               m_dInitialWindowLeft             = -1;


        /// <summary>
        /// Second and day of the last handled tick; seeded in Initialize so the first tick does not
        /// look like a day change.
        /// </summary>
        int                                  m_iLastSecond                    = -1;
        int                                  m_iLastDay                       = -1;


        /// <summary>
        /// Cleared only after the registry is purged, so no later SaveStateSettings call writes the
        /// keys back.
        /// </summary>
        bool                                 m_bSaveSettingsOnExit            = true;
        /// <summary>
        /// Read by OnWindowClosing to decide whether to save; OnCloseNoSave clears it and the other
        /// close paths set it.
        /// </summary>
        bool                                 m_bSaveSettings                  = true;
        /// <summary>
        /// Set by OnMouseEnterPanel when it raised the opacity, so OnMouseLeavePanel restores only
        /// what the enter handler changed.
        /// </summary>
        bool                                 m_bRestoreBackgroundOpacity      = true;


        /// <summary>
        /// Fully opaque copy of the background color. SetAppearance assigns it to x_brdrMain and
        /// sets the mode's opacity on this same brush object, so its Opacity carries the current
        /// display mode until a new background color replaces the brush.
        /// </summary>
        SolidColorBrush                      m_scbOpaque                      = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));


        /// <summary>
        /// CornerRadius and Thickness are structs, so changing these fields has no visible effect
        /// until they are assigned to x_brdrMain again, as SetCornerRadius and SetThickness do.
        /// </summary>
        CornerRadius                         m_crMainWindow                   = new CornerRadius(0);
        Thickness                            m_thkMainWindow                  = new Thickness(0);


        public CMainWindow()
        {
            // Glass is allowed only on Windows versions 6.0 and 6.1, that is Vista and Windows 7;
            // Initialize further requires SetEnableAeroGlass. Components are not loaded here;
            // Initialize does that.
            Version osv = Environment.OSVersion.Version;
            m_bOkForGlass = ((osv.Major == 6) && (osv.Minor >= 0) && (osv.Minor <= 1));
        }



        /*
         * Function        :  Initialize
         *
         * Description     :  Initializes the program.
         */
        public void Initialize()
        {

            ConsoleLog("Initialize ()");

            // Components are created here rather than in the constructor, so no named element can
            // be touched before Initialize runs.
            InitializeComponent();


            // From here on, glass needs both the OS check from the constructor and a prior call to
            // SetEnableAeroGlass.
            m_bOkForGlass &= m_bEnableAeroGlass;

            // A negative BeginTime starts the storyboard as if it had begun at midnight, plus 300
            // ms further back; at 10:30:00 the storyboard starts already 10 h 30 min 0.3 s into
            // its timeline.
            var tsDelay = new TimeSpan(0, 0, 0, 0, 300);
            x_Storyboard.BeginTime = -DateTime.Now.TimeOfDay - tsDelay;


            // Version data must be loaded before the tray icon is set up, because the balloon
            // title includes the version.
            LoadVersionData();

            SetUpSysTrayIcon();

            // The color menus must exist before LoadStateSettings, because each Load*Color call
            // checks the matching menu item by its header.
            LoadColorMenus();


            // Themes are listed before loading, so SetThemeExclusive can check the active theme's
            // menu items.
            EnumerateThemes();

            // Monitor work areas must be known before loading settings, since loading can reach
            // SetMaximized and other code that indexes m_lstMonDim.
            GetDesktopMonitorDimensions();

            // Reads the base key, or the theme's key when SetThemeName was called; sizes, colors
            // and menu checks are set here while no event handlers are attached yet.
            LoadStateSettings(m_strActiveTheme);

            SetThemeExclusive();


            // Handlers are attached only after loading, so the position and size changes made by
            // loading do not run the move and resize handlers.
            ManageSubscriptions(true);


            // Reapplies background opacity, glass, maximize and round border from the loaded
            // checks.
            SetAppearance();


            SyncMenuItems();


            // The startup check mirrors whether the Run value exists, not a stored setting.
            x_menuSystemStart.IsChecked = DoesCurrentUserValueExist(WINDOWS_START_KEY_STRING, WINDOWS_START_VALUE_STRING);

            UpdateChangedState(false);


            // Runs after UpdateChangedState, which always enables Add Theme, so at startup the
            // item ends up enabled only when no theme is active.
            x_menuAddTheme.IsEnabled = m_strActiveTheme.Length == 0;

            // Snapshot of the loaded size and position for the Home key.
            m_dInitialWindowSideLength = Width;
            m_dInitialWindowTop = Top;
            m_dInitialWindowLeft = Left;
            m_strToolTip = "Version " + m_strAssemblyVersion + "    " + m_dtBuildDate;


            // Seeding both values with the current time means the first tick acts only once the
            // second changes, and a day change is counted from now.
            DateTime dtNow = DateTime.Now;
            m_iLastSecond = dtNow.Second;
            m_iLastDay = dtNow.Day;

            // The timer fires every second. OnTimerTick still compares seconds, because ticks can
            // drift or bunch up.
            SystemTimer.Interval = new TimeSpan(0, 0, 0, 1);

            // Ticks begin only after everything above is in place.
            SystemTimer.Start();
        }



        /*
         * Function            : SetUpSysTrayIcon
         */
        void SetUpSysTrayIcon()
        {
            // Loads the application icon from the assembly's resources through a pack URI and
            // turns it into a Windows Forms icon for the tray.
            var imagesource = new Uri("pack://application:,,,/WpfClock.ico", UriKind.RelativeOrAbsolute);
            BitmapFrame icon = BitmapFrame.Create(imagesource);



            m_niSysTray.Icon = ConvertFromBitmapFrame(icon);
            // Hidden until ShowSystrayIcon; the window and the tray icon are meant to be visible
            // one at a time.
            m_niSysTray.Visible = false;

            m_niSysTray.BalloonTipTitle = "Wpf Analog Clock v" + m_strAssemblyVersion;

            // Clicking the tray icon brings the window back and removes the tray icon.
            m_niSysTray.Click += delegate
            {
                Show();
                Visibility = Visibility.Visible;
                m_niSysTray.Visible = false;
                m_bTrayBalloonActive = false;
            };

            // The balloon is shown once per hover; m_bTrayBalloonActive stays true until the
            // balloon closes, the icon is clicked, or the window is hidden or activated again.
            m_niSysTray.MouseMove += delegate
            {
                if (!m_bTrayBalloonActive)
                {
                    m_bTrayBalloonActive = true;
                    m_niSysTray.ShowBalloonTip(0);
                }
            };


            m_niSysTray.BalloonTipClosed += delegate
            {
                m_bTrayBalloonActive = false;
            };
        }



        /*
         * Function            : LoadColorMenus
         */
        void LoadColorMenus()
        {
            // Every public static property of Brushes is a named solid brush, so reflection yields
            // the full list of named colors without a hand-written table.
            Type brushesType = typeof(System.Windows.Media.Brushes);

            PropertyInfo[] colorProperties = brushesType.GetProperties(BindingFlags.Public | BindingFlags.Static);

            // Text colors that replace the per-channel rule in LoadColorMenu for the listed brush
            // names.
            SortedList<string, SolidColorBrush> slstrclFontColors = LoadFontColors();



            // Keyed by a combined hue, saturation and brightness number; the descending comparer
            // makes iteration run from the highest hue down.
            SortedList<int, SColorMenuEntry> sortedEntries = new SortedList<int, SColorMenuEntry>(new DescendingComparer<int>());
            // First pass: each color gets an item in each of the ten name menus at once, in the
            // order reflection returns the properties.
            foreach (PropertyInfo property in colorProperties)
            {
                string colorName = property.Name;
                string showName = InsertSpaces(property.Name);
                SolidColorBrush brush = (SolidColorBrush)property.GetValue(null, null);

                x_menuBorderColorAlpha.Items.Add(LoadColorMenu(showName, colorName, slstrclFontColors, brush, EColorType.COLOR_BORDER));
                x_menuBackgroundColorAlpha.Items.Add(LoadColorMenu(showName, colorName, slstrclFontColors, brush, EColorType.COLOR_BACK));
                x_menuClockFaceColorAlpha.Items.Add(LoadColorMenu(showName, colorName, slstrclFontColors, brush, EColorType.COLOR_CLOCK_FACE));
                x_menuClockOutlineColorAlpha.Items.Add(LoadColorMenu(showName, colorName, slstrclFontColors, brush, EColorType.COLOR_CLOCK_OUTLINE));
                x_menuClockHandOutlineColorAlpha.Items.Add(LoadColorMenu(showName, colorName, slstrclFontColors, brush, EColorType.COLOR_CLOCK_HAND_OUTLINE));
                x_menuHourHandColorAlpha.Items.Add(LoadColorMenu(showName, colorName, slstrclFontColors, brush, EColorType.COLOR_HOUR_HAND));
                x_menuMinuteHandColorAlpha.Items.Add(LoadColorMenu(showName, colorName, slstrclFontColors, brush, EColorType.COLOR_MINUTE_HAND));
                x_menuSecondHandColorAlpha.Items.Add(LoadColorMenu(showName, colorName, slstrclFontColors, brush, EColorType.COLOR_SECOND_HAND));
                x_menuHourMarkColorAlpha.Items.Add(LoadColorMenu(showName, colorName, slstrclFontColors, brush, EColorType.COLOR_HOUR_MARK));
                x_menuMinuteMarkColorAlpha.Items.Add(LoadColorMenu(showName, colorName, slstrclFontColors, brush, EColorType.COLOR_MINUTE_MARK));


                // The GDI color is given alpha 255 so hue, saturation and brightness come from RGB
                // only; Transparent therefore gets the same values as White.
                SColorMenuEntry entry = new SColorMenuEntry();
                entry.strBrushName                = colorName;
                entry.strShowName                 = showName;
                entry.brush                       = brush;
                Color c = entry.brush.Color;
                entry.color                       = System.Drawing.Color.FromArgb(255, c.R, c.G, c.B);

                float fHue                          = entry.color.GetHue();
                float fSaturation                   = entry.color.GetSaturation();
                float fLuminosity                   = entry.color.GetBrightness();

                // Hue (0 to under 360) is scaled by 1,000,000, saturation by 100,000 and
                // brightness by 100. Pure red (hue 0, saturation 1, brightness 0.5) gives 0 +
                // 100000 + 50 = 100050; pure blue (hue 240) gives 240000000 + 100000 + 50 =
                // 240100050. The largest value, about 360,100,100, fits in an int.
                int iHSI = ((int)(fHue * 1000) * 1000) + ((int)(fSaturation * 1000) * 100) + (int)(fLuminosity * 100);
                // Equal colors such as Aqua and Cyan produce the same key; the later one moves to
                // the next free key, trying up to 99 higher values, and is left out of the hue
                // menus if all of those are taken.
                if (sortedEntries.ContainsKey(iHSI))
                {
                    int iCount = 0;
                    while (sortedEntries.ContainsKey(iHSI) && (++iCount < 100))
                    {
                        iHSI++;
                    }
                    if (iCount < 100)
                    {
                        sortedEntries.Add(iHSI, entry);
                    }
                }
                else
                {
                    sortedEntries.Add(iHSI, entry);
                }
            }

            // Second pass: the hue menus get their items in key order, so a color's position there
            // follows its hue first.
            foreach (KeyValuePair<int, SColorMenuEntry> pair in sortedEntries)
            {
                x_menuBorderColorHSI.Items.Add(LoadColorMenu(pair.Value.strShowName, pair.Value.strBrushName, slstrclFontColors, pair.Value.brush, EColorType.COLOR_BORDER));
                x_menuBackgroundColorHSI.Items.Add(LoadColorMenu(pair.Value.strShowName, pair.Value.strBrushName, slstrclFontColors, pair.Value.brush, EColorType.COLOR_BACK));
                x_menuClockFaceColorHSI.Items.Add(LoadColorMenu(pair.Value.strShowName, pair.Value.strBrushName, slstrclFontColors, pair.Value.brush, EColorType.COLOR_CLOCK_FACE));
                x_menuClockOutlineColorHSI.Items.Add(LoadColorMenu(pair.Value.strShowName, pair.Value.strBrushName, slstrclFontColors, pair.Value.brush, EColorType.COLOR_CLOCK_OUTLINE));
                x_menuClockHandOutlineColorHSI.Items.Add(LoadColorMenu(pair.Value.strShowName, pair.Value.strBrushName, slstrclFontColors, pair.Value.brush, EColorType.COLOR_CLOCK_HAND_OUTLINE));
                x_menuHourHandColorHSI.Items.Add(LoadColorMenu(pair.Value.strShowName, pair.Value.strBrushName, slstrclFontColors, pair.Value.brush, EColorType.COLOR_HOUR_HAND));
                x_menuMinuteHandColorHSI.Items.Add(LoadColorMenu(pair.Value.strShowName, pair.Value.strBrushName, slstrclFontColors, pair.Value.brush, EColorType.COLOR_MINUTE_HAND));
                x_menuSecondHandColorHSI.Items.Add(LoadColorMenu(pair.Value.strShowName, pair.Value.strBrushName, slstrclFontColors, pair.Value.brush, EColorType.COLOR_SECOND_HAND));
                x_menuHourMarkColorHSI.Items.Add(LoadColorMenu(pair.Value.strShowName, pair.Value.strBrushName, slstrclFontColors, pair.Value.brush, EColorType.COLOR_HOUR_MARK));
                x_menuMinuteMarkColorHSI.Items.Add(LoadColorMenu(pair.Value.strShowName, pair.Value.strBrushName, slstrclFontColors, pair.Value.brush, EColorType.COLOR_MINUTE_MARK));
            }
        }



        /*
         * Function            : LoadColorMenu
         */
        MenuItem LoadColorMenu(string strShowName, string strBrushName, SortedList<string, SolidColorBrush> slstrclFontColors, SolidColorBrush brush, EColorType eColorType)
        {
            // Builds one color item: Header is the spaced display name, Tag keeps the exact
            // Brushes property name that the click handlers convert back into a brush, and Name is
            // that property name reduced to letters and digits.
            Color c = brush.Color;

            MenuItem mi = new MenuItem();
            mi.Header       = strShowName;
            mi.Name         = "m_menu" + CleanString(strBrushName);
            mi.Tag          = strBrushName;
            // StaysOpenOnClick keeps the submenu open, so several colors can be tried in a row.
            mi.StaysOpenOnClick = true;
            // The item is painted in the color it offers.
            mi.Background   = brush;
            // Text color: the entry from LoadFontColors when there is one, otherwise each channel
            // is flipped to 0 or 255 around 127. Gold (255, 215, 0) gives (0, 0, 255), blue text.
            if (slstrclFontColors.ContainsKey(strBrushName))
            {
                mi.Foreground = slstrclFontColors[strBrushName];
            }
            else
            {
                mi.Foreground = new SolidColorBrush(Color.FromArgb(255, (byte)((c.R > 127) ? 0 : 255), (byte)((c.G > 127) ? 0 : 255), (byte)((c.B > 127) ? 0 : 255)));
            }
            // The handler is chosen by color type; COLOR_UNDEFINED and COLOR_FONT attach none, so
            // such items would do nothing when clicked.
            if (eColorType == EColorType.COLOR_BORDER)
            {
                mi.Click += OnClickSelectColorBorder;
            }
            else if (eColorType == EColorType.COLOR_BACK)
            {
                mi.Click += OnClickSelectColorBack;
            }
            else if (eColorType == EColorType.COLOR_CLOCK_FACE)
            {
                mi.Click += OnClickSelectColorClockFace;
            }
            else if (eColorType == EColorType.COLOR_CLOCK_OUTLINE)
            {
                mi.Click += OnClickSelectColorClockOutline;
            }
            else if (eColorType == EColorType.COLOR_CLOCK_HAND_OUTLINE)
            {
                mi.Click += OnClickSelectColorClockHandOutline;
            }
            else if (eColorType == EColorType.COLOR_HOUR_HAND)
            {
                mi.Click += OnClickSelectColorHourHand;
            }
            else if (eColorType == EColorType.COLOR_MINUTE_HAND)
            {
                mi.Click += OnClickSelectColorMinuteHand;
            }
            else if (eColorType == EColorType.COLOR_HOUR_MARK)
            {
                mi.Click += OnClickSelectColorHourMark;
            }
            else if (eColorType == EColorType.COLOR_MINUTE_MARK)
            {
                mi.Click += OnClickSelectColorMinuteMark;
            }
            else if (eColorType == EColorType.COLOR_SECOND_HAND)
            {
                mi.Click += OnClickSelectColorSecondHand;
            }

            return mi;
        }



        /*
         * Function            : ManageSubscriptions
         */
        void ManageSubscriptions(bool bSubscribe = true)
        {
            // The attach and detach lists must stay mirror images; SystemEvents.PowerModeChanged
            // is a static event that holds a reference to this window until the handler is
            // removed.
            if (bSubscribe)
            {
                MouseWheel          += OnMouseWheel;
                MouseDown           += OnWindowMouseDown;
                MouseUp             += OnWindowMouseUp;
                KeyDown             += OnKeyDown;
                LocationChanged     += OnLocationChanged;
                // Both SizeChanged handlers run, in the order attached: OnSizeChanged handles
                // maximize requests, OnWindowSizeChanged records the edges for OnLayoutUpdated.
                SizeChanged         += OnSizeChanged;
                SizeChanged         += OnWindowSizeChanged;
                LayoutUpdated       += OnLayoutUpdated;
                Activated           += OnWindowActivated;
                Deactivated         += OnWindowDeActivated;
                Closing             += OnWindowClosing;
                SystemTimer.Tick    += OnTimerTick;

                Microsoft.Win32.SystemEvents.PowerModeChanged += OnPowerChange;

                ToolTipOpening      += OnToolTipOpening;
            }
            else
            {
                MouseWheel          -= OnMouseWheel;
                MouseDown           -= OnWindowMouseDown;
                MouseUp             -= OnWindowMouseUp;
                KeyDown             -= OnKeyDown;
                LocationChanged     -= OnLocationChanged;
                SizeChanged         -= OnSizeChanged;
                SizeChanged         -= OnWindowSizeChanged;
                LayoutUpdated       -= OnLayoutUpdated;
                Activated           -= OnWindowActivated;
                Deactivated         -= OnWindowDeActivated;
                Closing             -= OnWindowClosing;
                SystemTimer.Tick    -= OnTimerTick;

                Microsoft.Win32.SystemEvents.PowerModeChanged -= OnPowerChange;

                ToolTipOpening      -= OnToolTipOpening;
            }
        }




        /*
         * Function            :  GetDesktopMonitorDimensions
         *
         * Description         :  Adds each monitor's dimensions to a list.
         */
        void GetDesktopMonitorDimensions()
        {
            // Uses each screen's working area, which leaves out taskbars and docked bars, so
            // docking and maximizing stay clear of them. The list is built once, at startup.
            CMonitorDimensions monDim;
            foreach (Screen s in Screen.AllScreens)
            {
                Rectangle r = s.WorkingArea;
                monDim = new CMonitorDimensions(r.Top, r.Left, r.Height, r.Width);
                m_lstMonDim.Add(monDim);
            }
        }



        /*
         * Function            : ShowSystrayIcon
         */
        void ShowSystrayIcon()
        {
            // Hides the window rather than minimizing it; OnWindowActivated later notices the
            // window is not visible and reverses this.
            Visibility = Visibility.Hidden;
            m_niSysTray.BalloonTipText = "Click to restore Wpf Analog Clock";
            m_niSysTray.Visible = true;
            m_bTrayBalloonActive = false;
        }



        /*
         * Function            : HideSystrayIcon
         */
        void HideSystrayIcon()
        {
            // Clears the balloon text and hides the icon; the window's visibility is left to the
            // caller.
            m_niSysTray.BalloonTipText = "";
            m_niSysTray.Visible = false;
            m_bTrayBalloonActive = false;
        }



        /*
         * Function            :  GetAppTitle
         *
         * Description         :  Returns a string equal to the name of the program.
         */
        public string GetAppTitle()
        {
            // Returns the caption constant, not the assembly title read by LoadVersionData.
            return CAPTION_STRING;
        }



        /*
         * Function            :  SetEnableAeroGlass
         *
         * Description         :  Sets a flag to indicate the use of Aero glass.
         */
        public void SetEnableAeroGlass()
        {
            // Has an effect only when called before Initialize, which folds this flag into
            // m_bOkForGlass.
            m_bEnableAeroGlass = true;
        }



        /*
         * Function            : SetThemeName
         */
        public void SetThemeName(string strThemeName)
        {
            // Meant to be called before Initialize, which loads settings from this theme's subkey;
            // the name is used as a registry subkey name as given.
            m_strActiveTheme = strThemeName;
        }



        /*
         * Function            : ConsoleLog
         *
         * Description         :  Placeholder for debugging output.
         */
        void ConsoleLog(string strLabel)
        {
        }



        /*
         * Function            : CleanString
         *
         * Description         :  Removes characters that prevent a string from being converted into an object.
         */
        string CleanString(string strInput)
        {
            // Keeps only ASCII letters and digits, so "Light Sea Green" becomes "LightSeaGreen";
            // spaces, punctuation and non-ASCII letters are dropped.
            var sb = new System.Text.StringBuilder();
            foreach (char ch in strInput)
            {
                if (IsAlNum(ch))
                {
                    sb.Append(ch);
                }
            }
            return sb.ToString();
        }



        /*
         * Function            : IsAlNum
         *
         * Description         :  Returns true if a character is alphanumeric.
         */
        bool IsAlNum(char ch)
        {
            // ASCII ranges only; char.IsLetterOrDigit would also accept accented and other Unicode
            // letters.
            return ((ch >= '0') && (ch <= '9')) || ((ch >= 'a') && (ch <= 'z')) || ((ch >= 'A') && (ch <= 'Z'));
        }



        /*
         * Function            : ExtractStringInQuotes
         */
        string ExtractStringInQuotes(string strIn)
        {
            // Returns the text between the first and the last double quote. For A("v1") the quotes
            // are at 2 and 5, so Substring(3, 2) gives v1. A quote at index 0, a single quote or
            // no quote gives an empty string, and with several quoted arguments the inner quotes
            // come back as well.
            int iStart = strIn.IndexOf('\"');
            int iEnd   = strIn.LastIndexOf('\"');
            if ((iStart > 0) && (iEnd > iStart))
            {
                return strIn.Substring(iStart + 1, iEnd - iStart - 1);
            }
            return "";
        }



        /*
         * Function            : InsertSpaces
         *
         * Description         :  Adds a space before each captial letter.
         */
        string InsertSpaces(string strIn, bool bAllowMultipleSpaces = false)
        {

            var sb = new System.Text.StringBuilder();


            // Puts a space before each ASCII capital except the first character: "LightSeaGreen"
            // becomes "Light Sea Green" and "ABC" becomes "A B C". After a space already in the
            // input, the next capital gets no extra space unless bAllowMultipleSpaces is set, so
            // an already spaced "Light Sea Green" comes back unchanged; stored header names and
            // raw brush names therefore both match the menu headers.
            bool bFoundSpace = false;

            foreach (char ch in strIn)
            {
                if (sb.Length > 0)
                {
                    if (ch == ' ')
                    {
                        bFoundSpace = true;
                    }
                    if ((ch >= 'A') && (ch <= 'Z'))
                    {
                        if (bAllowMultipleSpaces || !bFoundSpace)
                            sb.Append(" ");
                        bFoundSpace = false;
                    }
                }
                sb.Append(ch);
            }
            return sb.ToString();
        }



        /*
         * Function            : LoadVersionData
         */
        void LoadVersionData()
        {
            Assembly thisExe = Assembly.GetExecutingAssembly();
            // Matches attributes by their text form, which contains the attribute type name and
            // its quoted argument, and stops as soon as title, file version and company are all
            // found.
            foreach (CustomAttributeData data in thisExe.CustomAttributes)
            {
                string str = data.ToString();
                if (str.IndexOf("AssemblyTitle") >= 0)
                {
                    m_strAssemblyTitle = ExtractStringInQuotes(str);
                }
                else if (str.IndexOf("AssemblyFileVersion") >= 0)
                {
                    m_strAssemblyVersion = ExtractStringInQuotes(str);
                }
                else if (str.IndexOf("AssemblyCompany") >= 0)
                {
                    m_strCompanyName = ExtractStringInQuotes(str);
                }
                if ((m_strAssemblyTitle.Length > 0) && (m_strAssemblyVersion.Length > 0) && (m_strCompanyName.Length > 0))
                {
                    break;
                }
            }
        }


        /*
         * Function            : LoadFontColors
         */
        SortedList<string, SolidColorBrush> LoadFontColors()
        {
            // Table of text colors, keyed by exact Brushes property name, that LoadColorMenu uses
            // instead of its per-channel rule. SortedList.Add throws on a repeated key, so each
            // name may appear only once.
            SolidColorBrush scbBlack = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
            SolidColorBrush scbWhite = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));


            SortedList<string, SolidColorBrush> slstrclFontColors = new SortedList<string, SolidColorBrush>();

            slstrclFontColors.Add("CadetBlue", scbWhite);
            slstrclFontColors.Add("CornflowerBlue", scbWhite);
            slstrclFontColors.Add("DarkCyan", scbWhite);
            slstrclFontColors.Add("DarkGoldenrod", scbWhite);
            slstrclFontColors.Add("DeepPink", scbWhite);
            slstrclFontColors.Add("DodgerBlue", scbWhite);
            slstrclFontColors.Add("ForestGreen", scbWhite);
            slstrclFontColors.Add("Fuchsia", scbWhite);
            slstrclFontColors.Add("Gray", scbWhite);
            slstrclFontColors.Add("Green", scbWhite);
            slstrclFontColors.Add("HotPink", scbBlack);
            slstrclFontColors.Add("LightSeaGreen", scbWhite);
            slstrclFontColors.Add("LightSlateGray", scbWhite);
            slstrclFontColors.Add("Lime", scbBlack);
            slstrclFontColors.Add("LimeGreen", scbBlack);
            slstrclFontColors.Add("Magenta", scbWhite);
            slstrclFontColors.Add("Maroon", scbWhite);
            slstrclFontColors.Add("MediumAquamarine", scbBlack);
            slstrclFontColors.Add("MediumSeaGreen", scbWhite);
            slstrclFontColors.Add("Olive", scbWhite);
            slstrclFontColors.Add("OliveDrab", scbWhite);
            slstrclFontColors.Add("Orange", scbBlack);
            slstrclFontColors.Add("PaleVioletRed", scbWhite);
            slstrclFontColors.Add("Peru", scbWhite);
            slstrclFontColors.Add("RosyBrown", scbWhite);
            slstrclFontColors.Add("SeaGreen", scbWhite);
            slstrclFontColors.Add("SlateGray", scbWhite);
            slstrclFontColors.Add("SteelBlue", scbWhite);
            slstrclFontColors.Add("Teal", scbWhite);
            slstrclFontColors.Add("Tomato", scbBlack);

            return slstrclFontColors;
        }



        /*
         * Function            : KeepWindowOnOneScreen 
         */
        void KeepWindowOnOneScreen(Window wndDialogBox)
        {
            // The monitor is chosen from the main window's position, not the dialog's, so the
            // dialog is pulled into the work area of the screen the clock is on.
            int iSelectedMonitor = IdentifyMonitor();

            double dRight  = wndDialogBox.Left + wndDialogBox.Width;
            double dBottom = wndDialogBox.Top  + wndDialogBox.Height;

            // Top and left are clamped first and the right and bottom edges last, so a dialog
            // larger than the work area ends aligned to the right and bottom. dRight and dBottom
            // are taken before any move: in a work area 0 to 1920 wide, a 300-wide dialog at Left
            // -50 moves to 0, and its old right edge of 250 needs no change.
            if (wndDialogBox.Top < m_lstMonDim[iSelectedMonitor].Top)
            {
                wndDialogBox.Top = m_lstMonDim[iSelectedMonitor].Top;
            }
            if (wndDialogBox.Left < m_lstMonDim[iSelectedMonitor].Left)
            {
                wndDialogBox.Left = m_lstMonDim[iSelectedMonitor].Left;
            }
            if (dRight > m_lstMonDim[iSelectedMonitor].Right)
            {
                wndDialogBox.Left = m_lstMonDim[iSelectedMonitor].Right - wndDialogBox.Width;
            }
            if (dBottom > m_lstMonDim[iSelectedMonitor].Bottom)
            {
                wndDialogBox.Top = m_lstMonDim[iSelectedMonitor].Bottom - wndDialogBox.Height;
            }
        }



        /*
         * Function            :  ConvertFromBitmapFrame
         *
         * Description         :  Converts a BitmapFrame into an Icon.
         */
        private static System.Drawing.Icon ConvertFromBitmapFrame(BitmapFrame bfIcon)
        {
            // A null frame yields a null icon.
            if (bfIcon == null)
            {
                return null;
            }
 
            // The frame is encoded as PNG into memory so that System.Drawing can read it back as a
            // bitmap.
            MemoryStream ms = new MemoryStream();
 
            PngBitmapEncoder encoder = new PngBitmapEncoder();
 
            encoder.Frames.Add(bfIcon);
 
            encoder.Save(ms);

            // The encoder leaves the stream at its end; rewinding lets the Bitmap constructor read
            // the image from the start.
            ms.Seek(0, System.IO.SeekOrigin.Begin);

            var bitmap = new System.Drawing.Bitmap(ms);
 
            // GetHicon makes a handle of its own, so the bitmap and its stream can go. The handle
            // stays with the tray icon until the process ends.
            System.Drawing.Icon icoTray = System.Drawing.Icon.FromHandle(bitmap.GetHicon());
            bitmap.Dispose();
            ms.Dispose();
            return icoTray;
        }


        /*
         * Function            :  LaunchNewProcess
         *
         * Description         :  Launches a new process of this application.
         */
        void LaunchNewProcess()
        {
            // Restarts only when restart-on-wake is checked or an interval is set; with neither,
            // calls from OnWindowActivated, OnPowerChange and OnTimerTick do nothing.
            if (!x_menuSystemRestart.IsChecked && (m_iRestartInterval == 0))
            {
                return;
            }
            Process proc = Process.GetCurrentProcess();
            Activate();

            // Starts the same executable with this process's id as its one argument, then closes
            // this window; settings are written by OnWindowClosing during that Close, after the
            // new process has already been started.
            Process.Start(new ProcessStartInfo(proc.MainModule.FileName, proc.Id.ToString()));


            if (m_wndAboutBox != null)
            {
                m_wndAboutBox.Close();
            }

            m_bSaveSettings = true;
            Close();
        }



        /*
         * Function            : SetAppearance
         */
        void SetAppearance()
        {
            ConsoleLog("SetAppearance ()");

            // The tooltip text is reset here; OnToolTipOpening adds the uptime whenever it opens.
            ToolTip = m_strToolTip;


            // Turns glass blur on or off to match the Translucent check; this does nothing unless
            // glass is allowed.
            ApplyAeroGlass(x_menuTranslucent.IsChecked);

            // Starts from the opaque background brush; the opacity chosen below is then set on
            // that brush.
            x_brdrMain.Background = m_scbOpaque;


            // Translucent mode drops the border and moves the window by the old thickness so the
            // clock face stays in place: thickness 3 at Top 100, Left 50 becomes thickness 0 at
            // Top 103, Left 53. Top is moved only when it is greater than 0.
            if (x_menuTranslucent.IsChecked)
            {
                if (m_dBorderThickness > 0)
                {
                    if (Top > 0)
                    {
                        Top += m_dBorderThickness;
                    }
                    Left += m_dBorderThickness; 
                    SetThickness(0);
                }

                x_menuBorderThinner.IsEnabled = false;
                x_menuBorderThicker.IsEnabled = false;

                x_menuCornerIncrease.IsEnabled = false;
                x_menuCornerDecrease.IsEnabled = false;
            }
            else
            {
                // Outside translucent mode the thickness and radius items are enabled only where a
                // step is possible: thinner above 0, thicker below the maximum, radius up to half
                // the width.
                x_menuBorderThinner.IsEnabled = m_dBorderThickness > 0;
                x_menuBorderThicker.IsEnabled = m_dBorderThickness < MAX_BORDER_THICKNESS;


                x_menuCornerDecrease.IsEnabled = m_dCornerRadius > 0;
                x_menuCornerIncrease.IsEnabled = (m_dCornerRadius < (Width / 2));

            }

            // The first checked display mode wins. Click-through uses an opacity of exactly 0
            // while Transparent and Translucent use 0.01; m_dSavedOpacity records each value for
            // OnMouseLeavePanel.
            if (x_menuClickThrough.IsChecked)
            {
                x_brdrMain.Background.Opacity = 0.0;
                x_brdrMain.Background = m_scbOpaque;
                m_dSavedOpacity = x_brdrMain.Background.Opacity;

            }
            else if (x_menuTransparent.IsChecked)
            {
                x_brdrMain.Background.Opacity = 0.01;
                x_brdrMain.Background = m_scbOpaque;
                m_dSavedOpacity = x_brdrMain.Background.Opacity;
            }
            else if (x_menuTranslucent.IsChecked)
            {
                x_brdrMain.Background.Opacity = 0.01;
                x_brdrMain.Background = m_scbOpaque;
                m_dSavedOpacity = x_brdrMain.Background.Opacity;
            }
            else if (x_menu25Percent.IsChecked)
            {
                x_brdrMain.Background.Opacity = 0.25;
                x_brdrMain.Background = m_scbOpaque;
                m_dSavedOpacity = x_brdrMain.Background.Opacity;
            }
            else if (x_menu50Percent.IsChecked)
            {
                x_brdrMain.Background.Opacity = 0.50;
                x_brdrMain.Background = m_scbOpaque;
                m_dSavedOpacity = x_brdrMain.Background.Opacity;
            }
            else if (x_menu75Percent.IsChecked)
            {
                x_brdrMain.Background.Opacity = 0.75;
                x_brdrMain.Background = m_scbOpaque;
                m_dSavedOpacity = x_brdrMain.Background.Opacity;
            }
            else if (x_menuOpaque.IsChecked)
            {
                x_brdrMain.Background.Opacity = 1.0;
                x_brdrMain.Background = m_scbOpaque;
                m_dSavedOpacity = x_brdrMain.Background.Opacity;
            }
            else
            {
                x_brdrMain.Background.Opacity = 1.0;
                x_brdrMain.Background = m_scbOpaque;
                m_dSavedOpacity = x_brdrMain.Background.Opacity;
            }


            // Reapplied after loading or a mode change so the square maximize and the circular
            // radius match the current width; translucent mode skips both.
            if (!x_menuTranslucent.IsChecked && m_bWindowMaximized)
            {
                SetMaximized();
            }

            if (!x_menuTranslucent.IsChecked && x_menuRoundBorder.IsChecked)
            {
                SetRoundBorder(true);
            }
            SyncMenuItems();

            // The linear second hand shows when seconds are on and not stepped, the stepped one
            // when both are on; both hide when seconds are off.
            x_pathSecondHandLinear.Visibility = x_menuShowSecondHand.IsChecked ? (x_menuStepSecondHand.IsChecked ? Visibility.Hidden : Visibility.Visible) : Visibility.Hidden;
            x_pathSecondHandStepped.Visibility = x_menuShowSecondHand.IsChecked ? (x_menuStepSecondHand.IsChecked ? Visibility.Visible : Visibility.Hidden) : Visibility.Hidden;
        }



        /*
         * Function            : SyncMenuItems
         */
        void SyncMenuItems()
        {

            // Later assignments override earlier ones: the border items end up depending only on
            // the thickness bounds further down, and the corner items, outside translucent mode,
            // on round border and the radius.
            x_menuBorderSeparator.IsEnabled               = !x_menuTranslucent.IsChecked;

            x_menuBorderThicker.IsEnabled                 = !x_menuTranslucent.IsChecked;
            x_menuBorderThinner.IsEnabled                 = !x_menuTranslucent.IsChecked;

            x_menuClickThrough.Visibility                 = Visibility.Visible;

            x_menuClockOutlineOpacity.IsEnabled           = x_menuShowClockOutline.IsChecked;

            x_menuCornerDecrease.IsEnabled                = !x_menuTranslucent.IsChecked;
            x_menuCornerIncrease.IsEnabled                = !x_menuTranslucent.IsChecked;


            x_menuRoundBorder.IsEnabled                   = !x_menuTranslucent.IsChecked;

            // Maximize depends on Maximizable, which itself depends on Resizable.
            x_menuMaximizable.IsEnabled                   = x_menuResizable.IsChecked;

            x_menuMaximize.IsEnabled                      = x_menuMaximizable.IsChecked;
            x_menuMiniMaxSeparator.IsEnabled              = x_menuMaximizable.IsChecked;
            x_menuNormalize.IsEnabled                     = x_menuMaximizable.IsChecked;

            x_menuStepSecondHand.IsEnabled                = x_menuShowSecondHand.IsChecked;

            // Translucent is not even shown where glass is not allowed.
            x_menuTranslucent.Visibility                  = m_bOkForGlass ? Visibility.Visible : Visibility.Collapsed;

            // Mouse-over highlighting applies only in Transparent mode, matching the test in
            // OnMouseEnterPanel.
            x_menuShowMouseOver.IsEnabled                 = x_menuTransparent.IsChecked;


            if (!x_menuTranslucent.IsChecked)
            {
                x_menuCornerDecrease.IsEnabled = (!x_menuRoundBorder.IsChecked && (m_dCornerRadius > 0));
                x_menuCornerIncrease.IsEnabled = (!x_menuRoundBorder.IsChecked && (m_dCornerRadius < (Width / 2)));

            }
            x_menuBorderThicker.IsEnabled = m_dBorderThickness < MAX_BORDER_THICKNESS;
            x_menuBorderThinner.IsEnabled = m_dBorderThickness > 0;


            // Only the visible set of color menus is updated; the hidden set keeps its old enabled
            // state until SetSortColors shows it and calls this method again.
            if (x_menuSortColorsByName.IsChecked)
            {
                // Border colors need a border to show on, background colors need a partly or fully
                // opaque background, and face and outline colors need a non-zero opacity.
                x_menuBorderColorAlpha.IsEnabled                = (m_dBorderThickness > 0) && !x_menuTranslucent.IsChecked;

                x_menuBackgroundColorAlpha.IsEnabled            = x_menu25Percent.IsChecked || x_menu50Percent.IsChecked || x_menu75Percent.IsChecked || x_menuOpaque.IsChecked;

                x_menuClockFaceColorAlpha.IsEnabled             = x_menuClockFaceOpacity25.IsChecked || x_menuClockFaceOpacity50.IsChecked || x_menuClockFaceOpacity75.IsChecked || x_menuClockFaceOpacity100.IsChecked;

                x_menuClockOutlineColorAlpha.IsEnabled          = x_menuShowClockOutline.IsChecked && (x_menuClockOutlineOpacity25.IsChecked || x_menuClockOutlineOpacity50.IsChecked || x_menuClockOutlineOpacity75.IsChecked || x_menuClockOutlineOpacity100.IsChecked);

                x_menuSecondHandColorAlpha.IsEnabled            = x_menuShowSecondHand.IsChecked;

                x_menuHourMarkColorAlpha.IsEnabled              = x_menuShowHourMarks.IsChecked;

                x_menuMinuteMarkColorAlpha.IsEnabled            = x_menuShowMinuteMarks.IsChecked;
            }
            else
            {
                x_menuBorderColorHSI.IsEnabled                  = (m_dBorderThickness > 0) && !x_menuTranslucent.IsChecked;

                x_menuBackgroundColorHSI.IsEnabled              = x_menu25Percent.IsChecked || x_menu50Percent.IsChecked || x_menu75Percent.IsChecked || x_menuOpaque.IsChecked;

                x_menuClockFaceColorHSI.IsEnabled               = x_menuClockFaceOpacity25.IsChecked || x_menuClockFaceOpacity50.IsChecked || x_menuClockFaceOpacity75.IsChecked || x_menuClockFaceOpacity100.IsChecked;

                x_menuClockOutlineColorHSI.IsEnabled            = x_menuShowClockOutline.IsChecked && (x_menuClockOutlineOpacity25.IsChecked || x_menuClockOutlineOpacity50.IsChecked || x_menuClockOutlineOpacity75.IsChecked || x_menuClockOutlineOpacity100.IsChecked);

                x_menuSecondHandColorHSI.IsEnabled              = x_menuShowSecondHand.IsChecked;

                x_menuHourMarkColorHSI.IsEnabled                = x_menuShowHourMarks.IsChecked;

                x_menuMinuteMarkColorHSI.IsEnabled              = x_menuShowMinuteMarks.IsChecked;
            }
 
        }



        /*
         * Function            : SetCornerRadius
         *
         * Description         :  Sets a radius for the corners of the main window.
         */
        void SetCornerRadius(double dNewRadius = -1)
        {
            // Any negative argument, including the default -1, keeps the stored radius and just
            // reapplies it to all four corners.
            if (dNewRadius >= 0)
            {
                m_dCornerRadius = dNewRadius;
            }
            m_crMainWindow.BottomLeft  = m_dCornerRadius;
            m_crMainWindow.BottomRight = m_dCornerRadius;
            m_crMainWindow.TopLeft     = m_dCornerRadius;
            m_crMainWindow.TopRight    = m_dCornerRadius;
            x_brdrMain.CornerRadius    = m_crMainWindow;
        }



        /*
         * Function            : SetRoundBorder
         */
        void SetRoundBorder(bool bSetRoundBorder)
        {
            ConsoleLog("SetRoundBorder ()");
            // Because the window is square, a radius of half the width turns it into a circle; at
            // width 250 the radius becomes 125.
            if (bSetRoundBorder)
            {
                // The current radius is saved so that turning round border off returns to it.
                if (m_dCornerRadius != Width / 2)
                {
                    m_dSaveRadius = m_dCornerRadius;
                }

                SetCornerRadius(Width/2);
            }
            else
            {
                SetCornerRadius(m_dSaveRadius);
            }
            // Marks settings as changed and refreshes the corner items, which SyncMenuItems
            // disables while round border is on.
            UpdateChangedState(true);

            SyncMenuItems();
        }



        /*
         * Function            : SetThickness
         *
         * Description         :  Sets a thickness to the border of the main window.
         */
        void SetThickness(double dNewThickness = -1.0)
        {
            // Any negative argument, including the default -1, keeps the stored thickness and just
            // reapplies it to all four sides.
            if (dNewThickness >= 0)
            {
                m_dBorderThickness = dNewThickness;
            }
            m_thkMainWindow.Bottom = m_dBorderThickness;
            m_thkMainWindow.Top    = m_dBorderThickness;
            m_thkMainWindow.Left   = m_dBorderThickness;
            m_thkMainWindow.Right  = m_dBorderThickness;
            x_brdrMain.BorderThickness = m_thkMainWindow;
        }



        /*
         * Function            : IncreaseBorderThickness
         */
        void IncreaseBorderThickness()
        {
            ConsoleLog("IncreaseBorderThickness ()");

            // A step is taken only outside translucent mode and below the maximum.
            if (!x_menuTranslucent.IsChecked && (m_dBorderThickness < MAX_BORDER_THICKNESS))
            {
                int iSelectedMonitor = IdentifyMonitor();

                // Records which work-area edges the window touches before it grows, using exact
                // equality of the coordinates.
                bool bTop           = (Top == m_lstMonDim[iSelectedMonitor].Top);
                bool bBottom        = (Top == (m_lstMonDim[iSelectedMonitor].Bottom - Height));
                bool bLeft          = (Left == m_lstMonDim[iSelectedMonitor].Left);
                bool bRight         = (Left == (m_lstMonDim[iSelectedMonitor].Right - Width));



                // The compound assignment raises the field and passes the new value, so both
                // agree.
                SetThickness(m_dBorderThickness += 1.0);

                x_menuBorderThinner.IsEnabled = true;
                UpdateChangedState(true);



                // The window grows by 2 so the inner area keeps its size, one unit per side. A
                // window docked to an edge stays there; otherwise it moves up and left by 1 so it
                // grows evenly: thickness 2, width 250 at Left 100 becomes thickness 3, width 252
                // at Left 99.
                Height += 2;
                Width  += 2;
                if (bTop)
                {
                    Top = m_lstMonDim[iSelectedMonitor].Top;
                }
                else if (bBottom)
                {
                    Top = m_lstMonDim[iSelectedMonitor].Bottom - Height;
                }
                else
                {
                    Top -= 1;
                }
                if (bLeft)
                {
                    Left = m_lstMonDim[iSelectedMonitor].Left;
                }
                else if (bRight)
                {
                    Left = m_lstMonDim[iSelectedMonitor].Right - Width;
                }
                else
                {
                    Left -= 1;
                }
            }
            SyncMenuItems();
        }



        /*
         * Function            : DecreaseBorderThickness
         */
        void DecreaseBorderThickness()
        {
            ConsoleLog("DecreaseBorderThickness ()");

            // Mirror of IncreaseBorderThickness: the window shrinks by 2 and a free window moves
            // down and right by 1, keeping its center.
            if (!(x_menuTranslucent.IsChecked) && (m_dBorderThickness > 0))
            {
                int iSelectedMonitor = IdentifyMonitor();


                // Edges are tested before the size changes, with the same exact comparisons as
                // when growing.
                bool bTop           = (Top == m_lstMonDim[iSelectedMonitor].Top);
                bool bBottom        = (Top == (m_lstMonDim[iSelectedMonitor].Bottom - Height));
                bool bLeft          = (Left == m_lstMonDim[iSelectedMonitor].Left);
                bool bRight         = (Left == (m_lstMonDim[iSelectedMonitor].Right - Width));

 
                UpdateChangedState(true);
                SetThickness(m_dBorderThickness -= 1.0);



                Height += -2;
                Width  += -2;
                if (bTop)
                {
                    Top = m_lstMonDim[iSelectedMonitor].Top;
                }
                else if (bBottom)
                {
                    Top   =  m_lstMonDim[iSelectedMonitor].Bottom - Height;
                }
                else
                {
                    Top += 1;
                }
                if (bLeft)
                {
                    Left = m_lstMonDim[iSelectedMonitor].Left;
                }
                else if (bRight)
                {
                    Left = m_lstMonDim[iSelectedMonitor].Right - Width;
                }
                else
                {
                    Left += 1;
                }


                x_menuBorderThicker.IsEnabled = true;
            }
            SyncMenuItems();
        }



        /*
         * Function            : IncreaseCornerRadius
         */
        void IncreaseCornerRadius()
        {
            ConsoleLog("IncreaseCornerRadius ()");

            // Adds 1 to the radius outside translucent mode; SyncMenuItems disables the menu item
            // for this step once the radius reaches half the width.
            if (!(x_menuTranslucent.IsChecked))
            {
                SetCornerRadius(m_dCornerRadius += 1.0);
                x_menuCornerDecrease.IsEnabled = true;
                SyncMenuItems();

                UpdateChangedState(true);
            }
        }



        /*
         * Function            : DecreaseCornerRadius
         */
        void DecreaseCornerRadius()
        {
            ConsoleLog("DecreaseCornerRadius ()");

            // Takes 1 off the radius while it is above 0, outside translucent mode.
            if (!(x_menuTranslucent.IsChecked) && (m_dCornerRadius > 0))
            {
                SetCornerRadius(m_dCornerRadius -= 1.0);
                x_menuCornerIncrease.IsEnabled = true;
                SyncMenuItems();

                UpdateChangedState(true);
            }
        }



        /*
         * Function            : SetMaximized
         */
        void SetMaximized()
        {
            // Fits the largest square into the monitor's work area and centers it along the longer
            // side. For a 1920 by 1040 area at (0, 0), the side is 1040, dDeltaH is 880 and the
            // window lands at Left 440, Top 0.
            int iSelectedMonitor = IdentifyMonitor();

            double dDiffVert = m_lstMonDim[iSelectedMonitor].Bottom - m_lstMonDim[iSelectedMonitor].Top;
            double dDiffHorz = m_lstMonDim[iSelectedMonitor].Right - m_lstMonDim[iSelectedMonitor].Left;

            double dMaxSize = (dDiffVert > dDiffHorz) ? dDiffHorz : dDiffVert;

            double dDeltaV = dDiffVert - dMaxSize;
            double dDeltaH = dDiffHorz - dMaxSize;

            Top  = m_lstMonDim[iSelectedMonitor].Top  + (dDeltaV / 2);
            Left = m_lstMonDim[iSelectedMonitor].Left + (dDeltaH / 2);


            // The width is saved before resizing so SetNormal can return to it.
            if (Width != dMaxSize)
            {
                m_dSaveDimension = Width;
            }
            Width            = dMaxSize;
            Height           = dMaxSize;


            // The radius depends on the width, so a round window is re-rounded at its new size.
            if (x_menuRoundBorder.IsChecked)
            {
                SetCornerRadius(Width / 2);
            }

            // WindowState stays Normal; this flag alone records the maximized state and is saved
            // with the settings.
            m_bWindowMaximized = true;
            UpdateChangedState(true);
        }



        /*
         * Function            : SetNormal
         */
        void SetNormal()
        {
            // Goes back to the side saved by SetMaximized while keeping the current top-left
            // corner, so the window does not return to where it was before maximizing.
            Width  = m_dSaveDimension;
            Height = m_dSaveDimension;


            if (x_menuRoundBorder.IsChecked)
            {
                SetCornerRadius(Width / 2);
            }

            m_bWindowMaximized = false;
            UpdateChangedState(true);
        }



        /*
         * Function            : ResizeWindow
         */
        void ResizeWindow(bool bIncrease)
        {

            // Only resizes when Resizable is checked; the round-border and glass steps at the end
            // run either way.
            if (x_menuResizable.IsChecked)
            {
                // Leaves any system maximize first, so the size set below is not overridden by the
                // maximized state.
                WindowState = WindowState.Normal;

                int iSelectedMonitor = IdentifyMonitor();

                // Edge contact is recorded before resizing, so a docked window stays docked after
                // the change.
                bool bTop           = (Top == m_lstMonDim[iSelectedMonitor].Top);
                bool bBottom        = (Top == (m_lstMonDim[iSelectedMonitor].Bottom - Height));

                bool bLeft          = (Left == m_lstMonDim[iSelectedMonitor].Left);
                bool bRight         = (Left == (m_lstMonDim[iSelectedMonitor].Right - Width));



                // Growth is capped by the smaller side of the work area, the same limit
                // SetMaximized uses.
                double dDiffVert    = m_lstMonDim[iSelectedMonitor].Bottom - m_lstMonDim[iSelectedMonitor].Top;
                double dDiffHorz    = m_lstMonDim[iSelectedMonitor].Right - m_lstMonDim[iSelectedMonitor].Left;
                double dMaxSize     = (dDiffVert > dDiffHorz) ? dDiffHorz : dDiffVert;

 
                // Smaller clocks change in smaller steps: under 50 by 2, under 75 by 4, under 100
                // by 6, otherwise by 8.
                double dIncrement   = 8.0;
                if (Width < 50)
                {
                    dIncrement = 2.0;
                }
                else if (Width < 75)
                {
                    dIncrement = 4.0;
                }
                else if (Width < 100)
                {
                    dIncrement = 6.0;
                }
                if (bIncrease)
                {
                    // The cap is tested before the step, so the last step can pass it: at 1036
                    // with a 1040 limit, one step of 8 gives 1044.
                    if (Width >= dMaxSize)
                    {
                        return;
                    }
                    if (Height >= dMaxSize)
                    {
                        return;
                    }

                    Width  += dIncrement;
                    Height += dIncrement;


                    // A free window moves by 4 per side; with a step of 8 that keeps its center,
                    // while smaller steps shift it, e.g. a step of 4 moves the center 2 up and 2
                    // left.
                    if (bTop)
                    {
                        Top = m_lstMonDim[iSelectedMonitor].Top;
                    }
                    else if (bBottom)
                    {
                        Top = m_lstMonDim[iSelectedMonitor].Bottom - Height;
                    }
                    else
                    {
                        Top -= 4;
                    }

                    if (bLeft)
                    {
                        Left = m_lstMonDim[iSelectedMonitor].Left;
                    }
                    else if (bRight)
                    {
                        Left = m_lstMonDim[iSelectedMonitor].Right - Width;
                    }
                    else
                    {
                        Left -= 4;
                    }

                    // After growing, the position is clamped to 0, the origin of the primary
                    // screen's coordinates.
                    if (Left < 0)
                    {
                        Left = 0;
                    }
                    if (Top < 0)
                    {
                        Top = 0;
                    }
                }
                else
                {
                    // Shrinking stops at MINIMUM_WINDOW_SIZE, again tested before the step.
                    if (Width <= MINIMUM_WINDOW_SIZE)
                    {
                        return;
                    }
                    if (Height <= MINIMUM_WINDOW_SIZE)
                    {
                        return;
                    }
                    Width  -= dIncrement;
                    Height -= dIncrement;


                    if (bTop)
                    {
                        Top = m_lstMonDim[iSelectedMonitor].Top;
                    }
                    else if (bBottom)
                    {
                        Top = m_lstMonDim[iSelectedMonitor].Bottom - Height;
                    }
                    else
                    {
                        Top += 4;
                    }
                    if (bLeft)
                    {
                        Left = m_lstMonDim[iSelectedMonitor].Left;
                    }
                    else if (bRight)
                    {
                        Left = m_lstMonDim[iSelectedMonitor].Right - Width;
                    }
                    else
                    {
                        Left += 4;
                    }
                }
                UpdateChangedState(true);
            }
            // Even without resizing, a round window's radius is reset to half the width and glass
            // is reapplied to the current shape.
            if (x_menuRoundBorder.IsChecked)
            {
                SetCornerRadius(Width / 2);
                UpdateChangedState(true);
            }
            ApplyAeroGlass(x_menuTranslucent.IsChecked);

            // Writes the new geometry to standard output.
            Console.WriteLine("Height: " + Height +"  Width: " + Width + "  Top: " + Top + "  Left: " + Left);
        }



        /*
         * Function            : IdentifyMonitor
         */
        int IdentifyMonitor()
        {

            // The window's center decides first. If the center is in no work area, for example
            // over a taskbar or in a gap between screens, the four corners are tested: one
            // matching corner picks its monitor, two top corners are settled by the center's x, a
            // left or right pair picks its top monitor, and with no match monitor 0 is used. The
            // result is therefore a valid index whenever at least one screen exists.
            double dSizeX = Width / 2;
            double dSizeY = Height / 2;

            double dTestX = dSizeX + Left;
            double dTestY = dSizeY + Top;

            double dRight  = Left + Width;
            double dBottom = Top  + Height;

            int iSelectedMonitor = IdentifyMonitor(dTestX, dTestY);
            if (iSelectedMonitor < 0)
            {
                int iLeftTop   = IdentifyMonitor(Left, Top);
                int iRightTop  = IdentifyMonitor(dRight, Top);
                int iLeftBot   = IdentifyMonitor(Left, dBottom);
                int iRightBot  = IdentifyMonitor(dRight, dBottom);

                if ((iLeftTop >= 0) && (iRightTop == -1) && (iLeftBot == -1) && (iRightBot == -1))
                {
                    iSelectedMonitor = iLeftTop;
                }
                else if ((iLeftTop == -1) && (iRightTop >= 0) && (iLeftBot == -1) && (iRightBot == -1))
                {
                    iSelectedMonitor = iRightTop;
                }
                else if ((iLeftTop == -1) && (iRightTop == -1) && (iLeftBot >= 0) && (iRightBot == -1))
                {
                    iSelectedMonitor = iLeftBot;
                }
                else if ((iLeftTop == -1) && (iRightTop == -1) && (iLeftBot == -1) && (iRightBot >= 0))
                {
                    iSelectedMonitor = iRightBot;
                }
                else if ((iLeftTop >= 0) && (iRightTop >= 0) && (iLeftBot == -1) && (iRightBot == -1)) 
                {
                    iSelectedMonitor = IdentifyMonitorX(dTestX);

                    if (iSelectedMonitor == -1)
                    {
                        iSelectedMonitor = iLeftTop;
                    }
                }
                else if ((iLeftTop >= 0) && (iRightTop == -1) && (iLeftBot >= 0) && (iRightBot == -1))
                {
                    iSelectedMonitor = iLeftTop;
                }
                else if ((iLeftTop == -1) && (iRightTop >= 0) && (iLeftBot == -1) && (iRightBot >= 0))
                {
                    iSelectedMonitor = iRightTop;
                }
                else if ((iLeftTop >= 0) && (iRightTop >= 0))
                {
                    iSelectedMonitor = IdentifyMonitorX(dTestX);
                    if (iSelectedMonitor == -1)
                    {
                        iSelectedMonitor = iLeftTop;
                    }
                }
                else if ((iLeftTop >= 0) && (iLeftBot >= 0))
                {
                    iSelectedMonitor = iLeftTop;
                }
                else if ((iRightTop >= 0) && (iRightBot >= 0))
                {
                    iSelectedMonitor = iRightTop;
                }
                else
                {
                    iSelectedMonitor = 0;
                }
            }
            return iSelectedMonitor;
        }



        /*
         * Function            : IdentifyMonitorX
         */
        int IdentifyMonitorX(double dTestX)
        {

            // Returns the first monitor whose horizontal range contains x, ignoring y; bounds are
            // inclusive, so on a shared border the monitor earlier in the list wins.
            for (int iIndex = 0; iIndex < m_lstMonDim.Count; iIndex++)
            {
                if ((dTestX >= m_lstMonDim[iIndex].Left) && (dTestX <= m_lstMonDim[iIndex].Right))
                {
                    return iIndex;
                }
            }
            return -1;
        }



        /*
         * Function            : IdentifyMonitorY
         */
        int IdentifyMonitorY(double dTestY)
        {

            // Vertical counterpart of IdentifyMonitorX, with the same first-match rule.
            for (int iIndex = 0; iIndex < m_lstMonDim.Count; iIndex++)
            {
                if ((dTestY >= m_lstMonDim[iIndex].Top) && (dTestY <= m_lstMonDim[iIndex].Bottom))
                {
                    return iIndex;
                }
            }
            return -1;
        }



        /*
         * Function            : IdentifyMonitor
         */
        int IdentifyMonitor(double dTestX, double dTestY)
        {
            // First monitor whose work area contains the point, edges included; -1 when none does,
            // which callers treat as off-screen.
            for (int iIndex = 0; iIndex < m_lstMonDim.Count; iIndex++)
            {
                if ((dTestX >= m_lstMonDim[iIndex].Left) && 
                    (dTestX <= m_lstMonDim[iIndex].Right) &&
                    (dTestY >= m_lstMonDim[iIndex].Top) && 
                    (dTestY <= m_lstMonDim[iIndex].Bottom))
                {
                    return iIndex;
                }
            }
            return -1;
        }



        /*
         * Function            : RepositionWindow
         */
        void RepositionWindow(bool bManuallyMoved = false)
        {

            // Edges are computed before any move; the checks below pull the window back
            // horizontally from either side and vertically only from the bottom.
            double dRight = Left + Width;
            double dBottom = Top + Height;


            int iSelectedMonitor = IdentifyMonitor();



            // A manual move counts as a settings change, so the save items are enabled.
            if (bManuallyMoved)
            {
                UpdateChangedState(true);
            }

            // Left overflow is handled first, right overflow only when the left edge is still on
            // this monitor. With the right edge at 1920, Left 1800 and width 250 give Left 1670.
            if (Left < m_lstMonDim[iSelectedMonitor].Left)
            {
                Left = m_lstMonDim[iSelectedMonitor].Left;
            }
            else if ((Left < m_lstMonDim[iSelectedMonitor].Right) && (dRight > m_lstMonDim[iSelectedMonitor].Right))
            {
                Left = m_lstMonDim[iSelectedMonitor].Right - Width;
            }

            if (dBottom > m_lstMonDim[iSelectedMonitor].Bottom)
            {
                Top = m_lstMonDim[iSelectedMonitor].Bottom - Height;
            }
        }



        /*
         * Function            : ApplyAeroGlass
         *
         * Description         :  Applies translucent Aero Glass.
         */
        void ApplyAeroGlass(bool bUseGlass)
        {
            ConsoleLog("ApplyAeroGlass (" + bUseGlass.ToString() + ")");

            // Does nothing unless glass is allowed and desktop composition is on at the moment of
            // the call.
            if (m_bOkForGlass)
            {
                if (!CNativeMethods.DwmIsCompositionEnabled())
                {
                    return;
                }

                // get the window handle


                var windowHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;

                // Before the window has a native handle the handle is zero and nothing is applied,
                // so calls made that early have no effect.
                if (windowHandle != IntPtr.Zero)
                {
                    var hwndSource = System.Windows.Interop.HwndSource.FromHwnd(windowHandle);


                    // Both the WPF background and the native composition background must be
                    // transparent, or the blur behind the window stays covered.
                    Background = System.Windows.Media.Brushes.Transparent;
                    hwndSource.CompositionTarget.BackgroundColor = System.Windows.Media.Colors.Transparent;

                    // A null blur region applies the blur to the whole window; bEnable switches it
                    // on or off.
                    var blurbehind = new CNativeMethods.DWM_BLURBEHIND
                    {
                        dwFlags = CNativeMethods.DWM_BB.DWM_BB_ENABLE | CNativeMethods.DWM_BB.DWM_BB_BLURREGION | CNativeMethods.DWM_BB.DWM_BB_TRANSITIONONMAXIMIZED,
                        bEnable = bUseGlass,
                        hRgnBlur = IntPtr.Zero,
                        bTransitionOnMaximized = true,
                    };
                    CNativeMethods.DwmEnableBlurBehindWindow(windowHandle, ref blurbehind);
                }
            }
        }



        /*
         * Function            :  SetSortColors
         *
         * Description         :  Shows either the color menus sorted by name or those sorted by hue. 
         */
        void SetSortColors()
        {
            // Shows either the ten name menus or the ten hue menus, never both, and then refreshes
            // enabled states for the newly visible set.
            x_menuBorderColorAlpha.Visibility = x_menuSortColorsByName.IsChecked ? Visibility.Visible : Visibility.Collapsed;
            x_menuBackgroundColorAlpha.Visibility = x_menuSortColorsByName.IsChecked ? Visibility.Visible : Visibility.Collapsed;
            x_menuClockFaceColorAlpha.Visibility = x_menuSortColorsByName.IsChecked ? Visibility.Visible : Visibility.Collapsed;
            x_menuClockOutlineColorAlpha.Visibility = x_menuSortColorsByName.IsChecked ? Visibility.Visible : Visibility.Collapsed;
            x_menuClockHandOutlineColorAlpha.Visibility = x_menuSortColorsByName.IsChecked ? Visibility.Visible : Visibility.Collapsed;
            x_menuHourHandColorAlpha.Visibility = x_menuSortColorsByName.IsChecked ? Visibility.Visible : Visibility.Collapsed;
            x_menuMinuteHandColorAlpha.Visibility = x_menuSortColorsByName.IsChecked ? Visibility.Visible : Visibility.Collapsed;
            x_menuSecondHandColorAlpha.Visibility = x_menuSortColorsByName.IsChecked ? Visibility.Visible : Visibility.Collapsed;
            x_menuHourMarkColorAlpha.Visibility = x_menuSortColorsByName.IsChecked ? Visibility.Visible : Visibility.Collapsed;
            x_menuMinuteMarkColorAlpha.Visibility = x_menuSortColorsByName.IsChecked ? Visibility.Visible : Visibility.Collapsed;


            x_menuBorderColorHSI.Visibility = x_menuSortColorsByName.IsChecked ? Visibility.Collapsed : Visibility.Visible;
            x_menuBackgroundColorHSI.Visibility = x_menuSortColorsByName.IsChecked ? Visibility.Collapsed : Visibility.Visible;
            x_menuClockFaceColorHSI.Visibility = x_menuSortColorsByName.IsChecked ? Visibility.Collapsed : Visibility.Visible;
            x_menuClockOutlineColorHSI.Visibility = x_menuSortColorsByName.IsChecked ? Visibility.Collapsed : Visibility.Visible;
            x_menuClockHandOutlineColorHSI.Visibility = x_menuSortColorsByName.IsChecked ? Visibility.Collapsed : Visibility.Visible;
            x_menuHourHandColorHSI.Visibility = x_menuSortColorsByName.IsChecked ? Visibility.Collapsed : Visibility.Visible;
            x_menuMinuteHandColorHSI.Visibility = x_menuSortColorsByName.IsChecked ? Visibility.Collapsed : Visibility.Visible;
            x_menuSecondHandColorHSI.Visibility = x_menuSortColorsByName.IsChecked ? Visibility.Collapsed : Visibility.Visible;
            x_menuHourMarkColorHSI.Visibility = x_menuSortColorsByName.IsChecked ? Visibility.Collapsed : Visibility.Visible;
            x_menuMinuteMarkColorHSI.Visibility = x_menuSortColorsByName.IsChecked ? Visibility.Collapsed : Visibility.Visible;

            SyncMenuItems();
        }



        /*
         * Function            : SetDisplayMenuExclusive
         */
        void SetDisplayMenuExclusive(MenuItem menu)
        {
            ConsoleLog("SetDisplayMenuExclusive (" + menu.Name + ")");
            // Counts the display-mode items checked before the reset and passes whether more than
            // one was checked to UpdateChangedState.
            int iCount = 0;
            iCount += x_menuClickThrough.IsChecked ? 1 : 0;
            iCount += x_menuTransparent.IsChecked  ? 1 : 0;
            iCount += x_menuTranslucent.IsChecked  ? 1 : 0;
            iCount += x_menu25Percent.IsChecked    ? 1 : 0;
            iCount += x_menu50Percent.IsChecked    ? 1 : 0;
            iCount += x_menu75Percent.IsChecked    ? 1 : 0;
            iCount += x_menuOpaque.IsChecked       ? 1 : 0;

            UpdateChangedState(iCount > 1);

            // All seven items are cleared so exactly one ends up checked.
            x_menuClickThrough.IsChecked   = false;
            x_menuTransparent.IsChecked    = false;
            x_menuTranslucent.IsChecked    = false;
            x_menu25Percent.IsChecked      = false;
            x_menu50Percent.IsChecked      = false;
            x_menu75Percent.IsChecked      = false;
            x_menuOpaque.IsChecked         = false;


            // Translucent is recognized by header text; without glass support the request falls
            // back to Transparent.
            if (((string)menu.Header).CompareTo(x_menuTranslucent.Header.ToString()) == 0 && !m_bOkForGlass)
            {
                x_menuTransparent.IsChecked = true;
            }
            else
            {
                menu.IsChecked = true;
            }
            SyncMenuItems();
        }



        /*
         * Function            : SetClockFaceOpacityMenuExclusive
         */
        void SetClockFaceOpacityMenuExclusive(MenuItem menu)
        {
            ConsoleLog("SetClockFaceOpacityMenuExclusive (" + menu.Name + ")");
            // Counts the checked face opacity items before the reset, as in
            // SetDisplayMenuExclusive.
            int iCount = 0;
            iCount += x_menuClockFaceOpacity0.IsChecked      ? 1 : 0;
            iCount += x_menuClockFaceOpacity25.IsChecked     ? 1 : 0;
            iCount += x_menuClockFaceOpacity50.IsChecked     ? 1 : 0;
            iCount += x_menuClockFaceOpacity75.IsChecked     ? 1 : 0;
            iCount += x_menuClockFaceOpacity100.IsChecked    ? 1 : 0;

            UpdateChangedState(iCount > 1);

            x_menuClockFaceOpacity0.IsChecked    = false;
            x_menuClockFaceOpacity25.IsChecked   = false;
            x_menuClockFaceOpacity50.IsChecked   = false;
            x_menuClockFaceOpacity75.IsChecked   = false;
            x_menuClockFaceOpacity100.IsChecked  = false;


            menu.IsChecked = true;

            // The opacity follows the single checked item: 0, 0.25, 0.5, 0.75 or 1.
            if (x_menuClockFaceOpacity0.IsChecked)
            {
                x_elpsClockFace.Opacity = 0.0;
            }
            else if (x_menuClockFaceOpacity25.IsChecked)
            {
                x_elpsClockFace.Opacity = 0.25;
            }
            else if (x_menuClockFaceOpacity50.IsChecked)
            {
                x_elpsClockFace.Opacity = 0.50;
            }
            else if (x_menuClockFaceOpacity75.IsChecked)
            {
                x_elpsClockFace.Opacity = 0.75;
            }
            else if (x_menuClockFaceOpacity100.IsChecked)
            {
                x_elpsClockFace.Opacity = 1.0;
            }
            SyncMenuItems();            
        }



        /*
         * Function            : SetClockOutlineOpacityMenuExclusive
         */
        void SetClockOutlineOpacityMenuExclusive(MenuItem menu)
        {
            ConsoleLog("SetClockOutlineOpacityMenuExclusive (" + menu.Name + ")");
            // Same pattern as the face opacity, applied to the outline ellipse.
            int iCount = 0;
            iCount += x_menuClockOutlineOpacity0.IsChecked   ? 1 : 0;
            iCount += x_menuClockOutlineOpacity25.IsChecked  ? 1 : 0;
            iCount += x_menuClockOutlineOpacity50.IsChecked  ? 1 : 0;
            iCount += x_menuClockOutlineOpacity75.IsChecked  ? 1 : 0;
            iCount += x_menuClockOutlineOpacity100.IsChecked ? 1 : 0;

            UpdateChangedState(iCount > 1);

            x_menuClockOutlineOpacity0.IsChecked     = false;
            x_menuClockOutlineOpacity25.IsChecked    = false;
            x_menuClockOutlineOpacity50.IsChecked    = false;
            x_menuClockOutlineOpacity75.IsChecked    = false;
            x_menuClockOutlineOpacity100.IsChecked   = false;

            menu.IsChecked = true;

            if (x_menuClockOutlineOpacity0.IsChecked)
            {
                x_elpsClockFaceOutline.Opacity = 0.0;
            }
            else if (x_menuClockOutlineOpacity25.IsChecked)
            {
                x_elpsClockFaceOutline.Opacity = 0.25;
            }
            else if (x_menuClockOutlineOpacity50.IsChecked)
            {
                x_elpsClockFaceOutline.Opacity = 0.50;
            }
            else if (x_menuClockOutlineOpacity75.IsChecked)
            {
                x_elpsClockFaceOutline.Opacity = 0.75;
            }
            else if (x_menuClockOutlineOpacity100.IsChecked)
            {
                x_elpsClockFaceOutline.Opacity = 1.0;
            }
            SyncMenuItems();
        }



        /*
         * Function            : SetRestartIntervalMenuExclusive
         */ 
        void SetRestartIntervalMenuExclusive(MenuItem menu)
        {
            ConsoleLog("SetRestartIntervalMenuExclusive (" + menu.Name + ")");
            // No Restart is cleared with the others below but is not counted here.
            int iCount = 0;
            iCount += x_menuEvery3Hours.IsChecked  ? 1 : 0;
            iCount += x_menuEvery4Hours.IsChecked  ? 1 : 0;
            iCount += x_menuEvery6Hours.IsChecked  ? 1 : 0;
            iCount += x_menuEvery12Hours.IsChecked ? 1 : 0;

            UpdateChangedState(iCount > 1);

            x_menuEvery3Hours.IsChecked  = false;
            x_menuEvery4Hours.IsChecked  = false;
            x_menuEvery6Hours.IsChecked  = false;
            x_menuEvery12Hours.IsChecked = false;
            x_menuNoRestart.IsChecked    = false;

            menu.IsChecked = true;

            // The checked item is mapped to hours, and No Restart gives 0. OnTimerTick and
            // LaunchNewProcess treat 0 as no scheduled restart.
            if (x_menuEvery3Hours.IsChecked)
            {
                m_iRestartInterval = 3;
            }
            else if (x_menuEvery4Hours.IsChecked)
            {
                m_iRestartInterval = 4;
            }
            else if (x_menuEvery6Hours.IsChecked)
            {
                m_iRestartInterval = 6;
            }
            else if (x_menuEvery12Hours.IsChecked)
            {
                m_iRestartInterval = 12;
            }
            else
            {
                m_iRestartInterval = 0;
            }
        }



        /*
         * Function            : SaveSettingCurrentUser
         *
         * Description         :  Saves a value to the registry.
         */
        void SaveSettingCurrentUser(string strRegistryPath, string strValueName, Object value)
        {
            // CreateSubKey opens the key, or creates it with any missing parents, for writing.
            // SetValue stores int values as DWORD and strings as text; other types such as double
            // and bool are stored as their ToString text, which is why loading parses text and
            // compares with "false".
            RegistryKey key = Registry.CurrentUser.CreateSubKey(strRegistryPath);
            if (key != null)
            {
                key.SetValue(strValueName, value);
                key.Close();
            }
        }



        /*
         * Function            : DoesCurrentUserValueExist
         */
        bool DoesCurrentUserValueExist(string strRegistryPath, string strValueName)
        {
            // A missing key gives false; a missing value comes back as null, whose ToString call
            // throws and is caught, so that also gives false, as does a value whose text is empty.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(strRegistryPath, true);
            if (key == null)
            {
                return false;
            }
            object objValue = key.GetValue(strValueName);
            key.Close();
            try
            {
                return objValue.ToString().Length >0;
            }
            catch (Exception)
            {
                return false;
            }
        }



        /*
         * Function            : DeleteSettingCurrentUser
         */
        bool DeleteSettingCurrentUser(string strRegistryPath, string strValueName)
        {
            // Returns true only when the value existed and was deleted; a missing key, a missing
            // value or a failed delete return false.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(strRegistryPath, true);
            if (key != null)
            {
                Object objValue = key.GetValue(strValueName);
                if (objValue != null)
                {
                    try
                    {
                        key.DeleteValue(strValueName);
                        return true;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                    finally
                    {
                        key.Close();
                    }
                }
                key.Close();
            }
            return false;
        }



        /*
         * Function            : LoadSetting
         *
         * Description         :  Load a string from the registry.
         */
        string LoadSetting(string strRegistryPath, string strValueName)
        {
            // Reads a value as text, returning an empty string when the key or the value is
            // missing. Whenever the key exists, Restore Settings is enabled, even if the value
            // itself is absent.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(strRegistryPath, true);
            if (key == null)
            {
                return "";
            }
            object objValue = key.GetValue(strValueName);
            key.Close();
            try
            {
                x_menuRestoreSettings.IsEnabled = true;
                return objValue.ToString();
            }
            catch (Exception)
            {
            }
            return "";
        }



        /*
         * Function            : DeleteKey
         */
        bool DeleteKey(string strRegistryPath, string strAppName)
        {
            // Deletes the named subkey and everything under it, without failing if it is already
            // gone, and returns true when the parent has no subkeys left, so the caller can remove
            // the parent as well.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(strRegistryPath, true);
            if (key != null)
            {
                key.DeleteSubKeyTree(strAppName, false);
                string[] strNames = key.GetSubKeyNames();
                key.Close();

                if (strNames.Length == 0)
                {
                    return true;
                }
            }
            return false;
        }



        /*
         * Function            : SaveStateSettings
         */
        void SaveStateSettings(string strThemeName = "")
        {
            // After a registry purge this writes nothing, so closing does not recreate the keys.
            if (!m_bSaveSettingsOnExit)
            {
                return;
            }

            // An empty theme name targets the base key; otherwise the theme's subkey, which is
            // created on its first save.
            string strRegPath = (strThemeName.Length == 0) ? WPF_CLOCK_PATH_STRING : WPF_CLOCK_THEMES_PATH_STRING + '\\' + strThemeName;

            SaveSettingCurrentUser(strRegPath, WINDOW_POS_TOP_STRING, Top);
            SaveSettingCurrentUser(strRegPath, WINDOW_POS_LEFT_STRING, Left);
            SaveSettingCurrentUser(strRegPath, ALWAYS_ON_TOP_STRING, x_menuAlwaysOnTop.IsChecked);
            SaveSettingCurrentUser(strRegPath, DRAGGABLE_STRING, x_menuDraggable.IsChecked);
            SaveSettingCurrentUser(strRegPath, MAXIMIZABLE_STRING, x_menuMaximizable.IsChecked);
            SaveSettingCurrentUser(strRegPath, MAXIMIZED_STRING, m_bWindowMaximized);
            SaveSettingCurrentUser(strRegPath, ROUND_BORDER_STRING, x_menuRoundBorder.IsChecked);
            // While maximized the default side is stored instead of the current size; on reload
            // outside translucent mode the window starts at 250, SetAppearance calls SetMaximized,
            // and 250 becomes the size to return to.
            SaveSettingCurrentUser(strRegPath, WINDOW_SIDE_SIZE_STRING, m_bWindowMaximized ? INITIAL_WINDOW_SIZE.ToString() : Width.ToString());
            SaveSettingCurrentUser(strRegPath, SHOW_MOUSE_OVER_STRING, x_menuShowMouseOver.IsChecked);
            SaveSettingCurrentUser(strRegPath, SHOW_TASKBAR_ICON_STRING, ShowInTaskbar);

            SaveSettingCurrentUser(strRegPath, SORT_COLORS_STRING, x_menuSortColorsByName.IsChecked);
            SaveSettingCurrentUser(strRegPath, SHOW_SECONDS_STRING, x_menuShowSecondHand.IsChecked);
            SaveSettingCurrentUser(strRegPath, STEPPED_SECOND_HAND_STRING, x_menuStepSecondHand.IsChecked);
            SaveSettingCurrentUser(strRegPath, SHOW_MINUTE_MARKS_STRING, x_menuShowMinuteMarks.IsChecked);
            SaveSettingCurrentUser(strRegPath, SHOW_HOUR_MARKS_STRING, x_menuShowHourMarks.IsChecked);
            SaveSettingCurrentUser(strRegPath, SHOW_CLOCK_BORDER_STRING, x_menuShowClockOutline.IsChecked);
            SaveSettingCurrentUser(strRegPath, SHOW_TOOLTIP_STRING, x_menuShowTooltip.IsChecked);

            SaveSettingCurrentUser(strRegPath, RESTART_VALUE_STRING, x_menuSystemRestart.IsChecked);
            SaveSettingCurrentUser(strRegPath, RESTART_INTERVAL_VALUE_STRING, m_iRestartInterval);

            SaveSettingCurrentUser(strRegPath, BORDER_THICKNESS_STRING, m_dBorderThickness);
            SaveSettingCurrentUser(strRegPath, CORNER_RADIUS_STRING, m_dCornerRadius);

            // The checked display mode is stored as its EOpacity number, or 0 if none is checked;
            // LoadDisplayMode maps 0 and unknown numbers to Opaque.
            EOpacity eOpacity = EOpacity.OPACITY_UNDEFINED;
            if (x_menuClickThrough.IsChecked)
            {
                eOpacity = EOpacity.OPACITY_CLICK_THROUGH;
            }
            else if (x_menuTransparent.IsChecked)
            {
                eOpacity = EOpacity.OPACITY_TRANSPARENT;
            }
            else if (x_menuTranslucent.IsChecked)
            {
                eOpacity = EOpacity.OPACITY_TRANSLUCENT;
            }
            else if (x_menu25Percent.IsChecked)
            {
                eOpacity = EOpacity.OPACITY_25_PERCENT;
            }
            else if (x_menu50Percent.IsChecked)
            {
                eOpacity = EOpacity.OPACITY_50_PERCENT;
            }
            else if (x_menu75Percent.IsChecked)
            {
                eOpacity = EOpacity.OPACITY_75_PERCENT;
            }
            else if (x_menuOpaque.IsChecked)
            {
                eOpacity = EOpacity.OPACITY_100_PERCENT;
            }
            SaveSettingCurrentUser(strRegPath, DISPLAY_MODE_STRING, (int)eOpacity);


            // Color fields are stored as held, which is the spaced header text for colors picked
            // from the menus.
            SaveSettingCurrentUser(strRegPath, BORDER_COLOR_STRING, m_strBorderColor);
            SaveSettingCurrentUser(strRegPath, BACKGROUND_COLOR_STRING, m_strBackgroundColor);
            SaveSettingCurrentUser(strRegPath, CLOCK_FACE_COLOR_STRING, m_strClockFaceColor);
            SaveSettingCurrentUser(strRegPath, CLOCK_OUTLINE_COLOR_STRING, m_strClockOutlineColor);
            SaveSettingCurrentUser(strRegPath, CLOCK_HAND_OUTLINE_COLOR_STRING, m_strClockHandOutlineColor);
            SaveSettingCurrentUser(strRegPath, HOUR_HAND_COLOR_STRING, m_strHourHandColor);
            SaveSettingCurrentUser(strRegPath, MINUTE_HAND_COLOR_STRING, m_strMinuteHandColor);
            SaveSettingCurrentUser(strRegPath, SECOND_HAND_COLOR_STRING, m_strSecondHandColor);
            SaveSettingCurrentUser(strRegPath, HOUR_MARK_COLOR_STRING, m_strHourMarkColor);
            SaveSettingCurrentUser(strRegPath, MINUTE_MARK_COLOR_STRING, m_strMinuteMarkColor);

            // Face and outline opacity use their own enums in the same way; 0 and unknown numbers
            // are read back as zero opacity.
            EClockOpacity eClock = EClockOpacity.CLOCK_OPACITY_UNDEFINED;
            if (x_menuClockFaceOpacity0.IsChecked)
            {
                eClock = EClockOpacity.CLOCK_OPACITY_0;
            }
            else if (x_menuClockFaceOpacity25.IsChecked)
            {
                eClock = EClockOpacity.CLOCK_OPACITY_25;
            }
            else if (x_menuClockFaceOpacity50.IsChecked)
            {
                eClock = EClockOpacity.CLOCK_OPACITY_50;
            }
            else if (x_menuClockFaceOpacity75.IsChecked)
            {
                eClock = EClockOpacity.CLOCK_OPACITY_75;
            }
            else if (x_menuClockFaceOpacity100.IsChecked)
            {
                eClock = EClockOpacity.CLOCK_OPACITY_100;
            }
            SaveSettingCurrentUser(strRegPath, CLOCK_FACE_OPACITY_STRING, (int)eClock);

            EOutlineOpacity eOutline = EOutlineOpacity.OUTLINE_OPACITY_UNDEFINED;
            if (x_menuClockOutlineOpacity0.IsChecked)
            {
                eOutline = EOutlineOpacity.OUTLINE_OPACITY_0;
            }
            else if (x_menuClockOutlineOpacity25.IsChecked)
            {
                eOutline = EOutlineOpacity.OUTLINE_OPACITY_25;
            }
            else if (x_menuClockOutlineOpacity50.IsChecked)
            {
                eOutline = EOutlineOpacity.OUTLINE_OPACITY_50;
            }
            else if (x_menuClockOutlineOpacity75.IsChecked)
            {
                eOutline = EOutlineOpacity.OUTLINE_OPACITY_75;
            }
            else if (x_menuClockOutlineOpacity100.IsChecked)
            {
                eOutline = EOutlineOpacity.OUTLINE_OPACITY_100;
            }
            SaveSettingCurrentUser(strRegPath, CLOCK_OUTLINE_OPACITY_STRING, (int)eOutline);

            x_menuRestoreSettings.IsEnabled = true;
        }



        /*
         * Function            : LoadStateSettings
         */
        void LoadStateSettings(string strThemeName = "")
        {
            // Same path rule as SaveStateSettings: empty theme name means the base key.
            string strRegPath = (strThemeName.Length == 0) ? WPF_CLOCK_PATH_STRING : WPF_CLOCK_THEMES_PATH_STRING + '\\' + strThemeName;


            // Position is applied before the size, display mode and colors, whose code may look at
            // the window's place on screen.
            string strWindowPosTop  = LoadSetting(strRegPath, WINDOW_POS_TOP_STRING);
            string strWindowPosLeft = LoadSetting(strRegPath, WINDOW_POS_LEFT_STRING);
            LoadWindowPosition(strWindowPosTop, strWindowPosLeft);

            string strAlwaysOnTop = LoadSetting(strRegPath, ALWAYS_ON_TOP_STRING);
            // Boolean values count as true unless empty, "0" or "false" in any case, so a missing
            // value reads as false here.
            x_menuAlwaysOnTop.IsChecked = strAlwaysOnTop != null && strAlwaysOnTop.Length > 0 && strAlwaysOnTop != "0" && (strAlwaysOnTop.ToLower() != "false");
            Topmost = x_menuAlwaysOnTop.IsChecked;


            string strDraggable = LoadSetting(strRegPath, DRAGGABLE_STRING);
            // Draggable, round border and mouse-over default to on when no value is stored.
            x_menuDraggable.IsChecked = (strDraggable != null && strDraggable.Length > 0) ? strDraggable != "0" && (strDraggable.ToLower() != "false") : true;



            string strMaximizable = LoadSetting(strRegPath, MAXIMIZABLE_STRING);
            x_menuMaximizable.IsChecked = strMaximizable != null && strMaximizable.Length > 0 && strMaximizable != "0" && (strMaximizable.ToLower() != "false");

            string strMaximized = LoadSetting(strRegPath, MAXIMIZED_STRING);
            m_bWindowMaximized = strMaximized != null && strMaximized.Length > 0 && strMaximized != "0" && (strMaximized.ToLower() != "false");

            string strRoundBorder = LoadSetting(strRegPath, ROUND_BORDER_STRING);
            x_menuRoundBorder.IsChecked = (strRoundBorder != null && strRoundBorder.Length > 0) ? strRoundBorder != "0" && (strRoundBorder.ToLower() != "false") : true;

            string strShowMouseOver = LoadSetting(strRegPath, SHOW_MOUSE_OVER_STRING);
            x_menuShowMouseOver.IsChecked = (strShowMouseOver != null && strShowMouseOver.Length > 0) ? strShowMouseOver != "0" && (strShowMouseOver.ToLower() != "false") : true;

            string strShowInTaskbar = LoadSetting(strRegPath, SHOW_TASKBAR_ICON_STRING);
            ShowInTaskbar = (strShowInTaskbar != null && strShowInTaskbar.Length > 0 && strShowInTaskbar != "0" && (strShowInTaskbar.ToLower() != "false"));
            x_menuShowTaskbarIcon.Header = ShowInTaskbar ? "Hide Taskbar Icon" : "Show Taskbar Icon";



            string strSortColors = LoadSetting(strRegPath, SORT_COLORS_STRING);
            x_menuSortColorsByName.IsChecked = strSortColors != null && strSortColors.Length > 0 && strSortColors != "0" && (strSortColors.ToLower() != "false");

            string strShowSeconds = LoadSetting(strRegPath, SHOW_SECONDS_STRING);
            // Seconds, minute marks and hour marks keep their current check when nothing is
            // stored.
            if (strShowSeconds != null && strShowSeconds.Length > 0)
            {
                x_menuShowSecondHand.IsChecked = strShowSeconds != "0" && (strShowSeconds.ToLower() != "false");
            }

            string strSteppedSecondHand = LoadSetting(strRegPath, STEPPED_SECOND_HAND_STRING);
            x_menuStepSecondHand.IsChecked = strSteppedSecondHand != null && strSteppedSecondHand.Length > 0 && strSteppedSecondHand != "0" && (strSteppedSecondHand.ToLower() != "false");


            // Visibility is set here from the stepped check only; SetAppearance later also applies
            // the show-seconds check.
            x_pathSecondHandLinear.Visibility = x_menuStepSecondHand.IsChecked ? Visibility.Hidden : Visibility.Visible;
            x_pathSecondHandStepped.Visibility = x_menuStepSecondHand.IsChecked ? Visibility.Visible : Visibility.Hidden;


            string strShowMinuteMarks = LoadSetting(strRegPath, SHOW_MINUTE_MARKS_STRING);
            if (strShowMinuteMarks != null && strShowMinuteMarks.Length > 0)
            {
                x_menuShowMinuteMarks.IsChecked = strShowMinuteMarks != "0" && (strShowMinuteMarks.ToLower() != "false");
            }
            x_pathMinuteMarks.Visibility = x_menuShowMinuteMarks.IsChecked ? Visibility.Visible : Visibility.Hidden;


            string strShowHourMarks = LoadSetting(strRegPath, SHOW_HOUR_MARKS_STRING);
            if (strShowHourMarks != null && strShowHourMarks.Length > 0)
            {
                x_menuShowHourMarks.IsChecked = strShowHourMarks != "0" && (strShowHourMarks.ToLower() != "false");
            }
            x_pathHourMarks.Visibility = x_menuShowHourMarks.IsChecked ? Visibility.Visible : Visibility.Hidden;

            string strShowClockOutline = LoadSetting(strRegPath, SHOW_CLOCK_BORDER_STRING);
            x_menuShowClockOutline.IsChecked = strShowClockOutline != null && strShowClockOutline.Length > 0 && strShowClockOutline != "0" && (strShowClockOutline.ToLower() != "false");

            x_elpsClockFaceOutline.Visibility = x_menuShowClockOutline.IsChecked ? Visibility.Visible : Visibility.Hidden;

            string strShowTooltip = LoadSetting(strRegPath, SHOW_TOOLTIP_STRING);
            x_menuShowTooltip.IsChecked = strShowTooltip != null && strShowTooltip.Length > 0 && strShowTooltip != "0" && (strShowTooltip.ToLower() != "false");


            string strSystemRestart = LoadSetting(strRegPath, RESTART_VALUE_STRING);
            x_menuSystemRestart.IsChecked = strSystemRestart != null && strSystemRestart.Length > 0 && strSystemRestart != "0" && (strSystemRestart.ToLower() != "false");

            string strRestartInterval = LoadSetting(strRegPath, RESTART_INTERVAL_VALUE_STRING);
            // Loading the interval also sets the matching restart menu check.
            LoadRestartInterval(strRestartInterval);

            string strBorderThickness = LoadSetting(strRegPath, BORDER_THICKNESS_STRING);
            LoadBorderThickness(strBorderThickness);

            string strCornerRadius  = LoadSetting(strRegPath, CORNER_RADIUS_STRING);
            LoadCornerRadius(strCornerRadius);

            string strDisplayMode   = LoadSetting(strRegPath, DISPLAY_MODE_STRING);
            // Display mode is loaded before the size and before the background color, whose loader
            // calls SetAppearance with that mode.
            LoadDisplayMode(strDisplayMode);

            string strWindowSideSize= LoadSetting(strRegPath, WINDOW_SIDE_SIZE_STRING);
            LoadWindowSideSize(strWindowSideSize);


            string strClockFaceOpacity = LoadSetting(strRegPath, CLOCK_FACE_OPACITY_STRING);
            LoadClockFaceOpacity(strClockFaceOpacity);

            string strClockOutlineOpacity = LoadSetting(strRegPath, CLOCK_OUTLINE_OPACITY_STRING);
            LoadClockOutlineOpacity(strClockOutlineOpacity);

            // Each color follows one pattern: take the stored name, apply it, and empty the field
            // if the name could not be turned into a brush, so the fallback color is not saved
            // under that name. Only the background uses the name "White" instead of an empty
            // field.
            string strBorderColor = LoadSetting(strRegPath, BORDER_COLOR_STRING);
            if (strBorderColor != null && strBorderColor.Length > 0)
            {
                m_strBorderColor = strBorderColor;
            }
            else
            {
                m_strBorderColor = "";
            }
            if (!LoadBorderColor(m_strBorderColor))
            {
                m_strBorderColor = "";
            }


            string strBackgroundColor = LoadSetting(strRegPath, BACKGROUND_COLOR_STRING);
            if (strBackgroundColor != null && strBackgroundColor.Length > 0)
            {
                m_strBackgroundColor = strBackgroundColor;
            }
            else
            {
                m_strBackgroundColor = "White";
            }
            // LoadBackgroundColor ends by calling SetAppearance, so opacity, glass, maximize and
            // round border are applied here with the values loaded above.
            if (!LoadBackgroundColor(m_strBackgroundColor))
            {
                m_strBackgroundColor = "White";
            }


            string strClockFaceColor = LoadSetting(strRegPath, CLOCK_FACE_COLOR_STRING);
            if (strClockFaceColor != null && strClockFaceColor.Length > 0)
            {
                m_strClockFaceColor = strClockFaceColor;
            }
            else
            {
                m_strClockFaceColor = "";
            }
            if (!LoadClockFaceColor(m_strClockFaceColor))
            {
                m_strClockFaceColor = "";
            }


            string strClockOutlineColor = LoadSetting(strRegPath, CLOCK_OUTLINE_COLOR_STRING);
            if (strClockOutlineColor != null && strClockOutlineColor.Length > 0)
            {
                m_strClockOutlineColor = strClockOutlineColor;
            }
            else
            {
                m_strClockOutlineColor = "";
            }
            if (!LoadClockOutlineColor(m_strClockOutlineColor))
            {
                m_strClockOutlineColor = "";
            }


            string strClockHandOutlineColor = LoadSetting(strRegPath, CLOCK_HAND_OUTLINE_COLOR_STRING);
            if (strClockHandOutlineColor != null && strClockHandOutlineColor.Length > 0)
            {
                m_strClockHandOutlineColor = strClockHandOutlineColor;
            }
            else
            {
                m_strClockHandOutlineColor = "";
            }
            if (!LoadClockHandOutlineColor(m_strClockHandOutlineColor))
            {
                m_strClockHandOutlineColor = "";
            }


            string strHourHandColor = LoadSetting(strRegPath, HOUR_HAND_COLOR_STRING);
            if (strHourHandColor != null && strHourHandColor.Length > 0)
            {
                m_strHourHandColor = strHourHandColor;
            }
            else
            {
                m_strHourHandColor = "";
            }
            if (!LoadHourHandColor(m_strHourHandColor))
            {
                m_strHourHandColor = "";
            }


            string strMinuteHandColor = LoadSetting(strRegPath, MINUTE_HAND_COLOR_STRING);
            if (strMinuteHandColor != null && strMinuteHandColor.Length > 0)
            {
                m_strMinuteHandColor = strMinuteHandColor;
            }
            else
            {
                m_strMinuteHandColor = "";
            }
            if (!LoadMinuteHandColor(m_strMinuteHandColor))
            {
                m_strMinuteHandColor = "";
            }


            string strSecondHandColor = LoadSetting(strRegPath, SECOND_HAND_COLOR_STRING);
            if (strSecondHandColor != null && strSecondHandColor.Length > 0)
            {
                m_strSecondHandColor = strSecondHandColor;
            }
            else
            {
                m_strSecondHandColor = "";
            }
            if (!LoadSecondHandColor(m_strSecondHandColor))
            {
                m_strSecondHandColor = "";
            }


            string strHourMarkColor = LoadSetting(strRegPath, HOUR_MARK_COLOR_STRING);
            if (strHourMarkColor != null && strHourMarkColor.Length > 0)
            {
                m_strHourMarkColor = strHourMarkColor;
            }
            else
            {
                m_strHourMarkColor = "";
            }
            if (!LoadHourMarkColor(m_strHourMarkColor))
            {
                m_strHourMarkColor = "";
            }


            string strMinuteMarkColor = LoadSetting(strRegPath, MINUTE_MARK_COLOR_STRING);
            if (strMinuteMarkColor != null && strMinuteMarkColor.Length > 0)
            {
                m_strMinuteMarkColor = strMinuteMarkColor;
            }
            else
            {
                m_strMinuteMarkColor = "";
            }
            if (!LoadMinuteMarkColor(m_strMinuteMarkColor))
            {
                m_strMinuteMarkColor = "";
            }

            // Shows the menu set matching the loaded sort order and refreshes enabled states.
            SetSortColors();
        }



        /*
         * Function            : LoadWindowPosition
         */
        void LoadWindowPosition(string strWindowPosTop, string strWindowPosLeft)
        {
            // Both coordinates must be present and parse in the current culture, or the position
            // is left as it is; no check against the screens happens here.
            if ((strWindowPosTop != null) && (strWindowPosTop.Length > 0) && (strWindowPosLeft != null) && (strWindowPosLeft.Length > 0))
            {
                double dWindowTop   = 0;
                double dWindowLeft  = 0;

                bool bOkTop;
                bool bOkLeft;

                try
                {
                    dWindowTop = Convert.ToDouble(strWindowPosTop);
                    dWindowLeft = Convert.ToDouble(strWindowPosLeft);
                    bOkTop = true;
                    bOkLeft = true;
                }
                catch
                {
                    bOkTop = false;
                    bOkLeft = false;
                }
                if (bOkTop && bOkLeft)
                {
                    Top = dWindowTop;
                    Left = dWindowLeft;
                }
            }
        }



        /*
         * Function            : LoadWindowSideSize
         */
        void LoadWindowSideSize(string strWindowSideSize)
        {
            // Applies one side length to both width and height, keeping the window square; a
            // missing or unparseable value gives INITIAL_WINDOW_SIZE.
            double dWindowSideSize = INITIAL_WINDOW_SIZE;
            if ((strWindowSideSize != null) && (strWindowSideSize.Length > 0))
            {
                bool bOk;
                try
                {
                    dWindowSideSize = Convert.ToDouble(strWindowSideSize);
                    bOk = true;
                }
                catch
                {
                    bOk = false;
                }
                Width   = bOk ? dWindowSideSize : INITIAL_WINDOW_SIZE;
                Height  = bOk ? dWindowSideSize : INITIAL_WINDOW_SIZE;
            }
            else
            {
                Width  = INITIAL_WINDOW_SIZE;
                Height = INITIAL_WINDOW_SIZE;
            }
        }



        /*
         * Function            : LoadBorderThickness
         */
        void LoadBorderThickness(string strBorderThickness)
        {
            // Missing or unparseable text gives DEFAULT_BORDER_THICKNESS; a parsed number is used
            // without a range check and then applied by SetThickness.
            if ((strBorderThickness != null) && (strBorderThickness.Length > 0))
            {
                bool bOk;
                try
                {
                    m_dBorderThickness = Convert.ToDouble(strBorderThickness);
                    bOk = true;
                }
                catch
                {
                    bOk = false;
                }
                if (!bOk)
                {
                    m_dBorderThickness = DEFAULT_BORDER_THICKNESS;
                }
            }
            else
            {
                m_dBorderThickness = DEFAULT_BORDER_THICKNESS;
            }
            SetThickness();
        }



        /*
         * Function            : LoadCornerRadius
         */
        void LoadCornerRadius(string strCornerRadius)
        {
            // Missing or unparseable text gives DEFAULT_CORNER_RADIUS; a parsed number is used
            // without a range check and then applied by SetCornerRadius.
            if ((strCornerRadius != null) && (strCornerRadius.Length > 0))
            {
                bool bOk;
                try
                {
                    m_dCornerRadius = Convert.ToDouble(strCornerRadius);
                    bOk = true;
                }
                catch
                {
                    bOk = false;
                }
                if (!bOk)
                {
                    m_dCornerRadius = DEFAULT_CORNER_RADIUS;
                }
            }
            else
            {
                m_dCornerRadius = DEFAULT_CORNER_RADIUS;
            }
            SetCornerRadius();
        }



        /*
         * Function            : LoadRestartInterval
         */
        void LoadRestartInterval(string strRestartInterval)
        {
            // Only 3, 4, 6 and 12 select an interval; any other number, text outside the Int16
            // range, or unparseable or missing text ends as No Restart, which sets the interval to
            // 0. "6" checks Every 6 Hours; "5" gives No Restart.
            if ((strRestartInterval != null) && (strRestartInterval.Length > 0))
            {
                bool bOk;
                try
                {
                    m_iRestartInterval = Convert.ToInt16(strRestartInterval);
                    bOk = true;
                }
                catch
                {
                    bOk = false;
                }
                if (!bOk)
                {
                    m_iRestartInterval = 0;
                }
            }
            else
            {
                SetRestartIntervalMenuExclusive(x_menuNoRestart);
            }


            if (m_iRestartInterval == 3)
            {
                SetRestartIntervalMenuExclusive(x_menuEvery3Hours);
            }
            else if (m_iRestartInterval == 4)
            {
                SetRestartIntervalMenuExclusive(x_menuEvery4Hours);
            }
            else if (m_iRestartInterval == 6)
            {
                SetRestartIntervalMenuExclusive(x_menuEvery6Hours);
            }
            else if (m_iRestartInterval == 12)
            {
                SetRestartIntervalMenuExclusive(x_menuEvery12Hours);
            }
            else
            {
                SetRestartIntervalMenuExclusive(x_menuNoRestart);
            }
        }



        /*
         * Function            : LoadDisplayMode
         */
        void LoadDisplayMode(string strDisplayMode)
        {
            // Numbers follow EOpacity; 0, unknown numbers, unparseable text and a missing value
            // all select Opaque. A stored Translucent mode falls back to Transparent where glass
            // is not allowed, inside SetDisplayMenuExclusive.
            if ((strDisplayMode != null) && (strDisplayMode.Length > 0))
            {
                EOpacity eDisplayMode = EOpacity.OPACITY_UNDEFINED;
                try
                {
                    eDisplayMode = (EOpacity)Convert.ToInt32(strDisplayMode);
                    if (eDisplayMode == EOpacity.OPACITY_CLICK_THROUGH)
                    {
                        SetDisplayMenuExclusive(x_menuClickThrough);
                    }
                    else if (eDisplayMode == EOpacity.OPACITY_TRANSPARENT)
                    {
                        SetDisplayMenuExclusive(x_menuTransparent);
                    }
                    else if (eDisplayMode == EOpacity.OPACITY_TRANSLUCENT)
                    {
                        SetDisplayMenuExclusive(x_menuTranslucent);
                    }
                    else if (eDisplayMode == EOpacity.OPACITY_25_PERCENT)
                    {
                        SetDisplayMenuExclusive(x_menu25Percent);
                    }
                    else if (eDisplayMode == EOpacity.OPACITY_50_PERCENT)
                    {
                        SetDisplayMenuExclusive(x_menu50Percent);
                    }
                    else if (eDisplayMode == EOpacity.OPACITY_75_PERCENT)
                    {
                        SetDisplayMenuExclusive(x_menu75Percent);
                    }
                    else if (eDisplayMode == EOpacity.OPACITY_100_PERCENT)
                    {
                        SetDisplayMenuExclusive(x_menuOpaque);
                    }
                    else
                    {
                        SetDisplayMenuExclusive(x_menuOpaque);
                    }
                }
                catch
                {
                    SetDisplayMenuExclusive(x_menuOpaque);
                }
            }
            else
            {
                SetDisplayMenuExclusive(x_menuOpaque);
            }
        }



        /*
         * Function            : LoadClockFaceOpacity
         */
        void LoadClockFaceOpacity(string strClockOpacity)
        {
            // Stored values follow EClockOpacity; anything else, including a missing value,
            // selects 0%, which makes the face fill invisible.
            if ((strClockOpacity != null) && (strClockOpacity.Length > 0))
            {
                EClockOpacity eOpacity = EClockOpacity.CLOCK_OPACITY_UNDEFINED;
                try
                {
                    eOpacity = (EClockOpacity)Convert.ToInt32(strClockOpacity);
                    if (eOpacity == EClockOpacity.CLOCK_OPACITY_0)
                    {
                        SetClockFaceOpacityMenuExclusive(x_menuClockFaceOpacity0);
                    }
                    else if (eOpacity == EClockOpacity.CLOCK_OPACITY_25)
                    {
                        SetClockFaceOpacityMenuExclusive(x_menuClockFaceOpacity25);
                    }
                    else if (eOpacity == EClockOpacity.CLOCK_OPACITY_50)
                    {
                        SetClockFaceOpacityMenuExclusive(x_menuClockFaceOpacity50);
                    }
                    else if (eOpacity == EClockOpacity.CLOCK_OPACITY_75)
                    {
                        SetClockFaceOpacityMenuExclusive(x_menuClockFaceOpacity75);
                    }
                    else if (eOpacity == EClockOpacity.CLOCK_OPACITY_100)
                    {
                        SetClockFaceOpacityMenuExclusive(x_menuClockFaceOpacity100);
                    }
                    else
                    {
                        SetClockFaceOpacityMenuExclusive(x_menuClockFaceOpacity0);
                    }
                }
                catch
                {
                    SetClockFaceOpacityMenuExclusive(x_menuClockFaceOpacity0);
                }
            }
            else
            {
                SetClockFaceOpacityMenuExclusive(x_menuClockFaceOpacity0);
            }

        }



        /*
         * Function            : LoadClockOutlineOpacity
         */
        void LoadClockOutlineOpacity(string strOutlineOpacity)
        {
            // Same rules with EOutlineOpacity, so a missing value makes the outline fully
            // transparent. The final SyncMenuItems updates the outline color menus, which depend
            // on these checks.
            if ((strOutlineOpacity != null) && (strOutlineOpacity.Length > 0))
            {
                EOutlineOpacity eOpacity = EOutlineOpacity.OUTLINE_OPACITY_UNDEFINED;
                try
                {
                    eOpacity = (EOutlineOpacity)Convert.ToInt32(strOutlineOpacity);
                    if (eOpacity == EOutlineOpacity.OUTLINE_OPACITY_0)
                    {
                        SetClockOutlineOpacityMenuExclusive(x_menuClockOutlineOpacity0);
                    }
                    else if (eOpacity == EOutlineOpacity.OUTLINE_OPACITY_25)
                    {
                        SetClockOutlineOpacityMenuExclusive(x_menuClockOutlineOpacity25);
                    }
                    else if (eOpacity == EOutlineOpacity.OUTLINE_OPACITY_50)
                    {
                        SetClockOutlineOpacityMenuExclusive(x_menuClockOutlineOpacity50);
                    }
                    else if (eOpacity == EOutlineOpacity.OUTLINE_OPACITY_75)
                    {
                        SetClockOutlineOpacityMenuExclusive(x_menuClockOutlineOpacity75);
                    }
                    else if (eOpacity == EOutlineOpacity.OUTLINE_OPACITY_100)
                    {
                        SetClockOutlineOpacityMenuExclusive(x_menuClockOutlineOpacity100);
                    }
                    else
                    {
                        SetClockOutlineOpacityMenuExclusive(x_menuClockOutlineOpacity0);
                    }
                }
                catch
                {
                    SetClockOutlineOpacityMenuExclusive(x_menuClockOutlineOpacity0);
                }
            }
            else
            {
                SetClockOutlineOpacityMenuExclusive(x_menuClockOutlineOpacity0);
            }
            SyncMenuItems();
        }



        /*
         * Function            : LoadBorderColor
         */
        bool LoadBorderColor(string strBorderColor)
        {
            // Each Load*Color method converts the name, after CleanString, with the WPF brush
            // converter; on failure it applies a preset fallback color and returns false. It then
            // checks the items whose header equals the spaced name in both menu sets. The border
            // falls back to Black.
            Brush brush;

            bool bSuccess = true;
            try
            {
                string strClean = CleanString(strBorderColor);
                brush = (Brush)System.ComponentModel.TypeDescriptor.GetConverter(typeof(Brush)).ConvertFromInvariantString(strClean);
            }
            catch (Exception)
            {
                strBorderColor = "Black";
                brush = (Brush)System.ComponentModel.TypeDescriptor.GetConverter(typeof(Brush)).ConvertFromInvariantString(strBorderColor);
                bSuccess = false;
            }
            x_brdrMain.BorderBrush = brush;

            // InsertSpaces leaves an already spaced header name unchanged, so names saved from
            // menu picks and raw brush names both match headers.
            string color = InsertSpaces(strBorderColor);
            foreach (MenuItem itm in x_menuBorderColorAlpha.Items)
            {
                itm.IsChecked = color.CompareTo(itm.Header) == 0;
            }
            foreach (MenuItem itm in x_menuBorderColorHSI.Items)
            {
                itm.IsChecked = color.CompareTo(itm.Header) == 0;
            }
            return bSuccess;
        }



        /*
         * Function            : LoadBackgroundColor
         */
        bool LoadBackgroundColor(string strBackgroundColor)
        {
            // Falls back to White. Besides setting the background, it rebuilds m_scbOpaque from
            // the color and calls SetAppearance, which puts the opaque brush back with the current
            // mode's opacity.
            SolidColorBrush scb;

            bool bSuccess = true;
            try
            {
                string strClean = CleanString(strBackgroundColor);
                scb = (SolidColorBrush)System.ComponentModel.TypeDescriptor.GetConverter(typeof(System.Windows.Media.Brush)).ConvertFromInvariantString(strClean);
            }
            catch (Exception)
            {
                strBackgroundColor = "White";
                scb = (SolidColorBrush)System.ComponentModel.TypeDescriptor.GetConverter(typeof(System.Windows.Media.Brush)).ConvertFromInvariantString(strBackgroundColor);
                bSuccess = false;
            }
            x_brdrMain.Background = scb;
            Color c = scb.Color;
            m_scbOpaque = new SolidColorBrush(Color.FromArgb(255, c.R, c.G, c.B));


            string color = InsertSpaces(strBackgroundColor);
            foreach (MenuItem itm in x_menuBackgroundColorAlpha.Items)
            {
                itm.IsChecked = color.CompareTo(itm.Header) == 0;
            }
            foreach (MenuItem itm in x_menuBackgroundColorHSI.Items)
            {
                itm.IsChecked = color.CompareTo(itm.Header) == 0;
            }
            SetAppearance();
            return bSuccess;
        }



        /*
         * Function            : LoadClockFaceColor
         */
        bool LoadClockFaceColor(string strClockFaceColor)
        {
            // Falls back to Transparent, so the face fill shows nothing.
            Brush brush;


            bool bSuccess = true;
            try
            {
                string strClean = CleanString(strClockFaceColor);
                brush = (Brush)System.ComponentModel.TypeDescriptor.GetConverter(typeof(Brush)).ConvertFromInvariantString(strClean);
            }
            catch (Exception)
            {
                strClockFaceColor = "Transparent";
                brush = (Brush)System.ComponentModel.TypeDescriptor.GetConverter(typeof(Brush)).ConvertFromInvariantString(strClockFaceColor);
                bSuccess = false;
            }
            x_elpsClockFace.Fill = brush;

            string color = InsertSpaces(strClockFaceColor);
            foreach (MenuItem itm in x_menuClockFaceColorAlpha.Items)
            {
                itm.IsChecked = color.CompareTo(itm.Header) == 0;
            }
            foreach (MenuItem itm in x_menuClockFaceColorHSI.Items)
            {
                itm.IsChecked = color.CompareTo(itm.Header) == 0;
            }
            return bSuccess;
        }



        /*
         * Function            : LoadClockOutlineColor
         */
        bool LoadClockOutlineColor(string strClockOutlineColor)
        {
            // Strokes the outline ellipse; falls back to Black.
            Brush brush;

            bool bSuccess = true;
            try
            {
                string strClean = CleanString(strClockOutlineColor);
                brush = (Brush)System.ComponentModel.TypeDescriptor.GetConverter(typeof(Brush)).ConvertFromInvariantString(strClean);
            }
            catch (Exception)
            {
                strClockOutlineColor = "Black";
                brush = (Brush)System.ComponentModel.TypeDescriptor.GetConverter(typeof(Brush)).ConvertFromInvariantString(strClockOutlineColor);
                bSuccess = false;
            }
            x_elpsClockFaceOutline.Stroke = brush;

            string color = InsertSpaces(strClockOutlineColor);
            foreach (MenuItem itm in x_menuClockOutlineColorAlpha.Items)
            {
                itm.IsChecked = color.CompareTo(itm.Header) == 0;
            }
            foreach (MenuItem itm in x_menuClockOutlineColorHSI.Items)
            {
                itm.IsChecked = color.CompareTo(itm.Header) == 0;
            }
            return bSuccess;
        }



        /*
         * Function            : LoadClockHandOutlineColor
         */
        bool LoadClockHandOutlineColor(string strClockHandOutlineColor)
        {
            // One color outlines both the hour and the minute hand; the second hand uses its own
            // color. Falls back to Black.
            Brush brush;

            bool bSuccess = true;
            try
            {
                string strClean = CleanString(strClockHandOutlineColor);
                brush = (Brush)System.ComponentModel.TypeDescriptor.GetConverter(typeof(Brush)).ConvertFromInvariantString(strClean);
            }
            catch (Exception)
            {
                strClockHandOutlineColor = "Black";
                brush = (Brush)System.ComponentModel.TypeDescriptor.GetConverter(typeof(Brush)).ConvertFromInvariantString(strClockHandOutlineColor);
                bSuccess = false;
            }
            x_pathHourHand.Stroke = brush;
            x_pathMinuteHand.Stroke = brush;

            string color = InsertSpaces(strClockHandOutlineColor);
            foreach (MenuItem itm in x_menuClockHandOutlineColorAlpha.Items)
            {
                itm.IsChecked = color.CompareTo(itm.Header) == 0;
            }
            foreach (MenuItem itm in x_menuClockHandOutlineColorHSI.Items)
            {
                itm.IsChecked = color.CompareTo(itm.Header) == 0;
            }
            return bSuccess;
        }



        /*
         * Function            : LoadHourHandColor
         */
        bool LoadHourHandColor(string strHourHandColor)
        {
            // Fills the hour hand; falls back to DarkGray.
            Brush brush;

            bool bSuccess = true;
            try
            {
                string strClean = CleanString(strHourHandColor);
                brush = (Brush)System.ComponentModel.TypeDescriptor.GetConverter(typeof(Brush)).ConvertFromInvariantString(strClean);
            }
            catch (Exception)
            {
                strHourHandColor = "DarkGray";
                brush = (Brush)System.ComponentModel.TypeDescriptor.GetConverter(typeof(Brush)).ConvertFromInvariantString(strHourHandColor);
                bSuccess = false;
            }
            x_pathHourHand.Fill = brush;


            string color = InsertSpaces(strHourHandColor);
            foreach (MenuItem itm in x_menuHourHandColorAlpha.Items)
            {
                itm.IsChecked = color.CompareTo(itm.Header) == 0;
            }
            foreach (MenuItem itm in x_menuHourHandColorHSI.Items)
            {
                itm.IsChecked = color.CompareTo(itm.Header) == 0;
            }
            return bSuccess;
        }



        /*
         * Function            : LoadMinuteHandColor
         */
        bool LoadMinuteHandColor(string strMinuteHandColor)
        {
            // Fills the minute hand; falls back to LightGray.
            Brush brush;

            bool bSuccess = true;
            try
            {
                string strClean = CleanString(strMinuteHandColor);
                brush = (Brush)System.ComponentModel.TypeDescriptor.GetConverter(typeof(Brush)).ConvertFromInvariantString(strClean);
            }
            catch (Exception)
            {
                strMinuteHandColor = "LightGray";
                brush = (Brush)System.ComponentModel.TypeDescriptor.GetConverter(typeof(Brush)).ConvertFromInvariantString(strMinuteHandColor);
                bSuccess = false;
            }
            x_pathMinuteHand.Fill = brush;


            string color = InsertSpaces(strMinuteHandColor);
            foreach (MenuItem itm in x_menuMinuteHandColorAlpha.Items)
            {
                itm.IsChecked = color.CompareTo(itm.Header) == 0;
            }
            foreach (MenuItem itm in x_menuMinuteHandColorHSI.Items)
            {
                itm.IsChecked = color.CompareTo(itm.Header) == 0;
            }
            return bSuccess;
        }



        /*
         * Function            : LoadSecondHandColor
         */
        bool LoadSecondHandColor(string strSecondHandColor)
        {
            // Strokes both second-hand paths, linear and stepped, so switching between them keeps
            // the color; falls back to Black.
            Brush brush;


            bool bSuccess = true;
            try
            {
                string strClean = CleanString(strSecondHandColor);
                brush = (Brush)System.ComponentModel.TypeDescriptor.GetConverter(typeof(Brush)).ConvertFromInvariantString(strClean);
            }
            catch (Exception)
            {
                strSecondHandColor = "Black";
                brush = (Brush)System.ComponentModel.TypeDescriptor.GetConverter(typeof(Brush)).ConvertFromInvariantString(strSecondHandColor);
                bSuccess = false;
            }
            x_pathSecondHandLinear.Stroke = brush;
            x_pathSecondHandStepped.Stroke = brush;

            string color = InsertSpaces(strSecondHandColor);
            foreach (MenuItem itm in x_menuSecondHandColorAlpha.Items)
            {
                itm.IsChecked = color.CompareTo(itm.Header) == 0;
            }
            foreach (MenuItem itm in x_menuSecondHandColorHSI.Items)
            {
                itm.IsChecked = color.CompareTo(itm.Header) == 0;
            }
            return bSuccess;
        }



        /*
         * Function            : LoadHourMarkColor
         */
        bool LoadHourMarkColor(string strHourMarkColor)
        {
            // Strokes the hour marks; falls back to Black.
            Brush brush;

            bool bSuccess = true;
            try
            {
                string strClean = CleanString(strHourMarkColor);
                brush = (Brush)System.ComponentModel.TypeDescriptor.GetConverter(typeof(Brush)).ConvertFromInvariantString(strClean);
            }
            catch (Exception)
            {
                strHourMarkColor = "Black";
                brush = (Brush)System.ComponentModel.TypeDescriptor.GetConverter(typeof(Brush)).ConvertFromInvariantString(strHourMarkColor);
                bSuccess = false;
            }
            x_pathHourMarks.Stroke = brush;


            string color = InsertSpaces(strHourMarkColor);
            foreach (MenuItem itm in x_menuHourMarkColorAlpha.Items)
            {
                itm.IsChecked = color.CompareTo(itm.Header) == 0;
            }
            foreach (MenuItem itm in x_menuHourMarkColorHSI.Items)
            {
                itm.IsChecked = color.CompareTo(itm.Header) == 0;
            }
            return bSuccess;
        }



        /*
         * Function            : LoadMinuteMarkColor
         */
        bool LoadMinuteMarkColor(string strMinuteMarkColor)
        {
            // Strokes the minute marks; falls back to Black. The result is cast to
            // SolidColorBrush, and a failed cast is caught like a failed conversion.
            SolidColorBrush brush;

            bool bSuccess = true;
            try
            {
                string strClean = CleanString(strMinuteMarkColor);
                brush = (SolidColorBrush)System.ComponentModel.TypeDescriptor.GetConverter(typeof(Brush)).ConvertFromInvariantString(strClean);
            }
            catch (Exception)
            {
                strMinuteMarkColor = "Black";
                brush = (SolidColorBrush)System.ComponentModel.TypeDescriptor.GetConverter(typeof(Brush)).ConvertFromInvariantString(strMinuteMarkColor);
                bSuccess = false;
            }
            x_pathMinuteMarks.Stroke = brush;


            string color = InsertSpaces(strMinuteMarkColor);
            foreach (MenuItem itm in x_menuMinuteMarkColorAlpha.Items)
            {
                itm.IsChecked = color.CompareTo(itm.Header) == 0;
            }
            foreach (MenuItem itm in x_menuMinuteMarkColorHSI.Items)
            {
                itm.IsChecked = color.CompareTo(itm.Header) == 0;
            }
            return bSuccess;
        }



        /*
         * Function            : UpdateChangedState
         */
        void UpdateChangedState(bool bEnable = false)
        {
            // The parameters here and in the two helpers are ignored: every call enables Add
            // Theme, Save Settings, Save and Close and Restore Settings, and enables Save and
            // Restore Theme whenever a theme is active.
            UpdateThemeMenu(true);
            UpdateSettingsMenu(true, true);
        }



        /*
         * Function            : UpdateThemeMenu
         */
        void UpdateThemeMenu(bool bEnable = false)
        {
            // Add Theme is always enabled here; saving or restoring a theme needs an active theme.
            x_menuAddTheme.IsEnabled                   = true;
            x_menuSaveTheme.IsEnabled                  = m_strActiveTheme.Length > 0;
            x_menuRestoreTheme.IsEnabled               = m_strActiveTheme.Length > 0;
        }



        /*
         * Function            : UpdateSettingsMenu
         */
        void UpdateSettingsMenu(bool bEnableSave = false, bool bEnableRestore = false)
        {
            x_menuSaveSettings.IsEnabled               = true;
            x_menuSaveAndClose.IsEnabled               = true;
            x_menuRestoreSettings.IsEnabled            = true;
        }



        /*
         * Function            : EnumerateThemes
         */
        void EnumerateThemes()
        {
            // Opens the themes key read-only; without it there are no themes and both theme menus
            // keep their initial state.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(WPF_CLOCK_THEMES_PATH_STRING);
            if (key == null)
            {
                return;
            }
            string[] strNames = key.GetSubKeyNames();    
            key.Close();
            MenuItem itm;
            // Each theme gets two items with the same header, one to load and one to delete; later
            // code finds a theme's items by comparing headers, so headers must stay equal to the
            // subkey names.
            foreach (string strTheme in strNames)
            {
                itm = new MenuItem();
                itm.Header = strTheme;
                itm.Click += OnLoadTheme;
                x_menuLoadThemes.Items.Add(itm);


                itm = new MenuItem();
                itm.Header = strTheme;
                itm.Click += OnDeleteTheme;
                x_menuDeleteThemes.Items.Add(itm);
            }
            x_menuLoadThemes.IsEnabled = x_menuLoadThemes.Items.Count > 0;
            x_menuDeleteThemes.IsEnabled = x_menuDeleteThemes.Items.Count > 0;
        }



        /*
         * Function            : OnLoadTheme
         */
        void OnLoadTheme(object sender, RoutedEventArgs e)
        {
            // The theme is loaded only if a delete-menu item with the same header exists, which
            // confirms the theme is still listed.
            MenuItem itm = (MenuItem)sender;
            string strTheme = itm.Header.ToString();
            Console.WriteLine("OnLoadTheme ("  + strTheme  + ")");

            foreach (MenuItem mi in x_menuDeleteThemes.Items)
            {
                mi.IsChecked = strTheme.CompareTo(mi.Header) == 0;
                if (mi.IsChecked)
                {
                    LoadStateSettings(strTheme);
                    SetThemeExclusive(strTheme);
                }
            }
            // Theme and settings menus are refreshed, and SetThemeExclusive runs once more, which
            // makes the name active even if no item matched.
            UpdateThemeMenu();
            UpdateSettingsMenu(true, true);
            SetThemeExclusive(strTheme);
        }



        /*
         * Function            : OnAddTheme
         */
        void OnAddTheme(object sender, RoutedEventArgs e)
        {
            string strName = "";


            // Dialog placement: below the clock when the clock is near the top, e.g. Top 100 and
            // Height 250 give 100 < 450 and the dialog at 450; otherwise at (Top - Height) / 2,
            // e.g. Top 800 gives 275. KeepWindowOnOneScreen then keeps it on the clock's monitor.
            CThemeNameBox wndThemeNameBox = new CThemeNameBox(strName);
            wndThemeNameBox.Left = Left;
            if (Top < (Height + 200))
            {
                wndThemeNameBox.Top = Top + Height + 100;
            }
            else
            {
                wndThemeNameBox.Top = (Top - Height) / 2;
            }
            KeepWindowOnOneScreen(wndThemeNameBox);


            bool? bResult = wndThemeNameBox.ShowDialog();
            // Cancel, or OK with an empty name, leaves everything unchanged.
            if (bResult == true)
            {
                strName = wndThemeNameBox.ThemeName;
                if (strName.Length == 0)
                {
                    MessageBox.Show("A name is required for the theme to be saved.", "WpfAnalogClock v" + m_strAssemblyVersion, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            else
            {
                return;
            }


            // Names are compared case-sensitively with the existing headers, and a duplicate is
            // refused before anything is written.
            foreach (MenuItem mi in x_menuDeleteThemes.Items)
            {
                mi.IsChecked = strName.CompareTo(mi.Header) == 0;
                if (mi.IsChecked)
                {
                    MessageBox.Show("The name \"" + strName + "\"\n is already in use.\nPlease use a different name.", "WpfAnalogClock v" + m_strAssemblyVersion, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }



            // The current state is saved under the new theme's subkey before its menu items are
            // added and it becomes the active theme.
            SaveStateSettings(strName);


            MenuItem itm;

            itm = new MenuItem();
            itm.Header = strName;
            itm.Click += OnLoadTheme;
            x_menuLoadThemes.Items.Add(itm);

            itm = new MenuItem();
            itm.Header = strName;
            itm.Click += OnDeleteTheme;
            x_menuDeleteThemes.Items.Add(itm);


            UpdateThemeMenu();
            SetThemeExclusive(strName);

            x_menuLoadThemes.IsEnabled = x_menuLoadThemes.Items.Count > 0;
            x_menuDeleteThemes.IsEnabled = x_menuDeleteThemes.Items.Count > 0;
        }



        /*
         * Function            : OnSaveTheme
         */
        void OnSaveTheme(object sender, RoutedEventArgs e)
        {
            // Writes the current state to the active theme's subkey, or to the base key when no
            // theme is active.
            SaveStateSettings(m_strActiveTheme);
            UpdateThemeMenu();
        }



        /*
         * Function            : OnRestoreTheme
         */
        void OnRestoreTheme(object sender, RoutedEventArgs e)
        {
            // Reloads the active theme's saved values, discarding unsaved changes.
            LoadStateSettings(m_strActiveTheme);

            UpdateThemeMenu();
            UpdateSettingsMenu(true, true);
        }



        /*
         * Function            : OnDeleteTheme
         */
        void OnDeleteTheme(object sender, RoutedEventArgs e)
        {
            MenuItem itm = (MenuItem)sender;
            string strTheme = itm.Header.ToString();
            Console.WriteLine("OnDeleteTheme ("  + strTheme  + ")");

            // After confirmation, the theme's subkey is deleted and both of its menu items
            // removed; each loop breaks right after Remove, since a foreach cannot continue over a
            // changed collection.
            MessageBoxResult msgResult = MessageBox.Show("Do you really want to delete theme \"" + strTheme + "\" permanently?", "WpfAnalogClock v" + m_strAssemblyVersion, MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (msgResult == MessageBoxResult.Yes)
            {
                foreach (MenuItem mi in x_menuDeleteThemes.Items)
                {
                    mi.IsChecked = strTheme.CompareTo(mi.Header) == 0;
                    if (mi.IsChecked)
                    {
                        DeleteKey(WPF_CLOCK_THEMES_PATH_STRING, strTheme);
                        x_menuDeleteThemes.Items.Remove(mi);
                        break;
                    }
                }
                foreach (MenuItem mi in x_menuLoadThemes.Items)
                {
                    mi.IsChecked = strTheme.CompareTo(mi.Header) == 0;
                    if (mi.IsChecked)
                    {
                        x_menuLoadThemes.Items.Remove(mi);
                        break;
                    }
                }
            }
            x_menuLoadThemes.IsEnabled = x_menuLoadThemes.Items.Count > 0;
            x_menuDeleteThemes.IsEnabled = x_menuDeleteThemes.Items.Count > 0;
        }



        /*
         * Function            : SetThemeExclusive
         */
        void SetThemeExclusive(string strThemeName = "")
        {
            // An empty name keeps the current active theme and just rechecks the items that match
            // it in both theme menus.
            if (strThemeName.Length > 0)
            {
                m_strActiveTheme = strThemeName;
            }
            foreach (MenuItem mi in x_menuLoadThemes.Items)
            {
                mi.IsChecked = m_strActiveTheme.CompareTo(mi.Header) == 0;
            }
            foreach (MenuItem mi in x_menuDeleteThemes.Items)
            {
                mi.IsChecked = m_strActiveTheme.CompareTo(mi.Header) == 0;
            }
        }



        /*
         * Function            : SetNoTheme
         */
        void SetNoTheme()
        {
            // Detaches from any theme, so later saves and loads use the base key.
            m_strActiveTheme = "";

            foreach (MenuItem mi in x_menuLoadThemes.Items)
            {
                mi.IsChecked = false;
            }
            foreach (MenuItem mi in x_menuDeleteThemes.Items)
            {
                mi.IsChecked = false;
            }
        }



        /*
         * Function            : OnSizeChanged
         */
        void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            ConsoleLog("CMainWindow_SizeChanged () Maximized: " + (WindowState == WindowState.Maximized));
            ConsoleLog("CMainWindow_SizeChanged () from: " + e.PreviousSize + "; to: " + e.NewSize);

            // A system maximize is reversed: without Maximizable the window just returns to
            // Normal; with it, the window returns to Normal and SetMaximized makes it the largest
            // centered square.
            if (!x_menuMaximizable.IsChecked)
            {
                WindowState = WindowState.Normal;
                return;
            }
            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
                SetMaximized();
            }
        }



        /*
         * Function            : OnWindowActivated
         */
        void OnWindowActivated(object sender, EventArgs e)
        {
            ConsoleLog("OnWindowActivated ()");
            // Activation while hidden means the window came back from the tray: it is shown, the
            // tray icon removed, and a restart started if a restart option is set.
            if (Visibility != Visibility.Visible)
            {
                Visibility = Visibility.Visible;
                HideSystrayIcon();

                LaunchNewProcess();
            }
            m_bTrayBalloonActive = false;
        }



        /*
         * Function            : OnWindowDeActivated
         */
        void OnWindowDeActivated(object sender, EventArgs e)
        {
            ConsoleLog("OnWindowDeActivated ()");
            // With always-on-top set, losing activation immediately takes it back, so the clock
            // keeps both the top position and the activation.
            if (x_menuAlwaysOnTop.IsChecked)
            {
                Topmost = true;
                Activate();
            }
        }



        /*
         * Function            : OnPowerChange
         */
        void OnPowerChange(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            ConsoleLog("OnPowerChange (" + e.Mode + ")");

            // On resume a restart is attempted, subject to the checks in LaunchNewProcess; on
            // suspend the settings are saved, unless the registry was purged.
            if (e.Mode == Microsoft.Win32.PowerModes.Resume)
            {
                LaunchNewProcess();
            }
            else if (e.Mode == Microsoft.Win32.PowerModes.Suspend)
            {
                SaveStateSettings();
            }
        }



        /*
         * Function            : OnLocationChanged
         *
         * Description         :  Keeps the window no larger than the monitor it is on.
         */
        void OnLocationChanged(object sender, EventArgs e)
        {
            // A move while the button is down marks a drag, which OnWindowMouseUp checks.
            m_bInDragging = m_bMouseButtonDown;

            int iSelectedMonitor = IdentifyMonitor();
            double dMonitorWidth = m_lstMonDim[iSelectedMonitor].Right - m_lstMonDim[iSelectedMonitor].Left;
            double dMonitorHeight = m_lstMonDim[iSelectedMonitor].Bottom - m_lstMonDim[iSelectedMonitor].Top;


            // If the window is wider than the smaller side of its monitor's work area, for example
            // after a drag to a smaller screen, it is shrunk to that side: a 1040 window on a 1280
            // by 984 area becomes 984 and, since that equals the area's height, is moved to its
            // top.
            double dMaxSize = (dMonitorHeight > dMonitorWidth) ? dMonitorWidth : dMonitorHeight;
            if (Width > dMaxSize)
            {
                Height = dMaxSize;
                Width = dMaxSize;
                Console.WriteLine("  Width: " + Width + "; Height: " + Height +  "; Limit: " + dMaxSize);
                if (Width == dMonitorWidth)
                {
                    Left = m_lstMonDim[iSelectedMonitor].Left;
                }
                else if (Height == dMonitorHeight)
                {
                    Top = m_lstMonDim[iSelectedMonitor].Top;
                }
            }                                                    
        }



        /*
         * Function            : OnToolTipOpening
         */
        void OnToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // Uptime is shown from the Hours, Minutes and Seconds parts of the TimeSpan; Hours
            // runs 0 to 23, so after 1 day 2 h 3 min 4 s the text ends in " 2:03:04".
            DateTime dtNow = DateTime.Now;
            TimeSpan tsDiff = dtNow - m_dtStartTime;
            ToolTip = m_strToolTip  + "  " + String.Format("{0, 2:0}:{1, 2:00}:{2, 2:00}", tsDiff.Hours, tsDiff.Minutes, tsDiff.Seconds);
            // Marking the event handled cancels the tooltip when tooltips are turned off.
            e.Handled = !x_menuShowTooltip.IsChecked;
        }



        /*
         * Function            : OnWindowSizeChanged
         */
        void OnWindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Records the new width and edges and flags the change; the correction waits for
            // OnLayoutUpdated, after WPF has laid out the new size.
            m_dWidth = Width;
            m_dRight = Left + Width;
            m_dBottom = Top + Height;
            ConsoleLog(String.Format("OnWindowSizeChanged () Left {0}, Right {1}, Top {2}, Bottom {3}", Left, m_dRight, Top, m_dBottom));
            m_bSizeChanged = true;



            int iSelectedMonitor = IdentifyMonitor();

            // Edge contact uses the new Height and Width, with exact comparisons against the work
            // area.
            m_bAtTop = (Top == m_lstMonDim[iSelectedMonitor].Top);
            m_bAtBottom = (Top == (m_lstMonDim[iSelectedMonitor].Bottom - Height));
            m_bAtLeft = (Left == m_lstMonDim[iSelectedMonitor].Left);
            m_bAtRight = (Left == (m_lstMonDim[iSelectedMonitor].Right - Width));
        }



        /*
         * Function            : OnLayoutUpdated
         *
         * Description         :  Moves this window as close to its previous position as possible, 
         *                        but still keeps it within a display monitor.
         */
        void OnLayoutUpdated(object sender, EventArgs e)
        {
            // LayoutUpdated fires often, so the work is gated on m_bSizeChanged and done once per
            // size change.
            if (m_bSizeChanged)
            {
                double dRight = Left + Width;
                double dBottom = Top + Height;
                ConsoleLog(String.Format("OnLayoutUpdated () Left {0}, Right {1}, Top {2}, Bottom {3}", Left, dRight, Top, dBottom));

                // First pulls the window inside its monitor, then re-docks it to the edges
                // recorded at the size change.
                RepositionWindow();


                int iSelectedMonitor = IdentifyMonitor();
                if (m_bAtTop)
                {
                    Top = m_lstMonDim[iSelectedMonitor].Top;
                }
                else if (m_bAtBottom)
                {
                    Top = m_lstMonDim[iSelectedMonitor].Bottom - Height;
                }


                if (m_bAtLeft)
                {
                    Left = m_lstMonDim[iSelectedMonitor].Left;
                }
                else if (m_bAtRight)
                {
                    Left = m_lstMonDim[iSelectedMonitor].Right - Width;
                }
                else if (m_dWidth > 0)
                {
                    // A window not docked left or right is re-centered by half the width change
                    // since OnWindowSizeChanged. Rounding alternates: a growth of 3 moves Left by
                    // Math.Ceiling(1.5) = 2 one time and by 1.5 the next.
                    if (m_bMathCeilingUsedLast)
                    {
                        Left -= (Width - m_dWidth) / 2;
                        m_bMathCeilingUsedLast = false;
                    }
                    else
                    {
                        Left -= Math.Ceiling((Width - m_dWidth) / 2);
                        m_bMathCeilingUsedLast = true;
                    }
                }


                // All flags are cleared, so later layout passes do nothing until another size
                // change.
                m_bSizeChanged = false;
                m_bAtTop = false;
                m_bAtBottom = false;
                m_bAtLeft = false;
                m_bAtRight = false;
            }
        }



        /*
         * Function            : OnTimerTick
         *
         * Description         :  Keeps the window on top and restarts the application when due.
         */
        void OnTimerTick(object sender, EventArgs e)
        {
            DateTime dtNow = DateTime.Now;
            // Acts once per wall-clock second even if ticks arrive late or twice within the same
            // second.
            if (m_iLastSecond != dtNow.Second)
            {
                m_iLastSecond = dtNow.Second;
                // Turning Topmost off and on again moves the window back above other topmost
                // windows; skipped while the tray balloon shows or a screen saver runs.
                if (x_menuAlwaysOnTop.IsChecked && !m_bTrayBalloonActive && !CGetActiveProcess.IsScreenSaverRunning())
                {
                    Topmost = false;

                    Topmost = true;
                }

                // With restart-on-wake checked, the first tick of a new day restarts the program;
                // the day is recorded first so this fires once.
                if (x_menuSystemRestart.IsChecked && (m_iLastDay != dtNow.Day))
                {
                    m_iLastDay = dtNow.Day;
                    LaunchNewProcess();
                    return;
                }

                // Interval restarts happen in minute 0 of an hour divisible by the interval,
                // skipping the hour this process started. With 6 hours that is 0:00, 6:00, 12:00
                // and 18:00; a copy started at 12:00:01 has start hour 12 and so does not restart
                // again within that minute.
                if ((m_iRestartInterval > 0) && (dtNow.Minute == 0) && (dtNow.Hour != m_dtStartTime.Hour) && ((dtNow.Hour % m_iRestartInterval) == 0))
                {
                    LaunchNewProcess();
                }
            }
        }



        /*
         * Function            : OnWindowClosing
         */
        public void OnWindowClosing(Object sender, CancelEventArgs e)
        {
            ConsoleLog("OnWindowClosing ()");
            // Order: the About box is closed, the tray icon removed, settings saved if requested,
            // and handlers detached last so nothing more runs on the closing window.
            if (m_wndAboutBox != null)
            {
                m_wndAboutBox.Close();
            }

            m_niSysTray.Dispose();

            if (m_bSaveSettings)
            {
                SaveStateSettings();
            }


            ManageSubscriptions(false);
        }



        /*
         * Function            : OnKeyDown
         */
        void OnKeyDown(object sender, EventArgs e)
        {
            ConsoleLog("OnKeyDown ()");

            // Keys are read from the keyboard state rather than the event arguments, so each test
            // sees every key held at that moment. The checks run in order and only the first match
            // acts: Ctrl letters first, then minus and plus, then the page, Home and End keys.
            bool bCtrlPressed  = ((System.Windows.Input.Keyboard.GetKeyStates(Key.LeftCtrl) & System.Windows.Input.KeyStates.Down) > 0) || ((System.Windows.Input.Keyboard.GetKeyStates(Key.RightCtrl) & System.Windows.Input.KeyStates.Down) > 0);
            bool bShiftPressed = ((System.Windows.Input.Keyboard.GetKeyStates(Key.LeftShift) & System.Windows.Input.KeyStates.Down) > 0) || ((System.Windows.Input.Keyboard.GetKeyStates(Key.RightShift) & System.Windows.Input.KeyStates.Down) > 0);


            if (bCtrlPressed && ((System.Windows.Input.Keyboard.GetKeyStates(Key.H) & System.Windows.Input.KeyStates.Down) > 0))   // Ctrl-H
            {
                ShowSystrayIcon();
            }
            else if (bCtrlPressed && ((System.Windows.Input.Keyboard.GetKeyStates(Key.I) & System.Windows.Input.KeyStates.Down) > 0))   // Ctrl-I
            {
                ShowInTaskbar = !ShowInTaskbar;
                x_menuShowTaskbarIcon.Header = ShowInTaskbar ? "Hide Taskbar Icon" : "Show Taskbar Icon";
                UpdateChangedState(true);
            }
            else if (bCtrlPressed && ((System.Windows.Input.Keyboard.GetKeyStates(Key.M) & System.Windows.Input.KeyStates.Down) > 0))   // Ctrl-M
            {
                x_menuShowMouseOver.IsChecked = !x_menuShowMouseOver.IsChecked;
                UpdateChangedState(true);
            }
            else if (bCtrlPressed && ((System.Windows.Input.Keyboard.GetKeyStates(Key.P) & System.Windows.Input.KeyStates.Down) > 0))   // Ctrl-P
            {
                // Ctrl-P cycles Click-through, Transparent, Translucent (only where glass is
                // allowed), 25%, 50%, 75%, Opaque and back to Click-through.
                if (x_menuClickThrough.IsChecked)
                {
                    SetDisplayMenuExclusive(x_menuTransparent);
                    SetAppearance();
                }
                else if (x_menuTransparent.IsChecked)
                {
                    if (m_bOkForGlass)
                    {
                        SetDisplayMenuExclusive(x_menuTranslucent);
                        SetAppearance();
                    }
                    else
                    {
                        SetDisplayMenuExclusive(x_menu25Percent);
                        SetAppearance();
                    }
                }
                else if (x_menuTranslucent.IsChecked)
                {
                    SetDisplayMenuExclusive(x_menu25Percent);
                    SetAppearance();
                }
                else if (x_menu25Percent.IsChecked)
                {
                    SetDisplayMenuExclusive(x_menu50Percent);
                    SetAppearance();
                }
                else if (x_menu50Percent.IsChecked)
                {
                    SetDisplayMenuExclusive(x_menu75Percent);
                    SetAppearance();
                }
                else if (x_menu75Percent.IsChecked)
                {
                    SetDisplayMenuExclusive(x_menuOpaque);
                    SetAppearance();
                }
                else if (x_menuOpaque.IsChecked)
                {
                    SetDisplayMenuExclusive(x_menuClickThrough);
                    SetAppearance();
                }
            }
            else if (bCtrlPressed && ((System.Windows.Input.Keyboard.GetKeyStates(Key.S) & System.Windows.Input.KeyStates.Down) > 0)) // Ctrl-S
            {
                x_menuShowSecondHand.IsChecked = !x_menuShowSecondHand.IsChecked;
                SetAppearance();
                UpdateChangedState(true);
            }
            else if (bCtrlPressed && ((System.Windows.Input.Keyboard.GetKeyStates(Key.T) & System.Windows.Input.KeyStates.Down) > 0))   // Ctrl-T
            {
                x_menuAlwaysOnTop.IsChecked = !x_menuAlwaysOnTop.IsChecked;
                Topmost = x_menuAlwaysOnTop.IsChecked;
                UpdateChangedState(true);
            }
            else if (((System.Windows.Input.Keyboard.GetKeyStates(Key.OemMinus) & System.Windows.Input.KeyStates.Down) > 0) || ((System.Windows.Input.Keyboard.GetKeyStates(Key.Subtract) & System.Windows.Input.KeyStates.Down) > 0))
            {
                // Minus with Ctrl shrinks the corner radius, with Shift the window, and alone the
                // border; plus below mirrors this.
                if (bCtrlPressed)
                {
                    DecreaseCornerRadius();
                }
                else if (bShiftPressed)
                {
                    ResizeWindow(false);
                }
                else
                {
                    DecreaseBorderThickness();
                }
            }
            else if (((System.Windows.Input.Keyboard.GetKeyStates(Key.OemPlus) & System.Windows.Input.KeyStates.Down) > 0) || ((System.Windows.Input.Keyboard.GetKeyStates(Key.Add) & System.Windows.Input.KeyStates.Down) > 0))
            {
                if (bCtrlPressed)
                {
                    IncreaseCornerRadius();
                }
                else if (bShiftPressed)
                {
                    ResizeWindow(true);
                }
                else
                {
                    IncreaseBorderThickness();
                }
            }

            else if ((System.Windows.Input.Keyboard.GetKeyStates(Key.PageUp) & System.Windows.Input.KeyStates.Down) > 0)    // PageUp
            {
                ResizeWindow(true);
            }
            else if ((System.Windows.Input.Keyboard.GetKeyStates(Key.PageDown) & System.Windows.Input.KeyStates.Down) > 0)  // PageDown
            {
                ResizeWindow(false);
            }
            else if ((System.Windows.Input.Keyboard.GetKeyStates(Key.Home) & System.Windows.Input.KeyStates.Down) > 0)      // Home
            {
                // Home restores the size and position recorded at the end of Initialize.
                Height = m_dInitialWindowSideLength;
                Width = m_dInitialWindowSideLength;
                Top = m_dInitialWindowTop;
                Left = m_dInitialWindowLeft;
            }
            else if ((System.Windows.Input.Keyboard.GetKeyStates(Key.End) & System.Windows.Input.KeyStates.Down) > 0)       // End
            {
                // End uses the same square maximize as the menu.
                SetMaximized();
            }
        }



        /*
         * Function            : OnMouseWheel
         */
        void OnMouseWheel(Object sender, MouseWheelEventArgs e)
        {
            Console.WriteLine("OnMouseWheel () Height: " + Height + "  Width: " + Width);
            // Wheel up grows the window by one ResizeWindow step, wheel down shrinks it.
            ResizeWindow(e.Delta > 0);
        }


        void OnMouseEnterPanel(object sender, MouseEventArgs e)
        {
            ConsoleLog("OnMouseEnterPanel () " + m_dSavedOpacity + m_bRestoreBackgroundOpacity);
            // Hover highlight: only in Transparent mode with mouse-over enabled, the background
            // goes to half opacity so the clock can be seen; the opacity is set on the shared
            // background brush.
            if (x_menuShowMouseOver.IsChecked && x_menuTransparent.IsChecked)
            {
                ConsoleLog("  Setting background opacity to .5 from " + m_dSavedOpacity);
                x_brdrMain.Background.Opacity = 0.5;
                m_bRestoreBackgroundOpacity = true;
            }
        }

        void OnMouseLeavePanel(object sender, MouseEventArgs e)
        {
            ConsoleLog("OnMouseLeavePanel () m_bRestoreBackgroundOpacity: " + m_bRestoreBackgroundOpacity);
            // Restores the mode's opacity only if the enter handler raised it, then clears the
            // flag either way.
            if (x_menuShowMouseOver.IsChecked && m_bRestoreBackgroundOpacity)
            {
                ConsoleLog("  Restoring background opacity to " + m_dSavedOpacity);
                x_brdrMain.Background.Opacity = m_dSavedOpacity;
            }
            m_bRestoreBackgroundOpacity = false;
        }




        /*
         * Function            : OnWindowMouseDown
         */
        void OnWindowMouseDown(object sender, MouseButtonEventArgs e)
        {
            ConsoleLog("OnWindowMouseDown () m_bRestoreBackgroundOpacity: " + m_bRestoreBackgroundOpacity);
            // DragMove moves the window with the mouse while the left button is held; each move
            // raises LocationChanged, which copies m_bMouseButtonDown into m_bInDragging.
            if (e.ChangedButton == MouseButton.Left && x_menuDraggable.IsChecked)
            {
                m_bMouseButtonDown = true;
                DragMove();
            }
        }



        /*
         * Function            : OnWindowMouseUp
         */
        void OnWindowMouseUp(object sender, MouseButtonEventArgs e)
        {
            ConsoleLog("OnWindowMouseUp ()");
            // Only after an actual drag is the window pulled back inside its monitor and the
            // change recorded; a plain click changes nothing.
            if (e.ChangedButton == MouseButton.Left && x_menuDraggable.IsChecked && m_bInDragging)
            {
                m_bInDragging = false;
                m_bMouseButtonDown = false;

                RepositionWindow(true);
                UpdateChangedState(true);
            }
        }



        /*
         * Function            : OnToggleTopmost
         */
        void OnToggleTopmost(object sender, RoutedEventArgs e)
        {
            ConsoleLog("OnToggleTopmost ()");

            // Topmost follows the menu check, and the change enables the save items.
            Topmost = x_menuAlwaysOnTop.IsChecked;
            UpdateChangedState(true);
        }



        /*
         * Function            : OnToggleDraggable
         */
        void OnToggleDraggable(object sender, RoutedEventArgs e)
        {
            ConsoleLog("OnToggleDraggable ()");
            UpdateChangedState(true);
        }



        /*
         * Function            : OnResizable
         */
        void OnResizable(object sender, RoutedEventArgs e)
        {
            // Menu states are synced first because Maximizable's availability depends on
            // Resizable; turning resizing off also leaves any system maximize.
            SyncMenuItems();
            if (!x_menuResizable.IsChecked)
            {
                WindowState = WindowState.Normal;
            }
            UpdateChangedState(true);
        }



        /*
         * Function            : OnMaximizable
         */
        void OnMaximizable(object sender, RoutedEventArgs e)
        {
            // Turning Maximizable off leaves any system maximize; m_bWindowMaximized, set by
            // SetMaximized, is not changed here.
            SyncMenuItems();
            if (!x_menuMaximizable.IsChecked)
            {
                WindowState = WindowState.Normal;
            }
            UpdateChangedState(true);
        }



        /*
         * Function            : OnMaximize
         */
        void OnMaximize(object sender, RoutedEventArgs e)
        {
            SetMaximized();
        }



        /*
         * Function            : OnNormalize
         */
        void OnNormalize(object sender, RoutedEventArgs e)
        {
            SetNormal();
        }



        /*
         * Function            : OnThickerBorder
         */
        void OnThickerBorder(object sender, RoutedEventArgs e)
        {
            ConsoleLog("OnThickerBorder ()");
            IncreaseBorderThickness();
        }



        /*
         * Function            : OnThinnerBorder
         */
        void OnThinnerBorder(object sender, RoutedEventArgs e)
        {
            ConsoleLog("OnThinnerBorder ()");
            DecreaseBorderThickness();
        }


        /*
         * Function            : OnClickRoundBorder
         */
        void OnClickRoundBorder(object sender, RoutedEventArgs e)
        {
            ConsoleLog("OnClickRoundBorder ()");
            // Applies or removes the circular radius to match the round border check.
            SetRoundBorder(x_menuRoundBorder.IsChecked);
            UpdateChangedState(true);
        }



        /*
         * Function            : OnCornerIncrease
         */
        void OnCornerIncrease(object sender, RoutedEventArgs e)
        {
            ConsoleLog("OnCornerIncrease ()");
            IncreaseCornerRadius();
        }



        /*
         * Function            : OnCornerDecrease
         */
        void OnCornerDecrease(object sender, RoutedEventArgs e)
        {
            ConsoleLog("OnCornerDecrease ()");
            DecreaseCornerRadius();
        }



        /*
         * Function            : OnClickThrough
         */
        void OnClickThrough(object sender, RoutedEventArgs e)
        {
            ConsoleLog("OnClickThrough ()");
            // Each display-mode handler first makes its item the only checked one and then calls
            // SetAppearance, which reads those checks.
            SetDisplayMenuExclusive(x_menuClickThrough);
            SetAppearance();
        }



        /*
         * Function            : OnTransparent
         */
        void OnTransparent(object sender, RoutedEventArgs e)
        {
            ConsoleLog("OnTransparent ()");
            SetDisplayMenuExclusive(x_menuTransparent);
            SetAppearance();
        }


        /*
         * Function            : OnTranslucent
         */
        void OnTranslucent(object sender, RoutedEventArgs e)
        {
            ConsoleLog("OnTranslucent ()");
            SetDisplayMenuExclusive(x_menuTranslucent);
            SetAppearance();
        }



        /*
         * Function            : On25Percent
         */
        void On25Percent(object sender, RoutedEventArgs e)
        {
            ConsoleLog("On25Percent ()");
            SetDisplayMenuExclusive(x_menu25Percent);
            SetAppearance();
        }



        /*
         * Function            : On50Percent
         */
        void On50Percent(object sender, RoutedEventArgs e)
        {
            ConsoleLog("On50Percent ()");
            SetDisplayMenuExclusive(x_menu50Percent);
            SetAppearance();
        }



        /*
         * Function            : On75Percent
         */
        void On75Percent(object sender, RoutedEventArgs e)
        {
            ConsoleLog("On75Percent ()");
            SetDisplayMenuExclusive(x_menu75Percent);
            SetAppearance();
        }



        /*
         * Function            : OnOpaque
         */
        void OnOpaque(object sender, RoutedEventArgs e)
        {
            ConsoleLog("OnOpaque ()");
            SetDisplayMenuExclusive(x_menuOpaque);
            SetAppearance();
        }



        /*
         * Function            : OnSortColors
         */
        void OnSortColors(object sender, RoutedEventArgs e)
        {
            SetSortColors();
        }



        /*
         * Function            : OnClickSelectColorBack
         */
        void OnClickSelectColorBack(object sender, RoutedEventArgs e)
        {

            Console.WriteLine("OnClickSelectColorBack ()");

            // Every color handler follows this pattern: the clicked item's header is matched in
            // the visible menu set, its Tag, the exact brush name, is converted into a brush and
            // applied, the header text is stored, and the same header is then checked in the
            // hidden set so both sets agree when the sort order changes.
            MenuItem itm = (MenuItem)sender;
            string header = itm.Header.ToString();

            MenuItem mi = x_menuSortColorsByName.IsChecked ? x_menuBackgroundColorAlpha : x_menuBackgroundColorHSI;
            foreach (MenuItem subItm in mi.Items)
            {
                subItm.IsChecked = header.CompareTo(subItm.Header) == 0;
                if (subItm.IsChecked)
                {
                    string clean = (string)subItm.Tag;
                    m_strBackgroundColor = header;
                    SolidColorBrush scb = (SolidColorBrush)System.ComponentModel.TypeDescriptor.GetConverter(typeof(System.Windows.Media.Brush)).ConvertFromInvariantString(clean);
                    x_brdrMain.Background = scb;
                    Color c = scb.Color;
                    // The background also rebuilds the opaque brush and calls SetAppearance, so
                    // the new color gets the current mode's opacity instead of the converter's
                    // opacity of 1.
                    m_scbOpaque = new SolidColorBrush(Color.FromArgb(255, c.R, c.G, c.B));
                    SetAppearance();
                }
            }

            mi = !x_menuSortColorsByName.IsChecked ? x_menuBackgroundColorAlpha : x_menuBackgroundColorHSI;
            foreach (MenuItem subItm in mi.Items)
            {
                subItm.IsChecked = header.CompareTo(subItm.Header) == 0;
            }

            UpdateChangedState(true);
            SyncMenuItems();
        }



        /*
         * Function            : OnClickSelectColorBorder
         */
        void OnClickSelectColorBorder(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("OnClickSelectColorBorder ()");

            MenuItem itm = (MenuItem)sender;
            string header = itm.Header.ToString();

            // The border color shows only while the thickness is above 0, which is also when
            // SyncMenuItems enables these menus.
            MenuItem mi = x_menuSortColorsByName.IsChecked ? x_menuBorderColorAlpha : x_menuBorderColorHSI;
            foreach (MenuItem subItm in mi.Items)
            {
                subItm.IsChecked = header.CompareTo(subItm.Header) == 0;
                if (subItm.IsChecked)
                {
                    string clean = (string)subItm.Tag;
                    Brush brush = (Brush)System.ComponentModel.TypeDescriptor.GetConverter(typeof(System.Windows.Media.Brush)).ConvertFromInvariantString(clean);
                    x_brdrMain.BorderBrush = brush;
                    m_strBorderColor = header;
                }
            }
            mi = !x_menuSortColorsByName.IsChecked ? x_menuBorderColorAlpha : x_menuBorderColorHSI;
            foreach (MenuItem subItm in mi.Items)
            {
                subItm.IsChecked = header.CompareTo(subItm.Header) == 0;
            }
            UpdateChangedState(true);
            SyncMenuItems();
        }



        /*
         * Function            : OnClickSelectColorClockFace
         */
        void OnClickSelectColorClockFace(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("OnClickSelectColorClockFace ()");

            MenuItem itm = (MenuItem)sender;
            string header = itm.Header.ToString();

            // Fills the clock face ellipse; how much of it shows comes from the face opacity
            // setting.
            MenuItem mi = x_menuSortColorsByName.IsChecked ? x_menuClockFaceColorAlpha : x_menuClockFaceColorHSI;
            foreach (MenuItem subItm in mi.Items)
            {
                subItm.IsChecked = header.CompareTo(subItm.Header) == 0;
                if (subItm.IsChecked)
                {
                    string clean = (string)subItm.Tag;
                    Brush brush = (Brush)System.ComponentModel.TypeDescriptor.GetConverter(typeof(System.Windows.Media.Brush)).ConvertFromInvariantString(clean);
                    x_elpsClockFace.Fill = brush;
                    m_strClockFaceColor = header;
                }
            }
            mi = !x_menuSortColorsByName.IsChecked ? x_menuClockFaceColorAlpha : x_menuClockFaceColorHSI;
            foreach (MenuItem subItm in mi.Items)
            {
                subItm.IsChecked = header.CompareTo(subItm.Header) == 0;
            }
            UpdateChangedState(true);
            SyncMenuItems();
        }



        /*
         * Function            : OnClickSelectColorClockOutline
         */
        void OnClickSelectColorClockOutline(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("OnClickSelectColorClockOutline ()");

            MenuItem itm = (MenuItem)sender;
            string header = itm.Header.ToString();

            // Strokes the outline ellipse, whose visibility and opacity are set separately.
            MenuItem mi = x_menuSortColorsByName.IsChecked ? x_menuClockOutlineColorAlpha : x_menuClockOutlineColorHSI;
            foreach (MenuItem subItm in mi.Items)
            {
                subItm.IsChecked = header.CompareTo(subItm.Header) == 0;
                if (subItm.IsChecked)
                {
                    string clean = (string)subItm.Tag;
                    Brush brush = (Brush)System.ComponentModel.TypeDescriptor.GetConverter(typeof(System.Windows.Media.Brush)).ConvertFromInvariantString(clean);
                    x_elpsClockFaceOutline.Stroke = brush;
                    m_strClockOutlineColor = header;
                }
            }
            mi = !x_menuSortColorsByName.IsChecked ? x_menuClockOutlineColorAlpha : x_menuClockOutlineColorHSI;
            foreach (MenuItem subItm in mi.Items)
            {
                subItm.IsChecked = header.CompareTo(subItm.Header) == 0;
            }
            UpdateChangedState(true);
            SyncMenuItems();
        }



        /*
         * Function            : OnClickSelectColorClockHandOutline
         */
        void OnClickSelectColorClockHandOutline(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("OnClickSelectColorClockHandOutline ()");

            MenuItem itm = (MenuItem)sender;
            string header = itm.Header.ToString();

            // One brush strokes both the hour and the minute hand.
            MenuItem mi = x_menuSortColorsByName.IsChecked ? x_menuClockHandOutlineColorAlpha : x_menuClockHandOutlineColorHSI;
            foreach (MenuItem subItm in mi.Items)
            {
                subItm.IsChecked = header.CompareTo(subItm.Header) == 0;
                if (subItm.IsChecked)
                {
                    string clean = (string)subItm.Tag;
                    Brush brush = (Brush)System.ComponentModel.TypeDescriptor.GetConverter(typeof(System.Windows.Media.Brush)).ConvertFromInvariantString(clean);
                    x_pathHourHand.Stroke = brush;
                    x_pathMinuteHand.Stroke = brush;
                    m_strClockHandOutlineColor = header;
                }
            }
            mi = !x_menuSortColorsByName.IsChecked ? x_menuClockHandOutlineColorAlpha : x_menuClockHandOutlineColorHSI;
            foreach (MenuItem subItm in mi.Items)
            {
                subItm.IsChecked = header.CompareTo(subItm.Header) == 0;
            }
            UpdateChangedState(true);
            SyncMenuItems();
        }



        /*
         * Function            : OnClickSelectColorHourHand
         */
        void OnClickSelectColorHourHand(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("OnClickSelectColorHourHand ()");

            MenuItem itm = (MenuItem)sender;
            string header = itm.Header.ToString();

            // Fills the hour hand.
            MenuItem mi = x_menuSortColorsByName.IsChecked ? x_menuHourHandColorAlpha : x_menuHourHandColorHSI;
            foreach (MenuItem subItm in mi.Items)
            {
                subItm.IsChecked = header.CompareTo(subItm.Header) == 0;
                if (subItm.IsChecked)
                {
                    string clean = (string)subItm.Tag;
                    Brush brush = (Brush)System.ComponentModel.TypeDescriptor.GetConverter(typeof(System.Windows.Media.Brush)).ConvertFromInvariantString(clean);
                    x_pathHourHand.Fill = brush;
                    m_strHourHandColor = header;
                }
            }
            mi = !x_menuSortColorsByName.IsChecked ? x_menuHourHandColorAlpha : x_menuHourHandColorHSI;
            foreach (MenuItem subItm in mi.Items)
            {
                subItm.IsChecked = header.CompareTo(subItm.Header) == 0;
            }
            UpdateChangedState(true);
            SyncMenuItems();
        }



        /*
         * Function            : OnClickSelectColorMinuteHand
         */
        void OnClickSelectColorMinuteHand(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("OnClickSelectColorMinuteHand ()");

            MenuItem itm = (MenuItem)sender;
            string header = itm.Header.ToString();

            // Fills the minute hand.
            MenuItem mi = x_menuSortColorsByName.IsChecked ? x_menuMinuteHandColorAlpha : x_menuMinuteHandColorHSI;
            foreach (MenuItem subItm in mi.Items)
            {
                subItm.IsChecked = header.CompareTo(subItm.Header) == 0;
                if (subItm.IsChecked)
                {
                    string clean = (string)subItm.Tag;
                    Brush brush = (Brush)System.ComponentModel.TypeDescriptor.GetConverter(typeof(System.Windows.Media.Brush)).ConvertFromInvariantString(clean);
                    x_pathMinuteHand.Fill = brush;
                    m_strMinuteHandColor = header;
                }
            }
            mi = !x_menuSortColorsByName.IsChecked ? x_menuMinuteHandColorAlpha : x_menuMinuteHandColorHSI;
            foreach (MenuItem subItm in mi.Items)
            {
                subItm.IsChecked = header.CompareTo(subItm.Header) == 0;
            }
            UpdateChangedState(true);
            SyncMenuItems();
        }



        /*
         * Function            : OnClickSelectColorSecondHand
         */
        void OnClickSelectColorSecondHand(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("OnClickSelectColorSecondHand ()");

            MenuItem itm = (MenuItem)sender;
            string header = itm.Header.ToString();

            // Strokes both second-hand paths so either style shows the color.
            MenuItem mi = x_menuSortColorsByName.IsChecked ? x_menuSecondHandColorAlpha : x_menuSecondHandColorHSI;
            foreach (MenuItem subItm in mi.Items)
            {
                subItm.IsChecked = header.CompareTo(subItm.Header) == 0;
                if (subItm.IsChecked)
                {
                    string clean = (string)subItm.Tag;
                    Brush brush = (Brush)System.ComponentModel.TypeDescriptor.GetConverter(typeof(System.Windows.Media.Brush)).ConvertFromInvariantString(clean);
                    x_pathSecondHandLinear.Stroke = brush;
                    x_pathSecondHandStepped.Stroke = brush;
                    m_strSecondHandColor = header;
                }
            }
            mi = !x_menuSortColorsByName.IsChecked ? x_menuSecondHandColorAlpha : x_menuSecondHandColorHSI;
            foreach (MenuItem subItm in mi.Items)
            {
                subItm.IsChecked = header.CompareTo(subItm.Header) == 0;
            }
            UpdateChangedState(true);
            SyncMenuItems();
        }



        /*
         * Function            : OnClickSelectColorHourMark
         */
        void OnClickSelectColorHourMark(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("OnClickSelectColorHourMark ()");

            MenuItem itm = (MenuItem)sender;
            string header = itm.Header.ToString();

            // Strokes the hour marks.
            MenuItem mi = x_menuSortColorsByName.IsChecked ? x_menuHourMarkColorAlpha : x_menuHourMarkColorHSI;
            foreach (MenuItem subItm in mi.Items)
            {
                subItm.IsChecked = header.CompareTo(subItm.Header) == 0;
                if (subItm.IsChecked)
                {
                    string clean = (string)subItm.Tag;
                    Brush brush = (Brush)System.ComponentModel.TypeDescriptor.GetConverter(typeof(System.Windows.Media.Brush)).ConvertFromInvariantString(clean);
                    x_pathHourMarks.Stroke = brush;
                    m_strHourMarkColor = header;
                }
            }
            mi = !x_menuSortColorsByName.IsChecked ? x_menuHourMarkColorAlpha : x_menuHourMarkColorHSI;
            foreach (MenuItem subItm in mi.Items)
            {
                subItm.IsChecked = header.CompareTo(subItm.Header) == 0;
            }
            UpdateChangedState(true);
            SyncMenuItems();
        }



        /*
         * Function            : OnClickSelectColorMinuteMark
         */
        void OnClickSelectColorMinuteMark(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("OnClickSelectColorMinuteMark ()");

            MenuItem itm = (MenuItem)sender;
            string header = itm.Header.ToString();

            // Strokes the minute marks.
            MenuItem mi = x_menuSortColorsByName.IsChecked ? x_menuMinuteMarkColorAlpha : x_menuMinuteMarkColorHSI;
            foreach (MenuItem subItm in mi.Items)
            {
                subItm.IsChecked = header.CompareTo(subItm.Header) == 0;
                if (subItm.IsChecked)
                {
                    string clean = (string)subItm.Tag;
                    Brush brush = (Brush)System.ComponentModel.TypeDescriptor.GetConverter(typeof(System.Windows.Media.Brush)).ConvertFromInvariantString(clean);
                    x_pathMinuteMarks.Stroke = brush;
                    m_strMinuteMarkColor = header;
                }
            }
            mi = !x_menuSortColorsByName.IsChecked ? x_menuMinuteMarkColorAlpha : x_menuMinuteMarkColorHSI;
            foreach (MenuItem subItm in mi.Items)
            {
                subItm.IsChecked = header.CompareTo(subItm.Header) == 0;
            }
            UpdateChangedState(true);
            SyncMenuItems();
        }



        /*
         * Function            : OnStepSecondHand
         */
        void OnStepSecondHand(object sender, RoutedEventArgs e)
        {
            // Does not consult the show-seconds check; SyncMenuItems enables the step item only
            // while the second hand is shown.
            x_pathSecondHandLinear.Visibility = x_menuStepSecondHand.IsChecked ? Visibility.Hidden : Visibility.Visible;
            x_pathSecondHandStepped.Visibility = x_menuStepSecondHand.IsChecked ? Visibility.Visible : Visibility.Hidden;

            UpdateChangedState(true);
        }


        /*
         * Function            : OnClickUpdateClockFace
         */
        void OnClickUpdateClockFace(object sender, RoutedEventArgs e)
        {
            // Recomputes all three visibilities from their checks, so this one handler serves any
            // of the three toggles; SyncMenuItems then updates the menus that depend on them.
            x_pathHourMarks.Visibility = x_menuShowHourMarks.IsChecked ? Visibility.Visible : Visibility.Hidden;
            x_pathMinuteMarks.Visibility = x_menuShowMinuteMarks.IsChecked ? Visibility.Visible : Visibility.Hidden;
            x_elpsClockFaceOutline.Visibility = x_menuShowClockOutline.IsChecked ? Visibility.Visible : Visibility.Hidden;
            UpdateChangedState(true);
            SyncMenuItems();
        }



        /*
         * Function            : OnClickClockFaceOpacity0
         */
        void OnClickClockFaceOpacity0(object sender, RoutedEventArgs e)
        {
            // Each face and outline opacity item routes to its Exclusive method, which unchecks
            // the others and sets the opacity.
            SetClockFaceOpacityMenuExclusive(x_menuClockFaceOpacity0);
        }



        /*
         * Function            : OnClickClockFaceOpacity25
         */
        void OnClickClockFaceOpacity25(object sender, RoutedEventArgs e)
        {
            SetClockFaceOpacityMenuExclusive(x_menuClockFaceOpacity25);
        }



        /*
         * Function            : OnClickClockFaceOpacity50
         */
        void OnClickClockFaceOpacity50(object sender, RoutedEventArgs e)
        {
            SetClockFaceOpacityMenuExclusive(x_menuClockFaceOpacity50);
        }



        /*
         * Function            : OnClickClockFaceOpacity75
         */
        void OnClickClockFaceOpacity75(object sender, RoutedEventArgs e)
        {
            SetClockFaceOpacityMenuExclusive(x_menuClockFaceOpacity75);
        }



        /*
         * Function            : OnClickClockFaceOpacity100
         */
        void OnClickClockFaceOpacity100(object sender, RoutedEventArgs e)
        {
            SetClockFaceOpacityMenuExclusive(x_menuClockFaceOpacity100);
        }



        /*
         * Function            : OnClickClockOutlineOpacity0
         */
        void OnClickClockOutlineOpacity0(object sender, RoutedEventArgs e)
        {
            SetClockOutlineOpacityMenuExclusive(x_menuClockOutlineOpacity0);            
        }



        /*
         * Function            : OnClickClockOutlineOpacity25
         */
        void OnClickClockOutlineOpacity25(object sender, RoutedEventArgs e)
        {
            SetClockOutlineOpacityMenuExclusive(x_menuClockOutlineOpacity25);
        }



        /*
         * Function            : OnClickClockOutlineOpacity50
         */
        void OnClickClockOutlineOpacity50(object sender, RoutedEventArgs e)
        {
            SetClockOutlineOpacityMenuExclusive(x_menuClockOutlineOpacity50);
        }



        /*
         * Function            : OnClickClockOutlineOpacity75
         */
        void OnClickClockOutlineOpacity75(object sender, RoutedEventArgs e)
        {
            SetClockOutlineOpacityMenuExclusive(x_menuClockOutlineOpacity75);
        }




        /*
         * Function            : OnClickClockOutlineOpacity100
         */
        void OnClickClockOutlineOpacity100(object sender, RoutedEventArgs e)
        {
            SetClockOutlineOpacityMenuExclusive(x_menuClockOutlineOpacity100);
        }



        /*
         * Function            : OnShowTaskbarIcon
         */
        void OnShowTaskbarIcon(object sender, RoutedEventArgs e)
        {
            // Toggles the taskbar button; the header names the action the next click will take.
            ShowInTaskbar = !ShowInTaskbar;
            x_menuShowTaskbarIcon.Header = ShowInTaskbar ? "Hide Taskbar Icon" : "Show Taskbar Icon";
            UpdateChangedState(true);
        }



        /*
         * Function            : OnHideWindow
         */
        void OnHideWindow(object sender, RoutedEventArgs e)
        {
            // Same action as Ctrl-H: hides the window and shows the tray icon.
            ShowSystrayIcon();
        }



        /*
         * Function            : OnShowSecondHand
         */
        void OnShowSecondHand(object sender, RoutedEventArgs e)
        {
            // Same visibility rule as the end of SetAppearance; SyncMenuItems then enables or
            // disables the step and color items that depend on it.
            x_pathSecondHandLinear.Visibility = x_menuShowSecondHand.IsChecked ? (x_menuStepSecondHand.IsChecked ? Visibility.Hidden : Visibility.Visible) : Visibility.Hidden;
            x_pathSecondHandStepped.Visibility = x_menuShowSecondHand.IsChecked ? (x_menuStepSecondHand.IsChecked ? Visibility.Visible : Visibility.Hidden) : Visibility.Hidden;
            UpdateChangedState(true);
            SyncMenuItems();
        }



        /*
         * Function            : OnAbout
         */
        void OnAbout(object sender, RoutedEventArgs e)
        {
            // A new About box is created on every call and shown without blocking; placement
            // follows the same rule as the theme name dialog.
            m_wndAboutBox = new CAboutBox(m_strAssemblyTitle, m_strAssemblyVersion, m_strCompanyName, m_dtBuildDate);
            m_wndAboutBox.Left = Left;

            if (Top < (Height + 200))
            {
                m_wndAboutBox.Top = Top + Height + 100;
            }
            else
            {
                m_wndAboutBox.Top = (Top - Height) / 2;
            }
            KeepWindowOnOneScreen(m_wndAboutBox);

            m_wndAboutBox.Show();
        }



        /*
         * Function            : OnClickStartup
         */
        void OnClickStartup(object sender, RoutedEventArgs e)
        {
            if (x_menuSystemStart.IsChecked)
            {
                // The Run entry is the quoted executable path, plus "/l" followed directly by the
                // active theme name. Quotes are added to the name only when it contains a space after
                // its first character.
                var sb = new System.Text.StringBuilder("\"" + Assembly.GetExecutingAssembly().Location + "\"");
                if (m_strActiveTheme.Length > 0)
                {
                    Boolean bQuotesNeeded = (m_strActiveTheme.IndexOf(' ') > 0);
                    sb.Append(" /l");
                    if (bQuotesNeeded)
                    {
                        sb.Append("\"");
                    }
                    sb.Append(m_strActiveTheme);
                    if (bQuotesNeeded)
                    {
                        sb.Append("\"");
                    }
                }
                // With active theme Night Mode the value ends in /l"Night Mode", with theme Dark
                // in /lDark, and with no theme it is the quoted path alone.
                SaveSettingCurrentUser(WINDOWS_START_KEY_STRING, WINDOWS_START_VALUE_STRING, sb.ToString());
            }
            else
            {
                // Unchecking removes the value; a missing value is not treated as an error.
                DeleteSettingCurrentUser(WINDOWS_START_KEY_STRING, WINDOWS_START_VALUE_STRING);
            }
        }



        /*
         * Function            : OnSet3HourInterval
         */
        void OnSet3HourInterval(object sender, RoutedEventArgs e)
        {
            // Each interval item routes to SetRestartIntervalMenuExclusive, which also sets
            // m_iRestartInterval.
            SetRestartIntervalMenuExclusive(x_menuEvery3Hours);
        }



        /*
         * Function            : OnSet4HourInterval
         */
        void OnSet4HourInterval(object sender, RoutedEventArgs e)
        {
            SetRestartIntervalMenuExclusive(x_menuEvery4Hours);
        }



        /*
         * Function            : OnSet6HourInterval
         */
        void OnSet6HourInterval(object sender, RoutedEventArgs e)
        {
            SetRestartIntervalMenuExclusive(x_menuEvery6Hours);
        }



        /*
         * Function            : OnSet12HourInterval
         */
        void OnSet12HourInterval(object sender, RoutedEventArgs e)
        {
            SetRestartIntervalMenuExclusive(x_menuEvery12Hours);
        }



        /*
         * Function            : OnSetNoRestart
         */
        void OnSetNoRestart(object sender, RoutedEventArgs e)
        {
            SetRestartIntervalMenuExclusive(x_menuNoRestart);
        }



        /*
         * Function            : OnRestoreSettings
         */
        void OnRestoreSettings(object sender, RoutedEventArgs e)
        {
            ConsoleLog("OnRestoreSettings ()");
            // Reloads the base key, not a theme, reapplies the appearance and then detaches from
            // any theme so later saves go to the base key.
            LoadStateSettings();
            SetAppearance();

            UpdateThemeMenu(true);
            UpdateSettingsMenu();

            SetNoTheme();
        }



        /*
         * Function            : OnSaveSettings
         */
        void OnSaveSettings(object sender, RoutedEventArgs e)
        {
            ConsoleLog("OnSaveSettings ()");

            // Always writes to the base key, even while a theme is active.
            SaveStateSettings();

            UpdateSettingsMenu();
        }



        /*
         * Function            : OnCloseApp
         */
        void OnCloseApp(object sender, RoutedEventArgs e)
        {
            // The flag is read by OnWindowClosing during Close.
            m_bSaveSettings = true;
            Close();
        }



        /*
         * Function            : OnCloseNoSave
         */
        void OnCloseNoSave(object sender, RoutedEventArgs e)
        {
            // Closing without saving leaves the registry as last saved.
            m_bSaveSettings = false;
            Close();
        }



        /*
         * Function            : OnCloseClearRegistryApp
         */
        void OnCloseClearRegistryApp(object sender, RoutedEventArgs e)
        {
            ConsoleLog("OnCloseClearRegistryApp ()");

            MessageBoxResult msgResult = MessageBox.Show(CONFIRM_REGISTRY_PURGE_STRING, WPF_ANALOG_CLOCK_STRING, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            // Yes deletes the clock's key, its parent if that is then empty, and the Run value,
            // and blocks further saving; No closes as usual; Cancel keeps the program running.
            if (msgResult == MessageBoxResult.Yes)
            {

                if (DeleteKey(SYVATOR_PATH_STRING, WPF_CLOCK_STRING))
                {
                    DeleteKey(SOFTWARE_PATH_STRING, SYVATOR_SOFTWARE_STRING);
                }

                DeleteSettingCurrentUser(WINDOWS_START_KEY_STRING, WINDOWS_START_VALUE_STRING);
                m_bSaveSettingsOnExit = false;
            }

            if (msgResult != MessageBoxResult.Cancel)
            {
                Close();
            }
        }



        /*
         * Class               : CMonitorDimensions
         *
         * Description         :  Class containing the desktop dimensions for an attached display device.
         */
        private class CMonitorDimensions
        {
            /// <summary>
            /// Edges in screen pixels from Screen.WorkingArea; Bottom and Right are Top + Height
            /// and Left + Width, so they lie just past the last row and column and equal the next
            /// screen's Top or Left when screens touch.
            /// </summary>
            int m_iTop;
            int m_iBottom;
            int m_iLeft;
            int m_iRight;
            public int Top { get { return m_iTop; } }
            public int Bottom { get { return m_iBottom; } }
            public int Left { get { return m_iLeft; } }
            public int Right { get { return m_iRight; } }
            /// <summary>
            /// Argument order is top, left, height, width, as GetDesktopMonitorDimensions passes
            /// them.
            /// </summary>
            public CMonitorDimensions(int iTop, int iLeft, int iHeight, int iWidth)
            {
                m_iTop = iTop;
                m_iBottom = iTop + iHeight;
                m_iLeft = iLeft;
                m_iRight = iLeft + iWidth;
            }
        }



        private class DescendingComparer<T> : IComparer<T> where T : IComparable<T>
        {
            /// <summary>
            /// Swapping the operands reverses the order, so the SortedList in LoadColorMenus yields
            /// its largest keys first.
            /// </summary>
            public int Compare(T x, T y)
            {
                return y.CompareTo(x);
            }
        }


        enum EColorType
        {
            /// <summary>
            /// Selects the click handler in LoadColorMenu; COLOR_UNDEFINED and COLOR_FONT have
            /// none.
            /// </summary>
            COLOR_UNDEFINED = 0,
            COLOR_BORDER,
            COLOR_BACK,
            COLOR_CLOCK_FACE,
            COLOR_CLOCK_OUTLINE,
            COLOR_CLOCK_HAND_OUTLINE,
            COLOR_HOUR_HAND,
            COLOR_MINUTE_HAND,
            COLOR_SECOND_HAND,
            COLOR_HOUR_MARK,
            COLOR_MINUTE_MARK,
            COLOR_FONT,
        }

        enum EOpacity
        {
            /// <summary>
            /// Stored as integers under DisplayMode, so reordering or inserting members changes
            /// what saved settings mean; 0 is written when no mode is checked.
            /// </summary>
            OPACITY_UNDEFINED = 0,
            OPACITY_CLICK_THROUGH,
            OPACITY_TRANSPARENT,
            OPACITY_TRANSLUCENT,
            OPACITY_25_PERCENT,
            OPACITY_50_PERCENT,
            OPACITY_75_PERCENT,
            OPACITY_100_PERCENT
        }

        private enum EClockOpacity
        {
            /// <summary>
            /// Stored as integers under ClockFaceOpacity; 0 and unknown numbers load as zero
            /// opacity.
            /// </summary>
            CLOCK_OPACITY_UNDEFINED = 0,
            CLOCK_OPACITY_0,
            CLOCK_OPACITY_25,
            CLOCK_OPACITY_50,
            CLOCK_OPACITY_75,
            CLOCK_OPACITY_100
        }

        private enum EOutlineOpacity
        {
            /// <summary>
            /// Stored as integers under ClockOutlineOpacity; 0 and unknown numbers load as zero
            /// opacity.
            /// </summary>
            OUTLINE_OPACITY_UNDEFINED = 0,
            OUTLINE_OPACITY_0,
            OUTLINE_OPACITY_25,
            OUTLINE_OPACITY_50,
            OUTLINE_OPACITY_75,
            OUTLINE_OPACITY_100
        }

        private struct SColorMenuEntry
        {
            /// <summary>
            /// One color collected in the first pass of LoadColorMenus: the exact brush name for
            /// Tag, the spaced name for Header, the brush, and an opaque GDI color for the hue,
            /// saturation and brightness values.
            /// </summary>
            public string strBrushName;
            public string strShowName;
            public SolidColorBrush brush;
            public System.Drawing.Color color;
        }
    }
}
