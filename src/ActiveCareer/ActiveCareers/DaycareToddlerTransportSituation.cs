/*
 * Runs the adult side of a daycare toddler transport. On Init the situation picks a driver from
 * the child's household who can drive and is free; if there is none, it creates a townie
 * babysitter and records it in a persisted static table. Child situations then queue interactions
 * on that adult. TeleportClose waits and then teleports the adult onto the daycare owner's home
 * lot, and MakeAdultSimGoHome sends the adult home, reporting back to the parent through
 * callbacks. When the adult is removed, a created babysitter is either flagged in the table or
 * deleted. If no daycare career is active, a one-shot then disposes tracked babysitters whose Sim
 * is no longer live.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
    /// <summary>
    /// Subclasses decide, through RequireAdultCreationOnSameLotAsChild, whether the household
    /// driver must stand on the child's current lot.
    /// </summary>
    public abstract class DaycareToddlerTransportSituation : DaycareTransportSituation
    {
        /// <summary>
        /// Success goes to the callback given to the constructor, and failure goes to the parent's
        /// OnStateFailed. If the interaction cannot be queued, the parent's OnAttemptFailed is
        /// called instead.
        /// </summary>
        new public class TeleportClose : ChildSituation<DaycareToddlerTransportSituation>
        {
            /// <summary>
            /// Waits the set number of minutes and then teleports the actor to a random spot on
            /// TargetLot. If an exit reason arrives during the wait, Run returns false and no
            /// teleport happens.
            /// </summary>
            public sealed class WaitBeforeTeleport : Terrain.TeleportMeHere
            {
                public sealed class WaitBeforeTeleportDefinition : Terrain.TeleportMeHere.Definition
                {
                    public WaitBeforeTeleportDefinition()
                        : base(false)
                    {
                    }
                    /// <summary>
                    /// Builds a WaitBeforeTeleport rather than the base instance, so the overridden
                    /// Run is used; the cast with 'as' in TeleportClose.Init depends on this.
                    /// </summary>
                    protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
                    {
                        InteractionInstance interactionInstance = new DaycareToddlerTransportSituation.TeleportClose.WaitBeforeTeleport();
                        interactionInstance.Init(ref parameters);
                        return interactionInstance;
                    }
                }
                public static readonly DaycareToddlerTransportSituation.TeleportClose.WaitBeforeTeleport.WaitBeforeTeleportDefinition WaitBeforeTeleportSingleton = new DaycareToddlerTransportSituation.TeleportClose.WaitBeforeTeleport.WaitBeforeTeleportDefinition();
                /// <summary>
                /// This field and TargetLot are filled in by TeleportClose.Init after creation and
                /// before the interaction is queued, so Run reads them set.
                /// </summary>
                public float MinutesToWaitBeforeTeleporting;
                public Lot TargetLot;
                protected override bool Run()
                {
                    base.Actor.WaitForExitReason(this.MinutesToWaitBeforeTeleporting, ExitReason.None);
                    if (base.Actor.HasExitReason())
                    {
                        return false;
                    }
                    // Sets the adult to full opacity before the position is chosen and the base
                    // teleport runs.
                    base.Actor.SetOpacity(1f, 0f);
                    Vector3 vector = Service.GetPositionInRandomLot(this.TargetLot);
                    base.SetAndReserveDestination(vector);
                    return base.Run();
                }
            }
            private Callback mTeleportSuccessCallback;
            private float mMinutesToWaitBeforeTeleporting;
            public TeleportClose()
            {
            }
            public TeleportClose(DaycareToddlerTransportSituation parent, float minutesToWaitBeforeTeleporting, Callback teleportSuccessCallback)
                : base(parent)
            {
                this.mTeleportSuccessCallback = teleportSuccessCallback;
                this.mMinutesToWaitBeforeTeleporting = minutesToWaitBeforeTeleporting;
            }
            /// <summary>
            /// Greets the adult onto the daycare owner's home lot before queueing. AddNext places
            /// the wait-and-teleport ahead of the adult's other queued interactions.
            /// </summary>
            public override void Init(DaycareToddlerTransportSituation parent)
            {
                Sim adultSim = base.Parent.AdultSim;
                Lot targetLot = base.Parent.Daycare.OwnerDescription.LotHome;
                adultSim.GreetSimOnLot(targetLot);
                DaycareToddlerTransportSituation.TeleportClose.WaitBeforeTeleport waitBeforeTeleport = DaycareToddlerTransportSituation.TeleportClose.WaitBeforeTeleport.WaitBeforeTeleportSingleton.CreateInstanceWithCallbacks(Terrain.Singleton, adultSim, Daycare.kDaycareInteractionPriority, false, false, null, this.mTeleportSuccessCallback, new Callback(base.Parent.OnStateFailed)) as DaycareToddlerTransportSituation.TeleportClose.WaitBeforeTeleport;
                waitBeforeTeleport.TargetLot = targetLot;
                waitBeforeTeleport.MinutesToWaitBeforeTeleporting = this.mMinutesToWaitBeforeTeleporting;
                if (!adultSim.InteractionQueue.AddNext(waitBeforeTeleport))
                {
                    base.Parent.OnAttemptFailed();
                }
            }
        }
        new public class MakeAdultSimGoHome : ChildSituation<DaycareToddlerTransportSituation>
        {
            public MakeAdultSimGoHome()
            {
            }
            public MakeAdultSimGoHome(DaycareToddlerTransportSituation parent)
                : base(parent)
            {
            }
            /// <summary>
            /// Picks one of three routes. A homeless adult (such as a created babysitter) carrying
            /// the child, where the child has a home lot, walks to the child's home, and both
            /// outcomes terminate the parent. A homeless adult in any other case goes home, and
            /// both outcomes terminate. An adult with a home goes home, with ExitOnCompleted on
            /// success and OnStateFailed on failure.
            /// </summary>
            public override void Init(DaycareToddlerTransportSituation parent)
            {
                Sim adultSim = parent.AdultSim;
                Sim childSim = parent.ChildSim;
                bool flag = adultSim.CarryingChildPosture != null;
                bool flag2 = adultSim.LotHome == null;
                Lot lotHome = childSim.LotHome;
                if (flag && flag2 && lotHome != null)
                {
                    GoToLot item = GoToLot.Singleton.CreateInstanceWithCallbacks(lotHome, adultSim, Daycare.kDaycareInteractionPriority, false, false, null, new Callback(parent.TerminateOnCompleted), new Callback(parent.TerminateOnCompleted)) as GoToLot;
                    adultSim.InteractionQueue.Add(item);
                    return;
                }
                if (flag2)
                {
                    Sim.MakeSimGoHome(adultSim, false, Daycare.kDaycareInteractionPriority, Sim.WalkStyle.AutoSelect, null, new Callback(parent.TerminateOnCompleted), new Callback(parent.TerminateOnCompleted));
                    return;
                }
                Sim.MakeSimGoHome(adultSim, false, Daycare.kDaycareInteractionPriority, Sim.WalkStyle.AutoSelect, null, new Callback(parent.ExitOnCompleted), new Callback(parent.OnStateFailed));
            }
        }
        protected int CurrentTransportSituationIndex;
        /// <summary>
        /// True only when no household member qualified and a townie babysitter was created for
        /// this situation.
        /// </summary>
        private bool mAdultSimIsCreatedBabysitter;
        /// <summary>
        /// Maps babysitter SimDescriptionIds to a flag that is true on creation and false once the
        /// babysitter has left its situation. Null when empty; allocated lazily on the next
        /// creation.
        /// </summary>
        [PersistableStatic]
        private static PairedListDictionary<ulong, bool> sBabysittersCreatedForDaycare;
        /// <summary>
        /// Only the id is stored, so AdultSim looks the Sim up on each access and yields null if
        /// the description is gone or has no instantiated Sim.
        /// </summary>
        protected ulong mAdultSimDescId;
        protected abstract bool RequireAdultCreationOnSameLotAsChild
        {
            get;
        }
        public static void ClearStatics()
        {
            DaycareToddlerTransportSituation.sBabysittersCreatedForDaycare = null;
        }
        /// <summary>
        /// With no daycare active career at startup, performs an unforced dispose, so only tracked
        /// babysitters without a live Sim are removed.
        /// </summary>
        public static void OnStartupDisposeBabysittersIfNecessary()
        {
            if (Daycare.GetDaycareActiveCareer() == null)
            {
                DaycareToddlerTransportSituation.DisposeAllDaycareBabysitters(false);
            }
        }
        protected Sim AdultSim
        {
            get
            {
                SimDescription description = SimDescription.Find(this.mAdultSimDescId);
                return description != null ? description.CreatedSim : null;
            }
        }
        public DaycareToddlerTransportSituation()
        {
        }
        public DaycareToddlerTransportSituation(Daycare daycare, SimDescription childSimDesc)
            : base(daycare, childSimDesc)
        {
        }
        protected override void Init()
        {
            base.Init();
            // The chosen adult is kept by id and added to the situation's people.
            Sim driverSimForDaycareChild = this.GetDriverSimForDaycareChild(base.ChildSim, this.RequireAdultCreationOnSameLotAsChild);
            this.mAdultSimDescId = driverSimForDaycareChild.SimDescription.SimDescriptionId;
            base.AddPerson(driverSimForDaycareChild);
            base.AddDebugEventLogEntry("Adult Sim " + driverSimForDaycareChild + " instantiated and added to situation");
        }
        public override void TerminateSituation()
        {
            // Force-removes the adult only while its description still validates, then lets the
            // base terminate.
            if (SimDescription.ValidateSim(this.mAdultSimDescId))
            {
                base.ForceRemovePerson(this.AdultSim);
            }
            base.TerminateSituation();
        }
        protected override void CancelAllActorInteractions()
        {
            // Besides the base cancellation, empties the adult's whole interaction queue, if the
            // adult still exists.
            base.CancelAllActorInteractions();
            Sim adultSim = this.AdultSim;
            if (adultSim != null)
            {
                adultSim.InteractionQueue.CancelAllInteractions();
            }
        }
        /// <summary>
        /// Returns the first household member, in household order, who can drive and has an
        /// instantiated Sim. That member must also be on the child's lot when requireSameLot is
        /// set, have nothing queued at or above daycare priority, have no active role, be in no
        /// other daycare situation and be in no party. Otherwise it flags and creates a townie
        /// babysitter.
        /// </summary>
        private Sim GetDriverSimForDaycareChild(Sim daycareChild, bool requireSameLot)
        {
            Household household = daycareChild.Household;
            foreach (SimDescription simDescription in household.SimDescriptions)
            {
                Sim createdSim = simDescription.CreatedSim;
                if (simDescription.CanDrive && createdSim != null)
                {
                    if (createdSim.LotCurrent == daycareChild.LotCurrent || !requireSameLot)
                    {
                        if (!createdSim.InteractionQueue.HasInteractionOfPriorityOrAbove(Daycare.kDaycareInteractionPriority))
                        {
                            if (!simDescription.HasActiveRole)
                            {
                                if (DaycareSituation.GetDaycareSituationForSim(createdSim) == null)
                                {
                                    if (!Sims3.Gameplay.Situations.Party.IsInvolvedInAnyTypeOfParty(createdSim))
                                    {
                                        return createdSim;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            this.mAdultSimIsCreatedBabysitter = true;
            return this.GetTownieBabysitterForChild(daycareChild);
        }
        /// <summary>
        /// Prunes entries whose SimDescription can no longer be found, iterating a copy of the keys
        /// so removal does not disturb the enumeration. A new babysitter is then created every
        /// time; existing entries are never reused.
        /// </summary>
        private Sim GetTownieBabysitterForChild(Sim childSim)
        {
            Lazy.Allocate<PairedListDictionary<ulong, bool>>(ref DaycareToddlerTransportSituation.sBabysittersCreatedForDaycare);
            List<ulong> list = new List<ulong>(DaycareToddlerTransportSituation.sBabysittersCreatedForDaycare.Keys);
            foreach (ulong current in list)
            {
                SimDescription simDescription = SimDescription.Find(current);
                if (simDescription == null)
                {
                    DaycareToddlerTransportSituation.sBabysittersCreatedForDaycare.Remove(current);
                }
            }
            return this.CreateTownieBabysitterForChild(childSim);
        }
        /// <summary>
        /// Creates a babysitter with a coin-flip gender, the babysitter service's age and a random
        /// given name for the current world. It sets the description's owner as the babysitter
        /// service, adds it to the NPC household, records it as true in the table and spawns it at
        /// a random spot on the child's home lot.
        /// </summary>
        private Sim CreateTownieBabysitterForChild(Sim childSim)
        {
            Babysitter instance = Babysitter.Instance;
            WorldName currentWorld = GameUtils.GetCurrentWorld();
            SimUtils.SimCreationSpec simCreationSpec = new SimUtils.SimCreationSpec();
            simCreationSpec.Gender = (RandomUtil.CoinFlip() ? CASAgeGenderFlags.Female : CASAgeGenderFlags.Male);
            simCreationSpec.Age = ServiceNPCSpecifications.GetAge(ServiceType.Babysitter.ToString());
            simCreationSpec.GivenName = SimUtils.GetRandomGivenName(simCreationSpec.IsMale, currentWorld);
            simCreationSpec.Normalize();
            SimDescription simDescription = simCreationSpec.Instantiate(currentWorld, 2u);
            simDescription.CreatedByService = instance;
            Household.NpcHousehold.Add(simDescription);
            DaycareToddlerTransportSituation.sBabysittersCreatedForDaycare.Add(simDescription.SimDescriptionId, true);
            Vector3 positionInRandomLot = Service.GetPositionInRandomLot(childSim.LotHome);
            return instance.CreateNpcSim(simDescription, positionInRandomLot);
        }
        /// <summary>
        /// Removes the entry when the description is missing. It also disposes and removes a found
        /// description when forced or when its Sim is null or destroyed, destroying a live Sim
        /// first. An unforced call on a live Sim leaves the entry in place.
        /// </summary>
        private static void DisposeBabysitterPermanently(ulong simDescriptionId, bool forceDispose)
        {
            SimDescription simDescription = SimDescription.Find(simDescriptionId);
            bool flag = true;
            if (simDescription != null)
            {
                Sim createdSim = simDescription.CreatedSim;
                bool flag2 = createdSim != null && !createdSim.HasBeenDestroyed;
                if (forceDispose || !flag2)
                {
                    if (flag2)
                    {
                        createdSim.Destroy();
                    }
                    simDescription.Dispose(true, false, false, false, true);
                }
                else
                {
                    flag = false;
                }
            }
            if (flag)
            {
                DaycareToddlerTransportSituation.sBabysittersCreatedForDaycare.Remove(simDescriptionId);
                // Dropping the table when it empties lets Lazy.Allocate recreate it on the next
                // babysitter creation.
                if (DaycareToddlerTransportSituation.sBabysittersCreatedForDaycare.Count <= 0)
                {
                    DaycareToddlerTransportSituation.sBabysittersCreatedForDaycare = null;
                }
            }
        }
        public static void DisposeAllDaycareBabysitters(bool forceDispose)
        {
            if (DaycareToddlerTransportSituation.sBabysittersCreatedForDaycare != null)
            {
                // Copies the keys because each disposal can remove entries and even null the table
                // mid-loop.
                List<ulong> list = new List<ulong>(DaycareToddlerTransportSituation.sBabysittersCreatedForDaycare.Keys);
                foreach (ulong current in list)
                {
                    DaycareToddlerTransportSituation.DisposeBabysitterPermanently(current, forceDispose);
                }
            }
        }
        /// <summary>
        /// Runs the unforced dispose-all later from the simulator rather than inside RemovePerson.
        /// </summary>
        private class DisposeBabysitterOneShot : OneShotFunction
        {
            public DisposeBabysitterOneShot()
            {
                this.SetFunction(new Function(this.Callback));
            }
            private void Callback()
            {
                DaycareToddlerTransportSituation.DisposeAllDaycareBabysitters(false);
            }
        }
        /// <summary>
        /// Acts only when the removed Sim is this situation's adult. A tracked created babysitter
        /// is flagged false so a later dispose can clean it up, while an untracked one is deleted
        /// at once. Then, if no daycare career exists, a dispose-all one-shot is scheduled.
        /// </summary>
        public override void RemovePerson(Sim sim)
        {
            base.RemovePerson(sim);
            if (sim.SimDescription.SimDescriptionId == this.mAdultSimDescId)
            {
                if (this.mAdultSimIsCreatedBabysitter)
                {
                    if (DaycareToddlerTransportSituation.sBabysittersCreatedForDaycare != null && DaycareToddlerTransportSituation.sBabysittersCreatedForDaycare.ContainsKey(this.mAdultSimDescId))
                    {
                        DaycareToddlerTransportSituation.sBabysittersCreatedForDaycare[this.mAdultSimDescId] = false;
                    }
                    else
                    {
                        this.DeleteBabysitter(sim);
                    }
                }
                if (Daycare.GetDaycareActiveCareer() == null)
                {
                    Simulator.AddObject(new DaycareToddlerTransportSituation.DisposeBabysitterOneShot());
                }
            }
        }
        /// <summary>
        /// Destroys the Sim unless it is already destroyed, then disposes its description.
        /// </summary>
        public void DeleteBabysitter(Sim babysitter)
        {
            if (!babysitter.HasBeenDestroyed)
            {
                babysitter.Destroy();
            }
            babysitter.SimDescription.Dispose();
        }
    }
}
