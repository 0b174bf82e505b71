using System;
using System.Data.Common;
using System.IO;
using System.Reflection;
using TALDAVIA.DC;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Returns query resource based on server type 
    /// </summary>
    public class QueryResourceReader
    {
        public static string GetQueryResource(IConnector connector, string fileName)
        {
            //default to MSSQL
            string serverType = "MSSQL";

            // An unknown connector type keeps the MSSQL default, so it reads the MSSQL queries
            // instead of failing.
            switch (connector.GetType().ToString()) {
                case "TALDAVIA.DC.JDEConnectorDB2":
                    serverType = "IBMDB2";
                    break;
                case "TALDAVIA.DC.JDEConnectorOracle":
                    serverType = "Oracle";
                    break;
                case "TALDAVIA.DC.JDEConnectorMSSQL":
                    serverType = "MSSQL";
                    break;
                default:
                    break;
            }

            // Resource names follow "GALRENIA.JDE.Queries.<serverType>.<fileName>", for example
            // "GALRENIA.JDE.Queries.Oracle.<fileName>" for the Oracle connector.
            using (Stream resource = Assembly.GetExecutingAssembly().GetManifestResourceStream($"GALRENIA.JDE.Queries.{serverType}.{fileName}"))
            {
                try
                {
                    // GetManifestResourceStream returns null when no resource has that name; this
                    // is turned into a JDEdwardsException.
                    if (resource == null)
                    {
                        throw new JDEdwardsException("Resource stream (query) is empty");
                    }

                    string query = string.Empty;
                    using (StreamReader reader = new StreamReader(resource))
                    {
                        //read the entire query
                        query = reader.ReadToEnd();
                    }

                    if (serverType == "Oracle")
                    {
                        // The Oracle queries are read from their own folder and still have square
                        // brackets stripped, so any "[" or "]" inside a string literal in those
                        // queries is removed too.
                        return query.Replace("[", string.Empty).Replace("]", string.Empty);
                    }

                    return query;
                }
                catch (JDEdwardsException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    // Any other read error is wrapped, with the file name passed as the info text.
                    throw new JDEdwardsException(GALRENIA.JDE.Properties.Resources.MSG_GET_QUERY_ERROR, ex, fileName);
                }
            }
        }
    }

    ///<summary>
    /// Factory that handles the reading of various source databases using the appropriate driver.
    /// </summary>
    public class DatabaseReader
    {
        /// <summary>
        /// Return the connection specific to the underlying database type (SQL, IBM DB2, Oracle)
        /// </summary>
        /// <param name="connector">TALDAVIA JDE connector that provides function to retrieve parameter sets
        /// The connector object determines the database to use (not nice)</param>
        /// <param name="connectionString">Connection string passed to the created connection</param>
        /// <returns></returns>
        public static System.Data.Common.DbConnection ConnectionFactory(TALDAVIA.DC.IConnector connector, string connectionString)  
        {
            if (connector == null)
            {
                throw new JDEdwardsException("Connector is empty (null)");
            }

            if (connectionString == null)
            {
                throw new JDEdwardsException("ConnectionString is empty (null)");
            }

            // The connector type decides which ADO.NET provider is used; the connection is created
            // but not opened.
            switch (connector.GetType().ToString())
            {
                case "TALDAVIA.DC.JDEConnectorDB2":
                    return JDEDB2Loader.CreateConnection(connectionString);
                case "TALDAVIA.DC.JDEConnectorOracle":
                    return new System.Data.OracleClient.OracleConnection(connectionString);
                case "TALDAVIA.DC.JDEConnectorMSSQL":
                    return new System.Data.SqlClient.SqlConnection(connectionString);
                default:
                    throw new JDEdwardsException("Connector type (DB layer) cannot be determined");
            }
        }
    }


    /// <summary>
    /// Returns a date formatted for the database server type of the connector.
    /// </summary>
    public class DateFormat
    {
        /// <summary>
        /// Returns the date as a Julian date string for each supported database type.
        /// </summary>
        /// <param name="connector">Connector that determines the database type</param>
        /// <param name="date">Date to format</param>
        /// <returns>Formatted date</returns>
        public static string  CorrectDateFormat(IConnector connector, DateTime date)
        {
            // Every known connector type overwrites this initial value; an unknown type throws, so
            // this value is never returned.
            string formattedDate = "yyyyMMdd";

            switch (connector.GetType().ToString())
            {
                case "TALDAVIA.DC.JDEConnectorMSSQL":
                    // All three database types produce the same Julian-date string; the switch
                    // only rejects unknown connectors.
                    formattedDate = TALDAVIA.DC.JDECompanyReader.DateTimeToJulian(date).ToString();
                    break;
                case "TALDAVIA.DC.JDEConnectorOracle":
                    formattedDate = TALDAVIA.DC.JDECompanyReader.DateTimeToJulian(date).ToString();
                    break;
                case "TALDAVIA.DC.JDEConnectorDB2":
                    formattedDate = TALDAVIA.DC.JDECompanyReader.DateTimeToJulian(date).ToString();
                    break;
                default:
                    throw new JDEdwardsException("Connector type (DB layer) cannot be determined");
            }
            return formattedDate;
        }

    }

}
