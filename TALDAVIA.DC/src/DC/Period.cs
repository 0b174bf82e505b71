using System;
using System.Collections.Generic;

namespace TALDAVIA.DC {
  /// <summary>
  /// Represents the period of time that is specified in the datamart
  /// </summary>
  public class Period : Entity<int> {
    /// <summary>
    /// Period type is one of the period enumerations
    /// </summary>
    public PeriodType Type { get; set; }
    /// <summary>
    /// Short text
    /// </summary>
    public string Description { get; set; }

    private DateTime _begin;
    public DateTime DateBegin {
      get {
        return _begin;
      }
      set {
        _begin = value;
      }
    }
    private DateTime _end;
    public DateTime DateEnd {
      get {
        return _end;
      }
      set {
        _end = value;
      }
    }
    /// <summary>
    /// Identifies the financial year
    /// </summary>
    public int FinancialYear { get; set; }
    /// <summary>
    /// Identifies the financial period in the financial year
    /// </summary>
    public int FinancialPeriod { get; set; }

    /// <summary>
    /// Max supported date
    /// </summary>
    public static readonly DateTime MaxValue = new DateTime(9999, 12, 31);
    /// <summary>
    /// Start value for supported Sql time base
    /// </summary>
    public static readonly DateTime MinValue = new DateTime(1753, 01, 01);
    /// <summary>
    /// Read-only empty value
    /// </summary>
    public static readonly Period Empty = new Period {
      DateBegin = MinValue,
      DateEnd = MaxValue
    };
    public Period() {
      Type = PeriodType.Unknown;
      // The defaults span the widest supported range, so a new period covers every date until its
      // bounds are set.
      _begin = MinValue;
      _end = MaxValue;
      FinancialYear = 0;
      FinancialPeriod = 0;
    }
  }
  /// <summary>
  /// Sort period in datetime/periodic order
  /// </summary>
  public class PeriodBeginDateComparer : IComparer<Period> {
    /// <summary>
    /// Static shared instance
    /// </summary>
    public static readonly IComparer<Period> Default = new PeriodBeginDateComparer();
    /// <summary>
    /// If begin dates are the same, periods are ordered by period type.
    /// </summary>
    public int Compare(Period aP, Period aQ) {
      // Ordering is by begin date only; DateEnd is never compared.
      int diff = aP.DateBegin.CompareTo(aQ.DateBegin);
      if(diff == 0) {
        // Ties are broken by the period type enum value, so periods of different types that share
        // a begin date keep a fixed order.
        diff = (int)aP.Type - (int)aQ.Type;
      }
      return diff;
    }
  }
  /// <summary>
  /// Sort periods in the financial year order
  /// </summary>
  public class PeriodFinancialYearPeriodComparer : IComparer<Period> {
    /// <summary>
    /// Static shared instance
    /// </summary>
    public static readonly IComparer<Period> Default = new PeriodFinancialYearPeriodComparer();
    /// <summary>
    /// If financial year and period are the same, periods are ordered by period type.
    /// </summary>
    public int Compare(Period aP, Period aQ) {
      // Plain subtraction orders correctly while the values stay small; years and periods near the
      // int limits could overflow and flip the sign.
      int diff = aP.FinancialYear - aQ.FinancialYear;
      if(diff == 0) {
        diff = aP.FinancialPeriod - aQ.FinancialPeriod;
        if(diff == 0) {
          // Only when year and period are both equal does the type decide; periods that match on
          // all three compare as 0.
          diff = (int)aP.Type - (int)aQ.Type;
        }
      }
      return diff;
    }
  }
}
