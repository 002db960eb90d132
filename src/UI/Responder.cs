using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.DynamicChallenges;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.OnlineGiftingSystem;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Visa;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using Sims3.UI.GameEntry;
using Sims3.UI.Store;

namespace Sims3.Gameplay.UI
{
	/// <summary>
	/// This class implements the IResponder interface defined in UI.dll, which
	/// allows the UI to call into the gameplay assembly.
	/// It also provides the UI interface models (UiDataModels) that drive the game's UI.
	/// </summary>
	public class Responder : IResponder
	{
		// ********************** DECLARATIONS **********************

		// Singleton 'this'
		private static Responder gResponder = null;

		// General Models
		private BuildBuyModel mBuildBuyModel = null;
		private IShoppingModel mShoppingModel = null;
		private IServicesModel mServicesModel = null;
		private UiLocalizationModel mLocalizationModel = null;
		private ICameraModel mCameraModel = null;
		private ITutorialModel mTutorialManagerModel = null;

		// Store UI Model
		private StoreUIModel mStoreUIModel = null;

		// Heads Up Display Model
		private HudModel mHudModel = null;

		// Options Dialog UI Model
		private OptionsModel mOptionsModel = null;

		// Photography Dialog Model
		private PhotographyModel mPhotographyModel = null;

		// Main Menu Dialog Model
		private MainMenuModel mMainMenuModel = null;

		// Edit Town Mode Model
		private EditTownModel mEditTownModel = null;

		// Pie Menu
		private bool mPieMenuSupressed = false;

		// Expense Dialog Model
		private ExpenseDialogModel mExpenseDialogModel = null;


		// ********************** BOOT **********************

		// Boot Method - Creating the UiResponder that implements the IResponder interface.
		public static void Initialize()
		{
			// Only one responder is kept; calling Initialize again replaces the instance that
			// Instance and the UI both see.
			gResponder = new Responder();

			// The UI assembly reaches gameplay only through this reference, so it has to be set
			// before any UI code asks for a model.
			Sims3.UI.Responder.Instance = gResponder;
		}
		// Game Boot Method
		public static void GameStartup()
		{
			// Listen for sub state changes so that live mode stuff can happen
			InWorldState.InWorldSubStateChanging += InWorldSubStateChanging;
		}
		/// <summary>
		/// Game shutdown callback.
		/// </summary>
		public static void GameShutdown()
		{
			// Unsubscribe before clearing the models, so a sub state change that arrives during
			// shutdown doesn't rebuild a HUD or other model through the getters.
			InWorldState.InWorldSubStateChanging -= InWorldSubStateChanging;
			// GameShutdown assumes Initialize has already run; if it hasn't, gResponder is null
			// and this call throws.
			gResponder.Shutdown();
		}
		private void Shutdown()
		{
			// Clearing a field lets its getter build a new model on next access. Localization,
			// store, options, photography, main menu, edit town and expense models are not cleared
			// here, so the same instances carry over into the next game.
			mBuildBuyModel = null;
			mServicesModel = null;
			mShoppingModel = null;
			mCameraModel = null;
			mTutorialManagerModel = null;
			mHudModel = null;
		}


		#region Time Related Event Methods
		/// <summary>
		/// kInvalidHandle marks that no alarm is running, and it is the value both InitAlarm and
		/// ShutdownAlarm test against.
		/// </summary>
		static AlarmHandle sOnceAMinuteAlarmHandle = AlarmHandle.kInvalidHandle;
		/// <summary>
		/// Adds a repeating alarm that fires SimMinuteChanged once every sim minute,
		/// unless the alarm is already running.
		/// </summary>
		public static void InitAlarm()
		{
			// The guard stops a second repeating alarm from being added, which would make
			// SimMinuteChanged fire twice per sim minute.
			if (sOnceAMinuteAlarmHandle == AlarmHandle.kInvalidHandle)
			{
				// First fires one sim minute from now and then repeats every minute.
				// NeverPersisted keeps it out of saves, so InitAlarm has to be called again after
				// a load.
				sOnceAMinuteAlarmHandle = AlarmManager.Global.AddAlarmRepeating(1f, TimeUnit.Minutes, FireSimMinuteChanged, 1f, TimeUnit.Minutes,
				                                                                "UI: Once a minute tick.", AlarmType.NeverPersisted, null);
			}
		}
		/// <summary>
		/// Removes the once a minute alarm if it is running.
		/// </summary>
		public static void ShutdownAlarm()
		{
			if (sOnceAMinuteAlarmHandle != AlarmHandle.kInvalidHandle)
			{
				AlarmManager.Global.RemoveAlarm(sOnceAMinuteAlarmHandle);
				// Resetting the handle lets a later InitAlarm add the alarm again and makes a
				// second ShutdownAlarm do nothing.
				sOnceAMinuteAlarmHandle = AlarmHandle.kInvalidHandle;
			}
		}

		#endregion // Time Related Methods

		#region UI Data Models
		/// <summary>
		/// Singleton Cas Model instance for the UI, connected to CAS logic.
		/// </summary>
		public ICASModel CASModel
		{
			// This does not create anything; it returns whatever CASLogic currently holds, which
			// may be null.
			get { return Sims3.Gameplay.CAS.CASLogic.Instance; }
		}
		/// <summary>
		/// Singleton BuildBuy Model.
		/// </summary>
		public BuildBuyModel BuildBuyModel
		{
			get
			{
				// Lazy creation on first access. The check isn't locked, so it relies on callers
				// all running on one thread.
				if (mBuildBuyModel == null)
				{
					mBuildBuyModel = new BuildBuyModel();
				}
				return mBuildBuyModel;
			}
		}
		/// <summary>
		/// Singleton Shopping Model.
		/// </summary>
		public IShoppingModel ShoppingModel
		{
			get
			{
				if (mShoppingModel == null)
				{
					mShoppingModel = new Sims3.Gameplay.Abstracts.ShoppingModel();
				}
				return mShoppingModel;
			}
		}
		/// <summary>
		/// Singleton Career Selection Model, using CareerSelectionModel as its basis.
		/// </summary>
		public ICareerSelectionModel CareerSelectionModel
		{
			get { return Sims3.Gameplay.Careers.CareerSelectionModel.Singleton; }
		}
		/// <summary>
		/// Singleton Dreams and Promises Model.
		/// </summary>
		public IDreamsAndPromisesModel CreateDreamsAndPromisesModel()
		{
			// This model and the map tags model have explicit create and destroy calls. Their
			// getters return the current singleton and may give null before creation or after
			// destruction.
			return Sims3.Gameplay.DreamsAndPromises.DreamsAndPromisesModel.CreateSingleton();
		}
		public void DestroyDreamsAndPromisesModel()
		{
			Sims3.Gameplay.DreamsAndPromises.DreamsAndPromisesModel.DestroySingleton();
		}
		public IDreamsAndPromisesModel DreamsAndPromisesModel
		{
			get { return Sims3.Gameplay.DreamsAndPromises.DreamsAndPromisesModel.Singleton; }
		}
		/// <summary>
		/// Singleton Services Model.
		/// </summary>
		public IServicesModel ServicesModel
		{
			get
			{
				if (mServicesModel == null)
				{
					mServicesModel = new ServicesModel();
				}
				return mServicesModel;
			}
		}
		/// <summary>
		/// Singleton UI Localization Model, using UiLocalizationModel as its basis.
		/// </summary>
		public UiLocalizationModel UiLocalizationModel
		{
			get
			{
				if (mLocalizationModel == null)
				{
					mLocalizationModel = new UiLocalizationModel();
				}
				return mLocalizationModel;
			}
		}
		/// <summary>
		/// Singleton Store UI Model.
		/// </summary>
		public StoreUIModel StoreUIModel
		{
			get
			{
				if (mStoreUIModel == null)
				{
					mStoreUIModel = new StoreUIModel();
				}
				return mStoreUIModel;
			}
		}
		/// <summary>
		/// Singleton Opportunity Tracker Model, using OpportunityTrackerModel as its basis.
		/// </summary>
		public IOpportunityTrackerModel OpportunityTrackerModel
		{
			get { return Sims3.Gameplay.Opportunities.OpportunityTrackerModel.Singleton; }
		}
		/// <summary>
		/// Singleton Tutorial UI Model.
		/// </summary>
		public ITutorialModel TutorialModel
		{
			get
			{
				if (mTutorialManagerModel == null)
				{
					mTutorialManagerModel = new Sims3.Gameplay.Tutorial.TutorialModel();
				}
				return mTutorialManagerModel;
			}
		}
		// returning the UIresponder model 'this'
		public static Responder Instance	{	get { return gResponder;		}	}
		/// <summary>
		/// Singleton Clock Speed Model, that uses SimClockSpeedModel as its basis.
		/// </summary>
		public ISimClockSpeedModel ClockSpeedModel
		{
			get { return Gameflow.SimClockSpeedModel; }
		}
		/// <summary>
		/// The Build UI Model, using BuildBuyModel.
		/// </summary>
		public IBuildModel BuildModel
		{
			// Build and buy share one BuildBuyModel, so state set through one interface can be
			// seen through the other.
			get { return this.BuildBuyModel; }
		}
		/// <summary>
		/// The Buy UI Model, which also uses BuildBuyModel.
		/// </summary>
		public IBuyModel BuyModel
		{
			get { return this.BuildBuyModel; }
		}
		/// <summary>
		/// The Localization Model.
		/// </summary>
		public ILocalizationModel LocalizationModel
		{
			get { return this.UiLocalizationModel; }
		}
		/// <summary>
		/// The Store UI Model.
		/// </summary>
		public IStoreUIModel StoreUI
		{
			get { return this.StoreUIModel; }
		}
		/// <summary>
		/// Singleton Content managerment UI Model.
		/// </summary>
		public IContentManagerModel ContentManagerModel
		{
			get { return ContentManagerModelImpl.Instance; }
		}
		/// <summary>
		/// Singleton map tags model, returned as an IMapTagsModel.
		/// </summary>
		public IMapTagsModel MapTagsModel
		{
			get 
			{
				// The local variable exists only to convert to Sims3.UI.IMapTagsModel before the
				// value is returned.
				Sims3.UI.IMapTagsModel model = Sims3.Gameplay.MapTags.MapTagsModel.Singleton;
				return model;
			}
		}
		public IMapTagsModel CreateMapTagsModel()
		{
			return Sims3.Gameplay.MapTags.MapTagsModel.CreateSingleton();
		}
		public void DestroyMapTagsModel()
		{
			Sims3.Gameplay.MapTags.MapTagsModel.DestroySingleton();
		}
		/// <summary>
		/// Singleton Camera Model.
		/// </summary>
		public ICameraModel CameraModel
		{
			get
			{
				if (mCameraModel == null)
				{
					mCameraModel = new Sims3.Gameplay.Core.CameraModel();
				}
				return mCameraModel;
			}
		}
		/// <summary>
		/// Singleton Heads Up Display Model.
		/// </summary>
		public IHudModel HudModel
		{
			get
			{
				if (mHudModel == null)
				{
					mHudModel = new HudModel();
				}
				return mHudModel;
			}
		}
		/// <summary>
		/// Singleton Expense Dialog Model.
		/// </summary>
		public IExpenseDialogModel ExpenseDialogModel
		{
			get
			{
				if ( mExpenseDialogModel == null )
				{
					mExpenseDialogModel = new ExpenseDialogModel();
				}
					return mExpenseDialogModel;
			}
		}
		/// <summary>
		/// Singleton PlayFlow UI Model.
		/// </summary>
		public Sims3.UI.GameEntry.IPlayFlowModel PlayFlowModel
		{
			get { return Sims3.Gameplay.PlayFlowModel.Singleton; }
		}
		/// <summary>
		/// Singleton Bin Model.
		/// </summary>
		public IBinModel BinModel
		{
			get { return Sims3.Gameplay.BinModel.Singleton; }
		}
		/// <summary>
		/// Singleton Main Menu Model.
		/// </summary>
		public IMainMenuModel MainMenuModel
		{
			get
			{
				if (mMainMenuModel == null)
				{
					mMainMenuModel = new MainMenuModel();
				}
				return mMainMenuModel;
			}
		}
		/// <summary>
		/// Singleton Edit Town Model.
		/// </summary>
		public IEditTownModel EditTownModel
		{
			get
			{
				if (mEditTownModel == null)
				{
					mEditTownModel = new EditTownModel();
				}
				return mEditTownModel;
			}
		}
		/// <summary>
		/// Singleton Options UI Model.
		/// </summary>
		public IOptionsModel OptionsModel
		{
			get
			{
				if (mOptionsModel == null)
				{
					mOptionsModel = new OptionsModel();
				}
				return mOptionsModel;
			}
		}
		/// <summary>
		/// Singleton Live Drag Helper Model.
		/// </summary>
		public ILiveDragHelperModel LiveDragHelperModel
		{
			get { return Sims3.Gameplay.UI.LiveDragHelperModel.Singleton; }
		}
		/// <summary>
		/// Singleton Photography UI Model.
		/// </summary>
		public IPhotographyModel PhotographyModel
		{
			get
			{
				if (mPhotographyModel == null)
				{
					mPhotographyModel = new PhotographyModel();
				}
				return mPhotographyModel;
			}
		}
		// Singleton Real Estate UI Model.
		public IRealEstateModel RealEstateModel
		{
			get { return Sims3.Gameplay.UI.RealEstateModel.Instance; }
		}
		// Singleton Passport UI Model.
		public IPassportModel PassportModel
		{
			get { return Sims3.Gameplay.Passport.PassportModel.Instance; }
		}
		// Singleton Passport Wizard UI Model.
		public IPassportWizardModel PassportWizard
		{
			get { return PassportWizardModel.Instance; }
		}
		// Singleton Online Gifting Wizard UI Model.
		public IOnlineGiftingWizardModel OnlineGiftingWizardModel
		{
			get { return Sims3.Gameplay.OnlineGiftingSystem.OnlineGiftingWizardModel.Instance; }
		}
		// Singleton Online Gifting UI Model.
		public IOnlineGiftingModel OnlineGiftingModel
		{
			get { return Sims3.Gameplay.OnlineGiftingSystem.OnlineGiftingModel.Instance; }
		}
		// Singleton Connected Dialog UI Model.
		public IConnectedDialogModel ConnectedDialogModel
		{
			get { return Sims3.Gameplay.Passport.ConnectedDialogModel.Instance; }
		}
		// Challenges Tab Model.
		public IChallengesTabModel ChallengesTabModel
		{
			get { return Sims3.Gameplay.DynamicChallenges.ChallengesTabModel.Instance; }
		}
		// Adjust Trait Chip UI Model.
		public IAdjustTraitChipModel AdjustTraitChipModel
		{
			get { return Sims3.Gameplay.UI.AdjustTraitChipModel.Instance; }
		}
		// Singleton Smartphone Model.
		public ISmartphoneModel SmartphoneModel
		{
			get { return Sims3.Gameplay.SmartphoneModel.Instance; }
		}
		// Singleton Blog App UI Model.
		public IBlogAppModel BlogAppModel
		{
			get { return Sims3.Gameplay.BlogAppModel.Instance; }
		}
		// Singleton Transmorgrifier App UI Model.
		public ITransmorgrifierAppModel TransmorgrifierAppModel
		{
			get { return Sims3.Gameplay.TransmorgrifierAppModel.Instance; }
		}
		// Singleton SimFinder App UI Model.
		public ISimFinderAppModel SimFinderAppModel
		{
			get { return Sims3.Gameplay.SimFinderAppModel.Instance; }
		}
		// Singleton Customize Baby DNA UI Model.
		public ICustomizeBabyDNAModel CustomizeBabyDNAModel
		{
			get { return Sims3.Gameplay.UI.CustomizeBabyDNAModel.Instance; }
		}


		#region Mode states
		// Returns true if the current state is live mode
		public bool InLiveMode
		{
			get 
			{
				// Uses a type test, so subclasses of LiveModeState also count as live mode.
				InWorldSubState subState = GameStates.GetInWorldSubState();

				return subState is LiveModeState;
			}
		}
		/// <summary>
		/// Checks if the current state is the main menu state.
		/// </summary>
		public bool IsInMainMenuState
		{
			get
			{
				return GameStates.IsInMainMenuState;
			}
		}
		/// <summary>
		/// Checks if the current state is the build state.
		/// </summary>
		public bool InBuildMode
		{
			get { return GameStates.IsBuildState; }
		}
		/// <summary>
		/// Checks if the current state is the buy state.
		/// </summary>
		public bool InBuyMode
		{
			get { return GameStates.IsBuyState; }
		}
		/// <summary>
		/// Checks if the current state is the blue print state.
		/// </summary>
		public bool InBlueprintMode
		{
			get { return GameStates.IsBlueprintState; }
		}
		/// <summary>
		/// Checks if the current state is the CAS state.
		/// </summary>
		public bool InCasMode
		{
			get { return GameStates.IsCasState; }
		}
		/// <summary>
		/// Checks if the current state is the edit town state.
		/// </summary>
		public bool InEditTownMode
		{
			get { return GameStates.IsEditTownState; }
		}
		/// <summary>
		/// Checks if the game is currently switching sub states.
		/// </summary>
		public bool IsGameStatePending
		{
			get { return GameStates.IsCurrentlySwitchingSubStates; }
		}
		/// <summary>
		/// Checks if game is shutting down.
		/// </summary>
		public bool IsGameStateShuttingDown
		{
			get { return GameStates.IsGameShuttingDown; }
		}
		/// <summary>
		/// Check if game is in travel state.
		/// </summary>
		public bool IsTravelInProgress
		{
			// True as soon as the player asks to travel, before the game state itself shows
			// travelling.
			get { return TravelUtil.PlayerMadeTravelRequest || GameStates.IsTravelling; }
		}
		/// <summary>
		/// Checks if a video grab is in progress.
		/// </summary>
		public bool IsVideoGrabInProgress
		{
			get { return VideoGrabHelper.InUse; }
		}
		// Is the game quitting?
		public bool IsQuitting
		{
			get { return GameStates.mQuitting; }
		}
		#endregion

		// Pie Menu is to be suppressed.
		public bool SuppressPieMenu
		{
			// This is just a flag for the UI to read. Nothing in this class acts on it, and
			// Shutdown does not reset it.
			get { return mPieMenuSupressed; }
			set { mPieMenuSupressed = value; }
		}
		#endregion // UI Data Models

		#region method implementations
		/// <summary>
		/// Returns a random element of the given list.
		/// </summary>
		/// <typeparam name="E"></typeparam>
		/// <param name="list"></param>
		/// <returns></returns>
		public E GetRandomObjectFromList<E>(List<E> list)
		{
			// The handling of an empty or null list is whatever RandomUtil does.
			return RandomUtil.GetRandomObjectFromList<E>(list);
		}
		/// <summary>
		/// Looks up Stereo.GetProductVersionForMusicType by reflection, since the Stereo
		/// object lives in another assembly, and returns its result for the given music type.
		/// Falls back to the base game if the method can't be bound.
		/// </summary>
		/// <param name="type"></param>
		/// <returns>Product Version retrieved from Stereo object.</returns>
		public Sims3.SimIFace.ProductVersion GetProductVersionForStereoStation(FavoriteMusicType type)
		{
			// Resolved by name at runtime so there is no compile-time reference to the objects
			// assembly. If that type can't be found, type2 is null.
			Type type2 = Type.GetType("Sims3.Gameplay.Objects.Electronics.Stereo,Sims3GameplayObjects");
			// Formatting with no arguments gives back the method name unchanged.
			string str = string.Format("GetProductVersionForMusicType", new object[0]);
			// throwOnBindFailure is false, so a missing method or mismatched signature returns
			// null here instead of throwing.
			StereoDelegate @delegate = Delegate.CreateDelegate(typeof(StereoDelegate), type2, str, false, false) as StereoDelegate;

			// Base game is the default when the stereo method can't be bound.
			if (@delegate == null)
			{
				return ProductVersion.BaseGame;
			}
			return @delegate(type);
		}
		/// <summary>
		/// Returns the name of the long term relationship between the actor and the other sim.
		/// </summary>
		/// <param name="actorDesc"></param>
		/// <param name="otherDesc"></param>
		/// <param name="currentLTR"></param>
		/// <returns>Name of relationship text.</returns>
		public string GetRelationshipTextForPhonePickerDialog(IMiniSimDescription actorDesc, IMiniSimDescription otherDesc,
															  LongTermRelationshipTypes currentLTR)
		{
			// Whatever LTRData.Get returns is used without a null check.
			LTRData relationship = LTRData.Get(currentLTR);
			return relationship.GetName(actorDesc, otherDesc);
		}
		#endregion
		//Event which is fired when the game speed is changed.
		public event GameSpeedChangedCallback GameSpeedChanged
		{
			// Subscriptions are handed to Gameflow, so handlers stay attached to Gameflow after
			// this responder is replaced.
			add { Gameflow.GameSpeedChanged += value; }
			remove { Gameflow.GameSpeedChanged -= value; }
		}
		/// <summary>
		/// Invoke the event function at the instance of the event.
		/// </summary>
		private static void FireSimMinuteChanged()
		{
			// The handler is read twice; a handler removed between the check and the call would
			// raise a null reference. This also needs Instance to be set before the alarm fires.
			if (Instance.SimMinuteChanged != null)
			{
				Instance.SimMinuteChanged();
			}
		}
		/// <summary>
		/// Fired once every sim minute while the alarm is running.
		/// </summary>
		public event VoidEventHandler SimMinuteChanged;

		//Callback when game enters a new main state.
		private static void InWorldSubStateChanging(InWorldState.SubState previousState, InWorldState.SubState newState)
		{
			// Forwards every in-world sub state change, with no filtering, to the UI's
			// GameStateChanging subscribers.
			FireGameStateChanging(previousState, newState);
		}
		/// <summary>
		/// Fire a callback to game state changing.
		/// </summary>
		/// <param name="previousState"></param>
		/// <param name="newState"></param>
		private static void FireGameStateChanging(InWorldState.SubState previousState, InWorldState.SubState newState)
		{
			if (Instance.GameStateChanging != null)
			{
				Instance.GameStateChanging((Sims3.UI.Responder.GameSubState)previousState, (Sims3.UI.Responder.GameSubState)newState);
			}
		}
		/// <summary>
		/// Fired when the in world sub state is changing.
		/// </summary>
		public event GameStateChangingDelegate GameStateChanging;
		/// <summary>
		/// Disables the ability to quit the game.
		/// </summary>
		public void DisableQuit()
		{
			GameStates.DisableQuit();
		}
		/// <summary>
		/// Enables the ability for the game to quit.
		/// </summary>
		public void EnableQuit()
		{
			GameStates.EnableQuit();
		}
		/// <summary>
		/// Is the quit option disabled?
		/// </summary>
		public bool QuitDisabled
		{
			get { return GameStates.QuitDisabled; }
		}
		/// <summary>
		/// Tell game services that a featured item was clicked
		/// </summary>
		/// <param name="item"></param>
		public void SendFeaturedItemClickedEvent(IFeaturedStoreItem item)
		{
			EventTracker.SendEvent(new FeaturedItemEvent(EventTypeId.kFeaturedItemClicked, item));
		}
		/// <summary>
		/// Tell game services that a featured item was viewed
		/// </summary>
		/// <param name="item"></param>
		public void SendFeaturedItemViewedEvent(IFeaturedStoreItem item)
		{
			EventTracker.SendEvent(new FeaturedItemEvent(EventTypeId.kFeaturedItemViewed, item));
		}
		/// <summary>
		/// Tell game services that a holiday greeting card photo was shared
		/// </summary>
		public void SendSharedHolidayGreetingCardPhotoEvent()
		{
			EventTracker.SendEvent(EventTypeId.kSharedHolidayGreetingCardPhoto);
		}
		/// <summary>
		/// Tell game services that a blueprint has been placed.
		/// </summary>
		public void SendBlueprintPlacedEvent()
		{
			EventTracker.SendEvent(EventTypeId.kPlacedBlueprint);
		}
		/// <summary>
		/// Calls WeatherStone.TrySpawnWeatherStone by reflection, if it can be bound.
		/// </summary>
		public void TrySpawnWeatherStone()
		{
			Type type = Type.GetType("Sims3.Gameplay.Objects.Environment.WeatherStone,Sims3GameplayObjects");
			string str = string.Format("TrySpawnWeatherStone", new object[0]);
			// Same late binding as the stereo lookup. When the type or method is missing, nothing
			// happens and nothing is reported.
			SpawnWeatherStone @delegate = type == null ? null : Delegate.CreateDelegate(typeof(SpawnWeatherStone), type, str, false, false) as SpawnWeatherStone;

			if (@delegate != null)
			{
				@delegate();
			}
		}
		/// <summary>
		/// Calls TimePortal.TrySpawnTimePortal by reflection, if it can be bound.
		/// </summary>
		public void TrySpawnTimePortal()
		{
			Type type = Type.GetType("Sims3.Gameplay.Objects.Miscellaneous.TimePortal,Sims3GameplayObjects");
			string str = string.Format("TrySpawnTimePortal", new object[0]);
			// If the method can't be bound, this silently does nothing, the same as the weather
			// stone call.
			SpawnTimePortal @delegate = type == null ? null : Delegate.CreateDelegate(typeof(SpawnTimePortal), type, str, false, false) as SpawnTimePortal;

			if (@delegate != null)
			{
				@delegate();
			}
		}
		// delegates bound by reflection
		public delegate Sims3.SimIFace.ProductVersion StereoDelegate(FavoriteMusicType type);
		public delegate void SpawnWeatherStone();
		public delegate void SpawnTimePortal();
	}
}
