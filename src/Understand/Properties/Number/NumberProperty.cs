/*
 * Accumulates numeric statistics over a stream of values. Per value it keeps a running sum, a sum
 * of squares, a sum of reciprocals, a product of the positive values, first-digit counts, the
 * largest and smallest value, and it feeds _maxProperty and _minProperty. Process updates all of
 * these, Merge combines partial states, and Terminate derives the mean, variance, standard
 * deviation and error, range, geometric and harmonic means and a Benford string. When TrimmedCount
 * is above zero, Terminate first removes the values held by _maxProperty and _minProperty. A
 * running total that becomes infinite is reset to 0 and flagged, and derived classes read the
 * protected fields after Terminate.
 */
using System;

using System.Globalization;

namespace SolreNia.Understand.Properties.Number
{
    [Serializable]
    public class NumberProperty
    {
        private MaxProperty _maxProperty;
        private MinProperty _minProperty;

        /// <summary>
        /// Receives only values that parsed as double, so its result in Terminate is the n used by
        /// every derived figure.
        /// </summary>
        private CountNotNullProperty _notNull = new CountNotNullProperty();

        private object _maxValue = null;
        private object _minValue = null;

        protected double _sum = 0;
        protected bool _sumOverflow = false;

        protected double _squareSum = 0;
        protected bool _squareSumOverflow = false;

        protected double _sumDivide = 0;
        protected bool _sumDivideOverflow = false;

        protected double _product = 0;
        protected bool _productOverflow = false;

        protected double _mean = 0;
        protected double _geometricMean = 0;
        protected double _harmonicMean = 0;

        protected double _variance = 0;

        protected double _stdDev = 0;

        protected double _stdErr = 0;

        protected double _range = 0;

        /// <summary>
        /// _benford counts leading digits 1 to 9 at indexes 0 to 8. _benfordsTable holds the share
        /// Benford's law expects for each digit.
        /// </summary>
        private double[] _benford = new double[9];
        private double[] _benfordsTable = new double[] { 0.301, 0.176, 0.125, 0.097, 0.079, 0.067, 0.058, 0.051, 0.046 };

        protected string _benfordsLaw = "";

        public NumberProperty()
        {
            _maxProperty = new MaxProperty();
            _minProperty = new MinProperty();

            // Zero means no extremes are trimmed. The setter writes the same count to both
            // _maxProperty and _minProperty.
            TrimmedCount = 0;
        }

        public int TrimmedCount
        {
            get
            {
                return _maxProperty.MaxCount;
            }
            set
            {
                _maxProperty.MaxCount = value;
                _minProperty.MinCount = value;
            }
        }

        public virtual Object Process(object value)
        {
            if (value == null || value is DBNull)
            {
                return null;
            }
            
            string sValue;
            // Only strings with at most one '.' qualify, because IndexOf equals LastIndexOf when
            // there are none or exactly one. That '.' is swapped for the current culture's decimal
            // separator, so "3.5" becomes "3,5" under a comma culture and still parses.
            // "1.000.000" is left as it is.
            if (value is string && !string.IsNullOrEmpty((sValue = (string)value)) && sValue.IndexOf('.') == sValue.LastIndexOf('.'))
            {
                value = sValue.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
            }

            double number;
            // Values that do not parse are dropped here and affect none of the statistics.
            if (!double.TryParse(value.ToString(), out number))
            {
                return null;
            }

            _notNull.Process(value);
            _maxProperty.Process(number);
            _minProperty.Process(number);

            // Double addition yields infinity instead of throwing, so the IsInfinity check throws
            // to reach the shared catch. The total is then zeroed, flagged and never updated
            // again.
            if (!_sumOverflow)
            {
                try
                {
                    _sum += number;
                    if (double.IsInfinity(_sum)) throw new OverflowException();
                }
                catch (OverflowException)
                {
                    _sum = 0;
                    _sumOverflow = true;
                }
            }
            if (!_squareSumOverflow)
            {
                try
                {
                    _squareSum += (number * number);
                    if (double.IsInfinity(_squareSum)) throw new OverflowException();
                }
                catch (OverflowException)
                {
                    _squareSum = 0;
                    _squareSumOverflow = true;
                }
            }
            if (!_sumDivideOverflow)
            {
                try
                {
                    // Zero is skipped, so it adds nothing to the reciprocal sum.
                    if (number != 0)
                    {
                        _sumDivide += (1 / number);
                        if (double.IsInfinity(_sumDivide)) throw new OverflowException();
                    }
                } catch (OverflowException)
                {
                    _sumDivide = 0;
                    _sumDivideOverflow = true;
                }
            }
            if (!_productOverflow)
            {
                try
                {
                    // Only positive values enter the product, and 0 marks "no factor yet". For
                    // example, 2, -3, 4 gives 2 * 4 = 8.
                    if (number > 0)
                    {
                        _product = (_product == 0 ? number : _product * number);
                        if (double.IsInfinity(_product)) throw new OverflowException();
                    }
                }
                catch (OverflowException)
                {
                    _product = 0;
                    _productOverflow = true;
                }
            }

            // The first nonzero digit of the raw text is the leading digit, and c - 0x31 maps '1'
            // to index 0. For example, "0.045" counts under digit 4 and "-12" under digit 1.
            string nStr = value.ToString();
            for (int i = 0; i < nStr.Length; i++)
            {
                char c = nStr[i];
                if (char.IsDigit(c) && c != '0')
                {
                    _benford[c - 0x31]++;
                    break;
                }
            }

            // compared as numbers, also where the values are strings
            IComparable iValue = number;
            if (iValue != null)
            {
                // A null field means no value has been seen yet, so the first number becomes both
                // max and min.
                if (_maxValue == null)
                {
                    _maxValue = number;
                } else if (iValue.CompareTo(_maxValue) > 0)
                {
                    _maxValue = number;
                }

                if (_minValue == null)
                {
                    _minValue = number;
                } else if (iValue.CompareTo(_minValue) < 0)
                {
                    _minValue = number;
                }
            }
            return value;
        }

        public void Merge(IDataProperty property)
        {
            NumberProperty other = (NumberProperty)property;
            _notNull.Merge(other._notNull);
            _maxProperty.Merge(other._maxProperty);
            _minProperty.Merge(other._minProperty);

            // Each overflow flag is set if either side had overflowed or if the combined total has
            // become infinite.
            _sum += other._sum;
            _sumOverflow = _sumOverflow || other._sumOverflow || double.IsInfinity(_sum);
            _squareSum += other._squareSum;
            _squareSumOverflow = _squareSumOverflow || other._squareSumOverflow || double.IsInfinity(_squareSum);
            _sumDivide += other._sumDivide;
            _sumDivideOverflow = _sumDivideOverflow || other._sumDivideOverflow || double.IsInfinity(_sumDivide);
            // Since 0 marks an empty product, an empty side leaves the other side's product
            // unchanged.
            _product = (_product == 0 ? other._product : other._product == 0 ? _product : _product * other._product);
            _productOverflow = _productOverflow || other._productOverflow || double.IsInfinity(_product);

            for (int i = 0; i <= _benford.GetUpperBound(0); i++)
            {
                _benford[i] += other._benford[i];
            }

            // Both sides hold boxed doubles, so the IComparable cast compares them as numbers.
            if (other._maxValue != null && (_maxValue == null || ((IComparable)other._maxValue).CompareTo(_maxValue) > 0))
            {
                _maxValue = other._maxValue;
            }
            if (other._minValue != null && (_minValue == null || ((IComparable)other._minValue).CompareTo(_minValue) < 0))
            {
                _minValue = other._minValue;
            }
        }

        public virtual Object Terminate()
        {
            // Count of parsed values. When it is 0, no statistic is computed and every field keeps
            // its value.
            int count = (int)_notNull.Terminate();
            if (count > 0)
            {
                // the trimmed figures need values beyond those trimmed
                if (TrimmedCount > 0 && count > _minProperty.MinValues.Count + _maxProperty.MaxValues.Count)
                {
                    // Subtracts the held extremes from the sums and the count. For example, 10
                    // values with 2 in MaxValues and 2 in MinValues leave count 6.
                    double numberSum = 0;
                    double squareSum = 0;
                    double divideSum = 0;
                    foreach (object o in _maxProperty.MaxValues)
                    {
                        // Converts with InstalledUICulture rather than the current culture.
                        double number = Convert.ToDouble(o, CultureInfo.InstalledUICulture);
                        numberSum += number;
                        squareSum += (number * number);
                        if (number != 0)
                        {
                            divideSum += (1 / number);
                        }
                    }
                    foreach (object o in _minProperty.MinValues)
                    {
                        double number = Convert.ToDouble(o, CultureInfo.InstalledUICulture);
                        numberSum += number;
                        squareSum += (number * number);
                        if (number != 0)
                        {
                            divideSum += (1 / number);
                        }
                    }

                    _sum -= numberSum;
                    _squareSum -= squareSum;
                    _sumDivide -= divideSum;

                    count = count - _minProperty.MinValues.Count - _maxProperty.MaxValues.Count;
                }

                if (!_sumOverflow)
                {
                    _mean = _sum / count;

                    // Population variance, (sum of squares - sum²/n) / n. For 1, 2, 3: (14 - 36/3)
                    // / 3 = 0.667, the deviation is 0.816 and the error is 0.816 / sqrt(3) =
                    // 0.471.
                    _variance = (_squareSum - (_sum * _sum / count)) / count;

                    _stdDev = Convert.ToDouble(Math.Sqrt(Convert.ToDouble(_variance)));

                    _stdErr = _stdDev / Math.Sqrt(count);
                }

                if (_maxValue != null && _minValue != null)
                {
                    // Range uses the untrimmed _maxValue and _minValue, read back through their
                    // string form.
                    _range = Convert.ToDouble(_maxValue.ToString())
                        - Convert.ToDouble(_minValue.ToString());
                }

                // Only when the minimum is positive has every value entered the product. The n-th
                // root then follows; for example, 2 and 8 give sqrt(16) = 4.
                if (!_productOverflow && _minValue != null && Convert.ToDouble(_minValue.ToString()) > 0)
                {
                    _geometricMean = Math.Pow(Convert.ToDouble(_product.ToString()), 1d / count);
                }
                
                if (!_sumDivideOverflow && _sumDivide != 0)
                {
                    // Harmonic mean is n / sum of reciprocals. For 1, 2, 4: 3 / 1.75 = 1.714.
                    _harmonicMean = count / _sumDivide;
                }

                for (int i = 0; i <= _benford.GetUpperBound(0); i++)
                {
                    // Appends "observed (expected) | " for each digit, both formatted as
                    // percentages, with the observed share taken over count.
                    _benfordsLaw += string.Format("{0:P} ({1:P}) | ", _benford[i] / count, _benfordsTable[i]);
                }
            }

            return null;
        }
    }
}
