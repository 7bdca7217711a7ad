/*
 * Builds INSERT statement text by hand and reads DataRow columns leniently. GetInsertSQL writes
 * the column list from dictionary keys and asks GetValuesSQL to render the matching values as SQL
 * literals, chosen by each value's runtime type. Columns and values line up only through the
 * enumeration order of the same dictionaries, so every item dictionary must have the first item's
 * keys in the same order. The GetRowValue overloads turn DBNull and read failures into an empty
 * string, null or default(T) instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace fennevia.AFM.Myob
{
    class MyobSqlHelper
    {
        /// <summary>
        /// The general values are shared by every row and come first, with item values after them.
        /// For example, table Sales with general {A: 1} and one item {B: "x"} yields INSERT INTO
        /// Sales, then (A, B), then VALUES (1,'x'), each part on its own line. Any exception, such
        /// as a null generalValues, is rethrown wrapped with a fixed message.
        /// </summary>
        public static string GetInsertSQL(string tableName, Dictionary<string, object> generalValues, List<Dictionary<string, object>> itemValueList)
        {
            try
            {
                StringBuilder sqlStringBuilder = new StringBuilder();

                // return values defined to allow insert row SQL to be seperated by commas
                bool first = false;

                sqlStringBuilder.AppendLine(string.Format("INSERT INTO {0} ", tableName));
                sqlStringBuilder.Append("(");

                // Columns
                first = true;
                foreach (string columnName in generalValues.Keys)
                {
                    if (first == false)
                    {
                        sqlStringBuilder.Append(", ");
                    }

                    sqlStringBuilder.Append(columnName);
                    first = false;
                }
                if (itemValueList != null && itemValueList.Count > 0)
                {
                    // Only the first item names the item columns; later items supply values only,
                    // so their keys must match it in number and order.
                    foreach (string columnName in itemValueList[0].Keys)
                    {
                        if (first == false)
                        {
                            sqlStringBuilder.Append(", ");
                        }

                        sqlStringBuilder.Append(columnName);
                        first = false;
                    }
                }

                sqlStringBuilder.AppendLine(") ");
                sqlStringBuilder.Append("VALUES (");

                // Values
                if (itemValueList != null && itemValueList.Count > 1)
                {
                    // With two or more items, each item becomes its own parenthesised group inside
                    // the outer VALUES ( ... ). A group holds the general values, a comma and that
                    // item's values, and groups are separated by ", " and a line break.
                    first = true;
                    foreach (Dictionary<string, object> itemValueSet in itemValueList)
                    {
                        if (first == false)
                        {
                            sqlStringBuilder.Append(", ");
                        }
                        sqlStringBuilder.Append("(");
                        sqlStringBuilder.Append(GetValuesSQL(generalValues));
                        sqlStringBuilder.Append(",");
                        sqlStringBuilder.Append(GetValuesSQL(itemValueSet));
                        sqlStringBuilder.AppendLine(")");


                        first = false;
                    }
                }
                else
                {
                    // A single item is appended flat after the general values with no inner group.
                    // With a null or empty list, only the general values are written.
                    if (itemValueList != null && itemValueList.Count == 1)
                    {
                        sqlStringBuilder.Append(GetValuesSQL(generalValues));
                        sqlStringBuilder.Append(",");
                        sqlStringBuilder.Append(GetValuesSQL(itemValueList[0]));
                    }
                    else
                    {
                        sqlStringBuilder.Append(GetValuesSQL(generalValues));
                    }

                }
                sqlStringBuilder.Append(")");


                return sqlStringBuilder.ToString();
            }
            catch (Exception error)
            {
                throw new Exception("Failed to generate the insert SQL from the values provided", error);
            }
        }

        /// <summary>
        /// Renders the dictionary's values in enumeration order as a comma-separated list without
        /// spaces, ignoring the keys. An empty dictionary gives an empty string.
        /// </summary>
        public static string GetValuesSQL(Dictionary<string, object> values)
        {
            try
            {
                StringBuilder sqlStringBuilder = new StringBuilder();

                foreach (object value in values.Values)
                {
                    if (sqlStringBuilder.Length > 0)
                        sqlStringBuilder.Append(",");

                    if (value != null)
                    {
                        if (value is Boolean)
                        {
                            if ((bool)value)
                                sqlStringBuilder.Append("'Y'");
                            else
                                sqlStringBuilder.Append("'N'");
                        }
                        else if (value is DateTime)
                        {
                            DateTime dateValue = (DateTime)value;
                            // DateTime.MinValue means no date and is written as an empty quoted
                            // string, the same as null.
                            if (dateValue == DateTime.MinValue)
                            {
                                sqlStringBuilder.Append("''");
                            }
                            else
                            {
                                // Dates use the current culture's short date format; the
                                // day/month/year form is used only if that format yields an empty
                                // string.
                                string shortDateString = dateValue.ToShortDateString();
                                if (!string.IsNullOrEmpty(shortDateString))
                                {
                                    sqlStringBuilder.Append(string.Format("'{0}'", shortDateString));
                                }
                                else
                                {
                                    sqlStringBuilder.Append(string.Format("'{0}/{1}/{2}'", dateValue.Day, dateValue.Month, dateValue.Year));
                                }
                            }
                        }
                        else if (value is string || value is Char)
                        {
                            // Text is quoted and each single quote is doubled, so it's becomes
                            // 'it''s'.
                            sqlStringBuilder.Append(string.Format("'{0}'", value.ToString().Replace("'", "''")));
                        }
                        else
                        {
                            // Other types, such as numbers, are appended unquoted through their
                            // ToString in the current culture.
                            sqlStringBuilder.Append(value);
                        }
                    }
                    else
                    {
                        // Null becomes an empty quoted string rather than SQL NULL.
                        sqlStringBuilder.Append("''");
                    }
                }

                return sqlStringBuilder.ToString();
            }
            catch (Exception error)
            {
                throw new Exception("GetValuesSQL: Failed to get the SQL that represents the values provided", error);
            }
        }

        /// <summary>
        /// A string value is returned as is and other types through ToString. DBNull gives an empty
        /// string, and null is returned when reading the column throws, for example for an unknown
        /// column name.
        /// </summary>
        public static string GetRowValue(DataRow row, string columnName)
        {
            try
            {
                if (row[columnName] != DBNull.Value)
                {
                    if (row[columnName] is string)
                    {
                        return (string)row[columnName];
                    }

                    return row[columnName].ToString();
                }

                return "";
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// An unboxing cast needs the exact stored type, so asking for int from a column holding a
        /// long also lands in the catch and yields default(T), here 0. DBNull also gives
        /// default(T).
        /// </summary>
        public static T GetRowValue<T>(DataRow row, string columnName)
        {
            try
            {
                if (row[columnName] != DBNull.Value)
                {
                    return (T)row[columnName];
                }

                return default(T);
            }
            catch
            {
                return default(T);
            }
        }

    }
}
