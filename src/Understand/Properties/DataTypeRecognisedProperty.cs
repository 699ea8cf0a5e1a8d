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
        #endregion
    }
}
