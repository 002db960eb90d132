/*
 * Declares a holo-disc contract that exposes the mood value, emotion and form of its holo pet,
 * tracks which sprite forms are unlocked, and starts or stops use of the disc by a Sim for
 * socials. Other members adjust the mood value after get-to-know socials, override the emotion
 * from a commodity, or copy the pet and mood from another disc.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IHoloDisc : IGameObject, IScriptObject, IExportableContent
    {
        float MoodValue
        {
            get;
        }

        HoloPetEmotion CurrentMood
        {
            get;
        }

        HoloPetType CurrentForm
        {
            get;
        }

        ObjectGuid GetLastUsed();

        void UnlockSprite(HoloPetType sprite);

        bool SpriteUnlocked(HoloPetType sprite);

        bool IsActive();

        bool StartUsingHoloDiscForSocials(Sim actor);

        bool StopUsingHoloDisc(Sim actor);

        void SetEmotionOverride(CommodityTypes ownerSTC);

        IHoloPet IMyHoloPet();

        void ModifyMoodValueForSocialGetToKnow(Sim actor, float value);

        void CopyPetAndMoodFromDisc(IHoloDisc disc);
    }
}
