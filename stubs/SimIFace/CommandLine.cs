// Stand-in for the engine's CommandLine: the switches the game was started with (-name or -name:value).
using System;

namespace Sims3.SimIFace
{
    public static class CommandLine
    {
        // Returns the switch's value ("" for a bare switch), or null when the switch was not given.
        public static string FindSwitch(string name)
        {
            foreach (string arg in System.Environment.GetCommandLineArgs())
            {
                string text = arg.TrimStart('-', '/');
                if (text.Length == arg.Length)
                {
                    continue;
                }
                int colon = text.IndexOfAny(new char[] { ':', '=' });
                string key = colon < 0 ? text : text.Substring(0, colon);
                if (string.Equals(key, name, StringComparison.OrdinalIgnoreCase))
                {
                    return colon < 0 ? string.Empty : text.Substring(colon + 1);
                }
            }
            return null;
        }
    }
}
