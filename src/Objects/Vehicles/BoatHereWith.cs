/*
 * Lets a sim lead followers to a clicked terrain point by boat. The definition refuses the
 * tournament world, sims riding or seated in a boat, and sims who cannot get out into water. It
 * also refuses clicks on unroutable or non-terrain points, and a sim outside a grouping situation
 * with no valid follower, where animals, babies, toddlers and carried sims are not valid. Route
 * options, icon and name switch to the swimming form when everyone grouped with the actor is a
 * teen-or-older mermaid. SelectedVehicle stores the chosen boat.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using static Sims3.Gameplay.Core.Terrain;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Objects.Vehicles
{
	/// <summary>
	/// Boat interaction allows the sim (and sims in the sim's group...possibly some sims NOT in the sim's group)
	/// to go somewhere in the boat.
	/// </summary>
	internal sealed class BoatHereWith : GoHereWith, Sim.ISelectVehicleInteraction, IInteractionNameCanBeOverriden
	{
        #region Attributes

        private Boat mSelectedBoat;
        /// <summary>
        /// Starts as GoHere's localized name; SetInteractionName replaces it, and
        /// GetInteractionName overwrites it for all-mermaid groups.
        /// </summary>
        private string mOverrideInteractionName = GoHere.LocalizeString("InteractionName", new object[0]);
        private static readonly ulong kIconNameHash = ResourceUtils.HashString64("w_boat_around");
        private static readonly ulong kMermaidSwimIconNameHash = ResourceUtils.HashString64("hud_interactions_goheregroup");

        #endregion

        #region Interaction Definition

        public static readonly InteractionDefinition BoatHereSingleton = new BoatHereDefinition();

		private class BoatHereDefinition : BaseInteractionDefinition<BoatHereWith>
		{
            protected override InteractionTestResult GoWithTest(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
                WorldName currentWorld = GameUtils.GetCurrentWorld();
                if (currentWorld == WorldName.UniversityWorld_Tournament)
                {
                    return InteractionTestResult.GenericFail;
                }

				Sim actor = parameters.Actor as Sim;

				// Must be standing for sim to get into boat...
				Posture actorPosture = actor.Posture;
				// The actor must be standing, so riding and sitting in a boat both fail.
				if (actorPosture is RidingPosture || actorPosture is SittingInBoat)
				{
					return InteractionTestResult.GenericFail;
				}
                
                if(!Boat.CanSimGetOutIntoWater(actor)){
                    return InteractionTestResult.GenericFail;
                }

				GameObjectHit hit = parameters.Hit;
				if (hit.mType != GameObjectHitType.Terrain)
                {
					return InteractionTestResult.GenericFail;
                }

                Route r = actor.CreateRoute();
                if (!r.IsPointRoutable(hit.mPoint))
                {
                    return InteractionTestResult.GenericFail;
                }

                // if actor is not in a situation, there must be someone to go with
                if (!actor.IsInGroupingSituation() && GetValidFollowers(actor, GetCASAGSAvailabilityFlagsForDisallowedValidFollowers(), AllowBabiesAndToddlers(), DisallowCarryPosture(), true).Count == 0)
                {
                    return InteractionTestResult.GenericFail;
                }
                

				return InteractionTestResult.Pass;
			}

			// Return name based on whether actor is in a situation
			protected override string GetInteractionName(Sim actor, Terrain target, InteractionObjectPair iop)
			{
				bool isUnjoinableSituation;
				bool isDateSituation;

				actor.IsInGroupOrPackSituation(out isUnjoinableSituation);

				string nameToUse = String.Empty;

				if(actor.IsInGroupOrDateSituation(out isDateSituation))
				{
					if(isDateSituation)
					{
						nameToUse = "BoatHereWithDate";
					}
					else if(isUnjoinableSituation)
					{
						nameToUse = "BoatHereWithPack";
					}
					else
					{
						nameToUse = "BoatHereWithGroup";
					}

					return GroupingSituation.LocalizeString(actor.IsFemale, nameToUse);
				}
                else
                {
                    return base.GetInteractionName(actor, target, iop);
                }
			}

			/// <summary>
			/// AllAnimalsMask marks every animal as a disallowed follower.
			/// </summary>
			protected override CASAGSAvailabilityFlags GetCASAGSAvailabilityFlagsForDisallowedValidFollowers()
			{
				return CASAGSAvailabilityFlags.AllAnimalsMask;
			}

			protected override bool AllowBabiesAndToddlers()
			{
				// Do not allow babies and toddlers;
				return false;
			}

			protected override bool DisallowCarryPosture()
			{
				// Do not allow follower actors in a carry posture
				return true;
			}
		}

		#endregion

        #region GoHere Methods

        /// <summary>
        /// followable is false only when everyone grouped with the actor is a teen-or-older
        /// mermaid. Diagonal tiles and the wading ban are then turned off, and so are UI operations
        /// when the actor's parent is a Boat.
        /// </summary>
        protected override void SetSpecialRouteOptions(Route r)
        {
            base.SetSpecialRouteOptions(r);
            bool followable = !OccultMermaid.IsEveryOneGroupedWithMeATeenOrAboveMermaid(Actor);
            r.SetOption2(Route.RouteOption2.AllowDiagonalTiles, followable);
            r.SetOption2(Route.RouteOption2.DisallowWading, followable);
            r.SetOption2(Route.RouteOption2.DontSetEndOrientation, true);
            // The boat options apply only when the actor's parent is a Boat; water crossing also
            // needs the boat and destination in the same body of water.
            Boat boat = Actor.Parent as Boat;
            if (boat != null)
            {
                r.SetOption2(Route.RouteOption2.AllowUIOperations, followable);
                r.SetOption2(Route.RouteOption2.TryNotToMoveIsolatedLot, boat.UsesTurnHelperFootprint());
                if (World.ArePointsInSameBodyOfWater(Actor.Parent.Position, Destination))
                {
                    r.SetOption2(Route.RouteOption2.CanCrossBodyOfWater, true);
                }
            }
        }

        #endregion

        #region Interaction Methods

        public override ThumbnailKey GetIconKey()
        {
            if (OccultMermaid.IsEveryOneGroupedWithMeATeenOrAboveMermaid(Actor))
            {
                // The mermaid swim icon uses a different icon name and group 0 instead of the
                // product-version group.
                ResourceKey kHereIconKey = new ResourceKey(kMermaidSwimIconNameHash, 796721156u, 0);
                ThumbnailKey thumbnail = new ThumbnailKey(kHereIconKey, ThumbnailSize.Medium);
                return thumbnail;
            }
            else
            {
                ResourceKey kHereIconKey = new ResourceKey(kIconNameHash, 796721156u, ResourceUtils.ProductVersionToGroupId(ProductVersion.EP10));
                ThumbnailKey thumbnail = new ThumbnailKey(kHereIconKey, ThumbnailSize.Medium);
                return thumbnail;
            }
        }

        public override string GetInteractionName()
        {
            if (OccultMermaid.IsEveryOneGroupedWithMeATeenOrAboveMermaid(Actor))
            {
                // The mermaid name is stored in the field, so it replaces any name set before.
                mOverrideInteractionName = Localization.LocalizeString("Gameplay/Pools:SwimHereWith");
            }
            return mOverrideInteractionName;
        }

        public void SetInteractionName(string interactionName)
        {
            mOverrideInteractionName = interactionName;
        }

        public Vehicle SelectedVehicle
        {
            get { return mSelectedBoat; }
            // Any vehicle that is not a Boat is stored as null.
            set { mSelectedBoat = value as Boat; }
        }

        public void OnRouteFinished(Route r, bool routeSuccess, bool atDestination)
        {
        }

        #endregion
    }
}
