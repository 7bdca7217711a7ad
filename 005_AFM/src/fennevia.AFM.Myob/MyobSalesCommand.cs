/*
 * Converts MYOB sales between database rows and insert SQL, in both directions. BuildSaleObject
 * reads a header DataRow and a table of line rows into a MyobSale. It picks a line mapper from the
 * sale's type and then numbers the lines by position. GetInsertSQL goes the other way: it
 * dispatches on the same sale types to a builder that fills a header dictionary and one dictionary
 * per line, then passes them with a per-type import table name to MyobSqlHelper.GetInsertSQL.
 * GetReadSQL builds a query for the highest SaleID on the sale's card. The only state is the
 * IsNZVersion flag fixed by the constructor, which changes the keys the insert builders emit;
 * every method but the constructor logs failures through ServerLogging and rethrows them wrapped
 * in a plain Exception.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using fennevia.AFM.Shared;
using System.Data;

namespace fennevia.AFM.Myob
{
    /// <summary>
    /// One instance is tied to one driver string. IsNZVersion is set only in the constructor, so
    /// every sale that one instance handles gets the same key layout.
    /// </summary>
    public class MyobSalesCommand
    {
        /// <summary>
        /// True when the driver string starts with MYONZ. When set, the insert builders drop the
        /// ExTaxTotal, NonGSTLCTAmount and LCTAmount style keys, rename some price and amount keys,
        /// and collapse freight into one FreightAmount. The read path in BuildSaleObject does not
        /// look at it.
        /// </summary>
        private bool IsNZVersion { get; set; }

        /// <summary>
        /// The prefix test is case-sensitive and sits outside any try block, so a null driver
        /// throws here without being logged. A driver beginning with MYONZ gives IsNZVersion true;
        /// any other value, including an empty string, gives false.
        /// </summary>
        public MyobSalesCommand(string driver)
        {
            if (driver.StartsWith("MYONZ"))
                IsNZVersion = true;
            else
                IsNZVersion = false;
        }

        /// <summary>
        /// Takes in a set of DataRows and formats out an Admin Sales object from the details
        /// </summary>
        /// <param name="saleRow">The MYOB data returned that represents the Sales object</param>
        /// <param name="saleLines">The MYOB data returned that represents a list of Line objects</param>
        /// <returns>The MyobSale Admin object</returns>
        public MyobSale BuildSaleObject(DataRow saleRow, DataTable saleLines)
        {
            // Any failure inside is logged and rethrown as a plain Exception with the original as
            // InnerException, including the unsupported-type ArgumentException below. Callers must
            // inspect InnerException to tell causes apart.
            try
            {
                MyobSale sale = new MyobSale();

                // Header fields are copied column by column. The typed overloads yield int,
                // DateTime or double and the untyped ones yield strings. Several column names
                // differ from the property they fill, such as InvoiceStatusID, CustomerPONumber
                // and PromisedDate. Renaming a column in the source query therefore means changing
                // the name here.
                sale.SaleID = MyobSqlHelper.GetRowValue<int>(saleRow, "SaleID");
                // Status and type are kept as the raw code strings from the row; the switch below
                // works off the sale's SaleType property rather than these strings.
                sale.SaleStatusCode = MyobSqlHelper.GetRowValue(saleRow, "InvoiceStatusID");
                sale.SaleTypeCode = MyobSqlHelper.GetRowValue(saleRow, "InvoiceTypeID");
                sale.CardRecordID = MyobSqlHelper.GetRowValue<int>(saleRow, "CardRecordID");
                sale.InvoiceNumber = MyobSqlHelper.GetRowValue(saleRow, "InvoiceNumber");
                sale.CustomersNumber = MyobSqlHelper.GetRowValue(saleRow, "CustomerPONumber");
                sale.SaleDate = MyobSqlHelper.GetRowValue<DateTime>(saleRow, "InvoiceDate");
                sale.AddressLine1 = MyobSqlHelper.GetRowValue(saleRow, "ShipToAddressLine1");
                sale.AddressLine2 = MyobSqlHelper.GetRowValue(saleRow, "ShipToAddressLine2");
                sale.AddressLine3 = MyobSqlHelper.GetRowValue(saleRow, "ShipToAddressLine3");
                sale.AddressLine4 = MyobSqlHelper.GetRowValue(saleRow, "ShipToAddressLine4");
                // PromisedDate lands in ShippingDate. The Professional and TimeBilling insert
                // builders write it back under PromisedDate, and the Item and Service builders
                // write it under ShippingDate.
                sale.ShippingDate = MyobSqlHelper.GetRowValue<DateTime>(saleRow, "PromisedDate");
                sale.ShipVia = MyobSqlHelper.GetRowValue(saleRow, "ShippingMethod");
                // Both freight figures are read whatever the version; the insert builders decide
                // later which of them to send.
                sale.FreightExTaxAmount = MyobSqlHelper.GetRowValue<double>(saleRow, "TaxExclusiveFreight");
                sale.FreightIncTaxAmount = MyobSqlHelper.GetRowValue<double>(saleRow, "TaxInclusiveFreight");
                sale.FreightTaxCode = MyobSqlHelper.GetRowValue(saleRow, "FreightTaxCode");
                sale.SalespersonFirstName = MyobSqlHelper.GetRowValue(saleRow, "SalesPersonFN");
                sale.SalespersonLastName = MyobSqlHelper.GetRowValue(saleRow, "SalesPersonLN");
                sale.Memo = MyobSqlHelper.GetRowValue(saleRow, "Memo");
                sale.Comment = MyobSqlHelper.GetRowValue(saleRow, "Comment");
                sale.DeliveryStatus = MyobSqlHelper.GetRowValue(saleRow, "InvoiceDeliveryID");
                sale.ReferralSource = MyobSqlHelper.GetRowValue(saleRow, "ReferralSourceDesc");
                string inclusiveValue = MyobSqlHelper.GetRowValue(saleRow, "IsTaxInclusive");

                // Only the exact string Y sets Inclusive. Null, empty, N or a lowercase y all give
                // false.
                if (!string.IsNullOrEmpty(inclusiveValue) && inclusiveValue == "Y")
                {
                    sale.Inclusive = true;
                }
                else
                {
                    sale.Inclusive = false;
                }
                // CostCentreID is kept as a string, and the insert builders emit it as Category
                // only when it is non-empty.
                sale.CategoryID = MyobSqlHelper.GetRowValue(saleRow, "CostCentreID");


                // Each sale type's line rows carry different columns, so the line table is read by
                // the mapper for this type. The same DataTable passed under the wrong type would
                // be read with the wrong column names. Any MyobSaleType value not listed here
                // reaches the default and throws.
                switch (sale.SaleType)
                {
                    case MyobSaleType.Item:
                        {
                            sale.SaleLines = GetItemSaleLines(saleLines);
                            break;
                        }
                    case MyobSaleType.Miscellaneous:
                        {
                            sale.SaleLines = GetMiscSaleLines(saleLines);
                            break;
                        }
                    case MyobSaleType.Professional:
                        {
                            sale.SaleLines = GetProfSaleLines(saleLines);
                            break;
                        }
                    case MyobSaleType.Service:
                        {
                            sale.SaleLines = GetServiceSaleLines(saleLines);
                            break;
                        }
                    case MyobSaleType.TimeBilling:
                        {
                            sale.SaleLines = GetTimeBillingSaleLines(saleLines);
                            break;
                        }
                    default:
                        {
                            // This ArgumentException is caught by the enclosing catch, so it
                            // leaves the method wrapped inside the generic Exception.
                            throw new ArgumentException("The Sale Type of this MYOB sale is not supported: " + sale.SaleType);
                        }
                }

                // Order is assigned by position after the lines are built, starting at zero. Three
                // lines get Order 0, 1 and 2, in the order their rows appeared in the DataTable.
                if (sale.SaleLines != null)
                {
                    int index = 0;
                    foreach (MyobSaleLine line in sale.SaleLines)
                    {
                        line.Order = index;
                        index += 1;
                    }
                }

                return sale;
            }
            catch (Exception e)
            {
                // Each line mapper also logs its own failure before rethrowing. A bad line row is
                // therefore logged twice, once there and once here with the mapper's wrapper
                // exception as the cause.
                ServerLogging.LogEvent("Failed to build a sale object from the details provided", e);
                throw new Exception("Failed to build a sale object from the details provided", e);
            }
        }

        /// <summary>
        /// Takes in a set of sale lines that represent a sale and generates a collection of Item SaleLines
        /// </summary>
        /// <param name="saleLines">The MYOB data representing sale lines</param>
        /// <returns>Returns the list of Item sale lines</returns>
        private ObservableCollection<MyobSaleLine> GetItemSaleLines(DataTable saleLines)
        {
            // Every row of the table becomes one line, in row order, and an empty table gives an
            // empty collection rather than null. Item rows supply unit prices and totals both ex
            // and inc tax, plus quantity, discount, item number and location.
            try
            {
                ObservableCollection<MyobSaleLine> resultLines = new ObservableCollection<MyobSaleLine>();
                foreach (DataRow saleLine in saleLines.Rows)
                {
                    MyobSaleLine line = new MyobSaleLine();

                    line.Quantity = MyobSqlHelper.GetRowValue<double>(saleLine, "Quantity");
                    line.ItemNumber = MyobSqlHelper.GetRowValue(saleLine, "ItemNumber");
                    line.IncTaxPrice = MyobSqlHelper.GetRowValue<double>(saleLine, "TaxInclusiveUnitPrice");
                    line.ExTaxPrice = MyobSqlHelper.GetRowValue<double>(saleLine, "TaxExclusiveUnitPrice");
                    // GetItemInsertSQL later writes LocationIdentification as Location, but only
                    // for sales that are not quotes.
                    line.LocationIdentification = MyobSqlHelper.GetRowValue(saleLine, "LocationIdentification");
                    line.Description = MyobSqlHelper.GetRowValue(saleLine, "Description");
                    line.Discount = MyobSqlHelper.GetRowValue<double>(saleLine, "Discount");
                    line.TaxCode = MyobSqlHelper.GetRowValue(saleLine, "TaxCode");
                    line.ExTaxTotal = MyobSqlHelper.GetRowValue<double>(saleLine, "TaxExclusiveTotal");
                    line.IncTaxTotal = MyobSqlHelper.GetRowValue<double>(saleLine, "TaxInclusiveTotal");
                    line.Job = MyobSqlHelper.GetRowValue(saleLine, "JobNumber");

                    resultLines.Add(line); 
                }

                return resultLines;
            }
            catch (Exception e)
            {
                ServerLogging.LogEvent("Failed to build up the sale lines from the details provided", e);
                throw new Exception("Failed to build up the item sale lines from the details provided", e);
            }
        }

        /// <summary>
        /// Takes in a set of sale lines that represent a sale and generates a collection of Misc SaleLines
        /// </summary>
        /// <param name="saleLines">The MYOB data representing sale lines</param>
        /// <returns>Returns the list of Misc sale lines</returns>
        private ObservableCollection<MyobSaleLine> GetMiscSaleLines(DataTable saleLines)
        {
            // Misc rows carry amounts rather than unit prices or quantities. The amount columns
            // are stored in the total properties, and Quantity, the prices and Discount are not
            // assigned.
            try
            {
                ObservableCollection<MyobSaleLine> resultLines = new ObservableCollection<MyobSaleLine>();
                foreach (DataRow saleLine in saleLines.Rows)
                {
                    MyobSaleLine line = new MyobSaleLine();
                    line.Description = MyobSqlHelper.GetRowValue(saleLine, "Description");
                    line.TaxCode = MyobSqlHelper.GetRowValue(saleLine, "TaxCode");
                    line.ExTaxTotal = MyobSqlHelper.GetRowValue<double>(saleLine, "TaxExclusiveAmount");
                    line.IncTaxTotal = MyobSqlHelper.GetRowValue<double>(saleLine, "TaxInclusiveAmount");
                    line.Job = MyobSqlHelper.GetRowValue(saleLine, "JobNumber");

                    // Account numbers arrive as text with dashes. The dashes are stripped and the
                    // rest is parsed as an int, so 4-1000 becomes 41000. A null or empty value, or
                    // text that still fails to parse, leaves AccountNumber unassigned instead of
                    // failing the sale. Failing text includes letters or a number too large for an
                    // int.
                    string accountNumber = MyobSqlHelper.GetRowValue(saleLine, "AccountNumber");
                    int actualAccountNumber = default(int);

                    if (!string.IsNullOrEmpty(accountNumber))
                    {
                        accountNumber = accountNumber.Replace("-", "");
                        if (int.TryParse(accountNumber, out actualAccountNumber))
                        {
                            line.AccountNumber = actualAccountNumber;
                        }
                    }

                    resultLines.Add(line);
                }

                return resultLines;
            }
            catch (Exception e)
            {
                ServerLogging.LogEvent("Failed to build up the sale lines from the details provided", e);
                throw new Exception("Failed to build up the item sale lines from the details provided", e);
            }
        }

        /// <summary>
        /// Takes in a set of sale lines that represent a sale and generates a collection of Professional SaleLines
        /// </summary>
        /// <param name="saleLines">The MYOB data representing sale lines</param>
        /// <returns>Returns the list of Professional sale lines</returns>
        private ObservableCollection<MyobSaleLine> GetProfSaleLines(DataTable saleLines)
        {
            // Same shape as the Misc mapper, with an added per-line LineDate stored in DetailDate,
            // which GetProfessionalInsertSQL sends back as DetailDate.
            try
            {
                ObservableCollection<MyobSaleLine> resultLines = new ObservableCollection<MyobSaleLine>();
                foreach (DataRow saleLine in saleLines.Rows)
                {
                    MyobSaleLine line = new MyobSaleLine();
                    // LineDate is converted to DateTime for each line separately, unlike the
                    // header dates read once per sale.
                    line.DetailDate = MyobSqlHelper.GetRowValue<DateTime>(saleLine, "LineDate");
                    line.Description = MyobSqlHelper.GetRowValue(saleLine, "Description");
                    line.TaxCode = MyobSqlHelper.GetRowValue(saleLine, "TaxCode");
                    line.ExTaxTotal = MyobSqlHelper.GetRowValue<double>(saleLine, "TaxExclusiveAmount");
                    line.IncTaxTotal = MyobSqlHelper.GetRowValue<double>(saleLine, "TaxInclusiveAmount");
                    line.Job = MyobSqlHelper.GetRowValue(saleLine, "JobNumber");

                    // Same dash-stripping parse as in GetMiscSaleLines: 4-1000 becomes 41000, and
                    // an unparsable value leaves AccountNumber untouched.
                    string accountNumber = MyobSqlHelper.GetRowValue(saleLine, "AccountNumber");
                    int actualAccountNumber = default(int);

                    if (!string.IsNullOrEmpty(accountNumber))
                    {
                        accountNumber = accountNumber.Replace("-", "");
                        if(int.TryParse(accountNumber, out actualAccountNumber))
                        {
                            line.AccountNumber = actualAccountNumber;
                        }
                    }

                    resultLines.Add(line);
                }

                return resultLines;
            }
            catch (Exception e)
            {
                ServerLogging.LogEvent("Failed to build up the sale lines from the details provided", e);
                throw new Exception("Failed to build up the item sale lines from the details provided", e);
            }
        }

        /// <summary>
        /// Takes in a set of sale lines that represent a sale and generates a collection of Time Billing SaleLines
        /// </summary>
        /// <param name="saleLines">The MYOB data representing sale lines</param>
        /// <returns>Returns the list of Time Billing sale lines</returns>
        private ObservableCollection<MyobSaleLine> GetTimeBillingSaleLines(DataTable saleLines)
        {
            // Time billing rows are mapped onto the generic line fields under different names.
            // HoursUnits becomes Quantity, Notes becomes Description, the rate columns become the
            // unit prices and ActivityNumber becomes ActivityID. GetTimeBillingInsertSQL reverses
            // this mapping, so the two methods have to change together.
            try
            {
                ObservableCollection<MyobSaleLine> resultLines = new ObservableCollection<MyobSaleLine>();
                foreach (DataRow saleLine in saleLines.Rows)
                {
                    MyobSaleLine line = new MyobSaleLine();

                    line.DetailDate = MyobSqlHelper.GetRowValue<DateTime>(saleLine, "LineDate");
                    line.Quantity = MyobSqlHelper.GetRowValue<double>(saleLine, "HoursUnits");
                    line.Description = MyobSqlHelper.GetRowValue(saleLine, "Notes");
                    line.TaxCode = MyobSqlHelper.GetRowValue(saleLine, "TaxCode");
                    line.IncTaxPrice = MyobSqlHelper.GetRowValue<double>(saleLine, "TaxInclusiveRate");
                    line.ExTaxPrice = MyobSqlHelper.GetRowValue<double>(saleLine, "TaxExclusiveRate");
                    line.ExTaxTotal = MyobSqlHelper.GetRowValue<double>(saleLine, "TaxExclusiveAmount");
                    line.IncTaxTotal = MyobSqlHelper.GetRowValue<double>(saleLine, "TaxInclusiveAmount");
                    line.Job = MyobSqlHelper.GetRowValue(saleLine, "JobNumber");
                    line.ActivityID = MyobSqlHelper.GetRowValue(saleLine, "ActivityNumber");

                    resultLines.Add(line);
                }

                return resultLines;
            }
            catch (Exception e)
            {
                ServerLogging.LogEvent("Failed to build up the sale lines from the details provided", e);
                throw new Exception("Failed to build up the item sale lines from the details provided", e);
            }
        }

        /// <summary>
        /// Takes in a set of sale lines that represent a sale and generates a collection of Service SaleLines
        /// </summary>
        /// <param name="saleLines">The MYOB data representing sale lines</param>
        /// <returns>Returns the list of Service sale lines</returns>
        private ObservableCollection<MyobSaleLine> GetServiceSaleLines(DataTable saleLines)
        {
            // Service rows use the same columns as Misc rows, including the AccountNumber parse;
            // only the insert builder chosen later differs.
            try
            {
                ObservableCollection<MyobSaleLine> resultLines = new ObservableCollection<MyobSaleLine>();
                foreach (DataRow saleLine in saleLines.Rows)
                {
                    MyobSaleLine line = new MyobSaleLine();
                    line.Description = MyobSqlHelper.GetRowValue(saleLine, "Description");
                    line.TaxCode = MyobSqlHelper.GetRowValue(saleLine, "TaxCode");
                    line.ExTaxTotal = MyobSqlHelper.GetRowValue<double>(saleLine, "TaxExclusiveAmount");
                    line.IncTaxTotal = MyobSqlHelper.GetRowValue<double>(saleLine, "TaxInclusiveAmount");
                    line.Job = MyobSqlHelper.GetRowValue(saleLine, "JobNumber");

                    // As in the other account-number parses, 1-2000 yields 12000, and an empty
                    // string skips the parse entirely.
                    string accountNumber = MyobSqlHelper.GetRowValue(saleLine, "AccountNumber");
                    int actualAccountNumber = default(int);

                    if (!string.IsNullOrEmpty(accountNumber))
                    {
                        accountNumber = accountNumber.Replace("-", "");
                        if (int.TryParse(accountNumber, out actualAccountNumber))
                        {
                            line.AccountNumber = actualAccountNumber;
                        }
                    }

                    resultLines.Add(line);
                }

                return resultLines;
            }
            catch (Exception e)
            {
                ServerLogging.LogEvent("Failed to build up the sale lines from the details provided", e);
                throw new Exception("Failed to build up the item sale lines from the details provided", e);
            }
        }

        /// <summary>
        /// Takes in a sale object then formats the SQL to insert a new sale into MYOB
        /// </summary>
        /// <param name="sale">The sale object to create in MYOB</param>
        /// <returns>The SQL to create the new sale</returns>
        public string GetInsertSQL(MyobSale sale)
        {
            // Each case returns directly, so nothing runs after the switch. The type-specific
            // builder already logs and wraps its own failures. An error there is therefore logged
            // twice and reaches the caller as an Exception nested two levels deep.
            try
            {
                switch (sale.SaleType)
                {
                    case MyobSaleType.Item:
                        {
                            return GetItemInsertSQL(sale);
                        }
                    case MyobSaleType.Professional:
                        {
                            return GetProfessionalInsertSQL(sale);
                        }
                    case MyobSaleType.Service:
                        {
                            return GetServiceInsertSQL(sale);
                        }
                    case MyobSaleType.TimeBilling:
                        {
                            return GetTimeBillingInsertSQL(sale);
                        }
                    case MyobSaleType.Miscellaneous:
                        {
                            return GetMiscInsertSQL(sale);
                        }
                    default:
                        {
                            // Unlike BuildSaleObject, an unsupported type here throws a plain
                            // Exception, which the catch below then wraps again.
                            throw new Exception("The SaleType (" + sale.SaleType + ") of this MYOB Sale is not supported");
                        }
                }
            }
            catch (Exception e)
            {
                ServerLogging.LogEvent("Failed to retrieve the Insert SQL to create a new quote/order/invoice in MYOB", e);
                throw new Exception("Failed to retrieve the Insert SQL to create a new quote/order/invoice in MYOB", e);
            }
        }

        /// <summary>
        /// Retrieves the SQL to insert a new Item Sale into MYOB
        /// </summary>
        /// <param name="sale">The MYOB sale object to create</param>
        /// <returns>The SQL to create the new sale</returns>
        private string GetItemInsertSQL(MyobSale sale)
        {
            // Builds a header dictionary of column name to value and one dictionary per sale line,
            // then passes both to MyobSqlHelper.GetInsertSQL with the Import_Item_Sales table.
            // Dictionary.Add throws on a repeated key, so adding the same column twice fails the
            // whole call through the catch below.
            try
            {
                Dictionary<string, object> header = new Dictionary<string, object>();
                // The card's record id goes out under the RecordID key, not CardRecordID.
                header.Add("RecordID", sale.CardRecordID);
                header.Add("AddressLine1", sale.AddressLine1);
                header.Add("AddressLine2", sale.AddressLine2);
                header.Add("AddressLine3", sale.AddressLine3);
                header.Add("AddressLine4", sale.AddressLine4);
                // Inclusive is added only when true, so the header of a tax-exclusive sale simply
                // lacks that key.
                if (sale.Inclusive)
                {
                    header.Add("Inclusive", sale.Inclusive);
                }
                header.Add("InvoiceNumber", sale.InvoiceNumber);
                header.Add("SaleDate", sale.SaleDate);
                header.Add("CustomersNumber", sale.CustomersNumber);
                header.Add("ShipVia", sale.ShipVia);
                header.Add("DeliveryStatus", sale.DeliveryStatus);
                header.Add("Comment", sale.Comment);
                header.Add("Memo", sale.Memo);
                header.Add("SalespersonLastName", sale.SalespersonLastName);
                header.Add("SalespersonFirstName", sale.SalespersonFirstName);
                header.Add("ShippingDate", sale.ShippingDate);
                // The two versions take freight differently. When IsNZVersion is false, the ex,
                // inc, NonGSTLCT and LCT freight amounts are all sent. When it is true, a single
                // FreightAmount is chosen by Inclusive. With FreightIncTaxAmount 11.5 and
                // FreightExTaxAmount 10, an inclusive sale sends 11.5 and an exclusive one sends
                // 10.
                if (!IsNZVersion)
                {
                    header.Add("FreightExTaxAmount", sale.FreightExTaxAmount);
                    header.Add("FreightIncTaxAmount", sale.FreightIncTaxAmount);
                    header.Add("FreightNonGSTLCTAmount", sale.FreightNonGSTLCTAmount);
                    header.Add("FreightLCTAmount", sale.FreightLCTAmount);
                }
                else
                {
                    if (sale.Inclusive)
                    {
                        header.Add("FreightAmount", sale.FreightIncTaxAmount);
                    }
                    else
                    {
                        header.Add("FreightAmount", sale.FreightExTaxAmount);
                    }
                }
                // FreightTaxCode and FreightGSTAmount are sent in both versions, after the
                // version-specific freight keys.
                header.Add("FreightTaxCode", sale.FreightTaxCode);
                header.Add("FreightGSTAmount", sale.FreightGSTAmount);
                // The status written comes from WriteSaleStatusCode, not from the SaleStatusCode
                // filled on read.
                header.Add("SaleStatus", sale.WriteSaleStatusCode);
                header.Add("ReferralSource", sale.ReferralSource);
                // Category is sent only for a non-empty CategoryID, so a sale without a cost
                // centre produces a header without that key.
                if (!string.IsNullOrEmpty(sale.CategoryID))
                {
                    header.Add("Category", sale.CategoryID);
                }

                List<Dictionary<string, object>> lines = new List<Dictionary<string, object>>();

                // True when the sale is not a quote and at least one line has a location. It is
                // computed before the loop, so that if any line carries a Location key every line
                // gets one, and all line dictionaries share the same key set. A quote never gets
                // Location keys.
                bool hasLocation = sale.SaleLines.Where(saleLine => sale.SaleStatus != MyobSaleStatus.Quote && !string.IsNullOrEmpty(saleLine.LocationIdentification)).Any();

                // SaleLines must not be null, since a null collection throws here and surfaces
                // through the catch as the wrapped exception. An empty collection yields an empty
                // lines list.
                foreach (MyobSaleLine line in sale.SaleLines)
                {
                    Dictionary<string, object> saleLine = new Dictionary<string, object>();
                    saleLine.Add("ItemNumber", line.ItemNumber);
                    saleLine.Add("Quantity", line.Quantity);
                    saleLine.Add("Discount", line.Discount);
                    saleLine.Add("Description", line.Description);
                    saleLine.Add("IncTaxPrice", line.IncTaxPrice);
                    // When IsNZVersion is set, the ex-tax unit price goes out as Price and
                    // ExTaxTotal is left out below. Otherwise both ExTaxPrice and ExTaxTotal are
                    // sent.
                    saleLine.Add((IsNZVersion) ? "Price" : "ExTaxPrice", line.ExTaxPrice);
                    saleLine.Add("IncTaxTotal", line.IncTaxTotal);
                    if (!IsNZVersion)
                    {
                        saleLine.Add("ExTaxTotal", line.ExTaxTotal);
                    }
                    saleLine.Add("Job", line.Job);

                    // A non-quote line with a location sends it. When some other line has one,
                    // this line sends an empty Location. When none do, or the sale is a quote, no
                    // Location key is added. For example, non-quote lines with locations A, none
                    // and B send A, empty and B.
                    if (sale.SaleStatus != MyobSaleStatus.Quote && !string.IsNullOrEmpty(line.LocationIdentification))
                    {
                        saleLine.Add("Location", line.LocationIdentification);
                    }
                    else if (hasLocation)
                    {
                        saleLine.Add("Location", "");
                    }

                    saleLine.Add("TaxCode", line.TaxCode);
                    saleLine.Add("GSTAmount", line.GSTAmount);
                    // LCT fields are sent only when IsNZVersion is false, matching the freight
                    // split above.
                    if (!IsNZVersion)
                    {
                        saleLine.Add("NonGSTLCTAmount", line.NonGSTLCTAmount);
                        saleLine.Add("LCTAmount", line.LCTAmount);
                    }

                    lines.Add(saleLine);
                }

                // The helper builds the returned SQL from the table name, the header and the line
                // dictionaries.
                return MyobSqlHelper.GetInsertSQL("Import_Item_Sales", header, lines);
            }
            catch (Exception e)
            {
                ServerLogging.LogEvent("Failed to retrieve the Insert SQL to create a new item sale in MYOB", e);
                throw new Exception("Failed to retrieve the Insert SQL to create a new item sale in MYOB", e);
            }
        }

        /// <summary>
        /// Retrieves the SQL to insert a new Professional Sale into MYOB
        /// </summary>
        /// <param name="sale">The MYOB sale object to create</param>
        /// <returns>The SQL to create the new sale</returns>
        private string GetProfessionalInsertSQL(MyobSale sale)
        {
            // Professional sales have no shipping address, ShipVia or freight in the header. Each
            // line sends its DetailDate and the AccountNumber parsed on read.
            try
            {
                Dictionary<string, object> header = new Dictionary<string, object>();
                header.Add("RecordID", sale.CardRecordID);
                header.Add("InvoiceNumber", sale.InvoiceNumber);
                header.Add("SaleDate", sale.SaleDate);
                header.Add("CustomersNumber", sale.CustomersNumber);
                if (sale.Inclusive)
                {
                    header.Add("Inclusive", sale.Inclusive);
                }
                header.Add("DeliveryStatus", sale.DeliveryStatus);
                header.Add("Comment", sale.Comment);
                header.Add("Memo", sale.Memo);
                // ShippingDate is sent under PromisedDate, the column BuildSaleObject read it
                // from.
                header.Add("PromisedDate", sale.ShippingDate);
                header.Add("SaleStatus", sale.WriteSaleStatusCode);
                header.Add("SalespersonLastName", sale.SalespersonLastName);
                header.Add("SalespersonFirstName", sale.SalespersonFirstName);
                header.Add("ReferralSource", sale.ReferralSource);
                if (!string.IsNullOrEmpty(sale.CategoryID))
                {
                    header.Add("Category", sale.CategoryID);
                }

                List<Dictionary<string, object>> lines = new List<Dictionary<string, object>>();
                foreach (MyobSaleLine line in sale.SaleLines)
                {
                    Dictionary<string, object> saleLine = new Dictionary<string, object>();
                    saleLine.Add("DetailDate", line.DetailDate);
                    saleLine.Add("Description", line.Description);
                    saleLine.Add("AccountNumber", line.AccountNumber);
                    // The ex-tax line total goes under Amount when IsNZVersion is set and under
                    // ExTaxAmount otherwise. IncTaxAmount is sent in both versions.
                    saleLine.Add((IsNZVersion) ? "Amount" : "ExTaxAmount", line.ExTaxTotal);
                    saleLine.Add("IncTaxAmount", line.IncTaxTotal);
                    saleLine.Add("Job", line.Job);
                    saleLine.Add("TaxCode", line.TaxCode);
                    // The two separate checks on either side of GSTAmount mean that, when
                    // IsNZVersion is false, the keys are added in the order NonGSTLCTAmount,
                    // GSTAmount, LCTAmount.
                    if (!IsNZVersion)
                    {
                        saleLine.Add("NonGSTLCTAmount", line.NonGSTLCTAmount);
                    }
                    saleLine.Add("GSTAmount", line.GSTAmount);
                    if (!IsNZVersion)
                    {
                        saleLine.Add("LCTAmount", line.LCTAmount);
                    }

                    lines.Add(saleLine);
                }

                return MyobSqlHelper.GetInsertSQL("Import_Professional_Sales", header, lines);

            }
            catch (Exception e)
            {
                ServerLogging.LogEvent("Failed to retrieve the Insert SQL to create a new professional sale in MYOB", e);
                throw new Exception("Failed to retrieve the Insert SQL to create a new professional sale in MYOB", e);
            }
        }

        /// <summary>
        /// Retrieves the SQL to insert a new Service Sale into MYOB
        /// </summary>
        /// <param name="sale">The MYOB sale object to create</param>
        /// <returns>The SQL to create the new sale</returns>
        private string GetServiceInsertSQL(MyobSale sale)
        {
            // The header matches the Item header, and freight is handled the same way for each
            // version, but ReferralSource is added before the freight fields. Lines carry account
            // numbers instead of item numbers, quantities or locations.
            try
            {
                Dictionary<string, object> header = new Dictionary<string, object>();
                header.Add("RecordID", sale.CardRecordID);
                header.Add("AddressLine1", sale.AddressLine1);
                header.Add("AddressLine2", sale.AddressLine2);
                header.Add("AddressLine3", sale.AddressLine3);
                header.Add("AddressLine4", sale.AddressLine4);
                if (sale.Inclusive)
                {
                    header.Add("Inclusive", sale.Inclusive);
                }
                header.Add("InvoiceNumber", sale.InvoiceNumber);
                header.Add("SaleDate", sale.SaleDate);
                header.Add("CustomersNumber", sale.CustomersNumber);
                header.Add("ShipVia", sale.ShipVia);
                header.Add("DeliveryStatus", sale.DeliveryStatus);
                header.Add("Comment", sale.Comment);
                header.Add("Memo", sale.Memo);
                header.Add("SalespersonLastName", sale.SalespersonLastName);
                header.Add("SalespersonFirstName", sale.SalespersonFirstName);
                header.Add("ShippingDate", sale.ShippingDate);
                header.Add("ReferralSource", sale.ReferralSource);
                // Same freight split as the Item builder. All four freight amounts are sent when
                // IsNZVersion is false; otherwise one FreightAmount is taken from the inclusive or
                // exclusive figure according to Inclusive.
                if (!IsNZVersion)
                {
                    header.Add("FreightExTaxAmount", sale.FreightExTaxAmount);
                    header.Add("FreightIncTaxAmount", sale.FreightIncTaxAmount);
                    header.Add("FreightNonGSTLCTAmount", sale.FreightNonGSTLCTAmount);
                    header.Add("FreightLCTAmount", sale.FreightLCTAmount);
                }
                else
                {
                    if (sale.Inclusive)
                    {
                        header.Add("FreightAmount", sale.FreightIncTaxAmount);
                    }
                    else
                    {
                        header.Add("FreightAmount", sale.FreightExTaxAmount);
                    }
                }
                header.Add("FreightTaxCode", sale.FreightTaxCode);
                header.Add("FreightGSTAmount", sale.FreightGSTAmount);
                header.Add("SaleStatus", sale.WriteSaleStatusCode);
                if (!string.IsNullOrEmpty(sale.CategoryID))
                {
                    header.Add("Category", sale.CategoryID);
                }

                List<Dictionary<string, object>> lines = new List<Dictionary<string, object>>();

                // Lines send AccountNumber as parsed on read, so a line whose account text failed
                // to parse sends its unassigned value.
                foreach (MyobSaleLine line in sale.SaleLines)
                {
                    Dictionary<string, object> saleLine = new Dictionary<string, object>();
                    saleLine.Add("Description", line.Description);
                    saleLine.Add("AccountNumber", line.AccountNumber);
                    saleLine.Add("IncTaxAmount", line.IncTaxTotal);
                    // The ex-tax amount key switches between Amount and ExTaxAmount on
                    // IsNZVersion, as in the Professional builder.
                    saleLine.Add((IsNZVersion)?"Amount":"ExTaxAmount", line.ExTaxTotal);
                    saleLine.Add("Job", line.Job);
                    saleLine.Add("TaxCode", line.TaxCode);
                    if (!IsNZVersion)
                    {
                        saleLine.Add("NonGSTLCTAmount", line.NonGSTLCTAmount);
                    }
                    saleLine.Add("GSTAmount", line.GSTAmount);
                    if (!IsNZVersion)
                    {
                        saleLine.Add("LCTAmount", line.LCTAmount);
                    }

                    lines.Add(saleLine);
                }

                return MyobSqlHelper.GetInsertSQL("Import_Service_Sales", header, lines);
            }
            catch (Exception e)
            {
                ServerLogging.LogEvent("Failed to retrieve the Insert SQL to create a new service sale in MYOB", e);
                throw new Exception("Failed to retrieve the Insert SQL to create a new service sale in MYOB", e);
            }
        }

        /// <summary>
        /// Retrieves the SQL to insert a new TimeBilling Sale into MYOB
        /// </summary>
        /// <param name="sale">The MYOB sale object to create</param>
        /// <returns>The SQL to create the new sale</returns>
        private string GetTimeBillingInsertSQL(MyobSale sale)
        {
            // The header carries no address, ShipVia or freight, and the shipping date goes out as
            // PromisedDate. Each line reverses GetTimeBillingSaleLines: Quantity goes back as
            // HoursUnits, Description as Note and ExTaxPrice as Rate.
            try
            {
                Dictionary<string, object> header = new Dictionary<string, object>();
                header.Add("RecordID", sale.CardRecordID);
                header.Add("InvoiceNumber", sale.InvoiceNumber);
                header.Add("SaleDate", sale.SaleDate);
                if (sale.Inclusive)
                {
                    header.Add("Inclusive", sale.Inclusive);
                }
                header.Add("CustomersNumber", sale.CustomersNumber);
                header.Add("DeliveryStatus", sale.DeliveryStatus);
                header.Add("Comment", sale.Comment);
                header.Add("Memo", sale.Memo);
                header.Add("PromisedDate", sale.ShippingDate);
                header.Add("SaleStatus", sale.WriteSaleStatusCode);
                // Category is again sent only when CategoryID is non-empty; here it sits before
                // the salesperson keys rather than at the end.
                if (!string.IsNullOrEmpty(sale.CategoryID))
                {
                    header.Add("Category", sale.CategoryID);
                }
                header.Add("SalespersonLastName", sale.SalespersonLastName);
                header.Add("SalespersonFirstName", sale.SalespersonFirstName);
                header.Add("ReferralSource", sale.ReferralSource);

                List<Dictionary<string, object>> lines = new List<Dictionary<string, object>>();

                foreach (MyobSaleLine line in sale.SaleLines)
                {

                    Dictionary<string, object> saleLine = new Dictionary<string, object>();
                    saleLine.Add("DetailDate", line.DetailDate);
                    saleLine.Add("ActivityID", line.ActivityID);
                    saleLine.Add("HoursUnits", line.Quantity);
                    saleLine.Add("Note", line.Description);
                    // Rate is the ex-tax price in both versions.
                    saleLine.Add("Rate", line.ExTaxPrice);
                    // Only one amount is sent per line: ExTaxAmount from ExTaxTotal when
                    // IsNZVersion is false, or IncTaxAmount from IncTaxTotal when it is true. For
                    // a line with ExTaxTotal 100 and IncTaxTotal 115, the first case sends 100 and
                    // the second sends 115.
                    if (!IsNZVersion)
                    {
                        saleLine.Add("ExTaxAmount", line.ExTaxTotal);
                    }
                    else
                    {
                        saleLine.Add("IncTaxAmount", line.IncTaxTotal);
                    }
                    saleLine.Add("Job", line.Job);
                    saleLine.Add("TaxCode", line.TaxCode);
                    if (!IsNZVersion)
                    {
                        saleLine.Add("NonGSTLCTAmount", line.NonGSTLCTAmount);
                    }
                    saleLine.Add("GSTAmount", line.GSTAmount);
                    if (!IsNZVersion)
                    {
                        saleLine.Add("LCTAmount", line.LCTAmount);
                    }

                    lines.Add(saleLine);
                }

                return MyobSqlHelper.GetInsertSQL("Import_TimeBilling_Sales", header, lines);
            }
            catch (Exception e)
            {
                ServerLogging.LogEvent("Failed to retrieve the Insert SQL to create a new time billing sale in MYOB", e);
                throw new Exception("Failed to retrieve the Insert SQL to create a new time billing sale in MYOB", e);
            }
        }

        /// <summary>
        /// Retrieves the SQL to insert a new Misc Sale into MYOB
        /// </summary>
        /// <param name="sale">The MYOB sale object to create</param>
        /// <returns>The SQL to create the new sale</returns>
        private string GetMiscInsertSQL(MyobSale sale)
        {
            // The Misc header is the smallest, with no address, shipping, delivery status, comment
            // or freight. Lines carry description, account number, both amounts, job and tax
            // fields.
            try
            {
                Dictionary<string, object> header = new Dictionary<string, object>();
                header.Add("RecordID", sale.CardRecordID);
                header.Add("InvoiceNumber", sale.InvoiceNumber);
                header.Add("SaleDate", sale.SaleDate);
                header.Add("CustomersNumber", sale.CustomersNumber);
                if (sale.Inclusive)
                {
                    header.Add("Inclusive", sale.Inclusive);
                }
                header.Add("Memo", sale.Memo);
                header.Add("SalespersonLastName", sale.SalespersonLastName);
                header.Add("SalespersonFirstName", sale.SalespersonFirstName);
                header.Add("ReferralSource", sale.ReferralSource);
                header.Add("SaleStatus", sale.WriteSaleStatusCode);
                if (!string.IsNullOrEmpty(sale.CategoryID))
                {
                    header.Add("Category", sale.CategoryID);
                }

                List<Dictionary<string, object>> lines = new List<Dictionary<string, object>>();

                foreach (MyobSaleLine line in sale.SaleLines)
                {

                    Dictionary<string, object> saleLine = new Dictionary<string, object>();

                    saleLine.Add("Description", line.Description);
                    saleLine.Add("AccountNumber", line.AccountNumber);
                    saleLine.Add("IncTaxAmount", line.IncTaxTotal);
                    // Here the ex-tax amount is always sent as ExTaxAmount, whichever version is
                    // in use, whereas the Professional and Service builders switch it to Amount
                    // when IsNZVersion is set.
                    saleLine.Add("ExTaxAmount", line.ExTaxTotal);
                    saleLine.Add("Job", line.Job);
                    saleLine.Add("TaxCode", line.TaxCode);
                    if (!IsNZVersion)
                    {
                        saleLine.Add("NonGSTLCTAmount", line.NonGSTLCTAmount);
                    }
                    saleLine.Add("GSTAmount", line.GSTAmount);
                    if (!IsNZVersion)
                    {
                        saleLine.Add("LCTAmount", line.LCTAmount);
                    }

                    lines.Add(saleLine);
                }

                return MyobSqlHelper.GetInsertSQL("Import_Miscellaneous_Sales", header, lines);
            }
            catch (Exception e)
            {
                ServerLogging.LogEvent("Failed to retrieve the Insert SQL to create a new misc sale in MYOB", e);
                throw new Exception("Failed to retrieve the Insert SQL to create a new misc sale in MYOB", e);
            }
        }

        /// <summary>
        /// Retrieves the SQL to look up the details for a sale that was just created
        /// </summary>
        /// <param name="sale">The sale object used to create the sale in MYOB</param>
        /// <returns>The SQL to query for the new sale just created again</returns>
        public string GetReadSQL(MyobSale sale)
        {
            try
            {
                // Selects the highest SaleID recorded for the sale's card. CardRecordID is
                // formatted straight into the text, so for card 42 the query reads WHERE
                // CardRecordID = 42 ORDER BY SaleID DESC. A null sale throws here and is logged
                // and wrapped by the catch below.
                return string.Format("SELECT TOP 1 SaleID FROM Sales WHERE CardRecordID = {0} ORDER BY SaleID DESC", sale.CardRecordID);
            }
            catch (Exception e)
            {
                ServerLogging.LogEvent("Failed to retrieve the Read SQL to read the last sale for a Card ID back from MYOB", e);
                throw new Exception("Failed to retrieve the Read SQL to read the last sale for a Card ID back from MYOB", e);
            }
        }
    }
}
