/*
 * Gives each sim its live object. When a SimDescription arrives through the creation parameters,
 * the sim builds its per-sim managers. Startup then registers a SimUpdate task, lists the sim in
 * VisibleActors and adds the interactions it targets on itself, after which Simulate runs a
 * threaded loop that works through the interaction queue or queues autonomy. Destroy and DoReset
 * unwind that state in a fixed order. Postures form a stack linked through PreviousPosture, exit
 * reasons are a flag set that running interactions poll, and notifications appear only for
 * selectable sims.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.ChildAndTeenUpdates;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Visa;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Actors
{
    // The sim as it stands in the world: its managers, its state and what it is doing.
    // Who the sim is (age, traits, skills, career) lives in its SimDescription.
    [Persistable]
    public partial class Sim : GameObject, IActor, ISupportMapTags, INameProxy
    {
        /// <summary>
        /// Called with the sim and both lots on every real lot change; see InternalOnSetLotCurrent.
        /// </summary>
        public delegate void OnLotChanged(Sim sim, Lot oldLot, Lot newLot);
        public delegate void ExitReasonsAddedCallback(ExitReason exitReasonsAdded);
        public delegate void PostureChangedCallback();

        /// <summary>
        /// A static delegate field, not an event: it is shared by all sims, and assigning with =
        /// instead of += drops every earlier subscriber.
        /// </summary>
        public static OnLotChanged OnLotChangedEvent;
        /// <summary>
        /// A static list of live sims: OnStartup adds a sim once and Destroy removes it.
        /// </summary>
        public static List<Sim> VisibleActors = new List<Sim>();

        /// <summary>
        /// Set only through SetSimDescription. Many forwarding properties below read it without a
        /// null test, so they need a sim that has a description.
        /// </summary>
        private SimDescription mSimDescription;
        /// <summary>
        /// Also marks whether the managers exist: OnStartup builds them only while this is null.
        /// </summary>
        private BuffManager mBuffManager;
        private InteractionQueue mInteractionQueue;
        private Sims3.Gameplay.Autonomy.Autonomy mAutonomy;
        private SocialComponent mSocialComponent;
        private OpportunityManager mOpportunityManager;
        private MoodManager mMoodManager;
        private ThoughtBalloonManager mThoughtBalloonManager;
        private LookAtManager mLookAtManager;
        private IdleManager mIdleManager;
        private MapTagManager mMapTagManager;
        private DeepSnowEffectManager mDeepSnowEffectManager;
        private DreamsAndPromisesManager mDreamsAndPromisesManager;
        /// <summary>
        /// Either the component registered on the object or, when that fails, one the sim creates
        /// and owns itself.
        /// </summary>
        private SimRoutingComponent mSimRoutingComponent;
        /// <summary>
        /// True only between CreateManagers making its own component and the next OnStartup, which
        /// starts the component once and clears the flag.
        /// </summary>
        private bool mStartRoutingComponentMyself;
        /// <summary>
        /// True when the sim created the component itself; only then do Destroy and DoReset dispose
        /// or reset it.
        /// </summary>
        private bool mOwnsRoutingComponent;
        public SnubManager mSnubManager;
        /// <summary>
        /// The update task and its simulator id. The id stays InvalidObjectGuid until OnStartup
        /// registers the task, and Destroy removes the task only when the id is valid.
        /// </summary>
        private ScriptTask mSimUpdate;
        private ObjectGuid mSimUpdateId = ObjectGuid.InvalidObjectGuid;

        /// <summary>
        /// May be null; the Posture getter then falls back to mStanding.
        /// </summary>
        private Posture mPosture;
        /// <summary>
        /// Made once per CreateManagers call and used as the bottom of the posture stack; the
        /// Posture setter never calls its OnExitPosture.
        /// </summary>
        private StandingPosture mStanding;
        /// <summary>
        /// A set of bits that DoReset clears; otherwise it changes only through the exit reason
        /// methods below.
        /// </summary>
        private ExitReason mExitReasons;
        private float mRabbitHoleEnvironmentScore;
        private CommodityKind mWorkMotive;
        private StateMachineClient mCarryStateMachine;

        /// <summary>
        /// Receives only the bits a call newly set, never bits that were already present.
        /// </summary>
        public event ExitReasonsAddedCallback OnExitReasonsAdded;
        /// <summary>
        /// Raised after each real posture change, not when the same posture is set again.
        /// </summary>
        public event PostureChangedCallback PostureChanged;

        public Sim()
        {
        }

        /// <summary>
        /// The creation parameters may carry no description. In that case no managers are made
        /// here, and OnStartup makes them only if a description has been set by then.
        /// </summary>
        public override void OnCreation()
        {
            base.OnCreation();
            SimInitParameters initParams = Simulator.GetObjectInitParameters(ObjectId) as SimInitParameters;
            if (initParams != null && initParams.mSimDescription != null)
            {
                SetSimDescription(initParams.mSimDescription);
            }
        }

        // A loaded sim drops the interactions its save cannot run again and is reset when one cannot be fixed up.
        public override void OnLoad()
        {
            base.OnLoad();
            if (mInteractionQueue != null)
            {
                mInteractionQueue.OnLoadFixup();
            }
        }

        /// <summary>
        /// Each step guards against a second run: the managers, the update task and the
        /// VisibleActors entry are created only when missing, and the routing start flag is cleared
        /// once it has been used.
        /// </summary>
        public override void OnStartup()
        {
            base.OnStartup();
            // mBuffManager doubles as the marker that managers exist, so a second startup keeps
            // the first set.
            if (mSimDescription != null && mBuffManager == null)
            {
                CreateManagers();
            }
            if (mSimDescription != null && mSimDescription.CelebrityManager != null)
            {
                mSimDescription.CelebrityManager.OnStartup();
            }
            // Its occults set up their handlers for the sim (a werewolf's moonrise and sunrise).
            if (mSimDescription != null && mSimDescription.OccultManager != null)
            {
                mSimDescription.OccultManager.SetupForInstantiatedSim();
            }
            // A component the sim made itself is started here rather than in CreateManagers; the
            // flag is cleared first, so startup runs this only once.
            if (mStartRoutingComponentMyself)
            {
                mStartRoutingComponentMyself = false;
                mSimRoutingComponent.OnStartup();
            }
            // The task is added to the simulator once, and its id is saved so that Destroy can
            // remove it.
            if (mSimUpdate == null && mSimDescription != null)
            {
                mSimUpdate = new SimUpdate(this);
                mSimUpdateId = Simulator.AddObject(mSimUpdate);
            }
            // The Contains test keeps the static list free of duplicates when startup runs again.
            if (!VisibleActors.Contains(this))
            {
                VisibleActors.Add(this);
            }
            // Other sims' autonomy finds this sim on its lot's map to start a conversation with it.
            AddInteraction(SocializeWith.Singleton, true);
            // A sim who dislikes children finds the shoo on a child, on its menu and to its autonomy (the shoo's Test).
            AddInteraction(TraitFunctions.DislikesChildrenTraitShoo.Singleton, true);
            // A cat or dog's autonomy finds its sleep on the floor on itself: the lay-down lets a pet target itself only
            // autonomously, and lies down where it stands.
            if (mSimDescription != null && (mSimDescription.IsCat || mSimDescription.IsADogSpecies))
            {
                AddInteraction(PetSurfacePosture.LayDownHere.SleepSingleton, true);
            }
            // A performer's menu on itself offers performing for tips (its definition lists it only for a performance career).
            AddInteraction(PerformanceCareer.PerformerPerformForTips.Singleton as InteractionDefinition);
            // The sim's own menu on itself, and its autonomy, offer the solo interactions of its traits, occults, skills, careers,
            // groups and surroundings; each one's Test decides who is offered it.
            foreach (ISoloInteractionDefinition solo in new ISoloInteractionDefinition[] {
                TraitFunctions.TalkToSelf.Singleton, TraitFunctions.ComplimentSelf.Singleton, TraitFunctions.ConjureApple.Singleton,
                TraitFunctions.DramaticPassout.Singleton, TraitFunctions.Tada.Singleton, OccultWerewolf.TransformationToWerewolf.Singleton,
                OccultWerewolf.TransformationToHuman.Singleton, OccultWerewolf.TerrifyingHowl.Singleton,
                OccultWerewolf.WerewolfHunt.Singleton, OccultWerewolf.ScratchGround.Singleton, OccultGenie.SummonFood.Singleton,
                OccultFairy.PickNewWings.Singleton, OccultFairy.ProjectAura.Singleton, OccultFairy.SetWingColor.Singleton,
                OccultMermaid.SignalMermaid.SelfSingleton, OccultUnicorn.UnicornReturnToWild.Singleton,
                OccultImaginaryFriend.BeNeglected.Singleton, OccultImaginaryFriend.GetNearOwner.Singleton,
                OccultImaginaryFriend.ImaginaryFriendAgeUpToOwnersAge.Singleton, OccultImaginaryFriend.ImaginaryFriendChangeMode.Singleton,
                OccultImaginaryFriend.ImaginaryFriendEat.Singleton, OccultTimeTraveler.ReferenceTimeAlmanac.Singleton,
                OccultTimeTraveler.TimeTravelerScanObject.Singleton, TimeTraveler.InspectPastObject.Singleton,
                SingingInfo.PerformSing.Singleton, MartialArts.Meditate.Singleton, Photography.ChooseObjectToPhotograph.Singleton,
                Sims3.Gameplay.Objects.Alchemy.MagicWand.PracticeSpellCasting.Singleton, Astronomer.CheckAlignmentOfStars.Singleton,
                Medical.GiveExperimentalDrugsToSelf.Singleton, ActiveFireFighter.UpgradeExtinguisher.Singleton, Daycare.TellTale.Singleton,
                UniversityMascot.Backflip.Singleton, UniversityMascot.MascotDance.Singleton, UniversityMascot.RunningMan.Singleton,
                Sims3.Gameplay.Situations.GroupingSituation.DisbandGroup.Singleton,
                Sims3.Gameplay.Situations.GroupingSituation.QuitGroup.Singleton,
                Sims3.Gameplay.Situations.ImprovedProtestSituation.HungerStrike.SneakATaste.Singleton,
                Sims3.Gameplay.Objects.Jetpack.FlyAround.Singleton, Sims3.Gameplay.Objects.Cane.TraitHarassWithCane.Singleton,
                Terrain.GoJogging.Singleton, Terrain.GoAndPlayInOcean.Singleton, Terrain.AutonomousMakeIgloo.Singleton,
                Terrain.AutonomousPlayInSand.Singleton, Sims3.Gameplay.Objects.Environment.SnowAngel.AutonomousMakeSnowAngel.Singleton,
                Sims3.Gameplay.Objects.Environment.Snowman.AutonomousMakeSnowman.Singleton,
                Sims3.Gameplay.Objects.Environment.LeafPile.AutonomousRake.Singleton,
                Sims3.Gameplay.Pools.Ocean.AutonomousSplash.Singleton, Sims3.Gameplay.Pools.SwimAroundInOcean.Singleton,
                ResortMaintenance.AutonomousSweep.Singleton,
                Sims3.Gameplay.Objects.Island.BeachTowelPosture.AutonomousEnterBeachTowel.Singleton })
            {
                // Added in array order, and the same list is added for every sim.
                AddSoloInteraction(solo);
            }
        }

        /// <summary>
        /// Links both ways: the description's CreatedSim points back to this sim, and Destroy
        /// undoes that only while it still points here. The managers are built straight after
        /// because they read the description.
        /// </summary>
        private void SetSimDescription(SimDescription description)
        {
            mSimDescription = description;
            mSimDescription.CreatedSim = this;
            CreateManagers();
        }

        /// <summary>
        /// Order matters here. mAutonomy must exist before its motives are created at the end, and
        /// mStanding is chosen after the description is set because IsCat and IsADogSpecies read
        /// it. Map tags and deep snow are not made here: ResetMapTagManager and the
        /// DeepSnowEffectManager getter create them.
        /// </summary>
        private void CreateManagers()
        {
            mBuffManager = new BuffManager(this);
            mInteractionQueue = new InteractionQueue(this);
            // Passes the full name as it is now; strings do not change, so a later rename is not
            // reflected through this argument.
            mAutonomy = new Sims3.Gameplay.Autonomy.Autonomy(mSimDescription.FullName, this);
            mMoodManager = new MoodManager(this);
            mSocialComponent = new SocialComponent(this);
            mOpportunityManager = new OpportunityManager(this);
            mThoughtBalloonManager = new ThoughtBalloonManager(this);
            mLookAtManager = new LookAtManager(this);
            mIdleManager = new IdleManager(this);
            mSnubManager = new SnubManager(this);
            // Routing is the sim's routing component; it is registered with the object's
            // components when the object still allows it, else kept and started by the sim.
            if (AddComponent<SimRoutingComponent>())
            {
                mSimRoutingComponent = RoutingComponent as SimRoutingComponent;
            }
            // Reached when AddComponent refused or the registered component is not a
            // SimRoutingComponent; the sim then owns its component and starts it in OnStartup.
            if (mSimRoutingComponent == null)
            {
                mSimRoutingComponent = new SimRoutingComponent(this);
                mStartRoutingComponentMyself = true;
                mOwnsRoutingComponent = true;
            }
            // Runs only when no inventory exists, so an inventory that is already present is kept
            // with its contents.
            if (Inventory == null)
            {
                AddComponent<InventoryComponent>();
            }
            AddComponent<OverlayComponent>();
            // Cats and dogs get the pet standing posture; horses and every other sim get the plain
            // one.
            mStanding = (IsADogSpecies || IsCat) ? new PetStandingPosture(this) : new StandingPosture(this);
            mPosture = mStanding;
            // Needs mAutonomy from above and the standing posture set just before.
            mAutonomy.Motives.CreateMotives(this, mAutonomy.InteractionScorer);
            // Only humans of child age or older get a dreams and promises manager; pets, toddlers
            // and babies get none.
            if (IsHuman && mSimDescription.ChildOrAbove)
            {
                DreamsAndPromisesManager.CreateAndIntitForSim(this);
            }
        }

        /// <summary>
        /// Unwinds in a fixed order and calls base.Destroy last, so every earlier step still sees a
        /// whole sim.
        /// </summary>
        public override void Destroy()
        {
            VisibleActors.Remove(this);
            // The id goes back to invalid, so a second Destroy skips this step.
            if (mSimUpdateId != ObjectGuid.InvalidObjectGuid)
            {
                Simulator.DestroyObject(mSimUpdateId);
                mSimUpdateId = ObjectGuid.InvalidObjectGuid;
            }
            mSimUpdate = null;
            // Queued interactions are cancelled before the conversation and vehicle steps run.
            if (mInteractionQueue != null)
            {
                mInteractionQueue.CancelAllInteractions();
            }
            // A sim gone from the world is no member of a conversation: its group would turn it to face the others.
            if (Conversation != null)
            {
                mSocialComponent.LeaveConversation();
            }
            // Nor a rider of a vehicle: the vehicle would get it out where it stops. A driver stays: the car's own
            // release destroys its hired driver in the seat, then the car, and reads the driver after.
            Sims3.Gameplay.Objects.Vehicles.Vehicle vehicle = mPosture != null ? mPosture.Container as Sims3.Gameplay.Objects.Vehicles.Vehicle : null;
            if (vehicle != null && vehicle.Driver != this)
            {
                vehicle.GetOut(this, true);
            }
            // Only a component the sim created is disposed; one registered through AddComponent is
            // left to the object.
            if (mOwnsRoutingComponent && mSimRoutingComponent != null)
            {
                mSimRoutingComponent.Dispose();
            }
            // Clears the back link only if it still points here, so a description that has moved
            // on to a newer sim keeps that link.
            if (mSimDescription != null && mSimDescription.CreatedSim == this)
            {
                mSimDescription.CreatedSim = null;
            }
            base.Destroy();
        }

        // A reset stops whatever the sim was doing and stands it back up, clear of any pairing.
        protected override void DoReset(ResetInformation resetInformation)
        {
            if (mInteractionQueue != null)
            {
                mInteractionQueue.OnReset();
            }
            ClearExitReasons();
            ClearSynchronizationData();
            UnregisterGroupTalk();
            SetIsSleeping(false);
            // Set directly rather than through the Posture setter, so no OnExitPosture runs on the
            // postures that were stacked and PostureChanged is not raised.
            mPosture = mStanding;
            // As in Destroy, only a component the sim owns is reset here.
            if (mOwnsRoutingComponent && mSimRoutingComponent != null)
            {
                mSimRoutingComponent.OnReset();
            }
            base.DoReset(resetInformation);
        }

        /// <summary>
        /// Static and shared by all sims: the number of ticks each idle pass sleeps. With 10, an
        /// idle sim checks its queue and its autonomy again every 10 ticks.
        /// </summary>
        public static uint kIdleSleepTicks = 10;

        /// <summary>
        /// Threaded, so Simulate runs on its own script thread and can block in Simulator.Sleep.
        /// </summary>
        public override ScriptExecuteType GetScriptExecuteType()
        {
            return ScriptExecuteType.Threaded;
        }

        // The sim's own thread: queued interactions run one after another; with the queue
        // empty the sim hands its autonomy to the autonomy manager to choose something, and
        // idles meanwhile. A reset ends the thread.
        public override void Simulate()
        {
            // The loop ends once the sim is destroyed. A ResetException thrown inside it is caught
            // and also ends the thread quietly.
            try
            {
                while (!HasBeenDestroyed)
                {
                    // Queued work comes first. After each interaction the thread yields with
                    // Sleep(0) and loops back without idling, so a full queue drains one
                    // interaction per pass.
                    if (mInteractionQueue != null && mInteractionQueue.Count > 0)
                    {
                        mInteractionQueue.ProcessOneInteraction();
                        Simulator.Sleep(0u);
                        continue;
                    }
                    // The InAutonomyManagerQueue test stops an idle sim from adding its autonomy
                    // again on every pass while it is still waiting in the manager's queue.
                    if (mAutonomy != null && !mAutonomy.InAutonomyManagerQueue && mAutonomy.CanRunLocalAutonomy())
                    {
                        AutonomyManager.Add(mAutonomy);
                    }
                    // Idling runs whether or not autonomy was queued on this pass.
                    LoopIdle();
                    Simulator.Sleep(kIdleSleepTicks);
                }
            }
            catch (ResetException)
            {
            }
        }

        // Every lot change is announced, and what depends on the lot starts over.
        public override void InternalOnSetLotCurrent(Lot lot)
        {
            // Read before the base call so the old lot can be compared and reported.
            Lot previous = LotCurrent;
            base.InternalOnSetLotCurrent(lot);
            Lot current = LotCurrent;
            // Setting the lot the sim is already on does nothing: no timestamp, no counter reset
            // and no events.
            if (previous == current)
            {
                return;
            }
            // The arrival time and the failed flirts are counted per lot, so both start over on
            // each new lot.
            WhenArrivedOnLot = SimClock.CurrentTime();
            FailedFlirtsOnLot = 0;
            RecalculateAllowedRooms();
            // The static handlers run before the two tracker events are sent.
            if (OnLotChangedEvent != null)
            {
                OnLotChangedEvent(this, previous, current);
            }
            EventTracker.SendEvent(EventTypeId.kEventSimMovedToLot, this, current);
            EventTracker.SendEvent(new GuidEvent<CommercialLotSubType>(EventTypeId.kEventSimMovedToLotOfType, this, current, current.CommercialLotSubType));
        }

        /// <summary>
        /// Falls back to the object's own text until a description exists.
        /// </summary>
        public override string ToString()
        {
            return mSimDescription != null ? mSimDescription.FullName : base.ToString();
        }

        /// <summary>
        /// Static: the sim the plumb bob has selected, whichever instance the property is read
        /// through.
        /// </summary>
        public static Sim ActiveActor
        {
            get { return PlumbBob.SelectedActor; }
        }

        public SimDescription SimDescription
        {
            get { return mSimDescription; }
        }

        public BuffManager BuffManager
        {
            get { return mBuffManager; }
        }

        public InteractionQueue InteractionQueue
        {
            get { return mInteractionQueue; }
        }

        public Sims3.Gameplay.Autonomy.Autonomy Autonomy
        {
            get { return mAutonomy; }
        }

        /// <summary>
        /// Null until autonomy exists, that is, before CreateManagers runs.
        /// </summary>
        public Motives Motives
        {
            get { return mAutonomy != null ? mAutonomy.Motives : null; }
        }

        public SocialComponent SocialComponent
        {
            get { return mSocialComponent; }
        }

        public OpportunityManager OpportunityManager
        {
            get { return mOpportunityManager; }
        }

        public MoodManager MoodManager
        {
            get { return mMoodManager; }
        }

        public ThoughtBalloonManager ThoughtBalloonManager
        {
            get { return mThoughtBalloonManager; }
        }

        public LookAtManager LookAtManager
        {
            get { return mLookAtManager; }
        }

        public IdleManager IdleManager
        {
            get { return mIdleManager; }
        }

        public MapTagManager MapTagManager
        {
            // Null unless ResetMapTagManager made one for a selectable sim.
            get { return mMapTagManager; }
        }

        // The map shows the selected sim, its family, and the other sims it knows.
        public MapTag CreateMapTag(Sim simOwner)
        {
            // A missing owner or a destroyed sim gets no tag at all.
            if (simOwner == null || HasBeenDestroyed)
            {
                return null;
            }
            // The checks run in this order: the owner itself, then the owner's household, then
            // acquaintance. A family member the owner has never met still gets a family tag.
            if (this == simOwner)
            {
                return new SelectedSimMapTag(this, simOwner);
            }
            if (Household != null && Household == simOwner.Household)
            {
                return new FamilySimMapTag(this, simOwner);
            }
            // Anyone else gets an NPC tag when acquainted or better, and null, meaning no tag,
            // otherwise.
            return Relationship.AreAcquaintedOrBetter(this, simOwner) ? new NPCSimMapTag(this, simOwner) : null;
        }

        public void ResetMapTagManager()
        {
            // Replaces any existing manager with a new one while the sim is selectable and drops
            // it otherwise, so resetting a sim that has left the active household leaves it with
            // none.
            mMapTagManager = IsSelectable ? new MapTagManager(this) : null;
        }

        public DeepSnowEffectManager DeepSnowEffectManager
        {
            get
            {
                // Made on the first read once a description exists; before that the getter returns
                // null and tries again on the next read.
                if (mDeepSnowEffectManager == null && mSimDescription != null)
                {
                    mDeepSnowEffectManager = new DeepSnowEffectManager(this);
                }
                return mDeepSnowEffectManager;
            }
        }

        public SleepDreamManager SleepDreamManager { get; set; }

        public DreamsAndPromisesManager DreamsAndPromisesManager
        {
            get { return mDreamsAndPromisesManager; }
        }

        public void SetDreamsAndPromisesManager(DreamsAndPromisesManager manager)
        {
            mDreamsAndPromisesManager = manager;
        }

        /// <summary>
        /// Drops the manager without making another, unlike ResetDnP.
        /// </summary>
        public void NullDnPManager()
        {
            mDreamsAndPromisesManager = null;
        }

        public void ResetDnP()
        {
            // Drops the old manager first. Only humans of child age or older get a new one, so for
            // every other sim the property stays null.
            mDreamsAndPromisesManager = null;
            if (IsHuman && mSimDescription.ChildOrAbove)
            {
                DreamsAndPromisesManager.CreateAndIntitForSim(this);
            }
        }

        public SimRoutingComponent SimRoutingComponent
        {
            get { return mSimRoutingComponent; }
        }

        public SkillManager SkillManager
        {
            // This and the other manager properties forward to the description without a null
            // test, so reading them before the sim has a description throws
            // NullReferenceException.
            get { return mSimDescription.SkillManager; }
        }

        public TraitManager TraitManager
        {
            get { return mSimDescription.TraitManager; }
        }

        public CareerManager CareerManager
        {
            get { return mSimDescription.CareerManager; }
        }

        public OccultManager OccultManager
        {
            get { return mSimDescription.OccultManager; }
        }

        public CelebrityManager CelebrityManager
        {
            get { return mSimDescription.CelebrityManager; }
        }

        public LifeEventManager LifeEventManager
        {
            get { return mSimDescription.LifeEventManager; }
        }

        public VisaManager VisaManager
        {
            get { return mSimDescription.VisaManager; }
        }

        public Genealogy Genealogy
        {
            get { return mSimDescription.Genealogy; }
        }

        public AcademicDegreeManager DegreeManager
        {
            // Null-safe in two steps: when there is no career manager, the result is null.
            get { return CareerManager != null ? CareerManager.DegreeManager : null; }
        }

        public Household Household
        {
            // Null-safe, unlike most forwarding properties: a sim without a description has no
            // household.
            get { return mSimDescription != null ? mSimDescription.Household : null; }
        }

        public SimDescription Partner
        {
            get { return mSimDescription.Partner; }
        }

        public Service Service
        {
            get { return mSimDescription.Service; }
            // Writes through to the description, so the service is the same one anything reading
            // it there sees.
            set { mSimDescription.Service = value; }
        }

        public Occupation Occupation
        {
            get { return mSimDescription.Occupation; }
        }

        /// <summary>
        /// Each "as" cast here and below yields null when there is no occupation or it is not of
        /// the requested type; it never throws.
        /// </summary>
        public Career OccupationAsCareer
        {
            get { return Occupation as Career; }
        }

        public ActiveCareer.ActiveCareer OccupationAsActiveCareer
        {
            get { return Occupation as ActiveCareer.ActiveCareer; }
        }

        public PerformanceCareer OccupationAsPerformanceCareer
        {
            get { return Occupation as PerformanceCareer; }
        }

        public AcademicCareer OccupationAsAcademicCareer
        {
            get { return Occupation as AcademicCareer; }
        }

        public SkillBasedCareer OccupationAsSkillBasedCareer
        {
            get { return Occupation as SkillBasedCareer; }
        }

        public School School
        {
            get { return CareerManager != null ? CareerManager.School : null; }
        }

        public Occupation OccupationOrSchool
        {
            // The occupation wins when both exist; School is used only when Occupation is null.
            get { return Occupation ?? School; }
        }

        public bool AcquireOccupation(AcquireOccupationParameters parameters)
        {
            return mSimDescription.AcquireOccupation(parameters);
        }

        public RabbitHole CareerLocation
        {
            get
            {
                // Null when there is neither an occupation nor a school, or when its location is
                // missing.
                Occupation occupation = OccupationOrSchool;
                return (occupation != null && occupation.CareerLoc != null) ? occupation.CareerLoc.Owner : null;
            }
        }

        public bool IsAtWork
        {
            // Looks only at Occupation, so a sim that has only a school reads false here.
            get { return Occupation != null && Occupation.IsAtWork; }
        }

        public string Name
        {
            // An empty string, not null, when there is no description; FullName returns the same
            // value.
            get { return mSimDescription != null ? mSimDescription.FullName : string.Empty; }
        }

        public string FullName
        {
            get { return Name; }
        }

        public string FirstName
        {
            get { return mSimDescription.FirstName; }
        }

        public string LastName
        {
            get { return mSimDescription.LastName; }
        }

        public bool IsFemale
        {
            get { return mSimDescription.IsFemale; }
        }

        public bool IsMale
        {
            get { return mSimDescription.IsMale; }
        }

        public bool IsHuman
        {
            get { return mSimDescription.IsHuman; }
        }

        public bool IsPet
        {
            get { return mSimDescription.IsPet; }
        }

        public bool IsHorse
        {
            get { return mSimDescription.IsHorse; }
        }

        public bool IsCat
        {
            get { return mSimDescription.IsCat; }
        }

        public bool IsADogSpecies
        {
            get { return mSimDescription.IsADogSpecies; }
        }

        public bool IsFullSizeDog
        {
            get { return mSimDescription.IsFullSizeDog; }
        }

        public bool IsLittleDog
        {
            get { return mSimDescription.IsLittleDog; }
        }

        public bool IsPuppy
        {
            get { return mSimDescription.IsPuppy; }
        }

        public bool IsKitten
        {
            get { return mSimDescription.IsKitten; }
        }

        public bool IsFoal
        {
            get { return mSimDescription.IsFoal; }
        }

        public bool IsDeer
        {
            get { return mSimDescription.IsDeer; }
        }

        public bool IsRaccoon
        {
            get { return mSimDescription.IsRaccoon; }
        }

        public bool IsUnicorn
        {
            get { return mSimDescription.IsUnicorn; }
        }

        public bool IsWildAnimal
        {
            // Deer and raccoons are always wild. A unicorn is wild only while it has no household,
            // so one adopted into a household stops counting as wild.
            get { return IsDeer || IsRaccoon || (IsUnicorn && Household == null); }
        }

        public bool IsLargeAnimal
        {
            // Horses and full-size dogs count as large; little dogs do not.
            get { return IsHorse || IsFullSizeDog; }
        }

        public bool IsStray
        {
            get { return mSimDescription.IsStray; }
        }

        public bool IsEP11Bot
        {
            get { return mSimDescription.IsEP11Bot; }
        }

        public bool IsRobot
        {
            get { return mSimDescription.IsRobot; }
        }

        public bool IsSimBot
        {
            // Decided by the Robot occult type, separately from IsRobot and IsEP11Bot, which ask
            // the description.
            get { return OccultManager != null && OccultManager.HasOccultType(OccultTypes.Robot); }
        }

        public bool IsRich
        {
            get { return mSimDescription.IsRich; }
        }

        public bool IsMarried
        {
            get { return mSimDescription.IsMarried; }
        }

        public bool IsEngaged
        {
            get { return mSimDescription.IsEngaged; }
        }

        public bool IsBrave
        {
            get { return HasTrait(TraitNames.Brave); }
        }

        public bool HasGhostBuff
        {
            // False when there is no buff manager yet, that is, before the managers exist.
            get { return mBuffManager != null && mBuffManager.HasElement(BuffNames.TouchedByAGhost); }
        }

        public bool IsGhostOrHasGhostBuff
        {
            get { return mSimDescription.IsGhost || HasGhostBuff; }
        }

        public OccultTypes CurrentOccultType
        {
            get { return OccultManager != null ? OccultManager.CurrentOccultTypes : OccultTypes.None; }
        }

        public bool HasTrait(TraitNames trait)
        {
            // Returns false rather than throwing when the trait manager is missing; the
            // description itself must exist.
            return mSimDescription.TraitManager != null && mSimDescription.TraitManager.HasElement(trait);
        }

        public bool IsBloodRelated(Sim other)
        {
            // Asks the description; IsRelated below asks the genealogies instead and also counts
            // step relations.
            return other != null && mSimDescription.IsBloodRelated(other.SimDescription);
        }

        public bool IsRelated(Sim other)
        {
            // False when either sim lacks a genealogy.
            return other != null && Genealogy != null && other.Genealogy != null && (Genealogy.IsBloodRelated(other.Genealogy) || Genealogy.IsStepRelated(other.Genealogy));
        }

        public bool IsRelatedOrSameHousehold(Sim other)
        {
            // A shared household counts only when it is non-null, so two sims with no household do
            // not match through that test.
            return other != null && ((Household != null && Household == other.Household) || IsRelated(other));
        }

        public bool IsSelectable
        {
            get
            {
                // All five must hold: a description, a household, that household being the active
                // one, no never-selectable flag, and not destroyed. A sim in the active household
                // that is flagged never selectable is not selectable, so every ShowTNSIfSelectable
                // call on it shows nothing.
                return mSimDescription != null && Household != null && Household == Household.ActiveHousehold
                    && !mSimDescription.IsNeverSelectable && !HasBeenDestroyed;
            }
        }

        public bool IsActiveSim
        {
            // Only the one sim the plumb bob has selected; the other selectable sims of the
            // household read false.
            get { return this == PlumbBob.SelectedActor; }
        }

        public bool IsInActiveHousehold
        {
            get { return Household != null && Household == Household.ActiveHousehold; }
        }

        public bool IsNPC
        {
            // Every sim outside the active household counts, including sims that have no household
            // at all.
            get { return !IsInActiveHousehold; }
        }

        public Lot LotHome
        {
            get { return mSimDescription != null ? mSimDescription.LotHome : null; }
        }

        public Lot VirtualLotHome
        {
            get { return mSimDescription.VirtualLotHome; }
        }

        public bool IsAtHome
        {
            // False when the sim has no current lot, even for a sim whose home is also null.
            get { return LotCurrent != null && LotCurrent == LotHome; }
        }

        public bool IsOnHomeLot(GameObject obj)
        {
            // Compares the object's lot with the sim's home, not with the sim's own current lot.
            return obj != null && LotHome != null && obj.LotCurrent == LotHome;
        }

        public Lot MyLotCurrent
        {
            get { return LotCurrent; }
        }

        public bool HouseholdOwnsResidentialLot(Lot lot)
        {
            // The lot's household must be the sim's own household; a sim with no household owns
            // nothing.
            return lot != null && Household != null && lot.Household == Household;
        }

        public int FamilyFunds
        {
            get { return mSimDescription.FamilyFunds; }
        }

        public void ModifyFunds(int delta)
        {
            // Forwards to the description; a negative delta takes money away.
            mSimDescription.ModifyFunds(delta);
        }

        public int UnpaidBills
        {
            get { return mSimDescription.UnpaidBills; }
            set { mSimDescription.UnpaidBills = value; }
        }

        public CommodityKind WorkMotive
        {
            get { return mWorkMotive; }
            set { mWorkMotive = value; }
        }

        public float RabbitHoleEnvironmentScore
        {
            get { return mRabbitHoleEnvironmentScore; }
            set { mRabbitHoleEnvironmentScore = value; }
        }

        public StateMachineClient CarryStateMachine
        {
            get { return mCarryStateMachine; }
            set { mCarryStateMachine = value; }
        }

        public InteractionInstance CurrentInteraction
        {
            get { return mInteractionQueue != null ? mInteractionQueue.GetCurrentInteraction() : null; }
        }

        public InteractionPriority InheritedPriority()
        {
            InteractionInstance current = CurrentInteraction;
            // With nothing running, the sim inherits UserDirected priority.
            return current != null ? current.GetPriority() : new InteractionPriority(InteractionPriorityLevel.UserDirected);
        }

        /// <summary>
        /// Outranks the current interaction by keeping its level and adding 1 to its value: level L
        /// with value 2 gives level L with value 3. With nothing running, it returns High.
        /// </summary>
        public InteractionPriority ForcePushPriority()
        {
            InteractionInstance current = CurrentInteraction;
            if (current == null)
            {
                return new InteractionPriority(InteractionPriorityLevel.High);
            }
            InteractionPriority priority = current.GetPriority();
            return new InteractionPriority(priority.Level, priority.Value + 1f);
        }

        public bool IsInAutonomousInteraction()
        {
            InteractionInstance current = CurrentInteraction;
            return current != null && current.Autonomous;
        }

        // Exit reasons act as a set of flags that running interactions poll.
        public ExitReason ExitReason
        {
            get { return mExitReasons; }
        }

        public void AddExitReason(ExitReason reason)
        {
            // The new bits are computed before the or, so the event reports only those. Example:
            // with A already set, adding A | B raises the event with B, and adding A again raises
            // nothing.
            ExitReason added = reason & ~mExitReasons;
            mExitReasons |= reason;
            if (added != ExitReason.None && OnExitReasonsAdded != null)
            {
                OnExitReasonsAdded(added);
            }
        }

        public bool HasExitReason()
        {
            return mExitReasons != ExitReason.None;
        }

        public bool HasExitReason(ExitReason reason)
        {
            // True when any of the given bits is set, so HasExitReason(ExitReason.None) is always
            // false.
            return (mExitReasons & reason) != ExitReason.None;
        }

        public bool HasNoExitReason()
        {
            return mExitReasons == ExitReason.None;
        }

        public bool OnlyHasExitReason(ExitReason reason)
        {
            // An exact match: every given bit is set and no other is, unlike
            // HasExitReason(reason).
            return mExitReasons == reason;
        }

        public void RemoveExitReason(ExitReason reason)
        {
            // Clears only the given bits and raises no event; bits that were not set stay as they
            // were.
            mExitReasons &= ~reason;
        }

        public void ClearExitReasons()
        {
            // Also run by DoReset.
            mExitReasons = ExitReason.None;
        }

        public static float kWaitForExitReasonDefaultTime = 10f;

        public bool WaitForExitReason(float simMinutes)
        {
            // Waits on ExitReason.Default only.
            return WaitForExitReason(simMinutes, ExitReason.Default);
        }

        // Sleeps one tick at a time until one of the given exit reasons is raised or the time runs out.
        public bool WaitForExitReason(float simMinutes, ExitReason notifyField)
        {
            // The deadline is fixed once, in sim minutes from now. Example: simMinutes 10 at
            // minute 100 waits until minute 110 and checks once per tick; a value of 0 or less
            // skips the loop.
            float end = SimClock.ElapsedTime(TimeUnit.Minutes) + simMinutes;
            while (SimClock.ElapsedTime(TimeUnit.Minutes) < end)
            {
                // Returns as soon as any of the given bits is set.
                if (HasExitReason(notifyField))
                {
                    return true;
                }
                Simulator.Sleep(1u);
            }
            // One last check after the deadline catches a reason raised during the final sleep.
            return HasExitReason(notifyField);
        }

        public Posture Posture
        {
            // Not null while mStanding exists, because a null current posture reads as standing.
            get { return mPosture ?? mStanding; }
            set
            {
                // Null means standing. Setting the current posture again returns at once, with no
                // exits and no event.
                Posture newPosture = value ?? mStanding;
                if (newPosture == mPosture)
                {
                    return;
                }
                // A posture the sim goes back to keeps its place in the stack: only a new one stacks on the current one.
                bool stacked = false;
                // The walk down the stack stops after 16 links, so a cycle cannot keep it running;
                // a posture buried deeper than that is treated as new.
                int depth = 0;
                for (Posture p = mPosture; p != null && !stacked && depth < 16; p = p.PreviousPosture, depth++)
                {
                    stacked = p == newPosture;
                }
                // A new posture other than standing is pushed: its PreviousPosture becomes the
                // current posture, overwriting any earlier value. Example: with P over standing,
                // setting Q gives Q over P and exits nothing.
                if (newPosture != null && newPosture != mStanding && !stacked)
                {
                    newPosture.PreviousPosture = mPosture;
                }
                else
                {
                    // Going back to standing or to a posture below in the stack leaves those above it: each undoes what it
                    // started (a pool's swimmer stops swimming as she climbs out).
                    depth = 0;
                    // Walks from the top towards the target and stops at the target or at
                    // standing, so neither of those is exited. Example: with Q over P over
                    // standing, setting standing exits Q and then P, while setting P exits only Q.
                    for (Posture p = mPosture; p != null && p != newPosture && p != mStanding && depth < 16; p = p.PreviousPosture, depth++)
                    {
                        p.OnExitPosture();
                    }
                }
                // Switched after the exits and before the event, so handlers see the new posture.
                mPosture = newPosture;
                if (PostureChanged != null)
                {
                    PostureChanged();
                }
            }
        }

        public Posture Standing
        {
            get { return mStanding; }
        }

        public void PopPosture()
        {
            // Standing cannot be popped. Any other posture is replaced by its previous one through
            // the setter, which exits the popped posture; a null PreviousPosture leads to
            // standing.
            Posture current = Posture;
            if (current != null && current != mStanding)
            {
                // The posture popped is left: it undoes what it started (a car seat gives autonomy back), as the posture is set.
                Posture = current.PreviousPosture;
            }
        }

        public bool IsStandingIdle
        {
            // Needs both conditions: standing on top and no current interaction.
            get { return Posture == mStanding && CurrentInteraction == null; }
        }

        public CarryingChildPosture CarryingChildPosture
        {
            // These three search the whole stack, not only its top, so a posture stacked over
            // riding still leaves IsInRidingPosture true.
            get { return FindPosture<CarryingChildPosture>(); }
        }

        public RidingPosture RidingPosture
        {
            get { return FindPosture<RidingPosture>(); }
        }

        public BeingRiddenPosture BeingRiddenPosture
        {
            get { return FindPosture<BeingRiddenPosture>(); }
        }

        // Pets keep one sitting-on-the-ground posture and reuse it.
        private PetSittingOnGroundPosture mPetSittingOnGround;

        public PetSittingOnGroundPosture PetSittingOnGround
        {
            get
            {
                // Found or made once and then cached, so later reads return the same instance even
                // after it has left the stack.
                if (mPetSittingOnGround == null)
                {
                    mPetSittingOnGround = FindPosture<PetSittingOnGroundPosture>() ?? new PetSittingOnGroundPosture(this);
                }
                return mPetSittingOnGround;
            }
        }

        public bool IsInRidingPosture
        {
            get { return RidingPosture != null; }
        }

        public bool IsInBeingRiddenPosture
        {
            get { return BeingRiddenPosture != null; }
        }

        public bool IsRiding(Sim horse)
        {
            RidingPosture riding = RidingPosture;
            return riding != null && riding.Mount == horse;
        }

        public bool IsBeingRiddenBy(Sim rider)
        {
            BeingRiddenPosture ridden = BeingRiddenPosture;
            return ridden != null && ridden.Rider == rider;
        }

        public bool SimInRabbitHolePosture
        {
            // Tests only the top posture, unlike RabbitHoleCurrent, which searches the stack. With
            // another posture above the rabbit hole posture, this is false while RabbitHoleCurrent
            // still finds the rabbit hole.
            get { return Posture is InRabbitHolePosture; }
        }

        public RabbitHole RabbitHoleCurrent
        {
            get
            {
                InRabbitHolePosture posture = FindPosture<InRabbitHolePosture>();
                // Null when no rabbit hole posture is stacked or its container is not a
                // RabbitHole.
                return posture != null ? posture.Container as RabbitHole : null;
            }
        }

        // Postures stack through PreviousPosture; this walks the stack for the first of a kind.
        private T FindPosture<T>() where T : Posture
        {
            // Searches from the top down, so the match nearest the top wins; the 16-link cap is
            // the same as the setter's.
            int depth = 0;
            for (Posture p = mPosture; p != null && depth < 16; p = p.PreviousPosture, depth++)
            {
                T found = p as T;
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public Relationship GetRelationship(Sim other, bool createIfNotFound)
        {
            return Relationship.Get(this, other, createIfNotFound);
        }

        public Relationship GetRelationship(SimDescription other, bool createIfNotFound)
        {
            // A null other gives null here without calling Relationship.Get; the Sim overload
            // passes other on unchecked.
            return other == null ? null : Relationship.Get(mSimDescription, other, createIfNotFound);
        }

        public bool CanHaveRomanceWith(Sim other)
        {
            return other != null && mSimDescription.CanHaveRomanceWith(other.SimDescription);
        }

        public bool CanGetRomantic(Sim other, bool checkAge)
        {
            // CanGetRomantic is false for the sim itself, and the description's own rule must
            // allow the pair.
            if (other == null || other == this || !CanHaveRomanceWith(other))
            {
                return false;
            }
            // With checkAge, both sims must be teens or older; without it, age is ignored.
            return !checkAge || (mSimDescription.TeenOrAbove && other.SimDescription.TeenOrAbove);
        }

        public bool IsInRomanticRelationshipWith(Sim other)
        {
            Relationship r = GetRelationship(other, false);
            // Only an existing relationship counts; none is created just to answer.
            return r != null && r.AreRomantic();
        }

        public bool HasActiveRomance()
        {
            // True at the first romantic relationship found among all of this sim's relationships.
            foreach (Relationship r in Relationship.Get(this))
            {
                if (r.AreRomantic())
                {
                    return true;
                }
            }
            return false;
        }

        public bool HasOpportunity()
        {
            // False before the managers exist.
            return mOpportunityManager != null && mOpportunityManager.HasOpportunity();
        }

        public bool HasOpportunity(OpportunityCategory category)
        {
            return mOpportunityManager != null && mOpportunityManager.HasOpportunity(category);
        }

        public MotiveTuning GetMotiveTuning(CommodityKind kind)
        {
            return MotiveTuning.GetTuning(kind);
        }

        public static int sMotiveVersionNumber;

        public void UpdateMotiveTunings()
        {
            if (Motives != null)
            {
                // Does nothing while the sim has no motives.
                Motives.RecreateMotives(this);
            }
        }

        public T GetSituationOfType<T>() where T : Situation
        {
            if (mAutonomy == null || mAutonomy.SituationComponent == null)
            {
                return null;
            }
            // Returns the first situation of type T, subclasses included, in the order the roles
            // were assigned.
            foreach (Situation situation in mAutonomy.SituationComponent.Situations)
            {
                T found = situation as T;
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        // Roles are kept in the order assigned; the situations that hand them out remove them again.
        public Sim AssignRole(Situation situation)
        {
            // A situation already held is not added a second time. The sim is returned either way,
            // even when there is no situation component and nothing was added.
            if (mAutonomy != null && mAutonomy.SituationComponent != null && !mAutonomy.SituationComponent.Situations.Contains(situation))
            {
                mAutonomy.SituationComponent.Situations.Add(situation);
            }
            return this;
        }

        public void RemoveRole(Situation situation)
        {
            if (mAutonomy != null && mAutonomy.SituationComponent != null)
            {
                // Removes the situation if it is present; an absent one is ignored.
                mAutonomy.SituationComponent.Situations.Remove(situation);
            }
        }

        public bool IsPerformingAService
        {
            get { return Service != null; }
        }

        public bool IsPerformingAnyServiceOfType(ServiceType type)
        {
            // Matches only the sim's one current service; no service gives false.
            return Service != null && Service.ServiceType == type;
        }

        public bool IsActiveFirefighter
        {
            // True only while an active firefighter is at work.
            get { return Occupation is ActiveFireFighter && Occupation.IsAtWork; }
        }

        /// <summary>
        /// Every ShowTNSIfSelectable overload checks IsSelectable, so for any other sim nothing is
        /// shown and the overloads that return a notification give null.
        /// </summary>
        public void ShowTNSIfSelectable(string message, StyledNotification.NotificationStyle style)
        {
            ShowTNSIfSelectable(message, style, ObjectGuid.InvalidObjectGuid, ObjectGuid.InvalidObjectGuid);
        }

        public void ShowTNSIfSelectable(string message, StyledNotification.NotificationStyle style, ObjectGuid speaker)
        {
            ShowTNSIfSelectable(message, style, speaker, ObjectGuid.InvalidObjectGuid);
        }

        public void ShowTNSIfSelectable(string message, StyledNotification.NotificationStyle style, ObjectGuid[] ids)
        {
            // Uses at most the first two ids, as speaker and target; missing ones become
            // InvalidObjectGuid and any extras are ignored.
            ShowTNSIfSelectable(message, style, ids.Length > 0 ? ids[0] : ObjectGuid.InvalidObjectGuid, ids.Length > 1 ? ids[1] : ObjectGuid.InvalidObjectGuid);
        }

        public void ShowTNSIfSelectable(string message, StyledNotification.NotificationStyle style, ObjectGuid speaker, ObjectGuid target)
        {
            if (IsSelectable)
            {
                StyledNotification.Show(new StyledNotification.Format(message, speaker, target, style));
            }
        }

        public StyledNotification ShowTNSIfSelectable(NotificationSystem.Format format, TNSNames name, params object[] parameters)
        {
            return IsSelectable ? NotificationSystem.Show(format, name, parameters) : null;
        }

        public StyledNotification ShowTNSIfSelectable(TNSNames name)
        {
            return IsSelectable ? NotificationSystem.Show(name) : null;
        }

        public StyledNotification ShowTNSIfSelectable(TNSNames name, object actor)
        {
            return ShowTNSIfSelectable(name, actor, null);
        }

        // The text's gender follows the sims or descriptions it is about.
        public StyledNotification ShowTNSIfSelectable(TNSNames name, object actor, object target, params object[] parameters)
        {
            // The genders come from the actor and the target when each is a Sim or a
            // SimDescription, and otherwise fall back to this sim's own gender.
            return ShowTNSIfSelectable(name, actor, target, null, IsFemaleObject(actor, IsFemale), IsFemaleObject(target, IsFemale), parameters);
        }

        private static bool IsFemaleObject(object o, bool fallback)
        {
            Sim sim = o as Sim;
            if (sim != null)
            {
                return sim.IsFemale;
            }
            SimDescription description = o as SimDescription;
            // Anything else, null included, takes the fallback.
            return description != null ? description.IsFemale : fallback;
        }

        public StyledNotification ShowTNSIfSelectable(TNSNames name, object actor, object target, StyledNotification.ButtonPressed callback, bool isActorFemale, bool isTargetFemale, params object[] parameters)
        {
            if (!IsSelectable)
            {
                return null;
            }
            // The two-entry array sets the text's actor and target genders, and the target's
            // gender is also passed for the buttons.
            return NotificationSystem.Show(name, actor, target, callback, null, new bool[] { isActorFemale, isTargetFemale }, isTargetFemale, null, parameters);
        }

        public void ShowTNSAndPlayStingIfSelectable(string message, StyledNotification.NotificationStyle style, ObjectGuid speaker, ObjectGuid target, string sting)
        {
            // The sting plays only after the notification and only when it is non-empty.
            if (IsSelectable)
            {
                ShowTNSIfSelectable(message, style, speaker, target);
                if (!string.IsNullOrEmpty(sting))
                {
                    Audio.StartSound(sting);
                }
            }
        }

        public void ShowTNSAndPlayStingIfSelectable(string message, StyledNotification.NotificationStyle style, ObjectGuid speaker)
        {
            ShowTNSAndPlayStingIfSelectable(message, style, speaker, ObjectGuid.InvalidObjectGuid, string.Empty);
        }

        public void ShowTNSAndPlayStingIfSelectable(string message, StyledNotification.NotificationStyle style, SimDescription speaker, SimDescription target)
        {
            ShowTNSAndPlayStingIfSelectable(message, style, speaker, target, string.Empty);
        }

        public void ShowTNSAndPlayStingIfSelectable(string message, StyledNotification.NotificationStyle style, SimDescription speaker, SimDescription target, string sting)
        {
            // A description with no live sim gives InvalidObjectGuid, so the notification is shown
            // without that object.
            ObjectGuid speakerId = speaker != null && speaker.CreatedSim != null ? speaker.CreatedSim.ObjectId : ObjectGuid.InvalidObjectGuid;
            ObjectGuid targetId = target != null && target.CreatedSim != null ? target.CreatedSim.ObjectId : ObjectGuid.InvalidObjectGuid;
            ShowTNSAndPlayStingIfSelectable(message, style, speakerId, targetId, sting);
        }

        public void ShowTNSAndPlayStingIfSelectable(string sting, TNSNames name, params object[] parameters)
        {
            if (IsSelectable)
            {
                // The notification system works out the genders from the parameters.
                NotificationSystem.ShowWithAutomaticGender(name, parameters);
                if (!string.IsNullOrEmpty(sting))
                {
                    Audio.StartSound(sting);
                }
            }
        }

        public void ShowTNSAndPlayStingIfSelectable(string sting, TNSNames name, object actor, object target, StyledNotification.ButtonPressed callback, StyledNotification.ButtonPressed callback2, bool isActorFemale, bool isTargetFemale, params object[] parameters)
        {
            // Builds the gender array from the two flags and uses the target's gender for the
            // buttons.
            ShowTNSAndPlayStingIfSelectable(sting, name, actor, target, callback, callback2, new bool[] { isActorFemale, isTargetFemale }, isTargetFemale, parameters);
        }

        public void ShowTNSAndPlayStingIfSelectable(string sting, TNSNames name, object actor, object target, StyledNotification.ButtonPressed callback, StyledNotification.ButtonPressed callback2, bool[] isTextFemale, bool isButtonFemale, params object[] parameters)
        {
            if (IsSelectable)
            {
                NotificationSystem.Show(name, actor, target, callback, callback2, isTextFemale, isButtonFemale, null, parameters);
                if (!string.IsNullOrEmpty(sting))
                {
                    Audio.StartSound(sting);
                }
            }
        }

        public void Play3dStingIfSelectable(string sting)
        {
            if (IsSelectable)
            {
                // Plays from the sim's own object, unlike the other stings, which start a plain
                // sound.
                Audio.StartObjectSound(ObjectId, sting, true);
            }
        }

        public static string LocalizeString(string name, params object[] parameters)
        {
            // Prefixes the key with the Sim namespace: the name "Greet" looks up
            // "Gameplay/Actors/Sim:Greet".
            return Localization.LocalizeString("Gameplay/Actors/Sim:" + name, parameters);
        }

        public static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            // Uses the same key prefix, with the gendered form chosen by isFemale.
            return Localization.LocalizeString(isFemale, "Gameplay/Actors/Sim:" + name, parameters);
        }

        public override string GetLocalizedName()
        {
            return Name;
        }

        public override string ToTooltipString()
        {
            return Name;
        }
    }
}
