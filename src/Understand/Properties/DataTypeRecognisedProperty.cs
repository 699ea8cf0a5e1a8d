/*
 * Infers one column type from a stream of values. Process passes each non-null value's text to
 * TextTools.GetDataType together with the type found so far, so the type only widens. Terminate
 * names the result, as a SQL type name while Translate is on, and Merge keeps the wider of two
 * partial results.
 */
using System;
using System.Data.SqlTypes;

namespace SolreNia.Understand.Properties
{
    [Serializable]
    public class DataTypeRecognisedProperty : IDataProperty
    {
        private Type _actualDataType;
        private bool _translate = true;

        #region IDataProperty Members

        public string Name
        {
            get { return "Common.DataTypeRecognised"; }
        }

        public string Description
        {
            get { return "Recognised data type."; }
        }

        /// <summary>
        /// Should the typename be translated into UNITY's data types?
        /// </summary>
        public bool Translate
        {
            get { return _translate; }
            set { _translate = value; }
        }

        public object Process(object value)
        {
            if (value != null)
                _actualDataType = TextTools.GetDataType(value.ToString(), _actualDataType);
            return _actualDataType;
        }

        public object Terminate()
        {
            // "Unknown" means no non-null value was ever processed.
            if (_actualDataType == null)
                return "Unknown";

            if (_translate)
                return TextTools.TranslateDataType(_actualDataType);
            return _actualDataType.ToString();
        }

        public object GetValue()
        {
            return _actualDataType;
        }

        public void Merge(IDataProperty property)
        {
            // TextTools.GetDataType widens the type in this order; the wider of both types holds all values
            Type[] order = { typeof(bool), typeof(ushort), typeof(uint), typeof(ulong), typeof(short), typeof(int), typeof(long), typeof(float),
                typeof(double), typeof(decimal), typeof(DateTime), typeof(SqlDateTime), typeof(SqlMoney), typeof(string) };
            Type other = ((DataTypeRecognisedProperty)property)._actualDataType;
            // Keeps whichever type sits later in the order. For example, this bool and other int
            // give indexes 0 and 5, so int wins. A null other leaves this unchanged.
            if (other != null && (_actualDataType == null || Array.IndexOf(order, other) > Array.IndexOf(order, _actualDataType)))
                _actualDataType = other;
        }
        #endregion
    }
}
