/*
 * Marks one room of a lot as an explorable tomb room and stores that room's settings in a
 * TombRoomInfo that it owns and keeps linked back to itself. The marker shows as a builder object
 * in build and buy modes and is fully hidden otherwise. Outside those modes it also registers an
 * explorable room-marker seed with the world, and hand-tool moves and deletes keep that seed in
 * step. Its settings travel through content export/import, world-builder data and saved games.
 * Nested immediate interactions let a builder edit fog, tomb type and final-room status, reset
 * visited state and show conflicting markers.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.WorldBuilderUtil;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using System;
using System.Collections.Generic;

namespace Sims3.Gameplay.Objects
{
  public class TombRoomMarker : GameObject, IBuildBuyListener, IHasWorldBuilderData, ICanHasTombObjectComponent
  {
    /// <summary>
    /// Public and mutable. LoadWorldBuilderData passes it by ref, so the instance can be replaced.
    /// That is why SetOwner is called again after each load path.
    /// </summary>
    public TombRoomInfo TombRoomInfo = new TombRoomInfo();
    protected const string kWorldBuilderSystemName = "TombRoomMarker";
    private const string sLocalizationKey = "Gameplay/Objects/TombRoomMarker";

    /// <summary>
    /// Prefixes the name with this class's string table key and a colon. For example,
    /// "AlreadySelectedTooltip" becomes "Gameplay/Objects/TombRoomMarker:AlreadySelectedTooltip".
    /// The nested interaction classes call this for their shared strings.
    /// </summary>
    private static string LocalizeString(string name, params object[] parameters)
    {
      return Localization.LocalizeString("Gameplay/Objects/TombRoomMarker:" + name, parameters);
    }

    public TombRoomMarker()
    {
      // Links the info to this marker as soon as it is built, before any creation or load callback
      // runs.
      this.TombRoomInfo.SetOwner(this);
    }

    public override void OnCreation()
    {
      base.OnCreation();
      // Relinks after engine creation, so an info object set up between construction and creation
      // still points at this marker.
      this.TombRoomInfo.SetOwner(this);
    }

    public override void OnStartup()
    {
      base.OnStartup();
      // The seed call passes ObjectId to the world, so flags and seed are only applied once the
      // object has a valid id.
      if (Sims3.SimIFace.Objects.IsValid(this.ObjectId))
        this.SetFlagsAndSeed();
      // Added on every startup with an empty argument array.
      this.AddComponent<AdventureComponent>((object[]) new ObjectComponent[0]);
    }

    /// <summary>
    /// In build or buy, the marker gets only the photo-builder hidden flag and no seed is set. In
    /// any other state it is hidden with every flag and its room is seeded as explorable.
    /// Subclasses can override this to change visibility or seeding.
    /// </summary>
    protected virtual void SetFlagsAndSeed()
    {
      if (GameStates.IsBuildBuyLikeState)
      {
        this.SetHiddenFlags(HiddenFlags.ExplorableEntryPhotoBuilderObject);
        return;
      }
      this.SetHiddenFlags(HiddenFlags.All);
      World.SetRoomMarkerSeed(this.ObjectId, RoomMarkerTypes.kRoomMarker_Explorable);
    }

    protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
    {
      base.AddDebugInteractions(debugInteractions);
      // Debug menus get only the fog toggle. Build/buy menus also get the reset, conflict, tomb
      // type and final room options.
      debugInteractions.Add(TombRoomMarker.ToggleFog.Singleton);
    }

    protected override void AddBuildBuyInteractions(List<InteractionDefinition> buildBuyInteractions)
    {
      base.AddBuildBuyInteractions(buildBuyInteractions);
      buildBuyInteractions.Add(TombRoomMarker.ToggleFog.Singleton);
      buildBuyInteractions.Add(TombRoomMarker.ResetFogForCurrentHousehold.Singleton);
      buildBuyInteractions.Add(TombRoomMarker.ShowConflictingMarkers.Singleton);
      buildBuyInteractions.Add(TombRoomMarker.SetTombType.Singleton);
      buildBuyInteractions.Add(TombRoomMarker.SetAsFinalRoom.Singleton);
    }

    public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
    {
      // The room info is written before the base object data. ImportContent reads it back in the
      // same order.
      this.TombRoomInfo.ExportContent(resKeyTable, objIdTable, writer);
      return base.ExportContent(resKeyTable, objIdTable, writer);
    }

    public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
    {
      // After reading, the owner link and the hidden flags and seed are reapplied. Unlike
      // OnStartup, this does not check that ObjectId is valid first.
      this.TombRoomInfo.ImportContent(resKeyTable, objIdTable, reader);
      this.TombRoomInfo.SetOwner(this);
      this.SetFlagsAndSeed();
      return base.ImportContent(resKeyTable, objIdTable, reader);
    }

    public virtual void SaveWorldBuilderData()
    {
      // Stored under the system name "TombRoomMarker" (the same text as kWorldBuilderSystemName),
      // keyed by this object's id, with a null default.
      WorldBuilderData.Set<TombRoomInfo>("TombRoomMarker", this.ObjectId, "TombRoomInfo", this.TombRoomInfo, (TombRoomInfo) null);
    }

    public virtual void LoadWorldBuilderData()
    {
      // The ref argument may replace the whole info instance, so the owner link is restored right
      // after.
      WorldBuilderData.Get<TombRoomInfo>("TombRoomMarker", this.ObjectId, "TombRoomInfo", ref this.TombRoomInfo);
      this.TombRoomInfo.SetOwner(this);
    }

    public void OnAddTombObjectComponent(ITombObjectComponent tombObjectComponent)
    {
      // When a tomb object component attaches, UnfogRoom becomes the callback for its UnfogRoom
      // activated behavior.
      tombObjectComponent.RegisterBehavior(ActivatedBehavior.UnfogRoom, new ActivatedBehaviorCallback(this.UnfogRoom));
    }

    public void OnEnterBuildBuyMode()
    {
      // UpdateVisualState reads the next in-world substate, so entering and exiting both pick the
      // visibility of the mode being entered.
      this.UpdateVisualState();
    }

    public void OnExitBuildBuyMode()
    {
      this.UpdateVisualState();
    }

    public bool UnfogRoom(Sim sim)
    {
      // Returns false when no sim is selected or the lot has no TombRoomManager. The short-circuit
      // keeps the manager call from running on a null manager. Otherwise the result comes from the
      // lot manager.
      return PlumbBob.SelectedActor != null && this.LotCurrent.TombRoomManager != null && this.LotCurrent.TombRoomManager.UnfogRoomContainingObject(this);
    }

    public override void OnHandToolPlacement()
    {
      // Placing the marker with the hand tool seeds its room. Pickup and deletion below clear the
      // same seed type, so a lifted or removed marker leaves no seed behind.
      World.SetRoomMarkerSeed(this.ObjectId, RoomMarkerTypes.kRoomMarker_Explorable);
    }

    public override void OnHandToolPickup(ePickupTypeHandTool pickupType)
    {
      World.ClearRoomMarkerSeed(this.ObjectId, RoomMarkerTypes.kRoomMarker_Explorable);
    }

    public override void OnHandToolDeleted()
    {
      World.ClearRoomMarkerSeed(this.ObjectId, RoomMarkerTypes.kRoomMarker_Explorable);
    }

    private void UpdateVisualState()
    {
      // Checks the substate being entered rather than the current one. Leaving build mode
      // therefore falls through to full hiding.
      if (GameStates.NextInWorldStateId == InWorldState.SubState.BuildMode || GameStates.NextInWorldStateId == InWorldState.SubState.BuyMode)
      {
        this.UpdateVisibilityForBuildBuy();
        return;
      }
      // Only visibility changes here, and the room seed is left as is.
      this.SetHiddenFlags(HiddenFlags.All);
    }

    /// <summary>
    /// Subclasses can override this hook to show themselves differently in build and buy.
    /// </summary>
    public virtual void UpdateVisibilityForBuildBuy()
    {
      this.SetHiddenFlags(HiddenFlags.ExplorableEntryPhotoBuilderObject);
    }

    public void PersistPostLoad()
    {
      // Restores the owner back-reference after a saved game loads.
      this.TombRoomInfo.SetOwner(this);
    }

    /// <summary>
    /// Resets the selected household's visited state. One registered definition turns into three
    /// menu entries, one for each scope in FogResetScope.
    /// </summary>
    private sealed class ResetFogForCurrentHousehold : ImmediateInteraction<Sim, TombRoomMarker>
    {
      private const string sLocalizationKey = "Gameplay/Objects/TombRoomMarker/ResetFogForCurrentHousehold";
      public static readonly InteractionDefinition Singleton = (InteractionDefinition) new TombRoomMarker.ResetFogForCurrentHousehold.Definition();

      private static string LocalizeString(string name, params object[] parameters)
      {
        return Localization.LocalizeString("Gameplay/Objects/TombRoomMarker/ResetFogForCurrentHousehold:" + name, parameters);
      }

      protected override bool Run()
      {
        // The scope comes from the definition instance that AddInteractions created for the chosen
        // menu entry.
        switch (((InteractionDefinition<Sim, TombRoomMarker, TombRoomMarker.ResetFogForCurrentHousehold>) this.InteractionDefinition as TombRoomMarker.ResetFogForCurrentHousehold.Definition).FogResetScope)
        {
          case TombRoomMarker.ResetFogForCurrentHousehold.FogResetScope.Room:
            // Room scope clears the visited flag for every member of the selected actor's
            // household, in this marker's room only.
            this.Target.TombRoomInfo.SetWhetherOrNotHouseholdHasBeenToThisRoom(PlumbBob.SelectedActor.SimDescription.HouseholdMembers, false);
            break;
          case TombRoomMarker.ResetFogForCurrentHousehold.FogResetScope.Lot:
            // Lot scope walks a copy of this lot's markers and clears each room's visited flag for
            // the household.
            using (List<TombRoomMarker>.Enumerator enumerator = new List<TombRoomMarker>(this.Target.LotCurrent.GetObjects<TombRoomMarker>()).GetEnumerator())
            {
              while (enumerator.MoveNext())
                enumerator.Current.TombRoomInfo.SetWhetherOrNotHouseholdHasBeenToThisRoom(PlumbBob.SelectedActor.SimDescription.HouseholdMembers, false);
              break;
            }
          case TombRoomMarker.ResetFogForCurrentHousehold.FogResetScope.World:
            using (IEnumerator<Lot> enumerator = LotManager.Lots.GetEnumerator())
            {
              while (enumerator.MoveNext())
              {
                Lot current = enumerator.Current;
                // World scope applies a lot-level reset to every other lot that has a manager. The
                // current lot is skipped here and reset marker by marker in the loop below.
                if (current.TombRoomManager != null && current != this.Target.LotCurrent)
                  current.TombRoomManager.SetWhetherOrNotHouseholdHasBeenToThisLot(PlumbBob.SelectedActor.SimDescription.HouseholdMembers, false);
              }
            }
            using (List<TombRoomMarker>.Enumerator enumerator = new List<TombRoomMarker>(this.Target.LotCurrent.GetObjects<TombRoomMarker>()).GetEnumerator())
            {
              while (enumerator.MoveNext())
                enumerator.Current.TombRoomInfo.SetWhetherOrNotHouseholdHasBeenToThisRoom(PlumbBob.SelectedActor.SimDescription.HouseholdMembers, false);
              break;
            }
        }
        // Always reports success, including when no branch matched.
        return true;
      }

      [DoesntRequireTuning]
      private sealed class Definition : ActorlessInteractionDefinition<Sim, TombRoomMarker, TombRoomMarker.ResetFogForCurrentHousehold>
      {
        /// <summary>
        /// Defaults to Room, the first enum value, on the parameterless Singleton.
        /// </summary>
        public TombRoomMarker.ResetFogForCurrentHousehold.FogResetScope FogResetScope;

        /// <summary>
        /// Used only for the Singleton, which serves as the template that AddInteractions expands.
        /// </summary>
        public Definition()
        {
        }

        private Definition(TombRoomMarker.ResetFogForCurrentHousehold.FogResetScope fogResetScope)
        {
          this.FogResetScope = fogResetScope;
        }

        protected override bool Test(Sim actor, TombRoomMarker target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
          // Run reads PlumbBob.SelectedActor in every scope, so the option is only offered when a
          // sim is selected.
          return PlumbBob.SelectedActor != null;
        }

        protected override string GetInteractionName(Sim actor, TombRoomMarker target, InteractionObjectPair iop)
        {
          switch (this.FogResetScope)
          {
            case TombRoomMarker.ResetFogForCurrentHousehold.FogResetScope.Room:
              return TombRoomMarker.ResetFogForCurrentHousehold.LocalizeString("RoomInteractionName");
            case TombRoomMarker.ResetFogForCurrentHousehold.FogResetScope.Lot:
              return TombRoomMarker.ResetFogForCurrentHousehold.LocalizeString("LotInteractionName");
            case TombRoomMarker.ResetFogForCurrentHousehold.FogResetScope.World:
              return TombRoomMarker.ResetFogForCurrentHousehold.LocalizeString("WorldInteractionName");
            default:
              // Reached only for values outside the three scopes, and yields an empty name.
              return "";
          }
        }

        protected override void AddInteractions(InteractionObjectPair iop, Sim actor, TombRoomMarker target, List<InteractionObjectPair> results)
        {
          // Adds one entry per scope, in enum order: Room, Lot, World.
          foreach (TombRoomMarker.ResetFogForCurrentHousehold.FogResetScope fogResetScope in Enum.GetValues(typeof (TombRoomMarker.ResetFogForCurrentHousehold.FogResetScope)))
          {
            TombRoomMarker.ResetFogForCurrentHousehold.Definition definition = new TombRoomMarker.ResetFogForCurrentHousehold.Definition(fogResetScope);
            results.Add(new InteractionObjectPair((InteractionDefinition) definition, (IGameObject) target));
          }
        }

        public override string[] GetPath(bool isFemale)
        {
          // Places these entries under the shared fog-of-exploration submenu, then this
          // interaction's own submenu.
          return new string[2]
          {
            TombRoomMarker.LocalizeString("FogOfExplorationPathName"),
            TombRoomMarker.ResetFogForCurrentHousehold.LocalizeString("PathName")
          };
        }
      }

      private enum FogResetScope
      {
        Room,
        Lot,
        World,
      }
    }

    /// <summary>
    /// Sets the marker's fog status to the value carried by the chosen definition, with one menu
    /// entry for each FogStatus value.
    /// </summary>
    private sealed class ToggleFog : ImmediateInteraction<Sim, TombRoomMarker>
    {
      private const string sLocalizationKey = "Gameplay/Objects/TombRoomMarker/ToggleFog";
      public static readonly InteractionDefinition Singleton = (InteractionDefinition) new TombRoomMarker.ToggleFog.Definition();

      private static string LocalizeString(string name, params object[] parameters)
      {
        return Localization.LocalizeString("Gameplay/Objects/TombRoomMarker/ToggleFog:" + name, parameters);
      }

      protected override bool Run()
      {
        this.Target.TombRoomInfo.FogStatus = ((InteractionDefinition<Sim, TombRoomMarker, TombRoomMarker.ToggleFog>) this.InteractionDefinition as TombRoomMarker.ToggleFog.Definition).FogStatus;
        return true;
      }

      [DoesntRequireTuning]
      private sealed class Definition : ActorlessInteractionDefinition<Sim, TombRoomMarker, TombRoomMarker.ToggleFog>
      {
        /// <summary>
        /// The status this entry applies. The Singleton keeps the enum's default value.
        /// </summary>
        public FogStatus FogStatus;

        public Definition()
        {
        }

        private Definition(FogStatus fogStatus)
        {
          this.FogStatus = fogStatus;
        }

        protected override bool Test(Sim actor, TombRoomMarker target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
          // The entry matching the current status is greyed out with an "already selected"
          // tooltip, so only real changes can be chosen.
          if (target.TombRoomInfo.FogStatus == this.FogStatus)
          {
            greyedOutTooltipCallback = (GreyedOutTooltipCallback) (() => TombRoomMarker.LocalizeString("AlreadySelectedTooltip", new object[0]));
            return false;
          }
          return true;
        }

        protected override string GetInteractionName(Sim actor, TombRoomMarker target, InteractionObjectPair iop)
        {
          // The string key is "FogStatus" plus the enum member name, so each FogStatus member
          // needs a matching entry in the marker's string table.
          return TombRoomMarker.LocalizeString("FogStatus" + (object) this.FogStatus);
        }

        protected override void AddInteractions(InteractionObjectPair iop, Sim actor, TombRoomMarker target, List<InteractionObjectPair> results)
        {
          // Adds one entry per FogStatus value, including the one currently set, which Test then
          // greys out.
          foreach (FogStatus fogStatus in Enum.GetValues(typeof (FogStatus)))
          {
            TombRoomMarker.ToggleFog.Definition definition = new TombRoomMarker.ToggleFog.Definition(fogStatus);
            results.Add(new InteractionObjectPair((InteractionDefinition) definition, (IGameObject) target));
          }
        }

        public override string[] GetPath(bool isFemale)
        {
          return new string[2]
          {
            TombRoomMarker.LocalizeString("FogOfExplorationPathName"),
            TombRoomMarker.ToggleFog.LocalizeString("PathName")
          };
        }
      }
    }

    /// <summary>
    /// Sets the marker's tomb type from the chosen definition, offering every type except NonTomb.
    /// </summary>
    private sealed class SetTombType : ImmediateInteraction<Sim, TombRoomMarker>
    {
      public static readonly InteractionDefinition Singleton = (InteractionDefinition) new TombRoomMarker.SetTombType.Definition();

      protected override bool Run()
      {
        this.Target.TombRoomInfo.TombType = ((InteractionDefinition<Sim, TombRoomMarker, TombRoomMarker.SetTombType>) this.InteractionDefinition as TombRoomMarker.SetTombType.Definition).TombType;
        return true;
      }

      [DoesntRequireTuning]
      private sealed class Definition : ActorlessInteractionDefinition<Sim, TombRoomMarker, TombRoomMarker.SetTombType>
      {
        public TombType TombType;

        public Definition()
        {
        }

        private Definition(TombType tombType)
        {
          this.TombType = tombType;
        }

        protected override bool Test(Sim actor, TombRoomMarker target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
          // As with the fog toggle, the type already set is greyed out with the same tooltip.
          if (target.TombRoomInfo.TombType == this.TombType)
          {
            greyedOutTooltipCallback = (GreyedOutTooltipCallback) (() => TombRoomMarker.LocalizeString("AlreadySelectedTooltip", new object[0]));
            return false;
          }
          return true;
        }

        protected override string GetInteractionName(Sim actor, TombRoomMarker target, InteractionObjectPair iop)
        {
          // The key is "TombType" plus the enum member name, so each offered member needs a
          // localized entry.
          return TombRoomMarker.LocalizeString("TombType" + (object) this.TombType);
        }

        protected override void AddInteractions(InteractionObjectPair iop, Sim actor, TombRoomMarker target, List<InteractionObjectPair> results)
        {
          foreach (TombType tombType in Enum.GetValues(typeof (TombType)))
          {
            // NonTomb is never offered, so this menu cannot assign it.
            if (tombType != TombType.NonTomb)
            {
              TombRoomMarker.SetTombType.Definition definition = new TombRoomMarker.SetTombType.Definition(tombType);
              results.Add(new InteractionObjectPair((InteractionDefinition) definition, (IGameObject) target));
            }
          }
        }

        public override string[] GetPath(bool isFemale)
        {
          // A single-level path, unlike the fog entries, which share a submenu.
          return new string[1]
          {
            TombRoomMarker.LocalizeString("TombTypePathName")
          };
        }
      }
    }

    private sealed class ShowConflictingMarkers : ImmediateInteraction<Sim, TombRoomMarker>
    {
      private const string sLocalizationKey = "Gameplay/Objects/TombRoomMarker/ShowConflictingMarkers";
      public static readonly InteractionDefinition Singleton = (InteractionDefinition) new TombRoomMarker.ShowConflictingMarkers.Definition();

      private static string LocalizeString(string name, params object[] parameters)
      {
        return Localization.LocalizeString("Gameplay/Objects/TombRoomMarker/ShowConflictingMarkers:" + name, parameters);
      }

      protected override bool Run()
      {
        // Delegates to the lot's room manager, which checks the lot's markers and draws any
        // conflicts it finds.
        this.Target.LotCurrent.TombRoomManager.CheckForAndDrawConflictingTombRoomMarkers();
        return true;
      }

      [DoesntRequireTuning]
      private sealed class Definition : ActorlessInteractionDefinition<Sim, TombRoomMarker, TombRoomMarker.ShowConflictingMarkers>
      {
        protected override bool Test(Sim actor, TombRoomMarker target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
          // Offered whenever build/buy lists the marker, with no condition.
          return true;
        }

        protected override string GetInteractionName(Sim actor, TombRoomMarker target, InteractionObjectPair iop)
        {
          return TombRoomMarker.ShowConflictingMarkers.LocalizeString("InteractionName");
        }
      }
    }

    /// <summary>
    /// Uses IActor rather than Sim as its actor type, and toggles whether this room is the final
    /// one.
    /// </summary>
    private sealed class SetAsFinalRoom : ImmediateInteraction<IActor, TombRoomMarker>
    {
      public static readonly InteractionDefinition Singleton = (InteractionDefinition) new TombRoomMarker.SetAsFinalRoom.Definition();

      protected override bool Run()
      {
        // Unsetting needs no input. Setting opens a dialog prefilled with the current TnsText and
        // limited to 512 characters.
        if (this.Target.TombRoomInfo.IsFinalRoom)
          this.Target.TombRoomInfo.SetFinalRoom(false);
        else
        {
          string text = StringInputDialog.Show(this.GetInteractionName(), TombRoomMarker.LocalizeString("SetFinalRoomDialogPrompt"), this.Target.TombRoomInfo.TnsText, false, 512);
          // A null or empty reply leaves the room not final, so the flag is set only together with
          // non-empty text.
          if (!string.IsNullOrEmpty(text))
            this.Target.TombRoomInfo.SetFinalRoom(true, text);
        }
        return true;
      }

      [DoesntRequireTuning]
      private sealed class Definition : ActorlessInteractionDefinition<IActor, TombRoomMarker, TombRoomMarker.SetAsFinalRoom>
      {
        protected override string GetInteractionName(IActor a, TombRoomMarker target, InteractionObjectPair interaction)
        {
          // The label follows the current state. The ellipsis on "set" shows that choosing it
          // opens a dialog.
          if (target.TombRoomInfo.IsFinalRoom)
            return TombRoomMarker.LocalizeString("UnsetFinalRoom");
          return TombRoomMarker.LocalizeString("SetFinalRoom") + Localization.Ellipsis;
        }

        protected override bool Test(IActor a, TombRoomMarker target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
          // Always available. Run decides whether to set or unset.
          return true;
        }
      }
    }
  }
}
