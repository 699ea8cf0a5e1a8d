/*
 * Raises the base Jaro-Winkler score when enough common characters lie beyond the shared prefix,
 * moving it toward 1 by a fraction of the remaining gap.
 */
using System;

namespace SolreNia.Text.Matching 
{
	/// <summary>
	/// Summary description for JaroWinklerLynchApproximateMatching.
	/// </summary>
	[Serializable()]
	public class JaroWinklerLynchApproximateMatching : JaroWinklerApproximateMatching 
	{
		#region implementation
		protected override double DoMatch( string text1, string text2 ) 
		{
			double jaroWink = base.DoMatch( text1, text2 );
			int minLen = Math.Min( text1.Length, text2.Length );
			double prefixLen = commonPrefixLength( text1, text2 );
			// common is read only after base.DoMatch has run for this pair, so this order of calls
			// must stay.
			if( minLen > CommonPrefixLength && common > (double)( prefixLen + 1 ) && 2 * common >= ( (double)minLen + prefixLen ) )
			{
				jaroWink += ( 1 - jaroWink ) * ( ( (double)common - prefixLen - 1 ) / (double)( text1.Length + text2.Length - 2 * prefixLen + 2 ) );
			}
			return jaroWink;
		}
		#endregion
	}
}
