using System;
using System.Collections.Generic;
using System.Data.OracleClient;

using GALRENIA.Oracle;

namespace TALDAVIA.DC
{
	/// <summary>
	/// Company backed by an Oracle ledger; construction runs the segment query at once, so it needs
	/// a reachable database plus ledger_id and language parameters.
	/// </summary>
	public class Oracle12Company : Company
	{
		/// <summary>
		/// Bounds for dimension numbers: 0 indexes the "&lt;undefined&gt;" slot of the field-name
		/// arrays and 10 their last entry, matching their 11 elements.
		/// </summary>
		public const int DimensionMinValue = 0;
		public const int DimensionMaxValue = 10;
		//
		// static
		//
		public static List<string> _DimensionsNames = new List<string>
		{
			"<Segment1>",	//Department
			"<Segment2>",	//Location
			"<Segment3>",	//Account
			"<Segment4>",	//Local account
			"<Segment5>",	//Local customer
			"<Segment6>",	//Local supplier
			"<Segment7>",	//Employee
			"<Segment8>",	//Reserve 1
			"<Segment9>",	//Reserve 2
			"<Segment10>"	//Project
		};
		/// <summary>
		/// Returns a read-only view over the shared static list, so a later GetSegments call by any
		/// instance changes what earlier callers see.
		/// </summary>
		public override IList<string> DimensionNames
		{
			get
			{
				return _DimensionsNames.AsReadOnly();
			}
		}

		public Oracle12Ledger Ledger { get; set; }
		public Oracle12Segment Segment { get; set; }
        public Oracle12Organization Organization { get; set; }
		//
		// Oracle Segments
		//
		public static readonly string[] _GL_DimensionFieldName =
		{
			"<undefined>",
			"DimensionCode1",
			"DimensionCode2",
			"DimensionCode3",
			"DimensionCode4",
			"DimensionCode5",
			"DimensionCode6",
			"DimensionCode7",
			"DimensionCode8",
			"DimensionCode9",
			"DimensionCode10"
		};
		public List<string> Oracle12_GL_Dimension { get; set; }   // hol de tabel namen uit de database
		public string[] Oracle12_GL_DimensionFieldName { get; set; }   // hold de veldnamen (zie boven)
		/// <summary>
		/// Column expressions are indexed by dimension number, so dimension 3 maps to gc.segment3;
		/// slot 0 only pads the array so numbers need no offset.
		/// </summary>
		public static readonly string[] _DimensionFieldName = new string[]
		{
			"<undefined>",	// meaningless
			"gc.segment1",	//depcode
			"gc.segment2",	// loccode
			"gc.segment3",	// acccode
			"gc.segment4",	//ICplCode
			"gc.segment5",	//ICusCode
			"gc.segment6",	//ICsuCode
			"gc.segment7",	//pecode
			"gc.segment8",	//re1
			"gc.segment9",	//re2
			"gc.segment10"	//prjcode
		};

		public Oracle12Company(IConnection connection, string id)
		{
			Connection = connection;
			ID = id;
			Periods = new List<Period>();
            // Fills the shared name list before the instance is returned, so database failures
            // surface here as OracleFinancialsException.
            Oracle12_GL_Dimension = GetSegments();
        }
		public override ICompanyReader Import(ISelection selection, ImportProgressCallback progress)
		{
			return new Oracle12CompanyReader(selection, progress);
		}

		//
		// Q50. Segments.sql
		//
		public List<string> GetSegments()
		{
			string constr = Connection.ConnectionString;
			// Emptying the static list first means a newly constructed company replaces the
			// previous company's names rather than appending to them.
			_DimensionsNames.Clear();
			//
			// Get segments within the Ledger
			//
			using (OracleConnection cn = new OracleConnection(constr))
			{
				try
				{
					//
					// OPEN
					//
					cn.Open();
				}
				catch (Exception ex)
				{
					// Each stage wraps failures with its own message; connection errors carry the
					// connection string, later ones the SQL text.
					throw new OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_SQL_CONNECT_ERROR, ex, constr);
				}
				OracleCommand cm;
				try
				{
					//
					// CREATE COMMAND
					//
					cm = cn.CreateCommand();
					// The timeout is in seconds, so the query may run up to 20 minutes.
					cm.CommandTimeout = 1200;
					cm.CommandText = Oracle12Connector.GetQueryResource("Q50. Segments.sql");
					cm.Parameters.Add(new OracleParameter("p_ledger_id",Connection.GetParameter("ledger_id").ValueString));
					cm.Parameters.Add(new OracleParameter("p_language",Connection.GetParameter("language").ValueString));
				}
				catch (Exception ex)
				{
					throw new OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_CREATE_COMMAND_ERROR, ex, constr);
				}
				System.Data.OracleClient.OracleDataReader dr;
				try
				{
					//
					// EXECUTE READER
					//
					dr = cm.ExecuteReader();
				}
				catch (Exception ex)
				{
					throw new OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_EXECUTE_READER_ERROR, ex, cm.CommandText);
				}
				while (dr.Read())
				{
					try
					{
						// A database null becomes an empty string, so each row adds exactly one
						// name, in the query's row order.
						string seg = Convert.ToString(dr["Description"]);
						_DimensionsNames.Add(seg);
					}
					catch (OracleFinancialsException)
					{
						throw;
					}
					catch (Exception ex)
					{
						throw new OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_GET_FIELD_ERROR, ex, cm.CommandText);
					}
				}
				dr.Dispose();
				cm.Dispose();
				cn.Close();
			}
			Oracle12_GL_DimensionFieldName = _GL_DimensionFieldName;
			// The shared static list itself is returned, not a copy, so Oracle12_GL_Dimension and
			// DimensionNames see the same data.
			return _DimensionsNames;
		}
	}
}
