/*
 * Defines a jetpack inventory object, the interactions that use it, and the posture a Sim holds
 * while wearing it. Putting it on (UseJetpack) sets UsingJetpack and pushes WearingJetpackPosture,
 * which moves the jetpack from the Sim's inventory into the world. The posture returns the jetpack
 * to the inventory when it ends, and pops itself after a route that serves a non-jetpack
 * interaction. FlyAround, FlyToLot and FlyHere get the posture, route to invisible jigs and drive
 * the "Jetpack" state machine through take-off, flight and landing states, with crash, death and
 * nausea rolls indexed by Future skill level. The two-Sim socials share
 * GetJetPackSocialDistanceAndSetupJig and EndJetpackSocial; a static cache of the last jig
 * placement test is shared by every caller.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Objects.Island;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Scuba;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Moving;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.CelebritySystem;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Hud;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection.Emit;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Academics;
using static Sims3.SimIFace.Audio;
using Sims3.Gameplay.Objects;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Objects
{
    /// <summary>
    /// Inventory object a Sim wears to fly; the interaction classes below are nested in it so they
    /// can reach its private statics and tunables.
    /// </summary>
    public class Jetpack : GameObject, IPlaceableObject, IHasRouteRadius, INonPurgeableFromNPCInventory, IFutureObject, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent, IVGnomeObject, IWatchable
    {
        private const float kWatchRadius = 3f;
        /// <summary>
        /// Backs the Placed property; it starts true and nothing in this class changes it except
        /// the setter.
        /// </summary>
        private bool mPlaced = true;
        private bool mBeingPlaced = false;
        /// <summary>
        /// True while the jetpack counts as worn, including while it sits in the inventory between
        /// flights. UseJetpack reads it to decide between the start and stop actions, and
        /// PickupJetpack refuses a jetpack that has it set.
        /// </summary>
        private bool mUsingJetpack = false;
        /// <summary>
        /// Main flight effect. Only StartFX creates it and StopFX clears it, so a non-null value
        /// means an effect is playing.
        /// </summary>
        public VisualEffect mJetpackFX;
        private VisualEffect mJetpackWooHooFX;
        /// <summary>
        /// Actor position at the last CheckSpaceForFlyAroundJig placement attempt. It is static, so
        /// one value is shared by every Sim and jetpack.
        /// </summary>
        public static Vector3 mJigStartLocation;
        /// <summary>
        /// Watch interactions currently observing this jetpack. FlyAround sets their reactions from
        /// the landing outcome and ends them when the flight finishes.
        /// </summary>
        public List<IGenericWatchInteraction> mWatchers = new List<IGenericWatchInteraction>();
        /// <summary>
        /// When true, WearingJetpackPosture reports itself as not implicit.
        /// </summary>
        public static bool kDebug = false;
        /// <summary>
        /// Result of the placement attempt made at mJigStartLocation. Read back instead of placing
        /// a new jig when a test is made from the same actor position.
        /// </summary>
        public static bool mJigLocationWasValid = false;


        // Methods
        public Jetpack()
        {
        }

        /// <summary>
        /// Sets the resting model state before base creation runs. WearingJetpackPosture switches
        /// it to "inUse" and back to "onSurface".
        /// </summary>
        public override void OnCreation()
        {
            this.SetGeometryState("onSurface");
            base.OnCreation();
        }

        public override void OnStartup()
        {
            // Registers the jetpack as a Sim inventory item. ItemComp, used for the callbacks
            // below and in Dispose, comes from this component.
            this.AddComponent<ItemComponent>(new object[] { ItemComponent.SimInventoryItem });
            base.AddFlags(GameObject.FlagField.DoesNotStack);
            // Use and FlyToLot are added to both the world and the inventory menus, so they can be
            // chosen whether the jetpack is worn or stored.
            base.AddInteraction(Jetpack.PickupJetpack.PickupJetpackSingleton);
            base.AddInteraction(Jetpack.UseJetpack.Singleton);
            base.AddInventoryInteraction(Jetpack.UseJetpack.Singleton);
            base.AddInteraction(Jetpack.FlyToLot.Singleton);
            base.AddInventoryInteraction(Jetpack.FlyToLot.Singleton);
            // Inventory moves clear UsingJetpack (see the two handlers below). Any caller that
            // needs the flag to stay true across a move has to set it again after the move.
            base.ItemComp.OnAddToInventoryEvent += new Sims3.Gameplay.ObjectComponents.ItemComponent.OnAddToInventoryCallback(this.OnAddToInventoryEvent);
            base.ItemComp.OnRemoveFromInventoryEvent += new Sims3.Gameplay.ObjectComponents.ItemComponent.OnRemoveFromInventoryCallback(this.OnRemoveFromInventoryEvent);
        }

        /// <summary>
        /// Stops both effects softly before the base reset, so no effect stays attached to a reset
        /// object.
        /// </summary>
        protected override void DoReset(Sims3.Gameplay.Abstracts.GameObject.ResetInformation resetInformation)
        {
            this.StopJetpackWooHooFX();
            this.StopFX();
            base.DoReset(resetInformation);
        }

        /// <summary>
        /// Clears UsingJetpack only when the receiving inventory belongs to a Sim. Other inventory
        /// owners leave the flag as it was.
        /// </summary>
        private void OnAddToInventoryEvent(Sims3.Gameplay.Interfaces.IGameObject objAdded, Sims3.Gameplay.Inventory inventory)
        {
            if (inventory.Owner as Sim != null)
            {
                this.UsingJetpack = false;
            }
        }

        /// <summary>
        /// Clears UsingJetpack when a Sim's inventory gives up the jetpack, and always fades it
        /// back in. WearingJetpackPosture cleanup fades it out before storing it, so without this
        /// it would stay invisible once dropped or worn again.
        /// </summary>
        private void OnRemoveFromInventoryEvent(Sims3.Gameplay.Interfaces.IGameObject objRemoved, Sims3.Gameplay.Inventory inventory)
        {
            if (inventory.Owner as Sim != null)
            {
                this.UsingJetpack = false;
            }
            this.FadeIn();
        }

        /// <summary>
        /// Uses hard transitions so the effects end at once. The handlers unsubscribed here are the
        /// ones OnStartup added.
        /// </summary>
        public override void Dispose()
        {
            this.StopJetpackWooHooFX(VisualEffect.TransitionType.HardTransition);
            this.StopFX(VisualEffect.TransitionType.HardTransition);
            base.ItemComp.OnAddToInventoryEvent -= new Sims3.Gameplay.ObjectComponents.ItemComponent.OnAddToInventoryCallback(this.OnAddToInventoryEvent);
            base.ItemComp.OnRemoveFromInventoryEvent -= new Sims3.Gameplay.ObjectComponents.ItemComponent.OnRemoveFromInventoryCallback(this.OnRemoveFromInventoryEvent);
            base.Dispose();
        }

        /// <summary>
        /// Builds the key as the EP11 jetpack prefix, a colon and the given name, for example
        /// "Gameplay/Objects/EP11/Jetpack:NotEnoughSpace".
        /// </summary>
        public static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Duplicates are not checked, so a watcher registered twice stays in the list after a
        /// single UnregisterWatcher.
        /// </summary>
        public void RegisterWatcher(IGenericWatchInteraction watchInteraction)
        {
            this.mWatchers.Add(watchInteraction);

        }

        public void UnregisterWatcher(IGenericWatchInteraction watchInteraction)
        {
            this.mWatchers.Remove(watchInteraction);
        }

        /// <summary>
        /// Returns false only when a needed route fails. Inside the 3–6 m band (default tunables)
        /// with line of sight, the watcher just turns to face the jetpack.
        /// </summary>
        public bool RouteToWatch(Actors.Sim sim)
        {
            bool shouldRoute = true;
            float distance = (sim.Position - this.Position).Length();
            // Both bounds are exclusive, so a Sim exactly 3 or 6 m away still routes.
            if ((distance > kMinWatchDistance) && (distance < kMaxWatchDistance))
            {
                // Inside the band, routing is needed only if the Sim cannot see the jetpack from
                // where it stands.
                shouldRoute = !sim.CouldSeeObject(this, sim.Position);
            }
            if (shouldRoute)
            {
                Route route = sim.CreateRoute();
                // Water planning lets watchers route across water to reach a jetpack Sim flying
                // over a pond or sea.
                route.SetOption(Route.RouteOption.EnableWaterPlanning, true);
                // Plans to any point on the ring between the minimum and maximum watch distances
                // around the jetpack.
                route.PlanToPointRadialRange(this.Position, kMinWatchDistance, kMaxWatchDistance);
                if (!sim.DoRoute(route))
                {
                    return false;
                }
            }
            else
            {
                sim.RouteTurnToFace(this.Position);
            }
            return true;
        }

        /// <summary>
        /// Does nothing if an effect is already running, so repeated animation events do not stack
        /// effects.
        /// </summary>
        public void StartFX()
        {
            if (this.mJetpackFX == null)
            {
                string jetpackEffect = "ep11JetPack_main";
                // With no cause-and-effect service, or in any other world state, the default
                // effect name stays.
                Sims3.Gameplay.TimeTravel.CauseEffectService instance = Sims3.Gameplay.TimeTravel.CauseEffectService.GetInstance();
                if (instance != null)
                {
                    switch (instance.GetCurrentCauseEffectWorldState())
                    {
                        case Sims3.SimIFace.CauseEffectWorldState.kDystopiaState:
                            jetpackEffect = "ep11JetPackDystopia_main";
                            break;

                        case Sims3.SimIFace.CauseEffectWorldState.kUtopiaState:
                            jetpackEffect = "ep11JetPackRainbow_main";
                            break;
                    }
                }
                this.mJetpackFX = VisualEffect.Create(jetpackEffect);
                // Parents the effect to a fixed slot on the jetpack model so it follows the
                // jetpack while it flies.
                this.mJetpackFX.ParentTo(this, (Slot)0x318a282c);
                this.mJetpackFX.Start();
            }
        }

        /// <summary>
        /// The soft-transition overload used by animation events and cleanup paths.
        /// </summary>
        public void StopFX()
        {
            this.StopFX(VisualEffect.TransitionType.SoftTransition);
        }

        public void StopFX(VisualEffect.TransitionType vfxTransitionType)
        {
            if (this.mJetpackFX != null)
            {
                this.mJetpackFX.Stop(vfxTransitionType);
                // The effect is disposed and the field nulled after stopping, so a later StartFX
                // creates a fresh one.
                this.mJetpackFX.Dispose();
                this.mJetpackFX = null;
            }
        }

        /// <summary>
        /// Any woohoo effect already running is hard-stopped and replaced. The new one is placed
        /// once at the actor's pelvis, facing the actor's direction, and is not parented, so it
        /// stays where it was placed.
        /// </summary>
        public void StartJetpackWooHooFX(Actors.Sim Actor)
        {
            if (this.mJetpackWooHooFX != null)
            {
                this.mJetpackWooHooFX.Stop(VisualEffect.TransitionType.HardTransition);
                this.mJetpackWooHooFX.Dispose();
                this.mJetpackWooHooFX = null;
            }
            this.mJetpackWooHooFX = VisualEffect.Create("ep11JetPackWoohoo_main");
            this.mJetpackWooHooFX.SetPosAndOrient(Actor.GetSlotPosition(Actors.Sim.FXJoints.Pelvis), Actor.ForwardVector, Actor.UpVector);
            this.mJetpackWooHooFX.Start();
        }

        public void StopJetpackWooHooFX()
        {
            this.StopJetpackWooHooFX(VisualEffect.TransitionType.SoftTransition);
        }

        /// <summary>
        /// Safe to call when no woohoo effect exists; the null check makes it a no-op.
        /// </summary>
        public void StopJetpackWooHooFX(VisualEffect.TransitionType vfxTransitionType)
        {
            if (this.mJetpackWooHooFX != null)
            {
                this.mJetpackWooHooFX.Stop(vfxTransitionType);
                this.mJetpackWooHooFX.Dispose();
                this.mJetpackWooHooFX = null;
            }
        }

        /// <summary>
        /// Takes a Sim off any jetpack before another ride device is used. The posture is popped
        /// first, and its cleanup puts the jetpack back in the inventory; the flag is then cleared.
        /// </summary>
        public static void StopUsingAnyActiveJetpacks(Actors.Sim sim)
        {
            Jetpack activeJetpack = sim.GetActiveJetpack();
            if (activeJetpack != null)
            {
                sim.PopJetpackPostureIfNecessary();
                activeJetpack.UsingJetpack = false;
            }
        }

        /// <summary>
        /// Shared eligibility rule for every jetpack interaction. Children and younger, pets, Sims
        /// whose current occult type is exactly Unicorn, and Sims with the Werewolf buff are
        /// refused.
        /// </summary>
        public static bool IsAllowedToUseJetpack(Actors.Sim sim)
        {
            if (sim.SimDescription.ChildOrBelow)
            {
                return false;
            }
            if (sim.IsPet)
            {
                return false;
            }
            OccultTypes currentOccultTypes = sim.OccultManager.CurrentOccultTypes;
            // Equality, not a flag test, so only a current occult value of exactly Unicorn is
            // refused here.
            if (currentOccultTypes == OccultTypes.Unicorn)
            {
                return false;
            }
            if (sim.BuffManager.HasAnyElement(new BuffNames[] { BuffNames.Werewolf }))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Looks for room to place the fly-around jig near Target and returns whether it fit. When
        /// destroyJigAfterTest is set, a test from the same actor position as the last attempt
        /// reuses the cached result without placing a jig. The cache is keyed only on the actor's
        /// position, so a test from the same spot with another target gets the earlier answer.
        /// </summary>
        public static bool CheckSpaceForFlyAroundJig(Actors.Sim Actor, Actors.Sim Target, ref SocialJig socialjig, bool suppressTNS, bool destroyJigAfterTest)
        {
            // Cache hit: the same actor position as the last attempt, and the caller wants a
            // yes/no answer only.
            if (destroyJigAfterTest && (Actor.Position == mJigStartLocation))
            {
                if (!mJigLocationWasValid)
                {
                    if (!suppressTNS)
                    {
                        Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "NotEnoughSpace", new object[0]), StyledNotification.NotificationStyle.kGameMessageNegative, Actor.ObjectId);
                    }
                    return false;
                }
                return true;
            }
            SocialJig jig = null;
            // The jig starts out of the world at the actor's position. PlaceAtGoodLocation then
            // searches for room around the target's position.
            jig = GlobalFunctions.CreateObjectOutOfWorld("jetpackFlyAround_jig", ProductVersion.EP11) as SocialJigTwoPerson;
            jig.SetPosition(Actor.Position);
            World.FindGoodLocationParams fglParams = new World.FindGoodLocationParams(Target.Position, (FindGoodLocationBooleans)16);
            // Candidate spots under any roof are rejected, since the flight animation needs open
            // sky.
            fglParams.PlacementCheckFunc = new ValidatePlacementDelegate(CheckJigLocationForRoofs);
            fglParams.InitialSearchDirection = -1;
            // Search radius is capped at 5 m from the target. If nothing fits, the jig is
            // destroyed and the test fails.
            fglParams.MaximumSearchRadius = 5f;
            if (!GlobalFunctions.PlaceAtGoodLocation(jig, fglParams, false))
            {
                jig.Destroy();
                jig = null;
            }
            // Records the attempt's position and result in the shared static cache read by the
            // early-return branch above.
            mJigStartLocation = Actor.Position;
            if (jig == null)
            {
                mJigLocationWasValid = false;
            }
            else
            {
                mJigLocationWasValid = true;
            }
            // A failed search shows the "not enough space" notice unless suppressed. With
            // suppressTNS true it falls through and returns false with a null jig.
            if ((jig == null) && !suppressTNS)
            {
                Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "NotEnoughSpace", new object[0]), StyledNotification.NotificationStyle.kGameMessageNegative, Actor.ObjectId);
                return false;
            }
            // On success the caller owns the placed jig (FlyAround keeps it in mJig and destroys
            // it in Cleanup), unless the caller only wanted a test.
            socialjig = jig;
            if (destroyJigAfterTest && (jig != null))
            {
                jig.Destroy();
                socialjig = null;
            }
            // Reports the value just stored, so a cache hit from the same position returns the
            // same result as this call.
            return mJigLocationWasValid;
        }

        /// <summary>
        /// Jetpack socials use this as their distance and jig setup. It returns the normal social
        /// radius, widened for umbrellas when the action allows them, or -1 when no space is found.
        /// On success both Sims are forced to animate and are registered on the jig.
        /// </summary>
        public static float GetJetPackSocialDistanceAndSetupJig(Actors.Sim Actor, Actors.Sim Target, ref SocialJig SocialJig, ActionData ActionData)
        {
            float socialDistance = Target.GetSocialRadiusWith(Actor);
            bool allowedWithUmbrella = ActionData.IsAllowedWhileCarryingUmbrella;
            if (allowedWithUmbrella)
            {
                socialDistance = Umbrella.IncreaseSocialDistanceIfHoldingUmbrellas(Actor, Target, socialDistance);
            }
            // The "not enough space" notice is shown here (suppressTNS is false) and the jig is
            // kept for the social. -1 tells the caller not to begin.
            if (!CheckSpaceForFlyAroundJig(Actor, Target, ref SocialJig, false, false))
            {
                return -1f;
            }
            // Forced animation stays on until EndJetpackSocial turns it off in the interaction's
            // Cleanup.
            Sims3.SimIFace.Animation.ForceAnimation(Actor.ObjectId, true);
            Sims3.SimIFace.Animation.ForceAnimation(Target.ObjectId, true);
            SocialJig.RegisterParticipants(Actor, Target);
            return socialDistance;
        }

        /// <summary>
        /// Runs from each jetpack social's Cleanup: stops Future skill gain for both Sims, ends the
        /// forced animation started in setup, and counts one jetpack trip for the actor only.
        /// </summary>
        public static void EndJetpackSocial(Actors.Sim actor, Actors.Sim target)
        {
            actor.SkillManager.StopSkillGain(Sims3.Gameplay.Skills.SkillNames.Future);
            target.SkillManager.StopSkillGain(Sims3.Gameplay.Skills.SkillNames.Future);
            Sims3.SimIFace.Animation.ForceAnimation(actor.ObjectId, false);
            Sims3.SimIFace.Animation.ForceAnimation(target.ObjectId, false);
            // AddElement returns the Future skill, so the count is recorded even for a Sim who had
            // not yet gained that skill.
            Sims3.Gameplay.Skills.FutureSkill element = actor.SkillManager.AddElement(Sims3.Gameplay.Skills.SkillNames.Future) as Sims3.Gameplay.Skills.FutureSkill;
            element.JetPackTravel++;
        }

        /// <summary>
        /// Placement filter for the fly-around jig: true only where there is no roof at the
        /// candidate point.
        /// </summary>
        private static bool CheckJigLocationForRoofs(float x, float y, float z, float angle)
        {
            return !World.HasAnyRoofAtPos(new Vector3(x, y, z));
        }

        /// <summary>
        /// Collects destination lots of one kind for FlyToLot. The XOR keeps lots whose community
        /// flag matches the request; for example, communityLot true with a community lot gives XOR
        /// false and the lot passes. The actor's current lot, lots with no venue type, two listed
        /// commercial subtypes and lots with an uncharted-island marker are skipped.
        /// </summary>
        private static ICollection<Lot> GetValidLot(Actors.Sim actor, bool communityLot)
        {
            ICollection<Lot> validLots = new List<Lot>();
            foreach (Lot lot in LotManager.AllLots)
            {
                if (!(communityLot ^ lot.IsCommunityLot) && (actor.LotCurrent != lot) && (lot.GetMetaAutonomyVenueType() != MetaAutonomyVenueType.None) && (lot.CommercialLotSubType != (CommercialLotSubType)27) && (lot.CommercialLotSubType != (CommercialLotSubType)80) && !UnchartedIslandMarker.DoesLotHaveUnchartedIslandMarker(lot))
                {
                    validLots.Add(lot);
                }
            }
            return validLots;
        }

        /// <summary>
        /// Destination check for FlyHere. A lot hit must be outside rooms, and, unless allowSameLot
        /// is set, on a different lot than the actor, with world lots exempt. The hit must be
        /// terrain, lot terrain, sea or pond, and the point must be routable.
        /// </summary>
        private static InteractionTestResult CommonDestinationTest(InteractionInstanceParameters parameters, bool allowSameLot)
        {
            GameObjectHitType hitType = parameters.Hit.mType;
            Vector3 point = parameters.Hit.mPoint;
            if (hitType == GameObjectHitType.LotTerrain)
            {
                LotLocation location = LotLocation.Invalid;
                ulong lotId = World.GetLotLocation(point, ref location);
                Lot lot = LotManager.GetLot(lotId);
                // A room value other than zero means the click landed inside a room, where a
                // landing is refused.
                if ((lot == null) || (location.mRoom != 0))
                {
                    return InteractionTestResult.Gen_BadTerrainType;
                }
                // World lots are exempt from the same-lot rule; FlyHere always passes allowSameLot
                // false.
                if (!lot.IsWorldLot && !allowSameLot && (lot == parameters.Actor.LotCurrent))
                {
                    return InteractionTestResult.Gen_BadTerrainType;
                }
            }
            // Any other hit type, such as an object or a wall, is rejected here.
            if ((hitType != GameObjectHitType.Terrain) && (hitType != GameObjectHitType.LotTerrain) && (hitType != GameObjectHitType.WaterSea) && (hitType != GameObjectHitType.WaterPond))
            {
                return InteractionTestResult.Gen_BadTerrainType;
            }
            Route route = parameters.Actor.CreateRoute();
            // Routability is checked with the actor's own route settings, so the destination must
            // be reachable by that Sim.
            if (!route.IsPointRoutable(parameters.Hit.mPoint))
            {
                return InteractionTestResult.GenericFail;
            }
            return InteractionTestResult.Pass;
        }

        /// <summary>
        /// Refuses when either Sim is scuba diving or in a relaxing posture, for either role.
        /// </summary>
        public static bool IsValidPostureForJetpack(Actors.Sim Actor, Actors.Sim Target)
        {
            if ((Actor.Posture is ScubaDiving) || (Actor.Posture is IRelaxingPosture) || (Target.Posture is ScubaDiving) || (Target.Posture is IRelaxingPosture))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gate a jetpack social can use: the Sims must already be greeted, the actor must be
        /// eligible, must carry the "JetPack" topic that UseJetpack adds, both postures must allow
        /// it, and the actor must have an active jetpack.
        /// </summary>
        public static bool JetpackTestCommon(Actors.Sim actor, Actors.Sim target)
        {
            if (actor.NeedsToBeGreeted(target))
            {
                return false;
            }
            if (!IsAllowedToUseJetpack(actor))
            {
                return false;
            }
            // The topic is added when the jetpack is put on and removed when it is taken off, so
            // socials appear only while it is worn.
            if (!ActiveTopic.HasTopic(actor, "JetPack"))
            {
                return false;
            }
            if (!IsValidPostureForJetpack(actor, target))
            {
                return false;
            }
            if (actor.GetActiveJetpack() == null)
            {
                return false;
            }
            return true;
        }

        private static readonly string sLocalizationKey = "Gameplay/Objects/EP11/Jetpack";
        /// <summary>
        /// Plain flag, with no side effects; see mUsingJetpack for who sets it and when.
        /// </summary>
        public bool UsingJetpack
        {
            get
            {
                return this.mUsingJetpack;
            }
            set
            {
                this.mUsingJetpack = value;
            }
        }
        /// <summary>
        /// Used as CarryRouteToObjectRadius: how close a Sim routes before picking the jetpack up.
        /// </summary>
        [Tunable, TunableComment("Distance away from the Jetpack that the sim will route to in order to pick it up.")]
        private static float kRouteRadiusToPickUp = 0.5f;
        [Tunable, TunableComment("Every time the Sim flies around with someone else their future skill will improve by this amount")]
        public static float kFutureSkillGainPerRide = 100f;
        [Tunable, TunableComment("Every time the Sim puts on a jetpack, their Fun motive will increase by this amount")]
        public static float kFunGainPerRide = 100f;
        /// <summary>
        /// Eleven entries, one per Future skill level 0–10.
        /// </summary>
        [Tunable, TunableComment("Chance of getting a friendly reaction showing jetpack flying skills based on future skill.  Percent (0-100)")]
        public static float[] kShowOffSucccessChance = new float[] { 0f, 0f, 5f, 10f, 15f, 20f, 25f, 30f, 35f, 40f, 50f };
        [Tunable, TunableComment("Fun gained on doing jetpack woohoo. 0 - 100")]
        public static float kFunGainJetPackWoohoo = 25f;
        /// <summary>
        /// Lower and upper bound of the ring RouteToWatch plans onto; a Sim already between them
        /// with line of sight does not route.
        /// </summary>
        [Tunable, TunableComment("Minimum distance a sim will stand away from the target sim to watch flying skill - Vi.")]
        private static float kMinWatchDistance = 3f;
        [Tunable, TunableComment("Maximum distance a sim will stand away from the target sim to watch flying skills -Vi.")]
        private static float kMaxWatchDistance = 6f;
        [Tunable, TunableComment("Description: Reaction broadcaster params for Sims amazed by the Jetpack.")]
        public static ReactionBroadcasterParams kAmazedBroadcastParams = new ReactionBroadcasterParams();
        /// <summary>
        /// Always false; the jetpack can go in an inventory but not be stowed in the world.
        /// </summary>
        public bool CanBeStowedInWorld
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Backs the placeable-object interface; this class only stores the value.
        /// </summary>
        public bool BeingPlaced
        {
            get
            {
                return this.mBeingPlaced;
            }
            set
            {
                this.mBeingPlaced = value;
            }
        }
        public bool Placed
        {
            get
            {
                return this.mPlaced;
            }
            set
            {
                this.mPlaced = value;
            }
        }
        public bool CanBePutInInventory
        {
            get
            {
                return true;
            }
        }
        public bool CanBePlacedOnOtherResidentialLots
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// The placeable-object hook is left empty; nothing happens after placement.
        /// </summary>
        public void PostPlacedBehavior(Sims3.Gameplay.Actors.Sim actor)
        {
        }

        /// <summary>
        /// Interface property that exposes the pickup route radius tunable.
        /// </summary>
        public float CarryRouteToObjectRadius
        {
            get
            {
                return kRouteRadiusToPickUp;
            }
        }


        /// <summary>
        /// Toggles wearing: starts or stops using the jetpack, from the world or from the
        /// inventory.
        /// </summary>
        private sealed class UseJetpack : Interaction<Sim, Jetpack>
        {
            // Nested Types
            [DoesntRequireTuning]
            public sealed class Definition : InteractionDefinition<Sim, Jetpack, UseJetpack>
            {
                /// <summary>
                /// True when the definition is built by UseJetpackProxy, so the action appears
                /// under the jetpack socials submenu instead of its default path.
                /// </summary>
                private bool mInJetpackPieMenu = false;
                public Definition()
                {
                }

                public Definition(bool isInJetpackPieMenu)
                {
                    this.mInJetpackPieMenu = isInJetpackPieMenu;
                }

                /// <summary>
                /// In the inventory, a jetpack already in use always passes, so it can always be
                /// taken off; otherwise the actor must be eligible. In the world, only the actor's
                /// active jetpack passes.
                /// </summary>
                protected override bool Test(Sim a, Jetpack target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.InInventory)
                    {
                        if (target.UsingJetpack)
                        {
                            return true;
                        }
                        return Jetpack.IsAllowedToUseJetpack(a);
                    }
                    if (a.GetActiveJetpack() == target)
                    {
                        return true;
                    }
                    return false;
                }

                /// <summary>
                /// The label follows UsingJetpack: "stop" while worn, "start" otherwise.
                /// </summary>
                protected override string GetInteractionName(Sim a, Jetpack target, InteractionObjectPair interaction)
                {
                    if (target.UsingJetpack)
                    {
                        return Jetpack.LocalizeString(a.IsFemale, "StopUsingJetpack", new object[0]);
                    }
                    return Jetpack.LocalizeString(a.IsFemale, "StartUsingJetpack", new object[0]);
                }

                /// <summary>
                /// Only the proxy-built definition nests under the jetpack socials menu; the
                /// singleton keeps the base path.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    if (this.mInJetpackPieMenu)
                    {
                        return new string[] { Localization.LocalizeString("Gameplay/Excel/Socializing/Action:JetPackSocials", new object[0]) + Localization.Ellipsis };
                    }
                    return base.GetPath(isFemale);
                }
            }

            
            public static readonly InteractionDefinition Singleton = new UseJetpack.Definition();

            // Methods
            protected override bool Run()
            {
                return RunCommon(false);
            }

            protected override bool RunFromInventory()
            {
                return RunCommon(true);
            }

            /// <summary>
            /// Both entry points share this toggle. The tutorial lesson is triggered on every run,
            /// on or off.
            /// </summary>
            private bool RunCommon(bool fromInventory)
            {
                Tutorialette.TriggerLesson(Lessons.FutureTravel, base.Actor);
                // Taking off: drops the social topic, pops the posture if it is worn, then clears
                // the flag. Posture cleanup puts the jetpack back in the inventory and sets the
                // flag true again, so the flag is cleared afterwards.
                if (base.Target.UsingJetpack)
                {
                    ActiveTopic.RemoveTopicFromSim(base.Actor, "JetPack");
                    if (base.Actor.Posture is Jetpack.WearingJetpackPosture)
                    {
                        base.Actor.PopPosture();
                    }
                    base.Target.UsingJetpack = false;
                }
                else
                {
                    // Putting on: any other jetpack and any hoverboard are released first, so only
                    // one ride device is active at a time.
                    Jetpack.StopUsingAnyActiveJetpacks(base.Actor);
                    Hoverboard.StopUsingAnyActiveHoverboards(this.Actor);
                    base.Target.UsingJetpack = true;
                    ActiveTopic.AddToSim(base.Actor, "JetPack");
                    // The flag and topic are set before the posture, since the posture check and
                    // the socials read them.
                    base.Actor.PushJetpackPostureIfNecessary();
                }
                return true;
            }
        }
       
        /// <summary>
        /// Adds jetpack actions to a Sim's menu on themselves; it only contributes menu entries and
        /// is never run.
        /// </summary>
        public sealed class UseJetpackProxy : Interaction<Sim, Sim>
        {
            // Nested Types
            [DoesntRequireTuning]
            
            private sealed class Definition : InteractionDefinition<Sim, Sim, UseJetpackProxy>
            {
                // Methods
                protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair iop)
                {
                    return "Never Displayed: UseJetpackProxy";
                }

                protected override bool Test(Sim Actor, Sim Target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                /// <summary>
                /// Only for a Sim acting on themselves. The FlyToLot pair needs the active jetpack,
                /// while Use falls back to one in the inventory, so a stored jetpack can still be
                /// put on.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim Actor, Sim Target, List<InteractionObjectPair> results)
                {
                    if (Actor == Target)
                    {
                        Jetpack activeJetpack = Actor.GetActiveJetpack();
                        if (activeJetpack != null)
                        {
                            // Adds two FlyToLot entries, community and residential, both shown
                            // under the jetpack socials submenu.
                            results.Add(new InteractionObjectPair(new Jetpack.FlyToLot.Definition(true, true), activeJetpack));
                            results.Add(new InteractionObjectPair(new Jetpack.FlyToLot.Definition(false, true), activeJetpack));
                        }
                        if ((activeJetpack == null) && (Actor.Inventory != null))
                        {
                            activeJetpack = Actor.Inventory.Find<Jetpack>();
                        }
                        if (activeJetpack != null)
                        {
                            // The Use entry goes under the jetpack socials menu as well.
                            results.Add(new InteractionObjectPair(new Jetpack.UseJetpack.Definition(true), activeJetpack));
                        }
                    }
                }
            }

           
            public static readonly InteractionDefinition Singleton = new UseJetpackProxy.Definition();
            // Methods
            protected override bool Run()
            {
                // Only its AddInteractions matters; running the proxy itself throws.
                throw new NotImplementedException("This interaction should never be run");
            }


        }

        /// <summary>
        /// Solo flight show: the Sim routes to a placed jig, wears the jetpack, loops the flight
        /// animation for kNormalDuration sim minutes, then lands normally or crashes, or dies on an
        /// accumulating chance.
        /// </summary>
        public class FlyAround : Interaction<Sim, Sim>, IJetpackInteraction, Actors.IOutfitChangeInteraction, IInteractionInstance
        {
            /// <summary>
            /// Loop length in sim minutes; LoopDel compares the loop's lifetime against it.
            /// </summary>
            [TunableComment("FlyAround will normally last this long, in Sim Minutes"), Tunable]
            private static float kNormalDuration = 120f;
            [Tunable, TunableComment("Sims with this level of future skill (or higher) will use the medium-skill animations")]
            private static int kConfidentFutureSkillLevel = 5;
            [Tunable, TunableComment("Sims with this level of future skill (or higher) will use the high-skill animations")]
            private static int kExpertFutureSkillLevel = 7;
            /// <summary>
            /// Used when the Sim has no Free Flying buff. The buff keeps the running chance between
            /// flights.
            /// </summary>
            [TunableComment("Chance of dying the first time a Sim Flies Around (without the Free Flying buff). Range: 0-100"), Tunable]
            private static float kFirstTimeDeathChance = 1f;
            /// <summary>
            /// Added to the chance stored on an existing Free Flying buff, for example 10 + 5 = 15,
            /// up to kMaxDeathChance.
            /// </summary>
            [Tunable, TunableComment("Cumulative chance of dying that is added each time the Sim does this interaction while already having the Free Flying buff. Range: 0-100")]
            private static float kCumulativeDeathChance = 5f;
            [TunableComment("Death chance will never go higher than this. Range: 0-100"), Tunable]
            private static float kMaxDeathChance = 25f;
            /// <summary>
            /// Indexed by Future skill level 0–10: level 3 gives 20%, level 9 and 10 never crash.
            /// Rolled twice in Run unless overridden.
            /// </summary>
            [TunableComment("Percent chance of normal (non-fatal) failure, by future skill level"), Tunable]
            private static float[] kFailChance = new float[] { 50f, 40f, 30f, 20f, 15f, 10f, 7f, 3f, 1f, 0f, 0f };
            /// <summary>
            /// Indexed by Future skill level: level 0 gives 90%, level 6 and above never become
            /// nauseous.
            /// </summary>
            [TunableComment("Percent chance of getting the Nauseous buff, by future skill level"), Tunable]
            public static float[] kNauseousChance = new float[] { 90f, 80f, 70f, 50f, 20f, 10f, 0f, 0f, 0f, 0f, 0f };

            // Fields
            Sims3.Gameplay.Core.SocialJig mJig;
            /// <summary>
            /// Created by an animation event and destroyed in Cleanup.
            /// </summary>
            private VisualEffect mFireballEffect;
            /// <summary>
            /// Chance rolled once in LoopDel when the loop reaches its full length.
            /// </summary>
            private float mDeathChance;
            /// <summary>
            /// Set by LoopDel; when true, Run kills the Sim after the loop instead of landing.
            /// </summary>
            private bool mShouldDie;
            /// <summary>
            /// First crash roll, made before the loop; a true value makes LoopDel end the loop on
            /// its next tick.
            /// </summary>
            private bool mShouldCrash;

            
            public static readonly ISoloInteractionDefinition Singleton = new FlyAround.Definition();

            // Methods
            public FlyAround()
            {
            }

            /// <summary>
            /// Called each loop tick. A crash ends the loop early. Past the normal duration, the
            /// loop ends, with a death roll first for Sims without the FutureSim trait and for any
            /// selectable Sim.
            /// </summary>
            public void LoopDel(StateMachineClient smc, Sims3.Gameplay.Interactions.InteractionInstance.LoopData loopData)
            {
                if (this.mShouldCrash)
                {
                    base.Actor.AddExitReason(ExitReason.Finished);
                }
                if (loopData.mLifeTime > kNormalDuration)
                {
                    // Only non-selectable Sims with the FutureSim trait skip the death roll.
                    if ((!base.Actor.HasTrait(TraitNames.FutureSim)) || base.Actor.IsSelectable)
                    {
                        // CanBeKilled is checked after the roll, so Sims that cannot die never get
                        // mShouldDie.
                        if (RandomUtil.RandomChance(this.mDeathChance) && base.Actor.CanBeKilled())
                        {
                            this.mShouldDie = true;
                        }
                    }
                    base.Actor.AddExitReason(ExitReason.Finished);
                }
            }

            /// <summary>
            /// Flow: check space and place the jig, route to it, get the posture, roll crash and
            /// death chances, run the looped flight, then resolve death, crash or a normal landing,
            /// update buffs, and release watchers. It returns whether the loop ended happily.
            /// </summary>
            protected override bool Run()
            {
                bool routed;
                Sims3.Gameplay.Skills.FutureSkill element = base.Actor.SkillManager.AddElement(Sims3.Gameplay.Skills.SkillNames.Future) as Sims3.Gameplay.Skills.FutureSkill;
                // Passes false for destroyJigAfterTest, so a successful check leaves the placed
                // jig in mJig for this run; Cleanup destroys it.
                if (!Jetpack.CheckSpaceForFlyAroundJig(base.Actor, base.Target, ref this.mJig, false, false))
                {
                    return false;
                }
                // Registers only the actor; the second jig slot stays empty for the solo flight.
                this.mJig.RegisterParticipants(base.Actor, null);
                // The jig is invisible; it only marks the spot and footprint for the flight.
                this.mJig.SetOpacity(0f, 0f);
                this.mJig.AddToWorld();
                Route route = base.Actor.CreateRoute();
                // The jig's own footprint would block the route to its slot, so it is ignored
                // while planning.
                route.AddObjectToIgnoreForRoute(this.mJig.ObjectId);
                RoutePlanResult result = route.PlanToSlot(this.mJig, SocialJigTwoPerson.RoutingSlots.SimA);
                if (!result.Succeeded())
                {
                    base.Actor.RouteTurnToFace(this.mJig.Position);
                    base.Actor.PlayRouteFailure();
                    return false;
                }
                routed = base.Actor.DoRoute(route);
                if (!routed)
                {
                    return false;
                }
                // If the posture is not already worn, the jetpack is taken from the inventory and
                // the posture built directly, which also moves the jetpack into the world.
                Jetpack activeJetpack = base.Actor.GetActiveJetpack();
                if (!(base.Actor.Posture is Jetpack.WearingJetpackPosture))
                {
                    if (activeJetpack == null)
                    {
                        activeJetpack = base.Actor.Inventory.Find<Jetpack>();
                    }
                    if (activeJetpack == null)
                    {
                        return false;
                    }
                    StateMachineClient client = StateMachineClient.Acquire(base.Actor, "Jetpack");
                    // The posture constructor sets the "x" and "jetpack" actors and enters their
                    // Enter states; "Hold" is then requested so the flight state can follow.
                    base.Actor.Posture = new Jetpack.WearingJetpackPosture(base.Actor, activeJetpack, client);
                    client.RequestState("x", "Hold");
                }
                // Entry and commodity updates start only after routing and posture succeed, so the
                // early returns above skip them.
                base.StandardEntry();
                base.BeginCommodityUpdates();
                // Without a Free Flying buff the chance is the first-time value (1% by default).
                this.mDeathChance = kFirstTimeDeathChance;
                Sims3.Gameplay.ActorSystems.BuffFreeFlying.BuffInstanceFreeFlying buffInstanceFreeFlying = base.Actor.BuffManager.GetElement(Sims3.Gameplay.ActorSystems.BuffNames.FreeFlying) as Sims3.Gameplay.ActorSystems.BuffFreeFlying.BuffInstanceFreeFlying;
                if (buffInstanceFreeFlying != null)
                {
                    // With the buff, for example accumulated 22 gives min(22 + 5, 25) = 25.
                    this.mDeathChance = Math.Min(buffInstanceFreeFlying.mAccumulatedDeathChance + kCumulativeDeathChance, kMaxDeathChance);
                }
                // The buff is added paused during the flight and unpaused after landing. The
                // chance is stored on it so the next flight continues from this value.
                base.Actor.BuffManager.AddElementPaused(Sims3.Gameplay.ActorSystems.BuffNames.FreeFlying, Sims3.Gameplay.ActorSystems.Origin.FromJetpack);
                buffInstanceFreeFlying = base.Actor.BuffManager.GetElement(Sims3.Gameplay.ActorSystems.BuffNames.FreeFlying) as Sims3.Gameplay.ActorSystems.BuffFreeFlying.BuffInstanceFreeFlying;
                buffInstanceFreeFlying.mAccumulatedDeathChance = this.mDeathChance;
                // First crash roll, indexed by Future skill level. SkillLevel is used directly as
                // the index into the 11-entry table.
                this.mShouldCrash = RandomUtil.RandomChance(kFailChance[element.SkillLevel]);
                Jetpack.FlyAround.Definition instance = this.InteractionDefinition as Jetpack.FlyAround.Definition;
                Actors.Sim sim = null;
                Actors.Sim.GenericWatch interaction;
                // An override definition flies without failure: no crash, no death chance, and the
                // given Sim is queued next to watch with a positive reaction.
                if ((instance != null) && instance.mOverrideFail)
                {
                    this.mShouldCrash = false;
                    this.mDeathChance = 0f;
                    sim = instance.mWatchSim;
                    interaction = Actors.Sim.GenericWatch.Singleton.CreateInstance(activeJetpack, sim, new Sims3.Gameplay.Interactions.InteractionPriority(Sims3.Gameplay.Interactions.InteractionPriorityLevel.UserDirected), true, true) as Actors.Sim.GenericWatch;
                    interaction.SetWatchReaction(WatchReactions.WatchAndFeelPositive);
                    sim.InteractionQueue.AddNext(interaction);
                }
                // The posture's state machine drives the flight; the skill parameter picks the
                // novice, normal or skilled animation set.
                StateMachineClient currentStateMachine = this.mCurrentStateMachine = base.Actor.Posture.CurrentStateMachine;
                currentStateMachine.SetParameter("skillLevel", FutureSkillLevel(base.Actor));
                currentStateMachine.AddOneShotScriptEventHandler(0xc9, new SacsEventHandler(this.StartJetPackFX));
                currentStateMachine.AddOneShotScriptEventHandler(0xca, new SacsEventHandler(this.StopJetPackFX));
                currentStateMachine.AddOneShotScriptEventHandler(0x67, new SacsEventHandler(this.HideSim));
                currentStateMachine.AddOneShotScriptEventHandler(0x68, new SacsEventHandler(this.ShowSim));
                currentStateMachine.AddOneShotScriptEventHandler(0x29a, new SacsEventHandler(this.StartFireball));
                // Sets up reactions from Sims who see the jetpack, using the amazed broadcaster
                // tunable.
                Sims3.Gameplay.Skills.FutureSkill.SetupReactToFutureTech(activeJetpack, Jetpack.kAmazedBroadcastParams);
                currentStateMachine.RequestState("x", "FlyAround");
                EventTracker.SendEvent(EventTypeId.kFlyAround, base.Actor);
                // Loops the flight state until LoopDel or something else adds an exit reason; the
                // result feeds commodity updates and the success path below.
                bool isHappy = base.DoLoop(ExitReason.Default, new Sims3.Gameplay.Interactions.InteractionInstance.InsideLoopFunction(this.LoopDel), currentStateMachine);
                // Kept so it can be restored after the death path turns it off.
                bool couldStartFires = base.Actor.SimDescription.CanStartFires;
                if (this.mShouldDie)
                {
                    // Fire starting is turned off before singeing, so the death does not start a
                    // fire; it is restored before returning.
                    base.Actor.SimDescription.CanStartFires = false;
                    Sims3.Gameplay.ActorSystems.BuffSinged.SingeViaInteraction(this, Sims3.Gameplay.ActorSystems.Origin.FromJetpack);
                    // The posture is popped before the kill, so the jetpack goes back into the
                    // inventory first.
                    base.Actor.PopPosture();
                    base.Actor.Kill(SimDescription.DeathType.Jetpack);
                }
                else
                {
                    // A second crash roll is made after the loop if the first one missed and the
                    // override is not set. At skill
                    // 0 (50%) that gives an overall crash chance of 1 - 0.5 × 0.5 = 75%.
                    this.mShouldCrash = this.mShouldCrash || (((instance == null) || !instance.mOverrideFail) && RandomUtil.RandomChance(kFailChance[element.SkillLevel]));
                    // The crash outcome sets every watcher's reaction to negative and plays the
                    // failed landing before holding; otherwise watchers react positively.
                    if (this.mShouldCrash)
                    {
                        foreach (IGenericWatchInteraction watcher in activeJetpack.mWatchers)
                        {
                            watcher.SetWatchReaction(WatchReactions.WatchAndFeelNegative);
                        }
                        currentStateMachine.RequestState("x", "LandFail");
                        currentStateMachine.RequestState("x", "Hold");
                    }
                    else
                    {
                        foreach (IGenericWatchInteraction watcher in activeJetpack.mWatchers)
                        {
                            watcher.SetWatchReaction(WatchReactions.WatchAndFeelPositive);
                        }
                        currentStateMachine.RequestState("x", "Hold");
                    }
                    // Unpausing lets the Free Flying buff time out normally from here on.
                    base.Actor.BuffManager.UnpauseBuff(Sims3.Gameplay.ActorSystems.BuffNames.FreeFlying);
                    // Nausea roll, indexed by skill; for example level 4 gives 20%.
                    if (RandomUtil.RandomChance(kNauseousChance[element.SkillLevel]))
                    {
                        base.Actor.BuffManager.AddElement(Sims3.Gameplay.ActorSystems.BuffNames.Nauseous, Sims3.Gameplay.ActorSystems.Origin.FromJetpack);
                    }
                    // When the jetpack came from the inventory and is not the active one, the
                    // posture is dropped so the Sim does not stay in it.
                    if (base.Actor.GetActiveJetpack() == null)
                    {
                        base.Actor.PopPosture();
                    }
                }
                base.EndCommodityUpdates(isHappy);
                base.StandardExit();
                // Only a happy loop counts as a jetpack trip and fires the fly-around event; a
                // death or an interrupted loop does not.
                if (isHappy)
                {
                    element.JetPackTravel++;
                    EventTracker.SendEvent(EventTypeId.kJetPackFlyAround, base.Actor);
                }
                // Ends each watch interaction that is still the watcher's current one, so watchers
                // stop after the flight whatever the outcome.
                foreach (IGenericWatchInteraction watcher in activeJetpack.mWatchers)
                {
                    Sims3.Gameplay.Interactions.InteractionInstance watchInstance = watcher as Sims3.Gameplay.Interactions.InteractionInstance;
                    if ((watchInstance != null) && (watchInstance.InstanceActor.CurrentInteraction == watchInstance))
                    {
                        watchInstance.InstanceActor.AddExitReason(ExitReason.Finished);
                    }
                }
                // Restores the fire flag saved before the death path, so a surviving Sim keeps the
                // original value as well.
                base.Actor.SimDescription.CanStartFires = couldStartFires;
                return isHappy;
            }

            /// <summary>
            /// Same roof test as Jetpack.CheckJigLocationForRoofs, kept on this class as well.
            /// </summary>
            private static bool CheckJigLocationForRoofs(float x, float y, float z, float angle)
            {
                return !World.HasAnyRoofAtPos(new Vector3(x, y, z));
            }

            /// <summary>
            /// Animation event handler; it goes through the active jetpack, so nothing happens if
            /// none is worn.
            /// </summary>
            public void StartJetPackFX(StateMachineClient sender, IEvent evt)
            {
                Jetpack activeJetpack = base.Actor.GetActiveJetpack();
                if (activeJetpack != null)
                {
                    activeJetpack.StartFX();
                }
            }

            public void StopJetPackFX(StateMachineClient sender, IEvent evt)
            {
                Jetpack activeJetpack = base.Actor.GetActiveJetpack();
                if (activeJetpack != null)
                {
                    activeJetpack.StopFX();
                }
            }

            /// <summary>
            /// The Sim is hidden and shown around parts of the animation; Cleanup makes it fully
            /// visible again in case the show event never arrives.
            /// </summary>
            public void HideSim(StateMachineClient sender, IEvent evt)
            {
                base.Actor.SetOpacity(0f, 0f);
            }

            public void ShowSim(StateMachineClient sender, IEvent evt)
            {
                base.Actor.SetOpacity(1f, 0f);
            }

            /// <summary>
            /// The effect is placed at the actor's position with a fixed world orientation and is
            /// not parented; Cleanup stops it.
            /// </summary>
            public void StartFireball(StateMachineClient sender, IEvent evt)
            {
                this.mFireballEffect = VisualEffect.Create("ep11JetPackSunBurn_main");
                Vector3 position = base.Actor.Position;
                this.mFireballEffect.SetPosAndOrient(position, Vector3.UnitZ, Vector3.UnitY);
                this.mFireballEffect.Start();
            }

            /// <summary>
            /// Assigning a different helper disposes the previous one; Cleanup assigns null to
            /// dispose any remaining helper.
            /// </summary>
            public Sim.SwitchOutfitHelper SwitchOutfitHelper
            {
                get
                {
                    return this.mSwitchOutfitHelper;
                }
                set
                {
                    if (this.mSwitchOutfitHelper != value)
                    {
                        if (this.mSwitchOutfitHelper != null)
                        {
                            this.mSwitchOutfitHelper.Dispose();
                        }
                        this.mSwitchOutfitHelper = value;
                    }
                }
            }
            private Sim.SwitchOutfitHelper mSwitchOutfitHelper;

            /// <summary>
            /// Maps Future skill level to the state machine's animation tier: below 5 "novice", 5–6
            /// "normal", 7 and above "skilled" (default tunables). For example level 6 passes the
            /// first check only and gives "normal".
            /// </summary>
            public static string FutureSkillLevel(Actors.Sim actor)
            {
                string result = "novice";
                if (actor.SkillManager.GetSkillLevel(Sims3.Gameplay.Skills.SkillNames.Future) >= kConfidentFutureSkillLevel)
                {
                    result = "normal";
                }
                if (actor.SkillManager.GetSkillLevel(Sims3.Gameplay.Skills.SkillNames.Future) >= kExpertFutureSkillLevel)
                {
                    result = "skilled";
                }
                return result;
            }

            /// <summary>
            /// Runs on every exit, including the early returns in Run: stops the flight effect,
            /// restores visibility, and destroys the jig and fireball.
            /// </summary>
            public override void Cleanup()
            {
                Jetpack activeJetpack = base.Actor.GetActiveJetpack();
                if (activeJetpack != null)
                {
                    activeJetpack.StopFX();
                }
                this.Actor.SetOpacity(1f, 0f);
                if (this.mJig != null)
                {
                    this.mJig.Destroy();
                    this.mJig = null;
                }
                if (this.mFireballEffect != null)
                {
                    this.mFireballEffect.Stop();
                    this.mFireballEffect.Dispose();
                    this.mFireballEffect = null;
                }
                this.SwitchOutfitHelper = null;
                base.Cleanup();
            }

            // Nested Types
            public sealed class Definition : SoloSimInteractionDefinition<Jetpack.FlyAround>
            {
                /// <summary>
                /// Set by the two-argument constructor; Run uses it to disable both crash rolls and
                /// the death chance and to queue mWatchSim as a watcher.
                /// </summary>
                public bool mOverrideFail;
                public Actors.Sim mWatchSim;
                public Definition()
                    : base()
                {
                }
                public Definition(bool overrideFail, Actors.Sim WatchSim)
                    : base()
                {
                    this.mOverrideFail = overrideFail;
                    this.mWatchSim = WatchSim;
                }
                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Excel/Socializing/Action:JetPackSocials", new object[0]) + Sims3.Gameplay.Utilities.Localization.Ellipsis };
                }
                /// <summary>
                /// Autonomous use only needs a jetpack in the inventory; a user-directed flight
                /// needs an active, worn jetpack. Both then need eligibility, no visible pregnancy
                /// and room for the jig.
                /// </summary>
                protected override bool Test(Actors.Sim a, Actors.Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!Jetpack.IsAllowedToUseJetpack(a))
                    {
                        return false;
                    }
                    if (isAutonomous)
                    {
                        if (!a.Inventory.ContainsType(typeof(Jetpack), 1))
                        {
                            return false;
                        }
                    }
                    else if (a.GetActiveJetpack() == null)
                    {
                        return false;
                    }
                    if (a.SimDescription.IsVisuallyPregnant)
                    {
                        greyedOutTooltipCallback = Sims3.Gameplay.Interactions.InteractionInstance.CreateTooltipCallback(Sims3.Gameplay.Utilities.Localization.LocalizeString(a.SimDescription.IsFemale, "Gameplay/ActorSystems/OccultImaginaryFriend:ImaginaryFriendModeDisabledPregnancy", new object[] { a.SimDescription }));
                        return false;
                    }
                    SocialJig jig = null;
                    // Test-only check: the notice is suppressed and any placed jig is destroyed.
                    // The result is cached for Run from the same position.
                    if (!Jetpack.CheckSpaceForFlyAroundJig(a, target, ref jig, true, true))
                    {
                        greyedOutTooltipCallback = Sims3.Gameplay.Interactions.InteractionInstance.CreateTooltipCallback(Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Objects/EP11/Jetpack:NotEnoughSpace", new object[] { target }));
                        return false;
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// Lets the player pick a destination lot, then hands off to FlyHere with a landing point
        /// near the lot's entrance.
        /// </summary>
        public class FlyToLot : Interaction<Sim, Jetpack>, IJetpackInteraction
        {
            // Nested Types
            public sealed class Definition : InteractionDefinition<Sim, Jetpack, Jetpack.FlyToLot>
            {
                // Fields
                public bool mFlyToCommunityLot;
                /// <summary>
                /// Set only by the proxy's two-argument constructor, to show the action under the
                /// jetpack socials submenu.
                /// </summary>
                private bool mInJetpackPieMenu;

                // Methods
                public Definition()
                {
                }

                public Definition(bool flyToCommunityLot)
                {
                    this.mFlyToCommunityLot = flyToCommunityLot;
                }

                public Definition(bool flyToCommunityLot, bool isInJetpackPieMenu)
                {
                    this.mFlyToCommunityLot = flyToCommunityLot;
                    this.mInJetpackPieMenu = isInJetpackPieMenu;
                }

                /// <summary>
                /// Matches UseJetpack: only the proxy-built definitions nest under the jetpack
                /// socials menu.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    if (this.mInJetpackPieMenu)
                    {
                        return new string[] { Localization.LocalizeString("Gameplay/Excel/Socializing/Action:JetPackSocials", new object[0]) + Localization.Ellipsis };
                    }
                    return base.GetPath(isFemale);
                }

                /// <summary>
                /// Requires an eligible actor whose active jetpack is this target; a pregnant actor
                /// gets a tooltip instead.
                /// </summary>
                protected override bool Test(Sim actor, Jetpack target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!Jetpack.IsAllowedToUseJetpack(actor))
                    {
                        return false;
                    }
                    if (actor.GetActiveJetpack() == null)
                    {
                        return false;
                    }
                    if (actor.GetActiveJetpack() != target)
                    {
                        return false;
                    }
                    if (actor.SimDescription.IsPregnant)
                    {
                        greyedOutTooltipCallback = Sims3.Gameplay.Interactions.InteractionInstance.CreateTooltipCallback(Sims3.Gameplay.Utilities.Localization.LocalizeString(actor.IsFemale, "Gameplay/Actors/Sim:PregnantFailure", new object[0]));
                        return false;
                    }
                    return true;
                }

                /// <summary>
                /// The label follows the lot kind stored in the definition.
                /// </summary>
                protected override string GetInteractionName(Sim a, Jetpack target, InteractionObjectPair interaction)
                {
                    if (this.mFlyToCommunityLot)
                    {
                        return Jetpack.LocalizeString(a.IsFemale, "FlyToCommunityLot", new object[0]);
                    }
                    return Jetpack.LocalizeString(a.IsFemale, "FlyToResidentialLot", new object[0]);
                }

                /// <summary>
                /// Expands the singleton into the residential (false) and community (true) variants
                /// shown in the menu.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Jetpack target, List<InteractionObjectPair> results)
                {
                    results.Add(new InteractionObjectPair(new Jetpack.FlyToLot.Definition(false), target as GameObject));
                    results.Add(new InteractionObjectPair(new Jetpack.FlyToLot.Definition(true), target as GameObject));
                }
            }
          
            public static readonly InteractionDefinition Singleton = new FlyToLot.Definition();
            // Methods
            protected override bool RunFromInventory()
            {
                return this.Run();
            }

            /// <summary>
            /// Returns false if no lot is chosen or no free spot is found near the entrance;
            /// otherwise it clears the queue and continues with FlyHere.
            /// </summary>
            protected override bool Run()
            {
                bool isRouteSucceeding = true;
                FlyToLot.Definition definition = this.InteractionDefinition as FlyToLot.Definition;
                bool flyToCommunityLot = definition.mFlyToCommunityLot;
                // The current lot is excluded, so the list offers only other lots of the requested
                // kind.
                ICollection<Lot> validLot = Jetpack.GetValidLot(Actor, flyToCommunityLot);
                // Shows the lot picker; null means the player cancelled or picked nothing.
                Lot chosenLot = CarOwnable.ChooseLot(validLot, "Gameplay/Objects/EP11/Jetpack:ChooseTargetLot", "Gameplay/Objects/EP11/Jetpack:FlyMeToTheLot");
                if (chosenLot == null)
                {
                    return false;
                }
                Vector3 point = Vector3.Zero;
                // The entrance target point is the search start; FindGoodLocationNearby below
                // moves it to a free outdoor spot.
                point = chosenLot.GetEntraceTargetPoint();
                
                FindGoodLocationBooleans optBoolean = (FindGoodLocationBooleans)262548;
                GlobalFunctions.FindGoodLocationStrategies optStrategy = GlobalFunctions.FindGoodLocationStrategies.Anywhere | GlobalFunctions.FindGoodLocationStrategies.Outdoors;
                Vector3 forward = Actor.ForwardVector;
                isRouteSucceeding = GlobalFunctions.FindGoodLocationNearby(Actor, ref point, ref forward, 0f, optStrategy, optBoolean);
                if (!isRouteSucceeding)
                {
                    return false;
                }
                // Everything queued is cancelled so the flight is not followed by stale
                // interactions.
                Actor.InteractionQueue.CancelAllInteractions();
                GameObjectHit targetHit = new GameObjectHit(GameObjectHitType.Terrain);
                targetHit.mPoint = point;
                // The hit is built as plain terrain at the found point, so FlyHere lands there as
                // though the ground had been clicked.
                InteractionInstanceParameters tempParameters = new InteractionInstanceParameters(new InteractionObjectPair(FlyHere.Singleton, Terrain.Singleton), Actor, new InteractionPriority(InteractionPriorityLevel.RequiredNPCBehavior), false, false, targetHit);
                Sims3.Gameplay.Interactions.InteractionInstance interaction = FlyHere.Singleton.CreateInstanceFromParameters(ref tempParameters);
                // Pushed as a continuation of this interaction, so FlyHere runs next.
                Actor.InteractionQueue.PushAsContinuation(interaction, true);
                return isRouteSucceeding;
            }
        }

        /// <summary>
        /// Terrain click action: flies the Sim from a take-off jig near them to a landing jig at
        /// the clicked point, with a crash, super-cool or normal landing.
        /// </summary>
        public class FlyHere : Sims3.Gameplay.Interactions.TerrainInteraction, IJetpackInteraction
        {
            // Nested Types
          
            private Sims3.Gameplay.Core.SocialJigOnePerson mTakeOffJigPerson;
            /// <summary>
            /// On a crash, the landing uses a fail-landing jig; otherwise a second take-off jig
            /// marks the landing spot.
            /// </summary>
            private Sims3.Gameplay.Core.SocialJigOnePerson mFailJigPerson;

            // Fields
            [TunableComment("Percent chance of crash landing, by future skill level"), Tunable]
            private static float[] kFailChance = new float[] { 40f, 30f, 20f, 15f, 10f, 5f, 3f, 1f, 0f, 0f, 0f };
            [TunableComment("Percent chance of doing a super-cool landing, by future skill level"), Tunable]
            private static float[] kSuperCoolChance = new float[] { 0f, 1f, 3f, 5f, 10f, 15f, 20f, 25f, 30f, 35f, 40f };
            /// <summary>
            /// Parallel to kAdditionalFallChanceAmounts: trait i adds amount i. Both arrays must
            /// stay the same length.
            /// </summary>
            [TunableComment("Increase kFallChance if the Sim has any of these traits"), Tunable]
            public static TraitNames[] kAdditionalFallChanceTraits = new TraitNames[] { TraitNames.AntiTV, TraitNames.Unlucky, TraitNames.Clumsy };
            [Tunable, TunableComment("Percent added to kFallChance if the Sim has any of the kAdditionalFallChanceTraits. (0-100)")]
            public static float[] kAdditionalFallChanceAmounts = new float[] { 30f, 30f, 30f };
            /// <summary>
            /// Hash of the icon name, computed once and used by GetIconKey.
            /// </summary>
            private static readonly ulong kIconNameHash = Sims3.SimIFace.ResourceUtils.HashString64("w_fly_around");

            // Methods
            public override Sims3.SimIFace.ThumbnailKey GetIconKey()
            {
                // Builds the thumbnail key from the icon hash, a fixed resource type and the EP11
                // group.
                return new Sims3.SimIFace.ThumbnailKey(new Sims3.SimIFace.ResourceKey(kIconNameHash, 0x2f7d0004, Sims3.SimIFace.ResourceUtils.ProductVersionToGroupId(Sims3.SimIFace.ProductVersion.EP11)), Sims3.SimIFace.ThumbnailSize.Medium);
            }

            /// <summary>
            /// Rolls the landing outcome, leaves a pool if needed, places both invisible jigs,
            /// routes to take-off, plays take-off, moves the Sim to the landing slot, plays the
            /// landing and routes to the clicked point.
            /// </summary>
            protected override bool Run()
            {
                bool routed = false;
                Sims3.Gameplay.Skills.FutureSkill element = base.Actor.SkillManager.AddElement(Sims3.Gameplay.Skills.SkillNames.Future) as Sims3.Gameplay.Skills.FutureSkill;
                // Base crash chance by Future skill level, for example 40% at level 0.
                float failChance = kFailChance[element.SkillLevel];
                // Trait bonuses add up: a level 0 Sim who is Unlucky and Clumsy gets 40 + 30 + 30
                // = 100.
                for (int i = 0; i < kAdditionalFallChanceTraits.Length; i++)
                {
                    if (base.Actor.HasTrait(kAdditionalFallChanceTraits[i]))
                    {
                        failChance += kAdditionalFallChanceAmounts[i];
                    }
                }
                bool shouldCrash = RandomUtil.RandomChance(failChance);
                // Rolled independently, but a crash takes priority over the super-cool landing
                // below.
                bool landSuperCool = RandomUtil.RandomChance(kSuperCoolChance[element.SkillLevel]);
                // A swimming Sim is taken out of the pool first; if they are still swimming
                // afterwards, the flight is abandoned.
                if (base.Actor.Posture is SwimmingInPool)
                {
                    InteractionInstance interaction = GetOutOfPool.Singleton.CreateInstance(base.Actor.Posture.Container, base.Actor, base.GetPriority(), this.Autonomous, this.CancellableByPlayer);
                    interaction.RunInteraction();
                    if (base.Actor.Posture is SwimmingInPool)
                    {
                        return false;
                    }
                }
                // Both jigs are created out of the world; a failed creation ends the run before
                // any routing.
                this.mTakeOffJigPerson = GlobalFunctions.CreateObjectOutOfWorld("jetpackTakeOff_jig", Sims3.SimIFace.ProductVersion.EP11) as Sims3.Gameplay.Core.SocialJigOnePerson;
                if (shouldCrash)
                {
                    this.mFailJigPerson = GlobalFunctions.CreateObjectOutOfWorld("jetpackLandFail_jig", Sims3.SimIFace.ProductVersion.EP11) as Sims3.Gameplay.Core.SocialJigOnePerson;
                }
                else
                {
                    this.mFailJigPerson = GlobalFunctions.CreateObjectOutOfWorld("jetpackTakeOff_jig", Sims3.SimIFace.ProductVersion.EP11) as Sims3.Gameplay.Core.SocialJigOnePerson;
                }
                if ((this.mTakeOffJigPerson == null) || (this.mFailJigPerson == null))
                {
                    return false;
                }
                this.mTakeOffJigPerson.RegisterParticipants(base.Actor, null);
                this.mFailJigPerson.RegisterParticipants(base.Actor, null);
                Vector3 position = base.Actor.Position;
                // Both jigs face from the Sim toward the clicked point unless the location search
                // changes the direction.
                Vector3 forward = (base.Hit.mPoint - base.Actor.Position).Normalize();
                Vector3 takeOffForward = forward;
                Vector3 point = base.Hit.mPoint;
                // The landing point is dropped to level 0 height at the clicked x and z.
                point.y = World.GetLevelHeight(point.x, point.z, 0);
                Vector3 failForward = forward;
                Sims3.SimIFace.FindGoodLocationBooleans optBoolean = (Sims3.SimIFace.FindGoodLocationBooleans)262548;
                GlobalFunctions.FindGoodLocationStrategies optStrategy = GlobalFunctions.FindGoodLocationStrategies.Anywhere | GlobalFunctions.FindGoodLocationStrategies.Outdoors;
                bool takeOffLocationFound = false;
                bool landingLocationFound = false;
                // Indoors, the take-off spot is searched from terrain height below the Sim;
                // outdoors the Sim's own position is used as is.
                if (!base.Actor.IsOutside)
                {
                    position.y = World.GetTerrainHeight(position.x, position.z);
                    takeOffLocationFound = GlobalFunctions.FindGoodLocationNearby(this.mTakeOffJigPerson, ref position, ref takeOffForward, 0f, optStrategy, optBoolean);
                }
                else
                {
                    takeOffLocationFound = true;
                }
                if (!takeOffLocationFound)
                {
                    return false;
                }
                // The landing jig must fit near the clicked point, or the flight is refused before
                // any animation.
                landingLocationFound = GlobalFunctions.FindGoodLocationNearby(this.mFailJigPerson, ref point, ref failForward, 0f, optStrategy, optBoolean);
                if (!landingLocationFound)
                {
                    return false;
                }
                // Always true here, since a failed search returned above; both jigs are placed
                // invisibly and the Sim routes to the take-off slot.
                if (takeOffLocationFound)
                {
                    this.mTakeOffJigPerson.SetPosition(position);
                    this.mTakeOffJigPerson.SetForward(takeOffForward);
                    this.mTakeOffJigPerson.SetOpacity(0f, 0f);
                    this.mTakeOffJigPerson.AddToWorld();
                    this.mFailJigPerson.SetPosition(point);
                    this.mFailJigPerson.SetForward(failForward);
                    this.mFailJigPerson.SetOpacity(0f, 0f);
                    this.mFailJigPerson.AddToWorld();
                    Route route = base.Actor.CreateRoute();
                    // The take-off jig's footprint is ignored so it does not block its own slot.
                    route.AddObjectToIgnoreForRoute(this.mTakeOffJigPerson.ObjectId);
                    RoutePlanResult result = route.PlanToSlot(this.mTakeOffJigPerson, SocialJigOnePerson.RoutingSlots.SimA);
                    if (!result.Succeeded())
                    {
                        base.Actor.RouteTurnToFace(this.mTakeOffJigPerson.Position);
                        base.Actor.PlayRouteFailure();
                        return false;
                    }
                    routed = base.Actor.DoRoute(route);
                }
                if (!routed)
                {
                    return false;
                }
                // Same posture setup as FlyAround: use the worn posture, or build it from an
                // inventory jetpack.
                Jetpack activeJetpack = base.Actor.GetActiveJetpack();
                if (!(base.Actor.Posture is Jetpack.WearingJetpackPosture))
                {
                    if (activeJetpack == null)
                    {
                        activeJetpack = base.Actor.Inventory.Find<Jetpack>();
                    }
                    if (activeJetpack == null)
                    {
                        return false;
                    }
                    StateMachineClient client = StateMachineClient.Acquire(base.Actor, "Jetpack");
                    base.Actor.Posture = new Jetpack.WearingJetpackPosture(base.Actor, activeJetpack, client);
                    client.RequestState("x", "Hold");
                }
                base.StandardEntry();
                base.BeginCommodityUpdates();
                // Only the effect start and stop handlers are registered here; the landing states
                // follow the take-off state in order.
                StateMachineClient smc = base.Actor.Posture.CurrentStateMachine;
                smc.AddOneShotScriptEventHandler(0xc9, new SacsEventHandler(this.StartJetPackFX));
                smc.AddOneShotScriptEventHandler(0xca, new SacsEventHandler(this.StopJetPackFX));
                smc.RequestState("x", "TakeOff");
                // The Sim is moved straight to the landing slot between take-off and landing, so
                // the landing animation plays at the destination.
                base.Actor.SetPosition(this.mFailJigPerson.GetPositionOfSlot(SocialJigOnePerson.RoutingSlots.SimA));
                if (shouldCrash)
                {
                    smc.RequestState("x", "LandFail");
                }
                else if (landSuperCool)
                {
                    smc.RequestState("x", "LandSuperCool");
                }
                else
                {
                    smc.RequestState("x", "LandNormal");
                }
                // Jigs are destroyed and nulled on success so Cleanup does not destroy them again.
                this.mTakeOffJigPerson.Destroy();
                this.mTakeOffJigPerson = null;
                this.mFailJigPerson.Destroy();
                this.mFailJigPerson = null;
                smc.RequestState("x", "Hold");
                base.EndCommodityUpdates(true);
                base.StandardExit();
                element.JetPackTravel++;
                // Final walk from the landing slot to the exact clicked point.
                base.Actor.RouteToPoint(point);
                return true;
            }

            public void StartJetPackFX(StateMachineClient sender, IEvent evt)
            {
                Jetpack activeJetpack = base.Actor.GetActiveJetpack();
                if (activeJetpack != null)
                {
                    activeJetpack.StartFX();
                }
            }

            public void StopJetPackFX(StateMachineClient sender, IEvent evt)
            {
                Jetpack activeJetpack = base.Actor.GetActiveJetpack();
                if (activeJetpack != null)
                {
                    activeJetpack.StopFX();
                }
            }

            /// <summary>
            /// Stops the flight effect and destroys any jigs still held, so early returns in Run do
            /// not leave them in the world.
            /// </summary>
            public override void Cleanup()
            {
                Jetpack activeJetpack = base.Actor.GetActiveJetpack();
                if (activeJetpack != null)
                {
                    activeJetpack.StopFX();
                }
                if (this.mTakeOffJigPerson != null)
                {
                    this.mTakeOffJigPerson.Destroy();
                    this.mTakeOffJigPerson = null;
                }
                if (this.mFailJigPerson != null)
                {
                    this.mFailJigPerson.Destroy();
                    this.mFailJigPerson = null;
                }
                base.Cleanup();
            }

           
            public sealed class Definition : InteractionDefinition<Sim, Terrain, Jetpack.FlyHere>
            {
                // Methods
                public Definition()
                {
                }

                /// <summary>
                /// Runs the base test, then the shared destination check with same-lot landings
                /// refused.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    InteractionTestResult result = base.Test(ref parameters, ref greyedOutTooltipCallback);
                    if (result != InteractionTestResult.Pass)
                    {
                        return result;
                    }
                    return Jetpack.CommonDestinationTest(parameters, false);
                }

                /// <summary>
                /// Refused while riding or without an active jetpack; visible pregnancy greys it
                /// out with a tooltip.
                /// </summary>
                protected override bool Test(Sim a, Sims3.Gameplay.Core.Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (a.IsInRidingPosture)
                    {
                        return false;
                    }
                    if (a.GetActiveJetpack() == null)
                    {
                        return false;
                    }
                    if (a.SimDescription.IsVisuallyPregnant)
                    {
                        greyedOutTooltipCallback = Sims3.Gameplay.Interactions.InteractionInstance.CreateTooltipCallback(Sims3.Gameplay.Utilities.Localization.LocalizeString(a.SimDescription.IsFemale, "Gameplay/ActorSystems/OccultImaginaryFriend:ImaginaryFriendModeDisabledPregnancy", new object[] { a.SimDescription }));
                        return false;
                    }
                    return true;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();
        }

        /// <summary>
        /// Pickup that refuses a jetpack that is in use or sitting in another owner's inventory.
        /// </summary>
        public class PickupJetpack : Sims3.Gameplay.ActorSystems.PutInInventory
        {
            // Nested Types
            public class PickupJetpackDefinition : InteractionDefinition<Sim, Jetpack, Jetpack.PickupJetpack>
            {
                // Methods
                protected override bool Test(Sim Actor, Jetpack Target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // A worn jetpack cannot be picked up; the UseJetpack toggle is the way to take
                    // it off.
                    if (Target.UsingJetpack)
                    {
                        return false;
                    }
                    if (Target.ItemComp != null)
                    {
                        // Allowed when the jetpack is loose in the world or already in this
                        // actor's inventory, subject to the user-pickup check.
                        if ((Target.ItemComp.InventoryParent == null) || (Target.ItemComp.InventoryParent.Owner == Actor))
                        {
                            return Target.HandToolAllowUserPickup();
                        }
                    }
                    return false;
                }
            }

            public static readonly Jetpack.PickupJetpack.PickupJetpackDefinition PickupJetpackSingleton = new Jetpack.PickupJetpack.PickupJetpackDefinition();
        }

        /// <summary>
        /// Two-Sim jetpack social; like the other socials below, it uses the shared jetpack jig
        /// setup and EndJetpackSocial on cleanup.
        /// </summary>
        public class JetPackKiss : Sims3.Gameplay.Socializing.SocialInteractionA, IJetpackInteraction
        {
            // Nested Types
            public sealed class Definition : Sims3.Gameplay.Socializing.SocialInteractionA.Definition
            {
                // Methods
                public Definition()
                    : base("Jetpack Kiss", new string[0], null, false)
                {
                }

                /// <summary>
                /// Creates the social's own instance type so the overrides below are used.
                /// </summary>
                protected override Sims3.Gameplay.Interactions.InteractionInstance CreateInstance(ref Sims3.Gameplay.Interactions.InteractionInstanceParameters parameters)
                {
                    Sims3.Gameplay.Socializing.SocialInteractionA socialInteraction = new Jetpack.JetPackKiss();
                    socialInteraction.Init(ref parameters);
                    return socialInteraction;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Excel/Socializing/Action:JetPackSocials", new object[0]) + Sims3.Gameplay.Utilities.Localization.Ellipsis };
                }

                protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
                {
                    return Localization.LocalizeString("Gameplay/Excel/Socializing/Action:JetpackKiss", new object[0]);
                }

                /// <summary>
                /// Accepts every actor and target pair; no condition is checked in this test.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            // Methods
            protected override float GetSocialDistanceAndSetupJig()
            {
                // Returns -1 when no space is found, which stops the social from beginning.
                return Jetpack.GetJetPackSocialDistanceAndSetupJig(base.Actor, base.Target, ref this.SocialJig, this.ActionData);
            }

            /// <summary>
            /// Shared teardown runs before the base cleanup, so forced animation and skill gain
            /// stop even on an interrupted social.
            /// </summary>
            public override void Cleanup()
            {
                Jetpack.EndJetpackSocial(base.Actor, base.Target);
                base.Cleanup();
            }

           
            public static readonly InteractionDefinition Singleton = new JetPackKiss.Definition();
        }

        public class JetPackSlowDance : Sims3.Gameplay.Socializing.SocialInteractionA, IJetpackInteraction
        {
            // Nested Types
            public sealed class Definition : Sims3.Gameplay.Socializing.SocialInteractionA.Definition
            {
                // Methods
                public Definition()
                    : base("Jetpack Slow Dance", new string[0], null, false)
                {
                }

                protected override Sims3.Gameplay.Interactions.InteractionInstance CreateInstance(ref Sims3.Gameplay.Interactions.InteractionInstanceParameters parameters)
                {
                    Sims3.Gameplay.Socializing.SocialInteractionA socialInteraction = new Jetpack.JetPackSlowDance();
                    socialInteraction.Init(ref parameters);
                    return socialInteraction;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Excel/Socializing/Action:JetPackSocials", new object[0]) + Sims3.Gameplay.Utilities.Localization.Ellipsis };
                }

                protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
                {
                    return Localization.LocalizeString("Gameplay/Excel/Socializing/Action:JetPackSlowDance", new object[0]);
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

           
            public static readonly InteractionDefinition Singleton = new JetPackSlowDance.Definition();
            // Methods
            protected override float GetSocialDistanceAndSetupJig()
            {
                return Jetpack.GetJetPackSocialDistanceAndSetupJig(base.Actor, base.Target, ref this.SocialJig, this.ActionData);
            }

            public override void Cleanup()
            {
                Jetpack.EndJetpackSocial(base.Actor, base.Target);
                base.Cleanup();
            }
        }

        /// <summary>
        /// Jetpack woohoo social; besides the shared teardown, its cleanup stops the flight and
        /// woohoo effects on the actor's jetpack.
        /// </summary>
        public class JetPackWoohoo : Sims3.Gameplay.Socializing.SocialInteractionA, IJetpackInteraction
        {
            // Nested Types
            public sealed class Definition : Sims3.Gameplay.Socializing.SocialInteractionA.Definition
            {
                // Methods
                public Definition()
                    : base("Jetpack Woohoo", new string[0], null, false)
                {
                }

                protected override Sims3.Gameplay.Interactions.InteractionInstance CreateInstance(ref Sims3.Gameplay.Interactions.InteractionInstanceParameters parameters)
                {
                    Sims3.Gameplay.Socializing.SocialInteractionA socialInteraction = new Jetpack.JetPackWoohoo();
                    socialInteraction.Init(ref parameters);
                    return socialInteraction;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Excel/Socializing/Action:JetPackSocials", new object[0]) + Sims3.Gameplay.Utilities.Localization.Ellipsis };
                }

                protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
                {
                    return Localization.LocalizeString("Gameplay/Excel/Socializing/Action:JetPackWoohoo", new object[0]);
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            public static readonly InteractionDefinition Singleton = new JetPackWoohoo.Definition();

            protected override float GetSocialDistanceAndSetupJig()
            {
                return Jetpack.GetJetPackSocialDistanceAndSetupJig(base.Actor, base.Target, ref this.SocialJig, this.ActionData);
            }

            /// <summary>
            /// Both effects are stopped through the actor's active jetpack; if it is no longer
            /// active, they are left to the jetpack's own reset or dispose.
            /// </summary>
            public override void Cleanup()
            {
                Jetpack activeJetpack = base.Actor.GetActiveJetpack();
                if (activeJetpack != null)
                {
                    activeJetpack.StopFX();
                    activeJetpack.StopJetpackWooHooFX();
                }
                Jetpack.EndJetpackSocial(base.Actor, base.Target);
                base.Cleanup();
            }
        }

        /// <summary>
        /// Show-off social; unlike the others, it does not override the jig setup, so the base
        /// social distance is used.
        /// </summary>
        public class JetPackShowOffFlyingSkills : Sims3.Gameplay.Socializing.SocialInteractionA, IJetpackInteraction
        {
            // Nested Types
            public sealed class Definition : Sims3.Gameplay.Socializing.SocialInteractionA.Definition
            {
                // Methods
                public Definition()
                    : base("Show Off Flying Skills", new string[0], null, false)
                {
                }

                protected override Sims3.Gameplay.Interactions.InteractionInstance CreateInstance(ref Sims3.Gameplay.Interactions.InteractionInstanceParameters parameters)
                {
                    Sims3.Gameplay.Socializing.SocialInteractionA socialInteraction = new Jetpack.JetPackShowOffFlyingSkills();
                    socialInteraction.Init(ref parameters);
                    return socialInteraction;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Excel/Socializing/Action:JetPackSocials", new object[0]) + Sims3.Gameplay.Utilities.Localization.Ellipsis };
                }

                protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
                {
                    return Localization.LocalizeString("Gameplay/Excel/Socializing/Action:JetPackShowOffFlyingSkills", new object[0]);
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
          
            public static readonly InteractionDefinition Singleton = new JetPackShowOffFlyingSkills.Definition();
            // Methods
            public override void Cleanup()
            {
                // The trick event is sent on every cleanup, before the shared teardown.
                EventTracker.SendEvent(EventTypeId.kDidJetPackTrick, Actor, this.Target);
                Jetpack.EndJetpackSocial(base.Actor, base.Target);
                base.Cleanup();
            }
        }

        /// <summary>
        /// Fly-around social for two Sims; WearingJetpackPosture keeps the posture during routes
        /// for interactions linked to it.
        /// </summary>
        public class FlyAroundWith : Sims3.Gameplay.Socializing.SocialInteractionA, IJetpackInteraction
        {
            // Nested Types
            public sealed class Definition : Sims3.Gameplay.Socializing.SocialInteractionA.Definition
            {
                // Methods
                public Definition()
                    : base("Fly Around with", new string[0], null, false)
                {
                }

                protected override Sims3.Gameplay.Interactions.InteractionInstance CreateInstance(ref Sims3.Gameplay.Interactions.InteractionInstanceParameters parameters)
                {
                    Sims3.Gameplay.Socializing.SocialInteractionA socialInteraction = new Jetpack.FlyAroundWith();
                    socialInteraction.Init(ref parameters);
                    return socialInteraction;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Excel/Socializing/Action:JetPackSocials", new object[0]) + Sims3.Gameplay.Utilities.Localization.Ellipsis };
                }

                protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
                {
                    return Localization.LocalizeString("Gameplay/Excel/Socializing/Action:FlyAroundWith", new object[0]);
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            // Fields
            [TunableComment("Range: 0-10.  Description: Future Skill level required for FlyAroundWith interaction."), Tunable]
            public static int kFutureSkillRequired = 2;

            public static readonly InteractionDefinition Singleton = new FlyAroundWith.Definition();

            // Methods
            protected override float GetSocialDistanceAndSetupJig()
            {
                return Jetpack.GetJetPackSocialDistanceAndSetupJig(base.Actor, base.Target, ref this.SocialJig, this.ActionData);
            }

            public override void Cleanup()
            {
                Jetpack.EndJetpackSocial(base.Actor, base.Target);
                base.Cleanup();
            }
        }

        /// <summary>
        /// Prank social: a rubber duck prop is animated, and the outcome lowers the actor's liking
        /// and sets the target's stance to bad.
        /// </summary>
        public class PrankWhileFlying : Sims3.Gameplay.Socializing.SocialInteractionA, IJetpackInteraction
        {
            // Nested Types
            public sealed class Definition : Sims3.Gameplay.Socializing.SocialInteractionA.Definition
            {
                /// <summary>
                /// Menu path set per expanded definition; the parameterless singleton leaves it
                /// null.
                /// </summary>
                private string[] mSocialPath;

                // Methods
                public Definition()
                    : base("Prank While Flying", new string[0], null, false)
                {
                }

                public Definition(string[] path)
                    : base("Prank While Flying", new string[0], null, false)
                {
                    this.mSocialPath = path;
                }

                protected override Sims3.Gameplay.Interactions.InteractionInstance CreateInstance(ref Sims3.Gameplay.Interactions.InteractionInstanceParameters parameters)
                {
                    Sims3.Gameplay.Socializing.SocialInteractionA socialInteraction = new PrankWhileFlying();
                    socialInteraction.Init(ref parameters);
                    return socialInteraction;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return this.mSocialPath;
                }

                /// <summary>
                /// Expands into two entries with the same action: one under the jetpack socials
                /// menu, one under the insulting tone's change-tone text.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
                {
                    results.Add(new InteractionObjectPair(new Definition(new string[] { Localization.LocalizeString("Gameplay/Excel/Socializing/Action:JetPackSocials", new object[0]) + Localization.Ellipsis }), target as GameObject));
                    results.Add(new InteractionObjectPair(new Definition(new string[] { CommodityData.Get(CommodityTypes.Insulting).GetChangeToneText() }), target as GameObject));
                }

                protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
                {
                    return Localization.LocalizeString("Gameplay/Excel/Socializing/Action:JetPackPrankWhileFlying", new object[0]);
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            /// <summary>
            /// Prop created in Run and destroyed in Cleanup.
            /// </summary>
            private GameObject mProp;
            /// <summary>
            /// Both LTR tunables are negative by default, so either outcome lowers liking.
            /// </summary>
            [Tunable, TunableComment("Range -100 to 100: LTR increase for accept Prank While Flying")]
            private static float kLTRAccept = -10f;
            [Tunable, TunableComment("Range -100 to 100: LTR decrease for reject Prank While Flying")]
            private static float kLTRReject = -5f;
            public static readonly InteractionDefinition Singleton = new PrankWhileFlying.Definition();

            // Methods
            protected override bool Run()
            {
                // Returns false when no space is found or the social cannot begin; the steps below
                // run only after a successful begin.
                float deltaLTR = 0f;
                Sims3.Gameplay.Socializing.CommodityTypes type = Sims3.Gameplay.Socializing.CommodityTypes.Undefined;
                float socialDistanceAndSetupJig = this.GetSocialDistanceAndSetupJig();
                bool result = false;
                // -1 is the no-space result from GetJetPackSocialDistanceAndSetupJig.
                if (socialDistanceAndSetupJig != -1f)
                {
                    result = base.BeginSocialInteraction(new Sims3.Gameplay.Socializing.SocialInteractionB.Definition(null, this.GetInteractionName(), false), true, socialDistanceAndSetupJig, false);
                }
                if (result)
                {
                    // Standard social entry order: posture, socializing link, social start, social
                    // UI, then the state machine.
                    base.Actor.EnterSocializingPosture(base.Target);
                    base.Actor.SocialComponent.StartSocializingWith(base.Target);
                    base.StartSocial("Prank While Flying");
                    base.InitiateSocialUI(base.Actor, base.Target);
                    base.EnterStateMachine("PrankWhileFlying", "Enter", "x", "y");
                    if (this.PostGetStateMachineCallback != null)
                    {
                        this.PostGetStateMachineCallback(this);
                    }
                    // The prop starts out of the world and is bound to the "duck" actor so the
                    // animation places it.
                    ObjectGuid guid = GlobalFunctions.CreateProp("RubberDucky", ProductVersion.EP1, Vector3.OutOfWorld, 0, Vector3.UnitZ);
                    this.mProp = GameObject.GetObject(guid);
                    if (this.mProp != null)
                    {
                        this.mProp.AddToUseList(base.Actor);
                        base.SetActor("duck", this.mProp);
                    }
                    base.BeginCommodityUpdates();
                    // The right-hand effect's commodity picks the reaction: Awkward counts as a
                    // rejection, anything else as an acceptance.
                    type = base.SocialEffect.RHS.STEffectCommodity;
                    switch (type)
                    {
                        case Sims3.Gameplay.Socializing.CommodityTypes.Awkward:
                            base.AnimateJoinSims("Awkward");
                            deltaLTR = kLTRReject;
                            break;

                        default:
                            base.AnimateJoinSims("Steamed");
                            deltaLTR = kLTRAccept;
                            break;
                    }
                    // Whatever the reaction, the target ends in a bad stance.
                    base.Target.SocialComponent.SetStance("Bad");
                    base.EndCommodityUpdates(true);
                    base.FinishSocial("Prank While Flying", false);
                    // Applied after the social finishes, with the reaction's commodity for
                    // feedback.
                    this.SetLTRForSocial(deltaLTR, type);
                }
                return result;
            }

            protected override float GetSocialDistanceAndSetupJig()
            {
                return Jetpack.GetJetPackSocialDistanceAndSetupJig(base.Actor, base.Target, ref this.SocialJig, this.ActionData);
            }

            /// <summary>
            /// The prop is hidden and unparented before being destroyed.
            /// </summary>
            public override void Cleanup()
            {
                if (this.mProp != null)
                {
                    this.mProp.SetOpacity(0f, 0f);
                    this.mProp.UnParent();
                    this.mProp.Destroy();
                }
                Jetpack.EndJetpackSocial(base.Actor, base.Target);
                base.Cleanup();
            }

            /// <summary>
            /// Applies the liking change, then reports the old and new relationship states to both
            /// Sims. The positive flag is deltaLTR &gt; 0, so with the default negative tunables
            /// the feedback is always negative.
            /// </summary>
            private void SetLTRForSocial(float deltaLTR, Sims3.Gameplay.Socializing.CommodityTypes currentCommodityType)
            {
                Sims3.Gameplay.Socializing.Relationship relationship = Sims3.Gameplay.Socializing.Relationship.Get(base.Actor, base.Target, true);
                Sims3.UI.Controller.LongTermRelationshipTypes oldLTR = relationship.CurrentLTR;
                // CurrentLTR is read before and after the update, so feedback can show a change of
                // relationship level.
                relationship.LTR.UpdateLiking(deltaLTR);
                Sims3.UI.Controller.LongTermRelationshipTypes cachedLTR = relationship.CurrentLTR;
                Sims3.Gameplay.Socializing.SocialInteractionA.HeadlineType headlineType = Sims3.Gameplay.Socializing.SocialInteractionA.HeadlineType.SimToSim;
                // Headline type: two bots give BotToBot, exactly one bot gives SimToBot, otherwise
                // SimToSim.
                if (base.Actor.IsEP11Bot && base.Target.IsEP11Bot)
                {
                    headlineType = Sims3.Gameplay.Socializing.SocialInteractionA.HeadlineType.BotToBot;
                }
                else if (base.Actor.IsEP11Bot || base.Target.IsEP11Bot)
                {
                    headlineType = Sims3.Gameplay.Socializing.SocialInteractionA.HeadlineType.SimToBot;
                }
                Sims3.Gameplay.Socializing.SocialComponent.SetSocialFeedback(currentCommodityType, base.Actor, deltaLTR > 0f, 0, oldLTR, cachedLTR, headlineType);
                Sims3.Gameplay.Socializing.SocialComponent.SetSocialFeedback(currentCommodityType, base.Target, deltaLTR > 0f, 0, oldLTR, cachedLTR, headlineType);
            }
        }

        /// <summary>
        /// Posture held while the jetpack is worn; it owns the jetpack's world presence and its
        /// state machine until it exits or resets.
        /// </summary>
        public class WearingJetpackPosture : Sims3.Gameplay.ActorSystems.Posture, IDisposable, Sims3.Gameplay.Interfaces.IHaveCustomTransitionForNullPosturePreconditions
        {
            // Methods
            private WearingJetpackPosture()
            {
            }

            /// <summary>
            /// Moves the jetpack from the inventory into the world and wires up the state machine.
            /// The order matters: removal fires the inventory callback that clears UsingJetpack, so
            /// the flag is set after it.
            /// </summary>
            public WearingJetpackPosture(Actors.Sim actor, Jetpack jetpack, StateMachineClient smc)
                : base(smc)
            {
                this.mActor = actor;
                this.mJetpack = jetpack;
                this.mActor.Inventory.TryToRemove(this.mJetpack);
                this.mJetpack.UsingJetpack = true;
                this.mJetpack.AddToWorld();
                this.mJetpack.AddToUseList(this.mActor);
                // Removing before adding keeps at most one subscription of this handler, even if
                // the posture is rebuilt for the same Sim.
                this.mActor.SimRoutingComponent.OnRouteActionsFinished -= new Sims3.Gameplay.ObjectComponents.RoutingComponent.RouteActionsFinishedDelegate(this.OnSimRouteActionsFinished);
                this.mActor.SimRoutingComponent.OnRouteActionsFinished += new Sims3.Gameplay.ObjectComponents.RoutingComponent.RouteActionsFinishedDelegate(this.OnSimRouteActionsFinished);
                // The in-use model state lasts until CleanUpPosture sets "onSurface" again.
                this.mJetpack.SetGeometryState("inUse");
                smc.SetActor("x", this.mActor);
                smc.SetActor("jetpack", this.mJetpack);
                smc.EnterState("x", "Enter");
                smc.EnterState("jetpack", "Enter");
                // One-shot handlers for the two fade events handled in OnAnimationEvent.
                smc.AddSynchronousOneShotScriptEventHandler(0x65, new SacsEventHandler(this.OnAnimationEvent));
                smc.AddSynchronousOneShotScriptEventHandler(0x66, new SacsEventHandler(this.OnAnimationEvent));
                this.CurrentStateMachine = smc;
            }

            /// <summary>
            /// Fades the jetpack in for event id 0x65 or for the sub type tested here, and out for
            /// 0x66; other events are ignored.
            /// </summary>
            private void OnAnimationEvent(StateMachineClient smc, IEvent evt)
            {
                if (this.mJetpack != null)
                {
                    if ((evt.EventId == 0x65) || (evt.EventSubType == 3))
                    {
                        this.mJetpack.FadeIn();
                    }
                    else if (evt.EventId == 0x66)
                    {
                        this.mJetpack.FadeOut(false, false);
                    }
                }
            }

            /// <summary>
            /// After each route, the posture is popped unless the Sim's head interaction is GoHere,
            /// a jetpack interaction, or a SocialInteractionB linked from FlyAroundWith, or the Sim
            /// is already exiting.
            /// </summary>
            public void OnSimRouteActionsFinished(Sims3.Gameplay.Abstracts.GameObject routingObject, bool routeSuccess)
            {
                Sims3.Gameplay.Interactions.InteractionInstance headInteraction = this.mActor.InteractionQueue.GetHeadInteraction();
                Sims3.Gameplay.Interactions.InteractionInstance transitionInteraction = this.mActor.InteractionQueue.TransitionInteraction;
                bool isLinkedFromFlyAroundWith = false;
                // A FlyAroundWith target runs the linked B side, which is not a jetpack
                // interaction itself, so it is detected through the link.
                if (headInteraction is Sims3.Gameplay.Socializing.SocialInteractionB)
                {
                    isLinkedFromFlyAroundWith = (headInteraction as Sims3.Gameplay.Socializing.SocialInteractionB).LinkedInteractionInstance is Jetpack.FlyAroundWith;
                }
                if (((((this.mActor.Posture is Jetpack.WearingJetpackPosture) && (headInteraction != null)) && !(headInteraction is Sims3.Gameplay.Core.Terrain.GoHere)) && !(headInteraction is IJetpackInteraction)) && !isLinkedFromFlyAroundWith && !this.mActor.HasExitReason())
                {
                    this.mActor.PopPosture();
                }
            }

            private Actors.Sim mActor;
            private Jetpack mJetpack;
            /// <summary>
            /// Guards OnExitPosture so the exit request and cleanup run once.
            /// </summary>
            private bool mIsExiting;
            public Jetpack MyJetpack
            {
                get
                {
                    return this.mJetpack;
                }
            }

            public bool IsExiting
            {
                get
                {
                    return this.mIsExiting;
                }
            }
            public override bool PerformIdleLogic
            {
                get
                {
                    return false;
                }
            }
            public override bool AllowsReactionOverlay()
            {
                return false;
            }

            public override bool AllowsNormalSocials()
            {
                return true;
            }

            public override bool AllowsRouting()
            {
                return true;
            }

            public override IGameObject Container
            {
                get
                {
                    return this.mActor;
                }
            }
            public override string Name
            {
                get
                {
                    return Sims3.Gameplay.Utilities.Localization.LocalizeString(this.mActor.IsFemale, "Gameplay/Actors/Postures:WearingJetpack", new object[0]);
                }
            }
            /// <summary>
            /// Implicit unless kDebug is set.
            /// </summary>
            public override bool Implicit
            {
                get
                {
                    return !Jetpack.kDebug;
                }
            }
            protected override void PopulateInteractions()
            {
            }

            /// <summary>
            /// Full satisfaction for standing, target-in-inventory, holding-jetpack, and
            /// prefer-current when this posture is current; zero for anything else.
            /// </summary>
            public override float Satisfaction(CommodityKind condition, IGameObject target)
            {
                switch (condition)
                {
                    case CommodityKind.Standing:
                        return 1f;

                    case CommodityKind.TargetInInventory:
                        return 1f;

                    case CommodityKind.PreferIfCurrentPosture:
                        if (this.mActor.Posture is Jetpack.WearingJetpackPosture)
                        {
                            return 1f;
                        }
                        return 0f;

                    case CommodityKind.HoldingJetpack:
                        return 1f;

                    case CommodityKind.ContainerParentedToTarget:
                        return 0f;
                }
                return 0f;
            }

            /// <summary>
            /// Without options or a required check, any request counts as satisfied; otherwise the
            /// base rules apply.
            /// </summary>
            public override bool Satisfies(PreconditionOptions options, IGameObject target, CommodityKind requiredCheck)
            {
                if ((options == null) && (requiredCheck == CommodityKind.None))
                {
                    return true;
                }
                return base.Satisfies(options, target, requiredCheck);
            }

            /// <summary>
            /// Interactions targeting the Sim itself get GetStandingTransition, which returns null,
            /// unless they can route from inventory or self. Interactions without posture
            /// preconditions need no transition.
            /// </summary>
            public override Sims3.Gameplay.Interactions.InteractionInstance GetTransition(Sims3.Gameplay.Interactions.InteractionInstance interaction)
            {
                if ((interaction.Target == this.mActor) && !(interaction is Sims3.Gameplay.Interactions.IRouteFromInventoryOrSelfWithoutCarrying))
                {
                    return this.GetStandingTransition();
                }
                if (interaction.PosturePreconditions == null)
                {
                    return null;
                }
                return Posture.FindTransitionInteraction(interaction, CommodityKind.None);
            }

            /// <summary>
            /// Counts standing as compatible, so standing requirements do not force this posture
            /// off.
            /// </summary>
            public override bool Compatible(Sims3.Gameplay.ActorSystems.Posture currentPosture)
            {
                if (currentPosture is Actors.Sim.StandingPosture)
                {
                    return true;
                }
                return base.Compatible(currentPosture);
            }

            /// <summary>
            /// Delegates idling to the previous posture; with none there is no idle.
            /// </summary>
            public override BridgeOrigin Idle()
            {
                if (base.PreviousPosture != null)
                {
                    return base.PreviousPosture.Idle();
                }
                return null;
            }

            public override Sims3.Gameplay.Interactions.InteractionInstance GetStandingTransition()
            {
                return null;
            }

            public override Sims3.SimIFace.Enums.ScriptPosture GetSacsPostureParameter()
            {
                return (Sims3.SimIFace.Enums.ScriptPosture)25;
            }

            /// <summary>
            /// A reset cleans up and returns null, so no posture is kept after the reset.
            /// </summary>
            public override Sims3.Gameplay.ActorSystems.Posture OnReset(IGameObject objectBeingReset)
            {
                this.CleanUpPosture();
                return null;
            }

            /// <summary>
            /// Requests the "Exit" state with the wait flag set, then cleans up; repeated calls do
            /// nothing.
            /// </summary>
            public override void OnExitPosture()
            {
                if (!this.mIsExiting)
                {
                    this.mIsExiting = true;
                    if (this.CurrentStateMachine != null)
                    {
                        this.CurrentStateMachine.RequestState(true, "x", "Exit");
                    }
                    this.CleanUpPosture();
                }
            }

            public override void Shoo(bool yield, List<Actors.Sim> shooedSims)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            /// <summary>
            /// Puts the jetpack back into the actor's inventory and tears down the state machine
            /// and route handler. The jetpack steps run only when EP11 is installed.
            /// </summary>
            private void CleanUpPosture()
            {
                if (GameUtils.IsInstalled(Sims3.SimIFace.ProductVersion.EP11))
                {
                    if (this.mJetpack.IsActorUsingMe(this.mActor))
                    {
                        this.mJetpack.RemoveFromUseList(this.mActor);
                    }
                    this.mJetpack.SetGeometryState("onSurface");
                    this.mJetpack.UnParent();
                    this.mJetpack.FadeOut(false, false);
                    this.mJetpack.RemoveFromWorld();
                    // The add callback clears UsingJetpack for a Sim owner, so the flag is set
                    // back to true afterwards: the stored jetpack still counts as worn until
                    // UseJetpack takes it off.
                    if (!this.mActor.Inventory.Contains(this.mJetpack))
                    {
                        this.mActor.Inventory.TryToAdd(this.mJetpack);
                        this.mJetpack.UsingJetpack = true;
                    }
                }
                if (this.CurrentStateMachine != null)
                {
                    this.CurrentStateMachine.RemoveAllEventHandlers();
                    this.CurrentStateMachine.Dispose();
                    this.CurrentStateMachine = null;
                }
                // Unsubscribes the handler added in the constructor so a finished posture no
                // longer reacts to routes.
                if (this.mActor.SimRoutingComponent != null)
                {
                    this.mActor.SimRoutingComponent.OnRouteActionsFinished -= new Sims3.Gameplay.ObjectComponents.RoutingComponent.RouteActionsFinishedDelegate(this.OnSimRouteActionsFinished);
                }
            }

            public override string ToString()
            {
                return "Wearing Jetpack Posture";
            }

            /// <summary>
            /// The finalizer passes true, so GC.SuppressFinalize is skipped on that path.
            /// </summary>
            ~WearingJetpackPosture()
            {
                this.Dispose(true);
            }

            public void Dispose()
            {
                this.Dispose(false);
            }

            /// <summary>
            /// Shared by Dispose and the finalizer: releases the state machine and route handler.
            /// Only an explicit Dispose suppresses finalization.
            /// </summary>
            private void Dispose(bool fromDtor)
            {
                if (this.CurrentStateMachine != null)
                {
                    this.CurrentStateMachine.RemoveAllEventHandlers();
                    this.CurrentStateMachine.Dispose();
                    this.CurrentStateMachine = null;
                }
                if (this.mActor.SimRoutingComponent != null)
                {
                    this.mActor.SimRoutingComponent.OnRouteActionsFinished -= new Sims3.Gameplay.ObjectComponents.RoutingComponent.RouteActionsFinishedDelegate(this.OnSimRouteActionsFinished);
                }
                if (!fromDtor)
                {
                    GC.SuppressFinalize(this);
                }
            }
        }
    }
}
