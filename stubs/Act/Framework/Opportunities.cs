// Stand-in for the ACT! SDK (Act.Framework.Opportunities, .CustomEntities, .MutableEntities): ACT! is a host program these
// machines lack. Only the members AFM calls. An opportunity is an <Opportunity> element of the database file, with its linked
// contacts and companies (<ContactLink>, <CompanyLink>) and its product lines (<Line>); products are <Product> elements.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Act.Framework.Contacts;
using Act.Framework.CustomEntities;
using Act.Framework.Database;
using Act.Framework.MutableEntities;

namespace Act.Framework.Opportunities
{
    public enum OpportunityStatus
    {
        Open,
        Won,
        Lost,
        Inactive
    }

    public class OpportunityManager
    {
        internal const string Collection = "Opportunities";
        readonly ActFramework framework;

        internal OpportunityManager(ActFramework framework)
        {
            this.framework = framework;
        }

        public OpportunityList GetOpportunities(Guid[] ids, SortCriteria[] sort)
        {
            return new OpportunityList(All().Where(o => ids.Contains(o.ID)));
        }

        public OpportunityList GetOpportunitiesByContact(Guid contactID, SortCriteria[] sort, object filter)
        {
            // The sort and filter arguments are ignored in this stub, so every opportunity linked
            // to the contact is returned in file order; ACT! sorts by the criteria.
            return new OpportunityList(All().Where(o => o.LinkedIDs("ContactLink").Contains(contactID)));
        }

        // The new opportunity is saved at once, created by the logged-on user.
        public Opportunity CreateOpportunity(string name, OpportunityStatus status, Stage stage, DateTime estimatedCloseDate, bool isPrivate)
        {
            // isPrivate is ignored in this stub, so the opportunity is never marked private,
            // unlike ACT!, which limits a private opportunity to its record manager.
            var record = new XElement("Opportunity", new XAttribute("id", Guid.NewGuid()), new XAttribute("name", name), new XAttribute("status", status),
                                      new XAttribute("stage", stage == null ? "" : stage.Name), new XAttribute("estimatedClose", Format(estimatedCloseDate)),
                                      new XAttribute("creator", framework.CurrentUser.UserLogOn), new XAttribute("created", Contact.Now()));
            var opportunity = new Opportunity(framework, record);
            opportunity.Update();
            return opportunity;
        }

        public MutableEntityFieldDescriptor[] GetMutableEntityFieldDescriptors()
        {
            return framework.RequireDb().FieldDefinitions("Opportunity").Select(f => new OpportunityFieldDescriptor(f)).ToArray();
        }

        // null when the opportunity field does not exist
        public OpportunityFieldDescriptor GetFieldDescriptor(string realName)
        {
            return GetMutableEntityFieldDescriptors().Cast<OpportunityFieldDescriptor>()
                       .FirstOrDefault(f => string.Equals(f.Name, realName, StringComparison.OrdinalIgnoreCase));
        }

        IEnumerable<Opportunity> All()
        {
            return framework.RequireDb().Records(Collection).Select(r => new Opportunity(framework, r));
        }

        internal static string Format(DateTime date)
        {
            return date.ToString(ActDatabase.DateFormat, CultureInfo.InvariantCulture);
        }
    }

    public class Opportunity
    {
        readonly ActFramework framework;

        internal Opportunity(ActFramework framework, XElement record)
        {
            this.framework = framework;
            Record = record;
        }

        internal XElement Record { get; private set; }

        public Guid ID { get { return (Guid)Record.Attribute("id"); } }
        public string Name { get { return (string)Record.Attribute("name"); } }
        public DateTime EstimatedCloseDate { get { return Date("estimatedClose"); } }
        public DateTime ActualCloseDate { get { return Date("actualClose"); } }
        public OpportunityStatus Status { get { return (OpportunityStatus)Enum.Parse(typeof(OpportunityStatus), (string)Record.Attribute("status")); } }
        public string RecordCreator { get { return (string)Record.Attribute("creator"); } }

        // null when the opportunity has no stage of an active process
        public Stage Stage
        {
            get { return framework.StageManager.ActiveProcesses.SelectMany(p => p.Stages).FirstOrDefault(s => s.Name == (string)Record.Attribute("stage")); }
        }

        public decimal ProductTotal { get { return GetProducts(null).Sum(p => p.Total); } }

        public CustomEntityList<OpportunityProduct> GetProducts(SortCriteria[] sort)
        {
            return new CustomEntityList<OpportunityProduct>(Record.Elements("Line").Select(l => new OpportunityProduct(this, l)));
        }

        public ContactList GetContacts(SortCriteria[] sort)
        {
            return framework.Contacts.GetContactsByID(null, LinkedIDs("ContactLink").ToArray());
        }

        // Links the contacts (and below the companies) to the opportunity and saves it; Guid.Empty is passed over.
        public void UpdateContacts(Guid[] contactIDs, Guid[] removeContactIDs)
        {
            // removeContactIDs is ignored in this stub, so no contact link is ever removed; ACT!
            // unlinks the contacts listed there.
            AddLinks("ContactLink", contactIDs);
        }

        public void UpdateCompanies(Guid[] companyIDs, Guid[] removeCompanyIDs)
        {
            // removeCompanyIDs is ignored in this stub, so no company link is ever removed; ACT!
            // unlinks the companies listed there.
            AddLinks("CompanyLink", companyIDs);
        }

        // Adds the product lines (or replaces the lines with the same ID) and saves the opportunity.
        public void UpdateProducts(OpportunityProduct[] products, OpportunityProduct[] removeProducts)
        {
            // removeProducts is ignored in this stub, so lines are only added or replaced; ACT!
            // deletes the listed product lines from the opportunity.
            foreach (OpportunityProduct product in products)
                SetLine(product.Line);
            Update();
        }

        public void Update()
        {
            framework.RequireDb().SaveRecord(OpportunityManager.Collection, Record);
            Record = framework.RequireDb().FindRecord(OpportunityManager.Collection, ID);
        }

        internal IEnumerable<Guid> LinkedIDs(string linkName)
        {
            return Record.Elements(linkName).Select(l => (Guid)l.Attribute("id"));
        }

        internal void SetLine(XElement line)
        {
            Record.Elements("Line").Where(l => (string)l.Attribute("id") == (string)line.Attribute("id")).Remove();
            Record.Add(new XElement(line));
        }

        void AddLinks(string linkName, Guid[] ids)
        {
            foreach (Guid id in ids.Where(id => id != Guid.Empty).Except(LinkedIDs(linkName)).ToList())
                Record.Add(new XElement(linkName, new XAttribute("id", id)));
            Update();
        }

        DateTime Date(string attribute)
        {
            string value = (string)Record.Attribute(attribute);
            return string.IsNullOrEmpty(value) ? DateTime.MinValue : DateTime.ParseExact(value, ActDatabase.DateFormat, CultureInfo.InvariantCulture);
        }
    }

    public class OpportunityList : IEnumerable<Opportunity>
    {
        readonly List<Opportunity> opportunities;

        internal OpportunityList(IEnumerable<Opportunity> opportunities)
        {
            this.opportunities = opportunities.ToList();
        }

        public int Count { get { return opportunities.Count; } }

        public Opportunity this[int index] { get { return opportunities[index]; } }

        public IEnumerator<Opportunity> GetEnumerator()
        {
            return opportunities.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    // An opportunity field (record="Opportunity" in the database file).
    public class OpportunityFieldDescriptor : MutableEntityFieldDescriptor
    {
        internal OpportunityFieldDescriptor(XElement definition) : base(definition)
        {
        }

        public object GetValue(Opportunity opportunity)
        {
            return ActDatabase.ToTyped(ActFieldType, ActDatabase.GetRaw(opportunity.Record, Name));
        }

        // Sets the value on the opportunity; opportunity.Update() saves it.
        public void SetValue(Opportunity opportunity, object value)
        {
            ActDatabase.SetRaw(opportunity.Record, Name, ActDatabase.ToRaw(ActFieldType, value));
        }
    }

    public class StageManager
    {
        readonly ActFramework framework;

        internal StageManager(ActFramework framework)
        {
            this.framework = framework;
        }

        public Process[] ActiveProcesses
        {
            get
            {
                return framework.RequireDb().Records("Processes")
                                .Select(p => new Process(p.Elements("Stage").Select(s => new Stage((string)s.Attribute("name"))).ToArray())).ToArray();
            }
        }
    }

    public class Process
    {
        internal Process(Stage[] stages)
        {
            Stages = stages;
        }

        public Stage[] Stages { get; private set; }
    }

    public class Stage
    {
        internal Stage(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class ProductManager
    {
        const string Collection = "Products";
        readonly ActFramework framework;

        internal ProductManager(ActFramework framework)
        {
            this.framework = framework;
            OpportunityProductManager = new OpportunityProductManager();
        }

        public OpportunityProductManager OpportunityProductManager { get; private set; }

        public bool ProductExists(string name)
        {
            return GetProduct(name) != null;
        }

        // null when there is no product of that name
        public Product GetProduct(string name)
        {
            XElement product = framework.RequireDb().Records(Collection)
                                        .FirstOrDefault(p => string.Equals((string)p.Attribute("name"), name, StringComparison.OrdinalIgnoreCase));
            return product == null ? null : new Product((Guid)product.Attribute("id"));
        }

        // The new product is saved at once.
        public Product CreateProduct(string name, string itemNumber, decimal price, decimal cost)
        {
            Guid id = Guid.NewGuid();
            var product = new XElement("Product", new XAttribute("id", id), new XAttribute("name", name), new XAttribute("itemNumber", itemNumber ?? ""),
                                       new XAttribute("price", price), new XAttribute("cost", cost));
            framework.RequireDb().SaveRecord(Collection, product);
            return new Product(id);
        }
    }

    public class Product
    {
        internal Product(Guid id)
        {
            ID = id;
        }

        public Guid ID { get; private set; }
    }

    public class OpportunityProductManager
    {
        internal OpportunityProductManager()
        {
        }

        // A new product line, not yet on an opportunity (Opportunity.UpdateProducts adds it).
        public OpportunityProduct CreateEntity()
        {
            return new OpportunityProduct(null, new XElement("Line", new XAttribute("id", Guid.NewGuid()), new XAttribute("created", Contact.Now())));
        }
    }

    // A product line of an opportunity; Total = Quantity x Price less Discount percent.
    public class OpportunityProduct
    {
        readonly Opportunity opportunity;

        internal OpportunityProduct(Opportunity opportunity, XElement line)
        {
            this.opportunity = opportunity;
            Line = line;
        }

        internal XElement Line { get; private set; }

        public Guid ProductID { set { Line.SetAttributeValue("productId", value); } }
        public decimal Cost { set { Line.SetAttributeValue("cost", value); } }
        public decimal Discount { get { return Number("discount"); } set { Line.SetAttributeValue("discount", value); } }
        public string ItemNumber { get { return (string)Line.Attribute("itemNumber"); } set { Line.SetAttributeValue("itemNumber", value); } }
        public string Name { get { return (string)Line.Attribute("name"); } set { Line.SetAttributeValue("name", value); } }
        public decimal Price { get { return Number("price"); } set { Line.SetAttributeValue("price", value); } }
        public decimal Quantity { get { return Number("quantity"); } set { Line.SetAttributeValue("quantity", value); } }
        public decimal Total { get { return Quantity * Price * (1 - Discount / 100); } }
        public DateTime CreateDate { get { return DateTime.ParseExact((string)Line.Attribute("created"), ActDatabase.DateFormat, CultureInfo.InvariantCulture); } }

        // Saves the line when it is on an opportunity; a new line is saved by Opportunity.UpdateProducts.
        public void Update()
        {
            if (opportunity != null)
            {
                opportunity.SetLine(Line);
                opportunity.Update();
            }
        }

        decimal Number(string attribute)
        {
            return (decimal?)Line.Attribute(attribute) ?? 0;
        }
    }
}

namespace Act.Framework.CustomEntities
{
    public class CustomEntityList<T> : IEnumerable<T>
    {
        readonly List<T> entities;

        internal CustomEntityList(IEnumerable<T> entities)
        {
            this.entities = entities.ToList();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return entities.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

namespace Act.Framework.MutableEntities
{
    public class MutableEntityFieldDescriptor
    {
        readonly XElement definition;

        internal MutableEntityFieldDescriptor(XElement definition)
        {
            this.definition = definition;
        }

        public string Name { get { return (string)definition.Attribute("name"); } }
        public string DisplayName { get { return (string)definition.Attribute("display"); } }
        public bool IsReadOnly { get { return (bool?)definition.Attribute("readOnly") ?? false; } }
        internal FieldDataType ActFieldType { get { return ActDatabase.TypeOf(definition); } }
    }
}
