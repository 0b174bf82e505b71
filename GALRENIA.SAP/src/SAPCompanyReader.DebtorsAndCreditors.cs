/*
 * Reads creditors, debtors, accounts receivable and debtor ledger entries from the local SQLite
 * database and maps each result row into a model object. Each public reader first refuses an
 * entity whose flag is set in _failedEntities, then creates a SQLiteCommand on LocalDB, executes
 * it and lazily yields one object per row through a private mapping method. Failures while
 * building the command, executing it or mapping a row are each wrapped in an SAPException with its
 * own resource message ID, while an SAPException raised during mapping passes through unchanged.
 * The receivable and entry queries merge BSID and BSAD rows, join BKPF, sign amounts by SHKZG and
 * take their bounds from _selection.General; GetDueDate and ParseAmount are shared helpers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using GALRENIA.SAP;
using Properties = GALRENIA.SAP.Properties;

namespace TALDAVIA.DC
{
    /// <summary>
    /// The SAP <see cref="ICompanyReader"/>.
    /// </summary>
    public partial class SAPCompanyReader : ICompanyReader, IDisposable
    {
        /// <summary>
        /// <see cref="ICompanyReader.ReadCreditors"/>
        /// </summary>
        public IEnumerable<Creditor> ReadCreditors()
        {
            // The bitwise test is true only when the Creditors bit is set in _failedEntities.
            // Because this method is an iterator, this check and every throw below run on the
            // first MoveNext of the returned sequence, not when ReadCreditors is called.
            if ((_failedEntities & EntitySelectionFlags.Creditors) == EntitySelectionFlags.Creditors)
            {
                // The skip error passes null as its last argument, where the other errors pass the
                // connection or the command.
                throw new SAPException(string.Format(Properties.Resources.MSG_ENTITY_SKIPPED,
                        EntitySelectionFlags.Creditors),
                    new Exception($"{EntitySelectionFlags.Creditors} is skipped"),
                    Properties.Resources.MSG_ID_SKIP_ENTITY, null);
            }

            SQLiteCommand cmd;
            try
            {
                cmd = LocalDB.CreateCommand();
                // CommandTimeout is in seconds, so the query may run up to twenty minutes before
                // the provider gives up.
                cmd.CommandTimeout = 1200;
                // One row is produced for each LFB1 row, matched to LFA1 on LIFNR. With the left
                // outer join an LFB1 row without a matching LFA1 row still appears, with null
                // name, address and contact columns, and a LIFNR present in several LFB1 rows
                // appears once per row.
                cmd.CommandText =
                    @"SELECT
                                        LFA1.LIFNR      AS Id,
                                        LFA1.NAME1      AS CompanyName,
                                        LFA1.ORT01      AS City,
                                        LFA1.PSTLZ      AS PostalCode,
                                        LFA1.STRAS      AS Street,
                                        LFA1.STCEG      AS VATNumber,
                                        LFA1.TELF1      AS Telephone,
                                        LFA1.TELFX      AS Fax,
                                        LFA1.LFURL      AS Website,
                                        LFB1.HBKID      AS BankAccount1
                                    FROM 
                                        LFB1
                                    LEFT OUTER JOIN 
                                        LFA1                                ON LFB1.LIFNR = LFA1.LIFNR";
            }
            catch (Exception e)
            {
                // Failures while creating or configuring the command are reported with the
                // connection's string form.
                throw new SAPException(Properties.Resources.MSG_CREATE_COMMAND_ERROR, e,
                    Properties.Resources.MSG_ID_CREATE_COMMAND, _connection.ToString());
            }

            SQLiteDataReader rdr;
            try
            {
                // execute command
                rdr = cmd.ExecuteReader();
            }
            catch (Exception e)
            {
                // Execution failures carry the full SQL text so the failing statement can be seen
                // in the error.
                throw new SAPException(Properties.Resources.MSG_EXECUTE_READER_ERROR, e,
                    Properties.Resources.MSG_ID_EXECUTE_READER, cmd.CommandText);
            }

            // The reader stays open across yields, so rows are mapped and handed to the caller one
            // at a time as the query streams instead of being loaded into a list first.
            while (rdr.Read())
            {
                Creditor creditor;
                try
                {
                    creditor = ReadCreditor(rdr);
                }
                catch (SAPException)
                {
                    // Rethrowing keeps an SAPException from the mapper as is, so it is not wrapped
                    // a second time by the handler below.
                    throw;
                }
                catch (Exception e)
                {
                    // Any other mapping failure, such as a missing column or a bad conversion, is
                    // wrapped as a field error.
                    throw new SAPException(Properties.Resources.MSG_GET_FIELD_ERROR, e,
                        Properties.Resources.MSG_ID_GET_FIELD, cmd.ToString());
                }

                yield return creditor;
            }

            // Reader and command are disposed after the loop, once Read reports no more rows.
            rdr.Dispose();
            cmd.Dispose();
        }

        /// <summary>
        /// Maps one row by alias name. Convert.ToString turns a DBNull column, such as those from
        /// an unmatched left join, into an empty string, so none of the string fields is null.
        /// </summary>
        private static Creditor ReadCreditor(IDataRecord record)
        {
            var addr = new Address();
            addr.Street = Convert.ToString(record["Street"]);
            addr.City = Convert.ToString(record["City"]);
            addr.PostalCode = Convert.ToString(record["PostalCode"]);

            var creditor = new Creditor();
            // Leading zeros are stripped: "0000012345" becomes "12345", and an ID made only of
            // zeros becomes an empty string.
            creditor.ID = Convert.ToString(record["Id"])
                .TrimStart('0'); // Removing leading zero's
            creditor.CompanyName = Convert.ToString(record["CompanyName"]);
            creditor.StreetAddress = addr;
            creditor.VATNumber = Convert.ToString(record["VATNumber"]);
            creditor.Telephone = Convert.ToString(record["Telephone"]);
            creditor.Fax = Convert.ToString(record["Fax"]);
            creditor.Website = Convert.ToString(record["Website"]);
            // Adds the single HBKID value to the collection; this relies on a new Creditor already
            // holding a non-null BankAccount collection.
            creditor.BankAccount.Add(Convert.ToString(record["BankAccount1"]));

            return creditor;
        }

        /// <summary>
        /// <see cref="ICompanyReader.ReadAccountsReceivable"/>
        /// </summary>
        public IEnumerable<AccountReceivable> ReadAccountsReceivable()
        {
            // Same skip rule as for creditors, here for the AccountsReceivable bit, again deferred
            // to the first MoveNext.
            if ((_failedEntities & EntitySelectionFlags.AccountsReceivable) ==
                EntitySelectionFlags.AccountsReceivable)
            {
                throw new SAPException(string.Format(Properties.Resources.MSG_ENTITY_SKIPPED,
                        EntitySelectionFlags.AccountsReceivable),
                    new Exception($"{EntitySelectionFlags.AccountsReceivable} is skipped"),
                    Properties.Resources.MSG_ID_SKIP_ENTITY, null);
            }

            // The escaped quotes in the format put the eight date digits inside single quotes,
            // giving a SQL text literal that compares as a string with the yyyyMMdd values in
            // AUGDT and BLDAT.
            var dateAPAR = _selection.General.DateAPAR.ToString(@"\'yyyyMMdd\'");

            SQLiteCommand cmd;
            try
            {
                // The inner union takes BSID and BSAD rows, negating DMBTR, WRBTR and MWSTS when
                // SHKZG is 'H' (null amounts count as 0). Each row gets InvoiceNo: AUGBL when it
                // is not null, '0' or blank, else REBZG under the same test, else BELNR. Rows
                // sharing an InvoiceNo therefore fall into one group.
                cmd = LocalDB.CreateCommand();

                // The outer query keeps rows with a non-empty KUNNR, an AUGDT of '00000000' or
                // later than the cutoff, and a BLDAT on or before it. It groups by year, debtor
                // and InvoiceNo, summing signed amounts, and HAVING drops groups netting to zero.
                // Example: a 100 'S' row and a 40 'H' row with the same AUGBL form one group with
                // Amount 60. USNAM is not in the inner column list, so UserId comes from BKPF. No
                // CommandTimeout is set here, so the provider default applies.
                cmd.CommandText =
                    @"SELECT    InvoiceNo  AS ClearenceNumber
                                    ,MAX(BELNR) AS InvoiceNumber
                                    ,MAX(BLART) AS BLART
                                    ,GJAHR      AS FinancialYear
                                    ,MAX(MONAT) AS FinancialPeriod
                                    ,MAX(SGTXT) AS Description
                                    ,MAX(BLDAT) AS InvoiceDate
                                    ,MAX(BUDAT) AS BUDAT
                                    ,MAX(USNAM) AS UserId
                                    ,MAX(CPUDT) AS EntryDate
                                    ,MAX(XBLNR) AS Reference
                                    ,MAX(BSCHL) AS BSCHL
                                    ,KUNNR      AS DebtorId
                                    ,SUM(DMBTR) AS InvoiceAmount
                                    ,SUM(DMBTR) AS Amount
                                    ,MAX(WAERS) AS CurrencyCode
                                    ,SUM(WRBTR) AS AmountCur
                                    ,SUM(WRBTR) AS InvoiceAmountCur
                                    ,MAX(SHKZG) AS SHKZG
                                    ,SUM(MWSTS) AS VatAmount
                                    ,MAX(ZFBDT) AS DueDateBase
                                    ,MIN(ZBD1T) AS DueDateDays1
                                    ,MIN(ZBD2T) AS DueDateDays2
                                    ,MIN(ZBD3T) AS DueDateDays3
                                    ,MAX(ZTERM) AS ZTERM
                            FROM 
                                   (SELECT  * 
                                    FROM    ( SELECT KUNNR,MONAT,BLART,WAERS,BUDAT,BLDAT,CPUDT,XBLNR,
                                                     GJAHR,BELNR,HKONT,SGTXT,
                                                     COALESCE(DMBTR, 0) * (CASE SHKZG WHEN 'H' THEN -1 ELSE 1 END) AS DMBTR,
                                                     COALESCE(WRBTR, 0) * (CASE SHKZG WHEN 'H' THEN -1 ELSE 1 END) AS WRBTR,
                                                     COALESCE(MWSTS, 0) * (CASE SHKZG WHEN 'H' THEN -1 ELSE 1 END) AS MWSTS,
                                                     WRBTR,SHKZG,AUGDT,MWSKZ,WMWST,BSCHL,PSWSL,
                                                     XNEGP,UMSKZ,ZFBDT,ZBD1T,ZBD2T,ZBD3T,ZTERM,BUZEI
                                                     ,COALESCE(DMBTR, 0) * (CASE SHKZG WHEN 'H' THEN -1 ELSE 1 END) AS InvoiceAmount
                                                     ,(CASE WHEN BUZEI = '001' THEN 'I' ELSE 'P' END) AS TYPE
                                                     ,(CASE WHEN coalesce(AUGBL,'0') != '0' AND trim(AUGBL) != '' THEN AUGBL 
                                                            WHEN coalesce(REBZG,'0') != '0'  AND trim(REBZG) != '' THEN REBZG
                                                            ELSE BELNR 
                                                       END) AS InvoiceNo
                                              FROM BSID 
                                              UNION ALL 
                                              SELECT KUNNR,MONAT,BLART,WAERS,BUDAT,BLDAT,CPUDT,XBLNR,
                                                     GJAHR,BELNR,HKONT,SGTXT,
                                                     COALESCE(DMBTR, 0) * (CASE SHKZG WHEN 'H' THEN -1 ELSE 1 END) AS DMBTR,
                                                     COALESCE(WRBTR, 0) * (CASE SHKZG WHEN 'H' THEN -1 ELSE 1 END) AS WRBTR,
                                                     COALESCE(MWSTS, 0) * (CASE SHKZG WHEN 'H' THEN -1 ELSE 1 END) AS MWSTS,
                                                     WRBTR,SHKZG,AUGDT,MWSKZ,WMWST,BSCHL,PSWSL,
                                                     XNEGP,UMSKZ,ZFBDT,ZBD1T,ZBD2T,ZBD3T,ZTERM,BUZEI
                                                     ,0 AS InvoiceAmount
                                                     ,(CASE WHEN BUZEI = '001' THEN 'I' ELSE 'P' END) AS TYPE
                                                     ,(CASE WHEN coalesce(AUGBL,'0') != '0' AND trim(AUGBL) != '' THEN AUGBL 
                                                            WHEN coalesce(REBZG,'0') != '0'  AND trim(REBZG) != '' THEN REBZG
                                                            ELSE BELNR 
                                                       END) AS InvoiceNo
                                              FROM BSAD
                                            ) AS BSXD
                                    LEFT JOIN BKPF ON BKPF.GJAHR = BSXD.GJAHR AND BKPF.BELNR = BSXD.BELNR
                                   )
                            WHERE KUNNR <> '' AND (AUGDT = '00000000' OR AUGDT > " + dateAPAR + @")
                                              AND (BLDAT <= " + dateAPAR + @")
                            --GROUP BY GJAHR, BELNR, XBLNR
                            --GROUP BY GJAHR,KUNNR,AUGBL
                            GROUP BY FinancialYear,DebtorId,ClearenceNumber
                            HAVING Amount <> 0
                            ORDER BY ClearenceNumber
                          ";

            }
            catch (Exception e)
            {
                throw new SAPException(Properties.Resources.MSG_CREATE_COMMAND_ERROR, e,
                    Properties.Resources.MSG_ID_CREATE_COMMAND, _connection.ToString());
            }

            SQLiteDataReader rdr;
            try
            {
                // execute command
                rdr = cmd.ExecuteReader();
            }
            catch (Exception e)
            {
                throw new SAPException(Properties.Resources.MSG_EXECUTE_READER_ERROR, e,
                    Properties.Resources.MSG_ID_EXECUTE_READER, cmd.CommandText);
            }

            // Same streaming pattern as ReadCreditors: map one row, rethrow SAPException, wrap
            // anything else, then yield.
            while (rdr.Read())
            {
                AccountReceivable invoice;
                try
                {
                    invoice = ReadAccountReceivable(rdr);
                }
                catch (SAPException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    throw new SAPException(Properties.Resources.MSG_GET_FIELD_ERROR, e,
                        Properties.Resources.MSG_ID_GET_FIELD, cmd.ToString());
                }

                yield return invoice;
            }

            rdr.Dispose();
            cmd.Dispose();
        }
      
      /// <summary>
      /// Maps one grouped row. The group key ClearenceNumber, not BELNR, becomes the invoice
      /// number, so all lines cleared together appear as one receivable.
      /// </summary>
      private static AccountReceivable ReadAccountReceivable(IDataRecord record)
        {

            var debter = new AccountReceivable();
            debter.DebtorID = Convert.ToString(record["DebtorId"]).TrimStart('0');

            debter.InvoiceNumber = Convert.ToString(record["ClearenceNumber"]).TrimStart('0');
            // MAX(BLDAT) must be exactly eight digits in yyyyMMdd form; a blank or malformed value
            // throws FormatException, which the caller wraps as a field error.
            debter.InvoiceDate = DateTime.ParseExact(Convert.ToString(record["InvoiceDate"]), "yyyyMMdd",
                CultureInfo.InvariantCulture);
            // The whole record is passed on; the query supplies DueDateBase as the group's
            // MAX(ZFBDT) and DueDateDays1 to 3 as the MIN of each day count.
            debter.InvoiceDueDate = GetDueDate(record);

            // InvoiceAmount and Amount are both the signed SUM(DMBTR) of the group, so the total
            // and open amounts receive the same value.
            debter.InvoiceAmount = ParseAmount(record["InvoiceAmount"]);
            debter.InvoiceOpenAmount = ParseAmount(record["Amount"]);

            debter.UserID = Convert.ToString(record["UserId"]);
            
            debter.Description = Convert.ToString(record["Description"]);

            // Convert.ToInt32 accepts GJAHR and MONAT as digit strings or numbers; a blank value
            // throws and is wrapped by the caller.
            debter.FinancialYear = Convert.ToInt32(record["FinancialYear"]);
            debter.FinancialPeriod = Convert.ToInt32(record["FinancialPeriod"]);
            debter.CurrencyCode = Convert.ToString(record["CurrencyCode"]);
            // The foreign-currency pair follows the same rule: both columns are the signed
            // SUM(WRBTR), so both properties get the same value.
            debter.CurrencyInvoiceAmount = ParseAmount(record["InvoiceAmountCur"]);
            debter.CurrencyInvoiceOpenAmount = ParseAmount(record["AmountCur"]);

            return debter;
        }

        /// <summary>
        /// <see cref="ICompanyReader.ReadDebtorEntries"/>
        /// </summary>
        public IEnumerable<DebtorEntry> ReadDebtorEntries()
        {
            // Same skip rule, here for the DebtorEntries bit, deferred to the first MoveNext.
            if ((_failedEntities & EntitySelectionFlags.DebtorEntries) == EntitySelectionFlags.DebtorEntries)
            {
                throw new SAPException(string.Format(Properties.Resources.MSG_ENTITY_SKIPPED,
                        EntitySelectionFlags.DebtorEntries),
                    new Exception($"{EntitySelectionFlags.DebtorEntries} is skipped"),
                    Properties.Resources.MSG_ID_SKIP_ENTITY, null);
            }

            // The range runs from the first selected year-period to the last one, and both bounds
            // are inclusive.
            var YearCur = _selection.General.YearPeriodFirst.Year;
            // Y1 is the first period and Y2 the last period; the format call below passes them in
            // a different order from the placeholders.
            var YearLast = _selection.General.YearPeriodLast.Year;
            var Y1 = _selection.General.YearPeriodFirst.Period;
            var Y2 = _selection.General.YearPeriodLast.Period;

            SQLiteCommand cmd;
            try
            {
                cmd = LocalDB.CreateCommand();
                // As with the master-data queries, a twenty-minute timeout in seconds.
                cmd.CommandTimeout = 1200;
                // Placeholders map as {0}=YearCur, {1}=Y1, {2}=Y2, {3}=YearLast, and each row is
                // filtered on the key GJAHR*100+MONAT. For example, a first year-period of Y/11
                // and a last of (Y+1)/2 keeps keys from Y*100+11 to (Y+1)*100+2 inclusive,
                // covering periods 11 and 12 of Y and 1 and 2 of Y+1. The query returns one
                // unaggregated row per BSID or BSAD line, with amounts negated when SHKZG is 'H'.
                cmd.CommandText = string.Format(
                    @"SELECT   (AUGBL) AS ClearenceNumber
                                    ,BELNR AS InvoiceNumber
                                    ,(BLART) AS BLART
                                    ,GJAHR AS FinancialYear
                                    ,(MONAT) AS FinancialPeriod
                                    ,(SGTXT) AS Description
                                    ,(BLDAT) AS InvoiceDate
                                    ,(BUDAT) AS BUDAT
                                    ,(CPUDT) AS EntryDate
                                    ,(USNAM) AS UserId
                                    ,(XBLNR) AS Reference
                                    ,(BSCHL) AS BSCHL
                                    ,KUNNR      AS DebtorId
                                    ,(DMBTR) AS Amount
                                    ,SHKZG
                                    ,(MWSTS) AS VatAmount
                                    ,(ZFBDT) AS DueDateBase
                                    ,(ZBD1T) AS DueDateDays1
                                    ,(ZBD2T) AS DueDateDays2
                                    ,(ZBD3T) AS DueDateDays3
                                    ,(ZTERM) AS ZTERM
                                    ,(TCODE) AS TCODE 
                                    ,(TYPE)  AS Type
                                    ,(REBZG) AS InvoiceRefNumber
                                    , CASE WHEN AUGBL = BELNR THEN 'P' ELSE 'I' END AS SecondType
                                    ,(CASE WHEN length(REBZG) > 0 AND REBZG != ' ' THEN 'P' ELSE 'I' END) AS ThirdType

                            FROM 
                                    (SELECT  * 
                                    FROM    
                                        (
                                            SELECT 
                                                KUNNR, MONAT, BLART, WAERS, BUDAT, BLDAT, CPUDT, XBLNR, GJAHR, BELNR, HKONT, SGTXT,
                                                (CASE WHEN SHKZG = 'H' THEN COALESCE(DMBTR, 0) * -1 ELSE COALESCE(DMBTR, 0) END) AS DMBTR,
                                                (CASE WHEN SHKZG = 'H' THEN COALESCE(MWSTS, 0) * -1 ELSE COALESCE(MWSTS, 0) END) AS MWSTS,
                                                WRBTR,SHKZG,AUGBL,AUGDT,MWSKZ,WMWST,BSCHL,PSWSL,
                                                XNEGP,UMSKZ,ZFBDT,ZBD1T,ZBD2T,ZBD3T,ZTERM,BUZEI,REBZG,
                                                (CASE WHEN length(BUZEI) > 0 AND BUZEI != '001' THEN 'P' ELSE 'I' END) AS TYPE
                                            FROM 
                                                BSID 
                                            WHERE 
                                                (GJAHR * 100 + MONAT) >= ({0} * 100 + {1})            AND 
                                                (GJAHR * 100 + MONAT) <= ({3} * 100 + {2})
                                        UNION ALL 
                                            SELECT 
                                                KUNNR,MONAT,BLART,WAERS,BUDAT,BLDAT,CPUDT,XBLNR,GJAHR,BELNR,HKONT,SGTXT,
                                                (CASE WHEN SHKZG = 'H' THEN COALESCE(DMBTR, 0) * -1 ELSE COALESCE(DMBTR, 0) END) AS DMBTR,
                                                (CASE WHEN SHKZG = 'H' THEN COALESCE(MWSTS, 0) * -1 ELSE COALESCE(MWSTS, 0) END) AS MWSTS,
                                                WRBTR,SHKZG,AUGBL,AUGDT,MWSKZ,WMWST,BSCHL,PSWSL,
                                                XNEGP,UMSKZ,ZFBDT,ZBD1T,ZBD2T,ZBD3T,ZTERM,BUZEI,REBZG,
                                                (CASE WHEN length(BUZEI) > 0 AND BUZEI != '001' THEN 'P' ELSE 'I' END) AS TYPE
                                            FROM 
                                                BSAD
                                            WHERE 
                                                (GJAHR * 100 + MONAT) >= ({0} * 100 + {1})            AND 
                                                (GJAHR * 100 + MONAT) <= ({3} * 100 + {2}) 
                                        ) AS BSXD 
                                    LEFT JOIN BKPF ON BKPF.GJAHR = BSXD.GJAHR AND BKPF.BELNR = BSXD.BELNR
                                   )
                            ORDER BY InvoiceNumber"
                    , YearCur, Y1, Y2, YearLast);
            }
            catch (Exception e)
            {
                // Errors here include a failed string.Format as well as command creation.
                throw new SAPException(Properties.Resources.MSG_CREATE_COMMAND_ERROR, e,
                    Properties.Resources.MSG_ID_CREATE_COMMAND, _connection.ToString());
            }

            // TCODE and USNAM are not in the inner column list, so they come from BKPF; a line
            // without a BKPF match yields nulls, which Convert.ToString turns into empty strings.
            SQLiteDataReader rdr;
            try
            {
                // execute command
                rdr = cmd.ExecuteReader();
            }
            catch (Exception e)
            {
                throw new SAPException(Properties.Resources.MSG_EXECUTE_READER_ERROR, e,
                    Properties.Resources.MSG_ID_EXECUTE_READER, cmd.CommandText);
            }

            // Rows arrive ordered by BELNR, as text, so entries of one document are adjacent.
            while (rdr.Read())
            {
                DebtorEntry invoice;
                try
                {
                    invoice = ReadDebtorEntry(rdr);
                }
                catch (SAPException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    throw new SAPException(Properties.Resources.MSG_GET_FIELD_ERROR, e,
                        Properties.Resources.MSG_ID_GET_FIELD, cmd.ToString());
                }

                yield return invoice;
            }

            rdr.Dispose();
            cmd.Dispose();
        }
        /// <summary>
        /// An instance method, unlike the other mappers, because it reads the period bounds from
        /// _selection.
        /// </summary>
        private DebtorEntry ReadDebtorEntry(IDataRecord record)
        {

            var debter = new DebtorEntry();
            debter.DebtorID = Convert.ToString(record["DebtorId"]).TrimStart('0');

            // int.Parse throws on a blank or non-numeric GJAHR or MONAT; the caller wraps that as
            // a field error.
            var year = int.Parse(Convert.ToString(record["FinancialYear"]));
            var period = int.Parse(Convert.ToString(record["FinancialPeriod"]));
            // A row dated before the first selected year-period is placed in period 0 of the first
            // year. Example: with a first year-period of Y/3, a row at Y/2 or at (Y-1)/12 is
            // stored as year Y, period 0; a row at Y/3 keeps its own values.
            if (year < _selection.General.YearPeriodFirst.Year ||
                (year == _selection.General.YearPeriodFirst.Year &&
                 period < _selection.General.YearPeriodFirst.Period))
            {
                debter.FinancialYear = _selection.General.YearPeriodFirst.Year;
                debter.FinancialPeriod = 0;
            }
            else
            {
                debter.FinancialYear = year;
                debter.FinancialPeriod = period;
            }

            // JournalID joins document type and transaction code with a dash, for example BLART X
            // and TCODE T give "X-T"; a null TCODE gives "X-".
            debter.JournalID = Convert.ToString(record["BLART"]) + '-' + Convert.ToString(record["TCODE"]);

            debter.UserID = Convert.ToString(record["UserId"]);
            debter.Reference = Convert.ToString(record["Reference"]);
            // The clearance number decides the renumbering below; an AUGBL that is null or all
            // zeros becomes empty and leaves the original number in place.
            var cleareaceNumber = Convert.ToString(record["ClearenceNumber"]).TrimStart('0');
            debter.InvoiceNumber = Convert.ToString(record["InvoiceNumber"]).TrimStart('0');

            debter.Description = Convert.ToString(record["Description"]);
            // InvoiceDate and EntryDate (CPUDT) must both be exact yyyyMMdd strings, or the row
            // fails with a wrapped field error.
            debter.InvoiceDate = DateTime.ParseExact(Convert.ToString(record["InvoiceDate"]), "yyyyMMdd",
                CultureInfo.InvariantCulture);
            debter.DueDate = GetDueDate(record);
            debter.EntryDate = DateTime.ParseExact(Convert.ToString(record["EntryDate"]), "yyyyMMdd",
                CultureInfo.InvariantCulture);

            // ReductionAmount is always zero here, so NettAmount is TotalAmount minus VatAmount.
            // Example: an 'H' line of 121 with 21 VAT arrives as -121 and -21, giving a net of
            // -100.
            debter.TotalAmount = ParseAmount(record["Amount"]);
            debter.ReductionAmount = decimal.Zero;
            debter.VatAmount = ParseAmount(record["VatAmount"]);
            debter.NettAmount = debter.TotalAmount - debter.VatAmount - debter.ReductionAmount;
            // The column name lookup for secondType relies on the reader matching the SecondType
            // alias; both are read only to refine the type.
            string type = Convert.ToString(record["Type"]);
            string Type_2= Convert.ToString(record["secondType"]);
            string Type_3 = Convert.ToString(record["ThirdType"]);

            // The overrides can only change the type to "P", so the result is "P" when any of
            // TYPE, SecondType or ThirdType is "P", and otherwise the TYPE value. Example: TYPE
            // "I" on a line whose AUGBL equals BELNR becomes "P".
            if (Type_2 == "P" && type != Type_2)
                type = Type_2;

            if (Type_3 == "P" && type != Type_3)
                type = Type_3;

            // InvoiceNumber is captured before the branches may overwrite debter.InvoiceNumber, so
            // the description prefixes always show the line's own BELNR.
            var invoiceRefNumber = Convert.ToString(record["InvoiceRefNumber"]).TrimStart('0');
            var InvoiceNumber = debter.InvoiceNumber;
            switch (type)
            {
                case "I":

                    // With a clearance number, the entry is renumbered to it and the description
                    // is prefixed with 'C' and the BELNR. Example: BELNR "0000100", AUGBL
                    // "0000200", no REBZG gives InvoiceNumber "200" and Description "C100 "
                    // followed by the text.
                    debter.Type = CreditorDebtorEntryType.Invoice;
                    //Clearance number of  creditnote
                    if (!string.IsNullOrEmpty(cleareaceNumber))
                    {
                        debter.Description = 'C' + InvoiceNumber + ' ' + Convert.ToString(record["Description"]);
                        debter.InvoiceNumber = cleareaceNumber;

                    }

                    //If this is a credit note and there is a reference present of the invoice they are riversing overwrite the invoice number
                    if (!string.IsNullOrEmpty(invoiceRefNumber))
                    {
                        // A REBZG reference without a clearance number renumbers the entry to the
                        // referenced document and prefixes 'R' with the BELNR.
                        if (string.IsNullOrEmpty(cleareaceNumber))
                        {
                            debter.Description = 'R' + InvoiceNumber + ' ' +
                                                 Convert.ToString(record["Description"]);
                            debter.InvoiceNumber = invoiceRefNumber;
                        }
                        else
                        {
                            // With both numbers present the invoice number stays the clearance
                            // number, and the description is rebuilt from the record to carry both
                            // the 'C' and the 'R' prefix.
                            debter.Description = 'C' + InvoiceNumber + ' ' + 'R' + invoiceRefNumber + ' ' +
                                                 Convert.ToString(record["Description"]);
                        }

                    }
                    

                    break;

                // Same number and description mapping as the 'I' branch, but the entry is typed
                // as Payment.
                case "P":
                    // Number and description rules below are identical to the "I" branch; only
                    // Type differs.
                    debter.Type = CreditorDebtorEntryType.Payment;

                    //Clearance number of  creditnote
                    if (!string.IsNullOrEmpty(cleareaceNumber))
                    {
                        debter.Description = 'C' + InvoiceNumber + ' ' + Convert.ToString(record["Description"]);
                        debter.InvoiceNumber = cleareaceNumber;

                    }

                    //If this is a credit note and there is a reference present of the invoice they are riversing overwrite the invoice number
                    if (!string.IsNullOrEmpty(invoiceRefNumber))
                    {
                        if (string.IsNullOrEmpty(cleareaceNumber))
                        {
                            debter.Description = 'R' + InvoiceNumber + ' ' +
                                                 Convert.ToString(record["Description"]);
                            debter.InvoiceNumber = invoiceRefNumber;
                        }
                        else
                        {
                            debter.Description = 'C' + InvoiceNumber + ' ' + 'R' + invoiceRefNumber + ' ' +
                                                 Convert.ToString(record["Description"]);
                        }
                        
                    }
                    break;

                // Any other value is typed as Invoice, with InvoiceNumber and Description left as
                // read from the row.
                default:
                    debter.Type = CreditorDebtorEntryType.Invoice;
                    break;
            }

            return debter;
        }

        /// <summary>
        /// <see cref="ICompanyReader.ReadDebtors"/>
        /// </summary>
        public IEnumerable<Debtor> ReadDebtors()
        {
            // Same skip rule, here for the Debtors bit, deferred to the first MoveNext.
            if ((_failedEntities & EntitySelectionFlags.Debtors) == EntitySelectionFlags.Debtors)
            {
                throw new SAPException(string.Format(Properties.Resources.MSG_ENTITY_SKIPPED,
                        EntitySelectionFlags.Debtors),
                    new Exception($"{EntitySelectionFlags.Debtors} is skipped"),
                    Properties.Resources.MSG_ID_SKIP_ENTITY, null);
            }

            SQLiteCommand cmd;
            try
            {
                cmd = LocalDB.CreateCommand();
                cmd.CommandTimeout = 1200;
                // Mirrors the creditor query: one row per KNB1 row, matched to KNA1 on KUNNR, so
                // unmatched rows carry null master columns and a KUNNR in several KNB1 rows
                // repeats.
                cmd.CommandText =
                    @"SELECT
                                        KNA1.KUNNR      AS Id,
                                        KNA1.NAME1      AS CompanyName,
                                        KNA1.ORT01      AS City,
                                        KNA1.PSTLZ      AS PostalCode,
                                        KNA1.STRAS      AS Street,
                                        KNA1.STCEG      AS VATNumber,
                                        KNA1.TELF1      AS Telephone,
                                        KNA1.TELFX      AS Fax,
                                        KNA1.KNURL      AS Website,
                                        KNB1.HBKID      AS BankAccount1
                                    FROM
                                        KNB1
                                    LEFT OUTER JOIN
                                        KNA1                                    ON  KNB1.KUNNR = KNA1.KUNNR
                                            ";
            }
            catch (Exception e)
            {
                throw new SAPException(Properties.Resources.MSG_CREATE_COMMAND_ERROR, e,
                    Properties.Resources.MSG_ID_CREATE_COMMAND, _connection.ToString());
            }

            SQLiteDataReader rdr;
            try
            {
                // execute command
                rdr = cmd.ExecuteReader();
            }
            catch (Exception e)
            {
                throw new SAPException(Properties.Resources.MSG_EXECUTE_READER_ERROR, e,
                    Properties.Resources.MSG_ID_EXECUTE_READER, cmd.CommandText);
            }

            // Same streaming and error-wrapping pattern as the other readers.
            while (rdr.Read())
            {
                Debtor debtor;
                try
                {
                    debtor = ReadDebtor(rdr);
                }
                catch (SAPException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    throw new SAPException(Properties.Resources.MSG_GET_FIELD_ERROR, e,
                        Properties.Resources.MSG_ID_GET_FIELD, cmd.ToString());
                }

                yield return debtor;
            }

            rdr.Dispose();
            cmd.Dispose();
        }

        /// <summary>
        /// Same mapping as ReadCreditor, with identical aliases: DBNull becomes an empty string,
        /// leading zeros are removed from the ID, and the single HBKID value is added to a
        /// BankAccount collection that the new Debtor must already provide.
        /// </summary>
        private static Debtor ReadDebtor(IDataRecord record)
        {
            var addr = new Address();
            addr.Street = Convert.ToString(record["Street"]);
            addr.City = Convert.ToString(record["City"]);
            addr.PostalCode = Convert.ToString(record["PostalCode"]);

            var debtor = new Debtor();
            debtor.ID = Convert.ToString(record["Id"])
                .TrimStart('0'); // Removing leading zero's
            debtor.CompanyName = Convert.ToString(record["CompanyName"]);
            debtor.StreetAddress = addr;
            debtor.VATNumber = Convert.ToString(record["VATNumber"]);
            debtor.Telephone = Convert.ToString(record["Telephone"]);
            debtor.Fax = Convert.ToString(record["Fax"]);
            debtor.Website = Convert.ToString(record["Website"]);
            debtor.BankAccount.Add(Convert.ToString(record["BankAccount1"]));

            return debtor;
        }
    }
}
