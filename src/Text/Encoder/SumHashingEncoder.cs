/*
 * Hashes a text as the sum of its character codes, each multiplied by a weight taken in turn from
 * the '|'-separated Weights list. When Modulo is non-zero, the result is Modulo minus the
 * remainder.
 */
using System;

namespace SolreNia.Text.Encoder
{
	/// <summary>
	/// Summary description for SumHashingEncoder.
	/// </summary>
	public class SumHashingEncoder : BaseTextEncoder , IHashEncoder
	{
		/// <summary>
		/// Modulo für die Berechnung des Hashwertes
		/// </summary>
		public int Modulo
		{
			get{ return _modulo; }
			set{ _modulo = value; }
		}

		public string Weights
		{
			get{ return _weights; }
			set
			{
				_weights = value;
				
				// Each '|'-separated entry must be an integer, or int.Parse throws a
				// FormatException.
				string[] vals = _weights.Split('|');
				_weightList = new int[ vals.GetUpperBound(0) + 1 ];

				for( int i = 0; i <= vals.GetUpperBound( 0 ); i++ )
					_weightList[ i ] = int.Parse( vals[ i ] );
				
				_codeLength = vals.GetUpperBound( 0 ) + 1;
			}
		}


		protected override string DoEncode( string text )
		{
			if( string.IsNullOrEmpty( text ) )
				return text;

			if( _codeLength == 0 )
			{
				Weights = "1";
				_codeLength = text.Length;
			}


			int sum = 0;

			for( int i = 0; i < text.Length; i++ )
			{
				int chr = text[ i ];

				chr *= _weightList[ i % _weightList.Length ];

				sum += chr;
			}

			// Example: Weights "1|2" and Modulo 10 turn "AB" into 65 + 132 = 197 and then 10 - 7 =
			// "3"; a remainder of 0 yields Modulo itself.
			if( _modulo != 0 )
				return ( Modulo - sum % Modulo ).ToString();		
			else
				return sum.ToString();
		}

		private int _modulo = 0; 
		private string _weights = null;
		private int _codeLength = 0;
		private int[] _weightList = null;

	}
}
