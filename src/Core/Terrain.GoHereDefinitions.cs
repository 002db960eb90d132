/*
 * Builds the menu variants of walking to a clicked terrain point, plus the walk-style tones a Sim
 * can pick while doing so. Each definition's parameter-based Test first defers to the base test.
 * It then calls SharedGoHereTests and asks a freshly created Route whether the hit point is
 * routable, adding its own checks: lot identity, toddler rules, costume, imaginary-friend state or
 * carried child. SameLotDefinition and OtherLotDefinition split on whether the hit lies on the
 * actor's current lot. OtherLotDefinition adds the carried-child variant when the child cannot
 * come along. GoHereTone.Begin requests the style, may register a lifeguard callback or a horse
 * gallop alarm and may rebuild the running route; GoHere.Cleanup undoes the callback, alarm and
 * imaginary-friend flag.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Scuba;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.UI.Controller;

namespace Sims3.Gameplay.Core;

public partial class Terrain : GameObject, ICanHaveInvalidObjectId
{
    public partial class GoHere : TerrainInteraction
    {
        /// <summary>
        /// Offered only when the clicked point lies on the actor's current lot. The actor type is
        /// IActor, so non-Sim actors reach this test, and the Sim-only toddler check guards against
        /// a null cast.
        /// </summary>
        public class SameLotDefinition : InteractionDefinition<IActor, Terrain, GoHere>, IUsableWhileOnFire, IUsableDuringFire, IUsableDuringBirthSequence
        {
            public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // A nonzero base result is returned unchanged, so the checks below run only when
                // the base test yields zero.
                InteractionTestResult interactionTestResult = base.Test(ref parameters, ref greyedOutTooltipCallback);
                if (interactionTestResult != 0)
                {
                    return interactionTestResult;
                }
                if (SharedGoHereTests(ref parameters))
                {
                    // Casting to object makes this a reference comparison of the two Lot
                    // instances, so any == overload on Lot is bypassed.
                    Lot lotAtPoint = LotManager.GetLotAtPoint(parameters.Hit.mPoint);
                    if ((object)lotAtPoint == parameters.Actor.LotCurrent)
                    {
                        // The route is built only to ask about routability and is then discarded.
                        Route route = parameters.Actor.CreateRoute();
                        Sim sim = parameters.Actor as Sim;
                        if (!route.IsPointRoutable(parameters.Hit.mPoint))
                        {
                            return InteractionTestResult.GenericFail;
                        }
                        if (!FireFighterEmergencyTest(sim, lotAtPoint, ref parameters, ref greyedOutTooltipCallback))
                        {
                            return InteractionTestResult.GenericFail;
                        }

                        // The toddler check applies only when the target lot is a world lot. For
                        // example, a toddler clicking a point on the residential lot it stands on
                        // passes without ToddlerGoHereTest being called.
                        if (sim != null && sim.SimDescription.Toddler && lotAtPoint.IsWorldLot && !ToddlerGoHereTest(parameters))
                        {
                            return InteractionTestResult.GenericFail;
                        }

                        return InteractionTestResult.Pass;
                    }
                }
                return InteractionTestResult.GenericFail;
            }

            /// <summary>
            /// Always true, so every filter for this definition lives in the parameter-based Test
            /// above.
            /// </summary>
            protected override bool Test(IActor actor, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }
        }

        /// <summary>
        /// Inherits the same-lot parameter test unchanged and narrows only the simple Test to
        /// actors whose posture is ScubaDiving. The base simple Test it falls through to always
        /// returns true.
        /// </summary>
        public class ScubaDefinition : SameLotDefinition, IScubaDivingInteractionDefinition
        {
            protected override bool Test(IActor actor, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (!(actor.Posture is ScubaDiving))
                {
                    return false;
                }
                return base.Test(actor, target, isAutonomous, ref greyedOutTooltipCallback);
            }
        }

        /// <summary>
        /// Walking while wearing a play-pretend costume. Unlike the same-lot variant, it has no lot
        /// comparison, so the target may be on any lot.
        /// </summary>
        public class DefinitionInCostume : InteractionDefinition<Sim, Terrain, GoHere>, IUsableWhileOnFire, IUsableDuringFire, IUsableDuringBirthSequence
        {
            public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                InteractionTestResult interactionTestResult = base.Test(ref parameters, ref greyedOutTooltipCallback);
                if (interactionTestResult != 0)
                {
                    return interactionTestResult;
                }
                // A direct cast is used because the definition is typed to Sim actors.
                Sim sim = (Sim)parameters.Actor;
                // A missing costume fails with Def_TestFailed rather than GenericFail, as does a
                // failed shared test below. Only an unroutable point gives GenericFail here.
                if (!Sim.PlayPretend.IsSimWearingACostume(sim))
                {
                    return InteractionTestResult.Def_TestFailed;
                }
                if (SharedGoHereTests(ref parameters))
                {
                    Route route = parameters.Actor.CreateRoute();
                    if (!route.IsPointRoutable(parameters.Hit.mPoint))
                    {
                        return InteractionTestResult.GenericFail;
                    }
                    return InteractionTestResult.Pass;
                }
                return InteractionTestResult.Def_TestFailed;
            }

            protected override bool Test(Sim actor, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }

            protected override string GetInteractionName(Sim actor, Terrain target, InteractionObjectPair iop)
            {
                // The special outfit key selects the name, and the three colours of each costume
                // share one string. Any key not listed, including every non-costume value, falls
                // to the dinosaur name.
                switch ((Sim.PlayPretend.CostumeSpecialOutfitKey)actor.GetCurrentSpecialOutfitKey())
                {
                    case Sim.PlayPretend.CostumeSpecialOutfitKey.PrinceRed:
                    case Sim.PlayPretend.CostumeSpecialOutfitKey.PrinceGreen:
                    case Sim.PlayPretend.CostumeSpecialOutfitKey.PrinceBlue:
                        return LocalizeString(actor.IsFemale, "CostumeInteractionPrince");
                    case Sim.PlayPretend.CostumeSpecialOutfitKey.PrincessRed:
                    case Sim.PlayPretend.CostumeSpecialOutfitKey.PrincessBlue:
                    case Sim.PlayPretend.CostumeSpecialOutfitKey.PrincessGreen:
                        return LocalizeString(actor.IsFemale, "CostumeInteractionPrincess");
                    case Sim.PlayPretend.CostumeSpecialOutfitKey.AstronautRed:
                    case Sim.PlayPretend.CostumeSpecialOutfitKey.AstronautGreen:
                    case Sim.PlayPretend.CostumeSpecialOutfitKey.AstronautBlue:
                        return LocalizeString(actor.IsFemale, "CostumeInteractionAstronaut");
                    default:
                        return LocalizeString(actor.IsFemale, "CostumeInteractionDino");
                }
            }

            /// <summary>
            /// This mirrors the switch in GetInteractionName, so both must be kept in step when a
            /// costume key is added. For example, PrincessBlue yields Sim.WalkStyle.Princess here
            /// and the "CostumeInteractionPrincess" name above.
            /// </summary>
            public static Sim.WalkStyle GetWalkStyleForSim(Sim actor)
            {
                switch ((Sim.PlayPretend.CostumeSpecialOutfitKey)actor.GetCurrentSpecialOutfitKey())
                {
                    case Sim.PlayPretend.CostumeSpecialOutfitKey.PrinceRed:
                    case Sim.PlayPretend.CostumeSpecialOutfitKey.PrinceGreen:
                    case Sim.PlayPretend.CostumeSpecialOutfitKey.PrinceBlue:
                        return Sim.WalkStyle.Prince;
                    case Sim.PlayPretend.CostumeSpecialOutfitKey.PrincessRed:
                    case Sim.PlayPretend.CostumeSpecialOutfitKey.PrincessBlue:
                    case Sim.PlayPretend.CostumeSpecialOutfitKey.PrincessGreen:
                        return Sim.WalkStyle.Princess;
                    case Sim.PlayPretend.CostumeSpecialOutfitKey.AstronautRed:
                    case Sim.PlayPretend.CostumeSpecialOutfitKey.AstronautGreen:
                    case Sim.PlayPretend.CostumeSpecialOutfitKey.AstronautBlue:
                        return Sim.WalkStyle.Astronaut;
                    default:
                        return Sim.WalkStyle.Dinosaur;
                }
            }
        }

        /// <summary>
        /// Lets a real imaginary friend strut to a point. It has no lot restriction, though it adds
        /// the firefighter check when the target is on the current lot.
        /// </summary>
        public class DefinitionImaginaryFriendStrut : InteractionDefinition<Sim, Terrain, GoHere>, IUsableWhileOnFire, IUsableDuringFire, IUsableDuringBirthSequence
        {
            public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                InteractionTestResult interactionTestResult = base.Test(ref parameters, ref greyedOutTooltipCallback);
                if (interactionTestResult != 0)
                {
                    return interactionTestResult;
                }
                
                if (!(parameters.Actor is Sim sim))
                {
                    return InteractionTestResult.Def_TestFailed;
                }
                
                SimDescription simDescription = sim.SimDescription;
                // Toddlers and younger, visibly pregnant Sims and ghosts are all refused before
                // the occult lookup.
                if (simDescription.ToddlerOrBelow || simDescription.IsVisuallyPregnant)
                {
                    return InteractionTestResult.Def_TestFailed;
                }
                if (simDescription.IsGhost)
                {
                    return InteractionTestResult.Def_TestFailed;
                }
                // Short-circuit order matters: occult is read only after TryGetOccultFromSim
                // succeeds. The Sim must then be real and not wearing a special outfit.
                if (!OccultImaginaryFriend.TryGetOccultFromSim(sim, out var occult) 
                    || !occult.IsReal 
                    || occult.IsWearingSpecialOutfit)
                {
                    return InteractionTestResult.Def_TestFailed;
                }
                if (!SharedGoHereTests(ref parameters))
                {
                    return InteractionTestResult.Def_TestFailed;
                }
                Route route = parameters.Actor.CreateRoute();
                if (!route.IsPointRoutable(parameters.Hit.mPoint))
                {
                    return InteractionTestResult.GenericFail;
                }
                
                Lot lotAtPoint = LotManager.GetLotAtPoint(parameters.Hit.mPoint);
                // FireFighterEmergencyTest runs only for same-lot targets; a strut to another lot
                // skips it.
                if ((object)lotAtPoint == sim.LotCurrent 
                    && !FireFighterEmergencyTest(sim, lotAtPoint, ref parameters, ref greyedOutTooltipCallback))
                {
                    return InteractionTestResult.GenericFail;
                }
                return InteractionTestResult.Pass;
            }

            protected override string GetInteractionName(Sim actor, Terrain target, InteractionObjectPair iop)
            {
                return OccultImaginaryFriend.LocalizeString("StrutHere");
            }

            protected override bool Test(Sim actor, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }
        }

        /// <summary>
        /// The counterpart of SameLotDefinition for points off the actor's current lot. It also
        /// decides whether a carried child is taken along.
        /// </summary>
        private class OtherLotDefinition : InteractionDefinition<Sim, Terrain, GoHere>, IUsableWhileOnFire, IUsableDuringFire, IUsableDuringBirthSequence
        {
            protected override string GetInteractionName(Sim actor, Terrain target, InteractionObjectPair iop)
            {
                // The plain name is used when nothing is carried or the carried child can come
                // along. Otherwise the entry is labelled as going alone, and AddInteractions
                // supplies a separate carried-child entry.
                if (actor.CarryingChildPosture == null || ChildUtils.CanCarryChild(iop))
                {
                    return Localization.LocalizeString(actor.IsFemale, "Gameplay/Core/Terrain/GoHere:InteractionName");
                }
                return Localization.LocalizeString(actor.IsFemale, "Gameplay/Core/Terrain/GoHereAlone:InteractionName");
            }

            protected override bool Test(Sim actor, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Always true; filtering happens in the parameter-based Test.
                return true;
            }

            public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                InteractionTestResult interactionTestResult = base.Test(ref parameters, ref greyedOutTooltipCallback);
                if (interactionTestResult != 0)
                {
                    return interactionTestResult;
                }
                if (SharedGoHereTests(ref parameters))
                {
                    Lot lotAtPoint = LotManager.GetLotAtPoint(parameters.Hit.mPoint);
                    // This is the inverse of SameLotDefinition's reference comparison, so for one
                    // hit point only one of the two lot conditions can hold.
                    if ((object)lotAtPoint != parameters.Actor.LotCurrent)
                    {
                        Sim obj = parameters.Actor as Sim;
                        Route route = parameters.Actor.CreateRoute();
                        if (!route.IsPointRoutable(parameters.Hit.mPoint))
                        {
                            return InteractionTestResult.GenericFail;
                        }
                        // A toddler may leave for another lot only while standing on a world lot
                        // and passing ToddlerGoHereTest. The same-lot variant instead checks
                        // whether the target lot is a world lot.
                        if (obj != null && obj.SimDescription.Toddler)
                        {
                            if (!parameters.Actor.LotCurrent.IsWorldLot || !ToddlerGoHereTest(parameters))
                            {
                                return InteractionTestResult.GenericFail;
                            }
                        }
                        return InteractionTestResult.Pass;
                    }
                }
                return InteractionTestResult.GenericFail;
            }

            /// <summary>
            /// When the carried child cannot come along, the carried-child variant is added ahead
            /// of the entries the base produces. This lets the menu offer both going alone and
            /// going with the child.
            /// </summary>
            protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Terrain target, List<InteractionObjectPair> results)
            {
                if (!ChildUtils.CanCarryChild(iop))
                {
                    results.Add(new InteractionObjectPair(OtherLotWithCarriedChildSingleton, target));
                }
                base.AddInteractions(iop, actor, target, results);
            }
        }

        /// <summary>
        /// Offered only through OtherLotDefinition.AddInteractions, for a Sim carrying a child of
        /// its own household to another lot.
        /// </summary>
        private class OtherLotWithCarriedChildDefinition : InteractionDefinition<Sim, Terrain, GoHere>, IUsableWhileOnFire, IUsableDuringFire, IUsableDuringBirthSequence
        {
            protected override string GetInteractionName(Sim actor, Terrain target, InteractionObjectPair iop)
            {
                // Borrows its display name from the same-lot singleton rather than defining one.
                return SameLotSingleton.GetInteractionName(actor, target, iop);
            }

            protected override bool Test(Sim actor, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // A Sim not carrying a child fails. Otherwise the child's household must be the
                // actor's household.
                CarryingChildPosture carryingChildPosture = actor.CarryingChildPosture;
                if (carryingChildPosture == null)
                {
                    return false;
                }
                return carryingChildPosture.Child.Household == actor.Household;
            }

            public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                InteractionTestResult interactionTestResult = base.Test(ref parameters, ref greyedOutTooltipCallback);
                if (interactionTestResult != 0)
                {
                    return interactionTestResult;
                }
                if (SharedGoHereTests(ref parameters))
                {
                    LotLocation lotLocation = default(LotLocation);
                    // Unlike OtherLotDefinition, lots are compared by the id World.GetLotLocation
                    // returns rather than by Lot references. It has no toddler check.
                    if (World.GetLotLocation(parameters.Hit.mPoint, ref lotLocation) != parameters.Actor.LotCurrent.LotId)
                    {
                        Route route = parameters.Actor.CreateRoute();
                        if (route.IsPointRoutable(parameters.Hit.mPoint))
                        {
                            return InteractionTestResult.Pass;
                        }
                        return InteractionTestResult.GenericFail;
                    }
                }
                return InteractionTestResult.GenericFail;
            }
        }

        public partial class GoHereTone : Tone
        {
            /// <summary>
            /// Read by Name and Description for species checks and used by Begin for routing. The
            /// private constructor leaves it unset.
            /// </summary>
            private Sim mActor;
            private Sim.WalkStyle mWalkStyle;
            /// <summary>
            /// Starts as kInvalidHandle, so no alarm is held until StartGallopEventAlarm runs.
            /// </summary>
            private AlarmHandle mGallopEventAlarmHandle = AlarmHandle.kInvalidHandle;

            private GoHereTone()
            {
            }

            /// <summary>
            /// Binds the tone to one Sim and one walk style. Both are fixed for the tone's
            /// lifetime.
            /// </summary>
            public GoHereTone(Sim actor, Sim.WalkStyle type)
            {
                mActor = actor;
                mWalkStyle = type;
            }

            public override string Name()
            {
                // PetTrot gets the "_Pet" string for cats and dogs and the plain one otherwise.
                // PetRun reads as a gallop for horses, and both hoverboard styles share one name.
                // Any other style returns a fixed English fallback instead of a localized string.
                return mWalkStyle switch
                {
                    Sim.WalkStyle.Walk => LocalizeString("Walk"),
                    Sim.WalkStyle.Run => LocalizeString("Run"),
                    Sim.WalkStyle.StrollerWalk => LocalizeString("StrollerWalk"),
                    Sim.WalkStyle.PetWalk => LocalizeString("PetWalk"),
                    Sim.WalkStyle.PetTrot => !mActor.IsCat && !mActor.IsADogSpecies ? LocalizeString("PetTrot") : LocalizeString("PetTrot_Pet"),
                    Sim.WalkStyle.PetRun => !mActor.IsHorse ? LocalizeString("PetRun") : LocalizeString("PetGallop"),
                    Sim.WalkStyle.LifeguardRun => LocalizeString("LifeguardRun"),
                    Sim.WalkStyle.RideHoverboard_Wobbly or Sim.WalkStyle.RideHoverboard => LocalizeString("Hoverboard"),
                    _ => "You need to localize any new walkStyle Tone.",
                };
            }

            public override string Description()
            {
                // Same mapping as Name except that PetTrot has a single tooltip with no species
                // split.
                return mWalkStyle switch
                {
                    Sim.WalkStyle.Walk => LocalizeString("WalkTooltip"),
                    Sim.WalkStyle.Run => LocalizeString("RunTooltip"),
                    Sim.WalkStyle.StrollerWalk => LocalizeString("StrollerWalkTooltip"),
                    Sim.WalkStyle.PetWalk => LocalizeString("PetWalkTooltip"),
                    Sim.WalkStyle.PetTrot => LocalizeString("PetTrotTooltip"),
                    Sim.WalkStyle.PetRun => !mActor.IsHorse ? LocalizeString("PetRunTooltip") : LocalizeString("PetGallopTooltip"),
                    Sim.WalkStyle.LifeguardRun => LocalizeString("LifeguardRunTooltip"),
                    Sim.WalkStyle.RideHoverboard_Wobbly or Sim.WalkStyle.RideHoverboard => LocalizeString("HoverboardTooltip"),
                    _ => "You need to localize any new walkStyle Tone descriptions.",
                };
            }

            /// <summary>
            /// Stroller walking needs a carried child and a stroller found for the actor's current
            /// lot. Lifeguard running needs the Lifeguard occupation at level kSlowMoLevelRequired
            /// or above. Hoverboard styles need at least one Hoverboard in the inventory. Each of
            /// these refusals sets reason to null; everything else defers to the base test.
            /// </summary>
            public override bool Test(InteractionInstance ii, out StringDelegate reason)
            {
                if (mWalkStyle == Sim.WalkStyle.StrollerWalk && (ii.InstanceActor.CarryingChildPosture == null || Stroller.GetStroller(ii.InstanceActor, ii.InstanceActor.LotCurrent) == null))
                {
                    reason = null;
                    return false;
                }
                if (mWalkStyle == Sim.WalkStyle.LifeguardRun)
                {
                    Sim instanceActor = ii.InstanceActor;
                    if (instanceActor.Occupation == null || instanceActor.Occupation.mCareerGuid != OccupationNames.Lifeguard || instanceActor.Occupation.CareerLevel < Lifeguard.kSlowMoLevelRequired)
                    {
                        reason = null;
                        return false;
                    }
                }
                else if(mWalkStyle == Sim.WalkStyle.RideHoverboard || mWalkStyle == Sim.WalkStyle.RideHoverboard_Wobbly)
                {
                    if (!ii.InstanceActor.Inventory.ContainsType(typeof(Hoverboard), 1))
                    {
                        reason = null;
                        return false;
                    }
                }
                return base.Test(ii, out reason);
            }

            public override void Begin(InteractionInstance interactionInstance)
            {
                // The style is requested before any route rebuild below, so the rebuilt route can
                // pick it up.
                interactionInstance.RequestWalkStyle(mWalkStyle);
                if (mWalkStyle == Sim.WalkStyle.LifeguardRun)
                {
                    GoHere goHere = interactionInstance as GoHere;
                    // The callback fires at the kSlowMoReactionTimeToCheck interval while
                    // travelling. GoHere.Cleanup removes it.
                    mActor.RoutingComponent.AddTravellingEventCallback(goHere.LifeguardRunRouteCallback, Lifeguard.kSlowMoReactionTimeToCheck);
                }
                if (mWalkStyle == Sim.WalkStyle.PetRun && mActor.IsHorse)
                {
                    // Only a horse using PetRun starts the gallop alarm; Cleanup stops it through
                    // CurrentITone.
                    StartGallopEventAlarm();
                }

                // The running route is rebuilt only when the Sim is routing on its own current
                // route action with no routing parent. Its current style must also differ from the
                // new one. While riding a hoverboard no rebuild happens, and only the request
                // above takes effect.
                if (mActor.RoutingComponent.IsRouting && mActor.RoutingComponent.GetCurrentRouteAction() != null && mActor.RoutingComponent.RoutingParent == null
                    && mActor.SimRoutingComponent.CurrentWalkStyle != mWalkStyle
                    && mActor.SimRoutingComponent.CurrentWalkStyle != Sim.WalkStyle.RideHoverboard
                    && mActor.SimRoutingComponent.CurrentWalkStyle != Sim.WalkStyle.RideHoverboard_Wobbly)
                {
                    GoHere goHere = (GoHere)interactionInstance;
                    // OnWalkStyleChange returns a replacement route that becomes the interaction's
                    // route. CurrentWalkStyle is updated to match so later checks see the new
                    // style.
                    goHere.mRoute = mActor.RoutingComponent.GetCurrentRouteAction().OnWalkStyleChange();
                    goHere.CurrentWalkStyle = mWalkStyle;
                }
            }
        }

        /// <summary>
        /// Each definition is created once and shared by every GoHere instance. None of them holds
        /// per-interaction state.
        /// </summary>
        public static readonly InteractionDefinition SameLotSingleton = new SameLotDefinition();

        public static readonly InteractionDefinition ScubaSingleton = new ScubaDefinition();

        public static readonly InteractionDefinition InCostumeSingleton = new DefinitionInCostume();

        public static readonly InteractionDefinition ImaginaryFriendStrutSingleton = new DefinitionImaginaryFriendStrut();

        public static readonly InteractionDefinition OtherLotSingleton = new OtherLotDefinition();

        public static readonly InteractionDefinition OtherLotWithCarriedChildSingleton = new OtherLotWithCarriedChildDefinition();
        /// <summary>
        /// Hashed once when the type is initialized rather than on every lookup.
        /// </summary>
        private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_gohere");

        public override void Cleanup()
        {
            // Removed unconditionally, even when no lifeguard tone registered it.
            Actor.RoutingComponent.RemoveTravellingEventCallback(LifeguardRunRouteCallback);
            // The imaginary-friend walk-style flag is cleared only for strut interactions whose
            // actor still has the occult.
            if (InteractionDefinition is DefinitionImaginaryFriendStrut 
                && OccultImaginaryFriend.TryGetOccultFromSim(Actor, out var occult))
            {
                occult.ForceImaginaryFriendWalkStyles = false;
            }

            // The gallop alarm is stopped only if the active tone is a GoHereTone.
            if (CurrentITone is GoHereTone goHereTone)
            {
                goHereTone.StopGallopEventAlarm();
            }

            // The base cleanup runs last, after this class's callback, flag and alarm are
            // released.
            base.Cleanup();
        }

        /// <summary>
        /// Both arguments are ignored. Each travelling event plays the lifeguard reactions for the
        /// interaction's actor.
        /// </summary>
        public void LifeguardRunRouteCallback(RouteEvent re, Sim.WalkStyle walkStyle)
        {
            Lifeguard.PlayLifeguardRunReactions(Actor);
        }
    }
}
