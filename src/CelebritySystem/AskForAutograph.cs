/*
 * Runs the social in which one Sim asks another for an autograph. The scoring function raises the
 * interaction's score as the target's celebrity level rises. The Definition's Test decides whether
 * the interaction is offered. CreateInstance builds the AskForAutograph instance that runs it.
 * Once the social has resolved, Cleanup gives the actor the StarStruck buff, counts the autograph
 * and stamps the relationship's last-asked time, which Test reads for its cooldown. Cleanup then
 * notifies the target. The two shared definitions differ only in the PushedFromBroadcaster flag,
 * which Cleanup passes on in that notification.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using static Sims3.Gameplay.Careers.Celebrity;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.CelebritySystem
{
    public sealed class AskForAutograph : SocialInteractionA
    {
        /// <summary>
        /// Entry 0 applies at the lowest visible celebrity level and entry 1 at the highest level,
        /// so the array needs at least two entries.
        /// </summary>
        [TunableComment("'Ask for Autograph' is more likely to occur autonomously as the target's Celebrity Level increases. Format: (multiplierAtMinCelebrityLevel, multiplierAtMaxCelebrityLevel). We'll use linear interpolation if target's Celebrity Level is somewhere between the min & max levels. Use 1.0 to have no effect, 1.5 for 50% higher scoring, etc.")]
        [Tunable]
        public static float[] kInteractionScoringMultipliers = new float[] { 1.0f, 2.5f };

        [ScoringFunction]
        public static float AskForAutographScoringFunction(Sim Actor, InteractionObjectPair interactionObjectPair)
        {
            // A target that is not a Sim, or has celebrity level 0, gets a neutral 1.0. Otherwise
            // the level is interpolated linearly: with the default {1.0, 2.5}, a level halfway
            // between the lowest visible and highest levels scores 1.75.
            Sim target = interactionObjectPair.Target as Sim;
            if (target != null)
            {
                uint targetCL = target.CelebrityManager.Level;
                if (targetCL > 0)
                {
                    return MathHelpers.LinearInterpolate(CelebrityManager.LowestVisibleLevel, CelebrityManager.HighestLevel, kInteractionScoringMultipliers[0], kInteractionScoringMultipliers[1], targetCL);
                }
            }
            return 1.0f;
        }

        public override void Cleanup()
        {
            // Holds whether the social result was Succeeded; it is passed as the fourth argument
            // of the notification below.
            bool isSelectable = (mResultCode == SocialResultCode.Succeeded);
            bool isPositiveGreet = false;
            SocialRule targetEffect = mTargetEffect;

            // With no target effect or an unsuccessful result, none of the side effects run, and
            // the notification reports both flags as false.
            if (targetEffect != null)
            {
                if (isSelectable)
                {
                    // A player-controlled target that CanSocialize rejects for this pair may still
                    // be impressed by the actor, provided the actor's level delta to the target is
                    // at most kCelebrityLevelDeltaForGreetAccept.
                    if (Target.IsSelectable && !CelebrityManager.CanSocialize(Actor, Target))
                    {
                        int celebGreetDelta = Actor.CelebrityManager.GetCelebrityLevelDelta(Target.SimDescription);
                        if (celebGreetDelta <= CelebrityManager.kCelebrityLevelDeltaForGreetAccept)
                        {
                            Target.CelebrityManager.AddImpressedBy(Actor.SimDescription, false);
                        }
                    }

                    CommodityTypes targetEffectCommodityType = targetEffect.RHS.STEffectCommodity;
                    Actor.BuffManager.AddElement(BuffNames.StarStruck, Origin.FromSeeingACelebrity);
                    Target.CelebrityManager.IncrementAutographsCount();
                    // Test reads the time written here for its cooldown, so removing this line
                    // removes the cooldown.
                    Relationship restrictedRelationship = Relationship.Get(Actor, Target, true);
                    restrictedRelationship.WhenLastTriedToAskAutograph = SimClock.CurrentTime();

                    CommodityTypes commodityType2 = targetEffectCommodityType;
                    // Only a Friendly effect counts as a positive greet; Boring, Awkward and any
                    // other commodity count as negative.
                    switch (commodityType2)
                    {
                        case CommodityTypes.Friendly:
                            isPositiveGreet = true;
                            break;
                        case CommodityTypes.Boring:
                        case CommodityTypes.Awkward:
                            isPositiveGreet = false;
                            break;
                        default:
                            isPositiveGreet = false;
                            break;
                    }
                }
            }

            // Runs on every path before base.Cleanup. The cast expects the instance's definition
            // to be AskForAutograph.Definition, which both singletons are.
            Target.NotifySimReactedToCelebrityInteraction(Actor, isPositiveGreet, isSelectable, (InteractionDefinition as AskForAutograph.Definition).PushedFromBroadcaster);

            base.Cleanup();
        }


        public sealed class Definition : SocialInteractionA.Definition
        {
            /// <summary>
            /// Set once by the constructor; Cleanup forwards it to
            /// NotifySimReactedToCelebrityInteraction.
            /// </summary>
            public bool PushedFromBroadcaster;

            private Definition()
            {
            }
            public Definition(bool pushedFromBroadcaster, string name, string[] path, ActiveTopic topic, bool initialGreet)
                : base(name, path, topic, initialGreet)
            {
                this.PushedFromBroadcaster = pushedFromBroadcaster;
            }

            protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
            {
                SocialInteractionA result = new AskForAutograph();
                result.Init(ref parameters);
                return result;
            }


            /// <summary>
            /// The checks run in order and the first one that decides ends the test. Autonomous
            /// requests are always refused here.
            /// </summary>
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (isAutonomous)
                {
                    return false;
                }

                // When EP6 is installed without EP3, a target with no performance career is
                // refused. A target whose career level exceeds AutographSocialLevel is accepted at
                // once, which skips the household, relationship and cooldown checks below. Any
                // other target falls through to those checks.
                if (GameUtils.IsInstalled(ProductVersion.EP6) && !GameUtils.IsInstalled(ProductVersion.EP3))
                {
                    if (target.OccupationAsPerformanceCareer == null)
                    {
                        return false;
                    }
                    if (target.OccupationAsPerformanceCareer.Level > target.OccupationAsPerformanceCareer.AutographSocialLevel)
                    {
                        return true;
                    }
                }

                if (!CelebrityManager.CelebrityReactionCommonTest(a))
                {
                    return false;
                }

                if (!target.CelebrityManager.ReactionToCelebrityTypeTest(ReactionToCelebrity.Ep3AskForAutograph))
                {
                    return false;
                }

                if (a.Household == target.Household)
                {
                    return false;
                }

                // Fetched without the create flag. A null result means no relationship exists, and
                // both the friendship check and the cooldown check are then skipped.
                Relationship restrictedRelationship = Relationship.Get(a, target, false);
                if (restrictedRelationship != null && restrictedRelationship.AreFriendsOrRomantic())
                {
                    return false;
                }

                // For example, with a cooldown of 24 sim hours and a last ask 5 hours ago, the
                // interaction is greyed out with the cooldown tooltip.
                if (restrictedRelationship != null && (SimClock.ElapsedTime(TimeUnit.Hours, restrictedRelationship.WhenLastTriedToAskAutograph) < CelebrityManager.kAskForAutographCooldownTimeInSimHours))
                {
                    greyedOutTooltipCallback = CreateTooltipCallback(CelebrityManager.LocalizeString(a.IsFemale, "AskForAutographCooldownFail", a));
                    return false;
                }

                return true;
            }

        }

        /// <summary>
        /// Both definitions carry the same name, empty path, no topic and no initial greet; only
        /// the broadcaster flag differs.
        /// </summary>
        public static InteractionDefinition Singleton = new Definition(false, "Ask for Autograph", new string[0], null, false);

        public static InteractionDefinition SingletonForBroadcaster = new Definition(true, "Ask for Autograph", new string[0], null, false);
    }
}
