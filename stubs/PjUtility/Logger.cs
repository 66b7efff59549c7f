// Stands in for PjUtility's Logger, which no registry serves: only the member Quadabex.Library calls.
using System;

namespace PjUtility.Runtime
{
    /// <summary>
    /// Writes log messages to standard error.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Writes the message as one line to standard error.
        /// </summary>
        public static void Log(string message)
        {
            Console.Error.WriteLine(message);
        }
    }
}
