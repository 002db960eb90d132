/*
 * Applies the effects of embracing the future to a Sim. On addition, a reaction broadcaster lets
 * nearby teen-or-older Sims with the FutureSim trait react to this Sim, and a global alarm owned
 * by the buff instance removes that broadcaster after kBroadcasterDuration hours. Sims without
 * that trait also get a higher Future skill gain modifier, and the buff sends a worth event for
 * each descendant household, records the current future world state and sends kMadeMostLifetime.
 * On removal, the modifier is lowered again for those Sims and the instance is disposed, which
 * clears the broadcaster and its alarms.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.TimeTravel;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffEmbracingTheFuture : Buff
    {
        public class BuffInstanceEmbracingTheFuture : BuffInstance, IAlarmOwner
        {
            /// <summary>
            /// Broadcaster created in OnAddition. Either the alarm or Dispose disposes it and sets
            /// it to null, whichever runs first, and the null checks make the later call do
            /// nothing.
            /// </summary>
            public ReactionBroadcaster Irb;
            public AlarmHandle mRemoveBroadcasterAlarm = AlarmHandle.kInvalidHandle;

            #region BuffInstance Overrides

            public BuffInstanceEmbracingTheFuture()
            {
            }

            public BuffInstanceEmbracingTheFuture(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                return new BuffInstanceEmbracingTheFuture(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            public override void Dispose(BuffManager bm)
            {
                if (Irb!=null)
                {
                    Irb.Dispose();
                    Irb=null;
                }
                // Drops every alarm registered with this instance as owner, including the alarm
                // that removes the broadcaster.
                AlarmManager.Global.OnDispose(this);
                base.Dispose(bm);
            }

            public void RemoveBroadcaster()
            {
                if (Irb != null)
                {
                    Irb.Dispose();
                    Irb = null;
                }
            }
            #endregion
        }

        #region Tuning
        [Tunable]
        private static ReactionBroadcasterParams kEmbracingTheFutureReactionBroadcasterParams = new ReactionBroadcasterParams();
        [TunableComment("Future Sims will react to this Sim for this many Sim Hours")]
        [Tunable]
        private static float kBroadcasterDuration = 6;
        /// <summary>
        /// Applied as multiplier - 1: the default of 2.0 adds 1 to the modifier, so a base of 1
        /// becomes 2.
        /// </summary>
        [TunableComment("Range:  0 - 100  Description:  This is the multiplier that will be applied to future skill gains when the Embracing future buff is applied - RN")]
        [Tunable]
        public static float kEmbracingFutureSkillMultiplier = 2.0f;
        #endregion

        #region Buff Overrides

        public BuffEmbracingTheFuture(Buff.BuffData info)
            : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceEmbracingTheFuture(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            BuffInstanceEmbracingTheFuture tbi = bi as BuffInstanceEmbracingTheFuture;
            tbi.Irb = new ReactionBroadcaster(bm.Actor, kEmbracingTheFutureReactionBroadcasterParams, new ReactionBroadcaster.BroadcastCallback(OnEnterBroadcastCallback));
            // The instance is passed as the alarm's owner so that AlarmManager.Global.OnDispose in
            // Dispose can cancel the alarm.
            tbi.mRemoveBroadcasterAlarm = AlarmManager.Global.AddAlarm(kBroadcasterDuration, TimeUnit.Hours, new AlarmTimerCallback(tbi.RemoveBroadcaster),
                "Remove Embracing the Future Broadcaster", AlarmType.AlwaysPersisted, tbi);
            // Sims with the FutureSim trait stop here and skip the skill bonus, the events and the
            // world-state record.
            if (bm.Actor.TraitManager.HasElement(TraitNames.FutureSim)) //Are we a future sim?
                return;
            // The bonus is added only while the modifier is at most 1; if something has already
            // raised it above 1, this buff adds nothing.
            if (bm.Actor.SkillManager.GetSkillGainModifier(SkillNames.Future) <= 1) //Does somebody else have this bonus?
                bm.Actor.SkillManager.AddToSkillGainModifier(SkillNames.Future, kEmbracingFutureSkillMultiplier-1);
            
            // One kPostLoadFuture event is sent for each descendant household, carrying that
            // household's total worth.
            List<Household> descendantList = FutureDescendantService.GetInstance().getDescendantHouseHolds(bm.Actor.SimDescription);

            foreach (Household hh in descendantList)
                EventTracker.SendEvent(new IncrementalEvent(EventTypeId.kPostLoadFuture, bm.Actor, null, hh.CalculateTotalWorth()));

            TimeTravel.CauseEffectService.AddExperiencedCauseEffectWorld(CauseEffectService.CurrentFutureWorldState);

            EventTracker.SendEvent(EventTypeId.kMadeMostLifetime, bm.Actor);
        }

        public static void OnEnterBroadcastCallback(Sim s, ReactionBroadcaster rb)
        {
            // Only non-pet, teen-or-older Sims with the FutureSim trait react, and a coin flip
            // picks one of two reactions.
            if ((!s.IsPet) && (s.SimDescription.TeenOrAbove)) //Doesn't hurt to be sure, it is super easy to add a pet to this broadcaster in the game
                if (s.TraitManager.HasElement(TraitNames.FutureSim))
                    if (RandomUtil.CoinFlip())
                        s.PlayReaction(ReactionTypes.InspectPastObject, ReactionSpeed.Immediate);
                    else
                        s.PlayReaction(ReactionTypes.WhatisThis, ReactionSpeed.Immediate);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            // Subtracts the same multiplier - 1 that OnAddition adds, for any Sim without the
            // FutureSim trait.
            if (!bm.Actor.TraitManager.HasElement(TraitNames.FutureSim)) //Are we a future sim?
                bm.Actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.Future, kEmbracingFutureSkillMultiplier-1);
            bi.Dispose(bm);
        }

        #endregion
    }
}
