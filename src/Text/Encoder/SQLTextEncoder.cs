/*
 * Exposes the encoders as SQL Server CLR functions and procedures. Generic entry points load
 * encoder types by name from an assembly, one function per built-in encoder encodes with a fresh
 * instance in its default settings, and procedures register scripted encoders as plug-ins. The
 * named-entity, stop-word and generic functions are declared with DataAccessKind.Read, the rest as
 * deterministic.
 */
using System;
using SolreNia.Text.Tokenizer;
using SolreNia.Repository;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

namespace SolreNia.Text.Encoder
{
	/// <summary>
	/// Summary description for SQLTextEncoder.
	/// </summary>
	public class SQLTextEncoder
	{
		/// <summary>
		/// Kodiert einen uebergebenen Text
		/// </summary>
		/// <param name="text"> zu kodierender Text </param>
		/// <param name="type"> kann einen IEncoder wie auch IEncoderList angeben </param>
		[SqlFunction( DataAccess=DataAccessKind.Read )]
		public static SqlString Encode( string text , string type , string assemblyString , string namedParameters )
		{
			// A name without a comma is taken as a simple assembly name and completed with
			// version, culture and public key token, so "MyLib" becomes a full display name with
			// version 0.0.0.0.
			if( assemblyString.IndexOf( ',' ) == -1 )
				assemblyString += ", version=0.0.0.0, culture=neutral, PublicKeyToken=null";

			// Calls the method Encode of the named type with the text as its only argument;
			// namedParameters is passed on together with the type and assembly name.
			return new SqlString( ( string )Compiler.InvokeMethodExtern( type , "Encode" , namedParameters , assemblyString , new object[]{ text } ) );
		}


		/// <summary>
		/// Kodiert einen uebergebenen Text mit mehreren aufeinanderfolgenden Kodierern
		/// </summary>
		/// <param name="text"> zu kodierender Text </param>
		/// <param name="assemblyString"> angabe des Assemblies </param>
		/// <param name="typesString"> Liste der verwendeten Kodierer, getrennt mit ( | )</param>
		[SqlFunction( DataAccess=DataAccessKind.Read )]
		public static SqlString CodeListEncode( string text , string assemblyString , string typesString )
		{
			if( assemblyString.IndexOf( ',' ) == -1 )
				assemblyString += ", version=0.0.0.0, culture=neutral, PublicKeyToken=null";
			// The encoders run in the order listed in typesString, each on the whole output of the
			// one before, because the list encoder has no tokenizer by default.
			CodeListEncoder codeList = new CodeListEncoder();
			foreach( string type in typesString.Split('|') )
			{		
				codeList.EncoderList.Add( Compiler.CreateInstanceExtern( type , null , assemblyString ) );
			}

			return ( SqlString )codeList.Encode( text );
		}



		[SqlProcedure]
		public static void AddPluginHashingScript( string script , string assemblyName )
		{
			// Each Add procedure hands addPlugin an encoder that already holds its sample script.
			addPlugin( script , assemblyName , new ScriptHashingEncoder() );
		}

		[SqlProcedure]
		public static void AddPluginPatternScript( string script , string assemblyName )
		{
			addPlugin( script , assemblyName , new ScriptPatternEncoder() );
		}

		[SqlProcedure]
		public static void AddPluginPhoneticScript( string script , string assemblyName )
		{
			addPlugin( script , assemblyName , new ScriptPhoneticEncoder() );
		}

		[SqlProcedure]
		public static void AddPluginPreparerScript( string script , string assemblyName )
		{
			addPlugin( script , assemblyName , new ScriptPreparerEncoder() );
		}





		[SqlFunction( IsDeterministic=true )]
		public static SqlString HashingAdler32( string text )
		{
			// Example: "a" (code 97) gives a = 98 and b = 98, so the result is 98 << 16 plus 98,
			// "6422626".
			return ( SqlString )new Adler32HashingEncoder().Encode( text );
		}

		[SqlFunction( IsDeterministic=true )]
		public static SqlString HashingSum( string text )
		{
			// Without Weights every character weighs 1 and no modulo is applied, so "AB" gives 65
			// + 66 = "131".
			return ( SqlString )new SumHashingEncoder().Encode( text );
		}



		[SqlFunction( IsDeterministic=true )]
		public static SqlString PatternsCharSort( string text )
		{
			// The defaults upper-case the text and keep each character once, so "banana" gives
			// "ABN".
			return ( SqlString )new CharSortPatternEncoder().Encode( text );
		}

		[SqlFunction( IsDeterministic=true )]
		public static SqlString PatternsDataTypeRecognised( string text )
		{
			return ( SqlString )new DataTypeRecognisedPatternEncoder().Encode( text );
		}

		[SqlFunction( DataAccess=DataAccessKind.Read )]
		public static SqlString PatternsNamedEntity( string text )
		{
			// Builds a new repository for the "NamedEntity" table on every call.
			return ( SqlString )new NamedEntityPatternEncoder().Encode( text );
		}

		[SqlFunction( IsDeterministic=true )]
		public static SqlString PatternsOmissionKey( string text )
		{
			// "banana" gives "BNA": the consonants B and N in the fixed order, then the vowel A.
			return ( SqlString )new OmissionKeyPatternEncoder().Encode( text );
		}

		[SqlFunction( IsDeterministic=true )]
		public static SqlString PatternsReverseOrder( string text )
		{
			// "abc" gives "CBA".
			return ( SqlString )new ReverseOrderPatternEncoder().Encode( text );
		}

		[SqlFunction( IsDeterministic=true )]
		public static SqlString PatternsSimple( string text )
		{
			return ( SqlString )new SimplePatternEncoder().Encode( text );
		}

		[SqlFunction( IsDeterministic=true )]
		public static SqlString PatternsSkeletonKey( string text )
		{
			// Keeps the first letter, then each new consonant, then each new vowel, so "banana"
			// gives "BNA".
			return ( SqlString )new SkeletonKeyPatternEncoder().Encode( text );
		}



		[SqlFunction( IsDeterministic=true )]
		public static SqlString PhoneticCaver( string text )
		{
			return ( SqlString )new CaverPhoneticEncoder().Encode( text );
		}

		[SqlFunction( IsDeterministic=true )]
		public static SqlString PhoneticCologne( string text )
		{
			return ( SqlString )new ColognePhoneticEncoder().Encode( text );
		}

		[SqlFunction( IsDeterministic=true )]
		public static SqlString PhoneticDaitchMokotoff( string text )
		{
			return ( SqlString )new DaitchMokotoffPhoneticEncoder().Encode( text );
		}

		[SqlFunction( IsDeterministic=true )]
		public static SqlString PhoneticDoubleMetaphone( string text )
		{
			return ( SqlString )new DoubleMetaphonePhoneticEncoder().Encode( text );
		}

		[SqlFunction( IsDeterministic=true )]
		public static SqlString PhoneticIBMAlphaSearch( string text )
		{
			// MaxLength is set to 14 in this encoder's constructor, so non-empty input gives
			// exactly 14 characters.
			return ( SqlString )new IBMAlphaSearchPhoneticEncoder().Encode( text );
		}

		[SqlFunction( IsDeterministic=true )]
		public static SqlString PhoneticNysiis( string text )
		{
			return ( SqlString )new NysiisPhoneticEncoder().Encode( text );
		}

		[SqlFunction( IsDeterministic=true )]
		public static SqlString PhoneticONCA( string text )
		{
			return ( SqlString )new ONCAPhoneticEncoder().Encode( text );
		}

		[SqlFunction( IsDeterministic=true )]
		public static SqlString PhoneticPhonem( string text )
		{
			return ( SqlString )new PhonemPhoneticEncoder().Encode( text );
		}

		[SqlFunction( IsDeterministic=true )]
		public static SqlString PhoneticPhonex( string text )
		{
			return ( SqlString )new PhonexPhoneticEncoder().Encode( text );
		}

		[SqlFunction( IsDeterministic=true )]
		public static SqlString PhoneticRethSchek( string text )
		{
			return ( SqlString )new RethSchekPhoneticEncoder().Encode( text );
		}

		[SqlFunction( IsDeterministic=true )]
		public static SqlString PhoneticSoundex( string text )
		{
			return ( SqlString )new SoundexPhoneticEncoder().Encode( text );
		}



		[SqlFunction( IsDeterministic=true )]
		public static SqlString PreparerGenericText( string text )
		{
			return ( SqlString )new GenericTextPreparer().Encode( text );
		}

		[SqlFunction( DataAccess=DataAccessKind.Read )]
		public static SqlString PreparerRemoveStopwords( string text )
		{
			return ( SqlString )new RemoveStopwordsTextPreparer().Encode( text );
		}



		/// <summary>
		/// A non-empty script replaces the sample; with an empty one the sample itself is
		/// registered, and its complete source is also sent to the client through SqlContext.Pipe
		/// so the caller sees the template.
		/// </summary>
		private static void addPlugin( string script , string assemblyName , BaseScriptEncoder scriptEncoder )
		{
			if( !string.IsNullOrEmpty( script ) )
				scriptEncoder.SourceCode = script;
			SQLTools.AddPlugin( scriptEncoder.SourceCodeComplete , assemblyName , null );
			if( string.IsNullOrEmpty( script ) )
				SqlContext.Pipe.Send( scriptEncoder.SourceCodeComplete );
		}
	}
}
