// Stand-in for the ACT! SDK (Act.Framework.Contacts): ACT! is a host program these machines lack. Only the members AFM calls.
// A contact is a <Contact> element of the database file; changes are staged on the Contact and written by Update().
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Act.Framework.Companies;
using Act.Framework.Database;

namespace Act.Framework.Contacts
{
    public class ContactManager
    {
        internal const string Collection = "Contacts";
        readonly ActFramework framework;

        internal ContactManager(ActFramework framework)
        {
            this.framework = framework;
        }

        public ContactFieldDescriptor[] GetContactFieldDescriptors()
        {
            return framework.RequireDb().FieldDefinitions("Contact").Select(f => new ContactFieldDescriptor(f)).ToArray();
        }

        // The name is the real name (TBL_CONTACT.COL) unless isRealName is false, then it is the display name; null when unknown.
        public ContactFieldDescriptor GetContactFieldDescriptor(string name, bool isRealName = true)
        {
            return GetContactFieldDescriptors().FirstOrDefault(f => string.Equals(isRealName ? f.Name : f.DisplayName, name, StringComparison.OrdinalIgnoreCase));
        }

        public ContactList GetContacts(SortCriteria[] sort, params ComparisonFilterCriteria[] filters)
        {
            // The sort criteria are ignored in this stub, so contacts come back in database-file
            // order, whereas ACT! orders the list by them; GetContactsByID below does the same.
            return new ContactList(AllContacts().Where(c => filters.All(f => f.Matches(c))));
        }

        public ContactList GetContactsByID(SortCriteria[] sort, Guid[] ids)
        {
            return new ContactList(AllContacts().Where(c => ids.Contains(c.ID)));
        }

        public Contact CreateContact()
        {
            return new Contact(framework, null);
        }

        internal IEnumerable<Contact> AllContacts()
        {
            return framework.RequireDb().Records(Collection).Select(r => new Contact(framework, r));
        }
    }

    public class Contact
    {
        readonly ActFramework framework;
        XElement record;    // the saved record; null until a new contact is first saved
        XElement staged;    // the changes not yet saved by Update()

        internal Contact(ActFramework framework, XElement record)
        {
            this.framework = framework;
            this.record = record;
            if (record == null)
                staged = new XElement("Contact", new XAttribute("id", Guid.NewGuid()), new XAttribute("created", Now()));
        }

        internal ActFramework Framework { get { return framework; } }

        internal XElement Current { get { return staged ?? record; } }

        internal XElement Editable
        {
            get
            {
                if (staged == null)
                    staged = new XElement(record);
                return staged;
            }
        }

        public Guid ID { get { return (Guid)Current.Attribute("id"); } }

        public Guid CompanyID { get { return (Guid?)Current.Attribute("companyId") ?? Guid.Empty; } }

        public bool CanChangeCompanyLink { get { return true; } }

        public string Company
        {
            get { return ActDatabase.GetRaw(Current, "TBL_CONTACT.COMPANYNAME"); }
            set { ActDatabase.SetRaw(Editable, "TBL_CONTACT.COMPANYNAME", value); }
        }

        public string FirstName { get { return ActDatabase.GetRaw(Current, "TBL_CONTACT.FIRSTNAME"); } }

        public string LastName { get { return ActDatabase.GetRaw(Current, "TBL_CONTACT.LASTNAME"); } }

        // ACT! splits a full name: the last word is the last name, the rest the first name.
        public string FullName
        {
            set
            {
                string name = (value ?? "").Trim();
                int space = name.LastIndexOf(' ');
                ActDatabase.SetRaw(Editable, "TBL_CONTACT.FULLNAME", name);
                ActDatabase.SetRaw(Editable, "TBL_CONTACT.FIRSTNAME", space < 0 ? null : name.Substring(0, space).Trim());
                ActDatabase.SetRaw(Editable, "TBL_CONTACT.LASTNAME", space < 0 ? name : name.Substring(space + 1));
            }
        }

        public ContactFields Fields { get { return new ContactFields(this); } }

        public void SetCompanyLink(Company company)
        {
            Editable.SetAttributeValue("companyId", company.ID);
            Company = company.Name;
        }

        public void Update()
        {
            if (staged == null)
                return;

            if (framework.Contacts.GetContactFieldDescriptor("TBL_CONTACT.EDITDATE") != null)
                ActDatabase.SetRaw(staged, "TBL_CONTACT.EDITDATE", Now());

            framework.RequireDb().SaveRecord(ContactManager.Collection, staged);
            record = framework.RequireDb().FindRecord(ContactManager.Collection, ID);
            staged = null;
        }

        internal void Reload()
        {
            record = framework.RequireDb().ReloadRecord(ContactManager.Collection, ID) ?? record;
            staged = null;
        }

        internal static string Now()
        {
            return DateTime.Now.ToString(ActDatabase.DateFormat, CultureInfo.InvariantCulture);
        }

        public override string ToString()
        {
            return string.Join(" ", new[] { FirstName, LastName }.Where(s => !string.IsNullOrEmpty(s)));
        }
    }

    // contact.Fields[realName, true] = text: the text is converted to the field's type.
    public class ContactFields
    {
        readonly Contact contact;

        internal ContactFields(Contact contact)
        {
            this.contact = contact;
        }

        public object this[string name, bool isRealName]
        {
            set
            {
                ContactFieldDescriptor field = contact.Framework.Contacts.GetContactFieldDescriptor(name, isRealName);
                if (field == null)
                    throw new ArgumentException(string.Format("The contact field {0} does not exist", name));
                field.SetValue(contact, value);
            }
        }
    }

    public class ContactList : IEnumerable<Contact>
    {
        readonly List<Contact> contacts;

        internal ContactList(IEnumerable<Contact> contacts)
        {
            this.contacts = contacts.ToList();
        }

        public int Count { get { return contacts.Count; } }

        public Contact this[int index] { get { return contacts[index]; } }

        // Re-reads the contacts from the database file (changes made by other sessions, e.g. the AFM server).
        public void RefreshData()
        {
            foreach (Contact contact in contacts)
                contact.Reload();
        }

        public IEnumerator<Contact> GetEnumerator()
        {
            return contacts.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ContactFieldDescriptor
    {
        readonly XElement definition;

        internal ContactFieldDescriptor(XElement definition)
        {
            this.definition = definition;
        }

        public string Name { get { return (string)definition.Attribute("name"); } }
        public string DisplayName { get { return (string)definition.Attribute("display"); } }
        public string ColumnName { get { return Name.Substring(Name.IndexOf('.') + 1); } }
        public bool IsReadOnly { get { return (bool?)definition.Attribute("readOnly") ?? false; } }
        public FieldDataType ACTFieldType { get { return ActDatabase.TypeOf(definition); } }

        // The stored value, typed: int for Integer fields, decimal, bool, DateTime, string; null when empty.
        public object GetValue(Contact contact)
        {
            return ActDatabase.ToTyped(ACTFieldType, ActDatabase.GetRaw(contact.Current, Name));
        }

        // Stages the value on the contact (null clears it); contact.Update() saves it.
        public void SetValue(Contact contact, object value)
        {
            ActDatabase.SetRaw(contact.Editable, Name, ActDatabase.ToRaw(ACTFieldType, value));
        }
    }
}
