/*
 * Runs a move-in scenario in which the household takes a lot with broken objects in exchange for a
 * refund of kRefundValue. Once the scenario is accepted, PopulateLot breaks repairable objects
 * chosen at random. Begin then sets an alarm that calls the repairman, and GetSituation gives the
 * arriving sim a FloodingSituation tied to this scenario. PlaceReward adds the tunable reward
 * object if one is named.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;

namespace Sims3.Gameplay.Scenarios
{
    [Persistable]
    public class Flooding : Scenario
    {
        private const string sLocalizationKey = "Gameplay/Scenarios/Flooding";

        [Tunable, TunableComment("Broken objects on the lot when the scenario is accepted")]
        public static int kNumberOfBrokenObjects = 3;
        [Tunable, TunableComment("Money given back to the household for taking the scenario")]
        public static int kRefundValue = 1000;
        [Tunable, TunableComment("Instance name of the object given as reward; empty for none")]
        public static string kRewardObjectName = "";

        private static string LocalizeString(string name, params object[] parameters)
        {
            // Keys are built from the scenario's localization path, a colon and the entry name, so
            // "Offer" becomes Gameplay/Scenarios/Flooding:Offer.
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        protected Flooding()
        {
        }

        public Flooding(Lot lot)
            : base(lot)
        {
        }

        protected override int RefundValue
        {
            get { return kRefundValue; }
        }

        protected override string[] GetOfferText()
        {
            return new string[] { LocalizeString("Offer", RefundValue), LocalizeString("Decline"), LocalizeString("Accept") };
        }

        protected override void PopulateLot()
        {
            List<GameObject> repairables = new List<GameObject>();
            foreach (GameObject obj in mLot.GetObjects<GameObject>())
            {
                // Only objects that can be repaired and are not already broken become candidates,
                // so no object is broken twice.
                if (obj.Repairable != null && !obj.Repairable.Broken)
                {
                    repairables.Add(obj);
                }
            }
            // Each pick is removed from the list, so every broken object is a different one, and
            // the loop stops early when candidates run out. Example: with 3 to break and 2
            // candidates, both are broken and the loop ends.
            for (int i = 0; i < kNumberOfBrokenObjects && repairables.Count > 0; i++)
            {
                GameObject obj = RandomUtil.GetRandomObjectFromList(repairables);
                repairables.Remove(obj);
                obj.Repairable.BreakObject();
            }
        }

        public override void PlaceReward()
        {
            // A null or empty name skips the reward.
            if (!string.IsNullOrEmpty(kRewardObjectName))
            {
                GlobalFunctions.CreateObjectOnLot(kRewardObjectName, ProductVersion.BaseGame, null, mLot, new RandomObjectPlacementParams(true, false), true);
            }
        }

        protected override void Begin()
        {
            AlarmManager.Global.AddAlarm(kMinutesToDelayScenarioService, TimeUnit.Minutes, RequestService, "Flooding scenario service", AlarmType.AlwaysPersisted, null);
        }

        private void RequestService()
        {
            // The alarm may fire after the lot's scenario has been cleared or replaced. The
            // request is made only while this scenario is still the lot's move-in scenario and a
            // repairman exists.
            if (Repairman.Instance != null && mLot.MoveInScenario == this)
            {
                Repairman.Instance.MakeServiceRequest(mLot, true, ObjectGuid.InvalidObjectGuid);
            }
        }

        protected override ServiceSituation GetSituation(Service service, Sim sim)
        {
            return new FloodingSituation(service, mLot, sim, this);
        }
    }
}
