using System;
using System.Collections.Generic;
using System.Globalization;

namespace SolreNia.Text.Tokenizer
{
	/// <summary>
	///		Distinct tokens in the order of their first appearance, each with a weight.
	///		The start weight of a token is the number of times it occurs.
	/// </summary>
	[Serializable]
	public class TokenList
	{
		private List<string> _keys = new List<string>();
		private Dictionary<string, double> _weights = new Dictionary<string, double>();

		public TokenList( string[] tokens ) : this( new string[][] { tokens } )
		{
		}

		public TokenList( string[][] tokens )
		{
			foreach( string[] list in tokens )
				foreach( string token in list )
					Add( token );
		}

		/// <summary>
		/// One token for every value, in the order of the columns
		/// </summary>
		public TokenList( object[][] values )
		{
			foreach( object[] list in values )
				foreach( object value in list )
					Add( Convert.ToString( value, CultureInfo.InvariantCulture ) );
		}

		public IEnumerable<string> Keys
		{
			get{ return _keys; }
		}

		public IEnumerable<double> Values
		{
			get{ return _weights.Values; }
		}

		public int Count
		{
			get{ return _keys.Count; }
		}

		public bool ContainsKey( string token )
		{
			return _weights.ContainsKey( token );
		}

		public double GetWeight( string token )
		{
			double weight;
			_weights.TryGetValue( token, out weight );
			return weight;
		}

		public void SetWeight( string token, double weight )
		{
			_weights[ token ] = weight;
		}

		private void Add( string token )
		{
			if( _weights.ContainsKey( token ) )
				_weights[ token ] += 1;
			else
			{
				_keys.Add( token );
				_weights.Add( token, 1 );
			}
		}
	}
}
