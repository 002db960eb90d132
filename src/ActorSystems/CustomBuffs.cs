/*
 * Custom moodlet behaviour for the buff system. Each Buff subclass here overrides BuffManager
 * callbacks (ShouldAdd, CreateBuffInstance, OnAddition, OnReAddition, OnRemoval, OnTimeout) to
 * decide when the buff may be added and what happens while it lasts. Buffs that keep per-Sim state
 * create their own BuffInstance subclass in CreateBuffInstance. OnAddition stores effect handles,
 * alarms or household links on that instance, and Dispose releases them; several buffs call
 * Dispose from OnRemoval. The two unicorn buffs each remove the other on addition, so adding one
 * drops the other. Bee attack drives a repeating alarm, and ensorcelment moves a Sim between
 * households; their removal paths undo that work.
 */
using System;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects;
using System.Collections.Generic;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Hud;
using Sims3.Gameplay;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Decorations;

namespace Sims3.Gameplay.ActorSystems
{
    /// <summary>
    /// Unicorn ire: a negative skill-gain adder, plus a darkened unicorn social effect parented to
    /// the Sim for as long as the buff lasts.
    /// </summary>
    public class BuffUnicornsIre : Buff
    {
        [TunableComment("Skill gain rate increase (to learn skills more quickly).  This is an adder so set to 0 to have no effect.  Search for this variable in script to make sure you know how it's interacting with other rate modifiers!")]
        [Tunable]
        private static float kSkillGainRateModifier = -0.50f;
        /// <summary>
        /// Read-only view of the tunable adder, -0.50 by default, for code that computes skill gain
        /// rates.
        /// </summary>
        public static float SkillGain { get { return kSkillGainRateModifier; } }
        /// <summary>
        /// Per-Sim instance that owns the visual effect started in OnAddition.
        /// </summary>
        public class BuffInstanceUnicornsIre : BuffInstance
        {
            /// <summary>
            /// Assigned in OnAddition; null before that and again after Dispose.
            /// </summary>
            public VisualEffect mEffect;

            public BuffInstanceUnicornsIre() { }
            public BuffInstanceUnicornsIre(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            { }

            /// <summary>
            /// Copies only the four base values, so the clone starts with no effect handle.
            /// </summary>
            public override BuffInstance Clone()
            {
                return new BuffUnicornsIre.BuffInstanceUnicornsIre(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }
            /// <summary>
            /// Stops and releases the effect, then nulls the field, so a second Dispose call skips
            /// the effect and only reaches the base.
            /// </summary>
            public override void Dispose(BuffManager bm)
            {
                if (mEffect != null)
                {
                    mEffect.Stop();
                    mEffect.Dispose();
                    mEffect = null;
                }
                base.Dispose(bm);
            }
        }

        public BuffUnicornsIre(BuffData bd)
            : base(bd)
        { }
        /// <summary>
        /// OnAddition relies on this type, since it casts bi to BuffInstanceUnicornsIre and writes
        /// mEffect straight away.
        /// </summary>
        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceUnicornsIre(this, this.BuffGuid, this.EffectValue,
                this.TimeoutSimMinutes);
        }
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            // Don't add if already have buff
            if (bm.HasElement(BuffNames.UnicornsIre))
                return false;

            return base.ShouldAdd(bm, axisEffected, moodValue);
        }
        public override void OnAddition(BuffManager bm, BuffInstance bi,
            bool travelReaddition)
        {
            Sim actor = bm.Actor;

            // Adding ire drops any unicorn blessing first, so the two opposing buffs do not stand
            // together.
            bm.RemoveElement(BuffNames.UnicornsBlessing);

            BuffInstanceUnicornsIre instance = bi as BuffInstanceUnicornsIre;

            // The effect name comes from OccultUnicorn with the first flag false; the blessing
            // buff makes the same call with true.
            instance.mEffect = VisualEffect.Create(OccultUnicorn.GetUnicornSocialVfxName(actor, false, false));
            // A colour scale of 0,0,0 scales every channel to zero, against 1,1,1 for the
            // blessing.
            instance.mEffect.SetEffectColorScale(0, 0, 0);
            // Humans anchor the effect at the pelvis joint, and any other Sim at Spine2.
            instance.mEffect.ParentTo(actor, actor.IsHuman ? Sim.FXJoints.Pelvis : Sim.FXJoints.Spine2);
            instance.mEffect.Start();

            base.OnAddition(bm, bi, travelReaddition);
        }
        /// <summary>
        /// Removal goes straight to the instance's Dispose, which stops and releases the effect.
        /// </summary>
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            bi.Dispose(bm);
        }
    }

    /// <summary>
    /// Unicorn blessing: the mirror of the ire buff, with a positive skill-gain adder and a
    /// full-colour effect.
    /// </summary>
    public class BuffUnicornsBlessing : Buff
    {
        [Tunable]
        [TunableComment("Skill gain rate increase (to learn skills more quickly).  This is an adder so set to 0 to have no effect.  Search for this variable in script to make sure you know how it's interacting with other rate modifiers!")]
        private static float kSkillGainRateModifier = 0.50f;
        /// <summary>
        /// Read-only view of the tunable adder, +0.50 by default.
        /// </summary>
        public static float SkillGain { get { return kSkillGainRateModifier; } }
        public class BuffInstanceUnicornsBlessing : BuffInstance
        {
            public VisualEffect mEffect;

            public BuffInstanceUnicornsBlessing() { }
            public BuffInstanceUnicornsBlessing(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            { }

            public override BuffInstance Clone()
            {
                // Copies only the four base values; the clone has no effect handle.
                return new BuffUnicornsBlessing.BuffInstanceUnicornsBlessing(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }
            /// <summary>
            /// Same stop, dispose and null sequence as the ire instance, so repeated calls only
            /// reach the base.
            /// </summary>
            public override void Dispose(BuffManager bm)
            {
                if (mEffect != null)
                {
                    mEffect.Stop();
                    mEffect.Dispose();
                    mEffect = null;
                }
                base.Dispose(bm);
            }
        }

        public BuffUnicornsBlessing(BuffData bd)
            : base(bd)
        { }
        public override BuffInstance CreateBuffInstance()
        {
            // OnAddition casts to this type and writes mEffect on it.
            return new BuffInstanceUnicornsBlessing(this, this.BuffGuid, this.EffectValue,
                this.TimeoutSimMinutes);
        }
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            // Don't add if already have buff
            if (bm.HasAnyElement(BuffNames.UnicornsBlessing))
                return false;

            return base.ShouldAdd(bm, axisEffected, moodValue);
        }
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            Sim actor = bm.Actor;

            // Adding the blessing removes any ire first, the mirror of the ire buff's OnAddition.
            bm.RemoveElement(BuffNames.UnicornsIre);

            BuffInstanceUnicornsBlessing instance = bi as BuffInstanceUnicornsBlessing;

            // Same effect lookup with the first flag true, a full 1,1,1 colour scale, and the same
            // joints as the ire effect.
            instance.mEffect = VisualEffect.Create(OccultUnicorn.GetUnicornSocialVfxName(actor, true, false));
            instance.mEffect.SetEffectColorScale(1, 1, 1);
            instance.mEffect.ParentTo(actor, actor.IsHuman ? Sim.FXJoints.Pelvis : Sim.FXJoints.Spine2);
            instance.mEffect.Start();

            base.OnAddition(bm, bi, travelReaddition);
        }
        /// <summary>
        /// Dispose on the instance stops the effect.
        /// </summary>
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            bi.Dispose(bm);
        }
    }

    /// <summary>
    /// Base class for the foal mother moodlets. It refuses the buff when any parent carries one
    /// particular trait or when the Sim is a fearless foal, and subclasses inherit this rule
    /// unchanged.
    /// </summary>
    public class BuffFoalNegativeMother : Buff
    {
        public BuffFoalNegativeMother(BuffData bd)
            : base(bd)
        { }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            // You don't gain worry or fidgetty from your mom if you're fearless.
            bool motherIsHorse = false;
            // Walks every parent in the genealogy, not one parent in particular; with no parents
            // the loop does nothing and the flag stays false.
            foreach (Genealogy rootSim in bm.Actor.Genealogy.Parents)
            {
                IMiniSimDescription mini = rootSim.IMiniSimDescription;
                // The trait is tested by a raw numeric id through IMiniSimDescription, and the
                // first parent that has it ends the loop.
                if (mini.HasTrait(7744221293964775568ul))
                {
                    motherIsHorse = true;
                    break;
                }
            }

            // Either condition alone refuses the buff; only when both fail does the base rule
            // decide.
            if (motherIsHorse || bm.Actor.HasTrait(TraitNames.FearlessFoalPet))
                return false;

            return (base.ShouldAdd(bm, axisEffected, moodValue));
        }
    }
    /// <summary>
    /// Inherits the parent-trait and fearless-foal rule with no change.
    /// </summary>
    public class BuffMissingMother : BuffFoalNegativeMother
    {
        public BuffMissingMother(BuffData bd) : base(bd)
        { }
    }
    /// <summary>
    /// Inherits the parent-trait and fearless-foal rule with no change.
    /// </summary>
    public class BuffAwayFromMother : BuffFoalNegativeMother
    {
        public BuffAwayFromMother(BuffData bd)
            : base(bd)
        { }
    }

    #region Got Fleas Buffs

    /// <summary>
    /// Instance shared by the human and pet flea buffs; it holds the three effect handles their
    /// OnAddition methods start.
    /// </summary>
    public class BuffInstanceGotFleas : BuffInstance
    {
        public VisualEffect FleasEffectA;
        public VisualEffect FleasEffectB;
        public VisualEffect FleasEffectC;

        public BuffInstanceGotFleas() { }
        public BuffInstanceGotFleas(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
            : base(buff, buffGuid, effectValue, timeoutCount)
        { }

        public override BuffInstance Clone()
        {
            // Copies only the base values; the three effect fields start null on the clone.
            return new BuffInstanceGotFleas(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
        }
        /// <summary>
        /// Each of the three effects is stopped, disposed and nulled on its own, so a missing one
        /// is skipped and a repeated call only reaches the base.
        /// </summary>
        public override void Dispose(BuffManager bm)
        {
            if (FleasEffectA != null)
            {
                FleasEffectA.Stop();
                FleasEffectA.Dispose();
                FleasEffectA = null;
            }
            if (FleasEffectB != null)
            {
                FleasEffectB.Stop();
                FleasEffectB.Dispose();
                FleasEffectB = null;
            }
            if (FleasEffectC != null)
            {
                FleasEffectC.Stop();
                FleasEffectC.Dispose();
                FleasEffectC = null;
            }
            base.Dispose(bm);
        }
    }

    /// <summary>
    /// Flea buff for humans; it also exposes the pet-to-human spread chance, 0.30 by default, as a
    /// read-only property.
    /// </summary>
    public class BuffGotFleasHuman : Buff
    {
        private static string kFleasHumanEffectName = "ep5fleas_buff";

        [TunableComment("Percent chance (between 0 and 1) of a human getting fleas from doing a social with a pet with fleas.")]
        [Tunable]
        private static float kPetToHumanSpreadFleasChance = 0.30f;
        public static float PetToHumanSpreadFleasChance { get { return kPetToHumanSpreadFleasChance; } }

        public BuffGotFleasHuman(BuffData bd)
            : base(bd)
        { }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceGotFleas(this, this.BuffGuid, this.EffectValue, this.TimeoutSimMinutes);
        }

        /// <summary>
        /// Base OnAddition runs first, then the tutorial lesson and the kGotFleas event fire with
        /// the Sim as both actor and target, and only then are the effects attached.
        /// </summary>
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            base.OnAddition(bm, bi, travelReaddition);

            Tutorialette.TriggerLesson(Lessons.GotFleas, bm.Actor);
            EventTracker.SendEvent(EventTypeId.kGotFleas, bm.Actor, bm.Actor);

            BuffInstanceGotFleas instance = bi as BuffInstanceGotFleas;
            // The effects start only when bi really is the flea instance; any other instance still
            // gets the lesson and the event.
            if (instance != null)
            {
                // Three copies of the same effect, spread over the back, belly and front of a
                // human rig; the pet buff uses spine and rump joints instead.
                instance.FleasEffectA = VisualEffect.Create(kFleasHumanEffectName);
                instance.FleasEffectA.ParentTo(bm.Actor, Sim.FXJoints.LeftShoulderBack);
                instance.FleasEffectA.Start();

                instance.FleasEffectB = VisualEffect.Create(kFleasHumanEffectName);
                instance.FleasEffectB.ParentTo(bm.Actor, Sim.FXJoints.RightBellyBack);
                instance.FleasEffectB.Start();

                instance.FleasEffectC = VisualEffect.Create(kFleasHumanEffectName);
                instance.FleasEffectC.ParentTo(bm.Actor, Sim.FXJoints.RightTorsoFront);
                instance.FleasEffectC.Start();
            }
        }
        /// <summary>
        /// Dispose stops and releases all three effects.
        /// </summary>
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            bi.Dispose(bm);
        }
    }

    /// <summary>
    /// Flea buff for pets. It holds three tunables, each exposed as a read-only property: the
    /// outdoor check interval (5 Sim minutes), the outdoor chance (0.10) and the pet-to-pet spread
    /// chance (0.40).
    /// </summary>
    public class BuffGotFleasPet : Buff
    {
        private static string kFleasPetEffectName = "ep5fleas_buff";

        [Tunable]
        [TunableComment("How often (in Sim minutes) to check if a pet might have received fleas if outside.")]
        private static float kPetOutsideFleaCheckTime = 5.0f;
        public static float PetOutsideFleaCheckTime { get { return kPetOutsideFleaCheckTime; } }

        [Tunable]
        [TunableComment("Percent chance (between 0 and 1) of a pet getting fleas while just being outside.")]
        private static float kPetOutsideFleaChance = 0.10f;
        public static float PetOutsideFleaChance { get { return kPetOutsideFleaChance; } }

        [TunableComment("Percent chance (between 0 and 1) of a pet getting fleas from doing a social with another pet with fleas.")]
        [Tunable]
        private static float kPetToPetSpreadFleasChance = 0.40f;
        public static float PetToPetSpreadFleasChance { get { return kPetToPetSpreadFleasChance; } }

        public BuffGotFleasPet(BuffData bd)
            : base(bd)
        { }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceGotFleas(this, this.BuffGuid, this.EffectValue, this.TimeoutSimMinutes);
        }

        /// <summary>
        /// Same order as the human buff: base, then lesson and event, then effects.
        /// </summary>
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            base.OnAddition(bm, bi, travelReaddition);

            Tutorialette.TriggerLesson(Lessons.GotFleas, bm.Actor);
            EventTracker.SendEvent(EventTypeId.kGotFleas, bm.Actor, bm.Actor);

            BuffInstanceGotFleas instance = bi as BuffInstanceGotFleas;
            if (instance != null)
            {
                // Pets get the three effects at the Spine0, Spine3 and Rump joints.
                instance.FleasEffectA = VisualEffect.Create(kFleasPetEffectName);
                instance.FleasEffectA.ParentTo(bm.Actor, Sim.FXJoints.Spine0);
                instance.FleasEffectA.Start();

                instance.FleasEffectB = VisualEffect.Create(kFleasPetEffectName);
                instance.FleasEffectB.ParentTo(bm.Actor, Sim.FXJoints.Spine3);
                instance.FleasEffectB.Start();

                instance.FleasEffectC = VisualEffect.Create(kFleasPetEffectName);
                instance.FleasEffectC.ParentTo(bm.Actor, Sim.FXJoints.Rump);
                instance.FleasEffectC.Start();
            }
        }
        /// <summary>
        /// Dispose stops and releases all three effects.
        /// </summary>
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            bi.Dispose(bm);
        }
    }

    #endregion

    /// <summary>
    /// Rustlin moodlet whose strength depends on whether the Sim has the Good trait.
    /// </summary>
    public class BuffRustlin : Buff
    {
        /// <summary>
        /// The new modifier hides an inherited member with the same name; the instance below reads
        /// this one through BuffRustlin.kEffectValueGoodSims.
        /// </summary>
        [Tunable]
        [TunableComment("Effect value for Good Sims")]
        new public static int kEffectValueGoodSims = -20;

        public BuffRustlin(BuffData info)
            : base(info)
        { }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceRustlin(this, this.BuffGuid, this.EffectValue, this.TimeoutSimMinutes);
        }
        public class BuffInstanceRustlin : BuffInstance
        {
            public BuffInstanceRustlin() { }
            public BuffInstanceRustlin(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            { }

            public override BuffInstance Clone()
            {
                return new BuffRustlin.BuffInstanceRustlin(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            /// <summary>
            /// Sims with the Good trait get -20 by default, whatever value the instance holds;
            /// every other Sim gets the base result.
            /// </summary>
            public override int EffectValueForSim(Sim actor)
            {
                if (actor.HasTrait(TraitNames.Good))
                    return BuffRustlin.kEffectValueGoodSims;
                else
                    return base.EffectValueForSim(actor);
            }
        }
    }

    /// <summary>
    /// Swaps the moodlet icon to match the Sim's species.
    /// </summary>
    public class BuffLovedPet : Buff
    {
        public BuffLovedPet(BuffData info)
            : base(info)
        { }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            base.OnAddition(bm, bi, travelReaddition);

            // The dog icon is the default, so any Sim that is neither a horse nor a cat gets it.
            string thumbnailLoc = "moodlet_loveddogs";
            if (bm.Actor.IsHorse)
                thumbnailLoc = "moodlet_lovedhorse";
            else if (bm.Actor.IsCat)
                thumbnailLoc = "moodlet_lovedcats";

            // The PNG key is built in the EP5 product group and written after base.OnAddition has
            // run.
            bi.mThumbKey = ResourceKey.CreatePNGKey(thumbnailLoc, ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5));
        }
    }

    /// <summary>
    /// Ensorcelment: while it lasts, the Sim is moved into the active Sim's household with autonomy
    /// disabled, and removal hands it back.
    /// </summary>
    public class BuffEnsorcelled : Buff
    {
        /// <summary>
        /// Remembers who cast the spell and which household the Sim came from, so OnRemoval can
        /// undo the move.
        /// </summary>
        public class BuffInstanceEnsorcelled : BuffInstance
        {
            private CAS.Household mNormalHousehold;
            private Sim controllingGenie;

            public BuffInstanceEnsorcelled() { }
            public BuffInstanceEnsorcelled(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            { }

            /// <summary>
            /// Copies only the base values; the genie and household fields start null on the clone.
            /// </summary>
            public override BuffInstance Clone()
            {
                return new BuffEnsorcelled.BuffInstanceEnsorcelled(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            public Sim ControllingGenie
            {
                get { return controllingGenie; }
                set { controllingGenie = value; }
            }

            public CAS.Household FromHousehold
            {
                get { return mNormalHousehold; }
                set { mNormalHousehold = value; }
            }
        }

        public BuffEnsorcelled(BuffData info)
            : base(info)
        { }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceEnsorcelled(this, this.BuffGuid, this.EffectValue,
                this.TimeoutSimMinutes);
        }

        /// <summary>
        /// Sims whose description is not Marryable are refused before the base rule runs.
        /// </summary>
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            if (!bm.Actor.SimDescription.Marryable)
                return false;

            return base.ShouldAdd(bm, axisEffected, moodValue);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            BuffInstanceEnsorcelled instance = bi as BuffInstanceEnsorcelled;

            // The caster is taken to be whichever Sim is active at the moment of addition.
            instance.ControllingGenie = Sim.ActiveActor;

            // The original household is stored before the Sim is removed from it, so OnRemoval can
            // add the Sim back.
            instance.FromHousehold = bm.Actor.Household;
            instance.FromHousehold.Remove(bm.Actor.SimDescription);
            CAS.Household newHousehold = Sim.ActiveActor.Household;

            // The Sim then joins the active Sim's household, its queue is cleared and autonomy is
            // disabled. The matching DecrementAutonomyDisabled is in OnRemoval, so the two calls
            // must stay paired.
            newHousehold.AddSim(bm.Actor);
            bm.Actor.InteractionQueue.CancelAllInteractions();
            bm.Actor.Autonomy.IncrementAutonomyDisabled();

            base.OnAddition(bm, bi, travelReaddition);
        }

        /// <summary>
        /// Undoes OnAddition only when some Sim is active; otherwise it goes straight to
        /// base.OnRemoval.
        /// </summary>
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            BuffInstanceEnsorcelled instance = bi as BuffInstanceEnsorcelled;

            Sim controllingSim = instance.ControllingGenie;
            if (Sim.ActiveActor != null)
            {
                // If there is no controlling genie, then select another Sim first
                // Probably because the previous genie died
                if (controllingSim == null || (controllingSim != null && !controllingSim.IsSelectable))
                {
                    // Picks the first selectable Sim in the active household other than the
                    // released one and force-selects it. Resetting controllingSim at each step
                    // leaves it null if no such Sim exists.
                    foreach (Sim sim in Sim.ActiveActor.Household.AllActors)
                    {
                        controllingSim = null;
                        if (sim.SimDescription != bm.Actor.SimDescription && sim.IsSelectable)
                        {
                            PlumbBob.ForceSelectActor(sim);
                            controllingSim = sim;
                            break;
                        }
                    }
                }
                // With no replacement Sim, the method returns here, before the household move, the
                // autonomy change, the tag removal and base.OnRemoval.
                if (controllingSim == null)
                {
                    return;
                }

                // If currently controlling, then switch to other Sim
                if (Sim.ActiveActor == bm.Actor)
                {
                    // Control moves off the released Sim before it leaves the household.
                    PlumbBob.ForceSelectActor(controllingSim);
                }

                // The Sim leaves its current household, if it has one. It returns to the household
                // stored in OnAddition only when that is known, the Sim has no assigned role, and
                // that household is not a tourist one; in every other case it joins the NPC
                // household.
                CAS.Household newHousehold = bm.Actor.Household;
                if (newHousehold != null)
                {
                    newHousehold.Remove(bm.Actor.SimDescription);
                }
                // Return sim to normal household
                if (instance.FromHousehold != null &&
                    bm.Actor.SimDescription.AssignedRole == null &&
                    !instance.FromHousehold.IsTouristHousehold)
                {
                    instance.FromHousehold.Add(bm.Actor.SimDescription);
                }
                else
                {
                    CAS.Household.NpcHousehold.Add(bm.Actor.SimDescription);
                }

                // Balances the IncrementAutonomyDisabled from OnAddition.
                bm.Actor.Autonomy.DecrementAutonomyDisabled();

                // Remove the now-released sim's tag
                foreach(Sim sim in CAS.Household.ActiveHousehold.Sims)
                {
                    // Active-household Sims without a map tag manager are skipped.
                    if(sim.MapTagManager != null)
                    {
                        sim.MapTagManager.RemoveTag(bm.Actor);
                    }
                }

                // If there is no visit situation for the recently released sim, create one 
                // and then init the guest for it
                if (VisitSituation.FindVisitSituationInvolvingGuest(bm.Actor) == null)
                {
                    // The visit is placed on the lot where the active Sim currently is, and is
                    // marked greeted straight away.
                    VisitSituation.Create(bm.Actor, Sim.ActiveActor.LotCurrent);
                    VisitSituation.SetVisitToGreeted(bm.Actor);
                }
            }
            // Reached whether or not a Sim was active, but not after the early return above.
            base.OnRemoval(bm, bi);
        }
    }

    /// <summary>
    /// Only holds the 0.9 tunable multiplier for singer interactions and exposes it read-only; no
    /// callbacks are overridden.
    /// </summary>
    public class BuffFeelingElvish : Buff
    {
        [TunableComment("Absolute multiplier of chance to singer interactions when you have the elvish buff. Range: 0-1")]
        [Tunable]
        public static float kChanceToFailElvishMultiplier = 0.9f;
        public static float TunableElvishBuffFailureChance
        {
            get { return kChanceToFailElvishMultiplier; }
        }
        public BuffFeelingElvish(BuffData info)
            : base(info)
        { }
    }

    /// <summary>
    /// Adds nothing to the base Buff beyond its own constructor.
    /// </summary>
    public class BuffBornToDoThis : Buff
    {
        public BuffBornToDoThis(BuffData info)
            : base(info)
        { }
    }

    /// <summary>
    /// Adds nothing to the base Buff beyond its own constructor.
    /// </summary>
    public class BuffDrawnIn : Buff
    {
        public BuffDrawnIn(BuffData info)
            : base(info)
        { }
    }

    #region Conquer Bull Ride Buff

    /// <summary>
    /// Bull-ride moodlet whose mood value depends on the difficulty carried in the buff origin: 10,
    /// 25 or 40 by default.
    /// </summary>
    public class BuffConqueredTheBull : Buff
    {
        [TunableComment("Range:  Mood value.  Description:  Mood value for conquered the bull at easy")]
        [Tunable]
        static int kConquerTheBullEasyMoodValue = 10;

        [TunableComment("Range:  Mood value.  Description:  Mood value for conquered the bull at Medium")]
        [Tunable]
        static int kConquerTheBullMediumMoodValue = 25;

        [TunableComment("Range:  Mood value.  Description:  Mood value for conquered the bull at Hard")]
        [Tunable]
        static int kConquerTheBullHardMoodValue = 40;


        public class BuffInstanceConqueredTheBull : BuffInstance
        {
            public BuffInstanceConqueredTheBull() { }
            public BuffInstanceConqueredTheBull(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            { }

            public override BuffInstance Clone()
            {
                // Copies only the base values through the four-argument constructor.
                return new BuffConqueredTheBull.BuffInstanceConqueredTheBull(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }
        }

        public BuffConqueredTheBull(BuffData info)
            : base(info)
        { }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceConqueredTheBull(this, this.BuffGuid, this.EffectValue,
                this.TimeoutSimMinutes);
        }

        /// <summary>
        /// The origin picks the mood value. Any origin outside the three cases changes nothing
        /// here, and base.OnAddition is not called.
        /// </summary>
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            Origin origin = bi.mBuffOrigin;

            switch (origin)
            {
                case Origin.FromConquerBullEasy:
                    {
                        bm.ChangeMoodValue(bi, kConquerTheBullEasyMoodValue);
                        break;
                    }
                case Origin.FromConquerBullMedium:
                    {
                        bm.ChangeMoodValue(bi, kConquerTheBullMediumMoodValue);
                        break;
                    }
                case Origin.FromConquerBullHard:
                    {
                        bm.ChangeMoodValue(bi, kConquerTheBullHardMoodValue);
                        break;
                    }
            }
        }

        /// <summary>
        /// A repeat win sets the new instance's mood value from the new origin, the same way
        /// OnAddition does.
        /// </summary>
        public override bool OnReAddition(BuffManager bm, BuffInstance existingBuff,
            BuffInstance newBuff, BuffNames guid, Origin origin, bool timeoutPaused)
        {
            Origin newOrigin = origin;

            switch (newOrigin)
            {
                case Origin.FromConquerBullEasy:
                    {
                        bm.ChangeMoodValue(newBuff, kConquerTheBullEasyMoodValue);
                        break;
                    }
                case Origin.FromConquerBullMedium:
                    {
                        bm.ChangeMoodValue(newBuff, kConquerTheBullMediumMoodValue);
                        break;
                    }
                case Origin.FromConquerBullHard:
                    {
                        bm.ChangeMoodValue(newBuff, kConquerTheBullHardMoodValue);
                        break;
                    }
            }
            // When the new value is not higher, the existing instance's origin goes to the base
            // instead of the new one. For example, a new value of 10 against an existing 40 gives
            // 10 <= 40, so the existing origin is kept; equal values also keep it.
            if (newBuff.mEffectValue <= existingBuff.mEffectValue)
            {
                origin = existingBuff.mBuffOrigin;
            }

            return (base.OnReAddition(bm, existingBuff, newBuff, guid, origin, timeoutPaused));
        }
    }

    #endregion

    #region Bee Attack Buff

    /// <summary>
    /// Bee attack: a repeating alarm keeps a panic interaction queued while the buff lasts, and
    /// each addition may also apply a bee sting.
    /// </summary>
    public class BuffBeeAttack : Buff
    {
        [TunableComment("Range:  0 - 100  Description:  Chance that the sim being attacked will gain the Bee Sting buff")]
        [Tunable]
        static int kBeeStingBuffChance = 75;

        [Tunable]
        [TunableComment("Description:  This is value will replace the mood modifier from the buffs.xls spreadsheet when the source of the Bee Sting buff is a Bee Attack")]
        static int kBeeStingMoodScore = -40;

        /// <summary>
        /// Callback object for the repeating alarm; it is marked Persistable, like the
        /// AlwaysPersisted alarm that holds its BeingAttacked method.
        /// </summary>
        [Persistable]
        internal class BeeAttackAlarmDelegate
        {
            private Sim mSim;
            private BuffInstanceBeeAttack mInstance;
            /// <summary>
            /// Set by OnRemoval. The next tick that finds no panic queued then disposes the
            /// instance instead of pushing a new panic.
            /// </summary>
            public bool FinalPanicLoop;

            public BeeAttackAlarmDelegate()
            { }
            public BeeAttackAlarmDelegate(Sim s, BuffInstanceBeeAttack instance)
            {
                mSim = s;
                mInstance = instance;
            }
            /// <summary>
            /// Runs once a Sim minute from the alarm and once directly from OnAddition, and does
            /// nothing while a panic interaction is already queued.
            /// </summary>
            public void BeingAttacked()
            {
                if (!mSim.InteractionQueue.HasInteractionOfType(Sim.BeeAttackPanic.Singleton))
                {
                    // This final pass through the LEAVE buff timeout callback is done so
                    // that the last of the triggers to clean up the buff interactions can be
                    // removed.  The trigger interactions only fail on leave when they actually
                    // get to run.  The buff callback performs a CancelAllInteractions when a buff
                    // times out, so this no-op interaction is pushed durring the running of the
                    // trigger and the buff interactions are canceled and finished on the next pass
                    // through this loop.
                    if (FinalPanicLoop)
                    {
                        // The instance's Dispose removes the alarm, so this tick is the last one.
                        mInstance.Dispose(mSim.BuffManager);
                        return;
                    }
                    // The panic targets the Sim itself at Fire priority and is pushed as a
                    // continuation.
                    InteractionInstance instance2 = Sim.BeeAttackPanic.Singleton.CreateInstance(mSim, mSim, 
						new InteractionPriority(InteractionPriorityLevel.Fire, (float)0f), false, true);
                    mSim.InteractionQueue.PushAsContinuation(instance2, true);
                }
            }
        }

        /// <summary>
        /// Instance that owns the alarm handle and its delegate; TimeoutOccurred is set only in
        /// OnTimeout.
        /// </summary>
        public class BuffInstanceBeeAttack : BuffInstance
        {
            internal BeeAttackAlarmDelegate BeingAttackedAlarmDelegate;

            public AlarmHandle BeingAttackedAlarmHandle;
            public bool TimeoutOccurred = false;

            public BuffInstanceBeeAttack() { }
            public BuffInstanceBeeAttack(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            { }

            public override BuffInstance Clone()
            {
                return new BuffBeeAttack.BuffInstanceBeeAttack(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }
            /// <summary>
            /// Removing the alarm here ends the panic loop; the delegate calls this on its final
            /// pass.
            /// </summary>
            public override void Dispose(BuffManager bm)
            {
                Sim actor = bm.Actor;
                actor.RemoveAlarm(this.BeingAttackedAlarmHandle);
                
				base.Dispose(bm);
            }
        }

        public BuffBeeAttack(BuffData info)
            : base(info)
        { }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceBeeAttack(this, this.BuffGuid, this.EffectValue,
                this.TimeoutSimMinutes);
        }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            // DO NOT add this buff to robots or mummies
            if (bm.Actor != null &&
                (bm.Actor.IsSimBot || bm.Actor.SimDescription.IsMummy))
                return false;

            return base.ShouldAdd(bm, axisEffected, moodValue);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            BuffInstanceBeeAttack instance = bi as BuffInstanceBeeAttack;

            BeeAttackAlarmDelegate beeDel = new BeeAttackAlarmDelegate(bm.Actor, instance);
            // First fires one Sim minute after addition and then repeats every minute, as an
            // AlwaysPersisted alarm.
            instance.BeingAttackedAlarmHandle = bm.Actor.AddAlarmRepeating(1, TimeUnit.Minutes, beeDel.BeingAttacked,
                1, TimeUnit.Minutes, "Push bee attack panic", AlarmType.AlwaysPersisted);
            instance.BeingAttackedAlarmDelegate = beeDel;

            // The sting is rolled on each addition. An existing BeeSting is removed first, so the
            // new one carries the -40 bee attack score and the FromBeingAttackedByBees origin.
            if (DoesStingOccur(bm.Actor) == true)
            {
                BuffInstance beeStingElement = bm.GetElement(BuffNames.BeeSting);
                if (beeStingElement != null)
                {

                    bm.RemoveElement(BuffNames.BeeSting);
                }

                bm.AddElement(BuffNames.BeeSting, kBeeStingMoodScore, Origin.FromBeingAttackedByBees);
            }

            EventTracker.SendEvent(EventTypeId.kAttackedByBees, bm.Actor);
            // Called at once so the first panic starts without waiting a minute for the alarm.
            beeDel.BeingAttacked();
        }

        /// <summary>
        /// Removal only flags the delegate and cancels queued panics. The alarm keeps running until
        /// its next tick sees no panic and disposes the instance; base.OnRemoval is not called.
        /// </summary>
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            BuffInstanceBeeAttack instance = bi as BuffInstanceBeeAttack;

            instance.BeingAttackedAlarmDelegate.FinalPanicLoop = true;

            bm.Actor.InteractionQueue.CancelInteractionByType(Sim.BeeAttackPanic.Singleton);
        }

        /// <summary>
        /// Only records that a timeout happened; nothing here stops the alarm.
        /// </summary>
        public override void OnTimeout(BuffManager bm, BuffInstance bi,
            OnTimeoutReasons reason)
        {
            Sim actor = bm.Actor;
            BuffInstanceBeeAttack instance = bi as BuffInstanceBeeAttack;
            instance.TimeoutOccurred = true;
        }

        /// <summary>
        /// Mummies and robots are never stung; every other Sim is stung if RandomChance succeeds
        /// with kBeeStingBuffChance, 75 by default.
        /// </summary>
        private bool DoesStingOccur(Sim actor)
        {
            if (actor.SimDescription != null && 
                (actor.SimDescription.IsMummy || actor.SimDescription.IsRobot))
                return false;
            else
                return RandomUtil.RandomChance(kBeeStingBuffChance);

        }
    }

    #endregion Bee Attack Buff

    #region Once Bitten Twice Shy Buff

    /// <summary>
    /// Lycanthropy moodlet: refused for the Grim Reaper and for any occult Sim, and turns a still
    /// non-occult Sim into a werewolf when it ends.
    /// </summary>
    public class BuffOnceBittenTwiceShy : Buff
    {
        public BuffOnceBittenTwiceShy(BuffData info)
            : base(info)
        { }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            // The occult check repeats here because the Sim may have gained an occult type while
            // the buff was active. Only a Sim still without one is made a werewolf and forced to
            // transform.
            if (bm.Actor.OccultManager.CurrentOccultTypes == OccultTypes.None)
            {
                bm.Actor.OccultManager.AddOccultType(OccultTypes.Werewolf, false, false, false);
                OccultWerewolf.ForceTransformation(bm.Actor);
            }
            base.OnRemoval(bm, bi);
        }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            // Sims serving as GrimReaper, and Sims with any occult type, are refused before the
            // base rule runs.
            if (bm.Actor.Service is GrimReaper || bm.Actor.OccultManager.CurrentOccultTypes != OccultTypes.None)
                return false;

            return base.ShouldAdd(bm, axisEffected, moodValue);
        }
    }
    #endregion
}
