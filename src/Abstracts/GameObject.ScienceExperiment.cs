using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.UI;

namespace Sims3.Gameplay.Abstracts
{
    public abstract partial class GameObject : ScriptObject, Interfaces.IGameObject, Interfaces.IScriptObject, IScriptLogic, IHasScriptProxy, Interfaces.IObjectUI, IExportableContent, ITooltippable, IDisposable, Utilities.IAlarmOwner
    {
        private sealed partial class DEBUG_EnableDisableInteractions : ImmediateInteraction<Sim, GameObject>
        {
            /// <summary>
            /// Each menu entry is its own Definition instance, and its three fields choose the
            /// entry. A Reset entry ignores the other two fields; otherwise Disable selects disable
            /// versus enable for the category in EnableDisableType.
            /// </summary>
            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, GameObject, DEBUG_EnableDisableInteractions>
            {
                /// <summary>
                /// Marks the single Reset entry, which Test only offers when the target already
                /// carries an InteractionsDisabledComponent.
                /// </summary>
                public bool Reset;

                public bool Disable;

                public InteractionsDisabledType EnableDisableType;

                /// <summary>
                /// Non-Reset entries always pass, even an Enable whose count is zero;
                /// GetInteractionName flags that case in its text instead of hiding the entry.
                /// </summary>
                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (Reset)
                    {
                        return target.GetComponent<InteractionsDisabledComponent>() != null;
                    }
                    return true;
                }

                public override string[] GetPath(bool isFemale)
                {
                    // Two-level pie-menu path: the localized object cheat submenu, then this fixed
                    // submenu.
                    string[] text = new string[2];
                    text[0] = Cheats.LocalizeString("ObjectPath");
                    text[1] = "Enable/Disable Interactions...";
                    return text;
                }

                protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
                {
                    // The component may be absent, in which case the count shown stays 0.
                    InteractionsDisabledComponent component = target.GetComponent<InteractionsDisabledComponent>();
                    if (Reset)
                    {
                        return "Reset";
                    }
                    int num = 0;
                    if (component != null)
                    {
                        num = component.GetDisabledCount(EnableDisableType);
                    }
                    // For a category with 2 disabled entries, the disable item reads "Disable
                    // <type> (2)". With a count of 0 the enable item gets " [invalid operation]"
                    // appended, because there is nothing to enable; disable items never get the
                    // suffix.
                    return ((Disable ? "Disable " : "Enable ") + EnableDisableType) + " (" + num + ")" + ((num != 0 || Disable) ? "" : " [invalid operation]");
                }

                /// <summary>
                /// Expands the Singleton into the real entries: one Reset entry first, then a
                /// Disable and an Enable entry for every InteractionsDisabledType value. An enum
                /// with n values therefore yields 2n+1 entries, and each one is a fresh Definition
                /// so their fields don't collide.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, GameObject target, List<InteractionObjectPair> results)
                {
                    Definition definition = new Definition();
                    definition.Reset = true;
                    results.Add(new InteractionObjectPair(definition, target));
                    foreach (InteractionsDisabledType interactionsDisabledType in Enum.GetValues(typeof(InteractionsDisabledType)))
                    {
                        definition = new Definition();
                        definition.Disable = true;
                        definition.EnableDisableType = interactionsDisabledType;
                        results.Add(new InteractionObjectPair(definition, target));
                        definition = new Definition();
                        definition.Disable = false;
                        definition.EnableDisableType = interactionsDisabledType;
                        results.Add(new InteractionObjectPair(definition, target));
                    }
                }
            }

            /// <summary>
            /// Only this instance is registered; the per-category instances exist only inside
            /// AddInteractions' results.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();
        }

        public sealed class MidasTouch : Interaction<Sim, GameObject>
        {
            /// <summary>
            /// Scales the target's Cost into the sculpture value; an object costing 200 becomes
            /// worth 300 at the default 1.5.
            /// </summary>
            [Tunable]
            [TunableComment("Midas Touch Value Multiplier (Note: < 1 will make it drop in value.)")]
            private static float kMidasTouchValueMultiplier = 1.5f;

            [Tunable]
            [TunableComment("Range: 0+  Description:  The routing distance between the Sim and the target statue")]
            private static float kRoutingDistance = 1.5f;

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Fails without any entry if the Sim cannot route within kRoutingDistance, so no
            /// commodity updates or animation start in that case.
            /// </summary>
            protected override bool Run()
            {
                if (!Actor.RouteToObjectRadius(Target, kRoutingDistance))
                {
                    return false;
                }
                StandardEntry();
                BeginCommodityUpdates();
                EnterStateMachine("MidasTouch", "Enter", "x");
                AnimateSim("Touch");
                // The component must be added before SculptureComponent is read on the next line.
                Target.AddComponent<SculptureComponent>(new object[0]);
                // The object is stamped as a normal-quality gold sculpture made by the actor, and
                // IsFinished is set right after so it counts as complete at once.
                Target.SculptureComponent.SetSculptureInfo(Actor, SculptureComponent.SculptureMaterial.Gold, Target.Cost * kMidasTouchValueMultiplier, SculptingSkill.SculptureQuality.Normal, null);
                Target.SculptureComponent.IsFinished = true;
                EndCommodityUpdates(true);
                StandardExit();
                return true;
            }
            private sealed class Definition : InteractionDefinition<Sim, GameObject, MidasTouch>
            {
                /// <summary>
                /// Hidden on objects that are already gold sculptures. Otherwise available only
                /// while the actor has the Golden buff; isAutonomous is not checked.
                /// </summary>
                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.SculptureComponent != null && target.SculptureComponent.Material == SculptureComponent.SculptureMaterial.Gold)
                    {
                        return false;
                    }
                    return a.BuffManager.HasElement(BuffNames.Golden);
                }
            }
        }

        #region "DEBUG_ThumbnailCameraGenerateView"
        private sealed class DEBUG_ThumbnailCameraGenerateView : ImmediateInteraction<IActor, IGameObject>
        {
            [DoesntRequireTuning]
            private sealed class Definition : DebugInteractionDefinition<DEBUG_ThumbnailCameraGenerateView>
            {
                public override string[] GetPath(bool isFemale)
                {
                    string[] text = new string[1] { "Thumbnail Camera..." };
                    return text;
                }

                protected override string GetInteractionName(IActor actor, IGameObject target, InteractionObjectPair iop)
                {
                    return "Generate Position From Scale (View)";
                }

                protected override bool Test(IActor a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();
            /// <summary>
            /// Produces a view direction in the target's own frame. The camera offset from the
            /// target is rotated by the ~ form of the facing rotation, and the vector from that
            /// point to the bounding-box center is normalized and shown in a dialog, so the numbers
            /// can be copied from its input field.
            /// </summary>
            protected override bool Run()
            {
                Vector3 position = Target.Position;
                Vector3 forwardVector = Target.ForwardVector;
                Vector3 position2 = CameraController.GetPosition();
                Quaternion q = ~Quaternion.MakeFromForwardVector(forwardVector);
                Vector3 b = Quaternion.VRotate(q, position2 - position);
                BoundingBox boundingBox = Target.BoundingBox;
                // Midpoint of the bounding box corners, used as the point the camera should look
                // at.
                Vector3 vector = 0.5f * (boundingBox.min + boundingBox.max);
                Vector3 vector2 = (vector - b).Normalize();
                string text = "Thumbnail Camera Parameters";
                string text2 = "For best results, run the Center View interaction and only do camera rotations (hold middle mouse button and move mouse).";
                // Two decimals per component, e.g. "View = (0.00, -0.45, 0.89)".
                string content = string.Format("View = ({0:F2}, {1:F2}, {2:F2})", vector2.x, vector2.y, vector2.z);
                StringInputDialog.Show(text, text2, content);
                return true;
            }
        }
        #endregion

        #region "DEBUG_ThumbnailCameraCenterView"
        private sealed class DEBUG_ThumbnailCameraCenterView : ImmediateInteraction<IActor, IGameObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : DebugInteractionDefinition<DEBUG_ThumbnailCameraCenterView>
            {
                public override string[] GetPath(bool isFemale)
                {
                    string[] text = new string[1] { "Thumbnail Camera..." };
                    return text;
                }

                protected override string GetInteractionName(IActor actor, IGameObject target, InteractionObjectPair iop)
                {
                    return "Center View";
                }

                protected override bool Test(IActor a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            /// <summary>
            /// Points the camera at the object's bounding-box center. The local center is rotated
            /// by the facing rotation and offset by Position to get the world point, and the camera
            /// is placed one ForwardVector further out, looking back at it. Example: an object at
            /// (10,0,5) facing +x with local center (0,0.5,0) puts the camera at (11,0.5,5) aimed
            /// at (10,0.5,5).
            /// </summary>
            protected override bool Run()
            {
                BoundingBox boundingBox = Target.BoundingBox;
                Vector3 vector = 0.5f * (boundingBox.min + boundingBox.max);
                Vector3 forwardVector = Target.ForwardVector;
                Quaternion quaternion = Quaternion.MakeFromForwardVector(forwardVector);
                Vector3 b = Quaternion.VRotate(quaternion, vector);
                Vector3 vector2 = b + Target.Position;
                Vector3 position = vector2 + Target.ForwardVector;
                CameraController.SetPositionAndTarget(position, vector2);
                return true;
            }
        }
        #endregion

        #region "ScienceExperiment"
        /// <summary>
        /// Subclasses supply the experiment and analysis types, the tuning numbers and the four
        /// outcome hooks; this class owns routing, station use, animation and the outcome roll.
        /// </summary>
        public abstract class ScienceExperiment<TObject> : Interaction<Sim, TObject> where TObject : GameObject
        {
            public abstract class Definition<TInteraction> : InteractionDefinition<Sim, TObject, TInteraction> where TInteraction : InteractionInstance, new()
            {
                protected abstract bool IsTargetValid(Sim a, TObject target, ref GreyedOutTooltipCallback greyedOutTooltipCallback);

                protected abstract bool IsProperScienceSkillLevel(Sim a);

                /// <summary>
                /// Checks run in order: skill level, then the subclass target check (which may set
                /// its own tooltip), then the stations on the actor's current lot. A lot with no
                /// station gets the "NoStationOnLot" tooltip; a lot whose stations are all broken
                /// gets the IsBroken tooltip.
                /// </summary>
                protected override bool Test(Sim a, TObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!IsProperScienceSkillLevel(a) || !IsTargetValid(a, target, ref greyedOutTooltipCallback))
                    {
                        return false;
                    }
                    // Every station is counted, broken or not, only to tell "none at all" apart
                    // from "all broken".
                    IResearchStation[] researchStations = Queries.GetObjects<IResearchStation>(a.LotCurrent);
                    List<IResearchStation> list = a.LotCurrent.GetObjects<IResearchStation>(delegate(IResearchStation p)
                    {
                        return !((IGameObject)p).Repairable.Broken;
                    });
                    if (researchStations.Length < 1)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(ScienceExperiment<TObject>.LocalizeString(a.IsFemale, "NoStationOnLot"));
                        return false;
                    }
                    if (list.Count < 1)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, "Gameplay/Objects/HobbiesSkills/ScienceResearchStation:IsBroken", new object[0]));
                        return false;
                    }
                    return true;
                }
            }

            private const string sLocalizationKey = "Gameplay/Objects/HobbiesSkills/ScienceResearchStation";

            /// <summary>
            /// Object shown on the tray. It is the Target by default, but SetupSlottableObject may
            /// swap in another object; a swapped-in object is destroyed when the tray is emptied or
            /// at Cleanup.
            /// </summary>
            protected GameObject mSlottableObject;

            /// <summary>
            /// When set, this object is returned to the actor's inventory rather than destroyed
            /// when the tray is emptied.
            /// </summary>
            protected GameObject mReplacementObject;

            /// <summary>
            /// May be preset through ResearchStation; if still null, RunFromInventory picks one.
            /// </summary>
            protected IResearchStation mResearchStation;

            /// <summary>
            /// Hash of the station's pathing footprint, enabled while the experiment runs and
            /// disabled again in Cleanup.
            /// </summary>
            private static uint kScienceStationFootprintHash = ResourceUtils.HashString32("scienceStation_ftp_pathingToggleShape");

            public abstract ExperimentType Type
            {
                get;
            }

            public abstract ScienceSkill.AnalysisType ObjectType
            {
                get;
            }

            protected abstract float ScienceSkillGain
            {
                get;
            }

            protected abstract float ExperimentLoopDuration
            {
                get;
            }

            /// <summary>
            /// Base probability used by DetermineOutcome, raised by SuccessIncreasePerLevel for
            /// each science skill level.
            /// </summary>
            protected abstract float SuccessChance
            {
                get;
            }

            /// <summary>
            /// Rolled separately from success, so it upgrades a success to an epic success or a
            /// failure to an epic failure.
            /// </summary>
            protected abstract float EpicChance
            {
                get;
            }

            protected abstract float SuccessIncreasePerLevel
            {
                get;
            }

            public IResearchStation ResearchStation
            {
                get
                {
                    return mResearchStation;
                }
                set
                {
                    mResearchStation = value;
                }
            }

            /// <summary>
            /// The four outcome state names are overridable animation states in the
            /// "ScienceStation" state machine, played right after the matching hook.
            /// </summary>
            protected virtual string SuccessStateName
            {
                get
                {
                    return "ExperimentSuccess";
                }
            }

            protected virtual string EpicSuccessStateName
            {
                get
                {
                    return "ExperimentRareEpicSucces";
                }
            }

            protected virtual string FailureStateName
            {
                get
                {
                    return "ExperimentFailure";
                }
            }

            protected virtual string EpicFailureStateName
            {
                get
                {
                    return "ExperimentRareEpicFail";
                }
            }

            /// <summary>
            /// These helpers build the same key as GetLocalizationKey, prefixing the entry name
            /// with the station's localization path.
            /// </summary>
            protected static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString("Gameplay/Objects/HobbiesSkills/ScienceResearchStation:" + name, parameters);
            }

            protected static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, "Gameplay/Objects/HobbiesSkills/ScienceResearchStation:" + name, parameters);
            }

            protected static string GetLocalizationKey(string name)
            {
                return "Gameplay/Objects/HobbiesSkills/ScienceResearchStation:" + name;
            }

            /// <summary>
            /// DetermineOutcome calls exactly one of these four hooks per run, each before its
            /// matching animation state.
            /// </summary>
            protected abstract void OnEpicSuccess();

            protected abstract void OnEpicFailure();

            protected abstract void OnSuccess();

            protected abstract void OnFailure();

            /// <summary>
            /// Starting in the world needs the target within 0.7 and not in use. After the swipe
            /// the target fades out and goes to inventory. If the inventory refuses it, the target
            /// is made opaque again and the run ends as FailedToStart.
            /// </summary>
            protected override bool Run()
            {
                if (!Actor.RouteToObjectRadiusAndCheckInUse(Target, 0.7f))
                {
                    return false;
                }
                Actor.PlaySoloAnimation("a2o_object_genericSwipe_x", true);
                Target.FadeOut(true);
                bool flag = Actor.Inventory.TryToAdd(Target);
                if (!flag)
                {
                    Target.SetOpacity(1f, 0f);
                    Actor.AddExitReason(ExitReason.FailedToStart);
                    return false;
                }
                // Any ObjectStateChanged exit reason raised up to this point is cleared before the
                // experiment proper begins.
                Actor.RemoveExitReason(ExitReason.ObjectStateChanged);
                return RunFromInventory();
            }

            /// <summary>
            /// Also the direct entry when the object is already in inventory, so it finds a station
            /// itself when none was preset. With no station, or only broken ones, it ends as
            /// FailedToStart before StandardEntry.
            /// </summary>
            protected override bool RunFromInventory()
            {
                if (mResearchStation == null)
                {
                    IResearchStation[] researchStations = Queries.GetObjects<IResearchStation>(Actor.LotCurrent);
                    List<IResearchStation> list = Actor.LotCurrent.GetObjects<IResearchStation>(delegate(IResearchStation p)
                    {
                        return !((IGameObject)p).Repairable.Broken;
                    });
                    if (researchStations.Length < 1)
                    {
                        Actor.AddExitReason(ExitReason.FailedToStart);
                        return false;
                    }
                    if (list.Count < 1)
                    {
                        Actor.AddExitReason(ExitReason.FailedToStart);
                        return false;
                    }
                    // The first unbroken station on the lot is taken.
                    mResearchStation = list[0];
                }
                // A routing failure returns before StandardEntry, so Cleanup will not try to reset
                // the tray.
                if (!Actor.RouteToSlotAndCheckInUse(mResearchStation as IGameObject, Slot.RoutingSlot_5))
                {
                    return false;
                }
                GameObject gameObject2 = mResearchStation as GameObject;
                if (gameObject2 != null)
                {
                    gameObject2.EnableFootprint(kScienceStationFootprintHash);
                }
                StandardEntry();
                ((IGameObject)mResearchStation).AddToUseList(Actor);
                BeginCommodityUpdates();
                // The AntiTV buff is added paused for Sims with that trait; Cleanup unpauses it
                // whether or not it was added.
                if (Actor.TraitManager.HasElement(TraitNames.AntiTV))
                {
                    Actor.BuffManager.AddElementPaused(BuffNames.AntiTV, Origin.FromScienceEquipment);
                }
                EnterStateMachine("ScienceStation", "EnterScienceStation", "x");
                // Animation events drive the tray and lasers: 101 places the object, 102 takes it
                // off, 111 starts the lasers and 222 stops them. The station actor and
                // mSlottableObject are set before PerformExperiment plays because these handlers
                // rely on both.
                AddOneShotScriptEventHandler(101u, OnPlaceTargetOnTray);
                AddOneShotScriptEventHandler(102u, OnRemoveTargetOnTray);
                AddOneShotScriptEventHandler(111u, OnStartStationLaser);
                AddOneShotScriptEventHandler(222u, OnStopStationLaser);
                SetActor("researchStation", mResearchStation);
                SetupSlottableObject();
                AnimateSim("PerformExperiment");
                Actor.Inventory.TryToRemove(Target);
                // DoLoop's result decides whether a real outcome is rolled; a false result always
                // takes the plain failure path.
                bool flag = DoLoop(ExitReason.Default, LoopDel, mCurrentStateMachine);
                EndCommodityUpdates(flag);
                ScienceSkill scienceSkill = Actor.SkillManager.GetElement(SkillNames.Science) as ScienceSkill;
                DetermineOutcome(flag, scienceSkill.SkillLevel);
                // Sent for every outcome, including failures.
                EventTracker.SendEvent(new GuidEvent<ExperimentType>(EventTypeId.kPerformedExperiment, Actor, Type));
                EndCommodityUpdates(flag);
                ((IGameObject)mResearchStation).RemoveFromUseList(Actor);
                StandardExit();
                return flag;
            }

            /// <summary>
            /// A finished loop rolls success with SuccessChance + SuccessIncreasePerLevel × level
            /// and rolls EpicChance separately. With 0.3, 0.05 and level 4 the success chance is
            /// 0.5. Science skill points are granted for any finished loop, whatever the roll; an
            /// unfinished loop gives a plain failure with no points.
            /// </summary>
            private void DetermineOutcome(bool succeeded, int skillLevel)
            {
                ScienceSkill scienceSkill = Actor.SkillManager.GetElement(SkillNames.Science) as ScienceSkill;
                if (succeeded)
                {
                    bool flag = RandomUtil.RandomChance01(SuccessChance + SuccessIncreasePerLevel * (float)skillLevel);
                    bool flag2 = RandomUtil.RandomChance01(EpicChance);
                    if (flag)
                    {
                        if (flag2)
                        {
                            OnEpicSuccess();
                            AnimateSim(EpicSuccessStateName);
                        }
                        else
                        {
                            OnSuccess();
                            AnimateSim(SuccessStateName);
                        }
                        // Only successes, epic or plain, count toward the experimentalist award.
                        scienceSkill.NumExperimentsCompleted++;
                        // Awarded once: when the count reaches the threshold the Sim gets the
                        // cash, the plaque goes into the household's shared inventory when all
                        // those objects exist, and a notification is shown. PlaqueAwarded is set
                        // even if the plaque could not be created or stored.
                        if (scienceSkill.NumExperimentsCompleted >= ScienceSkill.kNumExperimentsForExperiencedExperimentalist && !scienceSkill.PlaqueAwarded)
                        {
                            Actor.ModifyFunds(ScienceSkill.kCashForExperiencedExperimentalist);
                            IGameObject gameObject = GlobalFunctions.CreateObjectOutOfWorld("sculptureWallRewardExperimentalist", ProductVersion.EP6);
                            if (gameObject != null && Actor.Household != null && Actor.Household.SharedFamilyInventory != null && Actor.Household.SharedFamilyInventory.Inventory != null)
                            {
                                Actor.Household.SharedFamilyInventory.Inventory.TryToAdd(gameObject);
                            }
                            Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "InternationalScienceAchievementAward", Actor, ScienceSkill.kCashForExperiencedExperimentalist), StyledNotification.NotificationStyle.kSimTalking, Actor.ObjectId);
                            scienceSkill.PlaqueAwarded = true;
                        }
                    }
                    else if (flag2)
                    {
                        OnEpicFailure();
                        AnimateSim(EpicFailureStateName);
                        // Epic failures are also counted on the skill.
                        scienceSkill.AddEpicFail();
                    }
                    else
                    {
                        OnFailure();
                        AnimateSim(FailureStateName);
                    }
                    Actor.SkillManager.AddSkillPoints(SkillNames.Science, ScienceSkillGain);
                }
                else
                {
                    OnFailure();
                    AnimateSim(FailureStateName);
                }
            }

            /// <summary>
            /// Called on each loop tick. Once mLifeTime exceeds ExperimentLoopDuration (e.g. 30
            /// against a duration of 25) the Finished exit reason ends the loop.
            /// </summary>
            private void LoopDel(StateMachineClient smc, LoopData loopData)
            {
                if (loopData.mLifeTime > ExperimentLoopDuration)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }
            }

            /// <summary>
            /// Runs however the interaction ended. The tray is reset only if StandardEntry ran, and
            /// a swapped-in tray object is destroyed. Lasers, the footprint and the use-list entry
            /// on the station are released.
            /// </summary>
            public override void Cleanup()
            {
                if (StandardEntryCalled)
                {
                    OnRemoveTargetOnTray(null, null);
                }
                Actor.BuffManager.UnpauseBuff(BuffNames.AntiTV);
                if (mSlottableObject != null && (object)mSlottableObject != Target)
                {
                    mSlottableObject.Destroy();
                }
                if (mResearchStation != null)
                {
                    mResearchStation.CleanUpStationLasers();
                    GameObject gameObject = mResearchStation as GameObject;
                    if (gameObject != null)
                    {
                        gameObject.DisableFootprint(kScienceStationFootprintHash);
                    }
                    if (((IGameObject)mResearchStation).InUse)
                    {
                        ((IGameObject)mResearchStation).RemoveFromUseList(Actor);
                    }
                }
                base.Cleanup();
            }

            public virtual void OnStartStationLaser(StateMachineClient sender, IEvent evt)
            {
                // Lasers are chosen by this experiment's ObjectType.
                mResearchStation.StartStationLasers(ObjectType);
            }

            public virtual void OnStopStationLaser(StateMachineClient sender, IEvent evt)
            {
                mResearchStation.CleanUpStationLasers();
            }

            public virtual void OnPlaceTargetOnTray(StateMachineClient sender, IEvent evt)
            {
                // Shows the tray object on the station's tray slot.
                mSlottableObject.ParentToSlot(mResearchStation as IGameObject, Slot.ScienceStationTrayPoint);
            }

            /// <summary>
            /// Override to show a different object on the tray; anything other than Target set here
            /// is destroyed later.
            /// </summary>
            public virtual void SetupSlottableObject()
            {
                mSlottableObject = Target as GameObject;
            }

            /// <summary>
            /// Can run twice, from event 102 and again from Cleanup, so each step guards itself. A
            /// swapped-in object is destroyed and nulled, and the Target and replacement are made
            /// visible, unparented and added to inventory only if not already there.
            /// </summary>
            public virtual void OnRemoveTargetOnTray(StateMachineClient sender, IEvent evt)
            {
                if ((mSlottableObject != null && (object)mSlottableObject != Target) && (object)mSlottableObject != mReplacementObject)
                {
                    mSlottableObject.SetOpacity(1f, 0f);
                    mSlottableObject.UnParent();
                    mSlottableObject.Destroy();
                    mSlottableObject = null;
                }
                if (Target != null && !Target.HasBeenDestroyed)
                {
                    Target.SetOpacity(1f, 0f);
                    Target.UnParent();
                    if (!Actor.Inventory.Contains(Target))
                    {
                        Actor.Inventory.TryToAdd(Target);
                    }
                }
                if (mReplacementObject != null)
                {
                    mReplacementObject.SetOpacity(1f, 0f);
                    mReplacementObject.UnParent();
                    if (!Actor.Inventory.Contains(mReplacementObject))
                    {
                        Actor.Inventory.TryToAdd(mReplacementObject);
                        // The Sim is taken off the replacement's use list only when it was just
                        // added back to inventory.
                        mReplacementObject.RemoveFromUseList(Actor);
                    }
                }
            }
        }
        #endregion

        public enum BuildBuyRestrictionMode
        {
            RestrictNone,
            RestrictAll,
            RestrictShowStage
        }
        public interface IDoNotDuplicateOnClone
        {
        }

        /// <summary>
        /// Single-bit flags filling all 16 bits of the ushort; IsPersisted uses the top bit.
        /// </summary>
        [Flags]
        public enum FlagField : ushort
        {
            WasHarvested = (1 << 0),
            Charred = (1 << 1),
            InWorld = (1 << 2),
            IsUsed = (1 << 3),
            InInventory = (1 << 4),
            Smashed = (1 << 5),
            OwnedBySpawner = (1 << 6),
            IsStolen = (1 << 7),
            MovingToOtherLot = (1 << 8),
            HiddenFlagsFootprint = (1 << 9),
            HiddenFlagsModel = (1 << 10),
            DoesNotStack = (1 << 11),
            Scratched = (1 << 12),
            HiddenFlagsDarkLot = (1 << 13),
            JustPurchased = (1 << 14),
            IsPersisted = (1 << 15),
            // No in-world or inventory bit: an object loaded with only the defaults is not at home.
            DefaultNotAtHome = 0
        }
		/// <summary>
		/// Links a one-shot function handle to the object it came from and the condition under
		/// which it is disposed.
		/// </summary>
		private struct OneShotFunctionData
		{
			public ObjectGuid sourceObjectID;
			public ObjectGuid oneShotFunctionHandle;
			public GameObject.OneShotFunctionDisposeFlag disposeFlags;
		}
		/// <summary>
		/// Sequential values 0 and 1 rather than bit flags, despite the uint base.
		/// </summary>
		public enum OneShotFunctionDisposeFlag : uint
		{
			OnDispose,
			OnReset
		}
		public delegate void ObjectDisposedEvent(GameObject objectToDispose);
		public delegate void FootprintChangedDelegate(IGameObject obj, uint footprintNameHash, bool enabled);
		public delegate bool GetObjectForCommonInteractionAdditionalTest(GameObject obj);
	}
}
