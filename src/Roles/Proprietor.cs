/*
 * Implements the role held by the Sim who runs a performance venue, covering the drink-delivery
 * queue, per-customer drink counts, SimFest contest state and static per-venue settings. ParseData
 * fills a static table of ProprietorData keyed by venue type, and every schedule query reads it
 * through TryGetProprietorData. StartRole binds the Sim to the role-giving show controller and its
 * lot, reshapes traits, gives a book and adds map tags. EndRole undoes that binding and sends the
 * Sim home, and SimulateRole pushes the Sim back whenever they leave the venue lot. During a
 * SimFest, InitSimFest sets the time windows, contestants and duels are queued,
 * GetNextContestantAndRemoveFromList and IsCurrentContestantsTimeUp rotate performers, and
 * finished results feed DetermineSimFestWinner and DeterminePerformanceDuelWinner.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI;

namespace Sims3.Gameplay.Roles
{
    /// <summary>
    /// A role instance is tied to one SimDescription (mSim) and one role-giving object, which the
    /// role code casts to both IGameObject and IShowController.
    /// </summary>
    public class Proprietor : Role
    {
        /// <summary>
        /// Tunables are static, so every Proprietor shares the same values.
        /// </summary>
        [Tunable]   [TunableComment("Range:  0+  Description:  The time, in Sim hours, the Proprietor will show up at a venue before the opening time")]
        public static float kProprietorStartTimeDelta = 1;

        [Tunable]   [TunableComment("Range:  0+  Description:  The time, in Sim hours, the Proprietor will leave a venue before closing time")]
        public static float kProprietorEndTimeDelta = 1;

        /// <summary>
        /// Queue of Sims waiting for a drink delivery, read and pruned in list order by
        /// GetNextCustomer.
        /// </summary>
        private List<CustomerList> mCustomers = new List<CustomerList>();

        /// <summary>
        /// Stored as a byte; Unassigned is the default value of a freshly created role.
        /// </summary>
        public enum ProprietorBehaviors : byte
        {
            Unassigned,
            Manager,
            JuiceServer,
            Emcee,

        }

        /// <summary>
        /// Only read and written through CurrentBehavior; nothing else in this class branches on
        /// it.
        /// </summary>
        private ProprietorBehaviors mCurrentBehavior;        

        public ProprietorBehaviors CurrentBehavior
        {
            get { return (mCurrentBehavior); }
            set { mCurrentBehavior = value; }
        }

        /// <summary>
        /// Compared against the venue's meta autonomy type in StartRole to decide whether the
        /// current outfit has to be invalidated.
        /// </summary>
        private Lot.MetaAutonomyType mOutfitVenueType;

        /// <summary>
        /// Exposed as the live list rather than a copy, so callers add and remove Sims directly.
        /// </summary>
        private List<Sim> mSimsWhoMayGetABadDrink = new List<Sim>();
        public List<Sim> SimsWhoMayGetABadDrink
        {
            get { return mSimsWhoMayGetABadDrink; }
        }

        // To limit the number of times a sim can be warned about a possible bad serving
        private List<Sim> mSimsWhoHaveGotTipTNS = new List<Sim>();
        /// <summary>
        /// Also handed out as the live list; callers own the checks against it.
        /// </summary>
        public List<Sim> SimsWhoHaveGotTipTNS
        {
            get { return mSimsWhoHaveGotTipTNS; }
        }

        // How many drinks each Sim has had in the nightclub
        [Persistable]
        private class CustomerDrinkCount
        {
            public Sim mSim;
            public int mDrinkCount;

            public CustomerDrinkCount() { }

            public CustomerDrinkCount(Sim sim, int drinkCount)
            {
                mSim = sim;
                mDrinkCount = drinkCount;
            }
        }
        
        /// <summary>
        /// One entry per Sim, created on that Sim's first drink and counted up by
        /// CustomerGotDrinkNowHowManyHasHeHad.
        /// </summary>
        private List<CustomerDrinkCount> mCustomerDrinkCount = new List<CustomerDrinkCount>();

        /// <summary>
        /// Held in ticks; both constructors start it at zero, and callers set it through the
        /// property.
        /// </summary>
        private long mTimeLastServedDrinksInTicks;
        public long TimeLastServedDrinksInTicks
        {
            get { return mTimeLastServedDrinksInTicks; }
            set { mTimeLastServedDrinksInTicks = value; }
        }

        /// <summary>
        /// Stored for callers to read back; this class never sends it itself.
        /// </summary>
        private EventTypeId mEventTypeToThrow;
        public EventTypeId EventTypeToThrow
        {
            get { return mEventTypeToThrow; }
            set { mEventTypeToThrow = value; }
        }

        /// <summary>
        /// Parameterless constructor used when the role is created without data, for example when
        /// it is loaded.
        /// </summary>
        public Proprietor()
        {
            mTimeLastServedDrinksInTicks = 0;
        }

        /// <summary>
        /// Normal creation path; the base Role keeps the description and the role giver.
        /// </summary>
        public Proprietor(RoleData data, SimDescription s, IRoleGiver roleGiver)
            : base(data, s, roleGiver)
        {
            mTimeLastServedDrinksInTicks = 0;
        }

        /// <summary>
        /// True only when the Sim is instantiated and the first show controller on the lot the Sim
        /// is standing on names this Sim as its owner, which StartRole sets.
        /// </summary>
        public bool HasArrivedAtTargetLot()
        {
            if (mSim.CreatedSim != null)
            {
                // Only index 0 is checked, so a second controller on the same lot is never
                // consulted.
                IShowController[] showController = mSim.CreatedSim.LotCurrent.GetObjects<IShowController>();

                if (showController.Length > 0)
                {
                    return (showController[0].OwnerProprietor == mSim.CreatedSim);
                }
            }

            return (false);
        }

        /// <summary>
        /// Records one more drink for the customer and returns the new total; the first call for a
        /// Sim adds an entry and returns 1, and a third call returns 3.
        /// </summary>
        public int CustomerGotDrinkNowHowManyHasHeHad(Sim customer)
        {
            for (int i = 0; i < mCustomerDrinkCount.Count; i++)
            {
                if (mCustomerDrinkCount[i].mSim == customer)
                {
                    mCustomerDrinkCount[i].mDrinkCount++;
                    return (mCustomerDrinkCount[i].mDrinkCount);
                }
            }

            // No entry was found, so this is the Sim's first drink.
            mCustomerDrinkCount.Add(new CustomerDrinkCount(customer, 1));
            return (1);
        }

        /// <summary>
        /// Delivery filter that skips the active household and the Proprietor.
        /// </summary>
        bool ValidSimForDelivery(Sim sim)
        {
            if ((sim.Household == Household.ActiveHousehold) || (sim == SimInRole))
            {
                return (false);
            }

            return (true);
        }

        /// <summary>
        /// Looser filter that keeps the active household and skips only the Proprietor.
        /// </summary>
        bool ValidSimForDeliveryIncludingHousehold(Sim sim)
        {
            if (sim == SimInRole)
            {
                return (false);
            }
            return (true);
        }

        /// <summary>
        /// Gathers the Sims on the Proprietor's current lot that pass the chosen filter; SimInRole
        /// must be instantiated since its LotCurrent is read.
        /// </summary>
        public List<Sim> GetDefaultSimsForDelivery(bool includeHousehold)
        {
            List<Sim> sims = new List<Sim>();


            if (includeHousehold)
            {
                sims.AddRange(SimInRole.LotCurrent.GetSims(ValidSimForDeliveryIncludingHousehold));
            }
            else
            {
                sims.AddRange(SimInRole.LotCurrent.GetSims(ValidSimForDelivery));
            }

            return (sims);
        }

        /// <summary>
        /// Replaces the whole delivery queue with everyone on the lot, each entry recording who
        /// pays for the drink.
        /// </summary>
        public void SetDefaultCustomerList(bool includeHousehold, Sim drinksBoughtBy)
        {
            List<Sim> sims = GetDefaultSimsForDelivery(includeHousehold);

            // Any earlier entries are dropped without cancelling their interactions, unlike
            // ClearCustomerList.
            Customers.Clear();

            foreach (Sim sim in sims)
            {
                Customers.Add(new CustomerList(sim, drinksBoughtBy));
            }
        }

        /// <summary>
        /// Empties the queue from the front, first cancelling the given interaction on each
        /// customer when one is supplied.
        /// </summary>
        public void ClearCustomerList(InteractionDefinition interactionToRemove)
        {
            // The count is taken before the loop because each pass removes index 0 and shrinks the
            // list; with 3 entries the loop runs 3 times.
            int numCustomers = Customers.Count;

            for (int i = 0; i < numCustomers; i++)
            {
                if (interactionToRemove != null)
                {
                    if (Customers[0].mCustomer != null)
                    {
                        if (Customers[0].mCustomer.InteractionQueue != null)
                        {
                            Customers[0].mCustomer.InteractionQueue.CancelInteractionByType(interactionToRemove);
                        }
                    }
                }

                Customers.RemoveAt(0);
            }
        }

        /// <summary>
        /// Limit used for the customer who received the last drink.
        /// </summary>
        static int sMaxNumberTriesToDeliverDrink = 3;

        public List<CustomerList> Customers
        {
            get { return (mCustomers); }
            set { mCustomers = value; }
        }

        /// <summary>
        /// Walks the queue in order and returns the first customer that can be served now, or null.
        /// Null entries, Sims no longer in the world and Sims that ran out of tries are pruned on
        /// the way, and the entry passed as canNotBeUsed is skipped unless it is the only one.
        /// </summary>
        public CustomerList GetNextCustomer(CustomerList canNotBeUsed, InteractionDefinition interactionToRemove)
        {
            // Removals are collected and applied after the loop because changing a List<T> inside
            // a foreach over it throws.
            List<CustomerList> removeFromList = new List<CustomerList>();

            CustomerList customerList = null;

            // Each skipped entry goes on to the next one; the first entry selected ends the loop.
            foreach (CustomerList customer in Customers)
            {
                // Should never happen but if it did just remove it and go to the next sim
                if (customer.mCustomer == null)
                {
                    removeFromList.Add(customer);
                    continue;
                }

                // Don't service sims that are no longer in the world
                if (customer.mCustomer.SimDescription.CreatedSim == null)
                {
                    removeFromList.Add(customer);
                    continue;
                }
                // Don't give the last drink to the same customer
                else if ((customer == canNotBeUsed) &&
                        (Customers.Count != 1))
                {
                    // Each skip of the last-served customer costs that customer a try; on the
                    // third skip their interaction is cancelled and they are dropped.
                    customer.mTimesTried++;
                    if (customer.mTimesTried >= sMaxNumberTriesToDeliverDrink)
                    {
                        customer.mCustomer.InteractionQueue.CancelInteractionByType(interactionToRemove);
                        removeFromList.Add(customer);
                    }
                    continue;
                }
                else if (customer.mReadyToBeServed == true)
                {
                    // A customer who has said they are ready is taken at once, whatever the try
                    // count.
                    customerList = customer;
                }
                else if (customer.mTimesTried >= 3)
                {
                    // A customer who is not ready and already has 3 tries is dropped, and the
                    // queued interaction is cancelled.
                    customer.mCustomer.InteractionQueue.CancelInteractionByType(interactionToRemove);
                    removeFromList.Add(customer);
                    continue;
                }
                else
                {
                    // Otherwise the first entry still under the limit is used even though it has
                    // not been marked ready.
                    customerList = customer;
                }

                // Don't look at any more sims in the list
                break;
            }

            // Deferred removals happen here; the entry returned was never added to this list.
            foreach (CustomerList remove in removeFromList)
            {
                Customers.Remove(remove);
            }

            return (customerList);
        }

        /// <summary>
        /// Removes one entry by reference; returning straight after Remove means the foreach never
        /// advances over the changed list.
        /// </summary>
        public void RemoveCustomer(CustomerList customer)
        {
            foreach (CustomerList c in Customers)
            {
                if (c == customer)
                {
                    // Matching is by reference, so an equal-looking but different CustomerList is
                    // left in place.
                    Customers.Remove(c);
                    return;
                }
            }
        }

        /// <summary>
        /// Marks the first queue entry for this Sim as ready, which makes GetNextCustomer prefer
        /// it; returns false if the Sim is not queued.
        /// </summary>
        public bool SetCustomerReadyToBeServed(Sim sim)
        {
            foreach (CustomerList c in Customers)
            {
                if (c.mCustomer == sim)
                {
                    c.mReadyToBeServed = true;
                    return (true);
                }
            }

            return(false);
        }

        /// <summary>
        /// Linear scan; true as soon as any entry's customer is this Sim.
        /// </summary>
        public bool IsSimInCustomerList(Sim sim)
        {
            foreach (CustomerList c in Customers)
            {
                if (c.mCustomer == sim)
                {
                    return (true);
                }
            }
            return (false);
        }

        public override bool TestForUserDirectedOnly()
        {
            return (false);
        }

        /// <summary>
        /// Always true, so story progression treats this Sim as protected.
        /// </summary>
        public override bool IsStoryProgressionProtected
        {
            get { return (true); }
        }

        public override string CareerTitleKey
        {
            get { return ("Gameplay/Roles/RoleProprietor:ProprietorCareerTitle"); }
        }

        /// <summary>
        /// Runs on each simulation update; while the role is active and the Sim is off the role
        /// giver's lot, the role-starting interaction is pushed again.
        /// </summary>
        public override void SimulateRole(float minPassed)
        {
            if (IsActive)
            {
                Sim sim = mSim.CreatedSim;

                // Send the proprietor back to the venue if they are somewhere else
                if ((sim != null) && (RoleGivingObject != null) &&
                    (sim.LotCurrent != ((IGameObject)RoleGivingObject).LotCurrent))
                {
                    // Pushed on every update while the Sim is elsewhere, not just once.
                    RoleGivingObject.PushRoleStartingInteraction(sim);
                }
            }
        }

        /// <summary>
        /// Tears the role down in a fixed order: the lot forgets its proprietor, the base role
        /// ends, and only if the role had been active the Sim's ties to the venue are undone.
        /// </summary>
        protected override void EndRole()
        {
            // Read before base.EndRole so the cleanup below still knows the role had been running.
            bool wasActive = IsActive;

            // Cleared whether or not the role was active, so the lot never keeps pointing at a
            // departed Proprietor.
            if (((IGameObject)mRoleGivingObject).LotCurrent != null)
            {
                ((IGameObject)mRoleGivingObject).LotCurrent.mProprietor = null;
            }

            base.EndRole();

            Sim sim = mSim.CreatedSim;

            // Nothing more happens for a role that never started or for a Sim that is not
            // instantiated.
            if (wasActive && (sim != null))
            {
                IShowController showController = RoleGivingObject as IShowController;

                RoleGivingObject.RemoveRoleGivingInteraction(sim);
                showController.OwnerProprietor = null;

                // Interactions are cancelled before the Sim is sent home so the go-home request is
                // not stuck behind queued venue work.
                sim.InteractionQueue.CancelAllInteractions();
                Sim.MakeSimGoHome(sim, false);

                ClearSimFestData();
                ClearProprietorMapTag();
            }
        }

        /// <summary>
        /// Starts the role: refreshes the outfit when the venue type changed, binds the Sim to the
        /// show controller and lot, makes sure the Sim has the Flirty and Friendly traits, gives
        /// the book and adds map tags.
        /// </summary>
        protected override void StartRole()
        {
            // The outfit is invalidated before base.StartRole so that anything the base class does
            // with the outfit works on the refreshed one.
            if ((RoleGivingObject != null) &&
                (((IGameObject)RoleGivingObject).LotCurrent != null) &&
                (((IGameObject)RoleGivingObject).LotCurrent.GetMetaAutonomyType != mOutfitVenueType))
            {
                InvalidateOutfit();
            }

            // The binding below only happens for an instantiated Sim.
            base.StartRole();

            if (mSim.CreatedSim != null)
            {
                // Owning the show controller is what HasArrivedAtTargetLot checks.
                IShowController showController = RoleGivingObject as IShowController;
                showController.OwnerProprietor = mSim.CreatedSim;

                mRoleGivingObject.AddRoleGivingInteraction(mSim.CreatedSim);
                ((IGameObject)mRoleGivingObject).LotCurrent.mProprietor = mSim.CreatedSim;

                // Proprietors are always flirty and friendly, the rest of their traits are random
                TraitManager traitManager = mSim.CreatedSim.TraitManager;

                // Traits are rebuilt only when either required trait is missing; a Sim that
                // already has both keeps all current traits.
                if (!traitManager.HasElement(TraitNames.Flirty) || !traitManager.HasElement(TraitNames.Friendly))
                {
                    // All traits are wiped so the rebuilt set fits within the age limit.
                    traitManager.RemoveAllElements();
                    traitManager.AddElement(TraitNames.Flirty);
                    traitManager.AddElement(TraitNames.Friendly);

                    // Candidate pool for the remaining trait slots.
                    List<Trait> validTraits = AgingManager.GetValidTraits(mSim, false, false, true);
                    // Two slots are already taken by Flirty and Friendly; with 5 slots for the
                    // age, 3 random draws follow.
                    int numTraitsToAdd = traitManager.NumTraitsForAge() - 2;

                    for (int i = 0; i < numTraitsToAdd; i++)
                    {
                        if (validTraits.Count > 0)
                        {
                            Trait trait = RandomUtil.GetRandomObjectFromList(validTraits);

                            // Drawing Flirty or Friendly again still uses up that slot, so the Sim
                            // can end up with fewer traits than the age allows.
                            if ((trait.Guid != TraitNames.Friendly) && (trait.Guid != TraitNames.Flirty))
                            {
                                traitManager.AddElement(trait.Guid);
                            }

                            // Each drawn trait leaves the pool, so no trait is drawn twice and an
                            // empty pool just skips the rest of the draws.
                            validTraits.Remove(trait);
                        }
                    }
                }

                // The book is looked up by the title constant sProprietorBook.
                Book book = BookGeneralData.GetBookGeneralByTitle(sProprietorBook);
                Inventory inventory = mSim.CreatedSim.Inventory;

                // If the inventory will not take the book, it is destroyed rather than left
                // behind.
                if ((inventory != null) && !inventory.TryToAdd(book))
                {
                    book.Destroy();
                }

                // Done last, once the Sim is bound to the venue, so the tag points at the active
                // Proprietor.
                AddProprietorMapTag();
            }
        }

        /// <summary>
        /// One queue entry for a drink delivery, persisted with the role.
        /// </summary>
        [Persistable]
        public class CustomerList
        {
            public Sim mCustomer;
            public Sim mDrinkBoughtForBy;
            public int mTimesTried;
            /// <summary>
            /// Set by SetCustomerReadyToBeServed; GetNextCustomer takes a ready entry even when its
            /// try count has reached the limit.
            /// </summary>
            public bool mReadyToBeServed;

            public CustomerList() { }

            public CustomerList(Sim customer, Sim drinkBoughtForBy)
            {
                mCustomer = customer;
                mDrinkBoughtForBy = drinkBoughtForBy;
                mTimesTried = 0;
                mReadyToBeServed = false;
            }
        }

        #region SimFest

        [Tunable]   [TunableComment("Range:  0+  Description:  The maximum time, in Sim hours, that a SimFest performer can perform")]
        public static float kMaxPerformanceTimeInHours = 2;

        [Tunable]   [TunableComment("Range:  0+  Description:  The number of hours before closing time to start the SimFest Award Ceremony")]
        public static float kAwardCeremonyHoursBeforeClose = 1;

        /// <summary>
        /// Sentinel for "no hour set", checked by ProprietorData.HasHours and used as the default
        /// hours in SimFestScheduleData.
        /// </summary>
        private const float kHourInvalid = -1;
        /// <summary>
        /// Book title handed to BookGeneralData.GetBookGeneralByTitle in StartRole.
        /// </summary>
        private const string sProprietorBook = "HowToServeAndNotBeServed";

        /// <summary>
        /// Static per-venue-type settings filled by ParseData and read only through
        /// TryGetProprietorData.
        /// </summary>
        private static Dictionary<Lot.MetaAutonomyType, ProprietorData> sProprietorData = new Dictionary<Lot.MetaAutonomyType, ProprietorData>();

        /// <summary>
        /// Read-only settings for one venue type: uniform, opening hours and SimFest days, audience
        /// and rewards.
        /// </summary>
        [Persistable]
        public class ProprietorData
        {
            private string mProprietorUniformName;
            private Sims3.SimIFace.ProductVersion mUniformProductVersion;

            private float mHourOpen;
            private float mHourClose;

            private DaysOfTheWeek mSimFestDays;

            private int mSimFestAudienceSize;

            private string mSimFestTrophyMaterial;

            private int mSimFestWinnerCareerXP;           
            private int mSimFestWinnerMoney;

            public string ProprietorUniformName { get { return (mProprietorUniformName); } }
            public Sims3.SimIFace.ProductVersion UniformProductVersion { get { return (mUniformProductVersion); } }
            public float HourOpen { get { return (mHourOpen); } }
            public float HourClose { get { return (mHourClose); } }
            public DaysOfTheWeek SimFestDays { get { return (mSimFestDays); } }
            public int SimFestAudienceSize { get { return (mSimFestAudienceSize); } }
            public string SimFestTrophyMaterial { get { return (mSimFestTrophyMaterial); } }
            public int SimFestWinnerCareerXP { get { return (mSimFestWinnerCareerXP); } }
            public int SimFestWinnerMoney { get { return (mSimFestWinnerMoney); } }

            public ProprietorData() { }

            /// <summary>
            /// Builds an entry from one row of the ProprietorData table.
            /// </summary>
            public ProprietorData(XmlDbRow data)
            {
                mProprietorUniformName = data.GetString("ProprietorUniform");
                // When the row has no usable value, the uniform falls back to the base game
                // product version.
                mUniformProductVersion = data.GetEnum<Sims3.SimIFace.ProductVersion>("UniformProductVersion", ProductVersion.BaseGame);
                
                mHourOpen = data.GetFloat("HourOpen");
                mHourClose = data.GetFloat("HourClose");

                // Converts the day list text into DaysOfTheWeek bit flags, so several days can be
                // set at once.
                mSimFestDays = ParserFunctions.ParseDayListToEnum(data.GetString("SimFestDays"));

                mSimFestAudienceSize = data.GetInt("SimFestAudienceSize");

                mSimFestTrophyMaterial = data.GetString("SimFestTrophyMaterial");

                mSimFestWinnerCareerXP = data.GetInt("SimFestWinnerXP");
                mSimFestWinnerMoney = data.GetInt("SimFestWinnerMoney");
            }

            /// <summary>
            /// Copy that keeps everything but the hours; TryGetProprietorData uses it so the shared
            /// table entry is never changed.
            /// </summary>
            public ProprietorData(ProprietorData data, float newHourOpen, float newHourClose)
            {
                mProprietorUniformName  = data.mProprietorUniformName;
                mUniformProductVersion  = data.mUniformProductVersion;
                mHourOpen               = newHourOpen;
                mHourClose              = newHourClose;
                mSimFestDays            = data.mSimFestDays;
                mSimFestAudienceSize    = data.mSimFestAudienceSize;
                mSimFestTrophyMaterial  = data.mSimFestTrophyMaterial;
                mSimFestWinnerCareerXP  = data.mSimFestWinnerCareerXP;
                mSimFestWinnerMoney     = data.mSimFestWinnerMoney;
            }

            /// <summary>
            /// False if either hour is still the -1 sentinel; schedule queries skip venues without
            /// hours.
            /// </summary>
            public bool HasHours()
            {
                return (mHourOpen != kHourInvalid) && (mHourClose != kHourInvalid);
            }
        }

        public void ClearSimFestData()
        {
            mSimFestData.Clear();
        }

        // If a SimFest is this late (in hours) it is not possible
        public bool IsThereEnoughTimeForASimFest(float venueClosingTime)
        {
            // With the default tunables, 4 hours before closing leaves 4 - 2 - 1 = 1, which is
            // enough, while 3 hours leaves 0, which is not.
            float hoursLeft = SimClock.HoursUntil(venueClosingTime);

            hoursLeft -= kMaxPerformanceTimeInHours;                
            hoursLeft -= kAwardCeremonyHoursBeforeClose;

            if (hoursLeft <= 0)
            {
                return (false);
            }
            
            return (true);
        }

        /// <summary>
        /// Resets the SimFest state and sets all its time marks from the closing time. With the
        /// default tunables and an end time E: new contestants stop at E - (2 × 1.25 + 1) = E -
        /// 3.5h, new duels stop at E - 6h, and the award ceremony starts at E - 1h.
        /// </summary>
        public void InitSimFest(float venueClosingTime)
        {
            float hoursLeft = SimClock.HoursUntil(venueClosingTime);

            // Clearing first drops the contestants, duels and winner of any earlier SimFest.
            mSimFestData.Clear();

            mSimFestData.mInSimFest = true;
            // Turns "hours until closing" into an absolute end time.
            mSimFestData.mSimFestEndDateAndTime = SimClock.Add(SimClock.CurrentTime(), TimeUnit.Hours, hoursLeft);
            // The cutoff leaves room for one performance with a 25% margin, plus the ceremony.
            mSimFestData.mEndTimeToAcceptNewContestants = SimClock.Subtract(mSimFestData.mSimFestEndDateAndTime, TimeUnit.Hours, (kMaxPerformanceTimeInHours * 1.25f) + kAwardCeremonyHoursBeforeClose);
            // A duel needs two performances, so its cutoff sits one more padded performance before
            // the contestant cutoff.
            mSimFestData.mEndTimeToAcceptNewDuel = SimClock.Subtract(mSimFestData.mEndTimeToAcceptNewContestants, TimeUnit.Hours, (kMaxPerformanceTimeInHours * 1.25f));
            // The ceremony is placed relative to the end time, not to the contestant cutoff.
            mSimFestData.mAwardCeremonyTime = SimClock.Subtract(mSimFestData.mSimFestEndDateAndTime, TimeUnit.Hours, kAwardCeremonyHoursBeforeClose);
        }

        /// <summary>
        /// Set by InitSimFest and reset by ClearSimFestData.
        /// </summary>
        public bool IsInSimFest()
        {
            return (mSimFestData.mInSimFest);
        }

        public DateAndTime GetSimFestEndTime()
        {
            return (mSimFestData.mSimFestEndDateAndTime);
        }

        /// <summary>
        /// After ClearSimFestData this cutoff holds DateAndTime.Invalid, so the answer depends on
        /// how that compares with the current time.
        /// </summary>
        public bool IsThereTimeToStillAcceptNewContestants()
        {
            return (SimClock.CurrentTime() < mSimFestData.mEndTimeToAcceptNewContestants);
        }

        public bool IsThereTimeToStillAcceptNewDuel()
        {
            return (SimClock.CurrentTime() < mSimFestData.mEndTimeToAcceptNewDuel);
        }

        public bool IsItAwardCeremonyTime()
        {
            return (SimClock.CurrentTime() >= mSimFestData.mAwardCeremonyTime);
        }

        /// <summary>
        /// All state for one SimFest run, persisted with the role; Clear returns every field to its
        /// empty value.
        /// </summary>
        [Persistable]
        class SimFestData
        {
            // Contestants
            public bool                         mInSimFest;
            /// <summary>
            /// Contestants who have finished, with their results; this list is the input to every
            /// winner calculation.
            /// </summary>
            public List<SimFestContestant>      mFinishedContestants    = new List<SimFestContestant>();
            /// <summary>
            /// NPC and player queues are filled by AddUpcomingContestant, and the duel queue only
            /// by AddPerformanceDuelToSimFest.
            /// </summary>
            public List<Sim>                    mUpcomingNPCContestants = new List<Sim>();
            public List<Sim>                    mUpcomingPlayerContestants = new List<Sim>();
            public List<Sim>                    mUpcomingDuelingContestants = new List<Sim>();
            /// <summary>
            /// The Sim performing now, with the time they started, which IsCurrentContestantsTimeUp
            /// measures from.
            /// </summary>
            public Sim                          mCurrentContestant;
            public DateAndTime                  mCurrentContestantStartTime;

            // Performance Duels
            public List<SimFestPerformanceDuel> mPerformanceDuels = new List<SimFestPerformanceDuel>();

            // Times
            public DateAndTime                  mSimFestEndDateAndTime;
            public DateAndTime                  mEndTimeToAcceptNewContestants;
            public DateAndTime                  mEndTimeToAcceptNewDuel;
            public DateAndTime                  mAwardCeremonyTime;

            // Winner
            public Sim mWinner;
            
            /// <summary>
            /// Lists are cleared in place rather than replaced, so the same list objects stay in
            /// use.
            /// </summary>
            public void Clear()
            {
                mInSimFest = false;

                mFinishedContestants.Clear();
                mUpcomingNPCContestants.Clear();
                mUpcomingPlayerContestants.Clear();
                mUpcomingDuelingContestants.Clear();
                mCurrentContestant = null;
                // Invalid makes IsCurrentContestantsTimeUp report true on its next check.
                mCurrentContestantStartTime = DateAndTime.Invalid;

                mPerformanceDuels.Clear();

                mSimFestEndDateAndTime = DateAndTime.Invalid;
                mEndTimeToAcceptNewContestants = DateAndTime.Invalid;
                mEndTimeToAcceptNewDuel = DateAndTime.Invalid;
                mAwardCeremonyTime = DateAndTime.Invalid;

                mWinner = null;
            }
        }

        /// <summary>
        /// Where and when a SimFest can run; the hours start as the -1 sentinel when built with the
        /// empty constructor.
        /// </summary>
        [Persistable]
        public class SimFestScheduleData
        {
            public Lot mLot;

            public DaysOfTheWeek mSimFestDays;

            public float mHourOpen = kHourInvalid;
            public float mHourClose = kHourInvalid;

            public SimFestScheduleData() { }
            
            public SimFestScheduleData(Lot lot, DaysOfTheWeek days, float hourOpen, float hourClose)
            {
                mLot = lot;
                mSimFestDays = days;
                mHourOpen = hourOpen;
                mHourClose = hourClose;
            }
        }

        /// <summary>
        /// Created with the role, so the SimFest queries work even before InitSimFest is called.
        /// </summary>
        private SimFestData mSimFestData = new SimFestData();

        /// <summary>
        /// Scans the finished contestants only; queued or performing Sims do not count.
        /// </summary>
        public bool DidSimAlreadyCompete(Sim sim)
        {
            foreach (SimFestContestant contestant in mSimFestData.mFinishedContestants)
            {
                if (contestant.mSim == sim)
                {
                    return (true);
                }
            }

            return (false);
        }

        /// <summary>
        /// True if any of the three queues still holds a Sim.
        /// </summary>
        public bool DoWeHaveUpcomingContestants()
        {
            return ((mSimFestData.mUpcomingNPCContestants.Count > 0) ||
                    (mSimFestData.mUpcomingPlayerContestants.Count > 0) ||
                    (mSimFestData.mUpcomingDuelingContestants.Count > 0));
        }

        /// <summary>
        /// Checks all three queues, including the duel queue.
        /// </summary>
        public bool IsSimAlreadyAnUpcomingContestant(Sim sim)
        {
            return ((mSimFestData.mUpcomingNPCContestants.Contains(sim)) ||
                    (mSimFestData.mUpcomingPlayerContestants.Contains(sim)) ||
                    (mSimFestData.mUpcomingDuelingContestants.Contains(sim)));
        }

        public bool IsSimCurrentPerformer(Sim sim)
        {
            return (sim == mSimFestData.mCurrentContestant);
        }

        /// <summary>
        /// Queues a Sim into the NPC or player queue depending on IsNPC; returns false if the Sim
        /// is performing now or is already in that queue. The duel queue is not checked, so a
        /// dueling Sim can also be queued here.
        /// </summary>
        public bool AddUpcomingContestant(Sim contestant)
        {
            // Don't add the current contestant as another future contestant
            if (contestant == mSimFestData.mCurrentContestant)
            {
                return (false);
            }

            // NPC status picks the queue, so one Sim only ever lands in one of these two queues.
            if (contestant.IsNPC == true)
            {
                if (!mSimFestData.mUpcomingNPCContestants.Contains(contestant)) // NPCs can not be in both lists
                {
                    mSimFestData.mUpcomingNPCContestants.Add(contestant);
                    return (true);
                }
            }
            else
            {
                if (!mSimFestData.mUpcomingPlayerContestants.Contains(contestant)) // Players can be in both lists
                {
                    mSimFestData.mUpcomingPlayerContestants.Add(contestant);
                    return (true);
                }
            }

            return (false);
        }

        /// <summary>
        /// Takes the next performer and makes them current: duelers first, then player Sims, then
        /// NPCs, each queue first-in first-out.
        /// </summary>
        public Sim GetNextContestantAndRemoveFromList()
        {
            // First go through the duleing contestants
            if (mSimFestData.mUpcomingDuelingContestants.Count > 0)
            {
                // Challenger and challengee were appended as a pair, so they come off one after
                // the other, challenger first.
                Sim contestant = mSimFestData.mUpcomingDuelingContestants[0];
                mSimFestData.mUpcomingDuelingContestants.Remove(contestant);

                mSimFestData.mCurrentContestant = contestant;
                mSimFestData.mCurrentContestantStartTime = SimClock.CurrentTime();

                return (contestant);
            }

            // Then the player sims
            if (mSimFestData.mUpcomingPlayerContestants.Count > 0)
            {
                Sim contestant = mSimFestData.mUpcomingPlayerContestants[0];
                mSimFestData.mUpcomingPlayerContestants.Remove(contestant);

                mSimFestData.mCurrentContestant = contestant;
                mSimFestData.mCurrentContestantStartTime = SimClock.CurrentTime();
                
                return (contestant);
            }

            // Then the NPC sims
            if (mSimFestData.mUpcomingNPCContestants.Count > 0)
            {
                Sim contestant = mSimFestData.mUpcomingNPCContestants[0];
                mSimFestData.mUpcomingNPCContestants.Remove(contestant);

                mSimFestData.mCurrentContestant = contestant;
                mSimFestData.mCurrentContestantStartTime = SimClock.CurrentTime();
                
                return (contestant);
            }

            // With every queue empty there is no current contestant, and the time-up check reports
            // true again.
            mSimFestData.mCurrentContestant = null;
            mSimFestData.mCurrentContestantStartTime = DateAndTime.Invalid;

            return (null);
        }

        public Sim GetCurrentContestant()
        {
            return (mSimFestData.mCurrentContestant);
        }

        /// <summary>
        /// True when no one is performing or the start time is unset; otherwise true only once the
        /// current performer has run for at least kMaxPerformanceTimeInHours, 2 hours by default.
        /// </summary>
        public bool IsCurrentContestantsTimeUp()
        {
            // Bail if we haven't reached the maximum elapsed time
            if ((mSimFestData.mCurrentContestant != null) && (mSimFestData.mCurrentContestantStartTime != DateAndTime.Invalid))
            {
                // Hours elapsed since the current contestant started.
                float elapsedTime = SimClock.ElapsedTime(TimeUnit.Hours, mSimFestData.mCurrentContestantStartTime);

                if (elapsedTime < kMaxPerformanceTimeInHours)
                {
                    return (false);
                }
            }

            // Otherwise we have changed contestants so return true to start a new contestant
            // or this is the very first time so start the ball rolling

            return (true);
        }

        /// <summary>
        /// One finished contestant and their performance result.
        /// </summary>
        [Persistable]
        class SimFestContestant
        {
            public Sim mSim;
            public PerformanceMeter.PerformanceResult mPeformanceResult;

            SimFestContestant() { }

            public SimFestContestant(Sim sim, PerformanceMeter.PerformanceResult peformanceResult)
            {
                mSim = sim;
                mPeformanceResult = peformanceResult;
            }

            /// <summary>
            /// Compares in reverse so a higher result value sorts first: for values 1 and 3,
            /// 3.CompareTo(1) is positive, so the contestant with 3 goes ahead.
            /// </summary>
            static public int PerformanceResultDescendingComparer(SimFestContestant contestant1, SimFestContestant contestant2)
            {
                int contestant1PerformanceResultAsInt = (int)contestant1.mPeformanceResult;
                int contestant2PerformanceResultAsInt = (int)contestant2.mPeformanceResult;

                return (contestant2PerformanceResultAsInt.CompareTo(contestant1PerformanceResultAsInt));
            }
        }

        /// <summary>
        /// A challenger and challengee pairing, kept in mSimFestData.mPerformanceDuels.
        /// </summary>
        [Persistable]
        public class SimFestPerformanceDuel
        {
            public Sim mChallenger;
            public Sim mChallengee;

            private SimFestPerformanceDuel() { }

            public SimFestPerformanceDuel(Sim challenger, Sim challengee)
            {
                mChallenger = challenger;
                mChallengee = challengee;
            }
        }
        
        /// <summary>
        /// Records a result; calling it twice for one Sim gives two entries, and lookups find the
        /// first.
        /// </summary>
        public void AddFinishedContestant(Sim contestantSim, PerformanceMeter.PerformanceResult performanceResult)
        {
            SimFestContestant contestant = new SimFestContestant(contestantSim, performanceResult);

            mSimFestData.mFinishedContestants.Add(contestant);
        }

        /// <summary>
        /// Picks the winner from the finished contestants and stores it in mWinner: null with none,
        /// the single entry with one, otherwise a random pick among those tied for the best result.
        /// </summary>
        public Sim DetermineSimFestWinner()
        {
            // The list is sorted in place, so finished contestants keep the descending order
            // afterwards.
            if (mSimFestData.mFinishedContestants.Count == 0)
            {
                mSimFestData.mWinner = null;
                return (null);
            }
            else if (mSimFestData.mFinishedContestants.Count == 1)
            {
                mSimFestData.mWinner = mSimFestData.mFinishedContestants[0].mSim;
                return (mSimFestData.mWinner);
            }

            // The person with the best performance is the winner

            mSimFestData.mFinishedContestants.Sort(SimFestContestant.PerformanceResultDescendingComparer);
            
            // After the descending sort, index 0 holds the best result.
            PerformanceMeter.PerformanceResult bestResult = mSimFestData.mFinishedContestants[0].mPeformanceResult;

            // Because the list is sorted, the tied leaders sit together at the front; with results
            // 3, 3, 1 the loop collects two Sims and stops at the 1.
            List<Sim> potentialWinners = new List<Sim>();

            foreach(SimFestContestant contestant in mSimFestData.mFinishedContestants)
            {
                // The first worse result ends the scan.
                if (contestant.mPeformanceResult != bestResult)
                {
                    break;
                }

                potentialWinners.Add(contestant.mSim);
            }

            // Random select from potential winners
            mSimFestData.mWinner = RandomUtil.GetRandomObjectFromList(potentialWinners);

            // The winner stays in mSimFestData.mWinner until the next Clear.
            return (mSimFestData.mWinner);
        }

        /// <summary>
        /// Returns the first recorded result for the Sim, or false when the Sim has not finished.
        /// </summary>
        public bool GetSimsPerformanceResult(Sim sim, out PerformanceMeter.PerformanceResult result)
        {
            foreach (SimFestContestant contestant in mSimFestData.mFinishedContestants)
            {
                if (sim == contestant.mSim)
                {
                    result = contestant.mPeformanceResult;
                    return (true);
                }
            }

            // Out parameters must be assigned, so Poor is used when nothing is found; callers
            // should trust the return value rather than this.
            result = PerformanceMeter.PerformanceResult.Poor;
            return (false);
        }

        /// <summary>
        /// Registers a duel and queues both Sims so they perform back to back, then tells the
        /// challenger they are next.
        /// </summary>
        public void AddPerformanceDuelToSimFest(Sim challenger, Sim challengee)
        {
            // Send an event to the event tracker so we can pick it up _there_ later
            EventTracker.SendEvent(EventTypeId.kChallengeToSimfest, challenger, challengee as GameObject);

            // Add the duel to the SimFest List

            SimFestPerformanceDuel duel = new SimFestPerformanceDuel(challenger, challengee);

            // Kept so DeterminePerformanceDuelWinner can find each Sim's opponent.
            mSimFestData.mPerformanceDuels.Add(duel);

            // Make different sims perform, one after the other
            mSimFestData.mUpcomingDuelingContestants.Add(challenger);
            // The challenger is queued first, so the challenger performs before the challengee.
            mSimFestData.mUpcomingDuelingContestants.Add(challengee);

            // Use the stage name for this Sim
            string stageName = challenger.Name;

            // A Sim with a performance career is announced by stage name; anyone else by their own
            // name.
            if (challenger.OccupationAsPerformanceCareer != null)
            {
                stageName = challenger.OccupationAsPerformanceCareer.StageName;
            }

            // The challenger is passed for gendered text and for name tokens.
            string text = Localization.LocalizeString(challenger.IsFemale, "Gameplay/Objects/Performance/ShowStage:SimFestYouAreNext", stageName, challenger);
            // The Proprietor is used as the notification's first object and the challenger as its
            // second.
            challenger.ShowTNSIfSelectable(text, StyledNotification.NotificationStyle.kGameMessagePositive, this.SimInRole.ObjectId, challenger.ObjectId);
        }

        /// <summary>
        /// Returns the live list, so changes made by callers affect the SimFest state.
        /// </summary>
        public List<SimFestPerformanceDuel> GetPerformanceDuels()
        {
            return (mSimFestData.mPerformanceDuels);
        }

        /// <summary>
        /// Finds the opponent of sim1 in the recorded duels and compares their finished results,
        /// with a higher result value winning. A tie is settled by a coin flip, and if only one of
        /// them has a result that one wins; with no opponent or no results it returns null.
        /// </summary>
        public Sim DeterminePerformanceDuelWinner(Sim sim1)
        {
            // Find our sim
            // Take results and determine winner
            Sim sim2 = null;

            // The scan runs through every duel without stopping, so if sim1 is in more than one
            // duel the last one decides the opponent.
            foreach (SimFestPerformanceDuel duel in mSimFestData.mPerformanceDuels)
            {
                if (duel.mChallengee == sim1)
                {
                    sim2 = duel.mChallenger;
                }
                else if (duel.mChallenger == sim1)
                {
                    sim2 = duel.mChallengee;
                }
            }

            // sim1 is not part of any duel.
            if (sim2 == null)
            {
                return (null);
            }

            PerformanceMeter.PerformanceResult sim1Result;
            PerformanceMeter.PerformanceResult sim2Result;

            bool haveSim1PerformanceResult = GetSimsPerformanceResult(sim1, out sim1Result);
            bool haveSim2PerformanceResult = GetSimsPerformanceResult(sim2, out sim2Result);

            // Enum values compare by their underlying numbers, the same order the winner sort
            // uses.
            if (haveSim1PerformanceResult && haveSim2PerformanceResult)
            {
                // For example, with results of value 3 and 1, sim1 wins.
                if (sim1Result > sim2Result)
                {
                    return (sim1);
                }
                else if (sim1Result < sim2Result)
                {
                    return (sim2);
                }
                else if (RandomUtil.CoinFlip() == true)
                {
                    return (sim1);
                }
                else
                {
                    return (sim2);
                }
            }
            else if (haveSim1PerformanceResult && !haveSim2PerformanceResult)
            {
                // Only sim1 has a result.
                return (sim1);
            }
            else if (!haveSim1PerformanceResult && haveSim2PerformanceResult)
            {
                return (sim2);
            }

            // Neither Sim has finished performing.
            return (null);
        }

        /// <summary>
        /// Looks up the settings for the lot's venue type. Festival lots use the BigPark entry, and
        /// when the lot reports its own hours, a copy with those hours is returned instead.
        /// </summary>
        public static bool TryGetProprietorData(Lot lot, out ProprietorData data)
        {
            // The venue type is the table key.
            Lot.MetaAutonomyType venueType = lot.GetMetaAutonomyType;
            bool bLocationIsFestivalDomain = venueType == Lot.MetaAutonomyType.FestivalLot;

            if (bLocationIsFestivalDomain)
            {
                // Festival lots have no entry of their own in the table.
                venueType = Lot.MetaAutonomyType.BigPark;
            }

            // With no match, data comes back null and the result is false.
            bool result = sProprietorData.TryGetValue(venueType, out data);

            if (result)
            {
                if (bLocationIsFestivalDomain)
                {
                    float hourOpen = 0;
                    float hourClose = 0;

                    // If the lot reports no hours, the BigPark entry is returned unchanged.
                    if (lot.GetHoursOfOperation(ref hourOpen, ref hourClose))
                    {
                        // A copy is made so the shared table entry keeps its own hours.
                        data = new ProprietorData(data, hourOpen, hourClose);
                    }
                }
            }

            // True whenever the venue type has an entry, whether or not the hours were replaced.
            return (result);
        }

        /// <summary>
        /// Lists each show controller's lot whose venue settings allow a SimFest on any of the
        /// given days and have valid hours. The days argument is a mask, so several days can be
        /// passed at once.
        /// </summary>
        public static List<SimFestScheduleData> GetListOfAllPossibleSimFestsOnAGivenDayOfWeek(DaysOfTheWeek dayOfWeek)
        {
            List<SimFestScheduleData> simFestLotsScheduleData = new List<SimFestScheduleData>();

            ProprietorData proprietorData;

            // Show controllers found by Queries.GetObjects decide which lots are considered.
            foreach (IShowController showController in Queries.GetObjects<IShowController>())
            {
                if ((showController.LotCurrent != null) && 
                    (TryGetProprietorData(showController.LotCurrent, out proprietorData)))
                {
                    // Bit flags - work out if the venues SimFest day matches the OR mask of passed in Days Enums
                    if (((proprietorData.SimFestDays & dayOfWeek) != 0) && proprietorData.HasHours())
                    {
                        // The entry carries all the venue's SimFest days, not just the ones that
                        // matched.
                        SimFestScheduleData simFestScheduleData = new SimFestScheduleData(showController.LotCurrent, proprietorData.SimFestDays, proprietorData.HourOpen, proprietorData.HourClose);

                        simFestLotsScheduleData.Add(simFestScheduleData);
                    }
                }
            }

            return (simFestLotsScheduleData);
        }

        /// <summary>
        /// Builds the schedule for one lot from the days SimFestManager has assigned to it; returns
        /// null if no day is assigned, the lot has no venue settings, or its settings allow no
        /// SimFest days.
        /// </summary>
        public static SimFestScheduleData GetSimFestsScheduledAtLot(Lot lot)
        {
            SimFestScheduleData schedule = null;

            DaysOfTheWeek days = DaysOfTheWeek.None;

            // Days are indexed 0 to 6, and each index is turned into its flag with
            // SimClock.IntToDay.
            for (int day = 0; day < 7; day++)
            {
                // The lot of that day's SimFest, compared by LotId.
                ulong lotId = SimFestManager.GetLotOfSimFestForDay(day);

                if (lotId == lot.LotId)
                {
                    DaysOfTheWeek dayOfWeek = SimClock.IntToDay(day);
                    days |= dayOfWeek;
                }
            }

            // The schedule's days are the days actually assigned, while the hours come from the
            // venue settings.
            if ((days != DaysOfTheWeek.None))
            {
                ProprietorData proprietorData;
                
                // The assigned days must still be allowed by the venue settings before a schedule
                // is returned.
                if (TryGetProprietorData(lot, out proprietorData))
                {
                    if (proprietorData.SimFestDays != DaysOfTheWeek.None)
                    {
                        schedule = new SimFestScheduleData(lot, days, proprietorData.HourOpen, proprietorData.HourClose);
                    }
                }
            }

            return (schedule);
        }

        /// <summary>
        /// Groups the SimFests for the coming days into one entry per lot, merging each lot's days
        /// into a single flag set.
        /// </summary>
        public static List<SimFestScheduleData> GetAllScheduledSimFests()
        {
            List<SimFestScheduleData> simFestScheduleDataList = new List<SimFestScheduleData>();

            for (int day = 0; day < 7; day++)
            {
                // A lot id of 0 is treated as no SimFest on that day.
                ulong lotId = SimFestManager.GetLotOfSimFestForDay(day);

                // The lot is first matched against entries already built, so a lot holding
                // SimFests on days 1 and 3 yields one entry with both flags.
                if(lotId != 0)
                {
                bool foundLot = false;
                
                    foreach (SimFestScheduleData simFestScheduleData in simFestScheduleDataList)
                    {
                        if (simFestScheduleData.mLot.LotId == lotId)
                        {
                            foundLot = true;
                            // An existing entry gets the new day added to its flags.
                            simFestScheduleData.mSimFestDays |= SimClock.IntToDay(day);
                            break;
                        }
                    }

                    // A new entry starts with only this day; later days are added by the merge
                    // above.
                    if (!foundLot)
                    {
                        Lot lot = LotManager.GetLot(lotId);

                        if (lot != null)
                        {
                            if (TryGetProprietorData(lot, out ProprietorData proprietorData))
                            {
                                // Lots whose settings allow no SimFest days or lack hours are left
                                // out, and they are checked again on every later day they appear.
                                if ((proprietorData.SimFestDays != DaysOfTheWeek.None) && proprietorData.HasHours())
                                {
                                    // Bit flags
                                    DaysOfTheWeek dayOfWeek = SimClock.IntToDay(day);

                                    SimFestScheduleData simFestScheduleData = new SimFestScheduleData(lot, dayOfWeek, proprietorData.HourOpen, proprietorData.HourClose);

                                    simFestScheduleDataList.Add(simFestScheduleData);
                                }
                            }
                        }
                    }
                }
            }

            return (simFestScheduleDataList);
        }
    

        // A gig today needs a show controller on the lot that is not running a SimFest
        public static bool CanScheduleGig(JobCreationSpec jobSpec)
        {
            // Only gigs starting today are checked; gigs on any other day are allowed without
            // looking at the lot.
            if (jobSpec.mStartTime.DayOfWeek == SimClock.CurrentDayOfWeek)
            {
                // A lot without a show controller cannot host today's gig.
                IShowController[] objects = jobSpec.mLot.GetObjects<IShowController>();
                if (objects == null || objects.Length == 0)
                {
                    return false;
                }

                // Any controller on the lot running a SimFest blocks the gig.
                foreach (IShowController show in objects)
                {
                    if (show.InSimFest) return false;
                }
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Days the venue type allows for a SimFest, or None if the lot has no venue settings.
        /// </summary>
        public static DaysOfTheWeek GetPossibleSimFestDaysOfTheWeek(Lot lot)
        {
            ProprietorData proprietorData;

            if (TryGetProprietorData(lot, out proprietorData))
            {
                return (proprietorData.SimFestDays);
            }
            return (DaysOfTheWeek.None);
        }

        /// <summary>
        /// Builds the weekly news text: one localized paragraph per scheduled lot, listing each of
        /// its SimFest days at the opening hour.
        /// </summary>
        public static string GetLocalizedSimFestWeeklyNews()
        {
            string result = string.Empty;

            List<SimFestScheduleData> upcomingSimfests = Proprietor.GetAllScheduledSimFests();

            foreach(SimFestScheduleData sfd in upcomingSimfests)
            {
                string days = string.Empty;
                // Every flag value of the enum is tried, so any day set on the entry is included.
                foreach(DaysOfTheWeek d in Enum.GetValues(typeof(DaysOfTheWeek)))
                {
                    // All is a combined mask and would match any entry, so it is skipped to avoid
                    // listing a day twice.
                    if(d != DaysOfTheWeek.All)
                    {
                        if((sfd.mSimFestDays & d) != 0)
                        {
                            // Days after the first are joined with ", ".
                            days += days != string.Empty ? ", " : string.Empty;
                            // The time is built from the day's index in ticks plus the opening
                            // hour in ticks; only its string form is used.
                            DateAndTime timeForSimFest = new DateAndTime(SimClock.ConvertToTicks(SimClock.DayToInt(d), TimeUnit.Days) + SimClock.ConvertToTicks(sfd.mHourOpen, TimeUnit.Hours));
                            days += timeForSimFest.ToString();
                        }
                    }
                }

                // Lot paragraphs are separated by a blank line.
                result += result != string.Empty ? "\n\n" : string.Empty;
                // Fills the news string with the lot name and the list of days.
                result += Localization.LocalizeString("Gameplay/Objects/Performance/ShowStage:SimFestNews", sfd.mLot.Name, days);
            }

            return (result);
        }

        /// <summary>
        /// Loads the static venue settings from the "Proprietor" XML data, one row per venue type.
        /// </summary>
        public static void ParseData()
        {
            // The rows are read from this data's ProprietorData table.
            XmlDbData data = XmlDbData.ReadData("Proprietor");
            ProprietorData proprietorData = null;

            foreach (XmlDbRow row in data.Tables["ProprietorData"].Rows)
            {
                string venue = row.GetString("Venue");

                // Rows with an empty or unparsable Venue are skipped.
                if (!string.IsNullOrEmpty(venue) && ParserFunctions.TryParseEnum<Lot.MetaAutonomyType>(venue, out Lot.MetaAutonomyType venueType, Lot.MetaAutonomyType.None))
                {
                    proprietorData = new ProprietorData(row);
                    // Indexer assignment means a later row for the same venue type replaces the
                    // earlier one.
                    sProprietorData[venueType] = proprietorData;
                }
            }
        }

        /// <summary>
        /// Adds or refreshes a map tag for the Proprietor for each human member of the active
        /// household that has a map tag manager.
        /// </summary>
        public void AddProprietorMapTag()
        {
            if (Household.ActiveHousehold != null)
            {
                foreach (Sim sim in Household.ActiveHousehold.Sims)
                {
                    // Members without a tag manager and non-human members are skipped.
                    if ((sim.MapTagManager != null) && sim.IsHuman)
                    {
                        Sims3.Gameplay.MapTags.ProprietorMapTag proprietorMapTag = new Sims3.Gameplay.MapTags.ProprietorMapTag(this.mSim.CreatedSim, sim);
                        // A tag for this Proprietor already present is refreshed rather than added
                        // a second time.
                        if (sim.MapTagManager.HasTag(this.mSim.CreatedSim))
                        {
                            sim.MapTagManager.RefreshTag(proprietorMapTag);
                        }
                        else
                        {
                            sim.MapTagManager.AddTag(proprietorMapTag);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes this Proprietor's tag for the same set of household members.
        /// </summary>
        public void ClearProprietorMapTag()
        {
            if (Household.ActiveHousehold != null)
            {
                foreach (Sim sim in Household.ActiveHousehold.Sims)
                {
                    if ((sim.MapTagManager != null) && sim.IsHuman)
                    {
                        // Tags are removed by the Proprietor Sim, the same key used by HasTag when
                        // adding.
                        sim.MapTagManager.RemoveTag(this.mSim.CreatedSim);
                    }
                }
            }
        }

        /// <summary>
        /// Social interaction, offered only on a Sim whose role is Proprietor, that lists one entry
        /// per performance career.
        /// </summary>
        public sealed class AskToJoinPerformanceCareer : SocialInteractionA
        {
            /// <summary>
            /// The shared definition whose AddInteractions expands into the per-career entries.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition("Ask To Join Performance Career", "");

            public AskToJoinPerformanceCareer()
            {}

            /// <summary>
            /// Localized to the submenu path under which the career entries appear.
            /// </summary>
            const string kProprietorJoinCareerInteractionsPathKey = "Gameplay/Roles/RoleProprietor:JoinCareer";

            /// <summary>
            /// Its two-argument constructor passes the path as the interaction's menu path.
            /// </summary>
            private sealed class Definition : SocialInteractionA.Definition
            {
                public Definition()
                {}

                public Definition(string text, string path)
                    : base(text, new string[] { path }, null, false)
                { }

                /// <summary>
                /// Replaces the single entry with three career entries, all under the same
                /// localized path ending in an ellipsis.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
                {
                    // The ellipsis marks the path as a submenu in the pie menu.
                    string path = Localization.LocalizeString(kProprietorJoinCareerInteractionsPathKey) + Localization.Ellipsis;

                    // Each entry gets a new Definition with its own name, aimed at the same
                    // target.
                    results.Add(new InteractionObjectPair(new Definition("Ask To Join Singer Career", path), iop.Target));
                    results.Add(new InteractionObjectPair(new Definition("Ask To Join PerformanceArtist Career", path), iop.Target));
                    results.Add(new InteractionObjectPair(new Definition("Ask To Join Magician Career", path), iop.Target));
                }

                /// <summary>
                /// Fails when either Sim's posture blocks normal socials or the actor still has to
                /// greet the target; any other result comes from the base test.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!a.Posture.AllowsNormalSocials())
                    {
                        return (false);
                    }

                    if (!target.Posture.AllowsNormalSocials())
                    {
                        return (false);
                    }

                    if (a.NeedsToBeGreeted(target))
                    {
                        return false;
                    }

                    // Only Sims whose assigned role is a Proprietor offer this interaction.
                    if (!(target.SimDescription.AssignedRole is Proprietor))
                    {
                        return false;
                    }

                    return (base.Test(a, target, isAutonomous, ref greyedOutTooltipCallback));
                }
            }

        }
    }
}
