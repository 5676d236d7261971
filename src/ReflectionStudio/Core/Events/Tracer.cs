/*
 * Sends error and verbose lines to System.Diagnostics.Trace and the listeners configured for it.
 */
using System;
using System.Diagnostics;

namespace ReflectionStudio.Core.Events
{
    /// <summary>
    /// Writes the program's trace lines to System.Diagnostics.Trace.
    /// </summary>
    public static class Tracer
    {
        public static void Error(string message, Exception ex)
        {
            // The exception message comes first, then the caller's text on the next line.
            Trace.TraceError(ex.Message + Environment.NewLine + message);
        }

        public static void Verbose(string category, string message)
        {
            Trace.WriteLine(message, category);
        }
    }
}
