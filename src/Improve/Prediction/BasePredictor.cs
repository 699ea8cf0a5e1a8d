/*
 * Checks inputs and hands model building and prediction to subclasses, which override DoBuild and
 * DoPredict; the base versions throw NotImplementedException. Build stores the comma-separated
 * input field list and the class field, checks that they and the table are non-empty, then calls
 * DoBuild. Predict uses that stored list, so Build has to run first. Predict splits the list on
 * commas, requires the row to hold exactly that many values, then calls DoPredict.
 */
using System;
using SolreNia.Data;

namespace SolreNia.Improve.Prediction
{
    [Serializable]
    public abstract class BasePredictor : IPredictor
    {
        private string _fields;
        private string _fieldClass;

        public string Fields
        {
            get
            {
                return _fields;
            }
        }

        public string FieldClass
        {
            get
            {
                return _fieldClass;
            }
        }

        public void Build(string table, string fields, string fieldClass, string where)
        {
            _fields = fields;
            _fieldClass = fieldClass;

            if (String.IsNullOrEmpty(table) || String.IsNullOrEmpty(fields) || String.IsNullOrEmpty(fieldClass))
                throw new ArgumentException("Table, fields and fieldClass cannot be null or empty");

            DoBuild(table, fields, fieldClass, where);
        }

        public object Predict(Row row)
        {
            if (row == null)
                throw new ArgumentException("Row cannot be null or empty");

            // Example: "age,income,city" splits into three names, so the row must carry three
            // values. Nothing is trimmed, so spaces around commas stay in the names but do not
            // change the count.
            string[] strFields = _fields.Split(new char[] { ',' });

            if (strFields.Length != row.Count)
                throw new ArgumentException(String.Format("The predictor needs the values from the following input fields '{0}' (count={1})\nYou pass {2} fields'", _fields, strFields.Length, row.Count));

            try
            {
                return DoPredict(row);
            }
            catch (Exception ex)
            {
                // If the exception message matches this text, ignoring case and outer whitespace,
                // the prediction becomes null instead of an error. Any other exception from
                // DoPredict propagates.
                if (ex.Message.ToLower().Trim() == "Value not defined for given nominal attribute!".ToLower().Trim())
                    return null;
                else
                    throw ex;
            }
        }

        protected virtual void DoBuild(string table, string fields, string fieldClass, string where)
        {
            throw new NotImplementedException();
        }

        protected virtual object DoPredict(Row row)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The Fields and FieldClass lines appear only once Build has set those values.
        /// </summary>
        public override string ToString()
        {
            string s = ("Predictor = " + base.ToString());

            if (_fields != null)
                s += ("\nFields = " + _fields);

            if (_fieldClass != null)
                s += ("\nFieldClass = " + _fieldClass);

            return s;
        }
	}
}
