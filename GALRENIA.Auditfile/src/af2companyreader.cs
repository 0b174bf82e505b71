/*
 * Imports a 2.0 XML audit file for one company and exposes its contents through the ICompanyReader
 * sequences: creditors, debtors, ledger accounts, journals, journal entry dimensions and journal
 * entries, while the remaining sequences are empty. The constructor loads the file through AF2DB
 * and opens a SQLite connection to import.tmp.db3 in the temp folder. It then reads the Header
 * table to fix the software identification that later readers pass to AF2Corrections. Each Read
 * method builds a SELECT with SelectStatementBuilder, runs it on that shared connection and yields
 * one object per row lazily, so a message sent at the end of a method appears only once the caller
 * has enumerated to the end. Dispose closes the connection and disposes the AF2DB.
 */
namespace TALDAVIA.DC {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Data.SQLite;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using TALDAVIA;
    using TALDAVIA.DC;
    using TALDAVIA.Base.DynamicSQL;

    /// <summary>
    /// The SQLite connection opened in the constructor stays open for the reader's whole life;
    /// every non-empty Read method uses it, so all reading must finish before Dispose, which sets
    /// it to null.
    /// </summary>
    public class AF2CompanyReader : ICompanyReader, IDisposable {
	private ImportProgressCallback _progressCallBack;
	private DbConnection           _connection;
	private readonly Dictionary<string, User>      _users            = new Dictionary<string, User>();
	private readonly Dictionary<string, UserGroup> _user_groups      = new Dictionary<string, UserGroup>();
	protected readonly AF2DB _db;
	public    ISelection Selection { get; private set; }
	/// <summary>
	/// Stays NotSet until the constructor reads the Header row, then goes with every AF2Corrections
	/// call, so the ledger type, journal type and entry mapping all depend on the software that
	/// produced the file.
	/// </summary>
	protected AF2Corrections.enmSoftwareType _auditfileIdent = AF2Corrections.enmSoftwareType.NotSet;
	private string file = "";
	public 	string fileName = "";

	/// <summary>
	/// A fixed path in the temp folder; when this file exists at construction it is imported
	/// instead of the company's own file and deleted after loading.
	/// </summary>
	private string tempFile = Path.Combine(Path.GetTempPath(),"import.tmp.dat");
	public AF2CompanyReader(ISelection selection, ImportProgressCallback progressCallBack)	{
	    this.Selection         = selection;
	    this._progressCallBack = progressCallBack;
	    this.fileName          = this.Selection.Company.Connection.FileName;

	    // Only the presence of the temp file decides this, so whatever import.tmp.dat is left in
	    // the temp folder takes precedence over the selected company file.
	    if (File.Exists(tempFile))
	    {
	        this.fileName = tempFile;
	        _progressCallBack.Invoke(0, 0, "...Corrections were needed", null);
	    }

	    _progressCallBack.Invoke(0, 0, "Reading and interpreting the XML 2.0 auditfile, this can take a while . . .", null);

	    this._db                    = AF2DB.Load(this.fileName);
	    // Only the temp copy is deleted, and only after AF2DB.Load has read it, so the next import
	    // falls back to the company file; the company's own file is never deleted.
	    if (this.fileName == this.tempFile) { File.Delete(this.fileName); }
	    // All queries in this class run on this SQLite file through _connection, not on _db; _db
	    // is only handed to AF2Corrections when journal entries are built.
	    this.file = Path.Combine(Path.GetTempPath(), "import.tmp.db3");

	    SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder {
		DataSource = file,
		SyncMode   = SynchronizationModes.Off
	    };
	    this._connection = new SQLiteConnection(builder.ConnectionString);
	    this._connection.Open();

	    DateTime startDate	= DateTime.Now;

	    SelectStatementBuilder sb = new SelectStatementBuilder();

	    sb.Columns.Add(new Column("*"));
	    sb.From.Add(new Table("Header"));

	    using (DbCommand cmd = sb.ToCommand(_connection.CreateCommand)) {
		// CommandTimeout is in seconds, so each query may run up to 20 minutes on a large audit
		// file; every query in this class uses the same value.
		cmd.CommandTimeout = 1200;

		using (DbDataReader rdr = cmd.ExecuteReader()) {
		    // Only the first Header row is read; the start and end dates fall back to MinValue and
		    // MaxValue when they cannot be converted.
		    if (rdr.Read()) {
                         	DateTime dateFrom	= DateTime.MinValue;
                         	DateTime dateTo		= DateTime.MaxValue;
			try { dateFrom = Convert.ToDateTime(rdr["startDate"]); } catch (Exception)  {}
			try { dateTo = Convert.ToDateTime(rdr["endDate"]); } catch (Exception)  {}
		    }
                    string softwareDesc    = Convert.ToString(rdr["softwareDesc"]);
                    string softwareVersion = Convert.ToString(rdr["softwareVersion"]);
                    // The software description and version together select the identification; an
                    // unrecognised pair gives NotSet, which triggers the warning below, the only
                    // message sent with the extra true argument.
                    this._auditfileIdent   = AF2Corrections.GetAuditfileIdentification(softwareDesc, softwareVersion);
                    progressCallBack.Invoke(0, 0, "Found auditfile with identification : " + softwareDesc +", version " + softwareVersion, null);
                    if (this._auditfileIdent == AF2Corrections.enmSoftwareType.NotSet) {
                        progressCallBack.Invoke(0, 0,"The specified Auditfile of " + softwareDesc + " is unknown.\n\nPlease check carefully if results are correct.", null, true);
                    }
		}
	    }
	}
	public IEnumerable<AccountPayable> ReadAccountsPayable() {
	    yield break;
	}
	public IEnumerable<AccountReceivable> ReadAccountsReceivable() {
	    yield break;
	}
	/// <summary>
	/// Creditors and debtors come from the same CustomerSupplier table, and the csTP column decides
	/// which list a row goes to.
	/// </summary>
	public IEnumerable<Creditor> ReadCreditors() {
	    SelectStatementBuilder sb = new SelectStatementBuilder();
	    int failCount = 0;

	    sb.Columns.Add(new Column("*"));
	    sb.From.Add(new Table("CustomerSupplier"));

	    using (DbCommand cmd = sb.ToCommand(_connection.CreateCommand)) {
		cmd.CommandTimeout = 1200;

		using (DbDataReader rdr = cmd.ExecuteReader()) {
		    while (rdr.Read()) {
			Creditor crdDeb = new Creditor  {
			    ID              = GetString(rdr["custSupID"]),
			    CompanyName     = GetString(rdr["custSupName"]),
			    StreetAddress   = new TALDAVIA.Address {
				Street      = GetString(rdr["SstreetName"]),
				City        = GetString(rdr["Scity"]),
				Country     = GetString(rdr["Scountry"]),
				Region      = GetString(rdr["Sregion"]),
				Property    = GetString(rdr["Sproperty"]),
				PostalCode  = GetString(rdr["SpostalCode"]),
			    },
			    PostalAddress   = new TALDAVIA.Address {
				Street      = GetString(rdr["PstreetName"]),
				City        = GetString(rdr["Pcity"]),
				Country     = GetString(rdr["Pcountry"]),
				Region      = GetString(rdr["Pregion"]),
				Property    = GetString(rdr["Pproperty"]),
				PostalCode  = GetString(rdr["PpostalCode"]),
			    },
			    Telephone       = GetString(rdr["telephone"]),
			    Fax             = GetString(rdr["fax"]),
			    Email           = GetString(rdr["eMail"]),
			    Website         = GetString(rdr["website"]),
			    TermsOfPayment  = String.Empty,
			    VATNumber       = GetString(rdr["commerceNr"]),
			    VATVerificationDate = DateTime.MinValue,
			};
	                // Both bank account columns are always added, as an empty string when the
	                // column is DBNull, because GetString never returns null.
	                crdDeb.BankAccount.Add(GetString(rdr["bankAccNr1"]));
	                crdDeb.BankAccount.Add(GetString(rdr["bankAccNr2"]));
	                // Example: csTP "c" becomes "C" and is yielded here, "D" is skipped, and an
	                // empty or blank csTP is yielded here and also by ReadDebtors, so that party
	                // shows up in both lists; ToUpper runs without Trim, so " C" matches neither
	                // test and is not counted.
	                if ((GetString(rdr["csTP"]).ToUpper() == "C") || (GetString(rdr["csTP"]).Trim() == "")) {
	                    yield return crdDeb;
	                }
	                if (GetString(rdr["csTP"]).Trim() == "") {
	                    failCount++;
	                 }
		    }
                    // failCount counts only blank csTP rows, and this message is sent only after
                    // the caller has enumerated every row.
                    if (failCount > 0) {
                        this._progressCallBack.Invoke(0, 0, "Notification : " + failCount.ToString() + " CustomerSuppliers couldn't be determined as being a Debtor or a Creditor.", null);
                        this._progressCallBack.Invoke(0, 0, "These items are therefore processed as being a Creditor", null);
                     }
		}
	    }
	}
	public IEnumerable<CreditorEntry> ReadCreditorEntries() {
		yield break;
	}
	/// <summary>
	/// Mirror of ReadCreditors that keeps csTP "D" instead of "C"; rows with blank csTP are yielded
	/// by both methods and counted again here.
	/// </summary>
	public IEnumerable<Debtor> ReadDebtors() {
	    SelectStatementBuilder sb = new SelectStatementBuilder();
	    int failCount = 0;

	    sb.Columns.Add(new Column("*"));
	    sb.From.Add(new Table("CustomerSupplier"));

	    using (DbCommand cmd = sb.ToCommand(_connection.CreateCommand)) {
		cmd.CommandTimeout = 1200;

		using (DbDataReader rdr = cmd.ExecuteReader()) {
		    while (rdr.Read()) {
			Debtor crdDeb = new Debtor {
			    ID              = GetString(rdr["custSupID"]),
			    CompanyName     = GetString(rdr["custSupName"]),
			    StreetAddress   = new TALDAVIA.Address {
				Street      = GetString(rdr["SstreetName"]),
				City        = GetString(rdr["Scity"]),
				Country     = GetString(rdr["Scountry"]),
				Region      = GetString(rdr["Sregion"]),
				Property    = GetString(rdr["Sproperty"]),
				PostalCode  = GetString(rdr["SpostalCode"]),
			    },
			    PostalAddress   = new TALDAVIA.Address {
				Street      = GetString(rdr["PstreetName"]),
				City        = GetString(rdr["Pcity"]),
				Country     = GetString(rdr["Pcountry"]),
				Region      = GetString(rdr["Pregion"]),
				Property    = GetString(rdr["Pproperty"]),
				PostalCode  = GetString(rdr["PpostalCode"]),
			    },
			    Telephone       = GetString(rdr["telephone"]),
			    Fax             = GetString(rdr["fax"]),
			    Email           = GetString(rdr["eMail"]),
			    Website         = GetString(rdr["website"]),
			    TermsOfPayment  = String.Empty,
			    VATNumber       = GetString(rdr["commerceNr"]),
			    VATVerificationDate  = DateTime.MinValue,
			};
	                crdDeb.BankAccount.Add(GetString(rdr["bankAccNr1"]));
	                crdDeb.BankAccount.Add(GetString(rdr["bankAccNr2"]));
	                if ((GetString(rdr["csTP"]).ToUpper() =="D") || (GetString(rdr["csTP"]).Trim() == "")) {
			yield return crdDeb;
	                }
	                if (GetString(rdr["csTP"]).Trim() == "") {
	                    failCount++;
	                 }
		    }
                    if (failCount > 0) {
                        this._progressCallBack.Invoke(0, 0, "Notification : " + failCount.ToString() + " CustomerSuppliers couldn't be determined as being a Debtor or a Creditor.", null);
                        this._progressCallBack.Invoke(0, 0, "These items are therefore processed as being a Debtor", null);
                     }
		}
	    }
	}
	public IEnumerable<DebtorEntry> ReadDebtorEntries() {
		yield break;
	}
	public IEnumerable<LedgerAccount> ReadLedgerAccounts() {
	    SelectStatementBuilder sb = new SelectStatementBuilder();

	    sb.Columns.Add(new Column("*"));
	    sb.From.Add(new Table("GeneralLedger"));

	    using (DbCommand cmd = sb.ToCommand(_connection.CreateCommand)) {
		cmd.CommandTimeout = 1200;

		using (DbDataReader rdr = cmd.ExecuteReader()) {
		    while (rdr.Read()) {

			LedgerAccount ledAcc = new LedgerAccount {
			    ID              = GetString(rdr["accID"]),
			    Description     = GetString(rdr["accDesc"])
			};
	        	// accTp is lower-cased before AF2Corrections maps it for the identified software;
	        	// "1" gives Balance, "2" gives ProfitOrLoss, and any other result gives Balance.
	        	string correctedLedgerType	= AF2Corrections.GetGeneralLedgerType(this._auditfileIdent, GetString(rdr["accTp"]).ToLowerInvariant());
	        	switch (correctedLedgerType) {
	        	    case "1" :
							ledAcc.Type	= LedgerAccountType.Balance;
	        	                        		break;
	        	    case "2" :
							ledAcc.Type	= LedgerAccountType.ProfitOrLoss;
	        	                        		break;
	        	    default : 
				                    		ledAcc.Type	= (LedgerAccountType)LedgerAccountType.DeleteTheSubledgerSomehow;
							            	ledAcc.Type	= LedgerAccountType.Balance;
							            	break;
	        	}
	        	// A row mapped to "delete" is given Balance in the default branch but is dropped
	        	// here; any other unmapped value is still yielded as a Balance account.
	        	if (correctedLedgerType != "delete") { yield return ledAcc; }
		    }
		}
	    }
	}
	public IEnumerable<TaxCode> ReadTaxCodes() {
	    yield break;
	}
	public IEnumerable<Journal> ReadJournals() {
	    SelectStatementBuilder sb = new SelectStatementBuilder();

	    sb.Columns.Add(new Column("jrnID"));
	    // The description is selected through ComputedColumn and read back below under the name
	    // desc.
	    sb.Columns.Add(new ComputedColumn("desc", "desc"));
	    sb.Columns.Add(new Column("offsetAccID"));
	    sb.Columns.Add(new Column("jrnTp"));
	    sb.From.Add(new Table("Journal"));

	    using (DbCommand cmd = sb.ToCommand(_connection.CreateCommand)) {
		cmd.CommandTimeout = 1200;

		using (DbDataReader rdr = cmd.ExecuteReader()) {
		    while (rdr.Read()) {
			Journal jrl = new Journal {
			    ID              = GetString(rdr["jrnID"]),
			    Description     = GetString(rdr["desc"]),
			    LedgerAccountID = GetString(rdr["offsetAccID"])
			};
	   		// jrnTp is passed as read, without the lower-casing applied to accTp; "1", "2" and "3"
	   		// map to Sales, Purchases and General, and every other result becomes Miscellaneous.
	   		string correctedJournalType	= AF2Corrections.GetJournalType(this._auditfileIdent, GetString(rdr["jrnTp"]));    
	                switch (correctedJournalType) {
	                    case "1"      :
					    jrl.Type    	= JournalType.Sales;
	                                	break;
	                    case "2"      :
					    jrl.Type	= JournalType.Purchases;
	                                    	break;
	                    case "3"      :
			  		    jrl.Type	= JournalType.General;
	                                    	break;
	                    default       :
					    jrl.Type    	= (JournalType)JournalType.DeleteTheJournalOfManuellJournalSomehow;
					    jrl.Type    	= JournalType.Miscellaneous;
					    break;
	                }

	            // Every Journal row is yielded, whatever type it was mapped to.
	            yield return jrl;
		}
	    }
	}
	}
	/// <summary>
	/// Makes three passes over TransactionLine, one per dimension: 1 reads costID, 2 reads prodID
	/// and 3 reads projID; the default branch is never reached because i only takes these values.
	/// </summary>
	public IEnumerable<JournalEntryDimension> ReadJournalEntryDimensions() {
	    for (int i = 1; i <= 3; i++) {
	        string dimensionDescription	= string.Empty;
	    	string field			= string.Empty;
		switch (i) {
		    case 1  :
		             	field 		= "costID";
		             	break;
		    case 2  :
		             	field 		= "prodID";
		             	break;
		    case 3  :
		             	field 		= "projID";
		             	break;
		     default:
			      	break;
		}
		    SelectStatementBuilder sb = new SelectStatementBuilder();

		    // field comes only from the switch above, so the SQL text is one of three fixed column
		    // names.
		    sb.Columns.Add(new Column("DISTINCT(" + field + ")"));
		    sb.From.Add(new Table("TransactionLine"));
                    // LENGTH(...) > 0 drops empty strings and NULLs alike, because LENGTH(NULL) is
                    // NULL and the comparison fails.
                    sb.Where = "LENGTH(" + field + ") > 0";

		    using (DbCommand cmd = sb.ToCommand(_connection.CreateCommand)) {
			cmd.CommandTimeout = 1200;

			using (DbDataReader rdr = cmd.ExecuteReader()) {
			    while (rdr.Read()) {
				JournalEntryDimension dim = new JournalEntryDimension {
				    Dimension       = i,
				    ID              = GetString(rdr[field]),
				};
				// No separate description text is read, so each dimension value's description is
				// its own ID.
				dim.Description     = dim.ID;
				yield return dim;
			    }
			}
		    }
	    }
	}
	public IEnumerable<JournalEntry> ReadJournalEntries() {
	    // 1980 remains when the header table has no rows; with several rows the last row's
	    // fiscalyear wins, and an empty fiscalyear yields 0 through GetInteger.
	    int financialyear		= 1980;

	    DateTime startDate		= DateTime.Now;

	    SelectStatementBuilder sb0 = new SelectStatementBuilder();
	    sb0.Columns.Add(new Column("*"));
	    sb0.From.Add(new Table("header"));

	    using (DbCommand cmd = sb0.ToCommand(_connection.CreateCommand)) {
		cmd.CommandTimeout = 1200;

		using (DbDataReader rdrDefinedFinancialyear = cmd.ExecuteReader()) {
		    while (rdrDefinedFinancialyear.Read()) {
			financialyear		= GetInteger(rdrDefinedFinancialyear["fiscalyear"]);
    			DateTime createDate		= GetDateTime(rdrDefinedFinancialyear["dateCreated"]);
		    }
		}
	    }

	    SelectStatementBuilder sb1 = new SelectStatementBuilder();
	    sb1.Columns.Add(new Column("*"));
	    sb1.From.Add(new Table("TransactionLine"));

	    int counter	= 0;

	    using (DbCommand cmd = sb1.ToCommand(_connection.CreateCommand)) {
		cmd.CommandTimeout = 1200;

		using (DbDataReader rdr = cmd.ExecuteReader()) {
		    while (rdr.Read()) {
		        // AF2Corrections builds each JournalEntry from the reader positioned on the
		        // current row, the software identification, the loaded AF2DB and the fiscal year,
		        // so it must read the row before the loop advances.
		        JournalEntry je	= AF2Corrections.LedgerMutationsCorrections(this._auditfileIdent, rdr, this._db, financialyear);
		        
			yield return je;

	        	counter++;
		    }
		}
	    }
	}
	public IEnumerable<User> ReadUsers() {
	    yield break;
	}
	public IEnumerable<UserRight> ReadUserRights() {
	    yield break;
	}
	public IEnumerable<UserGroup> ReadUserGroups() {
	    yield break;
	}
	public IEnumerable<Period> ReadPeriods() {
	    yield break;
	}
	/// <summary>
	/// DBNull gives false; any other value goes through Convert.ToBoolean.
	/// </summary>
	private static bool     GetBoolean  (object aV)   { return (Convert.IsDBNull(aV) ? false        : Convert.ToBoolean (aV)); }
	private static DateTime GetDateTime (object aV)   {
		// Convert.ToString turns both DBNull and null into an empty string, so those return
		// MinValue here; text that cannot be parsed also returns MinValue instead of throwing.
		if (Convert.ToString(aV) == String.Empty) { return DateTime.MinValue; } 
		try {
			return (Convert.IsDBNull(aV) ? DateTime.MinValue : Convert.ToDateTime(aV)); 
			} catch(Exception)  { return DateTime.MinValue; }
		}
	/// <summary>
	/// Commas are turned into dots and parsed with "." as the decimal separator whatever the
	/// current culture, so "12,50" gives 12.50; empty or DBNull gives 0, and non-numeric text still
	/// throws.
	/// </summary>
	private static decimal  GetDecimal  (object aV)   { 
		if (Convert.ToString(aV) == String.Empty)       { return 0.0M; } 
	        System.Globalization.NumberFormatInfo provider	= new System.Globalization.NumberFormatInfo();
	        provider.NumberDecimalSeparator			= ".";
		return (Convert.ToDecimal(aV.ToString().Replace(",", "."), provider)); 
		}
	private static double   GetDouble   (object aV)   { return (Convert.IsDBNull(aV) ? 0.0          : Convert.ToDouble  (aV)); }
	/// <summary>
	/// Empty text and DBNull both give 0; non-numeric text throws from Convert.ToInt32.
	/// </summary>
	private static int      GetInteger  (object aV)   { if (Convert.ToString(aV)    == String.Empty) { return 0; }
		return (Convert.IsDBNull(aV) ? 0            : Convert.ToInt32(aV)); }
	/// <summary>
	/// Used for every text column so DBNull never reaches callers; every other value becomes its
	/// string form.
	/// </summary>
	private static string   GetString   (object aV)   { return (Convert.IsDBNull(aV) ? String.Empty : Convert.ToString  (aV)); }
	/// <summary>
	/// Dispose(false) releases nothing, because the connection and the AF2DB are only released on
	/// the disposing path.
	/// </summary>
	~AF2CompanyReader() { this.Dispose(false); }
	public void Dispose() {
	    this.Dispose(true);
	    GC.SuppressFinalize(this);
	}
	/// <summary>
	/// Setting _connection to null lets a second Dispose call skip the connection step.
	/// </summary>
	protected virtual void Dispose(bool disposing) {
           if (disposing) {
               if (this._connection != null) {
                   this._connection.Close   ();
                   this._connection.Dispose ();
                   this._connection = null;
               }
               if (this._db         != null) { this._db.Dispose(); }
	   }
    	}
    }
}
