/*
 * Base class for world objects that Sims travel to and enter; subclasses decide how to route to
 * the shell and inside it, and the base class supplies the interactions, visibility handling,
 * hand-tool hooks and map tags. OnStartup adds an adventure component and the three visit and
 * enter interactions, reapplies the stored visibility and subscribes to the camera map-view
 * callback, which Dispose removes again. Visibility is recorded in mIsVisible, while build/buy
 * mode, map view and the debug toggle change opacity through SetVisibilityInternal or
 * SetVisibilityForBuildMode. The visit interactions use RouteToShell, which runs the route built
 * by the subclass's GetRouteToShell, and send a visited-shell event only when that route succeeds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI.Controller;
using Sims3.UI.ObjectPicker;
using Sims3.Gameplay;
using ResourceKey=Sims3.SimIFace.ResourceKey;
using ThumbnailKey=Sims3.SimIFace.ThumbnailKey;

namespace Sims3.Gameplay.Abstracts
{
    public abstract class Shell : GameObject, IBuildBuyListener, IDoNotGetFogged, ISupportMapTags, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
    {
        #region Attributes
        /// <summary>
        /// Prefix for every string LocalizeString looks up; the requested name is appended after a
        /// colon, so "EnterShell" becomes "Gameplay/Abstracts/Shells:EnterShell".
        /// </summary>
        const string kLocalizationKey = "Gameplay/Abstracts/Shells";

        /// <summary>
        /// Subclass hooks: CanRouteInsideShell gates the enter interaction, GetRouteToShell builds
        /// the planned route that both RouteToShell overloads run, and RouteInsideShell does the
        /// actual entry once the fear check has passed.
        /// </summary>
        public abstract bool CanRouteInsideShell();
        public abstract Route GetRouteToShell(Sim actor);
        public abstract bool RouteInsideShell(Sim actor);

        /// <summary>
        /// Opacity applied by SetVisibilityForBuildMode, both on entering build/buy mode and when
        /// the shell is placed while in a build/buy-like state.
        /// </summary>
        [Tunable, TunableComment("Range:  0.0 - 1.0  " +
            "Description:  The opacity of shells while in build/buy mode")]
        static float kBuildBuyModeOpacity = 0.2f;

        /// <summary>
        /// Visibility chosen through SetVisibility; map view and build mode change only the opacity
        /// and leave this flag alone, so it can be reapplied when they end.
        /// </summary>
        bool mIsVisible;

        public bool IsVisible
        {
            get { return mIsVisible; }
        }

        // can be overridden by actual class
        public virtual ResourceKey MapTagIconKey
        {
            // Icon shown for the shell's map tag unless a subclass returns another key.
            get { return ResourceKey.CreatePNGKey("hud_icon_shell_r2", 0); }
        }
        #endregion
        
        #region Create
        /// <summary>
        /// Empty by default; it runs after the debug reset has destroyed the contained objects and
        /// when the hand tool picks the shell up with Store or DoNotStore, so subclasses refill
        /// their slots here.
        /// </summary>
        protected virtual void AddContainedObjects()
        {
        }
        #endregion

        #region Overrides
        protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
        {
            debugInteractions.Add(ResetContainedObjects.Singleton);
            debugInteractions.Add(ToggleVisibility.Singleton);
            base.AddDebugInteractions(debugInteractions);
        }

        public override void Destroy()
        {
            base.Destroy();
        }

        public override void Dispose()
        {
            // Removes the handler added in OnStartup so the static camera callback no longer holds
            // a reference to this disposed shell.
            CameraController.OnCameraMapViewEnabledCallback -= OnEnterOrExitMapView;
            base.Dispose();
        }

        public override void OnCreation()
        {
            // New shells start visible; OnStartup then applies the flag through SetVisibility.
            this.mIsVisible = true;
        }

        public override void OnStartup()
        {
            AddComponent<AdventureComponent>();

            AddInteraction(EnterShell.Singleton);
            AddInteraction(VisitShell.Singleton);
            AddInteraction(VisitShellWith.Singleton);

            // Makes the opacity match the stored flag at startup, so a shell hidden with the debug
            // toggle comes up at opacity 0 rather than fully drawn.
            SetVisibility(this.mIsVisible);

            CameraController.OnCameraMapViewEnabledCallback += OnEnterOrExitMapView;
        }

        // localization
        static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(kLocalizationKey + ":" + name, parameters);
        }
        #endregion

        #region Interactions
        /// <summary>
        /// Enters the shell when the subclass allows it; a Sim with the Fear buff instead gets a
        /// refusal notification if selectable, plays a refuse animation and the interaction fails
        /// without routing.
        /// </summary>
        sealed class EnterShell : Interaction<Sim, Shell>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            sealed class Definition : InteractionDefinition<Sim, Shell, EnterShell>, IAllowedOnClosedVenues
            {
                protected override string GetInteractionName(Sim actor, Shell target, InteractionObjectPair iop)
                {
                    return Shell.LocalizeString("EnterShell", target.LotCurrent.Name);
                }

                protected override bool Test(Sim a, Shell target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return target.CanRouteInsideShell();
                }
            }

            protected override bool Run()
            {
                if (Actor.BuffManager.HasElement(BuffNames.Fear))
                {
                    Actor.ShowTNSIfSelectable(Localization.LocalizeString(Actor.IsFemale, "Gameplay/Objects/Door:FearRefuseTNS", Actor), StyledNotification.NotificationStyle.kGameMessageNegative, ObjectGuid.InvalidObjectGuid, Actor.ObjectId);
                    Actor.PlaySoloAnimation("a_fearModdlet_refuse_x", true);
                    return false;
                }
                return Target.RouteInsideShell(Actor);
            }
        }
        /// <summary>
        /// Routes the Sim to the shell and sends kVisitedShell only when the route succeeds.
        /// </summary>
        public class VisitShell : Interaction<Sim, Shell>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            sealed class Definition : InteractionDefinition<Sim, Shell, VisitShell>, IAllowedOnClosedVenues
            {
                protected override string GetInteractionName(Sim actor, Shell target, InteractionObjectPair iop)
                {
                    return Shell.LocalizeString("VisitShell", target.LotCurrent.Name);
                }

                protected override bool Test(Sim a, Shell target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    Lot lot = target.LotCurrent;
                    // Community lots must also pass the shared venue visit tests, which can set
                    // the greyed-out tooltip; with a null or non-community lot only CanVisitShell
                    // decides.
                    if (lot != null && lot.IsCommunityLot && !VisitCommunityLot.SharedVisitVenueTests(a, lot, ref greyedOutTooltipCallback))
                    {
                        return false;
                    }
                    return target.CanVisitShell(a);
                }
            }
            public override ThumbnailKey GetIconKey()
            {
                Lot lot = Target.LotCurrent;
                // A BuildableShell with a lot shows a large thumbnail of that lot; any other
                // shell, or one with no lot, shows the medium go-here icon.
                if ((Target is BuildableShell) && (lot != null))
                {
                    ThumbnailKey thumbnailKey = lot.GetThumbnailKey();
                    thumbnailKey.mSize = ThumbnailSize.Large;
                    return thumbnailKey;
                }
                return new ThumbnailKey(ResourceKey.CreatePNGKey("hud_interactions_gohere", 0), ThumbnailSize.Medium);
            }

            protected override bool Run()
            {
                if (Target.RouteToShell(Actor))
                {
                    EventTracker.SendEvent(EventTypeId.kVisitedShell, Actor, Target);
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Visit variant that brings followers, taken either from the actor's grouping situation or
        /// from Sims chosen in the pie-menu picker, routes them together and starts a grouping
        /// situation when the family has none.
        /// </summary>
        protected sealed class VisitShellWith : Interaction<Sim, Shell>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            public override ThumbnailKey GetIconKey()
            {
                return new ThumbnailKey(ResourceKey.CreatePNGKey("hud_interactions_gohere", 0), ThumbnailSize.Medium);
            }

            sealed class Definition : InteractionDefinition<Sim, Shell, VisitShellWith>, IAllowedOnClosedVenues
            {
                protected override string GetInteractionName(Sim actor, Shell target, InteractionObjectPair iop)
                {
                    bool hasDateSituation;
                    // Sims in a group or date get the grouping-situation text, using the date
                    // wording when a date situation is reported; anyone else gets the shell's own
                    // text.
                    if (actor.IsInGroupOrDateSituation(out hasDateSituation))
                    {
                        if (hasDateSituation)
                            return GroupingSituation.LocalizeString(actor.IsFemale, "VisitNameLotWithDate", target.LotCurrent.Name);
                        return GroupingSituation.LocalizeString(actor.IsFemale, "VisitNameLotWith", target.LotCurrent.Name);
                    }
                    return Shell.LocalizeString("VisitShellWith", target.LotCurrent.Name);
                }

                protected override bool Test(Sim a, Shell target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    Lot lot = target.LotCurrent;
                    if (lot != null && lot.IsCommunityLot && !VisitCommunityLot.SharedVisitVenueTests(a, lot, ref greyedOutTooltipCallback))
                    {
                        return false;
                    }
                    // Offered only when the shell can be visited and the actor already has a group
                    // to bring or at least one valid follower to pick.
                    return target.CanVisitShell(a) &&
                        (a.IsInGroupingSituation() || Terrain.GoHereWith.GetValidFollowers(a).Count > 0);
                }

				public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
				{
					Sim a = parameters.Actor as Sim;					
					// A Sim outside a grouping situation picks followers from the valid follower
					// list; a Sim already in one gets no picker, because
					// GetFollowersFromSelectedObjects then takes the group's participants instead.
					if (!a.IsInGroupingSituation())
					{
						NumSelectableRows = -1;
						PopulateSimPicker(ref parameters, out listObjs, out headers, Terrain.GoHereWith.GetValidFollowers(parameters.Actor), false);
					}
					else
					{
						listObjs = null;
						headers = null;
						NumSelectableRows = 0;
					}
				}
            }

            public List<Sim> GetFollowersFromSelectedObjects(Sim s, List<object> selectedObjects)
            {
                // A grouping situation takes priority over the picker: its participants minus the
                // actor become the followers. Otherwise each selected object is cast to Sim, so
                // any entry that isn't a Sim becomes null in the list.
                GroupingSituation situationOfType = s.GetSituationOfType<GroupingSituation>();
                if (situationOfType != null)
                {
                    List<Sim> list = new List<Sim>(situationOfType.Participants);
                    list.Remove(s);
                    return list;
                }
                return selectedObjects.ConvertAll<Sim>(delegate(object o) {
                    return o as Sim;
                });
            }

            protected override bool Run()
            {
                List<Sim> followers = GetFollowersFromSelectedObjects(Actor,SelectedObjects);
                // On success kVisitedShell is sent for the actor and then for each follower, so
                // three followers give four events; a failed route sends none and starts no group.
                if (Target.RouteToShell(base.Actor,followers))
                {

                    EventTracker.SendEvent(EventTypeId.kVisitedShell, Actor, Target);
                    foreach (Sim follower in followers)
                    {
                        EventTracker.SendEvent(EventTypeId.kVisitedShell, follower, Target);
                    }
                    // Followers are only formed into a new grouping situation when the actor's
                    // family doesn't already have one.
                    if (!GroupingSituation.DoesGroupingSituationExistForFamily(Actor))
                    {
                        GroupingSituation.StartGroupingSitatuationWithFollowers(Actor, followers);
                    }
                    return true;
                }
                return false;
            }
        }

        #region Debug
        /// <summary>
        /// Debug action that flips the stored visibility through SetVisibility, so the change also
        /// survives leaving build/buy mode.
        /// </summary>
        sealed class ToggleVisibility : ImmediateInteraction<IActor, Shell>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            sealed class Definition : ActorlessInteractionDefinition<IActor, Shell, ToggleVisibility>
            {
                protected override string GetInteractionName(IActor a, Shell target, InteractionObjectPair interaction)
                {
                    return "Toggle Visibility";
                }

                protected override bool Test(IActor a, Shell target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                // Reads IsVisible, the stored flag, rather than the current opacity, so toggling
                // during map view still inverts the chosen state.
                Target.SetVisibility(!Target.IsVisible);
                return true;
            }
        }

        /// <summary>
        /// Debug action that destroys whatever sits in each containment slot and then calls
        /// AddContainedObjects; the destroy pass comes first so the refill finds the slots empty.
        /// </summary>
        sealed class ResetContainedObjects : ImmediateInteraction<IActor, Shell>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            sealed class Definition : ActorlessInteractionDefinition<IActor, Shell, ResetContainedObjects>
            {
                protected override string GetInteractionName(IActor a, Shell target, InteractionObjectPair interaction)
                {
                    return "Debug: Reset Contained Objects";
                }

                protected override bool Test(IActor a, Shell target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                foreach (Slot slot in Target.GetContainmentSlots())
                {
                    IGameObject go = Target.GetContainedObject(slot);
                    if (go != null)
                    {
                        go.Destroy();
                    }
                }
                Target.AddContainedObjects();
                return true;
            }
        }

        #endregion
        #endregion

        #region IBuildBuyListener Members

        public void OnEnterBuildBuyMode()
        {
            // Dims the shell without touching mIsVisible, so exiting can restore the chosen state.
            SetVisibilityForBuildMode();
        }

        public void OnExitBuildBuyMode()
        {
            // Reapplies the stored flag, e.g. a hidden shell goes back to opacity 0 after
            // build/buy rather than staying at the dimmed build value.
            SetVisibility(this.mIsVisible);
        }

        #endregion

        #region Visibility

        protected virtual void OnEnterOrExitMapView(bool isEnter)
        {
            // Inside build/buy-like states the build-mode opacity is left as is. Otherwise
            // entering map view forces the shell opaque and exiting restores the flag: a hidden
            // shell goes to opacity 1 on entry and back to 0 on exit.
            if (!GameStates.IsBuildBuyLikeState)
            {
                SetVisibilityInternal(isEnter || this.mIsVisible);
            }
        }

        public void SetVisibility(bool visible)
        {
            // Applies the opacity before recording the flag; callers that want only a temporary
            // change, such as map view, call SetVisibilityInternal directly.
            SetVisibilityInternal(visible);
            this.mIsVisible = visible;
        }

        protected virtual void SetVisibilityInternal(bool visible)
        {
            // Visible maps to full opacity and hidden to zero, both passing 1 as the second
            // argument, where build mode passes 0.
            if (visible)
            {
                SetOpacity(1f, 1f);
            }
            else
            {
                SetOpacity(0f, 1f);
            }
        }

        protected virtual void SetVisibilityForBuildMode()
        {
            SetOpacity(kBuildBuyModeOpacity, 0f);
        }

        protected virtual void SetDarkLotRendering(bool isVisible)
        {
        }

        #endregion

        #region HandTool Methods

        public override void OnHandToolDeleted()
        {
            // Deleting the shell with the hand tool destroys each object returned for its
            // containment slots.
            List<IGameObject> containmentSlots = GetContainedObjectList<IGameObject>(GetContainmentSlots());
            foreach (IGameObject obj2 in containmentSlots)
            {
                obj2.Destroy();
            }
        }

        public override void OnHandToolPickup(ePickupTypeHandTool pickupType)
        {
            // Both pickup types listed here refill the contained objects; any other pickup type
            // changes nothing.
            if ((pickupType == ePickupTypeHandTool.DoNotStore) || (pickupType == ePickupTypeHandTool.Store))
            {
                AddContainedObjects();
            }
        }

        public override void OnHandToolPlacement()
        {
            // A shell placed while in a build/buy-like state gets the dimmed build opacity
            // straight away.
            if (GameStates.IsBuildBuyLikeState)
            {
                SetVisibilityForBuildMode();
            }
        }
        #endregion

        public virtual bool RouteToShell(Sim actor)
        {
            // Returns DoRoute's result for the route the subclass planned, so the visit fails if
            // that route can't be completed.
            return actor.DoRoute(GetRouteToShell(actor));
        }

        public virtual bool RouteToShell(Sim actor, List<Sim> followers)
        {
            return actor.DoRouteWithFollowers(GetRouteToShell(actor), followers);
        }

        public virtual bool CanVisitShell(Sim actor)
        {
            // A Sim already on the shell's lot fails this test; Sims on any other lot, or with no
            // current lot, pass unless a subclass adds more.
            return (actor.LotCurrent != LotCurrent);
        }

        public MapTag CreateMapTag(Sim simOwner)
        {
            // Can't have a map-tag for shells that sit on the home lot
            if ((LotCurrent.IsCommunityLot) || !(this is BuildableShell))
            {
                return new ShellMapTag(this, simOwner);
            }
            return null;
        }

    }
}
