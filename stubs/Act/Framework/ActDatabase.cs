// Stand-in for the ACT! SDK: the database behind ActFramework. ACT! is a host program these machines lack;
// here the file named by the PAD path holds the database itself, as plain XML:
//   <ActDatabase>
//     <Users><User logon="..." password="..." /></Users>
//     <Fields><Field record="Contact|Company|Opportunity" name="TBL_CONTACT.COL" display="..." type="FieldDataType" readOnly="false" /></Fields>
//     <Contacts><Contact id="guid" companyId="guid"><Value field="TBL_CONTACT.COL">text</Value></Contact></Contacts>
//     <Companies><Company id="guid"><Value field="TBL_COMPANY.NAME">...</Value></Company></Companies>
//     <Opportunities><Opportunity id="guid" name="" status="Open" stage="" estimatedClose="" actualClose="" creator="" created="">
//         <Value .../><ContactLink id="" /><CompanyLink id="" /><Line id="" productId="" name="" itemNumber="" cost="" price="" discount="" quantity="" created="" /></Opportunity></Opportunities>
//     <Processes><Process name=""><Stage name="" /></Process></Processes>
//     <Products><Product id="guid" name="" itemNumber="" cost="" price="" /></Products>
//     <Lock user="" session="" reason="" message="" />   (only while locked)
//   </ActDatabase>
// Values are stored as invariant-culture text (dates as yyyy-MM-ddTHH:mm:ss). Every change is written back to the file at once.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Act.Framework.Database;

namespace Act.Framework
{
    internal sealed class ActDatabase
    {
        static readonly object fileLock = new object();
        internal const string DateFormat = "yyyy-MM-ddTHH:mm:ss";

        internal string Path { get; private set; }
        internal XElement Root { get; private set; }

        ActDatabase(string path, XElement root)
        {
            Path = path;
            Root = root;
        }

        internal static ActDatabase Open(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                throw new FileNotFoundException("The ACT! database could not be found", path);

            lock (fileLock)
                return new ActDatabase(path, XDocument.Load(path).Root);
        }

        internal XElement Collection(string name)
        {
            XElement coll = Root.Element(name);
            if (coll == null)
            {
                coll = new XElement(name);
                Root.Add(coll);
            }
            return coll;
        }

        internal IEnumerable<XElement> Records(string collection)
        {
            return Collection(collection).Elements().ToList();
        }

        internal IEnumerable<XElement> FieldDefinitions(string recordType)
        {
            return Collection("Fields").Elements("Field").Where(f => (string)f.Attribute("record") == recordType).ToList();
        }

        internal XElement FindRecord(string collection, Guid id)
        {
            return Collection(collection).Elements().FirstOrDefault(e => (Guid?)e.Attribute("id") == id);
        }

        // Writes one element (a record, field, product or the lock) into the file and into this session's copy:
        // the file is read again first so that the changes of other sessions are kept.
        internal void Save(string collection, XElement element, Func<XElement, bool> match)
        {
            lock (fileLock)
            {
                XDocument disk = XDocument.Load(Path);
                Replace(disk.Root, collection, element, match);
                disk.Save(Path);
                Replace(Root, collection, element, match);
            }
        }

        internal void SaveRecord(string collection, XElement record)
        {
            Guid id = (Guid)record.Attribute("id");
            Save(collection, record, e => (Guid?)e.Attribute("id") == id);
        }

        // Re-reads a record from the file (the changes other sessions made); null when it is not there.
        internal XElement ReloadRecord(string collection, Guid id)
        {
            lock (fileLock)
            {
                XElement coll = XDocument.Load(Path).Root.Element(collection);
                XElement disk = coll == null ? null : coll.Elements().FirstOrDefault(e => (Guid?)e.Attribute("id") == id);
                if (disk != null)
                    Replace(Root, collection, disk, e => (Guid?)e.Attribute("id") == id);
                return FindRecord(collection, id);
            }
        }

        internal XElement ReadLock()
        {
            lock (fileLock)
                return XDocument.Load(Path).Root.Element("Lock");
        }

        internal void WriteLock(XElement lockElement)
        {
            lock (fileLock)
            {
                XDocument disk = XDocument.Load(Path);
                disk.Root.Elements("Lock").Remove();
                if (lockElement != null)
                    disk.Root.Add(lockElement);
                disk.Save(Path);
            }
        }

        static void Replace(XElement root, string collection, XElement element, Func<XElement, bool> match)
        {
            XElement coll = root.Element(collection);
            if (coll == null)
            {
                coll = new XElement(collection);
                root.Add(coll);
            }

            // an existing element is changed in place, so every object that reads it sees the saved values
            XElement old = coll.Elements().FirstOrDefault(match);
            if (old != null)
            {
                old.ReplaceAttributes(element.Attributes().ToList());
                old.ReplaceNodes(element.Nodes().ToList());
            }
            else
                coll.Add(new XElement(element));
        }

        // ---- field values: stored as text, returned typed (int, decimal, bool, DateTime, string), null when empty ----

        internal static string GetRaw(XElement record, string fieldName)
        {
            XElement value = record.Elements("Value").FirstOrDefault(v => string.Equals((string)v.Attribute("field"), fieldName, StringComparison.OrdinalIgnoreCase));
            return value == null || value.Value.Length == 0 ? null : value.Value;
        }

        internal static void SetRaw(XElement record, string fieldName, string raw)
        {
            record.Elements("Value").Where(v => string.Equals((string)v.Attribute("field"), fieldName, StringComparison.OrdinalIgnoreCase)).Remove();
            if (!string.IsNullOrEmpty(raw))
                record.Add(new XElement("Value", new XAttribute("field", fieldName), raw));
        }

        internal static object ToTyped(FieldDataType type, string raw)
        {
            if (raw == null)
                return null;

            switch (type)
            {
                case FieldDataType.Integer: return int.Parse(raw, CultureInfo.InvariantCulture);
                case FieldDataType.Currency: return decimal.Parse(raw, CultureInfo.InvariantCulture);
                case FieldDataType.Bool: return bool.Parse(raw);
                case FieldDataType.Date: return DateTime.ParseExact(raw, DateFormat, CultureInfo.InvariantCulture);
                default: return raw;
            }
        }

        // Converts a value given by the caller (typed, or text as the user would type it) to the stored text.
        internal static string ToRaw(FieldDataType type, object value)
        {
            if (value == null || (value is string && ((string)value).Length == 0))
                return null;

            switch (type)
            {
                case FieldDataType.Integer:
                    return Convert.ToInt32(value, CultureInfo.CurrentCulture).ToString(CultureInfo.InvariantCulture);
                case FieldDataType.Currency:
                    return Convert.ToDecimal(value, CultureInfo.CurrentCulture).ToString(CultureInfo.InvariantCulture);
                case FieldDataType.Bool:
                    return Convert.ToBoolean(value, CultureInfo.CurrentCulture).ToString();
                case FieldDataType.Date:
                    return Convert.ToDateTime(value, CultureInfo.CurrentCulture).ToString(DateFormat, CultureInfo.InvariantCulture);
                default:
                    return Convert.ToString(value, CultureInfo.CurrentCulture);
            }
        }

        internal static FieldDataType TypeOf(XElement fieldDefinition)
        {
            return (FieldDataType)Enum.Parse(typeof(FieldDataType), (string)fieldDefinition.Attribute("type"), true);
        }
    }
}
