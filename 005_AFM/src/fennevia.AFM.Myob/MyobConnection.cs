/*
 * Wraps one ODBC connection to an accounting data file, runs queries and statements through it,
 * and turns driver errors into readable messages. The constructor copies settings from
 * ConfigHelper. GetConnectionString turns those settings into a driver-specific string, and
 * Connect opens the connection and stores it in CurrentConnection, which every other method
 * shares. ExecuteSQL, ExecuteSQLViaReader and InsertSQL connect lazily when no connection is
 * stored, but only InsertSQL closes a connection it opened itself, so after the query methods the
 * caller must call Disconnect. TestConnection counts rows in a fixed list of tables and
 * disconnects in a finally block, and driver errors raised during statements pass through
 * GetADONETError, which looks up a description in the data file's own error tables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Data;

namespace fennevia.AFM.Myob
{
    public class MyobConnection
    {
        /// <summary>
        /// Holds the single open connection, or null when disconnected; Connect assigns it only
        /// after Open succeeds, and Disconnect clears it only after Close returns.
        /// </summary>
        private OdbcConnection CurrentConnection { get; set; }
        public string Driver { get; set; }
        public string ExecutablePath { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string WriteDatafilePath { get; set; }
        /// <summary>
        /// WriteDatafilePath is used by every connection string except the non-2011 read-only one,
        /// which is the only place ReadDatafilePath is used.
        /// </summary>
        public string ReadDatafilePath { get; set; }
        /// <summary>
        /// Exact name match on the configured driver, ignoring case; Driver must be non-null before
        /// anything reads this property, because Equals is called on it.
        /// </summary>
        private bool Is2011Connection { get { return this.Driver.Equals("MYOB_AccountRight_2011", StringComparison.CurrentCultureIgnoreCase); } }
        public MyobIdentifyMode IdentificationMode { get; private set; }
        public MyobAccessType AccessType { get; private set; }

        /// <summary>
        /// Passed as KEY= in the two non-2011 connection strings only.
        /// </summary>
        private string AccessKey
        {
            get
            {
                return "YOUR_MYOB_ODBC_ACCESS_KEY";
            }
        }

        /// <summary>
        /// Only the identification mode and access type come from the caller; the paths, driver and
        /// credentials are read from ConfigHelper once here, and the public setters can change them
        /// before Connect builds the connection string.
        /// </summary>
        public MyobConnection(MyobIdentifyMode identificationMode, MyobAccessType accessType)
        {
            this.AccessType = accessType;
            this.IdentificationMode = identificationMode;

            this.WriteDatafilePath = ConfigHelper.MyobWriteDatafilePath;
            this.ReadDatafilePath = ConfigHelper.MyobReadDatafilePath;
            // An empty read path falls back to the write path, so read-only connections open the
            // same file when no separate read file is configured.
            if (string.IsNullOrEmpty(ReadDatafilePath))
            {
                ReadDatafilePath = WriteDatafilePath;
            }
            this.ExecutablePath = ConfigHelper.MyobExecutablePath;
            this.Driver = ConfigHelper.MyobDriver;
            this.Username = ConfigHelper.MyobUsername;
            this.Password = ConfigHelper.MyobPassword;
        }

        /// <summary>
        /// Opening a second time is refused rather than replacing the stored connection; the query
        /// and insert methods in this class check CurrentConnection before calling this.
        /// </summary>
        public void Connect()
        {
            if (this.CurrentConnection != null)
            {
                throw new Exception("A connection is already open to MYOB");
            }

            try
            {
                string connectionString = GetConnectionString();
                OdbcConnection connection = new OdbcConnection(connectionString);
                try
                {
                    // If Open fails, the new object is disposed before rethrowing, and
                    // CurrentConnection is assigned only after success, so a failed attempt leaves
                    // the instance disconnected and Connect can be called again.
                    connection.Open();
                }
                catch
                {
                    connection.Dispose();
                    throw;
                }
                CurrentConnection = connection;
            }
            catch (OdbcException odex)
            {
                fennevia.AFM.Shared.ServerLogging.LogEvent("Failed to connect to MYOB", odex);
                // The first driver error message becomes the user-facing text; an exception that
                // carries no driver errors is rethrown as it is.
                if (odex.Errors != null && odex.Errors.Count > 0)
                {
                    throw new fennevia.AFM.Shared.UserException(odex.Errors[0].Message, odex);
                }
                else
                    throw odex;
            }
            catch (Exception ex)
            {
                // Any other failure, such as one while building the connection string or
                // decrypting the password, is logged and wrapped in a general exception.
                fennevia.AFM.Shared.ServerLogging.LogEvent("Failed to connect to MYOB", ex);
                throw new Exception("Failed to connect to MYOB", ex);
            }
        }

        /// <summary>
        /// Failures in Close are logged and swallowed so that this can run from finally blocks
        /// without replacing the original error; in that case CurrentConnection keeps its value.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                if (CurrentConnection != null)
                {
                    this.CurrentConnection.Close();
                    CurrentConnection = null;
                }
            }
            catch (Exception ex)
            {
                fennevia.AFM.Shared.ServerLogging.LogEvent("Failed to disconnect from MYOB. Continuing anyway.", ex);
            }
        }

        /// <summary>
        /// Builds one of four strings chosen by Is2011Connection and AccessType; any access type
        /// other than ReadWrite gets the read-only form.
        /// </summary>
        private string GetConnectionString()
        {
            // Translate MYOB Identify mode
            string myobIdentifyMode;
            switch (IdentificationMode)
            {
                case MyobIdentifyMode.IdentifyByCardID:
                    myobIdentifyMode = "CARD_ID";
                    break;
                case MyobIdentifyMode.IdentifyByCardName:
                    myobIdentifyMode = "CARD_NAME";
                    break;
                case MyobIdentifyMode.IdenitfyByRecordID:
                    myobIdentifyMode = "RECORD_ID";
                    break;
                // An unrecognised identification mode falls back to CARD_ID.
                default:
                    myobIdentifyMode = "CARD_ID";
                    break;
            }

            string decryptedPwd = "";
            // The stored password is decrypted with AFMSecurity.Decrypt only when one is
            // configured; otherwise nothing follows PWD= in the string.
            if (!string.IsNullOrEmpty(this.Password))
            {
                decryptedPwd = fennevia.AFM.Shared.AFMSecurity.Decrypt(this.Password, "");
            }

            if (Is2011Connection)
            {
                // The 2011 forms name a DSN instead of a driver and carry no KEY or executable
                // path; the read-only 2011 form also leaves out IDENTIFY_BY.
                switch (AccessType)
                {
                    case MyobAccessType.ReadWrite:
                        return string.Format("DSN=MYOB_AccountRight_2011;DATABASE={0};UID={1};PWD={2};ACCESS_TYPE=READ_WRITE;IDENTIFY_BY={3}", WriteDatafilePath, this.Username, decryptedPwd, myobIdentifyMode);
                    default:
                        return string.Format("DSN=MYOB_AccountRight_2011;DATABASE={0};UID={1};PWD={2};ACCESS_TYPE=READ;", WriteDatafilePath, this.Username, decryptedPwd);
                }

            }
            else
            {
                switch (this.AccessType)
                {
                    case MyobAccessType.ReadWrite:
                        // The doubled braces in the format produce literal braces, so a Driver of
                        // X gives DRIVER={X}; only this read-write form passes the executable
                        // path, the identification mode and the TCPIP network protocol.
                        return string.Format("DRIVER={{{0}}};DATABASE={1};TYPE=MYOB;UID={2};PWD={3};KEY={4};ACCESS_TYPE=READ_WRITE;HOST_EXE_PATH={5};DRIVER_COMPLETION=DRIVER_NOPROMPT;SQL_LOGIN_TIMEOUT=20;SUPPRESS_WARNINGS=TRUE;IDENTIFY_BY={6};NETWORK_PROTOCOL=TCPIP",
                            this.Driver, this.WriteDatafilePath, this.Username, decryptedPwd, this.AccessKey, this.ExecutablePath, myobIdentifyMode);
                    default:
                        // This read-only form sends no ACCESS_TYPE key and opens ReadDatafilePath
                        // rather than the write path.
                        return string.Format("DRIVER={{{0}}};DATABASE={1};TYPE=MYOB;UID={2};PWD={3};KEY={4};DRIVER_COMPLETION=DRIVER_NOPROMPT;SQL_LOGIN_TIMEOUT=20;SUPPRESS_WARNINGS=TRUE;",
                            this.Driver, this.ReadDatafilePath, this.Username, decryptedPwd, this.AccessKey);
                }
            }
        }

        /// <summary>
        /// Checks the connection by counting rows in each required table; the first table that
        /// cannot be read surfaces as the error from ExecuteSQL, and the finally block closes the
        /// connection that ExecuteSQL opened, whether the check passes or fails.
        /// </summary>
        public void TestConnection()
        {
            try
            {
                try
                {
                    // Test specific tables.
                    List<string> tablesToCheck = new List<string>() { "Accounts", 
                    "Activities", "CostCentres", "Currency", "Customers", "Employees", "Items", "Jobs", "Locations", "PaymentMethods", 
                    "ReferralSources", "SaleLines", "Sales", "ShippingMethods", "TaxCodes", "Terms", "TermsOfPayment"};
                    // The 2011 schema replaces CostCentres, Sales and SaleLines with the two
                    // invoice tables, leaving 16 tables to check instead of 17.
                    if (Is2011Connection)
                    {
                        // Tables required for 2011 connection
                        tablesToCheck.Remove("CostCentres");
                        tablesToCheck.Remove("Sales");
                        tablesToCheck.Remove("SaleLines");
                        tablesToCheck.Add("SalesInvoices");
                        tablesToCheck.Add("ServiceSaleInvoiceLines");
                    }

                    DataTable dt;
                    foreach (var tableName in tablesToCheck)
                    {
                        // Every count goes through ExecuteSQL, so the first query opens the
                        // connection and the rest reuse it.
                        dt = this.ExecuteSQL(string.Format("SELECT COUNT(*) FROM {0}", tableName));
                        if (dt == null)
                        {
                            throw new fennevia.AFM.Shared.UserException(string.Format("Failed to read data from the '{0}' table in MYOB", tableName));
                        }
                    }
                }
                catch (fennevia.AFM.Shared.UserException ex)
                {
                    // A UserException is logged and rethrown without wrapping so its message stays
                    // user-facing; any other exception is wrapped in a general one.
                    fennevia.AFM.Shared.ServerLogging.LogEvent("Failed to test the MYOB connection", ex);
                    throw ex;
                }
                catch (Exception ex)
                {
                    fennevia.AFM.Shared.ServerLogging.LogEvent("Failed to test the MYOB connection", ex);
                    throw new Exception("Failed to test the MYOB connection", ex);
                }
            }
            finally
            {
                Disconnect();
            }
        }

        /// <summary>
        /// Fills a DataTable through a data adapter on the stored connection, connecting first when
        /// none is open; the connection is left open afterwards for the caller to reuse or close
        /// with Disconnect.
        /// </summary>
        public DataTable ExecuteSQL(string sql)
        {
            try
            {
                if (CurrentConnection == null)
                {
                    Connect();
                }
                DataTable dt = new DataTable();
                OdbcDataAdapter da = new OdbcDataAdapter(sql, CurrentConnection);
                da.Fill(dt);
                fennevia.AFM.Shared.ServerLogging.LogTraceEvent(string.Format("-- Executed SQL -------------------------------------------------\n\n{0}", sql));
                return dt;
            }
            catch (fennevia.AFM.Shared.UserException)
            {
                // A UserException raised by Connect passes through unchanged instead of being
                // wrapped by the general handler below.
                throw;
            }
            catch (OdbcException odEx)
            {
                // GetADONETError turns the driver error into a description and may run a further
                // query on the same connection to do so.
                string errorDescription = GetADONETError(odEx, CurrentConnection);
                fennevia.AFM.Shared.ServerLogging.LogEvent(string.Format("Failed to execute the SQL: {0}. Error: {1}", sql, errorDescription), odEx);
                throw new fennevia.AFM.Shared.UserException(errorDescription, odEx);
            }
            catch (Exception ex)
            {
                fennevia.AFM.Shared.ServerLogging.LogEvent(string.Format("Failed to execute the SQL: {0}.", sql), ex);
                throw new Exception("Failed to execute the SQL", ex);
            }
        }

        /// <summary>
        /// Use this method to get a result set where there are duplicate column names
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public DataTable ExecuteSQLViaReader(string sql)
        {
            // Declared outside the try so the finally block can close the reader whether or not
            // copying it into a DataTable succeeds; the connection itself stays open.
            OdbcDataReader odRdr = null;
            try
            {
                if (CurrentConnection == null)
                {
                    Connect();
                }
                OdbcCommand cmd = new OdbcCommand(sql, CurrentConnection);
                odRdr = cmd.ExecuteReader();
                DataTable dt = this.GetDataTableFromDataReader(odRdr);
                fennevia.AFM.Shared.ServerLogging.LogTraceEvent(string.Format("-- Executed SQL (via reader) ------------------------------------\n\n{0}", sql));
                return dt;
            }
            catch (fennevia.AFM.Shared.UserException)
            {
                throw;
            }
            catch (OdbcException odEx)
            {
                string errorDescription = GetADONETError(odEx, CurrentConnection);
                fennevia.AFM.Shared.ServerLogging.LogEvent(string.Format("Failed to execute the SQL: {0}. Error: {1}", sql, errorDescription), odEx);
                throw new fennevia.AFM.Shared.UserException(errorDescription, odEx);
            }
            catch (Exception ex)
            {
                fennevia.AFM.Shared.ServerLogging.LogEvent(string.Format("Failed to execute the SQL: {0}.", sql), ex);
                throw new Exception("Failed to execute the SQL", ex);
            }
            finally
            {
                if (odRdr != null)
                {
                    odRdr.Close();
                }
            }
        }

        /// <summary>
        /// Builds the columns from the reader's schema table, then copies each row by position, so
        /// column i of the result holds field i of the reader. When the reader returns no schema
        /// table, the result is an empty table with no columns and no rows are read.
        /// </summary>
        public DataTable GetDataTableFromDataReader(OdbcDataReader dr)
        {
            DataTable schemaTable = dr.GetSchemaTable();
            DataTable resultTable = new DataTable();
            // Stores all the Column Objects
            ArrayList columnList = new ArrayList();
            if (schemaTable != null)
            {
                String columnName;
                DataColumn column;
                foreach (DataRow drow in schemaTable.Rows)
                {
                    columnName = Convert.ToString(drow["columnName"]);
                    // Repeated names get the lowest free number as a suffix: three columns named
                    // Total become Total, Total1 and Total2, because the third one tries Total and
                    // Total1 before finding Total2 free.
                    for (int suffix = 1; resultTable.Columns.Contains(columnName); suffix++)
                        columnName = Convert.ToString(drow["columnName"]) + suffix;
                    column = new DataColumn(columnName, (Type)(drow["DataType"]));
                    // Constraints are copied from the schema, so a row that repeats a value in a
                    // unique column or puts a null in a non-nullable column makes Rows.Add throw.
                    column.Unique = (bool)drow["IsUnique"];
                    column.AllowDBNull = (bool)drow["AllowDBNull"];
                    column.AutoIncrement = (bool)drow["IsAutoIncrement"];

                    columnList.Add(column);
                    resultTable.Columns.Add(column);
                }
                DataRow dataRow;
                int count;
                // Read rows from DataReader and populate the DataTable
                while (dr.Read())
                {
                    dataRow = resultTable.NewRow();
                    for (count = 0; count < columnList.Count; count++)
                    {
                        dataRow[((DataColumn)columnList[count])] = dr[count];
                    }
                    resultTable.Rows.Add(dataRow);
                }
            }
            return resultTable;
        }

        /// <summary>
        /// Runs one statement inside its own transaction, committing on success and rolling back
        /// when executing or committing throws.
        /// </summary>
        public void InsertSQL(string sql)
        {
            // Records whether this call opened the connection, so that only a connection opened
            // here is closed afterwards; a connection that was already open is left open for the
            // caller.
            bool temporaryConnection = false;
            try
            {
                if (CurrentConnection == null)
                {
                    temporaryConnection = true;
                    Connect();
                }
                OdbcCommand odComm = CurrentConnection.CreateCommand();
                OdbcTransaction transaction = CurrentConnection.BeginTransaction();
                try
                {
                    odComm.Transaction = transaction;
                    odComm.CommandText = sql;
                    odComm.ExecuteNonQuery();
                    transaction.Commit();
                    fennevia.AFM.Shared.ServerLogging.LogTraceEvent(string.Format("-- Inserted SQL -------------------------------------------------\n\n{0}", sql));
                }
                catch (OdbcException odEx)
                {
                    // The rollback runs before the error lookup, so GetADONETError queries the
                    // connection after the transaction has ended.
                    transaction.Rollback();
                    string errorDescription = GetADONETError(odEx, CurrentConnection);
                    fennevia.AFM.Shared.ServerLogging.LogEvent(string.Format("Failed to insert the SQL: {0}. Error: {1}", sql, errorDescription), odEx);
                    throw new fennevia.AFM.Shared.UserException(errorDescription, odEx);
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    fennevia.AFM.Shared.ServerLogging.LogEvent(string.Format("Failed to insert the SQL: {0}.", sql), ex);
                    throw new Exception("Failed to insert the SQL", ex);
                }
                finally
                {
                    // This finally runs after the commit or rollback, so a temporary connection is
                    // closed only once the transaction is finished.
                    if (temporaryConnection)
                    {
                        Disconnect();
                    }
                }
            }
            catch (fennevia.AFM.Shared.UserException)
            {
                // A UserException from the inner handlers or from Connect keeps its message; other
                // failures, such as in Connect or BeginTransaction, are wrapped again with the SQL
                // text.
                throw;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Failed to insert the SQL: {0}", sql), ex);
            }
        }

        /// <summary>
        /// Turns a driver exception into text. It takes the native number from the error whose
        /// message ends with "Transaction rollback", picks a lookup table by the range of that
        /// number, and appends the matching Description to a prefix. With no such error the number
        /// stays 0 and the first driver message is returned, and an exception with no errors at all
        /// gives an empty result.
        /// </summary>
        private string GetADONETError(OdbcException odbcEx, OdbcConnection conDataFile)
        {
            // custom error parser for Odbc errors
            string Detail;
            long ReturnCode = 0;
            string s = "";

            if (odbcEx.Errors.Count < 1)
                return s;

            // Look for the native error number of the rolled back transaction
            // in the standard Odbc exception.
            foreach (OdbcError myErr in odbcEx.Errors)
            {
                s = myErr.Message;
                if (s.EndsWith("Transaction rollback"))
                {
                    ReturnCode = myErr.NativeError;
                    break;
                }
            }
            // Native numbers from 10000 to 19999 are errors offset by 10000, from 1 to 9999
            // warnings used as they are, and 20000 or more internal errors matched on the full
            // number; for example 10042 gives the prefix "Error: 10042 " and looks up
            // ImportErrorID 42.
            if (ReturnCode >= 10000 & ReturnCode < 20000)
            {
                s = "Error: " + ReturnCode.ToString() + " ";
                ReturnCode = ReturnCode - 10000;
                Detail = "Select Description from ImportErrors where ImportErrorID = " + ReturnCode.ToString();
            }
            else if (ReturnCode >= 1 & ReturnCode < 10000)
            {
                // these are warnings
                Detail = "Select Description from ImportWarnings where ImportWarningID = " + ReturnCode.ToString();
                s = "Warning: " + ReturnCode.ToString() + " ";
            }
            else if (ReturnCode >= 20000)
            {
                Detail = "Select Description from InternalODBCErrors where NativeErrorNumber = " + ReturnCode.ToString();
                s = ReturnCode.ToString() + " ";
            }
            else
            {
                // fall back to the first standard error message.
                foreach (OdbcError myErr in odbcEx.Errors)
                {
                    // Reached for a number of 0 or below, which includes the case where no
                    // rollback message was found; only the first error's message is taken.
                    s = myErr.Message;
                    break;
                }
                return s;
            }

            // The lookup runs on the connection passed in, and any failure here is returned as
            // text rather than thrown, so this method raises no second exception from the lookup.
            try
            {
                // set up the query
                OdbcDataAdapter da = new OdbcDataAdapter(Detail, conDataFile);

                // create the dataset
                DataSet objds = new DataSet();

                // fill the dataset
                da.Fill(objds, "ImportWarnings");

                // get description
                foreach (DataRow dr in objds.Tables["ImportWarnings"].Rows)
                {
                    // "ImportWarnings" is only the DataSet table name and is used for all three
                    // lookups; only non-empty string descriptions are appended, and several rows
                    // are joined with no separator.
                    object tempData = dr["Description"];

                    if (tempData != null && tempData != DBNull.Value && tempData is string && String.IsNullOrEmpty((string)tempData) == false)
                    {
                        s += (string)tempData;
                    }
                }

                return s;
            }
            catch (Exception ex)
            {
                return "Failed to get the detailed MYOB error description. Error: " + ex.Message;
            }

        }
    }

}
