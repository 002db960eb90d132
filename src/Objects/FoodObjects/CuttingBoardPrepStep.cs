/*
 * Turns one data row into a cutting-board preparation step: which animation states it may play,
 * how many loops it runs, and which prop goes in which board slot. Animation states live in a
 * static table of name-and-loop pairs built once, and each step keeps only indices into that
 * table. GetAnimationState picks one of a step's states at random and avoids playing a non-looping
 * state twice in a row.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Objects.FoodObjects
{
	[Persistable]
	public class CuttingBoardAnimStatePair
	{
		public string JazzState;
		public bool Loops;
		
		private CuttingBoardAnimStatePair()
		{
		}

		public CuttingBoardAnimStatePair(string animStateName, bool loops)
		{
			JazzState = animStateName;
			Loops = loops;
		}
	}

	[Persistable]
	public class CuttingBoardPrepStep
	{
		private const string kLoopIndicatorSuffix = "_Loop";
		public readonly int NumberOfLoops;
		public readonly int[] AnimationStatePairIndices;
		public readonly Dictionary<Slot, string> PropLayout;

		public static readonly string[] kAnimationStates = new string[] { "Chop_Loop",
			"Crack_Egg",
			"Spread_Loop",
			"Stuff",
			"Pour_Carton",
			"Take_Pat_Place",
			"Hand_Top_To_Bottom",
			"Hand_Top_Right_To_Bottom",
			"Shake_Spice",
			"Pinch_Spice",
			"Pour_Whipped_Cream_Loop"
		};

		/// <summary>
		/// Filled by the static constructor in the same order as kAnimationStates, so an index into
		/// one is valid for both.
		/// </summary>
		public static CuttingBoardAnimStatePair[] kCuttingBoardAnimStatePairs = null;

		public static readonly string[] kSlotNames = new string[] { "Chop_Slot",
			"PickUp_Bottom_Slot",
			"Stuff_Slot",
			"Bowl_Slot",
			"Jar_Slot",
			"Grab_LowerLeft_Slot",
			"Put_LowerRight_Slot",
			"Grab_UpperMiddle_Slot",
			"Grab_UpperRight_Slot",
			"Box_Slot",
			"Carton_Slot",
			"Deco_1",
			"Deco_2",
			"Deco_3",
			"Deco_4",
			"Deco_5",
			"Deco_6",
			"Deco_7"
		};

		static CuttingBoardPrepStep()
		{
			kCuttingBoardAnimStatePairs = new CuttingBoardAnimStatePair[kAnimationStates.Length];

			for (int i = 0; i < kAnimationStates.Length; i++)
			{
				// For example, Chop_Loop gets Loops true and Crack_Egg gets false.
				kCuttingBoardAnimStatePairs[i] = new CuttingBoardAnimStatePair(kAnimationStates[i], kAnimationStates[i].EndsWith(kLoopIndicatorSuffix));
			}
		}

		private CuttingBoardPrepStep()
		{
		}

		public CuttingBoardPrepStep(XmlDbRow row)
		{
			NumberOfLoops = row.GetInt("Num_Loops");

			List<int> tempSavedAnimationStatePairIndices = new List<int>();
			for (int i = 0; i < kAnimationStates.Length; i++)
			{
				// A state is enabled when the row has a non-empty column named after it, and the
				// indices are kept in table order.
				if (row.GetIsNonEmpty(kAnimationStates[i]))
				{
					tempSavedAnimationStatePairIndices.Add(i);
				}
			}

			AnimationStatePairIndices = new int[tempSavedAnimationStatePairIndices.Count];
			int counterIndex = 0;
			foreach (int i in tempSavedAnimationStatePairIndices)
			{
				AnimationStatePairIndices[counterIndex] = i;
				counterIndex++;
			}

			PropLayout = new Dictionary<Slot, string>();
			for (int j = 0; j < kSlotNames.Length; j++)
			{
				string text = row.GetString(kSlotNames[j]);
				// Blank slot columns are skipped, and each filled one maps the hashed slot name to
				// the column's text.
				if (text != string.Empty)
				{
					PropLayout.Add(Slots.Hash(kSlotNames[j]), text);
				}
			}
		}

		public bool IsEmptyStep()
		{
			// NumberOfLoops plays no part here: a step is empty when it has no props and no
			// animations.
			return PropLayout.Count == 0 && AnimationStatePairIndices.Length == 0;
		}

		/// <summary>
		/// Get animation states.
		/// </summary>
		public CuttingBoardAnimStatePair GetAnimationState(CuttingBoardAnimStatePair lastState)
		{
			if (AnimationStatePairIndices.Length > 0)
			{
				int returnAnimState = 0;	// The index of the anim state to return.

				// Multiple animation states, with the last played state being non-looping
				if (AnimationStatePairIndices.Length > 1 && lastState != null && !lastState.Loops)
				{
					// Remove the last state from the candidates list
					int[] tmp = new int[AnimationStatePairIndices.Length];
					int indexInTmp = 0;
					// The names in kAnimationStates are distinct and the stored indices are
					// unique, so at most one candidate is dropped and at least one remains.
					for (int i = 0; i < AnimationStatePairIndices.Length; i++)
					{
						CuttingBoardAnimStatePair state = kCuttingBoardAnimStatePairs[AnimationStatePairIndices[i]];

						if (state.JazzState != lastState.JazzState)
						{
							tmp[indexInTmp++] = AnimationStatePairIndices[i];
						}
					}

					// Example: with indices {0, 1} and Crack_Egg as the last state, only index 0
					// is left, so Chop_Loop is returned.
					returnAnimState = tmp[RandomUtil.GetInt(indexInTmp - 1)];
				}
				else
				{
					returnAnimState = AnimationStatePairIndices[RandomUtil.GetInt(AnimationStatePairIndices.Length - 1)];
				}

				return kCuttingBoardAnimStatePairs[returnAnimState];
			}
			// A step with no animation states yields null.
			return null;
		}
	}
}
