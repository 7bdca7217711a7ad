/*
 * Base class for caches that hold one query result in a DataTable. Subclasses supply CacheSQL.
 * Refresh replaces the table with the result of running that SQL on a connection. The lookup
 * methods then search the current table by an ID column. Until Refresh succeeds the table is
 * empty, so the lookups return null or empty lists and GetFieldData throws. Is2011Connection is
 * fixed at construction, which lets a subclass choose its query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Collections;
using fennevia.AFM.Shared;

namespace fennevia.AFM.Myob
{
	public abstract class TableCache : ITableCache
	{
		DataTable m_cacheTable;
        protected readonly bool Is2011Connection;
        public abstract String CacheSQL { get; }

        public TableCache(bool is2011Connection)
		{
			m_cacheTable = new DataTable();
            Is2011Connection = is2011Connection;
        }

        /// <summary>
        /// The setter swaps the whole table. Rows or lists taken from the old table keep the old
        /// data.
        /// </summary>
        public DataTable CacheTable
        {
            get
            {
                return m_cacheTable;
            }
            set
            {
                m_cacheTable = value;
            }
        }

        public DataRow GetRowUsingID(int id, String idFieldName)
        {
            try
            {
                // Rows whose ID column is DBNull or is not a boxed int are skipped, so an ID
                // column of another numeric type never matches. Returns the first match in table
                // order, or null. An unknown column name throws, wrapped with the ID.
                return (from DataRow dr in CacheTable.Rows
                        where (!DBNull.Value.Equals(dr[idFieldName])) && (dr[idFieldName] is int) && ((int)dr[idFieldName]) == id
                        select dr).FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Failed to find the row in the cache for ID: {0}", id), ex);
            }
        }

        /// <summary>
        /// Uses the same filter as the single-row version but returns every match. The list is
        /// empty when nothing matches.
        /// </summary>
        public List<DataRow> GetRowsUsingID(int id, String idFieldName)
        {
            try
            {
                IEnumerable<DataRow> rows = from DataRow dr in CacheTable.Rows
                                            where (!DBNull.Value.Equals(dr[idFieldName])) && (dr[idFieldName] is int) && ((int)dr[idFieldName]) == id
                                            select dr;

                return rows.ToList<DataRow>();
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Failed to find the rows in the cache for ID: {0}", id), ex);
            }
        }

        public DataRow GetRowUsingID(String id, String idFieldName)
        {
            try
            {
                // Compares with ordinal string equality, so "abc" does not match "ABC". Non-string
                // column values are skipped.
                return (from DataRow dr in CacheTable.Rows
                        where (!DBNull.Value.Equals(dr[idFieldName])) && (dr[idFieldName] is String) && ((String)dr[idFieldName]) == id
                        select dr).FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Failed to find the row in the cache for ID: {0}", id), ex);
            }
        }

        public List<DataRow> GetRowsUsingID(String id, String idFieldName)
        {
            try
            {
                IEnumerable<DataRow> rows = from DataRow dr in CacheTable.Rows
                                            where (!DBNull.Value.Equals(dr[idFieldName])) && (dr[idFieldName] is String) && ((String)dr[idFieldName]) == id
                                            select dr;

                return rows.ToList<DataRow>();
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Failed to find the rows in the cache for ID: {0}", id), ex);
            }
        }

        public object GetFieldData(object id, String idFieldName, String fieldName)
		{
            DataRow[] rows = null;

            try
            {
                if (id is String)
                {
                    // Builds a DataTable.Select filter. Single quotes in a string ID are doubled,
                    // so O'Neil becomes 'O''Neil'. Other ID types are written with their ToString
                    // form, for example AccountID=42.
                    rows = CacheTable.Select(String.Format("{0}='{1}'", idFieldName, ((String)id).Replace("'", "''")));
                }
                else
                {
                    rows = CacheTable.Select(String.Format("{0}={1}", idFieldName, id));
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("GetFieldData: Failed to get the field data for key column: {0}, key value: {1}, field name: {2}", idFieldName, id, fieldName), ex);
            }

			// Exactly one matching row is required. Zero or several matches throw an exception
			// that includes the count. The value returned can be DBNull.
			if(rows.Length == 1)
			{
                DataRow row = rows[0];
                return row[fieldName];
			}
            else
            {
                throw new Exception(String.Format("GetFieldData: {0} results were returned for {1} = {2}. Expected 1.",
                                                  rows.Length, idFieldName, id));
			}
		}

        /// <summary>
        /// A null connection throws before anything else. The table reference is replaced only when
        /// the query returns, so a failed refresh leaves the previous table in place.
        /// </summary>
        public void Refresh(MyobConnection connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            try
            {
                lock (CacheTable)
                {
                    CacheTable = connection.ExecuteSQLViaReader(CacheSQL);
                }
            }
            catch (UserException ex)
            {
                // UserException is passed through without wrapping. Any other failure is wrapped
                // with a generic refresh message.
                throw ex;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to refresh the table cache using the cache SQL", ex);
            }
        }
    }
}
