/*
 * Runs a non-player time-traveler Sim's role. On each simulation tick during the night window, it
 * sends the Sim to the time-traveler base camp lot. At other times it counts the minutes the Sim
 * spends on its current lot, and AllowToGoToOtherLots lets the Sim leave only once enough time has
 * built up. Starting the role hooks the pre-return-home travel event so the Sim is removed from
 * the role and packed up before the player travels home, and ending the role unhooks it. The
 * cause-effect service supplies the traveler's description and the ID that decides whether a Sim
 * is valid for this role.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.TimeTravel;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Metadata;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.UI;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Roles;

namespace Sims3.Gameplay.Roles
{
    public class TimeTravelerRole : Role
    {
        /// <summary>
        /// Threshold in minutes, compared against the minutes counted in mMinInLot.
        /// </summary>
        [Tunable, TunableComment("Range:  float  Description:  Time before allow traveler sim to try to change lot - TTR")]
        public static float kMinPassToAllowSwitchingLots = 75f;
        [TunableComment("Range:  0-1  Description:  Chance go to the wasteland - TTR"), Tunable]
        public static float kChanceToGoToWasteland = 0.6f;
        [TunableComment("Range:  0-1  Description:  Chance go to the RecreationPark - TTR"), Tunable]
        public static float kChanceToGoToRecreationPark = 0.3f;
        /// <summary>
        /// Hour on the 24-hour clock; together with the release hour it forms a window that wraps
        /// past midnight.
        /// </summary>
        [TunableComment("Range:  float  Description:  time to go back to base camp - TTR"), Tunable]
        private static float kTimeToGoBackToBaseCamp = 22f;
        [TunableComment("Range:  float  Description:  time to go back to base camp - TTR"), Tunable]
        private static float kTimeToReleaseFromBaseCamp = 6f;

        public TimeTravelerRole()
        {
        }

        public TimeTravelerRole(RoleData data, SimDescription s, IRoleGiver roleGiver)
            : base(data, s, roleGiver)
        {
        }

        protected override void StartRole()
        {
            base.StartRole();
            // Paired with the matching removal in EndRole so the callback does not outlive the
            // role.
            GameStates.PreReturnHome += new GameStates.TravelCallback(this.KillSim);
        }

        internal static SimDescription GetTimeTravelerSimDescription()
        {
            CauseEffectService instance = CauseEffectService.GetInstance();
            return instance.RequestTimeTravelerSimDesc(Household.NpcHousehold);
        }

        public override void SimulateRole(float minPassed)
        {
            if (IsActive && mSim.CreatedSim != null)
            {
                // With the defaults, the window runs from 22 to 6, so the Sim is sent to camp at
                // 23:00 or 03:00 but not at 12:00.
                if (SimClock.IsTimeBetweenTimes((float)SimClock.Hours24, TimeTravelerRole.kTimeToGoBackToBaseCamp,
                    TimeTravelerRole.kTimeToReleaseFromBaseCamp))
                {
                    // Skipped when the Sim already stands on a base camp lot, so normal lot-time
                    // tracking continues there.
                    if (mSim.CreatedSim.LotCurrent == null || mSim.CreatedSim.LotCurrent.CommercialLotSubType != CommercialLotSubType.SUBTYPE_COMMUNITY_TIMETRAVELERBASECAMP)
                    {
                        foreach (Lot lot in LotManager.AllLots)
                        {
                            if (lot.CommercialLotSubType == CommercialLotSubType.SUBTYPE_COMMUNITY_TIMETRAVELERBASECAMP)
                            {
                                // Checking for an already queued visit keeps each tick from
                                // cancelling and re-queuing the same trip.
                                if (!mSim.CreatedSim.InteractionQueue.HasInteractionOfTypeAndTarget(VisitCommunityLot.Singleton, lot))
                                {
                                    // Clears the queue so the critical-priority visit is not
                                    // delayed behind other actions.
                                    mSim.CreatedSim.InteractionQueue.CancelAllInteractions();
                                    InteractionInstance visitLot = VisitCommunityLot.Singleton.CreateInstance(lot, mSim.CreatedSim, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), false, true);
                                    mSim.CreatedSim.InteractionQueue.AddAfterCheckingForDuplicates(visitLot);
                                }
                                // Records the camp as the fulfilling lot before arrival, and the
                                // return skips minute counting for this tick. If no camp lot
                                // exists, the loop ends and tracking below runs instead.
                                UpdateFulfillingLot(lot.LotId);

                                return;
                            }
                        }
                    }
                }
                if (mSim.CreatedSim.LotCurrent != null)
                {
                    // Zero means no lot has been recorded yet, so the current lot becomes the
                    // first one.
                    if (mFulfillingLotId == 0)
                    {
                        mFulfillingLotId = mSim.CreatedSim.LotCurrent.LotId;
                        mMinInLot += minPassed;
                    }
                    else if(mFulfillingLotId == mSim.CreatedSim.LotCurrent.LotId)
                    {
                        mMinInLot+=minPassed;
                    }
                    else
                    {
                        // Waits until the Sim stops routing, so a lot it merely passes through is
                        // not recorded.
                        if(mSim.CreatedSim.IsRouting == false)
                        {
                            UpdateFulfillingLot(mSim.CreatedSim.LotCurrent.LotId);
                        }
                    }
                }
            }
        }

        public override bool AllowToGoToOtherLots()
        {
            // For example, 60 minutes on one lot keeps the Sim there; 75 or more allows it to move
            // on.
            return mMinInLot >= kMinPassToAllowSwitchingLots;
        }

        protected override void EndRole()
        {
            // A new delegate bound to the same instance method matches the one added in StartRole,
            // so this removes it.
            GameStates.PreReturnHome -= new GameStates.TravelCallback(this.KillSim);
            base.EndRole();
        }

        public override bool IsSimGood()
        {
            CauseEffectService instance = CauseEffectService.GetInstance();
            ulong timeTravelerSimID = instance.GetTimeTravelerSimID();
            // Only the one Sim whose description ID matches the service's traveler ID counts as
            // valid.
            return mSim.SimDescriptionId == timeTravelerSimID;
        }

        private void KillSim()
        {
            // The role is released first; the Sim's data is packed only when mSim is still set.
            RemoveSimFromRole();
            if (mSim != null)
            {
                mSim.PackUpToMiniSimDescription();
            }
        }

        public static bool IsSimTimeTravelerRole(Sim sim)
        {
            if (sim == null)
                return false;
            
            // Returns false for a null Sim, and true for any role that derives from this type.
            return (sim.SimDescription.AssignedRole is TimeTravelerRole);
        }

        public override string TooltipTitleKey
        {
            get
            {
                return "Gameplay/Roles/RoleTimeTraveler:TooltopTitle";
            }
        }
    }
}
