using TALDAVIA.DC;

namespace GALRENIA.Venice
{
    /// <summary>
    /// Link to the provider Venice
    /// </summary>
    public class VeniceConnection : Connection
    {
        /// <summary>
        /// Constructor with provider as a parameter
        /// </summary>
        /// <param name="connector"></param>
        public VeniceConnection(IConnector connector) : base(connector) { }

        /// <summary>
        /// Open a company for the provider
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override ICompany Open(string id)
        {
            // Each call builds a new VeniceCompany bound to this connection, so no instance is
            // shared between ids.
            return new VeniceCompany(this, id); 
        }
    }
}
