/*
 * Maps each adventure reward name to a fixed 64-bit constant, with Unknown as 0, the default
 * value.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.Rewards
{
    /// <summary>
    /// Backed by ulong because the first twelve constants have their top bit set, so they fit ulong
    /// but not long. No two names here share a value, and changing a constant changes which number
    /// the name stands for.
    /// </summary>
    public enum AdventureRewardNames : ulong
    {
        Unknown = 0,

        CertificateOfPartnershipChina = 0x8bfc0029fb07a4e0,
        CertificateOfPartnershipEgypt = 0x8bfc0029fb07a4f0,
        CertificateOfPartnershipFrance = 0x8bfc0029fb07a500,

        EscapeDust = 0x8bfc0029642e04a0,
        MasterThiefCoin = 0x8bfc0029642e04b0,
        MummySnacks = 0x8bfc0029642e04c0,
        Pemmican = 0x8bfc0029642e04d0,
        PotionOfLiquidCourage = 0x8bfc0029642e04e0,
        SandsOfUnderstanding = 0x8bfc0029642e04f0,
        SkeletonKey = 0x8bfc0029642e0500,
        SultanTabernacle = 0x8bfc0029642e0510,
        TearOfHorus = 0x8bfc0029642e0520,

        GrapesChar = 0x0494012b62722420,
        GrapesMer = 0x0494002b62722430,
        GrapesBlanc = 0x0494002b62722440,
        GrapesBlue = 0x0494012b63416ec0,
        GrapesCab = 0x0494002b63416ed0,
        GrapesPin = 0x0494002b63416ee0
    }
}
