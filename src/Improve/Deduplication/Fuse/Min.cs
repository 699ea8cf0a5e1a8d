/*
 * Fusion strategy that keeps the smallest non-null value according to IComparable; the result is
 * null until a value arrives.
 */
using System;

namespace SolreNia.Improve.Deduplication.Fuse
{
    [Serializable]
    public class Min : IFuse
    {
        private object _minValue;

        public string Name
        {
            get { return "Common.Min"; }
        }

        public string Description
        {
            get { return "Minimum value."; }
        }

        public virtual object Process(object value)
        {
            if (value != null)
            {
                // The first non-null value is stored without any comparison.
                if (_minValue == null)
                {
                    _minValue = value;
                    return _minValue;
                }
                else
                {
                    IComparable c = value as IComparable;
                    // After the first value, inputs that are not IComparable are ignored. Because
                    // the comparison is strict, a tie keeps the earlier value.
                    if (c != null && c.CompareTo(_minValue) < 0)
                        _minValue = value;
                }
            }

            return _minValue;
        }

        public object Terminate()
        {
            return _minValue;
        }

        public object GetValue()
        {
            return _minValue;
        }

        public void Merge(IFuse fuse)
        {
            // Merging feeds the other partial's minimum through Process, so only a smaller value
            // replaces this one.
            Process(fuse.GetValue());
        }
    }
}
