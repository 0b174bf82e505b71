/*
 * Holds one row from the ledger query; ToString returns ID, which Select uses as the company ID.
 */
using System.Data.OracleClient;
using GALRENIA.Oracle.Properties;

namespace TALDAVIA.DC
{
	public class Oracle11Ledger
	{
		public string ID { get; set; }
		public string Description { get; set; }
		public string AccountIDSegment;
		public string BalancingSegment;
		public string SegmentValueSet;

		public override string ToString() { return ID; }
	}
}
