/*
 * Builds the parameter list that the SAP connectors expose, and holds the connector-wide
 * configuration and chunk-size limits. ConnectorParameters is an iterator, so parameters are
 * created only when the result is enumerated, and the year-based defaults are taken from the clock
 * at that point. The valid year range is fixed once, by the static constructor. The newGL flag
 * adds the ledger selection and the FAGLFLEXA option and relabels the BSEG option; the other
 * parameters are the same for both connector variants. Option parameters get their choices from
 * string arrays set up in the static constructor.
 */
using System;
using System.Collections.Generic;
using TALDAVIA.Base;

namespace TALDAVIA.DC
{
    public class Common
    {
        // Connector configuration, read from file.
        internal static ConnectorConfiguration Configuration = ConnectorConfiguration.Empty;

        /// <summary>
        /// Bounds and default for the chunkrowscount parameter; the default equals the maximum, so
        /// a chunk may hold up to twenty million rows unless a smaller value is set.
        /// </summary>
        public const int ChunkRowsCountMin = 1000;
        public const int ChunkRowsCountMax = 20000000;
        public const int ChunkRowsCountDef = 20000000;

        /// <summary>
        /// Members line up with positions in the FAGLFLEXA option list (None 0, PrimaryKey 1, Index
        /// 2); the BKPF and BSEG lists hold only the first two.
        /// </summary>
        public enum SapTableApproachType
        {
            None = 0,
            PrimaryKey,
            Index
        }

        /// <summary>
        /// Choice lists for the Option-type parameters; each call wraps them in a new List, so
        /// changing a parameter's list leaves these arrays unchanged.
        /// </summary>
        private static readonly string[] _bufferSize;
        private static readonly string[] _faglflexaOptions;
        private static readonly string[] _bkpfOptions;
        private static readonly string[] _bsegOptions;
        private static readonly string[] _fullRangeInLogOptions;
        private static readonly string[] _isHana;
        /// <summary>
        /// Year bounds for the yearfirst parameter, fixed at type initialisation; a process that
        /// keeps running past a year end keeps the old range.
        /// </summary>
        protected static int MinYear;
        protected static int MaxYear;

        static Common()
        {
            _bufferSize = new string[] { "64K", "128K", "256K", "512K", "1024K" };
            _faglflexaOptions = new string[] { "None", "PrimaryKey", "Index" };
            _bkpfOptions = new string[] { "None", "PrimaryKey" };
            _bsegOptions = new string[] { "None", "PrimaryKey" };
            _fullRangeInLogOptions = new string[] { "Yes", "No" };
            _isHana = new string[] { "Yes", "No" };
            
            // Each bound is taken from a fresh read of the current date: for current year Y,
            // MinYear is Y-20 and MaxYear is Y+5.
            var dt = DateTime.Now;
          
            dt = dt.AddYears(-20);
            MinYear = dt.Year;
             
            dt = DateTime.Now;
            dt = dt.AddYears(5);
            MaxYear = dt.Year;
        }

        public static IEnumerable<IParameter> ConnectorParameters(bool newGL)
        {
            // Defaults target the previous year: for current year Y, yearfirst defaults to Y-1,
            // the AP/AR reference date to the last day of Y-1 and the opening balance date to its
            // first day.
            int year = global::System.DateTime.Now.Year - 1;
            var yearDate = new global::System.DateTime(year, 1, 1);

            #region Connection

            yield return new Parameter { Name = "server", Value = string.Empty, Scope = ParameterScope.Session, Type = ParameterType.String, Default = "EN", DisplayName = "Application server", Description = "Specify the DNS host name or IP number of the SAP server.", Group = "Connection" };
            yield return new Parameter { Name = "router", Value = string.Empty, Scope = ParameterScope.Session, Type = ParameterType.String, Optional = true, DisplayName = "SAP router string", Description = "Specify a SAP router string in the form /H/.../H/ if necessary.", Group = "Connection" };
            // The number default takes a value, a lower bound and an upper bound, in the same
            // order as the chunk and year parameters, so the system number may be anything from 0
            // up to int.MaxValue.
            yield return new Parameter { Name = "system", Value = 0, Scope = ParameterScope.Session, Type = ParameterType.Number, Optional = true, Default = new ParameterNumberDefault(0, 0, int.MaxValue), DisplayName = "System number", Description = "Specify the SAP system number.", Group = "Connection" };
            yield return new Parameter { Name = "username", Value = string.Empty, Scope = ParameterScope.Session, Type = ParameterType.String, Default = "apps", DisplayName = "Username", Description = "Specify the username that is used for authorization.", Group = "Connection" };
            yield return new Parameter { Name = "password", Value = string.Empty, Scope = ParameterScope.Session, Type = ParameterType.Password, Default = "<password>", DisplayName = "Password", Description = "Specify the password that is used for authorization.", Group = "Connection" };
            yield return new Parameter { Name = "language", Scope = ParameterScope.Session, Type = ParameterType.String, DisplayName = "Language", Description = "Specify the language that is used for logging in.", Group = "Connection" };
            yield return new Parameter { Name = "client", Value = 800, Scope = ParameterScope.Session, Type = ParameterType.Number, Default = new ParameterNumberDefault(800, 0, int.MaxValue), DisplayName = "Client (mandant)", Description = "Specify the client (mandant) number.", Group = "Connection" };
            yield return new Parameter { Name = "advancedOptions", Value = false, Scope = ParameterScope.Session, Type = ParameterType.Boolean, Default = false, Optional = false, DisplayName = "Advanced options", Description = "Specify the use of advanced options", Group = "Connection" };
            #endregion //Connection
            #region Selection

            // SAPConnector.Select falls back to separate company_* parameters when this list
            // parameter is empty.
            yield return new SAPCompanyList { Name = "company", Scope = ParameterScope.Selection, Type = ParameterType.CompanyList, DisplayName = "Company", Description = "List of SAP companies", Group = "Company" };

            // Only the new-GL variant asks for a leading ledger.
            if (newGL)
            {
                yield return new SAPLeadingLedgerList { Name = "gl.leadingledger", Scope = ParameterScope.Selection, Type = ParameterType.SAPLeadingLedgerList, DisplayName = "Ledger selection", Description = "Specify the leading ledger code to extract.", Group = "Ledger Selection (GL)" };
            }

            yield return new Parameter { Name = "Entities", Scope = ParameterScope.Selection, Type = ParameterType.EntitySelection };

            yield return new Parameter { Name = "yearfirst", Value = year, Scope = ParameterScope.Selection, Type = ParameterType.Number, Default = new ParameterNumberDefault(year, MinYear, MaxYear), Optional = false, DisplayName = "Financial year", Group = "Date selection" };
            // Periods here span 0 to 54 by default; the 1 to 16 check in SAPConnector.Validate
            // applies only to the differently named gl.* and inv.stock.* parameters.
            yield return new Parameter { Name = "periodfirst", Value = 0, Scope = ParameterScope.Selection, Type = ParameterType.Number, Default = new ParameterNumberDefault(0, 0, 54), Optional = false, DisplayName = "First period", Group = "Date selection" };
            yield return new Parameter { Name = "periodlast", Value = 54, Scope = ParameterScope.Selection, Type = ParameterType.Number, Default = new ParameterNumberDefault(54, 0, 54), Optional = false, DisplayName = "Last period", Group = "Date selection" };

            // December always has 31 days, so this is the last day of the default year.
            yearDate = new global::System.DateTime(year, 12, global::System.DateTime.DaysInMonth(year, 12));
            yield return new Parameter { Name = "dateapar", Value = yearDate, Scope = ParameterScope.Selection, Type = ParameterType.Date, Default = yearDate, Optional = false, DisplayName = "Reference date AP/AR", Description = "Reference date for Accounts Payable and Accounts Receivable", Group = "Date selection" };

            yearDate = new global::System.DateTime(year, 1, 1);
            yield return new Parameter { Name = "dateopenbal", Value =yearDate, Scope = ParameterScope.Selection, Type = ParameterType.Date, Default = yearDate, Optional = false, DisplayName = "Opening balance date", Description = "Date assigned to opening balance entries", Group = "Date selection" };

            // Both filters are comma-separated single-letter codes and are optional, so they may
            // be cleared.
            yield return new Parameter { Name = "bstatfilter", Value = "A,B,D,M,S,V,W,Z", Scope = ParameterScope.Selection, Type = ParameterType.String, Optional = true, DisplayName = "Document status (BKPF.BSTAT)", Group = "Filter" };
            yield return new Parameter { Name = "umskzfilter", Value = "F,P,R", Scope = ParameterScope.Selection, Type = ParameterType.String, Optional = true, DisplayName = "Special G/L indicator (BSEG.UMSKZ)", Group = "Filter" };

            #endregion //Selection
            #region Advanced

            // Value 1 is the position of 128K in the zero-based buffer list.
            yield return new Parameter { Name = "readtablebuffer", Value = 1, Scope = ParameterScope.Session, Type = ParameterType.Option, Default = new List<string>(_bufferSize), DisplayName = "RFC_READ_TABLE buffer", Description = "Specify a buffer size depending on the amount of internal memory.", Group = "Advanced options" };
            yield return new Parameter { Name = "chunkrowscount", Value = ChunkRowsCountDef, Scope = ParameterScope.Session, Type = ParameterType.Number, DisplayName = "Chunk rows count", Description = "Specify the max number of rows in a chunk.", Group = "Advanced options", Default = new ParameterNumberDefault(ChunkRowsCountDef, ChunkRowsCountMin, ChunkRowsCountMax) };


            if (newGL)
            {
                // Value 2 is the position of Index in the FAGLFLEXA list; BKPF and BSEG below use
                // position 1, PrimaryKey.
                yield return new Parameter { Name = "faglflexaoptions", Value = 2, Scope = ParameterScope.Selection, Type = ParameterType.Option, Default = new List<string>(_faglflexaOptions), DisplayName = "FAGLFLEXA query optimisation", Description = "Specify a query optimisation option for the FAGLFLEXA table.", Group = "Advanced options" };
            }

            yield return new Parameter { Name = "bkpfoptions", Value = 1, Scope = ParameterScope.Selection, Type = ParameterType.Option, Default = new List<string>(_bkpfOptions), DisplayName = "BKPF query optimisation", Description = "Specify a query optimisation option for the BKPF table.", Group = "Advanced options" };
            {
                // The braces scope these label variables. Under new GL the label also covers the
                // BSEG_ADD table, while the parameter name stays bsegoptions.
                string name = "BSEG query optimisation";
                string desc = "Specify a query optimisation option for the BSEG table.";

                if (newGL)
                {
                    name = "BSEG(_ADD) query optimisation";
                    desc = "Specify a query optimisation option for the BSEG(_ADD) tables.";
                }

                yield return new Parameter { Name = "bsegoptions", Value = 1, Scope = ParameterScope.Selection, Type = ParameterType.Option, Default = new List<string>(_bsegOptions), DisplayName = name, Description = desc, Group = "Advanced options" };
            }

            // Value 1 is the position of No in both yes/no lists, so full ranges in the log and
            // Hana extraction are off by default.
            yield return new Parameter { Name = "fullrangeinlogoptions", Value = 1, Scope = ParameterScope.Selection, Type = ParameterType.Option, Default = new List<string>(_fullRangeInLogOptions), DisplayName = "Full ranges in log", Description = "Specify how to show/log the document number ranges.", Group = "Advanced options" };
            yield return new Parameter { Name = "ishana", Value = 1, Scope = ParameterScope.Selection, Type = ParameterType.Option, Default = new List<string>(_isHana), DisplayName = "Sap Hana extraction", Description = "Specify if Hana extraction.", Group = "Advanced options" };

            #endregion //Advanced
        }
    }
}
