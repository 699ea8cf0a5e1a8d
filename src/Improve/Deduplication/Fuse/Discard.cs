/*
 * Fusion strategy that keeps a value only while every non-null input compares equal to the first
 * one. After any mismatch it reports DBNull from then on.
 */
using System;

namespace SolreNia.Improve.Deduplication.Fuse
{
    /// <summary>
    /// Returns only a value, if they are all equal, otherwise null.
    /// </summary>
    [Serializable]
    public class Discard : IFuse
    {
        /// <summary>
        /// DBNull marks both "no value yet" and "conflict"; _equal tells the two apart.
        /// </summary>
        private object _discardValue = DBNull.Value;
        private bool _equal = true;

        public string Name
        {
            get { return "Common.Discard"; }
        }

        public string Description
        {
            get { return "Returns only a value, if they are all equal, otherwise null"; }
        }

        public virtual object Process(object value)
        {
            // Once a conflict has been seen, no later input can restore a value.
            if (!_equal)
                return DBNull.Value;

            if (value != null)
            {
                if (_discardValue == DBNull.Value)
                {
                    _discardValue = value;
                    return _discardValue;
                }

                // Check if values are equal
                IComparable cv = value as IComparable;
                // Inputs that are not IComparable are never compared and leave the stored value as
                // it is. Example: the inputs 5, 5, 7 store 5; then 7 compares non-zero and clears
                // it.
                if (cv != null && cv.CompareTo(_discardValue) != 0)
                {
                    // Not all values are equal
                    _discardValue = DBNull.Value;
                    _equal = false;
                }
            }

            return _discardValue;
        }

        public object Terminate()
        {
            return _discardValue;
        }

        public object GetValue()
        {
            return _discardValue;
        }

        public void Merge(IFuse fuse)
        {
            // A conflict in the other partial is a conflict here too
            Discard other = (Discard)fuse;
            // A conflicting partial clears this one. Otherwise its agreed value, if it has one,
            // goes through Process and is compared like any other input.
            if (!other._equal)
            {
                _discardValue = DBNull.Value;
                _equal = false;
            }
            else if (other._discardValue != DBNull.Value)
                Process(other._discardValue);
        }
    }
}
