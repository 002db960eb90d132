using System.Collections.Generic;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.Utilities
{
    // Offers the player to share a greeting card photo that was just taken. A card the player
    // agrees to share is added once to sSharedCardPictures, where the online sharing picks it up.
    public class ShareGreetingCardHelper
    {
        private const string sLocalizationKey = "Gameplay/Utilities/ShareGreetingCardHelper:";

        public static List<ResourceKey> sSharedCardPictures = new List<ResourceKey>();

        private IGreetingCard mGreetingCard;
        private bool mShared;

        public ShareGreetingCardHelper(IGreetingCard greetingCard)
        {
            mGreetingCard = greetingCard;
        }

        public bool Shared
        {
            get { return mShared; }
        }

        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + name, parameters);
        }

        // The notification's button: asks whether to share the card, and shares it on yes.
        public void ShowShareCardDialog()
        {
            if (mShared || mGreetingCard == null || mGreetingCard.PictureKey == ResourceKey.kInvalidResourceKey)
            {
                return;
            }
            if (!TwoButtonDialog.Show(LocalizeString("SharePrompt", mGreetingCard.OwnerLastName), LocalizeString("Share"), LocalizeString("Cancel")))
            {
                return;
            }
            if (!sSharedCardPictures.Contains(mGreetingCard.PictureKey))
            {
                sSharedCardPictures.Add(mGreetingCard.PictureKey);
            }
            mShared = true;
        }
    }
}
