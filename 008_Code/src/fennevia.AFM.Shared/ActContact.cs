/*
 * Presents an attribute collection as a contact, with a few well-known entries exposed as typed
 * properties. Every property reads and writes through Attributes under a fixed key, so the
 * collection is the only store. Only Attributes and FirstName carry DataMember, so the other
 * values cross the wire inside Attributes.
 */
using System;
using System.Runtime.Serialization;

namespace fennevia.AFM.Shared
{
    [DataContract]
    public class ActContact
    {
        public ActContact()
        {
            this.Attributes = new AFMAttributes();
        }

        [DataMember]
        public AFMAttributes Attributes { get; private set; }

        [DataMember]
        public string FirstName
        {
            get
            {
                // A missing entry reads as an empty string rather than null.
                if (Attributes.GetByName("TBL_CONTACT.FIRSTNAME") != null)
                    return Attributes.ValueByName<String>("TBL_CONTACT.FIRSTNAME");
                else
                    return "";
               
            }
            set
            {
                // The setter always calls Add, with no existence check, unlike the record ID
                // setters below.
                Attributes.Add("TBL_CONTACT.FIRSTNAME", value);
            }
        }

        public string LastName
        {
            get
            {
                if (Attributes.GetByName("TBL_CONTACT.LASTNAME") != null)
                    return Attributes.ValueByName<String>("TBL_CONTACT.LASTNAME");
                else
                    return "";

            }
            set
            {
                Attributes.Add("TBL_CONTACT.LASTNAME", value);
            }
        }

        public string CompanyName
        {
            get
            {
                if (Attributes.GetByName("TBL_CONTACT.COMPANYNAME") != null)
                    return Attributes.ValueByName<String>("TBL_CONTACT.COMPANYNAME");
                else
                    return "";

            }
            set
            {
                Attributes.Add("TBL_CONTACT.COMPANYNAME", value);
            }
        }

        public Int32 MyobCustomerRecordID
        {
            get
            {
                // There is no presence check here, so what a missing key yields depends entirely
                // on ValueByName.
                return Attributes.ValueByName<Int32>("_MyobCustomerRecordID");

            }
            set
            {
                // Add runs only the first time; after that the existing entry is changed through
                // SetByName.
                if (Attributes.GetByName("_MyobCustomerRecordID") == null)
                    Attributes.Add("_MyobCustomerRecordID", value);
                else
                    Attributes.SetByName("_MyobCustomerRecordID", value);
            }
        }

        public Int32 MyobSupplierRecordID
        {
            get
            {
                return Attributes.ValueByName<Int32>("_MyobSupplierRecordID");

            }
            set
            {
                if (Attributes.GetByName("_MyobSupplierRecordID") == null)
                    Attributes.Add("_MyobSupplierRecordID", value);
                else
                    Attributes.SetByName("_MyobSupplierRecordID", value);
            }
        }

        /// <summary>
        /// Stores any value under any name through Add, so callers can set attributes that have no
        /// typed property.
        /// </summary>
        public void SetAttribute(String name, Object value)
        {
            this.Attributes.Add(name, value);
        }



    }
}
