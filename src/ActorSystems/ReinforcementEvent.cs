/*
 * A saved record of one reinforcement event: the interaction's name, a base amount and whether
 * autonomous praise and scolding may apply to it.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Socializing;
using Sims3.UI;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    [Persistable]
    public class ReinforcementEvent
    {
        public string InteractionName;
        public float BaseAmount;

        public bool AllowPraiseAutonomousReinforcement;
        public bool AllowScoldAutonomousReinforcement;

        public DateAndTime WhenAdded;

        /// <summary>
        /// Parameterless constructor that leaves every field at its default.
        /// </summary>
        public ReinforcementEvent()
        {
        }

        public ReinforcementEvent(string interactionName, float baseAmount, bool allowPraiseAutonomousReinforcement, bool allowScoldAutonomousReinforcement)
        {
            InteractionName = interactionName;
            BaseAmount = baseAmount;
            AllowPraiseAutonomousReinforcement = allowPraiseAutonomousReinforcement;
            AllowScoldAutonomousReinforcement = allowScoldAutonomousReinforcement;

            // WhenAdded starts as DateAndTime.Invalid, and this constructor never sets a real
            // time.
            WhenAdded = DateAndTime.Invalid;
        }
    }
}
