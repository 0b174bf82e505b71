/*
 * Built by WinBooksConnector.Connect; Open wraps each company id in a new WinBooksCompany tied to
 * this connection.
 */
using TALDAVIA.DC;

namespace GALRENIA.Winbooks
{
    public class WinBooksConnection : Connection
    {
        public WinBooksConnection(IConnector connector)
         : base(connector)
        {
        }

        public override ICompany Open(string id)
        {
            return new WinBooksCompany(this, id);
        }
    }
}
