/*
 * Orders relationships by strength of feeling, largest absolute liking first, so a liking of -80
 * sorts ahead of 50 and equal magnitudes compare as equal.
 */
using System;
using System.Collections.Generic;

namespace Sims3.Gameplay.Socializing
{
    public class RelationshipImportanceComparer : IComparer<Relationship>
    {
        public int Compare(Relationship x, Relationship y)
        {
            float sentimentX = Math.Abs(x.LTR.Liking);
            float sentimentY = Math.Abs(y.LTR.Liking);

            if (sentimentX > sentimentY)
            {
                return -1;
            }
            else if (sentimentX < sentimentY)
            {
                return 1;
            }
            return 0;
        }
    }
}
