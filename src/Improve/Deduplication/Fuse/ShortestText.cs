/*
 * Fusion strategy that reports the shortest non-empty text, reusing the length tracking in Text.
 */
using System;
using System.Data.SqlTypes;

namespace SolreNia.Improve.Deduplication.Fuse
{
    [Serializable]
    public class ShortestText : Text, IFuse
    {
        public string Name
        {
            get { return "Text.ShortestText"; }
        }

        public string Description
        {
            get { return "Returns the shortest text."; }
        }

        public override object Process(object value)
        {
            base.Process(value);
            return _shortestText;
        }

        public override object Terminate()
        {
            // Text.Terminate returns null, so its result is ignored and the tracked text is
            // returned instead.
            base.Terminate();
            return _shortestText;
        }

        public object GetValue()
        {
            return _shortestText;
        }
    }
}
