/*
 * Reads and writes MYOB company-file data by running SQL text on MyobConnection objects. It covers
 * customer and supplier cards, card addresses, sales, data file settings and aggregate values for
 * mapped fields. Most public methods get a fresh connection from the two factory helpers, run one
 * or more statements, and disconnect in a finally block; GetDatafileDetails can use a caller's
 * connection, GetAggregateValue always does, and neither disconnects a connection it was handed.
 * Card loads pass their result tables to BuildCardFromDataTable, which turns column positions into
 * keys of MappingHelper.MYOBFields. AddUpdateCard reuses the by-record-ID loads to merge stored
 * values into an insert on the import tables, then reads back the record ID of a new card.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

using fennevia.AFM.Shared;

namespace fennevia.AFM.Myob
{
    /// <summary>
    /// The class has no fields, so calls share no state and each one builds its own SQL and
    /// connections.
    /// </summary>
    public class MyobCommand
    {
        #region Connections

        /// <summary>
        /// Read paths all come through here, and every call returns a new connection that
        /// identifies records by record ID; the caller must Disconnect it.
        /// </summary>
        private MyobConnection GetNewReadOnlyConnection()
        {
            return new MyobConnection(MyobIdentifyMode.IdenitfyByRecordID, MyobAccessType.ReadOnly);
        }

        /// <summary>
        /// Write paths choose the identification mode themselves: AddUpdateCard uses record ID,
        /// InsertSale card ID and BulkCardCreation card name.
        /// </summary>
        private MyobConnection GetNewReadWriteConnection(MyobIdentifyMode identificationMode)
        {
            return new MyobConnection(identificationMode, MyobAccessType.ReadWrite);
        }

        #endregion

        #region Customer Cards

        /// <summary>
        /// Returns the customer card whose CardRecordID equals recordID, or null when no Customers
        /// row matches. The LEFT JOIN with Address gives one row per address, or a single row with
        /// null address columns when the card has none, and BuildCardFromDataTable folds those rows
        /// into one card.
        /// </summary>
        public MyobCard LoadCustomerCardByRecordID(int recordID)
        {
            MyobConnection connection = null;

            try
            {
                // Column order matters: BuildCardFromDataTable reads by position, with columns 1–6
                // as card basics, 7–22 as the sixteen address fields and 23–32 as the remaining
                // card fields, so inserting or reordering a column shifts every key after it.
                string sql = "SELECT Customers.LastName, Customers.FirstName, Customers.CardRecordID, Customers.IsInactive, Currency.CurrencyCode, " +
                    "Customers.IsIndividual, Address.StreetLine1, Address.StreetLine2, Address.StreetLine3, Address.StreetLine4, Address.City, Address.State, Address.Postcode, " +
                    "Address.Country, Address.Phone1, Address.Phone2, Address.Phone3, Address.Fax, Address.Email, Address.WWW, Address.ContactName, Address.Salutation, " +
                    "Customers.Picture, Customers.Notes, Customers.Identifiers, Customers.CustomList1ID, Customers.CustomList2ID, " +
                    "Customers.CustomList3ID, Customers.CustomField1, Customers.CustomField2, Customers.CustomField3, Customers.CardIdentification " +
                    "FROM (Customers LEFT JOIN Address ON Customers.CardRecordID = Address.CardRecordID) LEFT JOIN Currency ON Customers.CurrencyID = Currency.CurrencyID " +
                    "WHERE Customers.CardRecordID = " + recordID.ToString();

                connection = GetNewReadOnlyConnection();

                // Ordering by Address.Location decides which row fills which address slot: the
                // first row becomes address 1, the second address 2, and so on.
                DataTable dt = connection.ExecuteSQL(sql + " ORDER BY Address.Location");

                // Disconnecting and nulling here frees the connection before the card is built,
                // and the null stops the finally block from disconnecting a second time; if the
                // query throws, the finally block does the disconnect instead.
                connection.Disconnect();
                connection = null;

                // The card will be null if no results are returned
                MyobCard myobCard = BuildCardFromDataTable(dt);
                if (myobCard != null)
                {
                    // BuildCardFromDataTable cannot tell which table the rows came from, so the
                    // card type is set afterwards.
                    myobCard.CardType = MyobCardType.CustomerCard;
                }

                return myobCard;
            }
            catch (Exception ex)
            {
                // Any failure, including one already wrapped by BuildCardFromDataTable, is wrapped
                // again with the record ID, so callers get a chain of inner exceptions.
                throw new Exception(String.Format("Failed to load the customer card using record ID: {0}", recordID), ex);
            }
            finally
            {
                if (connection != null)
                {
                    connection.Disconnect();
                }
                connection = null;
            }
        }

        /// <summary>
        /// Finds a customer card from the identifying details on myobCard and returns a new card
        /// object. A positive CardRecordID wins over names; otherwise a Company designation matches
        /// CoLastName against LastName among non-individual cards, and an Individual designation
        /// also needs FirstName to match among individual cards. If no branch applies, null is
        /// returned without opening a connection.
        /// </summary>
        public MyobCard LoadCustomerCardByDetails(MyobCard myobCard)
        {
            MyobConnection connection = null;

            try
            {
                // Build up the SQL based on whether any sort of ID is being matched
                string sql = null;
                // Example: CardRecordID 57 gives WHERE Customers.CardRecordID = 57, whatever
                // designation and names the card carries.
                if (myobCard.CardRecordID > 0)
                {
                    sql = "SELECT Customers.LastName, Customers.FirstName, Customers.CardRecordID, Customers.IsInactive, Currency.CurrencyCode, " +
                        "Customers.IsIndividual, Address.StreetLine1, Address.StreetLine2, Address.StreetLine3, Address.StreetLine4, Address.City, Address.State, Address.Postcode, " +
                        "Address.Country, Address.Phone1, Address.Phone2, Address.Phone3, Address.Fax, Address.Email, Address.WWW, Address.ContactName, Address.Salutation, " +
                        "Customers.Picture, Customers.Notes, Customers.Identifiers, Customers.CustomList1ID, Customers.CustomList2ID, " +
                        "Customers.CustomList3ID, Customers.CustomField1, Customers.CustomField2, Customers.CustomField3, Customers.CardIdentification " +
                        "FROM (Customers LEFT JOIN Address ON Customers.CardRecordID = Address.CardRecordID) LEFT JOIN Currency ON Customers.CurrencyID = Currency.CurrencyID " +
                        "WHERE Customers.CardRecordID = " + myobCard.CardRecordID.ToString();
                }
                else if (myobCard.DesignationType == MyobDesignationType.Company)
                {
                    // CoLastName passes through CleanStringForSQL, so O'Neil is sent as 'O''Neil';
                    // the names must not be null, because that helper calls Replace on them
                    // directly.
                    sql = "SELECT Customers.LastName, Customers.FirstName, Customers.CardRecordID, Customers.IsInactive, Currency.CurrencyCode, " +
                        "Customers.IsIndividual, Address.StreetLine1, Address.StreetLine2, Address.StreetLine3, Address.StreetLine4, Address.City, Address.State, Address.Postcode, " +
                        "Address.Country, Address.Phone1, Address.Phone2, Address.Phone3, Address.Fax, Address.Email, Address.WWW, Address.ContactName, Address.Salutation, " +
                        "Customers.Picture, Customers.Notes, Customers.Identifiers, Customers.CustomList1ID, Customers.CustomList2ID, " +
                        "Customers.CustomList3ID, Customers.CustomField1, Customers.CustomField2, Customers.CustomField3, Customers.CardIdentification " +
                        "FROM (Customers LEFT JOIN Address ON Customers.CardRecordID = Address.CardRecordID) LEFT JOIN Currency ON Customers.CurrencyID = Currency.CurrencyID " +
                        "WHERE Customers.LastName = '" + CleanStringForSQL(myobCard.CoLastName) + "' AND Customers.IsIndividual = 'N'";
                }
                else if (myobCard.DesignationType == MyobDesignationType.Individual)
                {
                    sql = "SELECT Customers.LastName, Customers.FirstName, Customers.CardRecordID, Customers.IsInactive, Currency.CurrencyCode, " +
                        "Customers.IsIndividual, Address.StreetLine1, Address.StreetLine2, Address.StreetLine3, Address.StreetLine4, Address.City, Address.State, Address.Postcode, " +
                        "Address.Country, Address.Phone1, Address.Phone2, Address.Phone3, Address.Fax, Address.Email, Address.WWW, Address.ContactName, Address.Salutation, " +
                        "Customers.Picture, Customers.Notes, Customers.Identifiers, Customers.CustomList1ID, Customers.CustomList2ID, " +
                        "Customers.CustomList3ID, Customers.CustomField1, Customers.CustomField2, Customers.CustomField3, Customers.CardIdentification " +
                        "FROM (Customers LEFT JOIN Address ON Customers.CardRecordID = Address.CardRecordID) LEFT JOIN Currency ON Customers.CurrencyID = Currency.CurrencyID " +
                        "WHERE Customers.LastName = '" + CleanStringForSQL(myobCard.CoLastName) + "' AND Customers.FirstName = '" + CleanStringForSQL(myobCard.FirstName) + "' AND Customers.IsIndividual = 'Y'";
                }

                // Just to be safe
                if (sql == null)
                    return null;

                // The connection opens only after a query has been chosen, so the null return
                // above never opens one.
                connection = GetNewReadOnlyConnection();

                DataTable dt = connection.ExecuteSQL(sql + " ORDER BY Address.Location");

                connection.Disconnect();
                connection = null;

                // The card will be null if no results are returned
                MyobCard card = BuildCardFromDataTable(dt);
                if (card != null)
                {
                    card.CardType = MyobCardType.CustomerCard;
                    return card;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to load the customer card using the MyobCard details provided", ex);
            }
            finally
            {
                if (connection != null)
                {
                    connection.Disconnect();
                }
                connection = null;
            }
        }

        #endregion

        #region Supplier Cards

        /// <summary>
        /// Supplier counterpart of LoadCustomerCardByRecordID: the same query shape and column
        /// order run against Suppliers, and the result is marked as a supplier card.
        /// </summary>
        public MyobCard LoadSupplierCardByRecordID(int recordID)
        {
            MyobConnection connection = null;
            try
            {
                // Keeps the same 32-column order as the customer queries, so
                // BuildCardFromDataTable maps both with one set of keys.
                string sql = "SELECT Suppliers.LastName, Suppliers.FirstName, Suppliers.CardRecordID, Suppliers.IsInactive, Currency.CurrencyCode, " +
                    "Suppliers.IsIndividual, Address.StreetLine1, Address.StreetLine2, Address.StreetLine3, Address.StreetLine4, Address.City, Address.State, Address.Postcode, " +
                    "Address.Country, Address.Phone1, Address.Phone2, Address.Phone3, Address.Fax, Address.Email, Address.WWW, Address.ContactName, Address.Salutation, " +
                    "Suppliers.Picture, Suppliers.Notes, Suppliers.Identifiers, Suppliers.CustomList1ID, Suppliers.CustomList2ID, " +
                    "Suppliers.CustomList3ID, Suppliers.CustomField1, Suppliers.CustomField2, Suppliers.CustomField3, Suppliers.CardIdentification " +
                    "FROM (Suppliers LEFT JOIN Address ON Suppliers.CardRecordID = Address.CardRecordID) LEFT JOIN Currency ON Suppliers.CurrencyID = Currency.CurrencyID " +
                    "WHERE Suppliers.CardRecordID = " + recordID.ToString();

                connection = GetNewReadOnlyConnection();

                DataTable dt = connection.ExecuteSQL(sql + " ORDER BY Address.Location");

                connection.Disconnect();
                connection = null;


                // The card will be null if no results are returned
                MyobCard myobCard = BuildCardFromDataTable(dt);
                if (myobCard != null)
                {
                    myobCard.CardType = MyobCardType.SupplierCard;
                }

                return myobCard;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Failed to load the supplier card using record ID: {0}", recordID), ex);
            }
            finally
            {
                if (connection != null)
                {
                    connection.Disconnect();
                }
                connection = null;
            }
        }

        /// <summary>
        /// Supplier counterpart of LoadCustomerCardByDetails, with the same precedence: a positive
        /// CardRecordID first, then a company name match with IsIndividual = 'N', then last and
        /// first name with IsIndividual = 'Y'. Returns null when no branch applies or no row
        /// matches.
        /// </summary>
        public MyobCard LoadSupplierCardByDetails(MyobCard myobCard)
        {
            MyobConnection connection = null;

            try
            {
                // Build up the SQL based on whether any sort of ID is being matched
                string sql = null;

                if (myobCard.CardRecordID > 0)
                {
                    sql = "SELECT Suppliers.LastName, Suppliers.FirstName, Suppliers.CardRecordID, Suppliers.IsInactive, Currency.CurrencyCode, " +
                        "Suppliers.IsIndividual, Address.StreetLine1, Address.StreetLine2, Address.StreetLine3, Address.StreetLine4, Address.City, Address.State, Address.Postcode, " +
                        "Address.Country, Address.Phone1, Address.Phone2, Address.Phone3, Address.Fax, Address.Email, Address.WWW, Address.ContactName, Address.Salutation, " +
                        "Suppliers.Picture, Suppliers.Notes, Suppliers.Identifiers, Suppliers.CustomList1ID, Suppliers.CustomList2ID, " +
                        "Suppliers.CustomList3ID, Suppliers.CustomField1, Suppliers.CustomField2, Suppliers.CustomField3, Suppliers.CardIdentification " +
                        "FROM (Suppliers LEFT JOIN Address ON Suppliers.CardRecordID = Address.CardRecordID) LEFT JOIN Currency ON Suppliers.CurrencyID = Currency.CurrencyID " +
                        "WHERE Suppliers.CardRecordID = " + myobCard.CardRecordID.ToString();
                }
                else if (myobCard.DesignationType == MyobDesignationType.Company)
                {
                    sql = "SELECT Suppliers.LastName, Suppliers.FirstName, Suppliers.CardRecordID, Suppliers.IsInactive, Currency.CurrencyCode, " +
                        "Suppliers.IsIndividual, Address.StreetLine1, Address.StreetLine2, Address.StreetLine3, Address.StreetLine4, Address.City, Address.State, Address.Postcode, " +
                        "Address.Country, Address.Phone1, Address.Phone2, Address.Phone3, Address.Fax, Address.Email, Address.WWW, Address.ContactName, Address.Salutation, " +
                        "Suppliers.Picture, Suppliers.Notes, Suppliers.Identifiers, Suppliers.CustomList1ID, Suppliers.CustomList2ID, " +
                        "Suppliers.CustomList3ID, Suppliers.CustomField1, Suppliers.CustomField2, Suppliers.CustomField3, Suppliers.CardIdentification " +
                        "FROM (Suppliers LEFT JOIN Address ON Suppliers.CardRecordID = Address.CardRecordID) LEFT JOIN Currency ON Suppliers.CurrencyID = Currency.CurrencyID " +
                        "WHERE Suppliers.LastName = '" + CleanStringForSQL(myobCard.CoLastName) + "' AND Suppliers.IsIndividual = 'N'";
                }
                else if (myobCard.DesignationType == MyobDesignationType.Individual)
                {
                    // An individual match needs both names equal after line-break replacement and
                    // apostrophe doubling; for example, CoLastName Smith and FirstName Ann match
                    // only LastName = 'Smith' AND FirstName = 'Ann'.
                    sql = "SELECT Suppliers.LastName, Suppliers.FirstName, Suppliers.CardRecordID, Suppliers.IsInactive, Currency.CurrencyCode, " +
                        "Suppliers.IsIndividual, Address.StreetLine1, Address.StreetLine2, Address.StreetLine3, Address.StreetLine4, Address.City, Address.State, Address.Postcode, " +
                        "Address.Country, Address.Phone1, Address.Phone2, Address.Phone3, Address.Fax, Address.Email, Address.WWW, Address.ContactName, Address.Salutation, " +
                        "Suppliers.Picture, Suppliers.Notes, Suppliers.Identifiers, Suppliers.CustomList1ID, Suppliers.CustomList2ID, " +
                        "Suppliers.CustomList3ID, Suppliers.CustomField1, Suppliers.CustomField2, Suppliers.CustomField3, Suppliers.CardIdentification " +
                        "FROM (Suppliers LEFT JOIN Address ON Suppliers.CardRecordID = Address.CardRecordID) LEFT JOIN Currency ON Suppliers.CurrencyID = Currency.CurrencyID " +
                        "WHERE Suppliers.LastName = '" + CleanStringForSQL(myobCard.CoLastName) + "' AND Suppliers.FirstName = '" + CleanStringForSQL(myobCard.FirstName) + "' AND Suppliers.IsIndividual = 'Y'";
                }

                // Just to be safe
                if (sql == null)
                    return null;

                connection = GetNewReadOnlyConnection();

                DataTable dt = connection.ExecuteSQL(sql + " ORDER BY Address.Location");

                connection.Disconnect();
                connection = null;


                // The card will be null if no results are returned
                MyobCard card = BuildCardFromDataTable(dt);
                if (card != null)
                {
                    card.CardType = MyobCardType.SupplierCard;
                    return card;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to load the supplier card using the MyobCard details provided", ex);
            }
            finally
            {
                if (connection != null)
                {
                    connection.Disconnect();
                }
                connection = null;
            }
        }

        #endregion

        #region General Card

        /// <summary>
        /// Turns the ordered rows of a card query into one MyobCard, or null when the table has no
        /// rows. General fields come from the first row only, because every row repeats the card
        /// columns; each row then adds one address block. A key missing from the mappings makes the
        /// SortedList indexer throw, and a null dataTable throws on Rows; both come out wrapped in
        /// the messages below.
        /// </summary>
        private MyobCard BuildCardFromDataTable(DataTable dataTable)
        {
            try
            {
                // Check to see whether any results were returned; if not, exit
                if (dataTable.Rows.Count < 1)
                {
                    // A query that matched no card gives an empty table, and this null is what the
                    // load methods pass back to their callers.
                    return null;
                }

                // Get the MYOB fields lookup list
                SortedList<int, string> mappings = MappingHelper.MYOBFields;

                // Create a new contact object
                MyobCard myobCard = new MyobCard();

                int key;

                // Map the general details and the remaining card specific details
                try
                {
                    // Get the first row of the results; all we need is the general details from here
                    DataRow dr = dataTable.Rows[0];

                    // Columns 1–6 use their own position as key, so LastName is key 1 and
                    // CurrencyCode is key 5; dr[i - 1] is needed because DataRow indexes from
                    // zero.
                    for (int i = 1; i <= 6; i++)
                    {
                        if (dr[i - 1] != DBNull.Value)
                        {
                            // IsIndividual is not stored as an attribute. Only the exact string Y
                            // makes the card Individual, any other non-null value makes it
                            // Company, and a null leaves DesignationType at the value MyobCard
                            // starts with.
                            if (i == 6)
                            {
                                object obj = dr[i - 1];   // IsIndividual

                                if (obj is string && (string)obj == "Y")
                                {
                                    myobCard.DesignationType = MyobDesignationType.Individual;
                                }
                                else
                                {
                                    myobCard.DesignationType = MyobDesignationType.Company;
                                }
                            }
                            else
                            {
                                myobCard.SetAttribute(i, mappings[i], dr[i - 1]);
                            }
                        }
                    }

                    // Columns 23–32, Picture through CardIdentification, are shifted by 63 into
                    // keys 86–95; for example, column 24 (Notes) becomes key 87.
                    for (int i = 23; i <= 32; i++)
                    {
                        key = i + 63;

                        // Null columns are skipped rather than set, so those attributes stay
                        // absent on the card.
                        if (dr[i - 1] != DBNull.Value)
                        {
                            myobCard.SetAttribute(key, mappings[key], dr[i - 1]);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure while mapping the first row, such as a missing mapping key, gets
                    // this message and is then wrapped again by the outer catch.
                    throw new Exception("Failed to load all the general details into the MyobCard from MYOB", ex);
                }

                // Map the address specific details for each address
                int addressID = 1;
                int addressKeyOffset;
                // Every row, the first included, counts as one address. A card with no addresses
                // gives a single row whose address columns are all null, so nothing is set, but
                // the counter still advances.
                foreach (DataRow dr in dataTable.Rows)
                {
                    try
                    {
                        // Address columns 7–22 map to offset + i - 1, where offset is (addressID -
                        // 1) * 16. The first row uses keys 6–21, the second 22–37, and the fifth
                        // 70–85, which ends just below the 86–95 block used by the later card
                        // columns.
                        for (int i = 7; i <= 22; i++)
                        {
                            // Calculate the key for the addresses
                            addressKeyOffset = (addressID - 1) * 16;
                            key = addressKeyOffset + i - 1;

                            // Map the address specific details
                            if (dr[i - 1] != DBNull.Value)
                            {
                                // Example: City is column 11, so on the second row its key is 16 +
                                // 11 - 1 = 26.
                                myobCard.SetAttribute(key, mappings[key], dr[i - 1]);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Failed to load all the address details into the MyobCard", ex);
                    }

                    addressID++;
                }

                return myobCard;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to build up the MyobCard from the datatable provided", ex);
            }
        }

        #endregion

        #region Card Addresses

        /// <summary>
        /// Returns every Address row for the card in the order the query gives, since there is no
        /// ORDER BY. When the card has no addresses, the result is an empty list, never null.
        /// </summary>
        public List<MyobCacheCardAddress> GetCardAddresses(int cardRecordID)
        {
            MyobConnection connection = null;

            try
            {
                connection = GetNewReadOnlyConnection();

                string sql = String.Format("SELECT Address.StreetLine1, Address.StreetLine2, Address.StreetLine3, Address.StreetLine4, Address.City, Address.State, Address.Postcode, Address.Country, Address.Location " +
                    "FROM Address WHERE Address.CardRecordID = {0}", cardRecordID);

                DataTable dt = connection.ExecuteSQL(sql);

                List<MyobCacheCardAddress> addresses = new List<MyobCacheCardAddress>();

                // Transpose the objects into addresses
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    // Each Address row becomes one MyobCacheCardAddress; rows are not filtered or
                    // merged.
                    foreach (DataRow dr in dt.Rows)
                    {
                        MyobCacheCardAddress address = new MyobCacheCardAddress();

                        address.StreetLine1 = MyobSqlHelper.GetRowValue(dr, "StreetLine1");
                        address.StreetLine2 = MyobSqlHelper.GetRowValue(dr, "StreetLine2");
                        address.StreetLine3 = MyobSqlHelper.GetRowValue(dr, "StreetLine3");
                        address.StreetLine4 = MyobSqlHelper.GetRowValue(dr, "StreetLine4");
                        address.City = MyobSqlHelper.GetRowValue(dr, "City");
                        address.State = MyobSqlHelper.GetRowValue(dr, "State");
                        address.Postcode = MyobSqlHelper.GetRowValue(dr, "Postcode");
                        address.Country = MyobSqlHelper.GetRowValue(dr, "Country");
                        // Location is read through the generic overload as an int; the street,
                        // city, state, postcode and country fields use the plain overload.
                        address.Location = MyobSqlHelper.GetRowValue<int>(dr, "Location");

                        addresses.Add(address);
                    }
                }

                return addresses;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Failed to retrieve the addresses from MYOB for card record ID: {0}", cardRecordID), ex);
            }
            finally
            {
                if (connection != null)
                {
                    connection.Disconnect();
                }
                connection = null;
            }
        }

        #endregion

        #region Public Card Abstractions

        /// <summary>
        /// Dispatches on CardType: only SupplierCard goes to the supplier lookup, and every other
        /// value is treated as a customer. The catch tests the same condition to choose its
        /// message, which wraps the message the lookup already added.
        /// </summary>
        public MyobCard LoadExistingCard(MyobCard myobCard)
        {
            try
            {
                if (myobCard.CardType == MyobCardType.SupplierCard)
                {
                    return LoadSupplierCardByDetails(myobCard);
                }
                else
                {
                    return LoadCustomerCardByDetails(myobCard);
                }
            }
            catch (Exception ex)
            {
                if (myobCard.CardType == MyobCardType.SupplierCard)
                {
                    throw new Exception("Failed to load the existing supplier card from MYOB", ex);
                }
                else
                {
                    throw new Exception("Failed to load the existing customer card from MYOB", ex);
                }
            }
        }

        /// <summary>
        /// Adds a card, or updates an existing one, by inserting a full row into the supplier or
        /// customer import table, and returns the card type and record ID. A card counts as
        /// existing only when it has a positive CardRecordID that loads a stored card; otherwise it
        /// is treated as new and its ID is found by name after the insert.
        /// </summary>
        public AddUpdateResult AddUpdateCard(MyobCard myobCard)
        {
            MyobConnection connectionWriteAll = null;
            MyobConnection connectionIdentifier = null;

            try
            {
                AddUpdateResult result = new AddUpdateResult();
                result.CardType = myobCard.CardType;

                // First we need to load the card from the database
                MyobCard myobCardFromDB = null;

                // A zero or negative CardRecordID skips the lookup, so myobCardFromDB stays null
                // and the card is handled as new.
                if (myobCard.CardRecordID > 0)
                {
                    try
                    {
                        if (myobCard.CardType == MyobCardType.SupplierCard)
                        {
                            myobCardFromDB = LoadSupplierCardByRecordID(myobCard.CardRecordID);
                        }
                        else
                        {
                            myobCardFromDB = LoadCustomerCardByRecordID(myobCard.CardRecordID);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (myobCard.CardType == MyobCardType.SupplierCard)
                        {
                            throw new Exception("Failed to load the existing supplier card from MYOB", ex);
                        }
                        else
                        {
                            throw new Exception("Failed to load the existing customer card from MYOB", ex);
                        }
                    }
                }

                // If the card couldn't be found then we know it's new and can set a new flag
                bool identifiedAsNew = (myobCardFromDB == null);

                // Set the card record ID to 0 just to make sure it's not in the column list; need to merge so we can't pretend it's a new object
                if (identifiedAsNew)
                {
                    // This sets the field on the caller's own card object, so the caller sees
                    // CardRecordID as 0 after the call.
                    myobCard.CardRecordID = 0;
                }

                // We're going to use the same column construct here for both inserts and updates
                SortedList<int, string> mappings = MappingHelper.MYOBFields;
                // Keyed by column name, so Dictionary.Add throws if two mapping keys share a name.
                // One enumeration of this dictionary builds both the column list and the value
                // list, which keeps the two in the same order.
                Dictionary<string, string> colnameValuePairings = new Dictionary<string, string>();

                // Loop through the card and pull out the details required
                foreach (int key in mappings.Keys)
                {
                    // Look for the value inside the card first
                    string strValue = "";

                    // Every mapped key gets a column even when neither card has a value, so the
                    // insert always lists the full set of mapped columns.
                    AFMAttribute attrib = myobCard.Attributes.GetByID(key);
                    if (attrib != null)
                    {
                        strValue = attrib.StringValue;
                    }

                    // If the value wasn't found and we have an existing card, we need to populate
                    // the column with a value from our card record
                    if (myobCardFromDB != null && String.IsNullOrEmpty(strValue))
                    {
                        // An empty value on the incoming card falls back to the stored card's
                        // value, so this method cannot clear a field that already has a value in
                        // MYOB. A new card has no stored card and sends its own value unchanged.
                        attrib = myobCardFromDB.Attributes.GetByID(key);
                        if (attrib != null)
                        {
                            strValue = attrib.StringValue;
                        }
                    }

                    // Clean the text first so it's SQL safe
                    strValue = CleanStringForSQL(strValue);

                    // Add the new column item
                    colnameValuePairings.Add(mappings[key], strValue);
                }

                // Build up the columns and the values
                string columns = "";
                // Example: LastName = O''Neil and FirstName = Ann build columns LastName,FirstName
                // and values 'O''Neil','Ann'. Every value is quoted, numeric ones included.
                string values = "";

                foreach (KeyValuePair<string, string> pair in colnameValuePairings)
                {
                    // The comma checks depend on each string being non-empty after its first pair;
                    // values gains at least two quote characters per pair, so its commas stay in
                    // line with the columns.
                    if (!String.IsNullOrEmpty(columns))
                    {
                        columns += ",";
                    }

                    if (!String.IsNullOrEmpty(values))
                    {
                        values += ",";
                    }

                    columns += pair.Key;
                    values += "'" + pair.Value + "'";
                }

                string sql = null;

                // Only SupplierCard targets the supplier import table; any other type is written
                // as a customer, matching the lookups above.
                if (myobCard.CardType == MyobCardType.SupplierCard)
                {
                    sql = String.Format("INSERT INTO Import_Supplier_Cards({0}) VALUES({1});", columns, values);
                }
                else
                {
                    sql = String.Format("INSERT INTO Import_Customer_Cards({0}) VALUES({1});", columns, values);
                }

                // The write connection opens only once the SQL is complete, and the finally below
                // disconnects it before any read-back connection opens.
                connectionWriteAll = GetNewReadWriteConnection(MyobIdentifyMode.IdenitfyByRecordID);

                try
                {
                    connectionWriteAll.InsertSQL(sql);
                }
                catch (UserException ex)
                {
                    // UserException passes through unwrapped, here and again in the outer catch;
                    // any other insert failure is wrapped.
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new Exception("Failed to add/update the contact in MYOB", ex);
                }
                finally
                {
                    if (connectionWriteAll != null)
                    {
                        connectionWriteAll.Disconnect();
                    }
                    connectionWriteAll = null;
                }

                // If we originally hit an existing card then we should have a card record ID to read back;
                // alternatively we need to read it from the newly added card now
                if (identifiedAsNew)
                {
                    // Connect to MYOB to read back the card (slightly annoying, but it's the only way we can know the CRID)
                    // Switch back to a read-only connection
                    connectionIdentifier = GetNewReadOnlyConnection();

                    // A new card's ID is found by exact last and first name. When several cards
                    // share those names, the DESC order puts the highest CardRecordID first, and
                    // that one is used.
                    string readBackSql;
                    if (myobCard.CardType == MyobCardType.SupplierCard)
                    {
                        readBackSql = String.Format("SELECT CardRecordID FROM Suppliers WHERE LastName='{0}' AND FirstName='{1}' ORDER BY CardRecordID DESC;", CleanStringForSQL(myobCard.CoLastName), CleanStringForSQL(myobCard.FirstName));
                    }
                    else
                    {
                        readBackSql = String.Format("SELECT CardRecordID FROM Customers WHERE LastName='{0}' AND FirstName='{1}' ORDER BY CardRecordID DESC;", CleanStringForSQL(myobCard.CoLastName), CleanStringForSQL(myobCard.FirstName));
                    }

                    DataTable dt = null;

                    try
                    {
                        dt = connectionIdentifier.ExecuteSQL(readBackSql);
                    }
                    catch (Exception ex)
                    {
                        // By this point the insert has already run, so a failed read-back leaves
                        // the new card in MYOB without an ID in the result.
                        throw new Exception(String.Format("Failed to read back the newly added card from MYOB: {0}, {1}", myobCard.CoLastName, myobCard.FirstName), ex);
                    }
                    finally
                    {
                        if (connectionIdentifier != null)
                        {
                            connectionIdentifier.Disconnect();
                        }
                        connectionIdentifier = null;
                    }

                    // If no row matches the names after a successful insert, the method throws
                    // rather than returning a result, and the inserted row stays in place.
                    if (dt.Rows.Count > 0)
                    {
                        // The ID is parsed from the cell's text, so any cell whose ToString is an
                        // integer works.
                        result.CardRecordID = Int32.Parse(dt.Rows[0]["CardRecordID"].ToString());
                    }
                    else
                    {
                        throw new Exception(String.Format("Failed to find the newly added card in MYOB: {0}, {1}", myobCard.CoLastName, myobCard.FirstName));
                    }
                }
                else
                {
                    // For an existing card the ID comes from the card loaded at the start, and no
                    // read-back query runs.
                    result.CardRecordID = myobCardFromDB.CardRecordID;
                }


                return result;
            }
            catch (UserException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to add/update the card in MYOB", ex);
            }
            finally
            {
                // Both inner finally blocks already disconnect and null their connections. These
                // checks only act if something throws between creating a connection and entering
                // its inner try, such as building readBackSql.
                if (connectionIdentifier != null)
                {
                    connectionIdentifier.Disconnect();
                }
                connectionIdentifier = null;

                if (connectionWriteAll != null)
                {
                    connectionWriteAll.Disconnect();
                }
                connectionWriteAll = null;
            }
        }

        #endregion

        #region Private Helpers

        /// <summary>
        /// MYOB doesn't allow multi-line fields, nor apostrophes, so some replacements need to be made
        /// to allow the SQL to work properly.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string CleanStringForSQL(string value)
        {
            // The two-character sequence \n\r is replaced first so it becomes one space. A \r\n
            // pair does not match it and becomes two spaces: a\r\nb turns into a, two spaces, then
            // b. Apostrophes are doubled last, so O'Neil becomes O''Neil. A null value throws on
            // the first Replace.
            string returnString = value.Replace("\n\r", " ");
            returnString = returnString.Replace("\n", " ");
            returnString = returnString.Replace("\r", " ");
            returnString = returnString.Replace("'", "''");

            return returnString;
        }

        #endregion

        #region Sale

        /// <summary>
        /// Inserts a sale and returns its SaleID. It returns -1 when the read-back finds no row, or
        /// when SaleID is null or not an Int32. MyobSalesCommand, built on the connection's driver,
        /// supplies both the insert statement and the read-back query, and both run on one
        /// read-write connection that identifies cards by card ID.
        /// </summary>
        public int InsertSale(MyobSale sale)
        {
            MyobConnection connection = null;
            try
            {
                connection = GetNewReadWriteConnection(MyobIdentifyMode.IdentifyByCardID);

                // The sales command needs the open connection's driver, so it can only be created
                // after the connection opens.
                MyobSalesCommand cmd = new MyobSalesCommand(connection.Driver);

                string sql = cmd.GetInsertSQL(sale);

                try
                {
                    connection.InsertSQL(sql);
                }
                catch (UserException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new Exception("Failed to insert the sale in MYOB", ex);
                }

                // The read-back runs only after a successful insert; its failures get a read-back
                // message here and are wrapped again by the outer catch.
                try
                {
                    string readSql = cmd.GetReadSQL(sale);
                    DataTable dt = connection.ExecuteSQL(readSql);

                    if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                    {
                        DataRow dr = dt.Rows[0];
                        object obj = dr["SaleID"];

                        // The type test needs a boxed Int32 exactly, so a SaleID that comes back
                        // as another numeric type also gives -1.
                        if (obj != null && obj != DBNull.Value && obj is Int32)
                        {
                            return (int)obj;
                        }
                        else
                        {
                            return -1;
                        }
                    }
                    else
                    {
                        return -1;
                    }
                }
                catch (UserException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new Exception("Failed to read the sale from MYOB after inserting it", ex);
                }
            }
            catch (UserException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to insert the sale into MYOB", ex);
            }
            finally
            {
                if (connection != null)
                {
                    connection.Disconnect();
                }
                connection = null;
            }
        }

        #endregion

        #region Tools

        /// <summary>
        /// Adds 2000 customer cards on one read-write connection that identifies cards by name.
        /// Each card gets card status Y and one address line. The first failing insert ends the
        /// loop and is wrapped; this method does not undo the inserts that came before it.
        /// </summary>
        public void BulkCardCreation()
        {
            MyobConnection connection = null;

            try
            {
                connection = GetNewReadWriteConnection(MyobIdentifyMode.IdentifyByCardName);

                int min = 4300;

                for (int i = 0; i < 2000; i++)
                {
                    // Example: i = 0 gives Company 4300, and the last pass, i = 1999, gives
                    // Company 6299.
                    string companyName = String.Format("Company {0}", i + min);
                    string cols = "CoLastName, FirstName, CardStatus, Address1AddressLine1";
                    string vals = String.Format("'{0}', '', 'Y', 'Test Address'", companyName);

                    string sql = String.Format("INSERT INTO Import_Customer_Cards({0}) VALUES({1});", cols, vals);

                    // Each card is its own insert statement; nothing is batched.
                    connection.InsertSQL(sql);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to bulk-add cards in MYOB", ex);
            }
            finally
            {
                if (connection != null)
                {
                    connection.Disconnect();
                }
                connection = null;
            }
        }

        #endregion

        #region Categories

        /// <summary>
        /// Returns true only when the first DataFileInformation row holds the string Y in
        /// UseCostCentres. No rows, a null, or any other value returns false.
        /// </summary>
        public bool AreCategoriesInUse()
        {
            MyobConnection connection = null;

            try
            {
                connection = GetNewReadOnlyConnection();

                DataTable dt = connection.ExecuteSQL("SELECT UseCostCentres FROM DataFileInformation");

                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    object obj = dr["UseCostCentres"];

                    if (obj != null && obj != DBNull.Value && obj is string && (string)obj == "Y")
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to check whether the 'DataFileInformation.UseCostCentres' is set to 'Y'", ex);
            }
            finally
            {
                if (connection != null)
                {
                    connection.Disconnect();
                }
                connection = null;
            }
        }
        #endregion

        #region Datafile Details

        /// <summary>
        /// Returns the name, in MYOB, of the datafile that is currently opened in MYOB; Supply a connection
        /// object if you would prefer to use an existing connection rather than having a new one created.
        /// </summary>
        /// <param name="connectionOverride"></param>
        /// <returns></returns>
        public MyobDatafileDetails GetDatafileDetails(MyobConnection connectionOverride)
        {
            MyobConnection connection = null;

            try
            {
                MyobDatafileDetails datafile = new MyobDatafileDetails();

                // Ownership follows the argument: a supplied connection is used and left open for
                // the caller, while one created here is disconnected in the finally block.
                if (connectionOverride == null)
                {
                    connection = GetNewReadOnlyConnection();
                }
                else
                {
                    connection = connectionOverride;
                }

                DataTable dt = connection.ExecuteSQL("SELECT CompanyName, Email, SerialNumber FROM DataFileInformation");

                // With no rows, the details object is still returned, with its fields unset rather
                // than null.
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];

                    // Only these three text columns of the first row are read into the details
                    // object.
                    datafile.CompanyName = fennevia.AFM.Shared.DataHelper.RowValue<string>(dr, "CompanyName");
                    datafile.EmailAddress = fennevia.AFM.Shared.DataHelper.RowValue<string>(dr, "Email");
                    datafile.SerialNumber = fennevia.AFM.Shared.DataHelper.RowValue<string>(dr, "SerialNumber");
                }

                return datafile;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to return the Datafile details from MYOB", ex);
            }
            finally
            {
                if (connection != null && connectionOverride == null)
                {
                    connection.Disconnect();
                }
                connection = null;
            }
        }

        #endregion

        #region Sale

        /// <summary>
        /// Returns the sale with this ID, built from its header row and its line rows. It returns
        /// null unless exactly one Sales row matches. Both queries share one read-only connection,
        /// and BuildSaleObject combines the header row with the line table.
        /// </summary>
        public MyobSale LoadSale(int saleID)
        {
            MyobConnection connection = null;

            try
            {
                connection = GetNewReadOnlyConnection();

                // The lookups are LEFT JOINs, so a sale with no shipping method, referral source,
                // cost centre, freight tax code or sales person still returns its row, with those
                // columns null.
                string sql = String.Format("SELECT Sales.SaleID, Sales.CardRecordID, Sales.InvoiceNumber, Sales.CustomerPONumber, Sales.InvoiceDate, Sales.ShipToAddressLine1, Sales.ShipToAddressLine2, Sales.ShipToAddressLine3, Sales.ShipToAddressLine4, ShippingMethods.ShippingMethod, Sales.TaxExclusiveFreight, Sales.TaxInclusiveFreight, Sales.FreightTaxCodeID, TaxCodes.[TaxCode] AS FreightTaxCode, Sales.TotalTax, Sales.InvoiceTypeID, Sales.InvoiceStatusID, Sales.TotalLines, Sales.TotalPaid, Sales.TotalCredits, Sales.TotalDiscounts, Sales.OutstandingBalance, Sales.SalesPersonID, Employees.FirstName AS SalesPersonFN, Employees.LastName AS SalesPersonLN, Sales.Memo, Sales.Comment, Sales.PromisedDate, ReferralSources.Description AS ReferralSourceDesc, Sales.IsTaxInclusive, Sales.IsPrinted, Sales.InvoiceDeliveryID, Sales.CostCentreID FROM ((((Sales LEFT JOIN ShippingMethods ON Sales.ShippingMethodID = ShippingMethods.ShippingMethodID) LEFT JOIN ReferralSources ON Sales.ReferralSourceID = ReferralSources.ReferralSourceID) LEFT JOIN CostCentres ON Sales.CostCentreID = CostCentres.CostCentreID) LEFT JOIN TaxCodes ON Sales.FreightTaxCodeID = TaxCodes.TaxCodeID) LEFT JOIN Employees ON Sales.SalesPersonID = Employees.EmployeeID WHERE SaleID={0};", saleID);

                DataTable dt = connection.ExecuteSQL(sql);

                if (dt != null && dt.Rows != null && dt.Rows.Count == 1)
                {
                    DataRow row = dt.Rows[0];

                    // Save the sale type
                    string sType = MyobSqlHelper.GetRowValue<string>(row, "InvoiceTypeID");

                    // Retrieve the lines for the sale depending on the type
                    string subSql = null;

                    switch (sType)
                    {
                        case "I":
                            subSql = String.Format("SELECT ItemSaleLines.ItemSaleLineID, ItemSaleLines.SaleLineID, ItemSaleLines.LineNumber, ItemSaleLines.Description, ItemSaleLines.TaxExclusiveTotal, ItemSaleLines.TaxInclusiveTotal, TaxCodes.TaxCode, Jobs.JobNumber, Locations.LocationIdentification, ItemSaleLines.Quantity, Items.ItemNumber, ItemSaleLines.Discount, ItemSaleLines.TaxExclusiveUnitPrice, ItemSaleLines.TaxInclusiveUnitPrice FROM (((ItemSaleLines LEFT JOIN Jobs ON ItemSaleLines.JobID = Jobs.JobID) LEFT JOIN Locations ON ItemSaleLines.LocationID = Locations.LocationID) LEFT JOIN TaxCodes ON ItemSaleLines.TaxCodeID = TaxCodes.TaxCodeID) LEFT JOIN Items ON ItemSaleLines.ItemID = Items.ItemID WHERE ItemSaleLines.SaleID={0};", saleID);
                            break;
                        case "M":
                            subSql = String.Format("SELECT MiscSaleLines.MiscSaleLineID, MiscSaleLines.SaleLineID, MiscSaleLines.LineNumber, MiscSaleLines.Description, MiscSaleLines.TaxExclusiveAmount, MiscSaleLines.TaxInclusiveAmount, TaxCodes.TaxCode, Jobs.JobNumber, MiscSaleLines.AccountID, Accounts.AccountNumber FROM ((MiscSaleLines LEFT JOIN Jobs ON MiscSaleLines.JobID = Jobs.JobID) LEFT JOIN TaxCodes ON MiscSaleLines.TaxCodeID = TaxCodes.TaxCodeID) LEFT JOIN Accounts ON MiscSaleLines.AccountID = Accounts.AccountID WHERE MiscSaleLines.SaleID={0};", saleID);
                            break;
                        case "P":
                            subSql = String.Format("SELECT ProfessionalSaleLines.ProfessionalSaleLineID, ProfessionalSaleLines.SaleLineID, ProfessionalSaleLines.LineNumber, ProfessionalSaleLines.Description, ProfessionalSaleLines.TaxExclusiveAmount, ProfessionalSaleLines.TaxInclusiveAmount, TaxCodes.TaxCode, Jobs.JobNumber, ProfessionalSaleLines.AccountID, Accounts.AccountNumber, ProfessionalSaleLines.LineDate FROM ((ProfessionalSaleLines LEFT JOIN Jobs ON ProfessionalSaleLines.JobID = Jobs.JobID) LEFT JOIN TaxCodes ON ProfessionalSaleLines.TaxCodeID = TaxCodes.TaxCodeID) LEFT JOIN Accounts ON ProfessionalSaleLines.AccountID = Accounts.AccountID WHERE ProfessionalSaleLines.SaleID={0};", saleID);
                            break;
                        case "S":
                            subSql = String.Format("SELECT ServiceSaleLines.ServiceSaleLineID, ServiceSaleLines.SaleLineID, ServiceSaleLines.LineNumber, ServiceSaleLines.Description, ServiceSaleLines.TaxExclusiveAmount, ServiceSaleLines.TaxInclusiveAmount, TaxCodes.TaxCode, Jobs.JobNumber, ServiceSaleLines.AccountID, Accounts.AccountNumber FROM ((ServiceSaleLines LEFT JOIN Jobs ON ServiceSaleLines.JobID = Jobs.JobID) LEFT JOIN TaxCodes ON ServiceSaleLines.TaxCodeID = TaxCodes.TaxCodeID) LEFT JOIN Accounts ON ServiceSaleLines.AccountID = Accounts.AccountID WHERE ServiceSaleLines.SaleID={0};", saleID);
                            break;
                        case "T":
                            subSql = String.Format("SELECT TimeBillingSaleLines.TimeBillingSaleLineID, TimeBillingSaleLines.SaleLineID, TimeBillingSaleLines.LineNumber, TimeBillingSaleLines.Notes, TimeBillingSaleLines.TaxExclusiveAmount, TimeBillingSaleLines.TaxInclusiveAmount, TaxCodes.TaxCode, Jobs.JobNumber, TimeBillingSaleLines.HoursUnits, TimeBillingSaleLines.TaxExclusiveRate, TimeBillingSaleLines.TaxInclusiveRate, TimeBillingSaleLines.ActivityID, Activities.ActivityNumber, TimeBillingSaleLines.EstimatedCost, TimeBillingSaleLines.LineDate, Locations.LocationIdentification FROM (((TimeBillingSaleLines LEFT JOIN Jobs ON TimeBillingSaleLines.JobID = Jobs.JobID) LEFT JOIN TaxCodes ON TimeBillingSaleLines.TaxCodeID = TaxCodes.TaxCodeID) LEFT JOIN Activities ON TimeBillingSaleLines.ActivityID = Activities.ActivityID) LEFT JOIN Locations ON TimeBillingSaleLines.LocationID = Locations.LocationID WHERE TimeBillingSaleLines.SaleID={0};", saleID);
                            break;
                        default:
                            subSql = String.Format("SELECT * FROM SaleLines WHERE SaleID={0}", saleID);
                            break;
                    }

                    // The line query runs even for a sale that has no lines, and its result is
                    // passed straight to BuildSaleObject.
                    DataTable dtLines = connection.ExecuteSQL(subSql);

                    // Build up the sale object
                    MyobSalesCommand cmd = new MyobSalesCommand(connection.Driver);

                    MyobSale sale = cmd.BuildSaleObject(row, dtLines);

                    return sale;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Failed to retrieve the sale from MYOB using the ID: {0}", saleID), ex);
            }
            finally
            {
                if (connection != null)
                {
                    connection.Disconnect();
                }
                connection = null;
            }
        }
        #endregion

        #region AMP
        /// <summary>
        /// Computes one value for a card from a mapping's source table and field, optionally
        /// limited to a date range, and converts it to the destination field's type. It runs on the
        /// caller's connection and leaves it open. Null comes back when there are no rows or the
        /// first cell is null; any other failure, parse errors included, is wrapped with the
        /// mapping's text.
        /// </summary>
        public object GetAggregateValue(MyobConnection connection, ActProcessorMapping mapping, int cardRecordID)
        {
            try
            {
                // Create a base level aggregate SQL mapping
                var aggregate = "{0}";

                // First and Last both use TOP 1 and differ only in the ORDER BY added further
                // down. None, and any type not listed, leave the bare field name.
                switch (mapping.AggregateType)
                {
                    case fennevia.AFM.Shared.AggregateType.None:
                        aggregate = "{0}";
                        break;
                    case fennevia.AFM.Shared.AggregateType.First:
                        aggregate = "TOP 1 {0}";
                        break;
                    case fennevia.AFM.Shared.AggregateType.Last:
                        aggregate = "TOP 1 {0}";
                        break;
                    case fennevia.AFM.Shared.AggregateType.Sum:
                        aggregate = "Sum({0})";
                        break;
                    case fennevia.AFM.Shared.AggregateType.Average:
                        aggregate = "Avg({0})";
                        break;
                    case fennevia.AFM.Shared.AggregateType.Min:
                        aggregate = "Min({0})";
                        break;
                    case fennevia.AFM.Shared.AggregateType.Max:
                        aggregate = "Max({0})";
                        break;
                }

                // Example: Sum on field Amount in table Payments for card 12 gives SELECT
                // Sum(Amount) FROM Payments WHERE CardRecordID = 12.
                aggregate = string.Format(aggregate, mapping.MyobSourceFieldName);

                // Build the SQL
                var sql = string.Format("SELECT {0} FROM {1} WHERE CardRecordID = {2}", aggregate, mapping.MyobSourceTableName, cardRecordID);

                // Do we have any from or to dates we need to apply?
                var whereAddition = "";

                DateTime? fromDate = null;
                DateTime? toDate = null;

                // The date filter and the First/Last ordering both use a column named Date, so the
                // source table needs one whenever a range or First/Last applies.
                mapping.GetDateRange(out fromDate, out toDate);

                // yyyy-MMM-dd writes a four-digit year, the month's abbreviated name in the
                // current culture, and a two-digit day.
                if (fromDate.HasValue)
                    whereAddition = string.Format(" AND Date >= '{0:yyyy-MMM-dd}'", fromDate.Value);

                if (toDate.HasValue)
                    whereAddition += string.Format(" AND Date <= '{0:yyyy-MMM-dd}'", toDate.Value);

                // Each bound adds its own AND clause, so a range can have only a start or only an
                // end. The ORDER BY goes after these clauses, so TOP 1 picks the earliest (First)
                // or latest (Last) row within the range.
                if (!string.IsNullOrEmpty(whereAddition))
                    sql += whereAddition;

                // If it's last or first add an order by date
                if (mapping.AggregateType == fennevia.AFM.Shared.AggregateType.First)
                    sql += " ORDER BY Date ASC";
                else if (mapping.AggregateType == fennevia.AFM.Shared.AggregateType.Last)
                    sql += " ORDER BY Date DESC";

                // Execute the SQL
                var dt = connection.ExecuteSQL(sql);

                // Make sure we got a result
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    // Pull the value out
                    var dataObj = dt.Rows[0][0];
                    // An aggregate over no matching rows, such as Sum, returns one row holding
                    // DBNull, and that is returned as null.
                    if (dataObj == DBNull.Value)
                        return null;

                    var strData = dataObj.ToString();

                    // Currency and Number go through the cell's text, which must parse as decimal
                    // or int in the current culture; DateTime casts the cell, which must already
                    // hold a DateTime. Every other destination type gets the cell object
                    // unchanged.
                    if (mapping.ActDestFieldDataType == fennevia.AFM.Shared.ActFieldDataType.Currency)
                    {
                        return decimal.Parse(strData);
                    }
                    else if (mapping.ActDestFieldDataType == fennevia.AFM.Shared.ActFieldDataType.DateTime)
                    {
                        return (DateTime)dataObj;
                    }
                    else if (mapping.ActDestFieldDataType == fennevia.AFM.Shared.ActFieldDataType.Number)
                    {
                        return int.Parse(strData);
                    }
                    else
                    {
                        // Default - String
                        return dataObj;
                    }
                }
                else
                {
                    // No result
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Failed to get the aggregate value from MYOB for the mapping: {0}", mapping.ToString()), ex);
            }
        }
        #endregion
    }
}
