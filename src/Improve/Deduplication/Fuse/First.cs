/*
 * Fusion strategy that keeps the first non-null value it receives; DBNull marks that none has
 * arrived yet.
 */
using System;

namespace SolreNia.Improve.Deduplication.Fuse
{
    /// <summary>
    /// Returns the first not null value.
    /// </summary>
    [Serializable]
    public class First : IFuse
    {
        private object _firstNotNull = DBNull.Value;
        
        public string Name
        {
            get { return "Common.First"; }
        }

        public string Description
        {
            get { return "Returns the first not null value."; }
        }

        public virtual object Process(object value)
        {
            // Later values never replace a value already stored.
            if (value != null)
                if (_firstNotNull == DBNull.Value)
                    _firstNotNull = value;
            return _firstNotNull;
        }

        public object Terminate()
        {
            return _firstNotNull;
        }

        public object GetValue()
        {
            return _firstNotNull;
        }

        public void Merge(IFuse fuse)
        {
            // Only a partial without a value takes the other's value, which may itself still be
            // DBNull.
            if (_firstNotNull == DBNull.Value)
                _firstNotNull = fuse.GetValue();
        }
    }
}
