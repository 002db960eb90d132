/*
 * Lets a Sim eat an ingredient, either from the world through Run or from its own inventory
 * through RunFromInventory. Both lead into RunInternal, which chooses a pickup path by posture. A
 * seated Sim eating from the world re-queues the interaction with a standing precondition. A
 * seated Sim eating from its inventory lifts the item into the right hand through the ingredient's
 * state machine. A standing Sim picks it up through CarrySystem. Then
 * Ingredient.EatIngredientInHand plays the meal, an event is sent, and FinishEat unparents and
 * destroys the ingredient.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Objects.FoodObjects;

internal sealed class Eat : Interaction<Sim, Ingredient>
{
    private sealed class Definition : InteractionDefinition<Sim, Ingredient, Eat>, IOverridesPostureIcon, IImaginaryFriendAllowedInteractionDefinition
    {
        protected override string GetInteractionName(Sim a, Ingredient target, InteractionObjectPair interaction)
        {
            return EatLocalizedText;
        }

        protected override bool Test(Sim a, Ingredient target, bool isAutonomous, ref GreyedOutTooltipCallback? greyedOutTooltipCallback)
        {
            return Ingredient.EatIngredientTest(target, a, isAutonomous);
        }

        /// <summary>
        /// The posture icon is shown only when the target is in the actor's own inventory and the
        /// actor is sitting.
        /// </summary>
        public bool AllowPostureIcon(Sim actor, IGameObject target)
        {
            if (actor.Inventory.Contains(target))
            {
                return IsSitting(actor);
            }
            return false;
        }
    }

    private const string sLocalizationKey = "Gameplay/Objects/FoodObjects/Eat";

    public static readonly InteractionDefinition Singleton = new Definition();

    /// <summary>
    /// Builds keys under the Eat localization prefix, for example "...Eat:Eat" for the interaction
    /// name.
    /// </summary>
    private static string LocalizeString(string name, params object[] parameters)
    {
        return Localization.LocalizeString("Gameplay/Objects/FoodObjects/Eat:" + name, parameters);
    }

    public static string EatLocalizedText => LocalizeString("Eat");

    private static bool IsSitting(IActor actor)
    {
        return actor.Posture.Satisfies(CommodityKind.Sitting, actor);
    }

    protected override bool Run()
    {
        return RunInternal(bFromInventory: false);
    }

    private bool RunInternal(bool bFromInventory)
    {
        // Posture is recorded before any pickup. It later decides whether carry must be exited.
        bool flag = IsSitting(Actor);
        // The test runs again at run time, so an interaction queued earlier fails if the
        // ingredient can no longer be eaten.
        if (!Ingredient.EatIngredientTest(Target, Actor, Autonomous))
        {
            return false;
        }
        if (flag)
        {
            if (bFromInventory)
            {
                // The inventory item will be parented to the right-hand slot, so an occupied right
                // hand ends the run.
                if (Actor.GetObjectInRightHand() != null)
                {
                    return false;
                }
                if (!PickUpIngredientFromInventory())
                {
                    return false;
                }
            }
            else
            {
                // The same instance is pushed back as a continuation that requires standing, and
                // this run reports success without eating. The eating happens in the continuation.
                ChildUtils.SetPosturePrecondition(this, CommodityKind.Standing);
                Actor.InteractionQueue.PushAsContinuation(this, false);
                return true;
            }
        }
        else if (bFromInventory)
        {
            // The in-hand geometry state is set before the carry pickup from inventory.
            Target.SetGeoStateInHandOnSurface();
            if (!CarrySystem.PickUpFromSimInventory(Actor, Target))
            {
                return false;
            }
        }
        else if (!CarrySystem.PickUp(Actor, Target))
        {
            return false;
        }
        if (Autonomous)
        {
            // After a successful pickup, an autonomous meal continues at user-directed priority.
            mPriority = new InteractionPriority(InteractionPriorityLevel.UserDirected);
        }
        StandardEntry(false);
        Ingredient.EatIngredientInHand(this);
        if (Target is VampireFruit vampireFruit)
        {
            vampireFruit.TurnOffEffects();
        }
        EventTracker.SendEvent(EventTypeId.kEatIngredient, Actor, Target);
        FinishEat();
        // The seated path never enters carry, so only the standing paths exit it.
        if (!flag)
        {
            CarrySystem.ExitCarry(Actor);
        }
        return true;
    }

    protected override bool RunFromInventory()
    {
        return RunInternal(bFromInventory: true);
    }

    private void FinishEat()
    {
        // Unparented from the hand before the standard exit and destruction.
        Target.UnParent();
        StandardExit();
        DestroyObject(Target);
    }

    private bool PickUpIngredientFromInventory()
    {
        // The state machine comes from Ingredient and is stored as the interaction's current one
        // for the animation calls below.
        mCurrentStateMachine = Ingredient.GetEatIngredientSMC(Actor, Target);
        if (!Actor.Inventory.TryToRemove(Target))
        {
            Actor.AddExitReason(ExitReason.FailedToRemoveFromInventory);
            return false;
        }
        Target.SetGeoStateInHandOnSurface();
        if (!Target.ParentToSlot(Actor, Sim.ContainmentSlots.RightHand))
        {
            // The ingredient is already out of the inventory. If parenting fails, it is put back,
            // and if that also fails it is destroyed so it does not stay outside both.
            if (!Actor.Inventory.TryToAdd(Target))
            {
                DestroyObject(Target);
            }
            return false;
        }
        Target.AddToUseList(Actor);
        Sims3.SimIFace.Objects.EnableDropShadow(Target.ObjectId, enable: false);
        // All hidden flags are set while the state machine enters and plays the sitting get, then
        // cleared before the exit state is requested.
        Target.SetHiddenFlags(~default(HiddenFlags));
        mCurrentStateMachine.EnterState("x", "Enter");
        mCurrentStateMachine.RequestState("x", "Sitting Inventory Get");
        Target.SetHiddenFlags(default(HiddenFlags));
        mCurrentStateMachine.RequestState("x", "Exit");
        return true;
    }
}
