/*
 * Holds auto-link and auto-import settings as a plain value type with no behaviour of its own.
 */
#region Using Directives


#endregion

namespace fennevia.AFM.Server
{
    /// <summary>
    /// As a struct it is copied on assignment; by default every flag is false and every string
    /// null.
    /// </summary>
    public struct ActProcessorConfiguration
    {
        public bool AutoLinkCompanies { get; set; }
        public bool AutoLinkAddCompanies { get; set; }
        public bool AutoImportLinkCompanies { get; set; }
        public bool AutoImportAddCompanies { get; set; }
        public bool AutoImportSetIDStatus { get; set; }
        /// <summary>
        /// Each Name pairs with the matching Value property below.
        /// </summary>
        public string AutoImportField1Name { get; set; }
        public string AutoImportField2Name { get; set; }
        public string AutoImportField1Value { get; set; }
        public string AutoImportField2Value { get; set; }
    }
}
