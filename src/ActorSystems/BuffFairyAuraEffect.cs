/*
 * Fairy aura buffs: CreateBuffInstance picks a creative, mind or soothe instance from the buff's
 * GUID, and the buff's OnAddition and OnRemoval forward to that instance. All three instances
 * share a base that builds a colored indicator effect on a chosen joint of the Sim when added and
 * tears it down in Dispose. The creative and mind instances also add a tunable amount to the skill
 * gain modifier of a fixed list of skills on addition and subtract the same amount on removal. The
 * soothe instance adds no skill modifiers; it shows the indicator and exposes a mood gain that
 * grows with the projecting Sim's fairy magic level. Tunable values are private and read through
 * static properties.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffFairyAuraEffect : Buff
    {
        #region Attriutes

        /// <summary>
        /// Added to, and later subtracted from, the skill gain modifier of each skill in
        /// BuffInstanceCreativeAuraEffect's lists; with the default 1.5, each listed skill's
        /// modifier rises by 1.5 while the buff lasts.
        /// </summary>
        [Tunable, TunableComment("Skill gain multiplier for creative aura skills.")]
        private static float kCreativeAuraSkillGainMultiplier = 1.5f;

        /// <summary>
        /// Same add-then-subtract use as the creative value, for the skills listed in
        /// BuffInstanceMindAuraEffect.
        /// </summary>
        [Tunable, TunableComment("Skill gain multiplier for mind aura skills.")]
        private static float kMindAuraSkillGainMultiplier = 1.5f;

        /// <summary>
        /// Read only through SootheAuraFunGainMultiplier.
        /// </summary>
        [Tunable, TunableComment("Fun regeneration multiplier soothe aura.")]
        private static float kSootheAuraFunGainMultiplier = 1.5f;

        /// <summary>
        /// Mood gain values for MoodGain, one per band of two fairy magic levels: 0-2, 3-4, 5-6,
        /// 7-8 and 9-10. The 0-2 value is also the fallback for a missing Sim, a missing skill
        /// manager, or a level outside -1 to 10.
        /// </summary>
        [Tunable, TunableComment("Mood gain Fairy Skill Level 0-2 for soothe aura.")]
        private static int kSootheAuraMoodGainLvl0_2 = 20;

        [Tunable, TunableComment("Mood gain Fairy Skill Level 3-4 for soothe aura.")]
        private static int kSootheAuraMoodGainLvl3_4 = 25;

        [Tunable, TunableComment("Mood gain Fairy Skill Level 5-6 for soothe aura.")]
        private static int kSootheAuraMoodGainLvl5_6 = 30;

        [Tunable, TunableComment("Mood gain Fairy Skill Level 7-8 for soothe aura.")]
        private static int kSootheAuraMoodGainLvl7_8 = 35;

        [Tunable, TunableComment("Mood gain Fairy Skill Level 9-10 for soothe aura.")]
        private static int kSootheAuraMoodGainLvl9_10 = 40;
        #endregion

        /// <summary>
        /// Static read-only accessors let the nested instance classes and outside code read the
        /// tunables without access to the private fields.
        /// </summary>
        public static float CreativeAuraSkillGainMultiplier
        {
            get
            {
                return kCreativeAuraSkillGainMultiplier;
            }
        }

        public static float MindAuraSkillGainMultiplier
        {
            get
            {
                return kMindAuraSkillGainMultiplier;
            }
        }

        public static float SootheAuraFunGainMultiplier
        {
            get
            {
                return kSootheAuraFunGainMultiplier;
            }
        }

        public BuffFairyAuraEffect(BuffData info)
            : base(info)
        {
        }

        /// <summary>
        /// Only the three aura GUIDs map to an instance type. Any other GUID yields null.
        /// </summary>
        public override BuffInstance CreateBuffInstance()
        {
            switch (base.BuffGuid)
            {
                case BuffNames.FairyAuraEffectCreative:
                    return new BuffInstanceCreativeAuraEffect(this, base.BuffGuid, base.EffectValue, base.TimeoutSimMinutes);
                case BuffNames.FairyAuraEffectMind:
                    return new BuffInstanceMindAuraEffect(this, base.BuffGuid, base.EffectValue, base.TimeoutSimMinutes);
                case BuffNames.FairyAuraEffectSoothe:
                    return new BuffInstanceSootheAuraEffect(this, base.BuffGuid, base.EffectValue, base.TimeoutSimMinutes);
            }
            return null;
        }

        /// <summary>
        /// Forwards to the aura instance so it can apply its own effects and build its indicator.
        /// An instance of any other type is skipped, and no base addition runs here.
        /// </summary>
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            BuffAuraEffectInstanceBase buffAuraEffectInstanceBase = bi as BuffAuraEffectInstanceBase;
            if (buffAuraEffectInstanceBase != null)
            {
                buffAuraEffectInstanceBase.OnAddition(bm);
            }
        }

        /// <summary>
        /// Removal runs in two steps: the instance first undoes its own effects in OnRemoval, then
        /// Dispose stops and releases the indicator. Dispose is called even when bi is not an aura
        /// instance.
        /// </summary>
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            BuffAuraEffectInstanceBase buffAuraEffectInstanceBase = bi as BuffAuraEffectInstanceBase;
            if (buffAuraEffectInstanceBase != null)
            {
                buffAuraEffectInstanceBase.OnRemoval(bm);
            }
            bi.Dispose(bm);
        }

        #region AuraEffectInstances

        /// <summary>
        /// Common base for the three auras. Subclasses supply the effect name, joint and color
        /// scale. OnAddition builds the indicator from them, OnRemoval is the hook for undoing
        /// subclass effects, and Dispose removes the indicator.
        /// </summary>
        public abstract class BuffAuraEffectInstanceBase : BuffInstance
        {
            /// <summary>
            /// Indicator created in OnAddition. It is null before that and again after Dispose.
            /// </summary>
            private VisualEffect mIndicatorFx;

            /// <summary>
            /// Color scale handed to the indicator effect. Each subclass sets exactly one of the
            /// three channels to 1 and the others to 0.
            /// </summary>
            protected abstract Vector3 Color
            {
                get;
            }

            public abstract string EffectIndicatorName
            {
                get;
            }

            public abstract Slot EffectIndicatorBone
            {
                get;
            }

            public BuffAuraEffectInstanceBase()
            {
            }

            public BuffAuraEffectInstanceBase(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            /// <summary>
            /// The effect is created by name, given its color scale, attached to the actor at the
            /// subclass's joint, and only then started. Subclass overrides apply their skill
            /// modifiers before calling this.
            /// </summary>
            public virtual void OnAddition(BuffManager bm)
            {
                mIndicatorFx = VisualEffect.Create(EffectIndicatorName);
                mIndicatorFx.SetEffectColorScale(Color);
                mIndicatorFx.ParentTo(bm.Actor, EffectIndicatorBone);
                mIndicatorFx.Start();
            }

            /// <summary>
            /// Empty here. Subclasses undo their skill modifiers in this hook before the outer
            /// OnRemoval disposes the instance.
            /// </summary>
            public virtual void OnRemoval(BuffManager bm)
            {
            }

            /// <summary>
            /// The null check and reset mean a second call leaves the indicator alone. The base
            /// disposal runs either way.
            /// </summary>
            public override void Dispose(BuffManager bm)
            {
                if (mIndicatorFx != null)
                {
                    mIndicatorFx.Stop();
                    mIndicatorFx.Dispose();
                    mIndicatorFx = null;
                }
                base.Dispose(bm);
            }
        }

        public class BuffInstanceCreativeAuraEffect : BuffAuraEffectInstanceBase
        {
            /// <summary>
            /// The creative indicator attaches at the pelvis joint.
            /// </summary>
            public static Slot IndicatorBone = Sim.FXJoints.Pelvis;

            public const string IndicatorName = "ep7FairyAuroraOrb1_main";

            protected override Vector3 Color
            {
                get
                {
                    // Only the second channel is kept; the mind aura keeps the first and the
                    // soothe aura the third.
                    return new Vector3(0f, 1f, 0f);
                }
            }

            public override Slot EffectIndicatorBone
            {
                get
                {
                    return IndicatorBone;
                }
            }

            public override string EffectIndicatorName
            {
                get
                {
                    return IndicatorName;
                }
            }
            public BuffInstanceCreativeAuraEffect()
            {
            }

            public BuffInstanceCreativeAuraEffect(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            /// <summary>
            /// Copies only the buff, GUID, effect value and timeout count, so the clone has no
            /// indicator until its own OnAddition runs.
            /// </summary>
            public override BuffInstance Clone()
            {
                return new BuffInstanceCreativeAuraEffect(base.mBuff, base.mBuffGuid, base.mEffectValue, base.mTimeoutCount);
            }

            /// <summary>
            /// Adds the creative multiplier to twelve skills: painting, writing, and cooking plus
            /// four instruments (guitar, piano, drums, bass guitar), with a child variant for
            /// cooking and for each instrument.
            /// </summary>
            public static void ApplyBuffEffects(SkillManager sm)
            {
                sm.AddToSkillGainModifier(SkillNames.Painting, BuffFairyAuraEffect.CreativeAuraSkillGainMultiplier);
                sm.AddToSkillGainModifier(SkillNames.Writing, BuffFairyAuraEffect.CreativeAuraSkillGainMultiplier);
                sm.AddToSkillGainModifier(SkillNames.Guitar, BuffFairyAuraEffect.CreativeAuraSkillGainMultiplier);
                sm.AddToSkillGainModifier(SkillNames.ChildGuitar, BuffFairyAuraEffect.CreativeAuraSkillGainMultiplier);
                sm.AddToSkillGainModifier(SkillNames.Piano, BuffFairyAuraEffect.CreativeAuraSkillGainMultiplier);
                sm.AddToSkillGainModifier(SkillNames.ChildPiano, BuffFairyAuraEffect.CreativeAuraSkillGainMultiplier);
                sm.AddToSkillGainModifier(SkillNames.Drums, BuffFairyAuraEffect.CreativeAuraSkillGainMultiplier);
                sm.AddToSkillGainModifier(SkillNames.ChildDrums, BuffFairyAuraEffect.CreativeAuraSkillGainMultiplier);
                sm.AddToSkillGainModifier(SkillNames.BassGuitar, BuffFairyAuraEffect.CreativeAuraSkillGainMultiplier);
                sm.AddToSkillGainModifier(SkillNames.ChildBassGuitar, BuffFairyAuraEffect.CreativeAuraSkillGainMultiplier);
                sm.AddToSkillGainModifier(SkillNames.Cooking, BuffFairyAuraEffect.CreativeAuraSkillGainMultiplier);
                sm.AddToSkillGainModifier(SkillNames.ChildCooking, BuffFairyAuraEffect.CreativeAuraSkillGainMultiplier);
            }

            /// <summary>
            /// Must mirror ApplyBuffEffects skill for skill, since it subtracts the same amount
            /// from the same skills. For example, a modifier of 1.0 becomes 2.5 on addition with
            /// the default 1.5 and returns to 1.0 here. A skill added to only one list, or a tuning
            /// change between the two calls, leaves a different value behind.
            /// </summary>
            public static void RemoveBuffEffects(SkillManager sm)
            {
                sm.SubtractFromSkillGainModifier(SkillNames.Painting, BuffFairyAuraEffect.CreativeAuraSkillGainMultiplier);
                sm.SubtractFromSkillGainModifier(SkillNames.Writing, BuffFairyAuraEffect.CreativeAuraSkillGainMultiplier);
                sm.SubtractFromSkillGainModifier(SkillNames.Guitar, BuffFairyAuraEffect.CreativeAuraSkillGainMultiplier);
                sm.SubtractFromSkillGainModifier(SkillNames.ChildGuitar, BuffFairyAuraEffect.CreativeAuraSkillGainMultiplier);
                sm.SubtractFromSkillGainModifier(SkillNames.Piano, BuffFairyAuraEffect.CreativeAuraSkillGainMultiplier);
                sm.SubtractFromSkillGainModifier(SkillNames.ChildPiano, BuffFairyAuraEffect.CreativeAuraSkillGainMultiplier);
                sm.SubtractFromSkillGainModifier(SkillNames.Drums, BuffFairyAuraEffect.CreativeAuraSkillGainMultiplier);
                sm.SubtractFromSkillGainModifier(SkillNames.ChildDrums, BuffFairyAuraEffect.CreativeAuraSkillGainMultiplier);
                sm.SubtractFromSkillGainModifier(SkillNames.BassGuitar, BuffFairyAuraEffect.CreativeAuraSkillGainMultiplier);
                sm.SubtractFromSkillGainModifier(SkillNames.ChildBassGuitar, BuffFairyAuraEffect.CreativeAuraSkillGainMultiplier);
                sm.SubtractFromSkillGainModifier(SkillNames.Cooking, BuffFairyAuraEffect.CreativeAuraSkillGainMultiplier);
                sm.SubtractFromSkillGainModifier(SkillNames.ChildCooking, BuffFairyAuraEffect.CreativeAuraSkillGainMultiplier);
            }

            /// <summary>
            /// Skill modifiers are applied first, then the base builds the indicator.
            /// </summary>
            public override void OnAddition(BuffManager bm)
            {
                SkillManager sm = bm.Actor.SkillManager;
                ApplyBuffEffects(sm);
                base.OnAddition(bm);
            }

            /// <summary>
            /// Undoes the modifiers only. The indicator stays until the outer OnRemoval calls
            /// Dispose.
            /// </summary>
            public override void OnRemoval(BuffManager bm)
            {
                SkillManager sm = bm.Actor.SkillManager;
                RemoveBuffEffects(sm);
                base.OnRemoval(bm);
            }
        }

        public class BuffInstanceMindAuraEffect : BuffAuraEffectInstanceBase
        {
            /// <summary>
            /// The mind indicator attaches at the head joint.
            /// </summary>
            public static Slot IndicatorBone = Sim.FXJoints.Head;

            public const string IndicatorName = "ep7FairyAuroraOrb3_main";

            public override string EffectIndicatorName
            {
                get
                {
                    return IndicatorName;
                }
            }

            public override Slot EffectIndicatorBone
            {
                get
                {
                    return IndicatorBone;
                }
            }

            protected override Vector3 Color
            {
                get
                {
                    // Only the first channel is kept.
                    return new Vector3(1f, 0f, 0f);
                }
            }
            public BuffInstanceMindAuraEffect()
            {
            }

            public BuffInstanceMindAuraEffect(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                return new BuffInstanceMindAuraEffect(base.mBuff, base.mBuffGuid, base.mEffectValue, base.mTimeoutCount);
            }

            /// <summary>
            /// Adds the mind multiplier to six skills: athletic and its child variant, logic,
            /// handiness, martial arts and charisma.
            /// </summary>
            public static void ApplyBuffEffects(SkillManager sm)
            {
                sm.AddToSkillGainModifier(SkillNames.Athletic, BuffFairyAuraEffect.MindAuraSkillGainMultiplier);
                sm.AddToSkillGainModifier(SkillNames.ChildAthletic, BuffFairyAuraEffect.MindAuraSkillGainMultiplier);
                sm.AddToSkillGainModifier(SkillNames.Logic, BuffFairyAuraEffect.MindAuraSkillGainMultiplier);
                sm.AddToSkillGainModifier(SkillNames.Handiness, BuffFairyAuraEffect.MindAuraSkillGainMultiplier);
                sm.AddToSkillGainModifier(SkillNames.MartialArts, BuffFairyAuraEffect.MindAuraSkillGainMultiplier);
                sm.AddToSkillGainModifier(SkillNames.Charisma, BuffFairyAuraEffect.MindAuraSkillGainMultiplier);
            }

            /// <summary>
            /// Mirrors ApplyBuffEffects for the same six skills and the same amount, returning each
            /// modifier to its value before addition.
            /// </summary>
            public static void RemoveBuffEffects(SkillManager sm)
            {
                sm.SubtractFromSkillGainModifier(SkillNames.Athletic, BuffFairyAuraEffect.MindAuraSkillGainMultiplier);
                sm.SubtractFromSkillGainModifier(SkillNames.ChildAthletic, BuffFairyAuraEffect.MindAuraSkillGainMultiplier);
                sm.SubtractFromSkillGainModifier(SkillNames.Logic, BuffFairyAuraEffect.MindAuraSkillGainMultiplier);
                sm.SubtractFromSkillGainModifier(SkillNames.Handiness, BuffFairyAuraEffect.MindAuraSkillGainMultiplier);
                sm.SubtractFromSkillGainModifier(SkillNames.MartialArts, BuffFairyAuraEffect.MindAuraSkillGainMultiplier);
                sm.SubtractFromSkillGainModifier(SkillNames.Charisma, BuffFairyAuraEffect.MindAuraSkillGainMultiplier);
            }

            /// <summary>
            /// Same order as the creative aura: modifiers first, then the indicator.
            /// </summary>
            public override void OnAddition(BuffManager bm)
            {
                SkillManager sm = bm.Actor.SkillManager;
                ApplyBuffEffects(sm);
                base.OnAddition(bm);
            }

            /// <summary>
            /// Removes the modifiers; Dispose later removes the indicator.
            /// </summary>
            public override void OnRemoval(BuffManager bm)
            {
                SkillManager sm = bm.Actor.SkillManager;
                RemoveBuffEffects(sm);
                base.OnRemoval(bm);
            }
        }

        /// <summary>
        /// The soothe aura overrides neither OnAddition nor OnRemoval, so adding it only shows the
        /// indicator at the Spine1 joint. Its mood gain is exposed through the static MoodGain.
        /// </summary>
        public class BuffInstanceSootheAuraEffect : BuffAuraEffectInstanceBase
        {
            public static Slot IndicatorBone = Sim.FXJoints.Spine1;

            public const string IndicatorName = "ep7FairyAuroraOrb2_main";

            public override string EffectIndicatorName
            {
                get
                {
                    return IndicatorName;
                }
            }

            public override Slot EffectIndicatorBone
            {
                get
                {
                    return IndicatorBone;
                }
            }

            protected override Vector3 Color
            {
                get
                {
                    // Only the third channel is kept.
                    return new Vector3(0f, 0f, 1f);
                }
            }

            /// <summary>
            /// Picks the mood gain from the projecting Sim's fairy magic level, in bands of two
            /// levels. Example with default tuning: level 4 falls in the 3-4 band and returns 25,
            /// level 9 returns 40, and level -1 returns 0. A null Sim, a null skill manager, or any
            /// level outside -1 to 10 keeps the starting value, 20 by default.
            /// </summary>
            public static int MoodGain(Sim auraProjectingSim)
            {
                int result = kSootheAuraMoodGainLvl0_2;
                if (auraProjectingSim != null && auraProjectingSim.SkillManager != null)
                {
                    switch (auraProjectingSim.SkillManager.GetSkillLevel(SkillNames.FairyMagic))
                    {
                        // This is the only case that gives no mood gain.
                        case -1:
                            result = 0;
                            break;
                        case 0:
                            result = kSootheAuraMoodGainLvl0_2;
                            break;
                        case 1:
                            result = kSootheAuraMoodGainLvl0_2;
                            break;
                        case 2:
                            result = kSootheAuraMoodGainLvl0_2;
                            break;
                        case 3:
                            result = kSootheAuraMoodGainLvl3_4;
                            break;
                        case 4:
                            result = kSootheAuraMoodGainLvl3_4;
                            break;
                        case 5:
                            result = kSootheAuraMoodGainLvl5_6;
                            break;
                        case 6:
                            result = kSootheAuraMoodGainLvl5_6;
                            break;
                        case 7:
                            result = kSootheAuraMoodGainLvl7_8;
                            break;
                        case 8:
                            result = kSootheAuraMoodGainLvl7_8;
                            break;
                        case 9:
                            result = kSootheAuraMoodGainLvl9_10;
                            break;
                        case 10:
                            result = kSootheAuraMoodGainLvl9_10;
                            break;
                    }
                }
                return result;
            }
            public BuffInstanceSootheAuraEffect()
            {
            }

            public BuffInstanceSootheAuraEffect(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                // As with the other auras, the clone starts without an indicator.
                return new BuffInstanceSootheAuraEffect(base.mBuff, base.mBuffGuid, base.mEffectValue, base.mTimeoutCount);
            }
        }
        #endregion
    }
}
