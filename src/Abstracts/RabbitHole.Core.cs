/*
 * Supplies a rabbit hole's slot names built from door numbers, its career locations, its ambient
 * sound lists, time-of-day visual states, door animations and pie menu interactions added for a
 * sim. The enter and exit code opens a door before the walk animation and closes it after. These
 * counters only reach the state machine once GetRabbitHoleStateMachine has created it, and that
 * method then runs SetupStateMachineDoors. Visual states are added or swapped, and
 * InitVisualStates applies the one that is due for the current hour. The turn-in interactions are
 * added with an actor, and the matching remove method finds them by that actor.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Abstracts
{
    public abstract partial class RabbitHole
    {
        /// <summary>
        /// Chooses which of the sim and the horse is placed, hidden and animated on enter and exit.
        /// Standing moves the sim; Riding moves the horse.
        /// </summary>
        public enum SimRabbitHoleState
        {
            Standing,
            Leading,
            Riding
        }

        /// <summary>
        /// Number is the door index passed to AnimateDoorOpen and AnimateDoorClose. Footprint's
        /// ObjectId is added to the entry routes' ignore list.
        /// </summary>
        public struct SlotInfo
        {
            public int Number;
            public GameObject Footprint;
        }

        public struct ExistingAdvertisingDeal
        {
            public DateAndTime time;
            public bool wasSuccess;
        }

        /// <summary>
        /// RouteNearEntranceAndEnterRabbitHole adds carried children through AddFollower and routes
        /// SimFollowers as a group. SimFollowers may be null, and that method handles the null
        /// case.
        /// </summary>
        public interface IRabbitHoleFollowers
        {
            List<Sim> SimFollowers { get; }
            void AddFollower(Sim s);
            bool HasFollowers();
        }

        /// <summary>
        /// Checked after routing to the entrance has succeeded and before the enter animation.
        /// Returning true lets the entry go ahead.
        /// </summary>
        public delegate bool BeforeEnteringRabbitHoleDelegate();

        public interface IGroupAllowedRabbitholeInteraction
        {
        }

        public interface IMetaRabbitHoleInteraction
        {
        }

        public class RabbitHoleTuningClass
        {
            public bool kHasMaptag = true;
            public bool kReplaceLotMaptag;
            public MapTagFilterType MapTagFilterType;
            public bool kCanInvestHere = true;
            public int kInvestCost = 5000;
            public int kBuyoutCost = 20000;
            public int kInvestmentReturnPerWeek = 500;
            public int kBuyoutReturnPerWeek = 2500;
            public bool kPreventLotPurchase;
            public float kDaytimeLightSunriseDelta;
            public float kNighttimeLightSunsetDelta;
            public float kNpcExitFreq = 5f;
            public float CameraPitchOnRabbithole = -0.5f;
            public float CameraZoomOnRabbithole = 40f;
        }

        public class VisitRabbitHoleTuningClass
        {
            public float VisitLength = 120f;
            public float VisitWooHooLength = 60f;
            public CommodityTypes WooHooingCommodity = CommodityTypes.Amorous;
            public float WooHooingSTCIncrement = 20f;
            public float WooHooingLTRIncrement = 10f;
            public float VisitTryForBabySuccessRate = 50f;
            public float VisitBoredomChanceAdult = 10f;
            public float VisitBoredomChanceTeen = 20f;
            public float VisitBoredomChanceChild = 30f;
            public float WooHooingFunDelta = 50f;
            public float WooHooingSocialDelta = 50f;
            public float VisitTourGroupMinutesLTR = 30f;
            public float VisitTourGroupLTRGain = 5f;
            public float VisitWooHooCheckForCaught = 15f;
            public float VisitWooHooChanceForCaught = 10f;
        }

        /// <summary>
        /// Both RouteNearEntranceAndEnterRabbitHole and AnimateEnterRabbitHole use this and count
        /// down once per try. At zero or below, neither loop runs and both return false; the first
        /// also counts a failure unless the sim was canceled.
        /// </summary>
        [Tunable, TunableComment("How many times a sim tries to route into a rabbit hole before giving up.")]
        public static int kRouteAttemptsToEnterRabbitHole = 3;
        /// <summary>
        /// This and the max below bound the random idle between failed entry routes. The drawn
        /// minutes are converted to ticks for Simulator.Sleep.
        /// </summary>
        [Tunable, TunableComment("Min sim minutes to wait after a failed route into a rabbit hole.")]
        public static float kMinSimMinutesToSleepOnFailedRouteAttempt = 1f;
        [Tunable, TunableComment("Max sim minutes to wait after a failed route into a rabbit hole.")]
        public static float kMaxSimMinutesToSleepOnFailedRouteAttempt = 5f;
        [Tunable, TunableComment("Days an advertising deal is unavailable after it succeeded.")]
        public static float kDaysUnavailableAfterSuccess = 7f;
        [Tunable, TunableComment("Days an advertising deal is unavailable after it failed.")]
        public static float kDaysUnavailableAfterFailure = 3f;

        /// <summary>
        /// These are static, so the totals span every rabbit hole.
        /// RouteNearEntranceAndEnterRabbitHole bumps at most one of them per call. It skips
        /// cancels, higher-priority interrupts and its early returns.
        /// </summary>
        public static int NumSuccess = 0;
        public static int NumFail = 0;

        public static Dictionary<Sim, ExistingAdvertisingDeal> sCurrentAdDeals = new Dictionary<Sim, ExistingAdvertisingDeal>();

        private bool mWooHooEffectOn;

        /// <summary>
        /// Each name is the prefix with the door number appended, so door 2 gives "_enterStart2".
        /// SetupStateMachineDoors hashes these names with Slots.Hash to find each door's slot.
        /// </summary>
        public static string NameEnterStartSlot(int door)
        {
            return "_enterStart" + door;
        }

        public static string NameMountedEnterStartSlot(int door)
        {
            return "_enterStartMounted" + door;
        }

        public static string NameExitStartSlot(int door)
        {
            return "_exitStart" + door;
        }

        public static string NameMountedExitStartSlot(int door)
        {
            return "_exitStartMounted" + door;
        }

        public static string NameExitEndSlot(int door)
        {
            return "_exitEnd" + door;
        }

        /// <summary>
        /// Gives this rabbit hole a career location for each career it hosts whose table is
        /// loaded, keyed by the career's guid as the job interactions look it up.
        /// </summary>
        protected void AddCareerLocations(params OccupationNames[] careers)
        {
            foreach (OccupationNames guid in careers)
            {
                Career career = CareerManager.GetStaticCareer(guid);
                // Null careers and guids that are already keyed are skipped, so calling again with
                // the same careers adds nothing.
                if (career != null && !CareerLocations.ContainsKey((ulong)guid))
                {
                    CareerLocations.Add((ulong)guid, new CareerLocation(this, career));
                }
            }
        }

        #region Ambient sounds
        /// <summary>
        /// The sound is kept in mAmbientSounds and started right away, whether or not any sim is
        /// inside.
        /// </summary>
        public void AddAmbientSound(string soundName)
        {
            AmbientSoundObject sound = new AmbientSoundObject(soundName, this);
            mAmbientSounds.Add(sound);
            sound.StartSound();
        }

        /// <summary>
        /// This acts on the sounds of the rabbitHole argument, not this instance.
        /// AnimateEnterRabbitHole calls it on RabbitHoleProxy and passes this. A null or
        /// non-selectable actor starts nothing.
        /// </summary>
        public void StartAmbientSounds(Sim actor, RabbitHole rabbitHole)
        {
            if (actor == null || !actor.IsSelectable)
            {
                return;
            }
            foreach (AmbientSoundObject sound in rabbitHole.AmbientSounds)
            {
                sound.StartSound();
            }
        }

        public void StopAmbientSounds(RabbitHole rabbitHole)
        {
            foreach (AmbientSoundObject sound in rabbitHole.AmbientSounds)
            {
                sound.StopSound();
            }
        }

        /// <summary>
        /// Each sound is disposed before the list is emptied. Later Start and Stop calls then have
        /// nothing to act on until new sounds are added.
        /// </summary>
        public void ClearAmbientSounds(RabbitHole rabbitHole)
        {
            foreach (AmbientSoundObject sound in rabbitHole.AmbientSounds)
            {
                sound.Dispose();
            }
            rabbitHole.AmbientSounds.Clear();
        }
        #endregion

        #region Visual states
        /// <summary>
        /// The list is created on first use. Adding a state does not apply it; InitVisualStates
        /// does that.
        /// </summary>
        public void AddVisualState(string materialName, float time, string alarmName)
        {
            if (mVisualStates == null)
            {
                mVisualStates = new ListSorted<VisualStateChange>();
            }
            mVisualStates.Add(new VisualStateChange(this, materialName, time, alarmName));
        }

        /// <summary>
        /// The old states are disposed before the new list replaces them, and then the state due
        /// now is applied. An empty list makes InitVisualStates return without changing anything.
        /// </summary>
        public void SwapVisualStates(List<VisualStateChange> states)
        {
            if (mVisualStates != null)
            {
                foreach (VisualStateChange state in mVisualStates)
                {
                    state.Dispose();
                }
            }
            mVisualStates = new ListSorted<VisualStateChange>();
            foreach (VisualStateChange state in states)
            {
                mVisualStates.Add(state);
            }
            InitVisualStates();
        }

        public void InitVisualStates()
        {
            if (mVisualStates == null || mVisualStates.Count == 0)
            {
                return;
            }
            // The state whose time came last before now is the one to show.
            float now = SimClock.HoursPassedOfDay;
            // If no state's time has passed yet today, the state with the latest time is used,
            // since it was the last change before midnight. With states at 6 and 20: at hour 3
            // none qualifies, so the 20 state is applied; at hour 10 the 6 state is applied. Among
            // equal times, the first one met wins.
            VisualStateChange current = null;
            VisualStateChange latest = null;
            foreach (VisualStateChange state in mVisualStates)
            {
                if (state.Time <= now && (current == null || state.Time > current.Time))
                {
                    current = state;
                }
                if (latest == null || state.Time > latest.Time)
                {
                    latest = state;
                }
            }
            (current ?? latest).ChangeVisualState();
        }

        public virtual string VisualStateSuffix()
        {
            return string.Empty;
        }

        public virtual void DoCustomStateChangeEffects(string materialName)
        {
        }

        public void SetRandomChanceThatChangesOnceADay()
        {
            mRandomChanceThatChangesOnceADay = RandomUtil.GetFloat(1f);
        }
        #endregion

        #region Doors
        /// <summary>
        /// Only door indices that have an enter-start slot get a parameter. This reads
        /// mStateMachineClient directly, so it must run after that client exists, which
        /// GetRabbitHoleStateMachine ensures.
        /// </summary>
        protected virtual void SetupStateMachineDoors()
        {
            for (int i = 0; i < mDoorOpenCounts.Length; i++)
            {
                if (RabbitHoleProxy.SlotToSlotInfo.ContainsKey(Slots.Hash(NameEnterStartSlot(i))))
                {
                    mStateMachineClient.SetParameter("Door" + i, "Closed");
                }
            }
        }

        /// <summary>
        /// Door opening is reference counted so several sims can share a door. With two sims
        /// entering door 1, the count goes to 1 and then 2, and Open is requested only at 1.
        /// Out-of-range doors are ignored. The count moves even when there is no state machine, so
        /// opens and closes stay balanced.
        /// </summary>
        public void AnimateDoorOpen(int door)
        {
            if (door < 0 || door >= mDoorOpenCounts.Length)
            {
                return;
            }
            mDoorOpenCounts[door]++;
            StateMachineClient client = GetRabbitHoleStateMachine();
            if (client != null && mDoorOpenCounts[door] == 1)
            {
                client.RequestState("Door" + door, "Open");
            }
        }

        public void AnimateDoorClose(int door)
        {
            // A count already at 0 is left alone, so a close with no matching open cannot push it
            // below zero.
            if (door < 0 || door >= mDoorOpenCounts.Length || mDoorOpenCounts[door] == 0)
            {
                return;
            }
            mDoorOpenCounts[door]--;
            StateMachineClient client = GetRabbitHoleStateMachine();
            if (client != null && mDoorOpenCounts[door] == 0)
            {
                client.RequestState("Door" + door, "Closed");
            }
        }

        /// <summary>
        /// AnimateEnterRabbitHole stores this in RabbitHoleEnvironmentScore on entry, and
        /// AnimateExitRabbitHole resets it to float.MinValue.
        /// </summary>
        protected virtual float GetInRabbitHoleEnvironmentScore(Sim sim)
        {
            return 0f;
        }

        public void TurnOffWooHooEffect()
        {
            if (mWooHooEffectOn)
            {
                mWooHooEffectOn = false;
                StopAmbientSounds(RabbitHoleProxy);
            }
        }
        #endregion

        #region Per-sim interactions
        public void AddTurnInAtRabbitHoleInteractionForSim(Sim actor, Opportunity opportunity, string interactionName, float timeToWaitInside, float startTime, float endTime)
        {
            AddInteraction(new TurnInAtRabbitHole.Definition(actor, opportunity, interactionName, timeToWaitInside, startTime, endTime));
        }

        /// <summary>
        /// This matches on actor only, so it drops every turn-in definition held for that actor,
        /// whatever its opportunity.
        /// </summary>
        public void RemoveTurnInAtRabbitHoleInteractionForSim(Sim actor)
        {
            RemoveInteractionsWhere(delegate(InteractionDefinition definition)
            {
                TurnInAtRabbitHole.Definition turnIn = definition as TurnInAtRabbitHole.Definition;
                return turnIn != null && turnIn.Actor == actor;
            });
        }

        public void RemoveOpportunityInteractionFromObject<T>(Sim actor, Opportunity opportunity) where T : InteractionDefinition
        {
            RemoveInteractionsWhere(delegate(InteractionDefinition definition)
            {
                VisitRabbitHoleWithPet.Definition visit = definition as VisitRabbitHoleWithPet.Definition;
                // Every definition of type T is removed. Only a VisitRabbitHoleWithPet.Definition
                // must also match both the actor and the opportunity. A T of any other kind is
                // removed whatever its actor.
                return definition is T && (visit == null || (visit.Actor == actor && visit.Opportunity == opportunity));
            });
        }

        public void AddHoldMeetingInAtRabbitHoleInteractionForSim(Sim sim)
        {
            // The shared singleton is added rather than a per-sim definition, so the sim argument
            // does not affect what is added or removed.
            AddInteraction(Business.HoldMeetingInAtRabbitHole.Singleton, true);
        }

        public void RemoveHoldMeetingInAtRabbitHoleInteractionForSim(Sim sim)
        {
            RemoveInteractionByType(Business.HoldMeetingInAtRabbitHole.Singleton);
        }

        private void RemoveInteractionsWhere(Predicate<InteractionDefinition> match)
        {
            Interactions.RemoveAll(delegate(InteractionObjectPair pair) { return match(pair.InteractionDefinition); });
        }
        #endregion
    }
}
