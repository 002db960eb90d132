/*
 * Defines a caffeine buzz buff for teens and older that, like the other organic buzzes, removes
 * Sleepy, Tired, Exhausted, BuzzCrashed, Buzzed and the other four organic buzz buffs when added.
 * Unlike the Cat Creation, Midnight Mud and Old Joe buzzes, its OnTimeout is empty, so this buzz
 * ends without adding BuzzCrashed.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Objects.Seating;
using Sims3.Gameplay.Seasons;

namespace Sims3.Gameplay.ActorSystems
{
    #region BuffOrganicSlappucinoBuzz

    /// <summary>
    /// The BuffOrganicSlappucinoBuzz class
    /// </summary>
    public class BuffOrganicSlappucinoBuzz : Buff
    {
        public BuffOrganicSlappucinoBuzz(BuffData info)
            : base(info)
        {
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // The list is cleared before the base addition runs; this buff's own name is left out.
            bm.RemoveElement(BuffNames.Sleepy);
            bm.RemoveElement(BuffNames.Tired);
            bm.RemoveElement(BuffNames.Exhausted);
            bm.RemoveElement(BuffNames.BuzzCrashed);
            bm.RemoveElement(BuffNames.Buzzed);
            bm.RemoveElement(BuffNames.OrganicKonaLiftBuzz);
            bm.RemoveElement(BuffNames.OrganicOldJoeBuzz);
            bm.RemoveElement(BuffNames.OrganicCatCreationBuzz);
            bm.RemoveElement(BuffNames.OrganicMidnightMudBuzz);
            base.OnAddition(bm, bi, travelReaddition);
        }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            // Children and younger Sims are refused, then the base rules decide.
            if (bm.Actor.SimDescription.ChildOrBelow)
            {
                return false;
            }
            return base.ShouldAdd(bm, axisEffected, moodValue);
        }

        /// <summary>
        /// Empty override: no crash buff follows, and the base OnTimeout is not called.
        /// </summary>
        public override void OnTimeout(BuffManager bm, BuffInstance bi, OnTimeoutReasons reason)
        {
        }
    }

    #endregion BuffOrganicSlappucinoBuzz
}
