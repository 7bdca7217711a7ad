// Stand-in for the ACT! SDK (Act.Framework.Companies): ACT! is a host program these machines lack. Only the members AFM calls.
// A company is a <Company> element of the database file; its name is the field TBL_COMPANY.NAME.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Act.Framework.Contacts;
using Act.Framework.Database;

namespace Act.Framework.Companies
{
    public class CompanyManager
    {
        internal const string Collection = "Companies";
        internal const string NameField = "TBL_COMPANY.NAME";
        readonly ActFramework framework;

        internal CompanyManager(ActFramework framework)
        {
            this.framework = framework;
        }

        public CompanyFieldDescriptor[] GetCompanyFieldDescriptors()
        {
            return framework.RequireDb().FieldDefinitions("Company").Select(f => new CompanyFieldDescriptor(f)).ToArray();
        }

        // A new, unsaved company named after the contact's company, with the contact's values for the columns both have.
        public Company CreateCompanyFromContact(Contact contact)
        {
            var record = new XElement("Company", new XAttribute("id", Guid.NewGuid()), new XAttribute("created", Contact.Now()));

            foreach (CompanyFieldDescriptor field in GetCompanyFieldDescriptors())
            {
                string column = field.Name.Substring(field.Name.IndexOf('.') + 1);
                ActDatabase.SetRaw(record, field.Name, ActDatabase.GetRaw(contact.Current, "TBL_CONTACT." + column));
            }
            ActDatabase.SetRaw(record, NameField, contact.Company);

            return new Company(framework, record);
        }

        internal IEnumerable<Company> AllCompanies()
        {
            return framework.RequireDb().Records(Collection).Select(r => new Company(framework, r));
        }
    }

    public class Company
    {
        readonly ActFramework framework;

        internal Company(ActFramework framework, XElement record)
        {
            this.framework = framework;
            Record = record;
        }

        internal XElement Record { get; private set; }
        internal Guid ID { get { return (Guid)Record.Attribute("id"); } }
        internal string Name { get { return ActDatabase.GetRaw(Record, CompanyManager.NameField); } }

        public void Update()
        {
            framework.RequireDb().SaveRecord(CompanyManager.Collection, Record);
            Record = framework.RequireDb().FindRecord(CompanyManager.Collection, ID);
        }
    }

    public class CompanyList
    {
        readonly List<Company> companies;

        internal CompanyList(IEnumerable<Company> companies)
        {
            this.companies = companies.ToList();
        }

        public int Count { get { return companies.Count; } }

        public Company this[int index] { get { return companies[index]; } }
    }

    public class CompanyFieldDescriptor
    {
        readonly XElement definition;

        internal CompanyFieldDescriptor(XElement definition)
        {
            this.definition = definition;
        }

        public string DisplayName { get { return (string)definition.Attribute("display"); } }
        internal string Name { get { return (string)definition.Attribute("name"); } }
        internal FieldDataType ACTFieldType { get { return ActDatabase.TypeOf(definition); } }
    }
}
