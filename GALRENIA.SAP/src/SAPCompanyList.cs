/*
 * Builds the list of SAP company codes offered for selection when refreshed with an SAPConnection.
 * Refresh loads companies in one of two ways: from configured parameters, which gives a single
 * company, or by reading table T001 over an ERPConnect session, which gives one company per row.
 * The loaded SAPCompany objects are cached in _companies, keyed by the connection's client. The
 * visible list holds SAPCompanyProxy wrappers around those same objects. A later Refresh with the
 * same client reuses the cache, and only rebuilds the proxies when the list has been emptied.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.OleDb;
using System.Data;

using ERPConnect;
using ERPConnect.Utils;


namespace TALDAVIA.DC
{
    public class SAPCompanyList : ObjectList<SAPCompanyProxy>, IParameter
    {
        /// <summary>
        /// Companies cached for the client held in saveMandant; null until the first load.
        /// </summary>
        private List<SAPCompany> _companies;
        /// <summary>
        /// Client the cache was built for; compared with connection.Client to decide whether SAP
        /// must be read again.
        /// </summary>
        private string saveMandant = string.Empty;

        void IParameter.Refresh(object arg)
        {
            if (arg is SAPConnection)
            {
                SAPConnection connection = arg as SAPConnection;

                // Server settings are fetched only when a host name is set and no Settings object
                // exists yet; an existing one is kept as is.
                if (!string.IsNullOrEmpty(connection.HostName))
                {
                    if (connection.Settings == null)
                    {
                        connection.Settings = SAPServerSettings.GetServerSettings(connection);
                    }
                }

                // Reloads on first use or when the client changed, e.g. a cache built for client
                // 100 while the connection now points at client 200.
                if((_companies == null) || (connection.Client != saveMandant))
                {
                    _companies = new List<SAPCompany>();
                    // The cache key is cleared before loading and stored only after loading
                    // succeeds, so a failed load is retried on the next call.
                    saveMandant = null;

                    try
                    {
                        // Parameter mode builds one company without contacting SAP; PERIV and
                        // CountryCode keep the empty defaults set by the SAPCompany constructor.
                        if (Common.Configuration.SAPCompanyParametersEnabled)
                        {
                            IEnumerable<IParameter> parameters = connection.Parameters;
                            string id = Parameter.Find(parameters, "company_code").ValueString;
                            string description = Parameter.Find(parameters, "company_description").ValueString;
                            string location = Parameter.Find(parameters, "company_location").ValueString;
                            string ledgertype = Parameter.Find(parameters, "company_ledgertype").ValueString;
                            string currencycode = Parameter.Find(parameters, "company_currencycode").ValueString;
                            string currentMaterialYear = Parameter.Find(parameters, "company_currentmaterialyear").ValueString;
                            string currentMaterialPeriod = Parameter.Find(parameters, "company_currentmaterialperiod").ValueString;
                            string valuationAreaType = Parameter.Find(parameters, "company_valuationareatype").ValueString;
                            int nCurrentMaterialYear;
                            int nCurrentMaterialPeriod;
                            
                            // An unparseable or empty year falls back to the current calendar
                            // year.
                            if (!int.TryParse(currentMaterialYear, out nCurrentMaterialYear))
                            {
                                DateTime now = DateTime.Now;
                                nCurrentMaterialYear = now.Year;
                            }

                            // An unparseable or empty period falls back to period 1.
                            if (!int.TryParse(currentMaterialPeriod, out nCurrentMaterialPeriod))
                            {
                                nCurrentMaterialPeriod = 1;
                            }

                            SAPCompany company = new SAPCompany(connection)
                            {
                                ID = id,
                                Description = description,
                                Location = location,
                                LedgerType = ledgertype,
                                CurrencyCode = currencycode,
                                CurrentMaterialYear = nCurrentMaterialYear,
                                CurrentMaterialPeriod = nCurrentMaterialPeriod,
                                ValuationAreaType = valuationAreaType,
                            };

                            _companies.Add(company);
                        }
                        else
                        {
                            // The session is disposed when this block ends, including when the
                            // read or the zero-row check throws.
                            using (R3Connection session = connection.Connect())
                            {
                                session.Open();

                                ReadTable read = new ReadTable(session);
                                read.TableName = "T001";
                                read.AddField("BUKRS"); // Company Code
                                read.AddField("BUTXT"); // Company Code Name
                                read.AddField("ORT01"); // Company City
                                read.AddField("PERIV"); // Fiscal year variant
                                read.AddField("LAND1"); // Country Key
                                read.AddField("KTOPL"); // Chart of accounts
                                read.AddField("WAERS"); // Currency
                                read.Run();

                                // An empty T001 result is treated as an error, not as an empty
                                // list; this InvalidOperationException is not an ERPException, so
                                // the catch below lets it through unwrapped.
                                if (read.Result.Rows.Count == 0)
                                {
                                    throw new InvalidOperationException("reading T001 produced 0 rows");
                                }

                                foreach (DataRow row in read.Result.Rows)
                                {
                                    // T001 supplies PERIV, country and currency here, while
                                    // CurrentMaterialYear and CurrentMaterialPeriod keep the
                                    // constructor's -1.
                                    SAPCompany company = new SAPCompany(connection)
                                    {
                                        ID = SAPUtil.GetString(row["BUKRS"]),
                                        Description = SAPUtil.GetString(row["BUTXT"]),
                                        Location = SAPUtil.GetString(row["ORT01"]),
                                        PERIV = SAPUtil.GetString(row["PERIV"]),
                                        CountryCode = SAPUtil.GetString(row["LAND1"]),
                                        LedgerType = SAPUtil.GetString(row["KTOPL"]),
                                        CurrencyCode = SAPUtil.GetString(row["WAERS"]),
                                    };

                                    _companies.Add(company);
                                }
                            }
                        }
                    }
                    catch (ERPConnect.ERPException ex)
                    {
                        // Only ERPConnect errors are wrapped as ConnectorException; any exception
                        // leaves saveMandant null, so the next call tries to load again.
                        throw new ConnectorException(ex.Message, ex, null, null);
                    }

                    // Reached only after a successful load, so from here the cache counts as built
                    // for this client.
                    saveMandant = connection.Client;

                    // The list is cleared first so that entries from a previous client are dropped
                    // before the new proxies are added.
                    _list.Clear();

                    foreach (SAPCompany company in _companies)
                    {
                        _list.Add(new SAPCompanyProxy(company));
                    }
                }
                else if (_list.Count == 0)
                {
                    // Same client but an emptied list: the proxies are recreated from the cached
                    // companies without another round trip to SAP.
                    _list.Clear();

                    foreach (SAPCompany company in _companies)
                    {
                        _list.Add(new SAPCompanyProxy(company));
                    }
                }
            }
            else
            {
                throw new InvalidOperationException("arg is not of type SAPConnection");
            }
        }
    }
}
