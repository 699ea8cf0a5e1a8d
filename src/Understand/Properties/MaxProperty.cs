using System;
using System.Collections;

namespace SolreNia.Understand.Properties
{
    /// <summary>
    /// Property finds out maximum values.
    /// </summary>
    [Serializable]
    public class MaxProperty : IDataProperty
    {
        /// <summary>
        /// Holds at most _maxCount distinct values in ascending order, with the smallest kept value
        /// at index 0.
        /// </summary>
        private ArrayList _maxValues = new ArrayList();
        private int _maxCount = 5;


        /// <summary>
        /// <see cref="IDataProperty.Name" />
        /// </summary>
        public string Name
        {
            get
            {
                return "Common.Max";
            }
        }


        /// <summary>
        /// <see cref="IDataProperty.Description" />
        /// </summary>
        public string Description
        {
            get
            {
                return "Maximum values.";
            }
        }


        /// <summary>
        /// Gets and sets count of maximum values.
        /// </summary>
        public int MaxCount
        {
            get
            {
                return _maxCount;
            }
            set
            {
                _maxCount = value;
            }
        }


        /// <summary>
        /// Gets list of maximum values.
        /// </summary>
        public IList MaxValues
        {
            get
            {
                return _maxValues;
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
                    while (pos < _maxValues.Count)
                    {
                        // The scan stops at the first larger element. An equal element marks a
                        // duplicate (pos = -1), which is not stored.
                        int i = val.CompareTo(_maxValues[pos]);

                        if (i < 0)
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
                        // With a full list, a value smaller than all kept ones (pos 0) is dropped.
                        // Example with MaxCount 3 and [2, 5, 9]: 7 goes in at index 2, giving [2,
                        // 5, 7, 9], then 2 is removed, leaving [5, 7, 9].
                        if (pos > 0 || _maxValues.Count < _maxCount)
                        {
                            // insert the value in the array
                            _maxValues.Insert(pos, value);

                            // remove extra item
                            if (_maxValues.Count > _maxCount)
                            {
                                _maxValues.RemoveAt(0);
                            }
                        }
                    }

                } // if(val != null)
            } // if (value != null)

            return getMaxValues(false);
        }


        /// <summary>
        /// <see cref="IDataProperty.Terminate" />
        /// </summary>
        /// <returns></returns>
        public object Terminate()
        {
            // Terminate lists the largest value first; Process and GetValue list the smallest
            // first.
            return getMaxValues(true);
        }


        /// <summary>
        /// <see cref="IDataProperty.GetValue()" />
        /// </summary>
        /// <returns>aggregated value</returns>
        public object GetValue()
        {
            return getMaxValues(false);
        }


        /// <summary>
        /// <see cref="IDataProperty.Merge" />
        /// </summary>
        public void Merge(IDataProperty property)
        {
            // The other property must be a MaxProperty. Its values are replayed through Process,
            // so duplicates and values below the kept range are dropped.
            foreach (object value in ((MaxProperty)property).MaxValues)
            {
                Process(value);
            }
        }


        /// <summary>
        /// transform the list of maximum values into one single string
        /// </summary>
        private string getMaxValues(bool reverse)
        {
            ArrayList valueList = new ArrayList(_maxValues.Count);
            // Reverse changes the stored list itself, not a copy.
            if (reverse) _maxValues.Reverse();
            foreach (object val in _maxValues)
            {
                valueList.Add(val.ToString());
            }

            // Values are joined with " | "; an empty list gives an empty string.
            return string.Join(" | ", (string[])valueList.ToArray(typeof(string)));
        }


    }

}
