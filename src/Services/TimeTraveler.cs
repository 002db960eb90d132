/*
 * Runs the time-traveler NPC service and the interactions offered on or by that NPC. A lot is
 * served only after a request carrying the requesting Sim's and time portal's guids is stored in a
 * per-lot dictionary; the four-argument MakeServiceRequest override passes to the base service
 * only lots found there, and NeedsAssignment asks for a Sim only while a lot is requested and
 * nobody is assigned yet. The NPC comes from CauseEffectService, is created in the NPC household,
 * and can be teleported next to an object with a visual effect. The nested interactions let the
 * traveler inspect random lot objects on a shared cooldown. They also give other Sims socials
 * whose availability and wording depend on the current cause-effect world state and on the trigger
 * or undo opportunities the actor already holds.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.TimeTravel;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.Services
{
    /// <summary>
    /// The single live instance is kept in sInstance, so every static helper and nested interaction
    /// that reaches the service goes through Instance; Create must run for each world so the
    /// instance is built, fixed up after load, or torn down.
    /// </summary>
    public class TimeTraveler : Service
    {
        private const string sLocalizationKey = "Gameplay/Services/TimeTraveler";

        /// <summary>
        /// Persisted request record for one lot; both guids start invalid until MakeServiceRequest
        /// fills them.
        /// </summary>
        [Persistable]
        public class TimeTravelerServiceInformation
        {
            public ObjectGuid mRequestingSimGuid = ObjectGuid.InvalidObjectGuid;
            public ObjectGuid mTimePortalGuid = ObjectGuid.InvalidObjectGuid;
        }

        /// <summary>
        /// Returned both by the static GetServiceTuning and by the Tuning override, so the base
        /// Service and outside callers read the same settings object.
        /// </summary>
        [Tunable]
        private static Service.ServiceTuning kServiceTuning = new Service.ServiceTuning();

        /// <summary>
        /// Compared in InspectPastObject's test against the minutes elapsed since
        /// mTimeServiceStarted; with the default 60, the inspect interaction stays unavailable for
        /// the first sim hour of the service.
        /// </summary>
        [Tunable]
        [TunableComment("Range 0 - x: Time in minutes until the 'Inspect Past Object' interaction can be invoked - XYZ")]
        public static float kTimeUntilInspectPastObjectCanBeInvoked = 60f;

        /// <summary>
        /// Set only by the constructor and cleared by DestroyTimeTraveler; a null value means the
        /// service does not exist in this game.
        /// </summary>
        private static TimeTraveler sInstance = null;

        /// <summary>
        /// Keyed by Lot.LotId with at most one entry per lot, because duplicates are rejected
        /// before Add; it stays null when the constructor finds the expansion not installed.
        /// </summary>
        public Dictionary<ulong, TimeTravelerServiceInformation> mTimeTravelerServiceRequests;
        /// <summary>
        /// Read by InspectPastObject's test as the start point of the delay before inspecting is
        /// allowed.
        /// </summary>
        public DateAndTime mTimeServiceStarted;
        public TimeStatueType mTimeStatueType;
        public string mTimeTravelerSocial = "";

        /// <summary>
        /// Prefixes the entry name with the service's localization key and a colon, so
        /// LocalizeString("X") resolves "Gameplay/Services/TimeTraveler:X"; the overload below does
        /// the same with gender-aware text.
        /// </summary>
        public static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString("Gameplay/Services/TimeTraveler:" + name, parameters);
        }

        public static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, "Gameplay/Services/TimeTraveler:" + name, parameters);
        }

        public static Service.ServiceTuning GetServiceTuning => kServiceTuning;

        public static TimeTraveler Instance => sInstance;

        /// <summary>
        /// Registers itself as the singleton only when the EP11 product is installed; otherwise
        /// sInstance is forced to null and the request dictionary is never allocated.
        /// </summary>
        public TimeTraveler()
        {
            if (!GameUtils.IsInstalled(ProductVersion.EP11))
            {
                sInstance = null;
            }
            else
            {
                sInstance = this;
                mTimeTravelerServiceRequests = new Dictionary<ulong, TimeTravelerServiceInformation>();
            }
        }

        /// <summary>
        /// Called per world: if the world allows this service, an existing instance (for example
        /// one restored from a save) gets PostLoadFixup instead of being replaced; if the world
        /// does not allow it, any instance is destroyed.
        /// </summary>
        public static void Create()
        {
            if (ServiceNPCSpecifications.ValidForCurrentWorld(ServiceType.TimeTraveler))
            {
                if (sInstance == null)
                {
                    new TimeTraveler();
                }
                else
                {
                    sInstance.PostLoadFixup();
                }
            }
            else
            {
                DestroyTimeTraveler();
            }
        }

        public static void Destroy()
        {
            DestroyTimeTraveler();
        }

        /// <summary>
        /// Hands the current instance to Service.Destroy before clearing the static reference, so
        /// the base service can release it while it is still reachable.
        /// </summary>
        private static void DestroyTimeTraveler()
        {
            Service.Destroy(sInstance);
            sInstance = null;
        }

        protected override Service.ServiceTuning Tuning => GetServiceTuning;

        public override ServiceType ServiceType => ServiceType.TimeTraveler;

        /// <summary>
        /// Assignment is needed only in one of four cases: requested but unassigned gives true; not
        /// requested, or already assigned, gives false. This stops a second traveler being sent to
        /// a lot that already has one.
        /// </summary>
        protected override bool NeedsAssignment(Lot lot)
        {
            bool bQueuedUp = IsServiceRequested(lot);
            bool bIsAssigned = IsAnySimAssignedToLot(lot);

            if (bQueuedUp && !bIsAssigned)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returning true makes the arriving traveler count as greeted, so its visit does not
        /// depend on household members greeting it.
        /// </summary>
        public override bool NPCIsAutomaticallyGreeted(Sim sim)
        {
            return true;
        }

        /// <summary>
        /// Requests are expected to come through MakeServiceRequest with a time portal guid, which
        /// the phone path would not supply.
        /// </summary>
        public override bool CanRequestServiceFromPhone(Lot lot)
        {
            // the UI is totally different when requesting this service, from the interaction
            return false;
        }

        protected override ServiceSituation InternalCreateSituation(Lot assignedLot, Sim createdSim, int cost, ObjectGuid requestingSim)
        {
            return new TimeTravelerSituation(this, assignedLot, createdSim, cost, requestingSim);
        }

        /// <summary>
        /// The traveler's motives never decay, it cannot die on the job, marry or start fires, and
        /// it stays contactable after the visit.
        /// </summary>
        protected override void SetServiceNPCProperties(SimDescription simDescription)
        {
            simDescription.MotivesDontDecay = true;
            simDescription.CanBeKilledOnJob = false;
            simDescription.Marryable = false;
            simDescription.CanStartFires = false;
            simDescription.Contactable = true;
        }

        /// <summary>
        /// Left empty so the base service adds no traits to the Sim description it receives.
        /// </summary>
        protected override void SetTraits(SimDescription simDescription)
        {
        }

        public override void UpdateCreatedSim(Sim sim)
        {
            base.UpdateCreatedSim(sim);
        }

        /// <summary>
        /// This text is the topic the social tests look for with ActiveTopic.HasTopic(target, "Time
        /// Traveler"), so both must stay identical.
        /// </summary>
        public override string GetServiceTopic(Sim serviceSim)
        {
            return "Time Traveler";
        }

        /// <summary>
        /// The Sim is obtained from CauseEffectService for the NPC household rather than picked
        /// from a pool here; whatever that call returns, null included, is passed straight back to
        /// the base service.
        /// </summary>
        protected override SimDescription FindSimForAssignment(Lot lot)
        {
            CauseEffectService causeEffectService = CauseEffectService.GetInstance();
            SimDescription sim = causeEffectService.RequestTimeTravelerSimDesc(Household.NpcHousehold);

            return sim;
        }

        /// <summary>
        /// No Sim is ever dropped from the service by this check.
        /// </summary>
        protected override bool ShouldSimBeRemovedFromService(SimDescription sim)
        {
            return false;
        }        

        /// <summary>
        /// The bool parameter p is not read; the request is always forwarded as active. A lot that
        /// already has an entry returns at once, so a repeat request neither overwrites the stored
        /// requester or portal nor re-requests the service.
        /// </summary>
        public void MakeServiceRequest(Lot lot, bool p, ObjectGuid simRequestingService, ObjectGuid timePortal)
        {
            // Does this lot have an existing request?
            TimeTravelerServiceInformation existing;
            // TryGetValue is keyed by LotId, so two requests for the same lot from different Sims
            // or portals still collapse into the first one.
            bool ret = mTimeTravelerServiceRequests.TryGetValue(lot.LotId, out existing);

            if (ret == true)
            {
                // Existing Request, just return
                return;
            }
            else
            {
                // Does not exist add it
                existing = new TimeTravelerServiceInformation();
                existing.mRequestingSimGuid = simRequestingService;
                existing.mTimePortalGuid = timePortal;
                // The entry is stored before the base request below, so if that request reaches
                // the override underneath, the lot is already present and is not rejected.
                mTimeTravelerServiceRequests.Add(lot.LotId, existing);
            }

            // Uses the three-argument overload with active set to true regardless of p.
            MakeServiceRequest(lot, true, simRequestingService);
        }

        /// <summary>
        /// Any request for a lot with no stored entry is dropped silently; only lots registered by
        /// the portal overload above are passed on to the base service with the caller's flags.
        /// </summary>
        public override void MakeServiceRequest(Lot lot, bool active, ObjectGuid simRequestingService, bool bImmediate)
        {
            TimeTravelerServiceInformation existing;
            bool ret = mTimeTravelerServiceRequests.TryGetValue(lot.LotId, out existing);

            // Is there an existing request for this lot?
            if (ret == false)
            {
                // Nope, bail
                return;
            }

            base.MakeServiceRequest(lot, active, simRequestingService, bImmediate);
        }

        /// <summary>
        /// Places actor near target, first by searching the same room or outdoors near the target's
        /// position; if that search fails, it uses a point near the lot corners. In both cases it
        /// keeps the target's forward vector, then plays the teleport effect where the actor ended
        /// up.
        /// </summary>
        public static void TeleportTimeTravelerToSim(GameObject target, Sim actor, Lot lot)
        {
            Vector3 position = target.Position;
            Vector3 forward = target.ForwardVector;

            // position and forward are passed by ref and overwritten with the found spot only when
            // the search succeeds.
            if (GlobalFunctions.FindGoodLocationNearby(actor, ref position, ref forward, 0, GlobalFunctions.FindGoodLocationStrategies.SameRoom | GlobalFunctions.FindGoodLocationStrategies.Outdoors, FindGoodLocationBooleans.WalkstyleBlockingCheck))
            {
                actor.SetPosition(position);
                actor.SetForward(forward);
            }
            else
            {
                // oops. Still nothing? Just put the sim right at any lot corner.
                Vector3 lotPt = GetPositionNearLotCorners(lot);
                actor.SetPosition(lotPt);
                actor.SetForward(forward);
            }

            // Created after the move so the effect is oriented from the actor's final position and
            // facing, not the target's.
            VisualEffect portal = VisualEffect.Create("repoTeleport");
            portal.SetPosAndOrient(actor.Position, actor.ForwardVector, actor.UpVector);
            portal.SubmitOneShotEffect(VisualEffect.TransitionType.HardTransition);
        }

        /// <summary>
        /// Returns true only when the world is in exactly the given state and is not repairing. For
        /// example, Utopia while the world is Utopia gives true, Utopia while Dystopia gives false,
        /// and any argument while Repair gives false, so passing Repair can never return true.
        /// </summary>
        public static bool EventActive(CauseEffectWorldState state)
        {
            // is there an event or a repair, this would negate the TimeTraveler appearance
            CauseEffectService causeEffectService = CauseEffectService.GetInstance();
            if (causeEffectService.GetCurrentCauseEffectWorldState() == CauseEffectWorldState.Repair)
                return false;
            else if (causeEffectService.GetCurrentCauseEffectWorldState() == state)
                return true;
            else
                return false;
        }

        /// <summary>
        /// True when the Sim holds either trigger opportunity, dystopia or utopia; a Sim without an
        /// OpportunityManager counts as having neither.
        /// </summary>
        public static bool HasCEEvent(Sim actor)
        {
            OpportunityManager manager = actor.OpportunityManager;
            if(manager != null)
            {
                if (manager.HasOpportunity(OpportunityNames.EP11_Trigger_DystopiaFuture) || manager.HasOpportunity(OpportunityNames.EP11_Trigger_UtopiaFuture))
                    return true;
            }
            
            return false;
        }

        /// <summary>
        /// Same check as HasCEEvent, but for the two undo opportunities; a null manager again
        /// yields false.
        /// </summary>
        public static bool HasCERepairEvent(Sim actor)
        {
            OpportunityManager manager = actor.OpportunityManager;
            if (manager != null)
            {
                if (manager.HasOpportunity(OpportunityNames.EP11_Undo_DystopiaFuture) || manager.HasOpportunity(OpportunityNames.EP11_Undo_UtopiaFuture))
                    return true;
            }

            return false;
        }

        /*--------------------------------------------------------------
		Time Traveler Interactions
		--------------------------------------------------------------*/

        //--------------------------------------------------------------
        /// <summary>
        /// This interaction routes a Sim to a random object on its lot
        /// and plays the inspect reaction
        /// </summary>
        public sealed class InspectPastObject : Interaction<Sim, Sim>
        {
            /// <summary>
            /// Radius passed to PlanToPointRadius, so the traveler stops within 0.2 units of the
            /// chosen object's position.
            /// </summary>
            [Tunable]
            [TunableComment("Radius to route to object to inspect (float distance) - XYZ")]
            public static float kObjectRoutingRadius = 0.2f;

            /// <summary>
            /// Minutes that must pass after the last Run started before the test allows another
            /// inspect.
            /// </summary>
            [Tunable]
            [TunableComment("Time in sim minutes that the interaction need to cooldown - XYZ")]
            public static float kLenghtOfTimeForCooldown = 20f;

            /// <summary>
            /// Static, so the cooldown is shared by every instance of this interaction rather than
            /// tracked per Sim. It is set when the type is first used, so the first inspect also
            /// waits out the cooldown.
            /// </summary>
            public static DateAndTime mTime = SimClock.CurrentTime();

            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Picks a random eligible object on the actor's current lot, routes to it and plays
            /// the inspect reaction; it returns false if no object qualifies or routing fails.
            /// </summary>
            protected override bool Run()
            {
                bool success = true;

                // Stamped before any early return, so even a failed attempt restarts the shared
                // cooldown.
                mTime = SimClock.CurrentTime();

                // Find random interactive object on the lot the Time Traveler is on.
                GameObject[] objects = Actor.LotCurrent.GetObjects<GameObject>();
                if (objects.Length == 0)
                    return false;

                // The loop makes Length - 1 random picks at most. With 5 objects, picks happen
                // while random is 4, 3, 2 and 1, and a break leaves random at 3 to 0. Four skips
                // leave it at -1. With a single object, no pick is made and random ends at -1.
                int random = objects.Length - 1;
                GameObject target = null;
                while (random-- != 0)
                {
                    // Picks are random with replacement, so the same ineligible object can be
                    // drawn more than once and an eligible one may never be tried.
                    target = objects[RandomUtil.GetInt(objects.Length - 1)];

                    // sims are not objects, dang it.
                    if (target is Sim)
                        continue;
                    if (target is Mailbox)
                        continue;
                    if (target is Trashcan)
                        continue;

                    // Objects whose resource group maps to the EP11 product, and objects with no
                    // interactions, are skipped, so only non-EP11 objects that offer interactions
                    // count.
                    ProductVersion version = ResourceUtils.GroupIdToProductVersion(target.GetResourceKey().GroupId);
                    if ((version == ProductVersion.EP11) || (target.Interactions.Count <= 0))
                        continue;

                    break;
                }
                // Negative only when the loop ran out without a break; a break on the last pick
                // leaves 0 and continues.
                if (random < 0)
                    return false;

                // Set up the route and go to the object before doing anything else.
                Route route = Actor.CreateRoute();
                // Lets the traveler route on the lot whatever its greeted status there.
                route.IgnoreGreetedStatusOnLot = true;
                success = route.PlanToPointRadius(target.Position, kObjectRoutingRadius).Succeeded();
                if (!success)
                    return false;

                // Follow the route (Do the routing)!
                success = Actor.DoRoute(route);
                if (!success)
                    return false;

                // Commodity updates wrap only the reaction. success is true here, since every
                // failed step above already returned.
                StandardEntry();
                BeginCommodityUpdates();
                Actor.PlayReaction(ReactionTypes.InspectPastObject, ReactionSpeed.ImmediateWithoutOverlay);
                EndCommodityUpdates(success);
                StandardExit();

                return success;
            }

            public override void Cleanup()
            {
                base.Cleanup();
            }

            private sealed class Definition : SoloSimInteractionDefinition<InspectPastObject>
            {
                /// <summary>
                /// All must hold: the target is serving for a TimeTraveler, the shared cooldown has
                /// passed, the service has run at least kTimeUntilInspectPastObjectCanBeInvoked
                /// minutes, no social is queued, and the actor is performing this service type.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    TimeTraveler timetraveler = target.Service as TimeTraveler;
                    if (timetraveler == null)
                        return false;

                    // Minutes since the last Run started; with the default 20, a Run at 10:00
                    // keeps the test failing until 10:20.
                    float elapsedtime = SimClock.ElapsedTime(TimeUnit.Minutes, mTime);

                    // A negative value means mTime is later than the clock. It is reset to now,
                    // and this call still fails below since a negative value is under the
                    // cooldown, so the next full cooldown counts from this moment.
                    if (elapsedtime < 0)
                        mTime = SimClock.CurrentTime();

                    if (elapsedtime < kLenghtOfTimeForCooldown)
                        return false;

                    // Measured from the service's start time rather than from the last inspect, so
                    // both delays must be satisfied independently.
                    float amounttime = SimClock.ElapsedTime(TimeUnit.Minutes, timetraveler.mTimeServiceStarted);
                    if (amounttime < kTimeUntilInspectPastObjectCanBeInvoked)
                        return false;

                    // Blocks inspecting while any social interaction is queued, so a pending
                    // conversation is not interrupted.
                    if (a.InteractionQueue.HasInteractionOfType(typeof(SocialInteractionA.Definition)))
                        return false;

                    return a.IsPerformingAnyServiceOfType(ServiceType.TimeTraveler);
                }

                public override string[] GetPath(bool isFemale)
                {
                    // The entry sits under the traveler's own parent menu, with an ellipsis
                    // appended to the menu text.
                    return new string[] { Localization.LocalizeString(isFemale, "Gameplay/Actors/Sim:TimeTravelerParentMenu") + Localization.Ellipsis };
                }
            }
        }//InspectPastObject class

        /*--------------------------------------------------------------
		Time Traveler Social Interactions
		--------------------------------------------------------------*/

        //--------------------------------------------------------------
        /// <summary>
        /// Help The Time Traveler to Change the fture
        /// </summary>
        public class HelpMeChangeTheFuture : SocialInteractionA
        {
            /// <summary>
            /// Built with the parameterless Definition, whose mCEType stays Repair; the menu
            /// entries carrying Dystopia or Utopia come from AddInteractions.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();

            public sealed new class Definition : SocialInteractionA.Definition
            {
                /// <summary>
                /// Target world state for this menu entry; Normal and Repair select the unsuffixed
                /// name and single-level path.
                /// </summary>
                public CauseEffectWorldState mCEType = CauseEffectWorldState.Repair;

                public Definition()
                { }

                /// <summary>
                /// Used by AddInteractions to make one entry per target world state; the display
                /// name comes from GetInteractionName, not from the text passed here.
                /// </summary>
                public Definition(string text, CauseEffectWorldState ceType)
                    : base("Help Me Change the Future", new string[0], (ActiveTopic)null, false)
                {
                    // constructor for sub-interactions
                    mCEType = ceType;
                }

                protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
                {
                    SocialInteractionA instance = new HelpMeChangeTheFuture();
                    instance.Init(ref parameters);
                    return instance;
                }

                /// <summary>
                /// For any state other than Normal, the key is suffixed with the enum's integer
                /// value, so each world state needs its own localized entry named HelpChangeFuture
                /// followed by that number.
                /// </summary>
                protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
                {
                    if (mCEType == CauseEffectWorldState.Normal)
                        return Localization.LocalizeString("Gameplay/Excel/Socializing/Action:HelpChangeFuture");

                    // the name is suffixed with the world state
                    return Localization.LocalizeString("Gameplay/Excel/Socializing/Action:HelpChangeFuture" + (int)mCEType);
                }

                /// <summary>
                /// Non-Normal entries get a second level, placing the Dystopia and Utopia choices
                /// in a submenu under the traveler's parent menu.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    if (mCEType == CauseEffectWorldState.Normal)
                        return new string[] { Localization.LocalizeString("Gameplay/Excel/Socializing/ParentMenu:TimeTraveler") };

                    // else add the "Help Me Change the Future" string part
                    return new string[] { 
                    Localization.LocalizeString("Gameplay/Excel/Socializing/ParentMenu:TimeTraveler"),
                    Localization.LocalizeString( "Gameplay/Excel/Socializing/Action:HelpChangeFuture") + Localization.Ellipsis };
                }

                /// <summary>
                /// Requires an acquainted, greeted pair, Future skill of at least 1, and a target
                /// that has the Time Traveler topic. The target state must not already be active,
                /// and the actor must hold no trigger or undo opportunity. Each of those last three
                /// reasons gets its own greyed-out tooltip.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (Relationship.AreStrangers(a, target) || target.NeedsToBeGreeted(a))
                        return false;

                    // A Sim with no Future skill reads level 0 here and is refused without a
                    // tooltip.
                    int skilllevel = a.SkillManager.GetSkillLevel(SkillNames.Future);
                    if (skilllevel < 1)
                        return false;

                    // the sim has to know about our secret
                    if (ActiveTopic.HasTopic(target, "Time Traveler"))
                    {
                        // is the event already in play
                        if (EventActive(mCEType))
                        {
                            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, "Ui/Tooltips:AlreadyInState", a));
                            return false;
                        }

                        if (HasCEEvent(a))
                        {
                            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, "Ui/Tooltips:AlreadyHasCEEvent", a));
                            return false;
                        }

                        if (HasCERepairEvent(a))
                        {
                            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, "Ui/Tooltips:AlreadyHasCERepairEvent", a));
                            return false;
                        }

                        return true;
                    }

                    // Without the topic the interaction is refused silently, with no tooltip.
                    return false;
                }

                /// <summary>
                /// Adds exactly two entries, Dystopia then Utopia, both aimed at the same target as
                /// the parent pair.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
                {
                    // add the sub interactions in the menu, one per world state
                    results.Add(new InteractionObjectPair(new HelpMeChangeTheFuture.Definition("Help Me Change the Future", CauseEffectWorldState.Dystopia), iop.Target));
                    results.Add(new InteractionObjectPair(new HelpMeChangeTheFuture.Definition("Help Me Change the Future", CauseEffectWorldState.Utopia), iop.Target));
                }
            }
        }//HelpMeChangeTheFuture class

        //--------------------------------------------------------------
        /// <summary>
        /// Help The Tiem Traveler to Repair the Future
        /// </summary>
        public class HelpMeRepairtheFuture : SocialInteractionA
        {
            /// <summary>
            /// The only definition for this social; it has no per-state variants.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();

            public sealed new class Definition : SocialInteractionA.Definition
            {
                public Definition()
                    : base("Help Me Repair the Timeline", new string[0], (ActiveTopic)null, false)
                { }

                protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
                {
                    SocialInteractionA instance = new HelpMeRepairtheFuture();
                    instance.Init(ref parameters);
                    return instance;
                }

                protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
                {
                    return Localization.LocalizeString("Gameplay/Excel/Socializing/Action:HelpRepairFuture");
                }

                /// <summary>
                /// Uses the same acquaintance, greeting, Future skill and topic gates as
                /// HelpMeChangeTheFuture. It then refuses while the world is already repairing,
                /// with no tooltip, or while the actor holds an undo or trigger opportunity,
                /// checking undo first so that tooltip wins when both are held.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Can they interact
                    if (Relationship.AreStrangers(a, target) || target.NeedsToBeGreeted(a))
                        return false;

                    // Does the Sim have the skill?
                    int skilllevel = a.SkillManager.GetSkillLevel(SkillNames.Future);
                    if (skilllevel < 1)
                        return false;

                    // the sim has to know about our secret first
                    if (ActiveTopic.HasTopic(target, "Time Traveler"))
                    {
                        // is the event already in play
                        CauseEffectService causeEffectService = CauseEffectService.GetInstance();
                        // Unlike the other refusals below, this one sets no tooltip.
                        if (causeEffectService.GetCurrentCauseEffectWorldState() == CauseEffectWorldState.Repair)
                            return false;

                        if (HasCERepairEvent(a))
                        {
                            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, "Ui/Tooltips:AlreadyHasCERepairEvent", a));
                            return false;
                        }

                        if (HasCEEvent(a))
                        {
                            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, "Ui/Tooltips:AlreadyHasCEEvent", a));
                            return false;
                        }

                        return true;
                    }

                    return false;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { Localization.LocalizeString("Gameplay/Excel/Socializing/ParentMenu:TimeTraveler") };
                }
            }
        }//HelpMeRepairtheFuture class

        //--------------------------------------------------------------
        /// <summary>
        /// Tell Me About Outcome Future
        /// </summary>
        public class TellMeAboutOutcomeFuture : SocialInteractionA
        {
            /// <summary>
            /// Indexed by world state: 0 for Normal and any state not matched below, 1 for
            /// Dystopia, 2 for Utopia; the array needs at least three entries.
            /// </summary>
            [Tunable]
            [TunableComment("Input: Strings.  Description: Names of icons that will be used for speech balloons (Normal, Dystopia, Utopia)")]
            public static string[] kBalloonIcons = new string[] { "ep11_balloon_future_world", "ep11_balloon_dumpster_land", "ep11_balloon_rainbow_land" };

            /// <summary>
            /// Picks the icon for the current world state, falling back to index 0 when the service
            /// is missing or the state is neither Dystopia nor Utopia, and lets
            /// CreateAndShowSpeechBalloon build and show it.
            /// </summary>
            protected override ThoughtBalloonManager.BalloonData CreateSpeechBalloon(string actionKey, Sim actor, Sim target, ActiveTopic topic)
            {
                string balloonname = kBalloonIcons[0];

                // show the balloon over the time traveler
                CauseEffectService causeEffectService = CauseEffectService.GetInstance();
                if (causeEffectService != null)
                {
                    switch (causeEffectService.GetCurrentCauseEffectWorldState())
                    {
                        case CauseEffectWorldState.Dystopia: balloonname = kBalloonIcons[1]; break;
                        case CauseEffectWorldState.Utopia: balloonname = kBalloonIcons[2]; break;
                    }
                }

                ThoughtBalloonManager.BalloonData balloon = CreateAndShowSpeechBalloon(balloonname);

                return balloon;
            }

            /// <summary>
            /// Uses the same icon choice as the speaker balloon, but builds the balloon data itself
            /// as a high-priority speech balloon with no cooldown and shows it through the actor's
            /// ThoughtBalloonManager.
            /// </summary>
            protected override ThoughtBalloonManager.BalloonData CreateListenerSpeechBalloon(string actionKey, Sim actor, Sim target, ActiveTopic topic)
            {
                string balloonname = kBalloonIcons[0];

                // show the balloon over the time traveler
                CauseEffectService causeEffectService = CauseEffectService.GetInstance();
                if (causeEffectService != null)
                {
                    switch (causeEffectService.GetCurrentCauseEffectWorldState())
                    {
                        case CauseEffectWorldState.Dystopia: balloonname = kBalloonIcons[1]; break;
                        case CauseEffectWorldState.Utopia: balloonname = kBalloonIcons[2]; break;
                    }
                }

                ThoughtBalloonManager.BalloonData data = new ThoughtBalloonManager.BalloonData(balloonname);

                data.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
                data.mPriority = ThoughtBalloonPriority.High;
                data.mCoolDown = ThoughtBalloonCooldown.None;

                actor.ThoughtBalloonManager.ShowBalloon(data);

                return data;
            }

            /// <summary>
            /// Chooses NormalName, DumpsterName or RainbowName from the current world state and
            /// looks it up under the outcome-future key; Repair and any other state use NormalName.
            /// The Definition's GetInteractionName below repeats the same mapping for the menu.
            /// </summary>
            public override string GetInteractionName()
            {
                string socialname = "NormalName";

                CauseEffectService causeEffectService = CauseEffectService.GetInstance();
                switch (causeEffectService.GetCurrentCauseEffectWorldState())
                {
                    case CauseEffectWorldState.Dystopia: socialname = "DumpsterName"; break;
                    case CauseEffectWorldState.Utopia: socialname = "RainbowName"; break;
                }

                return Localization.LocalizeString("Gameplay/Services/TimeTraveler/TellMeAboutOutcomeFuture:" + socialname);
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            public sealed new class Definition : SocialInteractionA.Definition
            {
                public Definition()
                    : base("Tell Me About Outcome Future", new string[0], (ActiveTopic)null, false)
                { }

                protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
                {
                    SocialInteractionA instance = new TellMeAboutOutcomeFuture();
                    instance.Init(ref parameters);
                    return instance;
                }

                protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
                {
                    string socialname = "NormalName";

                    CauseEffectService causeEffectService = CauseEffectService.GetInstance();
                    switch (causeEffectService.GetCurrentCauseEffectWorldState())
                    {
                        case CauseEffectWorldState.Dystopia: socialname = "DumpsterName"; break;
                        case CauseEffectWorldState.Utopia: socialname = "RainbowName"; break;
                    }

                    return Localization.LocalizeString("Gameplay/Services/TimeTraveler/TellMeAboutOutcomeFuture:" + socialname);
                }

                /// <summary>
                /// Adds the acquaintance and greeting gate in front of the base social test; no
                /// skill, topic or opportunity is checked.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Can they interact
                    if (Relationship.AreStrangers(a, target) || target.NeedsToBeGreeted(a))
                        return false;

                    return base.Test(a, target, isAutonomous, ref greyedOutTooltipCallback);
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { Localization.LocalizeString("Gameplay/Excel/Socializing/ParentMenu:TimeTraveler") };
                }
            }
        }//TellMeAboutOutcomeFuture class

        /// <summary>
        /// A social whose only added rules are the acquaintance and greeting gate and the
        /// opportunity-style menu visual.
        /// </summary>
        public class AskToRepairTimePortal : SocialInteractionA
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            public sealed class Definition : SocialInteractionA.Definition
            {
                public Definition()
                    : base("Ask to Repair Time Portal", new string[0], (ActiveTopic)null, false)
                { }

                protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
                {
                    SocialInteractionA instance = new AskToRepairTimePortal();
                    instance.Init(ref parameters);
                    return instance;
                }

                /// <summary>
                /// Strangers, or a target still waiting to be greeted by the actor, fail before the
                /// base social test runs.
                /// </summary>
                protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (Relationship.AreStrangers(actor, target) || target.NeedsToBeGreeted(actor))
                        return false;

                    return base.Test(actor, target, isAutonomous, ref greyedOutTooltipCallback);
                }

                /// <summary>
                /// Shows the entry with the opportunity visual type instead of the default social
                /// look.
                /// </summary>
                public override InteractionVisualTypes GetVisualType
                {
                    get { return InteractionVisualTypes.Opportunity; }
                }
            }
        }
    }//TimeTraveler class
}//namespace
