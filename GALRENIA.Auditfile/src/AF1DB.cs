/*
 * Imports a fixed-width text auditfile into a temporary SQLite database whose tables come from an
 * embedded create script. Load reads the first line as the header, which fills the Header and
 * Company rows and sets the software identification that later decides how the fiscal year and
 * each line's relation type are read. Every later line with enough content goes through LoadLine,
 * which cuts a padded line at fixed offsets. It inserts each new journal, ledger account,
 * customer/supplier and cost dimension once, tracked in in-memory dictionaries, and adds a
 * TransactionLine row for each line with a ledger account. All line inserts share one transaction,
 * opened on the first line and committed by a final LoadLine(null), and Dispose closes the
 * connection and deletes the database file.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text;
using TALDAVIA.Base;
using TALDAVIA.Base.DynamicSQL;

namespace TALDAVIA.DC
{
	public class AF1DB : IDisposable
	{
		/// <summary>
		/// Column names of the table last read by GetMetaData, reused while inserts go to the same
		/// table again.
		/// </summary>
		string[] _currentFields;
		/// <summary>
		/// Name of the table whose columns are in _currentFields; empty at start, so the first
		/// GetMetaData call always queries.
		/// </summary>
		string _previousTable = string.Empty;
		string @file = string.Empty;
		
		/// <summary>
		/// Relation role per customer/supplier ID as seen so far: "D", "C", or "X" once an ID has
		/// appeared as both.
		/// </summary>
		Dictionary<string, string> _relation = new Dictionary<string, string>();
		/// <summary>
		/// Set by LoadHeader and passed by LoadLine to AF1Corrections, so the header has to be
		/// loaded before any line.
		/// </summary>
		protected AF1Corrections.enmSoftwareType _auditfileIdent = AF1Corrections.enmSoftwareType.NotSet;
		DbConnection _connection;
		/// <summary>
		/// Transaction shared by all LoadLine calls; null before the first line and again after the
		/// final commit.
		/// </summary>
		DbTransaction _trans;

		public AF1DB()
		{
			// The path is fixed, so every instance uses the same file; deleting it first means
			// construction starts from an empty database.
			this.@file = Path.Combine(Path.GetTempPath(), @"import.tmp.db3");

			if (File.Exists(this.@file))
				File.Delete(this.@file);

			SQLiteConnectionStringBuilder sqliteConnection = new SQLiteConnectionStringBuilder { DataSource = this.@file, SyncMode = SynchronizationModes.Off };

			this._connection = new SQLiteConnection(sqliteConnection.ConnectionString);
			this._connection.Open();

			using (DbCommand cmd = this._connection.CreateCommand())
			{
				// 60 * 20 = 1200 seconds, twenty minutes; the same limit is set on every command
				// in this class.
				cmd.CommandTimeout = 60 * 20;

				var builder = new CreateStatementBuilder();

				string createText;
				// A missing embedded script ends construction with ArgumentException, leaving the
				// opened connection behind.
				using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("GALRENIA.Auditfile.CreateScript.sql"))
				{
					if (stream == null) throw new ArgumentException();

					using (StreamReader reader = new StreamReader(stream))
						createText = reader.ReadToEnd();
				}

				cmd.CommandText = createText;

				// The whole create script runs as one command inside one transaction.
				DbTransaction transaction = this._connection.BeginTransaction();
				cmd.ExecuteReader();
				transaction.Commit();
			}
		}

		Dictionary<string, string> journals = new Dictionary<string, string>();     //nodig om dubbele journals te voorkomen
		Dictionary<string, string> generalLedger = new Dictionary<string, string>();
		Dictionary<string, string> customerSupplier = new Dictionary<string, string>();
		Dictionary<string, string> listKostenSoort = new Dictionary<string, string>();
		Dictionary<string, string> listKostenPlaats = new Dictionary<string, string>();
		Dictionary<string, string> listKostenDrager = new Dictionary<string, string>();

		public bool IsDebtor(string id)
		{
			string schuldType = string.Empty;

			// True only for an ID stored exactly as "D"; an ID seen as both debtor and creditor is
			// stored as "X", so this and IsCreditor both return false for it, and unknown IDs give
			// false.
			if (this._relation.TryGetValue(id, out schuldType) && schuldType == "D")
				return true;

			return false;
		}

		public bool IsCreditor(string id)
		{
			string schuldType = string.Empty;

			if (this._relation.TryGetValue(id, out schuldType) && schuldType == "C")
				return true;

			return false;
		}

		public bool IsDebtorAndIsCreditor(string id)
		{
			string schuldType = string.Empty;

			// Example: an ID first seen on a line typed "D" and later on one typed "C" ends as
			// "X", so only this method returns true for it.
			if (this._relation.TryGetValue(id, out schuldType) && schuldType == "X")
				return true;

			return false;
		}

		/// <summary>
		/// Rows inserted per table during loading, one increment per INSERT.
		/// </summary>
		int count_journals = 0;
		int count_generalLedger = 0;
		int count_customerSupplier = 0;
		int count_kostenSoort = 0;
		int count_kostenPlaats = 0;
		int count_kostenDrager = 0;
		int count_LedgerMutations = 0;

		private void LoadLine(string line)
		{
			// The first call opens the transaction every insert below joins; a null line marks the
			// end of input and commits it.
			if (this._trans == null)
				this._trans = this._connection.BeginTransaction();

			if (line == null)
			{
				if (this._trans != null)
				{
					this._trans.Commit();
					this._trans = null;
				}

				return;
			}

			// Offsets are fixed; Load pads each line to 500 characters, so the last field (481 +
			// 15 = 496) stays in range.
			string journal = line.Substring(0, 20).Trim();      //	5aJournaalnr        CHAR	20
			string journaalOmschrijving = line.Substring(20, 30).Trim();   //	5bJournaalopschrift     CHAR	30      
			string boekjaar = line.Substring(50, 5).Trim();		//	6Jaar       CHAR	5   Alfanumeriek 
			line.Substring(55, 10).Trim();		//	7Periode        CHAR	10      
			line.Substring(65, 5).Trim();
			string transNr = line.Substring(70, 20).Trim();			//	9Transactienr       CHAR	20      
			string factuurNr = line.Substring(90, 10).Trim();			//	10Documentnr        CHAR	10      
			string grootboek = line.Substring(100, 15).Trim();          //	11ID Code       CHAR	15  Alfanumeriek 
			string isDebit = line.Substring(115, 5).Trim();             //	12aID Code Det.   CHAR	5       
			line.Substring(120, 15).Trim();	//  12bNummer Rekening  CHAR    15  Alfanumeriek 
			string klantLeverancierCode = line.Substring(135, 30).Trim(); //	12cNaam Rekeninghouder    CHAR	30  Alfanumeriek 
			string boekdatum = line.Substring(165, 10).Trim();    //	13Boekingsdatum     CHAR	10      
			string omschrijving = line.Substring(175, 15).Trim();	//  13Omschrijving    
			line.Substring(190, 5).Trim();	//     CHAR	5
			line.Substring(195, 15).Trim();	//     CHAR	15
			string kostenPlaats = line.Substring(210, 15).Trim();	//	13Kostenplaats      CHAR	15  Alfanumeriek 
			string kostenSoort = line.Substring(225, 15).Trim();	//	13Kostensoort       CHAR	15  Alfanumeriek 
			string kostenDrager = line.Substring(240, 15).Trim();	//	13Kostendrager      CHAR	15  Alfanumeriek 
			string klantLeverancierNaam = line.Substring(255, 30).Trim();	//	14Relatienaam       CHAR    30  Alfanumeriek 
			string klantLeverancierAdres = line.Substring(285, 16).Trim(); //	15Adres     CHAR	16  Alfanumeriek
			string klantLeverancierplaats = line.Substring(301, 16).Trim();	//	16Woonplaats        CHAR	16  Alfanumeriek
			string btwvakonderdeel = line.Substring(317, 5).Trim();	//	17BTW vak/onderdeel CHAR	5   Alfanumeriek
			string btwCode = line.Substring(322, 10).Trim(); //	18BTW-code      CHAR	10  Alfanumeriek 
			line.Substring(332, 13).Trim();	//	20Landcode
			string custSupID = line.Substring(345, 15).Trim();   //	21.0Debiteur-/crediteurnr   CHAR    15
			string custSuppliersCode = line.Substring(360, 5).Trim(); //	21.1Debiteur-/crediteurcode CHAR	5   Alfanumeriek 
			string taxId = line.Substring(365, 16).Trim();      //	21.3BTW-nummer      CHAR	16		Alfanumeriek
			string custSuppliersName = line.Substring(381, 30).Trim(); //	21.5Debiteur-/crediteurnaam CHAR	30	Alfanumeriek
			string diverse = line.Substring(411, 30).Trim();          //  diverse
			string piCode = line.Substring(441, 10).Trim();      //	21.8Postcode        CHAR	10		Alfanumeriek
			string piPlaats = line.Substring(451, 30).Trim();	//	21.7Plaats      CHAR	30	Alfanumeriek
			string countryCode = line.Substring(481, 15).Trim();  //	21.9Landcode
			
			// A single space stands for no relation type; it matches neither "D" nor "C" below, so
			// lines without a customer/supplier ID leave _relation unchanged.
			string custSuppliersType = string.Empty;
			custSuppliersType = " ";

			if (custSupID != string.Empty)
			{
				custSuppliersType = AF1Corrections.GetDebtorCreditorType(this._auditfileIdent, custSupID, custSuppliersCode);
			}

			if (custSuppliersType == "D")
			{
				if (!_relation.ContainsKey(custSupID))
				{
					_relation.Add(custSupID, "D");
				}
				else
				{
					string val1 = string.Empty;
					// An ID already stored as "C" becomes "X"; one already "D" or "X" keeps its
					// value.
					this._relation.TryGetValue(custSupID, out val1);
					if (val1 == "C")
					{
						_relation.Remove(custSupID);
						_relation.Add(custSupID, "X");
					}
				}
			}
			if (custSuppliersType == "C")
			{
				if (!_relation.ContainsKey(custSupID))
				{
					_relation.Add(custSupID, "C");
				}
				else
				{
					string val1 = string.Empty;
					this._relation.TryGetValue(custSupID, out val1);
					if (val1 == "D")
					{
						_relation.Remove(custSupID);
						_relation.Add(custSupID, "X");
					}
				}
			}



			// Each dictionary below holds keys only, so every journal, account, relation and
			// dimension code is inserted once per load, with its other columns taken from the
			// first line that names it.
			if ((journal != string.Empty) && (!journals.ContainsKey(journal)))       //JOURNALS
			{
				journals.Add(journal, string.Empty);

				using (DbCommand cmd = this._connection.CreateCommand())
				{
					cmd.CommandTimeout = 60 * 20;

					// Values are put into the SQL text through SingleQuote; the last three Journal
					// columns always get "-1" and two blanks.
					cmd.CommandText = "INSERT INTO Journal VALUES ( " + SingleQuote(journal) + "," + SingleQuote(journaalOmschrijving) + "," +
						SingleQuote("-1") + "," + SingleQuote(" ") + "," + SingleQuote(" ") + ")";
					cmd.ExecuteReader();
					count_journals += 1;
				}
			}

			if ((grootboek != string.Empty) && (!generalLedger.ContainsKey(grootboek)))      //GENERAL LEDGER ACCOUNTS
			{
				generalLedger.Add(grootboek, string.Empty);

				using (DbCommand cmd = this._connection.CreateCommand())
				{
					cmd.CommandTimeout = 60 * 20;

					cmd.CommandText = "INSERT INTO GeneralLedger VALUES ( " + SingleQuote(grootboek) + "," + SingleQuote(klantLeverancierCode) + "," +
						SingleQuote(isDebit) + ", '', '')";
					cmd.ExecuteReader();
					count_generalLedger += 1;
				}
			}

			// The key joins ID and code with a fixed separator, so the same ID under another
			// debtor/creditor code gets its own row: ID 1001 seen with code D and with code C
			// gives two rows.
			if (custSupID != string.Empty && !customerSupplier.ContainsKey(custSupID + "TALDAVIA" + custSuppliersCode))
			{
				customerSupplier.Add(custSupID + "TALDAVIA" + custSuppliersCode, string.Empty);
				using (DbCommand cmd = this._connection.CreateCommand())
				{
					cmd.CommandTimeout = 60 * 20;

					cmd.CommandText = "INSERT INTO CustomerSupplier (custSupID, custSupName, SstreetName, SpostalCode, Scity, Scountry, taxRegIdent, csTp) VALUES ( "
						+ SingleQuote(custSupID) + "," + SingleQuote(custSuppliersName) + "," +
						SingleQuote(diverse) + "," + SingleQuote(piCode) + "," + SingleQuote(piPlaats) + "," + SingleQuote(countryCode) + "," + SingleQuote(taxId) + "," + SingleQuote(custSuppliersType) + ")";

					cmd.ExecuteReader();
					count_customerSupplier += 1;
				}
			}

			if (kostenDrager != string.Empty && !listKostenDrager.ContainsKey(kostenDrager))
			{
				listKostenDrager.Add(kostenDrager, string.Empty);

				using (DbCommand cmd = this._connection.CreateCommand())
				{
					cmd.CommandTimeout = 60 * 20;

					// Dimension tables get the code as its own name, as the line holds no separate
					// description for it.
					cmd.CommandText = "INSERT INTO Dimension3 (Code, Dimension3Name) VALUES ( " + SingleQuote(kostenDrager) + "," + SingleQuote(kostenDrager) + ")";
					cmd.ExecuteReader();
					count_kostenDrager += 1;
				}
			}

			if (kostenSoort != string.Empty && !listKostenSoort.ContainsKey(kostenSoort))
			{
				listKostenSoort.Add(kostenSoort, string.Empty);
				using (DbCommand cmd = this._connection.CreateCommand())
				{
					cmd.CommandTimeout = 60 * 20;

					cmd.CommandText = "INSERT INTO Dimension2 (Code, Dimension2Name) VALUES ( " + SingleQuote(kostenSoort) + "," + SingleQuote(kostenSoort) + ")";
					cmd.ExecuteReader();
					count_kostenSoort += 1;
				}
			}

			if (kostenPlaats != string.Empty && !listKostenPlaats.ContainsKey(kostenPlaats))
			{
				listKostenPlaats.Add(kostenPlaats, string.Empty);

				using (DbCommand cmd = this._connection.CreateCommand())
				{
					cmd.CommandTimeout = 60 * 20;

					cmd.CommandText = "INSERT INTO Dimension1 (Code, Dimension1Name) VALUES ( " + SingleQuote(kostenPlaats) + "," + SingleQuote(kostenPlaats) + ")";
					cmd.ExecuteReader();
					count_kostenPlaats += 1;
				}
			}

			// No duplicate check here: every line with a ledger account adds one TransactionLine
			// row, values placed in the order of the column list.
			if ((grootboek != string.Empty))    //TRANSACTIONLINES EN dus ook LEDGER MUTATIONS
			{
				using (DbCommand cmd = this._connection.CreateCommand())
				{
					cmd.CommandTimeout = 60 * 20;

					cmd.CommandText = "INSERT INTO TransactionLine (jrnID, transPer, nr, accID, docRef, effDate, transDt, desc, debitAmnt, creditAmnt, custSupID, costID, projID, prodID, curCode, vatID ) VALUES ( "
						+ SingleQuote(journal) + "," + SingleQuote(boekjaar) + "," + SingleQuote(omschrijving) + "," + SingleQuote(grootboek) + "," + SingleQuote(transNr) + ","
						+ SingleQuote(factuurNr) + "," + SingleQuote(boekdatum) + "," + SingleQuote(klantLeverancierNaam) + "," + SingleQuote(klantLeverancierAdres) + "," + SingleQuote(klantLeverancierplaats) + "," + SingleQuote(custSupID) + "," + SingleQuote(kostenSoort) + "," + SingleQuote(kostenPlaats) + "," + SingleQuote(kostenDrager) + "," + SingleQuote(btwCode) + ","
						+ SingleQuote(btwvakonderdeel) + ")";
					cmd.ExecuteReader();
					count_LedgerMutations += 1;
				}
			}
		}

		private void LoadHeader(string headerLine)
		{
			// Padding to 250 keeps the substrings below, up to offset 232 + 10, in range; Load has
			// already padded the line to 280.
			string header = headerLine.PadRight(250, ' ');

			InsertStatementBuilder builder = new InsertStatementBuilder { Into = "Header" };

			// Adds the Header table's columns to the builder, so ToCommand can give each column a
			// parameter that MakeParam then fills.
			GetMetaData(builder);

			// The identification must be set before CorrectFinancialYear below, which reads it.
			this._auditfileIdent = AF1Corrections.GetAuditfileIdentification(headerLine.Substring(12, 50), string.Empty, headerLine.Substring(82, 15));

			using (DbCommand cmd = builder.ToCommand(new DbCommandFactory((this._connection.CreateCommand))))
			{
				cmd.CommandTimeout = 60 * 20;

				this.MakeParam(cmd, "fiscalYear", CorrectFinancialYear(header.Substring(82, 15), this._auditfileIdent));
				// Header columns the line doesn't carry get fixed values: the full DateTime range
				// as text and empty currency and version.
				this.MakeParam(cmd, "startDate", DateTime.MinValue.ToString());
				this.MakeParam(cmd, "endDate", DateTime.MaxValue.ToString());
				this.MakeParam(cmd, "curCode", string.Empty);
				this.MakeParam(cmd, "dateCreated", header.Substring(232, 10));
				this.MakeParam(cmd, "softwareDesc", header.Substring(12, 50).Trim());
				this.MakeParam(cmd, "softwareVersion", string.Empty);
				cmd.ExecuteNonQuery();
			}

			InsertStatementBuilder builder1 = new InsertStatementBuilder { Into = "Company" };

			GetMetaData(builder1);

			using (DbCommand cmd = builder1.ToCommand(new DbCommandFactory((this._connection.CreateCommand))))
			{
				cmd.CommandTimeout = 60 * 20;

				// Company fields are read at fixed header offsets 62, 112, 97, 162 and 192, each
				// trimmed.
				this.MakeParam(cmd, "companyIdent", header.Substring(62, 20).Trim());
				this.MakeParam(cmd, "companyName", header.Substring(112, 50).Trim());
				this.MakeParam(cmd, "taxRegIdent", header.Substring(97, 15).Trim());
				this.MakeParam(cmd, "SstreetName", header.Substring(162, 30).Trim());
				this.MakeParam(cmd, "Scity", header.Substring(192, 30).Trim());
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Turns the header's year field into a four-digit year, reading a different slice per
		/// software: WinBoekhouden with "xxxx23..." gives "23" and so 2023, PlusIntTrans with
		/// "95..." gives 1995, the default with "0000" gives the current year.
		/// </summary>
		public static string CorrectFinancialYear(string financialYear, AF1Corrections.enmSoftwareType _auditfileIdent)
		{
			string fy = string.Empty;
			int fyTemp;

			switch (_auditfileIdent)
			{
				case AF1Corrections.enmSoftwareType.WinBoekhouden:
				case AF1Corrections.enmSoftwareType.WinBoekhoudenOnline:
					fy = financialYear.Substring(4, 2);
					break;
				case AF1Corrections.enmSoftwareType.PlusIntTrans:
				case AF1Corrections.enmSoftwareType.CASHANDPAY:
					fy = financialYear.Substring(0, 2);
					break;
				default:
					int year = int.Parse(financialYear.Substring(0, 4));

					if (year == 0) year = DateTime.Now.Year;

					fy = year.ToString();
					break;
			}

			// Values below 90 become 20xx and 90 to 99 become 19xx; four-digit years pass
			// unchanged. A non-numeric slice makes int.Parse or Convert.ToInt32 throw.
			fyTemp = Convert.ToInt32(fy);

			if (fyTemp < 90)
				fyTemp += 2000;
			if (fyTemp < 100)
				fyTemp += 1900;

			return fyTemp.ToString();
		}

		/// <summary>
		/// Finds the parameter by the name Identifier makes from the column name, so pname has to
		/// be a column of the table read in GetMetaData.
		/// </summary>
		private void MakeParam(DbCommand cmd, string pname, string pvalue)
		{
			string pn = new Identifier(pname).Parameter;
			cmd.Parameters[pn].Value = pvalue;
		}

		private void GetMetaData(InsertStatementBuilder isb)
		{
			// The schema query runs only when the table differs from the previous call; a header
			// load queries Header, then Company, once each.
			if (this._previousTable != isb.Into)
			{
				this._previousTable = isb.Into;

				using (DbCommand cmd = this._connection.CreateCommand())
				{
					cmd.CommandTimeout = 60 * 20;

					// WHERE 1 = 0 returns no rows, only the column list of the table.
					cmd.CommandText = string.Format("SELECT * FROM {0} WHERE 1 = 0", isb.Into);

					DbDataReader reader = cmd.ExecuteReader();

					this._currentFields = null;
					this._currentFields = new string[reader.FieldCount];

					for (int i = 0; i < reader.FieldCount; i++)
						this._currentFields[i] = reader.GetName(i);
				}
			}

			// Adds the full column list, so every column of the table becomes part of the insert.
			isb.Columns.Add(this._currentFields);
		}

		public static AF1DB Load(string aFileName)
		{
			// Opens the file and passes the reader to the overload below, which closes it at the
			// end.
			return Load(new StreamReader(aFileName, System.Text.Encoding.Default));
		}

		public static AF1DB Load(StreamReader aReader)
		{
			// The first line is always taken as the header and padded to at least 280 characters
			// before LoadHeader.
			string headerLine = aReader.ReadLine();
			AF1DB db = new AF1DB();

			if (headerLine.Length < 280)
			{
				headerLine = headerLine.PadRight(280, ' ');
			}

			db.LoadHeader(headerLine);

			string S = string.Empty;
			while ((S = aReader.ReadLine()) != null)
			{
				S = S.PadRight(500, ' ');

				// Lines with 19 or fewer non-blank characters, blank lines included, are skipped.
				if (S.Trim().Length > 19)
				{
					db.LoadLine(S);
				}
			}

			//controleer of er nog transacties zijn
			db.LoadLine(null);
			// The caller's reader is closed here, so it can't be read further after Load returns.
			aReader.Close();
			return db;
		}

		/// <summary>
		/// Example: "O'Neil" becomes 'O''Neil' followed by a space; an empty string becomes a
		/// quoted single space, so blank fields are stored as " ".
		/// </summary>
		private static string SingleQuote(string str)
		{
			if (str == string.Empty)
				return "' '";

			return "'" + str.Replace("'", "''").Trim() + "' ";
		}

		/// <summary>
		/// Reads only the first line and creates Header and Company rows, without any transaction
		/// lines.
		/// </summary>
		public static AF1DB Readheader(string aFileName)
		{
			string headerLine = new StreamReader(aFileName, System.Text.Encoding.Default).ReadLine();
			AF1DB db = new AF1DB();

			if (headerLine.Length < 280)
				headerLine = headerLine.PadRight(280, ' ');

			db.LoadHeader(headerLine);

			return db;
		}

		#region IDisposable Members

		/// <summary>
		/// The finalizer passes false, so it only drops the reference; closing the connection and
		/// deleting the file happen only through Dispose().
		/// </summary>
		~AF1DB()
		{
			this.Dispose(false);
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool aDisposing)
		{
			if (aDisposing)
			{
				// A transaction still open because LoadLine(null) wasn't reached is committed, not
				// rolled back.
				if (this._trans != null && this._trans.Connection != null)
				{
					this._trans.Commit();
					this._trans = null;
				}

				if (this._connection != null)
				{
					this._connection.Close();
					this._connection = null;
					// The database file is removed together with the connection, so the imported
					// data is gone after Dispose.
					File.Delete(this.@file);
				}
			}

			this._connection = null;
		}

		#endregion
	}
}
