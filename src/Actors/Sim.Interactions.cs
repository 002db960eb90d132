/*
 * Defines the nested interaction classes of the partial Sim type that a sim runs on itself, on
 * another sim or on an object: panics and reactions, pet and horse behaviours, mounting and
 * riding, watching, small socials, gift giving and errands. Most classes pair a static definition
 * singleton, whose Test decides when the interaction is offered, with a Run that routes, animates,
 * waits and then changes motives, buffs, relationships, funds, outfits or postures. Most waits go
 * through WaitForExitReason, and Run returns its negation, so the interaction's success follows
 * that call; SimInteractionHelper holds the shared reaction, looping-clip, relief and mopping
 * steps. Several interactions hand work on by building another interaction with CreateInstance
 * (target first, actor second) and queuing it with PushAsContinuation or AddNext. Public instance
 * fields let the queuing code set options such as positions, timers, states and chosen objects
 * before Run reads them.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Actors
{
    // The interactions a sim runs on itself or on another sim: reactions, pet and horse
    // behaviours, riding, small socials. Each keeps a Singleton definition.
    public partial class Sim
    {
        // Shared steps of the small interactions below.
        internal static class SimInteractionHelper
        {
            // Played inside a running interaction, so the reaction clip runs right here rather
            // than as a queued reaction that would interrupt it.
            public static bool React(Sim actor, IGameObject target, ReactionTypes reaction, float minutes)
            {
                // Turning is skipped when there is no target or the actor is its own target, as in
                // every self-reaction here that passes null.
                if (target != null && target != actor)
                {
                    actor.RouteTurnToFace(target.Position);
                }
                // The clip prefix comes from species and age: a human child or younger gets "c",
                // any other human "a", and every non-human "p". Example: an adult human with
                // ReactionTypes.Scared plays "a_react_scared_x".
                string prefix = actor.IsHuman ? (actor.SimDescription.ChildOrBelow ? "c" : "a") : "p";
                actor.PlaySoloAnimation(prefix + "_react_" + reaction.ToString().ToLowerInvariant() + "_x");
                // React returns the negation of WaitForExitReason over the given minutes, watching
                // only user cancels, higher-priority interactions and script cancels; callers that
                // ignore the result, such as CaughtSneaking and FairyWerewolfPlayTag, carry on
                // either way.
                return !actor.WaitForExitReason(minutes, ExitReason.UserCanceled | ExitReason.HigherPriorityNext | ExitReason.CanceledByScript);
            }

            /// <summary>
            /// Plays the clip on the interaction's actor with the flag true, then waits the given
            /// minutes on ExitReason.Default; HorseDig, DogDig, HorseGraze, HorseScratchBack,
            /// PetVomit, RobotDance, ProjectHologram and PracticeSchoolCheer build on it, and any
            /// motive change they make comes after it returns.
            /// </summary>
            public static bool PlayLoop(InteractionInstance interaction, string clip, float minutes)
            {
                // The cast uses as and the result is used without a check, so the interaction
                // passed in must have a Sim as its actor.
                Sim actor = interaction.InstanceActor as Sim;
                actor.PlaySoloAnimation(clip, true);
                // Returns the negated wait result, so a caller's success flag is false whenever
                // WaitForExitReason returns true.
                return !actor.WaitForExitReason(minutes, ExitReason.Default);
            }

            // Relieving oneself on the spot: the bladder empties and a puddle is left.
            public static bool Relieve(Sim actor, InteractionInstance interaction)
            {
                // Motives can be null; the check lets the puddle still be placed for a sim that
                // has none.
                if (actor.Motives != null)
                {
                    actor.Motives.SetMax(CommodityKind.Bladder);
                }
                // The puddle lands at the actor's position at this moment, so any wandering the
                // caller wants (CatPee, DogPee) has to finish before Relieve is called.
                PuddleManager.AddPuddle(actor.Position);
                // Returns true unconditionally, so BladderFailure, CatPee, DogPee and HorsePee
                // cannot fail at this step.
                return true;
            }

            /// <summary>
            /// Mopping in place: waits the given minutes on ExitReason.Default and removes the
            /// puddle at the actor's own position; there is no routing here, so the actor must
            /// already stand on the puddle.
            /// </summary>
            public static bool Mop(Sim actor, float minutes)
            {
                bool done = !actor.WaitForExitReason(minutes, ExitReason.Default);
                // The removal runs whatever the wait returned, so an interrupted mop still clears
                // the puddle; only the returned flag differs.
                PuddleManager.RemovePuddle(actor.Position);
                return done;
            }
        }

        /// <summary>
        /// A self-interaction in which the sim runs off a short way and then plays the scared
        /// reaction; React gets no target, so it does not turn to anything first.
        /// </summary>
        public sealed class BeeAttackPanic : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Offered to any sim that is not asleep; the target is not checked.
            /// </summary>
            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, BeeAttackPanic>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return !a.IsSleeping;
                }
            }

            protected override bool Run()
            {
                // The run style is requested only for the length of the wander and released before
                // the reaction, so the request does not stay on the sim after it stops moving.
                Actor.RequestWalkStyle(WalkStyle.Run);
                // Wander gets the range 3 to 6 here, and 2 to 5 in OnFirePanic, CatPee and DogPee;
                // its result is not checked, so the reaction follows even if the wander fails.
                Actor.Wander(3f, 6f);
                Actor.UnrequestWalkStyle(WalkStyle.Run);
                // The two-minute scared reaction decides the result of the whole interaction.
                return SimInteractionHelper.React(Actor, null, ReactionTypes.Scared, 2f);
            }
        }

        /// <summary>
        /// Same shape as BeeAttackPanic: a burning sim moves around in the on-fire walk style and
        /// then freaks out for three minutes.
        /// </summary>
        public sealed class OnFirePanic : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// The test is always true, so unlike BeeAttackPanic a sleeping sim can also be pushed
            /// into it.
            /// </summary>
            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, OnFirePanic>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                // The OnFire style is requested around the wander only and released before the
                // freak-out reaction plays.
                Actor.RequestWalkStyle(WalkStyle.OnFire);
                Actor.Wander(2f, 5f);
                Actor.UnrequestWalkStyle(WalkStyle.OnFire);
                return SimInteractionHelper.React(Actor, null, ReactionTypes.FreakOut, 3f);
            }
        }

        /// <summary>
        /// A human-only freak-out with no movement: a ten-minute React with no target, so the sim
        /// reacts where it stands without turning.
        /// </summary>
        public sealed class LunacyFreakOut : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, LunacyFreakOut>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.IsHuman;
                }
            }

            protected override bool Run()
            {
                return SimInteractionHelper.React(Actor, null, ReactionTypes.FreakOut, 10f);
            }
        }

        /// <summary>
        /// An accident for a human: Relieve resets the bladder and leaves a puddle, the Embarrassed
        /// buff is added with origin FromPeeingSelf, and a three-minute embarrassed reaction
        /// decides the result.
        /// </summary>
        public sealed class BladderFailure : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, BladderFailure>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.IsHuman;
                }
            }

            protected override bool Run()
            {
                // Relieve's result is not used because it is always true; it runs first so the
                // puddle and bladder change happen even if the reaction is then cancelled.
                SimInteractionHelper.Relieve(Actor, this);
                Actor.BuffManager.AddElement(BuffNames.Embarrassed, Origin.FromPeeingSelf);
                return SimInteractionHelper.React(Actor, null, ReactionTypes.Embarrassed, 3f);
            }
        }

        /// <summary>
        /// A sim caught sneaking reacts with embarrassment for two minutes and is then sent home.
        /// </summary>
        public sealed class CaughtSneaking : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, CaughtSneaking>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                // The reaction's result is ignored, so the sim goes home even when the reaction is
                // cut short; the interaction's result is MakeSimGoHome's.
                SimInteractionHelper.React(Actor, null, ReactionTypes.Embarrassed, 2f);
                return MakeSimGoHome(Actor, false);
            }
        }

        /// <summary>
        /// A sim turned away by a bouncer: it gets the KickedOut buff, walks to within three units
        /// of the target object and is then sent home.
        /// </summary>
        public sealed class BouncerKickSimOut : Interaction<Sim, IGameObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, IGameObject, BouncerKickSimOut>
            {
                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                // The buff comes first, so it stays on the sim even when the walk or the trip home
                // fails.
                Actor.BuffManager.AddElement(BuffNames.KickedOut, Origin.FromMeanBouncer);
                // The routing result is ignored; MakeSimGoHome runs whether or not the sim reached
                // the target.
                Actor.RouteToPointRadius(Target.Position, 3f);
                return MakeSimGoHome(Actor, false);
            }
        }

        /// <summary>
        /// A ten-minute angry reaction with no target to turn to; Run does not use the target sim.
        /// </summary>
        public sealed class GiveGiftTantrum : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, GiveGiftTantrum>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                return SimInteractionHelper.React(Actor, null, ReactionTypes.Angry, 10f);
            }
        }

        /// <summary>
        /// The three jealousy interactions differ only in reaction type and length: mild for two
        /// minutes, medium for four and intense for six, each turning the jealous sim to face the
        /// target before reacting.
        /// </summary>
        public sealed class JealousReactionMild : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Offered only toward another sim, which also keeps React from trying to face the
            /// actor itself.
            /// </summary>
            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, JealousReactionMild>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a != target;
                }
            }

            protected override bool Run()
            {
                return SimInteractionHelper.React(Actor, Target, ReactionTypes.JealousMild, 2f);
            }
        }

        /// <summary>
        /// The four-minute middle jealousy reaction, facing the target like the mild one.
        /// </summary>
        public sealed class JealousReactionMedium : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Same self-exclusion as the mild version.
            /// </summary>
            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, JealousReactionMedium>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a != target;
                }
            }

            protected override bool Run()
            {
                return SimInteractionHelper.React(Actor, Target, ReactionTypes.JealousMiddle, 4f);
            }
        }

        /// <summary>
        /// Six minutes, the longest of the three jealousy reactions.
        /// </summary>
        public sealed class JealousReactionIntense : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Same self-exclusion as the other two jealousy definitions.
            /// </summary>
            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, JealousReactionIntense>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a != target;
                }
            }

            protected override bool Run()
            {
                return SimInteractionHelper.React(Actor, Target, ReactionTypes.JealousIntense, 6f);
            }
        }

        /// <summary>
        /// A betrayed sim loses liking for the target and plays a four-minute heartbroken reaction
        /// facing it.
        /// </summary>
        public sealed class BetrayedSimsFutileRomance : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, BetrayedSimsFutileRomance>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a != target;
                }
            }

            protected override bool Run()
            {
                // The false flag goes with the null check below: when no relationship object comes
                // back, no liking is changed and only the reaction plays.
                Relationship r = Actor.GetRelationship(Target, false);
                if (r != null)
                {
                    // A fixed change of -20 passed to UpdateLiking, applied before the reaction so
                    // it holds even if the reaction is cancelled.
                    r.LTR.UpdateLiking(-20f);
                }
                return SimInteractionHelper.React(Actor, Target, ReactionTypes.HeartBroken, 4f);
            }
        }

        /// <summary>
        /// A four-minute freak-out facing an object; not offered to a sleeping sim.
        /// </summary>
        public sealed class FreakOutAtObject : Interaction<Sim, GameObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, GameObject, FreakOutAtObject>
            {
                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return !a.IsSleeping;
                }
            }

            protected override bool Run()
            {
                return SimInteractionHelper.React(Actor, Target, ReactionTypes.FreakOut, 4f);
            }
        }

        /// <summary>
        /// A human mourner turns to the dead sim and cries for ten minutes.
        /// </summary>
        public sealed class DeathReaction : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, DeathReaction>
            {
                /// <summary>
                /// Requires another sim as target and a human actor; pets and self-targets are
                /// excluded.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a != target && a.IsHuman;
                }
            }

            protected override bool Run()
            {
                return SimInteractionHelper.React(Actor, Target, ReactionTypes.Cry, 10f);
            }
        }

        /// <summary>
        /// A human's reaction to a ghost, positive or negative depending on acquaintance and
        /// bravery.
        /// </summary>
        public sealed class GhostReaction : Interaction<Sim, GameObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, GameObject, GhostReaction>
            {
                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.IsHuman && a != target;
                }
            }

            protected override bool Run()
            {
                // The target type is GameObject, so a non-sim target makes the interaction fail at
                // once without any reaction.
                Sim ghost = Target as Sim;
                if (ghost == null)
                {
                    return false;
                }
                // Knowing the ghost at acquaintance level or better, or being brave, is enough for
                // the positive reaction; a brave stranger also reacts positively.
                if (Relationship.AreAcquaintedOrBetter(Actor, ghost) || Actor.IsBrave)
                {
                    Actor.GhostReactionPositive(ghost);
                }
                else
                {
                    Actor.GhostReactionNegative(ghost);
                }
                // Returns true from both branches; the outcome of the reaction calls is not
                // checked.
                return true;
            }
        }

        /// <summary>
        /// A short dislike reaction when a motive fails; the code that queues it sets the balloon
        /// icon and the reaction to play.
        /// </summary>
        public sealed class MotiveFail : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            /// <summary>
            /// Optional balloon icon name; null or empty skips the thought balloon and only the
            /// reaction plays.
            /// </summary>
            public string BalloonIcon;
            public ThumbnailKey IconTumbnailKey;
            /// <summary>
            /// Shrug unless the queuing code chooses another reaction.
            /// </summary>
            public ReactionTypes MotiveFailReaction = ReactionTypes.Shrug;

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, MotiveFail>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                if (!string.IsNullOrEmpty(BalloonIcon))
                {
                    Actor.DisplayIdleThoughtBalloon(BalloonIcon, ThoughtBalloonAxis.kDislike, ThoughtBalloonPriority.High, false);
                }
                // The two-minute reaction runs in place with no target, after any balloon is
                // shown.
                return SimInteractionHelper.React(Actor, null, MotiveFailReaction, 2f);
            }
        }

        /// <summary>
        /// Calls MaxEverything on the motives of the target sim, not the actor; the actor does
        /// nothing else and the interaction always succeeds.
        /// </summary>
        public sealed class FixMood : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, FixMood>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                // Motives can be null, in which case nothing changes but the result is still true.
                if (Target.Motives != null)
                {
                    Target.Motives.MaxEverything();
                }
                return true;
            }
        }

        /// <summary>
        /// Turns a human into a plant sim: the transform clip plays and then the PlantSim occult
        /// type is added.
        /// </summary>
        public sealed class BecomePlantSim : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, BecomePlantSim>
            {
                /// <summary>
                /// A sim that is already a plant sim is not offered it again.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.IsHuman && !a.SimDescription.IsPlantSim;
                }
            }

            protected override bool Run()
            {
                Actor.PlaySoloAnimation("a_plantSim_transform_x", false, ProductVersion.EP9);
                // The occult is added after the clip, and the interaction's result is whatever
                // AddOccultType returns.
                return Actor.OccultManager.AddOccultType(OccultTypes.PlantSim, true, false, false);
            }
        }

        /// <summary>
        /// Removes the actor from the world: it fades out and is destroyed; nothing touches the sim
        /// after Destroy except the return.
        /// </summary>
        public sealed class DestroyMyself : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, DestroyMyself>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                Actor.FadeOut();
                Actor.Destroy();
                return true;
            }
        }

        /// <summary>
        /// Like DestroyMyself, but all hidden flags are set between the fade and the destroy, so
        /// the sim is hidden as well as faded when Destroy runs.
        /// </summary>
        public sealed class DestroyMyselfAndSleep : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, DestroyMyselfAndSleep>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                Actor.FadeOut();
                Actor.SetHiddenFlags(HiddenFlags.Everything);
                Actor.Destroy();
                return true;
            }
        }

        /// <summary>
        /// Base class with no definition of its own; CatPeeStart supplies the singleton and the cat
        /// test. The cat wanders first only when indoors and routing is allowed, then relieves
        /// itself wherever it ends up.
        /// </summary>
        public class CatPee : Interaction<Sim, Sim>
        {
            /// <summary>
            /// Set by the queuing code to keep the cat on the spot; false by default, so an indoor
            /// cat wanders first.
            /// </summary>
            public bool DoNotRoute;

            protected override bool Run()
            {
                // A sim already outside never wanders here, so the puddle goes where it stands.
                if (!DoNotRoute && !Actor.IsOutside)
                {
                    // Wander's result is not checked: the puddle is placed wherever the cat stops,
                    // even if it did not move.
                    Actor.Wander(2f, 5f, true);
                }
                return SimInteractionHelper.Relieve(Actor, this);
            }
        }

        /// <summary>
        /// Same steps as CatPee for dogs; DogPeeStart supplies the definition.
        /// </summary>
        public class DogPee : Interaction<Sim, Sim>
        {
            /// <summary>
            /// Same meaning as CatPee.DoNotRoute: true keeps an indoor dog from wandering first.
            /// </summary>
            public bool DoNotRoute;

            protected override bool Run()
            {
                if (!DoNotRoute && !Actor.IsOutside)
                {
                    Actor.Wander(2f, 5f, true);
                }
                return SimInteractionHelper.Relieve(Actor, this);
            }
        }

        /// <summary>
        /// Concrete cat version: adds the singleton and a test that the sim is a cat; Run comes
        /// from CatPee.
        /// </summary>
        public sealed class CatPeeStart : CatPee
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, CatPeeStart>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.IsCat;
                }
            }
        }

        /// <summary>
        /// Concrete dog version; the test accepts any dog species and Run comes from DogPee.
        /// </summary>
        public sealed class DogPeeStart : DogPee
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, DogPeeStart>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.IsADogSpecies;
                }
            }
        }

        /// <summary>
        /// Horses relieve themselves in place; the test requires the horse to be outside, so no
        /// wander step is needed.
        /// </summary>
        public sealed class HorsePee : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, HorsePee>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.IsHorse && a.IsOutside;
                }
            }

            protected override bool Run()
            {
                return SimInteractionHelper.Relieve(Actor, this);
            }
        }

        /// <summary>
        /// Drops a trash pile where the sim stands, facing the sim's forward direction, on the
        /// sim's level; no definition singleton is declared here.
        /// </summary>
        public class Litter : Interaction<Sim, Sim>
        {
            protected override bool Run()
            {
                // CreateObject's result is cast with as, so anything other than a GameObject
                // counts as failure.
                GameObject trash = GlobalFunctions.CreateObject("TrashPile", Actor.Position, Actor.Level, Actor.ForwardVector) as GameObject;
                return trash != null;
            }
        }

        /// <summary>
        /// A cat grooms itself for a random time and gains 30 hygiene.
        /// </summary>
        public sealed class CatGroomSelf : Interaction<Sim, Sim>
        {
            /// <summary>
            /// The singleton is built with false; other code can build its own definition with
            /// true.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition(false);

            [DoesntRequireTuning]
            public sealed class Definition : InteractionDefinition<Sim, Sim, CatGroomSelf>
            {
                private bool mFromHairball;

                public Definition()
                {
                }

                public Definition(bool fromHairball)
                {
                    mFromHairball = fromHairball;
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Offered only to a cat targeting itself.
                    return a.IsCat && a == target;
                }
            }

            protected override bool Run()
            {
                // The length is drawn between 5 and 15 minutes on each run.
                bool done = !Actor.WaitForExitReason(RandomUtil.GetFloat(5f, 15f), ExitReason.Default);
                if (Actor.Motives != null)
                {
                    // Hygiene rises by 30 after the wait even when the grooming was interrupted;
                    // only the returned flag differs.
                    Actor.Motives.ChangeValue(CommodityKind.Hygiene, 30f);
                }
                return done;
            }
        }

        /// <summary>
        /// A horse outside plays the dig clip in a ten-minute loop on terrain.
        /// </summary>
        public sealed class HorseDig : Interaction<Sim, Terrain>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Terrain, HorseDig>
            {
                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.IsHorse && a.IsOutside;
                }
            }

            protected override bool Run()
            {
                return SimInteractionHelper.PlayLoop(this, "h_dig_x", 10f);
            }
        }

        /// <summary>
        /// Dog version of HorseDig with the dog clip; any dog species outside qualifies.
        /// </summary>
        public sealed class DogDig : Interaction<Sim, Terrain>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Terrain, DogDig>
            {
                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.IsADogSpecies && a.IsOutside;
                }
            }

            protected override bool Run()
            {
                return SimInteractionHelper.PlayLoop(this, "d_dig_x", 10f);
            }
        }

        /// <summary>
        /// A horse outside grazes in a twenty-minute loop and gains 40 hunger.
        /// </summary>
        public sealed class HorseGraze : Interaction<Sim, Terrain>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Terrain, HorseGraze>
            {
                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.IsHorse && a.IsOutside;
                }
            }

            protected override bool Run()
            {
                bool done = SimInteractionHelper.PlayLoop(this, "h_graze_x", 20f);
                if (Actor.Motives != null)
                {
                    // The hunger gain lands after the loop, even when the loop was cut short.
                    Actor.Motives.ChangeValue(CommodityKind.Hunger, 40f);
                }
                return done;
            }
        }

        /// <summary>
        /// A five-minute scratching loop worth 10 hygiene; unlike the other horse terrain
        /// interactions it has no outdoor test.
        /// </summary>
        public sealed class HorseScratchBack : Interaction<Sim, Terrain>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Terrain, HorseScratchBack>
            {
                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.IsHorse;
                }
            }

            protected override bool Run()
            {
                bool done = SimInteractionHelper.PlayLoop(this, "h_scratchBack_x", 5f);
                if (Actor.Motives != null)
                {
                    Actor.Motives.ChangeValue(CommodityKind.Hygiene, 10f);
                }
                return done;
            }
        }

        /// <summary>
        /// A pet vomits: a two-minute clip, a puddle, and a hunger change of -30.
        /// </summary>
        public sealed class PetVomit : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            /// <summary>
            /// Set by the queuing code to place the pile; left Invalid, the pile goes half a unit
            /// in front of the pet.
            /// </summary>
            public Vector3 PilePosition = Vector3.Invalid;

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, PetVomit>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.IsPet;
                }
            }

            protected override bool Run()
            {
                bool done = SimInteractionHelper.PlayLoop(this, "pet_vomit_x", 2f);
                // With no pile position the puddle goes at position plus half the forward vector;
                // for a pet at (2, 0, 3) facing +x that is (2.5, 0, 3). The puddle is placed even
                // when the clip was interrupted.
                PuddleManager.AddPuddle(PilePosition != Vector3.Invalid ? PilePosition : Actor.Position + Actor.ForwardVector * 0.5f);
                if (Actor.Motives != null)
                {
                    // Hunger drops by 30 whatever the loop returned.
                    Actor.Motives.ChangeValue(CommodityKind.Hunger, -30f);
                }
                return done;
            }
        }

        /// <summary>
        /// A human does the robot dance for ten minutes, facing the target when it is someone else,
        /// and gains 20 fun.
        /// </summary>
        public sealed class RobotDance : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, RobotDance>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.IsHuman;
                }
            }

            protected override bool Run()
            {
                // A self-targeted run skips turning and dances in place.
                if (Target != Actor)
                {
                    Actor.RouteTurnToFace(Target.Position);
                }
                bool done = SimInteractionHelper.PlayLoop(this, "a_robotDance_x", 10f);
                if (Actor.Motives != null)
                {
                    Actor.Motives.ChangeValue(CommodityKind.Fun, 20f);
                }
                return done;
            }
        }

        /// <summary>
        /// A bot plays its boot-up clip and loses the ShortOut buff; it always succeeds.
        /// </summary>
        public sealed class BootUp : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, BootUp>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.IsEP11Bot;
                }
            }

            protected override bool Run()
            {
                Actor.PlaySoloAnimation("a_robot_bootUp_x", false, ProductVersion.EP11);
                // The buff is removed only after the clip, so it stays on during the animation.
                Actor.BuffManager.RemoveElement(BuffNames.ShortOut);
                return true;
            }
        }

        /// <summary>
        /// A bot powers down in place: the clip plays and then a sixty-minute wait on
        /// ExitReason.Default decides the result.
        /// </summary>
        public sealed class PowerDown : Interaction<Sim, Sim>
        {
            /// <summary>
            /// The singleton is built with Forced false; other definitions can be built with true.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition(false);

            [DoesntRequireTuning]
            public sealed class Definition : InteractionDefinition<Sim, Sim, PowerDown>
            {
                public bool Forced;

                public Definition()
                {
                }

                public Definition(bool forced)
                {
                    Forced = forced;
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Only a bot targeting itself can power down.
                    return a.IsEP11Bot && a == target;
                }
            }

            protected override bool Run()
            {
                Actor.PlaySoloAnimation("a_robot_powerDown_x", false, ProductVersion.EP11);
                return !Actor.WaitForExitReason(60f, ExitReason.Default);
            }
        }

        /// <summary>
        /// Plays the reanimation clip on the actor and always succeeds; its test is always true.
        /// </summary>
        public sealed class BeReanimatedSolo : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, BeReanimatedSolo>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                Actor.PlaySoloAnimation("a_reanimate_x", false, ProductVersion.EP2);
                return true;
            }
        }

        /// <summary>
        /// A teen or older human strips and runs to within three units of the target, then dresses
        /// again.
        /// </summary>
        public sealed class Streak : Interaction<Sim, IGameObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, IGameObject, Streak>
            {
                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.IsHuman && a.SimDescription.TeenOrAbove;
                }
            }

            protected override bool Run()
            {
                // Walk style and outfit are set before the route and both restored after it, in
                // reverse order, whether or not routing succeeded; the result is the routing
                // outcome.
                Actor.RequestWalkStyle(WalkStyle.StreakerRun);
                Actor.SwitchToOutfitWithoutSpin(OutfitCategories.Naked);
                bool routed = Actor.RouteToPointRadius(Target.Position, 3f);
                Actor.SwitchToPreviousOutfitWithoutSpin();
                Actor.UnrequestWalkStyle(WalkStyle.StreakerRun);
                return routed;
            }
        }

        /// <summary>
        /// A child or older human mops the puddle under it for ten minutes through
        /// SimInteractionHelper.Mop.
        /// </summary>
        public sealed class MopPuddles : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, MopPuddles>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.IsHuman && a.SimDescription.ChildOrAbove;
                }
            }

            protected override bool Run()
            {
                return SimInteractionHelper.Mop(Actor, 10f);
            }
        }

        /// <summary>
        /// The same mop step as MopPuddles for fifteen minutes, limited to teens and older; it too
        /// removes a puddle at the actor's position.
        /// </summary>
        public sealed class MopBurntTiles : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, MopBurntTiles>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.IsHuman && a.SimDescription.TeenOrAbove;
                }
            }

            protected override bool Run()
            {
                return SimInteractionHelper.Mop(Actor, 15f);
            }
        }

        /// <summary>
        /// A child or older human walks to within one unit of an object, waits ten minutes and then
        /// forces it clean.
        /// </summary>
        public sealed class CleanSomething : Interaction<Sim, GameObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, GameObject, CleanSomething>
            {
                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.IsHuman && a.SimDescription.ChildOrAbove && target != null;
                }
            }

            protected override bool Run()
            {
                // If the route fails the object is left as it is.
                if (!Actor.RouteToObjectRadius(Target, 1f))
                {
                    return false;
                }
                bool done = !Actor.WaitForExitReason(10f, ExitReason.Default);
                // ForceClean runs even when the wait was interrupted; Target.Cleanable is used
                // without a null check, so the target must have one.
                Target.Cleanable.ForceClean();
                return done;
            }
        }

        /// <summary>
        /// Puts a human into a career outfit, first clearing the stored career outfits unless told
        /// not to.
        /// </summary>
        public sealed class ChangeIntoAssignedResortWorkerUniform : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            /// <summary>
            /// Index of the career outfit to switch to; 0 unless the queuing code sets it.
            /// </summary>
            public int ChosenIndex;
            /// <summary>
            /// True by default, so career outfits are removed before the switch; the queuing code
            /// can set it false to keep them.
            /// </summary>
            public bool ClearCustomUniform = true;

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, ChangeIntoAssignedResortWorkerUniform>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.IsHuman;
                }
            }

            protected override bool Run()
            {
                if (ClearCustomUniform)
                {
                    Actor.SimDescription.RemoveOutfits(OutfitCategories.Career, true);
                }
                // The result is SwitchToOutfitWithSpin's for the chosen index.
                return Actor.SwitchToOutfitWithSpin(OutfitCategories.Career, ChosenIndex);
            }
        }

        /// <summary>
        /// An immediate debug toggle of the static Shown flag; Run does not use the actor or
        /// target.
        /// </summary>
        public sealed class Debug_AvoidanceField : ImmediateInteraction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            /// <summary>
            /// Shared by every sim because it is static; each run flips it.
            /// </summary>
            public static bool Shown;

            [DoesntRequireTuning]
            private sealed class Definition : ImmediateInteractionDefinition<Sim, Sim, Debug_AvoidanceField>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                Shown = !Shown;
                return true;
            }
        }

        /// <summary>
        /// An immediate debug interaction that kills the target with the OldAge death type.
        /// </summary>
        public sealed class DEBUG_KillSim : ImmediateInteraction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : ImmediateInteractionDefinition<Sim, Sim, DEBUG_KillSim>
            {
                /// <summary>
                /// Offered only when the target reports it can be killed.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return target.CanBeKilled();
                }
            }

            protected override bool Run()
            {
                return Target.Kill(SimDescription.DeathType.OldAge);
            }
        }

        /// <summary>
        /// Sends the sim to its virtual home lot, or to its real home when it has no virtual one.
        /// </summary>
        public sealed class GoToVirtualHome : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, GoToVirtualHome>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // At least one home must be set, which lets Run use the chosen home without a
                    // null check.
                    return a.VirtualLotHome != null || a.LotHome != null;
                }
            }

            protected override bool Run()
            {
                // ?? prefers VirtualLotHome; LotHome is used only when the virtual home is null.
                Lot home = Actor.VirtualLotHome ?? Actor.LotHome;
                // Already being on the lot counts as success without routing; otherwise the result
                // is RouteToLot's.
                return Actor.LotCurrent == home || Actor.RouteToLot(home.LotId);
            }
        }

        /// <summary>
        /// A lot-targeted wrapper that queues GoToVirtualHome for a sim with only a virtual home
        /// that is elsewhere.
        /// </summary>
        public sealed class GoToVirtualHomeMeta : Interaction<Sim, Lot>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Lot, GoToVirtualHomeMeta>
            {
                protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Requires no real home, a virtual home, and the sim not already there, so
                    // GoToVirtualHome will route to the virtual lot.
                    return a.LotHome == null && a.VirtualLotHome != null && a.LotCurrent != a.VirtualLotHome;
                }
            }

            protected override bool Run()
            {
                // The follow-up targets the actor itself and keeps this interaction's priority,
                // autonomy and cancel setting; success means the push worked, not that the sim
                // arrived.
                return Actor.InteractionQueue.PushAsContinuation(GoToVirtualHome.Singleton.CreateInstance(Actor, Actor, GetPriority(), Autonomous, CancellableByPlayer), true);
            }
        }

        /// <summary>
        /// Takes a sim to the lot of the object that gave it its role.
        /// </summary>
        public sealed class GoToLotThatSatisfiesMyRole : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, GoToLotThatSatisfiesMyRole>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Both the assigned role and its role-giving object must exist, so Run can
                    // read them directly.
                    return a.SimDescription.AssignedRole != null && a.SimDescription.AssignedRole.RoleGivingObject != null;
                }
            }

            protected override bool Run()
            {
                IRoleGiver giver = Actor.SimDescription.AssignedRole.RoleGivingObject;
                Lot lot = giver.LotCurrent;
                // A role giver that is on no lot makes the interaction fail.
                if (lot == null)
                {
                    return false;
                }
                // Being on that lot already is success without routing.
                return Actor.LotCurrent == lot || Actor.RouteToLot(lot.LotId);
            }
        }

        /// <summary>
        /// An older sim asks a younger one to behave: it walks over, shows an optional notice,
        /// cancels the younger sim's current interaction and makes it react with embarrassment.
        /// </summary>
        public sealed class AskToBehave : Interaction<Sim, Sim>
        {
            /// <summary>
            /// Typed as Definition rather than InteractionDefinition so callers can reach TnsText;
            /// this singleton leaves TnsText null, so it shows no notice.
            /// </summary>
            public static readonly Definition Singleton = new Definition();

            [DoesntRequireTuning]
            public sealed class Definition : InteractionDefinition<Sim, Sim, AskToBehave>
            {
                /// <summary>
                /// Builds the notice text from the asker and the asked; left null, no notice is
                /// shown.
                /// </summary>
                public VisitSituation.LocalizedStringCallback TnsText;

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // The asker must be teen or older and the target teen or younger, so a teen
                    // can ask another teen.
                    return a != target && a.SimDescription.TeenOrAbove && target.SimDescription.TeenOrBelow;
                }
            }

            protected override bool Run()
            {
                if (!Actor.RouteToDynamicObjectRadius(Target, Actor.GetSocialRadiusWith(Target)))
                {
                    return false;
                }
                Actor.RouteTurnToFace(Target.Position);
                Definition definition = InteractionDefinition as Definition;
                if (definition != null && definition.TnsText != null)
                {
                    Target.ShowTNSIfSelectable(definition.TnsText(Actor, Target), Sims3.UI.StyledNotification.NotificationStyle.kSimTalking, Actor.ObjectId, Target.ObjectId);
                }
                // CanceledByScript is added to the target before it reacts, ending what it was
                // doing.
                Target.AddExitReason(ExitReason.CanceledByScript);
                // React is called with the target as the reacting sim and the asker as what it
                // faces, so it is the target that turns and plays the clip.
                return SimInteractionHelper.React(Target, Actor, ReactionTypes.Embarrassed, 1f);
            }
        }

        /// <summary>
        /// Walks to within two units of an object and adds CanceledByScript to every sim using it,
        /// and to the object itself when it is a sim.
        /// </summary>
        public class AskToStop : Interaction<Sim, GameObject>
        {
            /// <summary>
            /// Named DerivedSingleton and built from the public DerivedDefinition class, which
            /// other classes can extend.
            /// </summary>
            public static readonly InteractionDefinition DerivedSingleton = new DerivedDefinition();

            [DoesntRequireTuning]
            public class DerivedDefinition : InteractionDefinition<Sim, GameObject, AskToStop>
            {
                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a != target;
                }
            }

            protected override bool Run()
            {
                if (!Actor.RouteToObjectRadius(Target, 2f))
                {
                    return false;
                }
                Actor.RouteTurnToFace(Target.Position);
                // Each sim in ActorsUsingMe is cancelled; an object with no users cancels nobody
                // in this loop.
                foreach (Sim user in Target.ActorsUsingMe)
                {
                    user.AddExitReason(ExitReason.CanceledByScript);
                }
                // A sim target is cancelled directly as well as through its users.
                Sim simTarget = Target as Sim;
                if (simTarget != null)
                {
                    simTarget.AddExitReason(ExitReason.CanceledByScript);
                }
                return true;
            }
        }

        // A social asking the target to vouch for the actor's coolness to a sim it likes.
        public class AskToEndorseCoolness : SocialInteractionA
        {
            /// <summary>
            /// Eleven rates rising by 10 from 10 to 100, the last two both 100.
            /// </summary>
            public static float[] SocialiteSuccessRates = new float[] { 10f, 20f, 30f, 40f, 50f, 60f, 70f, 80f, 90f, 100f, 100f };
            /// <summary>
            /// A liking amount of 10 kept for the endorsement.
            /// </summary>
            public static float LTRFromCoolnessEndorsement = 10f;
            /// <summary>
            /// Set by Init; null when the target has no relationship with a suitable sim.
            /// </summary>
            public Sim TheOtherSim;

            // The endorsement goes to the sim the target likes best, other than the actor.
            public void Init()
            {
                // Cleared first so a choice from an earlier run does not survive when no sim
                // qualifies.
                TheOtherSim = null;
                // float.MinValue lets the first eligible relationship win even when its liking is
                // negative.
                float best = float.MinValue;
                foreach (Relationship r in Relationship.Get(Target))
                {
                    Sim other = r.GetOtherSim(Target);
                    // Skips missing sims, the actor itself and destroyed sims, so the endorsement
                    // is never aimed back at the asker.
                    if (other == null || other == Actor || other.HasBeenDestroyed)
                    {
                        continue;
                    }
                    // Strictly greater, so ties keep the earlier relationship; with likings 30, 45
                    // and 45 in that order, the first 45 is chosen.
                    if (r.LTR.Liking > best)
                    {
                        best = r.LTR.Liking;
                        TheOtherSim = other;
                    }
                }
            }
        }

        /// <summary>
        /// Ends a horse being led, whichever of the two sims is doing the leading.
        /// </summary>
        public sealed class BreakLeading : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, BreakLeading>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a != target;
                }
            }

            protected override bool Run()
            {
                // The target is taken as the walker when its posture is LeadingHorsePosture;
                // otherwise the actor is, and if the actor is not leading either, nothing happens
                // and the run still succeeds.
                Sim walker = Target.Posture is LeadingHorsePosture ? Target : Actor;
                LeadingHorsePosture leading = walker.Posture as LeadingHorsePosture;
                if (leading != null)
                {
                    // Passes false as the last argument, where ReleaseHorse passes true.
                    LeadingHorsePosture.ReleaseHorseFromLeadingPosture(walker, leading.Horse, false);
                }
                return true;
            }
        }

        /// <summary>
        /// Lets a led horse go, from either side: the horse can be the actor or the target.
        /// </summary>
        public sealed class ReleaseHorse : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, ReleaseHorse>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Another sim, and one of the two must be a horse.
                    return a != target && (a.IsHorse || target.IsHorse);
                }
            }

            protected override bool Run()
            {
                // When the target is a horse it is the horse and the actor the walker; otherwise
                // the actor is taken as the horse and the target as the walker.
                Sim horse = Target.IsHorse ? Target : Actor;
                Sim walker = horse == Target ? Actor : Target;
                // Only a walker in LeadingHorsePosture releases anything; otherwise the run still
                // succeeds.
                if (walker.Posture is LeadingHorsePosture)
                {
                    LeadingHorsePosture.ReleaseHorseFromLeadingPosture(walker, horse, true);
                }
                return true;
            }
        }

        /// <summary>
        /// Puts a rider on a horse, started by either the rider or the horse.
        /// </summary>
        public sealed class Mount : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, Mount>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Exactly one of the two must be a horse; two horses or two non-horses are
                    // refused.
                    return a != target && (a.IsHorse != target.IsHorse);
                }
            }

            // The horse and the rider each take their half of the riding pair.
            protected override bool Run()
            {
                Sim horse = Actor.IsHorse ? Actor : Target;
                Sim rider = horse == Actor ? Target : Actor;
                // Only a rider that started the interaction walks to within 1.2 units of the
                // horse; when the horse is the actor, no routing happens.
                if (rider == Actor && !Actor.RouteToObjectRadius(horse, 1.2f))
                {
                    return false;
                }
                // One state machine, acquired on the rider with the name Horse, is passed to both
                // postures so the pair share it.
                StateMachineClient smc = StateMachineClient.Acquire(rider, "Horse");
                // The rider's posture is set before the horse's.
                rider.Posture = new RidingPosture(horse, rider, smc);
                horse.Posture = new BeingRiddenPosture(horse, rider, smc);
                return true;
            }
        }

        /// <summary>
        /// Takes the rider off the horse, places it near the horse and can queue a follow-up
        /// interaction for it.
        /// </summary>
        public sealed class Dismount : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            /// <summary>
            /// Follow-up for the rider, pushed as a continuation after dismounting; if it
            /// implements IHasCustomDismountLocation it also picks where the rider lands.
            /// </summary>
            public InteractionInstance NextInteraction;

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, Dismount>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Offered when the actor is riding or being ridden, or the target is riding.
                    return a.IsInRidingPosture || a.IsInBeingRiddenPosture || target.IsInRidingPosture;
                }
            }

            protected override bool Run()
            {
                // The actor is the rider if it is riding; otherwise the target is taken as the
                // rider.
                Sim rider = Actor.IsInRidingPosture ? Actor : Target;
                RidingPosture riding = rider.RidingPosture;
                // Without a riding posture there is no horse, and the rider is popped without
                // being moved.
                Sim horse = riding != null ? riding.Mount : null;
                // The rider's posture is popped before the horse's.
                rider.PopPosture();
                if (horse != null)
                {
                    horse.PopPosture();
                    // The default landing point is one unit behind the horse: a horse at (10, 0,
                    // 10) facing +z puts the rider at (10, 0, 9).
                    Vector3 location = horse.Position - horse.ForwardVector * 1f;
                    IHasCustomDismountLocation custom = NextInteraction as IHasCustomDismountLocation;
                    if (custom != null)
                    {
                        float distanceAway;
                        GameObject footprintToIgnore = null;
                        Vector3 customLocation = custom.GetDismountLocation(rider, horse, out distanceAway, ref footprintToIgnore);
                        // Vector3.Invalid from the custom location keeps the default point;
                        // distanceAway and footprintToIgnore are not used here.
                        if (customLocation != Vector3.Invalid)
                        {
                            location = customLocation;
                        }
                    }
                    rider.SetPosition(location);
                }
                if (NextInteraction != null)
                {
                    // The follow-up goes on the rider's queue whether or not a horse was found.
                    rider.InteractionQueue.PushAsContinuation(NextInteraction, true);
                }
                return true;
            }
        }

        /// <summary>
        /// The horse's side of dismounting: the rider target and the horse actor each leave their
        /// riding postures if they are in them.
        /// </summary>
        public sealed class BeingDismounted : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, BeingDismounted>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                // Each pop is guarded, so a pair already split does nothing and still returns
                // true.
                if (Target.IsInRidingPosture)
                {
                    Target.PopPosture();
                }
                if (Actor.IsInBeingRiddenPosture)
                {
                    Actor.PopPosture();
                }
                return true;
            }
        }

        /// <summary>
        /// A waiting interaction for one sim of a riding pair that runs only while the paired sim
        /// exists; its test is always true.
        /// </summary>
        public class MountedSlaveInteraction : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, MountedSlaveInteraction>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            // The other sim of the riding pair, whose interaction this one follows.
            protected Sim GetSyncTarget()
            {
                // A destroyed target counts as gone, so Run fails rather than looping on it.
                return Target != null && !Target.HasBeenDestroyed ? Target : null;
            }

            // The horse's half of what its rider does: it waits until the rider is done.
            protected override bool Run()
            {
                // With no sync target it returns false at once; otherwise DoLoop runs until an
                // ExitReason.Default reason.
                return GetSyncTarget() != null && DoLoop(ExitReason.Default);
            }
        }

        /// <summary>
        /// The horse throws its rider: both postures are popped, the rider is put 1.5 units behind
        /// the horse and plays a head-pain reaction at it.
        /// </summary>
        public sealed class ThrowRider : Interaction<Sim, Sim>
        {
            /// <summary>
            /// The singleton is built with IsLucky false.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition(false);

            [DoesntRequireTuning]
            public sealed class Definition : InteractionDefinition<Sim, Sim, ThrowRider>
            {
                public bool IsLucky;

                public Definition()
                {
                }

                public Definition(bool isLucky)
                {
                    IsLucky = isLucky;
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a != target;
                }
            }

            protected override bool Run()
            {
                // Target is taken as the horse when it is one; ThrowRiderInteractionProxy queues
                // this with the rider as target and the horse as actor, which resolves to the
                // actor as horse.
                Sim horse = Target.IsHorse ? Target : Actor;
                Sim rider = horse == Target ? Actor : Target;
                // The rider's posture is popped first, then the horse's, each only when present.
                if (rider.IsInRidingPosture)
                {
                    rider.PopPosture();
                }
                if (horse.IsInBeingRiddenPosture)
                {
                    horse.PopPosture();
                }
                // 1.5 units behind the horse, farther than Dismount's 1 unit; a horse at (0, 0, 0)
                // facing +x puts the rider at (-1.5, 0, 0).
                rider.SetPosition(horse.Position - horse.ForwardVector * 1.5f);
                rider.PlayReaction(ReactionTypes.HeadPain, horse, ReactionSpeed.Immediate);
                return true;
            }
        }

        /// <summary>
        /// Run on a horse being ridden; it queues ThrowRider on its own queue with the rider taken
        /// from its posture.
        /// </summary>
        public sealed class ThrowRiderInteractionProxy : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, ThrowRiderInteractionProxy>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.IsInBeingRiddenPosture;
                }
            }

            protected override bool Run()
            {
                BeingRiddenPosture ridden = Actor.BeingRiddenPosture;
                // No posture or no rider makes it fail without queueing anything.
                if (ridden == null || ridden.Rider == null)
                {
                    return false;
                }
                // CreateInstance takes the target first, so the rider is the target and the horse
                // the actor; the throw is non-autonomous and not cancellable by the player.
                return Actor.InteractionQueue.PushAsContinuation(ThrowRider.Singleton.CreateInstance(ridden.Rider, Actor, GetPriority(), false, false), true);
            }
        }

        /// <summary>
        /// A rider lets its horse choose where to go by allowing meta autonomy on it.
        /// </summary>
        public sealed class GiveFreeRein : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, GiveFreeRein>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.IsInRidingPosture;
                }
            }

            protected override bool Run()
            {
                // RidingPosture is read without a check, which the test's IsInRidingPosture
                // requirement backs.
                Sim horse = Actor.RidingPosture.Mount;
                if (horse != null && horse.Autonomy != null)
                {
                    // The flag stays true after the interaction ends; nothing here resets it.
                    horse.Autonomy.AllowedToRunMetaAutonomy = true;
                }
                return true;
            }
        }

        /// <summary>
        /// A mean chase: the actor runs after a human target and scares it on catching up.
        /// </summary>
        public sealed class ChaseMean : Interaction<Sim, Sim>
        {
            /// <summary>
            /// Chance 0.25, so about one roll in four queues a chase for a mean-spirited sim.
            /// </summary>
            public static float kChanceToPushMeanChase = 0.25f;
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, ChaseMean>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Only a human target other than the actor.
                    return a != target && target.IsHuman;
                }
            }

            /// <summary>
            /// Rolls for a mean-spirited actor to chase the target and, on success, adds the chase
            /// to the actor's queue; the result is whether the add worked.
            /// </summary>
            public static bool RollDiceToPushMeanChase(Sim actor, Sim target, bool autonomous)
            {
                // Fails before rolling when either sim is null or the actor lacks MeanSpirited, so
                // only a mean-spirited actor ever rolls.
                if (actor == null || target == null || !actor.HasTrait(TraitNames.MeanSpirited) || !RandomUtil.RandomChance01(kChanceToPushMeanChase))
                {
                    return false;
                }
                // Target first, actor second, inheriting the actor's current priority; the
                // cancellable flag is true.
                return actor.InteractionQueue.Add(Singleton.CreateInstance(target, actor, actor.InheritedPriority(), autonomous, true));
            }

            protected override bool Run()
            {
                // Both walk styles are requested before the chase and released after it, whatever
                // the result.
                Actor.RequestWalkStyle(WalkStyle.MeanChasedRun);
                Target.RequestWalkStyle(WalkStyle.PlayChasedRun);
                // Catching means getting within one unit of the moving target.
                bool caught = Actor.RouteToDynamicObjectRadius(Target, 1f);
                Actor.UnrequestWalkStyle(WalkStyle.MeanChasedRun);
                Target.UnrequestWalkStyle(WalkStyle.PlayChasedRun);
                if (caught)
                {
                    // Only a caught target gets the Scared buff; a failed chase returns false with
                    // no buff.
                    Target.BuffManager.AddElement(BuffNames.Scared, Origin.FromSocialization);
                }
                return caught;
            }
        }

        /// <summary>
        /// Play tag: the actor runs after the target and, on tagging, likes it more and giggles.
        /// </summary>
        public sealed class FairyWerewolfPlayTag : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, FairyWerewolfPlayTag>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a != target;
                }
            }

            protected override bool Run()
            {
                Actor.RequestWalkStyle(WalkStyle.FairyRun);
                bool tagged = Actor.RouteToDynamicObjectRadius(Target, 1f);
                Actor.UnrequestWalkStyle(WalkStyle.FairyRun);
                if (tagged)
                {
                    // The true flag gets a relationship object so the +5 liking always has
                    // somewhere to go.
                    Actor.GetRelationship(Target, true).LTR.UpdateLiking(5f);
                    // The giggle's result is not used; the run's result is whether the tag landed.
                    SimInteractionHelper.React(Actor, Target, ReactionTypes.Giggle, 1f);
                }
                return tagged;
            }
        }

        /// <summary>
        /// Two pets fight: the actor walks up, a coin decides which one is scared, liking drops,
        /// and a three-minute wait follows.
        /// </summary>
        public sealed class FightPet : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, FightPet>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Both sims must be pets and distinct.
                    return a != target && a.IsPet && target.IsPet;
                }
            }

            protected override bool Run()
            {
                if (!Actor.RouteToDynamicObjectRadius(Target, 1.2f))
                {
                    return false;
                }
                // On true the target is the one scared; on false the actor is.
                bool won = RandomUtil.CoinFlip();
                // Liking drops by 10 whichever way the coin falls.
                Actor.GetRelationship(Target, true).LTR.UpdateLiking(-10f);
                (won ? Target : Actor).BuffManager.AddElement(BuffNames.Scared, Origin.FromFight);
                // The three-minute wait after the buff decides the result.
                return !Actor.WaitForExitReason(3f, ExitReason.Default);
            }
        }

        /// <summary>
        /// Two pets play for a random 10 to 20 minutes; liking rises by 5 and fun by 30.
        /// </summary>
        public sealed class PlayPetToPet : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, PlayPetToPet>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a != target && a.IsPet && target.IsPet;
                }
            }

            protected override bool Run()
            {
                if (!Actor.RouteToDynamicObjectRadius(Target, 1.2f))
                {
                    return false;
                }
                bool done = !Actor.WaitForExitReason(RandomUtil.GetFloat(10f, 20f), ExitReason.Default);
                // Both gains come after the wait, even if it was cut short.
                Actor.GetRelationship(Target, true).LTR.UpdateLiking(5f);
                if (Actor.Motives != null)
                {
                    Actor.Motives.ChangeValue(CommodityKind.Fun, 30f);
                }
                return done;
            }
        }

        /// <summary>
        /// A pillow fight between two humans, refused when the actor's liking of the target is
        /// negative unless it was already accepted.
        /// </summary>
        public sealed class PillowFight : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            /// <summary>
            /// Set by the queuing code when the fight was already agreed; true skips the liking
            /// check.
            /// </summary>
            public bool PreviouslyAccepted;

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, PillowFight>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a != target && a.IsHuman && target.IsHuman;
                }
            }

            protected override bool Run()
            {
                if (!Actor.RouteToDynamicObjectRadius(Target, 1.2f))
                {
                    return false;
                }
                // The check runs after routing, so a refusing actor still walks over; with liking
                // -5 and PreviouslyAccepted false it returns false with no wait. A liking of
                // exactly 0 passes.
                if (!PreviouslyAccepted && Actor.GetRelationship(Target, true).LTR.Liking < 0f)
                {
                    return false;
                }
                bool done = !Actor.WaitForExitReason(RandomUtil.GetFloat(5f, 10f), ExitReason.Default);
                // The +5 liking is applied whether or not the wait ran to the end.
                Actor.GetRelationship(Target, true).LTR.UpdateLiking(5f);
                return done;
            }
        }

        /// <summary>
        /// The actor walks to social range, faces the target and waits thirty minutes.
        /// </summary>
        public sealed class Interview : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, Interview>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a != target;
                }
            }

            protected override bool Run()
            {
                if (!Actor.RouteToDynamicObjectRadius(Target, Actor.GetSocialRadiusWith(Target)))
                {
                    return false;
                }
                Actor.RouteTurnToFace(Target.Position);
                return !Actor.WaitForExitReason(30f, ExitReason.Default);
            }
        }

        /// <summary>
        /// The actor faces the target and loops until an ExitReason.Default reason arrives; it does
        /// not route.
        /// </summary>
        public sealed class WaitToBeTalkedTo : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, WaitToBeTalkedTo>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a != target;
                }
            }

            protected override bool Run()
            {
                Actor.RouteTurnToFace(Target.Position);
                return DoLoop(ExitReason.Default);
            }
        }

        /// <summary>
        /// Watches the target for 3 to 8 minutes without routing, then cheers at it.
        /// </summary>
        public sealed class WatchPetSingAlong : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, WatchPetSingAlong>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a != target;
                }
            }

            protected override bool Run()
            {
                Actor.RouteTurnToFace(Target.Position);
                bool done = !Actor.WaitForExitReason(RandomUtil.GetFloat(3f, 8f), ExitReason.Default);
                // The cheer plays even when the wait was interrupted; the result is the wait's.
                Actor.PlayReaction(ReactionTypes.Cheer, Target, ReactionSpeed.Immediate);
                return done;
            }
        }

        /// <summary>
        /// A human moves to 2 to 4 units from a performing object, watches 10 to 20 minutes and
        /// gains 15 fun.
        /// </summary>
        public sealed class WatchTippablePerformance : Interaction<Sim, GameObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, GameObject, WatchTippablePerformance>
            {
                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.IsHuman && a != target;
                }
            }

            protected override bool Run()
            {
                // If it cannot reach the 2 to 4 unit ring, it ends without watching or fun.
                if (!Actor.RouteToObjectRadialRange(Target, 2f, 4f))
                {
                    return false;
                }
                Actor.RouteTurnToFace(Target.Position);
                bool done = !Actor.WaitForExitReason(RandomUtil.GetFloat(10f, 20f), ExitReason.Default);
                if (Actor.Motives != null)
                {
                    Actor.Motives.ChangeValue(CommodityKind.Fun, 15f);
                }
                return done;
            }
        }

        /// <summary>
        /// Watches the target in place for 3 to 6 minutes and then smiles at it, even if the wait
        /// was cut short.
        /// </summary>
        public sealed class WatchPlayHaveFun : Interaction<Sim, Sim>
        {
            /// <summary>
            /// Static broadcaster parameters, default-constructed and shared by every instance.
            /// </summary>
            public static ReactionBroadcasterParams kWatchPetBroadcastParams = new ReactionBroadcasterParams();
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, WatchPlayHaveFun>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a != target;
                }
            }

            protected override bool Run()
            {
                Actor.RouteTurnToFace(Target.Position);
                bool done = !Actor.WaitForExitReason(RandomUtil.GetFloat(3f, 6f), ExitReason.Default);
                Actor.PlayReaction(ReactionTypes.Smile, Target, ReactionSpeed.Immediate);
                return done;
            }
        }

        /// <summary>
        /// Stargazing: a human outside at night waits 20 to 40 minutes and gains 20 fun; the target
        /// is not looked at or routed to.
        /// </summary>
        public sealed class WatchTheStars : Interaction<Sim, IGameObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            public bool IsMaster;

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, IGameObject, WatchTheStars>
            {
                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Night and being outside are checked only when it is offered.
                    return a.IsHuman && a.IsOutside && SimClock.IsNightTime();
                }
            }

            protected override bool Run()
            {
                bool done = !Actor.WaitForExitReason(RandomUtil.GetFloat(20f, 40f), ExitReason.Default);
                if (Actor.Motives != null)
                {
                    Actor.Motives.ChangeValue(CommodityKind.Fun, 20f);
                }
                return done;
            }
        }

        /// <summary>
        /// Watches an object, routing closer only if far, then plays a reaction picked by the watch
        /// type.
        /// </summary>
        public sealed class GenericWatch : Interaction<Sim, GameObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            /// <summary>
            /// Set through SetWatchReaction; types other than WatchAndFeelPositive and
            /// WatchInTheAir play no reaction.
            /// </summary>
            private WatchReactions mWatchReaction;

            public void SetWatchReaction(WatchReactions reaction)
            {
                mWatchReaction = reaction;
            }

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, GameObject, GenericWatch>
            {
                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a != target;
                }
            }

            protected override bool Run()
            {
                // Routing happens only beyond 8 units, into a 3 to 6 band; a sim 5 units away
                // stays where it is, one 12 units away moves to 3 to 6.
                if (Actor.GetDistanceToObject(Target) > 8f && !Actor.RouteToObjectRadialRange(Target, 3f, 6f))
                {
                    return false;
                }
                Actor.RouteTurnToFace(Target.Position);
                bool done = !Actor.WaitForExitReason(RandomUtil.GetFloat(5f, 10f), ExitReason.Default);
                // Positive watching cheers and in-the-air watching shows awe; the reaction plays
                // even if the wait was cut short.
                if (mWatchReaction == WatchReactions.WatchAndFeelPositive)
                {
                    Actor.PlayReaction(ReactionTypes.Cheer, Target, ReactionSpeed.Immediate);
                }
                else if (mWatchReaction == WatchReactions.WatchInTheAir)
                {
                    Actor.PlayReaction(ReactionTypes.Awe, Target, ReactionSpeed.Immediate);
                }
                return done;
            }
        }

        /// <summary>
        /// The actor runs eight units straight away from the target and stops within two units of
        /// that point.
        /// </summary>
        public sealed class RunAwayFromSim : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, RunAwayFromSim>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a != target;
                }
            }

            protected override bool Run()
            {
                Vector3 away = Actor.Position - Target.Position;
                // Height is dropped so only the ground-plane direction counts.
                away.y = 0f;
                float length = (float)Math.Sqrt(away.x * away.x + away.z * away.z);
                // Sims closer than 0.1 get a random direction instead of a division by a near-zero
                // length. Example: actor at (3, 0, 4), target at the origin: length 5, direction
                // (0.6, 0, 0.8), goal point (7.8, 0, 10.4).
                away = length > 0.1f ? away / length : RandomUtil.GetRandomDirXZ();
                // The run style covers only the route and is released before returning.
                Actor.RequestWalkStyle(WalkStyle.Run);
                bool routed = Actor.RouteToPointRadius(Actor.Position + away * 8f, 2f);
                Actor.UnrequestWalkStyle(WalkStyle.Run);
                return routed;
            }
        }

        /// <summary>
        /// Turns the actor toward any object other than itself; the result is RouteTurnToFace's.
        /// </summary>
        public sealed class TurnToFace : Interaction<Sim, IGameObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, IGameObject, TurnToFace>
            {
                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a != target;
                }
            }

            protected override bool Run()
            {
                return Actor.RouteTurnToFace(Target.Position);
            }
        }

        /// <summary>
        /// Turns the actor toward a point held by its definition rather than toward the target.
        /// </summary>
        public sealed class TurnToFacePoint : Interaction<Sim, Sim>
        {
            /// <summary>
            /// The shared singleton holds Vector3.Zero; callers wanting another point build their
            /// own Definition with it.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition(Vector3.Zero);

            [DoesntRequireTuning]
            public sealed class Definition : InteractionDefinition<Sim, Sim, TurnToFacePoint>, IOverrideStartInteractionBehavior
            {
                /// <summary>
                /// The point to face; Vector3.Zero when the parameterless constructor is used.
                /// </summary>
                public Vector3 mPoint;

                public Definition()
                {
                }

                public Definition(Vector3 point)
                {
                    mPoint = point;
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                // The conversation's own group situation turns its members to face each other: turning keeps them in it.
                public void StartInteraction(Sim actor, IGameObject target)
                {
                }
            }

            protected override bool Run()
            {
                Definition definition = InteractionDefinition as Definition;
                // Fails when the interaction's definition is not this Definition type.
                return definition != null && Actor.RouteTurnToFace(definition.mPoint);
            }
        }

        /// <summary>
        /// A teen or older sim walks to social range, tutors for sixty minutes and gains 5 liking
        /// toward the target.
        /// </summary>
        public sealed class Tutoring : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition SingletonA = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, Tutoring>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a != target && a.SimDescription.TeenOrAbove;
                }
            }

            protected override bool Run()
            {
                if (!Actor.RouteToDynamicObjectRadius(Target, Actor.GetSocialRadiusWith(Target)))
                {
                    return false;
                }
                bool done = !Actor.WaitForExitReason(60f, ExitReason.Default);
                // Liking rises after the wait even when it was cut short.
                Actor.GetRelationship(Target, true).LTR.UpdateLiking(5f);
                return done;
            }
        }

        /// <summary>
        /// A bot projects a hologram in a five-minute loop, offered only when it knows a sim to
        /// show.
        /// </summary>
        public sealed class ProjectHologram : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition InstructedSingleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, ProjectHologram>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Both a bot and at least one qualifying relationship are required.
                    return a.IsEP11Bot && DoesSimExistToProject(a, ref greyedOutTooltipCallback);
                }
            }

            // A hologram can show a sim the bot knows who is not in the world right now.
            public static bool DoesSimExistToProject(Sim actor, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Returns at the first relationship whose other sim description is valid and has
                // no created sim; with no relationships it returns false.
                foreach (Relationship r in Relationship.Get(actor))
                {
                    SimDescription other = r.GetOtherSimDescription(actor.SimDescription);
                    if (other != null && other.IsValid && other.CreatedSim == null)
                    {
                        return true;
                    }
                }
                return false;
            }

            protected override bool Run()
            {
                return SimInteractionHelper.PlayLoop(this, "a_robot_projectHologram_x", 5f);
            }
        }

        /// <summary>
        /// Hands money from the actor's family funds to the target, capped at kTipAmount.
        /// </summary>
        public sealed class GiveTipToPlayer : Interaction<Sim, Sim>
        {
            /// <summary>
            /// Cap of 10 per tip.
            /// </summary>
            public static int kTipAmount = 10;
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, GiveTipToPlayer>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Funds must be above zero when offered; Run caps the tip again when it
                    // starts.
                    return a != target && a.FamilyFunds > 0;
                }
            }

            protected override bool Run()
            {
                // Min caps the tip at the funds available: funds of 7 give a tip of 7, funds of 25
                // a tip of 10.
                int tip = Math.Min(Actor.FamilyFunds, kTipAmount);
                // A tip of zero or less fails before any routing; otherwise the actor walks to
                // within 1.5 units first.
                if (tip <= 0 || !Actor.RouteToDynamicObjectRadius(Target, 1.5f))
                {
                    return false;
                }
                // The transfer happens only after arriving, taken from the actor and added to the
                // target in the same amount.
                Actor.ModifyFunds(-tip);
                Target.ModifyFunds(tip);
                return true;
            }
        }

        /// <summary>
        /// A one-minute reaction facing the target, excited or in awe at even odds.
        /// </summary>
        public sealed class ReactToPresentedObject : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, ReactToPresentedObject>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a != target;
                }
            }

            protected override bool Run()
            {
                return SimInteractionHelper.React(Actor, Target, RandomUtil.CoinFlip() ? ReactionTypes.Excited : ReactionTypes.Awe, 1f);
            }
        }

        /// <summary>
        /// A startled animal either flees six units from what startled it or flinches in place,
        /// depending on its definition's reaction type.
        /// </summary>
        public sealed class PetStartle : Interaction<Sim, IGameObject>
        {
            /// <summary>
            /// The shared singleton uses Recoil with both flags false, so it plays the Shocked
            /// reaction facing the target.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition(PetStartleReactionType.Recoil, false, false);

            [DoesntRequireTuning]
            public sealed class Definition : InteractionDefinition<Sim, IGameObject, PetStartle>
            {
                /// <summary>
                /// Picks flee or flinch: ForceFleeMove, Panic, Coward and Spooked flee, every other
                /// value flinches.
                /// </summary>
                public PetStartleReactionType ReactionType;
                /// <summary>
                /// When true the test passes for non-pets too.
                /// </summary>
                public bool ForceQuadrupedAnimation;
                /// <summary>
                /// When true the animal does not turn to the target before reacting.
                /// </summary>
                public bool StartledByRandomObject;

                public Definition()
                {
                }

                public Definition(PetStartleReactionType reactionType, bool forceQuadrupedAnimation, bool startledByRandomObject)
                {
                    ReactionType = reactionType;
                    ForceQuadrupedAnimation = forceQuadrupedAnimation;
                    StartledByRandomObject = startledByRandomObject;
                }

                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.IsPet || ForceQuadrupedAnimation;
                }
            }

            protected override bool Run()
            {
                // Panicky reactions flee from what startled the animal; the others flinch on the spot.
                Definition definition = InteractionDefinition as Definition;
                // A definition of another type falls back to Recoil.
                PetStartleReactionType reaction = definition != null ? definition.ReactionType : PetStartleReactionType.Recoil;
                bool flee = reaction == PetStartleReactionType.ForceFleeMove || reaction == PetStartleReactionType.Panic
                    || reaction == PetStartleReactionType.Coward || reaction == PetStartleReactionType.Spooked;
                if (flee)
                {
                    // Horses and deer trot away; other animals run.
                    WalkStyle style = Actor.IsHorse || Actor.IsDeer ? WalkStyle.StartleTrot : WalkStyle.StartleRun;
                    Actor.RequestWalkStyle(style);
                    Vector3 away = Actor.Position - Target.Position;
                    float length = (float)Math.Sqrt(away.x * away.x + away.z * away.z);
                    // Same normalising as RunAwayFromSim, with a random direction when closer than
                    // 0.1; the goal is 6 units away with a 2-unit radius.
                    away = length > 0.1f ? away / length : RandomUtil.GetRandomDirXZ();
                    bool routed = Actor.RouteToPointRadius(Actor.Position + away * 6f, 2f);
                    Actor.UnrequestWalkStyle(style);
                    return routed;
                }
                // With no definition of this type the animal faces the target.
                bool lookAt = definition == null || !definition.StartledByRandomObject;
                // Calm gives FacialSurprise; any other non-fleeing type gives Shocked.
                return SimInteractionHelper.React(Actor, lookAt ? Target : null, reaction == PetStartleReactionType.Calm ? ReactionTypes.FacialSurprise : ReactionTypes.Shocked, 1f);
            }
        }

        /// <summary>
        /// A dog walks up to what it barks at, faces it, starts the bark sound and waits one
        /// minute.
        /// </summary>
        public sealed class DogBark : Interaction<Sim, IGameObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            /// <summary>
            /// True by default; false barks from where the dog stands.
            /// </summary>
            public bool ShouldRoute = true;
            /// <summary>
            /// Radius of the approach, 3 by default.
            /// </summary>
            public float BarkDistance = 3f;

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, IGameObject, DogBark>
            {
                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.IsADogSpecies;
                }
            }

            protected override bool Run()
            {
                // No routing when routing is off or the dog barks at itself; a failed route ends
                // the run without barking.
                if (ShouldRoute && Target != Actor && !Actor.RouteToPointRadius(Target.Position, BarkDistance))
                {
                    return false;
                }
                if (Target != Actor)
                {
                    Actor.RouteTurnToFace(Target.Position);
                }
                // The sound starts on the dog's own object id; the one-minute wait that follows
                // decides the result.
                Audio.StartObjectSound(Actor.ObjectId, "dog_bark", false);
                return !Actor.WaitForExitReason(1f, ExitReason.Default);
            }
        }

        /// <summary>
        /// A cat, small dog, puppy or kitten goes under an object, becomes invisible for 10 to 30
        /// minutes and then reappears.
        /// </summary>
        public sealed class HideUnderObject : Interaction<Sim, GameObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, GameObject, HideUnderObject>
            {
                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.IsCat || a.IsLittleDog || a.IsPuppy || a.IsKitten;
                }
            }

            protected override bool Run()
            {
                if (!Actor.RouteToObjectRadius(Target, 0.5f))
                {
                    return false;
                }
                // Opacity goes to 0 before the wait and back to 1 after it, interrupted or not, so
                // the pet does not stay invisible.
                Actor.SetOpacity(0f, 0.5f);
                bool done = !Actor.WaitForExitReason(RandomUtil.GetFloat(10f, 30f), ExitReason.Default);
                Actor.SetOpacity(1f, 0.5f);
                return done;
            }
        }

        /// <summary>
        /// A human walks to an object and takes everything in its inventory.
        /// </summary>
        public sealed class LootObject : Interaction<Sim, GameObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, GameObject, LootObject>
            {
                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Requires a human and a target with a non-empty inventory.
                    return a.IsHuman && target != null && target.Inventory != null && !target.Inventory.IsEmpty;
                }
            }

            protected override bool Run()
            {
                if (!Actor.RouteToObjectRadius(Target, 1f))
                {
                    return false;
                }
                // Everything in the target's inventory moves to the actor's.
                Target.Inventory.MoveObjectsTo(Actor.Inventory);
                return true;
            }
        }

        /// <summary>
        /// Runs the route the door builds for passing through it; a null route fails.
        /// </summary>
        public sealed class RouteThroughDoor : Interaction<Sim, CommonDoor>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, CommonDoor, RouteThroughDoor>
            {
                protected override bool Test(Sim a, CommonDoor target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                Route route = Target.GetRouteThroughDoor(Actor);
                return route != null && Actor.DoRoute(route);
            }
        }

        /// <summary>
        /// Routes into a ring around an object, between MinRouteRadius and MaxRouteRadius, 1 to 3
        /// units by default.
        /// </summary>
        public sealed class RouteToObjectRadialRangeInteraction : Interaction<Sim, GameObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            public float MinRouteRadius = 1f;
            public float MaxRouteRadius = 3f;

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, GameObject, RouteToObjectRadialRangeInteraction>
            {
                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                return Actor.RouteToObjectRadialRange(Target, MinRouteRadius, MaxRouteRadius);
            }
        }

        /// <summary>
        /// A celebrity turns away a fan: it faces the target, cancels the target's current
        /// interaction and makes the target play a social-reject reaction facing the celebrity.
        /// </summary>
        public sealed class DenyAutograph : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, DenyAutograph>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a != target;
                }
            }

            protected override bool Run()
            {
                Actor.RouteTurnToFace(Target.Position);
                // The target is cancelled before its reaction, as in AskToBehave.
                Target.AddExitReason(ExitReason.CanceledByScript);
                return SimInteractionHelper.React(Target, Actor, ReactionTypes.SocialRejectA, 1f);
            }
        }

        /// <summary>
        /// A celebrity above level 0 starts an autograph session at a rabbit hole.
        /// </summary>
        public sealed class AutographSession : Interaction<Sim, GameObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, GameObject, AutographSession>
            {
                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.CelebrityManager != null && a.CelebrityManager.Level > 0;
                }
            }

            // The session takes the celebrity to the rabbit hole and brings the fans (AutographSessionSituation).
            protected override bool Run()
            {
                // Any target that is not a rabbit hole fails without creating the situation.
                RabbitHole rabbitHole = Target as RabbitHole;
                if (rabbitHole == null)
                {
                    return false;
                }
                AutographSessionSituation.Create(Actor, rabbitHole);
                // Success means the situation was created; Run does not wait for the session.
                return true;
            }
        }

        /// <summary>
        /// Ends the actor's autograph session by exiting its situation; offered only while one
        /// exists.
        /// </summary>
        public sealed class CancelAutographSession : ImmediateInteraction<Sim, GameObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : ImmediateInteractionDefinition<Sim, GameObject, CancelAutographSession>
            {
                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.GetSituationOfType<AutographSessionSituation>() != null;
                }
            }

            protected override bool Run()
            {
                AutographSessionSituation situation = Actor.GetSituationOfType<AutographSessionSituation>();
                // Guarded, so a missing situation still lets the run return true.
                if (situation != null)
                {
                    situation.Exit();
                }
                return true;
            }
        }

        // A fan waits for the celebrity, then asks; the state and time left survive an interruption.
        public sealed class AskForAutograph : Interaction<Sim, Sim>
        {
            /// <summary>
            /// 120 minutes; Run counts down TimeRemaining, not this value.
            /// </summary>
            public static float kTimeToWaitForAutographer = 120f;
            public static readonly InteractionDefinition Singleton = new Definition();
            /// <summary>
            /// Kind of autograph requested.
            /// </summary>
            public AutographType Type;
            /// <summary>
            /// WaitingForAutographerToArrive enters the wait loop; any other value skips it, and
            /// only Excited goes on to ask.
            /// </summary>
            public AskForAutographState State;
            /// <summary>
            /// Minutes left to wait, lowered by one per loop pass.
            /// </summary>
            public float TimeRemaining;
            public AutographSessionSituation AutographSessionSituation;

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, AskForAutograph>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Also requires the target to pass SignAutographTest for an individual
                    // autograph.
                    return a != target && SignAutographTest(target, AutographType.Individual);
                }
            }

            protected override bool Run()
            {
                // Each pass checks arrival, then timeout or exit, then waits a minute. Example:
                // TimeRemaining 3 and no arrival gives three waits, leaving 0, and the fourth pass
                // sets Failure.
                while (State == AskForAutographState.WaitingForAutographerToArrive)
                {
                    if (Target.LotCurrent == Actor.LotCurrent)
                    {
                        State = AskForAutographState.Excited;
                        break;
                    }
                    if (TimeRemaining <= 0f || Actor.HasExitReason(ExitReason.Default))
                    {
                        State = AskForAutographState.Failure;
                        return false;
                    }
                    // The wait's result is ignored; an exit reason is caught by HasExitReason on
                    // the next pass, and TimeRemaining drops by 1 however long the wait took.
                    Actor.WaitForExitReason(1f, ExitReason.Default);
                    TimeRemaining -= 1f;
                }
                // Only Excited goes on; a failed route to social range also ends it, without
                // changing State.
                if (State != AskForAutographState.Excited || !Actor.RouteToDynamicObjectRadius(Target, Actor.GetSocialRadiusWith(Target)))
                {
                    return false;
                }
                // The ask itself is the forced social named Ask For Autograph at this
                // interaction's priority level.
                return ForceSocial(Actor, Target, "Ask For Autograph", GetPriority().Level, true);
            }
        }

        /// <summary>
        /// A patient waits for a vaccinator to reach its lot, then walks up and starts a forced
        /// social whose name subclasses can change.
        /// </summary>
        public class AskForVaccination : Interaction<Sim, Sim>
        {
            /// <summary>
            /// 120 minutes; Run counts down TimeRemaining instead.
            /// </summary>
            public static float kTimeToWaitForVaccinator = 120f;
            public static readonly InteractionDefinition Singleton = new Definition();
            public AskForVaccinationState State;
            public float TimeRemaining;
            public VaccinationSessionSituation VaccinationSessionSituation;

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, AskForVaccination>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a != target;
                }
            }

            /// <summary>
            /// Name of the forced social; AskForDiagnosis overrides it.
            /// </summary>
            protected virtual string SocialName
            {
                get { return "Ask For Vaccination"; }
            }

            protected override bool Run()
            {
                // The loop runs only while waiting and the vaccinator is on another lot; there is
                // no Excited step, so any other state goes straight to routing.
                while (State == AskForVaccinationState.WaitingForVaccinatorToArrive && Target.LotCurrent != Actor.LotCurrent)
                {
                    // Running out of time or any ExitReason.Default reason marks Failure and ends
                    // the run.
                    if (TimeRemaining <= 0f || Actor.HasExitReason(ExitReason.Default))
                    {
                        State = AskForVaccinationState.Failure;
                        return false;
                    }
                    Actor.WaitForExitReason(1f, ExitReason.Default);
                    // Decreases by one per pass, the same countdown as AskForAutograph.
                    TimeRemaining -= 1f;
                }
                if (!Actor.RouteToDynamicObjectRadius(Target, Actor.GetSocialRadiusWith(Target)))
                {
                    // Unlike AskForAutograph, a failed route also records Failure.
                    State = AskForVaccinationState.Failure;
                    return false;
                }
                return ForceSocial(Actor, Target, SocialName, GetPriority().Level, true);
            }
        }

        /// <summary>
        /// AskForVaccination with a different social name; waiting and routing are inherited.
        /// </summary>
        public sealed class AskForDiagnosis : AskForVaccination
        {
            public static readonly InteractionDefinition DiagnosisSingleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, AskForDiagnosis>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a != target;
                }
            }

            protected override string SocialName
            {
                get { return "Ask For Diagnosis"; }
            }
        }

        /// <summary>
        /// A sim puts out a burning sim: it walks to within 1.5 units, faces it and queues
        /// BeExtinguished next on the burning sim.
        /// </summary>
        public sealed class ExtinguishSim : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, ExtinguishSim>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Offered only toward another sim that has the OnFire buff.
                    return a != target && target.BuffManager.HasElement(BuffNames.OnFire);
                }
            }

            protected override bool Run()
            {
                if (!Actor.RouteToDynamicObjectRadius(Target, 1.5f))
                {
                    return false;
                }
                Actor.RouteTurnToFace(Target.Position);
                // Target first, actor second: the burning sim is the actor of BeExtinguished and
                // this interaction's actor is its target; it is not autonomous and not cancellable
                // by the player.
                BeExtinguished beExtinguished = BeExtinguished.Singleton.CreateInstance(Actor, Target, GetPriority(), false, false) as BeExtinguished;
                // The link lets BeExtinguished turn toward the extinguisher.
                beExtinguished.ExtinguishInst = this;
                Target.InteractionQueue.AddNext(beExtinguished);
                // Returns once queued; the fire is removed by BeExtinguished, not here.
                return true;
            }
        }

        /// <summary>
        /// The burning sim's side: it faces the extinguisher unless putting itself out, then OnFire
        /// is swapped for Singed.
        /// </summary>
        public sealed class BeExtinguished : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            /// <summary>
            /// Set by ExtinguishSim; null for a sim putting itself out.
            /// </summary>
            public ExtinguishSim ExtinguishInst;
            /// <summary>
            /// True when the sim puts itself out, which skips turning.
            /// </summary>
            public bool SelfPutOut;
            /// <summary>
            /// True only while Run is changing the buffs.
            /// </summary>
            public bool BeingPutOut;

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, BeExtinguished>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                BeingPutOut = true;
                if (!SelfPutOut && ExtinguishInst != null && ExtinguishInst.Actor != null)
                {
                    Actor.RouteTurnToFace(ExtinguishInst.Actor.Position);
                }
                // OnFire is removed before Singed is added.
                Actor.BuffManager.RemoveElement(BuffNames.OnFire);
                Actor.BuffManager.AddElement(BuffNames.Singed, Origin.FromFire);
                BeingPutOut = false;
                return true;
            }
        }

        /// <summary>
        /// A teen or older human picks up a cat, small dog, puppy or kitten into its right-carry
        /// slot and gains 2 liking.
        /// </summary>
        public sealed class PickUpPet : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, PickUpPet>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.IsHuman && a.SimDescription.TeenOrAbove && (target.IsCat || target.IsLittleDog || target.IsPuppy || target.IsKitten);
                }
            }

            protected override bool Run()
            {
                // 0.8 units, the same reach as BringPuppyOrKittenInside.
                if (!Actor.RouteToDynamicObjectRadius(Target, 0.8f))
                {
                    return false;
                }
                Target.ParentToSlot(Actor, ContainmentSlots.RightCarry);
                Actor.GetRelationship(Target, true).LTR.UpdateLiking(2f);
                return true;
            }
        }

        /// <summary>
        /// Sets a carried pet down half a unit in front of the carrier, optionally after walking to
        /// a destination.
        /// </summary>
        public sealed class PutDownPet : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            public bool PutDownChild;
            /// <summary>
            /// Invalid by default, meaning put down on the spot.
            /// </summary>
            public Vector3 Destination = Vector3.Invalid;

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, PutDownPet>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                // Either sim may start it: the human is the carrier and the other sim the pet.
                Sim carrier = Actor.IsHuman ? Actor : Target;
                Sim pet = carrier == Actor ? Target : Actor;
                if (Destination != Vector3.Invalid)
                {
                    // The routing result is ignored; the pet is set down wherever the carrier
                    // stops.
                    carrier.RouteToPointRadius(Destination, 1f);
                }
                pet.UnParent();
                // Half a unit ahead: a carrier at (1, 0, 1) facing +z sets the pet at (1, 0, 1.5).
                pet.SetPosition(carrier.Position + carrier.ForwardVector * 0.5f);
                return true;
            }
        }

        /// <summary>
        /// Sets the carried pet down at a clicked terrain point.
        /// </summary>
        public sealed class PutDownPetHere : InteractionGameObjectHit<Sim, Terrain>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Terrain, PutDownPetHere>
            {
                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Offered only while a sim sits in the right-carry slot.
                    return a.GetContainedObject(ContainmentSlots.RightCarry) is Sim;
                }
            }

            protected override bool Run()
            {
                Sim pet = Actor.GetContainedObject(ContainmentSlots.RightCarry) as Sim;
                if (pet == null)
                {
                    return false;
                }
                // Hit.mPoint is the clicked point; the route result is ignored, and the pet is
                // placed exactly on the point even if the carrier did not reach it.
                Actor.RouteToPointRadius(Hit.mPoint, 1f);
                pet.UnParent();
                pet.SetPosition(Hit.mPoint);
                return true;
            }
        }

        /// <summary>
        /// A human carries a puppy or kitten inside near the front door of its home and sets it
        /// down.
        /// </summary>
        public sealed class BringPuppyOrKittenInside : Interaction<Sim, Sim>
        {
            /// <summary>
            /// Built with FromAdoption false.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition(false);

            [DoesntRequireTuning]
            public sealed class Definition : InteractionDefinition<Sim, Sim, BringPuppyOrKittenInside>
            {
                public bool FromAdoption;

                public Definition()
                {
                }

                public Definition(bool fromAdoption)
                {
                    FromAdoption = fromAdoption;
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.IsHuman && (target.IsPuppy || target.IsKitten);
                }
            }

            protected override bool Run()
            {
                if (!Actor.RouteToDynamicObjectRadius(Target, 0.8f))
                {
                    return false;
                }
                Target.ParentToSlot(Actor, ContainmentSlots.RightCarry);
                Vector3 inside;
                // With no home or no inside point found, the pet is set down where the actor
                // already stands.
                if (Actor.LotHome != null && Actor.FindRoutablePointInsideNearFrontDoor(Actor.LotHome, out inside))
                {
                    // The routing result is ignored; the pet is set down wherever the actor stops.
                    Actor.RouteToPointRadius(inside, 1f);
                }
                Target.UnParent();
                Target.SetPosition(Actor.Position + Actor.ForwardVector * 0.5f);
                return true;
            }
        }

        /// <summary>
        /// A dog walk: the human reaches the dog and then walks either toward a target lot with the
        /// dog following or on a wander.
        /// </summary>
        public sealed class GoForWalkWithDog : Interaction<Sim, Sim>
        {
            /// <summary>
            /// Chance 0.5.
            /// </summary>
            public static float kChanceOfAutonomousDogWalk = 0.5f;
            /// <summary>
            /// Three commercial lot subtypes kept for dog walks.
            /// </summary>
            public static CommercialLotSubType[] kAcceptableCommercialLotSubTypes = new CommercialLotSubType[] { CommercialLotSubType.kEP6_Park, CommercialLotSubType.kLotPetPark, CommercialLotSubType.kS_PopGoodLeisureDogPark };
            public static readonly InteractionDefinition Singleton = new Definition();
            /// <summary>
            /// Set by the queuing code; null means wander instead.
            /// </summary>
            public Lot TargetLot;
            /// <summary>
            /// Becomes true once the human reaches the dog, before the walk starts, and is not
            /// reset here.
            /// </summary>
            public bool ReadyForSlaveRoute;

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, GoForWalkWithDog>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return ActorCanWalkTarget(a, target);
                }
            }

            /// <summary>
            /// Requires a teen or older human, a dog species target that is not a puppy, and both
            /// in the same household; null sims fail.
            /// </summary>
            public static bool ActorCanWalkTarget(Sim actor, Sim target)
            {
                return actor != null && target != null && actor.IsHuman && actor.SimDescription.TeenOrAbove && target.IsADogSpecies && !target.IsPuppy
                    && actor.Household == target.Household;
            }

            protected override bool Run()
            {
                if (!Actor.RouteToDynamicObjectRadius(Target, 1.5f))
                {
                    return false;
                }
                ReadyForSlaveRoute = true;
                List<Sim> followers = new List<Sim>();
                followers.Add(Target);
                bool done;
                if (TargetLot != null)
                {
                    Route r = Actor.CreateRoute();
                    // Plans to within 10 units of the lot's centre and runs it with the dog as the
                    // only follower.
                    r.PlanToPointRadius(TargetLot.GetCenterPosition(), 10f);
                    done = Actor.DoRouteWithFollowers(r, followers);
                }
                else
                {
                    // Wander range 10 to 20 when there is no lot.
                    done = Actor.Wander(10f, 20f, true);
                }
                // The dog's fun and the walker's liking rise after the walk, whether or not it
                // completed.
                Target.Motives.ChangeValue(CommodityKind.Fun, 30f);
                Actor.GetRelationship(Target, true).LTR.UpdateLiking(5f);
                return done;
            }
        }

        /// <summary>
        /// Joins a group talk around the target and keeps trying to talk while the talk lasts.
        /// </summary>
        public sealed class GroupChatB : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, GroupChatB>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a != target && a.CanBeInSameGroupTalkAsMe(target);
                }
            }

            /// <summary>
            /// With the group-talk limit L, a sim already within L - 1 stays put; otherwise it
            /// routes to between 1.5 and L - 1 of the target, so it ends inside the talk distance.
            /// </summary>
            public static bool RouteToGroupTalk(Sim actor, Sim target)
            {
                if (actor.GetDistanceToObject(target) <= MaxDistanceForGroupTalk - 1f)
                {
                    return true;
                }
                return actor.RouteToDynamicObjectRadius(target, 1.5f, MaxDistanceForGroupTalk - 1f);
            }

            protected override bool Run()
            {
                if (!RouteToGroupTalk(Actor, Target))
                {
                    return false;
                }
                // Registration brackets the loop, and UnregisterGroupTalk runs however the loop
                // ends.
                Actor.RegisterGroupTalk();
                // Leaves the loop on any ExitReason.Default reason, when the group talk stops
                // being valid, or when the target no longer has a group talk.
                while (!Actor.HasExitReason(ExitReason.Default) && Actor.GroupTalkIsValid && Target.HasGroupTalk)
                {
                    Actor.TryGroupTalk();
                }
                Actor.UnregisterGroupTalk();
                return true;
            }
        }

        /// <summary>
        /// Group talk from horseback: no routing, and the loop does not check the target.
        /// </summary>
        public sealed class GroupChatBWhileMounted : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition GroupChatBWhileMountedSingleton = new GroupChatBWhileMountedDefinition();
            public string mPassiveName;

            [DoesntRequireTuning]
            private sealed class GroupChatBWhileMountedDefinition : InteractionDefinition<Sim, Sim, GroupChatBWhileMounted>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Requires another sim and an actor in a riding posture.
                    return a != target && a.IsInRidingPosture;
                }
            }

            protected override bool Run()
            {
                Actor.RegisterGroupTalk();
                while (!Actor.HasExitReason(ExitReason.Default) && Actor.GroupTalkIsValid)
                {
                    Actor.TryGroupTalk();
                }
                Actor.UnregisterGroupTalk();
                return true;
            }
        }

        /// <summary>
        /// Walks up to a sim and joins a conversation with it, with the social test run both when
        /// offered and on arrival.
        /// </summary>
        public class SocializeWith : Interaction<Sim, Sim>
        {
            /// <summary>
            /// The InteractionTuningDefinition here has no DoesntRequireTuning attribute, unlike
            /// most definitions in this file.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new InteractionTuningDefinition();

            public class InteractionTuningDefinition : InteractionDefinition<Sim, Sim, SocializeWith>, IOverrideStartInteractionBehavior
            {
                // The base social test (so ScubaSocializeWith names it): a sim asleep, eating or busy with what the player
                // picked is not walked up to, as a conversation's members are turned to face it ahead of what they do; nor is
                // a member of the actor's own conversation, which it already socializes with.
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // The conversation check comes first: a sim with none passes, as does one
                    // whose conversation differs from the target's; CanSocializeWith is called
                    // with null as its first argument.
                    return (a.Conversation == null || a.Conversation != target.Conversation) && a.CanBeSocializedWith && InteractionDefinitionUtilities.IsPass(SocialInteractionA.Definition.CanSocializeWith(null, a, target, isAutonomous, ref greyedOutTooltipCallback));
                }

                // As a social: the actor leaves only a conversation it does not share with the target, so walking up to a
                // member of its own conversation does not leave and rejoin it (which would restart its count of socials).
                public void StartInteraction(Sim actor, IGameObject target)
                {
                    // A non-sim target makes the actor leave its conversation.
                    Sim sim = target as Sim;
                    if (actor.Conversation != null && (sim == null || actor.Conversation != sim.Conversation))
                    {
                        actor.SocialComponent.LeaveConversation();
                    }
                }
            }

            protected override bool Run()
            {
                if (!Actor.RouteToDynamicObjectRadius(Target, Actor.GetSocialRadiusWith(Target)))
                {
                    return false;
                }
                // The social test again on arrival: the target may have taken up what the player picked meanwhile.
                GreyedOutTooltipCallback greyedOutTooltipCallback = null;
                // A failed recheck ends the run after the walk without joining.
                if (!InteractionDefinitionUtilities.IsPass(SocialInteractionA.Definition.CanSocializeWith(null, Actor, Target, Autonomous, ref greyedOutTooltipCallback)))
                {
                    return false;
                }
                Actor.RouteTurnToFace(Target.Position);
                // The result is whether joining succeeded.
                return Actor.SocialComponent.JoinConversationWith(Target);
            }
        }

        /// <summary>
        /// A host asks a guest to leave the room or the house, with an optional clip and notice
        /// from its definition.
        /// </summary>
        public sealed class TurnToFaceAndAskToLeave : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            public sealed class Definition : InteractionDefinition<Sim, Sim, TurnToFaceAndAskToLeave>
            {
                /// <summary>
                /// Where the guest goes: Nowhere ends after the asking, LeaveRoom routes away
                /// nearby, LeaveHouse sends it home.
                /// </summary>
                public enum GoWhere
                {
                    Nowhere,
                    LeaveRoom,
                    LeaveHouse
                }

                /// <summary>
                /// LeaveHouse unless the definition is built with another value.
                /// </summary>
                public GoWhere GoingWhere = GoWhere.LeaveHouse;
                /// <summary>
                /// Optional clip the host plays; null or empty plays none.
                /// </summary>
                public string AnimationName;
                public VisitSituation.LocalizedStringCallback TnsText;
                public VisitSituation.GuestLeaveReason Reason;

                public Definition()
                {
                }

                public Definition(GoWhere where)
                {
                    GoingWhere = where;
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a != target;
                }
            }

            // The host turns to the guest and asks; the guest leaves the room or goes home.
            protected override bool Run()
            {
                Actor.RouteTurnToFace(Target.Position);
                Definition definition = InteractionDefinition as Definition;
                // A definition of another type falls back to LeaveHouse.
                Definition.GoWhere where = definition != null ? definition.GoingWhere : Definition.GoWhere.LeaveHouse;
                if (definition != null && !string.IsNullOrEmpty(definition.AnimationName))
                {
                    Actor.PlaySoloAnimation(definition.AnimationName);
                }
                if (definition != null && definition.TnsText != null)
                {
                    Target.ShowTNSIfSelectable(definition.TnsText(Actor, Target), Sims3.UI.StyledNotification.NotificationStyle.kSimTalking, Actor.ObjectId, Target.ObjectId);
                }
                switch (where)
                {
                    case Definition.GoWhere.LeaveHouse:
                        // The guest's greeting on the host's current lot is removed before it goes
                        // home.
                        Target.RemoveSimGreetedOnLot(Actor.LotCurrent);
                        return MakeSimGoHome(Target, false);
                    case Definition.GoWhere.LeaveRoom:
                        // RouteAway gets 3 to 6; its result is ignored and LeaveRoom always
                        // succeeds.
                        Target.RouteAway(3f, 6f);
                        return true;
                    default:
                        return true;
                }
            }
        }

        // Giving flowers is a social; the bouquet of the chosen color is the gift.
        public class GiveFlowers : SocialInteractionA
        {
            /// <summary>
            /// Four colors, matching kNumFlowerColors.
            /// </summary>
            public enum FlowerColor : short
            {
                Red,
                Pink,
                White,
                Yellow
            }

            /// <summary>
            /// Cost 10.
            /// </summary>
            public static int kFlowerCostSocial = 10;
            public static int kNumFlowerColors = 4;
            public FlowerColor ChosenColor;
            /// <summary>
            /// Guid of a bouquet prop; Cleanup destroys it when valid.
            /// </summary>
            public ObjectGuid FlowerPropGuid = ObjectGuid.InvalidObjectGuid;
            public IFlowers FlowerObject;

            /// <summary>
            /// Creates a bouquet out of the world and sets its color; returns null when the object
            /// cannot be cast to IFlowers.
            /// </summary>
            public static IFlowers CreateFlowers(FlowerColor color)
            {
                IFlowers flowers = GlobalFunctions.CreateObjectOutOfWorld("FlowerBouquet", ProductVersion.EP4) as IFlowers;
                if (flowers != null)
                {
                    flowers.FlowerColor = color;
                }
                return flowers;
            }

            public override void Cleanup()
            {
                // With no prop guid Cleanup goes straight to the base.
                if (FlowerPropGuid != ObjectGuid.InvalidObjectGuid)
                {
                    GameObject prop = GameObject.GetObject<GameObject>(FlowerPropGuid);
                    if (prop != null)
                    {
                        prop.Destroy();
                    }
                    // Reset to invalid, so a second Cleanup does not look the prop up again.
                    FlowerPropGuid = ObjectGuid.InvalidObjectGuid;
                }
                // Base cleanup runs last, after the prop is gone.
                base.Cleanup();
            }
        }

        // Giving a gift from the inventory: the target's liking of the giver and its
        // traits decide whether it is welcome.
        public class GiveGift : Interaction<Sim, Sim>
        {
            /// <summary>
            /// Lets an inventory object decide whether the giver may give it; such objects are
            /// allowed even when non-purgeable.
            /// </summary>
            public interface IGiveGiftCustomTest
            {
                bool CanBeGivenAsGift(Sim giver);
            }

            /// <summary>
            /// +10 liking when accepted.
            /// </summary>
            public static float kLikingChangeOnAccept = 10f;
            /// <summary>
            /// -5 liking when refused.
            /// </summary>
            public static float kLikingChangeOnReject = -5f;
            public static readonly InteractionDefinition Singleton = new Definition();
            /// <summary>
            /// Set by Run to GiveGiftObjectVersion.Singleton.
            /// </summary>
            public InteractionDefinition Gift;
            /// <summary>
            /// The object to give; GiveGiftObjectVersion presets it, otherwise Run picks the first
            /// eligible inventory object.
            /// </summary>
            public GameObject GiftObject;
            /// <summary>
            /// Written by CalculateAcceptReject, read by DoAcceptReject and returned by Run.
            /// </summary>
            public bool Accepted;

            [DoesntRequireTuning]
            public class Definition : InteractionDefinition<Sim, Sim, GiveGift>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Offered toward another sim only when the actor holds at least one giftable
                    // object.
                    return a != target && DoesGiftForTargetSimExist(a, target);
                }

                public static bool DoesGiftForTargetSimExist(Sim actor, Sim target)
                {
                    return FindGift(actor, target) != null;
                }
            }

            /// <summary>
            /// Scans the actor's inventory and returns the first object passing
            /// CanObjectBeGivenAsGift, or null with no inventory or no match; the inventory check
            /// is off because the objects come from it.
            /// </summary>
            public static GameObject FindGift(Sim actor, Sim target)
            {
                if (actor.Inventory == null)
                {
                    return null;
                }
                foreach (GameObject obj in actor.Inventory.FindAll<GameObject>(false))
                {
                    if (CanObjectBeGivenAsGift(actor, target, obj, false))
                    {
                        return obj;
                    }
                }
                return null;
            }

            public static bool CanObjectBeGivenAsGift(Sim actor, Sim target, GameObject obj, bool checkInventory)
            {
                // && binds tighter than ||: rejected are null, sims, and non-purgeable objects
                // that do not implement IGiveGiftCustomTest.
                if (obj == null || obj is Sim || obj is INonPurgeableFromNPCInventory && !(obj is IGiveGiftCustomTest))
                {
                    return false;
                }
                IGiveGiftCustomTest custom = obj as IGiveGiftCustomTest;
                // An object with a custom test is refused when that test says no.
                if (custom != null && !custom.CanBeGivenAsGift(actor))
                {
                    return false;
                }
                // With checkInventory the actor must hold the object; GiveGiftObjectVersion passes
                // true, FindGift passes false.
                return !checkInventory || (actor != null && actor.Inventory != null && actor.Inventory.Contains(obj));
            }

            public static string GiveGiftLocalizeString(bool isFemale, string name, params object[] parameters)
            {
                // Prefixes the name with the GiveGift key path and localizes it for the given
                // gender.
                return Localization.LocalizeString(isFemale, "Gameplay/Actors/Sim/GiveGift:" + name, parameters);
            }

            /// <summary>
            /// Decides acceptance from liking and traits and stores it on the interaction when one
            /// is given.
            /// </summary>
            public static bool CalculateAcceptReject(Sim actor, Sim target, GiveGift interaction)
            {
                Relationship r = Relationship.Get(actor, target, true);
                // Relationship.Get is asked to create the relationship; if it still returns null,
                // liking 0 is used.
                float liking = r != null ? r.LTR.Liking : 0f;
                // Parsed as (liking >= 0 and not Grumpy) or liking >= 50. Liking 20: accepted
                // unless grumpy; liking 60: accepted even if grumpy; liking -10: refused.
                bool accepted = liking >= 0f && !target.HasTrait(TraitNames.Grumpy) || liking >= 50f;
                if (interaction != null)
                {
                    interaction.Accepted = accepted;
                }
                return accepted;
            }

            public static void DoAcceptReject(Sim actor, Sim target, GiveGift interaction)
            {
                // With an interaction the stored Accepted is used, so CalculateAcceptReject must
                // run first, as Run does; without one the result is computed here.
                bool accepted = interaction != null ? interaction.Accepted : CalculateAcceptReject(actor, target, null);
                Relationship r = Relationship.Get(actor, target, true);
                if (accepted)
                {
                    GameObject gift = interaction != null ? interaction.GiftObject : FindGift(actor, target);
                    // The gift moves only when it leaves the giver's inventory; the liking gain
                    // applies even when no gift moved.
                    if (gift != null && actor.Inventory.TryToRemove(gift))
                    {
                        target.TryAddObjectToInventory(gift);
                    }
                    r.LTR.UpdateLiking(kLikingChangeOnAccept);
                }
                else
                {
                    r.LTR.UpdateLiking(kLikingChangeOnReject);
                }
            }

            protected override bool Run()
            {
                // A preset GiftObject is kept.
                GiftObject = GiftObject ?? FindGift(Actor, Target);
                // No gift, or a failed route to social range, fails before anything is decided.
                if (GiftObject == null || !Actor.RouteToDynamicObjectRadius(Target, Actor.GetSocialRadiusWith(Target)))
                {
                    return false;
                }
                Gift = GiveGiftObjectVersion.Singleton;
                CalculateAcceptReject(Actor, Target, this);
                DoAcceptReject(Actor, Target, this);
                // A refused gift makes the interaction return false.
                return Accepted;
            }
        }

        /// <summary>
        /// Object-targeted entry to gift giving: it checks the object and queues GiveGift for the
        /// recipient with that object preset.
        /// </summary>
        public sealed class GiveGiftObjectVersion : Interaction<Sim, GameObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            public sealed class Definition : InteractionDefinition<Sim, GameObject, GiveGiftObjectVersion>
            {
                /// <summary>
                /// Recipient set on the definition; the shared singleton leaves it null, so its Run
                /// returns false.
                /// </summary>
                public Sim Recipient;

                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Checks the object with checkInventory true, so the actor must hold it.
                    return GiveGift.CanObjectBeGivenAsGift(a, Recipient, target, true);
                }
            }

            protected override bool Run()
            {
                Definition definition = InteractionDefinition as Definition;
                Sim recipient = definition != null ? definition.Recipient : null;
                if (recipient == null)
                {
                    return false;
                }
                // Target first: the recipient is GiveGift's target and this actor the giver;
                // priority, autonomy and the cancel flag carry over.
                GiveGift give = GiveGift.Singleton.CreateInstance(recipient, Actor, GetPriority(), Autonomous, CancellableByPlayer) as GiveGift;
                give.GiftObject = Target;
                return Actor.InteractionQueue.PushAsContinuation(give, true);
            }
        }

        /// <summary>
        /// A human changes its own outfit, by reason and category or to a special outfit key.
        /// </summary>
        public sealed class ChangeClothes : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            /// <summary>
            /// UserRequest by default.
            /// </summary>
            public ClothesChangeReason Reason = ClothesChangeReason.UserRequest;
            /// <summary>
            /// None by default; Special with a nonzero key takes the special-outfit path.
            /// </summary>
            public OutfitCategories Category = OutfitCategories.None;
            public uint SpecialOutfitKey;

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, ChangeClothes>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a == target && ChangeClothes.Test(a, ref greyedOutTooltipCallback);
                }
            }

            /// <summary>
            /// Shared test: a human whose posture and current interaction are not marked
            /// IDisallowClothingChange.
            /// </summary>
            public static bool Test(Sim sim, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return sim.IsHuman && !(sim.Posture is IDisallowClothingChange) && !(sim.CurrentInteraction is IDisallowClothingChange);
            }

            protected override bool Run()
            {
                // Special with key 0 falls through to the normal switch.
                if (Category == OutfitCategories.Special && SpecialOutfitKey != 0)
                {
                    Actor.SwitchToSpecialOutfit(SpecialOutfitKey);
                    return true;
                }
                return Actor.SwitchToOutfitWithSpin(Reason, Category, true);
            }
        }

        /// <summary>
        /// Marker: a posture or current interaction implementing it blocks ChangeClothes.
        /// </summary>
        public interface IDisallowClothingChange
        {
        }

        /// <summary>
        /// Implemented by an interaction queued after Dismount to choose where the rider lands;
        /// Vector3.Invalid keeps the default spot.
        /// </summary>
        public interface IHasCustomDismountLocation
        {
            Vector3 GetDismountLocation(Sim rider, Sim horse, out float distanceAway, ref GameObject footPrintToIgnore);
        }

        /// <summary>
        /// A human bathes a full-size dog; a dog in a bad mood runs off instead.
        /// </summary>
        public sealed class PushBathOnLargeDog : Interaction<Sim, Sim>
        {
            /// <summary>
            /// Run-away range, 4 to 8.
            /// </summary>
            public static float[] kRejectBathRunAwayRadius = new float[] { 4f, 8f };
            public static readonly InteractionDefinition Singleton = new Definition();
            /// <summary>
            /// Optional tub the dog walks to; null means the bath happens where it stands.
            /// </summary>
            public IBathtub Tub;

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, PushBathOnLargeDog>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.IsHuman && target.IsFullSizeDog;
                }
            }

            protected override bool Run()
            {
                if (!Actor.RouteToDynamicObjectRadius(Target, 1.2f))
                {
                    return false;
                }
                // A negative mood value refuses; a MoodValue of exactly 0 accepts, and without a
                // mood manager the bath goes ahead.
                if (Target.MoodManager != null && Target.MoodManager.MoodValue < 0)
                {
                    Target.RouteAway(kRejectBathRunAwayRadius[0], kRejectBathRunAwayRadius[1]);
                    return false;
                }
                if (Tub != null)
                {
                    Target.RouteToObjectRadius(Tub, 1f);
                }
                // Hygiene is set to maximum whether or not the dog reached the tub.
                Target.Motives.SetMax(CommodityKind.Hygiene);
                return true;
            }
        }

        // Feeding a pet a treat is a social; its animation gets the treat prop on setup.
        public class FeedTreat : SocialInteractionA
        {
            /// <summary>
            /// Setup callback wrapping SetupTreat for the treat social.
            /// </summary>
            public static readonly SocialInteractionSetupCallback FeedTreatJazzInit = new SocialInteractionSetupCallback(SetupTreat);

            /// <summary>
            /// Sets the state machine's IsTreat parameter to true; skipped when there is no current
            /// state machine.
            /// </summary>
            private static void SetupTreat(SocialInteractionA social)
            {
                if (social.mCurrentStateMachine != null)
                {
                    social.mCurrentStateMachine.SetParameter("IsTreat", true);
                }
            }

            /// <summary>
            /// Definition for the Feed Treat social that also records whether the treat came from
            /// begging.
            /// </summary>
            public class FeedTreatDefinition : SocialInteractionA.Definition
            {
                public bool FromBegging;

                public FeedTreatDefinition(bool fromBegging)
                    : base("Feed Treat", new string[0], null, false)
                {
                    FromBegging = fromBegging;
                }
            }
        }

        /// <summary>
        /// A horse walks up to a human, shows a thought balloon and waits three minutes.
        /// </summary>
        public sealed class BegForHarvestable : Interaction<Sim, Sim>
        {
            /// <summary>
            /// Two balloon names, one picked at random on each run.
            /// </summary>
            public static string[] kHorseThoughtBalloons = new string[] { "balloon_carrot", "balloon_apple" };
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, BegForHarvestable>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.IsHorse && target.IsHuman;
                }
            }

            protected override bool Run()
            {
                if (!Actor.RouteToDynamicObjectRadius(Target, 1.5f))
                {
                    return false;
                }
                Actor.DisplayIdleThoughtBalloon(RandomUtil.GetRandomObjectFromList(kHorseThoughtBalloons), ThoughtBalloonAxis.kLike, ThoughtBalloonPriority.High, false);
                return !Actor.WaitForExitReason(3f, ExitReason.Default);
            }
        }

        /// <summary>
        /// A pet goes to the door on its own side and scratches for three minutes.
        /// </summary>
        public sealed class PetScratchAtDoor : Interaction<Sim, CommonDoor>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, CommonDoor, PetScratchAtDoor>
            {
                protected override bool Test(Sim a, CommonDoor target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.IsPet;
                }
            }

            // The pet scratches from the side of the door that is in its own room.
            public static Slot GetScratchSlotForDoorInActorsRoom(Sim actor, CommonDoor door)
            {
                // Front is checked before Back; the first side whose first slot lies in the
                // actor's room wins, and RoutingSlot_0 is the fallback.
                foreach (CommonDoor.tSide side in new CommonDoor.tSide[] { CommonDoor.tSide.Front, CommonDoor.tSide.Back })
                {
                    List<Slot> slots = door.GetRoutingSlotsOnSide(side);
                    if (slots.Count > 0 && door.GetRoomIdOfSlot(slots[0], eRoomDefinition.Walls) == actor.RoomId)
                    {
                        return slots[0];
                    }
                }
                return Slot.RoutingSlot_0;
            }

            protected override bool Run()
            {
                if (!Actor.RouteToSlot(Target, GetScratchSlotForDoorInActorsRoom(Actor, Target)))
                {
                    return false;
                }
                return !Actor.WaitForExitReason(3f, ExitReason.Default);
            }
        }

        /// <summary>
        /// An immediate interaction in which a human names a pet of its own household.
        /// </summary>
        public sealed class NamePet : ImmediateInteraction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : ImmediateInteractionDefinition<Sim, Sim, NamePet>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.IsHuman && target.IsPet && target.Household == a.Household;
                }
            }

            // A pet not yet named (young pets carry a placeholder) gets a name from the name list of its
            // species and gender.
            public static void SetupNameForPet(SimDescription pet, bool force)
            {
                // Returns early for a null pet, or, when not forced, for a pet without a
                // PetManager or already named; force skips both checks.
                if (pet == null || (!force && (pet.PetManager == null || pet.PetManager.HasBeenNamed)))
                {
                    return;
                }
                // The name is drawn at random for the pet's gender and species.
                pet.FirstName = SimUtils.GetRandomPetName(pet.IsMale, pet.Species, true);
                if (pet.PetManager != null)
                {
                    pet.PetManager.HasBeenNamed = true;
                }
            }

            protected override bool Run()
            {
                // Force is true, so an already named pet gets a new name too.
                SetupNameForPet(Target.SimDescription, true);
                return true;
            }
        }

        /// <summary>
        /// Offered when the actor holds a toddler book; Run only walks the actor to within one unit
        /// of the target.
        /// </summary>
        public sealed class Sim_ReadToSleep_PickBook : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, Sim_ReadToSleep_PickBook>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return HasBooksToRead(a, target, ref greyedOutTooltipCallback);
                }
            }

            public static bool HasBooksToRead(Sim parent, Sim child, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // True when the first sim's inventory holds a BookToddler.
                return parent != null && parent.Inventory != null && parent.Inventory.Find<Objects.BookToddler>() != null;
            }

            protected override bool Run()
            {
                return Actor.RouteToDynamicObjectRadius(Target, 1f);
            }
        }

        /// <summary>
        /// A teen or older human plays the cheer clip in a ten-minute loop.
        /// </summary>
        public sealed class PracticeSchoolCheer : Interaction<Sim, Sim>
        {
            /// <summary>
            /// Level 3.
            /// </summary>
            public static int kSocialiteUnlockLevelRequired = 3;
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, PracticeSchoolCheer>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.IsHuman && a.SimDescription.TeenOrAbove;
                }
            }

            protected override bool Run()
            {
                return SimInteractionHelper.PlayLoop(this, "a_schoolCheer_x", 10f);
            }
        }

    }
}
