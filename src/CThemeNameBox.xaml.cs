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

            ContentRendered += OnContentRendered;
        }

        private void OnContentRendered(object sender, EventArgs e)
        {
            // Focus waits until the content has rendered, so typing goes straight into the name
            // box when the dialog opens.
            x_txbxThemeName.Focus();
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            // ThemeName is set only here, so after Cancel or closing the window it stays null.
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
