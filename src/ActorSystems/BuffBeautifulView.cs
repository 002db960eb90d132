/*
 * Picks the text and mood value of a beautiful-view buff from the lot the Sim stands on when the
 * buff is added. OnAddition tests for a park first, then switches on the lot's meta-autonomy venue
 * type. It writes the chosen name key, description key and effect value into the buff instance
 * before passing it to the base addition. Each venue has its own pair of string keys and its own
 * tunable mood value, all 15 by default.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffBeautifulView : Buff
    {
        #region Constants
        /// <summary>
        /// Localization keys, one name and description pair per venue; OnAddition writes exactly
        /// one pair onto the instance.
        /// </summary>
        public const string kBeautifulParkName = "Gameplay/Excel/buffs/BuffList:BeautifulPark";

        public const string kBeautifulParkDescription = "Gameplay/Excel/buffs/BuffList:BeautifulParkDescription";

        public const string kBeautifulPoolName = "Gameplay/Excel/buffs/BuffList:BeautifulPool";

        public const string kBeautifulPoolDescription = "Gameplay/Excel/buffs/BuffList:BeautifulPoolDescription";

        public const string kBeautifulGardenName = "Gameplay/Excel/buffs/BuffList:BeautifulGarden";

        public const string kBeautifulGardenDescription = "Gameplay/Excel/buffs/BuffList:BeautifulGardenDescription";

        public const string kBeautifulRestaurantName = "Gameplay/Excel/buffs/BuffList:BeautifulRestaurant";

        public const string kBeautifulRestaurantDescription = "Gameplay/Excel/buffs/BuffList:BeautifulRestaurantDescription";

        public const string kBeautifulViewName = "Gameplay/Excel/buffs/BuffList:BeautifulView";

        public const string kBeautifulViewDescription = "Gameplay/Excel/buffs/BuffList:BeautifulViewDescription";
        #endregion

        #region Tunable Members
        /// <summary>
        /// These mood values are read only in OnAddition. Changing one affects the buff only on its
        /// matching venue, and kBeautifulViewkMoodValue covers every other lot.
        /// </summary>
        [Tunable, TunableComment("Range:  Mood value.  Description:  Mood value of buff for Beautiful Park.")]
        private static int kBeautifulParkMoodValue = 15;

        [Tunable, TunableComment("Range:  Mood value.  Description:  Mood value of buff for Beautiful Pool.")]
        private static int kBeautifulPoolMoodValue = 15;

        [Tunable, TunableComment("Range:  Mood value.  Description:  Mood value of buff for Beautiful Garden.")]
        private static int kBeautifulGardenMoodValue = 15;

        [Tunable, TunableComment("Range:  Mood value.  Description:  Mood value of buff for Beautiful Restaurant.")]
        private static int kBeautifulRestaurantMoodValue = 15;

        [Tunable, TunableComment("Range:  Mood value.  Description:  Mood value of buff for Beautiful View.")]
        private static int kBeautifulViewkMoodValue = 15;
        #endregion

        #region Construction
        public BuffBeautifulView(Buff.BuffData info)
            : base(info)
        {
        }
        #endregion

        /// <summary>
        /// The instance fields are set before the base call, so the base addition runs with the
        /// venue's name, description and mood already in place. A travel re-addition takes the same
        /// path and recomputes them from the current lot.
        /// </summary>
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // The park test comes before the switch, so a park lot always gets the park text, even
            // if its meta-autonomy venue type would match a case below.
            if (bm.Actor.LotCurrent.IsParkVenueType == true)
            {
                bi.mBuffName = kBeautifulParkName;
                bi.mDescription = kBeautifulParkDescription;

                // This happens only on parks: a Sim with LovesTheOutdoors also plays a Pining
                // reaction, and the mood value stays the same as for other Sims.
                if (bm.Actor.HasTrait(TraitNames.LovesTheOutdoors) == true)
                {
                    // Pining reaction, speed:  NowOrLater
                    bm.Actor.PlayReaction(ReactionTypes.Pining, ReactionSpeed.NowOrLater);
                }

                bi.mEffectValue = kBeautifulParkMoodValue;
            }
            else
            {
                // Check venue type
                switch (bm.Actor.LotCurrent.GetMetaAutonomyVenueType())
                {
                    case MetaAutonomyVenueType.Pool:
                        bi.mBuffName = kBeautifulPoolName;
                        bi.mDescription = kBeautifulPoolDescription;

                        bi.mEffectValue = kBeautifulPoolMoodValue;
                        break;

                    case MetaAutonomyVenueType.Garden:
                        bi.mBuffName = kBeautifulGardenName;
                        bi.mDescription = kBeautifulGardenDescription;

                        bi.mEffectValue = kBeautifulGardenMoodValue;
                        break;

                    case MetaAutonomyVenueType.Restaurant:
                        bi.mBuffName = kBeautifulRestaurantName;
                        bi.mDescription = kBeautifulRestaurantDescription;

                        bi.mEffectValue = kBeautifulRestaurantMoodValue;
                        break;

                    // Any other venue type falls here. For example, a lot that is neither park,
                    // pool, garden nor restaurant shows the generic view text with
                    // kBeautifulViewkMoodValue (15 by default).
                    default:
                        bi.mBuffName = kBeautifulViewName;
                        bi.mDescription = kBeautifulViewDescription;

                        bi.mEffectValue = kBeautifulViewkMoodValue;
                        break;
                }
            }

            // Finish addition
            base.OnAddition(bm, bi, travelReaddition);
        }
    }
}
