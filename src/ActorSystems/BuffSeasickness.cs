/*
 * Implements a seasickness buff that, while active, runs a repeating alarm. At each check, the
 * alarm may make the sim vomit. The sim prefers vomiting over the side of a shared boat it is
 * sitting in. Otherwise it uses the best nausea-relief action on the lot, and as a last resort it
 * throws up in place. The alarm isn't persisted, so OnLoadFixup rebuilds it after loading. When
 * the buff is removed on a houseboat that is still moving, a new seasickness alarm is set for the
 * sim. Sims with the StrongStomach trait never get the buff.
 */
using System;
using Sims3.UI;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.CAS;

using Sims3.Metadata;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.SimIFace;

using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Objects.Island;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffSeasickness : Buff
    {

        public BuffSeasickness(Buff.BuffData info) : base(info)
        {
        }


        public class BuffInstanceBuffSeasickness : BuffInstance
        {
            /// <summary>
            /// Set through SetTargetSim and read by the vomit callback through
            /// TargetSim.CreatedSim.
            /// </summary>
            private SimDescription mTargetSim;

            public BuffInstanceBuffSeasickness()
            {
            }
            public BuffInstanceBuffSeasickness(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) 
                : base (buff, buffGuid, effectValue, timeoutCount)
            {
            }
            public override void SetTargetSim(SimDescription targetSim)
            {
                mTargetSim = targetSim;
            }
            public override BuffInstance Clone()
            {
                // Only the base buff values carry over. The target and alarm aren't copied.
                return new BuffInstanceBuffSeasickness(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }
            public override void Dispose(BuffManager bm)
            {
                RemoveVomitAlarm(bm);
                base.Dispose(bm);
            }
            public override SimDescription TargetSim
            {
                get { return mTargetSim; }
            }

            public void SetVomitAlarm(BuffManager bm)
            {
                // Removes any existing alarm first, so calling this again never leaves two
                // repeating checks running.
                RemoveVomitAlarm(bm);

                
                mVomitAlarm = bm.Actor.AddAlarmRepeating(kVomitCheckInterval, TimeUnit.Minutes,
                new AlarmTimerCallback(VomitIntervalCallback), "Vomit check",
                AlarmType.NeverPersisted);
            }
            public void RemoveVomitAlarm(BuffManager bm)
            {
                if (mVomitAlarm != AlarmHandle.kInvalidHandle)
                {
                    bm.Actor.RemoveAlarm(mVomitAlarm);
                    mVomitAlarm = AlarmHandle.kInvalidHandle;
                }
            }
            
            /// <summary>
            /// Not saved with the instance. OnLoadFixup creates a new alarm after loading.
            /// </summary>
            [Persistable(false)]
            AlarmHandle mVomitAlarm = AlarmHandle.kInvalidHandle;
            
            
            public override bool OnLoadFixup(Sim actor)
            {
                SetVomitAlarm(actor.BuffManager);
                return base.OnLoadFixup(actor);
            }

            void VomitIntervalCallback()
            {
                // At the defaults (0.25 every 15 minutes), a sim vomits on average once per four
                // checks, about once an hour.
                if (RandomUtil.RandomChance01(kVomitChance))
                {
                    Sim sim = TargetSim.CreatedSim;
                    if (sim != null)
                    {
                        InteractionInstance index = null;

                        Boat boat = null;
                        if (sim.Posture is SittingInBoat == true)
                        {
                            boat = (sim.Posture as SittingInBoat).Container as BoatMultipleOccupancy;

                            // Taxis and boats that aren't multi-occupancy leave index null, so the
                            // sim falls through to the lot search.
                            if ((boat != null) && (!(boat is BoatTaxi)))
                            {
                                index = Boat.VomitBoat.Singleton.CreateInstance(boat, sim, new InteractionPriority(InteractionPriorityLevel.High), false, false);
                            }

                        }
                        if (index == null)
                        {

                            // Asks autonomy for the best RelieveNausea action on the current lot
                            // among active and free sim interactions.
                            index = sim.Autonomy.FindBestActionForCommodityOnLot(CommodityKind.RelieveNausea, sim.LotCurrent, AutonomySearchType.ActiveSimInteractions | AutonomySearchType.ActiveAndFreeSimInteractions);

                            if (index != null)
                            {
                                // A found action is made non-cancellable and raised to High
                                // priority, so the vomit isn't skipped.
                                index.CancellableByPlayer = false;
                                index.SetPriority(InteractionPriorityLevel.High);
                            }
                            else
                            {
                                BuffNauseous.ThrowUpOutside tuo = BuffNauseous.ThrowUpOutside.Singleton.CreateInstance(sim, sim, new InteractionPriority(InteractionPriorityLevel.High), false, false) as BuffNauseous.ThrowUpOutside;
                                if (tuo != null)
                                {
                                    // The fallback is told to vomit on the spot instead of going
                                    // outside.
                                    tuo.VomitInPlace = true;
                                }
                                index = tuo;
                            }
                        }

                        if (index != null)
                        {
                            // Queued next so it runs right after the current interaction.
                            sim.InteractionQueue.AddNext(index);
                        }
                    }
                }
            }
        }


        #region Tunables
                
        [Tunable]
        [TunableComment("Unit: Sim minutes; Interval at which we check to see if the sim should vomit. GPE default: 15")]
        public static float kVomitCheckInterval = 15;
        [Tunable]
        [TunableComment("Range: 0-1.0; Chance to vomit at each vomit check interval. GPE default: .25")]
        public static float kVomitChance = .25f;
        #endregion
        #region Overrides

        public override BuffInstance CreateBuffInstance()
        {
            BuffInstanceBuffSeasickness newBuff = new BuffInstanceBuffSeasickness(this, BuffGuid, EffectValue, TimeoutSimMinutes);

            return newBuff;
        }
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            BuffInstanceBuffSeasickness bibs = bi as BuffInstanceBuffSeasickness;
            if (bibs != null)
            {
                // Starts the repeating check before the base addition runs.
                bibs.SetVomitAlarm(bm);
            }
            base.OnAddition(bm, bi, travelReaddition);
        }
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            BuffInstanceBuffSeasickness bibs = bi as BuffInstanceBuffSeasickness;
            if (bibs != null)
            {
                bibs.RemoveVomitAlarm(bm);
            }

            // If the sim is on a houseboat that is still routing, a fresh seasickness alarm is
            // set, so the sickness can return while the boat keeps moving.
            if (bm.Actor.LotCurrent.IsHouseboatLot() == true)
            {
                Houseboat houseboat = bm.Actor.LotCurrent.GetHouseboat();

                if (houseboat.CurrentStatus == Houseboat.Status.Routing)
                {
                    Seasickness.AddSeasicknessAlarm(houseboat, bm.Actor);
                }
            }
            base.OnRemoval(bm, bi);
        }
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            // Decided only by the StrongStomach trait; the base ShouldAdd rules aren't consulted.
            if (bm.Actor.TraitManager.HasElement(TraitNames.StrongStomach))
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        #endregion
    }
}
