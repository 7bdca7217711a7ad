/*
 * Carries one postal address as plain properties, each marked as a data member so
 * DataContractSerializer copies all nine. The class has no logic and no constructor, so unset
 * strings stay null and Location stays 0.
 */
using System;
using System.Runtime.Serialization;

namespace fennevia.AFM.Shared
{
    /// <summary>
    /// DataContract turns off implicit serialization, so a property added later is sent only if it
    /// also gets DataMember.
    /// </summary>
    [DataContract()]
    public class MyobCacheCardAddress
    {
        #region Properties
        #region StreetLine1
        /// <summary>
        /// The four street lines are separate fields; nothing here joins them or requires earlier
        /// lines to be filled first.
        /// </summary>
        private String _streetLine1;
        [DataMember()]
        public String StreetLine1
        {
            get { return _streetLine1;}
            set { _streetLine1 = value;}
        }
        #endregion // StreetLine1 Property

        #region StreetLine2
        private String _streetLine2;
        [DataMember()]
        public String StreetLine2
        {
            get { return _streetLine2;}
            set { _streetLine2 = value;}
        }
        #endregion // StreetLine2 Property

        #region StreetLine3
        private String _streetLine3;
        [DataMember()]
        public String StreetLine3
        {
            get { return _streetLine3;}
            set { _streetLine3 = value;}
        }
        #endregion // StreetLine3 Property

        #region StreetLine4
        private String _streetLine4;
        [DataMember()]
        public String StreetLine4
        {
            get { return _streetLine4;}
            set { _streetLine4 = value;}
        }
        #endregion // StreetLine4 Property

        #region City
        private String _city;
        [DataMember()]
        public String City
        {
            get { return _city;}
            set { _city = value;}
        }
        #endregion // City Property

        #region State
        private String _state;
        [DataMember()]
        public String State
        {
            get { return _state;}
            set { _state = value;}
        }
        #endregion // State Property

        #region Postcode
        /// <summary>
        /// Postcode is a string, so leading zeros and letters are kept on a round trip.
        /// </summary>
        private String _postcode;
        [DataMember()]
        public String Postcode
        {
            get { return _postcode;}
            set { _postcode = value;}
        }
        #endregion // Postcode Property

        #region Country
        private String _country;
        [DataMember()]
        public String Country
        {
            get { return _country;}
            set { _country = value;}
        }
        #endregion // Country Property

        #region Location
        /// <summary>
        /// Location is the only non-string member, so it serializes as a number and defaults to 0
        /// rather than null.
        /// </summary>
        private int _location;
        [DataMember()]
        public int Location
        {
            get { return _location;}
            set { _location = value;}
        }
        #endregion // Location Property

        #endregion // Properties
    }
}
