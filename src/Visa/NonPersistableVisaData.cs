/*
 * Holds visa level data (points per level, level-up texts, an icon and a base effect name), marked
 * Persistable(false).
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Visa
{
    [Persistable(false)]
    public class NonPersistableVisaData
    {
        public int[] PointsForNextLevel;

        public string[] LevelUpStrings;

        public string Icon;

        public string BaseEffectName;
    }
}
