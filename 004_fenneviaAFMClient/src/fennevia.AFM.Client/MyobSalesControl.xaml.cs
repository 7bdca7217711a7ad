/*
 * Connects to the AFM service over WCF, logs in with the ACT! username and an optional password,
 * and then shows the current ACT! contact's linked MYOB customer and supplier cards in grids,
 * address lists and bar charts. The sequence runs InitialiseActObjects, then Control_Connect, then
 * the password panel if the server asks for one, then Control_Login and Control_LoginCompleted,
 * which either hosts the initialise control or loads the contact data. Server work that may take
 * time goes through RunWorker, and the button handlers go through RunCommand, so service faults
 * become message boxes. ServiceAccess, ActHelper and IsConnectedToServer are shared by all steps
 * and stay null or false until the connect and login steps have set them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Act.Framework.Opportunities;
using Act.UI;
using fennevia.AFM.Client.AFMService;
using fennevia.AFM.Client.Charting;
using fennevia.AFM.Client.Converters;
using fennevia.AFM.Shared;

namespace fennevia.AFM.Client
{
	/// <summary>
	/// The "ACT! Link for MYOB" tab on the ACT! contact detail view: connects and logs in to the AFM server and shows
	/// the current contact's MYOB customer and supplier cards, their sales, purchases and charts.
	/// </summary>
	public partial class MyobSalesControl : UserControl
	{
		#region Private Members

		/// <summary>
		/// Assigned once in InitialiseActObjects and null before that call; it supplies the login
		/// username, the current contact and that contact's stored MYOB card record IDs.
		/// </summary>
		private ActHelper ActHelper;
		/// <summary>
		/// Assigned only in the success callback of Control_Connect, so a failed connection attempt
		/// leaves the earlier value in place.
		/// </summary>
		private ServiceAccess ServiceAccess;
		private int ContactRefreshCount; // only the latest contact refresh shows its result

		private const string MessageTitle = "ACT! Link for MYOB";

		/// <summary>
		/// What the worker loads for the current contact.
		/// </summary>
		private class ContactData
		{
			/// <summary>
			/// The fields for a card type stay null when the contact has no record ID of that type;
			/// ShowContactData reads a card's addresses, sales or purchases only when that card is
			/// non-null.
			/// </summary>
			public ObservableCollection<MyobCacheEmployee> Employees;
			public MyobCacheCustomerCard CustomerCard;
			public ObservableCollection<MyobCacheCardAddress> CustomerAddresses;
			public ObservableCollection<MyobCacheSale> Sales;
			public AFMChart InvoiceChart;
			public AFMChart ItemSalesChart;
			public MyobCacheSupplierCard SupplierCard;
			public ObservableCollection<MyobCacheCardAddress> SupplierAddresses;
			public ObservableCollection<MyobCachePurchase> Purchases;
			public AFMChart PurchasesChart;
			public AFMChart ItemPurchasesChart;
		}

		#endregion

		#region Constructor

		public MyobSalesControl()
		{
			InitializeComponent();
			// IsConnectedToServer starts false, so this leaves only the connect button enabled
			// among the buttons UpdateCommandState sets.
			UpdateCommandState();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Changed only through SetConnected, and becomes true only after the server has accepted a
		/// login.
		/// </summary>
		public bool IsConnectedToServer { get; private set; }

		#endregion

		#region Public Methods

		/// <summary>
		/// Called by the plug-in once ACT! has loaded it: reads the logged on ACT! user and connects to the AFM server.
		/// </summary>
		public void InitialiseActObjects(ActApplication actApplication)
		{
			try
			{
				this.ActHelper = new ActHelper(actApplication);
				this.ActHelper.UpdateLoggedInUser();
				// From now on every ACT! view change can reload the tab's data, subject to the
				// checks in ActApplication_ViewLoaded.
				actApplication.ViewLoaded += new ViewEventHandler(ActApplication_ViewLoaded);

				// The connection runs on a background worker, so this method returns before the
				// server has answered.
				Control_Connect();
			}
			catch (Exception ex)
			{
				ClientLogging.HandleException("Failed to initialise the AFM tab", ex, true);
			}
		}

		/// <summary>
		/// Shows the MYOB items, only those with the given item numbers when a filter is given, in a window owned by the ACT! window.
		/// </summary>
		public void Control_ViewInventoryWindow(IntPtr parentWindowHandle, IEnumerable<string> itemNumbersFilter)
		{
			try
			{
				InventoryControl inventoryControl = new InventoryControl();
				Window inventoryWindow = new Window { Title = "Inventory", Content = inventoryControl, Width = 714, Height = 400, WindowStartupLocation = WindowStartupLocation.CenterScreen };
				// Closing the window ends the ShowDialog call below.
				inventoryControl.ControlCompleted += (sender, e) => inventoryWindow.Close();
				UIHelper.SetWindowOwner(this, inventoryWindow, parentWindowHandle);
				// Must run before ShowDialog, which blocks until the window closes.
				inventoryControl.InitialiseControl(this.ServiceAccess, this.ActHelper, itemNumbersFilter);
				inventoryWindow.ShowDialog();
			}
			catch (Exception ex)
			{
				ClientLogging.HandleException("Failed to show the inventory window", ex, true);
			}
		}

		/// <summary>
		/// Lets the user choose one of the opportunity's contacts and creates a MYOB quote, order or sale ("Quote", "Order", "Sale") for it.
		/// </summary>
		public void Control_ShowCustomerSelectWindow(IntPtr parentWindowHandle, string typeName, Opportunity opportunity)
		{
			try
			{
				CustomerSelectWindow customerSelectWindow = new CustomerSelectWindow(this.ActHelper, this.ServiceAccess, typeName, opportunity);
				UIHelper.SetWindowOwner(this, customerSelectWindow, parentWindowHandle);
				// A null dialog result counts as false, so the contact data is reloaded only when
				// the window reports true.
				if (customerSelectWindow.ShowDialog().GetValueOrDefault())
					Control_RefreshContactData();
			}
			catch (Exception ex)
			{
				// The type name is lower-cased for the message, so "Quote" gives "Failed to create
				// the quote from the opportunity".
				ClientLogging.HandleException(string.Format("Failed to create the {0} from the opportunity", typeName.ToLower()), ex, true);
			}
		}

		#endregion

		#region Connect and Login

		private void Control_Connect()
		{
			// Buttons are disabled and the status is reset before the attempt, so nothing can call
			// the server while the connection is in progress.
			SetConnected(false, "Not connected to the AFM server");

			// ServiceAccess falls back to localhost, so check for a server first
			if (string.IsNullOrEmpty(ClientConfig.ServerName))
			{
				Control_ShowInitialConnect();
				return;
			}

			// Built locally and published to the field only after ConnectToService succeeds.
			ServiceAccess serviceAccess = new ServiceAccess();
			RunWorker("Connecting to the AFM server...",
				() =>
				{
					serviceAccess.ConnectToService();
					// The bool is boxed as the worker's result and cast back in the completed
					// callback.
					return serviceAccess.ServiceClient.IsLoginRequired();
				},
				result =>
				{
					this.ServiceAccess = serviceAccess;
					// When a password is needed, the flow resumes in loginButton_Click or
					// loginCancelButton_Click.
					if ((bool)result)
					{
						this.loginPasswordBox.Clear();
						this.loginPanel.Visibility = Visibility.Visible;
						this.loginPasswordBox.Focus();
					}
					else
					{
						// A null password means a login with the ACT! username alone.
						Control_Login(null);
					}
				},
				error =>
				{
					ClientLogging.Log("Failed to connect to the AFM server", error);
					Control_ShowInitialConnect();
				});
		}

		private void Control_Login(string password)
		{
			// Both values are read on the UI thread before the worker starts, so the background
			// lambda does not touch this control's fields.
			AFMServiceClient serviceClient = this.ServiceAccess.ServiceClient;
			string actUsername = this.ActHelper.LoginUsername;
			RunWorker("Logging in to the AFM server...",
				() =>
				{
					string message;
					int resultCode;
					AFMUser user = serviceClient.Login(out message, out resultCode, password, actUsername);
					// The worker can return only one object, so the returned user and both out
					// values are packed into a tuple.
					return Tuple.Create(user, message, resultCode);
				},
				result =>
				{
					var login = (Tuple<AFMUser, string, int>)result;
					// A typed password, even an empty one from the password box, is non-null, so
					// this flag is true only for logins started from the login panel.
					Control_LoginCompleted(login.Item1, login.Item2, login.Item3, password != null);
				});
		}

		private void Control_LoginCompleted(AFMUser user, string message, int resultCode, bool passwordGiven)
		{
			// The server refuses with a null user and gives the reason in the message
			if (user == null)
			{
				ClientLogging.ShowErrorMessage(message ?? "Failed to log in to the AFM server", MessageTitle);
				// After a refusal the connection is dropped before anything else happens.
				this.ServiceAccess.DisconnectFromService();
				// After a typed password is refused, connecting starts again from the beginning,
				// so the password panel returns if the server still requires a login.
				if (passwordGiven)
					Control_Connect();
				else
					SetConnected(false, "Not connected to the AFM server");
				return;
			}

			// Stored before SetConnected, so any later step that uses ServiceAccess already has
			// the logged-in user.
			this.ServiceAccess.CurrentUser = user;
			SetConnected(true, string.Format("Connected to the AFM server {0}", ClientConfig.ServerName));

			// Licence expiry (2) and trial (3) reminders, unless the user asked not to see them for a while
			if (!string.IsNullOrEmpty(message) && resultCode >= 1 && resultCode <= 3 && !ClientConfig.IsReminderSuppressed(resultCode))
			{
				ReminderDialog reminderDialog = new ReminderDialog(message, MessageTitle, resultCode);
				UIHelper.SetWindowOwner(this, reminderDialog);
				// Modal, so the contact data loads only after the reminder is closed.
				reminderDialog.ShowDialog();
			}

			// When the initialise control finishes, Control_ContactsChanged reloads the contact
			// data, so both branches end with a load.
			if (ClientConfig.ShowInitOnConnect || !this.ActHelper.AreAFMFieldsAvailable())
				Control_ShowInitialise();
			else
				Control_RefreshContactData();
		}

		/// <summary>
		/// The only place that changes IsConnectedToServer, which keeps the button states in step
		/// with it.
		/// </summary>
		private void SetConnected(bool isConnected, string statusText)
		{
			this.IsConnectedToServer = isConnected;
			this.statusTextBlock.Text = statusText;
			UpdateCommandState();
		}

		/// <summary>
		/// The options, help and about buttons are not changed here.
		/// </summary>
		private void UpdateCommandState()
		{
			bool connected = this.IsConnectedToServer;

			// The connect button is the inverse of every other button set here.
			this.connectButton.IsEnabled = !connected;
			this.refreshButton.IsEnabled = connected;
			this.addCustomerButton.IsEnabled = connected;
			this.addSupplierButton.IsEnabled = connected;
			this.initialiseButton.IsEnabled = connected;
			this.batchButton.IsEnabled = connected;
			this.lookupButton.IsEnabled = connected;
			this.inventoryButton.IsEnabled = connected;
			this.exportButton.IsEnabled = connected;
		}

		private void loginButton_Click(object sender, RoutedEventArgs e)
		{
			// The panel is hidden before the login starts. A refused password leads back through
			// Control_Connect, which shows the panel again if the server still asks for one.
			this.loginPanel.Visibility = Visibility.Collapsed;
			Control_Login(this.loginPasswordBox.Password);
		}

		private void loginCancelButton_Click(object sender, RoutedEventArgs e)
		{
			this.loginPanel.Visibility = Visibility.Collapsed;
			// The connect button is enabled again, so the user can restart the whole sequence.
			SetConnected(false, "Not connected to the AFM server");
		}

		#endregion

		#region Hosted Controls

		private void ShowHostedControl(UserControl control)
		{
			// There is a single hosted area, so showing a control replaces whatever it held
			// before.
			this.hostedContentControl.Content = control;
			this.hostedBorder.Visibility = Visibility.Visible;
		}

		private void HideHostedControl()
		{
			// Clearing Content removes the finished control from the visual tree.
			this.hostedContentControl.Content = null;
			this.hostedBorder.Visibility = Visibility.Collapsed;
		}

		private void Control_ShowInitialConnect()
		{
			InitialConnectControl initialConnectControl = new InitialConnectControl();
			initialConnectControl.ControlCompleted += (sender, e) =>
			{
				HideHostedControl();
				// When MoveToNextStep is false, the disconnected state that Control_Connect set
				// remains.
				if (initialConnectControl.MoveToNextStep)
					Control_Connect();
			};
			ShowHostedControl(initialConnectControl);
		}

		private void Control_ShowInitialise()
		{
			MyobInitialiseControl initialiseControl = new MyobInitialiseControl();
			initialiseControl.InitialiseControl(this.ServiceAccess, this.ActHelper);
			initialiseControl.ControlCompleted += (sender, e) =>
			{
				HideHostedControl();
				// CacheRefreshRequired decides whether ACT! re-reads the contact before the
				// reload.
				Control_ContactsChanged(initialiseControl.CacheRefreshRequired);
			};
			ShowHostedControl(initialiseControl);
		}

		private void Control_ShowMultipleAddUpdate()
		{
			MultipleAddUpdateControl multipleAddUpdateControl = new MultipleAddUpdateControl();
			// GetMappingHelper makes two synchronous server calls here; a failure reaches
			// RunCommand in batchButton_Click.
			multipleAddUpdateControl.InitialiseControl(this.ServiceAccess, this.ActHelper, GetMappingHelper());
			multipleAddUpdateControl.ControlCompleted += (sender, e) =>
			{
				HideHostedControl();
				Control_ContactsChanged(multipleAddUpdateControl.CacheRefreshRequired);
			};
			ShowHostedControl(multipleAddUpdateControl);
		}

		private void Control_ShowOptions()
		{
			OptionsControl optionsControl = new OptionsControl();
			optionsControl.IsConnectedToServer = this.IsConnectedToServer;
			optionsControl.ControlCompleted += (sender, e) =>
			{
				HideHostedControl();
				if (optionsControl.ReConnectToServer)
				{
					// The flag is cleared before the reconnect, so this completed handler does not
					// treat it as set again later.
					optionsControl.ReConnectToServer = false;
					// ServiceAccess is still null if no connection has ever succeeded.
					if (this.ServiceAccess != null)
						this.ServiceAccess.DisconnectFromService();
					// Control_Connect reads ClientConfig.ServerName again, so a server chosen in
					// the options takes effect.
					Control_Connect();
				}
				else if (this.IsConnectedToServer)
				{
					// Reloading makes ShowContactData read its ClientConfig values again.
					Control_RefreshContactData();
				}
			};
			ShowHostedControl(optionsControl);
		}

		/// <summary>
		/// After the initialise and batch controls: ACT! contacts were linked to MYOB cards, so ACT! re-reads them.
		/// </summary>
		private void Control_ContactsChanged(bool contactsUpdated)
		{
			try
			{
				// The reload below always runs; only ACT!'s re-read of the contact depends on the
				// flag.
				if (contactsUpdated)
					this.ActHelper.RefreshCurrentContactData();
				Control_RefreshContactData();
			}
			catch (Exception ex)
			{
				// This runs from a ControlCompleted handler rather than through RunCommand, so it
				// needs its own handler.
				ClientLogging.HandleException(ex, true);
			}
		}

		#endregion

		#region Current Contact

		private void ActApplication_ViewLoaded(object sender, ViewEventArgs e)
		{
			// Views that are not contact detail views are ignored, and so are all views while
			// disconnected.
			if (this.IsConnectedToServer && this.ActHelper.CurrentApplication.CurrentView is IContactDetailView)
				Control_RefreshContactData();
		}

		private void Control_RefreshContactData()
		{
			if (!this.IsConnectedToServer)
				return;

			// Clearing comes before every check, so the previous contact's details never stay on
			// screen while loading or when there is no contact.
			ClearContactData();
			// The counter is also incremented on the early returns below, so a pending load is
			// dropped even then. For example, refresh 5 starts and the user moves on, so refresh 6
			// starts; when refresh 5 finishes it sees 6 and discards its result.
			int contactRefresh = ++this.ContactRefreshCount;
			if (this.ActHelper.CurrentContact == null)
			{
				this.statusTextBlock.Text = "No current contact";
				return;
			}
			if (!this.ActHelper.AreAFMFieldsAvailable())
			{
				this.statusTextBlock.Text = "The 'MYOB Customer Card ID' and 'MYOB Supplier Card ID' fields are missing in ACT!: click Initialise";
				return;
			}

			this.statusTextBlock.Text = this.ActHelper.CurrentContactDisplayName;
			// These values are captured on the UI thread for use inside the worker.
			int? customerID = this.ActHelper.CurrentMYOBCustomerCardRecordID;
			int? supplierID = this.ActHelper.CurrentMYOBSupplierCardRecordID;
			string username = this.ActHelper.LoginUsername;
			AFMServiceClient serviceClient = this.ServiceAccess.ServiceClient;

			RunWorker("Loading the MYOB details...",
				() =>
				{
					ContactData data = new ContactData();
					// Fetched even when the contact has no linked card, because ShowContactData
					// always hands this list to the converter.
					data.Employees = serviceClient.GetMyobCacheActiveEmployees();
					// With neither ID, only the employees are fetched and both panes keep the "Not
					// linked" text set by ClearContactData.
					if (customerID.HasValue)
					{
						data.CustomerCard = serviceClient.GetMyobCacheCustomerCard(customerID.Value, username);
						data.CustomerAddresses = serviceClient.GetMyobCacheCardAddresses(customerID.Value);
						data.Sales = serviceClient.GetMyobCacheSales(customerID.Value, true);
						data.InvoiceChart = serviceClient.GetMyobInvoiceChart(customerID.Value);
						data.ItemSalesChart = serviceClient.GetMyobItemSalesChart(customerID.Value);
					}
					if (supplierID.HasValue)
					{
						data.SupplierCard = serviceClient.GetMyobCacheSupplierCard(supplierID.Value, username);
						// The same address call serves both card types, keyed by card record ID.
						data.SupplierAddresses = serviceClient.GetMyobCacheCardAddresses(supplierID.Value);
						data.Purchases = serviceClient.GetMyobCachePurchases(supplierID.Value);
						data.PurchasesChart = serviceClient.GetMyobPurchasesChart(supplierID.Value);
						data.ItemPurchasesChart = serviceClient.GetMyobItemPurchasesChart(supplierID.Value);
					}
					return data;
				},
				result => { if (contactRefresh == this.ContactRefreshCount) ShowContactData((ContactData)result); });
		}

		private void ClearContactData()
		{
			this.customerNameTextBlock.Text = "Not linked to a MYOB customer card";
			this.customerDetailsTextBlock.Text = "";
			this.customerAddressesListBox.ItemsSource = null;
			this.salesDataGrid.ItemsSource = null;
			this.saleLinesDataGrid.ItemsSource = null;
			this.supplierNameTextBlock.Text = "Not linked to a MYOB supplier card";
			this.supplierDetailsTextBlock.Text = "";
			this.supplierAddressesListBox.ItemsSource = null;
			this.purchasesDataGrid.ItemsSource = null;
			this.purchaseLinesDataGrid.ItemsSource = null;
			ShowChart(this.invoiceChart, null);
			ShowChart(this.itemSalesChart, null);
			ShowChart(this.purchasesChart, null);
			ShowChart(this.itemPurchasesChart, null);
		}

		private void ShowContactData(ContactData data)
		{
			((EmployeeNameConverter)this.Resources["employeeNameConverter"]).Employees = data.Employees;
			bool useTerms = ClientConfig.UseTermsForAgedReceivables;
			// The header follows the same flag that is passed to SetAgedDays below.
			this.agedDaysColumn.Header = useTerms ? "Days overdue" : "Days";

			MyobCacheCustomerCard customerCard = data.CustomerCard;
			if (customerCard != null)
			{
				this.customerNameTextBlock.Text = string.Format("{0} ({1})", customerCard.Name, customerCard.CardIdentification);
				// For example, a balance of 1234.5, a limit of 5000, a card on hold and terms "Net
				// 30" give "Balance: 1,234.50", "Credit limit: 5,000.00 (on hold)" and "Terms: Net
				// 30" on three lines, with separators from the current culture.
				this.customerDetailsTextBlock.Text = string.Format("Balance: {0:N2}\nCredit limit: {1:N2}{2}\nTerms: {3}",
					customerCard.AccountBalanceAmount, customerCard.CreditLimitAmount, customerCard.CreditHold ? " (on hold)" : "", customerCard.TermsDescription);
				this.customerAddressesListBox.ItemsSource = data.CustomerAddresses.Select(address => UIHelper.GetAddressString(address)).ToList();

				ObservableCollection<SaleViewModel> sales = new ObservableCollection<SaleViewModel>();
				foreach (MyobCacheSale sale in data.Sales)
				{
					SaleViewModel saleViewModel = new SaleViewModel(sale);
					// Aged days for each sale come from the card's BalanceDueDays and today's
					// date.
					saleViewModel.SetAgedDays(useTerms, customerCard.BalanceDueDays, DateTime.Today);
					sales.Add(saleViewModel);
				}
				this.salesDataGrid.ItemsSource = sales;
				// Sorted on SaleDate, newest first.
				UIHelper.ApplySorting(sales, "SaleDate", ListSortDirection.Descending);
				ShowChart(this.invoiceChart, data.InvoiceChart);
				ShowChart(this.itemSalesChart, data.ItemSalesChart);
			}

			MyobCacheSupplierCard supplierCard = data.SupplierCard;
			if (supplierCard != null)
			{
				this.supplierNameTextBlock.Text = string.Format("{0} ({1})", supplierCard.Name, supplierCard.CardIdentification);
				this.supplierDetailsTextBlock.Text = string.Format("Balance: {0:N2}\nCredit limit: {1:N2}\nTerms: {2}",
					supplierCard.AccountBalanceAmount, supplierCard.CreditLimitAmount, supplierCard.TermsDescription);
				this.supplierAddressesListBox.ItemsSource = data.SupplierAddresses.Select(address => UIHelper.GetAddressString(address)).ToList();

				// Purchases get no aged-days calculation, unlike sales.
				ObservableCollection<PurchaseViewModel> purchases = new ObservableCollection<PurchaseViewModel>(data.Purchases.Select(purchase => new PurchaseViewModel(purchase)));
				this.purchasesDataGrid.ItemsSource = purchases;
				UIHelper.ApplySorting(purchases, "PurchaseDate", ListSortDirection.Descending);
				ShowChart(this.purchasesChart, data.PurchasesChart);
				ShowChart(this.itemPurchasesChart, data.ItemPurchasesChart);
			}

			// Selects the supplier tab only when the contact has a supplier card and no customer
			// card; otherwise the selected tab is left as it is.
			if (customerCard == null && supplierCard != null)
				this.supplierTabItem.IsSelected = true;
		}

		private static void ShowChart(BarChart barChart, AFMChart chart)
		{
			// A null chart clears both the view and the footer text.
			barChart.ChartView = chart != null ? new ChartView(chart) : null;
			barChart.FooterText = chart != null ? chart.Title : "";
		}

		private void salesDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// A null selection, as after the grid is cleared, empties the lines grid without a
			// server call.
			SaleViewModel sale = this.salesDataGrid.SelectedItem as SaleViewModel;
			try
			{
				// The lines are fetched synchronously on the UI thread, and the wait cursor is
				// reset in finally even if the call fails.
				Mouse.OverrideCursor = Cursors.Wait;
				this.saleLinesDataGrid.ItemsSource = sale != null ? this.ServiceAccess.ServiceClient.GetMyobCacheSaleLines(sale.SaleID) : null;
			}
			catch (Exception ex)
			{
				ClientLogging.HandleException("Failed to load the lines of the sale", ex, true);
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		private void purchasesDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Works the same way as the sales handler above, but for purchase lines.
			PurchaseViewModel purchase = this.purchasesDataGrid.SelectedItem as PurchaseViewModel;
			try
			{
				Mouse.OverrideCursor = Cursors.Wait;
				this.purchaseLinesDataGrid.ItemsSource = purchase != null ? this.ServiceAccess.ServiceClient.GetMyobCachePurchaseLines(purchase.PurchaseID) : null;
			}
			catch (Exception ex)
			{
				ClientLogging.HandleException("Failed to load the lines of the purchase", ex, true);
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		#endregion

		#region Add or Link the Contact's Card

		private MappingHelper GetMappingHelper()
		{
			// A new helper is built on every call, which costs two server calls: the mapping XML
			// and the MYOB custom lists.
			AFMServiceClient serviceClient = this.ServiceAccess.ServiceClient;
			MappingDictionary mappingDictionary = new MappingDictionary();
			mappingDictionary.LoadXML(serviceClient.GetMappingDictionaryXML());
			return new MappingHelper(mappingDictionary, serviceClient.GetMyobCustomLists().ToList());
		}

		/// <summary>
		/// Adds the current contact to MYOB as a card of the given type, or links it to the card of the same name, and stores the card's record ID in ACT!.
		/// </summary>
		private void Control_AddLinkCard(MyobCardType cardType)
		{
			try
			{
				// The contact is read from ACT! at the moment of the click.
				ActContact actContact = this.ActHelper.CurrentActContact;
				if (actContact == null)
				{
					ClientLogging.ShowInfoMessage("Please open a contact in ACT! first.", MessageTitle);
					return;
				}

				Mouse.OverrideCursor = Cursors.Wait;
				AFMServiceClient serviceClient = this.ServiceAccess.ServiceClient;
				// The ACT! contact's fields are mapped to a MYOB card of the requested type.
				MyobCard card = GetMappingHelper().ConvertFromActContact(actContact, cardType);

				int cardRecordID;
				// Null when the server matches no existing card, in which case a new card is added
				// below.
				MyobCard existingCard = serviceClient.LoadExistingCard(card);
				if (existingCard != null)
				{
					// The wait cursor is lifted while the dialog is open and set again once it
					// closes.
					Mouse.OverrideCursor = null;
					ExistingCardDialog existingCardDialog = new ExistingCardDialog(existingCard);
					UIHelper.SetWindowOwner(this, existingCardDialog);
					existingCardDialog.ShowDialog();
					Mouse.OverrideCursor = Cursors.Wait;

					// Update copies the existing record ID onto the mapped card so that
					// AddUpdateCard writes over that card, and Link keeps the existing card
					// unchanged. Any other result returns without touching ACT!, and finally still
					// resets the cursor.
					switch (existingCardDialog.CardResult)
					{
						case ExistingCardResult.Update:
							card.CardRecordID = existingCard.CardRecordID;
							cardRecordID = serviceClient.AddUpdateCard(card, true).CardRecordID;
							break;
						case ExistingCardResult.Link:
							cardRecordID = existingCard.CardRecordID;
							break;
						default:
							return;
					}
				}
				else
				{
					cardRecordID = serviceClient.AddUpdateCard(card, true).CardRecordID;
				}

				// Any card type other than SupplierCard is stored as the customer ID.
				if (cardType == MyobCardType.SupplierCard)
					this.ActHelper.SetCurrentMYOBSupplierCardRecordID(cardRecordID);
				else
					this.ActHelper.SetCurrentMYOBCustomerCardRecordID(cardRecordID);
				// ACT! re-reads the contact before the reload, so the reload picks up the record
				// ID just stored.
				this.ActHelper.RefreshCurrentContactData();

				Control_RefreshContactData();
			}
			finally
			{
				// There is no catch here; exceptions reach RunCommand in the add-customer and
				// add-supplier handlers.
				Mouse.OverrideCursor = null;
			}
		}

		#endregion

		#region Export

		/// <summary>
		/// Writes the sales (or, on the supplier tab, the purchases) shown to a new Excel workbook.
		/// </summary>
		private void Control_Export()
		{
			// The supplier tab being selected is the only thing that chooses purchases over sales.
			bool exportPurchases = this.supplierTabItem.IsSelected;
			DataGrid dataGrid = exportPurchases ? this.purchasesDataGrid : this.salesDataGrid;
			if (dataGrid.Items.Count == 0)
			{
				ClientLogging.ShowInfoMessage(exportPurchases ? "There are no purchases to export." : "There are no sales to export.", MessageTitle);
				return;
			}

			ExcelHelper excelHelper = new ExcelHelper(null);
			// The card name goes in row 1, row 2 stays empty, and the headers go in row 3.
			excelHelper.SetCellValue(1, 1, exportPurchases ? this.supplierNameTextBlock.Text : this.customerNameTextBlock.Text);
			string[] headers = exportPurchases
				? new[] { "Date", "Purchase #", "Supplier Inv #", "Status", "Amount", "Paid", "Outstanding" }
				: new[] { "Date", "Invoice #", "Customer PO #", "Status", "Amount", "Paid", "Outstanding" };
			for (int column = 0; column < headers.Length; column++)
				excelHelper.SetCellValue(3, column + 1, headers[column]);

			// Data starts at row 4, so two sales fill rows 4 and 5.
			int row = 4;
			// Items are enumerated from the grid, so rows are written in the order the grid shows
			// them.
			foreach (object item in dataGrid.Items)
			{
				object[] values;
				// The item's type picks the columns, listed in the same order as the headers
				// above.
				if (item is PurchaseViewModel)
				{
					PurchaseViewModel purchase = (PurchaseViewModel)item;
					values = new object[] { purchase.FormattedPurchaseDate, purchase.PurchaseNumber, purchase.SupplierInvoiceNumber, purchase.PurchaseStatus, purchase.Amount, purchase.TotalPaid, purchase.OutstandingBalance };
				}
				else
				{
					SaleViewModel sale = (SaleViewModel)item;
					values = new object[] { sale.FormattedSaleDate, sale.InvoiceNumber, sale.CustomerPONumber, sale.InvoiceStatus, sale.Amount, sale.TotalPaid, sale.OutstandingBalance };
				}
				for (int column = 0; column < values.Length; column++)
					excelHelper.SetCellValue(row, column + 1, values[column]);
				row++;
			}
			// Excel is shown only after every cell has been written.
			excelHelper.MakeExcelVisible();
		}

		#endregion

		#region Commands

		private void connectButton_Click(object sender, RoutedEventArgs e)
		{
			Control_Connect();
		}

		private void refreshButton_Click(object sender, RoutedEventArgs e)
		{
			Control_RefreshContactData();
		}

		private void addCustomerButton_Click(object sender, RoutedEventArgs e)
		{
			RunCommand("Failed to add or link the contact's MYOB card", () => Control_AddLinkCard(MyobCardType.CustomerCard));
		}

		private void addSupplierButton_Click(object sender, RoutedEventArgs e)
		{
			RunCommand("Failed to add or link the contact's MYOB card", () => Control_AddLinkCard(MyobCardType.SupplierCard));
		}

		private void initialiseButton_Click(object sender, RoutedEventArgs e)
		{
			RunCommand("Failed to show the initialise options", Control_ShowInitialise);
		}

		private void batchButton_Click(object sender, RoutedEventArgs e)
		{
			RunCommand("Failed to show the batch add/update", Control_ShowMultipleAddUpdate);
		}

		private void lookupButton_Click(object sender, RoutedEventArgs e)
		{
			RunCommand("Failed to show the lookup window", () =>
			{
				int allItemsCount;
				// Every item is loaded synchronously before the lookup window opens.
				LookupWindow lookupWindow = new LookupWindow(this.ServiceAccess, this.ActHelper, PagingHelper.GetAllItems(this.ServiceAccess, true, out allItemsCount));
				UIHelper.SetWindowOwner(this, lookupWindow);
				lookupWindow.ShowDialog();
			});
		}

		private void inventoryButton_Click(object sender, RoutedEventArgs e)
		{
			// A zero handle and no filter, so all items are shown.
			Control_ViewInventoryWindow(IntPtr.Zero, null);
		}

		private void exportButton_Click(object sender, RoutedEventArgs e)
		{
			RunCommand("Failed to export to Excel", Control_Export);
		}

		private void optionsButton_Click(object sender, RoutedEventArgs e)
		{
			RunCommand("Failed to show the options", Control_ShowOptions);
		}

		private void helpButton_Click(object sender, RoutedEventArgs e)
		{
			RunCommand("Failed to show the help", () =>
			{
				HelpWindow helpWindow = new HelpWindow();
				UIHelper.SetWindowOwner(this, helpWindow);
				helpWindow.ShowDialog();
			});
		}

		private void aboutButton_Click(object sender, RoutedEventArgs e)
		{
			RunCommand("Failed to show the about window", () =>
			{
				AboutWindow aboutWindow = new AboutWindow();
				UIHelper.SetWindowOwner(this, aboutWindow);
				aboutWindow.ShowDialog();
			});
		}

		#endregion

		#region Helpers

		private void RunCommand(string failureMessage, Action command)
		{
			try
			{
				command();
			}
			catch (FaultException<AFMFault> ex)
			{
				ClientLogging.ShowErrorMessage(ex.Detail.Message, MessageTitle);
			}
			catch (Exception ex)
			{
				// Any other exception goes to HandleException with the caller's failure message.
				ClientLogging.HandleException(failureMessage, ex, true);
			}
		}

		/// <summary>
		/// Runs the server calls in the background behind the wait overlay, then hands their result on in the UI thread.
		/// </summary>
		private void RunWorker(string waitText, Func<object> work, Action<object> completed, Action<Exception> failed = null)
		{
			BackgroundWorker worker = new BackgroundWorker();
			// DoWork runs on a pool thread, so the work must not touch UI elements; an exception
			// it throws comes back as e.Error.
			worker.DoWork += (sender, e) => e.Result = work();
			// RunWorkerCompleted is raised on the UI thread that started the worker, so the code
			// below can update controls.
			worker.RunWorkerCompleted += (sender, e) =>
			{
				// The overlay is switched off before any of the branches below run.
				this.waitOverlay.IsWaiting = false;
				// A caller's failure handler takes priority over everything else, then a service
				// fault's message, then a generic error whose text comes from waitText, so
				// "Connecting to the AFM server..." gives "Connecting to the AFM server failed".
				if (e.Error != null && failed != null)
					failed(e.Error);
				else if (e.Error is FaultException<AFMFault>)
					ClientLogging.ShowErrorMessage(((FaultException<AFMFault>)e.Error).Detail.Message, MessageTitle);
				else if (e.Error != null)
					ClientLogging.HandleException(waitText.TrimEnd('.') + " failed", e.Error, true);
				else
					RunCommand("Failed to show the result", () => completed(e.Result));
			};
			// The overlay is set up before the worker starts.
			this.waitOverlay.Text = waitText;
			this.waitOverlay.IsWaiting = true;
			worker.RunWorkerAsync();
		}

		#endregion
	}
}
