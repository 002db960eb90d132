/*
 * Defines the taxi form of the adult hover scooter on top of the adult taxi bicycle, with the same
 * world-state-driven hover tuning, sound, posture, light effects and parking text as the owned
 * scooter. Unlike the owned scooter, it leaves the NPC world rule to the base class and switches
 * off the environment buff flag.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.TimeTravel;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.Objects.Vehicles;
public class AdultHoverScooterTaxi : AdultTaxiBicycle
{
    /// <summary>
    /// Static tuning, shared by every adult taxi hover scooter and kept apart from the owned
    /// scooter's tuning.
    /// </summary>
    [Tunable]
    private static CarTunables kCarTuning = new CarTunables();

    [Tunable]
    private static HoverEffectTunables kHoverTuning = new HoverEffectTunables();

    [Tunable]
    private static HoverEffectTunables kDystopiaHoverTuning = new HoverEffectTunables();

    [Tunable]
    private static HoverEffectTunables kRainbowHoverTuning = new HoverEffectTunables();

    public override CarTunables CarTuning => kCarTuning;

    /// <summary>
    /// Checks the dystopian state first, then the rainbow state. With no service instance or any
    /// other state, the default hover tuning is returned.
    /// </summary>
    protected override HoverEffectTunables HoverEffectTuning
    {
        get
        {
            CauseEffectService instance = CauseEffectService.GetInstance();
            if (instance != null)
            {
                CauseEffectWorldState currentCauseEffectWorldState = instance.GetCurrentCauseEffectWorldState();
                if (currentCauseEffectWorldState == CauseEffectWorldState.DystopianWorldState)
                {
                    return kDystopiaHoverTuning;
                }

                if (currentCauseEffectWorldState == CauseEffectWorldState.RainbowWorldState)
                {
                    return kRainbowHoverTuning;
                }
            }

            return kHoverTuning;
        }
    }

    protected override string GetRouteSoundSpecString()
    {
        return "veh_start_loop_fut_scooter";
    }

    protected override string GetVehiclePostureNameKey()
    {
        return "Gameplay/Actors/Postures:SittingOnScooter";
    }

    protected override string GetLocalizedNoPlaceToParkTnsText()
    {
        return Localization.LocalizeString("Gameplay/Objects/Vehicles/Scooter:NoBikeRacksTns");
    }

    protected override string GetHeadlightVfxName()
    {
        return "ep1ScooterHeadLight";
    }

    protected override string GetTaillightVfxName()
    {
        return "ep1ScooterTailLight";
    }

    /// <summary>
    /// Reports false, so rides on this taxi scooter do not count for the environment buff.
    /// </summary>
    public override bool AddSavingTheEnvironmentBuff => false;

    /// <summary>
    /// Fixed at true for every adult taxi hover scooter.
    /// </summary>
    public override bool PackForMovingOverride()
    {
        return true;
    }
}
