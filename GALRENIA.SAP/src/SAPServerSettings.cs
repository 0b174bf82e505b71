/*
 * Reads lookup data from an SAP server for one connection: the latest work-process runtime limit,
 * the map from ISO codes to internal language codes, and, for the new-GL connector only, ledgers
 * and financial statement versions. GetServerSettings opens its own R3Connection from the
 * SAPConnection's properties. The internal code found for the session language then filters the
 * ledger and statement-version name tables. Every dictionary compares keys case-insensitively;
 * Plant is filled later by SAPPlantList.
 */
using ERPConnect;
using ERPConnect.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using TALDAVIA.Base;

namespace TALDAVIA.DC
{
    public class SAPServerSettings
	{
        public readonly Dictionary<string, string> DocumentType = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, string> Language = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, string> Ledger = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, string> Ledger881 = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        
        public readonly Dictionary<string, string> FinancialStatementVersion = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, string> Plant = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Stays empty when TPFET has no row for the runtime parameter.
        /// </summary>
        public string timeoutValue = string.Empty;

        public static SAPServerSettings GetServerSettings(SAPConnection sc)
		{
            var route = sc.Router + sc.HostName;
            var ss = new SAPServerSettings();
            using (var connection = new R3Connection(route, sc.System, sc.UserName, sc.Password, sc.ISOLanguage, sc.Client))
			{

				connection.Open();
				
				#region Timeout
				ReadTable Timeout = new ReadTable(connection) { TableName = "TPFET" };
				Timeout.AddField("PFNAME");
				    Timeout.AddField("VERSNR");
				    Timeout.AddField("PARNAME");
				    Timeout.AddField("PVALUE");

				    Timeout.AddCriteria("PARNAME EQ " + SAPUtil.SingleQuotes("rdisp/max_wprun_time"));
                int max =-1;
                string value = string.Empty;
			    // Run.
			    Timeout.Run();

				// Keeps the value from the row with the highest VERSNR: rows with VERSNR 1 and 3
				// give the value from 3. On a tie the first row wins because the comparison is
				// strict, and starting max at -1 lets a version 0 row count.
				foreach (DataRow row in Timeout.Result.Rows)
				{
                    int versMAx = SAPUtil.GetInteger(row["VERSNR"]);
                    if (versMAx > max)
                    {
                        max = versMAx;
                        value = SAPUtil.GetString(row["PVALUE"]);
                    }
                   

                }

                ss.timeoutValue = value;
                #endregion //Timeout
                #region Language
                ReadTable retrieve = new ReadTable(connection) { TableName = "T002" };
	    retrieve.AddField("LAISO");
	    retrieve.AddField("SPRAS");
	    // Run.
	    retrieve.Run();

	    foreach (DataRow row in retrieve.Result.Rows)
	    {
		    string lang = SAPUtil.GetString(row["LAISO"]);
		    string specialLang = SAPUtil.GetString(row["SPRAS"]);
		    // Add throws when an ISO code repeats, compared case-insensitively.
		    ss.Language.Add(lang, specialLang);
	    }

	    string valueL = string.Empty;
	    try
	    {
		    // The indexer throws when the session language is missing from T002, and that becomes
		    // a ConnectorException; the quoted internal code is kept for the name-table filters
		    // below.
		    valueL = SAPUtil.SingleQuotes(ss.Language[sc.ISOLanguage]);
	    }
	    catch (Exception)
	    {
		    throw new ConnectorException("Language (ISO) '" + sc.ISOLanguage + "' not available.");
	    }
	    #endregion //Language
	    #region New GL
	    // Only the new-GL connector reads ledgers and statement versions; for any other connector
	    // these dictionaries stay empty.
	    if (sc.Connector is SAPConnectorECC)
					{

						#region Ledger (881)
						ReadTable l881 = new ReadTable(connection) { TableName = "T881" };
	    l881.AddField("RLDNR");
	    l881.AddCriteria(" FIX EQ " + SAPUtil.SingleQuotes("X"));
	    l881.AddCriteria(" AND GLFLEX EQ " + SAPUtil.SingleQuotes("1"));
	    l881.AddCriteria(" AND DEPLD EQ " + SAPUtil.SingleQuotes(" "));
	    // Run.
	    l881.Run();

// L1 and L2 are always present with fixed descriptions, and each T881 ledger is then added with
// its code as its description; Add throws if T881 returns one of those two codes again.
ss.Ledger881.Add("L1", "Local GAAP");
ss.Ledger881.Add("L2", "Local tax GAAP");
	    foreach (DataRow row in l881.Result.Rows)
	    {

		    string ledgerId = SAPUtil.GetString(row["RLDNR"]);
		    ss.Ledger881.Add(ledgerId, ledgerId);
	    }
	    #endregion //Ledger (881)
	    #region Ledger Name (T881T)
	    ReadTable l881t = new ReadTable(connection) { TableName = "T881T" };
	    l881t.AddField("RLDNR");
	    l881t.AddField("NAME");
	    // Ledger names are read only in the session's language, so a ledger with no text in that
	    // language is absent from Ledger.
	    l881t.AddCriteria("LANGU EQ " + valueL);
	    // Run.
	    l881t.Run();

	    foreach (DataRow row in l881t.Result.Rows)
	    {
		    string name = SAPUtil.GetString(row["NAME"]);
		    string code = SAPUtil.GetString(row["RLDNR"]);
		    ss.Ledger.Add(code, name);
	    }
	    #endregion
	    #region Financial Version (EL Only) (T011T)
	    ReadTable fst = new ReadTable(connection) { TableName = "T011T" };
	    fst.AddField("VERSN");
	    fst.AddField("VSTXT");
	    fst.AddCriteria("SPRAS EQ" + valueL);
	    // Run.
	    fst.Run();

	    foreach (DataRow row in fst.Result.Rows)
	    {
		    string version = SAPUtil.GetString(row["VERSN"]);
		    string st = SAPUtil.GetString(row["VSTXT"]);
		    ss.FinancialStatementVersion.Add(version, st);
	    }
	    #endregion //Financial Version (EL Only) (T011T)
    }
    #endregion //New GL
}
return ss;
		}
	}
}
