using System;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using SolreNia.Improve;
using SolreNia.Data;
namespace SolreNia.Improve.Prediction
{
	[Serializable]
	public class ZeroRPredictor:BasePredictor
	{
    private string _modal;
    private decimal? _mean;
    #region Predictor

    ///<summary>
    /// Builds the predictor
    ///</summary>
    ///<param name="table">Name of the lookup table</param>
    ///<param name="fields">Fields in the lookup table</param>
    ///<param name="fieldClass">Field in the predictive table which function is to derivate</param>
    ///<param name="where">Filters the lookup table with an optional where clause</param>
    protected override void DoBuild(string table, string fields, string fieldClass, string where)
    {
      // Check if the table and column exists
      string sTest = "SELECT " + fieldClass + " FROM " + table + " WHERE 1=2";
      bool isString = false;
      bool isNumber = false;
      // The WHERE 1=2 query reads only the type of fieldClass, which decides between modal value
      // and mean.
      using (SolreNia.Data.Providers.SqlServerProvider prov = new SolreNia.Data.Providers.SqlServerProvider())
      {
        IReader r = prov.GetTableReader(sTest);
        isString = TypeTools.IsStringType(r.Columns[0].Type);
        isNumber = TypeTools.IsNumberType(r.Columns[0].Type);
      }

      // Create modus query for nominal fieldClass
      if (isString)
      {
        // COUNT skips NULLs, so a NULL group counts 0. The first row of the descending order is
        // the most frequent value; on ties the server's order decides.
        sTest = "SELECT " + fieldClass + ", COUNT( " + fieldClass + " ) AS [Count] FROM " + table;
        if (!String.IsNullOrEmpty(where))
          sTest += " WHERE " + where;
        sTest += " GROUP BY " + fieldClass + " ORDER BY 2 DESC";
      }
      // Create mean query for numeric fieldClass
      else if (isNumber)
      {
        // AVG ignores NULL values.
        sTest = "SELECT AVG( " + fieldClass + " ) AS [MEAN] FROM " + table;
        if (!String.IsNullOrEmpty(where))
          sTest += " WHERE " + where;
      }
      // Exception
      else
        throw new ArgumentException("The predictable field must be numeric or nominal");

      // Query
      object result;
      using (SolreNia.Data.Providers.SqlServerProvider prov = new SolreNia.Data.Providers.SqlServerProvider())
      {
        result = prov.GetTableReader(sTest).Read(0)[0];
      }

      // Determine if modal or mean and set variables accordingly
      _mean = null;
      _modal = null;
      // A DBNull result, such as from an empty table, leaves both unset, so DoPredict throws.
      if (isString && result != DBNull.Value)
        _modal = result.ToString();
      else if (result != DBNull.Value)
        _mean = (decimal)Convert.ChangeType(result, typeof(decimal));
    }

    protected override object DoPredict(Row row)
    {
      // After a build, at most one of mean and modal is set.
      if (_mean != null)
        return _mean;
      if (_modal != null)
        return _modal;
      throw new Exception("Cannot predict a value, e.g. no predictor is build or the predictor is wrong");
    }
    #endregion

    public override string ToString()
    {
      string sPredictor;
      if(_mean != null)
        sPredictor = _mean.ToString() + " (Mean)";
      else if(_modal != null)
        sPredictor = string.Format("'{0}' (Modal)", _modal);
      else
        return "No classifier is currently build";
      return string.Format("ZeroR predicts class value: {0}", sPredictor);
    }
  }

}
