/*
 * Implements an inventory cane for elder sims. A flag on each cane marks it as the one in use, and
 * static helpers find that active cane in a sim's inventory, decide whether a requested walk style
 * becomes the cane walk, and turn active canes off. Inventory menu interactions toggle use by
 * queuing hidden StartUsingCane or StopUsingCane interactions: the first builds a
 * HoldingCanePosture, which sets the flag and puts a prop cane in the left hand, and the posture
 * pops itself after routes unless the head interaction keeps the cane out. Two harass interactions
 * route the sim near a target and play a cane animation with a temporary prop. The chosen walk
 * style is saved and loaded with the object's content, and adding the cane to, or removing it
 * from, a sim's inventory clears the in-use flag.
 */
using System;
using System.Collections.Generic;

using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay.CAS;

namespace Sims3.Gameplay.Objects
{
    public abstract partial class Cane : GameObject, IPlaceableObject, IHasRouteRadius, INonPurgeableFromNPCInventory
    {
        #region EP9 code
        /// <summary>
        /// Localization helper method
        /// </summary>
        /// <param name="isFemale">True if sim is female.</param>
        /// <param name="name">Key to look up localized string with.</param>
        /// <param name="parameters">Parameters to further qualify the name of the string to look up.</param>
        /// <returns>The localized string.</returns>
        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            // Builds the full key as sLocalizationKey plus ":" plus the short name, so
            // "StopUsingCane" is looked up under the cane's own localization prefix, and passes
            // isFemale and the parameters straight through.
            return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Set during import and read/write of content to indicate which walk should be used when performing walk overrides.
        /// </summary>
        public Sim.WalkStyle CurrentCaneWalkStyle
        {
            // No validation: any WalkStyle value is stored as is, including values read back by
            // ImportContent.
            get
            {
                return mCurrentCaneWalkStyle;
            }
            set
            {
                mCurrentCaneWalkStyle = value;
            }
        }

        /// <summary>
        /// Indicates whether this cane is being used by a sim or not
        /// </summary>
        public bool UsingCane
        {
            get
            {
                return mUseCane;
            }
            // Callbacks are touched only when the value actually changes, so setting the same
            // value twice neither adds a second handler nor drops the existing one.
            set
            {
                if (mUseCane != value)
                {
                    //Register or unregister any necessary callbacks
                    if (this.ItemComp.InventoryParent != null)
                    {
                        // The handler lives on the owning sim's routing component, so a cane
                        // outside any inventory, or in one not owned by a Sim, only has its flag
                        // updated.
                        Sim sim = this.ItemComp.InventoryParent.Owner as Sim;
                        if ((sim != null) && (sim.SimRoutingComponent != null))
                        {
                            // Unsubscribing first and subscribing again only when turning on keeps
                            // repeated toggles from adding this static handler more than once.
                            sim.SimRoutingComponent.OnCarSequenceFinished -= CarSequenceFinishedCallback;
                            if (value)
                            {
                                sim.SimRoutingComponent.OnCarSequenceFinished += CarSequenceFinishedCallback;
                            }
                        }
                    }
                    //Set the flag
                    mUseCane = value;
                }
            }
        }

        /// <summary>
        /// Indicates which walk to use for this cane.
        /// </summary>
        private Sim.WalkStyle mCurrentCaneWalkStyle = kDefaultCaneWalk;

        #region CaneInteractionSystem

        /// <summary>
        /// Inventory menu toggle. It never changes posture directly: when the sim is standing or
        /// already holding a cane, it queues a hidden StartUsingCane or StopUsingCane; in any other
        /// posture it only flips UsingCane.
        /// </summary>
        private sealed class UseCane : ImmediateInteraction<Sim, Cane>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool RunFromInventory()
            {
                // The cane is already flagged. If the posture is out, the sim leaves it through
                // StopUsingCane; otherwise only the flag is cleared.
                if (Target.UsingCane)
                {
                    if (Actor.Posture is HoldingCanePosture)
                    {
                        // The queue check stops repeated clicks from stacking duplicate stop
                        // interactions on the same cane.
                        if (!Actor.InteractionQueue.HasInteractionOfTypeAndTarget(StopUsingCane.Singleton, Target))
                        {
                            // The interaction is created at user-directed priority and hidden from
                            // the queue, then pushed as a continuation of the current interaction.
                            InteractionInstance instance = StopUsingCane.Singleton.CreateInstance(Target, Actor, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
                            instance.Hidden = true;
                            Actor.InteractionQueue.PushAsContinuation(instance, true);
                        }
                    }
                    else
                    {
                        // The sim is flagged but not in HoldingCanePosture, so there is no posture
                        // to leave and clearing the flag is enough.
                        Target.UsingCane = false;
                    }
                }
                else
                {
                    // The posture is only entered from standing or from an existing cane posture;
                    // from any other posture the flag is set without entering it.
                    if ((Actor.Posture is HoldingCanePosture) || (Actor.Posture == Actor.Standing))
                    {
                        if (!Actor.InteractionQueue.HasInteractionOfTypeAndTarget(StartUsingCane.Singleton, Target))
                        {
                            InteractionInstance instance = 
                                StartUsingCane.Singleton.CreateInstance(Target, Actor, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
                            instance.Hidden = true;
                            Actor.InteractionQueue.PushAsContinuation(instance, true);
                        }
                    }
                    else
                    {
                        Target.UsingCane = true;
                    }
                }
                // Every branch returns true, so the immediate interaction itself never reports
                // failure.
                return true;
            }

            [DoesntRequireTuning]
            private sealed class Definition : ImmediateInteractionDefinition<Sim, Cane, UseCane>
            {
                /// <summary>
                /// The menu label follows the current state, reading Stop when the cane is flagged
                /// and Start otherwise.
                /// </summary>
                protected override string GetInteractionName(Sim a, Cane target, InteractionObjectPair interaction)
                {
                    if (target.UsingCane)
                        return Cane.LocalizeString(a.IsFemale, "StopUsingCane");
                    else
                        return Cane.LocalizeString(a.IsFemale, "StartUsingCane");
                }

                /// <summary>
                /// When IsAllowedToUseCane fails, the entry is hidden outright with no tooltip.
                /// </summary>
                protected override bool Test(Sim a, Cane target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!IsAllowedToUseCane(a))
                        return false;
                    if (!a.SimDescription.Elder)
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString(a.IsFemale, "AgeRestriction", a));
                        return false;
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// Inventory submenu with one entry per cane walk style. AddInteractions expands the
        /// singleton into two definitions, each carrying a style, and running an entry simply
        /// stores that style on the cane.
        /// </summary>
        private sealed class SetWalkStyle : ImmediateInteraction<Sim, Cane>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool RunFromInventory()
            {
                // The running definition is one of the per-style instances built in
                // AddInteractions, so its CaneWalkStyle is the style the user picked.
                Definition definition = this.InteractionDefinition as Definition;
                Target.CurrentCaneWalkStyle = definition.CaneWalkStyle;

                return true;
            }

            [DoesntRequireTuning]
            private sealed class Definition : ImmediateInteractionDefinition<Sim, Cane, SetWalkStyle>
            {
                /// <summary>
                /// Set only by the one-argument constructor. The parameterless Singleton leaves it
                /// at the enum's default value.
                /// </summary>
                public Sim.WalkStyle CaneWalkStyle;

                public Definition()
                {
                }

                public Definition(Sim.WalkStyle walkStyle)
                {
                    CaneWalkStyle = walkStyle;
                }

                protected override string GetInteractionName(Sim a, Cane target, InteractionObjectPair interaction)
                {
                    // Any style other than kSouthernGentlemanCaneWalk is labelled Elderly.
                    if (CaneWalkStyle == kSouthernGentlemanCaneWalk)
                        return Cane.LocalizeString(a.IsFemale, "SouthernGentleman");
                    else
                        return Cane.LocalizeString(a.IsFemale, "Elderly");
                }

                /// <summary>
                /// Both entries appear under a single SetWalkStyle submenu.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { Cane.LocalizeString(isFemale, "SetWalkStyle") };
                }

                protected override bool Test(Sim a, Cane target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!IsAllowedToUseCane(a))
                        return false;
                    if (!a.SimDescription.Elder)
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString(a.IsFemale, "AgeRestriction", a));
                        return false;
                    }
                    // The style already on the cane is greyed out with the WalkStyleInUse tooltip,
                    // so only the other style can be picked.
                    if (CaneWalkStyle == target.CurrentCaneWalkStyle)
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString(a.IsFemale, "WalkStyleInUse", a));
                        return false;
                    }
                    return true;
                }

                /// <summary>
                /// Ignores the incoming pair and adds exactly two entries: one for the southern
                /// gentleman walk and one for the elderly walk.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Cane target, List<InteractionObjectPair> results)
                {
                    Definition adef = new Definition(kSouthernGentlemanCaneWalk);
                    results.Add(new InteractionObjectPair(adef, target));
                    adef = new Definition(kElderlyCaneWalk);
                    results.Add(new InteractionObjectPair(adef, target));
                }
            }
        }

        /// <summary>
        /// Checks whether the input sim is allowed to use a cane or not.
        /// </summary>
        /// <param name="sim"></param>
        /// <returns>Whether the input sim can use a cane or not</returns>
        public static bool IsAllowedToUseCane(Sim sim)
        {
            // Any single disqualifier returns false before the age check: an occult type that
            // cannot use a cane, a ghost, a pet, or a set death style. Sims that pass must also be
            // elders.
            if (
                //sim has an occult type that cannot use a cane
                !sim.OccultManager.CanUseCane() ||
                //sim is a ghost
                sim.SimDescription.IsGhost ||
                //sim is a pet
                sim.IsPet ||
                //sim has a death style set
                sim.SimDescription.DeathStyle != SimDescription.DeathType.None
                )
                return false;
            if (!sim.SimDescription.Elder)
                return false;
            return true;
        }

        /// <summary>
        /// Checks whether a sim has a cane active or not.
        /// </summary>
        /// <param name="sim">The sim to check against</param>
        /// <returns>True if there is an active cane in the inventory.</returns>
        public static bool HasAnActiveCane(Sim sim)
        {
            // True only when some cane in the inventory has UsingCane set; owning an unused cane
            // is not enough.
            return (GetActiveCaneForActor(sim) != null);
        }

        /// <summary>
        /// Checks whether the given walk style should be replaced by the cane walk for this sim.
        /// </summary>
        /// <param name="sim">Sim inventory to search</param>
        /// <param name="walkStyle">Desired walk style</param>
        /// <returns>True if the sim should use the cane walk instead</returns>
        public static bool SimRequiresCaneWalk(Sim sim, Sim.WalkStyle walkStyle)
        {
            // Only fast gaits are replaced. Run, FastWalk, FastJog, Jog and FastRun return true
            // when the active cane's style is ElderCaneWalk. With the southern gentleman style, or
            // for any other requested style, the result is false.
            Cane cane = GetActiveCaneForActor(sim);

            if (cane != null)
            {
                switch (walkStyle)
                {
                    // Run is the only case with an occult exception: vampires keep their run even
                    // with an elder-walk cane.
                    case Sim.WalkStyle.Run:
                        //Vampire sims don't use cane walk
                        if (sim.OccultManager.HasOccultType(OccultTypes.Vampire))
                            return false;
                        // Example: Run with a cane set to SouthernGentleman gives false, and the
                        // same Run with ElderCaneWalk gives true.
                        return (cane.CurrentCaneWalkStyle == Sim.WalkStyle.ElderCaneWalk);
                    case Sim.WalkStyle.FastWalk:
                    case Sim.WalkStyle.FastJog:
                    case Sim.WalkStyle.Jog:
                    case Sim.WalkStyle.FastRun:
                        return (cane.CurrentCaneWalkStyle == Sim.WalkStyle.ElderCaneWalk);
                }

            }
            // With no active cane, including a null sim handled by GetActiveCaneForActor, the walk
            // style is never replaced.
            return false;
        }

        /// <summary>
        /// When an elder has their cane in their inventory, some adjusted walk styles must not be
        /// replaced by the cane walk.
        /// </summary>
        /// <param name="adjustedWalkstyle">The walk style to check</param>
        /// <returns>False if the walk style must not be replaced by the cane walk</returns>
        public static bool IsAdjustedWalkStyleValidForCane(Sim.WalkStyle adjustedWalkstyle)
        {
            // Works as a blacklist. The listed fast, sneak, imaginary-friend, dog-walking,
            // skating, pond and Wonderland styles return false, and every other style returns
            // true.
            switch (adjustedWalkstyle)
            {
                case Sim.WalkStyle.FastJog:
                case Sim.WalkStyle.Run:
                case Sim.WalkStyle.Jog:
                case Sim.WalkStyle.Sneak:
                case Sim.WalkStyle.FastRun:
                case Sim.WalkStyle.ForceRun:
                case Sim.WalkStyle.ImaginaryFriendsWalk:
                case Sim.WalkStyle.ImaginaryFriendsRun:
                case Sim.WalkStyle.AdultSimWalksDog:
                case Sim.WalkStyle.IceSkate:
                case Sim.WalkStyle.IceSkateSlow:
                case Sim.WalkStyle.IceSkateSlowPostStumble:
                case Sim.WalkStyle.IceSkateSlowPostStumble2:
                case Sim.WalkStyle.IceSkateBackward:
                case Sim.WalkStyle.RollerSkate:
                case Sim.WalkStyle.RollerSkateSlow:
                case Sim.WalkStyle.RollerSkateSlowPostStumble:
                case Sim.WalkStyle.RollerSkateSlowPostStumble2:
                case Sim.WalkStyle.RollerSkateBackward:
                case Sim.WalkStyle.CautiousWalkPond:
                case Sim.WalkStyle.CautiousWalkPondPostStumble:
                case Sim.WalkStyle.WonderlandSimWalk:
                case Sim.WalkStyle.WonderlandSimRun:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Return's the sim's inventory cane that is marked "UsingCane"
        /// </summary>
        /// <param name="sim"></param>
        /// <returns>The active cane for this sim, or null if one does not exist.</returns>
        public static Cane GetActiveCaneForActor(Sim sim)
        {
            // A null sim, or a sim with no inventory, yields null rather than throwing.
            if (sim != null && sim.Inventory != null)
            {
                // Returns the first flagged cane in the order FindAll gives. If more than one cane
                // were flagged, only the first found is reported.
                List<Cane> canes = sim.Inventory.FindAll<Cane>(false);
                foreach (Cane cane in canes)
                {
                    if (cane.UsingCane)
                        return cane;
                }
            }
            return null;
        }

        /// <summary>
        /// Static method to stop any active cane for a Sim.
        /// </summary>
        /// <param name="sim">The sim to check.</param>
        public static void StopUsingAnyActiveCanes(Sim sim)
        {
            // Clears only the first active cane found, then asks the sim to pop the cane posture
            // if needed; nothing happens when no cane is active.
            Cane cane = GetActiveCaneForActor(sim);
            if (cane != null)
            {
                cane.UsingCane = false;
                sim.PopCanePostureIfNecessary();
            }
        }

        /// <summary>
        /// Stops using the cane, or only leaves the cane posture when UnsetUsingCane is false.
        /// </summary>
        public sealed class StopUsingCane : Sims3.Gameplay.Interactions.Interaction<Sim, Cane>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Defaults to true. GetStandingTransition sets it to false so the sim leaves the
            /// posture while the cane keeps its in-use flag.
            /// </summary>
            public bool UnsetUsingCane = true;

            protected override bool RunFromInventory()
            {
                // StandardEntry(false) and StandardExit(false, false) bracket the work, with
                // commodity updates running between them.
                StandardEntry(false);
                BeginCommodityUpdates();

                if (UnsetUsingCane)
                {
                    // StopUsingAnyActiveCanes clears whichever cane is found active first and pops
                    // the posture. Target is then cleared explicitly in case it was not that cane.
                    StopUsingAnyActiveCanes(Actor);
                    Target.UsingCane = false;
                }
                else
                {
                    // Leaves the posture only; UsingCane stays as it was.
                    Actor.PopCanePostureIfNecessary();
                }

                EndCommodityUpdates(true);
                StandardExit(false, false);
                return true;
            }

            private sealed class Definition : InteractionDefinition<Sim, Cane, StopUsingCane>
            {
                protected override bool Test(Sim a, Cane target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Always passes. UseCane and the posture's standing transition decide when
                    // this interaction is created.
                    return true;
                }
            }
        }

        /// <summary>
        /// Starts using the cane by pushing the cane holding posture.
        /// </summary>
        public sealed class StartUsingCane : Sims3.Gameplay.Interactions.Interaction<Sim, Cane>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool RunFromInventory()
            {
                StandardEntry(false);
                BeginCommodityUpdates();

                // Any other active cane is switched off first, so the new cane does not join an
                // already flagged one.
                StopUsingAnyActiveCanes(Actor);

                // The posture constructor is what sets Target.UsingCane and shows the prop; when
                // the sim is already in HoldingCanePosture, no new posture is built here.
                if (!(Actor.Posture is HoldingCanePosture))
                {
                    // Acquires the ElderCane state machine for the actor. The posture then holds
                    // it and disposes it in CleanUpPosture or Dispose.
                    Actor.Posture = new HoldingCanePosture(Actor, Target, StateMachineClient.Acquire(Actor, "ElderCane"));
                    // Requests the Pull Out Cane state for actor x on the newly entered state
                    // machine.
                    Actor.Posture.CurrentStateMachine.RequestState("x", "Pull Out Cane");

                }
                EndCommodityUpdates(true);
                StandardExit(false, false);
                return true;
            }

            private sealed class Definition : InteractionDefinition<Sim, Cane, StartUsingCane>
            {
                protected override bool Test(Sim a, Cane target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Pushes the cane posture again once a carry sequence has finished.
        /// </summary>
        /// <param name="sim"></param>
        private static void CarSequenceFinishedCallback(Sim sim)
        {
            // Acts only while running on the sim's own simulator task; from any other task the
            // call does nothing.
            if (Simulator.CurrentTask == sim.ObjectId)
                sim.PushCanePostureIfNecessary();
        }

        /// <summary>
        /// Self-targeted interaction for elders with certain traits. ConfigureInteraction picks one
        /// of the sim's qualifying traits at random, uses it to choose an object filter and a
        /// balloon icon, and picks a random matching object nearby. Run then routes there and plays
        /// the cane harass animation with a temporary prop.
        /// </summary>
        public sealed class TraitHarassWithCane : Interaction<Sim, Sim>, IRouteFromInventoryOrSelfWithoutCarrying
        {
            #region Interaction Members

            public delegate bool HarassObjectCheckFunction(GameObject obj);

            /// <summary>
            /// Definition.Test requires at least one of these traits, and every entry has a case in
            /// ConfigureInteraction's switch.
            /// </summary>
            private static readonly ActorSystems.TraitNames[] HarassTraits =
                new ActorSystems.TraitNames[] {
                    ActorSystems.TraitNames.Grumpy,
                    ActorSystems.TraitNames.Evil,
                    ActorSystems.TraitNames.MeanSpirited,
                    ActorSystems.TraitNames.Insane,
                    ActorSystems.TraitNames.HatesOutdoors,
                    ActorSystems.TraitNames.DislikesChildren,
                    ActorSystems.TraitNames.CantStandArt,
                    ActorSystems.TraitNames.Frugal,
                    ActorSystems.TraitNames.AntiTV,
                    ActorSystems.TraitNames.Neat
            };

            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Runs before Run. When the sim has none of the traits, mHarassmentObject stays null,
            /// which makes Run return false.
            /// </summary>
            public override void ConfigureInteraction()
            {
                //Accumulate a list of what harass traits this sim has
                List<ActorSystems.TraitNames> knownHarassTraits = new List<ActorSystems.TraitNames>();
                foreach (ActorSystems.TraitNames harassTrait in HarassTraits)
                    if (Actor.TraitManager.HasElement(harassTrait))
                        knownHarassTraits.Add(harassTrait);

                //If sim actually has none of those traits, then we should stop here
                if (knownHarassTraits.Count == 0)
                    return;

                // Candidates are objects within kObjectSearchRadius of the actor (20 by default).
                GameObject[] nearbyObjects = Queries.GetObjects<GameObject>(Actor.Position, kObjectSearchRadius);
                List<GameObject> allHarassmentObjects = new List<GameObject>();

                HarassObjectCheckFunction harassObjectCheck = null;
                // Uniform pick among the traits the sim has; for example, a sim with Grumpy and
                // Frugal gets each half the time.
                ActorSystems.TraitNames selectedHarassTrait = RandomUtil.GetRandomObjectFromList(knownHarassTraits);
                // Every trait in HarassTraits has a case, so harassObjectCheck is always assigned
                // before the loop below calls it.
                switch (selectedHarassTrait)
                {
                    case ActorSystems.TraitNames.Grumpy:
                    case ActorSystems.TraitNames.Evil:
                    case ActorSystems.TraitNames.MeanSpirited:
                        harassObjectCheck = IsSimCheck;
                        // mIcon names the balloon data that Run looks up with
                        // ThoughtBalloonManager.GetBalloonData.
                        mIcon = "Random";
                        break;
                    case ActorSystems.TraitNames.Insane:
                        harassObjectCheck = HatesOutdoorsCheck;
                        mIcon = "Talk About Conspiracies";
                        break;
                    case ActorSystems.TraitNames.HatesOutdoors:
                        harassObjectCheck = HatesOutdoorsCheck;
                        mIcon = "Great Outdoors";
                        break;
                    case ActorSystems.TraitNames.DislikesChildren:
                        harassObjectCheck = DislikesChildrenCheck;
                        mIcon = "TraitDislikesChildren";
                        break;
                    case ActorSystems.TraitNames.CantStandArt:
                        harassObjectCheck = CantStandArtCheck;
                        mIcon = "Art";
                        break;
                    case ActorSystems.TraitNames.Frugal:
                        harassObjectCheck = FrugalCheck;
                        mIcon = "TraitFrugal";
                        break;
                    case ActorSystems.TraitNames.AntiTV:
                        harassObjectCheck = AntiTVCheck;
                        mIcon = "TraitGenius";
                        break;
                    case ActorSystems.TraitNames.Neat:
                        harassObjectCheck = NeatCheck;
                        mIcon = "Insult";
                        break;
                }
                // Only matches on lots where the actor is greeted are kept.
                foreach (GameObject obj in nearbyObjects)
                {
                    if (harassObjectCheck(obj))
                    {
                        if (Actor.IsGreetedOnLot(obj.LotCurrent))
                        {
                            allHarassmentObjects.Add(obj);
                        }
                    }
                }

                // Defaults to the actor itself, so with no match the sim harasses around its own
                // position.
                mHarassmentObject = Actor;
                if (allHarassmentObjects.Count > 0)
                    mHarassmentObject = RandomUtil.GetRandomObjectFromList(allHarassmentObjects);
            }

            /// <summary>
            /// Once configured, the queue icon shows the chosen target's thumbnail.
            /// </summary>
            public override ThumbnailKey GetIconKey()
            {
                if (mHarassmentObject != null)
                    return mHarassmentObject.GetThumbnailKey();
                else
                    return base.GetIconKey();
            }

            protected override bool Run()
            {
                // Null only when ConfigureInteraction found none of the harass traits.
                if (mHarassmentObject == null)
                    return false;

                Vector3 pointInLos;
                Vector3 losGoodSpot;
                // Searches for a spot around the target; the first out value is the point the
                // route plans to.
                World.FindGoodLocationParams fglParams = new World.FindGoodLocationParams(mHarassmentObject.Position);
                fglParams.StartPosition = mHarassmentObject.Position;

                // Restricts the location search to the target's room.
                fglParams.RequiredRoomID = mHarassmentObject.RoomId;

                bool routeSuccess = false;
                if (GlobalFunctions.FindGoodLocation(Actor, fglParams, out pointInLos, out losGoodSpot))
                {
                    Route harassmentRoute = Actor.CreateRoute();
                    harassmentRoute.PlanToPoint(pointInLos);
                    // Route failure handling is turned off for this attempt; a failure falls
                    // through to the radial fallback below.
                    harassmentRoute.DoRouteFail = false;
                    routeSuccess = Actor.DoRoute(harassmentRoute);
                }
                // The fallback routes to within 0 to 5 units of the target
                // (kObjectFallbackRouteRadius) with maximum-cost checking disabled. Its result is
                // not checked, so the interaction carries on even if this route fails too.
                if (!routeSuccess)
                {
                    //Fall back to a straight route - without the max cost
                    Actor.RouteToDynamicObjectRadiusWithCondition(mHarassmentObject, kObjectFallbackRouteRadius[0], kObjectFallbackRouteRadius[1], null, null, new Route.RouteOption[] { Route.RouteOption.DisableMaximumCostChecking });
                }

                Actor.RouteTurnToFace(mHarassmentObject.Position);

                // A sim that ends up swimming plays a route failure and stops before any cane
                // setup.
                if (Actor.Posture is SwimmingInPool)
                {
                    Actor.PlayRouteFailure();
                    return false;
                }

                // Prefers the active cane and otherwise takes the first cane in the inventory. A
                // cane that is not flagged is added to the use list here and removed again in
                // Cleanup.
                mCane = Actor.GetActiveCane() ?? Actor.Inventory.Find<Cane>();
                if (mCane == null)
                    return false;

                //Set up this cane for use
                if (!mCane.UsingCane)
                    mCane.AddToUseList(Actor);
                // CreatePropCane does nothing if a prop already exists, for example when the
                // holding posture created one.
                mCane.CreatePropCane();

                StandardEntry();
                BeginCommodityUpdates();

                // Enters the ElderCane machine with actor x and binds the prop as Cane before any
                // state plays.
                EnterStateMachine("ElderCane", "Enter", "x");
                SetActor("Cane", mCane.PropCane);
                // The prop starts faded out, fades in when Harass Everyone is entered, and fades
                // out at Exit only when the sim is not in the cane posture, so a cane already out
                // stays shown.
                mCurrentStateMachine.AddOneShotStateEnteredEventHandler("Harass Everyone", FadePropCaneIn);
                if (!(Actor.Posture is HoldingCanePosture))
                {
                    mCurrentStateMachine.AddOneShotStateEnteredEventHandler("Exit", FadePropCaneOut);
                }

                /***********Show thought balloon**********/
                ThoughtBalloonManager.BalloonData balloon = ThoughtBalloonManager.GetBalloonData(mIcon, Actor);
                // A short dislike-style thought balloon built from the icon that
                // ConfigureInteraction chose.
                balloon.BalloonType = ThoughtBalloonTypes.kThoughtBalloon;
                balloon.LowAxis = ThoughtBalloonAxis.kDislike;
                balloon.Duration = ThoughtBalloonDuration.Short;
                Actor.ThoughtBalloonManager.ShowBalloon(balloon);
                
                // Harass Everyone and then Exit are played in order; the one-shot handlers above
                // fire as each state is entered.
                AnimateSim("Harass Everyone");
                AnimateSim("Exit");

                EndCommodityUpdates(true);
                StandardExit();
                return true;
            }

            /// <summary>
            /// Undoes Run's setup. The actor leaves the use list only if the cane is not flagged,
            /// and the prop is destroyed unless the cane is the actor's active cane, whose prop the
            /// holding posture may still be using.
            /// </summary>
            public override void Cleanup()
            {
                if (mCane != null)
                {
                    if (mCane.IsActorUsingMe(Actor) && (!mCane.UsingCane))
                        mCane.RemoveFromUseList(Actor);
                    if (mCane != Actor.GetActiveCane())
                        mCane.DestroyPropCane();
                }
                base.Cleanup();
            }

            /// <summary>
            /// Fires only through the state machine handler that Run registers after setting mCane
            /// and creating its prop.
            /// </summary>
            private void FadePropCaneIn(StateMachineClient smc, IEvent evt)
            {
                mCane.PropCane.FadeIn();
            }

            private void FadePropCaneOut(StateMachineClient smc, IEvent evt)
            {
                if (mCane.PropCane != null)
                {
                    mCane.PropCane.FadeOut(false, false);
                }
            }

            /// <summary>
            /// Matches any sim, the actor included.
            /// </summary>
            private bool IsSimCheck(GameObject obj)
            {
                return (obj is Sim);
            }

            /// <summary>
            /// Outdoor objects that are not in use, excluding the actor.
            /// </summary>
            private bool HatesOutdoorsCheck(GameObject obj)
            {
                return (obj.IsOutside && (!obj.InUse) && (obj != Actor));
            }

            /// <summary>
            /// Human sims other than the actor who are pregnant or child or younger.
            /// </summary>
            private bool DislikesChildrenCheck(GameObject obj)
            {
                Sim sim = obj as Sim;
                if ((sim != null) && sim.IsHuman)
                {
                    if (sim.SimDescription.IsPregnant || sim.SimDescription.ChildOrBelow)
                    {
                        if (obj != Actor)
                            return true;
                    }
                }
                return false;
            }

            private bool CantStandArtCheck(GameObject obj)
            {
                return ((obj is IPainting) || (obj is ISculpture) || (obj is IPhotograph));
            }

            /// <summary>
            /// A new threshold is drawn for each object within the kFrugalValueThreshold bounds
            /// (500 to 1000 by default), so an object worth 750 passes on roughly half of its
            /// checks and one worth 1000 or more always passes.
            /// </summary>
            private bool FrugalCheck(GameObject obj)
            {
                int randomThreshold = RandomUtil.GetInt(kFrugalValueThreshold[0], kFrugalValueThreshold[1]);
                return obj.Value >= randomThreshold;
            }

            private bool AntiTVCheck(GameObject obj)
            {
                return ((obj is ITelevision) || (obj is IComputer) || (obj is IStereo));
            }

            /// <summary>
            /// Matches sims with the Smelly or Grungy buff, and any object whose cleanable
            /// component is visually dirty.
            /// </summary>
            private bool NeatCheck(GameObject obj)
            {
                Sim sim = obj as Sim;
                if (sim != null)
                {
                    if (sim.BuffManager.HasAnyElement(new BuffNames[] { BuffNames.Smelly, BuffNames.Grungy }))
                    {
                        return true;
                    }
                }

                CleanableComponent clean = obj.Cleanable;
                if ((clean != null) && clean.VisuallyDirty)
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Index 0 is the lower bound and index 1 the upper bound passed to RandomUtil.GetInt
            /// in FrugalCheck.
            /// </summary>
            [Tunable]
            [TunableComment("Value threshold of objects that a frugal sim will harass.  Threshold is randomly chosen between these two values each time the interaction is run.  If the value of an object is greater than the threshold, the sim will route over an complain about it.")]
            private static int[] kFrugalValueThreshold = new int[] { 500, 1000 };

            /// <summary>
            /// Read once per ConfigureInteraction call to gather candidate objects around the
            /// actor.
            /// </summary>
            [Tunable]
            [TunableComment("Objects within this radius of the sim will be selected for the sim to complain about.")]
            private static float kObjectSearchRadius = 20.0f;

            /// <summary>
            /// Index 0 is the minimum and index 1 the maximum radius of the fallback radial route
            /// in Run.
            /// </summary>
            [Tunable]
            [TunableComment("Radial route min/max that the sim will try to route to if the find good location route fails.")]
            private static float[] kObjectFallbackRouteRadius = new float[] { 0.0f, 5.0f };

            /// <summary>
            /// Requires an eligible elder who has at least one cane in inventory, in use or not,
            /// and at least one harass trait. No tooltip is given on failure.
            /// </summary>
            private sealed class Definition : SoloSimInteractionDefinition<TraitHarassWithCane>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!IsAllowedToUseCane(a))
                        return false;
                    return ((a.Inventory.ContainsType(typeof(Cane), 1)) && (a.TraitManager.HasAnyElement(HarassTraits)));
                }
            }

            #endregion

            /// <summary>
            /// Set in Run and read by Cleanup and the fade handlers.
            /// </summary>
            Cane mCane;
            /// <summary>
            /// Chosen in ConfigureInteraction; stays null when the sim has no harass trait.
            /// </summary>
            GameObject mHarassmentObject;
            /// <summary>
            /// Empty until ConfigureInteraction picks a trait.
            /// </summary>
            string mIcon = string.Empty;
        }

        /// <summary>
        /// Terrain-targeted interaction. The sim routes near the clicked point and plays the cane
        /// harass animation; by default there is a 70% chance of first picking an object in the
        /// destination's room to face and show in a balloon. It also sends kHarassWithCane.
        /// </summary>
        public sealed class HarassEveryone : TerrainInteraction, IRouteFromInventoryOrSelfWithoutCarrying
        {
            Cane mCane;

            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, Terrain, HarassEveryone>
            {
                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Excluded while swimming, for ineligible sims, and when the inventory holds
                    // no cane.
                    if (a.Posture is SwimmingInPool)
                        return false;
                    if (!IsAllowedToUseCane(a))
                        return false;
                    return a.Inventory.FindAll<Cane>(false).Count > 0;
                }

                /// <summary>
                /// Accepts only terrain, sub-surface terrain or floor hits. It then runs the base
                /// tests and the shared Go Here tests, and finally requires the clicked point to be
                /// routable and outside a pool.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (
                        (parameters.Hit.mType != GameObjectHitType.Terrain) &&
                        (parameters.Hit.mType != GameObjectHitType.SubSurfaceTerrain) &&
                        (parameters.Hit.mType != GameObjectHitType.Floor)
                        )
                    {
                        return InteractionTestResult.Gen_BadTerrainType;
                    }
                    InteractionTestResult result = base.Test(ref parameters, ref greyedOutTooltipCallback);
                    if (result != InteractionTestResult.Pass)
                    {
                        return result;
                    }
                    if (Terrain.GoHere.SharedGoHereTests(ref parameters))
                    {
                        Vector3 point = parameters.Hit.mPoint;
                        Route route = parameters.Actor.CreateRoute();
                        // Both checks use the same hit point: the route must reach it and it must
                        // not lie in a pool.
                        if (route.IsPointRoutable(parameters.Hit.mPoint) && !World.IsInPool(point))
                        {
                            return InteractionTestResult.Pass;
                        }
                        return InteractionTestResult.GenericFail;
                    }
                    return InteractionTestResult.GenericFail;
                }
            }


            public override ThumbnailKey GetIconKey()
            {
                return Actor.GetThumbnailKey();
            }

            /// <summary>
            /// Used in Run as the search radius around the destination for objects to harass.
            /// </summary>
            [Tunable]
            [TunableComment("Distance away from the cane that the sim will route to in order to pick it up.")]
            private static float kHarassEveryoneObjectSearchRadius = 5.0f;

            /// <summary>
            /// Index 0 is the minimum and index 1 the maximum radius of the route around the
            /// destination.
            /// </summary>
            [Tunable]
            [TunableComment("Distance away from a random object the sim will route to in order to 'harass' it.")]
            private static float[] kHarassEveryoneObjectRouteRadiusRange = new float[] { 0.5f, 3.0f };

            /// <summary>
            /// Rolled once per run; 0.7 means about seven runs in ten look for an object to face.
            /// </summary>
            [Tunable]
            [TunableComment("Chance a sim will harass a random object within the radius.")]
            private static float kChanceToHarassObject = 0.7f;

            protected override bool Run()
            {
                GameObject obj = null;
                if (RandomUtil.RandomChance01(kChanceToHarassObject))
                {
                    // The destination's room is resolved from its lot location, so only objects in
                    // that same room qualify.
                    LotLocation lotLocation = LotLocation.Invalid;
                    ulong lotId = World.GetLotLocation(Destination, ref lotLocation);
                    int roomId = World.GetRoomId(lotId, lotLocation);

                    GameObject[] nearbyObjects =
                        Queries.GetObjects<GameObject>(Destination, kHarassEveryoneObjectSearchRadius);

                    List<GameObject> inRoomDestinations = new List<GameObject>();
                    foreach (GameObject gameObj in nearbyObjects)
                    {
                        // Objects in use and the actor itself are skipped.
                        if ((gameObj.RoomId == roomId) && (!gameObj.InUse) && (gameObj != Actor))
                        {
                            inRoomDestinations.Add(gameObj);
                        }
                    }
                    if (inRoomDestinations.Count > 0)
                        obj = RandomUtil.GetRandomObjectFromList(inRoomDestinations);
                }

                // The route always targets the clicked destination, not the chosen object; the
                // object is only faced after arriving.
                Route r = Actor.CreateRoute();

                r.PlanToPointRadialRange(Destination,
                    kHarassEveryoneObjectRouteRadiusRange[0], kHarassEveryoneObjectRouteRadiusRange[1],
                    RouteDistancePreference.PreferNearestToDestination, RouteOrientationPreference.NoPreference,
                    0ul, null);

                // Unlike TraitHarassWithCane there is no fallback route; a failed route ends the
                // interaction.
                if (!Actor.DoRoute(r))
                {
                    return false;
                }
                // With no object, the sim faces a random horizontal direction from the
                // destination.
                if (obj != null)
                    Actor.RouteTurnToFace(obj.Position);
                else
                    Actor.RouteTurnToFace(Destination + RandomUtil.GetRandomDirXZ());

                if (Actor.Posture is SwimmingInPool)
                {
                    Actor.PlayRouteFailure();
                    return false;
                }

                // Prefers the active cane and otherwise takes the first one in the inventory;
                // unlike TraitHarassWithCane, the cane is not added to a use list.
                mCane = Actor.GetActiveCane() ?? Actor.Inventory.Find<Cane>();
                if (mCane == null)
                    return false;
                mCane.CreatePropCane();

                StandardEntry();
                BeginCommodityUpdates();

                EnterStateMachine("ElderCane", "Enter", "x");
                SetActor("Cane", mCane.PropCane);
                // Same fade handling as TraitHarassWithCane: fade in on Harass Everyone, and fade
                // out at Exit only outside the cane posture.
                mCurrentStateMachine.AddOneShotStateEnteredEventHandler("Harass Everyone", FadePropCaneIn);
                if (!(Actor.Posture is HoldingCanePosture))
                {
                    mCurrentStateMachine.AddOneShotStateEnteredEventHandler("Exit", FadePropCaneOut);
                }


                // The balloon shows the object's own thumbnail; without an object, no balloon is
                // shown.
                if (obj != null)
                {
                    ThoughtBalloonManager.BalloonData balloon = new ThoughtBalloonManager.BalloonData(obj.GetThoughtBalloonThumbnailKey ());
                    balloon.BalloonType = ThoughtBalloonTypes.kThoughtBalloon;
                    balloon.Duration = ThoughtBalloonDuration.Short;
                    balloon.LowAxis = ThoughtBalloonAxis.kDislike;
                    Actor.ThoughtBalloonManager.ShowBalloon (balloon);
                }

                AnimateSim("Harass Everyone");

                // Sent between the two states, so the event fires only when the sim reached the
                // harass animation.
                EventSystem.EventTracker.SendEvent(EventTypeId.kHarassWithCane, Actor);

                AnimateSim("Exit");

                EndCommodityUpdates(true);
                StandardExit();
                return true;
            }

            /// <summary>
            /// Destroys the prop unless the cane is the actor's active cane, which the holding
            /// posture may still be showing.
            /// </summary>
            public override void Cleanup()
            {
                if (mCane != null)
                {
                    if (mCane != Actor.GetActiveCane())
                        mCane.DestroyPropCane();
                }
                base.Cleanup();
            }

            private void FadePropCaneIn(StateMachineClient smc, IEvent evt)
            {
                // Registered in Run only after mCane and its prop exist.
                mCane.PropCane.FadeIn();
            }

            private void FadePropCaneOut(StateMachineClient smc, IEvent evt)
            {
                if (mCane.PropCane != null)
                {
                    mCane.PropCane.FadeOut(false, false);
                }
            }
        }

        /// <summary>
        /// Posture of a sim holding a cane.
        /// </summary>
        public class HoldingCanePosture : Posture, IDisposable, IHaveCustomTransitionForNullPosturePreconditions
        {
            /// <summary>
            /// Parameterless constructor kept private; the public overload binds an actor, a cane
            /// and a state machine.
            /// </summary>
            private HoldingCanePosture()
            {
            }

            /// <summary>
            /// Entering the posture sets UsingCane, which subscribes the car-sequence callback. It
            /// then adds the actor to the cane's use list, subscribes to route-finished events,
            /// creates the prop in the left hand, and enters the state machine at Enter.
            /// </summary>
            public HoldingCanePosture(Sim actor, Cane cane, StateMachineClient smc)
                : base(smc)
            {
                mActor = actor;
                mCane = cane;
                mCane.UsingCane = true;

                mCane.AddToUseList(mActor);

                StateMachineClient smArg = smc;

                // Removing before adding keeps exactly one route-finished subscription for this
                // posture instance.
                mActor.SimRoutingComponent.OnRouteActionsFinished -= OnSimRouteActionsFinished;
                mActor.SimRoutingComponent.OnRouteActionsFinished += OnSimRouteActionsFinished;

                // The prop is created faded out and becomes visible only through OnAnimationEvent.
                mCane.CreatePropCane();
                mCane.PropCane.ParentToSlot(mActor, Sim.ContainmentSlots.LeftHand);

                smArg.SetActor("x", mActor);
                smArg.SetActor("Cane", mCane.PropCane);
                smArg.EnterState("x", "Enter");
                // The handlers are one-shot: they fire only on the first Loop entry and the first
                // script events 101 and 102.
                smArg.AddOneShotStateEnteredEventHandler("Loop", OnAnimationEvent);
                smArg.AddSynchronousOneShotScriptEventHandler(101, OnAnimationEvent);
                smArg.AddSynchronousOneShotScriptEventHandler(102, OnAnimationEvent);

            }

            /// <summary>
            /// Event 101, or any event with subtype 3, fades the prop in; event 102 fades it out;
            /// other events are ignored.
            /// </summary>
            private void OnAnimationEvent(StateMachineClient smc, IEvent evt)
            {
                if ((evt.EventId == 101) || (evt.EventSubType == 3))
                {
                    mCane.PropCane.FadeIn();
                    return;
                }
                if (evt.EventId == 102)
                {
                    mCane.PropCane.FadeOut(false, false);
                }
            }

            /// <summary>
            /// After a route ends, the posture pops when the head interaction is not one that keeps
            /// the cane out (Go Here, either harass interaction, or a social). It also pops when
            /// the head or transition interaction implements IPopCanePostureOnInteractionRouteEnd,
            /// which applies even to those interactions.
            /// </summary>
            public void OnSimRouteActionsFinished(GameObject routingObject, bool routeSuccess)
            {
                InteractionInstance instance = mActor.InteractionQueue.GetHeadInteraction();
                InteractionInstance instance2 = mActor.InteractionQueue.TransitionInteraction;

                // With no head interaction the first clause fails, so the posture stays unless the
                // transition interaction asks to pop it.
                if (
                    (
                        (mActor.Posture is HoldingCanePosture) &&
                        //The head interaction is not one that keeps the cane out
                        instance != null &&
                        !(instance is Core.Terrain.GoHere) &&
                        !(instance is TraitHarassWithCane) &&
                        !(instance is HarassEveryone) &&
                        !(instance is Socializing.SocialInteraction)
                    ) ||
                    //Interactions which implicatly want us to pop the current posture
                    (instance is IPopCanePostureOnInteractionRouteEnd || instance2 is IPopCanePostureOnInteractionRouteEnd)
                   )
                {
                    // Nothing is popped while the sim already has an exit reason.
                    if (!mActor.HasExitReason())
                    {
                        mActor.PopPosture();
                    }
                }
            }

            private Sim mActor;
            private Cane mCane;
            /// <summary>
            /// Guards OnExitPosture so the exit request and cleanup run only once.
            /// </summary>
            private bool mIsExiting;
            public bool IsExiting
            {
                get
                {
                    return mIsExiting;
                }
            }

            /// <summary>
            /// Returns false, so the posture performs no idle logic.
            /// </summary>
            public override bool PerformIdleLogic
            {
                get
                {
                    return false;
                }
            }

            /// <summary>
            /// Reaction overlays are refused while the cane is held.
            /// </summary>
            public override bool AllowsReactionOverlay()
            {
                return false;
            }

            public override bool AllowsNormalSocials()
            {//So that this posture can run a social
                return true;
            }

            /// <summary>
            /// Routing is allowed for toddlers and older, so the sim can walk while holding the
            /// cane.
            /// </summary>
            public override bool AllowsRouting()
            {
                return mActor.SimDescription.ToddlerOrAbove;
            }

            /// <summary>
            /// The sim itself is the container, since the posture is not tied to a furniture
            /// object.
            /// </summary>
            public override Sims3.Gameplay.Interfaces.IGameObject Container
            {
                get { return mActor; }
            }

            public override string Name
            {
                get
                {
                    return Localization.LocalizeString(mActor.IsFemale, "Gameplay/Actors/Postures:HoldingCane", new object[0]);
                }
            }

            /// <summary>
            /// The posture is implicit unless kDebug is set.
            /// </summary>
            public override bool Implicit
            {
                get { return !kDebug; }
            }

            protected override void PopulateInteractions()
            {
            }

            /// <summary>
            /// Scores 1 for Standing, TargetInInventory and HoldingCane, and for
            /// PreferIfCurrentPosture only while the actor is in this posture type; every other
            /// kind scores 0.
            /// </summary>
            public override float Satisfaction(CommodityKind condition, IGameObject target)
            {
                switch (condition)
                {
                    case CommodityKind.Standing:
                    case CommodityKind.TargetInInventory:
                        return 1.0f;
                    case CommodityKind.PreferIfCurrentPosture:
                        return ((mActor.Posture is HoldingCanePosture) ? 1.0f : 0.0f);
                    case CommodityKind.HoldingCane:
                        return 1.0f;
                    default:
                        return 0.0f;
                }
            }

            /// <summary>
            /// A check with no options and no required kind counts as satisfied; anything else
            /// defers to the base posture.
            /// </summary>
            public override bool Satisfies(PreconditionOptions options, IGameObject target, CommodityKind requiredCheck)
            {
                if (options == null && requiredCheck == CommodityKind.None)
                    return true;
                return base.Satisfies(options, target, requiredCheck);
            }

            /// <summary>
            /// Self-targeted interactions that do not implement
            /// IRouteFromInventoryOrSelfWithoutCarrying leave through the standing transition.
            /// Interactions with no posture preconditions need no transition, and the rest use the
            /// general transition search.
            /// </summary>
            public override InteractionInstance GetTransition(InteractionInstance interaction)
            {
                //Interactions targeting the sim itself that are not allowed to keep the cane transition to standing
                if (interaction.Target ==
                    mActor &&
                    !(interaction is IRouteFromInventoryOrSelfWithoutCarrying)
                    )
                {
                    return GetStandingTransition();
                }

                // Null means the interaction can run while the sim stays in this posture.
                if (interaction.PosturePreconditions == null)
                {
                    return null;
                }

                return FindTransitionInteraction(interaction, CommodityKind.None);
            }

            /// <summary>
            /// Each idle test-places a jig object at the sim's position and facing. If placement
            /// fails, RestrictCaneIdles is set to true; the jig is then destroyed and the posture
            /// returns to the Loop state with a HoldCane bridge.
            /// </summary>
            public override BridgeOrigin Idle()
            {
                base.Idle();
                // The parameter is reset to false on every idle, so a restriction from an earlier
                // blocked spot does not carry over.
                CurrentStateMachine.SetParameter("RestrictCaneIdles", false);

                GameObject jig = GlobalFunctions.CreateObjectOutOfWorld("elderCaneIdle_Jig", ProductVersion.EP7) as GameObject;
                // Casting -1 sets every hidden-flag bit on the actor for the duration of the
                // placement test; they are reset to None right after.
                mActor.SetHiddenFlags(unchecked((HiddenFlags)(-1)));
                if (!World.TestObjectPlacement(jig.ObjectId, TestObjectPlacementBooleans.e64, mActor.Position, mActor.ForwardVector))
                {
                    CurrentStateMachine.SetParameter("RestrictCaneIdles", true);
                }
                mActor.SetHiddenFlags(HiddenFlags.None);
                jig.Destroy();

                CurrentStateMachine.RequestState("x", "Loop");
                return new BridgeOrigin(this.CurrentStateMachine, "x", new string[] { "HoldCane" });
            }

            /// <summary>
            /// Returns a StopUsingCane with UnsetUsingCane set to false at the actor's inherited
            /// priority, so leaving for standing pops the posture but keeps the cane flagged.
            /// </summary>
            public override InteractionInstance GetStandingTransition()
            {
                StopUsingCane cUE = (StopUsingCane.Singleton.CreateInstance(mCane, mActor, mActor.InheritedPriority(), false, true) as StopUsingCane);
                cUE.UnsetUsingCane = false;
                return cUE;
            }

            /// <summary>
            /// Reports the standing posture to the animation system.
            /// </summary>
            public override ScriptPosture GetSacsPostureParameter()
            {
                return ScriptPosture.kPostureStanding;
            }

            /// <summary>
            /// Cleans up the posture.
            /// </summary>
            /// <param name="objectBeingReset">The object that called this</param>
            public override Posture OnReset(IGameObject objectBeingReset)
            {
                // Performs the same cleanup as an exit, without requesting the Exit state.
                CleanUpPosture();
                return null;
            }

            /// <summary>
            /// Plays the exit animation and cleans up the posture when it exits.
            /// </summary>
            public override void OnExitPosture()
            {
                // The flag is set before any work, so a second call while exiting does nothing.
                if (!mIsExiting)
                {
                    mIsExiting = true;

                    if (CurrentStateMachine != null)
                    {
                        // Exit is requested before cleanup because CleanUpPosture disposes and
                        // nulls the state machine right after.
                        CurrentStateMachine.RequestState(true, "x", "Exit");
                    }
                    CleanUpPosture();
                }
            }

            public override void Shoo(bool yield, List<Sim> shooedSims)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            /// <summary>
            /// Releases what the constructor took: the use-list entry, the prop, the state machine
            /// and the route-finished subscription. It does not clear UsingCane.
            /// </summary>
            private void CleanUpPosture()
            {
                if (mCane.IsActorUsingMe(mActor))
                    mCane.RemoveFromUseList(mActor);
                mCane.DestroyPropCane();
                if (CurrentStateMachine != null)
                {
                    CurrentStateMachine.RemoveAllEventHandlers();
                    CurrentStateMachine.Dispose();
                    CurrentStateMachine = null;
                }
                if (mActor.SimRoutingComponent != null)
                {
                    mActor.SimRoutingComponent.OnRouteActionsFinished -= OnSimRouteActionsFinished;
                }
            }

            public override string ToString()
            {
                return "Holding Cane Posture";
            }

            #region IDisposable members;

            /// <summary>
            /// The finalizer path passes true so that SuppressFinalize is skipped.
            /// </summary>
            ~HoldingCanePosture()
            {
                Dispose(true);
            }

            public void Dispose()
            {
                Dispose(false);
            }

            /// <summary>
            /// Shares the state machine and subscription teardown with CleanUpPosture. Both null
            /// CurrentStateMachine, so a later pass skips that part.
            /// </summary>
            private void Dispose(bool fromDtor)
            {
                if (CurrentStateMachine != null)
                {
                    CurrentStateMachine.RemoveAllEventHandlers();
                    CurrentStateMachine.Dispose();
                    CurrentStateMachine = null;
                }

                if (mActor.SimRoutingComponent != null)
                {
                    mActor.SimRoutingComponent.OnRouteActionsFinished -= OnSimRouteActionsFinished;
                }
                if (!fromDtor)
                    System.GC.SuppressFinalize(this);
            }

            #endregion;
        }

        #endregion;

        #region CaneObjectImplementation

        /// <summary>
        /// Makes the cane a non-stacking sim inventory item with UseCane and SetWalkStyle on its
        /// inventory menu. It also subscribes to inventory add and remove events so UsingCane
        /// resets whenever the cane changes hands.
        /// </summary>
        public override void OnStartup()
        {
            this.AddComponent<ItemComponent>(ItemComponent.SimInventoryItem);
            this.AddFlags(FlagField.DoesNotStack);
            this.AddInteraction(Sims3.Gameplay.ActorSystems.PutInInventory.Singleton);
            this.AddInventoryInteraction(UseCane.Singleton);
            this.AddInventoryInteraction(SetWalkStyle.Singleton);

            //Register event to toggle usage when removed/added from/to inventory.
            ItemComp.OnAddToInventoryEvent += new ItemComponent.OnAddToInventoryCallback(OnAddToInventoryEvent);
            ItemComp.OnRemoveFromInventoryEvent += new ItemComponent.OnRemoveFromInventoryCallback(OnRemoveFromInventoryEvent);
        }

        /// <summary>
        /// Any arrival in a sim's inventory starts unflagged, even if the cane was flagged before.
        /// </summary>
        private void OnAddToInventoryEvent(Sims3.Gameplay.Interfaces.IGameObject objAdded, Inventory inventory)
        {
            Sim sim = inventory.Owner as Sim;
            if (sim != null)
            {
                UsingCane = false;
            }
        }

        /// <summary>
        /// The flag is cleared only when set, so removal of an unused cane touches no callbacks.
        /// </summary>
        private void OnRemoveFromInventoryEvent(Sims3.Gameplay.Interfaces.IGameObject objRemoved, Inventory inventory)
        {
            Sim sim = inventory.Owner as Sim;
            if (((sim != null) && UsingCane))
            {
                UsingCane = false;
            }
        }

        /// <summary>
        /// Unsubscribes the shared car-sequence handler if this cane is in use in a sim's
        /// inventory, detaches its own inventory handlers, and destroys any prop before base
        /// disposal.
        /// </summary>
        public override void Dispose()
        {
            if (this.UsingCane && (this.ItemComp.InventoryParent != null))
            {
                Sim sim = this.ItemComp.InventoryParent.Owner as Sim;
                if ((sim != null) && (sim.SimRoutingComponent != null))
                {
                    sim.SimRoutingComponent.OnCarSequenceFinished -= new Sims3.Gameplay.Actors.SimRoutingComponent.CarSequenceEvent(CarSequenceFinishedCallback);
                }
            }

            ItemComp.OnAddToInventoryEvent -= new ItemComponent.OnAddToInventoryCallback(OnAddToInventoryEvent);
            ItemComp.OnRemoveFromInventoryEvent -= new ItemComponent.OnRemoveFromInventoryCallback(OnRemoveFromInventoryEvent);

            DestroyPropCane();

            base.Dispose();
        }

        /// <summary>
        /// Appends the walk style as a uint32 under kWalkStyle; ret becomes false if either the
        /// base export or this write fails.
        /// </summary>
        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            bool ret = base.ExportContent(resKeyTable, objIdTable, writer);
            ret &= writer.WriteUint32(kWalkStyle, (uint)CurrentCaneWalkStyle);
            return ret;
        }

        /// <summary>
        /// Reads the walk style, using kDefaultCaneWalk when no value is stored, then resets the
        /// use and placement fields directly.
        /// </summary>
        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            bool ret = base.ImportContent(resKeyTable, objIdTable, reader);
            uint walkStyle = 0;
            // As with export, a failed read turns ret false without stopping the import.
            ret &= reader.ReadUint32(kWalkStyle, out walkStyle, (uint)kDefaultCaneWalk);
            CurrentCaneWalkStyle = (Sim.WalkStyle)walkStyle;

            //Probably not needed, but good to have some ground-truths.
            mUseCane = false;
            // mUseCane is written directly rather than through UsingCane, so no car-sequence
            // handler is added or removed during import.
            mBeingPlaced = false;
            mPlaced = true;
            return ret;
        }

        #endregion;

        #region IPlaceableObject members

        /// <summary>
        /// Returns false, so the cane cannot be stowed in the world.
        /// </summary>
        public bool CanBeStowedInWorld
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Indicates whether we are currently in the process of being placed - essentially useless for this case
        /// </summary>
        public bool BeingPlaced
        {
            get
            {
                return mBeingPlaced;
            }
            set
            {
                mBeingPlaced = value;
            }
        }

        /// <summary>
        /// Indicates whether we have been placed or not - essentially useless for this case
        /// </summary>
        public bool Placed
        {
            get
            {
                return mPlaced;
            }
            set
            {
                mPlaced = value;
            }
        }

        /// <summary>
        /// We can only be operated on if in inventory, so no need to check for placement in the world
        /// </summary>
        public bool CanBePutInInventory
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Allow users to place this on other owned residential lots
        /// </summary>
        public bool CanBePlacedOnOtherResidentialLots
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// No additional behavior after placement.
        /// </summary>
        /// <param name="actor"></param>
        public void PostPlacedBehavior(Sim actor)
        {
        }

        #endregion;

        /// <summary>
        /// Backing flag for UsingCane; ImportContent is the only place that writes it directly.
        /// </summary>
        private bool mUseCane = false;
        private bool mBeingPlaced = false;
        private bool mPlaced = true;

        /// <summary>
        /// Distance away from the cane that the sim will route to in order to pick it up.
        /// </summary>
        public float CarryRouteToObjectRadius
        {
            // Returns kRouteRadiusToPickUp (0.5 by default).
            get
            {
                return kRouteRadiusToPickUp;
            }
        }

        [Tunable]
        [TunableComment("Distance away from the cane that the sim will route to in order to pick it up.")]
        private static float kRouteRadiusToPickUp = 0.5f;

        /// <summary>
        /// A value between 0 and 1; 0.5 means about half of NPC elders.
        /// </summary>
        [Tunable]
        [TunableComment("Tunable chance between 0 and 1 that an NPC elder sim will use a cane when a new game is created.")]
        public static float kNPCUseCaneChance = 0.5f;

        /// <summary>
        /// With the default 0.25, about one in four NPC elders gets the southern gentleman walk.
        /// </summary>
        [Tunable]
        [TunableComment("Tunable chance between 0 and 1 that an NPC elder sim will use the southern gentleman walk style (instead of the elder walk).")]
        public static float kNPCSouthernGentlemanWalkStyleChance = 0.25f;

        /// <summary>
        /// Squared distance: the default 3.0 corresponds to a route of about 1.73 units.
        /// </summary>
        [Tunable]
        [TunableComment("Minimum distance (squared) of a route that a sim should pull out their cane.")]
        public static float kMinimumDistanceToUseCane = 3.0f;
        /// <summary>
        /// Property key shared by ExportContent and ImportContent; if the two differ, loading falls
        /// back to kDefaultCaneWalk.
        /// </summary>
        private const uint kWalkStyle = 0x0ae666bd;
        public static Sim.WalkStyle kSouthernGentlemanCaneWalk = Sim.WalkStyle.SouthernGentleman;
        public static Sim.WalkStyle kElderlyCaneWalk = Sim.WalkStyle.ElderCaneWalk;
        /// <summary>
        /// Initialized from kElderlyCaneWalk, which is declared above it; it is the initial style
        /// of each cane and the import fallback.
        /// </summary>
        public static Sim.WalkStyle kDefaultCaneWalk = kElderlyCaneWalk;
        /// <summary>
        /// When true, HoldingCanePosture reports itself as not implicit.
        /// </summary>
        public static bool kDebug = false;

        #endregion
    }
}
