/*
 * Exposes static methods marked as SQL Server CLR procedures and functions: compiling source into
 * an assembly and registering it with CREATE ASSEMBLY, computing a value frequency ratio,
 * rebuilding a frequency table, sending mail and writing log entries. Several methods check
 * SqlContext.IsAvailable to choose between the in-server context connection or pipe and a direct
 * path used outside the server. SendMailInvalid and LogInvalid both look up a rule by code and
 * turn its invalid rows into text with '|' after each value, then hand that text to mail or to
 * Log.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.IO;
using System.Data;
using System.Data.Sql;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Net.Mail;

using Microsoft.SqlServer.Server;

using SolreNia.Data;
using SolreNia.Data.Providers;
using SolreNia.Repository;
using SolreNia.Rules;
using Rule = SolreNia.Rules.Rule;

namespace SolreNia
{
	public class SQLTools
	{
		[SqlProcedure()]
		public static void AddPluginWithoutAssemblyName(string sourceCode)
		{
			// Null name and references leave Compiler without an output name, so the code provider
			// chooses the file name.
			AddPlugin(sourceCode, null, null);
		}
		
		
		[SqlProcedure()]
		public static void AddPlugin(string sourceCode, string assemblyName, string references)
		{
			Compiler compiler = new Compiler();
			
			try
			{
				// A rooted path is taken as a file to read, its extension choosing VB or J# and
				// anything else staying C#. Any exception in this block is swallowed, so a failed
				// read leaves the path string itself as the source to compile, with whatever
				// language was already set.
				if (Path.IsPathRooted(sourceCode))
				{
					string extension = Path.GetExtension(sourceCode).ToLower();
					if (extension == ".vb")
						compiler.Language = "vb";
						
					if (extension == ".jsl" || extension == ".java")
						compiler.Language = "vj#";					
				
					sourceCode = File.ReadAllText(sourceCode);
				}
			}
			catch ( Exception )
			{
			}
			
			compiler.SourceCode = sourceCode;
			
			if (assemblyName != null)
				compiler.AssemblyName = assemblyName;	
			
			// References are separated by '|', so "System.Data.dll|System.Xml.dll" adds two
			// entries.
			if (references != null)
				foreach (string s in references.Split('|'))
					compiler.ReferencedAssemblies.Add(s);
			
			string pathToAssembly = compiler.Compile();
							
			// Compile returns null on errors; these are reported through the pipe only inside SQL
			// Server, elsewhere the method returns without a message.
			if (pathToAssembly == null)
			{				
				string message = "";
				foreach (string error in compiler.Errors)
					message += error + "\n";
					
				if (SqlContext.IsAvailable)
					SqlContext.Pipe.Send(message);
				
				return;
			}
				
			// Inside SQL Server the caller's context connection is used; otherwise a connection to
			// the local server with Windows authentication.
			using (SqlConnection conn = new SqlConnection(SqlContext.IsAvailable ? "context connection=true" : @"Data Source=(local);Initial Catalog=q;Integrated Security=True"))
			{
				try
				{
					conn.Open();
					
					// The assembly name is the output file name without extension, bracketed with
					// ']' doubled, and the path is an N'' literal with quotes doubled, so such
					// characters still yield one identifier and one string.
					SqlCommand command = new SqlCommand("CREATE ASSEMBLY [" + Path.GetFileNameWithoutExtension(pathToAssembly).Replace("]", "]]") + "] FROM N'" + pathToAssembly.Replace("'", "''") + "' WITH PERMISSION_SET = UNSAFE");
					
					command.Connection = conn;
					
					if (SqlContext.IsAvailable)
						SqlContext.Pipe.ExecuteAndSend(command);
					else
						command.ExecuteNonQuery();
				}
				catch (Exception e)
				{
					// Wraps any failure with the assembly path so the message shows which file was
					// being registered.
					throw new Exception( pathToAssembly + " " + e.ToString());
				}
				finally
				{
					conn.Close();
				}
			}
			
			if (SqlContext.IsAvailable)
				SqlContext.Pipe.Send("File " + pathToAssembly + " successfully added to assemblies");
		}
		
		
		[SqlFunction(DataAccess=DataAccessKind.Read, IsDeterministic=false)]
		public static double RelativeFrequency(string table, string field, string values)
		{
			using (SqlServerProvider provider = new SqlServerProvider())
			{
				// each value of the list ('a', N'b', 1) as a parameter
				string list = "";
				List<IDbDataParameter> parameters = new List<IDbDataParameter>();
				// Splits a list like "'a', N'b', 1": N before a quote is skipped, quoted values go
				// through TextTools.ParseQuotedText, which advances pos, and unquoted values run
				// to the next comma and are trimmed. Each value becomes a parameter @value0,
				// @value1 and so on, and the loop ends when no comma follows.
				for (int pos = TextTools.FindNonSpace(values, 0); pos >= 0; pos = TextTools.FindNonSpace(values, pos + 1))
				{
					if (values[pos] == 'N' && values.IndexOf('\'', pos) == pos + 1)
						pos++;
					int end = values.IndexOf(',', pos);
					string value = values[pos] == '\'' ? TextTools.ParseQuotedText(values, ref pos) : values.Substring(pos, (end < 0 ? values.Length : end) - pos).Trim();
					list += (list.Length > 0 ? ", " : "") + "@value" + parameters.Count;
					parameters.Add(new SqlParameter("@value" + parameters.Count, value));
					if ((pos = values.IndexOf(',', pos)) < 0)
						break;
				}
				
				// COUNT over the column counts only non-null values in both queries, so the ratio
				// is matching rows over non-null rows: 3 of 12 gives 0.25, and a column with no
				// non-null values gives NaN from 0/0.
				string sql = "SELECT COUNT( " + TextTools.SqlBuildName(field) + " ) AS [Count] "
						+ "FROM "  + TextTools.SqlBuildName(table) + " "
						+ "WHERE " + TextTools.SqlBuildName(field) + " IN ( " + list + " )";
						
				int count = (int) provider.GetTableReader(sql, parameters.ToArray()).Read(0)[0];
								
				provider.Dispose();
				
				sql = "SELECT COUNT( " + TextTools.SqlBuildName(field) + " ) AS [Count] "
						 + "FROM "  + TextTools.SqlBuildName(table);
						
				int count0 = (int) provider.GetTableReader(sql).Read(0)[0];
				
				return (double) count / (double) count0;
			}
		}
		
		[SqlProcedure()]
		public static void BuildFrequencyTable(string frequencyTable, string table, string fields, string where, bool distinct, bool useTokenizer)
		{
			using (SqlServerProvider provider = new SqlServerProvider())
			{
				// The name gets the prefix frq, its ']' doubled, brackets and the repository
				// schema in front.
				frequencyTable = Repositories.RepositorySchema + ".[frq" + frequencyTable.Replace("]", "]]") + "]";
				
				// One batch drops any existing user table of that name, recreates it with Value
				// and Ratio columns and fills it from the TokenizerGenericFrequency table
				// function; an empty where becomes SQL null and the two flags become 1 or 0.
				string sql = "IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'" + TextTools.SqlBuildValue(frequencyTable) + "') AND type in (N'U'))\n" + 
						 	 "\tDROP TABLE " + frequencyTable + ";\n";
				
						     
				sql += "CREATE TABLE " + frequencyTable + "( Value NVARCHAR(MAX), Ratio FLOAT );\n";
				
				sql += "INSERT INTO " + frequencyTable + 
						"\tSELECT Token AS Value, FrequencyRelative AS Ratio" +
						"\tFROM q.Text.TokenizerGenericFrequency( '" + TextTools.SqlBuildValue(table) + "', '" + TextTools.SqlBuildValue(fields) + "', " + (string.IsNullOrEmpty(where) ? "null" : "'" + TextTools.SqlBuildValue(where) + "'") + ", " + (distinct ? "1" : "0") + ", " + (useTokenizer ? "1" : "0") + ");";
				
				if (SqlContext.IsAvailable)
					SqlContext.Pipe.ExecuteAndSend(new SqlCommand(sql));
				else
					provider.ExecuteNonQuery(sql);
			}
			
		}
		
		
		/// <summary>
		/// Send mails
		/// </summary>
		/// <param name="host"></param>
		/// <param name="from"></param>
		/// <param name="to"></param>
		/// <param name="subject"></param>
		/// <param name="body"></param>
		[SqlProcedure()]
		public static void SendMail(string host, string from, string to, string subject, string body)
		{
			// Sends one plain-text message through the given SMTP host on the client's default
			// port.
			SmtpClient smtpClient = new SmtpClient(host);
            
			smtpClient.Send(from, to, subject, body);			
		}
		
		
		[SqlProcedure()]
		public static void SendMailInvalid(string host, string from, string to, string subject, string body, string code)
		{
			// The RuleManager indexer looks the rule up by code; a null result becomes
			// ArgumentException.
			Rule rule = new RuleManager()[code];
			
			if (rule == null)
				throw new ArgumentException("Rule with code '" + code + "' does not exist!");
				
			body += "\r\n\r\n";			
			
			IReader reader = rule.ReadInvalid();
			
			int x = 0;
			
			while (true)
			{
				Row row = reader.Read(0);
				
				// x counts rows before the check: with exactly 100 rows the next Read returns null
				// and nothing extra is written; with more, the 101st row makes x++ >= 100 true, x
				// becomes 101 and the note is appended instead of that row.
				if (row == null || x++ >= 100)
				{
					if (x > 100)
						body += ".....more than 100 records";
					
					break;
				}
				
				foreach (object value in row.Values)
					body += value.ToString() + "|";
				
				body += "\r\n";
			}
						
			SmtpClient smtpClient = new SmtpClient(host);
			
			smtpClient.Send(from, to, subject, body);
		}
		
		
		/// <summary>
		/// Convert a value to a string for concatenated parameter lists
		/// if value is null or DBNull => {NULL}
		/// if value is a number => value as String (en-EN culture)
		/// if value is any Object => value.ToString()
		/// a separator "|" is appended unless it is the last parameter
		/// </summary>
		/// <param name="value">Input Value</param>
		/// <param name="lastParam">Last Param</param>
		/// <returns>Concatenaded string for SQL Queries</returns>
		[SqlFunction(IsDeterministic = true)]
		public static string Param(object value, bool lastParam)
		{
			// When TypeTools.GetSQLValue yields non-null, that value replaces the input before
			// formatting.
			object value2 = TypeTools.GetSQLValue(value);
						
			if (value2 != null)
				value = value2;
			
			string returnValue;
			
			// Null or DBNull with lastParam false gives "{NULL}|"; the string "abc" with lastParam
			// true gives "abc".
			if (value == null || value == DBNull.Value)
				returnValue = "{NULL}";
			else if (TypeTools.IsNumberType(value))
				returnValue = String.Format(System.Globalization.CultureInfo.CreateSpecificCulture("en-EN"), "{0}", value);
			else
				returnValue = value.ToString();
				
			if (!lastParam)
				returnValue += "|";
			
			return returnValue;
		}
		
		
		[SqlProcedure()]
		public static void Log(string method, string category, string info)
		{
			// The three prefix tests are independent and ignore case, and a method matching none
			// writes nothing. For "event:" the text after the prefix is not used; the category
			// serves as both event source and log name, created on first use.
			if (method.ToLower().StartsWith("event:"))
			{
				if (!System.Diagnostics.EventLog.SourceExists(category))
					System.Diagnostics.EventLog.CreateEventSource(category, category);
				
				new System.Diagnostics.EventLog() { Source = category }.WriteEntry(info);
			}
			
			if (method.ToLower().StartsWith("file://"))
			{
				string path = method.Remove(0, "file://".Length);
				
				// A new file first gets a header line; each call then appends one
				// semicolon-separated line with local time, category and info in double quotes.
				if (!File.Exists(path))
					File.AppendAllText(path, "Date;Category;Info\r\n");
					
				File.AppendAllText(path, string.Format("{0};\"{1}\";\"{2}\"\r\n", DateTime.Now.ToString(), category, info)); 
			}
			
			if (method.ToLower().StartsWith("database://"))
			{
				string location = TextTools.SqlBuildName(method.Remove(0, "database://".Length));
				
				string sql = "IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'" + TextTools.SqlBuildValue(location) + " ') AND type in (N'U'))\n" +
					"\tCREATE TABLE " + location + "\n" +
					"\t(\n" +
					"\t\tDate\t\tDATETIME NOT NULL DEFAULT (getdate()),\n" +
					"\t\tCategory\tNVARCHAR(MAX),\n" +
					"\t\tInfo\t\tNVARCHAR(MAX),\n" +
					"\t\tUserName\tNVARCHAR(MAX) DEFAULT USER_NAME(),\n" +
					"\t\tHostName\tNVARCHAR(MAX) DEFAULT HOST_NAME(),\n" +
					"\t\tAppName\t\tNVARCHAR(MAX) DEFAULT APP_NAME()\n" +
					"\t)\n";
								
				using (SqlServerProvider provider = new SqlServerProvider())
				{
					provider.ExecuteNonQuery(sql);
					
					sql = "INSERT INTO " + location + " ( Category, Info ) VALUES ( @category, @info )";
					
					SqlParameter pCategory = new SqlParameter("@category", SqlDbType.NVarChar); 
					pCategory.Direction = ParameterDirection.Input; 
					pCategory.Value = category; 
					
					SqlParameter pInfo = new SqlParameter("@info", SqlDbType.NVarChar); 
					pInfo.Direction = ParameterDirection.Input; 
					pInfo.Value = info;
					
					provider.ExecuteNonQuery(sql, pCategory, pInfo);
				}
			}
		}
		
		
		[SqlProcedure()]
		public static void LogInvalid(string method, string category, string info, string code)
		{
			Rule rule = new RuleManager()[code];
			
			if (rule == null)
				throw new ArgumentException("Rule with code '" + code + "' does not exist!");
				
			info += "\r\n\r\n";			
			
			// Unlike SendMailInvalid, every invalid row is appended with no limit, and the reader
			// is disposed before the text goes to Log.
			IReader reader = rule.ReadInvalid();
			
			while (true)
			{
				Row row = reader.Read(0);
				
				if (row == null)
					break;
				
				foreach (object value in row.Values)
					info += value.ToString() + "|";
				
				info += "\r\n";
			}
			
			reader.Dispose();
			
			Log(method, category, info);
		}
	}
}
