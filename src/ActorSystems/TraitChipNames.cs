namespace Sims3.Gameplay.ActorSystems
{
    // Chip ids under the names some callers use; each is the TraitChipName a trait chip
    // manager keys its chips by.
    public static class TraitChipNames
    {
        public const ulong TraitChipSkillGarden = (ulong)TraitChipName.Gardener;
        public const ulong TVCM = (ulong)TraitChipName.AbilityToLearn;
    }

    public static class TraitChipsNamesEp3
    {
        public const ulong ServobotEmotionsChip = (ulong)TraitChipName.MoodAdjuster;
    }

    public static class TraitChipUids
    {
        // The chip built into a bot at creation; no TraitChipName is given it.
        public const ulong EP11BotBuiltIn = 27;
    }
}
