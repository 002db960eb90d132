/*
 * Gathers non-selectable adult NPCs around a group science station on a lot, until the lever is
 * pulled. A repeating alarm calls Pulse every kPulseInterval minutes, starting at once. Pulse
 * drops present Sims who have left the lot and, while the head count is below
 * kMaxSimsForSituation, sends a one-shot broadcast from the station. The broadcast callback
 * filters Sims, assigns them this role and forces RouteToWatchGlow. On success a Sim's id moves
 * from the en-route list to the present list and the station's watch interaction is queued; on
 * failure the id and role are dropped. After LeverPulled is set, the next pulse exits, and CleanUp
 * releases the alarm, the roles and the watch interactions.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.ObjectComponents;

using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay;
using Sims3.Gameplay.Skills;
using Sims3.UI;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Abstracts;


namespace Sims3.Gameplay.Situations
{
    public sealed class ScienceActivationGatheringSituation : RootSituation
    {
        [Tunable, TunableComment("The time between update pulses for this situation (pulse is only used for attendence control")]
        private static float kPulseInterval = 20f;

        /// <summary>
        /// The cap counts Sims en route plus Sims present. For example, with 10 present and 3 en
        /// route, 13 &lt; 14 lets a pulse broadcast, but the callback admits one more Sim and then
        /// 14 &lt;= 14 turns the rest away.
        /// </summary>
        [Tunable, TunableComment("Range:  0 - 100  Description:  The maximum number of sims that will pulled to visit the lot while awaiting the Lever of Doom")]
        private static int kMaxSimsForSituation = 14;

        [Tunable, TunableComment("Description:  Parameters for the broadcaster used to attract sims to the project.")]
        private static ReactionBroadcasterParams kBroadcastParams = new ReactionBroadcasterParams();

        /// <summary>
        /// Kept so CleanUp can remove the repeating alarm.
        /// </summary>
        private AlarmHandle mPulseAlarm = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// Both lists hold SimDescriptionId values that are resolved through SimDescription.Find.
        /// An id sits in at most one list, because the callback rejects ids already in either list
        /// and success moves the id across.
        /// </summary>
        private List<ulong> mSimsPushedToRoute;
        private List<ulong> mSimsPresent;
        private Lot mTargetLot;

        /// <summary>
        /// Only read at the next pulse, so gathering stops up to kPulseInterval minutes after this
        /// is set.
        /// </summary>
        private bool mLeverPulled;
        public bool LeverPulled
        {
            get { return mLeverPulled; }
            set { mLeverPulled = value; }
        }
		
        private IGroupScienceStation mStation;
        public IGroupScienceStation Station
        {
            get { return mStation; }
            set { mStation = value; }
        }

        /// <summary>
        /// Leaves the lists, station and lot unset.
        /// </summary>
        public ScienceActivationGatheringSituation()
        {
        }

        public ScienceActivationGatheringSituation(IGroupScienceStation station, Lot lot) : base(lot)
        {
            mTargetLot = lot;
            mStation = station;
            mSimsPushedToRoute = new List<ulong>();
            mSimsPresent = new List<ulong>();

            // The first pulse fires after 0 minutes, then the alarm repeats every kPulseInterval
            // minutes. It is always persisted and created with the station as its object.
            mPulseAlarm = AlarmManager.AddAlarmRepeating(0f,
                TimeUnit.Minutes,
                Pulse,
                kPulseInterval, TimeUnit.Minutes,
                "Science Activation Pulse",
                AlarmType.AlwaysPersisted,
                station);
        }

        private void Pulse()
        {
            // Checked before any other work, so no Sim is recruited once the lever has been
            // pulled.
            if (mLeverPulled)
            {
                Exit();
                return;
            }

            UpdateSimsPresent();

            if (kMaxSimsForSituation > (mSimsPushedToRoute.Count + mSimsPresent.Count))
            {
                ReactionBroadcaster.CreateOneShotPulse(mStation, kBroadcastParams, new ReactionBroadcaster.BroadcastCallback(GatherBroadcastCallback));
            }
        }

        private void UpdateSimsPresent()
        {
            // Walks backward so RemoveAt does not shift entries that have not been visited yet.
            // Ids whose description or Sim cannot be found stay in the list.
            for (int i = mSimsPresent.Count - 1; i >= 0; i--)
            {
                SimDescription simDesc = SimDescription.Find(mSimsPresent[i]);
                if (simDesc != null)
                {
                    Sim sim = simDesc.CreatedSim;
                    // A Sim still on the target lot keeps its place and its role.
                    if (sim != null && mTargetLot != sim.LotCurrent)
                    {
                        mSimsPresent.RemoveAt(i);
                        sim.RemoveRole(this);
                    }
                }
            }
        }

        private void GatherBroadcastCallback(Sim s, ReactionBroadcaster broadcaster)
        {
            ulong simDescId = s.SimDescription.SimDescriptionId;
            // Player-controlled Sims are never pulled in.
            if (s.IsSelectable) return;
            // The cap is checked again for each Sim, because one broadcast can reach many Sims.
            if (kMaxSimsForSituation <= (mSimsPushedToRoute.Count + mSimsPresent.Count)) return;
            if (mSimsPresent.Contains(simDescId) || mSimsPushedToRoute.Contains(simDescId)) return;

            // A Sim that already has a RouteToWatchGlow queued is skipped.
            if (CanBePushedToRoute(s, false) && !s.InteractionQueue.HasInteractionOfType(RouteToWatchGlow.Singleton))
            {
                // The id is recorded and the role assigned before the interaction is forced, so
                // both route callbacks find the Sim in its expected state.
                mSimsPushedToRoute.Add(simDescId);
                s.AssignRole(this);

                ForceSituationSpecificInteraction(mStation, s, RouteToWatchGlow.Singleton, null, OnRouteToLotSucceeded, OnRouteToLotFailed, InteractionPriorityLevel.UserDirected);
            }
        }

        private void OnRouteToLotSucceeded(Sim actor, float x)
        {
            mSimsPresent.Add(actor.SimDescription.SimDescriptionId);
            mSimsPushedToRoute.Remove(actor.SimDescription.SimDescriptionId);

            // The watch interaction has no callbacks. The Sim stays in mSimsPresent until
            // UpdateSimsPresent sees it leave the lot.
            ForceSituationSpecificInteraction(mStation, actor, mStation.GetWatchInteractionDefinition(), null, null, null);
        }

        private void OnRouteToLotFailed(Sim actor, float x)
        {
            mSimsPushedToRoute.Remove(actor.SimDescription.SimDescriptionId);
            actor.RemoveRole(this);
        }

        /// <summary>
        /// Returns the first match in sAllSituations order, or null if none matches; later matches
        /// are ignored.
        /// </summary>
        public static ScienceActivationGatheringSituation FindGatheringByStation(IGroupScienceStation station)
        {
            ScienceActivationGatheringSituation result = null;
            foreach (Situation situation in Sims3.Gameplay.Autonomy.Situation.sAllSituations)
            {
                ScienceActivationGatheringSituation saSituation = (situation as ScienceActivationGatheringSituation);
                if (saSituation != null && saSituation.mStation == station && result == null)
                    result = saSituation;
            }
            return result;
        }

        /// <summary>
        /// isAutonomous is not used. Sims in situations that rule out meta autonomy, service Sims,
        /// and teens or younger are refused.
        /// </summary>
        public bool CanBePushedToRoute(Sim s, bool isAutonomous)
        {
            if (s.IsSimInSituationWhichRulesOutMetaAutonomy)
                return false;

            if (s.Service != null)
                return false;

            if (s.SimDescription.TeenOrBelow)
                return false;

            return true;
        }

        public override void PostLoad()
        {
            base.PostLoad();
        }

        protected override void CleanUp()
        {
            if (mPulseAlarm != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.RemoveAlarm(mPulseAlarm);
            }

            // The station is read into a local before the lists are cleared, for the cancel call
            // below.
            IGroupScienceStation station = mStation;
            for (int i = mSimsPushedToRoute.Count - 1; i >= 0; i--)
            {
                ulong simDescId = mSimsPushedToRoute[i];
                SimDescription simDesc = SimDescription.Find(simDescId);
                if (simDesc != null && simDesc.CreatedSim != null)
                {
                    simDesc.CreatedSim.RemoveRole(this);
                }
            }

            // Only Sims already present have the station's watch interaction cancelled; Sims still
            // en route just lose the role.
            for (int i = mSimsPresent.Count - 1; i >= 0; i--)
            {
                ulong simDescId = mSimsPresent[i];
                SimDescription simDesc = SimDescription.Find(simDescId);
                if (simDesc != null && simDesc.CreatedSim != null)
                {
                    simDesc.CreatedSim.RemoveRole(this);
                    simDesc.CreatedSim.InteractionQueue.CancelAllInteractionsByType(station.GetWatchInteractionDefinition());
                }
            }

            mSimsPresent.Clear();
            mSimsPushedToRoute.Clear();

            // The base cleanup runs last, after both lists have been emptied.
            base.CleanUp();
        }

        protected override void OnParticipantDeleted(Sim participant)
        {
            // Both removals are no-ops when the id is absent.
            mSimsPushedToRoute.Remove(participant.SimDescription.SimDescriptionId);
            mSimsPresent.Remove(participant.SimDescription.SimDescriptionId);
        }

        private sealed class RouteToWatchGlow : Interaction<Sim, IGroupScienceStation>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private const float kRouteRadius = 8f;

            /// <summary>
            /// Succeeds if the actor routes to within kRouteRadius (8) of the station.
            /// </summary>
            protected override bool Run()
            {
                return this.Actor.RouteToObjectRadius(base.Target, kRouteRadius);
            }

            private sealed class Definition : Sims3.Gameplay.Interactions.InteractionDefinition<Sim, IGroupScienceStation, RouteToWatchGlow>
            {
                /// <summary>
                /// Turns away service Sims, the same rule CanBePushedToRoute applies.
                /// </summary>
                protected override bool Test(Sim a, IGroupScienceStation target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (a.Service != null)
                    {
                        return false;
                    }

                    return true;
                }
            }
        }
    }
}
