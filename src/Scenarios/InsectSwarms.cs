/*
 * Runs a move-in scenario in which the household takes a lot infested with cockroaches in exchange
 * for a refund of kRefundValue. Accepting spawns kNumberOfRoaches roach objects at random spots on
 * the lot. No service sim takes part: Begin clears the lot's move-in scenario at once, and
 * GetSituation returns null.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Insect;

namespace Sims3.Gameplay.Scenarios
{
    [Persistable]
    public class InsectSwarms : Scenario
    {
        private const string sLocalizationKey = "Gameplay/Scenarios/InsectSwarms";

        [Tunable, TunableComment("Roaches put on the lot when the scenario is accepted")]
        public static int kNumberOfRoaches = 8;
        [Tunable, TunableComment("Money given back to the household for taking the scenario")]
        public static int kRefundValue = 1000;
        [Tunable, TunableComment("Instance name of the object given as reward; empty for none")]
        public static string kRewardObjectName = "";

        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        protected InsectSwarms()
        {
        }

        public InsectSwarms(Lot lot)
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
            // Each roach is created out of the world as a ScenarioRoach with cockroach insect
            // parameters. It is then moved to a random lot position and turned to face the lot's
            // forward direction before it is added, so it appears already in place.
            for (int i = 0; i < kNumberOfRoaches; i++)
            {
                IGameObject roach = GlobalFunctions.CreateObject("InsectJig", Vector3.OutOfWorld, 0, Vector3.UnitZ, "Sims3.Gameplay.Scenarios.ScenarioRoach", new InsectInitParameters(InsectType.BeetleCockroach));
                if (roach == null)
                {
                    // A failed creation is skipped without a retry, so fewer roaches than
                    // kNumberOfRoaches may appear.
                    continue;
                }
                roach.SetPosition(mLot.GetRandomPosition(true, true));
                roach.SetForward(mLot.ForwardVector);
                roach.AddToWorld();
            }
        }

        public override void PlaceReward()
        {
            if (!string.IsNullOrEmpty(kRewardObjectName))
            {
                GlobalFunctions.CreateObjectOnLot(kRewardObjectName, ProductVersion.BaseGame, null, mLot, new RandomObjectPlacementParams(true, false), true);
            }
        }

        protected override void Begin()
        {
            // Clearing the link ends the scenario as soon as it begins, and no alarm or service
            // request follows.
            mLot.MoveInScenario = null;
        }

        protected override ServiceSituation GetSituation(Service service, Sim sim)
        {
            return null;
        }
    }
}
