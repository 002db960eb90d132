/*
 * Backs the in-game services phone menu and defines a set of game-state machine states and a
 * deferred one-shot task. ServicesModel.Show stores the target lot and sim on the shared model
 * instance and then opens the controller. The controller reads ServiceInfo records from
 * GetServices and GetAutomaticBabysitterServiceInfo, and sends edited records back through
 * MakeServiceRequest, which maps the integer type back to a service singleton. The newspaper
 * service is held in a static field that ReflectServicesInObjectAssembly fills and ShutDown
 * clears. Most state classes subscribe to the world's not-in-world event in Startup, start the
 * transition, pick the next state in the callback unless one is already pending, and unsubscribe
 * in Shutdown.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using Sims3.UI;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.Gameplay;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Controllers;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Utilities;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.CAS;

namespace Sims3.Gameplay.UI
{
   /// <summary>
   /// Presents game services to the UI as ServiceInfo records. The integer mServiceType in each
   /// record is the key that GetServiceFromInfo later turns back into a service object.
   /// </summary>
   public class ServicesModel : Sims3.UI.IServicesModel
   {
      // service id used for the automatic babysitter setting
      const int kRecurringBabysitterId = 100;
      // newspaper delivery service, looked up by reflection
      static Service sNewspaperDeliveryService;
      /// <summary>
      /// Sim the requests are made for. Show sets it, and a successful MakeServiceRequest resets it
      /// to the invalid guid.
      /// </summary>
      public ObjectGuid SimGuid;
      /// <summary>
      /// Lot that every query and request applies to. Several methods dereference it without a
      /// check, so Show or the Lot setter must run before the controller calls into this model.
      /// </summary>
      private Lot mLot;
      /// <summary>
      /// Writes the lot and sim onto the responder's shared model before ServicesController.Show
      /// runs, so the controller's queries already see them. Returns whatever the controller
      /// returns.
      /// </summary>
      public static bool Show(Lot lot, ObjectGuid simGuid)
      {
         ServicesModel model = Responder.Instance.ServicesModel as ServicesModel;
         model.Lot = lot;
         model.SimGuid = simGuid;
         return ServicesController.Show(simGuid);
      }
      public Lot Lot
      {
         get
         {
            return mLot;
         }
         set
         {
            mLot = value;
         }
      }
      /// <summary>
      /// Maps a record's integer type back to the service singleton. MailCarrier and any value not
      /// listed give null, and callers treat null as not requestable or as no request. Newspaper
      /// delivery returns the reflected static, which stays null until
      /// ReflectServicesInObjectAssembly has found it. The automatic-babysitter id 100 is handled
      /// by MakeServiceRequest before this is called.
      /// </summary>
      private Service GetServiceFromInfo(ServiceInfo info)
      {
         switch ((ServiceType)info.mServiceType)
         {
            case ServiceType.Babysitter:
               return Babysitter.Instance;
            case ServiceType.Maid:
               return Maid.Instance;
            case ServiceType.MailCarrier:
               return null;
            case ServiceType.NewspaperDelivery:
               return sNewspaperDeliveryService;
            case ServiceType.PizzaDelivery:
               return PizzaDelivery.Instance;
            case ServiceType.Police:
               return Police.Instance;
            case ServiceType.Repairman:
               return Repairman.Instance;
            case ServiceType.Repoman:
               return Repoman.Instance;
            case ServiceType.Firefighter:
               return Firefighter.Instance;
            case ServiceType.SocialWorkerChildProtection:
               return SocialWorkerChildAbuse.Instance;
            case ServiceType.SocialWorkerAdoption:
               return SocialWorkerAdoption.Instance;
            case ServiceType.Magician:
               return Magician.Instance;
            case ServiceType.Singer:
               return Singer.Instance;
            case ServiceType.PerformanceArtist:
               return PerformanceArtist.Instance;
            case ServiceType.DJ:
               return DJ.Instance;
            case ServiceType.Butler:
               return Butler.Instance;
            case ServiceType.Bartender:
               return BartenderService.Instance;
            case ServiceType.Resortworker:
               return ResortWorker.Instance;
            case ServiceType.ResortworkerBar:
               return ResortWorkerBar.ResortBartender;
         }

         return null;
      }
      /// <summary>
      /// Builds the display record for one service. All localized strings are keyed by the enum
      /// name, so for Maid the name key ends in ":Maid".
      /// </summary>
      public ServiceInfo GetServiceInfo(Service service)
      {
         ServiceInfo info = new ServiceInfo();
         string triggerKey = service.ServiceType.ToString();

         info.mName = Localization.LocalizeString("Ui/Caption/Services/Service:" + triggerKey);
         // Picks the butler-specific or the generic already-active tooltip. For recurrent services
         // the next block overwrites this choice.
         if (service.ServiceType == ServiceType.Butler)
         {
            info.mAlreadyActiveToolTip = Localization.LocalizeString("Gameplay/UI/ServicesUIWindow:ButlerAlreadyActive");
         }
         else
         {
            info.mAlreadyActiveToolTip = Localization.LocalizeString("Gameplay/UI/ServicesUIWindow:AlreadyActive");
         }

         if (service.IsRecurrent())
         {
            info.mAlreadyActiveToolTip = Localization.LocalizeString("Gameplay/UI/ServicesUIWindow:RecurrentAlreadyActive");
            // Maid and newspaper delivery get the "cancelled while active" text when one of their
            // sims is currently assigned to the lot. Every other recurrent service gets the plain
            // cancel text. Non-recurrent services leave mCancelledTns unset.
            bool cancelService = (service.ServiceType == ServiceType.Maid || service.ServiceType == ServiceType.NewspaperDelivery);
            if (cancelService && service.IsAnySimAssignedToLot(mLot))
            {
               info.mCancelledTns = Localization.LocalizeString("Gameplay/Services/CancelledWhileActive:" + triggerKey);
            }
            else
            {
               info.mCancelledTns = Localization.LocalizeString("Gameplay/Services/Cancelled:" + triggerKey);
            }

         }

         info.mRequestedTns = Localization.LocalizeString("Gameplay/Services/Requested:" + triggerKey);

         info.mServiceType = (int)service.ServiceType;
         // A service counts as active when a request is pending or when one of its sims is already
         // assigned to the lot.
         info.mActive = service.IsServiceRequested(mLot) || service.IsAnySimAssignedToLot(mLot);
         // Emergency services always show a price of 0, whatever Cost() would return.
         info.mPrice = service.IsEmergencyService ? 0 : service.Cost();
         info.mRecurring = service.IsRecurrent();
         info.mIsPaidWeekly = service.IsPaidWeekly;

         // An empty string means no missing-requirement warning. Only the DJ sets one, and only
         // when the lot has no IDjTurntable object.
         info.mActiveButMissingRequirementToolTip = string.Empty;
         if (service.ServiceType == ServiceType.DJ)
         {
            if (mLot.GetObjects<IDjTurntable>().Length == 0)
            {
               info.mActiveButMissingRequirementToolTip = Localization.LocalizeString("Gameplay/Services/MissingRequirement:" + triggerKey);
            }
         }

         return info;
      }

      /// <summary>
      /// Builds a pseudo-service record for the household's automatic-babysitter flag, using id 100
      /// instead of a real service type. The name is the raw enum name, not a localized string. If
      /// Babysitter.Instance is null, a default record is returned with every field unset.
      /// </summary>
      public ServiceInfo GetAutomaticBabysitterServiceInfo()
      {
         Service babysitterService = Babysitter.Instance;
         ServiceInfo info = new ServiceInfo();
         if (babysitterService != null)
         {
            info.mName = babysitterService.ServiceType.ToString();
            info.mServiceType = kRecurringBabysitterId;
            info.mActive = mLot.Household.AutoBabysitter;
            info.mPrice = babysitterService.IsEmergencyService ? 0 : babysitterService.Cost();
            info.mRecurring = false;
         }

         return info;
      }

      /// <summary>
      /// Returns false when the record maps to no service, for example MailCarrier. Otherwise the
      /// service decides for the current lot.
      /// </summary>
      public bool CanRequestServiceFromPhone(ServiceInfo serviceInfo)
      {
         Service service = GetServiceFromInfo(serviceInfo);
         return (service == null) ? false : service.CanRequestServiceFromPhone(mLot);
      }

      /// <summary>
      /// Applies a record the UI edited. Id 100 toggles the household flag and always reports
      /// success. For real services the request is sent only when the wanted state differs from
      /// IsServiceRequested. For example, mActive true while a request is already pending returns
      /// false and does nothing. Assignment of a sim to the lot is not part of this comparison.
      /// </summary>
      public bool MakeServiceRequest(ServiceInfo serviceInfo)
      {
         if (serviceInfo.mServiceType == kRecurringBabysitterId)
         {
            mLot.Household.AutoBabysitter = serviceInfo.mActive;
            return true;
         }

         Service service = GetServiceFromInfo(serviceInfo);
         if (service != null && serviceInfo.mActive != service.IsServiceRequested(mLot))
         {
            service.MakeServiceRequest(mLot, serviceInfo.mActive, this.SimGuid);

            // Reset it so it can't be used again uncorrectly
            SimGuid = ObjectGuid.InvalidObjectGuid;

            return true;
         }

         return false;
      }

      /// <summary>
      /// Reports 0 when the lot has no effective household.
      /// </summary>
      public int GetTotalFunds()
      {
         return (mLot.EffectiveHousehold != null) ? mLot.EffectiveHousehold.FamilyFunds : 0;
      }

      /// <summary>
      /// Returns false when the sim is found and either carries no IPhoneFuture in its inventory or
      /// GameUtils reports the required product as not installed.
      /// </summary>
      public bool DoesSimHaveFuturePhone(ObjectGuid simGuid)
      {
         Sim sim = GameObject.GetObject<Sim>(simGuid);
         if (sim != null)
         {
            IPhoneFuture phone = sim.Inventory.Find<IPhoneFuture>();
            if (phone == null || !GameUtils.IsInstalled(ProductVersion.EP11))
            {
               return false;
            }
         }

         return true;
      }

      // The newspaper delivery service lives in another assembly, so it is looked up by reflection.
      public static void ReflectServicesInObjectAssembly()
      {
         // Looks the type up by its assembly-qualified name. Type.GetType returns null when the
         // type cannot be resolved, and then the field keeps its previous value.
         Type NewspaperDeliveryType = Type.GetType("Sims3.Gameplay.Services.NewspaperDelivery,Sims3GameplayObjects");
         if (NewspaperDeliveryType != null)
         {
            PropertyInfo propertyInfo = NewspaperDeliveryType.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static);
            if (propertyInfo != null)
            {
               // Reads the public static Instance property, so the target object is null. The "as"
               // cast leaves the field null if the value is not a Service.
               object classInstance = propertyInfo.GetValue(null, null);
               sNewspaperDeliveryService = classInstance as Service;
            }
         }
      }

      /// <summary>
      /// Drops the reflected instance, so GetServices and GetServiceFromInfo treat newspaper
      /// delivery as absent until the next reflection pass.
      /// </summary>
      public static void ShutDown()
      {
         sNewspaperDeliveryService = null;
      }

      /// <summary>
      /// Lists, in the fixed array order, every offered service that exists and that the current
      /// Lot allows from the phone. That order is the order the UI receives.
      /// </summary>
      public List<ServiceInfo> GetServices()
      {
         List<ServiceInfo> serviceInfo = new List<ServiceInfo>();

         // Null entries, such as the newspaper service before reflection, are skipped by the loop.
         // Repoman, the child-protection social worker and both resort workers can be mapped in
         // GetServiceFromInfo but are not offered here.
         Service[] services = new Service[] {
				Babysitter.Instance,
				Maid.Instance,
				PizzaDelivery.Instance,
				Repairman.Instance,
				SocialWorkerAdoption.Instance,
				Police.Instance,
				Firefighter.Instance,
				ServicesModel.sNewspaperDeliveryService,
				Butler.Instance,
				BartenderService.Instance,
				Magician.Instance,
				DJ.Instance,
				Singer.Instance,
				PerformanceArtist.Instance
			};

         foreach (Service service in services)
         {
            if (service != null && service.CanRequestServiceFromPhone(Lot))
            {
               ServiceInfo info = GetServiceInfo(service);
               serviceInfo.Add(info);
            }
         }

         return serviceInfo;
      }
   }
}


namespace Sims3.Gameplay
{
   /// <summary>
   /// Simulator task that calls a delegate once, optionally after a StopWatch delay, and then
   /// destroys itself. Every constructor raises UIManager.TaskCount, and Dispose lowers it once.
   /// </summary>
   public class OneShotFunctionTask : Task
   {
      private Function mFunction;
      private float mTimeToWait;
      private StopWatch mStopWatch;
      /// <summary>
      /// When true, time spent while a modal UI is up does not count toward the delay.
      /// </summary>
      private bool mPauseOnModal = false;
      /// <summary>
      /// Records that this task still holds a TaskCount increment, so Dispose releases it only
      /// once.
      /// </summary>
      private bool mBlockingTask;

      /// <summary>
      /// Without a stopwatch the delegate runs on the first Simulate tick.
      /// </summary>
      public OneShotFunctionTask(Function f)
      {
         mBlockingTask = true;
         Sims3.UI.UIManager.TaskCount ++;
         mFunction = f;
      }

      /// <summary>
      /// Chains to this(f) so the TaskCount increment and the delegate assignment happen for timed
      /// tasks too. The stopwatch is created stopped and is first started on a Simulate tick that
      /// does not fire.
      /// </summary>
      public OneShotFunctionTask(Function f, StopWatch.TickStyles tickStyle, float timeToWait) : this(f)
      {
         mStopWatch = StopWatch.Create(tickStyle);
         mTimeToWait = timeToWait;
      }

      /// <summary>
      /// Same as the timed constructor, but can also pause the delay while a modal UI is up.
      /// </summary>
      public OneShotFunctionTask(Function f, StopWatch.TickStyles tickStyle, float timeToWait, bool pauseOnModal) : this(f)
      {
         mStopWatch = StopWatch.Create(tickStyle);
         mTimeToWait = timeToWait;
         mPauseOnModal = pauseOnModal;
      }

      /// <summary>
      /// Called each simulator tick. Fires once the delay has elapsed; otherwise it stops or starts
      /// the stopwatch. For example, with timeToWait 2 the first tick sees 0 elapsed and starts the
      /// watch, and the delegate runs on the first tick where at least 2 units of the chosen tick
      /// style have passed.
      /// </summary>
      public override void Simulate()
      {
         if (mStopWatch == null || mStopWatch.GetElapsedTimeFloat() >= mTimeToWait)
         {
            try
            {
               mFunction();
            }
            catch (ResetException)
            {
               // A ResetException returns without logging. The finally block still destroys the
               // task.
               return;
            }
            catch (Exception e)
            {
               // Any other exception is logged with this task's ToString and swallowed, so the
               // task is destroyed either way.
               System.Console.WriteLine(ToString() + ": " + e.ToString());
            }
            finally
            {
               // Destroy task
               Simulator.DestroyObject(ObjectId);
            }
         }
         else if (mPauseOnModal && Sims3.UI.UIManager.IsModal())
         {
            // While paused on a modal UI the watch is stopped, so modal time is not counted. The
            // else branch restarts it once the modal closes.
            if (mStopWatch.IsRunning()) mStopWatch.Stop();
         }
         else
         {
            if (!mStopWatch.IsRunning()) mStopWatch.Start();
         }
      }

      public override string ToString()
      {
         if (mFunction == null)
         {
            return "(OneShotFunctionTask) NULL function";
         }
         else
         {
            // Names the delegate's method and declaring type, which is what the exception log in
            // Simulate shows.
            return "(OneShotFunctionTask) Function method: " + mFunction.Method.ToString() + ", Declaring Type: " + mFunction.Method.DeclaringType.ToString();
         }
      }

      /// <summary>
      /// The flag makes the TaskCount decrement happen at most once, even if Dispose is called
      /// again.
      /// </summary>
      public override void Dispose()
      {
         if (mBlockingTask)
         {
            mBlockingTask = false;
            Sims3.UI.UIManager.TaskCount --;
         }

         base.Dispose();
      }
   }

   /// <summary>
   /// First game state. It prepares shared data and runs the gameplay initializer list.
   /// </summary>
   public class StartupState : StateMachineState
   {
      #region Creation
      public StartupState()
         : base((int)GameState.Startup, (int)GameState.Startup, "Startup")
      {
      }

      #endregion

      #region State Machine
      /// <summary>
      /// Order matters: the base startup runs, then the marshaled data, then the initializers.
      /// </summary>
      public override void Startup()
      {
         base.Startup();

         // Initialize our shared marshaled data before anything else
         SharedObjectMarshaler.GameplayInitialize();

         RunInitializers();
      }
      public override void Shutdown()
      {
         base.Shutdown();
      }
      #endregion

      #region Methods
      /// <summary>
      /// Product flags are set before the "GameplayInitializers" list is created and run.
      /// </summary>
      private void RunInitializers()
      {
         GameUtils.InitProductFlags();

         Initializers initializers = new Initializers("GameplayInitializers", null);
         initializers.Initialize();
      }

      /// <summary>
      /// Because of the Conditional attribute, calls to this method are removed from builds that do
      /// not define LOG_ENABLED.
      /// </summary>
      [Conditional("LOG_ENABLED")]
      private void LogEnvironment()
      {
         // Touch the AutonmyRestrictions object to force it to load and log the environment
         AutonomyRestrictions.IsMotiveDecayEnabled(null);
      }
      #endregion
   }

   /// <summary>
   /// Leaves the world and lands on the main menu.
   /// </summary>
   public class ToMainMenuState : StateMachineState
   {
      #region Creation
      public ToMainMenuState()
         : base ((int)GameState.ToMainMenu, (int)GameState.ToMainMenu, "To Main Menu")
      {
      }

      #endregion

      #region State Machine
      /// <summary>
      /// The handler is subscribed before TransitionToNotInWorld, so it is in place when the
      /// not-in-world event is raised.
      /// </summary>
      public override void Startup()
      {
         base.Startup();

         World.OnEnterNotInWorldEventHandler += OnEnterNotInWorld;
         GameUtils.TransitionToNotInWorld();
      }
      public override void Shutdown()
      {
         base.Shutdown();

         World.OnEnterNotInWorldEventHandler -= OnEnterNotInWorld;
      }
      #endregion

      #region Callbacks
      /// <summary>
      /// Turns off scene drawing. Unless another state is already pending, it queues the
      /// graphics-card check as a one-shot task and goes to the main menu.
      /// </summary>
      static void OnEnterNotInWorld(object sender, EventArgs args)
      {
         GameUtils.EnableSceneDraw(false);
         if (!GameStates.HasPendingState())
         {
            Simulator.AddObject(new OneShotFunctionTask(WarnUserAboutGraphicsCardIfNecessary));
            GameStates.GotoState(GameState.MainMenu);
         }
      }
      #endregion

      #region Methods
      /// <summary>
      /// Warns at most once per device configuration. A missing property reads as -1, so the dialog
      /// shows while the value is below 1, and then 1 is stored and saved. The unsupported-card
      /// check runs only when the card is recognized.
      /// </summary>
      static void WarnUserAboutGraphicsCardIfNecessary()
      {
         if (!DeviceConfig.IsCardRecognized())
         {
            bool informUser = DeviceConfig.GetProperty("showncardnotrecognizedwarning", -1) < 1;
            if (informUser)
            {
               string title = Localization.LocalizeString("Ui/Caption/Options/UnrecognizedCardDialog:Title");
               string text = Localization.LocalizeString("Ui/Caption/Options/UnrecognizedCardDialog:Description");
               SimpleMessageDialog.Show(title, text, ModalDialog.PauseMode.MainMenu);
               DeviceConfig.SetProperty("showncardnotrecognizedwarning", 1);
               DeviceConfig.SaveOptions();
            }
         }
         else if (!DeviceConfig.IsCardSupported())
         {
            bool informUser = DeviceConfig.GetProperty("showncardnotsupportedwarning", -1) < 1;
            if (informUser)
            {
               string title = Localization.LocalizeString("Ui/Caption/Options/UnsupportedCardDialog:Title");
               string text = Localization.LocalizeString("Ui/Caption/Options/UnsupportedCardDialog:Description");
               SimpleMessageDialog.Show(title, text, ModalDialog.PauseMode.MainMenu);
               DeviceConfig.SetProperty("showncardnotsupportedwarning", 1);
               DeviceConfig.SaveOptions();
            }
         }
      }
      #endregion
   }

   /// <summary>
   /// Base state for leaving the current world. Subclasses choose where to go by overriding
   /// SendToNextState.
   /// </summary>
   public class LeaveInWorldState : StateMachineState
   {
      #region Creation
      public LeaveInWorldState()
         : base((int)GameState.LeaveInWorld, (int)GameState.LeaveInWorld, "Leave In World")
      {
      }

      /// <summary>
      /// Lets subclasses register their own enter and exit ids and name.
      /// </summary>
      protected LeaveInWorldState(int enterId, int exitId, string name) :
         base(enterId, exitId, name)
      { }

      #endregion

      #region State Machine
      /// <summary>
      /// Closes the options popup and freezes lot LODs for the transition. Shutdown unfreezes them.
      /// </summary>
      public override void Startup()
      {
         base.Startup();

         PopupMenu.CloseOptions();

         GameUtils.FreezeLotLODs(true);

         World.OnEnterNotInWorldEventHandler += OnEnterNotInWorld;
         GameUtils.TransitionToNotInWorld();
      }
      public override void Shutdown()
      {
         base.Shutdown();

         GameUtils.FreezeLotLODs(false);
         World.OnEnterNotInWorldEventHandler -= OnEnterNotInWorld;

         // Shuts down the "PreWorldInitializers" list with a null owner when this state ends.
         Initializers initializers = new Initializers("PreWorldInitializers", null);
         initializers.Shutdown();
      }
      #endregion

      #region Callbacks
      /// <summary>
      /// An instance handler, unlike the static ones in the other states, so the virtual
      /// SendToNextState reaches the subclass override.
      /// </summary>
      void OnEnterNotInWorld(object sender, EventArgs args)
      {
         GameUtils.EnableSceneDraw(false);
         if (!GameStates.HasPendingState())
         {
            SendToNextState();
         }
      }
      #endregion

      #region Methods
      protected virtual void SendToNextState()
      {
         GameStates.GotoState(GameState.MainMenu);
      }
      #endregion
   }

   /// <summary>
   /// Leaves the current world to load the travel destination in the chosen sub-state.
   /// </summary>
   public class TravelDepartureState : LeaveInWorldState
   {
      #region Creation
      public TravelDepartureState()
         : base((int)GameState.TravelDeparture, (int)GameState.TravelDeparture, "Travel Departure")
      {
      }

      protected TravelDepartureState(int enterId, int exitId, string name) :
         base(enterId, exitId, name)
      { }

      #endregion

      #region Methodstion
      /// <summary>
      /// editTown is true when other-world edit data exists and its original world is
      /// WorldName.MountKomorebi. editTravelTown is true when that world is the destination, the
      /// return is not from WorldType.TSOArchive, and editTown is false. For example, traveling
      /// there from home with a family selected and no edit data gives PlayFlow. The same trip with
      /// edit data whose original world is MountKomorebi gives LiveMode.
      /// </summary>
      protected override void SendToNextState()
      {
         bool editTown = GameStates.sEditOtherWorldData != null &&
                         GameStates.sEditOtherWorldData.mOrigWorld == WorldName.MountKomorebi;

         bool editTravelTown = GameStates.DestinationTravelWorld == WorldName.MountKomorebi &&
                               GameStates.ReturningFromWorld != WorldType.TSOArchive
                               && !editTown;

         if (!GameStates.HasAFamilyBeenSeclectedAtHome || editTravelTown)
         {
            // If the user is traveling to Mt. Komorebi but has no family then send to Play Flow.
            SendToNextState(InWorldState.SubState.PlayFlow);
         }
         else
         {
            SendToNextState(InWorldState.SubState.LiveMode);
         }
      }


      /// <summary>
      /// A LoadFileName without ':' is treated as a world file. With ':', the text before the first
      /// colon is the save file used for metadata, so "a:b" reads details of "a". The full
      /// LoadFileName is still passed to the transition.
      /// </summary>
      protected void SendToNextState(InWorldState.SubState startupState)
      {
         if (!GameStates.LoadFileName.Contains(":"))
         {
            Sims3.UI.GameEntry.WorldFileMetadata metadata = new Sims3.UI.GameEntry.WorldFileMetadata();
            metadata.mWorldFile = GameStates.LoadFileName;

            Responder.Instance.MainMenuModel.GetWorldFileDetails(ref metadata);

            GameStates.TransitionToGameStateToInWorld(GameStates.LoadFileName, metadata, startupState, true);
         }
         else
         {
            Sims3.UI.GameEntry.SaveGameMetadata metadata = new Sims3.UI.GameEntry.SaveGameMetadata();
            string load = GameStates.LoadFileName;
            metadata.mSaveFile = load.Substring(0, load.IndexOf(':'));

            Responder.Instance.MainMenuModel.GetSaveFileDetails(ref metadata);

            GameStates.TransitionToGameStateToInWorld(GameStates.LoadFileName, metadata, startupState, true);
         }
      }
      #endregion
   }
   /// <summary>
   /// Leaves the current world to load the world being moved to.
   /// </summary>
   public class MoveOtherWorldState : LeaveInWorldState
   {
      #region Creation
      public MoveOtherWorldState()
         : base((int)GameState.MoveOtherWorld, (int)GameState.MoveOtherWorld, "Move Other World")
      {
      }

      protected MoveOtherWorldState(int enterId, int exitId, string name) :
         base(enterId, exitId, name)
      { }

      #endregion

      #region Methodstion
      /// <summary>
      /// Always enters the destination in PlayFlow.
      /// </summary>
      protected override void SendToNextState()
      {
         SendToNextState(InWorldState.SubState.PlayFlow);
      }

      /// <summary>
      /// Loads GameStates.MovingWorldName as a world file with its metadata.
      /// </summary>
      protected void SendToNextState(InWorldState.SubState startupState)
      {
         Sims3.UI.GameEntry.WorldFileMetadata metadata = new Sims3.UI.GameEntry.WorldFileMetadata();
         metadata.mWorldFile = GameStates.MovingWorldName;

         Responder.Instance.MainMenuModel.GetWorldFileDetails(ref metadata);

         GameStates.TransitionToGameStateToInWorld(GameStates.MovingWorldName, metadata, startupState, true);
      }
      #endregion
   }

   /// <summary>
   /// Returns from a moved-to world by loading the newest save of the current game type.
   /// </summary>
   public class ReturnFromMoveWorldState : LeaveInWorldState
   {
      #region Creation
      public ReturnFromMoveWorldState()
         : base((int)GameState.ReturnFromMove, (int)GameState.ReturnFromMove, "Return from Moving Other World")
      {
      }

      protected ReturnFromMoveWorldState(int enterId, int exitId, string name) :
         base(enterId, exitId, name)
      { }

      #endregion

      #region Methodstion
      /// <summary>
      /// Keeps the save with the largest mTime. The comparison is strictly greater, so ties keep
      /// the first one seen, and if no save has an mTime above 0 the name stays empty.
      /// </summary>
      protected override void SendToNextState()
      {
         WorldFileSearch savedGames = new WorldFileSearch((uint)GameType.GameType);

         ulong timestamp = 0;
         string mostRecentSaveGame = string.Empty;
         foreach (string savegame in savedGames)
         {
            Sims3.UI.GameEntry.SaveGameMetadata metadata = new Sims3.UI.GameEntry.SaveGameMetadata();
            metadata.mSaveFile = savegame;
            Responder.Instance.MainMenuModel.GetSaveFileDetails(ref metadata);

            if (metadata.mTime > timestamp)
            {
               mostRecentSaveGame = savegame;
               timestamp = metadata.mTime;
            }
         }

         Sims3.UI.GameEntry.SaveGameMetadata recentMetaData = new Sims3.UI.GameEntry.SaveGameMetadata();
         recentMetaData.mSaveFile = mostRecentSaveGame;
         Responder.Instance.MainMenuModel.GetSaveFileDetails(ref recentMetaData);

         // Set before the load call, so the loading code can see that this is a return from a
         // move.
         GameStates.ReturningHomeFromMove = true;

         // If loading fails, falls back to the main menu.
         if (!Responder.Instance.MainMenuModel.LoadAndTransitionToSaveGame(recentMetaData.mSaveFile, recentMetaData))
         {
            GameStates.GotoState(GameState.MainMenu);
         }
      }
      #endregion
   }

   /// <summary>
   /// Leaves the world for editing another world, reusing the travel-departure routing.
   /// </summary>
   public class EditOtherWorldState : TravelDepartureState
   {
      #region Creation
      public EditOtherWorldState() :
         base((int)GameState.EditOtherWorld, (int)GameState.EditOtherWorld, "Edit Other world")
      {
      }

      #endregion

      #region Methodstion
      /// <summary>
      /// Expects GameStates.sEditOtherWorldData to be set, because it is dereferenced here without
      /// a check. ReturnToLiveMode uses the travel-departure choice; any other edit state opens
      /// EditTown.
      /// </summary>
      protected override void SendToNextState()
      {
         if (GameStates.sEditOtherWorldData.mState == GameStates.EditOtherWorldData.EditOtherWorldState.ReturnToLiveMode)
         {
            base.SendToNextState();
         }
         else
         {
            SendToNextState(InWorldState.SubState.EditTown);
         }
      }
      #endregion
   }

   /// <summary>
   /// Leaves the world and goes straight back into it through ToInWorld.
   /// </summary>
   public class ReloadWorldState : StateMachineState
   {
      #region Creation
      public ReloadWorldState()
         : base((int)GameState.ReloadWorld, (int)GameState.ReloadWorld, "Reload World")
      {
      }

      #endregion

      #region State Machine
      public override void Startup()
      {
         base.Startup();

         World.OnEnterNotInWorldEventHandler += OnEnterNotInWorld;
         GameUtils.TransitionToNotInWorld();
      }
      public override void Shutdown()
      {
         base.Shutdown();

         World.OnEnterNotInWorldEventHandler -= OnEnterNotInWorld;

         // Passes this state as the owner of the "PreWorldInitializers" shutdown.
         Initializers initializers = new Initializers("PreWorldInitializers", this);
         initializers.Shutdown();
      }
      #endregion

      #region Callbacks
      /// <summary>
      /// Clears the black background before moving to ToInWorld, unless another state is already
      /// pending.
      /// </summary>
      static void OnEnterNotInWorld(object sender, EventArgs args)
      {
         GameUtils.EnableSceneDraw(false);

         Sims3.UI.UIManager.BlackBackground(false);

         if (!GameStates.HasPendingState())
         {
            GameStates.GotoState(GameState.ToInWorld);
         }
      }
      #endregion
   }

   #region MainMenuState
   /// <summary>
   /// Main menu state. It either loads a world named on the command line, on the first entry only,
   /// or shows the main menu or content-installation layout.
   /// </summary>
   public class MainMenuState : StateMachineState
   {
      // Member Variables
      Layout mMainMenuLayout = null;
      /// <summary>
      /// Counts entries through the non-content-installation path. Only while it is 0 is a
      /// worldFile switch acted on, so returning to the menu later shows the menu instead of
      /// reloading the file.
      /// </summary>
      int mCount = 0;

      #region Creation
      public MainMenuState()
         : base((int)GameState.MainMenu, "Main Menu")
      {
      }

      #endregion

      #region State Machine
      /// <summary>
      /// Statics are cleared and the trees flag is reset before base.Startup runs.
      /// </summary>
      public override void Startup()
      {
         // Clear the welcome-back dialog guid, there's no more world and we
         // need to not attempt to access the bogus value.
         GameStates.ClearStaticsOnReturnToMainMenu();

         // reset TreesRefreshedThisSession state
         Sims3.Gameplay.DreamsAndPromises.DreamsAndPromisesManager.sTreesRefreshedThisSession = false;

         Sims3.UI.UIManager.BlackBackground(false);

         base.Startup();

         mMainMenuLayout = null;

         string loadFile = CommandLine.FindSwitch("worldFile");
         bool foundFile = false;

         // handle CC related command lines
         String installSwitch = CommandLine.FindSwitch("ccinstall");
         String uninstallSwitch = CommandLine.FindSwitch("ccuninstall");
         String enableSwitch = CommandLine.FindSwitch("ccenable");
         // A content install or uninstall switch shows the installation layout, with a Mac
         // variant. That path skips world loading and does not increment mCount.
         if (installSwitch != null || uninstallSwitch != null)
         {
            ResourceKey key;
            if (DeviceConfig.IsMac())
            {
               key = ResourceKey.CreateUILayoutKey("ContentInstallationMac");
            }
            else
            {
               key = ResourceKey.CreateUILayoutKey("ContentInstallation");
            }
            mMainMenuLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.MainMenu);
         }
         else
         {
            if (enableSwitch != null)
            {
               EnableDisableContent enableDisableContent = new EnableDisableContent();
               enableDisableContent.StartOperation();
            }

            // The "cas" switch without a worldFile loads a fixed sample world.
            if (CommandLine.FindSwitch("cas") != null && loadFile == null)
            {
               loadFile = "buildMode_test_sample.world";
            }

            if (mCount == 0 && loadFile != null)
            {
               string quote = "\"";
               // Trim removes quote characters from both ends, so "\"x.world\"" becomes x.world.
               loadFile = loadFile.Trim(quote.ToCharArray());

               InWorldState.SubState StartState = InWorldState.SubState.LiveMode;

               // A case-insensitive ".sims3" ending marks a save game, loaded in LiveMode.
               if (loadFile.ToLower().EndsWith(".sims3"))
               {
                  Sims3.UI.GameEntry.SaveGameMetadata meta = new Sims3.UI.GameEntry.SaveGameMetadata();
                  meta.mSaveFile = loadFile;
                  Responder.Instance.MainMenuModel.GetSaveFileDetails(ref meta);

                  GameStates.TransitionToGameStateToInWorld(loadFile, meta, StartState, true);
               }
               else if (foundFile)
               {
                  Sims3.UI.GameEntry.WorldFileMetadata meta = new Sims3.UI.GameEntry.WorldFileMetadata();
                  meta.mWorldFile = loadFile;
                  Responder.Instance.MainMenuModel.GetWorldFileDetails(ref meta);

                  GameStates.TransitionToGameStateToInWorld(loadFile, meta, StartState, true);
               }
               else
               {
                  // A world file starts in PlayFlow when PlayFlowModel reports the game entry as
                  // live, and in LiveMode otherwise.
                  if (PlayFlowModel.Singleton.GameEntryLive)
                  {
                     StartState = InWorldState.SubState.PlayFlow;
                  }

                  Sims3.UI.GameEntry.WorldFileMetadata meta = new Sims3.UI.GameEntry.WorldFileMetadata();
                  meta.mWorldFile = loadFile;
                  Responder.Instance.MainMenuModel.GetWorldFileDetails(ref meta);

                  GameStates.TransitionToGameStateToInWorld(loadFile, meta, StartState, true);
               }
            }
            else
            {
               ResourceKey resKey = ResourceKey.CreateUILayoutKey("GameEntryMainMenu");
               mMainMenuLayout = UIManager.LoadLayoutAndAddToWindow(resKey, UICategory.MainMenu);
            }

            ++mCount;
         }

         // These steps run on every entry, whichever layout or load path was taken.
         GameUtils.RemoveStartupScreen();

         GameUtils.ResetProfilerScopeAverages();
         
         // Set the cursor so that there is never a black outline around the cursor when flash windows are gone.
         UIManager.SetOverrideCursor(0);
      }
      /// <summary>
      /// Releases the layout this state loaded by calling Shutdown, then Dispose, then clearing the
      /// field. It stays null when a command-line load ran, so nothing is released in that case.
      /// </summary>
      public override void Shutdown()
      {
         base.Shutdown();

         if (mMainMenuLayout != null)
         {
            mMainMenuLayout.Shutdown();
            mMainMenuLayout.Dispose();
            mMainMenuLayout = null;
         }
      }
      #endregion
   }

   #endregion
}
