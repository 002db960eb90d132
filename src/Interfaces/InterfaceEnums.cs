/*
 * Shared enums for push-cancel permission, computer game titles, craft types, dream ids, and holo
 * pet emotions and types.
 */
namespace Sims3.Gameplay.Interfaces
{
    /// <summary>
    /// Implicit values are 0, 1 and 2, so default(BePushedCanCancelResult) is Disallow.
    /// </summary>
    public enum BePushedCanCancelResult
    {
        Disallow,
        AllowForHigherPriority,
        Allow
    }

    public enum ComputerGames
    {
        BaseGames = 0,
        Racing = 1,
        Sports = 2,
        Skate = 3,
        FIFA = 4,
        SimCity = 5,
        SSX = 6,
        RhombisDestiny = 7,
        PracticalPockets = 8,
        NFLBlitz = 9,
        /// <summary>
        /// None is 10, after the last title, not 0, so default(ComputerGames) is BaseGames rather
        /// than None.
        /// </summary>
        None = 10
    }

    /// <summary>
    /// Contiguous 0–7 with no None member, so the default value is Sculpture.
    /// </summary>
    public enum CraftType
    {
        Sculpture = 0,
        Invention = 1,
        Painting = 2,
        Book = 3,
        Photograph = 4,
        Nectar = 5,
        Fruit = 6,
        Fish = 7
    }

    /// <summary>
    /// Backed by uint so that kDreamId_Invalid can hold 0xffffffff; the 50 ids run contiguously
    /// from 0 to 49.
    /// </summary>
    public enum DreamIdentification : uint
    {
        kDreamId_0 = 0,
        kDreamId_1 = 1,
        kDreamId_2 = 2,
        kDreamId_3 = 3,
        kDreamId_4 = 4,
        kDreamId_5 = 5,
        kDreamId_6 = 6,
        kDreamId_7 = 7,
        kDreamId_8 = 8,
        kDreamId_9 = 9,
        kDreamId_10 = 10,
        kDreamId_11 = 11,
        kDreamId_12 = 12,
        kDreamId_13 = 13,
        kDreamId_14 = 14,
        kDreamId_15 = 15,
        kDreamId_16 = 16,
        kDreamId_17 = 17,
        kDreamId_18 = 18,
        kDreamId_19 = 19,
        kDreamId_20 = 20,
        kDreamId_21 = 21,
        kDreamId_22 = 22,
        kDreamId_23 = 23,
        kDreamId_24 = 24,
        kDreamId_25 = 25,
        kDreamId_26 = 26,
        kDreamId_27 = 27,
        kDreamId_28 = 28,
        kDreamId_29 = 29,
        kDreamId_30 = 30,
        kDreamId_31 = 31,
        kDreamId_32 = 32,
        kDreamId_33 = 33,
        kDreamId_34 = 34,
        kDreamId_35 = 35,
        kDreamId_36 = 36,
        kDreamId_37 = 37,
        kDreamId_38 = 38,
        kDreamId_39 = 39,
        kDreamId_40 = 40,
        kDreamId_41 = 41,
        kDreamId_42 = 42,
        kDreamId_43 = 43,
        kDreamId_44 = 44,
        kDreamId_45 = 45,
        kDreamId_46 = 46,
        kDreamId_47 = 47,
        kDreamId_48 = 48,
        kDreamId_49 = 49,
        /// <summary>
        /// 0xffffffff is uint.MaxValue, outside 0–49; default(DreamIdentification) is kDreamId_0,
        /// not this value.
        /// </summary>
        kDreamId_Invalid = 0xffffffff
    }

    public enum HoloPetEmotion
    {
        MoodLow = 0,
        MoodMedium = 1,
        MoodHigh = 2,
        Friendly = 3,
        Laughter = 4,
        Love = 5,
        Bored = 6,
        Angry = 7,
        /// <summary>
        /// Total equals the number of members before it (0–7, eight values), so it works as a
        /// count.
        /// </summary>
        Total = 8
    }

    /// <summary>
    /// Thirteen contiguous values, 0–12, with no Total or None member, unlike HoloPetEmotion.
    /// </summary>
    public enum HoloPetType
    {
        PetA = 0,
        PetB = 1,
        PetC = 2,
        PetD = 3,
        PetE = 4,
        PetF = 5,
        PetG = 6,
        PetH = 7,
        PetI = 8,
        PetJ = 9,
        PetK = 10,
        PetL = 11,
        PetM = 12
    }
}
