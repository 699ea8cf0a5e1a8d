/*
 * Exposes single results of FloatingPointProperty and NumberProperty as named IDataProperty
 * entries under "Number." names. Each class forwards Process and Terminate to its base and returns
 * one protected field, and GetValue returns that field without computing anything. The
 * NumberProperty figures are set only in Terminate, so before it their Process returns the
 * previous value, which starts at 0 or an empty string. Several Terminate overrides return the
 * string "Overflow" when a running total their figure needs was flagged.
 */
using System;

namespace SolreNia.Understand.Properties.Number
{
    /// <summary>
    /// Reports how many parsed values have no fractional part, for example "4.0" but not "4.5".
    /// </summary>
    [Serializable]
    public class IntegerCountProperty : FloatingPointProperty, IDataProperty
    {
        public string Name
        {
            get
            {
                return "Number.IntegerCount";
            }
        }

        public string Description
        {
            get
            {
                return "Count of floating point numbers without decimal places.";
            }
        }

        public override object Process(object value)
        {
            base.Process(value);
            // Returns the running count including this value.
            return _integerCount;
        }

        public override object Terminate()
        {
            base.Terminate();
            return _integerCount;
        }

        public object GetValue()
        {
            return _integerCount;
        }
    }

    /// <summary>
    /// Reports the most decimal places seen after trailing zeros are trimmed.
    /// </summary>
    [Serializable]
    public class MaxDecimalPlacesProperty : FloatingPointProperty, IDataProperty
    {
        public string Name
        {
            get
            {
                return "Number.MaxDecimalPlaces";
            }
        }

        public string Description
        {
            get
            {
                return "Maximal count of decimal places.";
            }
        }

        public override object Process(object value)
        {
            base.Process(value);
            return _maxDecimalPlaces;
        }

        public override object Terminate()
        {
            base.Terminate();
            return _maxDecimalPlaces;
        }

        public object GetValue()
        {
            return _maxDecimalPlaces;
        }
    }

    /// <summary>
    /// Reports the fewest decimal places seen; it stays 0 until a value has been processed.
    /// </summary>
    [Serializable]
    public class MinDecimalPlacesProperty : FloatingPointProperty, IDataProperty
    {
        public string Name
        {
            get
            {
                return "Number.MinDecimalPlaces";
            }
        }

        public string Description
        {
            get
            {
                return "Minimal count of decimal places.";
            }
        }

        public override object Process(object value)
        {
            base.Process(value);
            return _minDecimalPlaces;
        }

        public override object Terminate()
        {
            base.Terminate();
            return _minDecimalPlaces;
        }

        public object GetValue()
        {
            return _minDecimalPlaces;
        }
    }

    /// <summary>
    /// Reports the n-th root of the product of positive values, computed only when the smallest
    /// value is above zero.
    /// </summary>
    [Serializable]
    public class GeometricMeanProperty : NumberProperty, IDataProperty
    {
        public string Name
        {
            get
            {
                return "Number.GeometricMean";
            }
        }

        public string Description
        {
            get
            {
                return "";
            }
        }

        public override object Process(object value)
        {
            base.Process(value);
            return _geometricMean;
        }

        public override object Terminate()
        {
            base.Terminate();
            // Checked after base.Terminate, so the flag reflects all values, including merged
            // partials.
            if (_productOverflow)
            {
                return "Overflow";
            }
            return _geometricMean;
        }

        public object GetValue()
        {
            return _geometricMean;
        }
    }

    /// <summary>
    /// Reports n divided by the sum of reciprocals, with zeros left out of that sum.
    /// </summary>
    [Serializable]
    public class HarmonicMeanProperty : NumberProperty, IDataProperty
    {
        public string Name
        {
            get
            {
                return "Number.HarmonicMean";
            }
        }

        public string Description
        {
            get
            {
                return "";
            }
        }

        public override object Process(object value)
        {
            base.Process(value);
            return _harmonicMean;
        }

        public override object Terminate()
        {
            base.Terminate();
            // Returns "Overflow" only for the reciprocal sum; a zero reciprocal sum leaves the
            // result at 0.
            if (_sumDivideOverflow)
            {
                return "Overflow";
            }
            return _harmonicMean;
        }

        public object GetValue()
        {
            return _harmonicMean;
        }
    }

    /// <summary>
    /// Reports, per leading digit 1 to 9, the observed share followed by the expected share in
    /// parentheses.
    /// </summary>
    [Serializable]
    public class BenfordsLawProperty : NumberProperty, IDataProperty
    {
        public string Name
        {
            get
            {
                return "Number.BenfordsLaw";
            }
        }

        public string Description
        {
            get
            {
                return "Distribution of numbers by Benford. In parentheses are the original distribution value.";
            }
        }

        public override object Process(object value)
        {
            base.Process(value);
            // Stays an empty string until Terminate builds it.
            return _benfordsLaw;
        }

        public override object Terminate()
        {
            base.Terminate();
            return _benfordsLaw;
        }

        public object GetValue()
        {
            return _benfordsLaw;
        }
    }

    /// <summary>
    /// Reports max minus min over all parsed values; trimming does not apply.
    /// </summary>
    [Serializable]
    public class RangeProperty : NumberProperty, IDataProperty
    {
        public string Name
        {
            get
            {
                return "Number.Range";
            }
        }

        public string Description
        {
            get
            {
                return "";
            }
        }

        public override object Process(object value)
        {
            base.Process(value);
            return _range;
        }

        public override object Terminate()
        {
            base.Terminate();
            return _range;
        }

        public object GetValue()
        {
            return _range;
        }
    }

    /// <summary>
    /// Reports the standard deviation divided by sqrt(n).
    /// </summary>
    [Serializable]
    public class StdErrProperty : NumberProperty, IDataProperty
    {
        public string Name
        {
            get
            {
                return "Number.StdErr";
            }
        }

        public string Description
        {
            get
            {
                return "Standard error.";
            }
        }

        public override object Process(object value)
        {
            base.Process(value);
            return _stdErr;
        }

        public override object Terminate()
        {
            base.Terminate();
            // Both the sum and the sum of squares feed this figure, so either overflow voids it.
            if (_sumOverflow || _squareSumOverflow)
            {
                return "Overflow";
            }
            return _stdErr;
        }

        public object GetValue()
        {
            return _stdErr;
        }
    }

    /// <summary>
    /// Reports the square root of the population variance.
    /// </summary>
    [Serializable]
    public class StdDevProperty : NumberProperty, IDataProperty
    {
        public string Name
        {
            get
            {
                return "Number.StdDev";
            }
        }

        public string Description
        {
            get
            {
                return "Standard deviation.";
            }
        }

        public override object Process(object value)
        {
            base.Process(value);
            return _stdDev;
        }

        public override object Terminate()
        {
            base.Terminate();
            if (_sumOverflow || _squareSumOverflow)
            {
                return "Overflow";
            }
            return _stdDev;
        }

        public object GetValue()
        {
            return _stdDev;
        }
    }

    /// <summary>
    /// Reports the population variance, after trimming when TrimmedCount is above zero.
    /// </summary>
    [Serializable]
    public class VarianceProperty : NumberProperty, IDataProperty
    {
        public string Name
        {
            get
            {
                return "Number.Variance";
            }
        }

        public string Description
        {
            get
            {
                return "";
            }
        }

        public override object Process(object value)
        {
            base.Process(value);
            return _variance;
        }

        public override object Terminate()
        {
            base.Terminate();
            if (_sumOverflow || _squareSumOverflow)
            {
                return "Overflow";
            }
            return _variance;
        }

        public object GetValue()
        {
            return _variance;
        }
    }

    /// <summary>
    /// Reports sum / n, after trimming when TrimmedCount is above zero.
    /// </summary>
    [Serializable]
    public class MeanProperty : NumberProperty, IDataProperty
    {
        public string Name
        {
            get
            {
                return "Number.Mean";
            }
        }

        public string Description
        {
            get
            {
                return "";
            }
        }

        public override object Process(object value)
        {
            base.Process(value);
            return _mean;
        }

        public override object Terminate()
        {
            base.Terminate();
            // The mean depends only on the sum, so only that flag is checked.
            if (_sumOverflow)
            {
                return "Overflow";
            }
            return _mean;
        }

        public object GetValue()
        {
            return _mean;
        }
    }

    /// <summary>
    /// Reports the product of the positive values, unaffected by trimming.
    /// </summary>
    [Serializable]
    public class ProductProperty : NumberProperty, IDataProperty
    {
        public string Name
        {
            get
            {
                return "Number.Product";
            }
        }

        public string Description
        {
            get
            {
                return "";
            }
        }

        public override object Process(object value)
        {
            base.Process(value);
            return _product;
        }

        public override object Terminate()
        {
            base.Terminate();
            if (_productOverflow)
            {
                return "Overflow";
            }
            return _product;
        }

        public object GetValue()
        {
            return _product;
        }
    }
}
