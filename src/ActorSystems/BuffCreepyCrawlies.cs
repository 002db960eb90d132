/*
 * Defines a set of buff types that attach side effects to buff lifecycle hooks: CreateBuffInstance
 * gives each buff its own instance subclass to hold per-buff state, and OnAddition, ShouldAdd,
 * OnRemoval and OnReAddition run the effects. Creepy Crawlies keeps a self-renewing alarm that
 * queues an autonomous Scratch interaction. Honored For All Time attaches a reaction broadcaster
 * that makes nearby Sims cheer, applaud or ask for an autograph. The rest enforce exclusions
 * between buffs, swap Servobot emotion buffs, apply and undo a skill gain modifier, or shift the
 * Fun motive once when added.
 */
using System;
using Sims3.SimIFace;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.ActorSystems;

namespace Sims3.Gameplay.ActorSystems
{
    #region BuffCreepyCrawlies

    /// <summary>
    /// Buff that makes the Sim scratch at random intervals for as long as it lasts, driven by an
    /// alarm stored on its instance.
    /// </summary>
    public class BuffCreepyCrawlies : Buff
    {
        /// <summary>
        /// Lower bound, in Sim minutes, of the random delay between scratches; the getter below is
        /// what the alarm code reads.
        /// </summary>
        [Tunable, TunableComment("Range: Sim minutes.  Description:  Min time between scratching.")]
        static private float kMinTimeBetweenScratching = 5f;
        static public float MinTimeBetweenScratching
        {
            get { return BuffCreepyCrawlies.kMinTimeBetweenScratching; }
        }

        [Tunable, TunableComment("Range: Sim minutes.  Description:  Max time between scratching.")]
        private static float kMaxTimeBetweenScratching = 10f;
        static public float MaxTimeBetweenScratching
        {
            get { return BuffCreepyCrawlies.kMaxTimeBetweenScratching; }
        }

        public BuffCreepyCrawlies(Buff.BuffData info) : base(info)
        {
        }

        /// <summary>
        /// Only acts when the instance is a BuffInstanceCreepyCrawlies, which CreateBuffInstance
        /// always returns; any other instance type is ignored.
        /// </summary>
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            BuffInstanceCreepyCrawlies creepyCrawliesBuff = bi as BuffInstanceCreepyCrawlies;
            if (creepyCrawliesBuff != null)
            {
                // Store the SimDesc id, then add an alarm to periodically Scratch if the Sim is on lot.
                creepyCrawliesBuff.mSimID = bm.Actor.SimDescription.SimDescriptionId;
                // The delay is the 5-minute floor plus a random amount drawn over the 10 - 5 = 5
                // minute spread, so with the defaults the first scratch comes about 5 to 10 Sim
                // minutes after the buff is added.
                creepyCrawliesBuff.mScratchAlarm = bm.Actor.AddAlarm(RandomUtil.GetFloat(BuffCreepyCrawlies.MaxTimeBetweenScratching - BuffCreepyCrawlies.MinTimeBetweenScratching) + BuffCreepyCrawlies.MinTimeBetweenScratching,
                    TimeUnit.Minutes, creepyCrawliesBuff.DoScratch, "Buff CreepyCrawlies: Time until next Scratch", AlarmType.DeleteOnReset);
            }
        }

        /// <summary>
        /// Returns the subclass that carries the Sim id and alarm handle, so OnAddition and
        /// DoScratch have somewhere to keep that state.
        /// </summary>
        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceCreepyCrawlies(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        /// <summary>
        /// Disposing the instance cancels the pending scratch alarm, so no further Scratch
        /// interactions are queued once the buff is gone.
        /// </summary>
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            bi.Dispose(bm);
        }

        /// <summary>
        /// Per-buff state for Creepy Crawlies: the id of the affected Sim and the handle of the
        /// alarm that fires the next scratch.
        /// </summary>
        public class BuffInstanceCreepyCrawlies : BuffInstance
        {
            /// <summary>
            /// SimDescriptionId of the buffed Sim, set in OnAddition; DoScratch uses it to look the
            /// Sim up again because the alarm callback gets no BuffManager.
            /// </summary>
            public ulong mSimID;

            /// <summary>
            /// Starts as kInvalidHandle so Dispose can tell whether an alarm was ever scheduled.
            /// </summary>
            public AlarmHandle mScratchAlarm = AlarmHandle.kInvalidHandle;

            public BuffInstanceCreepyCrawlies() { }
            public BuffInstanceCreepyCrawlies(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            { }

            /// <summary>
            /// The copy takes the Sim id but not the alarm handle, so the clone starts with
            /// kInvalidHandle.
            /// </summary>
            public override BuffInstance Clone()
            {
                return new BuffInstanceCreepyCrawlies(this.mBuff, this.mBuffGuid, this.mEffectValue, this.mTimeoutCount) { mSimID = this.mSimID };
            }

            /// <summary>
            /// Removes the alarm from the buffed Sim only when a handle is held.
            /// </summary>
            public override void Dispose(BuffManager bm)
            {
                if (mScratchAlarm != AlarmHandle.kInvalidHandle)
                {
                    bm.Actor.RemoveAlarm(mScratchAlarm);
                    // Resetting the handle makes a second Dispose call do nothing.
                    mScratchAlarm = AlarmHandle.kInvalidHandle;
                }
            }

            /// <summary>
            /// Alarm callback that queues one scratch and schedules the next, forming a chain that
            /// lasts until Dispose removes the alarm.
            /// </summary>
            public void DoScratch()
            {
                SimDescription sim = SimDescription.Find(mSimID);
                // If the description is not found or has no instantiated Sim, nothing is queued
                // and no new alarm is added, so the chain stops here.
                if (sim != null && sim.CreatedSim != null)
                {
                    Sim createdSim = sim.CreatedSim;

                    // Queued at autonomous priority with the Sim as both actor and target, which
                    // is the only combination the Definition's Test accepts;
                    // AddAfterCheckingForDuplicates keeps a second Scratch from being queued
                    // alongside one already waiting.
                    createdSim.InteractionQueue.AddAfterCheckingForDuplicates(BuffCreepyCrawlies.Scratch.Singleton.CreateInstance(createdSim, createdSim, new InteractionPriority(InteractionPriorityLevel.Autonomous), true, false));

                    // The old handle is removed before the new alarm is stored, so mScratchAlarm
                    // only ever refers to the latest scheduled scratch, which is the one Dispose
                    // cancels.
                    createdSim.RemoveAlarm(mScratchAlarm);
                    mScratchAlarm = createdSim.AddAlarm(RandomUtil.GetFloat(BuffCreepyCrawlies.MaxTimeBetweenScratching - BuffCreepyCrawlies.MinTimeBetweenScratching) + BuffCreepyCrawlies.MinTimeBetweenScratching,
                        TimeUnit.Minutes, DoScratch, "Buff CreepyCrawlies: Time until next Scratch", AlarmType.DeleteOnReset);
                }
            }
        }

        /// <summary>
        /// Short self-interaction that plays the scratching animation; it is only created from
        /// DoScratch.
        /// </summary>
        public class Scratch : Interaction<Sim, Sim>
        {
            /// <summary>
            /// Shared definition used by DoScratch to build each Scratch instance.
            /// </summary>
            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            private const string sLocalizationKey = "Gameplay/ActorSystems/BuffCreepyCrawlies/Scratch";

            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString("Gameplay/ActorSystems/BuffCreepyCrawlies/Scratch:" + name, parameters);
            }

            [DoesntRequireTuning]
            private sealed class Definition : SoloSimInteractionDefinition<BuffCreepyCrawlies.Scratch>
            {
                private const string sLocalizationKey = "Gameplay/ActorSystems/BuffCreepyCrawlies/CreepyCrawlies";

                /// <summary>
                /// This nested helper, not the outer one, is what GetInteractionName resolves to,
                /// so the shown name is read from the CreepyCrawlies key with "Scratch" appended.
                /// </summary>
                private static string LocalizeString(string name, params object[] parameters)
                {
                    return Localization.LocalizeString("Gameplay/ActorSystems/BuffCreepyCrawlies/CreepyCrawlies:" + name, parameters);
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return LocalizeString("Scratch", new object[0]);
                }

                /// <summary>
                /// Passes only when the actor targets itself and the request is autonomous; a
                /// user-directed request, or one aimed at another Sim, is refused.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (a == target)
                    {
                        return isAutonomous;
                    }
                    return false;
                }
            }

            /// <summary>
            /// Runs the scratch animation once and always reports success.
            /// </summary>
            protected override bool Run()
            {
                this.StandardEntry();
                // Enters the "CreepyCrawlies" state machine at its "Enter" state with the Sim
                // bound as actor "x", then plays the "Exit" state before StandardExit releases the
                // Sim.
                this.EnterStateMachine("CreepyCrawlies", "Enter", "x");
                this.AnimateSim("Exit");
                this.StandardExit();

                return true;
            }
        }
    }

    #endregion

    #region BuffHonoredForAllTime

    /// <summary>
    /// Buff that turns its Sim into a source of reactions: every Sim that enters the broadcaster's
    /// range either asks for an autograph or cheers or applauds.
    /// </summary>
    public class BuffHonoredForAllTime : Buff
    {
        // Broadcast the reaction events full time.
        [Tunable, TunableComment("Broadcaster for the honored for all time sims reactions (cheer, applaud etc) - QRT")]
        protected static ReactionBroadcasterParams kHonoredForAllTimeReactionBroadcastParams = new ReactionBroadcasterParams();

        /// <summary>
        /// Read as a percentage by RandomUtil.RandomChance; with the default 10, about one in ten
        /// Sims entering range tries the autograph branch and the rest react instead.
        /// </summary>
        [Tunable, TunableComment("Range: float - percentage chance of a sim in broadcast range asking the buffed sim for his autograph - QRT")]
        private static float kChanceOfAskingForAutograph = 10f;

        public BuffHonoredForAllTime(Buff.BuffData info) : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceBuffHonoredForAllTime(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        /// <summary>
        /// Adds no condition of its own; the result is whatever the base ShouldAdd returns.
        /// </summary>
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            if (base.ShouldAdd(bm, axisEffected, moodValue) == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates the broadcaster with the buffed Sim as the broadcasting object and
        /// OnHonoredReactionEnter as the enter callback; no exit callback is passed.
        /// </summary>
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            BuffInstanceBuffHonoredForAllTime honoredBuff = bi as BuffInstanceBuffHonoredForAllTime;

            honoredBuff.mHonoredForAllTimeRB = new ReactionBroadcaster(bm.Actor, BuffHonoredForAllTime.kHonoredForAllTimeReactionBroadcastParams, OnHonoredReactionEnter, null);
        }

        /// <summary>
        /// Base removal runs first, then the broadcaster is disposed and cleared so
        /// OnHonoredReactionEnter no longer fires for this Sim.
        /// </summary>
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            BuffInstanceBuffHonoredForAllTime honoredBuff = bi as BuffInstanceBuffHonoredForAllTime;
            base.OnRemoval(bm, bi);
            if (honoredBuff.mHonoredForAllTimeRB != null)
            {
                honoredBuff.mHonoredForAllTimeRB.Dispose();
                honoredBuff.mHonoredForAllTimeRB = null;
            }
        }

        /// <summary>
        /// Called for each Sim s entering broadcast range; the broadcaster's object is the honored
        /// Sim.
        /// </summary>
        protected virtual void OnHonoredReactionEnter(Sim s, ReactionBroadcaster broadcaster)
        {
            ReactionTypes reaction;
            // A single roll chooses the branch: a hit tries the autograph social, and a miss
            // always plays a reaction, so one entry never produces both.
            if (RandomUtil.RandomChance(kChanceOfAskingForAutograph))
            {
                Sim sim = broadcaster.BroadcastingObject as Sim;
                // The honored Sim is passed as the target and the entering Sim s as the actor, so
                // s is the one who walks up and asks.
                InteractionInstance interaction = new SocialInteractionA.Definition("Ask for Autograph EP11", null, null, false).CreateInstance(sim, s, new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior), true, true);

                // Only Sims outside the honored Sim's household ask, and only when neither Sim
                // already has this social queued; on a hit that fails these checks, s does nothing
                // at all.
                if (!sim.Household.Contains(s.SimDescription) && !s.InteractionQueue.HasInteraction(interaction) && !sim.InteractionQueue.HasInteraction(interaction))
                {
                    s.InteractionQueue.AddAfterCheckingForDuplicates(interaction);
                }
            }
            else
            {
                // An even coin flip picks between Cheer and ApplaudForever, played now or later as
                // the Sim's queue allows.
                reaction = RandomUtil.CoinFlip() ? ReactionTypes.Cheer : ReactionTypes.ApplaudForever;
                s.PlayReaction(reaction, ReactionSpeed.NowOrLater);
            }
        }

        #region BuffInstanceBuffHonoredForAllTime

        /// <summary>
        /// Per-buff state for Honored For All Time: the reaction broadcaster created in OnAddition.
        /// </summary>
        public class BuffInstanceBuffHonoredForAllTime : BuffInstance
        {
            public ReactionBroadcaster mHonoredForAllTimeRB;

            public BuffInstanceBuffHonoredForAllTime() { }
            public BuffInstanceBuffHonoredForAllTime(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            /// <summary>
            /// The clone gets a fresh instance with no broadcaster; one is only created by
            /// OnAddition.
            /// </summary>
            public override BuffInstance Clone()
            {
                BuffInstanceBuffHonoredForAllTime clone = new BuffInstanceBuffHonoredForAllTime(this.mBuff, this.mBuffGuid, this.mEffectValue, this.mTimeoutCount);
                return clone;
            }

            /// <summary>
            /// Disposes the broadcaster if one is still held, then the base instance; the null
            /// check and reset make this harmless after OnRemoval has already cleared it.
            /// </summary>
            public override void Dispose(BuffManager bm)
            {
                if (mHonoredForAllTimeRB != null)
                {
                    mHonoredForAllTimeRB.Dispose();
                    mHonoredForAllTimeRB = null;
                }
                base.Dispose(bm);
            }
        }

        #endregion
    }

    #endregion

    #region BuffHungerResolved

    /// <summary>
    /// Buff whose instance adds no behaviour; it mainly supplies the tunable hunger multiplier
    /// below.
    /// </summary>
    public class BuffHungerResolved : Buff
    {
        #region Tunables

        /// <summary>
        /// Kept static on the buff class, as the existing note says, so the tuning system can set
        /// it; nothing in this class reads it.
        /// </summary>
        [Tunable, TunableComment("Motive multiplier for hunger decay - QRT")]
        public static float kHungerMultiplier = 0.5f; // has to be a static in the buff because this is a config file value for buffs

        #endregion

        public BuffHungerResolved(Buff.BuffData info) : base(info) { }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceBuffHungerResolved(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        #region BuffInstanceBuffHungerResolved

        /// <summary>
        /// Plain instance type whose Clone copies only the constructor arguments.
        /// </summary>
        public class BuffInstanceBuffHungerResolved : BuffInstance
        {
            public BuffInstanceBuffHungerResolved() { }
            public BuffInstanceBuffHungerResolved(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            { }

            public override BuffInstance Clone()
            {
                return new BuffInstanceBuffHungerResolved(this.mBuff, this.mBuffGuid, this.mEffectValue, this.mTimeoutCount);
            }
        }
        #endregion
    }


    #endregion

    #region BuffItIsRevolting

    /// <summary>
    /// Buff that cannot stand alongside Favourite Drink: adding it removes that buff.
    /// </summary>
    public class BuffItIsRevolting : Buff
    {
        public BuffItIsRevolting(Buff.BuffData info) : base(info)
        {
        }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            return base.ShouldAdd(bm, axisEffected, moodValue);
        }

        /// <summary>
        /// Paired with BuffFavouriteDrink.OnAddition, which removes this buff, so whichever of the
        /// two was added most recently is the one the Sim keeps.
        /// </summary>
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            bm.RemoveElement(BuffNames.FavouriteDrink);
        }
    }

    #endregion

    #region BuffFavouriteDrink

    /// <summary>
    /// Counterpart of It Is Revolting; adding it removes that buff.
    /// </summary>
    public class BuffFavouriteDrink : Buff
    {
        public BuffFavouriteDrink(Buff.BuffData info) : base(info)
        {
        }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            return base.ShouldAdd(bm, axisEffected, moodValue);
        }

        /// <summary>
        /// Removes It Is Revolting so a Sim never shows both reactions to a drink at once.
        /// </summary>
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            bm.RemoveElement(BuffNames.ItIsRevolting);
        }
    }

    #endregion

    #region BuffFreeFlying

    /// <summary>
    /// Buff whose instance carries an accumulated death chance field; no logic in this class
    /// changes it.
    /// </summary>
    public class BuffFreeFlying : Buff
    {
        public BuffFreeFlying(Buff.BuffData info) : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceFreeFlying(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        #region BuffInstance

        public class BuffInstanceFreeFlying : BuffInstance
        {
            /// <summary>
            /// Starts at zero for each new instance, and Clone does not carry the value over.
            /// </summary>
            public float mAccumulatedDeathChance = 0f;

            public BuffInstanceFreeFlying() { }
            public BuffInstanceFreeFlying(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            { }

            public override BuffInstance Clone()
            {
                return new BuffInstanceFreeFlying(this.mBuff, this.mBuffGuid, this.mEffectValue, this.mTimeoutCount);
            }
        }

        #endregion
    }


    #endregion

    #region BuffServobotBrokeEmotion

    /// <summary>
    /// Servobot emotion buff that is only allowed while the emotion chip is installed, and that
    /// clears the other Servobot mood buffs when added.
    /// </summary>
    public class BuffServobotBrokeEmotion : Buff
    {
        #region Tunables

        /// <summary>
        /// Threshold on the Maintenance motive used in OnRemoval; per its tuning note it has to
        /// stay equal to the trigger value configured for motives.
        /// </summary>
        [Tunable, TunableComment("Range: Maintenance min value -> Maintenance max value.  Description:  What is the max value at which this buff should kick in? This should always match the trigger value in Motives.xml")]
        private static float kMaintenanceLimit = -30f;

        #endregion

        public BuffServobotBrokeEmotion(Buff.BuffData info) : base(info) { }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceServobotBrokeEmotion(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        /// <summary>
        /// A Sim with no trait chip manager, or without the ServobotEmotionsChip, is refused
        /// outright; only then does the base check decide.
        /// </summary>
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            if (bm.Actor.SimDescription.TraitChipManager == null || !bm.Actor.SimDescription.TraitChipManager.HasElement((ulong)TraitChipsNamesEp3.ServobotEmotionsChip))
            {
                return false;
            }

            return base.ShouldAdd(bm, axisEffected, moodValue);
        }

        /// <summary>
        /// Clears the happy, angry and sad mode buffs so this buff is the only Servobot mode
        /// present.
        /// </summary>
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            bm.RemoveElement(BuffNames.ServobotHappyMode);
            bm.RemoveElement(BuffNames.ServobotAngryMode);
            bm.RemoveElement(BuffNames.ServobotSadMode);
        }

        /// <summary>
        /// Without the emotion chip, removal adds no replacement buff; with it, the current
        /// Maintenance value chooses which buff takes over.
        /// </summary>
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            if (bm.Actor.SimDescription.TraitChipManager == null || !bm.Actor.SimDescription.TraitChipManager.HasElement((ulong)TraitChipsNamesEp3.ServobotEmotionsChip))
            {
                return;
            }

            // Strictly above the limit restores happy mode, otherwise this broken-emotion buff is
            // added again; with the default -30, a Maintenance of -10 gives ServobotHappyMode
            // while -30 or -45 gives ServobotBrokeEmotion.
            if (bm.Actor.Motives.GetMotiveValue(CommodityKind.Maintenence) > kMaintenanceLimit)
            {
                bm.AddElement(BuffNames.ServobotHappyMode, Origin.FromHumanEmotionChip);
            }
            else
            {
                bm.AddElement(BuffNames.ServobotBrokeEmotion, Origin.FromHumanEmotionChip);
            }
        }

        #region BuffInstance

        /// <summary>
        /// Plain instance type whose Clone copies only the constructor arguments.
        /// </summary>
        public class BuffInstanceServobotBrokeEmotion : BuffInstance
        {
            public BuffInstanceServobotBrokeEmotion() { }
            public BuffInstanceServobotBrokeEmotion(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            { }

            public override BuffInstance Clone()
            {
                return new BuffInstanceServobotBrokeEmotion(this.mBuff, this.mBuffGuid, this.mEffectValue, this.mTimeoutCount);
            }
        }

        #endregion
    }


    #endregion

    #region BuffSkillMultiplier

    /// <summary>
    /// Buff that changes how fast one skill is gained while it is active, through the instance's
    /// Add and Remove methods.
    /// </summary>
    public class BuffSkillMultiplier : Buff
    {
        public BuffSkillMultiplier(Buff.BuffData info) : base(info) { }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceSkillMultiplier(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        /// <summary>
        /// Undoes the modifier that AddSkillMultiplier applied; the cast assumes the instance came
        /// from CreateBuffInstance.
        /// </summary>
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            BuffInstanceSkillMultiplier skillBuff = bi as BuffInstanceSkillMultiplier;
            skillBuff.RemoveSkillMultiplier();
        }

        /// <summary>
        /// When the buff is added again, the existing instance is removed from the manager by its
        /// own buff guid before false is returned.
        /// </summary>
        public override bool OnReAddition(BuffManager bm, BuffInstance existingBuff, BuffInstance newBuff, BuffNames guid, Origin origin, bool timeoutPaused)
        {
            bm.RemoveElement((ulong)existingBuff.mBuff.BuffGuid, false);
            return false;
        }

        #region BuffInstance
        /// <summary>
        /// Adds a relative multiplier to a skill gain.
        /// </summary>
        /// <remarks>
        /// Only one skill type can have its multiplier changed at a time.
        /// </remarks> 
        public class BuffInstanceSkillMultiplier : BuffInstance
        {
            /// <summary>
            /// Sim whose skill manager is changed; SetTargetSim must be called before
            /// AddSkillMultiplier or RemoveSkillMultiplier, which both read it.
            /// </summary>
            SimDescription mTargetSim;
            public SkillNames mSkill;
            public float mSkillMultiplier = 1f;

            private BuffInstanceSkillMultiplier() { }
            public BuffInstanceSkillMultiplier(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            { }

            public override BuffInstance Clone()
            {
                return new BuffInstanceSkillMultiplier(this.mBuff, this.mBuffGuid, this.mEffectValue, this.mTimeoutCount);
            }

            /// <summary>
            /// Stores the Sim that the skill modifier will be applied to.
            /// </summary>
            public override void SetTargetSim(SimDescription targetSim)
            {
                mTargetSim = targetSim;
            }

            /// <summary>
            /// Builds a localization key under the buff list table, so the argument must be the
            /// entry name, not the displayed text.
            /// </summary>
            public void SetCustomBuffInstanceName(string buffName)
            {
                mBuffName = "Gameplay/Excel/buffs/BuffList:" + buffName;
            }

            public void SetCustomBuffInstanceDescription(string buffDesc)
            {
                mDescription = "Gameplay/Excel/buffs/BuffList:" + buffDesc;
            }

            /// <summary>
            /// Records the skill and multiplier so RemoveSkillMultiplier can subtract exactly what
            /// was added here.
            /// </summary>
            public void AddSkillMultiplier(SkillNames skill, float multiplier)
            {
                mSkill = skill;
                mSkillMultiplier = multiplier;

                // The modifier change is relative, multiplier minus one: a multiplier of 1.5 adds
                // +0.5 to the skill gain modifier, and 1.0 adds nothing.
                mTargetSim.SkillManager.ChangeSkillGainModifier(mSkill, (mSkillMultiplier - 1f));
            }

            /// <summary>
            /// Reverses AddSkillMultiplier by applying the opposite change; skipped when mSkill is
            /// SkillNames.None.
            /// </summary>
            public void RemoveSkillMultiplier()
            {
                if (mSkill != SkillNames.None)
                {
                    // For the 1.5 example this applies 1 - 1.5 = -0.5, cancelling the earlier +0.5
                    // and leaving the modifier where it was.
                    mTargetSim.SkillManager.ChangeSkillGainModifier(mSkill, 1f - mSkillMultiplier);
                }
            }
        }
        #endregion
    }

    #endregion

    #region BuffArtificiallyOverjoyed

    /// <summary>
    /// Buff that gives a one-off Fun boost and clears a fixed list of negative buffs when added.
    /// </summary>
    public class BuffArtificiallyOverjoyed : Buff
    {
        public BuffArtificiallyOverjoyed(Buff.BuffData info) : base(info) { }

        /// <summary>
        /// Fifteen negative buffs, from Nauseous to FeelingAnxious, removed when this buff is
        /// applied; a listed buff the Sim does not have is just asked to be removed.
        /// </summary>
        [Tunable, TunableComment("BuffNames of buffs to remove when this buff is applied")]
        static BuffNames[] kRemovedBuffs = new BuffNames[]{BuffNames.Nauseous, BuffNames.BadNightSleep, BuffNames.ColdShower,
                                                BuffNames.LostAFriend, BuffNames.HeartBroken, BuffNames.Mourning, BuffNames.RudeGuest,
                                                BuffNames.Embarrassed, BuffNames.Humiliated, BuffNames.Offended, BuffNames.Upset,
                                                BuffNames.CreepedOut, BuffNames.Scared, BuffNames.Terrified, BuffNames.FeelingAnxious};

        [Tunable, TunableComment("Positive Int : Amount to award to the Fun motive when buff is applied.")]
        static int kFunBonus = 30;

        /// <summary>
        /// Adds kFunBonus to Fun once, then removes each buff in kRemovedBuffs.
        /// </summary>
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            Sim mSim = bm.Actor;
            // WORKAROUND: This way, you'll always get the same amount of fun, even if they're not currently on decay.
            bool decay = mSim.Motives.GetMotive(CommodityKind.Fun) != null ? mSim.Motives.GetMotive(CommodityKind.Fun).HasDecay : false;
            // The Sim's current decay flag was saved first (false when there is no Fun motive),
            // decay is forced on for the value change, and the saved flag is then restored.
            mSim.Motives.SetDecay(CommodityKind.Fun, true);
            mSim.Motives.SetValue(CommodityKind.Fun, mSim.Motives.GetValue(CommodityKind.Fun) + kFunBonus);
            mSim.Motives.SetDecay(CommodityKind.Fun, decay);

            // Removal happens after the Fun change, one RemoveElement call per listed buff.
            foreach (BuffNames buffDefinitionToBeRemoved in kRemovedBuffs)
            {
                bm.RemoveElement(buffDefinitionToBeRemoved);
            }
        }
    }

    #endregion

    #region BuffSyntheticSadness

    /// <summary>
    /// Opposite of Artificially Overjoyed: lowers Fun once and removes that buff.
    /// </summary>
    public class BuffSyntheticSadness : Buff
    {
        public BuffSyntheticSadness(Buff.BuffData info) : base(info) { }

        [Tunable, TunableComment("BuffNames of buffs to remove when this buff is applied")]
        static BuffNames[] kRemovedBuffs = new BuffNames[]{BuffNames.ArtificiallyOverjoyed };

        [Tunable, TunableComment("Negative Int : Amount to reduce the Fun motive when buff is applied.")]
        static int kFunPenalty = -15;

        /// <summary>
        /// Uses the same save, force and restore pattern on Fun decay as BuffArtificiallyOverjoyed
        /// before applying the penalty.
        /// </summary>
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            Sim mSim = bm.Actor;
            // WORKAROUND: This way, you'll always get the same amount of fun, even if they're not currently on decay.
            bool decay = mSim.Motives.GetMotive(CommodityKind.Fun) != null ? mSim.Motives.GetMotive(CommodityKind.Fun).HasDecay : false;
            mSim.Motives.SetDecay(CommodityKind.Fun, true);
            // The penalty is negative, so it is added: with the default -15, a Fun value of 20
            // becomes 5.
            mSim.Motives.SetValue(CommodityKind.Fun, mSim.Motives.GetValue(CommodityKind.Fun) + kFunPenalty);
            mSim.Motives.SetDecay(CommodityKind.Fun, decay);

            // The only listed buff is ArtificiallyOverjoyed, so the two synthetic moods cannot
            // stack after this one is applied.
            foreach (BuffNames buffDefinitionToBeRemoved in kRemovedBuffs)
            {
                bm.RemoveElement(buffDefinitionToBeRemoved);
            }
        }
    }

    #endregion
}
