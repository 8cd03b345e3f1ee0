/*
 * Shows an about dialog whose text blocks are filled once from the constructor arguments; the OK
 * handler closes the window.
 */
using System;
using System.Windows;

namespace WpfAnalogClock
{
    public partial class CAboutBox : Window
    {
        public CAboutBox(string strTitle, string strVersion, string strCompany, DateTime dtBuildDate)
        {
            InitializeComponent();

            x_txtbTitle.Text = strTitle;
            x_txtbVersion.Text = "Version " + strVersion;
            x_txtbCompany.Text = strCompany;
            // Concatenation uses DateTime's default ToString, so the date's format follows the
            // current culture.
            x_txtbBuildDate.Text = "Built " + dtBuildDate;
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
