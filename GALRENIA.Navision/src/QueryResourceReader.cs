using System;
using System.IO;
using System.Reflection;
namespace TALDAVIA.DC
{
	/// <summary>
	/// Reads the query and returns the string
	/// </summary>
	public class QueryResourceReader
	{
		/// <summary>
		/// Read the embedded query from application
		/// and returns it as a string.
		/// </summary>
		/// <param name="connector">Connector</param>
		/// <param name="fileName">Embedded query file name</param>
		///<returns>Query as string</returns>
		public static string GetQueryResource(IConnector connector, string fileName)
		{
			Assembly myAssembly = Assembly.GetExecutingAssembly();

			// The resource name is the fixed prefix plus the file name, so the file name must
			// match the embedded resource exactly, including its case.
			using (Stream myStream = myAssembly.GetManifestResourceStream
				("GALRENIA.Navision.Queries." + fileName))
			{
				// A missing resource yields a null stream and fails here, before any read is
				// attempted.
				if (myStream == null)
					throw new ArgumentException();

				string theSQLQuery;
				try
				{
					using (StreamReader sr = new StreamReader(myStream))
					{
						theSQLQuery = sr.ReadToEnd();
					}
				}
				catch (Exception e1)
				{
					// Read failures are wrapped with the original exception kept as the inner
					// exception.
					throw new NavisionException(e1.Message, e1, "Get query resource failed");
				}

				return theSQLQuery;
			}
		}

		/// <summary>
		/// Read the embedded query from application
		/// and returns it as a string.
		/// </summary>
		/// <param name="fileName">Embedded query file name</param>
		///<returns>Query as string</returns>
		public static string GetQueryResource(string fileName)
		{
			Assembly myAssembly = Assembly.GetExecutingAssembly();

			// Same lookup as the overload taking a connector; that argument is never used, so both
			// behave identically.
			using (Stream myStream = myAssembly.GetManifestResourceStream
				("GALRENIA.Navision.Queries." + fileName))
			{
				if (myStream == null)
					throw new ArgumentException();

				string theSQLQuery;
				try
				{
					using (StreamReader sr = new StreamReader(myStream))
					{
						theSQLQuery = sr.ReadToEnd();
					}
				}
				catch (Exception e1)
				{
					throw new NavisionException(e1.Message, e1, "Get query resource failed");
				}

				return theSQLQuery;
			}
		}
	}
}
