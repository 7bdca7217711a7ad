/*
 * Stores a card's data as an attribute bag. The typed properties read and write fixed attribute
 * names and IDs: CoLastName is 1, FirstName is 2 and RecordID is 3, matching
 * MappingHelper.MYOBFields.
 */
using System.Runtime.Serialization;

namespace fennevia.AFM.Shared
{
	[DataContract]
	public class MyobCard
	{
		/// <summary>
		/// New cards default to a company customer card with an empty attribute bag.
		/// </summary>
		public MyobCard()
		{
			Attributes = new AFMAttributes();
			CardType = MyobCardType.CustomerCard;
			DesignationType = MyobDesignationType.Company;
		}

		[DataMemberAttribute]
		public AFMAttributes Attributes { get; private set; }

		[DataMemberAttribute]
		public MyobCardType CardType { get; set; }

		[DataMemberAttribute]
		public MyobDesignationType DesignationType { get; set; }

		/// <summary>
		/// Tied to DesignationType: non-individual cards read "" and silently drop writes, so
		/// DesignationType must be set to Individual before FirstName is assigned.
		/// </summary>
		[DataMemberAttribute]
		public string FirstName
		{
			get
			{
				if (DesignationType == MyobDesignationType.Individual)
				{
					return Attributes.ValueByName<string>("FirstName");
				}
				return "";
			}

			set
			{
				if (DesignationType == MyobDesignationType.Individual)
				{
					SetAttribute(2, "FirstName", value);
				}
			}
		}

		public string CoLastName
		{
			get { return Attributes.ValueByName<string>("CoLastName"); }
			set { SetAttribute(1, "CoLastName", value); }
		}

		public int CardRecordID
		{
			// Reads RecordID through ValueByName as an int.
			get { return Attributes.ValueByName<int>("RecordID"); }
			set { SetAttribute(3, "RecordID", value); }
		}

		/// <summary>
		/// Passes straight to Attributes.Add; what happens to an existing name is decided by
		/// AFMAttributes.
		/// </summary>
		public void SetAttribute(int id, string name, object value)
		{
			Attributes.Add(id, name, value);
		}
	}
}
