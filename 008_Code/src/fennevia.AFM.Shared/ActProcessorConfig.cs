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

        public List<ActProcessorMapping> Mapping { get; private set; }

        public static ActProcessorConfig LoadFromXML(string xml)
        {
            ActProcessorConfig newObj = new ActProcessorConfig();
            var doc = XElement.Parse(xml);

            if (doc.Elements("Mapping").Any())
            {
                IEnumerable<ActProcessorMapping> mappings = doc.Elements("Mapping").Select(regElement => new ActProcessorMapping
                {
                    IsEnabled = Boolean.Parse(regElement.Attribute("isEnabled").Value),
                    OnlyUpdateIfDestinationBlank = (!string.IsNullOrEmpty(GetAttributeValue(regElement, "onlyUpdateIfDestinationBlank")))
                    ? Boolean.Parse(regElement.Attribute("onlyUpdateIfDestinationBlank").Value)
                    : false,
                    DisplayName = regElement.Attribute("displayName").Value,
                    MyobSourceTableName = regElement.Attribute("myobSourceTableName").Value,
                    MyobSourceFieldName = regElement.Attribute("myobSourceFieldName").Value,
                    AggregateType = (AggregateType)Enum.Parse(typeof(AggregateType), regElement.Attribute("aggregateType").Value),
                    AggregateDateRangeType = (AggregateDateRangeType)Enum.Parse(typeof(AggregateDateRangeType), regElement.Attribute("aggregateDateRangeType").Value),
                    AggregateDateRangeOffset = (AggregateDateRangeOffset)Enum.Parse(typeof(AggregateDateRangeOffset), regElement.Attribute("aggregateDateRangeOffset").Value),
                    ActDestFieldName = regElement.Attribute("actDestFieldName").Value,
                    ActDestFieldDataType = (ActFieldDataType)Enum.Parse(typeof(ActFieldDataType), regElement.Attribute("actDestFieldDataType").Value),
                    UsesMinValue = (!string.IsNullOrEmpty(GetAttributeValue(regElement, "usesMinValue"))) ? Boolean.Parse(regElement.Attribute("usesMinValue").Value) : false,
                    MinValue = (!string.IsNullOrEmpty(GetAttributeValue(regElement, "minValue"))) ? Double.Parse(regElement.Attribute("minValue").Value, System.Globalization.CultureInfo.InvariantCulture) : 0,
                    FinancialYearStartDay = (!string.IsNullOrEmpty(GetAttributeValue(regElement, "fyStartDay"))) ? int.Parse(regElement.Attribute("fyStartDay").Value) : 1,
                    FinancialYearStartMonth = (!string.IsNullOrEmpty(GetAttributeValue(regElement, "fyStartMonth"))) ? int.Parse(regElement.Attribute("fyStartMonth").Value) : 7
                });
                newObj.Mapping.AddRange(mappings);
            }

            return newObj;
        }

        public string GetXML()
        {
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
            return doc.ToString(SaveOptions.DisableFormatting);
        }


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
