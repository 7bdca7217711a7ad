/*
 * Typed column readers for DataRow that turn null or DBNull into default(T) or a null nullable
 * instead of failing on the cast.
 */
using System;
using System.Data;

namespace fennevia.AFM.Shared
{
    public class DataHelper
    {
        public static T RowValue<T>(DataRow row, string columnName)
        {
            Object result = row[columnName];
            if (result == null || (result == DBNull.Value))
            {
                return default(T);
            }
            // Unboxing cast: the stored type must match T exactly, so an Int32 column read as long
            // throws InvalidCastException.
            return (T)row[columnName];
        }

        public static T? RowValueOrNull<T>(DataRow row, string columnName) where T : struct
        {
            Object result = row[columnName];
            if (result == null || (result == DBNull.Value))
            {
                return null;
            }
            return (T?)row[columnName];
        }
    }
}
