using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace fennevia.AFM.Shared
{
    /// <summary>
    /// A user licence (or the trial) issued by the licence server: an unlock code for an install ID, valid until the expiry date
    /// </summary>
    [DataContract]
    public class AFMRegistration
    {
        /// <summary>
        /// The install ID (serial number + machine code) the unlock code was issued for
        /// </summary>
        [DataMember]
        public string InstallID { get; set; }

        /// <summary>
        /// The unlock code (program registration key) issued by the licence server
        /// </summary>
        [DataMember]
        public string UnlockCode { get; set; }

        /// <summary>
        /// Only the date is written to XML (yyyy-MM-dd), so the time part is lost on a round trip.
        /// </summary>
        [DataMember]
        public DateTime ExpiryDate { get; set; }

        /// <summary>
        /// The ACT! username that holds this licence; empty when the licence is free
        /// </summary>
        [DataMember]
        public string AssignedACTUsername { get; set; }

        /// <summary>
        /// The AFM server version the licence was last used with
        /// </summary>
        [DataMember]
        public string AFMVersion { get; set; }

        /// <summary>
        /// The serial number part of the install ID
        /// </summary>
        public string SerialNumber
        {
            // The first 17 characters form the serial number. A null or shorter ID is returned
            // unchanged.
            get { return (InstallID != null && InstallID.Length >= 17) ? InstallID.Substring(0, 17) : InstallID; }
        }

        /// <summary>
        /// Does the unlock code belong to the install ID of this serial number on this machine?
        /// </summary>
        public bool HasValidUnlockCode
        {
            get
            {
                // The unlock code is checked against an install ID regenerated from the serial
                // number on this machine. Any exception counts as invalid.
                try { return AFMSecurity.ValidateRegs(AFMSecurity.GenerateInstallID(SerialNumber), UnlockCode); }
                catch (Exception) { return false; }
            }
        }

        /// <summary>
        /// A licence whose unlock code does not check out counts as expired
        /// </summary>
        public bool HasExpired
        {
            // A licence is valid through its whole expiry day. With an expiry of the 10th, it is
            // live on the 10th and expired on the 11th.
            get { return !HasValidUnlockCode || DateTime.Today > ExpiryDate.Date; }
        }

        public int DaysToExpiryDate
        {
            // Counts whole calendar days: 0 on the expiry day, negative afterwards.
            get { return (ExpiryDate.Date - DateTime.Today).Days; }
        }

        public bool WillExpireWithin30Days
        {
            // Covers 0 to 30 days inclusive. Expired or invalid licences never report as expiring
            // soon.
            get { return !HasExpired && DaysToExpiryDate <= 30; }
        }

        /// <summary>
        /// Loads the trial activation from its xml; null when there is none
        /// </summary>
        public static AFMRegistration LoadTrialFromXML(string xml)
        {
            try
            {
                // Any parse failure returns null, including a missing or malformed expiryDate.
                return String.IsNullOrEmpty(xml) ? null : FromElement(XElement.Parse(xml));
            }
            catch (Exception)
            {
                return null;
            }
        }

        public string GetXML()
        {
            return GetElement().ToString(SaveOptions.DisableFormatting);
        }

        internal static AFMRegistration FromElement(XElement element)
        {
            // expiryDate is required: a missing attribute or another format throws. Other missing
            // attributes become null.
            return new AFMRegistration
            {
                InstallID = (string)element.Attribute("installID"),
                UnlockCode = (string)element.Attribute("unlockCode"),
                ExpiryDate = DateTime.ParseExact(element.Attribute("expiryDate").Value, "yyyy-MM-dd", CultureInfo.InvariantCulture),
                AssignedACTUsername = (string)element.Attribute("assignedACTUsername"),
                AFMVersion = (string)element.Attribute("afmVersion")
            };
        }

        internal XElement GetElement()
        {
            // Null strings are written as empty attributes, so they reload as "" rather than null.
            return new XElement("AFMRegistration",
                new XAttribute("installID", InstallID ?? ""),
                new XAttribute("unlockCode", UnlockCode ?? ""),
                new XAttribute("expiryDate", ExpiryDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)),
                new XAttribute("assignedACTUsername", AssignedACTUsername ?? ""),
                new XAttribute("afmVersion", AFMVersion ?? ""));
        }
    }

    /// <summary>
    /// The user licences of this server
    /// </summary>
    public class AFMRegistrations : List<AFMRegistration>
    {
        /// <summary>
        /// Loads the licences from their xml; licences whose unlock code does not check out are dropped, and hasChanged tells so
        /// </summary>
        public static AFMRegistrations LoadFromXML(string xml, out bool hasChanged)
        {
            var registrations = new AFMRegistrations();
            // Unlike the trial loader, malformed XML throws here.
            var all = XElement.Parse(xml).Elements("AFMRegistration").Select(AFMRegistration.FromElement).ToList();
            // Licences whose unlock code fails are dropped. hasChanged is true when any were
            // dropped, so the caller can save the pruned list.
            registrations.AddRange(all.Where(reg => reg.HasValidUnlockCode));
            hasChanged = registrations.Count != all.Count;
            return registrations;
        }

        public string GetXML()
        {
            return new XElement("AFMRegistrations", this.Select(reg => reg.GetElement())).ToString(SaveOptions.DisableFormatting);
        }

        public bool AnyNotExpired()
        {
            return this.Any(reg => !reg.HasExpired);
        }

        /// <summary>
        /// Gets the licence held by the ACT! user, or assigns a free licence that has not expired; null when there is none
        /// </summary>
        public AFMRegistration AssignUsername(string actUsername, out bool changed)
        {
            changed = false;
            // The match ignores case under the current culture. A held licence is returned even if
            // it has expired.
            AFMRegistration reg = this.FirstOrDefault(x => x.AssignedACTUsername != null && x.AssignedACTUsername.Equals(actUsername, StringComparison.CurrentCultureIgnoreCase));
            if (reg == null)
            {
                // Only a free licence that has not expired can be assigned. The first one in list
                // order is taken.
                reg = this.FirstOrDefault(x => String.IsNullOrEmpty(x.AssignedACTUsername) && !x.HasExpired);
                if (reg != null)
                {
                    reg.AssignedACTUsername = actUsername;
                    changed = true;
                }
            }
            return reg;
        }

        /// <summary>
        /// Sets the licence's AFM version to the version of the calling server
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetAFMVersion(AFMRegistration reg)
        {
            // NoInlining keeps this method its own frame, so GetCallingAssembly reports the
            // caller's assembly.
            reg.AFMVersion = Assembly.GetCallingAssembly().GetName().Version.ToString();
        }
    }

    /// <summary>
    /// The registration details sent to the licence server
    /// </summary>
    [DataContract]
    public class AFMRegistrationInfo
    {
        [DataMember]
        public string SerialNumber { get; set; }

        [DataMember]
        public string InstallID { get; set; }

        [DataMember]
        public string CompanyName { get; set; }

        [DataMember]
        public string EmailAddress { get; set; }
    }
}
