/*
 * Gets a licence for a serial number and passes it to the AFM server, either as a new registration
 * or as the renewal of an existing one. The install ID is worked out from the serial as it is
 * typed. On Register, a BackgroundWorker asks the licence server first and hands its reply to the
 * AFM server. Only when both calls succeed are the company and email remembered and the dialog
 * closed with a true result.
 */
using System;
using System.ComponentModel;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using fennevia.AFM.Myob;
using fennevia.AFM.Shared;
using fennevia.AFM.ServerAdmin.AFMRegistrationService;

namespace fennevia.AFM.ServerAdmin
{
    /// <summary>
    /// Interaction logic for RegistrationWindow.xaml: asks the licence server for a new or renewed registration
    /// and hands it to the AFM server
    /// </summary>
    public partial class RegistrationWindow : Window
    {
        #region Dependency Properties

        /// <summary>
        /// True while the registration worker runs.
        /// </summary>
        public static readonly DependencyProperty IsRegisteringProperty =
            DependencyProperty.Register("IsRegistering", typeof(bool), typeof(RegistrationWindow), new UIPropertyMetadata(false));
        public bool IsRegistering
        {
            get { return (bool)GetValue(IsRegisteringProperty); }
            set { SetValue(IsRegisteringProperty, value); }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// In RenewExistingCode mode existingRegistration must not be null. Its unlock code goes
        /// into the title, and its serial is shown and locked so the renewal keeps the same serial.
        /// </summary>
        public RegistrationWindow(RegistrationMode mode, AFMRegistration existingRegistration, AFMServerOptions options)
        {
            InitializeComponent();

            Mode = mode;
            ExistingRegistration = existingRegistration;
            CurrentOptions = options;

            // Prefilled with the values remembered after the last successful registration.
            companyTextBox.Text = ConfigHelper.LastUsedCompanyName;
            emailTextBox.Text = ConfigHelper.LastUsedEmailAddress;

            if (mode == RegistrationMode.RenewExistingCode)
            {
                Title = "Renew Licence " + existingRegistration.UnlockCode;
                serialTextBox.Text = existingRegistration.SerialNumber;
                serialTextBox.IsReadOnly = true;
            }
        }

        #endregion

        #region Private Properties

        private RegistrationMode Mode { get; set; }
        private AFMRegistration ExistingRegistration { get; set; }
        private AFMServerOptions CurrentOptions { get; set; }

        #endregion

        #region Control Events

        private void serialTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // The serial is trimmed and upper-cased the same way as in registerButton_Click,
                // so the install ID shown matches the serial that is sent. Any exception from
                // GenerateInstallID clears the field instead of surfacing.
                installIdTextBox.Text = AFMSecurity.GenerateInstallID(serialTextBox.Text.Trim().ToUpper());
            }
            catch (Exception)
            {
                installIdTextBox.Text = "";
            }
        }

        private void registerButton_Click(object sender, RoutedEventArgs e)
        {
            var info = new AFMRegistrationInfo
            {
                SerialNumber = serialTextBox.Text.Trim().ToUpper(),
                InstallID = installIdTextBox.Text,
                CompanyName = companyTextBox.Text,
                EmailAddress = emailTextBox.Text
            };
            // The window's state is copied into locals so the worker does not touch the window
            // from its own thread.
            RegistrationMode mode = Mode;
            AFMRegistration existing = ExistingRegistration;
            AFMServerOptions options = CurrentOptions;

            var worker = new BackgroundWorker();
            worker.DoWork += (s, args) =>
            {
                AFMRegistration registration;
                // The licence client is disposed before the AFM server is contacted. An error from
                // the licence server ends the work before anything on the AFM server changes.
                using (AFMRegistrationServiceClient licenceServer = AFMRegistrationServiceClient.FromSettings())
                {
                    registration = (mode == RegistrationMode.AddNewCode)
                        ? licenceServer.RegisterNewSerial(info)
                        : licenceServer.RenewExistingCode(existing, info);
                }

                ServiceAccess service = new ServiceAccess(options.ServerName, options.ServerPort);
                if (mode == RegistrationMode.AddNewCode)
                    service.ServiceClient.AddRegistration(registration);
                else
                    service.ServiceClient.RenewRegistration(existing, registration);
                service.DisconnectFromService();
            };
            worker.RunWorkerCompleted += (s, args) =>
            {
                IsRegistering = false;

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
                    // Remembered only on success, for the next registration and for the trial
                    // request in MainWindow.
                    ConfigHelper.LastUsedCompanyName = info.CompanyName;
                    ConfigHelper.LastUsedEmailAddress = info.EmailAddress;
                    // Setting DialogResult closes the window and makes ShowDialog return true,
                    // which is what makes MainWindow refresh its licence list.
                    DialogResult = true;
                }
            };

            IsRegistering = true;
            worker.RunWorkerAsync();
        }

        #endregion
    }
}
