/*
 * Runs a household sim's passport trip in both directions. One direction sends a household sim
 * away to a remote host; the other downloads, hosts and then disposes of a visiting sim. Startup
 * creates the single instance and registers it with the social features event system. Notify then
 * dispatches on raw function and result codes: for example, an upload success code prepares
 * mUploadSim and schedules its pickup, and a download code runs DownloadSimCallback to fill
 * mHostedSim. CheckForReturningSimsCallback polls the slot status of each sent sim and routes it
 * through Remove and RemoveCommon, which restore the sim and grant rewards. SetUploadSim must be
 * called before an upload result arrives, and every hosted-sim exit path ends in CleanupHostedSim,
 * which nulls mHostedSim.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;

namespace Sims3.Gameplay.Passport
{
    /// <summary>
    /// Persistable class whose state is almost all static. The one instance exists so it can be
    /// registered as an ISocialFeaturesEventListener and can run the few instance callbacks such as
    /// DownloadSimCallback and SaveWhenModalExits.
    /// </summary>
    [PersistableAttribute]
    public class Passport : ISocialFeaturesEventListener
    {
        /// <summary>
        /// Set to true by SchedulePickUp when a sim is sent. In this class it is reset only through
        /// the HasSimBeenSentToPassport setter.
        /// </summary>
        private static bool bSimHasBeenSent = false;
        /// <summary>
        /// Number of hours handed to SetupReturnAlarm in SchedulePickUp. It is tunable, and its
        /// tuning comment gives a range of 0 to 24.
        /// </summary>
        [TunableAttribute]
        [TunableCommentAttribute("Range:  0-24  Description:  How many hours will the sim stay gone.")]
        private static int kTimeForSimToRemainOutOfWorld = 24;
        /// <summary>
        /// Read only by CanUserHostSim. Nothing in this class changes it from its initial value of
        /// true.
        /// </summary>
        private static bool mCanSendInvite = true;
        /// <summary>
        /// True from the moment LoadASim accepts a post until DownloadSimCallback finishes or
        /// fails, or until a download-failure code arrives with param 0 or 1. While it is true,
        /// IsCurrentlyHosting and GetIsHostingASim report hosting even though mHostedSim is still
        /// null.
        /// </summary>
        private static bool mIsDownloadingASim = false;
        /// <summary>
        /// The visiting sim that DownloadSimCallback instantiated. Only one can exist at a time.
        /// CleanupHostedSim clears it in a finally block, so it is null after any cleanup, even one
        /// that failed.
        /// </summary>
        private static Sim mHostedSim = null;
        /// <summary>
        /// The household sim whose upload is pending, recorded by SetUploadSim. The functionID 72
        /// cases of Notify read it to decide whether a result refers to an upload or a download.
        /// Only the success case (25 or 30) clears it.
        /// </summary>
        private static Sim mUploadSim = null;
        /// <summary>
        /// Reset to false each time a hosted sim is downloaded.
        /// </summary>
        public static bool mHasPerformedShow = false;
        private static PassportChallenges.ChallengeIds mCurrentChallengeID;
        private static Passport sInstance;
        /// <summary>
        /// One-shot save name. SaveWhenModalExits applies it to the options model before saving and
        /// clears it afterwards, so it affects only the next passport save.
        /// </summary>
        public static string mForcedSaveFilename = null;
        public delegate void PassportNotifyHandler(object sender, PassportNotifyEventArgs eventArgs);
        public static event PassportNotifyHandler PassportErrorEvent;
        /// <summary>
        /// Raises PassportErrorEvent with a null sender and the raw result code. It does nothing
        /// when there are no subscribers.
        /// </summary>
        protected static void OnPassportErrorNotify(uint result)
        {
            if(PassportErrorEvent != null)
            {
                PassportErrorEvent(null, new PassportNotifyEventArgs(result));
            }
        }
        /// <summary>
        /// Set by OnLoadingScreenDisposed each time that handler runs.
        /// </summary>
        private EventListener mHouseholdChangedEventListener;
        /// <summary>
        /// The upper 16 bits of a packed item value hold the ThrownObjectsList index, and the lower
        /// 16 hold the quality. ItemThrownToPassportSim packs the value and ItemCaughtDuringShow
        /// unpacks it. For example, index 3 packs to 0x00030000 OR the quality; masking keeps
        /// 0x00030000, and shifting right by 16 gives 3.
        /// </summary>
        public static uint INDEX_MASK = 0xFFFF0000;
        /// <summary>
        /// One throwable item. When isIngredient is set, a catch only shows a notification.
        /// Otherwise metadorID is passed to CreateObjectOutOfWorld, and familyInventory chooses the
        /// shared family inventory over the performer's own. halID is the localization key for the
        /// item's display name.
        /// </summary>
        public struct ThrownObjects
        {
            public bool isIngredient;
            public string metadorID;
            public string halID;
            public bool familyInventory;
            public ThrownObjects(bool b, string s, bool d,string halID)
            {
                this.isIngredient = b;
                this.metadorID = s;
                this.familyInventory = d;
                this.halID = halID;
            }
        }
        /// <summary>
        /// An item's position in this table is the index that is packed and sent to the other side,
        /// so reordering the entries changes which object a received index means. The declared size
        /// of 30 must equal the number of initializers, or the array will not compile. Ingredient
        /// entries return before metadorID is used to create anything.
        /// </summary>
        public static ThrownObjects[] ThrownObjectsList = new ThrownObjects[30]
        {    
            new ThrownObjects(false,"SculptureVaseOrchid",true,"CatalogObjects/Name:SculptureVaseOrchids"),
            new ThrownObjects(false,"SculptureTableCowPlant",true,"CatalogObjects/Name:SculptureTableCowPlant"),
            new ThrownObjects(false,"SculptureVaseSunflower",true,"CatalogObjects/Name:PlantSunflowers"),
            new ThrownObjects(false,"SculptureVaseDaffodil",true,"CatalogObjects/Name:SculptureVaseDaffodil"),
            new ThrownObjects(false,"FoodBirthdayCakeSlice",true,"CatalogObjects/Name:FoodBirthdayCakeSlice"),
            new ThrownObjects(false,"FoodSnackJuice",false,"CatalogObjects/Name:FoodSnackJuice"),
            new ThrownObjects(false,"FoodPizzaSlice",false,"CatalogObjects/Name:FoodPizzaSlice"),
            new ThrownObjects(true, "Steak", false,"Gameplay/Excel/Ingredients/Data:Steak"),
            new ThrownObjects(true, "Cheese", false,"Gameplay/Excel/Ingredients/Data:Cheese"),
            new ThrownObjects(true, "Marshmallow", false,"Gameplay/Excel/Ingredients/Data:Marshmallow"),
            new ThrownObjects(true, "Tofu", false,"Gameplay/Excel/Ingredients/Data:Tofu"),
            new ThrownObjects(true, "Egg", false,"Gameplay/Excel/Ingredients/Data:Egg"),
            new ThrownObjects(true, "Apple", false,"Gameplay/Excel/Ingredients/Data:Apple"),
            new ThrownObjects(true, "Banana", false,"Gameplay/Excel/Ingredients/Data:Banana"),
            new ThrownObjects(true, "Watermelon", false,"Gameplay/Excel/Ingredients/Data:Watermelon"),
            new ThrownObjects(true, "Lettuce", false,"Gameplay/Excel/Ingredients/Data:Lettuce"),
            new ThrownObjects(true, "Onion", false,"Gameplay/Excel/Ingredients/Data:Onion"),
            new ThrownObjects(true, "Potato", false,"Gameplay/Excel/Ingredients/Data:Potato"),
            new ThrownObjects(true, "Tomato", false,"Gameplay/Excel/Ingredients/Data:Tomato"),
            new ThrownObjects(false,"BaseBall",false,"CatalogObjects/Name:BaseBall"),
            new ThrownObjects(false,"Football",false,"CatalogObjects/Name:Football"),
            new ThrownObjects(false,"Newspaper",false,"CatalogObjects/Name:Newspaper"),
            new ThrownObjects(false,"RubberDucky",false,"CatalogObjects/Name:RubberDucky"),
            new ThrownObjects(false,"ToyRabbit",false,"CatalogObjects/Name:ToyRabbit"),
            new ThrownObjects(false,"TeddyBear",false,"CatalogObjects/Name:ToyStuffedAnimalTeddyBear"),
            new ThrownObjects(false, "SculptureWallLifePreserver", true,"CatalogObjects/Name:SculptureWallLifePreserver"),
	    new ThrownObjects(false, "BubbleBath", false, "CatalogObjects/Name:BubbleBath"),
            new ThrownObjects(true, "Bell Pepper", false,"Gameplay/Excel/Ingredients/Data:BellPepper"),
            new ThrownObjects(true, "Garlic", false,"Gameplay/Excel/Ingredients/Data:Garlic"),
            new ThrownObjects(false, "sculptureStageFlowersPink", true, "EP06/CatalogObjects/Name:sculptureStageFlowersPink"),
        };
        #region Accessors
        /// <summary>
        /// Exposes the static flag that SchedulePickUp sets.
        /// </summary>
        public static bool HasSimBeenSentToPassport
        {
            get { return Passport.bSimHasBeenSent; }
            set { Passport.bSimHasBeenSent = value; }
        }

        /// <summary>
        /// The only access point to mCurrentChallengeID in this class.
        /// </summary>
        public static PassportChallenges.ChallengeIds CurrentChallengeID
        {
            get { return Passport.mCurrentChallengeID; }
            set { Passport.mCurrentChallengeID = value; }
        }
        #endregion
        #region Enums
        /// <summary>
        /// Chooses what the PassportTaskInfo constructor starts. SendPlayerSim starts the pickup
        /// alarm, HostSim starts the arrive alarm, ReturnHomeSim creates the return situation at
        /// once, and ForceReturnHomeSim starts nothing.
        /// </summary>
        public enum SituationTypes
        {
            SendPlayerSim,
            HostSim,
            ReturnHomeSim,
            ForceReturnHomeSim,
        }

        /// <summary>
        /// Each member has an explicit value, so reordering the members does not change their
        /// numeric meaning.
        /// </summary>
        public enum JobStatus
        {
            Incomplete = -1,
            NormalSuccess = 0,
            DiedDuringVisit = 1,
            Failed = 2,
            Expired = 3,
        }

        /// <summary>
        /// Drives the switch in RemoveCommon. Only JobCompleted and JobCompletedButDied grant
        /// rewards and stamps; the other reasons only restore the sim.
        /// </summary>
        public enum RemovalReasons
        {
            Removed = 0,
            JobCompleted = 1,
            JobCompletedButDied = 2,
            JobRejected = 3,
            LastSimDied = 4,
        }
        #endregion

        /// <summary>
        /// Carries the raw result code that was passed to OnPassportErrorNotify.
        /// </summary>
        public class PassportNotifyEventArgs : EventArgs
        {
            public uint mResult;
            public PassportNotifyEventArgs(uint result)
            {
                mResult = result;
            }
        }

        #region Data Structures
        /// <summary>
        /// Per-trip state stored on SimDescription.PassportInfo. It keeps only the performer's
        /// description ID, so each callback looks the description up again and does nothing if the
        /// description has gone. Constructing it is what starts the trip behavior for the chosen
        /// SituationTypes value.
        /// </summary>
        [PersistableAttribute]
        public class PassportTaskInfo
        {
            public ulong performerID;
            /// <summary>
            /// Becomes true only for SendPlayerSim, and RemoveCommon clears it through
            /// SetInPassportStatus(false). CanSimsBeRemoved and GetAvailableSimsForRemoval read it
            /// through IsInCrossroads.
            /// </summary>
            bool isAwayInCrossroads = false;
            public bool IsInCrossroads
            {
                get { return this.isAwayInCrossroads; }
            }
            /// <summary>
            /// Delay in seconds before both the pickup alarm and the arrive alarm fire.
            /// </summary>
            [TunableAttribute]
            [TunableCommentAttribute("Range:  0 - 100  Description:  Time until a sim is picked up")]
            private static float kTimTillRideArrives = 10f;
            /// <summary>
            /// Both alarms are created as NeverPersisted, so a saved and reloaded game does not
            /// restore a pending pickup or arrival.
            /// </summary>
            AlarmHandle mPassportTransportAlarm = AlarmHandle.kInvalidHandle;

            // Constructor
            private PassportTaskInfo()
            {
            }
            
            /// <summary>
            /// Switches on the situation type. SendPlayerSim marks the sim as away, strips its
            /// inventory and schedules AlarmCallBackPickUp. HostSim schedules AlarmCallBackArrive.
            /// ReturnHomeSim calls AlarmCallbackReturnHome synchronously. ForceReturnHomeSim does
            /// nothing, because ForceImmediateReturnHome cleans up on its own.
            /// </summary>
            public PassportTaskInfo(SimDescription performer, SituationTypes type)
            {
                performerID = performer.SimDescriptionId;

                switch (type)
                {
                    case SituationTypes.SendPlayerSim:
                        {
                            isAwayInCrossroads = true;
                            // The inventory is taken before the pickup, so the items wait on the
                            // SimDescription for the whole trip until ReturnInventoryItems puts
                            // them back.
                            RemoveInventoryItems();
                            // Add an alarm to activate the Crossroads ride
                            mPassportTransportAlarm = AlarmManager.Global.AddAlarm( kTimTillRideArrives, TimeUnit.Seconds, AlarmCallBackPickUp , "Passport Send Alarm: " + performer.FullName, AlarmType.NeverPersisted, performer);
                            break;
                        }
                    case SituationTypes.HostSim:
                        {
                            // Start the arrive alarm
                            mPassportTransportAlarm = AlarmManager.Global.AddAlarm( kTimTillRideArrives, TimeUnit.Seconds, AlarmCallBackArrive , "Passport Arrive Alarm: " + performer.FullName, AlarmType.NeverPersisted, performer);
                            break;
                        }
                    case SituationTypes.ReturnHomeSim:
                        {
                            // Runs during construction rather than on an alarm. The situation it
                            // creates uses the static mHostedSim, not the performer ID.
                            AlarmCallbackReturnHome();
                            break;
                        }
                    case SituationTypes.ForceReturnHomeSim:
                        {
                            break;
                        }
                }
            }
            /// <summary>
            /// Stores the destroyed inventory on the description. It does nothing if the
            /// description is not found or the sim is not instantiated, and it replaces any list
            /// already stored.
            /// </summary>
            public void RemoveInventoryItems()
            {
                SimDescription simDesc = SimDescription.Find(performerID);
                if(simDesc != null)
                {
                    Sim sim = simDesc.CreatedSim;
                    if(sim != null)
                    {
                        simDesc.mInventoryItemsWhileInPassport = sim.Inventory.DestroyInventoryAndStoreInList();
                    }
                }
            }

            /// <summary>
            /// Restores the stored list into the live sim's inventory and then nulls the list, so a
            /// second call returns early. If the sim is not instantiated, the list is kept for a
            /// later call.
            /// </summary>
            public void ReturnInventoryItems()
            {
                SimDescription simDesc = SimDescription.Find(performerID);
                if(simDesc.mInventoryItemsWhileInPassport == null)
                {                    
                    return;
                }
                if(simDesc != null)
                {
                    Sim sim = simDesc.CreatedSim;
                    if(sim != null)
                    {
                        sim.Inventory.RestoreInventoryFromList(simDesc.mInventoryItemsWhileInPassport);
                        simDesc.mInventoryItemsWhileInPassport = null; //empty out that list for the next passport
                    }
                }
            }

            /// <summary>
            /// Tells the HUD model, with a false flag, that the performer's current world changed.
            /// RemoveCommon and OneShotHack_UpdateHousehold make the same call.
            /// </summary>
            public void SetUpPassportAlarmSend()
            {
                SimDescription simDesc = SimDescription.Find(performerID);
                if (simDesc != null)
                {
                    (Sims3.UI.Responder.Instance.HudModel as HudModel).OnSimCurrentWorldChanged(false, simDesc);
                }
            }

            /// <summary>
            /// Fires kTimTillRideArrives seconds after a SendPlayerSim task is created. If the sim
            /// is no longer instantiated, no pickup situation is created.
            /// </summary>
            private void AlarmCallBackPickUp()
            {
                SimDescription simDesc = SimDescription.Find(performerID);
                if (simDesc != null)
                {
                    Sim performer = simDesc.CreatedSim;
                    if (performer != null)
                    {
                        PassportPickupSituation.Create(performer);
                    }
                }
            }

            /// <summary>
            /// Checks only that the performer's description still exists. The host situation is
            /// then created for the static mHostedSim on that sim's home lot.
            /// </summary>
            private void AlarmCallBackArrive()
            {
                SimDescription simDesc = SimDescription.Find(performerID);
                if (simDesc != null)
                {
                    if (mHostedSim != null)
                    {
                        PassportHostSimSituation.Create(mHostedSim.LotHome, mHostedSim);
                    }
                }
            }

            /// <summary>
            /// Creates the return situation on the lot where mHostedSim currently is.
            /// </summary>
            private void AlarmCallbackReturnHome()
            {
                SimDescription simDesc = SimDescription.Find(performerID);
                if (simDesc != null)
                {
                    if (mHostedSim != null)
                    {
                        PassportReturnHomeSituation.Create(mHostedSim.LotCurrent, mHostedSim);
                    }
                }
            }

            /// <summary>
            /// Returns early when the status is unchanged.
            /// </summary>
            public void SetInPassportStatus(bool status)
            {
                if (isAwayInCrossroads == status)
                    return;

                isAwayInCrossroads = status;
            }
        }
        #endregion

        #region Statics
        /// <summary>
        /// Must run before any social features notification can reach Notify, because Instance
        /// stays null until it does. It also attaches OnWorldLoadFinished to the world load event.
        /// </summary>
        public static void Startup()
        {
            sInstance = new Passport();
            World.OnWorldLoadFinishedEventHandler += new EventHandler(OnWorldLoadFinished);
            SocialFeaturesEventSystem.Instance.RegisterListener(sInstance);
        }

        /// <summary>
        /// Unregisters only when the event system still exists, then drops the instance. It does
        /// not detach the world load handler that Startup attached.
        /// </summary>
        public static void Shutdown()
        {
            if (SocialFeaturesEventSystem.Instance != null)
            {
                SocialFeaturesEventSystem.Instance.UnregisterListener(Passport.sInstance);
            }
            Passport.sInstance = null;
        }

        public static Passport Instance
        {
            get 
            { 
                return sInstance; 
            }
        }
        #endregion

        #region Notify
        /// <summary>
        /// Dispatches social features callbacks by functionID, then by result code. The functionID
        /// 0 check is a separate if statement, while 72, 89, 26, 20 or 21, and 19 form one else-if
        /// chain. Codes not matched here are ignored.
        /// </summary>
        public void Notify(uint functionID, uint result, long param)
        {
            #region Login
            if (0 == functionID)
            {
                if (Household.ActiveHousehold != null)
                {
                    CheckForReturningSimsCallback();
                }
            }
            #endregion
            #region HostPassportSim
            if (72 == functionID)
            {
                switch (result)
                {
                    case 27:
                        // Runs DownloadSimCallback as a simulator task with param as the slot,
                        // rather than inline. The callback calls Simulator.Sleep between outfit
                        // builds, which needs a task context.
                        Simulator.AddObject(new OneShotFunctionWithParams(sInstance.DownloadSimCallback, param));
                        break;

                    case 25:
                    case 30:
                        {
                            // Success path for a pending upload. PrepSimForSend reads mUploadSim,
                            // so mUploadSim may be cleared only after the events, pickup and save
                            // have been scheduled. SchedulePickUp strips the inventory and starts
                            // both alarms before the save.
                            if (null != mUploadSim)
                            {
                                EventTracker.SendEvent(EventTypeId.kPassportSentSimLeftWorld, (IActor)mUploadSim);
                                Sims3.UI.GameEntry.ScreenCaptureOverlay.Display(false);
                                ProgressDialog.Close();
                                PrepSimForSend();
                                SchedulePickUp(mUploadSim);
                                SaveWhenModalExits();
                                mUploadSim = null;
                            }
                        }
                        break;

                    // Upload and download failure codes. With an upload pending, the sim's
                    // passport flags and challenge are reset so IsPassportSim turns false, and its
                    // return alarm is destroyed. With no upload pending, the code counts as a
                    // download failure only when param is 0 or 1.
                    case 1:
                    case 39:
                    case 40:
                    case 42:
                    case 43:
                    case 44:
                    case 45:
                    case 46:
                    case 47:
                    case 48:
                    case 49:
                    case 50:
                    case 51:
                    case 52:
                    case 53:
                    case 54:
                    case 55:
                    case 56:
                    case 57:
                    case 58:
                    case 59:
                    case 60:
                    case 61:
                    case 62:
                    case 63:
                        {
                            if (mUploadSim != null)
                            {
                                Sims3.UI.GameEntry.ScreenCaptureOverlay.Display(false);
                                ProgressDialog.Close();
                                mUploadSim.SimDescription.mCurrentPassportChallengeID = PassportChallenges.ChallengeIds.InvalidChallenge;
                                mUploadSim.SimDescription.IsTravelingForPassport = false;
                                mUploadSim.SimDescription.IsAwayForPassport = false;
                                SimpleMessageDialog.Show(Localization.LocalizeString("UI/Caption/Passport:PassportUploadFailedTitle"), Localization.LocalizeString("UI/Caption/Passport:PassportUploadFailedBody"));
                                mUploadSim.SimDescription.DestroyReturnAlarm();
                                OnPassportErrorNotify(result);
                            }
                            else
                            {
                                if (Convert.ToInt32(param) == 0 || // visiting sim or its household data
                                    Convert.ToInt32(param) == 1)   // is no longer available
                                {
                                    SimpleMessageDialog.Show(Localization.LocalizeString("UI/Caption/Passport:PassportDownloadFailedTitle"), Localization.LocalizeString("UI/Caption/Passport:PassportDownloadFailedBody"));
                                    OnPassportErrorNotify(result);
                                    mIsDownloadingASim = false;
                                }
                            }
                            break;
                        }
                    // Handled like the failure codes above, but the dialog uses a different body
                    // string for both the upload and the download case.
                    case 41:
                        {
                            // throws up a modal that cuts off all interaction with the game!! 
                            if (mUploadSim != null)
                            {
                                Sims3.UI.GameEntry.ScreenCaptureOverlay.Display(false);
                                ProgressDialog.Close();
                                mUploadSim.SimDescription.mCurrentPassportChallengeID = PassportChallenges.ChallengeIds.InvalidChallenge;
                                mUploadSim.SimDescription.IsTravelingForPassport = false;
                                mUploadSim.SimDescription.IsAwayForPassport = false;
                                SimpleMessageDialog.Show(Localization.LocalizeString("UI/Caption/Passport:PassportUploadFailedTitle"), Localization.LocalizeString("Ui/Caption/Passport:NoRegisteredGames"));
                                mUploadSim.SimDescription.DestroyReturnAlarm();
                                OnPassportErrorNotify(result);
                            }
                            else
                            {
                                if (Convert.ToInt32(param) == 0 || // visiting sim or its household data
                                    Convert.ToInt32(param) == 1)   // is no longer available
                                {
                                    // Let's these dialogs stack up.  We want some guarantee that each user
                                    // will see one.
                                    SimpleMessageDialog.Show(Localization.LocalizeString("UI/Caption/Passport:PassportDownloadFailedTitle"), Localization.LocalizeString("Ui/Caption/Passport:NoRegisteredGames"));
                                    OnPassportErrorNotify(result);
                                    mIsDownloadingASim = false;
                                }
                            }
                        }
                        break;
                    // With an upload pending, resets the upload flags and unlocks the game speed.
                    // The cancelled notification is shown whether or not an upload was pending,
                    // which requires PlumbBob.SelectedActor to be non-null.
                    case 35:
                        {
                            if (mUploadSim != null)
                            {
                                Sims3.UI.GameEntry.ScreenCaptureOverlay.Display(false);
                                ProgressDialog.Close();
                                mUploadSim.SimDescription.mCurrentPassportChallengeID = PassportChallenges.ChallengeIds.InvalidChallenge;
                                mUploadSim.SimDescription.IsTravelingForPassport = false;
                                mUploadSim.SimDescription.IsAwayForPassport = false;
                                Sims3.SimIFace.Gameflow.GameSpeed currentSpeed = Sims3.UI.Responder.Instance.ClockSpeedModel.CurrentGameSpeed;
                                Sims3.UI.Responder.Instance.ClockSpeedModel.UnlockGameSpeed();
                            }
                            // Let them know their sim is gone.
                            PlumbBob.SelectedActor.ShowTNSIfSelectable(TNSNames.PassportCancelledTNS);
                            OnPassportErrorNotify(result);
                        }
                        break;
                    // Resets a pending upload the same way as code 35, but without the
                    // notification. With no upload pending, it rechecks returning sims instead.
                    case 36:
                        {
                            if (mUploadSim != null)
                            {
                                Sims3.UI.GameEntry.ScreenCaptureOverlay.Display(false);
                                ProgressDialog.Close();
                                mUploadSim.SimDescription.mCurrentPassportChallengeID = PassportChallenges.ChallengeIds.InvalidChallenge;
                                mUploadSim.SimDescription.IsTravelingForPassport = false;
                                mUploadSim.SimDescription.IsAwayForPassport = false;
                                Sims3.SimIFace.Gameflow.GameSpeed currentSpeed = Sims3.UI.Responder.Instance.ClockSpeedModel.CurrentGameSpeed;
                                Sims3.UI.Responder.Instance.ClockSpeedModel.UnlockGameSpeed();
                                OnPassportErrorNotify(result);
                            }
                            else
                            {
                                CheckForReturningSimsCallback();
                            }
                        }
                        break;
                    // These codes only trigger a recheck of returning sims.
                    case 31:
                    case 37:
                    case 38:
                        {
                            CheckForReturningSimsCallback();
                        }
                        break;    
                }
            }
            #endregion
            #region SocialUpdates
            else if (89 == functionID)
            {
                switch (result)
                {
                    // Creates a new-post notice for the post ID in param. The account ID returned
                    // first is not used.
                    case 64:
                        {
                            Sims3.SimIFace.SocialFeatures.Accounts.GetID();
                            ConnectedNewPost.Create(Convert.ToInt64(param));
                            break;
                        }
                    case 66:
                        {
                            ConnectedNewComment.Create(Convert.ToInt64(param));
                            break;
                        }
                    case 69:
                        {
                            PassportModel.Instance.UpdatePassport();
                            break;
                        }
                    case 68:
                        {
                            ConnectedPassportMsg.Create(Convert.ToInt64(param));
                            break;
                        }
                    // Asks for the number of friends with status value 2 for the current account,
                    // and shows an offline message only when that count is non-zero.
                    case 72:
                        {
                            Int32 offlineMsgFriendRequests = (Int32)Sims3.SimIFace.SocialFeatures.Friends.GetNumberOfFriends(Sims3.SimIFace.SocialFeatures.Accounts.GetID(), (CRFRIENDSTATUS)2 );
                            if (0 == offlineMsgFriendRequests)
                                break;                           
                            ConnectedOfflineMsg.Create(ConnectedOfflineMsg.MsgTypes.FriendRequests, (uint)offlineMsgFriendRequests);
                            break;
                        }
                    // Shows the TNS message count only when it is non-zero and the product version
                    // check passes. The gift count is checked separately, so either message can
                    // appear without the other.
                    case 75:
                        {
                            Int32 offlineMsgTNS = Sims3.SimIFace.SocialFeatures.Wall.GetNumOfflineTNSMessages();
                            if( 0 != offlineMsgTNS && GameUtils.IsInstalled( (ProductVersion)2048 ) )
                                ConnectedOfflineMsg.Create(ConnectedOfflineMsg.MsgTypes.TNS, (uint)offlineMsgTNS);
                            
                            // messages for gifts on the wall?
                            Int32 offlineMsgGifts = (Int32)Sims3.SimIFace.SocialFeatures.Wall.GetNumberOfGiftPosts( Sims3.SimIFace.SocialFeatures.Accounts.GetID() );
                            if( 0 == offlineMsgGifts )
                                break;
                            ConnectedOfflineMsg.Create(ConnectedOfflineMsg.MsgTypes.Gift, (uint)offlineMsgGifts);
                            break;
                        }
                    // rebuild the wall and the tns only when needed and we're back in world
                    case 76:
                        {
                            // Outside the world this code is ignored, so no post notice or return
                            // check happens on menus or loading screens.
                            if( GameStates.IsInWorld() )
                            {
                                Sims3.SimIFace.SocialFeatures.Accounts.GetID();
                                ConnectedNewPost.Create(Convert.ToInt64(param));
                                CheckForReturningSimsCallback();
                            }
                            break;
                        }
                }
            }
            #endregion
            #region WallLoad
            else if (26 == functionID)
            {
                // Passes wall-load results straight to the passport model.
                PassportModel.Instance.GetWallCallback(result, param);
            }
            #endregion
            #region BlockUnblockRequest
            else if (20 == functionID
                || 21 == functionID )
            {
                // Both function IDs share one block/unblock handler.
                PassportModel.Instance.GetBlockUnblockCallback(result,param);
            }
            #endregion
            #region FriendRequest
            else if (19 == functionID)
            {
                // Result 0 counts as a sent request; any other value shows the failure text.
                if (0 == result)
                {
                    SimpleMessageDialog.Show(string.Empty, Localization.LocalizeString("Ui/Caption/SocialFeatures/Friends:FriendRequestSendSuccess"));
                }
                else
                {
                    SimpleMessageDialog.Show(string.Empty, Localization.LocalizeString("Ui/Caption/SocialFeatures/Friends:FriendRequestSendFailure"));
                }
            }
            #endregion
        }

        #endregion

        #region Global Functions
        /// <summary>
        /// Records which sim the next upload result refers to, and cancels its whole queue so no
        /// interaction runs while the upload is pending. Passing null clears the pending upload
        /// without cancelling anything.
        /// </summary>
        public static void SetUploadSim(Sim sim)
        {
            mUploadSim = sim;
            if (sim != null && sim.InteractionQueue != null)
            {
                sim.InteractionQueue.CancelAllInteractions();
            }
        }
        /// <summary>
        /// Returns false when there is no active household or it has fewer than two sims. Otherwise
        /// it counts sims with an active performance career who are not performing, not already on
        /// a passport, not dying, and not a ghost or imaginary friend. For example, with two sims
        /// of which one has no performance career and the other is mid-show, the count is 0 and the
        /// result is false.
        /// </summary>
        public static bool AreSimsAvailable()
        {
            if (Household.ActiveHousehold == null)
                return false;

            // do we have any sims that are not hosting performances, or could be hosting performances right?
            List<Sim> householdSims = Household.ActiveHousehold.Sims;
            if (householdSims.Count <= 1)
                return false;

            int nSimsAvailable = 0;
            foreach (Sim careerSim in householdSims)
            {
                if (null != careerSim.Occupation && careerSim.Occupation.IsActive && careerSim.OccupationAsPerformanceCareer != null &&
                    false == careerSim.OccupationAsPerformanceCareer.IsPerformingAShow && 
                    false == IsPassportSim(careerSim) && 
                    false == careerSim.IsDying() &&
                    false == careerSim.SimDescription.IsGhost &&
                    false == careerSim.SimDescription.IsImaginaryFriend)
                {
                    ++nSimsAvailable;
                }
            }

            return ( nSimsAvailable >= 1 ) ? true : false;
        }

        /// <summary>
        /// Assumes Household.ActiveHousehold is not null. The Guid test comes before the
        /// performance-career properties in the condition, so those properties are read only for
        /// sims in the requested career.
        /// </summary>
        public static List<Sim> GetValidSimsToSend(OccupationNames careerToSend, int careerLevelDesired)
        {
            List<Sim> households = Household.ActiveHousehold.Sims;
            List<Sim> valids = new List<Sim>();

            // A household with a single sim never yields a candidate and returns an empty list.
            if (households.Count < 2)
                return valids;

            foreach (Sim sim in households)
            {
                if (sim.Occupation != null &&
                    sim.Occupation.Guid == careerToSend && 
                    false == sim.OccupationAsPerformanceCareer.IsPerformingAShow && 
                    false == sim.OccupationAsPerformanceCareer.HasPerformingInteractions && 
                    sim.Occupation.Level >= careerLevelDesired &&
                    false == sim.SimDescription.IsAwayForPassport &&
                    false == sim.SimDescription.IsTravelingForPassport &&
                    false == sim.SimDescription.IsGhost &&
                    false == sim.SimDescription.IsImaginaryFriend)
                {
                    valids.Add(sim);
                }
            }

            return valids;
        }

        /// <summary>
        /// True as soon as any member's PassportInfo reports being away. It returns false for
        /// members without PassportInfo and for an empty household.
        /// </summary>
        public static bool CanSimsBeRemoved(Household household)
        {
            foreach (SimDescription sim in household.SimDescriptions)
            {
                if (sim.PassportInfo != null && sim.PassportInfo.IsInCrossroads)
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Applies the same filter as CanSimsBeRemoved but collects the matches. The list is empty
        /// when no member is away.
        /// </summary>
        public static List<SimDescription> GetAvailableSimsForRemoval(Household household)
        {
            List<SimDescription> sims = new List<SimDescription>();

            foreach (SimDescription sim in household.SimDescriptions)
            {
                if (sim.PassportInfo != null && sim.PassportInfo.IsInCrossroads)
                {
                    sims.Add(sim);
                }
            }

            return sims;
        }

        /// <summary>
        /// Builds the SendPlayerSim task, which strips the inventory and starts the pickup alarm,
        /// then arms the return alarm for kTimeForSimToRemainOutOfWorld hours. It always returns
        /// true.
        /// </summary>
        public static bool SchedulePickUp(Sim performer)
        {
            Passport.bSimHasBeenSent = true;

            performer.SimDescription.PassportInfo = new PassportTaskInfo(performer.SimDescription, SituationTypes.SendPlayerSim);
            performer.SimDescription.SetupReturnAlarm(kTimeForSimToRemainOutOfWorld);
            
            // all this doo-doo in the hopes of keeping a sim from wandering into the car on the off chance
            // that other code in the game removes the state machine situation (that seems to just 
            // quietly queue up interactions behind the scenes)
            if (performer.Occupation != null && (performer.CurrentInteraction as GoToPassportEventInRabbitHole) == null)
            {
                // Runs only when the current interaction is not a GoToPassportEventInRabbitHole. A
                // running one is left alone, and only the queued ones of that type are cancelled.
                performer.InteractionQueue.CancelAllInteractionsByType(GoToPassportEventInRabbitHole.Singleton);
            }

            return true;
        }

        // on rare occasions a popup may force us to save the game, macros need to come back to a spot that passport
        // knows wasn't forced to be a save initiated by the player in the pause while our sim was traveling.
        public static void SetForcedFilenameForSave_OnSendSimViaPassport( string name )
        {
            // The stored name is used once by the next SaveWhenModalExits and then cleared.
            mForcedSaveFilename = name;
        }

        /// <summary>
        /// When showConfirmation is set and the player declines, it returns false and leaves
        /// everything unchanged. Otherwise RemoveCommon restores the sim, and the method returns
        /// true.
        /// </summary>
        public static bool Remove(SimDescription performer, RemovalReasons removalReason, bool showConfirmation)
        {
            if (showConfirmation)
            {
                string message = Localization.LocalizeString("Ui/Caption/SocialFeatures:EarlyRemovalBody");

                string yes = Localization.LocalizeString("Ui/Caption/SocialFeatures:Yes");
                string no = Localization.LocalizeString("Ui/Caption/SocialFeatures:No");

                if (!TwoButtonDialog.Show(message, yes, no))
                {
                    return false;
                }
            }

            RemoveCommon(performer, removalReason);

            // CreatedSim is read after RemoveCommon, which may have instantiated the sim off
            // screen in the meantime.
            Sim sim = performer.CreatedSim;

            // If the sim exists in the world, attempt to fire the instance removed event
            if (sim != null)
            {
                EventTracker.SendEvent(EventTypeId.kRemovedSimFromPassport);
            }
            return true;
        }

        /// <summary>
        /// While a modal window is open, it reschedules itself as a one-shot simulator task and
        /// retries on the next run until no modal remains. The save then happens once, using the
        /// forced file name if one is set, and the game speed goes back to its pre-passport
        /// setting.
        /// </summary>
        public void SaveWhenModalExits()
        {
            
            if (UIManager.GetModalWindow() == null)
            {
                // optionally save to a special filename if we need to
                if (mForcedSaveFilename != null && mForcedSaveFilename != string.Empty)
                {
                    Sims3.Gameplay.UI.Responder.Instance.OptionsModel.SaveName = mForcedSaveFilename;
                }

                Sims3.UI.Responder.Instance.OptionsModel.SaveGame(true);

                PassportBookController.SetSpeedToPrePassportSpeed();

                // The forced name is cleared only after the save, so it applies to exactly one
                // save.
                if (mForcedSaveFilename != null && mForcedSaveFilename != string.Empty)
                {
                    mForcedSaveFilename = null;
                }
            }
            else
            {
                Simulator.AddObject(new OneShotFunctionTask(SaveWhenModalExits));
            }
        }

        /// <summary>
        /// Brings a passport sim back and cleans up after the trip. The outer catch swallows every
        /// exception, so a failure part-way through returns silently and the sim is only partly
        /// restored. Each later stage also has its own catch, so a failure in rewards or inventory
        /// restore does not skip the later steps.
        /// </summary>
        private static void RemoveCommon(SimDescription performer, RemovalReasons removalReason)
        {
            try
            {
                // The lot farthest from the sim's home is used as the spawn point when the sim has
                // to be instantiated off screen.
                Lot lot = LotManager.GetFarthestLot(performer.LotHome);
                
                if (performer.PassportInfo != null)
                {
                    performer.PassportInfo.SetInPassportStatus(false);
                }

                Sim sim = null;
                if (performer.CreatedSim == null)
                {
                    sim = performer.InstantiateOffScreen(lot);
                }
                else
                {
                    sim = performer.CreatedSim;
                }

                // When the sim has any occult type, that type is applied again through
                // AddOccultType.
                if (sim != null && sim.SimDescription.OccultManager != null && sim.SimDescription.OccultManager.HasAnyOccultType())
                {
                    sim.SimDescription.OccultManager.AddOccultType(sim.SimDescription.OccultManager.GetSimOccultInfo().OccultType, true, false, true);
                }

                switch (removalReason)
                {
                    case RemovalReasons.Removed:
                        {
                            break;
                        }
                    case RemovalReasons.JobCompletedButDied:
                    case RemovalReasons.JobCompleted:
                        {
                            try
                            {
                                // A sim that died during the event gets the NearDeathExperience
                                // buff before the rewards below.
                                if (removalReason == RemovalReasons.JobCompletedButDied)
                                {
                                    // performer died during the endEvent, they need a final curse.
                                    sim.BuffManager.AddElement(BuffNames.NearDeathExperience, Origin.FromPassport);
                                }

                                // These steps run in order: rewards, a stamp, the gifted item,
                                // challenge completion under the host's profile name, the return
                                // event, the performance event, and the tour buff and topic. An
                                // exception skips whatever follows within this inner try, but the
                                // removal itself still continues.
                                RewardsManager.GivePassportRewards(PassportChallenges.Instance.GetRewardsForChallenge((uint)sim.SimDescription.mCurrentPassportChallengeID, true), sim, Origin.FromPassport, false);
                                sim.SimDescription.IncrementPassportStamps();

                                // A gifted value of -1 means no item, and ItemCaughtDuringShow
                                // then returns without doing anything.
                                ItemCaughtDuringShow(Sims3.SimIFace.SocialFeatures.Passport.GetPassportGiftedItem(performer.mStoredSlot), performer.CreatedSim);

                                PassportChallenges.Instance.MarkChallengeAsComplete((uint)sim.SimDescription.mCurrentPassportChallengeID,
                                    sim.Name, Sims3.SimIFace.SocialFeatures.Profile.GetProfileName(Sims3.SimIFace.SocialFeatures.Passport.GetPassportHost(performer.mStoredSlot)), true);
                                
                                
                                EventTracker.SendEvent(EventTypeId.kPassportSentSimReturned, (IActor)sim);

                                JobId venue = PassportChallenges.Instance.GetVenueForChallenge((uint)sim.SimDescription.mCurrentPassportChallengeID);
                                PerformanceCareerEvent e = new PerformanceCareerEvent(EventTypeId.kPerformanceEvent, sim, venue, PlumbBob.SelectedActor.LotCurrent.GetMetaAutonomyType, PerformanceMeter.PerformanceResult.HitNumPieces);
                                SocialFeaturesEvent ev = new SocialFeaturesEvent(SocialFeatureEventType.PassportPerformCompleted, e);
                                EventTracker.SendEvent(ev);

                                sim.BuffManager.AddElement(Sims3.Gameplay.ActorSystems.BuffNames.ImKindOfABigDeal, Origin.FromGoingOnTour);
                                Socializing.ActiveTopic.AddToSim(sim, "TalkAboutTour");

                            }
                            catch (Exception)
                            {
                            }
                            break;
                        }
                    case RemovalReasons.JobRejected:
                    case RemovalReasons.LastSimDied:
                        {
                            break;
                        }
                }
               
                try
                {
                    // The slot is cancelled while it still holds its value, and only then reset to
                    // invalid. Reversing the order would cancel the invalid slot instead.
                    Sims3.SimIFace.SocialFeatures.Passport.CancelPassport(performer.mStoredSlot);
                    performer.mStoredSlot = PASSPORTSLOT.kPassportInvalidSlot;
                    performer.IsAwayForPassport = false;
                    performer.mShowResult = 0;
                    performer.DestroyReturnAlarm();
                }
                catch (Exception)
                {
                }

                // re-add the sim's inventory items from their passport travel outing
                try
                {
                    // Adds an inventory component when the sim has none, so that
                    // ReturnInventoryItems has somewhere to restore the items.
                    if (null == sim.Inventory)
                        sim.AddComponent<InventoryComponent>();
                    if (sim.SimDescription.PassportInfo != null)
                    {
                        sim.SimDescription.PassportInfo.ReturnInventoryItems();
                    }
                }
                catch (Exception)
                {
                }

                // From here IsPassportSim returns false for this sim, and PassportInfo is gone.
                // Any inventory that could not be restored above stays on the description.
                sim.SimDescription.mCurrentPassportChallengeID = PassportChallenges.ChallengeIds.InvalidChallenge;
                sim.SimDescription.PassportInfo = null;
    
                try
                {
                    (Sims3.UI.Responder.Instance.HudModel as HudModel).OnSimCurrentWorldChanged(false, performer);
                }
                catch (System.Exception)
                {
                }

                try
                {
                    // Sends the sim home at high priority. The three callbacks set
                    // IsReturningFromPassport for the length of the walk and clear it on success
                    // or failure.
                    Sim.MakeSimGoHome(sim, false, new InteractionPriority(InteractionPriorityLevel.High), Sim.WalkStyle.AutoSelect,
                        RemoveCommon_StartedGoHomeCallback, RemoveCommon_CompletedGoHomeCallback, RemoveCommon_FailedGoHomeCallback);
                }
                catch (System.Exception)
                {
                }

                // Update the current Household
                Simulator.AddObject(new OneShotFunctionWithParams(OneShotHack_UpdateHousehold, sim.SimDescription, StopWatch.TickStyles.Seconds, 3.0f));
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Repeats the HUD world-changed notice; RemoveCommon schedules it three seconds after the
        /// removal.
        /// </summary>
        private static void OneShotHack_UpdateHousehold(object performer)
        {
            (Sims3.UI.Responder.Instance.HudModel as HudModel).OnSimCurrentWorldChanged(false, performer as SimDescription);
        }

        /// <summary>
        /// Marks the sim as returning while the go-home walk is under way.
        /// </summary>
        public static void RemoveCommon_StartedGoHomeCallback(Sim s, float x)
        {
            s.SimDescription.IsReturningFromPassport = true;
        }

        /// <summary>
        /// Clears the returning flag when the walk finishes.
        /// </summary>
        public static void RemoveCommon_CompletedGoHomeCallback(Sim s, float x)
        {
            s.SimDescription.IsReturningFromPassport = false;
        }

        /// <summary>
        /// Clears the returning flag when the walk fails, so the sim is not left marked as
        /// returning.
        /// </summary>
        public static void RemoveCommon_FailedGoHomeCallback(Sim s, float x)
        {
            s.SimDescription.IsReturningFromPassport = false;
        }

        /// <summary>
        /// Reports mCanSendInvite, which nothing in this class changes.
        /// </summary>
        public static bool CanUserHostSim()
        {
            return mCanSendInvite;
        }

        /// <summary>
        /// For a valid post, marks that a download is in progress and schedules LoadHostSimDesc as
        /// a simulator task, then returns true. For an invalid post, it shows a dialog, refreshes
        /// the passport so the post drops off the screen, and returns false.
        /// </summary>
        public static bool LoadASim(long postID)
        {
            bool valid = Sims3.SimIFace.SocialFeatures.Passport.IsPassportPostValid(postID);

            if (valid)
            {
                mIsDownloadingASim = true;
                Simulator.AddObject(new OneShotFunctionWithParams(LoadHostSimDesc, postID));
            }
            else
            {
                SimpleMessageDialog.Show(Localization.LocalizeString("Ui/Caption/Passport:SimNoLongerAvailableTitle"),
                    Localization.LocalizeString("Ui/Caption/Passport:SimNoLongerAvailableBody"));

                // This post is no longer valid, assume that it is no longer available to download so remove it
                // from the screen.
                PassportModel.Instance.UpdatePassport();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Compares names with string.Compare, so the match is case-sensitive. Each matching
        /// passport sim gets its own confirmation prompt, and two sims with the same full name
        /// would each be offered for recall.
        /// </summary>
        public static void AttemptToRecallSim(object name)
        {
            foreach (SimDescription sim in Household.ActiveHousehold.SimDescriptions)
            {
                if (string.Compare(sim.FullName, (string)name) == 0 && IsPassportSim(sim))
                {
                    Remove(sim, RemovalReasons.Removed, true);
                }
            }
        }

        /// <summary>
        /// The first passport sim whose name matches decides the result: it compares the slot
        /// status with the raw value 25. The result is false when no sim matches.
        /// </summary>
        public static bool AllowRecallDuringPause(object name)
        {
            foreach (SimDescription sim in Household.ActiveHousehold.SimDescriptions)
            {
                if (string.Compare(sim.FullName, (string)name) == 0 && IsPassportSim(sim))
                {
                    return Sims3.SimIFace.SocialFeatures.Passport.GetPassportStatus(sim.mStoredSlot) == (CROSSROADSRETURNVALUE)25;
                }
            }
            return false;
        }

        /// <summary>
        /// Matches the slot's passport GUID against each household member. A match is removed
        /// without confirmation. With no match, the slot is cancelled directly, and in both cases
        /// the passport view is refreshed.
        /// </summary>
        public static void AttemptToRecallSimFromPassport(object data)
        {
            Pair<string, PASSPORTSLOT> recallData = (Pair<string, PASSPORTSLOT>)data;

            foreach (SimDescription sim in Household.ActiveHousehold.SimDescriptions)
            {
                if (Sims3.SimIFace.SocialFeatures.Passport.GetPassportGuid(recallData.Second) == (long)sim.PassportGUID)
                {
                    Remove(sim, RemovalReasons.Removed, false);
                    PassportModel.Instance.UpdatePassport();
                    return;
                }
            }

            Sims3.SimIFace.SocialFeatures.Passport.CancelPassport(recallData.Second);
            PassportModel.Instance.UpdatePassport();
        }

        /// <summary>
        /// First cancels the dead sim's slot if the sim was away, traveling or a passport sim. It
        /// then returns as soon as any other member is found at home who is instantiated, older
        /// than a child, not a ghost and not at boarding school. Only if no such member exists is
        /// the last away member found brought back with LastSimDied. For example, with a dead
        /// adult, an away adult and a toddler at home, the toddler fails the age test, so the away
        /// adult is recalled.
        /// </summary>
        public static void HouseholdSimDied(SimDescription simDesc)
        {
            int householdCount = Household.ActiveHousehold.SimDescriptions.Count;
            SimDescription awaySim = null;

            if (simDesc.IsAwayForPassport || simDesc.IsTravelingForPassport || IsPassportSim(simDesc))
            {
                Sims3.SimIFace.SocialFeatures.Passport.CancelPassport(simDesc.mStoredSlot);
            }

            foreach (SimDescription sim in Household.ActiveHousehold.SimDescriptions)
            {
                if (simDesc != sim)
                {
                    if (sim.mStoredSlot != PASSPORTSLOT.kPassportInvalidSlot)
                    {
                        awaySim = sim;
                    }
                    else if (sim.BoardingSchool == null && !sim.IsGhost &&
                        sim.Age != CASAgeGenderFlags.Baby && sim.Age != CASAgeGenderFlags.Toddler &&
                        sim.Age != CASAgeGenderFlags.Child &&
                        sim.CreatedSim != null)
                    {
                        // someone is still at home to keep the household going
                        return;
                    }
                }
            }

            if (awaySim != null)
            {
                RemoveCommon(awaySim, RemovalReasons.LastSimDied);
            }
        }

        #endregion

        #region Instance
        /// <summary>
        /// False when nothing is hosted; otherwise compares by reference with the hosted sim's
        /// description.
        /// </summary>
        public bool IsHostedSim(SimDescription desc)
        {
            if (mHostedSim == null)
                return false;

            return desc == mHostedSim.SimDescription;
        }
        #endregion

        #region Event Callbacks
        /// <summary>
        /// Imports the visiting sim from the resource key that the passport system currently
        /// exposes. It places the sim in the NPC household, rebuilds its outfits and sets up its
        /// gig. The result parameter is the slot that Notify passed on with result code 27.
        /// </summary>
        void DownloadSimCallback(object result)
        {
            ResourceKey simDescriptionKey = ResourceKey.kInvalidResourceKey;

            simDescriptionKey = Sims3.SimIFace.SocialFeatures.Passport.GetPassportSimResourceKey();

            PASSPORTSLOT slot = (PASSPORTSLOT)Convert.ToUInt32(result);

            ResourceKeyContentCategory URLType = ResourceKeyContentCategory.kSimDescription;
            SimDescription hostedSim = new SimDescription();
            if (DownloadContent.ImportSimDescription(simDescriptionKey, hostedSim, ref URLType))
            {
                // SimDescriptionIds are 0 when they come in through DownloadContent.ImportSimDescription(),
                // so give the description a unique id before it is added to a household and instantiated.
                hostedSim.SimDescriptionId = 0;
                // Zeroing the ID first makes sure MakeUniqueId runs on a description with no ID
                // set.
                hostedSim.SimDescriptionId = hostedSim.MakeUniqueId();  // create a new, real ID for this SimDescription.

                // Setting a real challenge ID is what makes IsPassportSim true for the visitor.
                hostedSim.mCurrentPassportChallengeID = (PassportChallenges.ChallengeIds)(uint)Sims3.SimIFace.SocialFeatures.Passport.GetPassportId(slot);

                Household.NpcHousehold.Add(hostedSim);

                // The visitor appears at the lot farthest from the active home, and only from this
                // point does mHostedSim hold a sim.
                mHostedSim = hostedSim.Instantiate(LotManager.GetFarthestLot(Household.ActiveHousehold.LotHome));

                mHasPerformedShow = false;
                mIsDownloadingASim = false;

                // The stage name becomes the visitor's first name and career stage name, and the
                // last name is emptied.
                string stageName = Sims3.SimIFace.SocialFeatures.Passport.GetPassportSimName(slot);
                mHostedSim.SimDescription.CareerManager.Occupation.StageName = stageName;
                mHostedSim.SimDescription.LastName = string.Empty;
                mHostedSim.SimDescription.FirstName = stageName;
                
                #region Passport CAS
                // One SimBuilder is cleared and reused for every outfit. Each SkinnyDip and then
                // Everyday outfit is rebuilt into a compressed cached outfit named "Passport_"
                // plus the category and index, and the rebuilt outfits replace the originals.
                SimBuilder b = new SimBuilder();
                b.UseCompression = true;

                b.Age = mHostedSim.SimDescription.Age;

                ArrayList outfitModels = new ArrayList();

                
                ArrayList socialClothingList = mHostedSim.SimDescription.GetOutfits(OutfitCategories.SkinnyDip);
                // The loop builds from the last index down and the re-add loop walks the built
                // list backwards, so the original order survives. With three outfits, the build
                // list is [o2, o1, o0] and re-adding from the end restores o0, o1, o2.
                for (int i = socialClothingList.Count - 1; i >= 0; i--)
                {
                    b.Clear();
                    b.UseCompression = true;

                    b.Age = mHostedSim.SimDescription.Age;

                    OutfitUtils.SetOutfit(b, mHostedSim.SimDescription.GetOutfit(OutfitCategories.SkinnyDip, i), mHostedSim.SimDescription);

                    b.BuildModel(0);
                    // Yields to the simulator after each model build, so a large wardrobe does not
                    // stall the game.
                    Simulator.Sleep(0);

                    ResourceKey outfitResKey = b.CacheOutfit("Passport_" + OutfitCategories.SkinnyDip.ToString() + i);
                    outfitModels.Add(new SimOutfit(outfitResKey));
                }



                // The originals are removed before the rebuilt copies are added, so the category
                // does not end up holding both.
                mHostedSim.SimDescription.RemoveOutfits(OutfitCategories.SkinnyDip, true);

                for (int i = outfitModels.Count - 1; i >= 0; i--)
                {
                    mHostedSim.SimDescription.AddOutfit(outfitModels[i] as SimOutfit, OutfitCategories.SkinnyDip);
                    Simulator.Sleep(0);
                }

                // Both lists are emptied so that outfitModels can be reused for the Everyday
                // category.
                outfitModels.Clear();
                socialClothingList.Clear();



                ArrayList everydayClothingList = mHostedSim.SimDescription.GetOutfits(OutfitCategories.Everyday);
                for (int i = everydayClothingList.Count - 1; i >= 0; i--)
                {
                    b.Clear();

                    b.UseCompression = true;
                    b.Age = mHostedSim.SimDescription.Age;
                    OutfitUtils.SetOutfit(b, mHostedSim.SimDescription.GetOutfit(OutfitCategories.Everyday, i), mHostedSim.SimDescription);

                    b.BuildModel(0);
                    Simulator.Sleep(0);

                    ResourceKey outfitResKey = b.CacheOutfit("Passport_" + OutfitCategories.Everyday.ToString() + i);
                    outfitModels.Add(new SimOutfit(outfitResKey));
                }

                mHostedSim.SimDescription.RemoveOutfits(OutfitCategories.Everyday, true);

                for (int i = outfitModels.Count - 1; i >= 0; i--)
                {
                    mHostedSim.SimDescription.AddOutfit(outfitModels[i] as SimOutfit, OutfitCategories.Everyday);
                    Simulator.Sleep(0);
                }

                // don't forget your uniform :) 
                mHostedSim.Occupation.AddAnyUniformsForCurrentLevelToWardrobe();
                // The occupation outfit is ensured before the switch to Everyday, so the sim is
                // added to the world already dressed.
                mHostedSim.Occupation.EnsureSimHasOccupationOutfit();
                mHostedSim.SwitchToOutfitWithoutSpin( OutfitCategories.Everyday );
                #endregion

                // The visitor starts at zero opacity with all interactions disabled, all motives
                // frozen (the exception list is empty) and autonomy disabled.
                // SchedulePickUpToReturnHome and ForceImmediateReturnHome undo the interaction and
                // autonomy lock.
                mHostedSim.SetOpacity(0, 0f);
                mHostedSim.OccupationAsPerformanceCareer.GiveAllCurrentCareerObjects(true);
                mHostedSim.AddToWorld();
                // Turn off all interactions for the visiting sim
                mHostedSim.DisableInteractions(InteractionsDisabledType.All);
                mHostedSim.Motives.FreezeDecayEverythingExcept(new CommodityKind[0]);
                mHostedSim.Autonomy.IncrementAutonomyDisabled();

                // If no gig can be created at the challenge's venue, the visitor is sent home
                // through SendHostedSimHome_GigNotPossible, which also disposes of it.
                if (!mHostedSim.OccupationAsPerformanceCareer.CreatePassportGig(PassportChallenges.Instance.GetVenueForChallenge((uint)mHostedSim.SimDescription.mCurrentPassportChallengeID)))
                {
                    SendHostedSimHome_GigNotPossible();
                    return;
                }

            }
            else
            {
                // On a failed import nothing was instantiated, so only the download flag is
                // cleared and a dialog is shown.
                mIsDownloadingASim = false;
                SimpleMessageDialog.Show(Localization.LocalizeString("UI/Caption/Passport:PassportDownloadFailedTitle"), Localization.LocalizeString("UI/Caption/Passport:PassportDownloadFailedBody"));
            }
        }

        public static void LoadHostSimDesc(object param)
        {
            // Converts the post ID passed in by LoadASim and starts the download. The result comes
            // back through Notify as function 72.
            SocialFeaturesEventSystem.Instance.DownloadSim(0, Convert.ToInt64(param));
        }
        #endregion

        /// <summary>
        /// Requires mHostedSim to be set. The ReturnHomeSim task created last runs
        /// AlarmCallbackReturnHome at once, so the return situation is created before this method
        /// returns true.
        /// </summary>
        public static bool SchedulePickUpToReturnHome()
        {
            
            // re-enable interactions, remove travel lock down
            mHostedSim.EnableInteractions();
            mHostedSim.Autonomy.DecrementAutonomyDisabled();
            
            if (mHostedSim.Occupation != null && (mHostedSim.CurrentInteraction as GoToPassportEventInRabbitHole) == null)
            {
                mHostedSim.InteractionQueue.CancelAllInteractionsByType(GoToPassportEventInRabbitHole.Singleton);
            }

            mHostedSim.SimDescription.PassportInfo = new PassportTaskInfo(mHostedSim.SimDescription, SituationTypes.ReturnHomeSim);

            return true;
        }

        /// <summary>
        /// Undoes the visitor's lock the same way, but the ForceReturnHomeSim task starts nothing.
        /// CleanupHostedSim then destroys the sim at once.
        /// </summary>
        public static bool ForceImmediateReturnHome()
        {
            // re-enable interactions, remove travel lock down
            mHostedSim.EnableInteractions();
            mHostedSim.Autonomy.DecrementAutonomyDisabled();

            mHostedSim.SimDescription.PassportInfo = new PassportTaskInfo(mHostedSim.SimDescription, SituationTypes.ForceReturnHomeSim);

            if (mHostedSim.Occupation != null && (mHostedSim.CurrentInteraction as GoToPassportEventInRabbitHole) == null)
            {
                mHostedSim.InteractionQueue.CancelAllInteractionsByType(GoToPassportEventInRabbitHole.Singleton);
            }

            CleanupHostedSim();

            return true;
        }

        #region Playstyle Checks
        public static bool CanUserHostThisSim(CommercialLotSubType venue)
        {
            // True when at least one commercial lot of the given venue type exists.
            List<Lot> lots = LotManager.GetCommercialLots(venue);

            if (lots.Count > 0)
                return true;

            return false;
        }

        #region Checkers
        /// <summary>
        /// Does nothing unless the player is logged in and an active household exists. While any
        /// member is still traveling, it reschedules itself every five seconds and does nothing
        /// else. Once no member is traveling, each sim with a valid slot that this account sent is
        /// checked: first for a host change, then by slot status, and routed to Remove with a
        /// matching reason.
        /// </summary>
        private static void CheckForReturningSimsCallback()
        {
            if (Sims3.SimIFace.SocialFeatures.Accounts.IsLoggedIn())
            {
                if (Household.ActiveHousehold != null)
                {
                    if (Household.ActiveHousehold.AllSimDescriptions != null)
                    {
                        Sims3.SimIFace.SocialFeatures.Accounts.GetID();
                        bool blockReturnTillResponse = false;
                        foreach (SimDescription s in Household.ActiveHousehold.AllSimDescriptions)
                        {
                            if (s.IsTravelingForPassport == true)
                            {
                                blockReturnTillResponse = true;
                                break;
                            }
                        }
                        if (blockReturnTillResponse)
                        {
                            Simulator.AddObject(new OneShotFunctionTask(CheckForReturningSimsCallback, StopWatch.TickStyles.Seconds, 5.0f, true));
                        }
                        else
                        {
                            foreach (SimDescription s in Household.ActiveHousehold.AllSimDescriptions)
                            {
                                if (s.mStoredSlot != PASSPORTSLOT.kPassportInvalidSlot)
                                {
                                    // Only sims sent from the current account are handled, so
                                    // slots belonging to other accounts are left alone.
                                    if (s.mSenderNucleusID == (ulong)Sims3.SimIFace.SocialFeatures.Accounts.GetID())
                                    {
                                        #region Host Change Check
                                        // A slot GUID that no longer matches the sim's stored
                                        // passport GUID is treated as a rejection.
                                        if (Sims3.SimIFace.SocialFeatures.Passport.GetPassportGuid(s.mStoredSlot) != (long)s.PassportGUID)
                                        {
                                            Remove(s, RemovalReasons.JobRejected, false);
                                        }
                                        #endregion

                                        CROSSROADSRETURNVALUE passportResult = Sims3.SimIFace.SocialFeatures.Passport.GetPassportStatus(s.mStoredSlot);
                                        #region Successful Return
                                        // Both of these statuses count as a completed visit, so
                                        // both grant the rewards.
                                        if (passportResult == CROSSROADSRETURNVALUE.kPassportVisitCompleted || passportResult == CROSSROADSRETURNVALUE.kPassportResultsOutOfData)
                                        {
                                            Remove(s, RemovalReasons.JobCompleted, false);
                                        }
                                        #endregion

                                        #region Dies while visiting
                                        if (passportResult == CROSSROADSRETURNVALUE.kPassportDied)
                                        {
                                            Remove(s, RemovalReasons.JobCompletedButDied, false);
                                        }
                                        #endregion

                                        #region Rejection
                                        // A cancelled event and a declined event each leave an
                                        // offline message keyed by the slot before the sim is
                                        // returned without rewards.
                                        if (passportResult == CROSSROADSRETURNVALUE.kPassportUserCanceled)
                                        {
                                            ConnectedOfflineMsg.Create(ConnectedOfflineMsg.MsgTypes.EventCanceled, (uint)s.mStoredSlot);
                                            Remove(s, RemovalReasons.JobRejected, false);
                                        }

                                        if (passportResult == CROSSROADSRETURNVALUE.kPassportHostDeclined)
                                        {
                                            ConnectedOfflineMsg.Create(ConnectedOfflineMsg.MsgTypes.EventDeclined, (uint)s.mStoredSlot);
                                            Remove(s, RemovalReasons.JobRejected, false);
                                        }

                                        // When the host has left, the sim is returned as plain
                                        // Removed, with no rewards and no message.
                                        if (passportResult == CROSSROADSRETURNVALUE.kPassportHostLeft)
                                        {
                                            Remove(s, RemovalReasons.Removed, false);
                                        }
                                        #endregion
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Attached in Startup, but its body is empty.
        /// </summary>
        private static void OnWorldLoadFinished(object sender, EventArgs args)
        {

        }

        /// <summary>
        /// Adds a household-selected listener every time it runs. When the game has no edit-in-game
        /// switch, it keeps listening until live mode is reached, then checks returning sims and
        /// sets normal speed. When that switch exists, it removes itself at once without checking.
        /// </summary>
        private ListenerAction OnLoadingScreenDisposed(Event e)
        {
            mHouseholdChangedEventListener = EventTracker.AddListener(EventTypeId.kHouseholdSelected,
                                                           new ProcessEventDelegate(OnHouseholdChanged));

            if (!Sims3.SimIFace.Environment.HasEditInGameModeSwitch)
            {
                InWorldSubState state = GameStates.GetInWorldSubState() as InWorldSubState;

                if ((state == null) || (state.StateId != (int)InWorldState.SubState.LiveMode))
                {
                    return ListenerAction.Keep;
                }

                CheckForReturningSimsCallback();
                Sims3.SimIFace.Gameflow.SetGameSpeed(Sims3.SimIFace.Gameflow.GameSpeed.kNormal, Sims3.SimIFace.Gameflow.SetGameSpeedContext.Gameplay);
            }
            return ListenerAction.Remove;
        }

        /// <summary>
        /// Finds the first PassportShow map tag on any active household sim. It then gives a copy
        /// to each human child-or-older member whose manager lacks that tag's guid, and keeps
        /// listening for later household changes.
        /// </summary>
        private ListenerAction OnHouseholdChanged(Event e)
        {
            if (Household.ActiveHousehold != null)
            {
                PassportShow passportTag = null;

                foreach (Sim sim in Household.ActiveHousehold.Sims)
                {
                    if (sim.MapTagManager != null)
                    {
                        List<IMapTag> currentTags = sim.MapTagManager.GetCurrentMapTags();
                        foreach (IMapTag tag in currentTags)
                        {
                            passportTag = tag as PassportShow;
                            if (passportTag != null)
                                break;
                        }
                        if (passportTag != null)
                            break;
                    }
                }

                if (passportTag != null)
                {
                    foreach (Sim sim in Household.ActiveHousehold.Sims)
                    {
                        if (sim.IsHuman && sim.SimDescription.ChildOrAbove)
                        {
                            MapTagManager simMapTagManager = sim.MapTagManager;

                            if (simMapTagManager != null
                                && !simMapTagManager.HasTag(passportTag.ObjectGuid)
                                )
                            {
                                PassportShow tag = new PassportShow(passportTag, sim);
                                simMapTagManager.AddTag(tag);
                                simMapTagManager.RefreshTag(tag);
                            }
                        }
                    }
                }
            }

            return ListenerAction.Keep;
        }
        #endregion

        /// <summary>
        /// Map tags are cleaned up only when the visitor has a gig today with a lot. The finish
        /// type reported for the hosting follows mShowResult. The finally block disposes of the
        /// visitor even if reporting throws.
        /// </summary>
        public void SendHostedSimHomeImmediately()
        {
            if (mHostedSim == null)
                return;
            try
            {
                try
                {
                    if (Household.ActiveHousehold != null)
                    {
                        if (mHostedSim != null)
                        {
                            if (mHostedSim.OccupationAsPerformanceCareer != null)
                            {
                                Gig curGig = mHostedSim.OccupationAsPerformanceCareer.GetTodaysGig();
                                if (curGig != null)
                                {
                                    if (curGig.Lot != null)
                                    {
                                        CleanUpPassportMapTags();
                                    }
                                }
                            }
                        }
                    }
                    if (mHostedSim.SimDescription.mShowResult == PASSPORTFINISHTYPE.kPassportHostDelete)
                    {
                        Sims3.SimIFace.SocialFeatures.Passport.CompletePassportHosting(PASSPORTFINISHTYPE.kPassportHostDelete);
                    }
                    else
                    {
                        Sims3.SimIFace.SocialFeatures.Passport.CompletePassportHosting(PASSPORTFINISHTYPE.kPassportHostFinish);
                    }
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                CleanupHostedSim();
            }
        }

        /// <summary>
        /// Reports hosting as completed: it sends the host-completed event, disables the visitor's
        /// interactions, finishes the hosting and marks the challenge complete. It then gives the
        /// one-time reward to the selected sim and HostedAFriend to every active household sim.
        /// Exceptions are swallowed, and the visitor is disposed of in the finally block either
        /// way.
        /// </summary>
        public static void SendHostedSimHome_GenericFailure()
        {
            if (mHostedSim != null)
            {
                try
                {
                    try
                    {
                        // Which slot's owner supplies the profile name below depends on whether
                        // the computer slot's owner value is positive.
                        JobId venue = PassportChallenges.Instance.GetVenueForChallenge((uint)mHostedSim.SimDescription.mCurrentPassportChallengeID);
                        PerformanceCareerEvent e = new PerformanceCareerEvent(EventTypeId.kPerformanceEvent, mHostedSim, venue, PlumbBob.SelectedActor.LotCurrent.GetMetaAutonomyType, PerformanceMeter.PerformanceResult.HitNumPieces);
                        SocialFeaturesEvent ev = new SocialFeaturesEvent(SocialFeatureEventType.PassportHostCompleted, e);
                        EventTracker.SendEvent(ev);

                        // stops the script or AP will throw a c++ exception.
                        mHostedSim.DisableInteractions(InteractionsDisabledType.All);
                        // Let AP know the finish type.
                        Sims3.SimIFace.SocialFeatures.Passport.CompletePassportHosting(PASSPORTFINISHTYPE.kPassportHostFinish);
                        // The gig has completed so update the challenge accordingly so that the host sim won't
                        // appear in the place they were before and if this is a first time this challenge is
                        // complete it'll appear in the place where it would unlock a new one.
                        if (Sims3.SimIFace.SocialFeatures.Passport.GetPassportSimOwner(PASSPORTSLOT.kPassportComputerSlot) <= 0)
                        {
                            PassportChallenges.Instance.MarkChallengeAsComplete((uint)mHostedSim.SimDescription.mCurrentPassportChallengeID,
                                mHostedSim.Name, Sims3.SimIFace.SocialFeatures.Profile.GetProfileName(Sims3.SimIFace.SocialFeatures.Passport.GetPassportSimOwner(PASSPORTSLOT.kPassportComputerSlot)), false);
                        }
                        else
                        {
                            PassportChallenges.Instance.MarkChallengeAsComplete((uint)mHostedSim.SimDescription.mCurrentPassportChallengeID,
                                mHostedSim.Name, Sims3.SimIFace.SocialFeatures.Profile.GetProfileName(Sims3.SimIFace.SocialFeatures.Passport.GetPassportSimOwner(PASSPORTSLOT.kPassportComponentHolderSlot)), false);
                        }

                        // give one time reward
                        RewardsManager.GivePassportRewards(PassportChallenges.Instance.GetRewardsForChallenge((uint)mHostedSim.SimDescription.mCurrentPassportChallengeID, false), PlumbBob.SelectedActor, Origin.FromPassport, true);

                        foreach (Sim sim in Household.ActiveHousehold.Sims)
                        {
                            sim.BuffManager.AddElement(Sims3.Gameplay.ActorSystems.BuffNames.HostedAFriend, Origin.FromPassport);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                finally
                {
                    CleanupHostedSim();
                }
            }
        }

        /// <summary>
        /// Same reporting, reward and cleanup sequence as SendHostedSimHome_GenericFailure,
        /// preceded by a dialog telling the player the gig cannot happen. DownloadSimCallback calls
        /// it when gig creation fails.
        /// </summary>
        public static void SendHostedSimHome_GigNotPossible()
        {
            if (mHostedSim != null)
            {
                try
                {
                    try
                    {
                        SimpleMessageDialog.Show(Localization.LocalizeString("Ui/Caption/Passport:GigNotPossibleTitle"), Localization.LocalizeString("Ui/Caption/Passport:GigNotPossibleBody"));

                        JobId venue = PassportChallenges.Instance.GetVenueForChallenge((uint)mHostedSim.SimDescription.mCurrentPassportChallengeID);
                        PerformanceCareerEvent e = new PerformanceCareerEvent(EventTypeId.kPerformanceEvent, mHostedSim, venue, PlumbBob.SelectedActor.LotCurrent.GetMetaAutonomyType, PerformanceMeter.PerformanceResult.HitNumPieces);
                        SocialFeaturesEvent ev = new SocialFeaturesEvent(SocialFeatureEventType.PassportHostCompleted, e);
                        EventTracker.SendEvent(ev);

                        // stops the script or AP will throw a c++ exception.
                        mHostedSim.DisableInteractions(InteractionsDisabledType.All);
                        // Let AP know the finish type.
                        Sims3.SimIFace.SocialFeatures.Passport.CompletePassportHosting(PASSPORTFINISHTYPE.kPassportHostFinish);
                        // The gig has completed so update the challenge accordingly so that the host sim won't
                        // appear in the place they were before and if this is a first time this challenge is
                        // complete it'll appear in the place where it would unlock a new one.
                        if( Sims3.SimIFace.SocialFeatures.Passport.GetPassportSimOwner( PASSPORTSLOT.kPassportComputerSlot ) <= 0 )
                        { 
                            PassportChallenges.Instance.MarkChallengeAsComplete((uint)mHostedSim.SimDescription.mCurrentPassportChallengeID,
                                mHostedSim.Name, Sims3.SimIFace.SocialFeatures.Profile.GetProfileName(Sims3.SimIFace.SocialFeatures.Passport.GetPassportSimOwner(PASSPORTSLOT.kPassportComputerSlot)), false);
                        }
                        else 
                        {
                            PassportChallenges.Instance.MarkChallengeAsComplete((uint)mHostedSim.SimDescription.mCurrentPassportChallengeID,
                                mHostedSim.Name, Sims3.SimIFace.SocialFeatures.Profile.GetProfileName(Sims3.SimIFace.SocialFeatures.Passport.GetPassportSimOwner(PASSPORTSLOT.kPassportComponentHolderSlot)), false);
                        }

                        // give one time reward
                        RewardsManager.GivePassportRewards(PassportChallenges.Instance.GetRewardsForChallenge((uint)mHostedSim.SimDescription.mCurrentPassportChallengeID, false), PlumbBob.SelectedActor, Origin.FromPassport, true);

                        foreach (Sim sim in Household.ActiveHousehold.Sims)
                        {
                            sim.BuffManager.AddElement(Sims3.Gameplay.ActorSystems.BuffNames.HostedAFriend, Origin.FromPassport);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                finally
                {
                    // If the sim is in the settlement when the script completes, just pick them up and clean up
                    // If the sim isn't in the settelement DO NOT send a failure situation to them or they'll appear among you.
                    CleanupHostedSim();
                }
            }
        }

        /// <summary>
        /// Disposes of the visitor without events, challenge completion or rewards.
        /// </summary>
        public static void SendHostedSimHome_GigCancelled()
        {
            CleanupHostedSim();
        }

        #region Is Hosted?
        /// <summary>
        /// True only for the very same Sim object as mHostedSim, and only while it still has a
        /// valid challenge ID.
        /// </summary>
        public static bool IsHostedPassportSim(Sim toTest)
        {
            if (mHostedSim != null && IsPassportSim(toTest) )
            {
                if (mHostedSim == toTest)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// A null sim is not a passport sim; otherwise the check is done on its description.
        /// </summary>
        public static bool IsPassportSim(Sim toTest)
        {
            if (toTest == null)
                return false;

            return IsPassportSim(toTest.SimDescription);
        }

        /// <summary>
        /// A valid challenge ID marks a passport sim. It is set for a visitor in
        /// DownloadSimCallback and reset in RemoveCommon and in the upload failure cases of Notify.
        /// </summary>
        public static bool IsPassportSim(SimDescription toTest)
        {
            if (toTest == null)
                return false;

            return (toTest.mCurrentPassportChallengeID != PassportChallenges.ChallengeIds.InvalidChallenge);
        }

        /// <summary>
        /// Looks only at the selected sim's household, and returns false when there is no selected
        /// sim or household.
        /// </summary>
        public static bool IsSimAwayInPassport()
        {
            if (PlumbBob.SelectedActor == null || 
                PlumbBob.SelectedActor.Household == null || 
                PlumbBob.SelectedActor.Household.SimDescriptions == null)
            {
                return false;
            }

            foreach (SimDescription sim in PlumbBob.SelectedActor.Household.SimDescriptions)
            {
                if (sim.IsAwayForPassport)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Scans the selected sim's household, not the argument. It counts only away members that
        /// the given household also contains.
        /// </summary>
        public static bool IsHouseholdSimAwayInPassport(Household household)
        {
            if (PlumbBob.SelectedActor == null || 
                PlumbBob.SelectedActor.Household == null ||
                PlumbBob.SelectedActor.Household.SimDescriptions == null)
            {
                return false;
            }

            foreach (SimDescription sim in PlumbBob.SelectedActor.Household.SimDescriptions)
            {
                if (sim.IsAwayForPassport && household.Contains(sim))
                    return true;
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Cancels the active skill opportunity if any of its requirements is HasActiveRockBand.
        /// The first such requirement cancels it, and the loop stops there.
        /// </summary>
        private void CheckRemoveOpportunities(Sim sim)
        {
            if (sim == null)
            {
                return;
            }

            OpportunityManager opportunityManager = sim.OpportunityManager;

            if (opportunityManager == null)
            {
                return;
            }

            Opportunity opp = sim.OpportunityManager.GetActiveOpportunity(OpportunityCategory.Skill);

            if (opp != null)
            {
                foreach (object item in opp.SharedData.mRequirementList)
                {
                    Opportunity.OpportunitySharedData.RequirementInfo requirement = item as Opportunity.OpportunitySharedData.RequirementInfo;
                    if (requirement != null && requirement.mType == RequirementType.HasActiveRockBand)
                    {
                        sim.OpportunityManager.CancelOpportunity(opp.Guid);
                        break;
                    }
                }
            }
        }

        public static void CleanUpPassportMapTags()
        {
            // Requires an active household. It removes the passport map tags from every member
            // that has a map tag manager.
            foreach (Sim sim in Household.ActiveHousehold.Sims)
            {
                if (sim.MapTagManager != null)
                {
                    sim.MapTagManager.RemoveMapTagsOfType(MapTagType.Passport_SimCape);
                }
            }
        }

        /// <summary>
        /// Undoes what PrepSimForSend stored: opportunities are fixed up for travel, buffs are
        /// reloaded from the description, and the stripped inventory is restored when PassportInfo
        /// still exists.
        /// </summary>
        public static void SimCleanup_OnReturnToWorld(Sim toCleanUp)
        {
            if (toCleanUp != null)
            {
                // copied mostly from Sim.ResetForTravel() and Sim.ResetForTravelComplete()
                if (toCleanUp.OpportunityManager != null)
                {
                    toCleanUp.OpportunityManager.TravelFixup();
                    toCleanUp.SimDescription.NeedsOpportunityImport = false;
                }

                if (toCleanUp.BuffManager != null)
                {
                    toCleanUp.BuffManager.LoadBuffsFromTravel(toCleanUp.SimDescription);
                }

                if (toCleanUp.SimDescription.PassportInfo != null)
                {
                    toCleanUp.SimDescription.PassportInfo.ReturnInventoryItems();
                }
            }
        }
        /// <summary>
        /// Packs the table index into the upper 16 bits and the quality into the lower bits. For
        /// example, index 5 becomes 5 &lt;&lt; 16 = 327680, OR the quality value. The message goes
        /// to the computer slot when that slot's component is active, otherwise to the component
        /// holder slot.
        /// </summary>
        public static void ItemThrownToPassportSim(int index, Quality quality)
        {
            index <<= 16;
            int result = index | (int)quality;
            if (Sims3.SimIFace.SocialFeatures.Passport.GetPassportStatus(PASSPORTSLOT.kPassportComputerSlot) == CROSSROADSRETURNVALUE.kPassportComponentActive)
            {
                Sims3.SimIFace.SocialFeatures.Passport.SendPassportMessage(PASSPORTSLOT.kPassportComputerSlot, (uint)PassportStatus.Succeeded, result);
            }
            else
            {
                Sims3.SimIFace.SocialFeatures.Passport.SendPassportMessage(PASSPORTSLOT.kPassportComponentHolderSlot, (uint)PassportStatus.Succeeded, result);
            }
        }
        public static void ItemCaughtDuringShow(int item, Sim performer)
        {
            // A value of -1 means nothing was gifted.
            if (item == -1)
            {
                return;
            }

            // Only the index bits are used; the quality in the lower 16 bits is ignored. For
            // example, 0x00060003 masks to 0x00060000 and shifts to 6, which is FoodPizzaSlice, so
            // a pizza slice goes into the performer's inventory. Indexes at or beyond the table
            // length are ignored.
            uint indexItem = ((uint)item & INDEX_MASK);
            
            indexItem >>= 16;

            if (indexItem >= 0 && indexItem < ThrownObjectsList.Length)
            {
                string toCreate = ThrownObjectsList[indexItem].metadorID;
                string[] parameterNames = new string[2];

                // An ingredient only produces a notification, and no object is created or added to
                // any inventory.
                if (ThrownObjectsList[indexItem].isIngredient)
                {
                    parameterNames[0] = Localization.LocalizeString(ThrownObjectsList[indexItem].halID);
                    parameterNames[1] = performer.Name;

                    performer.ShowTNSIfSelectable(Localization.LocalizeString("Ui/Caption/Passport:IngredientCaught", parameterNames), StyledNotification.NotificationStyle.kGameMessagePositive);
                    return;
                }

                if (toCreate != null || toCreate != string.Empty)
                {
                    // Non-ingredient items are created out of world, then offered to the shared
                    // family inventory or the performer's inventory according to the table entry,
                    // and announced using the created object's localized name.
                    Sims3.Gameplay.Abstracts.GameObject objCreated = GlobalFunctions.CreateObjectOutOfWorld(toCreate) as Sims3.Gameplay.Abstracts.GameObject;

                    if (ThrownObjectsList[indexItem].familyInventory)
                    {
                        Household.ActiveHousehold.SharedFamilyInventory.Inventory.TryToAdd(objCreated);
                    }
                    else
                    {
                        performer.Inventory.TryToAdd(objCreated);
                    }

                    parameterNames[0] = objCreated.GetLocalizedName();
                    parameterNames[1] = performer.Name;

                    performer.ShowTNSIfSelectable(Localization.LocalizeString("Ui/Caption/Passport:ObjectCaught", parameterNames), StyledNotification.NotificationStyle.kGameMessagePositive);
                }
            }
        }       

        /// <summary>
        /// No bounds check is done, so the index must lie within ThrownObjectsList, which holds 30
        /// entries.
        /// </summary>
        public static string GetObjectNameFromIndex(int index)
        {
            string name = Localization.LocalizeString(ThrownObjectsList[index].halID);
            return name;
        }

        /// <summary>
        /// Counts a download still in progress as hosting, just as the static GetIsHostingASim
        /// does.
        /// </summary>
        public bool IsCurrentlyHosting()
        {
            return (mHostedSim != null) || mIsDownloadingASim;
        }

        public Sim GetHostedSim()
        {
            return mHostedSim;
        }

        public static bool GetIsHostingASim()
        {
            return (mHostedSim != null) || mIsDownloadingASim;
        }
        
        /// <summary>
        /// When the visitor has a ghost's urnstone, only the urnstone is disposed. Otherwise the
        /// visitor's jobs are removed, it leaves its household, it is reset and destroyed, and its
        /// description is disposed. Exceptions are swallowed, and mHostedSim is nulled in every
        /// case, so calling this again is harmless.
        /// </summary>
        public static void CleanupHostedSim()
        {
            try
            {
                if (mHostedSim == null)
                    return;

                Urnstone ghostsUrnstone = Urnstone.FindGhostsGrave(mHostedSim);
                if (ghostsUrnstone != null)
                {
                    ghostsUrnstone.Dispose();
                }
                else
                {
                    if (mHostedSim.OccupationAsPerformanceCareer != null)
                    {
                        mHostedSim.OccupationAsPerformanceCareer.RemoveAllJobs();
                    }

                    if (mHostedSim.Household != null)
                    {
                        mHostedSim.Household.Remove(mHostedSim.SimDescription);
                    }

                    SimDescription simDesc = mHostedSim.SimDescription;

                    mHostedSim.OnReset();
                    mHostedSim.Destroy();

                    simDesc.Dispose();
                    simDesc = null;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                mHostedSim = null;
            }
        }
        #endregion

        /// <summary>
        /// Must run while mUploadSim is still set. It cancels any skill opportunity that needs an
        /// active rock band, then stores the remaining opportunities and buffs for travel;
        /// SimCleanup_OnReturnToWorld restores them later.
        /// </summary>
        private void PrepSimForSend()
        {
            CheckRemoveOpportunities(mUploadSim);

            if (mUploadSim.OpportunityManager != null)
            {
                // store away all opps
                mUploadSim.OpportunityManager.StoreOpportunitiesForTravel();
            }

            if (mUploadSim.BuffManager != null)
            {
                mUploadSim.BuffManager.StoreBuffsForTravel(mUploadSim.SimDescription);
            }
        }
    }
}
