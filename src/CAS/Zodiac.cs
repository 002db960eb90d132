namespace Sims3.Gameplay.CAS
{
    // A Sim's star sign. The twelve signs come first, numbered 0 to 11 in calendar order, so
    // that signs of the same element (fire, earth, air, water) share the same number modulo 4
    // and a random sign is a random number below LENGTH. LENGTH (also COUNT, and AutoZodiac
    // when a sign should be picked automatically) marks a sign not chosen yet; None (Unknown)
    // marks a record whose sign is not known.
    public enum Zodiac
    {
        Aries = 0,
        Taurus = 1,
        Gemini = 2,
        Cancer = 3,
        Leo = 4,
        Virgo = 5,
        Libra = 6,
        Scorpio = 7,
        Sagittarius = 8,
        Capricorn = 9,
        Aquarius = 10,
        Pisces = 11,
        LENGTH = 12,
        None = 13,

        COUNT = LENGTH,
        AutoZodiac = LENGTH,
        Unknown = None
    }
}
