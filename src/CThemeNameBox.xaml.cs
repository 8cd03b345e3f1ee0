/*
 * Modal dialog that shows a theme name in a text box for editing and exposes the result through
 * ThemeName once it closes.
 */
using System;
using System.Windows;

namespace WpfAnalogClock
{
    public partial class CThemeNameBox : Window
    {
        private string m_strThemeName;

        public CThemeNameBox(string strThemeName)
        {
            InitializeComponent();
            m_strThemeName = strThemeName;
            x_txbxThemeName.Text = strThemeName;

            // Keyboard focus is moved to the text box only once the dialog's content has rendered.
            ContentRendered += OnContentRendered;
        }

        private void OnContentRendered(object sender, EventArgs e)
        {
            x_txbxThemeName.Focus();
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            // After Cancel or closing the window, ThemeName stays the name that was passed in.
            m_strThemeName = x_txbxThemeName.Text;
        }

        public string ThemeName
        {
            get { return m_strThemeName; }
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
