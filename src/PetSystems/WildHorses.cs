/*
 * Holds the wild horse behaviour: interactions for a Sim watching a wild horse or unicorn, a horse
 * fleeing, and one wild horse routing toward another, plus helpers that test wild horse
 * membership, score lots and spawn a horse. WatchWildHorse runs a timed loop that reroutes when
 * needed and raises liking on each pass. WildHorseRunAway keeps a reaction broadcaster alive from
 * Run until Cleanup, which disposes it. SpawnWildHorse calls FindGoodLot to pick a weighted random
 * lot and then brings the horse into the world there.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.Controller;
using System;
using System.Collections.Generic;

namespace Sims3.Gameplay.PetSystems
{
	[Persistable(false)]
	public static class WildHorses
	{
		/// <summary>
		/// Lets a Sim watch a wild horse or unicorn from a distance, gaining liking toward it on
		/// each loop pass.
		/// </summary>
		public class WatchWildHorse : Interaction<Sim, Sim>
		{
			private sealed class Definition : InteractionDefinition<Sim, Sim, WatchWildHorse>
			{
				/// <summary>
				/// Passes when the target is in the wild horse pool, or else when it is an NPC pool
				/// unicorn.
				/// </summary>
				protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (!WildHorses.IsWildHorse(target))
					{
						return OccultUnicorn.IsNPCPoolUnicorn(target);
					}
					return true;
				}

				protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
				{
					if (target.IsUnicorn)
					{
						return Localization.LocalizeString("Gameplay/Actors/Sim/WatchUnicorn:InteractionName");
					}
					return Localization.LocalizeString("Gameplay/Actors/Sim/WatchWildHorse:InteractionName");
				}
			}

			[Tunable]
			[TunableComment("Approximate distance to try to route up to a wild horse for this interaction")]
			public static float kRouteDistance = 30f;

			/// <summary>
			/// With the defaults, a watcher farther than 30 + 10 = 40 units from the horse tries to
			/// route back within 30.
			/// </summary>
			[TunableComment("Distance beyond kRouteDistance a watching sim can be before they try to re-route to the wild horse")]
			[Tunable]
			public static float kMaxViewingRing = 10f;

			[TunableComment("Minutes between sims reacting to watching wild horses")]
			[Tunable]
			public static float kTimeBetweenReactions = 5f;

			[TunableComment("Max time that a sim is watching a wild horse before it ends")]
			[Tunable]
			public static float kWatchHorseMaxTime = 20f;

			[TunableComment("Possible reactions to play on the human sim watching the wild horse")]
			[Tunable]
			public static ReactionTypes[] kReactionList = new ReactionTypes[2]
			{
				ReactionTypes.FacialSurprise,
				ReactionTypes.LaughAt
			};

			[Tunable]
			[TunableComment("Increase in ltr upon successfully 'watching' a horse")]
			public static float kWatchWildHorseLTRIncrease = 5f;

			[Tunable]
			[TunableComment("Increase in ltr upon successfully 'watching' a unicorn")]
			public static float kWatchUnicornLTRIncrease = 5f;

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				// The interaction fails before entry if the actor cannot get within kRouteDistance
				// of the target.
				if (!Actor.RoutingComponent.RouteToDynamicObjectRadius(Target, kRouteDistance))
				{
					return false;
				}
				if (Actor.IsHuman)
				{
					// Only humans get the WildlifeFriend skill element added.
					Actor.SkillManager.AddElement(SkillNames.WildlifeFriend);
				}
				StandardEntry();
				BeginCommodityUpdates();
				// LoopFunc runs every kTimeBetweenReactions minutes until an exit reason is added,
				// either by LoopFunc itself or from outside.
				bool success = DoLoop(ExitReason.Default, LoopFunc, null, kTimeBetweenReactions);
				EndCommodityUpdates(success);
				StandardExit();
				// The event is sent whether or not the loop succeeded.
				EventTracker.SendEvent(EventTypeId.kWatchWildHorse, Actor, Target);
				return success;
			}

			public void LoopFunc(StateMachineClient smc, LoopData ld)
			{
				// Ends the watch once the loop has run past kWatchHorseMaxTime.
				if (ld.mLifeTime > kWatchHorseMaxTime)
				{
					Actor.AddExitReason(ExitReason.Finished);
					return;
				}
				// Routing happens only when the actor is out of the viewing ring; if that reroute
				// fails the watch ends instead of continuing from too far away.
				if (Actor.GetDistanceToObject(Target) > kRouteDistance + kMaxViewingRing && !Actor.RoutingComponent.RouteToDynamicObjectRadius(Target, kRouteDistance))
				{
					Actor.AddExitReason(ExitReason.Finished);
					return;
				}
				ThoughtBalloonManager.BalloonData bd = new ThoughtBalloonManager.BalloonData(Target.GetThumbnailKey());
				bd.BalloonType = ThoughtBalloonTypes.kThoughtBalloon;
				bd.mPriority = ThoughtBalloonPriority.Low;
				bd.mFlags = ThoughtBalloonFlags.ShowIfSleeping;
				Actor.ThoughtBalloonManager.ShowBalloon(bd);
				// The true argument makes Relationship.Get return a relationship even when none
				// exists yet, so the liking update below has a target.
				Relationship relationship = Relationship.Get(Actor, Target, true);
				// The LTR state is taken before and after the liking change so that the social
				// feedback for both Sims can show any change in relationship type.
				LongTermRelationshipTypes beginLtr = relationship.CurrentLTR;
				if (Target.IsUnicorn)
				{
					relationship.LTR.UpdateLiking(kWatchUnicornLTRIncrease);
				}
				else
				{
					relationship.LTR.UpdateLiking(kWatchWildHorseLTRIncrease);
				}
				LongTermRelationshipTypes endLtr = relationship.CurrentLTR;
				SocialComponent.SetSocialFeedback(CommodityTypes.Social, Actor, true, 0, beginLtr, endLtr, SocialInteractionA.HeadlineType.SimToPet);
				SocialComponent.SetSocialFeedback(CommodityTypes.Social, Target, true, 0, beginLtr, endLtr, SocialInteractionA.HeadlineType.SimToPet);
				ReactionTypes reactionType = kReactionList[RandomUtil.GetInt(kReactionList.Length - 1)];
				Actor.PlayReaction(reactionType, ReactionSpeed.ImmediateWithoutOverlay);
			}
		}

		/// <summary>
		/// Self-targeted interaction that starts a run-away broadcaster on the horse.
		/// </summary>
		public sealed class WildHorseRunAway : Interaction<Sim, Sim>
		{
			private sealed class Definition : InteractionDefinition<Sim, Sim, WildHorseRunAway>
			{
				protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Only valid when a Sim targets itself.
					return actor == target;
				}
			}

			[Tunable]
			[TunableComment("Broadcaster to push the run away interaction on nearby wildhorses...this will cause a worm-like chaining effect")]
			public static ReactionBroadcasterParams kRunawayBroadcasterParams = new ReactionBroadcasterParams();

			public static readonly InteractionDefinition Singleton = new Definition();

			private ReactionBroadcaster mRunawayBroadcaster;

			protected override bool Run()
			{
				StandardEntry();
				// The broadcaster pushes this same Singleton on nearby horses, so each one that
				// runs away can set off its neighbours in turn. It outlives Run and stays active
				// until Cleanup.
				mRunawayBroadcaster = new ReactionBroadcaster(Actor, kRunawayBroadcasterParams, Singleton);
				BeginCommodityUpdates();
				EndCommodityUpdates(true);
				StandardExit();
				return true;
			}

			public override void Cleanup()
			{
				// Disposes the broadcaster and clears the field, so a second call does nothing.
				if (mRunawayBroadcaster != null)
				{
					mRunawayBroadcaster.Dispose();
					mRunawayBroadcaster = null;
				}
				base.Cleanup();
			}
		}

		public sealed class RouteToWildHorse : Interaction<Sim, Sim>
		{
			private sealed class Definition : InteractionDefinition<Sim, Sim, RouteToWildHorse>
			{
				/// <summary>
				/// Only a wild horse can route to another Sim, and never to itself.
				/// </summary>
				protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (!WildHorses.IsWildHorse(actor))
					{
						return false;
					}
					if (actor == target)
					{
						return false;
					}
					return true;
				}
			}

			[Tunable]
			[TunableComment("Minimum radius to route to for 'route to wild horse' interaction")]
			public static float kMinRadius = 30f;

			[TunableComment("Maximum radius to route to for 'route to wild horse' interaction")]
			[Tunable]
			public static float kMaxRadius = 60f;

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				// Routes to a ring 30 to 60 units from the target by default; the routing result
				// is ignored and Run always returns true.
				Actor.RoutingComponent.RouteToDynamicObjectRadius(Target, kMinRadius, kMaxRadius);
				BeginCommodityUpdates();
				EndCommodityUpdates(true);
				return true;
			}
		}

		[Tunable]
		[TunableComment("Default weight for a lot, for choosing wild horse behavior")]
		public static int kDefaultLotWeight;

		[TunableComment("Default weight for populated lot, for choosing wild horse behavior (0 would make wild horses ignore lots w/o friends of the herd)")]
		[Tunable]
		public static int kDefaultPopulatedLotWeight;

		[TunableComment("Weight increase of a given lot for wild horse behavior for every sim with 'Friend of the Herd'")]
		[Tunable]
		public static int kFriendOfTheHerdLotWeightIncrease;

		[TunableComment("List of lot types. Wild Horses will prefer to go to these lots")]
		[Tunable]
		public static CommercialLotSubType[] kPreferredCommercialLots;

		[TunableComment("List of floats. Must be same length as kPreferredCommercialLots. This is relative weights each of the preferred lots have. Ones with higher weight will be visited more often.")]
		[Tunable]
		public static float[] kPreferredCommercialLotWeights;

		[TunableComment("Range: Positive floats. Overall multiplier applied to commercial lots. If not a preferred commercial lot")]
		[Tunable]
		public static float kVisitCommercialLotMultiplier;

		[TunableComment("Range: Positive floats. Overall multiplier applied to residential lots.")]
		[Tunable]
		public static float kVisitResidentialLotMultiplier;

		/// <summary>
		/// Sets the default tunable values. kPreferredCommercialLots and
		/// kPreferredCommercialLotWeights are parallel arrays, so stables weigh 1 and spas 0.5.
		/// </summary>
		static WildHorses()
		{
			kDefaultLotWeight = 1;
			kDefaultPopulatedLotWeight = 1;
			kFriendOfTheHerdLotWeightIncrease = 10;
			kPreferredCommercialLots = new CommercialLotSubType[2]
			{
				CommercialLotSubType.kEP0_Stable,
				CommercialLotSubType.kEP10_Spa
			};
			kPreferredCommercialLotWeights = new float[2]
			{
				1f,
				0.5f
			};
			kVisitCommercialLotMultiplier = 1f;
			kVisitResidentialLotMultiplier = 0.5f;
		}

		/// <summary>
		/// Maps the human's WildlifeFriend skill level linearly onto 0 to 1; with a max level of
		/// 10, level 5 gives 0.5. Returns 0 when the human has no skill manager or no such skill.
		/// The wildHorse argument is not used.
		/// </summary>
		public static float GetWildHorseSocialMultiplier(Sim wildHorse, Sim human)
		{
			float multiplier = 0f;
			SkillManager skillManager = human.SkillManager;
			if (skillManager != null)
			{
				WildlifeFriendSkill wildlifeFriendSkill = skillManager.GetSkill<WildlifeFriendSkill>(SkillNames.WildlifeFriend);
				if (wildlifeFriendSkill != null)
				{
					multiplier = MathHelpers.LinearInterpolate(0f, wildlifeFriendSkill.MaxSkillLevel, 0f, 1f, wildlifeFriendSkill.SkillLevel);
				}
			}
			return multiplier;
		}

		public static bool IsWildHorse(Sim candidate)
		{
			// A null Sim is treated as not a wild horse.
			if (candidate == null)
			{
				return false;
			}
			return IsWildHorse(candidate.SimDescription);
		}

		/// <summary>
		/// A Sim description counts as a wild horse only if it is a horse, belongs to a pet
		/// household, and its ID is listed in the wild horse pool. It returns false when the pool
		/// or its ID list is missing.
		/// </summary>
		public static bool IsWildHorse(SimDescription simdesc)
		{
			if (!simdesc.IsHorse)
			{
				return false;
			}
			Household household = simdesc.Household;
			if (household == null || !household.IsPetHousehold)
			{
				return false;
			}
			if (PetPoolManager.TryGetPetPool(PetPoolType.WildHorse, out PetPool pool) && pool is WildHorsePool wildHorsePool && wildHorsePool.SimDescriptionIds != null)
			{
				return wildHorsePool.SimDescriptionIds.Contains(simdesc.SimDescriptionId);
			}
			return false;
		}

		/// <summary>
		/// Picks a lot for a wild horse by weighted random choice. allLotsList collects every lot
		/// that is not foreign land and serves as the fallback pool. choiceList holds only the lots
		/// that have a nonzero weight and whose gnome does not turn the horse away.
		/// </summary>
		public static Lot FindGoodLot(SimDescription horse)
		{
			List<Lot> choiceList = new List<Lot>();
			List<Lot> allLotsList = new List<Lot>();
			List<float> resultWeights = new List<float>();
			foreach (Lot currentLot in LotManager.AllLotsWithoutCommonExceptions)
			{
				if (currentLot.CommercialLotSubType == CommercialLotSubType.kWorld_Foreign_Land)
				{
					continue;
				}
				allLotsList.Add(currentLot);
				IStrayWildlifeGnome[] gnomes = currentLot.GetObjects<IStrayWildlifeGnome>();
				// Only the first gnome on a lot is asked. A lot that refuses is still kept in the
				// fallback list.
				if (gnomes != null && gnomes.Length > 0 && gnomes[0].DoesGnomeDisallowWildlifeType(horse))
				{
					continue;
				}
				// Base weight is kDefaultLotWeight for an empty lot or kDefaultPopulatedLotWeight
				// for an occupied one, plus kFriendOfTheHerdLotWeightIncrease for each Sim on the
				// lot with the FriendOfTheHerdPet trait. With the defaults, a residential lot with
				// two Sims, one of them a friend of the herd, weighs (1 + 10) × 0.5 = 5.5. An
				// empty spa weighs 1 × 0.5 = 0.5.
				float currentWeight = kDefaultLotWeight;
				List<Sim> currentLotSims = new List<Sim>(currentLot.GetSims());
				if (currentLotSims.Count > 0)
				{
					currentWeight = kDefaultPopulatedLotWeight;
				}
				int currentLotSimCount = 0;
				foreach (Sim currentLotSim in currentLotSims)
				{
					if (currentLotSim.HasTrait(TraitNames.FriendOfTheHerdPet))
					{
						currentWeight += kFriendOfTheHerdLotWeightIncrease;
					}
					currentLotSimCount++;
				}
				if (currentLot.IsResidentialLot)
				{
					currentWeight *= kVisitResidentialLotMultiplier;
				}
				else
				{
					// Commercial lots of a preferred subtype take the weight at the matching
					// index; all other commercial lots take kVisitCommercialLotMultiplier.
					int index = Array.IndexOf(kPreferredCommercialLots, currentLot.CommercialLotSubType);
					if (index >= 0)
					{
						currentWeight *= kPreferredCommercialLotWeights[index];
					}
					else
					{
						currentWeight *= kVisitCommercialLotMultiplier;
					}
				}
				// Zero-weight lots are left out so they can never be chosen by weight.
				if (currentWeight != 0f)
				{
					choiceList.Add(currentLot);
					resultWeights.Add(currentWeight);
				}
			}
			if (choiceList.Count > 0)
			{
				return RandomUtil.GetWeightedRandomObjectFromList(resultWeights, choiceList);
			}
			// With no weighted candidate, any lot from the fallback list is picked uniformly; null
			// is returned only when there are no lots at all.
			if (allLotsList.Count > 0)
			{
				return RandomUtil.GetRandomObjectFromList(allLotsList);
			}
			return null;
		}

		public static void SpawnWildHorse(SimDescription wildHorse)
		{
			// Skips horses that are old enough to transition but will not age up when
			// instantiated.
			if (AgingManager.Singleton.SimIsOldEnoughToTransition(wildHorse.AgingState) && !wildHorse.AgingState.WillAgeUpOnInstantiation)
			{
				return;
			}
			Lot goodLot = FindGoodLot(wildHorse);
			if (goodLot != null)
			{
				// The horse appears off screen on the chosen lot, is forced into its everyday
				// outfit and has unsaddle handling run if it has a horse manager; nothing happens
				// when no lot is found.
				Sim instantiatedWildHorse = wildHorse.InstantiateOffScreen(goodLot);
				instantiatedWildHorse.SwitchToOutfitWithoutSpin(Sim.ClothesChangeReason.Force, OutfitCategories.Everyday, true);
				HorseManager horseManager = wildHorse.HorseManager;
				if (horseManager != null)
				{
					horseManager.PostUnsaddleHorseAction();
				}
				ActiveTopic.AddToSim(instantiatedWildHorse, "Wild Horse");
			}
		}
	}
}
