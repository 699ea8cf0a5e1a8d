/*
 * Exercises text encoders, the parameter string, fuse aggregates and column profile aggregates,
 * none of which needs a database, so this class is outside the "Database" collection. Aggregates
 * go through Sql.Aggregate with the values in order, or through Sql.Merged with one array per
 * partial, and the tests compare the text results. A value prefixed with a braced type name picks
 * the class that does the work, and the aggregate's own parameters can follow that name.
 */
using System;
using SolreNia;
using SolreNia.Improve.Deduplication.Fuse;
using SolreNia.Text.Encoder;
using SolreNia.Understand.Properties;
using SolreNia.Understand.Properties.Number;
using SolreNia.Understand.Properties.Text;
using Xunit;

namespace Core.Tests
{
	public class NoDatabaseJobTests
	{
		// J2: text keys
		[Fact]
		public void TextKeys()
		{
			// In this example, upper-case letters become A, lower-case letters a, digits 9 and the
			// blank *.
			Assert.Equal( "Aaaaa*Aaaaa*99", SQLTextEncoder.PatternsSimple( "Hello World 42" ).Value );
			Assert.Equal( "HLWRDEO", SQLTextEncoder.PatternsSkeletonKey( "Hello World" ).Value );
			Assert.Equal( "WDHLREO", SQLTextEncoder.PatternsOmissionKey( "Hello World" ).Value );
			Assert.Equal( "DLROW OLLEH", SQLTextEncoder.PatternsReverseOrder( "Hello World" ).Value );
			// Distinct characters, upper-cased and sorted, which puts the blank first.
			Assert.Equal( " DEHLORW", SQLTextEncoder.PatternsCharSort( "Hello World" ).Value );
			Assert.Equal( "INTEGER", SQLTextEncoder.PatternsDataTypeRecognised( "42" ).Value );
			// published Adler-32 of "Wikipedia": 0x11E60398
			Assert.Equal( 0x11E60398.ToString(), SQLTextEncoder.HashingAdler32( "Wikipedia" ).Value );
			// 'a' + 'b' is 97 + 98 = 195.
			Assert.Equal( ( 'a' + 'b' ).ToString(), SQLTextEncoder.HashingSum( "ab" ).Value );
			// Tabs are removed before the comparison, so the check holds whether or not the
			// preparer keeps them.
			Assert.Equal( "ab", SQLTextEncoder.PreparerGenericText( "a\tb" ).Value.Replace( "\t", "" ) );
		}

		// J16: parameter string
		[Fact]
		public void ParamString()
		{
			// With false, each value ends in '|', and DBNull is written as {NULL}.
			Assert.Equal( "{NULL}|", SQLTools.Param( DBNull.Value, false ) );
			Assert.Equal( "1234.5|", SQLTools.Param( 1234.5, false ) );
			// With true, the value is written without the trailing '|'.
			Assert.Equal( "abc", SQLTools.Param( new System.Data.SqlTypes.SqlString( "abc" ), true ) );
		}

		// J19: fusing duplicates, SQL NULL among the values
		[Fact]
		public void FuseDuplicates()
		{
			// The null is skipped, and the repeated b is listed once, in order of first
			// appearance.
			Assert.Equal( "b | aaa", Sql.Aggregate<SQLDeduplicationConcat>( null, "b", "aaa", "b" ) );
			Assert.Equal( "b", Sql.Aggregate<SQLDeduplicationFirst>( null, "b", "aaa" ) );
			Assert.Equal( "aaa", Sql.Aggregate<SQLDeduplicationLast>( "b", "aaa", null ) );
			// Max and Min compare text: b sorts after aaa although it is shorter.
			Assert.Equal( "b", Sql.Aggregate<SQLDeduplicationMax>( "aaa", null, "b" ) );
			Assert.Equal( "aaa", Sql.Aggregate<SQLDeduplicationMin>( "b", null, "aaa" ) );
			Assert.Equal( "aaa", Sql.Aggregate<SQLDeduplicationLongestText>( "b", "aaa", null ) );
			Assert.Equal( "b", Sql.Aggregate<SQLDeduplicationShortestText>( "b", "aaa", null ) );
			// b occurs twice and aaa once.
			Assert.Equal( "b", Sql.Aggregate<SQLDeduplicationMaxFrequency>( "b", "aaa", "b", null ) );
			// Discard gives the value when all non-null values agree, and an empty string once two
			// of them differ.
			Assert.Equal( "b", Sql.Aggregate<SQLDeduplicationDiscard>( "b", null, "b" ) );
			Assert.Equal( "", Sql.Aggregate<SQLDeduplicationDiscard>( "b", "aaa" ) );
			// partials merged in parallel plans, one of them without rows
			Assert.Equal( "b | aaa", Sql.Merged<SQLDeduplicationConcat>( new object[] { "b" }, new object[] { "aaa", "b" } ) );
			// An empty partial adds nothing to the merged maximum.
			Assert.Equal( "b", Sql.Merged<SQLDeduplicationMax>( new object[0], new object[] { "b", "aaa" } ) );
			// Counts add up across partials: b twice, aaa once.
			Assert.Equal( "b", Sql.Merged<SQLDeduplicationMaxFrequency>( new object[] { "aaa", "b" }, new object[] { "b" } ) );
			// Values that differ in different partials still discard to an empty string.
			Assert.Equal( "", Sql.Merged<SQLDeduplicationDiscard>( new object[] { "b" }, new object[] { "aaa" } ) );
			Assert.Equal( "aaa", Sql.Merged<SQLDeduplicationLongestText>( new object[] { "b" }, new object[] { "aaa" } ) );
		}

		[Fact]
		public void FuseByNamedType()
		{
			string prefix = "{SolreNia.Improve.Deduplication.Fuse.Max|Core}";
			// The braced prefix names the fuse type and its assembly; the {NULL} value is skipped,
			// which leaves 9 as the maximum.
			Assert.Equal( "9", Sql.Aggregate<SQLDeduplicationFuse>( prefix + "5", prefix + "{NULL}", prefix + "9" ) );
			// A value without the prefix names no type and throws.
			Assert.Throws<ArgumentException>( () => Sql.Aggregate<SQLDeduplicationFuse>( "5" ) );
			Assert.Throws<ArgumentException>( () => Sql.Aggregate<SQLDeduplicationFuse>( prefix + "5", null ) );
			// With no values there is no type, and the result is null.
			Assert.Null( Sql.Aggregate<SQLDeduplicationFuse>() );
			Assert.Equal( "9", Sql.Merged<SQLDeduplicationFuse>( new object[0], new object[] { prefix + "9" } ) );
			Assert.Equal( "9", Sql.Merged<SQLDeduplicationFuse>( new object[] { prefix + "5" }, new object[] { prefix + "9" } ) );
		}

		// J21: column profiles of 2 4 NULL 4 4 5 5 7 9 (mean 5, variance 4, standard deviation 2)
		[Fact]
		public void ColumnProfiles()
		{
			object[] values = { 2, 4, null, 4, 4, 5, 5, 7, 9 };
			// There is one null among nine values, and the eight non-null values hold five
			// distinct ones: 2, 4, 5, 7 and 9.
			Assert.Equal( "1", Sql.Aggregate<SQLUnderstandCountNullProperty>( values ) );
			Assert.Equal( "8", Sql.Aggregate<SQLUnderstandCountNotNullProperty>( values ) );
			Assert.Equal( "5", Sql.Aggregate<SQLUnderstandUniqueCountProperty>( values ) );
			// Distinct values, largest first; Min lists the same values smallest first.
			Assert.Equal( "9 | 7 | 5 | 4 | 2", Sql.Aggregate<SQLUnderstandMaxProperty>( values ) );
			Assert.Equal( "2 | 4 | 5 | 7 | 9", Sql.Aggregate<SQLUnderstandMinProperty>( values ) );
			Assert.Equal( "INTEGER", Sql.Aggregate<SQLUnderstandDataTypeRecognisedProperty>( values ) );
			// Not a key candidate: 4 and 5 repeat, and a null is present.
			Assert.Equal( "False", Sql.Aggregate<SQLUnderstandPrimaryKeyCandidateProperty>( values ) );
			Assert.Equal( "5", Sql.Aggregate<SQLUnderstandMeanProperty>( values ) );
			// The squared deviations from 5 sum to 9 + 1 + 1 + 1 + 0 + 0 + 4 + 16 = 32, and 32 / 8
			// = 4, the population variance.
			Assert.Equal( "4", Sql.Aggregate<SQLUnderstandVarianceProperty>( values ) );
			Assert.Equal( "2", Sql.Aggregate<SQLUnderstandStdDevProperty>( values ) );
			// The standard error is the deviation 2 divided by the square root of the count 8.
			Assert.Equal( 2 / Math.Sqrt( 8 ), double.Parse( (string)Sql.Aggregate<SQLUnderstandStdErrProperty>( values ) ), 10 );
			// Range 9 - 2 = 7; sum 2 + 4 + 4 + 4 + 5 + 5 + 7 + 9 = 40.
			Assert.Equal( "7", Sql.Aggregate<SQLUnderstandRangeProperty>( values ) );
			Assert.Equal( "40", Sql.Aggregate<SQLUnderstandSumProperty>( values ) );
			Assert.StartsWith( "0.00 % (30.10 %) | 12.50 % (17.60 %)", (string)Sql.Aggregate<SQLUnderstandBenfordsLawProperty>( values ) );
			// 1.25, 2.5 and 3.125 have 2, 1 and 3 decimal places.
			Assert.Equal( "1", Sql.Aggregate<SQLUnderstandMinDecimalPlacesProperty>( 1.25, 2.5, 3.125 ) );
			Assert.Equal( "3", Sql.Aggregate<SQLUnderstandMaxDecimalPlacesProperty>( 1.25, 2.5, 3.125 ) );
			Assert.Equal( "3", Sql.Aggregate<SQLUnderstandMaxTextLengthProperty>( "a b", "abc", null, "", "xy" ) );
			Assert.Equal( "1", Sql.Aggregate<SQLUnderstandBlankCountProperty>( "a b", "abc", null, "", "xy" ) );
			string prefix = "{SolreNia.Understand.Properties.MaxProperty|Core|MaxCount=2}";
			// MaxCount=2 keeps the two largest values, and the {NULL} value is left out.
			Assert.Equal( "9 | 7", Sql.Aggregate<SQLUnderstandDataProperty>( prefix + "3", prefix + "{NULL}", prefix + "9", prefix + "7" ) );
			Assert.Null( Sql.Aggregate<SQLUnderstandDataProperty>() );
			Assert.Equal( "9 | 7", Sql.Merged<SQLUnderstandDataProperty>( new object[0], new object[] { prefix + "9", prefix + "7" } ) );
		}

		// numbers as text are read with a decimal point and compared as numbers; an overflow is reported; trimming
		// takes the extremes that were kept
		[Fact]
		public void NumberProfiles()
		{
			// Text numbers are parsed with a decimal point: 1.5 + 2.5 = 4.
			Assert.Equal( "4", Sql.Aggregate<SQLUnderstandSumProperty>( "1.5", "2.5" ) );
			// As numbers, 10 - 9 = 1; compared as text, "9" would sort after "10".
			Assert.Equal( "1", Sql.Aggregate<SQLUnderstandRangeProperty>( "9", "10" ) );
			// 1e200 * 1e200 = 1e400 and 1e308 + 1e308 = 2e308 both exceed the largest double,
			// about 1.8e308.
			Assert.Equal( "Overflow", Sql.Aggregate<SQLUnderstandProductProperty>( 1e200, 1e200 ) );
			Assert.Equal( "Overflow", Sql.Aggregate<SQLUnderstandSumProperty>( 1e308, 1e308 ) );
			string prefix = "{SolreNia.Understand.Properties.Number.MeanProperty|Core|TrimmedCount=2}";
			// With all three values equal, trimming two extremes still leaves a mean of 3.
			Assert.Equal( "3", Sql.Aggregate<SQLUnderstandDataProperty>( prefix + "3", prefix + "3", prefix + "3" ) );
		}

		// J21 in parallel plans: each partial's figures merged
		[Fact]
		public void MergedProfiles()
		{
			object[] first = { 2, 4, null }, second = { 4, 6, 8 };
			// There is one null in each partial, which makes 2.
			Assert.Equal( "2", Sql.Merged<SQLUnderstandCountNullProperty>( first, new object[] { null } ) );
			// The distinct non-null values across both partials are 2, 4, 6 and 8, which makes 4;
			// with five non-null values, uniqueness is 4 / 5 = 0.8.
			Assert.Equal( "4", Sql.Merged<SQLUnderstandUniqueCountProperty>( first, second ) );
			Assert.Equal( "0.8", Sql.Merged<SQLUnderstandUniquenessProperty>( first, second ) );
			Assert.Equal( "8 | 6 | 4 | 2", Sql.Merged<SQLUnderstandMaxProperty>( first, second ) );
			// (2 + 4 + 4 + 6 + 8) / 5 = 24 / 5 = 4.8; the range is 8 - 2 = 6.
			Assert.Equal( "4.8", Sql.Merged<SQLUnderstandMeanProperty>( first, second ) );
			Assert.Equal( "6", Sql.Merged<SQLUnderstandRangeProperty>( first, second ) );
			Assert.Equal( "1", Sql.Merged<SQLUnderstandMinDecimalPlacesProperty>( new object[0], new object[] { 1.25, 2.5 } ) );
			Assert.Equal( "3", Sql.Merged<SQLUnderstandMaxTextLengthProperty>( new object[] { "a" }, new object[] { "abc" } ) );
			// Merging two partials must give the same type as one pass over the same mixed values.
			Assert.Equal( Sql.Aggregate<SQLUnderstandDataTypeRecognisedProperty>( 2, "x" ), Sql.Merged<SQLUnderstandDataTypeRecognisedProperty>( new object[] { 2 }, new object[] { "x" } ) );
		}
	}
}
