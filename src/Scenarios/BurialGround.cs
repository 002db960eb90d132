/*
 * Move-in scenario whose offer names a refund for a lot with graves on it. PopulateLot places
 * graves that spawn ghosts at random spots on the lot. Begin sets a persisted alarm that asks the
 * Repoman service to visit after kMinutesToDelayScenarioService minutes, and GetSituation gives
 * the visiting service sim a BurialGroundSituation tied to this scenario.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;

namespace Sims3.Gameplay.Scenarios
{
    [Persistable]
    public class BurialGround : Scenario
    {
        private const string sLocalizationKey = "Gameplay/Scenarios/BurialGround";

        [Tunable, TunableComment("Graves with restless ghosts put on the lot when the scenario is accepted")]
        public static int kNumberOfGraves = 3;
        [Tunable, TunableComment("Money given back to the household for taking the scenario")]
        public static int kRefundValue = 1000;
        [Tunable, TunableComment("Instance name of the object given as reward; empty for none")]
        public static string kRewardObjectName = "";

        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        protected BurialGround()
        {
        }

        public BurialGround(Lot lot)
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
            for (int i = 0; i < kNumberOfGraves; i++)
            {
                // A grave that fails to be created is skipped, so fewer graves than
                // kNumberOfGraves may appear. A count of zero or less places none.
                Urnstone grave = Urnstone.CreateGrave(SimDescription.DeathType.OldAge);
                if (grave == null)
                {
                    continue;
                }
                Vector3 position = mLot.GetRandomPosition(true, true);
                // The grave is positioned before AddToWorld, and its ghost is spawned only after
                // it is in the world.
                grave.SetPosition(position);
                grave.AddToWorld();
                grave.GhostSpawn(true);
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
            AlarmManager.Global.AddAlarm(kMinutesToDelayScenarioService, TimeUnit.Minutes, RequestService, "BurialGround scenario service", AlarmType.AlwaysPersisted, null);
        }

        private void RequestService()
        {
            // The alarm persists, so it may fire after the lot has taken another scenario. This
            // check, and the one for a missing Repoman instance, keep such an alarm from
            // requesting service.
            if (Repoman.Instance != null && mLot.MoveInScenario == this)
            {
                Repoman.Instance.MakeServiceRequest(mLot, true, ObjectGuid.InvalidObjectGuid);
            }
        }

        protected override ServiceSituation GetSituation(Service service, Sim sim)
        {
            return new BurialGroundSituation(service, mLot, sim, this);
        }
    }
}
