/*
 * Evaluates a JScript expression through one evaluator object. The evaluator is compiled in memory
 * on the first call and then kept in static fields for every later call. The mutex serializes
 * callers, so the lazy compile runs once and no two threads invoke Eval at the same moment. The
 * mutex is released on both the success path and the exception path. The result comes back as a
 * string; it is null when the returned object is not a string or when any step throws, and in that
 * case the expression, the message and the stack trace are logged and mailed.
 */
using System;

using System.Threading;

class CJScript
{
    public static Mutex m_pMutex = new Mutex();

    public static object m_pEvaluator = null;
    public static Type m_pType = null;

    public static string Evaluate(string sExpression)
    {
        try
        {
            m_pMutex.WaitOne();

            // Both statics are filled together below, so if either one is null the source is
            // compiled again and both are replaced.
            if( m_pEvaluator == null || m_pType == null )
            {
                string sRoundingJScriptCode =
                    "package Evaluator {" +
                    "\tclass Evaluator" +
                    "\t{" +
                    "\tpublic function Round( num, dec )" +
                    "\t{" +
                    "\tvar result = Math.round( num * Math.pow( 10, dec ) ) / Math.pow( 10, dec );" +
                    "\treturn result;" +
                    "\t}" +
                    "\tpublic function Eval( sExpression: String ) : String" +
                    "\t{" +
                    "\treturn eval( sExpression );" +
                    "\t}" +
                    "\t}" +
                    "\t}\t";

                Microsoft.JScript.JScriptCodeProvider pJScriptCodeProvider = new Microsoft.JScript.JScriptCodeProvider();
                System.CodeDom.Compiler.CompilerParameters pParams = new System.CodeDom.Compiler.CompilerParameters();
                pParams.GenerateInMemory = true;
                System.CodeDom.Compiler.CompilerResults pCompilerResults =
                    pJScriptCodeProvider.CompileAssemblyFromSource(
                        pParams,
                        new string[] { sRoundingJScriptCode });

                System.Reflection.Assembly assembly = pCompilerResults.CompiledAssembly;

                // The type name is the package name followed by the class name declared in the
                // source above.
                m_pType = assembly.GetType("Evaluator.Evaluator");
                m_pEvaluator = Activator.CreateInstance(m_pType);
            }

            object pResult =
                m_pType.InvokeMember(
                "Eval",
                System.Reflection.BindingFlags.InvokeMethod,
                null,
                m_pEvaluator,
                new object[] { sExpression });

            // The as cast gives null instead of throwing when Eval hands back something that is
            // not a string.
            string result = pResult as string;

            m_pMutex.ReleaseMutex();

            return result;
        }
        catch (Exception pException)
        {

            m_pMutex.ReleaseMutex();

            string sError =
                "CJScript::Evaluate: Evaluating expression [" + sExpression + "]. Got exception: " + pException.Message + "\r\n" +
                pException.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            return null;
        }

    }
}
