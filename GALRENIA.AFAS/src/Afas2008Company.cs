/*
 * Loads one company's financial period table from SQL Server and derives from it the current
 * financial period and year, the year range, the opening-balance date and the AP/AR date.
 * ReadPeriodTable first looks up which period table the unit uses, then loads that table's rows
 * into Periods, then scans them; with no rows it falls back to the system clock. The per-instance
 * dimension name list starts empty and is filled by Afas2008CompanyList. Import only builds a
 * reader from its arguments.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace TALDAVIA.DC
{
  public class Afas2008Company : Company
  {
    public const int DimensionMinValue = 0;
    /// <summary>
    /// DimensionMaxValue sizes _DimensionFieldName to six entries, so dimension numbers 1 to 5
    /// index it directly.
    /// </summary>
    public const int DimensionMaxValue = 5;
    public override IList<string> DimensionNames { get { return _DimensionsNamesList; } }

    /// <summary>
    /// The constructor replaces this initialized list with an empty one, so these five placeholder
    /// names never survive construction.
    /// </summary>
    public List<string> _DimensionsNamesList = new List<string>(new string[] 
    { 
      "DimensionsName1", "DimensionsName2", "DimensionsName3", "DimensionsName4", "DimensionsName5" 
    });

    #region Constructor
    public Afas2008Company(IConnection connection, string id)
    {
      ID = id;
      Connection = connection;
      Periods = new List<Period>();
      _DimensionsNamesList = new List<string>();
    }
    #endregion

    #region Public methods
    /// <summary>
    /// The reader gets only the selection and callback, not this company, and each call builds a
    /// new one.
    /// </summary>
    public override ICompanyReader Import(ISelection selection, ImportProgressCallback progressCallback)
    {
      return new Afas2008CompanyReader(selection, progressCallback);
    }

    public override void ReadPeriodTable()
    {
      using (SqlConnection con = new SqlConnection(Connection.ConnectionString))
      {
        con.Open();
        using (SqlCommand com = con.CreateCommand())
        {
          com.CommandTimeout = 1200;
          com.CommandText = @"SELECT AfasFiPeriodType as PeriodType
                                      FROM AfasFiUnitPar
                                      WHERE AfasFiUnitId = @unitId";
          // A null ID is sent as DBNull, and under default ANSI_NULLS settings "= NULL" matches no
          // row, so periodType stays -1.
          com.Parameters.AddWithValue("@unitId", (object)ID ?? DBNull.Value);
          // -1 marks "no parameter row found" and causes the period query to be skipped.
          int periodType = -1;
          using (SqlDataReader sdr = com.ExecuteReader())
          {
            // If several rows match, the last one read wins.
            while (sdr.Read())
            {
              periodType = Convert.ToInt16(sdr["PeriodType"]);
            }
          }
          if (periodType != -1)
          {
            // periodType is an int, so the formatted text only ever holds digits; the @unitId
            // parameter stays attached but this text does not use it.
            com.CommandText =
              string.Format(@"SELECT * FROM AfasKnPeriodTableRow  WHERE AfasKnPeriodtableId = {0}", periodType.ToString());
            using (SqlDataReader sdr = com.ExecuteReader())
            {
              while (sdr.Read())
              {
                Period period = new Period();
                period.Type = PeriodType.Financial;
                period.FinancialPeriod = Convert.ToInt32(sdr["AfasKnPeriodSeqNo"]);
                period.FinancialYear = Convert.ToInt32(sdr["AfasKnYear"]);
                period.Description = Convert.ToString(sdr["AfasKnDescription"]);
                period.DateBegin = Convert.ToDateTime(sdr["AfasKnDateBegin"]);
                period.DateEnd = Convert.ToDateTime(sdr["AfasKnDateEnd"]);
                // Periods is appended to without being cleared, so each call adds to whatever is
                // already there.
                Periods.Add(period);
              }
            }
          }
        }
        // Clock fallback: a run in month 3 gives period 3, the current year, an opening balance of
        // January 1 and an AP/AR date of today; HighFinancialYear and LowFinancialYear are left
        // unset here.
        if (Periods.Count < 1)
        {
          ActualFinancialPeriod = DateTime.Now.Month;
          ActualFinancialYear = DateTime.Now.Year;
          DateOpenBalance = new DateTime(DateTime.Now.Year, 1, 1);
          DateAPAR = DateTime.Now.Date;
        }
        if (Periods.Count > 0)
        {
          // The start values make the first row replace both bounds.
          int lowfinyear = Int32.MaxValue;
          int highfinyear = -1;
          int highfinperiod = -1;
          // The query has no ORDER BY, so this is the first row as returned, not necessarily the
          // earliest.
          DateOpenBalance = Periods[0].DateBegin;
          for (int i = 0; i < Periods.Count; i++)
          {
            if (Periods[i].FinancialYear < lowfinyear)
              lowfinyear = Periods[i].FinancialYear;
            if (Periods[i].FinancialYear > highfinyear)
            {
              highfinyear = Periods[i].FinancialYear;
              highfinperiod = -1;
            }
            // The current period is the highest period within the highest financial year seen
            // so far; a higher year restarts the search.
            if ((Periods[i].FinancialYear == highfinyear) && (Periods[i].FinancialPeriod > highfinperiod))
            {
              // Example: rows read as (year 1, period 12), (year 2, period 1), (year 2, period 3),
              // (year 2, period 2) end with period 3 of year 2, and DateAPAR is that row's end
              // date.
              DateAPAR = Periods[i].DateEnd;
              highfinperiod = Periods[i].FinancialPeriod;
            }
          }
          // The period is the highest period of the highest financial year.
          ActualFinancialPeriod = highfinperiod;
          ActualFinancialYear = highfinyear;
          HighFinancialYear = highfinyear;
          LowFinancialYear = lowfinyear;
        }
        con.Close();
      }
    }
    #endregion

    public static List<string> _DimensionsNames = new List<string>(new string[] 
    {
      "DimensionsName1", "DimensionsName2", "DimensionsName3", "DimensionsName4", "DimensionsName5" 
    });

    /// <summary>
    /// Index 0 is a placeholder so dimension numbers need no offset; each entry names a column
    /// under the alias "dim".
    /// </summary>
    public static readonly string[] _DimensionFieldName = new string[DimensionMaxValue + 1] 
    { 
      "<undefined>" , "dim.AfasFiDimCodeAx1", "dim.AfasFiDimCodeAx2", "dim.AfasFiDimCodeAx3", "dim.AfasFiDimCodeAx4", "dim.AfasFiDimCodeAx5" 
    };
  }
}
