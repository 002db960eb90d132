/*
 * Tracks a sim's social networking skill and the smart-phone blog that hangs off it: follower
 * counts, recent posts, photos, lifetime stats and three lifetime opportunities. InitBlogApp must
 * run first, since it loads the static topic tables from XML, registers the mail and topic
 * listener and starts the self-rescheduling follower decay alarm. A post goes through
 * AddFollowersFromPost, which rolls a change from tunables, skill level, traits, influence skills
 * and buffs, applies it through AddBlogFollowers, restarts both alarms and posts a notification.
 * Buyouts end in SellBlogApp, and saved state moves through ExportContent and ImportContent under
 * fixed hash keys.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.RouteDestinations;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.UI.Hud;


namespace  Sims3.Gameplay.Skills
{
	/// <summary>
	/// Skill subclass that also carries the blog; IHasUnlockObjects is met by GrantUnlockObjects
	/// and IExportableContent by ExportContent and ImportContent, which must write and read the
	/// same fields.
	/// </summary>
	public class SocialNetworkingSkill : Skill, IHasUnlockObjects, IExportableContent
    {
		/// <summary>
		/// Constructors
		/// </summary>
		/// <summary>
		/// This version is for a skill as it appears in the SkillManager
		/// </summary>
		/// <param name="guid">SkillNames</param>
        public SocialNetworkingSkill( SkillNames guid )
            : base( guid )
		{
           // Both constructors seed the transmogrify counts, because ExportContent reads each of
           // the nine relationship keys through the dictionary indexer, which throws on a missing
           // key.
           PopulateLTRDictionary();
		}
		/// <summary>
		/// This version is for a skill that will be added to a SkillManager
		/// </summary>
		public SocialNetworkingSkill()
			: base()
		{
           PopulateLTRDictionary();
		}

        /// <summary>
        /// Seeds the nine tracked relationship types with a count of 0. The Count guard makes
        /// repeated calls harmless, since Dictionary.Add throws on a key that is already present;
        /// ClearCloneData relies on this after swapping in an empty dictionary. Only types seeded
        /// here are ever counted, because AddTransmorgrifiedRelationship ignores any type that is
        /// not already a key.
        /// </summary>
        private void PopulateLTRDictionary()
        {
            // check if we already added the one's we want to track, some how
            // if we did, just continue on
            if (mRelationShipStatusSetWithTransmorgrifier.Count == 0)
            {
                // Add relationship statuses we want to see: stranger, aquaintance, dislike, friend, good friend, best friend, romantic interest, enemy, partner
                mRelationShipStatusSetWithTransmorgrifier.Add(LongTermRelationshipTypes.Stranger, 0);
                mRelationShipStatusSetWithTransmorgrifier.Add(LongTermRelationshipTypes.Acquaintance, 0);
                mRelationShipStatusSetWithTransmorgrifier.Add(LongTermRelationshipTypes.Dislike, 0);
                mRelationShipStatusSetWithTransmorgrifier.Add(LongTermRelationshipTypes.Friend, 0);
                mRelationShipStatusSetWithTransmorgrifier.Add(LongTermRelationshipTypes.GoodFriend, 0);
                mRelationShipStatusSetWithTransmorgrifier.Add(LongTermRelationshipTypes.BestFriend, 0);
                mRelationShipStatusSetWithTransmorgrifier.Add(LongTermRelationshipTypes.RomanticInterest, 0);
                mRelationShipStatusSetWithTransmorgrifier.Add(LongTermRelationshipTypes.Enemy, 0);
                mRelationShipStatusSetWithTransmorgrifier.Add(LongTermRelationshipTypes.Partner, 0);
            }
        }

        /// <summary>
        /// Rebuilds the list of relationship types holding the highest transmogrify count; ties all
        /// go in, in dictionary enumeration order. topCount starts at 1, so while every count is 0
        /// the list stays empty and the journal stat shows the undefined text. Example: Friend 3,
        /// Enemy 3, Partner 1 gives topCount 3 and the list Friend, Enemy.
        /// </summary>
        private void CreateMostOftenTransmorgrifiedRelationshipList()
        {
            // clear the array first, and find the highest count in the relationship array
            mMostOftenTransmorgrifiedRelationshipStatus.Clear();
            int topCount = 1;
            foreach (LongTermRelationshipTypes store in mRelationShipStatusSetWithTransmorgrifier.Keys)
            {
                // Counts are stored as uint, so each is cast to int for Math.Max(int, int).
                topCount = Math.Max(topCount,(int)mRelationShipStatusSetWithTransmorgrifier[store]);
            }

            // loop through the values, adding ones into the array that match the highest value
            foreach (LongTermRelationshipTypes store in mRelationShipStatusSetWithTransmorgrifier.Keys)
            {
                if (mRelationShipStatusSetWithTransmorgrifier[store] == topCount)
                    mMostOftenTransmorgrifiedRelationshipStatus.Add(store);
            }
        }

        /// <summary>
        /// A blog exists whenever the type is anything but None; SellBlogApp is what puts it back
        /// to None.
        /// </summary>
        public bool HasABlogApp()
        {
            return (mCurrentBlogType == BlogAppTypes.None) ? false : true;
        }

        /// <summary>
        /// Folds a sold blog into the lifetime stats and resets the blog. The star rating is read
        /// before followers are removed, so a blog sold at 30000 or more followers counts as
        /// five-star even though the sale drops it to zero. AddBlogSold must also run while
        /// CurrentBlogType still holds the sold type, because its five-star path records that type
        /// in BlogCreatedOfType. Example: 12000 followers, 12000 lost and 900 earned leaves 0
        /// followers and adds 900 to the money stat.
        /// </summary>
        public void SellBlogApp(uint followersLost, uint simoleansEarned)
        {
            // the blog is sold, need to figure out and add to the correct stats
            long tempFollowersNumber = (long)mNumberOfFollowers - followersLost;

            // for the blog six stat
            // five stars are from skipping the (half) stars, which happens when you have less than 20 stars and sell the blog
            bool isFiveStar = (GetCurrentStarRating() == 5.0f);

            // The difference is taken in long, so losing more followers than exist lands at 0
            // instead of wrapping around to a huge uint.
            if (tempFollowersNumber < 0)
            {
                mNumberOfFollowers = 0;
            }
            else if (tempFollowersNumber <= uint.MaxValue)
            {
                mNumberOfFollowers = (uint)tempFollowersNumber;
            }

            //for the earn money stats
            AddMoneyEarned(simoleansEarned);

            // update the blog stats data
            AddBlogSold(isFiveStar);

            // destroy the app and followers count
            CurrentBlogType = BlogAppTypes.None;
            // Clearing the five-star flag lets the next blog record its own first five-star
            // milestone in GetCurrentStarRating; resetting the last follower count makes the next
            // post's delta start from zero.
            mBlogEverReachedFiveStars = false;
            ClearBlogData();
            mLastNumberOfFollowers = 0;

            // Send Test event
            EventTracker.SendEvent(EventTypeId.kBlogSell, SkillOwner.CreatedSim);
        }

        /// <summary>
        /// Marks the current blog type in the mBlogsCreated bit set and, once all three bits are
        /// set, sends kCreatedFiveStarBlogEachType. Bits are only ever added, so after all three
        /// are set the event goes out again on every later call. In this file it is called from
        /// AddBlogSold, only for five-star sales, and it does nothing without an instantiated sim.
        /// </summary>
        public void BlogCreatedOfType()
        {

            // Ensure we have a valid createdSim
            if (mSkillOwner.CreatedSim != null)
            {
                // Flag the currentblogtype as having created at least ONE fivestar blog
                switch (CurrentBlogType)
                {
                    // OR keeps earlier bits, so selling a five-star Personal blog after a Reviewer
                    // one leaves both bits set; None and any other type fall to default and set
                    // nothing.
                    case BlogAppTypes.Personal:
                        mBlogsCreated |= BlogCreationFlags.Personal;
                        break;
                    case BlogAppTypes.Reviewer:
                        mBlogsCreated |= BlogCreationFlags.Reviewer;
                        break;
                    case BlogAppTypes.News:
                        mBlogsCreated |= BlogCreationFlags.News;
                        break;
                    default:
                        break;
                }

                // If all three blogtypes were created with FIVESTAR...
                if ((mBlogsCreated & BlogCreationFlags.All) == BlogCreationFlags.All)
                {
                    // Send Test event
                    EventTracker.SendEvent(EventTypeId.kCreatedFiveStarBlogEachType, mSkillOwner.CreatedSim);
                }
            }
        }

        /// <summary>
        /// Asks the first IPhoneSmart found in the sim's inventory; without such a phone the answer
        /// is false. Assumes CreatedSim is not null.
        /// </summary>
        public bool CanSimTakeSmartPhonePhoto()
        {
            IPhoneSmart cellPhone = SkillOwner.CreatedSim.Inventory.Find<IPhoneSmart>();
            return ((cellPhone != null) && (cellPhone.CanSimTakeSmartPhonePhoto(SkillOwner.CreatedSim) == true));
        }
        /// <summary>
        /// The kPostedPhotoToBlog event is sent before the phone takes the photo, and both are
        /// skipped when the sim has no smart phone.
        /// </summary>
        public void TakeSmartPhonePhoto()
        {
            IPhoneSmart cellPhone = SkillOwner.CreatedSim.Inventory.Find<IPhoneSmart>();
            if (cellPhone != null)
            {
                // Send test event for take smartphone photo action always
                EventTracker.SendEvent(EventTypeId.kPostedPhotoToBlog, SkillOwner.CreatedSim);
                cellPhone.TakeSmartPhonePhoto(SkillOwner.CreatedSim);
            }
        }

        /// <summary>
        /// Starts the social networking lesson before the base addition runs.
        /// </summary>
        public override void OnSkillAddition(bool suppressTNS)
        {
            // Trigger the Social Networking Tutorialette
            Tutorialette.TriggerLesson(Lessons.SocialNetworking, SkillOwner.CreatedSim);

            base.OnSkillAddition(suppressTNS);
        }

        public override bool OwnerCanAcquireSkill()
        {
            bool canAcquireSkill = base.OwnerCanAcquireSkill();

            // Adds an age gate on top of the base checks: a sim younger than teen fails even when
            // the base allows the skill.
            canAcquireSkill &= (SkillOwner.TeenOrAbove == true);

            return canAcquireSkill;
        }


        /// <summary>
        /// Runs after load. On success it rebuilds the most-often list, which is derived from the
        /// saved counts rather than stored itself, and re-unlocks phone skins for the current
        /// level; on failure it takes back the influence skill gain modifiers this skill applied.
        /// </summary>
        public override bool OnLoadFixup()
        {
            bool isValid = base.OnLoadFixup();

            if (isValid == true)
            {
                CreateMostOftenTransmorgrifiedRelationshipList();
                UnlockPhoneSkins();
            }
            else
            {
                RemoveOldModifiers();
            }

            return isValid;
        }

        /// <summary>
        /// Re-applies skins after each level gain and sends kFiveStarBlogger on every level gain as
        /// well, the same event AddFiveStarBlog sends.
        /// </summary>
        public override void SkillLeveledUp()
        {
            base.SkillLeveledUp();

            // unlock the new skins if they have just levelled up
            UnlockPhoneSkins();

            EventTracker.SendEvent(EventTypeId.kFiveStarBlogger, mSkillOwner.CreatedSim);
        }

        /// <summary>
        /// The base clone is cast back to this type and ClearCloneData then gives it fresh
        /// collections and empty alarm, task and listener references, so those start anew on the
        /// clone instead of pointing at this instance's.
        /// </summary>
        public override Skill Clone(SimDescription owner)
        {
            SocialNetworkingSkill clone = base.Clone(owner) as SocialNetworkingSkill;
            clone.ClearCloneData();
            return clone;
        }

        // tunable for the number of blog for us to become a blog baron
        [Tunable, TunableComment("The number of blogs to sell to become a blog baron")]
        static int kNumberBlogBaron = 5;
        // tunable for the number of sims for us to become a professional greeter
        [Tunable, TunableComment("The number of sims to meet with the Sim Finder to become a professional greeter")]
        static int kNumberProfessionalGreetings = 15;
        // tunable for the number of sims for us to become a match maker
        [Tunable, TunableComment("The number of sims to modify the relationship of with the transmogrify app to become a match maker")]
        static int kNumberMatchmaker = 20;

        /*
         * Constants Start
         */

        [Tunable, TunableComment("The level required for the Change Blog type button to be enabled")]
        static int kLevelChangeBlogType = 3;
        /// <summary>
        /// Exposed to other code through SkillGainForPostingBlogs.
        /// </summary>
        [Tunable, TunableComment("The skill gain from posting blogs")]
        static int kSkillGainForPostingBlogs = 10;

        /// <summary>
        /// Level thresholds for each blog type, exposed through the matching SkillRequiredFor
        /// properties; they rise Personal, Reviewer, News at the defaults.
        /// </summary>
        [Tunable, TunableComment("The skill required to write a personal blog")]
        static int kSkillRequiredForPersonalBlog = 1;
        [Tunable, TunableComment("The skill required to write a reviewer blog")]
        static int kSkillRequiredForReviewerBlog = 3;
        [Tunable, TunableComment("The skill required to write a news blog")]
        static int kSkillRequiredForNewsBlog = 5;

        /// <summary>
        /// Percentages, exposed through MinFollowerDecreaseFromChangeBlogType and
        /// MaxFollowerDecreaseFromChangeBlogType.
        /// </summary>
        [Tunable, TunableComment("The minimum percentage change in followers for changing blog types")]
        static float kMinFollowerDecreaseFromChangeBlogType = 20.0f;
        [Tunable, TunableComment("The maximum percentage change in followers for changing blog types")]
        static float kMaxFollowerDecreaseFromChangeBlogType = 30.0f;

        [Tunable, TunableComment("Social networking skill granted for using the sim finder")]
        static float kSimFinderSocialNetworkingSkill = 10.0f;

        // Fluff Names
        [Tunable, TunableComment("Number of personal fluff names")]
        public static int kNumberPersonalFluffNames = 5;
        /// <summary>
        /// These counts set how many numbered strings GetLocalizedStringFromRandomCountAndKey picks
        /// from for each key base; a count larger than the number of strings in the table would
        /// pick keys that do not exist.
        /// </summary>
        [Tunable, TunableComment("Number of personal topic names")]
        public static int kNumberPersonalTopicNames = 5;
        [Tunable, TunableComment("Number of reviewer fluff names")]
        public static int kNumberReviewerFluffNames = 5;
        [Tunable, TunableComment("Number of reviewer topic names")]
        public static int kNumberReviewerTopicNames = 5;
        [Tunable, TunableComment("Number of news fluff names")]
        public static int kNumberNewsFluffNames = 5;
        [Tunable, TunableComment("Number of news topic names")]
        public static int kNumberNewsTopicNames = 5;

        /// <summary>
        /// Indexed by (int)BlogAppTypes in GetBlogBackgroundImage; an enum value past the end falls
        /// back to the first name. The images are looked up in the base game resource group.
        /// </summary>
        [Tunable, TunableComment("Background Image names for the blog types: Personal, Reviewer, News (These need to be base game)")]
        public static string[] kBackgroundNames = new string[] { "blog_background01", "blog_background02", "blog_background03" };

        /// <summary>
        /// GetBlogFollowerTooltip counts thresholds strictly below the follower count and appends
        /// that count to "Follower"; having uint.MaxValue last caps the index at 3 for this
        /// four-entry table.
        /// </summary>
        [Tunable, TunableComment("Follower bonus tooltip thresholds. There needs to be a HAL string Gameplay/Blog/Tooltip:Follower[0-n] for each threshold. Max needs to be last")]
        public static uint[] kFollowerBonusThreshold = new uint[]
        {
            (uint)1000,
            (uint)5000,
            (uint)10000,
            uint.MaxValue,
        };

        /// <summary>
        /// Each threshold reached adds half a star in GetCurrentStarRating, so ten entries give 0.0
        /// to 5.0, and reaching the tenth triggers AddFiveStarBlog. Values must ascend, since
        /// counting stops at the first one not reached.
        /// </summary>
        [Tunable, TunableComment("Follower star rating. There needs to be a ten of these for five star blog with half increment stars.")]
        public static uint[] kFollowerStarsThreshold = new uint[]
        {
            (uint)1000,
            (uint)2500,
            (uint)5000,
            (uint)7500,
            (uint)10000,
            (uint)12500,
            (uint)15000,
            (uint)17500,
            (uint)20000,
            (uint)30000,
        };

        /// <summary>
        /// GetCurrentPostQuaility counts how many of these a post's follower change reaches and
        /// uses that count as the BlogPostQuality value. Example: +150 reaches -200, -100, -50 and
        /// 100 but not 200, giving 4, Good; -250 reaches none, Offensive; +600 reaches all six,
        /// Amazing.
        /// </summary>
        [Tunable, TunableComment("Post quality threshold values. Followers less than the lowest value are Offensive. Followers greater than the last value are Amazing. This array has one less element for these bound conditions.: Offensive, Terrible, Bad, Okay, Good, Great, Amazing")]
        public static int[] kFollowerQualityValues = new int[]
        {
            -200,
            -100,
            -50,
            100,
            200,
            500,
        };

        /// <summary>
        /// Values 0 to 6 line up with the number of kFollowerQualityValues entries reached, and the
        /// ToString of a value is the localization key used for the quality in the post
        /// notification.
        /// </summary>
        public enum BlogPostQuality
        {
            Offensive = 0,
            Terrible,
            Bad,
            Okay,
            Good,
            Great,
            Amazing,
        }

        /// <summary>
        /// A post's base roll lies between these two, widened by the skill-level offsets below;
        /// with the defaults at level 5 the range is -495 to 515.
        /// </summary>
        [Tunable, TunableComment("Min Number of new followers from a post")]
        public static int kMinNumberNewFollowersFromPost = -500;
        [Tunable, TunableComment("Max Number of new followers from a post")]
        public static int kMaxNumberNewFollowersFromPost = 500;

        // slow decay for followers
        [Tunable, TunableComment("Min Number of mins before we loose the followers from slow decay rates")]
        public static int kMinNumberMinsForFollowerDecay = 40;
        /// <summary>
        /// Delay range for the recurring decay alarm set by SetSlowDecayAlarm; each firing picks a
        /// fresh delay inside it.
        /// </summary>
        [Tunable, TunableComment("Max  Number of mins before we loose the followers from slow decay rates")]
        public static int kMaxNumberMinsForFollowerDecay = 80;
        /// <summary>
        /// Every decay firing loses a random amount in this range, whether or not the sim has
        /// posted.
        /// </summary>
        [Tunable, TunableComment("Min Number of followers to loose from the slow decay")]
        public static int kMinNumberOfFollowersToLooseFromSlowDecay = 50;
        [Tunable, TunableComment("Max Number of followers to loose from the slow decay")]
        public static int kMaxNumberOfFollowersToLooseFromSlowDecay = 100;

        // not posting decay for followers
        [Tunable, TunableComment("Min Number of mins before we loose the followers from not posting")]
        public static int kMinNumberMinsForNotPosting = 120;
        /// <summary>
        /// Window opened by SetSlowDecayTickCounter after each post; if a decay firing finds it has
        /// passed, the not-posting loss below is added to the slow loss. Example: a 75 slow loss
        /// plus a 60 not-posting loss removes 135 followers in one firing.
        /// </summary>
        [Tunable, TunableComment("Max  Number of mins before we loose the followers from not posting")]
        public static int kMaxNumberMinsForNotPosting = 240;
        [Tunable, TunableComment("Min Number of followers to loose from the slow decay")]
        public static int kMinNumberOfFollowersToLooseFromNotPosting = 50;
        [Tunable, TunableComment("Max Number of followers to loose from the slow decay")]
        public static int kMaxNumberOfFollowersToLooseFromNotPosting = 100;

        // effect the continuous effects
        [Tunable, TunableComment("Range 1+ :The follower count divisor for follower effects on improved social group influence")]
        public static int kFollowerEffectInfluence = 20000;
        /// <summary>
        /// ModifierForProtestingAttendanceScore divides the follower count by this and rounds away
        /// from zero; at the default, 30000 followers gives 1.5, rounded to 2.
        /// </summary>
        [Tunable, TunableComment("Range 1+ :The follower count divisor for follower effects when scheduling protests. Note max attendance score is 100.")]
        public static int kFollowerEffectProtests = 20000;
        /// <summary>
        /// Used by ModifierForDonationsAndBuyouts the same way: 10000 followers gives 0.5, rounded
        /// to 1.
        /// </summary>
        [Tunable, TunableComment("Range 1+ :The follower count divisor for follower effects when collecting donations and buyouts")]
        public static int kFollowerEffectDonations = 20000;

        // add to the posts
        [Tunable, TunableComment("Description:  Traits that will add followers to a personal blog.")]
        public static TraitNames[] kPersonalTraitsFollowers = new TraitNames[]
        {
            TraitNames.Ambitious,
            TraitNames.Snob,
        };
        /// <summary>
        /// Parallel to kPersonalTraitsFollowers by index; GetFollowersFromTraits rolls between the
        /// Min and Max entries at the same index for each listed trait the sim has, so the Min and
        /// Max arrays need at least as many entries as the trait array.
        /// </summary>
        [Tunable, TunableComment("Description:  Max added follower values for the traits that will add followers to a personal blog")]
        public static int[] kPersonalValuesFollowersMax = new int[]
        {
            (int)100,   // ambitious
            (int)-100,   // self absorbed
        };
        [Tunable, TunableComment("Description:  Min added follower values for the traits that will add followers to a personal blog")]
        public static int[] kPersonalValuesFollowersMin = new int[]
        {
            (int)50,   // ambitious
            (int)-50,   // self absorbed
        };

        /// <summary>
        /// Same layout for reviewer blogs; only the current blog type's table is consulted on a
        /// post.
        /// </summary>
        [Tunable, TunableComment("Description:  Traits that will add followers to a reviewer blog.")]
        public static TraitNames[] kReviewerTraitsFollowers = new TraitNames[]
        {
            TraitNames.Ambitious,
            TraitNames.Snob,
        };
        [Tunable, TunableComment("Description:  Max added follower values for the traits that will add followers to a reviewer blog")]
        public static int[] kReviewerValuesFollowersMax = new int[]
        {
            (int)100,   // ambitious
            (int)-100,   // self absorbed
        };
        [Tunable, TunableComment("Description:  Min added follower values for the traits that will add followers to a reviewer blog")]
        public static int[] kReviewerValuesFollowersMin = new int[]
        {
            (int)50,   // ambitious
            (int)-50,   // self absorbed
        };

        /// <summary>
        /// News blog table, same layout as the personal one.
        /// </summary>
        [Tunable, TunableComment("Description:  Traits that will add followers to a news blog.")]
        public static TraitNames[] kNewsTraitsFollowers = new TraitNames[]
        {
            TraitNames.Ambitious,
            TraitNames.Snob,
        };
        [Tunable, TunableComment("Description:  Max added follower values for the traits that will add followers to a news blog")]
        public static int[] kNewsValuesFollowersMax = new int[]
        {
            (int)100,   // ambitious
            (int)-100,   // self absorbed
        };
        [Tunable, TunableComment("Description:  Min added follower values for the traits that will add followers to a news blog")]
        public static int[] kNewsValuesFollowersMin = new int[]
        {
            (int)50,   // ambitious
            (int)-50,   // self absorbed
        };

        /// <summary>
        /// Added in GetFollowersFromInfluence only when the sim has the influence skill paired with
        /// the blog type: socialite for personal, rebel for reviewer, nerd for news.
        /// </summary>
        [Tunable, TunableComment("The min number of followers gained from the socialite skill on a personal blog")]
        public static int kMinFollowersSocialiteSkillPersonal = 50;
        [Tunable, TunableComment("The max number of followers gained from the socialite skill on a personal blog")]
        public static int kMaxFollowersSocialiteSkillPersonal = 200;

        [Tunable, TunableComment("The min number of followers gained from the rebel skill on a reviewer blog")]
        public static int kMinFollowersRebelSkillReviewer = 50;
        [Tunable, TunableComment("The max number of followers gained from the rebel skill on a reviewer blog")]
        public static int kMaxFollowersRebelSkillReviewer = 200;

        [Tunable, TunableComment("The min number of followers gained from the nerd skill on a news blog")]
        public static int kMinFollowersNerdSkillNews = 50;
        [Tunable, TunableComment("The max number of followers gained from the nerd skill on a news blog")]
        public static int kMaxFollowersNerdSkillNews = 200;

        /// <summary>
        /// Bonus rolled in BloggedOutCalculations when a post is made with the GottaBlogAbout buff
        /// and does not roll blogged out; the post then removes the buff.
        /// </summary>
        [Tunable, TunableComment("The min number of followers gained when a post is made with the gotta blog about buff")]
        public static int kMinFollowersGottaBlogAboutBuff = 50;
        [Tunable, TunableComment("The max number of followers gained when a post is made with the gotta blog about buff")]
        public static int kMaxFollowersGottaBlogAboutBuff = 200;

        /// <summary>
        /// Base percent chance per post of gaining the BloggedOut buff, before the skill-level
        /// reduction and timer additions applied in BloggedOutCalculations.
        /// </summary>
        [Tunable, TunableComment("Range 0-100: The chance per post that the blogger will get the blogged out buff")]
        public static float kChancePerPostToGetBloggedOut = 5.0f;
        /// <summary>
        /// Indexed by social networking skill level 0 to 11 and subtracted from the base chance.
        /// Example: level 10 gives 5.0 - 4.5 = 0.5 percent; at level 11 the reduction equals the
        /// base, so only timer additions can raise the chance above 0.
        /// </summary>
        [Tunable, TunableComment("Range 0-100: The reduction in the chance per post that the blogger will get the blogged out buff when the blogger has the Social Networking Skill")]
        public static float[] kReducedChanceToGetBloggedOut = new float[]
        {
            0.0f,
            0.2f,
            0.5f,
            1.0f,
            1.5f,
            2.0f,
            2.5f,
            3.0f,
            3.5f,
            4.0f,
            4.5f,
            5.0f,
        };
        /// <summary>
        /// Added to mBloggedOutChanceTimerAdditions on each post made while the blogged-out window
        /// is still open, so back-to-back posts add 1, then 2, then 3 percent and so on until the
        /// window closes.
        /// </summary>
        [Tunable, TunableComment("Range 0-100: The increased chance to get blogged out if the blogged out timer is running when we post")]
        public static float kChancePerPostToGetBloggedOutFromTimer = 1.0f;
        /// <summary>
        /// Length of that window, restarted with a new random length on each post by
        /// SetBloggedOutAlarm.
        /// </summary>
        [Tunable, TunableComment("Min Number of mins before we increase the percentage to become blogged out")]
        public static int kMinNumberMinsForBloggedOut = 40;
        [Tunable, TunableComment("Max  Number of mins before we increase the percentage to become blogged out")]
        public static int kMaxNumberMinsForBloggedOut = 80;

        /// <summary>
        /// Loss rolled on a post made while the sim already has BloggedOut and no GottaBlogAbout.
        /// </summary>
        [Tunable, TunableComment("Min Number of followers to loose from blogging when the sim is blogged out")]
        public static int kMinNumberFollowersLostFromBloggedOut = 40;
        [Tunable, TunableComment("Max  Number of followers to loose from blogging when the sim is blogged out")]
        public static int kMaxNumberFollowersLostFromBloggedOut = 80;

        /// <summary>
        /// Both tables are indexed by skill level and added to the base min and max; they need an
        /// entry for every level up to MaxSkillLevel, since AddFollowersFromPost indexes them
        /// without a length check.
        /// </summary>
        [Tunable, TunableComment("The change in the min value to add followers for posting when the sim has the Social Networking Skill")]
        public static int[] kMinFollowerChangeForSocialNetworking = new int[] 
        {
            0,
            1,
            2,
            3,
            4,
            5,
            6,
            7,
            8,
            9,
            10,
            11,
        };

        [Tunable, TunableComment("The change in the max value to add followers for posting when the sim has the Social Networking Skill")]
        public static int[] kMaxFollowerChangeForSocialNetworking = new int[] 
        {
            10,
            11,
            12,
            13,
            14,
            15,
            16,
            17,
            18,
            19,
            20,
            21,
        };

        /// <summary>
        /// Added on every post when the sim has the writing skill at any level; the journalism
        /// bonus below stacks on top.
        /// </summary>
        [Tunable, TunableComment("Min Number sims to add as followers if we have the writing skill")]
        public static int kMinNumberFollowersFromWritingSkill = 40;
        [Tunable, TunableComment("Max Number sims to add as followers if we have the writing skill")]
        public static int kMaxNumberFollowersFromWritingSkill = 80;

        [Tunable, TunableComment("Min Number sims to add as followers if we have the journalism career")]
        public static int kMinNumberFollowersFromJournalismCareer = 40;
        [Tunable, TunableComment("Max Number sims to add as followers if we have the journalism career")]
        public static int kMaxNumberFollowersFromJournalismCareer = 80;

        // donations
        [Tunable, TunableComment("Range 0-100: The chance that we will get a donation when the mail is delivered")]
        public static float kChanceForDonationFromTheMail = 25.0f;
        /// <summary>
        /// GetCurrentDonationChance counts thresholds reached and uses the count as an index into
        /// kFollowerValuesIncreasedDonationChance, so index 0, +1.0, applies even below 1000
        /// followers. The two arrays pair by index; the uint.MaxValue entry is reached only at the
        /// maximum count, which then gets no band bonus at all.
        /// </summary>
        [Tunable, TunableComment("The follower thresholds for an increased chance for a donation based on followers count. Values are in kFollowerValuesIncreasedDonationChance")]
        public static uint[] kFollowerThresholdIncreasedDonationChance = new uint[]
        {
            (uint)1000,
            (uint)2500,
            (uint)5000,
            (uint)7500,
            (uint)10000,
            (uint)12500,
            (uint)15000,
            (uint)17500,
            (uint)20000,
            (uint)30000,
            uint.MaxValue,
        };
        /// <summary>
        /// Example: 6000 followers reaches 1000, 2500 and 5000, index 3, so the chance is 25 + 4 =
        /// 29 percent before any asked-for bonus.
        /// </summary>
        [Tunable, TunableComment("Range 0-100: The  increased chances for a donation based on followers count for the kFollowerThresholdIncreasedDonationChance")]
        public static float[] kFollowerValuesIncreasedDonationChance = new float[]
        {
            (float)1.0f,
            (float)2.0f,
            (float)3.0f,
            (float)4.0f,
            (float)5.0f,
            (float)6.0f,
            (float)7.0f,
            (float)8.0f,
            (float)9.0f,
            (float)10.0f,
            (float)15.0f,
        };
        /// <summary>
        /// Evaluates to 400; MailABuyoutOffer withdraws any pending offer while the count is below
        /// this.
        /// </summary>
        [Tunable, TunableComment("Min number of followers required to have a any buyout chance")]
        public static uint kMinNumberFollowersForBuyoutChance = (uint)(1000 * 0.4);

        /// <summary>
        /// GetCurrentCareerBoost starts its index at -1, so the first threshold maps to entry 0:
        /// 100 followers gives 2, 500 gives 3, 1000 gives 4, and fewer than 100 gives 0.
        /// </summary>
        [Tunable, TunableComment("the career booster threshold based on the number of followers")]
        public static uint[] kFollowerThresholdCareerBooster = new uint[]
        {
            (uint)100,
            (uint)500,
            (uint)1000,
            uint.MaxValue,
        };

        [Tunable, TunableComment("the career booster value based on each level")]
        public static int[] kFollowerValueCareerBooster = new int[]
        {
            (int)2,
            (int)3,
            (int)4,
            (int)4,
        };

        /// <summary>
        /// Evaluates to 100 followers, checked by HasEnoughFollowersForOccupationBonus.
        /// </summary>
        [Tunable, TunableComment("The min number of followers needed to unlock an additional career choice in find Job and UploadResume interactions.")]
        public static uint kMinNumberOfFollowersForBonusCareerChoice = (uint)(1000 * 0.1);

        /// <summary>
        /// The donation amount is a roll from this min up to the max plus the payout bonus for the
        /// follower band.
        /// </summary>
        [Tunable, TunableComment("Min number of Simoleans to receive from a donation.")]
        public static int kMinNumberSimoleansFromDonation = 40;
        [Tunable, TunableComment("Max number of Simoleans to receive from a donation.")]
        public static int kMaxNumberSimoleansFromDonation = 80;

        /// <summary>
        /// Same counting as the donation chance tables. Example: 6000 followers gives index 3 and a
        /// bonus of 400, so the roll runs from 40 to 480.
        /// </summary>
        [Tunable, TunableComment("The follower thresholds for an increased max donation amount. Values are in kFollowerValuesIncreasedDonationPayout")]
        public static uint[] kFollowerThresholdIncreasedDonationPayout = new uint[]
        {
            (uint)1000,
            (uint)2500,
            (uint)5000,
            (uint)7500,
            (uint)10000,
            (uint)12500,
            (uint)15000,
            (uint)17500,
            (uint)20000,
            (uint)30000,
            uint.MaxValue,
        };
        [Tunable, TunableComment("Range 0-100: The  increased chances for a donation based on followers count for the kFollowerThresholdIncreasedDonationPayout")]
        public static int[] kFollowerValuesIncreasedDonationPayout = new int[]
        {
            (int)100,
            (int)200,
            (int)300,
            (int)400,
            (int)500,
            (int)600,
            (int)700,
            (int)800,
            (int)900,
            (int)1000,
            (int)1500,
        };

        // buyouts
        [Tunable, TunableComment("Range 0-100: The chance that we will get an offer to buy out or blog")]
        public static float kChanceForBuyoutFromTheMail = 25.0f;
        /// <summary>
        /// Both bounds of the buyout roll are raised by the star-rating bonus in AcceptBuyOutOffer.
        /// </summary>
        [Tunable, TunableComment("Min number of Simoleans to receive from a buyout.")]
        public static int kMinNumberSimoleansFromBuyout = 400;
        [Tunable, TunableComment("Max number of Simoleans to receive from a buyout.")]
        public static int kMaxNumberSimoleansFromBuyout = 800;

        [Tunable, TunableComment("The follower thresholds for an increased min/max buyout amount. Values are in kStarRatingValuesIncreasedBuyoutPayout")]
        public static float[] kStarRatingThresholdIncreasedBuyoutPayout = new float[]
        {
            0.0f,
            0.5f,
            1.0f,
            1.5f,
            2.0f,
            2.5f,
            3.0f,
            3.5f,
            4.0f,
            4.5f,
            5.0f,
        };
        /// <summary>
        /// Indexed by star rating times two, so 0.0 stars is index 0 and 5.0 stars index 10.
        /// Example: 4.5 stars reads index 9, 500, making the roll 900 to 1300 at the defaults.
        /// </summary>
        [Tunable, TunableComment("Range 0-100: The  increased min/max values for a buyout based on followers count for the kStarRatingThresholdIncreasedBuyoutPayout")]
        public static int[] kStarRatingValuesIncreasedBuyoutPayout = new int[]
        {
            (int)0,
            (int)0,
            (int)0,
            (int)0,
            (int)0,
            (int)0,
            (int)0,
            (int)100,
            (int)200,
            (int)500,
            (int)1000,
        };

        // Photo on the blog
        [Tunable, TunableComment("Range 0-1: Min percentage of current follows that will like a photo when uploaded.")]
        public static float kMinPercentFollowersLikePhoto = 0.03f;
        /// <summary>
        /// AddPhotoToBlog multiplies the follower count by a random fraction between these and
        /// floors it; 2000 followers at a fraction of 0.1 gives 200 likes.
        /// </summary>
        [Tunable, TunableComment("Range 0-1: Max percentage of current follows that will like a photo when uploaded.")]
        public static float kMaxPercentFollowersLikePhoto = 0.75f;

        // blog ticker effects
        [Tunable, TunableComment("Range: Int 1+ : Number of general purpose ticker strings.  Entered as Gameplay/Miscellaneous/SmartPhoneApps:TickerGeneral_N")]
        public static int kNumGeneralTickerStrings = 4;
        /// <summary>
        /// Theme ticker strings are added only when the blog type is Personal, Reviewer or News;
        /// each index from 0 to count minus one must exist in the string table.
        /// </summary>
        [Tunable, TunableComment("Range: Int 1+ : Number of personal blog ticker strings.  Entered as Gameplay/Miscellaneous/SmartPhoneApps:Ticker(Theme)_N")]
        public static int kNumThemeTickerStrings = 3;

        /// <summary>
        /// Scale range of the follower pip effect, interpolated from the camera's current zoom
        /// between its regular zoom limits.
        /// </summary>
        [Tunable, TunableComment("The minimum value for the scaler on the PIPs effects based on Camera Distance")]
        public static float kMinScalerForPIPs = 1.0f;
        [Tunable, TunableComment("The maximum value for the scaler on the PIPs effects based on Camera Distance")]
        public static float kMaxScalerForPIPs = 6.0f;

        /// <summary>
        /// Prefixes joined with ":" and a name by the LocalizeString helpers below.
        /// </summary>
        private const string sLocalizationKey = "Gameplay/Skills/SocialNetworking";
        private const string sLTRLocalizationKey = "Gameplay/Excel/Socializing/LTR";
        private const string sLocalizationKey_SmartPhoneApps = "Gameplay/Miscellaneous/SmartPhoneApps";

        // Randomized blog title strings
        private const string kPersonalFluffNameKeyBase = "Gameplay/Blog/Personal/Fluff:Name";
        /// <summary>
        /// Key bases that get a random numeric suffix; Fluff keys open a post title and Topic keys
        /// open a blog title.
        /// </summary>
        private const string kPersonalTopicNameKeyBase = "Gameplay/Blog/Personal/Topics:Name";
        private const string kReviewerFluffNameKeyBase = "Gameplay/Blog/Reviewer/Fluff:Name";
        private const string kReviewerTopicNameKeyBase = "Gameplay/Blog/Reviewer/Topics:Name";
        private const string kNewsFluffNameKeyBase = "Gameplay/Blog/News/Fluff:Name";
        private const string kNewsTopicNameKeyBase = "Gameplay/Blog/News/Topics:Name";

        // clamp values for the influence skill gain modifier based on followers
        private const float kMinModsForGPETools = -1.0f;
        /// <summary>
        /// Clamp for the influence skill gain factor computed in ModifierForInfluenceSkills; at the
        /// default divisor the upper limit is hit at 40000 followers.
        /// </summary>
        private const float kMaxModsForGPETools = 2.0f;

        /// <summary>
        /// Property keys for ExportContent and ImportContent. Each must be distinct, and changing
        /// one means data written under the old key is no longer found and the field falls back to
        /// its default.
        /// </summary>
        const uint kHashSocialNetworkingSkill = 4216680934;
        const uint kHashNumberOfFollowers = 59477198;
        const uint kHighestNumberOfFollowers = 2152944607;
        const uint kMostFollowersGainedFromBlogPost = 2835244743;
        const uint kTotalMoneyEarnedFromDonationsBuyouts = 1586869083;
        const uint kTotalNumberOfFiveStarBlogsWritten = 3667527509;
        const uint kTotalNumberOfNewSimsMetViaSimFinderApp = 3751547169;
        const uint kRelationshipStranger = 919560542;
        const uint kRelationshipAcquaintance = 2939128176;
        const uint kRelationshipDisliked = 2210086456;
        const uint kRelationshipFriend = 825600865;
        const uint kRelationshipGoodFriend = 4171950767;
        const uint kRelationshipBestFriend = 2166136261;
        const uint kRelationshipRomanticInterest = 2447006259;
        const uint kRelationshipEnemy = 2946644438;
        const uint kRelationshipPartner = 2401121888;
        const uint kBaronBlogs = 3342257624;
        const uint kProfessionalGreetings = 3377987027;
        const uint kMatchmaker = 1275129561;
        const uint kFiveStarBlogsSold = 4094396041;
        const uint kCurrentBlogType = 205282135;
        const uint kCurrentBlogTitle = 3548104587;
        const uint kIsCustomTitle = 581029021;
        const uint kNumberOfFollowers = 2793027229;
        const uint kLastNumberOfFollowers = 1018351309;
        const uint kDeltaFollowers = 3562079295;
        const uint kRecentPosts1 = 350216298;
        const uint kRecentPosts2 = 1181632236;
        const uint kRecentPosts3 = 1181632237;
        const uint kRecentFollowers1 = 806656158;
        const uint kRecentFollowers2 = 1315717256;
        const uint kRecentFollowers3 = 1315717257;
        const uint kNoPostTickCount = 2187606945;
        const uint kBlogEverReachedFiveStars = 41439745;
        const uint kAskFollowersIncreasedDonationChance = 4167536282;
        const uint kMailBoxHasDonation = 598238822;
        const uint kMailBoxHasBuyoutOffer = 787881946;
        const uint kInfluenceNerdSkillModifier = 1634252264;
        const uint kInfluenceRebelSkillModifier = 453254573;
        const uint kInfluenceSocialiteSkillModifier = 1735044212;
        const uint kBloggedOutChanceTimerAdditions = 973653922;
        const uint kBloggedOutTimerRunning = 2045730344;
        const uint kCurrentBlogAboutTopic = 3241018011;
        const uint kBlogPhotos = 926518887;

		/// <summary>
		/// Data
		/// </summary>
		private uint mNumberOfFollowers;

        // LTR relationship data
        private Dictionary<LongTermRelationshipTypes, uint> mRelationShipStatusSetWithTransmorgrifier = new Dictionary<LongTermRelationshipTypes, uint>();
        /// <summary>
        /// Derived from the counts above by CreateMostOftenTransmorgrifiedRelationshipList and not
        /// saved; OnLoadFixup rebuilds it.
        /// </summary>
        private List<LongTermRelationshipTypes> mMostOftenTransmorgrifiedRelationshipStatus = new List<LongTermRelationshipTypes>();

        // blog stats: Blog Baron, Professional Greeter, Blog Match Maker
        private uint mTotalNumberOfFiveStarBlogsSold;
        /// <summary>
        /// Lifetime statistics shown in the skill journal through the tracked stat classes;
        /// AddMoneyEarned and AddSimsMetViaSimFinderApp stop their sums at uint.MaxValue.
        /// </summary>
        private uint mHighestNumberOfFollowers;
        private uint mMostFollowersGainedFromBlogPost;
        private uint mTotalSimoleansEarnedFromDonationsBuyouts;
        private uint mTotalNumberOfFiveStarBlogsWritten;
        private uint mTotalNumberOfNewSimsMetViaSimFinderApp;
        private uint mNumberOfBaronBlogs;
        /// <summary>
        /// Copy of the sims-met total, capped at kNumberProfessionalGreetings in
        /// AddSimsMetViaSimFinderApp.
        /// </summary>
        private uint mNumberOfProfessionalGreetings;
        private uint mNumberOfMatchmaker;
        /// <summary>
        /// Backing for the IsNew flags of the three lifetime opportunity objects, which read and
        /// write them through their skill reference.
        /// </summary>
        private bool mBlogBaronIsNew = true;
        private bool mProfessionalGreeterIsNew = true;
        private bool mMatchmakerIsNew = true;
        /// <summary>
        /// Bit set of blog types sold at five stars, filled by BlogCreatedOfType.
        /// </summary>
        private BlogCreationFlags mBlogsCreated;

        /// <summary>
        /// Flags so each type has its own bit and All is their union; BlogCreatedOfType masks with
        /// All and compares the result to All.
        /// </summary>
        [Flags]
        public enum BlogCreationFlags : uint
        {
            None = 0,
            Personal = 1 << 0,
            Reviewer = 1 << 1,
            News = 1 << 2,
            All = Personal | Reviewer | News
        }

        /// <summary>
        /// Journal stat that reads the skill's field each time Description is asked for, so it
        /// shows the current value without being refreshed.
        /// </summary>
        private class HighestNumberOfFollowers : ITrackedStat
        {
            private SocialNetworkingSkill mSkill;
            public HighestNumberOfFollowers(SocialNetworkingSkill skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    return LocalizeString("HighestNumberOfFollowers", new object[] { mSkill.mHighestNumberOfFollowers });
                }
            }
        }
        private class MostFollowersGainedFromBlogPost : ITrackedStat
        {
            private SocialNetworkingSkill mSkill;
            public MostFollowersGainedFromBlogPost(SocialNetworkingSkill skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    return LocalizeString("MostFollowersGainedFromBlogPost", new object[] { mSkill.mMostFollowersGainedFromBlogPost });
                }
            }
        }
        private class TotalMoneyEarnedFromDonationsBuyouts : ITrackedStat
        {
            private SocialNetworkingSkill mSkill;
            public TotalMoneyEarnedFromDonationsBuyouts(SocialNetworkingSkill skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    return LocalizeString("TotalMoneyEarnedFromDonationsBuyouts", new object[] { mSkill.mTotalSimoleansEarnedFromDonationsBuyouts });
                }
            }
        }
        private class TotalNumberOfFiveStarBlogsWritten : ITrackedStat
        {
            private SocialNetworkingSkill mSkill;
            public TotalNumberOfFiveStarBlogsWritten(SocialNetworkingSkill skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    return LocalizeString("TotalNumberOfFiveStarBlogsWritten", new object[] { mSkill.mTotalNumberOfFiveStarBlogsWritten });
                }
            }
        }
        private class TotalNumberOfNewSimsMetViaSimFinderApp : ITrackedStat
        {
            private SocialNetworkingSkill mSkill;
            public TotalNumberOfNewSimsMetViaSimFinderApp(SocialNetworkingSkill skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    return LocalizeString("TotalNumberOfNewSimsMetViaSimFinderApp", new object[] { mSkill.mTotalNumberOfNewSimsMetViaSimFinderApp });
                }
            }
        }
        /// <summary>
        /// Journal stat listing every relationship type tied for the highest transmogrify count.
        /// </summary>
        private class RelationShipStatusSetWithTransmorgrifier : ITrackedStat
        {
            private SocialNetworkingSkill mSkill;
            public RelationShipStatusSetWithTransmorgrifier(SocialNetworkingSkill skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    // An empty list means no type has a count above zero yet, so the undefined LTR
                    // text fills the stat.
                    if (mSkill.mMostOftenTransmorgrifiedRelationshipStatus.Count == 0)
                        return LocalizeString("RelationShipStatusSetWithTransmorgrifier", new object[] { Localization.LocalizeString(sLTRLocalizationKey + ":Undefined") });

                    // The stat text is localized with an empty argument and the type names are
                    // appended after it, each as a space, the name and a comma; two tied types
                    // give the text followed by " Friend, Enemy" once the trailing comma is
                    // trimmed.
                    string descString = LocalizeString("RelationShipStatusSetWithTransmorgrifier", new object[] { "" });
                    foreach (LongTermRelationshipTypes type in mSkill.mMostOftenTransmorgrifiedRelationshipStatus)
                    {
                        descString += " ";
                        descString += LocalizeLTRString(type.ToString());
                        descString += ",";
                    }
                    descString  = descString.TrimEnd(',');

                    return descString;
                }
            }
        }

        /// <summary>
        /// Lifetime opportunity view over the skill's counters; Completed compares the counter with
        /// the matching tunable at the moment it is read.
        /// </summary>
        private class BlogBaron : ILifetimeOpportunity
        {
            private SocialNetworkingSkill mSkill;
            public BlogBaron(SocialNetworkingSkill skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get
                {
                    return LocalizeString("BlogBaronTitle", new object[] { });
                }
            }
            public string RewardDescription
            {
                get
                {
                    return LocalizeString("BlogBaronDescription", new object[] {kNumberBlogBaron });
                }
            }
            public string AchievedDescription
            {
                get
                {
                    return LocalizeString("BlogBaronAchieved", new object[] { mSkill.mSkillOwner });
                }
            }
            public bool Completed
            {
                get
                {
                    return mSkill.IsBlogBaron();
                }
            }
            public bool IsNew
            {
                get
                {
                    return mSkill.mBlogBaronIsNew;
                }
                set
                {
                    mSkill.mBlogBaronIsNew = value;
                }
            }
        }
        private class ProfessionalGreeter : ILifetimeOpportunity
        {
            private SocialNetworkingSkill mSkill;
            public ProfessionalGreeter(SocialNetworkingSkill skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get
                {
                    return LocalizeString("ProfessionalGreeterTitle", new object[] { });
                }
            }
            public string RewardDescription
            {
                get
                {
                    return LocalizeString("ProfessionalGreeterDescription", new object[] { kNumberProfessionalGreetings });
                }
            }
            public string AchievedDescription
            {
                get
                {
                    return LocalizeString("ProfessionalGreeterAchieved", new object[] { mSkill.mSkillOwner });
                }
            }
            public bool Completed
            {
                get
                {
                    return mSkill.IsProfessionalGreeter();
                }
            }
            public bool IsNew
            {
                get
                {
                    return mSkill.mProfessionalGreeterIsNew;
                }
                set
                {
                    mSkill.mProfessionalGreeterIsNew = value;
                }
            }
        }
        private class MatchMaker : ILifetimeOpportunity
        {
            private SocialNetworkingSkill mSkill;
            public MatchMaker(SocialNetworkingSkill skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get
                {
                    return LocalizeString("MatchMakerTitle", new object[] { });
                }
            }
            public string RewardDescription
            {
                get
                {
                    return LocalizeString("MatchMakerDescription", new object[] { kNumberMatchmaker });
                }
            }
            public string AchievedDescription
            {
                get
                {
                    return LocalizeString("MatchMakerAchieved", new object[] { mSkill.mSkillOwner });
                }
            }
            public bool Completed
            {
                get
                {
                    return mSkill.IsMatchmaker();
                }
            }
            public bool IsNew
            {
                get
                {
                    return mSkill.mMatchmakerIsNew;
                }
                set
                {
                    mSkill.mMatchmakerIsNew = value;
                }
            }
        }

        /// <summary>
        /// Not persisted; null until CreateSkillJournalInfo builds it, and the TrackedStats
        /// property returns whatever is here.
        /// </summary>
        [Persistable(false)]
        private List<ITrackedStat> mTrackedStats;

        [Persistable(false)]
        private List<ILifetimeOpportunity> mLifetimeOpportunities;

        /// <summary>
        /// None means no blog; the value is saved as an Int32 and cast back on import.
        /// </summary>
        private BlogAppTypes mCurrentBlogType = BlogAppTypes.None;
        private string mBlogTitle = string.Empty;
        private bool mIsCustomTitle = false;

        // the tracked followers value (along with decay) is the only real data that goes towards the follower count
        private uint mNumberOfBlogFollowers;
        /// <summary>
        /// Follower count at the last post's notification; CreateTNSOfBlogPost subtracts it from
        /// the current count, so the delta it reports also includes decay losses since that post.
        /// </summary>
        private uint mLastNumberOfFollowers;
        /// <summary>
        /// Signed delta set in CreateTNSOfBlogPost and cleared after the pip effect shows it.
        /// </summary>
        private long mDeltaFollowers;

        /// <summary>
        /// Three-slot history, newest at index 0, shifted by ReOrderRecentPostTitles; the title and
        /// follower arrays pair by index.
        /// </summary>
        private string[] mRecentPosts = new string[] { "", "", "" };
        private int[] mRecentFollowers = new int[3];

        // slow decay timer
        private AlarmHandle mHourlyLostFollowerAlarm = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// Absolute sim clock tick after which the next decay firing adds the not-posting loss.
        /// </summary>
        private long mNoPostTickCount;
        private bool mBlogEverReachedFiveStars;

        // donations from mail
        private float mAskFollowersIncreasedDonationChance;
        /// <summary>
        /// Pending mail flags: a donation is paid and cleared by the mail listener, a buyout offer
        /// is cleared once accepted.
        /// </summary>
        private bool mMailBoxHasDonation;
        private bool mMailBoxHasBuyoutOffer;

        // preserve the manipulation of the skill gain rate for the influence skills, since it has negative values to worry about as well
        private float mInfluenceNerdSkillModifier = Single.NaN;
        /// <summary>
        /// NaN means no modifier from this skill is currently applied for that influence skill;
        /// RemoveOldModifiers subtracts only non-NaN values.
        /// </summary>
        private float mInfluenceRebelSkillModifier = Single.NaN;
        private float mInfluenceSocialiteSkillModifier = Single.NaN;

        // blogged out chance
        private AlarmHandle mBloggedOutChanceAlarm = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// Extra blogged-out percent piled up by posts made while the window is open; the first
        /// post after the window closes resets it to 0.
        /// </summary>
        private float mBloggedOutChanceTimerAdditions;
        private bool mBloggedOutTimerRunning = false;

        /// <summary>
        /// Topic string key stored by the topic listener when a trigger event matches; used for the
        /// next post title while GottaBlogAbout is active.
        /// </summary>
        private string mCurrentBlogAboutTopic = string.Empty;

        // photos for the blog
        private List<BlogPhotoInfo> mBlogPhotos = new List<BlogPhotoInfo>();
        /// <summary>
        /// Object id of the pending pip task, or InvalidObjectGuid when none; ShowFollowersChanged
        /// uses it to keep to one pending task.
        /// </summary>
        private ObjectGuid mShowFollowersChangeTask = ObjectGuid.InvalidObjectGuid;

        // for the dream nodes
        public class BlogTopicData
        {
            /// <summary>
            /// A topic string key and the dream node id whose trigger event marks that topic.
            /// </summary>
            public string mBlogTopic;
            public uint mID;
            public BlogTopicData(string topic, uint id)
            {
                mBlogTopic = topic;
                mID = id;
            }
        }

        /// <summary>
        /// Static, so one topic table serves every sim; filled once by ParseXMLForTopicData and
        /// looked up by the current blog type. mBlogTypes beside it maps each type to its
        /// description key from the same parse.
        /// </summary>
        private static Dictionary<BlogAppTypes, List<BlogTopicData>> mBlogTopics = new Dictionary<BlogAppTypes, List<BlogTopicData>>();

        // Cache the types for efficient use over and over
        private static Dictionary<BlogAppTypes, string> mBlogTypes = new Dictionary<BlogAppTypes, string>();

		/// <summary>
		/// Static Methods
		/// </summary>
		public static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
            // Gendered lookup under the skill's localization prefix.
            return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
		}

        /// <summary>
        /// Read-only views of the private tunables for code outside this class.
        /// </summary>
        public static int LevelChangeBlogType
        {
            get { return kLevelChangeBlogType; }
        }

        public static int SkillGainForPostingBlogs
        {
            get { return kSkillGainForPostingBlogs; }
        }

        public static int SkillRequiredForPersonalBlog
        {
            get { return kSkillRequiredForPersonalBlog; }
        }
        public static int SkillRequiredForReviewerBlog
        {
            get { return kSkillRequiredForReviewerBlog; }
        }
        public static int SkillRequiredForNewsBlog
        {
            get { return kSkillRequiredForNewsBlog; }
        }

        public static float MinFollowerDecreaseFromChangeBlogType
        {
            get { return kMinFollowerDecreaseFromChangeBlogType; }
        }
        public static float MaxFollowerDecreaseFromChangeBlogType
        {
            get { return kMaxFollowerDecreaseFromChangeBlogType; }
        }

        public static float SimFinderSocialNetworkingSkill
        {
            get { return kSimFinderSocialNetworkingSkill; }
        }

        /// <summary>
        /// Looks up relationship type names, keyed by the enum value's ToString.
        /// </summary>
        private static string LocalizeLTRString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLTRLocalizationKey + ":" + name, parameters);
        }

		private static string LocalizeString(string name, params object[] parameters)
		{
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}

        protected static string LocalizeString_SmartPhoneApps(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey_SmartPhoneApps + ":" + name, parameters);
        }

        protected static string LocalizeString_SmartPhoneApps(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey_SmartPhoneApps + ":" + name, parameters);
        }

        /// <summary>
        /// Grants a cell phone when the sim has no IPhoneSmart, then unlocks skins.
        /// UnlockPhoneSkins does its own inventory lookup, so skins apply only if a smart phone is
        /// in the inventory after the grant.
        /// </summary>
        public void GrantUnlockObjects()
        {
            IPhoneSmart cellPhone = null;
            if (mSkillOwner != null)
            {
                if (mSkillOwner.CreatedSim != null)
                {
                    cellPhone = mSkillOwner.CreatedSim.Inventory.Find<IPhoneSmart>();
                    if (cellPhone == null)
                    {
                        mSkillOwner.CreatedSim.GrantCellPhone(false, false);
                    }
                }
            }

            UnlockPhoneSkins();
        }

        /// <summary>
        /// Unlocks every skin earned up to the current level on each call; the tiers are
        /// cumulative, so level 6 unlocks eight skins, and levels 4 and 7 add none. Returns without
        /// doing anything when no owner, sim or smart phone is found.
        /// </summary>
        private void UnlockPhoneSkins()
        {
            IPhoneSmart cellPhone = null;
            if (mSkillOwner != null)
            {
                if (mSkillOwner.CreatedSim != null)
                {
                    cellPhone = mSkillOwner.CreatedSim.Inventory.Find<IPhoneSmart>();
                }
            }

            if (cellPhone == null)
                return;

            if (SkillLevel >= 2)
            {
                cellPhone.UnlockPhoneSkin(PhoneSkins.FrostyWhite);
                cellPhone.UnlockPhoneSkin(PhoneSkins.JungleGreen);
            }
            if (SkillLevel >= 3)
            {
                cellPhone.UnlockPhoneSkin(PhoneSkins.SkyBlue);
                cellPhone.UnlockPhoneSkin(PhoneSkins.CherryRed);
            }
            if (SkillLevel >= 5)
            {
                cellPhone.UnlockPhoneSkin(PhoneSkins.Zebra);
                cellPhone.UnlockPhoneSkin(PhoneSkins.Gnome);
            }
            if (SkillLevel >= 6)
            {
                cellPhone.UnlockPhoneSkin(PhoneSkins.Dragon);
                cellPhone.UnlockPhoneSkin(PhoneSkins.CuteKittyPink);
            }
            if (SkillLevel >= 8)
            {
                cellPhone.UnlockPhoneSkin(PhoneSkins.LaserShow);
                cellPhone.UnlockPhoneSkin(PhoneSkins.GoldenBling);
            }
            if (SkillLevel >= 9)
            {
                cellPhone.UnlockPhoneSkin(PhoneSkins.Mahogany);
                cellPhone.UnlockPhoneSkin(PhoneSkins.UnderWater);
            }
            if (SkillLevel >= 10)
            {
                cellPhone.UnlockPhoneSkin(PhoneSkins.SpaceOpera);
                cellPhone.UnlockPhoneSkin(PhoneSkins.GoldenBling);
                cellPhone.UnlockPhoneSkin(PhoneSkins.PlumbBob);
            }
        }

        /// <summary>
        /// Same value as NumberOfFollowers and GetBlogFollowers.
        /// </summary>
        public uint GetTotalFollowers()
        {
            return mNumberOfFollowers;
        }

        /// <summary>
        /// Counts a five-star blog; GetCurrentStarRating calls this once per blog when it first
        /// reaches ten half-stars.
        /// </summary>
        public void AddFiveStarBlog()
        {
            ++mTotalNumberOfFiveStarBlogsWritten;
            EventTracker.SendEvent(EventTypeId.kFiveStarBlogger, mSkillOwner.CreatedSim);
        }

        public uint GetTotalNumberOfFiveStarBlogsWritten()
        {
            return mTotalNumberOfFiveStarBlogsWritten;
        }

        /// <summary>
        /// Sums in ulong and clamps to uint.MaxValue, so the stat saturates instead of wrapping.
        /// Example: 4294967000 + 500 exceeds the maximum and stores 4294967295.
        /// </summary>
        public void AddMoneyEarned(uint simoleansEarned)
        {
            ulong SumSimoleans = ((ulong)mTotalSimoleansEarnedFromDonationsBuyouts + simoleansEarned);
            if (SumSimoleans < uint.MaxValue)
            {
                mTotalSimoleansEarnedFromDonationsBuyouts = (uint)SumSimoleans;
            }
            else
            {
                mTotalSimoleansEarnedFromDonationsBuyouts = uint.MaxValue;
            }
        }

        public void AddSimsMetViaSimFinderApp()
        {
            AddSimsMetViaSimFinderApp(1u);
        }

        /// <summary>
        /// Saturating add like AddMoneyEarned; the greeter count then mirrors the total but stops
        /// at kNumberProfessionalGreetings, 15 by default.
        /// </summary>
        public void AddSimsMetViaSimFinderApp(uint simsMet)
        {
            ulong SumSims = ((ulong)mTotalNumberOfNewSimsMetViaSimFinderApp + simsMet);
            if (SumSims < uint.MaxValue)
            {
                mTotalNumberOfNewSimsMetViaSimFinderApp = (uint)SumSims;
            }
            else
            {
                mTotalNumberOfNewSimsMetViaSimFinderApp = uint.MaxValue;
            }

            // Capping keeps the greeter counter at the target, which is enough for
            // IsProfessionalGreeter's >= test.
            mNumberOfProfessionalGreetings = mTotalNumberOfNewSimsMetViaSimFinderApp;
            if (mNumberOfProfessionalGreetings > kNumberProfessionalGreetings)
            {
                mNumberOfProfessionalGreetings = (uint)kNumberProfessionalGreetings;
            }

            // Send Event for getting a new sim from the sim finder
            EventTracker.SendEvent(EventTypeId.kAppMeetSim, SkillOwner.CreatedSim);
        }

        /// <summary>
        /// Counts one transmogrify for the given type, refreshes the most-often list and sends the
        /// event naming both sims. Types not seeded by PopulateLTRDictionary are ignored and send
        /// no event.
        /// </summary>
        public void AddTransmorgrifiedRelationship(LongTermRelationshipTypes addedRelationship, SimDescription a, SimDescription b)
        {
            // increment the count, or add new one based on known ones
            if (mRelationShipStatusSetWithTransmorgrifier.ContainsKey(addedRelationship))
            {
                mRelationShipStatusSetWithTransmorgrifier[addedRelationship]++;

                // determine who ever has the most hits and list that one
                CreateMostOftenTransmorgrifiedRelationshipList();

                EventTracker.SendEvent(new TransmogrifyEvent(SkillOwner.CreatedSim, a, b));
            }
        }

        /// <summary>
        /// Counts every sale toward Blog Baron; five-star sales also count separately and mark the
        /// blog type through BlogCreatedOfType, which reads CurrentBlogType, so this must run
        /// before the type is cleared.
        /// </summary>
        public void AddBlogSold(bool isFiveStar)
        {
             ++mNumberOfBaronBlogs;

             if (isFiveStar)
             {
                 ++mTotalNumberOfFiveStarBlogsSold;
                 BlogCreatedOfType();
             }
        }

        public void AddMatchmaker()
        {
            ++mNumberOfMatchmaker;
        }

        public uint GetTotalFiveStarBlogsSold()
        {
            return mTotalNumberOfFiveStarBlogsSold;
        }

        /// <summary>
        /// Compared against the tunables at read time, so a retuned target changes the result
        /// without touching the counters.
        /// </summary>
        public bool IsBlogBaron()
        {
            return (mNumberOfBaronBlogs >= kNumberBlogBaron);
        }

        public bool IsProfessionalGreeter()
        {
            return (mNumberOfProfessionalGreetings >= kNumberProfessionalGreetings);
        }

        public bool IsMatchmaker()
        {
            return (mNumberOfMatchmaker >= kNumberMatchmaker);
        }

        /// <summary>
        /// Null until CreateSkillJournalInfo has run; the list is rebuilt there, not saved.
        /// </summary>
        public override List<ITrackedStat> TrackedStats
        {
            get
            {
                return mTrackedStats;
            }
        }

        public override List<ILifetimeOpportunity> LifetimeOpportunities
        {
            get
            {
                return mLifetimeOpportunities;
            }
        }

        /// <summary>
        /// Builds fresh stat and opportunity objects that each hold a reference to this skill;
        /// calling it again replaces both lists with new objects.
        /// </summary>
        public override void CreateSkillJournalInfo()
        {
            mTrackedStats = new List<ITrackedStat>();
            mTrackedStats.Add(new HighestNumberOfFollowers(this));
            mTrackedStats.Add(new MostFollowersGainedFromBlogPost(this));
            mTrackedStats.Add(new TotalMoneyEarnedFromDonationsBuyouts(this));
            mTrackedStats.Add(new TotalNumberOfFiveStarBlogsWritten(this));
            mTrackedStats.Add(new TotalNumberOfNewSimsMetViaSimFinderApp(this));
            mTrackedStats.Add(new RelationShipStatusSetWithTransmorgrifier(this));

            mLifetimeOpportunities = new List<ILifetimeOpportunity>();
            mLifetimeOpportunities.Add(new BlogBaron(this));
            mLifetimeOpportunities.Add(new ProfessionalGreeter(this));
            mLifetimeOpportunities.Add(new MatchMaker(this));
        }

        /// <summary>
        /// Methods
        /// </summary>
        ///
        public override uint GetSkillHash()
        {
            // Identifies this skill's data in exported content.
            return kHashSocialNetworkingSkill;
        }

        /// <summary>
        /// Writes the base skill data, then each field under its key, then the photo list as a
        /// child stream. The follower count is written twice, under kHashNumberOfFollowers and
        /// kNumberOfFollowers. Each relationship count is read by indexer, so all nine seeded types
        /// must still be in the dictionary.
        /// </summary>
        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            base.ExportContent(writer);
            writer.WriteUint32(kHashNumberOfFollowers, mNumberOfFollowers);
            writer.WriteUint32(kHighestNumberOfFollowers, mHighestNumberOfFollowers);
            writer.WriteUint32(kMostFollowersGainedFromBlogPost, mMostFollowersGainedFromBlogPost);
            writer.WriteUint32(kTotalMoneyEarnedFromDonationsBuyouts, mTotalSimoleansEarnedFromDonationsBuyouts);
            writer.WriteUint32(kTotalNumberOfFiveStarBlogsWritten, mTotalNumberOfFiveStarBlogsWritten);
            writer.WriteUint32(kTotalNumberOfNewSimsMetViaSimFinderApp, mTotalNumberOfNewSimsMetViaSimFinderApp);
            writer.WriteUint32(kRelationshipStranger, mRelationShipStatusSetWithTransmorgrifier[LongTermRelationshipTypes.Stranger]);
            writer.WriteUint32(kRelationshipAcquaintance, mRelationShipStatusSetWithTransmorgrifier[LongTermRelationshipTypes.Acquaintance]);
            writer.WriteUint32(kRelationshipDisliked, mRelationShipStatusSetWithTransmorgrifier[LongTermRelationshipTypes.Dislike]);
            writer.WriteUint32(kRelationshipFriend, mRelationShipStatusSetWithTransmorgrifier[LongTermRelationshipTypes.Friend]);
            writer.WriteUint32(kRelationshipGoodFriend, mRelationShipStatusSetWithTransmorgrifier[LongTermRelationshipTypes.GoodFriend]);
            writer.WriteUint32(kRelationshipBestFriend, mRelationShipStatusSetWithTransmorgrifier[LongTermRelationshipTypes.BestFriend]);
            writer.WriteUint32(kRelationshipRomanticInterest, mRelationShipStatusSetWithTransmorgrifier[LongTermRelationshipTypes.RomanticInterest]);
            writer.WriteUint32(kRelationshipEnemy, mRelationShipStatusSetWithTransmorgrifier[LongTermRelationshipTypes.Enemy]);
            writer.WriteUint32(kRelationshipPartner, mRelationShipStatusSetWithTransmorgrifier[LongTermRelationshipTypes.Partner]);
            writer.WriteUint32(kBaronBlogs, mNumberOfBaronBlogs);
            writer.WriteUint32(kProfessionalGreetings, mNumberOfProfessionalGreetings);
            writer.WriteUint32(kMatchmaker, mNumberOfMatchmaker);
            writer.WriteUint32(kFiveStarBlogsSold, mTotalNumberOfFiveStarBlogsSold);
            // The blog type goes out as its Int32 value.
            writer.WriteInt32(kCurrentBlogType, (Int32)mCurrentBlogType);
            writer.WriteString(kCurrentBlogTitle, mBlogTitle);
            writer.WriteBool(kIsCustomTitle, mIsCustomTitle);
            writer.WriteUint32(kNumberOfFollowers, mNumberOfFollowers);
            writer.WriteUint32(kLastNumberOfFollowers, mLastNumberOfFollowers);
            writer.WriteInt64(kDeltaFollowers, mDeltaFollowers);
            writer.WriteString(kRecentPosts1, mRecentPosts[0]);
            writer.WriteString(kRecentPosts2, mRecentPosts[1]);
            writer.WriteString(kRecentPosts3, mRecentPosts[2]);
            writer.WriteInt32(kRecentFollowers1, mRecentFollowers[0]);
            writer.WriteInt32(kRecentFollowers2, mRecentFollowers[1]);
            writer.WriteInt32(kRecentFollowers3, mRecentFollowers[2]);
            writer.WriteInt64(kNoPostTickCount, mNoPostTickCount);
            writer.WriteBool(kBlogEverReachedFiveStars, mBlogEverReachedFiveStars);
            writer.WriteFloat(kAskFollowersIncreasedDonationChance, mAskFollowersIncreasedDonationChance);
            writer.WriteBool(kMailBoxHasDonation, mMailBoxHasDonation);
            writer.WriteBool(kMailBoxHasBuyoutOffer, mMailBoxHasBuyoutOffer);
            writer.WriteFloat(kInfluenceNerdSkillModifier, mInfluenceNerdSkillModifier);
            writer.WriteFloat(kInfluenceRebelSkillModifier, mInfluenceRebelSkillModifier);
            writer.WriteFloat(kInfluenceSocialiteSkillModifier, mInfluenceSocialiteSkillModifier);
            writer.WriteFloat(kBloggedOutChanceTimerAdditions, mBloggedOutChanceTimerAdditions);
            writer.WriteBool(kBloggedOutTimerRunning, mBloggedOutTimerRunning);
            writer.WriteString(kCurrentBlogAboutTopic, mCurrentBlogAboutTopic);

            // Photos go last into a child stream; a null list writes nothing.
            ExportBlogPhotos(resKeyTable, writer, mBlogPhotos, kBlogPhotos);

            return true;
        }

        /// <summary>
        /// Reads each field by key with a default, so a key missing from the stream leaves 0, false
        /// or an empty string. The value under kNumberOfFollowers goes into mNumberOfBlogFollowers,
        /// while the count used everywhere else comes from kHashNumberOfFollowers.
        /// </summary>
        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            base.ImportContent(reader);
            reader.ReadUint32(kHashNumberOfFollowers, out mNumberOfFollowers, 0);
            reader.ReadUint32(kHighestNumberOfFollowers, out mHighestNumberOfFollowers, 0);
            reader.ReadUint32(kMostFollowersGainedFromBlogPost, out mMostFollowersGainedFromBlogPost, 0);
            reader.ReadUint32(kTotalMoneyEarnedFromDonationsBuyouts, out mTotalSimoleansEarnedFromDonationsBuyouts, 0);
            reader.ReadUint32(kTotalNumberOfFiveStarBlogsWritten, out mTotalNumberOfFiveStarBlogsWritten, 0);
            reader.ReadUint32(kTotalNumberOfNewSimsMetViaSimFinderApp, out mTotalNumberOfNewSimsMetViaSimFinderApp, 0);
            // Dictionary entries cannot be passed as out arguments, so each count is read into
            // this temporary and then stored; assigning through the indexer adds the key if it is
            // missing.
            UInt32 tranmog;
            reader.ReadUint32(kRelationshipStranger, out tranmog, 0);
            mRelationShipStatusSetWithTransmorgrifier[LongTermRelationshipTypes.Stranger] = tranmog;
            reader.ReadUint32(kRelationshipAcquaintance, out tranmog, 0);
            mRelationShipStatusSetWithTransmorgrifier[LongTermRelationshipTypes.Acquaintance] = tranmog;
            reader.ReadUint32(kRelationshipDisliked, out tranmog, 0);
            mRelationShipStatusSetWithTransmorgrifier[LongTermRelationshipTypes.Dislike] = tranmog;
            reader.ReadUint32(kRelationshipFriend, out tranmog, 0);
            mRelationShipStatusSetWithTransmorgrifier[LongTermRelationshipTypes.Friend] = tranmog;
            reader.ReadUint32(kRelationshipGoodFriend, out tranmog, 0);
            mRelationShipStatusSetWithTransmorgrifier[LongTermRelationshipTypes.GoodFriend] = tranmog;
            reader.ReadUint32(kRelationshipBestFriend, out tranmog, 0);
            mRelationShipStatusSetWithTransmorgrifier[LongTermRelationshipTypes.BestFriend] = tranmog;
            reader.ReadUint32(kRelationshipRomanticInterest, out tranmog, 0);
            mRelationShipStatusSetWithTransmorgrifier[LongTermRelationshipTypes.RomanticInterest] = tranmog;
            reader.ReadUint32(kRelationshipEnemy, out tranmog, 0);
            mRelationShipStatusSetWithTransmorgrifier[LongTermRelationshipTypes.Enemy] = tranmog;
            reader.ReadUint32(kRelationshipPartner, out tranmog, 0);
            mRelationShipStatusSetWithTransmorgrifier[LongTermRelationshipTypes.Partner] = tranmog;
            reader.ReadUint32(kBaronBlogs, out mNumberOfBaronBlogs, 0);
            reader.ReadUint32(kProfessionalGreetings, out mNumberOfProfessionalGreetings, 0);
            reader.ReadUint32(kMatchmaker, out mNumberOfMatchmaker, 0);
            reader.ReadUint32(kFiveStarBlogsSold, out mTotalNumberOfFiveStarBlogsSold, 0);
            // ReadInt32 needs an int variable, so the type is read here and cast; a number with no
            // matching enum name is kept as it is.
            int tempBlogType = 0;
            reader.ReadInt32(kCurrentBlogType, out tempBlogType, 0);
            mCurrentBlogType = (BlogAppTypes)tempBlogType;
            reader.ReadString(kCurrentBlogTitle, out mBlogTitle, "");
            reader.ReadBool(kIsCustomTitle, out mIsCustomTitle, false);
            reader.ReadUint32(kNumberOfFollowers, out mNumberOfBlogFollowers, 0);
            reader.ReadUint32(kLastNumberOfFollowers, out mLastNumberOfFollowers, 0);
            reader.ReadInt64(kDeltaFollowers, out mDeltaFollowers, 0);
            reader.ReadString(kRecentPosts1, out mRecentPosts[0], "");
            reader.ReadString(kRecentPosts2, out mRecentPosts[1], "");
            reader.ReadString(kRecentPosts3, out mRecentPosts[2], "");
            reader.ReadInt32(kRecentFollowers1, out mRecentFollowers[0], 0);
            reader.ReadInt32(kRecentFollowers2, out mRecentFollowers[1], 0);
            reader.ReadInt32(kRecentFollowers3, out mRecentFollowers[2], 0);
            reader.ReadInt64(kNoPostTickCount, out mNoPostTickCount, 0);
            reader.ReadBool(kBlogEverReachedFiveStars, out mBlogEverReachedFiveStars, false);
            reader.ReadFloat(kAskFollowersIncreasedDonationChance, out mAskFollowersIncreasedDonationChance, 0);
            reader.ReadBool(kMailBoxHasDonation, out mMailBoxHasDonation, false);
            reader.ReadBool(kMailBoxHasBuyoutOffer, out mMailBoxHasBuyoutOffer, false);
            // A missing key gives 0 here rather than the NaN the fields start with, so
            // RemoveOldModifiers would then subtract 0 for any influence skill the sim has.
            reader.ReadFloat(kInfluenceNerdSkillModifier, out mInfluenceNerdSkillModifier, 0);
            reader.ReadFloat(kInfluenceRebelSkillModifier, out mInfluenceRebelSkillModifier, 0);
            reader.ReadFloat(kInfluenceSocialiteSkillModifier, out mInfluenceSocialiteSkillModifier, 0);
            reader.ReadFloat(kBloggedOutChanceTimerAdditions, out mBloggedOutChanceTimerAdditions, 0);
            reader.ReadBool(kBloggedOutTimerRunning, out mBloggedOutTimerRunning, false);
            reader.ReadString(kCurrentBlogAboutTopic, out mCurrentBlogAboutTopic, "");

            // Photos are appended to the existing list; ImportBlogPhotos creates one only if it is
            // null.
            ImportBlogPhotos(resKeyTable, reader, ref mBlogPhotos, kBlogPhotos);

            return true;
        }

        /// <summary>
        /// Wraps the photo writer in a child stream keyed by hashVal; AdoptChild and CommitChild
        /// bracket the export so the child data lands under that key.
        /// </summary>
        private bool ExportBlogPhotos(ResKeyTable resKeyTable, IPropertyStreamWriter writer, List<BlogPhotoInfo> photos, uint hashVal)
        {
            if (photos == null)
            {
                return true;
            }

            BlogPhotoPropertyStreamWriter writerChild = new BlogPhotoPropertyStreamWriter();
            writer.AdoptChild(hashVal, writerChild);
            bool result = writerChild.Export(resKeyTable, photos);
            writer.CommitChild();
            return result;
        }

        /// <summary>
        /// Mirror of ExportBlogPhotos; the reader's Import returns false on a missing stream or a
        /// version above 0, leaving the list as it was.
        /// </summary>
        private bool ImportBlogPhotos(ResKeyTable resKeyTable, IPropertyStreamReader reader, ref List<BlogPhotoInfo> photos, uint hashVal)
        {
            BlogPhotoPropertyStreamReader readerChild = new BlogPhotoPropertyStreamReader();
            reader.AdoptChild(hashVal, readerChild);
            bool result = readerChild.Import(resKeyTable, ref photos);
            return result;
        }

        /// <summary>
        /// Copies this skill's saved state from the skill passed in, after the base merge. The
        /// transmogrify counts and photo list are copied into new containers; the cast expects a
        /// SocialNetworkingSkill.
        /// </summary>
        public override void MergeTravelData(Skill skill)
        {
            base.MergeTravelData(skill);

            SocialNetworkingSkill merge = skill as SocialNetworkingSkill;

            // unique stats information, including relationships, greetings and blog things
            mNumberOfFollowers = merge.mNumberOfFollowers;
            mHighestNumberOfFollowers = merge.mHighestNumberOfFollowers;
            mMostFollowersGainedFromBlogPost = merge.mMostFollowersGainedFromBlogPost;
            mTotalSimoleansEarnedFromDonationsBuyouts = merge.mTotalSimoleansEarnedFromDonationsBuyouts;
            mTotalNumberOfFiveStarBlogsWritten = merge.mTotalNumberOfFiveStarBlogsWritten;
            mTotalNumberOfNewSimsMetViaSimFinderApp = merge.mTotalNumberOfNewSimsMetViaSimFinderApp;
            mRelationShipStatusSetWithTransmorgrifier = new Dictionary<LongTermRelationshipTypes, uint>(merge.mRelationShipStatusSetWithTransmorgrifier);
            mNumberOfBaronBlogs = merge.mNumberOfBaronBlogs;
            mNumberOfProfessionalGreetings = merge.mNumberOfProfessionalGreetings;
            mNumberOfMatchmaker = merge.mNumberOfMatchmaker;
            mTotalNumberOfFiveStarBlogsSold = merge.mTotalNumberOfFiveStarBlogsSold;
            mBlogTitle = merge.CurrentBlogTitle;
            mIsCustomTitle = merge.IsCustomTitle;
            mNumberOfBlogFollowers = merge.mNumberOfBlogFollowers;
            mLastNumberOfFollowers = merge.mLastNumberOfFollowers;
            mDeltaFollowers = merge.DeltaFollowers;
            // GetRecentPostTitles and GetRecentPostFollowers return the other skill's arrays
            // themselves, so after this both skills refer to the same two arrays.
            mRecentPosts = merge.GetRecentPostTitles();
            mRecentFollowers = merge.GetRecentPostFollowers();
            mNoPostTickCount = merge.mNoPostTickCount;
            mBlogEverReachedFiveStars = merge.mBlogEverReachedFiveStars;
            mAskFollowersIncreasedDonationChance = merge.mAskFollowersIncreasedDonationChance;
            mMailBoxHasDonation = merge.mMailBoxHasDonation;
            mMailBoxHasBuyoutOffer = merge.mMailBoxHasBuyoutOffer;
            mInfluenceNerdSkillModifier = merge.mInfluenceNerdSkillModifier;
            mInfluenceRebelSkillModifier = merge.mInfluenceRebelSkillModifier;
            mInfluenceSocialiteSkillModifier = merge.mInfluenceSocialiteSkillModifier;
            mBloggedOutChanceTimerAdditions = merge.mBloggedOutChanceTimerAdditions;
            mBloggedOutTimerRunning = merge.mBloggedOutTimerRunning;
            mCurrentBlogAboutTopic = merge.mCurrentBlogAboutTopic;
            mBlogPhotos = new List<BlogPhotoInfo>(merge.mBlogPhotos);
        }

        // Verify tuning so that it is correct
        private void VerifyTuning()
        {
        }

        // Initialize the blog app data, listeners and timers
        public void InitBlogApp()
        {
            // Order matters: ParseXMLForTopicData must fill mBlogTopics before AddEventListeners
            // indexes it for all three types. The decay alarm and not-posting window start next.
            ParseXMLForTopicData();
            AddEventListeners();
            StartFollowerDecayTimers();

            // The running flag is saved but the alarm handle is not, so an open blogged-out window
            // is reopened here with a fresh random length.
            if (mBloggedOutTimerRunning == true)
            {
                SetBloggedOutAlarm();
            }
        }

        /// <summary>
        /// Plain accessor; setting the type triggers nothing else.
        /// </summary>
        public BlogAppTypes CurrentBlogType
        {
            get { return mCurrentBlogType; }
            set { mCurrentBlogType = value; }
        }

        public string CurrentBlogTitle 
        {
            get { return mBlogTitle; }
            set { mBlogTitle = value; }
        }

        /// <summary>
        /// Write-only: overwrites the newest post title in slot 0 without shifting the history.
        /// </summary>
        public string CustomBlogPost
        {
            set { mRecentPosts[0] = value; }
        }

        public bool IsCustomTitle 
        { 
            get { return mIsCustomTitle; }
            set { mIsCustomTitle = value; }
        }

        public string CurrentBlogAboutTopic
        {
            get { return mCurrentBlogAboutTopic; }
        }

        public uint NumberOfFollowers
        {
            get { return mNumberOfFollowers; }
        }

        public long DeltaFollowers
        {
            get { return mDeltaFollowers; }
        }
        
        public float AskFollowersIncreasedDonationChance
        {
            set { mAskFollowersIncreasedDonationChance = value; }
        }

        public bool MailBoxHasDonation
        {
            get { return mMailBoxHasDonation; }
            set { mMailBoxHasDonation = value; }
        }

        public bool MailBoxHasBuyoutOffer
        {
            get { return mMailBoxHasBuyoutOffer; }
            set { mMailBoxHasBuyoutOffer = value; }
        }

        /// <summary>
        /// Uses the current blog type.
        /// </summary>
        public string GetBlogTypeDescription()
        {
            return GetBlogTypeDescription(mCurrentBlogType);
        }

        /// <summary>
        /// Returns the localized description recorded for the type during parsing, or an empty
        /// string before parsing or for None.
        /// </summary>
        public string GetBlogTypeDescription(BlogAppTypes type)
        {
            if (mBlogTypes.ContainsKey(type))
            {
                return LocalizeString_SmartPhoneApps(mBlogTypes[type]);
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Sets a random blog title: a topic-name prefix for the type plus a random topic. The
        /// topic is drawn from mBlogTopics[type] before the switch, so the type must already be a
        /// key there.
        /// </summary>
        public void SetRandomizedBlogTitle(BlogAppTypes type)
        {
            BlogTopicData chosenTopic = RandomUtil.GetRandomObjectFromList(mBlogTopics[type]);
            switch (type)
            {
                case BlogAppTypes.Personal:
                    // The prefix key is the topic-name base with a random number appended,
                    // followed by a space and the localized topic.
                    mBlogTitle = GetLocalizedStringFromRandomCountAndKey(kNumberPersonalTopicNames, kPersonalTopicNameKeyBase)  + " " +
                                 LocalizeString_SmartPhoneApps(chosenTopic.mBlogTopic);
                    break;
                case BlogAppTypes.Reviewer:
                    mBlogTitle = GetLocalizedStringFromRandomCountAndKey(kNumberReviewerTopicNames, kReviewerTopicNameKeyBase)  + " " +
                                 LocalizeString_SmartPhoneApps(chosenTopic.mBlogTopic);
                    break;
                case BlogAppTypes.News:
                    mBlogTitle = GetLocalizedStringFromRandomCountAndKey(kNumberNewsTopicNames, kNewsTopicNameKeyBase)  + " " +
                                 LocalizeString_SmartPhoneApps(chosenTopic.mBlogTopic);
                    break;
                default:
                    mBlogTitle = String.Empty;
                    break;
            }
        }
        /// <summary>
        /// Returns the live array, not a copy, so a caller that changes it changes the history.
        /// </summary>
        public string[] GetRecentPostTitles()
        {
            return mRecentPosts;
        }

        public int[] GetRecentPostFollowers()
        {
            return mRecentFollowers;
        }

        /// <summary>
        /// Empties the post history and photos in place; the arrays keep their length of three.
        /// </summary>
        public void ClearBlogData()
        {
            for (int i = 0; i < mRecentPosts.Length; ++i )
            {
                mRecentPosts[i] = String.Empty;
            }
            for (int i = 0; i < mRecentFollowers.Length; ++i)
            {
                mRecentFollowers[i] = 0;
            }

            mBlogPhotos.Clear();
        }

        /// <summary>
        /// Gives a clone its own collections and forgets the alarm handles, pip task and listener,
        /// so InitBlogApp on the clone registers its own listener instead of finding this one's
        /// reference already set.
        /// </summary>
        public void ClearCloneData()
        {
            mRelationShipStatusSetWithTransmorgrifier = new Dictionary<LongTermRelationshipTypes, uint>();
            PopulateLTRDictionary();
            mMostOftenTransmorgrifiedRelationshipStatus = new List<LongTermRelationshipTypes>();
            mRecentPosts = new string[] {"", "", ""};
            mRecentFollowers = new int[3];
            mBlogPhotos = new List<BlogPhotoInfo>();
            sBlogAppEventListener = null;
            mHourlyLostFollowerAlarm = AlarmHandle.kInvalidHandle;
            mBloggedOutChanceAlarm = AlarmHandle.kInvalidHandle;
            mShowFollowersChangeTask = ObjectGuid.InvalidObjectGuid;
        }

        /// <summary>
        /// Shifts in a randomly generated post title.
        /// </summary>
        public void ReOrderRecentPostTitles(int addedFollowers)
        {
            ReOrderRecentPostTitles(addedFollowers, GetRandomizedBlogTitles());
        }

        /// <summary>
        /// Drops the oldest entry: slot 2 takes slot 1, slot 1 takes slot 0 and the new post goes
        /// in slot 0, in the same step for titles and follower changes.
        /// </summary>
        public void ReOrderRecentPostTitles(int addedFollowers, string newPost)
        {
            mRecentPosts[2] = mRecentPosts[1];
            mRecentPosts[1] = mRecentPosts[0];
            mRecentPosts[0] = newPost;

            mRecentFollowers[2] = mRecentFollowers[1];
            mRecentFollowers[1] = mRecentFollowers[0];
            mRecentFollowers[0] = addedFollowers;
        }   

        /// <summary>
        /// Counts reached thresholds in kFollowerStarsThreshold and returns half that count.
        /// Example: 5000 followers reaches 1000, 2500 and 5000, giving 3 and so 1.5 stars. The
        /// first time a blog reaches all ten it also records a five-star blog, once, guarded by
        /// mBlogEverReachedFiveStars.
        /// </summary>
        public float GetCurrentStarRating()
        {
            uint starRating = 0;
            foreach (uint followers in kFollowerStarsThreshold)
            {
                if (mNumberOfFollowers >= followers)
                {
                    ++starRating;
                }
                else
                {
                    break;
                }
            }

            // the first time the blog reaches five stars, record the five star blog
            if (mBlogEverReachedFiveStars == false && starRating == 10)
            {
                // The five-star count goes to the SocialNetworking skill found on the sim, and the
                // flag is set only if that lookup succeeds.
                SocialNetworkingSkill socialSkill = SkillOwner.CreatedSim.SkillManager.GetElement(SkillNames.SocialNetworking) as SocialNetworkingSkill;
                if (socialSkill != null)
                {
                    socialSkill.AddFiveStarBlog();
                    mBlogEverReachedFiveStars = true;
                }
            }

            // returns 0.0 to 5.0 in half star steps
            return ((float)starRating) * 0.5F;
        }

        /// <summary>
        /// Counts quality thresholds reached by the follower change; see kFollowerQualityValues for
        /// worked cases.
        /// </summary>
        public BlogPostQuality GetCurrentPostQuaility(int addedFollowers)
        {
            uint currentQuality = 0;
            foreach (int followerQuality in kFollowerQualityValues)
            {
                if (addedFollowers >= followerQuality)
                {
                    ++currentQuality;
                }
                else
                {
                    break;
                }
            }

            // With six thresholds the count stops at 6, Amazing, so this fallback to Okay applies
            // only if the table is given more entries than the enum has values above Offensive.
            if (currentQuality > (uint)BlogPostQuality.Amazing)
                currentQuality = (uint)BlogPostQuality.Okay;
                
            return (BlogPostQuality)currentQuality;
        }

        /// <summary>
        /// Starts from the base mail chance, adds the bonus for the follower band and the one-time
        /// asked-for bonus, then clears that bonus, so a second call returns less when a bonus was
        /// set.
        /// </summary>
        public float GetCurrentDonationChance()
        {
            float chance = kChanceForDonationFromTheMail;

            uint precedence = 0;
            foreach (uint threshold in kFollowerThresholdIncreasedDonationChance)
            {
                if (mNumberOfFollowers >= threshold)
                {
                    ++precedence;
                }
                else
                {
                    break;
                }
            }

            // The guard skips the band bonus only at uint.MaxValue followers, where all eleven
            // thresholds are reached.
            if (precedence < kFollowerValuesIncreasedDonationChance.Length)
                chance += kFollowerValuesIncreasedDonationChance[precedence];

            chance += mAskFollowersIncreasedDonationChance;
            mAskFollowersIncreasedDonationChance = 0.0f;

            return chance;
        }

        /// <summary>
        /// Raises only the top of the roll; the bottom stays at kMinNumberSimoleansFromDonation.
        /// </summary>
        public int GetCurrentDonationAmount()
        {
            int amount = kMaxNumberSimoleansFromDonation;

            uint precedence = 0;
            foreach (uint threshold in kFollowerThresholdIncreasedDonationPayout)
            {
                if (mNumberOfFollowers >= threshold)
                {
                    ++precedence;
                }
                else
                {
                    break;
                }
            }

            if (precedence < kFollowerValuesIncreasedDonationPayout.Length)
               amount += kFollowerValuesIncreasedDonationPayout[precedence];

            return RandomUtil.GetInt(kMinNumberSimoleansFromDonation, amount);
        }

        /// <summary>
        /// Maps the follower count to a career boost; precedence ends as the index of the highest
        /// threshold reached.
        /// </summary>
        public int GetCurrentCareerBoost()
        {
            int careerBoost = 0;

            int precedence = -1;   // special case, we take the 0'th initial value first, so it is impossible to
                                   // have a starting index of 0.
            foreach (uint threshold in kFollowerThresholdCareerBooster)
            {
                if (mNumberOfFollowers >= threshold)
                {
                    ++precedence;
                }
                else
                {
                    break;
                }
            }

            // A count under 100 leaves precedence at -1 and the boost at 0; at uint.MaxValue all
            // four are reached and index 3 gives 4.
            if ((precedence >= 0) && (precedence < kFollowerValueCareerBooster.Length))
                careerBoost = kFollowerValueCareerBooster[precedence];

            return careerBoost;
        }

        public bool HasEnoughFollowersForOccupationBonus()
        {
            return mNumberOfFollowers >= kMinNumberOfFollowersForBonusCareerChoice;
        }

        /// <summary>
        /// Converts the star rating to an index from 0 to 10; reading the rating can itself record
        /// a first five-star blog.
        /// </summary>
        public int GetStarRatingBuyoutBonus()
        {
            int precedence = (int)Math.Round(GetCurrentStarRating() * 2.0f, MidpointRounding.AwayFromZero); // the index goes up by 1 for each half a star from 1-10 (0.5-5.0).
            if ((precedence >= 0) && (precedence < kStarRatingValuesIncreasedBuyoutPayout.Length))
                return kStarRatingValuesIncreasedBuyoutPayout[precedence];

            return 0;
        }

        /// <summary>
        /// Applies a signed change to the follower count, clamped to 0 and uint.MaxValue, then
        /// recomputes the influence skill gain modifiers and sends the follower-count and star-blog
        /// events. Posts and decay both come through here, so the events go out on losses too.
        /// </summary>
        public void AddBlogFollowers(int addedFollowers)
        {
            // new follower counts
            long sumFollowerNumber = mNumberOfFollowers + addedFollowers;

            // never go below zero, never go over the max
            if (sumFollowerNumber < 0)
            {
                // The sum of a uint and an int is computed as a long, so a loss larger than the
                // count lands below zero here instead of wrapping.
                mNumberOfFollowers = 0;
            }
            else if (sumFollowerNumber < uint.MaxValue)
            {
                mNumberOfFollowers = (uint)sumFollowerNumber;
            }
            else
            {
                mNumberOfFollowers = uint.MaxValue;
            }

            // update the influence skill gains based on followers
            // and has to be done after updating the followers because it uses the mNumberOfFollowers
            ModifierForInfluenceSkills(mNumberOfFollowers);

            // to send out, even if from a buyout, five star blog sold, or remove friends
            EventTracker.SendEvent(new IncrementalEvent(EventTypeId.kBlogHaveFollowers, SkillOwner.CreatedSim, null, mNumberOfFollowers));
            // The incremental event above carries the new total, not the change.
            EventTracker.SendEvent(EventTypeId.kBlogHaveStarBlog, SkillOwner.CreatedSim);
        }

        public uint GetBlogFollowers()
        {
            return mNumberOfFollowers;
        }

        /// <summary>
        /// Picks "Follower" plus the number of thresholds strictly below the count: 1000 followers
        /// gives Follower0, 1001 gives Follower1, 12000 gives Follower3.
        /// </summary>
        public string GetBlogFollowerTooltip()
        {
            String tempName = "Follower";
            int precedence = 0;
            foreach (uint threshold in kFollowerBonusThreshold)
            {
                if (mNumberOfFollowers <= threshold)
                {
                    break;
                }
                ++precedence;
            }
            
            tempName += precedence.ToString();

            // strings
            return LocalizeString_SmartPhoneApps(tempName);
        }

        /// <summary>
        /// Any blog type whose number falls past the name table gets the first background.
        /// </summary>
        public ResourceKey GetBlogBackgroundImage(BlogAppTypes type)
        {
            String tempName = kBackgroundNames[0];
            if ((int)type < kBackgroundNames.Length)
            {
                tempName = kBackgroundNames[(int)type];
            }

            return ResourceKey.CreatePNGKey(tempName, ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame));
        }

        /// <summary>
        /// Builds one post's follower change: the base roll widened by skill level, then traits,
        /// influence skill, blogged-out handling and writing or journalism bonuses, in that order.
        /// A negative total is clamped so the count falls to 0 at most; the change is applied, the
        /// highest-followers and best-gain stats are updated, the decay and blogged-out timers
        /// restart and the post notification goes out. Returns the change actually applied.
        /// </summary>
        public int AddFollowersFromPost()
        {
            int minChangePerPost = kMinNumberNewFollowersFromPost;
            int maxChangePerPost = kMaxNumberNewFollowersFromPost;

            // find skill multiplier
            SocialNetworkingSkill socialSkill = SkillOwner.CreatedSim.SkillManager.GetElement(SkillNames.SocialNetworking) as SocialNetworkingSkill;
            // The skill level indexes the per-level tables, so the check keeps it within 0 and
            // MaxSkillLevel; those tables must cover that whole range.
            if ((socialSkill != null) && (socialSkill.SkillLevel >= 0) && (socialSkill.SkillLevel <= socialSkill.MaxSkillLevel))
            {
                minChangePerPost += kMinFollowerChangeForSocialNetworking[socialSkill.SkillLevel];
                maxChangePerPost += kMaxFollowerChangeForSocialNetworking[socialSkill.SkillLevel];
            }

            // roll number from the min and max for followers
            int followerChange = RandomUtil.GetInt(minChangePerPost, maxChangePerPost);

            // add positive or negative follwers based on things
            // traits
            followerChange += GetFollowersFromTraits();

            // influence skill
            followerChange += GetFollowersFromInfluence();

            // determine if blogged out or not
            followerChange += BloggedOutCalculations();

            // other skills that add followers
            followerChange += GetFollowersFromSkill();

            // if our final follower change is a negative value, we need to clamp to the current followers value
            if (followerChange < 0)
            {
                // Example: a change of -300 with 200 followers becomes -200, so the returned
                // change matches what was actually lost.
                uint uFollowerChange = (uint)Math.Abs((long)followerChange);
                if (uFollowerChange > mNumberOfFollowers) // both values will be positive values from here
                {
                    followerChange = (int)(-(long)mNumberOfFollowers);
                }
            }

            // Update the stats information
            AddBlogFollowers(followerChange);

            // is this the highest number of followers seen?
            mHighestNumberOfFollowers = Math.Max(mHighestNumberOfFollowers, mNumberOfFollowers);

            // is this the highest number of gained followers from a post?
            if (followerChange > 0)
            {
                // Only gains count toward the best-post stat; losses leave it alone.
                mMostFollowersGainedFromBlogPost = Math.Max(mMostFollowersGainedFromBlogPost, (uint)followerChange);
            }

            // start the decay timer now, which will be once again reset every time a post is made again
            SetSlowDecayTickCounter();

            // start the blogged out timer now, which will keep resetting when a post is made if we are not bloggedout and the timer is out, which will add more and more chance to become blogged out.
            SetBloggedOutAlarm();

            // send out the TNS for the post
            CreateTNSOfBlogPost(GetCurrentPostQuaility(followerChange));

            // return final value
            return followerChange;
        }

        /// <summary>
        /// Shifts the baseline used for the next post's delta by the followers lost to a theme
        /// change, so that loss is not reported as part of the next post.
        /// </summary>
        public void AdjustLastFollowersFromThemeChange(int lostFollowers)
        {
            long sumPostFollowers = mLastNumberOfFollowers + lostFollowers;
            mLastNumberOfFollowers = (uint)sumPostFollowers;
        }

        // schedules the follower change effect
        public void ShowFollowersChanged()
        {
            // only one pending effect task at a time
            if (mShowFollowersChangeTask == ObjectGuid.InvalidObjectGuid)
            {
                // Runs the effect on its own thread after a 0.2 delay; the guard above keeps a
                // second request from scheduling another task while one is pending.
                ITask followTask = new OneShotFunctionThreaded(ShowFollowersChangeEffect, 0.2f);
                Simulator.AddObject(followTask);

                mShowFollowersChangeTask = followTask.ObjectId;
            }
        }

        // the actual pip effect
        private void ShowFollowersChangeEffect()
        {
            // Nothing is shown for a zero delta or an uninstantiated sim, but the task id and
            // delta are still cleared below.
            if ((mDeltaFollowers != 0) && (SkillOwner.CreatedSim != null))
            {
                string effectName = "ep9BlogFollowPip_main";
                // you can have a zero count to not show an effect
                string stringToInsert = EAText.GetNumberString(mDeltaFollowers);
                if (mDeltaFollowers > 0)
                {
                    // Gains get an explicit plus sign prepended.
                    stringToInsert = stringToInsert.Insert(0, "+");
                }

                // scale the pip effect by the camera zoom, within the regular zoom limits
                float minCameraDist = 3.125f;  // default min camera distance
                float maxCameraDist = 110.0f;  // max camera settings
                CameraController.GetRegularZoomLimits(out minCameraDist, out maxCameraDist);
                // Maps the current zoom inside the regular limits onto kMinScalerForPIPs to
                // kMaxScalerForPIPs, 1 to 6 by default, so a farther camera gives a larger pip.
                float curScalerForPIPs = MathHelpers.LinearInterpolate(minCameraDist, maxCameraDist, kMinScalerForPIPs, kMaxScalerForPIPs, CameraController.GetZoom());

                // send the pip effect
                VisualEffect effect = VisualEffect.Create(effectName);
                if (effect != null)
                {
                    effect.ParentTo(SkillOwner.CreatedSim, Sim.FXJoints.RightHand);
                    effect.SetEffectHeadlineTextureOverride(stringToInsert);
                    effect.SetFloatParams(2, new float[] { curScalerForPIPs });
                    effect.SetNeverHide(true);
                    effect.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);
                }
            }

            // Clearing these lets the next ShowFollowersChanged schedule a new task and keeps one
            // delta from being shown twice.
            mShowFollowersChangeTask = ObjectGuid.InvalidObjectGuid;
            mDeltaFollowers = 0;
        }

        /// <summary>
        /// Rolls the current donation chance; a success only sets the flag, and the payout waits
        /// for the mail listener. A flag already set stays set, so the return is true while any
        /// donation is pending. Reading the chance also uses up the asked-for bonus.
        /// </summary>
        public bool MailADonation()
        {
            if (RandomUtil.RandomChance(GetCurrentDonationChance()))
            {
                mMailBoxHasDonation = true;
            }

            return mMailBoxHasDonation;
        }

        /// <summary>
        /// Below the minimum follower count any pending offer is withdrawn. Above it, a failed roll
        /// leaves the previous flag as it was, and each successful roll sets it and shows a
        /// notification.
        /// </summary>
        public bool MailABuyoutOffer()
        {
            // if the chance to get a buy out is rolled and we have enough followers
            if (mNumberOfFollowers < kMinNumberFollowersForBuyoutChance)
            {
                mMailBoxHasBuyoutOffer = false;
            }
            else if (RandomUtil.RandomChance(kChanceForBuyoutFromTheMail))
            {
                mMailBoxHasBuyoutOffer = true;
                string notificationText = Localization.LocalizeString(sLocalizationKey_SmartPhoneApps + ":BuyoutAvailableText", new object[] { SkillOwner.CreatedSim, CurrentBlogTitle });
                StyledNotification.Format format = new StyledNotification.Format(notificationText, SkillOwner.CreatedSim.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
                StyledNotification.Show(format);
            }

            return mMailBoxHasBuyoutOffer;
        }

        /// <summary>
        /// Returns the live list; changes made through it change the saved photos.
        /// </summary>
        public List<BlogPhotoInfo> GetPhotosForBlog()
        {
            return mBlogPhotos;
        }

        /// <summary>
        /// Out-of-range indexes are ignored.
        /// </summary>
        public void SetCaptionForPhoto(int photoIndex, string caption)
        {
            if (photoIndex < 0 || photoIndex >= mBlogPhotos.Count)
            {
                return;
            }

            mBlogPhotos[photoIndex].Caption = caption;
        }

        /// <summary>
        /// Records a photo with a like count scaled from the current followers; the landscape flag
        /// comes from the photo size.
        /// </summary>
        public void AddPhotoToBlog(ResourceKey imageData, PhotographSize size, ObjectGuid id)
        {
            BlogPhotoInfo info = new BlogPhotoInfo();
            info.ImageData = imageData;

            float followersLiked = (mNumberOfFollowers * RandomUtil.GetFloat(kMinPercentFollowersLikePhoto, kMaxPercentFollowersLikePhoto));
            info.FollowersLiked = (uint)(Math.Floor(followersLiked));

            info.IsLandscape = size == PhotographSize.SmartPhoneHorizontal;
            info.PhotoId = id;
            info.Caption = string.Empty;

            mBlogPhotos.Add(info);
        }

        /// <summary>
        /// Linear search by photo id over the saved photos.
        /// </summary>
        public bool PhotoAlreadyUploaded(ObjectGuid guid)
        {
            foreach (BlogPhotoInfo blogPhoto in mBlogPhotos)
            {
                if (blogPhoto.PhotoId == guid)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A blogged-out sim gets the fixed blogged-out ticker; otherwise one string is chosen at
        /// random from the general strings plus the theme strings for the current blog type.
        /// </summary>
        public string GetTickerText()
        {
            // blogged out sims get their own ticker, otherwise pick a general or theme string

            if (SkillOwner.CreatedSim.BuffManager.HasElement(BuffNames.BloggedOut))
            {
                return LocalizeString_SmartPhoneApps("TickerBloggedOut");
            }
            else
            {
                List<string> OptionsStrings = new List<string>();
                for (int i = 0; i < kNumGeneralTickerStrings; ++i)
                {
                    OptionsStrings.Add(LocalizeString_SmartPhoneApps("TickerGeneral_" + i));
                }

                // For a blog type other than the three themes only the general strings are
                // candidates.
                for (int i = 0; i < kNumThemeTickerStrings; ++i)
                {
                    switch (mCurrentBlogType)
                    {
                        case BlogAppTypes.Personal:
                            OptionsStrings.Add(LocalizeString_SmartPhoneApps("TickerPersonal_" + i));
                            break;
                        case BlogAppTypes.Reviewer:
                            OptionsStrings.Add(LocalizeString_SmartPhoneApps("TickerReviewer_" + i));
                            break;
                        case BlogAppTypes.News:
                            OptionsStrings.Add(LocalizeString_SmartPhoneApps("TickerNews_" + i));
                            break;
						default:
							break;
                    }
                }

                return RandomUtil.GetRandomObjectFromList<string>(OptionsStrings);
            }
        }

        public int ModifierForProtestingAttendanceScore()
        {
            int effect = 0;

            // Example at the default divisor: 30000 followers gives 1.5, rounded away from zero to
            // 2; 9999 gives 0.49995, which rounds to 0.
            effect = (int)Math.Round(((double)mNumberOfFollowers / (double)kFollowerEffectProtests), MidpointRounding.AwayFromZero);

            return effect;
        }

        /// <summary>
        /// Re-derives the influence skill gain bonus from the follower count. The previous
        /// modifiers are subtracted first and the stored values replaced, so the bonus is applied
        /// once rather than stacking with each call. Example: 50000 followers gives 2.5, clamped to
        /// 2.
        /// </summary>
        public void ModifierForInfluenceSkills(uint followers)
        {
            if (SkillOwner.CreatedSim == null) return;

            // remove old modifiers first
            RemoveOldModifiers();

            // Update the follower value
            float skillGainFactor = (float)followers / kFollowerEffectInfluence;
            skillGainFactor = MathUtils.Clamp(skillGainFactor, kMinModsForGPETools, kMaxModsForGPETools);

            // reapply the mods for the training rate if they have the skill
            if (SkillOwner.CreatedSim.SkillManager.HasElement(SkillNames.InfluenceNerd) == true)
            {
                mInfluenceNerdSkillModifier = skillGainFactor;
                SkillOwner.CreatedSim.SkillManager.AddToSkillGainModifier(SkillNames.InfluenceNerd, mInfluenceNerdSkillModifier);
            }
            if (SkillOwner.CreatedSim.SkillManager.HasElement(SkillNames.InfluenceRebel) == true)
            {
                mInfluenceRebelSkillModifier = skillGainFactor;
                SkillOwner.CreatedSim.SkillManager.AddToSkillGainModifier(SkillNames.InfluenceRebel, mInfluenceRebelSkillModifier);
            }
            if (SkillOwner.CreatedSim.SkillManager.HasElement(SkillNames.InfluenceSocialite) == true)
            {
                mInfluenceSocialiteSkillModifier = skillGainFactor;
                SkillOwner.CreatedSim.SkillManager.AddToSkillGainModifier(SkillNames.InfluenceSocialite, mInfluenceSocialiteSkillModifier);
            }

            // reset the stored modifier to NaN when the sim no longer has the skill
            if (SkillOwner.CreatedSim.SkillManager.HasElement(SkillNames.InfluenceNerd) == false && mInfluenceNerdSkillModifier.Equals(Single.NaN) == false)
            {
                // Equals is used because NaN == NaN is false in C#, while Single.Equals treats two
                // NaNs as equal. Resetting keeps a skill learned later from having a value
                // subtracted that was never added to it.
                mInfluenceNerdSkillModifier = Single.NaN;
            }
            if (SkillOwner.CreatedSim.SkillManager.HasElement(SkillNames.InfluenceRebel) == false && mInfluenceRebelSkillModifier.Equals(Single.NaN) == false)
            {
                mInfluenceRebelSkillModifier = Single.NaN;
            }
            if (SkillOwner.CreatedSim.SkillManager.HasElement(SkillNames.InfluenceSocialite) == false && mInfluenceSocialiteSkillModifier.Equals(Single.NaN) == false)
            {
                mInfluenceSocialiteSkillModifier = Single.NaN;
            }
        }
        /// <summary>
        /// Subtracts each stored modifier from the matching influence skill the sim has; the stored
        /// values themselves are left as they are.
        /// </summary>
        public void RemoveOldModifiers()
        {
            if (SkillOwner.CreatedSim == null) return;

            // remove old modifiers to reset the modifier back before the followers setting is applied
            if (SkillOwner.CreatedSim.SkillManager.HasElement(SkillNames.InfluenceNerd) == true && mInfluenceNerdSkillModifier.Equals(Single.NaN) == false)
            {
                SkillOwner.CreatedSim.SkillManager.SubtractFromSkillGainModifier(SkillNames.InfluenceNerd, mInfluenceNerdSkillModifier);
            }
            if (SkillOwner.CreatedSim.SkillManager.HasElement(SkillNames.InfluenceRebel) == true && mInfluenceRebelSkillModifier.Equals(Single.NaN) == false)
            {
                SkillOwner.CreatedSim.SkillManager.SubtractFromSkillGainModifier(SkillNames.InfluenceRebel, mInfluenceRebelSkillModifier);
            }
            if (SkillOwner.CreatedSim.SkillManager.HasElement(SkillNames.InfluenceSocialite) == true && mInfluenceSocialiteSkillModifier.Equals(Single.NaN) == false)
            {
                SkillOwner.CreatedSim.SkillManager.SubtractFromSkillGainModifier(SkillNames.InfluenceSocialite, mInfluenceSocialiteSkillModifier);
            }
        }

        /// <summary>
        /// Same rounding as the protest modifier, with kFollowerEffectDonations as divisor.
        /// </summary>
        public int ModifierForDonationsAndBuyouts()
        {
            int effect = 0;

            effect = (int)Math.Round(((double)mNumberOfFollowers / (double)kFollowerEffectDonations), MidpointRounding.AwayFromZero);

            return effect;
        }

        /// <summary>
        /// Starts the decay alarm and opens a not-posting window, both with new random lengths.
        /// </summary>
        public void StartFollowerDecayTimers()
        {
            SetSlowDecayAlarm();
            SetSlowDecayTickCounter();
        }

        /// <summary>
        /// Removes any existing decay alarm before adding one, so there is a single pending decay
        /// alarm per skill. Skipped without an instantiated sim.
        /// </summary>
        private void SetSlowDecayAlarm()
        {
            if (SkillOwner.CreatedSim == null) return;

            if (mHourlyLostFollowerAlarm != AlarmHandle.kInvalidHandle)
            {
                SkillOwner.CreatedSim.RemoveAlarm(mHourlyLostFollowerAlarm);
                mHourlyLostFollowerAlarm = AlarmHandle.kInvalidHandle;
            }

            // Each firing picks a new delay between 40 and 80 sim minutes by default.
            int timeNextAlarm = RandomUtil.GetInt(kMinNumberMinsForFollowerDecay, kMaxNumberMinsForFollowerDecay);
            mHourlyLostFollowerAlarm = SkillOwner.CreatedSim.AddAlarm(timeNextAlarm, TimeUnit.Minutes, DecayFollowers, "Smart Phone Blog App Decay Followers", AlarmType.DeleteOnReset);
        }

        /// <summary>
        /// Alarm callback: loses the slow decay, adds the not-posting loss and restarts the window
        /// if no post came in time, applies the loss through AddBlogFollowers and schedules itself
        /// again, keeping the chain going until the alarm is removed.
        /// </summary>
        private void DecayFollowers()
        {
            // number of followers to lose
            int followersToLose = RandomUtil.GetInt(kMinNumberOfFollowersToLooseFromSlowDecay, kMaxNumberOfFollowersToLooseFromSlowDecay);

            // you have not posted. You need to post more. So, randomly subtract more.
            if (SimClock.CurrentTime().Ticks >= mNoPostTickCount)
            {
                // Restarting the window here means a sim that never posts takes the extra loss
                // once per window rather than on every firing.
                followersToLose += RandomUtil.GetInt(kMinNumberOfFollowersToLooseFromNotPosting, kMaxNumberOfFollowersToLooseFromNotPosting);

                // you are not posting, it resets the tick count from not posting
                SetSlowDecayTickCounter();
            }

            // calls Events for how many followers you have now
            AddBlogFollowers(-followersToLose);

            // schedule the next decay
            SetSlowDecayAlarm();
        }

        /// <summary>
        /// Stores an absolute deadline: the current tick plus 120 to 240 sim minutes by default,
        /// converted to ticks.
        /// </summary>
        public void SetSlowDecayTickCounter()
        {
            int ticksToWait = RandomUtil.GetInt(kMinNumberMinsForNotPosting, kMaxNumberMinsForNotPosting);
            mNoPostTickCount = SimClock.CurrentTime().Ticks + SimClock.ConvertToTicks(ticksToWait, TimeUnit.Minutes);
        }

        /// <summary>
        /// Replaces any open blogged-out window with a new one and marks it running; BloggedOut
        /// closes it when the alarm fires.
        /// </summary>
        private void SetBloggedOutAlarm()
        {
            if (SkillOwner.CreatedSim == null) return;

            if (mBloggedOutChanceAlarm != AlarmHandle.kInvalidHandle)
            {
                SkillOwner.CreatedSim.RemoveAlarm(mBloggedOutChanceAlarm);
                mBloggedOutChanceAlarm = AlarmHandle.kInvalidHandle;
            }

            int timeNextAlarm = RandomUtil.GetInt(kMinNumberMinsForBloggedOut, kMaxNumberMinsForBloggedOut);
            mBloggedOutChanceAlarm = SkillOwner.CreatedSim.AddAlarm(timeNextAlarm, TimeUnit.Minutes, BloggedOut, "Smart Phone Blogged Out", AlarmType.DeleteOnReset);

            mBloggedOutTimerRunning = true;
        }

        /// <summary>
        /// Only clears the flag; the accumulated chance is reset on the next post by
        /// BloggedOutCalculations.
        /// </summary>
        private void BloggedOut()
        {
            mBloggedOutTimerRunning = false;
        }

        /// <summary>
        /// Receives mail and dream-node events for one skill and filters out events for other sims.
        /// </summary>
        private class SmartPhoneBlogAppListener
        {
            SocialNetworkingSkill mSocialSkill;

            public SmartPhoneBlogAppListener(SocialNetworkingSkill socialSkill)
            {
                mSocialSkill = socialSkill;
            }

            // Checks the blog topic dream nodes of the current blog type against the event, and grants the gotta blog about buff on a match
            public ListenerAction OnBlogTopicEvent(Event e)
            {
                // Tries each topic of the current blog type whose dream node triggers on this
                // event; the first match stores the topic and ends the search.
                Boolean blogAboutTopic = false;  // fall through if we do have the topic

                // Events are shared by all sims, so events acting on another sim are ignored while
                // the listener stays registered.
                if (e.Actor != mSocialSkill.SkillOwner.CreatedSim) return ListenerAction.Keep; // early out, no dedicated event per sim

                if (SocialNetworkingSkill.mBlogTopics.ContainsKey(mSocialSkill.CurrentBlogType))
                {
                    for (int i = 0; i < SocialNetworkingSkill.mBlogTopics[mSocialSkill.CurrentBlogType].Count; ++i)
                    {
                        DreamNodePrimitive dnp;
                        // Topics whose dream node id has no primitive are skipped.
                        if (DreamsAndPromisesManager.sNodePrimitves.TryGetValue(SocialNetworkingSkill.mBlogTopics[mSocialSkill.CurrentBlogType][i].mID, out dnp))
                        {
                            // events are the same for every sim in DnP that subscribes to it, so we need to check the sim before this event
                            if (dnp.TriggerEvent == e.Id)
                            {
                                // no feedback function = simple feedback trigger, complex feedback call is needed when the dnp uses the feedback function
    							if (dnp.FeedbackFunction == null)
    							{
    								// A node without a feedback function matches on the event id
    								// alone.
    								mSocialSkill.mCurrentBlogAboutTopic = SocialNetworkingSkill.mBlogTopics[mSocialSkill.CurrentBlogType][i].mBlogTopic; // store blog type for blog post or first part of gottablogabout
                                    blogAboutTopic = true;
                                    break;
                                }
                                else
                                {
									// Otherwise a one-off dream node is built for the sim and its
									// feedback function decides whether this event counts.
									ActiveDreamNode node = DreamsAndPromisesManager.CreateOneOffDream(mSocialSkill.SkillOwner.CreatedSim, SocialNetworkingSkill.mBlogTopics[mSocialSkill.CurrentBlogType][i].mID, 0, 0.0f, ActiveNodeBase.NodeSubject.Create(), SocialNodeInstance.SocialAction.AddDreamNode);
                                    if (node != null)
                                    {
                                        if (node.RunStandaloneFeedbackFunction(e) == true)
                                        {
                                            mSocialSkill.mCurrentBlogAboutTopic = SocialNetworkingSkill.mBlogTopics[mSocialSkill.CurrentBlogType][i].mBlogTopic; // store blog type for blog post or first part of gottablogabout
                                            blogAboutTopic = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // conditions: non blogged out sim only, has to be the correct blog type
                if ((blogAboutTopic == true) && (string.IsNullOrEmpty(mSocialSkill.CurrentBlogAboutTopic) == false) && (mSocialSkill.SkillOwner.CreatedSim.BuffManager.HasElement(BuffNames.BloggedOut) == false))
                {
                    // Removing before adding restarts the buff instead of keeping the old one; a
                    // blogged-out sim gets neither.
                    mSocialSkill.SkillOwner.CreatedSim.BuffManager.RemoveElement(BuffNames.GottaBlogAbout);
                    mSocialSkill.SkillOwner.CreatedSim.BuffManager.AddElement(BuffNames.GottaBlogAbout, Origin.FromCompletingPromisedWish);
                }

                // always keep the listener, just fall through if no event matches or is not right type
                return ListenerAction.Keep;
            }

            /// <summary>
            /// Pays a flagged donation when mail is delivered to this skill's sim: funds, the money
            /// stat, a notification naming a random NPC and an earnings event. The notification is
            /// skipped when the NPC household is empty, but the payout still happens.
            /// </summary>
            public ListenerAction OnMailCheckDeliveredSuccess(Event e)
            {
                if (e.Actor != mSocialSkill.SkillOwner.CreatedSim)
                    return ListenerAction.Keep;

                // pay out a pending donation
                if ((mSocialSkill.MailBoxHasDonation == true) && (mSocialSkill.SkillOwner.CreatedSim != null))
                {
                    int simoleonsForDonation = mSocialSkill.GetCurrentDonationAmount();
                    mSocialSkill.SkillOwner.CreatedSim.ModifyFunds(simoleonsForDonation);
                    mSocialSkill.AddMoneyEarned((uint)simoleonsForDonation);

                    if (Household.NpcHousehold.CurrentMembers.SimList.Count > 0)
                    {
                        Sim npcSim = RandomUtil.GetRandomObjectFromList(Household.NpcHousehold.CurrentMembers.SimList);
                        if (npcSim != null)
                        {
                            string donationUploadText = Localization.LocalizeString(sLocalizationKey_SmartPhoneApps + ":DonationText", new object[] { mSocialSkill.SkillOwner.CreatedSim, simoleonsForDonation, npcSim.Name, mSocialSkill.CurrentBlogTitle });
                            StyledNotification.Format format = new StyledNotification.Format(donationUploadText, mSocialSkill.SkillOwner.CreatedSim.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
                            StyledNotification.Show(format);
                        }
                    }

                    // Clearing the flag means one payout per successful MailADonation roll.
                    mSocialSkill.MailBoxHasDonation = false;

                    // Generate an event in sim for having gotten a donation
                    EventTracker.SendEvent(new SellBlogObjectEvent(EventTypeId.kBlogEarnFromDonations, mSocialSkill.SkillOwner.CreatedSim, simoleonsForDonation));
                }

                return ListenerAction.Keep;
            }
        }

        /// <summary>
        /// Per-instance listener reference; non-null means the listeners are already registered and
        /// AddEventListeners does nothing.
        /// </summary>
        private SmartPhoneBlogAppListener sBlogAppEventListener;

        /// <summary>
        /// Registers the mail listener and a topic listener for each dream node trigger event
        /// across all three blog types, so topic events reach the skill whatever the current type
        /// is; OnBlogTopicEvent then filters by type. Needs mBlogTopics filled for Personal,
        /// Reviewer and News, since it indexes each directly.
        /// </summary>
        public void AddEventListeners()
        {
            if (sBlogAppEventListener == null)
            {
                sBlogAppEventListener = new SmartPhoneBlogAppListener(this);
                EventTracker.AddListener(EventTypeId.kGetMailSuccess, new ProcessEventDelegate(sBlogAppEventListener.OnMailCheckDeliveredSuccess));

                foreach (BlogTopicData btd in mBlogTopics[BlogAppTypes.Personal] )
                {
                    DreamNodePrimitive dnp;
                    if (DreamsAndPromisesManager.sNodePrimitves.TryGetValue(btd.mID, out dnp)) 
                    {
                        EventTracker.AddListener(dnp.TriggerEvent, new ProcessEventDelegate(sBlogAppEventListener.OnBlogTopicEvent));
                    }
                }
                foreach (BlogTopicData btd in mBlogTopics[BlogAppTypes.Reviewer])
                {
                    DreamNodePrimitive dnp;
                    if (DreamsAndPromisesManager.sNodePrimitves.TryGetValue(btd.mID, out dnp)) 
                    {
                        EventTracker.AddListener(dnp.TriggerEvent, new ProcessEventDelegate(sBlogAppEventListener.OnBlogTopicEvent));
                    }
                }
                foreach (BlogTopicData btd in mBlogTopics[BlogAppTypes.News])
                {
                    DreamNodePrimitive dnp;
                    if (DreamsAndPromisesManager.sNodePrimitves.TryGetValue(btd.mID, out dnp)) 
                    {
                        EventTracker.AddListener(dnp.TriggerEvent, new ProcessEventDelegate(sBlogAppEventListener.OnBlogTopicEvent));
                    }
                }
            }
        }

        /// <summary>
        /// Appends a random number from RandomUtil.GetInt(count - 1) to the key and looks up that
        /// string.
        /// </summary>
        private string GetLocalizedStringFromRandomCountAndKey(int count, string key)
        {
            return StringTable.GetLocalizedString(key + RandomUtil.GetInt(count-1));
        }


        /// <summary>
        /// Builds a post title: a fluff prefix for the current type, then the topic stored by the
        /// listener while GottaBlogAbout is active or a random topic otherwise. Returns an empty
        /// string when the current type has no topic list, such as None.
        /// </summary>
        public string GetRandomizedBlogTitles()
        {
            string name = String.Empty;

            if (mBlogTopics.ContainsKey(mCurrentBlogType) && mBlogTopics.ContainsKey(mCurrentBlogType))
            {
                // Load up the fluff strings for each type of blog
                switch (mCurrentBlogType)
                {
                    case BlogAppTypes.Personal:
                        name = GetLocalizedStringFromRandomCountAndKey(kNumberPersonalFluffNames, kPersonalFluffNameKeyBase) + " ";
                        break;
                    case BlogAppTypes.Reviewer:
                        name = GetLocalizedStringFromRandomCountAndKey(kNumberReviewerFluffNames, kReviewerFluffNameKeyBase) + " ";
                        break;
                    case BlogAppTypes.News:
                        name = GetLocalizedStringFromRandomCountAndKey(kNumberNewsFluffNames, kNewsFluffNameKeyBase) + " ";
                        break;
                    default:
                        break;
                }

                // Uses the topic last stored by OnBlogTopicEvent.
                if (SkillOwner.CreatedSim.BuffManager.HasElement(BuffNames.GottaBlogAbout) == true)
                {
                    return name + LocalizeString_SmartPhoneApps(mCurrentBlogAboutTopic);
                }
                else
                {
                    BlogTopicData chosenTopic = RandomUtil.GetRandomObjectFromList(mBlogTopics[mCurrentBlogType]);
                    return name + LocalizeString_SmartPhoneApps(chosenTopic.mBlogTopic);
                }
            }
            else // if it is invalid, just came clear with ""
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Sums a roll for each listed trait the sim has, from the current blog type's trait table;
        /// any other type gives 0.
        /// </summary>
        private int GetFollowersFromTraits()
        {
            int followerChangeWithTraits = 0;

            switch (mCurrentBlogType)
            {
                case BlogAppTypes.Personal:
                    // if valid, no null pointers
                    for (int i = 0; i < kPersonalTraitsFollowers.Length; ++i)
                    {
                        if (SkillOwner.CreatedSim.TraitManager.HasElement(kPersonalTraitsFollowers[i]) == true)
                        {
                            followerChangeWithTraits += RandomUtil.GetInt(kPersonalValuesFollowersMin[i], kPersonalValuesFollowersMax[i]);
                        }
                    }
                    break;
                case BlogAppTypes.Reviewer:
                    // if valid, no null pointers
                    for (int i = 0; i < kReviewerTraitsFollowers.Length; ++i)
                    {
                        if (SkillOwner.CreatedSim.TraitManager.HasElement(kReviewerTraitsFollowers[i]) == true)
                        {
                            followerChangeWithTraits += RandomUtil.GetInt(kReviewerValuesFollowersMin[i], kReviewerValuesFollowersMax[i]);
                        }
                    }
                    break;
                case BlogAppTypes.News:
                    // if valid, no null pointers
                    for (int i = 0; i < kNewsTraitsFollowers.Length; ++i)
                    {
                        if (SkillOwner.CreatedSim.TraitManager.HasElement(kNewsTraitsFollowers[i]) == true)
                        {
                            followerChangeWithTraits += RandomUtil.GetInt(kNewsValuesFollowersMin[i], kNewsValuesFollowersMax[i]);
                        }
                    }
                    break;
                default:
                    break;
            }

            return followerChangeWithTraits;
        }

        /// <summary>
        /// Adds one roll when the sim has the influence skill paired with the blog type; any other
        /// combination gives 0.
        /// </summary>
        private int GetFollowersFromInfluence()
        {
           if (mCurrentBlogType == BlogAppTypes.Personal)
           {
                if (SkillOwner.CreatedSim.SkillManager.HasElement(SkillNames.InfluenceSocialite) == true)
                {
                    return RandomUtil.GetInt(kMinFollowersSocialiteSkillPersonal, kMaxFollowersSocialiteSkillPersonal);
                }
           }
           else if (mCurrentBlogType == BlogAppTypes.Reviewer)
           {
                if (SkillOwner.CreatedSim.SkillManager.HasElement(SkillNames.InfluenceRebel) == true)
                {
                    return RandomUtil.GetInt(kMinFollowersRebelSkillReviewer, kMaxFollowersRebelSkillReviewer);
                }
           }
           else if (mCurrentBlogType == BlogAppTypes.News)
           {
                if (SkillOwner.CreatedSim.SkillManager.HasElement(SkillNames.InfluenceNerd) == true)
                {
                    return RandomUtil.GetInt(kMinFollowersNerdSkillNews, kMaxFollowersNerdSkillNews);
                }
           }

            return 0;
        }

        /// <summary>
        /// Decides the blogged-out outcome of one post and returns its follower effect. The chance
        /// is the base minus the skill-level reduction plus the timer additions. Example: level 3
        /// gives 5 - 1 = 4 percent; a post in an open window with 1 already added raises the
        /// addition to 2, for 6 percent.
        /// </summary>
        private int BloggedOutCalculations()
        {
            if (SkillOwner.CreatedSim == null) return 0;

            int followerChange = 0;
            float chanceToGetGottaBlogAbout = kChancePerPostToGetBloggedOut;
            SocialNetworkingSkill socialSkill = SkillOwner.CreatedSim.SkillManager.GetElement(SkillNames.SocialNetworking) as SocialNetworkingSkill;

            // find the apropriate reduction to the compared chance to blog out
            if ((socialSkill != null) && (socialSkill.SkillLevel >= 0) && (socialSkill.SkillLevel <= socialSkill.MaxSkillLevel))
            {
                chanceToGetGottaBlogAbout -= kReducedChanceToGetBloggedOut[socialSkill.SkillLevel];
            }

            // see if the timer is running, and add to the current chance an existing value if the causal factors still exist (timer running) - adds to the chance to become blogged out
            if (mBloggedOutTimerRunning == true)
            {
                // Open window: each post adds another percent to the standing addition.
                mBloggedOutChanceTimerAdditions += kChancePerPostToGetBloggedOutFromTimer;
            }
            else // if the timer expired, the chance gets reset to zero again, since it expired.
            {
                mBloggedOutChanceTimerAdditions = 0.0f;
            }
            chanceToGetGottaBlogAbout += mBloggedOutChanceTimerAdditions;

            // determine if blogged out chance is rolled and apply the buff to the blogger
            if ((SkillOwner.CreatedSim.BuffManager.HasElement(BuffNames.BloggedOut) == false) && RandomUtil.RandomChance(chanceToGetGottaBlogAbout)) // fails percent chance, post and never get buffed
            {
                // A new BloggedOut buff replaces GottaBlogAbout and brings no follower change on
                // this post.
                SkillOwner.CreatedSim.BuffManager.RemoveElement(BuffNames.GottaBlogAbout);
                SkillOwner.CreatedSim.BuffManager.AddElement(BuffNames.BloggedOut, Origin.FromTooMuchBlogging);
            }
            else if (SkillOwner.CreatedSim.BuffManager.HasElement(BuffNames.GottaBlogAbout) == true) // always get the popularity boost
            {
                // always remove the buff for posting
                SkillOwner.CreatedSim.BuffManager.RemoveElement(BuffNames.GottaBlogAbout);
                // A GottaBlogAbout post that does not roll blogged out gains followers and uses up
                // the buff.
                followerChange += RandomUtil.GetInt(kMinFollowersGottaBlogAboutBuff, kMaxFollowersGottaBlogAboutBuff);
            }
            else if (SkillOwner.CreatedSim.BuffManager.HasElement(BuffNames.BloggedOut) == true) // lose followers from oversaturation
            {
                // Posting while already blogged out without GottaBlogAbout costs followers.
                followerChange -= RandomUtil.GetInt(kMinNumberFollowersLostFromBloggedOut, kMaxNumberFollowersLostFromBloggedOut);
            }

            // clear both if they still have both, hits when gottablogabout wears out before blogged out and then they post.
            if ((SkillOwner.CreatedSim.BuffManager.HasElement(BuffNames.GottaBlogAbout) == true) && (SkillOwner.CreatedSim.BuffManager.HasElement(BuffNames.BloggedOut) == true))
            {
                SkillOwner.CreatedSim.BuffManager.RemoveElement(BuffNames.GottaBlogAbout);
                SkillOwner.CreatedSim.BuffManager.RemoveElement(BuffNames.BloggedOut);
            }

            return followerChange;
        }

        /// <summary>
        /// Writing skill at any level and a Journalism occupation each add their own roll; both can
        /// apply to one post.
        /// </summary>
        private int GetFollowersFromSkill()
        {
            int followerChange = 0;

            if (SkillOwner.CreatedSim.SkillManager.HasElement(SkillNames.Writing) == true)
            {
                followerChange += RandomUtil.GetInt(kMinNumberFollowersFromWritingSkill, kMaxNumberFollowersFromWritingSkill);
            }

            if (SkillOwner.CreatedSim.Occupation is Journalism)
            {
                followerChange += RandomUtil.GetInt(kMinNumberFollowersFromJournalismCareer, kMaxNumberFollowersFromJournalismCareer);
            }

            return followerChange;
        }


        /// <summary>
        /// Reports the post: the delta is measured from the last post's count rather than from this
        /// post's roll, and the baseline moves to the current count for the next post. Losses use
        /// the Lost text with the delta made positive.
        /// </summary>
        private void CreateTNSOfBlogPost(BlogPostQuality quality)
        {
            // Send Number of follower change notification, how  many followers gained or lost
            mDeltaFollowers = (long)mNumberOfFollowers - mLastNumberOfFollowers;
            long deltaFollowerMath = mDeltaFollowers;
            mLastNumberOfFollowers = mNumberOfFollowers;

            String postQuality = LocalizeString_SmartPhoneApps(quality.ToString());
            String followerEvent = LocalizeString_SmartPhoneApps("Gained");
            if (deltaFollowerMath < 0)
            {
                followerEvent = LocalizeString_SmartPhoneApps("Lost");
                deltaFollowerMath = Math.Abs(deltaFollowerMath);
            }

            String postText = Localization.LocalizeString(SkillOwner.CreatedSim.IsFemale, sLocalizationKey_SmartPhoneApps + ":PostText", new object[] { SkillOwner.CreatedSim, postQuality, mBlogTitle, followerEvent, (uint)deltaFollowerMath });
            StyledNotification.Format postFormat = new StyledNotification.Format(postText, SkillOwner.CreatedSim.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
            StyledNotification.Show(postFormat);
        }

        /// <summary>
        /// Only acts while an offer is pending. The price is rolled before the dialog so the amount
        /// shown is the amount paid; the dialog runs in a one-shot task, and only a yes answer
        /// pays, sells the blog and clears the offer.
        /// </summary>
        public void AcceptBuyOutOffer()
        {
            if (MailBoxHasBuyoutOffer != false)
            {
                // Example: at 5.0 stars the bonus is 1000, so the roll runs from 1400 to 1800 with
                // default tunables.
                int buyoutAmount = GetStarRatingBuyoutBonus();
                int minBuyout = kMinNumberSimoleansFromBuyout + buyoutAmount;
                int maxBuyout = kMaxNumberSimoleansFromBuyout + buyoutAmount;
                buyoutAmount = RandomUtil.GetInt(minBuyout, maxBuyout);
                
                string dialogBody = Localization.LocalizeString("Gameplay/Miscellaneous/SmartPhoneApps:BuyoutText", new object[] { CurrentBlogTitle, buyoutAmount });
                string yesText = Localization.LocalizeString("Gameplay/Miscellaneous/SmartPhoneApps:BuyoutYes", new object[] { });
                string noText = Localization.LocalizeString("Gameplay/Miscellaneous/SmartPhoneApps:BuyoutNo", new object[] { });

                Simulator.AddObject(new OneShotFunctionTask(delegate
				  {
		               if (TwoButtonDialog.Show(dialogBody, yesText, noText))
		               {
		                   // sold the blog to the buyer, so, the blog has an effect on the caller
		                   SocialNetworkingSkill socialSkill = SkillOwner.CreatedSim.SkillManager.GetElement(SkillNames.SocialNetworking) as SocialNetworkingSkill;
		                   if (socialSkill != null)
		                   {
		                       // update the number of five star blogs written, sold, the amount earned, etc.
		                       SkillOwner.CreatedSim.ModifyFunds(buyoutAmount);
		                       // Passing the whole current follower count as the loss drops the
		                       // blog to 0 followers before it is cleared.
		                       socialSkill.SellBlogApp(NumberOfFollowers, (uint)buyoutAmount);

		                       // Generate an event in sim for having gotten a buyout
		                       EventTracker.SendEvent(new SellBlogObjectEvent(EventTypeId.kBlogSellForSimoleans, SkillOwner.CreatedSim, buyoutAmount));
		                   }
		                   // A no answer leaves the offer pending.
		                   MailBoxHasBuyoutOffer = false;
		               }
		           }));
            }
        }

		/// <summary>
		/// Fills the static topic and type-name tables from the SmartPhoneApp XML data. In each of
		/// the Personal, Reviewer and News columns the first non-empty value becomes the type's
		/// description key and is not a topic; every later non-empty value becomes a topic with the
		/// dream id from the matching DreamID column. Example: a column holding A, B, C gives the
		/// key A and topics B and C.
		/// </summary>
		public void ParseXMLForTopicData()
		{
			// do not parse in every case
			if (mBlogTopics == null) return;
			// Already filled: a second sim or a second InitBlogApp reuses the tables.
			if (mBlogTopics.Count != 0) return;
			
			// A missing data file or Blog table leaves the tables empty, so the next call tries
			// the parse again.
			XmlDbData data = XmlDbData.ReadData("SmartPhoneApp");
            if (data == null) return;

			XmlDbTable blogDreamsTable = null;
			if (data.Tables.TryGetValue("Blog", out blogDreamsTable))
			{
				foreach (XmlDbRow row in blogDreamsTable.Rows)
				{
                    String topic = row.GetString("Personal");
                    if (!String.IsNullOrEmpty(topic))
                    {
                        if (!mBlogTopics.ContainsKey(BlogAppTypes.Personal))
                        {
                            mBlogTopics[BlogAppTypes.Personal] = new List<BlogTopicData>();  
                            mBlogTypes[BlogAppTypes.Personal] = topic;
                        }
                        else
                        {
                            uint dreamid = row.GetUInt("PersonalDreamID");
                            mBlogTopics[BlogAppTypes.Personal].Add(new BlogTopicData(topic, dreamid));
                        }
                    }

                    topic = row.GetString("Reviewer");
                    if (!String.IsNullOrEmpty(topic))
                    {
                        if (!mBlogTopics.ContainsKey(BlogAppTypes.Reviewer))
                        {
                            mBlogTopics[BlogAppTypes.Reviewer] = new List<BlogTopicData>();
                            mBlogTypes[BlogAppTypes.Reviewer] = topic;
                        }
                        else
                        {
                            uint dreamid = row.GetUInt("ReviewerDreamID");
                            mBlogTopics[BlogAppTypes.Reviewer].Add(new BlogTopicData(topic, dreamid));
                        }
                    }

                    topic = row.GetString("News");
                    if (!String.IsNullOrEmpty(topic))
                    {
                        if (!mBlogTopics.ContainsKey(BlogAppTypes.News))
                        {
                            mBlogTopics[BlogAppTypes.News] = new List<BlogTopicData>();
                            mBlogTypes[BlogAppTypes.News] = topic;
                        }
                        else
                        {
                            uint dreamid = row.GetUInt("NewsDreamID");
                            mBlogTopics[BlogAppTypes.News].Add(new BlogTopicData(topic, dreamid));
                        }
                    }
                }
			}
		}

        /// <summary>
        /// Binary layout, version 0: version, count, then per photo the resource key index,
        /// landscape flag, likes, photo id and caption. BlogPhotoPropertyStreamReader must read in
        /// exactly this order.
        /// </summary>
        private class BlogPhotoPropertyStreamWriter : PropertyStreamWriter
        {
            public bool Export(ResKeyTable resKeyTable, List<BlogPhotoInfo> data)
            {
                if (data == null)
                {
                    return true;
                }

                int dataListVersion = 0;
                mStream.Write(dataListVersion);

                Int32 count = data.Count;
                mStream.Write(count);
                foreach (BlogPhotoInfo photo in data)
                {
                    // The image is stored as an index into the resource key table rather than as
                    // the key itself.
                    mStream.Write(resKeyTable.AddKey(photo.ImageData));
                    mStream.Write(photo.IsLandscape);
                    mStream.Write(photo.FollowersLiked);
                    mStream.Write(photo.PhotoId.mValue);
                    mStream.Write(photo.Caption);
                }

                return true;
            }
        }

        /// <summary>
        /// Reads the layout written by BlogPhotoPropertyStreamWriter and appends the photos to the
        /// list given.
        /// </summary>
        private class BlogPhotoPropertyStreamReader : PropertyStreamReader
        {

            public bool Import(ResKeyTable resKeyTable, ref List<BlogPhotoInfo> data)
            {
                if (mStream == null)
                {
                    return false;
                }

                // A version newer than 0 is refused whole, so no photos are added.
                int dataListVersion = mStream.ReadInt32();
                if (dataListVersion > 0)
                {
                    return false;
                }

                if (data == null)
                {
                    data = new List<BlogPhotoInfo>();
                }

                Int32 count = mStream.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    BlogPhotoInfo photoInfo = new BlogPhotoInfo();
                    int resKeyId = mStream.ReadInt32();
                    // A negative index leaves ImageData at its default.
                    if (resKeyId >= 0)
                    {
                        photoInfo.ImageData = resKeyTable[resKeyId];
                    }
                    photoInfo.IsLandscape = mStream.ReadBoolean();
                    photoInfo.FollowersLiked = mStream.ReadUInt32();
                    photoInfo.PhotoId.mValue = mStream.ReadUInt64();
                    photoInfo.Caption = mStream.ReadString();

                    data.Add(photoInfo);
                }

                return true;
            }
        }
    }
}
