/*
 * A data-contract holder made of a nullable last-run time plus a field name, an operator and a
 * value, all three held as plain strings.
 */
using System;
using System.Runtime.Serialization;

namespace fennevia.AFM.Shared
{
    [DataContract]
    public class AddUpdateBatchDetails
    {
        [DataMember]
        public DateTime? LastRun { get; set; }

        [DataMember]
        public string FieldName { get; set; }

        [DataMember]
        public string FieldOperator { get; set; }

        [DataMember]
        public string FieldValue { get; set; }
    }
}
