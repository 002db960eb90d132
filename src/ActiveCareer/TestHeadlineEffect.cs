/*
 * Adds a debug interaction in the Career submenu that is always available. Its Run plays the
 * weekly stipend effect on the actor with fixed arguments and reports success.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.ActiveCareer
{
    //Debug test interaction
    internal sealed class TestHeadlineEffect : ImmediateInteraction<Sim, Sim>
    {
        [DoesntRequireTuning]
        private sealed class Definition : ImmediateInteractionDefinition<Sim, Sim, TestHeadlineEffect>
        {
           protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
           {
                return Localization.LocalizeString("Gameplay/ActiveCareer/DebugInteractions:TestHeadlineEffect", new object[0]);
           }

            public override string[] GetPath(bool isFemale)
            {
                return new string[] { Localization.LocalizeString(isFemale, "SimDebugInteractions:Career", new object[]{}) };
             }

             /// <summary>
             /// No conditions: any sim can run it, whatever its occupation.
             /// </summary>
             protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
             {
                 return true;
             }
        }

        public static readonly InteractionDefinition Singleton = new Definition();

        protected override bool Run()
        {
            // The occupation and amount are hard-coded, so the effect is shown for the interior
            // designer career regardless of the actor's real job. The call's outcome is not
            // checked, and Run returns true.
            ActiveCareer.ShowWeeklyStipendEffect(Actor, OccupationNames.InteriorDesigner, 1200);
            return true;
        }
    }
}
