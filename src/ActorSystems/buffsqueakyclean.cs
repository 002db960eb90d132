/*
 * Keeps the squeaky-clean buff away from robots, plant Sims and Sims with the PiggyPet or PlantSim
 * trait, leaving all other Sims to the base rules.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.SimIFace;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.CAS;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffSqueakyClean : Buff
    {
        public BuffSqueakyClean(BuffData info)
            : base(info)
        { }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            Sim sim = bm.Actor;

            // Plant Sims are refused both by their description flag and, below, by the PlantSim
            // trait, so either one on its own is enough.
            if (sim.SimDescription.IsRobot || sim.SimDescription.IsPlantSim)
                return false;

            if (sim.HasTrait(TraitNames.PiggyPet))
                return false;

            if (sim.HasTrait(TraitNames.PlantSim))
                return false;

            return base.ShouldAdd(bm, axisEffected, moodValue);
        }
    }
}
