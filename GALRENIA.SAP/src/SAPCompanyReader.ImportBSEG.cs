/*
 * Reads SAP tables into a local SQLite store through ImportTableChunks. Each method passes an
 * OnProcessTable callback that sets the row count and selection criteria of a ReadTable before
 * every chunk. The BSEG and BSEG_ADD readers page through document numbers: a range of number
 * pairs comes from GetDOCNRRangeFromFAGLFLEXA or GetBELNRRangeFromBKPF, and at most one block of
 * pairs is turned into BELNR criteria per chunk. The non-Hana versions restart each later chunk
 * from the highest BELNR already stored locally, while the Hana versions and the other readers set
 * RowSkip to 1 after the first chunk. The callbacks share class fields such as
 * _endTableExtraction, rangePairsCount and rangeCountProcessed, and ImportBSXX runs one chunked
 * import per batch of 500 partner numbers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using ERPConnect;
using ERPConnect.Utils;
using TALDAVIA.Base;

namespace TALDAVIA.DC
{	
	/// <summary>
	/// Classe gérant une Company SAP spécifiquement, via SAP Connector (Theobald Software GmbH).
	/// </summary>
	public partial class SAPCompanyReader : ICompanyReader, IDisposable
	{
        /// <summary>
        /// Requête pour récupérer la table BSEG, le paramètre contient l'exercice à utiliser.
        /// </summary>
        private void ImportBSEG_R3_ECC(R3Connection con, int year)
        {
            // Last year of the selection; a callback running for any year beyond it sets
            // _endTableExtraction.
            int yearLast = _selection.General.YearPeriodLast.Year;
            // Company code, quoted once through SAPUtil.SingleQuotes and reused in every chunk's
            // BUKRS criterion.
            string bukrs = SAPUtil.SingleQuotes(_company.ID);
            // Restart document number shared with the callback; the initial range is requested
            // with this empty value, and later chunks overwrite it.
            string minBelnr = string.Empty;

            // Restart document chosen for the previous chunk. If the local MAX(BELNR) equals it or
            // is numerically lower, the callback treats the stored data as not having advanced.
            string previousBelnr = string.Empty;
            // Passed only to GetDOCNRRangeFromFAGLFLEXA, both for the initial range and for every
            // rebuild.
            bool isGreaterOrEqual = true;
            // The FAGLFLEXA source is used only for an ECC connector combined with the PrimaryKey
            // approach; any other combination reads the range from BKPF.
            LongRange range = (_connection.Connector is SAPConnectorECC && BsegQueryOptimisation == Common.SapTableApproachType.PrimaryKey) ?
                GetDOCNRRangeFromFAGLFLEXA(year, minBelnr, RangeInterval, isGreaterOrEqual) : GetBELNRRangeFromBKPF(year, minBelnr, RangeInterval);

            // Publishes the pair count of the initial range to the shared rangePairsCount; ranges
            // rebuilt inside the callback do not update it.
            rangePairsCount = range.Pairs.Count;

            // Zero-padded end of the last pair of the initial range. A later restart document
            // equal to it flags the end of extraction. It stays empty when the range has no pairs.
            string lastRangeLastItem = string.Empty;
            if (range.Pairs.Count > 0)
            {
                ulong lastNumber;
                // ToString("D10") pads to ten digits, so 4711 gives 0000004711. A value that fails
                // ulong parsing, such as a negative one, leaves the marker empty.
                if (ulong.TryParse(range.Pairs[range.Pairs.Count - 1].Second.ToString("D10"), out lastNumber))
                    lastRangeLastItem = lastNumber.ToString("D10");
            }

            // Runs before each chunk read by ImportTableChunks. It adds BUKRS, the BELNR pair
            // block, GJAHR and, outside PrimaryKey, the UMSKZ filter in that order, because each
            // later criterion begins with AND.
            OnProcessTable OnProcessTable = (table, tableFields, processFirstChunk) =>
            {
                // Clamps the chunk size: values below 5000 become 5000 and values above
                // ChunkRowCountMax_BSEG become that maximum. For example, 3000 gives 5000.
                table.RowCount = _chunkRowsCount > ChunkRowCountMax_BSEG ? ChunkRowCountMax_BSEG : (_chunkRowsCount < 5000 ? 5000 : _chunkRowsCount);

                // Company
                table.AddCriteria("BUKRS EQ " + bukrs);               

                // Reset on every call, so the first chunk keeps an empty restart value and skips
                // the restart logic.
                minBelnr = string.Empty;
                // Later chunks do not use RowSkip. Instead they rebuild the document range,
                // starting from what has already been stored locally.
                if (!processFirstChunk)
                {
                    // On récupère le max belnr en import actuel (à mettre jour dans le else if plus bas)
                    minBelnr = System.Convert.ToString(ExecuteSqLite(@"SELECT MAX(BELNR) AS BELNR FROM BSEG " +
                                @"WHERE GJAHR = " + year, FieldType.String));

                    // When there is no progress or the local table is empty, the callback restarts
                    // from the end of the last pair in the current block, at index
                    // min(rangeMaxCount, count) - 1. With 250 pairs and rangeMaxCount 100, that is
                    // the end of pair 99.
                    if (minBelnr == previousBelnr || string.IsNullOrEmpty(minBelnr))
                    {
                        int i = Math.Min(rangeMaxCount, range.Pairs.Count);
                        ulong tempNumber;
                        if (ulong.TryParse(range.Pairs[i - 1].Second.ToString("D10"), out tempNumber))
                            minBelnr = tempNumber.ToString("D10");
                    }
                    else
                    {
                        // Compares both document numbers as numbers through ConvertDocumentToLong.
                        // A MAX lower than the previous restart falls back to the end of the
                        // current block, just like no progress.
                        long temp = ConvertDocumentToLong(minBelnr, false);
                        long temp2 = ConvertDocumentToLong(previousBelnr, false);

                        if (temp < temp2)
                        {
                            int i = Math.Min(rangeMaxCount, range.Pairs.Count);
                            ulong tempNumber;
                            if (ulong.TryParse(range.Pairs[i - 1].Second.ToString("D10"), out tempNumber))
                                minBelnr = tempNumber.ToString("D10");
                        }
                    }

                    // Reaching the end of the initial range's last pair marks the table as
                    // finished, but the current chunk still builds its criteria and returns true.
                    if (minBelnr.CompareTo(lastRangeLastItem) == 0)
                    {
                        _endTableExtraction = true;
                    }

                    // Deletes this year's local rows for the restart document before the range is
                    // rebuilt from it, dropping whatever the previous chunk stored for that
                    // document. The delete runs even when minBelnr is empty.
                    using (SQLiteCommand cmdDel = LocalDB.CreateCommand())
                    {
                        try
                        {
                            // Allows the delete up to 1200 seconds.
                            cmdDel.CommandTimeout = 1200;
                            cmdDel.CommandText = @"DELETE FROM BSEG " +
                                                @"WHERE BELNR = @belnr" +
                                                @" AND GJAHR = " + year;
                            cmdDel.Parameters.AddWithValue("@belnr", minBelnr);
                            // Any exception from the delete is caught and ignored, and the chunk
                            // carries on.
                            cmdDel.ExecuteNonQuery();
                        }
                        catch (Exception ex) { }
                    }

                    // The range is rebuilt only when a restart document exists; otherwise the
                    // previous range and block are sent again.
                    if (!string.IsNullOrEmpty(minBelnr))
                    {
                        range.Clear();
                        range = (_connection.Connector is SAPConnectorECC && BsegQueryOptimisation == Common.SapTableApproachType.PrimaryKey) ?
                            GetDOCNRRangeFromFAGLFLEXA(year, minBelnr, RangeInterval, isGreaterOrEqual) : GetBELNRRangeFromBKPF(year, minBelnr, RangeInterval);

                        // An empty rebuilt range ends extraction, and the callback returns false
                        // before any BELNR criteria are added.
                        if (range.Pairs.Count < 1)
                        {
                            _endTableExtraction = true;
                            return false;
                        }
                    }
                    // Remembered so the next chunk can detect an unchanged or lower local
                    // MAX(BELNR).
                    previousBelnr = minBelnr;
                }

                // Sends only the first min(rangeMaxCount, count) pairs as one OR-joined group.
                // Pairs (100,199) and (300,350) give AND ( ( BELNR GE 0000000100 AND BELNR LE
                // 0000000199 ) OR ( BELNR GE 0000000300 AND BELNR LE 0000000350 ) ), each bound
                // quoted.
                if (range.Pairs.Count > 0)
                {
                    int rCount = Math.Min(rangeMaxCount, range.Pairs.Count);
                    table.AddCriteria("AND (");
                    for (int i = 0; i < rCount; ++i)
                    {
                        ulong number;
                        // Both bounds are padded to ten digits before quoting. A bound that fails
                        // ulong parsing becomes '' (two single quotes).
                        string firstValue = ulong.TryParse(range.Pairs[i].First.ToString("D10"), out number) ? SAPUtil.SingleQuotes(number.ToString("D10")) : "''";
                        string secondValue = ulong.TryParse(range.Pairs[i].Second.ToString("D10"), out number) ? SAPUtil.SingleQuotes(number.ToString("D10")) : "''";
                        string sqlString = "( BELNR GE " + firstValue + " AND BELNR LE " + secondValue + " ) ";
                        // With ShowFullRangeInLog every pair is logged here. Otherwise one summary
                        // line, from the block's first start to its last end, is logged after the
                        // loop.
                        if (ShowFullRangeInLog) _progressCallback(0, 0, string.Format(" > > {2}: BELNR [{0},{1}]", firstValue, secondValue, year), null, false);

                        // The first pair gets no OR prefix, so the group reads AND ( pair OR pair
                        // ... ).
                        if (i > 0)
                        {
                            sqlString = " OR " + sqlString;
                        }

                        table.AddCriteria(sqlString);
                    }

                    table.AddCriteria(")");

                    ulong logNumber;
                    string firstValueLog = ulong.TryParse(range.Pairs[0].First.ToString("D10"), out logNumber) ? SAPUtil.SingleQuotes(logNumber.ToString("D10")) : "''";
                    string secondValueLog = ulong.TryParse(range.Pairs[rCount - 1].Second.ToString("D10"), out logNumber) ? SAPUtil.SingleQuotes(logNumber.ToString("D10")) : "''";

                    if (!ShowFullRangeInLog) _progressCallback(0, 0, string.Format(" > > {2}: BELNR [{0},{1}]", firstValueLog, secondValueLog, year), null, false);

                    // Added to the running total across chunks, unlike the Hana variants, which
                    // overwrite it.
                    rangeCountProcessed += rCount;
                }
                else
                {
                    // With no pairs, the read is limited only by BUKRS, GJAHR and, outside
                    // PrimaryKey, the UMSKZ filter.
                    _progressCallback(0, 0, string.Format(" > > {0}: no documents selected",year), null, false);
                }               

                table.AddCriteria($"AND ( GJAHR EQ { year } ) ");
                // The UMSKZ filter is added only when the approach is not PrimaryKey.
                if (BsegQueryOptimisation != Common.SapTableApproachType.PrimaryKey)
                {
                    AddUMSKZFilter(table);
                }

                // A year past the selection's last year ends extraction after this chunk.
                if (year > yearLast)
                    _endTableExtraction = true;

                return true;
            };
            
            // Nothing is read from SAP when the initial range is empty.
            if (range.Pairs.Count > 0)
                ImportTableChunks(con, "bseg", _bsegFields, OnProcessTable);
        }

        /// <summary>
        /// The caller supplies the range, and it is never rebuilt here, so every chunk sends the
        /// same leading block of pairs and later chunks differ only by RowSkip.
        /// </summary>
        private void ImportBSEG_R3_ECC_Hana(R3Connection con, int year, LongRange range)
        {            
            int yearLast = _selection.General.YearPeriodLast.Year;
            string bukrs = SAPUtil.SingleQuotes(_company.ID);

            string minBelnr = string.Empty;
            // At most 100 pairs go into the BELNR group of each chunk.
            int blockSize = 100;
            rangePairsCount = range.Pairs.Count;

            OnProcessTable OnProcessTable = (table, tableFields, processFirstChunk) =>
            {
                table.RowCount = _chunkRowsCount > ChunkRowCountMax_BSEG ? ChunkRowCountMax_BSEG : (_chunkRowsCount < 5000 ? 5000 : _chunkRowsCount);

                // Company
                table.AddCriteria("BUKRS EQ " + bukrs);               

                minBelnr = string.Empty;
                // Later chunks set RowSkip to 1 instead of rebuilding the range from locally
                // stored data.
                if (!processFirstChunk)
                    table.RowSkip = 1;                

                if (range.Pairs.Count > 0)
                {
                    int rCount = Math.Min(blockSize, range.Pairs.Count);
                    table.AddCriteria("AND (");
                    for (int i = 0; i < rCount; ++i)
                    {
                        ulong number;
                        string firstValue = ulong.TryParse(range.Pairs[i].First.ToString("D10"), out number) ? SAPUtil.SingleQuotes(number.ToString("D10")) : "''";
                        string secondValue = ulong.TryParse(range.Pairs[i].Second.ToString("D10"), out number) ? SAPUtil.SingleQuotes(number.ToString("D10")) : "''";
                        string sqlString = "( BELNR GE " + firstValue + " AND BELNR LE " + secondValue + " ) ";
                        if (ShowFullRangeInLog) _progressCallback(0, 0, string.Format(" > > {2}: BELNR [{0},{1}]", firstValue, secondValue, year), null, false);

                        if (i > 0)
                        {
                            sqlString = " OR " + sqlString;
                        }

                        table.AddCriteria(sqlString);
                    }

                    table.AddCriteria(")");

                    ulong logNumber;
                    string firstValueLog = ulong.TryParse(range.Pairs[0].First.ToString("D10"), out logNumber) ? SAPUtil.SingleQuotes(logNumber.ToString("D10")) : "''";
                    string secondValueLog = ulong.TryParse(range.Pairs[rCount - 1].Second.ToString("D10"), out logNumber) ? SAPUtil.SingleQuotes(logNumber.ToString("D10")) : "''";
                    // The summary line is logged only when RowSkip is not 1, so it is suppressed
                    // on chunks after the first.
                    if (!ShowFullRangeInLog && table.RowSkip != 1) _progressCallback(0, 0, string.Format(" > > {2}: BELNR [{0},{1}]", firstValueLog, secondValueLog, year), null, false);

                    // Overwritten with the block size of this call rather than accumulated.
                    rangeCountProcessed = rCount;
                }
                else
                {
                    _progressCallback(0, 0, string.Format(" > > {0}: no documents selected", year), null, false);
                }

                table.AddCriteria($"AND ( GJAHR EQ { year } ) ");
                if (BsegQueryOptimisation != Common.SapTableApproachType.PrimaryKey)
                {
                    AddUMSKZFilter(table);
                }

                if (year > yearLast)
                    _endTableExtraction = true;

                return true;
            };
            
            if (range.Pairs.Count > 0)
                ImportTableChunks(con, "bseg", _bsegFields, OnProcessTable);
        }

        private void ImportBSEG_ADD_ECC(R3Connection con, int year)
        {
            // 12/06/2019 : On adpate la même méthode que bseg
            int yearLast = _selection.General.YearPeriodLast.Year;
            string bukrs = SAPUtil.SingleQuotes(_company.ID);
            string minBelnr = string.Empty;

            // Local block size of 100, which takes the place of the class-level rangeMaxCount used
            // by ImportBSEG_R3_ECC.
            int rangeMaxCount = 100;

            string previousBelnr = string.Empty;
            bool isGreaterOrEqual = true;
            // Unlike ImportBSEG_R3_ECC, the FAGLFLEXA source is chosen for PrimaryKey without
            // checking the connector type.
            LongRange range = BsegQueryOptimisation == Common.SapTableApproachType.PrimaryKey ?
                GetDOCNRRangeFromFAGLFLEXA(year, minBelnr, RangeInterval, isGreaterOrEqual) : GetBELNRRangeFromBKPF(year, minBelnr, RangeInterval);
            rangePairsCount = range.Pairs.Count;

            string lastRangeLastItem = string.Empty;
            if (range.Pairs.Count > 0)
            {
                ulong lastNumber;
                if (ulong.TryParse(range.Pairs[range.Pairs.Count - 1].Second.ToString("D10"), out lastNumber))
                    lastRangeLastItem = lastNumber.ToString("D10");
            }

            OnProcessTable OnProcessTable = (table, tableFields, processFirstChunk) =>
            {
                // Same chunk-size clamp as the BSEG reader: 5000 up to ChunkRowCountMax_BSEG.
                table.RowCount = _chunkRowsCount > ChunkRowCountMax_BSEG ? ChunkRowCountMax_BSEG : (_chunkRowsCount < 5000 ? 5000 : _chunkRowsCount);

                // Company
                table.AddCriteria("BUKRS EQ " + bukrs);

                minBelnr = string.Empty;
                if (!processFirstChunk)
                {
                    // On récupère le max belnr en import actuel (à mettre jour dans le else if plus bas)
                    minBelnr = System.Convert.ToString(ExecuteSqLite(@"SELECT MAX(BELNR) AS BELNR FROM BSEG_ADD " +
                                @"WHERE GJAHR = " + year, FieldType.String));

                    // Applies the same restart rules as ImportBSEG_R3_ECC to the MAX(BELNR) read
                    // from local BSEG_ADD for this year, with the fallback taken at pair min(100,
                    // count) - 1.
                    if (minBelnr == previousBelnr || string.IsNullOrEmpty(minBelnr))
                    {
                        int i = Math.Min(rangeMaxCount, range.Pairs.Count);
                        ulong tempNumber;
                        if (ulong.TryParse(range.Pairs[i - 1].Second.ToString("D10"), out tempNumber))
                            minBelnr = tempNumber.ToString("D10");
                    }
                    else
                    {
                        long temp = ConvertDocumentToLong(minBelnr, false);
                        long temp2 = ConvertDocumentToLong(previousBelnr, false);

                        if (temp < temp2)
                        {
                            int i = Math.Min(rangeMaxCount, range.Pairs.Count);
                            ulong tempNumber;
                            if (ulong.TryParse(range.Pairs[i - 1].Second.ToString("D10"), out tempNumber))
                                minBelnr = tempNumber.ToString("D10");
                        }
                    }

                    if (minBelnr.CompareTo(lastRangeLastItem) == 0)
                    {
                        _endTableExtraction = true;
                    }

                    // suppression selon BELNR, plus besoin d'utiliser LAST_UPD
                    using (SQLiteCommand cmdDel = LocalDB.CreateCommand())
                    {
                        // Removes this year's BSEG_ADD rows for the restart document before the
                        // range is rebuilt from it; any exception is caught and ignored.
                        try
                        {
                            cmdDel.CommandTimeout = 1200;
                            cmdDel.CommandText = @"DELETE FROM BSEG_ADD " +
                                                @"WHERE BELNR = @belnr" +
                                                @" AND GJAHR = " + year;
                            cmdDel.Parameters.AddWithValue("@belnr", minBelnr);
                            cmdDel.ExecuteNonQuery();
                        }
                        catch (Exception ex) { }
                    }

                    // Rebuilds the range from the restart document using the same source rule as
                    // the initial range. An empty result ends extraction and returns false.
                    if (!string.IsNullOrEmpty(minBelnr))
                    {
                        range.Clear();
                        range = BsegQueryOptimisation == Common.SapTableApproachType.PrimaryKey ?
                            GetDOCNRRangeFromFAGLFLEXA(year, minBelnr, RangeInterval, isGreaterOrEqual) :
                            GetBELNRRangeFromBKPF(year, minBelnr, RangeInterval);

                        if (range.Pairs.Count < 1)
                        {
                            _endTableExtraction = true;
                            return false;
                        }
                    }
                    previousBelnr = minBelnr;
                }

                if (range.Pairs.Count > 0)
                {
                    // The BELNR group is built as in the BSEG reader, capped at 100 pairs.
                    int rCount = Math.Min(rangeMaxCount, range.Pairs.Count);
                    table.AddCriteria("AND (");
                    for (int i = 0; i < rCount ; ++i)
                    {
                        // firstvalue = range.First & LastValue = range.Second
                        ulong number;
                        string firstValue = ulong.TryParse(range.Pairs[i].First.ToString("D10"), out number) ? SAPUtil.SingleQuotes(number.ToString("D10")) : "''";
                        string secondValue = ulong.TryParse(range.Pairs[i].Second.ToString("D10"), out number) ? SAPUtil.SingleQuotes(number.ToString("D10")) : "''";

                        string sqlString = "( BELNR GE " + firstValue + " AND BELNR LE " + secondValue + " ) ";
                        if (ShowFullRangeInLog) _progressCallback(0, 0, string.Format(" > > {2}: BELNR [{0},{1}]", firstValue, secondValue, year), null, false);

                        if (i > 0)
                        {
                            sqlString = " OR " + sqlString;
                        }

                        table.AddCriteria(sqlString);
                    }

                    table.AddCriteria(")");

                    ulong logNumber;
                    string firstValueLog = ulong.TryParse(range.Pairs[0].First.ToString("D10"), out logNumber) ? SAPUtil.SingleQuotes(logNumber.ToString("D10")) : "''";
                    string secondValueLog = ulong.TryParse(range.Pairs[rCount - 1].Second.ToString("D10"), out logNumber) ? SAPUtil.SingleQuotes(logNumber.ToString("D10")) : "''";
                    if (!ShowFullRangeInLog) _progressCallback(0, 0, string.Format(" > > {2}: BELNR [{0},{1}]", firstValueLog, secondValueLog, year), null, false);
                    // Accumulated across chunks, as in ImportBSEG_R3_ECC.
                    rangeCountProcessed += rCount;
                }
                else
                {
                    _progressCallback(0, 0, string.Format(" > > {0}: no documents selected", year), null, false);
                }

                // No UMSKZ filter is added for BSEG_ADD, whatever the approach.
                table.AddCriteria($"AND ( GJAHR EQ { year } ) ");

                if (year > yearLast)
                    _endTableExtraction = true;

                return true;
            };
            
            // The chunked read of bseg_add starts only when the initial range has pairs.
            if (range.Pairs.Count > 0)
                ImportTableChunks(con, "bseg_add", _bseg_addFields, OnProcessTable);
        }

        /// <summary>
        /// Hana counterpart for BSEG_ADD: the caller-supplied range is never rebuilt, and later
        /// chunks rely on RowSkip.
        /// </summary>
        private void ImportBSEG_ADD_ECC_Hana(R3Connection con, int year, LongRange range)
        {            
            int blockSize = 100;
            int yearLast = _selection.General.YearPeriodLast.Year;
            string bukrs = SAPUtil.SingleQuotes(_company.ID);

            rangePairsCount = range.Pairs.Count;

            OnProcessTable OnProcessTable = (table, tableFields, processFirstChunk) =>
            {
                table.RowCount = _chunkRowsCount > ChunkRowCountMax_BSEG ? ChunkRowCountMax_BSEG : (_chunkRowsCount < 5000 ? 5000 : _chunkRowsCount);

                // Company
                table.AddCriteria("BUKRS EQ " + bukrs);

                // Later chunks set RowSkip to 1, and the same first block of at most 100 pairs is
                // sent again.
                if (!processFirstChunk)
                    table.RowSkip = 1;

                if (range.Pairs.Count > 0)
                {
                    int rCount = Math.Min(blockSize, range.Pairs.Count);
                    table.AddCriteria("AND (");
                    for (int i = 0; i < rCount; ++i)
                    {
                        ulong number;
                        string firstValue = ulong.TryParse(range.Pairs[i].First.ToString("D10"), out number) ? SAPUtil.SingleQuotes(number.ToString("D10")) : "''";
                        string secondValue = ulong.TryParse(range.Pairs[i].Second.ToString("D10"), out number) ? SAPUtil.SingleQuotes(number.ToString("D10")) : "''";
                        string sqlString = "( BELNR GE " + firstValue + " AND BELNR LE " + secondValue + " ) ";
                        if (ShowFullRangeInLog) _progressCallback(0, 0, string.Format(" > > {2}: BELNR [{0},{1}]", firstValue, secondValue, year), null, false);

                        if (i > 0)
                        {
                            sqlString = " OR " + sqlString;
                        }

                        table.AddCriteria(sqlString);
                    }

                    table.AddCriteria(")");

                    ulong logNumber;
                    string firstValueLog = ulong.TryParse(range.Pairs[0].First.ToString("D10"), out logNumber) ? SAPUtil.SingleQuotes(logNumber.ToString("D10")) : "''";
                    string secondValueLog = ulong.TryParse(range.Pairs[rCount - 1].Second.ToString("D10"), out logNumber) ? SAPUtil.SingleQuotes(logNumber.ToString("D10")) : "''";
                    // The summary is logged only on chunks where RowSkip is not 1.
                    if (!ShowFullRangeInLog && table.RowSkip != 1) _progressCallback(0, 0, string.Format(" > > {2}: BELNR [{0},{1}]", firstValueLog, secondValueLog, year), null, false);

                    // Overwritten with the block size, not accumulated.
                    rangeCountProcessed = rCount;
                }
                else
                {
                    _progressCallback(0, 0, string.Format(" > > {0}: no documents selected", year), null, false);
                }

                table.AddCriteria($"AND ( GJAHR EQ { year } ) ");

                if (year > yearLast)
                    _endTableExtraction = true;

                return true;
            };
            
            if (range.Pairs.Count > 0)
                ImportTableChunks(con, "bseg_add", _bseg_addFields, OnProcessTable);
        }

        void ImportCEPCT(R3Connection con)
		{
			// A null connection is rejected before the callback is built.
			if (con == null)
				throw new ArgumentNullException("con");
			
			OnProcessTable OnProcessTable = delegate(ReadTable table, string[] tableFields, bool processFirstChunk)
			{
				// The language code is looked up in the connection settings by the connection's
				// ISO language on every chunk.
				string langage = SAPUtil.SingleQuotes(_connection.Settings.Language[_connection.ISOLanguage]);
                string controllingArea = SAPUtil.SingleQuotes(_settings.AreaCode);
				table.AddCriteria("SPRAS EQ " + langage);
				table.AddCriteria("AND ( KOKRS EQ " + controllingArea+ " ) ");
                // DATBI must equal this fixed literal, so only rows carrying that value are read.
                table.AddCriteria("AND ( DATBI EQ " + SAPUtil.SingleQuotes("99991231") + " ) ");

                // Row count is clamped to 5000 through 500000, so 800000 gives 500000 and 1000
                // gives 5000.
                table.RowCount = _chunkRowsCount > 500000 ? 500000 : (_chunkRowsCount < 5000 ? 5000 : _chunkRowsCount);
				// Chunks after the first set RowSkip to 1.
				if (!processFirstChunk)
					table.RowSkip = 1;
				
				return true;
			};
            
			ImportTableChunks(con, "CEPCT", _cepctFields, OnProcessTable);
		}

		void ImportCKPHT(R3Connection con)
		{
			if (con == null)
				throw new ArgumentNullException("con");
			
			OnProcessTable OnProcessTable = delegate(ReadTable table, string[] tableFields, bool processFirstChunk)
			{
				string langage = SAPUtil.SingleQuotes(_connection.Settings.Language[_connection.ISOLanguage]);
				// Same language and DATBI criteria as CEPCT, without a KOKRS restriction.
				table.AddCriteria("SPRAS EQ " + langage);
				table.AddCriteria("AND ( DATBI EQ " + SAPUtil.SingleQuotes("99991231") + " ) ");

                table.RowCount = _chunkRowsCount > 500000 ? 500000 : (_chunkRowsCount < 5000 ? 5000 : _chunkRowsCount);
				if (!processFirstChunk)
					table.RowSkip = 1;
				
				return true;
			};
           
			ImportTableChunks(con, "ckpht", _ckphtFields, OnProcessTable);
		}

        internal void ImportBSXX(R3Connection con, string tableName)
		{
			if (con == null)
				throw new ArgumentNullException("con");

			// Buffer for the K or D specific fields plus the shared _BSXX_Fields.
			string[] fields = new string[_BSXX_Fields.Length + _BSXD_Fields.Length];
			IList<string> listKunLifNr;
			// Table names ending in K use _BSXK_Fields with the list from GetLIFNRfromLFB1; any
			// other name uses _BSXD_Fields with GetKUNNRfromKNB1.
			if (tableName.EndsWith("K"))
			{	
				Array.Copy(_BSXK_Fields, 0, fields, 0, _BSXK_Fields.Length);
				listKunLifNr = GetLIFNRfromLFB1();
			}
			else
			{
				Array.Copy(_BSXD_Fields, 0, fields, 0, _BSXD_Fields.Length);
				listKunLifNr = GetKUNNRfromKNB1();
			}
			
			// The shared fields are copied from index 1 onward, so only the first entry of the K
			// or D array remains at index 0. That entry is the column the inner method compares
			// partner numbers against.
			Array.Copy(_BSXX_Fields, 0, fields, 1, _BSXX_Fields.Length);
            string dateCriteria = string.Empty;
			// Number of batches of 500 partners. For 1203 partners there are 3 batches, covering
			// indexes 0-499, 500-999 and 1000-1202. An empty list gives 0 batches and no import.
			double pass = Math.Ceiling(listKunLifNr.Count / 500.0);
			int firstIndex = 0;
			int lastIndex = 499;
			for (int k = 0; k < pass; k++)
			{
				// The last batch is trimmed to the final index of the list.
				if (lastIndex > listKunLifNr.Count - 1)
				{
					lastIndex = listKunLifNr.Count - 1;
				}
                // After a cancellation the remaining batches are skipped, but the loop still runs
                // to its end.
                if (!_selection.Company.Connection.ImportCancelled)
                {
					ImportBSXX(con, tableName, fields, listKunLifNr, dateCriteria, firstIndex, lastIndex);
				}
				// Both bounds move by 500, so consecutive batches never overlap.
				firstIndex += 500;
				lastIndex += 500;
			}
		}

		/// <summary>
		/// Reads one batch of BSxx rows. The partners from firstIndex to lastIndex inclusive form
		/// an OR group next to the company, status, special ledger and period criteria.
		/// </summary>
		void ImportBSXX(R3Connection con, string tableName, string[] fields, IList<string> listKunLifNr, string dateCriteria, int firstIndex, int lastIndex)
		{
			if (con == null)
				throw new ArgumentNullException("con");

			string bukrs = SAPUtil.SingleQuotes(_company.ID);
			OnProcessTable OnProcessTable = delegate(ReadTable table, string[] tableFields, bool processFirstChunk)
			{
                table.RowCount = _chunkRowsCount > 500000 ? 500000 : (_chunkRowsCount < 5000 ? 5000 : _chunkRowsCount);
                // -- Company
                string companyCriteria = $"BUKRS EQ {bukrs}";
                // BUKRS is added first, so every later criterion begins with AND or OR.
                table.AddCriteria(companyCriteria);

				if (!processFirstChunk)
					table.RowSkip = 1;
	
				table.AddCriteria("AND (");
				// The first partner is added as a bare comparison and each later one as OR (
				// column EQ value ). The resulting group reads AND ( col EQ a OR ( col EQ b ) ...
				// ).
				for (int i = firstIndex; i <= lastIndex; i++)
				{
					companyCriteria = fields[0] + " EQ " + SAPUtil.SingleQuotes(listKunLifNr[i]);
					if (i > firstIndex)
						companyCriteria = " OR ( " + companyCriteria  + " ) ";

					table.AddCriteria(companyCriteria);
				}
				table.AddCriteria(")");
				
                AddBSTATFilter(table, _filter_BSTAT);
                // After the BSTAT and UMSKZ filters, the period criterion keeps the selection's
                // last year up to its last period and every earlier year. With last period 6,
                // period 7 of that year is excluded, while period 12 of the year before is kept.
                AddUMSKZFilter(table);

                // -- GJAHR & MONAT
                table.AddCriteria($@"AND ( ( GJAHR EQ {_selection.General.YearPeriodLast.Year} AND MONAT LE {_selection.General.YearPeriodLast.Period} ) OR ( GJAHR LT {_selection.General.YearPeriodLast.Year} ) )");
				
				return true;
			};

			// The combined fields array is used for both the read and the criteria column.
			ImportTableChunks(con, tableName, fields, OnProcessTable);
		}

		void ImportCSKT(R3Connection con)
		{
			if (con == null)
				throw new ArgumentNullException("con");
			
			OnProcessTable OnProcessTable = delegate(ReadTable table, string[] tableFields, bool processFirstChunk)
			{
				string langage = SAPUtil.SingleQuotes(_connection.Settings.Language[_connection.ISOLanguage]);
				table.AddCriteria("SPRAS EQ " + langage);
				// Restricts to the configured controlling area in addition to the language and
				// DATBI criteria.
				table.AddCriteria("AND ( KOKRS EQ" + SAPUtil.SingleQuotes(_settings.AreaCode) + " ) ");
                table.AddCriteria("AND ( DATBI EQ " + SAPUtil.SingleQuotes("99991231") + " ) ");

                // Same 5000 to 500000 clamp as the other text tables.
                table.RowCount = _chunkRowsCount > 500000 ? 500000 : (_chunkRowsCount < 5000 ? 5000 : _chunkRowsCount);
				if (!processFirstChunk)
					table.RowSkip = 1;

				return true;
			};
           
			ImportTableChunks(con, "cskt", _csktFields, OnProcessTable);
		}

		void ImportFAGL_011(R3Connection con)
		{
			if (con == null)
				throw new ArgumentNullException("con");
			
			// The three ledger tables are imported one after another, in the order PC, QT, ZC.
			ImportFAGL_011PC (con);
			ImportFAGL_011QT (con);
			ImportFAGL_011ZC (con);
		}
		
		void ImportFAGL_011PC(R3Connection con)
		{
			if (con == null)
				throw new ArgumentNullException("con");
			
			OnProcessTable OnProcessTable = delegate(ReadTable table, string[] tableFields, bool processFirstChunk)
			{
                table.RowCount = _chunkRowsCount > 500000 ? 500000 : (_chunkRowsCount < 5000 ? 5000 : _chunkRowsCount);
				// Every chunk is limited to the ledger version in _ledgerVersion.
				string versn = SAPUtil.SingleQuotes(_ledgerVersion);
				table.AddCriteria("VERSN EQ " + versn);

				if (!processFirstChunk)
					table.RowSkip = 1;
				
				return true;
			};
            
			ImportTableChunks(con, "fagl_011pc", _fagl_011pcFields, OnProcessTable);
		}

		void ImportFAGL_011QT(R3Connection con)
		{
			if (con == null)
				throw new ArgumentNullException("con");
			
			OnProcessTable OnProcessTable = delegate(ReadTable table, string[] tableFields, bool processFirstChunk)
			{
                table.RowCount = _chunkRowsCount > 500000 ? 500000 : (_chunkRowsCount < 5000 ? 5000 : _chunkRowsCount);
				string versn = SAPUtil.SingleQuotes(_ledgerVersion);
				// QT additionally filters on the connection's language code.
				string spras = SAPUtil.SingleQuotes(_connection.Settings.Language[_connection.ISOLanguage]);
				table.AddCriteria("VERSN EQ " + versn);
				table.AddCriteria("AND ( SPRAS EQ " + spras + " ) ");
 
				if (!processFirstChunk)
					table.RowSkip = 1;
				
				return true;
			};

			ImportTableChunks(con, "fagl_011qt", _fagl_011qtFields, OnProcessTable);
		}


		void ImportFAGL_011ZC(R3Connection con)
		{
			if (con == null)
				throw new ArgumentNullException("con");
			
			OnProcessTable OnProcessTable = delegate(ReadTable table, string[] tableFields, bool processFirstChunk)
			{
                table.RowCount = _chunkRowsCount > 500000 ? 500000 : (_chunkRowsCount < 5000 ? 5000 : _chunkRowsCount);
				
				string versn = SAPUtil.SingleQuotes(_ledgerVersion);
				// ZC additionally filters KTOPL by the company's LedgerType.
				string ktopl = SAPUtil.SingleQuotes(_company.LedgerType);
				table.AddCriteria("VERSN EQ " + versn);
				table.AddCriteria("AND ( KTOPL EQ " + ktopl + " ) ");
 
				if (!processFirstChunk)
					table.RowSkip = 1;
				
				return true;
			};

			ImportTableChunks(con, "fagl_011zc", _fagl_011zcFields, OnProcessTable);
		}
	}
}
