using System;
using System.Collections;
using System.Reflection;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.IO;
using System.Globalization;

namespace SolreNia
{
	/// <summary>
	/// Compiler - Dynamic source code compiler and method invokator
	/// </summary>
	[Serializable()]
	public class Compiler
	{
	
		#region Constructors
		/// <summary>
		/// Compiler - Dynamic source code compiler and method invokator				
		/// </summary>
		public Compiler()
		{
		}
		#endregion
		#region Fields
		/// <summary>
		/// Compiles C# (or another CodeDom language) source to a DLL on disk and invokes its
		/// methods by reflection. It also offers static helpers that load existing assemblies and
		/// set properties from a "name=value" string.
		/// </summary>
		private System.CodeDom.Compiler.CompilerResults _compilerResults;
		private string _sourceCode = "";
		private string _assemblyName = "";
		private ArrayList _errors = new ArrayList();
		private ArrayList _referencedAssemblies = new ArrayList();
		private string _language = "c#";
		#endregion
		#region Properties
		public string SourceCode
		{
			get { return _sourceCode; }
			set
			{
				// When the source code changes, we need to recreate the assembly.
				_errors.Clear();
				// A null result makes the next InvokeMethod call compile the new source before it
				// invokes anything.
				_compilerResults = null;
				_sourceCode = value;
			}
		}
	
		public string Language
		{
			get { return _language; }
			set
			{
				_language = value;
			}
		}
		
		/// <summary>
		/// Only the first name each registered compiler reports is listed, so alias names of the
		/// same language are left out.
		/// </summary>
		public static string[] Languages
		{
			get
			{
				ArrayList langs = new ArrayList();
				
				foreach (System.CodeDom.Compiler.CompilerInfo compiler in System.CodeDom.Compiler.CodeDomProvider.GetAllCompilerInfo())
					langs.Add(compiler.GetLanguages()[0]);
					
				return (string[])langs.ToArray(typeof(string));
			}
		}
		
		/// <summary>
		/// This is the live list. Compile casts every entry to string, so adding a non-string entry
		/// throws InvalidCastException when compiling.
		/// </summary>
		public IList ReferencedAssemblies
		{
			get 
			{
				return _referencedAssemblies;
			}
		}
		
		
		/// <summary>
		/// Returns a copy. Compile refills it only when compilation fails, and both Compile and the
		/// SourceCode setter clear it.
		/// </summary>
		public string[] Errors
		{
			get { return (string[])_errors.ToArray(typeof(string)); }
		}
		#endregion
		
		public string AssemblyName
		{
			get { return _assemblyName; }
			set { _assemblyName = value; }
		}
	
		/// <summary>
		/// Returns the path of the written DLL, or null when compilation reports errors; Errors
		/// then holds one line per error. Warnings never cause a null result.
		/// </summary>
		public string Compile()
		{
			_errors.Clear();
			
			// Language must be a name CodeDomProvider knows, such as one returned by Languages.
			CodeDomProvider p = CodeDomProvider.CreateProvider(_language);
			if (p == null)
				throw new TargetException("Cannot create CodeDomProvider");
	
			CompilerParameters cp = new CompilerParameters();
			cp.GenerateExecutable = false;
			cp.GenerateInMemory = false;
			cp.TreatWarningsAsErrors = false;
			
			// GetTempPath ends with a separator, so "Rules" becomes "<temp>Rules.dll". Without a
			// name, the provider chooses a temporary file name.
			if (!string.IsNullOrEmpty(_assemblyName))
				cp.OutputAssembly = Path.GetTempPath() + _assemblyName + ".dll";
			
			foreach (string s in _referencedAssemblies)
				cp.ReferencedAssemblies.Add(s);
	
			_compilerResults = p.CompileAssemblyFromSource(cp, new[] { _sourceCode });
	
			if (_compilerResults.Errors.HasErrors)
			{
				foreach (CompilerError er in _compilerResults.Errors)
					_errors.Add(er.ToString());
				
				return null;
			}
			
			return _compilerResults.PathToAssembly;
		}
		
		
		/// <summary>
		/// The type needs a public parameterless constructor. The method is looked up by name
		/// alone, so an overloaded name makes GetMethod throw AmbiguousMatchException.
		/// </summary>
		public object InvokeMethod(string type, string method, params object[] args)
		{
			object o;
			
			// The && short-circuits, so a cached result is reused and compilation runs only when
			// there is none.
			if (_compilerResults == null && Compile() == null)
			{
				string message = "Errors compiling skript: \n";
				
				foreach (string s in Errors)
					message += s + "\n";
				
				throw new TargetException(message);
			}
			
			// The type name must include its namespace, for example "Ns.MyRule".
			Type t = _compilerResults.CompiledAssembly.GetType(type);
			
			o = Activator.CreateInstance(t);
				           
			return t.GetMethod(method).Invoke(o, args);
		}
		
		
		/// <summary>
		/// call method from extern assembly
		/// </summary>
		/// All Parameters of this methods are Strings
		/// <param name="type">
		/// i.e. Data.SQLRule
		/// </param>
		/// <param name="method">
		/// i.e. GetValue
		/// </param>
		/// <param name="parameters">
		/// ParameterList except Args
		/// Structure parameter=value
		/// </param>
		/// <param name="assemblyString">
		/// Name of the assembly
		/// </param>
		/// <param name="args">
		/// ObjectField of the class
		/// </param>
		public static object InvokeMethodExtern(string type, string method, string parameters, string assemblyString, params object[] args)
		{
			// A null type list makes the lookup match by method name only.
			return InvokeMethodExtern(type, method, null, parameters, assemblyString, args);
		}
		
		/// <summary>
		/// call method from extern assembly
		/// </summary>
		/// All Parameters of this methods are Strings
		/// <param name="type">
		/// i.e. Data.SQLRule
		/// </param>
		/// <param name="method">
		/// i.e. GetValue
		/// </param>
		/// <param name="parameters">
		/// ParameterList except Args
		/// Structure parameter=value
		/// </param>
		/// <param name="assemblyString">
		/// Name of the assembly
		/// </param>
		/// <param name="args">
		/// ObjectField of the class
		/// </param>
		/// <returns>
		/// the return value of the method
		/// </returns>
		public static object InvokeMethodExtern(string type, string method, Type[] typeParameter, string parameters, string assemblyString, params object[] args)
		{
			Assembly assembly = Assembly.Load(assemblyString);
	
			if (assembly == null)
				throw new Exception(string.Format("Assembly {0} nicht gefunden!", assemblyString));
			
			Type t = assembly.GetType(type);
			
			if (t == null)
				throw new Exception(string.Format("Class {0} not found!", type));
			
			object o = Activator.CreateInstance(t);
			
			if (o == null)
				throw new Exception(string.Format("Class {0} cannot be instantiated!", type));
			
			//get the method
			MethodInfo methodInfo;
			
			// With typeParameter, only the overload whose parameter types match in the same order
			// is found.
			if (typeParameter == null)
				methodInfo = t.GetMethod(method);
			else
				methodInfo = t.GetMethod(method, typeParameter);
			
			if (methodInfo == null)
				throw new Exception(string.Format("Methode{0} in {1}.{2} not found!", method, assemblyString, type));
			
			// Properties are set after construction and before the call, so the method already
			// sees them.
			SetProperties(o, parameters);
			
			return methodInfo.Invoke(o, args);
		}
		
		
		/// <summary>
		/// create an instance of an extern assembly
		/// </summary>
		/// All parameters are Strings
		/// <param name="type">
		/// i.e. Data.SQLRule
		/// </param>
		/// <param name="namedParameters">
		/// ParameterList except Args
		/// Structure parameter=value
		/// </param>
		/// <param name="assemblyString">
		/// Name of the assembly
		/// </param>
		public static object CreateInstanceExtern(string type, string namedParameters, string assemblyString)
		{
			// Passing the null literal makes args itself null rather than an array holding null,
			// which selects the parameterless constructor below.
			return CreateInstanceExtern(type, namedParameters, assemblyString, null);
		}
		
		
		/// <summary>
		/// create an instance of an extern assembly
		/// </summary>
		/// All parameters are Strings
		/// <param name="type">
		/// i.e. Data.SQLRule
		/// </param>
		/// <param name="namedParameters">
		/// ParameterList except Args
		/// Structure parameter=value
		/// </param>
		/// <param name="assemblyString">
		/// Name of the assembly
		/// </param>
		/// <param name="args">
		/// ObjectField of the class
		/// </param>
		public static object CreateInstanceExtern(string type, string namedParameters, string assemblyString, params object[] args)
		{
			Assembly assembly = Assembly.Load(assemblyString);
	
			if (assembly == null)
				throw new Exception(string.Format("Assembly {0} nicht gefunden!", assemblyString));
			
			Type t = assembly.GetType(type);
			
			if (t == null)
				throw new Exception(string.Format("Class {0} not found!", type));
			
			object result;
			
			// With args, the constructor is chosen by the runtime types of the arguments.
			if (args != null)
				result = Activator.CreateInstance(t, args);
			else
				result = Activator.CreateInstance(t);
			
			if (result == null)
				throw new Exception(string.Format("Class {0} cannot be instantiated!", type));
			
			SetProperties(result, namedParameters);
				
			return result;
		}
		
		/// <summary>
		/// RefreshProperties of an Object
		/// </summary>
		/// <param name="o"></param>
		public static void RefreshProperties(object o)
		{
			// Writes each settable property's current value back to itself, so setter side effects
			// run again. Properties without a public setter are skipped.
			foreach (PropertyInfo pi in o.GetType().GetProperties())
				if (pi.GetSetMethod() != null)
				{
					object u = pi.GetValue(o, null);
					pi.SetValue(o, u, null);
				}
		}
	
		/// <summary>
		/// Convert with Culture
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="type"></param>
		/// <returns></returns>
		public static object Convert(object obj, Type type)
		{
			// A null value returns null before the type check, so Convert(null, null) is null.
			if (obj == null)
				return null;
	
			if (type == null)
				throw new ArgumentNullException("type");
	
			// Enum names are parsed case-sensitively, for example "Red". Every other conversion
			// uses en-US, so "1.5" becomes 1.5 whatever the thread culture is.
			if (obj is string && type.IsEnum)
				return Enum.Parse(type, (string)obj);
			
			return System.Convert.ChangeType(obj, type, new CultureInfo("en-US"));
		}
		
		
		/// <summary>
		/// The format is comma-separated "Prop=value" entries plus "{Prop=Ns.Type, sub=val}"
		/// blocks. For example, "A=1, {B=Ns.Type, D=2}" sets A from "1", creates Ns.Type, assigns
		/// it to B and sets D=2 on the new object.
		/// </summary>
		private static void SetProperties(object o, string parameters)
		{
			if (string.IsNullOrEmpty(parameters))
				return;
			
			ArrayList v = new ArrayList();
			
			if (o == null)
				throw new ArgumentNullException("o");
	
			for (int i = parameters.IndexOf('{'); i >= 0; i = parameters.IndexOf('{'))
			{
				int j = parameters.IndexOf('}', i);
				
				// A '{' without a later '}' throws.
				if (j < 0)
					throw new ArgumentNullException("wrong object delimiters in named parameters ({})");
	
				string s1 = parameters.Substring(i, j-i);
					
				// The whole block, braces included, is cut out, so the plain-entry pass below
				// never sees it.
				parameters = parameters.Remove(i, j-i+1);
				
				s1 = s1.Remove(0, 1);
				
				v.Add(s1);
			}
			
			foreach (string s in parameters.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] s1 = s.Split(new char[] { '=' });
				
				// Entries that do not split into exactly two parts are skipped, for example
				// "A=b=c" or leftover blanks. A value can therefore contain neither ',' nor '='.
				if (s1.Length == 2)
				{
					PropertyInfo p = o.GetType().GetProperty(s1[0].Trim());
					
					if (p == null)
						throw new ArgumentException(String.Format("Property '{0}' does not exist!", s1[0].Trim()));
				
					p.SetValue(o, Convert(s1[1].Trim(), p.PropertyType), null);
				}
			}
			
			foreach (string s in v)
			{
				string[] s11 = s.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)[0].Split(new char[]{'='});
				
				// Type.GetType needs an assembly-qualified name unless the type lives in the
				// calling assembly or mscorlib.
				Type t = Type.GetType(s11[1].Trim());
			
				if (t == null)
					throw new Exception(string.Format("Class {0} not found!", s11[1]));
			
				object o2 = Activator.CreateInstance(t);
			
				if (o2 == null)
					throw new Exception(string.Format("Class {0} cannot be instantiated!", s11[1]));
				
				PropertyInfo p = o.GetType().GetProperty(s11[0].Trim());
				
				// In a block, an unknown property is ignored and the created object is dropped,
				// whereas a plain entry with an unknown property throws.
				if (p != null)
				{
					p.SetValue(o, o2, null);
				
					int i = s.IndexOf(',');
				
					// Everything after the block's first comma is applied recursively to the new
					// object.
					if (i > 0)
						SetProperties(o2, s.Remove(0, i+1));
				}
			}
		}
	}
}
