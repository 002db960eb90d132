using System;
using System.Collections.Generic;
using System.Reflection;

using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.SimIFace;
using Sims3.SimIFace.RouteDestinations;
using Sims3.UI.InteriorDesigner;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
	public partial class InteriorDesigner
	{
		public partial class Renovation : Job, IRenovationModel
		{
			#region Trait Metric Helpers

			private static MethodInfo GetTraitMetricMethod(TraitNames traitName)
			{
				MethodInfo method;

				if (sTraitMetricMethods.TryGetValue(traitName, out method))
				{
					return method;
				}

				method = typeof(Renovation).GetMethod("Metric_Trait_" + traitName, BindingFlags.Instance | BindingFlags.NonPublic);

				sTraitMetricMethods[traitName] = method;

				return method;
			}

			private static bool TraitHasModifier(TraitNames traitName)
			{
				MethodInfo method = GetTraitMetricMethod(traitName);

				return method != null;
			}

			#endregion

			#region Helpers

			/// <summary>
			/// The set of actions that should be considered for metric scoring
			/// purposes. Currently this method excludes actions that are not
			/// purely positional-based.
			/// 
			/// If you want to exclude more actions from being scored, this
			/// is the place to add it. Just be sure to not modify the
			/// actions when you make the copy!
			/// </summary>
			public IEnumerable<Action> ScoringActions
			{
				get
				{
					List<Action> actions = new List<Action>(mActions);

					for (int i = 0; i < actions.Count; /* handled in body */)
					{
						if (actions[i].Change != ActionType.Moved)
						{
							actions.RemoveAt(i);
						}
						else
						{
							++i;
						}
					}

					return actions;
				}
			}

			/// <summary>
			/// Points are multiplied for an object only if you didn't go out
			/// and buy it yourself.
			/// </summary>
			private static float ApplyMetricPointsForAction(Action action, float score)
			{
				float points = score;
				if (action.Origin == 
					InteriorDesigner.Renovation.Origin.Existed)
				{
					points *= kMetricExistingObjectMultiplier;
				}
				return points;
			}

			private float CalculateMetricPointsForType(Type tObjectType, float nMetricPointsPerObject)
			{
				float totalScore = 0;
				Dictionary<Requirement, int> overkill = new Dictionary<Requirement, int>();

				foreach (Action action in ScoringActions)
				{
					if (tObjectType.IsAssignableFrom(action.Item.GetType()))
					{
						bool countPointsForAction = true;
						foreach (Requirement requirement in mRequirements)
						{
							if (requirement.CouldBeSatisfiedBy(action))
							{
								int remainingOverkillCount = -1;
								if (!overkill.TryGetValue(requirement, out remainingOverkillCount))
								{
									remainingOverkillCount = requirement.OverkillAmount;
									overkill.Add(requirement, remainingOverkillCount);
								}

								// don't count points because either someone else already satisfied
								// the requirement or if this doesn't count toward satisfying the
								// requirement even without someone already having satisfied it.
								if (remainingOverkillCount <= 0)
								{
									countPointsForAction = false;
								}
								else
								{
									// this action will count toward satisfying a requirement
									overkill[requirement] = remainingOverkillCount - 1;
									countPointsForAction = true;
									break;
								}
							}
						}

						if (countPointsForAction)
						{
							totalScore += ApplyMetricPointsForAction(action, nMetricPointsPerObject);
						}
					}
				}

				return totalScore;
			}

			private float CalculateMetricPointsForTypeExcludingCheapObjects(Type tObjectType, float nMetricPointsPerObject)
			{
				float totalScore = 0;

				foreach (Action action in ScoringActions)
				{
					Type type = action.Item.GetType();
					if (tObjectType.IsAssignableFrom(type))
					{
						// walk up the type hierarchy
						while (type != null)
						{
							if (type.Name.Contains("Cheap"))
							{
								break;
							}
							else
							{
								type = type.BaseType;
								if (type == null)
								{
									totalScore += ApplyMetricPointsForAction(action, nMetricPointsPerObject);
								}
							}
						}
					}
				}

				return totalScore;
			}

			#endregion

			#region IRenovationModelImplementation

			// Called to close the Lot for case of an invalid state
			// (that is, necessary objects have been removed since the design was accepted)
			public bool IsLotInValidState()
			{
				if (Queries.CountObjects<IFridge>(Lot) < 1)
				{
					return false;
				}
				if (Queries.CountObjects<IToilet>(Lot) < 1)
				{
					return false;
				}
				if (Queries.CountObjects<IShower>(Lot) < 1 && Queries.CountObjects<IBathtub>(Lot) < 1)
				{
					return false;
				}
				int numSims = 0;
				foreach (SimDescription simDesc in Lot.Household.SimDescriptions)
				{
					if (simDesc.ChildOrAbove)
					{
						numSims++;
					}
				}
				int numSleepSpots = 0;
				foreach (IBed bed in Queries.GetObjects<IBed>(Lot))
				{
					numSleepSpots += bed.NumberOfSpots();
				}
				if (numSleepSpots < numSims)
				{
					return false;
				}

				return true;
			}

			public void ShowInvalidLotTns()
			{
				string text = LocalizeString(mPrimaryClient, "InvalidLotConditionTns");
				ShowTns(text, ReportTone.Bad);
			}

			#region Metric Implementations

			/// <summary>Implementation of metric for Trait Snob.</summary>
			private float Metric_Trait_Snob()
			{
				if (mBalance < 0)
				{
					return 0.0f;
				}
				else
				{
					return -(mBalance * kMetricSnobPointsDeductedPerUnspentSimoleon);
				}
			}

			/// <summary>Implementation of metric for Trait Frugal.</summary>
			private float Metric_Trait_Frugal()
			{
				if (mBalance < 0)
				{
					return 0.0f;
				}
				else
				{
					return mBalance * kMetricFrugalPointsAwardedPerUnspentSimoleon;
				}
			}

			/// <summary>Implementation of metric for Trait Hates Outdoors.</summary>
			private float Metric_Trait_HatesOutdoors()
			{
				return Metric_Trait_Evil();
			}

			/// <summary>Implementation of metric for Trait Evil.</summary>
			private float Metric_Trait_Evil()
			{
				Dictionary<int, int> windowsByRoom = new Dictionary<int, int>();

				// Add rooms that have objects we might consider (changed objects)
				foreach (Action actn in ScoringActions)
				{
					int nRoomId = actn.Item.RoomId;
					if (!windowsByRoom.ContainsKey(nRoomId))
					{
						windowsByRoom[nRoomId] = 0;
					}
				}
				// Count the windows in those rooms

				foreach (Windows win in Queries.GetObjects<Windows>(Lot))
				{
					int nRoomId = win.RoomId;
					if (windowsByRoom.ContainsKey(nRoomId))
					{
						windowsByRoom[nRoomId]++;
					}
				}
				int nWindowlessRooms = 0;
				foreach (KeyValuePair<int, int> pair in windowsByRoom)
				{
					if (pair.Value == 0)
					{
						++nWindowlessRooms;
					}
				}
				return nWindowlessRooms * kMetricEvilPointsAwardedPerWindowlessRoom;
			}

			/// <summary>Implementation of metric for Trait Loves The Outdoors.</summary>
			private float Metric_Trait_LovesTheOutdoors()
			{
				return CalculateMetricPointsForType(typeof(Windows), kMetricLovesTheOutdoorsPointsAwardedPerWindow);
			}

			/// <summary>Implementation of metric for Trait Artistic.</summary>
			private float Metric_Trait_Artistic()
			{
				int nTotalLookAtScore = 0;
				foreach (Action action in ScoringActions)
				{
					nTotalLookAtScore += action.Item.GetLookAtInterestingness(mPrimaryClient);
				}
				return nTotalLookAtScore * kMetricArtisticPointsAwardedPerLookAtPoint;
			}

			/// <summary>Implementation of metric for Trait Bookworm.</summary>
			private float Metric_Trait_Bookworm()
			{
				return CalculateMetricPointsForType(typeof(Bookshelf), kMetricBookwormPointsAwardedPerBookshelf);
			}

			/// <summary>Implementation of metric for Trait Workaholic.</summary>
			private float Metric_Trait_Workaholic()
			{
				return	CalculateMetricPointsForType(typeof(IDesk), kMetricWorkaholicPointsAwardedPerDesk) +
						CalculateMetricPointsForType(typeof(IComputer), kMetricWorkaholicPointsAwardedPerComputer);
			}

			/// <summary>Implementation of metric for Trait Party Animal.</summary>
			private float Metric_Trait_PartyAnimal()
			{
	            return CalculateMetricPointsForType(typeof(IPartyObject), kMetricPartyAnimalPointsAwardedPerBar)
					+ CalculateMetricPointsForTypeExcludingCheapObjects(typeof(IStereo), kMetricPartyAnimalPointsAwardedPerNonCheapStereo);
			}

			/// <summary>Implementation of metric for Trait Virtuoso.</summary>
			private float Metric_Trait_Virtuoso()
			{
				return CalculateMetricPointsForType(typeof(IBandInstrument), kMetricVirtuosoPointsAwardedPerGuitar)
					 + CalculateMetricPointsForType(typeof(IStereo), kMetricVirtuosoPointsAwardedPerStereo);
			}

			/// <summary>Implementation of metric for Trait AntiTV.</summary>
			private float Metric_Trait_AntiTV()
			{
				int electronicsCount = 0;
				foreach (Action action in ScoringActions)
				{
					if (action.Item.Repairable != null
						&& action.Item.Repairable.ObjectRepairableType == RepairableComponent.RepairableType.Electrical)
					{
						electronicsCount++;
					}
				}
				return -(electronicsCount * kMetricTechnophobePointsDeductedPerElectronicDevice);
			}

			/// <summary>Implementation of metric for Trait Can't Stand Art.</summary>
			private float Metric_Trait_CantStandArt()
			{
				int artworkCount = 0;
				foreach (Action action in ScoringActions)
				{
					if (action.Item.GetViewable() != null)
					{
						artworkCount++;
					}
				}
				return -(artworkCount * kMetricCantStandArtPointsDeductedPerArtwork);
			}


			/// <summary>Implementation of metric for Trait Couch Potato.</summary>
			private float Metric_Trait_CouchPotato()
			{
				float comfinessScore = 0;
				foreach (Action action in ScoringActions)
				{
					if (action.Item.Sittable != null)
					{
						comfinessScore += action.Item.Sittable.ComfyScore;
					}
				}
				return comfinessScore * kMetricCouchPotatoPointsAwardedPerComfyPoint;
			}

			/// <summary>Implementation of metric for Trait Natural Cook.</summary>
			private float Metric_Trait_NaturalCook()
			{
				return	CalculateMetricPointsForTypeExcludingCheapObjects(typeof(IFoodPrepObject), kMetricNaturalCookPointsAwardedPerNonCheapFoodPrepObject)
					+	CalculateMetricPointsForTypeExcludingCheapObjects(typeof(ICookingAppliance), kMetricNaturalCookPointsAwardedPerNonCheapFoodPrepObject);
			}

			/// <summary>Implementation of metric for Trait Computer Whiz.</summary>
			private float Metric_Trait_ComputerWhiz()
			{
				return CalculateMetricPointsForTypeExcludingCheapObjects(typeof(IComputer), kMetricComputerWhizPointsAwardedPerNonCheapComputer);
			}

			/// <summary>Implementation of metric for Trait Easily Impressed.</summary>
			private float Metric_Trait_EasilyImpressed()
			{
				return RandomUtil.RandomFloatGaussianDistribution(
					kMetricEasilyImpressedAverageAward - (kMetricEasilyImpressedAverageAward / 2), 
					kMetricEasilyImpressedAverageAward + (kMetricEasilyImpressedAverageAward / 2));
			}

			/// <summary>Implementation of metric for Special Items from the store.</summary>
			private float Metric_SpecialItems_StoreBought()
			{
				float points = CalculateMetricPointsForType(typeof(IFlora), kMetricSpecialItemsPointsAwardedPerPlant)
							 + CalculateMetricPointsForType(typeof(IRug), kMetricSpecialItemsPointsAwardedPerRug);

				//Store things like the plants and rugs as special things we would rather have
				if (points > 0.0f)
				{
					mbSpecialDecorativeObjectsUsed = true;
				}

				return points;
			}

			/// <summary>Implementation of metric for Special Items handmade by the client.</summary>
			private float Metric_SpecialItems_Homemade()
			{
				float score = 0f;
				//Look through all the objects for artwork, give points for each artwork the designer made, give
				//some more points for artworks that people consider good looking or that focus on the client
				//or people in the household, those who are considered special to the client.

				foreach (Action action in ScoringActions)
				{
					float actionScore;
					bool handMade;
					bool isPersonalized;
					ScoreSpecialItemHomemade(action, out actionScore, out handMade, out isPersonalized);

					mbSpecialHandmadeObjectsUsed |= handMade;
					mbSpecialPersonalizedObjectsUsed |= isPersonalized;
					score += actionScore;
					action.ScoreContribution += actionScore;
				}

				return score;
			}

			/// <summary>Helper function for this scoring metric that gives the score given to one action, if we get this action hand-made.</summary>
			private void ScoreSpecialItemHomemade(Action action, out float score, out bool bHomemade, out bool bPersonal)
			{
				score = 0f;
				bHomemade = false;
				bPersonal = false;

				ICraftedArt artwork = action.Item.SculptureComponent ?? action.Item as ICraftedArt;
				if (artwork != null)
				{
					if (artwork.Artist != null && artwork.Artist == mSim.SimDescription)
					{
						score += kMetricSpecialItemsPointsAwardedPerHomeMadeObject;
						score += kMetricSpecialItemsPointsAwardedPerHomeMadeObjectLookAtInterestingnesForClient * action.Item.GetLookAtInterestingness(mPrimaryClient);
						bHomemade = true;

						//The designer made this, give more points for the first subject that is special to the client.
						List<SimDescription> pSimsInSculpture = artwork.GetSubjectSims();

						foreach (SimDescription pSimInSculpture in pSimsInSculpture)
						{
							if (pSimInSculpture == mPrimaryClient.SimDescription)
							{

								score += kMetricSpecialItemsPointsAwardedPerSubjectOfClient;
								bPersonal = true;
								break;
							}
							else if (pSimInSculpture == mPrimaryClient.SimDescription.Partner)
							{
								score += kMetricSpecialItemsPointsAwardedPerSubjectOfClientsPartner;
								bPersonal = true;
								break;
							}
							else if (pSimInSculpture.Household == mPrimaryClient.Household)
							{
								score += kMetricSpecialItemsPointsAwardedPerSubjectInHousehold;
								bPersonal = true;
								break;
							}
							else if (pSimInSculpture.Partner != null && pSimInSculpture.Partner.Household == mPrimaryClient.Household)
							{
								score += kMetricSpecialItemsPointsAwardedPerSubjectOfHouseholdMemberPartner;
								bPersonal = true;
								break;
							}
						}
					}
				}
			}

			/// <summary>
			/// Implementation of metric for the Environment Score, which is the calculated score
			/// of the room during Gameplay
			/// </summary>
			private float Metric_EnvironmentScore()
			{
				List<RoomScore> revisedEnvironmentScores = new List<RoomScore>();

				// Get room score of current design
				CalculateRoomEnvironmentScores(Client, revisedEnvironmentScores);

				float totalInitialScore = 0.0f;
				int numInitialUnlitRooms = 0;
				int numInitialUndecoratedRooms = 0;

				foreach (RoomScore roomScore in mInitialEnvironmentScores)
				{
					if (roomScore.IsValid)
					{
						totalInitialScore += roomScore.EnvironmentScore;
						numInitialUnlitRooms += roomScore.IsLit ? 0 : 1;
						numInitialUndecoratedRooms += roomScore.IsDecorated ? 0 : 1;
					}
				}

				// Sum of updated environment scores for each room
				float revisedScoreSum = 0;
				int numRevisedUnlitRooms = 0;
				int numRevisedUndecoratedRooms = 0;

				foreach (RoomScore revisedScore in revisedEnvironmentScores)
				{
					if (revisedScore.IsValid)
					{
						revisedScoreSum += revisedScore.EnvironmentScore;
						numRevisedUnlitRooms += revisedScore.IsLit ? 0 : 1;
						numRevisedUndecoratedRooms += revisedScore.IsDecorated ? 0 : 1;
					}
				}

				// Compare initial score to revised score
				// If there's a reduction, issue a fine
				float score = 0;

				if (revisedScoreSum < totalInitialScore)
				{
					score -= (totalInitialScore - revisedScoreSum) * kMetricEnvironmentScoreReductionPenalty;
				}

				if (numRevisedUnlitRooms > numInitialUnlitRooms)
				{
					score += (numInitialUnlitRooms - numRevisedUnlitRooms) * kMetricEnvironmentScoreUnlitRoomPenalty;
				}

				if (numRevisedUndecoratedRooms > numInitialUndecoratedRooms)
				{
					score += (numInitialUndecoratedRooms - numRevisedUndecoratedRooms) * kMetricEnvironmentScoreUndecoratedRoomPenalty;
					mbRoomsLeftUnfurnished = true;
				}

				return score;
			}

			/// <summary>Implementation of metric for Required objects that are missing in each room.</summary>
			private float Metric_RoomType()
			{
				float roomTypePoints = 0.0f;
				foreach (Requirement req in mRequirements)
				{
					if (!req.Satisfied)
					{
						if (!mLocalizedMissingObjectNames.Contains(req.LabelForTns))
						{
							mLocalizedMissingObjectNames.Add(req.LabelForTns);
						}

						//Taking away points for not having properties that are in the room specification
						//For example, a kitchen must have a sink, a stovetop, and a fridge
						roomTypePoints -= kMetricRoomTypePointsDeductedPerMissingObject;
					}
				}
				return roomTypePoints;
			}

			private bool DoesObjectNeedRoutability(GameObject obj)
			{
				if (obj is Windows || 
					obj is IViewable || 
					obj is IFlora || 
					obj is IRug || 
					obj is ILight
					||	(!(obj is Door)
						&& (obj.CheckObjectPlacement(UserToolUtils.BuildBuyProductType.OnCeiling)
						||	obj.CheckObjectPlacement(UserToolUtils.BuildBuyProductType.VerticalRight))))
				{
					return false;
				}
				return true;
			}

			/// <summary>Implementation of metric for Objects that are located on unreachable counters, tables or interactable sides.</summary>
			private float Metric_ObjectSlots()
			{
				float slotPoints = 0.0f;

				// Create a list of potential culprits.  Given that we don't have full
				// ownership over the user's Sim, we shouldn't penalize for child objects.
				// Instead, we'll only penalize for top or front-level objects
				List<GameObject> potentialSourcesOfContention = new List<GameObject>();
				foreach (Action act in ScoringActions)
				{
					potentialSourcesOfContention.Add(act.Item);

					// Add any objects on the same tile
					foreach (GameObject obj in Queries.GetObjects<GameObject>(act.Item.PositionOnFloor, 1.0f))
					{
						// It's possible that we already added the object from the culprit detection below
						if (!potentialSourcesOfContention.Contains(obj))
						{
							// Find any surface parents of the object
							ISurface parentSurface = obj.Parent as ISurface;

							// If a parent was found
							if (parentSurface != null)
							{
								// Check for already capturing the parent, ISurface is convertable to GameObject
								if (!potentialSourcesOfContention.Contains(parentSurface as GameObject))
								{
									// If we haven't already added it, go ahead and add it,
									// we've already tested it, and don't need to do any more
									// work for it.
									potentialSourcesOfContention.Add(parentSurface as GameObject);
								}
							}
							else
							{
								// Objects without surface parents usually mean one of two things.
								// 1) They are floating or sitting on the floor, or on something outside of the bounding box
								//		of the room, so we should fine the user (if the object's slots are
								//		not blocked, their might be an out of bounding box surface near by
								//		which does not need to be fined
								// 2) They are going to be fine by (1) because the player placed the
								//		object out of the footprints area.

								bool addCulprit = false;
								foreach (Slot slotA in obj.GetRoutingSlots())
								{
									foreach (uint footprintNameHash in act.Item.GetFootprintNameHashes())
									{
										if (World.ObjectFootprintContainsPoint(act.Item.ObjectId, footprintNameHash, obj.GetPositionOfSlot(slotA)))
										{
											potentialSourcesOfContention.Add(obj);
											addCulprit = true;
											break;
										}
									}
									if (addCulprit)
									{
										break;
									}
								}
							}
						}
					}
				}

				foreach (GameObject obj in potentialSourcesOfContention)
				{
					if (DoesObjectNeedRoutability(obj) == false)
						continue;

					ISurface parentSurface = obj.Parent as ISurface;

					// If it is a child of a surface, check for route
					if (parentSurface != null)
					{
						SurfaceSlot ss = parentSurface.Surface.GetSurfaceSlotFromContainedObject(obj);
						if (ss != null && ss.CanRouteToSurfaceSlot(mPrimaryClient, parentSurface) == false)
						{
							if (parentSurface.Surface.DoesSurfaceSlotHaveAvailableChair(ss) == false)
							{
								slotPoints -= kMetricObjectSlotsPointsDeductedPerObjectOnUnroutableSurface;
								mbSlotsWereObstructed = true;
							}
						}
					}
					else
					{
						// If the object is not a surface, check for routes to the slots
						// Usually this occurs when an item is sitting on the floor
						// Add an additional fine when an item is completely unreachable (all slots are obstructed)
						bool atLeastOneSlotIsNotObstructed = false;

						IInteriorDesignerAwareObject idao = obj as IInteriorDesignerAwareObject;

						// Avoid the call to IsRoutingSlotObstructed for IDAO (Occupants, Foundations, etc).
						if (idao == null)
						{
							bool atLeastOneNonParentedObstructedSlot = false;

							if (obj.Parent == null)
							{
								foreach (Slot slot in obj.GetRoutingSlots())
								{
									atLeastOneNonParentedObstructedSlot = true;
									if (obj.IsRoutingSlotObstructed(mPrimaryClient, slot, null, false, 0))
									{
										DebugDraw.DrawCircleTimed
										(
											obj.GetPositionOfSlot(slot) + new Vector3(0, 0.2f, 0),
											0.1f,
											Color.Preset.Red,
											1.0f
										);

										slotPoints -= kMetricObjectSlotsPointsDeductedPerSlotObstructed;
									}
									else
									{
										atLeastOneSlotIsNotObstructed = true;
									}
								}

								if (atLeastOneNonParentedObstructedSlot && !atLeastOneSlotIsNotObstructed)
								{
									slotPoints -= kMetricObjectSlotsPointsDeductedPerObjectWithObstructedSlots;
									mbSlotsWereObstructed = true;
								}
							}
						}
						else if (idao.ShouldPenalizeForObstructedSlots(mPrimaryClient))
						{
							slotPoints -= kMetricObjectSlotsPointsDeductedPerObjectWithObstructedSlots;
							mbSlotsWereObstructed = true;
						}
					}
				}

				return slotPoints;
			}


			/// <summary>Implementation of metric for Objects that are not reachable from the entry point.</summary>
			private float Metric_Routability()
			{
				if (!GameStates.IsLiveState)
				{
					return 0.0f;
				}
				int unroutableObjectCount = 0;
				foreach (Action action in ScoringActions)
				{
					GameObject actionObject = action.Item;

					if (DoesObjectNeedRoutability(actionObject) == false)
						continue;

					// A RadialRangeDestination creates a ring around the object that the Sim
					// wants to access (small radius) within a larger radius around it.

					// Create a path for the object to be reachable in, and see if we can make it
					BoundingBox objectBB = action.Item.BoundingBox;
					float objectWidth = Math.Max(System.Math.Abs(objectBB.max.x - objectBB.min.x), System.Math.Abs(objectBB.max.z - objectBB.min.z));

					float minRadius = Math.Max(1.0f, objectWidth * kMetricRoutabilityRouteRadiusScalingFactor);
					float maxRadius = Math.Max(3.0f, minRadius * kMetricRoutabilityRouteRadiusScalingFactor);

					Route route = Client.CreateRoute();
					RadialRangeDestination routeDestination = new RadialRangeDestination();
					routeDestination.mCenterPoint = action.Item.PositionOnFloor;
					routeDestination.mfMinRadius = minRadius;
					routeDestination.mfMaxRadius = maxRadius;
					routeDestination.mfPreferredSpacing = 0.1f;

					route.AddDestination(routeDestination);
					route.SetOption(Route.RouteOption.FollowPath, false);
					route.SetOption(Route.RouteOption.PassThroughFences, false);
					route.SetOption(Route.RouteOption.AvoidClothesOnLine, false);
					route.SetOption(Route.RouteOption.AvoidSellingHomes, true);
					route.SetOption(Route.RouteOption.UncappedMaxPenalty, false);
					route.SetOption(Route.RouteOption.AvoidWaterObjects, false);
					route.SetOption(Route.RouteOption.CheckForObstructionsOnEntry, true);
					route.SetValidRooms(Lot.LotId, new int[] { action.Item.RoomId });

					RoutePlanResult result = route.PlanFromPoint(Lot.EntryPoint());

					if (result.Succeeded() == false)
					{
						DebugDraw.DrawCircleTimed
						(
							routeDestination.mCenterPoint + new Vector3(0, 0.1f, 0),
							routeDestination.mfMinRadius,
							Color.Preset.Red,
							1.0f
						);
						DebugDraw.DrawCircleTimed
						(
							routeDestination.mCenterPoint + new Vector3(0, 0.1f, 0),
							routeDestination.mfMaxRadius,
							Color.Preset.Red,
							1.0f
						);

						mbSlotsWereObstructed = true;
						unroutableObjectCount++;
					}
				}

				return -(unroutableObjectCount * kMetricRoutabilityPointsDeductedPerUnreachableObject);
			}

			/// <summary>Implementation of metric based on the designer's career level.</summary>
			private float Metric_DesignerLevel()
			{
				if (mSim.CareerManager.Occupation == null)
				{
					return kMetricDesignerLevelPointsAwardedPerCareerLevel[0];
				}
				return kMetricDesignerLevelPointsAwardedPerCareerLevel[mSim.CareerManager.Occupation.Level];
			}

			/// <summary>Implementation of metric for broken objects placed on the lot</summary>
			private float Metric_BrokenObjects()
			{
				int brokenObjectCount = 0;

				foreach (Action action in ScoringActions)
				{
					if (action.Origin == Origin.Owned && action.Item.Repairable != null && action.Item.Repairable.Broken)
					{
						mbBrokenObjectsPlaced = true;
						brokenObjectCount++;
					}
				}

				return -(brokenObjectCount * kMetricBrokenObjectsPointsDeductedPerBrokenObject);
			}

			/// <summary>Implementation of metric for dirty objects placed on the lot</summary>
			private float Metric_DirtyObjects()
			{
				int dirtyObjectCount = 0;

				foreach (Action action in ScoringActions)
				{
					if (action.Origin == Origin.Owned && action.Item.Cleanable != null && action.Item.Cleanable.VisuallyDirty)
					{
						mbDirtyObjectsPlaced = true;
						dirtyObjectCount++;
					}
				}

				return -(dirtyObjectCount * kMetricDirtyObjectsPointsDeductedPerDirtyObject);
			}

			/// <summary>Implementation of metric for discussing the renovation with the client.</summary>
			private float Metric_DiscussRenovation()
			{
				int clampedNumber = MathUtils.Clamp(mDiscussedRenovationCount, 0, kMetricDiscussRenovationPointsAwardedForDiscussingWithClient.Length - 1);
				return kMetricDiscussRenovationPointsAwardedForDiscussingWithClient[clampedNumber];
			}

			/// <summary>Implementation of metric for taking measurements when designing</summary>
			private float Metric_TakeMeasurements()
			{
				int clampedNumber = MathUtils.Clamp(mTookMeasurementsCount, 0, kMetricTakeMeasurementsPointsAwardedForTakingMeasurements.Length - 1);
				return kMetricTakeMeasurementsPointsAwardedForTakingMeasurements[clampedNumber];
			}

			#endregion
			#endregion

			#region Misc Metric Related Methods

			/// <summary>Invoked from XML when the user clicks on the renovation summary, only calls back from XML.</summary>
			public void UserClickedOnRenovationWindow()
			{
				// The UI will automatically close the renovation window when the user
				// clicks, so trigger a new tns alert for the window to re-open it
				GenerateReport(true);
				ShowReportTns();

				// Immediately Reset report information, so only one user-click will
				// re-open the window.
				ResetReportInfo();
			}
			#endregion
		}
	}
}
