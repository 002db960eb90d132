namespace Sims3.Gameplay.ActorSystems
{
    // Every kind of supernatural a Sim can be, as flags, for dreams, challenges and life events
    // that name an occult (OccultTypes, the HUD's list, lacks some of them). SimBot stands for
    // the created Sims (Frankenstein's), Robot for the built robots; ImaginaryFriendDoll is the
    // doll form of an imaginary friend, Ghost a dead Sim and Child a Sim born to an occult
    // parent. OccultManager converts between these and OccultTypes.
    [System.Flags]
    public enum OccultTypesAll : uint
    {
        None = 0x0,
        Vampire = 0x1,
        Mummy = 0x2,
        SimBot = 0x4,
        ImaginaryFriend = 0x8,
        ImaginaryFriendDoll = 0x10,
        Unicorn = 0x20,
        Genie = 0x40,
        Werewolf = 0x80,
        Witch = 0x100,
        Fairy = 0x200,
        PlantSim = 0x400,
        Mermaid = 0x800,
        Robot = 0x1000,
        TimeTraveler = 0x2000,
        Ghost = 0x4000,
        Child = 0x8000,
        All = Vampire | Mummy | SimBot | ImaginaryFriend | ImaginaryFriendDoll | Unicorn | Genie | Werewolf | Witch | Fairy
              | PlantSim | Mermaid | Robot | TimeTraveler | Ghost | Child
    }
}
