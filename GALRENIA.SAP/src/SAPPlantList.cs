/*
 * Fills the plant choices for the selected company when this list parameter is refreshed with an
 * SAPConnection. It reads the valuation-area setting from TCURM and the current material year and
 * period from MARV, and writes both onto the company. It then collects plants, either the company
 * itself or rows from T001K and T001W. Plants are gathered in connection.Settings.Plant, a
 * dictionary held by the connection, and copied into this list afterwards, so Settings must
 * already have been loaded by SAPConnector.Connect. ERPConnect failures are rethrown as
 * ConnectorException.
 */
using ERPConnect;
using ERPConnect.Utils;
using System.Data;
using TALDAVIA.Base;

namespace TALDAVIA.DC
{
    public class SAPPlantList : ObjectList<SAPPlant>, IParameter
    {
        void IParameter.Refresh(object arg)
        {
            // Any other argument type leaves the list unchanged.
            if (arg is SAPConnection)
            {
                var connection = arg as SAPConnection;
                // Clear lists.
                _list.Clear();
                // Both lists are cleared first so that a refresh replaces the previous plants
                // instead of adding to them.
                connection.Settings.Plant.Clear();

                string BWKRS_CUS = string.Empty;
                // Instantiate company.
                SAPCompany company = (Parameter.Find(connection.Parameters, "company").Value as ICompanyProxy).ToCompany() as SAPCompany;
                try
                {
                    using (var cs = connection.Connect())
                    {
                        cs.Open();
                        #region Valuation Area Type
                        ReadTable table = new ReadTable(cs) { TableName = "TCURM" };
                        table.AddField("BWKRS_CUS");
                        table.AddCriteria("MANDT EQ" + SAPUtil.SingleQuotes(cs.Client));
                        // Run.
                        table.Run();

                        // When several rows come back the last one wins; with no rows BWKRS_CUS
                        // stays empty and the plant-level branch below runs.
                        foreach (DataRow row in table.Result.Rows)
                        {
                            BWKRS_CUS = SAPUtil.GetString(row["BWKRS_CUS"]);
                        }

                        company.ValuationAreaType = BWKRS_CUS;
                        #endregion //Valuation Area Type

                        #region Current Material Year & Period

                        ReadTable CurMatPerRetrieve = new ReadTable(cs) { TableName = "MARV" };
                        CurMatPerRetrieve.AddField("LFGJA");
                        CurMatPerRetrieve.AddField("LFMON");
                        CurMatPerRetrieve.AddField("VMGJA");
                        CurMatPerRetrieve.AddField("VMMON");
                        CurMatPerRetrieve.AddCriteria("MANDT EQ" + SAPUtil.SingleQuotes(cs.Client));
                        CurMatPerRetrieve.AddCriteria(" AND BUKRS EQ" + SAPUtil.SingleQuotes(company.ID));

                        // Run.
                        CurMatPerRetrieve.Run();

                        // Only LFGJA and LFMON are used. The last matching row sets the company's
                        // current material year and period; with no rows the company keeps its
                        // previous values.
                        foreach (DataRow row in CurMatPerRetrieve.Result.Rows)
                        {
                            var yearLf = SAPUtil.GetInteger(row["LFGJA"]);
                            var periodLf = SAPUtil.GetInteger(row["LFMON"]);
                            company.CurrentMaterialYear = yearLf;
                            company.CurrentMaterialPeriod = periodLf;
                        }
                        #endregion //Current Material Year & Period

                        #region Plant 
                        // Setting 3 lists the company itself as the only plant, keyed by the
                        // company ID, and reads no plant table.
                        if (BWKRS_CUS == "3")
                        {
                            #region at company level
                            connection.Settings.Plant.Add(company.ID, company.Description);
                            #endregion //at company level
                        }
                        else
                        {
                            #region at plant level or valuation area level
                            ReadTable PlantRetrieve = new ReadTable(cs) { TableName = "T001K" };
                            PlantRetrieve.AddField("BWKEY");
                            PlantRetrieve.AddField("BUKRS");
                            PlantRetrieve.AddCriteria("MANDT EQ " + SAPUtil.SingleQuotes(cs.Client));
                            PlantRetrieve.AddCriteria(" AND BUKRS EQ " + SAPUtil.SingleQuotes(company.ID));
                            // Run.
                            PlantRetrieve.Run();

                            // One more table read for each T001K row, so the number of remote
                            // calls grows with the row count; type "2" reads only once.
                            foreach (DataRow row in PlantRetrieve.Result.Rows)
                            {
                                string valArea = SAPUtil.GetString(row["BWKEY"]);
                                string COCD = SAPUtil.GetString(row["BUKRS"]);

                                ReadTable PlantRetrieve2 = new ReadTable(cs) { TableName = "T001W" };
                                PlantRetrieve2.AddField("WERKS");
                                PlantRetrieve2.AddField("NAME1");
                                PlantRetrieve2.AddCriteria("MANDT EQ" + SAPUtil.SingleQuotes(cs.Client));
                                // Setting 2 selects T001W rows whose valuation area equals the
                                // company code; any other setting looks up the plant whose WERKS
                                // equals the T001K valuation area.
                                if (BWKRS_CUS == "2")
                                {
                                    #region at valuation area level
                                    PlantRetrieve2.AddCriteria(" AND BWKEY EQ" + SAPUtil.SingleQuotes(COCD));
                                    #endregion //at valuation area level
                                }
                                else
                                {
                                    PlantRetrieve2.AddCriteria(" AND WERKS EQ " + SAPUtil.SingleQuotes(valArea));
                                }
                                // Run.
                                PlantRetrieve2.Run();

                                foreach (DataRow row2 in PlantRetrieve2.Result.Rows)
                                {
                                    string plant = SAPUtil.GetString(row2["WERKS"]);
                                    string plantDesc = SAPUtil.GetString(row2["NAME1"]);
                                    // Add throws ArgumentException when a plant code is already
                                    // present, compared case-insensitively; that exception is not
                                    // an ERPException, so the catch below does not wrap it.
                                    connection.Settings.Plant.Add(plant, plantDesc);
                                }
                                // Type "2" gives the same query for every row, so one read is enough.
                                if (BWKRS_CUS == "2")
                                    break;
                            }

                            #endregion //at plant level or valuation area level
                        }
                        #endregion //Plant
                    }
                }
                catch (ERPException ex)
                {
                    // The ERPConnect exception is kept as the inner exception.
                    throw new ConnectorException(ex.Message, ex);
                }

                // Copying happens after the connection is closed, and the list order follows the
                // dictionary's enumeration order.
                foreach (var kvp in connection.Settings.Plant)
                {
                    var plant = new SAPPlant { ID = kvp.Key, Description = kvp.Value };

                    _list.Add(plant);
                }
                
            }
        }
    }
}
