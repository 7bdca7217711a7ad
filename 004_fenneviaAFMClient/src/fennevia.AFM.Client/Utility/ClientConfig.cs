/*
 * Reads and writes the client's settings as string pairs in the appSettings section of a per-user
 * config file, and creates that file with defaults on first use. Each typed property converts to
 * and from text and supplies its own default when the key is absent or unreadable. Booleans are
 * stored as "1" and "0", and dates as yyyy-MM-dd. Every get and set reopens the file and every set
 * saves it at once, so nothing is cached between calls.
 */
using System;
using System.Linq;
using System.Configuration;
using System.IO;
using fennevia.AFM.Shared;

namespace fennevia.AFM.Client
{
	public class ClientConfig
	{
		public static string UniqueCode
		{
			get
			{
				return GetConfigValue("UniqueCode");
			}
			set
			{
				SetConfigValue("UniqueCode", value);
			}
		}

		public static string ServerName
		{
			get
			{
				return GetConfigValue("ServerName");
			}
			set
			{
				SetConfigValue("ServerName", value);
			}
		}

		public static string ServerPort
		{
			get
			{
				return GetConfigValue("ServerPort");
			}
			set
			{
				SetConfigValue("ServerPort", value);
			}
		}


		public static string GetOppFieldSourceName(int index)
		{
			// Indexes are zero-based while keys are numbered from one, so index 0 reads
			// OppField1SourceName.
			return GetConfigValue(string.Format("OppField{0}SourceName", index + 1));
		}

		public static void SetOppFieldSourceName(int index, string value)
		{
			SetConfigValue(string.Format("OppField{0}SourceName", index + 1), value);
		}

		public static string GetOppFieldDestName(int index)
		{
			return GetConfigValue(string.Format("OppField{0}DestName", index + 1));
		}

		public static void SetOppFieldDestName(int index, string value)
		{
			SetConfigValue(string.Format("OppField{0}DestName", index + 1), value);
		}

		public static bool OppTaxInclusive
		{
			get
			{
				// A missing or empty value means tax-inclusive; any other text than "1", such as
				// "0" or "true", reads as false.
				string boolText = GetConfigValue("OppTaxInclusive");
				if (!string.IsNullOrEmpty(boolText))
					return (boolText == "1");

				return true;
			}
			set
			{
				if (value)
					SetConfigValue("OppTaxInclusive", "1");
				else
					SetConfigValue("OppTaxInclusive", "0");
			}
		}


		public static string LastCreateInvoiceType
		{
			get
			{
				string invoiceType = GetConfigValue("LastCreateInvoiceType");
				if (!string.IsNullOrEmpty(invoiceType))
				{
					return invoiceType; 
				}

				// Defaults to "I" when the key is missing or empty, which matches the value
				// written into a new file.
				return "I";
			}
			set
			{
				SetConfigValue("LastCreateInvoiceType", value);
			}
		}

		public static bool UseTermsForAgedReceivables
		{
			get
			{
				string value = GetConfigValue("UseTermsForAgedReceivables");
				// Only "1" is true; a missing key gives null, which reads as false.
				return (value == "1");
			}
			set
			{
				if (value)
					SetConfigValue("UseTermsForAgedReceivables", "1");
				else
					SetConfigValue("UseTermsForAgedReceivables", "0");
			}
		}

		public static bool ShowInitOnConnect
		{
			get
			{
				string value = GetConfigValue("ShowInitOnConnect");
				return (value == "1");
			}
			set
			{
				if (value)
					SetConfigValue("ShowInitOnConnect", "1");
				else
					SetConfigValue("ShowInitOnConnect", "0");
			}
		}

		/// <summary>
		/// 0 - Do not link companies
		/// 1 - Link to existing companies
		/// 2 - Link to companies and create missing companies
		/// </summary>
		public static int InitCompanyMode
		{
			get
			{
				string value = GetConfigValue("InitCompanyMode");
				int returnValue;
				// Numbers are clamped into 0 to 2, so 5 reads as 2 and -1 as 0. Non-numeric or
				// missing text gives 2.
				if (int.TryParse(value, out returnValue))
				{
					if (returnValue < 0) returnValue = 0;
					if (returnValue > 2) returnValue = 2;
					return returnValue;
				}
				else
				{
					return 2;
				}
			}
			set
			{
				SetConfigValue("InitCompanyMode", value.ToString());
			}
		}

		public static int DefaultCountryCode
		{
			get
			{
				string value = GetConfigValue("DefaultCountryCode");
				int countryCode = 61;
				// TryParse sets its out value to zero on failure, so the default is restored here.
				if (!int.TryParse(value, out countryCode))
					countryCode = 61;
				return countryCode;
			}
			set
			{
				SetConfigValue("DefaultCountryCode", value.ToString());
			}
		}

		public static DateTime? Code1NextDate
		{
			get
			{
				string value = GetConfigValue("Code1NextDate");
				DateTime nextDate;
				// An empty string is what the setter writes to clear the date, and it reads back
				// as null.
				if (!string.IsNullOrEmpty(value) && DateTime.TryParse(value, out nextDate))
				{
					return nextDate;
				}
				else
				{
					return null;
				}
			}
			set
			{
				if (value.HasValue && value != null)
				{
					// Only the date part is kept; the time of day is dropped.
					SetConfigValue("Code1NextDate", value.Value.ToString("yyyy-MM-dd"));
				}
				else
				{
					SetConfigValue("Code1NextDate", "");
				}
			}
		}

		public static DateTime? Code2NextDate
		{
			get
			{
				string value = GetConfigValue("Code2NextDate");
				DateTime nextDate;
				if (!string.IsNullOrEmpty(value) && DateTime.TryParse(value, out nextDate))
				{
					return nextDate;
				}
				else
				{
					return null;
				}
			}
			set
			{
				if (value.HasValue && value != null)
				{
					SetConfigValue("Code2NextDate", value.Value.ToString("yyyy-MM-dd"));
				}
				else
				{
					SetConfigValue("Code2NextDate", "");
				}
			}
		}

		/// <summary>
		/// Whether the login reminder with this result code is still hidden: the ReminderDialog's "don't show this message
		/// for another month" (code 1) or "week" (code 2) sets the date it shows again. Code 3 (trial days left) always shows.
		/// </summary>
		public static bool IsReminderSuppressed(int code)
		{
			// A stored date equal to today already counts as expired, so the reminder shows again
			// on that day.
			DateTime? nextDate = code == 1 ? Code1NextDate : code == 2 ? Code2NextDate : null;
			return nextDate.HasValue && nextDate.Value > DateTime.Today;
		}

		#region Config 
		public static void SetConfigValue(string configName, string configValue)
		{
			try
			{
				System.Configuration.Configuration config = GetConfiguration();

				System.Configuration.AppSettingsSection appSettingsSection = config.AppSettings;
				KeyValueConfigurationCollection settings = appSettingsSection.Settings;

				// New keys are added rather than set through the indexer, because the collection's
				// indexer returns null for a missing key.
				if (!settings.AllKeys.Contains(configName))
					settings.Add(configName, configValue);
				else
					settings[configName].Value = configValue;

				// Minimal mode writes only changed settings, and the save goes straight to the
				// file, so each setter call costs a disk write.
				config.Save(ConfigurationSaveMode.Minimal);
			}
			catch (Exception ex)
			{
				ClientLogging.Log(string.Format("Failed to set the configuration value: {0} to {1}", configName, configValue), ex);
				throw new Exception(string.Format("Failed to set the configuration value: {0} to {1}", configName, configValue), ex);
			}
		}

		public static string GetConfigValue(string configName)
		{
			try
			{
				System.Configuration.Configuration config = GetConfiguration();

				System.Configuration.AppSettingsSection appSettingsSection = config.AppSettings;
				KeyValueConfigurationCollection settings = appSettingsSection.Settings;

				if (settings.AllKeys.Contains(configName))
				{
					return settings[configName].Value;
				}

				// Returning null for a missing key lets the typed properties fall back to their
				// own defaults.
				return null;
			}
			catch (Exception ex)
			{
				ClientLogging.Log(string.Format("Failed to get the configuration value: {0}", configName), ex);
				throw new Exception(string.Format("Failed to get the configuration value: {0}", configName), ex);
			}
		}

		private static Configuration GetConfiguration()
		{
			try
			{
				// The settings live under the user's roaming application data folder, not beside
				// the program, so each user has their own file.
				string appFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "fennevia software\\AFM");
				if (!Directory.Exists(appFolder))
					Directory.CreateDirectory(appFolder);

				string dllFilename = Path.Combine(appFolder, "fennevia.AFM.Plugin.dll");
				// The file is named as the config of a DLL in that folder, and only this .config
				// path is passed to the configuration manager below.
				string configFilename = string.Format("{0}.config", dllFilename);

				// A new file gets an empty service model section and defaults for some keys. Keys
				// left out, such as InitCompanyMode, take the defaults coded in their properties.
				if (!File.Exists(configFilename))
				{
					StreamWriter configFile = File.CreateText(configFilename);
					configFile.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
					configFile.WriteLine("<configuration>");
					configFile.WriteLine("  <system.serviceModel>");
					configFile.WriteLine("    <bindings />");
					configFile.WriteLine("    <client />");
					configFile.WriteLine("  </system.serviceModel>");
					configFile.WriteLine("  <appSettings>");
					configFile.WriteLine("    <add key=\"UniqueCode\" value=\"\" />");
					configFile.WriteLine("    <add key=\"ServerName\" value=\"\" />");
					configFile.WriteLine("    <add key=\"ServerPort\" value=\"65200\" />");
					configFile.WriteLine("    <add key=\"UseTermsForAgedReceivables\" value=\"0\" />");
					configFile.WriteLine("    <add key=\"DefaultCountryCode\" value=\"61\" />");
					configFile.WriteLine("    <add key=\"ShowInitOnConnect\" value=\"0\" />");
					configFile.WriteLine("    <add key=\"LastCreateInvoiceType\" value=\"I\" />");
					configFile.WriteLine("  </appSettings>");
					configFile.WriteLine("</configuration>");
					configFile.Close();
				}

				ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
				fileMap.ExeConfigFilename = configFilename;
				// ConfigurationUserLevel.None opens the mapped file itself rather than a per-user
				// roaming or local file.
				return ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
			}
			catch (Exception ex)
			{
				// Folder, file and open failures are logged and rewrapped here, and the Get and
				// Set callers wrap them once more.
				ClientLogging.Log("Failed to check if the configuration file exists", ex);
				throw new Exception("Failed to check if the configuration file exists", ex);
			}
		}

		#endregion
	}
}
