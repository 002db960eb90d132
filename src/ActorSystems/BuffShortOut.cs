/*
 * Puts a Frankenstein Sim into a shut-down state while the short-out buff is active. Addition
 * offers repair-related interactions, turns off socials, look-ats and thought balloons, freezes
 * five motives and stops the SimBot loop. Timeout and removal both run ShortOutRemoval, which
 * reverses each of these steps, sets hunger and energy to tuned values and starts the SimBot loop
 * again.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;
using Sims3.UI.Store;
using Sims3.Gameplay.Careers;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffShortOut : Buff
    {
        /// <summary>
        /// Replaces the buff's normal timeout only when the household has exactly one member.
        /// </summary>
        [Tunable]
        [TunableComment("This is the time out length used if the only member of the household is a Frankenstein.")]
        public static float kTimeOutLengthIfAlone = 60.0f;

        [Tunable]
        [TunableComment("Frankenstein's hunger will be set to this value on the removal of the Short Out Buff.")]
        public static float kHungerValueOnRemoval = 50.0f;

        /// <summary>
        /// Default -50; applied in ShortOutRemoval together with kHungerValueOnRemoval, after the
        /// motives are re-enabled.
        /// </summary>
        [Tunable]
        [TunableComment("Frankenstein's energy will be set to this value on the removal of the Short Out Buff.")]
        public static float kEnergyValueOnRemoval = -50.0f;

        public BuffShortOut(BuffData info)
            : base(info)
        { }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            Sim actor = bm.Actor;

            // Need to reset the timeout length if the Sim is alone in the household.
            base.OnAddition(bm, bi, travelReaddition);
            // The override is written after base.OnAddition has run; a household of one gets 60,
            // while larger households keep the timeout set up by the base.
            if (actor.Household.NumMembers == 1)
            {
                bi.mTimeoutCount = kTimeOutLengthIfAlone;
            }

            // Add & Remove interactions.
            actor.AddInteraction(OccultFrankenstein.RepairFrankenstein.Singleton);
            // These three interactions are added here and removed by type in ShortOutRemoval, so
            // the two lists must stay in step.
            actor.AddInteraction(OccultFrankenstein.ReprogramFrankenSim.Singleton);
            actor.AddInteraction(RepairableComponent.CallHandyMan.Singleton);
            // Socials, look-ats and thought balloons are each switched back on in ShortOutRemoval;
            // the Sim itself is registered as the balloon blocker.
            actor.DisableSocialsOnSim();
            actor.LookAtManager.DisableLookAts();
            actor.ThoughtBalloonManager.AddBlocker(actor);

            // Freeze Decay or Needs.
            actor.Motives.FreezeDecay(CommodityKind.Hunger, false);
            actor.Motives.FreezeDecay(CommodityKind.Bladder, false);
            actor.Motives.FreezeDecay(CommodityKind.Energy, false);
            actor.Motives.FreezeDecay(CommodityKind.Social, false);
            actor.Motives.FreezeDecay(CommodityKind.Fun, false);

            // The SimBot loop is stopped last, after needs are frozen, and StartSimBotLoop in
            // ShortOutRemoval restarts it.
            OccultFrankenstein.StopSimBotLoop(actor);
        }

        /// <summary>
        /// Timeout and removal share the same cleanup, so the Sim recovers the same way whichever
        /// ends the buff.
        /// </summary>
        public override void OnTimeout(BuffManager bm, BuffInstance bi, Buff.OnTimeoutReasons reason)
        {
            ShortOutRemoval(bm.Actor);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            ShortOutRemoval(bm.Actor);
        }

        /// <summary>
        /// Reverses everything OnAddition set up, then overwrites hunger and energy with the tuned
        /// values and restarts the SimBot loop.
        /// </summary>
        private void ShortOutRemoval(Sim sim)
        {
            // Finishes the Sim's current interaction before its interactions and motives are
            // changed.
            sim.AddExitReason(ExitReason.Finished);

            // Remove Body Shop interaction.
            sim.RemoveInteractionByType(OccultFrankenstein.RepairFrankenstein.Singleton);
            sim.RemoveInteractionByType(OccultFrankenstein.ReprogramFrankenSim.Singleton);
            sim.RemoveInteractionByType(RepairableComponent.CallHandyMan.Singleton);

            sim.EnableSocialsOnSim();
            sim.LookAtManager.EnableLookAts();
            sim.ThoughtBalloonManager.RemoveBlocker(sim);

            // Restore decay.
            sim.Motives.EnableMotive(CommodityKind.Hunger);
            // Motives are brought back with EnableMotive, not RestoreDecay, for the same five
            // kinds frozen in OnAddition.
            sim.Motives.EnableMotive(CommodityKind.Bladder);
            sim.Motives.EnableMotive(CommodityKind.Energy);
            sim.Motives.EnableMotive(CommodityKind.Social);
            sim.Motives.EnableMotive(CommodityKind.Fun);

            // If we don't do this then Frankenstein is dead.
            sim.Motives.SetValue(CommodityKind.Hunger, kHungerValueOnRemoval);

            // Set energy to this level to prevent pie menu breakers.
            sim.Motives.SetValue(CommodityKind.Energy, kEnergyValueOnRemoval);

            // Jump start the SimBot cycle again.
            OccultFrankenstein.StartSimBotLoop(sim);
        }
    }
}
