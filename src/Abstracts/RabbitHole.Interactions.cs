/*
 * Defines the interactions a sim can run at a rabbit hole, the members autonomy and map tags use
 * to rate and mark the building, a helper that sends random NPCs here, and the timed stages of a
 * text adventure. The deal, class and autonomous-visit interactions share one flow:
 * ConfigureInteraction installs a single TimedStage sized by a tunable, and InRabbitHole starts
 * the stages, runs commodity updates around DoLoop, and then acts on DoLoop's result. The
 * advertising deal records its outcome in sCurrentAdDeals under the acting sim. The text-adventure
 * stages each fire OnStageFinished once after their time runs out, and there they can replace
 * mNextStateIndex to pick the stage that follows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Abstracts
{
    public abstract partial class RabbitHole
    {
        /// <summary>
        /// Builds the key "Gameplay/Abstracts/RabbitHole/&lt;interaction&gt;:InteractionName", so
        /// the interaction argument must match a localized entry exactly. The class,
        /// enter-and-exit, wait-outside, entrance and arrest definitions all use it.
        /// </summary>
        private static string LocalizeInteractionName(bool isFemale, string interaction)
        {
            return Localization.LocalizeString(isFemale, "Gameplay/Abstracts/RabbitHole/" + interaction + ":InteractionName");
        }

        public partial class DoAdvertisingDeal
        {
            [Tunable, TunableComment("Sim minutes spent negotiating an advertising deal.")]
            public static float kDealLength = 120f;
            [Tunable, TunableComment("Chance (0-100) that a deal falls through.")]
            public static float kChanceOfFailure = 30f;
            [Tunable, TunableComment("Chance (0-100) that a deal that goes through is a good one.")]
            public static float kChanceOfGoodDeal = 30f;
            [Tunable, TunableComment("Pay for an ordinary deal.")]
            public static int kMediumDealPay = 1000;
            [Tunable, TunableComment("Pay for a good deal.")]
            public static int kGoodDealPay = 5000;

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Prefixes name with "Gameplay/Abstracts/RabbitHole/DoAdvertisingDeal:" and passes
            /// parameters on to the localizer for substitution into the text.
            /// </summary>
            private static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, "Gameplay/Abstracts/RabbitHole/DoAdvertisingDeal:" + name, parameters);
            }

            public sealed partial class Definition
            {
                protected override string GetInteractionName(Sim actor, RabbitHole target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "InteractionName");
                }
            }

            /// <summary>
            /// The whole negotiation is one TimedStage of kDealLength sim minutes. It is also set
            /// as the active stage, so DoLoop in InRabbitHole times against it.
            /// </summary>
            public override void ConfigureInteraction()
            {
                base.ConfigureInteraction();
                TimedStage stage = new TimedStage(GetInteractionName(), kDealLength, false, true, true);
                Stages = new List<Stage>(new Stage[] { stage });
                ActiveStage = stage;
            }

            /// <summary>
            /// Commodity updates are ended with DoLoop's result either way. When DoLoop reports
            /// failure the method returns before rolling, so no deal is recorded, no pay is given
            /// and no notification is shown.
            /// </summary>
            protected override bool InRabbitHole()
            {
                StartStages();
                BeginCommodityUpdates();
                bool succeeded = DoLoop(ExitReason.Default);
                EndCommodityUpdates(succeeded);
                if (!succeeded)
                {
                    return false;
                }
                // The failure roll comes first, and the good-deal roll is made only when the deal
                // did not fail. With the defaults of 30 and 30 that gives 30% fail, 0.7 × 0.3 =
                // 21% good and 0.7 × 0.7 = 49% medium.
                Result result = RandomUtil.RandomChance(kChanceOfFailure) ? Result.kFail : (RandomUtil.RandomChance(kChanceOfGoodDeal) ? Result.kGood : Result.kMedium);
                ExistingAdvertisingDeal deal = new ExistingAdvertisingDeal();
                deal.time = SimClock.CurrentTime();
                deal.wasSuccess = result != Result.kFail;
                // The deal is keyed by the sim, so a new deal replaces any earlier entry for it.
                // Failed deals are stored too, with wasSuccess false.
                sCurrentAdDeals[Actor] = deal;
                // A good deal pays kGoodDealPay (5000 by default), a medium one kMediumDealPay
                // (1000), and a failed one 0. The pay > 0 check keeps a failure, or a tunable set
                // to zero, from touching funds.
                int pay = result == Result.kGood ? kGoodDealPay : (result == Result.kMedium ? kMediumDealPay : 0);
                if (pay > 0)
                {
                    Actor.ModifyFunds(pay);
                }
                // The text key is "Result" plus the enum name, for example "ResultkGood", and the
                // sim and the pay are the substitution parameters. A failed deal still shows its
                // message, with pay 0.
                Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "Result" + result, Actor, pay), StyledNotification.NotificationStyle.kSimTalking, ObjectGuid.InvalidObjectGuid, Actor.ObjectId);
                return true;
            }
        }

        #region IMetaObject and map tags
        /// <summary>
        /// Returns the mMetaAds field itself, so callers read and change the same list the rabbit
        /// hole holds.
        /// </summary>
        public ArrayList MetaAds
        {
            get { return mMetaAds; }
        }

        public int NumRecentVenueCounts
        {
            get { return 0; }
        }

        /// <summary>
        /// False when no commodity interaction map is set. Otherwise the map decides whether kind c
        /// is satisfied here.
        /// </summary>
        public bool SatisfiesCommodity(CommodityKind c)
        {
            return mCurrentCommodityInteractionMap != null && mCurrentCommodityInteractionMap.SatisfiesCommodity(c);
        }

        // The daily random roll keeps sims from all picking the same rabbit hole on the same day.
        public float HowMuchItWantsSimToCome(Sim sim, float hours24)
        {
            // Gives 0 for a sim already inside or already heading here, so autonomy does not send
            // it again. Every other sim gets the day's random value.
            return IsActorHereOrComingHere(sim) ? 0f : mRandomChanceThatChangesOnceADay;
        }

        /// <summary>
        /// Virtual: a rabbit hole reports no venue type unless a subclass overrides this.
        /// </summary>
        public virtual MetaAutonomyVenueType GetMetaAutonomyVenueType()
        {
            return MetaAutonomyVenueType.None;
        }

        public void UpdateVenueCount()
        {
        }

        /// <summary>
        /// Identifies the rabbit hole by mGuid, for example "RabbitHole " followed by the guid's
        /// text.
        /// </summary>
        public string MetaObjectString()
        {
            return "RabbitHole " + mGuid;
        }

        public Autonomy.Autonomy.VenueCount GetVenueCount(int i)
        {
            return null;
        }

        /// <summary>
        /// A sim counts as here when it is in ActorsUsingMe, or when its current interaction
        /// targets this rabbit hole. An interaction still waiting in the queue does not count.
        /// </summary>
        public bool IsActorHereOrComingHere(Sim sim)
        {
            if (ActorsUsingMe.Contains(sim))
            {
                return true;
            }
            InteractionInstance current = sim.CurrentInteraction;
            return current != null && current.Target == this;
        }

        public HotSpotStatus GetHotSpotStatus()
        {
            return HotSpotStatus.None;
        }

        public MapTag CreateMapTag(Sim simOwner)
        {
            // A map tag is made only when RabbitHoleTuning.kHasMaptag is set. Otherwise callers
            // get null.
            return RabbitHoleTuning.kHasMaptag ? new RabbitHoleMapTag(this, simOwner) : null;
        }
        #endregion

        /// <summary>
        /// Filter given to RouteRandomNPCSimsHere. It returns true for a sim that may be sent to
        /// the given rabbit hole.
        /// </summary>
        public delegate bool RouteRandomNPCSimsHereTest(Sim sim, RabbitHole rabbitHole);

        public virtual ActiveTopic GetActiveTopic()
        {
            return null;
        }

        /// <summary>
        /// Draws sims at random, without repeats, from the current actors. It skips selectable sims
        /// and those the test rejects, and queues each accepted interaction only if its Test
        /// passes. It returns how many were queued, which can be fewer than count. For example,
        /// count 3 with 10 actors of whom only 2 pass ends after all 10 draws and returns 2.
        /// </summary>
        public int RouteRandomNPCSimsHere(int count, bool enterRabbitHole, RouteRandomNPCSimsHereTest test)
        {
            // Works on a copy, so removing drawn sims leaves LotManager.Actors untouched.
            List<Sim> candidates = new List<Sim>(LotManager.Actors);
            // EnterAndExitRabbitHole takes the sim inside and straight back out;
            // GoToRabbitHoleEntrance only routes it to the entrance.
            InteractionDefinition definition = enterRabbitHole ? EnterAndExitRabbitHole.Singleton : GoToRabbitHoleEntrance.Singleton;
            int routed = 0;
            // The cap of 50 counts every draw, rejected ones included. So with a large population
            // and a strict test, fewer than count sims may be routed even though candidates
            // remain.
            for (int tries = 0; routed < count && tries < 50 && candidates.Count > 0; tries++)
            {
                Sim sim = RandomUtil.GetRandomObjectFromList(candidates);
                // Removing the drawn sim keeps the same sim from being queued twice in one call.
                candidates.Remove(sim);
                if (!sim.IsSelectable && test(sim, this))
                {
                    InteractionInstance instance = definition.CreateInstance(this, sim, new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior), true, true);
                    // A failed Test drops the instance: it is neither queued nor counted.
                    if (instance.Test())
                    {
                        sim.InteractionQueue.Add(instance);
                        routed++;
                    }
                }
            }
            return routed;
        }

        /// <summary>
        /// Base for rabbit-hole interactions whose actor is a plain Sim and which show a modal
        /// dialog while the sim is inside.
        /// </summary>
        public abstract class ModalDialogRabbitHoleInteraction<TRabbitHole> : RabbitHoleInteraction<Sim, TRabbitHole> where TRabbitHole : RabbitHole
        {
            // While the dialog is up the sim is out of sight inside, so the camera stops following it.
            protected void TryDisablingCameraFollow(Sim actor)
            {
                // Only stops following when a camera follow exists and it is following this actor,
                // so a camera tracking some other sim is left alone.
                if (Camera.sCameraFollow != null && Camera.sCameraFollow.IsSimBeingFollowed(actor))
                {
                    CameraController.DisableObjectFollow();
                }
            }
        }

        /// <summary>
        /// Base for visits a sim chose on its own. The time inside comes from kMinutesInside, and
        /// the interaction succeeds only if DoLoop does.
        /// </summary>
        public abstract class MetaRabbitHoleInteraction<TActor, TRabbitHole> : RabbitHoleInteraction<TActor, TRabbitHole> where TActor : Sim where TRabbitHole : RabbitHole
        {
            /// <summary>
            /// As a static field of a generic class, each constructed TActor/TRabbitHole
            /// combination has its own copy of this value.
            /// </summary>
            [Tunable, TunableComment("Sim minutes a sim spends inside a venue it chose autonomously.")]
            public static float kMinutesInside = 90f;

            public override void ConfigureInteraction()
            {
                base.ConfigureInteraction();
                TimedStage stage = new TimedStage(GetInteractionName(), kMinutesInside, false, true, true);
                Stages = new List<Stage>(new Stage[] { stage });
                ActiveStage = stage;
            }

            protected override bool InRabbitHole()
            {
                StartStages();
                BeginCommodityUpdates();
                bool succeeded = DoLoop(ExitReason.Default);
                EndCommodityUpdates(succeeded);
                // Returning DoLoop's result lets a cancelled or interrupted visit count as a
                // failure.
                return succeeded;
            }
        }

        /// <summary>
        /// A class is one timed stage of kClassLength sim minutes. It succeeds only if the sim
        /// stays through DoLoop.
        /// </summary>
        public class AttendClassInRabbitHole : RabbitHoleInteraction<Sim, RabbitHole>
        {
            [Tunable, TunableComment("Sim minutes a class lasts.")]
            public static float kClassLength = 120f;

            public static readonly InteractionDefinition Singleton = new Definition();

            public override void ConfigureInteraction()
            {
                base.ConfigureInteraction();
                TimedStage stage = new TimedStage(GetInteractionName(), kClassLength, false, true, true);
                Stages = new List<Stage>(new Stage[] { stage });
                ActiveStage = stage;
            }

            protected override bool InRabbitHole()
            {
                StartStages();
                BeginCommodityUpdates();
                bool succeeded = DoLoop(ExitReason.Default);
                EndCommodityUpdates(succeeded);
                return succeeded;
            }

            private sealed class Definition : InteractionDefinition<Sim, RabbitHole, AttendClassInRabbitHole>
            {
                protected override string GetInteractionName(Sim actor, RabbitHole target, InteractionObjectPair iop)
                {
                    return LocalizeInteractionName(actor.IsFemale, "AttendClassInRabbitHole");
                }

                protected override bool Test(Sim a, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Offered only when the player directs it, never autonomously, and only to
                    // teens and older.
                    return !isAutonomous && a.SimDescription.TeenOrAbove;
                }
            }
        }

        /// <summary>
        /// Starts the ambient sounds on the target's RabbitHoleProxy rather than on the target
        /// itself, passing the actor along.
        /// </summary>
        private sealed class DEBUGStartRabbitHoleSound : ImmediateInteraction<Sim, RabbitHole>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                Target.RabbitHoleProxy.StartAmbientSounds(Actor, Target);
                return true;
            }

            [DoesntRequireTuning]
            private sealed class Definition : ImmediateInteractionDefinition<Sim, RabbitHole, DEBUGStartRabbitHoleSound>
            {
                protected override string GetInteractionName(Sim a, RabbitHole target, InteractionObjectPair interaction)
                {
                    return "DEBUG Start Rabbit Hole Sound";
                }

                protected override bool Test(Sim a, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Offered only when the target has at least one ambient sound.
                    return target.AmbientSounds.Count > 0;
                }
            }
        }

        private sealed class DEBUGStopRabbitHoleSound : ImmediateInteraction<Sim, RabbitHole>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                // Stops the ambient sounds on the target's RabbitHoleProxy.
                Target.RabbitHoleProxy.StopAmbientSounds(Target);
                return true;
            }

            [DoesntRequireTuning]
            private sealed class Definition : ImmediateInteractionDefinition<Sim, RabbitHole, DEBUGStopRabbitHoleSound>
            {
                protected override string GetInteractionName(Sim a, RabbitHole target, InteractionObjectPair interaction)
                {
                    return "DEBUG Stop Rabbit Hole Sound";
                }

                protected override bool Test(Sim a, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return target.AmbientSounds.Count > 0;
                }
            }
        }

        // Opens every door on the first use and closes them again on the next.
        private sealed class DEBUG_AnimateDoors : ImmediateInteraction<Sim, RabbitHole>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                RabbitHole rabbitHole = Target.RabbitHoleProxy;
                // The open/closed flag is kept on the proxy, so every use of this interaction
                // against the same proxy flips one shared state.
                rabbitHole.mDebugDoorsOpen = !rabbitHole.mDebugDoorsOpen;
                // Each index of mDoorOpenCounts stands for a door, and every door is animated in
                // the direction the flag now points.
                for (int i = 0; i < rabbitHole.mDoorOpenCounts.Length; i++)
                {
                    if (rabbitHole.mDebugDoorsOpen)
                    {
                        rabbitHole.AnimateDoorOpen(i);
                    }
                    else
                    {
                        rabbitHole.AnimateDoorClose(i);
                    }
                }
                return true;
            }

            [DoesntRequireTuning]
            private sealed class Definition : ImmediateInteractionDefinition<Sim, RabbitHole, DEBUG_AnimateDoors>
            {
                protected override string GetInteractionName(Sim a, RabbitHole target, InteractionObjectPair interaction)
                {
                    return "DEBUG Animate Doors";
                }

                protected override bool Test(Sim a, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Toggle state for DEBUG_AnimateDoors. It starts false, so the first use opens the doors.
        /// </summary>
        private bool mDebugDoorsOpen;

        /// <summary>
        /// RouteRandomNPCSimsHere queues this one when it is asked to put NPCs inside.
        /// </summary>
        public class EnterAndExitRabbitHole : RabbitHoleInteraction<Sim, RabbitHole>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool InRabbitHole()
            {
                // Getting in is all this does: the sim comes straight back out.
                return true;
            }

            private sealed class Definition : InteractionDefinition<Sim, RabbitHole, EnterAndExitRabbitHole>
            {
                protected override string GetInteractionName(Sim actor, RabbitHole target, InteractionObjectPair iop)
                {
                    return LocalizeInteractionName(actor.IsFemale, "EnterAndExitRabbitHole");
                }

                protected override bool Test(Sim a, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }

        public class WaitOutsideRabbitHole : Interaction<Sim, RabbitHole>
        {
            /// <summary>
            /// The single shared definition is exposed as MySingleton rather than Singleton.
            /// </summary>
            public static readonly InteractionDefinition MySingleton = new Definition();

            protected override bool Run()
            {
                // If the sim is inside, it is taken out and routed away. If it is not inside, the
                // interaction does nothing and still succeeds.
                if (Actor.Posture is InRabbitHolePosture)
                {
                    Target.ExitRabbitHoleAndRouteAway(Actor);
                }
                return true;
            }

            private sealed class Definition : InteractionDefinition<Sim, RabbitHole, WaitOutsideRabbitHole>
            {
                protected override string GetInteractionName(Sim actor, RabbitHole target, InteractionObjectPair iop)
                {
                    return LocalizeInteractionName(actor.IsFemale, "WaitOutsideRabbitHole");
                }

                protected override bool Test(Sim a, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }

        public class GoToRabbitHoleEntrance : Interaction<Sim, RabbitHole>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                // Walks the sim to the first enter slot without going in. The interaction's result
                // is whatever RouteOutside returns.
                return Target.RouteOutside(Actor, null, Target.FirstRouteEnterSlot, false, true, false, true);
            }

            private sealed class Definition : InteractionDefinition<Sim, RabbitHole, GoToRabbitHoleEntrance>
            {
                protected override string GetInteractionName(Sim actor, RabbitHole target, InteractionObjectPair iop)
                {
                    return LocalizeInteractionName(actor.IsFemale, "GoToRabbitHoleEntrance");
                }

                protected override bool Test(Sim a, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }

        public class VisitRabbitHoleWith : VisitRabbitHoleBase<VisitRabbitHoleWith>
        {
            /// <summary>
            /// Carries the companion alongside the visit's name, tuning and buff origin that it
            /// passes to the base definition.
            /// </summary>
            public sealed class Definition : BaseDefinition
            {
                public Sim Companion;

                public Definition()
                {
                }

                public Definition(Sim companion, string interactionName, VisitRabbitHoleTuningClass visitTuning, Origin visitBuffOrigin)
                    : base(interactionName, visitTuning, visitBuffOrigin)
                {
                    Companion = companion;
                }
            }

            /// <summary>
            /// Adds the companion as a follower before routing. This is skipped when no companion
            /// is set or when the companion is the actor itself, so a sim never follows itself.
            /// </summary>
            protected override bool BeforeRouting(Sim actor)
            {
                Definition definition = InteractionDefinition as Definition;
                if (definition != null && definition.Companion != null && definition.Companion != actor)
                {
                    AddFollower(definition.Companion);
                }
                return base.BeforeRouting(actor);
            }
        }

        public class VisitRabbitHoleWithPet : VisitRabbitHoleBase<VisitRabbitHoleWithPet>
        {
            /// <summary>
            /// Carries the pet species to look for, the one sim allowed to run this visit, and the
            /// opportunity that supplied the interaction's name.
            /// </summary>
            public sealed class Definition : BaseDefinition
            {
                public CASAGSAvailabilityFlags PetSpecies;
                public Sim Actor;
                public Opportunity Opportunity;

                public Definition()
                {
                }

                /// <summary>
                /// The name comes from the opportunity's TargetInteractionName, so opportunity must
                /// not be null. Each definition gets its own new VisitRabbitHoleTuningClass, and
                /// the visit buff origin is FromVisitingLocation.
                /// </summary>
                public Definition(CASAGSAvailabilityFlags petSpecies, Sim actor, Opportunity opportunity, float visitLength)
                    : base(opportunity.TargetInteractionName, new VisitRabbitHoleTuningClass(), Origin.FromVisitingLocation, visitLength)
                {
                    PetSpecies = petSpecies;
                    Actor = actor;
                    Opportunity = opportunity;
                }

                protected override bool Test(Sim a, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Offered only to the sim stored in Actor, only when the player directs it,
                    // and only while a matching pet is on the same lot.
                    return a == Actor && !isAutonomous && FindPet(a, PetSpecies) != null;
                }
            }

            /// <summary>
            /// Returns the first pet in the actor's household whose species matches and which is on
            /// the actor's current lot. It returns null when the actor has no household or no pet
            /// qualifies.
            /// </summary>
            public static Sim FindPet(Sim actor, CASAGSAvailabilityFlags species)
            {
                if (actor.Household == null)
                {
                    return null;
                }
                foreach (Sim pet in actor.Household.Pets)
                {
                    // The pet's species is turned into availability flags and ANDed with species,
                    // so species may hold several flags and any overlap is a match.
                    if ((CASUtils.CASAGSAvailabilityFlagsFromCASAgeGenderFlags(pet.SimDescription.Species) & species) != CASAGSAvailabilityFlags.None && pet.LotCurrent == actor.LotCurrent)
                    {
                        return pet;
                    }
                }
                return null;
            }

            /// <summary>
            /// The pet is looked up again at routing time, because it may have left the lot after
            /// Test passed. Without a pet the visit fails here and nothing is routed.
            /// </summary>
            protected override bool BeforeRouting(Sim actor)
            {
                Definition definition = InteractionDefinition as Definition;
                Sim pet = definition != null ? FindPet(actor, definition.PetSpecies) : null;
                if (pet == null)
                {
                    return false;
                }
                AddFollower(pet);
                return base.BeforeRouting(actor);
            }
        }

        public class ArrestSimInRabbitHole : RabbitHoleInteraction<Sim, RabbitHole>
        {
            /// <summary>
            /// Holds the arrest situation, and chooses between arresting (IsArrest true) and
            /// booking (false). The choice also sets which name is localized.
            /// </summary>
            public sealed class Definition : InteractionDefinition<Sim, RabbitHole, ArrestSimInRabbitHole>
            {
                public SimArrestSituation Situation;
                public bool IsArrest;

                public Definition()
                {
                }

                public Definition(SimArrestSituation situation, bool isArrest)
                {
                    Situation = situation;
                    IsArrest = isArrest;
                }

                protected override string GetInteractionName(Sim actor, RabbitHole target, InteractionObjectPair iop)
                {
                    return LocalizeInteractionName(actor.IsFemale, IsArrest ? "ArrestSimInRabbitHole" : "BookSimInRabbitHole");
                }

                protected override bool Test(Sim a, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Only the cop of a set situation may run this. A definition without a
                    // situation is never offered.
                    return Situation != null && a == Situation.Cop;
                }
            }

            /// <summary>
            /// Booking succeeds at once once the situation exists. Arresting also needs the culprit
            /// to be inside this rabbit hole, and otherwise fails.
            /// </summary>
            protected override bool InRabbitHole()
            {
                Definition definition = InteractionDefinition as Definition;
                if (definition == null || definition.Situation == null)
                {
                    return false;
                }
                Sim culprit = definition.Situation.SimToArrest;
                if (definition.IsArrest)
                {
                    // The culprit's business inside ends: it comes out with the cop.
                    if (culprit == null || !Target.ActorsUsingMe.Contains(culprit))
                    {
                        return false;
                    }
                    // Cancelling everything in the culprit's queue ends its interaction inside
                    // this rabbit hole.
                    culprit.InteractionQueue.CancelAllInteractions();
                }
                return true;
            }
        }
    }
}

namespace Sims3.Gameplay.Abstracts
{
    public abstract partial class RabbitHole
    {
        public abstract partial class RabbitHoleTextAdventureBase<TActor, TRabbitHole>
        {
            public partial class RabbitHoleTextAdventureStage
            {
                /// <summary>
                /// Makes OnStageFinished run only once per Start, even though IsComplete is asked
                /// many times.
                /// </summary>
                private bool mFinished;

                /// <summary>
                /// The stage is named after its parent interaction. nextStateIndex is the default
                /// follow-on stage, and subclasses may replace it in OnStageFinished.
                /// </summary>
                protected RabbitHoleTextAdventureStage(InteractionInstance parent, Sim actor, float duration, int nextStateIndex)
                    : base(parent.GetInteractionName(), duration, false, true, true)
                {
                    mParentInteraction = parent;
                    mActor = actor;
                    mNextStateIndex = nextStateIndex;
                }

                public override void Start()
                {
                    base.Start();
                    // Cleared on every Start, so a stage that is started again fires its finish
                    // hook again.
                    mFinished = false;
                    OnStageStarted();
                }

                public override bool IsComplete(InteractionInstance instance)
                {
                    // Completion itself is decided by the base timed stage. The hook runs on the
                    // first poll that reports it complete.
                    bool complete = base.IsComplete(instance);
                    if (complete && !mFinished)
                    {
                        mFinished = true;
                        OnStageFinished();
                    }
                    return complete;
                }

                protected virtual void OnStageStarted()
                {
                }

                protected virtual void OnStageFinished()
                {
                }
            }

            public class RabbitHoleTextAdventureTnsStage : RabbitHoleTextAdventureStage
            {
                /// <summary>
                /// Starts as None so that a stage built from a text key falls through to the text
                /// branch in OnStageFinished.
                /// </summary>
                private TNSNames mTns = TNSNames.None;
                private string mText;

                public RabbitHoleTextAdventureTnsStage(InteractionInstance parent, Sim actor, float duration, int nextStateIndex, TNSNames tns)
                    : base(parent, actor, duration, nextStateIndex)
                {
                    mTns = tns;
                }

                public RabbitHoleTextAdventureTnsStage(InteractionInstance parent, Sim actor, float duration, int nextStateIndex, string textKey)
                    : base(parent, actor, duration, nextStateIndex)
                {
                    mText = textKey;
                }

                /// <summary>
                /// A TNS name takes precedence. Text is shown only when no TNS name is set and the
                /// key is not empty, and a stage with neither shows nothing.
                /// </summary>
                protected override void OnStageFinished()
                {
                    if (mTns != TNSNames.None)
                    {
                        mActor.ShowTNSIfSelectable(mTns);
                    }
                    else if (!string.IsNullOrEmpty(mText))
                    {
                        mActor.ShowTNSIfSelectable(Localization.LocalizeString(mActor.IsFemale, mText, mActor), StyledNotification.NotificationStyle.kSimTalking, ObjectGuid.InvalidObjectGuid, mActor.ObjectId);
                    }
                }
            }

            public class RabbitHoleTextAdventureChoiceStage : RabbitHoleTextAdventureStage
            {
                private string mQuestionKey;
                private string mChoice1Key;
                private int mChoice1Next;
                private string mChoice2Key;
                private int mChoice2Next;

                /// <summary>
                /// choice1Next is passed to the base as the default next stage. OnStageFinished
                /// then replaces it with the chosen branch.
                /// </summary>
                public RabbitHoleTextAdventureChoiceStage(InteractionInstance parent, Sim actor, float duration, string questionKey, string choice1Key, int choice1Next, string choice2Key, int choice2Next)
                    : base(parent, actor, duration, choice1Next)
                {
                    mQuestionKey = questionKey;
                    mChoice1Key = choice1Key;
                    mChoice1Next = choice1Next;
                    mChoice2Key = choice2Key;
                    mChoice2Next = choice2Next;
                }

                protected override void OnStageFinished()
                {
                    // A sim the player does not control picks either answer at random.
                    bool first = mActor.IsSelectable
                        ? TwoButtonDialog.Show(Localization.LocalizeString(mActor.IsFemale, mQuestionKey, mActor), Localization.LocalizeString(mActor.IsFemale, mChoice1Key), Localization.LocalizeString(mActor.IsFemale, mChoice2Key))
                        : RandomUtil.CoinFlip();
                    // The first button leads to mChoice1Next and the second to mChoice2Next.
                    mNextStateIndex = first ? mChoice1Next : mChoice2Next;
                }
            }

            public class RabbitHoleTextAdventureSkillTestStage : RabbitHoleTextAdventureStage
            {
                private SkillNames mSkill;
                private int mMinChance;
                private int mMaxChance;
                private float mMasteryPercent;
                private int mPassNext;

                /// <summary>
                /// minChance and maxChance are percentages. masteryPercent is the share of the
                /// skill's maximum level at which the maximum chance is reached. passNext is where
                /// a passed test leads.
                /// </summary>
                public RabbitHoleTextAdventureSkillTestStage(InteractionInstance parent, Sim actor, float duration, SkillNames skill, int minChance, float masteryPercent, int maxChance, int passNext)
                    : base(parent, actor, duration, passNext)
                {
                    mSkill = skill;
                    mMinChance = minChance;
                    mMaxChance = maxChance;
                    mMasteryPercent = masteryPercent;
                    mPassNext = passNext;
                }

                protected override void OnStageFinished()
                {
                    // The chance climbs from the minimum to the maximum as the skill level reaches
                    // the mastery percentage of its maximum level.
                    Skill skill = mActor.SkillManager.GetElement(mSkill);
                    // A sim without the skill, or a skill whose maximum level is 0, counts as 0%,
                    // which gives exactly mMinChance.
                    float percent = skill != null && skill.MaxSkillLevel > 0 ? 100f * skill.SkillLevel / skill.MaxSkillLevel : 0f;
                    // A mastery percent of 0 or less means full progress, so the maximum chance
                    // always applies.
                    float progress = mMasteryPercent > 0f ? Math.Min(1f, percent / mMasteryPercent) : 1f;
                    // Example: min 20, max 80, mastery 50 and skill level 3 of 10 give percent 30
                    // and progress 0.6, so the chance is 20 + 60 × 0.6 = 56.
                    float chance = mMinChance + (mMaxChance - mMinChance) * progress;
                    // A failed roll sets the next stage index to -1 instead of a stage.
                    mNextStateIndex = RandomUtil.RandomChance(chance) ? mPassNext : -1;
                }
            }

            public class RabbitHoleTextAdventureRewardStage : RabbitHoleTextAdventureStage
            {
                private ArrayList mRewards;
                private Origin mOrigin;

                public RabbitHoleTextAdventureRewardStage(InteractionInstance parent, Sim actor, float duration, int nextStateIndex, ArrayList rewards, Origin origin)
                    : base(parent, actor, duration, nextStateIndex)
                {
                    mRewards = rewards;
                    mOrigin = origin;
                }

                protected override void OnStageFinished()
                {
                    // A null or empty reward list gives nothing. The next stage index is left as
                    // built either way.
                    if (mRewards != null && mRewards.Count > 0)
                    {
                        RewardsManager.GiveRewards(mRewards, mActor, mOrigin);
                    }
                }
            }

            public class RTHARelationshipWithRandomSimOfOccultStage : RabbitHoleTextAdventureStage
            {
                private OccultTypes mOccultTypes;
                private float mLikingChange;
                private string mTextKey;

                public RTHARelationshipWithRandomSimOfOccultStage(InteractionInstance parent, Sim actor, float duration, int nextStateIndex, OccultTypes occultTypes, float likingChange, string textKey)
                    : base(parent, actor, duration, nextStateIndex)
                {
                    mOccultTypes = occultTypes;
                    mLikingChange = likingChange;
                    mTextKey = textKey;
                }

                /// <summary>
                /// Picks at random one other sim among the current actors that has any of
                /// mOccultTypes. It shifts the actor's liking toward that sim by mLikingChange and
                /// shows mTextKey with both sims as parameters. When no such sim exists, nothing
                /// changes and no message appears.
                /// </summary>
                protected override void OnStageFinished()
                {
                    List<SimDescription> candidates = new List<SimDescription>();
                    foreach (Sim sim in LotManager.Actors)
                    {
                        SimDescription desc = sim.SimDescription;
                        if (sim != mActor && desc.OccultManager != null && (desc.OccultManager.CurrentOccultTypes & mOccultTypes) != OccultTypes.None)
                        {
                            candidates.Add(desc);
                        }
                    }
                    if (candidates.Count == 0)
                    {
                        return;
                    }
                    SimDescription other = RandomUtil.GetRandomObjectFromList(candidates);
                    Relationship relationship = Relationship.Get(mActor.SimDescription, other, true);
                    relationship.LTR.UpdateLiking(mLikingChange);
                    mActor.ShowTNSIfSelectable(Localization.LocalizeString(mActor.IsFemale, mTextKey, mActor, other), StyledNotification.NotificationStyle.kSimTalking, ObjectGuid.InvalidObjectGuid, mActor.ObjectId);
                }
            }

            public class RHTARandomNextStage : RabbitHoleTextAdventureStage
            {
                private List<int> mNextStates;
                private List<float> mWeights;

                public RHTARandomNextStage(InteractionInstance parent, Sim actor, float duration, int nextStateIndex, List<int> nextStates, List<float> weights)
                    : base(parent, actor, duration, nextStateIndex)
                {
                    mNextStates = nextStates;
                    mWeights = weights;
                }

                /// <summary>
                /// Weighted pick among mNextStates. A state with no matching entry in mWeights
                /// weighs 1. Example: states [4, 7, 9] with weights [2, 1] give a total of 4; a
                /// pick of 2.5 leaves 0.5 after the first state, then -0.5 after the second, so
                /// state 7 follows.
                /// </summary>
                protected override void OnStageFinished()
                {
                    // With no candidate states, the default next stage from the constructor stays
                    // in place.
                    if (mNextStates == null || mNextStates.Count == 0)
                    {
                        return;
                    }
                    float total = 0f;
                    for (int i = 0; i < mNextStates.Count; i++)
                    {
                        total += i < mWeights.Count ? mWeights[i] : 1f;
                    }
                    float pick = RandomUtil.GetFloat(total);
                    for (int i = 0; i < mNextStates.Count; i++)
                    {
                        pick -= i < mWeights.Count ? mWeights[i] : 1f;
                        if (pick <= 0f)
                        {
                            mNextStateIndex = mNextStates[i];
                            return;
                        }
                    }
                    // Covers a pick that floating-point rounding leaves just above zero after
                    // every weight is subtracted, by falling back to the last state.
                    mNextStateIndex = mNextStates[mNextStates.Count - 1];
                }
            }
        }
    }
}
