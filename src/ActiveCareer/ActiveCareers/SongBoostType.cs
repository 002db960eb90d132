namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
    // The crowd-pleasing moves a singer can add to a song on stage, passed to the song's
    // animation as "actionType".
    public enum SongBoostType
    {
        None,
        KissesToTheCrowd,
        MakeAPoseForPerformance,
        TheFlourish
    }
}
