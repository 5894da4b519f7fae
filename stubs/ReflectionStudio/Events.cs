// Stand-in for ReflectionStudio.Core.Events (tracing and status events of the host program):
// each call writes its message to the console, nothing more.
using System;

namespace ReflectionStudio.Core.Events
{
    public enum StatusEventType { StartProgress }

    public static class Tracer
    {
        public static void Error(string message, Exception x)
        {
            Console.WriteLine("Error: " + x.Message + " " + message);
        }

        public static void Verbose(string source, string message)
        {
            Console.WriteLine(source + ": " + message);
        }

        public static void Speak(string message)
        {
            Console.WriteLine(message);
        }
    }

    public class EventDispatcher
    {
        public static readonly EventDispatcher Instance = new EventDispatcher();

        public void RaiseStatus(string message, StatusEventType type)
        {
            Console.WriteLine(type + ": " + message);
        }
    }
}
