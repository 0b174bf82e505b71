/*
 * Models one company in a bookkeeping SQL Server database: it names four dimensions with their
 * matching column expressions, hands imports to a separate reader, and fills its Periods list from
 * the perdat table. ReadPeriodTable appends one monthly Period per row and then derives the
 * opening-balance date, the latest year and period, and that period's end date. When there are no
 * periods, it falls back to values based on today's date. The constructor must run first, because
 * it creates the Periods list that ReadPeriodTable appends to.
 */
using System;
using System.Collections.Generic;

using TALDAVIA.DC;

namespace TALDAVIA.DC
{
	public class Globe2003Company : Company
	{
		public override IList<string> DimensionNames { get { return _DimensionsNames.AsReadOnly(); } }
		private readonly List<string> _DimensionsNames = new List<string> { "Kostenplaats", "Kostendrager", "Modifier", "Modified" };
        /// <summary>
        /// Holds one more entry than DimensionNames, with a placeholder at index 0, which fits the
        /// 0..4 range below. The last entry is an SQL expression that turns sysmodified into a
        /// yyyymmdd integer: 15 March 2004 gives 15 + 3*100 + 2004*10000 = 20040315.
        /// </summary>
        public static readonly string[] _DimensionFieldName = new string[] { "<undefined>", "kstplcode", "kstdrcode", "sysmodifier", "DAY(sysmodified) + MONTH(sysmodified) * 100 + YEAR(sysmodified) * 10000" };
        public const int DimensionMinValue = 0;
        public const int DimensionMaxValue = 4;

        public Globe2003Company(IConnection connection, string id)
        {
            this.ID = id;
            this.Connection = connection;
            this.Periods = new List<Period>();
        }

        /// <summary>
        /// Only the selection and callback are passed on, so the reader gets nothing from this
        /// company object.
        /// </summary>
        public override ICompanyReader Import(ISelection selection, ImportProgressCallback progressCallback)
        {
            return new Globe2003CompanyReader(selection, progressCallback);
        }

        /// <summary>
        /// Rows are added to Periods, which is not cleared here, so a second call adds every row
        /// again.
        /// </summary>
        public override void ReadPeriodTable()
        {
            using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(this.Connection.ConnectionString))
            {
                connection.Open();
                using (System.Data.SqlClient.SqlCommand command = connection.CreateCommand())
                {
                    // CommandTimeout is in seconds, so this allows twenty minutes.
                    command.CommandTimeout = 1200;
                    // Sorting by year and then period puts the earliest period in Periods[0],
                    // which the opening-balance date below depends on.
                    command.CommandText = String.Format(
                        @"SELECT bkjrcode as FinancialYear,
                                                         per_fin as Financialperiod,
                                                         eddatum as DateEnd,
                                                         bgdatum as DateBegin
                                                    FROM perdat
                                                    ORDER BY bkjrcode, per_fin");

                    using (System.Data.SqlClient.SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Period period = new Period
                            {
                                Type = PeriodType.Month,
                                Description = String.Empty,
                                DateBegin = Convert.ToDateTime(reader["DateBegin"]),
                                DateEnd = Convert.ToDateTime(reader["DateEnd"]),
                                FinancialYear = Convert.ToInt32(reader["FinancialYear"]),
                                FinancialPeriod = Convert.ToInt32(reader["FinancialPeriod"])
                            };

                            Periods.Add(period);
                        }
                    }
                }

                //Get the Financial year and period for the actual month
                connection.Close();
                // With no periods, today's date supplies the current year, month and dates, while
                // HighFinancialYear and LowFinancialYear are left unchanged.
                if (Periods.Count < 1)
                {
                    ActualFinancialPeriod = DateTime.Now.Month;
                    ActualFinancialYear = DateTime.Now.Year;
                    DateOpenBalance = new DateTime(DateTime.Now.Year, 1, 1);
                    DateAPAR = DateTime.Now.Date;
                }

                if (Periods.Count > 0)
                {
                    // These start as sentinels, so the first row always replaces HighYear and
                    // HighPeriod.
                    Int32 LowYear = 9999, HighYear = -1, HighPeriod = -1;
                    DateOpenBalance = Periods[0].DateBegin;

                    for (Int32 i = 0; i < Periods.Count; i++)
                    {
                        if (Periods[i].FinancialYear < LowYear)
                        {
                            LowYear = Periods[i].FinancialYear;
                        }

                        if (Periods[i].FinancialYear > HighYear)
                        {
                            HighYear = Periods[i].FinancialYear;
                            // A new highest year clears HighPeriod, so that year's first period
                            // always wins the check below.
                            HighPeriod = -1;
                        }

                        // This keeps the end date of the highest period in the highest year.
                        if ((Periods[i].FinancialYear == HighYear) && (Periods[i].FinancialPeriod > HighPeriod))
                        {
                            // For example, rows (2003,12), (2004,1) and (2004,2) leave HighYear
                            // 2004, HighPeriod 2, and DateAPAR at the end of 2004/2.
                            DateAPAR = Periods[i].DateEnd;
                            HighPeriod = Periods[i].FinancialPeriod;
                        }
                    }

                    ActualFinancialPeriod = HighPeriod;
                    ActualFinancialYear = HighYear;
                    HighFinancialYear = HighYear;
                    LowFinancialYear = LowYear;
                }
            }
        }
	}
}
