/*
 * Exercises the predictor functions of SQLImprovePrediction against small tables created in the
 * shared database. A predictor is built from a source table, input fields, a class field and an
 * optional filter, and is stored under a name. Later predict, info and delete calls find it by
 * that name. Several input values are passed as one string joined with '|', and {NULL} stands for
 * a NULL input.
 */
using System;
using SolreNia.Improve.Prediction;
using Xunit;

namespace Core.Tests
{
	/// <summary>
	/// Being in the Database collection keeps these tests from running in parallel with the other
	/// tests that use the same database.
	/// </summary>
	[Collection( "Database" )]
	public class PredictionTests
	{
		static void Customers( string table )
		{
			// Each test passes its own table name; the fourth row's NULL Age is the value the mean
			// in PredictionBranches leaves out.
			Database.Sql( "CREATE TABLE " + table + " (Zip NVARCHAR(10), Street NVARCHAR(50), City NVARCHAR(50), Age INT);" +
				"INSERT INTO " + table + " VALUES ('10115', 'Main', 'Berlin', 30), ('10115', 'Side', 'Berlin', 40), ('14467', 'Main', 'Potsdam', 50), ('80331', 'Main', 'München', NULL)" );
		}

		// J20: build, predict, describe and delete predictors
		[Fact]
		public void PredictMissingValues()
		{
			Customers( "PredictCustomers" );
			SQLImprovePrediction.PredictorBuildLookup( "PredictCustomers", "Zip, Street", "City", null, "PredictLookup" );
			// 14467|Main matches a single row, so the lookup has one answer.
			Assert.Equal( "Potsdam", SQLImprovePrediction.PredictorPredictLookup( "PredictLookup", "14467|Main" ) );
			SQLImprovePrediction.PredictorBuildZeroR( "PredictCustomers", "Zip", "City", null, "PredictZeroR" );
			Assert.Equal( "Berlin", SQLImprovePrediction.PredictorPredictZeroR( "PredictZeroR", "99999" ) );
			SQLImprovePrediction.PredictorBuild( "PredictCustomers", "Zip", "City", "Street = 'Main'", "PredictNamed", "SolreNia.Improve.Prediction.LookupPredictor", "Core", "ResolveMultipleValues=First" );
			// The filter Street = 'Main' leaves one row with Zip 10115, and its City is Berlin.
			Assert.Equal( "Berlin", SQLImprovePrediction.PredictorPredict( "PredictNamed", "10115" ) );
			Assert.Contains( "SQL: SELECT City FROM PredictCustomers WHERE Zip = @par1 AND Street = 'Main'", SQLImprovePrediction.PredictorInfo( "PredictNamed" ) );
			// a predictor built anew under its name predicts anew
			SQLImprovePrediction.PredictorBuild( "PredictCustomers", "Zip", "Street", "Street = 'Main'", "PredictNamed", "SolreNia.Improve.Prediction.LookupPredictor", "Core", "ResolveMultipleValues=First" );
			Assert.Equal( "Main", SQLImprovePrediction.PredictorPredict( "PredictNamed", "10115" ) );
			// fields without blanks after the commas
			SQLImprovePrediction.PredictorBuildLookup( "PredictCustomers", "Zip,Street", "City", null, "PredictLookup" );
			Assert.Equal( "Potsdam", SQLImprovePrediction.PredictorPredictLookup( "PredictLookup", "14467|Main" ) );
			SQLImprovePrediction.PredictorDelete( "PredictNamed" );
			Assert.Throws<ArgumentException>( () => SQLImprovePrediction.PredictorInfo( "PredictNamed" ) );
		}

		[Fact]
		public void PredictionBranches()
		{
			Customers( "BranchCustomers" );
			// ZeroR: the most frequent class for text, the mean for a number (30, 40, 50; NULL left out)
			SQLImprovePrediction.PredictorBuildZeroR( "BranchCustomers", "Zip", "Age", null, "BranchMean" );
			Assert.Equal( 40m, SQLImprovePrediction.PredictorPredictZeroR( "BranchMean", "{NULL}" ) );
			Assert.Equal( "ZeroR predicts class value: 40 (Mean)", SQLImprovePrediction.PredictorInfo( "BranchMean" ) );

			// Lookup: unknown and NULL input give no value; a wrong number of inputs and an ambiguous lookup are errors
			SQLImprovePrediction.PredictorBuildLookup( "BranchCustomers", "Zip, Street", "City", null, "BranchLookup" );
			Assert.Null( SQLImprovePrediction.PredictorPredictLookup( "BranchLookup", "99999|Main" ) );
			Assert.Null( SQLImprovePrediction.PredictorPredictLookup( "BranchLookup", "10115|{NULL}" ) );
			Assert.Throws<ArgumentException>( () => SQLImprovePrediction.PredictorPredictLookup( "BranchLookup", "10115" ) );
			Assert.Throws<ArgumentException>( () => SQLImprovePrediction.PredictorPredictLookup( "BranchLookup", null ) );
			SQLImprovePrediction.PredictorBuildLookup( "BranchCustomers", "Zip", "Street", null, "BranchAmbiguous" );
			// Zip 10115 has two rows with different streets, and the lookup reports this as an
			// error.
			Assert.Throws<ArgumentException>( () => SQLImprovePrediction.PredictorPredictLookup( "BranchAmbiguous", "10115" ) );
			Assert.Throws<ArgumentException>( () => SQLImprovePrediction.PredictorPredict( "BranchNone", "10115" ) );
			// An empty class field is rejected when the predictor is built.
			Assert.Throws<ArgumentException>( () => SQLImprovePrediction.PredictorBuildZeroR( "BranchCustomers", "Zip", "", null, null ) );
		}
	}
}
