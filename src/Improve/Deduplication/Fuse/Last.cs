/*
 * Fusion strategy that keeps the most recent non-null value; DBNull marks that none has arrived
 * yet.
 */
using System;

namespace SolreNia.Improve.Deduplication.Fuse
{
    /// <summary>
    /// Returns the last not null value.
    /// </summary>
    [Serializable]
    public class Last : IFuse
    {
        private object _lastNotNull = DBNull.Value;

        public string Name
        {
            get { return "Common.Last"; }
        }

        public string Description
        {
            get { return "Returns the last not null value."; }
        }

        public virtual object Process(object value)
        {
            // Null inputs leave the previous value in place.
            if (value != null)
                _lastNotNull = value;

            return _lastNotNull;
        }

        public object Terminate()
        {
            return _lastNotNull;
        }

        public object GetValue()
        {
            return _lastNotNull;
        }

        public void Merge(IFuse fuse)
        {
            // When the other partial has a value, that value wins over this one, so the merged
            // result depends on merge order.
            if (fuse.GetValue() != DBNull.Value)
                _lastNotNull = fuse.GetValue();
        }
    }
}
