/*
 * Serves as the base for child-sized bicycles: only children pass the age check, and children get
 * their own light effects. A placeholder interaction is added to the object and to inventories,
 * and it can never be chosen. For a Sim of the wrong age, its test attaches a greyed-out tooltip
 * so the menu can show why riding is refused.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Vehicles;
public abstract class BaseChildBicycle : Bicycle
{
    /// <summary>
    /// Run is never reached in practice because the definition's Test returns false in every case.
    /// </summary>
    private sealed class RideWrongAge : Interaction<Sim, BaseChildBicycle>
    {
        private sealed class Definition : InteractionDefinition<Sim, BaseChildBicycle, RideWrongAge>
        {
            /// <summary>
            /// Held on the shared singleton definition, so the tooltip names whichever Sim was
            /// tested most recently.
            /// </summary>
            private Sim mSim;

            /// <summary>
            /// Returns false in both branches. A Sim of valid age gets no tooltip, while a Sim of
            /// the wrong age is stored and gets the too-old tooltip callback.
            /// </summary>
            protected override bool Test(Sim a, BaseChildBicycle target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (target.ValidAgeToUse(a.SimDescription, false))
                {
                    return false;
                }

                mSim = a;
                greyedOutTooltipCallback = GetTooOldLocalizedText;
                return false;
            }

            /// <summary>
            /// Falls back to the generic too-old text when no Sim has been stored yet.
            /// </summary>
            private string GetTooOldLocalizedText()
            {
                if (mSim != null)
                {
                    return Bicycle.LocalizeString("GreyedOutTooltipSimTooOld", mSim);
                }

                return Bicycle.LocalizeString("GreyedOutTooltipSimTooOldGeneric");
            }
        }

        public static readonly InteractionDefinition Singleton = new Definition();

        protected override bool Run()
        {
            return true;
        }
    }

    /// <summary>
    /// Calls the base startup before adding the wrong-age interaction to the object and to
    /// inventories.
    /// </summary>
    public override void OnStartup()
    {
        base.OnStartup();
        AddInteraction(RideWrongAge.Singleton);
        AddInventoryInteraction(RideWrongAge.Singleton);
    }

    /// <summary>
    /// Ignores bIgnoreCanDrive; only child Sims pass, so a teen or adult fails and sees the
    /// wrong-age tooltip.
    /// </summary>
    protected override bool ValidAgeToUse(SimDescription desc, bool bIgnoreCanDrive)
    {
        return desc.Child;
    }

    protected override string GetHeadlightVfxName()
    {
        return "bicycleHeadLightChild";
    }

    protected override string GetTaillightVfxName()
    {
        return "bicycleTailLightChild";
    }
}
