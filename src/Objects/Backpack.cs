/*
 * Models a carryable backpack that a sim can mark as active in their inventory and then hold while
 * routing, with a visible prop that appears and disappears through animation events. The
 * UseBackpack interaction toggles the active state: depending on the sim's posture, it either
 * queues a hidden StartUsingBackpack or StopUsingBackpack continuation or just flips the
 * UsingBackpack flag. StartUsingBackpack installs HoldingBackpackPosture, whose constructor marks
 * the backpack active, creates the prop and wires the animation and route handlers. Its cleanup
 * destroys the prop and unhooks those handlers. The UsingBackpack setter keeps the per-sim
 * car-sequence and global lot-change subscriptions in step with the flag, and Dispose removes
 * them.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
namespace Sims3.Gameplay.Objects
{
    /// <summary>
    /// Abstract base; each concrete backpack supplies the instance name used to create its held
    /// prop through PropBackpackName.
    /// </summary>
    public abstract class Backpack : GameObject, IPlaceableObject, IHasRouteRadius, INonPurgeableFromNPCInventory
    {
        public abstract string PropBackpackName
        {
            get;
        }
        [Tunable, TunableComment("Distance away from the backpack that the sim will route to in order to pick it up.")]
        private static float kRouteRadiusToPickUp = 0.5f;
        /// <summary>
        /// Prefix for every key built by LocalizeString; the entry name is appended after a colon.
        /// </summary>
        private static readonly string sLocalizationKey = "Gameplay/Objects/Miscellaneous/Backpack";
        /// <summary>
        /// When false, the holding posture reports itself as implicit.
        /// </summary>
        public static bool kDebug;
        [TunableComment("Minimum distance (squared) of a route that a sim should pull out their backpack."), Tunable]
        public static float kMinimumDistanceToUseBackpack = 3f;
        [Tunable, TunableComment("Comma-Separated List of Backpack Medator Instance Names that will be used when giving random backpacks")]
        public static string[] kBackpackMedatorInstanceNames = new string[]
        {
            "backpackCollege"
        };
        /// <summary>
        /// Set through UsingBackpack so the event subscriptions follow it;
        /// GetActiveBackpackForActor treats a backpack with this set as the sim's active one.
        /// </summary>
        private bool mUseBackpack;
        private bool mBeingPlaced;
        private bool mPlaced = true;
        /// <summary>
        /// Held prop shown in the sim's hand; null until CreatePropBackpack runs and again after
        /// DestroyPropBackpack.
        /// </summary>
        private BackpackProp mPropBackpack;
        public Backpack()
        {
        }
        public GameObject PropBackpack
        {
            get
            {
                return this.mPropBackpack;
            }
        }
        public bool UsingBackpack
        {
            get
            {
                return this.mUseBackpack;
            }
            // Only a real change does anything. While the backpack sits in an inventory, both
            // handlers are first removed, so turning the flag on never subscribes twice. They are
            // re-added only when the value is true and the owner is a sim with a routing
            // component. Setting false therefore just unsubscribes. Outside an inventory only the
            // field changes.
            set
            {
                if (this.mUseBackpack != value)
                {
                    if (this.ItemComp.InventoryParent != null)
                    {
                        // Removed before the sim check, so if the inventory owner is not a sim,
                        // the lot handler is dropped and not re-added.
                        Sim.OnLotChangedEvent -= new Sim.OnLotChanged(this.OnLotChanged);
                        Sim sim = this.ItemComp.InventoryParent.Owner as Sim;
                        if (sim != null && sim.SimRoutingComponent != null)
                        {
                            sim.SimRoutingComponent.OnCarSequenceFinished -= new SimRoutingComponent.CarSequenceEvent(Backpack.CarSequenceFinishedCallback);
                            if (value)
                            {
                                sim.SimRoutingComponent.OnCarSequenceFinished += new SimRoutingComponent.CarSequenceEvent(Backpack.CarSequenceFinishedCallback);
                                Sim.OnLotChangedEvent += new Sim.OnLotChanged(this.OnLotChanged);
                            }
                        }
                    }
                    this.mUseBackpack = value;
                }
            }
        }
        public override void OnStartup()
        {
            // Registers the backpack as a sim inventory item; ItemComp, used by the inventory
            // hooks below, comes from this component.
            base.AddComponent<ItemComponent>(new object[]
            {
                ItemComponent.SimInventoryItem
            });
            // Keeps each backpack in its own inventory slot, so UseBackpack and the active flag
            // apply to one specific backpack.
            base.AddFlags(GameObject.FlagField.DoesNotStack);
            base.AddInteraction(PutInInventory.Singleton);
            // UseBackpack is offered on the backpack while it is in an inventory; PutInInventory
            // is offered in the world.
            base.AddInventoryInteraction(Backpack.UseBackpack.Singleton);
            this.ItemComp.OnAddToInventoryEvent += new ItemComponent.OnAddToInventoryCallback(this.OnAddToInventoryEvent);
            this.ItemComp.OnRemoveFromInventoryEvent += new ItemComponent.OnRemoveFromInventoryCallback(this.OnRemoveFromInventoryEvent);
            // The in-world model uses "onSurface"; the held prop is switched to "inUse" in
            // CreatePropBackpack.
            base.SetGeometryState("onSurface");
        }
        /// <summary>
        /// Moving into a sim's inventory resets the flag, so a backpack never arrives there already
        /// active; adding to a non-sim inventory leaves it as is.
        /// </summary>
        private void OnAddToInventoryEvent(IGameObject objAdded, Inventory inventory)
        {
            Sim sim = inventory.Owner as Sim;
            if (sim != null)
            {
                this.UsingBackpack = false;
            }
        }
        /// <summary>
        /// Leaving a sim's inventory clears the flag in the same way, so a dropped or transferred
        /// backpack stops being treated as active.
        /// </summary>
        private void OnRemoveFromInventoryEvent(IGameObject objRemoved, Inventory inventory)
        {
            Sim sim = inventory.Owner as Sim;
            if (sim != null)
            {
                this.UsingBackpack = false;
            }
        }
        public override void Dispose()
        {
            // The car and lot handlers are removed here; the car handler is static, so it stays
            // subscribed on the sim unless this instance removes it.
            if (this.UsingBackpack && this.ItemComp.InventoryParent != null)
            {
                Sim.OnLotChangedEvent -= new Sim.OnLotChanged(this.OnLotChanged);
                Sim sim = this.ItemComp.InventoryParent.Owner as Sim;
                if (sim != null && sim.SimRoutingComponent != null)
                {
                    sim.SimRoutingComponent.OnCarSequenceFinished -= new SimRoutingComponent.CarSequenceEvent(Backpack.CarSequenceFinishedCallback);
                }
            }
            // The inventory hooks are removed after the car and lot handlers, because those need
            // ItemComp.InventoryParent to find the owning sim.
            this.ItemComp.OnAddToInventoryEvent -= new ItemComponent.OnAddToInventoryCallback(this.OnAddToInventoryEvent);
            this.ItemComp.OnRemoveFromInventoryEvent -= new ItemComponent.OnRemoveFromInventoryCallback(this.OnRemoveFromInventoryEvent);
            this.DestroyPropBackpack();
            base.Dispose();
        }
        /// <summary>
        /// Static, so every backpack subscribes the same delegate and any backpack's unsubscribe
        /// removes it. The posture is pushed only when the current simulator task is the sim's own,
        /// so it happens on that sim's task and not on whatever task finished the car sequence.
        /// </summary>
        private static void CarSequenceFinishedCallback(Sim sim)
        {
            if (Simulator.CurrentTask == sim.ObjectId)
            {
                sim.PushBackpackPostureIfNecessary();
            }
        }
        /// <summary>
        /// Fires for any sim's lot change. It reacts only when the sim is this backpack's inventory
        /// owner and has arrived on their home lot, so the backpack stops being active when the sim
        /// gets home.
        /// </summary>
        private void OnLotChanged(Sim sim, Lot oldLot, Lot newLot)
        {
            if (this.ItemComp.InventoryParent.Owner == sim && newLot == sim.LotHome)
            {
                this.UsingBackpack = false;
            }
        }
        /// <summary>
        /// Clears only the first active backpack found, then asks the sim to drop the holding
        /// posture if it is in it.
        /// </summary>
        public static void StopUsingAnyActiveBackpacks(Sim sim)
        {
            Backpack activeBackpackForActor = Backpack.GetActiveBackpackForActor(sim);
            if (activeBackpackForActor != null)
            {
                activeBackpackForActor.UsingBackpack = false;
                sim.PopBackpackPostureIfNecessary();
            }
        }
        /// <summary>
        /// Same checks as UseBackpack's Test, but without greyed-out tooltips. Children and
        /// younger, ghosts, pets, dying sims, EP11 bots, the listed occult types and sims with a
        /// werewolf or zombie buff are refused.
        /// </summary>
        public static bool IsAllowedToUseBackpack(Sim sim)
        {
            if (sim.SimDescription.ChildOrBelow)
            {
                return false;
            }
            if (sim.SimDescription.IsGhost || sim.IsPet || sim.SimDescription.DeathStyle != SimDescription.DeathType.None)
            {
                return false;
            }
            if (sim.IsEP11Bot)
            {
                return false;
            }
            OccultTypes currentOccultTypes = sim.OccultManager.CurrentOccultTypes;
            // The switch compares the whole CurrentOccultTypes value, so a sim is refused here
            // only when that value equals one of the listed cases.
            switch (currentOccultTypes)
            {
                case OccultTypes.Vampire:
                case OccultTypes.Mummy:
                case OccultTypes.Frankenstein:
                case OccultTypes.Unicorn:
                case OccultTypes.Genie:
                case OccultTypes.Fairy:
                case OccultTypes.Witch:
                    return false;
            }
            return !sim.BuffManager.HasAnyElement(new BuffNames[]
            {
                BuffNames.Werewolf,
                BuffNames.Zombie,
                BuffNames.PermaZombie
            });
        }
        public static bool HasAnActiveBackpack(Sim sim)
        {
            Backpack activeBackpackForActor = Backpack.GetActiveBackpackForActor(sim);
            return activeBackpackForActor != null;
        }
        /// <summary>
        /// Lists the walk styles GetAdjustedWalkStyleForBackpack maps to a backpack-compatible
        /// style; any other style, such as one already adjusted, returns false.
        /// </summary>
        public static bool IsAdjustedWalkStyleValidForBackpack(Sim.WalkStyle adjustedWalkstyle)
        {
            switch (adjustedWalkstyle)
            {
                case Sim.WalkStyle.Walk:
                case Sim.WalkStyle.FastWalk:
                case Sim.WalkStyle.FastJog:
                case Sim.WalkStyle.Run:
                case Sim.WalkStyle.FastRun:
                case Sim.WalkStyle.ForceRun:
                case Sim.WalkStyle.ForceWalk:
                case Sim.WalkStyle.AutoSelect:
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Walk, FastWalk, ForceWalk and AutoSelect become BackpackWalk, and Run, FastRun and
        /// ForceRun become BackpackRun. FastJog is returned unchanged. For example, Run yields
        /// BackpackRun, and a style not listed comes back as given.
        /// </summary>
        public static Sim.WalkStyle GetAdjustedWalkStyleForBackpack(Sim.WalkStyle walkstyle)
        {
            switch (walkstyle)
            {
                case Sim.WalkStyle.Walk:
                case Sim.WalkStyle.FastWalk:
                case Sim.WalkStyle.ForceWalk:
                case Sim.WalkStyle.AutoSelect:
                    return Sim.WalkStyle.BackpackWalk;
                case Sim.WalkStyle.FastJog:
                    return Sim.WalkStyle.FastJog;
                case Sim.WalkStyle.Run:
                case Sim.WalkStyle.FastRun:
                case Sim.WalkStyle.ForceRun:
                    return Sim.WalkStyle.BackpackRun;
                default:
                    return walkstyle;
            }
        }
        /// <summary>
        /// Returns the first backpack in the sim's inventory whose flag is set. It returns null for
        /// a null sim, a sim without an inventory, or when no backpack is active.
        /// </summary>
        public static Backpack GetActiveBackpackForActor(Sim sim)
        {
            if (sim != null && sim.Inventory != null)
            {
                List<Backpack> list = sim.Inventory.FindAll<Backpack>(false);
                foreach (Backpack current in list)
                {
                    if (current.UsingBackpack)
                    {
                        return current;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Does nothing if a prop already exists, so repeated posture setups reuse one prop. The
        /// new prop is created out of the world and faded out at once with zero duration, so it
        /// stays invisible until animation event 101 fades it in. Copying the design patterns makes
        /// the prop look like this backpack.
        /// </summary>
        public void CreatePropBackpack()
        {
            if (this.mPropBackpack == null)
            {
                this.mPropBackpack = (GlobalFunctions.CreateObject(this.PropBackpackName, ProductVersion.EP9, Vector3.OutOfWorld, 0, Vector3.UnitX, "Sims3.Gameplay.Objects.BackpackProp", null) as BackpackProp);
                // The back reference lets the prop reach its backpack; DestroyPropBackpack clears
                // it before destroying the prop.
                this.mPropBackpack.SetParentBackpack(this);
                this.mPropBackpack.FadeOut(false, false, 0f);
                this.mPropBackpack.SetGeometryState("inUse");
                Backpack.CopyComplateToObject(this, this.mPropBackpack);
            }
        }
        /// <summary>
        /// Unparents the prop and clears its back reference before destroying it. Nulling the field
        /// lets a later CreatePropBackpack build a fresh one; calling this with no prop does
        /// nothing.
        /// </summary>
        public void DestroyPropBackpack()
        {
            if (this.mPropBackpack != null)
            {
                this.mPropBackpack.UnParent();
                this.mPropBackpack.SetParentBackpack(null);
                this.mPropBackpack.Destroy();
                this.mPropBackpack = null;
            }
        }
        /// <summary>
        /// Reads the source object's design patterns and builds a design swap for the target. The
        /// same sorted list is passed to both calls, so what extraction records in it reaches the
        /// swap setup. If no swap can be built, the target is left unchanged.
        /// </summary>
        public static void CopyComplateToObject(GameObject sourceObj, GameObject targetObj)
        {
            SortedList<string, bool> sortedList = new SortedList<string, bool>();
            SortedList<string, Complate> patterns = Complate.ExtractPatterns(sourceObj.ObjectId, sortedList);
            DesignModeSwap designModeSwap = Complate.SetupDesignSwap(targetObj.ObjectId, patterns, false, sortedList);
            if (designModeSwap != null)
            {
                designModeSwap.ApplyToObject();
            }
        }
        /// <summary>
        /// Returns null when the chosen instance does not create a Backpack. Otherwise it reapplies
        /// the new backpack's own patterns to itself.
        /// </summary>
        public static Backpack CreateRandomBackpack()
        {
            string randomStringFromList = RandomUtil.GetRandomStringFromList(Backpack.kBackpackMedatorInstanceNames);
            Backpack backpack = GlobalFunctions.CreateObjectOutOfWorld(randomStringFromList, ProductVersion.EP9) as Backpack;
            if (backpack != null)
            {
                Backpack.CopyComplateToObject(backpack, backpack);
            }
            return backpack;
        }
        /// <summary>
        /// Returning false means the backpack cannot be stowed in the world.
        /// </summary>
        public bool CanBeStowedInWorld
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// BeingPlaced and Placed are plain stored flags; nothing here reads them, and Placed
        /// starts true.
        /// </summary>
        public bool BeingPlaced
        {
            get
            {
                return this.mBeingPlaced;
            }
            set
            {
                this.mBeingPlaced = value;
            }
        }
        public bool Placed
        {
            get
            {
                return this.mPlaced;
            }
            set
            {
                this.mPlaced = value;
            }
        }
        public bool CanBePutInInventory
        {
            get
            {
                return true;
            }
        }
        public bool CanBePlacedOnOtherResidentialLots
        {
            get
            {
                return true;
            }
        }
        public void PostPlacedBehavior(Sim actor)
        {
        }
        public float CarryRouteToObjectRadius
        {
            get
            {
                return Backpack.kRouteRadiusToPickUp;
            }
        }
        /// <summary>
        /// Builds the key as prefix, colon and name; for example "StopUsingBackpack" becomes the
        /// backpack key followed by ":StopUsingBackpack".
        /// </summary>
        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, Backpack.sLocalizationKey + ":" + name, parameters);
        }
        /// <summary>
        /// Immediate toggle offered on an inventory backpack. The menu label follows the current
        /// flag, and the run either queues the animated start or stop interaction or flips the flag
        /// directly.
        /// </summary>
        private sealed class UseBackpack : ImmediateInteraction<Sim, Backpack>
        {
            [DoesntRequireTuning]
            private sealed class Definition : ImmediateInteractionDefinition<Sim, Backpack, Backpack.UseBackpack>
            {
                protected override string GetInteractionName(Sim a, Backpack target, InteractionObjectPair interaction)
                {
                    if (target.UsingBackpack)
                    {
                        return Backpack.LocalizeString(a.IsFemale, "StopUsingBackpack", new object[0]);
                    }
                    return Backpack.LocalizeString(a.IsFemale, "StartUsingBackpack", new object[0]);
                }
                /// <summary>
                /// Same refusals as IsAllowedToUseBackpack. In addition, the occult and
                /// transformation-buff cases set a greyed-out tooltip, so the player sees why the
                /// option is disabled, while the other cases simply hide it.
                /// </summary>
                protected override bool Test(Sim a, Backpack target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (a.SimDescription.ChildOrBelow)
                    {
                        return false;
                    }
                    if (a.SimDescription.IsGhost || a.IsPet || a.SimDescription.DeathStyle != SimDescription.DeathType.None)
                    {
                        return false;
                    }
                    if (a.IsEP11Bot)
                    {
                        return false;
                    }
                    OccultTypes currentOccultTypes = a.OccultManager.CurrentOccultTypes;
                    switch (currentOccultTypes)
                    {
                        case OccultTypes.Vampire:
                        case OccultTypes.Mummy:
                        case OccultTypes.Frankenstein:
                        case OccultTypes.Unicorn:
                        case OccultTypes.Genie:
                        case OccultTypes.Fairy:
                        case OccultTypes.Witch:
                            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Backpack.LocalizeString(a.IsFemale, "OccultCantWearBackpack", new object[0]));
                            return false;
                    }
                    if (a.BuffManager.HasAnyElement(new BuffNames[]
					{
						BuffNames.Werewolf,
						BuffNames.Zombie,
						BuffNames.PermaZombie
					}))
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Backpack.LocalizeString(a.IsFemale, "TransformationBuffCantWearBackpack", new object[0]));
                        return false;
                    }
                    return true;
                }
            }
            public static readonly InteractionDefinition Singleton = new Backpack.UseBackpack.Definition();
            /// <summary>
            /// Active and holding the posture: queue a hidden StopUsingBackpack so the put-away
            /// plays. Active without the posture: just clear the flag. Inactive and holding or
            /// standing: queue a hidden StartUsingBackpack to pull it out. Inactive in any other
            /// posture: only set the flag, with no animation. In every case the interaction returns
            /// true.
            /// </summary>
            protected override bool RunFromInventory()
            {
                if (base.Target.UsingBackpack)
                {
                    if (base.Actor.Posture is Backpack.HoldingBackpackPosture)
                    {
                        // Skips queuing when the same stop interaction for this backpack is
                        // already pending, so repeated clicks add only one.
                        if (!base.Actor.InteractionQueue.HasInteractionOfTypeAndTarget(Backpack.StopUsingBackpack.Singleton, base.Target))
                        {
                            InteractionInstance interactionInstance = Backpack.StopUsingBackpack.Singleton.CreateInstance(base.Target, base.Actor, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
                            interactionInstance.Hidden = true;
                            base.Actor.InteractionQueue.PushAsContinuation(interactionInstance, true);
                        }
                    }
                    else
                    {
                        base.Target.UsingBackpack = false;
                    }
                }
                else if (base.Actor.Posture is Backpack.HoldingBackpackPosture || base.Actor.Posture == base.Actor.Standing)
                {
                    // Same duplicate guard for the start interaction.
                    if (!base.Actor.InteractionQueue.HasInteractionOfTypeAndTarget(Backpack.StartUsingBackpack.Singleton, base.Target))
                    {
                        InteractionInstance interactionInstance2 = Backpack.StartUsingBackpack.Singleton.CreateInstance(base.Target, base.Actor, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
                        interactionInstance2.Hidden = true;
                        base.Actor.InteractionQueue.PushAsContinuation(interactionInstance2, true);
                    }
                }
                else
                {
                    base.Target.UsingBackpack = true;
                }
                return true;
            }
        }
        /// <summary>
        /// Makes this backpack the sim's active one and, if the sim is not already holding a
        /// backpack, enters the holding posture with the pull-out animation.
        /// </summary>
        public sealed class StartUsingBackpack : Interaction<Sim, Backpack>
        {
            private sealed class Definition : InteractionDefinition<Sim, Backpack, Backpack.StartUsingBackpack>
            {
                protected override bool Test(Sim a, Backpack target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
            public static readonly InteractionDefinition Singleton = new Backpack.StartUsingBackpack.Definition();
            protected override bool RunFromInventory()
            {
                base.StandardEntry(false);
                base.BeginCommodityUpdates();
                // Deactivating any other active backpack first keeps the sim with only one active
                // at a time. This must run before the new posture, because the posture constructor
                // sets this backpack's flag.
                Backpack.StopUsingAnyActiveBackpacks(base.Actor);
                if (!(base.Actor.Posture is Backpack.HoldingBackpackPosture))
                {
                    StateMachineClient stateMachineClient = StateMachineClient.Acquire(base.Actor, "Backpack");
                    // The posture constructor marks the backpack active, creates the prop and
                    // enters the state machine; requesting "Pull Out" then plays the take-out
                    // animation.
                    base.Actor.Posture = new Backpack.HoldingBackpackPosture(base.Actor, base.Target, stateMachineClient);
                    base.Actor.Posture.CurrentStateMachine.RequestState("x", "Pull Out");
                }
                base.EndCommodityUpdates(true);
                base.StandardExit(false, false);
                return true;
            }
        }
        /// <summary>
        /// Puts the backpack away. With UnsetUsingBackpack true, it also deactivates the backpack.
        /// With false, it only pops the holding posture and leaves the backpack marked active for
        /// later use.
        /// </summary>
        public sealed class StopUsingBackpack : Interaction<Sim, Backpack>
        {
            private sealed class Definition : InteractionDefinition<Sim, Backpack, Backpack.StopUsingBackpack>
            {
                protected override bool Test(Sim a, Backpack target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
            public static readonly InteractionDefinition Singleton = new Backpack.StopUsingBackpack.Definition();
            /// <summary>
            /// GetStandingTransition sets this to false, so leaving the posture to stand does not
            /// turn the backpack off.
            /// </summary>
            public bool UnsetUsingBackpack = true;
            protected override bool RunFromInventory()
            {
                base.StandardEntry(false);
                base.BeginCommodityUpdates();
                if (this.UnsetUsingBackpack)
                {
                    // Clears the first active backpack and pops the posture. Clearing the target
                    // directly afterwards covers the case where the target is not the backpack
                    // that was found.
                    Backpack.StopUsingAnyActiveBackpacks(base.Actor);
                    base.Target.UsingBackpack = false;
                }
                else
                {
                    base.Actor.PopBackpackPostureIfNecessary();
                }
                base.EndCommodityUpdates(true);
                base.StandardExit(false, false);
                return true;
            }
        }
        /// <summary>
        /// Self-targeted entry that stands in for the sim's backpack; AddInteractions replaces it
        /// with UseBackpack on that backpack, so the toggle can be offered on the sim itself.
        /// </summary>
        public sealed class UseBackpackProxy : Interaction<Sim, Sim>
        {
            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, Backpack.UseBackpackProxy>
            {
                protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
                {
                    return "Never Displayed: UseBackpackProxy";
                }
                protected override bool Test(Sim Actor, Sim Target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
                protected override void AddInteractions(InteractionObjectPair iop, Sim Actor, Sim Target, List<InteractionObjectPair> results)
                {
                    // Only a sim targeting itself gets the option, and only for the first backpack
                    // found in its inventory; with no backpack, nothing is added.
                    if (Actor == Target)
                    {
                        Backpack backpack = Actor.Inventory.Find<Backpack>();
                        if (backpack != null)
                        {
                            results.Add(new InteractionObjectPair(Backpack.UseBackpack.Singleton, backpack));
                        }
                    }
                }
            }
            public static readonly InteractionDefinition Singleton = new Backpack.UseBackpackProxy.Definition();
            protected override bool Run()
            {
                throw new NotImplementedException("This interaction should never be run");
            }
        }
        /// <summary>
        /// Posture for a sim holding the backpack prop. It owns the backpack state machine and the
        /// route-finished subscription, and both are released in CleanUpPosture or Dispose.
        /// </summary>
        public class HoldingBackpackPosture : Posture, IDisposable, IHaveCustomTransitionForNullPosturePreconditions
        {
            private Sim mActor;
            private Backpack mBackpack;
            private bool mIsExiting;
            private HoldingBackpackPosture()
            {
            }
            /// <summary>
            /// The actor and backpack are stored before anything else, since the handlers and
            /// cleanup rely on them. Setting UsingBackpack here makes the posture itself the point
            /// where the backpack becomes active. The route handler is removed before being added,
            /// so it is never subscribed twice.
            /// </summary>
            public HoldingBackpackPosture(Sim actor, Backpack backpack, StateMachineClient smc)
                : base(smc)
            {
                this.mActor = actor;
                this.mBackpack = backpack;
                this.mBackpack.UsingBackpack = true;
                this.mBackpack.AddToUseList(this.mActor);
                this.mActor.SimRoutingComponent.OnRouteActionsFinished -= new RoutingComponent.RouteActionsFinishedDelegate(this.OnSimRouteActionsFinished);
                this.mActor.SimRoutingComponent.OnRouteActionsFinished += new RoutingComponent.RouteActionsFinishedDelegate(this.OnSimRouteActionsFinished);
                this.mBackpack.CreatePropBackpack();
                // The state machine's "x" actor is the sim and "Backpack" is the prop created just
                // above, so CreatePropBackpack must come first.
                smc.SetActor("x", this.mActor);
                smc.SetActor("Backpack", this.mBackpack.PropBackpack);
                smc.EnterState("x", "Enter");
                // All three handlers are one-shot and go through OnAnimationEvent, which decides
                // from the event whether to fade the prop in or out.
                smc.AddOneShotStateEnteredEventHandler("Loop", new SacsEventHandler(this.OnAnimationEvent));
                smc.AddSynchronousOneShotScriptEventHandler(101u, new SacsEventHandler(this.OnAnimationEvent));
                smc.AddSynchronousOneShotScriptEventHandler(102u, new SacsEventHandler(this.OnAnimationEvent));
            }
            /// <summary>
            /// Returns early when the backpack or its prop is gone, since the prop may already have
            /// been destroyed by cleanup. Event 101, or any event with subtype 3, fades the prop
            /// in; event 102 fades it out.
            /// </summary>
            private void OnAnimationEvent(StateMachineClient smc, IEvent evt)
            {
                if (this.mBackpack == null || this.mBackpack.PropBackpack == null)
                {
                    return;
                }
                if (evt.EventId == 101u || evt.EventSubType == 3u)
                {
                    this.mBackpack.PropBackpack.FadeIn();
                    return;
                }
                if (evt.EventId == 102u)
                {
                    this.mBackpack.PropBackpack.FadeOut(false, false);
                }
            }
            /// <summary>
            /// When a route ends, the posture is popped so the backpack is put away, unless the
            /// next interaction is a plain GoHere walk, targets a rabbit hole, or the sim already
            /// has an exit reason. For a GoHere or rabbit-hole trip the backpack stays out.
            /// </summary>
            public void OnSimRouteActionsFinished(GameObject routingObject, bool routeSuccess)
            {
                InteractionInstance headInteraction = this.mActor.InteractionQueue.GetHeadInteraction();
                if (this.mActor.Posture is Backpack.HoldingBackpackPosture && headInteraction != null && !(headInteraction is Terrain.GoHere) && !(headInteraction.Target is RabbitHole) && !this.mActor.HasExitReason())
                {
                    this.mActor.PopPosture();
                }
            }
            public bool IsExiting
            {
                get
                {
                    return this.mIsExiting;
                }
            }
            public override bool PerformIdleLogic
            {
                get
                {
                    return false;
                }
            }
            public override bool AllowsReactionOverlay()
            {
                return false;
            }
            public override bool AllowsNormalSocials()
            {
                return true;
            }
            public override bool AllowsRouting()
            {
                return true;
            }
            public override IGameObject Container
            {
                get
                {
                    return this.mActor;
                }
            }
            public override string Name
            {
                get
                {
                    return Localization.LocalizeString(this.mActor.IsFemale, "Gameplay/Actors/Postures:HoldingBackpack", new object[0]);
                }
            }
            public override bool Implicit
            {
                get
                {
                    // Normally implicit; with kDebug set, the posture is shown as an explicit one.
                    return !Backpack.kDebug;
                }
            }
            protected override void PopulateInteractions()
            {
            }
            /// <summary>
            /// Scores 1 for Standing, TargetInInventory and HoldingBackpack, so interactions
            /// needing those are met without leaving the posture. PreferIfCurrentPosture scores 1
            /// only while the actor is in this posture type. Any other kind scores 0.
            /// </summary>
            public override float Satisfaction(CommodityKind condition, IGameObject target)
            {
                switch (condition)
                {
                    case CommodityKind.Standing:
                        return 1f;
                    case CommodityKind.PreferIfCurrentPosture:
                        if (this.mActor.Posture is Backpack.HoldingBackpackPosture)
                        {
                            return 1f;
                        }
                        return 0f;
                    case CommodityKind.TargetInInventory:
                        return 1f;
                    case CommodityKind.HoldingBackpack:
                        return 1f;
                }
                return 0f;
            }
            /// <summary>
            /// A check with no options and no required commodity always passes, so interactions
            /// without posture needs can run while holding the backpack; everything else goes to
            /// the base rules.
            /// </summary>
            public override bool Satisfies(PreconditionOptions options, IGameObject target, CommodityKind requiredCheck)
            {
                if (options == null && requiredCheck == CommodityKind.None)
                {
                    return true;
                }
                return base.Satisfies(options, target, requiredCheck);
            }
            /// <summary>
            /// Interactions targeting the sim itself, other than those marked
            /// IRouteFromInventoryOrSelfWithoutCarrying, first move the sim to standing by putting
            /// the backpack away. Interactions without posture preconditions need no transition
            /// (null); the rest search for one normally.
            /// </summary>
            public override InteractionInstance GetTransition(InteractionInstance interaction)
            {
                if (interaction.Target == this.mActor && !(interaction is IRouteFromInventoryOrSelfWithoutCarrying))
                {
                    return this.GetStandingTransition();
                }
                if (interaction.PosturePreconditions == null)
                {
                    return null;
                }
                return Posture.FindTransitionInteraction(interaction, CommodityKind.None);
            }
            /// <summary>
            /// Keeps the state machine in "Loop" and hands back a bridge at "Hold", so idling keeps
            /// the carry animation.
            /// </summary>
            public override BridgeOrigin Idle()
            {
                base.CurrentStateMachine.RequestState("x", "Loop");
                return new BridgeOrigin(base.CurrentStateMachine, "x", new string[]
                {
                    "Hold"
                });
            }
            /// <summary>
            /// The stop interaction inherits the actor's current priority and has
            /// UnsetUsingBackpack false, so moving to standing pops the posture but leaves the
            /// backpack active.
            /// </summary>
            public override InteractionInstance GetStandingTransition()
            {
                Backpack.StopUsingBackpack stopUsingBackpack = Backpack.StopUsingBackpack.Singleton.CreateInstance(this.mBackpack, this.mActor, this.mActor.InheritedPriority(), false, true) as Backpack.StopUsingBackpack;
                stopUsingBackpack.UnsetUsingBackpack = false;
                return stopUsingBackpack;
            }
            public override ScriptPosture GetSacsPostureParameter()
            {
                return ScriptPosture.None;
            }
            /// <summary>
            /// A reset tears the posture down at once and returns null, so no posture replaces it.
            /// </summary>
            public override Posture OnReset(IGameObject objectBeingReset)
            {
                this.CleanUpPosture();
                return null;
            }
            /// <summary>
            /// mIsExiting makes the exit run once even if called again. The "Exit" state is
            /// requested before cleanup, because cleanup disposes the state machine.
            /// </summary>
            public override void OnExitPosture()
            {
                if (!this.mIsExiting)
                {
                    this.mIsExiting = true;
                    if (base.CurrentStateMachine != null)
                    {
                        base.CurrentStateMachine.RequestState(true, "x", "Exit");
                    }
                    this.CleanUpPosture();
                }
            }
            public override void Shoo(bool @yield, List<Sim> shooedSims)
            {
                throw new Exception("The method or operation is not implemented.");
            }
            /// <summary>
            /// Releases the use-list entry, destroys the prop, disposes the state machine and
            /// unhooks the route handler. Each step checks its own state, so a second call finds
            /// nothing left to release.
            /// </summary>
            private void CleanUpPosture()
            {
                if (this.mBackpack.IsActorUsingMe(this.mActor))
                {
                    this.mBackpack.RemoveFromUseList(this.mActor);
                }
                this.mBackpack.DestroyPropBackpack();
                if (base.CurrentStateMachine != null)
                {
                    base.CurrentStateMachine.RemoveAllEventHandlers();
                    base.CurrentStateMachine.Dispose();
                    base.CurrentStateMachine = null;
                }
                if (this.mActor.SimRoutingComponent != null)
                {
                    this.mActor.SimRoutingComponent.OnRouteActionsFinished -= new RoutingComponent.RouteActionsFinishedDelegate(this.OnSimRouteActionsFinished);
                }
            }
            public override string ToString()
            {
                return "Holding Backpack Posture";
            }
            ~HoldingBackpackPosture()
            {
                this.Dispose(true);
            }
            public void Dispose()
            {
                this.Dispose(false);
            }
            /// <summary>
            /// Releases the state machine and the route subscription, but not the prop or the use
            /// list. Only the explicit Dispose() path suppresses finalization.
            /// </summary>
            private void Dispose(bool fromDtor)
            {
                if (base.CurrentStateMachine != null)
                {
                    base.CurrentStateMachine.RemoveAllEventHandlers();
                    base.CurrentStateMachine.Dispose();
                    base.CurrentStateMachine = null;
                }
                if (this.mActor.SimRoutingComponent != null)
                {
                    this.mActor.SimRoutingComponent.OnRouteActionsFinished -= new RoutingComponent.RouteActionsFinishedDelegate(this.OnSimRouteActionsFinished);
                }
                if (!fromDtor)
                {
                    GC.SuppressFinalize(this);
                }
            }
        }
    }
}
