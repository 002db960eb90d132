/*
 * Offers "read with" entries on a toddler book, one for each toddler on the actor's current lot,
 * grouped under a submenu. The base Definition never passes its own test and only emits a
 * SubDefinition for each toddler, which carries that toddler into the run. A run, whether from the
 * world or from the inventory, first checks that the toddler is standing. If the toddler is not
 * standing, a posture transition proxy with a carrying-child precondition is pushed, and this
 * interaction is set to follow it. With the toddler standing and the book in hand, the run hands
 * over to BookToddler_ReadWithA, passing the book and whether it came from the inventory.
 */
using System.Collections.Generic;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay;
using Sims3.UI;

namespace Sims3.Gameplay.Objects
{
    public class BookToddler_ReadWithMenu : Interaction<Sim, BookToddler>
    {
        // Fields
        public static readonly InteractionDefinition Singleton = new Definition();

        /// <summary>
        /// Whether the book started in the actor's inventory; passed on as
        /// BookToddler_ReadWithA.FromInventory so the book can go back there afterward.
        /// </summary>
        private bool mFromInventory;
        /// <summary>
        /// Lets only the first entry point that runs set mFromInventory. When this instance runs
        /// again after the posture proxy, the first value is kept; for example, a book taken from
        /// the inventory stays marked true even if the later run goes through Run.
        /// </summary>
        private bool mFromInventorySet;

        // Methods
        protected override bool Run()
        {
            if (!mFromInventorySet)
            {
                this.mFromInventory = false;
                mFromInventorySet = true;
            }
            // True and False end the run with that result; Continue falls through to take the book
            // and start reading.
            switch (GetToddlerOnFloor())
            {
                case ChildUtils.Return.True:
                    return true;

                case ChildUtils.Return.False:
                    return false;
            }
            // Picks the book up only if it is not already in the right hand, so a rerun while
            // holding it skips the pickup.
            if (Target != Actor.GetObjectInRightHand())
            {
                CarrySystem.PickUp(Actor, Target);
            }
            return RunWithBookInHand();
        }

        protected override bool RunFromInventory()
        {
            if (!mFromInventorySet)
            {
                this.mFromInventory = true;
                mFromInventorySet = true;
            }
            switch (GetToddlerOnFloor())
            {
                case ChildUtils.Return.True:
                    return true;

                case ChildUtils.Return.False:
                    return false;
            }
            // RunWithBookInHand then checks that the book actually reached the right hand.
            CarrySystem.PickUpFromSimInventory(Actor, Target);
            return RunWithBookInHand();
        }

        private ChildUtils.Return GetToddlerOnFloor()
        {
            // The toddler comes from the SubDefinition that AddInteractions created for this
            // entry.
            Sim toddler = (InteractionDefinition as SubDefinition).Toddler;
            // A toddler that is not standing must first be brought into a carrying-child posture.
            if (!toddler.Posture.Satisfies(CommodityKind.Standing, null))
            {
                // Carrying the toddler needs an empty hand. If the held item cannot go into the
                // inventory it is put down instead, and the run fails if the hand is still not
                // empty.
                if ((Actor.GetObjectInRightHand() != null) && !CarrySystem.PutInSimInventory(Actor))
                {
                    CarrySystem.PutDown(Actor, SurfaceType.Normal);
                    if (Actor.GetObjectInRightHand() != null)
                    {
                        return ChildUtils.Return.False;
                    }
                }
                // The proxy's actor is the toddler and its target is the reader; its priority,
                // autonomy and cancel settings are copied from this interaction.
                PostureTransitionProxyInteraction postureTransitionProxyInteraction = PostureTransitionProxyInteraction.Singleton.CreateInstance(toddler, Actor, GetPriority(), Autonomous, CancellableByPlayer) as PostureTransitionProxyInteraction;
                ChildUtils.SetPosturePrecondition(postureTransitionProxyInteraction, CommodityKind.CarryingChild, new CommodityKind[] { CommodityKind.IsTarget });
                // This interaction is pushed on the reader again once the transition completes.
                postureTransitionProxyInteraction.InteractionToPushOnActor = this;
                bool success = Actor.InteractionQueue.PushAsContinuation(postureTransitionProxyInteraction, false);
                // A successful push returns True, which ends this run as a success while the
                // queued proxy carries on.
                return AsReturn(success);
            }
            return ChildUtils.Return.Continue;
        }

        private static ChildUtils.Return AsReturn(bool success)
        {
            if (!success)
            {
                return ChildUtils.Return.False;
            }
            return ChildUtils.Return.True;
        }

        protected override bool TargetInventoryChangeIsValid(Inventory newInventory)
        {
            // During the run, the book may leave an inventory or move into the actor's own
            // inventory, but it may not move into any other inventory.
            return ((newInventory == null) || (newInventory.Owner == Actor));
        }

        private bool RunWithBookInHand()
        {
            // Fails if the book is not in the right hand, for example when a pickup did not
            // happen.
            if (Actor.GetObjectInRightHand() != Target)
            {
                return false;
            }
            Sim toddler = (InteractionDefinition as SubDefinition).Toddler;
            // The toddler is the target and the reader is the actor; the instance is never
            // autonomous.
            BookToddler_ReadWithA result = (BookToddler_ReadWithA.Singleton.CreateInstance(toddler, Actor, base.GetPriority(), false, base.CancellableByPlayer) as BookToddler_ReadWithA);
            result.Book = this.Target;
            result.FromInventory = this.mFromInventory;
            // Pushed as a continuation so the read follows this entry directly.
            return Actor.InteractionQueue.PushAsContinuation(result, true);
        }

        // Nested Types
        [DoesntRequireTuning]
        private sealed class Definition : InteractionDefinition<Sim, BookToddler, BookToddler_ReadWithMenu>
        {
            private static bool Test(Sim a)
            {
                // Only children and older sims see the entries.
                if (!a.SimDescription.ChildOrAbove)
                {
                    return false;
                }
                return true;
            }

            protected override bool Test(Sim a, BookToddler target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Returns false so the base entry is never offered by itself; only the per-toddler
                // SubDefinitions appear.
                return false;
            }

            protected override void AddInteractions(InteractionObjectPair iop, Sim actor, BookToddler target, List<InteractionObjectPair> results)
            {
                if (Test(actor))
                {
                    // Every toddler on the actor's current lot gets an entry, whatever its posture
                    // or distance.
                    foreach (Sim sim in actor.LotCurrent.GetSims())
                    {
                        if (!sim.SimDescription.Toddler)
                        {
                            continue;
                        }
                        results.Add(new InteractionObjectPair(new SubDefinition(sim), target));
                    }
                }
            }

            protected override string GetInteractionName(Sim actor, BookToddler target, InteractionObjectPair iop)
            {
                return "BookToddler_ReadWithMenu (never displayed)";
            }
        }

        [DoesntRequireTuning]
        public sealed class SubDefinition : InteractionDefinition<Sim, BookToddler, BookToddler_ReadWithMenu>
        {
            // Fields
            public Sim Toddler;

            // Methods
            private SubDefinition()
            {
            }

            public SubDefinition(Sim toddler)
            {
                Toddler = toddler;
            }

            protected override bool Test(Sim a, BookToddler target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Always passes, because the age check already happened in AddInteractions.
                return true;
            }

            protected override string GetInteractionName(Sim actor, BookToddler target, InteractionObjectPair iop)
            {
                return Localization.LocalizeString(Toddler.IsFemale, "Gameplay/Objects/BookToddler:ReadWithInteractionName", new object[] { Toddler });
            }

            public override string[] GetPath(bool isFemale)
            {
                // Puts each entry under a localized submenu.
                return new string[] { Localization.LocalizeString("Gameplay/Objects/BookToddler:ReadWithMenuText", new object[0]) };
            }
        }
    }
}
