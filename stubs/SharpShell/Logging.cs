// Stand-in for SharpShell's SharpShell.Diagnostics.Logging: appends each message to a log file, the one
// named by the environment variable SHARPSHELL_LOG_PATH, else SharpShell.log in the temp folder.
using System;
using System.IO;

namespace SharpShell.Diagnostics
{
    public static class Logging
    {
        public const string LogPathVariable = "SHARPSHELL_LOG_PATH";

        private static readonly object writeLock = new object();

        public static void Log(string message)
        {
            Write(message);
        }

        /// <summary>
        /// Logs the message, then the exception's full text when there is one.
        /// </summary>
        public static void Error(string message, Exception exception)
        {
            Write(exception == null ? message : EndLine(message) + exception);
        }

        /// <summary>
        /// Callers usually end a message with a newline already; one is added only where it is missing.
        /// Logging never throws: a failure to write is dropped.
        /// </summary>
        private static void Write(string text)
        {
            try
            {
                string path = Environment.GetEnvironmentVariable(LogPathVariable);
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Path.GetTempPath(), "SharpShell.log");
                }
                lock (writeLock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                    File.AppendAllText(path, EndLine(text));
                }
            }
            catch (Exception)
            {
            }
        }

        private static string EndLine(string text)
        {
            return text != null && text.EndsWith("\n") ? text : text + Environment.NewLine;
        }
    }
}
