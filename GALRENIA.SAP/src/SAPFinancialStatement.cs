/*
 * Financial statement versions offered as a parameter list, each pairing an ID and a description
 * taken from the connection's server settings.
 */
using System.Collections.Generic;


namespace TALDAVIA.DC
{
    public class SAPFinancialStatement
    {
        public string ID { get; set; }
        public string Description { get; set; }

        public override string ToString()
        {
            return ID;
        }
    }

    public class SAPFinancialStatementList : ObjectList<SAPFinancialStatement>, IParameter
    {
        /// <summary>
        /// Rebuilds the list from connection.Settings on every call, so Settings must already be
        /// loaded; an argument that is not an SAPConnection leaves the list untouched.
        /// </summary>
        void IParameter.Refresh(object arg)
        {
            if (arg is SAPConnection)
            {
                SAPConnection connection = arg as SAPConnection;
                _list.Clear();

                foreach (KeyValuePair<string, string> item in connection.Settings.FinancialStatementVersion)
                {
                    SAPFinancialStatement version = new SAPFinancialStatement()
                    {
                        ID = item.Key,
                        Description = item.Value,
                    };

                    _list.Add(version);
                }
            }
        }
    }
}
