using System;
using System.Data;
using System.Data.Odbc;

namespace fennevia.AFM.Myob
{
    /// <summary>
    /// Defines a set base functionality for classes that make use of/implement a data cache for a particular MYOB table
    /// </summary>
    public interface ITableCache
    {
        DataTable CacheTable { get; }
        /// <summary>
        /// SupplierCardsCache appends a WHERE clause to this text, so it must end without one.
        /// </summary>
        String CacheSQL { get; }
        void Refresh(MyobConnection connection);
    }
}
