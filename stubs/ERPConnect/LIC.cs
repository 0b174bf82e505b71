// Stands in for ERPConnect.LIC of the commercial ERPConnect library (SAP RFC for .NET), which no
// registry serves: the licence key a program registers before it opens a connection. The stand-in
// has no licence to grant: it records the key and, like a licence server that does not know the
// key, refuses it when a connection opens.
namespace ERPConnect
{
    public static class LIC
    {
        private static string _key;

        /// <summary>Records the licence key; it is checked when a connection opens.</summary>
        public static void SetLic(string key)
        {
            _key = key;
        }

        /// <summary>
        /// Throws ERPException unless a valid licence is registered. No key is valid for the
        /// stand-in, so every key, given or not, is refused.
        /// </summary>
        internal static void Check()
        {
            if (string.IsNullOrEmpty(_key))
                throw new ERPException("No ERPConnect license is set. Call LIC.SetLic with a valid license key.");
            throw new ERPException("The ERPConnect license is not valid.");
        }
    }
}
