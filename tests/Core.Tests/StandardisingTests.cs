/*
 * Fills the repository dictionary tables and checks the standardising functions and the zip-code
 * distance that read them. A stopword entry maps a word to its replacement, and an empty
 * replacement drops the word. A named-entity entry maps a word, or a regular expression marked
 * '.Regex', to a category.
 */
using SolreNia.Distance.Matching;
using SolreNia.Text.Encoder;
using Xunit;

namespace Core.Tests
{
	[Collection( "Database" )]
	public class StandardisingTests
	{
		// J3: dictionaries q.Repository.stdStopwords and stdNamedEntity
		[Fact]
		public void DictionaryStandardising()
		{
			Database.Sql( "INSERT INTO q.Repository.stdStopwords VALUES ('the', '', NULL), ('Str', 'Strasse', NULL), ('über', '', NULL);" +
				"INSERT INTO q.Repository.stdNamedEntity VALUES ('Hans', 'FirstName', NULL), ('Müller', 'LastName', NULL), ('^[0-9]{5}$', 'ZipCode', '.Regex'), ('Rom', 'LastName', NULL), ('Rom', 'City', NULL)" );
			// 'the' is dropped and 'Str' is replaced, and each word that is kept is followed by a
			// blank.
			Assert.Equal( "Main Strasse ", SQLTextEncoder.PreparerRemoveStopwords( "the Main Str" ).Value );
			// ÜBER matches the stored 'über', so the lookup ignores case.
			Assert.Equal( "Brücke den Weg ", SQLTextEncoder.PreparerRemoveStopwords( "Brücke ÜBER den Weg" ).Value );
			Assert.Equal( "{FirstName}{LastName}{ZipCode}{Unknown}", SQLTextEncoder.PatternsNamedEntity( "Hans Müller 12345 Berlin" ).Value );
			// Rom is a last name or a city: the meaning that no other word of the text has taken
			Assert.Equal( "{FirstName}{LastName}{City}", SQLTextEncoder.PatternsNamedEntity( "Hans Müller Rom" ).Value );
			Assert.Equal( "Hans", new NamedEntityPatternEncoder { ExtractValue = "FirstName" }.Encode( "Müller Hans Rom" ) );
		}

		// J8: distance of zip codes from q.Repository.sysGeoData (Berlin 10115 - Potsdam 14467: about 27 km)
		[Fact]
		public void ZipCodeDistance()
		{
			Database.Sql( "INSERT INTO q.Repository.sysGeoData VALUES ('DE', '10115', 52.5323, 13.3846), ('DE', '14467', 52.4009, 13.0591), ('DE', '80331', 48.1371, 11.5754)" );
			double similarity = SQLDistanceMatching.MatchingSimple( "10115", "14467", "DE", 100 );
			// With 100 as the range, about 27 km gives a similarity near 0.73.
			Assert.InRange( 1 - similarity, 0.25, 0.28 );
			Assert.Equal( 1, SQLDistanceMatching.MatchingSimple( "10115", "10115", "DE", 100 ) );
			// 80331 lies far beyond the range and gets 0; so does 99999, which has no row in
			// sysGeoData.
			Assert.Equal( 0, SQLDistanceMatching.MatchingSimple( "10115", "80331", "DE", 100 ) );
			Assert.Equal( 0, SQLDistanceMatching.MatchingSimple( "10115", "99999", "DE", 100 ) );
		}
	}
}
