/*
 * Converts a mapping, keyed by MappingType with a list of field pairs per type, to and from XML.
 * GetXML writes a Mapping root with one Map element per key and a MapInfo child per entry, and
 * LoadXML rebuilds the dictionary from that layout. Both wrap any failure in an Exception holding
 * the cause.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace fennevia.AFM.Shared
{
    public class MappingDictionary : Dictionary<MappingType, List<MappingInfo>>
    {
        #region XML Methods
        public string GetXML()
        {
            try
            {
                XElement mappingXML = new XElement("Mapping");

                // Key order follows the dictionary's enumeration, so Map elements are not sorted;
                // isCardIDField holds the flag as True or False.
                foreach (MappingType key in Keys)
                {   
                    //build the mapping type elements
                    XElement mapProperties = new XElement("Map",
                                                 new XAttribute("type", key.ToString()),
                                                 from mapInfo in this[key]
                                                 select new XElement("MapInfo",
                                                                new XAttribute("myobFieldID", mapInfo.MyobFieldID),
                                                                new XAttribute("myobFieldName", mapInfo.MyobFieldName),
                                                                new XAttribute("actFieldName", mapInfo.ActFieldName),
                                                                new XAttribute("isCardIDField", mapInfo.IsActMyobCardRecordIDField)));

                    mappingXML.Add(mapProperties);
                }

                return mappingXML.ToString(SaveOptions.None);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to generate the XML for the current mapping", ex);
            }
        }

        public void LoadXML(string xml)
        {
            try
            {
                // The dictionary is cleared before parsing, so the previous mapping is lost if
                // parsing fails, and entries added before a failing Map element stay.
                this.Clear();

                // Descendants matches Map elements at any depth and does not check the root's
                // name.
                foreach (XElement node in XElement.Parse(xml).Descendants("Map"))
                {
                    // A missing type attribute or an unknown name throws here; the catch below
                    // wraps either one.
                    MappingType type = (MappingType)Enum.Parse(typeof(MappingType), node.Attribute("type").Value);

                    //get a list of all the columns definied in the config file
                    IEnumerable<MappingInfo> mappingInfos = from element in node.Descendants("MapInfo")
                                                      select new MappingInfo() { 
                                                                // The query is deferred, so these parses run at
                                                                // ToList below; a bad number or flag inside a
                                                                // skipped duplicate Map is never read.
                                                                MyobFieldID = int.Parse(element.Attribute("myobFieldID").Value),
                                                                MyobFieldName = element.Attribute("myobFieldName").Value,
                                                                ActFieldName = element.Attribute("actFieldName").Value,
                                                                IsActMyobCardRecordIDField = bool.Parse(element.Attribute("isCardIDField").Value)
                                                            };


                    // Ignore duplicates in case the xml file has been hacked
                    if (!this.ContainsKey(type))
                    {
                        this.Add(type, mappingInfos.ToList<MappingInfo>());
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to load the XML provided to generate the mapping", ex);
            }
        }
        #endregion // XML Methods
    }
}
