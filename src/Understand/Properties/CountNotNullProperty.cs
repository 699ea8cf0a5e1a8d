using System;

namespace SolreNia.Understand.Properties
{
    /// <summary>
    /// Property accumulates count of not null values.
    /// </summary>
    [Serializable]
    public class CountNotNullProperty : CountNullProperty
    {
        /// <summary>
        /// <see cref="IDataProperty.Name" />
        /// </summary>
        public override string Name
        {
            get
            {
                // This name fills the Name column of the result rows.
                return "Common.CountNotNull";
            }
        }


        /// <summary>
        /// <see cref="IDataProperty.Description" />
        /// </summary>
        public override string Description
        {
            get
            {
                return "Count of values except NULL.";
            }
        }


        /// <summary>
        /// <see cref="IDataProperty.Process(Object)" />
        /// </summary>
        /// <param name="value">this value will help us to determine quality of the value</param>
        /// <returns>count of not null values</returns>
        public override object Process(object value)
        {
            // Only null is skipped; the callers shown turn DBNull into null first. The running
            // count is returned, so each call reports the total so far.
            if (value != null)
            {
                _count++;
            }
            return _count;
        }


    }

}
