/*
 * Holds three text details of a data file, namely a company name, an email address and a serial
 * number, as a data contract with no logic.
 */
using System.Runtime.Serialization;

namespace fennevia.AFM.Shared
{
    /// <summary>
    /// DataContractAttribute is the same attribute the other classes write as DataContract(), so
    /// this class serializes the same way, including only its DataMember properties.
    /// </summary>
    [DataContractAttribute]
    public class MyobDatafileDetails
    {
        #region Properties

        #region CompanyName
        private string _companyName;
        [DataMember()]
        public string CompanyName
        {
            get
            {
                return _companyName;
            }
            set
            {
                _companyName = value;
            }
        }
        #endregion // CompanyName Property

        #region EmailAddress
        private string _emailAddress;
        [DataMember()]
        public string EmailAddress
        {
            get
            {
                return _emailAddress;
            }
            set
            {
                _emailAddress = value;
            }
        }
        #endregion // EmailAddress Property

        #region SerialNumber
        /// <summary>
        /// SerialNumber is a string, so any leading zeros are kept.
        /// </summary>
        private string _serialNumber;
        [DataMember()]
        public string SerialNumber
        {
            get
            {
                return _serialNumber;
            }
            set
            {
                _serialNumber = value;
            }
        }
        #endregion // SerialNumber Property

        #endregion // Properties
    }
}
