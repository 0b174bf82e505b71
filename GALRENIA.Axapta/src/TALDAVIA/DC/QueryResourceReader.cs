/*
 * Loads SQL query text embedded in this assembly, choosing a folder by connector type and reading
 * the named file into a string. A missing resource or a read failure is reported as
 * AxaptaException.
 */
using System.IO;
using System.Reflection;
using GALRENIA.Axapta.Properties;

namespace TALDAVIA.DC
{

    public class QueryResourceReader
    {

        public static string GetQueryResource(IConnector connector
            , string fileName)
        {
            // Every connector type ends up with "MSSQL", whether it is listed in the switch or
            // not.
            var type = "MSSQL";
            switch (connector.GetType().ToString())
            {
                case "TALDAVIA.DC.AxaptaConnector":
                    {
                        type = "MSSQL";
                        break;
                    }
            }

            // The resource name must match the assembly's default namespace and folder path
            // exactly, for example "GALRENIA.Axapta.Current.Queries.MSSQL.x.sql".
            using (Stream manifestResourceStream
                = Assembly
                    .GetExecutingAssembly()
                    .GetManifestResourceStream(string.Format("GALRENIA.Axapta.Current.Queries.{0}.{1}", type, fileName)))
            {
                // GetManifestResourceStream returns null when no resource has that name, so a
                // wrong file name or folder lands here.
                if (manifestResourceStream == null)
                    throw new AxaptaException(Resources.MSG_ERROR_CASTING_CONNECTION
                        , Resources.EXCEPTION_ID_COMPANY_READER
                        , "Get query resource failed");

                var result = string.Empty;
                try
                {
                    using (StreamReader streamReader = new StreamReader(manifestResourceStream))
                    {
                        result = streamReader.ReadToEnd();
                    }
                }
                catch (System.Exception ex)
                {
                    // Read errors are wrapped so callers always receive AxaptaException, with the
                    // original as the inner exception.
                    throw new AxaptaException(ex.Message, ex, "Get query resource failed");
                }
                return result;
            }
        }

    }

}
