/*
 * Builds a new MYOB sale for one customer card, keeps its line and freight figures consistent with
 * the entered tax basis, and inserts it through the AFM server. The constructor loads the item,
 * account, activity, location, job and tax code lists once and shares them with the line cell
 * converter. PopulateFromOpportunity can then fill lines and header fields from an ACT!
 * opportunity. Any change to the sale, its line collection or a line runs RecalculateTotals, which
 * the Recalculating flag keeps from re-entering while it writes derived values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using fennevia.AFM.Client.Converters;
using fennevia.AFM.Shared;

namespace fennevia.AFM.Client
{
	/// <summary>
	/// Edits a new MYOB quote, order or invoice for a customer card, filled from an ACT! opportunity, and saves it with InsertSale.
	/// </summary>
	public partial class MyobSaleWindow : Window
	{
		#region Private Members

		private ServiceAccess ServiceAccess;
		private ActHelper ActHelper;
		/// <summary>
		/// Set only by PopulateFromOpportunity; while it has no value, saving writes nothing back
		/// to ACT!.
		/// </summary>
		private Guid? OpportunityID;
		/// <summary>
		/// True while RecalculateTotals writes derived values, so the change events those writes
		/// raise do not start another recalculation.
		/// </summary>
		private bool Recalculating;

		#endregion

		#region Constructor

		public MyobSaleWindow(ServiceAccess serviceAccess, ActHelper actHelper, int cardRecordID)
		{
			this.ServiceAccess = serviceAccess;
			this.ActHelper = actHelper;

			// the lookup lists the header and the line cells choose from
			var serviceClient = serviceAccess.ServiceClient;
			int allItemsCount;
			// Items are fetched through PagingHelper and the other lists straight from the server,
			// all before the window's controls are built.
			this.CacheItems = PagingHelper.GetAllItems(serviceAccess, true, out allItemsCount);
			this.CacheAccounts = serviceClient.GetMyobAccounts();
			this.CacheActivities = serviceClient.GetMyobActivities();
			this.CacheLocations = serviceClient.GetMyobLocations();
			this.CacheJobs = serviceClient.GetMyobJobs();
			this.CacheTaxCodes = serviceClient.GetMyobTaxCodes();

			InitializeComponent();

			// The converter is a XAML resource, so it exists only after InitializeComponent; it is
			// given the same collections the window holds.
			SaleItemComboConverter comboConverter = (SaleItemComboConverter)this.Resources["saleItemComboConverter"];
			comboConverter.CacheItems = this.CacheItems;
			comboConverter.CacheAccounts = this.CacheAccounts;
			comboConverter.CacheActivities = this.CacheActivities;
			comboConverter.CacheLocations = this.CacheLocations;
			comboConverter.CacheJobs = this.CacheJobs;
			comboConverter.CacheTaxCodes = this.CacheTaxCodes;

			this.salespersonComboBox.ItemsSource = serviceClient.GetMyobCacheActiveEmployees();
			this.shipViaComboBox.ItemsSource = serviceClient.GetMyobShippingMethods();
			this.referralSourceComboBox.ItemsSource = serviceClient.GetMyobReferralSources();
			this.freightTaxCodeComboBox.ItemsSource = this.CacheTaxCodes;

			// The sale's first values are set before the handlers are attached, so they trigger no
			// recalculation; Window_Loaded does the first layout and totals instead. The sale type
			// is the last one saved.
			this.CurrentSale = new MyobSale();
			this.CurrentSale.CardRecordID = cardRecordID;
			this.CurrentSale.SaleDate = DateTime.Today;
			this.CurrentSale.SaleTypeCode = ClientConfig.LastCreateInvoiceType;
			this.CurrentSale.PropertyChanged += CurrentSale_PropertyChanged;
			// Hooking the collection is what attaches each added line's change handler.
			this.CurrentSale.SaleLines.CollectionChanged += SaleLines_CollectionChanged;
			this.DataContext = this.CurrentSale;
		}

		#endregion

		#region Properties

		public MyobSale CurrentSale { get; private set; }

		/// <summary>
		/// The ACT! contact the sale is made for.
		/// </summary>
		public Guid OpportunityContactID { get; set; }

		public ObservableCollection<MyobCacheItem> CacheItems { get; private set; }
		public ObservableCollection<MyobCacheAccount> CacheAccounts { get; private set; }
		public ObservableCollection<MyobCacheActivity> CacheActivities { get; private set; }
		public ObservableCollection<MyobCacheLocation> CacheLocations { get; private set; }
		public ObservableCollection<MyobCacheJob> CacheJobs { get; private set; }
		public ObservableCollection<MyobCacheTaxCode> CacheTaxCodes { get; private set; }

		#endregion

		#region Public Methods

		/// <summary>
		/// Fills the sale from the opportunity's products and copies the mapped opportunity fields into the sale's fields.
		/// </summary>
		public void PopulateFromOpportunity(Guid opportunityID, bool taxInclusive, List<MYOBActFieldMappingInfo> fieldMappings)
		{
			try
			{
				this.OpportunityID = opportunityID;
				this.CurrentSale.Inclusive = taxInclusive;

				OpportunityHelper oppHelper = this.ActHelper.GetOpportunityHelper();
				// Each Add raises CollectionChanged, which hooks the line and recalculates. A line
				// whose item is in the cache takes that item's selling tax code and otherwise
				// keeps the code it came with. Every line takes the sale's date.
				foreach (MyobSaleLine saleLine in oppHelper.GetSaleLinesFromOpportunity(opportunityID, taxInclusive))
				{
					MyobCacheItem item = this.CacheItems.Where(i => i.ItemNumber == saleLine.ItemNumber).FirstOrDefault();
					if (item != null)
						saleLine.TaxCode = GetTaxCode(item.SellTaxCodeID);
					saleLine.DetailDate = this.CurrentSale.SaleDate;
					this.CurrentSale.SaleLines.Add(saleLine);
				}

				if (fieldMappings != null)
				{
					foreach (MYOBActFieldMappingInfo mapping in fieldMappings)
					{
						// Mappings to "(None)", with no ACT! field, or with a field marked IsNone
						// are skipped, and so are null opportunity values.
						if (mapping.MYOBFieldName != "(None)" && mapping.ActFieldInfo != null && !mapping.ActFieldInfo.IsNone)
						{
							object value = oppHelper.GetOpportunityValue(opportunityID, mapping.ActFieldInfo.Name, false);
							if (value != null)
								SetSaleField(mapping.MYOBFieldName, value);
						}
					}
				}

				// Run once more at the end, after header fields such as freight have been set.
				RecalculateTotals();
			}
			catch (Exception ex)
			{
				// Any failure is rethrown with the original as inner exception; lines added before
				// it stay in the sale.
				throw new Exception("Failed to fill the sale from the opportunity", ex);
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Sets the sale field named in MappingHelper.MYOBInvoiceFields to an opportunity value.
		/// </summary>
		private void SetSaleField(string myobFieldName, object value)
		{
			// Names not listed below are ignored. The value becomes trimmed text first; only the
			// promised date and freight read it as anything else.
			string text = Convert.ToString(value).Trim();
			switch (myobFieldName)
			{
				case "Customer PO#": this.CurrentSale.CustomersNumber = text; break;
				case "Invoice #": this.CurrentSale.InvoiceNumber = text; break;
				case "Comment": this.CurrentSale.Comment = text; break;
				case "Ship Via": this.CurrentSale.ShipVia = text; break;
				case "Journal Memo": this.CurrentSale.Memo = text; break;
				case "Referral Source": this.CurrentSale.ReferralSource = text; break;
				case "Invoice Delivery Status": this.CurrentSale.DeliveryStatus = text; break;
				case "Promised Date":
					DateTime promisedDate;
					// A DateTime, or text that parses as a date, is accepted. Setting the picker
					// raises its change handler, which copies the date into ShippingDate.
					if (value is DateTime || DateTime.TryParse(text, out promisedDate))
						this.promisedDatePicker.SelectedDate = Convert.ToDateTime(value);
					break;
				case "Freight":
					double freight;
					// A dollar sign is removed before parsing, so "$12.50" gives 12.5. The amount
					// goes to the inclusive or exclusive freight according to the sale's basis,
					// and RecalculateTotals derives the other. Text that does not parse leaves
					// freight as it was.
					if (double.TryParse(text.Replace("$", ""), out freight))
					{
						if (this.CurrentSale.Inclusive)
							this.CurrentSale.FreightIncTaxAmount = freight;
						else
							this.CurrentSale.FreightExTaxAmount = freight;
					}
					break;
				case "Salesperson":
					// An employee matches on Name or on "FirstName LastName", ignoring case.
					// Selecting it fills both salesperson names through the combo box handler,
					// while text with no match goes into the last name only.
					MyobCacheEmployee employee = ((IEnumerable<MyobCacheEmployee>)this.salespersonComboBox.ItemsSource)
						.Where(e => string.Equals(e.Name, text, StringComparison.OrdinalIgnoreCase)
							|| string.Equals(e.FirstName + " " + e.LastName, text, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
					if (employee != null)
						this.salespersonComboBox.SelectedItem = employee;
					else
						this.CurrentSale.SalespersonLastName = text;
					break;
				case "Shipping Address":
					string[] lines = text.Replace("\r", "").Split('\n');
					this.CurrentSale.AddressLine1 = lines.ElementAtOrDefault(0);
					this.CurrentSale.AddressLine2 = lines.ElementAtOrDefault(1);
					this.CurrentSale.AddressLine3 = lines.ElementAtOrDefault(2);
					this.CurrentSale.AddressLine4 = string.Join(" ", lines.Skip(3));
					break;
			}
		}

		private string GetTaxCode(int taxCodeID)
		{
			// Null when the ID is not among the cached tax codes.
			return this.CacheTaxCodes.Where(t => t.TaxCodeID == taxCodeID).Select(t => t.TaxCode).FirstOrDefault();
		}

		private double GetTaxRate(string taxCode)
		{
			// The cached rate is a percentage and is divided by 100 into a fraction; a code not in
			// the cache, null included, gives a rate of 0.
			return this.CacheTaxCodes.Where(t => t.TaxCode == taxCode).Select(t => t.TaxPercentageRate).FirstOrDefault() / 100;
		}

		private static double Round(double value)
		{
			// Midpoints go away from zero: 0.125 becomes 0.13, where Math.Round's default would
			// give 0.12.
			return Math.Round(value, 2, MidpointRounding.AwayFromZero);
		}

		/// <summary>
		/// Shows the line columns of the current layout, and the prices and totals that are entered (tax inclusive or exclusive).
		/// </summary>
		private void UpdateColumns()
		{
			MyobSaleType layout = this.CurrentSale.SaleType;
			bool inclusive = this.CurrentSale.Inclusive;
			// Item and time billing lines are priced from quantity and unit price; in the other
			// layouts the line total is entered directly against an account.
			bool priced = layout == MyobSaleType.Item || layout == MyobSaleType.TimeBilling;

			// A width of 0 hides a column. Locations show only for item sales that are not quotes,
			// and discounts only for item sales.
			this.itemColumn.Width = layout == MyobSaleType.Item ? 150 : 0;
			this.locationColumn.Width = layout == MyobSaleType.Item && this.CurrentSale.SaleStatus != MyobSaleStatus.Quote ? 80 : 0;
			this.activityColumn.Width = layout == MyobSaleType.TimeBilling ? 150 : 0;
			this.accountColumn.Width = priced ? 0 : 150;
			this.quantityColumn.Width = priced ? 60 : 0;
			this.discountColumn.Width = layout == MyobSaleType.Item ? 60 : 0;
			this.exPriceColumn.Width = priced && !inclusive ? 80 : 0;
			this.incPriceColumn.Width = priced && inclusive ? 80 : 0;
			this.exTotalColumn.Width = inclusive ? 0 : 90;
			this.incTotalColumn.Width = inclusive ? 90 : 0;
			this.freightExTextBox.Visibility = inclusive ? Visibility.Collapsed : Visibility.Visible;
			this.freightIncTextBox.Visibility = inclusive ? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>
		/// Works out a line's total from its quantity, price and discount (item and time billing layouts), and its other tax basis and tax.
		/// </summary>
		private void RecalculateLine(MyobSaleLine line)
		{
			double rate = GetTaxRate(line.TaxCode);
			bool priced = this.CurrentSale.SaleType == MyobSaleType.Item || this.CurrentSale.SaleType == MyobSaleType.TimeBilling;
			// The entered basis drives the other one. In an inclusive, priced sale with quantity
			// 2, IncTaxPrice 11, no discount and rate 0.1, this gives IncTaxTotal 22, ExTaxPrice
			// 10, ExTaxTotal 20 and GSTAmount 2; an exclusive sale works the same way in reverse.
			if (this.CurrentSale.Inclusive)
			{
				if (priced)
					line.IncTaxTotal = Round(line.Quantity * line.IncTaxPrice * (1 - line.Discount / 100));
				// Unit prices are left unrounded; only totals and tax are rounded.
				line.ExTaxPrice = line.IncTaxPrice / (1 + rate);
				line.ExTaxTotal = Round(line.IncTaxTotal / (1 + rate));
			}
			else
			{
				if (priced)
					line.ExTaxTotal = Round(line.Quantity * line.ExTaxPrice * (1 - line.Discount / 100));
				line.IncTaxPrice = line.ExTaxPrice * (1 + rate);
				line.IncTaxTotal = Round(line.ExTaxTotal * (1 + rate));
			}
			// Tax is the difference of the two rounded totals, so a line's exclusive total and tax
			// add up to its inclusive total to the cent.
			line.GSTAmount = Round(line.IncTaxTotal - line.ExTaxTotal);
		}

		/// <summary>
		/// Recalculates every line and the freight, and shows the sale's totals.
		/// </summary>
		private void RecalculateTotals()
		{
			// RecalculateLine and the freight steps set properties whose change handlers call back
			// here; this guard returns at once for those calls, which stops endless recursion. The
			// finally block clears it even when a step throws.
			if (this.Recalculating)
				return;
			try
			{
				this.Recalculating = true;
				foreach (MyobSaleLine line in this.CurrentSale.SaleLines)
					RecalculateLine(line);

				MyobSale sale = this.CurrentSale;
				double freightRate = GetTaxRate(sale.FreightTaxCode);
				// Freight follows the same rule as the lines: an inclusive 11 at rate 0.1 gives an
				// exclusive 10 and tax of 1.
				if (sale.Inclusive)
					sale.FreightExTaxAmount = Round(sale.FreightIncTaxAmount / (1 + freightRate));
				else
					sale.FreightIncTaxAmount = Round(sale.FreightExTaxAmount * (1 + freightRate));
				sale.FreightGSTAmount = Round(sale.FreightIncTaxAmount - sale.FreightExTaxAmount);

				// The subtotal is in the sale's basis, while tax and total always add inclusive
				// amounts and include freight. The amounts are shown as currency in the current
				// culture.
				double subtotal = sale.SaleLines.Sum(l => sale.Inclusive ? l.IncTaxTotal : l.ExTaxTotal);
				double tax = sale.SaleLines.Sum(l => l.GSTAmount) + sale.FreightGSTAmount;
				double total = sale.SaleLines.Sum(l => l.IncTaxTotal) + sale.FreightIncTaxAmount;
				this.totalsTextBlock.Text = string.Format("Subtotal: {0:C}\nFreight: {1:C}\nTax: {2:C}\nTotal: {3:C}",
					subtotal, sale.Inclusive ? sale.FreightIncTaxAmount : sale.FreightExTaxAmount, tax, total);
			}
			finally
			{
				this.Recalculating = false;
			}
		}

		private void CurrentSale_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only these three properties change the layout. Every property change, including
			// those RecalculateTotals makes itself, asks for a recalculation, which the guard
			// absorbs.
			if (e.PropertyName == "SaleType" || e.PropertyName == "Inclusive" || e.PropertyName == "SaleStatus")
				UpdateColumns();
			RecalculateTotals();
		}

		private void SaleLines_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Only added lines are hooked; removals and resets still recalculate the totals.
			if (e.NewItems != null)
			{
				foreach (MyobSaleLine line in e.NewItems)
					line.PropertyChanged += SaleLine_PropertyChanged;
			}
			RecalculateTotals();
		}

		private void SaleLine_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Changes written by RecalculateTotals are ignored here.
			if (this.Recalculating)
				return;
			MyobSaleLine line = (MyobSaleLine)sender;

			// a chosen item, account or activity brings its description, price and tax code
			if (e.PropertyName == "ItemNumber")
			{
				MyobCacheItem item = this.CacheItems.Where(i => i.ItemNumber == line.ItemNumber).FirstOrDefault();
				if (item != null)
				{
					// Uses the item's description or its name, as the item's UseDescription says.
					line.Description = item.UseDescription ? item.ItemDescription : item.ItemName;
					line.TaxCode = GetTaxCode(item.SellTaxCodeID);
					double rate = GetTaxRate(line.TaxCode);
					// The base price is converted when the item's basis differs from the sale's;
					// an exclusive 100 at rate 0.1 becomes an inclusive 110. A quantity of 0
					// becomes 1 so the line gets a total.
					if (this.CurrentSale.Inclusive)
						line.IncTaxPrice = item.PriceIsInclusive ? item.BaseSellingPrice : item.BaseSellingPrice * (1 + rate);
					else
						line.ExTaxPrice = item.PriceIsInclusive ? item.BaseSellingPrice / (1 + rate) : item.BaseSellingPrice;
					if (line.Quantity == 0)
						line.Quantity = 1;
				}
			}
			else if (e.PropertyName == "AccountNumber")
			{
				// Accounts are matched on AccountNumberInt and activities on ActivityNumber; a
				// choice not found in the cache leaves the line's tax code as it was.
				MyobCacheAccount account = this.CacheAccounts.Where(a => a.AccountNumberInt == line.AccountNumber).FirstOrDefault();
				if (account != null)
					line.TaxCode = GetTaxCode(account.TaxCodeID);
			}
			else if (e.PropertyName == "ActivityID")
			{
				MyobCacheActivity activity = this.CacheActivities.Where(a => a.ActivityNumber == line.ActivityID).FirstOrDefault();
				if (activity != null)
				{
					line.Description = activity.ActivityName;
					line.TaxCode = GetTaxCode(activity.TaxCodeID);
				}
			}
			// The property sets above raise this handler again under other names, each of which
			// recalculates; this call covers every other line edit.
			RecalculateTotals();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// Any status other than quote or order is titled as an invoice. Layout and totals
				// are set here because no change event fired for the sale's first values.
				string typeName = this.CurrentSale.SaleStatus == MyobSaleStatus.Quote ? "Quote"
					: this.CurrentSale.SaleStatus == MyobSaleStatus.Order ? "Order" : "Invoice";
				this.Title = string.Format("New MYOB {0}", typeName);
				UpdateColumns();
				RecalculateTotals();
			}
			catch (Exception ex)
			{
				ClientLogging.HandleException("An error occurred while loading the sale window", ex, true);
			}
		}

		private void promisedDatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
		{
			// Clearing the picker stores DateTime.MinValue.
			this.CurrentSale.ShippingDate = this.promisedDatePicker.SelectedDate ?? DateTime.MinValue;
		}

		private void salespersonComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			MyobCacheEmployee employee = this.salespersonComboBox.SelectedItem as MyobCacheEmployee;
			// Clearing the selection clears both names.
			this.CurrentSale.SalespersonLastName = employee != null ? employee.LastName : null;
			this.CurrentSale.SalespersonFirstName = employee != null ? employee.FirstName : null;
		}

		private void addLineButton_Click(object sender, RoutedEventArgs e)
		{
			MyobSaleLine line = new MyobSaleLine();
			// Adding raises CollectionChanged, which hooks the line and recalculates; the new line
			// is then selected.
			line.DetailDate = this.CurrentSale.SaleDate;
			this.CurrentSale.SaleLines.Add(line);
			this.saleLinesListView.SelectedItem = line;
		}

		private void removeLineButton_Click(object sender, RoutedEventArgs e)
		{
			MyobSaleLine line = this.saleLinesListView.SelectedItem as MyobSaleLine;
			// Removing also recalculates through CollectionChanged; with no selection nothing
			// happens.
			if (line != null)
				this.CurrentSale.SaleLines.Remove(line);
		}

		private void saveButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				try
				{
					Mouse.OverrideCursor = Cursors.Wait;
					// Totals are brought up to date before the sale is sent. The sale type is
					// remembered before the insert, so it is kept even when the insert fails.
					RecalculateTotals();
					ClientConfig.LastCreateInvoiceType = this.CurrentSale.SaleTypeCode;

					int saleID = this.ServiceAccess.ServiceClient.InsertSale(this.CurrentSale);

					// write the MYOB invoice number back to the opportunity's "Invoice Number" field
					if (this.OpportunityID.HasValue)
					{
						OpportunityHelper oppHelper = this.ActHelper.GetOpportunityHelper();
						string invoiceNumberField = oppHelper.GetInvoiceNumberField();
						if (!string.IsNullOrEmpty(invoiceNumberField))
						{
							// A positive sale ID lets the saved sale be read back for the invoice
							// number MYOB holds; otherwise, or when the read gives null, the typed
							// number is used. Nothing is written when there is no number or the
							// helper names no invoice number field.
							MyobSale savedSale = saleID > 0 ? this.ServiceAccess.ServiceClient.GetMyobSale(saleID) : null;
							string invoiceNumber = savedSale != null ? savedSale.InvoiceNumber : this.CurrentSale.InvoiceNumber;
							if (!string.IsNullOrEmpty(invoiceNumber))
								oppHelper.SetOpportunityValue(this.OpportunityID.Value, invoiceNumberField, invoiceNumber);
						}
					}

					// Closes the window with a true result; after an error the window stays open.
					this.DialogResult = true;
				}
				catch (System.ServiceModel.FaultException<AFMFault> ex)
				{
					Mouse.OverrideCursor = null;
					// A server fault shows its message, other errors go to the outer catch, and
					// the finally block clears the wait cursor on every path.
					ClientLogging.ShowErrorMessage(ex.Detail.Message);
				}
				finally
				{
					Mouse.OverrideCursor = null;
				}
			}
			catch (Exception ex)
			{
				ClientLogging.HandleException("An error occurred while saving the sale in MYOB", ex, true);
			}
		}

		private void cancelButton_Click(object sender, RoutedEventArgs e)
		{
			// Closes the window with a false result without saving anything.
			this.DialogResult = false;
		}

		#endregion
	}
}
