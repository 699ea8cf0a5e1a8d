/*
 * Tracks, over a stream of values, the fewest and most decimal places seen and how many values are
 * whole numbers. Process parses each value as a decimal, counts the digits after the separator
 * once trailing zeros are trimmed, and updates the shared counters. Merge folds another instance's
 * counters into this one. Terminate returns null and leaves the results in the protected fields.
 */
using System;

namespace SolreNia.Understand.Properties.Number
{
    [Serializable]
    public class FloatingPointProperty
    {
        protected int _minDecimalPlaces;
        protected int _maxDecimalPlaces;

        protected int _integerCount;
        private int _count;

        public virtual object Process(object value)
        {
            if (value == null || value is DBNull)
            {
                return null;
            }

            decimal val;
            if (!decimal.TryParse(value.ToString(), out val))
            {
                return null;
            }

            // Trailing zeros are trimmed before counting, so they do not add places. For example,
            // "12.500" becomes "12.5" and gives dp = 4 - 1 - 2 = 1. "10.0" becomes "10." and gives
            // dp = 0, and "100" becomes "1" with no separator, which also gives 0.
            string sVal = val.ToString();
            sVal = sVal.TrimEnd(new char[] { '0' }).Trim();
            int dotPos = sVal.IndexOf('.');
            // Falls back to ',' when no '.' is found, so a value rendered with a comma decimal
            // separator is still counted.
            if (dotPos <= 0) { dotPos = sVal.IndexOf(','); }
            int dp = dotPos >= 0 ? sVal.Length - 1 - dotPos : 0;
            // The first value always sets the minimum, because the field starts at 0 and would
            // otherwise never rise.
            if (_count++ == 0 || _minDecimalPlaces > dp)
            {
                _minDecimalPlaces = dp;
            }

            if (_maxDecimalPlaces < dp)
            {
                _maxDecimalPlaces = dp;
            }

            // A value counts as whole when truncation leaves it unchanged: 4.0 counts, 4.5 does
            // not.
            if (val == decimal.Truncate(val))
            {
                _integerCount++;
            }

            return value;
        }

        public void Merge(IDataProperty property)
        {
            FloatingPointProperty other = (FloatingPointProperty)property;
            // The other._count guard keeps an instance that has seen no values, whose minimum is
            // still 0, from pulling this minimum down.
            if (other._count > 0 && (_count == 0 || _minDecimalPlaces > other._minDecimalPlaces))
            {
                _minDecimalPlaces = other._minDecimalPlaces;
            }

            if (_maxDecimalPlaces < other._maxDecimalPlaces)
            {
                _maxDecimalPlaces = other._maxDecimalPlaces;
            }
            _integerCount += other._integerCount;
            _count += other._count;
        }

        public virtual object Terminate()
        {
            return null;
        }
    }
}
