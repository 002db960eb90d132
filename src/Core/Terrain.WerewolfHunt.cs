/*
 * Runs a pack or solo hunt on terrain and adds the test for a cat's "pee here" terrain
 * interaction. ConfigureInteraction records the start position, start lot and skill level, and
 * fills lookup tables. Run then queues a follower interaction for each other pack member and
 * drives WolfHuntLoop until a deadline of random length. During the loop the leader picks a lot
 * and a hunt point, and the same objects are pushed to every follower, which waits until they
 * arrive. When the loop succeeds, the Sim routes back to its start, and the leader alone rolls for
 * metals, gems or insects and reports them.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Insect;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.RouteDestinations;
using Sims3.UI;

namespace Sims3.Gameplay.Core
{
	public partial class Terrain : GameObject, ICanHaveInvalidObjectId
	{
		public sealed partial class CatPeeHere : TerrainInteraction
		{
			public sealed class Definition : InteractionDefinition<Sim, Terrain, CatPeeHere>
			{
				public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// A failed base test is returned unchanged, so any of its tooltip stays in
					// place.
					InteractionTestResult result = base.Test(ref parameters, ref greyedOutTooltipCallback);
					if (!InteractionDefinitionUtilities.IsPass(result))
					{
						return result;
					}
					// Only these five terrain and water hit types pass. A hit on anything else
					// fails without a tooltip.
					if (parameters.Hit.mType != GameObjectHitType.LotTerrain
						&& parameters.Hit.mType != GameObjectHitType.WaterSea
						&& parameters.Hit.mType != GameObjectHitType.Terrain
						&& parameters.Hit.mType != GameObjectHitType.WaterPond
						&& parameters.Hit.mType != GameObjectHitType.WaterPool)
					{
						return InteractionTestResult.GenericFail;
					}
					// A slope is the one failure that gives the player a greyed-out reason. The
					// other failures are silent.
					if (GlobalFunctions.IsPointOnHill(parameters.Hit.mPoint))
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(parameters.Actor.IsFemale, "Gameplay/Core/Terrain/DogPee:NotOnSlope", new object[] { parameters.Actor }));
						return InteractionTestResult.GenericFail;
					}
					// The final result is whether the actor's route can reach the clicked point.
					Route route = parameters.Actor.CreateRoute();
					return InteractionDefinitionUtilities.FromBool(route.IsPointRoutable(parameters.Hit.mPoint));
				}

				/// <summary>
				/// Always passes, because all the filtering is done in the parameter-based overload
				/// above.
				/// </summary>
				protected override bool Test(Sim actor, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				protected override string GetInteractionName(Sim actor, Terrain target, InteractionObjectPair iop)
				{
					return Localization.LocalizeString("Gameplay/Core/Terrain/DogPeeHere:InteractionName", new object[0]);
				}
			}
		}

		public partial class WerewolfHuntTerrain : TerrainInteraction
		{
			/// <summary>
			/// Prefix of the key for the science strings. LocalizeScienceString adds ":" and a
			/// name, for example "…/CatchInsect:TNSScienceLab".
			/// </summary>
			private const string sScienceLocalizationKey = "Gameplay/Objects/Insect/InsectJig/CatchInsect";

			private float mMinDistanceToWander;
			private float mMaxDistanceToWander;
			/// <summary>
			/// RouteToStartingLocation limits its valid rooms to this lot.
			/// </summary>
			private ulong mStartingLotID;
			/// <summary>
			/// SetupInteraction clamps this to zero or more. It indexes kFindChanceLevelModifier
			/// only when it is 0 to 10.
			/// </summary>
			private int mLycanSkillLevel;
			private ThoughtBalloonManager.BalloonData mThoughtBalloonData;
			/// <summary>
			/// This stays null unless a leader sets it on a follower. Run then fills it with Actor,
			/// which makes that Sim the leader.
			/// </summary>
			private Sim mLeader;
			/// <summary>
			/// The leader gives this same instance to every follower, so the whole pack heads for
			/// one point.
			/// </summary>
			private RadialRangeDestination mCurrentHuntLocation;
			/// <summary>
			/// RouteToSelectedLocation on a follower spins while this is null.
			/// </summary>
			private Lot mRouteLot;
			/// <summary>
			/// The leader sets this on its followers when its time runs out, so their loops end
			/// with Finished.
			/// </summary>
			private bool mLeaderComplete;
			private bool mHuntAlone;
			private int mCollectableValue;

			private DateAndTime mTimeToWanderUntil = DateAndTime.Invalid;
			private bool mAllowNonCurrentLots = true;
			private Vector3 mStartingPoint = Vector3.Invalid;
			/// <summary>
			/// Rebuilt on every RouteToRandomLocation and set to null by Cleanup.
			/// </summary>
			private List<Lot> mHuntableLots = new List<Lot>();
			/// <summary>
			/// Indexed by the number of items found, so it covers zero to four names.
			/// </summary>
			private TNSNames[] mTnsNames = new TNSNames[5];
			/// <summary>
			/// Maps indices 0 to 3 to qualities. Its Count of 4 also serves as the upper bound that
			/// FoundMetal, FoundGem and FoundInsect check.
			/// </summary>
			private Dictionary<int, CollectibleQuality> mQualityDictionary = new Dictionary<int, CollectibleQuality>();
			/// <summary>
			/// Maps a rarity index from GetIndexFromWeights to the insect rarity that FoundInsect
			/// asks for.
			/// </summary>
			private Dictionary<int, InsectRarity> mInsectDictionary = new Dictionary<int, InsectRarity>();
			/// <summary>
			/// Filled only on the leader. Used to share hunt locations and to signal completion.
			/// </summary>
			private List<WerewolfHuntTerrain> mFollowerInteractions = new List<WerewolfHuntTerrain>();
			/// <summary>
			/// Localized names of items that were added to the inventory. They become the
			/// notification's parameters.
			/// </summary>
			private List<string> mCollectablesFound = new List<string>();

			/// <summary>
			/// When this is WWH_Nothing, each find picks a random type and Run shows a hunting
			/// balloon. Any other value forces every find to that type. The leader copies it to its
			/// followers.
			/// </summary>
			public FoundTypes mForceFind = FoundTypes.WWH_Nothing;

			public static string LocalizeScienceString(bool isFemale, string name, params object[] parameters)
			{
				return Localization.LocalizeString(isFemale, sScienceLocalizationKey + ":" + name, parameters);
			}

			public Sim Leader
			{
				get { return mLeader; }
				set { mLeader = value; }
			}

			public RadialRangeDestination CurrentHuntLocation
			{
				get { return mCurrentHuntLocation; }
				set { mCurrentHuntLocation = value; }
			}

			public Lot RouteLot
			{
				get { return mRouteLot; }
				set { mRouteLot = value; }
			}

			public bool LeaderComplete
			{
				get { return mLeaderComplete; }
				set { mLeaderComplete = value; }
			}

			public bool HuntAlone
			{
				get { return mHuntAlone; }
				set { mHuntAlone = value; }
			}

			public override string GetInteractionName()
			{
				return Localization.LocalizeString("Gameplay/Abstracts/ScriptObject/WerewolfHunt:Hunting", new object[0]);
			}

			protected override bool Run()
			{
				// The deadline is fixed first. WolfHuntLoop checks it only for the leader.
				float minutesToWander = RandomUtil.RandomFloatGaussianDistribution(kMinimumTimeToWander, kMaximumTimeToWander);
				mTimeToWanderUntil = SimClock.Add(SimClock.CurrentTime(), TimeUnit.Minutes, minutesToWander);
				if (mLeader == null)
				{
					mLeader = Actor;
				}
				// Bails out before any animation or commodity update begins.
				if (mLycanSkillLevel == -1 || mTimeToWanderUntil == DateAndTime.Invalid)
				{
					return false;
				}
				if (mForceFind == FoundTypes.WWH_Nothing)
				{
					string balloon = RandomUtil.GetRandomObjectFromList<string>(kHuntingBalloons);
					mThoughtBalloonData = new ThoughtBalloonManager.BalloonData(balloon);
					Actor.ThoughtBalloonManager.ShowBalloon(mThoughtBalloonData);
				}
				// Only the leader spawns followers. Each one gets Leader set, so it never spawns
				// its own, and it is queued to run next with the leader's inherited priority.
				if (mLeader == Actor)
				{
					bool isInPack = false;
					if (Actor.IsInGroupOrPackSituation(out isInPack))
					{
						if (isInPack && !mHuntAlone)
						{
							foreach (Sim member in Actor.GetPack())
							{
								if (member != Actor)
								{
									WerewolfHuntTerrain follower = Singleton.CreateInstance(Target, member, Actor.InheritedPriority(), false, true) as WerewolfHuntTerrain;
									follower.Leader = Actor;
									follower.mForceFind = mForceFind;
									member.InteractionQueue.AddNext(follower);
									mFollowerInteractions.Add(follower);
								}
							}
						}
					}
				}
				// Commodity updates start before the state machine and are ended with the loop's
				// success flag.
				BeginCommodityUpdates();
				EnterStateMachine("WolfHunt", "Enter", "x");
				if (!mHuntAlone)
				{
					EventTracker.SendEvent(EventTypeId.kHuntWithPack, Actor);
				}
				else
				{
					EventTracker.SendEvent(EventTypeId.kSoloHunted, Actor);
				}
				EventTracker.SendEvent(EventTypeId.kWereWolfHunt, Actor);
				AnimateSim("Hunt");
				// DoLoop calls WolfHuntLoop over and over. Its result decides whether the return
				// trip and the find roll happen.
				bool succeeded = DoLoop(ExitReason.Default, new InteractionInstance.InsideLoopFunction(WolfHuntLoop), mCurrentStateMachine);
				if (succeeded)
				{
					// RouteToStartingLocation clears all exit reasons itself. Finished is then
					// removed once more afterwards.
					RouteToStartingLocation();
					Actor.RemoveExitReason(ExitReason.Finished);
					DetermineCollectiblesFound(mForceFind);
				}
				EndCommodityUpdates(succeeded);
				return succeeded;
			}

			protected virtual void WolfHuntLoop(StateMachineClient smc, InteractionInstance.LoopData data)
			{
				// Followers always take this branch. The leader takes it only until
				// mTimeToWanderUntil has passed.
				if (Actor != Leader || SimClock.CurrentTime() <= mTimeToWanderUntil)
				{
					// LeaderComplete is checked before the leader's exit reasons, so a follower
					// whose leader finished normally ends with Finished and not CanceledByScript.
					if (LeaderComplete)
					{
						Actor.AddExitReason(ExitReason.Finished);
						return;
					}
					if (Leader.HasExitReason() && Leader != Actor)
					{
						Actor.AddExitReason(ExitReason.CanceledByScript);
						return;
					}
					// Each pass, the leader picks a new spot. If routing fails but huntable lots
					// exist, RouteFailed is cleared so the next pass retries. If no lots exist,
					// RouteFailed is added instead.
					if (Actor == Leader && !RouteToRandomLocation())
					{
						if (mHuntableLots.Count > 0)
						{
							Actor.RemoveExitReason(ExitReason.RouteFailed);
							return;
						}
						Actor.AddExitReason(ExitReason.RouteFailed);
						return;
					}
					// The leader gets here after RouteToRandomLocation has already routed once, so
					// it routes toward the same location again. A follower makes its only move
					// toward the shared spot here.
					if (!RouteToSelectedLocation())
					{
						Actor.RemoveExitReason(ExitReason.RouteFailed);
						return;
					}
					// Plays a sniff or a scratch, then asks for Hunt again so the next pass
					// resumes the hunting animation.
					if (RandomUtil.RandomChance01(OccultWerewolf.kChanceOfSniff))
					{
						smc.RequestState("x", "Sniff");
						smc.RequestState("x", "Hunt");
						return;
					}
					smc.RequestState("x", "Scratch");
					smc.RequestState("x", "Hunt");
					return;
				}
				// The leader's time is up. It flags every follower complete before finishing
				// itself.
				foreach (WerewolfHuntTerrain follower in mFollowerInteractions)
				{
					follower.LeaderComplete = true;
				}
				Actor.AddExitReason(ExitReason.Finished);
			}

			public override void Cleanup()
			{
				base.Cleanup();
				// After this, mHuntableLots is null, so SetupHuntableLots must not run again on
				// this instance.
				mHuntableLots.Clear();
				mHuntableLots = null;
			}

			public override void ConfigureInteraction()
			{
				base.ConfigureInteraction();
				// Captures the position and skill before Run. The tables are filled with Add, so a
				// second call would throw on the duplicate keys.
				SetupInteraction();
				mTnsNames[0] = TNSNames.WerewolfHuntSoloNothingTNS;
				mTnsNames[1] = TNSNames.WerewolfHuntOneTNS;
				mTnsNames[2] = TNSNames.WerewolfHuntTwoTNS;
				mTnsNames[3] = TNSNames.WerewolfHuntThreeTNS;
				mTnsNames[4] = TNSNames.WerewolfHuntFourTNS;
				mQualityDictionary.Add(0, CollectibleQuality.Low);
				mQualityDictionary.Add(1, CollectibleQuality.Medium);
				mQualityDictionary.Add(2, CollectibleQuality.High);
				mQualityDictionary.Add(3, CollectibleQuality.Extreme);
				mInsectDictionary.Add(0, InsectRarity.Common);
				mInsectDictionary.Add(1, InsectRarity.Uncommon);
				mInsectDictionary.Add(2, InsectRarity.Rare);
				mInsectDictionary.Add(3, InsectRarity.ExtraordinarilyUnusual);
			}

			private void SetupInteraction()
			{
				mStartingPoint = Actor.Position;
				mStartingLotID = Actor.LotCurrent.LotId;
				mAllowNonCurrentLots = kAllowNonCurrentLots;
				mMinDistanceToWander = kMinimumDistanceToWander;
				mMaxDistanceToWander = kMaximumDistanceToWander;
				mLycanSkillLevel = Actor.SkillManager.GetSkillLevel(SkillNames.Lycanthropy);
				// Any negative level is stored as 0.
				mLycanSkillLevel = mLycanSkillLevel < 0 ? 0 : mLycanSkillLevel;
			}

			private void SetupHuntableLots()
			{
				mHuntableLots.Clear();
				// On a community lot, hunting stays on the current lot only.
				if (Actor.LotCurrent.IsCommunityLot)
				{
					mHuntableLots.Add(Actor.LotCurrent);
					return;
				}
				// Only x and y are tested, but the search centre below uses x and z.
				if (Destination.x == 0f && Destination.y == 0f)
				{
					Destination = Actor.Position;
				}
				List<Lot> nearbyLots = LotManager.LotsWithinRadialRange(new Vector2(Destination.x, Destination.z), mMaxDistanceToWander);
				foreach (Lot lot in nearbyLots)
				{
					if (IsHuntableLot(lot))
					{
						mHuntableLots.Add(lot);
					}
				}
				// When no nearby lot qualifies, it falls back to every lot in the world, if that
				// is allowed.
				if (mHuntableLots.Count == 0 && mAllowNonCurrentLots)
				{
					foreach (Lot lot in LotManager.Lots)
					{
						if (IsHuntableLot(lot))
						{
							mHuntableLots.Add(lot);
						}
					}
				}
			}

			private bool IsHuntableLot(Lot lot)
			{
				// A lot qualifies if it is a community lot, the household's home lot, or a lot
				// where the actor is greeted.
				return lot.IsCommunityLot || lot == Actor.Household.LotHome || Actor.IsGreetedOnLot(lot);
			}

			public override ThumbnailKey GetIconKey()
			{
				// The icon is the actor's own thumbnail at large size.
				ThumbnailKey key = Actor.GetThumbnailKey();
				key.mSize = ThumbnailSize.Large;
				return key;
			}

			private bool RouteToRandomLocation()
			{
				// Rebuilds the lot list every time, so lots that become greeted or ungreeted
				// mid-hunt are picked up.
				SetupHuntableLots();
				if (mHuntableLots.Count == 0)
				{
					return false;
				}
				mRouteLot = RandomUtil.GetRandomObjectFromList<Lot>(mHuntableLots);
				mCurrentHuntLocation = new RadialRangeDestination();
				// The destination is a radius of 3 around a random point on the chosen lot.
				mCurrentHuntLocation.mCenterPoint = RouteLot.GetRandomPosition(false, true, TerrainType.LotTerrain, new sbyte[1]);
				mCurrentHuntLocation.mfMaxRadius = 3f;
				mCurrentHuntLocation.ScoreFunctionWeights[6u] = 1f;
				// The same destination instance is handed to each follower before the leader
				// itself routes.
				foreach (WerewolfHuntTerrain follower in mFollowerInteractions)
				{
					follower.RouteLot = mRouteLot;
					follower.CurrentHuntLocation = mCurrentHuntLocation;
				}
				return RouteToSelectedLocation();
			}

			private bool RouteToSelectedLocation()
			{
				// A follower sleeps one tick at a time until the leader supplies a lot, ends, or
				// marks it complete.
				while (RouteLot == null && !Leader.HasExitReason() && !LeaderComplete)
				{
					Simulator.Sleep(0u);
				}
				if (Leader.HasExitReason())
				{
					return false;
				}
				Route route = Actor.CreateRoute();
				// Walking only: car, subway and hoverbot planning are turned off.
				route.SetOption(Route.RouteOption.EnablePlanningAsCar, false);
				route.SetOption(Route.RouteOption.EnableSubwayPlanning, false);
				route.SetOption2(Route.RouteOption2.EnableHoverbotPlanning, false);
				route.SetOption(Route.RouteOption.DoLineOfSightCheckUserOverride, true);
				route.SetOption(Route.RouteOption.DoNotEmitDegenerateRoutesForRadialRangeGoals, true);
				route.SetOption(Route.RouteOption.RestrictToValidRooms, true);
				// If Destination is outside any room (id 0), goals inside buildings are also
				// barred.
				if (World.GetRoomId(Destination) == 0)
				{
					route.SetOption(Route.RouteOption.DisallowGoalsInsideBuildings, true);
				}
				// Valid rooms are limited to room 0 of RouteLot.
				route.SetValidRooms(RouteLot.LotId, new int[1]);
				route.AddDestination(mCurrentHuntLocation);
				// A failed plan returns false without moving, and the caller decides whether to
				// retry.
				if (!route.Plan().Succeeded())
				{
					return false;
				}
				return Actor.DoRoute(route);
			}

			protected bool RouteToStartingLocation()
			{
				// Exit reasons left by the loop are cleared first, so this walk can run.
				Actor.ClearExitReasons();
				RadialRangeDestination startDestination = new RadialRangeDestination();
				startDestination.mCenterPoint = mStartingPoint;
				startDestination.mfMaxRadius = 3f;
				startDestination.ScoreFunctionWeights[6u] = 1f;
				Route route = Actor.CreateRoute();
				route.SetOption(Route.RouteOption.EnablePlanningAsCar, false);
				route.SetOption(Route.RouteOption.EnableSubwayPlanning, false);
				route.SetOption2(Route.RouteOption2.EnableHoverbotPlanning, false);
				route.SetOption(Route.RouteOption.DoLineOfSightCheckUserOverride, true);
				route.SetOption(Route.RouteOption.DoNotEmitDegenerateRoutesForRadialRangeGoals, true);
				route.SetOption(Route.RouteOption.RestrictToValidRooms, true);
				if (World.GetRoomId(Destination) == 0)
				{
					route.SetOption(Route.RouteOption.DisallowGoalsInsideBuildings, true);
				}
				route.SetValidRooms(mStartingLotID, new int[1]);
				route.AddDestination(startDestination);
				// The plan result is ignored, and DoRoute is tried either way.
				route.Plan();
				return Actor.DoRoute(route);
			}

			private void DetermineCollectiblesFound(FoundTypes foundType)
			{
				// Only the leader rolls and reports finds, so a pack gets one set of rewards.
				if (Leader != Actor)
				{
					return;
				}
				// For example, with a base of 0.5, a level modifier of 1.2 and a pack bonus of
				// 0.1, the chance is 0.5 × 1.2 + 0.1 = 0.7.
				float findChance = kBaseFindChance;
				int bestIndex = -1;
				if (mLycanSkillLevel >= 0 && mLycanSkillLevel <= 10)
				{
					findChance *= kFindChanceLevelModifier[mLycanSkillLevel];
				}
				bool isInPack = false;
				if (Actor.IsInGroupOrPackSituation(out isInPack))
				{
					if (isInPack)
					{
						findChance += kBonusForPackHunt;
					}
				}
				FoundTypes lastFound = FoundTypes.WWH_Nothing;
				if (RandomUtil.RandomChance01(findChance))
				{
					Actor.SkillManager.AddElement(SkillNames.Collecting);
					mCollectableValue = 0;
					int skillLevel = 0;
					if (Actor.SkillManager.HasElement(SkillNames.Lycanthropy))
					{
						skillLevel = Actor.SkillManager.GetSkillLevel(SkillNames.Lycanthropy);
					}
					// The item count runs from 1 up to kMaxObjectsFound for the raw Lycanthropy
					// level, which is 0 if the skill is absent.
					int count = RandomUtil.GetInt(1, kMaxObjectsFound[skillLevel]);
					for (int i = 0; i < count; i++)
					{
						if (foundType == FoundTypes.WWH_Nothing)
						{
							// A random value from GetInt(2) is cast to FoundTypes. A value that
							// matches no case below adds nothing.
							lastFound = (FoundTypes)RandomUtil.GetInt(2);
						}
						else
						{
							lastFound = foundType;
						}
						switch (lastFound)
						{
							case FoundTypes.WWH_Metals:
								// Each Found method returns its rarity index, or -1 on failure,
								// and bestIndex keeps the highest.
								bestIndex = Math.Max(bestIndex, FoundMetal());
								break;
							case FoundTypes.WWH_Gems:
								bestIndex = Math.Max(bestIndex, FoundGem());
								break;
							case FoundTypes.WWH_Insects:
								bestIndex = Math.Max(bestIndex, FoundInsect());
								break;
						}
					}
				}
				if (Actor.TraitManager.HasElement(TraitNames.GathererTrait))
				{
					// The Gatherer bonus raises bestIndex, capped at mQualityDictionary.Count.
					bestIndex += TraitTuning.GathererTraitWerewolfHuntObjectQualityModifier;
					if (bestIndex > mQualityDictionary.Count)
					{
						bestIndex = mQualityDictionary.Count;
					}
				}
				// Sent even when nothing was found. That case uses the zero-item notification.
				MessageCollectiblesFound();
				if (lastFound != FoundTypes.WWH_Nothing)
				{
					string balloon = GetBalloon(lastFound);
					mThoughtBalloonData = null;
					mThoughtBalloonData = new ThoughtBalloonManager.BalloonData(balloon);
					Actor.ThoughtBalloonManager.ShowBalloon(mThoughtBalloonData);
				}
				// isInPack comes from the check above. The event carries the summed value of all
				// added items.
				if (isInPack)
				{
					EventTracker.SendEvent(new IncrementalEvent(EventTypeId.kWerewolfLifeEvent, Actor, Actor, mCollectableValue));
				}
			}

			private int FoundMetal()
			{
				// Out-of-range indices fall back to 0. The Length − 1 bound keeps index + 1 valid,
				// so index 2 asks for a price between thresholds [2] and [3].
				int index = GetIndexFromWeights(ref kMetalRarity);
				if (index >= kMetalRarity.Length || index >= mQualityDictionary.Count || index >= kMetalPriceThreshold.Length - 1)
				{
					index = 0;
				}
				IGameObject metal = RockGemMetalBase.GetMetalInPriceRange(kMetalPriceThreshold[index], kMetalPriceThreshold[index + 1], false);
				if (metal == null)
				{
					// No metal in that price band gives -1 and adds no value.
					return -1;
				}
				if (!AddCollectibleToInventory(metal))
				{
					((IScriptObject)metal).Destroy();
					index = -1;
				}
				else
				{
					mCollectableValue += metal.Value;
					mCollectablesFound.Add((metal as RockGemMetalBase).GetLocalizedName());
					IHasPostBuyBehavior postBuy = metal as IHasPostBuyBehavior;
					if (postBuy != null)
					{
						postBuy.OnPostBuy(Actor);
					}
				}
				return index;
			}

			private int FoundGem()
			{
				// Follows the same steps as FoundMetal, using the gem rarity and price tables.
				int index = GetIndexFromWeights(ref kGemRarity);
				if (index >= kGemRarity.Length || index >= mQualityDictionary.Count || index >= kGemPriceThreshold.Length - 1)
				{
					index = 0;
				}
				IGameObject gem = RockGemMetalBase.GetGemInPriceRange(kGemPriceThreshold[index], kGemPriceThreshold[index + 1], false);
				if (gem == null)
				{
					return -1;
				}
				if (!AddCollectibleToInventory(gem))
				{
					((IScriptObject)gem).Destroy();
					index = -1;
				}
				else
				{
					mCollectableValue += gem.Value;
					mCollectablesFound.Add((gem as RockGemMetalBase).GetLocalizedName());
					IHasPostBuyBehavior postBuy = gem as IHasPostBuyBehavior;
					if (postBuy != null)
					{
						postBuy.OnPostBuy(Actor);
					}
				}
				return index;
			}

			private int FoundInsect()
			{
				int index = GetIndexFromWeights(ref kInsectRarity);
				// A weighted index of 0 to 3 is mapped through mInsectDictionary to a rarity, and
				// NaniteData insects are excluded.
				if (index >= kInsectRarity.Length || index >= mQualityDictionary.Count)
				{
					index = 0;
				}
				InsectType insectType = InsectData.GetRandomInsectNotOfType(mInsectDictionary[index], typeof(NaniteData));
				IHazInsect terrarium = CreateTerrarium(insectType);
				// If no terrarium could be made, the index is still returned, but no value or name
				// is recorded.
				if (terrarium != null)
				{
					if (!AddCollectibleToInventory(terrarium))
					{
						((IScriptObject)terrarium).Destroy();
						index = -1;
					}
					else
					{
						mCollectableValue += ((IGameObject)terrarium).Value;
						mCollectablesFound.Add((terrarium as GameObject).CatalogName);
						InsectData data;
						if (InsectData.sData.TryGetValue(insectType, out data))
						{
							// The Collecting skill records the catch. A first-time find for
							// science shows a notification, and a new entry plays a sting.
							Collecting collecting = Actor.SkillManager.AddElement(SkillNames.Collecting) as Collecting;
							bool newForScience;
							bool alreadyCollected;
							collecting.Collected(insectType, Actor, (IGameObject)terrarium, out newForScience, out alreadyCollected);
							if (newForScience)
							{
								string message = LocalizeScienceString(Actor.IsFemale, "TNSScienceLab", new object[0]);
								Actor.ShowTNSIfSelectable(message, StyledNotification.NotificationStyle.kSimTalking, ObjectGuid.InvalidObjectGuid);
							}
							if (!alreadyCollected)
							{
								Actor.Play3dStingIfSelectable("sting_collect_collection");
							}
							EventTracker.SendEvent(EventTypeId.kCaughtBug, Actor, (IGameObject)terrarium);
							ActiveTopic.AddToSim(Actor, "Recently Collected Bugs");
						}
					}
				}
				return index;
			}

			public static IHazInsect CreateTerrarium(InsectType insectType)
			{
				InsectData data;
				IHazInsect terrarium = null;
				if (InsectData.sData.TryGetValue(insectType, out data))
				{
					InsectInitParameters initParameters = new InsectInitParameters(insectType);
					// Glow bug data uses the fireflies terrarium. Every other known type uses the
					// generic insect terrarium. An unknown type gives null.
					if (data is GlowBugData)
					{
						terrarium = GlobalFunctions.CreateObjectOutOfWorld("terrariumFireFlies", ProductVersion.EP7, null, initParameters) as IHazInsect;
					}
					else
					{
						terrarium = GlobalFunctions.CreateObjectOutOfWorld("TerrariumInsect", null, initParameters) as IHazInsect;
					}
				}
				return terrarium;
			}

			private int GetIndexFromWeights(ref int[] weights)
			{
				int skillLevel = 0;
				if (Actor.SkillManager.HasElement(SkillNames.Lycanthropy))
				{
					skillLevel = Actor.SkillManager.GetSkillLevel(SkillNames.Lycanthropy);
				}
				// Works on a clone, so the tuning array passed by ref stays unchanged.
				int[] adjustedWeights = (int[])weights.Clone();
				int middle = weights.Length / 2;
				// Weights below the middle drop by the skill's change, floored at 0, and weights
				// above it rise. For [40,30,20,10] with a change of 5, the result is
				// [35,25,20,15], and the middle index 2 is untouched.
				for (int i = middle - 1; i >= 0; i--)
				{
					adjustedWeights[i] -= kWeightChangePerLevel[skillLevel];
					adjustedWeights[i] = Math.Max(adjustedWeights[i], 0);
				}
				for (int i = weights.Length - 1; i > middle; i--)
				{
					adjustedWeights[i] += kWeightChangePerLevel[skillLevel];
				}
				// Under the HuntersStorm buff, each weight gets its own modifier and is floored at
				// 0.
				if (Actor.BuffManager.HasElement(BuffNames.HuntersStorm))
				{
					for (int i = 0; i < weights.Length; i++)
					{
						adjustedWeights[i] = Math.Max(adjustedWeights[i] + kHunterStormBuffHuntingRarityWeightModifier[i], 0);
					}
				}
				int total = 0;
				foreach (int weight in adjustedWeights)
				{
					total += weight;
				}
				int roll = RandomUtil.GetInt(0, total);
				int index = 0;
				total = 0;
				// Picks the first index whose running total reaches the roll. With [35,25,20,15]
				// and a roll of 50, the totals go 35 then 60, so the index is 1. If the roll
				// exceeds every total, the index equals Length, and callers reset it to 0.
				foreach (int weight in adjustedWeights)
				{
					total += weight;
					if (roll <= total)
					{
						break;
					}
					index++;
				}
				return index;
			}

			private bool AddCollectibleToInventory(IGameObject collectedObj)
			{
				if (collectedObj != null)
				{
					// A failed add removes the object from the world, and the caller then destroys
					// it.
					bool added = Actor.Inventory.TryToAdd(collectedObj);
					if (!added)
					{
						collectedObj.RemoveFromWorld();
					}
					return added;
				}
				return false;
			}

			private void MessageCollectiblesFound()
			{
				// The Actor goes in slot 0 and the found names follow, so the notification is
				// chosen by how many names there are.
				object[] parameters = new object[mCollectablesFound.Count + 1];
				int index = 0;
				parameters[index] = Actor;
				foreach (string name in mCollectablesFound)
				{
					parameters[++index] = name;
				}
				Actor.ShowTNSIfSelectable(mTnsNames[mCollectablesFound.Count], Actor, (object)null, parameters);
			}

			private string GetBalloon(FoundTypes lastObjFound)
			{
				// WWH_Nothing, or any other value, gets an empty balloon name.
				switch (lastObjFound)
				{
					case FoundTypes.WWH_Metals:
						return "balloon_metal";
					case FoundTypes.WWH_Gems:
						return "balloon_emerald";
					case FoundTypes.WWH_Insects:
						return "balloon_beetles";
					default:
						return "";
				}
			}
		}
	}
}
