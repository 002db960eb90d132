/*
 * Runs a visit by a time traveler NPC to a lot as a state machine of child situations. Create
 * files a request with the TimeTraveler service; once a worker is assigned, the constructor reads
 * the requesting sim and the optional portal from that service's request table, keyed by lot id,
 * prepares the worker and enters WaitToRoute. WaitToRoute forces the appear interaction, whose
 * completion moves to PerformingChildSituation; that state's alarm later switches to TriggerLeave,
 * which forces the leave interaction ending in EndService. Firing goes through NPCIsFired instead.
 * The statue type and social name on TimeTraveler.Instance are set by
 * SendHolographicTimeTravelerToSim and read and reset by the appear interaction.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.TimeTravel;
using Sims3.SimIFace;
using Sims3.UI;
using Responder = Sims3.Gameplay.UI.Responder;

namespace Sims3.Gameplay.Services
{
    public class TimeTravelerSituation : ServiceSituation
    {
        /// <summary>
        /// One tuning object shared by every instance, returned through GetGeneralTuning.
        /// </summary>
        [Tunable]
        [TunableComment("Situation tuning class.  Contains tuning for arrival time, leaving time, etc.")]
        private static ServiceSituation.Tuning kGeneralTuning = new ServiceSituation.Tuning();

        /// <summary>
        /// Hours until PerformingChildSituation first checks whether to leave, and the delay
        /// re-armed when TimeUp finds the portal broken while the worker is not socializing.
        /// </summary>
        [TunableComment("Number of Sim hours the time traveler will work before seeing if the party is dead - TQV")]
        [Tunable]
        private static float kShiftTime = 4f;

        /// <summary>
        /// Minutes used instead of kShiftTime when TimeUp finds the worker socializing, so the
        /// departure is put off in short steps until the social ends.
        /// </summary>
        [Tunable]
        [TunableComment("Number of Sim mins the time traveler will wait before leaving after he is done socializing - TQV")]
        private static float kSocialWaitTime = 5f;

        /// <summary>
        /// Resolved from the lot's request entry; it is the teleport target for portal-less
        /// arrivals, the target of the almanac handover and the sim forced into the arrival social.
        /// </summary>
        private GameObject mSimRequestingService;

        /// <summary>
        /// Stays null when the request named no portal; a null portal makes the appear and leave
        /// interactions teleport instead of animating through a portal.
        /// </summary>
        private GameObject mTimePortal;

        /// <summary>
        /// Copied in CleanUp so the dispose callback can still find the description after the
        /// worker object is gone.
        /// </summary>
        private ulong mTimeTravelerId;


        /// <summary>
        /// Leaves every field at its default; the setup that a running visit needs happens only in
        /// the other constructor.
        /// </summary>
        public TimeTravelerSituation()
        {
        }

        public TimeTravelerSituation(Service service, Lot lot, Sim worker, int cost, ObjectGuid objectGuid)
            : base(service, lot, worker, cost)
        {
            TimeTraveler.TimeTravelerServiceInformation timeTravelerServiceInformation;
            // Reads the entry for this lot from the service's request table; CleanUp removes the
            // same entry.
            TimeTraveler.Instance.mTimeTravelerServiceRequests.TryGetValue(lot.LotId, out timeTravelerServiceInformation);
            this.mSimRequestingService = GameObject.GetObject(timeTravelerServiceInformation.mRequestingSimGuid);
            // SendHolographicTimeTravelerToSim passes InvalidObjectGuid, so holographic visits
            // keep mTimePortal null.
            if (timeTravelerServiceInformation.mTimePortalGuid != ObjectGuid.InvalidObjectGuid)
            {
                this.mTimePortal = GameObject.GetObject(timeTravelerServiceInformation.mTimePortalGuid);
            }

            // Maxes every motive, then freezes decay with an empty exception list so no motive
            // drops for the visit; EndService restores them through RestoreMotives.
            this.Worker.AssignRole(this);
            this.Worker.Autonomy.Motives.MaxEverything();
            this.Worker.Autonomy.Motives.FreezeDecayEverythingExcept(new CommodityKind[0]);
            this.Worker.Autonomy.AllowedToRunMetaAutonomy = false;
            this.Worker.CanBeFired = false;
            this.Worker.EnableSocialsOnSim();
            // Checked first so the hidden trait is added only once to a worker that already
            // carries it.
            if (!this.Worker.SimDescription.TraitManager.HasElement(TraitNames.FutureSim))
            {
                this.Worker.SimDescription.TraitManager.AddHiddenElement(TraitNames.FutureSim);
            }

            // The state is set before the outfit switch is scheduled; WaitToRoute.Init forces the
            // appear interaction at once.
            base.SetState(new TimeTravelerSituation.WaitToRoute(this));
            ScheduleSwitchWorkerToServiceOutfit();
            // Stamps the visit start time on the service object.
            TimeTraveler timeTraveler = service as TimeTraveler;
            timeTraveler.mTimeServiceStarted = SimClock.CurrentTime();
        }

        /// <summary>
        /// Exposes the shared static tuning instead of per-instance values.
        /// </summary>
        public virtual ServiceSituation.Tuning GetGeneralTuning
        {
            get
            {
                return TimeTravelerSituation.kGeneralTuning;
            }
        }

        /// <summary>
        /// Read by PerformingChildSituation to schedule its alarms, in hours.
        /// </summary>
        public static float ShiftTime
        {
            get
            {
                return TimeTravelerSituation.kShiftTime;
            }
        }

        /// <summary>
        /// Read by TimeUp when it re-arms while the worker is socializing, in minutes.
        /// </summary>
        public static float SocialWaitTime
        {
            get
            {
                return TimeTravelerSituation.kSocialWaitTime;
            }
        }

        public GameObject SimRequestingService
        {
            get
            {
                return this.mSimRequestingService;
            }
        }

        public GameObject TimePortal
        {
            get
            {
                return this.mTimePortal;
            }
        }

        /// <summary>
        /// Returns false when the service does not exist, when the lot already has a pending
        /// request or when a sim is already assigned to the lot; otherwise it files the request and
        /// returns true. This keeps at most one request per lot that the service can see.
        /// </summary>
        public static bool Create(Lot lot, ObjectGuid simRequestingService, ObjectGuid timePortal)
        {
            if (TimeTraveler.Instance != null)
            {
                if (TimeTraveler.Instance.IsServiceRequested(lot) || TimeTraveler.Instance.IsAnySimAssignedToLot(lot))
                {
                    return false;
                }

                TimeTraveler.Instance.MakeServiceRequest(lot, true, simRequestingService, timePortal);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The visit is free; the total is always 0 whatever cost the constructor received.
        /// </summary>
        public override int CostTotal()
        {
            return 0;
        }

        /// <summary>
        /// Posts the dismissal message first, then switches to TriggerLeave so the worker departs
        /// through the leave interaction.
        /// </summary>
        public override void SetToLeave()
        {
            base.NPCLeavingMessage(LeavingReason.NPCDismissed);
            base.SetState(new TimeTravelerSituation.TriggerLeave(this));
        }

        /// <summary>
        /// After the base handling, the firer is handed to NPCIsFired, which picks a parting social
        /// from their relationship.
        /// </summary>
        public override void SetToFire(Sim serviceSim, Sim firer)
        {
            base.SetToFire(serviceSim, firer);
            base.SetState(new TimeTravelerSituation.NPCIsFired(firer, this));
        }

        /// <summary>
        /// Undoes the motive changes from the constructor, detaches the service and flags the
        /// worker to be destroyed on exit before calling Exit. TeleportAway and TimeTravelerLeave
        /// both end here.
        /// </summary>
        public override void EndService()
        {
            base.RestoreMotives();
            this.Worker.Service = null;
            this.mDestroyWorkerOnExit = true;
            this.Exit();
        }

        /// <summary>
        /// The id is captured before base.CleanUp, and pack-up is deferred to the worker's
        /// ObjectDisposed event, which mDestroyWorkerOnExit leads to. Removing the request entry
        /// lets Create accept a new request for this lot.
        /// </summary>
        protected override void CleanUp()
        {
            this.mTimeTravelerId = this.Worker.SimDescription.SimDescriptionId;
            this.Worker.ObjectDisposed += this.CleanUpTimeTravelerDescCallback;
            TimeTraveler.Instance.mTimeTravelerServiceRequests.Remove(this.Lot.LotId);
            base.CleanUp();
        }

        /// <summary>
        /// Finds the description by the stored id rather than through Worker, and does nothing if
        /// no description with that id exists any more.
        /// </summary>
        private void CleanUpTimeTravelerDescCallback(GameObject objectToDispose)
        {
            SimDescription simDescription = SimDescription.Find(this.mTimeTravelerId);
            if (simDescription != null)
            {
                simDescription.StartPackUpToMiniSimDescriptionTask();
            }
        }

        /// <summary>
        /// Completion callback of the forced appear interaction. The almanac is handed over only on
        /// the first arrival through a portal that has not yet been summoned; the flag is set
        /// before queuing, so later arrivals skip it. Portal-less visits never give it. The state
        /// moves to PerformingChildSituation in every case.
        /// </summary>
        public void OnAppearComplete(Sim actor, float x)
        {
            ITimePortal timePortal = this.TimePortal as ITimePortal;
            if (timePortal != null && !timePortal.HasTimeTravelerBeenSummoned())
            {
                timePortal.SetTimeTravelerSummoned();
                TimeTravelerSituation.GiveAlmanac.Definition interactionDefinition = new TimeTravelerSituation.GiveAlmanac.Definition();
                // The worker gives the almanac to the requesting sim at critical NPC priority. If
                // AddNext refuses the instance, it is cleaned up so it is not left dangling.
                InteractionInstance interactionInstance = interactionDefinition.CreateInstance(this.SimRequestingService, this.Worker, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), false, false);
                if (interactionInstance != null && !this.Worker.InteractionQueue.AddNext(interactionInstance))
                {
                    interactionInstance.Cleanup();
                }

            }

            base.SetState(new TimeTravelerSituation.PerformingChildSituation<TimeTravelerSituation>(this));
        }

        /// <summary>
        /// Left empty; all teardown for a departure is done inside TimeTravelerLeave itself.
        /// </summary>
        public void OnLeaveComplete(Sim actor, float x)
        {
        }

        /// <summary>
        /// Fallback exit used when the worker cannot leave through a portal. It plays a one-shot
        /// effect at the actor, fades it out, ends the service, clears the description's service
        /// and removes the TimeTraveler buff. It always returns true.
        /// </summary>
        public bool TeleportAway(Sim actor, TimeTravelerSituation situation)
        {
            VisualEffect visualEffect = VisualEffect.Create("repoTeleport");
            visualEffect.SetPosAndOrient(actor.Position, actor.ForwardVector, actor.UpVector);
            visualEffect.SubmitOneShotEffect(VisualEffect.TransitionType.HardTransition);
            actor.FadeOut();
            this.EndService();
            situation.Worker.SimDescription.Service = null;
            actor.BuffManager.RemoveElement(BuffNames.TimeTraveler);
            return true;
        }

        /// <summary>
        /// Requests a portal-less visit to the sim's home lot. Only when Create accepts it are the
        /// statue type and social name stored on the shared service, for TimeTravelerAppear and
        /// PushSocial to use; a refused request leaves values from any earlier call in place.
        /// </summary>
        public static bool SendHolographicTimeTravelerToSim(Sim sim, string social, TimeStatueType type)
        {
            bool result = TimeTravelerSituation.Create(sim.LotHome, sim.ObjectId, ObjectGuid.InvalidObjectGuid);
            if (TimeTraveler.Instance != null && result)
            {
                TimeTraveler.Instance.mTimeStatueType = type;
                TimeTraveler.Instance.mTimeTravelerSocial = social;
            }

            return result;
        }

        /// <summary>
        /// The visiting phase; it ends only when TimeUp switches the parent to TriggerLeave.
        /// </summary>
        public class PerformingChildSituation<T> : ChildSituation<T> where T : TimeTravelerSituation
        {
            /// <summary>
            /// Holds the single pending TimeUp alarm; TimeUp removes it before arming a new one.
            /// </summary>
            private AlarmHandle mTimeUpHandle = AlarmHandle.kInvalidHandle;

            public PerformingChildSituation(T parent)
                : base(parent)
            {
            }

            private PerformingChildSituation()
            {
            }

            /// <summary>
            /// Adds the BeTimeTraveler motive as the worker's work motive, sets the visit to
            /// socializing and arms TimeUp after ShiftTime hours. The alarm is tied to the worker
            /// and deleted on reset.
            /// </summary>
            public override void Init(T parent)
            {
                T parent2 = this.Parent;
                parent2.AddRelationshipWithEverySimInHousehold();
                parent.Worker.Autonomy.Motives.CreateMotive(CommodityKind.BeTimeTraveler);
                parent.Worker.WorkMotive = CommodityKind.BeTimeTraveler;
                VisitSituation.SetVisitToSocializing(parent.Worker);
                this.mTimeUpHandle = AlarmManager.AddAlarm(TimeTravelerSituation.ShiftTime, TimeUnit.Hours, new AlarmTimerCallback(this.TimeUp), "Time Traveler Service Alarm", AlarmType.DeleteOnReset, parent.Worker);
            }

            /// <summary>
            /// Reverses Init and removes any alarm still pending, so a state change made before
            /// TimeUp does not leave it firing on a finished state.
            /// </summary>
            protected override void CleanUp()
            {
                this.Parent.Worker.Autonomy.Motives.RemoveMotive(CommodityKind.BeTimeTraveler);
                this.Parent.Worker.WorkMotive = CommodityKind.None;
                this.Parent.Worker.SimDescription.ShowSocialsOnSim = false;
                if (this.mTimeUpHandle != AlarmHandle.kInvalidHandle)
                {
                    AlarmManager.RemoveAlarm(this.mTimeUpHandle);
                }

                base.CleanUp();
            }

            /// <summary>
            /// Decides whether to leave. If the worker is socializing, it re-arms for
            /// SocialWaitTime minutes; else if there is a portal and it is broken, it re-arms for
            /// ShiftTime hours; otherwise it switches to TriggerLeave. With defaults, a broken
            /// portal at hour 4 is checked again at hour 8, and a portal-less visit leaves at hour
            /// 4 unless a social is in progress.
            /// </summary>
            private void TimeUp()
            {
                if (this.mTimeUpHandle != AlarmHandle.kInvalidHandle)
                {
                    AlarmManager.RemoveAlarm(this.mTimeUpHandle);
                }

                T parent = this.Parent;
                ITimePortal timePortal = parent.TimePortal as ITimePortal;
                if (timePortal != null && timePortal.IsBroken || (this.Parent.Worker.IsSocializing))
                {
                    if (this.Parent.Worker.IsSocializing)
                    {
                        this.mTimeUpHandle = AlarmManager.AddAlarm(TimeTravelerSituation.SocialWaitTime, TimeUnit.Minutes, new AlarmTimerCallback(this.TimeUp), "Time Traveler Service Alarm", AlarmType.DeleteOnReset, this.Parent.Worker);
                        return;
                    }

                    this.mTimeUpHandle = AlarmManager.AddAlarm(TimeTravelerSituation.ShiftTime, TimeUnit.Hours, new AlarmTimerCallback(this.TimeUp), "Time Traveler Service Alarm", AlarmType.DeleteOnReset, this.Parent.Worker);
                    return;
                }

                T parent2 = this.Parent;
                parent2.SetState(new TimeTravelerSituation.TriggerLeave(this.Parent));
            }
        }

        /// <summary>
        /// Arrival interaction forced on the worker by WaitToRoute; it either brings the worker out
        /// of the portal or teleports it to the requesting sim.
        /// </summary>
        private sealed class TimeTravelerAppear : Interaction<Sim, Sim>
        {
            /// <summary>
            /// Percent chance from 0 to 100; the default of 50 gives a buff on about half of portal
            /// arrivals.
            /// </summary>
            [Tunable]
            [TunableComment("Range: 0-100.  Description: Chance that the time traveler will get a Cause & Effect buff.")]
            private static float kChanceOfCauseAndEffectBuff = 50f;

            /// <summary>
            /// List a buff is drawn from when the chance roll succeeds on a portal arrival.
            /// </summary>
            [TunableComment("Range: Buffs.  Description: Cause and Effect buffs the Time Traveler might get.")]
            [Tunable]
            private static BuffNames[] kCauseAndEffectBuffs = new BuffNames[] { BuffNames.Sleepy };

            /// <summary>
            /// Cached in Run so the animation event handlers can reach the portal.
            /// </summary>
            private ITimePortal mPortal;

            public static readonly InteractionDefinition Singleton = new TimeTravelerSituation.TimeTravelerAppear.Definition();

            /// <summary>
            /// Alarm on the requesting sim that runs PushSocial for portal-less arrivals.
            /// </summary>
            private AlarmHandle mTimeUpHandle = AlarmHandle.kInvalidHandle;

            /// <summary>
            /// With a portal, the worker is placed in the portal and animated out. Without one, it
            /// is teleported to the requesting sim, with a social queued for 5 minutes later. The
            /// Cause and Effect lesson fires unless a statue type was pending. It returns true even
            /// if no situation is found.
            /// </summary>
            protected override bool Run()
            {
                bool crowdReact = false;
                TimeTravelerSituation timeTravelerSituation = ServiceSituation.FindServiceSituationInvolving(Actor) as TimeTravelerSituation;
                if (timeTravelerSituation != null)
                {
                    this.mPortal = (timeTravelerSituation.TimePortal as ITimePortal);
                    if (this.mPortal != null)
                    {
                        // Positioning inside the portal's containment slot before the fade-in
                        // makes the worker appear to emerge from the portal.
                        Actor.SetPosition(((IGameObject)this.mPortal).GetSlotPosition(Slot.ContainmentSlot_0));
                        Actor.SetForward(((IGameObject)this.mPortal).GetForwardOfSlot(Slot.ContainmentSlot_0));
                        if (RandomUtil.RandomChance(TimeTravelerSituation.TimeTravelerAppear.kChanceOfCauseAndEffectBuff))
                        {
                            Actor.BuffManager.AddElement(TimeTravelerSituation.TimeTravelerAppear.kCauseAndEffectBuffs[RandomUtil.GetInt(TimeTravelerSituation.TimeTravelerAppear.kCauseAndEffectBuffs.Length - 1)], Origin.None);
                        }

                        Actor.FadeIn(false, 2f);
                        StandardEntry();
                        EnterStateMachine("timeportal", "Enter", "x");
                        SetActor("portal", this.mPortal);
                        // Handlers are attached before the jump-out animation so its events reach
                        // them; event 121 fires once, while event 201 stays attached and may shake
                        // the camera more than once.
                        AddOneShotScriptEventHandler(121u, new SacsEventHandler(this.StepBackEvent));
                        AddPersistentScriptEventHandler(201u, new SacsEventHandler(this.CameraShakeEvent));
                        AnimateSim("Jump Out");
                        AnimateSim("Exit");
                        // The summoned flag is still unset on the first arrival, because
                        // OnAppearComplete sets it only after this interaction finishes, so the
                        // extra animation plays only that first time.
                        if (!this.mPortal.HasTimeTravelerBeenSummoned())
                        {
                            Actor.PlaySoloAnimation("a_timeTraveler_adventurous_x", ProductVersion.EP11);
                        }

                        StandardExit();
                    }
                    else
                    {
                        TimeTraveler.TeleportTimeTravelerToSim(timeTravelerSituation.SimRequestingService, Actor, timeTravelerSituation.Lot);
                        Sim sim = timeTravelerSituation.SimRequestingService as Sim;
                        if (sim != null)
                        {
                            // A pending statue type marks a statue-triggered visit; it is reset to
                            // Undefined here so the next visit does not inherit it.
                            if (TimeTraveler.Instance != null && TimeTraveler.Instance.mTimeStatueType != TimeStatueType.Undefined)
                            {
                                crowdReact = true;
                                TimeTraveler.Instance.mTimeStatueType = TimeStatueType.Undefined;
                            }

                            // The alarm is registered on the requesting sim, so PushSocial later
                            // removes it through that same sim.
                            this.mTimeUpHandle = sim.AddAlarm(5f, TimeUnit.Minutes, new AlarmTimerCallback(this.PushSocial), "Time Traveler Service Spawn Alarm for Socials", AlarmType.DeleteOnReset);
                            Actor.BuffManager.AddElement(BuffNames.TimeTraveler, Origin.None);
                        }
                        Actor.FadeIn(false, 2f);
                    }

                    // Only visits that were not statue-triggered show the Cause and Effect lesson.
                    if (!crowdReact)
                    {
                        Tutorialette.TriggerLesson(Lessons.CauseEffect, null);
                    }
                }
                return true;
            }

            /// <summary>
            /// Shakes the camera and makes nearby sims react, passing a one-element list that holds
            /// the worker.
            /// </summary>
            private void CameraShakeEvent(StateMachineClient smc, IEvent evt)
            {
                this.mPortal.ShakeCamera();
                List<Sim> sims = new List<Sim>(1);
                sims.Add(Actor);
                this.mPortal.MakeNearbySimsReact(sims);
            }

            /// <summary>
            /// Tells sims around the portal to step back, on animation event 121.
            /// </summary>
            private void StepBackEvent(StateMachineClient smc, IEvent evt)
            {
                this.mPortal.SignalSimsToStepBack();
            }

            /// <summary>
            /// Forces the requesting sim into a social with the worker at high priority. It uses
            /// the stored social name when one is set and "Cause Effect Chat" when it is empty,
            /// then clears the name so a later visit starts blank.
            /// </summary>
            private void PushSocial()
            {
                TimeTravelerSituation timeTravelerSituation = ServiceSituation.FindServiceSituationInvolving(Actor) as TimeTravelerSituation;
                if (timeTravelerSituation != null)
                {
                    Sim sim = timeTravelerSituation.SimRequestingService as Sim;
                    if (this.mTimeUpHandle != AlarmHandle.kInvalidHandle)
                    {
                        sim.RemoveAlarm(this.mTimeUpHandle);
                    }

                    if (TimeTraveler.Instance != null && TimeTraveler.Instance.mTimeTravelerSocial != "")
                    {
                        Sim.ForceSocial(sim, Actor, TimeTraveler.Instance.mTimeTravelerSocial, InteractionPriorityLevel.High, false, false, true);
                    }
                    else
                    {
                        Sim.ForceSocial(sim, Actor, "Cause Effect Chat", InteractionPriorityLevel.High, false, false, true);
                    }

                    TimeTraveler.Instance.mTimeTravelerSocial = "";
                }
            }

            /// <summary>
            /// Its Test always passes, so forcing this interaction is never blocked by its own
            /// test.
            /// </summary>
            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, TimeTravelerSituation.TimeTravelerAppear>
            {
                protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
                {
                    return "TimeTravelerAppear";
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Departure interaction forced by TriggerLeave; it walks the worker into a working portal
        /// or falls back to TeleportAway.
        /// </summary>
        private sealed class TimeTravelerLeave : Interaction<Sim, Sim>
        {
            public TimeTravelerLeave()
            {
            }

            public static readonly InteractionDefinition Singleton = new TimeTravelerSituation.TimeTravelerLeave.Definition();

            /// <summary>
            /// Routing is attempted only when a portal exists, so a portal-less visit leaves
            /// succeeded false and always teleports. A failed route or a broken portal also
            /// teleports and returns false. Otherwise the worker jumps in, the service ends and the
            /// portal is told to deactivate.
            /// </summary>
            protected override bool Run()
            {
                bool succeeded = false;
                TimeTravelerSituation situation = ServiceSituation.FindServiceSituationInvolving(this.Actor) as TimeTravelerSituation;
                if (situation == null)
                {
                    return false;
                }
                // Socials are switched off for the departure and switched back on along both exits
                // below.
                this.Actor.DisableSocialsOnSim();
                ITimePortal portal = situation.TimePortal as ITimePortal;
                if (portal != null)
                {
                    succeeded = this.Actor.RouteToSlotAndCheckInUse(situation.TimePortal, Slot.RoutingSlot_0);
                }

                if (!succeeded || (portal != null && portal.IsBroken))
                {
                    situation.TeleportAway(this.Actor, situation);
                    this.Actor.EnableSocialsOnSim();
                    return false;
                }
                if (portal != null)
                {
                    // Opens the portal before the jump-in animation so the worker jumps into an
                    // active portal.
                    portal.OpenPortalIfNotActive(portal, this.Actor);
                }
                StandardEntry();
                BeginCommodityUpdates();
                EnterStateMachine("timeportal", "Enter", "x");
                AnimateSim("Jump In");
                AnimateSim("Exit");
                StandardExit();
                this.Actor.FadeOut();
                this.Actor.BuffManager.RemoveElement(BuffNames.TimeTraveler);
                // The buff is removed and the service ended only after the animation, so the
                // worker stays in the situation while visibly leaving.
                situation.EndService();
                situation.Worker.SimDescription.Service = null;
                portal = (situation.TimePortal as ITimePortal);
                this.Actor.EnableSocialsOnSim();
                // The portal is re-read after EndService; the method returns true only when there
                // is a portal to deactivate.
                if (portal != null)
                {
                    portal.PushDeactivatePortal(situation.TimePortal, this.Actor);
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Always passes its test so the forced departure cannot be refused.
            /// </summary>
            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, TimeTravelerSituation.TimeTravelerLeave>
            {
                protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
                {
                    return "TimeTravelerLeave";
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// First state of every visit; it only forces the appear interaction and waits for
        /// OnAppearComplete to advance.
        /// </summary>
        public class WaitToRoute : ChildSituation<TimeTravelerSituation>
        {
            /// <summary>
            /// Nothing is forced when the state has no lot, and the situation then stays in this
            /// state.
            /// </summary>
            public override void Init(TimeTravelerSituation parent)
            {
                parent.OnServiceStarting();
                if (base.Lot != null)
                {
                    // The appear interaction is forced for teleport arrivals (no portal) and for
                    // every portal arrival, the first summon through a portal too.
                    base.ForceSituationSpecificInteraction(parent.Worker, parent.Worker, TimeTravelerSituation.TimeTravelerAppear.Singleton, new Callback(this.OnAppearStart), new Callback(parent.OnAppearComplete), null);
                }
            }

            /// <summary>
            /// Start callback for the appear interaction; it does nothing, since progress is driven
            /// by the completion callback.
            /// </summary>
            public void OnAppearStart(Sim actor, float x)
            {
            }

            private void TimeToRoute()
            {
                if (base.Parent != null)
                {
                }
            }

            protected override void CleanUp()
            {
                base.CleanUp();
            }

            public WaitToRoute(TimeTravelerSituation parent)
                : base(parent)
            {
            }

            private WaitToRoute()
            {
            }
        }

        /// <summary>
        /// State that forces TimeTravelerLeave; SetToLeave, TimeUp and TimeTravelerRepair switch to
        /// it.
        /// </summary>
        public class TriggerLeave : ChildSituation<TimeTravelerSituation>
        {
            private TriggerLeave()
            {
            }

            public TriggerLeave(TimeTravelerSituation parent)
                : base(parent)
            {
            }

            /// <summary>
            /// Like WaitToRoute.Init, it calls OnServiceStarting, then forces the leave interaction
            /// only when a lot exists.
            /// </summary>
            public override void Init(TimeTravelerSituation parent)
            {
                parent.OnServiceStarting();
                if (base.Lot != null)
                {
                    base.ForceSituationSpecificInteraction(parent.Worker, parent.Worker, TimeTravelerSituation.TimeTravelerLeave.Singleton, new Callback(this.OnLeaveStart), new Callback(parent.OnLeaveComplete), null);
                }
            }

            public void OnLeaveStart(Sim actor, float x)
            {
            }

            private void TimeToRoute()
            {
                if (base.Parent != null)
                {
                }
            }

            protected override void CleanUp()
            {
                base.CleanUp();
            }
        }

        /// <summary>
        /// Fired state; stages a social between the worker and the firer before the worker is sent
        /// off the lot.
        /// </summary>
        public class NPCIsFired : ChildSituation<TimeTravelerSituation>
        {
            /// <summary>
            /// The sim who fired the worker, kept from the constructor for Init.
            /// </summary>
            private Sim mFirer;

            public NPCIsFired(Sim firer, TimeTravelerSituation parent)
                : base(parent)
            {
                this.mFirer = firer;
            }

            private NPCIsFired()
            {
            }

            /// <summary>
            /// The social is chosen by the relationship's liking, checked in order: 20 or less
            /// gives Insult, 50 or more or a romantic relationship gives Cry on Shoulder, otherwise
            /// Chat. So a liking of 35 that is not romantic gives Chat, and a liking of 10 gives
            /// Insult even if the relationship is romantic.
            /// </summary>
            public override void Init(TimeTravelerSituation parent)
            {
                Relationship relationship = Relationship.Get(parent.Worker, this.mFirer, true);
                if (relationship.LTR.Liking <= 20f)
                {
                    SituationSocial.Definition interactionDefinition = new SituationSocial.Definition("Insult", new string[0], null, false);
                    // OnFinished is passed for both completion and failure, so the firing goes
                    // ahead whether or not the social runs.
                    base.ForceSituationSpecificInteraction(this.mFirer, parent.Worker, interactionDefinition, null, new Callback(this.OnFinished), new Callback(this.OnFinished));
                    return;
                }
                if (relationship.LTR.Liking >= 50f || LTRData.Get(relationship.LTR.CurrentLTR).IsRomantic)
                {
                    SituationSocial.Definition interactionDefinition2 = new SituationSocial.Definition("Cry on Shoulder", new string[0], null, false);
                    base.ForceSituationSpecificInteraction(this.mFirer, parent.Worker, interactionDefinition2, null, new Callback(this.OnFinished), new Callback(this.OnFinished));
                    return;
                }
                SituationSocial.Definition interactionDefinition3 = new SituationSocial.Definition("Chat", new string[0], null, false);
                base.ForceSituationSpecificInteraction(this.mFirer, parent.Worker, interactionDefinition3, null, new Callback(this.OnFinished), new Callback(this.OnFinished));
            }

            /// <summary>
            /// Posts the fired message, moves to the base LeaveLot state and then has the service
            /// fire the sim.
            /// </summary>
            public void OnFinished(Sim actor, float x)
            {
                base.Parent.NPCLeavingMessage(LeavingReason.NPCFired);
                base.Parent.SetState(new ServiceSituation.LeaveLot<TimeTravelerSituation>(base.Parent));
                base.Parent.Service.FireSim(actor);
            }
        }

        /// <summary>
        /// Interaction in which the worker routes to the portal, loops a repair animation for the
        /// tuned duration and then triggers departure.
        /// </summary>
        public sealed class TimeTravelerRepair : Interaction<Sim, IGameObject>
        {
            /// <summary>
            /// The loop ends once its lifetime passes this value; the default of 240 minutes is 4
            /// hours.
            /// </summary>
            [Tunable]
            [TunableComment("Range:  0+  Description:  Time required for Time Traveler to repair Time Portal (in minutes).")]
            private static float kPortalRepairDuration = 240f;

            public static readonly InteractionDefinition Singleton = new TimeTravelerSituation.TimeTravelerRepair.Definition();

            public Sim RequestingSim;

            /// <summary>
            /// Raises its priority, blocks player cancellation and disables the actor's other
            /// interactions for the repair. The early returns leave interactions disabled, which
            /// Cleanup re-enables. After the loop, the situation switches to TriggerLeave whether
            /// or not the loop finished normally.
            /// </summary>
            protected override bool Run()
            {
                SetPriority(InteractionPriorityLevel.RequiredNPCBehavior);
                CancellableByPlayer = false;
                Actor.DisableInteractions();
                TimeTravelerSituation timeTravelerSituation = ServiceSituation.FindServiceSituationInvolving(Actor) as TimeTravelerSituation;
                if (timeTravelerSituation == null)
                {
                    return false;
                }

                bool flag = Actor.RouteToSlotAndCheckInUse(timeTravelerSituation.TimePortal, Slot.RoutingSlot_0);
                if (!flag)
                {
                    return false;
                }

                StandardEntry(false);
                EnterStateMachine("timeportal", "Enter", "x");
                AnimateSim("Repair");
                BeginCommodityUpdates();
                // The loop runs until Loop adds the Finished exit reason or another exit reason
                // stops it; flag2 carries that outcome to the commodity updates and the return
                // value.
                bool flag2 = DoLoop(ExitReason.Default, new InsideLoopFunction(Loop), null);
                EndCommodityUpdates(flag2);
                AnimateSim("Exit");
                StandardExit(false, false);
                if (Actor.InteractionsDisabled)
                {
                    Actor.EnableInteractions();
                }

                timeTravelerSituation.SetState(new TimeTravelerSituation.TriggerLeave(timeTravelerSituation));
                return flag2;
            }

            /// <summary>
            /// Called each loop tick; once the lifetime exceeds kPortalRepairDuration, it adds an
            /// exit reason that ends DoLoop.
            /// </summary>
            private void Loop(StateMachineClient smc, LoopData data)
            {
                if (data.mLifeTime > TimeTravelerSituation.TimeTravelerRepair.kPortalRepairDuration)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }
            }

            /// <summary>
            /// Re-enables interactions if Run left them disabled, covering the early returns and
            /// interruptions.
            /// </summary>
            public override void Cleanup()
            {
                if (Actor.InteractionsDisabled)
                {
                    Actor.EnableInteractions();
                }
                base.Cleanup();
            }

            [DoesntRequireTuning]
            public sealed class Definition : InteractionDefinition<Sim, IGameObject, TimeTravelerSituation.TimeTravelerRepair>
            {
                protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
                {
                    return "TimeTravelerRepair";
                }

                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// The almanac handover queued by OnAppearComplete; its Cleanup unlocks the almanac button.
        /// </summary>
        public sealed class GiveAlmanac : SocialInteractionA
        {
            public static readonly InteractionDefinition Singleton = new TimeTravelerSituation.GiveAlmanac.Definition();

            /// <summary>
            /// After the social, it enables the almanac button only if it is not already shown,
            /// refreshes the HUD and triggers the almanac lesson. Later handovers find the button
            /// shown and skip all three steps.
            /// </summary>
            public override void Cleanup()
            {
                base.Cleanup();
                CauseEffectService causeEffectService = CauseEffectService.GetInstance();
                if (causeEffectService != null && !causeEffectService.ShouldShowTimeAlmanacButton())
                {
                    causeEffectService.EnableTimeAlmanacButton();
                    HudModel hudModel = Responder.Instance.HudModel as HudModel;
                    hudModel.RequestUiTimeAlmanacUpdate();
                    Tutorialette.TriggerLesson(Lessons.TimeAlmanac, Actor);
                }
            }

            [DoesntRequireTuning]
            public sealed class Definition : SocialInteractionA.Definition
            {
                /// <summary>
                /// Binds this definition to the social named "Give Almanac".
                /// </summary>
                public Definition() : base("Give Almanac", new string[0], null, false)
                {
                }

                /// <summary>
                /// Builds a GiveAlmanac instead of a plain SocialInteractionA so that the Cleanup
                /// override above runs.
                /// </summary>
                protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
                {
                    SocialInteractionA socialInteractionA = new TimeTravelerSituation.GiveAlmanac();
                    socialInteractionA.Init(ref parameters);
                    return socialInteractionA;
                }
            }
        }
    }
}
