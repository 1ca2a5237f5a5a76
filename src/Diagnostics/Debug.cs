/*
 * Logging adds a fixed prefix and passes each message to LogReceived subscribers; with no
 * subscriber, messages go nowhere.
 */
using System;

namespace SydaTia.Diagnostics
{
    public static class Debug
    {
        internal static void WriteLine(object value)
        {
            WriteLine(value.ToString());
        }

        internal static void WriteLine(string message)
        {
            LogReceived?.Invoke("[SydaTia] : " + message);
        }

        public static event Action<string> LogReceived;
    }
}
