using System;
using System.Collections.Generic;
namespace TALDAVIA.DC
{
    /// <summary>
    /// Base Company class.
    /// </summary>
    public class Company : ICompany, IDisposable, IEmpty
    {
        #region Public Static Fields

        /// <summary>
        /// Instance of an empty company.
        /// </summary>
        public static readonly ICompany Empty = new Company();

        #endregion Public Static Fields

        #region Protected Fields

        /// <summary>
        /// The connection.
        /// </summary>
        protected IConnection _connection = DC.Connection.Empty;

        /// <summary>
        /// The ID.
        /// </summary>
        protected string _id = string.Empty;

        /// <summary>
        /// The location.
        /// </summary>
        protected string _location = string.Empty;

        /// <summary>
        /// The name.
        /// </summary>
        protected string _name = string.Empty;

        /// <summary>
        /// v 3.0 auditfileVersion
        /// </summary>
        protected int _auditfileVersion;

        /// <summary>
        /// The _periodtable
        /// </summary>
        protected IList<Period> _periods;

        /// <summary>
        /// v 3.0 ActualFiscalYear
        /// </summary>
        protected int _actualFinancialYear;

        /// <summary>
        /// v 3.0 ActualFiscalPeriod
        /// </summary>
        protected int _actualFinancialPeriod;

        /// <summary>
        /// v 3.0 LowFiscalYear
        /// </summary>
        protected int _lowFinancialYear;

        /// <summary>
        /// v 3.0 HighFiscalYear
        /// </summary>
        protected int _highFinancialYear;

        /// <summary>
        /// v 3.0 FiscalYearStartDate
        /// </summary>
        protected DateTime _financialYearStartDate;

        /// <summary>
        /// v 3.0 FiscalYearEndDate
        /// </summary>
        protected DateTime _financialYearEndDate;

        /// <summary>
        /// v 3.0 DateOpenBalance
        /// </summary>
        protected DateTime _dateOpenBalance;

        /// <summary>
        /// v 3.0 DateAPAR
        /// </summary>
        protected DateTime _dateAPAR;

        /// <summary>
        /// v 3.0 DimensionNames
        /// </summary>
        protected IList<string> _dimensionNames;

        /// <summary>
        /// v 3.0 DimensionsInfo
        /// </summary>
        protected IList<Dimension> _dimensionsInfo;

        #endregion Protected Fields

        #region Protected Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Company" /> class.
        /// V 3.0
        /// </summary>
        protected Company()
        {
            // Start and end dates at DateTime.MinValue mean "not set". Period and year come from
            // the local clock when the instance is built, so a company built in month 3 reports
            // ActualFinancialPeriod 3.
            FinancialYearStartDate = DateTime.MinValue;
            FinancialYearEndDate = DateTime.MinValue;
            ActualFinancialPeriod = DateTime.Now.Month;
            ActualFinancialYear = DateTime.Now.Year;
            // Defaults follow the calendar year: opening balance on 1 January and DateAPAR on 31
            // December of the year the instance was built.
            DateOpenBalance = new DateTime(DateTime.Now.Year, 1, 1);
            DateAPAR = new DateTime(DateTime.Now.Year, 12, 31);
        }

        #endregion Protected Constructors

        #region Public Properties

        /// <summary>
        /// Gets a value indicating whether this instance is empty.
        /// </summary>
        /// <value><c>true</c> if this instance is empty; otherwise, <c>false</c>.</value>
        public bool IsEmpty
        {
            // This is a reference comparison with the shared Empty instance. A separately built
            // company with the same blank fields is not empty.
            get { return (this == Empty); }
        }

        /// <summary>
        /// Gets the connection.
        /// </summary>
        /// <value>The connection.</value>
        public IConnection Connection
        {
            get { return _connection; }
            protected set { _connection = value; }
        }

        /// <summary>
        /// Gets the unique ID of this connection.
        /// If this connection represents a database, then this would be the specific database name.
        /// </summary>
        /// <value>The ID.</value>
        public string ID
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Gets the location.
        /// </summary>
        /// <value>The location.</value>
        public string Location
        {
            get { return _location; }
            set { _location = value; }
        }

        /// <summary>
        /// Gets or sets the auditfile version.
        /// </summary>
        /// <value>The auditfile version.</value>
        public int AuditfileVersion
        {
            get { return _auditfileVersion; }
            set { _auditfileVersion = value; }
        }

        /// <summary>
        /// Gets the periods.
        /// </summary>
        /// <value>The period table.</value>
        public IList<Period> Periods
        {
            get { return _periods; }
            set { _periods = value; }
        }

        /// <summary>
        /// Gets or sets the actual fiscal year.
        /// </summary>
        /// <value>The actual fiscal year.</value>
        public int ActualFinancialYear
        {
            get { return _actualFinancialYear; }
            set { _actualFinancialYear = value; }
        }

        /// <summary>
        /// Gets or sets the actual fiscal period.
        /// </summary>
        /// <value>The actual fiscal period.</value>
        public int ActualFinancialPeriod
        {
            get { return _actualFinancialPeriod; }
            set { _actualFinancialPeriod = value; }
        }

        /// <summary>
        /// Gets or sets the high fiscal year.
        /// </summary>
        /// <value>The high fiscal year.</value>
        public int HighFinancialYear
        {
            get { return _highFinancialYear; }
            set { _highFinancialYear = value; }
        }

        /// <summary>
        /// Gets or sets the low fiscal year.
        /// </summary>
        /// <value>The low fiscal year.</value>
        public int LowFinancialYear
        {
            get { return _lowFinancialYear; }
            set { _lowFinancialYear = value; }
        }

        /// <summary>
        /// Gets the fiscal year start date.
        /// </summary>
        /// <value>The fiscal year start date.</value>
        public DateTime FinancialYearStartDate
        {
            get { return _financialYearStartDate; }
            set { _financialYearStartDate = value; }
        }

        /// <summary>
        /// Gets or sets the fiscal year end date.
        /// </summary>
        /// <value>The fiscal year end date.</value>
        public DateTime FinancialYearEndDate
        {
            get { return _financialYearEndDate; }
            set { _financialYearEndDate = value; }
        }

        /// <summary>
        /// Gets or sets the date open balance.
        /// </summary>
        /// <value>The date open balance.</value>
        public DateTime DateOpenBalance
        {
            get { return _dateOpenBalance; }
            set { _dateOpenBalance = value; }
        }

        /// <summary>
        /// Gets or sets the date apar.
        /// </summary>
        /// <value>The date apar.</value>
        public DateTime DateAPAR
        {
            get { return _dateAPAR; }
            set { _dateAPAR = value; }
        }

        /// <summary>
        /// Gets the dimension names.
        /// </summary>
        public virtual IList<string> DimensionNames
        {
            // Each read returns a new empty list, so items added to it are not kept. Subclasses
            // override this to supply real names.
            get { return new System.Collections.Generic.List<string>(); }
        }

        /// <summary>
        /// Gets the dimensions info.
        /// </summary>
        /// <value>The dimensions info.</value>
        public virtual IList<Dimension> DimensionsInfoList
        {
            // Each read returns a new empty list, so items added to it are not kept. Subclasses
            // override this to supply real dimensions.
            get { return new System.Collections.Generic.List<Dimension>(); }
        }

        #endregion Public Properties

        #region Reading from database

        /// <summary>
        /// The base does nothing here, so Periods keeps whatever was assigned, which may be null.
        /// </summary>
        public virtual void ReadPeriodTable()
        {
        }

        /// <summary>
        /// Find the periode based on the provided date
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public Period FindPeriod(DateTime dt)
        {
            // A null table gives Period.Empty. Both bounds are inclusive and the first containing
            // period in list order wins, so overlapping entries resolve to the earlier one. If
            // DateEnd has no time of day, a dt later that same day falls outside.
            if (Periods != null)
            {
                for (var i = 0; i < Periods.Count; i++)
                {
                    if (dt >= Periods[i].DateBegin && dt <= Periods[i].DateEnd)
                        return Periods[i];
                }
            }

            return Period.Empty;
        }

        public Period FindHighPeriod(int year, int? maxPeriod = null)
        {
            // -1 is a "none found" marker. Any period number of 0 or more replaces it.
            var highPeriod = -1;
            var highPer = Period.Empty;

            try
            {
                // When there is no data about periods, create one based on year.
                if (Periods.Count == 0)
                {
                    // With an empty table, a whole calendar year is made up as one period,
                    // numbered maxPeriod or 12 when none is given.
                    var newPeriod = new Period()
                    {
                        DateBegin = new DateTime(year, 1, 1),
                        DateEnd = new DateTime(year, 12, 31),
                        FinancialPeriod = maxPeriod == null ? 12 : maxPeriod.Value,
                        FinancialYear = year,
                        Type = PeriodType.Regular
                    };
                    return newPeriod;
                }

                // search within available data for highest perood within specified year.
                for (int i = 0; i < Periods.Count; i++)
                {
                    if (year == Periods[i].FinancialYear)
                    {
                        // The strict comparison keeps the first of several entries with the same
                        // number.
                        if (Periods[i].FinancialPeriod > highPeriod)
                        {
                            highPeriod = Periods[i].FinancialPeriod;
                            highPer = Periods[i];
                        }
                    }
                }

                // if nothing is found within specified year, return an empty one.
                if (highPeriod == -1)
                {
                    // When the table has periods but none for this year, the result is always
                    // numbered 12, whatever maxPeriod is.
                    var period = new Period()
                    {
                        DateBegin = new DateTime(year, 1, 1),
                        DateEnd = new DateTime(year, 12, 31),
                        FinancialPeriod = 12,
                        FinancialYear = year,
                        Type = PeriodType.Regular
                    };

                    return period;
                }
            }
            catch (Exception ex)
            {
                // Any failure here is rethrown as ConnectorException with the original as inner
                // exception. That includes a null Periods or a year outside 1 to 9999 in new
                // DateTime.
                throw new ConnectorException(ex.Message, ex);
            }

            return highPer;
        }

        /// <summary>
        /// Finds the low period by the provided year.
        /// </summary>
        /// <param name="year">The period.</param>
        /// <returns>Instance of Period, which has minumum period in it.</returns>
        /// <exception cref="ConnectorException">When unable to find .</exception>
        public Period FindLowPeriod(int year)
        {
            // 999 is a "none found" marker. A period numbered 999 or higher is never picked, and
            // the default period is returned instead.
            var lowPeriod = 999;
            
            var lowPer = Period.Empty;

            try
            {
                // When there is no data about periods, create one based on year.
                if (Periods.Count == 0)
                {
                    return new Period()
                    {
                        DateBegin = new DateTime(year, 1, 1),
                        DateEnd = new DateTime(year, 12, 31),
                        FinancialPeriod = 1,
                        FinancialYear = year,
                        Type = PeriodType.Regular
                    };
                }

                // search within available data for lowest perood within specified year.
                for (var i = 0; i < Periods.Count; i++)
                {
                    if (year == Periods[i].FinancialYear)
                    {
                        // The strict comparison keeps the first of several entries with the same
                        // number.
                        if (Periods[i].FinancialPeriod < lowPeriod)
                        {
                            lowPeriod = Periods[i].FinancialPeriod;
                            lowPer = Periods[i];
                        }
                    }
                }

                // if nothing is found within specified year, return one based on default.
                if (lowPeriod == 999)
                {
                    // Without a match for this year, the default is period 1 covering the whole
                    // calendar year.
                    return new Period()
                    {
                        DateBegin = new DateTime(year, 1, 1),
                        DateEnd = new DateTime(year, 12, 31),
                        FinancialPeriod = 1,
                        FinancialYear = year,
                        Type = PeriodType.Regular
                    };
                }
            }
            catch (Exception ex)
            {
                throw new ConnectorException(ex.Message, ex);
            }

            return lowPer;
        }

        /// <summary>
        /// Builds the period object.
        /// </summary>
        /// <param name="year">The period.</param>
        /// <param name="period">The period.</param>
        /// <returns>Instance of Period, which has minumum period in it.</returns>
        /// <exception cref="ConnectorException">When unable to find .</exception>
        public Period GetPeriod(int year, int period)
        {
            // When there is no data about periods, create one based on year.
            if (Periods.Count == 0)
            {
                // Periods is read here with no null check or try block. A null table therefore
                // throws NullReferenceException, not ConnectorException. With an empty table the
                // requested number is used as given, even 0.
                return new Period()
                {
                    DateBegin = new DateTime(year, 1, 1),
                    DateEnd = new DateTime(year, 12, 31),
                    FinancialPeriod = period,
                    FinancialYear = year,
                    Type = PeriodType.Regular
                };
            }

            // search within available data for matching perood within specified year.
            for (var i = 0; i < Periods.Count; i++)
            {
                // Both year and number must match exactly, and the first match in list order is
                // returned.
                if ((year == Periods[i].FinancialYear) && (Periods[i].FinancialPeriod == period))
                {
                    return Periods[i];
                }
            }

            // Use lowest period in searched year.
            if (period == 0)
            {
                // Period 0 reaches this point only if no entry is numbered 0 for this year. It
                // then maps to the lowest period, and failures there surface as
                // ConnectorException.
                return FindLowPeriod(year);
            }

            // nothing found, dynamiclly analyse and construct period data.
            return new Period()
            {
                DateBegin = new DateTime(year, 1, 1),
                DateEnd = new DateTime(year, 12, 31),
                FinancialPeriod = 12,
                FinancialYear = year,
                Type = PeriodType.Regular
            };
        }

        #endregion Reading from database

        #region Interface ICompany Methods

        /// <summary>
        /// Startes import of selected entities.
        /// </summary>
        /// <param name="selection">The connectors.</param>
        /// <param name="progressCallback">The progress callback.</param>
        /// <returns>Instance of generic Selection, which represents imported entities.</returns>
        public virtual ICompanyReader Import(ISelection selection, ImportProgressCallback progressCallback)
        {
            // The base class cannot import. Callers get System.Exception unless a subclass
            // overrides this.
            throw new System.Exception("The method or operation is not implemented.");
        }

        #endregion Interface ICompany Methods

        #region Public Methods

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            // This can be an empty string, as it is for Empty.
            return ID;
        }

        #endregion Public Methods

        #region IDisposable Members

        /// <summary>
        /// Finalizes an instance of the <see cref="Company" /> class.
        /// </summary>
        ~Company()
        {
            // The finalizer passes false, so overrides of Dispose(bool) must touch only unmanaged
            // state in that case.
            Dispose(false);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Cleanup already ran through Dispose(true), so the finalizer is suppressed to avoid a
            // second pass.
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion IDisposable Members
    }
}
