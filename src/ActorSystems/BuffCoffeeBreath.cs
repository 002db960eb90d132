/*
 * Defines a buff that shows a breath visual effect on a Sim's head for as long as the buff lasts.
 * ShouldAdd keeps it off children and younger Sims. OnAddition asks the instance to create and
 * start the effect, and OnRemoval asks it to stop and release it. The instance owns the effect
 * handle in mCoffeeBreathVFX, which is null whenever no effect is held, so EndVFX must follow
 * BeginVFX to release what was made.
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
    #region BuffCoffeeBreath

    /// <summary>
    /// The BuffCoffeeBreath class
    /// </summary>
    public class BuffCoffeeBreath : Buff
    {
        public BuffCoffeeBreath(BuffData info)
            : base(info)
        {
        }

        /// <summary>
        /// Returns the instance type that owns the effect handle; the hooks below rely on getting
        /// that type back.
        /// </summary>
        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceCoffeeBreath(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            // Children and younger Sims are refused before the base rules are consulted.
            if (bm.Actor.SimDescription.ChildOrBelow)
            {
                return false;
            }
            return base.ShouldAdd(bm, axisEffected, moodValue);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // The cast guards against an instance of another type; in that case no effect is
            // started, but the base addition still runs.
            BuffInstanceCoffeeBreath coffeeBreathBi = bi as BuffInstanceCoffeeBreath;
            if (coffeeBreathBi != null)
            {
                coffeeBreathBi.BeginVFX(bm.Actor);
            }
            base.OnAddition(bm, bi, travelReaddition);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            BuffInstanceCoffeeBreath coffeeBreathBi = bi as BuffInstanceCoffeeBreath;
            if (coffeeBreathBi != null)
            {
                // Stops and releases the effect before the base removal runs.
                coffeeBreathBi.EndVFX();
            }
            base.OnRemoval(bm, bi);
        }

        /// <summary>
        /// Empty override: a timeout adds nothing and does not call the base handler.
        /// </summary>
        public override void OnTimeout(BuffManager bm, BuffInstance bi, OnTimeoutReasons reason)
        {
        }

        /// <summary>
        /// The BuffInstanceCoffeeBreath type
        /// </summary>
        public class BuffInstanceCoffeeBreath : BuffInstance
        {
            /// <summary>
            /// Handle to the running effect; BeginVFX sets it and EndVFX clears it back to null.
            /// </summary>
            public VisualEffect mCoffeeBreathVFX;
            public BuffInstanceCoffeeBreath()
            {
            }

            public BuffInstanceCoffeeBreath(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                // The copy starts with no effect handle, because only the four base values are
                // passed on.
                return new BuffInstanceCoffeeBreath(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            public override void Dispose(BuffManager bm)
            {
                base.Dispose(bm);
            }

            public void BeginVFX(Sim actor)
            {
                // The effect is created from a fixed resource name, then parented to the Sim's
                // head joint before Start is called.
                mCoffeeBreathVFX = VisualEffect.Create("ep9BuffCoffeeBreath_main");
                mCoffeeBreathVFX.ParentTo(actor, Sim.FXJoints.Head);
                mCoffeeBreathVFX.Start();
            }

            public void EndVFX()
            {
                // The null check makes EndVFX do nothing when no effect is held or when it is
                // called twice; clearing the field after Dispose stops a released effect from
                // being stopped again.
                if (mCoffeeBreathVFX != null)
                {
                    mCoffeeBreathVFX.Stop();
                    mCoffeeBreathVFX.Dispose();
                    mCoffeeBreathVFX = null;
                }
            }
        }
    }

    #endregion BuffCoffeeBreath
}
