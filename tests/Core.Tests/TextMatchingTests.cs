using System;
using System.Reflection;
using System.Data.SqlTypes;
using SolreNia.Text.Matching;
using Xunit;

namespace Core.Tests
{
	public class TextMatchingTests
	{
		// J6: every Matching* function gives 1 for equal texts, 0 for NULL, and a value in [0, 1]
		[Fact]
		public void AllMatchersAreSimilarities()
		{
			foreach( MethodInfo m in typeof( SQLTextMatching ).GetMethods( BindingFlags.Public | BindingFlags.Static ) )
			{
				if( !m.Name.StartsWith( "Matching" ) )
					continue;
				Func<string, string, double> match = ( a, b ) => ( (SqlDouble)m.Invoke( null, new object[] { a, b } ) ).Value;
				Assert.Equal( 1, match( "john smith", "john smith" ), 10 );
				Assert.Equal( 0, match( "john smith", null ) );
				Assert.Equal( 0, match( "", "john" ) );
				Assert.InRange( match( "john smith", "smyth jon" ), 0, 1 );
			}
		}

		[Fact]
		public void PublishedValues()
		{
			Assert.Equal( 0.961, SQLTextMatching.MatchingJaroWinkler( "MARTHA", "MARHTA" ).Value, 3 );
			Assert.Equal( 0.84, SQLTextMatching.MatchingJaroWinkler( "DWAYNE", "DUANE" ).Value, 3 );
			Assert.Equal( 0.944, SQLTextMatching.MatchingJaro( "MARTHA", "MARHTA" ).Value, 3 );
			Assert.Equal( 0.767, SQLTextMatching.MatchingJaro( "dixon", "dicksonx" ).Value, 3 );
			Assert.Equal( 0.813, SQLTextMatching.MatchingJaroWinkler( "dixon", "dicksonx" ).Value, 3 );
			Assert.Equal( 1, SQLTextMatching.MatchingJaro( "a", "a" ).Value );
			// kitten -> sitting: 3 edits over 7 characters
			Assert.Equal( 1 - 3.0 / 7, SQLTextMatching.MatchingLevenshtein( "kitten", "sitting" ).Value, 10 );
			Assert.Equal( 1 - 3.0 / 7, SQLTextMatching.MatchingHamming( "kitten", "sitting" ).Value, 10 );
			// the characters beyond the shorter text count as far apart
			Assert.Equal( 0.5, SQLTextMatching.MatchingTypewriter( "abcd", "abcdefgh" ).Value, 10 );
			Assert.Equal( 1, SQLTextMatching.Match( "abc", "abc", "SolreNia.Text.Matching.ExactTextMatching", "Core", "Length=5" ).Value );
			Assert.Equal( 0, SQLTextMatching.Match( "abc", "abd", "SolreNia.Text.Matching.ExactTextMatching", "Core", "Length=5" ).Value );
		}

		// a common prefix raises Jaro-Winkler over Jaro; without one both agree
		[Fact]
		public void PrefixBonus()
		{
			Assert.True( SQLTextMatching.MatchingJaroWinkler( "john smith", "john smyth" ).Value > SQLTextMatching.MatchingJaro( "john smith", "john smyth" ).Value );
			Assert.Equal( SQLTextMatching.MatchingJaro( "kitten", "sitting" ).Value, SQLTextMatching.MatchingJaroWinkler( "kitten", "sitting" ).Value, 10 );
			// Lynch adds (1 - 0.96) * (9 common - 4 prefix - 1) / (20 - 2 * 4 + 2); a pair without common letters gets 0 after it
			JaroWinklerLynchApproximateMatching lynch = new JaroWinklerLynchApproximateMatching();
			Assert.Equal( 0.96 + 0.04 * 4 / 14, lynch.Match( "john smith", "john smyth" ), 10 );
			Assert.Equal( 0, lynch.Match( "CustId", "Email" ) );
		}

		// token measures over {john, smith} and {john, smyth}: one common token of two each
		[Fact]
		public void TokenMeasures()
		{
			Assert.Equal( 1, SQLTextMatching.MatchingTokenJaccard( "john smith", "smith, john" ).Value, 10 );
			Assert.Equal( 1.0 / 3, SQLTextMatching.MatchingTokenJaccard( "john smith", "john smyth" ).Value, 10 );
			Assert.Equal( 0.5, SQLTextMatching.MatchingTokenDice( "john smith", "john smyth" ).Value, 10 );
			Assert.Equal( 0.5, SQLTextMatching.MatchingTokenCosine( "john smith", "john smyth" ).Value, 10 );
			Assert.Equal( 1, SQLTextMatching.MatchingTokenOverlap( "john", "john smyth" ).Value, 10 );
			Assert.Equal( 0.5, SQLTextMatching.MatchingTokenMatchingCoefficient( "john", "john smyth" ).Value, 10 );
			Assert.Equal( 1 - Math.Sqrt( 2 ) / 2, SQLTextMatching.MatchingTokenEuclidian( "john smith", "john smyth" ).Value, 10 );
			Assert.Equal( 0, SQLTextMatching.MatchingTokenFellegiSunter( "john", "smyth" ).Value );
			// soft TF-IDF counts smith ~ smyth as a match, the plain token measures do not
			Assert.True( SQLTextMatching.MatchingTokenTFIDF( "john smith", "john smyth" ).Value > 0.9 );
			Assert.Equal( 1, SQLTextMatching.MatchingTokenTFIDF( "x y", "x y" ).Value, 10 );
		}
	}
}
