// Stand-in for the ACT! SDK (Act.Framework.Lookups): ACT! is a host program these machines lack. Only the members AFM calls.
// A lookup filters the records of the database file: rows joined by Or form alternatives, every other operator joins
// rows with AND, and the last row's operator is not used.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Database;

namespace Act.Framework.Lookups
{
    public class LookupManager
    {
        readonly ActFramework framework;

        internal LookupManager(ActFramework framework)
        {
            this.framework = framework;
        }

        public CriteriaColumn GetCriteriaColumn(ContactFieldDescriptor field)
        {
            return field == null ? null : new CriteriaColumn(field.Name, field.ACTFieldType);
        }

        public CriteriaColumn GetCriteriaColumn(CompanyFieldDescriptor field)
        {
            return field == null ? null : new CriteriaColumn(field.Name, field.ACTFieldType);
        }

        public ContactLookup LookupContactsReplace(Criteria[] criteria, bool replaceLookup, bool showResults)
        {
            return new ContactLookup(framework.Contacts.AllContacts().Where(c => Criteria.Matches(criteria, c.Current)));
        }

        public CompanyLookup LookupCompaniesReplace(string value, OperatorEnum op, CriteriaColumn column)
        {
            var criteria = new[] { new Criteria(LogicalOperator.End, 0, 0, column, op, value) };
            return new CompanyLookup(framework.Companies.AllCompanies().Where(c => Criteria.Matches(criteria, c.Record)));
        }
    }

    public class CriteriaColumn
    {
        internal CriteriaColumn(string fieldName, FieldDataType type)
        {
            FieldName = fieldName;
            Type = type;
        }

        internal string FieldName { get; private set; }
        internal FieldDataType Type { get; private set; }
    }

    public enum LogicalOperator
    {
        None,
        Begin,
        End,
        And,
        Or
    }

    public enum OperatorEnum
    {
        EqualTo,
        NotEqualTo,
        GreaterThanEqualTo,
        IsNotNull,
        Like
    }

    public enum ValueEnum
    {
        Null,
        NotNull,
        Empty
    }

    public class Criteria
    {
        readonly LogicalOperator logicalOperator;
        readonly CriteriaColumn column;
        readonly OperatorEnum op;
        readonly object value;

        /// <summary>
        /// The parenthesis counts are ignored in this stub, so rows group only at Or operators;
        /// ACT! nests the criteria according to these parentheses.
        /// </summary>
        public Criteria(LogicalOperator logicalOperator, int openParentheses, int closeParentheses, CriteriaColumn column, OperatorEnum op, object value)
        {
            this.logicalOperator = logicalOperator;
            this.column = column;
            this.op = op;
            this.value = value;
        }

        internal static bool Matches(Criteria[] criteria, XElement record)
        {
            bool anyGroup = false, group = true;
            for (int i = 0; i < criteria.Length; i++)
            {
                group &= criteria[i].Matches(record);
                if (i == criteria.Length - 1 || criteria[i].logicalOperator == LogicalOperator.Or)
                {
                    anyGroup |= group;
                    group = true;
                }
            }
            return anyGroup;
        }

        bool Matches(XElement record)
        {
            object actual = ActDatabase.ToTyped(column.Type, ActDatabase.GetRaw(record, column.FieldName));

            if (op == OperatorEnum.IsNotNull)
                return actual != null;

            if (value is ValueEnum)
            {
                bool wantValue = (ValueEnum)value == ValueEnum.NotNull;
                if (op == OperatorEnum.NotEqualTo)
                    wantValue = !wantValue;
                return (actual != null) == wantValue;
            }

            if (actual == null)
                return op == OperatorEnum.NotEqualTo;

            if (op == OperatorEnum.Like)
            {
                string pattern = "^" + Regex.Escape(Convert.ToString(value)).Replace("%", ".*").Replace("_", ".") + "$";
                return Regex.IsMatch(Convert.ToString(actual), pattern, RegexOptions.IgnoreCase);
            }

            object expected = ActDatabase.ToTyped(column.Type, ActDatabase.ToRaw(column.Type, value));
            int comparison = actual is string ? string.Compare((string)actual, (string)expected, StringComparison.CurrentCultureIgnoreCase)
                                              : ((IComparable)actual).CompareTo(expected);
            switch (op)
            {
                case OperatorEnum.EqualTo: return comparison == 0;
                case OperatorEnum.NotEqualTo: return comparison != 0;
                default: return comparison >= 0;
            }
        }
    }

    public class ContactLookup
    {
        readonly List<Contact> contacts;

        internal ContactLookup(IEnumerable<Contact> contacts)
        {
            this.contacts = contacts.ToList();
        }

        /// <summary>
        /// The sort criteria are ignored here and in CompanyLookup.GetCompanies, so records keep
        /// file order; ACT! sorts the result by them.
        /// </summary>
        public ContactList GetContacts(SortCriteria[] sort)
        {
            return new ContactList(contacts);
        }
    }

    public class CompanyLookup
    {
        readonly List<Company> companies;

        internal CompanyLookup(IEnumerable<Company> companies)
        {
            this.companies = companies.ToList();
        }

        public CompanyList GetCompanies(SortCriteria[] sort)
        {
            return new CompanyList(companies);
        }
    }
}
