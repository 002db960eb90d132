// Stand-in for the engine UI's occult type flags shown on the HUD.
namespace Sims3.UI.Hud
{
    [System.Flags]
    public enum OccultTypes : uint
    {
        None = 0,
        Genie = 0x1,
        Fairy = 0x2,
        Vampire = 0x4,
        Werewolf = 0x8,
        Unicorn = 0x10,
        Mermaid = 0x20,
        Witch = 0x40,
        Robot = 0x80,
        PlantSim = 0x100,
        TimeTraveler = 0x200,
        Mummy = 0x400,
        ImaginaryFriend = 0x800,
        Frankenstein = 0x1000,
        Ghost = 0x2000,
        Lycanthrope = 0x4000,
        WereWolf = 0x8000,
        PlantSim2 = 0x10000,
        HauntsBuyers = 0x20000,
        Werecreature = 0x40000,
        SimBot = 0x80000,
        SimAlien = 0x100000,
        IsDead = 0x200000,
        FrankenStein = 0x400000,
        FairyWithWings = 0x800000,
        EvilPlantSim = 0x1000000,
        All = 0x1FFFFFF
    }
}
