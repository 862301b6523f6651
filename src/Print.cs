/*
 * Wraps Unity logging in calls that exist only in builds defining USE_LOGS; elsewhere the compiler
 * drops each call along with its argument evaluation. Log can also print the caller's stack, one
 * line per frame.
 */
using System.Diagnostics;
using UnityEngine;

public class Print
{
    [Conditional("USE_LOGS")]
    public static void Log(string msg, bool printStacktrace = false)
    {
        UnityEngine.Debug.Log(msg);


        if (printStacktrace)
        {
            var st = new StackTrace(true);
            // Starts at 1 to skip Log's own frame.
            for (int i = 1; i < st.FrameCount; i++)
            {
                var frame = st.GetFrame(i);

                var methodName = frame.GetMethod().Name;
                var fileName = frame.GetFileName(); // can be null
                var fileLineNumber = frame.GetFileLineNumber();

                UnityEngine.Debug.Log(string.Format("   {0}.{1}:{2}", fileName, methodName, fileLineNumber));
            }
        }
    }


    [Conditional("USE_LOGS")]
    public static void LogFormat(string format, params System.Object[] args)
    {
        UnityEngine.Debug.LogFormat(format, args);
    }
}
