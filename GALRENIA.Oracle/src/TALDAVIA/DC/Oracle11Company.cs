/*
 * Represents one ledger as an importable company. The constructor opens a database connection from
 * the owning connection's connection string and runs the segments query, filling the shared
 * dimension-name list with one description per returned row. The query binds the connection's
 * ledger_id and language parameters, so both must be set before a company is created. Import
 * passes the work to a reader built from the selection. The static tables map a dimension index
 * from 0 to 10 onto output and source column names.
 */
using System;
using System.Collections.Generic;
using System.Data.OracleClient;
using GALRENIA.Oracle;
using GALRENIA.Oracle.Properties;

namespace TALDAVIA.DC
{
	public class Oracle11Company : Company
	{
		public const int DimensionMinValue = 0;
		public const int DimensionMaxValue = 10;
		/// <summary>
		/// Wraps the static list without copying it, so names loaded later by any instance show
		/// through.
		/// </summary>
		public override IList<string> DimensionNames { get { return _DimensionsNames.AsReadOnly(); } }

		public Oracle11Ledger Ledger { get; set; }
		public Oracle11Segment Segment { get; set; }
		public Oracle11Organization Organization { get; set; }
		public string LedgerName { get; set; }
		public string BalanceSegment { get; set; }
		public List<string> Oracle11_GL_Dimension { get; set; }
		public string[] Oracle11_GL_DimensionFieldName { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="Oracle11Company" /> class.
		/// </summary>
		public Oracle11Company(IConnection connection, string id)
		{
			Connection = connection;
			ID = id;
			Periods = new List<Period>();
			// Runs a database query during construction, so connection or query failures surface
			// from the constructor as OracleFinancialsException.
			Oracle11_GL_Dimension = GetSegments();
		}
		public override ICompanyReader Import(ISelection selection, ImportProgressCallback progress)
		{
			return new Oracle11CompanyReader(selection, progress);
		}
		public List<string> GetSegments()
		{
			string ConnStr = Connection.ConnectionString;

			// The list is static, so clearing it here empties the names for every company instance
			// until the rows below are added.
			_DimensionsNames.Clear();
			#region Command creation.

			string CommandText = Oracle11Connector.GetQueryResource("Q50. Segments.sql");

			using (OracleConnection connection = new OracleConnection(Connection.ConnectionString))
			{
				try
				{
					connection.Open();
				}
				catch (Exception exception)
				{
					throw new OracleFinancialsException(Resource.MSG_SQL_CONNECT_ERROR, exception, ConnStr);
				}
				OracleCommand command;
				OracleDataReader reader;
				try
				{
					command = connection.CreateCommand();
					// Allows the query up to 1200 seconds, twenty minutes, before the provider
					// gives up.
					command.CommandTimeout = 1200;
					command.CommandText = CommandText;
					command.Parameters.Add(new OracleParameter("p_ledger_id", Connection.GetParameter("ledger_id").ValueString));
					command.Parameters.Add(new OracleParameter("p_language", Connection.GetParameter("language").ValueString));
				}
				catch (Exception exception)
				{
					throw new OracleFinancialsException(Resource.MSG_CREATE_COMMAND_ERROR, exception, ConnStr);
				}
				try
				{
					reader = command.ExecuteReader();
				}
				catch (Exception exception)
				{
					throw new OracleFinancialsException(Resource.MSG_EXECUTE_READER_ERROR, exception, command.CommandText);
				}

				while (reader.Read())
				{
					try
					{
						string _Segment = Convert.ToString(reader["Description"]);
						_DimensionsNames.Add(_Segment);
					}
					catch (OracleFinancialsException)
					{
						throw;
					}
					catch (Exception exception)
					{
						throw new OracleFinancialsException(Resource.MSG_GET_FIELD_ERROR, exception, command.CommandText);
					}
				}

				reader.Dispose();
				command.Dispose();
				#region Ajusting Values
				Oracle11_GL_DimensionFieldName = _GL_DimensionFieldName;
				#endregion
				return _DimensionsNames;
			}
			#endregion

		}

		#region Fixed Variables
		/// <summary>
		/// Shared by all instances; the placeholders last only until the first GetSegments call
		/// replaces them with descriptions from the database.
		/// </summary>
		public static List<string> _DimensionsNames = new List<string>() {
			"<Segment1>",	"<Segment2>",	"<Segment3>",	"<Segment4>",	"<Segment5>",
			"<Segment6>",	"<Segment7>",	"<Segment8>",	"<Segment9>",	"<Segment10>"
		};

		/// <summary>
		/// Index 0 is a placeholder, so indices 1 to 10 line up with the dimension range; for
		/// example, index 3 gives DimensionCode3.
		/// </summary>
		public static readonly string[] _GL_DimensionFieldName = new[] {
		"<undefined>",
		"DimensionCode1",  "DimensionCode2",  "DimensionCode3",  "DimensionCode4",  "DimensionCode5",
		"DimensionCode6",  "DimensionCode7",  "DimensionCode8",  "DimensionCode9",  "DimensionCode10"
		};

		/// <summary>
		/// Uses the same indexing as above for source columns; for example, index 3 gives
		/// gc.segment3.
		/// </summary>
		public static readonly string[] _DimensionFieldName = new[] {
		"<undefined>",
		"gc.segment1",  "gc.segment2",  "gc.segment3",  "gc.segment4",  "gc.segment5",  "gc.segment6",  "gc.segment7",  "gc.segment8",  "gc.segment9",  "gc.segment10",
		};

		#endregion
	}
}
