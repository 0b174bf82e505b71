/*
 * Turns rows from a local SQLite copy of SAP tables into ledger objects: journal entries, opening
 * balances, journals, ledger accounts, periods, users and tax codes. Each public reader is a lazy
 * iterator that creates a command on LocalDB, runs it, and maps every row through a private Read
 * helper. Any error that is not already an SAPException is wrapped in one carrying a message and
 * id. Query text and column choice depend on whether _connection.Connector is SAPConnectorR3 or
 * SAPConnectorECC. Dispose closes LocalDB and deletes the file at _local_fn, so every sequence
 * must be consumed before the reader is disposed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;

using TALDAVIA.Base.DynamicSQL;
using GALRENIA.SAP;
using GALRENIA.SAP.Properties;

using ERPConnect;

namespace TALDAVIA.DC
{
  public partial class SAPCompanyReader : ICompanyReader, IDisposable
  {
    #region READER

    #region JOURNAL ENTRIES
    /// <summary>
    /// Because this is an iterator, nothing below runs until the caller first calls MoveNext, so
    /// the skip exception appears at enumeration time, not at the call. The sequence yields the
    /// opening balance rows first, then one entry per joined document line ordered by
    /// LedgerAccountId, leaving out lines whose account is empty.
    /// </summary>
    public IEnumerable<JournalEntry> ReadJournalEntries() {
      
      // SKIP IF NEEDED
      if (_failedEntities.HasFlag(EntitySelectionFlags.JournalEntry)) {
        // A skipped entity is reported as an error with MSG_ID_SKIP_ENTITY rather than as an empty
        // sequence, so callers must catch it to carry on.
        throw new SAPException(
          string.Format(Resources.MSG_ENTITY_SKIPPED, EntitySelectionFlags.JournalEntry),
          new Exception(string.Format("{0} is skipped", EntitySelectionFlags.JournalEntry)),
          Resources.MSG_ID_SKIP_ENTITY
        );
      }  

      // OPENING BALANCE (IF SELECTED)
      if(_selection.General.ImportOpeningBalance) {
        // Opening balance entries share this sequence and come before the document lines, but only
        // when ImportOpeningBalance is selected.
        foreach(JournalEntry entry in ReadJournalEntriesOpeningBalance()) {
          yield return entry;
        }
      }

      //FOR THE DIMENSION SET (USER DEFINED FIELDS)
      int _dimension_count=0;
      //FOR NORMAL ENTRIES
      foreach(string headerRow in SAPCompany._dimension_field_name) {
        // Array.IndexOf returns the first matching position, so a name listed twice is handled
        // with its first index. Position 0 never passes the test, and positions 1 through MAX fill
        // _dimensions in order; for example, with MAX at 3 and names a, b, c, d, e, _dimensions
        // receives b, c, d.
        int _column_id = Array.IndexOf(SAPCompany._dimension_field_name, headerRow);
        if(_column_id>0 && _column_id<=Convert.ToInt32(SAPCompany.Dimension.MAX)){
          _dimensions[_dimension_count]   = headerRow;
          ++_dimension_count;
        }else{
          continue;
        }
      }

      // GET DIMENSIONS
      string dimString="";
      for(int _dimension_id = 1; _dimension_id <= Convert.ToInt32(SAPCompany.Dimension.MAX); _dimension_id++){
        dimString +=  ","+_dimensions[_dimension_id-1]+" AS DIM"+_dimension_id +"\n";
      }
      // BRING THE ADDITIONAL FIELDS TO ALL CASES
      string addColumns  = "";
      // addColumns lists every configured field as written, while addColumns2 redirects each BSEG
      // field other than LIFNR, KKBER, KUNNR and UMSKZ to BSEG_ADD. For example, "BSEG.ZZ01"
      // becomes "BSEG_ADD.ZZ01" but "BSEG.KUNNR" stays. Both strings begin with ", " so they can
      // follow the last selected column directly.
      string addColumns2 = "";
      for(int headerRow = 0; headerRow < SAPCompany._dimension_field_name.Length; headerRow++){
        addColumns += ", " + SAPCompany._dimension_field_name[headerRow];
        
        
        ///Retrieving all the fields including segment
        if(SAPCompany._dimension_field_name[headerRow].StartsWith("BSEG.")  && 
           SAPCompany._dimension_field_name[headerRow]!="BSEG.LIFNR" &&
           SAPCompany._dimension_field_name[headerRow]!="BSEG.KKBER" &&
           SAPCompany._dimension_field_name[headerRow]!="BSEG.KUNNR" &&
           SAPCompany._dimension_field_name[headerRow]!="BSEG.UMSKZ") {
          //ADDITIONAL
          addColumns2 += ", BSEG_ADD." + SAPCompany._dimension_field_name[headerRow].Substring(5);
        } else {
          //NORMAL
          addColumns2 += ", " + SAPCompany._dimension_field_name[headerRow];
        }
       
      }
      SQLiteCommand cmd;
      try {
        // FILTER OUT STATUSES
        string BSTAT_IN = GetBstatFilterForSqlite();
        // FILTER OUT UMSKZ
        string UMSKZ_IN = GetUmskzFilterForSqlite();

        // PERFORMANCE TUNNING, BKPF TABLE  
        Common.SapTableApproachType optBKPF = BkpfQueryOptimisation;
        // PERFORMANCE TUNNING, BSEG TABLE  
        Common.SapTableApproachType optBSEG = BsegQueryOptimisation;


        // Both filters stay empty unless the matching optimisation is PrimaryKey, and only the
        // non-R3 query below places them in its text.
        string bstatFilter = string.Empty;
        string umskzFilter = string.Empty;
        
        // This becomes the whole WHERE clause through slot {3}, so it removes complete documents
        // by header status.
        if (optBKPF == Common.SapTableApproachType.PrimaryKey) {
          bstatFilter = " WHERE BKPF.BSTAT NOT IN (" + BSTAT_IN + ")";
        }
        
        // The leading AND extends the BSEG join condition in slot {2} rather than the WHERE
        // clause, so an excluded line leaves its BKPF row in the result with null BSEG columns
        // instead of removing the document.
        if (optBSEG == Common.SapTableApproachType.PrimaryKey) {
          umskzFilter = " AND BSEG.UMSKZ NOT IN (" + UMSKZ_IN + ")";
        }

        cmd = LocalDB.CreateCommand();
        // 1200 seconds, which is twenty minutes, applies to every command in this file.
        cmd.CommandTimeout = 1200;
        // WITH INNER JOINS

        if((_connection.Connector as SAPConnectorR3) != null){
          cmd.CommandText = @"  SELECT   
                                        BKPF.BELNR      AS Id,
                                        BKPF.BLART,
                                        BKPF.TCODE,
                                        BKPF.GJAHR      AS FinancialYear,
                                        BKPF.MONAT      AS FinancialPeriod,
                                        BKPF.BUDAT      AS EffectiveDate,
                                        BKPF.CPUDT      AS EntryDate,
                                        BKPF.USNAM      AS UserId,
                                        BKPF.BKTXT      AS Header_Desc,
                                        BSEG.BUKRS      AS Company,
                                        BSEG.HKONT      AS LedgerAccountId,
                                        BSEG.SGTXT      AS Description,
                                        BSEG.DMBTR,
                                        BSEG.SHKZG,
                                        BSEG.LIFNR      AS CreditorId,
                                        BSEG.KUNNR      AS DebtorId,
                                        BSEG.MWSKZ      AS VatCode,
                                        BSEG.MWSTS      AS VatAmount,
                                        BSEG.XNEGP" + addColumns + @"  FROM   
                                        BKPF
                                    INNER JOIN 
                                        BSEG ON (BKPF.BELNR = BSEG.BELNR  AND BKPF.GJAHR = BSEG.GJAHR)
                                    ORDER BY 
                                        LedgerAccountId"; 
        } else {
          string _leadingLedgerQ = SAPUtil.SingleQuotes(this._leadingLedger);
          // BSEG lines are matched on BELNR and GJAHR with a non-empty HKONT. BSEG_ADD lines are
          // matched on the same BUZEI, or, when no BSEG line joined and BUZEI is null, every
          // BSEG_ADD line of the document matches. The _ADD aliases supply the alternative line
          // values that ReadJournalEntry prefers when present. Slots: {0} addColumns2, {1}
          // addColumns, {2} umskzFilter, {3} bstatFilter.
          cmd.CommandText = string.Format(@"  SELECT   
                                        BKPF.BELNR          AS Id,
                                        BKPF.BLART,
                                        BKPF.TCODE,
                                        BKPF.GJAHR          AS FinancialYear,
                                        BKPF.MONAT          AS FinancialPeriod,
                                        BKPF.BUDAT          AS EffectiveDate,
                                        BKPF.CPUDT          AS EntryDate,
                                        BKPF.USNAM          AS UserId,
                                        BKPF.BKTXT          AS Header_Desc,
                                        BSEG.BUKRS          AS Company,
                                        BSEG.HKONT          AS LedgerAccountId,
                                        BSEG_ADD.HKONT      AS LedgerAccountId_ADD,
                                        BSEG.SGTXT          AS Description,
                                        BSEG_ADD.SGTXT      AS Description_ADD,
                                        BSEG.DMBTR,
                                        BSEG_ADD.DMBTR      AS DMBTR_ADD,
                                        BSEG.SHKZG,
                                        BSEG_ADD.SHKZG      AS SHKZG_ADD,
                                        BSEG.LIFNR          AS CreditorId,
                                        BSEG.KUNNR          AS DebtorId,
                                        BSEG.MWSKZ          AS VatCode,
                                        BSEG_ADD.MWSKZ      AS VatCode_ADD,
                                        BSEG.MWSTS          AS VatAmount,
                                        BSEG_ADD.MWSTS      AS VatAmount_ADD,
                                        BSEG.XNEGP,
                                        BSEG_ADD.XNEGP      AS XNEGP_ADD
                                        {0} 
                                        {1}
                                    FROM   
                                        BKPF
                                    LEFT OUTER JOIN 
                                        BSEG  ON  (BKPF.BELNR = BSEG.BELNR  AND  BKPF.GJAHR = BSEG.GJAHR AND LENGTH(BSEG.HKONT) > 0 {2})
                                    LEFT OUTER JOIN 
                                        BSEG_ADD ON (BKPF.BELNR = BSEG_ADD.BELNR  AND  BKPF.GJAHR = BSEG_ADD.GJAHR AND (BSEG.BUZEI IS NULL OR BSEG.BUZEI = BSEG_ADD.BUZEI))
                                    {3} 
                                    ORDER BY 
                                        LedgerAccountId",
          addColumns2, addColumns, umskzFilter, bstatFilter);
        }
        
      } catch (Exception ex) {
        // Any failure while building the command is reported together with the connection
        // description.
        throw new SAPException(
          Resources.MSG_CREATE_COMMAND_ERROR,
          ex,
          Resources.MSG_ID_CREATE_COMMAND,
          this._connection.ToString()
        );
      }
      SQLiteDataReader rdr;
      try {
        // When execution fails, the SQL text is attached to the exception so the failing statement
        // can be seen.
        rdr = cmd.ExecuteReader();
      } catch (Exception ex) {
        throw new SAPException(
          Resources.MSG_EXECUTE_READER_ERROR,
          ex,
          Resources.MSG_ID_EXECUTE_READER,
          cmd.CommandText
        );
      }
      while (rdr.Read()) {
        
        JournalEntry entry;
        try {
          // An SAPException from the mapper passes through unchanged. Any other error, such as a
          // bad date or number or a missing column, stops the whole enumeration as
          // MSG_GET_FIELD_ERROR.
          entry = ReadJournalEntry(rdr);
        } catch(SAPException) {
          throw;
        } catch (Exception ex) {
          
          throw new SAPException(
            Resources.MSG_GET_FIELD_ERROR,
            ex,
            Resources.MSG_ID_GET_FIELD,
            cmd.ToString()
          );
        }
        // The account has had its leading zeros trimmed, so an account made only of zeros ("0000"
        // becomes "") is dropped here along with empty ones.
        if (string.IsNullOrEmpty(entry.LedgerAccountID)) {
          continue;
        }
        yield return entry;
      }
      // Reached only after the last row has been read; an enumeration abandoned early or ended by
      // an exception does not pass through these two lines.
      rdr.Dispose();
      cmd.Dispose();
    }
    
    
    /// <summary>
    /// Builds one entry from a joined row. It starts with the BSEG values; for an ECC connector, if
    /// LedgerAccountId_ADD is non-empty after trimming, the whole group of line values is taken
    /// from the _ADD columns instead. It then applies the fallbacks and the debit, credit and VAT
    /// sign rules.
    /// </summary>
    private JournalEntry ReadJournalEntry(IDataRecord record) {
      JournalEntry entry = new JournalEntry();
      // Leading zeros are stripped, so "0000400000" becomes "400000"; a value with no leading
      // zeros is kept as is.
      string   ledger_id   = Convert.ToString(record["LedgerAccountId"]).TrimStart('0');
      string   description = Convert.ToString(record["Description"]);
      String   sig         = Convert.ToString(record["SHKZG"]).ToUpper();
      String   neg_post    = Convert.ToString(record["XNEGP"]).ToUpper();
      decimal  amount      = ParseAmount(record["DMBTR"]);
      decimal  vat_amount  = ParseAmount(record["VatAmount"]);
      string   vat_code    = Convert.ToString(record["VatCode"]);
      
      
      // DOUBLE ENTRY ACCOUNT FOR CONTRA-ACCOUNTS IN ECC

      if((_connection.Connector as SAPConnectorECC) != null){
        // The _ADD aliases exist only in the non-R3 query, so this lookup would fail on the R3
        // query's rows; the connector check prevents that.
        String   ledger_id_add = Convert.ToString(record["LedgerAccountId_ADD"]).TrimStart('0');
        if(!string.IsNullOrEmpty(ledger_id_add) &&  ledger_id_add.Length > 0 ){
          // All seven values are replaced together, so account, text, side, reversal flag, amounts
          // and VAT code always come from the same line.
          ledger_id   = ledger_id_add;
          description = Convert.ToString(record["Description_ADD"]);
          sig         = Convert.ToString(record["SHKZG_ADD"]).ToUpper();
          neg_post    = Convert.ToString(record["XNEGP_ADD"]).ToUpper();
          amount      = ParseAmount(record["DMBTR_ADD"]);
          vat_amount  = ParseAmount(record["VatAmount_ADD"]);
          vat_code    = Convert.ToString(record["VatCode_ADD"]);
        }
      }  
      
      if(string.IsNullOrEmpty(description)){
        // Convert.ToString turns a DBNull line text into "", so both a null text and an empty one
        // fall back to the header text BKTXT.
        description = Convert.ToString(record["Header_Desc"]);
      }

      // BUSINESS LOGIC 

      //GENERIC
      entry.ID              = Convert.ToString(record["Id"]);
      entry.LedgerAccountID = ledger_id;
      entry.Description     = description;
      entry.VATCode         = vat_code;
      
      // DOUBLE VALIDATION
      bool isCredit         = sig.Equals("H");
      // Only an upper-cased SHKZG of "H" counts as credit and only an XNEGP of "X" counts as
      // reversed; any other value, including empty, means debit and not reversed.
      bool isReverted       = neg_post.Equals("X");

      // PERIODS
      entry.JournalID       = Convert.ToString(record["BLART"]) + "-" + Convert.ToString(record["TCODE"]); // DOCUMENT TYPE + TRANSACTION CODE
      // Year and period go through Convert.ToInt32, so a non-numeric value throws and ends the
      // enumeration through the wrapper in ReadJournalEntries.
      entry.FinancialYear   = Convert.ToInt32(record["FinancialYear"]);
      entry.FinancialPeriod = Convert.ToInt32(record["FinancialPeriod"]);

      // DATES
      entry.EntryDate       = DateTime.ParseExact( Convert.ToString(record["EntryDate"])    , "yyyyMMdd", CultureInfo.InvariantCulture );
      // Both dates must be exactly eight digits in yyyyMMdd form; an empty value or "00000000"
      // throws, because month 00 is invalid.
      entry.EffectiveDate   = DateTime.ParseExact( Convert.ToString(record["EffectiveDate"]), "yyyyMMdd", CultureInfo.InvariantCulture );

      // AMOUNTS
      if(isCredit){
        // Traced with an amount of 100: a credit sets CreditAmount 100, and a reversed credit ends
        // with CreditAmount 0 and DebitAmount -100.
        entry.CreditAmount = amount;
        //REVERTED (STORNO)
        if(isReverted){
          entry.CreditAmount = 0;
          entry.DebitAmount  = -amount;
        }
      }else{
        // A debit of 100 sets DebitAmount 100, and a reversed debit ends with DebitAmount 0 and
        // CreditAmount -100, so a reversal moves the amount to the opposite side with a negated
        // sign.
        entry.DebitAmount  = amount;
        //REVERTED (STORNO)
        if(isReverted){
          entry.CreditAmount  =  -amount;
          entry.DebitAmount   = 0;
        }
      }

      //VAT AMOUNT REVERTED (STORNO)
      if(isReverted){
        // The two negations stack. With a VAT of 19, a debit gives 19, a credit gives -19, a
        // reversed debit gives -19, and a reversed credit gives 19.
        vat_amount = -vat_amount;
      }

      if(isCredit){
        vat_amount = -vat_amount;
      }

      entry.VATAmount = vat_amount;

      // ENTITIES

      entry.DebtorID   = Convert.ToString(record["DebtorId"]).TrimStart('0');
      // Debtor and creditor ids lose leading zeros the same way the account id does.
      entry.CreditorID = Convert.ToString(record["CreditorId"]).TrimStart('0');
      entry.UserID     = Convert.ToString(record["UserId"]);

      //USER DEFINED FIELDS (DIMENSIONS)
      for(int _dimension_id = 1; _dimension_id<11; _dimension_id++){
        // The loop always reads the first ten configured names, regardless of MAX and including
        // position 0, so _dimension_field_name needs at least ten entries. A leading "BSEG." or
        // "BSEG_ADD." is stripped and the value is read by that bare column name. Other prefixes
        // are kept whole, and empty names add no dimension.
        string _column_name         = SAPCompany._dimension_field_name[_dimension_id-1];
        string _column_name_nosuffix;
        if(_column_name.StartsWith("BSEG.")){
          _column_name_nosuffix     = _column_name.Substring(5);
        }else {
          _column_name_nosuffix     = _column_name;
        }
        if(_column_name_nosuffix.StartsWith("BSEG_ADD.")){
          _column_name_nosuffix     = _column_name_nosuffix.Substring(9);
        }
        if(!string.IsNullOrEmpty(_column_name_nosuffix)){
          string _column_value        = Convert.ToString(record[_column_name_nosuffix]);
          // Dimension is zero-based while the description uses the one-based slot number; for
          // example, slot 3 gives Dimension 2 and "Global Dimension 3 Code".
          JournalEntryDimension dim   = new JournalEntryDimension{
            Dimension         = _dimension_id-1,
            ID                = _column_name_nosuffix,
            Description       = "Global Dimension " + _dimension_id + " Code",
            Value             = _column_value
          };
          entry.Dimensions.Add(dim);
        }
      }
      return entry;
    }
    #endregion

    #region OPENING BALANCE
    /// <summary>
    /// Yields one entry per non-zero carried-forward balance (HSLVT) per account and year. It reads
    /// GLT0 for an R3 connector and FAGLFLEXT otherwise, restricted to RRCTY '0'. It has no skip
    /// check of its own; ReadJournalEntries applies that check before calling it.
    /// </summary>
    public IEnumerable<JournalEntry> ReadJournalEntriesOpeningBalance() {
      SelectStatementBuilder select = new SelectStatementBuilder();
      // CREATES A ROW WITH THE OPENING BALANCE ENTRIES
      string FROM_TABLE = (_connection.Connector as SAPConnectorR3 != null)? "GLT0":"FAGLFLEXT";
      // R3 always uses ledger "00"; any other connector uses _leadingLedger, with null turned into
      // an empty string so the parameter always has a value.
      string LEADING_LEDGER = (_connection.Connector as SAPConnectorR3 != null)? "00":(this._leadingLedger ?? string.Empty);
      
      SQLiteCommand cmd;
      try {
        cmd = LocalDB.CreateCommand();
        cmd.CommandTimeout = 1200;
        cmd.CommandText = 
          string.Format(
            @"  SELECT
                                                        HSLVT       AS Amount, 
                                                        RACCT       AS LedgerAccountId, 
                                                        RYEAR       AS FinancialYear
                                                    FROM
                                                        {0}
                                                    WHERE
                                                        RLDNR   = @ledger    AND 
                                                        RRCTY   = '0'   AND 
                                                        HSLVT  <> 0",
            FROM_TABLE);
        // The ledger value is bound as a parameter rather than spliced into the text, unlike the
        // table name.
        cmd.Parameters.AddWithValue("@ledger", LEADING_LEDGER);
      } catch (Exception ex) {
        throw new SAPException(
          Resources.MSG_CREATE_COMMAND_ERROR,
          ex,
          Resources.MSG_ID_CREATE_COMMAND,
          this._connection.ToString()
        );
      }
      SQLiteDataReader rdr;
      try {
        rdr = cmd.ExecuteReader();
      } catch (Exception ex) {
        throw new SAPException(
          Resources.MSG_EXECUTE_READER_ERROR,
          ex,
          Resources.MSG_ID_EXECUTE_READER,
          cmd.CommandText
        );
      }
      while (rdr.Read()) {
        JournalEntry entry;
        try {
          entry = ReadOpeningBalanceEntry(rdr);
        } catch (SAPException) {
          throw;
        } catch (Exception ex) {
          throw new SAPException(
            Resources.MSG_GET_FIELD_ERROR,
            ex,
            Resources.MSG_ID_GET_FIELD,
            cmd.ToString()
          );
        }
        yield return entry;
      }
      // As in ReadJournalEntries, disposal happens only when every row has been read.
      rdr.Dispose();
      cmd.Dispose();
    }

    /// <summary>
    /// The journal id must stay equal to the Journal id yielded first by ReadJournals. The period
    /// is 0 and no entry ID is assigned.
    /// </summary>
    private JournalEntry ReadOpeningBalanceEntry(IDataRecord record) {
      JournalEntry  entry               = new JournalEntry();
      int           year                = Convert.ToInt32(record["FinancialYear"]);
      entry.LedgerAccountID             = Convert.ToString(record["LedgerAccountId"]).TrimStart('0');
      entry.JournalID                   = "TALDAVIA";
      entry.Description                 = "Reconstructed opening balance" + " (" + year + ")";
      entry.FinancialPeriod             = 0;
      entry.FinancialYear               = year;
      // Both dates take the year from the row and the month and day from DateOpeningBalance; a 29
      // February with a non-leap year throws and is wrapped by the caller.
      entry.EntryDate = entry.EffectiveDate = new DateTime(
                                                    year,
                                                    _selection.General.DateOpeningBalance.Month,
                                                    _selection.General.DateOpeningBalance.Day
      );

      decimal amount                    = ParseAmount(record["Amount"]);
      // A negative balance becomes a positive credit and any other value becomes a debit; for
      // example, -250 gives CreditAmount 250 and 250 gives DebitAmount 250.
      if (amount < 0)
          entry.CreditAmount = -amount;
      else
          entry.DebitAmount = +amount;
      return entry;
    }
    #endregion

    #region DIMENSIONS
    /// <summary>
    /// Yields nothing; dimensions are instead attached to each entry inside ReadJournalEntry.
    /// </summary>
    public IEnumerable<JournalEntryDimension> ReadJournalEntryDimensions() {
      yield break;
    }
    #endregion

    #region JOURNAL TYPES
    public IEnumerable<Journal> ReadJournals() {

      // SKIP IF NEEDED
      if (_failedEntities.HasFlag(EntitySelectionFlags.Journal)) {
        throw new SAPException(
          string.Format(Resources.MSG_ENTITY_SKIPPED, EntitySelectionFlags.Journal),
          new Exception(string.Format("{0} is skipped", EntitySelectionFlags.Journal)),
          Resources.MSG_ID_SKIP_ENTITY
        );
      }  

      // The opening balance journal comes first and only when opening balances are imported,
      // matching the JournalID set in ReadOpeningBalanceEntry.
      if(_selection.General.ImportOpeningBalance) {
        // OPENING_BALANCE JOURNAL
        yield return new Journal {
          // We use the same code as in the opening balance so that TALDAVIA auto matches to that
          ID = "TALDAVIA",
          Description = "Opening balance",
          Type = JournalType.Normal
        };
      }

      SQLiteCommand cmd;
      try {
        cmd = LocalDB.CreateCommand();
        cmd.CommandTimeout = 1200;
        // DISTINCT covers the text too, and T003T is joined on BLART only. If a BLART has several
        // T003T texts, the same BLART-TCODE pair is returned once per text, giving Journals with
        // equal IDs.
        cmd.CommandText = @"SELECT DISTINCT
                                        BKPF.BLART, 
                                        BKPF.TCODE, 
                                        T003T.LTEXT
                                    FROM
                                        BKPF
                                    LEFT OUTER JOIN
                                        T003T               ON  T003T.BLART = BKPF.BLART";
      } catch (Exception ex) {
        throw new SAPException(
          Resources.MSG_CREATE_COMMAND_ERROR,
          ex,
          Resources.MSG_ID_CREATE_COMMAND,
          this._connection.ToString()
        );
      }
      SQLiteDataReader rdr;
      try {
        rdr = cmd.ExecuteReader();
      } catch (Exception ex) {
        throw new SAPException(
          Resources.MSG_EXECUTE_READER_ERROR,
          ex,
          Resources.MSG_ID_EXECUTE_READER,
          cmd.CommandText
        );
      }
      while (rdr.Read()) {
        Journal entry;
        try {
          entry = ReadJournal(rdr);
        } catch (SAPException) {
          throw;
        } catch (Exception ex) {
          throw new SAPException(
            Resources.MSG_GET_FIELD_ERROR,
            ex,
            Resources.MSG_ID_GET_FIELD,
            cmd.ToString()
          );
        }
        yield return entry;
      }
      rdr.Dispose();
      cmd.Dispose();
    }

    /// <summary>
    /// The ID is built exactly like JournalEntry.JournalID, for example BLART "SA" and TCODE "FB01"
    /// give "SA-FB01", with description "text (FB01)". A missing text gives " (FB01)".
    /// </summary>
    private static Journal ReadJournal(IDataRecord record) {
      Journal result = new Journal();
      string doc_type   = Convert.ToString(record["BLART"]);
      string trans_code = Convert.ToString(record["TCODE"]);
      string long_text  = Convert.ToString(record["LTEXT"]);
      result.ID           = doc_type + "-" + trans_code;
      result.Type         = JournalType.Normal;
      result.Description  = long_text + " (" + trans_code + ")";
      return result;
    }
    #endregion

    #region LEDGER ACCOUNTS
    /// <summary>
    /// Returns one account per SKB1 row, with the SKA1 flag and SKAT text joined on SAKNR alone. An
    /// account present in several SKB1 or SKAT rows therefore appears several times with the same
    /// ID.
    /// </summary>
    public IEnumerable<LedgerAccount> ReadLedgerAccounts() {
       // SKIP IF NEEDED
      if (_failedEntities.HasFlag(EntitySelectionFlags.LedgerAccount)) {
        throw new SAPException(
          string.Format(Resources.MSG_ENTITY_SKIPPED, EntitySelectionFlags.LedgerAccount),
          new Exception(string.Format("{0} is skipped", EntitySelectionFlags.LedgerAccount)),
          Resources.MSG_ID_SKIP_ENTITY
        );
      }  

      SQLiteCommand cmd;
      try {
        cmd = LocalDB.CreateCommand();
        cmd.CommandTimeout = 1200;
        cmd.CommandText = @"SELECT
                                        SKB1.SAKNR      AS LedgerAccountId, 
                                        SKAT.TXT50      AS Description, 
                                        SKA1.XBILK
                                    FROM
                                        SKB1
                                    LEFT OUTER JOIN
                                        SKA1                                    ON SKA1.SAKNR = SKB1.SAKNR
                                    LEFT OUTER JOIN
                                        SKAT                                    ON SKAT.SAKNR = SKB1.SAKNR";
      } catch (Exception ex) {
        throw new SAPException(
          Resources.MSG_CREATE_COMMAND_ERROR,
          ex,
          Resources.MSG_ID_CREATE_COMMAND,
          this._connection.ToString()
        );
      }
      SQLiteDataReader rdr;
      try {
        rdr = cmd.ExecuteReader();
      } catch (Exception ex) {
        throw new SAPException(
          Resources.MSG_EXECUTE_READER_ERROR,
          ex,
          Resources.MSG_ID_EXECUTE_READER,
          cmd.CommandText
        );
      }
      while (rdr.Read()) {
        LedgerAccount entry;
        try {
          entry = ReadLedgerAccount(rdr);
        } catch (SAPException) {
          throw;
        } catch (Exception ex) {
          throw new SAPException(
            Resources.MSG_GET_FIELD_ERROR,
            ex,
            Resources.MSG_ID_GET_FIELD,
            cmd.ToString()
          );
        }
        yield return entry;
      }
      rdr.Dispose();
      cmd.Dispose();
    }

    private static LedgerAccount ReadLedgerAccount(IDataRecord record) {
      LedgerAccount result          = new LedgerAccount();
      string ID                     = Convert.ToString(record["LedgerAccountId"]).TrimStart('0');
      string desc                   = Convert.ToString(record["Description"]);
      LedgerAccountType accountType = LedgerAccountType.ProfitAndLoss;

      // Only XBILK "X" marks a balance sheet account; empty, null or any other value leaves
      // ProfitAndLoss.
      if (Convert.ToString(record["XBILK"]).ToUpper().Equals("X")) {
        accountType = LedgerAccountType.BalanceSheet;
      }
      result.ID           = ID;
      result.Type         = accountType;
      result.Description  = desc;
      return result;
    }
    #endregion

    #region PERIODS
    /// <summary>
    /// Unlike the other readers it has no skip check and wraps every row error, SAPException
    /// included, as MSG_GET_FIELD_ERROR. Each T009B row yields a Period whose start date is built
    /// from BUMON and BUTAG.
    /// </summary>
    public IEnumerable<Period> ReadPeriods() {
      SQLiteCommand cmd;
      SQLiteDataReader rdr;
      Period entry;
      SelectStatementBuilder select;
      IDataRecord record;

      // FINANCIAL PERIODS

      select = new SelectStatementBuilder();
      select.AddTable("T009B");
      select.AddAttribute("POPER");
      select.AddAttribute("BUMON");
      select.AddAttribute("BUTAG");

      try {
        cmd = LocalDB.CreateCommand();
        cmd.CommandTimeout = 1200;
        cmd.CommandText = select.ToString();
      } catch (Exception ex) {
        throw new SAPException(
          Resources.MSG_CREATE_COMMAND_ERROR,
          ex,
          Resources.MSG_ID_CREATE_COMMAND,
          this._connection.ToString()
        );
      }
      try {
        rdr = cmd.ExecuteReader();
      } catch (Exception ex) {
        throw new SAPException(
          Resources.MSG_EXECUTE_READER_ERROR,
          ex,
          Resources.MSG_ID_EXECUTE_READER,
          cmd.CommandText
        );
      }
      while (rdr.Read()) {
        try {
          // The reader itself serves as the current record for the column lookups.
          record = rdr;

          // Year 1 only validates the month and day. Year 1 is not a leap year, so BUTAG 29 with
          // BUMON 2 throws, as does an impossible date like 31 April. DateBegin's year is always 1.
          DateTime _date = new DateTime(
                                                   1,
                                                   Convert.ToInt32(record["BUMON"]),
                                                   Convert.ToInt32(record["BUTAG"])
          );
          entry = new Period {
                                                    FinancialPeriod = Convert.ToInt32(record["POPER"]),
                                                    DateBegin = _date,
          };
        } catch (Exception ex) {
          throw new SAPException(
            Resources.MSG_GET_FIELD_ERROR,
            ex,
            Resources.MSG_ID_GET_FIELD,
            cmd.ToString()
          );
        }
        yield return entry;
      }

      rdr.Dispose();
      cmd.Dispose();
    }
    #endregion

    #region USER
    /// <summary>
    /// The inner join on PERSNUMBER leaves out users with no ADRP row, and a user with several ADRP
    /// rows is returned once per row.
    /// </summary>
    public IEnumerable<User> ReadUsers() {

      // SKIP IF NEEDED
      if (_failedEntities.HasFlag(EntitySelectionFlags.User)) {
        throw new SAPException(
          string.Format(Resources.MSG_ENTITY_SKIPPED, EntitySelectionFlags.User),
          new Exception(string.Format("{0} is skipped", EntitySelectionFlags.User)),
          Resources.MSG_ID_SKIP_ENTITY
        );
      }  

      SQLiteCommand cmd;
      try {
        cmd = LocalDB.CreateCommand();
        cmd.CommandTimeout = 1200;
        cmd.CommandText = @"SELECT
                                        BNAME       AS Id, 
                                        NAME_TEXT   AS Name
                                    FROM
                                        USR21                                        
                                    INNER JOIN
                                        ADRP                    ON  USR21.PERSNUMBER = ADRP.PERSNUMBER";
      } catch (Exception ex) {
        throw new SAPException(
          Resources.MSG_CREATE_COMMAND_ERROR,
          ex,
          Resources.MSG_ID_CREATE_COMMAND,
          this._connection.ToString()
        );
      }
      SQLiteDataReader rdr;
      try {
        rdr = cmd.ExecuteReader();
      } catch (Exception ex) {
        throw new SAPException(
          Resources.MSG_EXECUTE_READER_ERROR,
          ex,
          Resources.MSG_ID_EXECUTE_READER,
          cmd.CommandText
        );
      }
      while (rdr.Read()) {
        User entry;
        try {
          entry = ReadUser(rdr);
        } catch (SAPException) {
          throw;
        } catch (Exception ex) {
          throw new SAPException(
            Resources.MSG_GET_FIELD_ERROR,
            ex,
            Resources.MSG_ID_GET_FIELD,
            cmd.ToString()
          );
        }
        yield return entry;
      }
      rdr.Dispose();
      cmd.Dispose();
    }

    private User ReadUser(IDataRecord record) {
      return new User {
        ID = Convert.ToString(record["Id"]),
        Name = Convert.ToString(record["Name"]),
      };
    }
    #endregion

    #region USER GROUP
    /// <summary>
    /// Yields nothing, so user groups are never read from this source.
    /// </summary>
    public IEnumerable<UserGroup> ReadUserGroups() {
      yield break;
    }
    #endregion

    #region TAX CODE
    /// <summary>
    /// Every T007S row is returned with no filter or DISTINCT, so an MWSKZ found in several rows
    /// yields several TaxCode objects with the same ID.
    /// </summary>
    public IEnumerable<TaxCode> ReadTaxCodes() {
     
      // SKIP IF NEEDED
      if (_failedEntities.HasFlag(EntitySelectionFlags.TaxCode)) {
        throw new SAPException(
          string.Format(Resources.MSG_ENTITY_SKIPPED, EntitySelectionFlags.TaxCode),
          new Exception(string.Format("{0} is skipped", EntitySelectionFlags.TaxCode)),
          Resources.MSG_ID_SKIP_ENTITY
        );
      }  

      SQLiteCommand cmd;
      try {
        cmd = LocalDB.CreateCommand();
        cmd.CommandTimeout = 1200;
        cmd.CommandText = @"SELECT
                                        MWSKZ       AS Id, 
                                        TEXT1       AS Description
                                    FROM
                                        T007S";
      } catch (Exception ex) {
        throw new SAPException(
          Resources.MSG_CREATE_COMMAND_ERROR,
          ex,
          Resources.MSG_ID_CREATE_COMMAND,
          this._connection.ToString()
        );
      }
      SQLiteDataReader rdr;
      try {
        rdr = cmd.ExecuteReader();
      } catch (Exception ex) {
        throw new SAPException(
          Resources.MSG_EXECUTE_READER_ERROR,
          ex,
          Resources.MSG_ID_EXECUTE_READER,
          cmd.CommandText
        );
      }
      while (rdr.Read()) {
        TaxCode entry;
        try {
          entry = ReadTaxCode(rdr);
        } catch (SAPException) {
          throw;
        } catch (Exception ex) {
          throw new SAPException(
            Resources.MSG_GET_FIELD_ERROR,
            ex,
            Resources.MSG_ID_GET_FIELD,
            cmd.ToString()
          );
        }
        yield return entry;
      }
      rdr.Dispose();
      cmd.Dispose();
    }

    private static TaxCode ReadTaxCode(IDataRecord record) {
      return new TaxCode {
        ID          = Convert.ToString(record["Id"]),
        Description = Convert.ToString(record["Description"])
      };
    }
    #endregion

    #endregion READER

    #region DISPOSE
    // Destructor
    ~SAPCompanyReader() {
      // Do not re-create Dispose clean-up code here.
      // Calling Dispose(false) is optimal in terms of
      // readability and maintainability.
      Dispose(false);
    }

    // This ultimately is called when the consumer disposes us
    public void Dispose() {
        // Managed cleanup runs first; the finalizer is then removed, so the clean-up cannot run a
        // second time from the GC.
        Dispose(true);

        // Take yourself off the Finalization queue
        // to prevent finalization code for this object
        // from executing a second time.
        GC.SuppressFinalize(this);
     }
   
    // Centralized clean-up of managed and unmanaged resources
    public void Dispose(bool disposing) {

      // From the finalizer disposing is false, so the connection is not closed and the file is not
      // deleted; only the field is cleared.
      if (disposing) {
        // Code to dispose the managed resources of the base class
        if (_local_db != null) {
          // The connection is closed and disposed before the file is removed, so it no longer
          // holds the database file when the delete runs.
          this.LocalDB.Close();
          this.LocalDB.Dispose();
        }

        // The existence check lets a second Dispose call pass without failing on a file that was
        // already removed.
        if (File.Exists(_local_fn)){
          File.Delete(_local_fn);
        }
        
      }
      // Clearing the field makes any later call skip the close, so Dispose can be called more than
      // once.
      _local_db = null;
    }
    #endregion
  }
}
