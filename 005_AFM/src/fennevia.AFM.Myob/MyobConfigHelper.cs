/*
 * Keeps the component's settings as appSettings entries in a config file that sits beside the
 * executing assembly. The file is created with starting values the first time it is needed. Every
 * typed property goes through GetConfigValue or SetConfigValue. Each of those calls
 * GetConfiguration, which opens the file again, so nothing is held between calls and each setter
 * writes to disk at once. Getters turn missing or unparsable text into defaults, clamp some
 * numbers and read booleans from "1"/"0" text; setters store the matching text. Failures are
 * logged and rethrown with the setting name.
 */
using System;
using System.Linq;
using System.Configuration;
using System.Reflection;
using System.IO;
using fennevia.AFM.Shared;
using System.Xml.Serialization;

namespace fennevia.AFM.Myob
{
    public class ConfigHelper
    {
        /// <summary>
        /// Reads and writes the MyobDatafilePath key. MyobReadDatafilePath falls back to this same
        /// key.
        /// </summary>
        public static String MyobWriteDatafilePath
        {
            get { return GetConfigValue("MyobDatafilePath"); }
            set { SetConfigValue("MyobDatafilePath", value); }
        }

        public static String MyobReadDatafilePath
        {
            get
            {
                String readPath = GetConfigValue("MyobReadDatafilePath");

                // A missing or empty read path falls back to the write-path key. Reads and writes
                // therefore target the same data file unless a separate read path has been stored.
                if(String.IsNullOrEmpty(readPath) == true)
                {
                    return GetConfigValue("MyobDatafilePath");
                }
                else
                {
                    return readPath;
                }
            }
            set { SetConfigValue("MyobReadDatafilePath", value); }
        }

        public static String MyobExecutablePath
        {
            get { return GetConfigValue("MyobExecutablePath"); }
            set { SetConfigValue("MyobExecutablePath", value); }
        }

        public static String MyobDriver
        {
            get { return GetConfigValue("MyobDriver"); }
            set { SetConfigValue("MyobDriver", value); }
        }

        public static String MyobUsername
        {
            get { return GetConfigValue("MyobUsername"); }
            set { SetConfigValue("MyobUsername", value); }
        }

        public static String MyobPassword
        {
            get { return GetConfigValue("MyobPassword"); }
            set { SetConfigValue("MyobPassword", value); }
        }

        public static String EncryptedLinkPassword
        {
            get { return GetConfigValue("EncryptedLinkPassword"); }
            set { SetConfigValue("EncryptedLinkPassword", value); }
        }

        /// <summary>
        /// Used as a count without checking its range. A stored "0" or "-5" is returned as is; only
        /// text that does not parse gives the default.
        /// </summary>
        public static int ConnectionTimeout
        {
            get
            {
                String cfgTimeout = GetConfigValue("ConnectionTimeout");
                int timeout = 0;

                // int.TryParse fails on a missing key (null), empty text or text such as "30s".
                // All of these give 30.
                if (!int.TryParse(cfgTimeout, out timeout))
                {
                    timeout = 30;
                }

                return timeout;
            }
            set { SetConfigValue("ConnectionTimeout", value.ToString()); }

        }
        
        /// <summary>
        /// Falls back to 2 when the value does not parse. Any parsed number, including 0, is
        /// returned unchanged.
        /// </summary>
        public static int MaximumConnections
        {
            get
            {
                String cfgMaxConns = GetConfigValue("MaximumConnections");
                int maxConns = 0;

                if (!int.TryParse(cfgMaxConns, out maxConns))
                {
                    maxConns = 2;
                }

                return maxConns;
            }
            set { SetConfigValue("MaximumConnections", value.ToString()); }
        }
        
        public static int RefreshInterval
        {
            get
            {
                String cfgRefreshInterval = GetConfigValue("RefreshInterval");
                int refreshInterval = 0;

                if (!int.TryParse(cfgRefreshInterval, out refreshInterval))
                {
                    refreshInterval = 60;
                }
             
                // A missing or unparsable value gives 60, and anything below 10 is raised to 10.
                // For example, a stored "5" returns 10 and "120" returns 120.
                return Math.Max(refreshInterval, 10);
            }
            set { SetConfigValue("RefreshInterval", value.ToString()); }
        }

        public static int MaximumSalesToSend
        {
            get
            {
                String cfgMaxMessages = GetConfigValue("MaximumSalesToSend");
                int maxMessages = 0;

                if (!int.TryParse(cfgMaxMessages, out maxMessages))
                {
                    maxMessages = 50;
                }

                // Never returns less than 1. A stored "0" or "-3" returns 1, and a missing value
                // returns 50.
                return Math.Max(1, maxMessages);
            }
            set { SetConfigValue("MaximumSalesToSend", value.ToString()); }
        }
        /// <summary>
        /// Works the same way as MaximumSalesToSend under its own key: the default is 50 and the
        /// floor is 1.
        /// </summary>
        public static int MaximumPurchasesToSend
        {
            get
            {
                String cfgMaxMessages = GetConfigValue("MaximumPurchasesToSend");
                int maxMessages = 0;

                if (!int.TryParse(cfgMaxMessages, out maxMessages))
                {
                    maxMessages = 50;
                }

                return Math.Max(1, maxMessages);
            }
            set { SetConfigValue("MaximumPurchasesToSend", value.ToString()); }
        }
        public static DateTime? AddUpdateBatchLastRun
        {
            get
            {
                String lastRun = GetConfigValue("AddUpdateBatchLastRun");
                DateTime parsedRunTime;

                // A missing key (null) and a cleared value ("") both read as null, the same result
                // as text that does not parse.
                if (String.IsNullOrEmpty(lastRun) == true)
                {
                    return null;
                }
                else if (DateTime.TryParse(lastRun, out parsedRunTime) == false)
                {
                    return null;
                }
                else
                {
                    return new Nullable<DateTime>(parsedRunTime);
                }
            }
            set
            {
                if (value != null && value.HasValue == true)
                {
                    // Written with second precision in a fixed year-month-day order, so fractions
                    // of a second are dropped. For example, 2:05:09.750 PM is stored as
                    // "…14:05:09".
                    SetConfigValue("AddUpdateBatchLastRun", value.Value.ToString("yyyy-MM-dd HH:mm:ss"));
                }
                else
                {
                    // Clearing writes an empty string rather than removing the key, and the getter
                    // then reads it back as null.
                    SetConfigValue("AddUpdateBatchLastRun", "");
                }
            }
        }

        /// <summary>
        /// This and the next two field settings are returned exactly as stored. A missing key gives
        /// null and an empty entry gives "".
        /// </summary>
        public static String AddUpdateBatchFieldName
        {
            get { return GetConfigValue("AddUpdateBatchFieldName"); }
            set { SetConfigValue("AddUpdateBatchFieldName", value); }
        }

        public static String AddUpdateBatchFieldOperator
        {
            get { return GetConfigValue("AddUpdateBatchFieldOperator"); }
            set { SetConfigValue("AddUpdateBatchFieldOperator", value); }
        }

        public static String AddUpdateBatchFieldValue
        {
            get { return GetConfigValue("AddUpdateBatchFieldValue"); }
            set { SetConfigValue("AddUpdateBatchFieldValue", value); }
        }

        public static int ServerPort
        {
            get
            {
                String cfgServerPort = GetConfigValue("ServerPort");
                int serverPort = 0;

                if (!int.TryParse(cfgServerPort, out serverPort))
                {
                    // Used only when the value does not parse. A stored number is returned without
                    // checking the port range.
                    serverPort = 65200;
                }

                return serverPort;
            }
            set { SetConfigValue("ServerPort", value.ToString()); }

        }
        public static String ServerName
        {
            get
            {
                String cfgServerName = GetConfigValue("ServerName");

                // A missing or empty name reads as "localhost". Setting an empty string therefore
                // brings back the default on the next read.
                if (String.IsNullOrEmpty(cfgServerName))
                {
                    return "localhost";
                }

                return cfgServerName;
            }
            set { SetConfigValue("ServerName", value); }
        }
        /// <summary>
        /// Has three states. A missing or empty value is null, "1" is true, and any other text,
        /// such as "0" or "yes", is false.
        /// </summary>
        public static bool? IsDesktopServer
        {
            get
            {
                String cfgValue = GetConfigValue("IsDesktopServer");

                if (String.IsNullOrEmpty(cfgValue) == true)
                {
                    return null;
                }

                return (cfgValue == "1");
            }
            set
            {
                if (value != null && value.HasValue == true)
                {
                    if (value.Value == true)
                    {
                        SetConfigValue("IsDesktopServer", "1");
                    }
                    else
                    {
                        SetConfigValue("IsDesktopServer", "0");
                    }
                }
                else
                {
                    // Null is stored as an empty string, and the getter turns that back into null.
                    SetConfigValue("IsDesktopServer", "");
                }
            }
        }
        public static String AFMUsers
        {
            get
            {
                String afmUsers = GetConfigValue("AFMUsers");

                // When nothing is stored, the getter returns an empty AFMUsers XML element, so it
                // never returns null or "".
                if (String.IsNullOrEmpty(afmUsers) == false)
                {
                    return afmUsers;
                }
                else
                {
                    return "<AFMUsers />";
                }
            }
            set { SetConfigValue("AFMUsers", value); }
        }

        /// <summary>
        /// A missing or empty value reads as false, and only the exact text "1" reads as true. The
        /// flags below follow the same pattern, except AutoImportSetIDStatus.
        /// </summary>
        public static bool LogTraceMessages
        {
            get
            {
                String cfgValue = GetConfigValue("LogTraceMessages");

                if (String.IsNullOrEmpty(cfgValue))
                {
                    return false;
                }

                return (cfgValue == "1");
            }
            set
            {
                if (value == true)
                {
                    SetConfigValue("LogTraceMessages", "1");
                }
                else
                {
                    SetConfigValue("LogTraceMessages", "0");
                }
            }
        }
        /// <summary>
        /// If the key is absent from the file it reads as false. The first call to the setter adds
        /// the key, because SetConfigValue creates keys that do not yet exist.
        /// </summary>
        public static bool IsActProcessorEnabled
        {
            get
            {
                String cfgValue = GetConfigValue("IsActProcessorEnabled");

                if (String.IsNullOrEmpty(cfgValue))
                {
                    return false;
                }

                return (cfgValue == "1");
            }
            set
            {
                if (value == true)
                {
                    SetConfigValue("IsActProcessorEnabled", "1");
                }
                else
                {
                    SetConfigValue("IsActProcessorEnabled", "0");
                }
            }
        }
        /// <summary>
        /// Uses the same "1"/"0" storage as the other flags. A missing key reads as false.
        /// </summary>
        public static bool IsActProcessorUsingCacheInterval
        {
            get
            {
                String cfgValue = GetConfigValue("IsActProcessorUsingCacheInterval");

                if (String.IsNullOrEmpty(cfgValue))
                {
                    return false;
                }

                return (cfgValue == "1");
            }
            set
            {
                if (value == true)
                {
                    SetConfigValue("IsActProcessorUsingCacheInterval", "1");
                }
                else
                {
                    SetConfigValue("IsActProcessorUsingCacheInterval", "0");
                }
            }
        }
        /// <summary>
        /// Reads as false until a "1" is stored under IsAutoImportEnabled.
        /// </summary>
        public static bool IsAutoImportEnabled
        {
            get
            {
                String cfgValue = GetConfigValue("IsAutoImportEnabled");

                if (String.IsNullOrEmpty(cfgValue))
                {
                    return false;
                }

                return (cfgValue == "1");
            }
            set
            {
                if (value == true)
                {
                    SetConfigValue("IsAutoImportEnabled", "1");
                }
                else
                {
                    SetConfigValue("IsAutoImportEnabled", "0");
                }
            }
        }
        /// <summary>
        /// Reads as false until a "1" is stored under IsAutoLinkEnabled.
        /// </summary>
        public static bool IsAutoLinkEnabled
        {
            get
            {
                String cfgValue = GetConfigValue("IsAutoLinkEnabled");

                if (String.IsNullOrEmpty(cfgValue))
                {
                    return false;
                }

                return (cfgValue == "1");
            }
            set
            {
                if (value == true)
                {
                    SetConfigValue("IsAutoLinkEnabled", "1");
                }
                else
                {
                    SetConfigValue("IsAutoLinkEnabled", "0");
                }
            }
        }
        public static int AutoLinkMode
        {
            get
            {
                String cfgValue = GetConfigValue("AutoLinkMode");
                int autoLinkMode = 0;

                // Unparsable or missing text gives mode 0. The value is then clamped into the
                // range 0 to 2, so a stored "7" reads as 2 and "-1" reads as 0.
                if (!int.TryParse(cfgValue, out autoLinkMode))
                {
                    autoLinkMode = 0;
                }

                if(autoLinkMode<0)
                {
                    autoLinkMode = 0;
                }
                if (autoLinkMode > 2)
                {
                    autoLinkMode = 2;
                }

                return autoLinkMode;
            }
            set
            {
                // The setter applies the same 0 to 2 clamp before saving. Setting 5 stores "2", so
                // out-of-range numbers never reach the file through this property.
                if (value < 0)
                {
                    value = 0;
                }
                if (value > 2)
                {
                    value = 2;
                }
                SetConfigValue("AutoLinkMode", value.ToString());
            }
        }
        /// <summary>
        /// Handled the same way as AutoLinkMode: the default is 0 and both reading and writing
        /// clamp to the range 0 to 2.
        /// </summary>
        public static int AutoImportMode
        {
            get
            {
                String cfgValue = GetConfigValue("AutoImportMode");
                int autoImportMode = 0;

                if (!int.TryParse(cfgValue, out autoImportMode))
                {
                    autoImportMode = 0;
                }

                if (autoImportMode < 0)
                {
                    autoImportMode = 0;
                }
                if (autoImportMode > 2)
                {
                    autoImportMode = 2;
                }

                return autoImportMode;
            }
            set
            {
                if (value < 0)
                {
                    value = 0;
                }
                if (value > 2)
                {
                    value = 2;
                }
                SetConfigValue("AutoImportMode", value.ToString());
            }
        }
        public static bool AutoImportSetIDStatus
        {
            get
            {
                String cfgValue = GetConfigValue("AutoImportSetIDStatus");

                if (String.IsNullOrEmpty(cfgValue))
                {
                    // Unlike the other flags, a missing or empty value reads as true. Once a value
                    // is stored, only "1" is true.
                    return true;
                }

                return (cfgValue == "1");
            }
            set
            {
                if (value == true)
                {
                    SetConfigValue("AutoImportSetIDStatus", "1");
                }
                else
                {
                    SetConfigValue("AutoImportSetIDStatus", "0");
                }
            }
        }
        /// <summary>
        /// The two auto-import field name/value pairs are passed through untouched. A missing key
        /// gives null.
        /// </summary>
        public static String AutoImportField1Name
        {
            get { return GetConfigValue("AutoImportField1Name"); }
            set { SetConfigValue("AutoImportField1Name", value); }
        }
        public static String AutoImportField2Name
        {
            get { return GetConfigValue("AutoImportField2Name"); }
            set { SetConfigValue("AutoImportField2Name", value); }
        }
        public static String AutoImportField1Value
        {
            get { return GetConfigValue("AutoImportField1Value"); }
            set { SetConfigValue("AutoImportField1Value", value); }
        }
        public static String AutoImportField2Value
        {
            get { return GetConfigValue("AutoImportField2Value"); }
            set { SetConfigValue("AutoImportField2Value", value); }
        }
        /// <summary>
        /// The Act database file, user name and password are stored and returned as plain strings
        /// with no defaults.
        /// </summary>
        public static String ActDatabasePADFile
        {
            get { return GetConfigValue("ActDatabasePADFile"); }
            set { SetConfigValue("ActDatabasePADFile", value); }
        }
        public static String ActDatabaseUsername
        {
            get { return GetConfigValue("ActDatabaseUsername"); }
            set { SetConfigValue("ActDatabaseUsername", value); }
        }
        public static String ActDatabasePassword
        {
            get { return GetConfigValue("ActDatabasePassword"); }
            set { SetConfigValue("ActDatabasePassword", value); }
        }
        public static String ActProcessorConfig
        {
            get
            {
                String cfgValue = GetConfigValue("ActProcessorConfig");

                // An empty or missing value gives an empty ActProcessorConfig XML element instead
                // of null.
                if (String.IsNullOrEmpty(cfgValue) == false)
                {
                    return cfgValue;
                }
                else
                {
                    return "<ActProcessorConfig />";
                }
            }
            set { SetConfigValue("ActProcessorConfig", value); }
        }
        public static DateTime ActProcessorRunTime
        {
            get
            {
                String cfgValue = GetConfigValue("ActProcessorRunTime");
                DateTime parsedRunTime;

                // Only the time of day is stored, so a fixed date is put in front of it before
                // parsing. For example, "14:30" becomes 1/1/0001 2:30 PM.
                if (DateTime.TryParse("1/1/0001 " + cfgValue, out parsedRunTime) == true)
                {
                    return parsedRunTime;
                }
                else
                {
                    // Text that cannot be parsed gives midnight on the same fixed date. A caller
                    // cannot tell this apart from a stored "00:00".
                    return new DateTime(1, 1, 1, 0, 0, 0);
                }
            }
            set
            {
                // Keeps only hours and minutes in 24-hour form. The date and seconds of the
                // assigned value are dropped.
                SetConfigValue("ActProcessorRunTime", value.ToString("HH:mm"));
            }
        }
        public static String Registrations
        {
            get
            {
                String registrations = GetConfigValue("Registrations");

                // An empty or missing value gives an empty AFMRegistrations XML element.
                if (String.IsNullOrEmpty(registrations) == false)
                {
                    return registrations;
                }
                else
                {
                    return "<AFMRegistrations />";
                }
            }
            set { SetConfigValue("Registrations", value); }
        }
        public static String TrialLicense
        {
            get
            {
                String trialLicense = GetConfigValue("TrialLicense");

                // Only null is replaced, with "". Unlike the XML settings above, a stored empty
                // string is returned as it is.
                if (trialLicense == null)
                {
                    return "";
                }
                else
                {
                    return trialLicense;
                }
            }
            set { SetConfigValue("TrialLicense", value); }
        }
        /// <summary>
        /// The last-used company name and email address are stored and returned without defaults.
        /// </summary>
        public static String LastUsedCompanyName
        {
            get { return GetConfigValue("LastUsedCompanyName"); }
            set { SetConfigValue("LastUsedCompanyName", value); }
        }
        public static String LastUsedEmailAddress
        {
            get { return GetConfigValue("LastUsedEmailAddress"); }
            set { SetConfigValue("LastUsedEmailAddress", value); }
        }
        public static bool IsMyobPasswordSet
        {
            get
            {
                // Reads the config file on each call. It is true only when a non-empty password is
                // stored.
                return String.IsNullOrEmpty(MyobPassword) == false;
            }
        }
        public static bool IsActDatabasePasswordSet
        {
            get
            {
                // Same check as IsMyobPasswordSet, applied to the Act database password.
                return String.IsNullOrEmpty(ActDatabasePassword) == false;
            }
        }

        /// <summary>
        /// Opens the file, adds the key if it is absent or overwrites its value, then saves. Every
        /// call is a separate read and write of the whole config file.
        /// </summary>
        public static void SetConfigValue(String configName, String configValue)
        {
            try
            {
                Configuration config = GetConfiguration();
                AppSettingsSection appSettings = config.AppSettings;
                KeyValueConfigurationCollection settings = appSettings.Settings;

                if (settings.AllKeys.Contains(configName) == false)
                {
                    settings.Add(configName, configValue);
                }
                else
                {
                    settings[configName].Value = configValue;
                }

                // Minimal save mode writes only the settings changed on this Configuration object.
                config.Save(ConfigurationSaveMode.Minimal);
            }
            catch (Exception ex)
            {
                // The failure is logged first and then rethrown as a new exception. That exception
                // names the setting and keeps the original as its inner exception.
                ServerLogging.LogEvent(String.Format("Failed to set the configuration value: {0}",
                                                     configName),
                                        ex);
                throw new Exception(String.Format("Failed to set the configuration value: {0}",
                                                     configName),
                                        ex);
            }
        }

        /// <summary>
        /// Returns null when the key is absent, which is different from "" for a key stored with an
        /// empty value. Callers use IsNullOrEmpty or TryParse to treat the two the same way.
        /// </summary>
        public static String GetConfigValue(String configName)
        {
            try
            {
                Configuration config = GetConfiguration();
                AppSettingsSection appSettings = config.AppSettings;
                KeyValueConfigurationCollection settings = appSettings.Settings;

                if (settings.AllKeys.Contains(configName) == true)
                {
                    return settings[configName].Value;
                }

                return null;
            }
            catch (Exception ex)
            {
                ServerLogging.LogEvent(String.Format("Failed to get the configuration value: {0}",
                                                     configName),
                                        ex);
                throw new Exception(String.Format("Failed to get the configuration value: {0}",
                                                     configName),
                                        ex);
            }
        }

        /// <summary>
        /// Always targets "fennevia.AFM.Myob.dll.config" in the executing assembly's folder,
        /// whatever process is running. It creates the file first if it does not exist.
        /// </summary>
        private static Configuration GetConfiguration()
        {
            try
            {
                String assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                if (Directory.Exists(assemblyPath) == false)
                {
                    Directory.CreateDirectory(assemblyPath);
                }

                String assemblyFile = Path.Combine(assemblyPath, "fennevia.AFM.Myob.dll");
                String configPath = String.Format("{0}.config", assemblyFile);

                // The numeric starting values written here (30, 60, 50, 50, 2, 65200) match the
                // getter defaults. Numeric settings therefore read the same whether or not the
                // file existed beforehand.
                if (File.Exists(configPath) == false)
                {
                    //Create the configuration file and pre-populate some values
                    StreamWriter configFileWriter = File.CreateText(configPath);
                    configFileWriter.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
                    configFileWriter.WriteLine("<configuration>");
                    configFileWriter.WriteLine("  <configSections>");
                    configFileWriter.WriteLine("  </configSections>");
                    configFileWriter.WriteLine("  <appSettings>");
                    configFileWriter.WriteLine("    <add key=\"MyobDriver\" value=\"MYOAU1001\" />");
                    configFileWriter.WriteLine("    <add key=\"MyobDatafilePath\" value=\"\" />");
                    configFileWriter.WriteLine("    <add key=\"MyobReadDatafilePath\" value=\"\" />");
                    configFileWriter.WriteLine("    <add key=\"MyobExecutablePath\" value=\"\" />");
                    configFileWriter.WriteLine("    <add key=\"MyobUsername\" value=\"AFM\" />");
                    configFileWriter.WriteLine("    <add key=\"MyobPassword\" value=\"\" />");
                    configFileWriter.WriteLine("    <add key=\"ServerName\" value=\"localhost\" />");
                    configFileWriter.WriteLine("    <add key=\"ServerPort\" value=\"65200\" />");
                    configFileWriter.WriteLine("    <add key=\"ConnectionTimeout\" value=\"30\" />");
                    configFileWriter.WriteLine("    <add key=\"RefreshInterval\" value=\"60\" />");
                    configFileWriter.WriteLine("    <add key=\"MaximumSalesToSend\" value=\"50\" />");
                    configFileWriter.WriteLine("    <add key=\"MaximumPurchasesToSend\" value=\"50\" />");
                    configFileWriter.WriteLine("    <add key=\"MaximumConnections\" value=\"2\" />");
                    configFileWriter.WriteLine("    <add key=\"EncryptedLinkPassword\" value=\"\" />");
                    configFileWriter.WriteLine("    <add key=\"Registrations\" value=\"\" />");
                    configFileWriter.WriteLine("    <add key=\"TrialLicense\" value=\"\" />");
                    configFileWriter.WriteLine("    <add key=\"IsDesktopServer\" value=\"0\" />");
                    configFileWriter.WriteLine("    <add key=\"IsAutoImportEnabled\" value=\"0\" />");
                    configFileWriter.WriteLine("    <add key=\"IsAutoLinkEnabled\" value=\"0\" />");
                    configFileWriter.WriteLine("    <add key=\"ActProcessorEnabled\" value=\"0\" />");
                    configFileWriter.WriteLine("    <add key=\"ActDatabasePADFile\" value=\"\" />");
                    configFileWriter.WriteLine("    <add key=\"ActDatabaseUsername\" value=\"\" />");
                    configFileWriter.WriteLine("    <add key=\"ActDatabasePassword\" value=\"\" />");
                    configFileWriter.WriteLine("  </appSettings>");
                    configFileWriter.WriteLine("</configuration>");
                    // The writer must be closed so the file is complete on disk before
                    // ConfigurationManager opens it below.
                    configFileWriter.Close();
                }

                ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
                fileMap.ExeConfigFilename = configPath;

                // Opens the file as a machine-level exe configuration. ConfigurationUserLevel.None
                // means no per-user settings file is merged in.
                Configuration config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);

                return config;
            }
            catch (Exception ex)
            {
                // Every failure in this method, including problems creating or opening the file,
                // is logged and rethrown with this one message.
                ServerLogging.LogEvent("Failed to check if the configuration file exists", ex);
                throw new Exception("Failed to check if the configuration file exists", ex);
            }
        }
    }
}
