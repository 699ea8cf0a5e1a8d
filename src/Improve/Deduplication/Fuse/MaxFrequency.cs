/*
 * Fusion strategy that counts each non-null value by its string form and reports the string with
 * the highest count. It returns null when nothing has been counted.
 */
using System;
using System.Collections.Generic;

namespace SolreNia.Improve.Deduplication.Fuse
{
    /// <summary>
    /// Returns the most frequently occurring value.
    /// </summary>
    [Serializable]
    public class MaxFrequency : IFuse
    {
        /// <summary>
        /// Maps a value's ToString text to how often it was seen. Because the keys are strings, the
        /// result is always a string or null.
        /// </summary>
        Dictionary<string, int> _dictionary = new Dictionary<string, int>();

        public string Name
        {
            get { return "Common.MaxFrequency"; }
        }

        public string Description
        {
            get { return "Returns the most frequently occurring value."; }
        }

        public virtual object Process(object value)
        {
            if (value != null)
            {
                string v = value.ToString();
                if (!_dictionary.ContainsKey(v))
                    _dictionary.Add(v, 1);
                else
                    _dictionary[v] = _dictionary[v] + 1;
            }

            return getMaxFrequency();
        }

        public object Terminate()
        {
            return getMaxFrequency();
        }

        public object GetValue()
        {
            return getMaxFrequency();
        }

        public void Merge(IFuse fuse)
        {
            foreach (KeyValuePair<string, int> pair in ((MaxFrequency)fuse)._dictionary)
            {
                int count;
                // TryGetValue leaves count at 0 for a key not seen here, so counts add up: 2 here
                // and 3 in the other partial give 5.
                _dictionary.TryGetValue(pair.Key, out count);
                _dictionary[pair.Key] = count + pair.Value;
            }
        }

        private string getMaxFrequency()
        {
            // A key must strictly beat the current maximum, so on a tie the key the dictionary
            // enumerates first wins. For {a:2, b:2} the result is whichever of a and b comes
            // first.
            string maxFrequency = null;
            int max = 0;
            foreach (string key in _dictionary.Keys)
            {
                if (_dictionary[key] > max)
                {
                    max = _dictionary[key];
                    maxFrequency = key;
                }
            }

            return maxFrequency;
        }
    }
}
