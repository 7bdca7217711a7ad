/*
 * Backs a dialog that edits a list of users and shows the logon names available for them.
 * CurrentUsers is taken from the AFMUsers passed in. The AddNewUser and RemoveUser routed commands
 * are enabled and run through the two CommandBinding handlers, which add entries to or remove
 * entries from that collection. On the first activation, the window asks the service for logon
 * names on a BackgroundWorker. IsLoadingUserLogons is true while that request runs, and the result
 * is sorted into UserLogons. Any failure leaves UserLogons empty. Errors are reported through
 * ClientLogging instead of escaping the handlers.
 */
using System;
using System.Timers;
using System.Diagnostics.Contracts;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using fennevia.AFM.Shared;

namespace fennevia.AFM.ServerAdmin
{
    /// <summary>
    /// Interaction logic for UserManagementWindow.xaml
    /// </summary>
    public partial class UserManagementWindow : Window
    {
        #region Dependency Properties

        /// <summary>
        /// Being an ObservableCollection lets bound lists see the Add and Remove calls made by the
        /// command handlers without rebinding.
        /// </summary>
        public static readonly DependencyProperty CurrentUsersProperty =
            DependencyProperty.Register("CurrentUsers", typeof(ObservableCollection<AFMUser>), typeof(UserManagementWindow), new UIPropertyMetadata(null));
        public ObservableCollection<AFMUser> CurrentUsers
        {
            get { return (ObservableCollection<AFMUser>)GetValue(CurrentUsersProperty); }
            set { SetValue(CurrentUsersProperty, value); }
        }

        /// <summary>
        /// Always replaced with a new list rather than edited in place, so each assignment raises a
        /// change notification. It is an empty list after any failure or when settings are
        /// incomplete.
        /// </summary>
        public static readonly DependencyProperty UserLogonsProperty =
            DependencyProperty.Register("UserLogons", typeof(List<string>), typeof(UserManagementWindow), new UIPropertyMetadata(null));
        public List<string> UserLogons
        {
            get { return (List<string>)GetValue(UserLogonsProperty); }
            set { SetValue(UserLogonsProperty, value); }
        }

        /// <summary>
        /// True only from just before the worker starts until its completion handler runs.
        /// </summary>
        public static readonly DependencyProperty IsLoadingUserLogonsProperty =
            DependencyProperty.Register("IsLoadingUserLogons", typeof(bool), typeof(UserManagementWindow), new UIPropertyMetadata(false));
        public bool IsLoadingUserLogons
        {
            get { return (bool)GetValue(IsLoadingUserLogonsProperty); }
            set { SetValue(IsLoadingUserLogonsProperty, value); }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Static instances shared by all windows; the handlers below identify them by reference.
        /// </summary>
        public static RoutedCommand AddNewUser = new RoutedCommand();
        public static RoutedCommand RemoveUser = new RoutedCommand();

        #endregion

        #region Constructor

        public UserManagementWindow(AFMServerOptions options, AFMUsers users)
        {
            InitializeComponent();

            // Starts false so the first Activated event triggers the logon load exactly once.
            Initialised = false;

            CurrentOptions = options;

            CurrentUsers = users.Users;
        }

        #endregion

        #region Private Properties

        private AFMServerOptions CurrentOptions
        {
            get; set;
        }

        private bool Initialised { get; set; }

        #endregion

        #region Private Methods

        private void Control_AddNewUser()
        {
            try
            {
                // The new user gets the placeholder name "Enter username" and HasBasic set to
                // true, so it appears ready for the name to be typed over.
                AFMUser newUser = new AFMUser("Enter username")
                {
                    HasBasic = true
                };
                CurrentUsers.Add(newUser);

                // Moving the current item in the default view makes controls bound to CurrentUsers
                // without their own view select the new row.
                ICollectionView defaultView = CollectionViewSource.GetDefaultView(CurrentUsers);
                defaultView.MoveCurrentTo(newUser);
            }
            catch (Exception error)
            {
                throw new UserException("Failed to add a new user", error);
            }
        }

        private void Control_RemoveUser(AFMUser user)
        {
            try
            {
                // Nothing changes unless the user confirms with OK. A user that is no longer in
                // the collection is ignored.
                if (MessageBox.Show("Are you sure you want to remove the selected user?", "Confirm Remove User", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    if (CurrentUsers.Contains(user))
                    {
                        CurrentUsers.Remove(user);
                    }
                }
            }
            catch (Exception error)
            {
                throw new UserException("Failed to remove the selected user", error);
            }
        }

        private void LoadUserLogins()
        {
            try
            {
                // The service is called only when the server name, a positive port, the PAD file
                // and the username are all set. The password may be empty. Otherwise UserLogons is
                // cleared without any network call.
                if ((!String.IsNullOrEmpty(CurrentOptions.ServerName)) &&
                    (CurrentOptions.ServerPort > 0) &&
                    (!String.IsNullOrEmpty(CurrentOptions.ActDatabasePADFile)) &&
                    (!String.IsNullOrEmpty(CurrentOptions.ActDatabaseUsername)))
                {
                    var worker = new System.ComponentModel.BackgroundWorker();
                    // Runs on a pool thread. It reads only the plain CurrentOptions property and
                    // never touches dependency properties. It creates its own ServiceAccess, so
                    // the connection is made here. Any exception, including a connect failure,
                    // arrives in args.Error.
                    worker.DoWork += (s, args) =>
                    {
                        ServiceAccess service = new ServiceAccess(CurrentOptions.ServerName, CurrentOptions.ServerPort);

                        args.Result = service.ServiceClient.GetUserLogons(CurrentOptions.ActDatabasePADFile, CurrentOptions.ActDatabaseUsername, CurrentOptions.ActDatabasePassword);
                    };
                    // Started from the UI thread, so this handler runs back on it, where setting
                    // the dependency properties is allowed.
                    worker.RunWorkerCompleted += (s, args) =>
                    {
                        IsLoadingUserLogons = false;

                        if (args.Error != null)
                        {
                            UserLogons = new List<string>();
                            ClientLogging.HandleException(args.Error, showMessage: true);
                        }
                        else if (args.Result is List<string>)
                        {
                            List<string> logons = (List<string>)args.Result;
                            // Sorted with the default culture-aware string order. For example,
                            // {"zed", "Amy", "bob"} becomes Amy, bob, zed.
                            UserLogons = logons.OrderBy(logon => logon).ToList();
                        }
                        else
                        {
                            UserLogons = new List<string>();
                        }
                    };

                    // Set before RunWorkerAsync so the flag is already true before the completion
                    // handler can clear it.
                    IsLoadingUserLogons = true;
                    worker.RunWorkerAsync();
                }
                else
                {
                    UserLogons = new List<string>();
                }
            }
            catch (Exception error)
            {
                // Catches only failures while setting up the worker. Errors inside DoWork come
                // through args.Error instead.
                IsLoadingUserLogons = false;
                UserLogons = new List<string>();

                ClientLogging.HandleException(error, showMessage: true);
            }
        }

        #endregion

        #region Control Events

        /// <summary>
        /// CanExecute stays false unless set. Adding is always allowed. Removing is allowed only
        /// when the parameter is an AFMUser whose IsDefault is false, so the default user cannot be
        /// removed through the command.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                if (e.Command == AddNewUser)
                {
                    e.CanExecute = true;
                }
                else if (e.Command == RemoveUser)
                {
                    if ((e.Parameter is AFMUser) &&
                        (!(e.Parameter as AFMUser).IsDefault))
                    {
                        e.CanExecute = true;
                    }
                }
            }
            catch (Exception error)
            {
                ClientLogging.HandleException(error, showMessage: true);
            }
        }

        /// <summary>
        /// The parameter type is checked again because Executed can be raised independently of
        /// CanExecute. UserExceptions thrown by the Control_ methods are reported here.
        /// </summary>
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (e.Command == AddNewUser)
                {
                    Control_AddNewUser();
                }
                else if (e.Command == RemoveUser)
                {
                    if (e.Parameter is AFMUser)
                    {
                        Control_RemoveUser(e.Parameter as AFMUser);
                    }
                }
            }
            catch (Exception error)
            {
                ClientLogging.HandleException(error, showMessage: true);
            }
        }

        private void closeButton_Click(Object sender, RoutedEventArgs e)
        {
            try
            {
                // Setting DialogResult closes a window shown with ShowDialog and returns true to
                // the caller. If the window was not shown as a dialog, the resulting exception is
                // reported instead.
                DialogResult = true;
            }
            catch (Exception error)
            {
                ClientLogging.HandleException(error, showMessage: true);
            }
        }

        /// <summary>
        /// Activated fires every time the window gains focus. The Initialised flag limits the logon
        /// load to the first activation, after the window is on screen.
        /// </summary>
        private void thisWindow_Activated(object sender, EventArgs e)
        {
            try
            {
                if (!Initialised)
                {
                    Initialised = true;

                    LoadUserLogins();
                }
            }
            catch (Exception error)
            {
                ClientLogging.HandleException(error, showMessage: true);
            }
        }

        #endregion
    }
}
