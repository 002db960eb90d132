/*
 * Defines a buff whose displayed name carries the topic a Sim wants to blog about. ShouldAdd
 * refuses the buff while the Sim has BloggedOut. OnAddition copies the current blog topic from the
 * Sim's social networking skill into the instance, but only when that skill exists and HasABlogApp
 * returns true. BuffNameParameter3 then localizes the stored topic from the smart phone app string
 * table.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CelebritySystem;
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
    #region BuffGottaBlogAbout

    /// <summary>
    /// The BuffGottaBlogAbout class
    /// </summary>
    public class BuffGottaBlogAbout : Buff
    {
        private const string sLocalizationKey = "Gameplay/Miscellaneous/SmartPhoneApps";
        // Methods
        protected static string LocalizeString(string name, params object[] parameters)
        {
            // Prefixes the name with the table path and a colon, so a name of "Topic" looks up
            // "Gameplay/Miscellaneous/SmartPhoneApps:Topic"; the parameters are passed straight
            // through to the localizer.
            return Sims3.Gameplay.Utilities.Localization.LocalizeString(("Gameplay/Miscellaneous/SmartPhoneApps:" + name), parameters);
        }

        public BuffGottaBlogAbout(BuffData info)
            : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceGottaBlogAbout(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        /// <summary>
        /// Fills in the topic only; the base OnAddition is not called.
        /// </summary>
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // Either the cast or the skill lookup can yield null, and either one skips the copy;
            // the topic also stays unset when the Sim has no blog app.
            BuffInstanceGottaBlogAbout bigbay = bi as BuffInstanceGottaBlogAbout;
            SocialNetworkingSkill skill = bm.Actor.SkillManager.GetElement(Sims3.Gameplay.Skills.SkillNames.SocialNetworking) as SocialNetworkingSkill;
            if ((bigbay != null) && (skill != null))
            {
                if (skill.HasABlogApp())
                {
                    bigbay.mCurrentTopic = skill.CurrentBlogAboutTopic;
                }
            }
        }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            // A Sim that has BloggedOut cannot get this buff; this check runs before the base
            // rules.
            if (bm.Actor.BuffManager.HasElement(BuffNames.BloggedOut))
            {
                return false;
            }
            return base.ShouldAdd(bm, axisEffected, moodValue);
        }

        /// <summary>
        /// The BuffInstanceGottaBlogAbout type
        /// </summary>
        public class BuffInstanceGottaBlogAbout : BuffInstance
        {
            /// <summary>
            /// Topic name copied from the skill at addition; it keeps its initial value if no blog
            /// app was found.
            /// </summary>
            public string mCurrentTopic = string.Empty;

            public BuffInstanceGottaBlogAbout()
            {
            }

            public BuffInstanceGottaBlogAbout(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            /// <summary>
            /// Third name parameter of the buff; the topic is localized again on every read.
            /// </summary>
            public override string BuffNameParameter3
            {
                get
                {
                    return LocalizeString(mCurrentTopic);
                }
            }

            public override BuffInstance Clone()
            {
                // Only the four base values are copied, so the copy's topic starts at its initial
                // value.
                return new BuffInstanceGottaBlogAbout(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }
        }
    }

    #endregion BuffGottaBlogAbout
}
