/*
 * Sets up the trash-pile move-in scenario. The refund is kRefundValue, accepting places
 * kNumberOfTrashPiles piles at random spots on the lot, and Begin schedules an alarm that calls
 * the maid. When the maid arrives, GetSituation gives her a RodentsSituation bound to this
 * scenario. PlaceReward adds the tunable reward object if one is named.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Scenarios
{
    // A move-in scenario: the new home comes littered with trash piles that draw rodents; for
    // a refund the household takes it, and a maid comes to help clean up.
    [Persistable]
    public class Rodents : Scenario
    {
        private const string sLocalizationKey = "Gameplay/Scenarios/Rodents";

        [Tunable, TunableComment("Hours the maid helps before leaving")]
        public static float kTimeToHelp = 4f;
        [Tunable, TunableComment("Trash piles the maid must clean before it is done")]
        public static int kTrashPilesToClean = 3;
        [Tunable, TunableComment("Trash piles put on the lot when the scenario is accepted")]
        public static int kNumberOfTrashPiles = 6;
        [Tunable, TunableComment("Money given back to the household for taking the scenario")]
        public static int kRefundValue = 1000;
        [Tunable, TunableComment("Instance name of the object given as reward; empty for none")]
        public static string kRewardObjectName = "";

        private static string LocalizeString(string name, params object[] parameters)
        {
            // Keys are the scenario's localization path, a colon and the entry name.
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        protected Rodents()
        {
        }

        public Rodents(Lot lot)
            : base(lot)
        {
        }

        protected override int RefundValue
        {
            get { return kRefundValue; }
        }

        // Offer, then the first button (declines), then the second (accepts).
        protected override string[] GetOfferText()
        {
            return new string[] { LocalizeString("Offer", RefundValue), LocalizeString("Decline"), LocalizeString("Accept") };
        }

        protected override void PopulateLot()
        {
            // One indoor trash pile is created per iteration, so a count of zero or less places
            // none.
            for (int i = 0; i < kNumberOfTrashPiles; i++)
            {
                GlobalFunctions.CreateObjectOnLot("TrashPileIndoor", ProductVersion.BaseGame, null, mLot, new RandomObjectPlacementParams(true, true), true);
            }
        }

        public override void PlaceReward()
        {
            if (!string.IsNullOrEmpty(kRewardObjectName))
            {
                // Runs only when a reward name is set; a null or empty name gives no reward.
                GlobalFunctions.CreateObjectOnLot(kRewardObjectName, ProductVersion.BaseGame, null, mLot, new RandomObjectPlacementParams(true, false), true);
            }
        }

        protected override void Begin()
        {
            // The maid is not requested here. The request waits kMinutesToDelayScenarioService
            // minutes on a global alarm.
            AlarmManager.Global.AddAlarm(kMinutesToDelayScenarioService, TimeUnit.Minutes, RequestMaid, "Rodents scenario maid", AlarmType.AlwaysPersisted, null);
        }

        private void RequestMaid()
        {
            // The maid is called only if one exists and this scenario is still the lot's move-in
            // scenario when the alarm fires. Otherwise the alarm does nothing.
            if (Maid.Instance != null && mLot.MoveInScenario == this)
            {
                Maid.Instance.MakeServiceRequest(mLot, true, ObjectGuid.InvalidObjectGuid);
            }
        }

        protected override ServiceSituation GetSituation(Service service, Sim sim)
        {
            return new RodentsSituation(service, mLot, sim, this);
        }
    }
}
