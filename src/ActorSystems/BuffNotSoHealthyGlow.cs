/*
 * Gives a Sim glow effects and repeated chances to faint while the buff lasts. On addition it
 * removes the Cloudy, Giddy and LightningMagnet buffs. It stores the Sim in the instance and
 * starts an alarm whose handler, DoFaint, rolls a chance, may queue the Faint interaction, and
 * then schedules itself again. It also attaches one effect to each of nine body slots. Timeout
 * stops the effects. Removal does the same and then calls Dispose, which also cancels the alarm.
 * Faint places a hidden sleeping jig behind the Sim, plays the faint animation and destroys the
 * jig, with Cleanup covering early exits.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Environment;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Services;
using Sims3.UI;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffNotSoHealthyGlow : Buff
    {
        /// <summary>
        /// Sim minutes between fainting rolls, both for the first alarm and for each rescheduled
        /// one.
        /// </summary>
        [Tunable, TunableComment("Range: Sim minutes:  How often in sim minutes Sim will faint - QRT.")]
        private static float kTimeTilNextFaint = 30f;

        /// <summary>
        /// Chance per roll. At 50, about every other alarm tick queues a faint.
        /// </summary>
        [Tunable, TunableComment("Percentage: 0-100 Description:  Percentage chance of fainting - QRT.")]
        private static float kPercentageChanceOfFainting = 50f;

        /// <summary>
        /// Must equal the lengths of mGlowFx and mGlowFxSlots, because the loops index both arrays
        /// with it.
        /// </summary>
        public const int kNumberFxSlots = 9;


        public class BuffInstanceNotSoHealthyGlow : BuffInstance
        {
            /// <summary>
            /// Set in OnAddition. DoFaint uses it to queue the interaction and manage the alarm.
            /// </summary>
            public Sim mSim;
            /// <summary>
            /// kInvalidHandle means no alarm is pending. Dispose resets the handle to this value
            /// after removing the alarm.
            /// </summary>
            public AlarmHandle mFaintAlarm = AlarmHandle.kInvalidHandle;
            /// <summary>
            /// Indexed in step with mGlowFxSlots. A null entry means that slot has no running
            /// effect.
            /// </summary>
            public VisualEffect[] mGlowFx = new VisualEffect[kNumberFxSlots];
            /// <summary>
            /// Order matters: OnAddition gives indices 0-4 the large effect and indices 5-8 the
            /// small one.
            /// </summary>
            public Slot[] mGlowFxSlots = new Slot[]
            {
                Sim.FXJoints.Head, 
                Sim.FXJoints.Spine2, 
                Sim.FXJoints.LeftThigh, 
                Sim.FXJoints.RightThigh,
                Sim.FXJoints.Pelvis,
                Sim.FXJoints.LeftUpperArm,
                Sim.FXJoints.RightUpperArm,
                Sim.FXJoints.LeftCalf,
                Sim.FXJoints.RightCalf
            };

            private BuffInstanceNotSoHealthyGlow()
            {
            }
            public BuffInstanceNotSoHealthyGlow(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            /// <summary>
            /// Only the Sim is copied. The clone starts with an invalid alarm handle and an empty
            /// effect array.
            /// </summary>
            public override BuffInstance Clone()
            {
                BuffInstanceNotSoHealthyGlow buffInstance = new BuffInstanceNotSoHealthyGlow(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
                buffInstance.mSim = mSim;
                return buffInstance;
            }

            // Public Methods
            public override void Dispose(BuffManager bm)
            {
                // Cancelling the alarm here is what stops the DoFaint cycle, since DoFaint always
                // reschedules itself.
                if (mFaintAlarm != AlarmHandle.kInvalidHandle)
                {
                    bm.Actor.RemoveAlarm(mFaintAlarm);
                    mFaintAlarm = AlarmHandle.kInvalidHandle;
                }

                for (int i = 0; i < kNumberFxSlots; i++)
                {
                    if (mGlowFx[i] != null)
                    {
                        mGlowFx[i].Stop(VisualEffect.TransitionType.HardTransition);
                        mGlowFx[i].Dispose();
                        mGlowFx[i] = null;
                    }
                }
            }

            /// <summary>
            /// Runs on each alarm tick. The old handle is removed and a new alarm is added, so
            /// exactly one pending alarm is tracked in mFaintAlarm.
            /// </summary>
            public void DoFaint()
            {
                if (RandomUtil.RandomChance(PercentageChanceOfFainting))
                {
                    // Queues Faint with the Sim as both actor and target at autonomous priority.
                    // Definition.Test accepts only the case where actor and target are the same.
                    mSim.InteractionQueue.AddNext(BuffNotSoHealthyGlow.Faint.Singleton.CreateInstance(mSim, mSim, new InteractionPriority(InteractionPriorityLevel.Autonomous), true, false));
                }

                mSim.RemoveAlarm(mFaintAlarm);

                mFaintAlarm = mSim.AddAlarm(TimeTilNextFaint, TimeUnit.Minutes, DoFaint, "Buff Not So Healthy Glow: Time until next faint", AlarmType.DeleteOnReset);
            }
        }


        // Public Properties
        public static float TimeTilNextFaint
        {
            get { return kTimeTilNextFaint; }
        }

        public static float PercentageChanceOfFainting
        {
            get { return kPercentageChanceOfFainting; }
        }
        
        
        // Constructor
        public BuffNotSoHealthyGlow(BuffData info)
            : base(info)
        {            
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceNotSoHealthyGlow(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        // Public Methods
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // These three buffs are removed before setup, so none of them remains alongside this
            // one.
            bm.RemoveElement(BuffNames.Cloudy);
            bm.RemoveElement(BuffNames.Giddy);
            bm.RemoveElement(BuffNames.LightningMagnet);

            BuffInstanceNotSoHealthyGlow instance = bi as BuffInstanceNotSoHealthyGlow;

            if (instance != null)
            {
                // Setup the refrences
                instance.mSim = bm.Actor;

                // Setup an alarm to trigger an event that will cause the sim to faint every so often
                instance.mFaintAlarm = instance.mSim.AddAlarm(TimeTilNextFaint, TimeUnit.Minutes, instance.DoFaint, "Buff Not So Healthy Glow: Time until next faint", AlarmType.DeleteOnReset);
            }

            // Setup VFX              
            string name = "ep11BuffHealthyGlowLrg_main";

            for (int i = 0; i < kNumberFxSlots; i++)
            {
                // Indices 0-4 keep the large effect name, and indices 5-8 switch to the smaller
                // one.
                if (i > 4)
                {
                    name = "ep11BuffHealthyGlow_main";
                }

                instance.mGlowFx[i] = VisualEffect.Create(name);
                // Each effect is attached to the Sim at the matching slot and started right away.
                instance.mGlowFx[i].ParentTo(bm.Actor, instance.mGlowFxSlots[i]);
                instance.mGlowFx[i].Start();
            }
        }

        /// <summary>
        /// OnTimeout stops and disposes the effects, then Dispose cancels the alarm. Dispose's own
        /// effect loop then finds every entry already null.
        /// </summary>
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            OnTimeout(bm, bi, Buff.OnTimeoutReasons.kBuffTimedOut);
            bi.Dispose(bm);
        }

        /// <summary>
        /// Only the effects are stopped here. The fainting alarm keeps running until Dispose
        /// removes it.
        /// </summary>
        public override void OnTimeout(BuffManager bm, BuffInstance bi, OnTimeoutReasons reason)
        {
            BuffInstanceNotSoHealthyGlow instance = bi as BuffInstanceNotSoHealthyGlow;

            for (int i = 0; i < kNumberFxSlots; i++)
            {
                if (instance.mGlowFx[i] != null)
                {
                    instance.mGlowFx[i].Stop(VisualEffect.TransitionType.HardTransition);
                    instance.mGlowFx[i].Dispose();
                    instance.mGlowFx[i] = null;
                }
            }
        }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            // Toddlers and younger Sims never receive this buff. For everyone else the base rule
            // decides.
            if (bm.Actor.SimDescription.ToddlerOrBelow) return false;

            return base.ShouldAdd(bm, axisEffected, moodValue);
        }

        public class Faint : Interaction<Sim, Sim>
        {
            // Static Members
            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : SoloSimInteractionDefinition<Faint>
            {
                private const string sLocalizationKey = "Gameplay/ActorSystems/BuffNotSoHealthyGlow";

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return LocalizeString("Faint");
                }

                /// <summary>
                /// Passes only for a self-targeted, autonomous run, which is how DoFaint queues it.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (a == target) return isAutonomous;

                    return false;
                }

                /// <summary>
                /// Builds the key by appending name to the BuffNotSoHealthyGlow prefix.
                /// </summary>
                private static string LocalizeString(string name, params object[] parameters)
                {
                    return Localization.LocalizeString("Gameplay/ActorSystems/BuffNotSoHealthyGlow:" + name, parameters);
                }
            }

            // Private Members
            SocialJigOnePerson mJig;

            // Methods
            protected override bool Run()
            {
                // If the jig cannot be created, Run returns false before StandardEntry, so the Sim
                // never enters the animation.
                mJig = GlobalFunctions.CreateObjectOutOfWorld("SleepingJig") as SocialJigOnePerson;

                if (mJig == null)
                {
                    return false;
                }

                // Teens and older use the adult footprint, and younger Sims use the child one, so
                // the placement check matches the Sim's size.
                if (Actor.SimDescription.TeenOrAbove)
                {
                    mJig.EnableFootprint("adultShape");
                    mJig.DisableFootprint("childShape");
                }
                else
                {
                    mJig.DisableFootprint("adultShape");
                    mJig.EnableFootprint("childShape");
                }

                mJig.RegisterParticipants(Actor, null);

                mJig.AddToWorld();

                // The jig is made fully transparent, so it is used only for placement.
                mJig.SetOpacity(0, 0);

                // The search starts 0.3 units behind the Sim, facing the same way as the Sim.
                Vector3 position = Actor.Position - (Actor.ForwardVector * 0.3f);
                Vector3 forward = Actor.ForwardVector;

                // If no spot is found, Run returns false with mJig still set, so Cleanup destroys
                // it.
                if (GlobalFunctions.FindGoodLocationNearby(mJig, ref position, ref forward))
                {
                    mJig.SetPosition(position);
                    mJig.SetForward(forward);
                }
                else
                {
                    return false;
                }

                StandardEntry();

                // The Sim enters the NotSoHealthyGlowFaint state machine at "Enter" as actor "x".
                // AnimateSim then runs it through to "Exit".
                EnterStateMachine("NotSoHealthyGlowFaint", "Enter", "x");

                AnimateSim("Exit");

                // Destroyed before StandardExit; mJig is cleared so Cleanup only destroys it if
                // Run stopped early.
                mJig.Destroy();
                mJig = null;

                StandardExit();

                return true;
            }

            /// <summary>
            /// Destroys the jig only if Run left before clearing mJig, for example after a failed
            /// placement.
            /// </summary>
            public override void Cleanup()
            {
                if (mJig != null)
                {
                    mJig.Destroy();
                    mJig = null;
                }
            }
        }
    }
}
