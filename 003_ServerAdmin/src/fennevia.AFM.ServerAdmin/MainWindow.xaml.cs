/*
 * Lets an administrator edit the AFM server's options and mapping, send the server commands and
 * manage its licences. The options are loaded from configuration in the constructor. On save they
 * are written back before the server is told to reload them. Every call to the AFM server goes
 * through RunOnServer, which runs it on a BackgroundWorker behind the IsWaiting overlay and hands
 * the result to a callback on the UI thread. Follow-up calls, such as a reload after validation or
 * a refresh after a reload, are started from those callbacks, so they run one after another.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using fennevia.AFM.Myob;
using fennevia.AFM.Shared;
using fennevia.AFM.ServerAdmin.AFMService;
using fennevia.AFM.ServerAdmin.AFMRegistrationService;

namespace fennevia.AFM.ServerAdmin
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml: the server options, the server's commands and the licences
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Dependency Properties

        /// <summary>
        /// The window's state is held in dependency properties so the XAML can bind to it; they can
        /// be read and set only on the UI thread, which is why background work copies what it needs
        /// first.
        /// </summary>
        public static readonly DependencyProperty OptionsProperty =
            DependencyProperty.Register("Options", typeof(AFMServerOptions), typeof(MainWindow), new UIPropertyMetadata(null));
        public AFMServerOptions Options
        {
            get { return (AFMServerOptions)GetValue(OptionsProperty); }
            set { SetValue(OptionsProperty, value); }
        }

        /// <summary>
        /// Filled by RefreshFromServer with the server's current registrations;
        /// renewLicenceButton_Click reads the selected one from the list view.
        /// </summary>
        public static readonly DependencyProperty RegistrationsProperty =
            DependencyProperty.Register("Registrations", typeof(List<AFMRegistration>), typeof(MainWindow), new UIPropertyMetadata(null));
        public List<AFMRegistration> Registrations
        {
            get { return (List<AFMRegistration>)GetValue(RegistrationsProperty); }
            set { SetValue(RegistrationsProperty, value); }
        }

        /// <summary>
        /// Filled together with Registrations by RefreshFromServer.
        /// </summary>
        public static readonly DependencyProperty ProcessorStatusProperty =
            DependencyProperty.Register("ProcessorStatus", typeof(AFMProcessorStatus), typeof(MainWindow), new UIPropertyMetadata(null));
        public AFMProcessorStatus ProcessorStatus
        {
            get { return (AFMProcessorStatus)GetValue(ProcessorStatusProperty); }
            set { SetValue(ProcessorStatusProperty, value); }
        }

        /// <summary>
        /// Filled only by a successful ACT! connection test.
        /// </summary>
        public static readonly DependencyProperty ActFieldNamesProperty =
            DependencyProperty.Register("ActFieldNames", typeof(List<string>), typeof(MainWindow), new UIPropertyMetadata(null));
        public List<string> ActFieldNames
        {
            get { return (List<string>)GetValue(ActFieldNamesProperty); }
            set { SetValue(ActFieldNamesProperty, value); }
        }

        /// <summary>
        /// RunOnServer sets this true before its worker starts and false again when the worker
        /// completes, whatever the outcome; WaitText holds the message shown meanwhile.
        /// </summary>
        public static readonly DependencyProperty IsWaitingProperty =
            DependencyProperty.Register("IsWaiting", typeof(bool), typeof(MainWindow), new UIPropertyMetadata(false));
        public bool IsWaiting
        {
            get { return (bool)GetValue(IsWaitingProperty); }
            set { SetValue(IsWaitingProperty, value); }
        }

        public static readonly DependencyProperty WaitTextProperty =
            DependencyProperty.Register("WaitText", typeof(string), typeof(MainWindow), new UIPropertyMetadata(""));
        public string WaitText
        {
            get { return (string)GetValue(WaitTextProperty); }
            set { SetValue(WaitTextProperty, value); }
        }

        /// <summary>
        /// The auto link and auto import modes, in the order of AutoLinkMode/AutoImportMode (0..2)
        /// </summary>
        public List<string> ModeNames
        {
            // A new list is built on each read.
            get { return new List<string> { "Contacts only", "Contacts and link existing companies", "Contacts, link existing companies and create new companies if required" }; }
        }

        #endregion

        #region Constructor

        public MainWindow()
        {
            InitializeComponent();

            // The options come from the local configuration here, while the server's state is only
            // fetched once the window has loaded.
            Options = new AFMServerOptions();
            Options.LoadFromConfiguration();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Runs a call on the AFM server in the background behind the wait overlay, then hands its result on
        /// </summary>
        private void RunOnServer(string waitText, Func<AFMServiceClient, object> call, Action<object> completed)
        {
            // The server's name and port are copied on the UI thread because Options is a
            // dependency property and cannot be read from the worker thread.
            string serverName = Options.ServerName;
            int serverPort = Options.ServerPort;

            var worker = new BackgroundWorker();
            // Each call opens its own ServiceAccess connection and disconnects it after the call
            // returns.
            worker.DoWork += (s, args) =>
            {
                ServiceAccess service = new ServiceAccess(serverName, serverPort);
                args.Result = call(service.ServiceClient);
                service.DisconnectFromService();
            };
            // The worker was started from the UI thread, so this handler runs back on it and may
            // touch the window.
            worker.RunWorkerCompleted += (s, args) =>
            {
                IsWaiting = false;

                // A fault from the AFM server carries a message meant for the user, so it is shown
                // as is. Any other error is logged and shown by ClientLogging. In both cases the
                // completed callback is skipped.
                if (args.Error is FaultException<AFMFault>)
                {
                    MessageBox.Show(this, ((FaultException<AFMFault>)args.Error).Detail.Message, Title);
                }
                else if (args.Error != null)
                {
                    ClientLogging.HandleException(args.Error, showMessage: true);
                }
                else
                {
                    completed(args.Result);
                }
            };

            WaitText = waitText;
            IsWaiting = true;
            worker.RunWorkerAsync();
        }

        private void RefreshFromServer()
        {
            // Both server calls run on one connection and come back packed in an object array:
            // index 0 holds the registrations, index 1 the processor status.
            RunOnServer("Connecting to the AFM server...",
                client => new object[] { client.GetCurrentRegistrations(), client.GetProcessorStatus() },
                result =>
                {
                    Registrations = (List<AFMRegistration>)((object[])result)[0];
                    ProcessorStatus = (AFMProcessorStatus)((object[])result)[1];
                });
        }

        private void ReloadServer(string message)
        {
            // The message is shown only after the reload succeeded, and the refresh that follows
            // is a second, separate RunOnServer call.
            RunOnServer("Reloading the server settings...", client => { client.ReloadConfiguration(); return null; },
                result => { MessageBox.Show(this, message, Title); RefreshFromServer(); });
        }

        /// <summary>
        /// Puts newly typed passwords into the options, encrypted with the keys the server decrypts them with
        /// </summary>
        private void TakePasswords()
        {
            // An empty password box leaves the stored value alone, so saving without retyping
            // keeps the previous password.
            if (myobPasswordBox.Password.Length > 0)
                Options.EncryptedMyobPassword = AFMSecurity.Encrypt(myobPasswordBox.Password, "");
            if (actPasswordBox.Password.Length > 0)
                Options.ActDatabasePassword = AFMSecurity.Encrypt(actPasswordBox.Password, "");
            // The link password is encrypted with a different key than the MYOB and ACT!
            // passwords.
            if (linkPasswordBox.Password.Length > 0)
                Options.EncryptedLinkPassword = AFMSecurity.Encrypt(linkPasswordBox.Password, "<LINK_PASSWORD_KEY>");
        }

        private void ForceOnServer(Action<AFMServiceClient> force, string what)
        {
            // The server call only asks for the job. The message tells the user it will start
            // later, naming it from the what text, for example "The server will start the auto
            // link within 15 seconds."
            RunOnServer("Contacting the AFM server...", client => { force(client); return null; },
                result => MessageBox.Show(this, String.Format("The server will start the {0} within 15 seconds.", what), Title));
        }

        #endregion

        #region Control Events

        private void thisWindow_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshFromServer();
        }

        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Passwords are taken before saving so retyped ones are written too, and the
                // configuration is written before the reload so the server reads the new values.
                // Errors in these two steps land in the catch below, while a failed reload is
                // reported by RunOnServer.
                TakePasswords();
                Options.SaveToConfiguration();
                ReloadServer("The options have been saved and the server has reloaded them.");
            }
            catch (Exception error)
            {
                ClientLogging.HandleException(error, showMessage: true);
            }
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void refreshButton_Click(object sender, RoutedEventArgs e)
        {
            RefreshFromServer();
        }

        private void refreshCacheButton_Click(object sender, RoutedEventArgs e)
        {
            RunOnServer("Refreshing the MYOB cache...", client => { client.RefreshEntireCache(); return null; },
                result => MessageBox.Show(this, "The MYOB cache has been refreshed.", Title));
        }

        private void testMyobButton_Click(object sender, RoutedEventArgs e)
        {
            // The test uses the options as edited in the window, including a newly typed password,
            // whether or not they have been saved.
            TakePasswords();
            // The options object is held in a local so the worker lambda does not read the Options
            // dependency property off the UI thread.
            AFMServerOptions options = Options;
            RunOnServer("Testing the MYOB connection...",
                client => client.TestCustomConnection(options.MyobDriver, options.MyobWriteDatafilePath, options.MyobExecutablePath, options.MyobUsername, options.EncryptedMyobPassword),
                result => MessageBox.Show(this, (bool)result ? "The MYOB connection test succeeded." : "The MYOB connection test failed.", Title));
        }

        private void testActButton_Click(object sender, RoutedEventArgs e)
        {
            TakePasswords();
            AFMServerOptions options = Options;
            RunOnServer("Testing the ACT! connection...",
                client =>
                {
                    // The field list is fetched only when the connection test did not throw; a
                    // failure skips it and is reported by RunOnServer.
                    client.TestCustomActConnection(options.ActDatabasePADFile, options.ActDatabaseUsername, options.ActDatabasePassword);
                    return client.GetAllFields(options.ActDatabasePADFile, options.ActDatabaseUsername, options.ActDatabasePassword, false);
                },
                result =>
                {
                    // The names start with one extra entry built by ActFieldInfo(true), followed
                    // by the display names of the database's fields in the order the server
                    // returned them.
                    ActFieldNames = new[] { new ActFieldInfo(true) }.Concat((List<ActFieldInfo>)result).Select(field => field.DisplayName).ToList();
                    MessageBox.Show(this, "The ACT! connection test succeeded.", Title);
                });
        }

        private void forceProcessorButton_Click(object sender, RoutedEventArgs e)
        {
            ForceOnServer(client => client.ForceProcessorStart(), "contact field sync");
        }

        private void forceAutoLinkButton_Click(object sender, RoutedEventArgs e)
        {
            ForceOnServer(client => client.ForceAutoLink(), "auto link");
        }

        private void forceAutoImportButton_Click(object sender, RoutedEventArgs e)
        {
            ForceOnServer(client => client.ForceAutoImport(), "auto import");
        }

        private void mappingButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The mapping is read from the local configuration into an object that the dialog
                // is given. Its XML is taken from that same object afterwards, so the dialog's
                // edits are what gets saved.
                ActProcessorConfig config = ActProcessorConfig.LoadFromXML(ConfigHelper.ActProcessorConfig);
                var window = new ManageActProcessorWindow(config) { Owner = this };
                if (window.ShowDialog() == true)
                {
                    string mappingXML = config.GetXML();
                    // The mapping is stored before any validation, so it stays saved even when
                    // validation fails; a failed validation only skips the reload.
                    ConfigHelper.ActProcessorConfig = mappingXML;

                    if (window.ValidateAfterClose)
                    {
                        AFMServerOptions options = Options;
                        RunOnServer("Validating the ACT! fields...",
                            client => { client.ValidateActFields(options.ActDatabasePADFile, options.ActDatabaseUsername, options.ActDatabasePassword, mappingXML); return null; },
                            result => ReloadServer("The ACT! fields have been validated and the server has reloaded the mapping."));
                    }
                    else
                    {
                        ReloadServer("The server has reloaded the mapping.");
                    }
                }
            }
            catch (Exception error)
            {
                ClientLogging.HandleException(error, showMessage: true);
            }
        }

        private void usersButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AFMUsers users = AFMUsers.LoadFromXML(ConfigHelper.AFMUsers);
                // The dialog's result is not checked: the users' XML is written back and the
                // server reloaded whenever the dialog closes.
                new UserManagementWindow(Options, users) { Owner = this }.ShowDialog();
                ConfigHelper.AFMUsers = users.GetXML();
                ReloadServer("The users have been saved and the server has reloaded them.");
            }
            catch (Exception error)
            {
                ClientLogging.HandleException(error, showMessage: true);
            }
        }

        private void addLicenceButton_Click(object sender, RoutedEventArgs e)
        {
            // The list is refreshed only when the registration dialog reports success.
            if (new RegistrationWindow(RegistrationMode.AddNewCode, null, Options) { Owner = this }.ShowDialog() == true)
                RefreshFromServer();
        }

        private void renewLicenceButton_Click(object sender, RoutedEventArgs e)
        {
            // A renewal needs a selected licence; without one, a message is shown and no dialog
            // opens.
            AFMRegistration selected = licencesListView.SelectedItem as AFMRegistration;
            if (selected == null)
                MessageBox.Show(this, "Select the licence to renew.", Title);
            else if (new RegistrationWindow(RegistrationMode.RenewExistingCode, selected, Options) { Owner = this }.ShowDialog() == true)
                RefreshFromServer();
        }

        private void trialButton_Click(object sender, RoutedEventArgs e)
        {
            // The company and email remembered from the last successful registration are sent with
            // the trial request, read here on the UI thread.
            var info = new AFMRegistrationInfo { CompanyName = ConfigHelper.LastUsedCompanyName, EmailAddress = ConfigHelper.LastUsedEmailAddress };
            RunOnServer("Activating the trial...",
                client =>
                {
                    // The trial registration comes from the licence server and is stored as XML in
                    // the local configuration. Only then is the AFM server told to activate the
                    // trial from that configuration. The using block disposes the licence client
                    // before that step.
                    using (AFMRegistrationServiceClient licenceServer = AFMRegistrationServiceClient.FromSettings())
                    {
                        ConfigHelper.TrialLicense = licenceServer.ActivateTrial(info).GetXML();
                    }
                    client.ActivateTrialFromConfig();
                    return null;
                },
                result => MessageBox.Show(this, "The trial has been activated.", Title));
        }

        #endregion
    }
}
