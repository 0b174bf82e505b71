/*
 * Builds the import selection from named parameters: every parameter is kept in a case-insensitive
 * store, and Selection-scoped ones are also routed to per-area objects that hold typed values.
 * Selection.SetParameter routes by the name's prefix before the first dot ("gl", "ap", "ar"). A
 * name without a prefix is routed by the full name to the general selection, the AP and AR check
 * dates, or the company. The general selection keeps first and last year/period pairs, dates and
 * ten dimension fields. The GL selection keeps first and last date-or-period markers and
 * user-defined fields, all matched by name suffix. Routing compares exact lower-case names, and
 * after routing Selection attaches itself as the parameter's update callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Root of the selection tree; each per-area object is created once with the selection and
    /// never replaced, so references taken from its properties stay valid.
    /// </summary>
    public class Selection : ISelection, IEmpty
    {
        /// <summary>
        /// Case-insensitive, so "DateFirst" and "datefirst" share one slot and the later one wins,
        /// even though the routing below only recognises the lower-case spelling.
        /// </summary>
        private readonly Dictionary<string, IParameter> _parameters = new Dictionary<string, IParameter>(StringComparer.OrdinalIgnoreCase);
        private readonly ISelectionGeneral _selectionGeneral = new SelectionGeneral();
        private readonly ISelectionGL _selectionGL = new SelectionGL();
        private readonly ISelectionAP _selectionAP = new SelectionAP();
        private readonly ISelectionAR _selectionAR = new SelectionAR();
        private readonly ISelectionC _selectionC = new SelectionC();
        private readonly ISelectionCE _selectionCE = new SelectionCE();
        private readonly ISelectionD _selectionD = new SelectionD();
        private readonly ISelectionDE _selectionDE = new SelectionDE();
        private readonly ISelectionLA _selectionLA = new SelectionLA();
        private readonly ISelectionJ _selectionJ = new SelectionJ();
        private readonly ISelectionJE _selectionJE = new SelectionJE();
        private readonly ISelectionJD _selectionJD = new SelectionJD();
        private readonly ISelectionTC _selectionTC = new SelectionTC();
        private readonly ISelectionUN _selectionUN = new SelectionUN();
        private readonly ISelectionUG _selectionUG = new SelectionUG();
        private readonly ISelectionP _selectionP = new SelectionP();

        /// <summary>
        /// Shared sentinel compared by reference; a freshly constructed Selection with no
        /// parameters is still not IsEmpty.
        /// </summary>
        public static readonly Selection Empty = new Selection();

        public bool IsEmpty
        {
            get { return this == Empty; }
        }

        /// <summary>
        /// Assigned by a "company" parameter; the datefirst, datelast, yearfirst and yearlast cases
        /// read it, so it must be set before those parameters to affect them.
        /// </summary>
        public ICompany Company { get; set; }

        public EntitySelectionFlags Entities { get; set; }

        public IEnumerable<IParameter> Parameters
        {
            get { return _parameters.Values; }
        }

        public ISelectionGeneral General
        {
            get { return _selectionGeneral; }
        }

        public ISelectionGL GeneralLedger
        {
            get { return _selectionGL; }
        }

        public ISelectionAP AccountsPayable
        {
            get { return _selectionAP; }
        }

        public ISelectionAR AccountsReceivable
        {
            get { return _selectionAR; }
        }

        public ISelectionC Creditors
        {
            get { return _selectionC; }
        }

        public ISelectionCE CreditorEntries
        {
            get { return _selectionCE; }
        }

        public ISelectionD Debtors
        {
            get { return _selectionD; }
        }

        public ISelectionDE DebtorEntries
        {
            get { return _selectionDE; }
        }

        public ISelectionLA LedgerAccounts
        {
            get { return _selectionLA; }
        }

        public ISelectionJ Journals
        {
            get { return _selectionJ; }
        }

        public ISelectionJE JournalEntries
        {
            get { return _selectionJE; }
        }

        public ISelectionJD JournalEntryDimensions
        {
            get { return _selectionJD; }
        }

        public ISelectionTC TaxCodes
        {
            get { return _selectionTC; }
        }

        public ISelectionUN UserNames
        {
            get { return _selectionUN; }
        }

        public ISelectionUG UserGroupNames
        {
            get { return _selectionUG; }
        }

        public ISelectionP Periods
        {
            get { return _selectionP; }
        }

        /// <summary>
        /// Stores the parameter first and then, only for Selection scope, dispatches it to the area
        /// that uses its value. Finally it hooks this method as the parameter's update callback. A
        /// null parameter throws before anything is stored.
        /// </summary>
        public void SetParameter(IParameter parameter)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }

            // Stored regardless of scope, so Parameters lists every parameter ever passed in, with
            // one entry per case-insensitive name.
            _parameters[parameter.Name] = parameter;

            if (parameter.Scope == ParameterScope.Selection)
            {
                // Example: "gl.detail.udf1" has its dot at index 2, giving module "gl"; "company"
                // has no dot (-1) and a name like ".x" has it at 0, and both give an empty module.
                int indexOf = parameter.Name.IndexOf('.');

                string module = indexOf <= 0 ? string.Empty : parameter.Name.Substring(0, indexOf);

                // The module comparison is exact and case-sensitive, so "GL.datefirst" falls
                // through to the unprefixed switch below and matches none of its cases.
                if (module == "gl")
                {
                    GeneralLedger.SetParameter(parameter);

                    // Only for backwards compatability - GL.Detail.UDF1/2
                    if (parameter.Name.ToLowerInvariant() == "gl.detail.udf1")
                    {
                        General.SetParameter(parameter);
                    }
                    if (parameter.Name.ToLowerInvariant() == "gl.detail.udf2")
                    {
                        General.SetParameter(parameter);
                    }
                }
                else if (module == "ap")
                {
                    AccountsPayable.SetParameter(parameter);
                }
                else if (module == "ar")
                {
                    AccountsReceivable.SetParameter(parameter);
                }
                else
                {// No sub module was found
                    // Unprefixed names not listed below are stored in the dictionary but reach no
                    // sub-selection.
                    switch (parameter.Name)
                    {
                        case "company":
                            // ICompany is tested first, so a value implementing both interfaces is
                            // used directly; a value implementing neither leaves Company
                            // unchanged.
                            if (parameter.Value is ICompany)
                            {
                                Company = parameter.Value as ICompany;
                            }
                            else if (parameter.Value is ICompanyProxy)
                            {
                                Company = (parameter.Value as ICompanyProxy).ToCompany();
                            }
                            break;

                        // The one check date feeds both AP and AR; there is no prefixed form that
                        // sets only one of them.
                        case "checkdate":
                            AccountsPayable.SetParameter(parameter);
                            AccountsReceivable.SetParameter(parameter);
                            break;

                        // When the company has a financial-year start, the parameter's own value
                        // is overwritten before General sees it. For example, a start of
                        // 2023-07-01 turns an input of 2023-01-01 into 2023-07-01. The cast
                        // requires a boxed DateTime, but only when that comparison is reached.
                        case "datefirst":
                            if (this.Company != null)
                            {
                                if (this.Company.FinancialYearStartDate != DateTime.MinValue)
                                    if (this.Company.FinancialYearStartDate != (DateTime)parameter.Value)
                                    {
                                        parameter.Value = this.Company.FinancialYearStartDate;
                                    }
                            }
                            General.SetParameter(parameter);
                            break;

                        // Mirrors datefirst with the financial-year end: with an end of
                        // 2024-06-30, any other date is replaced by 2024-06-30 before General
                        // stores it.
                        case "datelast":
                            if (this.Company != null)
                            {
                                if (this.Company.FinancialYearEndDate != DateTime.MinValue)
                                    if (this.Company.FinancialYearEndDate != (DateTime)parameter.Value)
                                    {
                                        parameter.Value = this.Company.FinancialYearEndDate;
                                    }
                            }
                            General.SetParameter(parameter);
                            break;

                        // The replacement is the calendar year of the financial-year start.
                        // Example: a start of 2023-07-01 turns any input other than 2023 into 2023.
                        case "yearfirst":
                            if (this.Company != null)
                            {
                                if (this.Company.FinancialYearStartDate != DateTime.MinValue)
                                    if (this.Company.FinancialYearStartDate.Year != Convert.ToInt32(parameter.Value))
                                        parameter.Value = this.Company.FinancialYearStartDate.Year;
                            }
                            General.SetParameter(parameter);
                            break;

                        // Uses the calendar year of the financial-year end. For example, an end of
                        // 2024-06-30 turns any other year into 2024. Convert.ToInt32 accepts
                        // numeric strings as well as numbers.
                        case "yearlast":
                            if (this.Company != null)
                            {
                                if (this.Company.FinancialYearEndDate != DateTime.MinValue)
                                    if (this.Company.FinancialYearEndDate.Year != Convert.ToInt32(parameter.Value))
                                        parameter.Value = this.Company.FinancialYearEndDate.Year;
                            }
                            General.SetParameter(parameter);
                            break;

                        // Passed to General unchanged; General itself ignores dypoperator, openbal
                        // and useyearperiod.
                        case "periodfirst":
                        case "periodlast":
                        case "usedate":
                        case "dateapar":
                        case "dateopenbal":
                        case "dypoperator":
                        case "openbal":
                        case "useyearperiod":
                        case "dimension1":
                        case "dimension2":
                        case "dimension3":
                        case "dimension4":
                        case "dimension5":
                        case "dimension6":
                        case "dimension7":
                        case "dimension8":
                        case "dimension9":
                        case "dimension10":
                            General.SetParameter(parameter);
                            break;
                    }
                }

                // Attached only for Selection-scoped parameters and only when no callback exists
                // yet, so a parameter keeps the first callback it was given.
                if (parameter.OnUpdate == null)
                {
                    parameter.OnUpdate = new ParameterUpdate(SetParameter);
                }
            }
        }

        /// <summary>
        /// Applies parameters in the given order, so a "company" parameter must come before the
        /// date and year parameters it should override. A null element throws after the earlier
        /// ones are already applied.
        /// </summary>
        public void SetParameters(IEnumerable<IParameter> parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            foreach (IParameter parameter in parameters)
            {
                SetParameter(parameter);
            }
        }

        /// <summary>
        /// Returns a new Metadata over this selection on every call.
        /// </summary>
        public IMetadata GetMetadata()
        {
            return new Metadata(this);
        }
    }

    /// <summary>
    /// Holds the overall import range as first and last year/period pairs or dates, plus the checks
    /// dates and dimension choices.
    /// </summary>
    public class SelectionGeneral : ISelectionGeneral
    {
        /// <summary>
        /// Both pairs start as the shared YearPeriod.Empty; SetParameter swaps in a fresh instance
        /// before changing Year or Period, so the shared sentinel is not modified through these
        /// fields.
        /// </summary>
        private YearPeriod _yearPeriodFirst = YearPeriod.Empty;
        private YearPeriod _yearPeriodLast = YearPeriod.Empty;
        private readonly ISelectionDIM _dimensionDIM = new SelectionDIM();

        public YearPeriod YearPeriodFirst
        {
            get { return _yearPeriodFirst; }
            set { _yearPeriodFirst = value; }
        }

        public YearPeriod YearPeriodLast
        {
            get { return _yearPeriodLast; }
            set { _yearPeriodLast = value; }
        }

        /// <summary>
        /// Gets or sets whether Periods or DateFirst/DateLast should be selected when importing data
        /// </summary>
        public bool UseDate{get;set;}

        public DateTime DateFirst{get;set;}

        public DateTime DateLast{get;set;}

        /// <summary>
        /// When the first selected period is the opening period, import the opening balance amounts
        /// </summary>
        public bool ImportOpeningBalance
        {
            get
            {
                if (YearPeriodFirst.Period != 0)
                    return false;
                return true;
            }
            set
            {
            }
        }

        /// <summary>
        /// Set by the "dateapar" parameter through a direct cast, so the value must be a boxed
        /// DateTime.
        /// </summary>
        public DateTime DateAPAR { get; set; } // Check date set in ranges

        public DateTime DateOpeningBalance { get; set; } // Check date set in ranges

        public ISelectionDIM DimensionDIM
        {
            get { return _dimensionDIM; }
        }

        /// <summary>
        /// Returns the first period only for the first year and 0 for every other year. With a
        /// first of 2023/4, year 2023 gives 4 and year 2024 gives 0.
        /// </summary>
        public int FirstPeriodInYear(int aYear)
        {
            if (aYear != YearPeriodFirst.Year)
            {
                return 0;
            }

            return YearPeriodFirst.Period;
        }

        public int FirstYear()
        {
            return YearPeriodFirst.Year;
        }

        /// <summary>
        /// Returns the last period only for the last year and 999 for every other year. With a last
        /// of 2024/6, year 2024 gives 6 and year 2023 gives 999.
        /// </summary>
        public int LastPeriodInYear(int aYear)
        {
            if (aYear != YearPeriodLast.Year)
            {
                return 999;
            }
            else
            {
                return YearPeriodLast.Period;
            }
        }

        /// <summary>
        /// Falls back to the first year while no last year is set; with first 2023 and last year 0
        /// it returns 2023.
        /// </summary>
        public int LastYear()
        {
            if (YearPeriodLast.Year == 0)
            {
                return YearPeriodFirst.Year;
            }
            return YearPeriodLast.Year;
        }

        /// <summary>
        /// Writes typed values from unprefixed Selection-scoped names; names outside these cases
        /// are ignored. The DateTime and bool cases cast directly, so other value types throw
        /// InvalidCastException.
        /// </summary>
        public void SetParameter(IParameter parameter)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }

            if (parameter.Scope == ParameterScope.Selection)
            {
                switch (parameter.Name)
                {
                    case "datefirst":
                        DateFirst = (System.DateTime)parameter.Value;
                        break;

                    case "datelast":
                        DateLast = (System.DateTime)parameter.Value;
                        break;

                    // Creates both pairs if still empty and sets the first year. It then forces
                    // the last year to equal the first year, so yearlast must be applied after
                    // yearfirst for the range to span years.
                    case "yearfirst":
                        if (YearPeriod.IsNullOrEmpty(YearPeriodFirst))
                        {
                            YearPeriodFirst = new YearPeriod(0, 0);
                        }

                        if (YearPeriod.IsNullOrEmpty(YearPeriodLast))
                        {
                            YearPeriodLast = new YearPeriod(0, 0);
                        }

                        YearPeriodFirst.Year = Convert.ToInt32(parameter.Value);

                        if (YearPeriodLast.Year == 0)
                        {
                            YearPeriodLast.Year = Convert.ToInt32(parameter.Value);
                        }

                        // Example: a last year of 2024 followed by yearfirst 2023 ends with both
                        // years at 2023, and the periods are untouched.
                        if (YearPeriodLast.Year != YearPeriodFirst.Year)
                        {
                            YearPeriodLast.Year = Convert.ToInt32(parameter.Value);
                        }

                        break;

                    case "periodfirst":
                        if (YearPeriod.IsNullOrEmpty(YearPeriodFirst))
                        {
                            YearPeriodFirst = new YearPeriod(0, 0);
                        }

                        // A blank value is written back into the parameter as 0, so an unset first
                        // period becomes period 0, which ImportOpeningBalance treats as the
                        // opening period.
                        if (string.IsNullOrEmpty(parameter.ValueString))
                        {
                            parameter.Value = 0;
                        }

                        YearPeriodFirst.Period = Convert.ToInt32(parameter.Value);
                        break;

                    // Changes only the last year; unlike yearfirst it leaves the first pair as it
                    // is.
                    case "yearlast":
                        if (YearPeriod.IsNullOrEmpty(YearPeriodLast))
                        {
                            YearPeriodLast = new YearPeriod(0, 0);
                        }

                        YearPeriodLast.Year = Convert.ToInt32(parameter.Value);
                        break;

                    case "periodlast":
                        if (YearPeriod.IsNullOrEmpty(YearPeriodLast))
                        {
                            YearPeriodLast = new YearPeriod(0, 0);
                        }

                        // A blank last period is stored as 0 in the parameter and in the pair, the
                        // same as for periodfirst.
                        if (string.IsNullOrEmpty(parameter.ValueString))
                        {
                            parameter.Value = 0;
                        }

                        YearPeriodLast.Period = Convert.ToInt32(parameter.Value);
                        break;

                    case "usedate":
                        UseDate = (bool)parameter.Value;
                        break;

                    case "dateapar":
                        DateAPAR = (System.DateTime)parameter.Value;
                        break;

                    case "dateopenbal":
                        DateOpeningBalance = (System.DateTime)parameter.Value;
                        break;

                    // Accepted and stored only in Selection's dictionary; no field here changes.
                    case "dypoperator":
                        break;

                    case "openbal":
                        break;

                    case "useyearperiod":
                        break;

                    // The ten dimension names go to the dimension holder, which picks the field by
                    // name suffix.
                    case "dimension1":
                    case "dimension2":
                    case "dimension3":
                    case "dimension4":
                    case "dimension5":
                    case "dimension6":
                    case "dimension7":
                    case "dimension8":
                    case "dimension9":
                    case "dimension10":
                        DimensionDIM.SetParameter(parameter);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Holds the GL-specific range ends and the master and detail user-defined fields, routed by
    /// full "gl."-prefixed names; other gl names are ignored.
    /// </summary>
    public class SelectionGL : ISelectionGL
    {
        private readonly ISelectionDTM _first = new SelectionDTM();
        private readonly ISelectionDTM _last = new SelectionDTM();
        private readonly ISelectionUDF _masterUDF = new SelectionUDF();
        private readonly ISelectionUDF _detailUDF = new SelectionUDF();

        public ISelectionDTM First
        {
            get { return _first; }
        }

        public ISelectionDTM Last
        {
            get { return _last; }
        }

        public ISelectionUDF MasterUDF
        {
            get { return _masterUDF; }
        }

        public ISelectionUDF DetailUDF
        {
            get { return _detailUDF; }
        }

        public void SetParameter(IParameter parameter)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }

            if (parameter.Scope == ParameterScope.Selection)
            {
                switch (parameter.Name)
                {
                    // Date, year and period names for the same end share one SelectionDTM, whose
                    // own suffix check decides which field each one sets.
                    case "gl.datefirst":
                    case "gl.yearfirst":
                    case "gl.periodfirst":
                        First.SetParameter(parameter);
                        break;

                    case "gl.datelast":
                    case "gl.yearlast":
                    case "gl.periodlast":
                        Last.SetParameter(parameter);
                        break;

                    case "gl.master.udf1":
                    case "gl.master.udf2":
                    case "gl.master.udf3":
                        MasterUDF.SetParameter(parameter);
                        break;

                    case "gl.detail.udf1":
                    case "gl.detail.udf2":
                    case "gl.detail.udf3":
                        DetailUDF.SetParameter(parameter);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Holds the AP check date from the unprefixed "checkdate" parameter. Convert.ToDateTime
    /// accepts DateTime or a string in the current culture, and turns a null value into
    /// DateTime.MinValue.
    /// </summary>
    public class SelectionAP : ISelectionAP
    {
        public System.DateTime DetailCheckDate { get; set; }

        public void SetParameter(IParameter parameter)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }
            if (parameter.Scope == ParameterScope.Selection)
            {
                switch (parameter.Name)
                {
                    case "checkdate":
                        DetailCheckDate = Convert.ToDateTime(parameter.Value);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Same handling as SelectionAP; Selection feeds both from one "checkdate" parameter.
    /// </summary>
    public class SelectionAR : ISelectionAR
    {
        public System.DateTime DetailCheckDate { get; set; }

        public void SetParameter(IParameter parameter)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }
            if (parameter.Scope == ParameterScope.Selection)
            {
                switch (parameter.Name)
                {
                    case "checkdate":
                        DetailCheckDate = Convert.ToDateTime(parameter.Value);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Like the other per-entity selections that follow, it keeps nothing from the parameters it is
    /// given, and Selection's own routing does not call it.
    /// </summary>
    public class SelectionC : ISelectionC
    {
        public void SetParameter(IParameter parameter)
        {
        }
    }

    public class SelectionCE : ISelectionCE
    {
        public void SetParameter(IParameter parameter)
        {
        }
    }

    public class SelectionD : ISelectionD
    {
        public void SetParameter(IParameter parameter)
        {
        }
    }

    public class SelectionDE : ISelectionDE
    {
        public void SetParameter(IParameter parameter)
        {
        }
    }

    public class SelectionLA : ISelectionLA
    {
        public void SetParameter(IParameter parameter)
        {
        }
    }

    public class SelectionJ : ISelectionJ
    {
        public void SetParameter(IParameter parameter)
        {

        }
    }

    public class SelectionJE : ISelectionJE
    {
        public void SetParameter(IParameter parameter)
        {

        }
    }

    public class SelectionJD : ISelectionJD
    {
        public void SetParameter(IParameter parameter)
        {

        }
    }

    public class SelectionTC : ISelectionTC
    {
        public void SetParameter(IParameter parameter)
        {
        }
    }

    public class SelectionUN : ISelectionUN
    {
        public void SetParameter(IParameter parameter)
        {
        }
    }

    public class SelectionUG : ISelectionUG
    {
        public void SetParameter(IParameter parameter)
        {
        }
    }

    public class SelectionP : ISelectionP
    {
        public void SetParameter(IParameter parameter)
        {
        }
    }

    /// <summary>
    /// One chosen entry from a string list: Index is a non-negative position and Description is the
    /// text at that position.
    /// </summary>
    public class SelectionFLD : ISelectionFLD
    {
        private string _description = string.Empty;
        private int _index;

        public int Index
        {
            get { return _index; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException();
                }

                _index = value;
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }

                _description = value;
            }
        }

        /// <summary>
        /// Only StringList and Dimension parameters are read. The value is the index and Default
        /// must be an IList&lt;string&gt;. Example: Default ["None","Project","Department"] with
        /// value 1 gives Index 1 and Description "Project".
        /// </summary>
        public void SetParameter(IParameter parameter)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }

            if (parameter.Scope == ParameterScope.Selection)
            {
                if (parameter.Type == ParameterType.StringList ||
                    parameter.Type == ParameterType.Dimension)
                {
                    // Index is assigned before the lookup, so an index past the end of Default
                    // throws from the list indexer after Index has already changed, leaving it out
                    // of step with Description.
                    Index = Convert.ToInt32(parameter.Value);
                    Description = ((IList<string>)parameter.Default)[Index];
                }
            }
        }
    }

    /// <summary>
    /// Holds either a calendar date or a financial year and period in the same three fields; the
    /// month field doubles as the period, and a day of 0 marks the period form.
    /// </summary>
    public class SelectionDTM : ISelectionDTM
    {
        private int _year;
        private int _month;
        private int _day;

        /// <summary>
        /// Builds the date on each read, so it throws ArgumentOutOfRangeException unless the fields
        /// form a valid date. This includes a fresh instance (0,0,0) and any period above 12.
        /// </summary>
        public DateTime Date
        {
            get { return new DateTime(_year, _month, _day); }
            set
            {
                _year = value.Year;
                _month = value.Month;
                _day = value.Day;
            }
        }

        public int FinancialYear
        {
            get { return _year; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException();
                }

                _year = value;
            }
        }

        /// <summary>
        /// Shares storage with the date's month, so setting a period overwrites the month and
        /// setting Date overwrites the period.
        /// </summary>
        public int FinancialPeriod
        {
            get { return _month; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException();
                }

                _month = value;
            }
        }

        public SelectionDTM()
            : this(0, 0, 0)
        {
        }

        public SelectionDTM(DateTime dateTime)
            : this(dateTime.Year, dateTime.Month, dateTime.Day)
        {
        }

        /// <summary>
        /// Day 0 selects the year-period form in ToString.
        /// </summary>
        public SelectionDTM(int year, int period)
            : this(year, period, 0)
        {
        }

        public SelectionDTM(int year, int month, int day)
        {
            if (year < 0)
            {
                throw new ArgumentOutOfRangeException("year");
            }

            if (month < 0)
            {
                throw new ArgumentOutOfRangeException("month");
            }

            if (day < 0)
            {
                throw new ArgumentOutOfRangeException("day");
            }

            _year = year;
            _month = month;
            _day = day;
        }

        /// <summary>
        /// Matched by suffix, so "gl.datefirst" and "datefirst" behave the same. Setting a year or
        /// period keeps the current day, so after a date was set ToString still shows the date
        /// form.
        /// </summary>
        public void SetParameter(IParameter parameter)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }

            if (parameter.Scope == ParameterScope.Selection)
            {
                if (parameter.Name.EndsWith("datefirst") ||
                    parameter.Name.EndsWith("datelast"))
                {
                    Date = Convert.ToDateTime(parameter.Value);
                }
                else if (parameter.Name.EndsWith("yearfirst") ||
                         parameter.Name.EndsWith("yearlast"))
                {
                    FinancialYear = Convert.ToInt32(parameter.Value);
                }
                else if (parameter.Name.EndsWith("periodfirst") ||
                         parameter.Name.EndsWith("periodlast"))
                {
                    FinancialPeriod = Convert.ToInt32(parameter.Value);
                }
            }
        }

        /// <summary>
        /// Example: year 2023, period 4 and day 0 give "2023-04"; 2023-04-15 gives "2023-04-15" in
        /// the invariant format.
        /// </summary>
        public override string ToString()
        {
            if (_day != 0)
            {
                return Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            }
            else
            {
                return string.Format("{0:D4}-{1:D2}",
                                     FinancialYear,
                                     FinancialPeriod);
            }
        }
    }

    /// <summary>
    /// Three user-defined field choices routed by the name's final "udf1", "udf2" or "udf3" suffix.
    /// </summary>
    public class SelectionUDF : ISelectionUDF
    {
        private readonly ISelectionFLD _field1 = new SelectionFLD();
        private readonly ISelectionFLD _field2 = new SelectionFLD();
        private readonly ISelectionFLD _field3 = new SelectionFLD();

        public ISelectionFLD Field1
        {
            get { return _field1; }
        }

        public ISelectionFLD Field2
        {
            get { return _field2; }
        }

        public ISelectionFLD Field3
        {
            get { return _field3; }
        }

        public void SetParameter(IParameter parameter)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }

            if (parameter.Scope == ParameterScope.Selection)
            {
                if (parameter.Name.EndsWith("udf1"))
                {
                    Field1.SetParameter(parameter);
                }
                else if (parameter.Name.EndsWith("udf2"))
                {
                    Field2.SetParameter(parameter);
                }
                // Not chained to the checks above; a name ends with only one of these suffixes, so
                // at most one field receives it.
                if (parameter.Name.EndsWith("udf3"))
                {
                    Field3.SetParameter(parameter);
                }
            }
        }
    }

    /// <summary>
    /// Ten dimension choices, one SelectionFLD each, routed by the name's "dimensionN" suffix.
    /// </summary>
    public class SelectionDIM : ISelectionDIM
    {
        private readonly ISelectionFLD _dimension1 = new SelectionFLD();
        private readonly ISelectionFLD _dimension2 = new SelectionFLD();
        private readonly ISelectionFLD _dimension3 = new SelectionFLD();
        private readonly ISelectionFLD _dimension4 = new SelectionFLD();
        private readonly ISelectionFLD _dimension5 = new SelectionFLD();
        private readonly ISelectionFLD _dimension6 = new SelectionFLD();
        private readonly ISelectionFLD _dimension7 = new SelectionFLD();
        private readonly ISelectionFLD _dimension8 = new SelectionFLD();
        private readonly ISelectionFLD _dimension9 = new SelectionFLD();
        private readonly ISelectionFLD _dimension10 = new SelectionFLD();

        public ISelectionFLD Dimension1
        {
            get { return _dimension1; }
        }

        public ISelectionFLD Dimension2
        {
            get { return _dimension2; }
        }

        public ISelectionFLD Dimension3
        {
            get { return _dimension3; }
        }

        public ISelectionFLD Dimension4
        {
            get { return _dimension4; }
        }

        public ISelectionFLD Dimension5
        {
            get { return _dimension5; }
        }

        public ISelectionFLD Dimension6
        {
            get { return _dimension6; }
        }

        public ISelectionFLD Dimension7
        {
            get { return _dimension7; }
        }

        public ISelectionFLD Dimension8
        {
            get { return _dimension8; }
        }

        public ISelectionFLD Dimension9
        {
            get { return _dimension9; }
        }
        public ISelectionFLD Dimension10
        {
            get { return _dimension10; }
        }

        public void SetParameter(IParameter parameter)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }

            if (parameter.Scope == ParameterScope.Selection)
            {
                // Checking "dimension1" first is harmless for "dimension10", which ends in "0" and
                // so only reaches the last branch.
                if (parameter.Name.EndsWith("dimension1"))
                {
                    Dimension1.SetParameter(parameter);
                }
                else if (parameter.Name.EndsWith("dimension2"))
                {
                    Dimension2.SetParameter(parameter);
                }
                else if (parameter.Name.EndsWith("dimension3"))
                {
                    Dimension3.SetParameter(parameter);
                }
                else if (parameter.Name.EndsWith("dimension4"))
                {
                    Dimension4.SetParameter(parameter);
                }
                else if (parameter.Name.EndsWith("dimension5"))
                {
                    Dimension5.SetParameter(parameter);
                }
                else if (parameter.Name.EndsWith("dimension6"))
                {
                    Dimension6.SetParameter(parameter);
                }
                else if (parameter.Name.EndsWith("dimension7"))
                {
                    Dimension7.SetParameter(parameter);
                }
                else if (parameter.Name.EndsWith("dimension8"))
                {
                    Dimension8.SetParameter(parameter);
                }
                else if (parameter.Name.EndsWith("dimension9"))
                {
                    Dimension9.SetParameter(parameter);
                }
                else if (parameter.Name.EndsWith("dimension10"))
                {
                    Dimension10.SetParameter(parameter);
                }
            }
        }
    }

    /// <summary>
    /// A mutable year and period pair, both non-negative, with a shared Empty sentinel.
    /// </summary>
    public class YearPeriod
    {
        public static readonly YearPeriod Empty = new YearPeriod(0, 0);
        private int _period;
        private int _year;

        /// <summary>
        /// Reference comparison: new YearPeriod(0, 0) has the same numbers as Empty but is not
        /// empty.
        /// </summary>
        public bool IsEmpty
        {
            get { return this == Empty; }
        }

        public int Period
        {
            get { return _period; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException();
                }

                _period = value;
            }
        }

        public int Year
        {
            get { return _year; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException();
                }

                _year = value;
            }
        }

        public YearPeriod(int year, int period)
        {
            if (year < 0)
            {
                throw new ArgumentOutOfRangeException("year");
            }

            if (period < 0)
            {
                throw new ArgumentOutOfRangeException("period");
            }

            _year = year;
            _period = period;
        }

        /// <summary>
        /// True for null or the shared Empty instance only; a separate zero pair returns false.
        /// </summary>
        public static bool IsNullOrEmpty(YearPeriod value)
        {
            return value == null || value == Empty;
        }
    }
}
