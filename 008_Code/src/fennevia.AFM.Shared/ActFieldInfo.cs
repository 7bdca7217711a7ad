/*
 * Describes a field by its internal name and display name, or stands as a "None" placeholder
 * entry. ActFieldInfo(false) leaves both names null, because only true fills them with "None" and
 * "(None)".
 */
using System;
using System.Runtime.Serialization;

namespace fennevia.AFM.Shared
{
    [DataContract]
    public class ActFieldInfo
    {
        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public Boolean IsNone { get; set; }

        public ActFieldInfo(string name, string displayName)
        {
            this.Name = name;
            this.DisplayName = displayName;
            this.IsNone = false;
        }

        public ActFieldInfo(Boolean isNone)
        {
            this.IsNone = isNone;
            if (this.IsNone)
            {
                this.Name = "None";
                this.DisplayName = "(None)";
            }
        }
    }
}
