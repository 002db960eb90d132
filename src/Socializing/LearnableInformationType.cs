/*
 * Eight learnable information kinds, numbered implicitly from 0 (Traits) to 7 (Degrees).
 */
namespace Sims3.Gameplay.Socializing
{
    public enum LearnableInformationType
    {
        Traits,
        Relationships,
        Career,
        Sign,
        Wealth,
        AlmaMater,
        CelebrityLevel,
        Degrees
    }
}
