using System;
using System.Collections.Generic;

namespace TALDAVIA.Base
{
    /// <summary>
    /// A set of numbers kept as ranges: each pair is a first and a last number, both included.
    /// The pairs stay in the order of their first numbers.
    /// </summary>
    public class LongRange
    {
        public IList<Pair<long, long>> Pairs { get { return _pairs; } }
        private readonly List<Pair<long, long>> _pairs = new List<Pair<long, long>>();

        /// <summary>
        /// Adds one number, as a range of its own.
        /// </summary>
        public void Insert(long value)
        {
            Insert(value, value);
        }

        /// <summary>
        /// Adds the range from first to last, after the pairs that do not start later.
        /// </summary>
        public void Insert(long first, long last)
        {
            int index = _pairs.Count;
            while (index > 0 && _pairs[index - 1].First > first)
                index--;

            _pairs.Insert(index, new Pair<long, long>(first, last));
        }

        public void Clear()
        {
            _pairs.Clear();
        }

        /// <summary>
        /// The same numbers as the fewest ranges: ranges that overlap or follow on without a gap
        /// become one. Coerce() on 1, 2, 3, 7 gives [1,3] and [7,7].
        /// </summary>
        public LongRange Coerce()
        {
            return Coerce(1);
        }

        /// <summary>
        /// Merges each range into the one before it when it starts at most interval after that one
        /// ends, so the gaps left between the ranges are all wider than interval. Coerce(5) on 1,
        /// 4, 12 gives [1,4] and [12,12]. This range is left as it is.
        /// </summary>
        public LongRange Coerce(int interval)
        {
            LongRange result = new LongRange();
            Pair<long, long> current = null;

            foreach (Pair<long, long> pair in _pairs)
            {
                if (current != null && pair.First - current.Second <= interval)
                {
                    current.Second = Math.Max(current.Second, pair.Second);
                }
                else
                {
                    current = new Pair<long, long>(pair.First, pair.Second);
                    result._pairs.Add(current);
                }
            }

            return result;
        }
    }
}
