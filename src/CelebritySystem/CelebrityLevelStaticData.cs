/*
 * Holds the tuning for one celebrity level: the goal points, localization keys for the name,
 * description and level-up notification, the sting and visual effect names played on level-up, and
 * chances of getting a freebie or discount. The class only carries data, is marked not
 * persistable, and enforces no ranges or ordering between levels.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.TuningValues;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.CelebritySystem
{
    [Persistable(false)]
    internal class CelebrityLevelStaticData
    {
        internal uint Level;
        internal uint GoalPoints;
        internal string LevelNameLocalizationKey;
        internal string LevelDescriptionLocalizationKey;
        internal string LevelUpTnsLocalizationKey;
        internal string LevelUpSting;
        internal string LevelUpVfxName;
        /// <summary>
        /// Both chances are plain floats with no range checked here; their scale is left to the
        /// code that reads them.
        /// </summary>
        internal float FreebieChance;
        internal float DiscountChance;
    }
}
