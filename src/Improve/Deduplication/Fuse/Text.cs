/*
 * Tracks both the shortest and the longest non-empty string form seen so far. LongestText and
 * ShortestText each report one of the two.
 */
using System;
using System.Data.SqlTypes;

namespace SolreNia.Improve.Deduplication.Fuse
{
    [Serializable]
    public class Text
    {
        /// <summary>
        /// Starts at int.MaxValue so that the first non-empty text is always shorter. The longest
        /// length starts at 0 for the same reason.
        /// </summary>
        private int _shortestTextLength = int.MaxValue;//case text = null;
        private int _longestTextLength;//case text=null
        protected SqlString _shortestText;
        protected SqlString _longestText;

        public virtual object Process(object value)
        {
            if (value != null)
            {
                int k = value.ToString().Length;
                // Nulls and empty strings are never recorded. The comparisons are strict, so of
                // two texts with equal length the first one is kept.
                if (k > 0)
                {
                    if (_shortestTextLength > k)
                    {
                        _shortestTextLength = k;
                        _shortestText = (SqlString)value.ToString();
                    }
                    if (_longestTextLength < k)
                    {
                        _longestTextLength = k;
                        _longestText = (SqlString)value.ToString();
                    }
                }
            }
            // Returns the input unchanged; the subclasses return their tracked text instead.
            return value;
        }

        public virtual object Terminate()
        {
            return null;
        }

        public void Merge(IFuse fuse)
        {
            // The other fuse must derive from Text. Replaying its two kept texts through Process
            // is enough to update both extremes here.
            Text other = (Text)fuse;
            if (!other._shortestText.IsNull)
                Process(other._shortestText.Value);
            if (!other._longestText.IsNull)
                Process(other._longestText.Value);
        }
    }
}
