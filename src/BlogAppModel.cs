/*
 * Backs the smartphone blog app screen. Most methods resolve a sim from its guid, fetch that sim's
 * social-networking skill, and then either read blog state for display or pass an action on to the
 * skill. When the sim or skill is missing they fall back to a neutral value: an empty string,
 * zero, false, an invalid resource key, or an empty list or array. Changing the theme takes two
 * calls: ChangeBlogTheme records a random share of followers in mChangedFollowers, and
 * CreateThisBlog later subtracts it and resets the field. Callers reach one shared instance
 * through Instance.
 */
namespace Sims3.Gameplay
{
    using Sims3.Gameplay.Abstracts;
    using Sims3.Gameplay.ActorSystems;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.Core;
    using Sims3.Gameplay.EventSystem;
    using Sims3.Gameplay.Skills;
    using Sims3.Gameplay.Utilities;
    using Sims3.SimIFace;
    using Sims3.UI;
    using System.Collections.Generic;

    public class BlogAppModel : SmartPhoneBaseModel, IBlogAppModel, ISmartPhoneBaseModel
    {
        // Fields
        private int mChangedFollowers = -1;
        /// <summary>
        /// Holds the object that Instance returns. It is created on the first read of Instance.
        /// </summary>
        private static BlogAppModel sSingleton;

        // Methods
        public BlogAppModel()
        {
        }

        /// <summary>
        /// Does nothing when the sim cannot be found or has no social-networking skill. Otherwise
        /// the skill handles the buy-out.
        /// </summary>
        public void AcceptBuyOut(ObjectGuid simGuid)
        {
            SocialNetworkingSkill bloggersSkill = this.GetBloggersSkill(simGuid);
            if (bloggersSkill != null)
            {
                bloggersSkill.AcceptBuyOutOffer();
            }
        }

        public bool CanSimTakeSmartPhonePhoto(ObjectGuid simGuid)
        {
            SocialNetworkingSkill bloggersSkill = this.GetBloggersSkill(simGuid);
            // Returns false for a missing sim or skill, before the skill is ever asked.
            return ((bloggersSkill != null) && bloggersSkill.CanSimTakeSmartPhonePhoto());
        }

        public void ChangeBlogTheme(ObjectGuid simGuid, uint type)
        {
            SocialNetworkingSkill bloggersSkill = this.GetBloggersSkill(simGuid);
            if (bloggersSkill != null)
            {
                uint blogFollowers = bloggersSkill.GetBlogFollowers();
                // The random fraction is drawn between the skill's min and max constants and
                // multiplied by the current follower count. For example, 200 followers with a draw
                // of 0.25 gives 50. The cast to int truncates, so 199 × 0.3 = 59.7 becomes 59.
                float @float = RandomUtil.GetFloat(SocialNetworkingSkill.MinFollowerDecreaseFromChangeBlogType, SocialNetworkingSkill.MaxFollowerDecreaseFromChangeBlogType);
                this.mChangedFollowers = (int)(blogFollowers * @float);
                // Only the title is re-randomized here. The follower loss is just recorded in
                // mChangedFollowers, and the blog type itself is not changed until CreateThisBlog
                // runs.
                this.SetBlogTheme(simGuid, type);
                Sim objectByGuid = GameObject.GetObject<Sim>(simGuid);
                if (objectByGuid != null)
                {
                    EventTracker.SendEvent(EventTypeId.kBlogChangeTheme, objectByGuid);
                }
            }
        }

        public void CreateCustomBlogPost(ObjectGuid simGuid, string newPost)
        {
            SocialNetworkingSkill bloggersSkill = this.GetBloggersSkill(simGuid);
            if (bloggersSkill != null)
            {
                // The skill gain is applied before the new followers are calculated.
                bloggersSkill.AddPoints((float)SocialNetworkingSkill.SkillGainForPostingBlogs);
                int num = bloggersSkill.AddFollowersFromPost();
                // The follower count returned by AddFollowersFromPost is passed in with the new
                // post text, so this call must come after it.
                bloggersSkill.ReOrderRecentPostTitles(num, newPost);
                Sim objectByGuid = GameObject.GetObject<Sim>(simGuid);
                if (objectByGuid != null)
                {
                    EventTracker.SendEvent(EventTypeId.kBlogNewPost, objectByGuid);
                }
                // The post text is stored on the skill only after the new-post event has been
                // sent.
                bloggersSkill.CustomBlogPost = newPost;
            }
        }

        public void CreateCustomBlogTitle(ObjectGuid simGuid, string newTitle)
        {
            SocialNetworkingSkill bloggersSkill = this.GetBloggersSkill(simGuid);
            if (bloggersSkill != null)
            {
                bloggersSkill.CurrentBlogTitle = newTitle;
                bloggersSkill.IsCustomTitle = true;
            }
        }

        /// <summary>
        /// Does the same as InitBlogApp. It only initializes the skill's blog app state.
        /// </summary>
        public void CreateNewBlog(ObjectGuid simGuid, ref TextEdit textName, ref ComboBox comboTypes)
        {
            SocialNetworkingSkill bloggersSkill = this.GetBloggersSkill(simGuid);
            if (bloggersSkill != null)
            {
                bloggersSkill.InitBlogApp();
            }
        }

        public void CreateThisBlog(ObjectGuid simGuid, ref ComboBox comboTypes)
        {
            SocialNetworkingSkill bloggersSkill = this.GetBloggersSkill(simGuid);
            if (bloggersSkill != null)
            {
                BlogAppTypes currentBlogType = bloggersSkill.CurrentBlogType;
                // The combo-box selection index is cast straight to BlogAppTypes. The follower
                // penalty applies only when an existing blog (type not None) switches to a
                // different type. For example, if the type is currently Personal,
                // mChangedFollowers is 50 and Reviewer is selected, followers drop by 50, the
                // last-follower record is adjusted by -50, and the blog data is cleared.
                // First-time creation and reselecting the same type keep all followers.
                if ((currentBlogType != BlogAppTypes.None) && (currentBlogType != ((BlogAppTypes)comboTypes.CurrentSelection)))
                {
                    bloggersSkill.AddBlogFollowers(-this.mChangedFollowers);
                    bloggersSkill.AdjustLastFollowersFromThemeChange(-this.mChangedFollowers);
                    bloggersSkill.ClearBlogData();
                }
                // The type is set whether or not the penalty was applied.
                bloggersSkill.CurrentBlogType = (BlogAppTypes)comboTypes.CurrentSelection;
                // Clears the pending loss so a later call does not subtract the same amount again.
                this.mChangedFollowers = -1;
                Sim objectByGuid = GameObject.GetObject<Sim>(simGuid);
                if (objectByGuid != null)
                {
                    EventTracker.SendEvent(EventTypeId.kBlogCreateOne, objectByGuid);
                }
            }
        }

        /// <summary>
        /// Returns -1 when ChangeBlogTheme has not been called since the last CreateThisBlog.
        /// </summary>
        public int GetFollowersThatWillBeLost()
        {
            return this.mChangedFollowers;
        }

        public string GetChangeThemeTooltip(ObjectGuid simGuid)
        {
            // The skill is used here without the null fallback that the other getters have.
            int skillLevel = this.GetBloggersSkill(simGuid).SkillLevel;
            // Thresholds are checked in ascending order. A level below the reviewer requirement
            // asks for the reviewer blog, a level between the reviewer and news requirements asks
            // for the news blog, and any other level gets the plain change-theme tooltip.
            if (skillLevel < SocialNetworkingSkill.SkillRequiredForReviewerBlog)
            {
                return Localization.LocalizeString("UI/Caption/BlogApp:NeedReviewerBlog", new object[0]);
            }
            if (skillLevel < SocialNetworkingSkill.SkillRequiredForNewsBlog)
            {
                return Localization.LocalizeString("UI/Caption/BlogApp:NeedNewsBlog", new object[0]);
            }
            return Localization.LocalizeString("Ui/Tooltip/BlogApp:ChangeTheme", new object[0]);
        }

        public float GetBlogStarRating(ObjectGuid simGuid)
        {
            SocialNetworkingSkill bloggersSkill = this.GetBloggersSkill(simGuid);
            if (bloggersSkill == null)
            {
                return 0f;
            }
            return bloggersSkill.GetCurrentStarRating();
        }

        public string GetBlogTitle(ObjectGuid simGuid)
        {
            SocialNetworkingSkill bloggersSkill = this.GetBloggersSkill(simGuid);
            if (bloggersSkill == null)
            {
                return string.Empty;
            }
            return bloggersSkill.CurrentBlogTitle;
        }

        public string GetBlogFollowerTooltip(ObjectGuid simGuid)
        {
            SocialNetworkingSkill bloggersSkill = this.GetBloggersSkill(simGuid);
            if (bloggersSkill == null)
            {
                return string.Empty;
            }
            return bloggersSkill.GetBlogFollowerTooltip();
        }

        public string GetBlogFollowersText(ObjectGuid simGuid)
        {
            SocialNetworkingSkill bloggersSkill = this.GetBloggersSkill(simGuid);
            if (bloggersSkill == null)
            {
                // A missing sim or skill still produces the follower caption, with a count of 0.
                return Localization.LocalizeString("UI/Caption/BlogApp:BlogAppFollowers", new object[] { 0 });
            }
            return Localization.LocalizeString("UI/Caption/BlogApp:BlogAppFollowers", new object[] { bloggersSkill.GetBlogFollowers() });
        }

        public string GetBlogThemeText(ObjectGuid simGuid)
        {
            SocialNetworkingSkill bloggersSkill = this.GetBloggersSkill(simGuid);
            if (bloggersSkill == null)
            {
                return string.Empty;
            }
            return bloggersSkill.GetBlogTypeDescription();
        }

        public string GetCurrentBlogAboutTopic(ObjectGuid simGuid)
        {
            SocialNetworkingSkill bloggersSkill = this.GetBloggersSkill(simGuid);
            if (bloggersSkill == null)
            {
                return string.Empty;
            }
            return bloggersSkill.CurrentBlogAboutTopic;
        }

        public ResourceKey GetCurrentBlogBackgroundImage(ObjectGuid simGuid)
        {
            SocialNetworkingSkill bloggersSkill = this.GetBloggersSkill(simGuid);
            if (bloggersSkill == null)
            {
                return ResourceKey.kInvalidResourceKey;
            }
            // Uses the blog's current type. GetComboBoxBlogBackgroundImage takes an arbitrary type
            // instead, for previews.
            return bloggersSkill.GetBlogBackgroundImage(bloggersSkill.CurrentBlogType);
        }

        public uint GetCurrentBlogType(ObjectGuid simGuid)
        {
            SocialNetworkingSkill bloggersSkill = this.GetBloggersSkill(simGuid);
            if (bloggersSkill == null)
            {
                return 0;
            }
            return (uint)bloggersSkill.CurrentBlogType;
        }

        public ResourceKey GetComboBoxBlogBackgroundImage(ObjectGuid simGuid, uint type)
        {
            SocialNetworkingSkill bloggersSkill = this.GetBloggersSkill(simGuid);
            if (bloggersSkill == null)
            {
                return ResourceKey.kInvalidResourceKey;
            }
            // The uint from the UI is cast directly to BlogAppTypes, with no range check here.
            return bloggersSkill.GetBlogBackgroundImage((BlogAppTypes)type);
        }

        public string GetRandomizedBlogTitles(ObjectGuid simGuid)
        {
            SocialNetworkingSkill bloggersSkill = this.GetBloggersSkill(simGuid);
            if (bloggersSkill == null)
            {
                return string.Empty;
            }
            return bloggersSkill.GetRandomizedBlogTitles();
        }

        public int[] GetRecentPostFollowers(ObjectGuid simGuid)
        {
            SocialNetworkingSkill bloggersSkill = this.GetBloggersSkill(simGuid);
            if (bloggersSkill == null)
            {
                // The fallback is three zeros.
                int[] returnArray = new int[3];
                return returnArray;
            }
            return bloggersSkill.GetRecentPostFollowers();
        }

        public string[] GetRecentPostTitles(ObjectGuid simGuid)
        {
            SocialNetworkingSkill bloggersSkill = this.GetBloggersSkill(simGuid);
            if (bloggersSkill == null)
            {
                // The fallback is three empty strings.
                return new string[] { "", "", "" };
            }
            return bloggersSkill.GetRecentPostTitles();
        }

        /// <summary>
        /// Every lookup in this class goes through here. It returns null when no Sim has the guid,
        /// and the `as` cast also gives null when the SocialNetworking element is absent or is not
        /// a SocialNetworkingSkill. That null is what triggers each caller's fallback value.
        /// </summary>
        private SocialNetworkingSkill GetBloggersSkill(ObjectGuid simGuid)
        {
            Sim objectByGuid = GameObject.GetObject<Sim>(simGuid);
            if (objectByGuid == null)
            {
                return null;
            }
            return (objectByGuid.SkillManager.GetElement(SkillNames.SocialNetworking) as SocialNetworkingSkill);
        }

        public System.Collections.Generic.List<BlogPhotoInfo> GetPhotosForBlog(ObjectGuid simGuid)
        {
            SocialNetworkingSkill bloggersSkill = this.GetBloggersSkill(simGuid);
            if (bloggersSkill == null)
            {
                // Returns a new empty list, not null, so callers can iterate without checking.
                return new System.Collections.Generic.List<BlogPhotoInfo>();
            }
            return bloggersSkill.GetPhotosForBlog();
        }

        public string GetTickerText(ObjectGuid simGuid)
        {
            SocialNetworkingSkill bloggersSkill = this.GetBloggersSkill(simGuid);
            if (bloggersSkill == null)
            {
                return string.Empty;
            }
            return bloggersSkill.GetTickerText();
        }

        public void InitBlogApp(ObjectGuid simGuid)
        {
            SocialNetworkingSkill bloggersSkill = this.GetBloggersSkill(simGuid);
            if (bloggersSkill != null)
            {
                bloggersSkill.InitBlogApp();
            }
        }

        public bool IsBlogAppTypeValid(ObjectGuid simGuid)
        {
            SocialNetworkingSkill bloggersSkill = this.GetBloggersSkill(simGuid);
            if (bloggersSkill == null)
            {
                return false;
            }
            // Gives the same result as SimHasABlog: true only when a blog type has been chosen.
            return (bloggersSkill.CurrentBlogType != BlogAppTypes.None);
        }

        public bool IsBuyOutAvailable(ObjectGuid simGuid)
        {
            SocialNetworkingSkill bloggersSkill = this.GetBloggersSkill(simGuid);
            if (bloggersSkill == null)
            {
                return false;
            }
            return bloggersSkill.MailBoxHasBuyoutOffer;
        }

        /// <summary>
        /// Rebuilds the list of blog types the sim may choose. The list is cleared first so that
        /// repeated calls do not add duplicates. Entries are added in Personal, Reviewer, News
        /// order, each only if the skill level meets that type's requirement. For example, a level
        /// that meets the personal and reviewer thresholds but not the news one gives two entries.
        /// CreateThisBlog casts the selected index straight to BlogAppTypes, so an entry's position
        /// in this list is the value that gets used.
        /// </summary>
        public void PopulateComboBox(ObjectGuid simGuid, ref ComboBox comboTypes)
        {
            Sim objectByGuid = GameObject.GetObject<Sim>(simGuid);
            if (objectByGuid != null)
            {
                SocialNetworkingSkill bloggersSkill = this.GetBloggersSkill(simGuid);
                if (bloggersSkill != null)
                {
                    comboTypes.ValueList.Clear();
                    // The level is read through the sim's SkillManager, not from the skill object
                    // fetched just above.
                    int skillLevel = objectByGuid.SkillManager.GetSkillLevel(SkillNames.SocialNetworking);
                    if (skillLevel >= SocialNetworkingSkill.SkillRequiredForPersonalBlog)
                    {
                        comboTypes.ValueList.Add(bloggersSkill.GetBlogTypeDescription(BlogAppTypes.Personal));
                    }
                    if (skillLevel >= SocialNetworkingSkill.SkillRequiredForReviewerBlog)
                    {
                        comboTypes.ValueList.Add(bloggersSkill.GetBlogTypeDescription(BlogAppTypes.Reviewer));
                    }
                    if (skillLevel >= SocialNetworkingSkill.SkillRequiredForNewsBlog)
                    {
                        comboTypes.ValueList.Add(bloggersSkill.GetBlogTypeDescription(BlogAppTypes.News));
                    }
                }
            }
        }

        /// <summary>
        /// Gives the blog a new random title for the given type and clears the custom-title flag.
        /// This reverses CreateCustomBlogTitle. CurrentBlogType itself is left unchanged.
        /// </summary>
        public void SetBlogTheme(ObjectGuid simGuid, uint type)
        {
            SocialNetworkingSkill bloggersSkill = this.GetBloggersSkill(simGuid);
            if (bloggersSkill != null)
            {
                bloggersSkill.SetRandomizedBlogTitle((BlogAppTypes)type);
                bloggersSkill.IsCustomTitle = false;
            }
        }

        public void SetCaptionForPhoto(ObjectGuid simGuid, int photoIndex, string caption)
        {
            SocialNetworkingSkill bloggersSkill = this.GetBloggersSkill(simGuid);
            if (bloggersSkill != null)
            {
                // The photo index is passed to the skill without any bounds check here.
                bloggersSkill.SetCaptionForPhoto(photoIndex, caption);
            }
        }

        public bool SimCanChangeBlogType(ObjectGuid simGuid)
        {
            Sim objectByGuid = GameObject.GetObject<Sim>(simGuid);
            // Returns false for a missing sim or for a social-networking level below
            // LevelChangeBlogType. This method does not need the skill object.
            if ((objectByGuid == null) || (objectByGuid.SkillManager.GetSkillLevel(SkillNames.SocialNetworking) < SocialNetworkingSkill.LevelChangeBlogType))
            {
                return false;
            }
            return true;
        }

        public bool SimHasABlog(ObjectGuid simGuid)
        {
            SocialNetworkingSkill bloggersSkill = this.GetBloggersSkill(simGuid);
            if (bloggersSkill == null)
            {
                return false;
            }
            // A skill that exists but has no blog type chosen yet counts as having no blog.
            if (bloggersSkill.CurrentBlogType == BlogAppTypes.None)
            {
                return false;
            }
            return true;
        }

        public bool SimHasGottaBlogAboutBuff(ObjectGuid simGuid)
        {
            Sim objectByGuid = GameObject.GetObject<Sim>(simGuid);
            if (objectByGuid == null)
            {
                return false;
            }
            // Checks the buff directly on the sim's BuffManager, without looking up the skill.
            return objectByGuid.BuffManager.HasElement(BuffNames.GottaBlogAbout);
        }

        /// <summary>
        /// Static entry point that opens the dialog using the actor's object id. The actor must not
        /// be null.
        /// </summary>
        public static void ShowBlogAppDialog(Sim actor)
        {
            BlogAppDialog.Show(actor.ObjectId);
        }

        public void TakeSmartPhonePhoto(ObjectGuid simGuid)
        {
            SocialNetworkingSkill bloggersSkill = this.GetBloggersSkill(simGuid);
            if (bloggersSkill != null)
            {
                bloggersSkill.TakeSmartPhonePhoto();
            }
        }

        // Properties
        public static BlogAppModel Instance
        {
            // Creates the shared model on first access and returns the same object on every later
            // read.
            get
            {
                if (sSingleton == null)
                {
                    sSingleton = new BlogAppModel();
                }
                return sSingleton;
            }
        }
    }
}
