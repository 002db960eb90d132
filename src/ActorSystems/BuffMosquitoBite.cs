/*
 * Escalates mosquito bites by severity. Every re-addition increments mTimesBitten, which starts at
 * 1 and is held on the Buff object. Once the count exceeds kBiteGravityThreshold, re-adding Low
 * swaps it for Mid, and re-adding any other non-High bite swaps Mid for High. Each swap takes the
 * place of the base re-addition.
 */
using System;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffMosquitoBite : Buff
	{
      #region Members
      private int mTimesBitten = 1;
      #endregion

      #region Tunables
      [Tunable]
		[TunableComment("Number of bites to increase bite gravity. Type Integer. GPE Default: 5")]
		private static int kBiteGravityThreshold = 5;
      #endregion

      #region Override Methods

      public BuffMosquitoBite(BuffData info)
			: base(info)
		{
		}

		public override bool OnReAddition(BuffManager bm, BuffInstance existingBuff, BuffInstance newBuff, BuffNames guid, Origin origin, bool timeoutPaused)
		{
			mTimesBitten++;
			// Example: starting from 1, the fifth re-addition makes the count 6, which is above
			// the default of 5, so the swap happens. High always falls through to the base.
			if (mTimesBitten > kBiteGravityThreshold && guid != BuffNames.MosquitoBiteHigh)
			{
            if (guid == BuffNames.MosquitoBiteLow)
            {
               bm.RemoveElement(BuffNames.MosquitoBiteLow);
               bm.AddElement(BuffNames.MosquitoBiteMid, Origin.FromEP10MosquitoBite);
            }
            else
            {
               bm.RemoveElement(BuffNames.MosquitoBiteMid);
               bm.AddElement(BuffNames.MosquitoBiteHigh, Origin.FromEP10MosquitoBite);
            }
            // Returns true without calling base.OnReAddition once the swap is done.
            return true;
		}

         return base.OnReAddition(bm, existingBuff, newBuff, guid, origin, timeoutPaused);
      }
      #endregion
   }
}
