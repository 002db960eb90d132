/*
 * Defines a buff with no effect logic of its own: it supplies its own instance type and leaves
 * addition empty. Its presence still matters, because BuffGottaBlogAbout.ShouldAdd refuses to add
 * that buff while the Sim has BloggedOut.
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
    #region BuffBloggedOut

    /// <summary>
    /// The BuffBloggedOut class
    /// </summary>
    public class BuffBloggedOut : Buff
    {
        public BuffBloggedOut(BuffData info)
            : base(info)
        {
        }

        /// <summary>
        /// Builds a BuffInstanceBloggedOut from this buff's guid, effect value and timeout in Sim
        /// minutes, so each Sim that gets the buff holds its own instance.
        /// </summary>
        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceBloggedOut(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        /// <summary>
        /// Empty override: adding this buff changes no skills, visuals or other buffs, and the base
        /// OnAddition is not called.
        /// </summary>
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
        }

        /// <summary>
        /// The BuffInstanceBloggedOut type
        /// </summary>
        public class BuffInstanceBloggedOut : BuffInstance
        {
            /// <summary>
            /// Parameterless constructor leaves the base fields at their defaults; the
            /// four-argument constructor fills them.
            /// </summary>
            public BuffInstanceBloggedOut()
            {
            }

            public BuffInstanceBloggedOut(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            /// <summary>
            /// Copies only the four base values, so the copy has the same buff, guid, effect value
            /// and remaining timeout count.
            /// </summary>
            public override BuffInstance Clone()
            {
                return new BuffInstanceBloggedOut(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }
        }
    }

    #endregion BuffBloggedOut
}
