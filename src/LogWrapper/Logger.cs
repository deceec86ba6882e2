using System;

namespace LogWrapper
{
    /// <summary>
    /// Writes each message as one line, its level and the message, to standard error.
    /// </summary>
    public static class Logger
    {
        public static void Fatal(string message)
        {
            Write("FATAL", message);
        }

        public static void Error(string message)
        {
            Write("ERROR", message);
        }

        public static void Warn(string message)
        {
            Write("WARN", message);
        }

        // Logs the message as fatal when the condition is true.
        public static void FatalIf(bool condition, string message)
        {
            if (condition)
                Fatal(message);
        }

        private static void Write(string level, string message)
        {
            Console.Error.WriteLine(level + " " + message);
        }
    }
}
