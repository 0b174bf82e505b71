/*
 * Connection to the source database that stores the library (table prefix) used in queries and
 * builds the ODBC connection string from the user name and password. Open creates a company object
 * for an id without touching the database.
 */
using System;

namespace TALDAVIA.DC
{
    public class FIS2000Connection : Connection
    {
        #region Properties

        public string TablePrefix { get; set; }

        #region Connection

        public override string ConnectionString
        {
            get
            {
                // Compares the connector's full runtime type name, so only that connector class
                // gets a real string; any other connector yields an empty string.
                if (Connector.GetType().ToString()== "TALDAVIA.DC.FIS2000ConnectorDB2")
                {
                    return string.Format("DSN=U4C_DC;Protocol=TCPIP;Uid={0};Pwd ={1};",  this.UserName, this.Password);
                }
                else
                {
                    return string.Empty;
                }
            }
        }
        #endregion
        #endregion

        #region Constructors & Destructor

        public FIS2000Connection(IConnector connector)
            : base(connector)
        {
            // Starts empty, which the company list's library check accepts until a tableprefix
            // parameter arrives.
            this.TablePrefix = string.Empty;
        }

        #endregion

        #region IConnection implementation

        /// <summary>
        /// Opens the company.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>The connection.</returns>
        public override ICompany Open(String id)
        {
            return new FIS2000Company(this, id);
        }

        /// <summary>
        /// Sets the parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <exception cref="ArgumentNullException" />
        public override void SetParameter(IParameter parameter)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }

            if (parameter.Scope == ParameterScope.Connection)
            {
                string s = parameter.Name;
               
                // Only a connection-scoped parameter named exactly tableprefix is captured here;
                // every parameter, this one included, still goes to the base class.
                if (s == "tableprefix")
                {
                    this.TablePrefix = parameter.ValueString;
                }
            }

            base.SetParameter(parameter);
        }

        #endregion

    }
}
