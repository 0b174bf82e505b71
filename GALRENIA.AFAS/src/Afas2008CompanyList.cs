/*
 * Rebuilds the list of companies found on a SQL Server connection when Refresh receives an
 * IConnection. One connection serves every query: a probe checks that the database holds an object
 * named AfasKnSalRelation, each unit row becomes an Afas2008Company, and each company then gets
 * dimension codes from the five axis columns. Only after all reads finish is the list replaced by
 * proxies for the new companies. The private ReadPeriodTable appends a period table's rows to a
 * given company and needs an already open connection.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace TALDAVIA.DC
{
  public class Afas2008CompanyList : ObjectList<Afas2008CompanyProxy>, IParameter
  {
    void IParameter.Refresh(object arg)
    {
      // Any other argument, including null, leaves the list unchanged.
      if (arg is IConnection)
      {
        IConnection connection = arg as IConnection;
        if (string.IsNullOrEmpty(connection.HostName))
          return;  //zonder host geen geldige connectie.

        var getcompanynames = new List<Afas2008Company>();
        using (var con = new SqlConnection(connection.ConnectionString))
        {
          con.Open();
          using (SqlCommand com = con.CreateCommand())
          {
            com.CommandTimeout = 1200;
            // A null database name becomes empty, and doubling "]" keeps the name a single
            // bracketed identifier.
            com.CommandText =
              "SELECT 1 FROM [" + (connection.Database ?? "").Replace("]", "]]") + "].dbo.sysobjects " +
                                  "WHERE name='AfasKnSalRelation'";
            object value = com.ExecuteScalar();
            // With no match ExecuteScalar returns null, no companies are read and the list ends up
            // cleared.
            if (value != null && value.ToString() == "1")
            {
              using (SqlCommand c = con.CreateCommand())
              {
                c.CommandTimeout = 1200;
                c.CommandText = "SELECT * FROM afasknunit";
                SqlDataReader sdr = c.ExecuteReader();
                while (sdr.Read())
                {
                  // Location is the database name, so every company from this connection shares
                  // it.
                  Afas2008Company company = new Afas2008Company(connection, Convert.ToString(sdr["afasknunitid"]));
                  company.ID = Convert.ToString(sdr["afasknunitid"]);
                  company.Description = Convert.ToString(sdr["AfasKnUnitName"]);
                  company.Location = connection.Database;
                  getcompanynames.Add(company);
                }
                sdr.Close();
              }
            }
          }

          // The axis query has no company filter, so every company receives the same codes. The
          // union yields up to five rows per AfasFiSystemPar row, one per axis in axis order.
          for (int aantal = 0; aantal < getcompanynames.Count; aantal++)
          {
            using (SqlCommand com = con.CreateCommand())
            {
              com.CommandTimeout = 1200;
              com.CommandText = string.Format(
              @"
      SELECT 
			                AfasFiAxis01			AS Code
	                        FROM	
			                AfasFiSystemPar
                        UNION ALL
	                        SELECT 
			                AfasFiAxis02			AS Code
	                        FROM	
			                AfasFiSystemPar
                        UNION ALL
	                        SELECT 
			                AfasFiAxis03			AS Code
	                        FROM	
			                AfasFiSystemPar
                        UNION ALL
	                        SELECT 
			                AfasFiAxis04			AS Code
	                        FROM	
			                AfasFiSystemPar
                        UNION ALL
	                        SELECT 
			                AfasFiAxis05			AS Code
	                        FROM	
			                AfasFiSystemPar");
              using (SqlDataReader sdr = com.ExecuteReader())
              {
                while (sdr.Read())
                {
                  // Null axes are skipped, so list positions match axis numbers only while no
                  // earlier axis is null; DimensionNames returns the company's own list, emptied
                  // by its constructor.
                  if (!System.DBNull.Value.Equals(sdr["Code"]))
                    getcompanynames[aantal].DimensionNames.Add(Convert.ToString(sdr["Code"]));
                }
              }
            }
          }
          con.Close();
        }

        // An exception in any earlier query escapes before this point, leaving the previous
        // entries in place.
        _list.Clear();
        foreach (var company in getcompanynames)
        {
          _list.Add(new Afas2008CompanyProxy(company));
        }
      }
    }

    /// <summary>
    /// Uses the same row mapping as Afas2008Company.ReadPeriodTable but neither opens nor closes
    /// the connection, and appends to the given company's Periods.
    /// </summary>
    private void ReadPeriodTable(SqlConnection con, int periodTableNumber, Company company)
    {
      using (SqlCommand com = con.CreateCommand())
      {
        com.CommandTimeout = 1200;
        // periodTableNumber is an int, so only digits reach the SQL text.
        com.CommandText = string.Format(@"SELECT * FROM AfasKnPeriodTableRow  WHERE AfasKnPeriodtableId = {0}", periodTableNumber.ToString());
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
            company.Periods.Add(period);
          }
        }
      }
    }
  }
}
