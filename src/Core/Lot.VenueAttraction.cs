/*
 * Decides how this lot draws sims and what they do once there. Residential lots are scored in the
 * public HowMuchItWantsSimToCome from visit tuning, cooldowns and relationships. Community lots
 * map their mMetaAutonomyType to a MetaAutonomyVenueType and hand it to the private overload,
 * which scores from tuning, gigs, location opportunities, weather and resort check-in.
 * MakeSimDoSomethingAfterArrivingAtVenue queues an activity on arrival from the venue's one-shot
 * motives, and AddMotiveForVenue and RemoveMotiveForVenue both resolve the venue type through
 * GetMetaAutonomyVenueType, so they add and remove the same continuous motive. Every method reads
 * its tuning fresh from MetaAutonomyManager.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Core
{
	public partial class Lot : GameObject, IMetaObject, ICanHaveInvalidObjectId, ISupportMapTags, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		/// <summary>
		/// Queues at most one interaction at the front of the sim's queue. It tries the venue's
		/// one-shot motives in a sim-dependent order until one yields an action on this lot. If
		/// none does and the sim is inside a rabbit hole, it queues waiting outside that rabbit
		/// hole instead. Otherwise nothing is queued.
		/// </summary>
		public void MakeSimDoSomethingAfterArrivingAtVenue(MetaAutonomyVenueType venueType, Sim sim)
		{
			// A sim that is not selectable gets nothing once it is bedtime, so NPCs are not pushed
			// into venue activities then. The sim must also still be on this lot and must not have
			// been destroyed.
			if (!sim.HasBeenDestroyed && sim.LotCurrent == this && venueType != MetaAutonomyVenueType.None && (sim.IsSelectable || !sim.IsTimeForBed))
			{
				MetaAutonomyTuning tuning = MetaAutonomyManager.GetTuning(venueType);
				InteractionInstance instance = null;
				if (tuning != null)
				{
					// Works on a copy, so removing failed motives below leaves the tuning's own
					// list untouched.
					List<CommodityKind> oneShotMotives = new List<CommodityKind>(tuning.OneShotMotives);
					// Each failed search removes one entry, so the loop makes at most as many
					// searches as there are one-shot motives. When the list runs out, instance
					// stays null.
					while (oneShotMotives.Count > 0)
					{
						// Count is at least one here, so the modulo inside the chooser never
						// divides by zero.
						int index = ChooseConsistentSlightlyRandomMotive(sim, oneShotMotives.Count);
						CommodityKind commodityKind = oneShotMotives[index];
						// The search is limited to this lot and uses the AllWallet search type.
						instance = sim.Autonomy.FindBestActionForCommodityOnLot(commodityKind, this, false, AutonomySearchType.AllWallet);
						if (instance != null)
						{
							break;
						}
						oneShotMotives.RemoveAt(index);
					}
				}
				if (instance == null)
				{
					// The rabbit-hole fallback runs only when no motive produced an action.
					InRabbitHolePosture posture = sim.Posture as InRabbitHolePosture;
					if (posture != null)
					{
						RabbitHole rabbitHole = posture.CurrentRabbitHole;
						// The wait interaction gets autonomous priority, so it is scheduled like a
						// self-chosen action.
						InteractionInstance interaction = RabbitHole.WaitOutsideRabbitHole.MySingleton.CreateInstance(rabbitHole, sim, new InteractionPriority(InteractionPriorityLevel.Autonomous), false, false);
						sim.InteractionQueue.AddNext(interaction);
					}
				}
				else
				{
					// AddNext puts the found action ahead of whatever the sim already has queued.
					sim.InteractionQueue.AddNext(instance);
				}
				tuning = null;
				// Yields to the simulator before returning.
				Simulator.Sleep(0u);
			}
		}
		
		/// <summary>
		/// Returns an index in 0..num-1 built from the household id (0 for a sim without a
		/// household), a coarse time term and this lot's current-lot id. The result stays the same
		/// for a sim's household on one lot until the time term rolls over. Example: household id
		/// 10, time term 3.7 truncated to 3, lot id 5 gives n = 18, and with num = 4 the result is
		/// 2.
		/// </summary>
		private int ChooseConsistentSlightlyRandomMotive(Sim sim, int num)
		{
			// The factor 0.0002 makes the integer part rise by one every 5000 ticks, which is what
			// moves the choice over time.
			float time = SimClock.CurrentTime().Ticks * 0.0002f;
			// The 64-bit ids are cast to int, so only their low bits affect the sum.
			int n = (int)(sim.Household == null ? 0ul : sim.Household.HouseholdId) + (int)time + (int)sim.LotCurrent.LotId;
			// Taking the absolute value keeps the modulo result non-negative, so it is a valid
			// list index.
			if (n < 0)
			{
				n = -n;
			}
			return n % num;
		}
		
		/// <summary>
		/// Gives the sim this venue's continuous motive, if the tuning names one. Resort workers
		/// who are service persons are not given the BeAtResort motive.
		/// </summary>
		public void AddMotiveForVenue(Sim sim)
		{
			MetaAutonomyVenueType metaAutonomyVenueType = GetMetaAutonomyVenueType();
			MetaAutonomyTuning tuning = MetaAutonomyManager.GetTuning(metaAutonomyVenueType);
			if (tuning != null && tuning.ContinuousMotive != CommodityKind.None)
			{
				if (ResortManager.IsResortWorker(sim) && sim.SimDescription.IsServicePerson && tuning.ContinuousMotive == CommodityKind.BeAtResort)
				{
					return;
				}
				
				sim.Motives.CreateMotive(tuning.ContinuousMotive);
			}
		}
		
		/// <summary>
		/// Removes the same continuous motive that AddMotiveForVenue would add. Unlike
		/// AddMotiveForVenue, it makes no exception for resort workers.
		/// </summary>
		public void RemoveMotiveForVenue(Sim sim)
		{
			MetaAutonomyVenueType metaAutonomyVenueType = GetMetaAutonomyVenueType();
			MetaAutonomyTuning tuning = MetaAutonomyManager.GetTuning(metaAutonomyVenueType);
			if (tuning != null && tuning.ContinuousMotive != CommodityKind.None)
			{
				sim.Motives.RemoveMotive(tuning.ContinuousMotive);
			}
		}
		
		/// <summary>
		/// Returns a desire score for the sim to travel here, or 0 when the sim is already on this
		/// lot. Residential lots are scored inline, and all other lots go through the venue-type
		/// switch. Scores of 100 come from the gig shortcut.
		/// </summary>
		public float HowMuchItWantsSimToCome(Sim sim, float hours24)
		{
			if (sim.LotCurrent == this)
			{
				return 0f;
			}
			
			// The sim's own home never attracts it, and residential tuning depends on the lot
			// being the player's home, a neighbour's home, or neither.
			if (IsResidentialLot)
			{
				if (sim.LotHome == this)
				{
					return 0f;
				}
				
				// The gig check below compares against sims going to or at the lot. The later
				// demand check uses GetNumUniqueReferences instead.
				float numVisitorsHere = NumSimsGoingToOrAtThisLot;
				MetaAutonomyTuning tuning = null;
				if (IsPlayerHomeLot)
				{
					tuning = MetaAutonomyManager.GetTuning(MetaAutonomyVenueType.VisitPlayer);
				}
				else if (IsNeighborOfPlayer())
				{
					tuning = MetaAutonomyManager.GetTuning(MetaAutonomyVenueType.VisitNeighbor);
				}
				else
				{
					tuning = MetaAutonomyManager.GetTuning(MetaAutonomyVenueType.VisitOther);
				}
				float desiredNumSims = tuning.DesiredNumSims(this, hours24, false);
				int actualSims = GetNumUniqueReferences();
				Gig scheduledGigForToday = GetScheduledGigForToday();
				if (scheduledGigForToday != null)
				{
					float hoursUntil = SimClock.HoursUntil(scheduledGigForToday.StartTime);
					// The boost applies only when the gig start is more than 0 and less than 2
					// hours away.
					bool closeInTimeForDesiredDeltaBoost = hoursUntil < 2f && hoursUntil > 0f;
					if (closeInTimeForDesiredDeltaBoost)
					{
						// The gig audience size replaces the tuned desired count. It also feeds
						// the later comparison and the final score if no early return happens.
						// Example: a gig 1.5 hours away with an audience of 20 and 12 sims coming
						// returns 100. With 25 sims coming, scoring continues with desired = 20.
						desiredNumSims = scheduledGigForToday.DesiredAudienceSize;
					}
					if (closeInTimeForDesiredDeltaBoost && numVisitorsHere < desiredNumSims)
					{
						return 100f;
					}
				}
				// A cooldown since the last visit blocks new visitors. Lots whose household is
				// active use kMinTimeSinceLastVisitForActiveLot, and all others use
				// kMinTimeSinceLastVisitForNPCLot.
				float elapsedHoursSinceVisit = SimClock.ElapsedTime(TimeUnit.Hours, TimeOfLastVisit);
				bool active = Household != null && Household.IsActive;
				float requiredTimeBetweenVisits;
				if (active)
				{
					requiredTimeBetweenVisits = kMinTimeSinceLastVisitForActiveLot;
				}
				else
				{
					requiredTimeBetweenVisits = kMinTimeSinceLastVisitForNPCLot;
				}
				if (elapsedHoursSinceVisit < requiredTimeBetweenVisits)
				{
					return 0f;
				}
				
				// The lot only attracts sims while it holds fewer than the desired number.
				if (actualSims < desiredNumSims)
				{
					if (active)
					{
						// Any active-household member the sim has negative liking toward vetoes
						// the visit. Members with no relationship do not block it.
						foreach (Sim householdSim in Household.AllActors)
						{
							Relationship relationship = Relationship.Get(sim, householdSim, false);
							if (relationship != null && relationship.LTR.Liking < 0f)
							{
								return 0f;
							}
						}
					}
					// The score grows with demand. Example: a desired count of 4 with intensity
					// 1.5 scores 6.
					return desiredNumSims * tuning.GetIntensity(this, sim);
				}
				
				return 0f;
			}
			
			// Vampires are drawn to community lots only at night. Residential lots returned above,
			// so this check does not apply to them.
			if (sim.SimDescription.IsVampire && !SimClock.IsNightTime())
			{
				return 0f;
			}
			
			// Each community lot type maps to the venue tuning of the same name. Unmapped types
			// score 0.
			switch (mMetaAutonomyType)
			{
				case MetaAutonomyType.Graveyard:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.Graveyard, sim, hours24);
				case MetaAutonomyType.BigPark:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.BigPark, sim, hours24);
				case MetaAutonomyType.SmallPark:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.SmallPark, sim, hours24);
				case MetaAutonomyType.Pool:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.Pool, sim, hours24);
				case MetaAutonomyType.ArtGallery:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.ArtGallery, sim, hours24);
				case MetaAutonomyType.Library:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.Library, sim, hours24);
				case MetaAutonomyType.Gym:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.Gym, sim, hours24);
				case MetaAutonomyType.MiscellaneousExpectingPeople:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.MiscellaneousExpectingPeople, sim, hours24);
				case MetaAutonomyType.FishingVenue:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.FishingVenue, sim, hours24);
				case MetaAutonomyType.BeachVenue:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.BeachVenue, sim, hours24);
				case MetaAutonomyType.Dojo:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.Dojo, sim, hours24);
				case MetaAutonomyType.Market:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.Market, sim, hours24);
				case MetaAutonomyType.ChineseGarden:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.ChineseGarden, sim, hours24);
				case MetaAutonomyType.Nectary:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.Nectary, sim, hours24);
				case MetaAutonomyType.MarketSmall:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.MarketSmall, sim, hours24);
				case MetaAutonomyType.BaseCamp:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.BaseCamp, sim, hours24);
				case MetaAutonomyType.Laundromat:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.Laundromat, sim, hours24);
				case MetaAutonomyType.ConsignmentStore:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.ConsignmentStore, sim, hours24);
				case MetaAutonomyType.Salon:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.Salon, sim, hours24);
				case MetaAutonomyType.FireStation:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.FireStation, sim, hours24);
				case MetaAutonomyType.Junkyard:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.Junkyard, sim, hours24);
				case MetaAutonomyType.Hangout:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.Hangout, sim, hours24);
				case MetaAutonomyType.DiveBarCriminal:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.DiveBarCriminal, sim, hours24);
				case MetaAutonomyType.DiveBarIrish:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.DiveBarIrish, sim, hours24);
				case MetaAutonomyType.DiveBarSports:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.DiveBarSports, sim, hours24);
				case MetaAutonomyType.CocktailLoungeAsian:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.CocktailLoungeAsian, sim, hours24);
				case MetaAutonomyType.CocktailLoungeCelebrity:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.CocktailLoungeCelebrity, sim, hours24);
				case MetaAutonomyType.CocktailLoungeVampire:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.CocktailLoungeVampire, sim, hours24);
				case MetaAutonomyType.DanceClubLiveMusic:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.DanceClubLiveMusic, sim, hours24);
				case MetaAutonomyType.DanceClubPool:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.DanceClubPool, sim, hours24);
				case MetaAutonomyType.DanceClubRave:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.DanceClubRave, sim, hours24);
				case MetaAutonomyType.HorseRanch:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.HorseRanch, sim, hours24);
				case MetaAutonomyType.DogPark:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.DogPark, sim, hours24);
				case MetaAutonomyType.CatJungle:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.CatJungle, sim, hours24);
				case MetaAutonomyType.PetStore:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.PetStore, sim, hours24);
				case MetaAutonomyType.Bistro:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.Bistro, sim, hours24);
				case MetaAutonomyType.PerformanceClub:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.PerformanceClub, sim, hours24);
				case MetaAutonomyType.PrivateVenue:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.PrivateVenue, sim, hours24);
				case MetaAutonomyType.BigShow:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.BigShow, sim, hours24);
				case MetaAutonomyType.PotionShopConsignmentStore:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.PotionShopConsignmentStore, sim, hours24);
				case MetaAutonomyType.WerewolfBar:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.WerewolfBar, sim, hours24);
				case MetaAutonomyType.Mausoleum:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.Mausoleum, sim, hours24);
				case MetaAutonomyType.Arboretum:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.Arboretum, sim, hours24);
				case MetaAutonomyType.GypsyCaravan:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.GypsyCaravan, sim, hours24);
				case MetaAutonomyType.VaultOfAntiquity:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.VaultOfAntiquity, sim, hours24);
				case MetaAutonomyType.FestivalLot:
					// Seasonal festival tuning is used only when seasons are enabled and more than
					// one day has elapsed. Otherwise, or for an unmatched season, the lot scores
					// as ConstructionFestival.
					if (SeasonsManager.Enabled && SeasonsManager.DaysElapsed > 1f)
					{
						switch (SeasonsManager.CurrentSeason)
						{
							case Season.Summer:
								return HowMuchItWantsSimToCome(MetaAutonomyVenueType.SummerFestival, sim, hours24);
							case Season.Spring:
								return HowMuchItWantsSimToCome(MetaAutonomyVenueType.SpringFestival, sim, hours24);
							case Season.Winter:
								return HowMuchItWantsSimToCome(MetaAutonomyVenueType.WinterFestival, sim, hours24);
							case Season.Fall:
								return HowMuchItWantsSimToCome(MetaAutonomyVenueType.FallFestival, sim, hours24);
						}
					}
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.ConstructionFestival, sim, hours24);
				case MetaAutonomyType.Dormitory:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.Dormitory, sim, hours24);
				case MetaAutonomyType.Fraternity:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.Fraternity, sim, hours24);
				case MetaAutonomyType.Sorority:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.Sorority, sim, hours24);
				case MetaAutonomyType.StudentUnion:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.StudentUnion, sim, hours24);
				case MetaAutonomyType.RebelHangout:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.RebelHangout, sim, hours24);
				case MetaAutonomyType.UniversityHangout:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.UniversityHangout, sim, hours24);
				case MetaAutonomyType.NerdShop:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.NerdShop, sim, hours24);
				case MetaAutonomyType.Arcade:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.Arcade, sim, hours24);
				case MetaAutonomyType.CoffeeShop:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.CoffeeShop, sim, hours24);
				case MetaAutonomyType.GroupSciencePark:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.GroupSciencePark, sim, hours24);
				case MetaAutonomyType.Resort:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.Resort, sim, hours24);
				case MetaAutonomyType.Diving:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.Diving, sim, hours24);
				case MetaAutonomyType.Port:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.Port, sim, hours24);
				case MetaAutonomyType.BaseCampFuture:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.BaseCampFuture, sim, hours24);
				case MetaAutonomyType.BotEmporium:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.BotEmporium, sim, hours24);
				case MetaAutonomyType.CommunityLivingCenter:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.CommunityLivingCenter, sim, hours24);
				case MetaAutonomyType.Cafeteria:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.Cafeteria, sim, hours24);
				case MetaAutonomyType.GalleryShop:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.GalleryShop, sim, hours24);
				case MetaAutonomyType.RecreationPark:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.RecreationPark, sim, hours24);
				case MetaAutonomyType.Wasteland:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.Wasteland, sim, hours24);
				case MetaAutonomyType.FutureBar:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.FutureBar, sim, hours24);
				case MetaAutonomyType.DerelictFutureBeach:
					return HowMuchItWantsSimToCome(MetaAutonomyVenueType.DerelictFutureBeach, sim, hours24);
				default:
					return 0f;
			}
		}
		
		/// <summary>
		/// Scores a community lot for the sim from the tuning for the given venue type. It returns
		/// 0 when no tuning exists.
		/// </summary>
		private float HowMuchItWantsSimToCome(MetaAutonomyVenueType type, Sim sim, float hours24)
		{
			if (sim.LotCurrent == LotCurrent)
			{
				return 0f;
			}
			
			float numVisitorsHere = (float)NumSimsGoingToOrAtThisLot;
			MetaAutonomyTuning tuning = MetaAutonomyManager.GetTuning(type);
			if (tuning != null)
			{
				// A CelebrityMax of -1 disables the celebrity cap. A value of 0 keeps celebrities
				// away entirely, and a positive value stops celebrities once that many are
				// present.
				if (tuning.CelebrityMax != -1)
				{
					if (sim.SimDescription.IsCelebrity)
					{
						if (tuning.CelebrityMax == 0 || GetNumberOfCelebritiesAtThisLot() >= tuning.CelebrityMax)
						{
							return 0f;
						}
					}
				}
				// The desired count comes from the shared autonomy helper rather than straight
				// from the tuning as on residential lots.
				float desiredNumSims = Autonomy.Autonomy.GetDesiredNumSimsForMetaObject(this, tuning, hours24, true);
				bool closeInTimeForDesiredDeltaBoost = false;
				Gig scheduledGigForToday = GetScheduledGigForToday();
				if (scheduledGigForToday != null)
				{
					float hoursUntil = SimClock.HoursUntil(scheduledGigForToday.StartTime);
					// Same 0 to 2 hour gig window as for residential lots. Inside it, the gig
					// audience size becomes the desired count.
					closeInTimeForDesiredDeltaBoost = (hoursUntil < 2f && hoursUntil > 0f);
					if (closeInTimeForDesiredDeltaBoost)
					{
						desiredNumSims = scheduledGigForToday.DesiredAudienceSize;
					}
				}
				float score = 0f;
				// An active location opportunity or an upcoming gig forces the maximum score of
				// 100 while visitors are below the desired count. Otherwise ScoreMetaObject
				// combines the once-a-day random value, current visitors, desired count and
				// intensity.
				if ((HasActiveLocationOpportunity || closeInTimeForDesiredDeltaBoost) && numVisitorsHere < desiredNumSims)
				{
					score = 100f;
				}
				else
				{
					float intensity = tuning.GetIntensity(this, sim);
					score = Autonomy.Autonomy.ScoreMetaObject(mRandomChanceThatChangesOnceADay, numVisitorsHere, desiredNumSims, intensity);
				}
				// Only venue types in kMetaAutonomyVenueTypesToPenalizeScoreInRainOrHail are
				// penalised, and only when seasons are enabled and it is raining or hailing. The
				// penalty also scales a forced score of 100.
				if (Array.IndexOf<MetaAutonomyVenueType>(kMetaAutonomyVenueTypesToPenalizeScoreInRainOrHail, type) >= 0 && SeasonsManager.Enabled)
				{
					Weather currentWeather = SeasonsManager.CurrentWeather;
					if (currentWeather == Weather.Rain || currentWeather == Weather.Hail)
					{
						score *= kkMetaAutonomyPenaltyScoreMultiplier;
					}
				}
				// A sim already checked in at this resort gets its score scaled by
				// kMetaAutonomyMultiplierAtCheckedInResort.
				if (type == MetaAutonomyVenueType.Resort && IsCheckedInResort(sim))
				{
					score *= kMetaAutonomyMultiplierAtCheckedInResort;
				}
				
				return score;
			}
			
			return 0f;
		}
		
		/// <summary>
		/// Reports whether the manager lists this lot as a hot spot or a dead zone. A lot in both
		/// maps reports HotSpot, because that map is checked first. A null map counts as not
		/// containing the lot.
		/// </summary>
		public HotSpotStatus GetHotSpotStatus()
		{
			if (MetaAutonomyManager.sHotSpots != null && MetaAutonomyManager.sHotSpots.ContainsKey(this))
			{
				return HotSpotStatus.HotSpot;
			}
			
			if (MetaAutonomyManager.sDeadZones != null && MetaAutonomyManager.sDeadZones.ContainsKey(this))
			{
				return HotSpotStatus.DeadZone;
			}
			
			return HotSpotStatus.None;
		}
	}
}
