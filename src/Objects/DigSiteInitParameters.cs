/*
 * Holds the settings used when a dig site object is created through the simulator's object init
 * parameters: the site type, a treasure info key, and how many treasures the site holds.
 */
using Sims3.SimIFace;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.UI;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Objects.HobbiesSkills;
namespace Sims3.Gameplay.Objects
{
    public class DigSiteInitParameters : Simulator.ObjectInitParameters
    {
        public DigSiteType SiteType;
        public string TreasureInfoKey;
        public int NumTreasures;

        /// <summary>
        /// The empty constructor leaves SiteType at its default value, TreasureInfoKey null and
        /// NumTreasures at zero, so the caller must set the fields afterwards.
        /// </summary>
        public DigSiteInitParameters()
        {
        }

        /// <summary>
        /// Copies all three values straight into the public fields without checking them, so a
        /// negative count or a null key is passed on unchanged.
        /// </summary>
        public DigSiteInitParameters(DigSiteType siteType, string treasureInfoKey, int numTreasures)
        {
            SiteType = siteType;
            TreasureInfoKey = treasureInfoKey;
            NumTreasures = numTreasures;
        }
    }

}
