/*
 * Runs the on-fire state of a Sim. ShouldAdd filters out Sims who cannot catch fire. OnAddition
 * sets the burn timeout from traits and buffs, starts the fire and smoke effects and a looping
 * sound, and registers two repeating alarms bound to a nested delegate holding the Sim. One alarm
 * pushes a self-extinguish or panic interaction, depending on traits; the other rolls a chance to
 * start a fire at the Sim's feet. Disposing the instance tears all of this down and, unless the
 * buff timed out, grants an after-fire buff.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffOnFire : Buff
    {


        /// <summary>
        /// Period of the spread-fire alarm in Sim seconds, used both as the first delay and as the
        /// repeat interval.
        /// </summary>
        [Tunable]
        [TunableComment("Time in Sim seconds between fire spread checks")]
        private static float kTimeBetweenFireSpreadChecks = 60f;

        /// <summary>
        /// Base chance passed to RandomUtil.RandomChance on each spread check, before luck scaling.
        /// </summary>
        [Tunable]
        [TunableComment("Chance Sim spreads fire.")]
        private static float kChanceSimSpreadsFire = 10f;

        /// <summary>
        /// Applied in OnAddition when the Sim already has Singed. For example, a 60-minute timeout
        /// becomes 30.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  Float below 1.0f.  Description:  Multiplier on the time for timeout of the 'On Fire' buff if the Sim gets it while already Singed.")]
        private static float kSingedBuffTimeMultiplier = 0.5f;

        /// <summary>
        /// Replaces the timeout outright for mummies, overriding the Singed scaling applied just
        /// before it.
        /// </summary>
        [Tunable]
        [TunableComment("On Fire timeout length in minutes for a mummy.")]
        private static float kMummyTimeoutLength = 20f;

        /// <summary>
        /// Marked persistable because its methods are the callbacks of alarms that may be saved
        /// with the Sim.
        /// </summary>
        [Persistable]
        private class OnFireAlarmDelegate
        {
            private Sim mSim;

            public OnFireAlarmDelegate()
            { }

            public OnFireAlarmDelegate(Sim s)
            {
                mSim = s;
            }

            /// <summary>
            /// Brave callback. It does nothing while a rider throw is under way or an
            /// extinguish-self interaction is already queued. Otherwise it looks for the best
            /// ExtinguishSelf action on the current lot, then on the home lot, and queues it next.
            /// If neither lot has one, it falls back to panic.
            /// </summary>
            public void OnFireAdditionBrave()
            {
                if (ThrowInProgress(mSim))
                {
                    return;
                }
                if (mSim.InteractionQueue.GetInteractionSatisfying(CommodityKind.ExtinguishSelf) != null)
                {
                    return;
                }

                InteractionInstance ii = mSim.Autonomy.FindBestActionForCommodityOnLot(CommodityKind.ExtinguishSelf, mSim.LotCurrent, AutonomySearchType.All);
                if (ii == null)
                    ii = mSim.Autonomy.FindBestActionForCommodityOnLot(CommodityKind.ExtinguishSelf, mSim.LotHome, AutonomySearchType.All);

                if (ii != null)
                {
                    mSim.InteractionQueue.AddNext(ii);
                }
                else
                {
                    OnFire();
                }
            }

            /// <summary>
            /// Daredevil callback. It returns during a rider throw, while the current lot has any
            /// fire, or when extinguishing is already queued. Otherwise the Sim cheers and then
            /// follows the brave path.
            /// </summary>
            public void OnFireAdditionDaredevil()
            {
                if (ThrowInProgress(mSim))
                {
                    return;
                }
                if (!mSim.LotCurrent.FireManager.NoFire)
                    return;

                if (mSim.InteractionQueue.GetInteractionSatisfying(CommodityKind.ExtinguishSelf) != null)
                    return;

                mSim.PlayReaction(ReactionTypes.Cheer, ReactionSpeed.AfterInteraction);
                OnFireAdditionBrave();
            }

            /// <summary>
            /// Queues a hidden panic interaction at fire priority. At most one is queued, since an
            /// existing OnFirePanic makes this return early.
            /// </summary>
            public void OnFire()
            {
                if (ThrowInProgress(mSim))
                {
                    return;
                }

                if (mSim.InteractionQueue.HasInteractionOfType(Sim.OnFirePanic.Singleton))
                {
                    return;
                }

                InteractionInstance ii = Sim.OnFirePanic.Singleton.CreateInstance(mSim, mSim, new InteractionPriority(InteractionPriorityLevel.Fire, 7f), false, true);
                ii.Hidden = true;
                mSim.InteractionQueue.Add(ii);
            }

            /// <summary>
            /// Skipped while the Sim is being extinguished. Example: a base chance of 10 with only
            /// a lucky buff becomes 10 times the lucky multiplier; a Sim holding both buffs gets
            /// both multipliers.
            /// </summary>
            public void SpreadFire()
            {
                if (mSim.CurrentInteraction is Sim.BeExtinguished)
                {
                    return;
                }
                float chance = BuffOnFire.kChanceSimSpreadsFire;
                BuffManager buffManager = mSim.BuffManager;
                if (buffManager.HasLuckyBuff())
                {
                    chance *= TraitTuning.FeelingLuckyTraitSpreadFireMultiplier;
                }
                if (buffManager.HasUnluckyBuff())
                {
                    chance *= TraitTuning.FeelingUnluckyTraitSpreadFireMultiplier;
                }
                if (RandomUtil.RandomChance(chance))
                {
                    // Starts a fire at the Sim's floor position.
                    FireManager.AddFire(mSim.PositionOnFloor);
                }
            }
        }

        /// <summary>
        /// Holds the resources of one burn that Dispose releases: both alarm handles, the fire and
        /// smoke effects and the looping sound. It also records whether the burn ended by timeout.
        /// </summary>
        public class BuffInstanceOnFire : BuffInstance
        {
            /// <summary>
            /// Set by OnTimeout for Sims not exempt from burning. It stops Dispose from granting an
            /// after-fire buff and lets OnRemoval re-add OnFire for Sims who cannot be killed.
            /// </summary>
            public bool TimeoutOccurred;
            public AlarmHandle SpreadFireAlarmHandle;
            public AlarmHandle OnFireAlarmHandle;
            public VisualEffect FireVfx;
            public VisualEffect SmokeVfx;
            public ObjectSound FireSound;

            public BuffInstanceOnFire()
            { }

            public BuffInstanceOnFire(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            { }

            public override BuffInstance Clone()
            {
                // The clone copies only the base fields. Handles, effects, sound and
                // TimeoutOccurred start at their defaults.
                return (new BuffInstanceOnFire(mBuff, this.mBuffGuid, this.mEffectValue, this.mTimeoutCount));
            }

            /// <summary>
            /// Stops and releases the effects and sound, then removes the extinguish interaction
            /// and both alarms. If the burn ended without a timeout, daredevils and Blizzard
            /// holders get AdrenalineRush. Other Sims get Singed unless their current interaction
            /// satisfies ExtinguishSelf, and any queued panic is cancelled.
            /// </summary>
            public override void Dispose(BuffManager bm)
            {
                FireSound.Dispose();
                FireVfx.Stop(VisualEffect.TransitionType.HardTransition);
                FireVfx.Dispose();
                SmokeVfx.Stop();
                SmokeVfx.Dispose();

                Sim actor = bm.Actor;

                actor.RemoveInteractionByType(Sim.ExtinguishSim.Singleton);

                actor.RemoveAlarm(SpreadFireAlarmHandle);
                actor.RemoveAlarm(OnFireAlarmHandle);

                if (!TimeoutOccurred)
                {
                    if ((actor.TraitManager.HasElement(TraitNames.Daredevil)) || (actor.BuffManager.HasElement(BuffNames.Blizzard)))
                    {
                        bm.AddElement(BuffNames.AdrenalineRush, Origin.FromFire);
                    }
                    else if ((bm.Actor.CurrentInteraction == null) || !bm.Actor.CurrentInteraction.SatisfiesCommodity(CommodityKind.ExtinguishSelf))
                    {
                        bm.AddElement(BuffNames.Singed, Origin.FromFire);
                    }

                    actor.InteractionQueue.CancelInteractionByType(Sim.OnFirePanic.Singleton);
                }

                base.Dispose(bm);
            }

            /// <summary>
            /// Daredevil, Blizzard and Pyromaniac Sims all get the daredevil mood value instead of
            /// the buff's own value.
            /// </summary>
            public override int EffectValueForSim(Sim actor)
            {
                if ((actor.TraitManager.HasElement(TraitNames.Daredevil)) || (actor.BuffManager.HasElement(BuffNames.Blizzard)) || actor.TraitManager.HasElement(TraitNames.Pyromaniac))
                {
                    return TraitTuning.DaredevilTraitOnFireBuffMood;
                }

                return base.EffectValueForSim(actor);
            }

            /// <summary>
            /// Re-adds the extinguish interaction after load, only when the base fixup succeeds.
            /// </summary>
            public override bool OnLoadFixup(Sim actor)
            {
                bool rVal = base.OnLoadFixup(actor);
                if (rVal)
                {
                    actor.AddInteraction(Sim.ExtinguishSim.Singleton);
                }
                return rVal;
            }
        }

        /// <summary>
        /// First delay before the daredevil alarm runs. It is virtual, so a subclass can change it
        /// while the repeat interval stays the tuning value.
        /// </summary>
        protected virtual float DareDevilFirstReactTime
        {
            get
            {
                return TraitTuning.DaredevilTraitSimExtinguishTime;
            }
        }

        /// <summary>
        /// First delay before the brave alarm runs. Its repeat interval is fixed at one minute in
        /// OnAddition.
        /// </summary>
        protected virtual float BraveSimFirstReactTime
        {
            get
            {
                return TraitTuning.BraveTraitSimExtinguishTime;
            }
        }

        public BuffOnFire(Buff.BuffData info)
            : base(info)
        { }

        public override BuffInstance CreateBuffInstance()
        {
            return (new BuffInstanceOnFire(this, this.BuffGuid, this.EffectValue, this.TimeoutSimMinutes));
        }

        /// <summary>
        /// Checks run in this order. Soaked cancels the fire: Soaked is removed and a steam effect
        /// plays. Sims trapped under rubble, SimBots, ghosts and time travelers are refused. A Sim
        /// in a fairy-house posture is taken out of that posture instead of burning. Otherwise the
        /// base check decides.
        /// </summary>
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            if (bm.HasElement(BuffNames.Soaked))
            {
                bm.RemoveElement(BuffNames.Soaked);

                VisualEffect.FireOneShotEffect("ep1SteamBuff", bm.Actor, Sim.FXJoints.Spine2, VisualEffect.TransitionType.SoftTransition);
                return false;
            }

            if (FirefighterEmergencySituation.IsSimTrappedUnderRubble(bm.Actor))
            {
                return false;
            }

            Sim sim = bm.Actor;

            if(sim != null)
            {
                if(sim.IsSimBot)
                {
                    return false;
                }
            }

            if (sim.IsGhostOrHasGhostBuff)
            {
                return false;
            }

            if (sim.TraitManager.HasElement(TraitNames.TimeTravelerHiddenTrait))
            {
                return false;
            }
            
            if (bm.Actor.Posture is IFairyHousePosture)
            {
                bm.Actor.Posture.CancelPosture(bm.Actor);
                return false;
            }

            return (base.ShouldAdd(bm, axisEffected, moodValue));
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // If the time out count is equal to the time out count specified in the buff then we just
            // caught on fire.  Only in that case may we focus on the Sim.
            bool focusOnSim = false;
            // Exact float equality with the tuned timeout. A fresh instance from
            // CreateBuffInstance starts at TimeoutSimMinutes, so only that case matches.
            if (bi.TimeoutCount == bi.mBuff.TimeoutSimMinutes)
            {
                focusOnSim = true;
            }

            Sim ea = bm.Actor;

            // Gives a sleeping Sim a script-cancel exit reason.
            if (ea.IsSleeping)
            {
                ea.AddExitReason(ExitReason.CanceledByScript);
            }

            if (ea.BuffManager.HasElement(BuffNames.Singed))
            {
                // Order matters here. The Singed scaling runs first, so the mummy, daredevil and
                // Bumbleleaf timeouts below replace the scaled value rather than being scaled.
                bi.mTimeoutCount *= kSingedBuffTimeMultiplier;
            }

            if (ea.SimDescription.IsMummy == true)
            {
                bi.mTimeoutCount = kMummyTimeoutLength;
            }
            else 
            {

                // Mummies get neither the ExtinguishSelf motive nor the extinguish interaction.
                // All other Sims get both, and OnRemoval and Dispose remove them later.
                ea.Motives.CreateMotive(ea, ea.Autonomy.InteractionScorer, CommodityKind.ExtinguishSelf);
                ea.AddInteraction(Sim.ExtinguishSim.Singleton);

                if ((ea.TraitManager.HasElement(TraitNames.Daredevil)) || (ea.BuffManager.HasElement(BuffNames.Blizzard)))
                {
                    bi.mTimeoutCount = TraitTuning.kDaredevilOnFireTimeout;
                }

                else if (ea.BuffManager.HasElement(BuffNames.HerbBumbleleaf))
                {
                    bi.mTimeoutCount = Bumbleleaf.OnFireTimeout;
                }
            }
            
            BuffInstanceOnFire bio = bi as BuffInstanceOnFire;

            bio.FireVfx = VisualEffect.Create("fireSimAdultFx");
            bio.SmokeVfx = VisualEffect.Create("fireSimAdultSmokeFx");

            bio.FireVfx.ParentTo(ea, Sim.FXJoints.Pelvis);
            bio.SmokeVfx.ParentTo(ea, Sim.FXJoints.Pelvis);

            bio.FireVfx.Start();
            bio.SmokeVfx.Start();
            bio.FireSound = new ObjectSound(ea.ObjectId, "fire_on_lp");
            bio.FireSound.StartLoop();

            // One delegate serves both alarms below, so both act on the same Sim.
            OnFireAlarmDelegate panicDelegate = new OnFireAlarmDelegate(ea);

            // Applies to daredevil or Blizzard non-mummies. Their head interaction is cancelled
            // unless it is usable while on fire, and the script exit reason is removed again
            // afterwards.
            if (((ea.TraitManager.HasElement(TraitNames.Daredevil)) || (ea.BuffManager.HasElement(BuffNames.Blizzard))) && (ea.SimDescription.IsMummy == false))
            {
                InteractionInstance currentInteraction = ea.InteractionQueue.GetHeadInteraction();

                if (((currentInteraction != null)) &&
                    (currentInteraction is IUsableWhileOnFire == false))
                {
                    ea.InteractionQueue.CancelInteraction(currentInteraction, false);
                    ea.RemoveExitReason(ExitReason.CanceledByScript);
                }

                // First run comes after DareDevilFirstReactTime minutes, then it repeats every
                // DaredevilTraitSimExtinguishTime minutes. The alarm is deleted on reset.
                bio.OnFireAlarmHandle = ea.AddAlarmRepeating(DareDevilFirstReactTime, TimeUnit.Minutes, panicDelegate.OnFireAdditionDaredevil, TraitTuning.DaredevilTraitSimExtinguishTime, TimeUnit.Minutes, "On Fire Buff: Daredevil Sim Extinguish Self", AlarmType.DeleteOnReset);
            }
            else if (((ea.IsBrave) || (ea.BuffManager.HasElement(BuffNames.OddlyPowerful))) && (ea.SimDescription.IsMummy == false))
            {
                // Brave or OddlyPowerful non-mummies drop a head interaction that is not usable
                // while on fire, the same as daredevils.
                InteractionInstance currentInteraction = ea.InteractionQueue.GetHeadInteraction();

                if (((currentInteraction != null)) &&
                    (currentInteraction is IUsableWhileOnFire == false))
                {
                    ea.InteractionQueue.CancelInteraction(currentInteraction, false);
                    ea.RemoveExitReason(ExitReason.CanceledByScript);
                }

                // First run comes after BraveSimFirstReactTime minutes, then it repeats every
                // minute.
                bio.OnFireAlarmHandle = ea.AddAlarmRepeating(BraveSimFirstReactTime, TimeUnit.Minutes, panicDelegate.OnFireAdditionBrave, 1f, TimeUnit.Minutes, "On Fire Buff: Brave Sim Extinguish Self", AlarmType.DeleteOnReset);
            }
            else
            {
                // All other Sims, mummies included, get a persisted alarm that tries to push panic
                // every minute, starting after one minute.
                bio.OnFireAlarmHandle = ea.AddAlarmRepeating(1f, TimeUnit.Minutes, panicDelegate.OnFire, 1f, TimeUnit.Minutes, "Push on fire panic", AlarmType.AlwaysPersisted);
            }

            // Called for its side effect: if the Sim is riding another Sim, the mount is made to
            // throw the rider. The return value is not needed here.
            ThrowInProgress(ea);

            if (focusOnSim)
            {
                bool shouldFocus = false;
                // Burns from sun exposure or a firewalk pit move the camera only when the Sim is
                // on the active lot or is selectable. Every other origin always focuses.
                if (bio.BuffOrigin == Origin.FromExposureToTheSun || bio.BuffOrigin == Origin.FromFirewalkPit)
                {
                    if (ea.LotCurrent == LotManager.ActiveLot)
                    {
                        shouldFocus = true;
                    }
                    else
                    {
                        if (ea.IsSelectable)
                            shouldFocus = true;
                    }
                }
                else
                {
                    shouldFocus = true;
                }

                if (shouldFocus)
                    Camera.FocusOnSim(ea);
            }

            // Spread checks repeat every kTimeBetweenFireSpreadChecks seconds for the whole burn,
            // and the alarm is persisted with the Sim.
            bio.SpreadFireAlarmHandle = ea.AddAlarmRepeating(kTimeBetweenFireSpreadChecks, TimeUnit.Seconds, panicDelegate.SpreadFire, kTimeBetweenFireSpreadChecks, TimeUnit.Seconds, "Spread Fire From Sim", AlarmType.AlwaysPersisted);
        }

        /// <summary>
        /// Disposes the instance first. It then removes the spread alarm, marks its handle invalid
        /// and drops the ExtinguishSelf motive.
        /// </summary>
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            bi.Dispose(bm);
            Sim sim = bm.Actor;
            BuffInstanceOnFire bio = bi as BuffInstanceOnFire;
            sim.RemoveAlarm(bio.SpreadFireAlarmHandle);
            bio.SpreadFireAlarmHandle = AlarmHandle.kInvalidHandle;
            sim.Motives.RemoveMotive(CommodityKind.ExtinguishSelf);

            // Adds a fixed temperature change for burns caused by sun exposure, only when
            // ProductVersion.EP8 is installed.
            if (GameUtils.IsInstalled(ProductVersion.EP8) && bio.BuffOrigin == Origin.FromExposureToTheSun)
            {
                sim.Motives.ChangeValue(CommodityKind.Temperature, SimTemperature.kTemperatureAddedAfterSpontaneouslyCombusted);
            }

            if (sim.LotCurrent != null)
            {
                // A Sim that timed out but cannot be killed is given OnFire again from fire, so
                // the burn does not simply end.
                if (!sim.CanBeKilled() && bio.TimeoutOccurred)
                {
                    bm.AddElement(BuffNames.OnFire, 1f, Origin.FromFire);
                }
            }
        }

        /// <summary>
        /// Two cases survive the timeout with nothing set: daredevil or Blizzard non-mummies, and
        /// burns from a spell. Every other Sim has TimeoutOccurred set, which suppresses the
        /// after-fire buff in Dispose, and is killed by burning if killable.
        /// </summary>
        public override void OnTimeout(BuffManager bm, BuffInstance bi, OnTimeoutReasons reason)
        {
            Sim actor = bm.Actor;

            if (((actor.TraitManager.HasElement(TraitNames.Daredevil)) || (actor.BuffManager.HasElement(BuffNames.Blizzard))) && !actor.SimDescription.IsMummy)
            {
                // ...don't die...
            }
            else if (bi.BuffOrigin == Origin.FromSpell)
            {
                // ...don't die...
            }
            else
            {
                BuffInstanceOnFire bio = bi as BuffInstanceOnFire;
                bio.TimeoutOccurred = true;
                if (actor.CanBeKilled())
                {
                    actor.Kill(SimDescription.DeathType.Burn);
                }
            }
        }

        /// <summary>
        /// Returns true when the Sim is riding another Sim. If the mount already has ThrowRider
        /// queued, nothing is added; otherwise all the mount's interactions are cancelled and a
        /// fire-priority throw of this Sim is queued next. Callers stop on true, so a rider neither
        /// extinguishes nor panics.
        /// </summary>
        private static bool ThrowInProgress( Sim sim )
        {
            if ( sim.Posture is RidingPosture )
            {
                Sim parent = sim.Posture.Container as Sim;
                if ( parent != null )
                {
                    if ( parent.InteractionQueue.HasInteractionOfType( Sim.ThrowRider.Singleton  ) )
                    {
                        return true;
                    }
                    else
                    {
                        Sim.ThrowRider.Definition definition = new Sim.ThrowRider.Definition(true);
                        InteractionInstance q = definition.CreateInstance(sim, parent, new InteractionPriority(InteractionPriorityLevel.Fire), true, false);
                        parent.InteractionQueue.CancelAllInteractions();
                        parent.InteractionQueue.AddNext(q);
                        return true;
                    }
               }
            }

            return false;
        }
    }
}
