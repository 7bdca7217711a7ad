using System.Runtime.Serialization;

namespace fennevia.AFM.Shared
{
    /// <summary>
    /// AFMAttribute refers to ACT! Custom Field Attributes.
    /// </summary>
    [DataContract]
    public class AFMAttribute
    {
        /// <summary>
        /// Gets or sets an attribute ID.
        /// </summary>
        /// <value>The identifier.</value>
        [DataMember]
        public int ID { get; set; }

        /// <summary>
        /// Gets or sets an attribute Field Name.
        /// </summary>
        /// <value>The name.</value>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Value can hold any type. StringValue is its text form for display.
        /// </summary>
        [DataMember]
        public object Value { get; set; }

        /// <summary>
        /// StringValue is read-only and has no DataMember, so it is not serialized. It returns an
        /// empty string when Value is null, otherwise Value.ToString() in the current culture.
        /// </summary>
        public string StringValue 
        {
            get
            {
                if (this.Value != null)
                {
                    return this.Value.ToString();
                }
                else
                {
                    return "";
                }
            }
        }
    }
}
