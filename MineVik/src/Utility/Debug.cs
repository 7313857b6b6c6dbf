/*
 * Both WriteLine overloads have empty bodies, so WriteLine and WriteLineIf output nothing; Logger
 * is never read here.
 */
using System.Diagnostics;


namespace MineVik.Utility
{
  public class Debug
  {
    public static SystemLogger Logger { get; set; }

    public static void WriteLineIf(bool condition, string message)
    {
      if (condition)
        WriteLine(message);
    }

    public static void WriteLine(string message, params object[] args)
    {
    }

    public static void WriteLine(string message)
    {
    }
  }
}
