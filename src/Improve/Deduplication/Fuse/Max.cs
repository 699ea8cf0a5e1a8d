/*
 * Fusion strategy that keeps the greatest non-null value according to IComparable; the result is
 * null until a value arrives.
 */
using System;

namespace SolreNia.Improve.Deduplication.Fuse
{
    /// <summary>
    /// Maximum value.
    /// </summary>
    [Serializable]
    public class Max : IFuse
    {
        private object _maxValue;

        public string Name
        {
            get { return "Common.Max"; }
        }

        public string Description
        {
            get { return "Maximum value."; }
        }

        public virtual object Process(object value)
        {
            if (value != null)
            {
                // The first non-null value is stored without any comparison.
                if (_maxValue == null)
                {
                    _maxValue = value;
                    return _maxValue;
                }
                else
                {
                    IComparable c = value as IComparable;
                    // After the first value, inputs that are not IComparable are ignored. Because
                    // the comparison is strict, a tie keeps the earlier value.
                    if (c != null && c.CompareTo(_maxValue) > 0)
                        _maxValue = value;
                }
            }

            return _maxValue;
        }

        public object Terminate()
        {
            return _maxValue;
        }

        public object GetValue()
        {
            return _maxValue;
        }

        public void Merge(IFuse fuse)
        {
            // Merging feeds the other partial's maximum through Process, so only a larger value
            // replaces this one.
            Process(fuse.GetValue());
        }
    }
}
