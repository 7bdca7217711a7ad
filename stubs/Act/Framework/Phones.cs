// Stand-in for the ACT! SDK (Act.Framework.Phones): ACT! is a host program these machines lack. Only the members AFM calls.
// A phone number is stored as text: "+<country code> <number>", or the number alone when it has no country code.
using System;
using System.Text.RegularExpressions;
using Act.Framework.Contacts;

namespace Act.Framework.Phones
{
    public class PhoneManager
    {
        internal PhoneManager()
        {
        }

        public PhoneNumberFieldDescriptor GetPhoneNumberFieldDescriptor(string realFieldName)
        {
            return new PhoneNumberFieldDescriptor(realFieldName);
        }

        // "+61 2 9999 9999" gives country code 61 and number "2 9999 9999"; without a leading "+code " the country code is -1.
        public PhoneNumber GetPhoneNumberFromString(string text, object format)
        {
            if (string.IsNullOrWhiteSpace(text))
                throw new ArgumentException("No phone number given");

            Match match = Regex.Match(text.Trim(), @"^\+(\d{1,3})[\s-]+(.+)$");
            if (match.Success)
                return new PhoneNumber(int.Parse(match.Groups[1].Value), match.Groups[2].Value.Trim());

            return new PhoneNumber(-1, text.Trim());
        }
    }

    public class PhoneNumber
    {
        internal PhoneNumber(int countryCode, string number)
        {
            CountryCode = countryCode;
            Number = number;
        }

        public int CountryCode { get; set; }
        internal string Number { get; private set; }

        public override string ToString()
        {
            return CountryCode == -1 ? Number : string.Format("+{0} {1}", CountryCode, Number);
        }
    }

    public class PhoneNumberFieldDescriptor
    {
        readonly string realFieldName;

        internal PhoneNumberFieldDescriptor(string realFieldName)
        {
            this.realFieldName = realFieldName;
        }

        // Stages the number on the contact; contact.Update() saves it.
        public void SetValue(Contact contact, PhoneNumber value)
        {
            ActDatabase.SetRaw(contact.Editable, realFieldName, value == null ? null : value.ToString());
        }
    }
}
