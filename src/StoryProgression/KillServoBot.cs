/*
 * Kills one bot Sim (IsEP11Bot) as a major story action, registered under "Kill ServoBot" only in
 * the future world. The constructor draws a random bot that passes IsServoBotThatCanBeKilled and
 * stores its id. IsValid re-checks that bot, and Multiplier scales the base score down for Sims
 * the player knows or protects. UpdateDemographics and Execute delegate to the static helpers on
 * KillSim, and Execute always passes the Robot death type.
 */
using System;
using System.Collections.Generic;

using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.UI;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Skills;
using Sims3.UI;
using Sims3.Gameplay.Abstracts;


namespace Sims3.Gameplay.StoryProgression
{
    internal class KillServoBot : StoryAction
    {
        /// <summary>
        /// Stays zero when no bot was found, which makes IsValid fail.
        /// </summary>
        private ulong mSimDescriptionId;

        [Tunable, TunableComment("[Range: [0,Inf] Score multiplier for killing a Sim that is well known by someone in the active household")]
        private static float kMultiplierForKillingKnownSim = .1f;
        [Tunable, TunableComment("[Range: [0,Inf] Score multiplier for killing a Sim that is protected")]
        private static float kMultuplierForKillingProtectedSim = 0f;

        protected override bool IsMajorAction { get { return true; } }

        public KillServoBot(ActionTuning tuning, StoryProgressionService.StoryActionCreationParams actionParams) : base(tuning)
        {
            SimDescription simDescription = SelectRandomTarget(actionParams);
            if (simDescription != null)
            {
                mSimDescriptionId = simDescription.SimDescriptionId;
            }
        }

        public override bool IsValid()
        {
            if (mSimDescriptionId == 0)
                return false;

            SimDescription simDescription = SimDescription.Find(mSimDescriptionId);
            // Repeats the bot and killable checks and adds that the bot's household must not be
            // active; the boss and coworker checks are applied only at selection.
            if (simDescription != null && simDescription.IsEP11Bot && !simDescription.Household.IsActive && simDescription.CanBeKilledOnJob)
                return true;

            return false;
        }

        public override void UpdateDemographics(IEnumerable<Demographics.Demographic> demographics)
        {
            KillSim.UpdateDemographicsForKillSim(mSimDescriptionId, demographics);
        }

        public override float Multiplier()
        {
            // Starts from the base multiplier; for example, a base of 2 for a known Sim gives 2 *
            // 0.1 = 0.2, and a protected bot gives 0 with the default tuning.
            float multiplier = base.Multiplier();
            SimDescription desc = SimDescription.Find(mSimDescriptionId);
            if (desc != null)
            {
                Sim activeActor = Sim.ActiveActor;
                if (activeActor != null && Notifications.HasSignificantRelationship(activeActor.Household, desc))
                    multiplier *= kMultiplierForKillingKnownSim;

                if ((desc.GetMiniSimForProtection().ProtectionFlags & MiniSimDescription.ProtectionFlag.PartialFromPlayer) == MiniSimDescription.ProtectionFlag.PartialFromPlayer)
                    multiplier *= kMultuplierForKillingProtectedSim;
            }
            return multiplier;
        }

        public override void Execute()
        {
            SimDescription simDescription = SimDescription.Find(mSimDescriptionId);
            KillSim.KillSimExecute(simDescription, SimDescription.DeathType.Robot);
        }

        private static bool IsServoBotThatCanBeKilled(SimDescription candidateSim)
        {
            // Used as the selection predicate: the Sim must be a bot that is not a ghost, can be
            // killed on the job, and is neither a boss nor a coworker.
            if ((candidateSim.IsEP11Bot) &&
                (!candidateSim.IsGhost) &&
                (candidateSim.CanBeKilledOnJob) &&
                (!candidateSim.CareerManager.IsBoss) &&
                (!candidateSim.CareerManager.IsCoworker))
            {
                return true;
            }

            return false;
        }

        private SimDescription SelectRandomTarget(StoryProgressionService.StoryActionCreationParams actionParams)
        {
            // A null result leaves the stored id at zero.
            SimDescription simDesc = SelectRandomSimDescription(new SimDescriptionPredicate(IsServoBotThatCanBeKilled), actionParams);
            return simDesc;
        }

        public override string ToString()
        {
            SimDescription desc = SimDescription.Find(mSimDescriptionId);
            return base.ToString() + ": " + (desc != null ? desc.FullName : "???");
        }

        private class Factory : StoryActionFactory
        {
            public override bool ShouldRegister
            {
                get { return GameUtils.IsFutureWorld(); }
            }

            public override string[] GetActionKeys()
            {
                return new string[] { "Kill ServoBot" };
            }

            public override StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning)
            {
                return new KillServoBot(tuning, actionParams);
            }
        }
    }
}
