/*
 * Builds and checks renovation jobs for the interior designer career and supports them while they
 * run. TryChooseLotAndFillInJobCreationSpec picks a lot for a RenovationCreationSpec in one of
 * three ways: the lot an event already named, a supplied random lot, or the first candidate that
 * passes. It then hands the spec to ValidateLotAndFillInJobCreationSpec, which checks creation
 * rules, cooldown and lot features before choosing clients from the lot's household and setting
 * how long the offer lasts. ChooseTasksForJob turns a job's static task table into a random list
 * of task ids, using ChooseRandomTaskCount for each count, and GetTypeForTask maps a task name to
 * a gameplay type by reflection. The rest registers one shared listener for family and household
 * events, attaches portfolio photo data to a visit, reports the current client and routes the
 * designer to a point near a lot.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Queries = Sims3.Gameplay.Queries;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Skills;
using System;
using Sims3.Gameplay.Services;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
    public partial class InteriorDesigner : PortfolioActiveCareer
    {
        /// <summary>
        /// Registers the shared designer listener for pregnancy, aging, adoption, household
        /// changes, moves, breakups, engagement and marriage events, all routed to the same
        /// ProcessEvent handler.
        /// </summary>
        private void AddEventListeners()
        {
            // The listener lives in a static field, so this check limits registration to one set
            // of subscriptions shared by every designer instance; later calls do nothing.
            if (sInteriorDesignerEventListener == null)
            {
                sInteriorDesignerEventListener = new InteriorDesignerEventListener();

                EventTracker.AddListener(EventTypeId.kGotPregnant, sInteriorDesignerEventListener.ProcessEvent, null, null);
                EventTracker.AddListener(EventTypeId.kSimAgeTransition, sInteriorDesignerEventListener.ProcessEvent, null, null);
                EventTracker.AddListener(EventTypeId.kAdoptedChild, sInteriorDesignerEventListener.ProcessEvent, null, null);
                EventTracker.AddListener(EventTypeId.kHouseholdCreated, sInteriorDesignerEventListener.ProcessEvent, null, null);
                EventTracker.AddListener(EventTypeId.kHouseholdSplit, sInteriorDesignerEventListener.ProcessEvent, null, null);
                EventTracker.AddListener(EventTypeId.kFamilyMovedInToNewHouse, sInteriorDesignerEventListener.ProcessEvent, null, null);
                EventTracker.AddListener(EventTypeId.kSplitUp, sInteriorDesignerEventListener.ProcessEvent, null, null);
                EventTracker.AddListener(EventTypeId.kHouseholdMerged, sInteriorDesignerEventListener.ProcessEvent, null, null);
                EventTracker.AddListener(EventTypeId.kMovedInTogether, sInteriorDesignerEventListener.ProcessEvent, null, null);
                EventTracker.AddListener(EventTypeId.kStoryProgressionMergedHouseholds, sInteriorDesignerEventListener.ProcessEvent, null, null);
                EventTracker.AddListener(EventTypeId.kEngaged, sInteriorDesignerEventListener.ProcessEvent, null, null);
                EventTracker.AddListener(EventTypeId.kMarriage, sInteriorDesignerEventListener.ProcessEvent, null, null);
                EventTracker.AddListener(EventTypeId.kStoryProgressionMovedInWithPartner, sInteriorDesignerEventListener.ProcessEvent,
                    null, null);
            }
        }

        /// <summary>
        /// Attaches portfolio photo data to the visit the owner is currently a guest in, so photos
        /// taken during that visit are tied to the current job id and reported through
        /// ShowPhotoTakenTns. If there is no owner, no such visit or no current job, nothing is
        /// set.
        /// </summary>
        protected override void CreatePortfolioPhotoData()
        {
            Sim owner = OwnerSim;
            if (owner != null)
            {
                VisitSituation sit = VisitSituation.FindVisitSituationInvolvingGuest(owner);
                if (sit != null)
                {
                    Job job = CurrentJob;
                    if (job != null)
                    {
                        PortfolioPhotoData photoData = new PortfolioPhotoData(this, job.Id,
                            new TakePhotoDelegate(ShowPhotoTakenTns));

                        sit.PortfolioPhotoData = photoData;
                    }
                }
            }
        }

        /// <summary>
        /// Supplies the extra text shown for the active job: a single entry made of the localized
        /// client label, a line break and the client's full name. Only renovation jobs have it; any
        /// other job, or no job, gives null rather than an empty list, so callers must check for
        /// null.
        /// </summary>
        public override List<string> ActiveJobExtraInfo()
        {
            Renovation currentRenovationJob = CurrentJob as Renovation;
            if (currentRenovationJob != null)
            {
                List<string> infoList = new List<string>();
                infoList.Add(Localization.LocalizeString("Ui/Caption/BuildBuy/InteriorDesigner:ClientLabel") + "\n" + currentRenovationJob.Client.FullName);
                return infoList;
            }
            return null;
        }

        /// <summary>
        /// Separates jobs that answer a life or household event, which arrive with a lot already
        /// chosen, from jobs offered at random. Only the ten ids in the first group return true;
        /// the second group and any id not listed fall through to false.
        /// </summary>
        private bool JobIsEventDriven(JobId jobId)
        {
            switch (jobId)
            {
                case JobId.NewBabyRedesign:
                case JobId.AgeUpRedesign:
                case JobId.ToddlerRoomRedesign:
                case JobId.ChildRoomAddition:
                case JobId.NewRoommateAddition:
                case JobId.NewRoommateRedesign:
                case JobId.NewMarriageRedesign:
                case JobId.RedecorationFire:
                case JobId.ToddlerRoomAddition:
                case JobId.ChildBedroomRemodel:
                    return true;
                case JobId.KitchenRedesign:
                case JobId.HomeRedecoration:
                case JobId.PaintingRoom:
                case JobId.NewPool:
                case JobId.EnlargePool:
                case JobId.Landscaping:
                case JobId.OutdoorRedesign:
                case JobId.BathroomRedesign:
                case JobId.LivingRoomRedesign:
                case JobId.KitchenRedesignCook:
                case JobId.BedroomRedesignBase:
                case JobId.LibraryAddition:
                case JobId.GymAddition:
                case JobId.EntertainmentRoomAddition:
                case JobId.BachelorLounge:
                case JobId.BacheloretteLounge:
                case JobId.UtilityRoom:
                case JobId.SculptingRoom:
                case JobId.WritingRoom:
                case JobId.StudyAddition:
                case JobId.GenericRabbitHoleJob:
                case JobId.RegistrationIncentive0:
                case JobId.RegistrationIncentive1:
                case JobId.RegistrationIncentive2:
                case JobId.BedroomRedesignSingle:
                case JobId.BedroomRedesignDouble:
                default:
                    return false;
            }
        }

        /// <summary>
        /// Fills in data.LotId by one of three rules and reports whether a valid spec resulted.
        /// Event-driven jobs keep the lot set by the event; the first list of random jobs takes
        /// randomLotId outright; the second list scans candidateLots in order and keeps the first
        /// lot that validates. For example, a PaintingRoom job with three candidates where only the
        /// third has a resident with painting skill stops at the third lot with its LotId set.
        /// </summary>
        private bool TryChooseLotAndFillInJobCreationSpec(RenovationCreationSpec data, List<Lot> candidateLots, ulong randomLotId, bool ignoreCooldown)
        {
            if (JobIsEventDriven(data.JobId))
            {
                // A zero lot id means no event picked a lot, so an event-driven job cannot be
                // placed.
                if (data.LotId == 0)
                {
                    return false;
                }

                // The preset lot must be among candidateLots and pass validation; no other
                // candidate is ever tried in its place.
                foreach (Lot lot in candidateLots)
                {
                    if (lot.LotId == data.LotId && ValidateLotAndFillInJobCreationSpec(data, ignoreCooldown))
                    {
                        return true;
                    }
                }
                return false;
            }

            switch (data.JobId)
            {
                case JobId.KitchenRedesign:
                case JobId.HomeRedecoration:
                case JobId.Landscaping:
                case JobId.OutdoorRedesign:
                case JobId.BathroomRedesign:
                case JobId.LivingRoomRedesign:
                case JobId.LibraryAddition:
                case JobId.GymAddition:
                case JobId.EntertainmentRoomAddition:
                case JobId.StudyAddition:
                case JobId.RegistrationIncentive0:
                case JobId.RegistrationIncentive1:
                case JobId.RegistrationIncentive2:
                    // These jobs need no particular lot feature or resident trait, so the caller's
                    // random lot is tried once and that result is final.
                    data.LotId = randomLotId;
                    return ValidateLotAndFillInJobCreationSpec(data, ignoreCooldown);

                case JobId.KitchenRedesignCook:
                case JobId.PaintingRoom:
                case JobId.NewPool:
                case JobId.EnlargePool:
                case JobId.BachelorLounge:
                case JobId.BacheloretteLounge:
                case JobId.UtilityRoom:
                case JobId.SculptingRoom:
                case JobId.WritingRoom:
	            case JobId.BedroomRedesignSingle:
                case JobId.BedroomRedesignDouble:
                    // These jobs depend on a resident's skill, an existing pool or the furniture
                    // on the lot, so each candidate is tried in turn until one qualifies.
                    foreach (Lot lot in candidateLots)
                    {
                        data.LotId = lot.LotId;
                        if (ValidateLotAndFillInJobCreationSpec(data, ignoreCooldown))
                        {
                            return true;
                        }
                        // Clears the rejected lot so that a failed search leaves LotId at zero
                        // rather than pointing at the last lot tried.
                        data.LotId = 0;
                    }
                    return false;

                // BedroomRedesignBase, GenericRabbitHoleJob and any other id not named above
                // cannot be created here.
                case JobId.BedroomRedesignBase:
                default:
                    return false;
            }
        }

        /// <summary>
        /// Checks a spec whose LotId is already set and, on success, fills in the clients and
        /// sometimes ValidForDays. The order is general creation rules, then cooldown, then lot
        /// features, then the household; a lot with no household fails before any client is chosen.
        /// </summary>
        private bool ValidateLotAndFillInJobCreationSpec(RenovationCreationSpec data, bool ignoreCooldown)
        {
            Lot lot = LotManager.GetLot(data.LotId);
            // Runs the career's general creation rules for this job and lot before anything job
            // specific.
            if (!IsJobValidForCreation(data.mJobId, lot))
            {
                return false;
            }

            // ignoreCooldown lets a caller skip the cooldown check for this job and lot; every
            // other check still applies.
            if (!ignoreCooldown && IsJobProhibitedDueToCooldown(data.JobId, data.LotId))
            {
                return false;
            }

            switch (data.JobId)
            {
                case JobId.KitchenRedesign:
                case JobId.NewRoommateAddition:
                case JobId.NewRoommateRedesign:
                case JobId.NewMarriageRedesign:
                case JobId.HomeRedecoration:
                case JobId.Landscaping:
                case JobId.OutdoorRedesign:
                case JobId.BathroomRedesign:
                case JobId.LivingRoomRedesign:
                case JobId.KitchenRedesignCook:
                case JobId.BedroomRedesignBase:
                case JobId.LibraryAddition:
                case JobId.GymAddition:
                case JobId.EntertainmentRoomAddition:
                case JobId.BachelorLounge:
                case JobId.BacheloretteLounge:
                case JobId.SculptingRoom:
                case JobId.WritingRoom:
                case JobId.StudyAddition:
                case JobId.RegistrationIncentive0:
                case JobId.RegistrationIncentive1:
                case JobId.RegistrationIncentive2:
                    // Nothing special to check
                    break;
                // A new pool is only offered where the lot has no pool room yet, and enlarging
                // only where it has at least one.
                case JobId.NewPool:
                    if (World.GetPoolRooms(lot.LotId).Length != 0)
                    {
                        return false;
                    }
                    break;
                case JobId.EnlargePool:
                    if (World.GetPoolRooms(lot.LotId).Length == 0)
                    {
                        return false;
                    }
                    break;
                // A utility room is only offered on a lot with no laundry object; the bedroom jobs
                // below need at least one bed of the matching kind.
                case JobId.UtilityRoom:
                    if (Queries.CountObjects<ILaundryObject>(lot) > 0)
                    {
                        return false;
                    }
                    break;
                case JobId.BedroomRedesignDouble:
                    if (Queries.CountObjects<IBedDouble>(lot) == 0)
                    {
                        return false;
                    }
                    break;
                case JobId.BedroomRedesignSingle:
                    if (Queries.CountObjects<IBedSingle>(lot) == 0)
                    {
                        return false;
                    }
                    break;
            }

            // Every remaining step picks clients from the residents, so a lot with no household is
            // rejected here.
            Household household = lot.Household;
            if (household == null)
            {
                return false;
            }

            switch (data.JobId)
            {
                // The first resident in household order who is pregnant or is a baby with enough
                // time left decides the job. A pregnancy makes that sim the client, and the offer
                // lasts two days plus the whole baby stage converted to days. A baby makes a
                // parent the client and the baby the secondary client, and the offer lasts until
                // the baby ages.
                case JobId.NewBabyRedesign:
                    {
                        foreach (SimDescription simDesc in household.SimDescriptions)
                        {
                            if (simDesc.IsPregnant)
                            {
                                data.PrimaryClient = simDesc;
                                data.ValidForDays = 2 + AgingManager.Singleton.AgingYearsToSimDays(AgingManager.GetAgingStageLength(CASAgeGenderFlags.Human, CASAgeGenderFlags.Baby));
                                return true;
                            }

                            // A baby with no more than kMinimumJobValidityLength days before aging
                            // is skipped and the search moves to the next resident.
                            if (simDesc.Baby)
                            {
                                float validForDays = AgingManager.NumDaysBeforeAging(simDesc);
                                if (validForDays > kMinimumJobValidityLength)
                                {
                                    SelectParentAsClient(data, simDesc);
                                    data.ValidForDays = validForDays;
                                    return true;
                                }
                            }
                        }
                    }
                    // Reaching here means no pregnant sim and no baby with enough time left, so
                    // the method ends at the final return false.
                    break;
                // Picks the first resident from child through adult who has more than
                // kMinimumJobValidityLength days left in the current stage. Children and teens are
                // represented by a parent, with the young sim as secondary client; young adults
                // and adults are the client themselves. The offer lasts exactly until that sim
                // ages.
                case JobId.AgeUpRedesign:
                    {
                        foreach (SimDescription simDesc in household.SimDescriptions)
                        {
                            if (simDesc.ChildOrAbove && simDesc.AdultOrBelow)
                            {
                                float validForDays = AgingManager.NumDaysBeforeAging(simDesc);
                                if (validForDays > kMinimumJobValidityLength)
                                {
                                    if (simDesc.TeenOrBelow)
                                    {
                                        SelectParentAsClient(data, simDesc);
                                    }
                                    else
                                    {
                                        data.PrimaryClient = simDesc;
                                    }

                                    data.ValidForDays = validForDays;
                                    return true;
                                }
                            }
                        }
                        return false;
                    }
                // The toddler and child jobs follow the same pattern: the first toddler, or child,
                // with enough days before aging puts a parent forward as client.
                case JobId.ToddlerRoomRedesign:
                case JobId.ToddlerRoomAddition:
                    {
                        foreach (SimDescription simDesc in household.SimDescriptions)
                        {
                            if (simDesc.Toddler)
                            {
                                float validForDays = AgingManager.NumDaysBeforeAging(simDesc);
                                if (validForDays > kMinimumJobValidityLength)
                                {
                                    SelectParentAsClient(data, simDesc);
                                    data.ValidForDays = validForDays;
                                    return true;
                                }
                            }
                        }
                        return false;
                    }
                case JobId.ChildRoomAddition:
                case JobId.ChildBedroomRemodel:
                    {
                        foreach (SimDescription simDesc in household.SimDescriptions)
                        {
                            if (simDesc.Child)
                            {
                                float validForDays = AgingManager.NumDaysBeforeAging(simDesc);
                                if (validForDays > kMinimumJobValidityLength)
                                {
                                    SelectParentAsClient(data, simDesc);
                                    data.ValidForDays = validForDays;
                                    return true;
                                }
                            }
                        }
                        return false;
                    }
                // The lounge jobs take the first unengaged, unmarried young adult or older of the
                // matching sex as client; ValidForDays keeps whatever value the spec already had.
                case JobId.BacheloretteLounge:
                    {
                        foreach (SimDescription simDesc in household.SimDescriptions)
                        {
                            if (simDesc.IsFemale && !simDesc.IsEngaged && !simDesc.IsMarried && simDesc.YoungAdultOrAbove)
                            {
                                data.PrimaryClient = simDesc;
                                return true;
                            }
                        }
                        return false;
                    }
                case JobId.BachelorLounge:
                    {
                        foreach (SimDescription simDesc in household.SimDescriptions)
                        {
                            if (simDesc.IsMale && !simDesc.IsEngaged && !simDesc.IsMarried && simDesc.YoungAdultOrAbove)
                            {
                                data.PrimaryClient = simDesc;
                                return true;
                            }
                        }
                        return false;
                    }
                // The hobby room jobs take the first resident who has the matching skill at any
                // level, and the kitchen job also accepts a resident whose occupation is Culinary.
                // ValidForDays is left unchanged.
                case JobId.KitchenRedesignCook:
                    {
                        foreach (SimDescription simDesc in household.SimDescriptions)
                        {
                            if (simDesc.SkillManager.HasElement(SkillNames.Cooking) || simDesc.CareerManager.Occupation is Culinary)
                            {
                                data.PrimaryClient = simDesc;
                                return true;
                            }
                        }
                        return false;
                    }
                case JobId.PaintingRoom:
                    {
                        foreach (SimDescription simDesc in household.SimDescriptions)
                        {
                            if (simDesc.SkillManager.HasElement(SkillNames.Painting))
                            {
                                data.PrimaryClient = simDesc;
                                return true;
                            }
                        }
                        return false;
                    }
                case JobId.SculptingRoom:
                    {
                        foreach (SimDescription simDesc in household.SimDescriptions)
                        {
                            if (simDesc.SkillManager.HasElement(SkillNames.Sculpting))
                            {
                                data.PrimaryClient = simDesc;
                                return true;
                            }
                        }
                        return false;
                    }
                case JobId.WritingRoom:
                    {
                        foreach (SimDescription simDesc in household.SimDescriptions)
                        {
                            if (simDesc.SkillManager.HasElement(SkillNames.Writing))
                            {
                                data.PrimaryClient = simDesc;
                                return true;
                            }
                        }
                        return false;
                    }
                case JobId.KitchenRedesign:
                case JobId.NewRoommateAddition:
                case JobId.NewRoommateRedesign:
                case JobId.NewMarriageRedesign:
                case JobId.HomeRedecoration:
                case JobId.Landscaping:
                case JobId.OutdoorRedesign:
                case JobId.BathroomRedesign:
                case JobId.LivingRoomRedesign:
                case JobId.NewPool:
                case JobId.EnlargePool:
                case JobId.LibraryAddition:
                case JobId.GymAddition:
                case JobId.EntertainmentRoomAddition:
                case JobId.UtilityRoom:
                case JobId.StudyAddition:
                case JobId.GenericRabbitHoleJob:
                case JobId.RegistrationIncentive0:
                case JobId.RegistrationIncentive1:
                case JobId.RegistrationIncentive2:
                case JobId.BedroomRedesignDouble:
                case JobId.BedroomRedesignSingle:
                default:
                    // Walks residents in order, setting each as primary client until it reaches
                    // one who is a young adult or older; that sim's partner becomes the secondary
                    // client. For residents listed child then adult, the child is set first and
                    // then replaced by the adult. If nobody is old enough, the last resident stays
                    // as primary client and SecondaryClient is untouched; an empty household
                    // leaves both unset.
                    foreach (SimDescription simDesc in household.SimDescriptions)
                    {
                        data.PrimaryClient = simDesc;
                        if (simDesc.YoungAdultOrAbove)
                        {
                            data.SecondaryClient = simDesc.Partner;
                            break;
                        }
                    }
                    // These jobs have no life-stage deadline, so the offer gets no time limit of
                    // its own.
                    data.ValidForDays = float.MaxValue;
                    return true;
            }
            // Only the NewBabyRedesign case reaches this line.
            return false;
        }

        /// <summary>
        /// Makes a random parent of desc the primary client and desc the secondary client. A sim
        /// with no recorded parents leaves the spec's clients as they were, and the callers still
        /// report the spec as valid.
        /// </summary>
        private static void SelectParentAsClient(RenovationCreationSpec data, SimDescription desc)
        {
            if (desc.Genealogy.Parents.Count > 0)
            {
                data.SecondaryClient = desc;
                data.PrimaryClient = RandomUtil.GetRandomObjectFromList(desc.Genealogy.Parents).SimDescription;
            }
        }

        /// <summary>
        /// Converts the task id to its enum name and resolves it like any other task name.
        /// </summary>
        private static Type GetTypeForTask(TaskId task)
        {
            return GetTypeForTask(task.ToString());
        }

        /// <summary>
        /// Searches Sims3GameplaySystems first and falls back to Sims3GameplayObjects only when
        /// nothing matched there. Within one assembly an interface wins over a base or plural-named
        /// type, which wins over an exact class name. Null comes back when neither assembly has a
        /// match.
        /// </summary>
        public static Type GetTypeForTask(string task)
        {
            Type tInterface;
            Type tClass;
            Type tBaseClass;
            FindType("Sims3GameplaySystems", task, out tInterface, out tClass, out tBaseClass);

            var t = tInterface ?? tBaseClass ?? tClass;
            if (t == null)
            {
                // FindType resets all three outputs, so the second search's results fully replace
                // the first.
                FindType("Sims3GameplayObjects", task, out tInterface, out tClass, out tBaseClass);
            }

            // Recomputed because the fallback may have filled the outputs; without it a type found
            // only in the second assembly would be lost.
            t = tInterface ?? tBaseClass ?? tClass;
            return t;
        }

        /// <summary>
        /// Scans every exported type of the named assembly for name shapes built from the task
        /// name. For a task "Desk" it looks for IDesk, DeskBase, Desk, Desks and Deskes. Names are
        /// compared exactly and without namespace, and a later match of the same kind overwrites an
        /// earlier one.
        /// </summary>
        private static void FindType(string assemblyName, string task, out Type tInterface, out Type tClass, out Type tBaseClass)
        {
            string taskName = task;

            string interfaceName = "I" + taskName;
            string baseClassName = taskName + "Base";
            string classPluralNameS = taskName + "s";
            string classPluralNameES = taskName + "es";

            // Assembly.Load throws if the assembly cannot be found, and nothing here catches that.
            var asm = System.Reflection.Assembly.Load(new System.Reflection.AssemblyName(assemblyName));
            tInterface = null;
            tClass = null;
            tBaseClass = null;

            foreach (var ty in asm.GetExportedTypes())
            {
                string typeName = ty.Name;
                if (interfaceName.Equals(typeName))
                {
                    tInterface = ty;
                }
                else if (baseClassName.Equals(typeName))
                {
                    tBaseClass = ty;
                }
                else if (taskName.Equals(typeName))
                {
                    tClass = ty;
                }
                else if (classPluralNameS.Equals(typeName) || classPluralNameES.Equals(typeName))
                {
                    tBaseClass = ty;
                }
            }
        }

        /// <summary>
        /// Builds the task list for a job: every required task type is always included, then random
        /// optional types fill up to a target count of types. A task type is required when its
        /// LowerBound is negative. Each chosen type is added as many times as ChooseRandomTaskCount
        /// says.
        /// </summary>
        private static List<TaskId> ChooseTasksForJob(JobStaticData jobData)
        {
            // The target number of distinct task types; each required type uses up one of these.
            int taskTypesToChoose = RandomUtil.GetInt(kTaskTypeCountMin, kTaskTypeCountMax);

            List<TaskId> taskList = new List<TaskId>();
            List<TaskCreationStaticData> optionalTasks = new List<TaskCreationStaticData>();

            foreach (TaskCreationStaticData taskCreationData in jobData.Tasks)
            {
                if ((taskCreationData.LowerBound < 0) == true)
                {
                    taskTypesToChoose--;
                    for (int amountToChoose = ChooseRandomTaskCount(taskCreationData); amountToChoose > 0; amountToChoose--)
                    {
                        taskList.Add(taskCreationData.Id);
                    }
                }
                else
                {
                    optionalTasks.Add(taskCreationData);
                }
            }

            // Caps the optional picks at the number available. If required types already exceed
            // the target, the value is negative and no optional type is chosen.
            taskTypesToChoose = Math.Min(taskTypesToChoose, optionalTasks.Count);

            while (taskTypesToChoose > 0)
            {
                // Removing the pick means each optional type is chosen at most once, though it may
                // still add several copies of its id.
                TaskCreationStaticData taskCreationData = RandomUtil.GetRandomObjectFromList(optionalTasks);
                optionalTasks.Remove(taskCreationData);

                for (int amountToChoose = ChooseRandomTaskCount(taskCreationData); amountToChoose > 0; amountToChoose--)
                {
                    taskList.Add(taskCreationData.Id);
                }

                taskTypesToChoose--;
            }

            return taskList;
        }

        /// <summary>
        /// Works out how many copies of a task to add from its bounds, using the absolute lower
        /// bound so required tasks, stored with a negative lower bound, still yield a positive
        /// minimum.
        /// </summary>
        private static int ChooseRandomTaskCount(TaskCreationStaticData taskData)
        {
            int min = Math.Abs(taskData.LowerBound);
            int max = taskData.UpperBound;

            // When both bounds are even the count is drawn in halves and doubled, so it stays
            // even. For LowerBound -2 and UpperBound 6, min is 2 and max is 6, and the result is
            // twice GetInt(1, 3). With bounds -1 and 4 the count comes straight from GetInt(1, 4)
            // and may be odd.
            bool canBeOddEvenOnly = ((min % 2 == 0) && (0 == (max % 2)));
            if (canBeOddEvenOnly)
            {
                return 2 * RandomUtil.GetInt(min / 2, max / 2);
            }
            else
            {
                return RandomUtil.GetInt(min, max);
            }
        }

        /// <summary>
        /// Walks the sim to a point within five units of position, preferring the spot nearest
        /// where the route starts, then turns it to face the target lot and leaves it idling. A
        /// failed route returns false at once, without turning or idling.
        /// </summary>
        static bool RouteOffLot(Sim actor, Vector3 position, Lot targetLot)
        {
            Route route = actor.CreateRoute();

            route.PlanToPointRadialRange(position, 0f, 5f, RouteDistancePreference.PreferNearestToRouteOrigin, RouteOrientationPreference.NoPreference, ulong.MaxValue, new int[1]);

            route.Plan();
            if (!actor.DoRoute(route)) return false;


            actor.RouteTurnToFace(targetLot.Position);

            actor.LoopIdle();

            return true;
        }

    }
}
