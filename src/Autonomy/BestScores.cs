/*
 * Collects scored interaction candidates during one autonomy pass and then picks one. Add drops
 * scores that are not positive (zero is kept only with AllowZeroScore) and tracks the maximum. It
 * sends each pair either to a ten-slot min-heap PriorityQueue that keeps the highest scores, or,
 * when its tuning has AlwaysChooseBest, to a list holding the best score per interaction
 * definition. ChooseInteraction merges that list into the heap, then picks randomly among scores
 * near the top when randomness is 0, or draws by exponential weighting otherwise. Clear must run
 * between passes, since all of this state carries over.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Autonomy
{
	/// <summary>
	/// Summary description for BestScores.
	/// </summary>
	[Persistable]
	public class BestScores
	{
		// The number of top-ranked happiness scores to store.
		const int kMaxTopScores = 10;

		float mMaxScore; // the highest score of all BestScores encountered since the last clear - needed
		// for non-random AI
		float mProbabilitySum; // the sum of unnormalized probabilities of the chosen interactions - needed when
		// computing normalized probabilities
		PriorityQueue mPriorityQueue = new PriorityQueue(kMaxTopScores);
		/// <summary>
		/// Holds one entry per InteractionDefinition; these bypass the heap's ten-slot limit until
		/// ChooseInteraction pushes them in.
		/// </summary>
		List<Pair<InteractionObjectPair, float> > mBestRememberedScores = new List<Pair<InteractionObjectPair, float> >();

		public void Clear()
		{
			mMaxScore = 0f;
			mProbabilitySum = 0f;
			mPriorityQueue.Clear();
			mBestRememberedScores.Clear();
		} // Clear()
		/// <summary>
		/// Nulls the pairs held by all ten preallocated heap slots, including unused ones, so they
		/// are not kept alive; counts and scores are left alone.
		/// </summary>
		public void RemoveReferences() {
			mPriorityQueue.RemoveReferences();
		} // RemoveReferences()

        Boolean mAllowZeroScore;
		public void Add(InteractionObjectPair s, float score)
		{
			// Only when debugging, allow zero interaction scores.
            if ((score > 0) || (mAllowZeroScore && (score >= 0)))
			{
                // mMaxScore starts at 0 after Clear, so it stays 0 when only zero scores are
                // added.
                if (score > mMaxScore)
                { 
                    mMaxScore = score; 
                }
				if (s.Tuning.AlwaysChooseBest)
				{
					AddInteractionOnlyIfBest(s, score);
				}
				else
				{
					mPriorityQueue.Add(s, score);
				}
			}
		}

		
		/// <summary>
		/// Returns up to numToFind candidates: heap entries in array order (heap order, not sorted
		/// by score), then remembered best-only entries wrapped in new candidates. The heap entries
		/// are the heap's own reused slot objects, so a later Add or Clear can overwrite them.
		/// </summary>
		public List<InteractionCandidate> ChooseInteractions(int numToFind)
		{
			List<InteractionCandidate> doneBestScores = new List<InteractionCandidate>();
			int i = 0;
			while (doneBestScores.Count < numToFind)
			{
				if (i >= mPriorityQueue.CurrentNumElements)
				{
					break;
				}
				InteractionCandidate bestScore = mPriorityQueue.Element(i);
				if (bestScore != null)
				{
					doneBestScores.Add(bestScore);
				}
				i++;
			}

			int j = 0;
			while (doneBestScores.Count < numToFind)
			{
				if (j >= mBestRememberedScores.Count)
				{
					break;
				}
				InteractionCandidate bestScore = new InteractionCandidate();
				bestScore.InteractionObjectPair = mBestRememberedScores[j].First;
				bestScore.InteractionScore = mBestRememberedScores[j].Second;
				doneBestScores.Add(bestScore);
				j++;
			}
			return doneBestScores;
		}
		
		/// <summary>
		/// Keeps only the highest score per InteractionDefinition. A higher score replaces the old
		/// entry and moves it to the end of the list; an equal or lower score is ignored. Returning
		/// right after the Remove stops the foreach before it sees the changed list.
		/// </summary>
		void AddInteractionOnlyIfBest(InteractionObjectPair iop, float score)
		{
			foreach (Pair<InteractionObjectPair, float> pair in mBestRememberedScores)
			{
				if (pair.First.InteractionDefinition == iop.InteractionDefinition)
				{
					if (score > pair.Second)
					{
						mBestRememberedScores.Remove(pair);
						mBestRememberedScores.Add(new Pair<InteractionObjectPair, float>(iop, score));
					}
					return;
				}
			}
			mBestRememberedScores.Add(new Pair<InteractionObjectPair, float>(iop, score));
		}

		/// <summary>
		/// Pushing the remembered entries into the heap makes them compete for its ten slots, and
		/// calling this again without Clear pushes them again.
		/// </summary>
		public InteractionCandidate ChooseInteraction(float randomness, DecisionSnapshot ts)
		{
			foreach (Pair<InteractionObjectPair, float> pair in mBestRememberedScores)
			{
				mPriorityQueue.Add(pair.First, pair.Second);
			}

			if (randomness == 0)
			{
				return ChooseBestInteraction(ts);
			}
			else
			{
				return AssignProbabilitiesAndChooseInteraction(randomness, ts);
			}
		}

		/// <summary>
		/// Returns null when the heap is empty. For example, if the top score is 8 and
		/// ProportionOfTopScore were 0.9, the cutoff would be 7.2, and candidates scoring 7.5 and 8
		/// would be picked from uniformly.
		/// </summary>
		InteractionCandidate ChooseBestInteraction(DecisionSnapshot ts)
		{
			InteractionCandidate bestCandidate = null;
			float largestScore = float.MinValue;
			for (int i = 0; i < mPriorityQueue.CurrentNumElements; i++)
			{
				InteractionCandidate candidate = mPriorityQueue.Element(i);
				if (candidate.InteractionScore > largestScore)
				{
					bestCandidate = candidate;
					largestScore = candidate.InteractionScore;
				}
			}
			if (bestCandidate == null)
			{
				return bestCandidate;
			}

			// Only choose those close enough to the top score
			List<InteractionCandidate> candidates = new List<InteractionCandidate>();
			float bestScore = largestScore * Autonomy.ProportionOfTopScore;
			for (int s = 0; s < mPriorityQueue.CurrentNumElements; s++)
			{
				InteractionCandidate candidate = mPriorityQueue.Element(s);
				if (candidate.InteractionScore >= bestScore)
				{
					candidates.Add(candidate);
				}
			}

			return RandomUtil.GetRandomObjectFromList<InteractionCandidate>(candidates);
		}

		/// <summary>
		/// With randomness 0.5, fooPow = 1/0.5 − 1 = 1, so a candidate at the max score weighs e^1
		/// − 1 ≈ 1.72 and one at half the max weighs e^0.5 − 1 ≈ 0.65. Higher randomness raises
		/// fooPow and flattens the weights, and the 0.05 floor caps how sharp they get.
		/// </summary>
		InteractionCandidate AssignProbabilitiesAndChooseInteraction(float randomness, DecisionSnapshot ts)
		{
			// Clamp the randomness, or else we may get a divide by zero.
			double fooPow = System.Math.Max(0.05, ( (1d/System.Math.Max(0.05, ((double)(1 - randomness)))) - 1));
			InteractionCandidate chosenCandidate = null;
			mProbabilitySum = 0;
			for (int i = 0; i < mPriorityQueue.CurrentNumElements; i++)
			{
				InteractionCandidate candidate = mPriorityQueue.Element(i);
				// Divides by mMaxScore, which covers every score added since Clear, including
				// remembered ones, so for positive scores the ratio is at most 1.
				double relStopScore = (double)candidate.InteractionScore / (double)MaxScore; // [0...1]
				// Subtracting 1 gives a score of 0 a weight of 0.
				double exponential = System.Math.Min(3e40, System.Math.Exp(relStopScore/fooPow))-1f;
				candidate.InteractionProbability = (float)exponential;
			    mProbabilitySum += candidate.InteractionProbability;
			}

			// Roulette selection walks the heap in array order, normalizing each weight and
			// stopping at the first whose running sum exceeds the random draw. Candidates after
			// the chosen one keep their unnormalized InteractionProbability.
			float randomness2 = (float)RandomGen.NextDouble();
			float sum = 0;

			bool foundChoice = false;
			for (int i = 0; i < mPriorityQueue.CurrentNumElements; i++)
			{
				InteractionCandidate candidate = mPriorityQueue.Element(i);
				candidate.InteractionProbability = candidate.InteractionProbability / mProbabilitySum;
				sum += candidate.InteractionProbability;
				if (foundChoice == false && randomness2 < sum)
				{
					chosenCandidate = candidate;
					break;
				}
			}
			return chosenCandidate;
		}
		
		/// <summary>
		/// Indexes heap storage directly; only indices below Count hold entries from the current
		/// pass.
		/// </summary>
		public InteractionCandidate Element(int i)
		{
			return mPriorityQueue.Element(i);
		}

		public float MaxScore
		{
			get
			{
				return mMaxScore;
			}
		}

		public float ProbabilitySum
		{
			get
			{
				return mProbabilitySum;
			}
			set
			{
				mProbabilitySum = value;
			}
		}

		public int Count
		{
			get
			{
				return mPriorityQueue.CurrentNumElements;
			}
		}
        public Boolean AllowZeroScore
        {
            get
            {
                return mAllowZeroScore;
            }
            set 
            {
                mAllowZeroScore = value;
            }
        }
	}

}
