/*
 * Implements a skill that tracks a Sim's progress with future technology. It keeps counters for
 * unique pod dreams, synthesized food, pod dreams, tricks, jetpack travel and shared sprites, plus
 * a bit set of unlocked holo-pet sprite forms. Nested journal classes hold a back-reference to the
 * skill and read those counters live to build localized text; CreateSkillJournalInfo assembles
 * them into lists. Levelling up unlocks sprite forms by index from paired tunable arrays, and each
 * unlock re-checks whether the sprite collection is complete. The nested Inspect interaction
 * stamps LastTimeInspect, which its test reads to enforce a cooldown, and static helpers fire a
 * one-shot broadcaster so Sims it reaches react to new tech.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.UI.ObjectPicker;

namespace Sims3.Gameplay.Skills
{
    public class FutureSkill : Skill
    {
        #region Localization
        /// <summary>
        /// Prefix for every string key in this skill; LocalizeString joins it to a name with a
        /// colon, so "DreamsOnPod" becomes "Gameplay/Skills/FutureSkill:DreamsOnPod".
        /// </summary>
        const string sLocalizationKey = "Gameplay/Skills/FutureSkill";

        public static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Gendered overload: passes isFemale through so the localizer can choose a gendered form
        /// of the same prefixed key.
        /// </summary>
        public static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }
        #endregion Localization

        #region Members
        /// <summary>
        /// Reactions drawn from when a teen-or-older Sim reacts to future tech; OnReactToFutureTech
        /// uses kChildReactions for everyone else.
        /// </summary>
        static ReactionTypes[] kReactions = new ReactionTypes[]
        {
            ReactionTypes.WhatisThis,
            ReactionTypes.Oooh,
            ReactionTypes.Amazed,
            ReactionTypes.Fascinated,
            ReactionTypes.Wowed
        };

        static ReactionTypes[] kChildReactions = new ReactionTypes[]
        {
            ReactionTypes.Cheer,
            ReactionTypes.Wowed
        };

        [Tunable]
        [TunableComment("Range:  integer  Description:  Number of unique digital dreams to satisfy digital dreamer Challenge - Ana.")]
        public static int knumUniqueDigitalDreams = 20;

        [Tunable]
        [TunableComment("Range:  integer  Description: Number of synthesizes complete to satisfy synthesized Challenge. - Ana")]
        public static int kNumExperimentsForSynthesized = 20;

        [Tunable]
        [TunableComment("Range:  integer  Description: Sprite count needed to satisfy Catch Em All Challenge (excluding career sprites). - Ana")]
        public static int kNumSpritesCollected = 10;

        [Tunable]
        [TunableComment("Range:  0-10  Description: Future skill level at which embracing the future buff is removed - Ana")]
        public static int kEmbracingBuffRemoval = 5;

        /// <summary>
        /// Indexed directly by the Sim's future skill level, so it needs one entry for each level 0
        /// through 10 (eleven entries); at level 3 the reaction chance is 70.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  0-100  Description: Percentage chance of reacting when seeing future tech, per skill level - Lee")]
        public static int[] kReactToFutureTech = new int[] { 100, 90, 80, 70, 60, 50, 40, 30, 20, 10, 0 };

        /// <summary>
        /// Paired by index with kSpriteSkillLevels: SkillLeveledUp unlocks kFutureSkillPets[i] once
        /// the level reaches kSpriteSkillLevels[i], so this array must be at least as long as that
        /// one.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  HoloPetType[]  Description:  Pets that are unlocked at future skill level defined in kSpriteSkillLevels. In the form of 'PetA' 'PetB' etc through 'PetJ'")]
        public static HoloPetType[] kFutureSkillPets = new HoloPetType[] { HoloPetType.PetJ, HoloPetType.PetI, HoloPetType.PetC };

        [Tunable]
        [TunableComment("Range: Int 0 - 10.  Description:  An array specifying the future skill levels needed to allow unlocking a new sprite form listed in kFutureSkillPets- KRT")]
        public static int[] kSpriteSkillLevels = new int[] { 3, 5, 7 };

        [Tunable]
        [TunableComment("Description: Reaction broadcaster params for sims who witness new tech.")]
        private static ReactionBroadcasterParams kNewTechBroadcastParams = new ReactionBroadcasterParams();

        /// <summary>
        /// Property keys for ExportMembers and ImportMembers; each member must be written and read
        /// under the same key, or a load falls back to the default value.
        /// </summary>
        private const uint kHashHoverBoardRides = 0x9C3A8DE4;
        private const uint kHashFoodSynthesized = 0x99583A33;
        private const uint kHashUnlockedSpriteFlags = 0xAD7FEA5A;
        private const uint kDream = 0x04D1E265;
        private const uint kTricks = 0x4B673C35;
        private const uint kJetPackTravel = 0x045811A9;
        private const uint kSpritesShared = 0xEE309DD2;

        private const uint kHashDigitalDreamer = 0x98352709;
        private const uint kHashSynthesized = 0x922CBACB;

        /// <summary>
        /// Values returned and set by the IsNew property of each lifetime opportunity wrapper; they
        /// start true.
        /// </summary>
        private bool mDigitalDreamer = true;
        private bool mSynthesized = true;
        private bool mNumSpritesCollected = true;

        private int mUniqueDigitialDreams = 0;
        private int mFoodSynthesized = 0;
        /// <summary>
        /// One bit per HoloPetType value, set by UnlockSprite at bit (int)sprite and tested by
        /// SpriteUnlocked and SpritesCollectedCompleted.
        /// </summary>
        private uint mUnlockedSpriteFlags = 0;
        private int mDreams = 0;
        private int mTricks = 0;
        private int mJetPackTravel = 0;
        private int mSpritesShared = 0;

        /// <summary>
        /// Time of the last Inspect run; zero ticks is read by the Inspect test as never inspected,
        /// so no cooldown applies.
        /// </summary>
        public DateAndTime LastTimeInspect;

        /// <summary>
        /// The journal lists are not persisted; they exist only after CreateSkillJournalInfo runs,
        /// and until then TrackedStats and LifetimeOpportunities return null.
        /// </summary>
        [Persistable(false)]
        private List<ITrackedStat> mTrackedStats;
        private List<ILifetimeOpportunity> mLifetimeOpportunities;
        #endregion Members

        #region Journal Classes
        /// <summary>
        /// Journal wrappers like this one store no value of their own; each Description call
        /// formats the skill's current counter, so the text follows later changes without being
        /// rebuilt.
        /// </summary>
        class DreamsOnPod : ITrackedStat
        {
            FutureSkill mSkill;

            public DreamsOnPod(FutureSkill skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get { return LocalizeString("DreamsOnPod", mSkill.UniqueDigitalDream); }
            }
        }

        class NumFoodSynthesized : ITrackedStat
        {
            FutureSkill mSkill;

            public NumFoodSynthesized(FutureSkill skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get { return LocalizeString("FoodSynthesized", mSkill.mFoodSynthesized); }
            }
        }

        class JetpackTravel : ITrackedStat
        {
            FutureSkill mSkill;

            public JetpackTravel(FutureSkill skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get { return LocalizeString("JetpackTravel", mSkill.JetPackTravel); }
            }
        }

        class SpritesSharedChallange : ITrackedStat
        {
            FutureSkill mSkill;

            public SpritesSharedChallange(FutureSkill skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get { return LocalizeString("SpritesSharedChallange", mSkill.SpritesShared); }
            }
        }
        #endregion Journal Classes

        #region Lifetime Opportunity Classes
        class DigitalDreamer : ILifetimeOpportunity
        {
            FutureSkill mSkill;

            public DigitalDreamer(FutureSkill skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get { return LocalizeString("DigitalDreamerTitle"); }
            }

            public string RewardDescription
            {
                get { return LocalizeString("DigitalDreamerDescription", knumUniqueDigitalDreams); }
            }

            public string AchievedDescription
            {
                // Gendered text keyed on the owner's IsFemale, with the owner passed as the format
                // argument.
                get { return LocalizeString(mSkill.mSkillOwner.IsFemale, "DigitalDreamerAchieved", mSkill.mSkillOwner); }
            }

            /// <summary>
            /// Reads and writes the skill's mDigitalDreamer field directly, so this flag is shared
            /// with the skill's export and import code.
            /// </summary>
            public bool IsNew
            {
                get { return mSkill.mDigitalDreamer; }
                set { mSkill.mDigitalDreamer = value; }
            }

            public bool Completed
            {
                get { return mSkill.DigitalDreamerCompleted; }
            }
        }

        class Synthesized : ILifetimeOpportunity
        {
            FutureSkill mSkill;

            public Synthesized(FutureSkill skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get { return LocalizeString("SynthesizedTitle"); }
            }

            public string RewardDescription
            {
                get { return LocalizeString("SynthesizedDescription", kNumExperimentsForSynthesized); }
            }

            public string AchievedDescription
            {
                get { return LocalizeString(mSkill.SkillOwner.IsFemale, "SynthesizedAchieved", mSkill.mSkillOwner); }
            }

            public bool IsNew
            {
                get { return mSkill.mSynthesized; }
                set { mSkill.mSynthesized = value; }
            }

            public bool Completed
            {
                get { return mSkill.SynthesizedCompleted; }
            }
        }

        class SpritesCollected : ILifetimeOpportunity
        {
            FutureSkill mSkill;

            public SpritesCollected(FutureSkill skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get { return LocalizeString("SpritesCollectedTitle"); }
            }

            public string RewardDescription
            {
                get { return LocalizeString("SpritesCollectedDescription", kNumSpritesCollected); }
            }

            public string AchievedDescription
            {
                // Unlike the other two opportunities, this text uses the non-gendered overload.
                get { return LocalizeString("SpritesCollectedAchieved", mSkill.mSkillOwner); }
            }

            public bool IsNew
            {
                get { return mSkill.mNumSpritesCollected; }
                set { mSkill.mNumSpritesCollected = value; }
            }

            public bool Completed
            {
                // Passing true lets the completion check unlock a missing sprite it finds on a
                // disc in the inventory, so reading this property can change mUnlockedSpriteFlags.
                get { return mSkill.SpritesCollectedCompleted(true); }
            }
        }
        #endregion Lifetime Opportunity Classes

        #region Misc
        public int UniqueDigitalDream
        {
            get { return mUniqueDigitialDreams; }
            set { mUniqueDigitialDreams = value; }
        }
        public int FoodSynthesized
        {
            get { return mFoodSynthesized; }
            set { mFoodSynthesized = value; }
        }

        public int DreamsHadOnPod
        {
            get { return mDreams; }
            set { mDreams = value; }
        }

        public int TricksPerformed
        {
            get { return mTricks; }
            set { mTricks = value; }
        }

        public int JetPackTravel
        {
            get { return mJetPackTravel; }
            set { mJetPackTravel = value; }
        }

        public int SpritesShared
        {
            get { return mSpritesShared; }
            set { mSpritesShared = value; }
        }

        /// <summary>
        /// Marks which dream keys have already counted toward mUniqueDigitialDreams;
        /// UpdateUniqueDreamsHad indexes it directly, so keys must lie in 0..147.
        /// </summary>
        public bool[] DreamsHadMap = new bool[148];
        #endregion Misc

        #region Inspect Interaction
        public sealed class Inspect : Interaction<Sim, IFutureObject>
        {
            private sealed class Definition : InteractionDefinition<Sim, IFutureObject, Inspect>
            {
                /// <summary>
                /// Blocks the interaction while the cooldown runs: with an inspection 0.3 Sim hours
                /// ago and kCoolDownTimer 0.5, elapsed is below the limit and the test fails; a Sim
                /// without the skill gets zero ticks and passes.
                /// </summary>
                protected override bool Test(Sim actor, IFutureObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {

                    FutureSkill futureskill = actor.SkillManager.GetSkill<FutureSkill>(SkillNames.Future);
                    DateAndTime time;
                    if (futureskill == null)
                    {
                        time.Ticks = 0L;
                    }
                    else
                    {
                        time = futureskill.LastTimeInspect;
                    }
                    if ((time.Ticks != 0L) && (SimClock.ElapsedTime(TimeUnit.Hours, time) < kCoolDownTimer))
                    {
                        return false;
                    }

                    return true;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            [Tunable]
            [TunableComment("Cool down before Sim can do this interaction again, in Sim hours")]
            private static float kCoolDownTimer = 0.5f;

            /// <summary>
            /// Indexed by skill level in InspectScoringFunction, so it needs an entry for levels 0
            /// through 10.
            /// </summary>
            [Tunable]
            [TunableComment("Range: 0-1  Inspect advertisement multiplier based on skill level")]
            public static float[] kAdvert = new float[] {100f, 75f, 50f, 25f, 0f, 0f, 0f, 0f, 0f, 0f, 0f};

            [Tunable]
            [TunableComment("Range: Integer  Distance to which sim routes before inspecting it")]
            public static float kRouteDist = 1f;
            protected override bool Run()
            {
                bool success = false;

                // If routing within kRouteDist of the target fails, Run returns before
                // StandardEntry, so no skill is added and the cooldown is not started.
                if (!Actor.RouteToPointRadius(Target.Position, kRouteDist)) 
                {
                    return false;
                }

                // Adds the future skill if the Sim lacks it, so the GetSkill call after it can
                // find the skill; the null check below still guards the case where it does not.
                Actor.SkillManager.AddElement(SkillNames.Future);
                FutureSkill futureSkill = Actor.SkillManager.GetSkill<FutureSkill>(SkillNames.Future);

                StandardEntry();

                BeginCommodityUpdates();
                Actor.PlayReaction(ReactionTypes.WhatisThis, ReactionSpeed.Immediate);

                if (futureSkill != null) 
                {
                    // Starting the cooldown here is what makes the Definition test reject the next
                    // attempt for kCoolDownTimer hours.
                    futureSkill.LastTimeInspect = SimClock.CurrentTime();
                }

                // The inspection has happened, so Run reports true and the commodity
                // updates end as successful.
                success = true;
                EndCommodityUpdates(success);
                StandardExit();

                return success;
            }

            [ScoringFunction]
            public static float InspectScoringFunction(Sim actor, InteractionObjectPair interactionObjectPair)
            {

                // The score is 1 scaled by kAdvert for the Sim's level, taking level 0 when the
                // Sim has no skill: a new Sim scores 100, level 2 scores 50, and level 4 or above
                // scores 0.
                float score = 1;

                FutureSkill futureSkill = actor.SkillManager.GetSkill<FutureSkill>(SkillNames.Future);
                int skillLevel = futureSkill == null ? 0 : futureSkill.SkillLevel;
                score *= kAdvert[skillLevel];

                return score;
            }
        }
        #endregion Inspect Interaction

        #region FutureSkill Methods
        public FutureSkill(SkillNames guid)
            : base(guid)
        {
        }

        private FutureSkill()
        {
        }

        public override void InitSkill()
        {
            base.InitSkill();
        }

        public override bool OnLoadFixup()
        {
            return base.OnLoadFixup();
        }

        public override bool IsVisibleInUI()
        {
            bool isVisible = base.IsVisibleInUI();

            // For a Sim flagged IsEP11Bot, visibility also needs a trait chip manager holding
            // element 7ul; other Sims keep the base result.
            if (mSkillOwner.IsEP11Bot)
            {
                isVisible = isVisible && (mSkillOwner.TraitChipManager != null && mSkillOwner.TraitChipManager.HasElement(7ul));
            }
            return isVisible;
        }

        public override float ComputeSkillGainMod()
        {
            float baseGainMod = base.ComputeSkillGainMod();

            // The gain modifier is additive: the gnome modifier for the owner's created Sim is
            // added on top of the base modifier.
            baseGainMod += GetVGnomeSkillModifier(SkillOwner.CreatedSim);

            return baseGainMod;
        }

        public override void OnSkillAddition(bool suppressTNS)
        {
            // The tutorial lesson fires only when notifications are not suppressed; the base
            // addition runs in either case.
            if (!suppressTNS)
            {
                Tutorialette.TriggerLesson(Lessons.FutureSkill, SkillOwner.CreatedSim);
            }
            base.OnSkillAddition(suppressTNS);
        }

        public override void SkillLeveledUp()
        {
            // Check to see if there are any available sprite forms that should be unlocked for this level and do so.
            for (int i = 0; i < kSpriteSkillLevels.Length; i++)
            {
                if (kSpriteSkillLevels[i] <= SkillLevel)
                {
                    UnlockSprite(kFutureSkillPets[i]);
                }
            }

            // The buff and event steps need a created Sim; for a description with no instantiated
            // Sim they are skipped, but the sprite unlocks above still apply.
            Sim ownerSim = SkillOwner.CreatedSim;
            if (ownerSim != null)
            {
                if (SkillLevel >= kEmbracingBuffRemoval && ownerSim.BuffManager != null)
                {
                    ownerSim.BuffManager.RemoveElement(BuffNames.EmbracingTheFuture);
                }

                if (SkillLevel >= MaxSkillLevel)
                {
                    EventTracker.SendEvent(EventTypeId.kHighTechCollector, ownerSim);
                }
            }

            // The base level-up handling runs only when SkillPoints is nonzero.
            if (SkillPoints != 0f)
            {
                base.SkillLeveledUp();
            }

        }

        public override Skill Clone(SimDescription owner)
        {
            // The "as" cast yields null if the base clone is not a FutureSkill.
            FutureSkill skill = base.Clone(owner) as FutureSkill;

            return skill;
        }

        public override void SetupAmbientRabbitholeSkillClassSounds(ObjectGuid targetGuid, ref ObjectSound classSound1, ref ObjectSound classSound2)
        {

            // Both sounds are started with StartLoop and returned through the ref parameters, so
            // the caller holds the handles for stopping them later.
            classSound1 = new ObjectSound(targetGuid, "rhole_observatory_training_lp");
            classSound1.StartLoop();

            classSound2 = new ObjectSound(targetGuid, "rhole_observatory_training_oneshot");
            classSound2.StartLoop();

        }

        public override void StartSkillGain(float rate, bool showSkillMeterEvenForNpc, bool hideSkillMeter)
        {
            // Triggers the future skill tutorial lesson on every skill-gain start, unlike
            // OnSkillAddition, which respects suppressTNS.
            Tutorialette.TriggerLesson(Lessons.FutureSkill, SkillOwner.CreatedSim);

            base.StartSkillGain(rate, showSkillMeterEvenForNpc, hideSkillMeter);
        }
        #endregion FutureSkill Methods

        #region JournalAccessors
        public override List<ITrackedStat> TrackedStats
        {
            get { return mTrackedStats; }
        }

        public override List<ILifetimeOpportunity> LifetimeOpportunities
        {
            get { return mLifetimeOpportunities; }
        }

        /// <summary>
        /// Builds fresh lists each call, replacing any earlier ones. The order of Add calls sets
        /// the order in which the journal lists stats and opportunities.
        /// </summary>
        public override void CreateSkillJournalInfo()
        {
            mTrackedStats = new List<ITrackedStat>();
            mTrackedStats.Add(new DreamsOnPod(this));
            mTrackedStats.Add(new NumFoodSynthesized(this));
            mTrackedStats.Add(new JetpackTravel(this));
            mTrackedStats.Add(new SpritesSharedChallange(this));

            mLifetimeOpportunities = new List<ILifetimeOpportunity>();
            mLifetimeOpportunities.Add(new DigitalDreamer(this));
            mLifetimeOpportunities.Add(new Synthesized(this));
            mLifetimeOpportunities.Add(new SpritesCollected(this));
        }

        /// <summary>
        /// No header entries are produced for any page; the list is always empty.
        /// </summary>
        public override List<HeaderInfo> HeaderInfo(int page)
        {
            List<HeaderInfo> headerList = new List<HeaderInfo>();

            return headerList;
        }

        public override List<TabInfo> SecondaryTabs
        {
            get
            {
                // A new empty list is built on every read, so callers never share or receive any
                // tabs.
                List<TabInfo> tabList = new List<TabInfo>();

                return tabList;
            }
        }
        #endregion JournalAccessors

        #region Static Methods
        /// <summary>
        /// Convenience overload that uses the tunable kNewTechBroadcastParams.
        /// </summary>
        public static void SetupReactToFutureTech(IGameObject target)
        {
            SetupReactToFutureTech(target, kNewTechBroadcastParams);
        }

        public static void SetupReactToFutureTech(IGameObject target, ReactionBroadcasterParams newTechBroadcastParams)
        {
            // The one-shot pulse invokes OnReactToFutureTech with each Sim it reaches and the
            // broadcaster itself.
            ReactionBroadcaster.CreateOneShotPulse(target, newTechBroadcastParams, new ReactionBroadcaster.BroadcastCallback(OnReactToFutureTech));
        }

        public static void OnReactToFutureTech(Sim actor, ReactionBroadcaster broadcaster)
        {
            // The reaction broadcaster that triggers coming in here is a generic broadcaster.
            // First we want to bail out if the Sim's current object is the broadcaster object - ie, they're using the holo-whatever.
            if ((broadcaster.BroadcastingObject.IsActorUsingMe(actor)))
            {
                return;
            }

            // A negative level short-circuits the random roll so the Sim always reacts; otherwise
            // the level indexes kReactToFutureTech, so at level 10 the chance is 0 and the Sim
            // never reacts.
            int initialFutureSkillLevel = actor.SkillManager.GetSkillLevel(SkillNames.Future);
            if (initialFutureSkillLevel < 0 || RandomUtil.RandomChance(kReactToFutureTech[initialFutureSkillLevel]))
            {
                ReactionTypes[] reactions;
                if (actor.SimDescription.TeenOrAbove)
                {
                    reactions = kReactions;
                }
                else
                {
                    reactions = kChildReactions;
                }

                // if a holo-computer or bot making station, play a reaction facing it. If another Sim carries a holo pet, react to that Sim. Otherwise just add in a watch.
                if (broadcaster.BroadcastingObject is IHoloComputer || broadcaster.BroadcastingObject is IBotMakingStation)
                {
                    actor.PlayReaction(reactions[RandomUtil.GetInt(reactions.Length - 1)],
                        new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior), broadcaster.BroadcastingObject as GameObject,
                        ReactionSpeed.AfterInteraction);
                }
                else if (broadcaster.BroadcastingObject is Sim)
                {
                    Sim otherSim = broadcaster.BroadcastingObject as Sim;

                    // A broadcasting Sim causes a reaction only while in a holo-pet carrying
                    // posture; any other Sim broadcaster produces nothing.
                    if (otherSim.Posture is ICarryingHoloPetPosture)
                    {
                        actor.PlayReaction(reactions[RandomUtil.GetInt(reactions.Length - 1)], 
                            new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior), otherSim,
                            ReactionSpeed.AfterInteraction);
                    }
                }
                else
                {
                    // For any other broadcaster, a generic watch interaction with the in-the-air
                    // reaction is queued, and the duplicate check keeps repeated pulses from
                    // stacking copies.
                    Sim.GenericWatch gw = Sim.GenericWatch.Singleton.CreateInstance(broadcaster.BroadcastingObject, actor,
                        new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior), true, true)
                        as Sim.GenericWatch;
                    gw.SetWatchReaction(WatchReactions.WatchInTheAir);

                    actor.InteractionQueue.AddAfterCheckingForDuplicates(gw);
                }
            }
        }
        #endregion Static Methods

        #region FutureSkill  Lifetime Progress
        /// <summary>
        /// Completed once the unique dream count reaches the tunable target: 20 by default, so 19
        /// dreams is incomplete and 20 is complete.
        /// </summary>
        public bool DigitalDreamerCompleted
        {
            get { return mUniqueDigitialDreams >= knumUniqueDigitalDreams; }
        }

        public void UpdateUniqueDreamsHad(int key)
        {
            // Only the first sighting of a key increments the count and re-tests lifetime
            // opportunities; repeated keys do nothing.
            if (!DreamsHadMap[key])
            {
                // DreamsHadMap is a bool array with 148 entries.
                DreamsHadMap[key] = true;
                mUniqueDigitialDreams++;
                TestForNewLifetimeOpp();
            }
        }

        public bool SynthesizedCompleted
        {
            get { return mFoodSynthesized >= kNumExperimentsForSynthesized; }
        }

        public bool SpritesCollectedCompleted(bool unlockPreloadedSprite)
        {
            // Discards the missing sprite for callers that only need the yes/no result.
            HoloPetType missingSprite; // Dummy out variable
            return SpritesCollectedCompleted(unlockPreloadedSprite, out missingSprite);
        }

        public bool SpritesCollectedCompleted(bool unlockPreloadedSprite, out HoloPetType missingSprite)
        {
            // PetK stays as the result when no counted bit is clear; otherwise the loop overwrites
            // it with the highest missing index.
            missingSprite = HoloPetType.PetK;

            int archivedSpriteTypes = 0;

            for (int i=0; i < kNumSpritesCollected; i++)
            {
                // Shift binds tighter than &, so this tests bit i of the flags. Only bits 0
                // through kNumSpritesCollected-1 are counted (0..9 by default).
                if ((mUnlockedSpriteFlags & 1 << i) != 0)
                {
                    archivedSpriteTypes++;
                }
                else
                {
                    missingSprite = (HoloPetType)i;
                }
            }

            // The inventory is searched only when exactly one counted sprite is missing; with two
            // or more missing the result is false without looking at discs.
            if (archivedSpriteTypes == kNumSpritesCollected-1)
            {
                // if only one sprite type is missing, check the
                // inventory for a disc holding it and unlock it if found.
                Sim ownerSim = SkillOwner.CreatedSim;
                if (ownerSim != null)
                {
                    // With bits 0-8 set and bit 9 clear, missingSprite is (HoloPetType)9; a disc
                    // that has that sprite unlocked raises the count to 10 and the method returns
                    // true.
                    List<IHoloDisc> discList = ownerSim.Inventory.FindAll<IHoloDisc>(false);
                    foreach(IHoloDisc disc in discList)
                    {
                        if (disc.SpriteUnlocked(missingSprite))
                        {
                            // When unlockPreloadedSprite is false the sprite is counted but its
                            // bit is left clear.
                            if (unlockPreloadedSprite)
                            {
                                UnlockSprite(missingSprite, false /* Avoid ending up back in this function*/);
                            }
                            
                            archivedSpriteTypes++;
                            break;
                        }
                    }
                }
            }
            return archivedSpriteTypes >= kNumSpritesCollected;
        }
        #endregion FutureSkill  Lifetime Progress

        #region FutureSkill Member Operations
        public override bool ExportContent(IPropertyStreamWriter writer)
        {
            // If the base export fails, nothing of this skill is written and the failure is
            // returned.
            if (!base.ExportContent(writer))
            {
                return false;
            }

            // Export order matches the import order in ImportContent; the keys, not the order,
            // identify each value.
            ExportMembers(writer);
            ExportLifetimeOpportunities(writer);

            return true;
        }

        public override bool ImportContent(IPropertyStreamReader reader)
        {
            // If the base import fails, this skill's members keep their current values.
            if (!base.ImportContent(reader))
            {
                return false;
            }

            ImportMembers(reader);
            ImportLifetimeOpportunities(reader);

            return true;
        }

        public override void MergeTravelData(Skill skill)
        {
            // The base merge runs first, then the future-skill fields are overwritten.
            base.MergeTravelData(skill);

            FutureSkill futureSkill = skill as FutureSkill;
            // The travelling copy's values replace these fields outright, with no summing. The
            // cast is assumed to succeed, since futureSkill is dereferenced without a null check.
            // mDigitalDreamer and mNumSpritesCollected are not carried over.
            mUniqueDigitialDreams = futureSkill.mUniqueDigitialDreams;
            mFoodSynthesized = futureSkill.mFoodSynthesized;
            mSynthesized = futureSkill.mSynthesized;
            mUnlockedSpriteFlags = futureSkill.mUnlockedSpriteFlags;
            mDreams = futureSkill.mDreams;
            mTricks = futureSkill.mTricks;
            mJetPackTravel = futureSkill.mJetPackTravel;
            mSpritesShared = futureSkill.mSpritesShared;
        }

        private void ExportMembers(IPropertyStreamWriter writer)
        {
            writer.WriteInt32(kHashHoverBoardRides, mUniqueDigitialDreams);
            writer.WriteInt32(kHashFoodSynthesized, mFoodSynthesized);
            writer.WriteUint32(kHashUnlockedSpriteFlags, mUnlockedSpriteFlags);
            writer.WriteInt32(kDream, mDreams);
            writer.WriteInt32(kTricks, mTricks);
            writer.WriteInt32(kJetPackTravel, mJetPackTravel);
            writer.WriteInt32(kSpritesShared, mSpritesShared);
        }

        private void ImportMembers(IPropertyStreamReader reader)
        {
            // A missing key leaves the member at 0, so data saved without a value loads as zero
            // progress.
            reader.ReadInt32(kHashHoverBoardRides, out mUniqueDigitialDreams, 0);
            reader.ReadInt32(kHashFoodSynthesized, out mFoodSynthesized, 0);
            reader.ReadUint32(kHashUnlockedSpriteFlags, out mUnlockedSpriteFlags, 0);
            reader.ReadInt32(kDream, out mDreams, 0);
            reader.ReadInt32(kTricks, out mTricks, 0);
            reader.ReadInt32(kJetPackTravel, out mJetPackTravel, 0);
            reader.ReadInt32(kSpritesShared, out mSpritesShared, 0);
        }

        private void ExportLifetimeOpportunities(IPropertyStreamWriter writer)
        {
            writer.WriteBool(kHashDigitalDreamer, mDigitalDreamer);
            writer.WriteBool(kHashSynthesized, mSynthesized);
        }

        private void ImportLifetimeOpportunities(IPropertyStreamReader reader)
        {
            // A missing key loads the opportunity as new (true), matching the field initializers.
            reader.ReadBool(kHashDigitalDreamer, out mDigitalDreamer, true);
            reader.ReadBool(kHashSynthesized, out mSynthesized, true);
        }
        #endregion FutureSkill Member Operations

        #region Sprite Operations
        /// <summary>
        /// Unlocks with the collection check on, then re-tests lifetime opportunities so a finished
        /// collection can be reported.
        /// </summary>
        public void UnlockSprite(HoloPetType sprite)
        {
            UnlockSprite(sprite, true );
            TestForNewLifetimeOpp();
        }

        /// <summary>
        /// Must pass in checkCompletedCollection false when calling this from SpritesCollectedCompleted() to prevent infinite loop.
        /// </summary>
        /// <param name="sprite"></param>
        /// <param name="checkCompletedCollection"></param>
        public void UnlockSprite(HoloPetType sprite, bool checkCompletedCollection)
        {
            // Sets bit (int)sprite in the flags; the value cast to uint is shifted, so the bit
            // position follows C# shift rules for a 32-bit value.
            mUnlockedSpriteFlags |= (uint)1 << (int)sprite;

            if (checkCompletedCollection)
            {
                // When the collection check finds every counted sprite, PetK is unlocked too;
                // passing false there stops that call from checking again.
                if (SpritesCollectedCompleted(true))
                {
                    UnlockSprite(HoloPetType.PetK, false);
                }
            }
        }

        public bool SpriteUnlocked(HoloPetType sprite)
        {
            // Tests a single bit; a sprite counts as unlocked only if UnlockSprite or the import
            // set its bit.
            return (mUnlockedSpriteFlags & 1 << (int)sprite) != 0;
        }

        public bool HasUnlockedSprites()
        {
            // True if any bit is set, including a PetK bit set after a completed collection.
            return mUnlockedSpriteFlags != 0;
        }
        #endregion Sprite Operations
    }
}
