using System;
using System.Data.SqlTypes;
using System.Text;
using Microsoft.SqlServer.Server;

namespace SolreNia.Number.Encoder
{
	/// <summary>
	/// Number encoders for import in SQLServer
	/// </summary>
	public class SQLNumberEncoder
	{
		/// <summary>
		/// Encodes the specified value.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="type">The type.</param>
		/// <param name="assemblyString">The assemblyString.</param>
		/// <param name="namedParameters">namedParameters</param>
		/// <returns></returns>
		[SqlFunction( DataAccess = DataAccessKind.Read )]
		public static SqlString Encode( Object value
									  , string type
									  , string assemblyString
									  , string namedParameters
									  )
		{
			string	text	=	value.ToString();

			// An assembly name without a comma gets a version, neutral culture and null key token
			// appended, so it reads as a full name.
			if( assemblyString.IndexOf( ',' ) == -1 )
				assemblyString	+=	", version=0.0.0.0, culture=neutral, PublicKeyToken=null";

			// The type is resolved by name and its Encode method is invoked with the text; the
			// result is cast to string.
			return new SqlString( (string)Compiler.InvokeMethodExtern( type, "Encode", namedParameters, assemblyString, new object[] { text } ) );
		}

		/// <summary>
		/// Decodes the specified value.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="type">The type.</param>
		/// <param name="assemblyString">The assemblyString.</param>
		/// <param name="namedParameters">namedParameters</param>
		/// <returns></returns>
		[SqlFunction( DataAccess = DataAccessKind.Read )]
		public static SqlString Decode(Object value
									  , string type
									  , string assemblyString
									  , string namedParameters
									  )
		{
			string	text	=	value.ToString();

			if( assemblyString.IndexOf( ',' ) == -1 )
				assemblyString	+=	", version=0.0.0.0, culture=neutral, PublicKeyToken=null";

			return new SqlString( (string)Compiler.InvokeMethodExtern( type, "Decode", namedParameters, assemblyString, new object[] { text } ) );
		}

		/// <summary>
		/// Registers the given script, or the default one if empty, as a plugin. With no script,
		/// the full source is sent back to the caller.
		/// </summary>
		[SqlProcedure]
		public static	void	AddPluginEncoderScript( string script, string assemblyName )
		{
			ScriptNumberEncoder		numberEncoder	=	new  ScriptNumberEncoder();
			
			if( !String.IsNullOrEmpty( script ) )
			{
				numberEncoder.SourceCode	=	script;
			}

			SQLTools.AddPlugin( numberEncoder.SourceCodeComplete, assemblyName, null );

			if( String.IsNullOrEmpty( script ) )
			{
				// SqlContext.Pipe sends the text to the calling session.
				SqlContext.Pipe.Send( numberEncoder.SourceCodeComplete );
			}
		}

		/// <summary>
		/// Decimalses the places encode.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		[SqlFunction( IsDeterministic = true )]
		public static SqlString DecimalPlacesEncode(Object value)
		{
			string	text	=	value.ToString();

			// Each call builds a fresh encoder, so no state carries over between rows.
			return (SqlString)new DecimalPlacesEncoder().Encode( text );
		}

		/// <summary>
		/// Checks the digits encode.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		[SqlFunction( IsDeterministic = true )]
		public static SqlString CheckDigitsEncode(Object value)
		{
			string	text	=	value.ToString();

			// A fresh encoder derives all-1 weights and modulo 10 from each input's own length.
			return (SqlString)new CheckDigitsEncoder().Encode( text );
		}

		/// <summary>
		/// Checks the digits decode.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		[SqlFunction( IsDeterministic = true )]
		public static SqlString CheckDigitsDecode(Object value)
		{
			string	text	=	value.ToString();

			// A fresh encoder takes the last char as the check and uses all-1 weights on the rest.
			return (SqlString)new CheckDigitsEncoder().Decode( text );
		}

		/// <summary>
		/// Checks the digits verhoeff encode.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		[SqlFunction( IsDeterministic = true )]
		public static SqlString CheckDigitsVerhoeffEncode(Object value)
		{
			string	text	=	value.ToString();

			return (SqlString)new VerhoeffCheckDigitsEncoder().Encode( text );
		}

		/// <summary>
		/// Checks the digits verhoeff decode.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		[SqlFunction( IsDeterministic = true )]
		public static SqlString CheckDigitsVerhoeffDecode(Object value)
		{
			string	text	=	value.ToString();

			return (SqlString)new VerhoeffCheckDigitsEncoder().Decode( text );
		}
	};
}
