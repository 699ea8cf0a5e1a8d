/*
 * Scores a pair with soft TF-IDF: both records become token lists, whose weights come from token
 * counts and a frequency table, or are set to 1 without one, and are then scaled to unit length.
 * The score sums the weight products of tokens that occur in both lists or that a comparator
 * matches closely enough.
 */
using System;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using SolreNia.Repository;
using SolreNia.Data;
using SolreNia.Text.Tokenizer;
using SolreNia.Text.Matching;

namespace SolreNia.Improve.Deduplication
{
  [Serializable]
  public class SoftTFIDFDetector : BaseDetector
  {
    private double _scoreMatch = 0.8;
    private string _frequencyTable;
    private double _similarity;
    private FrequencyDistributionRepository _repository;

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
        if (!String.IsNullOrEmpty(_frequencyTable))
          _repository = new FrequencyDistributionRepository(_frequencyTable);
      }
    }
    public double Similarity
    {
      get { return _similarity; }
    }

    protected override string DoDuplicateCheck(object[] values1, object[] values2, IMatching[] comparators)
    {
      // Similarity is an instance field, so it is reset at the start of every check.
      _similarity = 0;
      TokenList tl1 = new TokenList(new object[][]{values1});
      TokenList tl2 = new TokenList(new object[][]{values2});

      // ---- Calculate weights of the tokens (vector quantization) ----
      calcWeights(tl1);
      calcWeights(tl2);

      // ---- Identify matches ----
      int i = 0;
      // all tokens from the first string
      foreach(string t1 in tl1.Keys)
      {
        // comparators is indexed by token position in the first list, not by column, so it needs
        // at least as many entries as that list has tokens.
        IMatching match = comparators[i++];
        // if not passed use normal match
        if(match == null)
        {
          // exists token ?
          if(tl2.ContainsKey(t1))
            _similarity += tl1.GetWeight(t1) * tl2.GetWeight(t1);
        }
        // match specifig column with a match term
        // search match from list 2 for the token of list 1
        else
        {
          string matchingToken = null;
          double currentResult = 0;
          // Only scores strictly above ScoreMatch count, the best one is kept, and a perfect 1
          // ends the search.
          double score = _scoreMatch;
          foreach(string t2 in tl2.Keys)
          {
            currentResult = match.Match(t1, t2);
            if(currentResult > score)
            {
              score = currentResult;
              matchingToken = t2;
              // if max similarity don't go furher => optimization
              if(score == 1)
                break;
            }
          }
          if(matchingToken != null)
            _similarity += tl1.GetWeight(t1) * tl2.GetWeight(matchingToken) * score;
        }
      }
      if(_similarity >= Threshold)
        return String.Format("Similarity = {0}",_similarity);
      return null;
    }    

    public override string ToString()
    {
      string sResult = base.ToString();
      if (_frequencyTable != null)
        sResult += "\nFrequencyTable = " + _frequencyTable;
      sResult += "\nScoreMatch = " + _scoreMatch.ToString();
      return sResult;
    }

    private void calcWeights(TokenList tokens)
    {
      double length = 0;
      foreach(string key in tokens.Keys)
      {
        if(_repository != null)
        {
          double frequency = _repository[key];
          // An unknown token gets the repository's minimum frequency, which keeps log(1/frequency)
          // finite.
          if(frequency == 0)
            frequency = _repository.Min;
          // These are natural logs: a count of 1 and a frequency of 0.01 give ln 2 * ln 100, about
          // 3.19.
          double weight = Math.Log(tokens.GetWeight(key)+1) * Math.Log(1/frequency);
          tokens.SetWeight(key, weight);
          length += Math.Pow(weight,2);
        }
        else
        {
          tokens.SetWeight(key, 1);
          length++;
        }
      }
      // Without a repository, four tokens give a length of 2 and weights of 0.5, so two identical
      // four-token records score 4 * 0.25 = 1.
      length = Math.Sqrt(length);
      // normalize weights
      foreach(string key in tokens.Keys)
        tokens.SetWeight(key,tokens.GetWeight(key) / length);
    }
  }
}
