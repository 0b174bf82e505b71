/*
 * Leading ledger choices for a parameter list, built from the connection's server settings, with
 * the ID used as display text.
 */
using System.Collections.Generic;


namespace TALDAVIA.DC
{
    public class SAPLeadingLedger
    {
        public string ID { get; set; }
        public string Description { get; set; }

        public override string ToString()
        {
            return ID;
        }
    }

    public class SAPLeadingLedgerList : ObjectList<SAPLeadingLedger>, IParameter
    {
        /// <summary>
        /// IDs come from the Ledger881 keys, and each description is looked up in Settings.Ledger,
        /// staying empty when that dictionary lacks the key. Arguments that are not an
        /// SAPConnection are ignored.
        /// </summary>
        void IParameter.Refresh(object arg)
        {
            if (arg is SAPConnection)
            {
                SAPConnection connection = arg as SAPConnection;
                
                _list.Clear();

                foreach (KeyValuePair<string, string> item in connection.Settings.Ledger881)
                {
                    SAPLeadingLedger lead = new SAPLeadingLedger();
                    lead.ID = item.Key;
                    lead.Description = string.Empty;

                    if (connection.Settings.Ledger.ContainsKey(item.Key.ToString()))
                    {
                        lead.Description = connection.Settings.Ledger[item.Key.ToString()];
                    }
                    
                    _list.Add(lead);
                }
            }
        }
    }
}
