namespace Sims3.Gameplay.Objects.Entertainment
{
    // The servo bot arena's kinds of competition, as a competition interaction reports them.
    public static class ServoBotArenaDefinition
    {
        public enum BotCompetition
        {
            Battle,
            Build,
            Talent
        }
    }
}
