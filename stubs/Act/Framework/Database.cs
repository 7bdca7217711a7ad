// Stand-in for the ACT! SDK (Act.Framework.Database): ACT! is a host program these machines lack. Only the members AFM calls.
// Field definitions are the <Field> elements of the database file; the lock is its <Lock> element.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Act.Framework.Database
{
    public enum FieldDataType
    {
        Character,
        String,
        Integer,
        Currency,
        Bool,
        Date,
        PhoneNumber,
        Picture
    }

    public class FieldDescriptor
    {
        /// <summary>
        /// The record type is ignored in this stub: Save always creates a contact field. ACT!
        /// creates the field for the record type given.
        /// </summary>
        public FieldDescriptor(string displayName, RecordType recordType, FieldDataType dataType)
        {
            DisplayName = displayName;
            DataType = dataType;
        }

        public bool AllowEmpty { internal get; set; }

        internal string DisplayName { get; private set; }
        internal FieldDataType DataType { get; private set; }
    }

    public class FieldManager
    {
        readonly ActFramework framework;

        internal FieldManager(ActFramework framework)
        {
            this.framework = framework;
        }

        // Creates the contact field (real name TBL_CONTACT.<display name in capitals>); the database must be locked by this session.
        public void Save(FieldDescriptor field)
        {
            if (!framework.Database.IsLockedByMe())
                throw new InvalidOperationException("The ACT! database must be locked before fields can be created");

            string name = "TBL_CONTACT." + Regex.Replace(field.DisplayName.ToUpperInvariant(), "[^A-Z0-9]+", "_");
            if (framework.Contacts.GetContactFieldDescriptors().Any(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)
                                                                     || string.Equals(f.DisplayName, field.DisplayName, StringComparison.OrdinalIgnoreCase)))
                throw new InvalidOperationException(string.Format("The contact field {0} already exists", field.DisplayName));

            var definition = new XElement("Field", new XAttribute("record", "Contact"), new XAttribute("name", name),
                                          new XAttribute("display", field.DisplayName), new XAttribute("type", field.DataType),
                                          new XAttribute("allowEmpty", field.AllowEmpty));
            framework.RequireDb().Save("Fields", definition, f => (string)f.Attribute("name") == name);
        }
    }

    public class DatabaseManager
    {
        readonly ActFramework framework;

        internal DatabaseManager(ActFramework framework)
        {
            this.framework = framework;
        }

        public bool CanILockImmediately()
        {
            XElement current = framework.RequireDb().ReadLock();
            return current == null || IsMine(current);
        }

        public void LockDatabase(DatabaseLockReason reason, string message)
        {
            XElement current = framework.RequireDb().ReadLock();
            if (current != null && !IsMine(current))
                throw new InvalidOperationException(string.Format("The ACT! database is locked by {0}: {1}", (string)current.Attribute("user"), (string)current.Attribute("message")));

            framework.RequireDb().WriteLock(new XElement("Lock", new XAttribute("user", framework.CurrentUser.UserLogOn), new XAttribute("session", framework.SessionID),
                                                         new XAttribute("reason", reason), new XAttribute("message", message ?? "")));
        }

        public void UnlockDatabase()
        {
            if (IsLockedByMe())
                framework.RequireDb().WriteLock(null);
        }

        internal bool IsLockedByMe()
        {
            XElement current = framework.RequireDb().ReadLock();
            return current != null && IsMine(current);
        }

        bool IsMine(XElement current)
        {
            return (Guid?)current.Attribute("session") == framework.SessionID;
        }
    }
}
