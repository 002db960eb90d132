using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace Start.Tests
{
    // A job's game: the start (Host.dll, Host.Start) plays a player's actions file from "seed 1" in a process of its own,
    // so each job begins from the same town and the same random numbers; returns what it printed, errors included.
    public static class Game
    {
        // With no switch of its own, a job's game skips the game entry screens (the engine's -NoGameEntry switch): it goes
        // straight to live mode, where the household is made.
        public static string Play(float hours, params string[] actions)
        {
            return Play("-NoGameEntry", hours, actions);
        }

        // The same, with an engine command-line switch the game is started with (-name:value).
        public static string Play(string commandLineSwitch, float hours, params string[] actions)
        {
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, new string[] { "seed 1" });
            File.AppendAllLines(file, actions);
            ProcessStartInfo info = new ProcessStartInfo("dotnet");
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
            info.ArgumentList.Add(hours.ToString(CultureInfo.InvariantCulture));
            info.ArgumentList.Add(file);
            if (commandLineSwitch != null)
            {
                info.ArgumentList.Add(commandLineSwitch);
            }
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            try
            {
                using (Process process = Process.Start(info))
                {
                    Task<string> errors = process.StandardError.ReadToEndAsync();
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return output + errors.Result;
                }
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
