/*
 * Holds one location's ID, inactive flag and text identifiers as a data contract with no logic.
 */
using System.Runtime.Serialization;

namespace fennevia.AFM.Shared
{
    [DataContract()]
    public class MyobCacheLocation
    {
        #region Properties
        #region LocationID
        /// <summary>
        /// LocationID shares its name and int type with MyobCacheItemLocation.LocationID.
        /// </summary>
        private int _locationID;
        [DataMember()]
        public int LocationID
        {
            get { return _locationID;}
            set { _locationID = value;}
        }
        #endregion // LocationID Property

        #region IsInactive
        /// <summary>
        /// IsInactive defaults to false, so an instance whose flag was never set counts as active.
        /// </summary>
        private bool _isInactive;
        [DataMember()]
        public bool IsInactive
        {
            get { return _isInactive;}
            set { _isInactive = value;}
        }
        #endregion // IsInactive Property

        #region LocationIdentification
        private string _locationIdentification;
        [DataMember()]
        public string LocationIdentification
        {
            get { return _locationIdentification;}
            set { _locationIdentification = value;}
        }
        #endregion // LocationIdentification Property

        #region LocationName
        private string _locationName;
        [DataMember()]
        public string LocationName
        {
            get { return _locationName; }
            set { _locationName = value; }
        }
        #endregion // LocationName Property

        #region LocationIdentName
        /// <summary>
        /// LocationIdentName is kept as its own field and is not derived here from
        /// LocationIdentification and LocationName, so the three can differ if they are set
        /// separately.
        /// </summary>
        private string _locationIdentName;
        [DataMember()]
        public string LocationIdentName
        {
            get { return _locationIdentName; }
            set { _locationIdentName = value; }
        }
        #endregion // LocationIdentName Property

        #endregion // Properties
    }
}
