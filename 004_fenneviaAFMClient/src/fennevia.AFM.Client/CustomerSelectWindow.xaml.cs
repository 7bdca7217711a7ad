/*
 * Lets the user pick one of an opportunity's contacts and turns it into a quote, order or invoice.
 * On load the list is filled from the opportunity. A double-click or OK looks up the contact's
 * linked customer card through the service, asks the chooser window which opportunity data to
 * copy, and then opens the sale window with a status taken from the type name. This window closes
 * with the sale window's result. The private helpers throw wrapped exceptions, which the event
 * handlers log and show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Act.Framework.Contacts;
using fennevia.AFM.Shared;

namespace fennevia.AFM.Client
{
	/// <summary>
	/// Interaction logic for CustomerSelectWindow.xaml
	/// </summary>
	public partial class CustomerSelectWindow : Window
	{
		#region Private Members

		/// <summary>
		/// Both helpers are supplied by the caller and passed on to the chooser and sale windows
		/// that this window opens.
		/// </summary>
		private ActHelper ActHelper;
		private ServiceAccess ServiceAccess;

		#endregion

		#region Constructor

		public CustomerSelectWindow(ActHelper actHelper, ServiceAccess serviceAccess, string typeName, Act.Framework.Opportunities.Opportunity opportunity)
		{
			InitializeComponent();
			this.ActHelper = actHelper;
			this.ServiceAccess = serviceAccess;

			this.CurrentTypeName = typeName;
			this.CurrentOpportunity = opportunity;
			this.Title = string.Format("Create {0} From Opportunity", typeName);
			this.headerTextBlock.Text = string.Format("Choose a customer to create a {0} using the current opporutunity and click OK to continue.", typeName.ToLower());
		}

		#endregion

		#region Properties

		private Act.Framework.Opportunities.Opportunity CurrentOpportunity { get; set; }
		private string CurrentTypeName { get; set; }

		#endregion


		#region Private Methods

		private void RefreshContactList()
		{
			try
			{
				// With no opportunity, the list stays empty and there is nothing to choose.
				if (this.CurrentOpportunity != null)
				{
					ContactList contacts = this.CurrentOpportunity.GetContacts(null);
					this.contactsListView.ItemsSource = contacts;
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to refresh the list of contacts from the current opportunity", ex);
			}
		}


		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				RefreshContactList();
			}
			catch (Exception ex)
			{
				ClientLogging.HandleException("An error occurred while loading the window to choose a customer.", ex, true);
			}
		}


		private void contactsListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			try
			{
				Control_ChooseSelectedContact();
			}
			catch (Exception ex)
			{
				ClientLogging.HandleException("An error occurred while choosing a contact", ex, true);
			}
		}


		private void Control_ChooseSelectedContact()
		{
			try
			{
				try
				{
					//get the contact chosen and used the link field to get the associated MYOB customer number
					if (this.contactsListView.SelectedItem is Contact)
					{
						Contact contact = (Contact)this.contactsListView.SelectedItem;
						int? contactCardRecordID = this.ActHelper.GetContactMyobCustomerCardRecordID(contact);
						// Without a linked card record ID, the user gets an info message and the
						// window stays open.
						if (contactCardRecordID.HasValue)
						{
							// The finally block clears the wait cursor on every path, including
							// the early exits when the card is missing or the chooser is
							// cancelled.
							Mouse.OverrideCursor = Cursors.Wait;
							MyobCacheCustomerCard selectedCustomerCard = this.ServiceAccess.ServiceClient.GetMyobCacheCustomerCard(contactCardRecordID.Value, this.ActHelper.LoginUsername);
							// A null card or a cancelled chooser leaves DialogResult unset, so the
							// window stays open for another choice.
							if (selectedCustomerCard != null)
							{
								OpportunityChooserWindow chooserWindow = new OpportunityChooserWindow(this.ActHelper, this.CurrentTypeName, this.CurrentOpportunity.ID);
								UIHelper.SetWindowOwner(this, chooserWindow);
								if (chooserWindow.ShowDialog().GetValueOrDefault())
								{
									MyobSaleWindow saleWindow = new MyobSaleWindow(this.ServiceAccess, this.ActHelper, selectedCustomerCard.CardRecordID);
									saleWindow.OpportunityContactID = contact.ID;

									// Without a chosen opportunity ID, the sale starts with no
									// opportunity data copied in.
									if (chooserWindow.ChosenOpportunityID.HasValue)
									{
										saleWindow.PopulateFromOpportunity(chooserWindow.ChosenOpportunityID.Value, chooserWindow.TaxInclusive, chooserWindow.FieldMappingList);
									}


									// The comparison is case-sensitive: "Order" gives an order,
									// "Sale" gives an invoice, and any other type name, such as
									// "quote", gives a quote.
									if (this.CurrentTypeName == "Order")
									{
										saleWindow.CurrentSale.SaleStatus = MyobSaleStatus.Order;
									}
									else if (this.CurrentTypeName == "Sale")
									{
										saleWindow.CurrentSale.SaleStatus = MyobSaleStatus.Invoice;
									}
									else
									{
										saleWindow.CurrentSale.SaleStatus = MyobSaleStatus.Quote;
									}


									UIHelper.SetWindowOwner(this, saleWindow);
									// Assigning DialogResult closes this window, so the caller
									// sees true only when the sale window itself returned true.
									if (saleWindow.ShowDialog().GetValueOrDefault())
									{
										this.DialogResult = true;
									}
									else
									{
										this.DialogResult = false;
									}
								}
							}
						}
						else
						{
							ClientLogging.ShowInfoMessage("The selected contact is not linked to a MYOB Customer Card");
						}
					}
				}
				catch (System.ServiceModel.FaultException<AFMFault> ex)
				{
					Mouse.OverrideCursor = null;
					ClientLogging.ShowErrorMessage(ex.Detail.Message);
				}
				catch (Exception ex)
				{
					Mouse.OverrideCursor = null;
					throw new Exception("Failed to choose the selected contact", ex);
				}
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}


		private void okButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Control_ChooseSelectedContact();
			}
			catch (Exception ex)
			{
				ClientLogging.HandleException("An error occurred while choosing a contact", ex, true);
			}
		}


		private void cancelButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				this.DialogResult = false;
			}
			catch (Exception ex)
			{
				ClientLogging.HandleException("An error occurred while cancelling the dialog", ex, true);
			}
		}
		#endregion
	}
}
