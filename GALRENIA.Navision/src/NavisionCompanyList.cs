/*
 * Builds the list of Navision companies in a SQL Server database reached through an IConnection,
 * and fills each company's description, location, accounting periods, fiscal-year figures and
 * dimension codes. Refresh first resolves several system table names through GetTableNames. It
 * then reads the database's invalid identifier characters into the shared static
 * IllegalCharachterList, which ReplaceIllegalCharacters uses to turn each company name into the
 * prefix of that company's tables. Every query goes through NavisionDatabaseOperations, so
 * connection, command and per-row conversion failures all surface as NavisionException. The list
 * is given the new company proxies only after every company has been read.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.Runtime;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Provides list of Navision Companies. Stores extra information in <see cref="TableNames"/>.
    /// </summary> 
    public class NavisionCompanyList :
         ObjectList<NavisionCompanyProxy>,
         IParameter
    {
        /// <summary>
        /// Hold company information.
        /// </summary>
        public class NavDBTableNames
        {
            /// <summary>
            /// Nav [User] table name.
            /// </summary>
            public string User { get; set; }
            /// <summary>
            /// Nav [User Group User] table name.
            /// </summary>
            public string UserGroupUser { get; set; }
            /// <summary>
            /// Nav [User Role] table name.
            /// </summary>
            public string UserRole { get; set; }
            /// <summary>
            /// Nav [User Group Right] table name.
            /// </summary>
            public string UserGroupRight { get; set; }
            /// <summary>
            /// Nav [Company] table name.
            /// </summary>
            public string Company { get; set; }
        }

        /// <summary>
        /// Characters that are not allowed in identifiers.
        /// </summary>
        public static List<string> IllegalCharachterList = new List<string>();


        /// <summary>
        /// Store actual names in Navision of important tables in <see cref="TableNames"/>.
        /// </summary> 
        public NavDBTableNames TableNames;

        /// <summary>
        /// Refresh Navision company list from a connection.
        /// See <see cref="IParameter.Refresh(object)"/>.
        /// </summary>
        /// <param name="arg">Is actually a NavisionConnection. Providing connection parameters needed internally.</param>
        void IParameter.Refresh(object arg)
        {
            // An argument that is not an IConnection is ignored, and the current list and
            // TableNames stay as they are.
            if (arg is IConnection)
            {
                IConnection navCon = arg as IConnection;
                string connectionString = navCon.ConnectionString;
                // With no host name the method returns before any query and keeps the earlier
                // list. This check runs before the connection-string test, so a missing host with
                // a null connection string does not throw.
                if (string.IsNullOrEmpty(navCon.HostName))
                {
                    return;
                }
                // Only a null connection string is rejected here; an empty one passes this check.
                if (connectionString == null)
                {
                    throw new NavisionException(
                            GALRENIA.Navision.Properties.Resources.MSG_ERROR_CASTING_CONNECTION,
                            GALRENIA.Navision.Properties.Resources.EXCEPTION_ID_COMPANY_READER,
                            "Connection string empty"
                        ); ;
                }

                // GetTableNames opens and closes its own connection, so TableNames is already
                // replaced even if a later query in this method throws.
                TableNames = this.GetTableNames(navCon);

                List<NavisionCompany> cpList = new List<NavisionCompany>();
                using (SqlConnection sqlCon = new SqlConnection(navCon.ConnectionString))
                {
                    NavisionDatabaseOperations.Open(sqlCon);

                    SqlCommand cmd = NavisionDatabaseOperations.CreateCommand(sqlCon);
                    // CommandTimeout is in seconds, so each query in this method may run for up to
                    // 20 minutes.
                    cmd.CommandTimeout = 1200;
                    cmd.CommandText = @"  SELECT
                                    invalididentifierchars      AS IllegalCharacters
                                FROM
                                    [$ndo$dbproperty]
                                WHERE
                                    convertidentifiers = 1";
                    // Only rows with identifier conversion switched on are returned. With none, no
                    // characters are added, and company names are changed only by quote and
                    // bracket escaping.
                    SqlDataReader rdr = NavisionDatabaseOperations.ExecuteReader(cmd);
                    while (rdr.Read())
                    {
                        try
                        {
                            // Each character becomes its own one-character entry, so "./" adds "."
                            // and "/". A NULL column converts to an empty string and adds nothing.
                            // This method appends to the static list and never clears it.
                            string invalidChars = Convert.ToString(rdr["IllegalCharacters"]);
                            for (int i = 0; i < invalidChars.Length; i++)
                            {
                                IllegalCharachterList.Add(invalidChars.Substring(i, 1));
                            }
                        }
                        catch (NavisionException)
                        {
                            // A NavisionException passes through unchanged. Any other failure
                            // while reading the field is wrapped with the query text as info; its
                            // ID becomes the SQL error number when the cause is a SqlException,
                            // and "Common" otherwise.
                            throw;
                        }
                        catch (Exception ex)
                        {
                            throw new NavisionException(
                                GALRENIA.Navision.Properties.Resources.MSG_GET_FIELD_ERROR,
                                ex,
                                cmd.CommandText);
                        }
                    }
                    // The reader is disposed before the next command runs, because a connection
                    // without multiple active result sets allows only one open reader at a time.
                    rdr.Dispose();
                    cmd.Dispose();
                    
                    SqlCommand cmd1 = NavisionDatabaseOperations.CreateCommand(sqlCon);
                    cmd1.CommandTimeout = 1200;
                    cmd1.CommandText = @"SELECT 
                                                Name 
                                            FROM 
                                                [Company]";
                    // Each row of the Company table becomes one NavisionCompany whose ID is the
                    // raw name. Its constructor starts it with empty period and dimension lists,
                    // which the loop below fills.
                    SqlDataReader rdr1 = NavisionDatabaseOperations.ExecuteReader(cmd1);

                    while (rdr1.Read())
                    {
                        try
                        {
                            cpList.Add(new NavisionCompany(
                               navCon,
                               Convert.ToString(rdr1["Name"])
                               ));
                        }
                        catch (NavisionException)
                        {
                            throw;
                        }
                        catch (Exception ex)
                        {
                            throw new NavisionException(
                                GALRENIA.Navision.Properties.Resources.MSG_GET_FIELD_ERROR,
                                ex,
                                cmd1.CommandText);
                        }
                    }
                    rdr1.Dispose();
                    cmd1.Dispose();

                    // For each company, three queries run in order on the shared connection:
                    // company information, accounting periods and dimension codes. The fiscal-year
                    // figures are computed between the second and third query.
                    for (int i = 0; i < cpList.Count; i++)
                    {
                        // Holds each period's New Fiscal Year flag at the same index as the period
                        // in Periods, so the calculation below can read both by position.
                        List<bool> bNewFiscalYear = new List<bool>();

                        //
                        // Information 
                        //

                        SqlCommand cmd2 = NavisionDatabaseOperations.CreateCommand(sqlCon);
                        cmd2.CommandTimeout = 1200;
                        // The company name becomes the table prefix after
                        // ReplaceIllegalCharacters. With "." in the illegal list, company "A.B" is
                        // queried as [A_B$Company Information], and a "]" in the name is doubled
                        // so the bracketed name stays intact.
                        cmd2.CommandText = string.Format(
                                                    @"SELECT
                                                                    Name,
                                                                    City 
                                                                FROM 
                                                                    [{0}$Company Information]",
                                                    ReplaceIllegalCharacters(cpList[i].ID));
                        SqlDataReader rdr2 = NavisionDatabaseOperations.ExecuteReader(cmd2);

                        // Only the first row is read. If the table is empty, Description and
                        // Location keep their unset values.
                        if (rdr2.Read())
                        {
                            try
                            {
                                cpList[i].Description = Convert.ToString(rdr2["Name"]);
                                cpList[i].Location = Convert.ToString(rdr2["City"]);
                            }
                            catch (NavisionException)
                            {
                                throw;
                            }
                            catch (Exception ex)
                            {
                                throw new NavisionException(
                                    GALRENIA.Navision.Properties.Resources.MSG_GET_FIELD_ERROR,
                                    ex,
                                    cmd2.CommandText);
                            }
                        }
                        rdr2.Dispose();
                        cmd2.Dispose();

                        //
                        // Period
                        // 
                        SqlCommand cmd3 = NavisionDatabaseOperations.CreateCommand(sqlCon);
                        cmd3.CommandTimeout = 1200;
                        // Periods come back ordered by starting date, and both the end-date and
                        // fiscal-year logic below depend on that order.
                        cmd3.CommandText = string.Format(
                                                    @"SELECT 
                                                                    [Starting Date] AS DateBegin,
                                                                    [Name] AS Description,
                                                                    [New Fiscal Year] AS NewFiscalYear 
                                                                FROM 
                                                                    [{0}$Accounting Period]
                                                                ORDER BY 
                                                                    [Starting Date]",
                                                    ReplaceIllegalCharacters(cpList[i].ID));
                        SqlDataReader rdr3 = NavisionDatabaseOperations.ExecuteReader(cmd3);
                        Period dbPeriod;
                        while (rdr3.Read())
                        {
                            dbPeriod = new Period();
                            try
                            {
                                dbPeriod.DateBegin = Convert.ToDateTime(rdr3["DateBegin"]);
                                dbPeriod.Description = Convert.ToString(rdr3["Description"]);
                                // Year and period numbers start at -1 and get their real values in
                                // the calculation that runs after all rows are read.
                                dbPeriod.FinancialYear = -1;
                                dbPeriod.FinancialPeriod = -1;
                                dbPeriod.Type = PeriodType.NormalPeriod;
                                // Convert.ToBoolean treats any nonzero numeric value as the start
                                // of a new fiscal year.
                                bNewFiscalYear.Add(Convert.ToBoolean(rdr3["NewFiscalYear"]));
                                cpList[i].Periods.Add(dbPeriod);
                            }
                            catch (NavisionException)
                            {
                                throw;
                            }
                            catch (Exception ex)
                            {
                                throw new NavisionException(
                                    GALRENIA.Navision.Properties.Resources.MSG_GET_FIELD_ERROR,
                                    ex,
                                    cmd3.CommandText);
                            }
                        }
                        rdr3.Dispose();
                        cmd3.Dispose();
                        // A company without accounting periods gets fallback values. Both
                        // financial-year bounds are -1, the current month and year become the
                        // actual period and year, the first day of the current year becomes
                        // DateOpenBalance, and today becomes DateAPAR.
                        if (cpList[i].Periods.Count < 1)
                        {
                            cpList[i].HighFinancialYear = -1;
                            cpList[i].LowFinancialYear = -1;
                            cpList[i].ActualFinancialPeriod = DateTime.Now.Month;
                            cpList[i].ActualFinancialYear = DateTime.Now.Year;
                            cpList[i].DateOpenBalance = new DateTime(DateTime.Now.Year, 1, 1);
                            cpList[i].DateAPAR = DateTime.Now.Date;
                        }


                        if (cpList[i].Periods.Count > 0)
                        {
                            int iLowFY = 9999;
                            int iActualFY = -1;
                            int iActualFP = -1;
                            int iLowAY = 999;
                            // The running fiscal year starts at the first period's calendar year.
                            // If that first period is not flagged as a new fiscal year, its number
                            // comes from its month, so a first period starting in April gets
                            // period 4, as though the year began in January.
                            int fy = cpList[i].Periods[0].DateBegin.Year;
                            int fp = 1;
                            if (!bNewFiscalYear[0])
                            {
                                fp = cpList[i].Periods[0].DateBegin.Month;
                            }
                            for (int y = 0; y < cpList[i].Periods.Count; y++)
                            {
                                // Each period ends one second before the next one begins, so a
                                // start of 1 Feb 00:00:00 gives the previous period an end of
                                // 31 Jan 23:59:59; the last period lasts a month. The end is set
                                // first, as DateAPAR below takes it.
                                cpList[i].Periods[y].DateEnd = y + 1 < cpList[i].Periods.Count ? cpList[i].Periods[y + 1].DateBegin.AddSeconds(-1.0) : cpList[i].Periods[y].DateBegin.AddMonths(1).AddSeconds(-1.0);
                                // A flagged period opens a new fiscal year named after its
                                // calendar start year and restarts numbering at 1. DateOpenBalance
                                // ends up as the start of the last flagged period, and stays unset
                                // when no period is flagged.
                                if (bNewFiscalYear[y])
                                {
                                    fy = cpList[i].Periods[y].DateBegin.Year;
                                    fp = 1;
                                    cpList[i].DateOpenBalance = cpList[i].Periods[y].DateBegin;
                                }
                                cpList[i].Periods[y].FinancialYear = fy;
                                // Example with monthly periods from July of year Y, flagged in
                                // July of Y and of Y+1. July Y to June Y+1 get year Y with periods
                                // 1 to 12, July Y+1 gets year Y+1 period 1, and August Y+1 gets
                                // Y+1 period 2.
                                cpList[i].Periods[y].FinancialPeriod = fp++;
                                if (fy < iLowFY)
                                {
                                    iLowFY = fy;
                                }
                                // Reaching a later fiscal year resets the tracked period, so only
                                // periods of the latest year count. In the example the actual year
                                // becomes Y+1.
                                if (fy > iActualFY)
                                {
                                    iActualFY = fy;
                                    iActualFP = -1;
                                }
                                if (fy == iActualFY)
                                {
                                    // The highest period number in the latest year wins, and its
                                    // end date becomes DateAPAR. In the example that is August
                                    // Y+1: the actual period is 2, and DateAPAR is the last second
                                    // of August Y+1.
                                    if (cpList[i].Periods[y].FinancialPeriod > iActualFP)
                                    {
                                        iActualFP = cpList[i].Periods[y].FinancialPeriod;
                                        cpList[i].DateAPAR = cpList[i].Periods[y].DateEnd;
                                    }
                                }
                                if (fy == iActualFY)
                                {
                                    if (cpList[i].Periods[y].FinancialPeriod < iLowAY)
                                    {
                                        iLowAY = cpList[i].Periods[y].FinancialPeriod;
                                    }
                                }
                            }
                            // HighFinancialYear is the latest fiscal year and LowFinancialYear the
                            // smallest one met, so Y+1 and Y in the example.
                            cpList[i].ActualFinancialPeriod = iActualFP;
                            cpList[i].ActualFinancialYear = iActualFY;
                            cpList[i].HighFinancialYear = iActualFY;
                            cpList[i].LowFinancialYear = iLowFY;
                        }

                        //
                        // Dimensions
                        //

                        SqlCommand cmd4 = NavisionDatabaseOperations.CreateCommand(sqlCon);
                        cmd4.CommandTimeout = 1200;
                        // The query text is a resource loaded for navCon.Connector. A separate
                        // script is used when the connection's Version string is exactly "2013",
                        // and the escaped company name fills its placeholder.
                        cmd4.CommandText = string.Format(
                                                        QueryResourceReader.GetQueryResource(
                                                            navCon.Connector,
                                                            cpList[i].Connection.Version == 2013.ToString() ? "~GetDimensionNames2013.sql" : "~GetDimensionNames.sql"),
                                                        ReplaceIllegalCharacters(cpList[i].ID));

                        SqlDataReader rdr4 = NavisionDatabaseOperations.ExecuteReader(cmd4);
                        while (rdr4.Read())
                        {
                            try
                            {
                                // Each dimension Code is stored with quotes and closing brackets
                                // doubled, so "A'B" becomes "A''B". DimensionNames starts empty
                                // from the constructor and holds only these codes.
                                cpList[i].DimensionNames.Add(FixQuoteAndBracket(Convert.ToString(rdr4["Code"])));
                            }
                            catch (NavisionException)
                            {
                                throw;
                            }
                            catch (Exception ex)
                            {
                                throw new NavisionException(
                                    GALRENIA.Navision.Properties.Resources.MSG_GET_FIELD_ERROR,
                                    ex,
                                    cmd4.CommandText);
                            }
                        }
                        rdr4.Dispose();
                        cmd4.Dispose();
                    }
                }

                //
                // Create companies proxy
                //
                _list.Clear();

                // The old entries are cleared just before this loop, after every query has
                // succeeded, so an exception above leaves the previous list untouched. Proxies are
                // added in the order the Company table returned the companies.
                foreach (NavisionCompany cp in cpList)
                {
                    _list.Add(new NavisionCompanyProxy(cp));
                }
            }
        }
        /// <summary>
        /// Replace illegal characters.
        /// </summary>
        /// <param name="company">Company name.</param>
        /// <returns>Replaced name.</returns>
        public static string ReplaceIllegalCharacters(string company)
        {
            // Each listed character is replaced with "_" in turn, and quotes and closing brackets
            // are escaped afterwards. With "." and "/" listed, "A.B/C" becomes "A_B_C". A repeated
            // entry only repeats a replacement that has already been made.
            for (int i = 0; i < IllegalCharachterList.Count; i++)
            {
                company = company.Replace(IllegalCharachterList[i], "_");
            }
            return FixQuoteAndBracket(company);
        }
        /// <summary>
        /// Fix quote and brackets.
        /// </summary>
        /// <param name="text">Text to replace in.</param>
        /// <returns>Fixed text.</returns>
        public static string FixQuoteAndBracket(string text)
        {
            // Doubling "'" keeps the text valid inside a single-quoted SQL literal, and doubling
            // "]" keeps it valid inside a bracketed identifier, so "X'Y]" becomes "X''Y]]".
            return (text.Replace("'", "''").Replace("]", "]]"));
        }

        //
        //internals
        //
        private class NavDBProperty
        {
            /// <summary>
            /// Holds one row of the version query: Version and Identifiers as read, and Field as
            /// the name/value pairs parsed out of Identifiers.
            /// </summary>
            public string Version { get; set; }
            public string Identifiers { get; set; }
            public IList<KeyValuePair<string, string>> Field { get; private set; }

            public NavDBProperty()
            {
                // Field is created here so the parser can add pairs without a null check.
                Field = new List<KeyValuePair<string, string>>();
            }

        };

        /// <summary>
        /// Get table names from connection.
        /// </summary>
        /// <param name="cnn">Navision connection.</param>
        /// <returns>Table names.</returns>
        public NavDBTableNames GetTableNames(IConnection cnn)
        {
            NavDBTableNames res = new NavDBTableNames();

            // This is a separate connection from the one Refresh uses, and it is closed when this
            // block ends.
            using (SqlConnection sqlCon = new SqlConnection(cnn.ConnectionString))
            {
                List<NavDBProperty> navDBProperties = new List<NavDBProperty>();
                NavisionDatabaseOperations.Open(sqlCon);

                SqlCommand cmd = NavisionDatabaseOperations.CreateCommand(sqlCon);
                cmd.CommandTimeout = 1200;
                // The version script is loaded without a connector argument, unlike the dimension
                // query in Refresh.
                cmd.CommandText = QueryResourceReader.GetQueryResource("~GetDatabaseVersion.sql");

                SqlDataReader rdr = NavisionDatabaseOperations.ExecuteReader(cmd);
                // All rows are collected first, so the reader can be disposed before further
                // commands run on this connection.
                while (rdr.Read())
                {
                    NavDBProperty navDBProperty = new NavDBProperty();
                    try
                    {
                        navDBProperty.Version = Convert.ToString(rdr["Version"]);
                        navDBProperty.Identifiers = Convert.ToString(rdr["Identifiers"]);
                    }
                    catch (NavisionException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        throw new NavisionException(
                            GALRENIA.Navision.Properties.Resources.MSG_GET_FIELD_ERROR,
                            ex,
                            cmd.CommandText);
                    }
                    navDBProperties.Add(navDBProperty);
                }
                rdr.Dispose();
                cmd.Dispose();

                // With no rows, all five names in the result stay null.
                if (navDBProperties.Count > 0)
                {
                    foreach (NavDBProperty navDBProperty in navDBProperties)
                    {
                        // The three patterns split Identifiers at semicolons, then at commas, then
                        // at the first equals sign. A double-quoted part, in which "" stands for a
                        // quote, may contain any of these separators. The '"' pieces put the quote
                        // character into each pattern.
                        Regex regexSemiSeparated = new Regex(@"\s*;?((?:[^;" + '"' + @"]*(?:" + '"' + @"(?:(?:[^" + '"' + @"]|" + '"' + '"' + @")*)" + '"' + @")*)*);?\s*");
                        Regex regexCommaSeparated = new Regex(@"\s*,?((?:[^," + '"' + @"]*(?:" + '"' + @"(?:(?:[^" + '"' + @"]|" + '"' + '"' + @")*)" + '"' + @")*)*),?\s*");
                        Regex regexEqualSeparated = new Regex(@"\s*((?:[^=" + '"' + @"]*(?:" + '"' + @"(?:(?:[^" + '"' + @"]|" + '"' + '"' + @")*)" + '"' + @")*)*)=(.*)");

                        // The patterns also yield empty matches, which produce no pair because the
                        // last pattern requires an equals sign. For instance, a=x;b="c;d" yields
                        // the pairs (a, x) and (b, c;d).
                        foreach (Match semiMatch in regexSemiSeparated.Matches(navDBProperty.Identifiers))
                        {
                            foreach (Match commaMatch in regexCommaSeparated.Matches(semiMatch.Groups[1].Value))
                            {
                                foreach (Match equalMatch in regexEqualSeparated.Matches(commaMatch.Groups[1].Value))
                                {
                                    string name = equalMatch.Groups[1].Value.Trim();
                                    // Trim removes leading and trailing quote characters only, so
                                    // a doubled quote inside a value stays doubled.
                                    string pattern = equalMatch.Groups[2].Value.Trim('"');
                                    navDBProperty.Field.Add(new KeyValuePair<string, string>(name, pattern));
                                }
                            }
                        }

                        using (SqlCommand cmdLocal = NavisionDatabaseOperations.CreateCommand(sqlCon))
                        {
                            cmdLocal.CommandTimeout = 1200;
                            // The value of the first parsed pair fills the table-name script's
                            // placeholder. If Identifiers held no name=value pair, Field is empty
                            // and this index throws.
                            cmdLocal.CommandText = string.Format(QueryResourceReader.GetQueryResource("~GetTableNames.sql"), navDBProperty.Field[0].Value);
                            using (SqlDataReader rdrLocal = NavisionDatabaseOperations.ExecuteReader(cmdLocal))
                            {
                                while (rdrLocal.Read())
                                {
                                    string id;
                                    string name;
                                    try
                                    {
                                        id = Convert.ToString(rdrLocal["ID"]);
                                        // The ID is read by column name, but the name is read from
                                        // the fifth column by position.
                                        name = Convert.ToString(rdrLocal[4]);
                                    }
                                    catch (NavisionException)
                                    {
                                        throw;
                                    }
                                    catch (Exception ex)
                                    {
                                        throw new NavisionException(
                                            GALRENIA.Navision.Properties.Resources.MSG_GET_FIELD_ERROR,
                                            ex,
                                            cmdLocal.CommandText);
                                    }
                                    // Only these five IDs set a property. Other rows are ignored,
                                    // a property whose ID never appears stays null, and if an ID
                                    // repeats, the last row read wins.
                                    switch (id)
                                    {
                                        case "2000000002":
                                            res.User = name;
                                            break;
                                        case "2000000003":
                                            res.UserGroupUser = name;
                                            break;
                                        case "2000000004":
                                            res.UserRole = name;
                                            break;
                                        case "2000000005":
                                            res.UserGroupRight = name;
                                            break;
                                        case "2000000006":
                                            res.Company = name;
                                            break;
                                    }
                                }
                            }
                        }
                        // Ends the loop after the first property row, so any further rows from the
                        // version query are not parsed.
                        break;
                    }
                }
            }
            // Refresh stores this result in TableNames.
            return res;
        }
    }
}
