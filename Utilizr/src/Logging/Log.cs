/*
 * Every public method formats its message, then Write stamps it with the UTC time in round-trip
 * form, the level and the category. The line goes to Trace and is appended to the file under one
 * lock shared by all callers. Exception entries add the exception's text on the following lines.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Utilizr.Logging
{
    /// <summary>
    /// Appends one line per entry to Security.log in the data folder and to the trace listeners.
    /// </summary>
    public static class Log
    {
        private static readonly object _lock = new object();

        public static void Info(string category, string message, params object[] args)
        {
            Write("INFO", category, Format(message, args));
        }

        public static void Warning(string category, string message, params object[] args)
        {
            Write("WARN", category, Format(message, args));
        }

        public static void Exception(Exception ex, string message = null)
        {
            // This overload passes null as the category, which shows as empty brackets in the
            // line.
            Exception(null, ex, message);
        }

        public static void Exception(string category, Exception ex, string message = null, params object[] args)
        {
            Write("ERROR", category, Format(message, args) + Environment.NewLine + ex);
        }

        private static string Format(string message, object[] args)
        {
            // With no arguments the message is used as is, so braces in it are never parsed; "{0}
            // of {1}" with 3 and 5 becomes "3 of 5".
            return message == null || args == null || args.Length == 0 ? message : string.Format(message, args);
        }

        private static void Write(string level, string category, string message)
        {
            var line = $"{DateTime.UtcNow:O} {level} [{category}] {message}";
            // Trace gets the line before the lock, so it is written even when the file append
            // fails.
            Trace.WriteLine(line);
            lock (_lock)
            {
                try
                {
                    Directory.CreateDirectory(DataFolder.Path);
                    File.AppendAllText(System.IO.Path.Combine(DataFolder.Path, "Security.log"), line + Environment.NewLine);
                }
                catch (IOException)
                {
                    // A log that cannot be written must not stop the caller.
                }
            }
        }
    }
}
