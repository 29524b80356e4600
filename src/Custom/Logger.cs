/*
 * Writes diagnostic lines to standard error, prefixed by the calling member's name, which the
 * compiler fills in through CallerMemberName. The second overload also appends the exception's
 * full ToString text after a colon.
 */
using System;
using System.Runtime.CompilerServices;

namespace ProMISe.Custom
{
    internal class Logger
    {
        public static void Log(string text, [CallerMemberName] string callerMemberName = "")
        {
            Console.Error.WriteLine($"[{callerMemberName}] {text}");
        }

        public static void Log(string text, Exception e, [CallerMemberName] string callerMemberName = "")
        {
            Console.Error.WriteLine($"[{callerMemberName}] {text}: {e}");
        }
    }
}
