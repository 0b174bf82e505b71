using System;
using System.Data;
using System.Data.SqlClient;
using IBM.Data.DB2;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Creates DB2 connections
    /// </summary>
    internal class KIRPDB2Loader
    {
        /// <summary>
        /// Creates a DB2 connection; fails when the IBM client dependencies are not installed on the host PC
        /// </summary>
        /// <param name="connectionstring"></param>
        /// <returns>IBM DB2 dependent connection object</returns>
        public static IDbConnection GetDB2Connection(string connectionstring)
        {
            IDbConnection _thedb2conn;

            try
            {
                _thedb2conn = new DB2Connection(connectionstring);
                return _thedb2conn;
            }
            catch (Exception)
            {
                throw new System.Exception(String.Format("Cannot load IBM Client Dependencies"));
            }
        }

    }
}
