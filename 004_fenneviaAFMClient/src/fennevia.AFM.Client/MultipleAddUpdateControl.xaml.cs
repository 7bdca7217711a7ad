using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.Generic;

using Act.Framework.Lookups;
using Act.Framework.Contacts;

using fennevia.AFM.Shared;
using fennevia.AFM.Client.AFMService;

namespace fennevia.AFM.Client
{
	/// <summary>
	/// Interaction logic for MultipleAddUpdateControl.xaml
	/// </summary>
	public partial class MultipleAddUpdateControl : UserControl
	{
		#region Events
		/// <summary>
		/// Bubbles so a containing element can close the host when the run completes or Close is
		/// pressed.
		/// </summary>
		public static readonly RoutedEvent ControlCompletedEvent = EventManager.RegisterRoutedEvent("ControlCompleted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MultipleAddUpdateControl));

		public event RoutedEventHandler ControlCompleted
		{
			add { AddHandler(ControlCompletedEvent, value); }
			remove { RemoveHandler(ControlCompletedEvent, value); }
		}
		#endregion
		#region Fields
		private BackgroundWorker AddUpdateWorker;
		#endregion
		#region Constructors
		public MultipleAddUpdateControl()
		{
			InitializeComponent();
			this.CacheRefreshRequired = false;

			this.AddUpdateWorker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
			this.AddUpdateWorker.DoWork += new DoWorkEventHandler(AddUpdateWorker_DoWork);
			this.AddUpdateWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(AddUpdateWorker_RunWorkerCompleted);
			this.AddUpdateWorker.ProgressChanged += new ProgressChangedEventHandler(AddUpdateWorker_ProgressChanged);
		}
		#endregion
		#region Enums
		private enum AddUpdateMode
		{
			AddOrUpdate,
			AddOnly,
			UpdateOnly
		}

		private enum FilterMode
		{
			CurrentLookup,
			FieldFilter
		}
		#endregion
		#region Properties
		private ServiceAccess ServiceAccess { get; set; }
		private ActHelper ActHelper { get; set; }
		private MappingHelper MappingHelper { get; set; }
		private AddUpdateMode CurrentAddUpdateMode { get; set; }
		private FilterMode CurrentFilterMode { get; set; }
		private AddUpdateBatchDetails CurrentFilterDetails { get; set; }
		private ContactList CurrentContactList { get; set; }
		private DateTime StartOfRunTime { get; set; }
		public bool CacheRefreshRequired { get; set; }

		private bool IsFormEnabled
		{
			set
			{
				this.mainGrid.IsEnabled = value;
			}
		}
		#endregion
		public void InitialiseControl(ServiceAccess serviceAccess, ActHelper actHelper, MappingHelper mappingHelper)
		{
			this.ServiceAccess = serviceAccess;
			this.ActHelper = actHelper;
			this.MappingHelper = mappingHelper;
			this.CurrentFilterDetails = new AddUpdateBatchDetails();

			List<ActFieldInfo> actContactFields = this.ActHelper.GetAllFields(false);

			//Sort them
			ICollectionView myView = CollectionViewSource.GetDefaultView(actContactFields);
			// The sort is applied to the list's default view, which the combo box shows because it
			// binds to the same list.
			myView.SortDescriptions.Add(new System.ComponentModel.SortDescription("DisplayName", ListSortDirection.Ascending));

			this.fieldNameComboBox.ItemsSource = actContactFields;
			this.fieldOperatorComboBox.ItemsSource = new string[] { "Equals", "Does not equal" };

			//Get how many contacts are in the current lookup
			ContactList currentLookup = this.ActHelper.CurrentApplication.ApplicationState.CurrentContactList;
			string contactAmountText = "";

			// The current-lookup option can only be chosen when the lookup holds at least one
			// contact.
			if (currentLookup != null && currentLookup.Count > 0)
			{
				if (currentLookup.Count == 1) contactAmountText = "In the current lookup (1 contact)";
				else contactAmountText = string.Format("In the current lookup ({0} contacts)", currentLookup.Count);

				this.useCurrentLookupRadioButton.IsEnabled = true;
			}
			else
			{
				contactAmountText = "In the current lookup (no contacts)";
				this.useCurrentLookupRadioButton.IsEnabled = false;
			}

			this.contactAmountTextBlock.Text = contactAmountText;
			#region Get last batch run details

			try
			{
				Mouse.OverrideCursor = Cursors.Wait;
				AddUpdateBatchDetails lastBatchDetails = this.ServiceAccess.ServiceClient.GetAddUpdateBatchDetails();

				//Set defaults
				this.fieldNameComboBox.SelectedIndex = 0;
				this.fieldOperatorComboBox.SelectedIndex = 0;
				this.fieldValueTextBox.Text = "";
				this.lastBatchRunLabel.Content = "No batch has been run";
				this.lastBatchFilterCheckBox.IsChecked = false;
				this.lastBatchFilterCheckBox.IsEnabled = false;

				if (lastBatchDetails != null)
				{
					if (!string.IsNullOrEmpty(lastBatchDetails.FieldName))
					{
						ActFieldInfo fieldInfo = actContactFields.Where(actField => actField.Name == lastBatchDetails.FieldName).FirstOrDefault();
						if (fieldInfo != null) this.fieldNameComboBox.SelectedItem = fieldInfo;
					}
					else
					{
						// With no saved field name, the form defaults to the "ID/Status" field and
						// the value "Customer".
						ActFieldInfo fieldInfo = actContactFields.Where(actField => actField.DisplayName == "ID/Status").FirstOrDefault();
						if (fieldInfo != null) this.fieldNameComboBox.SelectedItem = fieldInfo;
					}

					if (!string.IsNullOrEmpty(lastBatchDetails.FieldOperator)) this.fieldOperatorComboBox.SelectedValue = lastBatchDetails.FieldOperator;

					if (!string.IsNullOrEmpty(lastBatchDetails.FieldValue)) this.fieldValueTextBox.Text = lastBatchDetails.FieldValue;
					else this.fieldValueTextBox.Text = "Customer";

					if (lastBatchDetails.LastRun != null && lastBatchDetails.LastRun.HasValue)
					{
						// Only the date is kept, so a run at 14:30 makes the next filter take
						// contacts edited from midnight of that day onward.
						this.CurrentFilterDetails.LastRun = lastBatchDetails.LastRun.Value.Date;
						this.lastBatchRunLabel.Content = string.Format("The last batch was run at {0}", lastBatchDetails.LastRun.Value.ToString());
						this.lastBatchFilterCheckBox.IsChecked = true;
						this.lastBatchFilterCheckBox.IsEnabled = true;
					}
				}
			}
			catch (Exception ex)
			{
				this.lastBatchRunLabel.Content = "No batch has been run";
				this.lastBatchFilterCheckBox.IsChecked = false;
				this.lastBatchFilterCheckBox.IsEnabled = false;
				ClientLogging.HandleException("Failed to retrieve the last time an add/update has run", ex, true);
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
			#endregion
		}

		private void AddUpdateWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			try
			{
				this.progressBar.Visibility = Visibility.Visible;
				this.progressBar.Value = e.ProgressPercentage;

				// A null or non-string state clears the text instead of showing a stale message.
				if (e.UserState is string) this.progressBarTextBlock.Text = (string)e.UserState;
				else this.progressBarTextBlock.Text = "";
			}
			catch
			{
			}
		}

		public void ResetControl()
		{
			this.progressBar.Value = 0;
			this.progressBarTextBlock.Text = "";
			this.progressBar.Visibility = Visibility.Collapsed;
			this.IsFormEnabled = true;
			this.startButton.IsEnabled = true;
			this.cancelButton.IsEnabled = true;
			this.cancelButtonTextBlock.Text = "Close";
		}

		private void AddUpdateWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			try
			{
				this.startButton.IsEnabled = true;
				this.IsFormEnabled = true;
				this.cancelButton.IsEnabled = true;
				this.cancelButtonTextBlock.Text = "Close";

				// Error and Cancelled must be checked before e.Result, because reading Result on a
				// failed or cancelled run throws.
				if (e.Error != null)
				{
					this.progressBar.Value = 0;
					this.progressBarTextBlock.Text = "Failed";

					// Throwing here sends the failure to the same logging handler as any other
					// error in this method.
					throw new Exception("Failed to add/update the current lookup in MYOB", e.Error);
				}

				if (e.Cancelled)
				{
					this.progressBar.Value = 0;
					this.progressBarTextBlock.Text = "Cancelled";
				}
				else if (e.Result is int)
				{
					this.progressBar.Value = 100;
					this.progressBarTextBlock.Text = "Complete";

					// Batch details are saved only for a full add/update over a field filter, and
					// only when the run used the last-batch date filter or no previous run was
					// recorded. Otherwise a narrower run would move the date forward and later
					// batches would miss contacts.
					if (this.CurrentAddUpdateMode == AddUpdateMode.AddOrUpdate && this.CurrentFilterMode == FilterMode.FieldFilter && (this.lastBatchFilterCheckBox.IsChecked.GetValueOrDefault() || this.CurrentFilterDetails.LastRun == null))
					{
						try
						{
							Mouse.OverrideCursor = Cursors.Wait;
							// The start time is stored rather than the finish time, reduced to a
							// date, so contacts edited while this run was going are picked up by
							// the next one.
							this.CurrentFilterDetails.LastRun = this.StartOfRunTime.Date;
							this.ServiceAccess.ServiceClient.SetAddUpdateBatchDetails(this.CurrentFilterDetails);
						}
						catch (Exception ex)
						{
							Mouse.OverrideCursor = null;
							ClientLogging.HandleException("An error occurred while attempting to save the last batch run details.", ex, true);
						}
						finally
						{
							Mouse.OverrideCursor = null;
						}
					}

					// Raised only after a run that completed without error or cancellation, and
					// after batch details are saved.
					this.RaiseEvent(new RoutedEventArgs(ControlCompletedEvent));
				}
				else
				{
					this.progressBar.Value = 0;
					this.progressBarTextBlock.Text = "Failed";

					throw new Exception("Failed to add/update the current lookup in MYOB but no error details were provided");
				}
			}
			catch (Exception ex)
			{
				ClientLogging.HandleException(ex, true);
			}
		}

		private void AddUpdateWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				ContactList contacts = this.CurrentContactList;
				string addUpdateText = "";

				switch (this.CurrentAddUpdateMode)
				{
					case AddUpdateMode.AddOrUpdate:
						addUpdateText = "Adding/updating";
						break;
					case AddUpdateMode.AddOnly:
						addUpdateText = "Adding";
						break;
					case AddUpdateMode.UpdateOnly:
						addUpdateText = "Updating";
						break;
					default:
						addUpdateText = "Adding/updating";
						break;
				}

				AFMServiceClient serviceClient = this.ServiceAccess.ServiceClient;
				int progressPercentage;
				int recordsCompletedCount = 0;
				int recordsToComplete = contacts.Count;

				foreach (Contact contact in contacts)
				{
					ActContact actContact = this.ActHelper.GetActContact(contact);

					// A contact counts as having a card when a record ID is stored on it. AddOnly
					// skips such contacts and UpdateOnly skips the others.
					bool cardAlreadyExists = this.ActHelper.GetContactMyobCustomerCardRecordID(contact) != null;
					string contactDetails = string.Format("{0} {1}", actContact.FirstName, actContact.LastName).Trim();

					if (!string.IsNullOrEmpty(actContact.CompanyName))
					{
						contactDetails = string.Format("{0} ({1})", actContact.CompanyName, contactDetails);
					}

					// Computed before the count is incremented, so the first contact reports 0%
					// and the last never reaches 100%; with 4 contacts the values are 0, 25, 50,
					// 75. recordsToComplete is never zero here because startButton_Click does not
					// start the worker for an empty list.
					progressPercentage = (int)((recordsCompletedCount / (double)recordsToComplete) * 100);

					if (this.CurrentAddUpdateMode == AddUpdateMode.AddOrUpdate ||
						(this.CurrentAddUpdateMode == AddUpdateMode.AddOnly && !cardAlreadyExists) ||
						(this.CurrentAddUpdateMode == AddUpdateMode.UpdateOnly && cardAlreadyExists))
					{
						string progressText;

						if (!string.IsNullOrEmpty(contactDetails)) 
						{
							progressText = string.Format("{0} {1}...", addUpdateText, contactDetails);
						}
						else
						{
							progressText = string.Format("{0} contacts in MYOB...", addUpdateText);
						}

						AddUpdateWorker.ReportProgress(progressPercentage, progressText);

						MyobCard customerCard = this.MappingHelper.ConvertFromActContact(actContact, MyobCardType.CustomerCard);
						AddUpdateResult result = serviceClient.AddUpdateCard(customerCard, false);

						// The returned ID is stored on the contact, so later runs treat it as an
						// existing card.
						this.ActHelper.SetContactCustomerMyobCardID(contact, result.CardRecordID);
						this.CacheRefreshRequired = true;
					}
					else
					{
						this.AddUpdateWorker.ReportProgress(progressPercentage, string.Format("Skipping {0}...", contactDetails));
					}

					recordsCompletedCount += 1;

					// Cancellation is checked only after a contact is finished, so a card write is
					// never interrupted partway.
					if (AddUpdateWorker.CancellationPending)
					{
						break;
					}
				}

				// This also runs after a cancelled run if any card was written before the cancel.
				if (this.CacheRefreshRequired)
				{
					this.AddUpdateWorker.ReportProgress(100, "Refreshing cache...");
					serviceClient.RefreshCardsCache();
				}

				// Setting e.Cancel makes RunWorkerCompleted see Cancelled; the count still
				// includes skipped contacts and the contact that was in progress when cancel was
				// requested.
				e.Result = recordsCompletedCount;
				e.Cancel = AddUpdateWorker.CancellationPending;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		private void startButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// RunWorkerAsync throws if the worker is already running.
				if (!AddUpdateWorker.IsBusy)
				{
					if (this.addAndUpdateRadioButton.IsChecked.GetValueOrDefault()) this.CurrentAddUpdateMode = AddUpdateMode.AddOrUpdate;
					else if (this.addOnlyRadioButton.IsChecked.GetValueOrDefault()) this.CurrentAddUpdateMode = AddUpdateMode.AddOnly;
					else this.CurrentAddUpdateMode = AddUpdateMode.UpdateOnly;

					if (this.useFieldFilterRadioButton.IsChecked.GetValueOrDefault())
					{
						this.CurrentFilterMode = FilterMode.FieldFilter;
						this.CurrentFilterDetails.FieldName = (this.fieldNameComboBox.SelectedItem as ActFieldInfo).Name;
						this.CurrentFilterDetails.FieldOperator = (string)this.fieldOperatorComboBox.SelectedValue;
						this.CurrentFilterDetails.FieldValue = this.fieldValueTextBox.Text;

						OperatorEnum lookupOperator;

						if (this.CurrentFilterDetails.FieldOperator == "Equals") lookupOperator = OperatorEnum.EqualTo;
						else lookupOperator = OperatorEnum.NotEqualTo;

						// Only the field-filter path uses this, when saving batch details on
						// completion.
						this.StartOfRunTime = DateTime.Now;

						if (this.lastBatchFilterCheckBox.IsChecked.GetValueOrDefault())
						{
							List<Criteria> filterCriteria = new List<Criteria>();
							CriteriaColumn searchCriteriaColumn = this.ActHelper.GetContactCriteriaColumn(this.CurrentFilterDetails.FieldName);
							CriteriaColumn dateCriteriaColumn = this.ActHelper.GetContactCriteriaColumn("TBL_CONTACT.EDITDATE");
							// LastRun has a value here, because the checkbox is only checked and
							// enabled once a LastRun was loaded.
							string filterDate = this.CurrentFilterDetails.LastRun.Value.ToString();

							//Add our filter
							filterCriteria.Add(new Criteria(LogicalOperator.And, 0, 0, searchCriteriaColumn, lookupOperator, this.CurrentFilterDetails.FieldValue));
							// The field criterion is joined to the date criterion with And, and
							// the last criterion in the list is marked End.
							filterCriteria.Add(new Criteria(LogicalOperator.End, 0, 0, dateCriteriaColumn, OperatorEnum.GreaterThanEqualTo, filterDate));

							this.CurrentContactList = this.ActHelper.LookupContacts(filterCriteria);
						}
						else
						{
							ContactFieldDescriptor fieldDescriptor = this.ActHelper.GetFieldDescriptor(this.CurrentFilterDetails.FieldName);
							this.CurrentContactList = this.ActHelper.LookupContacts(fieldDescriptor, lookupOperator, this.CurrentFilterDetails.FieldValue);
						}
					}
					else
					{
						this.CurrentFilterMode = FilterMode.CurrentLookup;
						this.CurrentContactList = this.ActHelper.CurrentApplication.ApplicationState.CurrentContactList;
					}

					// An empty or null list never starts the worker, which keeps the percentage
					// division in DoWork nonzero.
					if (this.CurrentContactList == null || (this.CurrentContactList != null && this.CurrentContactList.Count == 0))
					{
						MessageBox.Show("No ACT! contacts match the criteria provided so there are no cards to add/update.", "Batch Add/Update", MessageBoxButton.OK, MessageBoxImage.Asterisk);                        
					}
					else
					{
						// The inputs are disabled once the worker starts, because DoWork reads the
						// mode and contact list from this control's properties.
						this.AddUpdateWorker.RunWorkerAsync();
						this.cancelButtonTextBlock.Text = "Cancel";
						this.IsFormEnabled = false;
						this.startButton.IsEnabled = false;
					}
				}
			}
			catch (Exception ex)
			{
				this.IsFormEnabled = true;
				this.startButton.IsEnabled = true;
				ClientLogging.HandleException(ex, true);
			}
		}

		private void cancelButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// CancelAsync only asks the worker to stop, and the loop honours it after the
				// current contact. The button is disabled until the worker finishes and
				// RunWorkerCompleted re-enables it.
				if (this.AddUpdateWorker.IsBusy)
				{
					this.AddUpdateWorker.CancelAsync();
					this.cancelButtonTextBlock.Text = "Cancelling";
					this.cancelButton.IsEnabled = false;
				}
				else
				{
					// When nothing is running the button acts as Close.
					this.RaiseEvent(new RoutedEventArgs(ControlCompletedEvent));
				}
			}
			catch (Exception ex)
			{
				this.cancelButton.IsEnabled = true;
				ClientLogging.HandleException(ex, true);
			}
		}
	}
}
