/*
 * Runs a contact lookup dialog that asks the service for matching card record IDs, then keeps the
 * ACT! contacts whose card record ID is in (or absent from) that set. Control_StartLookup reads
 * the chosen radio button, value, include/exclude choice and date range into a LookupParameters
 * object and hands it to a BackgroundWorker. DoWork calls one ServiceClient finder and scans
 * ActHelper.AllContacts, reporting progress along the way. RunWorkerCompleted hands the resulting
 * ContactList to ActHelper.SetCurrentLookup and closes the dialog. Routed commands drive the flow:
 * CanExecute checks the inputs, and Executed starts, cancels or closes.
 */
using Act.Framework.Contacts;
using fennevia.AFM.Shared;
using System;
using System.Windows;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Generic;

namespace fennevia.AFM.Client
{
    public partial class LookupWindow
        : Window
    {
        // need to make sure the static routed command are unique for each window
        // ie can't just use the static import from the Constants
        public static readonly RoutedCommand PerformLookup = new RoutedCommand();
        public static readonly RoutedCommand CancelLookup = new RoutedCommand();

        /// <summary>
        /// One worker is reused for every lookup, so IsBusy is what stops a second lookup from
        /// starting while one is running.
        /// </summary>
        BackgroundWorker LookupWorker;
        /// <summary>
        /// Picks which ServiceClient finder DoWork calls, and what type LookupParameters.Value must
        /// hold for that finder.
        /// </summary>
        private enum LookupType
        {
            Item,
            ItemDescription,
            TotalOutstanding,
            TotalPaid,
            InvoiceNumber
        }

        /// <summary>
        /// Decides whether matching contacts are kept (IncludeGreaterThan) or left out
        /// (ExcludeLessThanOrEqualTo) when DoWork scans the contacts.
        /// </summary>
        private enum LookupSwitch
        {
            IncludeGreaterThan,
            ExcludeLessThanOrEqualTo
        }

        /// <summary>
        /// Copies the control values on the UI thread, so DoWork reads only this object and never
        /// touches WPF controls from the worker thread.
        /// </summary>
        private class LookupParameters
        {
            public LookupType LookupType { get; set; }
            public LookupSwitch LookupSwitch { get; set; }
            public object Value { get; set; }
            public bool IsDateFilterActive { get; set; }
            public DateTime FromDate { get; set; }
            public DateTime ToDate { get; set; }
        }

        private ServiceAccess ServiceAccess { get; set; }
        private ActHelper ActHelper { get; set; }
        private ObservableCollection<MyobCacheItem> MyobItems { get; set; }

        public LookupWindow(ServiceAccess serviceAccess, ActHelper actHelper, ObservableCollection<MyobCacheItem> items)
        {
            InitializeComponent();

            ServiceAccess = serviceAccess;
            ActHelper = actHelper;
            MyobItems = items;

            // Progress and cancellation are both turned on, because DoWork calls ReportProgress
            // and polls CancellationPending.
            LookupWorker = new BackgroundWorker();
            LookupWorker.WorkerReportsProgress = true;
            LookupWorker.WorkerSupportsCancellation = true;
            LookupWorker.DoWork += new DoWorkEventHandler(LookupWorker_DoWork);
            LookupWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(LookupWorker_RunWorkerCompleted);
            LookupWorker.ProgressChanged += new ProgressChangedEventHandler(LookupWorker_ProgressChanged);
            // Note that the closing of this dialog needs to happen in the completed worker: as the data comes
            // over the async service, the window needs to be closed explicitly after it if required.

            fromDatePicker.SelectedDate = System.DateTime.Now.AddMonths(-1);
            // By default the date range covers the last month, up to now; it is only sent to the
            // service when the date filter box is checked.
            toDatePicker.SelectedDate = System.DateTime.Now;

            // The combo box binds to the same collection that is stored in MyobItems, so changes
            // to that collection show up in the list.
            itemComboBox.ItemsSource = items;
        }

        /// <summary>
        /// Runs on the UI thread. A ReportProgress call with no user state passes null, which
        /// clears the text, as happens on every step of the contact scan.
        /// </summary>
        private void LookupWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                progressBar.Value = e.ProgressPercentage;
                if (e.UserState is string)
                    progressTextBlock.Text = (string)e.UserState;
                else
                    progressTextBlock.Text = "";
            }
            catch { }
        }

        /// <summary>
        /// Runs on the UI thread after DoWork ends, whether it returned, was cancelled or threw.
        /// </summary>
        private void LookupWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Rethrowing sends worker errors, such as an ArgumentException from DoWork or a
                // failure in a service call, into the same catch that is used for the other
                // failures below.
                if (e.Error != null)
                {
                    throw e.Error;
                }

                if (e.Cancelled)
                {
                    // User cancelled the processing, do nothing
                    progressTextBlock.Text = "Cancelled";
                    progressBar.Value = 0;
                }
                else
                {
                    // A null result also falls to the else branch, for example when DoWork got an
                    // argument that was not a LookupParameters.
                    if (e.Result is ContactList)
                    {
                        // The lookup was performed async and we have a result
                        // Upon completion, the list is set and the dialog closed
                        progressTextBlock.Text = "Complete";
                        progressBar.Value = 100;
                        ActHelper.SetCurrentLookup((ContactList)e.Result);
                        // Setting DialogResult closes the window opened with ShowDialog, which is
                        // why closing waits for this handler.
                        DialogResult = true;
                    }
                    else
                    {
                        throw new Exception("Failed to perform the lookup");
                    }
                }
            }
            catch (Exception ex)
            {
                ClientLogging.HandleException(ex, true);
            }
        }

        /// <summary>
        /// Runs on the worker thread, and its work has two stages: the service call fills
        /// recordIDs, then the ACT! contacts are filtered against them. Progress moves from 0 to 50
        /// through the contact scan and then to 90.
        /// </summary>
        private void LookupWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (e.Argument is LookupParameters)
            {
                LookupParameters parameters = (LookupParameters)e.Argument;
                // The dates stay null unless the filter is active, so the service finders get no
                // date range.
                DateTime? fromDate = null;
                DateTime? toDate = null;
                if (parameters.IsDateFilterActive)
                {
                    fromDate = parameters.FromDate;
                    toDate = parameters.ToDate;
                }

                ObservableCollection<int> recordIDs = new ObservableCollection<int>();
                LookupWorker.ReportProgress(0, "Searching MYOB for matching cards...");

                // Each case checks the runtime type of Value before it casts, and throws
                // ArgumentException if the type is wrong. The Item and ItemDescription cases both
                // call FindItemDescription, one with the cache item's ItemName and one with the
                // typed text.
                switch (parameters.LookupType)
                {
                    case LookupType.Item:
                        // Object is the MyobCacheItem, Description fields will contain the name
                        if (parameters.Value is MyobCacheItem)
                        {
                            string description = (parameters.Value as MyobCacheItem).ItemName;
                            recordIDs = ServiceAccess.ServiceClient.FindItemDescription(description, fromDate, toDate);
                        }
                        else
                        {
                            throw new ArgumentException("The LookupParameters value needs to be a MyobCacheItem for the Item lookup");
                        }
                        break;
                    case LookupType.ItemDescription:
                        if (parameters.Value is string)
                        {
                            string description = (string)parameters.Value;
                            recordIDs = ServiceAccess.ServiceClient.FindItemDescription(description, fromDate, toDate);
                        }
                        else
                        {
                            throw new ArgumentException("The LookupParameters value needs to be a string for the ItemDescription lookup");
                        }
                        break;
                    case LookupType.TotalOutstanding:
                        if (parameters.Value is double)
                        {
                            double amount = (double)parameters.Value;
                            recordIDs = ServiceAccess.ServiceClient.FindCardsOutstanding(amount, fromDate, toDate);
                        }
                        else
                        {
                            throw new ArgumentException("The LookupParameters value needs to be a double for the TotalOutstanding lookup");
                        }
                        break;
                    case LookupType.TotalPaid:
                        if (parameters.Value is double)
                        {
                            double amount = (double)parameters.Value;
                            recordIDs = ServiceAccess.ServiceClient.FindCardsTotalPaid(amount, fromDate, toDate);
                        }
                        else
                        {
                            throw new ArgumentException("The LookupParameters value needs to be a double for the TotalPaid lookup");
                        }
                        break;
                    case LookupType.InvoiceNumber:
                        if (parameters.Value is string)
                        {
                            string invoiceNumber = (string)parameters.Value;
                            string invoiceUID = "";
                            // Only the returned record IDs are used. The invoice UID passed back
                            // through the out argument is not read.
                            recordIDs = ServiceAccess.ServiceClient.FindInvoiceNumber(out invoiceUID, invoiceNumber, fromDate, toDate);
                        }
                        else
                        {
                            throw new ArgumentException("The LookupParameters value needs to be a string for the InvoiceNumber lookup");
                        }
                        break;
                    // For an unlisted type, recordIDs stays empty. With ExcludeLessThanOrEqualTo,
                    // every contact that has a card record ID would then pass the filter.
                    default:
                        break;
                }

                // so, now we have a list of match card record IDs from the above
                LookupWorker.ReportProgress(50, "Matching on ACT! Contacts...");
                // The whole contact list is scanned one contact at a time. Cancellation is only
                // checked here, not while the service call is running.
                ContactList contacts = ActHelper.AllContacts;
                int count = contacts.Count;
                int current = 1;

                List<Guid> idsList = new List<Guid>();
                foreach (Contact scanContact in contacts)
                {
                    // Setting e.Cancel and returning without a result makes RunWorkerCompleted
                    // take its Cancelled branch.
                    if (LookupWorker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }

                    // The loop body never runs for an empty list, so count is never zero when it
                    // is used as a divisor here.
                    double percent = (double)current / (double)count;
                    LookupWorker.ReportProgress(50 + (int)(percent * 40));

                    // Contacts with no card record ID are never added, whatever the switch is.
                    int? myobCardRecordID = ActHelper.GetContactMyobCustomerCardRecordID(scanContact);
                    if (myobCardRecordID != null)
                    {
                        bool add = false;
                        // Include keeps the contacts whose card ID is among the returned IDs, and
                        // Exclude keeps the ones whose ID is not. For example, with returned IDs
                        // {5, 9}, a contact with card 5 is kept by Include and skipped by Exclude,
                        // and a contact with card 7 is the reverse.
                        if (parameters.LookupSwitch == LookupSwitch.IncludeGreaterThan && recordIDs.Contains((int)myobCardRecordID))
                            add = true;

                        if (parameters.LookupSwitch == LookupSwitch.ExcludeLessThanOrEqualTo && !recordIDs.Contains((int)myobCardRecordID))
                            add = true;

                        // The Contains check keeps each contact ID in the list only once.
                        if (add && !idsList.Contains(scanContact.ID))
                            idsList.Add(scanContact.ID);
                    }
                }

                // A last check catches a cancel request made after the final contact, before the
                // lookup list is built.
                if (LookupWorker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                else
                {
                    LookupWorker.ReportProgress(90, "Creating ACT! Lookup...");
                    e.Result = ActHelper.GetContactListUsingIDs(idsList);
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread. It does nothing while a lookup is running. If no radio button is
        /// checked, the parameters keep their enum defaults and a null Value.
        /// </summary>
        private void Control_StartLookup()
        {
            try
            {
                if (!LookupWorker.IsBusy)
                {
                    LookupParameters parameters = new LookupParameters();
                    if (itemRadioButton.IsChecked == true)
                    {
                        parameters.LookupType = LookupType.Item;
                        parameters.Value = itemComboBox.SelectedItem;

                        if (itemIncludeExclude.SelectedIndex == 0)
                            parameters.LookupSwitch = LookupSwitch.IncludeGreaterThan;
                        else
                            parameters.LookupSwitch = LookupSwitch.ExcludeLessThanOrEqualTo;
                    }
                    else if (descriptionRadioButton.IsChecked == true)
                    {
                        parameters.LookupType = LookupType.ItemDescription;
                        parameters.Value = descriptionTextBox.Text;
                        if (descriptionIncludeExclude.SelectedIndex == 0)
                            parameters.LookupSwitch = LookupSwitch.IncludeGreaterThan;
                        else
                            parameters.LookupSwitch = LookupSwitch.ExcludeLessThanOrEqualTo;
                    }
                    else if (outstandingRadioButton.IsChecked == true)
                    {
                        parameters.LookupType = LookupType.TotalOutstanding;
                        // Double.Parse uses the current culture, as does the TryParse check in
                        // CanExecute. A parse failure is caught below.
                        parameters.Value = Double.Parse(outstandingValue.Text);
                        if (outstandingIncludeExclude.SelectedIndex == 0)
                            parameters.LookupSwitch = LookupSwitch.IncludeGreaterThan;
                        else
                            parameters.LookupSwitch = LookupSwitch.ExcludeLessThanOrEqualTo;
                    }
                    else if (paidRadioButton.IsChecked == true)
                    {
                        parameters.LookupType = LookupType.TotalPaid;
                        parameters.Value = Double.Parse(paidValue.Text);
                        if (paidIncludeExclude.SelectedIndex == 0)
                            parameters.LookupSwitch = LookupSwitch.IncludeGreaterThan;
                        else
                            parameters.LookupSwitch = LookupSwitch.ExcludeLessThanOrEqualTo;
                    }
                    else if (invoiceNumberRadioButton.IsChecked == true)
                    {
                        // No include/exclude is read for invoice numbers, so LookupSwitch keeps
                        // its default of IncludeGreaterThan and matching cards are kept.
                        parameters.LookupType = LookupType.InvoiceNumber;
                        parameters.Value = invoiceNumberTextBox.Text;
                    }

                    // An unset date picker gives DateTime.MinValue. This only matters when the
                    // filter is active.
                    parameters.IsDateFilterActive = dateFilterCheckBox.IsChecked.GetValueOrDefault();
                    parameters.FromDate = fromDatePicker.SelectedDate.GetValueOrDefault();
                    parameters.ToDate = toDatePicker.SelectedDate.GetValueOrDefault();

                    progressBar.Visibility = Visibility.Visible;
                    progressTextBlock.Visibility = Visibility.Visible;
                    // The parameters object is the worker argument, and DoWork drops any argument
                    // that is not a LookupParameters.
                    LookupWorker.RunWorkerAsync(parameters);
                }
            }
            catch (Exception ex)
            {
                // Hides the progress UI again, then wraps and rethrows the error, so
                // CommandBinding_Executed's catch receives it.
                progressBar.Visibility = Visibility.Collapsed;
                progressTextBlock.Visibility = Visibility.Collapsed;
                throw new Exception("Failed to start the lookup", ex);
            }
        }

        /// <summary>
        /// CancelAsync only sets CancellationPending; the lookup stops when DoWork next polls it.
        /// </summary>
        private void Control_CancelLookup()
        {
            try
            {
                LookupWorker.CancelAsync();
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to cancel the current lookup", ex);
            }
        }

        #region commands

        /// <summary>
        /// CanExecute starts out false, so each branch only needs to set it to true. PerformLookup
        /// is enabled only when the worker is idle and the selected mode has a usable value.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // set e.CanExecute = false and e.Handled = true if you
            // don't want your Executed event handler to be invoked
            // otherwise your event handler gets invoked before display

            // for some reason, the XAML engine checks can execute
            // before controls are initialized
            // so there is a check against a control being null,
            // which we know will be initilized
            try
            {
                // The PerformLookup check comes first. For CancelLookup that check fails, because
                // the command does not match, so the else branch enables cancel at all times.
                if (itemRadioButton != null && e.Command == PerformLookup && LookupWorker != null && !LookupWorker.IsBusy)
                {
                    if (itemRadioButton.IsChecked == true)
                    {
                        if (itemComboBox.SelectedItem is MyobCacheItem)
                            e.CanExecute = true;
                    }
                    else if (descriptionRadioButton.IsChecked == true)
                    {
                        if (!string.IsNullOrEmpty(descriptionTextBox.Text))
                            e.CanExecute = true;
                    }
                    else if (outstandingRadioButton.IsChecked == true)
                    {
                        double amount = 0;
                        // This uses the same parse as Control_StartLookup, so a value allowed here
                        // will not make Double.Parse throw there.
                        if (Double.TryParse(outstandingValue.Text, out amount))
                            e.CanExecute = true;
                    }
                    else if (paidRadioButton.IsChecked == true)
                    {
                        double amount = 0;
                        if (Double.TryParse(paidValue.Text, out amount))
                            e.CanExecute = true;
                    }
                    else if (invoiceNumberRadioButton.IsChecked == true)
                    {
                        if (!string.IsNullOrEmpty(invoiceNumberTextBox.Text))
                            e.CanExecute = true;
                    }
                }
                else if (e.Command == CancelLookup)
                    e.CanExecute = true;
            }
            catch (Exception ex)
            {
                ClientLogging.HandleException(ex, true);
            }
        }

        /// <summary>
        /// Exceptions from starting or cancelling, including the wrapped ones from
        /// Control_StartLookup, end up in this catch.
        /// </summary>
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (e.Command == PerformLookup)
                {
                    Control_StartLookup();
                }

                if (e.Command == CancelLookup)
                {
                    // The cancel command works two ways: while a lookup is running it asks the
                    // worker to stop, and when idle it closes the dialog with a false result.
                    if (LookupWorker.IsBusy)
                    {
                        Control_CancelLookup();
                    }
                    else
                    {
                        DialogResult = false;
                    }
                }
            }
            catch (Exception ex)
            {
                ClientLogging.HandleException(ex, true);
            }
        }
        #endregion

        /// <summary>
        /// With ThrowException false, a date typed in a form that cannot be parsed does not throw
        /// from the picker. The same applies to toDatePicker.
        /// </summary>
        private void fromDatePicker_DateValidationError(object sender, System.Windows.Controls.DatePickerDateValidationErrorEventArgs e)
        {
            // initializes the datepicker control to null
            e.ThrowException = false;
        }

        private void toDatePicker_DateValidationError(object sender, System.Windows.Controls.DatePickerDateValidationErrorEventArgs e)
        {
            // initializes the datepicker control to null
            e.ThrowException = false;
        }
    }
}
