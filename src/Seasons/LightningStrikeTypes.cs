namespace Sims3.Gameplay.Seasons
{
    // What a lightning strike hits; the values index the strike type weights [Sim, Object, Terrain].
    public enum LightningStrikeTypes
    {
        Sim = 0,
        Structure = 1,
        Terrain = 2
    }
}
