// Stand-in for the engine's StateMachineManager: the script state machines the engine drives; Update carries out their
// pending state changes (the simulator calls it once a tick).
using System.Collections.Generic;

namespace Sims3.SimIFace
{
    public static class StateMachineManager
    {
        private static readonly List<StateMachine> sMachines = new List<StateMachine>();
        private static bool sStarted;

        public static void Startup()
        {
            sStarted = true;
        }

        public static bool IsStarted
        {
            get { return sStarted; }
        }

        public static void AddMachine(StateMachine machine)
        {
            if (machine != null && !sMachines.Contains(machine))
            {
                sMachines.Add(machine);
            }
        }

        public static void RemoveMachine(StateMachine machine)
        {
            sMachines.Remove(machine);
        }

        public static StateMachine FindMachineById(int id)
        {
            return sMachines.Find(delegate(StateMachine m) { return m.Id == id; });
        }

        public static bool Update()
        {
            bool changed = false;
            foreach (StateMachine machine in new List<StateMachine>(sMachines))
            {
                try
                {
                    changed |= machine.Update();
                }
                catch (System.Exception e)
                {
                    System.Console.Error.WriteLine("Script error in state machine " + machine.Name + ": " + e);
                }
            }
            return changed;
        }
    }
}
