/*
 * Declares the small ball-fight object, a SnowWaterFight subclass that adds no state or overrides
 * and takes all of its behavior from the base class.
 */
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.UI;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.TuningValues;

using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Socializing;

namespace Sims3.Gameplay.Objects
{
    public class SnowWaterFightSmall : SnowWaterFight
    {
        /// <summary>
        /// Only calls the base constructor; nothing here differs from SnowWaterFight.
        /// </summary>
        public SnowWaterFightSmall() : base()
        {

        }
    }
}
