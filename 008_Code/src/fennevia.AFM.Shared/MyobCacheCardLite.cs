/*
 * Holds a small subset of card fields as a data contract: a type code, a record number and two
 * text fields.
 */
using System.Runtime.Serialization;

namespace fennevia.AFM.Shared
{
    [DataContract()]
    public class MyobCacheCardLite
    {
        #region Properties

        #region CardTypeID
        /// <summary>
        /// CardTypeID is text, while CardRecordID is an int; with no constructor, the strings
        /// default to null and the ID to 0.
        /// </summary>
        private string _cardTypeID;
        [DataMember()]
        public string CardTypeID
        {
            get { return _cardTypeID; }
            set { _cardTypeID = value; }
        }
        #endregion // CardTypeID Property

        #region CardRecordID
        /// <summary>
        /// An ID of 0 cannot be told apart from one that was never assigned.
        /// </summary>
        int _cardRecordID;
        [DataMember()]
        public int CardRecordID
        {
            get { return _cardRecordID; }
            set { _cardRecordID = value; }
        }
        #endregion // CardRecordID Property

        #region CardIdentification
        private string _cardIdentification;
        [DataMember()]
        public string CardIdentification
        {
            get { return _cardIdentification; }
            set { _cardIdentification = value; }
        }
        #endregion // CardIdentification Property

        #region Name
        string _name;
        [DataMember()]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        #endregion // Name Property

        #endregion // Properties
    }
}
