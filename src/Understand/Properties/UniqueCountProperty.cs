using System;
using System.Collections.Generic;

namespace SolreNia.Understand.Properties
{
    /// <summary>
    /// Property counts unique values.
    /// </summary>
    [Serializable]
    public class UniqueCountProperty : IDataProperty
    {
        /// <summary>
        /// Keyed by ToString, so 1 and "1" count as one value. "A" and "a" are two, under the
        /// default string comparer.
        /// </summary>
        private Dictionary<string, int> _frequency = new Dictionary<string, int>();


        /// <summary>
        /// <see cref="IDataProperty.Name" />
        /// </summary>
        public string Name
        {
            get
            {
                return "Common.UniqueCount";
            }
        }


        /// <summary>
        /// <see cref="IDataProperty.Description" />
        /// </summary>
        public string Description
        {
            get
            {
                return "Count of unique values.";
            }
        }


        /// <summary>
        /// <see cref="IDataProperty.Process(Object)" />
        /// </summary>
        /// <param name="value">this value will help us to determine quality of the value</param>
        /// <returns>count of unique values</returns>
        public virtual object Process(object value)
        {
            //increment count of the values
            if (value != null && !(value is DBNull))
            {
                // Null and DBNull are not counted.
                if (_frequency.ContainsKey(value.ToString()))
                {
                    _frequency[value.ToString()]++;
                }
                else
                {
                    _frequency[value.ToString()] = 1;
                }
            }
            // Returns the number of distinct keys; the per-key counts do not affect it.
            return _frequency.Count;
        }


        /// <summary>
        /// <see cref="IDataProperty.Terminate" />
        /// </summary>
        /// <returns>count of the unique values</returns>
        public object Terminate()
        {
            return _frequency.Count;
        }


        /// <summary>
        /// <see cref="IDataProperty.GetValue()" />
        /// </summary>
        /// <returns>aggregated value</returns>
        public object GetValue()
        {
            return _frequency.Count;
        }


        /// <summary>
        /// <see cref="IDataProperty.Merge" />
        /// </summary>
        public void Merge(IDataProperty property)
        {
            // The other property must be a UniqueCountProperty. Example: {a:2, b:1} merged with
            // {b:3, c:1} gives {a:2, b:4, c:1} and a count of 3.
            foreach (KeyValuePair<string, int> pair in ((UniqueCountProperty)property)._frequency)
            {
                int count;
                _frequency.TryGetValue(pair.Key, out count);
                _frequency[pair.Key] = count + pair.Value;
            }
        }


    }

}
