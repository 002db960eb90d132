/*
 * Sets up movement interactions a Sim can start by clicking on the ground. There is a base
 * definition for going somewhere with a group, an interaction that sneaks to the clicked point,
 * and one that jogs there. JogHere's Definition decides whether the jog is offered and what it is
 * called, Init records the clicked point, ConfigureInteraction installs the tones, and Run drives
 * the jog. Run sets the walk style, alarms, commodity updates and fitness, routes the Sim, then
 * undoes each of them. While the Sim jogs, a repeating alarm calls JogLoop, which reports the
 * minutes that have passed and cancels the jog if the Sim becomes fatigued. GoJogging keeps the
 * same kind of state and reads JogHere's shared athletic tuning.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.ObjectPicker;
using CommodityKind = Sims3.Gameplay.Autonomy.CommodityKind;

namespace Sims3.Gameplay.Core
{
    public partial class Terrain : GameObject, ICanHaveInvalidObjectId
    {
        public partial class GoHereWith : GoHere, ISyncViaGroupId
        {
            protected partial class BaseInteractionDefinition<TInteraction> : InteractionDefinition<Sim, Terrain, TInteraction> where TInteraction : InteractionInstance, new()
            {
                /// <summary>
                /// Passes only if every check below holds: the shared go-here tests pass, the point
                /// is routable, and the actor is already in a group or has at least one valid
                /// follower. The actor must also stand on a lot, and the click must be far enough
                /// away. Any failed step, including having no current lot, falls through to
                /// GenericFail.
                /// </summary>
                protected virtual InteractionTestResult GoWithTest(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (SharedGoHereTests(ref parameters))
                    {
                        Route r = parameters.Actor.CreateRoute();
                        if (!r.IsPointRoutable(parameters.Hit.mPoint))
                        {
                            return InteractionTestResult.GenericFail;
                        }
                        Sim actor = parameters.Actor as Sim;
                        if (!actor.IsInGroupingSituation() && (GetValidFollowers(parameters.Actor).Count == 0))
                        {
                            return InteractionTestResult.GenericFail;
                        }
                        LotLocation loc = default(LotLocation);
                        ulong lotId = World.GetLotLocation(parameters.Hit.mPoint, ref loc);
                        Lot lotAtDestination = LotManager.GetLot(lotId);
                        // With no current lot, neither distance check can run, so control drops to
                        // the GenericFail at the end.
                        if (parameters.Actor.LotCurrent != null)
                        {
                            if (parameters.Actor.LotCurrent.IsWorldLot)
                            {
                                Vector3 vector = parameters.Hit.mPoint - parameters.Actor.Position;
                                // The distance is compared in squared form, so no square root is
                                // needed, and the test is strictly greater. For example, with a
                                // tuned distance of 10, a click 12 units from the actor gives 144
                                // > 100 and passes, while a click exactly 10 away fails.
                                if (vector.LengthSqr() > kGoHereWithOffLotAvailableDistance * kGoHereWithOffLotAvailableDistance)
                                {
                                    return InteractionTestResult.Pass;
                                }
                                return InteractionTestResult.GenericFail;
                            }
                            // On an ordinary lot the distance is measured from the lot's Position,
                            // not from the actor. A click far from the actor can still fail if it
                            // lies close to that lot point.
                            if ((parameters.Hit.mPoint - parameters.Actor.LotCurrent.Position).LengthSqr() > kGoHereWithOnLotAvailableDistance * kGoHereWithOnLotAvailableDistance)
                            {
                                return InteractionTestResult.Pass;
                            }
                            return InteractionTestResult.GenericFail;
                        }
                    }
                    return InteractionTestResult.GenericFail;
                }

                /// <summary>
                /// Returning 0 excludes no followers by these flags. PopulatePieMenuPicker passes
                /// the result to GetValidFollowers, so a subclass that overrides this narrows who
                /// shows up in the picker.
                /// </summary>
                protected virtual CASAGSAvailabilityFlags GetCASAGSAvailabilityFlagsForDisallowedValidFollowers()
                {
                    return 0;
                }

                /// <summary>
                /// The base allows babies and toddlers as followers. The value is passed straight
                /// to GetValidFollowers when the picker is built.
                /// </summary>
                protected virtual bool AllowBabiesAndToddlers()
                {
                    return true;
                }

                /// <remarks>
                /// Override this to disallow sims carrying others(!).
                /// </remarks>
                protected virtual bool DisallowCarryPosture()
                {
                    return false;
                }

                /// <summary>
                /// The follower picker is filled only when the actor is not already in a grouping
                /// situation. In that case the three overridable hooks shape the follower list.
                /// Otherwise no picker content is built and zero rows are selectable.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
                {
                    Sim actor = parameters.Actor as Sim;

                    if (!actor.IsInGroupingSituation())
                    {
                        // This branch reports -1 selectable rows, whereas the grouping branch
                        // below reports 0.
                        NumSelectableRows = -1;
                        PopulateSimPicker(ref parameters, out listObjs, out headers, GetValidFollowers(parameters.Actor, GetCASAGSAvailabilityFlagsForDisallowedValidFollowers(), 
                        AllowBabiesAndToddlers(), DisallowCarryPosture(), true), false);

                    }
                    else
                    {
                        listObjs = null;
                        headers = null;
                        NumSelectableRows = 0;
                    }
                }
            }

            /// <summary>
            /// Uses the base definition unchanged for GoHereWith. The defaults therefore apply: no
            /// CAS flag filtering, babies and toddlers allowed, and carry posture allowed.
            /// </summary>
            protected class GoHereDefinition : BaseInteractionDefinition<GoHereWith>
            {
            }
        }

        public class SneakHere : TerrainInteraction
        {
            private class Definition : InteractionDefinition<Sim, Terrain, SneakHere>, IUsableWhileOnFire, IUsableDuringFire
            {
                /// <summary>
                /// The per-Sim test always succeeds. The real gating happens in the parameter-based
                /// Test below.
                /// </summary>
                protected override bool Test(Sim s, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
                /// <summary>
                /// The base test runs first and its failure is returned as is. After that, only a
                /// Sim with the Burglar or PrivateEye trait can pass. The clicked surface must be
                /// pool, floor, road, ocean or terrain, and the result is whether that point is
                /// routable. Any other hit type or trait set ends in GenericFail.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    InteractionTestResult interactionTestResult = base.Test(ref parameters, ref greyedOutTooltipCallback);
                    if (!InteractionDefinitionUtilities.IsPass(interactionTestResult))
                    {
                        return interactionTestResult;
                    }
                    if (parameters.Actor is Sim sim && sim.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.Burglar, TraitNames.PrivateEye }))
                    {
                        GameObjectHitType type = parameters.Hit.mType;
                        if (type == GameObjectHitType.Pool || type == GameObjectHitType.Floor || type == GameObjectHitType.Road || type == GameObjectHitType.Ocean || type == GameObjectHitType.Terrain)
                        {
                            Route r = parameters.Actor.CreateRoute();
                            return InteractionDefinitionUtilities.FromBool(r.IsPointRoutable(parameters.Hit.mPoint));
                        }
                    }
                    return InteractionTestResult.GenericFail;
                }
            }
            public static readonly InteractionDefinition Singleton = new Definition();
            private const string sLocalizationKey = "Gameplay/Core/Terrain/SneakHere";
            private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_sneak");
            protected bool DestinationIsOnRoad;
            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString("Gameplay/Core/Terrain/SneakHere:" + name, parameters);
            }
            public override bool Test()
            {
                return true;
            }
            /// <summary>
            /// Destination is assigned before base.Init here, the reverse of JogHere.Init. Priority
            /// is raised at start and lowered again in Run once routing begins.
            /// </summary>
            public override void Init(ref InteractionInstanceParameters parameters)
            {
                Destination = parameters.Hit.mPoint;
                base.Init(ref parameters);
                RaisePriority();
            }
            protected override bool Run()
            {
                // The sneak walk style is requested before RouteToPoint, so the route that follows
                // uses it. The interaction's result is simply whether the route succeeded.
                RequestWalkStyle(Sim.WalkStyle.Sneak);
                LowerPriority();
                bool succeeded = Actor.RouteToPoint(Destination);
                return succeeded;
            }
            public override ThumbnailKey GetIconKey()
            {
                // Builds a medium thumbnail key from the precomputed hash of the icon name.
                return new ThumbnailKey(new ResourceKey(kIconNameHash, 796721156u, 0u), ThumbnailSize.Medium);
            }
        }

        public class JogHere : TerrainInteraction
        {
            private class Definition : InteractionDefinition<Sim, Terrain, JogHere>
            {
                /// <summary>
                /// The name variants are checked in order, and the first match wins.
                /// NaturalBornPerformer takes precedence over both Daredevil and the Blizzard buff.
                /// Each string is chosen by the actor's gender.
                /// </summary>
                protected override string GetInteractionName(Sim actor, Terrain target, InteractionObjectPair iop)
                {
                    if (actor.TraitManager.HasElement(TraitNames.NaturalBornPerformer))
                    {
                        return LocalizeString(actor.IsFemale, "NBPInteractionName", new object[0]);
                    }
                    if (actor.TraitManager.HasElement(TraitNames.Daredevil) || actor.BuffManager.HasElement(BuffNames.Blizzard))
                    {
                        return LocalizeString(actor.IsFemale, "DaredevilInteractionName", new object[0]);
                    }
                    return LocalizeString(actor.IsFemale, "InteractionName", new object[0]);
                }
                /// <summary>
                /// Greys the interaction out rather than hiding it when the actor is fatigued or is
                /// a vampire not allowed to fast-run. The tooltip delegate captures the Sim, so the
                /// string is localized only when shown. JogLoop repeats the same condition to
                /// cancel a jog already in progress.
                /// </summary>
                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (a.BuffManager.HasElement(BuffNames.Fatigued) || !OccultVampire.IsNotVampireOrAllowedToFastRun(a))
                    {
                        greyedOutTooltipCallback = delegate
                        {
                            return LocalizeString(a.IsFemale, "JogHereGreyedOutTooltip", new object[] { a });
                        };
                        return false;
                    }
                    return true;
                }
                /// <summary>
                /// Hard failures are checked first: swimming, child or younger, mummy or
                /// Frankenstein, a firefighter working on the target lot, paparazzi, or needing a
                /// cane. After them come the skill and distance checks, the shared go-here tests
                /// and routability. Only then does base.Test run, which is where the fatigue
                /// grey-out can appear.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    Sim actor = parameters.Actor as Sim;
                    if (actor == null)
                    {
                        return InteractionTestResult.GenericFail;
                    }
                    if (actor.Posture is SwimmingInPool || actor.CurrentInteraction is SwimHere)
                    {
                        return InteractionTestResult.GenericFail;
                    }
                    if (actor.SimDescription.ChildOrBelow)
                    {
                        return InteractionTestResult.GenericFail;
                    }
                    if (actor.SimDescription.IsMummy || actor.SimDescription.IsFrankenstein)
                    {
                        return InteractionTestResult.GenericFail;
                    }
                    Lot lotAtPoint = LotManager.GetLotAtPoint(parameters.Hit.mPoint);
                    if (actor.IsActiveFirefighter && Occupation.SimIsWorkingAtJobOnLot(actor, lotAtPoint))
                    {
                        return InteractionTestResult.GenericFail;
                    }
                    if (RolePaparazzi.IsSimPaparazzi(actor))
                    {
                        return InteractionTestResult.GenericFail;
                    }
                    if (Cane.SimRequiresCaneWalk(actor, Sim.WalkStyle.Jog))
                    {
                        return InteractionTestResult.GenericFail;
                    }
                    // The distance here is inclusive, unlike GoWithTest. With the default minimum
                    // of 20 the bound is 400. A click 15 units away gives 225 and fails, while one
                    // 25 away gives 625 and passes.
                    if (actor.SkillManager.GetSkillLevel(SkillNames.Athletic) >= kAthleticSkillLevelToJog && (actor.Position - parameters.Hit.mPoint).LengthSqr() >= kMinJogHereDistance * kMinJogHereDistance)
                    {
                        _ = parameters.Hit.mType;
                        if (GoHere.SharedGoHereTests(ref parameters))
                        {
                            Route route = parameters.Actor.CreateRoute();
                            if (route.IsPointRoutable(parameters.Hit.mPoint))
                            {
                                return base.Test(ref parameters, ref greyedOutTooltipCallback);
                            }
                        }
                    }
                    return InteractionTestResult.GenericFail;
                }
            }
            [Tunable]
            [TunableComment("Description:  MinimumDistance you must click away from yourself to be able to do jog here")]
            private static float kMinJogHereDistance = 20f;
            [Tunable]
            private static AthleticGameObject.Tuning kAthleticTuning = new AthleticGameObject.Tuning();
            [TunableComment("Range: Positive floats.  Description:  The time in Sim days it takes a Sim to reach full cardio shape from the fully fat shape.")]
            [Tunable]
            private static float kDaysToReachCardioShape = 0.1f;
            [Tunable]
            [TunableComment("Range: Positive integers.  Description:  The minimum athletic skill level the Sim must have in order to execute this interaction.")]
            private static int kAthleticSkillLevelToJog = 1;
            [TunableComment("Range: Positive integers.  Description:  The minimum athletic skill level to gain the faster version of jog.")]
            [Tunable]
            private static int kAthleticSkillLevelToFastJog = 5;
            public static readonly InteractionDefinition Singleton = new Definition();
            private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_jog");
            private const string sLocalizationKey = "Gameplay/Core/Terrain/JogHere";
            /// <summary>
            /// Set in Init from whether the click hit a road.
            /// </summary>
            protected bool DestinationIsOnRoad;
            /// <summary>
            /// Written by StartFitness and read by StopFitness to work out how many hours were
            /// jogged.
            /// </summary>
            public DateAndTime RunningStartTime;
            /// <summary>
            /// The previous tick's minute reading. Run seeds it, and JogLoop passes it by ref so
            /// each tick measures from the last one.
            /// </summary>
            private float mLastTime;
            /// <summary>
            /// Fetched in Run. AddPumped and StopFitness dereference it, so they rely on Run having
            /// assigned it first.
            /// </summary>
            private Athletic mAthleticSkill;
            /// <summary>
            /// Running total of the minutes JogLoop has measured.
            /// </summary>
            private float mTimeJogging;
            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString("Gameplay/Core/Terrain/JogHere:" + name, parameters);
            }
            private static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, "Gameplay/Core/Terrain/JogHere:" + name, parameters);
            }
            /// <summary>
            /// Returns the same tooltip string the definition shows when jogging is greyed out.
            /// </summary>
            public static string JoggingGreyedOutTooltip(Sim actor)
            {
                return LocalizeString(actor.IsFemale, "JogHereGreyedOutTooltip", new object[] { actor });
            }
            public static AthleticGameObject.Tuning AthleticTuning
            {
                get
                {
                    return kAthleticTuning;
                }
            }
            public static float DaysToReachCardioShape
            {
                get
                {
                    return kDaysToReachCardioShape;
                }
            }
            public static int AthleticSkillLevelToJog
            {
                get
                {
                    return kAthleticSkillLevelToJog;
                }
            }
            public static int AthleticSkillLevelToFastJog
            {
                get
                {
                    return kAthleticSkillLevelToFastJog;
                }
            }
            /// <summary>
            /// The base is initialized first. After that the clicked point becomes the destination
            /// and the road flag is recorded.
            /// </summary>
            public override void Init(ref InteractionInstanceParameters parameters)
            {
                base.Init(ref parameters);
                Destination = parameters.Hit.mPoint;
                DestinationIsOnRoad = parameters.Hit.mType == GameObjectHitType.Road;
            }
            /// <summary>
            /// Rechecks the swimming state at instance level, since the Sim may have entered water
            /// after the definition test passed.
            /// </summary>
            public override bool Test()
            {
                if (Actor.Posture is SwimmingInPool || Actor.CurrentInteraction is SwimHere)
                {
                    return false;
                }
                return true;
            }
            /// <summary>
            /// Passed as a callback to NoSweatTone in ConfigureInteraction, so that tone can switch
            /// hygiene decay off and on.
            /// </summary>
            protected void HygienePauseFunction()
            {
                DisableMotiveDelta(CommodityKind.Hygiene);
            }
            protected void HygieneResumeFunction()
            {
                EnableMotiveDelta(CommodityKind.Hygiene);
            }
            /// <summary>
            /// Called once by the alarm set in Run, MinsToAddPumped minutes after the start, and
            /// only above the tuned skill level. The buff is added paused, and Run unpauses it
            /// after the jog ends.
            /// </summary>
            protected void AddPumped()
            {
                if (mAthleticSkill.SkillLevel >= kAthleticTuning.AthleticLevelToAddPumped)
                {
                    Actor.BuffManager.AddElementPaused(BuffNames.Pumped, Origin.FromJogging);
                }
            }
            /// <summary>
            /// Offers four tones. Only NoSweatTone receives the hygiene pause and resume callbacks.
            /// </summary>
            public override void ConfigureInteraction()
            {
                Athletic.HygienePauseCallback hygienePauseCallback = new Athletic.HygienePauseCallback(HygienePauseFunction);
                Athletic.HygieneResumeCallback hygieneResumeCallback = new Athletic.HygieneResumeCallback(HygieneResumeFunction);
                List<Tone> list = new List<Tone>();
                list.Add(new Athletic.GoodPacingTone());
                list.Add(new Athletic.NoSweatTone(hygienePauseCallback, hygieneResumeCallback));
                list.Add(new Athletic.PushSelfTone());
                list.Add(new Athletic.QuickBurstTone());
                SetAvailableTones(list);
            }
            /// <summary>
            /// Starts the cardio shape change at the tuned rate and stamps the start time that
            /// StopFitness measures from.
            /// </summary>
            protected void StartFitness(Sim actor)
            {
                actor.AddCardioDelta(kDaysToReachCardioShape);
                RunningStartTime = SimClock.CurrentTime();
            }
            /// <summary>
            /// Resets the shape delta and credits the hours elapsed since RunningStartTime as
            /// jogging time. For example, a start at 14:00 and a stop at 14:30 give 0.5. The same
            /// figure goes out with the stopped-working-out event.
            /// </summary>
            protected void StopFitness(Sim actor)
            {
                actor.ResetShapeDelta();
                float time = SimClock.ElapsedTime(TimeUnit.Hours, RunningStartTime);
                mAthleticSkill.AddJoggingTime(time);
                EventTracker.SendEvent(new IncrementalEvent(EventTypeId.kStoppedWorkingOut, Actor, null, time));
            }
            /// <summary>
            /// Adds the workout, cardio and jogging dreams to the excluded set on top of the base
            /// exclusions.
            /// </summary>
            protected override void AddExcludedDreams(ICollection<DreamNames> excludedDreams)
            {
                base.AddExcludedDreams(excludedDreams);
                excludedDreams.Add(DreamNames.workout);
                excludedDreams.Add(DreamNames.do_a_cardio_workout);
                excludedDreams.Add(DreamNames.go_jogging);
            }
            /// <summary>
            /// Runs on the one-minute repeating alarm that Run sets. Each tick reports the minutes
            /// since the previous tick as jogged, cardio and worked-out time. It then adds at most
            /// one tone-specific event, and GoodPacingTone gets none.
            /// </summary>
            public void JogLoop()
            {
                // When the Sim becomes fatigued mid-jog, the jog is cancelled and a plain GoHere
                // to the same Destination is queued next, so the Sim still reaches the point. The
                // method does not return here, so this tick's time is still reported.
                if (Actor.BuffManager.HasElement(BuffNames.Fatigued) || !OccultVampire.IsNotVampireOrAllowedToFastRun(Actor))
                {
                    Actor.AddExitReason(ExitReason.CanceledByScript);
                    GoHere goHere = GoHere.GetSingleton(Actor, Destination).CreateInstance(Target, Actor, GetPriority(), false, true) as GoHere;
                    goHere.SetDestination(Destination, false);
                    Actor.InteractionQueue.AddNext(goHere);
                }
                float num = SimClock.ElapsedTimeInMinutes(ref mLastTime);
                mTimeJogging += num;
                EventTracker.SendEvent(new TimePassedEvent(EventTypeId.kJogged, Actor, null, num));
                EventTracker.SendEvent(new TimePassedEvent(EventTypeId.kCardioTimeAdded, Actor, null, num));
                EventTracker.SendEvent(new TimePassedEvent(EventTypeId.kWorkedOut, Actor, null, num));
                if (CurrentTone is Athletic.NoSweatTone)
                {
                    EventTracker.SendEvent(new TimePassedEvent(EventTypeId.kUsedDontBreakASweatTone, Actor, null, num));
                    return;
                }
                if (CurrentTone is Athletic.PushSelfTone)
                {
                    EventTracker.SendEvent(new TimePassedEvent(EventTypeId.kUsedPushSelfTone, Actor, null, num));
                    return;
                }
                if (CurrentTone is Athletic.QuickBurstTone)
                {
                    EventTracker.SendEvent(new TimePassedEvent(EventTypeId.kUsedQuickBurstTone, Actor, null, num));
                }
            }
            /// <summary>
            /// Sets up the jog, routes the Sim, then tears the setup down after the route, whether
            /// or not it succeeded. StopFitness, EndCommodityUpdates and StandardExit run right
            /// after DoRoute. Both alarms are removed and the Pumped buff added paused by AddPumped
            /// is unpaused last.
            /// </summary>
            protected override bool Run()
            {
                Actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToWorkOut);
                mAthleticSkill = Actor.SkillManager.GetSkill<Athletic>(SkillNames.Athletic);
                // A skill level at or above the fast-jog threshold, 5 by default, gives the faster
                // jog style.
                if (mAthleticSkill.SkillLevel >= kAthleticSkillLevelToFastJog)
                {
                    RequestWalkStyle(Sim.WalkStyle.FastJog);
                }
                else
                {
                    RequestWalkStyle(Sim.WalkStyle.Jog);
                }
                // mLastTime is seeded before the repeating alarm is created, so the first JogLoop
                // tick measures from the start of Run.
                mLastTime = SimClock.ElapsedTime(TimeUnit.Minutes);
                AlarmHandle alarmCheckFatigued = Actor.AddAlarmRepeating(1f, TimeUnit.Minutes, JogLoop, 1f, TimeUnit.Minutes, "Jog Here: Check for Fatigued Buff", AlarmType.DeleteOnReset);
                AlarmHandle alarmHandle = Actor.AddAlarm(kAthleticTuning.MinsToAddPumped, TimeUnit.Minutes, AddPumped, "AthleticGameObject: Pumped", AlarmType.DeleteOnReset);
                // Fatigue slows as the athletic skill level rises. For example, at 0.1 per level,
                // level 4 gives 1 - 0.4 = 0.6. Any level that would make the value negative is
                // clamped to 0.
                float num = 1f - (kAthleticTuning.DelayFatiguePercentagePerAthleticSkillLevel * mAthleticSkill.SkillLevel);
                if (num <= 0f)
                {
                    num = 0f;
                }
                float commodityScale = 1f;
                if (Actor.TraitManager.HasElement(TraitNames.Athletic))
                {
                    commodityScale = kAthleticTuning.AthleticTraitDestressMultiplier;
                }
                StandardEntry();
                BeginCommodityUpdate(CommodityKind.Fun, commodityScale);
                // A fitness nut gains no fatigue at all, whatever the skill-based scale.
                if (mAthleticSkill.IsFitnessNut())
                {
                    num = 0f;
                }
                // Trait multipliers stack. A Sim with both Athletic and LycanthropyHuman gets the
                // product of the two, applied on top of the skill-based scale.
                float num2 = 1f;
                if (Actor.TraitManager.HasElement(TraitNames.Athletic))
                {
                    num2 *= TraitTuning.AthleticTraitSimFatigueMultiplier;
                }
                if (Actor.TraitManager.HasElement(TraitNames.LycanthropyHuman))
                {
                    num2 *= TraitTuning.LycanthropyHumanTraitSimFatigueMultiplier;
                }
                BeginCommodityUpdate(CommodityKind.Fatigue, num * num2);
                BeginCommodityUpdates();
                // Handles the case where NoSweatTone is already the current tone when the jog
                // starts, by turning hygiene decay off up front.
                if (CurrentTone is Athletic.NoSweatTone)
                {
                    DisableMotiveDelta(CommodityKind.Hygiene);
                }
                StartFitness(Actor);
                Route route = Actor.CreateRoute();
                route.SetOption(Route.RouteOption.NoQueueInteraction, false);
                route.SetOption(Route.RouteOption.CheckForHasParentOrInstanceOfType, false);
                route.SetOption2(Route.RouteOption2.HintInCombat, false);
                route.SetOption(Route.RouteOption.CanWalkBetweenPools, true);
                route.SetOption(Route.RouteOption.PreferLongerContinuousTravel, true);
                route.SetOption(Route.RouteOption.IgnoreGoals, true);
                // The non-overlapping lot area hint is set only when GetRoomId returns 0 for the
                // destination.
                if (World.GetRoomId(Destination) == 0)
                {
                    route.SetOption(Route.RouteOption.HintPreferNonOverlappingLotArea, true);
                }
                // The route may end anywhere from 0 to 2 units around the destination, with
                // preferred spacing of 0.15. This lets the Sim stop near the clicked point rather
                // than exactly on it.
                RouteDestinations.RadialRangeDestination radialRangeDestination = new RouteDestinations.RadialRangeDestination();
                radialRangeDestination.mCenterPoint = Destination;
                radialRangeDestination.mfMinRadius = 0f;
                radialRangeDestination.mfMaxRadius = 2f;
                radialRangeDestination.mfPreferredSpacing = 0.15f;
                radialRangeDestination.ScoreFunctionWeights[2] = 1f;
                route.AddDestination(radialRangeDestination);
                route.Plan();
                bool succeeded = Actor.DoRoute(route);
                StopFitness(Actor);
                EndCommodityUpdates(succeeded);
                StandardExit();
                // Both alarms are DeleteOnReset, and they are also removed here so neither fires
                // after the jog ends.
                Actor.RemoveAlarm(alarmCheckFatigued);
                Actor.RemoveAlarm(alarmHandle);
                Actor.BuffManager.UnpauseBuff(BuffNames.Pumped);
                return succeeded;
            }
            public override ThumbnailKey GetIconKey()
            {
                return new ThumbnailKey(new ResourceKey(kIconNameHash, 796721156u, 0u), ThumbnailSize.Medium);
            }
        }
        public partial class GoJogging : Interaction<Sim, Sim>
        {
            private const string sLocalizationKey = "Gameplay/Core/Terrain/GoJogging";
            protected Vector3 Destination;
            protected bool DestinationIsOnRoad;
            public DateAndTime RunningStartTime;
            private Athletic mAthleticSkill;
            private float mLastTime;
            private float mTimeJogging;
            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString("Gameplay/Core/Terrain/GoJogging:" + name, parameters);
            }
            private static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, "Gameplay/Core/Terrain/GoJogging:" + name, parameters);
            }
            /// <summary>
            /// The hygiene callbacks switch the hygiene motive delta off and on, just as they do in
            /// JogHere.
            /// </summary>
            protected void HygienePauseFunction()
            {
                DisableMotiveDelta(CommodityKind.Hygiene);
            }
            protected void HygieneResumeFunction()
            {
                EnableMotiveDelta(CommodityKind.Hygiene);
            }
            /// <summary>
            /// Reads the pumped threshold from JogHere's shared tuning, so both interactions use
            /// the same level. mAthleticSkill must be assigned before this runs, since it is
            /// dereferenced.
            /// </summary>
            protected void AddPumped()
            {
                if (mAthleticSkill.SkillLevel >= JogHere.AthleticTuning.AthleticLevelToAddPumped)
                {
                    Actor.BuffManager.AddElementPaused(BuffNames.Pumped, Origin.FromJogging);
                }
            }
        }
    }
}
