/*
 * Two story-progression actions that move a whole household to an empty residential lot: one picks
 * a lot with more beds, the other a lot with fewer. Each constructor selects a random household
 * that passes its bed test, then asks the lot manager for a random lot accepted by its LotHelper
 * predicate. If the household has a servo bot and no lot with a bot bed is found, it retries
 * without that requirement. A chosen lot is recorded as a HouseholdCreationSpec plus the old
 * household's id; when no lot is chosen both stay unset, which IsValid rejects. UpdateDemographics
 * reports the planned change to each demographic, and Execute performs the move and notifies
 * members.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ActorSystems;
using Sims3.SimIFace;
using static Sims3.Gameplay.CAS.SimUtils;
using static Sims3.Gameplay.StoryProgression.Demographics;

namespace Sims3.Gameplay.StoryProgression
{
    // MOVE TO LARGER HOUSE  
    class MoveToLargerHouse : StoryAction
    {
        /// <summary>
        /// Reports the action key this factory answers to and builds the action. The constructor
        /// decides on its own whether any move is actually planned.
        /// </summary>
        protected class Factory : StoryActionFactory
        {
            public override string[] GetActionKeys()
            {
                return new string[] { "Move to Larger House" };
            }

            public override StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning)
            {
                return new MoveToLargerHouse(tuning, actionParams);
            }
        }

        /// <summary>
        /// Carries the household's current bed count and bot-bed requirement into the lot
        /// predicate, so SupportsHousehold can compare each candidate lot against them.
        /// </summary>
        protected class LotHelper
        {
            public LotHelper(int numMembers, int curBeds, bool requireBotBed)
            {
                mNumMembers = numMembers;
                mCurBeds = curBeds;
                mRequireBotBed = requireBotBed;
            }

            /// <summary>
            /// Accepts a lot only if it is unoccupied, not a community lot, and has strictly more
            /// beds than the current home. For example, with 3 current beds a 4-bed lot passes and
            /// a 3-bed lot fails. Population capacity is not checked here; Multiplier weighs it
            /// instead.
            /// </summary>
            public bool SupportsHousehold(Lot lot)
            {
                Lot.LotMetrics lotMetrics;
                lotMetrics = new Lot.LotMetrics();

                lot.GetLotMetrics(ref lotMetrics);
                if ((lot.Household == null) && !lot.IsCommunityLot && (lotMetrics.BedCount > mCurBeds))
                {
                    // While a bot bed is required, lots without one are rejected even if they have
                    // enough beds.
                    if (!mRequireBotBed || lotMetrics.HasBotBed)
                    {
                        return true;
                    }
                }

                return false;
            }

            int mNumMembers;
            int mCurBeds;
            /// <summary>
            /// Public so the constructor can relax the requirement between the first and second lot
            /// search.
            /// </summary>
            public bool mRequireBotBed;
        };

        protected override bool IsMajorAction
        {
            get
            { 
                return true;
            }
        }

        protected MoveToLargerHouse(ActionTuning tuning, StoryProgressionService.StoryActionCreationParams actionParams)
            : base(tuning)
        {
            // Null when no household has fewer beds than members, in which case the action keeps
            // no spec and IsValid returns false.
            Household household = SelectRandomHousehold(IsInLittleHouse, actionParams);
            if (household != null)
            {
                Lot.LotMetrics lotMetrics;
                lotMetrics = new Lot.LotMetrics();

                // LotHome is non-null here because IsInLittleHouse returns false for households
                // without one.
                household.LotHome.GetLotMetrics(ref lotMetrics);

                bool hasBotBed = household.HasServoBot();
                LotHelper lotHelper = new LotHelper(household.SimDescriptions.Count, lotMetrics.BedCount, hasBotBed);
                // The predicate is a delegate bound to lotHelper, so changing mRequireBotBed
                // before the second search changes what it accepts.
                Lot lot = LotManager.SelectRandomLotForNPCMoveIn(lotHelper.SupportsHousehold);
                // Retry without the requirements of a bot bed should there not be a lot with a bot bed available.
                if ((hasBotBed) && (lot == null))
                {
                    lotHelper.mRequireBotBed = false;
                    lot = LotManager.SelectRandomLotForNPCMoveIn(lotHelper.SupportsHousehold);
                }
                if (lot != null)
                {
                    // The spec copies the household and points it at the new lot. The household id
                    // is kept separately so later steps can look up the live household again.
                    mNewHousehold = HouseholdCreationSpec.MakeFromHousehold(household);
                    mNewHousehold.HomeLotId = lot.LotId;
                    mCurHousehold = household.HouseholdId;
                }
            }
        }

        /// <summary>
        /// Returns 1, or 1 × kHouseCanSupportFamily (2 by default) when the target lot can support
        /// the current member count. A lot with more beds that also fits the family is therefore
        /// weighted twice as strongly.
        /// </summary>
        public override float Multiplier()
        {
          float multiplier = 1f;
          Lot newHouseLot = LotManager.GetLot( mNewHousehold.HomeLotId );
          Household oldHousehold = Household.Find(mCurHousehold);
          if ( (newHouseLot != null) && (oldHousehold != null) &&
                newHouseLot.CanSupportPopulation(oldHousehold.SimDescriptions.Count))
          {
            multiplier *= kHouseCanSupportFamily;
          }

          return multiplier;
        }

        [Tunable]
        [TunableComment("Multiplier for if the house can actually support the population")]
        protected static float kHouseCanSupportFamily = 2f;


        /// <summary>
        /// Rechecks that a move was planned, that the target lot still exists and has no household,
        /// and that the original household can still be found. An id of zero means none was
        /// recorded.
        /// </summary>
        public override bool IsValid()
        {
            if (mNewHousehold == null)
            {
                return false;
            }

            Lot newHouseLot = LotManager.GetLot(mNewHousehold.HomeLotId);
            if (newHouseLot == null || newHouseLot.Household != null)
            {
                return false;
            }

            if (mCurHousehold != 0)
            {
                Household oldHousehold = Household.Find(mCurHousehold);
                if (oldHousehold != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gives every demographic the live household and the planned spec, so it can account for
        /// the move. Nothing is reported if either is missing.
        /// </summary>
        public override void UpdateDemographics(IEnumerable<Demographics.Demographic> demographics)
        {
            if (mNewHousehold != null)
            {
                Household curHousehold = Household.Find(mCurHousehold);
                if (curHousehold != null)
                {
                    foreach (Demographics.Demographic ourDemographic in demographics)
                    {
                        ourDemographic.Modify(curHousehold, mNewHousehold);
                    }
                }
            }
        }

        /// <summary>
        /// The household moves out of its old lot before moving into the new one. Each member is
        /// then passed to MidlifeCrisisManager.OnMoved and sent home, and a family-moved event is
        /// raised last.
        /// </summary>
        public override void Execute()
        {
            if (mCurHousehold != 0)
            {
                Household oldHousehold = Household.Find(mCurHousehold);
                Lot  oldHouseLot = LotManager.GetLot(oldHousehold.LotId);
                Lot newHouseLot = LotManager.GetLot(mNewHousehold.HomeLotId);

                // If either lot lookup fails, nothing moves and no event is sent.
                if ((newHouseLot != null) && (oldHouseLot != null))
                {
                    oldHouseLot.MoveOut(oldHousehold);
                    newHouseLot.MoveIn(oldHousehold);
                    foreach (SimDescription ourMember in oldHousehold.AllSimDescriptions)
                    {
                        MidlifeCrisisManager.OnMoved(ourMember);
                        ourMember.SendSimHome();
                    }
                    // Send an event that they moved
                    EventTracker.SendEvent(new HouseholdUpdateEvent( EventTypeId.kFamilyMovedInToNewHouse, oldHousehold));
                }
            }
        }

        // TEST FUNCTIONS
        static bool IsInLittleHouse(Household household)
        {
            // Dormitory and apartment homes are excluded. For example, 2 beds for 4 members
            // qualifies, while 4 beds for 4 members does not.
            if ((household.LotHome != null) && !household.LotHome.IsDormitoryLot
                && !household.LotHome.IsApartmentLot)
            {
                Lot.LotMetrics lotMetrics;
                lotMetrics = new Lot.LotMetrics();

                household.LotHome.GetLotMetrics(ref lotMetrics);
                return (lotMetrics.BedCount < household.SimDescriptions.Count);
            }

            return false;
        }

        // DATA
        HouseholdCreationSpec mNewHousehold;
        /// <summary>
        /// Zero means no move was planned. Otherwise it holds the id of the household being moved.
        /// </summary>
        ulong mCurHousehold;

        //---------------TOSTRING-------------------//

        /// <summary>
        /// Returns a string representing the major assets of this class
        /// </summary>
        /// <returns>String representation</returns>
        public override string ToString()
        {
            // Each part falls back to "???". The name comes from the spec first, then from the
            // live household. A typical result is "<base>: <name> into <lot>".
            string newHousehold = "???";
            string newLot = "???";

            if (mNewHousehold != null && mNewHousehold.HouseholdName != null)
            {
                newHousehold = mNewHousehold.HouseholdName;
            }
            else if (mCurHousehold != 0)
            {
                Household household = Household.Find(mCurHousehold);
                if (household != null)
                {
                    newHousehold = household.Name;
                }
            }

            Lot lot = (mNewHousehold == null) ? null : LotManager.GetLot(mNewHousehold.HomeLotId);
            if (lot != null)
            {
                newLot = lot.ToString();
            }

            return base.ToString() + ": " + newHousehold + " into " + newLot;
        }
    }

    /// <summary>
    /// Story Progression action to have a household move from a big house to a little home.
    /// </summary>
    class MoveToSmallerHouse : StoryAction
    {
        /// <summary>
        /// Reports the action key and builds the action. Whether a move exists is decided in the
        /// constructor.
        /// </summary>
        protected class Factory : StoryActionFactory
        {
            public override string[] GetActionKeys()
            {
                return new string[] { "Move to Smaller House" };
            }

            public override StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning)
            {
                return new MoveToSmallerHouse(tuning, actionParams);
            }
        }

        /// <summary>
        /// Holds the member count, current bed count and bot-bed requirement used to filter
        /// candidate lots.
        /// </summary>
        protected class LotHelper
        {
            public LotHelper(int numMembers, int curBeds, bool requireBotBed)
            {
                mNumMembers = numMembers;
                mCurBeds = curBeds;
                mRequireBotBed = requireBotBed;
            }

            /// <summary>
            /// Accepts an unoccupied, non-community lot that can support the member count and has
            /// strictly fewer beds than now. For example, with 5 beds and 3 members, a 4-bed lot
            /// that fits 3 passes, while a 5-bed lot fails.
            /// </summary>
            public bool SupportsHousehold(Lot lot)
            {
                Lot.LotMetrics lotMetrics;
                lotMetrics = new Lot.LotMetrics();

                lot.GetLotMetrics(ref lotMetrics);
                if ((lot.Household == null) && !lot.IsCommunityLot && lot.CanSupportPopulation(mNumMembers) &&
                        (lotMetrics.BedCount < mCurBeds))
                {
                    if (!mRequireBotBed || lotMetrics.HasBotBed)
                    {
                        return true;
                    }
                }

                return false;
            }

            int mNumMembers;
            int mCurBeds;
            public bool mRequireBotBed;
        };

        protected override bool IsMajorAction
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Mirrors MoveToLargerHouse, but selects households with more beds than members and
        /// searches with this class's stricter predicate.
        /// </summary>
        protected MoveToSmallerHouse(ActionTuning tuning, StoryProgressionService.StoryActionCreationParams actionParams)
            : base(tuning)
        {
            Household household = SelectRandomHousehold(IsInBigHouse, actionParams);
            if (household != null)
            {
                Lot.LotMetrics lotMetrics;
                lotMetrics = new Lot.LotMetrics();

                // LotHome is non-null because IsInBigHouse returns false otherwise.
                household.LotHome.GetLotMetrics(ref lotMetrics);

                bool hasBotBed = household.HasServoBot();
                LotHelper lotHelper = new LotHelper(household.SimDescriptions.Count, lotMetrics.BedCount, hasBotBed);
                Lot lot = LotManager.SelectRandomLotForNPCMoveIn(lotHelper.SupportsHousehold);
                // Retry without the requirements of a bot bed should there not be a lot with a bot bed available.
                if ((hasBotBed) && (lot == null))
                {
                    // Drops the bot-bed requirement for the second search only when the first
                    // found nothing.
                    lotHelper.mRequireBotBed = false;
                    lot = LotManager.SelectRandomLotForNPCMoveIn(lotHelper.SupportsHousehold);
                }
                if (lot != null)
                {
                    mNewHousehold = HouseholdCreationSpec.MakeFromHousehold(household);
                    mNewHousehold.HomeLotId = lot.LotId;
                    mCurHousehold = household.HouseholdId;
                }
            }
        }

        /// <summary>
        /// Always 1, since SupportsHousehold already demands that the lot can support the family.
        /// </summary>
        public override float Multiplier()
        {
          float multiplier = 1f;
          return multiplier;
        }

        /// <summary>
        /// Same checks as the larger-house action: a planned spec, an empty target lot that still
        /// exists, and a findable original household.
        /// </summary>
        public override bool IsValid()
        {
            if (mNewHousehold == null)
            {
                return false;
            }

            Lot newHouseLot = LotManager.GetLot(mNewHousehold.HomeLotId);
            if (newHouseLot == null || newHouseLot.Household != null)
            {
                return false;
            }

            if (mCurHousehold != 0)
            {
                Household oldHousehold = Household.Find(mCurHousehold);
                if (oldHousehold != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Passes the live household and the planned spec to every demographic.
        /// </summary>
        public override void UpdateDemographics(IEnumerable<Demographics.Demographic> demographics)
        {
            if (mNewHousehold != null)
            {
                Household curHousehold = Household.Find(mCurHousehold);

                {
                    foreach (Demographics.Demographic ourDemographic in demographics)
                    {
                        ourDemographic.Modify(curHousehold, mNewHousehold);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the household out, then in, then notifies each member and sends them home, and
        /// finally raises the family-moved event.
        /// </summary>
        public override void Execute()
        {
            if (mCurHousehold != 0)
            {
                Household oldHousehold = Household.Find(mCurHousehold);
                Lot oldHouseLot = LotManager.GetLot(oldHousehold.LotId);
                Lot newHouseLot = LotManager.GetLot(mNewHousehold.HomeLotId);

                if ((newHouseLot != null) && (oldHouseLot != null))
                {
                    oldHouseLot.MoveOut(oldHousehold);
                    newHouseLot.MoveIn(oldHousehold);
                    foreach (CAS.SimDescription ourMember in oldHousehold.AllSimDescriptions)
                    {
                        MidlifeCrisisManager.OnMoved(ourMember);
                        ourMember.SendSimHome();
                    }
                    // Send an event that they moved
                    EventTracker.SendEvent(new HouseholdUpdateEvent( EventTypeId.kFamilyMovedInToNewHouse, oldHousehold));
                }
            }
        }

        // TEST FUNCTIONS

        static bool IsInBigHouse(Household household)
        {
            // For example, 4 beds for 2 members qualifies. Because both this test and
            // IsInLittleHouse use strict comparisons, a home with exactly one bed per member
            // qualifies for neither action.
            if ((household.LotHome != null) && !household.LotHome.IsDormitoryLot &&
                !household.LotHome.IsApartmentLot)
            {
                Lot.LotMetrics lotMetrics;
                lotMetrics = new Lot.LotMetrics();

                household.LotHome.GetLotMetrics( ref lotMetrics );
                return (lotMetrics.BedCount > household.SimDescriptions.Count);
            }

            return false;
        }

        // DATA
        HouseholdCreationSpec mNewHousehold;
        /// <summary>
        /// Zero means no move was planned.
        /// </summary>
        ulong mCurHousehold;

        //---------------TOSTRING-------------------//

        /// <summary>
        /// Returns a string representing the major assets of this class
        /// </summary>
        /// <returns>String representation</returns>
        public override string ToString()
        {
            // Builds the same "name into lot" text as the larger-house action, with "???" for any
            // part that cannot be found.
            string newHousehold = "???";
            string newLot = "???";

            if (mNewHousehold != null && mNewHousehold.HouseholdName != null)
            {
                newHousehold = mNewHousehold.HouseholdName;
            }
            else if (mCurHousehold != 0)
            {
                Household household = Household.Find(mCurHousehold);
                if (household != null)
                {
                    newHousehold = household.Name;
                }
            }

            Lot lot = (mNewHousehold == null) ? null : LotManager.GetLot(mNewHousehold.HomeLotId);
            if (lot != null)
            {
                newLot = lot.ToString();
            }

            return base.ToString() + ": " + newHousehold + " into " + newLot;
        }
    }
}
