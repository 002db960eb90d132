/*
 * Turns a sim into an Inner Beauty transformation. While active, the sim gets a charisma
 * skill-gain boost and a broadcaster that may make nearby sims point and laugh at it. A global
 * mean-social listener resets the buff's timeout whenever a sim holding it does a mean social.
 * Instances replace the swap-ready callback with their own. When the outfit is ready, the swap is
 * applied at once unless WaitToApplyUniform was set, and OutfitIsReady reports readiness either
 * way.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.ActorSystems
{
    public class InnerBeauty : BuffTransformation
    {
        public InnerBeauty(Buff.BuffData info) : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceInnerBeauty(null, this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }


        #region Buff
        /// <summary>
        /// Broadcaster settings shared by every instance, used when ApplyEffects creates the
        /// point-and-laugh broadcaster.
        /// </summary>
        [Tunable]
        [TunableComment("Broadcaster for Sims to get Innerbeauty point and laugh")]
        private static ReactionBroadcasterParams kReactionBroadcasterParams = new ReactionBroadcasterParams();

        /// <summary>
        /// Added to the charisma skill-gain modifier on apply and subtracted on removal. The net
        /// change is zero only if both calls run.
        /// </summary>
        [TunableComment("Tunable Skill Gain Modifier for Inner Beauty")]
        [Tunable]
        private static float kCharismaSkillGain = 2.0f;

        /// <summary>
        /// The chance, from 0 to 1, that a sim entering range reacts. At 0.5, about half of entries
        /// cause a reaction.
        /// </summary>
        [Tunable]
        [TunableComment("Chance of sims around you to point and laugh. Range 0-1")]
        private static float kPointAndLaughChance = 0.5f;

        /// <summary>
        /// The timeout the buff is reset to after a mean social. 1440 sim minutes is one full day.
        /// </summary>
        [TunableComment("Time the fairy gift to reset to when sim does mean socials. Unit: Sim Minutes")]
        [Tunable]
        private static float kMeanResetTime = 1440f;

        public class BuffInstanceInnerBeauty : BuffTransformation.BuffTransformationInstance
        {
            public ReactionBroadcaster mPointAndLaugh;

            /// <summary>
            /// The sim the buff is applied to, used as the target of the point-and-laugh reaction.
            /// It is null after removal.
            /// </summary>
            public Sim mSim;
            public EventListener mMeanSocialListener;

            private bool mOutfitIsReady;
            /// <summary>
            /// When true, the ready callback only records readiness and does not apply the outfit
            /// swap.
            /// </summary>
            private bool mWaitToApplyUniform;

            public bool OutfitIsReady
            {
                get
                {
                    return this.mOutfitIsReady;
                }
            }

            public bool WaitToApplyUniform
            {
                set
                {
                    mWaitToApplyUniform = value;
                }
            }

            public BuffInstanceInnerBeauty()
            {
            }

            public BuffInstanceInnerBeauty(CASUtils.SwapReadyCallback outfitReadyCallback, Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(outfitReadyCallback, buff, buffGuid, effectValue, timeoutCount)
            {
                // Whatever callback the caller passes in is overridden here, so every instance
                // reports readiness through InnerBeautyOutfitReady.
                SetOutfitReadyCallback(new CASUtils.SwapReadyCallback(InnerBeautyOutfitReady));
            }

            public override BuffInstance Clone()
            {
                // The constructor installs the instance's own callback, so passing null here loses
                // nothing.
                return new BuffInstanceInnerBeauty(null, mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            protected override void ApplyEffects(Sim actor, BuffInstance bi)
            {
                var simpleBi = bi as BuffInstanceInnerBeauty;

                simpleBi.mSim = actor;

                // The listener is registered once per instance, even if ApplyEffects runs again.
                if (simpleBi.mMeanSocialListener == null)
                {
                    simpleBi.mMeanSocialListener = EventTracker.AddListener(EventTypeId.kDidMeanSocial, new ProcessEventDelegate(OnDidMeanSocial));
                }

                // Only an enter callback is given, so nothing is undone when a sim leaves the
                // range.
                simpleBi.mPointAndLaugh = new ReactionBroadcaster(actor, InnerBeauty.kReactionBroadcasterParams, new ReactionBroadcaster.BroadcastCallback(simpleBi.EnterInnerBeautyRange));

                actor.SkillManager.AddToSkillGainModifier(SkillNames.Charisma, kCharismaSkillGain);

                EventTracker.SendEvent(EventTypeId.kBecameInnerBeauty, actor);

                base.ApplyEffects(actor, bi);

                // The animation plays after the base apply.
                actor.PlaySoloAnimation("a_boobyTrap_triggerDyeShower_x", Simulator.CheckYieldingContext(false));
            }

            public override void RemoveEffects(Sim actor, BuffInstance bi)
            {
                var simpleBi = bi as BuffInstanceInnerBeauty;

                simpleBi.mSim = null;
                // The listener is removed and then nulled, so a later apply registers a fresh one.
                EventTracker.RemoveListener(simpleBi.mMeanSocialListener);
                simpleBi.mMeanSocialListener = null;
                simpleBi.mPointAndLaugh.EndBroadcast();


                // Subtracts exactly what ApplyEffects added.
                actor.SkillManager.AddToSkillGainModifier(SkillNames.Charisma, -kCharismaSkillGain);

                base.RemoveEffects(actor, bi);
            }

            private ListenerAction OnDidMeanSocial(Event e)
            {
                // This listener fires for any sim's mean social, not only for this buff's sim.
                // Events without a Sim actor are ignored.
                var sim = e.Actor as Sim;
                if (sim == null)
                {
                    return ListenerAction.Keep;
                }

                // Only a sim that holds InnerBeauty has its timeout reset. Resetting sets the
                // timeout to kMeanResetTime instead of adding to it.
                var meanedBuff = sim.BuffManager.GetElement(BuffNames.InnerBeauty);
                if (meanedBuff != null)
                {
                    meanedBuff.TimeoutCount = kMeanResetTime;
                }

                // The notification is shown for the acting sim whether or not that sim has the
                // buff.
                sim.ShowTNSIfSelectable(Localization.LocalizeString("Gameplay/Excel/Notifications/Notifications:MeanSocialTNS", new object[] { sim.Name }), StyledNotification.NotificationStyle.kSimTalking);

                return ListenerAction.Keep;
            }
            public void EnterInnerBeautyRange(Sim s, ReactionBroadcaster broadcaster)
            {
                // Sims that have InnerBeauty themselves never react. Every other sim rolls the
                // chance once on each entry.
                if (s != null && s.BuffManager != null && !s.BuffManager.HasElement(BuffNames.InnerBeauty))
                {
                    if (RandomUtil.RandomChance01(kPointAndLaughChance))
                    {
                        s.PlayReaction(ReactionTypes.PointLaugh, mSim, ReactionSpeed.NowOrLater);
                    }
                }
            }


            public void InnerBeautyOutfitReady()
            {
                mOutfitIsReady = true;
                // With waiting off, the swap is applied as soon as the outfit is ready. With
                // waiting on, the swap is left for later, and OutfitIsReady tells whoever does it
                // that it can proceed.
                if (!mWaitToApplyUniform)
                {
                    ApplyTransformedOutfitSwap();
                }
            }
        }
        #endregion
    }
}
