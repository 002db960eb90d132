/*
 * Keeps per-lot laundry state: how many clothing piles each Sim has made today, when clean sheets
 * and freshly laundered clothing stop giving buffs, and the multipliers and flags left by recent
 * washer and dryer cycles. Washer and dryer completion calls set the multipliers, flags and
 * fresh-clothing expiry. Clothes changes through OnClothesChanged then schedule one-shots on the
 * Sim, and save the remaining buff time when the Sim changes into naked or swimwear so
 * AddLaundryBuff can resume it later. Startup registers a daily alarm that resets pile counts on
 * every lot. Static helpers decide who may do laundry, place clothing piles and score laundry
 * appliances for autonomy.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;

namespace Sims3.Gameplay.Controllers
{
	[Persistable]
	public class LaundryManager
	{
		public LaundryManager()
		{

		}

		/// <summary>
		/// Piles generated per Sim, keyed by SimDescriptionId; an entry is created on a Sim's first
		/// pile and all entries are wiped by the daily alarm.
		/// </summary>
		private PairedListDictionary<ulong, int> mClothingPileCounts = new PairedListDictionary<ulong, int>();
		/// <summary>
		/// Saved buff ticks per Sim; a saved value of 0 makes AddLaundryBuff grant nothing, and
		/// every dryer cycle clears the whole map.
		/// </summary>
		private PairedListDictionary<ulong, float> mFreshClothingTimeouts = new PairedListDictionary<ulong, float>();

		/// <summary>
		/// SpawnClothingPile skips hampers for a slob when RandomChance01 succeeds, so 0.5 sends
		/// about half of a slob's piles to the floor.
		/// </summary>
		[Tunable, TunableComment("Range:  0.0 - 1.0  Description:  The chance Slob Sims will not put piles in hampers when spinning out")]
		private static float kChanceSlobBehavior = 0.5f;
		[Tunable, TunableComment("Range:  0+  Description:  The maximum number of clothing piles generated per Sim, per day")]
		private static int kMaximumNumberOfClothingPilesPerSim = 2;
		[Tunable, TunableComment("Range:  0+  Description:  The maximum number of clothing piles generated per Slob Sim, per day")]
		private static int kMaximumNumberOfClothingPilesPerSlob = 4;
		[Tunable, TunableComment("Range:  0+  Description:  The maximum radius considered for combining clothing piles, still given they are in the same room")]
		private static float kCombinePilesRadius = 5f;

		/// <summary>
		/// Set by OnWashCycleFinished; while the fresh-clothing window is open, later washes keep
		/// the larger of old and new values.
		/// </summary>
		private float mTimeoutMultiplier = 1f;
		private float mMoodMultiplier = 1f;
		/// <summary>
		/// VeryFreshClothing is chosen only when both this flag and the washer flag are true.
		/// </summary>
		private bool mWasExpensiveDryerUsed = false; 
		private bool mWasExpensiveWasherUsed = false;
		/// <summary>
		/// Keeps the mood multiplier to a single buff instance until OnFreshClothingBuffRemoved
		/// resets it.
		/// </summary>
		private bool mIsMoodMultiplierApplied = false;

		/// <summary>
		/// Expiry instants; the buff properties compare with &lt;=, so the buff still applies at
		/// the exact expiry time.
		/// </summary>
		private DateAndTime mTimeWhenCleanSheetsWearsOff;
		private DateAndTime mTimeWhenFreshClothingWearsOff;

		public bool GivesCleanSheetsBuff
		{
			get
			{
				return SimClock.CurrentTime() <= mTimeWhenCleanSheetsWearsOff;
			}
		}

		public bool GivesFreshClothingBuff
		{
			get
			{
				return SimClock.CurrentTime() <= mTimeWhenFreshClothingWearsOff;
			}
		}

		#region Per-Lot Methods and Fields

		public static void Startup()
		{
			// Fires at hour 0 every day; the alarm is NeverPersisted, so it exists only after
			// Startup has run in the current session.
			AlarmManager.Global.AddAlarmDay(0f, DaysOfTheWeek.All, new AlarmTimerCallback(ClearAllGeneratedClothingPileCounts), "Laundry Manager - Daily Alarm", AlarmType.NeverPersisted, null);
		}

		public void AddCleanSheetsBuff(int numHours)
		{
			// Only ever extends the expiry: with 10 hours already left, AddCleanSheetsBuff(6)
			// changes nothing, while AddCleanSheetsBuff(12) moves it to 12 hours from now.
			DateAndTime timeWhenBuffRunsOut = SimClock.CurrentTime() + new DateAndTime(numHours, 0, 0);
			if (mTimeWhenCleanSheetsWearsOff < timeWhenBuffRunsOut)
			{
				mTimeWhenCleanSheetsWearsOff = timeWhenBuffRunsOut;
			}
		}

		/// <summary>
		/// SpawnClothingPile checks CanGenerateClothingPile before calling this, so counts stay
		/// within the daily maximum on that path.
		/// </summary>
		public void AddGeneratedClothingPile(Sim sim)
		{
			if (!mClothingPileCounts.ContainsKey(sim.SimDescription.SimDescriptionId))
			{
				mClothingPileCounts[sim.SimDescription.SimDescriptionId] = 1;
			}
			else
			{
				mClothingPileCounts[sim.SimDescription.SimDescriptionId]++;
			}
		}

		public bool CanGenerateClothingPile(Sim sim)
		{
			int count;
			// A missing key leaves count at 0, so a Sim with no entry can always spawn while the
			// maximum is above 0.
			mClothingPileCounts.TryGetValue(sim.SimDescription.SimDescriptionId, out count);
			int maxClothing = kMaximumNumberOfClothingPilesPerSim;
			if (sim.HasTrait(TraitNames.Slob))
			{
				maxClothing = kMaximumNumberOfClothingPilesPerSlob;
			}
			// For example, a slob with 4 piles under the default maximum of 4 gets 4 < 4, so no
			// more piles until the alarm clears the counts.
			return count < maxClothing;
		}

		public void ClearGeneratedClothingPileCounts()
		{
			mClothingPileCounts.Clear();
		}

		private static void ClearAllGeneratedClothingPileCounts()
		{
			foreach (Lot lot in LotManager.AllLots)
			{
				lot.LaundryManager.ClearGeneratedClothingPileCounts();
			}
		}
		#endregion // Per-Lot Methods

		#region General Laundry Methods
		public static bool IsAllowedToDoLaundry(ILaundryObject target, Sim actor, bool autonomous)
		{
			// A directed request may handle any household member's laundry; an autonomous one
			// falls through to the owner-only check below.
			if (!autonomous && actor.Household != null)
			{
				foreach (Sim sim in actor.Household.Sims)
				{
					if (sim.SimDescription.SimDescriptionId == target.LaundryOwnerId)
					{
						return true;
					}
				}
			}

			return (target.LaundryOwnerId == actor.SimDescription.SimDescriptionId);
		}

		public static bool IsAllowedToDoLaundryOnResidentialLot(IGameObject target, Sim actor)
		{
			// Sims doing maid, babysitter or butler service may do laundry on any lot; everyone
			// else only on their home lot.
			if (actor.IsPerformingAnyServiceOfType(ServiceType.Maid | ServiceType.Babysitter | ServiceType.Butler))
			{
				return true;
			}
			else if (actor.LotHome == target.LotCurrent)
			{
				return true;
			}

			return false;
		}
		#endregion // General Laundry Methods

		#region Post-Wash (Dryer) Methods and Fields
		public static void OnClothesChanged(Sim actor, OutfitCategories previousCategory, OutfitCategories requestedCategory, bool placeLaundryPile)
		{
			// A pile is placed only when the outfit being removed is not naked, sleepwear,
			// swimwear or the skinny-dipping towel.
			if (placeLaundryPile &&
				previousCategory != OutfitCategories.Naked &&
				previousCategory != OutfitCategories.Sleepwear &&
				previousCategory != OutfitCategories.Swimwear &&
				previousCategory != OutfitCategories.SkinnyDippingTowel)
			{
				actor.StartOneShotFunction(actor.SpawnClothingPileOneShot, GameObject.OneShotFunctionDisposeFlag.OnReset);
			}

			if (actor.LotHome != null)
			{
				LaundryManager laundryManager = actor.LotHome.LaundryManager;
				if (laundryManager != null)
				{
					if (laundryManager.GivesFreshClothingBuff)
					{
						// While the lot's fresh-clothing window is open, only these five outfit
						// categories schedule the buff one-shot.
						switch (requestedCategory)
						{
							case OutfitCategories.Everyday:
							case OutfitCategories.Formalwear:
							case OutfitCategories.Athletic:
							case OutfitCategories.Outerwear:
							case OutfitCategories.Sleepwear:
							{
								actor.StartOneShotFunction(actor.AddLaundryBuffOneShot, GameObject.OneShotFunctionDisposeFlag.OnReset);
								break;
							}
						}
					}

					if (requestedCategory == OutfitCategories.Naked || 
						requestedCategory == OutfitCategories.Swimwear)
					{
						// If the Sim had Clean Laundry and does not anymore, save off that duration.
						BuffInstance bi = actor.BuffManager.GetElement(BuffNames.FreshClothing) ?? actor.BuffManager.GetElement(BuffNames.VeryFreshClothing);
						if (bi != null)
						{
							// The timeout is read before both buff variants are removed, so the
							// stored value is what was left at the moment of undressing.
							float ticksRemaining = bi.TimeoutCount;
							actor.BuffManager.RemoveElement(BuffNames.FreshClothing);
							actor.BuffManager.RemoveElement(BuffNames.VeryFreshClothing);

							// Save off remaining duration so they can continue getting the full amount of the buff until they finish changing clothes
							laundryManager.mFreshClothingTimeouts[actor.SimDescription.SimDescriptionId] = ticksRemaining; 
						}
					}
				}
			}
		}

		public static void AddLaundryBuff(Sim actor)
		{
			// Requires the actor to have a LotHome; unlike OnClothesChanged, nothing here checks
			// for null.
			LaundryManager laundryManager = actor.LotHome.LaundryManager;
			BuffNames buffName = BuffNames.FreshClothing;
			if (laundryManager.mWasExpensiveDryerUsed && laundryManager.mWasExpensiveWasherUsed)
			{
				buffName = BuffNames.VeryFreshClothing;
			}

			// Actor can re-acquire a partial long verison of the buff after getting a normal buff. Adjust 
			// its timeout here for any recent dryer usage.
			float timeoutToApply = BuffManager.BuffDictionary[(ulong)buffName].TimeoutCount;
			// For example, a base timeout of 240 with a multiplier of 1.5 gives 360, unless a
			// saved timeout below replaces it.
			timeoutToApply *= laundryManager.mTimeoutMultiplier;

			// A Sim who changed out of the buff earlier resumes with the duration saved for them.
			float savedTimeout;
			if (laundryManager.mFreshClothingTimeouts.TryGetValue(actor.SimDescription.SimDescriptionId, out savedTimeout))
			{
				// A saved 0 comes from OnFreshClothingBuffRemoved and marks the buff as used up
				// until the next dryer cycle clears the map.
				if (savedTimeout <= 0f)
				{
					return;
				}
				timeoutToApply = savedTimeout;
			}

			// Actor is wearing clean laundry.
			actor.BuffManager.AddElement(buffName, timeoutToApply, Origin.FromCleanLaundry);
			BuffInstance bi = actor.BuffManager.GetElement(buffName);

			// Apply multiplier to the buff. Actor can acquire a new version of the buff from a 
			// future clothes change, but that isn't the same as being directly 
			// affected by the dryer.
			if (bi != null && !laundryManager.mIsMoodMultiplierApplied && laundryManager.mMoodMultiplier != 1.0f)
			{
				// The cast truncates: an effect of 10 with a multiplier of 1.25 becomes 12.
				bi.mEffectValue = (int)(bi.mEffectValue * laundryManager.mMoodMultiplier);
				laundryManager.mIsMoodMultiplierApplied = true;
			}
		}

		public void OnDryerCycleFinished(float timeoutLength, bool wasExpensiveDryerUsed)
		{
			// During an open window the expensive-dryer flag can only be turned on; otherwise the
			// new cycle replaces it.
			if (GivesFreshClothingBuff)
			{
				mWasExpensiveDryerUsed |= wasExpensiveDryerUsed;
			}
			else
			{
				mWasExpensiveDryerUsed = wasExpensiveDryerUsed;
			}

			// Replaces the expiry outright, so a shorter cycle can end an active window early;
			// timeoutLength is truncated to whole hours.
			mTimeWhenFreshClothingWearsOff = SimClock.CurrentTime() + new DateAndTime((int)timeoutLength, 0, 0);

			// Actor is putting clothes through again. Clear any saved timeouts.
			mFreshClothingTimeouts.Clear();
		}

		public static void OnFreshClothingBuffRemoved(Sim actor)
		{
			if (actor.LotHome != null)
			{
				// Writes 0 rather than removing the entry so AddLaundryBuff will not grant the
				// buff again from a later clothes change.
				actor.LotHome.LaundryManager.mFreshClothingTimeouts[actor.SimDescription.SimDescriptionId] = 0; // clear saved timeout data
				actor.LotHome.LaundryManager.mIsMoodMultiplierApplied = false;
			}
		}
		#endregion // Post-Wash Methods

		#region Post-Wash (Washer) Methods and Fields
		public void OnWashCycleFinished(float timeoutMultiplier, float moodMultiplier, bool wasExpensiveWahserUsed)
		{
			// The window is the one set by the dryer, so a wash finishing while it is open merges
			// with the earlier state instead of resetting it.
			if (GivesFreshClothingBuff)
			{
				mTimeoutMultiplier = Math.Max(mTimeoutMultiplier, timeoutMultiplier);
				mMoodMultiplier = Math.Max(mMoodMultiplier, moodMultiplier);
				mWasExpensiveWasherUsed |= wasExpensiveWahserUsed;
			}
			else
			{
				mTimeoutMultiplier = timeoutMultiplier;
				mMoodMultiplier = moodMultiplier;
				mWasExpensiveWasherUsed = wasExpensiveWahserUsed;
			}
		}
		#endregion // Post-Wash Methods

		#region Clothing Pile (aka Laundry Basket) Methods
		public static void SpawnClothingPile(Sim actor)
		{
			// No spawning pile outside, is not child yet, is not at lot home, or has no hompers 
			if (actor.LotHome != null &&
				Queries.CountObjects<ILaundryObject>(actor.LotHome) > 0 &&
				actor.SimDescription.ChildOrAbove &&
				actor.IsAtHome &&
				!actor.IsOutside &&
				actor.LotHome.LaundryManager.CanGenerateClothingPile(actor))
			{
				// Track the number asap in case this function gets called again before we're done, so we don't get double piles
				actor.LotHome.LaundryManager.AddGeneratedClothingPile(actor);

				// Only some slob-sims will not put their clothes in the hamper
				if (!actor.HasTrait(TraitNames.Slob) || !RandomUtil.RandomChance01(kChanceSlobBehavior))
				{
					// Fill hampers
					// Find a hamper that still has space
					foreach (IHamper hamper in actor.LotHome.GetObjectsInRoom<IHamper>(actor.RoomId))
					{
						// Only the first hamper in the Sim's room with space is filled; if none
						// has space, the pile goes to the floor steps below.
						if (hamper.HasSpaceLeft())
						{
							hamper.AddClothingPile();
							return;
						}
					}
				}

				// combine graphics into neighboring existing pile
				foreach (IClothingPile existingPile in Queries.GetObjects<IClothingPile>(actor.Position, kCombinePilesRadius))
				{
					// If the pile still has space for more piles and is in the same room as the Sim
					if (existingPile.HasSpaceLeft() && Lot.AreInSameRoom(actor, existingPile))
					{
						// A nearby pile is reused only if it is within kCombinePilesRadius, still
						// has space and shares the Sim's room.
						existingPile.AddClothingPile();
						return;
					}
				}

				// If no nearby pile has space left, create a new pile
				SpawnClothingPile(actor, actor.Position, actor.ForwardVector);
			}
		}

		/// <summary>
		/// Returns null when no good spot is found near the Sim, destroying the out-of-world object
		/// so it is not left behind.
		/// </summary>
		public static IGameObject SpawnClothingPile(Sim actor, Vector3 position, Vector3 forward)
		{
			IGameObject clothingPile = GlobalFunctions.CreateObjectOutOfWorld("clothingPileDry");
			if (GlobalFunctions.FindGoodLocationNearby(actor, ref position, ref forward))
			{
				clothingPile.SetPosition(position);
				clothingPile.SetForward(forward);
				clothingPile.AddToWorld();
				return clothingPile;
			}
			else
			{
				clothingPile.Destroy();
				return null;
			}
		}
		#endregion // Clothing Pile Methods

		#region AutonomyScoring
		[ScoringFunction]
		public static float UseLaundryApplianceScoringFunction(Sim actor, InteractionObjectPair iop)
		{
			// Targets that are not laundry appliances get a neutral score of 1.
			ILaundryAppliance laundryAppliance = iop.Target as ILaundryAppliance;
			if (laundryAppliance != null)
			{
				return UseLaundryApplianceScoringFunction(actor, laundryAppliance);
			}
			return 1f;
		}

		public static float UseLaundryApplianceScoringFunction(Sim actor, ILaundryAppliance laundryAppliance)
		{
			// Multipliers compound: a rich snob with wealthy 1.5 and snob 2 scores 3.
			float score = 1f;

			if (actor.IsRich)
			{
				score *= laundryAppliance.LaundryApplianceTuning.kMultiplierWealthy;
			}
			if (actor.HasTrait(TraitNames.Frugal))
			{
				score *= laundryAppliance.LaundryApplianceTuning.kMultiplierFrugal;
			}
			if (actor.HasTrait(TraitNames.Snob))
			{
				score *= laundryAppliance.LaundryApplianceTuning.kMultiplierSnob;
			}
			if (actor.HasTrait(TraitNames.Slob))
			{
				score *= laundryAppliance.LaundryApplianceTuning.kMultiplierSlob;
			}
			if (actor.HasTrait(TraitNames.LovesTheOutdoors))
			{
				score *= laundryAppliance.LaundryApplianceTuning.kMultiplierLovesTheOutdoors;
			}
			if (actor.HasTrait(TraitNames.Neat))
			{
				score *= laundryAppliance.LaundryApplianceTuning.kMultiplierNeat;
			}

			return score;
		}

		#region LaundryApplianceTuning
		/// <summary>
		/// Every multiplier defaults to 1, so a trait without tuning leaves the score unchanged.
		/// </summary>
		public class LaundryApplianceTuning
		{
			[TunableComment("Scoring multiplier for Wealthy Sims")]
			public float kMultiplierWealthy = 1f;
			[TunableComment("Scoring multiplier for Frugal Sims")]
			public float kMultiplierFrugal = 1f;
			[TunableComment("Scoring multiplier for Snob Sims")]
			public float kMultiplierSnob = 1f;
			[TunableComment("Scoring multiplier for Loves the Outdoors Sims")]
			public float kMultiplierLovesTheOutdoors = 1f;
			[TunableComment("Scoring multiplier for Neat Sims")]
			public float kMultiplierNeat = 1f;
			[TunableComment("Scoring multiplier for Slob Sims")]
			public float kMultiplierSlob = 1f;
		}
		#endregion
		#endregion
	}
}
