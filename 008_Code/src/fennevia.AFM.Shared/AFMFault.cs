/*
 * A data-contract fault that carries a message and a flag saying whether it is a user exception.
 * The parameterless constructor leaves Message null and the flag false.
 */
using System;
using System.Runtime.Serialization;

namespace fennevia.AFM.Shared
{
    [DataContract]
    public class AFMFault
    {
        public AFMFault() { }

        public AFMFault(String message, bool isUserException)
        {
            this.Message = message;
            this.IsUserException = isUserException;
        }

        [DataMember]
        public Boolean IsUserException { get; set; }

        [DataMember]
        public String Message { get; set; }
    }
}
