/*
 * Models a pet held by another Sim, the Parent, which is also the posture's Container. While held,
 * the pet cannot route, use normal socials or run idle logic. A repeating alarm started in the
 * constructor checks the pet's moodlets. On an extreme permanent moodlet not solved by Social, it
 * shows a scream balloon over the Parent and queues the put-down from GetStandingTransition on the
 * pet. OnExitPosture removes that alarm. The nested PushPutDownPetOnParent lets another Sim get
 * near the Parent, queue Sim.PutDownPet on the Parent and wait up to 30 sim minutes for the pet to
 * stop being carried.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Utilities;
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Core;

namespace Sims3.Gameplay.ActorSystems
{
    public class BeingCarriedPetPosture : Posture
    {
        private BeingCarriedPetPosture() { }

        public BeingCarriedPetPosture(Actors.Sim parent, Actors.Sim pet, StateMachineClient smc)
            : base(smc)
        {
            CarriedPet = pet;
            Parent = parent;

            // Schedules DistressCallback on the pet every kDistressAlarmSimMinutes (15 by default)
            // as a persisted alarm; the handle is kept so OnExitPosture can remove it.
            mDistressAlarmHandle = CarriedPet.AddAlarmRepeating(kDistressAlarmSimMinutes, TimeUnit.Minutes, DistressCallback, "Carried Pet Distress Timer", AlarmType.AlwaysPersisted);
        }

        [Tunable, TunableComment("Time in sim minutes between checking if the pet is in motive distress for putting them down.")]
        private static float kDistressAlarmSimMinutes = 15f;

        /// <summary>
        /// False means only scream thought balloons may appear while this posture is held.
        /// </summary>
        public override bool AllowNonScreamThoughBalloons
        {
            get
            {
                return false;
            }
        }

        public override bool AllowsReactionOverlay()
        {
            return true;
        }

        public override bool AllowsNormalSocials()
        {
            return false;
        }

        public override bool AllowsRouting()
        {
            return false;
        }

        public override bool PerformIdleLogic
        {
            get { return false; }
        }

        protected override void PopulateInteractions()
        {
            AddInteraction(PushPutDownPetOnParent.Singleton, CarriedPet);
        }

        public override Interfaces.IGameObject Container
        {
            get { return Parent; }
        }

        public override string Name
        {
            get { return Localization.LocalizeString(CarriedPet.IsFemale, "Gameplay/Actors/Postures:BeingCarried", new object[] { }); }
        }

        public override bool Satisfies(PreconditionOptions options, Interfaces.IGameObject target, Autonomy.CommodityKind requiredCheck)
        {
            // While the pet's head interaction is a Sim.PutDownPet, every precondition check
            // passes regardless of options, target or check; otherwise the base posture decides.
            var head = CarriedPet.InteractionQueue.GetHeadInteraction();
            if (head is Sim.PutDownPet)
            {
                return true;
            }

            return base.Satisfies(options, target, requiredCheck);
        }

        public override float Satisfaction(CommodityKind condition, Interfaces.IGameObject target)
        {
            // Scores 1 for BeingCarried. For IsTarget it scores 1 when the target is null, not a
            // Sim, or the Parent itself, so any other Sim as target scores 0, as does any other
            // condition.
            switch (condition)
            {
                case CommodityKind.BeingCarried:
                    return 1.0f;
                case CommodityKind.IsTarget:
                    if (target == null || !(target is Sim) || target == Container)
                    {
                        return 1.0f;
                    }

                    break;
            }

            return 0.0f;
        }

        public override void OnExitPosture()
        {
            base.OnExitPosture();

            // Turns the pet's dynamic footprint back on now that it is no longer held.
            CarriedPet.SimRoutingComponent.EnableDynamicFootprint();

            CarriedPet.RemoveAlarm(mDistressAlarmHandle);
            mDistressAlarmHandle = AlarmHandle.kInvalidHandle;

            // Deep snow effects are replayed only when DeepSnowEffectManager says they should play
            // now for this pet.
            if (DeepSnowEffectManager.ShouldPlayDeepSnowEffectsNow(CarriedPet))
            {
                CarriedPet.DeepSnowEffectManager.PlayDeepSnowEffect(false, true);
            }
        }

        public override Interactions.InteractionInstance GetStandingTransition()
        {
            // Returns null when a Sim.PutDownPet already heads the pet's queue, so no second
            // put-down is produced; DistressCallback then stops without a balloon.
            Interactions.InteractionInstance head = CarriedPet.InteractionQueue.GetHeadInteraction();
            if (head is Sim.PutDownPet)
            {
                return null;
            }

            // The put-down inherits the head interaction's priority and player-cancellability;
            // with an empty queue it is UserDirected and cancellable.
            Interactions.InteractionPriority priority = head != null ? head.GetPriority() :
                              new Interactions.InteractionPriority(Sims3.Gameplay.Interactions.InteractionPriorityLevel.UserDirected);
            bool cancellableByPlayer = head != null ? head.CancellableByPlayer : true;
            return Sim.PutDownPet.Singleton.CreateInstance(Parent, CarriedPet, priority, false, cancellableByPlayer);
        }

        public override BridgeOrigin Idle()
        {
            base.Idle();

            return CarriedPet.BridgeOrigin;
        }

        public override void Shoo(bool @yield, List<Sim> shooedSims)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override ScriptPosture GetSacsPostureParameter()
        {
            return ScriptPosture.Rest;
        }

        public override Posture OnReset(IGameObject objectBeingReset)
        {
            // Drops the state machine reference and returns null, so CarryingPetPosture.OnReset,
            // which assigns this result to the pet's Posture, leaves the pet with none.
            CurrentStateMachine = null;
            return null;
        }

        /// <summary>
        /// Interaction run by another Sim, or by the pet itself, against the carried pet, making
        /// the Sim that holds it put it down.
        /// </summary>
        public sealed class PushPutDownPetOnParent : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private const float CarriedPetPostureSwitchTimeoutMaxMinutes = 30f;

            private sealed class Definition : InteractionDefinition<Sim, Sim, PushPutDownPetOnParent>
            {
                /// <summary>
                /// Throws on a null target or one without a posture. Otherwise it fails when the
                /// actor is the one holding the target, when the actor's head interaction
                /// autonomously targets the target, or when either queue already holds this
                /// interaction. Finally it requires the target's posture to satisfy BeingCarried.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target == null)
                    {
                        throw new ApplicationException("Test function called on a null target.");
                    }

                    if (target.Posture == null)
                    {
                        throw new ApplicationException("Test function called on a target with no posture.  (target.HasBeenDestroyed = " + target.HasBeenDestroyed + ".)");
                    }

                    if (a.Posture.Container == target)
                    {
                        return false;
                    }

                    InteractionInstance headInstance = a.InteractionQueue.GetHeadInteraction();
                    // When the actor is the pet itself, the head's linked instance, if any, is the
                    // one checked for autonomously targeting the pet.
                    if (a == target)
                    {
                        if (headInstance != null && headInstance.LinkedInteractionInstance != null)
                        {
                            headInstance = headInstance.LinkedInteractionInstance;
                        }
                    }

                    if (headInstance != null && headInstance.Autonomous && headInstance.Target == target)
                    {
                        return false;
                    }

                    if (a.InteractionQueue.HasInteractionOfType(PushPutDownPetOnParent.Singleton) || target.InteractionQueue.HasInteractionOfType(PushPutDownPetOnParent.Singleton))
                    {
                        return false;
                    }

                    return target.Posture.Satisfies(Autonomy.CommodityKind.BeingCarried, null);
                }
            }

            /// <summary>
            /// Repeats the linked-head, autonomy and BeingCarried checks of the definition test,
            /// but not the null, holding or duplicate-queue checks.
            /// </summary>
            public override bool Test()
            {
                InteractionInstance head = Actor.InteractionQueue.GetHeadInteraction();
                if (Actor == Target)
                {
                    if (head != null && head.LinkedInteractionInstance != null)
                    {
                        head = head.LinkedInteractionInstance;
                    }
                }

                if (head != null && head.Autonomous && head.Target == Target)
                {
                    return false;
                }

                return Target.Posture.Satisfies(Autonomy.CommodityKind.BeingCarried, null);
            }

            public override string GetInteractionName()
            {
                return Localization.LocalizeString("Gameplay/Actors/Sim/PutDownPet:InteractionName", new object[] { });
            }

            private Sim Child;
            private Sim Parent;

            /// <summary>
            /// Finds the Parent through the pet's posture Container and gets the actor near it, or
            /// queues the put-down directly when the actor cannot route. It then polls each sim
            /// minute until the pet no longer satisfies BeingCarried, an exit reason is set, or the
            /// timeout passes. Success means the pet's posture now satisfies Standing.
            /// </summary>
            protected override bool Run()
            {
                if (Autonomous)
                {
                    if (Actor.CurrentInteraction == this)
                    {
                        return false;
                    }
                }

                if (!Test())
                {
                    return false;
                }

                Child = Target;
                var parentAsPosture = Child.Posture.Container;
                // A Container that is not a Sim, or an actor that is itself the Parent, ends the
                // run with failure.
                Parent = parentAsPosture as Sim;
                if (Parent == null)
                {
                    return false;
                }
                else if (Actor == Parent)
                {
                    return false;
                }

                if (Actor.Posture.AllowsRouting())
                {
                    // Routes to within a radius of 1.3 to 2.0 around the Parent, passing
                    // RouteCallback so the put-down is queued on the Parent.
                    if (!Actor.RouteToDynamicObjectRadius(Parent, 1.3f, 2.0f, new RouteCallback(this.RouteCallback)))
                    {
                        return false;
                    }
                }
                else
                {
                    // An actor that cannot route, such as the carried pet in this posture, queues
                    // the put-down at once.
                    this.RouteCallback(null, null);
                }

                DateAndTime timeStarted = SimClock.CurrentTime();
                while (Child.Posture.Satisfies(Autonomy.CommodityKind.BeingCarried, null) && !Actor.WaitForExitReason(1f, ExitReason.Default))
                {
                    float timeElapsed = SimClock.ElapsedTime(TimeUnit.Minutes, timeStarted);

                    // Elapsed time is measured from timeStarted, so the first poll after more than
                    // 30 sim minutes, about 31, adds TimedOut and leaves the loop.
                    if (timeElapsed > CarriedPetPostureSwitchTimeoutMaxMinutes) //timeout
                    {
                        Actor.AddExitReason(ExitReason.TimedOut);
                        break;
                    }
                }
                BeginCommodityUpdates();

                // EndCommodityUpdates is told whether the pet's posture now satisfies Standing.
                bool success = Child.Posture.Satisfies(Autonomy.CommodityKind.Standing, null);

                EndCommodityUpdates(success);
                return success;
            }

            /// <summary>
            /// Queues on the Parent a Sim.PutDownPet built from Child and Parent, copying this
            /// interaction's priority and cancellability; Run must set Child and Parent first.
            /// </summary>
            private void RouteCallback(Route r, RouteEvent re)
            {
                var behav = Sim.PutDownPet.Singleton.CreateInstance(Child, Parent, GetPriority(), false, CancellableByPlayer) as Sim.PutDownPet;
                InteractionInstance actorReaction = behav;
                Parent.InteractionQueue.Add(actorReaction);
            }
        }

        /// <summary>
        /// Scans the pet's buffs for the first permanent, extreme moodlet whose solving commodity
        /// is not Social. Only that first match acts, and a null standing transition stops it
        /// before any balloon is shown.
        /// </summary>
        private void DistressCallback()
        {
            foreach (BuffInstance buffInstance in CarriedPet.BuffManager.Buffs)
                if (buffInstance.mBuff.PermaMoodlet && buffInstance.mBuff.IsExtreme &&
                    buffInstance.mBuff.SolveCommodity != CommodityKind.Social)
                {
                    Interactions.InteractionInstance pushPutDownPetInIns = this.GetStandingTransition();
                    if (pushPutDownPetInIns == null)
                    {
                        break;
                    }

                    // The scream balloon pairs the pet's thumbnail with the buff's and is shown
                    // over the Parent rather than the pet.
                    ThoughtBalloonManager.BalloonData balloon =
                        new ThoughtBalloonManager.DoubleBalloonData(CarriedPet.GetThoughtBalloonThumbnailKey(),
                            buffInstance.ThumbString);
                    balloon.BalloonType = ThoughtBalloonTypes.kScreamBalloon;
                    Parent.ThoughtBalloonManager.ShowBalloon(balloon);

                    // Added with a duplicate check, so repeated alarms do not stack identical
                    // put-downs.
                    CarriedPet.InteractionQueue.AddAfterCheckingForDuplicates(pushPutDownPetInIns);
                    break;
                }
        }

        /// <summary>
        /// Invalid until the constructor starts the alarm, and again after OnExitPosture removes
        /// it.
        /// </summary>
        private AlarmHandle mDistressAlarmHandle = AlarmHandle.kInvalidHandle;

        public Sim CarriedPet;

        public Sim Parent;
    }
}
