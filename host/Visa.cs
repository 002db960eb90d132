// The sim's visa panel: for each destination abroad, the visa level, the points earned towards the next one and the days spent there.
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Visa;
using Sims3.SimIFace;

namespace Host
{
    public static partial class Start
    {
        private static void ShowVisas(string name)
        {
            Sim sim = FindSim(name);
            VisaManager visas = sim != null ? sim.SimDescription.VisaManager : null;
            if (visas == null)
            {
                Say("  no visas of " + name);
                return;
            }
            foreach (WorldName world in new WorldName[] { WorldName.China, WorldName.Egypt, WorldName.France })
            {
                Say("  visa " + world + ": level " + visas.GetVisaLevel(world) + ", points " + visas.GetVisaPoints(world) + ", days " + visas.GetDaysSpentInWorld(world));
            }
        }
    }
}
