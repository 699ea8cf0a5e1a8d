using System;
using SolreNia.Text.Tokenizer;

namespace SolreNia.Text.Encoder
{
	/// <summary>
	/// Zusammenfassende Beschreibung für BaseTextEncoder.
	/// </summary>
	public abstract class BaseTextEncoder : ITextEncoder, IEncoder
	{
		/// <summary>
		/// Zerlegt den Text, bevor der Kodierer ihn kodiert
		/// </summary>
		public ITokenizer Tokenizer
		{
			get{ return _tokenizer; }
			set{ _tokenizer = value; }
		}

		/// <summary>
		/// Sortiert die einzelnen Textstücke, nachdem sie einzeln kodiert wurden
		/// </summary>
		public bool Sort
		{
			get{ return _sort; }
			set{ _sort = value; }
		}


		/// <summary>
		/// Kodiert einen Text
		/// </summary>
		/// <param name="text"> Text </param>
		/// <returns> kodierter Text </returns>
		public virtual string Encode( string text )
		{
			// Null returns null and empty text is returned unchanged, so DoEncode never receives
			// either through this path.
			if( text == null )
				return null;

			if( text.Length <= 0 )
				return text;

			if( _tokenizer != null )
			{
				// Trennt den Text in Segmente um jedes kodiert einzeln
				string[] tokenList = _tokenizer.Tokenize( text );

				for( int i = 0;i< tokenList.Length; i++ )
				{
					// Kodierung des Segmentes
					tokenList[ i ] = DoEncode( tokenList[ i ] );
                    // Only non-empty codes get a trailing space, so tokens that encode to nothing
                    // leave no gap; any non-empty result ends in a space.
                    if (tokenList[i].Length > 0) tokenList[i] += " ";
				}

				// Sorting runs after the spaces are appended, so codes are compared including
				// their trailing space.
				if( _sort )
					Array.Sort( tokenList );
				text = string.Concat( tokenList );
			}
			else
				// Ist kein Tokenizer gesetzt wird der ganze Text kodiert
				text = this.DoEncode( text );
			
			return text;
		}

		/// <summary>
		/// Kodiert einen Text
		/// </summary>
		/// <param name="text"> Text </param>
		/// <returns> kodierter Text </returns>
		protected virtual string DoEncode( string text )
		{
			throw new NotImplementedException();
		}



		/// <summary>
		/// Lists the type name, the Sort flag and the tokenizer's own description on separate
		/// lines.
		/// </summary>
		public override string ToString()
		{
			string config = base.ToString();
			config += "\nSort = " + _sort.ToString();
			if( _tokenizer != null )
				config += "\n" + _tokenizer.ToString();
			return config;
		}


		private ITokenizer _tokenizer = null;
		private bool _sort = false;
	}
}
