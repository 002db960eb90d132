/*
 * Implements the writing skill: it decides which genres a sim may write, advances a work in
 * progress page by page, grades and prices each finished writing, and pays royalties on Sundays
 * through an alarm. The update methods move CurrentWriting or CurrentComic toward 100 percent and
 * pay partial work at tunable steps. SetWritingQuality rolls quality, and that quality then scales
 * royalty and value; CreateRandomBook runs this whole completion path in one call. Completed
 * writings live in WrittenBookDataList keyed by title, beside WrittenBookGenreCount and the
 * quality counters, and these counts feed back into rate, quality, royalty and genre unlocks.
 * RoyaltyAlarm holds the books still earning. All of this state is saved under fixed hash keys,
 * copied on travel and shown in the skill journal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;
using Sims3.UI.ObjectPicker;
using Queries = Sims3.Gameplay.Queries;

namespace Sims3.Gameplay.Skills
{
    /// <summary>
    /// Per-owner writing state and rules. One instance holds the owner's completed writings, the
    /// works in progress, the quality and money counters, the unlock flags and the royalty alarm.
    /// Static helpers such as CanWriteGenre and NumCompleteWritings look up a sim's Writing skill
    /// through its SkillManager, so they work for any sim, not only this owner.
    /// </summary>
    public class Writing : Skill
    {
        /// <summary>
        /// Geometry state names for a finished book. GetGeoAndMaterialStates picks one at random
        /// for every writing, whatever its genre. Only the material depends on the genre.
        /// </summary>
        public static string[] WrittenBookGeoStates = { "BookSmallThin", "BookMediumThick", "BookMediumThin", "BookLargeThin", "BookLargeThick" };

        #region DLL Export

        #region Strings

        /// <summary>
        /// Prefix for every key the two LocalizeString helpers build. A name such as "Hit" becomes
        /// the key "Gameplay/Skills/Writing:Hit".
        /// </summary>
        private const string sLocalizationKey = "Gameplay/Skills/Writing";

        /// <summary>
        /// Joins the prefix and the name with a colon and passes the format parameters through
        /// unchanged.
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Same as the overload above, but the localizer can pick the female or male form of the
        /// text. The completion and level-up dialogs use this form.
        /// </summary>
        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }

        #endregion

        #region Writing Book Info
        /// <summary>
        /// AlarmCallBack collects an entry for removal once its TimesPaid reaches this value. The
        /// entry is still paid on that last call. With 10, a book pays on ten Sunday payouts in
        /// which the owner's sim exists in a livable world.
        /// </summary>
        [Tunable, TunableComment("Number of times royalties are paid.")]
        static int kRoyaltyLength = 10;

        /// <summary>
        /// Used as the hour of the Sunday royalty alarm. It is also formatted into the royalty
        /// details line of the completion dialog through SimClockUtils.GetText.
        /// </summary>
        [Tunable, TunableComment("The hour that the royalty alarm will trigger.")]
        static float kRoyaltyPayHour = 12.0f;

        /// <summary>
        /// GetRoyaltyRating takes the integer average of a genre's royalty min and max and tests it
        /// against these four ascending thresholds in order. Anything above kRoyaltyRating4 rates
        /// 5. With the default 100 to 150 range the average is 125, which is above 100 and at most
        /// 250, so the rating is 2.
        /// </summary>
        [Tunable, TunableComment("A genre with an average royalty of X or less will have a Royalty Rating of 1.")]
        static int kRoyaltyRating1 = 100;        
        
        [Tunable, TunableComment("A genre with an average royalty of X or less will have a Royalty Rating of 2.")]
        static int kRoyaltyRating2 = 250;        
        
        [Tunable, TunableComment("A genre with an average royalty of X or less will have a Royalty Rating of 3.")]
        static int kRoyaltyRating3 = 500;

        [Tunable, TunableComment("A genre with an average royalty of X or less will have a Royalty Rating of 4.")]
        static int kRoyaltyRating4 = 2000;


        /// <summary>
        /// Per-genre page-count ranges, read through GetMinMaxLength. GetNumPagesForWriting draws a
        /// writing's page count from a range, and GetAverageLength shows the integer mean of it in
        /// the genres tab. Longer writings take proportionally more time, because each update adds
        /// rate × time × 100 / NumPages percent.
        /// </summary>
        [Tunable, TunableComment("Min length of a Fiction novel.")]
        static int kLengthFictionMin = 100;
        [Tunable, TunableComment("Max length of a Fiction novel.")]
        static int kLengthFictionMax = 150;

        [Tunable, TunableComment("Min length of a Non-Fiction novel.")]
        static int kLengthNonFictionMin = 100;
        [Tunable, TunableComment("Max length of a Non-Fiction novel.")]
        static int kLengthNonFictionMax = 150;

        [Tunable, TunableComment("Min length of a Trashy novel.")]
        static int kLengthTrashyMin = 100;
        [Tunable, TunableComment("Max length of a Trashy novel.")]
        static int kLengthTrashyMax = 150;

        [Tunable, TunableComment("Min length of a Drama novel.")]
        static int kLengthDramaMin = 100;
        [Tunable, TunableComment("Max length of a Drama novel.")]
        static int kLengthDramaMax = 150;

        [Tunable, TunableComment("Min length of a SciFi novel.")]
        static int kLengthSciFiMin = 100;
        [Tunable, TunableComment("Max length of a SciFi novel.")]
        static int kLengthSciFiMax = 150;

        [Tunable, TunableComment("Min length of a Fantasy novel.")]
        static int kLengthFantasyMin = 100;
        [Tunable, TunableComment("Max length of a Fantasy novel.")]
        static int kLengthFantasyMax = 150;

        [Tunable, TunableComment("Min length of a Humor novel.")]
        static int kLengthHumorMin = 100;
        [Tunable, TunableComment("Max length of a Humor novel.")]
        static int kLengthHumorMax = 150;

        [Tunable, TunableComment("Min length of a Satire novel.")]
        static int kLengthSatireMin = 100;
        [Tunable, TunableComment("Max length of a Satire novel.")]
        static int kLengthSatireMax = 150;

        [Tunable, TunableComment("Min length of a Mystery novel.")]
        static int kLengthMysteryMin = 100;
        [Tunable, TunableComment("Max length of a Mystery novel.")]
        static int kLengthMysteryMax = 150;

        [Tunable, TunableComment("Min length of a Romance novel.")]
        static int kLengthRomanceMin = 100;
        [Tunable, TunableComment("Max length of a Romance novel.")]
        static int kLengthRomanceMax = 150;

        [Tunable, TunableComment("Min length of a Historical novel.")]
        static int kLengthHistoricalMin = 100;
        [Tunable, TunableComment("Max length of a Historical novel.")]
        static int kLengthHistoricalMax = 150;

        [Tunable, TunableComment("Min length of a Childrens book.")]
        static int kLengthChildrensMin = 100;
        [Tunable, TunableComment("Max length of a Childrens book.")]
        static int kLengthChildrensMax = 150;

        [Tunable, TunableComment("Min length of a Vaudeville.")]
        static int kLengthVaudevilleMin = 100;
        [Tunable, TunableComment("Max length of a Vaudeville.")]
        static int kLengthVaudevilleMax = 150;

        [Tunable, TunableComment("Min length of a Biography.")]
        static int kLengthBiographyMin = 100;
        [Tunable, TunableComment("Max length of a Biography.")]
        static int kLengthBiographyMax = 150;

        [Tunable, TunableComment("Min length of an Article.")]
        static int kLengthArticleMin = 100;
        [Tunable, TunableComment("Max length of an Article.")]
        static int kLengthArticleMax = 150;

        [Tunable, TunableComment("Min length of a an Autobiography.")]
        static int kLengthAutobiographyMin = 100;
        [Tunable, TunableComment("Max length of an Autobiography.")]
        static int kLengthAutobiographyMax = 150;

        [Tunable, TunableComment("Min length of a Masterpiece.")]
        static int kLengthMasterpieceMin = 100;
        [Tunable, TunableComment("Max length of a Masterpiece.")]
        static int kLengthMasterpieceMax = 150;

        [Tunable, TunableComment("Min length of a Political Memoir.")]
        static int kLengthPoliticalMemoirMin = 100;
        [Tunable, TunableComment("Max length of a Political Memoir.")]
        static int kLengthPoliticalMemoirMax = 150;

        [Tunable, TunableComment("Min length of a Life Story.")]
        static int kLengthLifeStoryMin = 100;
        [Tunable, TunableComment("Max length of a Life Story.")]
        static int kLengthLifeStoryMax = 150;

        [Tunable, TunableComment("Min length for a book of Poetry.")]
        static int kLengthPoetryMin = 100;
        [Tunable, TunableComment("Max length for a book of Poetry.")]
        static int kLengthPoetryMax = 150;

        [Tunable, TunableComment("Min length of a Horror.")]
        static int kLengthHorrorMin = 100;
        [Tunable, TunableComment("Max length of a Horror.")]
        static int kLengthHorrorMax = 150;

        [Tunable, TunableComment("Min length of a book of Sports.")]
        static int kLengthSportsMin = 100;
        [Tunable, TunableComment("Max length of a book of Sports.")]
        static int kLengthSportsMax = 150;

        [Tunable, TunableComment("Min length of a comic book.")]
        static int kLengthComicMin = 100;
        [Tunable, TunableComment("Max length of a comic book.")]
        static int kLengthComicMax = 150;

        /**********************************************/

        [Tunable, TunableComment("Required writing skill level for Trashy.")]
        static int kMinLevelForTrashy = 2;

        /// <summary>
        /// Writing-level gates read by CanWriteGenre. Where a trait has its own threshold, that
        /// threshold replaces the normal one instead of adding to it. SkillLevelUpText also
        /// compares the current level with these values to hold back the level-up text for trait
        /// sims.
        /// </summary>
        [Tunable, TunableComment("Required writing skill level for Drama.")]
        static int kMinLevelForDrama = 3;

        [Tunable, TunableComment("Required writing skill level for SciFi.")]
        static int kMinLevelForSciFi = 4;
        /// <summary>
        /// With 0, a Computer Whiz can write SciFi at any Writing level, because CanWriteGenre
        /// compares with &gt;=.
        /// </summary>
        [Tunable, TunableComment("Required writing skill level for SciFi if the Sim is a Computer Whiz.")]
        static int kMinLevelForSciFiComputerWhiz = 0;
        /// <summary>
        /// Fantasy has no level gate. CanWriteGenre only counts completed SciFi writings in
        /// WrittenBookGenreCount.
        /// </summary>
        [Tunable, TunableComment("Number of SciFi novels written for Fantasy.")]
        static int kNumSciFiWrittenForFantasy = 3;

        [Tunable, TunableComment("Required writing skill level for Humor.")]
        static int kMinLevelForHumor = 5;
        [Tunable, TunableComment("Required writing skill level for Humor if Sim has Good Sense of Humor trait.")]
        static int kMinLevelForHumorGoodSenseOfHumor = 2;
        /// <summary>
        /// A sim without the AvantGarde trait unlocks Satire through this many completed Humor
        /// writings. An AvantGarde sim is checked only against kMinLevelForSatireAvantGarde
        /// instead.
        /// </summary>
        [Tunable, TunableComment("Number of Humor novels written for Satire.")]
        static int kNumHumorWrittenForSatire = 3;

        [Tunable, TunableComment("Required writing skill level for Mystery.")]
        static int kMinLevelForMystery = 7;

        [Tunable, TunableComment("Required writing skill level for Romance.")]
        static int kMinLevelForRomance = 9;
        [Tunable, TunableComment("Required writing skill level for Romance if Sim has Helpess Romantic trait.")]
        static int kMinLevelForRomanceHelplessRomantic = 2;

        /// <summary>
        /// CanWriteGenre also requires SimDescription.Elder for Historical. SkillLevelUpText holds
        /// back the level-up text for younger sims at this level.
        /// </summary>
        [Tunable, TunableComment("Required writing skill level for History.  Sim must also be an elder.")]
        static int kMinLevelForHistory = 6;

        [Tunable, TunableComment("Required writing skill level for Childrens.")]
        static int kMinLevelForChildrens = 3;
        /// <summary>
        /// Children's books need both gates at once: Writing at kMinLevelForChildrens and Painting
        /// at this level.
        /// </summary>
        [Tunable, TunableComment("Required painting skill level for Childrens.")]
        static int kMinLevelPaintingForChildrens = 6;

        /// <summary>
        /// Vaudeville requires at least this many completed writings in each of Drama, SciFi,
        /// Humor, Mystery and Romance. That is fifteen writings with the default of 3, if none of
        /// the five falls short.
        /// </summary>
        [Tunable, TunableComment("Number of books written in each Drama, SciFi, Humor, Mystery and Romance for Vaudeville.")]
        static int kNumEachGenreForVaudeville = 3;

        /// <summary>
        /// Articles need a Journalism occupation at this career level or higher. Skill level plays
        /// no part.
        /// </summary>
        [Tunable, TunableComment("Required Journalism level for Article.")]
        static int kMinLevelJournalismForArticle = 3;

        /// <summary>
        /// Autobiography is gated only by completed Biography writings. Masterpiece needs this
        /// total of completed writings in any genre and also the skill at its maximum level.
        /// </summary>
        [Tunable, TunableComment("Number of Biographies written for Autobiography.")]
        static int kNumBiographiesWrittenForAutoBiography = 3;

        [Tunable, TunableComment("Number of total books written for Masterpiece.")]
        static int kNumBooksWrittenForMasterpiece = 3;

        [Tunable, TunableComment("Required writing skill level for Poetry.")]
        static int kMinLevelForPoetry = 7;
        /// <summary>
        /// Poetry and Horror are writable only while ProductVersion.EP8 is installed. A Brooding
        /// sim at 0 can write Poetry from the start. If a sim has both Brooding and AvantGarde, the
        /// Brooding check is made first.
        /// </summary>
        [Tunable, TunableComment("Required writing skill level for Poetry if the Sim has Brooding Trait.")]
        static int kMinLevelForPoetryBrooding = 0;
        [Tunable, TunableComment("Required writing skill level for writing Poetry if the Sim has Avant Garde Trait.")]
        static int kMinLevelForPoetryAvantGarde = 2;
        [Tunable, TunableComment("Required writing skill level for writing Satire if the Sim has Avant Garde Trait.")]
        static int kMinLevelForSatireAvantGarde = 4;

        [Tunable, TunableComment("Required writing skill level for Horror.")]
        static int kMinLevelForHorror = 7;
        /// <summary>
        /// SupernaturalFan is checked before SupernaturalSkeptic. A sim with only the skeptic trait
        /// can never write Horror, whatever the level.
        /// </summary>
        [Tunable, TunableComment("Required writing skill level for Horror if the Sim has SupernaturalFan Trait.")]
        static int kMinLevelForHorrorSupernaturalFan = 0;

        /// <summary>
        /// For Sports, either path is enough: this level in a SportsAgentCareer occupation or
        /// kMinLevelForSports in Writing. Both need ProductVersion.EP9.
        /// </summary>
        [Tunable, TunableComment("Required level in the Sports Coach career to write a Sports book.")]
        static int kMinCoachCareerLevelForSports = 3;
        [Tunable, TunableComment("Required writing skill level for a Sports book.")]
        static int kMinLevelForSports = 3;

        /// <summary>
        /// A comic needs Writing at kMinLevelForComic plus either Street Art or Painting at its
        /// level. The Writing check must pass before either art skill is looked at.
        /// </summary>
        [Tunable, TunableComment("Required level in the Street Art skill to write a Comic book.")]
        static int kMinLevelForComicViaStreetArt = 1;
        [Tunable, TunableComment("Required level in the Painting skill to write a Comic book.")]
        static int kMinLevelForComicViaPainting = 1;
        [Tunable, TunableComment("Required level in the Writing skill to write a Comic book.")]
        static int kMinLevelForComic = 1;

        /// <summary>
        /// Terms of GetWritingRate, in pages per unit of the deltaTime passed to the update
        /// methods. With these defaults the additive terms reach at most 0.05 + 0.05 + 0.1 + 0.1 +
        /// 0.1 = 0.4, before the speed-writer and Perfectionist multipliers are applied.
        /// </summary>
        [Tunable, TunableComment("The base PPM a Sim will write with no other bonuses added.")]
        static float kRateBasePPM = .05f;
        [Tunable, TunableComment("If a Sim is a book worm, this is added to their total PPM.")]
        static float kRateBookWormBonusPPM = .05f;
        [Tunable, TunableComment("A Sim with max writing skill will have this amount added to their total PPM.")]
        static float kRateMaxWritingSkillPPM = .1f;
        /// <summary>
        /// Both count caps clamp the count before it is divided. A sim who has read 80 books gets
        /// the same 0.1 as one who has read 50, and 25 read books give half of it, 0.05.
        /// </summary>
        [Tunable, TunableComment("The 'Books Written' bonus is cut off after the Sim has written this many books.")]
        static float kRateMaxBooksWritten = 25;
        [Tunable, TunableComment("The amount added to the total PPM if the number of books a Sim has written is >= 'kMaxBooksWritten'.")]
        static float kRateMaxBooksWrittenPPM = .1f;
        [Tunable, TunableComment("The 'Books Read' bonus is cut off after the Sim has read this many books.")]
        static float kRateMaxBooksRead = 50;
        [Tunable, TunableComment("The amount added to the total PPM if the number of books a Sim has read is >= 'kMaxBooksRead'.")]
        static float kRateMaxBooksReadPPM = .1f;
        /// <summary>
        /// Multiplies the whole sum of the additive terms, not just the base rate. A 0.22 rate
        /// becomes 0.44.
        /// </summary>
        [Tunable, TunableComment("The final PPM rate is multiplied by this if the Sim is a speed writer.")]
        static float kRateSpeedWriterMultiplier = 2.0f;

        /// <summary>
        /// Both update methods compare the rate to these caps before it is scaled by deltaTime.
        /// Below 1 there is no glow, below 2 a weak glow, and otherwise a strong glow.
        /// </summary>
        [Tunable, TunableComment("PPM rates below this cap will have no glow.")]
        static float kNoGlowWritingRateCap = 1.0f;
        [Tunable, TunableComment("PPM rates below this cap will have weak glow.")]
        static float kWeakGlowWritingRateCap = 2.0f;

        /// <summary>
        /// Base chances, in percent, for the 0 to 100 roll in SetWritingQuality, picked by
        /// SkillLevel. Level 0 uses the level 1 row. Flop is tested first, then best seller, then
        /// hit, and any roll above all three bands is Normal.
        /// </summary>
        [Tunable] static float kQualityLevel1ChanceFlop = 20;
        [Tunable] static float kQualityLevel1ChanceHit = 1;
        [Tunable] static float kQualityLevel1ChanceBestSeller = 1;

        [Tunable] static float kQualityLevel2ChanceFlop = 20;
        [Tunable] static float kQualityLevel2ChanceHit = 1;
        [Tunable] static float kQualityLevel2ChanceBestSeller = 1;

        [Tunable] static float kQualityLevel3ChanceFlop = 20;
        [Tunable] static float kQualityLevel3ChanceHit = 1;
        [Tunable] static float kQualityLevel3ChanceBestSeller = 1;

        [Tunable] static float kQualityLevel4ChanceFlop = 20;
        [Tunable] static float kQualityLevel4ChanceHit = 1;
        [Tunable] static float kQualityLevel4ChanceBestSeller = 1;

        [Tunable] static float kQualityLevel5ChanceFlop = 20;
        [Tunable] static float kQualityLevel5ChanceHit = 1;
        [Tunable] static float kQualityLevel5ChanceBestSeller = 1;

        [Tunable] static float kQualityLevel6ChanceFlop = 20;
        [Tunable] static float kQualityLevel6ChanceHit = 1;
        [Tunable] static float kQualityLevel6ChanceBestSeller = 1;

        [Tunable] static float kQualityLevel7ChanceFlop = 20;
        [Tunable] static float kQualityLevel7ChanceHit = 1;
        [Tunable] static float kQualityLevel7ChanceBestSeller = 1;

        [Tunable] static float kQualityLevel8ChanceFlop = 20;
        [Tunable] static float kQualityLevel8ChanceHit = 1;
        [Tunable] static float kQualityLevel8ChanceBestSeller = 1;

        [Tunable] static float kQualityLevel9ChanceFlop = 20;
        [Tunable] static float kQualityLevel9ChanceHit = 1;
        [Tunable] static float kQualityLevel9ChanceBestSeller = 1;

        [Tunable] static float kQualityLevel10ChanceFlop = 20;
        [Tunable] static float kQualityLevel10ChanceHit = 1;
        [Tunable] static float kQualityLevel10ChanceBestSeller = 1;

        /// <summary>
        /// The modifier grows with each completed writing of the same genre. At 0.5 per writing it
        /// reaches the kQualityMaxPercentChangeForHiddenSkill cap of 100 after 200 writings.
        /// </summary>
        [Tunable, TunableComment("Percent change per book written in a genre.  Added to to hit and best seller, subtracted from flop.")]
        static float kQualityPercentChangePerHiddenSkillPoint = .5f;
        [Tunable, TunableComment("Max percent change from hidden skill.  100 means if you write enough you can guarantee a best seller.")]
        static float kQualityMaxPercentChangeForHiddenSkill = 100;

        /// <summary>
        /// Applies only when mNovelistGenre equals the finished writing's genre. CheckForNovelist
        /// sets that genre once the most-written genre reaches kNumWritingsofGenreForNovelist.
        /// </summary>
        [Tunable, TunableComment("This number is added to the chance of a hit whenever a 'Novelist' of a genre is writing a book of that genre .")]
        static float kQualityNovelistHitBonus = 5;
        [Tunable, TunableComment("This number is added to the chance of a best seller whenever a 'Novelist' of a genre is writing a book of that genre .")]
        static float kQualityNovelistBestSellerBonus = 5;

        /// <summary>
        /// Granted while IsProlificAuthor holds. That is decided afresh at each grading from the
        /// total number of completed writings.
        /// </summary>
        [Tunable, TunableComment("This number is added to the chance of a hit whenever a 'Prolific Authoer' is writing a book.")]
        static float kQualityProlificAuthorHitBonus = 15;
        [Tunable, TunableComment("This number is added to the chance of a best seller whenever a 'Prolific Authoer' is writing a book.")]
        static float kQualityProlificAuthorBestSellerBonus = 15;

        /// <summary>
        /// Added when the writing being graded has its HasReceivedAdviceFromBoss flag set. The
        /// bonus belongs to that one writing, not to the skill.
        /// </summary>
        [Tunable, TunableComment("This number is added to the chance of a hit whenever a Sim receives an advice from the Journalism Boss.")]
        static float kQualityIncreaseHitJournalismBoss = 15;
        [Tunable, TunableComment("This number is added to the chance of a best seller whenever a Sim receives an advice from the Journalism Boss.")]
        static float kQualityIncreaseBestSellerJournalismBoss = 15;

        /// <summary>
        /// Added while the skill-wide HasOpportunityRewardQualityIncrease flag is set.
        /// SetWritingQuality does not clear it, so it applies to every writing graded while it
        /// stays on.
        /// </summary>
        [Tunable, TunableComment("This number is added to the chance of a hit as an opportunity reward.")]
        static float kQualityIncreaseHitOpportunityReward = 15;
        [Tunable, TunableComment("This number is added to the chance of a best seller as an opportunity reward.")]
        static float kQualityIncreaseBestSellerOpportunityReward = 15;

        /// <summary>
        /// Used in three places. UpdateWritingProgress pays when the whole percent is a multiple of
        /// this value. UpdateComicProgress skips a percent at the same points. PartialWorkPayment
        /// pays for this fraction of the pages. With 20, payments fall near 20, 40, 60 and 80
        /// percent.
        /// </summary>
        [Tunable, TunableComment("Submit partial work every X percent.")]
        static float kPartialWorkSubmitEveryXPercent = 20;

        /// <summary>
        /// PartialWorkPayment multiplies the pages in one step by the value for the current
        /// SkillLevel. Level 0 uses this level 1 value, and a level outside 0 to 10 also keeps it.
        /// </summary>
        [Tunable, TunableComment("Value per page for skill level 1 when submitting partial work.")]
        static float kPartialWorkPageValue1 = .2f;
        [Tunable, TunableComment("Value per page for skill level 2 when submitting partial work.")]
        static float kPartialWorkPageValue2 = .3f;
        [Tunable, TunableComment("Value per page for skill level 3 when submitting partial work.")]
        static float kPartialWorkPageValue3 = .4f;
        [Tunable, TunableComment("Value per page for skill level 4 when submitting partial work.")]
        static float kPartialWorkPageValue4 = .5f;
        [Tunable, TunableComment("Value per page for skill level 5 when submitting partial work.")]
        static float kPartialWorkPageValue5 = .6f;
        [Tunable, TunableComment("Value per page for skill level 6 when submitting partial work.")]
        static float kPartialWorkPageValue6 = .7f;
        [Tunable, TunableComment("Value per page for skill level 7 when submitting partial work.")]
        static float kPartialWorkPageValue7 = .8f;
        [Tunable, TunableComment("Value per page for skill level 8 when submitting partial work.")]
        static float kPartialWorkPageValue8 = .9f;
        [Tunable, TunableComment("Value per page for skill level 9 when submitting partial work.")]
        static float kPartialWorkPageValue9 = 1.0f;
        [Tunable, TunableComment("Value per page for skill level 10 when submitting partial work.")]
        static float kPartialWorkPageValue10 = 1.5f;


        /// <summary>
        /// Per-genre base royalty ranges, read through GetMinMaxRoyalty. SetWritingRoyalty draws
        /// the base from the range, and GetRoyaltyRating rates the genre by the integer mean of its
        /// min and max.
        /// </summary>
        [Tunable, TunableComment("Min Royalty of a Fiction novel.")]
        static int kRoyaltyFictionMin = 100;
        [Tunable, TunableComment("Max Royalty of a Fiction novel.")]
        static int kRoyaltyFictionMax = 150;

        [Tunable, TunableComment("Min Royalty of a Non-Fiction novel.")]
        static int kRoyaltyNonFictionMin = 100;
        [Tunable, TunableComment("Max Royalty of a Non-Fiction novel.")]
        static int kRoyaltyNonFictionMax = 150;

        [Tunable, TunableComment("Min Royalty of a Trashy novel.")]
        static int kRoyaltyTrashyMin = 100;
        [Tunable, TunableComment("Max Royalty of a Trashy novel.")]
        static int kRoyaltyTrashyMax = 150;

        [Tunable, TunableComment("Min Royalty of a Drama novel.")]
        static int kRoyaltyDramaMin = 100;
        [Tunable, TunableComment("Max Royalty of a Drama novel.")]
        static int kRoyaltyDramaMax = 150;

        [Tunable, TunableComment("Min Royalty of a SciFi novel.")]
        static int kRoyaltySciFiMin = 100;
        [Tunable, TunableComment("Max Royalty of a SciFi novel.")]
        static int kRoyaltySciFiMax = 150;

        [Tunable, TunableComment("Min Royalty of a Fantasy novel.")]
        static int kRoyaltyFantasyMin = 100;
        [Tunable, TunableComment("Max Royalty of a Fantasy novel.")]
        static int kRoyaltyFantasyMax = 150;

        [Tunable, TunableComment("Min Royalty of a Humor novel.")]
        static int kRoyaltyHumorMin = 100;
        [Tunable, TunableComment("Max Royalty of a Humor novel.")]
        static int kRoyaltyHumorMax = 150;

        [Tunable, TunableComment("Min Royalty of a Satire novel.")]
        static int kRoyaltySatireMin = 100;
        [Tunable, TunableComment("Max Royalty of a Satire novel.")]
        static int kRoyaltySatireMax = 150;

        [Tunable, TunableComment("Min Royalty of a Mystery novel.")]
        static int kRoyaltyMysteryMin = 100;
        [Tunable, TunableComment("Max Royalty of a Mystery novel.")]
        static int kRoyaltyMysteryMax = 150;

        [Tunable, TunableComment("Min Royalty of a Romance novel.")]
        static int kRoyaltyRomanceMin = 100;
        [Tunable, TunableComment("Max Royalty of a Romance novel.")]
        static int kRoyaltyRomanceMax = 150;

        [Tunable, TunableComment("Min Royalty of a Historical novel.")]
        static int kRoyaltyHistoricalMin = 100;
        [Tunable, TunableComment("Max Royalty of a Historical novel.")]
        static int kRoyaltyHistoricalMax = 150;

        [Tunable, TunableComment("Min Royalty of a Childrens book.")]
        static int kRoyaltyChildrensMin = 100;
        [Tunable, TunableComment("Max Royalty of a Childrens book.")]
        static int kRoyaltyChildrensMax = 150;

        [Tunable, TunableComment("Min Royalty of a Vaudeville.")]
        static int kRoyaltyVaudevilleMin = 100;
        [Tunable, TunableComment("Max Royalty of a Vaudeville.")]
        static int kRoyaltyVaudevilleMax = 150;

        [Tunable, TunableComment("Min Royalty of a Biography.")]
        static int kRoyaltyBiographyMin = 100;
        [Tunable, TunableComment("Max Royalty of a Biography.")]
        static int kRoyaltyBiographyMax = 150;

        [Tunable, TunableComment("Min Royalty of an Article.")]
        static int kRoyaltyArticleMin = 100;
        [Tunable, TunableComment("Max Royalty of an Article.")]
        static int kRoyaltyArticleMax = 150;

        [Tunable, TunableComment("Min Royalty of a an Autobiography.")]
        static int kRoyaltyAutobiographyMin = 100;
        [Tunable, TunableComment("Max Royalty of an Autobiography.")]
        static int kRoyaltyAutobiographyMax = 150;

        [Tunable, TunableComment("Min Royalty of a Masterpiece.")]
        static int kRoyaltyMasterpieceMin = 100;
        [Tunable, TunableComment("Max Royalty of a Masterpiece.")]
        static int kRoyaltyMasterpieceMax = 150;

        [Tunable, TunableComment("Min Royalty of a Political Memoir.")]
        static int kRoyaltyPoliticalMemoirMin = 100;
        [Tunable, TunableComment("Max Royalty of a Political Memoir.")]
        static int kRoyaltyPoliticalMemoirMax = 150;

        [Tunable, TunableComment("Min Royalty of a Life Story.")]
        static int kRoyaltyLifeStoryMin = 100;
        [Tunable, TunableComment("Max Royalty of a Life Story.")]
        static int kRoyaltyLifeStoryMax = 150;

        [Tunable, TunableComment("Min Royalty for a book of Poetry.")]
        static int kRoyaltyPoetryMin = 100;
        [Tunable, TunableComment("Max Royalty for a book of Poetry.")]
        static int kRoyaltyPoetryMax = 150;

        [Tunable, TunableComment("Min Royalty of a Horror.")]
        static int kRoyaltyHorrorMin = 100;
        [Tunable, TunableComment("Max Royalty of a Horror.")]
        static int kRoyaltyHorrorMax = 150;

        [Tunable, TunableComment("Min Royalty of a book of Sports.")]
        static int kRoyaltySportsMin = 100;
        [Tunable, TunableComment("Max Royalty of a book of Sports.")]
        static int kRoyaltySportsMax = 150;

        [Tunable, TunableComment("Min Royalty of a comic book.")]
        static int kRoyaltyComicMin = 100;
        [Tunable, TunableComment("Max Royalty of a comic book.")]
        static int kRoyaltyComicMax = 150;

        /// <summary>
        /// Scaled linearly by SkillLevel / MaxSkillLevel and multiplied by the base royalty. At
        /// half the maximum level the base gains 1 × itself; at the maximum it gains 2 × itself.
        /// </summary>
        [Tunable, TunableComment("This number is multiplied to your base value when at max writing skill, half when halfway through the skill, etc.")]
        static float kRoyaltyMaxWritingSkillMultiplier = 2;

        /// <summary>
        /// Each earlier completed writing in the genre adds 0.1 × base to the royalty. The product
        /// is clamped at kRoyaltyMaxPercentHiddenSkill, so with these defaults it stops growing
        /// after 30 writings, at 3 × base.
        /// </summary>
        [Tunable, TunableComment("Hidden skill multiplier change per book written in a genre.")]
        static float kRoayltyMultiplierChangePerHiddenSkillPoint = .1f;
        [Tunable, TunableComment("The max value of the hidden skill multiplier.")]
        static float kRoyaltyMaxPercentHiddenSkill = 3;

        /// <summary>
        /// GetTraitBonus adds this share of the base royalty once for each matching trait or buff.
        /// Three matches add 0.75 × base.
        /// </summary>
        [Tunable, TunableComment("The multiplier used when a Sim has a certain trait/genre combo.  They may have more than one of these.")]
        static float kRoyaltyTraitMultiplier = .25f;

        /// <summary>
        /// Applied after the skill, genre and trait additions have been summed. A Normal writing
        /// keeps its sum unchanged.
        /// </summary>
        [Tunable, TunableComment("The final multiplier used if the writing is a flop.  A value < 1 will reduce the overall value.")]
        static float kRoyaltyQualityMultiplierFlop = .5f;
        [Tunable, TunableComment("The final multiplier used if the writing is a hit.")]
        static float kRoyaltyQualityMultiplierHit = 1.5f;
        [Tunable, TunableComment("The final multiplier used if the writing is a best seller.")]
        static float kRoyaltyQualityMultiplierBestSeller = 3;

        /// <summary>
        /// Per-genre value ranges used inline by SetWritingValue. Comic has no entry, so its value
        /// stays in the 100 to 150 default range.
        /// </summary>
        [Tunable, TunableComment("Min Value of a Ficitn novel.")]
        static int kValueFictionMin = 100;
        [Tunable, TunableComment("Max Value of a Fiction novel.")]
        static int kValueFictionMax = 150;

        [Tunable, TunableComment("Min Value of a Non-Fiction novel.")]
        static int kValueNonFictionMin = 100;
        [Tunable, TunableComment("Max Value of a Non-Fiction novel.")]
        static int kValueNonFictionMax = 150;

        [Tunable, TunableComment("Min Value of a Trashy novel.")]
        static int kValueTrashyMin = 100;
        [Tunable, TunableComment("Max Value of a Trashy novel.")]
        static int kValueTrashyMax = 150;

        [Tunable, TunableComment("Min Value of a Drama novel.")]
        static int kValueDramaMin = 100;
        [Tunable, TunableComment("Max Value of a Drama novel.")]
        static int kValueDramaMax = 150;

        [Tunable, TunableComment("Min Value of a SciFi novel.")]
        static int kValueSciFiMin = 100;
        [Tunable, TunableComment("Max Value of a SciFi novel.")]
        static int kValueSciFiMax = 150;

        [Tunable, TunableComment("Min Value of a Fantasy novel.")]
        static int kValueFantasyMin = 100;
        [Tunable, TunableComment("Max Value of a Fantasy novel.")]
        static int kValueFantasyMax = 150;

        [Tunable, TunableComment("Min Value of a Humor novel.")]
        static int kValueHumorMin = 100;
        [Tunable, TunableComment("Max Value of a Humor novel.")]
        static int kValueHumorMax = 150;

        [Tunable, TunableComment("Min Value of a Satire novel.")]
        static int kValueSatireMin = 100;
        [Tunable, TunableComment("Max Value of a Satire novel.")]
        static int kValueSatireMax = 150;

        [Tunable, TunableComment("Min Value of a Mystery novel.")]
        static int kValueMysteryMin = 100;
        [Tunable, TunableComment("Max Value of a Mystery novel.")]
        static int kValueMysteryMax = 150;

        [Tunable, TunableComment("Min Value of a Romance novel.")]
        static int kValueRomanceMin = 100;
        [Tunable, TunableComment("Max Value of a Romance novel.")]
        static int kValueRomanceMax = 150;

        [Tunable, TunableComment("Min Value of a Historical novel.")]
        static int kValueHistoricalMin = 100;
        [Tunable, TunableComment("Max Value of a Historical novel.")]
        static int kValueHistoricalMax = 150;

        [Tunable, TunableComment("Min Value of a Childrens book.")]
        static int kValueChildrensMin = 100;
        [Tunable, TunableComment("Max Value of a Childrens book.")]
        static int kValueChildrensMax = 150;

        [Tunable, TunableComment("Min Value of a Vaudeville.")]
        static int kValueVaudevilleMin = 100;
        [Tunable, TunableComment("Max Value of a Vaudeville.")]
        static int kValueVaudevilleMax = 150;

        [Tunable, TunableComment("Min Value of a Biography.")]
        static int kValueBiographyMin = 100;
        [Tunable, TunableComment("Max Value of a Biography.")]
        static int kValueBiographyMax = 150;

        [Tunable, TunableComment("Min Value of an Article.")]
        static int kValueArticleMin = 100;
        [Tunable, TunableComment("Max Value of an Article.")]
        static int kValueArticleMax = 150;

        [Tunable, TunableComment("Min Value of a an Autobiography.")]
        static int kValueAutobiographyMin = 100;
        [Tunable, TunableComment("Max Value of an Autobiography.")]
        static int kValueAutobiographyMax = 150;

        [Tunable, TunableComment("Min Value of a Masterpiece.")]
        static int kValueMasterpieceMin = 100;
        [Tunable, TunableComment("Max Value of a Masterpiece.")]
        static int kValueMasterpieceMax = 150;

        [Tunable, TunableComment("Min Value of a Political Memoir.")]
        static int kValuePoliticalMemoirMin = 100;
        [Tunable, TunableComment("Max Value of a Political Memoir.")]
        static int kValuePoliticalMemoirMax = 150;

        [Tunable, TunableComment("Min Value of a Life Story.")]
        static int kValueLifeStoryMin = 100;
        [Tunable, TunableComment("Max Value of a Life Story.")]
        static int kValueLifeStoryMax = 150;

        [Tunable, TunableComment("Min Value of a book of Poetry.")]
        static int kValuePoetryMin = 100;
        [Tunable, TunableComment("Max Value of a book of Poetry.")]
        static int kValuePoetryMax = 150;

        [Tunable, TunableComment("Min Value of a Horror Story.")]
        static int kValueHorrorMin = 100;
        [Tunable, TunableComment("Max Value of a Horror Story.")]
        static int kValueHorrorMax = 150;

        [Tunable, TunableComment("Min Value of a Sports Story.")]
        static int kValueSportsMin = 100;
        [Tunable, TunableComment("Max Value of a Sports Story.")]
        static int kValueSportsMax = 150;

        /// <summary>
        /// Value quality multipliers, applied to the drawn value alone. Skill, traits and genre
        /// history do not affect value.
        /// </summary>
        [Tunable, TunableComment("The final multiplier used if the writing is a flop.  A value < 1 will reduce the overall value.")]
        static float kValueQualityMultiplierFlop = .5f;
        [Tunable, TunableComment("The final multiplier used if the writing is a hit.")]
        static float kValueQualityMultiplierHit = 1.5f;
        [Tunable, TunableComment("The final multiplier used if the writing is a best seller.")]
        static float kValueQualityMultiplierBestSeller = 2;


        /// <summary>
        /// ShowCompletedWritingDialog draws a number between 1 and this count and appends it to
        /// keys such as "Finished" + genre name. The localization table must hold that many strings
        /// for every genre that can finish.
        /// </summary>
        [Tunable, TunableComment("The number of 'finished' dialog strings per genre.")]
        static int kDialogsPerGenre = 2;
        /// <summary>
        /// Same scheme for the quality sentence, with keys built as "Finished" + quality name +
        /// number. It is used for every quality other than Normal.
        /// </summary>
        [Tunable, TunableComment("The number of flop/hit/best seller dialog strings.")]
        static int kDialogsPerQuality = 3;

        /// <summary>
        /// MoneyEarned sets the speed-writer flag once mMoneyMade reaches this amount. Partial work
        /// payments and royalty payouts both pass through MoneyEarned, so both count toward it.
        /// </summary>
        [Tunable, TunableComment("Total money earned from royalties to become a speed writer.")]
        static int kMoneyMadeForSpeedWriter = 10000;
        /// <summary>
        /// CheckForNovelist compares the count of the most-written genre with this value. The
        /// Novelist lifetime opportunity counts as completed as soon as a genre has been stored.
        /// </summary>
        [Tunable, TunableComment("Number of novels written in a genre to become a '<Genre> Novelist'.")]
        static int kNumWritingsofGenreForNovelist = 10;

        /// <summary>
        /// IsProlificAuthor compares the total of completed writings with this.
        /// ProlificWriter.Completed and the quality bonus both call it each time, so nothing about
        /// the title is stored.
        /// </summary>
        [Tunable, TunableComment("Number of total writings for Prolific Author.")]
        static int kNumWritingsForProlificAuthor = 100;

        #endregion

        #region Royalties

        /// <summary>
        /// Books still earning royalties for one skill, all paid together by a single global alarm.
        /// The parameterless constructor registers nothing and leaves mSkill unset. The other
        /// constructor registers the alarm at once.
        /// </summary>
        [Persistable]
        public class RoyaltyAlarm
        {
            #region Members

            /// <summary>
            /// Handle of the Sunday alarm. RemoveRoyaltyAlarm sets it to kInvalidHandle after
            /// cancelling.
            /// </summary>
            AlarmHandle mAlarmHandle;

            /// <summary>
            /// One entry per earning book, holding the title, the amount paid at each payout and
            /// how many payouts it has had. Entries leave once paid kRoyaltyLength times.
            /// </summary>
            public List<RoyaltyInfo> RoyaltyList = new List<RoyaltyInfo>();

            /// <summary>
            /// Owning skill, used to reach the sim, to count money toward the speed-writer flag and
            /// to clear the skill's mRoyaltyAlarm.
            /// </summary>
            Writing mSkill;

            #endregion

            #region Constructors

            /// <summary>
            /// Leaves the alarm handle and mSkill unset.
            /// </summary>
            public RoyaltyAlarm()
            {
            }

            public RoyaltyAlarm(Writing skill)
            {
                // Registers an always-persisted alarm at kRoyaltyPayHour on Sundays, tied to the
                // skill owner's description. Each construction registers another alarm, so
                // MergeTravelData cancels the old object's alarm before it builds a new one.
                mAlarmHandle = AlarmManager.Global.AddAlarmDay(kRoyaltyPayHour, DaysOfTheWeek.Sunday, AlarmCallBack, "Royalty Alarm", AlarmType.AlwaysPersisted, skill.SkillOwner);
                mSkill = skill;
            }

            #endregion

            /// <summary>
            /// Pays every listed book at once, notifies the player, and retires the books that have
            /// reached kRoyaltyLength payouts.
            /// </summary>
            public void AlarmCallBack()
            {
                Sim sim = mSkill.SkillOwner.CreatedSim;

                // With no instantiated sim, or in a world that is not livable, nothing is paid and
                // TimesPaid stays the same. A skipped Sunday therefore does not use up one of a
                // book's payouts.
                if (sim == null || !GameUtils.IsCurrentWorldLivable())
                {
                    return;
                }

                int amount = 0;
                string details = string.Empty;
                List<RoyaltyInfo> removeList = new List<RoyaltyInfo>();

                // Each entry adds its amount and one payout. An entry that reaches kRoyaltyLength
                // is still paid this time. It is only gathered into removeList, because
                // RoyaltyList cannot change while the foreach is enumerating it.
                foreach (RoyaltyInfo info in RoyaltyList)
                {
                    amount += info.RoyaltyAmount;
                    info.TimesPaid++;

                    // Add to remove list
                    if (info.TimesPaid >= kRoyaltyLength)
                    {
                        removeList.Add(info);
                    }

                    // Builds one bullet line per book, with the title and the localized money
                    // amount, for the details part of the notification.
                    string price = Localization.LocalizeString("Ui/Global/Money:Money", info.RoyaltyAmount);
                    details += "• " + info.BookTitle + ": " + price + "\n";
                }

                // Display different dialog if there are too many payments
                if (RoyaltyList.Count > 5)
                {
                    // With more than five books the per-book lines are dropped and RoyaltyTNS gets
                    // an empty details argument. The total amount is still shown.
                    details = string.Empty;
                }

                // Counts the payout toward mMoneyMade and the speed-writer threshold, adds it to
                // the sim's funds, and reports it as a book-royalty GotPaidEvent.
                mSkill.MoneyEarned(amount);

                sim.ModifyFunds(amount);

                EventTracker.SendEvent(new GotPaidEvent(sim, (float)amount, GotPaidEvent.PayType.kBookRoyalties));

                Audio.StartSound("sting_completion_collecection");
                // The notification is shown only if the sim is selectable, in the female or male
                // text form of the owner.
                sim.ShowTNSIfSelectable(Localization.LocalizeString(mSkill.SkillOwner.IsFemale, "Gameplay/Skills/Writing:RoyaltyTNS", sim, amount, details), StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, sim.ObjectId);

                // Remove royalty info that have been paid enough times
                if (removeList.Count > 0)
                {
                    foreach (RoyaltyInfo rInfo in removeList)
                    {
                        // Each retired book's amount is taken off WeeklyRoyaltyTotal, so the
                        // weekly figure in the journal covers only books that are still paying.
                        if (RoyaltyList.Contains(rInfo))
                        {
                            mSkill.WeeklyRoyaltyTotal -= rInfo.RoyaltyAmount;
                            RoyaltyList.Remove(rInfo);
                        }
                    }

                    // Remove alarm
                    if (RoyaltyList.Count == 0)
                    {
                        // Once no book is left, the alarm is cancelled and the skill drops this
                        // object. AddBookToRoyaltyAlarm will then build a new alarm for the next
                        // book.
                        RemoveRoyaltyAlarm();
                    }
                }
            }

            /// <summary>
            /// Cancels the global alarm, invalidates the handle and clears the owning skill's
            /// mRoyaltyAlarm. After this call the object no longer pays anything.
            /// </summary>
            public void RemoveRoyaltyAlarm()
            {
                AlarmManager.Global.RemoveAlarm(mAlarmHandle);
                mAlarmHandle = AlarmHandle.kInvalidHandle;
                mSkill.mRoyaltyAlarm = null;
            }

            #region Royalty PSR

            /// <summary>
            /// Writes version 1, the entry count, then the title, amount and TimesPaid of each
            /// entry. RoayltyAlarmStreamReader reads these back in exactly this order, so the two
            /// must change together.
            /// </summary>
            public class RoyaltyAlarmStreamWriter : PropertyStreamWriter
            {
                public bool Export(RoyaltyAlarm data)
                {
                    // A null alarm writes no fields and still reports success.
                    if (data == null)
                    {
                        return true;
                    }

                    int version = 1;
                    mStream.Write(version);

                    int count = data.RoyaltyList.Count;
                    mStream.Write(count);
                    foreach (RoyaltyInfo info in data.RoyaltyList)
                    {
                        mStream.Write(info.BookTitle);
                        mStream.Write(info.RoyaltyAmount);
                        mStream.Write(info.TimesPaid);
                    }

                    return true;
                }
            }

            /// <summary>
            /// Reads the layout written by RoyaltyAlarmStreamWriter. Streams with a version above 1
            /// are refused and yield no alarm.
            /// </summary>
            public class RoayltyAlarmStreamReader : PropertyStreamReader
            {
                public bool Import(out RoyaltyAlarm data, Writing skill)
                {
                    data = null;

                    // With no child stream there is no saved alarm, so data stays null and false
                    // is returned.
                    if (mStream == null)
                        return false;

                    int version = mStream.ReadInt32();
                    if (version > 1)
                        return false;

                    int count = mStream.ReadInt32();
                    // A saved count of zero gives no alarm object at all, so a skill with nothing
                    // left to pay loads without a pending alarm.
                    if (count == 0)
                        return true;

                    // Constructing with the skill registers a new Sunday alarm before any entry is
                    // read. Each entry's TimesPaid is restored, so a book keeps the number of
                    // payouts it had left.
                    data = new RoyaltyAlarm(skill);

                    for (int i = 0; i < count; i++)
                    {
                        string title = mStream.ReadString();
                        int amount = mStream.ReadInt32();
                        int timesPaid = mStream.ReadInt32();

                        RoyaltyInfo info = new RoyaltyInfo(title, amount);
                        info.TimesPaid = timesPaid;

                        data.RoyaltyList.Add(info);
                    }

                    return true;
                }
            }

            #endregion
        }

        #endregion

        #endregion

        #region Members

        /// <summary>
        /// Total money passed to MoneyEarned, from partial work and from royalties. It drives the
        /// speed-writer unlock and the MoneyMade journal stat.
        /// </summary>
        int mMoneyMade;

        /// <summary>
        /// Once true, GetWritingRate multiplies the rate by kRateSpeedWriterMultiplier. Only
        /// MoneyEarned, ImportContent and MergeTravelData assign it.
        /// </summary>
        bool mSpeedWriter;

        /// <summary>
        /// Backing fields for the IsNew flags of the three lifetime opportunities. They are saved,
        /// loaded and merged with the rest of the state.
        /// </summary>
        bool mSpeedWriterIsNew = true;

        bool mProlificWriterIsNew = true;

        bool mNovelistIsNew = true;

        /// <summary>
        /// Genre that earned the Novelist title. While it equals a writing's genre, that writing
        /// gets the novelist quality bonuses. Novelist.Completed tests it against None.
        /// </summary>
        BookData.BookGenres mNovelistGenre;

        /// <summary>
        /// Completed writings keyed by title, so titles must be unique here. AddWritingToDataList
        /// and CreateRandomBook check titles against it. It is null until the first add or a load.
        /// </summary>
        public Dictionary<string, WrittenBookData> WrittenBookDataList;

        /// <summary>
        /// Completed-writing count per genre, used for quality, royalty, genre unlocks and the
        /// novelist check. A genre with no key counts as zero in NumCompleteWritingsOfGenre.
        /// </summary>
        public Dictionary<BookData.BookGenres, int> WrittenBookGenreCount;

        /// <summary>
        /// Most recently finished writing. It is saved under its own key, separately from the list.
        /// </summary>
        public WrittenBookData LastCompletedWriting;

        /// <summary>
        /// Work in progress for every genre except Comic. It is not in WrittenBookDataList until
        /// the completion code adds it.
        /// </summary>
        public WrittenBookData CurrentWriting;

        /// <summary>
        /// Work in progress for Comic writings, advanced by UpdateComicProgress.
        /// </summary>
        public WrittenBookData CurrentComic;

        /// <summary>
        /// Completed writing with the largest Royalty so far. An equal royalty keeps the earlier
        /// record.
        /// </summary>
        public WrittenBookData HighestRoyaltyWriting;

        /// <summary>
        /// Null while no book is earning. AddBookToRoyaltyAlarm creates it on demand, and
        /// RemoveRoyaltyAlarm clears it.
        /// </summary>
        RoyaltyAlarm mRoyaltyAlarm;

        /// <summary>
        /// Quality counters that CreateRandomBook increments and the journal shows. They are kept
        /// apart from the list, which NumCompleteWritingsOfQuality scans instead.
        /// </summary>
        public int NumFlops;

        public int NumHits;

        public int NumBestSellers;

        /// <summary>
        /// Shown by the WeeklyRoyalties stat. AlarmCallBack subtracts each book's amount when the
        /// book stops paying.
        /// </summary>
        public int WeeklyRoyaltyTotal;

        /// <summary>
        /// Only shown by the NumberOfScrappedWritings journal stat and carried through save and
        /// travel.
        /// </summary>
        public int ScrappedWritings;

        /// <summary>
        /// Set only by UnlockGenre and read by CanWriteGenre; no method here sets these flags back
        /// to false.
        /// </summary>
        bool mbCanWritePoliticalMemoir;

        bool mbCanWriteLifeStory;

        /// <summary>
        /// Subject named by a biography opportunity. A non-null subject unlocks Biography in
        /// CanWriteGenre, and LockGenre clears it.
        /// </summary>
        Sim mOpportunityBiographySubject;

        /// <summary>
        /// Extra royalty in percent, added after the quality multiplier. The property setter clamps
        /// negative values to zero.
        /// </summary>
        float mOpportunityRoyaltyIncreasePercentage;

        /// <summary>
        /// Adds the opportunity-reward hit and best-seller bonuses in SetWritingQuality while it is
        /// set.
        /// </summary>
        public bool HasOpportunityRewardQualityIncrease;

        /// <summary>
        /// Journal lists rebuilt by CreateSkillJournalInfo instead of being saved. They are null
        /// until that method runs.
        /// </summary>
        [Persistable(false)]
        List<ITrackedStat> mTrackedStats;

        [Persistable(false)]
        List<ILifetimeOpportunity> mLifetimeOpportunities;

        #endregion

        #region Skill Settings

        public Sim OpportunityBiographySubject
        {
            get { return mOpportunityBiographySubject; }
        }

        /// <summary>
        /// Number of books the royalty alarm is still paying, or 0 when there is no alarm.
        /// </summary>
        public int CurrentRoyaltyBookCount
        {
            get
            {
                return (mRoyaltyAlarm != null) ? mRoyaltyAlarm.RoyaltyList.Count : 0;
            }
        }

        public float OpportunityRoyaltyIncreasePercentage
        {
            get { return mOpportunityRoyaltyIncreasePercentage; }
            set
            {
                // Negative percentages become 0, so this term in SetWritingRoyalty can only add to
                // a royalty, never reduce it.
                mOpportunityRoyaltyIncreasePercentage = Math.Max(0f, value);
            }
        }

        #endregion

        #region Writing

        public Writing(SkillNames guid)
            : base(guid)
        {
        }

        private Writing()
        {
        }

        public override void InitSkill()
        {
            // The starting level is the number of completed writing toddler books. SkillPoints
            // then takes PointsForNextLevel at index SkillLevel - 1.
            SkillLevel = GetSkillBoostFromToddlerBooks();

            // The guard avoids index -1 when no toddler book has been completed. The skill then
            // starts at level 0 with its default points.
            if (SkillLevel > 0)
            {
                SkillPoints = PointsForNextLevel[SkillLevel - 1];
            }
        }

        public int GetSkillBoostFromToddlerBooks()
        {
            // Counts the owner's completed toddler books of the Writing kind. Used both for the
            // starting level and for the notification in OnSkillAddition.
            return BookToddler.CountCompletedToddlerBooks(mSkillOwner, BookToddlerData.Kinds.Writing);
        }

        /// <summary>
        /// Registers a writing under a title. With newWriting true the data becomes CurrentComic or
        /// CurrentWriting and stays out of WrittenBookDataList until completion. With false it goes
        /// straight into the list. It returns false and adds nothing if the title is already a
        /// completed writing. Otherwise it sends kStartedWritingNovel and returns true.
        /// </summary>
        public bool AddWritingToDataList(string title, int numPages, BookData.BookGenres genre, bool newWriting, Sim biographySubject)
        {
            if (WrittenBookDataList == null)
            {
                WrittenBookDataList = new Dictionary<string, WrittenBookData>();
            }

            WrittenBookData data;
            // Only completed titles are checked here. The title of the current work in progress is
            // not part of WrittenBookDataList.
            if (WrittenBookDataList.TryGetValue(title, out data))
            {
                return false;
            }

            data = new WrittenBookData();

            data.Title = title;
            data.NumPages = numPages;
            data.Genre = genre;
            data.BiographySubject = biographySubject;
            // New data starts at 0 percent. The update methods then raise PercentComplete toward
            // 100.
            data.PercentComplete = 0;

            if (newWriting)
            {
                if (genre == BookData.BookGenres.Comic)
                {
                    CurrentComic = data;
                }
                else
                {
                    CurrentWriting = data;
                }
            }
            else
            {
                WrittenBookDataList.Add(title, data);
            }

            EventTracker.SendEvent(EventTypeId.kStartedWritingNovel, SkillOwner.CreatedSim);

            return true;
        }

        /// <summary>
        /// Writes a whole book of the given genre in one call. It picks a free title, registers the
        /// book as CurrentWriting, completes it at once, grades and prices it, and creates the book
        /// object. It also updates every counter and record, adds copies to libraries and returns
        /// the book data.
        /// </summary>
        public BookData CreateRandomBook(BookData.BookGenres genre)
        {
            // The title is a random entry of BookData.WrittenBookTitles for the genre, passed
            // through localization. Duplicates are checked after localization, against the
            // completed titles.
            string title = Localization.LocalizeString("Gameplay/Excel/Books/WrittenBookTitles:" + RandomUtil.GetRandomObjectFromList(BookData.WrittenBookTitles[genre]));

            // Check for duplicates
            if (WrittenBookDataList.ContainsKey(title))
            {
                // Appends a number until the title is free. Each pass appends to the previous
                // result. If "Title" and "Title 2" are both taken, the next try is "Title 2 3",
                // not "Title 3".
                int i = 1;
                do
                {
                    i++;
                    title = title + " " + i;
                }
                while (WrittenBookDataList.ContainsKey(title));
            }

            int numPages = GetNumPagesForWriting(genre);

            // For any genre other than Comic this sets CurrentWriting. The writing is then marked
            // 100 percent at once, so UpdateWritingProgress and its partial payments are never
            // used.
            AddWritingToDataList(title, numPages, genre, true, null);

            CurrentWriting.PercentComplete = 100;

            WrittenBookData writingData = CurrentWriting;

            string geo;
            string material;
            // Random cover geometry and genre material, stored on the writing before the book data
            // is built from it.
            GetGeoAndMaterialStates(writingData.Genre, out geo, out material);

            writingData.GeoState = geo;
            writingData.MaterialState = material;

            // Quality, royalty and value are set before the genre count below is raised. The
            // genre-history terms therefore count only earlier writings of this genre, not this
            // one.
            SetFinalValues(writingData);

            // The book data is built from this skill while CurrentWriting still refers to the new
            // writing. One copy is then created outside the world.
            BookWrittenData data = new BookWrittenData(this, geo, material);

            BookWritten.CreateOutOfWorld(data);

            // Update Genre Count
            if (WrittenBookGenreCount == null)
            {
                WrittenBookGenreCount = new Dictionary<BookData.BookGenres, int>();
            }
            // A genre not yet in the dictionary starts at 1. Otherwise its count goes up by one.
            if (WrittenBookGenreCount.ContainsKey(writingData.Genre) == false)
            {
                WrittenBookGenreCount.Add(writingData.Genre, 1);
            }
            else
            {
                WrittenBookGenreCount[writingData.Genre]++;
            }

            // Update Quality Count
            WrittenBookQuality quality = writingData.Quality;

            // Normal and None writings raise none of the three counters.
            switch (quality)
            {
                case WrittenBookQuality.Flop:
                    NumFlops++;
                    break;
                case WrittenBookQuality.Hit:
                    NumHits++;
                    break;
                case WrittenBookQuality.BestSeller:
                    NumBestSellers++;
                    break;
            }

            // The final, deduplicated title is used as the key, so the Add cannot collide with an
            // existing completed writing.
            WrittenBookDataList.Add(writingData.Title, CurrentWriting);

            if (HighestRoyaltyWriting == null)
            {
                HighestRoyaltyWriting = writingData;
            }
            else
            {
                // Only a strictly larger royalty replaces the record, so ties keep the older
                // writing.
                if (writingData.Royalty > HighestRoyaltyWriting.Royalty)
                {
                    HighestRoyaltyWriting = writingData;
                }
            }

            LastCompletedWriting = writingData;

            // Clearing CurrentWriting ends the work in progress. GetCurrentWritingProgress reports
            // 0 from here on.
            CurrentWriting = null;

            // Runs after the genre count has changed, so this book can be the one that reaches the
            // novelist threshold.
            CheckForNovelist();

            // Every library shelf of the random type also gets its own copy of the book.
            AddBookToLibraries(data);

            return data;
        }

        public int GetNumPagesForWriting(BookData.BookGenres genre)
        {
            // These starting values are overwritten by GetMinMaxLength, which itself falls back to
            // 100 and 150 for genres without a case.
            int min = 100;
            int max = 150;

            GetMinMaxLength(genre, out min, out max);

            return RandomUtil.GetInt(min, max);
        }

        public float GetWritingRate()
        {
            // Computes the page rate. It sums a base, a Book Worm bonus, a linear share of the
            // skill level, and capped linear shares of books read and books written. It then
            // applies the speed-writer and Perfectionist multipliers. Example with defaults: Book
            // Worm, level 5 of 10, 25 books read and 6 completed writings gives 0.05 + 0.05 + 0.05
            // + 0.05 + 0.02 = 0.22, and 0.44 for a speed writer.
            float rate = kRateBasePPM;

            // Apply Book Worm Trait
            if (mSkillOwner.TraitManager.HasElement(TraitNames.BookWorm))
            {
                rate += kRateBookWormBonusPPM;
            }

            // Apply Writing Skill
            rate += (SkillLevel / (float)MaxSkillLevel) * kRateMaxWritingSkillPPM;

            // Apply Read Books
            float numBooks = mSkillOwner.ReadBookDataList.Count;
            // The read count comes from the owner's ReadBookDataList and is clamped at
            // kRateMaxBooksRead before it is divided.
            if (numBooks >= kRateMaxBooksRead)
            {
                numBooks = kRateMaxBooksRead;
            }
            rate += (numBooks / kRateMaxBooksRead) * kRateMaxBooksReadPPM;

            // Apply Written Books
            float numWrittenBooks = WrittenBookDataList.Count - 1;
            // The written term uses one less than the number of completed writings. In the example
            // above, 6 writings count as 5, and 5 / 25 × 0.1 = 0.02.
            if (numWrittenBooks >= kRateMaxBooksWritten)
            {
                numWrittenBooks = kRateMaxBooksWritten;
            }
            rate += (numWrittenBooks / kRateMaxBooksWritten) * kRateMaxBooksWrittenPPM;

            // Apply Speed Writer
            if (mSpeedWriter)
            {
                rate *= kRateSpeedWriterMultiplier;
            }

            // Apply Perfectionist Writing Pages Slower trait multiplier
            if (SkillOwner.TraitManager.HasElement(TraitNames.Perfectionist))
            {
                // Perfectionist multiplies the total after the speed-writer doubling, so the two
                // multipliers compound.
                rate *= TraitTuning.PerfectionistTraitWritingPagesSlowerPerMinuteMultiplier;
            }

            return rate;
        }

        /// <summary>
        /// return true when done writting
        /// </summary>
        /// <returns></returns>
        public bool UpdateWritingProgress(float deltaTime)
        {
            // With no CurrentWriting there is nothing to advance, so false is returned and the
            // meter is not touched.
            if (CurrentWriting == null)
            {
                return false;
            }

            // Number of PPM this sim can do
            float progressAmount = GetWritingRate();

            // Glow is chosen from the per-unit rate before deltaTime scales it, so frame length
            // does not change the glow.
            ProgressMeter.GlowType glowType = ProgressMeter.GlowType.Strong;

            // Check cap to display glow
            if (progressAmount < kNoGlowWritingRateCap)
            {
                glowType = ProgressMeter.GlowType.None;
            }
            else if (progressAmount < kWeakGlowWritingRateCap)
            {
                glowType = ProgressMeter.GlowType.Weak;
            }

            // Get amount done every second
            progressAmount *= deltaTime;

            // Make the progress 1 percent per this amount
            CurrentWriting.PercentComplete += progressAmount * 100 / CurrentWriting.NumPages;

            // Cap out at 100%
            if (CurrentWriting.PercentComplete > 100)
            {
                // Percent gained per call is rate × deltaTime × 100 / NumPages. At 0.44, deltaTime
                // 1 and 110 pages that is 0.4 percent. Any overshoot is clipped to exactly 100, so
                // the equality test at the end can become true.
                CurrentWriting.PercentComplete = 100;
            }
            // Submit partial work at 20, 40, 60, 80 percent completion
            else if ((CurrentWriting.PercentComplete > 1) && (((int)CurrentWriting.PercentComplete % kPartialWorkSubmitEveryXPercent) == 0))
            {
                // Pays when the truncated percent is a multiple of
                // kPartialWorkSubmitEveryXPercent. At 20.3 percent, 20 % 20 is 0, so a payment is
                // made and the percent moves to 21.3, which keeps the next call from paying again
                // at the same mark. A step that crosses a mark without stopping inside it pays
                // nothing. The check above 1 excludes the start.
                PartialWorkPayment();
                CurrentWriting.PercentComplete += 1;
            }

            // Update ProgressMeter - updates at 1% so the bar looks smooth
            ProgressMeter.UpdateProgressMeter(mSkillOwner.CreatedSim, CurrentWriting.PercentComplete * 0.01f, glowType);

            // Completion is reported only on an exact 100, which the clamp above makes reachable.
            return CurrentWriting.PercentComplete == 100;
        }

        /// <summary>
        /// return true when done writting
        /// </summary>
        /// <returns></returns>
        public bool UpdateComicProgress(float deltaTime)
        {
            // Same stepping as UpdateWritingProgress, applied to CurrentComic. At each multiple of
            // kPartialWorkSubmitEveryXPercent it only moves one percent further and pays nothing.
            if (CurrentComic == null)
            {
                return false;
            }

            // Number of PPM this sim can do
            float progressAmount = GetWritingRate();

            ProgressMeter.GlowType glowType = ProgressMeter.GlowType.Strong;

            // Check cap to display glow
            if (progressAmount < kNoGlowWritingRateCap)
            {
                glowType = ProgressMeter.GlowType.None;
            }
            else if (progressAmount < kWeakGlowWritingRateCap)
            {
                glowType = ProgressMeter.GlowType.Weak;
            }

            // Get amount done every second
            progressAmount *= deltaTime;

            // Make the progress 1 percent per this amount
            CurrentComic.PercentComplete += progressAmount * 100 / CurrentComic.NumPages;

            // Cap out at 100%
            if (CurrentComic.PercentComplete > 100)
            {
                // Clipping to exactly 100 lets the equality test at the end report completion.
                CurrentComic.PercentComplete = 100;
            }
            else if ((CurrentComic.PercentComplete > 1) && (((int)CurrentComic.PercentComplete % kPartialWorkSubmitEveryXPercent) == 0))
            {
                // The one-percent jump mirrors the writing path, so that path's boundary handling
                // holds here too without a payment.
                CurrentComic.PercentComplete += 1;
            }

            // Update ProgressMeter - updates at 1% so the bar looks smooth
            ProgressMeter.UpdateProgressMeter(mSkillOwner.CreatedSim, CurrentComic.PercentComplete * 0.01f, glowType);

            return CurrentComic.PercentComplete == 100;
        }

        public bool IsProlificAuthor()
        {
            // Counts every completed writing through the owner's instantiated sim, so the owner
            // must have a CreatedSim.
            return NumCompleteWritings(mSkillOwner.CreatedSim) >= kNumWritingsForProlificAuthor;
        }

        public bool IsWritingComplete()
        {
            // Uses >= 100, so a writing pushed past 100 outside the update methods still counts as
            // complete.
            return (CurrentWriting != null) && (CurrentWriting.PercentComplete >= 100);
        }

        public bool IsComicComplete()
        {
            return (CurrentComic != null) && (CurrentComic.PercentComplete >= 100);
        }

        public void SetFinalValues(WrittenBookData completedWriting)
        {
            // Quality must come first: SetWritingRoyalty and SetWritingValue both scale by the
            // Quality assigned here.
            SetWritingQuality(completedWriting);
            SetWritingRoyalty(completedWriting);
            SetWritingValue(completedWriting);
        }

        private void SetWritingQuality(WrittenBookData completedWriting)
        {
            #region Get Base Chances

            // Rolls the writing's quality. It takes the base chances for the skill level, moves a
            // shared modifier from flop to hit and best seller, adds the novelist, prolific,
            // boss-advice and opportunity bonuses, and compares one roll against the stacked
            // bands.
            float chanceFlop = 0;
            float chanceHit = 0;
            float chanceBestSeller = 0;

            // Level 0 shares the level 1 row. A level outside 0 to 10 leaves all three chances at
            // 0 before modifiers.
            switch (SkillLevel)
            {
                case 0:
                    chanceFlop = kQualityLevel1ChanceFlop;
                    chanceHit = kQualityLevel1ChanceHit;
                    chanceBestSeller = kQualityLevel1ChanceBestSeller;
                    break;
                case 1:
                    chanceFlop = kQualityLevel1ChanceFlop;
                    chanceHit = kQualityLevel1ChanceHit;
                    chanceBestSeller = kQualityLevel1ChanceBestSeller;
                    break;
                case 2:
                    chanceFlop = kQualityLevel2ChanceFlop;
                    chanceHit = kQualityLevel2ChanceHit;
                    chanceBestSeller = kQualityLevel2ChanceBestSeller;
                    break;
                case 3:
                    chanceFlop = kQualityLevel3ChanceFlop;
                    chanceHit = kQualityLevel3ChanceHit;
                    chanceBestSeller = kQualityLevel3ChanceBestSeller;
                    break;
                case 4:
                    chanceFlop = kQualityLevel4ChanceFlop;
                    chanceHit = kQualityLevel4ChanceHit;
                    chanceBestSeller = kQualityLevel4ChanceBestSeller;
                    break;
                case 5:
                    chanceFlop = kQualityLevel5ChanceFlop;
                    chanceHit = kQualityLevel5ChanceHit;
                    chanceBestSeller = kQualityLevel5ChanceBestSeller;
                    break;
                case 6:
                    chanceFlop = kQualityLevel6ChanceFlop;
                    chanceHit = kQualityLevel6ChanceHit;
                    chanceBestSeller = kQualityLevel6ChanceBestSeller;
                    break;
                case 7:
                    chanceFlop = kQualityLevel7ChanceFlop;
                    chanceHit = kQualityLevel7ChanceHit;
                    chanceBestSeller = kQualityLevel7ChanceBestSeller;
                    break;
                case 8:
                    chanceFlop = kQualityLevel8ChanceFlop;
                    chanceHit = kQualityLevel8ChanceHit;
                    chanceBestSeller = kQualityLevel8ChanceBestSeller;
                    break;
                case 9:
                    chanceFlop = kQualityLevel9ChanceFlop;
                    chanceHit = kQualityLevel9ChanceHit;
                    chanceBestSeller = kQualityLevel9ChanceBestSeller;
                    break;
                case 10:
                    chanceFlop = kQualityLevel10ChanceFlop;
                    chanceHit = kQualityLevel10ChanceHit;
                    chanceBestSeller = kQualityLevel10ChanceBestSeller;
                    break;
            }

            #endregion

            #region Get Trait Modifier
            float flopHitModifier = 0;
            float hitBestSellerModifier = 0;
            float traitModifier = 0;

            // Update from Writing the current Genre
            int numTimesGenreWritten = NumCompleteWritingsOfGenre(mSkillOwner.CreatedSim, completedWriting.Genre);
            // Genre history: 0.5 per earlier completed writing of this genre, clamped to
            // kQualityMaxPercentChangeForHiddenSkill.
            flopHitModifier = numTimesGenreWritten * kQualityPercentChangePerHiddenSkillPoint;

            if (flopHitModifier > kQualityMaxPercentChangeForHiddenSkill)
            {
                flopHitModifier = kQualityMaxPercentChangeForHiddenSkill;
            }

            // Let Book worm take precedence over better quality books.
            hitBestSellerModifier = mSkillOwner.TraitManager.HasElement(TraitNames.BookWorm) ? TraitTuning.BookWormWritingQualityModifier : 0f;

            // Perfectionist adds its tuned quality modifier and also plays a reaction on the sim
            // after the current interaction. Grading therefore needs the owner's sim to exist.
            if (mSkillOwner.TraitManager.HasElement(TraitNames.Perfectionist))
            {
                traitModifier = TraitTuning.PerfectionistTraitWritingQualityModifier;
                mSkillOwner.CreatedSim.PlayReaction(ReactionTypes.Mwah, ReactionSpeed.AfterInteraction);
            }
            #endregion

            #region Apply Modifiers

            // The three modifiers are summed, taken off flop and added to both hit and best
            // seller. Flop is floored at 0, but hit and best seller have no ceiling.
            float totalModifier = flopHitModifier + hitBestSellerModifier + traitModifier;

            chanceFlop -= totalModifier;

            if (chanceFlop < 0)
            {
                chanceFlop = 0;
            }

            chanceHit += totalModifier;
            chanceBestSeller += totalModifier;

            // The novelist bonus applies only to writings in the genre that earned the title.
            if (mNovelistGenre == completedWriting.Genre)
            {
                chanceHit += kQualityNovelistHitBonus;
                chanceBestSeller += kQualityNovelistBestSellerBonus;
            }

            if (IsProlificAuthor())
            {
                chanceHit += kQualityProlificAuthorHitBonus;
                chanceBestSeller += kQualityProlificAuthorBestSellerBonus;
            }

            if (completedWriting.HasReceivedAdviceFromBoss)
            {
                chanceHit += kQualityIncreaseHitJournalismBoss;
                chanceBestSeller += kQualityIncreaseBestSellerJournalismBoss;
            }

            if (HasOpportunityRewardQualityIncrease)
            {
                chanceHit += kQualityIncreaseHitOpportunityReward;
                chanceBestSeller += kQualityIncreaseBestSellerOpportunityReward;
            }

            #endregion

            // Example at level 5 with 10 earlier writings of the genre and no other bonus: the
            // modifier is 5, so flop is 15, best seller 6 and hit 6. A roll of 18 lies within 15 +
            // 6 and gives BestSeller, 25 gives Hit and 40 gives Normal. Best seller is tested
            // before hit, so equal bonuses widen its band first.
            float roll = RandomUtil.GetFloat(100);

            // flop
            if (roll <= chanceFlop)
            {
                completedWriting.Quality = WrittenBookQuality.Flop;
            } // bestseller?
            else if (roll <= chanceFlop + chanceBestSeller)
            {
                completedWriting.Quality = WrittenBookQuality.BestSeller;
            } // hit?
            else if (roll <= chanceFlop + chanceBestSeller + chanceHit)
            {
                completedWriting.Quality = WrittenBookQuality.Hit;
            } // normal
            else
            {
                completedWriting.Quality = WrittenBookQuality.Normal;
            }
        }

        private void SetWritingRoyalty(WrittenBookData writing)
        {
            // Computes the royalty from a base drawn from the genre range. It adds skill,
            // genre-history and trait shares of that base, scales the sum by quality, adds the
            // opportunity percentage and applies High Roller last.
            int min = 100;
            int max = 150;

            GetMinMaxRoyalty(writing.Genre, out min, out max);

            // Every later addition is a multiple of this drawn base, not of the running total.
            float royalty = RandomUtil.GetInt(min, max);

            // Apply Writing Skill
            float writingSkillAddition = royalty * ((SkillLevel / (float)MaxSkillLevel) * kRoyaltyMaxWritingSkillMultiplier);

            // Apply Hidden Skill
            float hiddenSkill = NumCompleteWritingsOfGenre(mSkillOwner.CreatedSim, writing.Genre) * kRoayltyMultiplierChangePerHiddenSkillPoint;

            // The genre-history share is clamped at kRoyaltyMaxPercentHiddenSkill times the base.
            if (hiddenSkill > kRoyaltyMaxPercentHiddenSkill)
            {
                hiddenSkill = kRoyaltyMaxPercentHiddenSkill;
            }

            float hiddenSkillAddition = royalty * hiddenSkill;

            // Apply Trait Bonus
            float traitsAddition = GetTraitBonus(writing, royalty);

            // Example: base 120 at level 5 of 10 adds 120. Four earlier writings of the genre add
            // 120 × 0.4 = 48. Two matching traits add 60, for a total of 348. A Hit makes 522, a
            // 10 percent opportunity bonus gives 574.2, and without High Roller the stored royalty
            // is 574.
            royalty = royalty + writingSkillAddition + hiddenSkillAddition + traitsAddition;

            // Normal and None leave the sum unchanged.
            switch (writing.Quality)
            {
                case WrittenBookQuality.Flop:
                    royalty *= kRoyaltyQualityMultiplierFlop;
                    break;
                case WrittenBookQuality.Hit:
                    royalty *= kRoyaltyQualityMultiplierHit;
                    break;
                case WrittenBookQuality.BestSeller:
                    royalty *= kRoyaltyQualityMultiplierBestSeller;
                    break;
            }

            // If researched someone, get a bonus.

            royalty += royalty * OpportunityRoyaltyIncreasePercentage / 100f;

            // High Roller multiplies the whole royalty after the opportunity bonus, so it
            // compounds with it.
            if (SkillOwner.TraitManager.HasElement(TraitNames.HighRoller))
            {
                royalty *= TraitTuning.HighRollerRoyaltyMultiplier;
            }

            // The cast truncates toward zero, so 574.9 is stored as 574.
            writing.Royalty = (int)royalty;
        }

        private void SetWritingValue(WrittenBookData writing)
        {
            // Resale value: a draw from the genre's value range, scaled only by quality. Genres
            // without a case, such as Comic, keep the 100 to 150 range set here.
            int min = 100;
            int max = 150;
            switch (writing.Genre)
            {
                case BookData.BookGenres.Article:
                    max = kValueArticleMax;
                    min = kValueArticleMin;
                    break;
                case BookData.BookGenres.Autobiography:
                    max = kValueAutobiographyMax;
                    min = kValueAutobiographyMin;
                    break;
                case BookData.BookGenres.Biography:
                    max = kValueBiographyMax;
                    min = kValueBiographyMin;
                    break;
                case BookData.BookGenres.Childrens:
                    max = kValueChildrensMax;
                    min = kValueChildrensMin;
                    break;
                case BookData.BookGenres.Drama:
                    max = kValueDramaMax;
                    min = kValueDramaMin;
                    break;
                case BookData.BookGenres.Fantasy:
                    max = kValueFantasyMax;
                    min = kValueFantasyMin;
                    break;
                case BookData.BookGenres.Fiction:
                    max = kValueFictionMax;
                    min = kValueFictionMin;
                    break;
                case BookData.BookGenres.Historical:
                    max = kValueHistoricalMax;
                    min = kValueHistoricalMin;
                    break;
                case BookData.BookGenres.Humor:
                    max = kValueHumorMax;
                    min = kValueHumorMin;
                    break;
                case BookData.BookGenres.LifeStory:
                    max = kValueLifeStoryMax;
                    min = kValueLifeStoryMin;
                    break;
                case BookData.BookGenres.Masterpiece:
                    max = kValueMasterpieceMax;
                    min = kValueMasterpieceMin;
                    break;
                case BookData.BookGenres.Mystery:
                    max = kValueMysteryMax;
                    min = kValueMysteryMin;
                    break;
                case BookData.BookGenres.NonFiction:
                    max = kValueNonFictionMax;
                    min = kValueNonFictionMin;
                    break;
                case BookData.BookGenres.PoliticalMemoir:
                    max = kValuePoliticalMemoirMax;
                    min = kValuePoliticalMemoirMin;
                    break;
                case BookData.BookGenres.Romance:
                    max = kValueRomanceMax;
                    min = kValueRomanceMin;
                    break;
                case BookData.BookGenres.Satire:
                    max = kValueSatireMax;
                    min = kValueSatireMin;
                    break;
                case BookData.BookGenres.SciFi:
                    max = kValueSciFiMax;
                    min = kValueSciFiMin;
                    break;
                case BookData.BookGenres.Trashy:
                    max = kValueTrashyMax;
                    min = kValueTrashyMin;
                    break;
                case BookData.BookGenres.Vaudeville:
                    max = kValueVaudevilleMax;
                    min = kValueVaudevilleMin;
                    break;
                case BookData.BookGenres.Poetry:
                    max = kValuePoetryMax;
                    min = kValuePoetryMin;
                    break;
                case BookData.BookGenres.Horror:
                    max = kValueHorrorMax;
                    min = kValueHorrorMin;
                    break;
                case BookData.BookGenres.Sports:
                    max = kValueSportsMax;
                    min = kValueSportsMin;
                    break;
            }

            // Example: a draw of 130 for a Hit becomes 195. A Flop becomes 65.
            float value = RandomUtil.GetInt(min, max);
            switch (writing.Quality)
            {
                case WrittenBookQuality.Flop:
                    value *= kValueQualityMultiplierFlop;
                    break;
                case WrittenBookQuality.Hit:
                    value *= kValueQualityMultiplierHit;
                    break;
                case WrittenBookQuality.BestSeller:
                    value *= kValueQualityMultiplierBestSeller;
                    break;
            }

            writing.Value = (int)value;
        }

        private float GetTraitBonus(WrittenBookData writing, float baseRoyalty)
        {
            // Counts the trait and buff matches for the writing's genre and returns baseRoyalty ×
            // matches × kRoyaltyTraitMultiplier. Genres without a case count none. Example: a
            // Satire by a Grumpy, Rebellious sim on base 120 gives 120 × 2 × 0.25 = 60. Traits are
            // read from the owner's instantiated sim.
            int numTimes = 0;

            Sim sim = mSkillOwner.CreatedSim;

            switch (writing.Genre)
            {
                case BookData.BookGenres.Trashy:
                    if (sim.HasTrait(TraitNames.Flirty))
                    {
                        numTimes++;
                    }
                    break;

                case BookData.BookGenres.Drama:
                    if (sim.HasTrait(TraitNames.CommitmentIssues))
                    {
                        numTimes++;
                    }

                    if (sim.HasTrait(TraitNames.Diva))
                    {
                        numTimes++;
                    }
                    break;

                case BookData.BookGenres.Mystery:
                    if (sim.HasTrait(TraitNames.Genius))
                    {
                        numTimes++;
                    }
                    break;

                case BookData.BookGenres.Romance:
                    // The trait and the buff together count once. Having both still adds only one
                    // match.
                    if (sim.HasTrait(TraitNames.HopelessRomantic) || sim.BuffManager.HasElement(BuffNames.RaspberryRomance))
                    {
                        numTimes++;
                    }
                    break;

                case BookData.BookGenres.Vaudeville:
                    if (sim.HasTrait(TraitNames.BookWorm))
                    {
                        numTimes++;
                    }
                    break;

                case BookData.BookGenres.Historical:
                    if (sim.HasTrait(TraitNames.Perfectionist))
                    {
                        numTimes++;
                    }

                    if (sim.HasTrait(TraitNames.NoSenseOfHumor))
                    {
                        numTimes++;
                    }
                    break;

                case BookData.BookGenres.SciFi:
                    if (sim.HasTrait(TraitNames.ComputerWhiz))
                    {
                        numTimes++;
                    }

                    if (sim.HasTrait(TraitNames.Genius))
                    {
                        numTimes++;
                    }
                    break;

                case BookData.BookGenres.Fantasy:
                    if (sim.HasTrait(TraitNames.Neurotic))
                    {
                        numTimes++;
                    }
                    break;

                case BookData.BookGenres.Humor:
                    if (sim.HasTrait(TraitNames.Loser))
                    {
                        numTimes++;
                    }

                    if (sim.HasTrait(TraitNames.Inappropriate))
                    {
                        numTimes++;
                    }

                    if (sim.HasTrait(TraitNames.MeanSpirited))
                    {
                        numTimes++;
                    }
                    break;

                case BookData.BookGenres.Satire:
                    if (sim.HasTrait(TraitNames.Grumpy))
                    {
                        numTimes++;
                    }

                    if (sim.HasTrait(TraitNames.HotHeaded))
                    {
                        numTimes++;
                    }

                    if (sim.HasTrait(TraitNames.OverEmotional))
                    {
                        numTimes++;
                    }

                    if (sim.HasTrait(TraitNames.Rebellious))
                    {
                        numTimes++;
                    }
                    break;

                case BookData.BookGenres.Childrens:
                    if (sim.HasTrait(TraitNames.Artistic))
                    {
                        numTimes++;
                    }

                    if (sim.HasTrait(TraitNames.Childish))
                    {
                        numTimes++;
                    }

                    if (sim.HasTrait(TraitNames.FamilyOriented))
                    {
                        numTimes++;
                    }
                    break;

                // Autobiography checks seven conditions. A sim matching all of them gets 7 × 0.25
                // = 1.75 times the base added.
                case BookData.BookGenres.Autobiography:
                    if (sim.HasTrait(TraitNames.Ambitious))
                    {
                        numTimes++;
                    }

                    if (sim.HasTrait(TraitNames.Charismatic) || sim.BuffManager.HasElement(BuffNames.CheeryCherry))
                    {
                        numTimes++;
                    }

                    if (sim.HasTrait(TraitNames.Unlucky))
                    {
                        numTimes++;
                    }

                    if (sim.HasTrait(TraitNames.Daredevil) || sim.BuffManager.HasElement(BuffNames.Blizzard))
                    {
                        numTimes++;
                    }

                    if (sim.HasTrait(TraitNames.Insane))
                    {
                        numTimes++;
                    }

                    if (sim.HasTrait(TraitNames.Kleptomaniac))
                    {
                        numTimes++;
                    }

                    if (sim.HasTrait(TraitNames.Diva))
                    {
                        numTimes++;
                    }
                    break;

                case BookData.BookGenres.Poetry:
                    if (sim.HasTrait(TraitNames.BroodingTrait))
                    {
                        numTimes++;
                    }
                    break;

                case BookData.BookGenres.Horror:
                    if (sim.HasTrait(TraitNames.SupernaturalFanTrait))
                    {
                        numTimes++;
                    }
                    break;

                case BookData.BookGenres.Sports:
                    if (sim.HasTrait(TraitNames.Athletic))
                    {
                        numTimes++;
                    }
                    break;
            }

            return baseRoyalty * (numTimes * kRoyaltyTraitMultiplier);
        }

        public void ShowCompletedWritingDialog(WrittenBookData writing)
        {
            // Builds the finished-writing notification from three localized parts: a genre
            // sentence, a quality sentence when quality is not Normal, and the royalty details. A
            // random book title from BookData.BookGeneralDataList is passed to the genre sentence
            // as an extra argument.
            List<BookGeneralData> data = new List<BookGeneralData>(BookData.BookGeneralDataList.Values);

            BookGeneralData randomData = RandomUtil.GetRandomObjectFromList(data);

            int dialog = RandomUtil.GetInt(1, kDialogsPerGenre);
            int qualityDialog = RandomUtil.GetInt(1, kDialogsPerQuality);

            string bookGenre = LocalizeString(SkillOwner.IsFemale, "Finished" + writing.Genre.ToString() + dialog,
                                               mSkillOwner, writing.NumPages, writing.Title, randomData.Title);

            string finishDialog;
            // Normal writings get no quality sentence. The others use keys built from the enum
            // name plus a number, such as "FinishedHit" followed by the drawn number.
            if (writing.Quality != WrittenBookQuality.Normal)
            {
                finishDialog = LocalizeString(SkillOwner.IsFemale, "Finished" + writing.Quality.ToString() + qualityDialog, mSkillOwner,
                                                  writing.NumPages, writing.Title);

                bookGenre = bookGenre + " " + finishDialog;
            }

            // The details sentence gets the number of payouts, this writing's royalty per payout
            // and the formatted pay hour.
            string royaltyDetails = LocalizeString(SkillOwner.IsFemale, "RoyaltyDetails", SkillOwner, kRoyaltyLength, writing.Royalty, SimClockUtils.GetText(kRoyaltyPayHour));

            bookGenre = bookGenre + "\n\n" + royaltyDetails;

            ShowTNSWindow(bookGenre);
        }

        public void GetGeoAndMaterialStates(BookData.BookGenres genre, out string geo, out string material)
        {
            // The geometry ignores the genre. The genre's material list must not be empty, because
            // the index is drawn between 0 and Count - 1.
            geo = RandomUtil.GetRandomStringFromList(WrittenBookGeoStates);

            List<string> materialList = BookData.WrittenBookMaterials[genre];
            material = materialList[RandomUtil.GetInt(0, materialList.Count - 1)];
        }

        public int GetNumPagesWrote()
        {
            // Total pages of all completed writings plus the finished share of the current one: 40
            // percent of 120 pages adds 48. Returns 0 while WrittenBookDataList is null, even if a
            // writing is under way.
            int numPages = 0;
            if (WrittenBookDataList != null)
            {
                foreach (WrittenBookData data in WrittenBookDataList.Values)
                {
                    numPages += data.NumPages;
                }

                if (CurrentWriting != null)
                {
                    numPages += (int)(CurrentWriting.NumPages * (CurrentWriting.PercentComplete / 100f));
                }
            }

            return numPages;
        }

        public void PartialWorkPayment()
        {
            // Articles earn no partial pay. Neither money nor the notification is given for them.
            if (CurrentWriting.Genre == BookData.BookGenres.Article)
            {
                return;
            }

            // Page value comes from the current level. Level 0 and any level outside 0 to 10 use
            // the level 1 value.
            float pageValue = kPartialWorkPageValue1;

            switch (SkillLevel)
            {
                case 0:
                    pageValue = kPartialWorkPageValue1;
                    break;
                case 1:
                    pageValue = kPartialWorkPageValue1;
                    break;
                case 2:
                    pageValue = kPartialWorkPageValue2;
                    break;
                case 3:
                    pageValue = kPartialWorkPageValue3;
                    break;
                case 4:
                    pageValue = kPartialWorkPageValue4;
                    break;
                case 5:
                    pageValue = kPartialWorkPageValue5;
                    break;
                case 6:
                    pageValue = kPartialWorkPageValue6;
                    break;
                case 7:
                    pageValue = kPartialWorkPageValue7;
                    break;
                case 8:
                    pageValue = kPartialWorkPageValue8;
                    break;
                case 9:
                    pageValue = kPartialWorkPageValue9;
                    break;
                case 10:
                    pageValue = kPartialWorkPageValue10;
                    break;
            }

            // One payment covers the pages of one step: 120 pages × 20 / 100 = 24 pages. At level
            // 5 that is 24 × 0.6 = 14.4, truncated to 14. The floor of 1 keeps short writings
            // paying something.
            float pages = CurrentWriting.NumPages * (kPartialWorkSubmitEveryXPercent / 100f);

            int money = (int)Math.Max((pages * pageValue), 1);

            // Counts toward mMoneyMade and the speed-writer flag before the money is added to the
            // owner's funds.
            MoneyEarned(money);

            SkillOwner.ModifyFunds(money);

            SkillBasedCareer career = SkillOwner.OccupationAsSkillBasedCareer;

            // If the sim is a writer, update their XP.
            if ((career != null) && (career.Guid == OccupationNames.Writer))
            {
                // Only a Writer skill-based career gets career experience from this money. Other
                // occupations are ignored.
                career.UpdateXpForEarningMoneyFromSkill(SkillNames.Writing, money);
            }

            // The notification uses one of three keys, numbered 1 to 3 and chosen at random.
            ShowTNSWindow(LocalizeString("PartialWorkSubmitted" + RandomUtil.GetInt(1, 3), SkillOwner, CurrentWriting.Title, money));
        }

        public int GetCurrentWritingProgress()
        {
            // Returns the truncated percent of CurrentWriting, or 0 when nothing is being written.
            // Comics are not counted.
            if (CurrentWriting != null)
            {
                return (int)CurrentWriting.PercentComplete;
            }
            return 0;
        }

        public static int NumCompleteWritings(Sim sim)
        {
            // Counts a sim's completed writings of any genre and quality through its Writing
            // skill. Returns 0 when the skill or its list is missing.
            Writing skill = sim.SkillManager.GetSkill<Writing>(SkillNames.Writing);

            if (skill == null)
            {
                return 0;
            }

            if ((skill != null) && (skill.WrittenBookDataList != null))
            {
                return skill.WrittenBookDataList.Count;
            }

            return 0;
        }

        public static int NumCompleteWritingsOfGenre(Sim sim, BookData.BookGenres genre)
        {
            // Reads the per-genre counter, not the list. Returns 0 for a missing skill, a missing
            // dictionary or a genre never completed.
            Writing skill = sim.SkillManager.GetSkill<Writing>(SkillNames.Writing);
            if (skill != null && skill.WrittenBookGenreCount != null && skill.WrittenBookGenreCount.ContainsKey(genre))
            {
                return skill.WrittenBookGenreCount[genre];
            }

            return 0;
        }

        public static int NumCompleteWritingsOfQuality(Sim sim, WrittenBookQuality quality)
        {
            // Scans the completed list each time. The result reflects the list contents, not the
            // NumFlops, NumHits and NumBestSellers counters.
            int numTotal = 0;
            Writing skill = sim.SkillManager.GetSkill<Writing>(SkillNames.Writing);
            if (skill != null && skill.WrittenBookDataList != null)
            {
                foreach (WrittenBookData data in skill.WrittenBookDataList.Values)
                {
                    if (data.Quality == quality)
                    {
                        numTotal++;
                    }
                }
            }

            return numTotal;
        }

        public BookData.BookGenres MostWroteGenre()
        {
            int num;
            // Convenience overload that drops the count.
            return MostWroteGenre(out num);
        }

        public BookData.BookGenres MostWroteGenre(out int totalWrote)
        {
            // Keeps the first genre with the highest count in dictionary order, because only a
            // strictly larger count replaces it. Returns None with 0 when nothing has been
            // written.
            totalWrote = 0;
            BookData.BookGenres genre = BookData.BookGenres.None;
            if (WrittenBookGenreCount != null)
            {
                foreach (BookData.BookGenres g in WrittenBookGenreCount.Keys)
                {
                    if (WrittenBookGenreCount[g] > totalWrote)
                    {
                        genre = g;
                        totalWrote = WrittenBookGenreCount[g];
                    }
                }
            }
            return genre;
        }

        public void CheckForNovelist()
        {
            // Stores the top genre only when its count reaches kNumWritingsofGenreForNovelist.
            // Nothing here clears the title, but a different top genre at or above the threshold
            // takes it over.
            int num = 0;
            BookData.BookGenres g = MostWroteGenre(out num);

            if (num >= kNumWritingsofGenreForNovelist)
            {
                mNovelistGenre = g;
            }
        }

        public string MostProfitableWritingsString()
        {
            // Shows the highest-royalty writing's title and royalty, or a "not started" text when
            // there is none.
            if (HighestRoyaltyWriting != null)
            {
                return LocalizeString("MostProfitableWritingAmount", HighestRoyaltyWriting.Title, HighestRoyaltyWriting.Royalty);
            }

            return LocalizeString("MostProfitableWritingNotStarted");
        }

        public void AddBookToLibraries(BookWrittenData data)
        {
            // Scans every lot. Each Random-type bookshelf on a library lot gets its own
            // out-of-world copy, created from the same book data.
            foreach (Lot lot in LotManager.AllLots)
            {
                if (lot.GetMetaAutonomyType == Lot.MetaAutonomyType.Library)
                {
                    foreach (Bookshelf shelf in lot.GetObjects<Bookshelf>())
                    {
                        if (shelf.CommunityLotBooks == Bookshelf.CommunityLotBookType.Random)
                        {
                            BookWritten book = BookWritten.CreateOutOfWorld(data);
                            shelf.Inventory.TryToAdd(book);
                        }
                    }
                }
            }
        }

        #region Min and Max Length of Books

        void GetMinMaxLength(BookData.BookGenres genre, out int min, out int max)
        {
            // Out values start at 100 and 150, so a genre without a case, such as a screenplay,
            // still gets a usable range.
            min = 100;
            max = 150;

            switch (genre)
            {
                case BookData.BookGenres.Fiction:
                    max = kLengthFictionMax;
                    min = kLengthFictionMin;
                    break;

                case BookData.BookGenres.NonFiction:
                    max = kLengthNonFictionMax;
                    min = kLengthNonFictionMin;
                    break;

                case BookData.BookGenres.Trashy:
                    max = kLengthTrashyMax;
                    min = kLengthTrashyMin;
                    break;

                case BookData.BookGenres.Drama:
                    max = kLengthDramaMax;
                    min = kLengthDramaMin;
                    break;

                case BookData.BookGenres.SciFi:
                    max = kLengthSciFiMax;
                    min = kLengthSciFiMin;
                    break;

                case BookData.BookGenres.Fantasy:
                    max = kLengthFantasyMax;
                    min = kLengthFantasyMin;
                    break;

                case BookData.BookGenres.Humor:
                    max = kLengthHumorMax;
                    min = kLengthHumorMin;
                    break;

                case BookData.BookGenres.Satire:
                    max = kLengthSatireMax;
                    min = kLengthSatireMin;
                    break;

                case BookData.BookGenres.Mystery:
                    max = kLengthMysteryMax;
                    min = kLengthMysteryMin;
                    break;

                case BookData.BookGenres.Romance:
                    max = kLengthRomanceMax;
                    min = kLengthRomanceMin;
                    break;

                case BookData.BookGenres.Historical:
                    max = kLengthHistoricalMax;
                    min = kLengthHistoricalMin;
                    break;

                case BookData.BookGenres.Childrens:
                    max = kLengthChildrensMax;
                    min = kLengthChildrensMin;
                    break;

                case BookData.BookGenres.Vaudeville:
                    max = kLengthVaudevilleMax;
                    min = kLengthVaudevilleMin;
                    break;

                case BookData.BookGenres.Biography:
                    max = kLengthBiographyMax;
                    min = kLengthBiographyMin;
                    break;

                case BookData.BookGenres.Article:
                    max = kLengthArticleMax;
                    min = kLengthArticleMin;
                    break;

                case BookData.BookGenres.Autobiography:
                    max = kLengthAutobiographyMax;
                    min = kLengthAutobiographyMin;
                    break;

                case BookData.BookGenres.Masterpiece:
                    max = kLengthMasterpieceMax;
                    min = kLengthMasterpieceMin;
                    break;

                case BookData.BookGenres.PoliticalMemoir:
                    max = kLengthPoliticalMemoirMax;
                    min = kLengthPoliticalMemoirMin;
                    break;

                case BookData.BookGenres.LifeStory:
                    max = kLengthLifeStoryMax;
                    min = kLengthLifeStoryMin;
                    break;

                case BookData.BookGenres.Poetry:
                    max = kLengthPoetryMax;
                    min = kLengthPoetryMin;
                    break;

                case BookData.BookGenres.Horror:
                    max = kLengthHorrorMax;
                    min = kLengthHorrorMin;
                    break;

                case BookData.BookGenres.Sports:
                    max = kLengthSportsMax;
                    min = kLengthSportsMin;
                    break;

                case BookData.BookGenres.Comic:
                    max = kLengthComicMax;
                    min = kLengthComicMin;
                    break;
            }
        }

        void GetMinMaxRoyalty(BookData.BookGenres genre, out int min, out int max)
        {
            // Same fallback as the length lookup. Genres without a case get a 100 to 150 royalty
            // range.
            min = 100;
            max = 150;

            switch (genre)
            {
                case BookData.BookGenres.Fiction:
                    max = kRoyaltyFictionMax;
                    min = kRoyaltyFictionMin;
                    break;

                case BookData.BookGenres.NonFiction:
                    max = kRoyaltyNonFictionMax;
                    min = kRoyaltyNonFictionMin;
                    break;

                case BookData.BookGenres.Trashy:
                    max = kRoyaltyTrashyMax;
                    min = kRoyaltyTrashyMin;
                    break;

                case BookData.BookGenres.Drama:
                    max = kRoyaltyDramaMax;
                    min = kRoyaltyDramaMin;
                    break;

                case BookData.BookGenres.SciFi:
                    max = kRoyaltySciFiMax;
                    min = kRoyaltySciFiMin;
                    break;

                case BookData.BookGenres.Fantasy:
                    max = kRoyaltyFantasyMax;
                    min = kRoyaltyFantasyMin;
                    break;

                case BookData.BookGenres.Humor:
                    max = kRoyaltyHumorMax;
                    min = kRoyaltyHumorMin;
                    break;

                case BookData.BookGenres.Satire:
                    max = kRoyaltySatireMax;
                    min = kRoyaltySatireMin;
                    break;

                case BookData.BookGenres.Mystery:
                    max = kRoyaltyMysteryMax;
                    min = kRoyaltyMysteryMin;
                    break;

                case BookData.BookGenres.Romance:
                    max = kRoyaltyRomanceMax;
                    min = kRoyaltyRomanceMin;
                    break;

                case BookData.BookGenres.Historical:
                    max = kRoyaltyHistoricalMax;
                    min = kRoyaltyHistoricalMin;
                    break;

                case BookData.BookGenres.Childrens:
                    max = kRoyaltyChildrensMax;
                    min = kRoyaltyChildrensMin;
                    break;

                case BookData.BookGenres.Vaudeville:
                    max = kRoyaltyVaudevilleMax;
                    min = kRoyaltyVaudevilleMin;
                    break;

                case BookData.BookGenres.Biography:
                    max = kRoyaltyBiographyMax;
                    min = kRoyaltyBiographyMin;
                    break;

                case BookData.BookGenres.Article:
                    max = kRoyaltyArticleMax;
                    min = kRoyaltyArticleMin;
                    break;

                case BookData.BookGenres.Autobiography:
                    max = kRoyaltyAutobiographyMax;
                    min = kRoyaltyAutobiographyMin;
                    break;

                case BookData.BookGenres.Masterpiece:
                    max = kRoyaltyMasterpieceMax;
                    min = kRoyaltyMasterpieceMin;
                    break;

                case BookData.BookGenres.PoliticalMemoir:
                    max = kRoyaltyPoliticalMemoirMax;
                    min = kRoyaltyPoliticalMemoirMin;
                    break;

                case BookData.BookGenres.LifeStory:
                    max = kRoyaltyLifeStoryMax;
                    min = kRoyaltyLifeStoryMin;
                    break;

                case BookData.BookGenres.Poetry:
                    max = kRoyaltyPoetryMax;
                    min = kRoyaltyPoetryMin;
                    break;

                case BookData.BookGenres.Horror:
                    max = kRoyaltyHorrorMax;
                    min = kRoyaltyHorrorMin;
                    break;

                case BookData.BookGenres.Sports:
                    max = kRoyaltySportsMax;
                    min = kRoyaltySportsMin;
                    break;

                case BookData.BookGenres.Comic:
                    max = kRoyaltyComicMax;
                    min = kRoyaltyComicMin;
                    break;
            }
        }

        private int GetRoyaltyRating(BookData.BookGenres genre)
        {
            // Example: a range of 400 to 700 averages 550. That is above 500 and at most 2000, so
            // the rating is 4.
            int min = 100;
            int max = 150;

            GetMinMaxRoyalty(genre, out min, out max);

            int average = (max + min) / 2;

            if (average <= kRoyaltyRating1)
            {
                return 1;
            }
            else if (average <= kRoyaltyRating2)
            {
                return 2;
            }
            else if (average <= kRoyaltyRating3)
            {
                return 3;
            }
            else if (average <= kRoyaltyRating4)
            {
                return 4;
            }
            else
            {
                return 5;
            }
        }

        private int GetAverageLength(BookData.BookGenres genre)
        {
            // Integer mean of the length range, 125 with the defaults. It is shown and sorted in
            // the genres tab.
            int min = 100;
            int max = 150;

            GetMinMaxLength(genre, out min, out max);

            return (min + max) / 2;
        }

        #endregion
        
        public static string GetQualityLocalizedString(WrittenBookQuality quality)
        {
            // None and any unlisted value both show the "None" text.
            switch (quality)
            {
                case WrittenBookQuality.BestSeller:
                    return LocalizeString("BestSeller");

                case WrittenBookQuality.Hit:
                    return LocalizeString("Hit");

                case WrittenBookQuality.Normal:
                    return LocalizeString("Normal");

                case WrittenBookQuality.Flop:
                    return LocalizeString("Flop");

                default:
                    return LocalizeString("None");
            }
        }

        public void UnlockGenre(BookData.BookGenres genre, object data)
        {
            // Opportunity hook. PoliticalMemoir and LifeStory flags stay on once set. Biography
            // stores the subject, which becomes null if data is not a Sim. Other genres are
            // ignored.
            switch (genre)
            {
                case BookData.BookGenres.PoliticalMemoir:
                    mbCanWritePoliticalMemoir = true;
                    break;

                case BookData.BookGenres.LifeStory:
                    mbCanWriteLifeStory = true;
                    break;

                case BookData.BookGenres.Biography:
                    mOpportunityBiographySubject = data as Sim;
                    break;
            }
        }

        public void LockGenre(BookData.BookGenres genre)
        {
            // Only the biography unlock can be taken back. The memoir and life-story flags are
            // left as they are.
            switch (genre)
            {
                case BookData.BookGenres.Biography:
                    mOpportunityBiographySubject = null;
                    break;
            }
        }

        /// <summary>
        /// if the genre is lockable by opportunity, it will return true only if the skill has that book to be
        /// unlocked by opportunity
        /// </summary>
        public static bool CanWriteGenre(Sim actor, BookData.BookGenres genre)
        {
            // Genres with no level gate or unlock rule fall to the default case and return false.
            // Cases that read skill fields deny the genre when the sim has no Writing skill.
            switch (genre)
            {
                case BookData.BookGenres.Article:
                    {
                        // Needs a Journalism occupation at kMinLevelJournalismForArticle or
                        // higher. Writing level is not checked.
                        return (actor.Occupation is Journalism) && actor.Occupation.Level >= kMinLevelJournalismForArticle;
                    }

                case BookData.BookGenres.Autobiography:
                    {
                        return NumCompleteWritingsOfGenre(actor, BookData.BookGenres.Biography) >= kNumBiographiesWrittenForAutoBiography;
                    }

                case BookData.BookGenres.Biography:
                    {
                        Writing skill = actor.SkillManager.GetSkill<Writing>(SkillNames.Writing);

                        // Unlocked by an opportunity subject or by any subject of an active
                        // write-a-biography dream.
                        return skill != null && (skill.mOpportunityBiographySubject != null || actor.DreamsAndPromisesManager.GetSubjectsOfDream(DreamNames.write_a_biography_about_var_sim, false).Count > 0);
                    }

                case BookData.BookGenres.Childrens:
                    {
                        return (actor.SkillManager.GetSkillLevel(SkillNames.Writing) >= kMinLevelForChildrens && actor.SkillManager.GetSkillLevel(SkillNames.Painting) >= kMinLevelPaintingForChildrens);
                    }

                case BookData.BookGenres.Drama:
                    {
                        return actor.SkillManager.GetSkillLevel(SkillNames.Writing) >= kMinLevelForDrama;
                    }

                case BookData.BookGenres.Fantasy:
                    {
                        return NumCompleteWritingsOfGenre(actor, BookData.BookGenres.SciFi) >= kNumSciFiWrittenForFantasy;
                    }

                case BookData.BookGenres.Fiction:
                    {
                        return true;
                    }

                case BookData.BookGenres.Historical:
                    {
                        // Historical needs both an elder and the level. A younger sim is refused
                        // at any level.
                        return (actor.SimDescription.Elder && actor.SkillManager.GetSkillLevel(SkillNames.Writing) >= kMinLevelForHistory);
                    }

                case BookData.BookGenres.Humor:
                    {
                        // The trait threshold replaces the normal one. It does not make the normal
                        // threshold also pass.
                        if (actor.TraitManager.HasElement(TraitNames.GoodSenseOfHumor))
                        {
                            return actor.SkillManager.GetSkillLevel(SkillNames.Writing) >= kMinLevelForHumorGoodSenseOfHumor;
                        }

                        return actor.SkillManager.GetSkillLevel(SkillNames.Writing) >= kMinLevelForHumor;
                    }

                case BookData.BookGenres.LifeStory:
                    {
                        Writing skill = actor.SkillManager.GetSkill<Writing>(SkillNames.Writing);

                        return skill != null && skill.mbCanWriteLifeStory;
                    }

                case BookData.BookGenres.Masterpiece:
                    {
                        Writing skill = actor.SkillManager.GetSkill<Writing>(SkillNames.Writing);

                        // Needs the skill at its maximum level and at least
                        // kNumBooksWrittenForMasterpiece completed writings of any genre.
                        return (skill != null && skill.SkillLevel >= skill.MaxSkillLevel && NumCompleteWritings(actor) >= kNumBooksWrittenForMasterpiece);
                    }

                case BookData.BookGenres.Mystery:
                    {
                        return actor.SkillManager.GetSkillLevel(SkillNames.Writing) >= kMinLevelForMystery;
                    }

                case BookData.BookGenres.NonFiction:
                    {
                        return true;
                    }

                case BookData.BookGenres.PoliticalMemoir:
                    {
                        Writing skill = actor.SkillManager.GetSkill<Writing>(SkillNames.Writing);

                        return skill != null && skill.mbCanWritePoliticalMemoir;
                    }

                case BookData.BookGenres.Romance:
                    {
                        // The RaspberryRomance buff counts like the trait, so the lower threshold
                        // holds only while the buff lasts.
                        if (actor.TraitManager.HasElement(TraitNames.HopelessRomantic) || actor.BuffManager.HasElement(BuffNames.RaspberryRomance))
                        {
                            return actor.SkillManager.GetSkillLevel(SkillNames.Writing) >= kMinLevelForRomanceHelplessRomantic;
                        }

                        return actor.SkillManager.GetSkillLevel(SkillNames.Writing) >= kMinLevelForRomance;
                    }

                case BookData.BookGenres.Satire:
                    {
                        // An AvantGarde sim is checked only against the level, and its completed
                        // Humor writings do not matter.
                        if (actor.TraitManager.HasElement(TraitNames.AvantGarde))
                        {
                            return actor.SkillManager.GetSkillLevel(SkillNames.Writing) >= kMinLevelForSatireAvantGarde;
                        }

                        return NumCompleteWritingsOfGenre(actor, BookData.BookGenres.Humor) >= kNumHumorWrittenForSatire;
                    }

                case BookData.BookGenres.SciFi:
                    {
                        if (actor.TraitManager.HasElement(TraitNames.ComputerWhiz))
                        {
                            return actor.SkillManager.GetSkillLevel(SkillNames.Writing) >= kMinLevelForSciFiComputerWhiz;
                        }

                        return actor.SkillManager.GetSkillLevel(SkillNames.Writing) >= kMinLevelForSciFi;
                    }

                case BookData.BookGenres.Trashy:
                    {
                        // Inappropriate sims can write Trashy at any level.
                        return actor.SkillManager.GetSkillLevel(SkillNames.Writing) >= kMinLevelForTrashy || actor.TraitManager.HasElement(TraitNames.Inappropriate);
                    }

                case BookData.BookGenres.Vaudeville:
                    {
                        // All five genre counts must reach kNumEachGenreForVaudeville. One short
                        // genre refuses Vaudeville.
                        int num1 = NumCompleteWritingsOfGenre(actor, BookData.BookGenres.Drama);
                        int num2 = NumCompleteWritingsOfGenre(actor, BookData.BookGenres.SciFi);
                        int num3 = NumCompleteWritingsOfGenre(actor, BookData.BookGenres.Humor);
                        int num4 = NumCompleteWritingsOfGenre(actor, BookData.BookGenres.Mystery);
                        int num5 = NumCompleteWritingsOfGenre(actor, BookData.BookGenres.Romance);

                        return num1 >= kNumEachGenreForVaudeville && num2 >= kNumEachGenreForVaudeville && num3 >= kNumEachGenreForVaudeville && num4 >= kNumEachGenreForVaudeville && num5 >= kNumEachGenreForVaudeville;
                    }

                case BookData.BookGenres.Poetry:
                    {
                        // Written only while ProductVersion.EP8 is installed. Brooding is tested
                        // before AvantGarde, so a sim with both gets the Brooding threshold.
                        if (GameUtils.IsInstalled(ProductVersion.EP8))
                        {
                            if (actor.TraitManager.HasElement(TraitNames.BroodingTrait))
                            {
                                return actor.SkillManager.GetSkillLevel(SkillNames.Writing) >= kMinLevelForPoetryBrooding;
                            }
                            else if (actor.TraitManager.HasElement(TraitNames.AvantGarde))
                            {
                                return actor.SkillManager.GetSkillLevel(SkillNames.Writing) >= kMinLevelForPoetryAvantGarde;
                            }
                            else
                            {
                                return actor.SkillManager.GetSkillLevel(SkillNames.Writing) >= kMinLevelForPoetry;
                            }
                        }

                        return false;
                    }

                case BookData.BookGenres.Horror:
                    {
                        if (GameUtils.IsInstalled(ProductVersion.EP8))
                        {
                            // SupernaturalFan wins over SupernaturalSkeptic when a sim has both
                            // traits.
                            if (actor.TraitManager.HasElement(TraitNames.SupernaturalFanTrait))
                            {
                                return actor.SkillManager.GetSkillLevel(SkillNames.Writing) >= kMinLevelForHorrorSupernaturalFan;
                            }
                            else if (actor.TraitManager.HasElement(TraitNames.SupernaturalSkeptic))
                            {
                                return false;
                            }
                            else
                            {
                                return actor.SkillManager.GetSkillLevel(SkillNames.Writing) >= kMinLevelForHorror;
                            }
                        }

                        return false;
                    }

                case BookData.BookGenres.Sports:
                    {
                        // Needs ProductVersion.EP9. Either the writing level or the
                        // SportsAgentCareer level is enough.
                        if (GameUtils.IsInstalled(ProductVersion.EP9))
                        {
                            bool hasTheRightLevel = actor.SkillManager.GetSkillLevel(SkillNames.Writing) >= kMinLevelForSports;
                            bool hasTheRightCareer = false;
                            if ((actor.Occupation is SportsAgentCareer))
                            {
                                hasTheRightCareer = actor.Occupation.Level >= kMinCoachCareerLevelForSports;
                            }

                            return (hasTheRightLevel || hasTheRightCareer);
                        }

                        return false;
                    }

                case BookData.BookGenres.Comic:
                    {
                        // All three skills are fetched with as-casts, so a missing skill is null
                        // and simply fails its check.
                        if (GameUtils.IsInstalled(ProductVersion.EP9))
                        {
                            StreetArtSkill streetArtSkill = actor.SkillManager.GetElement(SkillNames.StreetArt) as StreetArtSkill;
                            PaintingSkill paintingSkill = actor.SkillManager.GetElement(SkillNames.Painting) as PaintingSkill;
                            Writing writtingSkill = actor.SkillManager.GetElement(SkillNames.Writing) as Writing;

                            if (writtingSkill != null && writtingSkill.SkillLevel >= kMinLevelForComic)
                            {
                                if (streetArtSkill != null && streetArtSkill.SkillLevel >= kMinLevelForComicViaStreetArt)
                                {
                                    return true;
                                }
                                else if (paintingSkill != null && paintingSkill.SkillLevel >= kMinLevelForComicViaPainting)
                                {
                                    return true;
                                }
                            }
                        }

                        return false;
                    }
                default:
                    {
                        // Covers None, the screenplay genres and any other value.
                        return false;
                    }
            }
        }

        public static bool IsScreenplay(BookData.BookGenres genre)
        {
            // These five genres are screenplays. CanWriteGenre refuses them, and
            // CanWriteScreenplayGenre takes them instead.
            switch(genre)
            {
                case BookData.BookGenres.ActionScreenplay:
                case BookData.BookGenres.RomanticComedyScreenplay:
                case BookData.BookGenres.DramaScreenplay:
                case BookData.BookGenres.SciFiScreenplay:
                case BookData.BookGenres.IndieScreenplay:
                    return true;

                default:
                    return false;
            }
        }

        public static bool CanWriteScreenplayGenre(Sim actor, BookData.BookGenres genre)
        {
            // Only screenplay genres are accepted. Book genres are refused here and handled by
            // CanWriteGenre.
            if (IsScreenplay(genre) == false)
            {
                return false;
            }

            // Only directors can write screenplays
            Film film = actor.OccupationAsCareer as Film;
            // Requires a Film career in the Directing branch at Film.kScreenplayFilmCareerLevel or
            // above.
            if (film == null || film.CurLevelBranchName != "Directing" || film.Level < Film.kScreenplayFilmCareerLevel)
            {
                return false;
            }

            Writing writing = actor.SkillManager.GetSkill<Writing>(SkillNames.Writing);
            // Indexes Film.kWritingSkillLevelPerScreenplay by offset from ActionScreenplay. The
            // screenplay genres must therefore stay consecutive in the enum, in the same order as
            // that table.
            if (writing.SkillLevel < Film.kWritingSkillLevelPerScreenplay[genre - BookData.BookGenres.ActionScreenplay])
            {
                return false;
            }

            return true;
        }

        public void AddBookToRoyaltyAlarm(string title, int amount)
        {
            // Appends the book to the shared alarm, creating the alarm with its Sunday
            // registration on first use.
            RoyaltyInfo info = new RoyaltyInfo(title, amount);

            if (mRoyaltyAlarm == null)
            {
                mRoyaltyAlarm = new RoyaltyAlarm(this);
            }

            mRoyaltyAlarm.RoyaltyList.Add(info);
        }

        public override void MoneyEarned(int money)
        {
            // Accumulates all writing income. The speed-writer flag turns on only once, when the
            // total first reaches kMoneyMadeForSpeedWriter, and the lifetime opportunity test runs
            // at that moment.
            mMoneyMade += money;
            if (mSpeedWriter == false && mMoneyMade >= kMoneyMadeForSpeedWriter)
            {
                mSpeedWriter = true;
                TestForNewLifetimeOpp();
            }
        }

        public override void SkillLeveledUp()
        {
            // After the base level-up work, an instantiated sim gains the "Increased Writing
            // Skill" conversation topic.
            base.SkillLeveledUp();

            Sim sim = SkillOwner.CreatedSim;
            if (sim != null)
            {
                ActiveTopic.AddToSim(sim, "Increased Writing Skill");
            }
        }

        protected override void SkillLevelUpText()
        {
            // At level 6 a sim who is not an elder gets the generic skill-level text instead of
            // this skill's own level-up text.
            if ((SkillLevel == 6) && ((mSkillOwner.Age & CASAgeGenderFlags.Elder) == CASAgeGenderFlags.None))
            {
                ShowTNSWindow(Localization.LocalizeString(mSkillOwner.IsFemale, "Gameplay/Skills/Skill:SkillLevelIncreasedDialogText", mSkillOwner, Name, SkillLevel));
            }
            else if (SkillLevel == 10)
            {
                // At level 10 the master text is shown only when the owner has written enough
                // novels. Otherwise the normal text is used.
                if (mSkillOwner.HasWrittenSufficientNovels)
                {
                    SkillLevelUpToMasterText();
                }
                else
                {
                    base.SkillLevelUpText();
                }
            }
            else
            {
                // For each trait that moves a genre threshold, no level-up text is shown at the
                // trait level or at the normal level for that genre.
                if (mSkillOwner.TraitManager.HasElement(TraitNames.ComputerWhiz) && ((SkillLevel == kMinLevelForSciFiComputerWhiz) || (SkillLevel == kMinLevelForSciFi)))
                {
                    return;
                }
                if (mSkillOwner.TraitManager.HasElement(TraitNames.GoodSenseOfHumor) && ((SkillLevel == kMinLevelForHumorGoodSenseOfHumor) || (SkillLevel == kMinLevelForHumor)))
                {
                    return;
                }
                if (mSkillOwner.TraitManager.HasElement(TraitNames.HopelessRomantic) && ((SkillLevel == kMinLevelForRomanceHelplessRomantic) || (SkillLevel == kMinLevelForRomance)))
                {
                    return;
                }
                // Adults and younger sims also get no text at the History level, since they cannot
                // write Historical yet.
                if (mSkillOwner.AdultOrBelow && (SkillLevel == kMinLevelForHistory))
                {
                    return;
                }
                base.SkillLevelUpText();
            }
        }

        public override void SetupAmbientRabbitholeSkillClassSounds(ObjectGuid targetGuid, ref ObjectSound classSound1, ref ObjectSound classSound2)
        {
            // Both sounds are started as loops on the target object. The caller receives them
            // through the ref parameters.
            classSound1 = new ObjectSound(targetGuid, "rhole_school_artclass_loop");
            classSound1.StartLoop();
            classSound2 = new ObjectSound(targetGuid, "rhole_school_artclass_oneshot");
            classSound2.StartLoop();
        }

        public override void OnSkillAddition(bool suppressTNS)
        {
            if (SkillOwner.TraitManager.HasElement(TraitNames.Artistic))
            {
                // Artistic raises the writing gain modifier by its multiplier minus 1: a
                // multiplier of 1.25 adds 0.25. AbsentMinded lowers it by 1 minus its multiplier.
                SkillOwner.SkillManager.AddToSkillGainModifier(
                SkillNames.Writing, TraitTuning.ArtisticTraitSimWritingSkillMultiplier - 1);
            }
            if (SkillOwner.TraitManager.HasElement(TraitNames.AbsentMinded))
            {
                SkillOwner.SkillManager.SubtractFromSkillGainModifier(
                SkillNames.Writing, 1 - TraitTuning.AbsentMindedTraitSimSkillMultiplier);
            }
            int toddlerBookBoost = GetSkillBoostFromToddlerBooks();
            if (!suppressTNS && (toddlerBookBoost > 0))
            {
                string msg = LocalizeString(
                    "SkillLearnedBoostFromToddlerBooksText", SkillOwner.CreatedSim, toddlerBookBoost);
                ShowTNSWindow(msg);
                // After the toddler-book notification, suppressTNS is set to true so the base
                // method does not show a second notification.
                suppressTNS = true;
            }
            Sim sim = SkillOwner.CreatedSim;
            if ((sim != null) && !sim.IsSelectable)
            {
                // Sims that are not selectable get a ComputerLaptop added to their inventory.
                sim.TryAddObjectToInventory("ComputerLaptop");
            }
            base.OnSkillAddition(suppressTNS);
        }

        public override Skill Clone(SimDescription owner)
        {
            Writing skill = base.Clone(owner) as Writing;

            // Clone does not CloneSerializable.
            skill.WrittenBookDataList = new Dictionary<string, WrittenBookData>();
            // The clone gets new, empty dictionaries, so it starts without the source's completed
            // writings and genre counts.
            skill.WrittenBookGenreCount = new Dictionary<BookData.BookGenres, int>();

            return skill;
        }

        public override List<ITrackedStat> TrackedStats
        {
            get
            {
                // Both lists stay null until CreateSkillJournalInfo has run.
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

        public override List<TabInfo> SecondaryTabs
        {
            get
            {
                // Builds two journal tabs. The first lists every genre the owner can currently
                // write, with its name, average length, royalty rating and count. The second lists
                // every completed writing.
                List<RowInfo> genres = new List<RowInfo>();
                ulong thumbnail = ResourceUtils.HashString64("w_simoleon_32");
                // Goes through every BookGenres value. CanWriteGenre filters them, so screenplays
                // and None never appear.
                foreach (BookData.BookGenres genre in Enum.GetValues(typeof(BookData.BookGenres)))
                {
                    List<ColumnInfo> columns = new List<ColumnInfo>();

                    if (CanWriteGenre(SkillOwner.CreatedSim, genre))
                    {
                        columns.Add(new TextColumn(BookData.GetGenreLocalizedString(genre)));
                        columns.Add(new TextColumn(GetAverageLength(genre).ToString()));
                        // The length and count columns get numeric sort values, so the tab sorts
                        // them as numbers rather than as text.
                        columns[1].SortValue = GetAverageLength(genre);

                        columns.Add(new FiveImageColumn(thumbnail, GetRoyaltyRating(genre)));

                        int numComplete = NumCompleteWritingsOfGenre(mSkillOwner.CreatedSim, genre);

                        columns.Add(new TextColumn(numComplete.ToString()));
                        columns[3].SortValue = numComplete;

                        genres.Add(new RowInfo(null, columns));
                    }
                }

                List<RowInfo> writtenBooks = new List<RowInfo>();
                // One row per completed writing, in dictionary order. The column order must match
                // HeaderInfo page 2.
                foreach (WrittenBookData writtenBook in WrittenBookDataList.Values)
                {
                    List<ColumnInfo> bookRow = new List<ColumnInfo>();

                    bookRow.Add(new TextColumn(writtenBook.Title));
                    bookRow.Add(new TextColumn(BookData.GetGenreLocalizedString(writtenBook.Genre)));
                    bookRow.Add(new TextColumn(GetQualityLocalizedString(writtenBook.Quality)));
                    bookRow.Add(new TextColumn(writtenBook.NumPages.ToString()));
                    bookRow.Add(new TextColumn(UIUtils.FormatMoney(writtenBook.Royalty)));

                    writtenBooks.Add(new RowInfo(null, bookRow));
                }

                List<TabInfo> tabs = new List<TabInfo>();
                tabs.Add(new TabInfo("coupon", LocalizeString("GeneresTabName"), genres));
                TabInfo writtenBookTab = new TabInfo("coupon", LocalizeString("WrittenBooksTabName"), writtenBooks);
                writtenBookTab.MinRowHeight = 50;
                tabs.Add(writtenBookTab);
                return tabs;
            }
        }

        /// <summary>
        /// Page 1 headers match the genres tab columns, and page 2 headers match the written-books
        /// tab. Any other page gets an empty list.
        /// </summary>
        public override List<HeaderInfo> HeaderInfo(int page)
        {
            List<HeaderInfo> columns = new List<HeaderInfo>();

            if (page == 1)
            {
                columns.Add(new HeaderInfo("Gameplay/Skills/Writing:GenreNameHeader", "Gameplay/Skills/Writing:GenreTooltip", 155));
                columns.Add(new HeaderInfo("Gameplay/Skills/Writing:LengthNameHeader", "Gameplay/Skills/Writing:LengthToolTip", 120));
                columns.Add(new HeaderInfo("Gameplay/Skills/Writing:RoyaltyRatingHeader", "Gameplay/Skills/Writing:RoyaltyRatingTooltip"));
                columns.Add(new HeaderInfo("Gameplay/Skills/Writing:CountNameHeader", "Gameplay/Skills/Writing:CountTooltip"));
            }
            else if (page == 2)
            {
                columns.Add(new HeaderInfo("Gameplay/Skills/Writing:TitleNameHeader", "Gameplay/Skills/Writing:TitleTooltip", 160));
                columns.Add(new HeaderInfo("Gameplay/Skills/Writing:GenreNameHeader", "Gameplay/Skills/Writing:GenreToolTip"));
                columns.Add(new HeaderInfo("Gameplay/Skills/Writing:QualityNameHeader", "Gameplay/Skills/Writing:QualityTooltip"));
                columns.Add(new HeaderInfo("Gameplay/Skills/Writing:PagesNameHeader", "Gameplay/Skills/Writing:PagesTooltip"));
                columns.Add(new HeaderInfo("Gameplay/Skills/Writing:RoyaltyNameHeader", "Gameplay/Skills/Writing:RoyaltyTooltip"));
            }

            return columns;
        }

        public override void CreateSkillJournalInfo()
        {
            // Rebuilds the journal lists each time it is called. Every entry keeps this skill and
            // reads its values only when its text is requested.
            mTrackedStats = new List<ITrackedStat>();
            mTrackedStats.Add(new NumberOfReadBooks(this));
            mTrackedStats.Add(new CurrentWritingCompletion(this));
            mTrackedStats.Add(new NumberOfWritings(this));
            mTrackedStats.Add(new NumberOfScrappedWritings(this));
            mTrackedStats.Add(new NumberOfPagesWrote(this));
            mTrackedStats.Add(new NumberOfFlops(this));
            mTrackedStats.Add(new NumberOfHits(this));
            mTrackedStats.Add(new NumberOfBestSellers(this));
            mTrackedStats.Add(new MostExperiencedGenre(this));
            mTrackedStats.Add(new MostProfitableWriting(this));
            mTrackedStats.Add(new MoneyMade(this));
            mTrackedStats.Add(new WeeklyRoyalties(this));

            mLifetimeOpportunities = new List<ILifetimeOpportunity>();
            mLifetimeOpportunities.Add(new SpeedWriter(this));
            mLifetimeOpportunities.Add(new ProlificWriter(this));
            mLifetimeOpportunities.Add(new Novelist(this));
        }

        #region DLL Export

        const uint kHashWritingSkill = 0xEA308F72;
        public override uint GetSkillHash()
        {
            // Fixed identifier of this skill, returned to callers of GetSkillHash.
            return kHashWritingSkill;
        }

        #region Serialization

        /// <summary>
        /// Keys for each saved field. ExportContent and ImportContent must use the same key for
        /// each field, and these values are what saved data already holds.
        /// </summary>
        const uint kHashMoneyMade = 0x3248CF88;
        const uint kHashSpeedWriter = 0x7C63D417;

        const uint kHashNovelistGenre = 0x6B63BF30;

        const uint kHashWrittenBookDataList = 0x39445B75;
        const uint kHashWrittenBookDataListValues = 0x39445B76;
        const uint kHashWrittenBookGenreCount = 0x2897DCB;
        const uint kHashWrittenBookGenreCountValues = 0x2897DCC;

        const uint kHashNumFlops = 0x7039199B;
        const uint kHashNumHits = 0x1A10AE41;
        const uint kHashNumBestSellers = 0x71450503;
        const uint kHashWeeklyRoyaltyTotal = 0x54A7A212;
        const uint kHashScrappedWritings = 0xB3651E24;

        const uint kHashbCanWritePoliticalMemoir = 0x2C967328;
        const uint kHashbCanWriteLifeStory = 0x20F25ACB;

        const uint kHashSpeedWriterIsNew = 0xAA9F16B;
        const uint kHashProlificWriterIsNew = 0xF6AB2CC;
        const uint kHashNovelistIsNew = 0xECF9E88B;

        const uint kHashOpportunityRoyaltyIncreasePercentage = 0xACF01ECC;
        const uint kHashHasOpportunityRewardQualityIncrease = 0xEEB9C62;

        const uint kHashCount = 0xAF17B6C2;
        const uint kHashAmount = 0xEFC30F49;

        const uint kHashLastCompletedWriting = 0x545A3C10;
        const uint kHashCurrentWriting = 0x486F2978;

        const uint kHashHighestRoyaltyWriting = 0x4CF85FC7;

        const uint kHashRoyaltyAlarmList = 0xD0F295B2;

        public override bool ExportContent(IPropertyStreamWriter writer)
        {
            // Writes base data, then the counters and flags, then the dictionaries, the three
            // single writings and the royalty alarm as child streams.
            base.ExportContent(writer);

            writer.WriteInt32(kHashMoneyMade, mMoneyMade);
            writer.WriteBool(kHashSpeedWriter, mSpeedWriter);

            // The novelist genre is stored as a ulong and cast back to the enum on import.
            writer.WriteUint64(kHashNovelistGenre, (ulong)mNovelistGenre);

            ExportWrittenBookDataList(writer);
            ExportWrittenBookGenreCount(writer);

            writer.WriteInt32(kHashNumFlops, NumFlops);
            writer.WriteInt32(kHashNumHits, NumHits);
            writer.WriteInt32(kHashNumBestSellers, NumBestSellers);
            writer.WriteInt32(kHashWeeklyRoyaltyTotal, WeeklyRoyaltyTotal);
            writer.WriteInt32(kHashScrappedWritings, ScrappedWritings);

            writer.WriteBool(kHashbCanWritePoliticalMemoir, mbCanWritePoliticalMemoir);
            writer.WriteBool(kHashbCanWriteLifeStory, mbCanWriteLifeStory);

            writer.WriteBool(kHashSpeedWriterIsNew, mSpeedWriterIsNew);
            writer.WriteBool(kHashProlificWriterIsNew, mProlificWriterIsNew);
            writer.WriteBool(kHashNovelistIsNew, mNovelistIsNew);

            writer.WriteFloat(kHashOpportunityRoyaltyIncreasePercentage, mOpportunityRoyaltyIncreasePercentage);
            writer.WriteBool(kHashHasOpportunityRewardQualityIncrease, HasOpportunityRewardQualityIncrease);

            // A null writing adds no child stream, so no key is written for it.
            ExportWrittenBookData(writer, kHashLastCompletedWriting, LastCompletedWriting);
            ExportWrittenBookData(writer, kHashCurrentWriting, CurrentWriting);

            ExportWrittenBookData(writer, kHashHighestRoyaltyWriting, HighestRoyaltyWriting);

            ExportRoyaltyAlarms(writer);

            return true;
        }

        public override bool ImportContent(IPropertyStreamReader reader)
        {
            // Reads each key that ExportContent writes. The royalty alarm is rebuilt last, which
            // registers a new Sunday alarm when entries were saved.
            base.ImportContent(reader);

            reader.ReadInt32(kHashMoneyMade, out mMoneyMade, 0);
            reader.ReadBool(kHashSpeedWriter, out mSpeedWriter, true);

            ulong novelistGenre;
            reader.ReadUint64(kHashNovelistGenre, out novelistGenre, 0);
            mNovelistGenre = (BookData.BookGenres)novelistGenre;

            ImportWrittenBookDataList(reader);

            ImportWrittenBookGenreCount(reader);

            reader.ReadInt32(kHashNumFlops, out NumFlops, 0);
            reader.ReadInt32(kHashNumHits, out NumHits, 0);
            reader.ReadInt32(kHashNumBestSellers, out NumBestSellers, 0);
            reader.ReadInt32(kHashWeeklyRoyaltyTotal, out WeeklyRoyaltyTotal, 0);
            reader.ReadInt32(kHashScrappedWritings, out ScrappedWritings, 0);

            reader.ReadBool(kHashbCanWritePoliticalMemoir, out mbCanWritePoliticalMemoir, true);
            reader.ReadBool(kHashbCanWriteLifeStory, out mbCanWriteLifeStory, true);

            reader.ReadBool(kHashSpeedWriterIsNew, out mSpeedWriterIsNew, true);
            reader.ReadBool(kHashProlificWriterIsNew, out mProlificWriterIsNew, true);
            reader.ReadBool(kHashNovelistIsNew, out mNovelistIsNew, true);

            reader.ReadFloat(kHashOpportunityRoyaltyIncreasePercentage, out mOpportunityRoyaltyIncreasePercentage, 0.0f);
            reader.ReadBool(kHashHasOpportunityRewardQualityIncrease, out HasOpportunityRewardQualityIncrease, true);

            ImportWrittenBookData(reader, kHashLastCompletedWriting, out LastCompletedWriting);
            ImportWrittenBookData(reader, kHashCurrentWriting, out CurrentWriting);

            ImportWrittenBookData(reader, kHashHighestRoyaltyWriting, out HighestRoyaltyWriting);

            // Passing this lets the reader build RoyaltyAlarm(this). With no saved entries,
            // mRoyaltyAlarm ends up null.
            ImportRoyaltyAlarms(reader, this);

            return true;
        }

        bool ExportWrittenBookData(IPropertyStreamWriter writer, uint hash, WrittenBookData data)
        {
            // Null writings are skipped without error, and their absence is read back as whatever
            // the reader yields.
            if (data == null)
                return true;

            WrittenBookPropertyStreamWriter serializer = new WrittenBookPropertyStreamWriter();
            writer.AdoptChild(hash, serializer);
            bool result = serializer.Export(data);
            writer.CommitChild();

            return result;
        }

        bool ImportWrittenBookData(IPropertyStreamReader reader, uint hash, out WrittenBookData data)
        {
            // Reads the child stored under the given key into data and returns the serializer's
            // result.
            WrittenBookPropertyStreamReader serializer = new WrittenBookPropertyStreamReader();
            reader.AdoptChild(hash, serializer);
            bool result = serializer.Import(out data);

            return result;
        }

        bool ExportWrittenBookDataList(IPropertyStreamWriter writer)
        {
            // Splits the dictionary into parallel arrays in one enumeration, so key[i] belongs
            // with value[i]. Titles are written as a string array and the data through a child
            // serializer.
            if (WrittenBookDataList == null)
                return true;

            string[] key = new string[WrittenBookDataList.Count];
            WrittenBookData[] value = new WrittenBookData[WrittenBookDataList.Count];

            int i = 0;
            foreach (KeyValuePair<string, WrittenBookData> kvp in WrittenBookDataList)
            {
                key[i] = kvp.Key;
                value[i] = kvp.Value;
                ++i;
            }

            writer.WriteString(kHashWrittenBookDataList, key);

            WrittenBookPropertyStreamWriter serializer = new WrittenBookPropertyStreamWriter();
            writer.AdoptChild(kHashWrittenBookDataListValues, serializer);
            bool result = serializer.Export(value);
            writer.CommitChild();

            return result;
        }

        bool ImportWrittenBookDataList(IPropertyStreamReader reader)
        {
            // Always replaces WrittenBookDataList with a new dictionary, so earlier contents are
            // dropped. A length mismatch returns false with the list left empty. The indexer lets
            // a repeated title keep its last value.
            WrittenBookDataList = new Dictionary<string, WrittenBookData>();

            string[] key;
            reader.ReadString(kHashWrittenBookDataList, out key);

            WrittenBookData[] value;
            WrittenBookPropertyStreamReader serializer = new WrittenBookPropertyStreamReader();
            reader.AdoptChild(kHashWrittenBookDataListValues, serializer);
            serializer.Import(out value);

            if (key.Length != value.Length)
                return false;

            for (int i = 0; i < key.Length; ++i)
            {
                WrittenBookDataList[key[i]] = value[i];
            }

            return true;
        }

        bool ExportWrittenBookGenreCount(IPropertyStreamWriter writer)
        {
            // Genres are stored as int keys in one array and counts in a second, parallel array.
            if (WrittenBookGenreCount == null)
                return true;

            int[] key = new int[WrittenBookGenreCount.Count];
            int[] value = new int[WrittenBookGenreCount.Count];

            int i = 0;
            foreach (KeyValuePair<BookData.BookGenres, int> kvp in WrittenBookGenreCount)
            {
                key[i] = (int)kvp.Key;
                value[i] = kvp.Value;
                ++i;
            }

            writer.WriteInt32(kHashWrittenBookGenreCount, key);
            writer.WriteInt32(kHashWrittenBookGenreCountValues, value);

            return true;
        }

        bool ImportWrittenBookGenreCount(IPropertyStreamReader reader)
        {
            int[] key;
            reader.ReadInt32(kHashWrittenBookGenreCount, out key);

            int[] value;
            reader.ReadInt32(kHashWrittenBookGenreCountValues, out value);

            if (key.Length != value.Length)
                return false;

            // A new dictionary is created only when at least one key was read. With none, the
            // field keeps whatever it held before the import.
            if(key.Length > 0)
                WrittenBookGenreCount = new Dictionary<BookData.BookGenres, int>();

            for (int i = 0; i < key.Length; ++i)
            {
                WrittenBookGenreCount[(BookData.BookGenres)key[i]] = value[i];
            }

            return true;
        }

        bool ExportRoyaltyAlarms(IPropertyStreamWriter writer)
        {
            // With no alarm, no child stream is written. On import the reader then finds no stream
            // and leaves mRoyaltyAlarm null.
            if (mRoyaltyAlarm == null)
                return true;

            RoyaltyAlarm.RoyaltyAlarmStreamWriter serializer = new Writing.RoyaltyAlarm.RoyaltyAlarmStreamWriter();
            writer.AdoptChild(kHashRoyaltyAlarmList, serializer);
            bool result = serializer.Export(mRoyaltyAlarm);
            writer.CommitChild();

            return result;
        }

        bool ImportRoyaltyAlarms(IPropertyStreamReader reader, Writing skill)
        {
            RoyaltyAlarm.RoayltyAlarmStreamReader serializer = new Writing.RoyaltyAlarm.RoayltyAlarmStreamReader();
            reader.AdoptChild(kHashRoyaltyAlarmList, serializer);
            // Writes the reader's result straight into mRoyaltyAlarm, replacing the current
            // reference.
            return serializer.Import(out mRoyaltyAlarm, skill);
        }

        #endregion

        public override void MergeTravelData(Skill skill)
        {
            // Copies all writing state from the travelling copy. The dictionaries and writing
            // records are shared by reference, not duplicated. The argument must be a Writing,
            // because the as-cast result is used directly.
            base.MergeTravelData(skill);
            Writing skillAsWriting = skill as Writing;

            mMoneyMade = skillAsWriting.mMoneyMade;
            mSpeedWriter = skillAsWriting.mSpeedWriter;
            mNovelistGenre = skillAsWriting.mNovelistGenre;
            WrittenBookDataList = skillAsWriting.WrittenBookDataList;
            WrittenBookGenreCount = skillAsWriting.WrittenBookGenreCount;
            NumFlops = skillAsWriting.NumFlops;
            NumHits = skillAsWriting.NumHits;
            NumBestSellers = skillAsWriting.NumBestSellers;
            WeeklyRoyaltyTotal = skillAsWriting.WeeklyRoyaltyTotal;
            ScrappedWritings = skillAsWriting.ScrappedWritings;
            mbCanWritePoliticalMemoir = skillAsWriting.mbCanWritePoliticalMemoir;
            mbCanWriteLifeStory = skillAsWriting.mbCanWriteLifeStory;
            mSpeedWriterIsNew = skillAsWriting.mSpeedWriterIsNew;
            mProlificWriterIsNew = skillAsWriting.mProlificWriterIsNew;
            mNovelistIsNew = skillAsWriting.mNovelistIsNew;
            mOpportunityRoyaltyIncreasePercentage = skillAsWriting.mOpportunityRoyaltyIncreasePercentage;
            HasOpportunityRewardQualityIncrease = skillAsWriting.HasOpportunityRewardQualityIncrease;
            LastCompletedWriting = skillAsWriting.LastCompletedWriting;
            CurrentWriting = skillAsWriting.CurrentWriting;
            HighestRoyaltyWriting = skillAsWriting.HighestRoyaltyWriting;

            if (mRoyaltyAlarm != null)
            {
                // Cancels this skill's old alarm first, so only one Sunday alarm pays for this
                // skill after the merge.
                mRoyaltyAlarm.RemoveRoyaltyAlarm();
            }

            if (skillAsWriting.mRoyaltyAlarm != null)
            {
                // The new alarm registers for this skill and reuses the other skill's RoyaltyList
                // object, so the pending books and their payout counts carry over.
                mRoyaltyAlarm = new RoyaltyAlarm(this);
                mRoyaltyAlarm.RoyaltyList = skillAsWriting.mRoyaltyAlarm.RoyaltyList;
            }
        }

        #endregion

        #endregion

        #region Tracked Stats and Lifetime Opportunity classes

        /// <summary>
        /// Journal stat classes. Each keeps the skill and builds its text when Description is read,
        /// so the values shown are always current.
        /// </summary>
        private class NumberOfReadBooks : ITrackedStat
        {
            Writing mSkill;

            public NumberOfReadBooks(Writing skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                // Read books are counted by ReadBookData from the owner's instantiated sim.
                get { return Writing.LocalizeString("NumberOfReadBooks", ReadBookData.NumBooksFinished(mSkill.SkillOwner.CreatedSim)); }
            }
        }

        private class NumberOfWritings : ITrackedStat
        {
            Writing mSkill;

            public NumberOfWritings(Writing skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get { return Writing.LocalizeString("NumberOfWritings", Writing.NumCompleteWritings(mSkill.SkillOwner.CreatedSim)); }
            }
        }

        private class NumberOfScrappedWritings : ITrackedStat
        {
            Writing mSkill;

            public NumberOfScrappedWritings(Writing skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get { return Writing.LocalizeString("NumberOfScrappedWritings", mSkill.ScrappedWritings); }
            }
        }

        private class NumberOfPagesWrote : ITrackedStat
        {
            Writing mSkill;

            public NumberOfPagesWrote(Writing skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get { return Writing.LocalizeString("NumberOfPagesWrote", mSkill.GetNumPagesWrote()); }
            }
        }

        private class NumberOfFlops : ITrackedStat
        {
            Writing mSkill;

            public NumberOfFlops(Writing skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get { return Writing.LocalizeString("NumberOfFlops", mSkill.NumFlops); }
            }
        }

        private class NumberOfHits : ITrackedStat
        {
            Writing mSkill;

            public NumberOfHits(Writing skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get { return Writing.LocalizeString("NumberOfHits", mSkill.NumHits); }
            }
        }

        private class NumberOfBestSellers : ITrackedStat
        {
            Writing mSkill;

            public NumberOfBestSellers(Writing skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get { return Writing.LocalizeString("NumberOfBestSellers", mSkill.NumBestSellers); }
            }
        }

        private class MostExperiencedGenre : ITrackedStat
        {
            Writing mSkill;

            public MostExperiencedGenre(Writing skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                // Shows the genre text of MostWroteGenre, which is None before anything has been
                // written.
                get { return Writing.LocalizeString("MostExperiencedGenre", BookData.GetGenreLocalizedString(mSkill.MostWroteGenre())); }
            }
        }

        private class MoneyMade : ITrackedStat
        {
            Writing mSkill;

            public MoneyMade(Writing skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get { return Writing.LocalizeString("MoneyMade", mSkill.mMoneyMade); }
            }
        }

        private class WeeklyRoyalties : ITrackedStat
        {
            Writing mSkill;

            public WeeklyRoyalties(Writing skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get { return Writing.LocalizeString("WeeklyRoyalties", mSkill.WeeklyRoyaltyTotal); }
            }
        }

        private class CurrentWritingCompletion : ITrackedStat
        {
            Writing mSkill;

            public CurrentWritingCompletion(Writing skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get { return Writing.LocalizeString("CurrentWritingCompletion", mSkill.GetCurrentWritingProgress()); }
            }
        }

        private class MostProfitableWriting : ITrackedStat
        {
            Writing mSkill;

            public MostProfitableWriting(Writing skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get { return Writing.LocalizeString("MostProfitableWriting", mSkill.MostProfitableWritingsString()); }
            }
        }

        /// <summary>
        /// Lifetime opportunity completed once mSpeedWriter is set. Its IsNew flag reads and writes
        /// the skill's saved field.
        /// </summary>
        private class SpeedWriter : ILifetimeOpportunity
        {
            Writing mSkill;

            public SpeedWriter(Writing skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get { return Writing.LocalizeString("SpeedWriterTitle"); }
            }

            public string RewardDescription
            {
                get { return Writing.LocalizeString("SpeedWriterDescription", Writing.kMoneyMadeForSpeedWriter); }
            }

            public string AchievedDescription
            {
                get { return Writing.LocalizeString("SpeedWriterAchieved", mSkill.mSkillOwner); }
            }

            public bool Completed
            {
                get { return mSkill.mSpeedWriter; }
            }

            public bool IsNew
            {
                get { return mSkill.mSpeedWriterIsNew; }
                set { mSkill.mSpeedWriterIsNew = value; }
            }
        }

        /// <summary>
        /// Completed is decided each time through IsProlificAuthor, from the current number of
        /// completed writings.
        /// </summary>
        private class ProlificWriter : ILifetimeOpportunity
        {
            Writing mSkill;

            public ProlificWriter(Writing skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get { return Writing.LocalizeString("ProlificWriterTitle"); }
            }

            public string RewardDescription
            {
                get { return Writing.LocalizeString("ProlificWriterDescription", Writing.kNumWritingsForProlificAuthor); }
            }

            public string AchievedDescription
            {
                get { return Writing.LocalizeString("ProlificWriterAchieved", mSkill.mSkillOwner); }
            }

            public bool Completed
            {
                get { return mSkill.IsProlificAuthor(); }
            }

            public bool IsNew
            {
                get { return mSkill.mProlificWriterIsNew; }
                set { mSkill.mProlificWriterIsNew = value; }
            }
        }

        /// <summary>
        /// The title and description follow mNovelistGenre. Before a genre is stored, the None
        /// texts are shown and the description names the threshold.
        /// </summary>
        private class Novelist : ILifetimeOpportunity
        {
            Writing mSkill;

            private string GetTitleString()
            {
                // Screenplay genres and other unlisted values give the fixed "**Unknown Genre**"
                // text instead of a localized one.
                switch (mSkill.mNovelistGenre)
                {
                    case BookData.BookGenres.None:
                        return Writing.LocalizeString("NovelistTitleNone");

                    case BookData.BookGenres.Article:
                        return Writing.LocalizeString("NovelistTitleArticle");

                    case BookData.BookGenres.Autobiography:
                        return Writing.LocalizeString("NovelistTitleAutobiography");

                    case BookData.BookGenres.Biography:
                        return Writing.LocalizeString("NovelistTitleBiography");

                    case BookData.BookGenres.Childrens:
                        return Writing.LocalizeString("NovelistTitleChildrens");

                    case BookData.BookGenres.Drama:
                        return Writing.LocalizeString("NovelistTitleDrama");

                    case BookData.BookGenres.Fantasy:
                        return Writing.LocalizeString("NovelistTitleFantasy");

                    case BookData.BookGenres.Fiction:
                        return Writing.LocalizeString("NovelistTitleFiction");

                    case BookData.BookGenres.Historical:
                        return Writing.LocalizeString("NovelistTitleHistorical");

                    case BookData.BookGenres.Humor:
                        return Writing.LocalizeString("NovelistTitleHumor");

                    case BookData.BookGenres.Masterpiece:
                        return Writing.LocalizeString("NovelistTitleMasterpiece");

                    case BookData.BookGenres.Mystery:
                        return Writing.LocalizeString("NovelistTitleMystery");

                    case BookData.BookGenres.NonFiction:
                        return Writing.LocalizeString("NovelistTitleNonFiction");

                    case BookData.BookGenres.Romance:
                        return Writing.LocalizeString("NovelistTitleRomance");

                    case BookData.BookGenres.Satire:
                        return Writing.LocalizeString("NovelistTitleSatire");

                    case BookData.BookGenres.SciFi:
                        return Writing.LocalizeString("NovelistTitleSciFi");

                    case BookData.BookGenres.Trashy:
                        return Writing.LocalizeString("NovelistTitleTrashy");

                    case BookData.BookGenres.Vaudeville:
                        return Writing.LocalizeString("NovelistTitleVaudeville");

                    case BookData.BookGenres.Poetry:
                        return Writing.LocalizeString("NovelistTitlePoetry");

                    case BookData.BookGenres.Horror:
                        return Writing.LocalizeString("NovelistTitleHorror");

                    case BookData.BookGenres.Sports:
                        return Writing.LocalizeString("NovelistTitleSports");

                    case BookData.BookGenres.Comic:
                        return Writing.LocalizeString("NovelistTitleComics");

                    default:
                        return "**Unknown Genre**";
                }
            }

            private string GetDescriptionString()
            {
                switch (mSkill.mNovelistGenre)
                {
                    case BookData.BookGenres.None:
                        // Only the None description takes a parameter,
                        // kNumWritingsofGenreForNovelist. The genre-specific descriptions take
                        // none.
                        return Writing.LocalizeString("NovelistDescriptionNone", Writing.kNumWritingsofGenreForNovelist);

                    case BookData.BookGenres.Article:
                        return Writing.LocalizeString("NovelistDescriptionArticle");

                    case BookData.BookGenres.Autobiography:
                        return Writing.LocalizeString("NovelistDescriptionAutobiography");

                    case BookData.BookGenres.Biography:
                        return Writing.LocalizeString("NovelistDescriptionBiography");

                    case BookData.BookGenres.Childrens:
                        return Writing.LocalizeString("NovelistDescriptionChildrens");

                    case BookData.BookGenres.Drama:
                        return Writing.LocalizeString("NovelistDescriptionDrama");

                    case BookData.BookGenres.Fantasy:
                        return Writing.LocalizeString("NovelistDescriptionFantasy");

                    case BookData.BookGenres.Fiction:
                        return Writing.LocalizeString("NovelistDescriptionFiction");

                    case BookData.BookGenres.Historical:
                        return Writing.LocalizeString("NovelistDescriptionHistorical");

                    case BookData.BookGenres.Humor:
                        return Writing.LocalizeString("NovelistDescriptionHumor");

                    case BookData.BookGenres.Masterpiece:
                        return Writing.LocalizeString("NovelistDescriptionMasterpiece");

                    case BookData.BookGenres.Mystery:
                        return Writing.LocalizeString("NovelistDescriptionMystery");

                    case BookData.BookGenres.NonFiction:
                        return Writing.LocalizeString("NovelistDescriptionNonFiction");

                    case BookData.BookGenres.Romance:
                        return Writing.LocalizeString("NovelistDescriptionRomance");

                    case BookData.BookGenres.Satire:
                        return Writing.LocalizeString("NovelistDescriptionSatire");

                    case BookData.BookGenres.SciFi:
                        return Writing.LocalizeString("NovelistDescriptionSciFi");

                    case BookData.BookGenres.Trashy:
                        return Writing.LocalizeString("NovelistDescriptionTrashy");

                    case BookData.BookGenres.Vaudeville:
                        return Writing.LocalizeString("NovelistDescriptionVaudeville");

                    case BookData.BookGenres.Poetry:
                        return Writing.LocalizeString("NovelistDescriptionPoetry");

                    case BookData.BookGenres.Horror:
                        return Writing.LocalizeString("NovelistDescriptionHorror");

                    case BookData.BookGenres.Sports:
                        return Writing.LocalizeString("NovelistDescriptionSports");

                    case BookData.BookGenres.Comic:
                        return Writing.LocalizeString("NovelistDescriptionComics");

                    default:
                        return "**Unknown Genre**";
                }
            }

            public Novelist(Writing skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get { return GetTitleString(); }
            }

            public string RewardDescription
            {
                get { return GetDescriptionString(); }
            }

            public string AchievedDescription
            {
                get { return Writing.LocalizeString("NovelistAchieved", mSkill.mSkillOwner); }
            }

            public bool Completed
            {
                // Completed as soon as CheckForNovelist has stored any genre.
                get { return (mSkill.mNovelistGenre != BookData.BookGenres.None); }
            }

            public bool IsNew
            {
                get { return mSkill.mNovelistIsNew; }
                set { mSkill.mNovelistIsNew = value; }
            }
        }

        #endregion

        #region Enums

        /// <summary>
        /// Quality of a finished writing, assigned by SetWritingQuality. ShowCompletedWritingDialog
        /// builds localization keys from these names, so renaming a value changes the keys it looks
        /// up.
        /// </summary>
        public enum WrittenBookQuality : uint
        {
            None = 0,
            Flop,
            Normal,
            Hit,
            BestSeller
        }

        #endregion
    }
}
