/*
 * Shows the about dialog: the constructor fills in the running assembly's version, the close
 * button ends the modal dialog, and the help link opens a web page, sending launch failures to
 * client logging.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using fennevia.AFM.Shared;

namespace fennevia.AFM.Client
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            this.InitializeComponent();
            // populate version (but don't display Rev - that's meaningless to most people)
            Version assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;
            this.versionTextBlock.Text = String.Format("Version {0}.{1} (build {2})", assemblyVersion.Major, assemblyVersion.Minor, assemblyVersion.Build);
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and hands true back to
            // the caller.
            this.DialogResult = true;
        }

        private void onlineHelp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Process.Start("http://www.vendor.example");
            }
            catch (Exception ex)
            {
                ClientLogging.HandleException(ex, true);
            }

        }
    }
}
