/*
 * Runs a school field trip for child or teen Sims, from picking the supervising adult to sending
 * them home and giving rewards. The constructor enrolls the primary students and enters
 * RouteAdultToSchool, which calls BringAdultToSchool to pick an adult and route them to the school
 * lot. When the adult arrives, OnAdultArrived adds classmates and books a one-shot school bus to
 * the rabbit hole's lot, where OnArrivedAtLot queues RabbitHoleFieldTrip for each rider. That
 * interaction's loop raises liking, triggers the bus home near the end, and calls LeaveSituation
 * until nobody is left. A static table keyed by SimDescriptionId records which reward flags each
 * Sim already holds.
 */
namespace Sims3.Gameplay.Situations {
    /// <summary>
    /// The situation is rooted on the rabbit hole's lot, while mSchoolLot is where the adult and
    /// extra students gather before the bus.
    /// </summary>
    public class FieldTripSituation : Sims3.Gameplay.Autonomy.RootSituation {
        private Sims3.Gameplay.Actors.Sim mAdult;
        private Sims3.Gameplay.Abstracts.RabbitHole mRabbitHole;
        private Sims3.Gameplay.Core.Lot mSchoolLot;
        private Sims3.SimIFace.CAS.CASAgeGenderFlags mAge;
        private float mSchoolFinishTime;
        private bool mTriggeredCarpoolHome;
        /// <summary>
        /// Drops every reward flag stored for one Sim; removing an id that has no entry goes
        /// through the dictionary's own Remove.
        /// </summary>
        public static void RemoveSimFromRewardRecipientList(ulong simDescriptionId) {
            sFieldTripRewardRecipient.Remove(simDescriptionId);
        }
        /// <summary>
        /// Adds a reward to the Sim's existing flags with a bitwise OR, creating a zero entry first
        /// so the indexer read cannot miss. Example: stored Bistro (4) plus Theater (16) gives 20,
        /// and giving Theater again leaves it at 20.
        /// </summary>
        public static void GiveSimReward(ulong simDescriptionId, FieldTripSituation.FieldTripRewardFlag reward) {
            if (!sFieldTripRewardRecipient.ContainsKey(simDescriptionId)) {
                sFieldTripRewardRecipient.Add(simDescriptionId, 0);
            }
            sFieldTripRewardRecipient[simDescriptionId] = sFieldTripRewardRecipient[simDescriptionId] | reward;
        }
        /// <summary>
        /// True only when an entry exists and shares at least one bit with the asked flag. With 20
        /// stored, asking for Theater gives 20 &amp; 16 = 16, so true; asking for Graveyard gives
        /// 20 &amp; 8 = 0, so false.
        /// </summary>
        public static bool SimHasReward(ulong simDescriptionId, FieldTripSituation.FieldTripRewardFlag reward) {
            FieldTripSituation.FieldTripRewardFlag rewards;
            return sFieldTripRewardRecipient.TryGetValue(simDescriptionId, out rewards) && (rewards & reward) != 0;
        }
        /// <summary>
        /// Prunes entries whose SimDescription can no longer be found or is neither a child nor a
        /// teen. Ids are gathered first and removed in a second loop, so the dictionary is not
        /// changed while it is being enumerated.
        /// </summary>
        public static void ValidateFieldTripRewards() {
            System.Collections.Generic.List<ulong> toRemove = new System.Collections.Generic.List<ulong>();
            foreach (System.Collections.Generic.KeyValuePair<ulong, FieldTripSituation.FieldTripRewardFlag> entry in sFieldTripRewardRecipient) {
                ulong simDescriptionId = entry.Key;
                Sims3.Gameplay.CAS.SimDescription simDescription = Sims3.Gameplay.CAS.SimDescription.Find(simDescriptionId);
                if (simDescription == null) {
                    toRemove.Add(simDescriptionId);
                } else if (!simDescription.Child && !simDescription.Teen) {
                    toRemove.Add(simDescriptionId);
                }
            }
            foreach (ulong simDescriptionId in toRemove) {
                sFieldTripRewardRecipient.Remove(simDescriptionId);
            }
        }
        /// <summary>
        /// Empties the reward table held in the static field.
        /// </summary>
        public static void ClearStatics() {
            sFieldTripRewardRecipient.Clear();
        }
        /// <summary>
        /// Everyone holding a student role: the primary students from the constructor plus any
        /// classmates added in OnAdultArrived. SimsGoingToVisit can later remove Sims who missed
        /// the bus.
        /// </summary>
        private System.Collections.Generic.List<Sims3.Gameplay.Actors.Sim> mStudents = new System.Collections.Generic.List<Sims3.Gameplay.Actors.Sim>();
        /// <summary>
        /// Students whose rabbit hole stay has ended. They are recorded here rather than removed
        /// from mStudents, so their roles stay until CleanUp and the list can be compared by count
        /// in LeaveSituation.
        /// </summary>
        private System.Collections.Generic.List<Sims3.Gameplay.Actors.Sim> mStudentsLeft = new System.Collections.Generic.List<Sims3.Gameplay.Actors.Sim>();
        /// <summary>
        /// Adults whose route to the school failed. Both adult tests reject these Sims, so each
        /// retry in BringAdultToSchool must pick someone new.
        /// </summary>
        private System.Collections.Generic.List<Sims3.Gameplay.Actors.Sim> mAdultsThatFailedToShow = new System.Collections.Generic.List<Sims3.Gameplay.Actors.Sim>();
        /// <summary>
        /// Value returned by the rabbit hole's OnFieldtripStart when the adult begins the trip; it
        /// is passed back to every participant's OnFieldtripUpdate and to OnFieldtripEnd.
        /// </summary>
        private int mType = -1;
        protected FieldTripSituation() {
        }
        /// <summary>
        /// The school lot comes from the owner of the school's CareerLoc through its
        /// RabbitHoleProxy. If the destination rabbit hole has no proxy lot, or that lot sits on
        /// the world lot, the situation exits before any student is enrolled. Each primary
        /// description's CreatedSim gets the role, and only then does the first child state start.
        /// </summary>
        protected FieldTripSituation(System.Collections.Generic.List<Sims3.Gameplay.CAS.SimDescription> primaryStudents, Sims3.SimIFace.CAS.CASAgeGenderFlags age, Sims3.Gameplay.Careers.School school, Sims3.Gameplay.Abstracts.RabbitHole rabbitHole) : base(rabbitHole.LotCurrent) {
            Sims3.Gameplay.Careers.CareerLocation careerLocation = school.CareerLoc;
            Sims3.Gameplay.Abstracts.RabbitHole schoolRabbitHole = careerLocation.Owner;
            mSchoolLot = schoolRabbitHole.RabbitHoleProxy.LotCurrent;
            mRabbitHole = rabbitHole;
            mAge = age;
            mSchoolFinishTime = school.FinishTime;
            // Same lot check as BringAdultToSchool, OnAdultArrived and the RabbitHoleFieldTrip
            // Test, made again at each step because the rabbit hole's lot can change while the
            // trip is under way.
            if (mRabbitHole.RabbitHoleProxy.LotCurrent == null || mRabbitHole.RabbitHoleProxy.LotCurrent.LotCurrent == Sims3.Gameplay.Core.LotManager.GetWorldLot()) {
                Exit();
                return;
            }
            foreach (Sims3.Gameplay.CAS.SimDescription studentDescription in primaryStudents) {
                Sims3.Gameplay.Actors.Sim student = studentDescription.CreatedSim;
                mStudents.Add(student);
                student.AssignRole(this);
            }
            SetState(new FieldTripSituation.RouteAdultToSchool(this));
        }
        public static FieldTripSituation Create(System.Collections.Generic.List<Sims3.Gameplay.CAS.SimDescription> primaryStudents, Sims3.SimIFace.CAS.CASAgeGenderFlags age, Sims3.Gameplay.Careers.School school, Sims3.Gameplay.Abstracts.RabbitHole rabbitHole) {
            return new FieldTripSituation(primaryStudents, age, school, rabbitHole);
        }
        /// <summary>
        /// Removes the role from the adult and from each remaining student. The loop always takes
        /// index 0 and removes that Sim, so it runs until the list is empty.
        /// </summary>
        protected override void CleanUp() {
            if (mAdult != null) {
                mAdult.RemoveRole(this);
            }
            while (mStudents.Count > 0) {
                Sims3.Gameplay.Actors.Sim student = mStudents[0];
                student.RemoveRole(this);
                mStudents.Remove(student);
            }
            mAdultsThatFailedToShow = null;
            base.CleanUp();
        }
        /// <summary>
        /// A deleted adult ends the whole trip, while a deleted student or failed adult is only
        /// dropped from its list.
        /// </summary>
        protected override void OnParticipantDeleted(Sims3.Gameplay.Actors.Sim participant) {
            if (participant == mAdult) {
                Exit();
            }
            if (mStudents.Contains(participant)) {
                mStudents.Remove(participant);
            }
            if (mAdultsThatFailedToShow.Contains(participant)) {
                mAdultsThatFailedToShow.Remove(participant);
            }
        }
        public Sims3.Gameplay.Actors.Sim Adult {
            get {
                return mAdult;
            }
        }
        public System.Collections.Generic.List<Sims3.Gameplay.Actors.Sim> Students {
            get {
                return mStudents;
            }
        }
        /// <summary>
        /// Returns the first FieldTripSituation among the Sim's situations, or null if the Sim is
        /// in none. Both interactions use it to reach the shared situation from their actor.
        /// </summary>
        public static FieldTripSituation GetFieldTripSituation(Sims3.Gameplay.Actors.Sim sim) {
            System.Collections.Generic.List<Sims3.Gameplay.Autonomy.Situation> situations = sim.Autonomy.SituationComponent.Situations;
            foreach (Sims3.Gameplay.Autonomy.Situation situation in situations) {
                FieldTripSituation fieldTrip = situation as FieldTripSituation;
                if (fieldTrip != null) {
                    return fieldTrip;
                }
            }
            return null;
        }
        /// <summary>
        /// Called once a participant's rabbit hole stay ends, possibly twice for the same Sim (from
        /// InRabbitHole and from Cleanup). The adult loses the role at once; students are only
        /// marked as left, and the Contains check stops a repeat call from counting one student
        /// twice. The trip exits when the adult is gone and the count of left students equals the
        /// student count. Example: 3 students, adult done and 3 marked left, so Exit runs.
        /// </summary>
        private void LeaveSituation(Sims3.Gameplay.Actors.Sim sim) {
            if (mAdult == sim) {
                sim.RemoveRole(this);
                mAdult = null;
            }
            if (mStudents.Contains(sim) && !mStudentsLeft.Contains(sim)) {
                mStudentsLeft.Add(sim);
            }
            if (mAdult == null && mStudents.Count == mStudentsLeft.Count) {
                Exit();
            }
        }
        /// <summary>
        /// Fallback filter for any adult: must be an NPC older than teen, not at work and not among
        /// the adults who already failed to reach the school.
        /// </summary>
        private bool FindRandomAdultTest(Sims3.Gameplay.Actors.Sim sim) {
            if (!sim.IsNPC) {
                return false;
            }
            if (sim.SimDescription.TeenOrBelow) {
                return false;
            }
            if (sim.IsAtWork) {
                return false;
            }
            if (mAdultsThatFailedToShow.Contains(sim)) {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Preferred filter: the same NPC, age and failed-adult checks, but the Sim must be at work
        /// in an Education occupation.
        /// </summary>
        private bool FindRandomEducatorTest(Sims3.Gameplay.Actors.Sim sim) {
            if (!sim.IsNPC) {
                return false;
            }
            if (sim.SimDescription.TeenOrBelow) {
                return false;
            }
            if (mAdultsThatFailedToShow.Contains(sim)) {
                return false;
            }
            if (sim.IsAtWork && sim.CareerManager != null && sim.CareerManager.Occupation is Sims3.Gameplay.Careers.Education) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Picks extra classmates on the school lot: exactly the trip's age flags, a school whose
        /// IsAtWork is true, and not already enrolled.
        /// </summary>
        private bool FindRandomStudentTest(Sims3.Gameplay.Actors.Sim sim) {
            if (sim.SimDescription.Age != mAge) {
                return false;
            }
            if (sim.CareerManager == null || sim.CareerManager.School == null || !sim.CareerManager.School.IsAtWork) {
                return false;
            }
            if (mStudents.Contains(sim)) {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Chooses the adult and routes them to the school. A random educator on the school lot is
        /// taken first. Otherwise Sims are drawn at random from all actors, and each rejected one
        /// is removed, so the loop ends either with an adult or with an empty list. With no adult
        /// the trip exits. The chosen adult has their queue cancelled, motives maxed and the role
        /// assigned, then is forced to GoToLot the school lot at user-directed priority, with
        /// callbacks for arrival and route failure.
        /// </summary>
        private void BringAdultToSchool() {
            if (mRabbitHole.RabbitHoleProxy.LotCurrent == null || mRabbitHole.RabbitHoleProxy.LotCurrent.LotCurrent == Sims3.Gameplay.Core.LotManager.GetWorldLot()) {
                Exit();
                return;
            }
            System.Collections.Generic.List<Sims3.Gameplay.Actors.Sim> candidates = new System.Collections.Generic.List<Sims3.Gameplay.Actors.Sim>(mSchoolLot.GetObjects<Sims3.Gameplay.Actors.Sim>(new System.Predicate<Sims3.Gameplay.Actors.Sim>(FindRandomEducatorTest)));
            if (candidates.Count > 0) {
                mAdult = Sims3.Gameplay.Core.RandomUtil.GetRandomObjectFromList<Sims3.Gameplay.Actors.Sim>(candidates);
            } else if (candidates.Count == 0) {
                candidates = new System.Collections.Generic.List<Sims3.Gameplay.Actors.Sim>(Sims3.Gameplay.Core.LotManager.Actors);
                while (candidates.Count > 0 && mAdult == null) {
                    Sims3.Gameplay.Actors.Sim candidate = Sims3.Gameplay.Core.RandomUtil.GetRandomObjectFromList<Sims3.Gameplay.Actors.Sim>(candidates);
                    if (FindRandomAdultTest(candidate)) {
                        mAdult = candidate;
                    } else {
                        candidates.Remove(candidate);
                    }
                }
            }
            if (mAdult == null) {
                Exit();
                return;
            }
            mAdult.InteractionQueue.CancelAllInteractions();
            mAdult.Motives.MaxEverything();
            mAdult.AssignRole(this);
            base.ForceSituationSpecificInteraction(mSchoolLot, mAdult, Sims3.Gameplay.Core.GoToLot.Singleton, null, new Sims3.Gameplay.Autonomy.Callback(OnAdultArrived), new Sims3.Gameplay.Autonomy.Callback(OnAdultRouteFail), new Sims3.Gameplay.Interactions.InteractionPriority(Sims3.Gameplay.Interactions.InteractionPriorityLevel.UserDirected));
        }
        /// <summary>
        /// Ignores callbacks for a Sim that is no longer the current adult. Otherwise the failed
        /// adult loses the role and is excluded, then the search runs again. Every failure adds a
        /// Sim to the exclusion list, so the retries end when no candidate is left and
        /// BringAdultToSchool exits.
        /// </summary>
        private void OnAdultRouteFail(Sims3.Gameplay.Actors.Sim actor, float x) {
            if (actor == mAdult) {
                mAdult.RemoveRole(this);
                mAdultsThatFailedToShow.Add(mAdult);
                mAdult = null;
                BringAdultToSchool();
            }
        }
        /// <summary>
        /// Tops the group up to kMaxNumStudentsToBring with random same-age students found on the
        /// school lot. Example: 1 primary student and the default of 4 allows up to 3 more, fewer
        /// if fewer qualify. The adult then wanders via WaitForBus while a one-shot school bus is
        /// booked from the school lot to the rabbit hole's lot. Its pickup is the current hour and
        /// its drop-off is one hour later, with SimsGoingToVisit as the rider list and
        /// OnArrivedAtLot run for each arrival.
        /// </summary>
        private void OnAdultArrived(Sims3.Gameplay.Actors.Sim actor, float X) {
            if (mRabbitHole.RabbitHoleProxy.LotCurrent == null || mRabbitHole.RabbitHoleProxy.LotCurrent.LotCurrent == Sims3.Gameplay.Core.LotManager.GetWorldLot()) {
                Exit();
                return;
            }
            if (mStudents.Count < kMaxNumStudentsToBring) {
                System.Collections.Generic.List<Sims3.Gameplay.Actors.Sim> candidates = new System.Collections.Generic.List<Sims3.Gameplay.Actors.Sim>(mSchoolLot.GetObjects<Sims3.Gameplay.Actors.Sim>(new System.Predicate<Sims3.Gameplay.Actors.Sim>(FindRandomStudentTest)));
                while (candidates.Count > 0 && mStudents.Count < kMaxNumStudentsToBring) {
                    Sims3.Gameplay.Actors.Sim student = Sims3.Gameplay.Core.RandomUtil.GetRandomObjectFromList<Sims3.Gameplay.Actors.Sim>(candidates);
                    student.AssignRole(this);
                    mStudents.Add(student);
                    candidates.Remove(student);
                }
            }
            actor.InteractionQueue.AddNext(FieldTripSituation.WaitForBus.Singleton.CreateInstance(actor, actor, new Sims3.Gameplay.Interactions.InteractionPriority(Sims3.Gameplay.Interactions.InteractionPriorityLevel.UserDirected), false, false));
            Sims3.Gameplay.Objects.Vehicles.CarpoolManager.CarpoolTuning tuning = new Sims3.Gameplay.Objects.Vehicles.CarpoolManager.CarpoolTuning();
            tuning.TimeOfPickUp = Sims3.Gameplay.Utilities.SimClock.CurrentTime().Hour;
            tuning.TimeOfDropOff = tuning.TimeOfPickUp + 1f;
            Sims3.Gameplay.Objects.Vehicles.CarpoolManager.CarpoolData.CreateOneShotCarpool(Sims3.Gameplay.Objects.Vehicles.CarNpcManager.NpcCars.CarBusSchool, new Sims3.Gameplay.Objects.Vehicles.RiderListDelegate(SimsGoingToVisit), tuning, mSchoolLot, mRabbitHole.RabbitHoleProxy.LotCurrent, new Sims3.Gameplay.Objects.Vehicles.OnArrivedDelegate(OnArrivedAtLot), "Gameplay/Situations/FieldTripSituation/GoToFieldTrip:InteractionName");
        }
        /// <summary>
        /// Builds the bus rider list: all students who stayed, plus the adult. When
        /// bCheckCurrentLot is set, a student away from startLot is dropped with their role
        /// removed. A selectable student shows the skipped notice first, unless their school
        /// reports them going to work, in which case they are kept. On removal the index stays put
        /// and count shrinks, because the next student shifts into that slot. Example: [A, B, C]
        /// with B away and an NPC becomes [A, C], and index 1 then checks C.
        /// </summary>
        private System.Collections.Generic.List<Sims3.Gameplay.Actors.Sim> SimsGoingToVisit(Sims3.Gameplay.Core.Lot startLot, Sims3.Gameplay.Core.Lot destLot, bool bCheckCurrentLot) {
            int count = mStudents.Count;
            int index = 0;
            while (index < count) {
                Sims3.Gameplay.Actors.Sim student = mStudents[index];
                if (bCheckCurrentLot && student.LotCurrent != startLot) {
                    if (student.IsSelectable) {
                        if (student.School.IsSimGoingToWork()) {
                            index++;
                            continue;
                        }
                        student.ShowTNSIfSelectable(Sims3.Gameplay.Actors.TNSNames.FieldTripSkipped, student, null, new object[]{student});
                    }
                    student.RemoveRole(this);
                    mStudents.Remove(student);
                    count--;
                } else {
                    index++;
                }
            }
            return new System.Collections.Generic.List<Sims3.Gameplay.Actors.Sim>(mStudents){mAdult};
        }
        /// <summary>
        /// Queues the must-run RabbitHoleFieldTrip on the rabbit hole for the arriving Sim, unless
        /// one is already queued, so a repeat arrival call does not add a second copy.
        /// </summary>
        public bool OnArrivedAtLot(Sims3.Gameplay.Actors.Sim sim, Sims3.Gameplay.Core.Lot lot, bool bFromOnEntered) {
            if (!sim.InteractionQueue.HasInteractionOfType(FieldTripSituation.RabbitHoleFieldTrip.Singleton)) {
                Sims3.Gameplay.Interactions.InteractionInstance instance = FieldTripSituation.RabbitHoleFieldTrip.Singleton.CreateInstance(mRabbitHole, sim, new Sims3.Gameplay.Interactions.InteractionPriority(Sims3.Gameplay.Interactions.InteractionPriorityLevel.UserDirected), false, false);
                instance.MustRun = true;
                return sim.InteractionQueue.AddNext(instance);
            }
            return true;
        }
        /// <summary>
        /// The flag makes this one-shot: every participant's loop calls it once little time
        /// remains, but only the first call books the bus. It goes from the rabbit hole's lot to
        /// the home lot of the currently selected Sim, leaving at the current hour with drop-off an
        /// hour later.
        /// </summary>
        private void TriggerCarpoolHome() {
            if (!mTriggeredCarpoolHome) {
                mTriggeredCarpoolHome = true;
                Sims3.Gameplay.Objects.Vehicles.CarpoolManager.CarpoolTuning tuning = new Sims3.Gameplay.Objects.Vehicles.CarpoolManager.CarpoolTuning();
                tuning.TimeOfPickUp = Sims3.Gameplay.Utilities.SimClock.CurrentTime().Hour;
                tuning.TimeOfDropOff = tuning.TimeOfPickUp + 1f;
                Sims3.Gameplay.Objects.Vehicles.CarpoolManager.CarpoolData.CreateOneShotCarpool(Sims3.Gameplay.Objects.Vehicles.CarNpcManager.NpcCars.CarBusSchool, new Sims3.Gameplay.Objects.Vehicles.RiderListDelegate(SimsGoingHome), tuning, mRabbitHole.RabbitHoleProxy.LotCurrent, Sims3.Gameplay.Core.PlumbBob.SelectedActor.LotHome, new Sims3.Gameplay.Objects.Vehicles.OnArrivedDelegate(OnHeadingHome), "Gameplay/Situations/FieldTripSituation/GoToFieldTrip:InteractionName");
            }
        }
        /// <summary>
        /// Only selectable Sims ride home; NPC participants are sent home separately by
        /// MakeSimGoHome in InRabbitHole.
        /// </summary>
        private System.Collections.Generic.List<Sims3.Gameplay.Actors.Sim> SimsGoingHome(Sims3.Gameplay.Core.Lot startLot, Sims3.Gameplay.Core.Lot destLot, bool bCheckCurrentLot) {
            System.Collections.Generic.List<Sims3.Gameplay.Actors.Sim> riders = new System.Collections.Generic.List<Sims3.Gameplay.Actors.Sim>();
            if (mAdult != null && mAdult.IsSelectable) {
                riders.Add(mAdult);
            }
            foreach (Sims3.Gameplay.Actors.Sim student in mStudents) {
                if (student.IsSelectable) {
                    riders.Add(student);
                }
            }
            return riders;
        }
        /// <summary>
        /// Queues a must-run GoHome to the arrival lot unless one is already queued, at the lower
        /// NonCriticalNPCBehavior priority rather than the user-directed one used for the outbound
        /// trip.
        /// </summary>
        public bool OnHeadingHome(Sims3.Gameplay.Actors.Sim sim, Sims3.Gameplay.Core.Lot lot, bool bFromOnEntered) {
            if (!sim.InteractionQueue.HasInteractionOfType(Sims3.Gameplay.Core.GoHome.Singleton)) {
                Sims3.Gameplay.Interactions.InteractionInstance instance = Sims3.Gameplay.Core.GoHome.Singleton.CreateInstance(lot, sim, new Sims3.Gameplay.Interactions.InteractionPriority(Sims3.Gameplay.Interactions.InteractionPriorityLevel.NonCriticalNPCBehavior), false, true);
                instance.MustRun = true;
                return sim.InteractionQueue.AddNext(instance);
            }
            return true;
        }
        /// <summary>
        /// Each check that fails returns false with nothing given. The order is a school, then a
        /// random roll at kBaseChanceForReward, then mood, then grade, then a rabbit hole that
        /// implements IFieldTrippable, then no copy of that reward already. The grade check casts
        /// CurrentGrade to int and refuses anything above kGradeRequiredForReward; with the default
        /// 1, A (0) or B (1) passes and C (2) fails. The reward object is made out of world and
        /// destroyed if it cannot enter the inventory. The flag is recorded only after the object
        /// is in the inventory.
        /// </summary>
        private bool TryToGiveReward(Sims3.Gameplay.Actors.Sim sim) {
            if (sim == null) {
                return false;
            }
            Sims3.Gameplay.Careers.School school = sim.School;
            if (school == null) {
                return false;
            }
            if (!Sims3.Gameplay.Core.RandomUtil.RandomChance01(kBaseChanceForReward)) {
                return false;
            }
            if (sim.MoodManager.MoodValue < kMoodRequiredForReward) {
                return false;
            }
            if ((int)school.CurrentGrade() > kGradeRequiredForReward) {
                return false;
            }
            ulong simDescriptionId = sim.SimDescription.SimDescriptionId;
            Sims3.Gameplay.Interfaces.IFieldTrippable fieldTrippable = mRabbitHole as Sims3.Gameplay.Interfaces.IFieldTrippable;
            if (fieldTrippable == null) {
                return false;
            }
            FieldTripSituation.FieldTripRewardFlag reward = fieldTrippable.Reward;
            if (SimHasReward(simDescriptionId, reward)) {
                return false;
            }
            Sims3.Gameplay.Interfaces.IGameObject rewardObject = GlobalFunctions.CreateObjectOutOfWorld(fieldTrippable.RewardObjectMedatorName, fieldTrippable.RewardObjectProductVersion);
            if (rewardObject == null) {
                return false;
            }
            if (!sim.TryAddObjectToInventory(rewardObject)) {
                ((Sims3.Gameplay.Interfaces.IScriptObject)rewardObject).Destroy();
                return false;
            }
            GiveSimReward(simDescriptionId, reward);
            sim.ShowTNSIfSelectable(fieldTrippable.FieldTripRewardTnsId, sim, null, new object[]{sim});
            return true;
        }
        /// <summary>
        /// Reward flags per SimDescriptionId, shared by all trips; ValidateFieldTripRewards and
        /// RemoveSimFromRewardRecipientList keep it in step with the Sims that still exist.
        /// </summary>
        [Sims3.SimIFace.PersistableStaticAttribute(false)]
        private static Sims3.Gameplay.Utilities.PairedListDictionary<ulong, FieldTripSituation.FieldTripRewardFlag> sFieldTripRewardRecipient = new Sims3.Gameplay.Utilities.PairedListDictionary<ulong, FieldTripSituation.FieldTripRewardFlag>();
        /// <summary>
        /// Upper bound on mStudents after OnAdultArrived tops up the group; primary students beyond
        /// it are kept, and no extras are added.
        /// </summary>
        [Sims3.SimIFace.TunableAttribute]
        [Sims3.SimIFace.TunableCommentAttribute("Maximum Number of students to bring")]
        private static int kMaxNumStudentsToBring = 4;
        /// <summary>
        /// Liking added per hour of loop time to each adult–student pair and student–student pair,
        /// scaled by mDeltaTime / 60 in LoopDel.
        /// </summary>
        [Sims3.SimIFace.TunableAttribute]
        [Sims3.SimIFace.TunableCommentAttribute("Relationship increase per hour")]
        private static float kRelationshipPerHour = 5f;
        /// <summary>
        /// Passed to RandomChance01 as the probability that TryToGiveReward continues past its
        /// random roll.
        /// </summary>
        [Sims3.SimIFace.TunableCommentAttribute("Base chance of getting a reward. 0.0 - 1.0")]
        [Sims3.SimIFace.TunableAttribute]
        private static float kBaseChanceForReward = 0.3f;
        /// <summary>
        /// Highest grade, as an int, that still earns a reward.
        /// </summary>
        [Sims3.SimIFace.TunableCommentAttribute("Required grade to receive reward. 0=A, 1=B, 2=C, 3=D, 4=F")]
        [Sims3.SimIFace.TunableAttribute]
        private static int kGradeRequiredForReward = 1;
        /// <summary>
        /// TryToGiveReward requires MoodValue to be at least this value.
        /// </summary>
        [Sims3.SimIFace.TunableAttribute]
        [Sims3.SimIFace.TunableCommentAttribute("Required mood value to receive reward. range: -100 - 150, bad: -100 - -10, fair: -9 - 10, good: 11 - 150, super mood bar: 50 - 150, NOTE: These values might change! Check MoodManager tuning file for current values!!")]
        private static int kMoodRequiredForReward = 25;
        /// <summary>
        /// First child state; its Init hands control straight to BringAdultToSchool unless the
        /// situation has no lot.
        /// </summary>
        private class RouteAdultToSchool : Sims3.Gameplay.Autonomy.ChildSituation<FieldTripSituation> {
            protected RouteAdultToSchool() {
            }
            public RouteAdultToSchool(FieldTripSituation parent) : base(parent) {
            }
            public override void Init(FieldTripSituation parent) {
                if (Lot == null) {
                    Exit();
                    return;
                }
                parent.BringAdultToSchool();
            }
        }
        /// <summary>
        /// Keeps the adult wandering within a short range on the school lot until the bus collects
        /// them. It fails at once if the actor is no longer in a field trip.
        /// </summary>
        private sealed class WaitForBus : Sims3.Gameplay.Interactions.Interaction<Sims3.Gameplay.Actors.Sim, Sims3.Gameplay.Actors.Sim> {
            protected override bool Run() {
                FieldTripSituation situation = FieldTripSituation.GetFieldTripSituation(Actor);
                if (situation == null) {
                    return false;
                }
                // The loop ends only with the StageComplete exit reason, so the wander repeats
                // until the interaction is ended from outside, such as by the bus pickup.
                DoLoop(Sims3.Gameplay.Actors.ExitReason.StageComplete, new Sims3.Gameplay.Interactions.InteractionInstance.InsideLoopFunction(LoopDel), mCurrentStateMachine);
                return true;
            }
            private void LoopDel(Sims3.SimIFace.StateMachineClient smc, Sims3.Gameplay.Interactions.InteractionInstance.LoopData loopData) {
                Actor.Wander(1f, 3f, false, Sims3.SimIFace.RouteDistancePreference.PreferNearestToRouteOrigin, false);
            }
            public WaitForBus() {
            }
            public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new FieldTripSituation.WaitForBus.Definition();
            [Sims3.Gameplay.Autonomy.DoesntRequireTuning]
            private sealed class Definition : Sims3.Gameplay.Interactions.InteractionDefinition<Sims3.Gameplay.Actors.Sim, Sims3.Gameplay.Actors.Sim, FieldTripSituation.WaitForBus> {
                protected override string GetInteractionName(Sims3.Gameplay.Actors.Sim actor, Sims3.Gameplay.Actors.Sim target, Sims3.Gameplay.Autonomy.InteractionObjectPair interaction) {
                    return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Situations/FieldTripSituation/GoToFieldTrip:InteractionName", new object[0]);
                }
                protected override bool Test(Sims3.Gameplay.Actors.Sim actor, Sims3.Gameplay.Actors.Sim target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    return true;
                }
                public Definition() {
                }
            }
        }
        /// <summary>
        /// Each participant's stay in the destination rabbit hole; it implements ICountsAsWorking.
        /// The adult's instance drives OnFieldtripStart and OnFieldtripEnd and the relationship
        /// gains, while every instance calls OnFieldtripUpdate and LeaveSituation.
        /// </summary>
        public class RabbitHoleFieldTrip : Sims3.Gameplay.Abstracts.RabbitHole.RabbitHoleInteraction<Sims3.Gameplay.Actors.Sim, Sims3.Gameplay.Abstracts.RabbitHole>, Sims3.Gameplay.Careers.ICountsAsWorking {
            private FieldTripSituation mFieldTripSituation;
            private Sims3.Gameplay.Interfaces.IFieldTrippable mFieldTripRabbithole;
            /// <summary>
            /// Builds the single time-of-day stage from the school's finish time and 12f, named
            /// after the interaction, before the base configuration runs.
            /// </summary>
            public override void ConfigureInteraction() {
                mFieldTripSituation = FieldTripSituation.GetFieldTripSituation(Actor);
                Sims3.Gameplay.Interactions.TimeOfDayStage stage = new Sims3.Gameplay.Interactions.TimeOfDayStage(GetInteractionName(), mFieldTripSituation.mSchoolFinishTime, 12f);
                Stages = new System.Collections.Generic.List<Sims3.Gameplay.Interactions.Stage>(new Sims3.Gameplay.Interactions.Stage[]{stage});
                base.ConfigureInteraction();
            }
            /// <summary>
            /// Looks the situation up again if ConfigureInteraction left it null, and returns false
            /// without touching the school if either the situation or an IFieldTrippable target is
            /// missing. HadFieldTrip is called on entry, but AttendedFieldTrip and the
            /// went-on-field-trip event only follow a successful loop. Only the adult starts and
            /// ends the rabbit hole's field trip, and clearing mFieldTripRabbithole afterwards
            /// stops Cleanup from ending it a second time. The over notice and reward attempt run
            /// only for selectable Sims when EP4 is installed.
            /// </summary>
            protected override bool InRabbitHole() {
                if (mFieldTripSituation == null) {
                    mFieldTripSituation = FieldTripSituation.GetFieldTripSituation(Actor);
                }
                mFieldTripRabbithole = Target as Sims3.Gameplay.Interfaces.IFieldTrippable;
                if (mFieldTripSituation == null || mFieldTripRabbithole == null) {
                    return false;
                }
                Sims3.Gameplay.Careers.School school = null;
                if (Actor.CareerManager != null) {
                    school = Actor.CareerManager.School;
                    if (school != null) {
                        school.HadFieldTrip();
                    }
                }
                StartStages();
                BeginCommodityUpdates();
                if (Actor == mFieldTripSituation.Adult) {
                    mFieldTripSituation.mType = mFieldTripRabbithole.OnFieldtripStart();
                }
                bool succeeded = DoLoop(Sims3.Gameplay.Actors.ExitReason.Default, new Sims3.Gameplay.Interactions.InteractionInstance.InsideLoopFunction(LoopDel), mCurrentStateMachine);
                EndCommodityUpdates(succeeded);
                if (succeeded) {
                    if (school != null) {
                        school.AttendedFieldTrip();
                    }
                    Sims3.Gameplay.EventSystem.EventTracker.SendEvent(Sims3.Gameplay.EventSystem.EventTypeId.kWentOnFieldTrip, (Sims3.Gameplay.Interfaces.IActor)Actor);
                }
                if (Actor.IsNPC) {
                    Sims3.Gameplay.Actors.Sim.MakeSimGoHome(Actor, false);
                }
                if (Actor == mFieldTripSituation.mAdult) {
                    mFieldTripRabbithole.OnFieldtripEnd(mFieldTripSituation, mFieldTripSituation.mType);
                    mFieldTripRabbithole = null;
                }
                mFieldTripSituation.LeaveSituation(Actor);
                if (Actor.IsSelectable && Sims3.SimIFace.GameUtils.IsInstalled(Sims3.SimIFace.ProductVersion.EP4)) {
                    Actor.ShowTNSIfSelectable(mFieldTripRabbithole.FieldTripOverTnsId, Actor, null, new object[]{Actor});
                    mFieldTripSituation.TryToGiveReward(Actor);
                }
                return true;
            }
            /// <summary>
            /// Each tick, in order: books the ride home once the stage has less than 15 left, then
            /// raises liking if this is the adult's loop, then refills Hunger on crossing noon,
            /// then passes the tick to the rabbit hole. Because only the adult's instance runs the
            /// relationship block, each increase is applied once per tick of that loop. The amount
            /// is mDeltaTime × kRelationshipPerHour / 60; a 30-minute tick at the default 5 gives
            /// 2.5. Four students form 4 × 3 / 2 = 6 student pairs.
            /// </summary>
            private void LoopDel(Sims3.SimIFace.StateMachineClient smc, Sims3.Gameplay.Interactions.InteractionInstance.LoopData loopData) {
                if (ActiveStage.TimeRemaining(this) < 15f) {
                    mFieldTripSituation.TriggerCarpoolHome();
                }
                Sims3.Gameplay.Actors.Sim adult = mFieldTripSituation.Adult;
                System.Collections.Generic.List<Sims3.Gameplay.Actors.Sim> students = mFieldTripSituation.Students;
                bool hasSelectableStudent = false;
                System.Collections.Generic.List<Sims3.Gameplay.Actors.Sim> selectableStudents = new System.Collections.Generic.List<Sims3.Gameplay.Actors.Sim>();
                if (adult == Actor) {
                    foreach (Sims3.Gameplay.Actors.Sim student in students) {
                        if (student.IsSelectable) {
                            hasSelectableStudent = true;
                            selectableStudents.Add(student);
                        }
                        Sims3.Gameplay.Socializing.Relationship relationship = Sims3.Gameplay.Socializing.Relationship.Get(adult, student, true);
                        relationship.LTR.UpdateLiking(loopData.mDeltaTime * FieldTripSituation.kRelationshipPerHour / 60f);
                    }
                    for (int i = 0; i < students.Count - 1; i++) {
                        for (int j = i + 1; j < students.Count; j++) {
                            Sims3.Gameplay.Socializing.Relationship relationship = Sims3.Gameplay.Socializing.Relationship.Get(students[i], students[j], true);
                            relationship.LTR.UpdateLiking(loopData.mDeltaTime * FieldTripSituation.kRelationshipPerHour / 60f);
                        }
                    }
                }
                float hour = Sims3.Gameplay.Utilities.SimClock.CurrentTime().Hour;
                // True only on the tick that crosses 12. Example: hour 12.1 with a 10-minute tick
                // gives 12.1 − 0.167 ≈ 11.93, below 12, so Hunger is set to max once; the next
                // tick starts above 12 and does not match.
                if (hour > 12f && hour - loopData.mDeltaTime / 60f < 12f) {
                    Actor.Motives.SetMax(Sims3.Gameplay.Autonomy.CommodityKind.Hunger);
                }
                Sims3.Gameplay.Actors.TNSNames tns = mFieldTripRabbithole.OnFieldtripUpdate(Actor, mFieldTripSituation.mType, loopData, ActiveStage.TotalTime(), hasSelectableStudent, adult == Actor);
                // selectableStudents is filled only in the adult's loop, so a notice can appear
                // only there. It pairs the actor with one random selectable student and passes
                // both Sims' genders for the text.
                if (tns != Sims3.Gameplay.Actors.TNSNames.Invalid && selectableStudents.Count > 0) {
                    Sims3.Gameplay.Utilities.NotificationSystem.Format format = default(Sims3.Gameplay.Utilities.NotificationSystem.Format);
                    format.mActor = Actor;
                    Sims3.Gameplay.Actors.Sim target = Sims3.Gameplay.Core.RandomUtil.GetRandomObjectFromList<Sims3.Gameplay.Actors.Sim>(selectableStudents);
                    format.mTarget = target;
                    format.mIsTextFemale = new bool[]{Actor.IsFemale, target.IsFemale};
                    Sims3.Gameplay.Utilities.NotificationSystem.Show(format, tns, new object[]{Actor, target});
                }
            }
            /// <summary>
            /// Runs on any end of the interaction, including cancellation. OnFieldtripEnd is called
            /// for the adult only if InRabbitHole did not already call it. LeaveSituation is called
            /// again, which it tolerates because repeats neither remove a role twice nor count a
            /// student twice.
            /// </summary>
            public override void Cleanup() {
                if (mFieldTripSituation != null) {
                    if (mFieldTripRabbithole != null && Actor == mFieldTripSituation.mAdult) {
                        mFieldTripRabbithole.OnFieldtripEnd(mFieldTripSituation, mFieldTripSituation.mType);
                        mFieldTripRabbithole = null;
                    }
                    mFieldTripSituation.LeaveSituation(Actor);
                }
                base.Cleanup();
            }
            public RabbitHoleFieldTrip() {
            }
            public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new FieldTripSituation.RabbitHoleFieldTrip.Definition();
            public sealed class Definition : Sims3.Gameplay.Interactions.InteractionDefinition<Sims3.Gameplay.Actors.Sim, Sims3.Gameplay.Abstracts.RabbitHole, FieldTripSituation.RabbitHoleFieldTrip> {
                public Definition() {
                }
                /// <summary>
                /// Offers the interaction only on a rabbit hole whose proxy lot exists and is not
                /// on the world lot, the same condition under which the situation itself exits.
                /// </summary>
                protected override bool Test(Sims3.Gameplay.Actors.Sim actor, Sims3.Gameplay.Abstracts.RabbitHole target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    if (target.RabbitHoleProxy.LotCurrent == null || target.RabbitHoleProxy.LotCurrent.LotCurrent == Sims3.Gameplay.Core.LotManager.GetWorldLot()) {
                        return false;
                    }
                    return true;
                }
            }
        }
        /// <summary>
        /// One bit per destination, so a Sim's rewards from several trips fit in one value of the
        /// short underlying type and can be combined with OR and tested with AND.
        /// </summary>
        public enum FieldTripRewardFlag : short {
            PoliceStation = 1,
            ScienceFacility = 2,
            Bistro = 4,
            Graveyard = 8,
            Theater = 16,
        }
    }
}
