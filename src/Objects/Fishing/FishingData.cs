/*
 * Holds the fish a spot can yield, each with an integer weight, and turns those weights into
 * catches. GetSpawnerChances does the shared work: it pairs fish[i] from GetFish with the weight
 * at the same index of GetChances. It then scales that weight by Fishing skill, a Science bonus
 * and the bait key. GetFishCaught draws a fish from those weights, ShouldShowFishingTns measures
 * the share held by FishType.None, and GetNextFishTimeLength draws the wait around mAvgCatchTime.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Fishing
{
	[Persistable]
	public class FishingData
	{
		protected FishingData()
		{
		}

		/// <summary>
		/// The fields hold the very lists passed in, so the removals and padding below also change
		/// the caller's lists.
		/// </summary>
		public FishingData(List<FishType> inactiveFish, List<int> inactiveProb, float time)
		{
			RemoveUnknownFish(inactiveFish, inactiveProb);
			kInactiveFish = inactiveFish;
			kInactiveProbabilities = inactiveProb;
			// Pads with weight 1 until each fish has a weight, e.g. 3 fish with weights [5] become
			// [5, 1, 1]; surplus weights are left in place.
			for (;;)
			{
				bool flag = kInactiveProbabilities.Count >= kInactiveFish.Count;
				if (flag)
				{
					break;
				}
				kInactiveProbabilities.Add(1);
			}
			mAvgCatchTime = time;
		}

		/// <summary>
		/// Returns true when every weight is zero or when None's share exceeds
		/// kUnknownChanceOfCatchToShowTns, e.g. None 9 of a total of 10 gives 0.9, above the
		/// default 0.8. With a non-empty bait key and default tuning, None weighs 0, so the result
		/// is false unless all weights are zero.
		/// </summary>
		public bool ShouldShowFishingTns(Sim Actor, IFishBait baitUsed)
		{
			List<FishType> list;
			float[] array;
			if (baitUsed != null)
			{
				GetSpawnerChances(Actor, baitUsed.Key, out list, out array);
			}
			else
			{
				GetSpawnerChances(Actor, null, out list, out array);
			}
			float num = 0f;
			float num2 = 0f;
			for (int i = 0; i < list.Count; i++)
			{
				bool flag = list[i] == FishType.None;
				if (flag)
				{
					num = array[i];
				}
				num2 += array[i];
			}
			bool flag2 = num2 == 0f;
			bool result;
			if (flag2)
			{
				result = true;
			}
			else
			{
				result = (num / num2 > FishingData.kUnknownChanceOfCatchToShowTns);
			}
			return result;
		}

		public FishType GetFishCaught(Sim Actor, string baitUsed)
		{
			List<FishType> list;
			float[] array;
			GetSpawnerChances(Actor, baitUsed, out list, out array);
			float num = 0f;
			for (int i = 0; i < array.Length; i++)
			{
				num += array[i];
			}
			bool flag = num == 0f;
			FishType result;
			if (flag)
			{
				result = FishType.None;
			}
			else
			{
				// Subtracts weights in order until the draw fits. With weights [2, 3, 5] and a
				// draw of 4, slot 0 leaves 2, which is not above 3, so slot 1 wins; a draw exactly
				// on a boundary picks the earlier slot.
				float @float = RandomUtil.GetFloat(num);
				int num2 = 0;
				while (@float > array[num2])
				{
					@float -= array[num2];
					num2++;
				}
				FishType fishType = list[num2];
				// FishCaught runs only for a real fish while an active Sim exists, and it is told
				// whether the catcher is in that Sim's household.
				bool flag2 = fishType != FishType.None && Sim.ActiveActor != null;
				if (flag2)
				{
					FishCaught(Actor.Household == Sim.ActiveActor.Household);
				}
				result = fishType;
			}
			return result;
		}

		public static bool DoesFishEatBait(FishType type, FishData data, string baitKey)
		{
			return !string.IsNullOrEmpty(baitKey) && Sims3.Gameplay.Utilities.ItemTypes.IsOfType(baitKey, data.PrefferedBait) && type != FishType.Box;
		}

		/// <summary>
		/// chances[i] becomes the weight of fish[i]; the array is sized by GetChances, so GetFish
		/// must not return more entries than that.
		/// </summary>
		private void GetSpawnerChances(Sim Actor, string baitKey, out List<FishType> fish, out float[] chances)
		{
			fish = GetFish();
			int skillLevel = Actor.SkillManager.GetSkillLevel(SkillNames.Fishing);
			List<int> chances2 = GetChances();
			chances = new float[chances2.Count];
			int num = 0;
			bool flag = !string.IsNullOrEmpty(baitKey);
			foreach (FishType fishType in fish)
			{
				bool flag2 = fishType == FishType.None;
				FishData fishData;
				if (flag2)
				{
					// With bait, None is scaled by kNothingMultiplierWhenUsingBait, which is 0 by
					// default, so bait removes the chance of catching nothing.
					chances[num] = (float)chances2[num];
					if (flag)
					{
						float[] array = chances;
						int num2 = num;
						array[num2] *= FishingData.kNothingMultiplierWhenUsingBait;
					}
				}
				else
				{
					Fish.sFishData.TryGetValue(fishType, out fishData);
					// A fish missing from Fish.sFishData or above the actor's Fishing level gets
					// 0; any other fish gets its base weight times GetFishChanceMultiplier.
					bool flag3 = fishData != null && skillLevel >= fishData.Level;
					if (flag3)
					{
						chances[num] = (float)chances2[num] * GetFishChanceMultiplier(Actor);
					}
					else
					{
						chances[num] = 0f;
					}
					bool flag4 = flag;
					if (flag4)
					{
						bool flag5 = DoesFishEatBait(fishType, fishData, baitKey);
						if (flag5)
						{
							// A fish that eats the bait is reset to base × kMultiplierBaitGives,
							// which drops the skill gate and the Science bonus. It then loses 20%
							// per missing level, capped at 100%. For example, base 4 with fish
							// level 5 and skill 3 gives 4 × 5 = 20, minus 40%, so 12.
							chances[num] = (float)chances2[num] * FishingData.kMultiplierBaitGives;
							int num3 = fishData.Level - skillLevel;
							bool flag6 = num3 > 0;
							if (flag6)
							{
								float num4 = FishingData.kPercentLostBaitBelowSkillLevel * (float)num3;
								num4 = Math.Min(1f, num4);
								float[] array = chances;
								int num5 = num;
								array[num5] *= 1f - num4;
							}
						}
						else
						{
							float[] array = chances;
							int num6 = num;
							array[num6] *= FishingData.kCatchMultiplierWhenUsingBait;
						}
					}
				}
				num++;
			}
		}

		/// <summary>
		/// Returns 1 plus the Science bonus for the actor's Science level when ProductVersion.EP9
		/// is installed and the actor has the skill, and 1 otherwise.
		/// </summary>
		private float GetFishChanceMultiplier(Sim Actor)
		{
			float num = 1f;
			if (GameUtils.IsInstalled(ProductVersion.EP9))
			{
				Sims3.Gameplay.Skills.ScienceSkill skill = Actor.SkillManager.GetSkill<Sims3.Gameplay.Skills.ScienceSkill>(SkillNames.Science);
				bool flag = skill != null;
				if (flag)
				{
					num += Sims3.Gameplay.Skills.ScienceSkill.kSuccessRateBonusesFishing[skill.SkillLevel];
				}
			}
			return num;
		}

		protected static void RemoveUnknownFish(List<FishType> fish, List<int> prob)
		{
			// Iterates backwards so that RemoveAt does not shift entries that have not been
			// checked yet. A fish without a probability entry is removed on its own.
			for (int i = fish.Count - 1; i >= 0; i--)
			{
				FishType fishType = fish[i];
				bool flag = fishType != FishType.None && !Fish.sFishData.ContainsKey(fishType);
				if (flag)
				{
					fish.RemoveAt(i);
					if (i < prob.Count)
					{
						prob.RemoveAt(i);
					}
				}
			}
		}

		/// <summary>
		/// Draws between mAvgCatchTime minus and plus kPercentVarianceOfCatchTime of itself, then
		/// applies each trait factor. An average of 60 gives 48 to 72, and an angler who is also a
		/// fisherman gets 0.8 × 0.8 = 0.64 of that, about 30.7 to 46.1.
		/// </summary>
		public virtual float GetNextFishTimeLength(bool isAngler, bool isFisherman)
		{
			float num = mAvgCatchTime * FishingData.kPercentVarianceOfCatchTime;
			float @float = RandomUtil.GetFloat(mAvgCatchTime - num, mAvgCatchTime + num);
			bool flag = isAngler;
			if (flag)
			{
				@float *= FishingData.kPercentTimeReductionAnglerCatchFish;
			}
			bool flag2 = isFisherman;
			if (flag2)
			{
				@float *= FishingData.kPercentTimeReductionFishermanCatchFish;
			}
			return @float;
		}

		public virtual List<FishType> GetFish()
		{
			return kInactiveFish;
		}

		public virtual List<int> GetChances()
		{
			return kInactiveProbabilities;
		}

		/// <summary>
		/// Empty hook, called from GetFishCaught after a real fish is picked.
		/// </summary>
		public virtual void FishCaught(bool playerSim)
		{
		}

		public readonly List<FishType> kInactiveFish;

		public readonly List<int> kInactiveProbabilities;

		[TunableComment("(1+) Time reduction applied to the expected time it takes to catch a fish at the current spot.")]
		[Tunable]
		protected static float kPercentReductionForActiveSpots = 0.5f;

		[Tunable]
		[TunableComment("(0-1) The variance in time a spot may have.  If it takes 60 mins avg. and you put 25% it will take 45-75 to catch a fish.")]
		private static float kPercentVarianceOfCatchTime = 0.2f;

		[TunableComment("If your chance of catching no fish at this spawner is greater than this value a TNS will be shown.")]
		[Tunable]
		private static float kUnknownChanceOfCatchToShowTns = 0.8f;

		[TunableComment("Range: 0-1, Percent of original time needed to catch a fish for an angler.")]
		[Tunable]
		private static float kPercentTimeReductionAnglerCatchFish = 0.8f;

		[Tunable]
		[TunableComment("Range: 0-1, Percent of original time needed to catch a fish for a fisherman.")]
		private static float kPercentTimeReductionFishermanCatchFish = 0.8f;

		[TunableComment("Percent effectiveness lost for bait used below req level for a fish per level below the req. (0-1)")]
		[Tunable]
		private static float kPercentLostBaitBelowSkillLevel = 0.2f;

		[Tunable]
		[TunableComment("Multiplier bait gives for chance of catching a fish.")]
		private static float kMultiplierBaitGives = 5f;

		[TunableComment("Range:  0 - 1  Description:  Multiplier to chance of nothing caught when fishing with bait.")]
		[Tunable]
		private static float kNothingMultiplierWhenUsingBait = 0f;

		[Tunable]
		[TunableComment("Range:  0 - 1  Description:  Multiplier to chance of cathcing a fish who does not eat bait.")]
		private static float kCatchMultiplierWhenUsingBait = 1f;

		protected float mAvgCatchTime;
	}
}
