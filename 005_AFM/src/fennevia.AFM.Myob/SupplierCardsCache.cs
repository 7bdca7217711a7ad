/*
 * Keeps an in-memory table of MYOB supplier cards, each joined with its payment terms, and turns
 * its rows into supplier card objects. Lookups by card ID or record ID, the list methods and the
 * ID conversion all read the cached rows. UpdateCard is the one method here that queries MYOB: it
 * re-reads one card through the cache query and swaps its row in the table. Failures are rethrown
 * wrapped with the ID or action involved, and the list and conversion methods also log them before
 * rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using fennevia.AFM.Shared;

namespace fennevia.AFM.Myob
{
   public class SupplierCardsCache :TableCache
    {
       public SupplierCardsCache(bool is2011Connection) : base(is2011Connection)
       {

       }

        /// <summary>
        /// The query has no WHERE or ORDER BY clause, which lets UpdateCard append a WHERE clause
        /// directly. The inner joins leave out any supplier that has no matching Terms or
        /// TermsOfPayment row.
        /// </summary>
        public override string CacheSQL
        {
            get 
            {
                return @"SELECT Suppliers.CardRecordID, Suppliers.Name, Terms.TermsOfPaymentID, Terms.BalanceDueDays, Terms.BalanceDueDate, TermsOfPayment.Description, Suppliers.CardIdentification, Suppliers.CurrencyID, Suppliers.CreditLimit, Suppliers.CurrentBalance, Suppliers.IsIndividual FROM (Suppliers INNER JOIN Terms ON Suppliers.TermsID = Terms.TermsID) INNER JOIN TermsOfPayment ON Terms.TermsOfPaymentID = TermsOfPayment.TermsOfPaymentID";
            }
        }

        #region Get Methods

        /// <summary>
        /// Finds the cached row whose CardIdentification matches and returns null when none does.
        /// Any failure, including a bad column value while the card is built, is wrapped in an
        /// exception that names the card ID.
        /// </summary>
        public Shared.MyobCacheSupplierCard GetCard(string cardIdentification)
        {
            try
            {
                DataRow cardRow = GetRowUsingID(cardIdentification, "CardIdentification");
                if (cardRow != null)
                    return BuildCardFromRow(cardRow);
                else
                    return null;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Failed to search for the MYOB supplier card with the card ID: {0}", cardIdentification), ex);
            }
        }

        /// <summary>
        /// Works the same way as the string overload but matches on CardRecordID. GetAggregateValue
        /// relies on its null result when a card is missing.
        /// </summary>
        public Shared.MyobCacheSupplierCard GetCard(int cardRecordID)
        {
            try
            {
                DataRow cardRow = GetRowUsingID(cardRecordID, "CardRecordID");
                if (cardRow != null)
                    return BuildCardFromRow(cardRow);
                else
                    return null;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Failed to search for the MYOB supplier card with the card record ID: {0}", cardRecordID), ex);
            }
        }

        #endregion

        #region Update Methods

        /// <summary>
        /// Re-reads a single supplier from MYOB and replaces its cached row, or adds the row if the
        /// card was not cached yet. When MYOB returns no row, the cache is left as it was.
        /// </summary>
        public void UpdateCard(MyobConnection connection, int cardRecordID)
        {
            try
            {
                // For record 42 this runs the cache query followed by WHERE Suppliers.CardRecordID
                // = 42, so the result has the same columns as the cached rows.
                String sql = String.Format("{0} WHERE Suppliers.CardRecordID = {1}", CacheSQL, cardRecordID);
                DataTable dt = connection.ExecuteSQL(sql);
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)//card should only ever be returned
                {
                    // Only the first returned row is used.
                    DataRow newCardRow = dt.Rows[0];
                    DataRow oldCardRow = GetRowUsingID(cardRecordID, "CardRecordID");
                    if (oldCardRow != null)//if the old card cannot be found, then it is a new card
                    {
                        // Delete only marks the row; the row leaves the table at AcceptChanges
                        // below, after the new row has been added.
                        oldCardRow.Delete();//delete the old card row
                    }
                    //copy over the card from the new row
                    DataRow row = CacheTable.NewRow();
                    // Each column is copied by name, so the cache table must hold every column the
                    // cache query selects, and a column added to CacheSQL needs a matching line
                    // here.
                    row["CardRecordID"] = newCardRow["CardRecordID"];
                    row["Name"] = newCardRow["Name"];
                    row["TermsOfPaymentID"] = newCardRow["TermsOfPaymentID"];
                    row["BalanceDueDays"] = newCardRow["BalanceDueDays"];
                    row["BalanceDueDate"] = newCardRow["BalanceDueDate"];
                    row["Description"] = newCardRow["Description"];
                    row["CardIdentification"] = newCardRow["CardIdentification"];
                    row["CurrencyID"] = newCardRow["CurrencyID"];
                    row["CreditLimit"] = newCardRow["CreditLimit"];
                    row["CurrentBalance"] = newCardRow["CurrentBalance"];
                    row["IsIndividual"] = newCardRow["IsIndividual"];
                    CacheTable.Rows.Add(row);
                    // Commits the pending delete and add, so the old row is physically removed and
                    // the new row counts as an ordinary unchanged row.
                    CacheTable.AcceptChanges();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Failed to update the supplier card in the cache with the card record ID: {0}", cardRecordID), ex);
            }
        }

        #endregion

        #region Aggregate Methods

        /// <summary>
        /// Returns the CardIdentification of the card with this record ID, or an empty string when
        /// that card is not in the cache.
        /// </summary>
        public Object GetAggregateValue(int cardRecordID, ActProcessorMapping mapping)
        {
            Shared.MyobCacheSupplierCard card = GetCard(cardRecordID);
            if (card != null)
                return card.CardIdentification;
            else
                return "";
        }

        #endregion

        #region List Methods

        /// <summary>
        /// Returns one supplier card per cached row, in table order. A row that cannot be built
        /// stops the whole list, and the failure is logged and rethrown.
        /// </summary>
        public List<Shared.MyobCacheSupplierCard> GetAllCards()
        {
            try
            {
                List<Shared.MyobCacheSupplierCard> toReturn = new List<Shared.MyobCacheSupplierCard>();
                foreach (DataRow row in CacheTable.Rows)
                {
                    toReturn.Add(BuildCardFromRow(row));
                }
                return toReturn;
            }
            catch (Exception ex)
            {
                ServerLogging.LogEvent("GetAllCards: Failed to return all the MYOB supplier cards from the cache", ex);
                throw new Exception("GetAllCards: Failed to return all the MYOB supplier cards from the cache", ex);
            }
        }

        /// <summary>
        /// A lighter form of GetAllCards that carries only the record ID, card ID, name and a fixed
        /// supplier type; failures are handled the same way.
        /// </summary>
        public List<Shared.MyobCacheCardLite> GetAllLiteCards()
        {
            try
            {
                List<Shared.MyobCacheCardLite> toReturn = new List<Shared.MyobCacheCardLite>();
                foreach (DataRow row in CacheTable.Rows)
                {
                    toReturn.Add(BuildLiteCardFromRow(row));
                }
                return toReturn;
            }
            catch (Exception ex)
            {
                ServerLogging.LogEvent("GetAllLiteCards: Failed to return all the MYOB supplier cards from the cache", ex);
                throw new Exception("GetAllLiteCards: Failed to return all the MYOB supplier cards from the cache", ex);
            }
        }

        #endregion

        #region List Manipulation

        /// <summary>
        /// Maps record IDs to card IDs through the cache. Rows with a missing or non-int record ID,
        /// a missing or non-string card ID, or the card ID *None are skipped rather than failing.
        /// Results follow the cache row order, not the order of cardRecordIDs, and an ID with no
        /// matching row adds nothing, so an empty input gives an empty list.
        /// </summary>
        public List<String> GetCardIDs(List<int> cardRecordIDs)
        {
            try
            {
                //from all the cards in the cache that match the card record IDs supplied and do not have a *None card identification, return the card identification for each card
                IEnumerable<String> query = from card in CacheTable.Rows.Cast<DataRow>()
                                            where card["CardRecordID"] != null && card["CardRecordID"] != DBNull.Value && card["CardRecordID"] is int && cardRecordIDs.Contains((int)card["CardRecordID"])
                                                  && card["CardIdentification"] != null && card["CardIdentification"] != DBNull.Value && card["CardIdentification"] is String && (String)card["CardIdentification"] != "*None"
                                            select (String)card["CardIdentification"];
                // ToList runs the deferred query here, inside the try block, so a failure during
                // the scan is logged and wrapped.
                return query.ToList<String>();
            }
            catch (Exception ex)
            {
                Shared.ServerLogging.LogEvent("Failed to convert the list of card record IDs to card IDs based on the current Supplier Cards cache", ex);
                throw new Exception("Failed to convert the list of card record IDs to card IDs based on the current Supplier Cards cache", ex);
            }
        }

        #endregion

        #region Card Builders
        /// <summary>
        /// The required columns are unboxed directly, so a null or differently typed value in any
        /// of them throws an InvalidCastException, which the calling methods wrap.
        /// </summary>
        private Shared.MyobCacheSupplierCard BuildCardFromRow(DataRow cardRow)
        {
            Shared.MyobCacheSupplierCard card = new Shared.MyobCacheSupplierCard();
            card.CardRecordID = (int)cardRow["CardRecordID"];
            card.CardIdentification = (String)cardRow["CardIdentification"];
            card.Name = (String)cardRow["Name"];
            card.CurrencyID = (int)cardRow["CurrencyID"];
            card.CreditLimitAmount = (double)cardRow["CreditLimit"];
            String isIndividual = (String)cardRow["IsIndividual"];
            // Only the exact value Y marks an individual; any other string, such as N or y, gives
            // false.
            if (isIndividual == "Y")
                card.IsIndividual = true;
            else
                card.IsIndividual = false;
            card.AccountBalanceAmount = (double)cardRow["CurrentBalance"];
            // Description and TermsOfPaymentID may be null in the row, and in that case they are
            // left unset on the card.
            if (cardRow["Description"] != DBNull.Value)
                card.TermsDescription = (String)cardRow["Description"];
            if (cardRow["TermsOfPaymentID"] != DBNull.Value)
                card.TermsOfPayment = (String)cardRow["TermsOfPaymentID"];


            if (cardRow["BalanceDueDays"] != DBNull.Value)
            {
                // The value goes through ToString and TryParse rather than a cast, so the column's
                // type does not matter. A value that does not parse as an integer, such as 1.5,
                // leaves BalanceDueDays unset.
                String valueToParse = cardRow["BalanceDueDays"].ToString();
                int parseValue = 0;
                if (Int32.TryParse(valueToParse, out parseValue))
                {
                    card.BalanceDueDays = parseValue;
                }
            }

            // Handled the same way as BalanceDueDays, with the same rule for values that do not
            // parse.
            if (cardRow["BalanceDueDate"] != DBNull.Value)
            {
                String valueToParse = cardRow["BalanceDueDate"].ToString();
                int parseValue = 0;
                if (Int32.TryParse(valueToParse, out parseValue))
                {
                    card.BalanceDueDate = parseValue;
                }
            }
            

            return card;
        }


        private Shared.MyobCacheCardLite BuildLiteCardFromRow(DataRow cardRow)
        {
            Shared.MyobCacheCardLite card = new Shared.MyobCacheCardLite();
            card.CardRecordID = (int)cardRow["CardRecordID"];
            // Set to S for every lite card built from this cache.
            card.CardTypeID = "S";
            card.CardIdentification = (String)cardRow["CardIdentification"];
            card.Name = (String)cardRow["Name"];
            return card;
        }

        #endregion
   }
}
