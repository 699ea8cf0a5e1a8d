/*
 * Exposes the text matchers to SQL Server as CLR functions and one procedure. Each fixed function
 * builds a fresh matcher without setting a tokenizer and returns its Match score, so no matcher
 * state carries over between calls. A SQL NULL argument arrives as a null string and scores 0.
 * Match loads a matcher type by name from a given assembly, and AddPluginMatchingScript registers
 * a scripted matcher through SQLTools.
 */
using System;
using System.Text.RegularExpressions;
using System.Data.SqlTypes;

using Microsoft.SqlServer.Server;

using SolreNia.Text.Matching;
using SolreNia.Text.Tokenizer;

namespace SolreNia.Text.Matching 
{
	/// <summary>
	/// Summary description for SQLmatching.
	/// </summary>
	public class SQLTextMatching
	{
		#region criterias
		[SqlFunction( DataAccess=DataAccessKind.Read )]
		public static SqlDouble Match( string text1, string text2, string type, string assemblyString, string namedParameters ) 
		{
			if( assemblyString.IndexOf( ',' ) == -1 )
			{
				assemblyString += ", version=0.0.0.0, culture=neutral, PublicKeyToken=null";
			}
			// Compiler.InvokeMethodExtern is asked for a Match(string, string) method on the named
			// type, given namedParameters. Its result is unboxed to double, so that method must
			// return a double.
			return new SqlDouble( (double)Compiler.InvokeMethodExtern( type, "Match", new Type[] { typeof(string), typeof(string) }, namedParameters, assemblyString, new object[] { text1, text2 } ) );
		}
		[SqlProcedure]
		public static void AddPluginMatchingScript( string script, string assemblyName ) 
		{
			// The script replaces only the body of the default matcher; the wrapped full source is
			// what gets registered under assemblyName.
			ScriptTextMatching matcher = new ScriptTextMatching();
			if( !string.IsNullOrEmpty( script ) )
			{
				matcher.SourceCode = script;
			}
			SQLTools.AddPlugin( matcher.SourceCodeComplete, assemblyName, null );
			// With no script, the default source is also sent back to the caller, showing the
			// frame that a script body is placed in.
			if( string.IsNullOrEmpty( script ) )
			{
				SqlContext.Pipe.Send( matcher.SourceCodeComplete );
			}
		}

		/// <summary>
		/// StartIndex and Length stay at zero, so the whole strings are compared.
		/// </summary>
		[SqlFunction(IsDeterministic=true)]
		public static SqlDouble MatchingExact( string text1, string text2 )
		{
			return (SqlDouble)(new ExactTextMatching()).Match( text1, text2 );
		}
		[SqlFunction(IsDeterministic=true)]
		public static SqlDouble MatchingHamming( string text1, string text2 )
		{
			return (SqlDouble)(new HammingApproximateMatching()).Match( text1, text2 );
		}
		[SqlFunction(IsDeterministic=true)]
		public static SqlDouble MatchingHirschberg( string text1, string text2 )
		{
			return (SqlDouble)(new HirschbergApproximateMatching()).Match( text1, text2 );
		}
		[SqlFunction(IsDeterministic=true)]
		public static SqlDouble MatchingJaro( string text1, string text2 )
		{
			return (SqlDouble)(new JaroApproximateMatching()).Match( text1, text2 );
		}
		[SqlFunction(IsDeterministic=true)]
		public static SqlDouble MatchingJaroWinkler( string text1, string text2 )
		{
			return (SqlDouble)(new JaroWinklerApproximateMatching()).Match( text1, text2 );
		}
		[SqlFunction(IsDeterministic=true)]
		public static SqlDouble MatchingJaroWinklerLynch( string text1, string text2 )
		{
			return (SqlDouble)(new JaroWinklerLynchApproximateMatching()).Match( text1, text2 );
		}
		/// <summary>
		/// This function and MatchingLevenshteinHjelmqvist build the same matcher and return the
		/// same score.
		/// </summary>
		[SqlFunction(IsDeterministic=true)]
		public static SqlDouble MatchingLevenshtein( string text1, string text2 )
		{
			return (SqlDouble)(new LevenshteinHjelmqvistApproximateMatching()).Match( text1, text2 );
		}
		[SqlFunction(IsDeterministic=true)]
		public static SqlDouble MatchingLevenshteinHjelmqvist( string text1, string text2 )
		{
			return (SqlDouble)(new LevenshteinHjelmqvistApproximateMatching()).Match( text1, text2 );
		}
		[SqlFunction(IsDeterministic=true)]
		public static SqlDouble MatchingSift3( string text1, string text2 )
		{
			return (SqlDouble)(new Sift3ApproximateMatching()).Match( text1, text2 );
		}
		[SqlFunction(IsDeterministic=true)]
		public static SqlDouble MatchingTypewriter( string text1, string text2 )
		{
			return (SqlDouble)(new TypewriterApproximateMatching()).Match( text1, text2 );
		}

		/// <summary>
		/// The token-named functions below differ only in the matcher class they build.
		/// </summary>
		[SqlFunction(IsDeterministic=true)]
		public static SqlDouble MatchingTokenCityBlock( string text1, string text2 )
		{
			return (SqlDouble)(new CityBlockApproximateMatching()).Match( text1, text2 );
		}
		[SqlFunction(IsDeterministic=true)]
		public static SqlDouble MatchingTokenCosine( string text1, string text2 )
		{
			return (SqlDouble)(new CosineApproximateMatching()).Match( text1, text2 );
		}
		[SqlFunction(IsDeterministic=true)]
		public static SqlDouble MatchingTokenDice( string text1, string text2 )
		{
			return (SqlDouble)(new DiceApproximateMatching()).Match( text1, text2 );
		}
		[SqlFunction(IsDeterministic=true)]
		public static SqlDouble MatchingTokenEuclidian( string text1, string text2 )
		{
			return (SqlDouble)(new EuclidianDistanceApproximateMatching()).Match( text1, text2 );
		}
		[SqlFunction(IsDeterministic=true)]
		public static SqlDouble MatchingTokenFellegiSunter( string text1, string text2 )
		{
			return (SqlDouble)(new FellegiSunterApproximateMatching()).Match( text1, text2 );
		}
		[SqlFunction(IsDeterministic=true)]
		public static SqlDouble MatchingTokenJaccard( string text1, string text2 )
		{
			return (SqlDouble)(new JaccardApproximateMatching()).Match( text1, text2 );
		}
		[SqlFunction(IsDeterministic=true)]
		public static SqlDouble MatchingTokenMatchingCoefficient( string text1, string text2 )
		{
			return (SqlDouble)(new MatchingCoefficientApproximateMatching()).Match( text1, text2 );
		}
		[SqlFunction(IsDeterministic=true)]
		public static SqlDouble MatchingTokenOverlap( string text1, string text2 )
		{
			return (SqlDouble)(new OverlapApproximateMatching()).Match( text1, text2 );
		}
		[SqlFunction(IsDeterministic=true)]
		public static SqlDouble MatchingTokenTFIDF( string text1, string text2 )
		{
			return (SqlDouble)(new SoftTFIDFApproximateMatching()).Match( text1, text2 );
		}
		#endregion
	}
}
