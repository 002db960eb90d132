/*
 * Runs the alien side of the game: daily alarms that top up an alien household, and a nightly
 * choice between abducting from the active household and sending one off-screen alien to visit. It
 * also holds the interactions aliens use around their Alien Brain Power motive. Startup builds the
 * outfit keys, the two never-persisted alarms and the persisted abduction counters. Shutdown
 * removes the alarms so a later Startup can add them again. The visitation alarm reads and then
 * clears those counters, and weighs relationships, offspring and space rocks on the home lot.
 * Brain power is raised by Shockwave and RestoreBrainPower, required by BioBoost, ScanSim and
 * SummonMeteor, drained to its minimum by SummonMeteor, and lowered by the work, skill-gain and
 * task helpers.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Island;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.UI.GameEntry;

namespace Sims3.Gameplay.ActorSystems
{
    public static class AlienUtils
    {
        /// <summary>
        /// Prefix joined to every short key passed to the LocalizeString helpers below, so a key
        /// such as "ScanObjectInteractionName" is looked up under this path.
        /// </summary>
        const string sLocalizationKey = "Gameplay/ActorSystems/Alien:";

        /// <summary>
        /// Gender-neutral form: forwards with isFemale false. It is used where the text does not
        /// vary with the actor's gender, such as the male pregnancy dialogs and the alien info
        /// name.
        /// </summary>
        static string LocalizeString(string name, params object[] parameters)
        {
            return LocalizeString(false, name, parameters);
        }

        /// <summary>
        /// Prepends sLocalizationKey and passes gender and parameters through unchanged. Keys that
        /// already carry a full path, like those in ShowAlienInfo, have to go to
        /// Localization.LocalizeString directly, or they would get the prefix twice.
        /// </summary>
        static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + name, parameters);
        }


        #region Startup/Shutdown

        /// <summary>
        /// Must run before any outfit key below is read, since all six stay kInvalidResourceKey
        /// until here. Each guard makes repeated calls harmless: an alarm is added only while its
        /// handle is invalid, and the helper is created only while the field is null. The helper
        /// field is marked PersistableStatic, so it may already hold a value.
        /// </summary>
        public static void Startup()
        {
            sAlienTeenFemaleOutfit = ResourceKey.CreateOutfitKeyFromProductVersion("tf_alienOutfit", ProductVersion.EP8);
            sAlienTeenMaleOutfit = ResourceKey.CreateOutfitKeyFromProductVersion("tm_alienOutfit", ProductVersion.EP8);
            sAlienAdultFemaleOutfit = ResourceKey.CreateOutfitKeyFromProductVersion("af_alienOutfit", ProductVersion.EP8);
            sAlienAdultMaleOutfit = ResourceKey.CreateOutfitKeyFromProductVersion("am_alienOutfit", ProductVersion.EP8);
            sAlienElderFemaleOutfit = ResourceKey.CreateOutfitKeyFromProductVersion("ef_alienOutfit", ProductVersion.EP8);
            sAlienElderMaleOutfit = ResourceKey.CreateOutfitKeyFromProductVersion("em_alienOutfit", ProductVersion.EP8);

            // Vacation worlds get no alarms and no abduction helper, so aliens there neither
            // refresh, visit nor abduct through this code.
            if (GameUtils.GetCurrentWorldType() != WorldType.Vacation)
            {
                if (sAlienHouseholdRefreshAlarm == AlarmHandle.kInvalidHandle)
                {
                    // Fires daily at hour 15. NeverPersisted alarms are not saved, which is why
                    // each session needs Startup to add this one again.
                    sAlienHouseholdRefreshAlarm = AlarmManager.Global.AddAlarmDay(15, DaysOfTheWeek.All, AlienRefreshCallBack, "Alien Household Refresh Alarm", AlarmType.NeverPersisted, Household.AlienHousehold);
                }

                if (sAlienVisitationAlarm == AlarmHandle.kInvalidHandle)
                {
                    // The hour is rolled once, when the alarm is made, between 0 and
                    // kAlienHouseholdLatestVisitHour. It then stays fixed for every later day of
                    // the session.
                    sAlienVisitationAlarm = AlarmManager.Global.AddAlarmDay(RandomUtil.GetInt(0, kAlienHouseholdLatestVisitHour), DaysOfTheWeek.All, AlienVisitationCallBack, "Alien Visitation Alarm", AlarmType.NeverPersisted, Household.AlienHousehold);
                }

                // Kept as is when it already exists, so rocks and telescope use counted so far are
                // not lost.
                if (sAlienAbductionHelper == null)
                {
                    sAlienAbductionHelper = new AlienAbductionHelper();
                }
            }
        }

        /// <summary>
        /// Removes both alarms and resets the handles to invalid. Without the reset, a later
        /// Startup would see stale handles and skip adding new alarms. The abduction helper is left
        /// in place.
        /// </summary>
        public static void Shutdown()
        {
            AlarmManager.Global.RemoveAlarm(sAlienHouseholdRefreshAlarm);
            AlarmManager.Global.RemoveAlarm(sAlienVisitationAlarm);
            sAlienHouseholdRefreshAlarm = AlarmHandle.kInvalidHandle;
            sAlienVisitationAlarm = AlarmHandle.kInvalidHandle;
        }
        #endregion

        /// <summary>
        /// Alien outfit keys per age and gender. They hold kInvalidResourceKey until Startup
        /// assigns them.
        /// </summary>
        public static ResourceKey sAlienTeenFemaleOutfit = ResourceKey.kInvalidResourceKey;
        public static ResourceKey sAlienTeenMaleOutfit = ResourceKey.kInvalidResourceKey;
        public static ResourceKey sAlienAdultFemaleOutfit = ResourceKey.kInvalidResourceKey;
        public static ResourceKey sAlienAdultMaleOutfit = ResourceKey.kInvalidResourceKey;
        public static ResourceKey sAlienElderFemaleOutfit = ResourceKey.kInvalidResourceKey;
        public static ResourceKey sAlienElderMaleOutfit = ResourceKey.kInvalidResourceKey;

        /// <summary>
        /// The number of aliens that will be kept in the alien household.
        /// </summary>
        [Tunable,
         TunableComment("The number of aliens that will be kept in the alien household.")]
        public static int kAlienHouseholdNumMembers = 5;
        /// <summary>
        /// The valid ages for members of the alien household.
        /// </summary>
        [Tunable,
         TunableComment("The valid ages for members of the alien household.")]
        public static CASAgeGenderFlags[] kAlienHouseholdValidAges = { CASAgeGenderFlags.YoungAdult,
                                                                       CASAgeGenderFlags.Adult,
                                                                       CASAgeGenderFlags.Elder
                                                                     };
        /// <summary>
        /// Upper bound of the random hour rolled in Startup for the visitation alarm.
        /// </summary>
        [Tunable,
         TunableComment("The latest hour of the day we'll try to send an alien.  The window is from midnight to this value.  Default value is 3, meaning we'll try to send an alien a random time from 12am - 3am.")]
        static int kAlienHouseholdLatestVisitHour = 3;
        /// <summary>
        /// Starting value of chanceToVisit in AlienVisitationCallBack, before the LTR, offspring
        /// and rock bonuses are added.
        /// </summary>
        [Tunable,
         TunableComment("The base chance an alien will visit the active household.")]
        static float kAlienHouseholdVisitChanceActive = 0.15f;
        /// <summary>
        /// Added at most once per night, however many active household members pass the threshold.
        /// </summary>
        [Tunable,
         TunableComment("If a particular alien has a hight LTR with a member of the active household, this will be added to the base chance.")]
        static float kAlienHouseholdVisitChanceActiveHighLTRMod = 0.1f;
        /// <summary>
        /// Added once for each active household member whose parents include the visitor, so two
        /// such children add it twice.
        /// </summary>
        [Tunable,
         TunableComment("If a particular alien has offspring in the active household, this will be added to the base chance.")]
        static float kAlienHouseholdVisitChanceOffspring = 0.1f;
        /// <summary>
        /// Added when the home lot holds at least kAlienHouseholdSpaceRocksForBonus objects that
        /// IsSpaceRock accepts, counted at the time of the check.
        /// </summary>
        [Tunable,
         TunableComment("If the active household as at least kAlienHouseholdSpaceRocksForBonus space rocks, this will be added to the base chance.")]
        static float kAlienHouseholdVisitChanceActiveSpaceRockMod = 0.1f;
        /// <summary>
        /// Compared with relationship Liking using &gt;=, so a liking of exactly 50 counts as high.
        /// </summary>
        [Tunable,
         TunableComment("An LTR between a Sim and an alien that is >= to this value will be considered 'High LTR'.")]
        static int kAlienHouseholdHighLTRThreshold = 50;
        /// <summary>
        /// A threshold, not a per-rock bonus: 5 rocks and 50 rocks give the same mod.
        /// </summary>
        [Tunable,
         TunableComment("The number of space rocks the active household must have on their lot to receive the kAlienHouseholdVisitChanceActiveSpaceRockMod.")]
        static int kAlienHouseholdSpaceRocksForBonus = 5;
        /// <summary>
        /// Rolled only after the home-lot roll fails. It picks among all lots except the home lot
        /// and tutorial lots.
        /// </summary>
        [Tunable,
         TunableComment("If an alien isn't sent to the active household, this is the chance one will visit a random lot.")]
        static float kAlienHouseholdVisitChanceRandom = 0.25f;
        /// <summary>
        /// A new member of the alien household will start with their logic skill within this range.
        /// </summary>
        [Tunable,
         TunableComment("A new member of the alien household will start with their logic skill within this range.")]
        public static int[] kAlienHouseholdLogicSkill = { 8, 10 };
        /// <summary>
        /// A new member of the alien household will start with their handiness skill within this range.
        /// </summary>
        [Tunable,
         TunableComment("A new member of the alien household will start with their handiness skill within this range.")]
        public static int[] kAlienHouseholdHandinessSkill = { 5, 7 };


        /// <summary>
        /// Each handle also works as an "already scheduled" flag for Startup, and Shutdown resets
        /// it.
        /// </summary>
        static AlarmHandle sAlienHouseholdRefreshAlarm = AlarmHandle.kInvalidHandle;
        static AlarmHandle sAlienVisitationAlarm = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// Rolled once per night, and only when CanASimBeAbducted allows it. A success replaces
        /// that night's visit.
        /// </summary>
        [Tunable,
         TunableComment("The base chance we will try to abduct a Sim from the active household on a nightly basis.")]
        static float kAbductionBaseChance = 0.05f;
        [Tunable,
         TunableComment("This value is added to kAbductionBaseChance if a member of the active household used a telescope.")]
        static float kAbductionTelescopeBonus = 0.05f;
        /// <summary>
        /// Multiplied by the stored rock count, then capped by kAbductionMaxSpaceRockBonus. With
        /// the defaults, 2 rocks give 0.04, while 3 or more give the 0.05 cap.
        /// </summary>
        [Tunable,
         TunableComment("This value is added to kAbductionBaseChance for each space rock collected by an active household member.")]
        static float kAbductionSpaceRockBonus = 0.02f;
        [Tunable,
         TunableComment("This is the max bonus collecting space rocks can provide.")]
        static float kAbductionMaxSpaceRockBonus = 0.05f;
        [Tunable,
         TunableComment("Sim minutes.  Once the abductee is picked up, how long they will remain in the ufo.")]
        public static int kAbductionLength = 10;

        /// <summary>
        /// When the abductee returns to their house, they will play one of these reactions randomly.
        /// </summary>
        [Tunable,
         TunableComment("When the abductee returns to their house, they will play one of these reactions randomly.")]
        public static ReactionTypes[] kAbductionReactions = {   ReactionTypes.Cry,
                                                                ReactionTypes.FreakOut,
                                                                ReactionTypes.Nauseous,
                                                                ReactionTypes.WhyMe };

        /// <summary>
        /// Counters that raise the next abduction chance. The visitation alarm sets them back to
        /// zero and false each time it makes an abduction check. They stay untouched on nights when
        /// CanASimBeAbducted returns false.
        /// </summary>
        [PersistableStatic]
        public static AlienAbductionHelper sAlienAbductionHelper = null;
        [Persistable]
        public class AlienAbductionHelper
        {
            /// <summary>
            /// Rock count applied to the abduction chance at the next check.
            /// </summary>
            public int SpaceRocksFound;
            /// <summary>
            /// Adds kAbductionTelescopeBonus at the next check when true.
            /// </summary>
            public bool TelescopeUsed;
        }

        #region ABP
        /// <summary>
        /// Rate handed to AddMotiveDelta by ApplyABPDeltaForWork. At most one of the two trait mods
        /// below is added to it.
        /// </summary>
        [Tunable,
         TunableComment("Alien Brain Power: The base motive delta for ABP while an alien is working.")]
        static float kABPBaseDeltaWhileWorking = -5;

        [Tunable,
         TunableComment("Alien Brain Power: If an alien has any of these traits, they will have a positive modifier added to the base delta.")]
        static TraitNames[] kABPTraitsPositive = { TraitNames.Workaholic, TraitNames.OfficeHero };
        [Tunable,
         TunableComment("Alien Brain Power: The motive delta modifier for ABP if the Sim has any of the 'positive' tratis.")]
        static float kABPDeltaTraitModPositive = 2;

        [Tunable,
         TunableComment("Alien Brain Power: If an alien has any of these traits, they will have a negative modifier added to the base delta.")]
        static TraitNames[] kABPTraitsNegative = { TraitNames.Loser, TraitNames.AbsentMinded };
        [Tunable,
         TunableComment("Alien Brain Power: The motive delta modifier for ABP if the Sim has any of the 'negative' tratis.")]
        static float kABPDeltaTraitModNegative = -2;

        /// <summary>
        /// Applied once, as a direct change to the motive value rather than as a rate.
        /// </summary>
        [Tunable,
         TunableComment("Alien Brain Power: When an alien completes a task for an active career, this amount will be directly added to their ABP motive.")]
        static float kABPChangeOnTaskCompletion = -5;

        /// <summary>
        /// ApplyABPDeltaForSkillGain picks index 0 when the skill has the Mental category and index
        /// 1 otherwise.
        /// </summary>
        [Tunable,
         TunableComment("Alien Brain Power: The base motive delta for ABP while an alien is gaining a skill. Index 0=Delta For Mental Skills, 1=Non-Mental Skills.")]
        static float[] kABPBaseDeltaSkillGain = { -10, -5 };

        #endregion

        #region Mind Control
        [Tunable,
         TunableComment("The minimum amount of ABP needed to do the Mind Control social.")]
        public static int kMindControlMinBrainPower = -75;
        [Tunable,
         TunableComment("The base chance Mind Control will be successful.")]
        public static float kMindControlBaseChance = 50;
        [Tunable,
         TunableComment("After applying all modifiers, this is the min chance the Alien will succeed.  For example, if the mods take the chance to 0 or less, the chance will be increased to this value.  Can be 0.")]
        public static float kMindControlMinChance = 10;
        [Tunable,
         TunableComment("If the actor is a genius, this is added to the base chance.  If the target is a genius, this is subtracted.")]
        public static float kMindControlChanceModGenius = 15;
        [Tunable,
         TunableComment("If the target is not an alien, but has some alien DNA, this value is subtracted.")]
        public static float kMindControlChanceModAlienDNA = 5;
        [Tunable,
         TunableComment("The Logic Skill mod.  First value represents level 1, the second level 10.  Will interpolate the value based off of the Sim's logic skill level.  The actor's skill will add to the chance, the target will subtract from it.")]
        public static float[] kMindControlChanceModLogic = { 5, 70 };
        [Tunable,
         TunableComment("The Mood mod.  First value represents -100 mood, the second +100 mood.  Will interpolate the value based off of the alien's current mood value.  This value will be added to the overall success chance.")]
        public static float[] kMindControlChanceModMood = { -10, 20 };
        #endregion

        #region Shockwave
        /// <summary>
        /// Self-targeted burst. It raises the actor's brain power, hits nearby Sims and objects,
        /// and then queues RestoreBrainPower.
        /// </summary>
        public class AlienShockwave : Interaction<Sim, Sim>
        {
            /// <summary>
            /// Radius passed to Queries.GetObjects around the actor's position.
            /// </summary>
            [Tunable,
             TunableComment("Valid Sims within this distance, on the same lot, will have shockwave effects applied to them.")]
            static int kShockwaveDistance = 15;

            [Tunable,
             TunableComment("The amount of Alien Brain Power the actor will receive.")]
            static int kABPGainActor = 50;
            /// <summary>
            /// Given only to other alien Sims of child age or older that fall within range.
            /// </summary>
            [Tunable,
             TunableComment("The amount of Alien Brain Power other aliens within the shockwave distance will receive.  Can be positive, negative or 0.")]
            static int kABPGainOther = 15;
            /// <summary>
            /// Rolled separately for each repairable object that is not broken and can break. At
            /// 0.5, about half of them break.
            /// </summary>
            [Tunable,
             TunableComment("Range: 0.0 - 1.0.  The percent chance a breakable object within the shockwave will break.  This chance is rolled on a per object basis.")]
            static float kBreakObjectChance = 0.5f;

            /// <summary>
            /// One reaction is picked at random for each affected Sim that is not an alien.
            /// </summary>
            [Tunable,
             TunableComment("Human Sims will play one of these reactions if within range.")]
            public static ReactionTypes[] kHumanReactions = { ReactionTypes.Terrified,
                                                              ReactionTypes.FreakOut,
                                                              ReactionTypes.Nauseous,
                                                              ReactionTypes.BadNoise,
                                                              ReactionTypes.HeadPain };

            // Definition class
            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, AlienShockwave>
            {
                /// <summary>
                /// Any alien may use this; unlike BioBoost or ScanSim, evolution is not required.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.SimDescription.IsAlien;
                }
            }
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Name is gendered by the actor.
            /// </summary>
            public override string GetInteractionName()
            {
                return LocalizeString(Actor.IsFemale, "AlienShockWaveInteractionName");
            }

            /// <summary>
            /// The scream balloon and animation play first. Then the actor gains kABPGainActor
            /// through a direct SetValue, and only after that are nearby Sims and objects affected.
            /// </summary>
            protected override bool Run()
            {
                ThoughtBalloonManager.BalloonData bd = new ThoughtBalloonManager.BalloonData("balloon_moodlet_stressed");
                bd.BalloonType = ThoughtBalloonTypes.kScreamBalloon;
                bd.Duration = ThoughtBalloonDuration.Medium;
                bd.mPriority = ThoughtBalloonPriority.High;

                Actor.ThoughtBalloonManager.ShowBalloon(bd);
                Actor.PlaySoloAnimation("a_alien_motFail_mindBlast_x", ProductVersion.EP8);

                Actor.Motives.SetValue(CommodityKind.AlienBrainPower, Actor.Motives.GetValue(CommodityKind.AlienBrainPower) + kABPGainActor);
                ApplyShockwave();

                // Pushed as a continuation at user-directed priority, so the actor goes straight
                // on to restoring brain power once this ends.
                InteractionInstance restore = RestoreBrainPower.Singleton.CreateInstance(Actor, Actor, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
                Actor.InteractionQueue.PushAsContinuation(restore, false);

                return true;
            }

            /// <summary>
            /// Walks every object within kShockwaveDistance once. Other human Sims of child age or
            /// older are affected: aliens gain kABPGainOther, while everyone else gets BrainFry,
            /// loses MindStatic and plays a random reaction. Objects that are not Sims can only
            /// break.
            /// </summary>
            private void ApplyShockwave()
            {
                foreach (GameObject obj in Queries.GetObjects<GameObject>(Actor.Position, kShockwaveDistance))
                {
                    Sim sim = obj as Sim;

                    if (sim != null)
                    {
                        // Skips the actor, Sims that are not human, and Sims younger than child.
                        if (sim != Actor && sim.IsHuman && sim.SimDescription.ChildOrAbove)
                        {
                            if (sim.SimDescription.IsAlien)
                            {
                                sim.Motives.SetValue(CommodityKind.AlienBrainPower, sim.Motives.GetValue(CommodityKind.AlienBrainPower) + kABPGainOther);
                            }
                            else
                            {
                                sim.BuffManager.AddElement(BuffNames.BrainFry, Origin.FromAlienBrainShockwave);
                                sim.BuffManager.RemoveElement(BuffNames.MindStatic);
                                sim.PlayReaction(RandomUtil.GetRandomObjectFromList(kHumanReactions), ReactionSpeed.NowOrLater);
                            }
                            // This check applies to aliens too, so a visiting alien caught in the
                            // wave also goes home.
                            if (Situations.VisitSituation.IsVisiting(sim))
                            {
                                Sim.MakeSimGoHome(sim, false);
                            }
                        }
                    }
                    else
                    {
                        // All four conditions must hold before the roll, so items that are already
                        // broken or cannot break never use up a chance.
                        if (obj.Repairable != null && !obj.Repairable.Broken && obj.Repairable.CanBreak() && RandomUtil.RandomChance01(kBreakObjectChance))
                        {
                            obj.Repairable.BreakObject();
                        }
                    }
                }
            }

        }
        #endregion

        #region RestoreBrainPower
        /// <summary>
        /// Solo loop that keeps an alien in a restoring animation until its AlienBrainPower motive
        /// reaches max, or until something else ends the loop.
        /// </summary>
        public class RestoreBrainPower : Interaction<Sim, Sim>
        {
            private sealed class Definition : SoloSimInteractionDefinition<RestoreBrainPower>
            {
                /// <summary>
                /// Only aliens can restore.
                /// </summary>
                protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return actor.SimDescription.IsAlien;
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "RestoreBrainPowerInteractionName");
                }
            }
            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Picks the animation from the current posture, tested in this order: relaxing,
            /// lounging, sitting, then floor. The first match wins.
            /// </summary>
            protected override bool Run()
            {
                EnterStateMachine("RestoreBrainPower", "Enter", "x");
                string ExitStateMachine = "Exit";
                Posture posture = Actor.Posture;
                if (posture.Satisfies(CommodityKind.Relaxing, null))
                {
                    ExitStateMachine = "Relax";
                    // Relaxing swaps in the posture's own state machine in place of the one just
                    // entered, and the exit state becomes "Relax" instead of "Exit".
                    mCurrentStateMachine = posture.GetPostureStateMachine(PostureInteractions.RestoreBrainPower, null);
                    AnimateSim("RestoreBrainPower");
                }
                else if (posture.Satisfies(CommodityKind.Lounging, null))
                {
                    SetActor("chairLounge", posture.Container);
                    AnimateSim("RestoreLounging");
                }
                else if (posture.Satisfies(CommodityKind.Sitting, null))
                {
                    SittingPosture sittingPos = posture as SittingPosture;
                    // Sitting binds the posture's container as "chairDining" and passes the chair
                    // part's IK suffix. Lounging binds its container as "chairLounge" instead.
                    SetParameter("SuffixX", sittingPos.Part.Target.IKSuffix);
                    SetActor("chairDining", posture.Container);
                    AnimateSim("RestoreSitting");
                }
                else
                {
                    AnimateSim("RestoreFloor");
                }

                // Commodity updates run only around the loop. The loop's result goes to
                // EndCommodityUpdates and is also returned.
                BeginCommodityUpdates();
                bool completed = DoLoop(ExitReason.Default, new InsideLoopFunction(LoopDel), mCurrentStateMachine);
                EndCommodityUpdates(completed);

                AnimateSim(ExitStateMachine);
                return completed;
            }

            /// <summary>
            /// Checked on each loop pass. Adding Finished once the motive is at max is the only way
            /// this delegate ends the loop.
            /// </summary>
            private void LoopDel(StateMachineClient smc, LoopData loopData)
            {
                if (Actor.Motives.IsMax(CommodityKind.AlienBrainPower))
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }
            }
        }
        #endregion

        #region ScanObject
        /// <summary>
        /// Alien picks an outdoor object on its own lot near it, walks up to it and scans it for a
        /// random length of time.
        /// </summary>
        public class ScanObject : Interaction<Sim, Sim>
        {
            /// <summary>
            /// Distance band, minimum then maximum, that the actor must reach around the object
            /// before scanning.
            /// </summary>
            [Tunable,
             TunableComment("Min and max values used for radial range routing.")]
            static float[] kRouteRadialRange = { 1f, 3f };

            /// <summary>
            /// Pair of [min, max] values fed to RandomUtil.GetInt. The result is compared with the
            /// loop's mLifeTime.
            /// </summary>
            [Tunable,
             TunableComment("Min and max values used for determining how long the Sim will scan the object.")]
            static int[] kScanDuration = { 5, 10 };

            /// <summary>
            /// Object chosen in Run. The icon also uses it, and Cleanup uses it to release the use
            /// list.
            /// </summary>
            GameObject mScanObject;
            int mScanDuration;

            #region Definition
            private sealed class Definition : InteractionDefinition<Sim, Sim, ScanObject>
            {
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "ScanObjectInteractionName");
                }
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Only valid when the alien targets itself and is not standing on the world
                    // lot.
                    return a.SimDescription.IsAlien && a == target && !a.LotCurrent.IsWorldLot;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();
            #endregion

            /// <summary>
            /// Shows the default icon until Run picks an object, and the object's thumbnail after
            /// that.
            /// </summary>
            public override ThumbnailKey GetIconKey()
            {
                if (mScanObject != null)
                {
                    return mScanObject.GetThumbnailKey();
                }
                return base.GetIconKey();
            }

            protected override bool Run()
            {
                mScanObject = GameObject.GetObjectForCommonInteraction(Actor.Position, new GameObject.GetObjectForCommonInteractionAdditionalTest(ObjectTest));
                // Fails early when no object passes ObjectTest, or when routing fails or finds the
                // object in use. The use list is never touched in that case.
                if (mScanObject == null || !Actor.RouteToObjectRadialRangeAndCheckInUse(mScanObject, kRouteRadialRange[0], kRouteRadialRange[1]))
                {
                    return false;
                }

                // The actor stays on the object's use list from here until the scan ends.
                mScanObject.AddToUseList(Actor);

                EnterStateMachine("ScanObject", "Enter", "x");
                AnimateSim("Scan");

                BeginCommodityUpdates();
                // The balloon shows the scanned object's thumbnail.
                ThoughtBalloonManager.BalloonData bd = new ThoughtBalloonManager.BalloonData(mScanObject.GetThumbnailKey());
                bd.BalloonType = ThoughtBalloonTypes.kThoughtBalloon;
                bd.Duration = ThoughtBalloonDuration.Medium;
                Actor.ThoughtBalloonManager.ShowBalloon(bd);

                // Example: with {5, 10}, a roll of 7 ends the loop once mLifeTime reaches 7.
                mScanDuration = RandomUtil.GetInt(kScanDuration[0], kScanDuration[1]);
                bool returnValue = DoLoop(ExitReason.Default, new InsideLoopFunction(LoopDel), mCurrentStateMachine);
                EndCommodityUpdates(returnValue);

                AnimateSim("Exit");

                mScanObject.RemoveFromUseList(Actor);
                return returnValue;
            }

            private void LoopDel(StateMachineClient smc, LoopData loopData)
            {
                if (loopData.mLifeTime >= mScanDuration)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }
            }

            /// <summary>
            /// Rejects objects that implement INotHauntable, that are indoors, or that sit on a lot
            /// other than the actor's.
            /// </summary>
            private bool ObjectTest(GameObject obj)
            {
                return !(obj is INotHauntable) && obj.IsOutside && obj.LotCurrent == Actor.LotCurrent;
            }

            /// <summary>
            /// The Contains check stops a second removal when Run already released the object. It
            /// still covers exits that skip the removal in Run.
            /// </summary>
            public override void Cleanup()
            {
                if (mScanObject != null && mScanObject.ActorsUsingMe.Contains(Actor))
                {
                    mScanObject.RemoveFromUseList(Actor);
                }
                base.Cleanup();
            }
        }
        #endregion

        #region BioBoost
        /// <summary>
        /// An evolved alien links itself to a nearby non-alien target through a pair of buffs. One
        /// class serves for both boost and drain, chosen by the Definition's IsBoosting flag.
        /// </summary>
        public class BioBoost : Interaction<Sim, Sim>
        {
            [Tunable,
             TunableComment("Min and max values used for radial range routing.")]
            static float[] kRouteRadialRange = { 4f, 8f };
            /// <summary>
            /// Below this brain power, Test fails with the not-enough-brain-power tooltip.
            /// </summary>
            [Tunable,
             TunableComment("The minimum amount of ABP needed to bio boost/drain.")]
            static int kMinBrainPower = -75;

            /// <summary>
            /// Beam between the two heads, stopped right after the animation. mHeadScan keeps
            /// running until Cleanup disposes it.
            /// </summary>
            VisualEffect mBrainWaveEffect;
            VisualEffect mHeadScan;

            #region Definition
            private sealed class Definition : InteractionDefinition<Sim, Sim, BioBoost>
            {
                /// <summary>
                /// The parameterless form leaves IsBoosting false. Singleton is built with it, and
                /// AddInteractions then offers both variants.
                /// </summary>
                public Definition() { }
                public Definition(bool isBoosting)
                {
                    IsBoosting = isBoosting;
                }

                /// <summary>
                /// True for boost and false for drain. It selects the name key, the effect
                /// direction, the event sent and the pair of buffs.
                /// </summary>
                public bool IsBoosting;

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    // The target is passed as the localization parameter.
                    string key = (IsBoosting == true) ? "BioBoostInteractionName" : "BioDrainInteractionName";
                    return LocalizeString(actor.IsFemale, key, target);
                }

                /// <summary>
                /// Fails with no tooltip unless the actor IsAlienEvolved, and always fails on
                /// itself, on Bonehilda or on a target in SwimmingInPool. The later checks set a
                /// tooltip, in this order: too little brain power, actor already boosting or
                /// draining, target already boosted or drained, then a target that IsAlien,
                /// IsFrankenstein, IsEP11Bot or IsMummy. Only the tooltip of the first failing
                /// check is set.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (a.SimDescription.IsAlienEvolved == false || a == target || target.SimDescription.IsBonehilda || target.Posture is SwimmingInPool)
                    {
                        return false;
                    }
                    if (a.Motives.GetValue(CommodityKind.AlienBrainPower) < kMinBrainPower)
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString(a.IsFemale, "NotEnoughBrainPowerTooltip", a));
                        return false;
                    }
                    if (a.BuffManager.HasAnyElement(new BuffNames[] { BuffNames.BioBoostAnother, BuffNames.BioDrainAnother }))
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString(a.IsFemale, "AlreadyBoostingDrainingTooltip", a));
                        return false;
                    }
                    if (target.BuffManager.HasAnyElement(new BuffNames[] { BuffNames.BeingBioBoosted, BuffNames.BeingBioDrained }))
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString(a.IsFemale, "AlreadyBeingBoostedDrainedTooltip", a));
                        return false;
                    }
                    if (target.SimDescription.IsAlien)
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString(a.IsFemale, "CantBoostDrainAlien", a));
                        return false;
                    }
                    if (target.SimDescription.IsFrankenstein)
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString(a.IsFemale, "CantBoostDrainSimBot", a));
                        return false;
                    }
                    if (target.SimDescription.IsEP11Bot)
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString(a.IsFemale, "CantBoostDrainPlumBot", a));
                        return false;
                    }
                    if (target.SimDescription.IsMummy)
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString(a.IsFemale, "CantBoostDrainMummies", a));
                        return false;
                    }

                    return true;
                }

                /// <summary>
                /// Produces two entries per target, one boost and one drain, each with its own
                /// Definition instance.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
                {
                    results.Add(new InteractionObjectPair(new Definition(true), target));
                    results.Add(new InteractionObjectPair(new Definition(false), target));
                }
            }
            public static readonly InteractionDefinition Singleton = new Definition();
            #endregion

            protected override bool Run()
            {
                // Routing comes first. If it fails, no effect is created and no event is sent.
                if (Actor.RouteToDynamicObjectRadius(Target, kRouteRadialRange[0], kRouteRadialRange[1], null, null) == false)
                {
                    return false;
                }
                // When boosting, the beam runs from the actor's head to the target's, and the head
                // scan sits on the target. When draining, both are reversed, so the head scan
                // always sits where the beam ends.
                Definition definition = InteractionDefinition as Definition;
                mBrainWaveEffect = VisualEffect.Create("ep8AlienScan");
                mHeadScan = VisualEffect.Create("ep8AlienScanHead");
                if (definition.IsBoosting)
                {
                    mBrainWaveEffect.ParentTo(Actor, Sim.FXJoints.Head);
                    mBrainWaveEffect.SetTargetObjectAndSlotOrBone(Target, Sim.FXJoints.Head, false);
                    mHeadScan.ParentTo(Target, Sim.FXJoints.Head);
                }
                else
                {
                    mBrainWaveEffect.ParentTo(Target, Sim.FXJoints.Head);
                    mBrainWaveEffect.SetTargetObjectAndSlotOrBone(Actor, Sim.FXJoints.Head, false);
                    mHeadScan.ParentTo(Actor, Sim.FXJoints.Head);
                }
                mBrainWaveEffect.Start();
                mHeadScan.Start();

                // The event is sent before the animation and the buffs, so it goes out even if no
                // buff can be added.
                EventTypeId eventId = definition.IsBoosting == true ? EventTypeId.kBioBoosted : EventTypeId.kBioDrained;
                EventTracker.SendEvent(eventId, Actor, Target);

                Actor.PlaySoloAnimation("a_alien_scanSim_x", ProductVersion.EP8);
                // Only the beam stops here. The head scan ends when Cleanup disposes it.
                mBrainWaveEffect.Stop();

                ApplyBioBuffs();

                return true;
            }

            public override void Cleanup()
            {
                if (mBrainWaveEffect != null)
                {
                    mBrainWaveEffect.Dispose();
                    mBrainWaveEffect = null;
                }
                if (mHeadScan != null)
                {
                    mHeadScan.Dispose();
                    mHeadScan = null;
                }
                base.Cleanup();
            }

            /// <summary>
            /// The target buff is added first, and only if that works is the actor buff tried. If
            /// the actor buff fails, the target buff is removed again, so they end up as a pair or
            /// not at all. Each instance records the other Sim's SimDescriptionId in LinkedSimID.
            /// </summary>
            private void ApplyBioBuffs()
            {
                Definition definition = InteractionDefinition as Definition;
                BuffNames targetBuffName = definition.IsBoosting == true ? BuffNames.BeingBioBoosted : BuffNames.BeingBioDrained;
                BuffNames actorBuffName = definition.IsBoosting == true ? BuffNames.BioBoostAnother : BuffNames.BioDrainAnother;

                if (Target.BuffManager.AddElement(targetBuffName, Origin.FromAlienBrainWaves))
                {
                    BuffAlienBoostDrain.BuffInstanceAlienBoostDrain buff = Target.BuffManager.GetElement(targetBuffName) as BuffAlienBoostDrain.BuffInstanceAlienBoostDrain;
                    buff.LinkedSimID = Actor.SimDescription.SimDescriptionId;

                    if (Actor.BuffManager.AddElement(actorBuffName, Origin.None))
                    {
                        buff = Actor.BuffManager.GetElement(actorBuffName) as BuffAlienBoostDrain.BuffInstanceAlienBoostDrain;
                        buff.LinkedSimID = Target.SimDescription.SimDescriptionId;
                    }
                    else
                    {
                        // If we were unable to add the other buff, remove the buff from the Target.
                        // Some buffs don't have the same inverse so it may not be possible to add both.
                        Target.BuffManager.RemoveElement(targetBuffName);
                    }
                }
            }
        }
        #endregion

        #region Probe
        /// <summary>
        /// Social that gives the actor a hidden probe prop for the animation and swaps the prop's
        /// geometry when animation script events fire.
        /// </summary>
        public class Probe : SocialInteractionA
        {
            public class Definition : SocialInteractionA.Definition
            {
                public Definition() { }
                public Definition(string text) : base(text, new string[0], null, false) { }

                protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
                {
                    // Creates a Probe rather than the base social, so that the prop hooks below
                    // apply.
                    SocialInteractionA a = new Probe();
                    a.Init(ref parameters);
                    return a;
                }
            }
            public static InteractionDefinition Singleton = new Definition("Probe");

            IGameObject mProbe;

            /// <summary>
            /// Hooks StateMachineEventListenerSetup in as the post state machine callback before
            /// handing off to the base configuration.
            /// </summary>
            public override void ConfigureInteraction()
            {
                PostGetStateMachineCallback = StateMachineEventListenerSetup;
                base.ConfigureInteraction();
            }

            /// <summary>
            /// Creates the prop out of world and hidden. If parenting to the right hand succeeds,
            /// it binds the prop as the "probe" actor and registers handlers for script events 101
            /// to 104. If parenting fails, no handlers are added and the prop just waits for
            /// Cleanup.
            /// </summary>
            private void StateMachineEventListenerSetup(SocialInteractionA ii)
            {
                mProbe = GlobalFunctions.CreateObjectOutOfWorld("occultAlienProbe", ProductVersion.EP8);
                mProbe.SetHiddenFlags(HiddenFlags.Everything);
                if (mProbe != null && mProbe.ParentToSlot(ii.Actor as IGameObject, Sim.ContainmentSlots.RightHand))
                {
                    ii.mCurrentStateMachine.SetActor("probe", mProbe);
                    ii.mCurrentStateMachine.AddOneShotScriptEventHandler(101, ChangeProbeState);
                    ii.mCurrentStateMachine.AddOneShotScriptEventHandler(102, ChangeProbeState);
                    ii.mCurrentStateMachine.AddOneShotScriptEventHandler(103, ChangeProbeState);
                    ii.mCurrentStateMachine.AddOneShotScriptEventHandler(104, ChangeProbeState);
                }
            }

            /// <summary>
            /// Maps event ids to geometry states: 101 mean tools shown, 102 mean tools hidden, 103
            /// nice tools shown, 104 nice tools hidden. Each handler is one-shot, so each id
            /// switches the geometry once per state machine.
            /// </summary>
            private void ChangeProbeState(StateMachineClient smc, IEvent evt)
            {
                string stateName = string.Empty;
                switch (evt.EventId)
                {
                    case 101:
                        stateName = "meanToolsShown";
                        break;
                    case 102:
                        stateName = "meanToolsHidden";
                        break;
                    case 103:
                        stateName = "niceToolsShown";
                        break;
                    case 104:
                        stateName = "niceToolsHidden";
                        break;
                }
                // Any other id leaves stateName empty, and the geometry is left as it was.
                if (!string.IsNullOrEmpty(stateName))
                {
                    mProbe.SetGeometryState(stateName);
                }
            }

            /// <summary>
            /// Destroys the prop whatever the social's outcome.
            /// </summary>
            public override void Cleanup()
            {
                if (mProbe != null)
                {
                    mProbe.Destroy();
                    mProbe = null;
                }
                base.Cleanup();
            }
        }
        #endregion

        #region Mind Control
        /// <summary>
        /// Social that hands a success effect and a failure effect to its state machine by actor
        /// name. Both are created every time and disposed in Cleanup.
        /// </summary>
        public class MindControl : SocialInteractionA
        {
            public class Definition : SocialInteractionA.Definition
            {
                public Definition() { }
                public Definition(string text) : base(text, new string[0], null, false) { }

                protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
                {
                    SocialInteractionA a = new MindControl();
                    a.Init(ref parameters);
                    return a;
                }
            }
            /// <summary>
            /// Singleton for the "Mind Control" social text, built through the Definition that
            /// creates a MindControl instance.
            /// </summary>
            public static InteractionDefinition Singleton = new Definition("Mind Control");

            VisualEffect mSuccessEffect;
            VisualEffect mFailureEffect;

            public override void ConfigureInteraction()
            {
                PostGetStateMachineCallback = StateMachineSetup;
                base.ConfigureInteraction();
            }

            private void StateMachineSetup(SocialInteractionA ii)
            {
                mSuccessEffect = VisualEffect.Create("ep8AlienMentalServant");
                mFailureEffect = VisualEffect.Create("ep8AlienMentalServantFail");
                ii.mCurrentStateMachine.SetEffectActor("alienMentalServantFx", mSuccessEffect);
                ii.mCurrentStateMachine.SetEffectActor("alienMentalServantFailFx", mFailureEffect);
            }

            public override void Cleanup()
            {
                if (mSuccessEffect != null)
                {
                    mSuccessEffect.Dispose();
                    mSuccessEffect = null;
                }

                if (mFailureEffect != null)
                {
                    mFailureEffect.Dispose();
                    mFailureEffect = null;
                }

                base.Cleanup();
            }
        }
        /// <summary>
        /// Starts at kMindControlBaseChance and adds the genius mod for a genius actor. It
        /// subtracts the genius mod for a genius target, adds the actor's logic term and subtracts
        /// the target's, and subtracts the DNA mod for targets that have alien DNA but are not
        /// aliens. It then adds a mood term and clamps the result to [kMindControlMinChance, 100].
        /// Logic maps levels 1..10 onto 5..70, and mood maps -100..100 onto -10..20.
        /// </summary>
        public static float GetMindControlSuccessChance(Sim actor, Sim target)
        {
            float chance = kMindControlBaseChance;
            if (actor.HasTrait(TraitNames.Genius))
            {
                chance += kMindControlChanceModGenius;
            }
            if (target.HasTrait(TraitNames.Genius))
            {
                chance -= kMindControlChanceModGenius;
            }
            // A level of -1 skips the logic term entirely.
            int skill = actor.SkillManager.GetSkillLevel(SkillNames.Logic);
            if (skill != -1)
            {
                chance += MathHelpers.LinearInterpolate(1, 10, kMindControlChanceModLogic[0], kMindControlChanceModLogic[1], skill);
            }
            skill = target.SkillManager.GetSkillLevel(SkillNames.Logic);
            if (skill != -1)
            {
                chance -= MathHelpers.LinearInterpolate(1, 10, kMindControlChanceModLogic[0], kMindControlChanceModLogic[1], skill);
            }
            // The mod applies only to targets with alien DNA that are not aliens themselves. Full
            // aliens get no change here.
            if (target.SimDescription.HasAlienDNAButNotAlien)
            {
                chance -= kMindControlChanceModAlienDNA;
            }

            // Example with defaults: a genius actor at logic 10 and mood 0, against a non-genius
            // target at logic 4, gives 50 + 15 + 70 - 26.7 + 5 = 113.3, clamped to 100. An
            // ordinary actor with no logic level and mood -100, against a genius at logic 10,
            // gives 50 - 15 - 70 - 10 = -45, raised to 10.
            chance += MathHelpers.LinearInterpolate(-100, 100, kMindControlChanceModMood[0], kMindControlChanceModMood[1], actor.MoodManager.MoodValue);

            return MathUtils.Clamp(chance, kMindControlMinChance, 100f);
        }
        #endregion

        #region Scan Sim
        /// <summary>
        /// Evolved alien gets within range of another Sim, plays a scan and learns one of the
        /// target's traits.
        /// </summary>
        public class ScanSim : Interaction<Sim, Sim>
        {
            [Tunable,
             TunableComment("Min and max values used for radial range routing.  The alien must be within this range before scanning")]
            static float[] kRouteRadialRange = { 4f, 8f };

            [Tunable,
             TunableComment("The minimum amount of ABP needed to scan a Sim.")]
            static int kMinBrainPower = -75;

            VisualEffect mScan;
            VisualEffect mScanParticles;
            VisualEffect mHeadScan;

            private sealed class Definition : InteractionDefinition<Sim, Sim, ScanSim>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Fails with no tooltip under the same actor and target rules as BioBoost. If
                    // a relationship already exists and nothing more can be learned, it fails with
                    // a tooltip. With no relationship yet, the trait check is skipped, because Get
                    // is told not to create one.
                    if (a.SimDescription.IsAlienEvolved == false || a == target || target.SimDescription.IsBonehilda || target.Posture is SwimmingInPool)
                    {
                        return false;
                    }
                    Relationship relationship = Relationship.Get(a, target, false);
                    if (relationship != null)
                    {
                        InformationLearnedAboutSim learnedAboutSim = relationship.InformationAbout(target);
                        if (!learnedAboutSim.CanSimLearnAnyMoreTraits(a, target))
                        {
                            greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString(a.IsFemale, "ScanEverythingKnownTooltip", a));
                            return false;
                        }
                    }
                    // The brain power check comes after the trait check, so a fully known target
                    // shows the trait tooltip even when brain power is also too low.
                    if (a.Motives.GetValue(CommodityKind.AlienBrainPower) < kMinBrainPower)
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString(a.IsFemale, "NotEnoughBrainPowerTooltip", a));
                        return false;
                    }
                    return true;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Routing comes first. A failed route creates no effects.
            /// </summary>
            protected override bool Run()
            {
                if (Actor.RouteToDynamicObjectRadius(Target, kRouteRadialRange[0], kRouteRadialRange[1], null, null) == false)
                {
                    return false;
                }
                mScan = VisualEffect.Create("ep8AlienRealScan");
                mScan.ParentTo(Target, Sim.FXJoints.Head);
                // The scan and its particles sit on the target's head, drawn toward the actor's
                // head position as sampled once here.
                mScan.SetAttractorLocation(Slots.GetPositionOfSlot(Actor.ObjectId, (uint)Sim.FXJoints.Head), 1);
                mScan.Start();

                mScanParticles = VisualEffect.Create("ep8AlienRealScanParticles");
                mScanParticles.ParentTo(Target, Sim.FXJoints.Head);
                mScanParticles.SetAttractorLocation(Slots.GetPositionOfSlot(Actor.ObjectId, (uint)Sim.FXJoints.Head), 1);
                mScanParticles.Start();

                mHeadScan = VisualEffect.Create("ep8AlienScanHead");
                mHeadScan.ParentTo(Actor, Sim.FXJoints.Head);
                mHeadScan.Start();

                BeginCommodityUpdates();
                Actor.PlaySoloAnimation("a_alien_scanSim_x", ProductVersion.EP8);
                // Get is told to create the relationship here, since Test allows a target with
                // none. The trait is learned only after the animation.
                Relationship relationship = Relationship.Get(Actor, Target, true);
                InformationLearnedAboutSim learnedAboutSim = relationship.InformationAbout(Target);
                learnedAboutSim.LearnOneTrait(Actor, Target);
                EndCommodityUpdates(true);

                return true;
            }

            /// <summary>
            /// Each effect is stopped before it is disposed. Fields are still null if Run ended
            /// before creating them.
            /// </summary>
            public override void Cleanup()
            {
                if (mScan != null)
                {
                    mScan.Stop();
                    mScan.Dispose();
                    mScan = null;
                }
                if (mScanParticles != null)
                {
                    mScanParticles.Stop();
                    mScanParticles.Dispose();
                    mScanParticles = null;
                }
                if (mHeadScan != null)
                {
                    mHeadScan.Stop();
                    mHeadScan.Dispose();
                    mHeadScan = null;
                }
                base.Cleanup();
            }
        }
        #endregion

        #region Summon Meteor
        /// <summary>
        /// Targets a point or an object. The alien walks there, animates, calls down a meteor and
        /// spends all its brain power.
        /// </summary>
        public class SummonMeteor : InteractionGameObjectHit<Sim, GameObject>
        {
            /// <summary>
            /// Test compares with &lt;, so a value of exactly 100 passes.
            /// </summary>
            [Tunable,
             TunableComment("The minimum amount of Brain Power required to do 'Summon Meteor' interaction.")]
            static int kRequiredBrainPower = 100;

            /// <summary>
            /// [Min,Max] Sim minutes between Laugh anims while idling and watching other sims react to meteor.  Actual picked at random
            /// </summary>
            [Tunable,
             TunableComment("[Min,Max] Sim minutes between Laugh anims while idling and watching other sims react to meteor.  Actual picked at random")]
            public static float[] kTimeBetweenLaughs = { 1f, 3f };

            /// <summary>
            /// [Min,Max] Min max Distance Alien will run from meteor impact spot after summoning it 
            /// </summary>
            [Tunable,
             TunableComment("[Min,Max] Min max Distance Alien will run from meteor impact spot after summoning it")]
            public static float[] kRouteAwayRadius = { 10f, 15f };

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, GameObject, SummonMeteor>
            {
                /// <summary>
                /// Needs an evolved alien and an installed EP2 product version; without them Test
                /// fails with no tooltip. Too little brain power fails with a tooltip.
                /// </summary>
                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!a.SimDescription.IsAlienEvolved || !GameUtils.IsInstalled(ProductVersion.EP2))
                    {
                        return false;
                    }
                    if (a.Motives.GetValue(CommodityKind.AlienBrainPower) < kRequiredBrainPower)
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString(a.IsFemale, "NotEnoughBrainPowerTooltip", a));
                        return false;
                    }
                    return true;
                }

                /// <summary>
                /// Filters by what was clicked. Bare Position hits fail, and Object hits go
                /// straight to the base test. Every other hit needs a valid lot location on level
                /// 0, must not be one of the listed pool, vehicle, world or Sim types, and must be
                /// routable, not in a pool, and outdoors.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    switch (parameters.Hit.mType)
                    {
                        case GameObjectHitType.Position:
                            return InteractionTestResult.GenericFail;

                        case GameObjectHitType.Object:
                            break;

                        default:
                            {
                                var lotLocation = LotLocation.Invalid;
                                World.GetLotLocation(parameters.Hit.mPoint, ref lotLocation);
                                // Level 0 only: points on upper floors or basements are rejected
                                // before the hit type is checked.
                                if ((lotLocation == LotLocation.Invalid) || (lotLocation.mLevel != 0))
                                {
                                    return InteractionTestResult.Gen_BadTerrainType;
                                }

                                switch (parameters.Hit.mType)
                                {
                                    case GameObjectHitType.PoolSurface:
                                    case GameObjectHitType.Vehicle:
                                    case GameObjectHitType.World:
                                    case GameObjectHitType.WorldDistantLot:
                                    case GameObjectHitType.WorldFoundation:
                                    case GameObjectHitType.WorldNoVehicle:
                                    case GameObjectHitType.Sim:
                                        return InteractionTestResult.Gen_BadTerrainType;

                                    default:
                                        // A route made from the actor checks that the point can be
                                        // reached on foot.
                                        Route route = parameters.Actor.CreateRoute();
                                        if (!route.IsPointRoutable(parameters.Hit.mPoint))
                                        {
                                            return InteractionTestResult.Gen_BadTerrainType;
                                        }
                                        LotLocation lotLocation2 = LotLocation.Invalid;
                                        ulong lotId = World.GetLotLocationAtFloor(parameters.Hit.mPoint, ref lotLocation2);
                                        if (World.HasPool(lotId, lotLocation2))
                                        {
                                            return InteractionTestResult.Gen_BadTerrainType;
                                        }
                                        if (!World.IsPositionOutside(parameters.Hit.mPoint))
                                        {
                                            return InteractionTestResult.Common_DisallowedInRoom;
                                        }
                                        break;
                                }
                                break;
                            }
                    }

                    return base.Test(ref parameters, ref greyedOutTooltipCallback);
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Fixed icon, whatever the target.
            /// </summary>
            public override ThumbnailKey GetIconKey()
            {
                return new ThumbnailKey(ResourceKey.CreatePNGKey("iq_summonmeteor", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP8)), ThumbnailSize.Large);
            }

            VisualEffect mBrainWaveEffect;
            /// <summary>
            /// Walks to the hit point first. A failed route ends the interaction with nothing
            /// spent.
            /// </summary>
            protected override bool Run()
            {
                if (!Actor.RouteToPoint(Hit.mPoint))
                {
                    return false;
                }

                BeginCommodityUpdates();

                // MeanSpirited or Evil actors play the exit of the social_callOver machine and an
                // evil animation before the scan.
                if (Actor.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.MeanSpirited, TraitNames.Evil }))
                {
                    EnterStateMachine("social_callOver", "Enter", "x");
                    AnimateSim("Exit");
                    Actor.PlaySoloAnimation("a_trait_evil_x");
                }

                Actor.PlaySoloAnimation("a_alien_scanSim_x", ProductVersion.EP8);

                EndCommodityUpdates(true);

                // The meteor fires only after the animations and commodity updates are done. The
                // motive is then set to its tuned minimum, so it must climb back to
                // kRequiredBrainPower before the next summon.
                Meteor.TriggerMeteorEvent(Hit.mPoint, false, false);
                Motive abp = Actor.Motives.GetMotive(CommodityKind.AlienBrainPower);
                if (abp != null)
                {
                    abp.SetValue(Actor, abp.Tuning.Min, 0.01f);
                }

                return true;
            }

            public override void Cleanup()
            {
                if (mBrainWaveEffect != null)
                {
                    mBrainWaveEffect.Dispose();
                    mBrainWaveEffect = null;
                }
                base.Cleanup();
            }
        }
        #endregion

        #region Alien Baby Delivery
        /// <summary>
        /// Run by the baby itself. It teleports away, is cut from its family and is removed from
        /// the alien household and disposed.
        /// </summary>
        public sealed class ReturnAlienBaby : Interaction<Sim, Sim>
        {
            private sealed class Definition : InteractionDefinition<Sim, Sim, ReturnAlienBaby>, IOverridesAgeTests
            {
                /// <summary>
                /// No special age rules apply, so the usual age tests hold.
                /// </summary>
                public Sims3.Gameplay.Interactions.SpecialCaseAgeTests GetSpecialCaseAgeTests()
                {
                    return Sims3.Gameplay.Interactions.SpecialCaseAgeTests.None;
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();
            VisualEffect mEffect;

            /// <summary>
            /// The baby's interactions are disabled and its queue is cancelled before anything
            /// else, so nothing new starts while it fades out.
            /// </summary>
            protected override bool Run()
            {
                Genealogy genealogy = Actor.Genealogy;
                SimDescription baby = Actor.SimDescription;
                Actor.DisableInteractions();
                Actor.InteractionQueue.CancelAllInteractions();
                mEffect = VisualEffect.Create("ep8BabyTeleportFx");
                mEffect.SetPosAndOrient(Actor.Position, Actor.ForwardVector, Actor.UpVector);
                mEffect.Start();
                Actor.FadeOut(true);
                // Parents and siblings are copied into one list before they are unlinked, so the
                // loop never walks a collection that RemoveDirectRelation changes.
                List<Sims3.UI.CAS.IGenealogy> list = new List<Sims3.UI.CAS.IGenealogy>(genealogy.IParents);
                list.AddRange(genealogy.ISiblings);
                foreach (Sims3.UI.CAS.IGenealogy current in list)
                {
                    genealogy.RemoveDirectRelation(current);
                }
                // The description leaves the alien household before Dispose.
                Household.AlienHousehold.Remove(baby);
                baby.Dispose();
                // Keeps the interaction running briefly after the fade.
                Simulator.Sleep(30u);

                return true;
            }

            /// <summary>
            /// Stops and disposes the teleport effect, also when Run was cut short.
            /// </summary>
            public override void Cleanup()
            {
                if (mEffect != null)
                {
                    mEffect.Stop();
                    mEffect.Dispose();
                    mEffect = null;
                }
                base.Cleanup();
            }
        }
        #endregion

        #region Male Pregnancy (_AlienOverride)

        /// <summary>
        /// Birth at home for a male pregnancy with an alien parent. It creates one alien baby,
        /// links it to both parents when found, and places it either in the actor's household or in
        /// the alien household.
        /// </summary>
        public class MaleHaveBabyHome : Pregnancy.HaveBabyHome
        {
            private sealed class Definition : InteractionDefinition<Sim, Lot, MaleHaveBabyHome>, IUsableDuringBirthSequence, IUsableDuringFire
            {
                protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            public static readonly InteractionDefinition MaleHaveBabyHomeSingleton = new Definition();
            /// <summary>
            /// SimDescriptionId of the alien parent. If SimDescription.Find returns null, the baby
            /// gets only the actor as a parent.
            /// </summary>
            public ulong AlienParentID;

            /// <summary>
            /// Saving is disabled under the pregnancy key from the start. Gender is a coin flip,
            /// and the last name always comes from the actor.
            /// </summary>
            protected override void GetNewBorns()
            {
                mNewborns = new List<Sim>();
                Gameflow.Singleton.DisableSave(this, "Gameplay/ActorSystems/Pregnancy:DisableSave");

                bool hasName = false;
                // The household counts as full at 8, counting pregnancies. In that case the dialog
                // is skipped, a negative notice is shown, hasName stays false, and the baby goes
                // to the alien household.
                if (Actor.Household.NumActorMembersCountingPregnancy < 8)
                {
                    hasName = TwoButtonDialog.Show(LocalizeString("MalePregnancyConfirmationDialog", Actor), LocalizeString("MalePregnancyConfirmationDialogAccept"), LocalizeString("MalePregnancyConfirmationDialogReject"));
                }
                else
                {
                    Actor.ShowTNSIfSelectable(LocalizeString("MalePregnancyHouseholdFullTNS", Actor), StyledNotification.NotificationStyle.kGameMessageNegative, ObjectGuid.InvalidObjectGuid, Actor.ObjectId);
                }

                CASAgeGenderFlags gender = RandomUtil.CoinFlip() ? CASAgeGenderFlags.Male : CASAgeGenderFlags.Female;
                SimDescription parentDescription = SimDescription.Find(AlienParentID);
                SimDescription baby = Genetics.MakeAlien(CASAgeGenderFlags.Baby, gender, GameUtils.GetCurrentWorld(), 1f, false);
                baby.LastName = Actor.LastName;
                // When the dialog returns true, the first name is cleared and the baby joins the
                // actor's household. Otherwise it joins the alien household.
                if (hasName)
                {
                    baby.FirstName = string.Empty;
                }

                // Traits use the actor as the only parent description passed, along with hasName
                // and the actor's current mood value.
                Genetics.AssignTraits(baby, null, Actor.SimDescription, hasName, Actor.MoodManager.MoodValue, RandomGen.NewRandom());

                Actor.Genealogy.AddChild(baby.Genealogy);
                if (parentDescription != null)
                {
                    parentDescription.Genealogy.AddChild(baby.Genealogy);
                }
                if (hasName)
                {
                    Actor.Household.Add(baby);
                }
                else
                {
                    Household.AlienHousehold.Add(baby);
                }

                // Instantiated at Vector3.Empty, then greeted on the actor's lot, moved to the
                // actor's position and fully hidden. It is the only entry in mNewborns.
                Sim sim = baby.Instantiate(Vector3.Empty);

                sim.GreetSimOnLot(Actor.LotCurrent);
                sim.SetPosition(Actor.Position);
                Pregnancy.TotallyHideBaby(sim);
                mNewborns.Add(sim);
            }

            /// <summary>
            /// Uses the "MalePregnancy" state machine instead of the base one.
            /// </summary>
            protected override void AcquirePregnancyStateMachine()
            {
                mCurrentStateMachine = StateMachineClient.Acquire(Actor, "MalePregnancy");
            }

            /// <summary>
            /// Hands off to the base only when the baby joined the actor's household. A baby sent
            /// to the alien household gets no imaginary friend from here.
            /// </summary>
            protected override void TryDeliverImaginaryFriend()
            {
                if (mNewborns[0].Household == Actor.Household)
                {
                    base.TryDeliverImaginaryFriend();
                }
            }
        }
        #endregion

        #region Show Alien Info
        /// <summary>
        /// Immediate notice about the target's alien DNA share and alien status.
        /// </summary>
        public class ShowAlienInfo : ImmediateInteraction<Sim, Sim>
        {
            [DoesntRequireTuning]
            private sealed class Definition : ImmediateInteractionDefinition<Sim, Sim, ShowAlienInfo>
            {
                protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
                {
                    return LocalizeString("DebugShowAlienInfo_InteractionName", target);
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// AlienDNAPercentage is scaled by 100, so 0.25 shows as 25. Evolved aliens get Yes,
            /// aliens not yet evolved get the teen text, and everyone else gets No. These keys are
            /// full paths, so Localization is called directly.
            /// </summary>
            protected override bool Run()
            {
                float alienDNAPercent = Target.SimDescription.AlienDNAPercentage * 100f;
                string isAlienKey = "Ui/Caption/Global:No";
                if (Target.SimDescription.IsAlien)
                {
                    if (Target.SimDescription.IsAlienEvolved)
                    {
                        isAlienKey = "Ui/Caption/Global:Yes";
                    }
                    else
                    {
                        isAlienKey = "Gameplay/ActorSystems/Alien:DebugShowAlienInfo_YesWhenTeen";
                    }
                }
                string isAlienText = Localization.LocalizeString(isAlienKey);
                Actor.ShowTNSIfSelectable(LocalizeString("DebugShowAlienInfo_TNS", alienDNAPercent, isAlienText), StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, Target.ObjectId);
                return true;
            }
        }
        #endregion

        #region Probe/ShockWave/ScanObject/ScanSim/MindControl/SummonMeteor
        /// <summary>
        /// Positive traits win because of the else-if: a Sim with both Workaholic and Loser gets
        /// only +2. With defaults the rate is -3 with a positive trait, -7 with a negative one and
        /// -5 otherwise. It is added to the Sim's current interaction, which must not be null.
        /// </summary>
        public static void ApplyABPDeltaForWork(Sim sim)
        {
            float delta = kABPBaseDeltaWhileWorking;
            if (sim.TraitManager.HasAnyElement(kABPTraitsPositive))
            {
                delta += kABPDeltaTraitModPositive;
            }
            else if (sim.TraitManager.HasAnyElement(kABPTraitsNegative))
            {
                delta += kABPDeltaTraitModNegative;
            }

            sim.CurrentInteraction.AddMotiveDelta(CommodityKind.AlienBrainPower, delta);
        }

        /// <summary>
        /// One-time step rather than a rate. With the default -5, a value of 20 becomes 15.
        /// </summary>
        public static void ApplyABPChangeForTaskCompletion(Sim sim)
        {
            sim.Motives.SetValue(CommodityKind.AlienBrainPower, sim.Motives.GetValue(CommodityKind.AlienBrainPower) + kABPChangeOnTaskCompletion);
        }

        /// <summary>
        /// Mental skills use index 0 (-10) and all others index 1 (-5). Like the work delta, it
        /// goes onto the current interaction, which must not be null.
        /// </summary>
        public static void ApplyABPDeltaForSkillGain(Sim sim, Skill skill)
        {
            float delta = skill.HasCategory(SkillCategory.Mental) ? kABPBaseDeltaSkillGain[0] : kABPBaseDeltaSkillGain[1];
            sim.CurrentInteraction.AddMotiveDelta(CommodityKind.AlienBrainPower, delta);
        }
        #endregion

        /// <summary>
        /// Adds at most one alien per call, so a household of 3 with a target of 5 fills up over
        /// two daily alarms. Age comes from kAlienHouseholdValidAges and gender from a coin flip.
        /// Logic and Handiness are added and forced up to random levels in the tuned ranges.
        /// AddSilent is followed by OnHouseholdChanged for the alien household.
        /// </summary>
        static void AlienRefreshCallBack()
        {
            if (Household.AlienHousehold == null)
            {
                return;
            }

            if (Household.AlienHousehold.NumMembers < kAlienHouseholdNumMembers)
            {
                CASAgeGenderFlags age = RandomUtil.GetRandomObjectFromList(kAlienHouseholdValidAges);
                CASAgeGenderFlags gender = RandomUtil.CoinFlip() ? CASAgeGenderFlags.Male : CASAgeGenderFlags.Female;

                SimDescription alienVisitor = Genetics.MakeAlien(age, gender, GameUtils.GetCurrentWorld(), 1f, true);
                alienVisitor.SkillManager.AddElement(SkillNames.Logic);
                alienVisitor.SkillManager.AddElement(SkillNames.Handiness);

                Skill skill = alienVisitor.SkillManager.GetElement(SkillNames.Logic);
                if (skill != null)
                {
                    skill.ForceSkillLevelUp(RandomUtil.GetInt(kAlienHouseholdLogicSkill[0], kAlienHouseholdLogicSkill[1]));
                }
                skill = alienVisitor.SkillManager.GetElement(SkillNames.Handiness);
                if (skill != null)
                {
                    skill.ForceSkillLevelUp(RandomUtil.GetInt(kAlienHouseholdHandinessSkill[0], kAlienHouseholdHandinessSkill[1]));
                }

                Household.AlienHousehold.AddSilent(alienVisitor);
                alienVisitor.OnHouseholdChanged(Household.AlienHousehold, false);
            }
        }

        /// <summary>
        /// Runs each night at the hour rolled in Startup. An abduction check comes first, and a
        /// success ends the night. Otherwise one alien that is not currently instantiated is picked
        /// and a visit chance is built up. If the home roll fails, a second roll may send the alien
        /// to some other lot.
        /// </summary>
        static void AlienVisitationCallBack()
        {
            Household alienHousehold = Household.AlienHousehold;
            Household activeHousehold = Household.ActiveHousehold;
            // Needs an alien household with members and an active household. Without them the
            // night passes with nothing happening.
            if (alienHousehold == null || alienHousehold.NumMembers == 0 || activeHousehold == null)
            {
                return;
            }

            List<SimDescription> list = GetValidAlienVisitors();
            // Also stops when every alien is already instantiated, before the abduction counters
            // are read or cleared.
            if (list.Count == 0)
            {
                return;
            }

            if (CanASimBeAbducted(activeHousehold))
            {
                // Example: telescope used and 2 rocks found gives 0.05 + 0.05 + 0.04 = 0.14. With
                // 4 rocks the rock part is capped at 0.05, giving 0.15. The counters are cleared
                // before the roll, whatever its result.
                float chance = kAbductionBaseChance;
                if (sAlienAbductionHelper.TelescopeUsed == true)
                {
                    chance += kAbductionTelescopeBonus;
                }
                chance += MathUtils.Clamp(sAlienAbductionHelper.SpaceRocksFound * kAbductionSpaceRockBonus, 0, kAbductionMaxSpaceRockBonus);
                sAlienAbductionHelper.SpaceRocksFound = 0;
                sAlienAbductionHelper.TelescopeUsed = false;
                if (RandomUtil.RandomChance01(chance))
                {
                    AlienAbductionSituation.Create(activeHousehold.LotHome);
                    return;
                }
            }

            // Reached when no abduction was tried or the roll failed.
            SimDescription visitorDescription = RandomUtil.GetRandomObjectFromList(list);

            Lot homeLot = activeHousehold.LotHome;
            float chanceToVisit = 0;

            chanceToVisit = kAlienHouseholdVisitChanceActive;

            // We'll only add the Active high LTR mod once.
            bool appliedActiveLTRMod = false;

            Relationship relationship;
            // Example with defaults: the visitor is liked at 60 by one member, is the parent of
            // two others, and the lot has 5 rocks. That gives 0.15 + 0.1 + 0.1 + 0.1 + 0.1 = 0.55.
            foreach (SimDescription sim in activeHousehold.SimDescriptions)
            {
                // Get with false, so members with no relationship to the visitor are not given one
                // here.
                relationship = Relationship.Get(visitorDescription, sim, false);
                if (relationship != null)
                {
                    if (relationship.LTR.Liking >= kAlienHouseholdHighLTRThreshold && !appliedActiveLTRMod)
                    {
                        chanceToVisit += kAlienHouseholdVisitChanceActiveHighLTRMod;
                        appliedActiveLTRMod = true;
                    }
                }
                // Checked for every member, independent of the LTR flag, so each child of the
                // visitor adds the offspring bonus.
                if (sim.Genealogy.Parents.Contains(visitorDescription.Genealogy))
                {
                    chanceToVisit += kAlienHouseholdVisitChanceOffspring;
                }
            }

            // Counts only objects on the home lot that IsSpaceRock accepts.
            int numSpaceRocksOnHomeLot = homeLot.GetObjects<RockGemMetalBase>(IsSpaceRock).Count;
            if (numSpaceRocksOnHomeLot >= kAlienHouseholdSpaceRocksForBonus)
            {
                chanceToVisit += kAlienHouseholdVisitChanceActiveSpaceRockMod;
            }

            Lot visitLot = null;

            if (RandomUtil.RandomChance01(chanceToVisit))
            {
                visitLot = homeLot;
            }
            else if (RandomUtil.RandomChance01(kAlienHouseholdVisitChanceRandom))
            {
                // Collects every non-tutorial lot other than home from
                // AllLotsWithoutCommonExceptions. If none are found, no visit happens.
                List<Lot> validLots = new List<Lot>();
                foreach (Lot lot in LotManager.AllLotsWithoutCommonExceptions)
                {
                    if (lot.LotType != LotType.Tutorial && homeLot != lot)
                    {
                        validLots.Add(lot);
                    }
                }

                if (validLots.Count > 0)
                {
                    visitLot = RandomUtil.GetRandomObjectFromList(validLots);
                }
            }

            if (visitLot != null)
            {
                // The visitor is created off screen at the lot GetFarthestLot returns for the
                // chosen lot, and the situation targets the chosen lot. If no such lot comes back,
                // the visit is dropped.
                Lot posLot = LotManager.GetFarthestLot(visitLot);
                if (posLot != null)
                {
                    Sim visitor = visitorDescription.InstantiateOffScreen(posLot);
                    AlienSituation.Create(visitor, visitLot);
                }
            }
        }

        /// <summary>
        /// True only for a houseboat lot whose houseboat exists and is not docked. Null lots, other
        /// lots and docked boats all give false.
        /// </summary>
        public static bool IsHouseboatAndNotDocked(Lot lot)
        {
            if (lot == null || !lot.IsHouseboatLot())
            {
                return false;
            }

            Houseboat houseboat = lot.GetHouseboat();
            if (houseboat == null || houseboat.IsDocked)
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// False without the abduction helper or when home is an undocked houseboat. With no
        /// ChildOrBelow member the result is true. With one, at least two members must be neither
        /// ChildOrBelow nor aliens. Example: one human parent and a toddler give false; two human
        /// adults and a child give true; an alien and a human adult with a child give false.
        /// </summary>
        static bool CanASimBeAbducted(Household household)
        {
            if (sAlienAbductionHelper == null)
            {
                return false;
            }

            if (IsHouseboatAndNotDocked(household.LotHome))
            {
                return false;
            }

            bool hasYoungSim = false;
            int numOtherSims = 0;
            foreach (SimDescription sim in household.SimDescriptions)
            {
                if (sim.ChildOrBelow)
                {
                    hasYoungSim = true;
                }
                else if (!sim.IsAlien)
                {
                    ++numOtherSims;
                }
            }

            return !hasYoungSim || (numOtherSims >= 2);
        }

        /// <summary>
        /// Only items whose CollectedType is Rock count.
        /// </summary>
        static bool IsSpaceRock(RockGemMetalBase rgm)
        {
            return rgm.CollectedType == CollectedRgmType.Rock;
        }

        /// <summary>
        /// Fills the AlienBrainPower slot of the motive name, description and both icon keys in the
        /// passed info. No other slot is written.
        /// </summary>
        public static void GetAlienOccultInfo(ref SimInfo.SimOccultInfo info)
        {
            info.MotiveNameID[(int)SimInfo.Motives.AlienBrainPower] = "Ui/Caption/HUD/MotivesPanel:MotiveAlienBrainPower";
            info.MotiveDescriptionID[(int)SimInfo.Motives.AlienBrainPower] = "Ui/Caption/HUD/MotivesPanel:MotiveDescriptionAlienBrainPower";
            info.MotiveIconPNGKey[(int)SimInfo.Motives.AlienBrainPower, 0] = ResourceKey.CreatePNGKey("alien_motive1", 0u);
            info.MotiveIconPNGKey[(int)SimInfo.Motives.AlienBrainPower, 1] = ResourceKey.CreatePNGKey("alien_motive2", 0u);
        }

        /// <summary>
        /// Alien household members whose CreatedSim is null. Returns an empty list, never null,
        /// when the household is missing or every member is instantiated.
        /// </summary>
        public static List<SimDescription> GetValidAlienVisitors()
        {
            List<SimDescription> list = new List<SimDescription>();
            Household alienHousehold = Household.AlienHousehold;
            if (alienHousehold != null)
            {
                foreach (SimDescription sim in alienHousehold.SimDescriptions)
                {
                    if (sim.CreatedSim == null)
                    {
                        list.Add(sim);
                    }
                }
            }
            return list;
        }
    }
}
