/*
 * Holds auditfile header data: fiscal year, period, currency, creation time, the package and
 * version details, and the company's identity, tax ID and addresses.
 */
using System;
using TALDAVIA;

namespace TALDAVIA.DC
{
	public class AF1_Header
	{
		/// <summary>
		/// Defaults: fiscal year 1900, a period spanning the whole DateTime range, currency "EUR",
		/// Created as the construction time and company ID "1"; other strings start empty and both
		/// addresses as new objects.
		/// </summary>
		public AF1_Header()
		{
			this.FiscalYear = 1900;

			this.StartDate = DateTime.MinValue;
			this.EndDate = DateTime.MaxValue;

			this.CurrencyCode = "EUR";

			this.Created = DateTime.Now;

			this.Package = string.Empty;
			this.Version = string.Empty;
			this.AuditfileVersion = string.Empty;

			this.CompanyID = "1";
			this.CompanyName = string.Empty;

			this.TaxRegionId = string.Empty;

			this.StreetAddress = new Address();
			this.PostalAddress = new Address();

			this.HasPackageBeenSeenBefore = false;
		}

		#region Properties

		public int FiscalYear { get; set; }
		public DateTime StartDate { get; set; }
		public DateTime EndDate { get; set; }
		public string CurrencyCode { get; set; }
		public DateTime Created { get; set; }

		public string Package { get; set; }
		public string Version { get; set; }
		public string AuditfileVersion { get; set; }

		public string CompanyID { get; set; }
		public string CompanyName { get; set; }
		public string TaxRegionId { get; set; }

		public Address StreetAddress { get; set; }
		public Address PostalAddress { get; set; }

		/// <summary>
		/// Starts false; nothing in this class sets it to true.
		/// </summary>
		public bool HasPackageBeenSeenBefore { get; set; }

		#endregion
	}
}
