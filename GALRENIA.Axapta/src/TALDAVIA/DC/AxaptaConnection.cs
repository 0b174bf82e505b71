/*
 * Connection to a Dynamics AX SQL Server database, shared by both connectors. It builds a SQL
 * Server connection string from the host, database and credential properties, and reads the
 * application build once from the database, caching it for later reads. Open hands out an
 * AxaptaCompany bound to this connection for a given company id. Two helpers cut a string after
 * its Nth separator.
 */
using System;
using System.Data;
using System.Globalization;
using System.Text;
using GALRENIA.Axapta;
using GALRENIA.Axapta.Properties;

namespace TALDAVIA.DC
{
    public class AxaptaConnection : Connection
    {
        private string _version;

        /// <summary>
        /// Rebuilt on every read, so it always reflects the current host, database and credential
        /// values.
        /// </summary>
        public override string ConnectionString
        {
            get
            {
                var result = new System.Data.SqlClient.SqlConnectionStringBuilder
                {
                    DataSource = this.HostName,
                    InitialCatalog = this.Database,
                    IntegratedSecurity = this.IntegratedSecurity,
                    UserID = this.UserName,
                    Password = this.Password
                };
                return result.ToString();
            }
        }

        public override string Version
        {
            get
            {
                // The cached value stays null after a failed lookup, so the next read of Version
                // tries the query again.
                if (this._version == null)
                {
                    try
                    {
                        using (var connection = new System.Data.SqlClient.SqlConnection(this.ConnectionString))
                        {
                            connection.Open();
                            using (var command = connection.CreateCommand())
                            {
                                // The timeout is in seconds, giving 1200 seconds, which is 20
                                // minutes.
                                command.CommandTimeout = 1200;
                                // Takes the build from the newest row of the setup log, ordered by
                                // descending record id.
                                command.CommandText = "SELECT TOP 1 APPBUILD FROM SYSSETUPLOG ORDER BY RECID DESC";
                                try
                                {
                                    this._version = AxaptaCompanyReader.GetString(command.ExecuteScalar());
                                }
                                catch (AxaptaException)
                                {
                                    // AxaptaException is rethrown unchanged so it is not wrapped
                                    // twice by the handler below.
                                    throw;
                                }
                                catch (Exception ex)
                                {
                                    throw new AxaptaException(Resources.MSG_GET_VERSION_ERROR, ex, command.CommandText);
                                }
                            }
                        }
                    }
                    catch (AxaptaException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // The password is blanked before the connection string is attached to the
                        // exception, so it does not appear in the error info.
                        var safeConnectionString = new System.Data.SqlClient.SqlConnectionStringBuilder(this.ConnectionString) { Password = string.Empty };
                        throw new AxaptaException(ex.Message, ex, safeConnectionString.ToString());
                    }
                }
                return this._version;
            }
        }

        /// <summary>
        /// Keeps the text before the second separator, e.g. "a.b.c" with '.' gives "a.b".
        /// </summary>
        public string CutBySecondAppearance(string stringToCut, char charToFind)
        {
            return this.CutByNthAppearance(stringToCut, charToFind, 2);
        }

        /// <summary>
        /// Splits on the separator and rejoins the first nthAppearance pieces. Example:
        /// "6.2.1000.4" with '.' and 2 gives pieces "6","2",... and returns "6.2". If there are
        /// fewer pieces than asked for, the whole string returns; a count of zero or less returns
        /// an empty string.
        /// </summary>
        public string CutByNthAppearance(string stringToCut, char charToFind, int nthAppearance)
        {
            var variable = stringToCut.Split(charToFind);

            var result = string.Empty;
            for (var i = 0; i < nthAppearance && i < variable.Length; i++)
            {
                if (result.Length > 0)
                {
                    result = result + charToFind.ToString(CultureInfo.InvariantCulture);
                }
                result = result + variable[i];
            }

            return result;
        }

        public AxaptaConnection(IConnector connector) : base(connector)
        {
        }

        /// <summary>
        /// Each call creates a new AxaptaCompany for the id; nothing is cached here.
        /// </summary>
        public override ICompany Open(string id)
        {
            return new AxaptaCompany(this, id);
        }
    }
}
