using System;
using System.Collections;

namespace SolreNia.Understand.Properties
{
    /// <summary>
    /// Property finds out minimum values.
    /// </summary>
    [Serializable]
    public class MinProperty : IDataProperty
    {
        /// <summary>
        /// Holds at most _minCount distinct values in descending order, with the largest kept value
        /// at index 0.
        /// </summary>
        private ArrayList _minValues = new ArrayList();
        private int _minCount = 5;


        /// <summary>
        /// <see cref="IDataProperty.Name" />
        /// </summary>
        public string Name
        {
            get
            {
                return "Common.Min";
            }
        }


        /// <summary>
        /// <see cref="IDataProperty.Description" />
        /// </summary>
        public string Description
        {
            get
            {
                return "Minimum values.";
            }
        }


        /// <summary>
        /// Gets and sets count of minimum values.
        /// </summary>
        public int MinCount
        {
            get
            {
                return _minCount;
            }
            set
            {
                _minCount = value;
            }
        }


        /// <summary>
        /// Gets list of minimum values.
        /// </summary>
        public IList MinValues
        {
            get
            {
                return _minValues;
            }
        }


        /// <summary>
        /// <see cref="DataTypeProperty.Process" />
        /// </summary>
        /// <param name="value">this value will help us to determine quality of the value</param>
        /// <returns></returns>
        public virtual object Process(object value)
        {
            // Null and values that are not IComparable are ignored. Kept values must be mutually
            // comparable; built-in CompareTo throws ArgumentException for an object of another
            // type.
            if (value != null)
            {
                IComparable val = value as IComparable;
                if (val != null)
                {
                    int pos = 0;

                    // find out position in the array
                    while (pos < _minValues.Count)
                    {
                        // The scan stops at the first smaller element. An equal element marks a
                        // duplicate (pos = -1), which is not stored.
                        int i = val.CompareTo(_minValues[pos]);

                        if (i > 0)
                        {
                            break;
                        }
                        else if (i == 0)
                        {
                            pos = -1;
                            break;
                        }
                        pos++;
                    }

                    // insert the value
                    if (pos >= 0)
                    {
                        // With a full list, a value larger than all kept ones (pos 0) is dropped.
                        // Example with MinCount 3 and [9, 5, 2]: 4 goes in at index 2, giving [9,
                        // 5, 4, 2], then 9 is removed, leaving [5, 4, 2].
                        if (pos > 0 || _minValues.Count < _minCount)
                        {
                            // insert the value in the array
                            _minValues.Insert(pos, value);

                            // remove extra item
                            if (_minValues.Count > _minCount)
                            {
                                _minValues.RemoveAt(0);
                            }
                        }
                    }

                } // if(val != null)
            } // if (value != null)

            return getMinValues(false);
        }


        /// <summary>
        /// <see cref="IDataProperty.Terminate" />
        /// </summary>
        /// <returns></returns>
        public object Terminate()
        {
            // Terminate lists the smallest value first, e.g. "2 | 4 | 5"; Process and GetValue
            // list the largest first.
            return getMinValues(true);
        }


        /// <summary>
        /// <see cref="IDataProperty.GetValue()" />
        /// </summary>
        /// <returns>aggregated value</returns>
        public object GetValue()
        {
            return getMinValues(false);
        }


        /// <summary>
        /// <see cref="IDataProperty.Merge" />
        /// </summary>
        public void Merge(IDataProperty property)
        {
            // The other property must be a MinProperty. Its values are replayed through Process,
            // so duplicates and values above the kept range are dropped.
            foreach (object value in ((MinProperty)property).MinValues)
            {
                Process(value);
            }
        }


        /// <summary>
        /// transform the list of minimum values into one single string
        /// </summary>
        private string getMinValues(bool reverse)
        {
            ArrayList valueList = new ArrayList(_minValues.Count);
            // Reverse changes the stored list itself, not a copy.
            if (reverse) _minValues.Reverse();
            foreach (object val in _minValues)
            {
                valueList.Add(val.ToString());
            }

            return String.Join(" | ", (string[])valueList.ToArray(typeof(string)));
        }


    }

}
