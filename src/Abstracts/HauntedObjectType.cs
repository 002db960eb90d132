namespace Sims3.Gameplay.Abstracts
{
    // The kind of object a ghost haunts, as the "ObjectType" parameter of the Haunt and
    // GhostHunter state machines: rocking chairs and rocking riders rock, single beds and altars
    // bounce, anything else only shakes. The second set of names are aliases that the haunt
    // interaction on objects uses.
    public enum HauntedObjectType
    {
        RockingChair = 0,
        RockingHorse = 1,
        NotRockingAndBounces = 2,
        NotRockingNotBouncing = 3,

        RockingRider = RockingHorse,
        Bed = NotRockingAndBounces,
        Generic = NotRockingNotBouncing,
    }
}
