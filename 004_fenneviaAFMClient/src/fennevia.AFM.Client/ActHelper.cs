/*
 * Wraps a live ACT application and framework to read and write contact fields, run contact and
 * company lookups, create products, contacts, companies and fields, and reach opportunities. Three
 * contact fields found by display name (a card ID, a customer record ID and a supplier record ID)
 * carry the link to external card records. They are located by a linear scan of the contact field
 * descriptors: some members cache the result, while others search again on every call.
 * GetActContact flattens a contact into an ActContact and renames the two record ID fields to the
 * placeholders "_MyobCustomerRecordID" and "_MyobSupplierRecordID". AddContact skips those
 * placeholders when writing fields back and stores the IDs through the dedicated setters, and
 * GetFieldDisplayName maps them back to display names. Many methods log failures through
 * ClientLogging and rethrow them wrapped in a plain Exception, while the address readers and the
 * version and field checks log and return null or false instead.
 */
using Act.Framework;
using Act.Framework.MutableEntities;
using Act.Framework.Contacts;
using Act.Framework.ComponentModel;
using Act.Framework.Opportunities;
using Act.Framework.Companies;
using Act.Framework.Notes;
using Act.Shared;
using Act.Shared.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Act.Framework.Lookups;
using Act.Framework.Phones;
using fennevia.AFM.Shared;
using Act.UI;
using Act.UI.MutableEntities;
using Act.Framework.Groups;
using Act.SystemDev.ACTLanguageServices;
using Act.Framework.Database;
using System.ServiceModel;

namespace fennevia.AFM.Client
{
    /// <summary>
    /// This class is a helper for all access to data related functionality with ACT! It contains all the constant fields that are also
    /// used within the AFM server.
    /// </summary>
    public class ActHelper
    {
        #region Private Variables

        /// <summary>
        /// Filled lazily by the matching properties below. Each stays null until a lookup finds its
        /// field, after which the same descriptor is reused for the life of this helper.
        /// </summary>
        ContactFieldDescriptor _MyobCardIDFieldDescriptor;
        ContactFieldDescriptor _MyobCustomerRecordIDFieldDescriptor;
        ContactFieldDescriptor _MyobSupplierRecordIDFieldDescriptor;

        #region Constants

        /// <summary>
        /// These display names are compared exactly and case-sensitively with
        /// ContactFieldDescriptor.DisplayName in GetContactFieldFromDisplayName. A field created in
        /// ACT under any other spelling or casing is therefore not found and counts as missing.
        /// </summary>
        public const string MyobCardID_FieldName = "MYOB Card ID";
        public const string MyobCustomerRecordID_FieldName = "MYOB Customer Card ID";
        public const string MyobSupplierRecordID_FieldName = "MYOB Supplier Card ID";

        #endregion Constants

        #endregion Private Variables

        #region Public Properties

        /// <summary>
        /// Set once in the constructor from the application; every framework call in this class
        /// goes through it.
        /// </summary>
        public ActFramework CurrentFramework { get; private set; }

        public ActApplication CurrentApplication { get; private set; }

        #region Contact Fields

        /// <summary>
        /// Caches only a found descriptor. When the field is missing the scan returns null, nothing
        /// is stored, and the next access scans all contact field descriptors again. A field
        /// renamed or removed after the first hit keeps returning the cached descriptor.
        /// </summary>
        ContactFieldDescriptor MyobCardIDFieldDescriptor
        {
            get
            {
                if (_MyobCardIDFieldDescriptor == null)
                    _MyobCardIDFieldDescriptor = GetContactFieldFromDisplayName(MyobCardID_FieldName);
                return _MyobCardIDFieldDescriptor;
            }
        }

        /// <summary>
        /// Same lazy caching as MyobCardIDFieldDescriptor, for the customer record ID field. It is
        /// used by the per-contact getters and setters, MigrateMyobCardID and GetFieldDisplayName.
        /// </summary>
        ContactFieldDescriptor MyobCustomerRecordIDFieldDescriptor
        {
            get
            {
                if (_MyobCustomerRecordIDFieldDescriptor == null)
                    _MyobCustomerRecordIDFieldDescriptor = GetContactFieldFromDisplayName(MyobCustomerRecordID_FieldName);
                return _MyobCustomerRecordIDFieldDescriptor;
            }
        }
        /// <summary>
        /// Same lazy caching for the supplier record ID field. A null result means the field is
        /// absent, and callers that check for it skip their work without reporting anything.
        /// </summary>
        ContactFieldDescriptor MyobSupplierRecordIDFieldDescriptor
        {
            get
            {
                if (_MyobSupplierRecordIDFieldDescriptor == null)
                    _MyobSupplierRecordIDFieldDescriptor = GetContactFieldFromDisplayName(MyobSupplierRecordID_FieldName);
                return _MyobSupplierRecordIDFieldDescriptor;
            }
        }

        /// <summary>
        /// Read once from ClientConfig in the constructor. AddContact prefixes it to phone numbers
        /// that parse without a country code and, if that still fails, assigns it directly.
        /// </summary>
        private int DefaultCountryCode { get; set; }

        #endregion Contact Fields

        #endregion Public Properties

        #region Constructor

        /// <summary>
        /// Requires a non-null application, since its ActFramework is read immediately. A later
        /// change to ClientConfig.DefaultCountryCode is not seen by an existing instance.
        /// </summary>
        public ActHelper(ActApplication application)
        {
            this.CurrentApplication = application;
            this.CurrentFramework = application.ActFramework;
            this.DefaultCountryCode = ClientConfig.DefaultCountryCode;
        }

        #endregion Constructor

        #region Login User

        /// <summary>
        /// Gets the username of the logged in ACT user
        /// </summary>
        public void UpdateLoggedInUser()
        {
            // Any failure while reading the framework, including a null CurrentUser, leaves
            // LoginUsername null instead of propagating. Callers must treat null as "not logged on
            // or unknown", and LoginUsername stays null until this method has run at least once.
            try
            {
                if (this.CurrentFramework != null && this.CurrentFramework.IsLoggedOn)
                {
                    this.LoginUsername = this.CurrentFramework.CurrentUser.UserLogOn;
                }
                else
                {
                    this.LoginUsername = null;
                }
            }
            catch
            {
                this.LoginUsername = null;
            }
        }

        /// <summary>
        /// Our plugin no longer supports ACT 6 and anything below
        /// </summary>
        /// <returns></returns>
        public bool IsACTVersionValid()
        {
            // Returns true unconditionally, so no caller is ever turned away by this check.
            return true;
        }

        /// <summary>
        /// We Check If We Are Using The New Opportunity Module (ACT2010) Or The Old Leads Module (Such As ACT6)
        /// </summary>
        /// <returns></returns>
        public bool IsUsingNewOpportunities()
        {
            try
            {
                // ProductVersion is expected in dotted form; only the text before the first dot is
                // parsed.
                string version = this.CurrentApplication.ProductVersion;

                int majorVersion;
                // Example: "12.0.409" gives "12" and returns true, while "11.5" returns false. A
                // non-numeric lead such as "x.1" fails TryParse and gives false, and a null
                // version throws on Split, which the catch turns into a logged false.
                return int.TryParse(version.Split('.')[0], out majorVersion) && majorVersion >= 12;
            }
            catch (Exception ex)
            {
                ClientLogging.Log("Failed to check whether this version of ACT uses the new style of opportunities.", ex);
                return false;
            }
        }

        /// <summary>
        /// Our plugin requires 2 fields in ACT! This function verifies that
        /// the user has setuop these fields
        /// </summary>
        public bool AreAFMFieldsAvailable()
        {
            // Searches the descriptors twice without using the cached properties, so a newly
            // created field is detected at once. Only the customer and supplier record ID fields
            // are required; the card ID field is not checked. Lookup errors are logged and
            // reported as false.
            try
            {
                ContactFieldDescriptor myobCustomerCardIDFieldDescriptor = this.GetContactFieldFromDisplayName(MyobCustomerRecordID_FieldName);
                ContactFieldDescriptor myobSupplierCardIDFieldDescriptor = this.GetContactFieldFromDisplayName(MyobSupplierRecordID_FieldName);

                if (myobCustomerCardIDFieldDescriptor != null && myobSupplierCardIDFieldDescriptor != null)
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                ClientLogging.Log("Failed to check whether the 'MYOB Customer Card ID' and 'MYOB Supplier Card ID' fields are available.", ex);
                return false;
            }
        }

        /// <summary>
        /// Gets the username of the logged in ACT user
        /// </summary>
        public string LoginUsername { get; private set; }

        #endregion Login User

        #region Current Contact

        /// <summary>
        /// Gets the Current ACT Contact
        /// </summary>
        public Contact CurrentContact
        {
            get
            {
                // Returns whatever ACT's application state holds, which is null when no contact is
                // selected. Many members below dereference it without a check.
                return this.CurrentApplication.ApplicationState.CurrentContact;
            }
        }

        /// <summary>
        /// Returns the current ACT! contact as a ActContact class
        /// </summary>
        public ActContact CurrentActContact
        {
            get
            {
                // Returns null when no contact is current, so null is never passed into
                // GetActContact.
                Contact contact = this.CurrentContact;

                if (contact != null)
                {
                    return this.GetActContact(contact);
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Returns the given contact as a ActContact class. This class uses AFMFields for
        /// passing attributes to the AFM server. MYOB Customer Card ID and MYOB Supplier Card ID are specialist types
        /// as we check the fieldname in the AFM server to determine whether it's a Customer or Supplier Card ID
        /// </summary>
        /// <param name="contact"></param>
        /// <returns></returns>
        public ActContact GetActContact(Act.Framework.Contacts.Contact contact)
        {
            // Every contact field descriptor is copied as an attribute keyed by its internal Name,
            // so the result mirrors the whole field list of the database.
            ActContact actContact = new ActContact();

            // ContactFields fetches a fresh descriptor array on each access; it is read once here,
            // before the loop.
            var contactFields = this.ContactFields;
            foreach (var contactField in contactFields)
            {
                string fieldName = contactField.Name;
                object fieldData;
                // Picture fields are never read and are sent as an empty string.
                if (contactField.ACTFieldType != Act.Framework.Database.FieldDataType.Picture)
                    fieldData = this.GetFieldData(contact, fieldName);
                else
                    fieldData = "";

                // MyobSupplierRecordIDFieldName and MyobCustomerRecordIDFieldName each rescan all
                // descriptors and throw when their field is missing. This method therefore fails
                // unless both record ID fields exist, and each loop pass repeats both scans. The
                // renamed keys are the placeholders that AddContact skips and GetFieldDisplayName
                // maps back.
                if (fieldName == MyobSupplierRecordIDFieldName) fieldName = "_MyobSupplierRecordID";
                if (fieldName == MyobCustomerRecordIDFieldName) fieldName = "_MyobCustomerRecordID";

                actContact.SetAttribute(fieldName, fieldData);
            }

            return actContact;          
        }

        #endregion Current Contact
       
        /// <summary>
        /// Gets the MYOB Record ID (KeyValue) From The Current Contact
        /// </summary>
        /// <returns></returns>
        public int? CurrentMYOBCustomerCardRecordID
        {
            get
            {
                // Throws a wrapped exception when the customer record ID field is missing or no
                // contact is current. Only a boxed int is returned, so any other stored type
                // yields null, just as an empty field does.
                object myobCardRecordID = this.CurrentFieldDataFromDisplayName(MyobCustomerRecordID_FieldName);
                if (myobCardRecordID is int)
                    return (int)myobCardRecordID;
                else
                    return null;
            }
        }

        /// <summary>
        /// Gets the MYOB Record ID (KeyValue) From The Current Contact
        /// </summary>
        /// <returns></returns>
        public int? CurrentMYOBSupplierCardRecordID
        {
            get
            {
                // Same rules as the customer property: a missing field throws, and a non-int or
                // empty value returns null.
                object myobCardRecordID = this.CurrentFieldDataFromDisplayName(MyobSupplierRecordID_FieldName);
                if (myobCardRecordID is int)
                    return (int)myobCardRecordID;
                else
                    return null;   
            }
        }

        /// <summary>
        /// Gets The MYOB Card ID (Code) From A Specified ACT Contact
        /// </summary>
        /// <param name="contact">Contact</param>
        /// <returns></returns>
        public string GetContactMyobCardID(Contact contact)
        {
            // Uses the cached descriptor; a missing field and a value that is not a string both
            // give null.
            if (this.MyobCardIDFieldDescriptor != null)
            {
                object fieldData = this.MyobCardIDFieldDescriptor.GetValue(contact);
                if (fieldData != null && fieldData is string)
                    return (string)fieldData;
                else
                    return null;
            }
            else
                return null;
        }

        /// <summary>
        /// Gets The MYOB Customer Card Record ID (KeyValue) From A Specified ACT Contact
        /// </summary>
        /// <param name="contact">Contact</param>
        /// <returns></returns>
        public int? GetContactMyobCustomerCardRecordID(Contact contact)
        {
            // A missing field, an empty value or a non-int value all give null. Unlike
            // CurrentMYOBCustomerCardRecordID, no exception is raised here for a missing field.
            if (this.MyobCustomerRecordIDFieldDescriptor != null)
            {
                object fieldData = this.MyobCustomerRecordIDFieldDescriptor.GetValue(contact);
                if (fieldData != null && fieldData is int)
                    return (int)fieldData;
                else
                    return null;
            }
            else
                return null;
        }

        /// <summary>
        /// Gets The MYOB Supplier Card Record ID (KeyValue) From A Specified ACT Contact
        /// </summary>
        /// <param name="contact">Contact</param>
        /// <returns></returns>
        public int? GetContactMyobSupplierCardRecordID(Contact contact)
        {
            // Mirrors the customer version, reading the supplier record ID field through its
            // cached descriptor.
            if (this.MyobSupplierRecordIDFieldDescriptor != null)
            {
                object fieldData = this.MyobSupplierRecordIDFieldDescriptor.GetValue(contact);
                if (fieldData != null && fieldData is int)
                    return (int)fieldData;
                else
                    return null;
            }
            else
                return null;
        }

        /// <summary>
        /// Returns the internal field Name, which is the key GetActContact compares against. A
        /// missing field is logged and thrown, and each access rescans the descriptors.
        /// </summary>
        public string MyobCustomerRecordIDFieldName
        {
            get
            {
                ContactFieldDescriptor myobCardRecordIDFieldDescriptor = this.GetContactFieldFromDisplayName(MyobCustomerRecordID_FieldName);
                if (myobCardRecordIDFieldDescriptor != null)
                    return myobCardRecordIDFieldDescriptor.Name;
                else
                {
                    ClientLogging.Log("The MYOB Customer Record ID field has not been setup on this ACT! database");
                    throw new Exception("The MYOB Customer Record ID field has not been setup on this ACT! database");
                }
                   
            }
        }

        /// <summary>
        /// Supplier counterpart: returns the internal Name, and logs and throws when the field is
        /// absent.
        /// </summary>
        public string MyobSupplierRecordIDFieldName
        {
            get
            {
                ContactFieldDescriptor myobCardRecordIDFieldDescriptor = this.GetContactFieldFromDisplayName(MyobSupplierRecordID_FieldName);
                if (myobCardRecordIDFieldDescriptor != null)
                    return myobCardRecordIDFieldDescriptor.Name;
                else
                {
                    ClientLogging.Log("The MYOB Supplier Record ID field has not been setup on this ACT! database");
                    throw new Exception("The MYOB Supplier Record ID field has not been setup on this ACT! database");
                }
            }
        }

        /// <summary>
        /// Returns the database ColumnName of the customer record ID field rather than its field
        /// Name, and throws when the field is missing.
        /// </summary>
        public string MyobCustomerRecordIDColumnName
        {
            get
            {
                ContactFieldDescriptor myobCardRecordIDFieldDescriptor = this.GetContactFieldFromDisplayName(MyobCustomerRecordID_FieldName);
                if (myobCardRecordIDFieldDescriptor != null)
                    return myobCardRecordIDFieldDescriptor.ColumnName;
                else
                {
                    ClientLogging.Log("The MYOB Card Record ID field has not been setup on this ACT! database");
                    throw new Exception("The MYOB Card Record ID field has not been setup on this ACT! database");
                }
            }
        }

        /// <summary>
        /// Sets The Value Of The MYOB Record ID (KeyValue) On The Current Contact
        /// </summary>
        /// <param name="myobCardRecordID"></param>
        public void SetCurrentMYOBCustomerCardRecordID(int? myobCardRecordID)
        {
            // The descriptor is not null-checked, so the customer record ID field must exist (see
            // AreAFMFieldsAvailable) and a contact must be current. Otherwise a
            // NullReferenceException escapes.
            ContactFieldDescriptor myobCardRecordIDFieldDescriptor = this.GetContactFieldFromDisplayName(MyobCustomerRecordID_FieldName);
            // A null argument clears the field rather than leaving it unchanged, unlike
            // SetContactMyobCardIDs.
            if (myobCardRecordID.HasValue)
                myobCardRecordIDFieldDescriptor.SetValue(this.CurrentApplication.ApplicationState.CurrentContact, myobCardRecordID.Value);
            else
                myobCardRecordIDFieldDescriptor.SetValue(this.CurrentApplication.ApplicationState.CurrentContact, null);
            // Update commits the change; without it the value would stay only on the in-memory
            // contact.
            this.CurrentApplication.ApplicationState.CurrentContact.Update();
        }

        /// <summary>
        /// Sets The Value Of The MYOB Record ID (KeyValue) On The Current Contact
        /// </summary>
        /// <param name="myobCardRecordID"></param>
        public void SetCurrentMYOBSupplierCardRecordID(int? myobCardRecordID)
        {
            // Same preconditions as the customer setter: the supplier field must exist and a
            // contact must be current. A null argument clears the field.
            ContactFieldDescriptor myobCardRecordIDFieldDescriptor = this.GetContactFieldFromDisplayName(MyobSupplierRecordID_FieldName);
            if (myobCardRecordID.HasValue)
                myobCardRecordIDFieldDescriptor.SetValue(this.CurrentApplication.ApplicationState.CurrentContact, myobCardRecordID.Value);
            else
                myobCardRecordIDFieldDescriptor.SetValue(this.CurrentApplication.ApplicationState.CurrentContact, null);
            this.CurrentApplication.ApplicationState.CurrentContact.Update();
        }

        /// <summary>
        /// This function assumes that you've already performed one login query and the MYOB and MYOBCustomer tables are populated.
        /// It moves the value of the MYOB Card ID field over to the MYOB Customer ID field. This is useful for a user
        /// moving from AFM v1.3.4.1 and below to a newer version.
        /// </summary>
        /// <param name="contact"></param>
        public void MigrateMyobCardID(Contact contact, int myobCardRecordID)
        {
            // Both cached descriptors must resolve, otherwise nothing is written and no error is
            // reported. The supplied record ID is written and the card ID field is cleared in one
            // Update, so the old value is not kept. The card ID value itself is never read or
            // checked here.
            if (this.MyobCardIDFieldDescriptor != null && this.MyobCustomerRecordIDFieldDescriptor != null)
            {
                this.MyobCustomerRecordIDFieldDescriptor.SetValue(contact, myobCardRecordID);
                this.MyobCardIDFieldDescriptor.SetValue(contact, null);
                contact.Update();
            }
        }

        /// <summary>
        /// Sets The MYOB Card Record ID (KeyValue) On A Specified ACT Contact
        /// </summary>
        /// <param name="contact">Contact</param>
        public void SetContactCustomerMyobCardID(Contact contact, int myobCustomerCardID)
        {
            // Does nothing, without reporting it, when the customer record ID field is missing;
            // otherwise it writes the value and commits it with Update.
            if (this.MyobCustomerRecordIDFieldDescriptor != null)
            {
                this.MyobCustomerRecordIDFieldDescriptor.SetValue(contact, myobCustomerCardID);
                contact.Update();
            }
        }

        /// <summary>
        /// Sets The MYOB Card Record ID (KeyValue) On A Specified ACT Contact
        /// </summary>
        /// <param name="contact">Contact</param>
        public void SetContactSupplierMyobCardID(Contact contact, int myobSupplierCardID)
        {
            // Does nothing when the supplier record ID field is missing. AddContact relies on this
            // Update to commit a new supplier contact.
            if (this.MyobSupplierRecordIDFieldDescriptor != null)
            {
                this.MyobSupplierRecordIDFieldDescriptor.SetValue(contact, myobSupplierCardID);
                contact.Update();
            }
        }

        /// <summary>
        /// A null argument or a missing field leaves that field untouched. Update still runs even
        /// when neither value was written.
        /// </summary>
        public void SetContactMyobCardIDs(Contact contact, int? myobCustomerCardID, int? myobSupplierCardID)
        {
            if (myobCustomerCardID.HasValue && this.MyobCustomerRecordIDFieldDescriptor != null)
                this.MyobCustomerRecordIDFieldDescriptor.SetValue(contact, myobCustomerCardID.Value);

            if (myobSupplierCardID.HasValue && this.MyobSupplierRecordIDFieldDescriptor != null)
                this.MyobSupplierRecordIDFieldDescriptor.SetValue(contact, myobSupplierCardID.Value);

            contact.Update();
        }

        #region ACT Contact Fields

        public List<ContactFieldDescriptor> ContactFields
        {
            get
            {
                // A null array from the framework becomes an empty list, so callers can iterate
                // without a null check.
                ContactFieldDescriptor[] contactFields = CurrentFramework.Contacts.GetContactFieldDescriptors();
                if (contactFields != null)
                    return contactFields.ToList();
                else
                    return new List<ContactFieldDescriptor>();
            }
        }

        public object GetCurrentFieldData(string fieldName)
        {
            ContactFieldDescriptor contactFieldDescriptor = null;

            // Looks up by internal field name, such as "TBL_CONTACT.FIRSTNAME", not by display
            // name. The descriptor is not null-checked, so an unknown name throws a
            // NullReferenceException.
            contactFieldDescriptor = this.CurrentApplication.ActFramework.Contacts.GetContactFieldDescriptor(fieldName);

            return contactFieldDescriptor.GetValue(this.CurrentApplication.ApplicationState.CurrentContact);
        }

        public object GetFieldData(Contact contact, string fieldName)
        {
            ContactFieldDescriptor contactFieldDescriptor = null;

            // Same internal-name lookup and unchecked descriptor as GetCurrentFieldData, but it
            // reads from the given contact.
            contactFieldDescriptor = this.CurrentApplication.ActFramework.Contacts.GetContactFieldDescriptor(fieldName);

            return contactFieldDescriptor.GetValue(contact);
        }

        public T GetFieldData<T>(Contact contact, string fieldName)
        {
            object fieldData = this.GetFieldData(contact, fieldName);
            // A value of another type is treated like an empty one. For example, a numeric field
            // read with T = string gives null, and a string field read with T = int gives 0.
            if (fieldData != null && fieldData is T)
                return (T)fieldData;

            return default(T);
        }

        public T CurrentFieldData<T>(string fieldName)
        {
            // Same type rule as GetFieldData<T>, applied to the current contact.
            object fieldData = this.GetCurrentFieldData(fieldName);
            if (fieldData != null && fieldData is T)
                return (T)fieldData;

            return default(T);
        }

        public ContactFieldDescriptor GetContactFieldFromDisplayName(string displayName)
        {
            try
            {
                // Linear scan over a fresh descriptor array; the first descriptor whose
                // DisplayName equals displayName exactly wins, and null means no match. Any
                // framework error is logged and rethrown wrapped, so a null result and an
                // exception mean different things to callers.
                ContactFieldDescriptor[] contactFields = CurrentFramework.Contacts.GetContactFieldDescriptors();
                for (int i = 0; i <= contactFields.Length - 1; i++)
                {
                    ContactFieldDescriptor contactFieldDescriptor = contactFields[i];
                    if (contactFieldDescriptor.DisplayName == displayName)
                        return contactFieldDescriptor;
                }
                return null;
            }
            catch (Exception ex)
            {
                ClientLogging.Log("GetContactFieldFromDisplayName: Error occurred while searching for the contact field with the display name: " + displayName, ex);
                throw new System.Exception("GetContactFieldFromDisplayName: Error occurred while searching for the contact field with the display name: " + displayName, ex);
            }
        }

        public CompanyFieldDescriptor GetCompanyFieldFromDisplayName(string displayName)
        {
            try
            {
                Act.Framework.Companies.CompanyFieldDescriptor[] companyFields = CurrentFramework.Companies.GetCompanyFieldDescriptors();
                // Unlike the contact search, display names here match case-insensitively under the
                // current culture, so "company" finds "Company".
                foreach (var companyField in companyFields)                    
                    if (companyField.DisplayName.Equals(displayName, StringComparison.CurrentCultureIgnoreCase))
                        return companyField;                
                return null;
            }
            catch (Exception ex)
            {
                ClientLogging.Log("GetCompanyFieldFromDisplayName: Error occurred while searching for the company field with the display name: " + displayName, ex);
                throw new System.Exception("GetCompanyFieldFromDisplayName: Error occurred while searching for the company field with the display name: " + displayName, ex);
            }
        }

        public object CurrentFieldDataFromDisplayName(string displayName)
        {
            try
            {
                // A missing field is turned into an exception here, which the catch below logs and
                // wraps again, so callers see two layers of wrapping.
                Act.Framework.Contacts.ContactFieldDescriptor actField = this.GetContactFieldFromDisplayName(displayName);
                if (actField == null)
                    throw new Exception("Failed to find ACT field with the display name: " + displayName);
                return actField.GetValue(this.CurrentApplication.ApplicationState.CurrentContact);
            }
            catch (Exception ex)
            {
                ClientLogging.Log("Failed to get the current contact data for the field with display name: " + displayName, ex);
                throw new System.Exception("Failed to get the current contact data for the field with display name: " + displayName, ex);
            }
        }

        /// <summary>
        /// Gets the name of the current contact from ACT
        /// </summary>
        public string CurrentContactDisplayName
        {
            get
            {
                // These are internal names read with CurrentFieldData<string>, so a missing value
                // gives null, which string.Format prints as empty.
                string firstName = this.CurrentFieldData<string>("TBL_CONTACT.FIRSTNAME");
                string lastName = this.CurrentFieldData<string>("TBL_CONTACT.LASTNAME");
                string company = this.CurrentFieldData<string>("TBL_CONTACT.COMPANYNAME");

                // Example: last name "Last", first name "First" and company "Co" give "Last, First
                // (Co)". With an empty company the result is "Last, First".
                if (!string.IsNullOrEmpty(company))
                    return string.Format("{0}, {1} ({2})", lastName, firstName, company);
                else
                    return string.Format("{0}, {1}", lastName, firstName);
            }
        }
        #endregion ACT Contact Fields

        #region Contact Fields

        /// <summary>
        /// Returns The ACT! Business Tab Address For A Specified Contact UUID
        /// </summary>
        /// <param name="contactID">Contact UUID</param>
        /// <returns></returns>
        public MyobCacheCardAddress GetContactAddress(Guid contactID)
        {
            try
            {
                // Stays null when no contact has the ID, so callers get null both for an unknown
                // contact and for any failure caught below.
                MyobCacheCardAddress address = null;

                // GetContactUsingID throws on framework errors; the catch here turns that into a
                // logged null.
                Contact contact = this.GetContactUsingID(contactID);

                if (contact != null)
                {
                    address = new MyobCacheCardAddress();

                    // Each line reads one business address field by internal name; non-string or
                    // empty values become null in the address.
                    address.StreetLine1 = this.GetFieldData<string>(contact, "TBL_CONTACT.BUSINESS_LINE1");
                    address.StreetLine2 = this.GetFieldData<string>(contact, "TBL_CONTACT.BUSINESS_LINE2");
                    address.StreetLine3 = this.GetFieldData<string>(contact, "TBL_CONTACT.BUSINESS_LINE3");
                    address.City = this.GetFieldData<string>(contact, "TBL_CONTACT.BUSINESS_CITY");
                    address.State = this.GetFieldData<string>(contact, "TBL_CONTACT.BUSINESS_STATE");
                    address.Country = this.GetFieldData<string>(contact, "TBL_CONTACT.BUSINESS_COUNTRYNAME");
                    address.Postcode = this.GetFieldData<string>(contact, "TBL_CONTACT.BUSINESS_POSTALCODE");
                }

                return address;
            }
            catch (Exception ex)
            {
                ClientLogging.Log("Failed to retreive the provided ACT! contact's business address", ex);
                return null;
            }
        }

        /// <summary>
        /// Returns The ACT! Home Tab Address For A Specified Contact
        /// </summary>
        /// <param name="contactID">Contact UUID</param>
        /// <returns></returns>
        public MyobCacheCardAddress GetContactHomeAddress(Guid contactID)
        {
            try
            {
                MyobCacheCardAddress address = null;

                // Same flow as GetContactAddress, reading the home address fields instead.
                Contact contact = this.GetContactUsingID(contactID);

                if (contact != null)
                {
                    address = new MyobCacheCardAddress();

                    address.StreetLine1 = this.GetFieldData<string>(contact, "TBL_CONTACT.HOME_LINE1");
                    address.StreetLine2 = this.GetFieldData<string>(contact, "TBL_CONTACT.HOME_LINE2");
                    address.StreetLine3 = this.GetFieldData<string>(contact, "TBL_CONTACT.HOME_LINE3");
                    address.City = this.GetFieldData<string>(contact, "TBL_CONTACT.HOME_CITY");
                    address.State = this.GetFieldData<string>(contact, "TBL_CONTACT.HOME_STATE");
                    address.Country = this.GetFieldData<string>(contact, "TBL_CONTACT.HOME_COUNTRYNAME");
                    address.Postcode = this.GetFieldData<string>(contact, "TBL_CONTACT.HOME_POSTALCODE");
                }

                return address;
            }
            catch (Exception ex)
            {
                ClientLogging.Log("Failed to retreive the provided ACT! contact's business address", ex);
                return null;
            }
        }
        #endregion Contact Fields

        #region The Current Contact

        /// <summary>
        /// Returns The ACT! Business Tab Address For The Current Contact
        /// </summary>
        /// <returns></returns>
        public MyobCacheCardAddress CurrentContactAddress
        {
            get
            {
                try
                {
                    // With no current contact, reading ID throws a NullReferenceException, which
                    // is caught and returned as null.
                    return this.GetContactAddress(this.CurrentApplication.ApplicationState.CurrentContact.ID);
                }
                catch (Exception ex)
                {
                    ClientLogging.Log("Failed to retreive the current ACT! contact's business address", ex);     
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns The ACT! Home Tab Address For The Current Contact
        /// </summary>
        /// <returns></returns>
        public MyobCacheCardAddress CurrentContactHomeAddress
        {
            get
            {
                try
                {
                    // Same null handling as CurrentContactAddress, for the home address fields.
                    return this.GetContactHomeAddress(this.CurrentApplication.ApplicationState.CurrentContact.ID);
                }
                catch (Exception ex)
                {
                    ClientLogging.Log("Failed to retreive the current ACT! contact's home address", ex);
                    return null;
                }
            }
        }

        #endregion The Current Contact

        #region All Contacts

        public ContactList AllContacts
        {
            get
            {
                // Queries the framework on every access rather than holding a list.
                return this.CurrentFramework.Contacts.GetContacts(null);
            }
        }
        #endregion All Contacts

        #region OpportunityHelper
        
        public OpportunityHelper GetOpportunityHelper()
        {
            try
            {
                // Builds a new OpportunityHelper on every call; any constructor failure is wrapped
                // without being logged.
                return new OpportunityHelper(this.CurrentFramework);
            }
            catch (Exception ex)
             {
                throw new Exception("Failed to get the opportunity helper for the current version of ACT!", ex);
            }
        }
        #endregion OpportunityHelper

        #region Opportunities

        /// <summary>
        /// Returns a list of the current opportunities linked to the current contact in ACT
        /// </summary>
        /// <returns></returns>
        public List<Opportunity> GetCurrentOpportunities()
        {
            OpportunityHelper opportunityHelper = this.GetOpportunityHelper();
            if (opportunityHelper != null)
            {
                // Requires a current contact, whose ID is passed to the helper.
                List<object> opps = opportunityHelper.GetCurrentOpportunities(this.CurrentContact.ID);
                List<Opportunity> opportunities = new List<Opportunity>();
                foreach (var o in opps)
                {
                    // The helper returns plain objects. Anything that is not an Opportunity is
                    // dropped, so the list can be shorter than what the helper found.
                    if (o is Opportunity)
                        opportunities.Add((Opportunity)o);
                }
                return opportunities;
            }
            else
                throw new Exception("Failed to get an IOpportunityHelper object to return the current opportunities");
        }

        /// <summary>
        /// Returns an Opportunity or an OldOppotunities (ACT! 6 and ealrier)
        /// </summary>
        /// <param name="opportunityID"></param>
        /// <returns></returns>
        public object GetOpportunity(Guid opportunityID)
        {
            OpportunityHelper opportunityHelper = this.GetOpportunityHelper();
            if (opportunityHelper != null)
            {
                // The result is passed through untyped, so callers must test its type themselves.
                return opportunityHelper.GetOpportunity(opportunityID);
            }
            else
                throw new Exception("Failed to get an IOpportunityHelper object to return the opportunity based on the ID provided");
        }
        #endregion Opportunities

        #region Selected Contacts

        public void GetLinkedCardRecordIDs(out List<int> supplierCards, out List<int> customerCards)
        {
            // The out lists are created first, so they are non-null even when one of the checks
            // below throws.
            supplierCards = new List<int>();
            customerCards = new List<int>();

            ContactFieldDescriptor customerRecordIDFieldDescriptor = this.GetContactFieldFromDisplayName(MyobCustomerRecordID_FieldName);
            ContactFieldDescriptor supplierRecordIDFieldDescriptor = this.GetContactFieldFromDisplayName(MyobSupplierRecordID_FieldName);

            // A UserException is raised for a missing field or criteria column before any lookup
            // runs.
            if (customerRecordIDFieldDescriptor == null) throw new UserException(String.Format("Could not find the '{0}' field", MyobCustomerRecordID_FieldName));
            if (supplierRecordIDFieldDescriptor == null) throw new UserException(String.Format("Could not find the '{0}' field", MyobSupplierRecordID_FieldName));

            CriteriaColumn customerRecordIDColumn = this.GetContactCriteriaColumn(customerRecordIDFieldDescriptor);
            CriteriaColumn supplierRecordIDColumn = this.GetContactCriteriaColumn(supplierRecordIDFieldDescriptor);

            if (customerRecordIDColumn == null) throw new UserException(String.Format("Could not find the '{0}' column", MyobCustomerRecordID_FieldName));
            if (supplierRecordIDColumn == null) throw new UserException(String.Format("Could not find the '{0}' column", MyobSupplierRecordID_FieldName));

            List<Criteria> criteriaList = new List<Criteria>();

            // Two IsNotNull criteria over the two columns, the first marked Or and the second And,
            // are handed to LookupContacts as one search.
            criteriaList.Add(new Criteria(LogicalOperator.Or, 0, 0, customerRecordIDColumn, OperatorEnum.IsNotNull, ValueEnum.NotNull));
            criteriaList.Add(new Criteria(LogicalOperator.And, 0, 0, supplierRecordIDColumn, OperatorEnum.IsNotNull, ValueEnum.NotNull));

            ContactList contacts = this.LookupContacts(criteriaList);

            // A contact adds to a list only when its value is a boxed int. The same record ID
            // linked to two contacts is added twice, since nothing removes duplicates.
            foreach (Contact contact in contacts)
            {
                int? customerCard = this.GetContactMyobCustomerCardRecordID(contact);
                if (customerCard.HasValue)
                    customerCards.Add(customerCard.Value);

                int? supplierCard = this.GetContactMyobSupplierCardRecordID(contact);
                if (supplierCard.HasValue)
                    supplierCards.Add(supplierCard.Value);
            }
        }

        #endregion Selected Contacts

        #region All Fields

        /// <summary>
        /// Returns all the fields from the ACT! database
        /// </summary>
        /// <param name="includeReadOnlyFields">Whether to include read only fields</param>
        /// <returns></returns>
        public List<ActFieldInfo> GetAllFields(bool includeReadOnlyFields)
        {
            try
            {
                ContactFieldDescriptor[] actFields = CurrentFramework.Contacts.GetContactFieldDescriptors();
                List<ActFieldInfo> fieldsInfo = new List<ActFieldInfo>();

                foreach (ContactFieldDescriptor actFieldDescriptor in actFields)
                {
                    // Equivalent to includeReadOnlyFields || !IsReadOnly: with false, read-only
                    // fields are left out; with true, every field is included.
                    if (includeReadOnlyFields || (!includeReadOnlyFields && !actFieldDescriptor.IsReadOnly))
                        fieldsInfo.Add(new ActFieldInfo(actFieldDescriptor.Name, actFieldDescriptor.DisplayName));
                }
                return fieldsInfo;
            }
            catch (Exception ex)
            {
                ClientLogging.Log("Failed to retreive all the fields from ACT!", ex);
                throw new Exception("Failed to retreive all the fields from ACT!", ex);
            }
        }
        #endregion All Fields

        #region Contact List

        /// <summary>
        /// Returns a ContactList using the contact ids to gather the contacts from ACT
        /// </summary>
        /// <param name="contactIDs"></param>
        /// <returns></returns>
        public ContactList GetContactListUsingIDs(List<Guid> contactIDs)
        {
            try
            {
                // A null list throws on ToArray and is wrapped like any framework error.
                return this.CurrentFramework.Contacts.GetContactsByID(null, contactIDs.ToArray());  
            }
            catch (Exception ex)
            {
                ClientLogging.Log("Failed to generate a list of ACT! contacts using the contact IDs", ex);
                throw new Exception("Failed to generate a list of ACT! contacts using the contact IDs", ex);
            }
        }

        /// <summary>
        /// Returns the ACT! contact using the contactID provided
        /// </summary>
        /// <param name="contactID"></param>
        /// <returns></returns>
        public Contact GetContactUsingID(Guid contactID)
        {
            try
            {
                // Returns the first contact found or null. Framework errors are logged and
                // rethrown wrapped, so null means only "not found".
                ContactList contactList = this.CurrentFramework.Contacts.GetContactsByID(null, new Guid[] { contactID });
                if (contactList != null && contactList.Count > 0)
                    return contactList[0];

                return null;
            }
            catch (Exception ex)
            {
                ClientLogging.Log("Failed to retrieve the ACT! contact using the ID provided", ex);
                throw new Exception("Failed to retrieve the ACT! contact using the ID provided", ex);
            }
        }

        /// <summary>
        /// Load the contacts of contactList as the new ACT! lookup
        /// so they appear as the contact lit in ACT! and allows the user
        /// to easily navigate through the list
        /// </summary>
        /// <param name="contactList"></param>
        public void SetCurrentLookup(ContactList contactList)
        {
            try
            {
                // Hands the list to ACT's UI lookup manager so it becomes the list shown to the
                // user; failures are logged and wrapped.
                this.CurrentApplication.UILookupManager.LookupContacts(contactList);
            }
            catch (Exception ex)
            {
                ClientLogging.Log("Failed to set the current lookup in ACT! using the contact list provided", ex);
                throw new Exception("Failed to set the current lookup in ACT! using the contact list provided", ex);
            }
        }

        /// <summary>
        /// Returns the CriteriaColumn for the contact field descriptor with the fieldname provided
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public CriteriaColumn GetContactCriteriaColumn(string fieldName)
        {
            // The argument is the internal field Name. An unknown name throws here rather than
            // returning null.
            ContactFieldDescriptor fieldDescriptor = this.GetFieldDescriptor(fieldName);
            if (fieldDescriptor != null)
            {
                return this.GetContactCriteriaColumn(fieldDescriptor);
            }
            else
            {
                throw new Exception(string.Format("A field descriptor cannot be found for the ACT! field '{0}' to return a CriteriaColumn", fieldName));
            }
        }

        /// <summary>
        /// Returns the CriteriaColumn for the contact field descriptor provided
        /// </summary>
        /// <param name="fieldDescriptor"></param>
        /// <returns></returns>
        public CriteriaColumn GetContactCriteriaColumn(ContactFieldDescriptor fieldDescriptor)
        {
            // No null check is made; the descriptor is passed straight to the framework.
            return this.CurrentFramework.Lookups.GetCriteriaColumn(fieldDescriptor);
        }

        /// <summary>
        /// Searches all the ACT! contacts with particular field values
        /// </summary>
        public ContactList LookupContacts(ContactFieldDescriptor fieldDesc, OperatorEnum op, object value)
        {
            try
            {
                CriteriaColumn criteriaColumn = this.GetContactCriteriaColumn(fieldDesc);
                // Builds a single criterion that combines the given operator and value with And.
                Criteria[] criteria = new[] { new Criteria(LogicalOperator.And, 0, 0, criteriaColumn, op, value) };

                // Runs through LookupContactsReplace with the same two true flags as the list
                // overload, then reads the resulting contacts.
                ContactLookup cLookup = this.CurrentFramework.Lookups.LookupContactsReplace(criteria, true, true);
                return cLookup.GetContacts(null);
            }
            catch (Exception ex)
            {
                ClientLogging.Log("Failed to generate a lookup of ACT contacts based on the fieldname, operator and value provided", ex);
                throw new Exception("Failed to generate a lookup of ACT contacts based on the fieldname, operator and value provided", ex);
            }
        }

        // v3.8.1.13- Added this function so we can lookup contacts using more than 1 criteria
        public ContactList LookupContacts(List<Criteria> criteriaList)
        {
            try
            {
                // The criteria are passed in list order; GetLinkedCardRecordIDs depends on this to
                // combine its two conditions.
                ContactLookup cLookup = this.CurrentFramework.Lookups.LookupContactsReplace(criteriaList.ToArray(), true, true);
                return cLookup.GetContacts(null);
            }
            catch (Exception ex)
            {
                ClientLogging.Log("Failed to generate a lookup of ACT contacts based on the criteria list provided", ex);
                throw new Exception("Failed to generate a lookup of ACT contacts based on the criteria list provided", ex);
            }
        }

        /// <summary>
        /// We need to refresh current contact's data, 
        /// so that the changes done to custom fields are reflected in context of ACT!
        /// </summary>
        public void RefreshCurrentContactData()
        {
            try
            {
                // Refreshes the whole current contact list, not only the current contact, so field
                // changes made through the framework show up in ACT's view.
                this.CurrentApplication.ApplicationState.CurrentContactList.RefreshData();
            }
            catch (Exception ex)
            {
                ClientLogging.Log("Failed to refresh the current ACT! contact's data", ex);
                throw new Exception("Failed to refresh the current ACT! contact's data", ex);
            }
        }
        #endregion Contact List

        #region Product

        /// <summary>
        /// If the product doesn't already exist, add it to ACT.
        /// Returns true if the product was added to ACT. Else false.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="itemNumber"></param>
        /// <param name="price"></param>
        /// <returns>bool</returns>
        public bool AddProduct(string name, string itemNumber, double price)
        {
            try
            {
                // A null framework or product collection throws inside the try. It is therefore
                // logged here and again by the catch, and reaches the caller wrapped twice.
                if (this.CurrentFramework != null && this.CurrentFramework.Products != null)
                {
                    // Duplicates are judged by name only, so a new item number under an existing
                    // name is still refused.
                    if (!this.CurrentFramework.Products.ProductExists(name))
                    {
                        // The price is converted from double to decimal. A value outside the
                        // decimal range throws an OverflowException, which the catch wraps.
                        this.CurrentFramework.Products.CreateProduct(name, itemNumber, (decimal)price, 0);
                        return true;
                    }
                    else
                    {
                        // Product already exists with same name:
                        ClientLogging.Log(string.Format("The following product was not added as the product name already exists in ACT!. Item Number: '{0}' Item name: '{1}'", itemNumber, name));
                        return false;
                    }
                }
                else
                {
                    ClientLogging.Log("The ACT! framework and/or ACT! products collections are null. Products cannot be added at this time");
                    throw new Exception("The ACT! framework and/or ACT! products collections are null. Products cannot be added at this time");
                }
            }
            catch (Exception ex)
            {
                ClientLogging.Log("Failed to add the product to ACT!", ex);
                throw new Exception("Failed to add the product to ACT!", ex);
            }
        }
        #endregion Product

        #region Contact

        /// <summary>
        /// Adds an ActContact to the ACT! database
        /// </summary>
        /// <param name="actContact"></param>
        public void AddContact(ActContact actContact, bool isSupplierCard, bool linkCompany, bool addCompany)
        {
            // The contact is created first, in its own try, so a creation failure is reported
            // separately from a failure while setting fields.
            Contact newContact = null;
            
            //create the contact in act
            try
            {
                newContact = this.CurrentFramework.Contacts.CreateContact();
            }
            catch (Exception ex)
            {
                ClientLogging.Log("Failed to create the contact in ACT! before updating any fields", ex);
                throw new Exception("Failed to create the contact in ACT! before updating any fields", ex);
            }

            try
            {
                // Company is set from CompanyName before the attribute loop; AddCompanyLink later
                // reads contact.Company to find or create the company.
                newContact.Company = actContact.CompanyName;

                // Declared outside the loop and reassigned for each attribute that passes the name
                // filter.
                ContactFieldDescriptor fieldDesc = null;
                foreach (AFMAttribute attr in actContact.Attributes)
                {
                    // Reset for every attribute, so a phone descriptor from a previous field is
                    // never reused.
                    PhoneNumber phoneNumber = null;
                    PhoneNumberFieldDescriptor phoneNumberFieldDescriptor = null;

                    string name = attr.Name;
                    // Throws if an attribute value is null; the outer catch then aborts the whole
                    // field copy.
                    string value = attr.Value.ToString();
                    // Skips empty names, the two record ID placeholders from GetActContact, and
                    // the literal "None". The IDs are written later through the dedicated setters.
                    if (!string.IsNullOrEmpty(name) && name != "_MyobCustomerRecordID" && name != "_MyobSupplierRecordID" && name != "None")
                    {

                        try
                        {
                            // An unknown name fails the whole operation, because this exception is
                            // rethrown rather than skipped.
                            fieldDesc = this.CurrentFramework.Contacts.GetContactFieldDescriptor(name, true);
                        }
                        catch (Exception ex)
                        {
                            ClientLogging.Log(string.Format("AddContact: Failed to get the contact field descriptor for the field name '{0}' to set to value '{1}'", name, value), ex);
                            throw new Exception(string.Format("AddContact: Failed to get the contact field descriptor for the field name '{0}' to set to value '{1}'", name, value), ex);
                        }

                        try
                        {
                            // Only non-empty phone-type fields are parsed; every other field falls
                            // through to the plain string assignment below.
                            if (fieldDesc != null && fieldDesc.ACTFieldType == Act.Framework.Database.FieldDataType.PhoneNumber && !string.IsNullOrEmpty(value))
                            {
                                phoneNumberFieldDescriptor = this.CurrentFramework.PhoneManager.GetPhoneNumberFieldDescriptor(name);
                                phoneNumber = this.CurrentFramework.PhoneManager.GetPhoneNumberFromString(value, null);
                                // A CountryCode of -1 marks a number parsed without a country.
                                // Example: with DefaultCountryCode 61, "02 9876 5432" is reparsed
                                // as "+61 02 9876 5432".
                                if(phoneNumber.CountryCode == -1)
                                {
                                    value = "+" + this.DefaultCountryCode.ToString() + " " + value;
                                    try
                                    {
                                        // If this second parse throws, phoneNumber keeps the first
                                        // result, whose CountryCode is still -1, and the fallback
                                        // below sets it.
                                        phoneNumber = this.CurrentFramework.PhoneManager.GetPhoneNumberFromString(value, null);
                                    }
                                    catch (Exception ex)
                                    {
                                        ClientLogging.Log(string.Format("AddContact: Failed to get the phone number from the value '{0}' for field '{1}'. Will continue and use the default.", value, name), ex);
                                    }
                                    
                                    // Last resort: the country code is forced to the default on
                                    // the parsed object.
                                    if(phoneNumber.CountryCode == -1)
                                    {
                                        //fallback to the default country code
                                        phoneNumber.CountryCode = this.DefaultCountryCode;
                                    }
                                    
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any parse failure here, including a null parse result, is logged and
                            // the field is written as plain text instead. The prefix is added only
                            // after the first parse, so the text carries it only when the failure
                            // came after that point.
                            ClientLogging.Log(string.Format("AddContact: Failed to get the correct phone number value from '{0}' for field name '{1}' . Will continue and use the default.", value, name), ex);
                        }

                        // The typed write needs both the parsed number and its descriptor.
                        if (phoneNumber != null && phoneNumberFieldDescriptor != null)
                        {
                            phoneNumberFieldDescriptor.SetValue(newContact, phoneNumber);
                        }
                        else
                        {
                            // A null descriptor and a read-only one both end up here and are
                            // logged with the same read-only message.
                            if (fieldDesc != null && !fieldDesc.IsReadOnly)
                            {
                                newContact.Fields[name, true] = value;
                            }
                            else
                            {
                                ClientLogging.Log(string.Format("AddContact: Could not set fieldname '{0}' to the value '{1}' as it is readonly", name, value));
                            }
                        }

                    }

                }

                // FullName is composed only for contacts without a company name. For example,
                // "First" and "Last" give "First Last".
                if(string.IsNullOrEmpty(actContact.CompanyName))
                {
                    newContact.FullName = actContact.FirstName + " " + actContact.LastName;  
                }
            }
            catch (Exception ex)
            {
                ClientLogging.Log("AddContact: Failed to set all the fields in the new contact in ACT", ex); 
                throw new Exception("AddActContact: Failed to set all the fields in the new contact in ACT", ex);
            }

            try
            {
                // Only one ID is stored, chosen by isSupplierCard. The setter's Update is what
                // commits the new contact with all the fields above, and that Update runs only
                // when the chosen record ID field exists.
                if (isSupplierCard)
                    this.SetContactSupplierMyobCardID(newContact, actContact.MyobSupplierRecordID);
                else
                    this.SetContactCustomerMyobCardID(newContact, actContact.MyobCustomerRecordID);
            }
            catch (Exception ex)
            {
                ClientLogging.Log("AddContact: Failed to update/commit the new contact in ACT", ex);
                throw new Exception("AddContact: Failed to update/commit the new contact in ACT", ex);
            }
           
            try
            {
                // Runs after the commit, so a linking failure leaves the new contact saved without
                // a company.
                if (linkCompany)
                    this.AddCompanyLink(newContact, addCompany);
            }
            catch (Exception ex)
            {
                ClientLogging.Log("AddContact: Failed to add/link a company to the new contact in ACT", ex);
                throw new Exception("AddContact: Failed to add/link a company to the new contact in ACT", ex);
            }
        }

      

        /// <summary>
        /// Add/Link a company to the passed contact (if possible)
        /// </summary>
        /// <param name="contact"></param>
        /// <param name="addCompany">Whether to add a new company if a company doesn't already exist</param>
        /// <returns></returns>
        public bool AddCompanyLink(Contact contact, bool addCompany)
        {
            try
            {
                // Acts only when the contact has no company yet (Guid.Empty), may change its link,
                // and has a company name. Otherwise it returns false without touching ACT.
                if (contact.CompanyID == System.Guid.Empty && contact.CanChangeCompanyLink && !string.IsNullOrEmpty(contact.Company))
                {
                    //check if an existing company in ACT matches the company the contact states 
                    CompanyFieldDescriptor companyNameFieldDescriptor = this.GetCompanyFieldFromDisplayName("Company");

                    // The company field is found by the display name "Company", matched
                    // case-insensitively.
                    CriteriaColumn companyFieldCriteriaColumn = this.CurrentFramework.Lookups.GetCriteriaColumn(companyNameFieldDescriptor);

                    // A Like match on the contact's company name. The first company returned is
                    // linked, and the method returns false because no company was created.
                    CompanyLookup cLookup = this.CurrentFramework.Lookups.LookupCompaniesReplace(contact.Company, OperatorEnum.Like, companyFieldCriteriaColumn);
                    if (cLookup != null)
                    {
                        Act.Framework.Companies.CompanyList companyList = cLookup.GetCompanies(null);
                        if (companyList != null && companyList.Count > 0)
                        {
                            contact.SetCompanyLink(companyList[0]);
                            contact.Update();
                            return false;
                        }
                    }

                    // With addCompany false and no match, nothing changes and false is returned.
                    if (addCompany)
                    {
                        // The company is saved with Update before the link is set, then the
                        // contact is updated. True is the only result that means a company was
                        // created.
                        Company newCompany = this.CurrentFramework.Companies.CreateCompanyFromContact(contact);
                        newCompany.Update();
                        contact.SetCompanyLink(newCompany);
                        contact.Update();
                        return true;
                    }
                }

                return false;
            }
            catch(Exception ex)
            {
                ClientLogging.Log("AddCompanyLink: Failed to create the company link", ex);
                throw new Exception("AddCompanyLink: Failed to create the company link", ex);
            }
        }

        #endregion Contact

        #region Miscellaneous

        public string GetFieldDisplayName(string fieldName)
        {
            try
            {
                ContactFieldDescriptor fieldDesc;
                // Reverses the placeholder renaming from GetActContact. For example,
                // "_MyobSupplierRecordID" yields the supplier field's display name; if that field
                // is missing, the cached descriptor is null and the placeholder itself is
                // returned.
                if (fieldName == "_MyobCustomerRecordID")
                {
                    fieldDesc = this.MyobCustomerRecordIDFieldDescriptor;
                }
                else if (fieldName == "_MyobSupplierRecordID")
                {
                    fieldDesc = this.MyobSupplierRecordIDFieldDescriptor;
                }
                else if(fieldName == "_MyobCardID")
                {
                    // "_MyobCardID" maps to a fixed label without any field lookup.
                    return "Card Record ID";
                }
                else
                {
                    fieldDesc = CurrentFramework.Contacts.GetContactFieldDescriptor(fieldName);
                }

                if (fieldDesc != null)
                    return fieldDesc.DisplayName;

                // Unknown names and any exception both fall back to returning fieldName unchanged,
                // so this method never throws.
                return fieldName;
            }
            catch
            {
                return fieldName;
            }
        }

        public ContactFieldDescriptor GetFieldDescriptor(string fieldName)
        {
            // Internal-name lookup with no logging or wrapping; GetContactCriteriaColumn(string)
            // treats a null result as an error.
            return CurrentFramework.Contacts.GetContactFieldDescriptor(fieldName);
        }
        #endregion Miscellaneous

        #region Show Linked Opportunity
        
        public void ShowOpportunity(Act.Framework.Opportunities.Opportunity opportunity)
        {
            try
            {
                // A failure is wrapped without being logged, unlike most methods here.
                this.CurrentApplication.UIOpportunityManager.ShowOpportunity(opportunity);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to show the opportunity in ACT!", ex);
            }
        }
        #endregion Show Linked Opportunity

        /// <summary>
        /// function to create new field in ACT!
        /// </summary>
        /// <param name="displayName">name of the field to be created</param>
        /// <param name="fieldDataType">The field data type as in FieldDataType</param>
        internal void CreateContactField(string displayName, FieldDataType fieldDataType)
        {
            try
            {
                // Builds a contact-record field of the given type named by displayName and
                // configures it fully before Save persists it. Failures are wrapped with the name
                // and type but not logged.
                FieldDescriptor newContactField = new FieldDescriptor(displayName, RecordType.Contacts, fieldDataType);
                newContactField.AllowEmpty = true;
                this.CurrentFramework.Fields.Save(newContactField);
            }
            catch(Exception ex)
            {
                throw new Exception(string.Format("Failed to create the '{0}' field in ACT! with a {1} data type", displayName, fieldDataType.ToString()), ex);
            }
        }
    }
}
