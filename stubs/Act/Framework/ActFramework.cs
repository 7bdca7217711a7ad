// Stand-in for the ACT! SDK (Act.Framework): ACT! is a host program these machines lack. Only the members AFM calls.
// LogOn opens the database file that the PAD path names (see ActDatabase.cs for its format).
using System;
using System.Linq;
using System.Security.Authentication;
using System.Xml.Linq;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Database;
using Act.Framework.Lookups;
using Act.Framework.Opportunities;
using Act.Framework.Phones;
using Act.Framework.Users;

namespace Act.Framework
{
    public class ActFramework
    {
        internal ActDatabase Db { get; private set; }
        internal Guid SessionID { get; private set; }

        public bool IsLoggedOn { get { return Db != null; } }
        public User CurrentUser { get; private set; }

        public ContactManager Contacts { get; private set; }
        public CompanyManager Companies { get; private set; }
        public OpportunityManager Opportunities { get; private set; }
        public ProductManager Products { get; private set; }
        public StageManager StageManager { get; private set; }
        public LookupManager Lookups { get; private set; }
        public PhoneManager PhoneManager { get; private set; }
        public FieldManager Fields { get; private set; }
        public DatabaseManager Database { get; private set; }
        public UserManager Users { get; private set; }

        public void LogOn(string padFilePath, string userName, string password)
        {
            ActDatabase db = ActDatabase.Open(padFilePath);

            XElement user = db.Collection("Users").Elements("User")
                              .FirstOrDefault(u => string.Equals((string)u.Attribute("logon"), userName, StringComparison.OrdinalIgnoreCase));
            if (user == null || (string)user.Attribute("password") != (password ?? ""))
                throw new InvalidCredentialException(string.Format("Invalid user name or password for the ACT! database {0}", padFilePath));

            Db = db;
            SessionID = Guid.NewGuid();
            CurrentUser = new User((string)user.Attribute("logon"));
            Contacts = new ContactManager(this);
            Companies = new CompanyManager(this);
            Opportunities = new OpportunityManager(this);
            Products = new ProductManager(this);
            StageManager = new StageManager(this);
            Lookups = new LookupManager(this);
            PhoneManager = new PhoneManager();
            Fields = new FieldManager(this);
            Database = new DatabaseManager(this);
            Users = new UserManager(db.Collection("Users").Elements("User").Select(u => new User((string)u.Attribute("logon"))).ToArray());
        }

        public void LogOff()
        {
            if (Db != null && Database.IsLockedByMe())
                Database.UnlockDatabase();

            Db = null;
            CurrentUser = null;
        }

        internal ActDatabase RequireDb()
        {
            if (Db == null)
                throw new InvalidOperationException("Not logged on to an ACT! database");
            return Db;
        }
    }

    public enum RecordType
    {
        Contacts
    }

    public enum DatabaseLockReason
    {
        Performance,
        Other
    }

    // Sort order of a list; AFM only passes null (the stored order).
    public class SortCriteria
    {
    }

    // "Contacts whose field compares so with the value"; records with an empty field never match (as in SQL).
    public class ComparisonFilterCriteria
    {
        public enum Operation
        {
            IsNotEqualTo
        }

        internal ContactFieldDescriptor Field { get; private set; }
        internal object Value { get; private set; }

        public ComparisonFilterCriteria(ContactFieldDescriptor field, Operation op, object value)
        {
            Field = field;
            Value = value;
        }

        internal bool Matches(Contact contact)
        {
            object actual = Field.GetValue(contact);
            if (actual == null)
                return false;

            return !Equals(actual, ActDatabase.ToTyped(Field.ACTFieldType, ActDatabase.ToRaw(Field.ACTFieldType, Value)));
        }
    }
}

namespace Act.Framework.Users
{
    public class UserManager
    {
        internal UserManager(User[] users)
        {
            Users = users;
        }

        public User[] Users { get; private set; }
    }

    public class User
    {
        internal User(string logOn)
        {
            UserLogOn = logOn;
        }

        public string UserLogOn { get; private set; }
    }
}
