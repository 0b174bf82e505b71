/*
 * Copies SAP ledger line items, totals, master data and text tables into the local SQLite
 * database, making one ERPConnect table read per table. Each importer builds an OnProcessTable
 * callback and passes it, with a field list, to ImportTableChunks. The callback sets the chunk row
 * count and the WHERE criteria. For chunks after the first, it also sets either RowSkip or a new
 * start key. The ImportKNXX, ImportLFXX and ImportSKXX methods first read the company-code table,
 * then load its distinct keys from SQLite as a sorted list, then page through that list in batches
 * of 500 to fetch the matching general rows. Shared fields such as _endTableExtraction and
 * totalListItemsCount carry state between these callbacks and the chunk loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using ERPConnect;
using ERPConnect.Utils;
using GALRENIA.SAP;
using GALRENIA.SAP.Properties;
using Math = System.Math;

namespace TALDAVIA.DC
{
    public partial class SAPCompanyReader 
    {
        /// <summary>
        /// Imports FAGLFLEXA line items for the selected year/period range using the strategy in
        /// BsegQueryOptimisation. None and Index make one read per period. PrimaryKey makes one
        /// read per whole year and then trims the surplus periods from SQLite. Any other strategy
        /// value reads nothing.
        /// </summary>
        private void ImportFAGLFLEXA(R3Connection con)
        {
            if (con == null) throw new ArgumentNullException("con");
            // The strategy is read once into a local, so every year and period in this run uses
            // the same approach, and so does the trimming step at the end.
            Common.SapTableApproachType queryOptimisation = BsegQueryOptimisation;
            int yearFirst = _selection.General.YearPeriodFirst.Year;
            int periodFirst = _selection.General.YearPeriodFirst.Period;
            int yearLast = _selection.General.YearPeriodLast.Year;
            int periodLast = _selection.General.YearPeriodLast.Period;
            for (int y = yearFirst; y <= yearLast; y++)
            {
                // Only the first and last years are clipped to the selected periods; years in
                // between cover periods 1 to 16. For example, 2021-10 to 2022-03 reads 2021
                // periods 10 to 16, then 2022 periods 1 to 3.
                int pfrom = y == yearFirst ? periodFirst : 1;
                int pto = y == yearLast ? periodLast : 16;
                // PrimaryKey reads cannot filter by period, so the whole year is fetched in one
                // call and the period loop below is skipped for that year.
                if (queryOptimisation.CompareTo(Common.SapTableApproachType.PrimaryKey) == 0)
                {
                    // A cancelled import does not break the loop; it keeps iterating but skips
                    // each remaining read.
                    if(_selection.Company.Connection.ImportCancelled) continue;
                    ImportFAGLFLEXA_ECC_Primary(con, y);
                    continue;
                }
                for (var p = pfrom; p <= pto; p++)
                {
                    // Resets the range counter before each period's read, so counts from the
                    // previous period do not carry over.
                    rangeCountProcessed = 0;
                    if(_selection.Company.Connection.ImportCancelled) continue;
                    switch (queryOptimisation)
                    {
                        case Common.SapTableApproachType.None:
                            ImportFAGLFLEXA_ECC(con, y, p);
                            break;
                        case Common.SapTableApproachType.Index:
                            ImportFAGLFLEXA_ECC_Index(con, y, p);
                            break;
                        // Any strategy other than None or Index skips the period without reading
                        // anything.
                        default:
                            continue;
                    }
                }
            }

            rangePairsCount = 0;
            // Only PrimaryKey mode fetched whole years, so only that mode has rows outside the
            // selected periods to remove.
            if (queryOptimisation.CompareTo(Common.SapTableApproachType.PrimaryKey) == 0)
            {
                using (var cmd = LocalDB.CreateCommand())
                {
                    // Deletes periods before the first period in the first year and after the last
                    // period in the last year. For 2021-10 to 2022-03, this removes 2021 rows with
                    // POPER below 10 and 2022 rows with POPER above 3. If both years are the same,
                    // both bounds apply to that one year.
                    cmd.CommandText = $@"
                                    DELETE  FROM FAGLFLEXA
                                    WHERE   (RYEAR = {yearFirst} AND POPER < {periodFirst})
                                    OR      (RYEAR = {yearLast} AND POPER > {periodLast});";
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        // Any SQLite failure is wrapped in an SAPException that carries the
                        // failing command text.
                        throw new SAPException(Resources.MSG_EXECUTE_READER_ERROR, ex, Resources.MSG_ID_EXECUTE_READER, cmd.CommandText);
                    }
                }
            }
        }

        /// <summary>
        /// Reads one leading-ledger period of FAGLFLEXA for the current company. It keeps only rows
        /// whose DOCLN is '000001' and whose RACCT is at least '0000000000'.
        /// </summary>
        private void ImportFAGLFLEXA_ECC(R3Connection con, int year, int period)
        {
            if (con == null) throw new ArgumentNullException("con");
            OnProcessTable onProcessTable = (table, tableFields, processFirstChunk) =>
            {
                // Clamps the chunk size to the range 5,000 to 2,000,000. A configured 1,000
                // becomes 5,000, and 3,000,000 becomes 2,000,000. This limit is lower than the
                // 20,000,000 cap used by the other FAGLFLEXA readers.
                table.RowCount = _chunkRowsCount > 2000000 ? 2000000 : _chunkRowsCount < 5000 ? 5000 : _chunkRowsCount;
                var company = SAPUtil.SingleQuotes(_company.ID);
                var leadingLedger = SAPUtil.SingleQuotes(_leadingLedger);
                // Every chunk after the first sets RowSkip to 1 on the table read.
                if(!processFirstChunk) table.RowSkip = 1;
                // The criteria fragments are concatenated into one WHERE clause, so every fragment
                // after the first must begin with AND.
                table.AddCriteria($"( RLDNR EQ {leadingLedger} ) ");
                table.AddCriteria($"AND ( RBUKRS EQ {company} ) ");
                table.AddCriteria($"AND ( RYEAR EQ {year} AND POPER EQ {period} ) ");
                table.AddCriteria($"AND ( DOCLN EQ {SAPUtil.SingleQuotes("000001")} ) ");
                table.AddCriteria($"AND ( RACCT GE {SAPUtil.SingleQuotes("0000000000")} ) ");
                _progressCallback(0, 0, $" > > Year-Period: {year}-{period} ", null, false);
                return true;
            };
            ImportTableChunks(con, "faglflexa", _faglflexaFields, onProcessTable);
        }

        /// <summary>
        /// A year-wide FAGLFLEXA read using RowSkip paging. The DOCNR lower bound is fixed at a
        /// single space, so every chunk asks for the same key range.
        /// </summary>
        private void ImportFAGLFLEXA_ECC_Primary_RowSkip(R3Connection con, int year)
        {
            if (con == null) throw new ArgumentNullException("con");
            OnProcessTable onProcessTable = (table, tableFields, processFirstChunk) =>
            {
                // Clamps the chunk size to the range 5,000 to 20,000,000.
                table.RowCount = _chunkRowsCount > 20000000 ? 20000000 : _chunkRowsCount < 5000 ? 5000 : _chunkRowsCount;
                var company = SAPUtil.SingleQuotes(_company.ID);
                var leadingLedger = SAPUtil.SingleQuotes(_leadingLedger);
                var previousKey = " ";
                if(!processFirstChunk) table.RowSkip = 1;
                table.AddCriteria($"( RYEAR EQ {year} ) ");
                table.AddCriteria($"AND ( DOCNR GT {SAPUtil.SingleQuotes(previousKey)} ) ");
                table.AddCriteria($"AND ( RLDNR EQ {leadingLedger} ) ");
                table.AddCriteria($"AND ( RBUKRS EQ {company} ) ");
                table.AddCriteria($"AND ( DOCLN EQ {SAPUtil.SingleQuotes("000001")} ) ");
                _progressCallback(0, 0, $" > > Year: {year} ", null, false);
                return true;
            };
            ImportTableChunks(con, "faglflexa", _faglflexaFields, onProcessTable);
        }

        /// <summary>
        /// Reads a whole year of leading-ledger FAGLFLEXA rows for the company, using keyset paging
        /// on DOCNR instead of RowSkip. Unlike the per-period readers, it applies no DOCLN filter.
        /// </summary>
        private void ImportFAGLFLEXA_ECC_Primary(R3Connection con, int year)
        {
            if (con == null) throw new ArgumentNullException("con");
            // Captured by the callback, so it keeps its value across every chunk of this one
            // year's read.
            string previousKey = string.Empty;
            OnProcessTable onProcessTable = (table, tableFields, processFirstChunk) =>
            {
                table.RowCount = _chunkRowsCount > 20000000 ? 20000000 : _chunkRowsCount < 5000 ? 5000 : _chunkRowsCount;
                var company = SAPUtil.SingleQuotes(_company.ID);
                var leadingLedger = SAPUtil.SingleQuotes(_leadingLedger);
                // A single space is used as the lower bound for the first chunk, so the DOCNR GT
                // criterion admits all document numbers.
                var previousDocnr = " ";
                if (!processFirstChunk)
                {
                    // The next chunk starts after the highest document number already stored in
                    // SQLite for this year. The local table therefore serves as the paging cursor,
                    // and rows must be written before the next callback runs.
                    previousDocnr = Convert.ToString(ExecuteSqLite($"SELECT MAX(DOCNR) AS DOCNR FROM FAGLFLEXA WHERE RYEAR = {year}", FieldType.String));
                    // If nothing has been stored yet, or the stored maximum is not greater than
                    // previousKey, _endTableExtraction is set so that the chunk loop can finish
                    // this year's read.
                    if (string.IsNullOrEmpty(previousDocnr) || previousDocnr.CompareTo(previousKey) <= 0)
                    {
                        _endTableExtraction = true;
                    }
                }

                table.AddCriteria($"( RYEAR EQ {year} ) ");
                table.AddCriteria($"AND ( DOCNR GT {SAPUtil.SingleQuotes(previousDocnr)} ) ");
                table.AddCriteria($"AND ( RLDNR EQ {leadingLedger} ) ");
                table.AddCriteria($"AND ( RBUKRS EQ {company} ) ");
                _progressCallback(0, 0, $" > > Year: {year} ", null, false);
                return true;
            };
            ImportTableChunks(con, "faglflexa", _faglflexaFields, onProcessTable);
        }

        /// <summary>
        /// Reads one period of leading-ledger FAGLFLEXA for the company. The criteria are ordered
        /// RLDNR, RBUKRS, RACCT, RYEAR, POPER, and there is no DOCLN filter. The RACCT lower bound
        /// is a single space, so all accounts match.
        /// </summary>
        private void ImportFAGLFLEXA_ECC_Index(R3Connection con, int year, int period)
        {
            if (con == null) throw new ArgumentNullException("con");
            OnProcessTable onProcessTable = (table, tableFields, processFirstChunk) =>
            {
                // Clamps the chunk size to the range 5,000 to 20,000,000, the same as the
                // year-wide readers.
                table.RowCount = _chunkRowsCount > 20000000 ? 20000000 : _chunkRowsCount < 5000 ? 5000 : _chunkRowsCount;
                var company = SAPUtil.SingleQuotes(_company.ID);
                var leadingLedger = SAPUtil.SingleQuotes(_leadingLedger);
                if(!processFirstChunk) table.RowSkip = 1;
                table.AddCriteria($"( RLDNR EQ {leadingLedger} ) ");
                table.AddCriteria($"AND ( RBUKRS EQ {company} ) ");
                table.AddCriteria($"AND ( RACCT GE {SAPUtil.SingleQuotes(" ")} ) ");
                table.AddCriteria($"AND ( RYEAR EQ {year} ) ");
                table.AddCriteria($"AND ( POPER EQ {period} ) ");
                _progressCallback(0, 0, $" > > Year-Period: {year}-{period} ", null, false);
                return true;
            };
            ImportTableChunks(con, "faglflexa", _faglflexaFields, onProcessTable);
        }

        /// <summary>
        /// Reads FAGLFLEXT totals for the leading ledger and the company across the selected years.
        /// The periods within a year are not filtered.
        /// </summary>
        private void ImportFAGLFLEXT(R3Connection con)
        {
            if (con == null) throw new ArgumentNullException("con");
            // This callback never sets RowCount, so the chunk size here is whatever value the
            // table read already holds.
            OnProcessTable onProcessTable = (table, tableFields, processFirstChunk) =>
            {
                var fromYear = _selection.General.YearPeriodFirst.Year;
                var toYear = _selection.General.YearPeriodLast.Year;
                var company = SAPUtil.SingleQuotes(_company.ID);
                var leadingLedger = SAPUtil.SingleQuotes(_leadingLedger);
                table.AddCriteria("RLDNR EQ " + leadingLedger);
                table.AddCriteria("AND RBUKRS EQ " + company);

                // A single year uses an equality test; a span of years uses GE and LE bounds. For
                // example, 2020 to 2022 becomes RYEAR GE 2020 AND RYEAR LE 2022.
                if (fromYear == toYear)
                {
                    table.AddCriteria("AND RYEAR EQ " + fromYear);
                }
                else
                {
                    table.AddCriteria("AND RYEAR GE " + fromYear + " AND RYEAR LE " + toYear);
                }

                table.AddCriteria($"AND ( RACCT GE {SAPUtil.SingleQuotes("0000000000")} ) ");
                if(!processFirstChunk) table.RowSkip = 1;
                return true;
            };
            ImportTableChunks(con, "faglflext", _faglflextFields, onProcessTable);
        }

        /// <summary>
        /// Reads GLT0 totals for the company across the selected years, with RLDNR and RRCTY fixed
        /// to the literal values in the criteria.
        /// </summary>
        private void ImportGLT0(R3Connection con)
        {
            if (con == null) throw new ArgumentNullException("con");
            OnProcessTable onProcessTable = (table, tableFields, processFirstChunk) =>
            {
                // Master and total tables clamp the chunk size to the range 5,000 to 500,000.
                table.RowCount = _chunkRowsCount > 500000 ? 500000 : _chunkRowsCount < 5000 ? 5000 : _chunkRowsCount;
                var fromYear = _selection.General.YearPeriodFirst.Year;
                var toYear = _selection.General.YearPeriodLast.Year;
                var company = SAPUtil.SingleQuotes(_company.ID);
                table.AddCriteria("RLDNR EQ '00'");
                table.AddCriteria("AND RRCTY EQ '0'");
                table.AddCriteria("AND BUKRS EQ " + company);
                if(!processFirstChunk) table.RowSkip = 1;
                if (fromYear == toYear)
                {
                    table.AddCriteria("AND ( RYEAR EQ " + fromYear + " ) ");
                }
                else
                {
                    table.AddCriteria("AND ( RYEAR GE " + fromYear + " AND RYEAR LE " + toYear + " ) ");
                }

                return true;
            };
            ImportTableChunks(con, "glt0", _glt0Fields, onProcessTable);
        }

        /// <summary>
        /// The order matters here. KNB1 must be imported first because the KUNNR list passed to
        /// ImportKNA1 is read back from the local KNB1 table.
        /// </summary>
        internal void ImportKNXX(R3Connection con)
        {
            if (con == null) throw new ArgumentNullException("con");
            if (!_selection.Company.Connection.ImportCancelled) ImportKNB1(con);
            // This list is loaded even when the import is cancelled. In that case it reflects
            // whatever KNB1 rows are already stored.
            var kunnr = GetKUNNRfromKNB1();
            // Publishes the list size while KNA1 is being read; it is set back to -1 once the read
            // ends.
            totalListItemsCount = kunnr.Count;
            if (!_selection.Company.Connection.ImportCancelled) ImportKNA1(con, kunnr);
            totalListItemsCount = -1;
        }

        /// <summary>
        /// Returns the distinct KUNNR values held in the local KNB1 table, in ascending order, with
        /// control characters stripped.
        /// </summary>
        private IList<string> GetKUNNRfromKNB1()
        {
            var result = new List<string>();
            using (var cmd = LocalDB.CreateCommand())
            {
                // DbCommand.CommandTimeout is measured in seconds, so the query may run for up to
                // 20 minutes.
                cmd.CommandTimeout = 1200;
                // The ascending order is required by the KNA1 paging: the largest KUNNR stored so
                // far is also the last key of the previous batch, so its list position plus one is
                // where the next batch starts.
                cmd.CommandText = "SELECT DISTINCT KUNNR FROM KNB1 ORDER BY KUNNR";
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result.Add(SanitizeControlCharacters(Convert.ToString(reader[0]), CharacterType.ControlCharacters));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reads all KNB1 rows for the current company code.
        /// </summary>
        private void ImportKNB1(R3Connection con)
        {
            if (con == null) throw new ArgumentNullException("con");
            OnProcessTable onProcessTable = (table, tableFields, processFirstChunk) =>
            {
                table.RowCount = _chunkRowsCount > 500000 ? 500000 : _chunkRowsCount < 5000 ? 5000 : _chunkRowsCount;
                var company = SAPUtil.SingleQuotes(_company.ID);
                table.AddCriteria("BUKRS EQ " + company);
                if(!processFirstChunk) table.RowSkip = 1;
                return true;
            };
            ImportTableChunks(con, "knb1", _knb1Fields, onProcessTable);
        }

        /// <summary>
        /// Fetches KNA1 rows for the given KUNNR list, 500 keys per chunk, expressed as an OR chain
        /// of equality criteria.
        /// </summary>
        private void ImportKNA1(R3Connection con, IList<string> kunnr)
        {
            if (con == null) throw new ArgumentNullException("con");
            // Both variables are captured by the callback and persist across chunks. count holds
            // the size of the latest batch, and highestNumber holds the last maximum KUNNR seen.
            var count = 0;
            var highestNumber = string.Empty;
            OnProcessTable onProcessTable = (table, tableFields, processFirstChunk) =>
            {
                // The row count equals the batch size of 500. A full batch can therefore return at
                // most 500 rows, assuming one row per KUNNR.
                table.RowCount = 500;
                int index = 0;
                if (!processFirstChunk)
                {
                    // Finds the resume point from the largest KUNNR stored locally. With 1,200
                    // keys, the first batch covers positions 0 to 499. The stored maximum is then
                    // kunnr[499], so the next index is 500. The batch after that starts at 1,000
                    // and holds 200 keys.
                    var maxValue = Convert.ToString(ExecuteSqLite("SELECT MAX(KUNNR) FROM KNA1", FieldType.String));
                    if (maxValue != highestNumber)
                    {
                        highestNumber = maxValue;
                        index = kunnr.IndexOf(maxValue) + 1;
                    }
                    else
                    {
                        // If the stored maximum did not change since the last chunk, nothing new
                        // arrived, so the index is pushed past the list end to stop the read.
                        index = Int32.MaxValue;
                    }
                }

                if (index < kunnr.Count)
                {
                    // Takes 500 keys, or the remaining keys if fewer are left.
                    count = Math.Min(500, kunnr.Count - index);
                    for (var j = 0; j < count; j++)
                    {
                        string placa = $"KUNNR EQ {SAPUtil.SingleQuotes(kunnr[index + j])}";
                        if (j > 0)
                        {
                            // Produces KUNNR EQ 'a' OR ( KUNNR EQ 'b' ) and so on. No outer
                            // parentheses are needed because KUNNR is the only condition.
                            placa = "OR ( " + placa + " ) ";
                        }

                        table.AddCriteria(placa);
                    }
                }

                // Returning false ends the read when the list is empty or used up, or no progress
                // was made. A batch shorter than the row count marks it as the final chunk.
                if (kunnr.Count > 0 && index < kunnr.Count)
                {
                    if (count > 0 && count < table.RowCount)
                    {
                        _endTableExtraction = true;
                    }

                    return true;
                }

                return false;
            };
            ImportTableChunks(con, "kna1", _kna1Fields, onProcessTable);
        }

        /// <summary>
        /// Same order as ImportKNXX: LFB1 is imported first, then its LIFNR list drives the batched
        /// LFA1 read.
        /// </summary>
        internal void ImportLFXX(R3Connection con)
        {
            if (con == null) throw new ArgumentNullException("con");
            if (!_selection.Company.Connection.ImportCancelled) ImportLFB1(con);
            var lifnr = GetLIFNRfromLFB1();
            // Set to the list size while LFA1 is being read, and set back to -1 afterwards.
            totalListItemsCount = lifnr.Count;
            if (!_selection.Company.Connection.ImportCancelled) ImportLFA1(con, lifnr);
            totalListItemsCount = -1;
        }

        /// <summary>
        /// Returns the distinct LIFNR values from the local LFB1 table, in ascending order and with
        /// control characters stripped, as needed by the LFA1 paging.
        /// </summary>
        private IList<string> GetLIFNRfromLFB1()
        {
            var result = new List<string>();
            using (var cmd = LocalDB.CreateCommand())
            {
                cmd.CommandTimeout = 1200;
                cmd.CommandText = "SELECT DISTINCT LIFNR FROM LFB1 ORDER BY LIFNR";
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result.Add(SanitizeControlCharacters(Convert.ToString(reader[0]), CharacterType.ControlCharacters));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Fetches LFA1 rows for the LIFNR list in batches of 500 OR-joined keys. It resumes from
        /// the largest LIFNR already stored, the same way ImportKNA1 does.
        /// </summary>
        private void ImportLFA1(R3Connection con, IList<string> lifnr)
        {
            if (con == null) throw new ArgumentNullException("con");
            var count = 0;
            var highestNumber = string.Empty;
            OnProcessTable onProcessTable = (table, tableFields, processFirstChunk) =>
            {
                table.RowCount = 500;
                int index = 0;
                if (!processFirstChunk)
                {
                    // Resumes after the largest LIFNR stored locally. An unchanged maximum pushes
                    // the index past the list end.
                    var maxValue = Convert.ToString(ExecuteSqLite("SELECT MAX(LIFNR) FROM LFA1", FieldType.String));
                    if (maxValue != highestNumber)
                    {
                        highestNumber = maxValue;
                        index = lifnr.IndexOf(maxValue) + 1;
                    }
                    else
                    {
                        index = Int32.MaxValue;
                    }
                }

                if (index < lifnr.Count)
                {
                    count = Math.Min(500, lifnr.Count - index);
                    for (var j = 0; j < count; j++)
                    {
                        string placa = $"LIFNR EQ {SAPUtil.SingleQuotes(lifnr[index + j])}";
                        if (j > 0)
                        {
                            placa = "OR ( " + placa + " ) ";
                        }

                        table.AddCriteria(placa);
                    }
                }

                // Returns false when the list is empty or used up. A batch smaller than 500 sets
                // _endTableExtraction because it is the last one.
                if (lifnr.Count > 0 && index < lifnr.Count)
                {
                    if (count > 0 && count < table.RowCount)
                    {
                        _endTableExtraction = true;
                    }

                    return true;
                }

                return false;
            };
            ImportTableChunks(con, "lfa1", _lfa1Fields, onProcessTable);
        }

        /// <summary>
        /// Reads all LFB1 rows for the current company code.
        /// </summary>
        private void ImportLFB1(R3Connection con)
        {
            if (con == null) throw new ArgumentNullException("con");
            OnProcessTable onProcessTable = (table, tableFields, processFirstChunk) =>
            {
                table.RowCount = _chunkRowsCount > 500000 ? 500000 : _chunkRowsCount < 5000 ? 5000 : _chunkRowsCount;
                table.AddCriteria("BUKRS EQ " + SAPUtil.SingleQuotes(_company.ID));
                if(!processFirstChunk) table.RowSkip = 1;
                return true;
            };
            ImportTableChunks(con, "lfb1", _lfb1Fields, onProcessTable);
        }

        /// <summary>
        /// Returns the distinct PROJK values found in the local BSEG table, in ascending order.
        /// Unlike the other key loaders, it does not strip control characters.
        /// </summary>
        private IList<string> GetPROJKfromBSEG()
        {
            var result = new List<string>();
            using (var cmd = LocalDB.CreateCommand())
            {
                cmd.CommandTimeout = 1200;
                cmd.CommandText = "SELECT DISTINCT PROJK FROM BSEG ORDER BY PROJK";
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result.Add(Convert.ToString(reader[0]));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reads PRPS rows whose PSPNR matches the PROJK values collected from BSEG, 500 keys per
        /// chunk. Because the list is built before the read starts, BSEG must already be populated.
        /// </summary>
        private void ImportPRPS(R3Connection con)
        {
            if (con == null) throw new ArgumentNullException("con");
            var projk = GetPROJKfromBSEG();
            var count = 0;
            var highestNumber = string.Empty;
            OnProcessTable onProcessTable = (table, tableFields, processFirstChunk) =>
            {
                table.RowCount = 500;
                int index = 0;
                if (!processFirstChunk)
                {
                    // The resume point comes from the largest PSPNR in the local PRPS table, read
                    // as an integer and turned into a string. That string is then looked up in the
                    // PROJK list.
                    var maxValue = Convert.ToString(ExecuteSqLite("SELECT MAX(PSPNR) FROM PRPS", 
                        FieldType.Integer));
                    if (maxValue != highestNumber)
                    {
                        highestNumber = maxValue;
                        index = projk.IndexOf(maxValue) + 1;
                    }
                    else
                    {
                        index = Int32.MaxValue;
                    }
                }

                if (index < projk.Count)
                {
                    count = Math.Min(500, projk.Count - index);
                    for (var j = 0; j < count; j++)
                    {
                        string placa = $"PSPNR EQ {SAPUtil.SingleQuotes(projk[index + j])}";
                        if (j > 0)
                        {
                            placa = "OR ( " + placa + " ) ";
                        }

                        table.AddCriteria(placa);
                    }
                }

                // Returns false when the list is empty or used up; a final short batch marks the
                // end of the extraction.
                if (projk.Count > 0 && index < projk.Count)
                {
                    if (count > 0 && count < table.RowCount)
                    {
                        _endTableExtraction = true;
                    }

                    return true;
                }

                return false;
            };
            ImportTableChunks(con, "PRPS", _prpsFields, onProcessTable);
        }

        /// <summary>
        /// SKB1 is imported first. Its SAKNR list then drives both the SKA1 read and the SKAT read,
        /// so both use the same key list.
        /// </summary>
        internal void ImportSKXX(R3Connection con)
        {
            if (con == null) throw new ArgumentNullException("con");
            if (!_selection.Company.Connection.ImportCancelled) ImportSKB1(con);
            var saknr = GetSAKNRfromSKB1();
            totalListItemsCount = saknr.Count;
            if (!_selection.Company.Connection.ImportCancelled) ImportSKA1(con, saknr);
            if (!_selection.Company.Connection.ImportCancelled) ImportSKAT(con, saknr);
            // Set back to -1 after both list-based reads have finished.
            totalListItemsCount = -1;
        }

        /// <summary>
        /// Returns the distinct SAKNR values from the local SKB1 table, in ascending order and with
        /// control characters stripped.
        /// </summary>
        private IList<string> GetSAKNRfromSKB1()
        {
            var result = new List<string>();
            using (var cmd = LocalDB.CreateCommand())
            {
                cmd.CommandTimeout = 1200;
                cmd.CommandText = "SELECT DISTINCT SAKNR FROM SKB1 ORDER BY SAKNR";
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result.Add(SanitizeControlCharacters(Convert.ToString(reader[0]), CharacterType.ControlCharacters));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Fetches SKA1 rows for the SAKNR list within the company's KTOPL value, taken from
        /// _company.LedgerType, in batches of 500.
        /// </summary>
        private void ImportSKA1(R3Connection con, IList<string> saknr)
        {
            if (con == null) throw new ArgumentNullException("con");
            var count = 0;
            var highestNumber = string.Empty;
            OnProcessTable onProcessTable = (table, tableFields, processFirstChunk) =>
            {
                table.RowCount = 500;
                var chart = SAPUtil.SingleQuotes(_company.LedgerType);
                int index = 0;
                if (!processFirstChunk)
                {
                    // Resumes after the largest SAKNR stored in the local SKA1 table; an unchanged
                    // maximum ends the read.
                    var maxValue = Convert.ToString(ExecuteSqLite("SELECT max(SAKNR) FROM SKA1", FieldType.String));
                    if (maxValue != highestNumber)
                    {
                        highestNumber = maxValue;
                        index = saknr.IndexOf(maxValue) + 1;
                    }
                    else
                    {
                        index = Int32.MaxValue;
                    }
                }

                if (index < saknr.Count)
                {
                    count = Math.Min(500, saknr.Count - index);
                    string str = "KTOPL EQ " + chart;
                    table.AddCriteria(str);
                    // The parentheses around the SAKNR OR chain keep the KTOPL condition applied
                    // to every key. Without them, KTOPL EQ x AND SAKNR EQ a OR SAKNR EQ b would
                    // match b in any chart.
                    table.AddCriteria(" AND ( ");
                    for (var j = 0; j < count; j++)
                    {
                        str = $"SAKNR EQ {SAPUtil.SingleQuotes(saknr[index + j])}";
                        if (j > 0)
                        {
                            str = "OR ( " + str + " ) ";
                        }

                        table.AddCriteria(str);
                    }

                    table.AddCriteria(")");
                }

                if (saknr.Count > 0 && index < saknr.Count)
                {
                    // The end flag also requires that the batch reach the list end. For example,
                    // with 1,200 keys and index 1,000, count is 200 and 1,200 is at least 1,200,
                    // so extraction ends.
                    if (count > 0 && count < table.RowCount && count + index >= saknr.Count)
                    {
                        _endTableExtraction = true;
                    }

                    return true;
                }

                return false;
            };
            ImportTableChunks(con, "ska1", _ska1Fields, onProcessTable);
        }

        /// <summary>
        /// Fetches SKAT texts for the SAKNR list, filtered by KTOPL and by the language mapped from
        /// the connection's ISO language, in batches of 500.
        /// </summary>
        private void ImportSKAT(R3Connection con, IList<string> saknr)
        {
            if (con == null) throw new ArgumentNullException("con");
            var count = 0;
            var highestNumber = string.Empty;
            OnProcessTable onProcessTable = (table, tableFields, processFirstChunk) =>
            {
                table.RowCount = 500;
                var chart = SAPUtil.SingleQuotes(_company.LedgerType);
                // The SAP language key is looked up in Settings.Language using the connection's
                // ISO language as the key.
                var lang = SAPUtil.SingleQuotes(_connection.Settings.Language[_connection.ISOLanguage]);
                int index = 0;
                if (!processFirstChunk)
                {
                    // The resume point comes from the local SKAT table, not SKA1. The two list
                    // reads therefore page independently.
                    var maxValue = Convert.ToString(ExecuteSqLite("SELECT max(SAKNR) FROM SKAT", FieldType.String));
                    if (maxValue != highestNumber)
                    {
                        highestNumber = maxValue;
                        index = saknr.IndexOf(maxValue) + 1;
                    }
                    else
                    {
                        index = Int32.MaxValue;
                    }
                }

                if (index < saknr.Count)
                {
                    count = Math.Min(500, saknr.Count - index);
                    string str = "KTOPL EQ " + chart;
                    table.AddCriteria(str);
                    // Produces KTOPL EQ c AND ( SPRAS EQ l ) AND ( SAKNR EQ a OR ( SAKNR EQ b ) ),
                    // so both the chart and the language bind to every key.
                    str = " AND ( SPRAS EQ " + lang + " ) ";
                    table.AddCriteria(str);
                    table.AddCriteria(" AND ( ");
                    for (var j = 0; j < count; j++)
                    {
                        str = $"SAKNR EQ {SAPUtil.SingleQuotes(saknr[index + j])}";
                        if (j > 0)
                        {
                            str = "OR ( " + str + " ) ";
                        }

                        table.AddCriteria(str);
                    }

                    table.AddCriteria(")");
                }

                if (saknr.Count > 0 && index < saknr.Count)
                {
                    if (count > 0 && count < table.RowCount && count + index >= saknr.Count)
                    {
                        _endTableExtraction = true;
                    }

                    return true;
                }

                return false;
            };
            ImportTableChunks(con, "skat", _skatFields, onProcessTable);
        }

        /// <summary>
        /// Reads all SKB1 rows for the current company code.
        /// </summary>
        private void ImportSKB1(R3Connection con)
        {
            if (con == null) throw new ArgumentNullException("con");
            OnProcessTable onProcessTable = (table, tableFields, processFirstChunk) =>
            {
                table.RowCount = _chunkRowsCount > 500000 ? 500000 : _chunkRowsCount < 5000 ? 5000 : _chunkRowsCount;
                table.AddCriteria("BUKRS EQ " + SAPUtil.SingleQuotes(_company.ID));
                if(!processFirstChunk) table.RowSkip = 1;
                return true;
            };
            ImportTableChunks(con, "skb1", _skb1Fields, onProcessTable);
        }

        /// <summary>
        /// Reads T001 in full; no criteria are set, so every company code is returned.
        /// </summary>
        private void ImportT001(R3Connection con)
        {
            if (con == null) throw new ArgumentNullException("con");
            OnProcessTable onProcessTable = (table, tableFields, processFirstChunk) =>
            {
                table.RowCount = _chunkRowsCount > 500000 ? 500000 : _chunkRowsCount < 5000 ? 5000 : _chunkRowsCount;
                if(!processFirstChunk) table.RowSkip = 1;
                return true;
            };
            ImportTableChunks(con, "t001", _t001Fields, onProcessTable);
        }

        /// <summary>
        /// Reads T001W in full, with no criteria.
        /// </summary>
        private void ImportT001W(R3Connection con)
        {
            if (con == null) throw new ArgumentNullException("con");
            OnProcessTable onProcessTable = (table, tableFields, processFirstChunk) =>
            {
                table.RowCount = _chunkRowsCount > 500000 ? 500000 : _chunkRowsCount < 5000 ? 5000 : _chunkRowsCount;
                if(!processFirstChunk) table.RowSkip = 1;
                return true;
            };
            ImportTableChunks(con, "t001w", _t001wFields, onProcessTable);
        }

        /// <summary>
        /// Reads T003T rows only for the SAP language mapped from the connection's ISO language.
        /// </summary>
        private void ImportT003T(R3Connection con)
        {
            if (con == null) throw new ArgumentNullException("con");
            OnProcessTable onProcessTable = (table, tableFields, processFirstChunk) =>
            {
                table.RowCount = _chunkRowsCount > 500000 ? 500000 : _chunkRowsCount < 5000 ? 5000 : _chunkRowsCount;
                var lang = SAPUtil.SingleQuotes(_connection.Settings.Language[_connection.ISOLanguage]);
                table.AddCriteria("SPRAS EQ " + lang);
                if(!processFirstChunk) table.RowSkip = 1;
                return true;
            };
            ImportTableChunks(con, "t003t", _t003tFields, onProcessTable);
        }

        /// <summary>
        /// Reads T007S rows for the mapped language and for the KALSM value taken from
        /// _settings.VatCode. The criteria are added before RowCount is set; the order makes no
        /// difference to the result.
        /// </summary>
        private void ImportT007S(R3Connection con)
        {
            if (con == null) throw new ArgumentNullException("con");
            OnProcessTable onProcessTable = (table, tableFields, processFirstChunk) =>
            {
                var lang = SAPUtil.SingleQuotes(_connection.Settings.Language[_connection.ISOLanguage]);
                table.AddCriteria("SPRAS EQ " + lang);
                table.AddCriteria($"AND ( KALSM EQ {SAPUtil.SingleQuotes(_settings.VatCode)} ) ");
                table.RowCount = _chunkRowsCount > 500000 ? 500000 : _chunkRowsCount < 5000 ? 5000 : _chunkRowsCount;
                if(!processFirstChunk) table.RowSkip = 1;
                return true;
            };
            ImportTableChunks(con, "t007s", _t007sFields, onProcessTable);
        }

        /// <summary>
        /// Reads T014T rows for the mapped language.
        /// </summary>
        private void ImportT014T(R3Connection con)
        {
            if (con == null) throw new ArgumentNullException("con");
            OnProcessTable onProcessTable = (table, tableFields, processFirstChunk) =>
            {
                var lang = SAPUtil.SingleQuotes(_connection.Settings.Language[_connection.ISOLanguage]);
                table.AddCriteria("SPRAS EQ " + lang);
                table.RowCount = _chunkRowsCount > 500000 ? 500000 : _chunkRowsCount < 5000 ? 5000 : _chunkRowsCount;
                if(!processFirstChunk) table.RowSkip = 1;
                return true;
            };
            ImportTableChunks(con, "t014t", _t014tFields, onProcessTable);
        }

        /// <summary>
        /// Reads TGSBT rows for the mapped language, with the same chunk size clamp and RowSkip
        /// handling as the other text tables.
        /// </summary>
        private void ImportTGSBT(R3Connection con)
        {
            if (con == null) throw new ArgumentNullException("con");
            OnProcessTable onProcessTable = (table, tableFields, processFirstChunk) =>
            {
                var lang = SAPUtil.SingleQuotes(_connection.Settings.Language[_connection.ISOLanguage]);
                table.AddCriteria("SPRAS EQ " + lang);
                table.RowCount = _chunkRowsCount > 500000 ? 500000 : _chunkRowsCount < 5000 ? 5000 : _chunkRowsCount;
                if(!processFirstChunk) table.RowSkip = 1;
                return true;
            };
            ImportTableChunks(con, "tgsbt", _tgsbtFields, onProcessTable);
        }
    }
}
