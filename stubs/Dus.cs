// Stand-in for the maker's Ixvera.Proglibs.Dus: traces go to the console; Fatal reports and throws.
using System;
using System.Runtime.CompilerServices;

namespace Ixvera.Proglibs.Dus
{
    public static class Dus
    {
        public enum SDSCat
        {
            CORE,
            cui,
            pci,
            RR_RRClient_Receiver_ReceivedShutdownFromMaster_LocalDataPathIpNotAvailable,
            RR_RRClient_Receiver_ReceivedShutdownFromMaster_MasterIpNotAvailable
        }

        public static void Trace1(string text = "", [CallerMemberName] string member = "")
        {
            Write("T1", member, text);
        }

        public static void Trace2(string text = "", [CallerMemberName] string member = "")
        {
            Write("T2", member, text);
        }

        public static void Trace3(string text = "", [CallerMemberName] string member = "")
        {
            Write("T3", member, text);
        }

        public static void Assert(bool condition, string text)
        {
            if (!condition)
            {
                Fatal("Assert failed: " + text);
            }
        }

        /// <summary>
        /// Reports the text with its category, then throws: a fatal report never returns.
        /// </summary>
        public static void Fatal(string text, SDSCat category = SDSCat.CORE)
        {
            Write("FATAL", category.ToString(), text);
            throw new InvalidOperationException("Fatal [" + category + "]: " + text);
        }

        public static void FatalException(Exception e)
        {
            Fatal(e.GetType().Name + ": " + e.Message);
        }

        private static void Write(string level, string source, string text)
        {
            Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} [{level}] {source}: {text}");
        }
    }
}
