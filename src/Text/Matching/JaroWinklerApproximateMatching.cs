/*
 * Adds the Winkler prefix bonus to the Jaro similarity from the base class. Each equal leading
 * character, up to CommonPrefixLength of them, closes a tenth of the gap to 1.
 */
using System;

namespace SolreNia.Text.Matching 
{
	/// <summary>
	/// Jaro-Winkler: the Jaro similarity raised for a common prefix of up to CommonPrefixLength characters.
	/// </summary>
	[Serializable()]
	public class JaroWinklerApproximateMatching : JaroApproximateMatching 
	{
		#region properties
		int _commonPrefixLength = 4;
		double _prefixScale = 0.1;
		#endregion
		#region properties
		public int CommonPrefixLength { get { return _commonPrefixLength; } set { _commonPrefixLength = value; } }
		#endregion
		#region implementation
		protected override double DoMatch( string text1, string text2 ) 
		{
			double jaro = base.DoMatch( text1, text2 );
			// For Jaro 0.8 with 3 common leading characters: 0.8 + 3 × 0.1 × 0.2 = 0.86.
			return jaro + commonPrefixLength( text1, text2 ) * _prefixScale * ( 1 - jaro );
		}
		#endregion
		#region protected helper functions
		protected int commonPrefixLength( string text1, string text2 ) 
		{
			// The prefix scan stops at the end of the shorter text, so an empty text gets no
			// bonus.
			int max = Math.Min( _commonPrefixLength, Math.Min( text1.Length, text2.Length ) );
			int i = 0;
			while( i < max && text1[i] == text2[i] ) 
			{
				i += 1;
			}
			return i;
		}
		#endregion
	}
}
