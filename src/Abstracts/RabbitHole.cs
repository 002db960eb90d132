/*
 * An abstract base for buildings that Sims walk into and leave. On creation or load it finds each
 * door's enter and exit routing slots on the model, creates a door jig object at each slot, and
 * keeps per-slot reservation and waiting data. Combined buildings share one RabbitHoleProxy, which
 * owns the door slots and jigs; every other member reads slot state through that proxy. The proxy
 * must be set before door setup runs, and OnStartup then registers the proxy with autonomy and
 * sets up lighting states. Dispose undoes this, and RouteOutside uses the door slots to walk a Sim
 * (or the horse it rides) back out.
 */
using System.Collections;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.TimeTravel;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
namespace Sims3.Gameplay.Abstracts
{
    /// <summary>
    /// Base class for all businesses and public spaces, like the high school and the hospital.
    /// </summary>
    public abstract partial class RabbitHole : GameObject, IMetaObject, IHasGuid<RabbitHoleType>, IGenerateCarTraffic, ISupportMapTags
    {
        /// <summary>
        /// DeriveAndSetupDoors loops over indices 0 to 9 with a literal 10, and mDoorOpenCounts is
        /// sized with a literal 10. Changing this constant alone changes neither of them.
        /// </summary>
        public const int kMaxDoorNumberAllowed = 10;
        private const float kBeforeEnteringDistance = 3f;
        /// <summary>
        /// Exit door jigs are moved this far along the exit slot's forward vector. For example, a
        /// slot at (5,0,0) facing (1,0,0) gets its jig at (5.2,0,0).
        /// </summary>
        private const float kDoorExitAnimOffset = 0.2f;
        private const int kEnterSleepTickCount = 10;
        private const int kExitSleepTickCount = 30;
        private const int kSimMinutesToWaitForRabbotHoleDoors = 15;
        protected const string kNameOpenState = "Open";
        protected const string kNameClosedState = "Closed";

        /// <summary>
        /// This is the instance that holds the door slot lists and SlotToSlotInfo. It comes from
        /// ComboInitParams when the building is part of a combination, and otherwise
        /// InitRabbitholeProxy sets it to this. Many members dereference it without a null check,
        /// so it must be set before they run.
        /// </summary>
        public RabbitHole RabbitHoleProxy;
        protected StateMachineClient mStateMachineClient;
        protected readonly RabbitHoleType mGuid;
        protected string mNameOverride;
        /// <summary>
        /// SetRandomChanceThatChangesOnceADay fills this value near the end of OnStartup.
        /// </summary>
        private float mRandomChanceThatChangesOnceADay;

        /// <summary>
        /// OnStartup and FutureWorldTextureUpdate read the daytime and nighttime light deltas from
        /// this tuning, so a subclass must return a non-null value before startup.
        /// </summary>
        public abstract RabbitHole.RabbitHoleTuningClass RabbitHoleTuning
        {
            get;
        }

        /// <summary>
        /// A <see cref="List"/> of <see cref="Slot"/> objects that define locations inside or outside
        /// a rabbit hole that act as the start of routing a sim from inside to outside or vice versa.
        /// </summary>
        public List<Slot> EnterSlots
        {
            get
            {
                // This returns the live list. Only the proxy instance fills it, because
                // DeriveAndSetupDoors returns early on any other instance, so callers read it
                // through RabbitHoleProxy.
                return this.mEnterSlots;
            }
        }

        /// <summary>
        /// A <see cref="List"/> of <see cref="Slot"/> objects that define locations inside or outside
        /// a rabbit hole that act as the locations to route to when leaving a rabbit hole.
        /// </summary>
        public List<Slot> ExitSlots
        {
            get
            {
                return this.mExitSlots;
            }
        }

        /// <summary>
        /// This holds the mounted enter slot of each door whose model has one, so it can be shorter
        /// than EnterSlots. RouteOutside picks from this list when the Sim is in a riding posture.
        /// </summary>
        public List<Slot> MountedEnterSlots
        {
            get
            {
                return this.mMountedEnterSlots;
            }
        }

        /// <summary>
        /// This holds the mounted exit slot of each exit door that has one, and is filled alongside
        /// ExitSlots.
        /// </summary>
        public List<Slot> MountedExitSlots
        {
            get
            {
                return this.mMountedExitSlots;
            }
        }

        /// <summary>
        /// A <see cref="List"/> of <see cref="Slot"/> objects that are either being
        /// routed to or occupied by a sim entering a rabbit hole.
        /// </summary>
        public List<Slot> ReservedEnterSlots
        {
            get
            {
                return this.mReservedEnterSlots;
            }
        }

        /// <summary>
        /// A <see cref="Dictionary"/> mapping reserved entrance <see cref="Slot"/>s to the
        /// <see cref="ObjectGuid"/>s of the sims using them.
        /// </summary>
        public Dictionary<Slot, ObjectGuid> ReservedEnterSlotsPerPerson
        {
            get
            {
                return this.mReservedEnterSlotsPerPerson;
            }
        }

        /// <summary>
        /// Maps each entrance slot to the guids of the Sims waiting to use it. Dispose clears it on
        /// the proxy.
        /// </summary>
        public Dictionary<Slot, List<ObjectGuid>> WaitingToEnterSims
        {
            get
            {
                return this.mWaitingToEnterSims;
            }
        }

        /// <summary>
        /// A <see cref="List"/> of <see cref="Slot"/> objects that are either being
        /// routed to or occupied by a sim leaving a rabbit hole.
        /// </summary>
        public List<Slot> ReservedExitSlots
        {
            get
            {
                return this.mReservedExitSlots;
            }
        }

        /// <summary>
        /// On load, each route in this list has its ignore list rebuilt so that it skips every
        /// enter door jig of the proxy.
        /// </summary>
        public List<Route> ActiveEntryRoutes
        {
            get
            {
                return this.mActiveEntryRoutes;
            }
        }

        /// <summary>
        /// A <see cref="Dictionary"/> of the specified type that maps <see cref="Slot"/> objects
        /// to the corresponding <see cref="RabbitHole.SlotInfo"/>.
        /// </summary>
        public Dictionary<Slot, RabbitHole.SlotInfo> SlotToSlotInfo
        {
            // A door's enter slot and its mounted enter slot map to the same SlotInfo value, so
            // both share one Number and one jig. The same holds for exit slots.
            get
            {
                return this.mSlotToSlotInfo;
            }
            set
            {
                // Dispose sets this to null after it destroys the jigs, so reads after disposal
                // see null.
                this.mSlotToSlotInfo = value;
            }
        }

        public DateAndTime TimeLastSimLeft
        {
            get
            {
                return this.mTimeLastSimLeft;
            }
            set
            {
                this.mTimeLastSimLeft = value;
            }
        }

        /// <summary>
        /// This forwards to the proxy's base name, so every part of a combined building reports the
        /// proxy's name.
        /// </summary>
        public override string GetLocalizedName()
        {
            return this.RabbitHoleProxy.BaseGetLocalizedName();
        }

        public virtual string RabbitHoleMapTagDescriptionText
        {
            get
            {
                // By default there is no map tag description text, no icon and no extra icons;
                // subclasses override these three members.
                return string.Empty;
            }
        }

        public virtual ResourceKey RabbitHoleMapTagIconKey
        {
            get
            {
                return ResourceKey.kInvalidResourceKey;
            }
        }

        public virtual ResourceKey[] AdditionalRabbitHoleMapTagIconKeys
        {
            get
            {
                return null;
            }
        }

        public RabbitHoleType Guid
        {
            get
            {
                return this.mGuid;
            }
        }

        /// <summary>
        /// Returning false keeps the common interactions off rabbit holes.
        /// </summary>
        protected override bool UsableByCommonInteractions
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Get the Slot where Sims should be routed when moving towards this rabbithole.
        /// </summary>
        public Slot FirstRouteEnterSlot
        {
            get
            {
                // When the proxy has no enter slots, this returns the zero Slot value instead of a
                // real slot.
                if (this.RabbitHoleProxy.EnterSlots != null && this.RabbitHoleProxy.EnterSlots.Count > 0)
                {
                    return this.RabbitHoleProxy.EnterSlots[0];
                }
                return (Slot)0u;
            }
        }

        protected bool SelectableSimInClass
        {
            get
            {
                // Scans the actors using this object and returns true at the first selectable Sim
                // whose current interaction is AttendClassInRabbitHole.
                foreach (IActor current in this.ActorsUsingMe)
                {
                    Sim sim = current as Sim;
                    if (sim != null && sim.IsSelectable && sim.CurrentInteraction is AttendClassInRabbitHole)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// By default classes are always allowed and the tooltip callback is left unchanged;
        /// subclasses narrow this.
        /// </summary>
        protected virtual bool ClassesAllowedNow(float duration, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return true;
        }

        /// <summary>
        /// The position where sim who's inside the rabbithole should be hidden.
        /// </summary>
        protected virtual Vector3 PositionToHideSimInRabbitHole
        {
            get
            {
                // Hidden Sims are placed at the building's own position unless a subclass supplies
                // another point.
                return this.Position;
            }
        }

        public List<AmbientSoundObject> AmbientSounds
        {
            get
            {
                return this.mAmbientSounds;
            }
        }

        /// <summary>
        /// Retrieves all the RabbitHole objecs in the world of the specified type
        /// returns as a list.
        /// </summary>
        /// <param name="rabbitHoleType">The type of rabbit hole to search for.</param>
        /// <returns>List of rabbit holes of the specified type.</returns>
        public static List<RabbitHole> GetRabbitHolesOfType(RabbitHoleType rabbitHoleType)
        {
            // Copies the query result and removes mismatches in place. The index only advances
            // when an entry is kept, because RemoveAt shifts the later items down. For example,
            // [School, Hospital, School] filtered by School becomes [School, School].
            // RabbitHoleType.Any keeps every entry.
            List<RabbitHole> list = new List<RabbitHole>(Queries.GetObjects<RabbitHole>());
            int num = 0;
            while (num < list.Count)
            {
                if (list[num].Guid != rabbitHoleType && rabbitHoleType != RabbitHoleType.Any)
                {
                    list.RemoveAt(num);
                }
                else
                {
                    num++;
                }
            }
            return list;
        }

        /// <summary>
        /// Returns the first rabbithole of the appropriate type closest to a position.
        /// </summary>
        /// <param name="type">The type of rabbit hole to search for.</param>
        /// <param name="pos">The location to search from.</param>
        /// <returns>The closest rabbit hole of the specified type.</returns>
        public static RabbitHole GetClosestRabbitHoleOfType(RabbitHoleType type, Vector3 pos)
        {
            List<RabbitHole> rabbitHolesOfType = RabbitHole.GetRabbitHolesOfType(type);
            // An empty result gives null, and a single match is returned without any distance
            // check.
            if (rabbitHolesOfType.Count == 0)
            {
                return null;
            }
            if (rabbitHolesOfType.Count == 1)
            {
                return rabbitHolesOfType[0];
            }
            float num = float.MaxValue;
            RabbitHole result = null;
            foreach (RabbitHole current in rabbitHolesOfType)
            {
                // Distances are measured from each candidate's proxy position, not its own.
                // Comparing squared lengths gives the same order as true distances without a
                // square root. Because the test is a strict less-than, the first of several
                // equally near buildings wins.
                float num2 = (current.RabbitHoleProxy.Position - pos).LengthSqr();
                if (num2 < num)
                {
                    num = num2;
                    result = current;
                }
            }
            return result;
        }

        /// <summary>
        /// Retrieves all the RabbitHole objecs in the world of the specified type
        /// and picks one at random.
        /// </summary>
        /// <param name="rabbitHoleType">The type of rabbit hole to choose from.</param>
        /// <returns>RabbitHole object.</returns>
        public static RabbitHole GetRandomRabbitHoleOfType(RabbitHoleType rabbitHoleType)
        {
            List<RabbitHole> rabbitHolesOfType = RabbitHole.GetRabbitHolesOfType(rabbitHoleType);
            // Returns null when no building of the type exists.
            if (rabbitHolesOfType.Count > 0)
            {
                return RandomUtil.GetRandomObjectFromList<RabbitHole>(rabbitHolesOfType);
            }
            return null;
        }

        public static void CleanupAdvertisingDeals()
        {
            // sCurrentAdDeals is static, so this clears the advertising deals of every rabbit hole
            // at once.
            RabbitHole.sCurrentAdDeals.Clear();
        }

        /// <summary>
        /// Reservation state has no Persistable(false) mark, unlike the door slot lists below.
        /// Dispose clears the enter reservations and waiting Sims on the proxy.
        /// </summary>
        private List<Slot> mReservedEnterSlots = new List<Slot>();
        private Dictionary<Slot, ObjectGuid> mReservedEnterSlotsPerPerson = new Dictionary<Slot, ObjectGuid>();
        private Dictionary<Slot, List<ObjectGuid>> mWaitingToEnterSims = new Dictionary<Slot, List<ObjectGuid>>();
        private List<Slot> mReservedExitSlots = new List<Slot>();
        private DateAndTime mTimeLastSimLeft = default(DateAndTime);
        private List<Route> mActiveEntryRoutes = new List<Route>();
        /// <summary>
        /// SlotToSlotInfo is also not marked Persistable(false). This is why DeriveAndSetupDoors
        /// creates a jig only for slots that have no entry yet.
        /// </summary>
        private Dictionary<Slot, RabbitHole.SlotInfo> mSlotToSlotInfo = new Dictionary<Slot, RabbitHole.SlotInfo>();
        protected ThumbnailKey mStylizedThumbnail = ThumbnailKey.kInvalidThumbnailKey;
        /// <summary>
        /// The door slot lists are marked Persistable(false). OnLoad and ImportContent rebuild them
        /// with DeriveAndSetupDoors.
        /// </summary>
        [Persistable(false)]
        private List<Slot> mEnterSlots = new List<Slot>();
        [Persistable(false)]
        private List<Slot> mExitSlots = new List<Slot>();
        [Persistable(false)]
        private List<Slot> mMountedEnterSlots = new List<Slot>();
        [Persistable(false)]
        private List<Slot> mMountedExitSlots = new List<Slot>();
        [Persistable(false)]
        public Dictionary<ulong, CareerLocation> CareerLocations = new Dictionary<ulong, CareerLocation>();
        [Persistable(false)]
        private ListSorted<VisualStateChange> mVisualStates = new ListSorted<VisualStateChange>();
        [Persistable(false)]
        private List<AmbientSoundObject> mAmbientSounds = new List<AmbientSoundObject>();
        /// <summary>
        /// One counter per door index, sized to match the 0 to 9 loop in DeriveAndSetupDoors.
        /// </summary>
        protected int[] mDoorOpenCounts = new int[10];
        [Persistable(false)]
        private ArrayList mMetaAds = new ArrayList();

        /// <summary>
        /// This constructor leaves mGuid at its default value, so the thumbnail lookup and type
        /// queries see that default.
        /// </summary>
        protected RabbitHole()
        {
        }

        protected RabbitHole(RabbitHoleType type)
        {
            this.mGuid = type;
        }

        /// <summary>
        /// Get the thumbnail key to a specialized thumbnail that shows the rabbit hole
        /// in the context of the game. If there's no thumbnail specific for the rabbit
        /// hole, kInvalidThumbnailKey is returned.
        /// </summary>
        private static ThumbnailKey GetStylizedThumbnailKey(RabbitHoleType rabbitHoleType)
        {
            // Maps a building type to a PNG resource name and wraps it as a medium thumbnail. Any
            // type not listed returns kInvalidThumbnailKey without creating a key.
            string text = string.Empty;
            switch (rabbitHoleType)
            {
                case RabbitHoleType.Bookstore:
                    text = "object_rabbithole_bookstore";
                    break;
                case RabbitHoleType.Business:
                    text = "object_rabbithole_business";
                    break;
                case RabbitHoleType.CityHall:
                    text = "object_rabbithole_cityhall";
                    break;
                case RabbitHoleType.Criminal:
                    text = "object_rabbithole_criminal";
                    break;
                case RabbitHoleType.DaySpa:
                    text = "object_rabbithole_dayspa";
                    break;
                case RabbitHoleType.Grocery:
                    text = "object_rabbithole_grocery";
                    break;
                case RabbitHoleType.Hospital:
                    text = "object_rabbithole_hospital";
                    break;
                case RabbitHoleType.Military:
                    text = "object_rabbithole_military";
                    break;
                case RabbitHoleType.PoliceStation:
                    text = "object_rabbithole_policestation";
                    break;
                case RabbitHoleType.School:
                    text = "object_rabbithole_school";
                    break;
                case RabbitHoleType.ScienceLab:
                    text = "object_rabbithole_sciencelab";
                    break;
                case RabbitHoleType.Stadium:
                    text = "object_rabbithole_stadium";
                    break;
                case RabbitHoleType.MovieTheater:
                    text = "object_rabbithole_movietheater";
                    break;
                case RabbitHoleType.MovieSet:
                    text = "object_rabbithole_movieset";
                    break;
                case RabbitHoleType.Equestrian:
                    text = "hud_mt_i_equestriancenter";
                    break;
                case RabbitHoleType.ResortTower:
                    text = "object_rabbithole_resorttower";
                    break;
                default:
                    return ThumbnailKey.kInvalidThumbnailKey;
            }
            return new ThumbnailKey(ResourceKey.CreatePNGKey(text, 0u), ThumbnailSize.Medium);
        }

        public override void OnCreation()
        {
            base.OnCreation();

            // When combination init parameters carry a proxy, door setup is skipped here because
            // that proxy owns the doors. Otherwise this instance becomes its own proxy and builds
            // its doors. The thumbnail always comes from this instance's own guid.
            ComboInitParams comboInitParams = Simulator.GetObjectInitParameters(this.ObjectId) as ComboInitParams;
            if (comboInitParams != null && comboInitParams.ComboRabbitHoleRef != null)
            {
                this.RabbitHoleProxy = comboInitParams.ComboRabbitHoleRef;
            }
            else
            {
                this.InitRabbitholeProxy();
                this.DeriveAndSetupDoors();
            }
            this.mStylizedThumbnail = RabbitHole.GetStylizedThumbnailKey(this.mGuid);
        }

        public override void OnLoad()
        {
            // The proxy must be set first, because DeriveAndSetupDoors returns early unless the
            // proxy is this instance.
            this.InitRabbitholeProxy();
            this.DeriveAndSetupDoors();
            foreach (CareerLocation current in this.CareerLocations.Values)
            {
                current.OnLoadFixup();
            }
            // Each saved entry route drops its old ignore list and then ignores every enter door
            // jig. The SlotToSlotInfo indexer throws if an enter slot has no entry, but
            // DeriveAndSetupDoors adds an entry for each enter slot it lists.
            foreach (Route current2 in this.RabbitHoleProxy.ActiveEntryRoutes)
            {
                current2.ClearObjectToIgnoreForRoute();
                foreach (Slot current3 in this.RabbitHoleProxy.EnterSlots)
                {
                    current2.AddObjectToIgnoreForRoute(this.RabbitHoleProxy.SlotToSlotInfo[current3].Footprint.ObjectId);
                }
            }
        }

        protected void InitRabbitholeProxy()
        {
            // This fills the proxy only when it is null, so a proxy already set from combination
            // parameters is kept.
            if (this.RabbitHoleProxy == null)
            {
                this.RabbitHoleProxy = this;
            }
        }

        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            // The doors are derived before the base import runs.
            this.DeriveAndSetupDoors();
            return base.ImportContent(resKeyTable, objIdTable, reader);
        }

        /// <summary>
        /// This method is sealed, so subclasses hook in through OnStartupRabbitHole. The order is:
        /// interactions, registering the proxy as a public meta object, the subclass hook, lighting
        /// states, and the EP11 texture update. InitVisualStates then runs on the final state list,
        /// and meta autonomy is updated last.
        /// </summary>
        public sealed override void OnStartup()
        {
            this.AddInteractions();
            Autonomy.Autonomy.AddPublicMetaObject(this.RabbitHoleProxy);
            this.OnStartupRabbitHole();
            // Default lights are added only when the sunrise delta is below 24 and no visual
            // states exist yet, for example when OnStartupRabbitHole did not add any. If
            // GetSunriseTime returns 6 and the delta is 0.5, the Default state is keyed to 6.5.
            if (this.RabbitHoleTuning.kDaytimeLightSunriseDelta < 24f && (this.mVisualStates == null || this.mVisualStates.Count == 0))
            {
                float sunriseTime = World.GetSunriseTime() + this.RabbitHoleTuning.kDaytimeLightSunriseDelta;
                float sunsetTime = World.GetSunsetTime() + this.RabbitHoleTuning.kNighttimeLightSunsetDelta;
                this.AddVisualState("Default", sunriseTime, "Rabbit Hole Daytime Lights On");
                this.AddVisualState("OpenManyLights1", sunsetTime, "Rabbit Hole Nighttime Lights On");
            }
            if (GameUtils.IsInstalled(ProductVersion.EP11))
            {
                // This runs before InitVisualStates, so any dystopia states swapped in are the
                // ones that get initialized.
                this.FutureWorldTextureUpdate();
            }
            this.InitVisualStates();
            this.SetRandomChanceThatChangesOnceADay();
            MetaAutonomyManager.UpdateForMetaObject(this.RabbitHoleProxy);
        }

        private void FutureWorldTextureUpdate()
        {
            // Nothing happens when the service is absent or the world is not in the dystopia
            // state. Otherwise the material changes and the visual states are replaced with two
            // dystopia states that use the same sunrise and sunset offsets as the default lights.
            CauseEffectService instance = CauseEffectService.GetInstance();
            if (instance != null)
            {
                CauseEffectWorldState currentCauseEffectWorldState = instance.GetCurrentCauseEffectWorldState();
                if (currentCauseEffectWorldState == CauseEffectWorldState.kDystopiaState)
                {
                    this.SetMaterial("Distopia");
                    float sunriseTime = World.GetSunriseTime() + this.RabbitHoleTuning.kDaytimeLightSunriseDelta;
                    float sunsetTime = World.GetSunsetTime() + this.RabbitHoleTuning.kNighttimeLightSunsetDelta;
                    List<VisualStateChange> list = new List<VisualStateChange>();
                    list.Add(new VisualStateChange(this, "Distopia", sunriseTime, "Dystopia RabbitHole Daytime Lights Off"));
                    list.Add(new VisualStateChange(this, "DistopiaLights", sunsetTime, "Dystopia Rabbit Hole Nighttime Lights Off"));
                    this.SwapVisualStates(list);
                }
            }
        }

        /// <summary>
        /// Rabbitholes that are composites need an Interaction for each rabbithole they encompass.
        /// Subclasses of rabbithole that need special interactions will need to handle this.
        /// </summary>
        public virtual void AddInteractions()
        {
            // An override that does not call base drops this whole set of career, investment and
            // business interactions.
            base.AddInteraction(GetJobInRabbitHole.Singleton);
            base.AddInteraction(WorkInRabbitHole.Singleton);
            base.AddInteraction(QuitJobInRabbitHole.Singleton);
            base.AddInteraction(RetireFromJobInRabbitHole.Singleton);
            base.AddInteraction(DemandRaiseInRabbitHole.Singleton);
            base.AddInteraction(Sim.AutographSession.Singleton);
            base.AddInteraction(InvestInRabbithole.InvestSingleton);
            base.AddInteraction(InvestInRabbithole.BuyoutSingleton);
            base.AddInteraction(CollectMoney.Singleton);
            base.AddInteraction(FireWorker.Singleton);
            base.AddInteraction(RenameRabbitHole.Singleton);
        }

        public virtual void OnStartupRabbitHole()
        {
        }

        protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
        {
            base.AddDebugInteractions(debugInteractions);
            debugInteractions.Add(Debug_ToggleAlwaysGiveCareerEvent.Singleton);
            debugInteractions.Add(DEBUGStartRabbitHoleSound.Singleton);
            debugInteractions.Add(DEBUGStopRabbitHoleSound.Singleton);
            debugInteractions.Add(EnterAndExitRabbitHole.Singleton);
            debugInteractions.Add(DEBUG_AnimateDoors.Singleton);
        }

        protected override void AddCheatInteractions(List<InteractionDefinition> cheatInteractions)
        {
            base.AddCheatInteractions(cheatInteractions);
            Cheats.AddCareerLocationCheatInteractions(cheatInteractions);
            // SpawnJob is offered only when active careers are installed.
            if (ActiveCareer.ActiveCareer.ActiveCareerInstalled)
            {
                cheatInteractions.Add(SpawnJob.Singleton);
            }
        }

        /// <summary>
        /// Determine the entrance and exit doors of the rabbit hole and initialize data structures.
        /// </summary>
        private void DeriveAndSetupDoors()
        {
            // Door setup is skipped entirely in edit-in-game mode and on any instance that is not
            // its own proxy.
            if (Environment.HasEditInGameModeSwitch)
            {
                return;
            }
            if (this.RabbitHoleProxy != this)
            {
                return;
            }
            // Copied into a List so that each candidate slot name can be tested with Contains.
            List<Slot> list = new List<Slot>(this.RabbitHoleProxy.GetRoutingSlots());
            for (int i = 0; i < 10; i++)
            {
                // For each door index, the enter start slot name is hashed and looked for among
                // the model's routing slots.
                Slot routingSlotEntry = Slots.Hash(RabbitHole.NameEnterStartSlot(i));
                if (list.Contains(routingSlotEntry))
                {
                    this.RabbitHoleProxy.EnterSlots.Add(routingSlotEntry);
                    string routingSlotEntry2 = RabbitHole.NameMountedEnterStartSlot(i);
                    Slot item = Slots.Hash(routingSlotEntry2);
                    if (list.Contains(item))
                    {
                        this.RabbitHoleProxy.MountedEnterSlots.Add(item);
                    }
                    // A jig is created only for a slot without an entry, so entries kept from a
                    // save keep their existing jig instead of gaining a second one.
                    if (!this.RabbitHoleProxy.SlotToSlotInfo.ContainsKey(routingSlotEntry))
                    {
                        RabbitHole.SlotInfo value;
                        value = default(RabbitHole.SlotInfo);
                        value.Number = i;
                        // The enter jig sits exactly at the slot's position and faces along the
                        // slot's forward vector.
                        value.Footprint = (GlobalFunctions.CreateObject("RabbitHoleDoorJig", this.RabbitHoleProxy.GetPositionOfSlot(routingSlotEntry), 0, this.RabbitHoleProxy.GetForwardOfSlot(routingSlotEntry), null, new DoorJigParams()) as GameObject);
                        this.RabbitHoleProxy.SlotToSlotInfo.Add(routingSlotEntry, value);
                        // The mounted slot gets the same value, so routing from it resolves to the
                        // same door Number and jig.
                        if (list.Contains(item) && !this.RabbitHoleProxy.SlotToSlotInfo.ContainsKey(item))
                        {
                            this.RabbitHoleProxy.SlotToSlotInfo.Add(item, value);
                        }
                    }
                }
                else
                {
                    // If the model no longer has this slot but an old entry remains, its jig is
                    // destroyed and the entry removed.
                    RabbitHole.SlotInfo slotInfo;
                    if (this.RabbitHoleProxy.SlotToSlotInfo.TryGetValue(routingSlotEntry, out slotInfo))
                    {
                        slotInfo.Footprint.Destroy();
                        this.RabbitHoleProxy.SlotToSlotInfo.Remove(routingSlotEntry);
                    }
                }
                // Exit slots follow the same steps as enter slots, except that the jig is placed
                // forward of the slot.
                routingSlotEntry = Slots.Hash(RabbitHole.NameExitStartSlot(i));
                if (list.Contains(routingSlotEntry))
                {
                    this.RabbitHoleProxy.ExitSlots.Add(routingSlotEntry);
                    string routingSlotEntry3 = RabbitHole.NameMountedExitStartSlot(i);
                    Slot item2 = Slots.Hash(routingSlotEntry3);
                    if (list.Contains(item2))
                    {
                        this.RabbitHoleProxy.MountedExitSlots.Add(item2);
                    }
                    if (!this.RabbitHoleProxy.SlotToSlotInfo.ContainsKey(routingSlotEntry))
                    {
                        RabbitHole.SlotInfo value;
                        value = default(RabbitHole.SlotInfo);
                        value.Number = i;
                        Vector3 vector = this.RabbitHoleProxy.GetPositionOfSlot(routingSlotEntry);
                        Vector3 forwardOfSlot = this.RabbitHoleProxy.GetForwardOfSlot(routingSlotEntry);
                        vector += forwardOfSlot * RabbitHole.kDoorExitAnimOffset;
                        value.Footprint = (GlobalFunctions.CreateObject("RabbitHoleDoorJig", vector, 0, forwardOfSlot, null, new DoorJigParams()) as GameObject);
                        this.RabbitHoleProxy.SlotToSlotInfo.Add(routingSlotEntry, value);
                        if (list.Contains(item2) && !this.RabbitHoleProxy.SlotToSlotInfo.ContainsKey(item2))
                        {
                            this.RabbitHoleProxy.SlotToSlotInfo.Add(item2, value);
                        }
                    }
                }
                else
                {
                    RabbitHole.SlotInfo slotInfo2;
                    if (this.RabbitHoleProxy.SlotToSlotInfo.TryGetValue(routingSlotEntry, out slotInfo2))
                    {
                        slotInfo2.Footprint.Destroy();
                        this.RabbitHoleProxy.SlotToSlotInfo.Remove(routingSlotEntry);
                    }
                }
            }
            // The lists stop growing here, so their spare capacity is released.
            this.RabbitHoleProxy.EnterSlots.TrimExcess();
            this.RabbitHoleProxy.ExitSlots.TrimExcess();
            this.RabbitHoleProxy.MountedEnterSlots.TrimExcess();
            this.RabbitHoleProxy.MountedExitSlots.TrimExcess();
        }

        public override void Dispose()
        {
            // The visual states are disposed and the list nulled. The ambient sound list is
            // disposed but kept.
            if (this.mVisualStates != null)
            {
                foreach (VisualStateChange current in this.mVisualStates)
                {
                    current.Dispose();
                }
                this.mVisualStates = null;
            }
            if (this.mAmbientSounds != null)
            {
                foreach (AmbientSoundObject current2 in this.mAmbientSounds)
                {
                    current2.Dispose();
                }
            }
            if (this.CareerLocations != null)
            {
                foreach (CareerLocation current3 in this.CareerLocations.Values)
                {
                    current3.Dispose();
                }
                this.CareerLocations = null;
            }
            // Autonomy registration and real estate cleanup use the proxy. Meta autonomy is
            // rebuilt unless the game is shutting down.
            Autonomy.Autonomy.RemovePublicMetaObject(this.RabbitHoleProxy);
            if (!GameStates.IsGameShuttingDown)
            {
                MetaAutonomyManager.Initialize();
            }
            RealEstateManager.OnRabbitHoleDispose(this.RabbitHoleProxy);
            // Disposing any part of a combined building destroys the proxy's door jigs and nulls
            // its SlotToSlotInfo.
            if (this.RabbitHoleProxy.SlotToSlotInfo != null)
            {
                foreach (RabbitHole.SlotInfo current4 in this.RabbitHoleProxy.SlotToSlotInfo.Values)
                {
                    current4.Footprint.Destroy();
                }
                this.RabbitHoleProxy.SlotToSlotInfo = null;
            }
            this.RabbitHoleProxy.ReservedEnterSlots.Clear();
            this.RabbitHoleProxy.ReservedEnterSlotsPerPerson.Clear();
            this.RabbitHoleProxy.WaitingToEnterSims.Clear();
            base.Dispose();
        }

        /// <summary>
        /// Destroy any rabbit hole that doesn't have a valid object ID.
        /// </summary>
        public static void NukeZombieRabbitHoles()
        {
            // Validity is checked on each building's proxy, but the queried instance itself is
            // what gets destroyed. Every part of a combined building whose proxy is invalid is
            // therefore collected.
            List<RabbitHole> list = null;
            foreach (RabbitHole current in Queries.GetObjects<RabbitHole>())
            {
                RabbitHole rabbitHole = current.RabbitHoleProxy;
                if (!Sims3.SimIFace.Objects.IsValid(rabbitHole.ObjectId))
                {
                    if (list == null)
                    {
                        list = new List<RabbitHole>();
                    }
                    // The Contains check keeps each instance in the list once, and destruction
                    // waits until the scan is finished.
                    if (!list.Contains(current))
                    {
                        list.Add(current);
                    }
                }
            }
            if (list != null)
            {
                foreach (RabbitHole current2 in list)
                {
                    current2.Destroy();
                }
            }
        }
        #region FUNCTIONS

        /// <summary>
        /// Route a sim and his followers outside from a randomly chosen entrance slot.
        /// </summary>
        /// <param name="s">The sim to route.</param>
        /// <param name="followers">The sims following the routing sim.</param>
        /// <returns>True if the route succeeded.</returns>
        public bool RouteOutside(Sim s, List<Sim> followers)
        {
            Slot routeStartslot;
            if (s.IsInRidingPosture)
            {
                // Picks a random door of the kind that matches the Sim's posture, then routes
                // without ignoring the jig. The route is cancellable, faces away and is not forced
                // onto the lot.
                routeStartslot = RandomUtil.GetRandomObjectFromList<Slot>(this.RabbitHoleProxy.MountedEnterSlots);
            }
            else
            {
                routeStartslot = RandomUtil.GetRandomObjectFromList<Slot>(this.RabbitHoleProxy.EnterSlots);
            }
            return this.RouteOutside(s, followers, routeStartslot, false, true, true, false);
        }

        /// <summary>
        /// Route a sim to a slot outside.
        /// </summary>
        /// <param name="s">The sim to route.</param>
        /// <param name="followers">The sims following the routing sim.</param>
        /// <param name="slot">The slot the sim is currently leaving from.</param>
        /// <param name="ignoreSlotFootprint">True if the rabbithole-specific jig object of the slot should be ignored while routing.</param>
        /// <param name="cancellable">True if the sim is escapable</param>
        /// <param name="faceaway">True if the sim should face away from the enter point once routed outside.</param>
        /// <param name="forceOnLot">True if the route must end on the rabbit hole's lot.</param>
        /// <returns>True if the route succeeded.</returns>
        public bool RouteOutside(Sim s, List<Sim> followers, Slot slot, bool ignoreSlotFootprint, bool cancellable, bool faceaway, bool forceOnLot)
        {
            Route route = null;
            Sim sim = null;
            // A riding Sim is moved by its mount: the route is created by the posture container
            // and marked safe to run from a non-Sim task.
            if (s.IsInRidingPosture)
            {
                sim = (s.Posture.Container as Sim);
                route = sim.CreateRoute();
                route.ExecutionFromNonSimTaskIsSafe = true;
            }
            else
            {
                route = s.CreateRoute();
            }
            Slot routingSlotEntry = slot;
            bool flag = false;
            // When jigs are ignored and the slot has info, the route skips that door's jig and
            // starts from the door's exit end slot. A slot without info sets the flag, and the
            // Sim's own position and facing are used instead.
            if (ignoreSlotFootprint)
            {
                RabbitHole.SlotInfo slotInfo;
                if (this.RabbitHoleProxy.SlotToSlotInfo.TryGetValue(slot, out slotInfo))
                {
                    route.AddObjectToIgnoreForRoute(slotInfo.Footprint.ObjectId);
                    routingSlotEntry = Slots.Hash(RabbitHole.NameExitEndSlot(slotInfo.Number));
                }
                else
                {
                    flag = true;
                }
            }
            Vector3 vector;
            Vector3 vector2;
            if (flag)
            {
                vector = s.Position;
                vector2 = s.ForwardVector;
            }
            else
            {
                // Without the flag, the start point and direction come from the slot matrix; the
                // direction is the negated at vector.
                Matrix44 matrixOfSlot = this.RabbitHoleProxy.GetMatrixOfSlot(routingSlotEntry);
                vector = matrixOfSlot.pos.V3;
                vector2 = -matrixOfSlot.at.V3;
            }
            // Route failure handling is switched off for this route.
            route.DoRouteFail = false;
            if (forceOnLot)
            {
                // Plans to a point between 2 and 4 away from the start, with 45 passed as the
                // angle about the direction. The lot id limits the destination to this building's
                // lot, and 0 is passed when forceOnLot is false.
                route.PlanToPointRadialRange(vector, 2f, 4f, vector2, 45f, RouteDistancePreference.PreferNearestToRouteDestination, faceaway ? RouteOrientationPreference.AwayFromRouteDestination : RouteOrientationPreference.TowardsDestination, this.RabbitHoleProxy.LotCurrent.LotId, null);
            }
            else
            {
                route.PlanToPointRadialRange(vector, 2f, 4f, vector2, 45f, RouteDistancePreference.PreferNearestToRouteDestination, faceaway ? RouteOrientationPreference.AwayFromRouteDestination : RouteOrientationPreference.TowardsDestination, 0uL, null);
            }
            if (!cancellable)
            {
                // A route that cannot be cancelled gets no interrupting exit reasons.
                route.ExitReasonsInterrupt = (int)ExitReason.None;
            }
            if (s.IsInRidingPosture)
            {
                // When riding, the mount performs the route and followers are not passed.
                // Otherwise the Sim routes together with its followers.
                return sim.DoRoute(route);
            }
            return s.DoRouteWithFollowers(route, followers);
        }
        #endregion

    }
}
