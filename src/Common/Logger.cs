using System;
using Serilog;

namespace TestSyncLibrary.Common
{
    /// <summary>
    /// Static logging entry point of the actions. Hands every call on to Serilog's static
    /// <see cref="Log"/>, so the host decides sinks and levels by setting <c>Log.Logger</c>.
    /// Messages are passed as a literal property, not as a template, so braces in them (JSON)
    /// are written as they are.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Writes an informational message.
        /// </summary>
        public static void Info(string message)
        {
            Log.Information("{Message:l}", message);
        }

        /// <summary>
        /// Writes an error message.
        /// </summary>
        public static void Error(string message)
        {
            Log.Error("{Message:l}", message);
        }

        /// <summary>
        /// Writes an exception with its message.
        /// </summary>
        public static void Error(Exception exception)
        {
            Log.Error(exception, "{Message:l}", exception?.Message);
        }

        /// <summary>
        /// Writes an error message with the exception that caused it.
        /// </summary>
        public static void Error(string message, Exception exception)
        {
            Log.Error(exception, "{Message:l}", message);
        }
    }
}
