/*
 * A WPF user control that lists MYOB items fetched through the service and, for the selected item,
 * its stock per location; it can add the selected items as ACT! products. InitialiseControl must
 * be called first: it stores the service access, the ACT! helper and the item-number filter, then
 * starts the first load. LoadItems runs the service calls on a BackgroundWorker. It passes the
 * items and the server's total count to the completion handler on the UI thread, which fills the
 * grid and the status text. The location list is fetched while still unset and then reused to name
 * each item's locations. The close button raises the bubbling ControlCompleted event so the host
 * can react.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using fennevia.AFM.Shared;

namespace fennevia.AFM.Client
{
	/// <summary>
	/// The MYOB items with their quantities per location, limited to the opportunity's item numbers when a filter is given;
	/// the selected items can be added to the ACT! products.
	/// </summary>
	public partial class InventoryControl : UserControl
	{
		/// <summary>
		/// Bubbling lets a containing window or panel handle ControlCompleted without holding a
		/// reference to this control; only the close button raises it.
		/// </summary>
		public static readonly RoutedEvent ControlCompletedEvent = EventManager.RegisterRoutedEvent("ControlCompleted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(InventoryControl));

		public event RoutedEventHandler ControlCompleted
		{
			add { AddHandler(ControlCompletedEvent, value); }
			remove { RemoveHandler(ControlCompletedEvent, value); }
		}

		private ServiceAccess ServiceAccess { get; set; }
		private ActHelper ActHelper { get; set; }
		private List<string> ItemNumbersFilter { get; set; }
		private ObservableCollection<MyobCacheLocation> Locations { get; set; }

		public InventoryControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Loads the items; a null filter shows all the active items.
		/// </summary>
		public void InitialiseControl(ServiceAccess serviceAccess, ActHelper actHelper, IEnumerable<string> itemNumbersFilter)
		{
			ServiceAccess = serviceAccess;
			ActHelper = actHelper;
			// Copied into a list so every later search filters against the same set. Null, not an
			// empty list, means no filter; an empty list would hide every item.
			ItemNumbersFilter = itemNumbersFilter != null ? itemNumbersFilter.ToList() : null;
			LoadItems(false);
		}

		/// <summary>
		/// Reads the items (those matching the search text, if any) in the background, refreshing the server's item cache first when asked.
		/// </summary>
		private void LoadItems(bool refreshCache)
		{
			// The search text is read before the worker starts because WPF controls may only be
			// read on the UI thread, not inside DoWork.
			string searchText = searchTextBox.Text;
			ServiceAccess serviceAccess = ServiceAccess;

			BackgroundWorker worker = new BackgroundWorker();
			worker.DoWork += (sender, e) =>
			{
				if (refreshCache)
					serviceAccess.ServiceClient.RefreshItemsCache();
				// Fetched only while null, so the refresh button re-reads items but not locations;
				// it is set on the worker thread and read later by the selection handler.
				if (Locations == null)
					Locations = serviceAccess.ServiceClient.GetMyobLocations();

				int allItemsCount;
				// The item-number filter is applied afterwards on the client, so allItemsCount is
				// the server-side count before that filter.
				ObservableCollection<MyobCacheItem> items = string.IsNullOrEmpty(searchText)
					? PagingHelper.GetAllItems(serviceAccess, true, out allItemsCount)
					: PagingHelper.GetMatchingItems(serviceAccess, true, searchText, out allItemsCount);
				e.Result = Tuple.Create(items, allItemsCount);
			};
			worker.RunWorkerCompleted += (sender, e) =>
			{
				// Cleared first so the overlay goes away whether the load succeeded, faulted or
				// threw.
				waitOverlay.IsWaiting = false;
				try
				{
					// A service fault carries a message for the user and is shown as is; any other
					// worker error is wrapped and passed to HandleException.
					if (e.Error is FaultException<AFMFault>)
					{
						ClientLogging.ShowErrorMessage(((FaultException<AFMFault>)e.Error).Detail.Message);
						return;
					}
					if (e.Error != null)
						throw new Exception("Failed to load the MYOB items", e.Error);

					var result = (Tuple<ObservableCollection<MyobCacheItem>, int>)e.Result;
					IEnumerable<MyobCacheItem> items = result.Item1;
					if (ItemNumbersFilter != null)
						items = items.Where(item => ItemNumbersFilter.Contains(item.ItemNumber));

					itemsDataGrid.ItemsSource = items.ToList();
					// Example: if the filter holds 3 item numbers and 2 of them appear among 500
					// loaded items, the status reads "2 of 500 items (the opportunity's
					// products)".
					statusTextBlock.Text = string.Format("{0} of {1} items{2}", itemsDataGrid.Items.Count, result.Item2,
						ItemNumbersFilter != null ? " (the opportunity's products)" : "");
				}
				catch (Exception ex)
				{
					ClientLogging.HandleException(ex, true);
				}
			};

			waitOverlay.Text = refreshCache ? "Refreshing the items from MYOB..." : "Loading the items...";
			waitOverlay.IsWaiting = true;
			worker.RunWorkerAsync();
		}

		private void itemsDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			MyobCacheItem item = itemsDataGrid.SelectedItem as MyobCacheItem;
			// A null selection occurs while the grid is cleared or reloaded; emptying the
			// locations grid stops stale stock figures from staying visible.
			if (item == null || item.Locations == null)
			{
				locationsDataGrid.ItemsSource = null;
				return;
			}

			locationsDataGrid.ItemsSource = item.Locations.Select(itemLocation =>
			{
				// Locations may still be null if loading failed, so an unmatched location is shown
				// by its ID as text instead of a name.
				MyobCacheLocation location = Locations != null ? Locations.FirstOrDefault(l => l.LocationID == itemLocation.LocationID) : null;
				return new
				{
					LocationName = location != null ? location.LocationName : itemLocation.LocationID.ToString(),
					itemLocation.QuantityOnHand,
					itemLocation.SellOnOrder,
					itemLocation.PurchaseOnOrder
				};
			}).ToList();
		}

		private void searchButton_Click(object sender, RoutedEventArgs e)
		{
			LoadItems(false);
		}

		private void refreshButton_Click(object sender, RoutedEventArgs e)
		{
			LoadItems(true);
		}

		private void addProductButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				List<MyobCacheItem> selectedItems = itemsDataGrid.SelectedItems.OfType<MyobCacheItem>().ToList();
				if (selectedItems.Count == 0)
				{
					ClientLogging.ShowInfoMessage("Please select the items to add to the ACT! products.");
					return;
				}

				// AddProduct is called once per selected item and the true results are counted;
				// the message reports each false result as a product name that already exists.
				int addedCount = selectedItems.Count(item => ActHelper.AddProduct(item.ItemName, item.ItemNumber, item.BaseSellingPrice));
				ClientLogging.ShowInfoMessage(string.Format("{0} of the {1} selected item(s) added to the ACT! products; a product of the same name already exists for the others.", addedCount, selectedItems.Count));
			}
			catch (Exception ex)
			{
				ClientLogging.HandleException("Failed to add the items to the ACT! products", ex, true);
			}
		}

		private void closeButton_Click(object sender, RoutedEventArgs e)
		{
			RaiseEvent(new RoutedEventArgs(ControlCompletedEvent));
		}
	}
}
