/*
 * Reads an SQL query text that is stored as an embedded resource of this assembly.
 */
using System.IO;
using System.Reflection;

namespace TALDAVIA.DC
{
    public class QuerieResourceReader
    {
        #region Methods
        public static string GetQueryResource(IConnector connector, string fileName)
        {

            // The resource name is a fixed prefix plus the file name, so Companies.sql maps to
            // GALRENIA.FIS2000.Queries.Companies.sql. A missing resource gives a null stream and
            // throws ArgumentException.
            using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("GALRENIA.FIS2000.Queries." + fileName))
            {
                if (s == null) throw new System.ArgumentException();
                string fileContents = string.Empty;
                using (StreamReader sr = new StreamReader(s))
                {
                    fileContents = sr.ReadToEnd();
                }
                return fileContents;
            }
        }
        #endregion
    }
}
