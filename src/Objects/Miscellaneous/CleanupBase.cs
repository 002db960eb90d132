/*
 * Implements a generic cleanup interaction in which a Sim bags a target object, and then up to a
 * tunable number of nearby objects of the same type, into one trash pile and hands the total trash
 * units to TrashPile.PutHeldTrashInCan. Run routes to the target, creates a pile with its model
 * hidden and picks it up through the carry system. The bag animation event (EventCallbackMakeBag)
 * reveals the bag, hides the target and sets the success flag that Cleanup later checks.
 * Subclasses adjust routing, pile count, pile model, trash units per object and candidate
 * filtering through the virtual members, and expose the interaction through the nested definition.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;
using System.Collections.Generic;

namespace Sims3.Gameplay.Objects.Miscellaneous
{
    public abstract class CleanUpBase<TCleanupTarget> : Interaction<Sim, TCleanupTarget> where TCleanupTarget : class, IGameObject
    {
        /// <summary>
        /// Stays invalid until ConfigureInteraction copies the target's thumbnail, and GetIconKey
        /// returns it as the interaction icon.
        /// </summary>
        private ThumbnailKey mThumbKey = ThumbnailKey.kInvalidThumbnailKey;
        private TrashPile mTrashPile;
        /// <summary>
        /// Set only by EventCallbackMakeBag, so Cleanup destroys the target only once the bag event
        /// has actually fired.
        /// </summary>
        private bool mSuccessfullyPickedUp;

        public override void Cleanup()
        {
            // Run already passes the target to DestroyObject, so the HasBeenDestroyed check keeps
            // Cleanup from destroying it a second time.
            if (mSuccessfullyPickedUp && Target != null && !((IScriptObject)((IScriptObject)Target)).HasBeenDestroyed)
                Target.Destroy();
            base.Cleanup();
        }

        public override ThumbnailKey GetIconKey()
        {
            return mThumbKey;
        }

        public override void ConfigureInteraction()
        {
            base.ConfigureInteraction();
            mThumbKey = Target.GetThumbnailKey();
            mThumbKey.mSize = ThumbnailSize.Large;
        }

        protected override bool Run()
        {
            if (!RouteToObjectAndCheckInUse())
                return false;
            StandardEntry();

            // The pile is placed at the target's position, level and facing with its model hidden,
            // so nothing shows until the bag event reveals it.
            mTrashPile = (TrashPile)GlobalFunctions.CreateObject(PileName, Target.Position, Target.Level, Target.ForwardVector);
            mTrashPile.SetHiddenFlags(HiddenFlags.Model);
            // Event 101 of the pickup drives EventCallbackMakeBag; if the pickup fails, the unused
            // pile is destroyed and the interaction ends without touching the target.
            if (!CarrySystem.PickUpWithoutRouting(Actor, mTrashPile, new SacsEventHandler(EventCallbackMakeBag), 101U))
            {
                mTrashPile.Destroy();
                StandardExit();
                return false;
            }

            Target.RemoveFromWorld();

            BeginCommodityUpdates();
            // The count starts at 1 for the initial target, and listing the target in toIgnore
            // keeps the search from returning it again.
            int numPilesPickedUp = 1;
            List<TCleanupTarget> toIgnore = new List<TCleanupTarget>();
            toIgnore.Add(Target);

            DestroyObject(Target);
            TCleanupTarget closestPile;
            // With the default limit of 5, this loop can gather up to four more objects, and it
            // stops early once no closest object is found.
            if (numPilesPickedUp < MaxNumPilesToPickUp)
            {
                do
                {
                    closestPile = GlobalFunctions.GetClosestObject<TCleanupTarget>(Actor, true, false, toIgnore, new GlobalFunctions.FindObjectValidityTest(IsObjectValid));
                    if (closestPile != null)
                    {
                        // Objects that cannot be routed to go into toIgnore, so the next pass
                        // picks a different candidate instead of retrying the same one.
                        if (RouteToNextPile(closestPile))
                        {
                            // Objects that are in use or parented are skipped and ignored from
                            // then on.
                            if (!closestPile.InUse && closestPile.Parent == null)
                            {
                                // Plays the pick-up-another animation, then returns the carry
                                // state machine to plain carrying before the next object is
                                // collected.
                                Actor.CarryStateMachine.RequestState("x", "PickUpAnother");
                                Actor.CarryStateMachine.RequestState("x", "Carry");
                                // Each extra object adds GetTrashUnits (1 by default) to the
                                // carried pile's total, which is what is finally put in the can.
                                mTrashPile.TrashUnits += GetTrashUnits(closestPile);
                                closestPile.Destroy();
                                ++numPilesPickedUp;
                            }
                            else
                                toIgnore.Add(closestPile);
                        }
                        else
                            toIgnore.Add(closestPile);
                    }
                    else
                        toIgnore.Add(closestPile);
                }
                while (numPilesPickedUp < MaxNumPilesToPickUp && closestPile != null);
            }

            // The interaction's overall result is whether the held trash reached a can, not how
            // many objects were collected.
            bool succeeded = TrashPile.PutHeldTrashInCan(this, false, mTrashPile.TrashUnits);
            EndCommodityUpdates(succeeded);
            StandardExit();
            return succeeded;
        }

        public void EventCallbackMakeBag(StateMachineClient sender, IEvent evt)
        {
            mTrashPile.SetHiddenFlags(HiddenFlags.Nothing);
            mTrashPile.EventCallbackSwitchToBag(sender, evt);
            Target.SetHiddenFlags(HiddenFlags.Everything);
            OnTrashPickedUp();
            mSuccessfullyPickedUp = true;
        }

        /// <summary>
        /// Hook that runs inside the bag event, just before the pickup is marked successful.
        /// </summary>
        protected virtual void OnTrashPickedUp()
        {
        }

        protected virtual bool RouteToObjectAndCheckInUse()
        {
            // Routes to within radius 1 of the target and fails if the target is in use.
            return Actor.RouteToObjectRadiusAndCheckInUse(Target, 1f);
        }

        protected virtual bool RouteToNextPile(TCleanupTarget nextPile)
        {
            Route route = Actor.CreateRoute();
            // Minimum and maximum radius are both 1, so the Sim stops on a ring one unit from the
            // next object.
            route.PlanToPointRadialRange(nextPile.Position, 1f, 1f);
            return Actor.DoRoute(route);
        }

        protected virtual int GetTrashUnits(TCleanupTarget pile)
        {
            return 1;
        }

        /// <summary>
        /// Counts the initial target, so the default of 5 means the target plus four others.
        /// </summary>
        protected virtual int MaxNumPilesToPickUp
        {
            get
            {
                return 5;
            }
        }

        /// <summary>
        /// Name of the object created in Run; it must create something castable to TrashPile.
        /// </summary>
        protected virtual string PileName
        {
            get
            {
                return "TrashPileIndoor";
            }
        }

        /// <summary>
        /// Accepts every candidate by default and leaves the score unchanged.
        /// </summary>
        protected virtual bool IsObjectValid(IGameObject candidate, ref float score)
        {
            return true;
        }

        public class CleanUpDefinition<T> : InteractionDefinition<Sim, TCleanupTarget, T>, CleanableComponent.INeatUsableWhileObjectIsDirty
    where T : CleanUpBase<TCleanupTarget>, new()
        {
            protected override bool Test(Sim a, TCleanupTarget target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // An in-use target greys the interaction out with a localized tooltip instead of
                // hiding it.
                if (target.InUse)
                {
                    greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(TrashPile.LocalizeString(a.IsFemale, "ObjectInUse"));
                    return false;
                }
                else
                    return true;
            }
        }
    }
}
