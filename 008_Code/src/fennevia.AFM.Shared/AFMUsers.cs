using System;
using System.Linq;
using System.Xml.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Security.Cryptography;

namespace fennevia.AFM.Shared
{
    /// <summary>
    /// Represents a single user from the AFMUsers setting
    /// </summary>
    public class AFMUser : INotifyPropertyChanged
    {
        /// <summary>
        /// Represents a single user from the AFMUsers setting
        /// </summary>
        public AFMUser()
        {
            // The default profile uses this placeholder name. GetUser finds it by IsDefault, not
            // by name.
            this.ActUsername = "[Default User]";
            this.IsDefault = true;
        }

        /// <summary>
        /// Represents a single user from the AFMUsers setting
        /// </summary>
        /// <param name="actUsername">The name of the actual ACT! user</param>
        public AFMUser(string actUsername)
        {
            this.ActUsername = actUsername;
            this.IsDefault = false;
        }

        private bool _IsDefault;
        /// <summary>
        /// Is this the default user? The default user permissions apply to all users without a profile.
        /// </summary>
        public bool IsDefault
        {
            get { return _IsDefault; }
            set
            {
                // Unchanged values return early, so PropertyChanged fires only on a real change.
                if (_IsDefault == value) { return; }
                _IsDefault = value;
                RaisePropertyChanged("IsDefault");
            }
        }

        private string _ActUsername;
        /// <summary>
        /// The ACT! Username of the user this profile is for
        /// </summary>
        public string ActUsername 
        {
            get { return _ActUsername; }
            set
            {
                if (_ActUsername == value) { return; }
                _ActUsername = value;
                RaisePropertyChanged("ActUsername");
            }
        }

        private bool _HasBasic;
        /// <summary>
        /// Does the user have the basic permission which lets them send to the bridge?
        /// </summary>
        public bool HasBasic 
        {
            get { return _HasBasic; }
            set
            {
                if (_HasBasic == value) { return; }
                _HasBasic = value;
                // The three dependent permissions are cleared only when HasBasic actually changes
                // to false. Each raises its own event before HasBasic does. Setting HasBasic to
                // true restores none of them.
                if (!_HasBasic)
                {
                    this.HasCustomers = false;
                    this.HasSuppliers = false;
                    this.HasAddSales = false;
                }
                RaisePropertyChanged("HasBasic");
            }
        }

        private bool _HasCustomers;
        /// <summary>
        /// Does the user have permission to edit customers?
        /// </summary>
        public bool HasCustomers
        {
            get { return _HasCustomers; }
            set
            {
                if (_HasCustomers == value) { return; }
                _HasCustomers = value;
                RaisePropertyChanged("HasCustomers");
            }
        }

        private bool _HasSuppliers;
        /// <summary>
        /// Does the user have permission to edit suppliers?
        /// </summary>
        public bool HasSuppliers
        {
            get { return _HasSuppliers; }
            set
            {
                if (_HasSuppliers == value) { return; }
                _HasSuppliers = value;
                RaisePropertyChanged("HasSuppliers");
            }
        }

        private bool _HasAddSales;
        /// <summary>
        /// Does the user have permission to add sale transactions?
        /// </summary>
        public bool HasAddSales 
        {
            get { return _HasAddSales; }
            set
            {
                if (_HasAddSales == value) { return; }
                _HasAddSales = value;
                RaisePropertyChanged("HasAddSales");
            }
        }

        #region NotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            // With no subscribers, nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }

    /// <summary>
    /// Represents a list of user profiles 
    /// </summary>
    public class AFMUsers : INotifyPropertyChanged
    {
        /// <summary>
        /// Represents a list of user profiles
        /// </summary>
        public AFMUsers()
        {
            Users = new ObservableCollection<AFMUser>();
        }

        private ObservableCollection<AFMUser> _Users;
        /// <summary>
        /// Represents the list of users
        /// </summary>
        public ObservableCollection<AFMUser> Users
        {
            get { return _Users; }
            set
            {
                // The check compares references. Assigning a new collection raises "Users" even if
                // its contents are the same.
                if (_Users == value) { return; }
                _Users = value;
                RaisePropertyChanged("Users");
            }
        }

        /// <summary>
        /// Gets a user with the specified ACT! username, or the default user is none
        /// is found with the specified ACT! username
        /// </summary>
        /// <param name="actUsername">The ACT! username to load</param>
        /// <returns>Returns the user profile for the specified username</returns>
        public AFMUser GetUser(string actUsername)
        {
            if (Users != null)
            {
                // The name must match exactly, case included. The default profile is never matched
                // by name, even if its name is equal.
                var actUser = Users.Where(user => user.ActUsername.Equals(actUsername) && !user.IsDefault).FirstOrDefault();
                if (actUser != null) { return actUser; }
                // Falls back to the first default profile. The result is null when there is none
                // or when Users is null.
                return Users.Where(user => user.IsDefault).FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Loads the users xml and returns a new instance of the AFMUsers object
        /// </summary>
        /// <param name="xml">The users xml string</param>
        /// <returns>Returns a new instance of the AFMUsers object from the specified xml</returns>
        public static AFMUsers LoadFromXML(string xml)
        {
            var users = new AFMUsers();

            var xroot = XElement.Parse(xml);

            // With no AFMUser elements, Users stays the empty collection created by the
            // constructor.
            if (xroot.Elements("AFMUser").Any())
            {
                // Every attribute is required: a missing one throws, and a value that is not a
                // boolean makes bool.Parse throw. The query runs when the collection is built
                // below.
                var usersList = xroot.Elements("AFMUser").Select(userElement =>
                    new AFMUser()
                    {
                        ActUsername = userElement.Attribute("actUsername").Value,
                        IsDefault = bool.Parse(userElement.Attribute("isDefault").Value),
                        HasBasic = bool.Parse(userElement.Attribute("hasBasic").Value),
                        HasCustomers = bool.Parse(userElement.Attribute("hasCustomers").Value),
                        HasSuppliers = bool.Parse(userElement.Attribute("hasSuppliers").Value),
                        HasAddSales = bool.Parse(userElement.Attribute("hasAddSales").Value)
                    });

                users.Users = new ObservableCollection<AFMUser>(usersList);
            }

            // A default profile is always guaranteed, with only the basic permission, and it is
            // placed first.
            if (!users.Users.Where(user => user.IsDefault).Any())
            {
                var defaultUser = new AFMUser() { HasBasic = true };
                if (users.Users.Count > 0)
                {
                    users.Users.Insert(0, defaultUser);
                }
                else
                {
                    users.Users.Add(defaultUser);
                }
            }

            return users;
        }

        /// <summary>
        /// Gets an XML string that contains the information in this object
        /// </summary>
        /// <returns>Returns an XML string that contains the information in this object</returns>
        public string GetXML()
        {
            // Booleans are written as "true"/"false", which bool.Parse in LoadFromXML reads back.
            var xroot = new XElement("AFMUsers",
                from user in Users
                select new XElement("AFMUser",
                    new XAttribute("actUsername", user.ActUsername),
                    new XAttribute("isDefault", user.IsDefault),
                    new XAttribute("hasBasic", user.HasBasic),
                    new XAttribute("hasCustomers", user.HasCustomers),
                    new XAttribute("hasSuppliers", user.HasSuppliers),
                    new XAttribute("hasAddSales", user.HasAddSales)
               ));
            return xroot.ToString(SaveOptions.DisableFormatting);
        }

        #region NotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
