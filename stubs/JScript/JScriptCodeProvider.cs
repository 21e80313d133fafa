// Stands in for Microsoft.JScript.JScriptCodeProvider of the framework's Microsoft.JScript.dll (JScript
// .NET), which Mono does not ship. CJScript (WellaRix/src/CJScript.cs) compiles a small JScript .NET
// package with CompileAssemblyFromSource and calls its class through reflection; only that member is
// here. The source is turned into plain JavaScript and run on the Jint engine: each class becomes a
// constructor whose functions see each other (as class members do in JScript .NET, so that eval'd text
// can call them), and the "compiled assembly" is a Reflection.Emit assembly with one CLR type per class
// (package name as namespace) whose methods call the JavaScript functions on a Jint object.
// CompilerParameters are not used: the assembly is always made in memory.
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Text.RegularExpressions;
using Jint;
using Jint.Native;
using Jint.Runtime;

namespace Microsoft.JScript
{
	public class JScriptCodeProvider
	{
		// The JavaScript object that holds the constructor of each class, by its full name.
		private const string CLASSES = "__JScriptClasses";

		private class TClass
		{
			public string m_sName;
			public List<TFunction> m_aFunctions = new List<TFunction>();
		}

		private class TFunction
		{
			public string m_sName;
			public bool m_bPrivate;
			public Type m_pReturnType;
			public List<Type> m_aParameterTypes = new List<Type>();
		}

		private static readonly Regex m_pPackage = new Regex(@"\Gpackage\s+([\w.]+)\s*\{");
		private static readonly Regex m_pClass = new Regex(@"\G(?:(?:public|internal|private|protected|static|final|abstract)\s+)*class\s+(\w+)\s*\{");
		private static readonly Regex m_pFunction = new Regex(@"\G((?:(?:public|internal|private|protected|static|final|override|hide)\s+)*)function\s+(\w+)\s*\(([^)]*)\)\s*(?::\s*([\w.]+))?");
		private static readonly Regex m_pVar = new Regex(@"\G(?:(?:public|internal|private|protected|static)\s+)*var\s+(\w+)\s*(?::\s*[\w.]+)?");

		public CompilerResults CompileAssemblyFromSource(CompilerParameters pOptions, params string[] aSources)
		{
			CompilerResults pResults = new CompilerResults(new TempFileCollection());
			try
			{
				List<TClass> aClasses = new List<TClass>();
				StringBuilder pScript = new StringBuilder("var " + CLASSES + " = {};\n");
				foreach (string sSource in aSources)
					pScript.Append(Translate(sSource, aClasses)).Append("\n");

				Engine pEngine = new Engine();
				pEngine.Execute(pScript.ToString());
				pResults.CompiledAssembly = Emit(pEngine, aClasses);
			}
			catch (Exception e)
			{
				pResults.Errors.Add(new CompilerError("", 0, 0, "JS1135", e.Message));
			}
			return pResults;
		}

		/// <summary>
		/// JScript .NET source as plain JavaScript: a package is a block, a class a constructor stored
		/// in CLASSES under "package.class" that ends by putting its functions on the object, and type
		/// annotations and member modifiers are left out. The classes found are added to aClasses.
		/// </summary>
		private static string Translate(string sSource, List<TClass> aClasses)
		{
			StringBuilder pOut = new StringBuilder();
			// One entry per open brace: the class it opens, or null.
			Stack<TClass> aBlocks = new Stack<TClass>();
			List<string> aPackages = new List<string>();
			Stack<bool> aIsPackage = new Stack<bool>();
			int i = 0;
			while (i < sSource.Length)
			{
				char c = sSource[i];
				// strings and comments are copied as they are
				if (c == '"' || c == '\'')
				{
					int j = i + 1;
					while (j < sSource.Length && sSource[j] != c)
						j += sSource[j] == '\\' ? 2 : 1;
					j = Math.Min(j + 1, sSource.Length);
					pOut.Append(sSource, i, j - i);
					i = j;
					continue;
				}
				if (c == '/' && i + 1 < sSource.Length && (sSource[i + 1] == '/' || sSource[i + 1] == '*'))
				{
					int j = sSource[i + 1] == '/' ? sSource.IndexOf('\n', i) : sSource.IndexOf("*/", i + 2) + 2;
					if (j < i)
						j = sSource.Length;
					pOut.Append(sSource, i, j - i);
					i = j;
					continue;
				}
				if (char.IsLetter(c) && (i == 0 || !(char.IsLetterOrDigit(sSource[i - 1]) || sSource[i - 1] == '_' || sSource[i - 1] == '$' || sSource[i - 1] == '.')))
				{
					TClass pClass = aBlocks.Count > 0 ? aBlocks.Peek() : null;
					Match pMatch;
					if ((pMatch = m_pPackage.Match(sSource, i)).Success)
					{
						aPackages.Add(pMatch.Groups[1].Value);
						aBlocks.Push(null);
						aIsPackage.Push(true);
						pOut.Append("{");
						i += pMatch.Length;
						continue;
					}
					if ((pMatch = m_pClass.Match(sSource, i)).Success)
					{
						TClass pNew = new TClass();
						pNew.m_sName = (aPackages.Count > 0 ? aPackages[aPackages.Count - 1] + "." : "") + pMatch.Groups[1].Value;
						aClasses.Add(pNew);
						aBlocks.Push(pNew);
						aIsPackage.Push(false);
						pOut.Append(CLASSES + "[\"" + pNew.m_sName + "\"] = function () {");
						i += pMatch.Length;
						continue;
					}
					if ((pMatch = m_pFunction.Match(sSource, i)).Success)
					{
						string sParameters = "";
						TFunction pFunction = new TFunction();
						pFunction.m_sName = pMatch.Groups[2].Value;
						pFunction.m_bPrivate = pMatch.Groups[1].Value.Contains("private") || pMatch.Groups[1].Value.Contains("protected");
						if (pMatch.Groups[1].Value.Contains("static"))
							throw new NotSupportedException("static function " + pFunction.m_sName + ": static members are not supported.");
						pFunction.m_pReturnType = pMatch.Groups[4].Success ? TypeOf(pMatch.Groups[4].Value) : typeof(object);
						foreach (string sParameter in pMatch.Groups[3].Value.Split(','))
						{
							if (sParameter.Trim() == "")
								continue;
							string[] aParts = sParameter.Split(':');
							pFunction.m_aParameterTypes.Add(aParts.Length > 1 ? TypeOf(aParts[1].Trim()) : typeof(object));
							sParameters += (sParameters == "" ? "" : ", ") + aParts[0].Trim();
						}
						if (pClass != null)
							pClass.m_aFunctions.Add(pFunction);
						pOut.Append("function " + pFunction.m_sName + "(" + sParameters + ")");
						i += pMatch.Length;
						continue;
					}
					if ((pMatch = m_pVar.Match(sSource, i)).Success)
					{
						pOut.Append("var " + pMatch.Groups[1].Value);
						i += pMatch.Length;
						continue;
					}
					// any other word is copied whole, so that no keyword is found inside it
					int k = i;
					while (k < sSource.Length && (char.IsLetterOrDigit(sSource[k]) || sSource[k] == '_' || sSource[k] == '$'))
						k++;
					pOut.Append(sSource, i, k - i);
					i = k;
					continue;
				}
				if (c == '{')
				{
					aBlocks.Push(null);
					aIsPackage.Push(false);
				}
				else if (c == '}' && aBlocks.Count > 0)
				{
					TClass pClass = aBlocks.Pop();
					bool bPackage = aIsPackage.Pop();
					if (bPackage)
						aPackages.RemoveAt(aPackages.Count - 1);
					if (pClass != null)
					{
						foreach (TFunction pFunction in pClass.m_aFunctions)
							pOut.Append("this." + pFunction.m_sName + " = " + pFunction.m_sName + ";");
						pOut.Append("};");
						i++;
						continue;
					}
				}
				pOut.Append(c);
				i++;
			}
			if (aBlocks.Count > 0)
				throw new FormatException("'}' expected at the end of the source.");
			return pOut.ToString();
		}

		/// <summary>
		/// The CLR type of a JScript .NET type annotation.
		/// </summary>
		private static Type TypeOf(string sType)
		{
			switch (sType)
			{
				case "Object": return typeof(object);
				case "String": return typeof(string);
				case "Number": case "double": return typeof(double);
				case "Boolean": case "boolean": return typeof(bool);
				case "int": return typeof(int);
				case "void": return typeof(void);
			}
			throw new NotSupportedException("type " + sType + " is not supported.");
		}

		/// <summary>
		/// The JavaScript value as the CLR type a function declares, converted as JScript .NET does.
		/// </summary>
		private static object FromJs(JsValue pValue, Type pType)
		{
			if (pType == typeof(void))
				return null;
			if (pType == typeof(string))
				return TypeConverter.ToString(pValue);
			if (pType == typeof(double))
				return TypeConverter.ToNumber(pValue);
			if (pType == typeof(bool))
				return TypeConverter.ToBoolean(pValue);
			if (pType == typeof(int))
				return TypeConverter.ToInt32(pValue);
			return pValue.ToObject();
		}

		/// <summary>
		/// One CLR type per class. A new object makes the JavaScript object with the class's
		/// constructor (field m_pObject); each method calls the function of the same name on it
		/// through two static delegates, s_pNew and s_pCall.
		/// </summary>
		private static Assembly Emit(Engine pEngine, List<TClass> aClasses)
		{
			AssemblyBuilder pAssembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("JScript." + Guid.NewGuid().ToString("N")), AssemblyBuilderAccess.Run);
			ModuleBuilder pModule = pAssembly.DefineDynamicModule("JScript");
			JsValue pClasses = pEngine.GetValue(CLASSES);

			foreach (TClass pClass in aClasses)
			{
				TypeBuilder pType = pModule.DefineType(pClass.m_sName, TypeAttributes.Public | TypeAttributes.Class);
				FieldBuilder pObject = pType.DefineField("m_pObject", typeof(object), FieldAttributes.Private);
				FieldBuilder pNew = pType.DefineField("s_pNew", typeof(Func<object>), FieldAttributes.Private | FieldAttributes.Static);
				FieldBuilder pCall = pType.DefineField("s_pCall", typeof(Func<object, string, object[], object>), FieldAttributes.Private | FieldAttributes.Static);

				ILGenerator pIL = pType.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, Type.EmptyTypes).GetILGenerator();
				pIL.Emit(OpCodes.Ldarg_0);
				pIL.Emit(OpCodes.Call, typeof(object).GetConstructor(Type.EmptyTypes));
				pIL.Emit(OpCodes.Ldarg_0);
				pIL.Emit(OpCodes.Ldsfld, pNew);
				pIL.Emit(OpCodes.Callvirt, typeof(Func<object>).GetMethod("Invoke"));
				pIL.Emit(OpCodes.Stfld, pObject);
				pIL.Emit(OpCodes.Ret);

				Dictionary<string, Type> aReturnTypes = new Dictionary<string, Type>();
				foreach (TFunction pFunction in pClass.m_aFunctions)
				{
					aReturnTypes[pFunction.m_sName] = pFunction.m_pReturnType;
					MethodBuilder pMethod = pType.DefineMethod(pFunction.m_sName, pFunction.m_bPrivate ? MethodAttributes.Private : MethodAttributes.Public,
						pFunction.m_pReturnType, pFunction.m_aParameterTypes.ToArray());
					pIL = pMethod.GetILGenerator();
					pIL.Emit(OpCodes.Ldsfld, pCall);
					pIL.Emit(OpCodes.Ldarg_0);
					pIL.Emit(OpCodes.Ldfld, pObject);
					pIL.Emit(OpCodes.Ldstr, pFunction.m_sName);
					pIL.Emit(OpCodes.Ldc_I4, pFunction.m_aParameterTypes.Count);
					pIL.Emit(OpCodes.Newarr, typeof(object));
					for (int i = 0; i < pFunction.m_aParameterTypes.Count; i++)
					{
						pIL.Emit(OpCodes.Dup);
						pIL.Emit(OpCodes.Ldc_I4, i);
						pIL.Emit(OpCodes.Ldarg, i + 1);
						if (pFunction.m_aParameterTypes[i].IsValueType)
							pIL.Emit(OpCodes.Box, pFunction.m_aParameterTypes[i]);
						pIL.Emit(OpCodes.Stelem_Ref);
					}
					pIL.Emit(OpCodes.Callvirt, typeof(Func<object, string, object[], object>).GetMethod("Invoke"));
					if (pFunction.m_pReturnType == typeof(void))
						pIL.Emit(OpCodes.Pop);
					else if (pFunction.m_pReturnType.IsValueType)
						pIL.Emit(OpCodes.Unbox_Any, pFunction.m_pReturnType);
					else if (pFunction.m_pReturnType != typeof(object))
						pIL.Emit(OpCodes.Castclass, pFunction.m_pReturnType);
					pIL.Emit(OpCodes.Ret);
				}

				Type pCreated = pType.CreateType();
				JsValue pConstructor = pEngine.GetValue(pClasses, pClass.m_sName);
				// Jint is not thread-safe: the engine is used by one call at a time.
				Func<object> pNewDelegate = delegate
				{
					lock (pEngine)
						return pEngine.Construct(pConstructor);
				};
				Func<object, string, object[], object> pCallDelegate = delegate (object pThis, string sName, object[] aArguments)
				{
					lock (pEngine)
					{
						JsValue[] aValues = new JsValue[aArguments.Length];
						for (int i = 0; i < aArguments.Length; i++)
							aValues[i] = JsValue.FromObject(pEngine, aArguments[i]);
						JsValue pFunction = pEngine.GetValue((JsValue)pThis, sName);
						return FromJs(pEngine.Call(pFunction, (JsValue)pThis, aValues), aReturnTypes[sName]);
					}
				};
				pCreated.GetField("s_pNew", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, pNewDelegate);
				pCreated.GetField("s_pCall", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, pCallDelegate);
			}
			return pAssembly;
		}
	}
}
