/*
 * Holds a card's record ID and a last and first name, kept separately, as a data contract with no
 * logic.
 */
using System.Runtime.Serialization;

namespace fennevia.AFM.Shared
{
    [DataContract()]
    public class MyobUnassignedCard
    {
        #region Properties

        #region CardRecordID
        int _cardRecordID;
        [DataMember()]
        public int CardRecordID
        {
            get { return _cardRecordID; }
            set { _cardRecordID = value; }
        }
        #endregion // CardRecordID Property

        #region LastName
        /// <summary>
        /// LastName and FirstName are separate strings that default to null; this class does not
        /// join them into a display name.
        /// </summary>
        string _lastName;
        [DataMember()]
        public string LastName
        {
            get { return _lastName; }
            set { _lastName = value; }
        }
        #endregion // LastName Property

        #region FirstName
        string _firstName;
        [DataMember()]
        public string FirstName
        {
            get { return _firstName; }
            set { _firstName = value; }
        }
        #endregion // FirstName Property

        #endregion // Properties
    }
}
