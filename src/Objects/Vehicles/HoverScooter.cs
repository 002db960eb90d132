/*
 * Defines a child hover scooter on top of the ownable child bicycle, so it keeps the child-only
 * age rule and the owner and travel interactions. It replaces only the tuning, route sound,
 * posture, light effects, parking text and NPC world rule. Hover tuning is chosen on every read
 * from the current cause-and-effect world state.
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
public class HoverScooter : ChildBicycle
{
    /// <summary>
    /// Static car tuning, shared by every child hover scooter.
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
    /// Dystopian state gives the dystopia tuning and rainbow state the rainbow tuning. A missing
    /// service instance or any other state gives the default tuning.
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

    /// <summary>
    /// NPC use is allowed only in the University world.
    /// </summary>
    public override bool IsPermittedForNPCUseInCurrentWorld()
    {
        return GameUtils.GetCurrentWorld() == WorldName.University;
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
    /// Fixed at true for every child hover scooter.
    /// </summary>
    public override bool PackForMovingOverride()
    {
        return true;
    }
}
