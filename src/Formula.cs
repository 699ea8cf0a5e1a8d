/*
 * Evaluates an arithmetic expression string to a double. Tokener holds the token codes and builds
 * lookup tables for them by reflection. Scanner, derived from it, turns characters into one
 * current token at a time. Parser, derived from Scanner, reads those tokens by operator precedence
 * and computes the value as it goes. Evaluate builds one Parser per call, and constructing it
 * already reads the first token, so ParseExpression starts with Token filled in. No tree or
 * variables are kept: only numbers, pi, e, six one-argument functions, the operators in
 * SIMPLE_TOKENS and parentheses are accepted.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Globalization;
using Microsoft.SqlServer.Server;

namespace SolreNia
{
	public class Formula
	{
		/// <summary>
		/// Marks a token constant with its display text; the static constructor of Tokener reads
		/// these marks to build the code-to-text table.
		/// </summary>
		private class TokenAttribute : Attribute
		{
			private String name;
			
			public TokenAttribute(String name)
			{
				this.name = name;
			}
			
			public String Name 
			{
				get { return name; }
			}
		}
		
		
		/// <summary>
		/// A TokenAttribute whose text is also a name the scanner accepts; only fields marked with
		/// exactly this type go into the keyword table.
		/// </summary>
		private class KeywordAttribute : TokenAttribute
		{
			public KeywordAttribute(String name) :
				base(name)
			{
			}
		}
		
		
		/// <summary>
		/// Numbers, keywords and end of input use negative constants, while operators and
		/// parentheses use their own character code, which is positive, so the two ranges do not
		/// collide.
		/// </summary>
		private class Tokener
		{
			/// Constants for token types.
			[TokenAttribute("<none>")]
			public const Int32 TK_NONE = -1;
			[TokenAttribute("<number>")]
			public const Int32 TK_NUMBER = -2;
			
			// Keywords.
			[KeywordAttribute("pi")]
			public const Int32 TK_PI = -3;
			[KeywordAttribute("e")]
			public const Int32 TK_E = -4;
			[KeywordAttribute("sin")]
			public const Int32 TK_SIN = -5;
			[KeywordAttribute("cos")]
			public const Int32 TK_COS = -6;
			[KeywordAttribute("tan")]
			public const Int32 TK_TAN = -7;
			[KeywordAttribute("log10")]
			public const Int32 TK_LOG10 = -8;
			[KeywordAttribute("log")]
			public const Int32 TK_LOG = -9;
			[KeywordAttribute("sqrt")]
			public const Int32 TK_SQRT = -10;
			
			/// <summary>
			/// Each character here becomes a token whose code is the character itself, which is why
			/// the parser can compare Token with literals such as '+'.
			/// </summary>
			public const String SIMPLE_TOKENS = "+-*/%^()";
			
			static readonly Dictionary<Int32, String> _tokenDictionary = new Dictionary<int, String>();
			static readonly Dictionary<String, Int32> _keywordDictionary = new Dictionary<String, Int32>();
			
			/// <summary>
			/// GetCustomAttribute with TokenAttribute also returns KeywordAttribute instances, so
			/// every marked field lands in the text table, and the exact type test then picks out
			/// the keywords, stored lower-case so lookups can ignore case.
			/// </summary>
			static Tokener()
			{
				FieldInfo[] fields = typeof(Tokener).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				
				foreach (FieldInfo field in fields)
				{
					TokenAttribute attribute = Attribute.GetCustomAttribute(field, typeof(TokenAttribute), false) as TokenAttribute;
					
					if (attribute != null)
					{
						Int32 value = (Int32)field.GetRawConstantValue();
						_tokenDictionary[value] = attribute.Name;
						
						if (attribute.GetType() == typeof(KeywordAttribute))
							_keywordDictionary[attribute.Name.ToLower()] = value;
					}
				}
			}
			
			public static String TokenToString(Int32 token)
			{
				// Negative codes come from the reflected table; a negative value not declared
				// there throws KeyNotFoundException from the dictionary.
				if (token < 0)
					return _tokenDictionary[token];
				
				if (SIMPLE_TOKENS.IndexOf((Char)token) >= 0)
					return ((Char)token).ToString();
				
				throw new Exception("Attempt to convert an invalid token to string:" + token);
			}
			
			
			/// <summary>
			/// Lower-cases the name first, so "SIN" and "Sin" both give TK_SIN; any other name
			/// throws, so the grammar has no identifiers besides keywords.
			/// </summary>
			public static Int32 TokenFromKeyword(String keyword)
			{
				keyword = keyword.ToLower();
				
				if (_keywordDictionary.ContainsKey(keyword))
					return _keywordDictionary[keyword];
				
				throw new Exception("Attempt to convert an invalid keyword to token: " + keyword);
			}
		}
		
		
		private class Scanner : Tokener
		{
			/// <summary>
			/// Value of the number read.
			/// </summary>
			public Double	DoubleData;
			
			/// <summary>
			/// The token read.
			/// </summary>
			public Int32	Token;
			
			private String	_cache;
			private String	_data;
			private Int32	_dataIndex;
			/// <summary>
			/// The character currently examined; _dataIndex already points one past it.
			/// </summary>
			private Char	_c;
			
			/// <summary>
			/// Read the current char in the source string and update the 
			/// current char and pointer.
			/// </summary>
			private void read()
			{
				// Past the end the current character becomes '\0', which Next treats as end of
				// input; a '\0' inside the string therefore also ends scanning.
				if (this._dataIndex < this._data.Length)
					this._c = this._data[this._dataIndex++];
				
				else this._c = (Char)0;
			}
			
			/// <summary>
			/// Returns true if the char c is contained in the string s.
			/// The test is case sensitive.
			/// </summary>
			/// <param name="s">String to scan.</param>
			/// <param name="c">Character to test.</param>
			/// <returns>Test result.</returns>
			private Boolean check(String s, Char c)
			{
				return s.IndexOf(c) >= 0;
			}
	
			/// <summary>
			/// Returns true if the current char is contained in the string s.
			/// The test is case sensitive.
			/// </summary>
			/// <param name="s">String to scan.</param>
			/// <returns>Test result.</returns>
			private Boolean check(String s)
			{
				return this.check(s, this._c);
			}
	
			/// <summary>
			/// Store in cache a given character.
			/// </summary>
			/// <param name="c">Char to store.</param>
			private void save(Char c)
			{
				this._cache += c;
			}
	
			/// <summary>
			/// Store the current character in cache.
			/// </summary>
			private void save()
			{
				this.save(this._c);
			}
	
			/// <summary>
			/// save() and read().
			/// </summary>
			private void saveRead()
			{
				this.save();
				this.read();
			}
	
			/// <summary>
			/// Initialize the class and read the first character and the next token.
			/// </summary>
			/// <param name="data">Mathematical expression.</param>
			public Scanner(String data)
			{
				this._data = data;
				// The first read loads _c before Next runs, because Next inspects _c immediately.
				this.read();
				this.Next();
			}
	
			/// <summary>
			/// Match current character in the list of valid char for a number : [0-9]+(.[0-9]+)?
			/// </summary>
			/// <returns></returns>
			private Boolean readNumber()
			{
				// Accepts digits, then an optional point that must be followed by at least one
				// digit: "12.5" gives 12.5, "12." throws, and ".5" is not a number here and ends
				// in the invalid-character error of Next. Invariant culture makes '.' the
				// separator whatever the server culture.
				this._cache = "";
				
				if (!Char.IsDigit(this._c)) return false;
				this.saveRead();
				while (Char.IsDigit(this._c)) this.saveRead();
				if (this._c == '.')
				{
					this.saveRead();
					if (!Char.IsDigit(this._c)) throw new Exception("The radix point must be followed by digit.");
					this.saveRead();
					while (Char.IsDigit(this._c)) this.saveRead();
				}
				this.Token = TK_NUMBER;
				this.DoubleData = Double.Parse(this._cache, System.Globalization.CultureInfo.InvariantCulture);
				return true;
			}
	
			/// <summary>
			/// Handling of the letters.
			/// </summary>
			/// <returns></returns>
			private Boolean readName()
			{
				this._cache = "";
				
				// A name starts with a letter or underscore and continues with letters, digits or
				// underscores, so "log10" is read whole and maps to TK_LOG10 rather than TK_LOG
				// followed by the number 10.
				if (!Char.IsLetter(this._c) && this._c != '_') return false;
				this.saveRead();
				while (Char.IsLetter(this._c) || Char.IsDigit(this._c) || this._c == '_')
					this.saveRead();
	
				this.Token = TokenFromKeyword(this._cache);
				return true;
			}
	
			/// <summary>
			/// Skip whitespaces.
			/// </summary>
			private void skipBlank()
			{
				while (this._c == ' ') this.read();
			}
	
			/// <summary>
			/// Scan the next token following the thread of the tape.
			/// </summary>
			public void Next()
			{
				// Only the space character is skipped; a tab or newline reaches the final throw
				// below.
				this.skipBlank();
				if (this._c == (Char)0) { this.Token = TK_NONE; return; }
				if (this.readNumber()) return;
				if (this.readName()) return;
				if (SIMPLE_TOKENS.IndexOf(this._c) >= 0)
				{
					// The token code is the character itself, and read moves past it, since unlike
					// the number and name readers nothing else has advanced yet.
					this.Token = (Int32)this._c;
					this.read();
					return;
				}
				throw new Exception("Encounter invalid character when scanning for token: '" + this._c + "'");
			}
		}
		
		
		private class Parser : Scanner
		{
			/// <summary>
			/// Left priority decides whether an operator may extend the current operand, right
			/// priority is the limit used for its right operand. Equal values make + - * / % group
			/// left to right; '^' with right 9 below left 10 lets a following '^' bind inside, so
			/// 2^3^2 is 2^(3^2) = 512.
			/// </summary>
			static readonly Dictionary<Int32, Int32> _leftPriority = new Dictionary<Int32, Int32>();
			static readonly Dictionary<Int32, Int32> _rightPriority = new Dictionary<Int32, Int32>();
				
			static Parser()
			{
				_leftPriority.Add('+', 6);
				_rightPriority.Add('+', 6);
				_leftPriority.Add('-', 6);
				_rightPriority.Add('-', 6);
				
				_leftPriority.Add('*', 7);
				_rightPriority.Add('*', 7);
				_leftPriority.Add('/', 7);
				_rightPriority.Add('/', 7);
				_leftPriority.Add('%', 7);
				_rightPriority.Add('%', 7);
				
				_leftPriority.Add('^', 10);
				_rightPriority.Add('^', 9);
			}
			
			
			/// <summary>
			/// Initialize Parser.
			/// </summary>
			/// <param name="data">Mathematical expression.</param>
			public Parser(String data)
				: base(data)
			{
			}
			
			
			/// <summary>
			/// Parses an operand, then keeps absorbing operators whose left priority exceeds limit,
			/// recursing with that operator's right priority. Trace "2+3*4": v=2, '+' (6 &gt; 0)
			/// recurses with limit 6, which reads 3, sees '*' (7 &gt; 6) and recurses with 7 to
			/// read 4, giving 12; back at the top v = 2+12 = 14.
			/// </summary>
			public Int32 ParseExpression(out Double v, Int32 limit)
			{
				this.ParseSimpleExpression(out v);
				
				Int32 op = this.Token;
				
				while (_leftPriority.ContainsKey(op) && _leftPriority[op] > limit)
				{
					this.Next();
					
					Double vRight;
					
					// The call consumes the right operand plus any tighter operators and returns
					// the token that stopped it, which becomes the next operator to test. For
					// "8-3-2" the inner call stops at the second '-' because 6 > 6 fails, so the
					// result is (8-3)-2 = 3.
					Int32 op2 = this.ParseExpression(out vRight, _rightPriority[op]);
					
					switch (op)
					{
						case '+': v += vRight; break;
						case '-': v -= vRight; break;
						case '*': v *= vRight; break;
						// Double arithmetic applies: 8/0 gives infinity and 0/0 gives NaN instead
						// of an exception.
						case '/': v /= vRight; break;
						case '%': v %= vRight; break;
						case '^': v = Math.Pow(v, vRight); break;
						
						default: throw new Exception("Expected an operator token, but was: '" + TokenToString(op) + "'");
					}
					
					op = op2;
				}
				
				return op;
			}
			
			
			
			/// <summary>
			/// Reads one operand: a number, pi, e, a function call or a parenthesised expression.
			/// Each function needs parentheses around a full expression, so "sin 1" throws, and a
			/// leading minus as in "-3" is not an operand and reaches the final throw.
			/// </summary>
			private void ParseSimpleExpression(out Double v)
			{
				if (Token == TK_NUMBER)
				{
					v = this.DoubleData;
					this.Next();
			
					return;
				}
				
				if (Token == TK_PI)
				{
					v = Math.PI;
					this.Next();
				
					return;
				}
				
				if (Token == TK_E)
				{
					v = Math.E;
					this.Next();
				
					return;
				}
				
				if (Token == TK_SIN)
				{
					Next();
					
					this.ExpectToken('(');
	
					this.ParseExpression(out v, 0);
	
					this.ExpectToken(')');
					// Math.Sin, Math.Cos and Math.Tan take the argument in radians.
					v = Math.Sin(v);
			
					return;
				}
						
				if (Token == TK_COS)
				{
					this.Next();
					
					this.ExpectToken('(');
					
					this.ParseExpression(out v, 0);
	
					this.ExpectToken(')');
					
					v = Math.Cos(v);
					
					return;
				}
	
				if (Token == TK_TAN)
				{
					this.Next();
					
					this.ExpectToken('(');
	
					this.ParseExpression(out v, 0);
					
					this.ExpectToken(')');
					
					v = Math.Tan(v);
					
					return;
				}
	
				if (Token == TK_LOG10)
				{
					this.Next();
					
					this.ExpectToken('(');
	
					this.ParseExpression(out v, 0);
	
					this.ExpectToken(')');
					
					v = Math.Log10(v);
					
					return;
				}
				
				if (Token == TK_LOG)
				{
					this.Next();
					
					this.ExpectToken('(');
	
					this.ParseExpression(out v, 0);
	
					this.ExpectToken(')');
					
					// Math.Log is the natural logarithm; zero gives negative infinity and
					// negatives give NaN.
					v = Math.Log(v);
					
					return;
				}
				
				if (Token == TK_SQRT)
				{
					this.Next();
					
					this.ExpectToken('(');
	
					this.ParseExpression(out v, 0);
					
					this.ExpectToken(')');
													
					v = Math.Sqrt(v);
					
					return;
				}
				
				if (Token == '(')
				{
					this.Next();
					
					this.ParseExpression(out v, 0);
					
					this.ExpectToken(')');
					
					return;
				}
				
				throw new Exception("Unexpected token: '" + TokenToString(Token) + "'");
			}
			
			
			/// <summary>
			/// Consumes the expected token or throws with the text of both tokens.
			/// </summary>
			private void ExpectToken(Int32 t)
			{
				if (Token != t) 
					throw new Exception(String.Format("Expected token: '{0}', but was '{1}'", TokenToString(t), TokenToString(Token)));
				
				this.Next();
			}
		}
		
		public static Double Evaluate(String s)
		{
			Double v;
				
			new Parser(s).ParseExpression(out v, 0);
				
			return v;
		}
	}
}
