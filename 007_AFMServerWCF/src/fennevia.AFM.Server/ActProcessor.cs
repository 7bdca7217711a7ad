/*
 * Runs the jobs that work against the ACT! contact database for the service: checking and creating
 * the required fields, testing the login, listing user logons and contact fields, writing
 * aggregate values from the MYOB cache into mapped contact fields, linking existing contacts to
 * cache cards by name, and importing unlinked cards as new contacts. Initialise must run first,
 * because it supplies the PAD file, credentials and mapping config that every logon and the sync
 * job depend on. Every method that calls Login tries to log off again in a finally block. Start,
 * LinkMatchingCards and ImportNewCards report progress into the shared LatestStatus object, and
 * GetProcessorStatus hands that object out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using fennevia.AFM.Shared;
using Act.Framework;
using System.ComponentModel;
using Act.Framework.Lookups;
using Act.Framework.Database;
using Act.Shared.Collections;
using Act.Framework.Contacts;
using Act.Framework.Companies;
using fennevia.AFM.Myob;
using Act.Framework.Phones;
using System.Diagnostics;

namespace fennevia.AFM.Server
{
    /// <summary>
    /// Holds the connection settings, the mapping config and the status object for one service
    /// instance. It keeps no framework between calls; each job opens and closes its own session.
    /// </summary>
    internal class ActProcessor
    {
        /// <summary>
        /// Owning service. It supplies the cache lookups (Sales, CustomerCards, SupplierCards,
        /// Employees and the card lists) and the mapping dictionary used by the sync, link and
        /// import jobs.
        /// </summary>
        AFMService Service { get; set; }

        string PADFilename { get; set; }
        string Username { get; set; }
        /// <summary>
        /// Kept in encrypted form and only decrypted inside Login, at logon time.
        /// </summary>
        string EncryptedPassword { get; set; }
        /// <summary>
        /// Re-entry guard for Start. It is set before the sync work begins and cleared in Start's
        /// finally block, so early returns and failures both release it. ForceStart reads it to
        /// refuse a second run.
        /// </summary>
        bool IsRunning { get; set; }
        /// <summary>
        /// Created in the constructor, so GetProcessorStatus has an object to return even before
        /// Initialise. Start, LinkMatchingCards and ImportNewCards each write their own part of it
        /// through separate update methods.
        /// </summary>
        AFMProcessorStatus LatestStatus { get; set; }
        /// <summary>
        /// Null until Initialise runs. Start and ValidateACTFields read its Mapping list.
        /// </summary>
        ActProcessorConfig ProcessorConfig { get; set; }

        /// <summary>
        /// Only stores the service and prepares the status object; credentials and config come
        /// later from Initialise.
        /// </summary>
        public ActProcessor(AFMService service)
        {
            Service = service;
            IsRunning = false;
            LatestStatus = new AFMProcessorStatus();
        }

        /// <summary>
        /// Must be called before any job that logs in or reads ProcessorConfig. A null or empty
        /// config XML yields a default ActProcessorConfig instead of leaving the field null.
        /// </summary>
        public void Initialise(string actPADFilename, string actUsername, string actPassword, string procConfigXML)
        {
            PADFilename = actPADFilename;
            Username = actUsername;
            EncryptedPassword = actPassword;

            if (!string.IsNullOrEmpty(procConfigXML))
                ProcessorConfig = ActProcessorConfig.LoadFromXML(procConfigXML);
            else
                ProcessorConfig = new ActProcessorConfig();
        }

        public AFMProcessorStatus GetProcessorStatus()
        {
            try
            {
                return LatestStatus;
            }
            catch (Exception ex)
            {
                ServerLogging.LogEvent("ActProcessor: Failed to retrieve the current processor status", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Creates a fresh ActFramework on every call and logs on with the stored credentials. On
        /// failure it logs and throws a wrapping exception that names the PAD file and user, so a
        /// framework is returned only after LogOn succeeded.
        /// </summary>
        ActFramework Login()
        {
            try
            {
                ActFramework framework = new ActFramework();

                // The decrypted password is passed straight to LogOn and is not stored on the
                // object.
                framework.LogOn(PADFilename, Username, AFMSecurity.Decrypt(EncryptedPassword, ""));

                return framework;
            }
            catch (Exception ex)
            {
                ServerLogging.LogEvent(string.Format("ActProcessor: Failed to login to the ACT! database ({0}) using the username {1}",
                                                        PADFilename, Username), ex);
                throw new Exception(string.Format("ActProcessor: Failed to login to the ACT! database ({0}) using the username {1}",
                                                        PADFilename, Username), ex);
            }
        }

        /// <summary>
        /// Errors from LogOff are logged and swallowed, so this cleanup, called from finally
        /// blocks, does not replace an exception that is already propagating.
        /// </summary>
        void Logout(ActFramework framework)
        {
            try
            {
                framework.LogOff();
                framework = null;
            }
            catch (Exception ex)
            {
                ServerLogging.LogEvent("ActProcessor: Failed to logout of the ACT! database", ex);
            }
        }

        /// <summary>
        /// Writes aggregate values from the cache into mapped contact fields, for contacts whose
        /// 'MYOB Customer Card ID' holds a non-zero int. The order is: skip if already running,
        /// filter the mappings, log in, find the card ID field, load the linked contacts, then
        /// apply each enabled mapping to each contact and commit that contact once. A failure
        /// inside one mapping is logged and skipped; anything else aborts the run, is recorded in
        /// LatestStatus and is rethrown wrapped.
        /// </summary>
        public void Start()
        {
            ActFramework framework = null;

            // A second call while a run is in progress only records a status message and returns.
            // ForceStart instead throws a UserException in this case.
            if (IsRunning)
            {
                ServerLogging.LogTraceEvent("ActSummaryInfo: The process is already running so a second process cannot be started.");
                LatestStatus.UpdateLastContactFieldSync("The process is already running so a second process cannot be started.");
                return;
            }

            // Set before the try, so the finally block that clears it covers every return path
            // below, including those that end the run before logging in.
            IsRunning = true;

            try
            {
                // Only mappings flagged as enabled that also pass IsValid take part. The query is
                // deferred, so it is evaluated again by Count() and by each per-contact foreach
                // below.
                IEnumerable<ActProcessorMapping> enabledMappings = ProcessorConfig.Mapping.Where(mapping => mapping.IsEnabled && mapping.IsValid());

                // With no usable mappings the run ends before logging in. The status message
                // reports the total number of configured mappings, valid or not; for example, 3
                // configured mappings that are all disabled produce a message showing 3.
                if (enabledMappings.Count() == 0)
                {
                    ServerLogging.LogTraceEvent(string.Format("ActSummaryInfo: There are no enabled/valid mappings to process. Total mappings found (valid and invalid) = {0}",
                                                                    ProcessorConfig.Mapping.Count));
                    LatestStatus.UpdateLastContactFieldSync("There are no enabled/valid mappings to process. Total mappings found (valid and invalid) = {0}",
                                                                    ProcessorConfig.Mapping.Count);
                    return;
                }

                // Login happens only after the cheap mapping check. On the early return above,
                // framework stays null, which is why the finally block checks it before logging
                // out.
                framework = Login();

                // Without the card ID field there is no way to find linked contacts. The run is
                // aborted here, and the outer catch records the failure and rethrows.
                var cardIDField = GetContactField(framework, "MYOB Customer Card ID");
                if (cardIDField == null)
                {
                    ServerLogging.LogEvent("ActSummaryInfo: The processor could not be executed as the 'MYOB Customer Card ID' field was not found in the ACT! database. " +
                                                "Please validate the ACT! database fields using the Server Admin application and try again");
                    throw new Exception("The processor could not be executed as the 'MYOB Customer Card ID' field was not found in the ACT! database. " +
                                                "Please validate the ACT! database fields using the Server Admin application and try again");
                }

                // Loads only contacts whose card ID field is not equal to 0, which are the
                // contacts linked to a customer card.
                var contacts = framework.Contacts.GetContacts(null, new ComparisonFilterCriteria(cardIDField, ComparisonFilterCriteria.Operation.IsNotEqualTo, 0));
                if (contacts.Count == 0)
                {
                    ServerLogging.LogTraceEvent("ActSummaryInfo: There are no ACT! contacts linked to MYOB customer cards");
                    LatestStatus.UpdateLastContactFieldSync("There are no ACT! contacts linked to MYOB customer cards");
                    return;
                }

                ServerLogging.LogTraceEvent(string.Format("ActSummaryInfo: Starting to process {0} ACT! contacts that have an MYOB Customer Card ID specified",
                                                                contacts.Count));
                LatestStatus.UpdateLastContactFieldSync("Processing {0} ACT! contacts that have an MYOB Customer Card ID specified",
                                                                contacts.Count);

                int cardsCalculated = 0;

                foreach (Contact contact in contacts)
                {
                    // The field value is used only when it is an int. Any other value, null
                    // included, skips the contact entirely, so it is neither updated nor counted
                    // in cardsCalculated.
                    object cardID = cardIDField.GetValue(contact);

                    if (cardID is int)
                    {
                        int myobRecordID = (int)cardID;

                        // Field descriptors are looked up by display name for each mapping on each
                        // contact. A mapping whose destination field is missing is logged as an
                        // error, and the remaining mappings still run.
                        foreach (ActProcessorMapping mapping in enabledMappings)
                        {
                            var destField = GetContactField(framework, mapping.ActDestFieldName);
                            if (destField != null)
                            {
                                bool assignValue = false;

                                // Blank means null or an empty string. Any other stored value,
                                // such as a number or a date, blocks the write, and the skip is
                                // traced.
                                if (mapping.OnlyUpdateIfDestinationBlank)
                                {
                                    object currValue = destField.GetValue(contact);

                                    if (currValue == null || ((currValue is string) && string.IsNullOrEmpty((string)currValue)))
                                        assignValue = true;
                                }
                                else
                                {
                                    assignValue = true;
                                }

                                if (assignValue)
                                {
                                    // A null aggregate leaves the destination field untouched,
                                    // whether the cache returned null or a caught exception left
                                    // the value unset.
                                    object aggValue = null;

                                    try
                                    {
                                        // GetAggregateValueFromCache already logs its own
                                        // failures. Catching here keeps one failing mapping from
                                        // aborting the other mappings and the rest of the run.
                                        aggValue = GetAggregateValueFromCache(myobRecordID, mapping);
                                    }
                                    catch (Exception ex)
                                    {
                                        ServerLogging.LogEvent(string.Format("ActSummaryInfo: The mapping could not be executed as the aggregate value could not be calculated: {0}",
                                                                                                mapping.ToString()), ex);
                                    }

                                    if (aggValue != null)
                                    {
                                        try
                                        {
                                            // setField applies a second, mapping-specific rule on
                                            // top of assignValue. First-sale mappings are written
                                            // only into an empty field, whatever
                                            // OnlyUpdateIfDestinationBlank says; Credit On Hold
                                            // needs a bool aggregate; every other mapping is
                                            // written.
                                            bool setField = false;

                                            // here we deal with the case if the mapping is to a first sale field in ACT
                                            if (mapping.DisplayName == "First Sale By (sales person)" || mapping.DisplayName == "First Sale Date")
                                            {
                                                // Empty here means null or an empty string, the same
                                                // test as the OnlyUpdateIfDestinationBlank check
                                                // above.
                                                var destValue = destField.GetValue(contact);

                                                if (destValue == null || ((destValue != null) && (destValue is string) && string.IsNullOrEmpty((string)destValue)))
                                                    setField = true;
                                            }
                                            else if (mapping.DisplayName == "Credit On Hold")   // special case where an empty record should be set to false
                                            {
                                                // A non-bool aggregate for Credit On Hold leaves the
                                                // field as it is.
                                                if (aggValue is bool) setField = true;
                                            }
                                            else
                                            {
                                                setField = true;
                                            }

                                            if (setField)
                                            {
                                                // Zero is treated specially only for Currency
                                                // destinations holding a decimal aggregate. A zero
                                                // int, or a zero written to a Number field, is
                                                // stored as is.
                                                if (mapping.ActDestFieldDataType == ActFieldDataType.Currency && (aggValue is decimal) && ((decimal)aggValue == 0))
                                                {
                                                    // for currency field types 0 ACT! will assign a $0.5 value so need to set to null which sets to empty ACT! value
                                                    destField.SetValue(contact, null);
                                                }
                                                else
                                                {
                                                    destField.SetValue(contact, aggValue);
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            ServerLogging.LogEvent(string.Format("ActSummaryInfo: The mapping could not be executed as the destination ACT! field could not be written to: {0}",
                                                                                                        mapping.ToString()), ex);
                                        }
                                    }
                                }
                                else
                                {
                                    ServerLogging.LogTraceEvent(string.Format("ActSummaryInfo: The mapping was skipped as the destination field already contains a value: {0}",
                                                                                            mapping.ToString()));
                                }
                            }
                            else
                            {
                                ServerLogging.LogEvent(string.Format("ActSummaryInfo: The mapping could not be executed as the destination ACT! field cannot be found: {0}",
                                                                            mapping.ToString()), EventLogEntryType.Error);
                            }
                        }

                        // Commits all mapping writes for this contact in one update, including
                        // when every mapping was skipped.
                        contact.Update();

                        // Counts contacts processed, not fields changed. A contact whose mappings
                        // all failed or were skipped still increments it.
                        cardsCalculated++;
                    }
                }

                // Example: if the filter returns 10 contacts and 8 of them hold an int card ID,
                // the message reads 'Updated fields for 8 out of 10'.
                LatestStatus.UpdateLastContactFieldSync("Updated fields for {0} out of {1} ACT! contact(s)", cardsCalculated, contacts.Count);
            }
            catch (Exception ex)
            {
                // Failures that escape the per-mapping handlers end the whole run here, for
                // example a missing card ID field, a failed lookup or a failed contact.Update.
                // Contacts already committed stay updated.
                LatestStatus.UpdateLastContactFieldSync("Failed to update all of summary fields in ACT!. Error: {0}", ex.Message);
                ServerLogging.LogEvent("ActSummaryInfo: Failed to update all of the summary fields to ACT!", ex);
                throw new Exception("ActSummaryInfo: Failed to update all of the summary fields to ACT!", ex);
            }
            finally
            {
                // Runs on every path, including the early returns before Login, which is why
                // framework is checked for null.
                IsRunning = false;
                if (framework != null) Logout(framework);
            }
        }

        /// <summary>
        /// Scans all contact field descriptors and compares display names, ignoring case under the
        /// current culture. The first match wins, and null means not found. The descriptor array is
        /// fetched again on every call.
        /// </summary>
        ContactFieldDescriptor GetContactField(ActFramework framework, string displayName)
        {
            ContactFieldDescriptor[] descriptors = framework.Contacts.GetContactFieldDescriptors();

            foreach (ContactFieldDescriptor descriptor in descriptors)
            {
                if (descriptor.DisplayName.Equals(displayName, StringComparison.CurrentCultureIgnoreCase))
                    return descriptor;
            }

            return null;
        }

        /// <summary>
        /// Same lookup as GetContactField, but it returns the descriptor's Name. ImportNewCards
        /// passes that name to ActContact.SetAttribute, and AddContact later reads it back as an
        /// attribute name.
        /// </summary>
        string GetContactFieldName(ActFramework framework, string displayName)
        {
            ContactFieldDescriptor[] descriptors = framework.Contacts.GetContactFieldDescriptors();

            foreach (ContactFieldDescriptor descriptor in descriptors)
            {
                if (descriptor.DisplayName.Equals(displayName, StringComparison.CurrentCultureIgnoreCase))
                    return descriptor.Name;
            }

            return null;
        }

        /// <summary>
        /// Company counterpart of GetContactField, used by AddCompanyLink to find the 'Company'
        /// field for a name lookup.
        /// </summary>
        CompanyFieldDescriptor GetCompanyField(ActFramework framework, string displayName)
        {
            CompanyFieldDescriptor[] descriptors = framework.Companies.GetCompanyFieldDescriptors();

            foreach (CompanyFieldDescriptor descriptor in descriptors)
            {
                if (descriptor.DisplayName.Equals(displayName, StringComparison.CurrentCultureIgnoreCase))
                    return descriptor;
            }

            return null;
        }

        /// <summary>
        /// Maps any non-int value, an empty field included, to null. Callers treat null as 'not
        /// linked' on that side.
        /// </summary>
        int? GetACTIntValue(Contact contact, ContactFieldDescriptor field)
        {
            object value = field.GetValue(contact);

            if (value != null && value is int)
                return (int)value;

            return null;
        }

        /// <summary>
        /// Makes sure the database has the fields this processor needs, creating any that are
        /// missing. The database is locked for the duration, then unlocked and logged off in
        /// finally. Login sits outside the try, so a failed logon throws straight out without
        /// touching the lock.
        /// </summary>
        public void ValidateACTFields()
        {
            ActFramework framework = Login();

            ServerLogging.LogEvent(string.Format("ActProcessor: Logged in to database as {0}", Username));

            try
            {
                // The lock covers the field creation below. UnlockDatabase in finally releases it
                // even when validation throws.
                framework.Database.LockDatabase(DatabaseLockReason.Performance, "Database is locked to validate the current list of ACT! fields for ACT! Link for MYOB");

                // The two link fields are checked first, as integer fields, because Start,
                // LinkMatchingCards and ImportNewCards all refuse to run without them.
                ValidateActField(framework, "MYOB Customer Card ID", FieldDataType.Integer);
                ValidateActField(framework, "MYOB Supplier Card ID", FieldDataType.Integer);

                // now validate all the mapping fields

                foreach (ActProcessorMapping map in ProcessorConfig.Mapping)
                {
                    // Disabled mappings are ignored silently. Enabled but invalid ones are logged
                    // and skipped rather than failing the validation.
                    if (map.IsEnabled)
                    {
                        if (map.IsValid())
                            ValidateActField(framework, map.ActDestFieldName, ToFieldDataType(map.ActDestFieldDataType));
                        else
                            ServerLogging.LogEvent(string.Format("ActProcessor: The mapping is not valid and will be ignored: {0}", map.ToString()));
                    }
                }
            }
            catch (Exception ex)
            {
                ServerLogging.LogEvent("ActProcessor: Failed to validate the list of ACT! Fields required for correct operation", ex);
                throw new Exception("ActProcessor: Failed to validate the list of ACT! Fields required for correct operation", ex);
            }
            finally
            {
                // Unlock runs before LogOff. An error in either is logged and rethrown wrapped,
                // and LogOff is not reached if UnlockDatabase throws.
                try
                {
                    framework.Database.UnlockDatabase();
                    ServerLogging.LogEvent(string.Format("ActProcessor: Unlocked database {0}", PADFilename));
                    framework.LogOff();
                    ServerLogging.LogEvent(string.Format("ActProcessor: Logged out of database as {0}", Username));
                }
                catch (Exception ex)
                {
                    ServerLogging.LogEvent("ActProcessor: Failed to unlock the database and log off", ex);
                    throw new Exception("ActProcessor: Failed to unlock the database and log off", ex);
                }
            }
        }

        /// <summary>
        /// Translates the config's field type into the FieldDataType used to create or check
        /// fields. Date and DateTime both become Date, and any value not listed falls through to
        /// Bool.
        /// </summary>
        FieldDataType ToFieldDataType(ActFieldDataType actFieldDataType)
        {
            switch (actFieldDataType)
            {
                case ActFieldDataType.Number: return FieldDataType.Integer;
                case ActFieldDataType.YesNo: return FieldDataType.Bool;
                case ActFieldDataType.Currency: return FieldDataType.Currency;
                case ActFieldDataType.Date: return FieldDataType.Date;
                case ActFieldDataType.DateTime: return FieldDataType.Date;
                case ActFieldDataType.Character: return FieldDataType.Character;
            }

            return FieldDataType.Bool;
        }

        /// <summary>
        /// When no field has this display name, a new contact field of the given type is created
        /// that allows empty values. An existing field of the wrong type is only reported as a
        /// warning; it is neither changed nor recreated.
        /// </summary>
        void ValidateActField(ActFramework framework, string displayName, FieldDataType dataType)
        {
            ContactFieldDescriptor field = GetContactField(framework, displayName);
            if (field == null)
            {
                ServerLogging.LogEvent(string.Format("ActProcessor: Creating new contact field ({0}) in ACT! database ({1}) for user ({2})",
                                                        displayName, PADFilename, Username), EventLogEntryType.Information);

                FieldDescriptor newFieldDescriptor = new Act.Framework.Database.FieldDescriptor(displayName, Act.Framework.RecordType.Contacts, dataType);
                newFieldDescriptor.AllowEmpty = true;

                framework.Fields.Save(newFieldDescriptor);

                ServerLogging.LogEvent(string.Format("ActProcessor: New contact field ({0}) in ACT! database ({1}) for user ({2}) has been created",
                                                        displayName, PADFilename, Username), EventLogEntryType.Information);
            }
            else
            {
                if (field.ACTFieldType != dataType)
                {
                    ServerLogging.LogEvent(string.Format("ActProcessor: Contact field ({0}) found in ACT! database ({1}) but is not the correct data type of {2}. Actual data type is {3}",
                                                                displayName, PADFilename, dataType, field.ACTFieldType), EventLogEntryType.Warning);
                }
            }
        }

        /// <summary>
        /// Configuration test: logs on, then reads the contact list as a read check. A logon
        /// failure throws before the second try, so Logout in finally runs only once a framework
        /// exists.
        /// </summary>
        public void Validate()
        {
            ActFramework framework = null;

            try
            {
                framework = Login();

                ServerLogging.LogEvent(string.Format("ActProcessor: Validate: Logged in to database as {0}", Username));
            }
            catch (Exception ex)
            {
                ServerLogging.LogEvent("ActProcessor: Validate: Configuration is not valid. Failed to login to the ACT! database", ex);
                throw new Exception("ActProcessor: Validate: Configuration is not valid. Failed to login to the ACT! database", ex);
            }

            try
            {
                ContactManager cManager = framework.Contacts;

                Act.Framework.Contacts.ContactList contacts = cManager.GetContacts(null);

                // Only the Count of the contact list is used, for the log message.
                ServerLogging.LogEvent(string.Format("ActProcessor: Validate: Contact test succeeded (found {0} contacts). Configuration is valid", contacts.Count));
            }
            catch (Exception ex)
            {
                ServerLogging.LogEvent("ActProcessor: Validate: Configuration is not valid. Failed to get a list of all the contacts from the ACT! database", ex);
                throw new Exception("ActProcessor: Validate: Configuration is not valid. Failed to get a list of all the contacts from the ACT! database", ex);
            }
            finally
            {
                Logout(framework);
                ServerLogging.LogEvent(string.Format("ActProcessor: Validate: Logged out of database as {0}", Username));
            }
        }

        /// <summary>
        /// Returns the UserLogOn of every user, in the order the framework's user collection yields
        /// them. The session is opened and closed the same way as in Validate.
        /// </summary>
        public List<string> GetUserLogons()
        {
            ActFramework framework = null;

            try
            {
                framework = Login();

                ServerLogging.LogEvent(string.Format("GetUserLogons: Logged in to database as {0}", Username));
            }
            catch (Exception ex)
            {
                ServerLogging.LogEvent("GetUserLogons: Configuration is not valid. Failed to login to the ACT! database", ex);
                throw new Exception("GetUserLogons: Configuration is not valid. Failed to login to the ACT! database", ex);
            }

            try
            {
                var users = framework.Users.Users;

                var logins = new List<string>();

                foreach (var user in users)
                    logins.Add(user.UserLogOn);

                return logins;
            }
            catch (Exception ex)
            {
                ServerLogging.LogEvent("GetUserLogons: Failed to get a list of all the logins from the ACT! database", ex);
                throw new Exception("GetUserLogons: Failed to get a list of all the logins from the ACT! database", ex);
            }
            finally
            {
                Logout(framework);
                ServerLogging.LogEvent(string.Format("GetUserLogons: Logged out of database as {0}", Username));
            }
        }

        /// <summary>
        /// Manual trigger. Unlike Start, a run already in progress is reported as a UserException,
        /// which passes through unchanged so the caller gets its message. Any other failure,
        /// including the exception Start has already wrapped, is wrapped once more.
        /// </summary>
        public void ForceStart()
        {
            try
            {
                if (IsRunning)
                    throw new UserException("The sync process is already running");

                Start();
            }
            catch (UserException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to force the sync processor to start", ex);
            }
        }

        /// <summary>
        /// Chooses the cache by the mapping's MyobSourceTableName, compared case-sensitively
        /// against 'Sales', 'Customers' and 'Suppliers'; any other table throws. Every failure is
        /// logged with the card record ID and rethrown wrapped, and Start catches it per mapping.
        /// </summary>
        object GetAggregateValueFromCache(int cardRecordID, ActProcessorMapping mapping)
        {
            try
            {
                if (mapping.MyobSourceTableName.Equals("Sales"))
                {
                    object value = Service.Sales.GetAggregateValue(cardRecordID, mapping);
                    // A sales person ID read from Sales into a Character field is turned into the
                    // employee's name. Example: "12", with employee 12 in the cache, gives that
                    // employee's Name; "12" with no such employee gives the placeholder text; "0",
                    // "-3" or "abc" give an empty string. Non-string values and other fields fall
                    // through unchanged.
                    if ((value is string) && mapping.MyobSourceFieldName.Equals("SalesPersonID") && (mapping.ActDestFieldDataType == ActFieldDataType.Character))
                    {
                        int salespersonid;

                        if (int.TryParse((string)value, out salespersonid))
                        {
                            if (salespersonid > 0)
                            {
                                var empl = Service.Employees.GetEmployeeByID(salespersonid);
                                if (empl != null) return empl.Name;

                                return "[MYOB Employee not found]";
                            }
                            else
                                return "";
                        }
                        else
                            return "";
                    }
                    
                    return value;
                }
                else if (mapping.MyobSourceTableName.Equals("Customers"))
                {
                    return Service.CustomerCards.GetAggregateValue(cardRecordID, mapping);
                }
                else if (mapping.MyobSourceTableName.Equals("Suppliers"))
                {
                    return Service.SupplierCards.GetAggregateValue(cardRecordID, mapping);
                }
                else
                {
                    throw new System.Exception(string.Format("ActSummaryInfo: The mapping table is not currently supported to get an aggregate from the cache: {0}", mapping));
                }
            }
            catch (Exception ex)
            {
                ServerLogging.LogEvent(string.Format("ActSummaryInfo: Failed to get the aggregate value from the cache for card record ID: {0}. Mapping: {1}", cardRecordID, mapping.ToString()), ex);
                throw new System.Exception(string.Format("ActSummaryInfo: Failed to get the aggregate value from the cache for card record ID: {0}. Mapping: {1}", cardRecordID, mapping.ToString()), ex);
            }
        }

        /// <summary>
        /// Lists contact fields as pairs of name and display name. Read-only fields are dropped
        /// unless includeReadOnlyFields is true.
        /// </summary>
        public List<ActFieldInfo> GetAllFields(bool includeReadOnlyFields)
        {
            ActFramework framework = null;

            try
            {
                framework = Login();

                ServerLogging.LogEvent(string.Format("GetAllFields: Logged in to database as {0}", Username));
            }
            catch (Exception ex)
            {
                ServerLogging.LogEvent("GetAllFields: Configuration is not valid. Failed to login to the ACT! database", ex);
                throw new Exception("GetAllFields: Configuration is not valid. Failed to login to the ACT! database", ex);
            }

            try
            {
                var fields = framework.Contacts.GetContactFieldDescriptors();

                var allFields = new List<ActFieldInfo>();

                // The condition reduces to includeReadOnlyFields || !field.IsReadOnly.
                foreach (var field in fields)
                    if (includeReadOnlyFields || (!includeReadOnlyFields && !field.IsReadOnly))
                        allFields.Add(new ActFieldInfo(field.Name, field.DisplayName));

                return allFields;
            }
            catch (Exception ex)
            {
                ServerLogging.LogEvent("GetAllFields: Failed to get a list of all the fields from the ACT! database", ex);
                throw new Exception("GetAllFields: Failed to get a list of all the fields from the ACT! database", ex);
            }
            finally
            {
                Logout(framework);
                ServerLogging.LogEvent(string.Format("GetAllFields: Logged out of database as {0}", Username));
            }
        }

        /// <summary>
        /// Pending link for one contact. Each ID is non-null only when a matching cache card was
        /// found for that side, and UpdateACTContacts writes only the non-null ones.
        /// </summary>
        struct MyobCardInfo
        {
            public int? MyobCustomerCardRecordID;
            public int? MyobSupplierCardRecordID;
        }

        /// <summary>
        /// Auto-link job. It finds existing contacts that lack a customer or supplier card ID and
        /// whose company or 'Last, First' name matches a cache card, then writes the matching IDs.
        /// When config.AutoLinkCompanies is set, it also links the contacts to companies. Progress
        /// and the outcome go to the auto-link part of LatestStatus.
        /// </summary>
        public void LinkMatchingCards(ActProcessorConfiguration config)
        {
            ActFramework framework = null;

            try
            {
                framework = Login();

                ServerLogging.LogTraceEvent(string.Format("LinkMatchingCards: Logged in to database as {0}", Username));
            }
            catch (Exception ex)
            {
                LatestStatus.UpdateLastAutoLink("Configuration is not valid. Failed to login to the ACT! database. {0}", ex.Message);
                ServerLogging.LogEvent("LinkMatchingCards: Configuration is not valid. Failed to login to the ACT! database", ex);
                throw new Exception("LinkMatchingCards: Configuration is not valid. Failed to login to the ACT! database", ex);
            }

            // Both link fields must exist before any contact is read; ValidateACTFields is what
            // creates them.
            try
            {
                var cardIDField = GetContactField(framework, "MYOB Customer Card ID");
                if (cardIDField == null)
                {
                    ServerLogging.LogEvent("LinkMatchingCards: Could not be started as the 'MYOB Customer Card ID' field was not found in the ACT! database. " +
                                                "Please validate the ACT! database fields using the Server Admin application and try again", EventLogEntryType.Error);
                    throw new Exception("Could not be started as the 'MYOB Customer Card ID' field was not found in the ACT! database. " +
                                                "Please validate the ACT! database fields using the Server Admin application and try again");
                }

                var supplierIDField = GetContactField(framework, "MYOB Supplier Card ID");
                if (supplierIDField == null)
                {
                    ServerLogging.LogEvent("LinkMatchingCards: Could not be started as the 'MYOB Supplier Card ID' field was not found in the ACT! database. " +
                                                "Please validate the ACT! database fields using the Server Admin application and try again", EventLogEntryType.Error);
                    throw new Exception("Could not be started as the 'MYOB Supplier Card ID' field was not found in the ACT! database. " +
                                                "Please validate the ACT! database fields using the Server Admin application and try again");
                }

                ServerLogging.LogTraceEvent("LinkMatchingCards: Getting list of ACT contacts to link");
                LatestStatus.UpdateLastAutoLink("Getting list of ACT contacts to link");
                // The result is keyed by contact ID, so each contact appears at most once even if
                // the contact list repeats it.
                Dictionary<Guid, MyobCardInfo> newLinks = GetACTLinks(framework, cardIDField, supplierIDField);

                if (newLinks != null && newLinks.Any())
                {
                    ServerLogging.LogTraceEvent(string.Format("LinkMatchingCards: Starting to update {0} ACT contact(s) with new link details", newLinks.Count));
                    LatestStatus.UpdateLastAutoLink("Starting to update {0} ACT contact(s) with new link details", newLinks.Count);

                    int addedCompanies;
                    // addedCompanies counts only companies newly created by AddCompanyLink.
                    // Contacts linked to a company that already existed are not included.
                    int contactsUpdated = UpdateACTContacts(framework, newLinks, config, cardIDField, supplierIDField, out addedCompanies);

                    ServerLogging.LogTraceEvent(string.Format("LinkMatchingCards: Updated {0} ACT! contact(s) with new link details", contactsUpdated));
                    ServerLogging.LogTraceEvent(string.Format("LinkMatchingCards: Created {0} companies(s) in ACT! during the automatic link", addedCompanies));
                    LatestStatus.UpdateLastAutoLink("Updated {0} ACT! contact(s) with new link details. Created {1} companies(s) in ACT! during the automatic link.", contactsUpdated, addedCompanies);
                }
                else
                {
                    ServerLogging.LogTraceEvent("LinkMatchingCards: No ACT contacts need to be updated");
                    LatestStatus.UpdateLastAutoLink("No ACT contacts needed to be updated");
                }
            }
            catch (Exception ex)
            {
                LatestStatus.UpdateLastAutoLink("Failed. {0}", ex.Message);
                ServerLogging.LogEvent("LinkMatchingCards: Failed to link matching cards", ex);
                throw new Exception("LinkMatchingCards: Failed to link matching cards", ex);
            }
            finally
            {
                Logout(framework);
                ServerLogging.LogTraceEvent(string.Format("LinkMatchingCards: Logged out of database as {0}", Username));
            }
        }

        /// <summary>
        /// Builds the set of new links by name. The contact's Company and its name formatted as
        /// 'Last, First' are lowercased, so Jane Smith becomes 'smith, jane'. A card matches when
        /// its lowercased Name equals either of them. A side is searched only when the contact has
        /// no int ID on that side, and the first matching card in cache order wins.
        /// </summary>
        private Dictionary<Guid, MyobCardInfo> GetACTLinks(ActFramework framework, ContactFieldDescriptor customerIDField, ContactFieldDescriptor supplierIDField)
        {
            try
            {
                // Both cache lists are loaded once and then scanned for every contact.
                List<MyobCacheCardLite> allMyobCustomerCards = Service.GetAllMyobCacheCustomerCards();
                List<MyobCacheCardLite> allMyobSupplierCards = Service.GetAllMyobCacheSupplierCards();

                ContactManager cManager = framework.Contacts;
                Act.Framework.Contacts.ContactList contacts = cManager.GetContacts(null);
                Dictionary<Guid, MyobCardInfo> contactsToLink = new Dictionary<Guid, MyobCardInfo>();
                string actCompanyName = null;
                string actContactName = null;

                foreach (Contact contact in contacts)
                {
                    actCompanyName = contact.Company;
                    actContactName = string.Format("{0}, {1}", contact.LastName, contact.FirstName);

                    if (!String.IsNullOrEmpty(actCompanyName))
                        actCompanyName = actCompanyName.ToLower();

                    if (!String.IsNullOrEmpty(actContactName))
                        actContactName = actContactName.ToLower();

                    var linkIDs = new MyobCardInfo();

                    // only attempt to find a link if it doesnt ahve one already

                    int? customerCardID = GetACTIntValue(contact, customerIDField);
                    if (customerCardID == null)
                    {
                        // Matching is exact equality of lowercased names; a match on the company
                        // name and a match on the person's name count alike.
                        var matchingCustomerCard = allMyobCustomerCards.Where(cacheCard => (!string.IsNullOrEmpty(actCompanyName) && cacheCard.Name.ToLower() == actCompanyName) ||
                                                                                            (!string.IsNullOrEmpty(actContactName) && cacheCard.Name.ToLower() == actContactName));

                        // First() takes the earliest match in cache order, so duplicate card names
                        // resolve to whichever card the cache lists first.
                        if (matchingCustomerCard.Any())
                            linkIDs.MyobCustomerCardRecordID = matchingCustomerCard.First().CardRecordID;
                    }

                    int? supplierCardID = GetACTIntValue(contact, supplierIDField);
                    if (supplierCardID == null)
                    {
                        var matchingSupplierCard = allMyobSupplierCards.Where(cacheSupplierCard => (!string.IsNullOrEmpty(actCompanyName) && cacheSupplierCard.Name.ToLower() == actCompanyName) ||
                                                                                                   (!string.IsNullOrEmpty(actContactName) && cacheSupplierCard.Name.ToLower() == actContactName));

                        if (matchingSupplierCard.Any())
                            linkIDs.MyobSupplierCardRecordID = matchingSupplierCard.First().CardRecordID;
                    }

                    // Contacts with no match on either side are left out, so the result may be
                    // empty.
                    if (linkIDs.MyobCustomerCardRecordID != null || linkIDs.MyobSupplierCardRecordID != null)
                    {
                        if (!contactsToLink.ContainsKey(contact.ID))
                            contactsToLink.Add(contact.ID, linkIDs);
                    }
                }

                return contactsToLink;
            }
            catch (Exception ex)
            {
                ServerLogging.LogEvent("LinkMatchingCards: Failed to build up the list of links between MYOB and ACT!", ex);
                throw new Exception("LinkMatchingCards: Failed to build up the list of links between MYOB and ACT!", ex);
            }
        }

        /// <summary>
        /// Applies the pending links. Each contact is reloaded by ID, the non-null card IDs are
        /// written, and the contact is committed before any company linking, so a later company
        /// failure does not undo the stored IDs. A contact that no longer resolves is skipped and
        /// not counted.
        /// </summary>
        private int UpdateACTContacts(ActFramework framework, Dictionary<Guid, MyobCardInfo> contacts, ActProcessorConfiguration config, 
                                        ContactFieldDescriptor customerIDField, ContactFieldDescriptor supplierIDField, out int addedCompanies)
        {
            try
            {
                int contactsUpdated = 0;
                addedCompanies = 0;

                foreach (var id in contacts.Keys)
                {
                    var linkInfo = contacts[id];

                    if (linkInfo.MyobCustomerCardRecordID != null || linkInfo.MyobSupplierCardRecordID != null)
                    {
                        Contact actContact = GetContactUsingID(framework, id);

                        if (actContact != null)
                        {
                            if (linkInfo.MyobCustomerCardRecordID != null)
                                customerIDField.SetValue(actContact, linkInfo.MyobCustomerCardRecordID.Value);

                            if (linkInfo.MyobSupplierCardRecordID != null)
                                supplierIDField.SetValue(actContact, linkInfo.MyobSupplierCardRecordID.Value);

                            actContact.Update();

                            // Company linking runs only when config.AutoLinkCompanies is set.
                            // AutoLinkAddCompanies decides whether a missing company may be
                            // created.
                            if (config.AutoLinkCompanies && AddCompanyLink(framework, actContact, config.AutoLinkAddCompanies))
                                addedCompanies++;

                            contactsUpdated++;
                        }
                    }
                }

                return contactsUpdated;
            }
            catch (Exception ex)
            {
                ServerLogging.LogEvent("LinkMatchingCards: Error occurred while updating the ACT! contacts with the matched MYOB card IDs", ex);
                throw new Exception("LinkMatchingCards: Error occurred while updating the ACT! contacts with the matched MYOB card IDs", ex);
            }
        }

        /// <summary>
        /// Fetches one contact by its ID and returns the first result, or null when nothing
        /// matches. Errors are wrapped together with the ID but are not logged here.
        /// </summary>
        public Contact GetContactUsingID(ActFramework framework, Guid contactID)
        {
            try
            {
                Act.Framework.Contacts.ContactList list = framework.Contacts.GetContactsByID(null, new Guid[] { contactID });

                if (list != null && list.Count > 0)
                    return list[0];

                return null;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("LinkMatchingCards: Failed to retrieve the ACT! contact using the ID provided: {0}", contactID), ex);
            }
        }

        /// <summary>
        /// Import job: creates contacts for cache cards that no contact is linked to yet. The
        /// mapping dictionary is loaded before logging in, so a bad mapping ends the job without
        /// opening a session. A supplier card that shares its name with an unlinked customer card
        /// is not imported as a separate contact; a second pass instead puts its ID on a contact
        /// whose company or 'Last, First' name matches.
        /// </summary>
        public void ImportNewCards(ActProcessorConfiguration config)
        {
            MappingDictionary mappingConfig;
            MappingHelper mappingHelper;

            // first attempt to load the mappings

            try
            {
                mappingConfig = new MappingDictionary();
                mappingConfig.LoadXML(Service.GetMappingDictionaryXML());
                // MappingHelper converts full cards into ActContact objects, using this dictionary
                // and the custom lists.
                mappingHelper = new MappingHelper(mappingConfig, Service.GetMyobCustomLists());
            }
            catch (Exception ex)
            {
                LatestStatus.UpdateLastAutoImport("Mapping configuration could not be loaded. {0}", ex.Message);
                ServerLogging.LogEvent("ImportNewCards: Mapping configuration could not be loaded", ex);
                throw new Exception("ImportNewCards: Mapping configuration could not be loaded", ex);
            }

            ActFramework framework = null;

            try
            {
                framework = Login();

                ServerLogging.LogTraceEvent(string.Format("ImportNewCards: Logged in to database as {0}", Username));
            }
            catch (Exception ex)
            {
                LatestStatus.UpdateLastAutoImport("Configuration is not valid. Failed to login to the ACT! database. {0}", ex.Message);
                ServerLogging.LogEvent("ImportNewCards: Configuration is not valid. Failed to login to the ACT! database", ex);
                throw new Exception("ImportNewCards: Configuration is not valid. Failed to login to the ACT! database", ex);
            }

            try
            {
                var cardIDField = GetContactField(framework, "MYOB Customer Card ID");
                if (cardIDField == null)
                {
                    ServerLogging.LogEvent("ImportNewCards: Could not be started as the 'MYOB Customer Card ID' field was not found in the ACT! database. " +
                                                "Please validate the ACT! database fields using the Server Admin application and try again", EventLogEntryType.Error);
                    throw new Exception("Could not be started as the 'MYOB Customer Card ID' field was not found in the ACT! database. " +
                                                "Please validate the ACT! database fields using the Server Admin application and try again");
                }

                var supplierIDField = GetContactField(framework, "MYOB Supplier Card ID");
                if (supplierIDField == null)
                {
                    ServerLogging.LogEvent("ImportNewCards: Could not be started as the 'MYOB Supplier Card ID' field was not found in the ACT! database. " +
                                                "Please validate the ACT! database fields using the Server Admin application and try again", EventLogEntryType.Error);
                    throw new Exception("Could not be started as the 'MYOB Supplier Card ID' field was not found in the ACT! database. " +
                                                "Please validate the ACT! database fields using the Server Admin application and try again");
                }

                ServerLogging.LogTraceEvent("ImportNewCards: Getting list of unlinked cards from MYOB");
                LatestStatus.UpdateLastAutoImport("Getting list of unlinked cards from MYOB");
                // Holds customer cards whose record ID is in no contact's customer field, and
                // supplier cards whose ID is in no contact's supplier field.
                List<MyobCacheCardLite> unlinkedCacheCards = GetUnlinkedCards(framework, cardIDField, supplierIDField);

                if (unlinkedCacheCards.Any())
                {
                    // check if there are any supplier cards that have the same card name as a customer card
                    IEnumerable<MyobCacheCardLite> multiSupplierCards = unlinkedCacheCards.Where(supplierCard => supplierCard.CardTypeID == "S" && unlinkedCacheCards.Where(customerCard => customerCard.CardTypeID == "C").Select(customerCard => customerCard.Name).Contains(supplierCard.Name));
                    // multiSupplierCards holds unlinked supplier cards whose Name exactly equals,
                    // case-sensitively, the name of an unlinked customer card. Both queries are
                    // deferred and run again against unlinkedCacheCards each time they are
                    // enumerated; the list does not change afterwards, so every run gives the same
                    // cards. Example: unlinked C 'Acme', S 'Acme' and S 'Beta' give multi = {S
                    // Acme} and non-multi = {C Acme, S Beta}.
                    IEnumerable<MyobCacheCardLite> nonMultiSupplierCards = unlinkedCacheCards.Where(card => !multiSupplierCards.Contains(card));

                    if (multiSupplierCards.Any())
                    {
                        // The reported count doubles the number of shared-name supplier cards to
                        // include their customer counterparts, so one shared name reports 2.
                        ServerLogging.LogTraceEvent(string.Format("ImportNewCards: Importing {0} unlinked card(s) from MYOB to ACT! where {1} card(s) are both a customer and suppplier", unlinkedCacheCards.Count, multiSupplierCards.Count() * 2));
                        LatestStatus.UpdateLastAutoImport("Importing {0} unlinked card(s) from MYOB to ACT! where {1} card(s) are both a customer and suppplier", unlinkedCacheCards.Count, multiSupplierCards.Count() * 2);
                    }
                    else
                    {
                        ServerLogging.LogTraceEvent(string.Format("ImportNewCards: Importing {0} unlinked card(s) from MYOB to ACT!", unlinkedCacheCards.Count));
                        LatestStatus.UpdateLastAutoImport("Importing {0} unlinked card(s) from MYOB to ACT!", unlinkedCacheCards.Count);
                    }

                    // Optional fixed values written on every imported contact. An empty name or
                    // '(None)' disables a value, and a display name not found in the database
                    // leaves the name null, so that value is skipped too.
                    string field1Name = null;
                    string field2Name = null;

                    if (!String.IsNullOrEmpty(config.AutoImportField1Name) && config.AutoImportField1Name != "(None)")
                        field1Name = GetContactFieldName(framework, config.AutoImportField1Name);

                    if (!String.IsNullOrEmpty(config.AutoImportField2Name) && config.AutoImportField2Name != "(None)")
                        field2Name = GetContactFieldName(framework, config.AutoImportField2Name);

                    // The internal name of the 'ID/Status' field is looked up only when
                    // AutoImportSetIDStatus is on.
                    string idStatusName = null;
                    if (config.AutoImportSetIDStatus)
                        idStatusName = GetContactFieldName(framework, "ID/Status");

                    int cardsImported = 0;
                    int addedCompanies = 0;

                    foreach (var cacheCard in nonMultiSupplierCards)
                    {
                        // Each cache card is expanded to the full card record before conversion,
                        // one service call per card.
                        MyobCard fullCard = Service.GetMyobCardUsingRecordID(cacheCard.CardRecordID, cacheCard.CardTypeID);

                        ActContact actContact = mappingHelper.ConvertFromMyobCard(fullCard);

                        if (field1Name != null)
                            actContact.SetAttribute(field1Name, config.AutoImportField1Value);

                        if (field2Name != null)
                            actContact.SetAttribute(field2Name, config.AutoImportField2Value);

                        if (idStatusName != null)
                        {
                            // A card imported on its own gets 'Customer' or 'Supplier' according
                            // to its type. Shared-name contacts are given 'Customer;Supplier' in
                            // the second pass instead.
                            string val = "Customer";
                            if (cacheCard.CardTypeID == "S") val = "Supplier";
                            actContact.SetAttribute(idStatusName, val);
                        }

                        // AddContact commits the new contact with only the card ID for its own
                        // side set. Supplier IDs for shared names are added in the pass below.
                        Contact addedContact = AddContact(framework, actContact, cacheCard.CardTypeID == "S", cardIDField, supplierIDField);

                        // Company linking happens after the contact is committed, and only newly
                        // created companies are counted.
                        if (config.AutoImportLinkCompanies && AddCompanyLink(framework, addedContact, config.AutoImportAddCompanies))
                            addedCompanies++;

                        cardsImported++;
                    }

                    // now loop through again and link any multi supplier cards to their contact

                    var contacts = framework.Contacts.GetContacts(null);
                    // The contact list is fetched again after the imports, for the second pass
                    // over every contact.
                    int multiSuppCardsLinked = 0;

                    ContactFieldDescriptor idStatusField = null;
                    if (config.AutoImportSetIDStatus)
                        idStatusField = GetContactField(framework, "ID/Status");

                    // Any contact without a supplier ID is a candidate, including contacts that
                    // existed before this import. Names here are compared ignoring case under the
                    // current culture, unlike the case-sensitive pairing that built
                    // multiSupplierCards.
                    foreach (Contact contact in contacts)
                    {
                        string actCompanyName = contact.Company;
                        string actContactName = string.Format("{0}, {1}", contact.LastName, contact.FirstName);

                        int? supplierCardID = GetACTIntValue(contact, supplierIDField);

                        if (supplierCardID == null)
                        {
                            // FirstOrDefault takes the first matching supplier card. If several
                            // contacts match the same card, each of them receives its ID.
                            MyobCacheCardLite card = multiSupplierCards.Where(supplierCard => (!string.IsNullOrEmpty(actCompanyName) && supplierCard.Name.Equals(actCompanyName, StringComparison.CurrentCultureIgnoreCase)) ||
                                                                                                (!string.IsNullOrEmpty(actContactName) && supplierCard.Name.Equals(actContactName, StringComparison.CurrentCultureIgnoreCase))).FirstOrDefault();

                            if (card != null)
                            {
                                supplierIDField.SetValue(contact, card.CardRecordID);

                                // When the option is on, 'ID/Status' on each newly linked contact
                                // is overwritten with both values.
                                if (idStatusField != null)
                                    idStatusField.SetValue(contact, "Customer;Supplier");

                                contact.Update();
                                multiSuppCardsLinked++;
                            }
                        }
                    }

                    if (multiSuppCardsLinked > 0)
                        ServerLogging.LogTraceEvent(string.Format("ImportNewCards: Imported {0} card(s) from MYOB to ACT! and linked {1} contact(s) to supplier card(s)", cardsImported, multiSuppCardsLinked));
                    else
                        ServerLogging.LogTraceEvent(string.Format("ImportNewCards: Imported {0} card(s) from MYOB to ACT!", cardsImported));

                    ServerLogging.LogTraceEvent(string.Format("ImportNewCards: Created {0} companies(s) in ACT! during the import", addedCompanies));

                    if (multiSuppCardsLinked > 0)
                        LatestStatus.UpdateLastAutoImport("Imported {0} card(s) from MYOB to ACT! and linked {1} contact(s) to supplier card(s). Created {2} companies(s) in ACT! during the import.",
                                                               cardsImported, multiSuppCardsLinked, addedCompanies);
                    else
                        LatestStatus.UpdateLastAutoImport("Imported {0} card(s) from MYOB to ACT!. Created {1} companies(s) in ACT! during the import.",
                                                               cardsImported, addedCompanies);

                }
                else
                {
                    ServerLogging.LogTraceEvent("ImportNewCards: No unlinked cards need to be added to ACT!");
                    LatestStatus.UpdateLastAutoImport("No unlinked cards need to be added to ACT!");
                }
            }
            catch (Exception ex)
            {
                LatestStatus.UpdateLastAutoImport("Failed to import new cards. Error: {0}", ex.Message);
                ServerLogging.LogEvent("ImportNewCards: Failed to import new cards", ex);
                throw new Exception("ImportNewCards: Failed to import new cards", ex);
            }
            finally
            {
                Logout(framework);
                ServerLogging.LogTraceEvent(string.Format("ImportNewCards: Logged out of database as {0}", Username));
            }
        }

        /// <summary>
        /// Merges the customer and supplier cache cards and keeps those whose record ID is not
        /// stored in the matching link field of any contact. Example: linked customer IDs {5, 7}
        /// and linked supplier IDs {5}, with cache cards C5, C6, S5 and S9, leave C6 and S9
        /// unlinked. A customer card and a supplier card with the same record ID are each checked
        /// against their own list.
        /// </summary>
        private List<MyobCacheCardLite> GetUnlinkedCards(ActFramework framework, ContactFieldDescriptor customerIDField, ContactFieldDescriptor supplierIDField)
        {
            try
            {
                List<MyobCacheCardLite> allMyobCustomerCards = Service.GetAllMyobCacheCustomerCards();
                List<MyobCacheCardLite> allMyobSupplierCards = Service.GetAllMyobCacheSupplierCards();

                IEnumerable<MyobCacheCardLite> allMyobCards = allMyobCustomerCards.Concat(allMyobSupplierCards);
                // Nulling these locals does not affect allMyobCards, because Concat already holds
                // references to both lists.
                allMyobCustomerCards = null;
                allMyobSupplierCards = null;

                List<int> supplierCards;
                List<int> customerCards;

                // Both ID lists come from a single lookup of contacts that have either link field
                // filled.
                GetLinkedCardRecordIDs(framework, customerIDField, supplierIDField, out supplierCards, out customerCards);

                var unlinkedCacheCards = new List<MyobCacheCardLite>();

                foreach (var cacheCard in allMyobCards)
                {
                    if (cacheCard.CardTypeID == "C" && !customerCards.Contains(cacheCard.CardRecordID))
                        unlinkedCacheCards.Add(cacheCard);

                    if (cacheCard.CardTypeID == "S" && !supplierCards.Contains(cacheCard.CardRecordID))
                        unlinkedCacheCards.Add(cacheCard);
                }

                return unlinkedCacheCards;
            }
            catch (Exception ex)
            {
                ServerLogging.LogEvent("ImportNewCards: Failed to get a list of unlinked cards from MYOB", ex);
                throw new Exception("ImportNewCards: Failed to get a list of unlinked cards from MYOB", ex);
            }
        }

        /// <summary>
        /// Collects every customer and supplier card ID stored on contacts, using a lookup instead
        /// of reading the full contact list. An ID appears once for each contact that holds it, and
        /// values that are not ints are ignored.
        /// </summary>
        public void GetLinkedCardRecordIDs(ActFramework framework, ContactFieldDescriptor customerIDField, ContactFieldDescriptor supplierIDField, out List<int> supplierCards, out List<int> customerCards)
        {
            try
            {
                supplierCards = new List<int>();
                customerCards = new List<int>();

                // The lookup needs a criteria column for each of the two field descriptors, so a
                // missing column throws before the query is built.
                CriteriaColumn customerCardIDCriteria = framework.Lookups.GetCriteriaColumn(customerIDField);
                CriteriaColumn supplierCardIDCriteria = framework.Lookups.GetCriteriaColumn(supplierIDField);

                if (customerCardIDCriteria == null)
                    throw new Exception("ImportNewCards: Could not find the 'MYOB Customer Card ID' criteria column");

                if (supplierCardIDCriteria == null)
                    throw new Exception("ImportNewCards: Could not find the 'MYOB Supplier Card ID' criteria column");

                List<Criteria> criteriaList = new List<Criteria>();

                // The first criterion carries the Or that joins it to the second, and the last
                // criterion uses None. Together they select contacts where either ID field is not
                // empty.
                criteriaList.Add(new Criteria(LogicalOperator.Or, 0, 0, customerCardIDCriteria, OperatorEnum.NotEqualTo, ValueEnum.Empty));
                criteriaList.Add(new Criteria(LogicalOperator.None, 0, 0, supplierCardIDCriteria, OperatorEnum.NotEqualTo, ValueEnum.Empty));

                Act.Framework.Contacts.ContactList contactList = LookupContacts(framework, criteriaList);

                foreach (Contact currContact in contactList)
                {
                    int? customerCardID = GetACTIntValue(currContact, customerIDField);

                    if (customerCardID != null)
                        customerCards.Add(customerCardID.Value);

                    int? supplierCardID = GetACTIntValue(currContact, supplierIDField);

                    if (supplierCardID != null)
                        supplierCards.Add(supplierCardID.Value);
                }
            }
            catch (Exception ex)
            {
                ServerLogging.LogEvent("ImportNewCards: Failed to get a list of linked card record IDs from MYOB", ex);
                throw new Exception("ImportNewCards: Failed to get a list of linked card record IDs from MYOB", ex);
            }
        }

        public Act.Framework.Contacts.ContactList LookupContacts(ActFramework framework, List<Criteria> criteriaList)
        {
            try
            {
                // Runs the criteria as a replacing contact lookup and returns the contacts it
                // found.
                ContactLookup contactLookup = framework.Lookups.LookupContactsReplace(criteriaList.ToArray(), true, true);

                return contactLookup.GetContacts(null);
            }
            catch (Exception ex)
            {
                ServerLogging.LogEvent("Failed to generate a lookup of ACT contacts based on the criteria list provided", ex);
                throw new Exception("Failed to generate a lookup of ACT contacts based on the criteria list provided", ex);
            }
        }

        /// <summary>
        /// Creates and commits one contact from a converted card, in three steps with separate
        /// error messages. First it creates the record; then it copies the company and every mapped
        /// attribute; finally it sets the link ID for the card's side and calls Update.
        /// </summary>
        public Contact AddContact(ActFramework framework, ActContact actContact, bool isSupplierCard, ContactFieldDescriptor customerIDField, ContactFieldDescriptor supplierIDField)
        {
            Contact contact = null;
            try
            {
                contact = framework.Contacts.CreateContact();
            }
            catch (Exception ex)
            {
                ServerLogging.LogEvent("Failed to create the contact in ACT! before updating any fields", ex);
                throw new Exception("Failed to create the contact in ACT! before updating any fields", ex);
            }

            try
            {
                contact.Company = actContact.CompanyName;

                ContactFieldDescriptor fieldDescriptor = null;

                // Each attribute name is treated as a contact field name. Its value is written as
                // a string, except for phone-number fields, which go through the phone manager.
                foreach (AFMAttribute attr in actContact.Attributes)
                {
                    PhoneNumber pn = null;
                    PhoneNumberFieldDescriptor pnField = null;
                    string fieldIDName = attr.Name;
                    string valString = attr.Value.ToString();

                    // The two record-ID attributes are skipped here because the link field for the
                    // card's side is set after the loop. An empty name or 'None' marks an
                    // attribute with no field.
                    if (!string.IsNullOrEmpty(fieldIDName) && fieldIDName != "_MyobCustomerRecordID" &&  fieldIDName != "_MyobSupplierRecordID" && fieldIDName != "None")
                    {
                        try
                        {
                            // A failed descriptor lookup is only logged; whether the value is then
                            // written depends on fieldDescriptor.
                            fieldDescriptor = framework.Contacts.GetContactFieldDescriptor(fieldIDName, true);
                        }
                        catch (Exception ex)
                        {
                            ServerLogging.LogEvent(string.Format("AddContact: Failed to get the contact field descriptor for the field name '{0}' to set to value '{1}'", fieldIDName, valString), ex);                  
                        }
                        try
                        {
                            // Only non-empty values of phone-number fields are parsed. Everything
                            // else goes to the plain field write below.
                            if (fieldDescriptor != null && fieldDescriptor.ACTFieldType == Act.Framework.Database.FieldDataType.PhoneNumber && !string.IsNullOrEmpty(valString))
                            {
                                pnField = framework.PhoneManager.GetPhoneNumberFieldDescriptor(fieldIDName);

                                pn = framework.PhoneManager.GetPhoneNumberFromString(valString, null);
                                // When the first parse gives CountryCode -1, the value is parsed
                                // again with the prefix added. If that second parse throws, the
                                // first result is kept, and a code still at -1 is then set
                                // directly.
                                if (pn.CountryCode == -1)
                                {
                                    //ok now lets see if its possible to add australia codes and try again
                                    valString = "+61 " + valString; //if we cant parse this then we will keep the defaults
                                    try
                                    {
                                        pn = framework.PhoneManager.GetPhoneNumberFromString(valString, null);
                                    }
                                    catch (Exception ex)
                                    {
                                        ServerLogging.LogEvent(string.Format("AddContact: Failed to get the phone number from the value '{0}' for field '{1}'. Will continue and use the default.", valString,fieldIDName), ex);   
                                    }
                                    if (pn.CountryCode == -1)//if after everything we cant get it to work then atleast set to 61
                                        pn.CountryCode = 61;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ServerLogging.LogEvent(string.Format("AddContact: Failed to get the correct phone number value from '{0}' for field name '{1}' . Will continue and use the default.", valString, fieldIDName), ex);             
                        }

                        // The phone write is used only when both the phone descriptor and a parsed
                        // number exist. A failed first parse leaves pn null, and the text is then
                        // written as a plain field.
                        if (pnField != null && pn != null)
                        {
                            pnField.SetValue(contact, pn);
                        }
                        else
                        {
                            // When fieldDescriptor is null or read-only, the value is traced and
                            // skipped instead of failing the import.
                            if (fieldDescriptor != null && !fieldDescriptor.IsReadOnly)
                            {
                                contact.Fields[fieldIDName, true] = valString;
                            }
                            else
                            {
                                ServerLogging.LogTraceEvent(string.Format("AddContact: Could not set fieldname '{0}' to the value '{1}' as it is readonly", fieldIDName, valString));                        
                            }
                        }
                    }
                }

                // if no company name set then create a contact full name from the last name and first name
                if (string.IsNullOrEmpty(actContact.CompanyName))
                    contact.FullName = actContact.FirstName + " " + actContact.LastName;
            }
            catch (Exception ex)
            {
                ServerLogging.LogEvent("AddContact: Failed to set all the fields in the new contact in ACT", ex);  
                throw new Exception("AddContact: Failed to set all the fields in the new contact in ACT", ex);
            }

            // Only the side that matches the card type gets an ID, so the contact created for a
            // supplier card keeps an empty customer field.
            try
            {
                // update the card link fields
                if (isSupplierCard)
                    supplierIDField.SetValue(contact, actContact.MyobSupplierRecordID);
                else
                    customerIDField.SetValue(contact, actContact.MyobCustomerRecordID);

                // This one Update commits the copied fields, the full name and the link ID
                // together.
                contact.Update();
            }
            catch (Exception ex)
            {
                ServerLogging.LogEvent("AddContact: Failed to update/commit the new contact in ACT", ex);
                throw new Exception("AddContact: Failed to update/commit the new contact in ACT", ex);
            }

            return contact;
        }

        /// <summary>
        /// Links a contact to a company whose name equals its Company text. It returns true only
        /// when a new company was created; linking to an existing company, or doing nothing,
        /// returns false. Nothing happens when the contact already has a company, cannot change its
        /// link, or has no company text.
        /// </summary>
        public bool AddCompanyLink(ActFramework framework, Contact contact, bool addCompany)
        {
            try
            {
                // add company if setup to do so and the company hasnt already been set
                if ((contact.CompanyID == Guid.Empty) && (contact.CanChangeCompanyLink) && !string.IsNullOrEmpty(contact.Company))
                {
                    CompanyFieldDescriptor companyField = GetCompanyField(framework, "Company");

                    CriteriaColumn criteriaColumn = framework.Lookups.GetCriteriaColumn(companyField);

                    // Looks up companies whose 'Company' field equals the contact's company text;
                    // if several share the name, the first result is used.
                    CompanyLookup lookup = framework.Lookups.LookupCompaniesReplace(contact.Company, OperatorEnum.EqualTo, criteriaColumn);

                    if (lookup != null)
                    {
                        Act.Framework.Companies.CompanyList list = lookup.GetCompanies(null);
                        if ((list != null) && (list.Count > 0))
                        {
                            contact.SetCompanyLink(list[0]);
                            contact.Update();
                            return false;
                        }
                    }

                    // With no existing company, addCompany decides whether one is created; when it
                    // is false the contact stays unlinked.
                    if (addCompany)
                    {
                        // export to a new company - use the createCompanyFromContact
                        Act.Framework.Companies.Company comp = framework.Companies.CreateCompanyFromContact(contact);

                        // The new company is committed before the contact is linked to it, and the
                        // contact is committed after the link is set.
                        comp.Update();

                        contact.SetCompanyLink(comp);

                        contact.Update();

                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                ServerLogging.LogEvent("AddCompanyLink: Failed to create the company link", ex);
                throw new Exception("AddCompanyLink: Failed to create the company link", ex);
            }

        }
    }
}
