/*
 * Fusion strategy that reports the longest non-empty text. It reuses the length tracking in Text
 * and returns _longestText instead of the raw input.
 */
using System;
using System.Data.SqlTypes;

namespace SolreNia.Improve.Deduplication.Fuse
{
    /// <summary>
    /// Returns the longest text.
    /// </summary>
    [Serializable]
    public class LongestText : Text, IFuse
    {
        public string Name
        {
            get { return "Text.Longest"; }
        }

        public string Description
        {
            get { return "Length of the longest text."; }
        }

        public override object Process(object value)
        {
            base.Process(value);
            return _longestText;
        }

        public override object Terminate()
        {
            // Text.Terminate returns null, so its result is ignored and the tracked text is
            // returned instead.
            base.Terminate();
            return _longestText;
        }

        public object GetValue()
        {
            return _longestText;
        }
    }
}
