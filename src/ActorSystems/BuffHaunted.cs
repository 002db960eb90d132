/*
 * Implements a haunting mood effect. Once the buff is applied, the Sim plays an application
 * animation, and the animation's completion callback starts a repeating cycle that calls an
 * urnstone's ghost out near the Sim every few hours. The buff instance holds the state that cycle
 * shares: the haunted Sim, the chosen urnstone, the spawn alarm, the ghost's saved social value,
 * the sleep interaction being watched, and the ghosts already counted as friends. Each spawn may
 * frighten the Sim, wake sleepers in the Sim's bed, send the ghost to wait beside the sleeping
 * Sim, and make the ghost want to socialize with the Sim. When the haunted Sim changes lot or
 * loses the buff, the ghost is sent back to its grave, and removal also cancels the alarm and
 * clears the instance's references.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Utilities;
using Queries = Sims3.Gameplay.Queries;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffHaunted : Buff
    {
        /// <summary>
        /// With kMaxTimeForGhost this bounds the random delay before the next spawn attempt; at the
        /// defaults each delay is drawn between 3 and 6 sim hours.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Positive float below kMaxTimeForGhost.  Description:  Min time to wait before spawning a ghost in sim hours.")]
        private static float kMinTimeForGhost = 3f;
        
        [Tunable]
        [TunableComment("Range: Positive float above kMinTimeForGhost.  Description:  Max time to wait before spawning a ghost in sim hours.")]
        private static float kMaxTimeForGhost = 6f;
        
        /// <summary>
        /// With kMaxDespawnTimeForGhost this bounds the random lifetime handed to the urnstone when
        /// a ghost is called out; at the defaults it is between 2 and 4 sim hours.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Positive float below kMaxDespawnTimeForGhost.  Description:  Min time to wait before de-spawning a ghost in sim hours.")]
        private static float kMinDespawnTimeForGhost = 2f;
        
        [Tunable]
        [TunableComment("Range: Positive float above kMinDespawnTimeForGhost.  Description:  Max time to wait before de-spawning a ghost in sim hours.")]
        private static float kMaxDespawnTimeForGhost = 4f;

        /// <summary>
        /// Rolled once per successful spawn. On a hit the Sim gets Terrified if it has any trait in
        /// kTraitsForTerrified and Scared otherwise, so at 0.5 about half of the spawns add neither
        /// buff.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Positive float 0.0-1.0.  Description:  The chance the haunted sim will be terrified or scared.")]
        private static float kChanceForScaredOrTerrified = 0.5f;

        [Tunable]
        [TunableComment("Description:  Traits that will make the Scared a Terrified mood let.")]
        public static TraitNames[] kTraitsForTerrified = { TraitNames.Coward, TraitNames.Excitable, TraitNames.Insane, TraitNames.Neurotic,
            TraitNames.OverEmotional, TraitNames.Unlucky };

        /// <summary>
        /// A sleeper is woken only when its energy is strictly above this value, so at 10 a Sim
        /// with exactly 10 energy keeps sleeping.
        /// </summary>
        [Tunable]
        [TunableComment("Float in range 0 to 100.  The minimum energy the sim must have to be woken up at all.")]
        private static float kRequiredEnergyForSimToWakeUp = 10f;

        /// <summary>
        /// Written onto the ghost's social motive at each spawn so the ghost is strongly driven to
        /// socialize; the earlier value is saved first in mGhostOrignalSocialMotive.
        /// </summary>
        [Tunable]
        [TunableComment("Float in range -100 to 100.  The social motive the ghost will drop to when haunting a sim.")]
        private static float kGhostsSocialMotive = -80f;

        /// <summary>
        /// Weight of the ghost's short-term desire to socialize with the haunted Sim; OnRemoval
        /// takes that desire away again.
        /// </summary>
        [TunableComment("Range: positive decimals  Description: the bonus to give social interactions when the ghost is haunting a sim.")]
        private static float kHauntedSimAutonomyBoost = 3000f;

        /// <summary>
        /// When true, the ghost's social motive is disabled right after being set, holding it at
        /// kGhostsSocialMotive; OnRemoval then restores the saved value and re-enables the motive.
        /// </summary>
        [TunableComment("Range: true/false  Description: lock the ghosts social motive")]
        private static bool kLockGhostSocialMotive = false;

        /// <summary>
        /// Upper bound on how long GhostWakeSleepingSim keeps the ghost beside the sleeper. The
        /// loop ends sooner if the sleeper leaves the sleep interaction that was recorded for it.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Positive float.  The number of sim minutes the ghost will wait for the sleepers to awake.")]
        private static float kGhostAwakeSleeperTime = 10f;

        /// <summary>
        /// Tested on every pass of the wait loop, so during one wait the ghost may play the scare
        /// animation several times.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Positive float 0.0-1.0.  The chance the ghost will scare the sleeping sim while waiting to awaken.")]
        private static float kGhostScareSleeperChance = 0.3f;

        /// <summary>
        /// Hidden interaction the ghost runs on the haunted Sim while that Sim sleeps. The ghost
        /// faces the sleeper and waits, sometimes playing a scare animation, until the sleep ends,
        /// the time runs out or a script cancels it.
        /// </summary>
        public class GhostWakeSleepingSim : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, GhostWakeSleepingSim>
            {
                /// <summary>
                /// Always available; WakeUpSleepers decides when it is pushed.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString("Gameplay/ActorSystems/BuffHaunted/GhostWakeSleepingSim:InteractionName");
                }
            }

            /// <summary>
            /// Returns false without acting if the target no longer has the haunted buff, because
            /// the recorded sleep interaction is stored on that buff instance.
            /// </summary>
            protected override bool Run()
            {
                bool returnVal = false;
                BuffInstanceHaunted bih = Target.BuffManager.GetElement(BuffNames.Haunted) as BuffInstanceHaunted;
                if (bih != null)
                {
                    Actor.RouteTurnToFace(Target.Position);
                    // Exit reasons are cleared so that CanceledByScript, which the loop uses as
                    // its own stop signal, only counts when it is set during this run.
                    Actor.ClearExitReasons();
                    long start = SimClock.CurrentTicks;
                    // The deadline is computed once, while start is refreshed on each pass. With
                    // the default 10, the loop runs until the sim clock passes the starting time
                    // plus 10 sim minutes.
                    long end = start + SimClock.ConvertToTicks(kGhostAwakeSleeperTime, TimeUnit.Minutes);
                    while (start < end && !Actor.HasExitReason(ExitReason.CanceledByScript))
                    {
                        if (RandomUtil.RandomChance01(kGhostScareSleeperChance))
                        {
                            Actor.PlaySoloAnimation("a_ghost_scare_x", true, (ProductVersion)0x4000);
                        }

                        // Once the target's current interaction differs from the one
                        // WakeUpSleepers recorded, the sleeper has woken or moved on; setting the
                        // exit reason ends the loop at its next check.
                        if (Target.InteractionQueue.GetCurrentInteraction() != bih.mIISleep)
                        {
                            Actor.AddExitReason(ExitReason.CanceledByScript);
                        }

                        // Yields the script between checks so sim time can advance while the ghost
                        // waits.
                        Sims3.SimIFace.Simulator.Sleep(120);
                        start = SimClock.CurrentTicks;
                    }
                    returnVal = true;
                }
                return returnVal;
            }
        }
        
        /// <summary>
        /// Per-Sim state of the haunting, shared by the spawn alarm, the wake-up interaction, the
        /// lot-change handler and the buff's add and remove hooks.
        /// </summary>
        public class BuffInstanceHaunted : BuffInstance
        {
            public Sim mHauntedSim;
            /// <summary>
            /// True when the last GhostSpawn call reported that the ghost came out.
            /// </summary>
            private bool mGhostIsActive;

            /// <summary>
            /// Handle of the pending spawn alarm; it is reset to kInvalidHandle whenever that alarm
            /// is removed.
            /// </summary>
            public AlarmHandle mSpawnGhostAlarm = AlarmHandle.kInvalidHandle;

            public Urnstone mUrnStone;

            public float mGhostOrignalSocialMotive;

            /// <summary>
            /// Sleep interaction the haunted Sim was running at the latest spawn, or null if it was
            /// not sleeping; GhostWakeSleepingSim compares the Sim's current interaction against
            /// it.
            /// </summary>
            public InteractionInstance mIISleep;

            /// <summary>
            /// Ghosts already recorded as friends of the haunted Sim; stays null until the first
            /// one is added.
            /// </summary>
            public List<Sim> mGhostsAlreadyFriendlyWith;
            
            public BuffInstanceHaunted()
            {
            }
            public BuffInstanceHaunted(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }
            public override BuffInstance Clone()
            {
                // Copies only the constructor values, so the haunted Sim, urnstone, alarm and
                // other runtime fields start empty in the clone.
                return new BuffInstanceHaunted(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            /// <summary>
            /// Runs first after the application animation and afterwards from its own alarm. It
            /// reuses the urnstone chosen earlier or picks a new one, and when that urnstone has no
            /// ghost out it spawns one at the Sim's position and lot and applies the haunting
            /// effects. Whether or not a ghost appeared, it always reschedules itself, so the cycle
            /// continues until OnRemoval removes the alarm.
            /// </summary>
            public void SpawnGhost()
            {
                FindUrnstone();
                if (mUrnStone != null && mUrnStone.MyGhost == null)
                {
                    float despawnTime = RandomUtil.GetFloat(kMinDespawnTimeForGhost, kMaxDespawnTimeForGhost);
                    // GhostSpawn reports success, and every effect below depends on it because
                    // they all use MyGhost.
                    mGhostIsActive = mUrnStone.GhostSpawn(false, mHauntedSim.Position, mHauntedSim.LotCurrent,
                        false, despawnTime);

                    if (mGhostIsActive)
                    {
                        AreHauntedNewlyFriends();
                        // Called after the spawn so that MyGhost exists when the ghost's wake-up
                        // interaction is pushed.
                        WakeUpSleepers();

                        if (RandomUtil.RandomChance01(kChanceForScaredOrTerrified))
                        {
                            if (mHauntedSim.TraitManager.HasAnyElement(kTraitsForTerrified))
                            {
                                mHauntedSim.BuffManager.AddElement(BuffNames.Terrified, Origin.FromGhostHaunting);
                            }
                            else
                            {
                                mHauntedSim.BuffManager.AddElement(BuffNames.Scared, Origin.FromGhostHaunting);
                            }
                        }

                        // Saved before being overwritten so OnRemoval can put it back when the
                        // motive is locked.
                        mGhostOrignalSocialMotive = mUrnStone.MyGhost.Motives.GetValue(CommodityKind.Social);
                        mUrnStone.MyGhost.Motives.SetValue(CommodityKind.Social, kGhostsSocialMotive);
                        mUrnStone.MyGhost.SocialComponent.AddShortTermDesireToSocializeWith(mHauntedSim,
                            kHauntedSimAutonomyBoost);

                        if (kLockGhostSocialMotive)
                        {
                            mUrnStone.MyGhost.Motives.DisableMotive(CommodityKind.Social);
                        }

                        // Reports the sighting with the haunted Sim as the actor and the ghost as
                        // the target object.
                        Sims3.Gameplay.EventSystem.EventTracker.SendEvent(EventTypeId.kSawAGhost, (IActor)mHauntedSim,
                            (IGameObject)mUrnStone.MyGhost);
                    }
                }

                // The old alarm is removed before a new one is added, so each instance keeps a
                // single pending spawn alarm.
                mHauntedSim.RemoveAlarm(mSpawnGhostAlarm);
                mSpawnGhostAlarm = AlarmHandle.kInvalidHandle;
                // For example, a draw of 4.5 schedules the next call 4.5 sim hours from now. The
                // alarm is always persisted and is marked as yielding.
                float alarmTime = RandomUtil.GetFloat(kMinTimeForGhost, kMaxTimeForGhost);
                mSpawnGhostAlarm = mHauntedSim.AddAlarm(alarmTime, TimeUnit.Hours, SpawnGhost,
                       "Haunted Ghost Spawner", AlarmType.AlwaysPersisted);
                mHauntedSim.AlarmWillYield(mSpawnGhostAlarm);
            }

            /// <summary>
            /// Returns true only the first time a given ghost is found to be friends with the
            /// haunted Sim, and records that ghost so later calls for it return false. Returns
            /// false when the urnstone, the ghost or the Sim is missing, or when Get, called with
            /// its create flag off, yields no relationship.
            /// </summary>
            public bool AreHauntedNewlyFriends()
            {
                if (mUrnStone != null && mUrnStone.MyGhost != null &&
                    mHauntedSim != null)
                {
                    Relationship r = Relationship.Get(mHauntedSim,
                        mUrnStone.MyGhost, false);
                    if (r != null)
                    {
                        if (r.AreFriends())
                        {
                            if (mGhostsAlreadyFriendlyWith == null ||
                                !mGhostsAlreadyFriendlyWith.Contains(mUrnStone.MyGhost))
                            {
                                CreateFriendshipList();
                                return true;
                            }
                        }
                    }
                }
                return false;
            }

            private void CreateFriendshipList()
            {
                if (mGhostsAlreadyFriendlyWith == null)
                {
                    mGhostsAlreadyFriendlyWith = new List<Sim>();
                }
                mGhostsAlreadyFriendlyWith.Add(mUrnStone.MyGhost);
            }

            /// <summary>
            /// Interrupts sleep when the ghost arrives. The haunted Sim and the Sim in the other
            /// part of the same bed are each woken only if asleep, without HeavySleeper, and above
            /// kRequiredEnergyForSimToWakeUp energy. The ghost is sent to wait beside the haunted
            /// Sim whenever that Sim was asleep without HeavySleeper, even if its energy was too
            /// low to wake.
            /// </summary>
            public void WakeUpSleepers()
            {
                // Cleared on each call so a sleep recorded at an earlier spawn is never compared
                // against.
                mIISleep = null;
                if (mHauntedSim.IsSleeping && !mHauntedSim.TraitManager.HasElement(TraitNames.HeavySleeper))
                {
                    mIISleep = mHauntedSim.InteractionQueue.GetCurrentInteraction();
                    float energy = mHauntedSim.Motives.GetValue(CommodityKind.Energy);
                    if (energy > kRequiredEnergyForSimToWakeUp)
                    {
                        // Cancels the interaction at index 0, which is the sleep recorded just
                        // above.
                        mHauntedSim.InteractionQueue.CancelNthInteraction(0, false, ExitReason.CanceledByScript);
                    }
                }
                // The bed partner is checked whether or not the haunted Sim itself slept; a
                // partner is woken by the same rules but is not watched by the ghost.
                IBed bed = mHauntedSim.Posture.Container as IBed;
                if (bed != null)
                {
                    Sim otherSlept = bed.PartComponent.GetSimInOtherPart(mHauntedSim);
                    if (otherSlept != null && otherSlept.IsSleeping &&
                        !otherSlept.TraitManager.HasElement(TraitNames.HeavySleeper))
                    {
                        float energy = otherSlept.Motives.GetValue(CommodityKind.Energy);
                        if (energy > kRequiredEnergyForSimToWakeUp)
                        {
                            otherSlept.InteractionQueue.CancelNthInteraction(0, false, ExitReason.CanceledByScript);
                        }
                    }
                }

                if (mIISleep != null && mUrnStone != null && mUrnStone.MyGhost != null)
                {
                    // Created with the haunted Sim as the target and the ghost as the actor, at
                    // critical NPC priority, and flagged Hidden before being pushed as a
                    // continuation.
                    GhostWakeSleepingSim myGhostInteract = GhostWakeSleepingSim.Singleton.CreateInstance(mHauntedSim,
                        mUrnStone.MyGhost, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), true,
                                                                 false) as GhostWakeSleepingSim;
                    myGhostInteract.Hidden = true;
                    mUrnStone.MyGhost.InteractionQueue.PushAsContinuation(myGhostInteract, true);
                }
            }

            /// <summary>
            /// Searches only while no urnstone is held. Candidates need a dead Sim's description
            /// and no ghost already out, and one is picked at random. If none qualify, mUrnStone
            /// stays null and the next SpawnGhost searches again.
            /// </summary>
            public void FindUrnstone()
            {
                if (mUrnStone == null && Queries.CountObjects<Urnstone>() > 0)
                {
                    List<Urnstone> list = new List<Urnstone>();
                    foreach (Urnstone urnstone in Sims3.Gameplay.Queries.GetObjects<Urnstone>())
                    {
                        if (urnstone.DeadSimsDescription != null && urnstone.MyGhost == null)
                        {
                            list.Add(urnstone);
                        }
                    }
                    if (list != null && list.Count > 0)
                    {
                        mUrnStone = RandomUtil.GetRandomObjectFromList(list);
                    }
                }
            }

            /// <summary>
            /// Queues the ghost's return to its grave at MaxDeath priority ahead of its other
            /// queued work, unless the ghost has the BeAngryGhost motive, in which case the ghost
            /// is left where it is.
            /// </summary>
            public void DeSpawnGhost()
            {
                if (mUrnStone != null && mUrnStone.MyGhost != null)
                {
                    if (mUrnStone.MyGhost.Motives == null ||
                        !mUrnStone.MyGhost.Motives.HasMotive(CommodityKind.BeAngryGhost))
                    {
                        InteractionInstance returnToGrave = Urnstone.ReturnToGrave.Singleton.CreateInstance
                            (Urnstone.FindGhostsGrave(mUrnStone.MyGhost), mUrnStone.MyGhost,
                             new InteractionPriority(InteractionPriorityLevel.MaxDeath), true, false);
                        mUrnStone.MyGhost.InteractionQueue.AddNext(returnToGrave);
                    }
                }
            }

            /// <summary>
            /// Subscribed to the global lot-change event, so moves by other Sims are ignored. When
            /// the haunted Sim changes lot the ghost is sent home, but the spawn alarm keeps
            /// running, so a later spawn appears on the Sim's new lot.
            /// </summary>
            public void OnSimLotChanged(Sim s, Lot oldLot, Lot newLot)
            {
                if (s == mHauntedSim)
                {
                    DeSpawnGhost();
                }
            }
        }

        public BuffHaunted(BuffData info)
            : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            // construct the buff instance with all relevant fields copied from this buff
            return new BuffInstanceHaunted(this, base.BuffGuid, base.EffectValue, base.TimeoutSimMinutes);
        }

        /// <summary>
        /// Ties the instance to its Sim and queues the application animation next; spawning and the
        /// lot-change subscription wait for PostAnimationCallback.
        /// </summary>
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            BuffInstanceHaunted thisInstance = bi as BuffInstanceHaunted;
            thisInstance.mHauntedSim = bm.Actor;
            PlayBuffApplicationAnimation pbaa =
                CreateAnimationInteraction(bm, bi, "a_buff_haunted_x", false, (ProductVersion)0x4000);
            pbaa.PostAnimationCallback += new PlayBuffApplicationAnimation.AnimInteractionCallback(PostAnimationCallback);
            bm.Actor.InteractionQueue.AddNext(pbaa);
        }

        /// <summary>
        /// Tears the haunting down in order: it cancels the spawn alarm so no new ghost appears,
        /// drops the lot-change handler, sends the current ghost home and takes back the ghost's
        /// urge to socialize with the Sim. The saved social value is written back only when the
        /// lock flag is set; otherwise the ghost keeps its current value. References are cleared
        /// last, after every step that reads them.
        /// </summary>
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            BuffInstanceHaunted thisInstance = bi as BuffInstanceHaunted;
            bm.Actor.RemoveAlarm(thisInstance.mSpawnGhostAlarm);
            thisInstance.mSpawnGhostAlarm = AlarmHandle.kInvalidHandle;
            thisInstance.mIISleep = null;
            Sim.OnLotChangedEvent -= new Sim.OnLotChanged(thisInstance.OnSimLotChanged);
            thisInstance.DeSpawnGhost();
            if (thisInstance.mUrnStone != null && thisInstance.mUrnStone.MyGhost != null)
            {
                thisInstance.mUrnStone.MyGhost.SocialComponent.RemoveShortTermDesireToSocializeWith(thisInstance.mHauntedSim);
                if (kLockGhostSocialMotive)
                {
                    thisInstance.mUrnStone.MyGhost.Motives.SetValue(CommodityKind.Social, thisInstance.mGhostOrignalSocialMotive);
                    thisInstance.mUrnStone.MyGhost.Motives.EnableMotive(CommodityKind.Social);
                }
            }

            if (thisInstance.mGhostsAlreadyFriendlyWith != null)
            {
                thisInstance.mGhostsAlreadyFriendlyWith.Clear();
                thisInstance.mGhostsAlreadyFriendlyWith = null;
            }

            thisInstance.mUrnStone = null;
            thisInstance.mHauntedSim = null;
            base.OnRemoval(bm, bi);
        }

        /// <summary>
        /// Runs when the application animation finishes and starts the spawn cycle. Removing the
        /// handler before adding it keeps one subscription per instance, because delegates built
        /// from the same instance method compare equal.
        /// </summary>
        private void PostAnimationCallback(BuffManager bm, BuffInstance bi)
        {
            BuffInstanceHaunted thisInstance = bi as BuffInstanceHaunted;
            thisInstance.SpawnGhost();
            Sim.OnLotChangedEvent -= new Sim.OnLotChanged(thisInstance.OnSimLotChanged);
            Sim.OnLotChangedEvent += new Sim.OnLotChanged(thisInstance.OnSimLotChanged);
        }
    }
}
