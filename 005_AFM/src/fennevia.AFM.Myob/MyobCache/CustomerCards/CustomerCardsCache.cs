/*
 * Caches customer cards joined with their payment terms and answers lookups from that cache: by
 * card record ID, by card ID text, as full or lite card lists, and as a single field value chosen
 * by a mapping. CacheSQL supplies the joined query to the TableCache base. UpdateCard reuses the
 * same query with a WHERE clause to refresh one card, so the refreshed row has the same columns as
 * the rest. Every read walks the inherited CacheTable, and two builders turn a DataRow into a card
 * object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using fennevia.AFM.Shared;

namespace fennevia.AFM.Myob
{
    public class CustomerCardsCache: TableCache
    {
        public CustomerCardsCache(bool is2011Connection) : base(is2011Connection) { }
        
        public override string CacheSQL
        {
            get
            {
                // The inner joins leave out any customer whose TermsID has no Terms row, or whose
                // terms have no TermsOfPayment row.
                return "SELECT Customers.CardRecordID, Customers.Name, Terms.TermsOfPaymentID, Terms.BalanceDueDays, Terms.BalanceDueDate, TermsOfPayment.Description, Customers.CardIdentification, Customers.CurrencyID, Customers.CreditLimit, Customers.OnHold, Customers.CurrentBalance, Customers.IsIndividual FROM (Customers INNER JOIN Terms ON Customers.TermsID = Terms.TermsID) INNER JOIN TermsOfPayment ON Terms.TermsOfPaymentID = TermsOfPayment.TermsOfPaymentID";
            }
        }

        /// <summary>
        /// Returns null when no cached row has this CardRecordID. A row that fails in
        /// BuildCardFromRow is rethrown wrapped, with the ID in the message.
        /// </summary>
        public MyobCacheCustomerCard GetCard(int cardRecordID)
        {
            try
            {
                DataRow customerCardRow = this.GetRowUsingID(cardRecordID, "CardRecordID");
                if (customerCardRow != null)
                {
                    return this.BuildCardFromRow(customerCardRow);
                }
                return null;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Failed to search for the MYOB card with the card record ID: {0}", cardRecordID), ex);
            }
        }

        public void UpdateCard(MyobConnection connection, int cardRecordID)
        {
            try
            {
                // For card 42 this yields the cache query followed by WHERE Customers.CardRecordID
                // = 42, so the fetched row has the cached columns.
                string sql = string.Format("{0} WHERE Customers.CardRecordID = {1}", this.CacheSQL, cardRecordID);
                DataTable sourceTable = connection.ExecuteSQL(sql);
                // If the source returns no row, the cache stays as it was, including any row it
                // already holds for this card. Only the first returned row is used.
                if (sourceTable != null && sourceTable.Rows != null && sourceTable.Rows.Count > 0)
                {
                    DataRow sourceRow = sourceTable.Rows[0];
                    DataRow existingCardRow = this.GetRowUsingID(cardRecordID, "CardRecordID");
                    if (existingCardRow != null)
                    {
                        // The old row goes before the new one is added, so the ID is held once.
                        // Delete only marks an unchanged row as deleted, and the AcceptChanges
                        // call below removes it from the table.
                        existingCardRow.Delete();
                    }

                    DataRow newCacheRow = this.CacheTable.NewRow();

                    // Columns are copied by name, so this list must match the columns selected in
                    // CacheSQL. A column added to the query but not here is not copied.
                    newCacheRow["CardRecordID"] = sourceRow["CardRecordID"];
                    newCacheRow["Name"] = sourceRow["Name"];
                    newCacheRow["TermsOfPaymentID"] = sourceRow["TermsOfPaymentID"];
                    newCacheRow["BalanceDueDays"] = sourceRow["BalanceDueDays"];
                    newCacheRow["BalanceDueDate"] = sourceRow["BalanceDueDate"];
                    newCacheRow["Description"] = sourceRow["Description"];
                    newCacheRow["CardIdentification"] = sourceRow["CardIdentification"];
                    newCacheRow["CurrencyID"] = sourceRow["CurrencyID"];
                    newCacheRow["CreditLimit"] = sourceRow["CreditLimit"];
                    newCacheRow["OnHold"] = sourceRow["OnHold"];
                    newCacheRow["CurrentBalance"] = sourceRow["CurrentBalance"];
                    newCacheRow["IsIndividual"] = sourceRow["IsIndividual"];

                    this.CacheTable.Rows.Add(newCacheRow);
                    // Commits the deletion and the addition together, leaving the new row
                    // Unchanged like the rest of the cache.
                    this.CacheTable.AcceptChanges();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Failed to update the customer card in the cache with the card record ID: {0}", cardRecordID), ex);
            }
        }

        /// <summary>
        /// Returns the card's CardIdentification string or its CreditHold bool, chosen by the
        /// mapping's MyobSourceFieldName. Any other field name, or a card not in the cache, gives
        /// an empty string. For example, OnHold on a card whose OnHold column is Y returns true.
        /// </summary>
        public object GetAggregateValue(int cardRecordID, ActProcessorMapping mapping)
        {
            MyobCacheCustomerCard card = this.GetCard(cardRecordID);
            if (card != null)
            {
                if (mapping.MyobSourceFieldName == "CardIdentification")
                {
                    return card.CardIdentification;
                }
                else if (mapping.MyobSourceFieldName == "OnHold")
                {
                    return card.CreditHold;
                }
            }

            return "";
        }

        /// <summary>
        /// One row that fails to convert aborts the whole list. The failure is logged, then
        /// rethrown wrapped.
        /// </summary>
        public List<MyobCacheCustomerCard> GetAllCards()
        {
            try
            {
                List<MyobCacheCustomerCard> customers = new List<MyobCacheCustomerCard>();

                foreach (DataRow row in this.CacheTable.Rows)
                {
                    customers.Add(this.BuildCardFromRow(row));
                }

                return customers;
            }
            catch (Exception ex)
            {
                ServerLogging.LogEvent("GetAllCards: Failed to return all the MYOB cards from the cache", ex);
                throw new Exception("GetAllCards: Failed to return all the MYOB cards from the cache", ex);
            }
        }

        /// <summary>
        /// Walks the rows like GetAllCards but builds the smaller MyobCacheCardLite from four
        /// values per row.
        /// </summary>
        public List<MyobCacheCardLite> GetAllLiteCards()
        {
            try
            {
                List<MyobCacheCardLite> cards = new List<MyobCacheCardLite>();

                foreach (DataRow row in this.CacheTable.Rows)
                {
                    cards.Add(this.BuildLiteCardFromRow(row));
                }

                return cards;
            }
            catch (Exception ex)
            {
                ServerLogging.LogEvent("GetAllLiteCards: Failed to return all the MYOB cards from the cache", ex);
                throw new Exception("GetAllLiteCards: Failed to return all the MYOB cards from the cache", ex);
            }
        }

        public List<string> GetCardIDs(List<int> cardRecordIDs)
        {
            try
            {
                // Keeps rows whose CardRecordID is an int in the requested list and whose
                // CardIdentification is a string other than *None. Card IDs come back in cache
                // order, not input order. Requested IDs with no row are skipped, and repeats add
                // nothing. For input 5 and 9, where card 5 has CUS001 and card 9 has *None, the
                // result is just CUS001.
                var cardIDs = this.CacheTable.Rows.Cast<DataRow>().Where(card => (card["CardRecordID"] != null && card["CardRecordID"] != DBNull.Value && card["CardRecordID"] is int && cardRecordIDs.Contains((int) card["CardRecordID"]) && card["CardIdentification"] != null && card["CardIdentification"] != DBNull.Value && card["CardIdentification"] is string && (string) card["CardIdentification"] != "*None")).Select(card => (string) card["CardIdentification"]);

                return cardIDs.ToList();
            }
            catch (Exception ex)
            {
                ServerLogging.LogEvent("Failed to convert the list of card record IDs to card IDs based on the current Customer Cards cache", ex);
                throw new Exception("Failed to convert the list of card record IDs to card IDs based on the current Customer Cards cache", ex);
            }
        }

        public int? GetCardRecordID(string cardID)
        {
            try
            {
                // Compares the card ID with CardIdentification ignoring case under the current
                // culture, so cus001 finds CUS001. Rows whose two values are missing or of another
                // type are skipped.
                var customerRecordID = this.CacheTable.Rows.Cast<DataRow>().Where(card => (card["CardRecordID"] != null && card["CardRecordID"] != DBNull.Value && card["CardRecordID"] is int && card["CardIdentification"] != null && card["CardIdentification"] != DBNull.Value && card["CardIdentification"] is string && ((string) card["CardIdentification"]).Equals(cardID, StringComparison.CurrentCultureIgnoreCase))).Select(card => (int)card["CardRecordID"]);
                // The query is deferred. Any runs it to test for a match, and FirstOrDefault runs
                // it again to take the first match in cache order. No match returns null.
                if (customerRecordID != null && customerRecordID.Any())
                {
                    return customerRecordID.FirstOrDefault();
                }
                return null;
            }
            catch (Exception ex)
            {
                ServerLogging.LogEvent("Failed to get the card record ID from the card ID provided (" + cardID + ") from the customer cards cache", ex);
                throw new Exception("Failed to get the card record ID from the card ID provided (" + cardID + ") from the customer cards cache", ex);
            }
        }

        /// <summary>
        /// The first eight columns read here are cast directly, so each must be present and of that
        /// exact type or the cast throws. The terms columns further down are optional and keep the
        /// card's defaults when DBNull.
        /// </summary>
        private MyobCacheCustomerCard BuildCardFromRow(DataRow cardRow)
        {
            MyobCacheCustomerCard newCard = new MyobCacheCustomerCard();
            
            newCard.CardRecordID = (int) cardRow["CardRecordID"];
            newCard.CardIdentification = (string)cardRow["CardIdentification"];
            newCard.Name = (string)cardRow["Name"];

            newCard.CurrencyID = (int)cardRow["CurrencyID"];
            newCard.CreditLimitAmount = (double)cardRow["CreditLimit"];
            string onHold = (string)cardRow["OnHold"];
            // Only the exact value Y sets the flag; N, lower-case y or any other text gives false.
            if (onHold == "Y")
            {
                newCard.CreditHold = true;
            }
            else
            {
                newCard.CreditHold = false;
            }

            string isIndividual = (string)cardRow["IsIndividual"];
            if (isIndividual == "Y")
            {
                newCard.IsIndividual = true;
            }
            else
            {
                newCard.IsIndividual = false;
            }

            newCard.AccountBalanceAmount = (double)cardRow["CurrentBalance"];

            if (cardRow["Description"] != DBNull.Value)
            {
                newCard.TermsDescription = (string)cardRow["Description"];
            }

            if (cardRow["TermsOfPaymentID"] != DBNull.Value)
            {
                newCard.TermsOfPayment = (string) cardRow["TermsOfPaymentID"];
            }

            if (cardRow["BalanceDueDays"] != DBNull.Value)
            {
                // The value goes through its text form, so 30 becomes "30" and then 30. Text that
                // is not a whole number leaves BalanceDueDays unset.
                string balanceDueDaysString = cardRow["BalanceDueDays"].ToString();
                int balanceDueDaysInt = 0;
                if (int.TryParse(balanceDueDaysString, out balanceDueDaysInt))
                {
                    newCard.BalanceDueDays = balanceDueDaysInt;
                }
            }

            if (cardRow["BalanceDueDate"] != DBNull.Value)
            {
                // Follows the same rule as BalanceDueDays: the value is kept only when its text
                // parses as an int.
                string balanceDueDateString = cardRow["BalanceDueDate"].ToString();
                int balanceDueDateInt = 0;
                if (int.TryParse(balanceDueDateString, out balanceDueDateInt))
                {
                    newCard.BalanceDueDate = balanceDueDateInt;
                }
            }

            return newCard;
        }

        private MyobCacheCardLite BuildLiteCardFromRow(DataRow cardRow)
        {
            // CardTypeID is fixed to C for every card from this cache. The same non-null casts
            // apply to the three columns read.
            return new MyobCacheCardLite
            {
                CardRecordID = (int) cardRow["CardRecordID"],
                CardTypeID = "C",
                CardIdentification = (string)cardRow["CardIdentification"],
                Name = (string)cardRow["Name"]
            };
        }
    }
}
