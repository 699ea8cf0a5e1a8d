/*
 * Replaces each token with the entity type a repository gives it, trying a direct lookup, then the
 * repository's regular expressions, then an optional fallback encoder's code. A token with several
 * candidate types then takes one not already used by another token, and the results are joined as
 * "{type}" groups; with ExtractValue set, the first token whose type equals it is returned
 * instead.
 */
using System;
using System.Collections;
using SolreNia.Text.Tokenizer;
using SolreNia.Repository;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace SolreNia.Text.Encoder
{
	public class NamedEntityPatternEncoder : BasePatternEncoder
	{
		public NamedEntityPatternEncoder()
		{
			Repository = "NamedEntity";
			Tokenizer = new GenericTokenizer();
		}



		/// <summary>
		/// Setting the name also builds a new StandardisingRepository for it, so the constructor
		/// leaves _repository ready before DoEncode runs.
		/// </summary>
		public string Repository
		{
			get{ return _table; }
			set
			{
				_table = value;
				_repository = new StandardisingRepository( _table );
			}
		}

		public string Encoder
		{
			// Creates the fallback encoder by type name from the executing assembly; if no such
			// type exists there, CreateInstance returns null and the fallback step is skipped.
			set{ _encoder = ( ITextEncoder )Assembly.GetExecutingAssembly().CreateInstance( value.ToString() ); }
		}

		public string[] EncoderList
		{
			get
			{
				if( _repository != null )
					return _repository.Encoder;
				else
					return new string[ 0 ];
			}
		}


		public string UnknownEntity 
		{
			get{ return _unknownEntity; }
			set{ _unknownEntity = value; }
		}

		public string ExtractValue
		{
			get{ return _extractValue; }
			set{ _extractValue = value; }
		}




		// Der ganze Text geht an DoEncode: es zerlegt ihn selbst und vergibt die Bedeutungen über alle Wörter
		public override string Encode( string text )
		{
			if( text == null || text.Length <= 0 )
				return text;
			return DoEncode( text );
		}

		protected override string DoEncode(string text)
		{
			string[] tokenList = null;
			if( Tokenizer == null )
				tokenList = new string[]{ text };
			else
				tokenList = Tokenizer.Tokenize( text );

			ArrayList strList = new ArrayList();

			for( int i = 0; i < tokenList.Length; i++ )
			{
				string newType = null;
				string[] vals = _repository.GetStandardValue( tokenList[ i ] , newType );

				if( vals.Length == 0 )
				{
					// Every matching expression overwrites vals, so the last match decides.
					foreach( Regex regEx in _repository.RegularExpressions )
						if( regEx.Match( tokenList[ i ] ).Success )
							vals = _repository.GetStandardValue( regEx.ToString() , ".Regex" );
					
					if( _encoder != null && vals.Length == 0 )
					{
						string vt = _encoder.Encode( tokenList[ i ] );
						newType = _encoder.GetType().ToString();
						vals = _repository.GetStandardValue( vt , newType );
					}
				}



				if( vals.Length == 0 )
					vals = new string[]{ ( _unknownEntity != null ? _unknownEntity : "~~" + tokenList[ i ] ) };


				if( _extractValue != null )
				{
					foreach( string t in vals )
						if( _extractValue.ToLower() == t.ToLower() )
						{
							strList.Add( tokenList[ i ] );
							break;
						}
				}
				else
					strList.Add( vals );



			}

			string ret = "";

			if( _extractValue != null )
			{
				if( strList.Count > 0 )
					ret = strList[ 0 ].ToString();
				return ret;
			}


			ArrayList used = new ArrayList();

			foreach( string[] str in strList )
				if( str.Length == 1 )
					used.Add( str[ 0 ] );


			// Example: tokens typed [City] and [City, Person] give the second token Person,
			// because City is already used by the single-valued token; a token whose candidates
			// are all used falls back to its first candidate.
			for( int i = 0; i < strList.Count; i++ )
			{
				string[] vals = ( string[] )strList[ i ];
				if( vals.Length > 1 )
				{
					foreach( string str in vals )
						if( !used.Contains( str ) )
						{
							strList[ i ] = str;
							used.Add( str );
							break;
						}
				}
				if( strList[ i ].GetType() != typeof( string ) )
					strList[ i ] = vals[ 0 ];
			}

			if( Sort )
				strList.Sort();


			ret = "";

			foreach( String str in strList )
				if( str.StartsWith( "~~" ) )
					ret += str.Remove( 0 , 2 ) + " ";
				else
					ret += "{" + str + "}";

			return ret;
		}


		private StandardisingRepository _repository = null;
		private string _table = null;
		private ITextEncoder _encoder = null;
		private string _extractValue = null;
		private string _unknownEntity = "Unknown";

	}
}
