using System;
using System.Collections.Generic;
using System.Data.Odbc;

namespace TALDAVIA.DC
{
    /// <summary>
    /// The companies registered in AccountView's system tables, read from company.dbf beside the
    /// chosen sys_vfp.dbc through the connection's own ODBC connection string.
    /// </summary>
    public class AccountviewCompanyList : ObjectList<AccountviewCompanyProxy>, IParameter
    {
        void IParameter.Refresh(object arg)
        {
            // Any other argument leaves the current list untouched.
            if (!(arg is AccountviewConnection))
                return;

            AccountviewConnection connection = arg as AccountviewConnection;
            List<AccountviewCompany> companies = new List<AccountviewCompany>();

            try
            {
                using (OdbcConnection con = new OdbcConnection(connection.ConnectionString))
                {
                    con.Open();

                    using (OdbcCommand cmd = con.CreateCommand())
                    {
                        cmd.CommandTimeout = 1200;
                        cmd.CommandText =
                            @"SELECT comp_id    AS Id,
                                     comp_name  AS Name,
                                     comp_dir   AS Location
                                FROM company.dbf";

                        using (OdbcDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                // FoxPro pads character fields, hence the trims.
                                AccountviewCompany company = new AccountviewCompany(connection, Convert.ToString(rdr["Id"]).Trim());
                                company.Description = Convert.ToString(rdr["Name"]).Trim();
                                company.Location = Convert.ToString(rdr["Location"]).Trim();
                                companies.Add(company);
                            }
                        }
                    }
                }
            }
            catch (OdbcException oex)
            {
                // The driver's own message (no driver, no system table, ...) reaches the user.
                throw new ConnectorException(oex.Message, oex);
            }

            // Replaced only after every row has been read, so a failure keeps the previous list.
            _list.Clear();
            foreach (AccountviewCompany company in companies)
            {
                _list.Add(new AccountviewCompanyProxy(company));
            }
        }
    }
}
