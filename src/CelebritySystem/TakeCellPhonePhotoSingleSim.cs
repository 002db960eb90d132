/*
 * Runs a single-Sim interaction in which the actor runs up to a celebrity target and snaps a phone
 * photo. Run routes into the tuned range, plays the photo animation, may play a random positive
 * reaction and counts the photo on the target. Cleanup always reports the reaction as positive,
 * and passes whether the photo was actually taken.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.CelebritySystem
{
    internal sealed class TakeCellPhonePhotoSingleSim : Interaction<Sim, Sim>
    {
        /// <summary>
        /// Index 0 is the inner radius and index 1 the outer radius of the band the actor stands
        /// in.
        /// </summary>
        [Tunable]
        [TunableComment("Route range in tiles (meters) that Sims will route to (if not already within this range) before taking a cell phone photo of a Celebrity Sim.  Format: (minRange, maxRange).")]
        private static float[] kRouteRange = new float[] { 0.75f, 3.0f };

        [Tunable]
        [TunableComment("Chance that a Sim who takes a cell phone photo will react positively after taking the photo.  Range: 0 to 1.")]
        private static float kChancePositiveReactionAfterTakePhoto = 1.0f;

        [Tunable]
        [TunableComment("Positive reaction types for after Sim takes photo.  Will randomly choose one of these.")]
        private static ReactionTypes[] kPositiveReactions = new ReactionTypes[] {
            ReactionTypes.Cheer,
            ReactionTypes.Wave,
        };

        private const string kJazzGraphName = "TakeCellPhonePhoto";

        private bool mSimTookPhoto;

        protected override bool Run()
        {
            RequestWalkStyle(Sim.WalkStyle.Run);

            ThoughtBalloonManager.BalloonData bd = new ThoughtBalloonManager.BalloonData(Target.GetThumbnailKey());
            Actor.ThoughtBalloonManager.ShowBalloon(bd);

            bool routeSucceeded = false;
            float distance = Actor.GetDistanceToObject(Target);
            // Inside the open band the actor only turns to face the target. For example, at 2 m it
            // turns, while at 0.5 m or 5 m it routes back into the band.
            if ((kRouteRange[0] < distance) && (distance < kRouteRange[1]))
            {
                routeSucceeded = Actor.RouteTurnToFace(Target.Position);
            }
            else
            {
                routeSucceeded = Actor.RouteToDynamicObjectRadius(Target, kRouteRange[0], kRouteRange[1], null, null);
            }

            // When routing fails, mSimTookPhoto stays false, and Cleanup reports that no photo was
            // taken.
            if (!routeSucceeded)
            {
                // Cannot route to get within optimal range of Celebrity Sim.  Fail out.
                return false;
            }

            EnterStateMachine(kJazzGraphName, "Enter", "x");

            AnimateSim("TakePhoto");

            AnimateSim("Exit");

            mSimTookPhoto = true;

            // With the default chance of 1.0, a reaction always plays, either Cheer or Wave chosen
            // at random.
            if (RandomUtil.RandomChance01(kChancePositiveReactionAfterTakePhoto))
            {
                ReactionTypes reaction = RandomUtil.GetRandomObjectFromList(kPositiveReactions);
                Actor.PlayReaction(reaction, ReactionSpeed.NowOrLater);
            }

            // Update the Sim's data now.
            Target.CelebrityManager.IncrementNumberOfTimesPhotographed();

            return true;
        }

        public override void Cleanup()
        {
            // The positive flag is always true here; only the photo-taken flag varies.
            Target.NotifySimReactedToCelebrityInteraction(Actor, true, mSimTookPhoto, true);
            base.Cleanup();
        }

        public readonly static InteractionDefinition Singleton = new Definition();

        private sealed class Definition : InteractionDefinition<Sim, Sim, TakeCellPhonePhotoSingleSim>
        {
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Uses the same gating as the paired photo social: the common reaction test on the
                // actor and the common interaction test on the pair.
                return CelebrityManager.CelebrityReactionCommonTest(a) && CelebrityManager.CelebrityInteractionsCommonTest(a, target);
            }
        }
    }
}
