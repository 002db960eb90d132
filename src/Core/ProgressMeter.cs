/*
 * Drives the liquid-filled meter shown for a Sim while an activity progresses. The static Show
 * helpers create a meter only when sim.ProgressMeter is empty and then update it, Update helpers
 * change only an existing meter, and Hide and Cleanup destroy it and clear that reference. Each
 * meter opens and exits through a state machine acquired for the Sim, raises its liquid by moving
 * one bone, and starts or swaps glow effects when the state machine fires its script events or the
 * glow type changes. Show and Update do nothing while Cheats.sHeadlineEffectsHidden is set.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using static Sims3.SimIFace.Simulator;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Interfaces;
using Sims3.UI;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;

namespace Sims3.Gameplay.Core
{
    public class ProgressMeter : GameObject, INotHauntable
    {
        /// <summary>
        /// Name of the bone whose vertical offset shows the liquid level; both MoveBones overloads
        /// position it.
        /// </summary>
        private const string kBoneName = "_capsule_liquid_increases_";
        /// <summary>
        /// Highest y offset of that bone, used to normalize progress and as the target of the timed
        /// fill.
        /// </summary>
        private const float kMaxFluidHeight = 0.29f;

        #region Enums
        public enum GlowType
        {
            None,
            Weak,
            Strong
        }
        #endregion Enums

        #region Fields
        StateMachineClient mSmc;
        VisualEffect mGlowFx;
        VisualEffect mProgressBarFx;
        /// <summary>
        /// Glow type currently shown; StartGlow reads it, and Update compares against it to decide
        /// whether to swap effects.
        /// </summary>
        GlowType mCurrentGlowType = GlowType.None;
        /// <summary>
        /// Set at the end of ShowMeter and read by StartGlow for the vampire check and by HideMeter
        /// for the filled effect.
        /// </summary>
        Sim mSim = null;
        /// <summary>
        /// Interaction the Sim was running when the meter opened; CleanupProgressMeter removes the
        /// meter only when this same interaction is being cleaned up.
        /// </summary>
        InteractionInstance mOwnerInteraction = null;
        #endregion Fields

        #region Methods

        #region Constructors
        public ProgressMeter() : base()
        {
            return;
        }
        #endregion Constructors

        #region Progress Meter functions
        public static void ShowProgressMeter(Sim sim, float currentProgress, GlowType glowType)
        {
            // Through this overload NPC Sims get no meter.
            ShowProgressMeter(sim, currentProgress, glowType, false);
        }
        public static void ShowProgressMeter(Sim sim, float currentProgress, GlowType glowType, bool showEvenIfNPC)
        {
            // Player Sims always pass; NPCs pass only when showEvenIfNPC is true.
            if (!sim.IsNPC || showEvenIfNPC)
            {
                ShowProgressMeterBase(sim, currentProgress, glowType, null);
            }
        }
        public static void ShowProgressMeterBase(Sim sim, float currentProgress, GlowType glowType, string customClass)
        {
            if (Cheats.sHeadlineEffectsHidden)
            {
                return;
            }
            // A meter is created only when the Sim has none; later calls go straight to the Update
            // below and just move the liquid and glow.
            if (sim.ProgressMeter == null)
            {
                ProgressMeter progressMeter;
                if (string.IsNullOrEmpty(customClass))
                {
                    // Created out of the world; ShowMeter then hands it to the Sim's state machine
                    // as the SkillMeter actor.
                    progressMeter = (GlobalFunctions.CreateObject("ProgressMeter", Vector3.OutOfWorld, 1, Vector3.UnitZ) as ProgressMeter);
                }
                else
                {
                    // A non-empty customClass is passed through to CreateObject as an extra
                    // argument.
                    progressMeter = (GlobalFunctions.CreateObject("ProgressMeter", Vector3.OutOfWorld, 1, Vector3.UnitZ, customClass, null) as ProgressMeter);
                }
                // Set before ShowMeter so the glow later started by the state machine's event uses
                // it, and so the Update below sees no change and does not restart the glow.
                progressMeter.mCurrentGlowType = glowType;
                progressMeter.ShowMeter(sim);
                sim.ProgressMeter = progressMeter;
            }

            sim.ProgressMeter.Update(currentProgress, glowType);
        }
        public static void ShowProgressMeter(Sim sim, float currentProgress, GlowType glowType, float timeToComplete)
        {
            //Bot Sims without the required trait chip get no meter
            if (sim.IsEP11Bot && sim.SimDescription != null
            && sim.SimDescription.TraitChipManager != null && !sim.SimDescription.TraitChipManager.HasElement(7ul))
            {
                return;
            }
            // Unlike the other Show overloads, this one never shows a meter for NPCs and takes no
            // custom class.
            if (Cheats.sHeadlineEffectsHidden || sim.IsNPC)
            {
                return;
            }
            if (sim.ProgressMeter == null)
            {
                ProgressMeter progressMeter = (GlobalFunctions.CreateObject("ProgressMeter", Vector3.OutOfWorld, 1, Vector3.UnitZ) as ProgressMeter);
                progressMeter.mCurrentGlowType = glowType;
                progressMeter.ShowMeter(sim);
                sim.ProgressMeter = progressMeter;
            }

            sim.ProgressMeter.Update(currentProgress, glowType);
            // Runs after Update, whose MoveBones already set the level; this pass sets it again
            // and then animates the liquid up to full over timeToComplete.
            sim.ProgressMeter.MoveBones(currentProgress, timeToComplete);
        }
        public static void UpdateProgressMeter(Sim sim, float currentProgress, GlowType glowType)
        {
            UpdateProgressMeter(sim, currentProgress, glowType, false);
        }
        public static void UpdateProgressMeter(Sim sim, float currentProgress, GlowType glowType, bool updateEvenIfNPC)
        {
            if (updateEvenIfNPC || !(sim.IsNPC))
            {
                UpdateProgressMeterBase(sim, currentProgress, glowType);
            }
        }
        public static void UpdateProgressMeterBase(Sim sim, float currentProgress, GlowType glowType)
        {
            if (Cheats.sHeadlineEffectsHidden)
            {
                return;
            }
            // Update never creates a meter; with none shown the call does nothing.
            if (sim.ProgressMeter == null)
            {
                return;
            }
            sim.ProgressMeter.Update(currentProgress, glowType);
        }
        public static void HideProgressMeter(Sim sim, bool playFilledEffect)
        {
            if (sim.ProgressMeter != null)
            {	//turn off progress bar
                sim.ProgressMeter.HideMeter(playFilledEffect);
                // HideMeter destroys this meter, and clearing the reference lets the next Show
                // call create a fresh one.
                sim.ProgressMeter = null;
            }
        }
        public static void CleanupProgressMeter(Sim sim, InteractionInstance instBeingCleaned)
        {
            if (sim == null)
            {
                return;
            }
            ProgressMeter progressMeter = sim.ProgressMeter;
            // A CelebrityImpressProgressMeter is skipped here whatever interaction owns it.
            if (progressMeter != null && !(progressMeter is CelebrityImpressProgressMeter))
            {
                // Cleaning up an interaction other than the one current at open time leaves the
                // meter showing.
                if (progressMeter.mOwnerInteraction == instBeingCleaned)
                {	//turn off progress bar
                    progressMeter.HideMeter(false);
                    sim.ProgressMeter = null;
                }
            }
        }
        public override void Dispose()
        {
            mSim = null;
            if (mGlowFx != null)
            {
                mGlowFx.Dispose();
                mGlowFx = null;
            }
            if (mProgressBarFx != null)
            {
                // The bar effect is stopped before disposal; each effect field is nulled so a
                // later StopGlow or Dispose skips it.
                mProgressBarFx.Stop();
                mProgressBarFx.Dispose();
                mProgressBarFx = null;
            }

            base.Dispose();
        }

        //show the meter
        void ShowMeter(Sim sim)
        {
            // Recorded for CleanupProgressMeter and for the Homework check in StartGlow.
            mOwnerInteraction = sim.CurrentInteraction;

            // Created on this object before the state machine runs; MoveBones later sets bone
            // positions on the same ObjectId.
            Animation.CreateTransformController(ObjectId);
            mSmc = StateMachineClient.Acquire(sim, "SkillMeter");
            mSmc.SetActor("x", sim);
            mSmc.SetActor("SkillMeter", this);
            mSmc.EnterState("SkillMeter", "Enter");
            // The glow is not started here: StartGlow and StopGlow each run once, when the state
            // machine fires the matching script events.
            mSmc.AddOneShotScriptEventHandler(100u, new SacsEventHandler(StartGlow));
            mSmc.AddOneShotScriptEventHandler(101u, new SacsEventHandler(StopGlow));
            mSmc.RequestState(false, "SkillMeter", "Open");
            // StartGlow reads mSim.SimDescription, so any glow start must come after this
            // assignment.
            mSim = sim;

        }
        void StartGlow(StateMachineClient sender, IEvent evt)
        {
            // GlowType.None creates no effect, leaving mGlowFx as it was.
            switch (mCurrentGlowType)
            {
                case GlowType.Strong:
                    mGlowFx = VisualEffect.Create("progressMeterGlowStrong");
                    break;
                case GlowType.Weak:
                    mGlowFx = VisualEffect.Create("progressMeterGlowWeak");
                    break;
            }
            if (mGlowFx != null)
            {
                // The glow and the vampire bar are both parented to the same slot on the meter
                // object.
                mGlowFx.ParentTo(this, (Slot)831137836u);
                mGlowFx.Start();
            }
            // The extra bar appears only for vampire Sims whose owning interaction targets
            // Homework, and only if one is not already running.
            if (mProgressBarFx == null && mSim.SimDescription.IsVampire
            && mOwnerInteraction != null && mOwnerInteraction.Target is Homework)
            {
                mProgressBarFx = VisualEffect.Create("ep3VampireSkillBar");
                mProgressBarFx.ParentTo(this, (Slot)831137836u);
                mProgressBarFx.Start();
            }
        }
        void StopGlow(StateMachineClient sender, IEvent evt)
        {
            // Removes both the glow and the vampire bar; when Update calls this, StartGlow may
            // recreate the bar right after.
            if (mGlowFx != null)
            {
                mGlowFx.Stop();
                mGlowFx.Dispose();
                mGlowFx = null;
            }
            if (mProgressBarFx != null)
            {
                mProgressBarFx.Stop();
                mProgressBarFx.Dispose();
                mProgressBarFx = null;
            }
        }
        //Hide the meter
        public void HideMeter(bool playFilledEffect)
        {
            if (playFilledEffect)
            {
                // Plays a one-shot effect at the Sim's right carry slot before the meter closes.
                VisualEffect.FireOneShotEffect("progressMeterGlowGrow", mSim, Sim.ContainmentSlots.RightCarry, VisualEffect.TransitionType.SoftTransition);
            }
            // The exit request is skipped if the state machine is no longer valid; the object is
            // destroyed either way.
            if (mSmc.IsValid)
            {
                mSmc.RequestState(false, "SkillMeter", "Exit");
            }

            Destroy();
        }

        //Update the meter
        public void Update(float currentProgress, GlowType glowType)
        {
            // The level moves on every call, but effects are rebuilt only on a change of glow
            // type: Weak to Strong stops the weak glow and starts the strong one, while Strong to
            // None stops it and starts nothing.
            MoveBones(currentProgress);
            if (mCurrentGlowType != glowType)
            {
                StopGlow(null, null);
                mCurrentGlowType = glowType;
                StartGlow(null, null);
            }
        }

        void MoveBones(float currentProgress)
        {
            // NormalizeProgress rewrites currentProgress in place using kMaxFluidHeight; the
            // result becomes the bone's y offset, applied with a duration of 0 so it jumps there.
            SkillMeter.NormalizeProgress(ref currentProgress, kMaxFluidHeight);

            Vector3 position = new Vector3(0, currentProgress, 0);
            Animation.SetBonePosition(ObjectId, kBoneName, position, 0);
        }
        void MoveBones(float currentProgress, float timeToComplete)
        {
            SkillMeter.NormalizeProgress(ref currentProgress, kMaxFluidHeight);

            Vector3 position = new Vector3(0, currentProgress, 0);
            Animation.SetBonePosition(ObjectId, kBoneName, position, 0);

            // Same bone, new target: after jumping to the current level, the liquid moves from
            // there to 0.29 over timeToComplete.
            position.y = kMaxFluidHeight;
            Animation.SetBonePosition(ObjectId, kBoneName, position, timeToComplete);
        }

        #endregion Progress Meter functions

        //Occurs when the resources for the object are being imported
        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            // Reads nothing from the reader and returns false.
            return false;
        }

        //Occurs when we reset the object
        protected override void DoReset(GameObject.ResetInformation resetInformation)
        {
            // A reset destroys the meter instead of restoring it.
            Destroy();
        }
        #endregion Methods	
    }
}
