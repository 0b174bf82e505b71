/*
 * Copies SAP tables over one RFC connection into a local SQLite database, chunk by chunk.
 * LocalDBImport opens the connection and picks tables from the selected entity flags, isolating
 * each group so one failure is logged and flagged without stopping the rest. Each table goes
 * through ImportTableChunks, which repeatedly builds a ReadTable, lets a per-table callback add
 * criteria and decide whether to go on, and calls Import to write every incoming package inside
 * its own transaction. The fields _total_imported, _countIncomingPackageRecords,
 * _endTableExtraction, rangePairsCount and totalListItemsCount carry state between these steps, so
 * a table import must finish before the next one starts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.Text;
using ERPConnect;
using ERPConnect.Utils;
using System.Linq;
using System.Globalization;
using GALRENIA.SAP;
using GALRENIA.SAP.Properties;
using TALDAVIA.Base.DynamicSQL;

namespace TALDAVIA.DC
{
	#region  CompanyReader

	public partial class SAPCompanyReader : ICompanyReader
	{
		#region Properties and Events	

		internal SQLiteConnection LocalDB
		{
			get { return _local_db; }
		}
		public ISelection Selection
		{
			get { return _selection; }
		}
		public ICompany Company
		{
			get { return _company; }
		}
		/// <summary>
		/// Read-only views of approach settings held in fields; nothing in these methods changes
		/// them.
		/// </summary>
		public Common.SapTableApproachType FaglflexaQueryOptimisation
		{
			get { return _faglflexaQueryOptimisation; }
		}
		public Common.SapTableApproachType BkpfQueryOptimisation
		{
			get { return _bkpfQueryOptimisation; }
		}

		public Common.SapTableApproachType BkpfEccQueryOptimisation
		{
			get { return _bkpfEccQueryOptimisation; }
		}

		public Common.SapTableApproachType BsegQueryOptimisation
		{
			get { return _bsegQueryOptimisation; }
		}

		public bool ShowFullRangeInLog
		{
			get { return _showFullRangeInLog; }
		}

		/// <summary>
		/// Switches Import's logging so that the table header is written only when rows arrive, and
		/// lets ImportTableChunks stop after a short HANA chunk.
		/// </summary>
		public bool IsHana
		{
			get { return _isHana; }
		}
		#endregion
		#region USR11

		/// <summary>
		/// Pages through the profile list, at most 500 keys per chunk, by asking SQLite for the
		/// highest PROFN already stored and resuming after its position in the list.
		/// </summary>
		private void ImportUSR11(R3Connection con)
		{
			if (con == null)
				throw new ArgumentNullException("con");

			var profile = GetPROFILEfromUST04();
			int chunkRecordsCount = 0;
			string highestNumber = string.Empty;

			// Called once per chunk by ImportTableChunks; the flag is true only on the first call,
			// which always starts at list index 0.
			OnProcessTable processTableDetails = (ReadTable table, string[] tableFields, bool processFirstChunk) =>
			{
				table.RowCount = 500;
				var langu = SAPUtil.SingleQuotes(_connection.Settings.Language[_connection.ISOLanguage]);
				table.AddCriteria("LANGU EQ " + langu);
				int rangeStart = 0;

				if (!processFirstChunk)
				{
					// When the local table is still empty, MAX yields NULL, which converts to an
					// empty string equal to the initial highestNumber, so the chunk is treated as
					// making no progress.
					var datetimevalue = Convert.ToString(ExecuteSqLite("SELECT MAX(PROFN) FROM USR11", FieldType.String));

					// If the stored maximum has not changed since the last chunk, nothing new
					// arrived, and int.MaxValue forces the false return that ends the loop.
					if (datetimevalue != highestNumber)
					{
						highestNumber = datetimevalue;
						// Resumes one past the stored maximum; with 1200 keys and the maximum at
						// index 499 the next chunk covers 500..999. A maximum missing from the
						// list gives IndexOf -1 and so restarts at 0.
						rangeStart = profile.IndexOf(datetimevalue) + 1;
					}
					else
						rangeStart = int.MaxValue;
				}

				if (rangeStart < profile.Count)
				{
					// The key tests are grouped in brackets so the language filter applies to
					// every OR branch.
					table.AddCriteria(" AND ( ");

					// With 1200 keys the chunks hold 500, 500 and 200; the last is below RowCount
					// 500, which sets _endTableExtraction.
					chunkRecordsCount = Math.Min(500, profile.Count - rangeStart);
					for (int i = 0; i < chunkRecordsCount; i++)
					{
						string value = "PROFN EQ " + SAPUtil.SingleQuotes(profile[rangeStart + i]);

						// The first key test stays bare so the clause reads "PROFN EQ a OR ( PROFN
						// EQ b ) ...".
						if (i > 0) value = "OR ( " + value + " ) ";

						table.AddCriteria(value);
					}

					table.AddCriteria(")");
				}

				// Returning false tells ImportTableChunks to skip the import and end the loop.
				// This happens when the list is empty or used up, or the previous chunk made no
				// progress.
				if (profile.Count > 0 && rangeStart < profile.Count)
				{
					if(chunkRecordsCount > 0 && chunkRecordsCount < table.RowCount)
						_endTableExtraction = true;
					return true;
				}
				else
					return false;
			};

			ImportTableChunks(con, "usr11", _usr11Fields, processTableDetails);
		}

		#endregion

		#region USR21

		/// <summary>
		/// Same paging as ImportUSR11 over user names from BKPF, but with no language filter and no
		/// outer brackets around the key tests.
		/// </summary>
		private void ImportUSR21(R3Connection con)
		{
			if (con == null)
				throw new ArgumentNullException("con");

			var usnam = GetUSNAMfromBKPF();

			// Published so that ImportTableChunks can stop once a chunk would run past the end of
			// the list; it is reset to -1 afterwards so later tables do not inherit it.
			totalListItemsCount = usnam.Count;
			int chunkRecordsCount = 0;
			string highestNumber = string.Empty;

			OnProcessTable processTableDetails = (ReadTable table, string[] tableFields, bool processFirstChunk) =>
			{
				table.RowCount = 500;
				int rangeStart = 0;

				if (!processFirstChunk)
				{
					// Reads back the highest user name already stored in USR21 to find where the
					// next chunk must start.
					var datetimevalue = Convert.ToString(ExecuteSqLite("SELECT MAX(BNAME) FROM USR21", FieldType.String));

					if (datetimevalue != highestNumber)
					{
						highestNumber = datetimevalue;
						rangeStart = usnam.IndexOf(datetimevalue) + 1;
					}
					else
						rangeStart = int.MaxValue;
				}

				// With rangeStart at int.MaxValue or past the list, no criteria are added and the
				// false return below ends the loop.
				if (rangeStart < usnam.Count)
				{
					chunkRecordsCount = Math.Min(500, usnam.Count - rangeStart);
					for (int i = 0; i < chunkRecordsCount; i++)
					{
						string value = "BNAME EQ " + SAPUtil.SingleQuotes(usnam[rangeStart + i]);
						if (i > 0) value = "OR ( " + value + " ) ";

						table.AddCriteria(value);
					}
				}

				if (usnam.Count > 0 && rangeStart < usnam.Count)
				{
					if (chunkRecordsCount > 0 && chunkRecordsCount < table.RowCount)
						_endTableExtraction = true;
					return true;
				}
				else
					return false;
			};

			ImportTableChunks(con, "usr21", _usr21Fields, processTableDetails);
			totalListItemsCount = -1;
		}

		#endregion

		#region UST04

		/// <summary>
		/// Same paging as ImportUSR21, with keys read back from the local UST04 table;
		/// totalListItemsCount is left as it is.
		/// </summary>
		private void ImportUST04(R3Connection con)
		{
			if (con == null)
				throw new ArgumentNullException("con");

			var usnam = GetUSNAMfromBKPF();

			int chunkRecordsCount = 0;
			string highestNumber = string.Empty;

			OnProcessTable processTableDetails = (ReadTable table, string[] tableFields, bool processFirstChunk) =>
			{
				table.RowCount = 500;
				int rangeStart = 0;

				if (!processFirstChunk)
				{
					var datetimevalue = Convert.ToString(ExecuteSqLite("SELECT MAX(BNAME) FROM UST04", FieldType.String));
					
					if (datetimevalue != highestNumber)
					{
						highestNumber = datetimevalue;
						rangeStart = usnam.IndexOf(datetimevalue) + 1;
					}
					else
						rangeStart = int.MaxValue;
				}

				if (rangeStart < usnam.Count)
				{					
					// The last partial chunk (fewer than 500 names) sets _endTableExtraction so
					// that the loop stops after importing it.
					chunkRecordsCount = Math.Min(500, usnam.Count - rangeStart);
					for (int i = 0; i < chunkRecordsCount; i++)
					{
						string value = "BNAME EQ " + SAPUtil.SingleQuotes(usnam[rangeStart + i]);
						if (i > 0) value = "OR ( " + value + " ) ";

						table.AddCriteria(value);
					}
				}

				if (usnam.Count > 0 && rangeStart < usnam.Count)
				{
					if (chunkRecordsCount > 0 && chunkRecordsCount < table.RowCount)
						_endTableExtraction = true;
					return true;
				}
				else
					return false;
			};

			ImportTableChunks(con, "UST04", _ust04Fields, processTableDetails);
		}

		#endregion

		#region Import and Chunk methods

		/// <summary>
		/// Runs one ReadTable and inserts every received row through the prepared command, counting
		/// rows and constraint violations, then adds the counts to the shared totals.
		/// </summary>
		internal void Import(ReadTable table, SQLiteCommand command, ColumnMap columns)
		{
			if (!IsHana)
			{
				_progressCallback(0, 0, " > " + table.TableName + " :", null, false);
			}

			// Maps each parameter of the command to a package column or to a constant value; the
			// mapping is refreshed from each package before its rows are used.
			ColumnIndex col = new ColumnIndex(command, columns);
			long countImp = 0;
			long duplicatesCount = 0;
			string strDuplicate = string.Empty;

			// Package size is capped at 524288 rows whatever _blockSize is.
			table.PackageSize = _blockSize > 524288 ? 524288 : _blockSize;
			table.RaiseIncomingPackageEvent = true;
			table.IncomingPackage += delegate (ReadTable sender, DataTable package)
			{
				_progressCallback(0, 1, string.Empty, null, false);
				col.UpdateRecordIndex(package);
				// One transaction per package: a package is committed as a whole or rolled back as
				// a whole, and earlier packages stay committed.
				using (SQLiteTransaction tran = LocalDB.BeginTransaction())
				{
					try
					{
						foreach (DataRow record in package.Rows)
						{
							for (int i = 0; i < columns.Count; i++)
							{
								object value = col.IsConstant[i] ? col.ConstantValue[i] : record[col.Record[i]];

								// Amounts may arrive empty or with a leading '*'; empty becomes 0,
								// the star is dropped, and the decimal is scaled by rangeMaxCount
								// and truncated to a long.
								if (col.IsAmount[i])
								{
									int intAmount = 0;
									string strAmount = string.Empty;

									if (value != null && value.ToString() != "")
									{
										strAmount = Convert.ToString(value);
										if (strAmount[0] == '*')
											strAmount = strAmount.Substring(1);
									}
									else
										strAmount = intAmount.ToString();

									// Parsing uses the invariant culture, so the decimal separator
									// must be a dot; text that still will not parse throws and
									// rolls back the package.
									value = (long)(decimal.Parse(strAmount, CultureInfo.InvariantCulture) * rangeMaxCount);
								}

								// Rates follow the same cleaning and are stored as long values
								// scaled by 100000, so "1.5" becomes 150000 and "0.000004" becomes
								// 0.
								if (col.IsRate[i])
								{
									int intRate = 0;
									string strRate = string.Empty;

									if (value != null && value.ToString() != "")
									{
										strRate = Convert.ToString(value);
										if (strRate[0] == '*')
											strRate = strRate.Substring(1);
									}
									else
										strRate = intRate.ToString();

									value = (long)(decimal.Parse(strRate, CultureInfo.InvariantCulture) * 100000);
								}

								command.Parameters[col.Parameter[i]].Value = value;
							}

							try
							{
								// Once the import is cancelled, rows are still read and mapped but
								// no longer inserted, and the transaction still commits what was
								// written earlier.
								if (!_selection.Company.Connection.ImportCancelled)
								{
									command.ExecuteNonQuery();
								}
							}
							catch (SQLiteException ex)
							{
								// Error 19 Constraint error
								if (ex.ResultCode == SQLiteErrorCode.Constraint)
								{
									duplicatesCount++;
								}
								else
									throw;
							}
						}
					}
					catch (SAPException)
					{
						tran.Rollback();
						throw;
					}
					catch (Exception ex)
					{
						tran.Rollback();
						// Errors that are not already SAPException are wrapped with the table
						// name, so callers see a single exception type.
						throw new SAPException(ex.Message, ex, Resources.MSG_ID_IMPORT, table.TableName);
					}
					tran.Commit();
				}

				countImp += package.Rows.Count;
				// Stops the read after a short package, or after a full package that brings the
				// total to the requested RowCount. With RowCount 500 and packages of 200, the
				// third package of 100 ends it; with RowCount 400, the second full package does.
				if (package.Rows.Count < table.PackageSize || (package.Rows.Count == table.PackageSize && countImp == sender.RowCount))
				{
					table.RaiseIncomingPackageEvent = false;
					// A RowCount of zero is what ends the read here.
					table.RowCount = 0; //stop reading
				}
				return;
			};

			Stopwatch clock = Stopwatch.StartNew();
			try
			{
				table.Run();
			}
			catch (SAPException)
			{
				throw;
			}
			catch (Exception ex)
			{
				// Wraps library failures with the table name and WHERE clause to make the failing
				// chunk identifiable in the message.
				throw new SAPException(ex.Message, ex, Resources.MSG_ID_IMPORT, string.Format("Table = {0}, Where = {1}", table.TableName ?? "?", table.WhereClause ?? "none"));
			}
			clock.Stop();

			if (duplicatesCount > 0)
			{
				// A "+" after the elapsed time in the log marks that some rows were skipped as
				// duplicates.
				strDuplicate = "+";
			}

			if (!IsHana)
			{
				_progressCallback(0, 0, string.Format("+ {0} records ({1}{2})", countImp, FormatElapsedTime(clock.Elapsed), strDuplicate), null, false);

				
			}
			else if (countImp != 0)
			{
				_progressCallback(0, 0, " > " + table.TableName + " :", null, false);
				_progressCallback(0, 0, string.Format("+ {0} records ({1}{2})", countImp, FormatElapsedTime(clock.Elapsed), strDuplicate), null, false);
			}

			// Rows received by this call, which ImportTableChunks compares with the chunk size;
			// _total_imported keeps the running total for the whole run.
			_countIncomingPackageRecords = countImp;
			_total_imported += countImp;
			_duplicatesCount += duplicatesCount;
		}

		/// <summary>
		/// Imports every selected entity group in a fixed order over one RFC connection, logging
		/// settings first and a grand total with elapsed time at the end.
		/// </summary>
		internal void LocalDBImport()
		{
			_progressCallback(0, 0, " > rdisp/max_wprun_time=" + _connection.Settings.timeoutValue, null, false);

			if (ShowFullRangeInLog)
			{
				_progressCallback(0, 0, "> Show extensive range information=true", null, false);
			}

			if (IsHana)
			{
				_progressCallback(0, 0, "> IsHana=true", null, false);
			}

			_progressCallback(0, 0, "Fetching SAP data tables", null, false);

			// The router string is placed directly in front of the host name to form the
			// connection string.
			string strConnection = _connection.Router + _connection.HostName;
			Stopwatch clock = Stopwatch.StartNew();
			using (var r3 = new R3Connection(strConnection, _connection.System, _connection.UserName, _connection.Password, _connection.ISOLanguage, _connection.Client))
			{
				rangePairsCount = 0;
				r3.Open();
				totalListItemsCount = -1;

				// Each group runs in its own try/catch: a failure records the group's flags
				// through AddFaildEntities, logs a line, and lets the next group continue.
				if ((Selection.Entities & EntitySelectionFlags.COAccounts) != 0)
				{
					try 
					{ 
						if (!_selection.Company.Connection.ImportCancelled)
						{
							ImportSKXX(r3);
						}
						totalListItemsCount = -1;
					}
					catch (Exception)
					{
						AddFaildEntities(EntitySelectionFlags.COAccounts);
						_progressCallback(0, 0, "Ledger accounts tables extraction failed", null, false);
					}
				}

				if ((Selection.Entities & EntitySelectionFlags.JournalEntries) != 0)
				{
					try
					{
						// The connector type picks the journal source: the R3 connector reads
						// BKPF, GLT0 and BSEG, while the ECC connector reads the FAGL tables
						// before BKPF, BSEG and BSEG_ADD. Any other connector imports no journal
						// tables.
						if (_connection.Connector is SAPConnectorR3)
						{
							// FI Journal entries
							if (!_selection.Company.Connection.ImportCancelled)
							{
								ImportBKPF(r3);
							}
							if (!_selection.Company.Connection.ImportCancelled)
							{
								ImportGLT0(r3);
							}
							if (!_selection.Company.Connection.ImportCancelled)
							{
								ImportBSEG(r3);
							}
						}
						else
						{
							if (_connection.Connector is SAPConnectorECC)
							{
								// New G/L journal entries
								if (!_selection.Company.Connection.ImportCancelled)
								{
									ImportFAGLFLEXA(r3);
								}
								if (!_selection.Company.Connection.ImportCancelled)
								{
									ImportFAGL_011(r3);
								}
								if (!_selection.Company.Connection.ImportCancelled)
								{
									ImportFAGLFLEXT(r3);
								}

								// Journal entries for Debtor, Creditor and General Ledger account entries
								if (!_selection.Company.Connection.ImportCancelled)
								{
									ImportBKPF(r3);
								}

								// Extra Creditor and debtor data.
								// Document row items
								if (!_selection.Company.Connection.ImportCancelled)
								{
									ImportBSEG(r3);
								}
								if (!_selection.Company.Connection.ImportCancelled)
								{
									ImportBSEG_ADD(r3);
								}
							}
						}
					}
					catch (Exception)
					{
						AddFaildEntities(EntitySelectionFlags.JournalEntries);
						_progressCallback(0, 0, "Journal entries tables extraction failed", null, false);
					}
				}

				// Reset so that range state left by the journal tables does not affect the stop
				// rules in ImportTableChunks for later tables.
				rangePairsCount = 0;
				// Debtor or creditor entries need BKPF on its own only when journal entries were
				// not selected, because the journal branch has already imported it.
				if ((Selection.Entities & (EntitySelectionFlags.DebtorEntries | EntitySelectionFlags.CreditorEntries)) != 0
					&& (Selection.Entities & EntitySelectionFlags.JournalEntries) == 0)
				{
					try
					{
						// Journal entries for Debtor, Creditor and General Ledger account entries
						if (!_selection.Company.Connection.ImportCancelled)
						{
							ImportBKPF(r3);
						}
					}
					catch (Exception)
					{
						AddFaildEntities(EntitySelectionFlags.DebtorEntries);
						AddFaildEntities(EntitySelectionFlags.CreditorEntries);
						_progressCallback(0, 0, "Debtor\\Creditor entries tables extraction failed", null, false);
					}
				}

				rangePairsCount = 0;
				if ((Selection.Entities & EntitySelectionFlags.JournalTypes) != 0)
				{
					try
					{
						if (!_selection.Company.Connection.ImportCancelled)
						{
							ImportT003T(r3);
						}
					}
					catch (Exception)
					{
						AddFaildEntities(EntitySelectionFlags.JournalTypes);
						_progressCallback(0, 0, "Journal tables extraction failed", null, false);
					}
				}

				if ((Selection.Entities & (EntitySelectionFlags.AccountsReceivable | EntitySelectionFlags.Debtors)) != 0)
				{
					try
					{ 
						if (!_selection.Company.Connection.ImportCancelled)
						{
							ImportKNXX(r3);
						}
					}
					catch (Exception)
					{
						AddFaildEntities(EntitySelectionFlags.AccountsReceivable);
						AddFaildEntities(EntitySelectionFlags.Debtors);
						_progressCallback(0, 0, "Accounts receivable tables extraction failed", null, false);
					}

				}

				// Open (BSID) and cleared (BSAD) debtor items are imported together, and a failure
				// in either flags both debtor flags.
				if ((Selection.Entities & (EntitySelectionFlags.DebtorEntries | EntitySelectionFlags.Debtors)) != 0)
				{
					try
					{
						// Clearing document for Debtor
						if (!_selection.Company.Connection.ImportCancelled)
						{
							ImportBSXX(r3, "BSAD");
						}

						// Special G/L accounting for Debtor
						if (!_selection.Company.Connection.ImportCancelled)
						{
							ImportBSXX(r3, "BSID");
						}
					}
					catch (Exception)
					{
						AddFaildEntities(EntitySelectionFlags.DebtorEntries);
						AddFaildEntities(EntitySelectionFlags.Debtors);
						_progressCallback(0, 0, "Debtor entries tables extraction failed", null, false);
					}
				}

				if ((Selection.Entities & (EntitySelectionFlags.AccountsPayable | EntitySelectionFlags.Creditors)) != 0)
				{
					try
					{ 
						if (!_selection.Company.Connection.ImportCancelled)
						{
							ImportLFXX(r3);
						}
					}
					catch (Exception)
					{
						AddFaildEntities(EntitySelectionFlags.AccountsPayable);
						AddFaildEntities(EntitySelectionFlags.Creditors);
						_progressCallback(0, 0, "Accounts payable tables extraction failed", null, false);
					}
				}

				if ((Selection.Entities & (EntitySelectionFlags.CreditorEntries | EntitySelectionFlags.Creditors)) != 0)
				{
					try
					{
						// Clearing document for Creditor
						if (!_selection.Company.Connection.ImportCancelled)
						{
							ImportBSXX(r3, "BSAK");
						}

						// Special G/L accounting for Creditor
						if (!_selection.Company.Connection.ImportCancelled)
						{
							ImportBSXX(r3, "BSIK");
						}
					}
					catch (Exception)
					{
						AddFaildEntities(EntitySelectionFlags.CreditorEntries);
						AddFaildEntities(EntitySelectionFlags.Creditors);
						_progressCallback(0, 0, "Creditor entries tables extraction failed", null, false);
					}
				}


				if ((Selection.Entities & EntitySelectionFlags.TaxCodes) != 0)
				{
					try
					{ 
						if (!_selection.Company.Connection.ImportCancelled)
						{
							ImportT007S(r3);
						}
					}
					catch (Exception)
					{
						AddFaildEntities(EntitySelectionFlags.TaxCodes);
						_progressCallback(0, 0, "Tax codes tables extraction failed", null, false);
					}
				}

				// The user tables run in this order, with UST04 first; USR11 and USR21 each build
				// their key lists from other data before paging.
				if ((Selection.Entities & EntitySelectionFlags.UserNames) != 0)
				{
					try
					{
						if (!_selection.Company.Connection.ImportCancelled)
						{
							ImportUST04(r3);
						}
						if (!_selection.Company.Connection.ImportCancelled)
						{
							ImportUSR11(r3);
						}
						if (!_selection.Company.Connection.ImportCancelled)
						{
							ImportUSR21(r3);
						}
						if (!_selection.Company.Connection.ImportCancelled)
						{
							ImportADRP(r3);
						}
						
					}
					catch(Exception)
					{
						AddFaildEntities(EntitySelectionFlags.UserNames);
						_progressCallback(0, 0, "User names tables extraction failed", null, false);
					}
				}

				// The dimension tables are attempted whatever entities were selected; a failure is
				// only logged and adds nothing to _failedEntities.
				try
				{
					// Cost centres dimension
					if (!_selection.Company.Connection.ImportCancelled)
					{
						ImportCSKT(r3);
					}
				}
				catch (Exception)
				{
					_progressCallback(0, 0, "Dimension 'Cost centre' table extraction failed", null, false);
				}

				try
				{
					// Cost objects dimension
					if (!_selection.Company.Connection.ImportCancelled)
					{
						ImportCKPHT(r3);
					}
				}
				catch (Exception)
				{
					_progressCallback(0, 0, "Dimension 'Cost object' table extraction failed", null, false);
				}

				try
				{
					// Profit centres dimension
					if (!_selection.Company.Connection.ImportCancelled)
					{
						ImportCEPCT(r3);
					}
				}
				catch (Exception)
				{
					_progressCallback(0, 0, "Dimension 'Profit centre' table extraction failed", null, false);
				}

				try
				{
					// Business areas dimension
					if (!_selection.Company.Connection.ImportCancelled)
					{
						ImportTGSBT(r3);
					}
				}
				catch (Exception)
				{
					_progressCallback(0, 0, "Dimension 'Business area' table extraction failed", null, false);
				}

				try
				{
					// Internal order dimension
					if (!_selection.Company.Connection.ImportCancelled)
					{
						ImportAUFK(r3);
					}
				}
				catch (Exception)
				{
					_progressCallback(0, 0, "Dimension 'Internal order\\network number' table extraction failed", null, false);
				}

				try
				{
					// Plants dimension
					if (!_selection.Company.Connection.ImportCancelled)
					{
						ImportT001W(r3);
					}
				}
				catch (Exception)
				{
					_progressCallback(0, 0, "Dimension 'Plant' table extraction failed", null, false);
				}

				try
				{
					// WBS elements dimension
					if (!_selection.Company.Connection.ImportCancelled)
					{
						ImportPRPS(r3);
					}
				}
				catch (Exception)
				{
					_progressCallback(0, 0, "Dimension 'WSB element' table extraction failed", null, false);
				}

				try
				{
					// Credit control area dimension
					if (!_selection.Company.Connection.ImportCancelled)
					{
						ImportT014T(r3);
					}
				}
				catch (Exception)
				{
					_progressCallback(0, 0, "Dimension 'Credit control area' table extraction failed", null, false);
				}

				try
				{
					// Company
					if (!_selection.Company.Connection.ImportCancelled)
					{
						ImportT001(r3);
					}
				}
				catch (Exception)
				{
					_progressCallback(0, 0, "Dimension 'Company' table extraction failed", null, false);
				}
			}

			clock.Stop();
			// _total_imported has been added to by every Import call, so this total covers all
			// tables read in this run.
			string strFinalLogMessage = " > total SAP records imported : " + _total_imported + " (" + FormatElapsedTime(clock.Elapsed) + ")";
			_progressCallback(0, 0, strFinalLogMessage, null, false);
		}

		/// <summary>
		/// Adds the given flags to _failedEntities; calling it again with flags that are already
		/// set changes nothing.
		/// </summary>
		private void AddFaildEntities(EntitySelectionFlags entityFlags)
		{
			if ((_failedEntities & entityFlags) == 0)
				_failedEntities |= entityFlags;
		}

		/// <summary>
		/// Repeats a chunked read of one table until the callback refuses, an end condition is met,
		/// or an error is thrown. Each pass builds a new ReadTable with RowCount set to the chunk
		/// size, runs the callback, then calls Import.
		/// </summary>
		internal void ImportTableChunks(R3Connection con, string tableName, string[] tableFields, OnProcessTable processTableDetails)
		{
			_countIncomingPackageRecords = 0;
			// Rows imported by this table are measured as the growth of _total_imported since this
			// point.
			long total_imported_before_chunks = _total_imported;
			long totalRowsImported = 0;
			bool moreData = true;
			bool first = true;
			int rowCount = _chunkRowsCount;
			bool firstChunkProcessed = false;
			int rowSkip = 0;
			bool processChunk = true;
			// Cleared here so that an end flag set by the previous table's callback cannot stop
			// this table.
			_endTableExtraction = false;

			int limitPackageSize = _blockSize > 524288 ? 524288 : _blockSize;
			while (moreData)
			{
				try
				{
					// A fresh ReadTable is built for every chunk, so criteria and field lists
					// never carry over from the previous chunk.
					ReadTable table = CreateReadTable(con, tableName, new[] { tableFields });
					table.RowCount = rowCount;
					List<Column> columnsExtras = GetUserDefinedFields(table, tableFields);

					if (firstChunkProcessed)
					{
						table.RowSkip = rowSkip;
						firstChunkProcessed = false;
					}

					// Customization of the chunk processing
					processChunk = processTableDetails(table, tableFields, first);

					// Some tables like BKPF may return less chunk rows than the specified rowSkip
					if (table.RowCount > 0 && table.RowCount != rowCount)
					{
						rowCount = table.RowCount;
					}

					// After the first chunk, we have to skip rows as if RowSkip was available in SAP NetWeaver RFC library
					if (table.RowSkip == 1)
					{
						table.RowSkip = (int)totalRowsImported;
						if (table.RowCount > limitPackageSize)
						{
							rowCount = limitPackageSize;
							table.RowCount = limitPackageSize;
						}
					}
					using (SQLiteCommand cmd = LocalDB.CreateCommand())
					{
						cmd.CommandTimeout = 1200;
						InsertStatementBuilder statement = new InsertStatementBuilder();
						CreateCommand(statement, cmd, table.TableName, ToColumns(tableFields), columnsExtras);

						// There is a criteria where no table was chunked properly and rangeStart > total_imported overall
						//	in that case we skip until chunks are exinausted
						if (processChunk)
						{
							_countIncomingPackageRecords = 0;
							if (!_selection.Company.Connection.ImportCancelled)
							{
								Import(table, cmd, statement.Columns);
							}
						}
					}

					first = false;

					// Stop rules: an import that added no rows or fewer than the chunk size ends
					// the loop once all range pairs are done, or, when there are no ranges, when
					// no list length is known or fewer list items remain than the chunk size. With
					// rowCount 500, a 1200-item list and 1000 rows done, 500 > 200 stops.
					if (!processChunk || _endTableExtraction)
					{
						moreData = false;
					}
					else if (totalRowsImported >= (_total_imported - total_imported_before_chunks) || (rangePairsCount == 0 && rowCount > (_total_imported - total_imported_before_chunks) - totalRowsImported))
					{
						// Process lists until both lists finish
						if (rangePairsCount > 0)
						{
							if (rangeCountProcessed == rangePairsCount)
								moreData = false;							
						}
						else
						{
							// This is a senario when some tables return logical errors in the chunks, depending on SAP version: 
							//	The total imported rows is lower or equals to the chunck size
							if (totalListItemsCount < 0)
								moreData = false; // Zero list provided (usually problem with the lista body)
							else if (rowCount > totalListItemsCount - totalRowsImported)
								moreData = false; // The chunk size is bigger than the lista body (starting to repeat content)
						}
					}
					else if (rangePairsCount > 0 && rangeCountProcessed == rangePairsCount)
					{
						// Process lists until both lists finish (possible repeted content)
						if (rowCount > (_total_imported - total_imported_before_chunks) - totalRowsImported)
							moreData = false;
					}
					else if (IsHana && (_countIncomingPackageRecords == 0 || (_countIncomingPackageRecords < rowCount)))
					{
						// In huge tables to traverse RFC_READ_TABLE is not stable and may returns results less than the specified RowCount
						moreData = false;
					}

					// Updated only after the checks, so they compare the rows of the previous
					// chunks with the total that now includes this one.
					totalRowsImported = _total_imported - total_imported_before_chunks;
				}
				catch (SAPException)
				{
					throw;
				}
				catch (Exception ex)
				{
					// Every failure leaves the loop as a SAPException that carries the table name.
					throw new SAPException(ex.Message, ex, Resources.MSG_ID_IMPORT, tableName);
				}
			}
		}

		/// <summary>
		/// Runs a query and returns the first column of the last row read, converted to the
		/// requested type, or null when no row comes back.
		/// </summary>
		private object ExecuteSqLite(string sql, FieldType type)
		{
			object value = null;
			using (SQLiteCommand cmd = LocalDB.CreateCommand())
			{
				cmd.CommandTimeout = 1200;
				cmd.CommandText = sql;
				using (SQLiteDataReader dr = cmd.ExecuteReader())
				{
					while (dr.Read())
					{
						switch (type)
						{
							case FieldType.String:
								value = Convert.ToString(dr[0]);
								break;
							case FieldType.Integer:
								value = SAPUtil.GetInteger(dr[0]);
								break;
							case FieldType.DateTime:
								DateTime date = DateTime.MinValue;
								// A value that cannot be parsed leaves DateTime.MinValue, so the
								// result is "00010101" and no exception is thrown.
								DateTime.TryParseExact(SAPUtil.GetString(dr[0]), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
								value = date.ToString("yyyyMMdd");
								break;
						}						
					}
				}
			}
			return value;
		}

		/// <summary>
		/// Adds up to ten extra dimension fields to the ReadTable for BSEG_ADD, BKPF and BSEG, and
		/// returns them for the insert command. Other tables get none.
		/// </summary>
		private List<Column> GetUserDefinedFields(ReadTable table, string[] tableFields)
		{
			List<Column> userDefinedFields = new List<Column>();
			string fieldExtra = string.Empty;

			// Walks the dimension field names at indexes 0 to 9; each name must be qualified by
			// its table, like "BSEG.KUNNR".
			for (int i = 0; i < 10; i++)
			{
				switch (table.TableName.ToLower())
				{
					case "bseg_add":
						fieldExtra = SAPCompany._dimension_field_name[i];
						// For BSEG_ADD only KKBER, KUNNR and UMSKZ qualify.
						if (fieldExtra.StartsWith("BSEG.") && fieldExtra != "BSEG.LIFNR" && (fieldExtra == "BSEG.KKBER" || fieldExtra == "BSEG.KUNNR" || fieldExtra == "BSEG.UMSKZ"))
						{
							// Removes the five characters of the "BSEG." prefix to leave the bare
							// field name.
							fieldExtra = fieldExtra.Substring(5);
							// Skips fields that are already in the base list or already added, so
							// a field is never requested twice.
							if (Array.IndexOf(tableFields, fieldExtra) < 0 && !userDefinedFields.Contains(fieldExtra))
							{
								table.AddField(fieldExtra);
								userDefinedFields.Add(fieldExtra);
							}
						}
						break;

					case "bkpf":
						fieldExtra = SAPCompany._dimension_field_name[i];
						// The prefix test uses the table name as the ReadTable holds it, and that
						// name is compared case-sensitively with the dimension entry; Substring(5)
						// removes the four-letter table name and the dot.
						if (fieldExtra.StartsWith(table.TableName + "."))
						{
							fieldExtra = fieldExtra.Substring(5);
							if (Array.IndexOf(tableFields, fieldExtra) < 0 && !userDefinedFields.Contains(fieldExtra))
							{
								table.AddField(fieldExtra);
								userDefinedFields.Add(fieldExtra);
							}
						}
						break;

					case "bseg":
						fieldExtra = SAPCompany._dimension_field_name[i];
						if (fieldExtra.StartsWith(table.TableName + "."))
						{
							fieldExtra = fieldExtra.Substring(5);
							if (Array.IndexOf(tableFields, fieldExtra) < 0 && !userDefinedFields.Contains(fieldExtra))
							{
								table.AddField(fieldExtra);
								userDefinedFields.Add(fieldExtra);
							}
						}
						break;
				}
			}

			return userDefinedFields;
		}

		/// <summary>
		/// Builds the elapsed-time text for log lines: 1 day, 2 h, 3 min, 4.005 s gives
		/// "1.02:03:04.005", and 65.2 s gives "01:05.200"; days and hours appear only when they are
		/// non-zero.
		/// </summary>
		private static string FormatElapsedTime(TimeSpan timeSpan)
		{
			StringBuilder sb = new StringBuilder();
			if (timeSpan.Days > 0)
			{
				sb.Append(timeSpan.Days).Append('.');
			}
			if (timeSpan.Hours > 0)
			{
				sb.AppendFormat("{0:D02}:", timeSpan.Hours);
			}
			sb.AppendFormat("{0:D02}:{1:D02}.{2:D03}", timeSpan.Minutes, timeSpan.Seconds, timeSpan.Milliseconds);
			return sb.ToString();
		}
		#endregion
	}
	#endregion
}
