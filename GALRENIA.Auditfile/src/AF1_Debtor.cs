/*
 * Holds a debtor's identification, contact details, chamber and VAT numbers, bank account numbers
 * and two addresses, with the same property set as AF1_Creditor.
 */
using System.Collections.Generic;

namespace TALDAVIA.DC
{
	public class AF1_Debtor
	{
		/// <summary>
		/// Strings start empty, the bank account list empty and both addresses as new Address
		/// objects, so none of the properties is null after construction.
		/// </summary>
		public AF1_Debtor()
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
		/// A list, so one debtor can carry several bank accounts; new instances start with none.
		/// </summary>
		public IList<string> BankAccountNumber { get; set; }

		public Address StreetAddress { get; set; }
		public Address PostalAddress { get; set; }

		#endregion
	}
}
