/*
 * Drives an NPC role that, between the hours set by two tunables, sends the sim to a base-camp
 * lot, and otherwise tracks how many minutes it has spent on its current lot. Each SimulateRole
 * call updates mFulfillingLotId and mMinInLot, and AllowToGoToOtherLots reads mMinInLot to decide
 * whether the sim may move on. StartRole and EndRole subscribe and unsubscribe KillSim on
 * GameStates.PreReturnHome, so the role is removed, and a tourist-household sim is packed up,
 * before the return home.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Roles;
using Sims3.SimIFace;
using Sims3.UI.Hud;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.UI;

namespace Sims3.Gameplay.Roles
{
    public class RoleExplorer : Role
    {
        /// <summary>
        /// Minutes the sim must build up on one lot before AllowToGoToOtherLots returns true; with
        /// 75, a sim at 70 minutes stays put.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  float  Description:  Time before allow sim to try to change lot")]
        public static float kMinPassToAllowSwitchingLots = 75;
        [Tunable]
        [TunableComment("Range:  0-1  Description:  Chance go to landmark tomb")]
        static public float kChanceToGoToLandmarkTomb = 0.6f;
        
        /// <summary>
        /// Start hour of the window in which the sim is sent back to a base camp;
        /// kTimeToReleaseFromBaseCamp is the end hour.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  float  Description:  time to go back to base camp")]
        private static float kTimeToGoBackToBaseCamp = 22;

        [Tunable]
        [TunableComment("Range:  float  Description:  time to go back to base camp")]
        private static float kTimeToReleaseFromBaseCamp = 6;

        /// <summary>
        /// A sim whose home world equals this value fails IsSimGood.
        /// </summary>
        private const WorldName kAdventuringWorlds = (WorldName)255197482;


        private RoleExplorer()
            : base() { }

        public RoleExplorer(RoleData data, SimDescription s, IRoleGiver roleGiver) :
            base(data, s, roleGiver)
        {
        }


        protected override void StartRole()
        {
            base.StartRole();

            // Paired with the removal in EndRole, so a role that has ended is no longer called on
            // return home.
            GameStates.PreReturnHome += KillSim;
		}


        public override void SimulateRole(float minPassed)
        {
            if (IsActive)
            {
                Sim sim = mSim.CreatedSim;
                if (sim != null)
                {
                    // Redirects the sim when the current hour falls between the two tunables and
                    // the sim is on no lot or on a lot that is not a base camp.
                    if (SimClock.IsTimeBetweenTimes((float)SimClock.Hours24, kTimeToGoBackToBaseCamp, kTimeToReleaseFromBaseCamp) && (sim.LotCurrent == null || sim.LotCurrent.CommercialLotSubType != CommercialLotSubType.kBaseCamp ))
                    {
                        // Only the first base-camp lot in LotManager.AllLots is used; if none
                        // exists, control falls through to the lot-time tracking below.
                        foreach (Lot lot in LotManager.AllLots)
                        {
                            if (lot.CommercialLotSubType == CommercialLotSubType.kBaseCamp)
                            {
                                // The sim is already bound for this camp with a visit queued, so
                                // return instead of cancelling and re-queuing it on every call.
                                if (mFulfillingLotId == lot.LotId && sim.InteractionQueue.HasInteractionOfType(VisitCommunityLot.Singleton))
                                    return;
                                sim.InteractionQueue.CancelAllInteractions();
                                InteractionInstance intr = VisitCommunityLot.Singleton.CreateInstance(lot,
                                    sim, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), false, true);
                                sim.InteractionQueue.AddAfterCheckingForDuplicates(intr);
                                UpdateFulfillingLot(lot.LotId);
                                return;
                            }
                        }
                    }
                    // The first lot seen is adopted and starts accruing minutes, and the same lot
                    // keeps accruing. A different lot replaces it only once the sim has stopped
                    // routing.
                    if (sim.LotCurrent != null)
                    {
                        if (mFulfillingLotId == 0)
                        {
                            mFulfillingLotId = sim.LotCurrent.LotId;
                            mMinInLot += minPassed;
                        }
                        else if (mFulfillingLotId == sim.LotCurrent.LotId)
                            mMinInLot += minPassed;
                        else if (!sim.IsRouting)
                            UpdateFulfillingLot(sim.LotCurrent.LotId);
                    }
                                  
                }

            }
        }


        public override bool AllowToGoToOtherLots() 
        {
            return (mMinInLot >= kMinPassToAllowSwitchingLots);
        }

        /// <summary>
        /// Rejects sims from kAdventuringWorlds before applying the base checks.
        /// </summary>
        public override bool IsSimGood()
        {
            return (mSim.HomeWorld != kAdventuringWorlds && base.IsSimGood());
        }


        protected override void EndRole()
        {
            GameStates.PreReturnHome -= KillSim;
            base.EndRole();


        }



        /// <summary>
        /// Removes the sim from the role first, then packs tourist-household sims down to a mini
        /// description.
        /// </summary>
        private void KillSim()
        {
            RemoveSimFromRole();
            if (mSim != null && mSim.Household != null && mSim.Household.IsTouristHousehold)
                mSim.PackUpToMiniSimDescription();
        }


        public override string TooltipTitleKey
        {
            get { return "Gameplay/Roles/RoleExplorer:Explorer"; }
        }
    }
}
