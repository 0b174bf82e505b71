/*
 * Describes a period by type, description, begin and end dates and year and period numbers, on top
 * of the Entity<int> base. Begin and end start at the class's own MinValue and MaxValue bounds, so
 * a new period spans the full range.
 */
using System;

namespace TALDAVIA.DC
{
    public class Af3Period : Entity<int>
    {
        public PeriodType Type { get; set; } = PeriodType.Date;
        public string Description { get; set; }
        DateTime _begin = MinValue;

        public DateTime DateBegin
        {
            get => _begin;
            set
            {
                var err = value > _end;
                _begin = value;
            }
        }

        DateTime _end = MaxValue;

        public DateTime DateEnd
        {
            get => _end;
            set
            {
                var err = value < _begin;
                _end = value;
            }
        }

        /// <summary>
        /// Year, period and from/till numbers all default to zero.
        /// </summary>
        public int FinancialYear { get; set; } = 0;
        public int FinancialPeriod { get; set; } = 0;
        public int PeriodFrom { get; set; } = 0;
        public int PeriodTill { get; set; } = 0;

        /// <summary>
        /// Static and readonly, these bounds are fixed once and shared by every instance as its
        /// default begin and end.
        /// </summary>
        public static readonly DateTime MinValue = new DateTime(1753, 1, 1);
        public static readonly DateTime MaxValue = new DateTime(9999, 12, 31);
        public static readonly Period Empty = new Period
        {
            DateBegin = MinValue,
            DateEnd = MaxValue
        };
    }
}
