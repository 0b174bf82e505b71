/*
 * Imports SAP tables ADRP, AUFK, BKPF, BSEG and BSEG_ADD into the local SQLite database in chunks.
 * Each import builds an OnProcessTable delegate and passes it with the table name and field list
 * to ImportTableChunks. The delegate is called with processFirstChunk to tell the first chunk from
 * later ones; it sets RowCount, RowSkip and the selection criteria on the ReadTable, and marks the
 * end through _endTableExtraction or by returning false. ADRP and AUFK page through key lists by
 * finding the highest key already stored locally. BKPF and BSEG loop over the selected years; the
 * connector type, HANA and the approach type choose between period queries and document-number
 * ranges. Afterwards, SQL deletes remove rows outside the selection.
 */
namespace TALDAVIA.DC
{
	using System;
	using System.Collections.Generic;
	using System.Data.SQLite;

	using ERPConnect;
	using ERPConnect.Utils;

	using GALRENIA.SAP;
	using Properties = GALRENIA.SAP.Properties;

	using TALDAVIA.Base;

	using static TALDAVIA.DC.Common;

	/// <summary>
	/// Implementeringen af GALRENIA, DataCollector SAP ICompanReader interface 
	/// </summary>
	public partial class SAPCompanyReader : ICompanyReader, IDisposable
	{
		/// <summary>
		/// Lower and upper limits for the chunk row count of each table. The ECC BKPF delegates
		/// clamp _chunkRowsCount into the BKPF limits: 1000 becomes 5000 and 800000 becomes 500000.
		/// </summary>
		private const int ChunkRowCountMin_BKPF = 5000;
		private const int ChunkRowCountMax_BKPF = 500000;
		private const int ChunkRowCountMin_BSEG = 5000;
		private const int ChunkRowCountMax_BSEG = 3000000;
		private const int ChunkRowCountMin_FAGL = 5000;
		private const int ChunkRowCountMax_FAGL = 500000;
		private long _total_imported = 0;
		private long _countIncomingPackageRecords = 0;
		private long _duplicatesCount = 0;
		/// <summary>
		/// Set to the key-list size by the ADRP delegate and set back to -1 once ImportADRP
		/// finishes.
		/// </summary>
		private long totalListItemsCount = 0;

		/// <summary>
		/// Set to true by a chunk delegate when the chunk it has just prepared is the last one for
		/// the table.
		/// </summary>
		private bool _endTableExtraction = false;

		private readonly SAPCompany _company;
		private readonly SAPConnection _connection;

		/// <summary>
		/// Approach type for each table. PrimaryKey selects whole years, or FAGLFLEXA document
		/// ranges on ECC. Other values select per period, or BKPF ranges, and add the BSTAT filter.
		/// </summary>
		private readonly SapTableApproachType _faglflexaQueryOptimisation;
		private readonly SapTableApproachType _bkpfQueryOptimisation;
		private readonly SapTableApproachType _bkpfEccQueryOptimisation;
		private readonly SapTableApproachType _bsegQueryOptimisation;
		private readonly bool _showFullRangeInLog;

		private SQLiteConnection _local_db;
		private readonly ImportProgressCallback _progressCallback;
		private readonly ISelection _selection;
		private readonly bool _isHana;

		private SAPSettings _settings;

		private EntitySelectionFlags _failedEntities;

		// process DocumentHeaders range
		private int rangeCountProcessed = 0;
		/// <summary>
		/// rangeCountProcessed is set to 0 before each import call. The ECC BKPF delegate adds the
		/// number of pairs used by each chunk to it, and the HANA delegate sets it to that number.
		/// rangePairsCount holds the pair total of the current range and is set to 0 after
		/// ImportBKPF and ImportBSEG finish.
		/// </summary>
		private int rangePairsCount = 0;

		#region LongRange loop counts
		/// <summary>
		/// RangeInterval is passed to the document-range lookups. rangeMaxCount caps how many BELNR
		/// pairs go into one request: 250 pairs are split into ceil(250/100) = 3 batches of 100,
		/// 100 and 50.
		/// </summary>
		private const int RangeInterval = 300000;
		private const int rangeMaxCount = 100;
		#endregion

		private const string AlphaDigits = "!#-./0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

		#region ADRP
		/// <summary>
		/// Import SAP-table ADRP data into U4BI local database
		/// </summary>
		/// <param name="con">SAP server connection object</param>
		/// <exception cref="ArgumentNullException">if connection is null</exception>
		private void ImportADRP(R3Connection con)
		{
			// A null connection fails at once, before any local or remote work starts.
			if (con == null)
			{
				throw new ArgumentNullException(nameof(con));
			}

			// Holds the local maximum PERSNUMBER from the previous chunk. If the next lookup
			// returns the same value, nothing new arrived and the selection ends.
			string objectValue = string.Empty;

			// Called once per chunk. It rebuilds the key list from USR21, resumes just after the
			// local maximum and sends up to 500 keys as OR criteria. Example with 1200 keys: skip
			// is 0, then 500, then 1000. The last chunk holds 200 keys and sets the end flag. With
			// exactly 1000 keys, the third call finds skip = 1000 and returns false.
			OnProcessTable processTableCustom = delegate (ReadTable table, string[] tableFields, bool processFirstChunk)
			{
				IList<string> list = GetPERSNUMBERfromUSR21();

				// First chunk processing should set the total
				totalListItemsCount = list.Count;

				int count = 0;
				// The 500 both caps the returned rows and sets how many keys go into one OR list.
				table.RowCount = 500;

				// The variable is used to keep the start position of the chunk
				int skip = 0;

				// Get next chunk which starts after the last imported item
				if (!processFirstChunk)
				{
					// When the value is not in the list, IndexOf returns -1 and skip becomes 0.
					string value = Convert.ToString(ExecuteSqLite("SELECT MAX(PERSNUMBER) FROM ADRP", FieldType.String));

					if (value != objectValue)
					{
						objectValue = value;

						// The index of the last item imported + 1 
						skip = list.IndexOf(value) + 1;
					}
					else
					{
						// End of selection
						skip = 2147483647;
					}
				}

				// The int.MaxValue sentinel set when nothing changed makes this test fail, so the
				// delegate returns false.
				if (skip < list.Count)
				{
					count = Math.Min(table.RowCount, list.Count - skip);

					for (int i = 0; i < count; i++)
					{
						// The first key is a plain "PERSNUMBER EQ 'x'" and later keys are appended
						// as "OR ( PERSNUMBER EQ 'y' ) ".
						string crit = "PERSNUMBER EQ " + SAPUtil.SingleQuotes(list[skip + i]);

						if (i > 0)
						{
							crit = "OR ( " + crit + " ) ";
						}

						table.AddCriteria(crit);
					}
				}

				if (list.Count > 0 && skip < list.Count)
				{
					// A chunk with fewer keys than RowCount is the last one. A list that is an
					// exact multiple of 500 ends instead when the next call returns false.
					if (count > 0 && count < table.RowCount)
					{
						// This is the last chunk for this table
						_endTableExtraction = true;
					}

					return true;
				}
				else
				{
					return false;
				}
			};

			ImportTableChunks(con, "ADRP", _adrpFields, processTableCustom);
			// Set back to -1 so that no later table sees the ADRP list size.
			totalListItemsCount = -1; // reset
		}
		#endregion

		#region AUFK
		/// <summary>
		/// Collects distinct AUFNR values from local BSEG table
		/// </summary>
		/// <returns>List of AUFNR</returns>
		private List<string> GetAUFNRfromBSEG()
		{
			// Distinct non-empty AUFNR values from the local BSEG, sorted. BSEG must already be
			// imported. CommandTimeout is in seconds, so 1200 allows 20 minutes.
			List<string> list = new List<string>();
			using (SQLiteCommand aufnrCommand = LocalDB.CreateCommand())
			{
				aufnrCommand.CommandTimeout = 1200;
				aufnrCommand.CommandText = "SELECT DISTINCT AUFNR FROM BSEG WHERE AUFNR <> '' ORDER BY AUFNR";
				using (SQLiteDataReader aufnrReader = aufnrCommand.ExecuteReader())
				{
					while (aufnrReader.Read())
					{
						list.Add(System.Convert.ToString(aufnrReader[0]));
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Collects distinct NPLNR values from local BSEG table
		/// </summary>
		/// <param name="result">List of AUFNR</param>
		/// <returns>List of AUFNR and NPLNR</returns>
		private List<string> GetNPLNRfromBSEG(List<string> result)
		{
			// Appends NPLNR values to the list passed in and returns that same instance. In
			// ImportAUFK, list and aufnr are therefore one object.
			using (SQLiteCommand nplnrCommand = LocalDB.CreateCommand())
			{
				nplnrCommand.CommandTimeout = 1200;
				nplnrCommand.CommandText = "SELECT DISTINCT NPLNR FROM BSEG WHERE NPLNR <> '' ORDER BY NPLNR";
				using (SQLiteDataReader nplnrReader = nplnrCommand.ExecuteReader())
				{
					while (nplnrReader.Read())
					{
						result.Add(System.Convert.ToString(nplnrReader[0]));
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Import SAP-table AUFK data into U4BI local database
		/// </summary>
		/// <param name="con">SAP server connection object</param>
		/// <exception cref="ArgumentNullException">if connection is null</exception>
		private void ImportAUFK(R3Connection con)
		{
			if (con == null)
			{
				throw new ArgumentNullException(nameof(con));
			}

			List<string> list = GetAUFNRfromBSEG();
			List<string> aufnr = GetNPLNRfromBSEG(list);

			// Each query is sorted on its own, and appending NPLNR values breaks that order. The
			// merged list is sorted again so that the keys come out in one order.
			aufnr.Sort();

			int count = 0;
			string highestNumber = string.Empty;

			// Pages through the merged AUFNR/NPLNR list with the same scheme as ADRP: 500 keys per
			// chunk, resuming after the local MAX(AUFNR).
			OnProcessTable processTableCustom = delegate (ReadTable table, string[] tableFields, bool processFirstChunk)
			{
				table.RowCount = 500;

				// The variable is used to keep the start position of the chunk
				int skip = 0;

				// Get next chunk which starts after the last imported item
				if (!processFirstChunk)
				{
					// If the local maximum is not in the list, IndexOf gives -1 and paging
					// restarts at position 0.
					string value = Convert.ToString(ExecuteSqLite("SELECT MAX(AUFNR) FROM AUFK", FieldType.String));

					if (value != highestNumber)
					{
						highestNumber = value;

						// The index of the last item imported + 1 
						skip = aufnr.IndexOf(value) + 1;
					}
					else
					{
						// End of selection
						skip = 2147483647;
					}
				}

				if (skip < aufnr.Count)
				{
					count = Math.Min(table.RowCount, aufnr.Count - skip);

					for (int i = 0; i < count; i++)
					{
						string crit = "AUFNR EQ " + SAPUtil.SingleQuotes(aufnr[skip + i]);

						if (i > 0)
						{
							crit = "OR ( " + crit + " ) ";
						}

						table.AddCriteria(crit);
					}
				}

				if (aufnr.Count > 0 && skip < aufnr.Count)
				{
					// Fewer keys than RowCount means this is the final chunk. An exact multiple of
					// 500 ends when the next call returns false.
					if (count > 0 && count < table.RowCount)
					{
						// This is the last chunk for this table
						_endTableExtraction = true;
					}
					return true;
				}
				else
				{
					return false;
				}
			};

			ImportTableChunks(con, "AUFK", _aufkFields, processTableCustom);
		}
		#endregion

		#region BKPF
		/// <summary>
		/// Import SAP-table BKPF data into U4BI local database
		/// </summary>
		/// <param name="con">SAP server connection object</param>
		private void ImportBKPF(R3Connection con)
		{
			if (con == null)
			{
				throw new ArgumentNullException(nameof(con));
			}

			SapTableApproachType approachType = BkpfQueryOptimisation;
			int firstYear = _selection.General.YearPeriodFirst.Year;
			int lastYear = _selection.General.YearPeriodLast.Year;
			int firstPeriod = _selection.General.YearPeriodFirst.Period;
			int lastPeriod = _selection.General.YearPeriodLast.Period;

			// Loop through the periods
			int year = firstYear;

			if (_connection.Connector is SAPConnectorR3) // R3Connection
			{
				// R3 path. Periods run from firstPeriod in the first year, to lastPeriod in the
				// last year, and 1 to 16 in between. For 2021/10–2022/3 this gives 2021: 10–16 and
				// 2022: 1–3.
				for (; year <= lastYear; year++)
				{
					// If it's the last year, no more periods should be processed 
					int firstRunPeriod = year == firstYear ? firstPeriod : 1;
					int lastRunPeriod = year == lastYear ? lastPeriod : 16;

					// Loop through chunks of table data to avoid timeout and to limit the amount of network data
					rangeCountProcessed = 0;

					// PrimaryKey reads the whole year with period 0. A cancelled import skips the
					// remaining years.
					if (approachType == SapTableApproachType.PrimaryKey)
					{
						if (_selection.Company.Connection.ImportCancelled)
						{
							continue;
						}

						rangeCountProcessed = 0;

						// Period is not set
						ImportBKPF_R3(con, year, 0);
					}
					else
					{
						// Query with restricted months in accordance with given selection
						for (int period = firstRunPeriod; period <= lastRunPeriod; period++)
						{
							rangeCountProcessed = 0;

							if (!_selection.Company.Connection.ImportCancelled)
							{
								rangeCountProcessed = 0;

								// Period is: firstRunPeriod <= period <= lastRunPeriod
								ImportBKPF_R3(con, year, period);
							}
						}
					}
				}

				// WORKAROUND: For a currently unknown reason, the 4AI BKPF selection sometimes brings more than requested.
				if (approachType == SapTableApproachType.PrimaryKey)
				{
					// Remove unwanted, to then delete other to this document type associated entries, e.g. Statistical document (L), Sample document (E), Template (V), Draft/Default document (S)
					using (SQLiteCommand delCmd = LocalDB.CreateCommand())
					{
						// A year-level read returns every period and status. This delete trims
						// periods before firstPeriod in the first year and after lastPeriod in the
						// last year, and removes the BSTAT values from GetBstatFilterForSqlite.
						// For 2021/10–2022/3 it removes GJAHR 2021 MONAT < 10 and GJAHR 2022 MONAT
						// > 3.
						string sqlBstat = GetBstatFilterForSqlite();

						try
						{
							delCmd.CommandTimeout = 1200;
							delCmd.CommandText = string.Format(@"
                                            DELETE  FROM BKPF
                                            WHERE   (GJAHR = {0} AND MONAT < {1})
                                            OR      (GJAHR = {2} AND MONAT > {3})
                                            OR      BSTAT IN ({4});", firstYear, firstPeriod, lastYear, lastPeriod, sqlBstat);
							delCmd.ExecuteNonQuery();
						}
						catch (Exception ex)
						{
							// Any SQLite failure is rethrown as an SAPException that carries the
							// SQL text.
							throw new SAPException(Properties.Resources.MSG_EXECUTE_READER_ERROR, ex, Properties.Resources.MSG_ID_EXECUTE_READER, delCmd.CommandText);
						}
					}
				}
			}
			else if (_connection.Connector is SAPConnectorECC) // AbapConnection
			{
				// ECC path. BKPF rows are selected by document-number ranges, not by period.
				for (; year <= lastYear; year++)
				{
					// AbapConnection doesn't support "BKPF INNER JOIN BSEG" - the solution is to extract BKPF entries according to doc nos from BSEG data (all excessive)
					// BKPF extraction is done here after the BSEG data extraction
					int hanaRangeCount = SAPCompanyReader.rangeMaxCount;
					bool isGreaterOrEqual = false;
					string minDocNr = string.Empty;

					// Loop through chunks of table data to avoid timeout and to limit the amount of network data
					if (IsHana)
					{
						#region BKPF_HANA
						// On HANA, the FAGLFLEXA ranges for the year are fetched once, starting
						// from an empty minimum. They are then sent in batches of rangeMaxCount
						// pairs, each through its own ImportBKPF_ECC_Hana call.
						LongRange docrange = GetDOCNRRangeFromFAGLFLEXA(year, minDocNr, RangeInterval, isGreaterOrEqual);
						if (docrange.Pairs.Count > 0)
						{
							int rest = 0;
							// Ceiling division: 230 pairs give DivRem 2 with rest 30, so 3
							// batches.
							int chunkCount = Math.DivRem(docrange.Pairs.Count, hanaRangeCount, out rest);
							chunkCount = rest > 0 ? chunkCount + 1 : chunkCount;
							int skip = 0;
							for (int i = 0; i < chunkCount; i++)
							{
								if (!_selection.Company.Connection.ImportCancelled)
								{
									LongRange crange = new LongRange();
									int cnt = Math.Min(hanaRangeCount, docrange.Pairs.Count - skip);
									for (int k = 0; k < cnt; k++)
									{
										crange.Insert(docrange.Pairs[k + skip].First, docrange.Pairs[k + skip].Second);
									}
									// skip moves forward a full batch. Only the last batch can be
									// shorter, through cnt.
									skip = skip + hanaRangeCount;

									rangeCountProcessed = 0;
									ImportBKPF_ECC_Hana(con, year, crange);
								}
							}
						}
						#endregion

					}
					else if (!_selection.Company.Connection.ImportCancelled)
					{
						rangeCountProcessed = 0;
						// Without HANA, ImportBKPF_ECC pages through the ranges itself, one year
						// per call.
						ImportBKPF_ECC(con, year);
					}
				}

				// WORKAROUND: For a currently unknown reason, the 4AI BKPF selection sometimes brings more than requested
				using (SQLiteCommand delCmd = LocalDB.CreateCommand())
				{
					delCmd.CommandTimeout = 1200;
					// Keeps only BKPF rows that have a FAGLFLEXA row with the same document number
					// and year. FAGLFLEXA must be loaded locally before this runs, or every BKPF
					// row is deleted.
					delCmd.CommandText = "DELETE FROM BKPF WHERE BELNR NOT IN (SELECT F.DOCNR \r\n" +
										 "                                                                             FROM FAGLFLEXA F\r\n" +
										 "                                                                             WHERE F.DOCNR = BKPF.BELNR AND F.RYEAR = BKPF.GJAHR);";
					try
					{
						delCmd.ExecuteNonQuery();
					}
					catch (Exception ex)
					{
						throw new SAPException(Properties.Resources.MSG_EXECUTE_READER_ERROR, ex, Properties.Resources.MSG_ID_EXECUTE_READER, delCmd.CommandText);
					}
				}
			}
			else
			{
				// Any connector other than the R3 and ECC ones stops the import.
				throw new NotSupportedException("Unknown SAP connector type.");
			}
			rangePairsCount = 0;
		}

		/// <summary>
		/// Reads BKPF for one company and year. In PrimaryKey mode it reads the whole year;
		/// otherwise it reads the given period with the BSTAT filter. The delegate never sets
		/// _endTableExtraction and always returns true.
		/// </summary>
		private void ImportBKPF_R3(R3Connection con, int year, int period)
		{
			OnProcessTable processTableCustom = delegate (ReadTable table, string[] tableFields, bool processFirstChunk)
			{
				// Set count in accordance with sap type and release version
				table.RowCount = _chunkRowsCount > 2000000 ? 2000000 : _chunkRowsCount < ChunkRowCountMin_BKPF ? ChunkRowCountMin_BKPF : _chunkRowsCount;
				string companyId = SAPUtil.SingleQuotes(_company.ID);

				// Skip header row if more rows - skip set on first row
				if (!processFirstChunk)
				{
					table.RowSkip = 1;
				}

				table.AddCriteria("BUKRS EQ " + companyId);
				// Excludes rows whose BELNR is not greater than a single space, such as blank
				// document numbers.
				table.AddCriteria(" AND ( BELNR GT " + SAPUtil.SingleQuotes(" ") + " ) ");

				if (BkpfQueryOptimisation == SapTableApproachType.PrimaryKey)
				{
					table.AddCriteria(" AND ( GJAHR EQ " + year + " ) ");
					_progressCallback(0, 0, $" > > Year: {year} ");
				}
				else
				{
					table.AddCriteria("AND ( GJAHR EQ " + year + " AND MONAT EQ " + period + " ) ");
					AddBSTATFilter(table, _filter_BSTAT);
					_progressCallback(0, 0, $" > > Year-Period: {year}-{period} ");
				}

				return true;
			};

			ImportTableChunks(con, "bkpf", _bkpfFields, processTableCustom);
		}

		/// <summary>
		/// Pages through the year's FAGLFLEXA document ranges. After each chunk, the local
		/// MAX(BELNR) becomes the start of the next range lookup.
		/// </summary>
		protected void ImportBKPF_ECC(R3Connection con, int year)
		{
			string companyId = SAPUtil.SingleQuotes(_company.ID);
			int lastYear = _selection.General.YearPeriodLast.Year;

			string minBelnr = string.Empty;
			int hannaRangeCount = SAPCompanyReader.rangeMaxCount;
			string previousBelnr = string.Empty;
			bool isGreaterOrEqual = false;
			LongRange belnrRange = GetDOCNRRangeFromFAGLFLEXA(year, minBelnr, RangeInterval, isGreaterOrEqual);
			// copy to declare UInt64 value
			LongRange fullBelnrRange = belnrRange;
			rangePairsCount = belnrRange.Pairs.Count;
			string lastRangeLastItem = string.Empty;
			// lastRangeLastItem is the end of the final pair in the first lookup. Reaching it
			// marks the last chunk.
			if (fullBelnrRange.Pairs.Count > 0)
			{
				ulong rangeLastItem = 0;
				// D10 pads to ten digits, so 1234 becomes "0000001234". The padded text is parsed
				// back to a number before UInt64ToString is applied.
				string lastItemStr = fullBelnrRange.Pairs[fullBelnrRange.Pairs.Count - 1].Second.ToString("D10");
				if (UInt64.TryParse(lastItemStr, out rangeLastItem))
				{
					lastRangeLastItem = UInt64ToString(rangeLastItem);
				}
			}

			OnProcessTable processTableCustom = (table, tableFields, processFirstChunk) =>
			{
				// Set count in accordance with sap type and release version
				table.RowCount = _chunkRowsCount > ChunkRowCountMax_BKPF ? ChunkRowCountMax_BKPF : _chunkRowsCount < ChunkRowCountMin_BKPF ? ChunkRowCountMin_BKPF : _chunkRowsCount;
				table.AddCriteria("BUKRS EQ " + companyId);
				minBelnr = string.Empty;
				if (!processFirstChunk)
				{
					// On later chunks, the highest BELNR stored for this year becomes the new
					// start.
					minBelnr = Convert.ToString(ExecuteSqLite("SELECT MAX(BELNR) AS BELNR FROM BKPF WHERE GJAHR = " + year, FieldType.String));
					// If the maximum has not moved, or there is none, the start falls back to the
					// end of the current batch, which is pair min(100, count) − 1.
					if (minBelnr == previousBelnr || String.IsNullOrEmpty(minBelnr))
					{
						int lfrangeIndex = Math.Min(hannaRangeCount, belnrRange.Pairs.Count);
						ulong rangeLastItem = 0;
						string lastItemStr = belnrRange.Pairs[lfrangeIndex - 1].Second.ToString("D10");
						if (UInt64.TryParse(lastItemStr, out rangeLastItem))
						{
							minBelnr = UInt64ToString(rangeLastItem);
						}
					}
					else
					{
						// If the maximum went down numerically, the same batch-end fallback is
						// used.
						long cMinBelnr = ConvertDocumentToLong(Convert.ToString(minBelnr), false);
						long cPreviousBelnr = ConvertDocumentToLong(Convert.ToString(previousBelnr), false);
						if (cMinBelnr < cPreviousBelnr)
						{
							int lfrangeIndex = Math.Min(hannaRangeCount, belnrRange.Pairs.Count);
							ulong rangeLastItem = 0;
							if (UInt64.TryParse(belnrRange.Pairs[lfrangeIndex - 1].Second.ToString("D10"), out rangeLastItem))
							{
								minBelnr = UInt64ToString(rangeLastItem);
							}
						}
					}
					// set flag when no data
					if (minBelnr.CompareTo(lastRangeLastItem) == 0)
					{
						// This is the last chunk for this table
						_endTableExtraction = true;
					}

					// Ranges are fetched again starting at minBelnr, with isGreaterOrEqual false.
					// An empty result ends the table and skips this chunk.
					if (!String.IsNullOrEmpty(minBelnr))
					{
						belnrRange.Clear();
						belnrRange = GetDOCNRRangeFromFAGLFLEXA(year, minBelnr, RangeInterval, isGreaterOrEqual);
						if (belnrRange.Pairs.Count < 1)
						{
							_endTableExtraction = true;
							return false;
						}
					}
					// Kept so the next call can tell whether the local maximum has moved.
					previousBelnr = minBelnr;
				}
				if (belnrRange.Pairs.Count > 0)
				{
					// Builds "AND ( ( BELNR GE 'a' AND BELNR LE 'b' ) OR ( … ) )" over at most
					// rangeMaxCount pairs. A bound that fails to parse becomes ''.
					int lfrangeIndex = Math.Min(hannaRangeCount, belnrRange.Pairs.Count);
					table.AddCriteria("AND (");
					for (int i = 0; i < lfrangeIndex; i++)
					{
						ulong rangeLastItem = 0;
						string firstItem = belnrRange.Pairs[i].First.ToString("D10");
						string from = "''";
						if (UInt64.TryParse(firstItem, out rangeLastItem))
						{
							from = SAPUtil.SingleQuotes(UInt64ToString(rangeLastItem));
						}
						rangeLastItem = 0;
						string lastItem = belnrRange.Pairs[i].Second.ToString("D10");
						string to = "''";
						if (UInt64.TryParse(lastItem, out rangeLastItem))
						{
							to = SAPUtil.SingleQuotes(UInt64ToString(rangeLastItem));
						}
						string selectStr = "( BELNR GE " + from + " AND BELNR LE " + to + " ) ";

						if (ShowFullRangeInLog)
						{
							_progressCallback(0, 0, $" > > {year}: BELNR [{from},{to}]");
						}

						if (i > 0)
						{
							selectStr = " OR " + selectStr;
						}

						table.AddCriteria(selectStr);
					}
					table.AddCriteria(")");

					// Adds up across the chunks of this call; the caller set it to 0 beforehand.
					rangeCountProcessed = rangeCountProcessed + lfrangeIndex;

					{
						// When the full log is off, one line shows the span from the first pair's
						// start to the last used pair's end.
						var firstItem = belnrRange.Pairs[0].First.ToString("D10");
						ulong rangeLastItem = 0;
						string from = "''";
						if (UInt64.TryParse(firstItem, out rangeLastItem))
						{
							from = SAPUtil.SingleQuotes(UInt64ToString(rangeLastItem));
						}
						rangeLastItem = 0;
						var lastItem = belnrRange.Pairs[lfrangeIndex - 1].Second.ToString("D10");
						string to = "''";
						if (UInt64.TryParse(lastItem, out rangeLastItem))
						{
							to = SAPUtil.SingleQuotes(UInt64ToString(rangeLastItem));
						}

						// show formated msg 
						if (!ShowFullRangeInLog)
						{
                            _progressCallback(0, 0, $" > > {year}: BELNR [{from},{to}]");
						}
					}
				}
				else
				{
					_progressCallback(0, 0, $" > > {year}: no documents selected");
				}

				// The year filter is added after the BELNR block, whether or not any pairs exist.
				table.AddCriteria("AND ( GJAHR EQ " + year + " ) ");

				// PrimaryKey mode skips the BSTAT filter here.
				if (BkpfQueryOptimisation != SapTableApproachType.PrimaryKey)
				{
					AddBSTATFilter(table, _filter_BSTAT);
				}

				if (year > lastYear)
				{
					// This is the last chunk for this table
					_endTableExtraction = true;
				}

				return true;
			};

			// No ranges means no request to SAP for this year.
			if (belnrRange.Pairs.Count > 0)
			{
				// Import from system
				ImportTableChunks(con, "bkpf", _bkpfFields, processTableCustom);
			}
		}

		/// <summary>
		/// Imports one batch of at most rangeMaxCount pairs already sliced by the caller. Unlike
		/// ImportBKPF_ECC, it does not fetch new ranges between chunks.
		/// </summary>
		protected void ImportBKPF_ECC_Hana(R3Connection con, int year, LongRange belnrRange)
		{
			string companyId = SAPUtil.SingleQuotes(_company.ID);
			int lastYear = _selection.General.YearPeriodLast.Year;
			int hannaRangeCount = SAPCompanyReader.rangeMaxCount;
			// full list for counter
			rangePairsCount = belnrRange.Pairs.Count;

			OnProcessTable processTableCustom = (table, tableFields, processFirstChunk) =>
			{
				// Set count in accordance with sap type and release version
				table.RowCount = _chunkRowsCount > ChunkRowCountMax_BKPF ? ChunkRowCountMax_BKPF : _chunkRowsCount < ChunkRowCountMin_BKPF ? ChunkRowCountMin_BKPF : _chunkRowsCount;
				table.AddCriteria("BUKRS EQ " + companyId);
				
				// Skip header row
				if (!processFirstChunk)
				{
					table.RowSkip = 1;
				}

				// The same OR block of BELNR GE/LE pairs as in ImportBKPF_ECC, limited to the
				// first rangeMaxCount pairs.
				if (belnrRange.Pairs.Count > 0)
				{
					int lfrangeIndex = Math.Min(hannaRangeCount, belnrRange.Pairs.Count);
					table.AddCriteria("AND (");
					for (int i = 0; i < lfrangeIndex; i++)
					{
						ulong rangeLastItem = 0;
						string firstItem = belnrRange.Pairs[i].First.ToString("D10");
						string from = "''";
						if (UInt64.TryParse(firstItem, out rangeLastItem))
						{
							from = SAPUtil.SingleQuotes(UInt64ToString(rangeLastItem));
						}
						rangeLastItem = 0;
						string lastItem = belnrRange.Pairs[i].Second.ToString("D10");
						string to = "''";
						if (UInt64.TryParse(lastItem, out rangeLastItem))
						{
							to = SAPUtil.SingleQuotes(UInt64ToString(rangeLastItem));
						}
						string selectStr = "( BELNR GE " + from + " AND BELNR LE " + to + " ) ";
						if (ShowFullRangeInLog)
						{
							_progressCallback(0, 0, $" > > {year}: BELNR [{from},{to}]");
						}

						if (i > 0)
						{
							selectStr = " OR " + selectStr;
						}

						table.AddCriteria(selectStr);
					}
					table.AddCriteria(")");

					{
						var firstItem = belnrRange.Pairs[0].First.ToString("D10");
						ulong value1 = 0;
						string from = "''";
						if (UInt64.TryParse(firstItem, out value1))
							from = SAPUtil.SingleQuotes(UInt64ToString(value1));

						// last item from rezults
						var lastItem = belnrRange.Pairs[lfrangeIndex - 1].Second.ToString("D10");
						ulong value2 = 0;
						string to = "''";
						if (UInt64.TryParse(lastItem, out value2))
							to = SAPUtil.SingleQuotes(UInt64ToString(value2));
						// show formated msg 
						if (!ShowFullRangeInLog && table.RowSkip != 1)
							_progressCallback(0, 0, $" > > {year}: BELNR [{from},{to}]");
					}

					// Set, not added, because each call handles exactly one batch.
					rangeCountProcessed = lfrangeIndex;
				}
				else
				{
					_progressCallback(0, 0, $" > > {year}: no documents selected");
				}

				// Every chunk is restricted to the requested fiscal year.
				table.AddCriteria("AND ( GJAHR EQ " + year + " ) ");

				if (BkpfQueryOptimisation != SapTableApproachType.PrimaryKey)
				{
					AddBSTATFilter(table, _filter_BSTAT);
				}

				if (year > lastYear)
				{
					// This is the last chunk for this table
					_endTableExtraction = true;
				}

				return true;
			};

			if (belnrRange.Pairs.Count > 0)
			{
				// Import from system
				ImportTableChunks(con, "bkpf", _bkpfFields, processTableCustom);
			}
		}
		#endregion

		#region BSEG
		/// <summary>
		/// Import SAP-table BSEG data into U4BI local database
		/// </summary>
		/// <param name="con">SAP server connection object</param>
		private void ImportBSEG(R3Connection con)
		{
			// Loops over the selected years. On HANA it sends document ranges in batches;
			// otherwise it passes the whole year to ImportBSEG_R3_ECC. Afterwards it removes rows
			// according to connector and approach type.
			if (con == null)
			{
				throw new ArgumentNullException(nameof(con));
			}

			SapTableApproachType approachType = BsegQueryOptimisation;

			int firstYear = _selection.General.YearPeriodFirst.Year;
			int lastYear = _selection.General.YearPeriodLast.Year;

			int year = firstYear;
			int hannaRangeCount = SAPCompanyReader.rangeMaxCount;
			// BSEG range lookups pass true, while the BKPF ECC lookups pass false.
			bool isGreaterOrEqual = true;
			string minDocNr = string.Empty;
			for (; year <= lastYear; year++)
			{
				// HANA - works better when reading in chunks using belnr range
				if (IsHana)
				{
					LongRange docrange;
					// FAGLFLEXA supplies the ranges only for ECC with PrimaryKey. All other cases
					// use GetBELNRRangeFromBKPF.
					if ((_connection.Connector is SAPConnectorECC) && (BsegQueryOptimisation == SapTableApproachType.PrimaryKey))
					{
						docrange = GetDOCNRRangeFromFAGLFLEXA(year, minDocNr, RangeInterval, isGreaterOrEqual);
					}
					else
					{
						docrange = GetBELNRRangeFromBKPF(year, minDocNr, RangeInterval);
					}
					if (docrange.Pairs.Count > 0)
					{
						int rest = 0;
						// Ceiling division into batches of rangeMaxCount pairs. For example, 100
						// pairs make one batch and 101 make two.
						int chunkCount = Math.DivRem(docrange.Pairs.Count, hannaRangeCount, out rest);
						chunkCount = rest > 0 ? chunkCount + 1 : chunkCount;
						int skip = 0;
						for (int i = 0; i < chunkCount; i++)
						{
							if (!_selection.Company.Connection.ImportCancelled)
							{
								LongRange crange = new LongRange();
								int cnt = Math.Min(hannaRangeCount, docrange.Pairs.Count - skip);
								for (int k = 0; k < cnt; k++)
								{
									crange.Insert(docrange.Pairs[k + skip].First, docrange.Pairs[k + skip].Second);
								}
								skip = skip + hannaRangeCount;

								rangeCountProcessed = 0;
								ImportBSEG_R3_ECC_Hana(con, year, crange);
							}
						}
					}
				}
				else if (!_selection.Company.Connection.ImportCancelled)
				{
					rangeCountProcessed = 0;
					// Without HANA, the year is handed to ImportBSEG_R3_ECC in one call.
					ImportBSEG_R3_ECC(con, year);
				}
			}

			using (SQLiteCommand delCmd = LocalDB.CreateCommand())
			{
				// ECC with PrimaryKey: drops BSEG rows whose document number and year have no
				// FAGLFLEXA row.
				if (_connection.Connector is SAPConnectorECC && approachType == SapTableApproachType.PrimaryKey)
				{
					delCmd.CommandTimeout = 1200;
					delCmd.CommandText = "DELETE FROM BSEG WHERE BELNR NOT IN (SELECT F.DOCNR \r\n" +
										 "                                                                        FROM FAGLFLEXA F\r\n" +
										 "                                                                        WHERE F.DOCNR = BSEG.BELNR AND F.RYEAR = BSEG.GJAHR);";
					try
					{
						delCmd.ExecuteNonQuery();
					}
					catch (Exception ex)
					{
						throw new SAPException(Properties.Resources.MSG_EXECUTE_READER_ERROR, ex, Properties.Resources.MSG_ID_EXECUTE_READER, delCmd.CommandText);
					}
				}
				// R3 with PrimaryKey: drops the UMSKZ values that GetUmskzFilterForSqlite returns.
				if (_connection.Connector is SAPConnectorR3 && approachType == SapTableApproachType.PrimaryKey)
				{
					string sqlUmskz = GetUmskzFilterForSqlite();

					try
					{
						delCmd.CommandTimeout = 1200;
						delCmd.CommandText = string.Format(@"
                                            DELETE  FROM BSEG
                                            WHERE   UMSKZ IN ({0});", sqlUmskz);
						delCmd.ExecuteNonQuery();
					}
					catch (Exception ex)
					{
						throw new SAPException(Properties.Resources.MSG_EXECUTE_READER_ERROR, ex, Properties.Resources.MSG_ID_EXECUTE_READER, delCmd.CommandText);
					}
				}
			}
			// Cleared so that a later table starts without a stale pair count.
			rangePairsCount = 0;
		}

		/// <summary>
		/// Works like ImportBSEG but fills BSEG_ADD. On HANA the range source depends only on the
		/// approach type, not on the connector type.
		/// </summary>
		private void ImportBSEG_ADD(R3Connection con)
		{
			if (con == null)
			{
				throw new ArgumentNullException(nameof(con));
			}

			int firstYear = _selection.General.YearPeriodFirst.Year;
			int lastYear = _selection.General.YearPeriodLast.Year;

			int year = firstYear;
			int hannaRangeCount = SAPCompanyReader.rangeMaxCount;
			bool isGreaterOrEqual = true;
			string minDocNr = string.Empty;
			for (; year <= lastYear; year++)
			{
				// HANA - works better when reading in chunks using belnr range
				if (IsHana)
				{
					LongRange docrange;
					if (BsegQueryOptimisation == SapTableApproachType.PrimaryKey)
					{
						// PrimaryKey takes ranges from FAGLFLEXA on any connector; other modes use
						// GetBELNRRangeFromBKPF.
						docrange = GetDOCNRRangeFromFAGLFLEXA(year, minDocNr, RangeInterval, isGreaterOrEqual);
					}
					else
					{
						docrange = GetBELNRRangeFromBKPF(year, minDocNr, RangeInterval);
					}
					if (docrange.Pairs.Count > 0)
					{
						int rest = 0;
						int chunkCount = Math.DivRem(docrange.Pairs.Count, hannaRangeCount, out rest);
						chunkCount = rest > 0 ? chunkCount + 1 : chunkCount;
						int skip = 0;
						for (int i = 0; i < chunkCount; i++)
						{
							if (!_selection.Company.Connection.ImportCancelled)
							{
								LongRange crange = new LongRange();
								int cnt = Math.Min(hannaRangeCount, docrange.Pairs.Count - skip);
								for (int k = 0; k < cnt; k++)
								{
									crange.Insert(docrange.Pairs[k + skip].First, docrange.Pairs[k + skip].Second);
								}
								skip = skip + hannaRangeCount;

								rangeCountProcessed = 0;
								ImportBSEG_ADD_ECC_Hana(con, year, crange);
							}
						}
					}
				}
				else if (!_selection.Company.Connection.ImportCancelled)
				{
					rangeCountProcessed = 0;
					ImportBSEG_ADD_ECC(con, year);
				}
			}

			using (SQLiteCommand delCmd = LocalDB.CreateCommand())
			{
				delCmd.CommandTimeout = 1200;
				// This FAGLFLEXA orphan delete runs for every connector and approach type, so
				// FAGLFLEXA must be loaded first.
				delCmd.CommandText = "DELETE FROM BSEG_ADD WHERE BELNR NOT IN (SELECT F.DOCNR \r\n" +
									 "                                                                             FROM FAGLFLEXA F\r\n" +
									 "                                                                             WHERE F.DOCNR = BSEG_ADD.BELNR AND F.RYEAR = BSEG_ADD.GJAHR);";
				try
				{
					delCmd.ExecuteNonQuery();
				}
				catch (Exception ex)
				{
					throw new SAPException(Properties.Resources.MSG_EXECUTE_READER_ERROR, ex, Properties.Resources.MSG_ID_EXECUTE_READER, delCmd.CommandText);
				}
			}
			// Cleared after BSEG_ADD, as after the other range-based imports.
			rangePairsCount = 0;
		}
		#endregion
	}
}
