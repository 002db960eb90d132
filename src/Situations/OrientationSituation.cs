/*
 * Runs a one-time university orientation event on a fixed lot. PostWorldLoad sets a non-persisted
 * daily alarm, but only on the first trip day and before kScheduleHour. That alarm creates the
 * situation on the orientation lot. StartOrientation switches the lot markers to the orientation
 * layout and sends sims to the student services booths. It also gives them an Orientation motive
 * and a role, records their ids, and may request the mascot. The persisted end alarm moves to
 * EndOrientation, which undoes motives, roles and map tags and exits. A later alarm then puts the
 * markers back to the common layout.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Objects;
using Sims3.SimIFace;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Core;
using Sims3.UI;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.MapTags;

namespace Sims3.Gameplay.Situations
{
    public class OrientationSituation : RootSituation
    {
        #region Attributes

        /// <summary>
        /// Handle of the startup alarm. It is shared across loads and cleared before any
        /// reschedule, so only one startup alarm is ever pending.
        /// </summary>
        protected static AlarmHandle sStartOrientationAlarm = AlarmHandle.kInvalidHandle;

        [Tunable]
        [TunableComment("Duration of Orientation in Sim Hours")]
        static float kDurationOfOrientation = 8.0f;

        [TunableComment("Duration after Orientation ends that the orientation objects will be cleaned up.")]
        [Tunable]
        static float kDurationAfterOrientationTillCleanup = 6.0f;

        [Tunable]
        [TunableComment("Number of Professors to force show up if not enough sims show up to the lot. Professors Take Priority to show up before students.")]
        static int kNumberOfProfessorsToFillLot = 3;

        [Tunable]
        [TunableComment("Number of Students to force show up if not enough sims show up to the lot")]
        static int kNumberOfStudentsToFillLot = 9;

        [Tunable]
        [TunableComment("Hour Orientation will start")]
        static float kScheduleHour = 9.0f;

        /// <summary>
        /// Identifies the lot looked up in ScheduleTodaysOrientation and checked against in
        /// GoToOrientation.Run.
        /// </summary>
        [TunableComment("Lotid For the Quad. This is pulled out of worldbuilder")]
        [Tunable]
        static ulong kOrientationLotId = 6765814351344193952;

        [Tunable]
        [TunableComment("Summon Mascot Service to Lot.")]
        static bool kSummonMascotViaService = false;

        /// <summary>
        /// Booths found on the lot when orientation starts. They are passed to each GoToOrientation
        /// so every attendee picks from the same set.
        /// </summary>
        protected IStudentServicesBooth[] mOrientationRouteTarget;
        /// <summary>
        /// Holds the end-of-orientation alarm first and is then reused for the cleanup alarm.
        /// </summary>
        protected AlarmHandle mOrientationAlarm = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// Ids, not Sim references, are persisted, so EndOrientation has to look each one up again.
        /// Sims may no longer exist by then.
        /// </summary>
        [Persistable]
        protected List<ulong> mAttendingOrientation = new List<ulong>();

        #endregion

        #region Sub-Classes

        class StartOrientation : ChildSituation<OrientationSituation>
        {
            protected StartOrientation()
            { }

            public StartOrientation(OrientationSituation parent)
                : base(parent)
            { }

            /// <summary>
            /// The end alarm is AlwaysPersisted, so orientation still ends after
            /// kDurationOfOrientation hours (8 by default) even across a save and load.
            /// </summary>
            public override void Init(OrientationSituation parent)
            {
                Parent.SetOrientation(true);

                Parent.mOrientationAlarm = AlarmManager.AddAlarm(kDurationOfOrientation, TimeUnit.Hours, EndOrientation,
                        "End of Orientation Alarm", AlarmType.AlwaysPersisted, parent.Lot);
                PlumbBob.SelectedActor.ShowTNSIfSelectable(TNSNames.OrientationStarting);
                // The route target is set only when booths exist. Otherwise it stays null, and
                // each GoToOrientation then searches the lot itself.
                IStudentServicesBooth[] routeTarget = Lot.GetObjects<IStudentServicesBooth>();
                if ((routeTarget != null) && (routeTarget.Length > 0))
                {
                    Parent.mOrientationRouteTarget = routeTarget;
                }

                // Only selectable household members with an academic career are sent, and each
                // also gets a map tag pointing to the lot.
                foreach(Sim sim in PlumbBob.SelectedActor.Household.Sims)
                {
                    if (sim.IsSelectable)
                    {
                        if (sim.OccupationAsAcademicCareer != null)
                        {
                            SendToOrientation(sim);
                            OrientationMapTag maptag = new OrientationMapTag(parent.Lot, sim);
                            sim.MapTagManager.AddTag(maptag);
                        }
                    }
                }

                // Sims already standing on the lot join without being routed. Their ids are
                // recorded so EndOrientation can undo their motive and role.
                IEnumerable<Sim> sims = Lot.GetSims();
                foreach (Sim sim in sims )
                {
                    Parent.mAttendingOrientation.Add(sim.SimDescription.SimDescriptionId);
                    sim.Motives.CreateMotive(CommodityKind.Orientation);
                    sim.AssignRole(Parent);
                }
                
                // The mascot is requested only when the tunable allows it, a mascot instance
                // exists and booths were found. One booth is picked at random as its destination.
                if ( kSummonMascotViaService && UniversityMascot.Instance != null && parent.mOrientationRouteTarget != null )
                {
                    ObjectGuid addDestination = RandomUtil.GetRandomObjectFromList<IStudentServicesBooth>(parent.mOrientationRouteTarget).ObjectId;
                    UniversityMascot.Instance.MakeServiceRequest(this.Lot, true, addDestination, UniversityMascot.UniversityMascotServiceInformation.SituationType.kMascotOrientation);    
                }

                // With defaults this is 3 + 9 = 12. If only 5 sims were recorded, the fill loop
                // still sends up to 12 more NPCs, because its own counters start at zero.
                int fillAmount = kNumberOfProfessorsToFillLot + kNumberOfStudentsToFillLot;
                // fill the lot with npcs if we didn't have enough..
                if ( Parent.mAttendingOrientation.Count < fillAmount )
                {

                    int professorCount = 0;
                    int studentCount = 0;

                    // Only NPC academic sims that are instantiated, not selectable and not
                    // performing a service are used. The walk stops once the two counters together
                    // reach fillAmount.
                    foreach (ulong npcid in AcademicCareer.sAcademicSims)
                    {
                        if ( professorCount+studentCount >= fillAmount )
                            break;
                        {
                            SimDescription sim = SimDescription.Find(npcid);
                            if (sim != null)
                            {
                                Sim instance = sim.CreatedSim;
                                if (instance != null)
                                {
                                    AcademicCareer career = instance.Occupation as AcademicCareer;
                                    if (!instance.IsPerformingAService && (career != null) && (!instance.IsSelectable))
                                    {
                                        // A professor beyond the professor cap falls through to
                                        // the student branch. With the default caps, a fourth
                                        // professor can take one of the 9 student slots.
                                        if ((career.IsProfessor == true) && (professorCount < kNumberOfProfessorsToFillLot))
                                        {
                                            professorCount++;
                                            SendToOrientation(instance);
                                        }
                                        else if (studentCount < kNumberOfStudentsToFillLot)
                                        {
                                            studentCount++;
                                            SendToOrientation(instance);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Forces a required-priority GoToOrientation on the sim. It then adds the motive,
            /// records the id and assigns the role, the same steps used for sims already on the
            /// lot.
            /// </summary>
            private void SendToOrientation(Sim npc)
            {
                GoToOrientation goToOrientation = GoToOrientation.Singleton.CreateInstance(Lot, npc,
                    new InteractionPriority(InteractionPriorityLevel.RequiredNPCBehavior), false, true) as GoToOrientation;
                goToOrientation.mOrientationRouteTarget = Parent.mOrientationRouteTarget;
                ForceSituationSpecificInteraction(npc, goToOrientation);
                npc.Motives.CreateMotive(CommodityKind.Orientation);
                Parent.mAttendingOrientation.Add(npc.SimDescription.SimDescriptionId);
                npc.AssignRole(Parent);
            }

            /// <summary>
            /// Alarm callback: it replaces the start state with EndOrientation.
            /// </summary>
            internal void EndOrientation()
            {
                Parent.SetState(new EndOrientation(Parent));
            }

        }

        class EndOrientation : ChildSituation<OrientationSituation>
        {
            protected EndOrientation()
            { }

            public EndOrientation(OrientationSituation parent)
                : base(parent)
            { }

            public override void Init(OrientationSituation parent)
            {
                // The end alarm is removed and cleared before the same field receives the cleanup
                // alarm.
                AlarmManager.RemoveAlarm(Parent.mOrientationAlarm);
                Parent.mOrientationAlarm = AlarmHandle.kInvalidHandle;

                // sim may have been deleted..
                foreach (ulong sim in Parent.mAttendingOrientation)
                {
                    SimDescription instance = SimDescription.Find(sim);
                    if (instance != null)
                    {
                        Sim simInstance = instance.CreatedSim;
                        if (simInstance != null)
                        {
                            simInstance.Motives.RemoveMotive(CommodityKind.Orientation);
                            simInstance.RemoveRole(parent);
                        }
                    }
                }

                // remove all the maptags.. ideally we'd want to check if they are participants as well but 
                // that shouldn't work like that for higher complexity situations:
                foreach (Sim sim in PlumbBob.SelectedActor.Household.Sims)
                {
                    if (sim.IsSelectable)
                    {
                        sim.MapTagManager.RemoveMapTagsOfType(MapTagType.OrientationMapTag);
                    }
                }

                // A fresh empty list is left, so the persisted field is never null after
                // orientation ends.
                Parent.mAttendingOrientation.Clear();
                Parent.mAttendingOrientation = null;
                Parent.mAttendingOrientation = new List<ulong>();
                // Markers keep the orientation layout for kDurationAfterOrientationTillCleanup
                // hours (6 by default). This alarm, set before Exit, then restores them.
                Parent.mOrientationAlarm = AlarmManager.AddAlarm(kDurationAfterOrientationTillCleanup, TimeUnit.Hours, ClearOrientationObjects,
                        "Clean up Orientation Alarm", AlarmType.AlwaysPersisted, parent.Lot);

                Exit(); //Situation complete!
            }

            //on second alarm
            internal void ClearOrientationObjects()
            {
                // Switches every EventLotMarker back to the common layout.
                Parent.SetOrientation(false);
            }

        }

        /// <summary>
        /// Routing interaction pushed on each attendee. Its Definition test always passes, so
        /// nothing blocks it.
        /// </summary>
        public class GoToOrientation : Interaction<Sim, Lot>
        {
            public IStudentServicesBooth[] mOrientationRouteTarget = null;
            private IStudentServicesBooth mThisRouteTarget = null;

            protected override bool Run()
            {
                bool success = false;

                // When no booth list was passed in, the booths are looked up on the target lot.
                if (mOrientationRouteTarget == null)
                {
                    mOrientationRouteTarget = Target.GetObjects<IStudentServicesBooth>();
                }

                if ((mOrientationRouteTarget != null) && (mOrientationRouteTarget.Length > 0))
                {
                    mThisRouteTarget = RandomUtil.GetRandomObjectFromList<IStudentServicesBooth>(mOrientationRouteTarget);
                }

                if (mThisRouteTarget != null)
                {
                    // Routing is tried within 7 units of the chosen booth, then within 10. If both
                    // fail and the sim is not on the orientation lot, it is routed to that lot.
                    success = Actor.RouteToObjectRadius(mThisRouteTarget, 7.0f);
                    if (success == false)
                    {
                        success = Actor.RouteToObjectRadius(mThisRouteTarget, 10.0f);
                    }

                    if (success == false)
                    {
                        if (Actor.LotCurrent.LotId != kOrientationLotId)
                        {
                            success = Actor.RouteToLot(kOrientationLotId);
                        }
                    }
                }

                // Whenever a booth was chosen, Run returns the result of pushing the sim to the
                // booth's freebie, whatever the routing result was.
                if (mThisRouteTarget != null)
                {
                    success = mThisRouteTarget.PushSimToFreebie(this, this.Actor);
                }

                return success;
            }
         

            public static readonly InteractionDefinition Singleton = new Definition();
            private sealed class Definition : InteractionDefinition<Sim, Lot, GoToOrientation>
            {
                protected override bool Test(Sim a, Lot target, bool isAutonomous,
                    ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }

        #endregion

        #region Constructor for Auto Creation

        OrientationSituation()
        { }

        /// <summary>
        /// A new situation starts straight in StartOrientation, so creating it is what begins
        /// orientation.
        /// </summary>
        OrientationSituation(Lot lot) : base(lot)
        {
            SetState(new StartOrientation(this));
        }

        public static OrientationSituation Create(Lot lot)
        {
            OrientationSituation orientationSituation = new OrientationSituation(lot);

            return orientationSituation;
        }
   
        #endregion

        #region Methods

        /// <summary>
        /// Returns true only if the lot has at least one EventLotMarker. True selects Layout.One,
        /// and false selects Layout.Common.
        /// </summary>
        private bool SetOrientation(bool value)
        {
                EventLotMarker.Layout layoutMode = EventLotMarker.Layout.Common;

                if (value)
                {
                    layoutMode = EventLotMarker.Layout.One;
                }

                EventLotMarker[] lotMarkers = Lot.GetObjects<EventLotMarker>();
                bool success = false;
                if (lotMarkers != null)
                {
                    foreach (EventLotMarker lotMarker in lotMarkers)
                    {
                        lotMarker.UpdateLayout(layoutMode);
                        success = true;
                    }
                }
                return success;
        }

        /// <summary>
        /// Left empty: attendees are tracked by id and checked with SimDescription.Find when
        /// orientation ends.
        /// </summary>
        protected override void OnParticipantDeleted(Sim participant)
        {
        }

        #endregion

        /// <summary>
        /// The startup alarm is NeverPersisted, so it is set again on each world load. Clearing the
        /// old handle first stops a load from leaving two alarms.
        /// </summary>
        public static void PostWorldLoad()
        {

            // Clear all the old orientation alarms before scheduling a new one:
            if (sStartOrientationAlarm != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.Global.RemoveAlarm(sStartOrientationAlarm);
                sStartOrientationAlarm = AlarmHandle.kInvalidHandle;
            }

            // Scheduling happens only in the University world, with ProductVersion.EP9 installed,
            // on trip day 1 and before kScheduleHour. Loading at hour 10 of day 1, with the
            // default 9, schedules nothing.
            if ((GameUtils.GetCurrentWorld() == WorldName.University)
                && (GameUtils.IsInstalled(ProductVersion.EP9))
                && ((GameStates.CurrentDayOfTrip == 1) && (SimClock.HoursPassedOfDay < kScheduleHour)))
            {
                sStartOrientationAlarm = AlarmManager.Global.AddAlarmDayNonRepeating(kScheduleHour, DaysOfTheWeek.All, ScheduleTodaysOrientation, "Orientation Startup", AlarmType.NeverPersisted, null);
            }
        }

        /// <summary>
        /// Removes the startup alarm on world shutdown so no stale handle is left for the next
        /// world.
        /// </summary>
        public static void PostWorldShutdown()
        {
            AlarmManager.Global.RemoveAlarm(sStartOrientationAlarm);
            sStartOrientationAlarm = AlarmHandle.kInvalidHandle;
        }

        /// <summary>
        /// The alarm clears its own handle first, so later PostWorldLoad calls do not try to remove
        /// an alarm that has already fired.
        /// </summary>
        static void ScheduleTodaysOrientation()
        {
            AlarmManager.Global.RemoveAlarm(sStartOrientationAlarm);
            sStartOrientationAlarm = AlarmHandle.kInvalidHandle;

            // If the lot is not found, no orientation is created for that day.
            Lot lot = LotManager.GetLot(kOrientationLotId);
            if (lot != null)
            {
                OrientationSituation.Create(lot);
            }
        }

    }
}
