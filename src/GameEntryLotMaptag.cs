/*
 * Presents one lot as a map tag on the game-entry map: it turns its MaptagTypes value into the
 * display MapTagType and answers the map's queries about name, household, costs and lot kind. Left
 * clicks and focus changes go to GameEntryMaptagManager with the cached lot id and maptag type,
 * but only while a lot is held. A locked tag does not report a selection; it queues a localized
 * locked message instead. The cost getters read the lot on every call, so their values follow the
 * lot and the current game state rather than being fixed when the tag is built.
 */
using System.Collections.Generic;
using Sims3.UI;
using Sims3.UI.GameEntry;
using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.MapTags;
using Sims3.SimIFace;
using Sims3.UI.Controller;
using Sims3.Gameplay.Routing;
using Sims3.Gameplay.Visa;
using Sims3.UI.Dialogs;
using Sims3.Gameplay.StoryProgression;

namespace Sims3.Gameplay
{
    /// <summary>
    /// The lot, type and lock flag are set once in the constructor, and nothing in this class
    /// changes them afterwards.
    /// </summary>
    public class GameEntryLotMaptag : IMapTag, IGameEntryMaptag
    {
        /// <summary>
        /// Copied from the lot in the constructor and used as the id in every focus and selection
        /// event sent to the manager.
        /// </summary>
        private ulong mLotId;
        private Lot mLot;
        /// <summary>
        /// Decides TagType and which cost figures are shown, and is passed along with each focus
        /// and selection event.
        /// </summary>
        private MaptagTypes mType;
        /// <summary>
        /// When set, a click shows the locked message instead of selecting the lot.
        /// </summary>
        private bool mIsLocked;

        /// <summary>
        /// Most types map one to one, but several share a display type. HospitalNormal and
        /// HospitalScience both give Hospital, and both science-home for-sale types give
        /// BuyableLotReducedPrice. CreateANewVacationVilla maps to CreateANewApartment.
        /// </summary>
        public MapTagType TagType
        {
            get
            {
                switch (mType)
                {
                    case MaptagTypes.LotForSale:
                        return MapTagType.BuyableLot;
                    case MaptagTypes.LotOwned:
                        return MapTagType.LotOwned;
                    case MaptagTypes.CreateANewVacationVilla:
                        return MapTagType.CreateANewApartment;
                    case MaptagTypes.CreateANewLot:
                        return MapTagType.CreateANewLot;
                    case MaptagTypes.CreateANewCommunityLot:
                        return MapTagType.CreateANewCommunityLot;
                    case MaptagTypes.NotForSale:
                        return MapTagType.NotForSale;
                    case MaptagTypes.VacationVilla:
                        return MapTagType.VacationVilla;
                    case MaptagTypes.LotRentable:
                        return MapTagType.LotRentable;
                    case MaptagTypes.BusyRentable:
                        return MapTagType.BusyRentable;
                    case MaptagTypes.Gym:
                        return MapTagType.Gym;
                    case MaptagTypes.TravelSpot:
                        return MapTagType.TravelSpot;
                    case MaptagTypes.Professional:
                        return MapTagType.Professional;
                    case MaptagTypes.ChooseCareerLot:
                        return MapTagType.ChooseCareerLot;
                    case MaptagTypes.Hotel:
                        return MapTagType.Hotel;
                    case MaptagTypes.HospitalNormal:
                        return MapTagType.Hospital;
                    case MaptagTypes.HospitalScience:
                        return MapTagType.Hospital;
                    case MaptagTypes.FireDepartment:
                        return MapTagType.FireDepartment;
                    case MaptagTypes.PoliceStation:
                        return MapTagType.PoliceStation;
                    case MaptagTypes.LotForSaleScienceHomeBasic:
                    case MaptagTypes.LotForSaleScienceHomeAdvanced:
                        return MapTagType.BuyableLotReducedPrice;
                    case MaptagTypes.LotOwnedScienceHome:
                        return MapTagType.LotOwnedReducedPrice;
                    case MaptagTypes.Apartment:
                        return MapTagType.Apartment;
                    case MaptagTypes.NightClub:
                        return MapTagType.NightClub;
                    case MaptagTypes.CelebrityLot:
                        return MapTagType.CelebrityLot;
                    case MaptagTypes.LotForSaleApartmentLife:
                        return MapTagType.BuyableLotApartmentLife;
                    case MaptagTypes.LotOwnedApartmentLife:
                        return MapTagType.LotOwnedApartmentLife;
                    case MaptagTypes.SmallCrowdLot:
                        return MapTagType.SmallCrowdLot;
                    case MaptagTypes.LargeCrowdLot:
                        return MapTagType.LargeCrowdLot;
                    case MaptagTypes.LotStudentHousingAvailable:
                        return MapTagType.LotStudentHousingAvailable;
                    case MaptagTypes.LotStudentHousingUnavailable:
                        return MapTagType.LotStudentHousingUnavailable;
                    case MaptagTypes.PortLotPrivate:
                        return MapTagType.PortLotPrivate;
                    case MaptagTypes.PortLotRental:
                        return MapTagType.PortLotRental;
                    case MaptagTypes.LotForSaleDistrictLot:
                        return MapTagType.BuyableLotDistrictLot;
                    case MaptagTypes.LotForSaleOutland:
                        return MapTagType.BuyableLotOutOfTowne;
                    // Any type not listed, such as RabbitHole, falls back to Invalid, and
                    // ShadeColor then receives that value too.
                    default:
                        return MapTagType.Invalid;
                }
            }
        }

        /// <summary>
        /// Recomputed from TagType on each read, so the colour follows the mapping above.
        /// </summary>
        public Color ShadeColor
        {
            get { return MapTag.GetShadeColor(TagType); }
        }

        public bool IsActive
        {
            get { return true; }
        }

        public MapTagFilterType FilterType
        {
            get { return MapTagFilterType.LocationOrAptMailbox; }
        }

        /// <summary>
        /// Falls back to the invalid guid when no lot is held, as Position falls back to
        /// Vector3.Invalid.
        /// </summary>
        public ObjectGuid ObjectGuid
        {
            get
            {
                if (mLot != null)
                {
                    return mLot.ObjectId;
                }
                return ObjectGuid.InvalidObjectGuid;
            }
        }

        public ulong LotId
        {
            get { return mLotId; }
        }

        public bool UsesCustomPosition
        {
            get { return false; }
        }

        public Vector3 Position
        {
            get
            {
                if (mLot != null)
                {
                    return mLot.Position;
                }
                return Vector3.Invalid;
            }
        }

        /// <summary>
        /// Returns null; the lot's name is available through LotName.
        /// </summary>
        public string HoverText
        {
            get { return null; }
        }

        public float RelationshipLevel
        {
            get { return 0f; }
        }

        public bool AlwaysShow
        {
            get { return false; }
        }

        public bool IsSimInContainer
        {
            get { return false; }
        }

        public bool IsSimInRabbithole
        {
            get { return false; }
        }

        /// <summary>
        /// Returns null rather than an empty list, as SimsInside does.
        /// </summary>
        public List<ObjectGuid> SimsAtHomeOnLot
        {
            get { return null; }
        }

        /// <summary>
        /// Acts only on left clicks while a lot is held. The mouse position is converted from the
        /// destination window's parent into screen coordinates, and then LotSelected decides
        /// between selecting the lot and showing the locked message.
        /// </summary>
        public void ClickedOn(UIMouseEventArgs eventArgs)
        {
            if (Target != null)
            {
                if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
                {
                    LotSelected(eventArgs.DestinationWindow.Parent.WindowToScreen(eventArgs.MousePosition));
                }
            }
        }

        /// <summary>
        /// Focus events are sent regardless of IsLocked, so a locked lot still reports focus to the
        /// manager.
        /// </summary>
        public void MouseFocusChanged(bool hasFocus)
        {
            if (Target != null)
            {
                GameEntryMaptagManager.Instance.FireMapTagFocused(mLotId, mType, hasFocus);
            }
        }

        /// <summary>
        /// Null when no lot is held.
        /// </summary>
        public string LotName
        {
            get
            {
                string LotName = null;
                if (mLot != null)
                {
                    LotName = mLot.Name;
                }
                return LotName;
            }
        }

        public string LotAddress
        {
            get { return mLot.Address; }
        }

        public string Hours
        {
            get { return string.Empty; }
        }

        public bool ShouldShowActiveSimPlumbob
        {
            get { return false; }
        }

        public bool ContainsNonActiveHouseholdSims
        {
            get { return false; }
        }

        public List<ObjectGuid> SimsInside
        {
            get { return null; }
        }

        public bool ShowHotSpotGlow
        {
            get { return false; }
        }

        public bool ShowDiveLotGlow
        {
            get { return false; }
        }

        /// <summary>
        /// True only for vacation villas, the create-villa tag and gyms.
        /// </summary>
        public bool ShowFurnishedCost
        {
            get
            {
                return ((mType == MaptagTypes.VacationVilla) ||
                        (mType == MaptagTypes.CreateANewVacationVilla) ||
                        (mType == MaptagTypes.Gym));
            }
        }

        /// <summary>
        /// In the play-flow state this is always true, so those three types then show both costs.
        /// Outside play flow it is the exact opposite of ShowFurnishedCost, e.g. a Gym tag shows
        /// only the furnished cost and a LotForSale tag shows only the unfurnished one.
        /// </summary>
        public bool ShowUnfurnishedCost
        {
            get
            {
                return ((GameStates.IsPlayFlowState) ||
                        ((mType != MaptagTypes.VacationVilla) &&
                        (mType != MaptagTypes.CreateANewVacationVilla) &&
                        (mType != MaptagTypes.Gym)));
            }
        }

        /// <summary>
        /// Compares the manager's current funds with FurnishedCost, and an equal amount counts as
        /// affordable, e.g. funds of 15000 against a cost of 15000 give true.
        /// </summary>
        public bool CanAffordFurnished
        {
            get
            {
                int num = GameEntryMaptagManager.Instance.CurrentFunds;
                return (FurnishedCost <= num);
            }
        }

        /// <summary>
        /// True only when a lot is held and it has a household. HouseholdName and HouseholdWealth
        /// use the same test and fall back to null and 0.
        /// </summary>
        public bool ShowHousehold
        {
            get { return ((mLot != null) && (mLot.Household != null)); }
        }

        public string HouseholdName
        {
            get
            {
                string HouseholdName = null;
                if ((mLot != null) && (mLot.Household != null))
                {
                    HouseholdName = mLot.Household.Name;
                }
                return HouseholdName;
            }
        }

        public int HouseholdWealth
        {
            get
            {
                int HouseholdWealth = 0;
                if ((mLot != null) && (mLot.Household != null))
                {
                    HouseholdWealth = mLot.Household.FamilyFunds;
                }
                return HouseholdWealth;
            }
        }

        /// <summary>
        /// Built in steps. A non-dorm lot starts at its Cost and a dorm lot at 0. An apartment lot,
        /// dorm or not, then replaces that amount with its RentalCost. For any other lot in the
        /// university world outside the edit-town state, the amount is scaled by the lot's rental
        /// ratio and truncated to int, e.g. 20000 with a ratio of 0.25 gives 5000. A non-apartment
        /// dorm lot therefore stays at 0.
        /// </summary>
        public int FurnishedCost
        {
            get
            {
                int FurnishedCost = 0;
                if (mLot != null)
                {
                    if (!mLot.IsDormitoryLot)
                    {
                        FurnishedCost = mLot.Cost;
                    }
                    if (mLot.IsApartmentLot)
                    {
                        FurnishedCost = mLot.RentalCost;
                    }
                    else if (GameUtils.IsUniversityWorld() && (!GameStates.IsEditTownState))
                    {
                        FurnishedCost = (int)(FurnishedCost * TravelUtil.GetUniversityLotRentalRatio(mLot));
                    }
                }
                return FurnishedCost;
            }
        }

        /// <summary>
        /// Uses the lot's own unfurnished cost calculation, and gives 0 when no lot is held.
        /// </summary>
        public int UnfurnishedCost
        {
            get
            {
                int UnfurnishedCost = 0;
                if (mLot != null)
                {
                    UnfurnishedCost = mLot.GetUnfurnishedCost();
                }
                return UnfurnishedCost;
            }
        }

        public bool IsLocked
        {
            get { return mIsLocked; }
        }

        /// <summary>
        /// Leaves the decision to the manager, passing it the held lot.
        /// </summary>
        public bool CanCurrentBinSelectionMoveIn()
        {
            return GameEntryMaptagManager.CanCurrentBinSelectionMoveInToLot(mLot);
        }

        public bool IsDormLot
        {
            get { return ((mLot != null) && (mLot.IsDormitoryLot)); }
        }

        public bool IsApartmentLot
        {
            get { return ((mLot != null) && (mLot.IsApartmentLot)); }
        }

        public bool IsPortLot
        {
            get { return ((mLot != null) && (mLot.IsPortLot())); }
        }

        /// <summary>
        /// ClickedOn and MouseFocusChanged do nothing while this is null.
        /// </summary>
        public GameObject Target
        {
            get { return mLot; }
        }

        private bool mCanFit = true;

        /// <summary>
        /// lot must not be null, because its LotId is read here. The id is copied into mLotId,
        /// which every event uses.
        /// </summary>
        public GameEntryLotMaptag(Lot lot, MaptagTypes type, bool canFit, bool isLocked)
        {
            mLot = lot;
            mLotId = lot.LotId;
            mType = type;
            mCanFit = canFit;
            mIsLocked = isLocked;
        }

        private static Function sLockedMessageFunction;
        /// <summary>
        /// An unlocked tag reports the lot id, maptag type and click position to the manager. A
        /// locked tag adds a one-shot task to the simulator, and that task shows a localized
        /// message dialog using the simulator-pausing mode.
        /// </summary>
        private void LotSelected(Vector2 mouseClickScreen)
        {
            if (!IsLocked)
            {
                GameEntryMaptagManager.Instance.FireMapTagSelected(mLotId, mType, mouseClickScreen);
            }
            else
            {
                Simulator.AddObject(new OneShotFunctionTask(delegate
                {
                    SimpleMessageDialog.Show(null, Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Maptag:Locked", new object[0]), ModalDialog.PauseMode.PauseSimulator);
                }));
            }
        }
    }
}
