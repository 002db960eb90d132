/*
 * Awards the Trendsetter time statue to the Sim who planned a clothing pedestal once buyers from
 * outside the active household have bought from that Sim's pedestals enough times.
 * AddEventListeners registers OnBoughtOutfit, which counts purchases per planner in
 * mPurchaseCounts. It calls MakeSimBreakTheRecord when a count reaches kNumberPurchasesRequired,
 * and GetStatueRequirements shows that number.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.UI.Dialogs;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.TimeTravel
{
    public class TrendsetterRecordData : TimeStatueRecordData
    {
        [Tunable]
        public static string kTimeStatueIconPngName = "Time_Almanac_Statue05";

        [Tunable]
        public static string kTimeStatueImagePngName = "Time_Almanac_Statue05";

        [Tunable]
        public static int kNumberPurchasesRequired = 5;

        public TrendsetterRecordData()
        {
            mType = TimeStatueType.Trendsetter;
            mStatueIcon = ResourceKey.CreatePNGKey(kTimeStatueIconPngName, ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame));
            mStatueImage = ResourceKey.CreatePNGKey(kTimeStatueImagePngName, ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame));
            mPurchaseCounts = new Dictionary<ulong, int>();
        }

        public override void AddEventListeners()
        {
            mBoughtOutfitListener = EventTracker.AddListener(EventTypeId.kBoughtOutfitFromPedestal, OnBoughtOutfit);
        }

        public override void RemoveEventListeners()
        {
            EventTracker.RemoveListener(mBoughtOutfitListener);
            mBoughtOutfitListener = null;
        }

        /// <summary>
        /// The event's actor is the buyer and its target is the pedestal. A purchase is not counted
        /// if it happens in the future world, the buyer is in the active household, or the pedestal
        /// has no planner.
        /// </summary>
        public ListenerAction OnBoughtOutfit(Event e)
        {
            Sim seller = e.Actor as Sim;
            IClothingPedestal pedestal = e.TargetObject as IClothingPedestal;
            if (!(GameUtils.IsFutureWorld() || seller == null || seller.IsInActiveHousehold || pedestal == null))
            {
                ulong plannerId = pedestal.GetPlannerSimId();
                if (plannerId != 0uL)
                {
                    // Every purchase, including the first, is tested against the threshold. With
                    // the default of 5, the fifth purchase takes the count from 4 to 5 and awards
                    // the statue.
                    int count = 0;
                    bool isValueInDictionary = mPurchaseCounts.TryGetValue(plannerId, out count);
                    if (isValueInDictionary)
                    {
                        count++;
                        mPurchaseCounts[plannerId] = count;
                    }
                    else
                    {
                        count = 1;
                        mPurchaseCounts.Add(plannerId, count);
                    }
                    if (count >= kNumberPurchasesRequired)
                    {
                        SimDescription planner = SimDescription.Find(plannerId);
                        // The award goes to the planner's instantiated Sim. A planner who is not
                        // instantiated, is a teen or younger, or already holds the record gets
                        // nothing this time, but the count keeps growing, so any later purchase
                        // tries again.
                        if (!(planner == null || planner.SimDescriptionId == mRecordHolderId || planner.CreatedSim == null || planner.TeenOrBelow))
                        {
                            MakeSimBreakTheRecord(planner.CreatedSim);
                        }
                    }
                }
            }
            return ListenerAction.Keep;
        }

        public override string GetStatueRequirements()
        {
            return Localization.LocalizeString(kStringKeyPrefix + mType.ToString() + "Reqs", new Object[]
            {
                kNumberPurchasesRequired
            });
        }

        private EventListener mBoughtOutfitListener;

        /// <summary>
        /// Purchase counts keyed by the planner's SimDescriptionId.
        /// </summary>
        private Dictionary<ulong, int> mPurchaseCounts;
    }
}
