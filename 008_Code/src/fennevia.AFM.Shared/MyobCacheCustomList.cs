/*
 * Holds one custom list entry, made of an ID, its text and a list number, as a data contract.
 */
using System.Runtime.Serialization;

namespace fennevia.AFM.Shared
{
    [DataContract()]
    public class MyobCacheCustomList
    {
        #region Properties
        #region CustomListID
        private int _customListID;
        [DataMember()]
        public int CustomListID
        {
            get { return _customListID;}
            set { _customListID = value;}
        }
        #endregion // CustomListID Property

        #region CustomListText
        private string _customListText;
        [DataMember()]
        public string CustomListText
        {
            get { return _customListText; }
            set { _customListText = value; }
        }
        #endregion // CustomListText Property

        #region CustomListNumber
        /// <summary>
        /// CustomListNumber is a short, so it holds only -32768 to 32767; assigning from an int
        /// needs an explicit cast, which wraps silently in an unchecked context.
        /// </summary>
        private short _customListNumber;
        [DataMember()]
        public short CustomListNumber
        {
            get { return _customListNumber; }
            set { _customListNumber = value; }
        }
        #endregion // CustomListNumber Property

        #endregion // Properties
    }
}
