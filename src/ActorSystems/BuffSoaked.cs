/*
 * Implements the soaked buff. It covers dripping effects on five body joints and a repeating
 * puddle alarm for soakings not caused by rain. Mermaids get their own mood value, polarity and
 * description, and rain intensity sets a delay before the buff applies. The custom instance owns
 * the effect objects and the alarm handle. OnAddition creates both and records the owning Sim;
 * OnRemoval deletes the alarm, unfreezes mermaid hydration and disposes the effects. GetDelayTimer
 * picks a delay from the current rain intensity, with separate tables for Frankenstein Sims.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Seasons;
using Sims3.UI.Hud;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;


namespace Sims3.Gameplay.ActorSystems
{
    public class BuffSoaked : Buff
    {
        /// <summary>
        /// This value is both the first delay and the repeat interval. At 45, puddles appear at
        /// minutes 45, 90, 135 and so on while the Sim stays soaked.
        /// </summary>
        [Tunable, TunableComment("Range:  Sim minutes.  Description:  Number of minutes after which the sim will deposit a puddle under him.")]
        public static float kPuddleFrequencyInMinutes = 45f;

        public class BuffInstanceSoaked : BuffInstance
        {
            /// <summary>
            /// These effects are null until StartFx runs and null again after Dispose. That is why
            /// the pause, unpause and dispose methods each check for null first.
            /// </summary>
            VisualEffect mHeadFx = null;
            VisualEffect mLArmFx = null;
            VisualEffect mRArmFx = null;
            VisualEffect mLThighFx = null;
            VisualEffect mRThighFx = null;

            /// <summary>
            /// Set on addition and re-addition. The puddle callback reads its position, and the
            /// polarity property treats a null owner as not a mermaid.
            /// </summary>
            public Sim AlarmOwner;
            /// <summary>
            /// Stays kInvalidHandle for rain soakings, which get no alarm. OnRemoval resets it
            /// after removing the alarm, so a second removal skips that step.
            /// </summary>
            public AlarmHandle PuddleAlarmHandle = AlarmHandle.kInvalidHandle;

            private BuffInstanceSoaked()
                : base()
            {
            }
            public BuffInstanceSoaked(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            //Clone
            public override BuffInstance Clone()
            {
                // Copies only the four core values. The effects, owner and alarm handle belong to
                // the original instance.
                return new BuffInstanceSoaked(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            /// <summary>
            /// Head, both forearms and both thighs each get a separate effect. Each arm and thigh
            /// pair shares one effect name, and every effect is parented to a joint so it follows
            /// the Sim's animation.
            /// </summary>
            public void StartFx(Sim owner)
            {
                mHeadFx = VisualEffect.Create("ep1SoakedDripsHead");
                mHeadFx.ParentTo(owner, Sim.FXJoints.Head);
                mHeadFx.Start();

                mLArmFx = VisualEffect.Create("ep1SoakedDripsArm");
                mLArmFx.ParentTo(owner, Sim.FXJoints.LeftForearm);
                mLArmFx.Start();

                mRArmFx = VisualEffect.Create("ep1SoakedDripsArm");
                mRArmFx.ParentTo(owner, Sim.FXJoints.RightForearm);
                mRArmFx.Start();

                mLThighFx = VisualEffect.Create("ep1SoakedDripsThigh");
                mLThighFx.ParentTo(owner, Sim.FXJoints.LeftThigh);
                mLThighFx.Start();

                mRThighFx = VisualEffect.Create("ep1SoakedDripsThigh");
                mRThighFx.ParentTo(owner, Sim.FXJoints.RightThigh);
                mRThighFx.Start();
            }

            /// <summary>
            /// Stops the effects but keeps the objects, so UnpauseEffects can restart the same
            /// effects later.
            /// </summary>
            public void PauseEffects()
            {
                if (mHeadFx != null)
                {
                    mHeadFx.Stop();
                }
                if (mLArmFx != null)
                {
                    mLArmFx.Stop();
                }
                if (mRArmFx != null)
                {
                    mRArmFx.Stop();
                }
                if (mLThighFx != null)
                {
                    mLThighFx.Stop();
                }
                if (mRThighFx != null)
                {
                    mRThighFx.Stop();
                }
            }

            public void UnpauseEffects()
            {
                if (mHeadFx != null)
                {
                    mHeadFx.Start();
                }
                if (mLArmFx != null)
                {
                    mLArmFx.Start();
                }
                if (mRArmFx != null)
                {
                    mRArmFx.Start();
                }
                if (mLThighFx != null)
                {
                    mLThighFx.Start();
                }
                if (mRThighFx != null)
                {
                    mRThighFx.Start();
                }
            }

            /// <summary>
            /// Stops, disposes and clears each effect. Once an effect is cleared, later pause,
            /// unpause or dispose calls skip it.
            /// </summary>
            public override void Dispose(BuffManager bm)
            {
                if (mHeadFx != null)
                {
                    mHeadFx.Stop();
                    mHeadFx.Dispose();
                    mHeadFx = null;
                }
                if (mLArmFx != null)
                {
                    mLArmFx.Stop();
                    mLArmFx.Dispose();
                    mLArmFx = null;
                }
                if (mRArmFx != null)
                {
                    mRArmFx.Stop();
                    mRArmFx.Dispose();
                    mRArmFx = null;
                }
                if (mLThighFx != null)
                {
                    mLThighFx.Stop();
                    mLThighFx.Dispose();
                    mLThighFx = null;
                }
                if (mRThighFx != null)
                {
                    mRThighFx.Stop();
                    mRThighFx.Dispose();
                    mRThighFx = null;
                }
            }

            /// <summary>
            /// Each firing drops a puddle at the owner's current position, so a Sim that moves
            /// around leaves a trail of puddles.
            /// </summary>
            public void PuddleAlarmCallback()
            {
                Controllers.PuddleManager.AddPuddle(AlarmOwner.Position);
            }

            /// <summary>
            /// For a mermaid this returns the mermaid mood value in place of the buff's usual
            /// effect, which makes soaking a gain instead of a loss.
            /// </summary>
            public override int EffectValueForSim(Sim actor)
            {
                if (actor.SimDescription.IsMermaid)
                {
                    return OccultMermaid.kMoodGainFromSoakedBuff;
                }
                return base.EffectValueForSim(actor);
            }

            /// <summary>
            /// Shows as positive for mermaids. This depends on AlarmOwner, so before OnAddition
            /// sets it, the base polarity is returned.
            /// </summary>
            public override BuffPolarity UIBuffPolarity
            {
                get
                {
                    if (AlarmOwner != null && AlarmOwner.SimDescription.IsMermaid)
                    {
                        return Sims3.UI.Hud.BuffPolarity.Positive;
                    }
                    return base.UIBuffPolarity;
                }
            }
        }

        /// <summary>
        /// Localization key that OnAddition assigns as the instance description for mature
        /// mermaids.
        /// </summary>
        private const string kSoakedMermaidBuffDescription = "Gameplay/Excel/buffs/BuffList:SoakedMermaidDescription";

        public BuffSoaked(Buff.BuffData info)
            : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            BuffInstanceSoaked bi = new BuffInstanceSoaked(this, BuffGuid, EffectValue, TimeoutSimMinutes);
            return bi;
        }

        /// <summary>
        /// Blocks soaking in swimwear, for werewolves and plant Sims, and for Sims standing on a
        /// diving floor.
        /// </summary>
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            if (bm.Actor.GetCurrentOutfitCategoryFromOutfitInGameObject() == OutfitCategories.Swimwear ||
                bm.Actor.OccultManager.HasOccultType(OccultTypes.Werewolf) || bm.Actor.SimDescription.IsPlantSim ||
                bm.Actor.IsOnDivingFloor)
            {
                return false;
            }
            return base.ShouldAdd(bm, axisEffected, moodValue);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            Sim actor = bm.Actor;
            BuffInstanceSoaked bid = bi as BuffInstanceSoaked;
            if (bid != null)
            {
                // Rain soakings skip the puddle alarm. Every other origin drips puddles on the
                // repeating alarm.
                if (bid.BuffOrigin != Origin.FromRain)
                {
                    bid.PuddleAlarmHandle = actor.AddAlarmRepeating(kPuddleFrequencyInMinutes, TimeUnit.Minutes, bid.PuddleAlarmCallback, kPuddleFrequencyInMinutes, TimeUnit.Minutes, "SoakedPuddleAlarm", AlarmType.NeverPersisted);
                }
                bid.AlarmOwner = actor;
                bid.StartFx(actor);
            }
            // A re-addition after travel is not counted as a new soaking in the tomb statistics.
            if (!travelReaddition)
            {
                actor.SimDescription.TombStats.IncrementTimesSoaked();
            }
            if (actor.SimDescription.IsFrankenstein)
            {
                OccultFrankenstein.PushFrankensteinShortOut(bm.Actor);
            }
            // A mature mermaid's hydration is maxed and frozen for as long as the buff lasts, and
            // OnRemoval unfreezes it.
            if (actor.SimDescription.IsMatureMermaid)
            {
                OccultMermaid.MaxAndFreezeDermalHydration(actor);
                bi.mDescription = kSoakedMermaidBuffDescription;
            }
            // Being soaked removes any MosquitoDefense buff.
            actor.BuffManager.RemoveElement(BuffNames.MosquitoDefense);
        }

        /// <summary>
        /// Sets the owner on the incoming instance and counts another soaking. The existing
        /// instance keeps its effects and alarm.
        /// </summary>
        public override bool OnReAddition(BuffManager bm, BuffInstance existingBuff, BuffInstance newBuff, BuffNames guid, Origin origin, bool timeoutPaused)
        {
            BuffInstanceSoaked bid = newBuff as BuffInstanceSoaked;
            if (bid != null)
            {
                bid.AlarmOwner = bm.Actor;
            }
            bm.Actor.SimDescription.TombStats.IncrementTimesSoaked();
            return base.OnReAddition(bm, existingBuff, newBuff, guid, origin, timeoutPaused);
        }

        /// <summary>
        /// Removes the alarm before disposing the instance, so no further puddles appear. The final
        /// Dispose call stops and releases all five effects.
        /// </summary>
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            Sim actor = bm.Actor;
            BuffInstanceSoaked bid = bi as BuffInstanceSoaked;
            if (bid != null)
            {
                if (bid.PuddleAlarmHandle != AlarmHandle.kInvalidHandle)
                {
                    actor.RemoveAlarm(bid.PuddleAlarmHandle);
                    bid.PuddleAlarmHandle = AlarmHandle.kInvalidHandle;
                }
            }
            if (actor.SimDescription.IsMatureMermaid)
            {
                OccultMermaid.UnfreezeDermalHydration(actor);
            }
            bi.Dispose(bm);
        }

        /// <summary>
        /// Returns -1 when it isn't raining or when the intensity maps to no case. (int)intensity +
        /// 1 sends values -1 and 0 to element [0], 1 to [1] and 2 to [2].
        /// </summary>
        public static float GetDelayTimerForRain(bool isSimBot)
        {
            PrecipitationIntensity precipitationIntensity;
            if (SeasonsManager.IsRaining(out precipitationIntensity))
            {
                PrecipitationIntensity intensity = precipitationIntensity;
                // Only results 0 to 3 are handled. Any higher intensity falls through to the -1
                // return.
                switch ((int)intensity + 1)
                {
                    case 0:
                    case 1:
                        return isSimBot ? SimTemperature.kDelayBeforeSoakedBuffFromRainForFrankenstein[0] : SimTemperature.kDelayBeforeSoakedBuffFromRain[0];
                    case 2:
                        return isSimBot ? SimTemperature.kDelayBeforeSoakedBuffFromRainForFrankenstein[1] : SimTemperature.kDelayBeforeSoakedBuffFromRain[1];
                    case 3:
                        return isSimBot ? SimTemperature.kDelayBeforeSoakedBuffFromRainForFrankenstein[2] : SimTemperature.kDelayBeforeSoakedBuffFromRain[2];
                }
            }
            return -1f;
        }

        /// <summary>
        /// Only rain-caused soakings use the rain tables. When the rain lookup returns -1, the base
        /// delay applies.
        /// </summary>
        public override float GetDelayTimer(BuffManager bm, BuffInstance bi, Origin origin)
        {
            if (origin == Origin.FromRain)
            {
                // A null actor counts as not Frankenstein, so it reads the regular rain table.
                bool isSimBot = bm.Actor != null && bm.Actor.SimDescription.IsFrankenstein;
                float delayTimerForRain = BuffSoaked.GetDelayTimerForRain(isSimBot);
                if (delayTimerForRain > -1f)
                {
                    return delayTimerForRain;
                }
            }
            return base.GetDelayTimer(bm, bi, origin);
        }
    }
}
