/*
 * Holds one row from the organization query; ToString returns its ID.
 */
using System.Data.OracleClient;
using GALRENIA.Oracle.Properties;

namespace TALDAVIA.DC
{
	public class Oracle11Organization
	{
		public string ID { get; set; }
		public string Description { get; set; }
		public string Code { get; set; }

		public override string ToString() { return ID; }
	}
}
