/*
 * Logging surface whose methods all have empty bodies, so every Info, Error and Write call does
 * nothing. The overloads accept one or two extra key strings for context.
 */
namespace Ghost.Shared.Util
{
    public class Logger
    {
        public Logger()
        {
        }

        public static void Write(string value)
        {
        }

        public static void Info(string title, string value) { }
        public static void Info(string title, string value, string key) { }
        public static void Info(string title, string value, string key1, string key2) { }

        public static void Error(string title, string value) { }
        public static void Error(string title, string value, string key1) { }
        public static void Error(string title, string value, string key1, string key2) { }
    }
}
