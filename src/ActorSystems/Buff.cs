/*
 * Wraps one BuffData record and exposes its fields and flag bits as read-only properties, turning
 * its name, description and help text into localization keys under the BuffList path. Virtual
 * hooks take the affected Sim's BuffManager: ShouldAdd can refuse the buff, CreateBuffInstance
 * builds the per-Sim instance, and OnReAddition decides whether a repeat application replaces or
 * refreshes the instance already present. CreateAnimationInteraction builds a hidden solo
 * interaction that plays an animation on the manager's actor, with optional callbacks before and
 * after it. SolveMe asks the active Sim's autonomy to satisfy the buff's solve commodity.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
using Queries = Sims3.Gameplay.Queries;
using Sims3.Gameplay.Roles;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Core;

namespace Sims3.Gameplay.ActorSystems
{
    public class Buff
    {
        public class BuffData
        {
            /// <summary>
            /// Each member is a single bit, so the five boolean settings of a buff share one byte
            /// and can be combined with bitwise OR.
            /// </summary>
            [Flags]
            internal enum FlagField : byte
            {
                None = 0,
                PermaMoodlet = 1 << 0,
                IsExtreme = 1 << 1,
                AttemptAutoSolve = 1 << 2,
                ShowBalloon = 1 << 3,
                Travel = 1 << 4
            }

            /// <summary>
            /// Starts empty, so every flag-backed property on Buff reads false until AddFlags or
            /// SetFlags turns a bit on.
            /// </summary>
            internal FlagField mFlags = FlagField.None;

            public BuffNames mBuffGuid;
            public string mBuffName;
            public string mDescription;
            public string mHelpText;
            public BuffCategory mBuffCategory;
            public MoodColor mMoodletColor;
            public MoodAxis mAxisEffected;
            public int mEffectValue;
            public float mDelayTimer;
            public float mTimeoutSimMinutes;
            public CommodityKind mSolveCommodity;
            public float mSolveTime;
            public string[] mFacialIdles;
            public ResourceKey mThumbKey;
            public string mThumbString;
            public string mTopic;
            public List<SocialManager.SocialEffectiveness> mIncreasedEffectivenessList;
            public List<SocialManager.SocialEffectiveness> mReducedEffectivenessList;
            public ProductVersion mProductVersion;

            public List<OccultTypes> mDisallowedOccults;
            public string mJazzStateSuffix = null;

            public double mVersion;

            public CASAGSAvailabilityFlags mAvailabilityFlags;

            public List<TraitNames> mNeededTraitList;

            public Polarity mPolarityOverride = Polarity.NoOverride;

            /// <summary>
            /// True only when every bit in test is set. With mFlags = PermaMoodlet|ShowBalloon (9)
            /// and test = PermaMoodlet|IsExtreme (3), 9 &amp; 3 = 1, which is not 3, so the result
            /// is false. Passing None always gives true.
            /// </summary>
            internal bool HasFlags(FlagField test)
            {
                return ((mFlags & test) == test);
            }

            internal void AddFlags(FlagField add)
            {
                mFlags |= add;
            }

            internal void RemoveFlags(FlagField remove)
            {
                // Clears only the named bits and keeps the rest. With mFlags = 9 and remove =
                // ShowBalloon (8), 9 & ~8 leaves 1, so only PermaMoodlet stays set.
                mFlags &= ~remove;
            }

            /// <summary>
            /// Lets a caller turn a boolean setting into a flag change with a single call.
            /// </summary>
            internal void SetFlags(FlagField flags, bool add)
            {
                if (add)
                {
                    AddFlags(flags);
                }
                else
                {
                    RemoveFlags(flags);
                }
            }
        }

        /// <summary>
        /// Keeps a reference to the record rather than copying its fields, so every property reads
        /// the current BuffData contents.
        /// </summary>
        public Buff(Buff.BuffData info)
        {
            mInfo = info;
        }

        /// <summary>
        /// Sentinel timeout meaning the buff never runs out. OnReAddition leaves an instance whose
        /// timeout count equals this value untouched.
        /// </summary>
        public const float kNoBuffTimeout = -1f;
        public const float kNoBuffMotiveFailure = float.MinValue;

        public enum OnTimeoutReasons
        {
            kBuffTimedOut,
        }

        private Buff.BuffData mInfo;

        /// <summary>
        /// Same id as BuffGuid, cast to ulong, which is the form BuffManager.RemoveElement takes in
        /// OnReAddition.
        /// </summary>
        public ulong Guid => (ulong)mInfo.mBuffGuid;
        public BuffNames BuffGuid => mInfo.mBuffGuid;
        // The same as BuffGuid, under the name the buff subclasses use when they make their
        // instances.
        protected BuffNames mBuffGuid => mInfo.mBuffGuid;
        public string BuffIdNonLocalized => this.mInfo.mBuffName;
        /// <summary>
        /// These three properties return a localization key, not display text: the stored string is
        /// appended to the BuffList path prefix.
        /// </summary>
        public string BuffName => "Gameplay/Excel/buffs/BuffList:" + this.mInfo.mBuffName;
        public string Description => "Gameplay/Excel/buffs/BuffList:" + this.mInfo.mDescription;
        public string HelpText => "Gameplay/Excel/buffs/BuffList:" + this.mInfo.mHelpText;
        /// <summary>
        /// Each flag-backed property tests a single bit of mFlags through HasFlags.
        /// </summary>
        public bool IsExtreme => mInfo.HasFlags(Buff.BuffData.FlagField.IsExtreme);
        public BuffCategory BuffCategory => this.mInfo.mBuffCategory;
        public bool PermaMoodlet => mInfo.HasFlags(Buff.BuffData.FlagField.PermaMoodlet);
        public MoodColor MoodletColor => this.mInfo.mMoodletColor;
        public MoodAxis AxisEffected => this.mInfo.mAxisEffected;
        public int EffectValue => this.mInfo.mEffectValue;
        public float TimeoutSimMinutes => this.mInfo.mTimeoutSimMinutes;

        public CommodityKind SolveCommodity => this.mInfo.mSolveCommodity;

        public float SolveTime => this.mInfo.mSolveTime;

        public string[] FacialIdles => this.mInfo.mFacialIdles;

        public bool AttemptAutoSolve => mInfo.HasFlags(Buff.BuffData.FlagField.AttemptAutoSolve);

        public ResourceKey ThumbKey => this.mInfo.mThumbKey;

        public string ThumbString => this.mInfo.mThumbString;

        public string Topic => this.mInfo.mTopic;

        public List<SocialManager.SocialEffectiveness> IncreasedEffectivenessList => this.mInfo.mIncreasedEffectivenessList;
        public List<SocialManager.SocialEffectiveness> ReducedEffectivenessList => this.mInfo.mReducedEffectivenessList;

        public Polarity PolarityOverride => this.mInfo.mPolarityOverride;

        public bool ShowBalloon => mInfo.HasFlags(Buff.BuffData.FlagField.ShowBalloon);

        public bool Travel => mInfo.HasFlags(Buff.BuffData.FlagField.Travel);

        public ProductVersion Version => this.mInfo.mProductVersion;

        public string JazzStateSuffix => this.mInfo.mJazzStateSuffix;

        public double BuffVersion => this.mInfo.mVersion;

        public CASAGSAvailabilityFlags AvailabilityFlags => this.mInfo.mAvailabilityFlags;

        public List<TraitNames> NeededTraitList => this.mInfo.mNeededTraitList;

        /// <summary>
        /// Create the buff instance of the type of buff instance needed by this buff class.
        /// By default this creates a normal buff instance but derived classes can create
        /// their own buff instance classes that derive from BuffInstance.
        /// </summary>
        /// <returns>A new instance of BuffInstance or a class derived from BuffInstance.</returns>
        public virtual BuffInstance CreateBuffInstance()
        {
            // The new instance starts with this buff's tuned effect value and timeout; a subclass
            // that overrides this must still return a BuffInstance or a derived type.
            return new BuffInstance(this, this.BuffGuid, this.EffectValue, this.TimeoutSimMinutes);
        }

        public virtual Polarity BuffPolarity()
        {
            // The base class reports only the stored override, which is NoOverride unless the
            // record sets it.
            return this.mInfo.mPolarityOverride;
        }

        /// <summary>
        /// The base check ignores axisEffected and moodValue. A null occult list allows the buff,
        /// and the first disallowed occult type the actor has makes it return false.
        /// </summary>
        public virtual bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            if (mInfo.mDisallowedOccults != null)
            {
                OccultManager omgr = bm.Actor.OccultManager;
                for (int i = 0; i < mInfo.mDisallowedOccults.Count; i++)
                {
                    // None entries in the list are skipped, so they never block a Sim.
                    if (mInfo.mDisallowedOccults[i] != OccultTypes.None && omgr.HasOccultType(mInfo.mDisallowedOccults[i]))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// By default a buff never blocks another buff from being added.
        /// </summary>
        public virtual bool ShouldBlock(Buff b)
        {
            return false;
        }

        public virtual IdleAnimationPriority GetDistressIdlePriority(float timeoutCount)
        {
            return IdleAnimationPriority.Undefined;
        }

        public virtual void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition) { }

        public virtual void OnRemoval(BuffManager bm, BuffInstance bi) { }

        public virtual void OnTimeout(BuffManager bm, BuffInstance bi, OnTimeoutReasons reason) { }

        public virtual void OnPostAddition(BuffManager bm, BuffInstance bi) { }
        /// <summary>
        /// Returns false after removing the existing instance when the new one is stronger, and
        /// true when the existing instance is kept. For example, an existing effect of 10 and a new
        /// effect of 20 removes it, while equal values of 10 keep it and may only extend its
        /// timeout.
        /// </summary>
        public virtual bool OnReAddition(BuffManager bm, BuffInstance existingBuff, BuffInstance newBuff, BuffNames guid, Origin origin, bool timeoutPaused)
        {
            if (newBuff.mEffectValue > existingBuff.mEffectValue)
            {
                // If the requested guid differs from the existing buff's guid, the element stored
                // under the requested guid is removed as well, before the existing one.
                if (existingBuff.mBuff.BuffGuid != guid)
                {
                    bm.RemoveElement((ulong)guid, false);
                }
                bm.RemoveElement((ulong)existingBuff.mBuff.BuffGuid, false);
                return false;
            }
            else
            {
                // Instances without a timeout are left exactly as they are, and even the pause
                // flag is not copied onto them.
                if (existingBuff.mTimeoutCount != Buff.kNoBuffTimeout)
                {
                    bool changed = false;
                    // The timeout only grows and never shortens: existing 30 and new 60 gives 60
                    // and takes the new origin, while existing 60 and new 30 keeps 60 and the old
                    // origin.
                    if (existingBuff.mTimeoutCount < newBuff.mTimeoutCount)
                    {
                        existingBuff.mTimeoutCount = newBuff.mTimeoutCount;
                        existingBuff.mBuffOrigin = origin;
                        changed = true;
                    }

                    if (timeoutPaused && !existingBuff.mTimeoutPaused)
                    {
                        changed = true;
                    }

                    // Pausing is sticky, because the OR can set mTimeoutPaused but never clear it.
                    existingBuff.mTimeoutPaused |= timeoutPaused;
                    // Schedules OnBuffsChanged only when the timeout was extended or a pause was
                    // newly applied. The zero-second alarm is tied to the actor and deleted on
                    // reset.
                    if (changed)
                    {
                        // Adjust with a delay to prevent feedback loops.
                        AlarmManager.Global.AddAlarm(0, TimeUnit.Seconds, new AlarmTimerCallback(bm.OnBuffsChanged), "Tick Delay Buffs Changed", AlarmType.DeleteOnReset, bm.Actor);
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// The base class ignores all three arguments and returns the tuned delay.
        /// </summary>
        public virtual float GetDelayTimer(BuffManager bm, BuffInstance bi, Origin origin)
        {
            return this.mInfo.mDelayTimer;
        }

        /// <summary>
        /// Creates an instance of a Play On Buff Application Interaction to be used by the
        /// buff when an OnAddition handler is running.
        /// </summary>
        /// <param name="bm">Buff Manager of the Sim being affected by the change.</param>
        /// <param name="bi">Buff instance of the buff being added/removed</param>
        /// <param name="animationName">Name of the animation to play.</param>
        /// <param name="yields">Whether to wait for the animation to completely finish before proceeding with the OnAddition handler.</param>
        /// <param name="product">The product version of the Buff to be added.</param>
        /// <returns></returns>
        public virtual PlayBuffApplicationAnimation CreateAnimationInteraction(BuffManager bm, BuffInstance bi, string animationName, bool yields, ProductVersion product)
        {
            // Creates an instance with the actor as its own target at user-directed priority. The
            // interaction is returned without being queued, so the caller decides when to run it
            // and can attach callbacks first.
            PlayBuffApplicationAnimation inst = PlayBuffApplicationAnimation.Singleton.CreateInstance(bm.Actor, bm.Actor, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, false) as PlayBuffApplicationAnimation;
            inst.AnimationProductVersion = product;
            inst.Yields = yields;
            inst.AnimationName = animationName;
            inst.Manager = bm;
            inst.Instance = bi;
            return inst;
        }

        public override string ToString()
        {
            return this.mInfo.mBuffName;
        }

        /// <summary>
        /// Solo interaction that plays one animation and hands the stored BuffManager and
        /// BuffInstance to its callbacks.
        /// </summary>
        public class PlayBuffApplicationAnimation : Interaction<Sim, Sim>
        {
            public delegate void AnimInteractionCallback(BuffManager bm, BuffInstance bi);

            /// <summary>
            /// The events are private, so only Run can raise them; outside code subscribes through
            /// the public accessors below.
            /// </summary>
            private event AnimInteractionCallback mPreAnimationCallback;
            private event AnimInteractionCallback mPostAnimationCallback;

            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Defaults: no animation name, the animation yields, and the base game product
            /// version.
            /// </summary>
            private string mAnimationName = string.Empty;
            private bool mYields = true;
            private ProductVersion mProduct = ProductVersion.BaseGame;

            /// <summary>
            /// Passed unchanged to both callbacks, and still null if the creator did not set them.
            /// </summary>
            private BuffManager mBuffManager = null;
            private BuffInstance mBuffInstance = null;

            public string AnimationName { get { return this.mAnimationName; } set { this.mAnimationName = value; } }
            public bool Yields { get { return this.mYields; } set { this.mYields = value; } }
            public ProductVersion AnimationProductVersion { get { return this.mProduct; } set { this.mProduct = value; } }

            public BuffManager Manager { get { return this.mBuffManager; } set { this.mBuffManager = value; } }
            public BuffInstance Instance { get { return this.mBuffInstance; } set { this.mBuffInstance = value; } }

            public event AnimInteractionCallback PreAnimationCallback
            {
                add { this.mPreAnimationCallback += value; }
                remove { this.mPreAnimationCallback -= value; }
            }
            public event AnimInteractionCallback PostAnimationCallback
            {
                add { this.mPostAnimationCallback += value; }
                remove { this.mPostAnimationCallback -= value; }
            }

            public override void ConfigureInteraction()
            {
                base.ConfigureInteraction();

                // Hidden keeps the interaction from being shown to the player.
                Hidden = true;
            }

            /// <summary>
            /// Order is fixed: pre-animation callback, then the animation, then the post-animation
            /// callback, all inside StandardEntry/StandardExit and the commodity-update calls.
            /// Yields is handed to PlaySoloAnimation, which decides whether it waits for the
            /// animation to finish.
            /// </summary>
            protected override bool Run()
            {
                StandardEntry();
                BeginCommodityUpdates();

                if (mPreAnimationCallback != null)
                {
                    mPreAnimationCallback(this.mBuffManager, this.mBuffInstance);
                }

                Actor.PlaySoloAnimation(this.mAnimationName, this.mYields, this.mProduct);

                if (mPostAnimationCallback != null)
                {
                    mPostAnimationCallback(this.mBuffManager, this.mBuffInstance);
                }

                EndCommodityUpdates(true);
                StandardExit();
                return true;
            }

            /// <summary>
            /// The definition always passes its test and uses a fixed name, so availability depends
            /// only on whoever creates and queues the interaction.
            /// </summary>
            [DoesntRequireTuning]
            private sealed class Definition : SoloSimInteractionDefinition<PlayBuffApplicationAnimation>
            {
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return "PlayBuffApplicationAnimation";
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Acts on Sim.ActiveActor, not on the Sim carrying this buff.
        /// </summary>
        public bool SolveMe()
        {
            Sim me = Sim.ActiveActor;

            // Short-circuits in order: no solve commodity, or an interaction already queued that
            // satisfies it, returns false without asking autonomy. True comes only when
            // AutoSolveCommodity reports success, and pets are flagged through IsPet.
            if ((this.mInfo.mSolveCommodity != CommodityKind.None) &&
                (me.InteractionQueue.GetInteractionSatisfying(this.mInfo.mSolveCommodity) == null) &&
                me.Autonomy.AutoSolveCommodity(this.mInfo.mSolveCommodity, me.IsPet))
            {
                return true;
            }

            return false;
        }
    }
}
