/*
 * Pairs a card record ID with its MyobCardType for transfer. The parameterless constructor leaves
 * the ID at 0 and the type at the enum's default value.
 */
using System.Runtime.Serialization;

namespace fennevia.AFM.Shared
{
    [DataContract]
    public class AddUpdateResult
    {
        [DataMember]
        public int CardRecordID { get; set; }

        [DataMember]
        public MyobCardType CardType { get; set; }

        public AddUpdateResult() { }
        public AddUpdateResult(int cardRecordID, MyobCardType cardType)
        {
            this.CardRecordID = cardRecordID;
            this.CardType = cardType;
            
        }
    }
}
