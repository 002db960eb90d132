/*
 * Holds the state of a household's move to another world. The constructor captures the moving
 * Sim's household and its living, non-ghost members. The setters record the target world name and
 * whether furniture is packed, and the worth methods add lot and property values to family funds.
 * TriggerSaveAndTravel is the last step: it saves the game and then hands this model to the travel
 * code.
 */
using System.Collections.Generic;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Visa;
using Sims3.UI.CAS;
using Sims3.SimIFace;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.RealEstate;

namespace Sims3.Gameplay
{
    public class MovingWorldsModel : IMovingWorldsModel
    {
        protected MovingWorldsModel()
        {
        }

        [Tunable, TunableComment("Minimun simoleons to have for moving to other world, includes house price.")]
        public static int kMinSimoleonsToMove = 20000;

        public MovingWorldsModel(Sim simMoving)
        {
            mSimMoving = simMoving;
            mHousehold = mSimMoving.Household;
            mMovingSimList = new List<ISimDescription>();
            foreach (SimDescription sim in mHousehold.AllSimDescriptions)
            {
                // Dead Sims and ghosts stay out of the list that GetSims returns.
                if (sim.DeathStyle == SimDescription.DeathType.None && !sim.IsGhost)
                {
                    mMovingSimList.Add(sim);
                }
            }
        }

        public virtual List<ISimDescription> GetSims()
        {
            return this.mMovingSimList;
        }

        public void TriggerSaveAndTravel()
        {
            // The save runs before the move flag is set and travel starts, and its result is
            // passed on to the travel call.
            bool travelSlot = MovingWorldUtil.SaveGameForWorldMove();
            GameStates.WorldMoveRequested = true;
            MovingWorldUtil.TriggerTravelToOtherWorld(mSimMoving, this, travelSlot);
        }

        public virtual void SetWorldName(string worldName)
        {
            mTargetWorld = worldName;
        }

        public string WorldName
        {
            get { return mTargetWorld; }
        }

        public bool PackFurniture
        {
            get { return mPackFurniture; }
        }

        /// <summary>
        /// Adds the lot's sale price to family funds: the full Cost when furniture is sold,
        /// otherwise the unfurnished cost. With no home lot only funds count; e.g. 10000 funds and
        /// a 15000 unfurnished lot give 25000.
        /// </summary>
        public int GetLotWorth(bool sellFurniture)
        {
            int total = mHousehold.FamilyFunds;
            int saleValue = 0;
            Lot lot = mHousehold.LotHome;
            if (lot != null)
            {
                if (sellFurniture)
                {
                    saleValue = lot.Cost;
                }
                else
                {
                    saleValue = lot.GetUnfurnishedCost();
                }
            }

            return total + saleValue;
        }

        public int GetRealEstateWorth()
        {
            int realEstate = 0;
            foreach (PropertyData pd in mHousehold.RealEstateManager.AllProperties)
            {
                realEstate += pd.TotalValue;
            }

            return realEstate;
        }

        public virtual void SetFurnitureHandling(bool packIt)
        {
            mPackFurniture = packIt;
        }

        public static bool ValidateHouseholdFundsForMove(Sim simMoving)
        {
            int total = simMoving.Household.FamilyFunds;
            Lot lot = simMoving.LotHome;
            if (lot != null)
            {
                total += World.GetUnfurnishedLotWorth(lot.LotId);
            }

            // The check is inclusive: 8000 funds plus a 12000 unfurnished lot exactly meets the
            // default 20000 and passes.
            return total >= kMinSimoleonsToMove;
        }

        private Sim mSimMoving;
        private CAS.Household mHousehold;
        protected List<ISimDescription> mMovingSimList;
        protected string mTargetWorld;
        /// <summary>
        /// Furniture is packed by default until SetFurnitureHandling changes it.
        /// </summary>
        protected bool mPackFurniture = true;
    }
}
