namespace Sims3.Gameplay.ActorSystems
{
    // The tints a Sim's skin can take from the sun, the cold or a spray tan. SimTemperature keeps
    // one tuning array for each. The buffs name some of them differently; those names are aliases
    // of the same values.
    public enum eSkinDiscolorations
    {
        None = 0,
        Suntan = 1,
        Sunburn = 2,
        Frostbitten = 3,
        SprayTanBad = 4,
        SprayTanUneven = 5,
        SprayTanPurple = 6,
        SprayTanYellow = 7,
        SprayTanGreen = 8,

        Suntanned = Suntan,
        Sunburnt = Sunburn,
        BadSprayTan = SprayTanBad,
        BadSprayTanUneven1 = SprayTanUneven,
        BadSprayTanDiscolored1 = SprayTanPurple,
        BadSprayTanDiscolored2 = SprayTanYellow,
        BadSprayTanDiscolored3 = SprayTanGreen,
    }
}
