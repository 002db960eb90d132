/*
 * Defines nested Terrain interactions for ocean play. JoinOcean and AskToJoinPlayInOcean turn one
 * Sim's solo PlayInOcean into a shared PlayWithInOcean. JoinOcean is run by the joining Sim and
 * continues on that Sim's own queue. AskToJoinPlayInOcean is run by the playing Sim and queues the
 * shared play on the other Sim. Both end the running PlayInOcean and reuse its terrain target.
 * GoAndPlayInOcean finds a swimming point, tests a PlayInOcean definition and runs it inline.
 * PlayInOceanWToodler holds the helpers for playing with a carried toddler: posture recovery, loop
 * timeout, destination and swim-steering cleanup.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.CAS;

namespace Sims3.Gameplay.Core
{
    /// <summary>
    /// Place where Sims place.
    /// </summary>
    public partial class Terrain : GameObject, ICanHaveInvalidObjectId
    {
        /// <summary>
        /// Sim and Toodler Jump in ocean Together.
        /// </summary>
        public partial class PlayInOceanWToodler : SocialInteraction
        {
            /// <summary>
            /// Singleton
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Restores the posture of carrying the toddler.
            /// </summary>
            private void RecoverCarryChildPosture()
            {
                // Acquires a "CarryToddler" state machine with the actor bound as "x" and the
                // toddler target as "y". Both are entered into "Enter" before a
                // CarryingChildPosture is built on that same machine.
                StateMachineClient mStateMachine = StateMachineClient.Acquire(Actor, "CarryToddler");
                mStateMachine.SetActor("x", Actor);
                mStateMachine.SetActor("y", Target);
                mStateMachine.EnterState("x", "Enter");
                mStateMachine.EnterState("y", "Enter");
                CarryingChildPosture postureToSet = new CarryingChildPosture(Actor, Target, mStateMachine);
                // Assigning the posture puts the actor back into carrying the target.
                Actor.Posture = postureToSet;
            }
            /// <summary>
            /// Ends the interaction once the play time has run out.
            /// </summary>
            private void PlayWToddlerDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                // Runs on each loop tick. Once the loop's lifetime reaches kPlayInOceanLoopLength,
                // the Finished exit reason is added to the actor, which stops the loop.
                if (loopData.mLifeTime >= kPlayInOceanLoopLength)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }
            }
            /// <summary>
            /// Only stores the point; nothing here checks that it is reachable or in water.
            /// </summary>
            public void SetDestination(Vector3 destination)
            {
                mDestination = destination;
            }
            /// <summary>
            /// Cleanup
            /// </summary>
            public override void Cleanup()
            {
                // Swim steering is turned off before the jig is released and base cleanup runs, so
                // the actor does not keep routing as a swimmer after the interaction.
                Actor.SimRoutingComponent.SetSteeringOption(Sims3.SimIFace.Route.SteeringOptions.swim, false);

                // The null check lets Cleanup run when no jig was made. Clearing the field stops a
                // second call from destroying it again.
                if(mJig != null)
                {
                    mJig.Destroy();
                    mJig = null;
                }
                base.Cleanup();
            }

            /// <summary>
            /// Definition of PlayInOceanWToodler.
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, Sim, PlayInOceanWToodler>
            {
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    // The localized name is picked by the actor's gender.
                    return Terrain.LocalizeString(actor.IsFemale, "PlayInOceanWToodler");
                }
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // The test always passes; no age, posture or location condition is applied
                    // here.
                    return true;
                }
            }
        }


        /// <summary>
        /// The interaction to join with others to PlayInOcean
        /// </summary>
        private sealed class JoinOcean : Interaction<Sim, Sim>
        {
            ////////////////////////////////
            /// Methods
            ////////////////////////////////
            #region Methods


            protected override bool Run()
            {

                // Joining needs the target to be running PlayInOcean right now. Otherwise Run
                // returns false and nothing is queued.
                PlayInOcean playOcean = Target.CurrentInteraction as PlayInOcean;
                if (playOcean == null)
                {
                    return false;
                }


                // The target's solo play is finished and replaced by a shared PlayWithInOcean. It
                // uses the same terrain target as the solo play, has this actor as its actor and
                // sets mJoinInteraction.
                Target.AddExitReason(ExitReason.Finished);
                PlayWithInOcean.Definition definition = new PlayWithInOcean.Definition();
                definition.mJoinInteraction = true;
                // The new instance takes this interaction's priority, autonomy and cancel flags.
                PlayWithInOcean playWithOcean = definition.CreateInstance(playOcean.Target, Actor, GetPriority(), Autonomous, CancellableByPlayer) as PlayWithInOcean;

                // SelectedObjects names the Sim already playing as the partner.
                playWithOcean.SelectedObjects = new List<object>();
                playWithOcean.SelectedObjects.Add(Target);

                // The shared play is pushed as a continuation, so it follows directly on the
                // joining Sim's own queue.
                Actor.InteractionQueue.PushAsContinuation(playWithOcean, false);

                return true;
            }

            #endregion

            ////////////////////////////////
            /// Member Data
            ////////////////////////////////
            #region Member Data

            new public static readonly InteractionDefinition Singleton = new Definition();

            #endregion

            public new sealed class Definition : InteractionDefinition<Sim, Sim, JoinOcean>
            {
                /// <summary>
                /// Only run if target is playinocean
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    /// prevent selfie
                    if (a == target) return false;

                    // With the self check above, only a different Sim older than a toddler passes,
                    // and only while the target is in PlayInOcean.
                    if (a.SimDescription.ToddlerOrBelow) return false;

                    return (target.CurrentInteraction is PlayInOcean);
                }
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return Terrain.LocalizeString(actor.IsFemale, "JoinPlayInOcean");
                }
            }
        }

        /// <summary>
        /// The interaction to ask a target to join with to PlayInOcean
        /// </summary>
        public class AskToJoinPlayInOcean : ImmediateInteraction<Sim, Sim>
        {
            ////////////////////////////////
            /// Methods
            ////////////////////////////////
            #region Methods

            protected override bool Run()
            {
                // Mirrors JoinOcean with the roles swapped: here the asking Actor must be the one
                // in PlayInOcean.
                PlayInOcean playOcean = Actor.CurrentInteraction as PlayInOcean;
                if (playOcean == null)
                {
                    return false;
                }

                // The asker ends its own solo play. The shared PlayWithInOcean is built for the
                // Target, with the asker as the selected partner.
                Actor.AddExitReason(ExitReason.Finished);
                PlayWithInOcean.Definition definition = new PlayWithInOcean.Definition();
                definition.mJoinInteraction = true;
                // Priority is fixed at UserDirected instead of this interaction's priority.
                PlayWithInOcean playWithOcean = definition.CreateInstance(playOcean.Target, Target, new InteractionPriority(InteractionPriorityLevel.UserDirected), Autonomous, CancellableByPlayer) as PlayWithInOcean;

                playWithOcean.SelectedObjects = new List<object>();
                playWithOcean.SelectedObjects.Add(Actor);

                // AddNext places the shared play next on the Target's queue. It is not a
                // continuation, since the Target is not the Sim running this interaction.
                Target.InteractionQueue.AddNext(playWithOcean);

                return true;
            }

            #endregion

            ////////////////////////////////
            /// Member Data
            ////////////////////////////////
            #region Member Data

            new public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : ImmediateInteractionDefinition<Sim, Sim, AskToJoinPlayInOcean>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Unlike JoinOcean's test, this one has no age check on either Sim.
                    return ((a.CurrentInteraction is PlayInOcean) && (a != target));
                }
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return Terrain.LocalizeString(actor.IsFemale, "AskToJoinPlayInOcean");
                }
            }

            #endregion
        }

        /// <summary>
        /// Goes to the nearest swimming point and plays in the ocean there.
        /// </summary>
        public class GoAndPlayInOcean : Interaction<Sim, Sim>
        {
            public override ThumbnailKey GetIconKey()
            {
                // The icon is a large PNG thumbnail looked up in the EP10 product group.
                return new ThumbnailKey(ResourceKey.CreatePNGKey("w_play_in_ocean", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP10)), ThumbnailSize.Large);
            }
            ////////////////////////////////
            /// Methods
            ////////////////////////////////
            #region Methods

            protected override bool Run()
            {
                Vector3 anotherVector = Vector3.Zero;
                Vector3 vector = Vector3.Zero;

                // The lookup fills two vectors, and only the second is used as the destination. If
                // no point is found, Run returns false before any RouteFailed exit reason is
                // added.
                if (!World.GetNearestSwimmingPoint(Actor.Position, ref vector, ref anotherVector))
                {
                    return false;
                }

                PlayInOcean.Definition definition = new PlayInOcean.Definition();
                // The autonomy flag is set on the definition before both Test and CreateInstance
                // use it.
                definition.mAutonomyCall = true;

                bool result = false;
                GreyedOutTooltipCallback tooltips = null;
                // The parameters pair the definition with Terrain.Singleton, the same target
                // CreateInstance gets below.
                InteractionInstanceParameters mParams = new InteractionInstanceParameters(new InteractionObjectPair(definition, Terrain.Singleton), Actor, GetPriority(), Autonomous, true);


                // Only a passing test creates the PlayInOcean. It gets the swimming point as its
                // destination and runs inline through RunInteraction instead of being queued.
                if (IUtil.IsPass(definition.Test(ref mParams, ref tooltips)))
                {
                    PlayInOcean playInOcean = definition.CreateInstance(Terrain.Singleton, Actor, GetPriority(), Autonomous, CancellableByPlayer) as PlayInOcean;
                    playInOcean.SetDestination(anotherVector);
                    result = playInOcean.RunInteraction();
                }

                // A failed test and a failed run both end here with RouteFailed as the exit
                // reason.
                if (!result)
                {
                    Actor.AddExitReason(ExitReason.RouteFailed);
                }

                return result;
            }

            #endregion

            ////////////////////////////////
            /// Member Data
            ////////////////////////////////
            #region Member Data

            new public static readonly ISoloInteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Test Definition for GoAndPlayInOcean
            /// </summary>
            private sealed class Definition : SoloSimInteractionDefinition<GoAndPlayInOcean>
            {
                /// <summary>
                /// Test for GoAndPlayInOcean
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    Lot currentLot = a.LotCurrent;
                    // Passes on a lot partly in the sea, or on a community lot whose subtype is
                    // the tropical juice bar. For example, a residential lot with no sea part
                    // fails, and so does a community lot of any other subtype.
                    if (currentLot.IsPartiallyInSea || (currentLot.IsCommunityLot && (currentLot.CommercialLotSubType == CommercialLotSubType.kEP13_TropicalJuiceBar)))
                    {
                        return true;
                    }

                    return false;
                }

                /// <summary>
                /// Get Interaction Name
                /// </summary>
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    // The solo play name, chosen by the actor's gender.
                    return Terrain.LocalizeString(actor.IsFemale, "PlaySolo");
                }
            }
            #endregion
        }
    }
}
