/*
 * Models indoor trashcans whose trash-unit count drives their geometry, environment score and a
 * reaction broadcaster. The broadcaster exists only while the count is above zero. EmptyTrash
 * routes a Sim to a can and creates a hidden trash pile that the animation uses as the bag. A
 * script event in that animation puts the bag in the Sim's hand, moves the can's units into the
 * pile and resets the can. Afterwards the Sim is pushed to dispose of the pile outside. An
 * accepted take-out-the-trash request queues EmptySomeTrashcan, which in turn queues EmptyTrash on
 * one or up to three cans on the current lot.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sim = Sims3.Gameplay.Actors.Sim;

namespace Sims3.Gameplay.Objects.Miscellaneous
{
    #region TrashcanIndoor
    /// <summary>
    /// Base indoor can; the lidded, seasonal and houseboat variants below change only routing
    /// slots, geometry state names or tunables.
    /// </summary>
    public class TrashcanIndoor : Trashcan, IHasCustomFreakOutPosition
    {
        /// <summary>
        /// Script events of the indoor trashcan's take-out-trash animation: the bag appears in the
        /// Sim's hand, and (for cans with a lid) the lid comes off and goes back on. The lid events
        /// use the same numbers as the outdoor can's lid events.
        /// </summary>
        public enum EventIds : uint
        {
            kInjectCustomTrashBag = 100u,
            kRemoveLid = 101u,
            kAddLid = 102u
        }

        #region Variables (Tunables)
        /// <summary>
        /// Read through TrashUnitCapacity, so it sets both the full threshold and the half-full
        /// threshold used for Neat Sims.
        /// </summary>
        [Tunable]
        private static int kTrashUnitCapacity = 20;
        /// <summary>
        /// Has no initializer, so it defaults to 0 unless tuned.
        /// </summary>
        [TunableComment("Environment hit for a non-full indoor trashcan.")]
        [Tunable]
        private static float kEnvironmentNonFull;
        [Tunable]
        [TunableComment("Environment hit for a full indoor trashcan.")]
        private static float kEnvironmentFull = -15f;
        /// <summary>
        /// Passed to every broadcaster that CreateTrashcanBroadcaster makes.
        /// </summary>
        [TunableComment("Broadcaster for trashcan broadcaster")]
        [Tunable]
        private static ReactionBroadcasterParams kTrashcanBroadcasterParams = new ReactionBroadcasterParams();
        #endregion
        #region Variables (Other)
        /// <summary>
        /// Non-null only while the can holds trash; created lazily and disposed when the count
        /// returns to zero.
        /// </summary>
        private ReactionBroadcaster mBroadcaster;
        #endregion

        #region Interactions
        /// <summary>
        /// Typed on IAcceptsGarbage rather than TrashcanIndoor, so the same Run also handles
        /// recycle bins and any other garbage target that registers it.
        /// </summary>
        public class EmptyTrash : Interaction<Sim, IAcceptsGarbage>
        {
            /// <summary>
            /// Created in Run before the animation and kept hidden until
            /// EventCallbackCreateBagInHand hands it to the Sim.
            /// </summary>
            private TrashPile pile;

            #region Definitions
            public static readonly InteractionDefinition Singleton = new Definition();
            /// <summary>
            /// Its Test rejects outdoor cans and future food synthesizers and passes everything
            /// else, without checking fill level or serviceability.
            /// </summary>
            public static readonly InteractionDefinition FakeSingleton = new FakeDefinition();

            private sealed class Definition : InteractionDefinition<Sim, IAcceptsGarbage, EmptyTrash>
            {
                protected override bool Test(Sim a, IAcceptsGarbage target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Serviceability is checked first, so a can this Sim may not service fails
                    // before its fill rules are consulted.
                    if (!target.IsServiceableBySim(a))
                    {
                        return false;
                    }

                    // Delegates to the target's own fill rule, e.g. CanBeEmptiedNowBySim below for
                    // indoor cans.
                    return (target as IAcceptsGarbage).CanBeEmptiedNowBySim(a, isAutonomous, ref greyedOutTooltipCallback);
                }
            }

            private sealed class FakeDefinition : InteractionDefinition<Sim, IAcceptsGarbage, EmptyTrash>
            {
                protected override bool Test(Sim a, IAcceptsGarbage target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if ((target is TrashcanOutside) || (target is IFutureFoodSynthesizer))
                        return false;
                    return true;
                }
            }
            #endregion
            #region Methods
            protected override bool Run()
            {
                // Routing failure returns before StandardEntry, so nothing has been created yet
                // and there is nothing to undo.
                if (!Target.RouteToCan(Actor, true))
                {
                    return false;
                }

                StandardEntry();

                if (Target is RecycleBin)
                {
                    // A recycle bin yields a recycling pile built with its own init parameters;
                    // every other target gets the indoor trash pile.
                    pile = (TrashPile)GlobalFunctions.CreateObject("recyclingPile", Vector3.Origin, 0, Vector3.UnitZ, null, new TrashPileInitParameters(true));
                }
                else
                {
                    pile = (TrashPile)GlobalFunctions.CreateObject("TrashPileIndoor", Vector3.Origin, 0, Vector3.UnitZ);
                }

                // Setting every hidden flag keeps the pile invisible at the origin until the bag
                // event clears them.
                pile.SetHiddenFlags(~HiddenFlags.Nothing);
                pile.SwitchToBag();
                StateMachineClient iClient = Target.GetStateMachine(Actor, false);
                // Binding the pile as the "trashbag" actor lets the animation drive the pile's bag
                // model.
                iClient.SetActor("trashbag", (IHasScriptProxy)(pile));
                // One-shot handler: the unit transfer runs once, at the animation's bag event, not
                // at Run start.
                iClient.AddOneShotScriptEventHandler((uint)(EventIds.kInjectCustomTrashBag), new SacsEventHandler(EventCallbackCreateBagInHand));

                // Lid events and the lid prop are only set up for cans with a lid; the prop's guid
                // is kept so Cleanup can destroy it.
                if (Target.HasLid())
                {
                    iClient.AddOneShotScriptEventHandler((uint)(EventIds.kRemoveLid), new SacsEventHandler(Target.EventCallbackRemoveLid));
                    iClient.AddOneShotScriptEventHandler((uint)(EventIds.kAddLid), new SacsEventHandler(Target.EventCallbackAddLid));
                    Trashcan trash = Target as Trashcan;
                    if (trash != null)
                    {
                        mLidGuid = trash.SetupLidProp(iClient);
                    }
                }

                // Commodity updates span only the Empty and exit states, not the route to the can.
                BeginCommodityUpdates();
                iClient.RequestState("x", "Empty");
                // A breakage check after emptying decides whether the animation leaves through the
                // broken or the normal exit.
                if (Target.CheckForBreakage(Actor))
                {
                    iClient.RequestState("x", "ExitBroken");
                }
                else
                {
                    iClient.RequestState("x", "Exit");
                }
                EndCommodityUpdates(true);

                StandardExit();
                // Sent whether or not the can broke on the way out.
                EventTracker.SendEvent(EventTypeId.kTookOutTrash, Actor);
                if (pile != null)
                {
                    // Queued as a continuation so the Sim goes straight on to carry the bag out.
                    Actor.InteractionQueue.PushAsContinuation(TrashPile.DisposeOutside.Singleton, pile, true);
                }

                return true;
            }

            /// <summary>
            /// Example: a can holding 14 units gives the pile TrashUnits 14, drops to 0 and
            /// switches to its empty geometry, and the pile becomes visible in the Sim's hand.
            /// </summary>
            public void EventCallbackCreateBagInHand(StateMachineClient sender, IEvent evt)
            {
                CarrySystem.EnterWhileHolding(Actor, pile);
                pile.TrashUnits = Target.TrashUnitsUsed;
                Target.TrashUnitsUsed = 0;
                Target.SetStateEmpty();
                pile.SetHiddenFlags(HiddenFlags.Nothing);
            }

            /// <summary>
            /// Destroys the lid prop from SetupLidProp and resets the guid, so a second Cleanup
            /// does not destroy it again.
            /// </summary>
            public override void Cleanup()
            {
                if (mLidGuid != ObjectGuid.InvalidObjectGuid)
                {
                    Simulator.DestroyObject(mLidGuid);
                    mLidGuid = ObjectGuid.InvalidObjectGuid;
                }

                base.Cleanup();
            }
            #endregion
            #region Variables
            /// <summary>
            /// Stays invalid unless the target has a lid and is a Trashcan.
            /// </summary>
            private ObjectGuid mLidGuid = ObjectGuid.InvalidObjectGuid;
            #endregion
        }

        /// <summary>
        /// Runs on the Sim who accepted the request; Target is the requesting Sim, since
        /// OnTakeOutTheTrashAccepted passes the roles swapped.
        /// </summary>
        public class EmptySomeTrashcan : Interaction<Sim, Sim>
        {
            #region Definitions
            public static readonly InteractionDefinition Singleton = new Definition();
            [DoesntRequireTuning]
            public class Definition : InteractionDefinition<Sim, Sim, EmptySomeTrashcan>
            {

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString("Gameplay/Objects/Miscellaneous/TrashcanIndoor/EmptyTrash:InteractionName", new object[0x0]);
                }

                /// <summary>
                /// Always passes; whether any can is emptied is settled in Run.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
                protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
                {
                    EmptySomeTrashcan iin = base.CreateInstance(ref parameters) as EmptySomeTrashcan;
                    return iin;
                }
            }
            #endregion
            #region Methods
            protected override bool Run()
            {
                // The requester's mood decides how many cans are queued below.
                bool isSignificantlyAboveThreshold = SocialTest.IsMoodSignificantlyAboveThresholdForRequest(Target, Actor);
                List<TrashcanIndoor> list = new List<TrashcanIndoor>();
                GreyedOutTooltipCallback greyedOutTooltipCallback = null;
                // Only cans on the lot the Actor is on are considered, each judged with the
                // Actor's traits and this interaction's autonomy flag.
                foreach (TrashcanIndoor can in Actor.LotCurrent.GetObjects<TrashcanIndoor>())
                {
                    if (can.CanBeEmptiedNowBySim(Actor, Autonomous, ref greyedOutTooltipCallback))
                    {
                        list.Add(can);
                    }
                }
                // With no emptiable can nothing is queued and Run reports failure.
                if (list.Count == 0)
                {
                    return false;
                }
                // Example: with five emptiable cans and a significantly good mood, the first three
                // that queue successfully are taken; with only two cans the loop stops when the
                // list runs out.
                int num = isSignificantlyAboveThreshold ? 3 : 1;
                int i = 0;
                while (i < num && list.Count > 0)
                {
                    TrashcanIndoor can2 = list[0];
                    // Each can is removed whether or not its add succeeds, so failed adds cannot
                    // loop forever.
                    list.RemoveAt(0);
                    foreach (InteractionObjectPair pair in can2.Interactions)
                    {
                        if (pair.InteractionDefinition == EmptyTrash.Singleton)
                        {
                            // Queued at user-directed priority on the Actor's own queue.
                            InteractionInstance iiEmptyTrashcan = pair.InteractionDefinition.CreateInstance(pair.Target, Actor, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
                            bool successfulAdd = Actor.InteractionQueue.Add(iiEmptyTrashcan);
                            if (successfulAdd)
                            {
                                i++;
                            }
                            break;
                        }
                    }
                }
                // Returns true once at least one can qualified, even if no add succeeded.
                return true;
            }
            #endregion
        }

        /// <summary>
        /// Debug action that sets the count straight to capacity, making the can count as full.
        /// </summary>
        private sealed class DEBUG_MakeFull : ImmediateInteraction<Sim, TrashcanIndoor>
        {
            #region Definitions
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, TrashcanIndoor, DEBUG_MakeFull>
            {
                protected override string GetInteractionName(Sim a, TrashcanIndoor target, InteractionObjectPair interaction)
                {
                    return "DEBUG - Make Full";
                }

                protected override bool Test(Sim a, TrashcanIndoor target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
            #endregion
            #region Methods
            protected override bool Run()
            {
                Target.TrashUnitsUsed = Target.TrashUnitCapacity;
                return true;
            }
            #endregion
        }

        /// <summary>
        /// Debug action that sets the count to zero without any animation or trash pile.
        /// </summary>
        private sealed class DEBUG_MakeEmpty : ImmediateInteraction<Sim, TrashcanIndoor>
        {
            #region Definitions
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, TrashcanIndoor, DEBUG_MakeEmpty>
            {
                protected override string GetInteractionName(Sim a, TrashcanIndoor target, InteractionObjectPair interaction)
                {
                    return "DEBUG - Make Empty";
                }

                protected override bool Test(Sim a, TrashcanIndoor target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
            #endregion
            #region Methods
            protected override bool Run()
            {
                Target.TrashUnitsUsed = 0;
                return true;
            }
            #endregion
        }
        #endregion

        #region Properties
        /// <summary>
        /// Four routing slots; the lidded variant narrows this to three.
        /// </summary>
        public override Slot[] RouteEnterSlots
        {
            get
            {
                return new Slot[] {Slot.RoutingSlot_0,
                                           Slot.RoutingSlot_1,
                                           Slot.RoutingSlot_2,
                                           Slot.RoutingSlot_3 };
            }
        }

        public override int TrashUnitCapacity
        {
            get
            {
                return kTrashUnitCapacity;
            }
        }

        /// <summary>
        /// Virtual so TrashcanSeason can return its own tunables while GetEnvironmentScore stays
        /// shared.
        /// </summary>
        public virtual float EnvironmentNonFull
        {
            get
            {
                return kEnvironmentNonFull;
            }
        }

        public virtual float EnvironmentFull
        {
            get
            {
                return kEnvironmentFull;
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Social callback: clears the pending request on the accepting Sim and queues
        /// EmptySomeTrashcan on that Sim's queue, with the requester as target.
        /// </summary>
        public static void OnTakeOutTheTrashAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance instance)
        {
            target.SocialComponent.OnRequestAccepted();
            InteractionInstance ii = EmptySomeTrashcan.Singleton.CreateInstance(actor, target, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
            target.InteractionQueue.Add(ii);
        }
        #endregion

        #region Methods
        public override void OnStartup()
        {
            // EmptyTrash is registered before base startup runs, making it one of the can's
            // interactions that EmptySomeTrashcan later looks for.
            AddInteraction(EmptyTrash.Singleton);
            base.OnStartup();
        }

        protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
        {
            base.AddDebugInteractions(debugInteractions);
            debugInteractions.Add(DEBUG_MakeFull.Singleton);
            debugInteractions.Add(DEBUG_MakeEmpty.Singleton);
        }

        /// <summary>
        /// With default tunables a full can scores -15 and any other can scores 0.
        /// </summary>
        public override float GetEnvironmentScore(Sim sim)
        {
            if (IsCanFull())
            {
                return EnvironmentFull;
            }
            else
            {
                return EnvironmentNonFull;
            }
        }

        /// <summary>
        /// Keeps the broadcaster tied to the fill level: any trash creates it, an empty can removes
        /// it.
        /// </summary>
        protected override void OnTrashUnitsUsedChanged()
        {
            if (TrashUnitsUsed > 0)
            {
                CreateTrashcanBroadcaster();
            }
            else
            {
                RemoveTrashcanBroadcaster();
            }
        }

        protected override string TrashcanActorName
        {
            get
            {
                return "indoorTrashcan";
            }
        }

        public override void SetStateEmpty()
        {
            base.SetGeometryState("garbageEmpty");
        }

        public override void SetStateFull()
        {
            base.SetGeometryState("garbageFull");
        }

        /// <summary>
        /// Example with capacity 20: a broken can never qualifies; an autonomous Neat Sim needs at
        /// least 10 units (20 × 0.5); other autonomous Sims need IsCanFull; a user-directed empty
        /// needs just 1 unit. A null Repairable skips the broken check.
        /// </summary>
        public override bool CanBeEmptiedNowBySim(Sim s, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if ((Repairable != null) && Repairable.Broken)
            {
                return false;
            }
            if (isAutonomous)
            {
                if (s.HasTrait(TraitNames.Neat))
                {
                    return TrashUnitsUsed >= (TrashUnitCapacity * 0.50f);
                }
                return IsCanFull();
            }
            return TrashUnitsUsed > 0;
        }

        private void CreateTrashcanBroadcaster()
        {
            // Guarded so repeated calls while the can holds trash keep a single broadcaster.
            if (mBroadcaster == null)
            {
                mBroadcaster = new ReactionBroadcaster(this, kTrashcanBroadcasterParams, AddTrashcanTopic);
            }
        }

        /// <summary>
        /// Broadcaster callback: each Sim it reaches gets the "Trashcan" conversation topic.
        /// </summary>
        private void AddTrashcanTopic(Sim sim, ReactionBroadcaster broadcaster)
        {
            string topic = "Trashcan";

            ActiveTopic.AddToSim(sim, topic, null);
        }

        private void RemoveTrashcanBroadcaster()
        {
            if (mBroadcaster != null)
            {
                // Disposed before clearing, so the next non-zero count builds a fresh broadcaster.
                mBroadcaster.Dispose();
                mBroadcaster = null;
            }
        }

        /// <summary>
        /// Returns the point 0.27 units behind the can's position, along the negative of its
        /// forward vector.
        /// </summary>
        public Vector3 GetFreakOutPosition()
        {
            Vector3 modelPos = this.Position;
            Vector3 forward = this.ForwardVector;
            Vector3 trashcanBin = modelPos - (forward * .27f);
            return trashcanBin;
        }
        #endregion
    }
    #endregion

    #region TrashcanIndoorWithLid
    /// <summary>
    /// Lidded indoor can: three routing slots and its own geometry state names "empty" and "full".
    /// </summary>
    public class TrashcanIndoorWithLid : TrashcanIndoor
    {
        #region Properties
        public override Slot[] RouteEnterSlots
        {
            get
            {
                return new Slot[] { Slot.RoutingSlot_0,
                                     Slot.RoutingSlot_1,
                                     Slot.RoutingSlot_2 };
            }
        }
        #endregion

        #region Methods
        public override void SetStateEmpty()
        {
            this.SetGeometryState("empty");
        }

        public override void SetStateFull()
        {
            this.SetGeometryState("full");
        }
        #endregion
    }
    #endregion

    #region TrashcanSeason
    /// <summary>
    /// Seasonal can with its own tunables, so its capacity and environment scores can be tuned
    /// apart from the base indoor can; the defaults are the same.
    /// </summary>
    public class TrashcanSeason : TrashcanIndoor
    {
        #region Variables (Tunables)
        [Tunable]
        private static int kTrashUnitCapacity = 20;
        [TunableComment("Environment hit for a non-full indoor trashcan.")]
        [Tunable]
        private static float kEnvironmentNonFull;
        [TunableComment("Environment hit for a full indoor trashcan.")]
        [Tunable]
        private static float kEnvironmentFull = -15f;
        #endregion

        #region Properties
        public override int TrashUnitCapacity
        {
            get
            {
                return kTrashUnitCapacity;
            }
        }

        public override float EnvironmentNonFull
        {
            get
            {
                return kEnvironmentNonFull;
            }
        }

        public override float EnvironmentFull
        {
            get
            {
                return kEnvironmentFull;
            }
        }
        #endregion
    }
    #endregion

    #region TrashcanIndoorModernHouseboat
    /// <summary>
    /// Adds no members; it behaves as the lidded indoor can and only adds the houseboat trash can
    /// interface and the others listed.
    /// </summary>
    public class TrashcanIndoorModernHouseboat : TrashcanIndoorWithLid, IResidentialHouseboatTrashCan, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, SimIFace.CustomContent.IExportableContent
    {
    }
    #endregion
}
