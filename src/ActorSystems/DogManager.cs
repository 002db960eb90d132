/*
 * Dog version of the pet manager that adds a last autonomous wake-up time and two tuning chances
 * for follow-ups to Bark At and Growl At reactions; everything else comes from PetManager.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.ActorSystems
{
    public class DogManager : PetManager
    {
        public DateAndTime LastAutonomousWakeUpSimTime = new DateAndTime(0);
    
        [Tunable, TunableComment("Float in range 0 to 1.  The chance that a positive reaction to Bark At will " +
            "result in Play With being pushed.")]
        public static float kBarkAtPositiveReactionPlayWithChance = .5f;
        [Tunable, TunableComment("Float in range 0 to 1.  The chance that an angry reaction to Growl At will " +
            "result in Mean...Fight being pushed.")]
        public static float kGrowlAtAngryReactionFightChance = .5f;

        /// <summary>
        /// The SimDescription overload records the owner id; this private one does not.
        /// </summary>
        private DogManager()
        {}
        public DogManager(SimDescription desc) :
            base(desc)
        { }
    }
}
