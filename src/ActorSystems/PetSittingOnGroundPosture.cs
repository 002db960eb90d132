/*
 * Runs a pet's sitting-on-ground posture on a per-actor animation state machine. Construction
 * acquires the "pet_sitting_on_ground_idle" machine, enters "sitting_on_ground" and registers
 * ChooseIdle, so each entry into the persistent "idle" state picks a new clip and thought balloon.
 * A PostureSwitcher built from the tunable settings calls SwitchPosture, which queues a hidden
 * stand-up interaction; Idle resets that monitor, while OnExitPosture and DoReset stop it.
 * PetSitOnGround plays the sit-down clip and then assigns the actor's PetSittingOnGround posture,
 * and PetStandFromSittingOnGround calls Stand, which plays the stand-up clip and restores
 * standing.
 */
using System;
using System.Collections.Generic;

using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Socializing;

using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.SACS;

namespace Sims3.Gameplay.ActorSystems
{
	public class PetSittingOnGroundPosture : Posture
	{
		#region Constructors
        public PetSittingOnGroundPosture(Sim actor) : base(null)
        {
            // mActor has to be set before AcquireStateMachine, which reads it to acquire the
            // machine and bind actor "x".
            mActor = actor;
            AcquireStateMachine();

            mPostureSwitcher = new PostureSwitcher(mActor, this, kPostureSwitcherTuning);
            mPostureSwitcher.OnSwitchPosture += new PostureSwitcher.SwitchPostureCallback(SwitchPosture);
        }

        /// <summary>
        /// Leaves mActor, the state machine and the switcher unset.
        /// </summary>
        private PetSittingOnGroundPosture()
        {
        }
        #endregion

        #region Private methods
        private void AcquireStateMachine()
        {
            CurrentStateMachine = GetStateMachine(mActor);
            // The handler persists on this client, so every later entry into "idle" requested by
            // Idle runs ChooseIdle to set AnimationName.
            CurrentStateMachine.AddPersistentStateEnteredEventHandler("idle", new SacsEventHandler(ChooseIdle));
            CurrentStateMachine.EnterState("x", "sitting_on_ground");
        }

		private static StateMachineClient GetStateMachine(Sim s)
		{
			// The same setup serves both the long-lived posture machine and the short-lived
			// transition machines in Stand and SitOnGround, each bound to the sim as actor "x".
			StateMachineClient clientForSetup = StateMachineClient.Acquire(s.ObjectId, "pet_sitting_on_ground_idle", AnimationPriority.kAPDefault, false);
			clientForSetup.SetActor("x", s);
			return clientForSetup;
		}

        private void DisposeStateMachine()
        {
            // Clearing the field after disposal means a second call from Dispose, the finalizer or
            // DoReset does nothing.
            if (CurrentStateMachine != null)
            {
                CurrentStateMachine.Dispose();
                CurrentStateMachine = null;
            }
        }
        #endregion

        #region IDisposable Members

        ~PetSittingOnGroundPosture() { Dispose(true); }

        public void Dispose() { Dispose(false); }

        /// <summary>
        /// The finalizer passes true and skips SuppressFinalize; the public Dispose passes false
        /// and suppresses finalization because the machine is already released.
        /// </summary>
        void Dispose(bool fromDtor)
        {
            DisposeStateMachine();
            
            if (!fromDtor)
                GC.SuppressFinalize(this);
        }
        #endregion

        #region Overrides of Postures
        /// <summary>
        /// Enter the current posture and play the idle behavior.
        /// </summary>
        public override BridgeOrigin Idle() 
        {
            base.Idle();
            this.mPostureSwitcher.ResetMonitor();

            // PersistStateUntilExplicitlyReset keeps the machine in "idle", and PreemptDriver lets
            // this request take over the current driver; each entry into the state fires
            // ChooseIdle.
            this.CurrentStateMachine.RequestState(true, "x", "idle",
                DriverRequestFlags.PersistStateUntilExplicitlyReset |
                DriverRequestFlags.PreemptDriver);

            return new BridgeOrigin(CurrentStateMachine, "x", true, new string[] { "sitting_on_ground" });
        }

        public void ChooseIdle(StateMachineClient smc, IEvent evt)
        {
            string idle;
            ProductVersion version;
            object thoughtBalloonKey;
            ThoughtBalloonAxis axis;
            bool silent;
            // Chooses from the pet sitting idle list for this posture's script posture and returns
            // the clip, balloon key and axis, and product version.
            GetNextPostureIdle(mActor, GetSacsPostureParameter(), IdleManager.sPetSittingOnGroundIdleAnimations, out idle, out thoughtBalloonKey, out axis, out silent, out version);
            // The balloon is shown even when no clip is chosen.
            mActor.DisplayIdleThoughtBalloon(thoughtBalloonKey, axis, ThoughtBalloonPriority.Low, false);

            // With no clip returned, AnimationName and the product version are left unchanged.
            if (!string.IsNullOrEmpty(idle))
            {
                smc.SetParameter("AnimationName", idle);
                smc.SetProductVersion(version);
            }
        }

        private void SwitchPosture()
        {
            // The callback never stands the pet directly; it only queues the hidden transition so
            // it runs through the actor's interaction queue.
            mActor.InteractionQueue.Add(GetStandingTransition());
        }

		/// <summary>
        /// Play the stand-up-from-sitting-on-ground anim, and switch the sim's posture
        /// back to 'standing'.
		/// </summary>
		public bool Stand()
		{
            // Stand uses its own temporary machine rather than CurrentStateMachine: the clip is
            // made non-interruptible at idle-max priority, "sit_up_from_ground" is entered and
            // "exit" requested, then that machine is disposed.
            mActor.OverlayComponent.StopAllOverlays();

            AnimationUtil.SetClipInterruptible(mActor, AnimationPriority.kAPIdleMax, false);
			StateMachineClient smc = GetStateMachine(mActor);
			smc.EnterState("x", "sit_up_from_ground");
			smc.RequestState("x", "exit");
			smc.Dispose();

			// Posture changes only after the clip; the result is false if the sim has gained an
			// exit reason.
			mActor.Posture = mActor.Standing;
			return !mActor.HasExitReason();
		}

        /// <summary>
        /// Play the sit-down-on-ground anim.
        /// </summary>
        public static void SitOnGround(Sim s)
        {
            // Same one-shot pattern as Stand, run by PetSitOnGround before the posture itself is
            // assigned.
            s.OverlayComponent.StopAllOverlays();

            AnimationUtil.SetClipInterruptible(s, AnimationPriority.kAPIdleMax, false);
			StateMachineClient smc = GetStateMachine(s);
			smc.EnterState("x", "sit_on_ground");
			smc.RequestState("x", "exit");
			smc.Dispose();
        }

        public override void OnExitPosture()
        {
            // The switcher is stopped before the base exit, so it stops monitoring once the
            // posture is left.
            this.mPostureSwitcher.StopMonitoring();
            base.OnExitPosture();
        }

        protected override void PopulateInteractions()
        {
        }

        public override IGameObject Container
        {
            get { return mActor; }
        }

        public override bool ReactionAllowed()
        {
            return true;
        }

        public override String Name
		{
			get
			{
				return Localization.LocalizeString("Gameplay/Actors/Postures:PetSittingOnGround");
			}
		}

		public override bool Implicit
		{
			get
			{
                return true;
			}
		}

		public override bool PerformIdleLogic
		{
			get
			{
				return true;
			}
		}

		public override float Satisfaction(Autonomy.CommodityKind condition, IGameObject target)
        {
            // Returns 1 for SittingOnGround and 0 for every other commodity.
            switch (condition)
            {
                case Sims3.Gameplay.Autonomy.CommodityKind.SittingOnGround:
                    return 1.0f;
            }

            return 0.0f;
        }

        public override InteractionInstance GetStandingTransition()
		{
			// Built directly rather than through autonomy: the actor is both actor and target, at
			// its inherited priority, and the instance is hidden.
			PetStandFromSittingOnGround pasog = new PetStandFromSittingOnGround();

			InteractionObjectPair iop = new InteractionObjectPair(PetStandFromSittingOnGround.Singleton, mActor);
            InteractionInstanceParameters parms = new InteractionInstanceParameters(iop, mActor,
                                                                                    mActor.InheritedPriority(),
                                                                                    false, false);
            pasog.Init(ref parms);
            pasog.Hidden = true;

            return pasog;
        }

		public override ScriptPosture GetSacsPostureParameter()
		{
			return ScriptPosture.kPetSittingOnGround;
		}

		public override void Shoo(bool yield, List<Sim> shooedSims)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public override Posture OnReset(IGameObject objectBeingReset)
		{
			// Whatever object is being reset, the pet falls back to its standing posture.
			return mActor.Standing;
		}

        public void DoReset()
        {
            DisposeStateMachine();
            // A new machine is acquired only when the actor's object is still valid; the switcher
            // is stopped in both cases.
            if (Sims3.SimIFace.Objects.IsValid(mActor.ObjectId))
            {
                AcquireStateMachine();
            }
            mPostureSwitcher.StopMonitoring();
        }
        #endregion

        #region Rules

        /// <summary> Reaction overlays are always allowed </summary>
        public override bool AllowsReactionOverlay()
        {
            return true;
        }

        /// <summary> Normal socials are always allowed </summary>
        public override bool AllowsNormalSocials()
        {
            return true;
        }

        /// <summary> Routing while sitting on ground is never allowed. </summary>
        public override bool AllowsRouting()
        {
            return false;
        }
        #endregion

        #region Scheduled Idle Animations
        public override void PlayScheduledIdle(IdleAnimationData idleAnimData, string jazzStateNamePrefix, bool isDistressIdle)
		{
			// Only buff idles are played; other idle data, the state-name prefix and the distress
			// flag are ignored.
			BuffIdleAnimationData buffAnimData = idleAnimData as BuffIdleAnimationData;
			if (buffAnimData != null)
			{
				ProductVersion productVersion;
				string clipForPosture = mActor.IdleManager.GetBuffIdleClipForPosture(buffAnimData.BuffInstance.BuffGuid, GetSacsPostureParameter(), out productVersion);
				if (!string.IsNullOrEmpty(clipForPosture))
				{
					CurrentStateMachine.SetProductVersion(productVersion);
					CurrentStateMachine.SetParameter("AnimationName", clipForPosture);
					// "CustomIdle" plays the clip just stored in AnimationName, using the buff's
					// product version.
					CurrentStateMachine.RequestState("x", "CustomIdle");
				}
            }
		}
		#endregion

		#region Nested/Inner classes and Structs

		/// <summary>
		/// Version of the StandFromSittingOnGround interaction for Pets.
		/// </summary>
		public sealed class PetStandFromSittingOnGround : Interaction<Sim, Sim>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, Sim, PetStandFromSittingOnGround>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Passes when the actor's current posture satisfies SittingOnGround for the
                    // target.
                    return a.Posture != null && a.Posture.Satisfies(Sims3.Gameplay.Autonomy.CommodityKind.SittingOnGround, target);
                }
            }

			protected override bool Run()
			{
				PetSittingOnGroundPosture posture = Actor.Posture as PetSittingOnGroundPosture;
				// Returns false without animating when the actor is not in this posture.
				return posture != null && posture.Stand();
			}
		}

		/// <summary>
		/// Version of the SitOnGround interaction for Pets.
		/// </summary>
		public sealed class PetSitOnGround : Interaction<Sim, Sim>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, Sim, PetSitOnGround>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Offered only to autonomy, only as a self-targeted interaction, and only when
                    // the current posture does not already satisfy SittingOnGround, so a seated
                    // pet is not sat down again.
                    return isAutonomous && a.Posture != null && !a.Posture.Satisfies(Sims3.Gameplay.Autonomy.CommodityKind.SittingOnGround, a) && a == target;
                }
            }

			protected override bool Run()
			{
                PetSittingOnGroundPosture.SitOnGround(Actor);
                // The posture is assigned after the sit-down clip has played.
                Actor.Posture = Actor.PetSittingOnGround;
				return true;
			}
		}
		#endregion

		#region Fields & Properties
		/// <summary>
		/// Static, so every instance hands the same tuning to its own PostureSwitcher.
		/// </summary>
		[Tunable]
		[TunableComment("Pets will switch back to the standing posture based on these tunable values.")]
		private static PostureSwitcherTuning kPostureSwitcherTuning = new PostureSwitcherTuning();

        protected Sim mActor;

        private PostureSwitcher mPostureSwitcher;
        #endregion
	}
}
