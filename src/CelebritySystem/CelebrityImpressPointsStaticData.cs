/*
 * Holds impress-point tuning for one row: a Level plus two floats named for the points at
 * celebrity level 1 and at the maximum celebrity level. The class has no logic and is marked not
 * persistable, so any scaling between the two endpoints is done by whatever reads these fields.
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
    internal class CelebrityImpressPointsStaticData
    {
        /// <summary>
        /// Level is unsigned, so a row can never carry a negative level.
        /// </summary>
        internal uint Level;
        internal float ImpressPointsCelebrityLevel1;
        internal float ImpressPointsCelebrityLevelMax;
    }
}
