/*
 * Holds one balancing-segment code and description; ToString returns the code.
 */
using System.Data.OracleClient;
using GALRENIA.Oracle.Properties;

namespace TALDAVIA.DC
{
	public class Oracle11Segment
	{
		public string ID { get; set; }
		public string Description { get; set; }
		public override string ToString() { return ID; }
	}
}
