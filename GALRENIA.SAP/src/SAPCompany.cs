using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Data.Common;

using ERPConnect;
using ERPConnect.Utils;

using TALDAVIA.Base;
using TALDAVIA.Base.DynamicSQL;


namespace TALDAVIA.DC
{
    public class SAPCompany : Company
    {
        /// <summary>
        /// Read-only view in the same order as Dimension, offset by one because Dimension.Undefined
        /// has no name.
        /// </summary>
        public override IList<string> DimensionNames => _DimensionsNames.AsReadOnly();

        public string CountryCode { get; set; }
        public string LedgerType { get; set; }
        public string CurrencyCode { get; set; }
        public List<IPeriod> Period { get; private set; }
        public SAPPeriodInfo PeriodInfo { get; private set; }
        /// <summary>
        /// Fiscal year variant; filled only when the company is read from T001, otherwise it stays
        /// empty.
        /// </summary>
        public string PERIV { get; set; }  // fiscal year variant
        public int CurrentMaterialYear { get; set; }
        public int CurrentMaterialPeriod { get; set; }
        public string ValuationAreaType { get; set; }

        /// <summary>
        /// Order must match the Dimension enum, starting at CostCentre, and the
        /// _dimension_field_name array.
        /// </summary>
        private List<string> _DimensionsNames = new List<string>()
        {
            // SAP DIMENSIONS
            "CostCentre", "CostObject", "ProfitCentre",  "InternalOrder", "BusinessArea",
            "Plant", "WBSElement", "NetworkNumber", "CreditControlArea", "Company"
        };

        public SAPCompany(IConnection connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            _connection = connection;
            _id = string.Empty;
            _name = string.Empty;
            _location = string.Empty;
            this.Periods = new List<Period>();
            this.Period = new List<IPeriod>();
            this.PERIV = string.Empty;
            this.CountryCode = string.Empty;
            this.CurrencyCode = string.Empty;
            this.LedgerType = string.Empty;
            // -1 marks the material year and period as not set; SAPCompanyList sets real values
            // only when it builds companies from parameters.
            this.CurrentMaterialYear = -1;
            this.CurrentMaterialPeriod = -1;
            this.ValuationAreaType = string.Empty;
        }

        /// <summary>
        /// The returned reader is built from the selection alone; this company's own fields are not
        /// passed to it.
        /// </summary>
        public override ICompanyReader Import(ISelection selection, ImportProgressCallback progressCallback)
        {
            if (selection == null)
            {
                throw new ArgumentNullException("selection");
            }

            return new SAPCompanyReader(selection, progressCallback);
        }

        /*****************************************************************
         * dimensions on recent SAP tables
         *****************************************************************/

        public enum Dimension
        {
            Undefined       = 0,
            CostCentre      = Undefined + 1,
            CostObject      = CostCentre + 1,
            ProfitCentre    = CostObject + 1,
            InternalOrder   = ProfitCentre + 1,
            BusinessArea    = InternalOrder + 1,
            Plant           = BusinessArea + 1,
            WBSElement      = Plant + 1,
            NetworkNumber   = WBSElement + 1,
            CreditControlArea = NetworkNumber + 1,
            Company         = CreditControlArea + 1,
            MAX             = Company + 1,
        }

        /// <summary>
        /// Indexed by dimension value minus one: CostCentre (1) maps to element 0, "BSEG.KOSTL".
        /// </summary>
        public static readonly string[] _dimension_field_name = new string[]
        {
            "BSEG.KOSTL",
            "BSEG.KSTRG",
            "BSEG.PRCTR",
            "BSEG.AUFNR",
            "BSEG.GSBER",
            "BSEG.WERKS",
            "BSEG.PROJK",
            "BSEG.NPLNR",
            "BSEG.KKBER",
            "BSEG.BUKRS",
        };

        /*****************************************************************
         * dimensions on SAP tables
         *****************************************************************/

        // FI GL Table
        // 기본
        // BKPF BKPF BSEG 필드
        // BUKRS POSTING_KEY POSTING_KEY POSTING_KEY Document Type Reference 
        // GJAHR MONAT PERIOD BLART   BSTAT
        // 추가
        // VBUND TCODE AUFNR KKBER GSBER KUNNR LIFNR KOSTL  
        // KSTRG   KTPNR   NPLNR   BELNR   BUDAT   BLDAT   CHCAT  
        // AWKEY   DMBTR   WRBTR   BSCHL   XBLNR   LKORR   UMSKZ   GJ00D  
        // BTTYP   ZUONR   SGTXT   HKONT   PRCTR   ACTID   HRKFT   KSTAR   BUZEI   
        // BWKEY   WERKS   LIFNR   MATNR   MENGE   MENGE   EBELN
        // 상세
        // TCODE   VBUND   GSBER   KOSTL   KSTRG   LIFNR   KKBER   KUNNR   BSTAT   AUFNR   SGTXT   NPLNR   WERKS   PRCTR   UMSKZ   PROJK
        public static readonly string[] _glDetailUDFName = new string[]
        {
            /*  0 */ "<undefined>",
            /*  1 */ "SKB1.ALTKT", // Account Number of Account (Number > 10)
            /*  2 */ "BSEG.GSBER", // Business Area
            /*  3 */ "BSEG.KOSTL", // Cost Center
            /*  4 */ "BSEG.KSTRG", // Cost Object
            /*  5 */ "BSEG.LIFNR", // Vendor
            /*  6 */ "BSEG.KKBER", // Credit Control Area
            /*  7 */ "BSEG.KUNNR", // Customer
            /*  8 */ "BKPF.BSTAT", // Document Indicator
            /*  9 */ "BSEG.AUFNR", // Internal Order
            /* 10 */ "BSEG.SGTXT", // Item Text
            /* 11 */ "BSEG.NPLNR", // Network Number for Account Assignment (Network Number)
            /* 12 */ "BSEG.WERKS", // Plant
            /* 13 */ "BSEG.PRCTR", // Profit Center
            /* 14 */ "BSEG.UMSKZ", // Special G/L Indicator
            /* 15 */ "BKPF.TCODE", // Transaction Code
            /* 16 */ "BSEG.PROJK", // Work Breakdown Structure Element (WBS Element)
        };



        // BKPF BSAK BSEG 필드
        // BUKRS GJAHR XBLNR VBELN EBELN SGTXT AUGDT AUGBL MONAT ACTID WRBTR
        // MWSTS WERKS BVTYP GSBER BLART BTTYP BUDAT BLDAT HKONT KSTAR UZAWE
        // MWSKZ LIFNR PRCTR KOSTL KSTRG NPLNR BUZEI EABNR SPGRC DIFF_SYMB
        // WAERS WT_WITHCD ZTERM   AUFNR   XREF1_HD   XREF2_HD
        public static readonly string[] _apDetailUDFName = new string[]
        {
            /*  0 */ "<undefined>",
            /*  1 */ "BSXK.GSBER", // Business Area
            /*  2 */ "BSXK.AUGDT", // Clearing Date
            /*  3 */ "BSXK.AUGBL", // Document Number of the Clearing Document
            /*  4 */ "BSXK.SGTXT", // Item Text
            /*  5 */ "BSXK.BLDAT", // Document Date in Document
            /*  6 */ "BSXK.BSTAT", // Document Indicator
            /*  7 */ "BSXK.BLART", // Document Type
            /*  8 */ "BSXK.MONAT", // Fiscal Period (See also BSEG-VMONT)
            /*  9 */ "BSXK.GJAHR", // Fiscal Year
            /* 10 */ "BSXK.HKONT", // G/L Account
            /* 11 */ "BSXK.AUFNR", // Internal Order
            /* 12 */ "BSXK.BSCHL", // Posting Key
            /* 13 */ "BSXK.XBLNR", // Reference
            /* 14 */ "BSXK.UMSKZ", // Special G/L Indicator
            /* 15 */ "BSXK.MWSTS", // Tax Amount
            /* 16 */ "BSXK.MWSKZ", // Tax Code
            /* 17 */ "BSXK.ZTERM", // Terms of Payment Key
        };
        public static readonly string[] _apMasterUDFName = new string[]
        {
            /*  0 */ "<undefined>",
            /*  1 */ "LFB1.ZSABE", // Clerk at Vendor
            /*  2 */ "LFA1.MCOD1", // Sort Field to Search Vendor Master
            /*  3 */ "LFA1.TELFX", // Fax Number
            /*  4 */ "LFA1.TELF1", // First telephone number
            /*  5 */ "LFA1.LFURL", // Vendors home page
            /*  6 */ "LFA1.STCEG", // VAT Registration Number
        };

        // BKPF BSID BSEG 필드
        // BUKRS GJAHR XBLNR VBELN EBELN SGTXT AUGDT AUGBL MONAT ACTID WRBTR
        // MWSTS WERKS BVTYP GSBAR BLART BTTYP BUDAT BLDAT HKONT KSTAR UZAWE
        // MWSKZ KUNNR PRCTR KOSTL KSTRG NPLNR BUZEI DIFF_SYMB WAERS
        // WT_WITHCD ZTERM   AUFNR   XREF1_HDXREF2_HD
        public static readonly string[] _arDetailUDFName = new string[]
        {
            /*  0 */ "<undefined>",
            /*  1 */ "BSXD.GSBER", // Business Area
            /*  2 */ "BSXD.AUGDT", // Clearing Date
            /*  3 */ "BSXD.AUGBL", // Document Number of the Clearing Document
            /*  4 */ "BSXD.SGTXT", // Item Text
            /*  5 */ "BSXD.BLDAT", // Document Date in Document
            /*  6 */ "BSXD.BSTAT", // Document Indicator
            /*  7 */ "BSXD.BLART", // Document Type
            /*  8 */ "BSXD.MONAT", // Fiscal Period (See also BSEG-VMONT)
            /*  9 */ "BSXD.GJAHR", // Fiscal Year
            /* 10 */ "BSXD.HKONT", // G/L Account
            /* 11 */ "BSXD.AUFNR", // Internal Order
            /* 12 */ "BSXD.BSCHL", // Posting Key
            /* 13 */ "BSXD.XBLNR", // Reference
            /* 14 */ "BSXD.UMSKZ", // Special G/L Indicator
            /* 15 */ "BSXD.MWSTS", // Tax Amount
            /* 16 */ "BSXD.MWSKZ", // Tax Code
            /* 17 */ "BSXD.ZTERM", // Terms of Payment Key
        };

        public static readonly string[] _arMasterUDFName = new string[]
        {
            /*  0 */ "<undefined>",
            /*  1 */ "KNB1.ZSABE", // Clerk at Customer
            /*  2 */ "KNA1.MCOD1", // Sort Field to Search Client Master
            /*  3 */ "KNA1.TELFX", // Fax Number
            /*  4 */ "KNA1.TELF1", // First telephone number
            /*  5 */ "KNA1.KNURL", // Clients home page
            /*  6 */ "KNA1.STCEG", // VAT Registration Number
        };



        // MM IV Table
        public static readonly string[] _IVM_DimensionFieldName = new string[]
        {
            /*  0 */ "<undefined>",
            /*  1 */ "MARA.MEINS",
            /*  2 */ "MARA.MATNR",
            /*  3 */ "MARA.MTART",
            /*  4 */ "MBEWX.VPRSV",
            /*  5 */ "MBEWX.PEINH",
        };

        
        public static readonly string[] _IV_DimensionFieldName = new string[]
        {
            /*  0 */ "<undefined>",
            /*  1 */ "MARA.MEINS",
            /*  2 */ "MARA.MATNR",
            /*  3 */ "MARA.MTART",
        };

        /// <summary>
        /// Indexes outside 1 to Length - 1, including 0, return the SQL literal '' so the caller
        /// still gets a usable column expression.
        /// </summary>
        public static string GetDetailUDFNameAP(int index)
        {
            if (index <= 0 || index >= SAPCompany._apDetailUDFName.Length) { return "''"; }

            return SAPCompany._apDetailUDFName[index];
        }

        public static string GetDetailUDFNameAR(int index)
        {
            if (index <= 0 || index >= SAPCompany._arDetailUDFName.Length) { return "''"; }

            return SAPCompany._arDetailUDFName[index];
        }

        /// <summary>
        /// Same bounds as the AP lookup: an index of 17 or more, or 0 or less, returns ''.
        /// </summary>
        public static string GetDetailUDFNameGL(int index)
        {
            if (index <= 0 || index >= SAPCompany._glDetailUDFName.Length) { return "''"; }

            return SAPCompany._glDetailUDFName[index];
        }

        public static string GetMasterUDFNameAP(int index)
        {
            if (index <= 0 || index >= SAPCompany._apMasterUDFName.Length) { return "''"; }

            return SAPCompany._apMasterUDFName[index];
        }

        public static string GetMasterUDFNameAR(int index)
        {
            if (index <= 0 || index >= SAPCompany._arMasterUDFName.Length) { return "''"; }

            return SAPCompany._arMasterUDFName[index];
        }

        /// <summary>
        /// The IV table has three fields, so only indexes 1 to 3 return a field name.
        /// </summary>
        public static string GetUDFNameIV(int index)
        {
            if (index <= 0 || index >= SAPCompany._IV_DimensionFieldName.Length) { return "''"; }

            return SAPCompany._IV_DimensionFieldName[index];
        }

        /// <summary>
        /// Like the IV lookup but with two extra valuation fields, so indexes 1 to 5 are valid.
        /// </summary>
        public static string GetUDFNameIVM(int index)
        {
            if (index <= 0 || index >= SAPCompany._IVM_DimensionFieldName.Length) { return "''"; }

            return SAPCompany._IVM_DimensionFieldName[index];
        }
    }
}
