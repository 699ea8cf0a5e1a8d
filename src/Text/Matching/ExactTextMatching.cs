/*
 * Scores 1 when two strings are equal, or are equal inside a fixed window, and 0 otherwise; the
 * comparison is case-sensitive.
 */
using System;

namespace SolreNia.Text.Matching 
{
	/// <summary>
	/// Summary description for ExactTextMatching.
	/// </summary>
	[Serializable()]
	public class ExactTextMatching : BaseTextMatching
	{
		#region properties
		int _startIndex;
		int _length;
		#endregion
		#region properties
		public int StartIndex { get { return _startIndex; } set { _startIndex = value; } }
		public int Length { get { return _length; } set { _length = value; } }
		#endregion
		#region implementation
		protected override double DoMatch( string text1, string text2 ) 
		{
			// With Length above zero, both texts are padded with spaces and cut to the window. For
			// example, StartIndex 2 and Length 3 turn "abcdefg" into "cde" and "ab" into three
			// spaces.
			if( _length > 0 ) 
			{
				text1 = text1.PadRight( _startIndex + _length ).Substring( _startIndex, _length );
				text2 = text2.PadRight( _startIndex + _length ).Substring( _startIndex, _length );
			}
			if( !text1.Equals( text2 ) ) 
			{
				return 0.0;
			}
			return 1;
		}
		#endregion
	}
}
