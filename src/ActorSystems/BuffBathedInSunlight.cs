using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Skills;

namespace Sims3.Gameplay.ActorSystems
{
    /// <summary>
    /// Sun buff that shows a glow effect, raises every motive, and affects werewolves and vampires.
    /// </summary>
    public class BuffBathedInSunlight : Buff
    {
        /// <summary>
        /// Buff Instance For Get Bathed In Sunlight
        /// </summary>
        public class BuffInstanceBathedInSunlight : BuffInstance
        {
            /// <summary>
            /// Vfx For Sunshine
            /// </summary>
            public VisualEffect mSunshineVfx = null;

            /// <summary>
            /// Default Ctor
            /// </summary>
            public BuffInstanceBathedInSunlight()
            {
            }

            /// <summary>
            /// Ctor With All Necessary Parameters
            /// </summary>
            public BuffInstanceBathedInSunlight(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            /// <summary>
            /// Clone Instance
            /// </summary>
            /// <returns></returns>
            public override BuffInstance Clone()
            {
                return new BuffInstanceBathedInSunlight(mBuff, this.mBuffGuid, this.mEffectValue, this.mTimeoutCount);
            }

            /// <summary>
            /// Dispose Elements And Set Null
            /// </summary>
            /// <param name="bm"></param>
            public override void Dispose(BuffManager bm)
            {
                if (mSunshineVfx != null)
                {
                    mSunshineVfx.Stop();
                    mSunshineVfx.Dispose();
                    mSunshineVfx = null;
                }

                base.Dispose(bm);
            }
        }

        [Tunable]
        [TunableComment("Range 0-100. Description: Motive boost for all Sim motives when bathed in sunlight.")]
        private static int kMotiveBoost = 20;

        /// <summary>
        /// Ctor To Initialize Buff
        /// </summary>
        /// <param name="info"></param>
        public BuffBathedInSunlight(Buff.BuffData info)
            : base(info)
        {
        }

        /// <summary>
        /// Create Buff Instance
        /// </summary>
        /// <returns></returns>
        public override BuffInstance CreateBuffInstance()
        {
            return new BuffBathedInSunlight.BuffInstanceBathedInSunlight(this, this.mBuffGuid, this.EffectValue, this.TimeoutSimMinutes);
        }

        /// <summary>
        /// Add Buff With Visual Effects
        /// </summary>
        /// <param name="bm"></param>
        /// <param name="bi"></param>
        /// <param name="travelReaddition"></param>
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // Play Sunshine Visual Effect
            BuffInstanceBathedInSunlight instance = bi as BuffInstanceBathedInSunlight;
            // The motive boost below is applied even if the effect could not be created.
            if (instance != null)
            {
                instance.mSunshineVfx = VisualEffect.Create("ep7BuffSunLight_main");
                if (instance.mSunshineVfx != null)
                {
                    instance.mSunshineVfx.ParentTo(bm.Actor, Sim.FXJoints.Spine0);
                    instance.mSunshineVfx.Start();
                }
            }

            // Give A Sim A Motives Boost
            foreach (Motive motive in bm.Actor.Motives.AllMotives)
            {
                MotiveTuning tuning = bm.Actor.GetMotiveTuning(motive.Commodity);
                if (tuning != null)
                {
                    // kMotiveBoost is added and clamped to the motive's range; 90 with a Max of
                    // 100 and a boost of 20 gives 100.
                    motive.Value = MathUtils.Clamp(motive.Value + kMotiveBoost, tuning.Min, tuning.Max);
                }
                else
                {
                    // A motive with no tuning has no range to clamp to, so it takes the boost as is.
                    motive.Value += kMotiveBoost;
                }
            }

            // Lycanthropic werewolves are forced back to human form unless the moon is full.
            if (bm.Actor.SimDescription.IsWerewolf && bm.Actor.TraitManager.HasElement(TraitNames.LycanthropyWerewolf))
            {
                if ((Controllers.LunarCycleManager.LunarPhase)World.GetLunarPhase() != Controllers.LunarCycleManager.LunarPhase.kFullMoon)
                {
                    OccultWerewolf.ForceHumanformation(bm.Actor);
                }
            }

            // Vampires get HeatingUp and TooMuchSun in addition to this buff.
            if (bm.Actor.SimDescription.IsVampire)
            {
                (bm.Actor as Sim).BuffManager.AddElement(BuffNames.HeatingUp, Origin.FromSpell);
                (bm.Actor as Sim).BuffManager.AddElement(BuffNames.TooMuchSun, Origin.FromSpell);
            }
        }

        /// <summary>
        /// Remove Negative Buffs After Readdition With New Duration
        /// </summary>
        /// <param name="bm"></param>
        /// <param name="existingBuff"></param>
        /// <param name="newBuff"></param>
        /// <param name="guid"></param>
        /// <param name="origin"></param>
        /// <param name="timeoutPaused"></param>
        /// <returns></returns>
        public override bool OnReAddition(BuffManager bm, BuffInstance existingBuff, BuffInstance newBuff,
            BuffNames guid, Origin origin, bool timeoutPaused)
        {
            // Remove Negative Buffs With New Buff Duration
            bm.RemoveNegativeBuffs(false);

            return base.OnReAddition(bm, existingBuff, newBuff, guid, origin, timeoutPaused);
        }

        public override void OnPostAddition(BuffManager bm, BuffInstance bi)
        {
            // Remove Negative Buffs With New Buff Duration
            bm.RemoveNegativeBuffs(false);
        }

        /// <summary>
        /// Occurs When Buff Is Removed
        /// </summary>
        /// <param name="bm"></param>
        /// <param name="bi"></param>
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            // Disposing stops and releases the sunshine effect.
            bi.Dispose(bm);
        }
    }
}
