/*
 * Handles a Sim catching fire, building on the on-fire buff. On addition it records whether the
 * Sim was already Singed, removes Singed, counts the event in tombstone stats, and starts a panic
 * broadcaster that makes nearby Sims queue a hidden fire reaction. On timeout, a Sim that was
 * singed before may be knocked out; other Sims get a warning. Singed is then reapplied. Per-Sim
 * state lives in dictionaries keyed by bm.Actor, and each callback looks its values up there.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using System.Collections.Generic;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffTorched : BuffOnFire
    {
        private const string kLocalizationKey = "Gameplay/Buffs/Torched";

        /// <summary>
        /// Used as a probability in [0,1] at timeout; 0.25 means roughly one singed Sim in four
        /// passes out.
        /// </summary>
        [Tunable, TunableComment("Range:  0.0+  Description:  The chance the Sim will pass out if it had the Singed buff")]
        private static float kChanceOfPassingOutWhenSinged = 0.25f;

        [Tunable, TunableComment("Range: Sim minutes  Description:  The amount of time the Sim will pass out")]
        private static float kTimePassedOut = 30f;

        [Tunable, TunableComment("Broadcaster for the panic reaction")]
        private static ReactionBroadcasterParams kFireReactionBroadcastParams = new ReactionBroadcasterParams();

        /// <summary>
        /// Daredevil and brave Sims both get a first-react time of 1.
        /// </summary>
        protected override float DareDevilFirstReactTime => 1f;

        protected override float BraveSimFirstReactTime => 1f;

        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString("Gameplay/Buffs/Torched:" + name, parameters);
        }

        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, "Gameplay/Buffs/Torched:" + name, parameters);
        }
        
        /// <summary>
        /// These two fields are scratch values, overwritten on every call. The dictionaries below
        /// hold the lasting value for each Sim.
        /// </summary>
        private bool mHadSingedBuff;
        private ReactionBroadcaster mPanicReactionBroadcaster;
        private Dictionary<Sim, bool> mHadSingedBuffByActor = new Dictionary<Sim, bool>();
        private Dictionary<Sim, ReactionBroadcaster> mPanicBroadcastersByActor = new Dictionary<Sim, ReactionBroadcaster>();

        public BuffTorched(Buff.BuffData info) : base(info)
        {
        }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            // Robots are refused before the base checks run.
            if (bm.Actor.SimDescription.IsRobot)
            {
                return false;
            }
            return base.ShouldAdd(bm, axisEffected, moodValue);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            base.OnAddition(bm, bi, travelReaddition);
            // Must be read before Singed is removed, or the flag would always be false.
            mHadSingedBuff = bm.HasElement(BuffNames.Singed);
            mHadSingedBuffByActor[bm.Actor] = mHadSingedBuff;
            if (mHadSingedBuff)
            {
                bm.RemoveElement(BuffNames.Singed);
            }
            // Travel re-additions are not counted again; stacking re-additions are counted in
            // OnReAddition.
            if (!travelReaddition)
            {
                bm.Actor.SimDescription.TombStats.IncrementTimesTorched();
            }
            // Stored per Sim so that OnRemoval can dispose the broadcaster belonging to this
            // actor.
            mPanicReactionBroadcaster = new ReactionBroadcaster(bm.Actor, kFireReactionBroadcastParams, OnPanicReaction, OnPanicEnd);
            mPanicBroadcastersByActor[bm.Actor] = mPanicReactionBroadcaster;
        }

        public override bool OnReAddition(BuffManager bm, BuffInstance existingBuff, BuffInstance newBuff, BuffNames guid, Origin origin, bool timeoutPaused)
        {
            // Incremented on every call, before the base logic, so each re-application adds to the
            // torch count.
            bm.Actor.SimDescription.TombStats.IncrementTimesTorched();

            return base.OnReAddition(bm, existingBuff, newBuff, guid, origin, timeoutPaused);
        }

        private void OnPanicReaction(Sim s, ReactionBroadcaster broadcaster)
        {
            if (FireSource.ShouldReactToFire(s, broadcaster))
            {
                // Queued next at fire priority, hidden, and without requesting a walk style. It
                // therefore runs ahead of the rest of the reacting Sim's queue.
                FireSource.ReactToFire reactToFire = FireSource.ReactToFire.Singleton.CreateInstance(broadcaster.BroadcastingObject, s, new InteractionPriority(InteractionPriorityLevel.Fire, 0f), false, true) as FireSource.ReactToFire;
                reactToFire.Hidden = true;
                reactToFire.ShouldRequestWalkStyle = false;
                s.InteractionQueue.AddNext(reactToFire);
            }
        }

        private void OnPanicEnd(Sim s, ReactionBroadcaster broadcaster)
        {
            // Removes the fire reaction that OnPanicReaction queued.
            s.InteractionQueue.CancelInteractionByType(FireSource.ReactToFire.Singleton);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            base.OnRemoval(bm, bi);
            mHadSingedBuffByActor.Remove(bm.Actor);
            // TryGetValue sets the field to null when the actor has no entry, so the null check
            // skips disposal.
            mPanicBroadcastersByActor.TryGetValue(bm.Actor, out mPanicReactionBroadcaster);
            if (mPanicReactionBroadcaster != null)
            {
                mPanicBroadcastersByActor.Remove(bm.Actor);
                mPanicReactionBroadcaster.Dispose();
                mPanicReactionBroadcaster = null;
            }
        }

        public override void OnTimeout(BuffManager bm, BuffInstance bi, OnTimeoutReasons reason)
        {
            ((BuffInstanceOnFire)bi).TimeoutOccurred = false;
            Sim actor = bm.Actor;
            // A missing entry reads as false, which sends the Sim to the warning branch.
            mHadSingedBuffByActor.TryGetValue(actor, out mHadSingedBuff);
            // Daredevils, Sims with Blizzard, and Sims that were not singed all get the warning.
            // Singed Sims that fail the random roll get neither a warning nor a pass-out.
            if (mHadSingedBuff && !actor.HasTrait(TraitNames.Daredevil) && !actor.BuffManager.HasElement(BuffNames.Blizzard))
            {
                if (RandomUtil.RandomChance01(kChanceOfPassingOutWhenSinged))
                {
                    // A knockout pass-out with kTimePassedOut as its duration, flagged to ignore
                    // the Exhausted buff, and queued next at high priority.
                    BuffExhausted.PassOut item = BuffExhausted.PassOut.Singleton.CreateInstance(actor, actor, new InteractionPriority(InteractionPriorityLevel.High), false, false) as BuffExhausted.PassOut;
                    item.IgnoreExhaustedBuff = true;
                    item.IsKnockedOut = true;
                    item.PassOutMinutesOverride = kTimePassedOut;
                    bm.Actor.InteractionQueue.AddNext(item);
                }
            }
            else
            {
                bm.Actor.ShowTNSIfSelectable(LocalizeString(bm.Actor.IsFemale, "Warning", bm.Actor), StyledNotification.NotificationStyle.kSimTalking, ObjectGuid.InvalidObjectGuid, bm.Actor.ObjectId);
            }
            // Singed is reapplied on every timeout path. A Sim that catches fire again later is
            // therefore recorded as singed and can pass out.
            bm.AddElement(BuffNames.Singed, Origin.FromFire);
            TraitFunctions.TraitReactionToDanger(bm.Actor, ReactionSpeed.NowOrLater);
        }
    }
}
