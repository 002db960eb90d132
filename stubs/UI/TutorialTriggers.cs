// Stand-in for the engine UI's triggers of the in-game lessons.
namespace Sims3.UI
{
    public enum TutorialTriggers
    {
        WorldEditor,
        Vehicles,
        Traits,
        Terrain,
        SkillTracker,
        SimPort,
        Sharing,
        Roofs,
        MyWall,
        MultistoryColumns,
        Motives,
        LifetimeHappiness,
        Inventory,
        InGameEditCurrentSim,
        InGameCreateAStyle,
        InGameColorTattoo,
        FindingYourSim,
        FBD,
        DynamicChallenges,
        CustomContentManager,
        CreateABot
    }
}
