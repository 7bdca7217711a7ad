/*
 * Links Act! contacts to MYOB customer and supplier cards in a one-off run on a BackgroundWorker,
 * so the WPF control stays responsive while it works. InitialiseControl must supply the service
 * and Act! helpers before Start is used. The Start click copies the company option into properties
 * and begins DoWork. DoWork makes sure the two card-ID fields exist, refreshes the server card
 * cache, migrates contacts that still hold a card identification, matches the rest by name and
 * writes the matched record IDs back. Each phase reports into its own slice of the progress bar
 * and checks for cancellation before the next one begins, and CacheRefreshRequired tells the host
 * whether any contact changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using System.ComponentModel;
using System.Collections.ObjectModel;

using Act.Framework;
using Act.Framework.Contacts;
using Act.Framework.Lookups;
using Act.Shared.Collections;

using fennevia.AFM.Shared;
using fennevia.AFM.Client.AFMService;

namespace fennevia.AFM.Client
{
    /// <summary>
    /// Interaction logic for MyobInitialiseControl.xaml
    /// </summary>
    public partial class MyobInitialiseControl : UserControl
    {
        // Declare the routed event
        public static readonly RoutedEvent ControlCompletedEvent = EventManager.RegisterRoutedEvent("ControlCompleted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MyobInitialiseControl));

        // Provide CLR accessors for the event
        public event RoutedEventHandler ControlCompleted
        {
            // Raised when a run succeeds, and when Cancel is clicked while no run is active. It
            // bubbles, so a containing window can listen for it to close or move on.
            add { AddHandler(ControlCompletedEvent, value); }
            remove { RemoveHandler(ControlCompletedEvent, value); }
        }

        /// <summary>
        /// Created once in the constructor and reused for every run. Its IsBusy flag is what stops
        /// a second run from starting.
        /// </summary>
        private BackgroundWorker InitialiseWorker;

        /// <summary>
        /// Both stay null until InitialiseControl is called, and DoWork dereferences them, so that
        /// call must come before Start.
        /// </summary>
        private ServiceAccess ServiceAccess { get; set; } = null;
        private ActHelper ActHelper { get; set; } = null;

        /// <summary>
        /// Snapshot of the company option, taken on the UI thread in startButton_Click. The worker
        /// thread reads these properties rather than the combo box items.
        /// </summary>
        private bool LinkCompanies { get; set; }
        private bool AddCompanies { get; set; }

        /// <summary>
        /// Match result for one contact. A null member means no card of that kind was matched in
        /// this run, including when the contact was already linked to one.
        /// </summary>
        private struct MyobCardInfo
        {
            public int? MyobCustomerCardRecordID;
            public int? MyobSupplierCardRecordID;
        }

        /// <summary>
        /// Only UpdateACTContacts sets this to true, once any contact is written. After
        /// construction nothing sets it back to false, so it stays true across later runs of the
        /// same control.
        /// </summary>
        private bool _CacheRefreshRequired;
        public bool CacheRefreshRequired { get { return _CacheRefreshRequired; } set { _CacheRefreshRequired = value; } }

        public MyobInitialiseControl()
        {
            InitializeComponent();

            CacheRefreshRequired = false;

            // Create the worker to initialise the data
            InitialiseWorker = new BackgroundWorker();
            // Progress reports drive the bar and its caption. Cancellation is polled at the checks
            // inside DoWork and its helpers.
            InitialiseWorker.WorkerReportsProgress = true;
            InitialiseWorker.WorkerSupportsCancellation = true;
            InitialiseWorker.DoWork += new DoWorkEventHandler(InitialiseWorker_DoWork);
            InitialiseWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(InitialiseWorker_RunWorkerCompleted);
            InitialiseWorker.ProgressChanged += new ProgressChangedEventHandler(InitialiseWorker_ProgressChanged);

        }

        /// <summary>
        /// Binds the helpers and loads the two saved options into the UI. Company mode 0 selects no
        /// companies, 1 selects link only, and any other value, such as 2, selects link and create.
        /// </summary>
        public void InitialiseControl(ServiceAccess serviceAccess, ActHelper actHelper)
        {
            ServiceAccess = serviceAccess;
            ActHelper = actHelper;

            if (ClientConfig.ShowInitOnConnect)
                alwaysShowDialog.IsChecked = true;
            else
                alwaysShowDialog.IsChecked = false;

            switch (ClientConfig.InitCompanyMode)
            {
                case 0: noCompanies.IsSelected = true; break;
                case 1: linkCompanies.IsSelected = true; break;
                default: linkCreateCompanies.IsSelected = true; break;
            }


        }

        /// <summary>
        /// Runs on the UI thread when the worker was started from it, so the controls can be set
        /// directly. The bar becomes visible on the first report, a non-string state clears the
        /// caption, and any error while updating the display is swallowed so it cannot end the run.
        /// </summary>
        private void InitialiseWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                progressBar.Visibility = Visibility.Visible;
                progressBar.Value = e.ProgressPercentage;
                if (e.UserState is string)
                    progressBarTextBlock.Text = (string)e.UserState;
                else
                    progressBarTextBlock.Text = "";
            }
            catch
            { }
        }

        /// <summary>
        /// Returns the control to its idle look so it can be reused. It does not cancel or check a
        /// run that is in progress.
        /// </summary>
        public void ResetControl()
        {
            progressBar.Value = 0;
            progressBarTextBlock.Text = "";
            progressBar.Visibility = Visibility.Collapsed;
            startButton.IsEnabled = true;

            cancelButton.IsEnabled = true;
            cancelButtonTextBlock.Text = "Cancel";
        }

        private void InitialiseWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Both buttons are re-enabled before the outcome is examined, so the user can
                // retry after any result.
                startButton.IsEnabled = true;

                cancelButton.IsEnabled = true;
                cancelButtonTextBlock.Text = "Cancel";

                // A failure from DoWork is rethrown with context into the catch below, so it is
                // logged and shown through HandleException instead of escaping the event handler.
                // ControlCompleted is not raised in this case.
                if (e.Error != null)
                {
                    progressBar.Value = 0;
                    progressBarTextBlock.Text = "Failed";

                    throw new Exception("Failed to initialise AFM", e.Error);
                }

                // Cancelled reflects the e.Cancel value set at the end of DoWork.
                if (e.Cancelled)
                {
                    progressBar.Value = 0;
                    progressBarTextBlock.Text = "Cancelled";
                }
                else
                {
                    progressBar.Value = 100;
                    progressBarTextBlock.Text = "Complete";

                    // Only a run that neither failed nor was cancelled reaches this line and
                    // raises ControlCompleted.
                    RaiseEvent(new RoutedEventArgs(ControlCompletedEvent));
                }
            }
            catch (Exception ex)
            {
                ClientLogging.HandleException(ex, true);
            }
        }

        /// <summary>
        /// Phases run in a fixed order. The fields must exist before contacts are read or written,
        /// and the cache refresh comes before the card lists are fetched from the server.
        /// </summary>
        private void InitialiseWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Field creation and the cache refresh cannot be interrupted by cancellation. The
                // first check comes only after both have finished.
                CreateACTFields();

                // Refresh the cache
                InitialiseWorker.ReportProgress(10, "Loading latest cards from MYOB...");

                AFMServiceClient client = ServiceAccess.ServiceClient;
                client.RefreshCardsCache();

                // Build up the list of contacts to migrate and refresh the cache...
                if (!InitialiseWorker.CancellationPending)
                {
                    ObservableCollection<MyobCacheCardLite> customerCards;
                    // Returns null when cancelled or when either card-ID field is missing.
                    // customerCards is filled in both cases and is reused for the name matching
                    // below.
                    Dictionary<Guid, int> contacts = GetContactsToMigrate(out customerCards);

                    // Migrate the DB
                    if (!InitialiseWorker.CancellationPending)
                    {
                        // A null list means there is nothing to migrate, and the run goes on to
                        // name matching if it was not cancelled.
                        if (contacts != null)
                            MigrateACTContacts(contacts);

                        // Build up the list of contacts to link and refresh the cache...
                        if (!InitialiseWorker.CancellationPending)
                        {
                            // GetACTLinks returns null only when cancellation is pending, so the
                            // check that follows keeps a null from reaching UpdateACTContacts.
                            Dictionary<Guid, MyobCardInfo> links = GetACTLinks(customerCards);

                            // Write it out
                            if (!InitialiseWorker.CancellationPending)
                            {
                                int addedCompanies;
                                // The count of created companies is not used any further here.
                                UpdateACTContacts(links, LinkCompanies, AddCompanies, out addedCompanies);
                            }
                        }
                    }

                }

                // Marks the result as cancelled if a request arrived at any point, even after the
                // last phase finished.
                e.Cancel = InitialiseWorker.CancellationPending;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Creates the two integer contact fields if either is missing; when both already exist it
        /// returns without taking a lock. Creating them needs an exclusive database lock, so it
        /// fails early with a user-facing message when that lock cannot be taken immediately.
        /// </summary>
        private void CreateACTFields()
        {
            bool createdLock = false;

            try
            {
                ContactFieldDescriptor customerCardIDField = ActHelper.GetContactFieldFromDisplayName("MYOB Customer Card ID");
                ContactFieldDescriptor supplierCardIDField = ActHelper.GetContactFieldFromDisplayName("MYOB Supplier Card ID");

                if ((customerCardIDField == null) || (supplierCardIDField == null))
                {
                    // We now need to lock down the ACT! DB while we create these fields...
                    if (!ActHelper.CurrentFramework.Database.CanILockImmediately())
                    {
                        throw new UserException("The ACT! database cannot be locked to craete the AFM fields.\n\nPlease make sure everyone else is logged out and the database is unlocked before trying again.");
                    }

                    try
                    {
                        ActHelper.CurrentFramework.Database.LockDatabase(DatabaseLockReason.Other, "Database is locked to create the ACT! fields for ACT! Link for MYOB.");
                    }
                    catch (Exception ex)
                    {
                        throw new UserException("Could not lock the ACT! database before attempting to create the AFM fields.", ex);
                    }
                    // Set only after LockDatabase succeeds, so the finally block releases only a
                    // lock that this method took.
                    createdLock = true;

                    if (customerCardIDField == null)
                    {
                        ClientLogging.Log(String.Format("CreateACTFields: Creating ACT! field '{0}'", "MYOB Customer Card ID"));
                        ActHelper.CreateContactField("MYOB Customer Card ID", Act.Framework.Database.FieldDataType.Integer);
                        ClientLogging.Log(String.Format("CreateACTFields: Created ACT! field '{0}'", "MYOB Customer Card ID"));
                    }
                    if (supplierCardIDField == null)
                    {
                        ClientLogging.Log(String.Format("CreateACTFields: Creating ACT! field '{0}'", "MYOB Supplier Card ID"));
                        ActHelper.CreateContactField("MYOB Supplier Card ID", Act.Framework.Database.FieldDataType.Integer);
                        ClientLogging.Log(String.Format("CreateACTFields: Created ACT! field '{0}'", "MYOB Supplier Card ID"));
                    }
                }
            }
            catch (UserException uex)
            {
                // UserException is passed on unchanged so its message reaches the user. Any other
                // exception is wrapped with context.
                ClientLogging.Log("CreateACTFields: Failed to create the ACT! fields", uex);
                throw uex;
            }
            catch (Exception ex)
            {
                ClientLogging.Log("CreateACTFields: Failed to create the ACT! fields", ex);
                throw new Exception("CreateACTFields: Failed to create the ACT! fields", ex);
            }
            finally
            {
                // If unlocking fails, the exception thrown from this finally block replaces any
                // exception already propagating from the code above.
                try
                {
                    if (createdLock)
                    {
                        ActHelper.CurrentFramework.Database.UnlockDatabase();
                    }

                }
                catch (Exception oex)
                {
                    ClientLogging.Log("CreateACTFields: Failed to unlock the database after creating the ACT! fields", oex);
                    throw new Exception("CreateACTFields: Failed to unlock the database after creating the ACT! fields", oex);
                }
            }
        }

        /// <summary>
        /// Finds contacts that hold a card identification string in 'MYOB Card ID' but have no
        /// customer record ID yet, and maps each to the record ID of a cached customer card with
        /// that identification. Progress runs from 25 to 40; with 4 contacts, the second reports 25
        /// + (int)(0.5 * 15) = 32.
        /// </summary>
        private Dictionary<Guid, int> GetContactsToMigrate(out ObservableCollection<MyobCacheCardLite> customerCards)
        {
            int total = 0;

            try
            {
                // Now we need to get all the ACT! contacts with a MYOB Card ID
                InitialiseWorker.ReportProgress(20, "Reading customer cards from the server...");
                customerCards = ServiceAccess.ServiceClient.GetAllMyobCacheCustomerCards();

                Act.Framework.Contacts.ContactFieldDescriptor cardIDField = ActHelper.GetContactFieldFromDisplayName("MYOB Card ID");
                Act.Framework.Contacts.ContactFieldDescriptor customerCardIDField = ActHelper.GetContactFieldFromDisplayName("MYOB Customer Card ID");

                if ((cardIDField != null) && (customerCardIDField != null))
                {
                    Act.Framework.Lookups.CriteriaColumn cardColumn = ActHelper.GetContactCriteriaColumn(cardIDField);
                    Act.Framework.Lookups.CriteriaColumn customerCardColumn = ActHelper.GetContactCriteriaColumn(customerCardIDField);

                    if (cardColumn == null) throw new UserException(String.Format("Could not find the '{0}' column to check for contacts to migrate", "MYOB Card ID"));
                    if (customerCardColumn == null) throw new UserException(String.Format("Could not find the '{0}' column to check for contacts to migrate", "MYOB Customer Card ID"));

                    // We need to lookup all contacts with a MYOB Card ID and no MYOB Customer Card ID
                    // because they contain a reference to the card identification rather than the record ID
                    List<Criteria> criteriaList = new List<Criteria>();
                    // Begin opens the group and And adds the second condition, giving: card ID
                    // present and customer card ID empty.
                    criteriaList.Add(new Criteria(LogicalOperator.Begin, 0, 0, cardColumn, OperatorEnum.IsNotNull, ValueEnum.Null));     // (MYOB Card ID Is Not Null
                    criteriaList.Add(new Criteria(LogicalOperator.And, 0, 0, customerCardColumn, OperatorEnum.EqualTo, ValueEnum.Null));  // AND MYOB Customer Card ID Equals Null

                    InitialiseWorker.ReportProgress(25, "Searching for ACT! contacts to migrate...");
                    Act.Framework.Contacts.ContactList matchingContacts = ActHelper.LookupContacts(criteriaList);
                    // When the lookup finds nothing the loop below does not run, so the zero total
                    // is never divided by.
                    total = matchingContacts.Count;

                    Dictionary<Guid, int> contacts = new Dictionary<Guid, int>();
                    int index = 1;
                    foreach (Act.Framework.Contacts.Contact actContact in matchingContacts)
                    {
                        if (InitialiseWorker.CancellationPending)
                            return null;

                        InitialiseWorker.ReportProgress(25 + (int)(((double)index / (double)total) * 15), "Building migration details...");
                        index++;

                        string myobCardID = ActHelper.GetContactMyobCardID(actContact);

                        if (!String.IsNullOrEmpty(myobCardID))
                        {
                            // The comparison ignores case under the current culture. When several
                            // cards share the identification, the first in cache order wins.
                            // Contacts with no matching card are left out of the result.
                            IEnumerable<int> matchingCustomerCardRecordIDs = customerCards.Where(customerCard => customerCard.CardIdentification.Equals(myobCardID, StringComparison.CurrentCultureIgnoreCase)).Select(customerCard => customerCard.CardRecordID);
                            if (matchingCustomerCardRecordIDs.Any())
                                contacts.Add(actContact.ID, matchingCustomerCardRecordIDs.First());
                        }
                    }
                    return contacts;
                }
                // A missing field means no contacts of the old form can exist, so there is nothing
                // to migrate.
                return null;

            }
            catch (UserException uex)
            {
                throw uex;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to build up the list of ACT! contacts to migrate", ex);
            }
        }

        /// <summary>
        /// Rewrites each listed contact to the customer card record ID found for it and returns how
        /// many were changed. Progress moves from 40 to 60, so contact 3 of 10 reports 40 +
        /// (int)(0.3 * 20) = 46. A contact that can no longer be found is skipped. Cancellation is
        /// checked after each contact, so the current one is finished first.
        /// </summary>
        private int MigrateACTContacts(Dictionary<Guid, int> contacts)
        {
            try
            {
                int index = 1;
                int total = 0;

                // An empty dictionary skips the loop, so the zero count is never divided by.
                int totalContacts = contacts.Count;

                foreach (Guid contactID in contacts.Keys)
                {
                    InitialiseWorker.ReportProgress(40 + (int)(((double)index / (double)totalContacts) * 20), "Migrating ACT! contacts...");

                    int cardRecordID = contacts[contactID];

                    Act.Framework.Contacts.Contact actContact = ActHelper.GetContactUsingID(contactID);

                    if (actContact != null)
                    {
                        ActHelper.MigrateMyobCardID(actContact, cardRecordID);
                        total++;
                    }
                    if (InitialiseWorker.CancellationPending)
                        return total;

                    index++;
                }
                return total;
            }
            catch (Exception ex)
            {
                throw new Exception("Error occurred while migrating the linked ACT! to use the MYOB card record ID", ex);
            }
        }

        /// <summary>
        /// Matches each Act! contact to cached customer and supplier cards by name, skipping any
        /// card kind the contact is already linked to. A card matches when its lowercased name
        /// equals the contact's company or 'Last, First' name, each lowercased with single quotes
        /// doubled, so O'Brien, Pat becomes o''brien, pat. Only contacts with at least one new
        /// match are returned, and progress runs from 65 to 80.
        /// </summary>
        private Dictionary<Guid, MyobCardInfo> GetACTLinks(ObservableCollection<MyobCacheCardLite> cacheCards)
        {
            int total = 0;
            string actCompanyName = null;
            string actContactName = null;

            try
            {
                InitialiseWorker.ReportProgress(60, "Reading supplier cards from the server...");
                ObservableCollection<MyobCacheCardLite> cacheSupplierCards = ServiceAccess.ServiceClient.GetAllMyobCacheSupplierCards();

                InitialiseWorker.ReportProgress(65, "Loading ACT! contacts...");
                ContactList allContacts = ActHelper.AllContacts;
                total = allContacts.Count;

                Dictionary<Guid, MyobCardInfo> contacts = new Dictionary<Guid, MyobCardInfo>();

                int index = 1;
                foreach (Contact actContact in allContacts)
                {
                    // Returns null on cancellation. DoWork relies on its own check to avoid using
                    // that null.
                    if (InitialiseWorker.CancellationPending)
                        return null;

                    InitialiseWorker.ReportProgress(65 + (int)(((double)index / (double)total) * 15), "Matching ACT! contacts...");
                    index++;

                    actCompanyName = actContact.Company;
                    actContactName = String.Format("{0}, {1}", actContact.LastName, actContact.FirstName);
                    if (!String.IsNullOrEmpty(actCompanyName))
                        actCompanyName = actCompanyName.Replace("'", "''").ToLower();
                    if (!String.IsNullOrEmpty(actContactName))
                        actContactName = actContactName.Replace("'", "''").ToLower();

                    MyobCardInfo myobCardInfo = new MyobCardInfo();

                    // An existing link is kept: matching for that card kind is skipped and its
                    // member stays null.
                    int? linkedCustomerCardID = ActHelper.GetContactMyobCustomerCardRecordID(actContact);
                    if (!linkedCustomerCardID.HasValue)
                    {
                        IEnumerable<MyobCacheCardLite> matchingCustomerCards = cacheCards.Where(cacheCard => (!String.IsNullOrEmpty(actCompanyName) && cacheCard.Name.ToLower() == actCompanyName) || (!String.IsNullOrEmpty(actContactName) && cacheCard.Name.ToLower() == actContactName));
                        // When several cards share the name, the first one in cache order is
                        // taken.
                        if (matchingCustomerCards.Any())
                            myobCardInfo.MyobCustomerCardRecordID = matchingCustomerCards.First().CardRecordID;
                    }

                    int? linkedSupplierCardID = ActHelper.GetContactMyobSupplierCardRecordID(actContact);
                    if (!linkedSupplierCardID.HasValue)
                    {
                        IEnumerable<MyobCacheCardLite> matchingSupplierCards = cacheSupplierCards.Where(cacheSupplierCard => (!String.IsNullOrEmpty(actCompanyName) && cacheSupplierCard.Name.ToLower() == actCompanyName) || (!String.IsNullOrEmpty(actContactName) && cacheSupplierCard.Name.ToLower() == actContactName));
                        if (matchingSupplierCards.Any())
                            myobCardInfo.MyobSupplierCardRecordID = matchingSupplierCards.First().CardRecordID;
                    }

                    if (myobCardInfo.MyobCustomerCardRecordID.HasValue || myobCardInfo.MyobSupplierCardRecordID.HasValue)
                    {
                        // Guards against the same contact ID appearing twice in the list, which
                        // would make Add throw.
                        if (!contacts.ContainsKey(actContact.ID))
                            contacts.Add(actContact.ID, myobCardInfo);
                    }
                }

                return contacts;

            }
            catch (Exception ex)
            {
                throw new Exception("Failed to build up the list of links between MYOB and ACT!", ex);
            }
        }

        /// <summary>
        /// Writes each matched pair of record IDs to its contact and returns how many were written.
        /// addedCompanies counts the calls where AddCompanyLink returned true. Progress runs from
        /// 80 to 100, and cancellation is checked after each contact.
        /// </summary>
        private int UpdateACTContacts(Dictionary<Guid, MyobCardInfo> contacts, bool linkCompanies, bool addCompanies, out int addedCompanies)
        {
            try
            {
                int index = 1;
                int total = 0;
                int totalContacts = contacts.Count;
                addedCompanies = 0;

                foreach (Guid contactID in contacts.Keys)
                {
                    // An empty dictionary skips the loop, so the zero count is never divided by.
                    InitialiseWorker.ReportProgress(80 + (int)(((double)index / (double)totalContacts) * 20), "Updating ACT! contacts...");

                    MyobCardInfo myobCardInfo = contacts[contactID];

                    if (myobCardInfo.MyobCustomerCardRecordID.HasValue || myobCardInfo.MyobSupplierCardRecordID.HasValue)
                    {
                        Act.Framework.Contacts.Contact actContact = ActHelper.GetContactUsingID(contactID);

                        if (actContact != null)
                        {
                            ActHelper.SetContactMyobCardIDs(actContact, myobCardInfo.MyobCustomerCardRecordID, myobCardInfo.MyobSupplierCardRecordID);
                            total++;
                            CacheRefreshRequired = true;

                            // addCompanies is passed straight through, so it is true only under
                            // the link-and-create option.
                            if (linkCompanies)
                            {
                            // Try linking it to it's associated company if present and not linked
                            if (ActHelper.AddCompanyLink(actContact, addCompanies))
                                    addedCompanies++;

                            }
                        }
                    }

                    if (InitialiseWorker.CancellationPending)
                        return total;

                    index++;
                }
                return total;
            }
            catch (Exception ex)
            {
                throw new Exception("Error occurred while updating the ACT! contacts with the matched MYOB card IDs", ex);
            }
        }

        /// <summary>
        /// The selected company option is copied into LinkCompanies and AddCompanies before the
        /// worker starts, because the worker thread cannot read WPF controls. A click while a run
        /// is busy does nothing, and Start stays disabled until RunWorkerCompleted re-enables it.
        /// </summary>
        private void startButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                try
                {
                    if (!InitialiseWorker.IsBusy)
                    {
                        startButton.IsEnabled = false;

                        if (noCompanies.IsSelected)
                        {
                            LinkCompanies = false;
                            AddCompanies = false;
                        }
                        else if (linkCompanies.IsSelected)
                        {
                            LinkCompanies = true;
                            AddCompanies = false;
                        }
                        else
                        {
                            LinkCompanies = true;
                            AddCompanies = true;
                        }

                        InitialiseWorker.RunWorkerAsync();
                    }
                }
                catch (Exception ex)
                {
                    // Start is re-enabled here only when launching the run failed; otherwise
                    // RunWorkerCompleted does it.
                    startButton.IsEnabled = true;

                    ClientLogging.HandleException(ex, true);
                }
            }
            finally
            {
                // Clears any cursor override on every exit path.
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Cancelling is cooperative: CancelAsync only sets CancellationPending, which DoWork and
        /// its loops poll. Until RunWorkerCompleted restores it, the button stays disabled and
        /// relabelled. When no run is active, the button instead closes by raising
        /// ControlCompleted.
        /// </summary>
        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (InitialiseWorker.IsBusy)
                {
                    InitialiseWorker.CancelAsync();

                    cancelButtonTextBlock.Text = "Cancelling";
                    cancelButton.IsEnabled = false;
                }
                else
                {
                    RaiseEvent(new RoutedEventArgs(ControlCompletedEvent));
                }
            }
            catch (Exception ex)
            {
                cancelButton.IsEnabled = true;

                ClientLogging.HandleException(ex, true);
            }
        }

        /// <summary>
        /// This handler and the next keep the saved show-on-connect option in step with the
        /// checkbox.
        /// </summary>
        private void alwaysShowDialog_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                ClientConfig.ShowInitOnConnect = true;
            }
            catch (Exception ex)
            {
                ClientLogging.HandleException(ex, true);
            }
        }

        private void alwaysShowDialog_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                ClientConfig.ShowInitOnConnect = false;
            }
            catch (Exception ex)
            {
                ClientLogging.HandleException(ex, true);
            }
        }

        /// <summary>
        /// Saves the option as 0, 1 or 2, the same values InitialiseControl reads back.
        /// </summary>
        private void companyComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (noCompanies.IsSelected)
                    ClientConfig.InitCompanyMode = 0;
                else if (linkCompanies.IsSelected)
                    ClientConfig.InitCompanyMode = 1;
                else
                    ClientConfig.InitCompanyMode = 2;
            }
            catch (Exception ex)
            {
                ClientLogging.HandleException(ex, true);
            }
        }
    }
}
