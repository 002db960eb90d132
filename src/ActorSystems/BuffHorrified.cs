/*
 * Defines the horrified buff, whose instances can be relabelled with mauled-by-bear or potion
 * text, and controls when the buff is allowed and what plays when it ends. SetBuffType writes the
 * text fields, BuffName and Description return them directly, and Clone copies them so a
 * relabelled instance stays relabelled. ShouldAdd blocks the buff for a Sim with
 * SomeoneToWatchOverMe when another Sim on the same lot holds PromiseToProtect. OnRemoval plays a
 * wear-off effect for buffs that came from a chemistry potion.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffHorrified : Buff
    {
        #region Buff Instances
        public class BuffInstanceHorrified : BuffInstance
        {
            /// <summary>
            /// Horrified has no case in SetBuffType, so choosing it keeps the current text.
            /// </summary>
            public enum HorrifiedBuffType
            {
                Horrified,
                Mauled,
                Potion
            }

            public const string kMauledByBearName = "Gameplay/Excel/buffs/BuffList:MauledByBear";

            public const string kMauledByBearDescription = "Gameplay/Excel/buffs/BuffList:MauledByBearDescription";

            public const string kHorrifiedPotionName = "Gameplay/Excel/buffs/BuffList:HorrifiedPotion";

            public const string kHorrifiedPotionDescription = "Gameplay/Excel/buffs/BuffList:HorrifiedPotionDescription";

            public BuffInstanceHorrified()
            {
            }

            public BuffInstanceHorrified(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            /// <summary>
            /// The clone copies mBuffName and mDescription, so text set by SetBuffType is
            /// kept on the copy.
            /// </summary>
            public override BuffInstance Clone()
            {
                BuffInstanceHorrified clone = new BuffInstanceHorrified(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
                clone.mBuffName = mBuffName;
                clone.mDescription = mDescription;
                return clone;
            }

            /// <summary>
            /// Returns the stored key as is, so callers receive whatever SetBuffType or
            /// construction left in mBuffName.
            /// </summary>
            public override string BuffName
            {
                get
                {
                    return mBuffName;
                }
            }

            public override string Description
            {
                get
                {
                    return mDescription;
                }
            }

            /// <summary>
            /// Mauled and Potion each replace both the name and the description key. Call this
            /// after the instance is created; Clone copies the result.
            /// </summary>
            public void SetBuffType(HorrifiedBuffType buffType)
            {
                switch (buffType)
                {
                    case BuffInstanceHorrified.HorrifiedBuffType.Mauled:
                        {
                            mBuffName = kMauledByBearName;
                            mDescription = kMauledByBearDescription;
                            break;
                        }
                    case BuffInstanceHorrified.HorrifiedBuffType.Potion:
                        mBuffName = kHorrifiedPotionName;
                        mDescription = kHorrifiedPotionDescription;
                        break;
                }
            }
        }
        #endregion

        #region Construction
        public BuffHorrified(Buff.BuffData info)
            : base(info)
        {
        }
        #endregion

        #region Update Functions
        /// <summary>
        /// Never calls the base ShouldAdd, so outside the protected case below it returns true for
        /// any mood axis and value.
        /// </summary>
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            // Only check if a parent has this buff
            if (bm.HasElement(BuffNames.SomeoneToWatchOverMe) == 
                true)
            {
                // Now search all Sims on the lot for a promise
                foreach (Sim sim in bm.Actor.LotCurrent.GetSims())
                {
                    // The actor itself is skipped, so only another Sim's PromiseToProtect counts,
                    // and one such Sim on the lot is enough to refuse. Without
                    // SomeoneToWatchOverMe, the lot is not searched at all.
                    if (sim != bm.Actor && sim.BuffManager.HasElement(BuffNames.PromiseToProtect) == true)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            if (bi.BuffOrigin == Origin.FromChemistryPotion)
            {
                Sim sim = bm.Actor;

                // Child Sims get the child-sized effect; every other age, including toddlers and
                // teens, gets the standard one.
                string vfxName = (sim.SimDescription.Age == CASAgeGenderFlags.Child ? "ep4PotionWearOffChild" : "ep4PotionWearOff");

                VisualEffect vfx = VisualEffect.Create(vfxName);

                vfx.ParentTo(sim, Sim.FXJoints.Spine0);

                vfx.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);
            }
        }
        #endregion

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceHorrified(this, this.BuffGuid, this.EffectValue, this.TimeoutSimMinutes);
        }
    }
}
