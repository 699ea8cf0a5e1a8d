/*
 * Predicts a value by looking the input up in a table. DoBuild reads the types of the given input
 * fields and prepares a parameterized SELECT of the class field, with one equality per input field
 * plus an optional filter. DoPredict binds the input row's values to those parameters in order and
 * returns the class value of the matching row. When several rows match, ResolveMultipleValues
 * decides between the first, the last or an error.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using SolreNia.Data;

namespace SolreNia.Improve.Prediction
{
  [Serializable]
  public class LookupPredictor:BasePredictor
  {
    #region ResolveFunction

    /// <summary>
    /// First returns the first row, Last reads on and returns the final row, and Error throws when
    /// a second row arrives.
    /// </summary>
    public enum ResolveFunction
    {
      First,
      Error,
      Last
    };

    #endregion

    ResolveFunction _resolveMultipleValues = ResolveFunction.Error;
    public ResolveFunction ResolveMultipleValues
    {
      get { return _resolveMultipleValues; }
      set { _resolveMultipleValues = value; }
    }

    private string _sql;
    private string[] _parameterNames;
    private Type[] _parameterTypes;
    private string _fieldClass;
    private string _fields;
    private string _table;



    #region Predictor

    ///<summary>
    /// Builds the predictor
    ///</summary>
    ///<param name="table">Name of the lookup table</param>
    ///<param name="fields">Fields in the lookup table</param>
    ///<param name="fieldClass">Field in the predictive table to learn from</param>
    ///<param name="where">Filters the lookup table with an optional where clause</param>
    protected override void DoBuild(string table, string fields, string fieldClass, string where)
    {
      // Cleared first so that a failing schema query leaves the predictor unbuilt, which DoPredict
      // rejects.
      _sql = null;
      _parameterNames = null;
      _parameterTypes = null;
      // Build Prediction SQL
      string sql = "SELECT " + fields + " FROM " + table + " WHERE 1=2";
      string clause = "";
      // The nth name in the list is paired with the nth returned column, so "Zip, City" yields
      // "Zip = @par1 AND City = @par2 AND ".
      string[] parametersFromDB = fields.Split(new char[] { ',' },StringSplitOptions.RemoveEmptyEntries);
      using (SolreNia.Data.Providers.SqlServerProvider prov = new SolreNia.Data.Providers.SqlServerProvider())
      {
        IReader rd = prov.GetTableReader(sql);
        _parameterNames = new string[rd.Columns.Count];
        _parameterTypes = new Type[rd.Columns.Count];
        for (int n = 0; n < rd.Columns.Count; n++)
        {
          Column c = rd.Columns[n];
          _parameterNames[n] = String.Format("@par{0}", n + 1);
          _parameterTypes[n] = c.Type;
          clause += String.Format("{0} = @par{1} AND ",parametersFromDB[n].Trim(), n + 1);
        }
        // Without a filter the trailing " AND " (five characters) is cut, giving "Zip = @par1 AND
        // City = @par2"; otherwise the filter follows the last AND.
        if(String.IsNullOrEmpty(where))
          clause = clause.Remove(clause.Length - 5, 5);
        else
          clause += where;
      }
      _sql = String.Format("SELECT {0} FROM {1} WHERE {2}", fieldClass, table, clause);
      _fieldClass = fieldClass;
      _fields = fields;
      _table = table;
    }

    protected override object DoPredict(Row inputRow)
    {
      if (_parameterNames == null || _parameterTypes == null || _sql == null)
        throw new Exception("Cannot predict a value, e.g. no predictor is build or the predictor is wrong");

      // The input must carry exactly one value per built field.
      if (_parameterNames.Length != inputRow.Values.Length)
        throw new Exception(String.Format("Passed number of columns ({0}) is different from build number of columns ({1})", inputRow.Count, _parameterNames.Length));
      
      // Prediction. Retrieve lookup
      SqlParameter[] parameters = new SqlParameter[_parameterNames.Length];
      for (int n = 0; n < _parameterNames.Length; n++)
      {
        // Parameters are made in build order, so the i-th input value binds to @par(i+1) and hence
        // to the i-th field.
        parameters[n] = new SqlParameter(_parameterNames[n], _parameterTypes[n]);
        parameters[n].Direction = ParameterDirection.Input;
      }
      for (int i = 0; i < inputRow.Count; i++)
        parameters[i].Value = inputRow.Values[i];
      using (SolreNia.Data.Providers.SqlServerProvider prov = new SolreNia.Data.Providers.SqlServerProvider())
      {
        IReader rd = prov.GetTableReader(_sql, parameters);
        // A null first row means no match, and the prediction is null.
        Row result = rd.Read(0);
        if (result == null)
          return null;
        // Compare values if more than one result is returned
        if (_resolveMultipleValues != ResolveFunction.First)
        {
          while (true)
          {
            Row nextResult = rd.Read(0);
            if (nextResult == null)
              break;
            if (nextResult != null && _resolveMultipleValues == ResolveFunction.Error)
            {
              string sValues = "";
              foreach (object v in inputRow.Values)
              {
                sValues += String.Format("'{0}' ", v);
              }
              throw new ArgumentException(String.Format("The lookup table returns more than one value for '{0}' with values {1}", _sql, sValues));
            }
            result = nextResult;
          }
        }
        // Convert the _fieldClass to a string
        if (result.Values.Length > 1)
        {
          string sResult = "";
          foreach (object rv in result.Values)
          {
            sResult += rv == null ? "|" : rv.ToString() + "|";
          }
          return sResult.Remove(sResult.Length - 1,1);
        }
        else
          return result.Values[0];
      }
    }

    #endregion

    public override string ToString()
    {
      // Before a build the parameter names are null, and only a notice is returned.
      if (_parameterNames != null)
        return String.Format("Predict '{0}' from table '{1}' by input fields '{2}'\nSQL: {3}\nResolveMultipleValues = {4}\n", 
        _fieldClass,_table,_fields,_sql,_resolveMultipleValues) ;
      return "No predictor built yet!";
    }

  }
}
