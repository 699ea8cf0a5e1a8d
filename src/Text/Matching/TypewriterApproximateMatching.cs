/*
 * Scores how close two strings are on a keyboard. Characters at the same position are compared by
 * the row and column distance of their keys, and the summed distance is turned into a similarity
 * against the worst case.
 */
using System;

namespace SolreNia.Text.Matching 
{
	/// <summary>
	/// Summary description for TypewriterApproximateMatching.
	/// </summary>
	[Serializable()]
	public class TypewriterApproximateMatching : BaseTextMatching 
	{
		#region properties
		string[] _typewriterLayout;
		int _maxDistance;
		int _thresholdDistance = -1;
		#endregion

		#region constructors
		public TypewriterApproximateMatching() 
		{
			TypewriterLayout = "1234567890ß|QWERTZUIOPÜ|ASDFGHJKLÖÄ|YXCVBNM;:_";
			// The default layout has four rows, so GetUpperBound gives a threshold of 3. Setting
			// TypewriterLayout later leaves this threshold unchanged.
			ThresholdDistance = _typewriterLayout.GetUpperBound( 0 );
		}
		#endregion

		#region properties
		public int ThresholdDistance { get { return _thresholdDistance; } set { _thresholdDistance = value; } }
		public string TypewriterLayout 
		{ 
			get { return string.Join( "|", _typewriterLayout ); }
			set 
			{ 
				_typewriterLayout = value.Split( '|' );
				int distY = _typewriterLayout.GetUpperBound( 0 ) ;
				int distX = 0;
				foreach( string s in _typewriterLayout )
				{
					distX = Math.Max( distX, s.Length );
				}
				// The worst case per character is the row count minus one plus the longest row
				// length; for the default layout that is 3 + 11 = 14.
				_maxDistance = distY + distX;
			} 
		}
		#endregion

		#region implementation
		protected override double DoMatch( string text1, string text2 ) 
		{
			int len = Math.Max( text1.Length, text2.Length );
			int thresLen = Math.Min( text1.Length, text2.Length );
			if( len == 0 ) 
			{
				return 0;
			}
			// For example, "QW" and "QE" differ by one key, so the score is 1 - 1/(14*2) ≈ 0.964.
			double dist = 0;
			for( int i = 0; i < thresLen; i++ ) 
			{
				if( text1[i] != text2[i] ) 
				{
					int cDist = calcCharDistance( text1[i], text2[i] );
					// Pairs farther apart than the threshold count the full worst case. For
					// example, Q and P are nine keys apart, so they add 14.
					if( cDist > _thresholdDistance ) 
					{
						dist += _maxDistance;
					} 
					else 
					{
						dist += cDist;
					}
				}
			}
			// each character beyond the shorter text counts as the maximum distance
			return 1 - ( dist + _maxDistance * ( len - thresLen ) ) / (double)( _maxDistance * len );
		}
		#endregion
		#region private helper functions
		int calcCharDistance( char c1, char c2 ) 
		{
			int cx1 = 0; // x coordinate of c1
			int cy1 = 0; // y coordinate of c1
			int cx2 = 0; // x coordinate of c2
			int cy2 = 0; // y coordinate of c2
			c1 = char.ToUpper( c1 );
			c2 = char.ToUpper( c2 );

			for( cy1 = 0; cy1 <= _typewriterLayout.GetUpperBound( 0 ); cy1++ ) 
			{
				cx1 = _typewriterLayout[cy1].IndexOf( c1 );
				if( cx1 != -1 ) 
				{
					break;
				}
			}
			for( cy2 = 0; cy2 <= _typewriterLayout.GetUpperBound( 0 ); cy2++ ) 
			{
				cx2 = _typewriterLayout[cy2].IndexOf( c2 );
				if( cx2 != -1 ) 
				{
					break;
				}
			}
			// A character whose upper-case form is not in the layout gives distance 0, so such a
			// mismatched pair adds nothing to the distance.
			if( cx1 == -1 || cx2 == -1 ) 
			{
				return 0;
			}
			return Math.Abs( cy1 - cy2 ) + Math.Abs( cx1 - cx2 );
		}
		#endregion
	}
}
