/*
 * Collects a server name and port, stores them in ClientConfig, then pings and tests the service
 * on a background thread so the UI stays responsive. The form is disabled while the worker runs
 * and re-enabled when it finishes. On success MoveToNextStep is set true and a bubbling
 * ControlCompleted event is raised. Cancel raises the same event with MoveToNextStep false, so a
 * handler tells the outcomes apart by reading that property.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using fennevia.AFM.Shared;

namespace fennevia.AFM.Client
{
    /// <summary>
    /// Interaction logic for InitialConnectControl.xaml
    /// </summary>
    public partial class InitialConnectControl : UserControl
    {
        /// <summary>
        /// Bubbling routed event, so an ancestor element can handle it without a direct reference
        /// to this control.
        /// </summary>
        public static readonly RoutedEvent ControlCompletedEvent = EventManager.RegisterRoutedEvent(
            "ControlCompleted",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(InitialConnectControl));

        public event RoutedEventHandler ControlCompleted
        {
            add { AddHandler(ControlCompletedEvent, value); }
            remove { RemoveHandler(ControlCompletedEvent, value); }
        }

        /// <summary>
        /// Single worker reused for every attempt; the IsBusy check in connectButton_Click keeps a
        /// second run from starting while one is in progress.
        /// </summary>
        private BackgroundWorker Worker;

        public InitialConnectControl()
        {
            InitializeComponent();

            Worker = new BackgroundWorker();
            Worker.DoWork += Worker_DoWork;
            Worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
        }

        public Boolean MoveToNextStep
        {
            get;
            private set;
        }

        /// <summary>
        /// Raised on the thread that started the worker (the UI click handler), so controls can be
        /// updated directly here.
        /// </summary>
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                EnableForm();
                // An exception rethrown in DoWork arrives here as e.Error; only a UserException's
                // message is shown, anything else gets the generic text.
                if (e.Error != null)
                {
                    progressBarTextBlock.Text = e.Error is UserException ? e.Error.Message : "Failed to connect to the server";
                    ClientLogging.ShowException("Failed to connect to the server", e.Error);
                }
                else if (e.Result is Boolean && (Boolean)e.Result)
                {
                    progressBarTextBlock.Text = "Connected to the server successfully";
                    // Set before raising the event so handlers already see true when they read it.
                    MoveToNextStep = (Boolean)e.Result;
                    RaiseEvent(new RoutedEventArgs(ControlCompletedEvent));
                }
                else
                {
                    // Reached when Ping or TestConnection returned false without throwing.
                    progressBarTextBlock.Text = "Failed to connect to the server (no error details provided)";
                }
            }
            catch (Exception ex)
            {
                ClientLogging.HandleException(ex, true);
            }
        }

        /// <summary>
        /// Runs on a worker thread and must not touch controls. TestConnection runs only if Ping
        /// returned true; if Ping returns false, Result is false and no second call is made.
        /// </summary>
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            ServiceAccess serviceAccess = null;

            try
            {
                serviceAccess = new ServiceAccess();
                Boolean result = serviceAccess.ServiceClient.Ping();
                if (result)
                {
                    result = serviceAccess.ServiceClient.TestConnection();
                }
                e.Result = result;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Disconnects on success and on failure; the null check covers ServiceAccess
                // construction throwing.
                if (serviceAccess != null) serviceAccess.DisconnectFromService();
            }
        }

        private void DisableForm()
        {
            serverNameTextBox.IsEnabled = false;
            serverPortTextBox.IsEnabled = false;
            connectButton.IsEnabled = false;
            cancelButton.IsEnabled = false;
        }

        private void EnableForm()
        {
            serverNameTextBox.IsEnabled = true;
            serverPortTextBox.IsEnabled = true;
            connectButton.IsEnabled = true;
            cancelButton.IsEnabled = true;
        }

        private void connectButton_Click(Object sender, RoutedEventArgs e)
        {
            try
            {
                if (!Worker.IsBusy)
                {
                    if (String.IsNullOrEmpty(serverNameTextBox.Text))
                    {
                        MessageBox.Show(
                            "Please enter a server name to connect to and try again.",
                            "Initial Connection to AFM");
                        return;
                    }

                    // The port is stored even when empty; only the status text distinguishes the
                    // two cases.
                    ClientConfig.ServerName = serverNameTextBox.Text;
                    ClientConfig.ServerPort = serverPortTextBox.Text;

                    if (String.IsNullOrEmpty(serverPortTextBox.Text)) progressBarTextBlock.Text = String.Format("Connecting to http://{0}", serverNameTextBox.Text);
                    else progressBarTextBlock.Text = String.Format("Connecting to http://{0}:{1}", serverNameTextBox.Text, serverPortTextBox.Text);

                    DisableForm();
                    Worker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                // Restores the form if anything throws before or while the worker is started.
                EnableForm();
                ClientLogging.HandleException(ex, true);
            }
        }

        private void cancelButton_Click(Object sender, RoutedEventArgs e)
        {
            // False tells the ControlCompleted handler that the user left without connecting.
            MoveToNextStep = false;
            RaiseEvent(new RoutedEventArgs(ControlCompletedEvent));
        }
    }
}
