/*
 * Implements the sick-and-tired buff, the first stage of the pestilence curse, and the fly-swarm
 * logic it shares with the plague. ShouldAdd refuses the buff to sims that are protected or
 * already plagued. OnAddition zeroes the tracked motives and queues an immediate coughing fit.
 * OnRemoval turns the buff into either Immunity or the plague, using the same protecting buffs as
 * ShouldAdd. CheckForStartStopFlySwarmEffect records each energy or hygiene value reported for a
 * sick or plagued sim, starts a fly swarm and disgust broadcaster when a value drops below its
 * limit, and stops them once both are above. DisgustSims is the broadcaster's per-sim callback,
 * and it can spread this buff.
 */
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffSickAndTired : Buff
    {
        /// <summary>
        /// Both limits are compared strictly. A reported value below its limit starts the swarm,
        /// and the swarm stops only when each value is above its own limit. A value of exactly -30
        /// does neither.
        /// </summary>
        [Tunable, TunableComment("Range: -100 to 100.  Description:  When Hygiene drops below this value, swarm of flies will surround player.  Both SickAndTired and PestilencePlague.")]
        static int kMaxHygieneForFlySwarm = -30;

        public static int MaxHygieneForFlySwarm
        {
            get { return kMaxHygieneForFlySwarm; }
        }

        [Tunable, TunableComment("Range: -100 to 100.  Description:  When Energy drops below this value, swarm of flies will surround player.  Both SickAndTired and PestilencePlague.")]
        static int kMaxEnergyForFlySwarm = -30;

        public static int MaxEnergyForFlySwarm
        {
            get { return kMaxEnergyForFlySwarm; }
        }

        /// <summary>
        /// Parameters for the broadcaster created with the swarm and during each CoughingFit. Its
        /// callback is DisgustSims.
        /// </summary>
        [Tunable, TunableComment("Broadcaster for nearby sims when pestilence plagued sim has swarm of flies around them.")]
        static ReactionBroadcasterParams kDisgustSimsBroadcasterParams = new ReactionBroadcasterParams();

        public static ReactionBroadcasterParams DisgustSimsBroadcasterParams
        {
            get { return kDisgustSimsBroadcasterParams; }
        }

        /// <summary>
        /// The four chances below are percentages from 0 to 100, rolled separately in DisgustSims,
        /// so one nearby sim can get several outcomes at once.
        /// </summary>
        [Tunable, TunableComment("Range: 0 to 100.  Description:  Chance nearby sims will get disgusted buff when Pestilence plagued sim has low hygiene.")]
        static float kChanceForDisgustedBuff = 30f;

        public static float ChanceForDisgustedBuff
        {
            get { return kChanceForDisgustedBuff; }
        }

        [Tunable, TunableComment("Range: 0 to 100.  Description:  Chance nearby sims will get nauseous buff when Pestilence plagued sim has low hygiene.")]
        static float kChanceForNauseousBuff = 30f;

        public static float ChanceForNauseousBuff
        {
            get { return kChanceForNauseousBuff; }
        }

        [Tunable, TunableComment("Range: 0 to 100.  Description:  Chance nearby sims will get Sick and Tired buff when Pestilence plagued sim has low hygiene.")]
        static float kChanceForSickAndTiredBuff = 10f;

        public static float ChanceForSickAndTiredBuff
        {
            get { return kChanceForSickAndTiredBuff; }
        }

        [Tunable, TunableComment("Range: 0 to 100.  Description:  Chance nearby sims will flee when Pestilence plagued sim has low hygiene.")]
        static float kChanceForFlee = 40f;

        public static float ChanceForFlee
        {
            get { return kChanceForFlee; }
        }

        public class BuffInstanceSickAndTired : BuffInstance
        {
            public VisualEffect mEffect = null;
            public ReactionBroadcaster mDisgustBroadcaster = null;
            /// <summary>
            /// Last reported hygiene and energy. They let a change in one motive be judged together
            /// with the other motive's stored value.
            /// </summary>
            public int currentHygiene;
            public int currentEnergy;

            public BuffInstanceSickAndTired()
            { }

            public BuffInstanceSickAndTired(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                // Only the constructor values are copied. The effect, broadcaster and tracked
                // motives of the copy start at their field defaults.
                return new BuffInstanceSickAndTired(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            /// <summary>
            /// Frees the swarm effect and broadcaster if present and nulls them, so a repeated call
            /// finds nothing to free.
            /// </summary>
            public override void Dispose(BuffManager bm)
            {
                if (mEffect != null)
                {
                    mEffect.Stop();
                    mEffect.Dispose();
                    mEffect = null;
                }

                if (mDisgustBroadcaster != null)
                {
                    mDisgustBroadcaster.Dispose();
                    mDisgustBroadcaster = null;
                }
            }
        }

        public BuffSickAndTired(Buff.BuffData info)
            : base(info)
        { }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            // We don't need to add it if we already have immunity or the plague.
            if (bm.HasElement(BuffNames.Immunity) ||
               (bm.HasElement(BuffNames.BathedInSunlight)) ||
               (bm.HasElement(BuffNames.PestilencePlague)) )
            {
                // BathedInSunlight also blocks the buff; it plays the same shielding role in
                // OnRemoval.
                return false;
            }

            // LifeIsSweet together with Spicy or TooSpicy also shields the sim. This is the same
            // test OnRemoval uses to grant Immunity.
            if (bm.HasElement(BuffNames.LifeIsSweet) &&
                (bm.HasElement(BuffNames.Spicy) ||
                bm.HasElement(BuffNames.TooSpicy)) )
            {
                return false;
            }
 

            return base.ShouldAdd(bm, axisEffected, moodValue);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            BuffInstanceSickAndTired bist = bi as BuffInstanceSickAndTired;

            if (bist != null)
            {
                // Reset the tracked motive values
                bist.currentEnergy = 0;
                // Zeroed so the fly-swarm check treats an unreported motive as 0, which is above
                // the default limits.
                bist.currentHygiene = 0;
            }

            // The coughing fit is queued at once at high priority. The plague's own fits start
            // only after its onset alarm.
            bm.Actor.InteractionQueue.AddNext(BuffPestilencePlague.CoughingFit.Singleton.CreateInstance(bm.Actor, bm.Actor, new InteractionPriority(InteractionPriorityLevel.High), true, false));
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceSickAndTired(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            // Examples: LifeIsSweet with Spicy, or BathedInSunlight alone, leads to Immunity.
            // LifeIsSweet without either spicy buff leads to the plague.
            bool addTooSpicyAndLifeIsSweetImmunity = (bm.HasElement(BuffNames.LifeIsSweet) &&
                                                      (bm.HasElement(BuffNames.TooSpicy) ||
                                                       bm.HasElement(BuffNames.Spicy)));
            addTooSpicyAndLifeIsSweetImmunity |= (bm.HasElement(BuffNames.BathedInSunlight));

            if (addTooSpicyAndLifeIsSweetImmunity)
            {
                // Sick and tired gives us the Curse of Pestilence. If we already have a
                // TooSpicy/LifeIsSweet or BathedInSunlight Buff, we get full immunity.
                bm.AddElement(BuffNames.Immunity, Origin.FromPestilenceCurse);
            }
            else
            {
                // Sick and tired gives us the Curse of Pestilence. We don't have TooSpicy/LifeIsSweet
                // so we contract the plague.
                bm.AddElement(BuffNames.PestilencePlague, Origin.FromPestilenceCurse);
            }
            // The instance is disposed only after the follow-up buff is added, which frees the
            // swarm effect and broadcaster.
            bi.Dispose(bm);
        }

        // Broadcasted to sims near a Pestilence Plagued sim when they have a swarm of flies around them.
        public static void DisgustSims(Sim sim, ReactionBroadcaster broadcaster)
        {
            // Sims may or may not be affected by the disgust level.
            if (RandomUtil.RandomChance(ChanceForDisgustedBuff))
            {
                sim.BuffManager.AddElement(BuffNames.Disgusted, Origin.FromPlaguedSim);
            }

            // Sims may or may not be affected by the nauseous level.
            if (RandomUtil.RandomChance(ChanceForNauseousBuff))
            {
                sim.BuffManager.AddElement(BuffNames.Nauseous, Origin.FromPlaguedSim);
            }

            // Sims may or may not be affected by the sick and tired level.
            if (RandomUtil.RandomChance(ChanceForSickAndTiredBuff))
            {
                sim.BuffManager.AddElement(BuffNames.SickAndTired, Origin.FromPlaguedSim);
            }

            // A fleeing sim first plays a Repel reaction toward the broadcasting object at
            // user-directed priority, and is then sent home.
            if (RandomUtil.RandomChance(ChanceForFlee))
            {
                sim.PlayReaction(ReactionTypes.Repel, new InteractionPriority(InteractionPriorityLevel.UserDirected), broadcaster.BroadcastingObject as GameObject, ReactionSpeed.AfterInteraction);
                Sim.MakeSimGoHome(sim, false);
            }
        }

        // Should be called anytime the sim hygiene or energy is changed.
        public static void CheckForStartStopFlySwarmEffect(Sim sim, CommodityKind commodity, int curValue)
        {
            // Local copy of whichever instance's effect is found. It is used only to tell whether
            // a swarm is already running.
            VisualEffect mEffect = null;
            int otherCurValue = 0;
            int levelLimitValue = 0;
            int otherLevelLimitValue = 0;
            BuffInstanceSickAndTired bist = null;
            BuffPestilencePlague.BuffInstancePestilencePlague bipp = null;

            // SickAndTired is checked first, so for a sim holding both buffs only the
            // sick-and-tired instance is updated.
            if (sim.BuffManager.HasElement(BuffNames.SickAndTired))
            {
                bist = sim.BuffManager.GetElement(BuffNames.SickAndTired) as BuffInstanceSickAndTired;

                if (bist != null)
                {
                    // Example with the defaults: energy reported as -40 while stored hygiene is 0
                    // sets levelLimitValue to -30, and since -40 < -30 the swarm starts below.
                    if (commodity == CommodityKind.Energy)
                    {
                        bist.currentEnergy = curValue;
                        otherCurValue = bist.currentHygiene;
                        levelLimitValue = MaxEnergyForFlySwarm;
                        otherLevelLimitValue = MaxHygieneForFlySwarm;
                    }
                    else if (commodity == CommodityKind.Hygiene)
                    {
                        bist.currentHygiene = curValue;
                        otherCurValue = bist.currentEnergy;
                        levelLimitValue = MaxHygieneForFlySwarm;
                        otherLevelLimitValue = MaxEnergyForFlySwarm;
                    }
                    mEffect = bist.mEffect;
                }
            }
            else if (sim.BuffManager.HasElement(BuffNames.PestilencePlague))
            {
                bipp = sim.BuffManager.GetElement(BuffNames.PestilencePlague) as BuffPestilencePlague.BuffInstancePestilencePlague;

                if (bipp != null)
                {
                    if (commodity == CommodityKind.Energy)
                    {
                        bipp.currentEnergy = curValue;
                        otherCurValue = bipp.currentHygiene;
                        levelLimitValue = MaxEnergyForFlySwarm;
                        otherLevelLimitValue = MaxHygieneForFlySwarm;
                    }
                    else if (commodity == CommodityKind.Hygiene)
                    {
                        bipp.currentHygiene = curValue;
                        otherCurValue = bipp.currentEnergy;
                        levelLimitValue = MaxHygieneForFlySwarm;
                        otherLevelLimitValue = MaxEnergyForFlySwarm;
                    }
                    mEffect = bipp.mEffect;
                }
            }

            // A swarm starts only when none is running, so repeated low readings do not stack
            // effects. If the sim has neither buff, both instances stay null and nothing starts or
            // stops.
            if (curValue < levelLimitValue)
            {
                if (mEffect == null)
                {
                    // Start Effect
                    if (bist != null)
                    {
                        // The swarm is parented to the pelvis and paired with a disgust
                        // broadcaster, so nearby sims react for as long as it lasts.
                        bist.mEffect = VisualEffect.Create("ep7BuffSickandTired_main");
                        bist.mEffect.ParentTo(sim, Sim.FXJoints.Pelvis);
                        bist.mEffect.Start();
                        bist.mDisgustBroadcaster = new ReactionBroadcaster(sim, DisgustSimsBroadcasterParams, DisgustSims);
                    }
                    else
                    {
                        if (bipp != null)
                        {
                            bipp.mEffect = VisualEffect.Create("ep7BuffSickandTired_main");
                            bipp.mEffect.ParentTo(sim, Sim.FXJoints.Pelvis);
                            bipp.mEffect.Start();
                            bipp.mDisgustBroadcaster = new ReactionBroadcaster(sim, DisgustSimsBroadcasterParams, DisgustSims);
                        }
                    }
                }
            }
            else if ((curValue > levelLimitValue && otherCurValue > otherLevelLimitValue) &&
                     mEffect != null)
            {
                if (bist != null)
                {
                    // Stop Effect
                    bist.mEffect.Stop();
                    bist.mEffect.Dispose();
                    bist.mEffect = null;

                    // The broadcaster is checked on its own before disposal, apart from the
                    // effect.
                    if (bist.mDisgustBroadcaster != null)
                    {
                        bist.mDisgustBroadcaster.Dispose();
                        bist.mDisgustBroadcaster = null;
                    }
                }
                else
                {

                    if (bipp != null)
                    {
                        // Stop Effect
                        bipp.mEffect.Stop();
                        bipp.mEffect.Dispose();
                        bipp.mEffect = null;

                        if (bipp.mDisgustBroadcaster != null)
                        {
                            bipp.mDisgustBroadcaster.Dispose();
                            bipp.mDisgustBroadcaster = null;
                        }
                    }
                }
            }
        }
    }
}
