/*
 * Defines bicycles that only teens and older may ride, plus the ownable adult bike.
 * BaseAdultBicycle narrows Bicycle's age rule and adds a placeholder interaction whose only job is
 * to show up greyed out, with a too-young tooltip, for younger sims. AdultBicycle then adds
 * ownership and travel interactions on top. Each is registered both on the world object and in
 * inventory, so it works wherever the bike sits.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Vehicles
{
    public abstract class BaseAdultBicycle : Bicycle
    {
        public override void OnStartup()
        {
            base.OnStartup();
            AddInteraction(RideWrongAge.Singleton);
            AddInventoryInteraction(RideWrongAge.Singleton);
        }

        /// <summary>
        /// bIgnoreCanDrive is not consulted; age alone decides, so CanBeUsedBy and
        /// CanAddToInventory in Bicycle both reject anyone younger than a teen.
        /// </summary>
        protected override bool ValidAgeToUse(SimDescription desc, bool bIgnoreCanDrive)
        {
            return desc.TeenOrAbove;
        }

        private sealed class RideWrongAge : Interaction<Sim, BaseAdultBicycle>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Run does nothing, because Test never lets the interaction be chosen; it exists only
            /// to surface the greyed-out message.
            /// </summary>
            protected override bool Run()
            {
                return true;
            }

            private sealed class Definition : InteractionDefinition<Sim, BaseAdultBicycle, RideWrongAge>
            {

                protected override bool Test(Sim a, BaseAdultBicycle target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Teens and older get false with no tooltip, which hides the entry; younger
                    // sims get false plus a tooltip, so the entry shows greyed out.
                    if (a.SimDescription.TeenOrAbove)
                    {
                        return false;
                    }
                    // The sim is kept on the definition so the tooltip callback, invoked later,
                    // can name it.
                    mSim = a;
                    greyedOutTooltipCallback = GetTooYoungLocalizedText;
                    return false;
                }

                private string GetTooYoungLocalizedText()
                {
                    // With no remembered sim, the generic wording is used instead.
                    if (mSim != null)
                    {
                        return LocalizeString("GreyedOutTooltipSimTooYoung", new object[]
                        {
                            mSim
                        });
                    }
                    return LocalizeString("GreyedOutTooltipSimTooYoungGeneric", new object[0]);
                }

                private Sim mSim;
            }
        }
    }

    public class AdultBicycle : BaseAdultBicycle, IOwnableVehicle
    {
        /// <summary>
        /// Each vehicle class declares its own tunable set, exposed through CarTuning.
        /// </summary>
        [Tunable]
        private static Vehicle.CarTunables kCarTuning = new Vehicle.CarTunables();

        public override Vehicle.CarTunables CarTuning
        {
            get
            {
                return kCarTuning;
            }
        }

        public Lot PreviousLot()
        {
            return mPreviousLot;
        }

        /// <summary>
        /// base.OnStartup runs first so Bicycle's components and the wrong-age entry exist before
        /// the ownership and travel interactions are added.
        /// </summary>
        public override void OnStartup()
        {
            base.OnStartup();
            AddInteraction(SetOwner.Singleton);
            AddInventoryInteraction(SetOwner.Singleton);
            AddInteraction(CarOwnable.GoHome.Singleton);
            AddInventoryInteraction(CarOwnable.GoHome.Singleton);
            AddInteraction(CarOwnable.GoShopping.Singleton);
            AddInventoryInteraction(CarOwnable.GoShopping.Singleton);
            AddInteraction(CarOwnable.VisitLot.Singleton);
            AddInventoryInteraction(CarOwnable.VisitLot.Singleton);
            AddInteraction(CarOwnable.VisitCommunityLot.Singleton);
            AddInventoryInteraction(CarOwnable.VisitCommunityLot.Singleton);
            AddInteraction(CarOwnable.GoToWorkOrSchoolProxy.Singleton);
            AddInventoryInteraction(CarOwnable.GoToWorkOrSchoolProxy.Singleton);
        }
    }
}
