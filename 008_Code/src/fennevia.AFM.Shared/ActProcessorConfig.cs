/*
 * Holds the list of field mappings and converts it to and from an XML string. LoadFromXML reads
 * each Mapping child of the root into an ActProcessorMapping and uses GetAttributeValue to fill
 * optional attributes with defaults. GetXML writes every mapping back as attributes under an
 * ActProcessorConfig root. A string from GetXML loads back to the same settings except
 * IsUsingCache, which neither method handles, so loaded mappings keep the constructor's true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace fennevia.AFM.Shared
{
    public class ActProcessorConfig
    {
        public ActProcessorConfig()
        {
            this.Mapping = new List<ActProcessorMapping>();
        }

        /// <summary>
        /// The setter is private, so callers change mappings by editing this list rather than
        /// replacing it.
        /// </summary>
        public List<ActProcessorMapping> Mapping { get; private set; }

        public static ActProcessorConfig LoadFromXML(string xml)
        {
            ActProcessorConfig config = new ActProcessorConfig();
            // The root's name is not checked and only its direct Mapping children are read.
            // Malformed XML throws from Parse.
            var doc = XElement.Parse(xml);

            if (doc.Elements("Mapping").Any())
            {
                // Attributes read directly through .Value are required: if one is absent,
                // Attribute returns null and the read throws. Enum attributes must match a member
                // name exactly, because Enum.Parse is called case-sensitively and throws
                // otherwise. Optional attributes take defaults when absent or empty: false for
                // onlyUpdateIfDestinationBlank and usesMinValue, 0 for minValue, 1 for fyStartDay
                // and 7 for fyStartMonth, the same values the mapping constructor sets.
                IEnumerable<ActProcessorMapping> mappings = doc.Elements("Mapping").Select(mappingElement => new ActProcessorMapping
                {
                    IsEnabled = Boolean.Parse(mappingElement.Attribute("isEnabled").Value),
                    OnlyUpdateIfDestinationBlank = (!string.IsNullOrEmpty(GetAttributeValue(mappingElement, "onlyUpdateIfDestinationBlank")))
                    ? Boolean.Parse(mappingElement.Attribute("onlyUpdateIfDestinationBlank").Value)
                    : false,
                    DisplayName = mappingElement.Attribute("displayName").Value,
                    MyobSourceTableName = mappingElement.Attribute("myobSourceTableName").Value,
                    MyobSourceFieldName = mappingElement.Attribute("myobSourceFieldName").Value,
                    AggregateType = (AggregateType)Enum.Parse(typeof(AggregateType), mappingElement.Attribute("aggregateType").Value),
                    AggregateDateRangeType = (AggregateDateRangeType)Enum.Parse(typeof(AggregateDateRangeType), mappingElement.Attribute("aggregateDateRangeType").Value),
                    AggregateDateRangeOffset = (AggregateDateRangeOffset)Enum.Parse(typeof(AggregateDateRangeOffset), mappingElement.Attribute("aggregateDateRangeOffset").Value),
                    ActDestFieldName = mappingElement.Attribute("actDestFieldName").Value,
                    ActDestFieldDataType = (ActFieldDataType)Enum.Parse(typeof(ActFieldDataType), mappingElement.Attribute("actDestFieldDataType").Value),
                    UsesMinValue = (!string.IsNullOrEmpty(GetAttributeValue(mappingElement, "usesMinValue"))) ? Boolean.Parse(mappingElement.Attribute("usesMinValue").Value) : false,
                    MinValue = (!string.IsNullOrEmpty(GetAttributeValue(mappingElement, "minValue"))) ? Double.Parse(mappingElement.Attribute("minValue").Value, System.Globalization.CultureInfo.InvariantCulture) : 0,
                    FinancialYearStartDay = (!string.IsNullOrEmpty(GetAttributeValue(mappingElement, "fyStartDay"))) ? int.Parse(mappingElement.Attribute("fyStartDay").Value) : 1,
                    FinancialYearStartMonth = (!string.IsNullOrEmpty(GetAttributeValue(mappingElement, "fyStartMonth"))) ? int.Parse(mappingElement.Attribute("fyStartMonth").Value) : 7
                });
                // AddRange enumerates the deferred Select here, so any parse error surfaces inside
                // this call and no config is returned.
                config.Mapping.AddRange(mappings);
            }

            return config;
        }

        public string GetXML()
        {
            // Booleans are written as "true" or "false", and MinValue in XmlConvert's invariant
            // format; Boolean.Parse and the invariant Double.Parse in LoadFromXML read these back.
            // The source table, source field and destination field names fall back to "" when
            // null, and they load back as empty strings.
            var doc = new XElement("ActProcessorConfig", from mapping in Mapping
                                                         select
                                                              new XElement("Mapping",
                                                              new XAttribute("isEnabled", mapping.IsEnabled),
                                                              new XAttribute("onlyUpdateIfDestinationBlank", mapping.OnlyUpdateIfDestinationBlank),
                                                              new XAttribute("displayName", mapping.DisplayName),
                                                              new XAttribute("myobSourceTableName", mapping.MyobSourceTableName ?? ""),
                                                              new XAttribute("myobSourceFieldName", mapping.MyobSourceFieldName ?? ""),
                                                              new XAttribute("aggregateType", mapping.AggregateType.ToString()),
                                                              new XAttribute("aggregateDateRangeType", mapping.AggregateDateRangeType.ToString()),
                                                              new XAttribute("aggregateDateRangeOffset", mapping.AggregateDateRangeOffset.ToString()),
                                                              new XAttribute("actDestFieldName", mapping.ActDestFieldName ?? ""),
                                                              new XAttribute("actDestFieldDataType", mapping.ActDestFieldDataType.ToString()),
                                                              new XAttribute("usesMinValue", mapping.UsesMinValue),
                                                              new XAttribute("minValue", mapping.MinValue),
                                                              new XAttribute("fyStartDay", mapping.FinancialYearStartDay),
                                                              new XAttribute("fyStartMonth", mapping.FinancialYearStartMonth)
                                                         )

         );
            // Written without indentation, so the whole config comes out as one line of XML.
            return doc.ToString(SaveOptions.DisableFormatting);
        }


        /// <summary>
        /// Returns the attribute's text, or null when the element, the name or the attribute is
        /// missing. This lets optional attributes be tested without throwing.
        /// </summary>
        private static string GetAttributeValue(XElement element, string attributeName)
        {
            if (element is null) return null;
            if (string.IsNullOrEmpty(attributeName)) return null;
            var xav = element.Attribute(attributeName);
            if (xav is null) return null;

            return xav.Value;
        }
    }
}
