/*
 * Gives each skill a fixed ulong id, set explicitly rather than by position and grouped into
 * batches with gaps between them; None and InvalidSkill both hold 0.
 */
namespace Sims3.Gameplay.Skills
{
    public enum SkillNames : ulong
    {
        /// <summary>
        /// 0 is the default, so an unset SkillNames field equals both None and InvalidSkill.
        /// </summary>
        None = 0,

        // first batch 1 - 23
        Athletic = 2,
        /// <summary>
        /// Values 1, 4 and 14 have no name, so casting every int from 0 to 23 to SkillNames
        /// produces some undefined values.
        /// </summary>
        Charisma = 3,
        Cooking = 5,
        Dancing = 6,
        Diving = 7,
        Fishing = 8,
        Gardening = 9,
        Guitar = 10,
        Handiness = 11,
        Logic = 12,
        Painting = 13,
        PottyTrain = 15,
        LearnToTalk = 16,
        LearnToWalk = 17,
        Chess = 18,
        Hacking = 19,
        /// <summary>
        /// Mooch (22) is declared before VideoGame (20) and Writing (21); declaration order has no
        /// effect because each value is explicit.
        /// </summary>
        Mooch = 22,
        VideoGame = 20,
        Writing = 21,
        Xylophone = 23,

        // second batch 24 - 42
        Homework = 24,
        PegBox = 25,
        AirGuitar = 26,
        Blocks = 27,
        ChildCooking = 28,
        Collecting = 29,
        Photography = 30,
        Foosball = 31,
        MartialArts = 32,
        SnakeCharming = 33,
        Nectar = 34,
        Tattooing = 35,
        Trampoline = 36,
        Sculpting = 37,
        Styling = 38,
        Inventing = 39,
        Consignment = 40,
        Gnubb = 41,

        // Third batch 48 - 57
        Piano = 48,
        ClubDancing = 49,
        Shuffleboard = 50,
        Bartending = 51,
        RockBand = 52,
        BassGuitar = 53,
        Drums = 54,
        Darts = 55,
        Bubbles = 56,
        ArcadeMachine = 57,

        // fourth batch 64 - 73
        ChildGardening = 64,
        ChildAthletic = 65,
        ChildGuitar = 66,
        ChildPiano = 67,
        ChildBassGuitar = 68,
        ChildDrums = 69,
        Sandbox = 70,
        LearnToDrive = 71,
        Ballet = 72,
        Scouting = 73,

        // fifth batch 80 - 89
        Hopscotch = 80,
        Riding = 81,
        Jumping = 82,
        Racing = 83,
        WildlifeFriend = 84,
        Trick = 85,
        CatHunting = 86,
        DogHunting = 87,
        Golfing = 88,
        Gambling = 89,

        // sixth batch 96 - 105
        PerformanceArtist = 96,
        Magic = 97,
        Entertainer = 98,
        Pool = 99,
        Karaoke = 100,
        DJTurntable = 101,
        Dominoes = 102,
        Spellcraft = 103,
        Lycanthropy = 104,
        BroomRiding = 105,

        // seventh batch 112 - 119
        Spellcasting = 112,
        FairyMagic = 113,
        Skating = 114,
        Snowboarding = 115,
        Horseshoes = 116,
        BallFighting = 117,
        PingPong = 118,
        Bowling = 119,

        // eighth batch 120 - 127
        StreetArt = 120,
        /// <summary>
        /// Science (121) is the last id of its batch; no member takes 122 to 127.
        /// </summary>
        Science = 121,

        // ninth batch 128 - 135
        InfluenceNerd = 128,
        InfluenceRebel = 129,
        InfluenceSocialite = 130,
        SocialNetworking = 131,
        BotBuilding = 132,
        Future = 133,
        LaserHarp = 134,
        BugEating = 135,

        // tenth batch 144 - 151
        ScubaDiving = 144,
        Firewalking = 145,
        Waterskiing = 146,
        Windsurfing = 147,
        /// <summary>
        /// InvalidSkill is an alias, not a new id: it equals None (0) and cannot be told apart from
        /// it at run time.
        /// </summary>
        InvalidSkill = None
   }
}
