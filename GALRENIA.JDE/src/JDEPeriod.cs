using System;

namespace TALDAVIA.DC
{
	/// <summary>
	/// This class represents a JD Edwards period.
	/// </summary>
	public class JDEPeriod
	{
		/// <summary>
		/// Gets or sets the date begin.
		/// </summary>
		/// <value>
		/// The date begin.
		/// </value>
		public DateTime DateBegin { get; set; }

		/// <summary>
		/// Gets or sets the date end.
		/// </summary>
		/// <value>
		/// The date end.
		/// </value>
		public DateTime DateEnd { get; set; }

		/// <summary>
		/// Gets or sets the description.
		/// </summary>
		/// <value>
		/// The description.
		/// </value>
		public string Description { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [new fiscal year].
		/// </summary>
		/// <value>
		///   <c>true</c> if [new fiscal year]; otherwise, <c>false</c>.
		/// </value>
		public bool NewFiscalYear { get; set; }

		/// <summary>
		/// Gets or sets the fiscal year.
		/// </summary>
		/// <value>
		/// The fiscal year.
		/// </value>
		public int FiscalYear { get; set; }

		/// <summary>
		/// Gets or sets the fiscal period.
		/// </summary>
		/// <value>
		/// The fiscal period.
		/// </value>
		public int FiscalPeriod { get; set; }
    }
}
