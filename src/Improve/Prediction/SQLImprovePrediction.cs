/*
 * SQL Server entry points that build, store, apply, describe and delete named predictors in the
 * predictor repository. A single-entry static cache keeps the last predictor read by name. Builds
 * and deletes clear it under a lock, and a trigger on Repository.Rules clears it as well, so the
 * next prediction reads the repository again. Prediction input arrives as one string whose columns
 * are separated by '|', with "{NULL}" standing for a null value.
 */
using System;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using SolreNia.Data;


namespace SolreNia.Improve.Prediction
{
  public class SQLImprovePrediction
  {
    // Prediction
    static IPredictor _predictorCache = null;
    static string _predictionName = "";
    static readonly object _cacheLock = new object();

    [SqlProcedure]
    public static void PredictorBuild(string table, string fields, string fieldClass, string where, string predictionName, 
      string type, string assemblyString, string namedParameters)
    {
      if (assemblyString.IndexOf(',') == -1)
        assemblyString += ", version=0.0.0.0, culture=neutral, PublicKeyToken=null";
      IPredictor pred = (IPredictor) Compiler.CreateInstanceExtern(type, namedParameters, assemblyString);
      // The predictor is built before it is stored; with an empty name it is only built and
      // described.
      pred.Build(table, fields, fieldClass, where);
      if(!String.IsNullOrEmpty(predictionName))
        SolreNia.Repository.PredictorRepository.Update(predictionName, pred);
      // Clearing the cache makes the next prediction read the rebuilt predictor instead of an old
      // object cached under the same name.
      lock (_cacheLock)
        _predictorCache = null;
      if (SqlContext.IsAvailable)
        send(pred.ToString());            
    }

    [SqlFunction(DataAccess = DataAccessKind.Read, IsDeterministic=false)]
    public static object PredictorPredict(string predictionName, string value)
    {
      // A null input is rejected because one NULL column in a SQL concatenation makes the whole
      // string NULL; the message shows how COALESCE with "{NULL}" avoids that.
      if(value == null)
        throw new ArgumentException("Use '|' to separate input columns and COALESCE to pass NULL values,\ne.g. COALESCE( PostalCode, '{NULL}' ) + '|' + COALESCE( AddressLine1, '{NULL}' )");
      if (String.IsNullOrEmpty(predictionName))
        throw new ArgumentException("Prediction name is null or empty");
      IPredictor pred;
      // name and predictor change together, and a rebuilt or deleted predictor is read anew
      lock (_cacheLock)
      {
        // Only the same name hits. Another name replaces the entry, and a name that is not found
        // leaves it empty, so the next call reads again.
        if (_predictorCache != null && _predictionName == predictionName)
          pred = _predictorCache;
        else
        {
          _predictorCache = pred = SolreNia.Repository.PredictorRepository.Read(predictionName);
          _predictionName = predictionName;
        }
      }
      if (pred == null)
        throw new ArgumentException("Predictor with prediction name '" + predictionName + "' not found");
      // Remove trailing spaces of the values
      string[] values = value.Split('|');
      for (int n = 0; n < values.Length; n++)
      {
        values[n] = values[n].TrimEnd();
        if (values[n] == "{NULL}")
          values[n] = null;
      }
      Row rowValues = new Row(values);
      return pred.Predict(rowValues);
    }

    /// <summary>
    /// Removes a Classifier from the repository
    /// </summary>
    /// <param name="predictionName">Name of the prediction</param>
    [SqlProcedure]
    public static void PredictorDelete(String predictionName)
    {
      if (String.IsNullOrEmpty(predictionName))
        throw new ArgumentException("Prediction name is null or empty");
      int affected = SolreNia.Repository.PredictorRepository.Delete(predictionName);
      // The cache is cleared after deleting so that a removed predictor is not served from memory.
      lock (_cacheLock)
        _predictorCache = null;
      if (SqlContext.IsAvailable)
        SqlContext.Pipe.Send(String.Format("({0} record(s) affected)", affected));
    }

    [SqlFunction(DataAccess = DataAccessKind.Read, IsDeterministic = false)]
    public static string PredictorInfo(String predictionName)
    {
      if(String.IsNullOrEmpty(predictionName))
        throw new ArgumentException("Prediction name is null or empty");
      // Reads the repository directly, without the cache.
      IPredictor pred = (IPredictor) SolreNia.Repository.PredictorRepository.Read(predictionName);
      if (pred == null)
        throw new ArgumentException("Predictor with prediction name '" + predictionName + "' not found");
      return pred.ToString();
    }


    [SqlProcedure]
    public static void PredictorBuildZeroR( string table, string fields, string fieldClass, string where, string predictionName )
    {
	    // ZeroR and lookup predictors are created directly, without a type name or named
	    // parameters, and otherwise follow PredictorBuild.
	    ZeroRPredictor pred = new ZeroRPredictor();
      pred.Build( table, fields, fieldClass, where );
      if ( !String.IsNullOrEmpty( predictionName ) )
        SolreNia.Repository.PredictorRepository.Update( predictionName, pred );
      lock ( _cacheLock )
        _predictorCache = null;
      if ( SqlContext.IsAvailable )
        SqlContext.Pipe.Send( pred.ToString() );
    }

    [SqlFunction( DataAccess = DataAccessKind.Read, IsDeterministic = false )]
    public static object PredictorPredictZeroR( string predictionName,string value )
    {
      // Same as PredictorPredict, and shares its cache.
      return PredictorPredict( predictionName, value );
    }


    [SqlProcedure]
    public static void PredictorBuildLookup( string table, string fields, string fieldClass, string where, string predictionName )
    {
	    LookupPredictor pred = new LookupPredictor();
      pred.Build( table, fields, fieldClass, where );
      if ( !String.IsNullOrEmpty( predictionName ) )
        SolreNia.Repository.PredictorRepository.Update( predictionName, pred );
      lock ( _cacheLock )
        _predictorCache = null;
      if ( SqlContext.IsAvailable )
        SqlContext.Pipe.Send( pred.ToString() );
    }

    [SqlFunction( DataAccess = DataAccessKind.Read , IsDeterministic=false)]
    public static object PredictorPredictLookup( string predictionName,string value )
    {
      return PredictorPredict( predictionName, value );
    }

    #region "Trigger"

    [SqlTrigger(Target="Repository.Rules", Event="FOR INSERT, UPDATE, DELETE")]
    public static void PredictionTrigger()
    {
      // Any change to Repository.Rules drops the cached predictor.
      _predictorCache = null;
    }

    #endregion
    #region Tools

    /// <summary>
    /// Send a text to the server, in smaller chunks if necessary
    /// </summary>
    /// <param name="text">Text to be send</param>
    static void send(string text)
    {
      int n = 0;
      while (n < text.Length)
      {
        // Uses the same 4000-character chunking as the detector procedures.
        int localLength = Math.Min( 4000, text.Length - n );
        SqlContext.Pipe.Send(text.Substring(n, localLength));
        n += localLength;
      }
    }
    #endregion

  }
}
