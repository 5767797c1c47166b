// Replacement for Enterprise Library's ExceptionPolicy, which no package registry here serves. It holds
// only the member the library calls and applies the one policy the library names, "Default".
using System;
using System.Diagnostics;

namespace Microsoft.Practices.EnterpriseLibrary.ExceptionHandling
{
    public static class ExceptionPolicy
    {
        /// <summary>
        /// Writes the exception and the policy name to the trace listeners.
        /// </summary>
        /// <returns>false: the exception is handled and the caller does not rethrow it.</returns>
        public static bool HandleException(Exception exceptionToHandle, string policyName)
        {
            Trace.TraceError("Exception policy '{0}': {1}", policyName, exceptionToHandle);
            return false;
        }
    }
}
