// Stand-in for the engine's CommandSystem: the cheat console's table of commands and their handlers. A command line is split into its name and arguments (numbers become numbers, true/false and on/off flags) and handed to the handler registered under that name.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Sims3.SimIFace
{
    public delegate int CommandHandler(object[] parameters);

    public static class CommandSystem
    {
        private sealed class Command
        {
            public string Description;
            public CommandHandler Handler;
            public bool Hidden;
        }

        private static readonly Dictionary<string, Command> sCommands = new Dictionary<string, Command>(StringComparer.OrdinalIgnoreCase);

        public static void RegisterCommand(string name, string description, CommandHandler handler, bool hidden)
        {
            Command command = new Command();
            command.Description = description;
            command.Handler = handler;
            command.Hidden = hidden;
            sCommands[name] = command;
        }

        public static void RegisterCommand(string name, string description, CommandHandler handler)
        {
            RegisterCommand(name, description, handler, false);
        }

        public static bool UnregisterCommand(string name)
        {
            return sCommands.Remove(name);
        }

        // Runs a console line; returns the handler's result, or -1 when no such command is registered.
        public static int ExecuteCommand(string line)
        {
            string[] words = (line ?? string.Empty).Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            Command command;
            if (words.Length == 0 || !sCommands.TryGetValue(words[0], out command) || command.Handler == null)
            {
                return -1;
            }
            object[] parameters = new object[words.Length - 1];
            for (int i = 1; i < words.Length; i++)
            {
                float number;
                bool flag;
                if (float.TryParse(words[i], NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                {
                    parameters[i - 1] = number;
                }
                else if (bool.TryParse(words[i], out flag) || words[i].Equals("on", StringComparison.OrdinalIgnoreCase) || words[i].Equals("off", StringComparison.OrdinalIgnoreCase))
                {
                    // The console reads on/off as true/false too.
                    parameters[i - 1] = flag || words[i].Equals("on", StringComparison.OrdinalIgnoreCase);
                }
                else
                {
                    parameters[i - 1] = words[i];
                }
            }
            return command.Handler(parameters);
        }

        // The first parameter is the command word, the second (if any) its argument, as text and as a number if it is one.
        public static void ParseCommandAndArgument(object[] parameters, out string command, out bool hasArgument, out bool argumentIsNumber, out float floatArgument, out int intArgument, out string stringArgument)
        {
            command = parameters != null && parameters.Length > 0 && parameters[0] != null ? parameters[0].ToString().ToLowerInvariant() : string.Empty;
            hasArgument = parameters != null && parameters.Length > 1 && parameters[1] != null;
            stringArgument = hasArgument ? Convert.ToString(parameters[1], CultureInfo.InvariantCulture).ToLowerInvariant() : string.Empty;
            floatArgument = 0f;
            argumentIsNumber = hasArgument && float.TryParse(stringArgument, NumberStyles.Float, CultureInfo.InvariantCulture, out floatArgument);
            intArgument = (int)floatArgument;
        }
    }
}
