/*
 * Checks number encoders, check digits and the similarity of numbers, dates and distances. It
 * calls them through their direct functions and through classes picked by type name, assembly and
 * Name=value parameters. The check digit encoders report wrong input as result text. An unknown
 * class, an unknown property or a time span that cannot be parsed ends in an exception instead.
 */
using System;
using SolreNia.Date.Matching;
using SolreNia.Distance.Matching;
using SolreNia.Number.Encoder;
using SolreNia.Number.Matching;
using SolreNia.Text.Encoder;
using SolreNia.Text.Matching;
using Xunit;

namespace Core.Tests
{
	public class NumberTests
	{
		// J4: number encoding and check digits; Verhoeff's published example 236 -> 2363
		[Fact]
		public void CheckDigits()
		{
			// 12.345 has three decimal places.
			Assert.Equal( "3", SQLNumberEncoder.DecimalPlacesEncode( 12.345 ).Value );
			Assert.Equal( "12340", SQLNumberEncoder.CheckDigitsEncode( 1234 ).Value );
			// Decode returns the number without its final check digit.
			Assert.Equal( "1234", SQLNumberEncoder.CheckDigitsDecode( 12340 ).Value );
			Assert.Equal( "2363", SQLNumberEncoder.CheckDigitsVerhoeffEncode( 236 ).Value );
			Assert.Equal( "236", SQLNumberEncoder.CheckDigitsVerhoeffDecode( "2363" ).Value );
		}

		[Fact]
		public void WrongCheckDigit()
		{
			// The message also proposes the check digit 3, which gives the valid 2363.
			Assert.StartsWith( "Number 2364 is not correct, wrong check digit. Maybe the check digit is 3", SQLNumberEncoder.CheckDigitsVerhoeffDecode( "2364" ).Value );
			Assert.StartsWith( "Number 12345 is not correct", SQLNumberEncoder.CheckDigitsDecode( "12345" ).Value );
			Assert.Equal( "Input for CheckDigits must be numeric", SQLNumberEncoder.CheckDigitsVerhoeffEncode( "23a" ).Value );
			// The four weights set the maximum of 4 that the messages below report.
			CheckDigitsEncoder fourDigits = new CheckDigitsEncoder { Weights = "1|1|1|1" };
			Assert.Equal( "Number 123 for CheckDigits too long, max. 4", fourDigits.Decode( "123" ) );
			Assert.Equal( "Number 123400 for CheckDigits too long, max. 4", fourDigits.Decode( "123400" ) );
		}

		// J7: similarity of numbers and dates
		[Fact]
		public void NumberAndDateSimilarity()
		{
			// 1 minus the distance 2 divided by the larger magnitude 12; the sign makes no
			// difference.
			Assert.Equal( 1 - 2.0 / 12, SQLNumberMatching.MatchingEuclidian( 10, 12 ).Value, 10 );
			Assert.Equal( 1 - 2.0 / 12, SQLNumberMatching.MatchingEuclidian( -10, -12 ).Value, 10 );
			// Two zeros count as equal, with no division by zero.
			Assert.Equal( 1, SQLNumberMatching.MatchingEuclidian( 0, 0 ).Value );
			Assert.Equal( 0.98, SQLNumberMatching.MatchingSimple( 10, 12 ).Value, 10 );
			Assert.Equal( 0, SQLNumberMatching.MatchingSimple( 10, 200 ).Value );
			// Three days apart within a span of seven days gives 1 - 3/7; 34 days apart exceeds
			// the span and gives 0.
			Assert.Equal( 1 - 3.0 / 7, SQLDateMatching.MatchingSimple( "2020-01-01", "2020-01-04", "7.00:00:00" ), 10 );
			Assert.Equal( 0, SQLDateMatching.MatchingSimple( "2020-01-01", "2020-02-04", "7.00:00:00" ) );
			// The span must be text that a TimeSpan can parse; "week" throws ArgumentException.
			Assert.Throws<ArgumentException>( () => SQLDateMatching.MatchingSimple( "2020-01-01", "2020-01-04", "week" ) );
		}

		// J5: classes named by type, with their Name=value parameters, among them a script class compiled at run time
		[Fact]
		public void NamedTypes()
		{
			Assert.Equal( "R16300", SQLTextEncoder.Encode( "Robert", "SolreNia.Text.Encoder.SoundexPhoneticEncoder", "Core", "MaxLength=6" ).Value );
			// Encoders separated by '|' run in order, each on the result of the one before, so the
			// second one reverses the first one's code.
			Assert.Equal( "361R", SQLTextEncoder.CodeListEncode( "Robert", "Core", "SolreNia.Text.Encoder.SoundexPhoneticEncoder|SolreNia.Text.Encoder.ReverseOrderPatternEncoder" ).Value );
			Assert.Equal( "RBRT", SQLTextEncoder.Encode( "Robert", "SolreNia.Text.Encoder.ScriptPhoneticEncoder", "Core", "" ).Value );
			// SourceCode supplies the body of the compiled method, with the input in the variable
			// text.
			Assert.Equal( "robert", SQLTextEncoder.Encode( "Robert", "SolreNia.Text.Encoder.ScriptPhoneticEncoder", "Core", "SourceCode=return text.ToLower();" ).Value );
			Assert.Equal( "2363", SQLNumberEncoder.Encode( 236, "SolreNia.Number.Encoder.VerhoeffCheckDigitsEncoder", "Core", "" ).Value );
			Assert.Equal( "236", SQLNumberEncoder.Decode( 2363, "SolreNia.Number.Encoder.VerhoeffCheckDigitsEncoder", "Core", "" ).Value );
			Assert.Equal( 0.961, SQLTextMatching.Match( "MARTHA", "MARHTA", "SolreNia.Text.Matching.JaroWinklerApproximateMatching", "Core", "" ).Value, 3 );
			// 1 - 2 / 20 = 0.9 at MaxDistance=20; with a span of six days, 3 days apart gives 1 -
			// 3/6 = 0.5.
			Assert.Equal( 0.9, SQLNumberMatching.Match( 10, 12, "SolreNia.Number.Matching.SimpleNumberMatching", "Core", "MaxDistance=20" ).Value, 10 );
			Assert.Equal( 0.5, SQLDateMatching.Match( "2020-01-01", "2020-01-04", "SolreNia.Date.Matching.DateMatching", "Core", "MaxTimeSpan=6.00:00:00" ), 10 );
			// An empty second value gives 0.
			Assert.Equal( 0, SQLDistanceMatching.Match( "10115", "", "SolreNia.Distance.Matching.GeoDistanceMatching", "Core", "MaxDistance=50" ) );
		}

		[Fact]
		public void UnknownNamedType()
		{
			Exception x = Assert.ThrowsAny<Exception>( () => SQLTextEncoder.Encode( "Robert", "SolreNia.Text.Encoder.NoSuchEncoder", "Core", "" ) );
			// The message names the full class name that was not found.
			Assert.Equal( "Class SolreNia.Text.Encoder.NoSuchEncoder not found!", x.Message );
			x = Assert.ThrowsAny<Exception>( () => SQLTextEncoder.Encode( "Robert", "SolreNia.Text.Encoder.SoundexPhoneticEncoder", "Core", "Length=6" ) );
			// The message may come either on the exception or on its inner exception, and the test
			// accepts both.
			Assert.Contains( "Property 'Length' does not exist!", x.InnerException == null ? x.Message : x.InnerException.Message );
		}
	}
}
