using System;
using System.IO;
using System.Linq;

namespace MineVik.Tests.Harness
{
    /// <summary>What the app and the Android stand-in print (PAGE, ACTIVITY, VIDEO, IMAGE ... lines).</summary>
    public static class Output
    {
        /// <summary>
        /// The lines printed while the action runs and until a line starting with `until` has come:
        /// what the action starts (an activity, a download) prints later, from the main thread's
        /// queue or another thread.
        /// </summary>
        public static string[] Printed(Action action, string until)
        {
            TextWriter original = Console.Out;
            var copy = new StringWriter();
            TextWriter shared = TextWriter.Synchronized(copy);
            Func<string[]> lines = () => { lock (shared) return copy.ToString().Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray(); };
            Console.SetOut(shared);
            try
            {
                action();
                UI.WaitFor(() => lines().Any(l => l.StartsWith(until)), "a printed line " + until);
            }
            finally
            {
                Console.SetOut(original);
                original.Write(copy.ToString());
            }
            return lines();
        }
    }
}
