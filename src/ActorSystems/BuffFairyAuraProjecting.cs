/*
 * Projects one of three fairy auras (Soothe, Creative or Mind) from a Sim. CreateBuffInstance
 * picks the aura subclass by BuffGuid, and the buff's OnAddition hands that instance the Sim. The
 * instance then starts three visual effects tinted by how full the Sim's AuraPower motive is, and
 * applies the aura's effects to the projecting Sim. It also starts a ReactionBroadcaster that
 * gives the matching broadcasted buff to older Sims entering range and takes it away when they
 * leave. Removing the buff calls the instance's Dispose, which undoes the effects, the broadcaster
 * and the visuals.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffFairyAuraProjecting : Buff
    {
        /// <summary>
        /// Per-Sim state of one active aura. Subclasses supply the tint, the broadcasted buff, the
        /// indicator effect and bone, and the effects applied to the projecting Sim; this base
        /// class owns the visuals and the broadcaster.
        /// </summary>
        public abstract class BuffAuraInstanceBase : BuffInstance
        {
            private VisualEffect mIndicatorFx;
            private VisualEffect mAuraUpperFx;
            private VisualEffect mAuraLowerFx;
            /// <summary>
            /// The projecting Sim, set in OnAddition. While it is null, GetSaturationValue returns
            /// 0 and GetColor yields black.
            /// </summary>
            private Sim mActor;
            /// <summary>
            /// Created in OnAddition and disposed in Dispose; its enter and exit callbacks hand out
            /// and take back BroadcastedBuff.
            /// </summary>
            private ReactionBroadcaster mAuraBroadcaster;

            /// <summary>
            /// Full-strength RGB tint. GetColor scales it by AuraPower fill for the aura effects,
            /// while the indicator orb gets it unscaled.
            /// </summary>
            protected abstract Vector3 SaturatedColor
            {
                get;
            }

            /// <summary>
            /// Buff handed to Sims inside the aura; it is also removed from the projecting Sim in
            /// OnAddition and Dispose.
            /// </summary>
            internal abstract BuffNames BroadcastedBuff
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

            /// <summary>
            /// Called on the projecting Sim itself in OnAddition and undone by
            /// RemoveBroadcastedBuffEffects in Dispose.
            /// </summary>
            public abstract void ApplyBroadcastedBuffEffects(Sim sim);

            public abstract void RemoveBroadcastedBuffEffects(Sim sim);

            public BuffAuraInstanceBase()
            {
            }

            public BuffAuraInstanceBase(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            /// <summary>
            /// Returns where AuraPower sits between its min and max as a fraction, e.g. min 0, max
            /// 100, value 25 gives 0.25. Results above 1 are capped at 1, but there is no lower
            /// bound, so a value below min gives a negative number.
            /// </summary>
            private float GetSaturationValue()
            {
                if (mActor == null || mActor.Motives == null)
                {
                    return 0f;
                }
                Motive motive = mActor.Motives.GetMotive(CommodityKind.AuraPower);
                if (motive == null || motive.Tuning == null)
                {
                    return 0f;
                }
                float min = mActor.Motives.GetMin(CommodityKind.AuraPower);
                float max = mActor.Motives.GetMax(CommodityKind.AuraPower);
                float num = max - min;
                float num2 = (motive.Value - min) / num;
                if (num2 > 1f)
                {
                    num2 = 1f;
                }
                return num2;
            }

            /// <summary>
            /// Scales each channel of a copy of SaturatedColor by the saturation, e.g. Mind's
            /// (1,0,0) at 0.25 becomes (0.25,0,0).
            /// </summary>
            public Vector3 GetColor()
            {
                Vector3 saturatedColor = new Vector3(SaturatedColor);
                float saturationValue = GetSaturationValue();
                saturatedColor.x *= saturationValue;
                saturatedColor.y *= saturationValue;
                saturatedColor.z *= saturationValue;
                return saturatedColor;
            }

            protected string AuraUpperEffectName
            {
                get
                {
                    return "ep7SimFairyGlowAuroraUpper_main";
                }
            }

            protected string AuraLowerEffectName
            {
                get
                {
                    return "ep7SimFairyGlowAuroraLower_main";
                }
            }

            /// <summary>
            /// Needs both aura effects to exist, so it only works after OnAddition has created
            /// them.
            /// </summary>
            public void UpdateColor()
            {
                Vector3 color = GetColor();
                mAuraUpperFx.SetEffectColorScale(color);
                mAuraLowerFx.SetEffectColorScale(color);
            }

            /// <summary>
            /// mActor is set first because UpdateColor reads AuraPower through it. The effects are
            /// created, tinted and parented to spine, pelvis and the indicator bone before they
            /// start. After that the broadcaster is built and the aura's effects are applied to the
            /// projector.
            /// </summary>
            public virtual void OnAddition(Sim sim)
            {
                mActor = sim;
                mAuraUpperFx = VisualEffect.Create(AuraUpperEffectName);
                mAuraLowerFx = VisualEffect.Create(AuraLowerEffectName);
                mIndicatorFx = VisualEffect.Create(EffectIndicatorName);
                UpdateColor();
                mIndicatorFx.SetEffectColorScale(SaturatedColor);
                mAuraUpperFx.ParentTo(sim, Sim.FXJoints.Spine2);
                mAuraLowerFx.ParentTo(sim, Sim.FXJoints.Pelvis);
                mIndicatorFx.ParentTo(sim, EffectIndicatorBone);
                mAuraUpperFx.Start();
                mAuraLowerFx.Start();
                mIndicatorFx.Start();
                // Every aura shares the single tunable broadcaster setup in kFairyAuraParams.
                ReactionBroadcasterParams reactionBroadcasterParams = FairyAuraParams;
                mAuraBroadcaster = new ReactionBroadcaster(sim, reactionBroadcasterParams, OnEnterBroadcastCallback, OnExitBroadcastCallback);
                ApplyBroadcastedBuffEffects(sim);
                // The projecting Sim gets the aura's effect directly above, so any copy of the
                // broadcasted buff on it is cleared.
                sim.BuffManager.RemoveElement(BroadcastedBuff);
            }

            /// <summary>
            /// Runs while BroadcastedBuff is being added to a Sim in range. When the new instance
            /// is a Soothe effect, its mEffectValue is replaced with the mood gain computed from
            /// the projecting fairy, not from the Sim receiving it. The listener is kept;
            /// OnEnterBroadcastCallback removes it itself.
            /// </summary>
            private ListenerAction OnGotBuff(Event e)
            {
                HasGuidEvent<BuffNames> hasGuidEvent = e as HasGuidEvent<BuffNames>;
                BuffFairyAuraEffect.BuffInstanceSootheAuraEffect buffInstanceSootheAuraEffect = hasGuidEvent.HasGuidObject as BuffFairyAuraEffect.BuffInstanceSootheAuraEffect;
                if (buffInstanceSootheAuraEffect != null)
                {
                    buffInstanceSootheAuraEffect.mEffectValue = BuffFairyAuraEffect.BuffInstanceSootheAuraEffect.MoodGain(mActor);
                }
                return ListenerAction.Keep;
            }

            /// <summary>
            /// Skips children and younger, Sims that already carry the broadcasted buff or this
            /// same projecting buff, and the projector itself.
            /// </summary>
            private void OnEnterBroadcastCallback(Sim sim, ReactionBroadcaster rb)
            {
                if (sim != null && sim.SimDescription.ChildOrBelow)
                {
                    return;
                }
                if (sim.BuffManager.HasElement(BroadcastedBuff) || ((GenericManager<BuffNames, BuffInstance, BuffInstance>)sim.BuffManager).HasElement(BuffGuid))
                {
                    return;
                }
                if (mActor == sim)
                {
                    return;
                }
                // The listener is filtered to this Sim and exists only for the span of AddElement,
                // so only the kGotBuff event raised by this add gets the Soothe mood value
                // rewritten.
                EventListener eventListener = EventTracker.AddListener(EventTypeId.kGotBuff, OnGotBuff, sim);
                sim.BuffManager.AddElement(BroadcastedBuff, Origin.FromFairy);
                EventTracker.RemoveListener(eventListener);
                eventListener = null;
            }

            /// <summary>
            /// Removes the broadcasted buff on exit whether or not this aura was the one that gave
            /// it.
            /// </summary>
            private void OnExitBroadcastCallback(Sim sim, ReactionBroadcaster rb)
            {
                sim.BuffManager.RemoveElement(BroadcastedBuff);
            }

            /// <summary>
            /// Undoes the projector's own effects and clears its broadcasted buff first, then
            /// disposes the broadcaster and each visual. Each step is null-checked and nulls its
            /// field, so a Dispose before OnAddition, or a repeat call, skips what was never
            /// created or is already gone.
            /// </summary>
            public override void Dispose(BuffManager bm)
            {
                RemoveBroadcastedBuffEffects(bm.Actor);
                bm.Actor.BuffManager.RemoveElement(BroadcastedBuff);
                if (mAuraBroadcaster != null)
                {
                    mAuraBroadcaster.Dispose();
                    mAuraBroadcaster = null;
                }
                if (mAuraUpperFx != null)
                {
                    mAuraUpperFx.Stop();
                    mAuraUpperFx.Dispose();
                    mAuraUpperFx = null;
                }
                if (mAuraLowerFx != null)
                {
                    mAuraLowerFx.Stop();
                    mAuraLowerFx.Dispose();
                    mAuraLowerFx = null;
                }
                if (mIndicatorFx != null)
                {
                    mIndicatorFx.Stop();
                    mIndicatorFx.Dispose();
                    mIndicatorFx = null;
                }
                base.Dispose(bm);
            }
        }

        /// <summary>
        /// Green aura. Its effects on the projector run through the Creative aura effect's
        /// skill-manager helpers.
        /// </summary>
        public class BuffInstanceCreativeAura : BuffAuraInstanceBase
        {
            [TunableComment("The AuraPower commodity cost per hour that this buff is active"), Tunable]
            public static float kAuraPowerCostPerHour = 50f;

            protected override Vector3 SaturatedColor
            {
                get
                {
                    return new Vector3(0f, 1f, 0f);
                }
            }

            internal override BuffNames BroadcastedBuff
            {
                get
                {
                    return BuffNames.FairyAuraEffectCreative;
                }
            }

            public override string EffectIndicatorName
            {
                get
                {
                    return "ep7FairyAuroraOrb1_main";
                }
            }

            public override Slot EffectIndicatorBone
            {
                get
                {
                    return BuffFairyAuraEffect.BuffInstanceCreativeAuraEffect.IndicatorBone;
                }
            }

            public BuffInstanceCreativeAura()
            {
            }

            public BuffInstanceCreativeAura(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            /// <summary>
            /// Copies only the buff, GUID, effect value and timeout. The clone has no visuals,
            /// actor or broadcaster until its own OnAddition runs.
            /// </summary>
            public override BuffInstance Clone()
            {
                return new BuffInstanceCreativeAura(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            public override void ApplyBroadcastedBuffEffects(Sim sim)
            {
                BuffFairyAuraEffect.BuffInstanceCreativeAuraEffect.ApplyBuffEffects(sim.SkillManager);
            }

            public override void RemoveBroadcastedBuffEffects(Sim sim)
            {
                BuffFairyAuraEffect.BuffInstanceCreativeAuraEffect.RemoveBuffEffects(sim.SkillManager);
            }
        }

        /// <summary>
        /// Red aura. Its effects on the projector run through the Mind aura effect's skill-manager
        /// helpers.
        /// </summary>
        public class BuffInstanceMindAura : BuffAuraInstanceBase
        {
            [TunableComment("The AuraPower commodity cost per hour that this buff is active"), Tunable]
            public static float kAuraPowerCostPerHour = 50f;

            protected override Vector3 SaturatedColor
            {
                get
                {
                    return new Vector3(1f, 0f, 0f);
                }
            }

            internal override BuffNames BroadcastedBuff
            {
                get
                {
                    return BuffNames.FairyAuraEffectMind;
                }
            }

            public override string EffectIndicatorName
            {
                get
                {
                    return "ep7FairyAuroraOrb3_main";
                }
            }

            public override Slot EffectIndicatorBone
            {
                get
                {
                    return BuffFairyAuraEffect.BuffInstanceMindAuraEffect.IndicatorBone;
                }
            }

            public BuffInstanceMindAura()
            {
            }

            public BuffInstanceMindAura(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            /// <summary>
            /// Like the other auras, the clone carries no runtime state from the source.
            /// </summary>
            public override BuffInstance Clone()
            {
                return new BuffInstanceMindAura(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            public override void ApplyBroadcastedBuffEffects(Sim sim)
            {
                BuffFairyAuraEffect.BuffInstanceMindAuraEffect.ApplyBuffEffects(sim.SkillManager);
            }

            public override void RemoveBroadcastedBuffEffects(Sim sim)
            {
                BuffFairyAuraEffect.BuffInstanceMindAuraEffect.RemoveBuffEffects(sim.SkillManager);
            }
        }

        /// <summary>
        /// Blue aura. It applies nothing to the projector's skills; its effect is the mood value
        /// set on the instance and on the broadcasted buffs.
        /// </summary>
        public class BuffInstanceSootheAura : BuffAuraInstanceBase
        {
            [TunableComment("The AuraPower commodity cost per hour that this buff is active"), Tunable]
            public static float kAuraPowerCostPerHour = 50f;

            protected override Vector3 SaturatedColor
            {
                get
                {
                    return new Vector3(0f, 0f, 1f);
                }
            }

            internal override BuffNames BroadcastedBuff
            {
                get
                {
                    return BuffNames.FairyAuraEffectSoothe;
                }
            }

            public override string EffectIndicatorName
            {
                get
                {
                    return "ep7FairyAuroraOrb2_main";
                }
            }

            public override Slot EffectIndicatorBone
            {
                get
                {
                    return BuffFairyAuraEffect.BuffInstanceSootheAuraEffect.IndicatorBone;
                }
            }

            public BuffInstanceSootheAura()
            {
            }

            public BuffInstanceSootheAura(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                return new BuffInstanceSootheAura(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            /// <summary>
            /// The mood gain is computed from the projecting Sim before base.OnAddition starts the
            /// broadcaster. OnGotBuff later copies that Sim's gain onto each broadcasted Soothe
            /// instance.
            /// </summary>
            public override void OnAddition(Sim sim)
            {
                mEffectValue = BuffFairyAuraEffect.BuffInstanceSootheAuraEffect.MoodGain(sim);
                base.OnAddition(sim);
            }

            public override void ApplyBroadcastedBuffEffects(Sim sim)
            {
            }

            public override void RemoveBroadcastedBuffEffects(Sim sim)
            {
            }
        }

        /// <summary>
        /// Range and reaction settings shared by every aura's ReactionBroadcaster through
        /// FairyAuraParams.
        /// </summary>
        [Tunable, TunableComment("Broadcaster for the projecting aura of a fairy.")]
        private static ReactionBroadcasterParams kFairyAuraParams = new ReactionBroadcasterParams();

        /// <summary>
        /// Indexed by Fairy Magic skill level 0 to 10, with one entry per level. For example, level
        /// 0 gives 1.75 times the AuraPower cost and level 10 gives 0.5 times.
        /// </summary>
        [Tunable, TunableComment("Range: float; Description:  Aura Power Motive Cost Multiplier per level of Fairy Magic Skill; Levels 0-10")]
        public static float[] kFairySkillAuraPowerCostMultiplier = new float[11]
        {
            1.75f,
            1.5f,
            1.4f,
            1.2f,
            1.1f,
            1f,
            0.9f,
            0.8f,
            0.7f,
            0.6f,
            0.5f
        };

        public static ReactionBroadcasterParams FairyAuraParams
        {
            get
            {
                return kFairyAuraParams;
            }
        }

        public BuffFairyAuraProjecting(Buff.BuffData info)
            : base(info)
        {
        }

        /// <summary>
        /// Maps each of the three projecting GUIDs to its aura subclass; any other GUID gets null.
        /// </summary>
        public override BuffInstance CreateBuffInstance()
        {
            switch (BuffGuid)
            {
                case BuffNames.FairyAuraProjectingSoothe:
                    return new BuffInstanceSootheAura(this, BuffGuid, EffectValue, TimeoutSimMinutes);
                case BuffNames.FairyAuraProjectingCreative:
                    return new BuffInstanceCreativeAura(this, BuffGuid, EffectValue, TimeoutSimMinutes);
                case BuffNames.FairyAuraProjectingMind:
                    return new BuffInstanceMindAura(this, BuffGuid, EffectValue, TimeoutSimMinutes);
                default:
                    return null;
            }
        }

        /// <summary>
        /// A Sim with the FairyAuraFailure buff cannot start projecting an aura; otherwise the base
        /// rules decide.
        /// </summary>
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            Sim actor = bm.Actor;
            if (bm.HasElement(BuffNames.FairyAuraFailure))
            {
                return false;
            }
            if (!base.ShouldAdd(bm, axisEffected, moodValue))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Handing the Sim to the instance builds its visuals and broadcaster; then the manager is
        /// asked to remove each of the three projecting buff names.
        /// </summary>
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            BuffAuraInstanceBase buffAuraInstanceBase = bi as BuffAuraInstanceBase;
            if (bi != null)
            {
                buffAuraInstanceBase.OnAddition(bm.Actor);
            }
            bm.RemoveElement(BuffNames.FairyAuraProjectingSoothe);
            bm.RemoveElement(BuffNames.FairyAuraProjectingCreative);
            bm.RemoveElement(BuffNames.FairyAuraProjectingMind);
        }

        /// <summary>
        /// All teardown (effects, broadcasted buff, broadcaster, visuals) is left to the instance's
        /// Dispose.
        /// </summary>
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            bi.Dispose(bm);
        }
    }
}
