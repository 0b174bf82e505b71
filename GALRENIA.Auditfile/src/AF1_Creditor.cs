/*
 * Holds a creditor's identification, contact details, chamber and VAT numbers, bank account
 * numbers and street and postal addresses as settable properties.
 */
using System.Collections.Generic;

namespace TALDAVIA.DC
{
	public class AF1_Creditor
	{
		/// <summary>
		/// Every string starts empty and the list and both Address objects are created here, so a
		/// new instance has no null property and bank accounts can be added straight away.
		/// </summary>
		public AF1_Creditor()
		{
			this.ID = string.Empty;
			this.Name = string.Empty;
			this.Contact = string.Empty;
			this.Telephone = string.Empty;
			this.Fax = string.Empty;
			this.EMail = string.Empty;
			this.Website = string.Empty;
			this.CommerceNumber = string.Empty;
			this.VATNumber = string.Empty;
			this.RelationShipID = string.Empty;
			this.BankAccountNumber = new List<string>();
			this.StreetAddress = new Address();
			this.PostalAddress = new Address();
		}

		#region Properties

		public string ID { get; set; }

		public string Name { get; set; }

		public string Contact { get; set; }

		public string Telephone { get; set; }

		public string Fax { get; set; }

		public string EMail { get; set; }

		public string Website { get; set; }

		public string CommerceNumber { get; set; }

		public string VATNumber { get; set; }

		public string RelationShipID { get; set; }

		/// <summary>
		/// Any number of accounts can be held; starts as an empty list.
		/// </summary>
		public IList<string> BankAccountNumber { get; set; }

		public Address StreetAddress { get; set; }
		public Address PostalAddress { get; set; }

		#endregion
	}
}
