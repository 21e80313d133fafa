/*
 * Loads an assembly from a file, finds a class by name, creates it and calls a method by name
 * through reflection. It has no error handling, so loading and binding exceptions reach the
 * caller.
 */
using System;
using System.Reflection;

public class CDynamicInvoke
{
	public static Type GetType(string sAssemblyName, string sClassName)
	{
		Assembly pAssembly = Assembly.LoadFrom(sAssemblyName);

		Type []aTypes = pAssembly.GetTypes();

		for(int i = 0; i < aTypes.Length; i++)
		{
			Type pType = aTypes[i];

			// The class name is matched as a suffix of the full name, so "Foo" also matches
			// "BarFoo"; the first class in GetTypes order wins.
			if(pType.IsClass && pType.FullName.EndsWith(sClassName))
			{
				return pType;
			}
		}

		return null;
	}

	public static object CreateInstance(Type pType, object[] aArgs)
	{
		object pInstance = Activator.CreateInstance(pType, aArgs);

		return pInstance;
	}

	public static object InvokeMember(Type pType, object pInstance, string sMethodName, object[] aArgs)
	{
		object pResult = pType.InvokeMember(sMethodName, BindingFlags.InvokeMethod , null, pInstance, aArgs);

		return pResult;
	}
}
