/*
 * Holds the server administration settings as a bindable object. Most setters store a value and
 * raise PropertyChanged only when it actually changes. LoadFromConfiguration pulls the stored
 * settings from ConfigHelper through those setters, and SaveToConfiguration writes them back; both
 * wrap any failure in a new exception that keeps the original as its inner exception. The
 * executable path and the connection limit are coupled. Setting MyobExecutablePath decides whether
 * the limit is fixed at 1 or reset to 3, and the MaximumConnections setter clamps every assignment
 * against that flag, so the limit has to be assigned after the path. RefreshIntervalMinutes is
 * computed from the RefreshInterval text, and Clone produces a separate copy holding the same
 * values.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.IO;
using fennevia.AFM.Myob;
using System.Security.Cryptography;

namespace fennevia.AFM.ServerAdmin
{
    public class AFMServerOptions : INotifyPropertyChanged
    {
        #region Fields
        private bool _LogTraceMessages;
        /// <summary>
        /// When true, the MaximumConnections setter stores 1 whatever value it is given; the
        /// MyobExecutablePath setter keeps this flag in step with the executable's file name.
        /// </summary>
        private bool _IsMaxConnectionsReadonly;

        private string _MyobWriteDatafilePath;
        private string _MyobReadDatafilePath;
        private string _MyobExecutablePath;
        private string _MyobUsername;
        /// <summary>
        /// Held exactly as read from ConfigHelper.MyobPassword and written back to it unchanged;
        /// nothing in this class encrypts or decrypts it.
        /// </summary>
        private string _EncryptedMyobPassword;
        private string _EncryptedLinkPassword;

        private bool _IsActProcessorEnabled;
        private bool _IsActProcessorUsingCacheInterval;

        private bool _IsAutoLinkEnabled;
        private bool _IsAutoImportEnabled;

        private int _AutoImportMode;
        private int _AutoLinkMode;
        private bool _AutoImportSetIDStatus;
        private string _AutoImportField1Name;
        private string _AutoImportField2Name;
        private string _AutoImportField1Value;
        private string _AutoImportField2Value;

        private string _ActDatabasePADFile;
        private string _ActDatabaseUsername;
        /// <summary>
        /// Passed to and from ConfigHelper.ActDatabasePassword as is, with no conversion in this
        /// class.
        /// </summary>
        private string _ActDatabasePassword;
        private DateTime _ActProcessorRunTime;

        /// <summary>
        /// Stays 0, the int default, until a setter assigns it; after that it is 1 while the
        /// readonly flag is on and otherwise between 3 and 20.
        /// </summary>
        private int _MaximumConnections;
        private int _MaximumSalesToSend;
        private int _MaximumPurchasesToSend;
        private string _MyobDriver;
        /// <summary>
        /// Kept as text for binding. SaveToConfiguration converts this and ConnectionTimeout with
        /// int.Parse, so both must hold whole numbers by the time the options are saved.
        /// </summary>
        private string _RefreshInterval;
        private string _ConnectionTimeout;
        private string _ServerName;
        private int _ServerPort;
        /// <summary>
        /// Nullable, so it can hold null as well as true and false; the setter's equality check
        /// treats two nulls as equal and raises nothing.
        /// </summary>
        private bool? _IsDesktopServer;
        /// <summary>
        /// Copied by Clone but neither loaded from nor saved to ConfigHelper, so its value lives
        /// only in memory.
        /// </summary>
        private bool _IsPurchasingVisible;
        #endregion

        #region Properties
        /// <summary>
        /// Builds the copy through the public setters, so each value goes through the same equality
        /// checks and the MaximumConnections clamp. The new object starts with no PropertyChanged
        /// subscribers, so these assignments notify nobody. Every field is a string or a value
        /// type, so editing the copy leaves the original untouched.
        /// </summary>
        public AFMServerOptions Clone()
        {
            return new AFMServerOptions
            {
                LogTraceMessages = this.LogTraceMessages,
                IsMaxConnectionsReadonly = this.IsMaxConnectionsReadonly,

                ConnectionTimeout = this.ConnectionTimeout,
                EncryptedLinkPassword = this.EncryptedLinkPassword,
                EncryptedMyobPassword = this.EncryptedMyobPassword,
                MaximumSalesToSend = this.MaximumSalesToSend,
                MaximumPurchasesToSend = this.MaximumPurchasesToSend,
                MyobWriteDatafilePath = this.MyobWriteDatafilePath,
                MyobReadDatafilePath = this.MyobReadDatafilePath,
                MyobDriver = this.MyobDriver,
                MyobExecutablePath = this.MyobExecutablePath,
                MaximumConnections = this.MaximumConnections, // after the executable path, whose setter resets it
                MyobUsername = this.MyobUsername,
                RefreshInterval = this.RefreshInterval,
                ServerName = this.ServerName,
                ServerPort = this.ServerPort,
                IsDesktopServer = this.IsDesktopServer,
                IsPurchasingVisible = this.IsPurchasingVisible,

                IsActProcessorEnabled = this.IsActProcessorEnabled,
                IsAutoImportEnabled = this.IsAutoImportEnabled,
                IsAutoLinkEnabled = this.IsAutoLinkEnabled,
                AutoLinkMode = this.AutoLinkMode,
                AutoImportMode = this.AutoImportMode,
                AutoImportSetIDStatus = this.AutoImportSetIDStatus,
                AutoImportField1Name = this.AutoImportField1Name,
                AutoImportField2Name = this.AutoImportField2Name,
                AutoImportField1Value = this.AutoImportField1Value,
                AutoImportField2Value = this.AutoImportField2Value,
                ActDatabasePADFile = this.ActDatabasePADFile,
                ActDatabaseUsername = this.ActDatabaseUsername,
                ActDatabasePassword = this.ActDatabasePassword,
                ActProcessorRunTime = this.ActProcessorRunTime,
                IsActProcessorUsingCacheInterval = this.IsActProcessorUsingCacheInterval
            };
        }

        /// <summary>
        /// Most setters below follow this pattern: compare with the stored value and return
        /// silently when equal; otherwise store it and raise PropertyChanged with a name that must
        /// match the property exactly for bindings to pick it up.
        /// </summary>
        public bool LogTraceMessages
        {
            get { return _LogTraceMessages; }
            set
            {
                if (_LogTraceMessages == value)
                    return;

                _LogTraceMessages = value;
                RaisePropertyChanged("LogTraceMessages");
            }
        }

        /// <summary>
        /// Changing this flag does not re-clamp MaximumConnections by itself. The stored limit only
        /// moves when MaximumConnections is assigned again, as the MyobExecutablePath setter does
        /// straight after setting the flag.
        /// </summary>
        public bool IsMaxConnectionsReadonly
        {
            get { return _IsMaxConnectionsReadonly; }
            set
            {
                if (_IsMaxConnectionsReadonly == value)
                    return;

                _IsMaxConnectionsReadonly = value;
                RaisePropertyChanged("IsMaxConnectionsReadonly");
            }
        }

        public string MyobWriteDatafilePath
        {
            get { return _MyobWriteDatafilePath; }
            set
            {
                if (_MyobWriteDatafilePath == value)
                    return;

                _MyobWriteDatafilePath = value;
                RaisePropertyChanged("MyobWriteDatafilePath");
            }
        }

        public string MyobReadDatafilePath
        {
            get { return _MyobReadDatafilePath; }
            set
            {
                if (_MyobReadDatafilePath == value)
                    return;

                _MyobReadDatafilePath = value;
                RaisePropertyChanged("MyobReadDatafilePath");
            }
        }

        /// <summary>
        /// Besides storing the path, resets the connection limit and its readonly flag from the
        /// executable's file name, overwriting whatever limit was set before.
        /// </summary>
        public string MyobExecutablePath
        {
            get { return _MyobExecutablePath; }
            set
            {
                // An unchanged path returns here, so reassigning the same path neither resets the
                // limit nor touches the readonly flag.
                if (_MyobExecutablePath == value)
                    return;

                _MyobExecutablePath = value;

                // A null or empty path falls to the else branch: the limit becomes editable and is
                // reset to 3.
                if (!string.IsNullOrEmpty(_MyobExecutablePath))
                {
                    // Only the file name is compared, lowered with ToLower, so the directory is
                    // ignored and case does not matter. For example, C:\Apps\MYOB.EXE yields
                    // myob.exe and takes the single-connection branch, while any other name gets
                    // an editable limit of 3.
                    string filename = Path.GetFileName(_MyobExecutablePath);
                    if (filename.ToLower() == "myob.exe")
                    {
                        // The flag is set before the limit because the MaximumConnections setter
                        // reads it. In the other order, assigning 1 while the flag was still false
                        // would be raised to 3.
                        IsMaxConnectionsReadonly = true;
                        MaximumConnections = 1;
                    }
                    else
                    {
                        IsMaxConnectionsReadonly = false;
                        // This replaces any earlier limit, so callers that want their own value,
                        // LoadFromConfiguration included, assign MaximumConnections only after the
                        // path.
                        MaximumConnections = 3;
                    }
                }
                else
                {
                    IsMaxConnectionsReadonly = false;
                    MaximumConnections = 3;
                }
                // Raised last, so listeners see the readonly flag and the limit change before the
                // path itself is announced.
                RaisePropertyChanged("MyobExecutablePath");
            }
        }

        public string MyobUsername
        {
            get { return _MyobUsername; }
            set
            {
                if (_MyobUsername == value)
                    return;

                _MyobUsername = value;
                RaisePropertyChanged("MyobUsername");
            }
        }

        public string EncryptedMyobPassword
        {
            get { return _EncryptedMyobPassword; }
            set
            {
                if (_EncryptedMyobPassword == value)
                    return;

                _EncryptedMyobPassword = value;
                RaisePropertyChanged("EncryptedMyobPassword");
            }
        }

        public string EncryptedLinkPassword
        {
            get { return _EncryptedLinkPassword; }
            set
            {
                if (_EncryptedLinkPassword == value)
                    return;

                _EncryptedLinkPassword = value;
                RaisePropertyChanged("EncryptedLinkPassword");
            }
        }

        public bool IsActProcessorEnabled
        {
            get { return _IsActProcessorEnabled; }
            set
            {
                if (_IsActProcessorEnabled == value)
                    return;

                _IsActProcessorEnabled = value;
                RaisePropertyChanged("IsActProcessorEnabled");
            }
        }

        public bool IsActProcessorUsingCacheInterval
        {
            get { return _IsActProcessorUsingCacheInterval; }
            set
            {
                if (_IsActProcessorUsingCacheInterval == value)
                    return;

                _IsActProcessorUsingCacheInterval = value;
                RaisePropertyChanged("IsActProcessorUsingCacheInterval");
            }
        }

        public bool IsAutoLinkEnabled
        {
            get { return _IsAutoLinkEnabled; }
            set
            {
                if (_IsAutoLinkEnabled == value)
                    return;

                _IsAutoLinkEnabled = value;
                RaisePropertyChanged("IsAutoLinkEnabled");
            }
        }

        public bool IsAutoImportEnabled
        {
            get { return _IsAutoImportEnabled; }
            set
            {
                if (_IsAutoImportEnabled == value)
                    return;

                _IsAutoImportEnabled = value;
                RaisePropertyChanged("IsAutoImportEnabled");
            }
        }

        /// <summary>
        /// Stored as a plain int with no range check; whatever ConfigHelper supplies is kept.
        /// </summary>
        public int AutoImportMode
        {
            get { return _AutoImportMode; }
            set
            {
                if (_AutoImportMode == value)
                    return;

                _AutoImportMode = value;
                RaisePropertyChanged("AutoImportMode");
            }
        }

        public int AutoLinkMode
        {
            get { return _AutoLinkMode; }
            set
            {
                if (_AutoLinkMode == value)
                    return;

                _AutoLinkMode = value;
                RaisePropertyChanged("AutoLinkMode");
            }
        }

        public bool AutoImportSetIDStatus
        {
            get { return _AutoImportSetIDStatus; }
            set
            {
                if (_AutoImportSetIDStatus == value)
                    return;

                _AutoImportSetIDStatus = value;
                RaisePropertyChanged("AutoImportSetIDStatus");
            }
        }

        public string AutoImportField1Name
        {
            get { return _AutoImportField1Name; }
            set
            {
                if (_AutoImportField1Name == value)
                    return;

                _AutoImportField1Name = value;
                RaisePropertyChanged("AutoImportField1Name");
            }
        }

        public string AutoImportField2Name
        {
            get { return _AutoImportField2Name; }
            set
            {
                if (_AutoImportField2Name == value)
                    return;

                _AutoImportField2Name = value;
                RaisePropertyChanged("AutoImportField2Name");
            }
        }

        public string AutoImportField1Value
        {
            get { return _AutoImportField1Value; }
            set
            {
                if (_AutoImportField1Value == value)
                    return;

                _AutoImportField1Value = value;
                RaisePropertyChanged("AutoImportField1Value");
            }
        }

        public string AutoImportField2Value
        {
            get { return _AutoImportField2Value; }
            set
            {
                if (_AutoImportField2Value == value)
                    return;

                _AutoImportField2Value = value;
                RaisePropertyChanged("AutoImportField2Value");
            }
        }

        public string ActDatabasePADFile
        {
            get { return _ActDatabasePADFile; }
            set
            {
                if (_ActDatabasePADFile == value)
                    return;

                _ActDatabasePADFile = value;
                RaisePropertyChanged("ActDatabasePADFile");
            }
        }

        public string ActDatabaseUsername
        {
            get { return _ActDatabaseUsername; }
            set
            {
                if (_ActDatabaseUsername == value)
                    return;

                _ActDatabaseUsername = value;
                RaisePropertyChanged("ActDatabaseUsername");
            }
        }

        public string ActDatabasePassword
        {
            get { return _ActDatabasePassword; }
            set
            {
                if (_ActDatabasePassword == value)
                    return;

                _ActDatabasePassword = value;
                RaisePropertyChanged("ActDatabasePassword");
            }
        }

        /// <summary>
        /// Uses DateTime's ==, which compares ticks only, so two times that differ only in Kind
        /// count as equal and raise nothing.
        /// </summary>
        public DateTime ActProcessorRunTime
        {
            get { return _ActProcessorRunTime; }
            set
            {
                if (_ActProcessorRunTime == value)
                    return;

                _ActProcessorRunTime = value;
                RaisePropertyChanged("ActProcessorRunTime");
            }
        }

        /// <summary>
        /// Clamps before comparing. While IsMaxConnectionsReadonly is true every assignment stores
        /// 1; otherwise the value is held to the range 3 to 20, so assigning 2 stores 3, 25 stores
        /// 20 and 10 stores 10.
        /// </summary>
        public int MaximumConnections
        {
            get { return _MaximumConnections; }
            set
            {
                if (IsMaxConnectionsReadonly)
                    value = 1;
                else if (value < 3)
                    value = 3;
                else if (value > 20)
                    value = 20;

                // Compared after clamping, so assigning 25 when 20 is already stored raises no
                // event.
                if (_MaximumConnections == value)
                    return;

                _MaximumConnections = value;
                RaisePropertyChanged("MaximumConnections");
            }
        }

        /// <summary>
        /// Unlike MaximumConnections there is no clamp here; any int, including zero or a negative,
        /// is stored.
        /// </summary>
        public int MaximumSalesToSend
        {
            get { return _MaximumSalesToSend; }
            set
            {
                if (_MaximumSalesToSend == value) 
                    return;

                _MaximumSalesToSend = value;
                RaisePropertyChanged("MaximumSalesToSend");
            }
        }

        public int MaximumPurchasesToSend
        {
            get { return _MaximumPurchasesToSend; }
            set
            {
                if (_MaximumPurchasesToSend == value)
                    return;

                _MaximumPurchasesToSend = value;
                RaisePropertyChanged("MaximumPurchasesToSend");
            }
        }

        public string MyobDriver
        {
            get { return _MyobDriver; }
            set
            {
                if (_MyobDriver == value)
                    return;

                _MyobDriver = value;
                RaisePropertyChanged("MyobDriver");
            }
        }

        public string RefreshInterval
        {
            get { return _RefreshInterval; }
            set
            {
                if (_RefreshInterval == value)
                    return;

                _RefreshInterval = value;
                RaisePropertyChanged("RefreshInterval");
                // RefreshIntervalMinutes has no field of its own and is computed from this string.
                // Without this second notification, bound views would keep showing the old number
                // of minutes.
                RaisePropertyChanged("RefreshIntervalMinutes");
            }
        }

        /// <summary>
        /// Read-only view of RefreshInterval as a number; no setter exists, so it changes only
        /// through RefreshInterval.
        /// </summary>
        public int RefreshIntervalMinutes
        {
            get
            {
                int result = 60;
                // Falls back to 60 for null, empty or non-numeric text. The separate return of 60
                // is needed because a failed TryParse leaves result at 0. For example, "15" gives
                // 15, "abc" gives 60, and "0" parses and gives 0.
                if (!String.IsNullOrEmpty(RefreshInterval) && int.TryParse(RefreshInterval, out result))
                    return result;

                return 60;
            }
        }

        public string ConnectionTimeout
        {
            get { return _ConnectionTimeout; }
            set
            {
                if (_ConnectionTimeout == value)
                    return;

                _ConnectionTimeout = value;
                RaisePropertyChanged("ConnectionTimeout");
            }
        }

        public string ServerName
        {
            get { return _ServerName; }
            set
            {
                if (_ServerName == value)
                    return;

                _ServerName = value;
                RaisePropertyChanged("ServerName");
            }
        }

        /// <summary>
        /// No range check is applied; any int is stored as the port.
        /// </summary>
        public int ServerPort
        {
            get { return _ServerPort; }
            set
            {
                if (_ServerPort == value)
                    return;

                _ServerPort = value;
                RaisePropertyChanged("ServerPort");
            }
        }

        public bool? IsDesktopServer
        {
            get { return _IsDesktopServer; }
            set
            {
                if (_IsDesktopServer == value)
                    return;

                _IsDesktopServer = value;
                RaisePropertyChanged("IsDesktopServer");
            }
        }

        public bool IsPurchasingVisible
        {
            get { return _IsPurchasingVisible; }
            set
            {
                if (_IsPurchasingVisible == value)
                    return;

                _IsPurchasingVisible = value;
                RaisePropertyChanged("IsPurchasingVisible");
            }
        }

        #endregion

        #region Load/Save Methods
        /// <summary>
        /// Goes through the public setters, so each changed value raises PropertyChanged and the
        /// connection limit is clamped. IsMaxConnectionsReadonly and IsPurchasingVisible are not
        /// read from configuration; the flag follows from the executable path instead. If a read
        /// fails, values assigned before it stay on this object and the exception is rethrown
        /// wrapped.
        /// </summary>
        public void LoadFromConfiguration()
        {
            try
            {
                this.LogTraceMessages = ConfigHelper.LogTraceMessages;

                this.MyobDriver = ConfigHelper.MyobDriver;
                this.MyobWriteDatafilePath = ConfigHelper.MyobWriteDatafilePath;
                this.MyobReadDatafilePath = ConfigHelper.MyobReadDatafilePath;
                // Must come before MaximumConnections, because this setter resets the limit to 1
                // or 3 and the later assignment then clamps the configured value. For example, a
                // stored 8 becomes 1 for myob.exe and stays 8 for any other executable.
                this.MyobExecutablePath = ConfigHelper.MyobExecutablePath;
                this.MyobUsername = ConfigHelper.MyobUsername;
                this.EncryptedMyobPassword = ConfigHelper.MyobPassword;

                this.MaximumConnections = ConfigHelper.MaximumConnections;
                this.MaximumSalesToSend = ConfigHelper.MaximumSalesToSend;
                this.MaximumPurchasesToSend = ConfigHelper.MaximumPurchasesToSend;
                this.EncryptedLinkPassword = ConfigHelper.EncryptedLinkPassword;
                this.ServerName = ConfigHelper.ServerName;
                this.ServerPort = ConfigHelper.ServerPort;
                // Converted with ToString because these two properties are string-backed;
                // SaveToConfiguration parses them back with int.Parse.
                this.RefreshInterval = ConfigHelper.RefreshInterval.ToString();
                this.ConnectionTimeout = ConfigHelper.ConnectionTimeout.ToString();
                this.IsDesktopServer = ConfigHelper.IsDesktopServer;

                this.IsActProcessorEnabled = ConfigHelper.IsActProcessorEnabled;
                this.IsActProcessorUsingCacheInterval = ConfigHelper.IsActProcessorUsingCacheInterval;

                this.IsAutoLinkEnabled = ConfigHelper.IsAutoLinkEnabled;
                this.AutoLinkMode = ConfigHelper.AutoLinkMode;
                this.IsAutoImportEnabled = ConfigHelper.IsAutoImportEnabled;
                this.AutoImportMode = ConfigHelper.AutoImportMode;
                this.AutoImportSetIDStatus = ConfigHelper.AutoImportSetIDStatus;
                this.AutoImportField1Name = ConfigHelper.AutoImportField1Name;
                this.AutoImportField2Name = ConfigHelper.AutoImportField2Name;
                this.AutoImportField1Value = ConfigHelper.AutoImportField1Value;
                this.AutoImportField2Value = ConfigHelper.AutoImportField2Value;

                this.ActDatabasePADFile = ConfigHelper.ActDatabasePADFile;
                this.ActDatabaseUsername = ConfigHelper.ActDatabaseUsername;
                this.ActDatabasePassword = ConfigHelper.ActDatabasePassword;
                this.ActProcessorRunTime = ConfigHelper.ActProcessorRunTime;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to load the options from the configuration file", ex);
            }
        }

        /// <summary>
        /// Writes each property back through ConfigHelper in the same grouping as the load.
        /// IsMaxConnectionsReadonly and IsPurchasingVisible are not saved. Any exception, including
        /// a parse failure below, is rethrown with the original as InnerException.
        /// </summary>
        public void SaveToConfiguration()
        {
            try
            {
                ConfigHelper.LogTraceMessages = this.LogTraceMessages;

                ConfigHelper.MyobDriver = this.MyobDriver;
                ConfigHelper.MyobWriteDatafilePath = this.MyobWriteDatafilePath;
                ConfigHelper.MyobReadDatafilePath = this.MyobReadDatafilePath;
                ConfigHelper.MyobExecutablePath = this.MyobExecutablePath;
                ConfigHelper.MyobUsername = this.MyobUsername;
                ConfigHelper.MyobPassword = this.EncryptedMyobPassword;

                ConfigHelper.MaximumConnections = this.MaximumConnections;
                ConfigHelper.MaximumSalesToSend = this.MaximumSalesToSend;
                ConfigHelper.MaximumPurchasesToSend = this.MaximumPurchasesToSend;
                ConfigHelper.EncryptedLinkPassword = this.EncryptedLinkPassword;
                ConfigHelper.ServerName = this.ServerName;
                ConfigHelper.ServerPort = this.ServerPort;
                // Unlike RefreshIntervalMinutes, which falls back to 60, int.Parse throws
                // FormatException on non-numeric text and ArgumentNullException on null; either
                // one ends in the catch below.
                ConfigHelper.RefreshInterval = int.Parse(this.RefreshInterval);
                ConfigHelper.ConnectionTimeout = int.Parse(this.ConnectionTimeout);
                ConfigHelper.IsDesktopServer = this.IsDesktopServer;

                ConfigHelper.IsActProcessorEnabled = this.IsActProcessorEnabled;
                ConfigHelper.IsActProcessorUsingCacheInterval = this.IsActProcessorUsingCacheInterval;

                ConfigHelper.IsAutoLinkEnabled = this.IsAutoLinkEnabled;
                ConfigHelper.AutoLinkMode = this.AutoLinkMode;
                ConfigHelper.IsAutoImportEnabled = this.IsAutoImportEnabled;
                ConfigHelper.AutoImportMode = this.AutoImportMode;
                ConfigHelper.AutoImportSetIDStatus = this.AutoImportSetIDStatus;
                ConfigHelper.AutoImportField1Name = this.AutoImportField1Name;
                ConfigHelper.AutoImportField2Name = this.AutoImportField2Name;
                ConfigHelper.AutoImportField1Value = this.AutoImportField1Value;
                ConfigHelper.AutoImportField2Value = this.AutoImportField2Value;

                ConfigHelper.ActDatabasePADFile = this.ActDatabasePADFile;
                ConfigHelper.ActDatabaseUsername = this.ActDatabaseUsername;
                ConfigHelper.ActDatabasePassword = this.ActDatabasePassword;
                ConfigHelper.ActProcessorRunTime = this.ActProcessorRunTime;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to save the options to the configuration file", ex);
            }
        }
        #endregion

        #region Property Changed Event Implementation
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when there are no subscribers; otherwise passes this object as the sender
        /// along with the given name, which the setters supply as string literals matching their
        /// own property names.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
