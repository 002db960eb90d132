/*
 * Runs a university mascot NPC's visit to a lot as a service situation. The constructor locates an
 * optional target object, sets up the worker's role, motives, outfit and mascot walk style, and
 * starts a broadcaster that gives nearby Sims the SchoolPride buff and takes it away again. The
 * visit first waits to route, then enters PerformingChildSituation. That state adds a work motive,
 * sends the mascot to the target object and sets an alarm that moves the visit to
 * HangAroundBeforeLeaving after kShiftTime hours. Dismissal goes straight to LeaveLot, while
 * firing goes through NPCIsFired, which plays a social chosen by liking before the mascot leaves.
 * CleanUp ends the broadcaster, clears the service's record for this lot and drops the walk style.
 */
using System;

using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.ActorSystems;

using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Academics
{
    public class UniversityMascotSituation : ServiceSituation
    {
        /// <summary>
        /// Returned by GetGeneralTuning and passed into the WaitToRoute and HangAroundBeforeLeaving
        /// states.
        /// </summary>
        [Tunable, TunableComment("Situation tuning class.  Contains tuning for arrival time, leaving time, etc.")]
        static ServiceSituation.Tuning kGeneralTuning = new ServiceSituation.Tuning ();
        
        /// <summary>
        /// Read when PerformingChildSituation sets its alarm; with the default of 4, the mascot
        /// moves on to HangAroundBeforeLeaving four Sim hours after performing begins.
        /// </summary>
        [Tunable, TunableComment("Number of Sim hours the mascot will work before seeing if the party is dead.")]
        static float kShiftTime = 4.0f;

        [Tunable, TunableComment("The reaction broadcaster for applying the SchoolPride buff when near the mascot.")]
        public static ReactionBroadcasterParams kMascotBroadcasterParams = new ReactionBroadcasterParams ();

        public virtual ServiceSituation.Tuning GetGeneralTuning
        {
            get { return kGeneralTuning; }
        }

        public static float ShiftTime
        {
            get { return kShiftTime; }
        }

        public GameObject TargetObject
        {
            get { return mTargetObject; }
        }

        /// <summary>
        /// Stays null when the constructor receives InvalidObjectGuid; in that case
        /// PushRouteToTargetObject forces no route.
        /// </summary>
        GameObject mTargetObject;
        /// <summary>
        /// Created in the constructor and ended in CleanUp, so the buff broadcast lasts for the
        /// whole visit.
        /// </summary>
        ReactionBroadcaster mMascotReactionBroadcaster;

        /// <summary>
        /// Does none of the worker setup that the full constructor performs.
        /// </summary>
        public UniversityMascotSituation()
            : base()
        {
        }

        public UniversityMascotSituation(Service service, Lot lot, Sim worker, int cost, ObjectGuid objectGuid)
            : base(service, lot, worker, cost)
        {
            // The object is looked up only for a valid guid.
            if (objectGuid != ObjectGuid.InvalidObjectGuid)
            {
                mTargetObject = GameObject.GetObject(objectGuid);
            }

            //  Role handles things like housework and reducing motives.
            Worker.AssignRole(this);

            //  The service sim is otherwise unoccupied
            Worker.Autonomy.Motives.MaxEverything();
            Worker.Autonomy.Motives.FreezeDecayEverythingExcept();
            Worker.Autonomy.AllowedToRunMetaAutonomy = false;

            InitializeStartingState();
            ScheduleSwitchWorkerToServiceOutfit();
            // Centred on the worker; ApplySchoolPrideBuff runs for Sims the broadcaster reacts to,
            // and RemoveSchoolPrideBuff takes the buff off again.
            mMascotReactionBroadcaster = new ReactionBroadcaster(worker, 
                kMascotBroadcasterParams, ApplySchoolPrideBuff, RemoveSchoolPrideBuff);
            Worker.RequestWalkStyle(Sim.WalkStyle.MascotWalk);
        }

        /// <summary>
        /// Sims without a BuffManager are skipped; the buff is tagged with the university mascot
        /// origin.
        /// </summary>
        public void ApplySchoolPrideBuff (Sim s, ReactionBroadcaster rb)
        {
            if (s != null && s.BuffManager != null)
            {
                s.BuffManager.AddElement (BuffNames.SchoolPride, Origin.FromUniversityMascot);
            }
        }

        public void RemoveSchoolPrideBuff (Sim s, ReactionBroadcaster rb)
        {
            if (s != null && s.BuffManager != null)
            {
                s.BuffManager.RemoveElement (BuffNames.SchoolPride);
            }
        }

        /// <summary>
        /// Greets the lot, then uses WaitToRoute, whose type arguments make
        /// PerformingChildSituation the state that follows routing.
        /// </summary>
        protected virtual void InitializeStartingState()
        {
            Worker.GreetSimOnLot(Lot);

            SetState(new WaitToRoute<UniversityMascotSituation, PerformingChildSituation<UniversityMascotSituation>>(this, GetGeneralTuning));
        }

        /// <summary>
        /// Always 0, whatever cost was passed to the constructor.
        /// </summary>
        public override int CostTotal()
        {
            return 0;
        }

        public override void SetToLeave()
        {
            NPCLeavingMessage(LeavingReason.NPCDismissed);
            SetState(new LeaveLot<UniversityMascotSituation>(this));
        }

        /// <summary>
        /// The base handling runs first; then NPCIsFired takes over to play the parting social.
        /// </summary>
        public override void SetToFire(Sim serviceSim, Sim firer)
        {
            base.SetToFire(serviceSim, firer);
            SetState(new NPCIsFired(firer, this));
        }

        /// <summary>
        /// Motives are restored before the worker is detached from the service. Clearing
        /// mDestroyWorkerOnExit keeps Exit from destroying the worker.
        /// </summary>
        public override void EndService()
        {
            RestoreMotives();

            //  The situation is done, and an actor deserves to be destroyed he better be home
            Worker.Service = null;
            mDestroyWorkerOnExit = false;
            Exit();
        }

        protected override void CleanUp()
        {
            if (mMascotReactionBroadcaster != null)
            {
                mMascotReactionBroadcaster.EndBroadcast();
                mMascotReactionBroadcaster = null;
            }

            UniversityMascot um = Service as UniversityMascot;
            // Tells the UniversityMascot service to drop what it keeps for this lot.
            um.CleanUpServiceInfo(Lot.LotId);
            // Undoes the walk style requested in the constructor.
            Worker.UnrequestWalkStyle(Sim.WalkStyle.MascotWalk);

            base.CleanUp();
        }

        public class PerformingChildSituation<T> : ChildSituation<T> where T : UniversityMascotSituation
        {
            /// <summary>
            /// Stays invalid until Init sets the alarm; both CleanUp and TimeUp check it before
            /// removing the alarm.
            /// </summary>
            AlarmHandle mTimeUpHandle = AlarmHandle.kInvalidHandle;

            PerformingChildSituation()
                : base()
            {
            }

            public PerformingChildSituation(T parent)
                : base(parent)
            {
            }

            /// <summary>
            /// Gives the worker relationships with the household and makes BeUniversityMascot its
            /// work motive. It then starts the shift alarm and routes the mascot. CleanUp removes
            /// the motive and resets WorkMotive to None.
            /// </summary>
            public override void Init(T parent)
            {
                Parent.AddRelationshipWithEverySimInHousehold();

                parent.Worker.Autonomy.Motives.CreateMotive(CommodityKind.BeUniversityMascot);
                parent.Worker.WorkMotive = CommodityKind.BeUniversityMascot;
                // Marked DeleteOnReset and owned by the worker.
                mTimeUpHandle = AlarmManager.AddAlarm(UniversityMascotSituation.kShiftTime, TimeUnit.Hours, new AlarmTimerCallback(TimeUp),
                    "Mascot Service Alarm", AlarmType.DeleteOnReset, parent.Worker);

                PushRouteToTargetObject();
            }

            protected override void CleanUp()
            {
                Parent.Worker.Autonomy.Motives.RemoveMotive(CommodityKind.BeUniversityMascot);
                Parent.Worker.WorkMotive = CommodityKind.None;
                if (mTimeUpHandle != AlarmHandle.kInvalidHandle) // it's moot at this point but just in case...
                {
                    AlarmManager.RemoveAlarm(mTimeUpHandle);
                }
                base.CleanUp();
            }

            private void PushRouteToTargetObject()
            {
                if (Parent.mTargetObject != null)
                {
                    // Forced at high priority, with the route limited to between 2 and 5 units
                    // from the target object.
                    Sim.RouteToObjectRadialRangeInteraction interaction = CreateSituationSpecificInteraction(Parent.mTargetObject, Parent.Worker,
                        Sim.RouteToObjectRadialRangeInteraction.Singleton, new InteractionPriority(InteractionPriorityLevel.High), null, null, null) as Sim.RouteToObjectRadialRangeInteraction;

                    interaction.MinRouteRadius = 2.0f;
                    interaction.MaxRouteRadius = 5.0f;

                    ForceSituationSpecificInteraction(Parent.Worker, interaction);
                }
            }

            private void TimeUp()
            {
                if (mTimeUpHandle != AlarmHandle.kInvalidHandle) // it's moot at this point but just in case...
                {
                    AlarmManager.RemoveAlarm(mTimeUpHandle);
                }
                // When the shift ends, the parent moves to HangAroundBeforeLeaving with the same
                // general tuning used for arrival.
                Parent.SetState(new HangAroundBeforeLeaving<T>(Parent, Parent.GetGeneralTuning));
            }
        }

        public class NPCIsFired : ChildSituation<UniversityMascotSituation>
        {
            Sim mFirer;

            NPCIsFired()
                : base()
            {
            }

            public NPCIsFired(Sim firer, UniversityMascotSituation parent)
                : base(parent)
            {
                mFirer = firer;
            }

            /// <summary>
            /// The first matching test wins: liking at or below 20 gives Insult, then liking of 50
            /// or more or a romantic relationship gives Cry on Shoulder, and anything else gives
            /// Chat. For example, liking 35 in a non-romantic relationship gives Chat, while liking
            /// 20 gives Insult even if the relationship is romantic.
            /// </summary>
            public override void Init(UniversityMascotSituation parent)
            {
                Relationship rel = Relationship.Get(parent.Worker, mFirer, true);
                if (rel.LTR.Liking <= 20f)
                {
                    SituationSocial.Definition definition = new SituationSocial.Definition("Insult", new String[0], null, false);
                    // The firer starts the social with the worker as target. OnFinished fills both
                    // callback slots, so the same leave-and-fire step follows whichever callback
                    // the interaction invokes.
                    ForceSituationSpecificInteraction(mFirer, parent.Worker, definition, null, OnFinished, OnFinished);
                    return;
                }
                else if (rel.LTR.Liking >= 50f || LTRData.Get(rel.LTR.CurrentLTR).IsRomantic)
                {
                    // Cry on shoulder interaction
                    SituationSocial.Definition definition = new SituationSocial.Definition("Cry on Shoulder", new String[0], null, false);
                    ForceSituationSpecificInteraction(mFirer, parent.Worker, definition, null, OnFinished, OnFinished);
                    return;
                }
                else
                {
                    SituationSocial.Definition definition = new SituationSocial.Definition("Chat", new String[0], null, false);
                    ForceSituationSpecificInteraction(mFirer, parent.Worker, definition, null, OnFinished, OnFinished);
                    return;
                }
            } 

            /// <summary>
            /// Posts the fired message, then sends the parent to LeaveLot, then tells the service
            /// to fire the Sim passed in as actor.
            /// </summary>
            public void OnFinished(Sim actor, float x)
            {
                Parent.NPCLeavingMessage(LeavingReason.NPCFired);
                Parent.SetState(new LeaveLot<UniversityMascotSituation>(Parent));
                Parent.Service.FireSim(actor);
            }
        }

    }
}
