/*
 * Records the last run time and status text for three jobs: auto import, auto link and contact
 * field sync. Each Update method stamps its job's date with the local DateTime.Now and then stores
 * the status, so a job's date and text change together. The params overloads first pass the status
 * through string.Format.
 */
using System;
using System.Runtime.Serialization;

namespace fennevia.AFM.Shared
{
    [DataContract]
    public class AFMProcessorStatus
    {
        [DataMember]
        public DateTime? LastAutoImportDate { get; set; }

        [DataMember]
        public string LastAutoImportStatus { get; set; }

        [DataMember]
        public DateTime? LastAutoLinkDate { get; set; }

        [DataMember]
        public string LastAutoLinkStatus { get; set; }

        [DataMember]
        public DateTime? LastContactFieldSyncDate { get; set; }

        [DataMember]
        public string LastContactFieldSyncStatus { get; set; }

        public void UpdateLastAutoImport(string status)
        {
            this.LastAutoImportDate = DateTime.Now;
            this.LastAutoImportStatus = status;
        }

        /// <summary>
        /// The status is a composite format string, so ("Imported {0} rows", 12) stores "Imported
        /// 12 rows". A bad format or too few args makes string.Format throw after the date has
        /// already been set.
        /// </summary>
        public void UpdateLastAutoImport(string status, params object[] args)
        {
            this.LastAutoImportDate = DateTime.Now;
            this.LastAutoImportStatus = string.Format(status, args);
        }

        public void UpdateLastAutoLink(string status)
        {
            this.LastAutoLinkDate = DateTime.Now;
            this.LastAutoLinkStatus = status;
        }

        public void UpdateLastAutoLink(string status, params object[] args)
        {
            this.LastAutoLinkDate = DateTime.Now;
            this.LastAutoLinkStatus =  string.Format(status, args);
        }

        public void UpdateLastContactFieldSync(string status)
        {
            this.LastContactFieldSyncDate = DateTime.Now;
            this.LastContactFieldSyncStatus = status;
        }

        public void UpdateLastContactFieldSync(string status, params object[] args)
        {
            this.LastContactFieldSyncDate = DateTime.Now;
            this.LastContactFieldSyncStatus = string.Format(status, args);
        }
    }
}
