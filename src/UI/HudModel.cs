/*
 * Keeps the HUD's per-Sim display data and a few pieces of HUD state, and turns game notifications
 * into two events, SimChanged and RefreshRequested. GetSimInfo builds a SimInfo from the live Sim
 * the first time an id is asked for and caches it. Change notifications drop that cache entry
 * through NotifySimChanged before raising SimChanged, so the next GetSimInfo call rebuilds it.
 * Other notifications raise RefreshRequested with a RefreshReason naming what to redraw. The
 * static helpers reach the live model through Instance.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI.CAS;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.UI
{
    public class HudModel : IHudModel
    {
        /// <summary>
        /// Tells a RefreshRequested subscriber which part of the HUD to redraw; each value is
        /// raised by exactly one method of this class.
        /// </summary>
        public enum RefreshReason
        {
            Relationships,
            AgingYearLength,
            ClockFormat,
            TimeAlmanac,
            CurrentSimInfoSkewer,
            MagicMotiveBar,
            Posture,
            Lunar,
            TemperatureWave,
            LotLevelInfo,
            HomeLot,
            CurrentWorld,
            Skewer
        }

        public delegate void SimChangedHandler(ObjectGuid simId);
        public delegate void RefreshRequestedHandler(RefreshReason reason);

        /// <summary>
        /// Cache of display info keyed by Sim object id, filled lazily by GetSimInfo. Entries are
        /// removed per Sim by NotifySimChanged, OnSimCurrentWorldChanged and OnSimHomeLotChanged,
        /// and all at once by RequestRefreshCurrentSimInfoSkewer.
        /// </summary>
        private Dictionary<ObjectGuid, SimInfo> mSimInfos = new Dictionary<ObjectGuid, SimInfo>();
        /// <summary>
        /// Set by OpenObjectInventoryForOwner and set back to null by CloseSecondaryInventory.
        /// </summary>
        private InventoryModel mSecondaryInventory;
        /// <summary>
        /// Starts in day mode and changes only through the property setter.
        /// </summary>
        private BuildBuyDayNightMode mBuildBuyDayNightMode = BuildBuyDayNightMode.kDay;
        /// <summary>
        /// Holds the last wave passed to OnTemperatureWaveChanged, and the enum's default value
        /// before the first call.
        /// </summary>
        private SimDisplay.WaveTypes mTemperatureWave;

        public event AutonomousInteractionCancelledFromUIHandler AutonomousInteractionCancelledFromUI;
        public event SimChangedHandler SimChanged;
        public event RefreshRequestedHandler RefreshRequested;

        public HudModel()
        {
        }

        /// <summary>
        /// The cast uses "as", so this is null when the responder's HUD model is another IHudModel
        /// implementation.
        /// </summary>
        private static HudModel Instance
        {
            get { return Responder.Instance.HudModel as HudModel; }
        }

        public Sims3.SimIFace.Gameflow.GameSpeed CurrentGameSpeed
        {
            get { return Sims3.Gameplay.Gameflow.CurrentGameSpeed; }
            // Passes the User context, so a change made through this property counts as a player
            // request.
            set { Sims3.Gameplay.Gameflow.SetGameSpeed(value, Sims3.Gameplay.Gameflow.SetGameSpeedContext.User); }
        }

        public BuildBuyDayNightMode BuildBuyDayNightMode
        {
            get { return mBuildBuyDayNightMode; }
            set { mBuildBuyDayNightMode = value; }
        }

        public int HouseholdFunds
        {
            // Reports 0 when there is no active household.
            get { return Household.ActiveHousehold != null ? Household.ActiveHousehold.FamilyFunds : 0; }
        }

        public IInventory FamilyInventory
        {
            get
            {
                Household household = Household.ActiveHousehold;
                SharedFamilyInventory shared = household != null ? household.SharedFamilyInventory : null;
                // Gives null when there is no active household, no shared family inventory, or no
                // inventory component.
                return shared != null && shared.InventoryComp != null ? shared.InventoryComp.InventoryUIModel : null;
            }
        }

        public int CurrentTripDay
        {
            get { return GameStates.CurrentDayOfTrip; }
        }

        public ISimDescription TalkedToSimDesc
        {
            get
            {
                Sim active = Sim.ActiveActor;
                // Only a target that is a Sim counts; an object target or no current interaction
                // gives null.
                Sim target = active != null && active.CurrentInteraction != null ? active.CurrentInteraction.Target as Sim : null;
                return target != null ? target.SimDescription as ISimDescription : null;
            }
        }

        public InventoryModel SecondaryInventory
        {
            get { return mSecondaryInventory; }
        }

        public SimDisplay.WaveTypes TemperatureWave
        {
            get { return mTemperatureWave; }
        }

        public static void OpenObjectInventoryForOwner(IGameObject owner)
        {
            HudModel model = Instance;
            if (model == null)
            {
                return;
            }
            GameObject gameObject = owner as GameObject;
            // Replaces any earlier secondary inventory. An owner that is not a GameObject, or has
            // no inventory component, clears it to null.
            model.mSecondaryInventory = gameObject != null && gameObject.InventoryComp != null ? gameObject.InventoryComp.InventoryUIModel : null;
        }

        // The servo-bot competition the selected Sim is taking part in now, for the competition
        // panel: its current interaction when that is a competition, otherwise null.
        public IBotCompetitionInteractionInstance GetCurrentBotCompetitionInteraction()
        {
            Sim sim = PlumbBob.SelectedActor;
            if (sim == null)
            {
                return null;
            }
            return sim.CurrentInteraction as IBotCompetitionInteractionInstance;
        }

        public void CloseSecondaryInventory()
        {
            mSecondaryInventory = null;
        }

        /// <summary>
        /// The entry is built once and then reused. A second call returns the same object, without
        /// rereading the Sim, until something removes the entry. An id with no live Sim is still
        /// cached, holding only its guid.
        /// </summary>
        public SimInfo GetSimInfo(ObjectGuid simId)
        {
            SimInfo info;
            if (!mSimInfos.TryGetValue(simId, out info))
            {
                info = new SimInfo();
                info.mGuid = simId;
                UpdateSimInfo(info);
                mSimInfos[simId] = info;
            }
            return info;
        }

        public void UpdateSimInfo(SimInfo info)
        {
            Sim sim = GameObject.GetObject<Sim>(info.mGuid);
            // Leaves the fields as they are when the Sim or its description is missing, so a new
            // entry keeps its defaults.
            if (sim == null || sim.SimDescription == null)
            {
                return;
            }
            info.mName = sim.SimDescription.FullName;
            info.mIsFemale = sim.IsFemale;
            info.mAge = sim.SimDescription.Age;
        }

        public ThumbnailKey GetThumbnailForGameObject(ObjectGuid objectId)
        {
            // Uses medium size and thumbnail index 0.
            return GetThumbnailForGameObject(objectId, ThumbnailSize.Medium, 0);
        }

        public ThumbnailKey GetThumbnailForGameObject(ObjectGuid objectId, ThumbnailSize size, int thumbIndex)
        {
            return new ThumbnailKey(objectId, thumbIndex, size);
        }

        public static MoodFlavor TranslateMood(Sim sim)
        {
            return sim.MoodManager.MoodFlavor;
        }

        public string LocationName(WorldName world)
        {
            return LocationName(world, false);
        }

        public string LocationName(WorldName world, bool shortName)
        {
            // Appends the enum value's name to the key, and "Short" after it when shortName is
            // set, so the short form looks up its own string.
            return Localization.LocalizeString("Ui/Caption/Global/WorldName:" + world + (shortName ? "Short" : string.Empty));
        }

        public bool IsRobotMoodEnabled(ulong simDescriptionId)
        {
            SimDescription description = SimDescription.Find(simDescriptionId);
            // A Sim counts as having robot moods when its full description is found and it has a
            // trait chip manager.
            return description != null && description.TraitChipManager != null;
        }

        public string GetRobotCurrentQualityLevelString(int qualityLevel)
        {
            // Appends the level number to the key, so level 3 looks up
            // "...RobotQualityLevel:Level3".
            return Localization.LocalizeString("Ui/Caption/HUD/RobotQualityLevel:Level" + qualityLevel);
        }

        /// <summary>
        /// Reports only a fire on the active Sim's current lot. When it returns false,
        /// emergencyLocKey is left unchanged.
        /// </summary>
        public bool CheckForEmergency(ref string emergencyLocKey)
        {
            Sim active = Sim.ActiveActor;
            if (active != null && active.LotCurrent != null && active.LotCurrent.GetObjects<Sims3.Gameplay.Objects.Fire>().Length > 0)
            {
                emergencyLocKey = "Ui/Caption/HUD/Emergency:Fire";
                return true;
            }
            return false;
        }

        public void SendSkewerNotfication(SkewerNotificationType type, ObjectGuid simId, bool show)
        {
            // Drops the Sim's cached info before the Skewer refresh, so any listener that redraws
            // the skewer gets rebuilt data.
            NotifySimChanged(simId);
            FireRefresh(RefreshReason.Skewer);
        }

        public void OnLunarUpdate()
        {
            FireRefresh(RefreshReason.Lunar);
        }

        public void FireAutonomousInteractionCancelledFromUI()
        {
            // An event with no subscribers is null, so it is checked before invoking; FireRefresh
            // does the same.
            if (AutonomousInteractionCancelledFromUI != null)
            {
                AutonomousInteractionCancelledFromUI();
            }
        }

        public void NotifySimChanged(ObjectGuid simId)
        {
            // The entry is removed before the event fires, so a handler calling GetSimInfo gets
            // fresh data. Removing an id that is not cached has no effect.
            mSimInfos.Remove(simId);
            if (SimChanged != null)
            {
                SimChanged(simId);
            }
        }

        /// <summary>
        /// This method and the four that follow it all route through NotifySimChanged; each drops
        /// one Sim's cache entry and raises SimChanged.
        /// </summary>
        public void OnSimAppearanceChanged(ObjectGuid simId)
        {
            NotifySimChanged(simId);
        }

        public void OnSimAgeChanged(ObjectGuid simId)
        {
            NotifySimChanged(simId);
        }

        public void OnSimFavoritesChanged(ObjectGuid simId)
        {
            NotifySimChanged(simId);
        }

        public void NotifyNameChanged(ObjectGuid simId)
        {
            NotifySimChanged(simId);
        }

        public void NotifyLifeEventUpdate(ObjectGuid simId)
        {
            NotifySimChanged(simId);
        }

        public void OnSimCurrentWorldChanged(bool inCurrentWorld, IMiniSimDescription miniSimDescription)
        {
            // The cache is keyed by object id, so an entry can be dropped only for a full
            // SimDescription with an instantiated Sim. Mini descriptions skip the removal, but the
            // refresh still fires.
            SimDescription simDescription = miniSimDescription as SimDescription;
            if (simDescription != null && simDescription.CreatedSim != null)
            {
                mSimInfos.Remove(simDescription.CreatedSim.ObjectId);
            }
            FireRefresh(RefreshReason.CurrentWorld);
        }

        public void OnSimHomeLotChanged(Sim sim, Lot oldLot, Lot newLot)
        {
            // A null Sim skips the cache removal but still raises the HomeLot refresh.
            if (sim != null)
            {
                mSimInfos.Remove(sim.ObjectId);
            }
            FireRefresh(RefreshReason.HomeLot);
        }

        public void OnRelationshipChanged()
        {
            FireRefresh(RefreshReason.Relationships);
        }

        public void OnSimDaysPerAgingYearChanged()
        {
            FireRefresh(RefreshReason.AgingYearLength);
        }

        public void OnTwelveHourClockSettingChanged()
        {
            FireRefresh(RefreshReason.ClockFormat);
        }

        public void RequestUiTimeAlmanacUpdate()
        {
            FireRefresh(RefreshReason.TimeAlmanac);
        }

        public void RequestRefreshCurrentSimInfoSkewer()
        {
            // Clears every cached entry, not just one, so each SimInfo is rebuilt on its next
            // request.
            mSimInfos.Clear();
            FireRefresh(RefreshReason.CurrentSimInfoSkewer);
        }

        public void FlashMagicMotiveBar()
        {
            FireRefresh(RefreshReason.MagicMotiveBar);
        }

        public void OnPostureChanged()
        {
            FireRefresh(RefreshReason.Posture);
        }

        public void OnTemperatureWaveChanged(SimDisplay.WaveTypes waveType)
        {
            // The new wave is stored before the event fires, so handlers reading TemperatureWave
            // see the new value.
            mTemperatureWave = waveType;
            FireRefresh(RefreshReason.TemperatureWave);
        }

        public void OnLotLevelInfoChange(object sender, World.LotLevelInfoChangeEventArgs args)
        {
            FireRefresh(RefreshReason.LotLevelInfo);
        }

        private void FireRefresh(RefreshReason reason)
        {
            if (RefreshRequested != null)
            {
                RefreshRequested(reason);
            }
        }

        // The stand-in has no trait picker or wish screens to show: these dialogs close as a player who picks nothing would.
        public static void ShowTraitsPickerDialog(object simObject)
        {
            // Treats the argument as a Sim; anything else becomes null, and the call then does
            // nothing.
            ShowTraitsPickerDialog(0, simObject as Sim);
        }

        public static void ShowTraitsPickerDialog(int numTraitsToPick, Sim sim)
        {
            // The Sim's cached info is dropped and SimChanged is raised, so the HUD redraws that
            // Sim; a null Sim does nothing.
            if (sim != null)
            {
                Instance.NotifySimChanged(sim.ObjectId);
            }
        }

        public static void ShowTraitsPickerDialogForUniversityGraduateTrait(object simObject)
        {
            ShowTraitsPickerDialog(0, simObject as Sim);
        }

        public static void ShowTraitsPickerDialogForSocialGroupTrait(object traitTuple)
        {
            // An argument that is not a NewTraitTuple gives a null Sim, so the call does nothing.
            InfluenceSkill.NewTraitTuple tuple = traitTuple as InfluenceSkill.NewTraitTuple;
            ShowTraitsPickerDialog(0, tuple != null ? tuple.mSim : null);
        }

        public static void ShowLifetimeWishDialog(int numWishes, Sim sim, bool isNewSim)
        {
            // Like ShowTraitsPickerDialog, only the Sim's cache entry is dropped and SimChanged
            // raised; the other parameters do not change the result.
            if (sim != null)
            {
                Instance.NotifySimChanged(sim.ObjectId);
            }
        }
    }
}
