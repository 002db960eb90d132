/*
 * Runs the town-editing model behind the game-entry UI: it answers the UI's questions about lots,
 * households and bins, and carries out edits such as placing, moving, bulldozing, evicting,
 * retyping and exporting lots. Initialize makes this object the maptag server and hooks bin and
 * lot-added events, and Shutdown undoes that, rebuilds routing data and restores the play view.
 * The game, in-world lot, household and community bin lists are built lazily and set to null after
 * any edit that changes them, then GameBinChanged or MapTagsChanged tells listeners to refresh.
 * Placement and move/rotate run as Begin, then Place or Rotate, then End or Cancel, sharing the
 * mPlacement and mMoveRotate fields that End and Cancel reset.
 */
using System;
using System.Collections.Generic;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.UI.GameEntry;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects.Island;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.PetSystems;
using Responder = Sims3.UI.Responder;

namespace Sims3.Gameplay
{
	/// <summary>
	/// Instance fields hold one editing session's caches, current selection and in-progress
	/// placement, while static fields carry the place-lots wizard state, the persisted set of
	/// placed venue packs and the height-map flags shared by the static thumbnail task.
	/// </summary>
	class EditTownModel : IEditTownModel, IGameEntryMaptagServer
	{
		/// <summary>
		/// Handlers are added to and removed from the GameEntryMaptagManager singleton rather than
		/// stored here, so they stay attached to that manager instance.
		/// </summary>
		public event Sims3.UI.GameEntry.MaptagSelection MaptagSelected
		{
			add
			{
				GameEntryMaptagManager.Instance.MaptagSelected += value;
			}
			remove
			{
				GameEntryMaptagManager.Instance.MaptagSelected -= value;
			}
		}

		/// <summary>
		/// Forwarded to the manager singleton in the same way as MaptagSelected.
		/// </summary>
		public event Sims3.UI.GameEntry.MaptagFocused MaptagFocused
		{
			add
			{
				GameEntryMaptagManager.Instance.MaptagFocused += value;
			}
			remove
			{
				GameEntryMaptagManager.Instance.MaptagFocused -= value;
			}
		}

		//---------------------------------------------
		// IEditTownModel interface methods
		//---------------------------------------------

		public void Initialize()
		{
			// The pending "item added" flag is kept when returning from CAS, build or buy mode, so
			// a notice raised before that round trip can still be shown when play resumes in
			// UpdateView; entering from anywhere else discards it.
			if (GameStates.PrevInWorldStateId != InWorldState.SubState.CASFullMode &&
				GameStates.PrevInWorldStateId != InWorldState.SubState.BuildMode &&
				GameStates.PrevInWorldStateId != InWorldState.SubState.BuyMode)
			{
				sItemAddedToUserFlag = false;
			}

			// Shutdown clears this registration again before the manager is destroyed.
			GameEntryMaptagManager.Instance.MaptagServer = this;

			// This must be set before the thumbnail task is queued on the next line: the task
			// loads height-map data after thumbnails are rebuilt, and only when this flag is set.
			sLoadHeightMapData = true;
			UpdateDirtyLotThumbnails();

			// Jumps straight to map view without interpolating and switches the camera controller
			// into game-entry mode; UpdateView turns game-entry mode off again on Shutdown.
			Sims3.Gameplay.Core.Camera.SetView(Sims3.UI.CameraView.MapView, false/*bInterpolate*/, true);
			CameraController.SetGameEntryMode(true);

			// Shutdown removes these with freshly created delegates; that works because delegate
			// removal matches by target object and method, not by delegate instance.
			Sims3.Gameplay.Core.Bin.ContentsChanged += new EventHandler(OnGameBinChanged);
			World.OnAddLotPostLoadCallback += new EventHandler(OnLotAddedToWorld);

			// The export bin is filled here and cleared in Shutdown, so its contents belong to the
			// editing session.
			BinModel.Singleton.PopulateExportBin();

			// Real estate is free while the town is being edited in game from WB mode.
			BinModel.Singleton.FreeRealEstate = World.IsEditInGameFromWBMode();
		}

		public void Shutdown()
		{
			// Events are unhooked first so that no bin or lot callback can repopulate the caches
			// while the rest of the teardown runs.
			Sims3.Gameplay.Core.Bin.ContentsChanged -= new EventHandler(OnGameBinChanged);
			World.OnAddLotPostLoadCallback -= new EventHandler(OnLotAddedToWorld);

			// Does nothing if ExitEditTown already rebuilt routing and unloaded the height map,
			// because that call clears sbHtMapLoaded.
			UpdateRoutingDataAndUnloadHeightMap();

			GameEntryMaptagManager.Instance.MaptagServer = null;
			// Shows maptags with a zero filter before the manager singleton is destroyed.
			GameEntryMaptagManager.Instance.ShowMaptags(0);
			GameEntryMaptagManager.Destroy();

			// Dropping the caches makes the next session rebuild them from the world;
			// DirtyWorldBins below also clears the community lot cache.
			mGameBin = null;
			mInWorldLotBin = null;
			mInWorldHouseholdBin = null;

			BinModel.Singleton.ClearExportBin();
			DirtyWorldBins();

			// In case anything happened that relied on editing the town in game, change the views to
			// the home view as if we were coming out of build/buy.
			UpdateView();
		}

		/// <summary>
		/// Trigger events from the UI are passed straight on to the game-state machine.
		/// </summary>
		public void ForwardTrigger(WindowBase sender, UITriggerEventArgs eventArgs)
		{
			GameStates.ForwardTrigger(sender, eventArgs);
		}

		/// <summary>
		/// Returns true when the state machine's next in-world state is the return state. If the
		/// game is shutting down, switching substates or quitting, the transition is skipped, but
		/// routing data is still rebuilt and routes replanned.
		/// </summary>
		public bool ExitEditTown(bool cancelled)
		{
			// Skip the state transition while the game is shutting down or already switching states.
			if (!GameStates.IsGameShuttingDown && !GameStates.IsCurrentlySwitchingSubStates && !GameStates.mQuitting)
			{
				// Not being in the current world (and not in WB edit mode) means another town is
				// being edited, so leaving requires reloading the current world; if the clipboard
				// prompt returns false, exit is aborted before routing data is rebuilt and the
				// height map stays loaded.
				if (!IsCurrentWorldActive() && !World.IsEditInGameFromWBMode())
				{
					if (EditTownController.PromptForNonEmptyClipboard())
					{
						GameStates.EditWorld(WorldName.WD_Current, true);
					}
					else
					{
						return false;
					}
				}
				else
				{
					// While the place-lots wizard is running, the build/buy camera and the
					// active-lot lock set up by LockCameraOnLot are released here as well.
					GameStates.TransitionToReturnState();

					if (PlaceLotsWizardFlow)
					{
						Sims3.Gameplay.Core.Camera.OnExitBuildBuy();
						LotManager.UnlockActiveLot();
					}

					// The babysitter notice icon depends on what is installed: the future phone
					// icon needs ProductVersion.EP11 and an IPhoneFuture in the first household
					// Sim's inventory, otherwise ProductVersion.EP9 gives the smart phone icon,
					// and otherwise the default phone icon is used.
					if (Household.ActiveHousehold != null && Household.ActiveHousehold.LotHome.CheckIfLotNeedsBabysitter())
					{
						StyledNotification.Format format = new StyledNotification.Format(Localization.LocalizeString("Gameplay/Services/Requested:Babysitter", new object[0]), StyledNotification.NotificationStyle.kGameMessagePositive);
						IPhoneFuture iphoneFuture = null;
						Sim activeHouseholdSim = Household.ActiveHousehold.Sims[0];
						if (activeHouseholdSim != null)
						{
							iphoneFuture = activeHouseholdSim.Inventory.Find<IPhoneFuture>();
						}
						if (GameUtils.IsInstalled(ProductVersion.EP11) && iphoneFuture != null)
						{
							StyledNotification.Show(format, "w_future_phone", null, ProductVersion.EP11, ProductVersion.EP11);
						}
						else if (GameUtils.IsInstalled(ProductVersion.EP9))
						{
							StyledNotification.Show(format, "w_smart_phone", null, ProductVersion.EP9, ProductVersion.EP9);
						}
						else
						{
							StyledNotification.Show(format, "glb_tns_phone_r2");
						}
					}

					// Update this so the service sims can roam more. This should probably be called anywhere that
					// lots become activated or deactivated. However, this is fine for now and it means not continually
					// processing this as EditTown tools are changed.
					MetaAutonomyManager.CalculateTotalDesiredNumSims();
				}

				// Runs after either kind of transition has been started, so lot data is refreshed
				// before play resumes.
				LeavingUpdate();
			}

			// Runs even when the transition guard above was false, so the height map is unloaded
			// in every case except an aborted clipboard prompt.
			UpdateRoutingDataAndUnloadHeightMap();

			// do this here because after initial load, we don't always replan
			LotManager.ForceReplanOfAllSimRoutes();

			// For example, after TransitionToReturnState this is true; after EditWorld the next
			// state is whatever EditWorld set, which may differ from the return state.
			return GameStates.NextInWorldStateId == GameStates.ReturnState;
		}

		/// <summary>
		/// Refreshes per-lot data that edits may have invalidated: each lot recomputes its
		/// meta-autonomy type and virtual residential slots, and sWorldHasDiveLots is rebuilt from
		/// scratch. Service and townie housing is recomputed unless editing from WB mode, and map
		/// tag managers of the active household's actors are reset.
		/// </summary>
		private void LeavingUpdate()
		{
			// Reset before the loop so that removing the last dive lot clears the flag; the loop
			// sets it again on the first dive lot found.
			LotManager.sWorldHasDiveLots = false;
			foreach (Lot lot in LotManager.AllLots)
			{
				lot.CalculateMetaAutonomyTypeAndConsiderAddingToPublicMetaObjects();
				lot.UpdateVirtualResidentialSlots();

				// The flag test first skips the subtype comparison once a dive lot has been seen.
				if (!LotManager.sWorldHasDiveLots && lot.CommercialLotSubType == CommercialLotSubType.kLotDive)
				{
					LotManager.sWorldHasDiveLots = true;
				}
			}

			if (!World.IsEditInGameFromWBMode())
			{
				Household.FindSuitableServiceAndTownieAccomodations();
			}

			// Make sure that Sims that are away in town are in good condition
			if (Household.ActiveHousehold != null)
			{
				foreach (Sim sim in Household.ActiveHousehold.AllActors)
				{
					if (sim.MapTagManager != null)
					{
						sim.MapTagManager.Reset();
					}
				}
			}
		}

		/// <summary>
		/// Called from Shutdown to hand control back to play. Event forwarding is returned from
		/// user tools to the game and game-entry camera mode ends. If play is next, the game
		/// unpauses, shows the one-time "item added" notice, and, unless a household switch is
		/// under way, refocuses the camera on the selected Sim's home.
		/// </summary>
		private void UpdateView()
		{
			SceneMgrWindow win = UIManager.GetSceneWindow();
			if (win != null && win.ForwardingEventsToUserTools)
			{
				win.StartForwardingEventsToGame();
			}

			CameraController.SetGameEntryMode(false);

			if (GameStates.NextInWorldStateId == InWorldState.SubState.PlayFlow)
			{
				GameUtils.Unpause();
				if (sItemAddedToUserFlag)
				{
					// Tell the user there's something new somewhere.
					StyledNotification.Show(new StyledNotification.Format(Localization.LocalizeString("Gameplay/Core/Lot:EditTownTNS"), StyledNotification.NotificationStyle.kGameMessagePositive));
					sItemAddedToUserFlag = false;
				}

				// Don't update the camera position when temporarily leaving play mode to pick a different active family.
				if (!mSwitchingHousehold)
				{
					Sims3.Gameplay.Core.Camera.FocusOnSelectedSim();
					Sims3.Gameplay.Core.Camera.SetView(Sims3.UI.CameraView.SimView, true, true);

					if (PlumbBob.SelectedActor != null && PlumbBob.SelectedActor.LotHome != null)
					{
						Lot activeLot = PlumbBob.SelectedActor.LotHome;
						// Display level 1 is used when the lot has a foundation, otherwise level
						// 0.
						activeLot.SetDisplayLevel(activeLot.DoesFoundationExistOnLot() ? 1 : 0);

						// Only a negative delta is applied. For example, RoofLevel 1 and current
						// display level 1 give delta 1 - 1 - 1 = -1, so ChangeDisplayLevel(-1)
						// runs; RoofLevel 3 and display level 1 give delta 1 and nothing changes.
						int delta = activeLot.RoofLevel - activeLot.CurrentLotDisplayLevel - 1;
						if (delta < 0)
						{
							activeLot.ChangeDisplayLevel(delta);
						}

						if (Household.ActiveHousehold != null)
						{
							// Make sure that Sims that are away in town are in good condition
							foreach (Sim sim in Household.ActiveHousehold.AllActors)
							{
								if (sim.MapTagManager != null)
								{
									sim.MapTagManager.Reset();
								}
							}
						}
					}
				}
			}
			else if (GameStates.NextInWorldStateId != InWorldState.SubState.BuildMode && GameStates.NextInWorldStateId != InWorldState.SubState.CASFullMode)
			{
				// Build mode and CAS keep the flag so the notice can still appear later; any other
				// destination discards it.
				sItemAddedToUserFlag = false;
			}
		}

		/// <summary>
		/// Refuses while a mini-load or a save is running. Otherwise requests CAS and reports
		/// whether the state machine accepted it as the next state.
		/// </summary>
		public bool TransitionToCAS()
		{
			if (IsLoading || Responder.Instance.OptionsModel.SaveGameInProgress)
			{
				return false;
			}

			GameStates.TransitionToCASMode();
			return GameStates.NextInWorldStateId == InWorldState.SubState.CASFullMode;
		}

		public bool FromGameEntry
		{
			// True when edit town will hand back to play flow rather than to another state.
			get { return GameStates.ReturnState == InWorldState.SubState.PlayFlow; }
		}

		public bool ValidActiveHousehold
		{
			// A household counts as valid only when a Sim is selected and that Sim has a home lot.
			get { return PlumbBob.SelectedActor != null && PlumbBob.SelectedActor.LotHome != null; }
		}

		public bool IsLoading
		{
			get { return MiniLoad.Loading; }
		}

		/// <summary>
		/// Write-only flag read by UpdateView, which skips refocusing the camera while the player
		/// is picking a different household.
		/// </summary>
		public bool IsSwitchingHouseholds
		{
			set { mSwitchingHousehold = value; }
		}

		/// <summary>
		/// Returns null when the bin entry's household id no longer resolves to a household.
		/// </summary>
		public Sims3.UI.IMovingModel NewMovingModel(UIBinInfo sourceHousehold)
		{
			Household sourceHouse = Household.Find(sourceHousehold.HouseholdId);
			if (sourceHouse != null)
			{
				return new GameEntryMovingModel(sourceHouse);
			}
			return null;
		}

		public void UpdateDirtyLotThumbnails()
		{
			// Defaults to showing the screen capture overlay while thumbnails update.
			UpdateDirtyLotThumbnails(true);
		}

		/// <summary>
		/// While updates are delayed, the request is stored as mode 2 (with screen capture) or 1
		/// (without); a later request overwrites an earlier one, so calling with true then false
		/// leaves mode 1.
		/// </summary>
		public void UpdateDirtyLotThumbnails(bool showScreenCap)
		{
			if (mbDelayDirtyLotThumbnailsUpdate)
			{
				mDelayedUpdateDirtyLotThumbnailsMode = showScreenCap ? 2u : 1;
			}
			else
			{
				// Queued as a one-shot simulator object rather than run inline, so the task runs
				// in the simulator's own context.
				Simulator.AddObject(new OneShotFunctionWithParams(UpdateDirtyLotThumbnailsTask, showScreenCap));
			}
		}

		/// <summary>
		/// Acts only when the delay setting changes. Turning the delay off runs one queued update
		/// if a request was stored, with screen capture when the stored mode is 2; the stored mode
		/// is reset to 0 on every change.
		/// </summary>
		public void SetDelayDirtyLotThumbnails(bool b)
		{
			if (b != mbDelayDirtyLotThumbnailsUpdate)
			{
				mbDelayDirtyLotThumbnailsUpdate = b;
				if (!mbDelayDirtyLotThumbnailsUpdate && mDelayedUpdateDirtyLotThumbnailsMode != 0)
				{
					Simulator.AddObject(new OneShotFunctionWithParams(UpdateDirtyLotThumbnailsTask, mDelayedUpdateDirtyLotThumbnailsMode == 2u));
				}
				mDelayedUpdateDirtyLotThumbnailsMode = 0u;
			}
		}

		/// <summary>
		/// The parameter arrives boxed from OneShotFunctionWithParams and is converted back to
		/// bool. The overlay and progress dialog wrap the thumbnail rebuild, and the finally block
		/// closes them even if the rebuild throws.
		/// </summary>
		private static void UpdateDirtyLotThumbnailsTask(object showScreenCapParam)
		{
			bool showScreenCap = Convert.ToBoolean(showScreenCapParam);

			if (showScreenCap)
			{
				// Whether the current context can yield is passed as the overlay's update
				// argument.
				bool update = Simulator.CheckYieldingContext(false);
				ScreenCaptureOverlay.Display(true, update);
				ProgressDialog.Show(Localization.LocalizeString("Ui/Caption/Options:Loading"));
			}
			try
			{
				ThumbnailManager.UpdateDirtyLotThumbnails();
			}
			finally
			{
				if (showScreenCap)
				{
					ProgressDialog.Close();
					bool update = Simulator.CheckYieldingContext(false);
					ScreenCaptureOverlay.Display(false, update);
				}
			}

			// Thumbnails are created in a way which stomps our routing data, so re-build after updating thumbnails
			if (sLoadHeightMapData)
			{
				// After Initialize sets sLoadHeightMapData, the first task run loads height-map
				// data unless it is already loaded, then marks it loaded so
				// UpdateRoutingDataAndUnloadHeightMap knows to rebuild routing and unload it.
				if (!sbHtMapLoaded)
				{
					World.LoadHeightMapRelatedData(true);
				}

				sLoadHeightMapData = false;
				sbHtMapLoaded = true;
			}
		}

		/// <summary>
		/// Rebuilds routing data behind a progress dialog without touching the height-map flags.
		/// </summary>
		public void UpdateRoutingData()
		{
			ProgressDialog.Show(Localization.LocalizeString("Ui/Caption/Global:Processing"), false);
			World.BuildRoutingData();
			ProgressDialog.Close();
		}

		/// <summary>
		/// Does the work once per load: the flag is cleared first, so when ExitEditTown and then
		/// Shutdown both call this, the second call is a no-op.
		/// </summary>
		public void UpdateRoutingDataAndUnloadHeightMap()
		{
			if (sbHtMapLoaded)
			{
				sbHtMapLoaded = false;
				ScreenCaptureOverlay.Display(true, true);
				ProgressDialog.Show(Localization.LocalizeString("Ui/Caption/Global:Processing"), false);
				World.BuildRoutingData();
				World.UnloadHeightMapRelatedData(true);
				ProgressDialog.Close();
				ScreenCaptureOverlay.Display(false);
			}
		}

		//---------------------------------------------
		// Local functions and event handlers
		//---------------------------------------------

		private void Sleep(double numSeconds)
		{
			// Waits the given wall-clock time, yielding to the simulator on each pass with
			// Simulator.Sleep(0). A zero duration gives a target equal to the current time, so the
			// loop body need not run.
			DateTime targetTime = System.DateTime.Now.AddSeconds(numSeconds);
			while (System.DateTime.Now < targetTime)
			{
				Simulator.Sleep(0);
			}
		}

		/// <summary>
		/// Backing delegate for GameBinChanged, raised by OnGameBinChanged, PlaceFromGameBin and
		/// DeleteFromGameBin.
		/// </summary>
		private System.EventHandler mGameBinChanged;

		/// <summary>
		/// Backing delegate for MapTagsChanged, raised with this object and null arguments after
		/// edits that change the in-world bins.
		/// </summary>
		private System.EventHandler mMapTagsChanged;

		//---------------------------------------------

		private EditTownItemSelection mItemSelected;

		public event System.EventHandler GameBinChanged
		{
			add
			{
				// Adding and removing lock on this object; raising the events reads the field
				// without taking the lock.
				lock (this)
				{
					this.mGameBinChanged += value;
				}
			}
			remove
			{
				lock (this)
				{
					this.mGameBinChanged -= value;
				}
			}
		}

		public event System.EventHandler MapTagsChanged
		{
			add
			{
				lock (this)
				{
					this.mMapTagsChanged += value;
				}
			}
			remove
			{
				lock (this)
				{
					this.mMapTagsChanged -= value;
				}
			}
		}

		public event EditTownItemSelection ItemSelected
		{
			add
			{
				lock (this)
				{
					// Delegate.Combine with an explicit cast does the same as += on the delegate
					// field.
					this.mItemSelected = (Sims3.UI.GameEntry.EditTownItemSelection)System.Delegate.Combine(this.mItemSelected, value);
				}
			}
			remove
			{
				lock (this)
				{
					this.mItemSelected = (Sims3.UI.GameEntry.EditTownItemSelection)System.Delegate.Remove(this.mItemSelected, value);
				}
			}
		}

		/// <summary>
		/// Stores the selection and notifies ItemSelected subscribers; SetSilentCurrentSelection
		/// stores without notifying. CurrentFunds, PlacementSize, PlacingHouseboat, SelectedLot and
		/// SelectedHousehold all read this stored selection.
		/// </summary>
		public void SetCurrentSelection(UIBinInfo selected, InfoSource source)
		{
			mCurrentSelection = selected;
			if (this.mItemSelected != null)
			{
				this.mItemSelected(selected, source);
			}
		}

		public void SetSilentCurrentSelection(UIBinInfo selected, InfoSource source)
		{
			mCurrentSelection = selected;
		}

		public UIBinInfo CurrentSelection
		{
			get { return mCurrentSelection; }
		}

		/// <summary>
		/// The cache is rebuilt before listeners are told, so a listener that calls
		/// GetGameBinInfoList gets the new list.
		/// </summary>
		private void OnGameBinChanged(object sender, EventArgs args)
		{
			mGameBin = null;
			GetGameBinInfoList(); // repopulates mGameBin
			if (mGameBinChanged != null)
			{
				mGameBinChanged(sender, args); // Let world know to refresh Game Bin too
			}
		}

		/// <summary>
		/// A new lot can change every in-world list, so all three world caches are dropped; the
		/// game bin is left as it is.
		/// </summary>
		private void OnLotAddedToWorld(object sender, EventArgs args)
		{
			mInWorldLotBin = null;
			mInWorldHouseholdBin = null;
			mInWorldCommunityLotBin = null;
		}

		/// <summary>
		/// Builds the lot cache if needed, then returns the first entry whose LotId matches, or
		/// null.
		/// </summary>
		public UIBinInfo FindLotBinInfo(ulong lotId)
		{
			GetInWorldLotBinInfoList();
			if (mInWorldLotBin != null)
			{
				foreach (UIBinInfo info in mInWorldLotBin)
				{
					if (info.LotId == lotId)
					{
						return info;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns -1 when the lot id is unknown.
		/// </summary>
		public int GetLotUnfurnishedPrice(ulong lotId)
		{
			int result = -1;
			Lot lot = LotManager.GetLot(lotId);
			if (lot!=null)
			{
				result = lot.GetUnfurnishedCost();
			}

			return result;
		}

		/// <summary>
		/// Same lookup as FindLotBinInfo, over the community lot cache.
		/// </summary>
		public UIBinInfo FindCommunityLotBinInfo(ulong lotId)
		{
			GetInWorldCommunityLotBinInfoList();
			if (mInWorldCommunityLotBin != null)
			{
				foreach (UIBinInfo info in mInWorldCommunityLotBin)
				{
					if (info.LotId == lotId)
					{
						return info;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// The argument is a lot id and is matched against each household entry's LotId.
		/// </summary>
		public UIBinInfo FindHouseholdBinInfo(ulong lotId)
		{
			GetInWorldHouseholdBinInfoList();
			if (mInWorldHouseholdBin != null)
			{
				foreach (UIBinInfo info in mInWorldHouseholdBin)
				{
					if (info.LotId == lotId)
					{
						return info;
					}
				}
			}
			return null;
		}

		public UIBinInfo FindExportBinInfo(ulong contentId)
		{
			// The export bin returns an object that is cast to ExportBinContents; a null result
			// stays null.
			ExportBinContents info = (ExportBinContents)BinModel.Singleton.FindExportBinInfo(contentId);
			return (info != null ? info.UIBinInfo : null);
		}

		/// <summary>
		/// Lazy cache: the list is built on first use and the same instance is returned afterwards,
		/// so methods such as DeleteFromGameBin and PlaceFromGameBin edit what earlier callers
		/// hold.
		/// </summary>
		public List<UIBinInfo> GetGameBinInfoList()
		{
			if (mGameBin == null)
			{
				mGameBin = BinCommon.GetGameBinInfoList();
			}
			return mGameBin;
		}

		/// <summary>
		/// The export bin is owned by BinModel and is not cached here.
		/// </summary>
		public List<UIBinInfo> GetExportBinInfoList()
		{
			return BinModel.Singleton.ExportBinUIInfoList;
		}

		/// <summary>
		/// Same lazy caching as the game bin, used by the lot lookups and by ChangeLotType, which
		/// moves entries between lot lists.
		/// </summary>
		public List<UIBinInfo> GetInWorldLotBinInfoList()
		{
			if (mInWorldLotBin == null)
			{
				mInWorldLotBin = BinCommon.GetInWorldLotBinInfoList();
			}
			return mInWorldLotBin;
		}

		public List<UIBinInfo> GetInWorldHouseholdBinInfoList()
		{
			if (mInWorldHouseholdBin == null)
			{
				mInWorldHouseholdBin = BinCommon.GetInWorldHouseholdBinInfoList();
			}
			return mInWorldHouseholdBin;
		}

		public List<UIBinInfo> GetInWorldCommunityLotBinInfoList()
		{
			if (mInWorldCommunityLotBin == null)
			{
				mInWorldCommunityLotBin = BinCommon.GetInWorldCommunityLotBinInfoList();
			}
			return mInWorldCommunityLotBin;
		}

		// Helper to lookup specific export bin entry
		private ExportBinContents FindExportBinContents(ulong contentId)
		{
			return BinModel.Singleton.FindExportBinItem(contentId);
		}

		/// <summary>
		/// Makes the next request rebuild each in-world list; the game bin cache is untouched.
		/// </summary>
		public void DirtyWorldBins()
		{
			mInWorldCommunityLotBin = null;
			mInWorldHouseholdBin = null;
			mInWorldLotBin = null;
		}

		/// <summary>
		/// Does nothing if the household cache has not been built. The break after Remove is
		/// needed: continuing a foreach over a List after removing from it throws.
		/// </summary>
		public void RemoveHouseholdFromInWorldBin(ulong householdId)
		{
			if (mInWorldHouseholdBin != null)
			{
				foreach (UIBinInfo info in mInWorldHouseholdBin)
				{
					if (info.HouseholdId == householdId)
					{
						mInWorldHouseholdBin.Remove(info);
						if (mMapTagsChanged != null)
						{
							mMapTagsChanged(this, null);
						}
						break;
					}
				}
			}
		}

		/// <summary>
		/// Showing maptags resets AllowLockedLots to false, so a caller that wants locked lots must
		/// set AllowLockedLots after this call.
		/// </summary>
		public void ShowMaptags(MaptagTypes filter)
		{
			GameEntryMaptagManager.Instance.ShowMaptags(filter);
			AllowLockedLots = false;
		}

		public bool AllowLockedLots
		{
			set { GameEntryMaptagManager.Instance.AllowLockedLots = value; }
		}

		public void RefreshMaptags()
		{
			GameEntryMaptagManager.Instance.RefreshMaptags();
		}

		public void CenterCamera(UInt64 lotId)
		{
			Sims3.Gameplay.Core.Camera.FocusOnLot(lotId, 1.0f);
		}

		/// <summary>
		/// Locks the camera onto a lot and makes that lot active; nothing happens for an unknown
		/// lot id. Outside map view the zoom is sqrt((x² + z²) × 1.25): a 20×30 lot gives sqrt(1300
		/// × 1.25) ≈ 40.3 at a -45 degree angle. UnlockCamera undoes the lock.
		/// </summary>
		public void LockCameraOnLot(UInt64 lotId, bool mapview)
		{
			Lot lot = LotManager.GetLot(lotId);
			if (lot != null)
			{
				if (!mapview)
				{
					CameraController.DisableMapViewMode();
				}

				Vector2 dims = BinCommon.GetLotDimensions(lot);
				float dimsX = dims.x;
				float dimsZ = dims.y;

				if (!mapview)
				{
					float zoomLevel = (float)Math.Sqrt((dimsX * dimsX + dimsZ * dimsZ) * 1.25f);
					CameraController.FocusOnLot(lotId, zoomLevel, -45.0f, 1.0f);
					CameraController.RequestLerpToZoomAndRotation(zoomLevel, -45.0f, -100.0f, 1.0f);
				}

				LotManager.LockActiveLot(lot);

				// Shows every level of the lot, one above the roof level.
				lot.SetDisplayLevel(lot.RoofLevel + 1);
				CameraController.TetherToLot(lotId);
			}
		}

		/// <summary>
		/// Reverses LockCameraOnLot and returns the camera to map view.
		/// </summary>
		public void UnlockCamera()
		{
			Sims3.Gameplay.Core.Camera.OnExitBuildBuy();
			LotManager.UnlockActiveLot();
			Sims3.Gameplay.Core.Camera.SetView(Sims3.UI.CameraView.MapView, false, true);
		}

		/// <summary>
		/// ulong.MaxValue in a bin entry marks "no household", as it does for lot and content ids
		/// elsewhere here. ToBin resets the household's actors, yields one tick so the resets take
		/// effect, then stores the household; FromWorld clears the home lot and stores the lot.
		/// Both remove the entry from the household cache and raise MapTagsChanged.
		/// </summary>
		public void EvictHousehold(UIBinInfo info, EvictAction action)
		{
			ulong householdId = info.HouseholdId;
			if (householdId != ulong.MaxValue)
			{
				Household household = Household.Find(householdId);
				if (household != null)
				{
					household.OnHouseholdEvicted();

					switch (action)
					{
						case EvictAction.ToBin:
						{
							foreach (Sim sim in household.AllActors)
							{
								sim.SetObjectToReset();
							}
							Simulator.Sleep(0);

							Bin.Singleton.StoreHousehold(household);
							break;
						}
						case EvictAction.FromWorld:
						{
							BinCommon.KickSimsOffLot(household.LotHome, false);
							SendObjectsToProperLot(household.LotHome);
							Bin.Singleton.StoreLot(household.LotHome);
							break;
						}
					}

					mInWorldHouseholdBin.Remove(info);
					if (mMapTagsChanged != null)
					{
						mMapTagsChanged(this, null);
					}
				}
			}
		}

		/// <summary>
		/// The only work done for a split is making jobs on the lot randomize again; world lots are
		/// skipped.
		/// </summary>
		public void SplitHousehold(UIBinInfo info)
		{
			ulong lotId = info.LotId;
			if (lotId != ulong.MaxValue)
			{
				Lot lot = LotManager.GetLot(lotId);
				if (lot != null)
				{
					// Because we placed a new family on the lot,
					// force available jobs to randomize.
					if (!lot.IsWorldLot)
					{
						Occupation.InvalidateAllJobsOnLot(lot);
					}
				}
			}
		}

		/// <summary>
		/// Stores the lot in the bin while leaving it in the world, the same call eviction uses
		/// after clearing the lot.
		/// </summary>
		public void CopyLotToClipboard(UIBinInfo info)
		{
			if (info.LotId != ulong.MaxValue)
			{
				Lot lot = LotManager.GetLot(info.LotId);
				if (lot != null)
				{
					Bin.Singleton.StoreLot(lot);
				}
			}
		}

		/// <summary>
		/// Removes any neighbor pet adoption first when ProductVersion.EP5 is installed, then shows
		/// the processing dialog. If the current context can yield, the bulldoze runs inline after
		/// one yield; otherwise it is queued, because KickSimsOffLotAndBulldoze calls
		/// Simulator.Sleep. That method closes the dialog on either path.
		/// </summary>
		public void BulldozeLot(ulong lotId)
		{
			Lot lot = LotManager.GetLot(lotId);
			if (lot != null)
			{
				if (GameUtils.IsInstalled(ProductVersion.EP5))
				{
					PetAdoption.RemoveNeighborAdoptionOnHousehold(lot);
				}

				ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Processing"), true);
				bool yieldingContext = Simulator.CheckYieldingContext(false);
				if (yieldingContext)
				{
					Simulator.Sleep(0);
					KickSimsOffLotAndBulldoze(lot);
				}
				else
				{
					Simulator.AddObject(new OneShotFunctionWithParams(KickSimsOffLotAndBulldoze, lot));
				}
			}
		}

		/// <summary>
		/// Runs a mini-load of the lot with three callbacks that receive the boxed lot id:
		/// ScreenMaskedFunc starts the build-mode transition, LotsLoadedFunc waits in map view, and
		/// ScreenUnmaskedFunc focuses the house view.
		/// </summary>
		public void BuildOnLot(ulong lotId)
		{
			Lot lot = LotManager.GetLot(lotId);
			if (lot != null)
			{
				MiniLoad.Show(false, lotId, ScreenMaskedFunc, LotsLoadedFunc, ScreenUnmaskedFunc, lotId);
			}
		}

		private bool ScreenMaskedFunc(object param)
		{
			// Residential lots go straight to build mode; other lots first have Sims kicked off
			// and foreign-owned objects sent home by KickSimsOffCommunityLot.
			Lot lot = LotManager.GetLot((ulong)param);
			if (lot.IsResidentialLot)
			{
				// This needs to be run from the main thread, so just launch it out that way.
				Simulator.AddObject(new OneShotFunctionWithParams(TransitionToBuildMode, lot));
			}
			else
			{
				// This needs to be run from the main thread, so just launch it out that way.
				Simulator.AddObject(new OneShotFunctionWithParams(KickSimsOffCommunityLot, lot));
			}
			return true;
		}

		/// <summary>
		/// Switches to map view without the final SetView flag used elsewhere, then pauses 1.5
		/// seconds.
		/// </summary>
		private bool LotsLoadedFunc(object param)
		{
			Sims3.Gameplay.Core.Camera.SetView(Sims3.UI.CameraView.MapView, false, false);

			Sleep(1.5);

			return true;
		}

		private bool ScreenUnmaskedFunc(object param)
		{
			// A zero-second wait before focusing the camera on the lot in house view.
			Sleep(0.0);
			Sims3.Gameplay.Core.Camera.FocusOnLot((ulong)param, 1.0f);
			Sims3.Gameplay.Core.Camera.SetView(Sims3.UI.CameraView.HouseView, false, true);
			return true;
		}

		private void KickSimsOffLotAndBulldoze(object obj)
		{
			// Order matters: Sims are kicked off and the sim yields, the overlay and dialog are
			// shown and given one tick to draw, objects are sent to their owners and the plumb bob
			// is reparented before the lot is bulldozed.
			Lot lot = obj as Lot;
			if (lot != null)
			{
				BinCommon.KickSimsOffLot(lot, true);
				Simulator.Sleep(0);

				ILocalizationModel loc = Responder.Instance.LocalizationModel;
				bool updateScrim = Simulator.CheckYieldingContext(false);
				ScreenCaptureOverlay.Display(true, updateScrim);
				ProgressDialog.Show(loc.LocalizeString("Ui/Caption/Global:Processing"), false);

				// Let the screen capture display before continuing.
				Simulator.Sleep(0);

				SendObjectsToProperLot(lot);
				PlumbBob.Reparent();

				// Remember whether to inform the player about bulldozing a commercial lot.
				bool isCommercialLotType = lot.IsCommunityLot && !lot.CommercialLotSubType.Equals(CommercialLotSubType.kLotBarRestaurant);

				// Thumbnails are updated without another screen capture because the overlay is
				// already up; the four-second wait before UpdateCachedValues keeps the overlay in
				// place while that work runs.
				BinCommon.BulldozeLot(lot, true, true);
				UpdateDirtyLotThumbnails(false);

				Sleep(4/*Seconds*/);
				lot.UpdateCachedValues();

				ProgressDialog.Close();
				updateScrim = Simulator.CheckYieldingContext(false);
				ScreenCaptureOverlay.Display(false, updateScrim);

				// Every in-world list may now be wrong, so all three caches are dropped before
				// MapTagsChanged tells listeners to rebuild.
				mInWorldHouseholdBin = null;
				mInWorldCommunityLotBin = null;
				mInWorldLotBin = null;
				if (mMapTagsChanged != null)
				{
					mMapTagsChanged(this, null);
				}

				Audio.StartSound("ui_build_bulldoze");

				// The flag was taken before bulldozing: community lots other than bar/restaurants
				// get an extra message.
				if (isCommercialLotType)
				{
					string msg = loc.LocalizeString("Ui/Caption/EditTown:BulldozeCommercialLot");
					SimpleMessageDialog.Show(null, msg);
				}
			}
			else
			{
				ProgressDialog.Close();
			}
		}

		private void TransitionToBuildMode(object obj)
		{
			Lot lot = obj as Lot;

			if (lot != null)
			{
				// The build/buy day/night mode is set before the transition starts.
				Responder.Instance.HudModel.BuildBuyDayNightMode = BuildBuyDayNightMode.kPreT4bDefaultDay;
				GameStates.TransitionToBuildMode(lot, null);
			}
		}

		private void KickSimsOffCommunityLot(object obj)
		{
			Lot lot = obj as Lot;

			if (lot != null)
			{
				// Community lots are cleared of Sims and foreign-owned objects before entering
				// build mode, unlike residential lots in TransitionToBuildMode.
				BinCommon.KickSimsOffLot(lot, false);

				SendObjectsToProperLot(lot);

				GameStates.TransitionToBuildMode(lot, null);
			}
		}

		/// <summary>
		/// The bin entry is updated even when the household can no longer be found, so the UI shows
		/// the new text either way.
		/// </summary>
		public void SetHouseholdDescription(UIBinInfo info, string name, string desc)
		{
			if (info.HouseholdId != ulong.MaxValue)
			{
				info.HouseholdName = name;
				info.HouseholdBio = desc;

				Household household = Household.Find(info.HouseholdId);
				if (household != null)
				{
					household.Name = name;
					household.BioText = desc;
				}
			}
		}

		/// <summary>
		/// Writes to the household and lot only where the value differs, so unchanged names and
		/// descriptions are not reassigned; the lot is updated only when the household is found.
		/// </summary>
		public void SetHouseholdLotDescription(UIBinInfo info, string name, string desc, string lotName, string lotDesc)
		{
			if (info.HouseholdId != ulong.MaxValue)
			{
				info.HouseholdName = name;
				info.HouseholdBio = desc;
				info.LotName = lotName;
				info.LotDescription = lotDesc;

				Household household = Household.Find(info.HouseholdId);
				if (household != null)
				{
					if (household.Name != name)
					{
						household.Name = name;
					}
					if (household.BioText != desc)
					{
						household.BioText = desc;
					}

					Lot lot = LotManager.GetLot(info.LotId);
					if (lot != null)
					{
						if (lot.Name != lotName)
						{
							lot.Name = lotName;
						}
						if (lot.Description != lotDesc)
						{
							lot.Description = lotDesc;
						}
					}
				}
			}
		}

		public void SetLotDescription(UIBinInfo info, string lotName, string lotDesc)
		{
			// Keyed on LotId rather than HouseholdId, so it works for lots without a household.
			if (info.LotId != ulong.MaxValue)
			{
				info.LotName = lotName;
				info.LotDescription = lotDesc;

				Lot lot = LotManager.GetLot(info.LotId);
				if (lot != null)
				{
					if (lot.Name != lotName)
					{
						lot.Name = lotName;
					}
					if (lot.Description != lotDesc)
					{
						lot.Description = lotDesc;
					}
				}
			}
		}

		///<summary>
		/// Prepare for placing the contents of the specified bin entry onto the specified lot.
		/// A tool is expected to call CancelPlaceLotContents or EndPlaceLotContents when done.
		/// </summary>
		public bool BeginPlaceLotContents(UIBinInfo info, ulong lotId, out int rotationCount)
		{
			// Starts a placement: records the target lot and entry and resets the content id to
			// ulong.MaxValue. Export-bin entries are header-imported if needed, and
			// mPlaceContentsWereLoaded records whether they were already loaded; otherwise the
			// game bin is searched for a preset lot by ContentId.
			mPlacementLot = LotManager.GetLot(lotId);
			mPlacementInfo = info;
			mPlacementContent = ulong.MaxValue;
			mPlaceContentsWereLoaded = false;

			Vector2 contentsDims = new Vector2();

			if (mPlacementLot != null)
			{
				ExportBinContents contents = FindExportBinContents(info.ContentId);
				if (contents != null)
				{
					mPlaceContentsWereLoaded = contents.IsLoaded();
					if (!mPlaceContentsWereLoaded)
					{
						contents.Import(/*headerOnly*/true);
					}
					mPlacementContent = contents.LotContents.ContentId;
					contentsDims = new Vector2((float)contents.LotContentsSizeX, (float)contents.LotContentsSizeY);
				}
				else
				{
					// This will only work for the preset lots since they are in the Game Bin with a Lot ID.
					LotContents cachedPlayLot = Bin.Singleton.FindLot(info.ContentId);
					if (cachedPlayLot != null)
					{
						mPlacementContent = cachedPlayLot.ContentId;
						contentsDims = new Vector2((float)cachedPlayLot.SizeX, (float)cachedPlayLot.SizeY);
					}
				}
			}

			if (mPlacementContent != ulong.MaxValue)
			{
				Vector2 dims = BinCommon.GetLotDimensions(mPlacementLot);
				// Three rotations are offered when the content's longer side, rounded, fits within
				// the lot's shorter side, otherwise one. Content 20×20 on a 20×30 lot gives 20 ≤
				// 20, so 3; content 20×30 on a 20×30 lot gives 30 > 20, so 1.
				rotationCount = (Math.Max(Math.Round(contentsDims.x, 0), Math.Round(contentsDims.y)) <= Math.Min(Math.Round(dims.x), Math.Round(dims.y))) ? 3 : 1;

				// The lot's previous type and subtypes are saved so CancelPlaceLotContents can
				// restore them, then the lot takes the entry's top-level type.
				mPrePlacementLotType = mPlacementLot.LotType;
				mPrePlacementCommercialLotType = mPlacementLot.CommercialLotSubType;
				mPrePlacementResidentialLotType = mPlacementLot.ResidentialLotSubType;

				if (mPlacementLot.LotType != mPlacementInfo.LotType)
				{
					mPlacementLot.LotType = mPlacementInfo.LotType;
				}

				return true;
			}
			else
			{
				// On failure the placement fields set above stay as they are and no rotations are
				// offered.
				rotationCount = 0;
				return false;
			}
		}

		public bool PlaceLotContents(ref Sims3.SimIFace.CustomContent.LotRotationAngle angle, ref Sims3.SimIFace.CustomContent.LotPosition position, bool bShowProgressDialog)
		{
			// Same placement without forcing spawners to be bulldozed.
			return PlaceLotContents(ref angle, ref position, bShowProgressDialog, false);
		}

		public bool PlaceLotContents(ref Sims3.SimIFace.CustomContent.LotRotationAngle angle, ref Sims3.SimIFace.CustomContent.LotPosition position, bool bShowProgressDialog, bool forceBulldozeSpawners)
		{
			// The seasonal marker refresh and full-height display run whatever the placement
			// result is; the result is returned unchanged.
			bool placed = BinCommon.PlaceLotContents(mPlacementLot, mPlacementContent, ref angle, ref position, bShowProgressDialog, forceBulldozeSpawners);

			// Get the seasonalized objects back in tune
			SeasonalLotMarker[] markers = mPlacementLot.GetObjects<SeasonalLotMarker>();
			if (markers.Length > 0)
			{
				markers[0].InitialUpdate();
			}

			// Show the whole lot.
			mPlacementLot.SetDisplayLevel(mPlacementLot.RoofLevel + 1);

			return placed;
		}

		///<summary>
		/// Finalize the placement of lot content.
		/// </summary>
		public void EndPlaceLotContents()
		{
			// Subtypes from the entry are applied only if the commercial subtype is in the
			// filtered list. A base-camp subtype is skipped when a commercial base camp already
			// exists; main-street subtypes fall back to bar/restaurant without ProductVersion.EP2
			// and the casino falls back without ProductVersion.EP3.
			if (mPlacementLot != null)
			{
				var commercialSubTypes = GetCommercialSubTypes(true, true);
				if (commercialSubTypes.ContainsKey(mPlacementInfo.CommercialLotSubType))
				{
					// For example, placing a kLotBaseCampSmall entry while another commercial base
					// camp exists leaves the lot's current subtype in place.
					if ((mPlacementInfo.CommercialLotSubType != CommercialLotSubType.kLotBaseCampSmall && mPlacementInfo.CommercialLotSubType != CommercialLotSubType.kLotBaseCampFuture) || !IsAnyLotBaseCamp())
					{
						mPlacementLot.CommercialLotSubType = mPlacementInfo.CommercialLotSubType;
					}

					switch (mPlacementInfo.CommercialLotSubType)
					{
						case CommercialLotSubType.kLotMainStreetRestaurant:
						case CommercialLotSubType.kLotMainStreetPharmacy:
						case CommercialLotSubType.kLotMainStreetToy:
						case CommercialLotSubType.kLotMainStreetHoliday:
						{
							if (!GameUtils.IsInstalled(ProductVersion.EP2))
							{
								mPlacementLot.CommercialLotSubType = CommercialLotSubType.kLotBarRestaurant;
							}
							break;
						}
						case CommercialLotSubType.kLotMXCasino:
						{
							if (!GameUtils.IsInstalled(ProductVersion.EP3))
							{
								mPlacementLot.CommercialLotSubType = CommercialLotSubType.kLotBarRestaurant;
							}
							break;
						}
					}
				}
				// A residential subtype is applied only if it is offered for the current world and
				// world type.
				if (ResidentialSubTypes.ContainsKey(mPlacementInfo.ResidentialLotSubType))
				{
					mPlacementLot.ResidentialLotSubType = mPlacementInfo.ResidentialLotSubType;
				}
			}
			// mPlaceContentsWereLoaded is false when Begin imported the entry itself, and then
			// the contents are flushed here.
			if (!mPlaceContentsWereLoaded)
			{
				ExportBinContents contents = FindExportBinContents(mPlacementInfo.ContentId);
				if (contents != null)
				{
					contents.Flush();
				}

				if (mPlacementLot != null)
				{
					// Yields one tick after flushing before the lot's required objects are
					// ensured.
					Simulator.Sleep(0);
					mPlacementLot.EnsureLotObjects();
				}

				// Get the seasonalized objects back in tune
				SeasonalLotMarker[] markers = mPlacementLot.GetObjects<SeasonalLotMarker>();
				if (markers.Length > 0)
				{
					markers[0].InitialUpdate();
				}
			}

			if (mPlacementLot != null)
			{
				// Commercial lots need their meta-autonomy type recomputed and careers fixed,
				// since a new venue may host workplaces.
				if (mPlacementLot.LotType == LotType.Commercial)
				{
					mPlacementLot.CalculateMetaAutonomyTypeAndConsiderAddingToPublicMetaObjects();
					CareerManager.FixUpCareersAndCareerLocations();
				}

				// Make sure that we do not place a lot with an invalid name.
				string name = mPlacementLot.Name;
				// A null name is left alone; an invalid one is replaced by the default for the lot
				// type, and the description is cleared with it.
				if (name != null && !Lot.IsValidName(name))
				{
					mPlacementLot.Name = Lot.GetDefaultLotName(mPlacementLot.LotType);
					mPlacementLot.Description = string.Empty;
				}

				mPlacementLot.UpdateCachedValues();
			}

			// Thumbnails refresh with screen capture, then the placement fields are reset so a new
			// Begin starts clean.
			UpdateDirtyLotThumbnails(true);
			mPlacementLot = null;
			mPlacementInfo = null;
			mPlacementContent = ulong.MaxValue;
			mPlaceContentsWereLoaded = false;

			// Update our world-focused Bins after successful placement.
			mInWorldHouseholdBin = null;
			mInWorldCommunityLotBin = null;
			mInWorldLotBin = null;
			if (mMapTagsChanged != null)
			{
				mMapTagsChanged(this, null);
			}
		}

		///<summary>
		/// Cancel the placement of lot contents.
		/// </summary>
		public void CancelPlaceLotContents()
		{
			// Restore the lot type the lot had before placement started.
			if (mPrePlacementLotType != mPlacementLot.LotType)
			{
				// The type and both subtypes are restored together, but only when the top-level
				// type differs from what Begin saved; EnsureLotObjects then matches the lot's
				// objects to the restored type.
				mPlacementLot.LotType = mPrePlacementLotType;
				mPlacementLot.CommercialLotSubType = mPrePlacementCommercialLotType;
				mPlacementLot.ResidentialLotSubType = mPrePlacementResidentialLotType;
				mPlacementLot.EnsureLotObjects();
			}

			if (mPlacementLot != null)
			{
				Simulator.Sleep(0);
				// The placed contents are bulldozed between two yields.
				mPlacementLot.Bulldoze();
				Simulator.Sleep(0);
			}

			// The refund goes to the household that owned the contents: a game-bin lot entry is
			// found through its LotId, and an export-bin match replaces it. The amount is the
			// lot's unfurnished cost, read after the bulldoze.
			Household household = null;

			// First check to see if this plot was lifted from the game as indicated by the LotID.
			if (mPlacementInfo.LotId != ulong.MaxValue) // in-game bin item
			{
				LotContents contents = Bin.Singleton.FindLot(mPlacementInfo.LotId);
				if ((contents != null) && (contents.Household != null))
				{
					household = contents.Household.Household;

				}
			}

			// Check Export Bin
			ExportBinContents exportBinContents = FindExportBinContents(mPlacementInfo.ContentId);
			if (exportBinContents != null)
			{
				household = exportBinContents.Household;
			}

			// Refund the household.
			if (household != null)
			{
				household.ModifyFamilyFunds(mPlacementLot.GetUnfurnishedCost());
			}

			// Export contents are flushed whenever they are loaded at this point.
			if ((exportBinContents != null) && exportBinContents.IsLoaded())
			{
				exportBinContents.Flush();
			}
			Household.CleanupOldIdToNewSimDescriptionMap();
			mPlacementLot = null;
			mPlacementInfo = null;
			mPlacementContent = ulong.MaxValue;
			mPlaceContentsWereLoaded = false;

			// Update our world-focused Bins after cancelled placement.
			mInWorldHouseholdBin = null;
			mInWorldCommunityLotBin = null;
			mInWorldLotBin = null;
			if (mMapTagsChanged != null)
			{
				mMapTagsChanged(this, null);
			}
		}

		///<summary>
		/// Prepare for moving and rotating the contents of a lot.
		/// A tool is expected to call CancelMoveRotateLotContents or
		/// EndMoveRotateLotContents when done.
		/// </summary>
		public bool BeginMoveRotateLotContents(UIBinInfo info, ulong lotId, out int rotationCount)
		{
			// The source is the entry's lot and the target is lotId, which may be the same lot for
			// a rotate in place. Future supermarket, bowling alley and tourism entries copy their
			// type onto the target first. Quitting is disabled until End, Cancel or a failed Begin
			// re-enables it.
			Lot sourceLot = LotManager.GetLot(info.LotId);
			mPlacementLot = LotManager.GetLot(lotId);

			if ((info.CommercialLotSubType == CommercialLotSubType.kLotFutureSupermarket) ||
				(info.CommercialLotSubType == CommercialLotSubType.kLotFutureBowlingAlley) ||
				(info.CommercialLotSubType == CommercialLotSubType.kLotFutureTourism))
			{
				mPlacementLot.LotType = info.LotType;
				mPlacementLot.CommercialLotSubType = info.CommercialLotSubType;
			}

			mPlaceContentsWereLoaded = false;
			mPlacementInfo = info;
			GameStates.DisableQuit();

			if ((sourceLot != null) && (mPlacementLot != null))
			{
				// Force Imaginary Friend back to inventory so that it is not placed with residents
				if (sourceLot.Household != null)
				{
					OccultImaginaryFriend.ForceHouseholdImaginaryFriendsBackToInventory(sourceLot.Household);
				}

				// The kicked-off Sims are kept for End or Cancel to place again; they are
				// re-hidden because kicking them off makes them visible.
				mMoveRotateSims = BinCommon.KickSimsOffLot(sourceLot, true);

				SendObjectsToProperLot(sourceLot);
				// Set Hidden Flags since kicking off interactions and sending back to inventory cause sims to show again
				foreach (Sim sim in mMoveRotateSims)
				{
					sim.SetHiddenFlags(HiddenFlags.Lot);
				}

				Sims3.Gameplay.Careers.Occupation.InvalidateAllJobsOnLot(sourceLot);
				// A stored content id of 0 means storing failed.
				mPlacementContent = DownloadContent.StoreLotContents(sourceLot, sourceLot.LotId);

				if (mPlacementContent != 0)
				{
					Vector2 srcDims = BinCommon.GetLotDimensions(sourceLot);
					Vector2 dest = BinCommon.GetLotDimensions(mPlacementLot);
					// Same rule as BeginPlaceLotContents, comparing the source lot's rounded sides
					// with the target's.
					rotationCount = (Math.Max(Math.Round(srcDims.x, 0), Math.Round(srcDims.y)) <= Math.Min(Math.Round(dest.x), Math.Round(dest.y))) ? 3 : 1;

					// When rotating the selected Sim's home in place, the selection is cleared for
					// the duration and restored in EndMoveRotateLotContents.
					if ((sourceLot == mPlacementLot) && (PlumbBob.SelectedActor != null) && (PlumbBob.SelectedActor.LotHome == sourceLot))
					{
						mMoveRotateSelectedActor = PlumbBob.SelectedActor;
						PlumbBob.ForceSelectActor(null);
					}

					return true;
				}
				else
				{
					// On failure the placement fields are cleared; the kicked-off Sims stay in
					// mMoveRotateSims.
					mPlacementContent = ulong.MaxValue;
					mPlacementLot = null;
					mPlacementInfo = null;
					mMoveRotateHousehold = null;
				}
			}

			// Reached when either lot is missing or storing failed.
			rotationCount = 0;
			GameStates.EnableQuit();

			return false;
		}

		///<summary>
		/// Rotate the side lot and place it.
		/// </summary>
		public bool RotateLotContents(ref Sims3.SimIFace.CustomContent.LotRotationAngle angle, ref Sims3.SimIFace.CustomContent.LotPosition position)
		{
			// Nothing to place when there is no angle and the lot is placed back onto itself.
			if (angle == Sims3.SimIFace.CustomContent.LotRotationAngle.Invalid &&
				mPlacementLot == LotManager.GetLot(mPlacementInfo.LotId))
			{
				// The angle is written back as Rotated0 so the caller sees a valid angle while
				// nothing is placed.
				angle = Sims3.SimIFace.CustomContent.LotRotationAngle.Rotated0;
				return true;
			}

			// The target's commercial subtype is saved and restored around placement so whatever
			// placement writes to it is undone. The final argument forces spawners to be bulldozed
			// when placing back onto the source lot.
			CommercialLotSubType saveSubType = mPlacementLot.CommercialLotSubType;
			bool success = BinCommon.PlaceLotContents(mPlacementLot, mPlacementContent, ref angle, ref position, true, mPlacementLot == LotManager.GetLot(mPlacementInfo.LotId));
			mPlacementLot.CommercialLotSubType = saveSubType;

			// Make lot appear as it was in the picker.
			mPlacementLot.SetDisplayLevel(mPlacementLot.RoofLevel + 1);

			return success;
		}

		public void CancelMoveRotateLotContents()
		{
			// Clear the lot in the database to have no candidates
			BinCommon.BulldozeLot(mPlacementLot, false, true);

			// Rebuild the lot where we found it
			Lot lot = LotManager.GetLot(mPlacementInfo.LotId);
			// The lot named by the entry is rebuilt with the kicked-off Sims, which are unhidden
			// even if that lot no longer exists.
			if (mMoveRotateSims != null)
			{
				if (lot != null)
				{
					BinCommon.PlaceSims(mMoveRotateSims, lot);
				}

				foreach (Sim sim in mMoveRotateSims)
				{
					if (sim != null)
					{
						sim.SetHiddenFlags(HiddenFlags.None);
					}
				}
			}

			if (lot != null)
			{
				lot.CheckIfLotNeedsBabysitter();
			}

			// Make sure to invalidate these caches to see the lot.
			mInWorldHouseholdBin = null;
			mInWorldCommunityLotBin = null;
			mInWorldLotBin = null;

			// Update thumbnails
			UpdateDirtyLotThumbnailsTask(true);

			// End Part started in Begin 
			mPlacementLot = null;
			mPlacementInfo = null;
			mPlacementContent = ulong.MaxValue;
			mPlaceContentsWereLoaded = false;
			mMoveRotateSims = null;
			mMoveRotateHousehold = null;
			mMoveRotateSelectedActor = null;
			// Re-enables the quit that BeginMoveRotateLotContents disabled.
			GameStates.EnableQuit();
		}

		///<summary>
		/// Finalize the placement of the move side lot and fill the dest lot with
		/// saved objects.
		/// </summary>
		public void EndMoveRotateLotContents()
		{
			if (mPlacementInfo != null)
			{
				// Find out whether the contents were moved to a different lot.
				Lot lot = LotManager.GetLot(mPlacementInfo.LotId);
				// When the contents moved to another lot, the source lot is emptied as well: its
				// selected Sim is deselected, its idle Sims join mMoveRotateSims and its household
				// moves out into mMoveRotateHousehold.
				if (lot != mPlacementLot)
				{
					// source lot
					if ((PlumbBob.SelectedActor != null) && (PlumbBob.SelectedActor.LotHome == lot))
					{
						mMoveRotateSelectedActor = PlumbBob.SelectedActor;
						PlumbBob.ForceSelectActor(null);
					}

					List<Sim> idleSims = BinCommon.KickSimsOffLot(lot, true);

					if (mMoveRotateSims == null)
					{
						mMoveRotateSims = idleSims;
					}
					else
					{
						mMoveRotateSims.AddRange(idleSims);
					}

					if (lot.Household != null)
					{
						mMoveRotateHousehold = lot.MoveOut(lot.Household);

					}

					// The two lots swap subtypes: for example, if the source had residential
					// subtype A and the target B, the source takes B and the target takes A from
					// the entry.
					lot.CommercialLotSubType = mPlacementLot.CommercialLotSubType;
					lot.ResidentialLotSubType = mPlacementLot.ResidentialLotSubType;

					mPlacementLot.CommercialLotSubType = mPlacementInfo.CommercialLotSubType;
					mPlacementLot.ResidentialLotSubType = mPlacementInfo.ResidentialLotSubType;
				}
			}

			// Fill lot
			if (mPlacementInfo != null)
			{
				// dest here is the lot named by the entry's LotId. Its virtual slot Sims and
				// households are copied into new lists before VirtualMoveOut, so the calls receive
				// a snapshot taken before the move out, and are then moved into the target lot.
				Lot dest = LotManager.GetLot(mPlacementInfo.LotId);
				if ((dest != null) && (dest != mPlacementLot))
				{
					// Take ownership of virtual slots of dest lot
					var virtualSlotSims = new List<SimDescription>(dest.VirtualSlotSims);
					var virtualSlotHouseholds = new List<Household>(dest.VirtualSlotHouseholds);

					if ((virtualSlotSims != null) && (virtualSlotSims.Count > 0))
					{
						dest.VirtualMoveOut(virtualSlotSims);
						mPlacementLot.VirtualMoveIn(virtualSlotSims);
					}

					if ((virtualSlotHouseholds != null) && (virtualSlotHouseholds.Count > 0))
					{
						dest.VirtualMoveOut(virtualSlotHouseholds);
						mPlacementLot.VirtualMoveIn(virtualSlotHouseholds);
					}

					// Restore the family from the former source lot
					if (mMoveRotateHousehold != null && mPlacementLot != null)
					{
						// The household that moved out is moved into the target and a moved-house
						// event is sent for each of its Sims.
						BinCommon.MoveIn(mMoveRotateHousehold, mPlacementLot);

						foreach (Sim sim in mMoveRotateHousehold.Sims)
						{
							EventTracker.SendEvent(EventTypeId.kEditGameMovedHouse, sim);
						}
					}

					// Kick objects off the destination lot
					BinCommon.BulldozeLot(dest, false, true);

					// Get caches in tune
					mInWorldHouseholdBin = null;
					mInWorldCommunityLotBin = null;
					mInWorldLotBin = null;

					if (mPlacementLot.LotType == LotType.Commercial)
					{
						mPlacementLot.CalculateMetaAutonomyTypeAndConsiderAddingToPublicMetaObjects();
					}
				}
				else
				{
					if (mPlacementLot.Household != null)
					{
						// For a rotate in place the household is set to the same lot again.
						mPlacementLot.Household.SetLot(mPlacementLot);
					}
				}

				// Door fixup runs for both moved and rotated lots.
				mPlacementLot.PostImportDoorFixup();
			}

			// Move new family into lot
			if (mMoveRotateSims != null && mPlacementLot != null)
			{
				// Kicked-off Sims, including any idle Sims added above, are placed on the target
				// and made visible again.
				BinCommon.PlaceSims(mMoveRotateSims, mPlacementLot);
				foreach (Sim sim in mMoveRotateSims)
				{
					if (sim != null)
					{
						sim.SetHiddenFlags(HiddenFlags.None);
					}
				}
			}

			// Update seasonal markers
			SeasonalLotMarker[] seasonalMarkers = mPlacementLot.GetObjects<SeasonalLotMarker>();
			if (seasonalMarkers.Length > 0)
			{
				// Only the first seasonal marker found is updated.
				seasonalMarkers[0].UpdateSeason(false);
			}

			// Make sure to do this AFTER sims are placed back on the lot
			if (mPlacementLot != null)
			{
				// Must come after the Sims are placed, since the check depends on who is on the
				// lot.
				mPlacementLot.CheckIfLotNeedsBabysitter();
			}

			// Runs the thumbnail task directly, with screen capture.
			UpdateDirtyLotThumbnailsTask(true);

			// Reselect current Sim
			if (mMoveRotateSelectedActor != null)
			{
				PlumbBob.ForceSelectActor(mMoveRotateSelectedActor);
			}

			// Redirect Sims heading home when the household moved
			if (mPlacementLot.LotId != mPlacementInfo.LotId)
			{
				// mPlacementInfo still holds the source lot id, so a different id means the
				// household changed homes.
				if(mMoveRotateHousehold != null)
				{
					UpdateGoHomes(mMoveRotateHousehold);
				}
			}

			// Mark Sims as protected
			if (mPlacementLot.Household != null)
			{
				mPlacementLot.Household.MarkSimsAsProtected();
			}

			// End Part started in Begin 
			mMoveRotateSelectedActor = null;
			mPlacementLot = null;
			mPlacementInfo = null;
			mPlacementContent = ulong.MaxValue;
			mPlaceContentsWereLoaded = false;
			mMoveRotateSims = null;
			mMoveRotateHousehold = null;
			GameStates.EnableQuit();
		}

		/// <summary>
		/// Points pending go-home actions at each actor's new home. A running, uncancelled GoHome
		/// gets a copy with the same priority, autonomy, cancel setting and followers queued next,
		/// then is cancelled. Otherwise the first uncancelled GoHome in the queue is replaced at
		/// its index; the break keeps the enumerator from being used after the queue changes.
		/// </summary>
		private void UpdateGoHomes(Household household)
		{
			foreach (Sim sim in household.AllActors)
			{
				GoHome goHome = sim.InteractionQueue.GetCurrentInteraction() as GoHome;
				if(goHome != null && !goHome.Cancelled)
				{
					GoHome newGoHome = GoHome.Singleton.CreateInstance(sim.LotHome, sim, goHome.GetPriority(), goHome.Autonomous, goHome.CancellableByPlayer) as GoHome;
					newGoHome.SimFollowers = goHome.SimFollowers;
					sim.InteractionQueue.AddNext(newGoHome);
					sim.InteractionQueue.CancelInteraction(goHome.Id);
				}
				else
				{
					int index = 0;
					foreach (InteractionInstance interaction in sim.InteractionQueue.InteractionList)
					{
						GoHome goHome2 = interaction as GoHome;
						if (goHome2 != null && !goHome2.Cancelled)
						{
							GoHome newGoHome = GoHome.Singleton.CreateInstance(sim.LotHome, sim, goHome2.GetPriority(), goHome2.Autonomous, goHome2.CancellableByPlayer) as GoHome;
							newGoHome.SimFollowers = goHome2.SimFollowers;
							sim.InteractionQueue.ReplaceInteraction(newGoHome, index);
							break;
						}
						index++;
					}
				}
			}
		}

		///<summary>
		/// Pay for the contents of a lot. This means to deduct funds from the household
		/// that owns the contents and add it the the lot funds. The household need not
		/// live in the lot that the contents belong to.
		/// </summary>
		public bool PayForLot(UIBinInfo info, ulong lotId)
		{
			// The paying household is looked for in order: export bin, then game-bin lot entry by
			// LotId, then in-world household by HouseholdId. The first source that applies decides
			// the outcome; false means the lot is unknown or no household was found.
			Lot lot = LotManager.GetLot(lotId);
			if (lot == null)
			{
				return false;
			}

			// Check Export Bin
			ExportBinContents contents = FindExportBinContents(info.ContentId);
			if (contents != null)
			{
				bool wasLoaded = contents.IsLoaded();
				if (!wasLoaded)
				{
					contents.Import(/*headerOnly*/true);
				}

				Household contentsHousehold = contents.Household;
				if (contentsHousehold != null)
				{
					return BinCommon.PayForLot(contentsHousehold, lot, true);
				}

				if (!wasLoaded)
				{
					contents.Flush();
				}
			}
			else if (info.LotId != ulong.MaxValue) // in-game-bin
			{
				LotContents playLot = Bin.Singleton.FindLot(info.LotId);
				if ((playLot != null) && (playLot.Household != null))
				{
					Household playLotHousehold = playLot.Household.Household;
					if (playLotHousehold != null)
					{
						return BinCommon.PayForLot(playLotHousehold, lot, true);
					}
				}
			}
			else if (info.HouseholdId != ulong.MaxValue) // in-world
			{
				Household household = Household.Find(info.HouseholdId);
				if (household != null)
				{
					return BinCommon.PayForLot(household, lot, true);
				}
			}

			return false;
		}

		/// <summary>
		/// Used as the filter that adds investable rabbit holes to the objects removed when a lot
		/// becomes a vacation resort.
		/// </summary>
		private static bool IsInvestable(RabbitHole rabbitHole)
		{
			return rabbitHole.RabbitHoleTuning.kCanInvestHere;
		}
			
		private static bool IsNotValidCommunityLotObject(GameObject obj)
		{
			// Mailboxes and residential trash cans always pass and fire engines always fail.
			// Anything else fails when BuildCategoryFlags lacks bit 32 and RoomTypeFlags has 1024
			// without 512.
			return !(obj is IMailbox) && !(obj is IResidentialTrashCan) &&
				((obj is FireEngine) || (((obj.BuildCategoryFlags & 32) == 0) && ((obj.RoomTypeFlags & 1024) != 0 && (obj.RoomTypeFlags & 512) == 0)));
		}

		private static bool IsNotValidResidentialLotObject(GameObject obj)
		{
			// The residential counterpart: besides fire engines, an object fails when
			// BuildCategoryFlags has bit 32 or RoomTypeFlags has 512 without 1024.
			return !(obj is IMailbox) && !(obj is IResidentialTrashCan) &&
				((obj is FireEngine) || ((obj.BuildCategoryFlags & 32) != 0 || ((obj.RoomTypeFlags & 512) != 0 && (obj.RoomTypeFlags & 1024) == 0)));
		}

		///<summary>
		/// Reset the objects on the lot and move objects that are owned by a household
		/// living on another lot into that household's shared inventory, if it has room.
		/// </summary>
		public static bool SendObjectsToProperLot(Lot lot)
		{
			// Part One: Reset all objects on the lot.
			foreach (GameObject obj in lot.GetObjects<GameObject>())
			{
				// Every object is reset and the sim yields once so the resets take effect before
				// the objects are read again below.
				obj.SetObjectToReset();
			}
			Simulator.Sleep(0);

			GameObject[] objects = lot.GetObjects<GameObject>();

			bool transferedObject = false;
			// Returns true if any object moved. An object moves when its owner lot differs from
			// this lot, that lot's household has a shared family inventory, and TryToAdd accepts
			// it; objects marked IDoNotMoveInEditTown stay.
			foreach (GameObject obj in objects)
			{
				// Skip the glass cases...
				if (obj is IDoNotMoveInEditTown)
				{
					continue;
				}

				Lot objLot = obj.GetOwnerLot();
				if (objLot != null && objLot != lot &&
					objLot.Household != null &&
					objLot.Household.SharedFamilyInventory != null &&
					objLot.Household.SharedFamilyInventory.Inventory.TryToAdd(obj))
				{
					if (PlumbBob.SelectedActor != null &&
						PlumbBob.SelectedActor.Household != null &&
						PlumbBob.SelectedActor.Household == objLot.Household)
					{
						// Raises the flag UpdateView uses to tell the player something new was
						// added, but only for the selected Sim's household.
						sItemAddedToUserFlag = true;
					}
					transferedObject = true;
				}
			}
			return transferedObject;
		}

		public CommercialLotSubType GetCommercialLotSubType(UInt64 lotId)
		{
			Lot lot = LotManager.GetLot(lotId);
			if (lot != null)
			{
				return lot.CommercialLotSubType;
			}

			// kCommInvalid is returned for an unknown lot.
			return CommercialLotSubType.kCommInvalid;
		}

		/// <summary>
		/// Returns the localized name of the first table entry with this subtype, or null when none
		/// matches.
		/// </summary>
		public string CommercialSubTypeLocalizedName(CommercialLotSubType lotType)
		{
			for (int i = 0; i < Lot.sCommnunityTypeData.Count; ++i)
			{
				Lot.CommercialSubTypeData data = Lot.sCommnunityTypeData[i];
				if (data.CommercialLotSubType == lotType)
				{
					return Localization.LocalizeString(data.LocalizationStringKey);
				}
			}

			return null;
		}

		/// <summary>
		/// In WB edit mode every table entry is included. Otherwise an entry must be
		/// houseboat-valid unless that filter is off, allowed in the current world and world type,
		/// and either lot locking is enabled, the entry is visible, or it is auto-placeable and
		/// those are requested. Add requires each subtype to appear once.
		/// </summary>
		public Dictionary<CommercialLotSubType, string> GetCommercialSubTypes(bool bIncludeAutoPlaceable, bool bFilterHouseboatLots)
		{
			Dictionary<CommercialLotSubType, string> commercialLotSubTypes = new Dictionary<CommercialLotSubType, string>();

			bool isEditInGameFromWBMode = World.IsEditInGameFromWBMode();

			WorldName worldName = GameUtils.GetCurrentWorld();
			WorldType worldType = GameUtils.GetCurrentWorldType();

			for (int i = 0; i < Lot.sCommnunityTypeData.Count; ++i)
			{
				Lot.CommercialSubTypeData data = Lot.sCommnunityTypeData[i];
				if (isEditInGameFromWBMode ||
					(((data.HouseboatValid) || (!bFilterHouseboatLots)) &&
					 (data.IsAllowedWorld(worldName)) &&
					 (data.IsAllowWorldType(worldType)) &&
					 ((EditTownInfoPanel.LotLockingEnabled) || (data.IsVisible) || (bIncludeAutoPlaceable && data.AutoPlaceable))))
				{
					commercialLotSubTypes.Add(data.CommercialLotSubType, Localization.LocalizeString(data.LocalizationStringKey));
				}
			}

			return commercialLotSubTypes;
		}

		/// <summary>
		/// Rebuilt on each read from the residential table, skipping entries not allowed in the
		/// current world or world type. On vacation, the kLotInvalid entry is labeled as NPC-only.
		/// </summary>
		public Dictionary<ResidentialLotSubType, string> ResidentialSubTypes
		{
			get
			{
				Dictionary<ResidentialLotSubType, string> residentialTypes = new Dictionary<ResidentialLotSubType, string>();

				WorldName worldName = GameUtils.GetCurrentWorld();
				WorldType worldType = GameUtils.GetCurrentWorldType();

				for (int i = 0; i < Lot.sResidentialTypeData.Count; ++i)
				{
					Lot.ResidentialSubTypeData data = Lot.sResidentialTypeData[i];

					if (!data.IsAllowedWorld(worldName) ||
						!data.IsAllowWorldType(worldType))
					{
						continue;
					}

					if (GameUtils.IsOnVacation() && data.ResidentialLotSubType == ResidentialLotSubType.kLotInvalid)
					{
						residentialTypes.Add(data.ResidentialLotSubType, Localization.LocalizeString("Ui/Caption/EditTown/ChangeLotType:NPCOnly"));
					}
					else
					{
						residentialTypes.Add(data.ResidentialLotSubType, Localization.LocalizeString(data.LocalizationStringKey));
					}
				}

				return residentialTypes;
			}
		}

		private static bool WillLotFitInSize(UIBinInfo binInfo, uint sizeX, uint sizeY)
		{
			// Either orientation counts: a 30×20 lot fits 20, 30 through the second clause, since
			// 30 ≤ 30 and 20 ≤ 20.
			return ((binInfo.LotSizeX <= sizeX && binInfo.LotSizeY <= sizeY) || (binInfo.LotSizeX <= sizeY && binInfo.LotSizeY <= sizeX));
		}

		/// <summary>
		/// Builds and caches the venue types the place-lots wizard should prompt for; the cache
		/// stays until PlaceLotsWizardFlow is turned off or ClearPlaceLotsWizardFlags runs.
		/// notPlaced keeps the installed product flags missing from sEPVenuesPlaced, and each
		/// pack's venue subtypes become candidates only while that pack's flag survives.
		/// </summary>
		public static Dictionary<CommercialLotSubType, string> LotTypesToPrompt
		{
			get
			{
				List<UIBinInfo> inWorldCommunityLotBin = null;

				if (sLotTypesToPlace == null)
				{
					IGameUtils gameUtils = (IGameUtils)AppDomain.CurrentDomain.GetData("GameUtils");
					ProductVersion notPlaced = (ProductVersion)(~(uint)sEPVenuesPlaced & gameUtils.GetProductFlags());

					sLotTypesToPlace = new Dictionary<CommercialLotSubType, string>();

					bool isEditInGameFromWBMode = World.IsEditInGameFromWBMode();

					WorldName worldName = GameUtils.GetCurrentWorld();
					WorldType worldType = GameUtils.GetCurrentWorldType();

					for (int i = 0; i < Lot.sCommnunityTypeData.Count; ++i)
					{
						Lot.CommercialSubTypeData data = Lot.sCommnunityTypeData[i];


						if (isEditInGameFromWBMode ||
							(data.IsAllowedWorld(worldName) &&
							 data.IsAllowWorldType(worldType) &&
							 ((EditTownInfoPanel.LotLockingEnabled) || (data.AutoPlaceable))))
						{
							bool generateEntry = false;
							if ((notPlaced & ProductVersion.EP2) != 0)
							{
								switch (data.CommercialLotSubType)
								{
									case CommercialLotSubType.kLotMXSupermarket:
									case CommercialLotSubType.kLotMXMovieTheater:
									case CommercialLotSubType.kLotMXTourism:
									case CommercialLotSubType.kLotMXMiniRamm:
									case CommercialLotSubType.kLotMXBowlingAlley:
									case CommercialLotSubType.kLotMainStreetRestaurant:
									case CommercialLotSubType.kLotMainStreetPharmacy:
									case CommercialLotSubType.kLotMainStreetToy:
									case CommercialLotSubType.kLotMainStreetHoliday:
									{
										generateEntry = true;
										break;
									}
								}
							}
							if ((notPlaced & ProductVersion.EP3) != 0)
							{
								if (data.CommercialLotSubType == CommercialLotSubType.kLotMXCasino)
								{
									generateEntry = true;
								}
							}
							if ((notPlaced & ProductVersion.EP5) != 0)
							{
								switch (data.CommercialLotSubType)
								{
									case CommercialLotSubType.kLotMagicShop:
									case CommercialLotSubType.kLotPetShop:
									case CommercialLotSubType.kLotPowerShop:
									case CommercialLotSubType.kLotPetSalon:
									case CommercialLotSubType.kLotPetPark:
									case CommercialLotSubType.kLotEquestrianCenter:
									{
										generateEntry = true;
										break;
									}
								}
							}
							if ((notPlaced & ProductVersion.EP6) != 0)
							{
								switch (data.CommercialLotSubType)
								{
									case CommercialLotSubType.kLotGym:
									case CommercialLotSubType.kLotCollegeFrat:
									case CommercialLotSubType.kLotCollegeDorm:
									case CommercialLotSubType.kLotCollegeDormRoomCoEdFull:
									case CommercialLotSubType.kLotCollegeDormRoomSingleMale:
									{
										generateEntry = true;
										break;
									}
								}
							}
							if ((notPlaced & ProductVersion.EP8) != 0)
							{
								if (data.CommercialLotSubType == CommercialLotSubType.kLotMovieTheater)
								{
									generateEntry = true;
								}
							}
							if ((notPlaced & ProductVersion.SP7) != 0)
							{
								switch (data.CommercialLotSubType)
								{
									case CommercialLotSubType.kLotMXContestOnUsBowling:
									case CommercialLotSubType.kLotMXContestOnUsCastaway:
									case CommercialLotSubType.kLotMXContestOnUsClone:
									case CommercialLotSubType.kLotMXContestOnUsKarate:
									case CommercialLotSubType.kLotMXContestOnUsSkeleton:
									case CommercialLotSubType.kLotMXContestOnUsStuntCar:
									{
										generateEntry = true;
										break;
									}
								}
							}

							if (generateEntry)
							{
								// Make sure there isn't one already.
								if (inWorldCommunityLotBin == null)
								{
									// The community bin is read once, on the first candidate, and
									// reused for the others.
									inWorldCommunityLotBin = BinCommon.GetInWorldCommunityLotBinInfoList();
								}

								bool found = false;
								foreach (UIBinInfo communityInfo in inWorldCommunityLotBin)
								{
									// An existing community lot of the same subtype suppresses the
									// prompt, except salons and gyms, which never count as already
									// present.
									if ((communityInfo.LotType == LotType.Commercial) &&
										(communityInfo.CommercialLotSubType == data.CommercialLotSubType) &&
										(communityInfo.CommercialLotSubType != CommercialLotSubType.kLotSalon) &&
										(communityInfo.CommercialLotSubType != CommercialLotSubType.kLotGym))
									{
										found = true;
										break;
									}
								}

								if (!found)
								{
									foreach (UIBinInfo binInfo in BinModel.Singleton.ExportBinUIInfoList)
									{
										if ((binInfo.BinType == ExportBinType.kLotContents) &&
											(binInfo.LotType == LotType.Commercial) &&
											(binInfo.CommercialLotSubType == data.CommercialLotSubType) &&
											UIUtils.IsInstalledContent((ResourceKeyContentCategory)binInfo.DownloadType))
										{
											// The export bin must hold an installed commercial lot
											// of the subtype that fits its size limit in either
											// orientation: supermarket 20×30, mini-ramm 30×40,
											// bowling alleys 40×40, tourism 40×30; other subtypes
											// have no limit. A 25×25 supermarket fails because 25
											// exceeds 20 both ways.
											if ((binInfo.CommercialLotSubType != CommercialLotSubType.kLotMXSupermarket || WillLotFitInSize(binInfo, 20, 30)) &&
												(binInfo.CommercialLotSubType != CommercialLotSubType.kLotMXMiniRamm || WillLotFitInSize(binInfo, 30, 40)) &&
												((binInfo.CommercialLotSubType != CommercialLotSubType.kLotMXBowlingAlley &&
												  binInfo.CommercialLotSubType != CommercialLotSubType.kLotDestinationBowlingAlley) || WillLotFitInSize(binInfo, 40, 40)) &&
												(binInfo.CommercialLotSubType != CommercialLotSubType.kLotMXTourism || WillLotFitInSize(binInfo, 40, 30)))
											{
												// One qualifying export entry is enough to add the
												// prompt.
												sLotTypesToPlace.Add(data.CommercialLotSubType, Localization.LocalizeString(data.LocalizationStringKey));
												break;
											}
										}
									}
								}
							}
						}
					}
				}

				return sLotTypesToPlace;

			}
		}

		public static bool PlaceLotsWizardFlow
		{
			get { return sDoPlaceLotsWizard; }
			// Turning the wizard off either clears all wizard flags when the environment has an
			// edit-in-game mode switch, or records the current packs as placed and drops the
			// prompt cache. Forced-location lots are discarded in both cases; turning the wizard
			// on sets only the flag.
			set
			{
				sDoPlaceLotsWizard = value;
				if (!sDoPlaceLotsWizard)
				{
					if (Sims3.SimIFace.Environment.HasEditInGameModeSwitch)
					{
						ClearPlaceLotsWizardFlags();
					}
					else
					{
						FlagLotsAsPlaced();
						if (sLotTypesToPlace != null)
						{
							sLotTypesToPlace.Clear();
							sLotTypesToPlace = null;
						}
					}

					if (sForceLocationLotsToPlace != null)
					{
						sForceLocationLotsToPlace.Clear();
						sForceLocationLotsToPlace = null;
					}
				}
			}
		}

		/// <summary>
		/// The dictionary is created on first use; Add requires each lot type to be added once.
		/// </summary>
		public static void AddForcedLocationLotToPlace(CommercialLotSubType lotType,
			UIBinInfo lotToPlace,
			UIBinInfo targetLot,
			Sims3.SimIFace.CustomContent.LotRotationAngle lotAngle)
		{
			if (sForceLocationLotsToPlace == null)
			{
				sForceLocationLotsToPlace = new Dictionary<CommercialLotSubType, EditTownPlaceTool.ForcedPlaceLotInfo>();
			}

			sForceLocationLotsToPlace.Add(lotType, new EditTownPlaceTool.ForcedPlaceLotInfo(lotToPlace, targetLot, lotAngle));
		}

		public Dictionary<CommercialLotSubType, EditTownPlaceTool.ForcedPlaceLotInfo> LotTypesToForceLocation
		{
			// Null until AddForcedLocationLotToPlace has run, and null again after the wizard is
			// turned off.
			get { return sForceLocationLotsToPlace; }
		}

		public static void FlagLotsAsPlaced()
		{
			// The product flags are ORed into the persisted set, so later LotTypesToPrompt builds
			// exclude venues from these packs.
			IGameUtils gameUtils = (IGameUtils)AppDomain.CurrentDomain.GetData("GameUtils");
			// Mark current product flags as placed
			sEPVenuesPlaced = (ProductVersion)((uint)sEPVenuesPlaced | gameUtils.GetProductFlags());
		}

		public static void ClearPlaceLotsWizardFlags()
		{
			// Resets the persisted set to BaseGame and turns the wizard off directly, without
			// running the PlaceLotsWizardFlow setter, then drops the prompt cache.
			sEPVenuesPlaced = ProductVersion.BaseGame;
			sDoPlaceLotsWizard = false;
			if (sLotTypesToPlace != null)
			{
				sLotTypesToPlace.Clear();
				sLotTypesToPlace = null;
			}
		}

		public Dictionary<CommercialLotSubType, string> LotTypesToPromptFromInterface
		{
			// Instance access to the static prompt list for the interface.
			get { return LotTypesToPrompt; }
		}

		public bool IsPlaceLotsWizardFlow
		{
			get { return EditTownModel.PlaceLotsWizardFlow; }
			set { EditTownModel.PlaceLotsWizardFlow = value; }
		}

		public bool IsLotDorm(UInt64 lotId)
		{
			Lot lot = LotManager.GetLot(lotId);
			if (lot == null)
			{
				return false;
			}

			return lot.IsDormitoryLot;
		}

		public bool IsAnyLotBaseCamp()
		{
			// These three instance wrappers expose the static scans through the interface.
			return IsAnyLotBaseCampStatic();
		}

		public bool IsAnyLotBaseCampEP1()
		{
			return IsAnyLotBaseCamp_EP1_Static();
		}

		public bool IsAnyLotBaseCampFutureEP11()
		{
			return IsAnyLotBaseCampFuture_EP11_Static();
		}
		/// <summary>
		/// Scans all lots and stops at the first commercial lot of any base-camp type.
		/// </summary>
		public static bool IsAnyLotBaseCampStatic()
		{
			foreach (Lot lot in LotManager.AllLots)
			{
				if (lot.LotType == LotType.Commercial && lot.IsBaseCampLotType)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Same scan, matching only the kLotBaseCampSmall subtype.
		/// </summary>
		public static bool IsAnyLotBaseCamp_EP1_Static()
		{
			foreach (Lot lot in LotManager.AllLots)
			{
				if (lot.LotType == LotType.Commercial && lot.CommercialLotSubType == CommercialLotSubType.kLotBaseCampSmall)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Same scan, matching only the kLotBaseCampFuture subtype.
		/// </summary>
		public static bool IsAnyLotBaseCampFuture_EP11_Static()
		{
			foreach (Lot lot in LotManager.AllLots)
			{
				if (lot.LotType == LotType.Commercial && lot.CommercialLotSubType == CommercialLotSubType.kLotBaseCampFuture)
				{
					return true;
				}
			}

			return false;
		}

		public bool LotHasRabbitHoles(ulong lotId)
		{
			Lot lot = LotManager.GetLot(lotId);

			if (lot == null)
			{
				return false;
			}

			// Counts rabbit holes that the residential filter rejects, that is, the ones that
			// would stand in the way of this lot being residential.
			List<RabbitHole> rabbitHoles = lot.GetObjects<RabbitHole>(IsNotValidResidentialLotObject);

			return (rabbitHoles != null) && (rabbitHoles.Count > 0);
		}

		/// <summary>
		/// Static variant that always deletes invalid objects, then sets type and subtypes through
		/// SetLotType and refreshes services, jobs, meta autonomy and cached values. It does not
		/// touch the bin caches.
		/// </summary>
		public static bool ChangeLotType(Lot lot, LotType newType,
											CommercialLotSubType commercialSubType,
											ResidentialLotSubType residentialSubType)
		{
			if (ChangeLotTypeHelper(lot, true, newType, commercialSubType, residentialSubType))
			{
				lot.SetLotType(newType, residentialSubType, commercialSubType);
				Services.Services.ClearServicesForLot(lot);

				Occupation.ValidateJobConsistencyWithLotType(lot);

				lot.CalculateMetaAutonomyTypeAndConsiderAddingToPublicMetaObjects();

				lot.UpdateCachedValues();

				return true;
			}

			return false;
		}

		/// <summary>
		/// Instance variant used by the UI. The subtype of the other family is forced to invalid; a
		/// commercial change with kCommInvalid returns false with nothing changed. The lot and
		/// community caches are built first so the lot's entry can be moved between them.
		/// </summary>
		public bool ChangeLotType(ulong lotId, bool deleteInvalidObjects, LotType newType,
											CommercialLotSubType commercialSubType,
											ResidentialLotSubType residentialSubType)
		{
			Lot lot = LotManager.GetLot(lotId);
			if (lot == null)
			{
				return false;
			}

			if (newType == LotType.Residential)
			{
				// Since we are in residential space, purge all commercial information
				commercialSubType = CommercialLotSubType.kCommInvalid;
			}
			else
			{
				// Since we are in commercial space, purge all residential information
				residentialSubType = ResidentialLotSubType.kLotInvalid;
			}

			// For example, newType Commercial with commercialSubType kCommInvalid skips the whole
			// block and returns false.
			if (newType == LotType.Residential || commercialSubType != CommercialLotSubType.kCommInvalid)
			{
				if (!ChangeLotTypeHelper(lot, deleteInvalidObjects, newType, commercialSubType, residentialSubType))
				{
					return false;
				}

				GetInWorldCommunityLotBinInfoList();
				GetInWorldLotBinInfoList();

				// Set what a lot can be.
				lot.LotType = newType;
				lot.CommercialLotSubType = commercialSubType;
				lot.ResidentialLotSubType = residentialSubType;

				// Keep the bin entries in the right list for the new lot type.

				// Is Community Lot
				if (lot.IsCommunityLot)
				{
					// A lot that became community has its entry moved from the lot list to the
					// community list, if it was found there, and marked with the commercial-lot
					// filter.
					UIBinInfo miscEntry = FindLotBinInfo(lotId);
					bool isInWorldLotBin = true;

					if (miscEntry == null)
					{
						// if not in the lot bin, check the community bin.
						isInWorldLotBin = false;
						miscEntry = FindCommunityLotBinInfo(lotId);
					}

					if (miscEntry != null)
					{
						miscEntry.LotTypeFilter = (uint)MaptagTypes.CommercialLot;
						miscEntry.LotType = newType;
						miscEntry.CommercialLotSubType = commercialSubType;
						miscEntry.ResidentialLotSubType = residentialSubType;
						if (isInWorldLotBin)
						{
							mInWorldLotBin.Remove(miscEntry);
							mInWorldCommunityLotBin.Add(miscEntry);
						}
					}
				}
				else // Is not.
				{
					UIBinInfo communityEntry = FindCommunityLotBinInfo(lotId);
					bool isInWorldCommunityLotBin = true;

					if (communityEntry == null)
					{
						// if not in community bin, check the lot bin.
						isInWorldCommunityLotBin = false;
						communityEntry = FindLotBinInfo(lotId);
					}

					if (communityEntry != null)
					{
						// An entry moving back to the lot list is marked Empty only when the world
						// reports the lot empty and it has no objects; otherwise it is marked
						// residential.
						if (World.LotIsEmpty(lotId) && lot.IsLotEmptyFromObjects())
						{
							communityEntry.LotTypeFilter = (uint)MaptagTypes.Empty;
						}
						else
						{
							communityEntry.LotTypeFilter = (uint)MaptagTypes.ResidentialLot;
						}
						communityEntry.LotType = newType;
						communityEntry.CommercialLotSubType = commercialSubType;
						communityEntry.ResidentialLotSubType = residentialSubType;
						if (isInWorldCommunityLotBin)
						{
							mInWorldCommunityLotBin.Remove(communityEntry);
							mInWorldLotBin.Add(communityEntry);
						}
					}
				}

				// Yields once before EnsureLotObjects adds what the new type requires.
				Simulator.Sleep(0);

				lot.EnsureLotObjects();

				Services.Services.ClearServicesForLot(lot);

				Occupation.ValidateJobConsistencyWithLotType(lot);

				lot.UpdateCachedValues();

				return true;
			}

			return false;
		}

		/// <summary>
		/// Collects the objects that are invalid for the new type. A vacation resort also counts
		/// investable rabbit holes as invalid and gets a resort manager created here, before the
		/// deletion check. If invalid objects exist and deletion is off, returns false and the lot
		/// keeps its objects.
		/// </summary>
		private static bool ChangeLotTypeHelper(Lot lot, bool deleteInvalidObjects, LotType newType,
											CommercialLotSubType commercialSubType,
											ResidentialLotSubType residentialSubType)
		{
			List<GameObject> invalidObjects;
			if (newType == LotType.Commercial)
			{
				invalidObjects = lot.GetObjects<GameObject>(IsNotValidCommunityLotObject);

				if (commercialSubType == CommercialLotSubType.kLotVacationResort)
				{
					List<RabbitHole> rabbitHoles = lot.GetObjects<RabbitHole>(IsInvestable);

					foreach (RabbitHole hole in rabbitHoles)
					{
						invalidObjects.Add(hole);
					}


					if (lot.ResortManager == null)
					{
						lot.ResortManager = new ResortManager(lot);
					}
				}
			}
			else
			{
				invalidObjects = lot.GetObjects<GameObject>(IsNotValidResidentialLotObject);
			}

			if (invalidObjects != null && invalidObjects.Count > 0)
			{
				if (deleteInvalidObjects)
				{
					foreach (GameObject obj in invalidObjects)
					{
						int actorIndex = 0;
						bool activeActor = false;
						// Each Sim using the object is reset and its interactions with the object
						// purged; the sim yields once afterwards if any Sim was found.
						while (obj.ActorsUsingMe.Count > actorIndex)
						{
							Sim resetSim = obj.ActorsUsingMe[actorIndex];

							if (resetSim != null)
							{
								resetSim.SetObjectToReset();
								resetSim.InteractionQueue.PurgeInteractions(obj);
								activeActor = true;
							}
							actorIndex++;
						}
						if (activeActor)
						{
							Simulator.Sleep(0);
						}

						// The object is permanently removed from the lot and then destroyed.
						lot.RemoveObjectFromLot(obj.ObjectId, true/*PermanentlyDelete*/);
						obj.Destroy();
					}

					// The lot's large thumbnail key is built from the lot id and invalidated, then
					// thumbnails are rebuilt directly.
					ThumbnailKey thumbnailKey = new ThumbnailKey(new ResourceKey(lot.LotId, 1131408972u, 0), ThumbnailSize.Large);
					ThumbnailManager.InvalidateThumbnail(thumbnailKey);
					UpdateDirtyLotThumbnailsTask(true);
				}
				else
				{
					return false;
				}
			}

			// Checks the lot's current subtype, before the caller applies the new one.
			if (lot.CommercialLotSubType == CommercialLotSubType.kLotVacationResort)
			{
				foreach (IResortBuffetTable buffetTable in lot.GetObjects<IResortBuffetTable>())
				{
					buffetTable.ClearTable();
				}
			}

			// In edit-town state, Sims are kicked off the lot being retyped.
			if (GameStates.IsEditTownState)
			{
				BinCommon.KickSimsOffLot(lot, true);
			}

			return true;
		}

		/// <summary>
		/// Empty means the world reports no content and either no Lot object exists or it has no
		/// objects.
		/// </summary>
		public bool LotIsEmpty(ulong lotId)
		{
			if (World.LotIsEmpty(lotId))
			{
				Lot lot = LotManager.GetLot(lotId);
				if (lot == null || lot.IsLotEmptyFromObjects())
				{
					return true;
				}
			}
			return false;
		}

		public bool LotIsOwned(ulong lotId)
		{
			Lot lot = LotManager.GetLot(lotId);
			// Requires a residential lot whose subtype is kOwnedLot and whose IsOwned is set;
			// unlike IsLotOwned, the active household plays no part.
			return lot != null && (lot.IsResidentialLot && lot.ResidentialLotSubType == ResidentialLotSubType.kOwnedLot &&
				lot.IsOwned);
		}

		public bool LotIsHomeOfVacationingFamily(ulong lotId)
		{
			Lot lot = LotManager.GetLot(lotId);
			return lot != null && lot.IsHomeLotOfVacationingFamily;
		}

		public void SetLotLocked(ulong lotId, bool locked)
		{
			Lot lot = LotManager.GetLot(lotId);
			if (lot != null)
			{
				// Locking a lot means disabling build/buy on it.
				lot.BuildBuyEnabledOnLot = !locked;
			}
		}

		/// <summary>
		/// Only non-empty community lots can report locked; empty and residential lots return false
		/// whatever their build/buy setting.
		/// </summary>
		public bool IsLotLocked(ulong lotId)
		{
			Lot lot = LotManager.GetLot(lotId);

			if (lot!=null)
			{
				if (!World.LotIsEmpty(lotId) || !lot.IsLotEmptyFromObjects())
				{
					if (lot.IsCommunityLot)
					{
						return !lot.BuildBuyEnabledOnLot;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// True when the active household's real-estate manager lists this lot as a property.
		/// </summary>
		public bool IsLotOwned(ulong lotId)
		{
			Household household = Household.ActiveHousehold;
			if (household != null)
			{
				Lot playLot = LotManager.GetLot(lotId);
				if (playLot != null)
				{
					RealEstateManager reManager = household.RealEstateManager;
					if (reManager != null)
					{
						return (reManager.FindProperty(playLot) != null);
					}
				}
			}
			return false;
		}

		///<summary>
		/// Move a household from the specified Game Bin entry into the specified in-world lot.
		/// </summary>
		public PlaceResult PlaceFromGameBin(UIBinInfo info, ulong lotId, PlaceAction action)
		{
			// SourceMissing is returned for an unknown lot id and LotAlreadyOccupied for a lot
			// with a household. Entries without a household give Impossible. An entry with a LotId
			// brings its lot contents along; otherwise only the household is placed.
			PlaceResult result = PlaceResult.Impossible;
			Lot lot = LotManager.GetLot(lotId);
			if (lot != null)
			{
				if (lot.Household != null)
				{
					return PlaceResult.LotAlreadyOccupied;
				}


				// Builds the household cache so the Add after a successful placement has a list to
				// add to.
				GetInWorldHouseholdBinInfoList();

				result = PlaceResult.Impossible;
				if (info.HouseholdId != ulong.MaxValue)
				{
					BinCommon.KickSimsOffLot(lot, true);

					if (info.LotId != ulong.MaxValue)
					{
						result = BinCommon.PlaceHouseholdAndContentsFromGameBin(info.ContentId, lot, action);
					}
					else
					{
						result = BinCommon.PlaceHouseholdFromGameBin(info.ContentId, lot, action);
					}

					// Transfer household from game bin to in-world bin on success.
					if (result == PlaceResult.Success)
					{
						// On success the entry moves lists: it leaves the game bin, listeners are
						// told, and a new in-world entry for the placed household is added.
						mGameBin.Remove(info);
						if (mGameBinChanged != null)
						{
							mGameBinChanged(this, null); // Let world know to refresh Game Bin too
						}

						info = BinCommon.CreateInWorldBinInfo(lot.Household, lot);
						if (info != null)
						{
							mInWorldHouseholdBin.Add(info);
						}
					}
				}
			}
			else
			{
				return PlaceResult.SourceMissing;
			}

			return result;
		}

		///<summary>
		/// Merge a household from the specified Export Bin entry into the specified
		/// in-world lot.
		/// </summary>
		public PlaceResult PlaceFromExportBin(UIBinInfo info, ulong lotId, PlaceAction action)
		{
			// Shows the merge confirmation dialog by default.
			return PlaceFromExportBin(info, lotId, action, true);
		}

		///<summary>
		/// Merge a household from the specified Export Bin entry into the specified
		/// in-world lot.
		/// </summary>
		public PlaceResult PlaceFromExportBin(UIBinInfo info, ulong lotId, PlaceAction action, bool showConfirmDialog)
		{
			// An occupied lot merges the export household in and returns that result directly,
			// without new bin entries. An empty lot is cleared and filled from the export
			// contents, which are then flushed. Impossible is returned when the entry has no
			// export contents.
			PlaceResult result = PlaceResult.Impossible;
			Lot lot = LotManager.GetLot(lotId);
			if (lot != null)
			{
				ExportBinContents contents = FindExportBinContents(info.ContentId);
				if (contents != null)
				{
					GetInWorldHouseholdBinInfoList();
					GetInWorldLotBinInfoList();

					Sim movedInSim = null;
					// If there's already someone living at the destination, merge in.
					// Otherwise move in and (optionally) load the saved lot itself.
					if (lot.Household != null)
					{
						return BinCommon.MergeHouseholdFromExportBin(contents, lot, showConfirmDialog);
					}
					else
					{
						BinCommon.KickSimsOffLot(lot, true);

						ProgressDialog.Show(Localization.LocalizeString("Ui/Caption/Global:Processing"));

						result = BinCommon.PlaceFromExportBin(contents, lot, action, true, ref movedInSim);
						contents.Flush();

						// Add the placed lot to the in-world bins
						UIBinInfo lotInfo = BinCommon.CreateInWorldBinInfo(lot.Household, lot);
						if (lotInfo != null)
						{
							// Entries with a household go to the household list and the others to
							// the lot list.
							if (info.HouseholdId != ulong.MaxValue)
							{
								mInWorldHouseholdBin.Add(lotInfo);
							}
							else
							{
								mInWorldLotBin.Add(lotInfo);
							}
						}

						ProgressDialog.Close();
					}
				}
			}
			else
			{
				return PlaceResult.SourceMissing;
			}

			return result;
		}

		///<summary>
		/// Share a household from the specified Export Bin entry.
		/// </summary>
		public bool ShareFromExportBin(UIBinInfo info, string shareName, string shareDescription)
		{
			// Returns false when the entry is not in the export bin.
			ExportBinContents contents = BinModel.Singleton.FindExportBinItem(info.ContentId);
			return contents != null ? BinCommon.ShareFromExportBin(contents, shareName, shareDescription) : false;
		}

		///<summary>
		/// Removing a household from the specified Export Bin entry.
		/// </summary>
		public bool DeleteFromExportBin(UIBinInfo info)
		{
			return BinModel.Singleton.DeleteFromExportBin(info);
		}

		///<summary>
		/// Hide a package from the specified Export Bin entry.
		/// </summary>
		public bool HidePackegeFromExportBin(UIBinInfo info)
		{
			return BinModel.Singleton.HidePackegeFromExportBin(info);
		}

		public bool UnhideAllExportBinPackages()
		{
			return BinModel.Singleton.UnhideAllExportBinPackages();

		}
		public bool IsAnyExportBinPackageHidden()
		{
			return BinModel.Singleton.IsAnyExportBinPackageHidden();
		}

		///<summary>
		/// Export the household given by the specified in-world bin entry to an external
		/// package and add it to the export bin.
		/// </summary>
		public ulong ExportHouseholdFromWorld(UIBinInfo info, bool withLotContents)
		{
			// Returns the new export-bin content id, or UInt64.MaxValue when the household is
			// unknown or export produced no package.
			Household household = Household.Find(info.HouseholdId);
			if (household != null)
			{
				string packageName = Bin.Singleton.ExportHousehold(household, withLotContents);
				if (packageName != null)
				{
					return AddExportedItem(packageName);
				}
			}
			return UInt64.MaxValue;
		}

		/// <summary>
		/// True when any Sim in the household has a transformation buff.
		/// </summary>
		public bool HouseholdHasTransformedSims(UIBinInfo info)
		{
			Household household = Household.Find(info.HouseholdId);

			if (household != null)
			{
				foreach (Sim sim in household.Sims)
				{
					if (sim.DoesSimHaveTransformationBuff())
					{
						return true;
					}
				}
			}

			return false;
		}

		///<summary>
		/// Export the household given by the specified in-world bin entry to an external
		/// package, add it to the export bin and share it under the given name and description.
		/// </summary>
		public bool ExportAndShareInWorldHousehold(UIBinInfo info, bool withLotContents, string shareName, string shareDescription)
		{
			// Exports the household to a package and adds it to the export bin, then
			// header-imports that entry, renames it with the share name and description, and
			// writes the package again. The household object held by the imported contents is
			// cleaned up and destroyed before the contents are flushed. The lot branch also
			// renames the household inside the lot contents.
			bool success = false;
			string packageName = null;
			Household household = Household.Find(info.HouseholdId);
			if (household != null)
			{
				packageName = Bin.Singleton.ExportHousehold(household, withLotContents);
				if (packageName != null)
				{
					ulong contentId = AddExportedItem(packageName);
					ExportBinContents contents = FindExportBinContents(contentId);
					if (contents != null)
					{
						if (!withLotContents)
						{
							contents.Import(/*headerOnly*/true);
							HouseholdContents householdContents = contents.HouseholdContents;
							householdContents.Name = shareName;
							householdContents.Description = shareDescription;
							success = DownloadContent.ExportHousehold(packageName, householdContents);

							if (householdContents.Household != null)
							{
								householdContents.Household.CleanupRelationships();
								householdContents.Household.Destroy();
							}
							contents.Flush();
						}
						else
						{
							contents.Import(/*headerOnly*/true);
							LotContents lotContents = contents.LotContents;
							lotContents.ContentName = shareName;
							lotContents.Description = shareDescription;

							if (lotContents.Household != null)
							{
								lotContents.Household.Name = shareName;
								lotContents.Household.Description = shareDescription;
							}

							success = DownloadContent.ExportLot(packageName, lotContents);

							if (lotContents.Household != null)
							{
								lotContents.Household.Household.CleanupRelationships();
								lotContents.Household.Household.Destroy();
							}

							contents.Flush();
						}
					}
				}
			}
			return success;
		}

		///<summary>
		/// Export the lot given by the specified in-world bin entry to an external package
		/// and add it to the export bin.
		/// </summary>
		public ulong ExportLotFromWorld(UIBinInfo info)
		{
			string packageName = null;
			Lot lot = LotManager.GetLot(info.LotId);
			if (lot != null)
			{
				// Objects owned by households on other lots are sent to those households before
				// the lot is written to a package.
				SendObjectsToProperLot(lot);
				packageName = Bin.Singleton.ExportLot(lot);
				if (packageName != null)
				{
					return AddExportedItem(packageName);
				}
			}
			return UInt64.MaxValue;
		}

		///<summary>
		/// Export a household from the Game Bin communicated by the specified Game Bin
		/// entry to an external package. The household remains in the Game Bin after
		/// export.
		///</summary>
		public ulong ExportFromGameBin(UIBinInfo info)
		{
			string packageName = null;
			// A LotId marks a lot entry; both kinds are looked up in the game bin by ContentId.
			// The entry stays in the game bin.
			if (info.LotId != UInt64.MaxValue) // lot
			{
				LotContents lot = Bin.Singleton.FindLot(info.ContentId);
				if (lot != null)
				{
					packageName = Bin.Singleton.ExportLot(lot);
				}
			}
			else
			{
				HouseholdContents household = Bin.Singleton.FindHousehold(info.ContentId);
				if (household != null)
				{
					packageName = Bin.Singleton.ExportHousehold(household);
				}
			}

			if (packageName != null)
			{
				return AddExportedItem(packageName);
			}

			return ulong.MaxValue;
		}

		///<summary>
		/// Remove contents from the Game Bin.
		/// </summary>
		public bool DeleteFromGameBin(UIBinInfo info)
		{
			// The entry leaves the cache and listeners are told whether or not the bin deletion
			// succeeded.
			mGameBin.Remove(info);
			bool success = BinCommon.DeleteGameBinItem(info.ContentId);
			if (mGameBinChanged != null)
			{
				mGameBinChanged(this, null); // Let world know to refresh Game Bin too
			}
			return success;
		}

		///<summary>
		/// Add an external package to the export bin. Return the corresponding
		/// export bin content ID if added successfully, otherwise ulong.MaxValue.
		/// </summary>
		private ulong AddExportedItem(string packageName)
		{
			// Returns the export-bin content id, or ulong.MaxValue if the package was not added.
			return BinModel.Singleton.AddToExportBin(packageName);
		}

		///<summary>
		/// Determine whether or not a household can be modified.
		///</summary>
		public bool CanModifyHousehold(UIBinInfo info)
		{
			// Allows editing only when the household has a teen or older and no Grim Reaper or
			// child-abuse social worker is active or requested on its home lot. A dead Sim blocks
			// it unless it is a playable ghost. A refusal shows a message; an unknown household is
			// allowed.
			Household household = Household.Find(info.HouseholdId);

			if (household != null)
			{
				bool legalOperation = false;
				foreach (SimDescription simDescription in household.SimDescriptions)
				{
					// The household needs at least one teen or older.
					if (simDescription.TeenOrAbove)
					{
						legalOperation = true;
					}
				}

				Lot activeLot = household.LotHome;
				if (activeLot != null)
				{
					if (GrimReaper.Instance != null)
					{
						// Not while the reaper is active or requested on the lot.
						if (GrimReaper.Instance.IsAnySimActiveOnLot(activeLot) ||
							GrimReaper.Instance.IsServiceRequested(activeLot))
						{
							legalOperation = false;
						}
					}
					// Not while a Sim on the lot is dead, unless a playable ghost.
					if (activeLot.Household != null)
					{
						foreach (SimDescription houseSim in activeLot.Household.AllSimDescriptions)
						{
							if (houseSim.DeathStyle != SimDescription.DeathType.None)
							{
								if ((houseSim.IsGhost != true) || !houseSim.IsPlayableGhost)
								{
									legalOperation = false;
								}
							}
						}
					}
					if (SocialWorkerChildAbuse.Instance != null)
					{
						// Not while the social worker is active or requested on the lot.
						if (SocialWorkerChildAbuse.Instance.IsAnySimActiveOnLot(activeLot) ||
							SocialWorkerChildAbuse.Instance.IsServiceRequested(activeLot))
						{
							legalOperation = false;
						}
					}
				}

				if (!legalOperation)
				{
					SimpleMessageDialog.Show(null, Localization.LocalizeString("Ui/Caption/GameEntry/EditTown:CantModify"));
					return false;
				}
			}
			return true;
		}

		public void SelectNeighborhoodPloppableProduct(uint toolID, BuildBuyProduct product)
		{
			// A null product selects the tool with a zero resource key. Events then go to user
			// tools until UpdateView hands them back to the game.
			UserToolUtils.UserToolGeneric(toolID, product != null ? product.ProductResourceKey : new ResourceKey(0, 0, 0));
			UIManager.GetSceneWindow().StartForwardingEventsToUserTools();
		}

		///<summary>
		/// Find the currently occupied lot for the given object. This is slow,
		/// and thus must be cached for any repeat references.
		/// </summary>
		public UInt64 GetLotForObject(UInt64 objectId)
		{
			// The id is tried as an object guid first and otherwise as a lot id. World lots count
			// as no lot and give UInt64.MaxValue.
			GameObject gameObject = GameObject.GetObject(new ObjectGuid(objectId));
			Lot foundLot = null;
			if (gameObject != null)
			{
				foundLot = gameObject.LotCurrent;
			}
			else
			{
				foundLot = LotManager.GetLot(objectId);
			}
			if (foundLot != null && !foundLot.IsWorldLot)
			{
				return foundLot.LotId;
			}
			return UInt64.MaxValue;
		}

		public LotValidity GetLotValidity(ulong lotId)
		{
			// Validity comes from the maptag manager's current filter.
			return GameEntryMaptagManager.Instance.GetLotValidityForCurrentFilter(lotId);
		}

		/// <summary>
		/// Returns 0 when the contents or the lot cannot be found. Unrounded sizes are compared: 1
		/// rotation when the content's longer side is at least the lot's shorter side, otherwise 3.
		/// Content 20×20 on a 20×30 lot gives 20 ≥ 20, so 1.
		/// </summary>
		public int CountRotationsForPlacement(ulong contentId, ulong lotId)
		{
			
			ExportBinContents binContents = FindExportBinContents(contentId);
			Vector2 placementDims;
			if (binContents != null)
			{
				placementDims = 
					new Vector2((float)binContents.LotContentsSizeX, (float)binContents.LotContentsSizeY);
			}
			else
			{
				// This will only work for the preset lots since they are in the Game Bin with a Lot ID.
				LotContents cachedPlayLot = Bin.Singleton.FindLot(contentId);
				if (cachedPlayLot == null)
				{
					return 0;
				}
				placementDims = new Vector2((float)cachedPlayLot.SizeX, (float)cachedPlayLot.SizeY);
	
			}

			Lot lot = LotManager.GetLot(lotId);

			if (lot == null)
			{
				return 0;
			}

			Vector2 destinationDimensions = BinCommon.GetLotDimensions(lot);

			return (Math.Max(placementDims.x, placementDims.y) >= Math.Min(destinationDimensions.x, destinationDimensions.y)) ? 1 : 3;
		}

		public bool LotContentsWillFit(UIBinInfo info, ulong destinationLot)
		{
			if (info == null)
			{
				return false;
			}

			Lot lot = LotManager.GetLot(destinationLot);

			if (lot == null)
			{
				return false;
			}

			Vector2 destinationDimensions = BinCommon.GetLotDimensions(lot);
			Vector2 contentDim = new Vector2(info.LotSizeX, info.LotSizeY);

			// Sides are rounded half-up by adding 0.5 before truncating, then the smaller and
			// larger sides are compared separately. Content 19.6×30.2 becomes 20×30 and fits a
			// 20×30 lot.
			int smallerContentDimension = (int)(Math.Min(contentDim.x, contentDim.y) + 0.5f);
			int biggerContentDimension = (int)(Math.Max(contentDim.x, contentDim.y) + 0.5f);
			int smallerLotDimension = (int)(Math.Min(destinationDimensions.x, destinationDimensions.y) + 0.5f);
			int biggerLotDimension = (int)(Math.Max(destinationDimensions.x, destinationDimensions.y) + 0.5f);

			return ((smallerContentDimension <= smallerLotDimension) && (biggerContentDimension <= biggerLotDimension));
		}

		public bool IsActiveInfo(UIBinInfo info)
		{
			// An entry is active if it names the selected Sim's home lot or that lot's household.
			if (ActiveLot != null)
			{
				if (info.LotId == ActiveLot.LotId)
				{
					return true;
				}

				if (ActiveLot.Household != null)
				{
					if (info.HouseholdId == ActiveLot.Household.HouseholdId)
					{
						return true;
					}
				}
			}
			return false;
		}

		public bool IsDescendantInfo(UIBinInfo info)
		{
			// False for an unknown lot; otherwise whether the lot is a future descendant lot.
			Lot lot = LotManager.GetLot(info.LotId);
			if(lot == null)
			{
				return false;
			}
			return lot.IsFutureDescendantLot;
		}

		/// <summary>
		/// Switches to editing the given world, then does the same lot refresh and route replan as
		/// ExitEditTown.
		/// </summary>
		public void EditOtherWorld(WorldName world)
		{
			GameStates.EditWorld(world, false);

			LeavingUpdate();

			// do this here because after initial load, we don't always replan
			LotManager.ForceReplanOfAllSimRoutes();
		}

		/// <summary>
		/// Empty in WB edit mode. Otherwise the current world is listed when travelling, and
		/// further destinations are added per installed pack.
		/// </summary>
		public List<WorldName> GetAvailableLocations()
		{
			List<WorldName> locations = new List<WorldName>();

			if (!World.IsEditInGameFromWBMode())
			{
				if (GameUtils.IsAnyTravelBasedWorld())
				{
					locations.Add(WorldName.WD_Current);
				}

				if (GameUtils.IsInstalled(ProductVersion.EP1))
				{
					locations.Add(WorldName.WD_LBR_Current);
					locations.Add(WorldName.WD_QIB_Current);
					locations.Add(WorldName.WD_RIV_Current);
				}

				if (GameUtils.IsInstalled(ProductVersion.EP9))
				{
					locations.Add(WorldName.MainStreetWorldDescription);
				}

				if (GameUtils.IsInstalled(ProductVersion.EP11))
				{
					locations.Add(WorldName.FutureWorldDescription);
				}
			}

			return locations;
		}

		public bool IsCurrentWorldActive()
		{
			// When both edit-town and travel data are null, no other town is being edited, so the
			// current world counts as active.
			if (GameStates.AreEditTownAndTravelDataBothNull)
			{
				return true;
			}

			return !GameStates.IsEditingOtherTown;
		}

		public bool IsValidActiveHouseholdAtHome()
		{
			// True when there is an active Sim or a family has been selected at home.
			return Sim.ActiveActor != null || GameStates.HasAFamilyBeenSeclectedAtHome;
		}

		public bool IsNeighborPetAdoption(ulong lotId)
		{
			// False without ProductVersion.EP5; otherwise the pet adoption check decides for the
			// lot.
			if (!GameUtils.IsInstalled(ProductVersion.EP5))
			{
				return false;
			}
			Lot lot = LotManager.GetLot(lotId);
			return PetAdoption.IsNeighborPetAdoptionOnLot(lot);
		}

		public HouseboatSize GetHouseboatSizeOnPort(ulong lotId)
		{
			// HouseboatSize.Invalid when the lot is unknown or has no port houseboat.
			Lot lot = LotManager.GetLot(lotId);
			Houseboat houseboat = lot == null ? null : lot.GetPortHouseboat();
			if (houseboat != null)
			{
				return houseboat.Size;
			}
			return HouseboatSize.Invalid;
		}

		public ulong ChangeHouseboatSizeOnPort(ulong lotId, HouseboatSize size)
		{
			// Returns 0 when the lot or its gangway is missing, otherwise the gangway's result.
			Lot lot = LotManager.GetLot(lotId);
			Gangway gangway = lot == null ? null : lot.GetGangway();
			if (gangway == null)
			{
				return 0;
			}
			return gangway.ChangeHouseboatSize(size);
		}

		public void DestroyHouseboatLot(ulong lotId)
		{
			// Deletes the houseboat lot through the world directly, with no lookup here.
			World.DeleteHouseboatLot(lotId);
		}

		public bool IsPortObstructed(ulong lotId)
		{
			Lot lot = LotManager.GetLot(lotId);
			if (lot == null)
			{
				return false;
			}
			Gangway gangway = lot.GetGangway();
			if (gangway == null)
			{
				return false;
			}
			// The search centers on the gangway footprint at sea level with a radius of 0.75 times
			// the footprint diagonal: extents (0,0) to (4,3) give center (2, 1.5) and radius 0.75
			// × 5 = 3.75. Any other houseboat within that range whose current lot is this lot
			// counts as an obstruction.
			Vector2 l, u;
			sbyte d;
			if (!gangway.GetFootprintExtents(1263281558u, out l, out u, out d))
			{
				return false;
			}
			float x = 0.5f * (l.x + u.x);
			float y = World.GetSeaLevel();
			float z = 0.5f * (l.y + u.y);
			Vector3 position = new Vector3(x, y, z);
			float radius = 0.75f * (u - l).Length();
			GameObject[] houseboats = Queries.GetObjects<Houseboat>(position, radius);
			foreach (GameObject gobj in houseboats)
			{
				if (gobj.ObjectId == gangway.HouseboatId)
				{
					continue; // skip ourselves.
				}
				if (gobj.LotCurrent == lot)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Occupied means the port's houseboat has a lot with a household living on it.
		/// </summary>
		public bool IsPortOccupied(ulong lotId)
		{
			Lot lot = LotManager.GetLot(lotId);
			if (lot == null)
			{
				return false;
			}
			Houseboat houseboat = lot.GetPortHouseboat();
			if (houseboat == null)
			{
				return false;
			}
			Lot boatLot = houseboat.GetHouseboatLot();
			if (boatLot == null)
			{
				return false;
			}
			if (boatLot.Household == null)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// True when the lot exists and has a gangway.
		/// </summary>
		public bool HasGangwayObject(ulong lotId)
		{
			Lot lot = LotManager.GetLot(lotId);
			if (lot == null)
			{
				return false;
			}
			Gangway gangway = lot.GetGangway();
			if (gangway != null)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// int.MaxValue is returned with no selection, with the move-object tool, or when the
		/// selection has no household. With the move/rotate tool the lot's empty worth and extra
		/// property value are added: funds 10000, worth 5000 and an extra value of 1200.7 give
		/// 10000 + 5000 + 1200 = 16200.
		/// </summary>
		public int CurrentFunds
		{
			get
			{
				if (mCurrentSelection != null &&
					EditTownTool.CurrentTool.ToolType != EditTownTool.Type.MoveObject)
				{
					int funds = mCurrentSelection.HouseholdFunds;

					if (EditTownTool.CurrentTool.ToolType == EditTownTool.Type.MoveRotate)
					{
						funds += World.GetEmptyLotWorth(mCurrentSelection.LotId);
						funds += (int)World.GetLotAdditionalPropertyValue(mCurrentSelection.LotId);
					}
					if (mCurrentSelection.HouseholdId != ulong.MaxValue)
					{
						return funds;
					}
				}
				return int.MaxValue;
			}
		}

		/// <summary>
		/// Size is taken from the export bin, then a game-bin preset lot, then the live lot;
		/// Vector2.OutOfWorld means none was found or the move-object tool is active.
		/// </summary>
		public Vector2 PlacementSize
		{
			get
			{
				if (mCurrentSelection != null &&
					EditTownTool.CurrentTool.ToolType != EditTownTool.Type.MoveObject)
				{
					ExportBinContents placement = FindExportBinContents(mCurrentSelection.ContentId);
					if (placement != null)
					{
						return new Vector2((float)placement.LotContentsSizeX, (float)placement.LotContentsSizeY);
					}
					else if (mCurrentSelection.LotId != ulong.MaxValue)
					{
						// preset lot
						LotContents content = Bin.Singleton.FindLot(mCurrentSelection.ContentId);
						if (content != null)
						{
							return new Vector2((float)content.SizeX, (float)content.SizeY);
						}
						else
						{
							Lot lot = LotManager.GetLot(mCurrentSelection.LotId);
							if (lot != null)
							{
								return BinCommon.GetLotDimensions(lot);
							}
						}
					}
				}
				return Vector2.OutOfWorld;
			}
		}

		/// <summary>
		/// Uses the same lookup order as PlacementSize; false when nothing matches.
		/// </summary>
		public bool PlacingHouseboat
		{
			get
			{
				if (mCurrentSelection != null)
				{
					ExportBinContents placement = FindExportBinContents(mCurrentSelection.ContentId);
					if (placement != null)
					{
						return placement.IsHouseboatLot;
					}
					else if (mCurrentSelection.LotId != ulong.MaxValue)
					{
						// preset lot
						LotContents content = Bin.Singleton.FindLot(mCurrentSelection.ContentId);
						if (content != null)
						{
							return content.IsHouseboatLot;
						}
						else
						{
							Lot lot = LotManager.GetLot(mCurrentSelection.LotId);
							if (lot != null)
							{
								return lot.IsHouseboatLot();
							}
						}
					}
				}
				return false;
			}
		}

		/// <summary>
		/// The selected Sim's home lot, or null when no Sim is selected.
		/// </summary>
		public Lot ActiveLot
		{
			get
			{
				Lot activeLot = null;
				if (PlumbBob.SelectedActor != null)
				{
					activeLot = PlumbBob.SelectedActor.LotHome;
				}
				return activeLot;
			}
		}

		/// <summary>
		/// Null when nothing is selected or the selection has no lot id.
		/// </summary>
		public Lot SelectedLot
		{
			get {
				if (mCurrentSelection != null && mCurrentSelection.LotId != UInt64.MaxValue)
				{
					return LotManager.GetLot(mCurrentSelection.LotId);
				}
				return null;
			}
		}

		/// <summary>
		/// Null when nothing is selected or the selection has no household id.
		/// </summary>
		public Household SelectedHousehold
		{
			get {
				if (mCurrentSelection != null && mCurrentSelection.HouseholdId != UInt64.MaxValue)
				{
					return Household.Find(mCurrentSelection.HouseholdId);									
				}
				return null;
			}
		}

		public ExportBinContents FindCurrentSelectedExportBinContents()
		{
			// Null when nothing is selected, the selection has no content id, or it is not in the
			// export bin.
			if (mCurrentSelection != null && mCurrentSelection.ContentId != UInt64.MaxValue)
			{
				return FindExportBinContents(mCurrentSelection.ContentId);
			}
			return null;
		}

		//----------------------------------------------------------
		// Members
		//----------------------------------------------------------
		[PersistableStatic]
		static ProductVersion sEPVenuesPlaced = ProductVersion.BaseGame;
		const int kNumSecondsAfterBulldoze = 4;
		/// <summary>
		/// Lazy caches: null means the list must be rebuilt from BinCommon on next use.
		/// </summary>
		List<UIBinInfo> mGameBin;
		List<UIBinInfo> mInWorldLotBin;
		List<UIBinInfo> mInWorldHouseholdBin;
		List<UIBinInfo> mInWorldCommunityLotBin;

		/// <summary>
		/// While set, thumbnail update requests are stored in mDelayedUpdateDirtyLotThumbnailsMode:
		/// 0 for none, 1 for without screen capture, 2 for with.
		/// </summary>
		bool mbDelayDirtyLotThumbnailsUpdate = false;
		uint mDelayedUpdateDirtyLotThumbnailsMode = 0;

		/// <summary>
		/// Static so the static SendObjectsToProperLot can raise it; UpdateView shows the notice
		/// and clears it.
		/// </summary>
		static bool sItemAddedToUserFlag = false;

		/// <summary>
		/// Set by SetCurrentSelection and SetSilentCurrentSelection.
		/// </summary>
		UIBinInfo mCurrentSelection = null;

		// Tell HUD model to refetch current household through its queue instead of
		// letting it transition to an undesireable household due to loss of the current.

		bool mSwitchingHousehold = false;
		/// <summary>
		/// Placement state shared from Begin to End or Cancel; the content id is ulong.MaxValue
		/// when nothing is being placed.
		/// </summary>
		Lot mPlacementLot = null;
		UIBinInfo mPlacementInfo = null;
		ulong mPlacementContent;
		bool mPlaceContentsWereLoaded = false;
		/// <summary>
		/// The lot's type and subtypes from before placement, restored by CancelPlaceLotContents.
		/// </summary>
		LotType mPrePlacementLotType;
		CommercialLotSubType mPrePlacementCommercialLotType;
		ResidentialLotSubType mPrePlacementResidentialLotType;

		/// <summary>
		/// Move/rotate state: the kicked-off Sims, the household moved out of the source lot, and
		/// the deselected Sim to reselect at the end.
		/// </summary>
		List<Sim> mMoveRotateSims = null;
		Household mMoveRotateHousehold = null;
		Sim mMoveRotateSelectedActor = null;
		/// <summary>
		/// Cached result of LotTypesToPrompt; null means it must be rebuilt.
		/// </summary>
		static Dictionary<CommercialLotSubType, string> sLotTypesToPlace = null;
		static bool sDoPlaceLotsWizard = false;

		/// <summary>
		/// Forced-location lots for the place-lots wizard, keyed by venue subtype.
		/// </summary>
		static Dictionary<CommercialLotSubType, EditTownPlaceTool.ForcedPlaceLotInfo> sForceLocationLotsToPlace = null;

		/// <summary>
		/// sLoadHeightMapData asks the next thumbnail task to load height-map data; sbHtMapLoaded
		/// records that it is loaded and must be unloaded.
		/// </summary>
		static bool sLoadHeightMapData = false;
		static bool sbHtMapLoaded = false;
	}
}
