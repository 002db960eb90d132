/*
 * Defines a caffeine buzz buff for teens and older that clears sleep-deficit and other buzz buffs
 * and, while active, raises skill gain for eight game skills. OnAddition first removes the
 * conflicting buffs, then adds the tunable multiplier to the Dominoes, ArcadeMachine, VideoGame,
 * Foosball, Darts, Shuffleboard, Bowling and PingPong gain modifiers. OnRemoval subtracts the same
 * value from the same eight skills, and OnTimeout adds BuzzCrashed with the caffeine withdrawal
 * origin. The add and subtract lists must stay identical, or a skill keeps a changed modifier
 * after the buff ends.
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
    #region BuffOrganicMidnightMudBuzz

    /// <summary>
    /// The BuffOrganicMidnightMudBuzz class
    /// </summary>
    public class BuffOrganicMidnightMudBuzz : Buff
    {
        /// <summary>
        /// One static value shared by all Sims; at the default of 1.15, each of the eight skills
        /// has 1.15 added on addition and 1.15 subtracted on removal.
        /// </summary>
        [Tunable]
        [TunableComment("Skill gain multiplier for midnight mud buzz.")]
        private static float kMidnightMudSkillGainMultiplier = 1.15f;

        /// <summary>
        /// Both hooks read this one property, so the amounts added and subtracted come from the
        /// same tunable.
        /// </summary>
        public static float MidnightMudSkillGainMultiplier
        {
            get
            {
                return kMidnightMudSkillGainMultiplier;
            }
        }

        public BuffOrganicMidnightMudBuzz(BuffData info)
            : base(info)
        {
        }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            // Child or younger Sims are refused before the base rules are consulted.
            if (bm.Actor.SimDescription.ChildOrBelow)
            {
                return false;
            }
            return base.ShouldAdd(bm, axisEffected, moodValue);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // The conflicting buffs are removed before the skill boost is applied; the list leaves
            // out this buff's own name.
            bm.RemoveElement(BuffNames.Sleepy);
            bm.RemoveElement(BuffNames.Tired);
            bm.RemoveElement(BuffNames.Exhausted);
            bm.RemoveElement(BuffNames.BuzzCrashed);
            bm.RemoveElement(BuffNames.Buzzed);
            bm.RemoveElement(BuffNames.OrganicKonaLiftBuzz);
            bm.RemoveElement(BuffNames.OrganicOldJoeBuzz);
            bm.RemoveElement(BuffNames.OrganicCatCreationBuzz);
            bm.RemoveElement(BuffNames.OrganicSlappucinoBuzz);
            // All eight skills get the same amount; OnRemoval lists them in the same order.
            bm.Actor.SkillManager.AddToSkillGainModifier(Sims3.Gameplay.Skills.SkillNames.Dominoes, MidnightMudSkillGainMultiplier);
            bm.Actor.SkillManager.AddToSkillGainModifier(Sims3.Gameplay.Skills.SkillNames.ArcadeMachine, MidnightMudSkillGainMultiplier);
            bm.Actor.SkillManager.AddToSkillGainModifier(Sims3.Gameplay.Skills.SkillNames.VideoGame, MidnightMudSkillGainMultiplier);
            bm.Actor.SkillManager.AddToSkillGainModifier(Sims3.Gameplay.Skills.SkillNames.Foosball, MidnightMudSkillGainMultiplier);
            bm.Actor.SkillManager.AddToSkillGainModifier(Sims3.Gameplay.Skills.SkillNames.Darts, MidnightMudSkillGainMultiplier);
            bm.Actor.SkillManager.AddToSkillGainModifier(Sims3.Gameplay.Skills.SkillNames.Shuffleboard, MidnightMudSkillGainMultiplier);
            bm.Actor.SkillManager.AddToSkillGainModifier(Sims3.Gameplay.Skills.SkillNames.Bowling, MidnightMudSkillGainMultiplier);
            bm.Actor.SkillManager.AddToSkillGainModifier(Sims3.Gameplay.Skills.SkillNames.PingPong, MidnightMudSkillGainMultiplier);
            base.OnAddition(bm, bi, travelReaddition);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            // Must list exactly the eight skills used in OnAddition.
            bm.Actor.SkillManager.SubtractFromSkillGainModifier(Sims3.Gameplay.Skills.SkillNames.Dominoes, MidnightMudSkillGainMultiplier);
            bm.Actor.SkillManager.SubtractFromSkillGainModifier(Sims3.Gameplay.Skills.SkillNames.ArcadeMachine, MidnightMudSkillGainMultiplier);
            bm.Actor.SkillManager.SubtractFromSkillGainModifier(Sims3.Gameplay.Skills.SkillNames.VideoGame, MidnightMudSkillGainMultiplier);
            bm.Actor.SkillManager.SubtractFromSkillGainModifier(Sims3.Gameplay.Skills.SkillNames.Foosball, MidnightMudSkillGainMultiplier);
            bm.Actor.SkillManager.SubtractFromSkillGainModifier(Sims3.Gameplay.Skills.SkillNames.Darts, MidnightMudSkillGainMultiplier);
            bm.Actor.SkillManager.SubtractFromSkillGainModifier(Sims3.Gameplay.Skills.SkillNames.Shuffleboard, MidnightMudSkillGainMultiplier);
            bm.Actor.SkillManager.SubtractFromSkillGainModifier(Sims3.Gameplay.Skills.SkillNames.Bowling, MidnightMudSkillGainMultiplier);
            bm.Actor.SkillManager.SubtractFromSkillGainModifier(Sims3.Gameplay.Skills.SkillNames.PingPong, MidnightMudSkillGainMultiplier);
            base.OnRemoval(bm, bi);
        }

        public override void OnTimeout(BuffManager bm, BuffInstance bi, OnTimeoutReasons reason)
        {
            // Whatever the reason, a timeout leads into the crash buff; the base OnTimeout is not
            // called.
            bm.AddElement(BuffNames.BuzzCrashed, Origin.FromCaffeineWithdrawal);
        }
    }

    #endregion BuffOrganicMidnightMudBuzz
}
