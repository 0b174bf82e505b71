using System;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Reflection;

namespace TALDAVIA.DC
{
    public class QuerieResourceReader
    {
        /// <summary>
        /// Gets a resource with a specific filename from the queryfolder and returns its text
        /// </summary>
        /// <param name="connector"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string GetQueryResource(IConnector connector, string fileName)
        {

            string queryBasePath = "MSSQL";

            switch (connector.GetType().ToString())
            {
                case "TALDAVIA.DC.SOLRORELConnectorDB2":
                    queryBasePath = "IBMDB2";
                    break;

                case "TALDAVIA.DC.SOLRORELConnectorOracle":
                    queryBasePath = "Oracle";
                    break;

                case "TALDAVIA.DC.SOLRORELConnectorMSSQL":
                    queryBasePath = "MSSQL";
                    break;
                default:
                    break;
            }



            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("GALRENIA.SOLROREL.Queries." + queryBasePath + "." + fileName))
            {
                if (stream == null)
                {
                    throw new ArgumentException();
                }

                string _outputStr = string.Empty;
                // Read the in-memory object to the output string
                using (StreamReader sr = new StreamReader(stream))
                {
                    _outputStr = sr.ReadToEnd();
                }

                if (queryBasePath == "Oracle")
                {
                    // Replace command as oracle does not support square brackets
                    string _remove1 = _outputStr.Replace("[", string.Empty);
                    return _remove1.Replace("]", string.Empty);
                }

                return _outputStr;
            }

        }

        /// <summary>
        /// Gets a resource with a specific filename from the queryfolder that is associated with the budget type of the selected company and returns its text
        /// </summary>
        /// <param name="connector"></param>
        /// <param name="fileName"></param>
        /// <param name="selection"></param>
        /// <returns></returns>
        public static string GetQueryResource(IConnector connector, string fileName, ISelection selection)
        {

            SOLRORELCompany _currentcompany = (SOLRORELCompany)selection.Company;

            string queryBasePath = "MSSQL";

            switch (connector.GetType().ToString())
            {
                case "TALDAVIA.DC.SOLRORELConnectorDB2":
                    queryBasePath = "IBMDB2";
                    break;

                case "TALDAVIA.DC.SOLRORELConnectorOracle":
                    queryBasePath = "Oracle";
                    break;

                case "TALDAVIA.DC.SOLRORELConnectorMSSQL":
                    queryBasePath = "MSSQL";
                    break;
                default:
                    break;
            }

            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("GALRENIA.SOLROREL.Queries_" + _currentcompany.KAM_NKF_KFM  + "." + queryBasePath + "." + fileName))
            {
                if (stream == null)
                {
                    throw new ArgumentException();
                }

                string _outputStr = string.Empty;
                // Read the in-memory object to the output string
                using (StreamReader sr = new StreamReader(stream))
                {
                    _outputStr = sr.ReadToEnd();
                }

                if (queryBasePath == "Oracle")
                {
                    // Replace command as oracle does not support square brackets
                    string _remove1 = _outputStr.Replace("[", string.Empty);
                    return _remove1.Replace("]", string.Empty);
                }

                return _outputStr;
            }

        }
      
    }
}
