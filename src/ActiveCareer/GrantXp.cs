/*
 * Adds a debug interaction in the Career submenu that asks for an amount and adds it as experience
 * to the actor's current occupation. Test offers it only when the actor has an active or a
 * skill-based career. Run treats Actor.Occupation as an XpBasedCareer, reads a number from a text
 * dialog prefilled with 1000, and passes it to UpdateXp.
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
    internal sealed class GrantXp : ImmediateInteraction<Sim, Sim>
    {
        [DoesntRequireTuning]
        private sealed class Definition : ImmediateInteractionDefinition<Sim, Sim, GrantXp>
        {
           protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
           {
                return Localization.LocalizeString("Gameplay/ActiveCareer/DebugInteractions:GrantXP", new object[0]);
           }

            public override string[] GetPath(bool isFemale)
            {
                return new string[] { Localization.LocalizeString(isFemale, "SimDebugInteractions:Career", new object[]{}) };
             }

             protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
             {
                 // Either kind of career makes it available. A sim with neither gets false, so the
                 // interaction is not offered as usable.
                 return (a.OccupationAsActiveCareer != null) || (a.OccupationAsSkillBasedCareer != null);
             }
        }

        public static readonly InteractionDefinition Singleton = new Definition();

        protected override bool Run()
        {
            XpBasedCareer occupation = Actor.Occupation as XpBasedCareer;

            // This starting value is overwritten, because TryParse always writes its out argument.
            // It leaves either the parsed number or 0, so typing "abc" grants 0 XP.
            float XpGranted = 1000;

            string title = Localization.LocalizeString("Gameplay/ActiveCareer/DebugInteractions:GrantXP");

            // The dialog's text starts as "1000", so accepting it unchanged grants 1000 XP.
            string text = StringInputDialog.Show(title, title, "1000", true, false);

            float.TryParse(text, out XpGranted);
            occupation.UpdateXp(XpGranted);

            // Run reports success whatever amount was parsed.
            return true;
        }
    }
}
