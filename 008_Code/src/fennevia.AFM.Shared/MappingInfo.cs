/*
 * Holds one field pair for a mapping; it is serialized by data contract, and MappingDictionary
 * also writes and reads it as MapInfo attributes.
 */
using System.Runtime.Serialization;

namespace fennevia.AFM.Shared
{
    [DataContract()]
    public class MappingInfo
    {
        #region MyobFieldId
        int _myobFieldID;
        [DataMember()]
        public int MyobFieldID
        {
            get { return _myobFieldID; }
            set { _myobFieldID = value; }
        }
        #endregion // MyobFieldId Property

        #region MyobFieldName
        string _myobFieldName;
        [DataMember()]
        public string MyobFieldName
        {
            get { return _myobFieldName; }
            set { _myobFieldName = value; }
        }
        #endregion // MyobFieldName Property

        #region ActFieldName
        string _actFieldName;
        [DataMember()]
        public string ActFieldName
        {
            get { return _actFieldName; }
            set { _actFieldName = value; }
        }
        #endregion // ActFieldName Property

        #region IsActMyobCardRecordIDField
        bool _isActMyobCardRecordIDField;
        /// <summary>
        /// Defaults to false; MappingDictionary reads it back from the isCardIDField attribute with
        /// bool.Parse.
        /// </summary>
        [DataMember()]
        public bool IsActMyobCardRecordIDField
        {
            get { return _isActMyobCardRecordIDField; }
            set { _isActMyobCardRecordIDField = value; }
        }
        #endregion // IsActMyobCardRecordIDField Property

        #region Constructor
        public MappingInfo()
        {
            // A new instance has -1 as its ID; the empty strings keep the names non-null, which
            // GetXML relies on because XAttribute rejects a null value.
            MyobFieldID = -1;
            MyobFieldName = "";
            ActFieldName = "";
            IsActMyobCardRecordIDField = false;
        }
        #endregion // Constructor
    }
}
