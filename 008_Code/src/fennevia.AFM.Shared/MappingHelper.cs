/*
 * Converts contact records in both directions between the Act side and a MyobCard, driven by a
 * list of MappingInfo entries. The list is chosen from MappingDictionary by direction and by
 * whether the record is a company or an individual. Each conversion walks its list once and
 * handles some fields specially: the two name fields, the custom list fields (translated between
 * list text and list ID through CustomLists), and the record-ID field. Every other mapped field is
 * copied by attribute name. The MYOBFields IDs matter here, because the custom list arithmetic
 * depends on CustomList1 to CustomList3 being IDs 89 to 91.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace fennevia.AFM.Shared
{
	public class MappingHelper
	{
		/// <summary>
		/// Set only through the constructor; both conversion methods index it by MappingType.
		/// </summary>
		public MappingDictionary MappingDictionary { get; private set; } = null;
		/// <summary>
		/// When null or empty, custom list fields skip translation and fall through to the plain
		/// copy branch, so their raw values are copied in both directions.
		/// </summary>
		public List<MyobCacheCustomList> CustomLists { get; set; } = null;

		/// <summary>
		/// Stores the references as given; nothing is copied or validated here.
		/// </summary>
		public MappingHelper(MappingDictionary mappingDictionary, List<MyobCacheCustomList> customLists)
		{
			MappingDictionary = mappingDictionary;
			CustomLists = customLists;
		}

		/// <summary>
		/// Expression-bodied, so each read builds a new SortedList. IDs 1, 2 and 3 match the IDs
		/// that MyobCard writes for CoLastName, FirstName and RecordID, and 89 to 91 feed the
		/// "minus 88" list-number arithmetic.
		/// </summary>
		static public SortedList<int, string> MYOBFields => new SortedList<int, string>
		{
			{ 1, "CoLastName" },
			{ 2, "FirstName" },
			{ 3, "RecordID" },
			{ 4, "CardStatus" },
			{ 5, "CurrencyCode" },
			{ 6, "Address1AddressLine1" },
			{ 7, "Address1AddressLine2" },
			{ 8, "Address1AddressLine3" },
			{ 9, "Address1AddressLine4" },
			{ 10, "Address1City" },
			{ 11, "Address1State" },
			{ 12, "Address1Postcode" },
			{ 13, "Address1Country" },
			{ 14, "Address1Phone1" },
			{ 15, "Address1Phone2" },
			{ 16, "Address1Phone3" },
			{ 17, "Address1Fax" },
			{ 18, "Address1Email" },
			{ 19, "Address1Website" },
			{ 20, "Address1ContactName" },
			{ 21, "Address1Salutation" },
			{ 22, "Address2AddressLine1" },
			{ 23, "Address2AddressLine2" },
			{ 24, "Address2AddressLine3" },
			{ 25, "Address2AddressLine4" },
			{ 26, "Address2City" },
			{ 27, "Address2State" },
			{ 28, "Address2Postcode" },
			{ 29, "Address2Country" },
			{ 30, "Address2Phone1" },
			{ 31, "Address2Phone2" },
			{ 32, "Address2Phone3" },
			{ 33, "Address2Fax" },
			{ 34, "Address2Email" },
			{ 35, "Address2Website" },
			{ 36, "Address2ContactName" },
			{ 37, "Address2Salutation" },
			{ 38, "Address3AddressLine1" },
			{ 39, "Address3AddressLine2" },
			{ 40, "Address3AddressLine3" },
			{ 41, "Address3AddressLine4" },
			{ 42, "Address3City" },
			{ 43, "Address3State" },
			{ 44, "Address3Postcode" },
			{ 45, "Address3Country" },
			{ 46, "Address3Phone1" },
			{ 47, "Address3Phone2" },
			{ 48, "Address3Phone3" },
			{ 49, "Address3Fax" },
			{ 50, "Address3Email" },
			{ 51, "Address3Website" },
			{ 52, "Address3ContactName" },
			{ 53, "Address3Salutation" },
			{ 54, "Address4AddressLine1" },
			{ 55, "Address4AddressLine2" },
			{ 56, "Address4AddressLine3" },
			{ 57, "Address4AddressLine4" },
			{ 58, "Address4City" },
			{ 59, "Address4State" },
			{ 60, "Address4Postcode" },
			{ 61, "Address4Country" },
			{ 62, "Address4Phone1" },
			{ 63, "Address4Phone2" },
			{ 64, "Address4Phone3" },
			{ 65, "Address4Fax" },
			{ 66, "Address4Email" },
			{ 67, "Address4Website" },
			{ 68, "Address4ContactName" },
			{ 69, "Address4Salutation" },
			{ 70, "Address5AddressLine1" },
			{ 71, "Address5AddressLine2" },
			{ 72, "Address5AddressLine3" },
			{ 73, "Address5AddressLine4" },
			{ 74, "Address5City" },
			{ 75, "Address5State" },
			{ 76, "Address5Postcode" },
			{ 77, "Address5Country" },
			{ 78, "Address5Phone1" },
			{ 79, "Address5Phone2" },
			{ 80, "Address5Phone3" },
			{ 81, "Address5Fax" },
			{ 82, "Address5Email" },
			{ 83, "Address5Website" },
			{ 84, "Address5ContactName" },
			{ 85, "Address5Salutation" },
			{ 86, "Picture" },
			{ 87, "Notes" },
			{ 88, "Identifiers" },
			{ 89, "CustomList1" },
			{ 90, "CustomList2" },
			{ 91, "CustomList3" },
			{ 92, "CustomField1" },
			{ 93, "CustomField2" },
			{ 94, "CustomField3" },
			{ 95, "CardID" }
		};

		/// <summary>
		/// Also rebuilt on every read; these are display labels with spaces, not attribute names.
		/// </summary>
		static public List<string> MYOBInvoiceFields => new List<string>
		{
			"Customer PO#",
			"Invoice #",
			"Salesperson",
			"Comment",
			"Ship Via",
			"Promised Date",
			"Freight",
			"Journal Memo",
			"Referral Source",
			"Invoice Delivery Status",
			"Shipping Address"
		};

		/// <summary>
		/// The designation comes from CompanyName, and the mapping list follows from it. Any
		/// exception is rethrown wrapped, with the original kept as the inner exception.
		/// </summary>
		public MyobCard ConvertFromActContact(ActContact actContact, MyobCardType cardType)
		{
			try
			{
				MyobCard myobCard = new MyobCard();
				myobCard.CardType = cardType;

				MappingType mappingType;
				string coLastName, firstName;
				// A null or empty CompanyName makes the card an Individual, so the contact's last
				// and first names become CoLastName and FirstName.
				if (string.IsNullOrEmpty(actContact.CompanyName))
				{
					mappingType = MappingType.IndividualToMyob;
					myobCard.DesignationType = MyobDesignationType.Individual;
					coLastName = actContact.LastName;
					firstName = actContact.FirstName;
				}
				else
				{
					mappingType = MappingType.CompanyToMyob;
					myobCard.DesignationType = MyobDesignationType.Company;
					coLastName = actContact.CompanyName;
					// Companies carry the company name in CoLastName and an empty first name.
					firstName = "";
				}
				foreach (MappingInfo mi in MappingDictionary[mappingType])
				{
					// Name fields always take the values computed above, not an Act attribute
					// looked up by ActFieldName.
					if (mi.MyobFieldName == "CoLastName")
					{
						myobCard.SetAttribute(mi.MyobFieldID, mi.MyobFieldName, coLastName);
					}
					else if (mi.MyobFieldName == "FirstName")
					{
						myobCard.SetAttribute(mi.MyobFieldID, mi.MyobFieldName, firstName);
					}
					else if (
						mi.MyobFieldName.StartsWith("CustomList") &&
						CustomLists != null && CustomLists.Any())
					{
						AFMAttribute attr =
							actContact.Attributes.GetByName(mi.ActFieldName);
						// Only string values can be matched against list text.
						if (attr != null && attr.Value is string)
						{
							// Turns the field ID into a list number, for example CustomList2 is ID
							// 90, and 90 minus 88 gives list 2.
							int listNumber = mi.MyobFieldID - 88;
							// Matches the text case-insensitively, and only within that list
							// number.
							IEnumerable<int> ids =
								from list in CustomLists
								where
								    list.CustomListNumber == listNumber &&
								    list.CustomListText.Equals(
								        (string)attr.Value,
								        StringComparison.InvariantCultureIgnoreCase)
								select list.CustomListID;
							// If several entries share the text, the first in CustomLists order
							// wins; continue skips the raw-value fallback below.
							if (ids.Any())
							{
								myobCard.SetAttribute(mi.MyobFieldID, mi.MyobFieldName, ids.First());
								continue;
							}
						}
						// A non-string value, or text with no list match, is stored raw.
						if (attr != null && attr.Value != null)
						{
							myobCard.SetAttribute(mi.MyobFieldID, mi.MyobFieldName, attr.Value);
						}
					}
					else if (mi.IsActMyobCardRecordIDField)
					{
						// The record ID comes from the contact's customer or supplier ID,
						// depending on the requested card type, not from an Act attribute.
						if (cardType == MyobCardType.CustomerCard)
						{
							myobCard.SetAttribute(mi.MyobFieldID, mi.MyobFieldName, actContact.MyobCustomerRecordID);
						}
						else
						{
							myobCard.SetAttribute(mi.MyobFieldID, mi.MyobFieldName, actContact.MyobSupplierRecordID);
						}
					}
					else if (!string.IsNullOrEmpty(mi.ActFieldName))
					{
						// A missing attribute or a null value leaves the MYOB field unset rather
						// than storing null.
						AFMAttribute attr =
							actContact.Attributes.GetByName(mi.ActFieldName);
						if (attr != null && attr.Value != null)
						{
							myobCard.SetAttribute(mi.MyobFieldID, mi.MyobFieldName, attr.Value);
						}
					}
				}
				return myobCard;
			}
			catch (Exception ex)
			{
				// Wraps any failure from the mapping loop or the attribute calls.
				throw new Exception("Failed to convert the MyobCard to an ActContact", ex);
			}
		}

		/// <summary>
		/// The mapping type follows the card's DesignationType. The names are read through
		/// MyobCard's properties, so FirstName comes back as "" for company cards.
		/// </summary>
		public ActContact ConvertFromMyobCard(MyobCard myobCard)
		{
			try
			{
				ActContact actContact = new ActContact();

				MappingType mappingType;
				string coLastName = myobCard.CoLastName;
				string firstName = myobCard.FirstName;
				if (myobCard.DesignationType == MyobDesignationType.Company)
				{
					mappingType = MappingType.CompanyFromMyob;
				}
				else
				{
					mappingType = MappingType.IndividualFromMyob;
				}
				foreach (MappingInfo mi in MappingDictionary[mappingType])
				{
					if (mi.MyobFieldName == "CoLastName")
					{
						actContact.SetAttribute(mi.ActFieldName, coLastName);
					}
					else if (mi.MyobFieldName == "FirstName")
					{
						actContact.SetAttribute(mi.ActFieldName, firstName);
					}
					else if (
						mi.MyobFieldName.StartsWith("CustomList") &&
						CustomLists != null && CustomLists.Any())
					{
						// Custom list attributes are looked up by MYOB field name, because the
						// card stores them under that name.
						AFMAttribute attr =
							myobCard.Attributes.GetByName(mi.MyobFieldName);
						// Only int values are translated. The ID is matched within the list
						// number, derived as ID minus 88, as in the other direction.
						if (attr != null && attr.Value is int)
						{
							int listNumber = mi.MyobFieldID - 88;
							string text =
								(from list in CustomLists
								 where
								     list.CustomListNumber == listNumber &&
								     list.CustomListID == (int)attr.Value
								 select list.CustomListText).
								    FirstOrDefault();
							// An ID with no match leaves the Act field unset; unlike the to-MYOB
							// direction, there is no raw-value fallback.
							if (text != null)
							{
								actContact.SetAttribute(mi.ActFieldName, text);
							}
						}
					}
					else if (mi.IsActMyobCardRecordIDField || mi.MyobFieldName == "RecordID")
					{
						// Matched by the flag or by the RecordID name. CardRecordID goes into the
						// customer or the supplier record ID depending on the card type, and is
						// never copied as a plain attribute.
						if (myobCard.CardType == MyobCardType.CustomerCard)
						{
							actContact.MyobCustomerRecordID = myobCard.CardRecordID;
						}
						else
						{
							actContact.MyobSupplierRecordID = myobCard.CardRecordID;
						}
					}
					else if (!string.IsNullOrEmpty(mi.ActFieldName))
					{
						// Reads the card attribute by MYOB field name; a missing attribute or a
						// null value leaves the Act field unset.
						AFMAttribute attr =
							myobCard.Attributes.GetByName(mi.MyobFieldName);
						if (attr != null && attr.Value != null)
						{
							actContact.SetAttribute(mi.ActFieldName, attr.Value);
						}
					}
				}
				return actContact;
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to convert the ActContact to an MyobCard", ex);
			}
		}
	}
}
