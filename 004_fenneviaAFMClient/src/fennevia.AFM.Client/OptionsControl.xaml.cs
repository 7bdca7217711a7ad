/*
 * Backs an options panel that edits client settings held in ClientConfig and starts a server cache
 * refresh. The constructor loads saved values into the controls. Apply validates them and writes
 * them back, then raises the bubbling ControlCompleted event only when validation passes; Close
 * raises it without saving. Changing the server name or port sets the public ReConnectToServer
 * flag. The cache refresh runs on a BackgroundWorker whose handlers share the refresh button and
 * status text with the IsConnectedToServer setter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Microsoft.Win32;
using fennevia.AFM.Shared;

namespace fennevia.AFM.Client
{
    public partial class OptionsControl : UserControl
    {
        /// <summary>
        /// Bubble routing lets a parent element handle ControlCompleted without holding a reference
        /// to this control.
        /// </summary>
        public static readonly RoutedEvent ControlCompletedEvent = EventManager.RegisterRoutedEvent("ControlCompleted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(OptionsControl));
        /// <summary>
        /// Wrapper so handlers can be attached with ordinary += syntax; it forwards to AddHandler
        /// and RemoveHandler on the routed event.
        /// </summary>
        public event RoutedEventHandler ControlCompleted
        {
            add
            {
                AddHandler(ControlCompletedEvent, value);
            }
            remove
            {
                RemoveHandler(ControlCompletedEvent, value);
            }
        }

        /// <summary>
        /// One worker is reused for every refresh; its IsBusy flag is what keeps a second refresh
        /// from starting while one runs.
        /// </summary>
        private BackgroundWorker CacheRefreshWorker;
        private bool _IsConnectedToServer;
        public bool IsConnectedToServer
        {
            get
            {
                return _IsConnectedToServer;
            }
            set
            {
                // An unchanged value returns early without touching the UI; since the field starts
                // false, assigning false before any true leaves the button as the markup defines
                // it.
                if (_IsConnectedToServer == value) return;
                _IsConnectedToServer = value;
                if (_IsConnectedToServer)
                {
                    refreshCacheButton.IsEnabled = true;
                    refreshCacheTextBlock.Text = "Refresh Server Cache";
                }
                else
                {
                    refreshCacheButton.IsEnabled = false;
                    refreshCacheTextBlock.Text = "Not connected to server";
                }
            }
        }
        /// <summary>
        /// Set true by Control_SaveSettings when the server name or port changes; nothing in this
        /// class sets it back to false after the constructor.
        /// </summary>
        public bool ReConnectToServer { get; set; }

        public OptionsControl()
        {
            InitializeComponent();

            IsConnectedToServer = false;

            ReConnectToServer = false;

            // Handlers are wired once here, so every RunWorkerAsync call uses the same DoWork and
            // completion logic.
            CacheRefreshWorker = new BackgroundWorker();
            CacheRefreshWorker.DoWork += new DoWorkEventHandler(CacheRefreshWorker_DoWork);
            CacheRefreshWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(CacheRefreshWorker_RunWorkerCompleted);


            #region Load Previously Set Values

            if (ClientConfig.UseTermsForAgedReceivables)
                arDaysOverDue.IsChecked = true;
            else
                arDaysSince.IsChecked = true;

            this.defaultCountryCodeTextBox.Text = ClientConfig.DefaultCountryCode.ToString();
            this.serverNameTextBox.Text = ClientConfig.ServerName;
            this.serverPortTextBox.Text = ClientConfig.ServerPort;
            // An empty saved server name is replaced with localhost in both the config and the
            // text box; the port gets no such default.
            if (String.IsNullOrEmpty(this.serverNameTextBox.Text))
            {
                ClientConfig.ServerName = @"localhost";
                this.serverNameTextBox.Text = @"localhost";
            }

            #endregion

        }

        /// <summary>
        /// Runs after DoWork ends, on the thread that started the worker, so it can touch controls.
        /// Buttons are re-enabled first so they recover even on failure; an exception from DoWork
        /// arrives in e.Error and is rethrown so the catch passes it to
        /// ClientLogging.HandleException.
        /// </summary>
        void CacheRefreshWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                refreshCacheTextBlock.Text = "Refresh Server Cache";
                refreshCacheButton.IsEnabled = true;
                applyButton.IsEnabled = true;
                closeButton.IsEnabled = true;
                if (e.Error != null)
                {
                    refreshCacheStatusTextBlock.Text = "Failed to refresh the cache";
                    throw e.Error;
                }
                refreshCacheStatusTextBlock.Text = "Cache has been refreshed";
            }
            catch (Exception ex)
            {
                ClientLogging.HandleException(ex, true);
            }
        }

        /// <summary>
        /// Runs on a background thread, so it touches no controls; it creates its own
        /// ServiceAccess, and any exception surfaces in the completion handler as e.Error.
        /// </summary>
        void CacheRefreshWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            ServiceAccess serviceAccess = new ServiceAccess();
            serviceAccess.ServiceClient.RefreshEntireCache();
        }

        /// <summary>
        /// Collects every validation problem before showing a single message box and returns true
        /// only when there were none; nothing is written to ClientConfig unless all checks pass.
        /// For example, an empty country code reports both the empty and the non-numeric message.
        /// </summary>
        private bool Control_SaveSettings()
        {
            try
            {
                StringBuilder validateMessage = new StringBuilder();
                if (String.IsNullOrEmpty(this.defaultCountryCodeTextBox.Text))
                    validateMessage.AppendLine("Please enter a default country code.");
                int defaultCountryCode = 0;
                if (!int.TryParse(this.defaultCountryCodeTextBox.Text, out defaultCountryCode))
                    validateMessage.AppendLine("Please enter a numeric default country code.");
                if (String.IsNullOrEmpty(this.serverNameTextBox.Text))
                    validateMessage.AppendLine("Please enter a server name.");
                if (String.IsNullOrEmpty(this.serverPortTextBox.Text))
                    validateMessage.AppendLine("Please enter a server port.");
                int serverPort = 0;
                if (!int.TryParse(this.serverPortTextBox.Text, out serverPort))
                    validateMessage.AppendLine("Please enter a numeric server port.");
                if (validateMessage.Length > 0)
                {
                    MessageBox.Show(String.Format("There are one or more issues with the configuration:\n\n{0}\nPlease correct these issues before applying the new option values.", validateMessage.ToString()), "Options");
                }
                else
                {
                    ClientConfig.UseTermsForAgedReceivables = arDaysOverDue.IsChecked.GetValueOrDefault();
                    ClientConfig.DefaultCountryCode = defaultCountryCode;
                    // This comparison must come before the two assignments below; afterwards the
                    // config would always match the text boxes and no reconnect would be flagged.
                    if (ClientConfig.ServerName != serverNameTextBox.Text || ClientConfig.ServerPort != serverPortTextBox.Text)
                        ReConnectToServer = true;
                    ClientConfig.ServerName = serverNameTextBox.Text;
                    ClientConfig.ServerPort = serverPortTextBox.Text;
                }
                return validateMessage.Length == 0;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to save the new option settings", ex);
            }
        }

        /// <summary>
        /// Copies the client log from the roaming application data folder to a path the user picks.
        /// The dialog's OverwritePrompt asks before replacing an existing file, and File.Copy is
        /// told to overwrite so the confirmed replacement succeeds.
        /// </summary>
        private void Control_SaveClientLogAs()
        {
            try
            {
                string logFile = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AFMClient.log");
                if (System.IO.File.Exists(logFile))
                {
                    SaveFileDialog saveDialog = new SaveFileDialog();
                    saveDialog.Title = "Save Client Log As...";
                    saveDialog.FileName = "AFMClient.log";
                    saveDialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                    saveDialog.Filter = "Log files (*.log)|*.log|All Files (*.*)|*.*";
                    saveDialog.OverwritePrompt = true;
                    saveDialog.DefaultExt = "log";
                    if (saveDialog.ShowDialog() == true)
                    {
                        string targetFile = saveDialog.FileName;
                        System.IO.File.Copy(logFile, targetFile, true);
                        MessageBox.Show(String.Format("The client log file has been saved to '{0}'.", targetFile), "Save Client Log File", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                else
                {
                    MessageBox.Show("No client log file has been created yet, so there is nothing to save.", "Save Client Log File", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to save the client log in the specified folder", ex);
            }
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            // Raises ControlCompleted without saving anything.
            this.RaiseEvent(new RoutedEventArgs(ControlCompletedEvent));
        }

        private void applyButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ControlCompleted is raised only when the settings pass validation and are saved;
                // otherwise the panel stays open after the message box.
                if (Control_SaveSettings())
                    this.RaiseEvent(new RoutedEventArgs(ControlCompletedEvent));
            }
            catch (Exception ex)
            {
                ClientLogging.HandleException(ex, true);
            }
        }

        private void refreshCache_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clicks while a refresh is running are ignored, since starting a busy
                // BackgroundWorker would throw.
                if (!CacheRefreshWorker.IsBusy)
                {
                    refreshCacheTextBlock.Text = "Refreshing...";
                    refreshCacheStatusTextBlock.Text = "";
                    refreshCacheButton.IsEnabled = false;
                    applyButton.IsEnabled = true;
                    closeButton.IsEnabled = true;
                    // Returns at once; the completion handler restores the button text and state.
                    CacheRefreshWorker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                // If starting the worker fails, the controls are returned to their idle state
                // before the error is reported.
                refreshCacheTextBlock.Text = "Refresh Server Cache";
                refreshCacheStatusTextBlock.Text = "";
                refreshCacheButton.IsEnabled = true;
                applyButton.IsEnabled = true;
                closeButton.IsEnabled = true;
                ClientLogging.HandleException(ex, true);
            }
        }

        private void copyLog_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any failure while saving the log is reported through
                // ClientLogging.HandleException instead of escaping the click handler.
                Control_SaveClientLogAs();
            }
            catch (Exception ex)
            {
                ClientLogging.HandleException(ex, true);
            }
        }
    }
}
