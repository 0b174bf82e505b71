/*
 * Represents one iMuis administration and loads its financial periods. The constructor stores the
 * connection and an empty Periods list. ReadPeriodTable appends one monthly Period per row of the
 * perdat table. It then derives the opening-balance date, the AP/AR reference date and the actual,
 * low and high financial year from those rows, or from the system clock when the table is empty.
 * Import hands the selection and progress callback to an iMuisCompanyReader.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Class iMuis company
    /// </summary>
    public class iMuisCompany : Company
    {
        /// <summary>
        /// Index 0 holds a placeholder text instead of a column name, and entries 1 and 2 are the
        /// kstplcode and kstdrcode column names.
        /// </summary>
        public static readonly string[] _DimensionFieldName = { "<undefined>", "kstplcode", "kstdrcode" };

        // Dimension Names List
		private readonly List<string> _DimensionsNames = new List<string>
		                                                    {
		                                                        "Kostenplaats",
		                                                        "Kostendrager"
		                                                    };

        /// <summary>
        /// List of Dimension names
        /// </summary>
        public override IList<string> DimensionNames
        {
            // AsReadOnly wraps the private list, so callers can read the two names but cannot add,
            // remove or replace them.
            get { return _DimensionsNames.AsReadOnly(); }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="connection">the connection to the database</param>
        /// <param name="id">the iMuis company identifier</param>
        public iMuisCompany(IConnection connection, string id)
        {
            ID = id;
            Connection = connection;
            // ReadPeriodTable appends to this list and never clears it, so it must exist before
            // the first read.
            Periods = new List<Period>();
        }

        public override ICompanyReader Import(ISelection selection, ImportProgressCallback progressCallback)
        {
            // The reader gets only the selection and the callback, not this company instance.
            return new iMuisCompanyReader(selection, progressCallback);
        }

        /// <summary>
        /// Retrieves the period table from the database
        /// </summary>        
	    public override void ReadPeriodTable()
	    {
            // Each call opens its own SqlConnection built from the stored connection string, and
            // the using block disposes it even if the query throws.
            using (var connection = new SqlConnection(Connection.ConnectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    // The timeout is in seconds, so a slow perdat query may run for up to 20
                    // minutes before failing.
                    command.CommandTimeout = 1200;
                    // The ORDER BY puts the earliest year and period first, and the
                    // opening-balance date below relies on that by reading Periods[0].
                    command.CommandText = string.Format(@"SELECT bkjrcode as FinancialYear,
                                                         per_fin as Financialperiod,
                                                         eddatum as DateEnd,
                                                         bgdatum as DateBegin
                                                    FROM perdat
                                                    ORDER BY bkjrcode, per_fin");
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Every row becomes a Monthly period with an empty description, and a
                            // null date or number in a row makes Convert throw and abort the read.
                            var item = new Period {Type = PeriodType.Monthly,
                                                   Description = string.Empty,
                                                   DateBegin = Convert.ToDateTime(reader["DateBegin"]),
                                                   DateEnd = Convert.ToDateTime(reader["DateEnd"]),
                                                   FinancialYear = Convert.ToInt32(reader["FinancialYear"]),
                                                   FinancialPeriod = Convert.ToInt32(reader["FinancialPeriod"])};
                            Periods.Add(item);
                        }
                    }
                }
                connection.Close();

                // With no periods, the values come from the clock: run in March, the actual period
                // is 3, the actual year is the current year, the opening balance is January 1 and
                // AP/AR is today.
                if (Periods.Count < 1)
                {
                    ActualFinancialPeriod = DateTime.Now.Month;
                    ActualFinancialYear = DateTime.Now.Year;

                    DateOpenBalance = new DateTime(DateTime.Now.Year, 1, 1);
                    DateAPAR = DateTime.Now.Date;
                }

                //Monthly periods or at leasst something
                if (Periods.Count > 0)
                {
                    // These start values are only placeholders, so the first period replaces all
                    // three of them.
                    int lowFinancialYear = 9999;
                    int highFinancialYear = -1;
                    int highFinancialPeriod = -1;

                    //The onpening balance mutation
                    DateOpenBalance = Periods[0].DateBegin;

                    // Dates are set from the highest period of the highest financial year, so
                    // DateAPAR ends as the end date of that period.
                    for (int i = 0; i < Periods.Count; i++)
                    {
                        //Zoek low financial year
                        if (Periods[i].FinancialYear < lowFinancialYear)
                        {
                            lowFinancialYear = Periods[i].FinancialYear;
                        }

                        //Zoek high financial year
                        if (Periods[i].FinancialYear > highFinancialYear)
                        {
                            highFinancialYear = Periods[i].FinancialYear;
                            // A new highest year restarts the period search, so a lower year's
                            // period 12 cannot outrank the new year's period 1.
                            highFinancialPeriod = -1;
                        }

                        //Zoek high financial period in actual finanial year
                        if ((Periods[i].FinancialYear == highFinancialYear) && Periods[i].FinancialPeriod > highFinancialPeriod)
                        {
                            // Example: rows for year 2020 periods 1 to 12 and year 2021 periods 1
                            // to 3 end with year 2021, period 3 and DateAPAR set to the end of
                            // 2021 period 3.
                            DateAPAR = Periods[i].DateEnd;
                            highFinancialPeriod = Periods[i].FinancialPeriod;
                        }
                    }

                    ActualFinancialPeriod = highFinancialPeriod;
                    ActualFinancialYear = highFinancialYear;

                    // Low and high year span every loaded period and are kept apart from the
                    // actual period fields set just above.
                    HighFinancialYear = highFinancialYear;
                    LowFinancialYear = lowFinancialYear;
                }
            }
        }
    }
}
