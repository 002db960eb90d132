/*
 * Implements the unicorn occult for horses, along with the unicorn's magic abilities and its spawn
 * and removal interactions. The occult object keeps its SimDescription, a magic point pool that is
 * built once the sim is instantiated, and the time of the last fire it started. Teleport, plant
 * bless and curse, extinguish and ignite share one path. A definition test calls
 * UnicornMagicPointTest. Run then routes or starts a mounted sync, and PlayGenericUnicornAnimation
 * drives a state machine that fires event 101 for the glow handler and event 201 for the ability
 * handler. SpendMagicPoints charges the cost after the animation returns. Static helpers handle
 * liking multipliers, NPC bless or curse after socials, mouth rainbows and social sparkle names.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.PetSystems;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using static Sims3.SimIFace.World;
using Sims3.UI;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.ActorSystems
{
    /// <summary>
    /// Occult attached to a horse's SimDescription. CanAdd limits it to eligible horses, and
    /// OnAddition marks the description with a hidden trait. SetupInstantiatedSim gives the
    /// instantiated sim its magic point pool and topic. OnRemoval restores points and removes the
    /// trait and topic.
    /// </summary>
    public class OccultUnicorn : OccultBaseClass
    {
        public const string RainbowOnMouthEffect = "ep5UnicornEatRainbow";
        public const string MoonlightEffectName = "ep5UnicornMoonBeams";
        public const string TombstoneInstanceName = "tombstoneUnicorn";
        /// <summary>
        /// Script event ids that HandleUnicornRainbowEvent routes to start or stop. 201 is also the
        /// event on which PlayGenericUnicornAnimation fires an ability's handler.
        /// </summary>
        public const uint kUnicornRainbowStart = 201u;
        public const uint kUnicornRainbowStop = 202u;

        /// <summary>
        /// The description this occult belongs to. OnAddition, FixUpOccult and MergeOccultData set
        /// it, and StartUnicornGlow and OnRemoval read it to reach the sim.
        /// </summary>
        private SimDescription mSimDescription;
        /// <summary>
        /// Created fresh in SetupInstantiatedSim, so it is null until the sim has been
        /// instantiated. MergeOccultData carries it over from an occult being replaced.
        /// </summary>
        private OccultMagicPointSystem mUnicornMagicPoints;

        #region Tunables
        /// <summary>
        /// Passed to the OccultMagicPointSystem constructor in this order: the maximum, then
        /// kPowerShortageMagicPoints, then kUsedMagicPointsTimeout, followed by the PowerShortage
        /// and PowerFailure buffs and the owning sim.
        /// </summary>
        [Tunable]
        [TunableComment("Maximum magic points the unicorn can have")]
        static int kMaxMagicPoints = 100;

        [Tunable]
        [TunableComment("Threshold of points where the horse will get the PowerShortage Buff")]
        static int kPowerShortageMagicPoints = 60;

        /// <summary>
        /// Exposed read-only through MinHygiene, so code outside this class can use it without the
        /// field being public.
        /// </summary>
        [Tunable]
        [TunableComment("Minimum possible hygiene for Unicorn")]
        static float kMinHygiene = -60f;
        [Tunable]
        [TunableComment("Timeout(in simminutes) for UsedMagicPoints state to restore magic points")]
        static float kUsedMagicPointsTimeout = 30f;

        /// <summary>
        /// Used by CheckForUnicornMultiplier when the other party is a pet or a teen or younger. It
        /// stacks multiplicatively with the good and evil NPC multipliers below.
        /// </summary>
        [Tunable]
        [TunableComment("Multiplier. Description: Multiplier for LTR liking between a unicorn and a pet, or human teen or below.")]
        static float kUnicornLikingMultiplier = 1.5f;

        [Tunable]
        [TunableComment("Range: Positive float values. Description: Additional skill gain modifier for Unicorns.")]
        static float kSkillGainRateModifier = 0.25f;

		[Tunable]
		[TunableComment("Chance: 0-1 . Description: Chance for sim to turn plan into life fruit bush if it has been fertilized with unicorn fertilizer")]
		static float kChanceForLifeFruit = 0.25f;

        [Tunable]
        [TunableComment("Multiplier. Description: Multiplier for LTR liking between a unicorn and a good sim")]
        static float kGoodNPCUnicornLikingMultiplier = 1.5f;

        [Tunable]
        [TunableComment("Multiplier. Description: Multiplier for LTR liking between a unicorn and an evil sim.")]
        static float kEvilNPCUnicornLikingMultiplier = 0.75f;

        /// <summary>
        /// PushNPCUnicornInteractionAfterSocial compares against this with a strict greater-than.
        /// Liking must exceed 50, so exactly 50 never leads to a bless.
        /// </summary>
        [Tunable]
        [TunableComment("Range -100 - 100. Description: Min LTR liking required for chance of pushing the bless interaction after an accepted social")]
        static float kMinLTRforChanceOfBless = 50f;

        /// <summary>
        /// Liking must be strictly below this value, so exactly -50 never leads to a curse.
        /// </summary>
        [Tunable]
        [TunableComment("Range -100 - 100. Description: Max LTR liking required for chance of pushing the curse interaction after a rejected social")]
        static float kMaxLTRforChanceOfCurse = -50f;

        [Tunable]
        [TunableComment("Chance: 0 - 1. Description: Chance for pushing the Bless social after an accepted social with the right ltr conditions")]
        static float kChanceForBlessAfterSocial = 0.75f;

        [Tunable]
        [TunableComment("Chance: 0 - 1. Description: Chance for pushing the Curse social after a rejected social with the right ltr conditions")]
        static float kChanceForCurseAfterSocial = 0.75f;

        [Tunable]
        [TunableComment("Range: 0 - X. Description: Minimum number of pets a sim has to have with friend LTR to make his household a valid spawn location")]
        static int kPetCountForValidSpawnLocation = 2;

        [Tunable]
        [TunableComment("The amount of LTR Liking to subtract from sim/npc unicorns for LTR for socials where a Unicorn is the target. 0.0+")]
        public static float kSocialSuccessLtrModifier = 20f;

        #endregion

        /// <summary>
        /// Each part name is hashed once, when the class is initialised. The foal horns, adult
        /// horns and beard get separate hashes.
        /// </summary>
        public static readonly ulong FoalHornHash = ResourceUtils.HashString64("chUnicornHorns");
        public static readonly ulong AdultHornHash = ResourceUtils.HashString64("ahUnicornHorns");
        public static readonly ulong UnicornBeardHash = ResourceUtils.HashString64("ahUnicornBeard");

        /// <summary>
        /// Holds one unicorn and target pair so its methods can serve as animation event handlers
        /// for a social. The Effect handlers glow the unicorn and send sparkles at the target. The
        /// Ability handlers change the target's buffs.
        /// </summary>
        public class UnicornSocialHelper
        {
            public Sim Unicorn;
            public Sim Target;

            public UnicornSocialHelper(Sim unicorn, Sim target)
            {
                Unicorn = unicorn;
                Target = target;
            }

            /// <summary>
            /// Returns with no visuals if the unicorn no longer has the unicorn occult. The eye and
            /// horn glow and the sparkle use the same tuned bless color.
            /// </summary>
            public void UnicornBlessEffectEvent(StateMachineClient sender, IEvent evt)
            {
                OccultUnicorn occult = Unicorn.OccultManager.GetOccultType(OccultTypes.Unicorn) as OccultUnicorn;
                if (occult == null)
                {
                    return;
                }
                occult.StartUnicornGlow(PetSocialTunables.kUnicornBlessVfxRgb, true);
                StartSparkleEffect(PetSocialTunables.kUnicornBlessVfxRgb, true);
            }

            /// <summary>
            /// Only adds the blessing buff, tagged as coming from a unicorn. No glow is played and
            /// no magic points are charged here.
            /// </summary>
            public void UnicornBlessAbilityEvent(StateMachineClient sender, IEvent evt)
            {
                Target.BuffManager.AddElement(BuffNames.UnicornsBlessing, Origin.FromUnicorn);
            }

            /// <summary>
            /// Same flow as the bless effect, but with the curse color and isFriendly false, so the
            /// black glow and sparkle variants are chosen.
            /// </summary>
            public void UnicornCurseEffectEvent(StateMachineClient sender, IEvent evt)
            {
                OccultUnicorn occult = Unicorn.OccultManager.GetOccultType(OccultTypes.Unicorn) as OccultUnicorn;
                if (occult == null)
                {
                    return;
                }
                occult.StartUnicornGlow(PetSocialTunables.kUnicornCurseVfxRgb, false);
                StartSparkleEffect(PetSocialTunables.kUnicornCurseVfxRgb, false);
            }

            public void UnicornCurseAbilityEvent(StateMachineClient sender, IEvent evt)
            {
                Target.BuffManager.AddElement(BuffNames.UnicornsIre, Origin.FromUnicorn);
            }

            public void UnicornCureEffectEvent(StateMachineClient sender, IEvent evt)
            {
                OccultUnicorn occult = Unicorn.OccultManager.GetOccultType(OccultTypes.Unicorn) as OccultUnicorn;
                if (occult == null)
                {
                    return;
                }
                occult.StartUnicornGlow(PetSocialTunables.kUnicornCureVfxRgb, true);
                StartSparkleEffect(PetSocialTunables.kUnicornCureVfxRgb, true);
            }

            /// <summary>
            /// Chooses the human cure list when the target is human and the pet list otherwise.
            /// Each listed buff the target has is removed, with one notification per removed buff.
            /// Listed buffs the target doesn't have are skipped silently.
            /// </summary>
            public void UnicornCureAbilityEvent(StateMachineClient sender, IEvent evt)
            {
                BuffNames[] cureHumanBuffs = Target.IsHuman ? PetSocialTunables.kUnicornCureHumanBuffs : PetSocialTunables.kUnicornCurePetBuffs;
                BuffManager buffManager = Target.BuffManager;
                foreach (BuffNames buff in cureHumanBuffs)
                {
                    if (buffManager.HasElement(buff))
                    {
                        buffManager.RemoveElement(buff);

                        // The display name is looked up in the buff list table by the enum's name,
                        // so each notification names the buff that was removed.
                        string text = Localization.LocalizeString(Target.IsFemale, "Gameplay/Excel/buffs/BuffList:" + buff.ToString(), new object[0]);
                        Target.ShowTNSIfSelectable(Localization.LocalizeString(Target.IsFemale, "Gameplay/Actors/Sim:UnicornCureTns", new object[]
						{
							Target,
							text
						}), StyledNotification.NotificationStyle.kSimTalking);
                    }
                }
            }

            /// <summary>
            /// Expects color to hold at least three components. GetUnicornSocialVfxName is called
            /// with isToTarget true. The effect starts at the unicorn's head and aims at the
            /// target's head. For example, a hostile sparkle toward an adult human becomes
            /// ep5UnicornBlessBlackSparklesToAdult.
            /// </summary>
            private void StartSparkleEffect(float[] color, bool isFriendly)
            {
                VisualEffect vfx;
                vfx = VisualEffect.Create(GetUnicornSocialVfxName(Target, isFriendly, true));
                vfx.SetEffectColorScale(color[0], color[1], color[2]);
                vfx.ParentTo(Unicorn, Sim.FXJoints.Head);
                vfx.SetTargetObjectAndSlotOrBone(Target, Sim.FXJoints.Head, false);
                vfx.SubmitOneShotEffect(VisualEffect.TransitionType.SequentialFireAndForget);
            }
        }

        /// <summary>
        /// Terrain interaction that moves a unicorn, ridden or not, to a clicked outdoor point.
        /// Either the unicorn or a human riding one can start it, and SetHumanUnicornMembers works
        /// out both roles from the actor.
        /// </summary>
        public class UnicornTeleport : MountedTerrainInteraction
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [Tunable]
            [TunableComment("The amount of MP this interaction consumes.")]
            static int kMagicPointsRequired = 10;

            /// <summary>
            /// Glow colors are RGB triples. StartUnicornGlow does nothing for an array whose length
            /// isn't 3.
            /// </summary>
            [Tunable]
            [TunableComment("The RGB value for the unicorn's glow effect.")]
            static float[] kGlowVfxRgb = { 1f, 1f, 1f };

            private const string sLocalizationKey = "Gameplay/Core/Terrain/UnicornTeleport:";

            public sealed class Definition : InteractionDefinition<Sim, Terrain, UnicornTeleport>
            {
                protected override string GetInteractionName(Sim actor, Terrain target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "UnicornTeleport", new object[0]);
                }

                /// <summary>
                /// Checks run in this order: the base test; a unicorn can be found from the actor;
                /// the point is outside; the hit is an object or lot; a horse-sized jig fits
                /// exactly at the point; the unicorn has magic; terrain teleport rules allow it.
                /// Only the outside, room and magic failures set a tooltip.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    InteractionTestResult result = base.Test(ref parameters, ref greyedOutTooltipCallback);
                    // A failing base result is returned unchanged, so its own tooltip and reason
                    // are kept.
                    if (result != InteractionTestResult.Pass)
                    {
                        return result;
                    }
                    Sim sim = parameters.Actor as Sim;
                    Sim unicornSim;
                    Sim horseRiderSim;
                    if (!OccultUnicorn.SetHumanUnicornMembers(sim, out unicornSim, out horseRiderSim))
                    {
                        return InteractionTestResult.Def_TestFailed;
                    }
                    GameObjectHit hit = parameters.Hit;
                    Vector3 point = hit.mPoint;
                    if (!World.IsPositionOutside(point))
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(sim.IsFemale, "NotOutside", new object[0]));
                        return InteractionTestResult.Def_TestFailed;
                    }
                    GameObjectHitType type = hit.mType;
                    if (type != GameObjectHitType.Object && type != GameObjectHitType.Lot)
                    {
                        return InteractionTestResult.Def_TestFailed;
                    }
                    // A temporary jig object, created out of the world, tests whether the horse
                    // fits at the clicked point. The SamePosition strategy requires the point
                    // itself to fit. The jig is destroyed on both the failure and success paths.
                    // If the jig can't be created, the room check is skipped.
                    IGameObject gameObject = GlobalFunctions.CreateObjectOutOfWorld("horse_ageTransitionJig", ProductVersion.EP5);
                    Vector3 testPosition = point;
                    // Holds UnitX as the starting forward direction for the placement search.
                    Vector3 zero = Vector3.UnitX;
                    if (gameObject != null && !GlobalFunctions.FindGoodLocationNearby(gameObject, ref testPosition, ref zero, GlobalFunctions.FindGoodLocationStrategies.SamePosition, true))
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(sim.IsFemale, "NotEnoughRoom", new object[0]));
                        gameObject.Destroy();
                        return InteractionTestResult.Def_TestFailed;
                    }
                    if (gameObject != null)
                    {
                        gameObject.Destroy();
                    }
                    // Magic is checked on the unicorn even when the actor is the human rider.
                    if (!OccultUnicorn.UnicornMagicPointTest(unicornSim.SimDescription))
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(unicornSim.IsFemale, "Gameplay/Actors/Sim:UnicornOutOfMagic", new object[]
						{
							unicornSim
						}));
                        return InteractionTestResult.Def_TestFailed;
                    }
                    if (Terrain.CanSimTeleport(hit, unicornSim) == InteractionTestResult.GenericFail)
                    {
                        return InteractionTestResult.Def_TestFailed;
                    }
                    return InteractionTestResult.Pass;
                }

                /// <summary>
                /// This overload always passes. Every check lives in the parameters overload above.
                /// </summary>
                protected override bool Test(Sim actor, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            /// <summary>
            /// Run fills this through SetHumanUnicornMembers. It stays null when the unicorn
            /// teleports without a rider.
            /// </summary>
            private Sim mHuman;

            private Sim mUnicorn;

            private static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, "Gameplay/Core/Terrain/UnicornTeleport:" + name, parameters);
            }

            public override string GetSlaveInteractionName()
            {
                return LocalizeString(Actor.IsFemale, "BeTeleported", new object[0]);
            }

            public override ThumbnailKey GetIconKey()
            {
                return Actor.GetThumbnailKey();
            }

            /// <summary>
            /// Works out the roles, starts the mounted sync, then plays the shared friendly
            /// animation. A null mHuman falls back to the solo state machine. The glow and the move
            /// happen inside the animation on events 101 and 201. The cost is charged after the
            /// animation returns, and the result comes from StopMountedSync.
            /// </summary>
            protected override bool Run()
            {
                if (!OccultUnicorn.SetHumanUnicornMembers(Actor, out mUnicorn, out mHuman))
                {
                    return false;
                }
                if (!StartMountedSync())
                {
                    return false;
                }

                OccultUnicorn.PlayGenericUnicornAnimation(mUnicorn, true, mHuman, DoEffect, DoTeleport);
                OccultUnicorn.SpendMagicPoints(mUnicorn.SimDescription, kMagicPointsRequired);
                EventTracker.SendEvent(EventTypeId.kUnicornTeleport, mUnicorn);
                return StopMountedSync();
            }

            public void DoEffect(StateMachineClient sender, IEvent evt)
            {
                OccultUnicorn occult = mUnicorn.OccultManager.GetOccultType(OccultTypes.Unicorn) as OccultUnicorn;
                if (occult == null)
                {
                    return;
                }
                occult.StartUnicornGlow(kGlowVfxRgb, true);
            }

            /// <summary>
            /// Runs on animation event 201. Plays a burst at the spine, fades the unicorn out over
            /// 0.75 and moves it. Then plays a second burst at the new spine position and fades it
            /// in. If no spot fits, the unicorn stays where it was but still gets both bursts and
            /// fades back in.
            /// </summary>
            public void DoTeleport(StateMachineClient sender, IEvent evt)
            {
                // Cast effect
                Slot slot = Sim.FXJoints.Spine2;
                Vector3 positionOfSlot = mUnicorn.GetPositionOfSlot(slot);
                Vector3 forwardOfSlot = mUnicorn.GetForwardOfSlot(slot);
                Vector3 upOfSlot = mUnicorn.GetUpOfSlot(slot);
                VisualEffect visualEffect = VisualEffect.Create("ep5UnicornTeleport");
                visualEffect.SetPosAndOrient(positionOfSlot, forwardOfSlot, upOfSlot);
                visualEffect.SubmitOneShotEffect(VisualEffect.TransitionType.SequentialFireAndForget);

                mUnicorn.FadeOut(true, false, 0.75f);
                Vector3 targetPosition = GetTargetPosition();

                IGameObject jigObject = null;
                FindGoodLocationParams fglParams = new FindGoodLocationParams(targetPosition);
                try
                {
                    jigObject = GlobalFunctions.CreateObjectOutOfWorld("horse_ageTransitionJig", ProductVersion.EP5);

                    Vector3 position;
                    Vector3 forward;
                    position = targetPosition;
                    forward = Vector3.UnitX;
                    if (jigObject != null && GlobalFunctions.FindGoodLocationNearby(jigObject, ref position, ref forward, GlobalFunctions.FindGoodLocationStrategies.SamePosition, true))
                    {
                        // The dynamic footprint is turned off while position and facing are set,
                        // and turned back on right after.
                        SimRoutingComponent routeComp = mUnicorn.SimRoutingComponent;
                        routeComp.DisableDynamicFootprint();
                        mUnicorn.SetPosition(position);
                        mUnicorn.SetForward(forward);
                        routeComp.EnableDynamicFootprint();
                    }
                }
                finally
                {
                    // The finally block removes the jig even if placement throws.
                    if (jigObject != null)
                    {
                        jigObject.Destroy();
                    }
                }

                // Slot transforms are read again after the move, so the arrival burst appears at
                // the new location, not the old one.
                positionOfSlot = mUnicorn.GetPositionOfSlot(slot);
                forwardOfSlot = mUnicorn.GetForwardOfSlot(slot);
                upOfSlot = mUnicorn.GetUpOfSlot(slot);

                visualEffect = VisualEffect.Create("ep5UnicornTeleport");
                visualEffect.SetPosAndOrient(positionOfSlot, forwardOfSlot, upOfSlot);
                visualEffect.SubmitOneShotEffect(VisualEffect.TransitionType.SequentialFireAndForget);
                mUnicorn.FadeIn(false, 0.75f);
            }
        }

        /// <summary>
        /// Template for unicorn abilities aimed at an object. Subclasses supply friendliness, glow
        /// color, routing radius, cost and RunBehavior. The generic Definition adds the magic
        /// check, and Run handles routing, animation and payment in a fixed order.
        /// </summary>
        public abstract class UnicornToObjectAbility : MountedInteraction
        {
            #region Abstracts
            protected abstract bool IsFriendly { get; }
            protected abstract float[] GlowVfxRgb { get; }
            protected abstract float RoutingDistance { get; }
            protected abstract int MagicPointsRequired { get; }

            protected abstract void RunBehavior();
            #endregion

            #region Definition
            public class Definition<TInteraction> : InteractionDefinition<Sim, GameObject, TInteraction>
                where TInteraction : UnicornToObjectAbility, new()
            {
                /// <summary>
                /// The subclass's InteractionSpecificTest runs first, so a target of the wrong kind
                /// fails without a tooltip. Only the out-of-magic case greys the option out with a
                /// message.
                /// </summary>
                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!InteractionSpecificTest(a, target, isAutonomous, ref greyedOutTooltipCallback))
                    {
                        return false;
                    }
                    if (!OccultUnicorn.UnicornMagicPointTest(a.SimDescription))
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, "Gameplay/Actors/Sim:UnicornOutOfMagic", new object[]
						{
							a
						}));
                        return false;
                    }
                    return true;
                }

                /// <summary>
                /// The default accepts any target. Subclasses override it to filter by target type
                /// and state.
                /// </summary>
                public virtual bool InteractionSpecificTest(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
            #endregion

            /// <summary>
            /// Routes to within RoutingDistance of the target and turns to face it, failing if
            /// either step fails. GetSyncTarget is passed as the rider, so a null result plays the
            /// solo animation. Points are spent after the animation returns, though the ability
            /// itself ran during event 201.
            /// </summary>
            protected override bool Run()
            {
                if (!Actor.RouteToObjectRadius(Target, RoutingDistance))
                {
                    return false;
                }
                if (!Actor.RouteTurnToFace(Target.Position))
                {
                    return false;
                }

                OccultUnicorn.PlayGenericUnicornAnimation(Actor, IsFriendly, GetSyncTarget(), DoEffect, DoAbility);
                OccultUnicorn.SpendMagicPoints(Actor.SimDescription, MagicPointsRequired);

                return true;
            }

            /// <summary>
            /// Runs on event 101. It does nothing when the actor no longer has the unicorn occult.
            /// </summary>
            public void DoEffect(StateMachineClient sender, IEvent evt)
            {
                OccultUnicorn occult = Actor.OccultManager.GetOccultType(OccultTypes.Unicorn) as OccultUnicorn;
                if (occult == null)
                {
                    return;
                }
                occult.StartUnicornGlow(GlowVfxRgb, IsFriendly);
            }

            /// <summary>
            /// Runs on event 201 of PlayGenericUnicornAnimation, which is where each subclass's
            /// actual effect on the target happens.
            /// </summary>
            public void DoAbility(StateMachineClient sender, IEvent evt)
            {
                RunBehavior();
            }
        }

        /// <summary>
        /// Pushes a living harvest plant one growth state forward and fills its water, or brings a
        /// dead one back to life.
        /// </summary>
        public sealed class UnicornBlessPlant : UnicornToObjectAbility
        {
            public static readonly InteractionDefinition Singleton = new BlessPlantDefinition();

            #region Tunables
            [Tunable]
            [TunableComment("The amount of MP this interaction consumes.")]
            static int kMagicPointsRequired = 10;

            [Tunable]
            [TunableComment("The RGB value for the unicorn's glow effect.")]
            static float[] kGlowVfxRgb = { 1f, 1f, 0f };

            [Tunable]
            [TunableComment("The radius to rounte to the plant before blessing. 0.0+")]
            static float kRoutingDistance = 2f;
            #endregion

            protected override bool IsFriendly
            {
                get { return true; }
            }

            protected override float[] GlowVfxRgb
            {
                get { return kGlowVfxRgb; }
            }

            protected override float RoutingDistance
            {
                get { return kRoutingDistance; }
            }
            
            protected override int MagicPointsRequired
            {
                get { return kMagicPointsRequired; }
            }

            /// <summary>
            /// The cast relies on BlessPlantDefinition admitting only HarvestPlant targets. A
            /// living plant in growth state N moves to N+1 with water at 100. A dead plant is only
            /// revived, not advanced or watered.
            /// </summary>
            protected override void RunBehavior()
            {
                HarvestPlant target = Target as HarvestPlant;

                VisualEffect vfx = VisualEffect.Create("ep5UnicornPlantBless");
                vfx.SetPosAndOrient(target.Position, target.ForwardVector, target.UpVector);
                vfx.SubmitOneShotEffect(VisualEffect.TransitionType.SequentialFireAndForget);

                if (target.Alive)
                {
                    target.SetGrowthState(target.GrowthState + 1);
                    target.WaterLevel = 100f;
                }
                else
                {
                    target.SetAlive();
                }

                EventTracker.SendEvent(EventTypeId.kUnicornBlessPlant, Actor, target);
            }

            #region Definition
            private sealed class BlessPlantDefinition : OccultUnicorn.UnicornToObjectAbility.Definition<UnicornBlessPlant>
            {
                protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString(actor.IsFemale, "Gameplay/Actors/Sim:BlessPlant", new object[0]);
                }

                /// <summary>
                /// Rejects non-plants and living plants already at Harvest. Dead plants at any
                /// stage pass, and so do living plants at any earlier stage.
                /// </summary>
                public override bool InteractionSpecificTest(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    HarvestPlant plant = target as HarvestPlant;
                    if (plant == null)
                    {
                        return false;
                    }
                    if (plant.GrowthState == PlantGrowthState.Harvest && plant.Alive)
                    {
                        return false;
                    }

                    return true;
                }
            }
            #endregion
        }

        /// <summary>
        /// Kills a living harvest plant. It shares the base class's routing, animation and magic
        /// flow, with IsFriendly false so the black eye and horn glows are used.
        /// </summary>
        public sealed class UnicornCursePlant : UnicornToObjectAbility
        {
            public static readonly InteractionDefinition Singleton = new CursePlantDefinition();

            #region Tunables
            [Tunable]
            [TunableComment("The amount of MP this interaction consumes.")]
            static int kMagicPointsRequired = 10;

            [Tunable]
            [TunableComment("The RGB value for the unicorn's glow effect.")]
            static float[] kGlowVfxRgb = { 0f, 1f, 1f };

            [Tunable]
            [TunableComment("The radius to rounte to the plant before blessing. 0.0+")]
            static float kRoutingDistance = 2f;
            #endregion

            protected override bool IsFriendly
            {
                get { return false; }
            }

            protected override float[] GlowVfxRgb
            {
                get { return kGlowVfxRgb; }
            }

            protected override float RoutingDistance
            {
                get { return kRoutingDistance; }
            }
            
            protected override int MagicPointsRequired
            {
                get { return kMagicPointsRequired; }
            }

            /// <summary>
            /// The cast relies on CursePlantDefinition admitting only HarvestPlant targets. The
            /// plant is killed without further checks, since the test has already excluded dead
            /// plants and seeds.
            /// </summary>
            protected override void RunBehavior()
            {
                HarvestPlant target = Target as HarvestPlant;

                VisualEffect vfx = VisualEffect.Create("ep5UnicornPlantCurse");
                vfx.SetPosAndOrient(target.Position, target.ForwardVector, target.UpVector);
                vfx.SubmitOneShotEffect(VisualEffect.TransitionType.SequentialFireAndForget);

                target.SetDead();

                EventTracker.SendEvent(EventTypeId.kUnicornCursePlant, Actor, target);
            }

            #region Definition
            private sealed class CursePlantDefinition : OccultUnicorn.UnicornToObjectAbility.Definition<UnicornCursePlant>
            {
                protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString(actor.IsFemale, "Gameplay/Actors/Sim:CursePlant", new object[0]);
                }

                /// <summary>
                /// Rejects non-plants, dead plants and plants still at the Seed stage.
                /// </summary>
                public override bool InteractionSpecificTest(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    HarvestPlant plant = target as HarvestPlant;
                    if (plant == null)
                    {
                        return false;
                    }
                    if (!plant.Alive || plant.GrowthState == PlantGrowthState.Seed)
                    {
                        return false;
                    }

                    return true;
                }
            }
            #endregion
        }

        /// <summary>
        /// Puts out the targeted fire or burning sim, then every other fire on the target's lot
        /// that lies near the unicorn.
        /// </summary>
        public sealed class UnicornExtinguishFire : UnicornToObjectAbility
        {
            public static readonly InteractionDefinition Singleton = new ExtinguishFireDefinition();

            private static readonly ulong kExtinguishIconNameHash = ResourceUtils.HashString64("iq_extinguish_fire");

            #region Tunables
            [Tunable]
            [TunableComment("The amount of MP this interaction consumes.")]
            static int kMagicPointsRequired = 10;

            [Tunable]
            [TunableComment("The radius around the Unicorn that fires will get extinguished.")]
            static float kRadiusToExtinguish = 20f;

            [Tunable]
            [TunableComment("The RGB value for the unicorn's glow effect.")]
            static float[] kGlowVfxRgb = { 0f, 0f, 1f };

            [Tunable]
            [TunableComment("The radius to route to the fire before extinguishing it. 0.0+")]
            static float kRoutingDistance = 2f;
            #endregion

            /// <summary>
            /// Builds a large thumbnail key from the hashed extinguish icon name under the EP5
            /// resource group.
            /// </summary>
            public override ThumbnailKey GetIconKey()
            {
                return new ThumbnailKey(new ResourceKey(kExtinguishIconNameHash, 0x2F7D0004u, ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5)), ThumbnailSize.Large);
            }

            protected override bool IsFriendly
            {
                get { return true; }
            }

            protected override float[] GlowVfxRgb
            {
                get { return kGlowVfxRgb; }
            }

            protected override float RoutingDistance
            {
                get { return kRoutingDistance; }
            }
            
            protected override int MagicPointsRequired
            {
                get { return kMagicPointsRequired; }
            }

            /// <summary>
            /// A Fire target is put out directly, and a Sim target through FirefighterSituation.
            /// The sweep then checks each Fire on the target's lot, skipping the target, and puts
            /// out those within kRadiusToExtinguish of the unicorn, not of the target. With the
            /// default 20 the squared limit is 400: a fire 19 away (361) goes out, one 21 away
            /// (441) does not.
            /// </summary>
            protected override void RunBehavior()
            {
                Fire targetFire = Target as Fire;
                Sim targetSim;
                if (targetFire != null)
                {
                    AddFireVfx(targetFire);
                    targetFire.ExtinguishFire();
                }
                else if ((targetSim = Target as Sim) != null)
                {
                    AddFireVfx(targetSim);
                    FirefighterSituation.PutFireOnSimOut(targetSim);
                }

                // Comparing squared distances avoids taking a square root for each fire.
                float sqrRadius = kRadiusToExtinguish * kRadiusToExtinguish;
                foreach (Fire fire in Target.LotCurrent.GetObjects<Fire>())
                {
                    if (fire == Target)
                    {
                        continue;
                    }
                    if (Actor.GetDistanceToObjectSquared(fire) > sqrRadius)
                    {
                        continue;
                    }
                    AddFireVfx(fire);
                    fire.ExtinguishFire();
                }
            }

            /// <summary>
            /// Plays the rain effect at the object's position and orientation. It is also used for
            /// burning sims, because a Sim is a GameObject.
            /// </summary>
            private void AddFireVfx(GameObject fire)
            {
                VisualEffect fx = VisualEffect.Create("ep5UnicornRain");
                fx.SetPosAndOrient(fire.Position, fire.ForwardVector, fire.UpVector);
                fx.SubmitOneShotEffect(VisualEffect.TransitionType.SequentialFireAndForget);
            }

            #region Definition
            public sealed class ExtinguishFireDefinition : OccultUnicorn.UnicornToObjectAbility.Definition<UnicornExtinguishFire>, IUsableDuringFire
            {
                protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString(actor.IsFemale, "Gameplay/Actors/Sim:ExtinguishFire", new object[0]);
                }

                /// <summary>
                /// Admits any Fire target, or a Sim that FirefighterSituation reports as on fire.
                /// Any other target is rejected without a tooltip.
                /// </summary>
                public override bool InteractionSpecificTest(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target as Fire != null)
                    {
                        return true;
                    }
                    Sim testSim = target as Sim;
                    return testSim != null && FirefighterSituation.IsSimOnFire(testSim);
                }
            }
            #endregion
        }

        /// <summary>
        /// Terrain interaction that routes a unicorn near a clicked point on a lot and starts a
        /// fire there. Unlike the object abilities, it has a cooldown stored on the occult in
        /// PreviousIgnitedFireTime.
        /// </summary>
        public sealed class UnicornIgniteFire : MountedTerrainInteraction
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            #region Tunables
            [Tunable]
            [TunableComment("The amount of MP this interaction consumes.")]
            static int kMagicPointsRequired = 10;

            [Tunable]
            [TunableComment("The RGB value for the unicorn's glow effect.")]
            static float[] kGlowVfxRgb = { 1f, 0f, 0f };

            [Tunable]
            [TunableComment("The amount of time, in Sim minutes, a Unicorn must wait between igniting fires.")]
            static float kMinutesBetweenIgnites = 120f;

            [Tunable]
            [TunableComment("The radius to route to the clicked spot on the terrain before igniting a fire. 0.0+")]
            static float kRoutingDistance = 2f;

            [Tunable]
            [TunableComment("The radius around the hit point to check for sims.  If sims are within this radius, the interaction will test out. 0.0+")]
            static float kSimsWithinHitPointRadius = 1f;
            #endregion

            private static readonly ulong kIgniteIconNameHash = ResourceUtils.HashString64("w_fire");

            private sealed class Definition : InteractionDefinition<Sim, Terrain, UnicornIgniteFire>
            {
                protected override string GetInteractionName(Sim actor, Terrain target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString(actor.IsFemale, "Gameplay/Actors/Sim:IgniteFire", new object[0]);
                }

                /// <summary>
                /// Fails for these cases: hits that aren't an object or lot; points whose lot id
                /// equals ulong.MaxValue; actors without the unicorn occult; during the cooldown;
                /// without magic; or when a Sim stands within kSimsWithinHitPointRadius of the
                /// point. Example: after a fire at 8:00, at 9:30 only 90 minutes have passed, below
                /// 120, so the test fails with the too-soon tooltip. At 10:00 it passes.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    InteractionTestResult result = base.Test(ref parameters, ref greyedOutTooltipCallback);
                    if (result != InteractionTestResult.Pass)
                    {
                        return result;
                    }

                    // Actors without the unicorn occult are rejected by the occult lookup further
                    // down.
                    Sim actor = parameters.Actor as Sim;

                    GameObjectHit hit = parameters.Hit;
                    GameObjectHitType hitType = hit.mType;
                    if (hitType != GameObjectHitType.Object && hitType != GameObjectHitType.Lot)
                    {
                        return InteractionTestResult.Def_TestFailed;
                    }

                    Vector3 point = hit.mPoint;
                    if (LotManager.GetLotAtPoint(point).LotId == ulong.MaxValue)
                    {
                        return InteractionTestResult.Def_TestFailed;
                    }

                    OccultUnicorn occult = actor.OccultManager.GetOccultType(OccultTypes.Unicorn) as OccultUnicorn;
                    if (occult == null)
                    {
                        return InteractionTestResult.Def_TestFailed;
                    }
                    if (SimClock.ElapsedTime(TimeUnit.Minutes, occult.PreviousIgnitedFireTime) < kMinutesBetweenIgnites)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(actor.IsFemale, "Gameplay/Actors/Sim:TooSoonForUnicornIgnite", new object[0]));
						return InteractionTestResult.Def_TestFailed;
                    }

                    if (!OccultUnicorn.UnicornMagicPointTest(actor.SimDescription))
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(actor.IsFemale, "Gameplay/Actors/Sim:UnicornOutOfMagic", new object[]
						{
							actor
						}));
                        return InteractionTestResult.Def_TestFailed;
                    }

                    // Any Sim within the radius of the clicked point blocks the ignite, so the
                    // fire can't be placed on top of someone.
                    Sim[] simsAtLoc = Queries.GetObjects<Sim>(point, kSimsWithinHitPointRadius);
                    if (simsAtLoc.Length > 0)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(actor.IsFemale, "Gameplay/Actors/Sim:UnicornWillIgniteSim", new object[]
                        {
                            actor
                        }));
                        return InteractionTestResult.Def_TestFailed;
                    }

                    return InteractionTestResult.Pass;
                }

                /// <summary>
                /// This overload always passes. Every check lives in the parameters overload above.
                /// </summary>
                protected override bool Test(Sim actor, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            /// <summary>
            /// Starts the mounted sync before routing, then routes within kRoutingDistance of the
            /// clicked point. It plays the hostile animation, which starts the fire on event 201.
            /// After paying the cost it records the current time in PreviousIgnitedFireTime, which
            /// the test reads to enforce the cooldown.
            /// </summary>
            protected override bool Run()
            {
                if (!StartMountedSync())
                {
                    return false;
                }
                Vector3 targetPosition = GetTargetPosition();
                if (!Actor.RouteToPointRadius(targetPosition, kRoutingDistance))
                {
                    return false;
                }

                OccultUnicorn.PlayGenericUnicornAnimation(Actor, false, GetSyncTarget(), DoEffect, StartFire);
                OccultUnicorn.SpendMagicPoints(Actor.SimDescription, kMagicPointsRequired);

                OccultUnicorn myOccult = Actor.OccultManager.GetOccultType(OccultTypes.Unicorn) as OccultUnicorn;
                if (myOccult != null)
                {
                    myOccult.PreviousIgnitedFireTime = SimClock.CurrentTime();
                }
                EventTracker.SendEvent(EventTypeId.kUnicornIgniteFire, Actor);
                return StopMountedSync();
            }

            public override string GetSlaveInteractionName()
            {
                return Localization.LocalizeString(Actor.IsFemale, "Gameplay/Actors/Sim:IgniteFire", new object[0]);
            }

            public override ThumbnailKey GetIconKey()
            {
                // Builds a large thumbnail key from the base game's w_fire icon hash.
                return new ThumbnailKey(new ResourceKey(kIgniteIconNameHash, 0x2F7D0004u, ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame)), ThumbnailSize.Large);
            }

            public void DoEffect(StateMachineClient sender, IEvent evt)
            {
                OccultUnicorn occult = Actor.OccultManager.GetOccultType(OccultTypes.Unicorn) as OccultUnicorn;
                if (occult != null)
                {
                    occult.StartUnicornGlow(kGlowVfxRgb, false);
                }
            }

            /// <summary>
            /// Runs on event 201 at the same target position the unicorn routed to. Only when
            /// AddFire returns a fire is it marked as started by a unicorn.
            /// </summary>
            public void StartFire(StateMachineClient sender, IEvent evt)
            {
                Fire fire = FireManager.AddFire(GetTargetPosition(), true);
                if (fire != null)
                {
                    fire.StartedByUnicorn = true;
                }
            }
        }

        /// <summary>
        /// Solo interaction that permanently removes a unicorn from its household. It runs after
        /// player confirmation, or without a dialog when ForceDueToAbuse is set.
        /// </summary>
        public sealed class UnicornReturnToWild : Interaction<Sim, Sim>
        {
            #region Tunables
            [Tunable]
            [TunableComment("The RGB value for the glow VFX.")]
            static float[] kGlowVfxRgb = new float[] { 1, 1, 1 };
            #endregion

            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            /// <summary>
            /// When true, Run skips both the confirmation dialog and the farewell notification.
            /// </summary>
            public bool ForceDueToAbuse;

            private sealed class Definition : SoloSimInteractionDefinition<OccultUnicorn.UnicornReturnToWild>
            {
                /// <summary>
                /// Offered only to unicorns that aren't currently being ridden.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.IsUnicorn && !(a.Posture is BeingRiddenPosture);
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString(actor.IsFemale, "Gameplay/Actors/Sim:ReturnUnicornToWild", new object[0]);
                }
            }

            /// <summary>
            /// Cancelling the dialog returns false and changes nothing. Otherwise
            /// ExecuteReturnToWild clears the unicorn's ties, animates with DoEffect on event 101
            /// and ReturnToWild on event 201, and destroys the actor. After that, this interaction
            /// sleeps for 0x7FFFFFFF ticks instead of returning.
            /// </summary>
            protected override bool Run()
            {
                if (ForceDueToAbuse ||
                   AcceptCancelDialog.Show(Localization.LocalizeString(Actor.IsFemale, "Gameplay/Actors/Sim:UnicornReturnToWild", new object[0])))
                {
                    if (!ForceDueToAbuse)
                    {
                        StyledNotification.Format format = new StyledNotification.Format(Localization.LocalizeString(Actor.IsFemale, "Gameplay/Actors/Sim:UnicornFarewell", new object[0]),
                            Actor.ObjectId, StyledNotification.NotificationStyle.kGameMessageNegative);
                        StyledNotification.Show(format);
                    }

                    ExecuteReturnToWild(Actor, false, DoEffect, ReturnToWild);
                    Sims3.SimIFace.Simulator.Sleep(0x7FFFFFFFu);
                }
                else
                {
                    return false;
                }
                return true;
            }

            public void DoEffect(StateMachineClient sender, IEvent evt)
            {
                OccultUnicorn occult = Actor.OccultManager.GetOccultType(OccultTypes.Unicorn) as OccultUnicorn;
                if (occult == null)
                {
                    return;
                }
                occult.StartUnicornGlow(kGlowVfxRgb, true);
            }

            /// <summary>
            /// Plays the teleport burst at the spine and fades the unicorn out over 0.75, so it
            /// disappears before the Destroy that follows the animation.
            /// </summary>
            public void ReturnToWild(StateMachineClient sender, IEvent evt)
            {
                VisualEffect fx = VisualEffect.Create("ep5UnicornTeleport");
                Slot spine2 = Sim.FXJoints.Spine2;
                fx.SetPosAndOrient(Actor.GetPositionOfSlot(spine2), Actor.GetForwardOfSlot(spine2), Actor.GetUpOfSlot(spine2));
                fx.SubmitOneShotEffect(VisualEffect.TransitionType.SequentialFireAndForget);

                Actor.FadeOut(true, false, 0.75f);
            }

            // bExitingGame - N.B. this function does not animate if quitting the game due to the destroy.
            public static void ExecuteReturnToWild(Sim unicorn, bool bExitingGame, SacsEventHandler vfxEventHandler, SacsEventHandler abilityEventHandler)
            {
                // The steps run in order. The description is made never selectable and loses its
                // relationships first. The selection moves off the unicorn before it leaves the
                // household. The optional animation plays before Destroy, so its handlers still
                // act on a live sim.
                unicorn.SimDescription.IsNeverSelectable = true;
                IEnumerable<Relationship> rels = Relationship.Get(unicorn);
                if (rels != null)
                {
                    // Relationships are copied into a list first, so RemoveRelationship never runs
                    // while the returned sequence is being enumerated. Null entries are skipped.
                    List<Relationship> tmpRel = new List<Relationship>(rels);
                    foreach (Relationship rel in tmpRel)
                    {
                        if (rel != null)
                        {
                            Relationship.RemoveRelationship(rel);
                        }
                    }
                }

                if (PlumbBob.SelectedActor == unicorn)
                {
                    LotManager.SelectNextSim();
                }
                unicorn.Household.Remove(unicorn.SimDescription);
                // When bExitingGame is true the animation is skipped entirely, and the handlers
                // passed in are never called.
                if (!bExitingGame)
                {
                    OccultUnicorn.PlayGenericUnicornAnimation(unicorn, false, null, vfxEventHandler, abilityEventHandler);
                }

                unicorn.Destroy();
            }
        }

        /// <summary>
        /// Brings a unicorn onto a chosen lot with a moonbeam effect and calls young horses there.
        /// The lot must come from a Definition built with the Lot constructor, because the
        /// parameterless constructor leaves SelectedLot null.
        /// </summary>
        public class UnicornSpawn : Interaction<Sim, Sim>
        {
            public sealed class Definition : SoloSimInteractionDefinition<OccultUnicorn.UnicornSpawn>
            {
                public Lot SelectedLot;

                public Definition()
                {
                }

                public Definition(Lot lot)
                {
                    SelectedLot = lot;
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                // Fade out so that we get our 'unfade' a new positional data. Needed for outfit changes.
                Actor.FadeOut(true, false, 0f);

                // SelectedLot is read from whichever Definition instance started this interaction.
                Lot lotToShowOn = (InteractionDefinition as Definition).SelectedLot;

                // Don't place this thing on a corner or bad things happen during the cleanup.
                Vector3 lotCorner = lotToShowOn.Corners[0];
                // The search starts at the lot's first corner but doesn't require that exact spot,
                // respects routing fences and requires room id 0. If nothing is found, Run fails
                // with the actor still faded out.
                FindGoodLocationParams locationParams = new FindGoodLocationParams(lotCorner);
                locationParams.BooleanConstraints = FindGoodLocationBooleans.HasNoPositionConstraint | FindGoodLocationBooleans.UseRoutingFence;
                locationParams.RequiredRoomID = 0;

                Vector3 spawnLocation;
                Vector3 forward;
                if (!GlobalFunctions.FindGoodLocation(Actor, locationParams, out spawnLocation, out forward))
                {
                    return false;
                }

                Actor.SetPosition(spawnLocation);
                Actor.SetForward(forward);
                // The outfit is forced to Everyday both before the animation and again after it.
                Actor.SwitchToOutfitWithoutSpin(Sim.ClothesChangeReason.Force, OutfitCategories.Everyday);
                StateMachineClient smc = null;
                smc = StateMachineClient.Acquire(Actor, "solo_generic");
                smc.SetParameter("AnimationName", "ah_unicorn_spawn_x", ProductVersion.EP5);
                smc.SetActor("x", Actor);
                // Event 150 of the spawn animation fades the unicorn in over 0.15, so it becomes
                // visible partway through the animation rather than at the start.
                smc.AddOneShotScriptEventHandler(150, new SacsEventHandler(MakeUnicornVisible));
                VisualEffect fx = VisualEffect.Create("ep5UnicornMoonBeamsStart");
                fx.SetPosAndOrient(spawnLocation, forward, Vector3.UnitY);
                fx.SubmitOneShotEffect(VisualEffect.TransitionType.SequentialFireAndForget);

                smc.EnterState("x", "Enter");
                smc.RequestState("x", "Play Animation");
                smc.RequestState("x", "Exit");
                smc.RemoveAllEventHandlers();
                smc.Dispose();

                // After the animation the unicorn gets the Wild Horse topic. If it has a horse
                // manager, the post-unsaddle action runs.
                ActiveTopic.AddToSim(Actor, "Wild Horse");
                Actor.SwitchToOutfitWithoutSpin(Sim.ClothesChangeReason.Force, OutfitCategories.Everyday);
                HorseManager horseManager = Actor.SimDescription.HorseManager;
                if (horseManager != null)
                {
                    horseManager.PostUnsaddleHorseAction();
                }

                PetPool validPets;
                // Each instantiated horse in the teen-and-below horse pool gets a non-critical
                // GoToLot to the spawn lot, queued next. Descriptions that can't be found or have
                // no created sim are skipped.
                if (PetPoolManager.TryGetPetPool(PetPoolType.TeenAndBelowHorses, out validPets, false))
                {
                    foreach (ulong horseSimIdString in validPets.SimDescriptionIds)
                    {
                        CAS.SimDescription horseSim = CAS.SimDescription.Find(horseSimIdString);
                        if (horseSim != null)
                        {
                            Sim horseInstance = horseSim.CreatedSim;
                            if (horseInstance != null)
                            {
                                InteractionInstance goToLot = GoToLot.Singleton.CreateInstance(lotToShowOn, horseInstance,
                                    new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior), true, true);
                                horseInstance.InteractionQueue.AddNextIfPossible(goToLot);
                            }
                        }
                    }
                }

                // Energy decay stays frozen while the unicorn is spawned, and UnicornDespawn
                // restores it.
                Actor.Motives.FreezeDecay(CommodityKind.Energy, true);
                return true;
            }

            private void MakeUnicornVisible(StateMachineClient sender, IEvent evt)
            {
                Actor.FadeIn(false, 0.15f);
            }
        }

        /// <summary>
        /// Reverse of UnicornSpawn. It restores energy decay and replays the spawn animation, with
        /// event 150 fading the unicorn out over 0.15. The interaction then sleeps for
        /// uint.MaxValue ticks.
        /// </summary>
        public class UnicornDespawn : Interaction<Sim, Sim>
        {
            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            private sealed class Definition : SoloSimInteractionDefinition<OccultUnicorn.UnicornDespawn>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                Actor.Motives.RestoreDecay(CommodityKind.Energy);
                StateMachineClient smc = null;
                smc = StateMachineClient.Acquire(Actor, "solo_generic");
                smc.SetParameter("AnimationName", "ah_unicorn_spawn_x", ProductVersion.EP5);
                smc.SetActor("x", Actor);
                smc.AddOneShotScriptEventHandler(150, new SacsEventHandler(MakeUnicornInvisible));
                VisualEffect fx = VisualEffect.Create("ep5UnicornMoonBeamsStart");
                fx.SetPosAndOrient(Actor.Position, Actor.ForwardVector, Vector3.UnitY);
                fx.SubmitOneShotEffect(VisualEffect.TransitionType.SequentialFireAndForget);

                smc.EnterState("x", "Enter");
                smc.RequestState("x", "Play Animation");
                smc.RequestState("x", "Exit");

                Sims3.SimIFace.Simulator.Sleep(uint.MaxValue);
                return true;
            }

            private void MakeUnicornInvisible(StateMachineClient sender, IEvent evt)
            {
                Actor.FadeOut(false, true, 0.15f);
            }
        }

        #region DEBUG
        /// <summary>
        /// Debug entry, offered only while the unicorn pool exists and its first description has no
        /// instantiated sim. Run asks UnicornPool to spawn one.
        /// </summary>
        public class DEBUGSpawnUnicorn: ImmediateInteraction<Sim, GameObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : ImmediateInteractionDefinition<Sim, GameObject, OccultUnicorn.DEBUGSpawnUnicorn>
            {
                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {

                    PetPool validPets;
                    if (!PetPoolManager.TryGetPetPool(PetPoolType.Unicorns, out validPets, false))
                    {
                        return false;
                    }
                    // Only the first id in the pool is checked, so availability depends on that
                    // single unicorn.
                    ulong unicornId = validPets.SimDescriptionIds[0];
                    CAS.SimDescription unicornDescription = CAS.SimDescription.Find(unicornId);
                    if (unicornDescription != null && unicornDescription.CreatedSim != null)
                    {
                        return false;
                    }
                    return true;
                }
            }

            protected override bool Run()
            {
                UnicornPool.SpawnNPCUnicorn(true);
                return true;
            }
        }

        /// <summary>
        /// Mirror of the spawn debug entry. It is offered only when the pool's first unicorn
        /// description exists and has an instantiated sim.
        /// </summary>
        public class DEBUGDespawnUnicorn : ImmediateInteraction<Sim, GameObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : ImmediateInteractionDefinition<Sim, GameObject, OccultUnicorn.DEBUGDespawnUnicorn>
            {
                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {

                    PetPool validPets;
                    if (!PetPoolManager.TryGetPetPool(PetPoolType.Unicorns, out validPets, false))
                    {
                        return false;
                    }
                    ulong unicornId = validPets.SimDescriptionIds[0];
                    CAS.SimDescription unicornDescription = CAS.SimDescription.Find(unicornId);
                    if (unicornDescription == null || unicornDescription.CreatedSim == null)
                    {
                        return false;
                    }
                    return true;
                }
            }

            protected override bool Run()
            {
                UnicornPool.DespawnNPCUnicorn();
                return true;
            }
        }
        #endregion

        public OccultUnicorn() { }

        /// <summary>
        /// When this occult replaces another unicorn occult, it keeps the old one's description and
        /// magic point system. An old occult of any other type is ignored.
        /// </summary>
        public override void MergeOccultData(OccultBaseClass oldOccult)
        {
            OccultUnicorn oldUni = oldOccult as OccultUnicorn;
            if (oldUni != null)
            {
                mSimDescription = oldUni.mSimDescription;
                mUnicornMagicPoints = oldUni.MagicPoints;
            }
        }

        /// <summary>
        /// Read-only static accessors that let other systems read these tunables.
        /// </summary>
        public static float MinHygiene { get { return kMinHygiene; } }
        public static float SkillGainRateModifier { get { return kSkillGainRateModifier; } }
        public static float ChanceForLifeFruit { get { return kChanceForLifeFruit; } }
        public static int PetCountForValidSpawnLocation { get { return kPetCountForValidSpawnLocation; } }

        public override OccultTypes ClassOccultType { get { return OccultTypes.Unicorn; } }

        public OccultMagicPointSystem MagicPoints { get { return mUnicornMagicPoints; } }

        /// <summary>
        /// fromRestore is also passed as ignoreUnicornCheck. During a restore, a description
        /// already marked unicorn, a ghost or a pregnant horse can therefore still be re-added.
        /// </summary>
        public override bool CanAdd(SimDescription simDes, bool fromRestore)
        {
            return CanBecomeUnicorn(simDes, false, fromRestore) && base.CanAdd(simDes, fromRestore);
        }

        /// <summary>
        /// The hidden trait is added only if missing, so repeated additions don't stack it. Setup
        /// runs now only if a sim is instantiated. Otherwise MagicPoints stays null until
        /// SetupInstantiatedSim runs.
        /// </summary>
        public override void OnAddition(SimDescription simDes, bool addOutfit, bool isReward, bool fromRestore)
        {
            mSimDescription = simDes;
            if (!mSimDescription.TraitManager.HasElement(TraitNames.UnicornHiddenTrait))
            {
                mSimDescription.TraitManager.AddHiddenElement(TraitNames.UnicornHiddenTrait);
            }
            if (mSimDescription.CreatedSim != null)
            {
                SetupInstantiatedSim(mSimDescription.CreatedSim);
            }
        }

        /// <summary>
        /// Each call builds a new magic point system, replacing any existing one along with its
        /// current points. It also adds the Unicorn Topic and raises every motive's value by one.
        /// </summary>
        public override void SetupInstantiatedSim(Sim owningSim)
        {
            base.SetupInstantiatedSim(owningSim);
            mUnicornMagicPoints = new OccultMagicPointSystem(kMaxMagicPoints, kPowerShortageMagicPoints, kUsedMagicPointsTimeout,
                BuffNames.PowerShortage, BuffNames.PowerFailure, owningSim);
            ActiveTopic.AddToSim(owningSim, "Unicorn Topic");

            foreach (Motive motive in owningSim.Motives.AllMotives)
            {
                ++motive.Value;
            }
        }

        /// <summary>
        /// Magic points are restored only if a point system was ever created. The trait is removed
        /// through the stored description, while the topic is removed from simDes's instantiated
        /// sim when there is one.
        /// </summary>
        public override void OnRemoval(SimDescription simDes)
        {
            if (mUnicornMagicPoints != null)
            {
                mUnicornMagicPoints.RestorePoints();
            }
            mSimDescription.TraitManager.RemoveElement(TraitNames.UnicornHiddenTrait);
            Sim createSim = simDes.CreatedSim;
            if (createSim != null)
            {
                ActiveTopic.RemoveTopicFromSim(createSim, "Unicorn Topic");
            }
        }

        /// <summary>
        /// Marks sim info with the unicorn type and EP5, hides the gender icon and shows the age
        /// icon.
        /// </summary>
        public override void UpdateSimOccultInfo(ref SimInfo.SimOccultInfo info)
        {
            info.OccultType = ClassOccultType;
            info.OccultProductVersion = ProductVersion.EP5;
            info.ShowGenderIcon = false;
            info.ShowAgeIcon = true;
        }

        /// <summary>
        /// Only horses qualify, and mummies, robots, imaginary friends and vampires never do.
        /// ignoreUnicornCheck lifts the ghost, already-unicorn and pregnancy bars.
        /// forImmediateChange adds a bar on teens and younger. Example: a pregnant adult horse
        /// fails with ignoreUnicornCheck false and passes with it true.
        /// </summary>
        public static bool CanBecomeUnicorn(SimDescription simDes, bool forImmediateChange, bool ignoreUnicornCheck)
        {
            if (!simDes.IsHorse ||
                (simDes.IsGhost && !ignoreUnicornCheck) ||
                simDes.IsMummy ||
                simDes.IsRobot ||
                simDes.IsImaginaryFriend ||
                simDes.IsVampire ||
                (simDes.IsUnicorn && !ignoreUnicornCheck) ||
                (simDes.IsPregnant && !ignoreUnicornCheck))
            {
                return false;
            }
            if (forImmediateChange && simDes.TeenOrBelow)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only relinks the description after a fix-up. The magic point system is left as it is.
        /// </summary>
        public override void FixUpOccult(SimDescription simDescription)
        {
            mSimDescription = simDescription;
        }


        /// <summary>
        /// Builds an outfit name from age, a coin-flip palette and gender. Adult or Elder flags
        /// give the a prefix and any other age gives c. For example, an adult female on a Dark flip
        /// gets ahUnicornOutfitDarkFemale, and a child male on Light gets chUnicornOutfitLightMale.
        /// </summary>
        public static string NPCOutfit(bool isFemale, CASAgeGenderFlags age)
        {
            string gender = isFemale ? "Female" : "Male";
            string palette = RandomUtil.CoinFlip() ? "Dark" : "Light";
            bool isAdult = ((age & (CASAgeGenderFlags.Adult | CASAgeGenderFlags.Elder)) != 0);

            return string.Format("{0}hUnicornOutfit{1}{2}", (isAdult ? "a" : "c"), palette, gender);
        }

        /// <summary>
        /// Returns false with a multiplier of 1 when neither side is a unicorn. If both are, the
        /// left one is treated as the unicorn. Multipliers stack: an NPC-pool unicorn with a Good
        /// teen gives 1.5 × 1.5 = 2.25, with an Evil adult 0.75, and with a Good adult 1.5. A sim
        /// with both traits takes only the Good branch.
        /// </summary>
        public static bool CheckForUnicornMultiplier(SimDescription left, SimDescription right, out float unicornMultiplier)
        {
            SimDescription simWithBuff = null;
            SimDescription sim = null;
            unicornMultiplier = 1f;
            if (left.IsUnicorn)
            {
                simWithBuff = left;
                sim = right;
            }
            else if (right.IsUnicorn)
            {
                simWithBuff = right;
                sim = left;
            }
            else
            {
                return false;
            }

            if (sim.IsPet || sim.TeenOrBelow)
            {
                unicornMultiplier *= kUnicornLikingMultiplier;
            }
            // Only the unicorn's instantiated sim is checked. A unicorn without a created sim
            // never counts as from the NPC pool, so the trait multipliers are skipped.
            bool isUnicornFromNPCPool = IsNPCPoolUnicorn(simWithBuff.CreatedSim);
            if (isUnicornFromNPCPool && sim.IsHuman)
            {
                if (sim.TraitManager.HasElement(TraitNames.Good))
                {
                    unicornMultiplier *= kGoodNPCUnicornLikingMultiplier;
                }
                else
                {
                    if (sim.TraitManager.HasElement(TraitNames.Evil))
                    {
                        unicornMultiplier *= kEvilNPCUnicornLikingMultiplier;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true only when the sim is a unicorn and its occult manager holds an
        /// OccultUnicorn. occult is null whenever false is returned.
        /// </summary>
        public static bool TryGetOccultFromSim(Sim sim, out OccultUnicorn occult)
        {
            if (sim != null && sim.SimDescription.IsUnicorn)
            {
                occult = sim.OccultManager.GetOccultType(OccultTypes.Unicorn) as OccultUnicorn;
                if (occult != null)
                {
                    return true;
                }
                return false;
            }
            occult = null;
            return false;
        }

        /// <summary>
        /// False for a null sim, a selectable sim, or a non-unicorn. Otherwise the result depends
        /// on membership in the Unicorns pet pool.
        /// </summary>
        public static bool IsNPCPoolUnicorn(Sim sim)
        {
            if (sim == null)
            {
                return false;
            }
            if (sim.IsSelectable)
            {
                return false;
            }
            SimDescription sd = sim.SimDescription;
            if (!sd.IsUnicorn)
            {
                return false;
            }
            return PetPoolManager.IsPetInPoolType(sd, PetPoolType.Unicorns);
        }

        /// <summary>
        /// Only NPC pool unicorns that already have a relationship with the starter react. An
        /// accepted social with liking above kMinLTRforChanceOfBless queues Unicorn Bless with a
        /// 75% chance. A rejected one with liking below kMaxLTRforChanceOfCurse queues Unicorn
        /// Curse at the same default chance. An accepted social that loses the roll reaches the
        /// else branch, which requires a rejection, so nothing is queued.
        /// </summary>
        public static void PushNPCUnicornInteractionAfterSocial(Sim unicorn, Sim starter, SocialRule effect)
        {
            if (!IsNPCPoolUnicorn(unicorn))
            {
                return;
            }
            Relationship rel = Relationship.Get(unicorn, starter, false);
            if (rel == null)
            {
                return;
            }
            bool isAccepted = effect.LHS.IsSocialAccepted();
            if (isAccepted &&
                rel.LTR.Liking > kMinLTRforChanceOfBless &&
                RandomUtil.RandomChance01(kChanceForBlessAfterSocial))
            {
                SocialInteractionA.Definition def = new SocialInteractionA.Definition("Unicorn Bless", new string[0], null, false);
                // The unicorn is the actor and the starter is the target of the queued social,
                // which is added next in the unicorn's queue.
                unicorn.InteractionQueue.AddNext(def.CreateInstance(starter, unicorn, new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior), false, false));
            }
            else
            {
                if (!isAccepted &&
                    rel.LTR.Liking < kMaxLTRforChanceOfCurse &&
                    RandomUtil.RandomChance01(kChanceForCurseAfterSocial))
                {
                    SocialInteractionA.Definition def = new SocialInteractionA.Definition("Unicorn Curse", new string[0], null, false);
                    unicorn.InteractionQueue.AddNext(def.CreateInstance(starter, unicorn, new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior), false, false));
                }
            }
        }

        /// <summary>
        /// Routes animation events 201 and 202 to starting or stopping the mouth rainbow on the
        /// caller's effect reference. Any other event id is ignored.
        /// </summary>
        public static void HandleUnicornRainbowEvent(IEvent evt, ref VisualEffect unicornEffect, Sim sim)
        {
            if (evt.EventId == kUnicornRainbowStart)
            {
                StartUnicornRainbowVfx(ref unicornEffect, sim);
            }
            else
            {
                if (evt.EventId == kUnicornRainbowStop)
                {
                    StopUnicornRainbowVfx(ref unicornEffect);
                }
            }
        }

        /// <summary>
        /// Does nothing for a missing sim, a non-unicorn, or a sim that is indoors. Any effect
        /// already held in the reference is stopped first, so at most one rainbow is tracked per
        /// reference.
        /// </summary>
        private static void StartUnicornRainbowVfx(ref VisualEffect unicornEffect, Sim sim)
        {
            if (sim == null)
            {
                return;
            }
            if (!sim.SimDescription.IsUnicorn)
            {
                return;
            }
            if (!sim.IsOutside)
            {
                return;
            }
            if (unicornEffect != null)
            {
                StopUnicornRainbowVfx(ref unicornEffect);
            }
            unicornEffect = VisualEffect.Create(RainbowOnMouthEffect);
            unicornEffect.ParentTo(sim, Sim.ContainmentSlots.Mouth);
            unicornEffect.Start();
        }

        /// <summary>
        /// The reference is set to null after disposal, so a repeated stop does nothing.
        /// </summary>
        public static void StopUnicornRainbowVfx(ref VisualEffect unicornEffect)
        {
            if (unicornEffect != null)
            {
                unicornEffect.Stop();
                unicornEffect.Dispose();
                unicornEffect = null;
            }
        }

        /// <summary>
        /// The name is built from parts: Black for hostile, To when aimed at the target, then a
        /// suffix by species and age. Dogs younger than young adult share SmPet with grown cats and
        /// little dogs, and species not listed always get SmPet. Example: hostile, aimed at the
        /// target, child horse gives ep5UnicornBlessBlackSparklesToFoal.
        /// </summary>
        public static string GetUnicornSocialVfxName(Sim target, bool isFriendly, bool isToTarget)
        {
            string partialVfxName = "ep5UnicornBless";
            if (!isFriendly)
            {
                partialVfxName += "Black";
            }
            partialVfxName += "Sparkles";
            if (isToTarget)
            {
                partialVfxName += "To";
            }

            SimDescription targetDescription = target.SimDescription;
            bool youngAdultOrAbove = targetDescription.YoungAdultOrAbove;
            switch (targetDescription.Species)
            {
                case CASAgeGenderFlags.Human:
                    partialVfxName += (youngAdultOrAbove ? "Adult" : "Child");
                    break;
                case CASAgeGenderFlags.Horse:
                    partialVfxName += (youngAdultOrAbove ? "Horse" : "Foal");
                    break;
                case CASAgeGenderFlags.Dog:
                    partialVfxName += (youngAdultOrAbove ? "Dog" : "SmPet");
                    break;
                case CASAgeGenderFlags.Cat:
                case CASAgeGenderFlags.LittleDog:
                    partialVfxName += youngAdultOrAbove ? "SmPet" : "ChildPet";
                    break;
                default:
                    partialVfxName += "SmPet";
                    break;
            }

            return partialVfxName;
        }

        /// <summary>
        /// False when the description has no instantiated sim, no occult manager, no unicorn
        /// occult, or the sim has PowerFailure. Otherwise it returns whatever the point system's
        /// HasPoints reports. It doesn't compare against any ability's cost.
        /// </summary>
        public static bool UnicornMagicPointTest(SimDescription unicornDescription)
        {
            Sim unicornSim = unicornDescription.CreatedSim;
            if (unicornSim == null)
            {
                return false;
            }
            OccultManager occultManager = unicornSim.OccultManager;
            if (occultManager == null)
            {
                return false;
            }
            OccultUnicorn occultUnicorn = occultManager.GetOccultType(OccultTypes.Unicorn) as OccultUnicorn;
            if (occultUnicorn == null)
            {
                return false;
            }
            if (unicornSim.BuffManager.HasElement(BuffNames.PowerFailure))
            {
                return false;
            }

            return occultUnicorn.MagicPoints.HasPoints();
        }

        /// <summary>
        /// Does nothing, without reporting it, when any link from the description to the point
        /// system is missing.
        /// </summary>
        public static void SpendMagicPoints(SimDescription unicornDescription, int magicPoints)
        {
            Sim unicornSim = unicornDescription.CreatedSim;
            if (unicornSim == null)
            {
                return;
            }
            OccultManager occultManager = unicornSim.OccultManager;
            if (occultManager != null)
            {
                OccultUnicorn occultUnicorn = occultManager.GetOccultType(OccultTypes.Unicorn) as OccultUnicorn;
                if (occultUnicorn != null)
                {
                    occultUnicorn.MagicPoints.UsePoints(magicPoints);
                }
            }
        }

        /// <summary>
        /// Young adults and older play a bless or curse animation chosen by isFriendly, and younger
        /// horses always play a head shake. Without a rider the solo machine drives actor x alone.
        /// With one, the mounted machine also casts the rider as z. vfxEventHandler fires on event
        /// 101 and abilityEventHandler on 201, and either may be null.
        /// </summary>
        public static void PlayGenericUnicornAnimation(Sim horse, bool isFriendly, Sim rider, SacsEventHandler vfxEventHandler, SacsEventHandler abilityEventHandler)
        {
            string horseAnimation;
            if (horse.SimDescription.YoungAdultOrAbove)
            {
                horseAnimation = (isFriendly ? "ah2a_soc_neutral_bless_friendly_neutral_x" : "ah2a_soc_neutral_curse_insulting_neutral_x");
            }
            else
            {
                horseAnimation = "ch_idle_stand_shakeHead_x";
            }

            StateMachineClient smc = null;
            if (rider == null)
            {
                smc = StateMachineClient.Acquire(horse, "solo_generic");
                smc.SetParameter("AnimationName", horseAnimation, ProductVersion.EP5);
                smc.SetActor("x", horse);
            }
            else
            {
                string riderAnimation = isFriendly ? "ah2a_soc_neutral_bless_friendly_neutral_z" : "ah2a_soc_neutral_curse_insulting_neutral_z";

                smc = StateMachineClient.Acquire(horse, "solo_genericMounted");
                smc.SetParameter("HorseAnimation", horseAnimation, ProductVersion.EP5);
                smc.SetParameter("RiderAnimation", riderAnimation, ProductVersion.EP5);
                smc.SetActor("x", horse);
                smc.SetActor("z", rider);
            }
            if (vfxEventHandler != null)
            {
                smc.AddOneShotScriptEventHandler(101u, vfxEventHandler);
            }
            if (abilityEventHandler != null)
            {
                smc.AddOneShotScriptEventHandler(kUnicornRainbowStart, abilityEventHandler);
            }
            smc.EnterState("x", "Enter");
            smc.RequestState("x", "Play Animation");
            smc.RequestState("x", "Exit");
            // Handlers are removed and the machine disposed only after Exit has been requested, so
            // both events have had a chance to fire.
            smc.RemoveAllEventHandlers();
            smc.Dispose();
        }

        /// <summary>
        /// Needs an instantiated sim and exactly three color components, or it does nothing. Three
        /// one-shot effects, for the left eye, right eye and horn, get the same color. The black
        /// variants are used when isFriendly is false.
        /// </summary>
        public void StartUnicornGlow(float[] vfxRgb, bool isFriendly)
        {
            Sim simInstance = mSimDescription.CreatedSim;
            if (simInstance == null)
            {
                return;
            }
            if (vfxRgb.Length != 3)
            {
                return;
            }
            VisualEffect eyeL = VisualEffect.Create(isFriendly ? "ep5UnicornEyeGlowLeft" : "ep5UnicornEyeGlowBlackLeft");
            eyeL.SetEffectColorScale(vfxRgb[0], vfxRgb[1], vfxRgb[2]);

            eyeL.ParentTo(simInstance, Sim.FXJoints.LeftEye);
            eyeL.SubmitOneShotEffect(VisualEffect.TransitionType.SequentialFireAndForget);

            VisualEffect eyeR = VisualEffect.Create(isFriendly ? "ep5UnicornEyeGlowRight" : "ep5UnicornEyeGlowBlackRight");
            eyeR.SetEffectColorScale(vfxRgb[0], vfxRgb[1], vfxRgb[2]);
            eyeR.ParentTo(simInstance, Sim.FXJoints.RightEye);
            eyeR.SubmitOneShotEffect(VisualEffect.TransitionType.SequentialFireAndForget);

            VisualEffect horn = VisualEffect.Create(isFriendly ? "ep5UnicornHornGlow" : "ep5UnicornHornBlackGlow");
            horn.SetEffectColorScale(vfxRgb[0], vfxRgb[1], vfxRgb[2]);
            horn.ParentTo(simInstance, Sim.FXJoints.Head);
            horn.SubmitOneShotEffect(VisualEffect.TransitionType.SequentialFireAndForget);
        }

        /// <summary>
        /// A unicorn actor always succeeds: human is set to its rider, or left null when unridden.
        /// A human actor succeeds only while riding a unicorn, and then both are set. Every other
        /// case returns false; a human riding a non-unicorn keeps human set even though the call
        /// fails.
        /// </summary>
        private static bool SetHumanUnicornMembers(Sim actor, out Sim unicorn, out Sim human)
        {
            unicorn = (human = null);
            if (actor.IsUnicorn)
            {
                unicorn = actor;
                BeingRiddenPosture beingRiddenPosture = actor.Posture as BeingRiddenPosture;
                if (beingRiddenPosture != null)
                {
                    human = beingRiddenPosture.Rider;
                }
                return true;
            }
            if (actor.IsHuman)
            {
                human = actor;
                RidingPosture ridingPosture = actor.Posture as RidingPosture;
                if (ridingPosture != null)
                {
                    Sim sim = ridingPosture.Container as Sim;
                    if (sim.IsUnicorn)
                    {
                        unicorn = sim;
                        return true;
                    }
                }
            }
            return false;
        }

        #region Unicorn Props
        /// <summary>
        /// Starts as DateAndTime.Invalid. UnicornIgniteFire.Run records the time of each ignite
        /// here, and its test measures the elapsed minutes from it against kMinutesBetweenIgnites.
        /// </summary>
        public DateAndTime PreviousIgnitedFireTime = DateAndTime.Invalid;
        #endregion
    }
}
