/*
 * Reads accounts payable and creditor entries for the selected company from a local SQLite copy of
 * SAP tables, and builds that copy when the reader is constructed. The constructor takes block
 * size, filters, ledger values, chunk size and query options from the connection and selection
 * parameters. It then calls GetSAPSettings, LocalDBCreate and LocalDBImport in that order.
 * ReadAccountsPayable and ReadCreditorEntries each run one query over the union of BSIK and BSAK
 * joined to BKPF, and map every row through ReadAccountPayable or ReadCreditorEntry. Both read
 * methods are iterators, so their skip check and query run only once enumeration starts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using GALRENIA.SAP;
using Properties = GALRENIA.SAP.Properties;

namespace TALDAVIA.DC
{
	public partial class SAPCompanyReader : ICompanyReader, IDisposable
	{
//=====================================================================================================================
// Selection
//=====================================================================================================================

		private readonly string[] _adrpFields = new string[]
		{
			"PERSNUMBER",
			"NAME_TEXT",
			"DATE_FROM",
			"NATION"
		};

		/// <summary>
		/// Each of these arrays lists column names, in a fixed order, for the table its own name
		/// carries.
		/// </summary>
		private readonly string[] _aufkFields = new string[]
		{
			"AUFNR",
			"KTEXT",
			"AUTYP"
		};

		/// <summary>
		/// Holds USNAM and TCODE, which the payables queries take from BKPF through the left join
		/// on GJAHR and BELNR.
		/// </summary>
		private readonly string[] _bkpfFields = new string[]
		{
			"GJAHR",
			"MONAT",
			"BELNR",
			"BLART",
			"BUDAT",
			"BLDAT",
			"CPUDT",
			"USNAM",
			"XBLNR",
			"BSTAT",
			"TCODE",
			"BKTXT"
		};

		private readonly string[] _bsegFields = new string[]
		{
			"BUKRS",
			"GJAHR",
			"BELNR",
			"BUZEI",
			"KUNNR",
			"LIFNR",
			"XSAUF",
			"XSERG",
			"XSKST",
			"XSPRO",
			"HKONT",
			"SGTXT",
			"DMBTR",
			"WRBTR",
			"SHKZG",
			"AUGBL",
			"AUGDT",
			"MWSKZ",
			"MWSTS",
			"WMWST",
			"BSCHL",
			"PSWSL",
			"XNEGP",
			"UMSKZ",
			"ZFBDT",
			"ZBD1T",
			"ZBD2T",
			"ZBD3T",
			"ZTERM"
		};

		/// <summary>
		/// Every name here also appears in _bsegFields; this list leaves out KUNNR, LIFNR, the four
		/// X columns, MWSTS, WMWST, UMSKZ and ZFBDT to ZTERM.
		/// </summary>
		private readonly string[] _bseg_addFields = new string[]
		{
			"BUKRS",
			"GJAHR",
			"BELNR",
			"BUZEI",
			"HKONT",
			"SGTXT",
			"DMBTR",
			"WRBTR",
			"SHKZG",
			"AUGBL",
			"AUGDT",
			"MWSKZ",
			"BSCHL",
			"PSWSL",
			"XNEGP"
		};

		private readonly string[] _cepctFields = new string[]
		{
			"SPRAS",
			"PRCTR",
			"DATBI",
			"KOKRS",
			"LTEXT"
		};

		private readonly string[] _ckphtFields = new string[]
		{
			"KSTRG",
			"DATBI",
			"SPRAS",
			"KTEXT"
		};

		/// <summary>
		/// Holds only the one column that _BSXX_Fields lacks; _BSXK_Fields below does the same with
		/// LIFNR.
		/// </summary>
		private readonly string[] _BSXD_Fields = new string[]
		{
			"KUNNR"
		};

		private readonly string[] _BSXK_Fields = new string[]
		{
			"LIFNR"
		};

		/// <summary>
		/// Together with _BSXK_Fields this covers every column the two payables queries read from
		/// BSIK and BSAK, including REBZG and the amount columns DMBTR, WRBTR and MWSTS.
		/// </summary>
		private readonly string[] _BSXX_Fields = new string[]
		{
			"UMSKS",
			"UMSKZ",
			"AUGDT",
			"AUGBL",
			"ZUONR",
			"GJAHR",
			"BELNR",
			"BUZEI",
			"BLART",
			"BLDAT",
			"BUDAT",
			"WAERS",
			"MONAT",
			"CPUDT",
			"XBLNR",
			"REBZG",
			"REBZJ",
			"HKONT",
			"SGTXT",
			"DMBTR",
			"WRBTR",
			"SHKZG",
			"MWSKZ",
			"MWSTS",
			"WMWST",
			"BSCHL",
			"PSWSL",
			"XNEGP",
			"ZFBDT",
			"ZBD1T",
			"ZBD2T",
			"ZBD3T",
			"ZTERM"
		};

		private readonly string[] _csktFields = new string[]
		{
			"SPRAS",
			"KOKRS",
			"KOSTL",
			"DATBI",
			"LTEXT"
		};

		private readonly string[] _fagl_011pcFields = new string[]
		{
			"VERSN",
			"ID",
			"TYPE",
			"ERGSL",
			"PARENT",
			"CHILD",
			"NEXTN",
			"STUFE",
			"SUMME",
			"SIGN",
			"AEDAT",
			"USNAM"
		};

		private readonly string[] _fagl_011qtFields = new string[]
		{
			"VERSN",
			"SPRAS",
			"ERGSL",
			"TXTYP",
			"ZEILE",
			"TXT45"
		};

		private readonly string[] _fagl_011zcFields = new string[]
		{
			"VERSN",
			"ERGSL",
			"KTOPL",
			"VONKT",
			"BISKT",
			"XSOLL",
			"XHABN",
			"XVERD"
		};

		private readonly string[] _faglflexaFields = new string[]
		{
			"RYEAR",
			"DOCNR",
			"RLDNR",
			"RACCT",
			"DOCLN",
			"POPER"
		};

		/// <summary>
		/// After the key columns, HSLVT and HSL01 to HSL16 give 17 amount columns; _glt0Fields ends
		/// with the same 17.
		/// </summary>
		private readonly string[] _faglflextFields = new string[]
		{
			"RACCT",
			"RYEAR",
			"OBJNR00",
			"OBJNR01",
			"OBJNR02",
			"OBJNR03",
			"OBJNR04",
			"OBJNR05",
			"OBJNR06",
			"OBJNR07",
			"OBJNR08",
			"DRCRK",
			"RPMAX",
			"RLDNR",
			"RRCTY",
			"HSLVT",
			"HSL01",
			"HSL02",
			"HSL03",
			"HSL04",
			"HSL05",
			"HSL06",
			"HSL07",
			"HSL08",
			"HSL09",
			"HSL10",
			"HSL11",
			"HSL12",
			"HSL13",
			"HSL14",
			"HSL15",
			"HSL16"
		};

		private readonly string[] _glt0Fields = new string[]
		{
			"RACCT",
			"RYEAR",
			"RBUSA",
			"RTCUR",
			"DRCRK",
			"RPMAX",
			"RLDNR",
			"RRCTY",
			"RVERS",
			"BUKRS",
			"HSLVT",
			"HSL01",
			"HSL02",
			"HSL03",
			"HSL04",
			"HSL05",
			"HSL06",
			"HSL07",
			"HSL08",
			"HSL09",
			"HSL10",
			"HSL11",
			"HSL12",
			"HSL13",
			"HSL14",
			"HSL15",
			"HSL16"
		};

		private readonly string[] _kna1Fields = new string[]
		{
			"KUNNR",
			"NAME1",
			"STRAS",
			"ORT01",
			"PSTLZ",
			"LAND1",
			"STCEG",
			"TELF1",
			"TELFX",
			"KNURL"
		};

		private readonly string[] _knb1Fields = new string[]
		{
			"KUNNR",
			"ZTERM",
			"HBKID"
		};

		private readonly string[] _lfa1Fields = new string[]
		{
			"LIFNR",
			"NAME1",
			"STRAS",
			"ORT01",
			"PSTLZ",
			"LAND1",
			"STCEG",
			"TELF1",
			"TELFX",
			"LFURL"
		};

		private readonly string[] _lfb1Fields = new string[]
		{
			"LIFNR",
			"HBKID",
			"ZTERM"
		};

		private readonly string[] _prpsFields = new string[]
		{
			"PSPNR",
			"POST1"
		};

		private readonly string[] _ska1Fields = new string[]
		{
			"SAKNR",
			"XBILK",
			"KTOPL"
		};

		private readonly string[] _skatFields = new string[]
		{
			"SPRAS",
			"KTOPL",
			"SAKNR",
			"TXT50"
		};

		private readonly string[] _skb1Fields = new string[]
		{
			"SAKNR",
			"ALTKT"
		};

		private readonly string[] _t001Fields = new string[]
		{
			"BUKRS",
			"BUTXT",
			"ORT01"
		};

		private readonly string[] _t001wFields = new string[]
		{
			"WERKS",
			"NAME1"
		};

		private readonly string[] _t003tFields = new string[]
		{
			"SPRAS",
			"BLART",
			"LTEXT"
		};

		private readonly string[] _t007sFields = new string[]
		{
			"SPRAS",
			"KALSM",
			"MWSKZ",
			"TEXT1"
		};

		private readonly string[] _t014tFields = new string[]
		{
			"SPRAS",
			"KKBER",
			"KKBTX"
		};

		private readonly string[] _tgsbtFields = new string[]
		{
			"SPRAS",
			"GSBER",
			"GTEXT"
		};

		private readonly string[] _usr11Fields = new string[]
		{
			"PROFN",
			"LANGU",
			"AKTPS",
			"PTEXT"
		};

		private readonly string[] _usr21Fields = new string[]
		{
			"BNAME",
			"PERSNUMBER"
		};

		private readonly string[] _ust04Fields = new string[]
		{
			"BNAME",
			"PROFILE"
		};

		/// <summary>
		/// Twenty slots, each null when the reader is created.
		/// </summary>
		private readonly string[] _dimensions = new string[20];

		/// <summary>
		/// The default of 131072 bytes is 128 * 1024, the same value the constructor picks for a
		/// readtablebuffer value of 1.
		/// </summary>
		private readonly int _blockSize = 131072;

		/// <summary>
		/// Defaults that the constructor replaces with bstatfilter and umskzfilter when those
		/// parameters hold a non-null string.
		/// </summary>
		private readonly string _filter_BSTAT = "ABDMSVWZ";
		private readonly string _filter_UMSKZ = "FPR";

		/// <summary>
		/// Defaults that the constructor replaces with gl.leadingledger and gl.ledgerversion when
		/// those are given.
		/// </summary>
		private readonly string _leadingLedger = "0L";
		private readonly string _ledgerVersion = "INT";

		/// <summary>
		/// The default is also the upper bound the constructor clamps chunkrowscount to.
		/// </summary>
		private readonly int _chunkRowsCount = 20000000;

		/// <summary>
		/// A relative path, so the file import.tmp.db3 lands in the process's current working
		/// directory.
		/// </summary>
		private string _local_fn = Path.Combine(".", "import.tmp.db3");

		/// <summary>
		/// Casts the selection's company and its connection to the SAP types, so any other company
		/// or connection type throws InvalidCastException here, before any setting is read.
		/// </summary>
		public SAPCompanyReader(ISelection selection, ImportProgressCallback progress)
		{
			_selection = selection;
			_company = (SAPCompany)_selection.Company;
			_connection = (SAPConnection)_selection.Company.Connection;

			// The anonymous delegate ignores its arguments and returns true, so later code can
			// call the callback without a null check.
			_progressCallback = progress
				?? delegate { return true; };

			// load sap settings
			var blockSize = Parameter.Find(_connection.Parameters, "readtablebuffer");
			// A missing readtablebuffer parameter keeps the 131072-byte default.
			if (blockSize != null)
			{
				// Convert.ToInt32 throws on text that is not a number, which aborts construction.
				int buffer = Convert.ToInt32(blockSize.Value);

				// Only 0 to 4 index the table; any other number keeps the default. For example 3
				// picks 512 and sets 512 * 1024 = 524288 bytes.
				if ((buffer >= 0) && (buffer <= 4))
				{
					int[] bufer = { 64, 128, 256, 512, 1024 };
					_blockSize = bufer[buffer] * 1024;
				}
			}

            //selection filter parameters
            foreach (IParameter p in selection.Parameters)
            {
                // Unknown parameter names fall through the switch and are ignored; for the string
                // cases a null ValueString keeps the current value.
                switch (p.Name)
                {
                    case "bstatfilter":
                        if (p.ValueString != null) _filter_BSTAT = p.ValueString;
                        break;

                    case "umskzfilter":
                        if (p.ValueString != null) _filter_UMSKZ = p.ValueString;
                        break;
                    case "gl.leadingledger":
                        if (p.ValueString != null) _leadingLedger = p.ValueString;
                        break;
                    case "gl.ledgerversion":
                        if (p.ValueString != null) _ledgerVersion = p.ValueString;
                        break;
                    case "chunkrowscount":
                        // Values below 1 become 1 and values above 20000000 become 20000000, so 0
                        // gives 1 and 50000000 gives 20000000. Convert.ToInt32 throws on
                        // non-numeric input.
                        _chunkRowsCount = Convert.ToInt32(p.Value);
                        if (_chunkRowsCount < 1) _chunkRowsCount = 1;
                        if (_chunkRowsCount > 20000000) _chunkRowsCount = 20000000;
                        break;
                    case "faglflexaoptions":
                        // Enum.Parse throws ArgumentException when the text names no member of
                        // SapTableApproachType, and the match is case-sensitive.
                        if (p.ValueString != null) _faglflexaQueryOptimisation = (Common.SapTableApproachType)Enum.Parse(typeof(Common.SapTableApproachType), p.ValueString);
                        break;
                    case "bkpfoptions":
                        if (p.ValueString != null) _bkpfQueryOptimisation = (Common.SapTableApproachType)Enum.Parse(typeof(Common.SapTableApproachType), p.ValueString);
                        break;
                    case "bsegoptions":
                        if (p.ValueString != null) _bsegQueryOptimisation = (Common.SapTableApproachType)Enum.Parse(typeof(Common.SapTableApproachType), p.ValueString);
                        break;
                    case "fullrangeinlogoptions":
                        // ToLower makes the comparison case-insensitive, so "YES" and "Yes" turn
                        // the option on and any other text turns it off.
                        if (p.ValueString != null) _showFullRangeInLog = p.ValueString.ToLower() == "yes";
                        break;
                    case "ishana":
                        if (p.ValueString != null) _isHana = p.ValueString.ToLower() == "yes";
                        break;
                }
            }

            // get sap setting and create local db and import data
            GetSAPSettings();
			// Runs after the parameter loop, so every value the loop sets is already in place when
			// these three calls run in this order.
			LocalDBCreate();
			LocalDBImport();
		}

		/// <summary>
		/// Yields one AccountPayable per financial year, creditor and clearance number for items
		/// dated on or before DateAPAR and not cleared by it. Because this is an iterator, the skip
		/// check, command creation and query run only on the first MoveNext, not when the method is
		/// called.
		/// </summary>
		public IEnumerable<AccountPayable> ReadAccountsPayable()
		{
			// A set AccountPayable bit in _failedEntities makes enumeration throw at once instead
			// of yielding anything.
			if ((_failedEntities & EntitySelectionFlags.AccountPayable) != 0)
			{
				throw new SAPException(
					string.Format(Properties.Resources.MSG_ENTITY_SKIPPED, EntitySelectionFlags.AccountPayable),
					new Exception(string.Format("{0} is skipped", EntitySelectionFlags.AccountPayable)),
					Properties.Resources.MSG_ID_SKIP_ENTITY);
			}

			// The escaped quotes make the result a quoted eight-digit literal such as 'yyyyMMdd'
			// to paste into the SQL. The date columns hold yyyyMMdd text, which ReadAccountPayable
			// parses that way, so string comparison orders them by date.
			var date = _selection.General.DateAPAR.ToString(@"\'yyyyMMdd\'");

			SQLiteCommand cmd;
			try
			{
				cmd = LocalDB.CreateCommand();
				// CommandTimeout is in seconds, so the query may run for up to 20 minutes.
				cmd.CommandTimeout = 1200;
				// InvoiceNo takes the first of AUGBL, REBZG and BELNR that is neither null, '0'
				// nor blank, so items group under their clearing document, else under REBZG, else
				// under themselves. Amounts with SHKZG 'H' are negated and nulls count as 0. The
				// WHERE keeps rows with a LIFNR, a BLDAT on or before the cutoff, and an AUGDT
				// that is all zeros or after the cutoff. HAVING drops groups whose DMBTR sum is 0;
				// items of 500 'H' and 200 'S' give -300 and stay.
				cmd.CommandText = @"SELECT    InvoiceNo  AS ClearenceNumber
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
                                    ,LIFNR      AS CreditorId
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
                                    FROM    
                                        ( SELECT LIFNR,MONAT,BLART,WAERS,BUDAT,BLDAT,CPUDT,XBLNR,
                                                     GJAHR,BELNR,HKONT,SGTXT,
                                                     COALESCE(DMBTR, 0) * (CASE SHKZG WHEN 'H' THEN -1 ELSE 1 END) AS DMBTR,
                                                     COALESCE(WRBTR, 0) * (CASE SHKZG WHEN 'H' THEN -1 ELSE 1 END) AS WRBTR,
                                                     COALESCE(MWSTS, 0) * (CASE SHKZG WHEN 'H' THEN -1 ELSE 1 END) AS MWSTS,
                                                     WRBTR,SHKZG,AUGBL,AUGDT,MWSKZ,WMWST,BSCHL,PSWSL,
                                                     XNEGP,UMSKZ,ZFBDT,ZBD1T,ZBD2T,ZBD3T,ZTERM,BUZEI
                                                     ,COALESCE(DMBTR, 0) * (CASE SHKZG WHEN 'H' THEN -1 ELSE 1 END) AS InvoiceAmount
                                                     ,(CASE WHEN BUZEI = '001' THEN 'I' ELSE 'P' END) AS TYPE
                                                     ,(CASE WHEN coalesce(AUGBL, '0') != '0' AND trim(AUGBL) != '' THEN AUGBL 
                                                            WHEN coalesce(REBZG, '0') != '0' AND trim(REBZG) != '' THEN REBZG
                                                            ELSE BELNR 
                                                       END) AS InvoiceNo
                                              FROM BSIK 
                                              UNION ALL 
                                              SELECT LIFNR,MONAT,BLART,WAERS,BUDAT,BLDAT,CPUDT,XBLNR,
                                                     GJAHR,BELNR,HKONT,SGTXT,
                                                     COALESCE(DMBTR, 0) * (CASE SHKZG WHEN 'H' THEN -1 ELSE 1 END) AS DMBTR,
                                                     COALESCE(WRBTR, 0) * (CASE SHKZG WHEN 'H' THEN -1 ELSE 1 END) AS WRBTR,
                                                     COALESCE(MWSTS, 0) * (CASE SHKZG WHEN 'H' THEN -1 ELSE 1 END) AS MWSTS,
                                                     WRBTR,SHKZG,AUGBL,AUGDT,MWSKZ,WMWST,BSCHL,PSWSL,
                                                     XNEGP,UMSKZ,ZFBDT,ZBD1T,ZBD2T,ZBD3T,ZTERM,BUZEI
                                                     ,0 AS InvoiceAmount
                                                     ,(CASE WHEN BUZEI = '001' THEN 'I' ELSE 'P' END) AS TYPE
                                                     ,(CASE WHEN coalesce(AUGBL, '0') != '0' AND trim(AUGBL) != '' THEN AUGBL 
                                                            WHEN coalesce(REBZG, '0') != '0' AND trim(REBZG) != '' THEN REBZG
                                                            ELSE BELNR 
                                                       END) AS InvoiceNo
                                              FROM BSAK
                                            ) AS BSXK 
                                    LEFT JOIN BKPF ON BKPF.GJAHR = BSXK.GJAHR AND BKPF.BELNR = BSXK.BELNR
                                   )
                            WHERE LIFNR <> '' 
                            AND   (AUGDT = '00000000' OR AUGDT > " + date + @")
                            AND (BLDAT <= " + date + @")
                            --GROUP BY GJAHR, BELNR, XBLNR
                            --GROUP BY GJAHR,LIFNR,AUGBL
                            GROUP BY FinancialYear,CreditorId,ClearenceNumber
                            HAVING Amount <> 0
                            ORDER BY ClearenceNumber
                          ";
			}
			catch (Exception ex)
			{
				// Create the command
				throw new SAPException(
					Properties.Resources.MSG_CREATE_COMMAND_ERROR,
					ex,
					Properties.Resources.MSG_ID_CREATE_COMMAND,
					_connection.ToString());
			}

			SQLiteDataReader rdr;
			try
			{
				// A failure here carries the full SQL text in the SAPException, while a
				// command-creation failure carries the connection instead.
				rdr = cmd.ExecuteReader();
			}
			catch (Exception ex)
			{
				// Execute the query and create the reader
				throw new SAPException(
					Properties.Resources.MSG_EXECUTE_READER_ERROR,
					ex,
					Properties.Resources.MSG_ID_EXECUTE_READER,
					cmd.CommandText);
			}

			// Process all item in the record-set
			while (rdr.Read())
			{
				AccountPayable ap;
				// An SAPException from the mapper passes through unchanged; any other error, such
				// as a date that does not parse, is wrapped with MSG_GET_FIELD_ERROR.
				try
				{
					ap = ReadAccountPayable(rdr);
				}
				catch (SAPException)
				{
					throw;
				}
				catch (Exception ex)
				{
					// Read the data
					throw new SAPException(
						Properties.Resources.MSG_GET_FIELD_ERROR,
						ex,
						Properties.Resources.MSG_ID_GET_FIELD,
						cmd.ToString());
				}

				// Each row is mapped and handed to the caller before the next one is read.
				yield return ap;
			}
            // Reached only after the last row has been read.
            rdr.Dispose();
            cmd.Dispose();
		}

		/// <summary>
		/// Maps one grouped row and negates both the local-currency and document-currency amounts,
		/// so a query sum of -300 becomes 300. TrimStart('0') turns 0000012345 into 12345, and it
		/// turns an all-zero number into an empty string.
		/// </summary>
		private static AccountPayable ReadAccountPayable(IDataRecord record)
		{
			AccountPayable ap = new AccountPayable();

            ap.CreditorID = Convert.ToString(record["CreditorId"]).TrimStart(new char[] { '0' });

			ap.InvoiceNumber = Convert.ToString(record["ClearenceNumber"]).TrimStart(new char[] { '0' });

			// ParseExact throws FormatException on anything but eight digits forming a real date,
			// for example 00000000; the caller wraps it.
			ap.InvoiceDate = DateTime.ParseExact(Convert.ToString(record["InvoiceDate"]), "yyyyMMdd", CultureInfo.InvariantCulture);

			ap.InvoiceDueDate = GetDueDate(record);

			// InvoiceAmount and Amount hold the same SUM(DMBTR), so InvoiceAmount and
			// InvoiceOpenAmount come out equal. The two currency amounts likewise match each
			// other.
			ap.InvoiceAmount = ParseAmount(record["InvoiceAmount"]) * -1;

			ap.InvoiceOpenAmount = ParseAmount(record["Amount"]) *  -1;

			ap.Description = Convert.ToString(record["Description"]);

			// Convert.ToInt32 parses numeric text such as '2023' or '03' and throws on anything
			// else.
			ap.FinancialYear = Convert.ToInt32(record["FinancialYear"]);

			ap.FinancialPeriod = Convert.ToInt32(record["FinancialPeriod"]);

			ap.CurrencyCode = Convert.ToString(record["CurrencyCode"]);

			ap.CurrencyInvoiceAmount = ParseAmount(record["InvoiceAmountCur"]) * -1;

			ap.CurrencyInvoiceOpenAmount = ParseAmount(record["AmountCur"]) * -1;

			ap.UserID = Convert.ToString(record["UserId"]);

			return ap;
		}

		/// <summary>
		/// Yields one CreditorEntry per BSIK or BSAK line item whose year and period fall in the
		/// selected range, ordered by document number. It does not check clearing status or
		/// document dates. Like ReadAccountsPayable it is an iterator, so the skip check runs only
		/// on first enumeration.
		/// </summary>
		public IEnumerable<CreditorEntry> ReadCreditorEntries()
		{
			if ((_failedEntities & EntitySelectionFlags.CreditorEntry) != 0)
			{
				throw new SAPException(
					string.Format(Properties.Resources.MSG_ENTITY_SKIPPED, EntitySelectionFlags.CreditorEntry),
					new Exception(string.Format("{0} is skipped", EntitySelectionFlags.CreditorEntry)),
					Properties.Resources.MSG_ID_SKIP_ENTITY);
			}

			// The range runs from the first year and period to the last year and period, so it
			// may span financial years.
			int year = _selection.General.YearPeriodFirst.Year;
			int yearTo = _selection.General.YearPeriodLast.Year;
			int periodFrom = _selection.General.YearPeriodFirst.Period;
			int periodTo = _selection.General.YearPeriodLast.Period;

			SQLiteCommand cmd;
			try
			{
				cmd = LocalDB.CreateCommand();
				// {0} and {1} in the text below are the first year and period, and {3} and {2} are
				// the last, which matches the argument order year, periodFrom, periodTo, yearTo.
				// GJAHR * 100 + MONAT turns a first of 2022/10 and a last of 2023/3 into the range
				// 202210 to 202303. Rows are not grouped, so each line item stays separate.
				cmd.CommandTimeout = 1200;
				// The four values are ints, so they go into the text as plain numbers. TYPE marks
				// any line item other than '001' as 'P', and an empty BUZEI counts as 'I'.
				// SecondType is 'P' when a document clears itself (AUGBL = BELNR), and ThirdType
				// is 'P' when REBZG holds anything other than a single space.
				cmd.CommandText = string.Format(@"SELECT    (AUGBL)                                                                 AS ClearenceNumber
                                    ,BELNR                                                                  AS InvoiceNumber
                                    ,(BLART)                                                                AS BLART
                                    ,GJAHR                                                                  AS FinancialYear
                                    ,(MONAT)                                                                AS FinancialPeriod
                                    ,(SGTXT)                                                                AS Description
                                    ,(BLDAT)                                                                AS InvoiceDate
                                    ,(BUDAT)                                                                AS BUDAT
                                    ,(CPUDT)                                                                AS EntryDate
                                    ,(USNAM)                                                                AS UserId
                                    ,(XBLNR)                                                                AS Reference
                                    ,(BSCHL)                                                                AS BSCHL
                                    ,LIFNR                                                                  AS CreditorId
                                    ,(DMBTR)                                                                AS Amount
                                    ,SHKZG
                                    ,(MWSTS)                                                                AS VatAmount
                                    ,(ZFBDT)                                                                AS DueDateBase
                                    ,(ZBD1T)                                                                AS DueDateDays1
                                    ,(ZBD2T)                                                                AS DueDateDays2
                                    ,(ZBD3T)                                                                AS DueDateDays3
                                    ,(ZTERM)                                                                AS ZTERM
                                    ,(TCODE)                                                                AS TCODE
                                    ,(TYPE)                                                                 AS Type
                                    ,(REBZG)                                                                AS InvoiceRefNumber
                                    , CASE WHEN AUGBL = BELNR                       THEN 'P' ELSE 'I' END   AS SecondType
                                    ,(CASE WHEN length(REBZG) > 0 AND REBZG != ' '  THEN 'P' ELSE 'I' END)  AS ThirdType
                            FROM 
                                   (SELECT  * 
                                    FROM    ( SELECT LIFNR,MONAT,BLART,WAERS,BUDAT,BLDAT,CPUDT,XBLNR,
                                                     GJAHR,BELNR,HKONT,SGTXT,
                                                    (CASE WHEN SHKZG = 'H' THEN COALESCE(DMBTR, 0) * -1 ELSE COALESCE(DMBTR, 0) END) AS DMBTR,
                                                    (CASE WHEN SHKZG = 'H' THEN COALESCE(MWSTS, 0) * -1 ELSE COALESCE(MWSTS, 0) END) AS MWSTS,
                                                     WRBTR,SHKZG,AUGBL,AUGDT,MWSKZ,WMWST,BSCHL,PSWSL,
                                                     XNEGP,UMSKZ,ZFBDT,ZBD1T,ZBD2T,ZBD3T,ZTERM,BUZEI,REBZG,
                                                    (CASE WHEN length(BUZEI) > 0 AND BUZEI != '001' THEN 'P' ELSE 'I' END) AS TYPE
                                              FROM 
                                                    BSIK 
                                              WHERE 
                                                    (GJAHR * 100 + MONAT) >= ({0} * 100 + {1})        AND 
                                                    (GJAHR * 100 + MONAT) <= ({3} * 100 + {2})
                        UNION ALL 
                                              SELECT LIFNR,MONAT,BLART,WAERS,BUDAT,BLDAT,CPUDT,XBLNR,
                                                     GJAHR,BELNR,HKONT,SGTXT,
                                                    (CASE WHEN SHKZG = 'H' THEN COALESCE(DMBTR, 0) * -1 ELSE COALESCE(DMBTR, 0) END) AS DMBTR,
                                                    (CASE WHEN SHKZG = 'H' THEN COALESCE(MWSTS, 0) * -1 ELSE COALESCE(MWSTS, 0) END) AS MWSTS,
                                                     WRBTR,SHKZG,AUGBL,AUGDT,MWSKZ,WMWST,BSCHL,PSWSL,
                                                     XNEGP,UMSKZ,ZFBDT,ZBD1T,ZBD2T,ZBD3T,ZTERM,BUZEI,REBZG,
                                                    (CASE WHEN length(BUZEI) > 0 AND BUZEI != '001' THEN 'P' ELSE 'I' END) AS TYPE
                                                FROM 
                                                    BSAK
                                                WHERE 
                                                    (GJAHR * 100 + MONAT) >= ({0} * 100 + {1})        AND 
                                                    (GJAHR * 100 + MONAT) <= ({3} * 100 + {2})
                                            ) AS BSXK 
                                    LEFT JOIN BKPF ON BKPF.GJAHR = BSXK.GJAHR AND BKPF.BELNR = BSXK.BELNR
                                   )
                        ORDER BY 
                            InvoiceNumber",
					year, periodFrom, periodTo, yearTo
				);
			}
			catch (Exception ex)
			{
				// Create the command
				throw new SAPException(
					Properties.Resources.MSG_CREATE_COMMAND_ERROR,
					ex,
					Properties.Resources.MSG_ID_CREATE_COMMAND,
					_connection.ToString());
			}

			SQLiteDataReader rdr;
			try
			{
				// A failure here reports the full SQL text, including the four range numbers
				// already formatted in.
				rdr = cmd.ExecuteReader();
			}
			catch (Exception ex)
			{
				// Execute the query and create the reader
				throw new SAPException(
					Properties.Resources.MSG_EXECUTE_READER_ERROR,
					ex,
					Properties.Resources.MSG_ID_EXECUTE_READER,
					cmd.CommandText);
			}

			// Process all item in the record-set
			while (rdr.Read())
			{
				CreditorEntry ce;
				try
				{
					ce = ReadCreditorEntry(rdr);
				}
				catch (SAPException)
				{
					throw;
				}
				catch (Exception ex)
				{
					// Read the data
					throw new SAPException(
						Properties.Resources.MSG_GET_FIELD_ERROR,
						ex,
						Properties.Resources.MSG_ID_GET_FIELD,
						cmd.ToString());
				}

				yield return ce;
			}
		}

		/// <summary>
		/// Maps one line item and keeps the query's sign, unlike ReadAccountPayable, which negates.
		/// Anything before the first selected period is placed into period 0 of the first year.
		/// </summary>
		private CreditorEntry ReadCreditorEntry(IDataRecord record)
		{
			CreditorEntry ce = new CreditorEntry();

            ce.CreditorID = Convert.ToString(record["CreditorId"]).TrimStart(new char[] { '0' });

            // int.Parse with InvariantCulture throws on empty or non-numeric text; the caller
            // wraps the error.
            int year = int.Parse(Convert.ToString(record["FinancialYear"]), CultureInfo.InvariantCulture);

            int period = int.Parse(Convert.ToString(record["FinancialPeriod"]), CultureInfo.InvariantCulture);

            // For example, with a first period of 2023/4, a row from 2023/2 or from 2022/12 gets
            // year 2023 and period 0, while a row from 2023/4 keeps its own values.
            if (year < _selection.General.YearPeriodFirst.Year || (year == _selection.General.YearPeriodFirst.Year && period < _selection.General.YearPeriodFirst.Period))
            {
                ce.FinancialYear = _selection.General.YearPeriodFirst.Year;
                ce.FinancialPeriod = 0; // openings only
            }
            else
            {
                ce.FinancialYear = year;
                ce.FinancialPeriod = period;
            }

			// Joins the document type and transaction code with a hyphen, so BLART X and TCODE Y
			// give "X-Y". A null TCODE from an unmatched BKPF row becomes an empty string, which
			// gives "X-".
			ce.JournalID = Convert.ToString(record["BLART"]) + "-" + Convert.ToString(record["TCODE"]);

			ce.UserID = Convert.ToString(record["UserId"]);

			ce.Reference = Convert.ToString(record["Reference"]);

			// An all-zero AUGBL trims to an empty string, which the branches below treat as no
			// clearance.
			string clearenceNumber = Convert.ToString(record["ClearenceNumber"]).TrimStart(new char[] { '0' });

			ce.InvoiceNumber = Convert.ToString(record["InvoiceNumber"]).TrimStart(new char[] { '0' });

			ce.Description = Convert.ToString(record["Description"]);

			ce.InvoiceDate = DateTime.ParseExact(Convert.ToString(record["InvoiceDate"]), "yyyyMMdd", CultureInfo.InvariantCulture);

			ce.DueDate = GetDueDate(record);

			// EntryDate comes from CPUDT and must parse as strictly as InvoiceDate.
			ce.EntryDate = DateTime.ParseExact(Convert.ToString(record["EntryDate"]), "yyyyMMdd", CultureInfo.InvariantCulture);

			ce.TotalAmount = ParseAmount(record["Amount"]);

			// ReductionAmount is always 0 here, so NettAmount is Amount minus VatAmount; -1190 and
			// -190 give -1000.
			ce.ReductionAmount = 0;

			ce.VatAmount = ParseAmount(record["VatAmount"]);

			ce.NettAmount = ce.TotalAmount - ce.VatAmount - ce.ReductionAmount;

			#region TYPE

			var type = Convert.ToString(record["Type"]);//first type

            var secondType = Convert.ToString(record["secondType"]);

            var thirdType = Convert.ToString(record["ThirdType"]);

            // A 'P' among any of the three flags wins, so line item 001 of a document that clears
            // itself still becomes a payment.
            if (secondType == "P" && type != secondType)
			{
				type = secondType;
			}

			if (thirdType == "P" && type != thirdType)
			{
				type = thirdType;
			}

			var refNo = Convert.ToString(record["InvoiceRefNumber"]).TrimStart(new char[] { '0' });

			// Keeps the trimmed BELNR before InvoiceNumber may be replaced, because the prefixes
			// below need it.
			var refNo2 = ce.InvoiceNumber;

			// Both branches apply the same rule; 'P' becomes ManualPayment and 'I' Invoice. A clearing
			// number wins over a reference number as InvoiceNumber. For example, BELNR 0000012345
			// with AUGBL 0000020001 gives InvoiceNumber "20001" and description "C12345 text".
			// With no AUGBL and REBZG 0000012000 it gives "12000" and "R12345 text". With both it
			// gives "20001" and "C12345 R12000 text".
			switch (type)
			{
				case "P":
					//---
					// Payment-Entry
					//---
					ce.Type = CreditorDebtorEntryType.ManualPayment;

                    if (!String.IsNullOrEmpty(clearenceNumber))
					{
                        // Description is rebuilt from the record each time rather than from
                        // ce.Description, so prefixes never stack when both checks apply.
                        ce.Description = "C" + refNo2 + " " + Convert.ToString(record["Description"]);
                        ce.InvoiceNumber = clearenceNumber; 
					}

					// When a clearance also exists, InvoiceNumber stays the clearance number and
					// only the description gains "R" plus the reference.
					if (!String.IsNullOrEmpty(refNo))
					{
						if (String.IsNullOrEmpty(clearenceNumber))
						{
							ce.Description = "R" + refNo2 + " " + Convert.ToString(record["Description"]);
                            ce.InvoiceNumber = refNo; 
						}
						else
						{
							ce.Description = "C" + refNo2 + " " + "R" + refNo + " " + Convert.ToString(record["Description"]);
						}

					}

                    break;

				case "I":
					//-----
					// INVOICE-Entry
					//-----
					ce.Type = CreditorDebtorEntryType.Invoice;
                    // Same rule as the payment branch, so 'I' and 'P' differ only in ce.Type.
                    if (!String.IsNullOrEmpty(clearenceNumber))
                    {
                        ce.Description = "C" + refNo2 + " " + Convert.ToString(record["Description"]);
                        ce.InvoiceNumber = clearenceNumber; 
                    }
                    if (!String.IsNullOrEmpty(refNo))
                    {
                        if (String.IsNullOrEmpty(clearenceNumber))
                        {
                            ce.Description = "R" + refNo2 + " " + Convert.ToString(record["Description"]);
                            ce.InvoiceNumber = refNo; 
                        }else
                        {
                            ce.Description = "C" + refNo2 + " " + "R" + refNo + " " + Convert.ToString(record["Description"]);
                        }
                        
                    }

                    break;
				// Covers any value other than 'P' and 'I'.
				default:
					ce.Type = CreditorDebtorEntryType.ManualPayment;
					break;
			}



			#endregion

			// The returned entry carries the chosen type, the possibly replaced InvoiceNumber and
			// the prefixed description.
			return ce;
		}
	}
}
