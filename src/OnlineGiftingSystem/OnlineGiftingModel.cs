/*
 * Lazily created singleton that passes gift accept and decline calls to OnlineGiftingManager. It
 * also picks a localized caption for a gift's product version and builds a medium thumbnail key
 * from a post's image key string.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.UI;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Socializing;
using static Sims3.SimIFace.SocialFeatures;

namespace Sims3.Gameplay.OnlineGiftingSystem
{
    public class OnlineGiftingModel : IOnlineGiftingModel
    {
        private static OnlineGiftingModel sSingleton;
        #region Accessor
        /// <summary>
        /// The instance is created on the first read and the same one is returned after that.
        /// </summary>
        public static OnlineGiftingModel Instance
        {
            get
            {
                if (sSingleton == null)
                {
                    sSingleton = new OnlineGiftingModel();
                }
                return sSingleton;
            }
        }
        #endregion

        public void AcceptGift(long postID)
        {
            OnlineGiftingManager.Instance.DownloadOnlineGift(postID);
        }

        public void DeclineGift(long postID)
        {
            OnlineGiftingManager.Instance.DeclineGift(postID);
        }

        /// <summary>
        /// Only EP7 has its own caption. Every other version gets the default gift text.
        /// </summary>
        public string GetGiftEPString(ProductVersion version)
        {
            switch (version)
            {
                case ProductVersion.EP7:
                    {
                        return Localization.LocalizeString("UI/Caption/OnlineGifting:GiftFromExpansion7Text",new object[0]);
                    }
                default:
                    {
                        return Localization.LocalizeString("UI/Caption/OnlineGifting:DefaultGiftTextPostPrepend", new object[0]);
                    }
            }
        }

        public ThumbnailKey GetThumbnailKeyFromPost(long postID)
        {
            // The post's image key string is split on '/'. Part 0 becomes the resource key, and
            // parts 1 and 2 become unsigned numbers for ThumbnailKey, so "key/1/2" gives 1 and 2.
            // Fewer than three parts throws an index error, and a non-numeric part makes
            // Convert.ToUInt32 throw.
            string[] thumbnailString = Sims3.SimIFace.SocialFeatures.Wall.GetGiftPostImageKey(Sims3.SimIFace.SocialFeatures.Accounts.GetID(), postID).Split(new char[] { '/' });
            ResourceKey resKey = ResourceKey.FromString(thumbnailString[0]);

            return new ThumbnailKey(resKey, ThumbnailSize.Medium,
                Convert.ToUInt32(thumbnailString[1]),
                Convert.ToUInt32(thumbnailString[2]));      
        }                
    }
}
