/*
 * Lets Sims react to an object after an event of a given ComeAndSeeType, such as being charred or
 * upgraded. AddComeAndSeeComponent attaches the component, whose AddInteractions registers the
 * ComeAndSee interaction and starts a persisted alarm lasting kAdvertiseDuration hours for that
 * type. Running the interaction routes the Sim near the object and adds it to the reacted list, so
 * Test rejects that Sim afterwards; it then shows a thought balloon and plays a reaction chosen
 * from traits, needs and a seeded roll. When the alarm fires the component is removed, or for
 * Burglar and RepoMan the object is destroyed. Export and import keep the type, the remaining time
 * and the reacted Sims.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.ObjectComponents
{
    /// <summary>
    /// Component stored on a GameObject that holds one ComeAndSeeType, the Sims who already
    /// reacted, and the alarm that ends advertising.
    /// </summary>
    public class ComeAndSeeComponent : DynamicObjectComponent
    {
        /// <summary>
        /// AddInteractions indexes this by the ComeAndSeeType value cast to int, so it needs one
        /// entry per type in the listed order; e.g. a Charred object advertises for 24 Sim hours.
        /// </summary>
        [Tunable, TunableComment("Number of Sim hours that an object will advertise 'ComeAndSee' (per ComeAndSee Type, from the moment that Type state is entered).  Format: (AddedFromCatalog, Charred, Burglar, RepoMan, Upgraded, Meteorite, NewMinorPet).")]
        private static float[] kAdvertiseDuration = { 12f, 24f, 24f, 24f, 24f, 24f, 12f };

        public sealed class ComeAndSee : Interaction<Sim, GameObject>
        {
            private const string sLocalizationKey = "Gameplay/ObjectComponents/ComeAndSeeComponent/ComeAndSee";
            
            public sealed class Definition : InteractionDefinition<Sim, GameObject, ComeAndSee>
            {
                /// <summary>
                /// Picks a label by the component's type; a missing component or an unmatched type
                /// leaves result empty, which falls back to the shared view-object string.
                /// </summary>
                protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair interaction)
                {
                    string result = "";
                    ComeAndSeeComponent comeAndSee = target.ComeAndSee;
                    if (comeAndSee != null)
                    {
                        switch (comeAndSee.ComeAndSeeType)
                        {
                            case ComeAndSeeType.AddedFromCatalog:
                                result = LocalizeString("ReactToObjectAddedFromCatalog");
                                break;
                            case ComeAndSeeType.Charred:
                                result = LocalizeString("ReactToCharredObject");
                                break;
                            case ComeAndSeeType.Burglar:
                                result = LocalizeString("ReactToObjectStolenByBurglar");
                                break;
                            case ComeAndSeeType.RepoMan:
                                result = LocalizeString("ReactToObjectTakenByRepoMan");
                                break;
                            case ComeAndSeeType.Upgraded:
                                result = LocalizeString("ReactToUpgrade");
                                break;
                            case ComeAndSeeType.Meteorite:
                                result = LocalizeString("ReactToMeteorite");
                                break;
                            case ComeAndSeeType.NewMinorPet:
                                result = LocalizeString("ReactToNewMinorPet");
                                break;
                            default:
                                break;
                        }
                    }

                    if (String.IsNullOrEmpty(result))
                    {
                        result = StringTable.GetLocalizedString("Gameplay/InteractionsShared/ViewObjects:ViewObject");
                    }

                    return result;
                }

                /// <summary>
                /// Offers the interaction only when the object is on the actor's home lot, is not
                /// parented to the actor, still carries the component, and the actor is not yet in
                /// SimsReacted. Cats skip sprinklers, and objects implementing IHasComeAndSeeTest
                /// can veto it.
                /// </summary>
                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target == null)
                    {
                        return false;
                    }

                    // An object whose Parent is the actor itself is not offered to that actor.
                    if (target.Parent == a)
                    {
                        return false;
                    }

                    // Objects off the actor's home lot are never offered, so Sims react only to
                    // objects on their own home lot.
                    if (target.LotCurrent != a.LotHome)
                    {
                        return false;
                    }

                    ComeAndSeeComponent comeAndSee = target.ComeAndSee;
                    if (comeAndSee == null)
                    {
                        return false;
                    }

                    // This check limits each Sim to one reaction per component; RunFromInventory
                    // adds the actor to the list before reacting.
                    if (comeAndSee.SimsReacted.Contains(a))
                    {
                        return false;
                    }

                    if ((target is ISprinkler) && (a.IsCat))
                    {
                        return false;
                    }

                    // Objects can add their own rule by implementing IHasComeAndSeeTest, and
                    // returning false there hides the interaction.
                    IHasComeAndSeeTest obj = target as IHasComeAndSeeTest;
                    if (obj != null)
                    {
                        if (!obj.ShouldComeAndSeeBeAllowed())
                        {
                            return false;
                        }
                    }

                    return true;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();


            /// <summary>
            /// Run uses these as the min and max distance from the object unless the target
            /// supplies its own through ICustomComeAndSeeRadius.
            /// </summary>
            [Tunable, TunableComment("Range in meters (tiles) that Sim will route to in order to play reaction.  Format: (Min, Max).")]
            private static float[] kRouteRange = { 0.5f, 2f };

            /// <summary>
            /// GetReactionType compares this against a roll from 0 to 99, so 80 means 80 of the 100
            /// possible rolls take the first branch.
            /// </summary>
            [Tunable, TunableComment("Chance of a positive reaction assuming none of the 'automatically positive' scenarios (e.g. object can increase a skill the sim has, etc.) apply.  Range: 0 to 100")]
            private static int kChancePositiveReaction = 80;
            
            [Tunable, TunableComment("Range: 0 to 1.  If an object fulfills a need that the Sim has (i.e. above this threshold) then they will be hard-coded to react positively (assuming a good thing happened to the object, or react negatively if bad thing happened to the object).  This number is a normalized value of the difference between the current value of a Sim's motive and the max value of that motive.  Important: this value depends on the shape of the motive curves for each motive (so if a motive curve doesn't dip very low at its min y value then it's possible that motive can never be low enough to pass this threshold, thus that motive can never trigger this short circuit reaction).")]
            private static float kNormalizedCommodityThreshold = 0.4f;
            
            [Tunable, TunableComment("Range: -100 to 100.")]
            private static float kHighEnvironmentScoreThreshold = 70f;

            /// <summary>
            /// ComeAndSeeScoringFunction looks this up by the type's integer value, so it needs one
            /// entry per type, like kAdvertiseDuration.
            /// </summary>
            [Tunable, TunableComment("Autonomy scoring multiplier per ComeAndSee type.  Use 1.0 to use standard autonomy value, 1.5 for 50% higher, etc.  Format: (AddedFromCatalog, Charred, Burglar, RepoMan, Upgraded, Meteorite, NewMinorPet).")]
            private static float[] kAutonomyScoringMultiplier = new float[] { 1f, 1f, 1f, 1f, 1f, 1f, 1f };
            
            /// <summary>
            /// GetReactionType draws from these two pools; which pool a Sim gets depends on the
            /// event type and the checks it passes.
            /// </summary>
            private static ReactionTypes[] kPositiveReactions = new ReactionTypes[] { ReactionTypes.Excited, ReactionTypes.Cheer };
            private static ReactionTypes[] kNegativeReactions = new ReactionTypes[] { ReactionTypes.Angry, ReactionTypes.Cry };

            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString("Gameplay/ObjectComponents/ComeAndSeeComponent/ComeAndSee:" + name, parameters);
            }

            /// <summary>
            /// Returns kAutonomyScoringMultiplier for the target's type as the score, or 1 when the
            /// target is not a GameObject or has no component.
            /// </summary>
            [ScoringFunction]
            public static float ComeAndSeeScoringFunction(Sim Actor, InteractionObjectPair interactionObjectPair)
            {
                float val = 1f;

                GameObject go = interactionObjectPair.Target as GameObject;
                if (go != null)
                {
                    ComeAndSeeComponent comeAndSee = go.ComeAndSee;
                    if (comeAndSee != null)
                    {
                        val = kAutonomyScoringMultiplier[(int)comeAndSee.ComeAndSeeType];
                    }
                }

                return val;
            }

            public override ThumbnailKey GetIconKey()
            {
                // ComeAndSeeObject targets supply their own thumbnail for the interaction icon;
                // other targets use the base icon.
                ComeAndSeeObject csObj = Target as ComeAndSeeObject;
                if (csObj != null)
                {
                    return csObj.ThumbnailKey;
                }

                return base.GetIconKey();
            }

            /// <summary>
            /// True when the actor's dreams-and-promises manager reports that the target satisfies
            /// any dream; a Sim without a manager gets false.
            /// </summary>
            private bool FulfillsDreamOrPromiseSimHas()
            {
                if (Actor.DreamsAndPromisesManager != null)
                {
                    if (Actor.DreamsAndPromisesManager.ObjectSatisfiesAnyDream(Target, false))
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// The comparison is strict: an environment score of exactly 70 does not count.
            /// </summary>
            private bool HighEnvironmentScore()
            {
                if (Target.GetEnvironmentScore(Actor) > kHighEnvironmentScoreThreshold)  // Range: -100 to 100.
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Walks every output commodity of every interaction on the target and returns true as
            /// soon as one is desired above kNormalizedCommodityThreshold; e.g. 0.55 passes the
            /// default 0.4, but 0.4 itself does not.
            /// </summary>
            private bool FulfillsNeedSimHas()
            {
                foreach (InteractionObjectPair pair in Target.Interactions)
                {
                    if ((pair.Tuning != null) && (pair.Tuning.mTradeoff != null))
                    {
                        List<CommodityChange> outputs = pair.Tuning.mTradeoff.mOutputs;
                        foreach (CommodityChange change in outputs)
                        {
                            // The ComeAndSee commodity itself is skipped so it is not counted as a
                            // need the object fills.
                            if (change.Commodity != CommodityKind.ComeAndSee)
                            {
                                float val = Actor.Autonomy.InteractionScorer.HowMuchCommoditySetToMaxIsDesiredNormalized(change.Commodity);
                                if (val > kNormalizedCommodityThreshold)  // Range: 0 to 1.
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// Returns on the first output commodity that maps to a skill, giving whether that
            /// skill is player-visible for the actor. Once such an output is found, later outputs
            /// and interactions are not examined.
            /// </summary>
            private bool IncreasesSkillSimHas()
            {
                foreach (InteractionObjectPair pair in Target.Interactions)
                {
                    if ((pair.Tuning != null) && (pair.Tuning.mTradeoff != null))
                    {
                        List<CommodityChange> outputs = pair.Tuning.mTradeoff.mOutputs;
                        foreach (CommodityChange change in outputs)
                        {
                            SkillNames val;
                            // SkillManager.SkillCommodityMap maps CommodityKind to SkillNames:
                            bool res = SkillManager.SkillCommodityMap.TryGetValue(change.Commodity, out val);
                            if (res)
                            {
                                // True if an object increases a skill that the Sim can see (and thus cares about):
                                return Actor.SkillManager.IsPlayerVisible(val);
                            }
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// Checks run in a fixed order and the first match wins: pets, Snob, Frugal,
            /// Hydrophobic, AntiTV, then the four fulfillment checks, then the seeded roll.
            /// </summary>
            private ReactionTypes GetReactionType()
            {
                // negativeTouch stays true for AddedFromCatalog, Upgraded, Meteorite and
                // NewMinorPet and turns false for Charred, Burglar and RepoMan. Below, a true
                // value maps the favourable outcome to kPositiveReactions, and a false value maps
                // it to kNegativeReactions.
                bool negativeTouch = true;
                ComeAndSeeComponent comeAndSee = Target.ComeAndSee;
                if ((comeAndSee.ComeAndSeeType == ComeAndSeeType.Charred) || (comeAndSee.ComeAndSeeType == ComeAndSeeType.Burglar) || (comeAndSee.ComeAndSeeType == ComeAndSeeType.RepoMan))
                {
                    negativeTouch = false;
                }

                // Pet: always Check Out:
                if (Actor.IsPet)
                {
                    return ReactionTypes.CheckOut;
                }

                // Snob: hard-coded to critically reject from a certain value threshold:
                if (Actor.HasTrait(TraitNames.Snob))
                {
                    // Applies only while negativeTouch is true, so a Snob facing a charred or
                    // stolen object falls through to the later checks.
                    if (negativeTouch)
                    {
                        if (Target.Value <= TraitTuning.SnobTraitMinimumValueForApproval)
                        {
                            return ReactionTypes.SnobbyReject;
                        }
                    }
                }

                // Frugal: sighs/cries from a certain value threshold:
                if (Actor.HasTrait(TraitNames.Frugal))
                {
                    // Only catalog-added objects whose Value reaches FrugalTraitValueForSigh make
                    // a Frugal Sim cry; other types fall through.
                    if (comeAndSee.ComeAndSeeType == ComeAndSeeType.AddedFromCatalog)
                    {
                        if (Target.Value >= TraitTuning.FrugalTraitValueForSigh)
                        {
                            return ReactionTypes.Cry;
                        }
                    }
                }

                // Hydrophobic: randomly negatively reacts always to pools:
                if (Actor.HasTrait(TraitNames.Hydrophobic))
                {
                    // Hydrophobic and AntiTV use the same negativeTouch mapping as the general
                    // case but skip the fulfillment checks and the seeded roll.
                    if (Target is Pool)
                    {
                        if (negativeTouch)
                        {
                            return kNegativeReactions[RandomUtil.GetInt(kNegativeReactions.Length - 1)];
                        }
                        else
                        {
                            return kPositiveReactions[RandomUtil.GetInt(kPositiveReactions.Length - 1)];
                        }
                    }
                }

                // Anti TV: randomly negatively reacts always to TVs:
                if (Actor.HasTrait(TraitNames.AntiTV))
                {
                    if (Target is ITelevision)
                    {
                        if (negativeTouch)
                        {
                            return kNegativeReactions[RandomUtil.GetInt(kNegativeReactions.Length - 1)];
                        }
                        else
                        {
                            return kPositiveReactions[RandomUtil.GetInt(kPositiveReactions.Length - 1)];
                        }
                    }
                }

                // Sim already fulfills needs in some way (e.g. sim has the skills to use it, or has high enough need levels, etc.):
                if (IncreasesSkillSimHas() || FulfillsNeedSimHas() || HighEnvironmentScore() || FulfillsDreamOrPromiseSimHas())
                {
                    // Reached when any helper above is true. They are evaluated in order and stop
                    // at the first true one, and negativeTouch then picks the pool as in the
                    // seeded roll's first branch.
                    if (negativeTouch)
                    {
                        return kPositiveReactions[RandomUtil.GetInt(kPositiveReactions.Length - 1)];
                    }
                    else
                    {
                        return kNegativeReactions[RandomUtil.GetInt(kNegativeReactions.Length - 1)];
                    }
                }

                // Seeded from the actor's object id plus the hash of the target's catalog name, so
                // the same Sim facing the same catalog object gets the same roll on repeated
                // calls. Only the pick within the chosen pool uses RandomUtil and can vary.
                Random r = new Random((int)Actor.ObjectId.mValue + Target.CatalogName.GetHashCode());
                int chance = r.Next(0, 100);
                // With the default 80, a roll of 79 takes this branch and a roll of 80 takes the
                // else branch.
                if (chance < kChancePositiveReaction)
                {
                    if (negativeTouch)
                    {
                        return kPositiveReactions[RandomUtil.GetInt(kPositiveReactions.Length - 1)];
                    }
                    else
                    {
                        return kNegativeReactions[RandomUtil.GetInt(kNegativeReactions.Length - 1)];
                    }
                }
                else
                {
                    if (negativeTouch)
                    {
                        return kNegativeReactions[RandomUtil.GetInt(kNegativeReactions.Length - 1)];
                    }
                    else
                    {
                        return kPositiveReactions[RandomUtil.GetInt(kPositiveReactions.Length - 1)];
                    }
                }

            }

            /// <summary>
            /// Routes only when the actor is farther than maxRadius and the target is not in an
            /// inventory. A failed route returns false before any reaction; a Sim already close, or
            /// an inventory target, goes straight to RunFromInventory.
            /// </summary>
            protected override bool Run()
            {
                float minRadius = kRouteRange[0];
                float maxRadius = kRouteRange[1];

                ICustomComeAndSeeRadius obj = Target as ICustomComeAndSeeRadius;
                // Custom radii replace both bounds, and maxRadius also decides when the Sim is
                // close enough to skip routing.
                if (obj != null)
                {
                    minRadius = obj.MinComeAndSeeRadius;
                    maxRadius = obj.MaxComeAndSeeRadius;
                }

                // Only plan the route if not already near the target:
                if (!GlobalFunctions.ObjectsWithinRadiusOfEachOther(Actor, Target, maxRadius) && (!(Target.InInventory)))
                {
                    // Pools are reached with RouteToEdge instead of a radial route around their
                    // position.
                    if (Target is Pool)
                    {
                        Pool p = Target as Pool;
                        if (p != null)
                        {
                            if (!p.RouteToEdge(Actor))
                            {
                                return false;
                            }
                        }
                    }
                    else
                    {
                        Route route = Actor.CreateRoute();
                        // Plans to a point between minRadius and maxRadius from the object, on its
                        // lot and in its room, preferring the nearest spot and facing the object.
                        route.PlanToPointRadialRange(Target.Position, minRadius, maxRadius, RouteDistancePreference.PreferNearestToRouteOrigin, RouteOrientationPreference.TowardsObject, Target.LotCurrent.LotId, new int[]{Target.RoomId});
                        if (!Actor.DoRoute(route))
                        {
                            return false;
                        }
                    }
                }

                // Both the routed path and the inventory path share this reaction code.
                return RunFromInventory();
            }

            protected override bool RunFromInventory()
            {
                // Rejects a missing target, or one whose ObjectId is invalid, before anything is
                // recorded.
                if ((Target == null) || (Target.ObjectId == ObjectGuid.InvalidObjectGuid))
                {
                    return false;
                }

                ComeAndSeeObject obj = Target as ComeAndSeeObject;
                ThumbnailKey iconKey;
                if (obj != null)
                {
                    iconKey = obj.ThumbnailKey;
                }
                else
                {
                    // Targets that are not ComeAndSeeObject fall back to their thought balloon
                    // thumbnail.
                    iconKey = Target.GetThoughtBalloonThumbnailKey();
                }

                // Without a valid thumbnail the interaction ends before the Sim is marked as
                // reacted, so Test can offer it again.
                if (iconKey == ThumbnailKey.kInvalidThumbnailKey)
                {
                    return false;
                }

                ComeAndSeeComponent comeAndSee = Target.ComeAndSee;
                if (comeAndSee == null)
                {
                    return false;
                }

                // Recorded before entry and before the reaction, so Test rejects this Sim for this
                // component from here on.
                comeAndSee.AddSimReacted(Actor);

                // StandardEntry and BeginCommodityUpdates pair with EndCommodityUpdates and
                // StandardExit at the end of the method.
                StandardEntry();
                BeginCommodityUpdates();
                ComeAndSeeType csType = Target.ComeAndSee.ComeAndSeeType;

                // Request thoughtballoon:
                ThoughtBalloonManager.BalloonData tbData = null;
                // AddedFromCatalog, Upgraded, Meteorite and NewMinorPet show the thumbnail alone;
                // the three event types below add a second icon beside it.
                switch (csType)
                {
                    case ComeAndSeeType.AddedFromCatalog:
                    case ComeAndSeeType.Upgraded:
                    case ComeAndSeeType.Meteorite:
                    case ComeAndSeeType.NewMinorPet:
                        tbData = new ThoughtBalloonManager.BalloonData(iconKey);
                        break;

                    // Flames: main balloon is the original thumbnail and the supplement is flames:
                    case ComeAndSeeType.Charred:
                        tbData = new ThoughtBalloonManager.DoubleBalloonData(iconKey, "balloon_flames");
                        break;

                    // Burglar: main balloon is the original thumbnail and the supplement is a burglar:
                    case ComeAndSeeType.Burglar:
                        tbData = new ThoughtBalloonManager.DoubleBalloonData(iconKey, "balloon_burglar");
                        break;

                    // Repo Man: main balloon is the original thumbnail and the supplement is cash:
                    case ComeAndSeeType.RepoMan:
                        tbData = new ThoughtBalloonManager.DoubleBalloonData(iconKey, "balloon_cash");
                        break;

                    default:
                        tbData = new ThoughtBalloonManager.BalloonData(iconKey);
                        break;
                }

                if (tbData != null)
                {
                    Actor.ThoughtBalloonManager.ShowBalloon(tbData);
                }

                // The reaction is computed after the event balloon is shown; the Frugal money
                // balloon then follows at High priority before the reaction plays.
                ReactionTypes reaction = GetReactionType();

                // Frugal sims also exhibit a "Money" balloon:
                if (Actor.HasTrait(TraitNames.Frugal))
                {
                    ThoughtBalloonManager.BalloonData moneyData = ThoughtBalloonManager.GetBalloonData("Money", Actor);
                    moneyData.mPriority = ThoughtBalloonPriority.High;

                    Actor.ThoughtBalloonManager.ShowBalloon(moneyData);
                }

                Actor.PlayReaction(reaction, Target, ReactionSpeed.ImmediateWithoutOverlay);

                EndCommodityUpdates(true);
                StandardExit();

                return true;
            }
        }

        /// <summary>
        /// These are the property keys under which ExportContent writes, and ImportContent reads,
        /// each saved value; both sides must use the same key.
        /// </summary>
        private const uint kComeAndSeeType = 0x7ACE1D7;
        private const uint kAlarmTimeMinutes = 0x7ACE1FB;
        private const uint kSimsReacted = 0x7ACE1FF;
        private ComeAndSeeType mComeAndSeeType;
        /// <summary>
        /// kInvalidHandle marks that no alarm exists; AddInteractions and Dispose test it to create
        /// the alarm or to remove it.
        /// </summary>
        private AlarmHandle mComeAndSeeTimeExpiredAlarmHandle = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// Holds the Sims that already reacted; AddSimReacted keeps duplicates out.
        /// </summary>
        private List<Sim> mSimsReacted = new List<Sim>();

        public override Type BaseType
        {
            get
            {
                return typeof(ComeAndSeeComponent);
            }
        }

        public ComeAndSeeType ComeAndSeeType
        {
            get
            {
                return mComeAndSeeType;
            }
        }

        public List<Sim> SimsReacted
        {
            get
            {
                return mSimsReacted;
            }
        }

        private ComeAndSeeComponent()
        {
        }

        public ComeAndSeeComponent(GameObject o)
            : base(o)
        {
        }

        /// <summary>
        /// Stores the event type, which selects the label, advertise duration, score multiplier,
        /// balloon and reaction pool.
        /// </summary>
        public ComeAndSeeComponent(GameObject o, ComeAndSeeType csType)
            : base(o)
        {
            mComeAndSeeType = csType;
        }

        /// <summary>
        /// The alarm is created only when none exists, so repeated calls do not start a second
        /// alarm.
        /// </summary>
        public override void AddInteractions()
        {
            base.AddInteractions();
            Owner.AddInteraction(ComeAndSee.Singleton);

            if (mComeAndSeeTimeExpiredAlarmHandle == AlarmHandle.kInvalidHandle)
            {
                float waitTime = kAdvertiseDuration[(int)mComeAndSeeType];
                // Persisted with the save; ExportContent also stores its remaining minutes so that
                // ImportContent can reset it.
                mComeAndSeeTimeExpiredAlarmHandle = Owner.AddAlarm(waitTime, TimeUnit.Hours, ComeAndSeeTimeExpiredAlarmHandler, "ComeAndSeeTimeExpiredAlarm", AlarmType.AlwaysPersisted);
            }
        }

        /// <summary>
        /// Removes the alarm and resets the handle first, then removes the interaction from the
        /// owner.
        /// </summary>
        public override void Dispose()
        {
            if (mComeAndSeeTimeExpiredAlarmHandle != AlarmHandle.kInvalidHandle)
            {
                Owner.RemoveAlarm(mComeAndSeeTimeExpiredAlarmHandle);
                mComeAndSeeTimeExpiredAlarmHandle = AlarmHandle.kInvalidHandle;
            }

            Owner.RemoveInteractionByType(ComeAndSee.Singleton);
            base.Dispose();
        }

        public void AddSimReacted(Sim sim)
        {
            if (!mSimsReacted.Contains(sim))
            {
                mSimsReacted.Add(sim);
            }
        }

        /// <summary>
        /// Burglar and RepoMan return false, which makes the alarm handler destroy such objects
        /// instead of only dropping the component.
        /// </summary>
        public static bool IsComeAndSeeTypeInWorld(ComeAndSeeType csType)
        {
            return ((csType != ComeAndSeeType.Burglar) && (csType != ComeAndSeeType.RepoMan));
        }

        /// <summary>
        /// Returns without change for a null object, while edit-in-game mode is active, or for an
        /// AddedFromCatalog event on a Build/Buy placed object. Otherwise any existing component,
        /// whatever its type, is removed before the new one is added.
        /// </summary>
        public static void AddComeAndSeeComponent(GameObject gameObj, ComeAndSeeType csType)
        {
            if (gameObj == null)
            {
                return;
            }

            // In edit LotObjects mode (i.e. inside build mode but switched to Object mode) objects are loaded/unloaded so this method is invalid:
            if (Sims3.SimIFace.Environment.HasEditInGameModeSwitch)
            {
                return;
            }

            // Objects placed by players in Build/Buy mode should not trigger the "Come and See" feature:
            if (csType == ComeAndSeeType.AddedFromCatalog)
            {
                uint catalogFlags, buildFlags;
                ulong moreBuild, funFlags;
                if (gameObj.GetBuildBuyCategoryFlags(out catalogFlags, out buildFlags, out moreBuild, out funFlags))
                {
                    // Bit 30:  Build/Buy placed.
                    if ((buildFlags & 0x40000000u) != 0)
                    {
                        return;
                    }
                }
            }

            // Removing first means the new type replaces the old one; e.g. an upgraded object that
            // is later charred ends up with only Charred.
            if (gameObj.ComeAndSee != null)
            {
                gameObj.RemoveComponent<ComeAndSeeComponent>();
            }
            
            gameObj.AddComponent<ComeAndSeeComponent>(csType);
        }

        /// <summary>
        /// Removes the component only when its current type matches csType, so a later event of
        /// another type keeps its component.
        /// </summary>
        public static void RemoveComeAndSeeComponent(GameObject gameObj, ComeAndSeeType csType)
        {
            ComeAndSeeComponent cs = gameObj.ComeAndSee;
            if ((cs != null) && (cs.ComeAndSeeType == csType))
            {
                gameObj.RemoveComponent<ComeAndSeeComponent>();
            }
        }

        /// <summary>
        /// Runs when the advertise time runs out; e.g. a RepoMan object is destroyed, while a
        /// Charred object only loses the component.
        /// </summary>
        private void ComeAndSeeTimeExpiredAlarmHandler()
        {
            if (Owner == null)
            {
                return;
            }

            if (!IsComeAndSeeTypeInWorld(ComeAndSeeType))
            {
                Owner.Destroy();
            }
            else
            {
                Owner.RemoveComponent<ComeAndSeeComponent>();
            }
        }

        /// <summary>
        /// Writes nothing of its own if the base export fails. Otherwise it saves the type as a
        /// byte, the alarm's remaining time in minutes, and each reacted Sim as its index in
        /// objIdTable.
        /// </summary>
        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            if (base.ExportContent(resKeyTable, objIdTable, writer))
            {
                writer.WriteByte(kComeAndSeeType, (byte)mComeAndSeeType);
                // Save the duration time persistence (since the component has an Alarm that runs a set time from the object entering the world):
                float timeRemaining = Owner.GetTimeLeft(mComeAndSeeTimeExpiredAlarmHandle, TimeUnit.Minutes);
                writer.WriteFloat(kAlarmTimeMinutes, timeRemaining);
                List<int> simsReacted = new List<int>();
                foreach (Sim s in mSimsReacted)
                {
                    simsReacted.Add(objIdTable.GetIndex(s.ObjectId));
                }
                // Written as an int array, so an empty reacted list writes an empty array.
                writer.WriteInt32(kSimsReacted, simsReacted.ToArray());
                return true;
            }

            return false;
        }

        /// <summary>
        /// Mirrors ExportContent: reads the type, then the remaining minutes, then the Sim indices,
        /// mapping each index back through objIdTable.
        /// </summary>
        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            if (base.ImportContent(resKeyTable, objIdTable, reader))
            {
                byte type;
                // A missing entry reads as byte.MaxValue. If the check rejects the type, import
                // reports failure before the alarm or the Sim list is touched.
                reader.ReadByte(kComeAndSeeType, out type, byte.MaxValue);
                if (Enum.IsDefined(typeof(ComeAndSeeType), type))
                {
                    mComeAndSeeType = (ComeAndSeeType)type;
                }
                else
                {
                    return false;
                }

                float timeRemaining;
                // A missing entry reads as 0 minutes, which the next line applies to the existing
                // alarm handle.
                reader.ReadFloat(kAlarmTimeMinutes, out timeRemaining, 0f);

                Owner.SetNewAlarmTime(mComeAndSeeTimeExpiredAlarmHandle, timeRemaining, TimeUnit.Minutes);

                int[] simIndices;
                reader.ReadInt32(kSimsReacted, out simIndices);
                for (int i = 0; i < simIndices.Length; i++)
                {
                    // Sims whose index no longer resolves come back null and are dropped, so the
                    // restored list can be shorter than the saved one.
                    Sim s = GameObject.GetObject<Sim>(objIdTable[simIndices[i]]);
                    if (s != null)
                    {
                        mSimsReacted.Add(s);
                    }
                }

                return true;
            }

            return false;
        }
    }
}
