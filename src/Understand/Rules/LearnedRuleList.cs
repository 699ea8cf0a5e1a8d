/*
 * Thin wrapper around a list of LearnedRule. Rules hands out the live list, so changes made
 * through it show up in Count and the indexer. Remove compares structs field by field and drops
 * the first equal rule.
 */
using System.Collections.Generic;

namespace SolreNia.Understand.Rules
{
    public class LearnedRuleList
    {
        private List<LearnedRule> _rules = new List<LearnedRule>();

        public int Count
        {
            get { return _rules.Count; }
        }

        public List<LearnedRule> Rules
        {
            get { return _rules; }
        }

        public void Add(LearnedRule rule)
        {
            _rules.Add(rule);
        }

        public void Remove(LearnedRule rule)
        {
            _rules.Remove(rule);
        }

        public LearnedRule this[int index]
        {
            get { return _rules[index]; }
        }
    }
}
