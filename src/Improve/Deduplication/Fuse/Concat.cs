/*
 * Fusion strategy that collects the distinct string forms of all non-null values and joins them
 * with " | " in first-seen order.
 */
using System;
using System.Collections.Generic;

namespace SolreNia.Improve.Deduplication.Fuse
{
    /// <summary>
    /// Concat all values with |
    /// </summary>
    [Serializable]
    public class Concat : IFuse
    {
        /// <summary>
        /// Holds strings only: Process adds value.ToString() and Merge copies the other list's
        /// strings, so Contains compares text.
        /// </summary>
        private List<object> _list = new List<object>();

        public string Name
        {
            get { return "Common.Concat"; }
        }

        public string Description
        {
            get { return "Concatenates all values separated by a character."; }
        }

        public virtual object Process(object value)
        {
            // Duplicates are detected by their text, so the integer 1 and the string "1" count
            // once.
            if (value != null && !_list.Contains(value.ToString()))
                _list.Add(value.ToString());
            return getConcatenated();
        }

        public object Terminate()
        {
            return getConcatenated();
        }

        public object GetValue()
        {
            return getConcatenated();
        }

        public void Merge(IFuse fuse)
        {
            // The argument must be a Concat. Items already present are skipped; new ones are
            // appended after this list's items.
            foreach (object value in ((Concat)fuse)._list)
                if (!_list.Contains(value))
                    _list.Add(value);
        }

        private string getConcatenated()
        {
            string concatenated = "";
            foreach (string str in _list)
            {
                if (!string.IsNullOrEmpty(str))
                    concatenated += (str + " | ");
            }
            // Empty strings are skipped. Example: ["a","b"] builds "a | b | ", and the trailing
            // separator is cut to give "a | b". An empty list gives "".
            if (concatenated.Length < 3)
                return concatenated;
            return concatenated.Remove(concatenated.Length - 3,3);
        }
    }
}
