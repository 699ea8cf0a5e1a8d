using System;
using System.Text;
using SolreNia.Repository;
using SolreNia.Text.Tokenizer;

namespace SolreNia.Text.Encoder
{
    public class RemoveStopwordsTextPreparer : BaseTextPreparer
    {
        private string _table;
        private StandardisingRepository _repository;

        /// <summary>
        /// The tokenizer makes the base Encode look up each token on its own in the Stopwords
        /// table.
        /// </summary>
        public RemoveStopwordsTextPreparer()
        {
            Tokenizer = new GenericTokenizer();
            Repository = "Stopwords";
        }

        public string Repository 
        {
            get { return _table; }
            set
            {
                // Each assignment creates a new repository for that table.
                _table=value;

                _repository = new StandardisingRepository( _table );
            }
        }

        protected override string DoEncode( string text )
        {
            if( _table == null )
                throw new InvalidOperationException();

            if( _repository == null )
                throw new InvalidOperationException();

            string[] result = _repository.GetStandardValue( text );

            // The first standard value replaces the token, and a token with no match stays
            // unchanged. An empty value drops the token, because the base Encode adds no separator
            // for empty codes.
            if( result.Length > 0 )
                text = result[0];

            return text;
        }
    }
}
