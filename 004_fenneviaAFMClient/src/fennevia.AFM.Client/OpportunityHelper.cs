/*
 * Wraps an Act framework session to read, create and update opportunities. The read and write
 * methods fetch one opportunity by ID through CurrentFramework.Opportunities and use the first
 * match. Sale lines flow out of an opportunity's products in GetSaleLinesFromOpportunity. They
 * flow in through CreateOpportunityFromSale, which builds opportunity products from a MyobSale.
 * Field access works by descriptor name: GetOpportunityFields lists names with their display
 * names, GetInvoiceNumberField picks one by display name, and GetOpportunityValue and
 * SetOpportunityValue read or write through that descriptor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using Act.Framework;
using Act.Framework.ComponentModel;
using Act.Framework.Contacts;
using Act.Framework.CustomEntities;
using Act.Framework.MutableEntities;
using Act.Framework.Opportunities;
using fennevia.AFM.Shared;
using Act.Shared.Collections;

namespace fennevia.AFM.Client
{
    public class OpportunityHelper
    {
        /// <summary>
        /// Framework session handed in at construction; each query and update in this class goes
        /// through it, and nothing here replaces it.
        /// </summary>
        private ActFramework CurrentFramework { get; set; }

        public OpportunityHelper(ActFramework framework)
        {
            CurrentFramework = framework;
        }

        /// <summary>
        /// Always returns false; nothing in this class reads it, and CreateOpportunityFromSale does
        /// not check it.
        /// </summary>
        public bool SupportsCreatingOpportunities
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Find and return the OPPORTUNITY from ACT! database, based on the Id provided.
        /// </summary>
        /// <param name="opportunityID"></param>
        /// <returns></returns>
        public object GetOpportunity(Guid opportunityID)
        {
            // Asks for a single ID; if the list comes back null or empty the method returns null
            // rather than throwing.
            OpportunityList opportunityList = CurrentFramework.Opportunities.GetOpportunities(new Guid[] { opportunityID }, null);
            if (opportunityList != null && opportunityList.Count > 0)
            {
                return opportunityList[0];
            }
            return null;
        }

        /// <summary>
        /// A list of the contact's current opportunities.
        /// </summary>
        /// <param name="contactID"></param>
        /// <returns></returns>
        public List<object> GetCurrentOpportunities(Guid contactID)
        {
            // Create list for returning.
            List<object> currentOps = new List<object>();

            // Retrieve contact.
            ContactList actContacts = CurrentFramework.Contacts.GetContactsByID(null, new Guid[] { contactID });
            // An unknown contact ID leaves the returned list empty rather than throwing.
            if (actContacts != null && actContacts.Count > 0)
            {
                // Retrieve all opportunities for contact.
                Contact contact = actContacts[0];
                OpportunityList opportunities = CurrentFramework.Opportunities.GetOpportunitiesByContact(contact.ID, null, null);
                foreach (object opp in opportunities)
                {
                    // Only items that are Opportunity instances are kept; anything else in the
                    // list is dropped.
                    if (opp is Opportunity)
                        currentOps.Add(opp);
                }
            }

            return currentOps;
        }

        /// <summary>
        /// Get Sale Lines from the specified ACT! Opportunity.
        /// </summary>
        /// <param name="opportunityID"></param>
        /// <returns></returns>
        public List<MyobSaleLine> GetSaleLinesFromOpportunity(Guid opportunityID, bool taxInclusive)
        {
            try
            {
                List<MyobSaleLine> saleLines = new List<MyobSaleLine>();

                OpportunityList opportunityList = CurrentFramework.Opportunities.GetOpportunities(new Guid[] { opportunityID }, null);
                if (opportunityList != null)
                {
                    // A missing opportunity yields an empty list, not an error.
                    Opportunity opportunity = opportunityList.FirstOrDefault() as Opportunity;
                    if (opportunity != null)
                    {
                        CustomEntityList<OpportunityProduct> opportunityLines = opportunity.GetProducts(null);
                        // Sorting by CreateDate puts the sale lines in the order the opportunity
                        // products were created.
                        foreach (OpportunityProduct opportunityLine in opportunityLines.Cast<OpportunityProduct>().OrderBy(opportunityLine => opportunityLine.CreateDate))
                        {
                            MyobSaleLine saleLine = new MyobSaleLine();
                            saleLine.Quantity = Convert.ToDouble(opportunityLine.Quantity);
                            saleLine.ItemNumber = opportunityLine.ItemNumber;
                            saleLine.Description = opportunityLine.Name;
                            if (!String.IsNullOrEmpty(opportunityLine.ItemNumber))
                            {
                                int accountNumber = 0;
                                // Hyphens are stripped before parsing, so an item number such as
                                // "4-1000" becomes 41000; anything that still isn't an integer,
                                // such as "ABC", leaves AccountNumber at its default.
                                if (int.TryParse(opportunityLine.ItemNumber.Replace("-", "").Trim(), out accountNumber))
                                    saleLine.AccountNumber = accountNumber;
                            }
                            // Only one pair is filled: tax-inclusive fills the IncTax price and
                            // total, otherwise the ExTax pair, and the other pair stays at its
                            // default. Price and Total are copied with no tax conversion either
                            // way.
                            if (taxInclusive)
                            {
                                saleLine.IncTaxPrice = Convert.ToDouble(opportunityLine.Price);
                                saleLine.IncTaxTotal = Convert.ToDouble(opportunityLine.Total);
                            }
                            else
                            {
                                saleLine.ExTaxPrice = Convert.ToDouble(opportunityLine.Price);
                                saleLine.ExTaxTotal = Convert.ToDouble(opportunityLine.Total);
                            }
                            // Discount is copied the same way whichever tax mode was chosen.
                            saleLine.Discount = Convert.ToDouble(opportunityLine.Discount);

                            saleLines.Add(saleLine);
                        }
                    }
                }

                return saleLines;
            }
            catch (Exception ex)
            {
                // Any failure inside the method, including from the framework calls, is rethrown
                // wrapped with the opportunity ID in the message.
                throw new Exception(String.Format("Failed to build a list of sale lines from the opportunity ID provided: {0}", opportunityID), ex);
            }
        }

        /// <summary>
        /// Get the opportunity product total
        /// </summary>
        /// <param name="opportunityID"></param>
        /// <returns></returns>
        public decimal GetOpportunityTotal(Guid opportunityID)
        {
            OpportunityList opportunityList = CurrentFramework.Opportunities.GetOpportunities(new Guid[] { opportunityID }, null);
            if (opportunityList != null)
            {
                Opportunity opportunity = opportunityList.FirstOrDefault() as Opportunity;
                if (opportunity != null)
                {
                    // A missing opportunity returns 0 below, which a caller cannot tell apart from
                    // an opportunity whose product total is zero.
                    return opportunity.ProductTotal;
                }
            }
            return 0;
        }

        /// <summary>
        /// Create a new ACT! opportunity from a synchronized MYOB sale. 
        /// </summary>
        /// <param name="myobSale"></param>
        /// <param name="actContact"></param>
        /// <returns>Returns a newly created ACT! opportunity.</returns>
        public object CreateOpportunityFromSale(Dictionary<string, string> items, MyobSale myobSale, Contact actContact)
        {
            try
            {
                // Find the first process in the master ACT! opportunity process list.
                Process[] processes = CurrentFramework.StageManager.ActiveProcesses;

                // Then use the first stage of the process chosen for the sales opportunity.
                Stage[] stages = processes.First().Stages;
                // First() throws when there are no active processes or the first process has no
                // stages; the catch below wraps that like any other failure.
                var firstStage = stages.First();

                // Create a new ACT! opportunity using the default name, open status and first stage.
                Opportunity actOpportunity = CurrentFramework.Opportunities.CreateOpportunity("New Opportunity", OpportunityStatus.Open, firstStage, DateTime.Now.AddMonths(1), false);
                // Sets the close date one month ahead, then links the opportunity to the contact
                // and to the contact's company before any products are added, so a non-quote sale
                // still returns a linked opportunity.
                actOpportunity.UpdateContacts(new Guid[] { actContact.ID }, null);
                actOpportunity.UpdateCompanies(new Guid[] { actContact.CompanyID }, null);

                // Only quotes get product lines; for any other sale status the opportunity is
                // returned with no products.
                if (myobSale.SaleStatus == MyobSaleStatus.Quote)
                {
                    // Add ACT! opportunity product items.
                    List<OpportunityProduct> opportunityProductList = new List<OpportunityProduct>();
                    foreach (var line in myobSale.SaleLines)
                    {
                        var description = line.Description;
                        // The items map, keyed by item number, overrides the line's description
                        // for the product lookup; for example item "A1" mapped to "Widget" makes
                        // the lookup use "Widget".
                        if (items.ContainsKey(line.ItemNumber))
                        {
                            description = items[line.ItemNumber];
                        }
                        // Lines whose resolved description is empty are skipped entirely.
                        if (!String.IsNullOrEmpty(description))
                        {
                            // Products are matched by name; when none is found one is created with
                            // the line's item number and the tax-inclusive price passed for both
                            // price arguments.
                            Product product = CurrentFramework.Products.GetProduct(description);
                            if (product == null)
                            {
                                product = CurrentFramework.Products.CreateProduct(description, line.ItemNumber, (decimal)line.IncTaxPrice, (decimal)line.IncTaxPrice);
                            }
                            // Each opportunity product is saved with Update() before being
                            // collected, and its Name takes the line's own description, not the
                            // mapped one used for the product lookup.
                            OpportunityProduct opportunityProduct = (OpportunityProduct)CurrentFramework.Products.OpportunityProductManager.CreateEntity();
                            opportunityProduct.ProductID = product.ID;
                            opportunityProduct.Cost = (decimal)line.IncTaxPrice;
                            opportunityProduct.Discount = (decimal)line.Discount;
                            opportunityProduct.ItemNumber = line.ItemNumber;
                            opportunityProduct.Name = line.Description;
                            opportunityProduct.Price = (decimal)line.IncTaxPrice;
                            opportunityProduct.Quantity = (decimal)line.Quantity;
                            opportunityProduct.Update();
                            opportunityProductList.Add(opportunityProduct);
                        }
                    }

                    // Save all orders.
                    if (opportunityProductList.Any())
                    {
                        // UpdateProducts is called only when at least one line produced a product.
                        actOpportunity.UpdateProducts(opportunityProductList.ToArray(), null);
                    }
                }
                return actOpportunity;
            }
            catch (Exception ex)
            {
                // Wraps any failure, including the empty-process and empty-stage cases, with the
                // original as InnerException.
                throw new Exception(@"An error occurred while creating the new opportunity in ACT!", ex);
            }
        }

        /// <summary>
        /// Get list of all Opportunity Field names and descriptions 
        /// </summary>
        /// <returns></returns>
        public List<ActFieldInfo> GetOpportunityFields(bool includeReadOnlyFields)
        {
            // Null descriptors are skipped, and read-only ones are left out unless
            // includeReadOnlyFields is true; each entry pairs the descriptor Name with its
            // DisplayName.
            try
            {
                // Create a list to return the Opportunity fields.
                List<ActFieldInfo> fieldNames = new List<ActFieldInfo>();

                // Get all the Opportunity field descriptors.
                MutableEntityFieldDescriptor[] actFieldDescriptors = CurrentFramework.Opportunities.GetMutableEntityFieldDescriptors();
                // Go through all the field descriptors found.
                foreach (MutableEntityFieldDescriptor fieldDescriptor in actFieldDescriptors)
                {
                    // Make sure we have a valid field descriptor object.
                    if (fieldDescriptor != null)
                    {
                        // Add the field !
                        if (includeReadOnlyFields || (!includeReadOnlyFields && !fieldDescriptor.IsReadOnly))
                            fieldNames.Add(new ActFieldInfo(fieldDescriptor.Name, fieldDescriptor.DisplayName));
                    }
                }
                return fieldNames;
            }
            catch (Exception ex)
            {
                // The failure is logged first, then rethrown wrapped so callers still see the
                // original exception as InnerException.
                ClientLogging.Log("Failed to retreive all the opportunity fields from ACT!", ex);
                throw new Exception("Failed to retreive all the opportunity fields from ACT!", ex);
            }
        }

        /// <summary>
        /// Reads one field by descriptor name. A missing opportunity throws inside the try, so it
        /// lands in the same catch as other failures: with throwErrorOnMissingValue true it is
        /// rethrown wrapped, otherwise the method logs and returns null.
        /// </summary>
        public object GetOpportunityValue(Guid opportunityID, string fieldName, bool throwErrorOnMissingValue = true)
        {
            try
            {
                object value = null;

                OpportunityList opportunityList = CurrentFramework.Opportunities.GetOpportunities(new Guid[] { opportunityID }, null);
                if (opportunityList != null && opportunityList.Any())
                {
                    Opportunity opportunity = opportunityList.FirstOrDefault() as Opportunity;
                    var fieldDescriptor = CurrentFramework.Opportunities.GetFieldDescriptor(fieldName);
                    value = fieldDescriptor.GetValue(opportunity);
                }
                else
                {
                    ClientLogging.Log(String.Format("Failed to find opportunity ID: {0}", opportunityID));
                    throw new Exception(String.Format("Failed to find opportunity ID: {0}", opportunityID));
                }
                // A null result can mean either a field holding no value or, when
                // throwErrorOnMissingValue is false, a failed lookup.
                return value;
            }
            catch (Exception ex)
            {
                ClientLogging.Log(String.Format("Failed to retreive the opportunity field: {0}", fieldName), ex);
                if (throwErrorOnMissingValue)
                {
                    throw new Exception(String.Format("Failed to retreive the opportunity field: {0}", fieldName), ex);
                }
                return null;
            }
        }

        /// <summary>
        /// Writes one field and saves the opportunity with Update(). An unknown field name gives a
        /// null descriptor, which is skipped, so the call returns without changing anything; a
        /// missing opportunity throws and is rewrapped by the catch.
        /// </summary>
        public void SetOpportunityValue(Guid opportunityID, string fieldName, object newValue)
        {
            try
            {
                OpportunityList opportunityList = CurrentFramework.Opportunities.GetOpportunities(new Guid[] { opportunityID }, null);
                if (opportunityList != null && opportunityList.Any())
                {
                    Opportunity opportunity = opportunityList.FirstOrDefault() as Opportunity;
                    var fieldDescriptor = CurrentFramework.Opportunities.GetFieldDescriptor(fieldName);
                    if (fieldDescriptor != null)
                    {
                        fieldDescriptor.SetValue(opportunity, newValue);
                        opportunity.Update();
                    }
                }
                else
                {
                    ClientLogging.Log(String.Format("Failed to find opportunity ID: {0}", opportunityID));
                    throw new Exception(String.Format("Failed to find opportunity ID: {0}", opportunityID));
                }
            }
            catch (Exception ex)
            {
                ClientLogging.Log(String.Format("Failed to retreive the opportunity field: {0}", fieldName), ex);
                throw new Exception(String.Format("Failed to retreive the opportunity field: {0}", fieldName), ex);
            }
        }

        /// <summary>
        /// Searches every field, read-only ones included, for the display name "Invoice Number"
        /// ignoring case, and returns its descriptor Name as GetOpportunityFields lists it. Returns
        /// null when no field matches or the matched name is empty.
        /// </summary>
        public string GetInvoiceNumberField()
        {
            string invoiceNumberField = null;
            var fieldNames = GetOpportunityFields(true);
            if (fieldNames != null)
            {
                // When several fields share that display name, FirstOrDefault takes the first in
                // descriptor order.
                invoiceNumberField = fieldNames.Where(field => field.DisplayName.Equals("Invoice Number", StringComparison.InvariantCultureIgnoreCase)).Select(field => field.Name).FirstOrDefault();
                if (!String.IsNullOrEmpty(invoiceNumberField))
                {
                    return invoiceNumberField;
                }
                return null;
            }
            return null;
        }
    }
}
