/*
 * Runs an autograph-request social between two Sims under the "Ask for Autograph EP6" name. The
 * scoring function scales autonomous scoring by the target's celebrity level. Test gates
 * availability and CreateInstance builds an AskForAutographEP6. Cleanup runs after the social
 * resolves. On success it adds StarStruck to the actor, increments the target's autograph count
 * and records the ask time that Test's cooldown reads. It then tells the target how the actor
 * reacted, including whether the definition was the broadcaster variant.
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
    public sealed class AskForAutographEP6 : SocialInteractionA
    {
        /// <summary>
        /// Two-entry table of multipliers. The first is used at CelebrityManager.LowestVisibleLevel
        /// and the second at CelebrityManager.HighestLevel.
        /// </summary>
        [Tunable]
        [TunableComment("'Ask for Autograph' is more likely to occur autonomously as the target's Celebrity Level increases. Format: (multiplierAtMinCelebrityLevel, multiplierAtMaxCelebrityLevel). We'll use linear interpolation if target's Celebrity Level is somewhere between the min & max levels. Use 1.0 to have no effect, 1.5 for 50% higher scoring, etc.")]
        public static float[] kInteractionScoringMultipliers = new float[] { 1.0f, 2.5f };

        [ScoringFunction]
        public static float AskForAutographScoringFunction(Sim Actor, InteractionObjectPair interactionObjectPair)
        {
            // Returns 1.0, meaning no effect, for a non-Sim target or a level of 0. Otherwise the
            // multiplier is interpolated linearly from the target's level; with the defaults, the
            // highest level scores 2.5.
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
            // True only for a Succeeded result. It becomes the success flag of the notification at
            // the end.
            bool isSelectable = (mResultCode == SocialResultCode.Succeeded);
            bool isPositiveGreet = false;
            SocialRule targetEffect = mTargetEffect;

            // Both a target effect and a successful result are required before any buff, count or
            // timestamp is applied.
            if (targetEffect != null)
            {
                if (isSelectable)
                {
                    // Applies only when the target is player-controlled and CanSocialize refuses
                    // the pair. The actor is then added to the target's impressed-by list if the
                    // level delta is within kCelebrityLevelDeltaForGreetAccept.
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
                    // The relationship is fetched with the create flag. The timestamp stored on it
                    // starts the cooldown that Test enforces.
                    Relationship restrictedRelationship = Relationship.Get(Actor, Target, true);
                    restrictedRelationship.WhenLastTriedToAskAutograph = SimClock.CurrentTime();

                    CommodityTypes commodityType2 = targetEffectCommodityType;
                    // Friendly is the only commodity treated as a positive greet; every other
                    // value, including Boring and Awkward, leaves it false.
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

            // Reached whether or not the social succeeded. The cast relies on this instance being
            // created through AskForAutographEP6.Definition.
            Target.NotifySimReactedToCelebrityInteraction(Actor, isPositiveGreet, isSelectable, (InteractionDefinition as AskForAutographEP6.Definition).PushedFromBroadcaster);

            base.Cleanup();
        }

        public sealed class Definition : SocialInteractionA.Definition
        {
            /// <summary>
            /// Distinguishes SingletonForBroadcaster (true) from Singleton (false).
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
                SocialInteractionA result = new AskForAutographEP6();
                result.Init(ref parameters);
                return result;
            }


            /// <summary>
            /// Autonomous use is always refused, whatever the scoring function returns.
            /// </summary>
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (isAutonomous)
                {
                    return false;
                }

                // On this installation branch, the target's performance career decides first. No
                // career means refusal, and a level above AutographSocialLevel means immediate
                // acceptance, bypassing the remaining checks.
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

                // Sims in the same household cannot ask each other.
                if (a.Household == target.Household)
                {
                    return false;
                }

                // Looked up without the create flag, so a Sim pair with no relationship skips both
                // the friend-or-romantic refusal and the cooldown.
                Relationship restrictedRelationship = Relationship.Get(a, target, false);
                if (restrictedRelationship != null && restrictedRelationship.AreFriendsOrRomantic())
                {
                    return false;
                }

                // Refuses while fewer than kAskForAutographCooldownTimeInSimHours have passed
                // since the last recorded ask, and supplies a localized cooldown tooltip.
                if (restrictedRelationship != null && (SimClock.ElapsedTime(TimeUnit.Hours, restrictedRelationship.WhenLastTriedToAskAutograph) < CelebrityManager.kAskForAutographCooldownTimeInSimHours))
                {
                    greyedOutTooltipCallback = CreateTooltipCallback(CelebrityManager.LocalizeString(a.IsFemale, "AskForAutographCooldownFail", a));
                    return false;
                }

                return true;
            }

        }

        /// <summary>
        /// Both instances share the EP6 display name and differ only in the broadcaster flag.
        /// </summary>
        public static InteractionDefinition Singleton = new Definition(false, "Ask for Autograph EP6", new string[0], null, false);

        public static InteractionDefinition SingletonForBroadcaster = new Definition(true, "Ask for Autograph EP6", new string[0], null, false);
    }
}
