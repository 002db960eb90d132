// Stand-in for the engine UI's kinds of online gift.
namespace Sims3.UI
{
    public enum OnlineGiftTypeKey
    {
        PotionKey,
        VideoWallBox,
        SimThumpBox,
        MysteryKey,
        MysteryBox,
        GiftPotionKnown,
        GiftMediaScoop,
        GiftMediaImageBoost,
        CarePackageKey,
        CarePackage,
        AlchemyPotion,
        AlchemyObject,
        AccessoryProgramVideoWall,
        AccessoryProgramDreamPod
    }
}
