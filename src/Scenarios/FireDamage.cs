/*
 * Move-in scenario whose offer names a refund for a fire-damaged lot. PopulateLot scatters ash
 * piles at random spots on the lot. Begin sets a persisted alarm that asks the Firefighter service
 * to come after kMinutesToDelayScenarioService minutes, and GetSituation gives the arriving
 * service sim a FireDamageSituation tied to this scenario.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Scenarios
{
    [Persistable]
    public class FireDamage : Scenario
    {
        private const string sLocalizationKey = "Gameplay/Scenarios/FireDamage";

        [Tunable, TunableComment("Hours the firefighter helps before leaving")]
        public static float kTimeToHelp = 4f;
        [Tunable, TunableComment("Ash piles the firefighter must clean before it is done")]
        public static int kAshPilesToClean = 3;
        [Tunable, TunableComment("Ash piles put on the lot when the scenario is accepted")]
        public static int kNumberOfAshPiles = 6;
        [Tunable, TunableComment("Money given back to the household for taking the scenario")]
        public static int kRefundValue = 1000;
        [Tunable, TunableComment("Instance name of the object given as reward; empty for none")]
        public static string kRewardObjectName = "";

        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        protected FireDamage()
        {
        }

        public FireDamage(Lot lot)
            : base(lot)
        {
        }

        protected override int RefundValue
        {
            get { return kRefundValue; }
        }

        protected override string[] GetOfferText()
        {
            // The texts come in the order offer, decline, accept, with the refund amount passed
            // into the offer string.
            return new string[] { LocalizeString("Offer", RefundValue), LocalizeString("Decline"), LocalizeString("Accept") };
        }

        protected override void PopulateLot()
        {
            for (int i = 0; i < kNumberOfAshPiles; i++)
            {
                // Each pass creates one AshPile from the base game at a random lot position. The
                // result is not checked, so a failed placement just leaves fewer piles. A count of
                // zero or less places none.
                GlobalFunctions.CreateObjectOnLot("AshPile", ProductVersion.BaseGame, null, mLot, new RandomObjectPlacementParams(true, true), true);
            }
        }

        public override void PlaceReward()
        {
            // A null or empty name gives no reward object.
            if (!string.IsNullOrEmpty(kRewardObjectName))
            {
                GlobalFunctions.CreateObjectOnLot(kRewardObjectName, ProductVersion.BaseGame, null, mLot, new RandomObjectPlacementParams(true, false), true);
            }
        }

        protected override void Begin()
        {
            AlarmManager.Global.AddAlarm(kMinutesToDelayScenarioService, TimeUnit.Minutes, RequestService, "FireDamage scenario service", AlarmType.AlwaysPersisted, null);
        }

        private void RequestService()
        {
            // The alarm persists and may fire after the lot's scenario has changed. The request
            // goes out only while this scenario is still the lot's move-in scenario and a
            // Firefighter instance exists.
            if (Firefighter.Instance != null && mLot.MoveInScenario == this)
            {
                Firefighter.Instance.MakeServiceRequest(mLot, true, ObjectGuid.InvalidObjectGuid);
            }
        }

        protected override ServiceSituation GetSituation(Service service, Sim sim)
        {
            return new FireDamageSituation(service, mLot, sim, this);
        }
    }
}
