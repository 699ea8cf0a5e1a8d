/*
 * Scores a record pair in the Fellegi-Sunter way: each compared column adds a log2 agreement or
 * disagreement weight, and a frequency table can replace that weight by one based on how common
 * the values are. Without Normalize the score is the sum of the column weights. With Normalize it
 * is the agreement product divided by the sum of the agreement, disagreement and missing products.
 * The pair is a duplicate when the score reaches Threshold, and the score stays readable through
 * Similarity.
 */
using System;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using SolreNia.Repository;
using SolreNia.Text.Tokenizer;

namespace SolreNia.Improve.Deduplication
{
  [Serializable]
  public class FellegiSunterDetector : BaseDetector
  {
    private double _scoreMatch = 0.8;
    private FrequencyDistributionRepository _frequency;
    private string _frequencyTable;
    private double _matchProbability = 0.95;
    private double _unmatchProbability = 0.01;
    private double _agreeWeight;
    private double _disagreeWeight;
    private double _missingWeight;
    private bool _normalize;
    private double _similarity;

    public FellegiSunterDetector()
    {
      // The default score is a sum of log2 weights, so the threshold is on that scale: with the
      // default probabilities one agreeing column gives about 6.57, and two give about 13.1, which
      // passes 10.
      Threshold = 10;
      calcWeights();
    }
    public double ScoreMatch
    {
      get { return _scoreMatch; }
      set { _scoreMatch = value; }
    }
    public string FrequencyTable
    {
      get { return _frequencyTable; }
      set
      {
        _frequencyTable = value;
        // A null or empty name leaves any earlier repository in place.
        if (!String.IsNullOrEmpty(_frequencyTable))
          _frequency = new FrequencyDistributionRepository(_frequencyTable);
      }
    }
    public double MatchProbability
    {
      get { return _matchProbability; }
      set {
        _matchProbability = value;
        calcWeights();
      }
    }
    public double UnmatchProbability
    {
      get { return _unmatchProbability; }
      set {
        _unmatchProbability = value;
        calcWeights();
      }
    }
    public double MissingWeight
    {
      get { return _missingWeight; }
      set { _missingWeight = value; }
    }
    public bool Normalize
    {
      get { return _normalize; }
      set { _normalize = value; }
    }
    public double Similarity
    {
      get { return _similarity; }
    }

    protected override string DoDuplicateCheck(object[] values1, object[] values2, IMatching[] comparators)
    {
      int length = Math.Min(values1.Length, values2.Length);
      double agreeing = 0;
      double missing = 0;
      double unmatch = 0;
      double unmatchAccepted = 0;

      for (int n = 0; n < length; n++)
      {
        string sValue1 = values1[n] == null ? null : values1[n].ToString().Trim();
        string sValue2 = values2[n] == null ? null : values2[n].ToString().Trim();

        // An empty value on either side multiplies MissingWeight into the missing product and adds
        // nothing to the summed score.
        if (String.IsNullOrEmpty(sValue1) || String.IsNullOrEmpty(sValue2))
        {
          if (missing == 0)
            missing = _missingWeight;
          else
            missing *= _missingWeight;
          continue;
        }

        IMatching comp = comparators[n];
        if (comp == null)
          comp = new SolreNia.Text.Matching.ExactTextMatching();
        
        bool match = comp.Match(sValue1,sValue2) >= _scoreMatch;
        double dWeight = match ? _agreeWeight : _disagreeWeight;
        

        // wenn Haeufigkeits-Tabelle angegeben ist
        if (_frequency != null)
        {
          if (match)
          {
            // The rarer value sets the weight: a probability of 0.25 gives log2(4) = 2, and a
            // probability of 0 keeps the default agreement weight.
            double dProbability = Math.Min( _frequency[sValue1], _frequency[sValue2] );
            if ( dProbability > 0 )
              dWeight = System.Math.Log(1 / dProbability, 2);
            
            // Zero marks an unset product, so the first weight becomes its value instead of being
            // multiplied into zero.
            if (agreeing == 0)
            agreeing = dWeight;
            else
              agreeing *= dWeight;
          }
          else
          {
            // The more common value sets the disagreement weight. Without Normalize it is
            // log2((1-p)/(1-p*p)), so p = 0.5 gives log2(0.5/0.75), about -0.585.
            double dProbability = Math.Max( _frequency[sValue1], _frequency[sValue2] );
            if ( dProbability > 0 )
              dWeight = _normalize ? -System.Math.Log(1 / dProbability, 2) : System.Math.Log( (1-dProbability)/(1-dProbability*dProbability), 2 );
            if(unmatchAccepted == 0)
              unmatchAccepted = dWeight;
            else
              unmatchAccepted *= dWeight;
          }
        }

        unmatch += dWeight;
      }

      // Normalize
      if (_normalize)
      {
        // agreeing and unmatchAccepted are filled only when a frequency table is set.
        agreeing = Math.Abs(agreeing);
        unmatchAccepted = Math.Abs(unmatchAccepted);
        missing = Math.Abs(missing);

        _similarity = agreeing / (agreeing + unmatchAccepted + missing);
      } 
      else
        _similarity = unmatch;
      

      if(_similarity >= Threshold)
      {
        if(_normalize)
          return String.Format("Similarity = {0}, Weight = {1}", _similarity, unmatch);
        else
          return String.Format("Weight = {0}", _similarity);
      }
      return null;
    }    

    public override string ToString()
    {
        string sResult = base.ToString();
        if (_frequencyTable != null)
          sResult += "\nFrequencyTable = " + _frequencyTable;
        sResult += "\nNormalize = " + _normalize.ToString();
        return sResult;
    }

    private void calcWeights()
    {
      // With the defaults 0.95 and 0.01 the agreement weight is log2(95), about 6.57, and the
      // disagreement weight is log2(0.05/0.99), about -4.31.
      this._agreeWeight = Math.Log(_matchProbability / _unmatchProbability, 2);
      this._disagreeWeight = Math.Log((1 - _matchProbability) / (1 - _unmatchProbability), 2);

    }
  }
}
