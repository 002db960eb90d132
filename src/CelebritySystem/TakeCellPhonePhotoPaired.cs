/*
 * Runs a paired social in which the actor asks a celebrity target to pose for a phone photo. Run
 * syncs both Sims through a two-person social jig, starts the take-photo animation and then
 * branches on IsPhotoAttemptAccepted. On acceptance the target poses. On refusal the target sighs,
 * and a target with a mean trait has its liking pushed below the fight value and fights, while
 * otherwise the actor cries. Every path that reaches the branch counts the photo, and Cleanup
 * reports both outcome flags.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.CelebritySystem
{
    internal sealed class TakeCellPhonePhotoPaired : SocialInteraction
    {
        [Tunable]
        [TunableComment("LTR below which 'take cell phone photo' paired social will be rejected by Celebrity.")]
        private static float kLtrThresholdForReject = -20.0f;

        private const string kJigMedatorName = "CelebPhotoSocialJigTwoPerson";

        private const string kJazzGraphName = "TakeCellPhonePhotoWithPose";

        private const string kInteractionNameLocKeySuffixSimB = "HaveCellPhonePhotoTaken";

        /// <summary>
        /// Subtracted so the liking ends strictly below the fight value instead of on it.
        /// </summary>
        private const float kRelationshipEpsilon = 1.0f;

        /// <summary>
        /// Stays true unless the refusal branch runs, so an early return in Run still reports
        /// acceptance.
        /// </summary>
        private bool mWasPhotoAttemptAccepted = true;

        private bool mSimTookPhoto;

        protected override bool Run()
        {
            if (!SafeToSync())
            {
                return false;
            }

            ThoughtBalloonManager.BalloonData bd = new ThoughtBalloonManager.BalloonData(Target.GetThumbnailKey());
            Actor.ThoughtBalloonManager.ShowBalloon(bd);

            SocialJig = GlobalFunctions.CreateObjectOutOfWorld(kJigMedatorName, ProductVersion.EP3) as SocialJigTwoPerson;

            // Starts the target's SocialInteractionB under a localized name. If that fails, Run
            // returns before StandardEntry.
            if (!BeginSocialInteraction(new SocialInteractionB.Definition(null, CelebrityManager.LocalizeString(Target.IsFemale, kInteractionNameLocKeySuffixSimB), false), true, true))
            {
                return false;
            }

            StandardEntry();
            AcquireStateMachine(kJazzGraphName);
            mCurrentStateMachine.SetActor("x", Actor);
            mCurrentStateMachine.EnterState("x", "Enter Take Photo");

            bool isPhotoAttemptAccepted = IsPhotoAttemptAccepted();
            if (isPhotoAttemptAccepted)
            {
                mCurrentStateMachine.SetActor("y", Target);
                mCurrentStateMachine.EnterState("y", "Enter Pose");

                // Exit both simultaneously and asychronously.
                AnimateNoYield("x", "Exit");
                Animate("y", "Exit");

                mSimTookPhoto = true;
            }
            else
            {
                mWasPhotoAttemptAccepted = false;

                Target.PlaySoloAnimation("a_react_annoyed_sigh_standing_x", false);

                Animate("x", "Exit");

                // Also set on refusal, because the actor still went through the photo animation.
                mSimTookPhoto = true;

                if (Target.TraitManager.HasAnyElement(CelebrityManager.kTraitsForRejectMean))
                {
                    Relationship rel = Relationship.Get(Actor, Target, true);

                    float ltr = rel.CurrentLTRLiking;
                    // Example: with a fight value of -50 and liking of 10, the delta is (-50 - 10)
                    // - 1 = -61, leaving liking at -51. A liking already below the fight value is
                    // left unchanged.
                    if (ltr >= SocialComponent.kFightLikingValue)
                    {
                        float ltrDelta = (SocialComponent.kFightLikingValue - ltr) - kRelationshipEpsilon;
                        rel.LTR.UpdateLiking(ltrDelta);
                    }

                    // A "Fight!" social built between the two Sims is pushed onto the target's
                    // queue as a continuation.
                    SituationSocial.Definition instigation = new SituationSocial.Definition("Fight!", new string[0], null, false);
                    InteractionInstance instance = instigation.CreateInstance(Actor, Target, GetPriority(), false, false);
                    Target.InteractionQueue.PushAsContinuation(instance, true);
                }
                else
                {
                    Actor.PlayReaction(ReactionTypes.Cry, ReactionSpeed.NowOrLater);
                }
            }

            // Update the Sim's data now.
            Target.CelebrityManager.IncrementNumberOfTimesPhotographed();

            StandardExit();

            return true;
        }

        public override void Cleanup()
        {
            // Reports whether the attempt was accepted and whether a photo was taken, and always
            // passes true as the last flag.
            Target.NotifySimReactedToCelebrityInteraction(Actor, mWasPhotoAttemptAccepted, mSimTookPhoto, true);
            base.Cleanup();
        }

        private bool IsPhotoAttemptAccepted()
        {
            // With no relationship at all, the attempt is accepted.
            Relationship relationship = Actor.GetRelationship(Target, false);
            if (relationship != null && relationship.CurrentLTRLiking <= kLtrThresholdForReject)
            {
                return false;
            }

            return true;
        }

        public readonly static InteractionDefinition Singleton = new Definition();

        private sealed class Definition : SocialInteractionDefinition<TakeCellPhonePhotoPaired>
        {
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Requires both the common reaction test on the actor and the common test for the
                // pair.
                return CelebrityManager.CelebrityReactionCommonTest(a) && CelebrityManager.CelebrityInteractionsCommonTest(a, target);
            }
        }
    }
}
