/*
 * Keeps a MappingDictionary that holds one list of MappingInfo per MappingType, pairing numbered
 * Myob field IDs with Act field names. It stores that dictionary as XML in AFMMapping.cfg, in the
 * folder of the executing assembly. Load reads the file and then patches the entries for field IDs
 * 3 and 95 in every list. If the file does not exist, Load calls Initialise to build the default
 * lists and Save to write them, so the next Load reads from the file. Initialise puts the same
 * MappingInfo object into several lists, so changing one entry in memory changes it in every list
 * that holds it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using fennevia.AFM.Shared;
using System.IO;
using System.Reflection;

namespace fennevia.AFM.Server
{
    public class MappingManager
    {
        #region Properties

        /// <summary>
        /// Returns the mapping details
        /// </summary>
        public MappingDictionary MappingDictionary { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Setup the default values
        /// </summary>
        public MappingManager()
        {
            // Starts with an empty dictionary so that Initialise and Load can use it without a
            // null check. Initialise clears it again before filling it.
            MappingDictionary = new MappingDictionary();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns the file path to the mapping details on the local machine, adjusted for the path to the executing Assembly
        /// </summary>
        public string MappingFilePath
        {
            get
            {
                try
                {
                    // The path is built with a backslash separator. If any step throws, the
                    // property returns "", and then Load leaves the dictionary untouched and Save
                    // writes nothing.
                    Assembly asm = Assembly.GetExecutingAssembly();

                    return String.Format("{0}\\{1}", Path.GetDirectoryName(asm.Location), "AFMMapping.cfg");
                }
                catch
                {
                    return "";
                }
            }
        }

        #endregion

        #region Initialise

        /// <summary>
        /// Reset all values to their defaults
        /// </summary>
        public void Initialise()
        {
            // Clearing first means the four Add calls below always start from an empty dictionary,
            // even when Initialise runs more than once.
            MappingDictionary.Clear();

            //Add all of the different Mapping types
            MappingDictionary.Add(MappingType.CompanyToMyob, new List<MappingInfo>());
            // All four lists have to exist before the loop, because the cases for keys 1 and 2
            // index into them directly.
            MappingDictionary.Add(MappingType.CompanyFromMyob, new List<MappingInfo>());
            MappingDictionary.Add(MappingType.IndividualToMyob, new List<MappingInfo>());
            MappingDictionary.Add(MappingType.IndividualFromMyob, new List<MappingInfo>());

            //Add all of the MYOB Fields (including the extra required fields)
            SortedList<int, string> fields = MappingHelper.MYOBFields;

            // SortedList keys come out in ascending order, so every list receives its entries in
            // field ID order. A key of 2 or below other than 1 or 2 falls to the default case and,
            // because of the key > 2 check, is added to no list.
            foreach (int key in fields.Keys)
            {
                MappingInfo info = new MappingInfo();
                MappingInfo contactInfo = null;

                info.MyobFieldID = key;
                info.MyobFieldName = fields[key];
                info.ActFieldName = "";

                switch (key)
                {
                    // Field 1 maps to two different Act fields. The company lists share one object
                    // mapped to COMPANYNAME, and the individual lists share a separate object
                    // mapped to LASTNAME.
                    case 1:     //Company Name
                        info.ActFieldName = "TBL_CONTACT.COMPANYNAME";
                        MappingDictionary[MappingType.CompanyFromMyob].Add(info);
                        MappingDictionary[MappingType.CompanyToMyob].Add(info);

                        contactInfo = new MappingInfo() { MyobFieldID = key, MyobFieldName = fields[key], ActFieldName = "TBL_CONTACT.LASTNAME" };
                        MappingDictionary[MappingType.IndividualFromMyob].Add(contactInfo);
                        MappingDictionary[MappingType.IndividualToMyob].Add(contactInfo);
                        break;
                    // The reverse split from key 1: the individual lists share the FIRSTNAME
                    // entry, and the company lists get their own entry with no Act field name set.
                    case 2:     //Given Name
                        info.ActFieldName = "TBL_CONTACT.FIRSTNAME";
                        MappingDictionary[MappingType.IndividualFromMyob].Add(info);
                        MappingDictionary[MappingType.IndividualToMyob].Add(info);

                        contactInfo = new MappingInfo() { MyobFieldID = key, MyobFieldName = fields[key] };
                        MappingDictionary[MappingType.CompanyFromMyob].Add(contactInfo);
                        MappingDictionary[MappingType.CompanyToMyob].Add(contactInfo);
                        break;
                    case 3:     //CardID
                        //This should be the CardRecordID. The CardID field will need to be re-added in mapping as record id is required for Insert/Update actions.
                        info.IsActMyobCardRecordIDField = true;
                        break;
                    case 6:
                        info.ActFieldName = "TBL_CONTACT.BUSINESS_LINE1";   //Street Line 1
                        break;
                    case 7:
                        info.ActFieldName = "TBL_CONTACT.BUSINESS_LINE2";   //Street Line 2
                        break;
                    case 8:
                        info.ActFieldName = "TBL_CONTACT.BUSINESS_LINE3";   //Street Line 3
                        break;
                    case 10:
                        info.ActFieldName = "TBL_CONTACT.BUSINESS_CITY";    //Street City
                        break;
                    case 11:
                        info.ActFieldName = "TBL_CONTACT.BUSINESS_STATE";   //Street State
                        break;
                    case 12:
                        info.ActFieldName = "TBL_CONTACT.BUSINESS_POSTALCODE";  //Street Postal Code
                        break;
                    case 13:
                        info.ActFieldName = "TBL_CONTACT.BUSINESS_COUNTRYNAME"; //Street Country
                        break;
                    case 14:
                        info.ActFieldName = "TBL_CONTACT.BUSINESS_PHONE";   //Business Phone
                        break;
                    case 15:
                        info.ActFieldName = "TBL_CONTACT.ALTERNATE_PHONE";  //Alternate Phone
                        break;
                    case 16:
                        info.ActFieldName = "TBL_CONTACT.MOBILE_PHONE";     //Mobile
                        break;
                    case 17:
                        info.ActFieldName = "TBL_CONTACT.FAX_PHONE";    //Fax
                        break;
                    case 18:
                        info.ActFieldName = "TBL_CONTACT.BUSINESS_EMAIL";   //Email
                        break;
                    case 19:
                        info.ActFieldName = "TBL_CONTACT.CONTACTWEBADDRESS";    //Web address
                        break;
                    case 20:
                        info.ActFieldName = "TBL_CONTACT.FULLNAME";
                        break;
                    case 21:
                        info.ActFieldName = "TBL_CONTACT.SALUTATION";
                        break;
                    case 22:
                        info.ActFieldName = "TBL_CONTACT.HOME_LINE1";   //Home Line 1
                        break;
                    case 23:
                        info.ActFieldName = "TBL_CONTACT.HOME_LINE2";   //Home Line 2
                        break;
                    case 24:
                        info.ActFieldName = "TBL_CONTACT.HOME_LINE3";   //Home Line 3
                        break;
                    case 26:
                        info.ActFieldName = "TBL_CONTACT.HOME_CITY";    //Home City
                        break;
                    case 27:
                        info.ActFieldName = "TBL_CONTACT.HOME_STATE";   //Home State
                        break;
                    case 28:
                        info.ActFieldName = "TBL_CONTACT.HOME_POSTALCODE";  //Home Postal Code
                        break;
                    case 29:
                        info.ActFieldName = "TBL_CONTACT.HOME_COUNTRYNAME"; //Home Country
                        break;
                    case 30:
                        info.ActFieldName = "TBL_CONTACT.HOME_PHONE";   //Home Phone
                        break;
                    case 95:    //CardID
                        // Key 95 ends up with the same empty Act field as the default case.
                        info.ActFieldName = "";
                        break;
                    default:     //Not mapped
                        info.ActFieldName = "";
                        break;
                }

                // Keys 1 and 2 were already placed in their lists inside the switch, and this
                // check keeps them from being added twice. Every higher key adds one shared object
                // to all four lists. For example, the key 6 entry mapped to BUSINESS_LINE1 is the
                // same reference in CompanyToMyob, CompanyFromMyob, IndividualToMyob and
                // IndividualFromMyob.
                if (key > 2)
                {
                    foreach (List<MappingInfo> list in MappingDictionary.Values)
                    {
                        list.Add(info);
                    }
                }
            }
        }

        #endregion

        #region Load

        /// <summary>
        /// Load the mapping details from the config file. If the details do not exist then Initialise()
        /// is called and the mapping object is populated with the MYOB fields.
        /// </summary>
        public void Load()
        {
            // The path is read once so that the wrapped error message names the same path that was
            // tried.
            string filePath = this.MappingFilePath;
            try
            {
                if (!String.IsNullOrEmpty(filePath))
                {
                    if (File.Exists(filePath))
                    {
                        StreamReader sr = File.OpenText(filePath);
                        string contents = sr.ReadToEnd();
                        sr.Close();

                        //Load the details
                        MappingDictionary.LoadXML(contents);

                        // Each loaded list is patched whatever the file contains. The first entry
                        // with field ID 3 is renamed "RecordID" and flagged as the record ID
                        // field. If no field 95 entry exists, one is appended.
                        foreach (List<MappingInfo> infoList in MappingDictionary.Values)
                        {
                            MappingInfo cardInfo = infoList.Where(mapInfo => mapInfo.MyobFieldID == 3).FirstOrDefault();

                            if (cardInfo != null)
                            {
                                cardInfo.MyobFieldName = "RecordID";
                                cardInfo.IsActMyobCardRecordIDField = true;
                            }

                            cardInfo = infoList.Where(mapInfo => mapInfo.MyobFieldID == 95).FirstOrDefault();
                            if (cardInfo == null)
                            {
                                // The appended CardID entry goes to the end of the list with an
                                // empty Act field, so it stays unmapped until someone maps it.
                                infoList.Add(new MappingInfo() { MyobFieldID = 95, MyobFieldName = "CardID", ActFieldName = "", IsActMyobCardRecordIDField = false });
                            }
                        }
                    }
                    else        //Create and save a default set
                    {
                        // Saving straight after Initialise writes the default lists to disk.
                        // Because of this, the field 3 rename and the field 95 check apply from
                        // the next Load onward.
                        this.Initialise();
                        this.Save();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in this method is wrapped with the file path, including failures
                // from Initialise or Save in the missing-file branch. An exception that Save has
                // already wrapped gets wrapped a second time.
                throw new Exception(String.Format("Failed to load the mapping details from {0}", filePath), ex);
            }
        }

        #endregion

        #region Save

        /// <summary>
        /// Serialise the Mapping details into XML and save to the preset file path
        /// </summary>
        public void Save()
        {
            string filePath = this.MappingFilePath;
            
            try
            {
                // The XML is built before the path is checked, so an error in building it is
                // raised even when the path is empty.
                string contents = MappingDictionary.GetXML();

                if (!String.IsNullOrEmpty(filePath))
                {
                    // WriteAllText replaces the whole file, so entries not in the current
                    // dictionary are not kept on disk.
                    File.WriteAllText(filePath, contents);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Failed to save the mapping details to {0}", filePath), ex);
            }
        }

        #endregion
    }
}
