/*
 * Keeps a pet sitting or lying on a surface object such as a counter, sofa or bed, or on the floor
 * through a temporary jig, as a Posture driven by a jazz state machine. The constructor registers
 * persistent state-entered handlers, so entering the Idle or Idle Lay Down state sets
 * mIsLayingDown and the idle animation parameters. For cats and little dogs it can also create a
 * PostureSwitcher that queues a hidden SwitchIdlePose to toggle between those two states.
 * LayDownHere builds a floor jig, routes to it and installs this posture, and ExitLayDown plays
 * Exit and pops it. PetOnSurface and its B side run a social in which a sim pets the pet where it
 * sits. Helper jigs that reserve landing footprints, and a bed jig, are created during jumps and
 * destroyed in UnreserveFootprints and OnExitPosture.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Seating;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using System.Collections.Generic;

namespace Sims3.Gameplay.ActorSystems
{
	/// <summary>
	/// Posture for one pet on one container. mIsLayingDown is the single flag that decides between
	/// the sitting and lying idles, Satisfaction scores and standing transitions.
	/// </summary>
	public class PetSurfacePosture : Posture
	{
		/// <summary>
		/// State returned as the bridge origin by Idle and animated by LayDownHere.Run right after
		/// Enter. The constructor also hooks the literal "Sit" state, which carries the same name,
		/// to stop overlays.
		/// </summary>
		public static readonly string kJazzStateBridgeOrigin = "Sit";

		/// <summary>
		/// Requested by Idle, ForceSitPosition and SwitchIdlePose when the pet should sit. Entering
		/// it runs OnIdleStateEntered, which clears mIsLayingDown.
		/// </summary>
		public static readonly string kJazzStateIdle = "Idle";

		/// <summary>
		/// Requested when the pet should lie down. Entering it runs OnLayDownStateEntered, which
		/// sets mIsLayingDown.
		/// </summary>
		public static readonly string kJazzStateLayDown = "Idle Lay Down";

		public static readonly string kJazzStateSleep = "Loop Sleep";

		public static readonly string kJazzStateNightmare = "Loop Nightmare";

		public static readonly string kJazzStateStretch = "Stretch";

		public static readonly string kJazzStateSleepBack = "Loop Sleep Back";

		/// <summary>
		/// Hash of the pathing footprint on each helper jig. ReserveLandingFootprints disables it
		/// on creation and PushSimsFromLandingFootprints enables it to clear other sims.
		/// </summary>
		public static readonly uint kLandingJigPathingFootprintHash = ResourceUtils.HashString32("catSurfaceGeneric_ftp_placementPathingShape");

		/// <summary>
		/// Energy gained per sim hour, read by GetPostureMotiveDecayUpdate. For example, 5 per hour
		/// over 0.5 hours gives 2.5, or more with the HyperPet multiplier.
		/// </summary>
		[Tunable]
		[TunableComment("Range: Positive floats.  Description: Increase in Energy per sim hour while pet is sitting on a surface.")]
		private static float kEnergyGainPerHour = 5f;

		/// <summary>
		/// Length in sim minutes of the window that starts at mPreferSurfacePostureTimeStamp.
		/// Inside it, GetAutonomyScoreMultiplierForInteraction only lets through options that keep
		/// the pet in this pose.
		/// </summary>
		[Tunable]
		[TunableComment("If Pet autonomously chooses to sit on a surface or lay down on the floor this is the number of sim minutes they will only consider interactions from lay down pose when choosing something to do autonomously.")]
		private static float kTimeToStayInPeSurfacePosture = 60f;

		/// <summary>
		/// Shared by every PostureSwitcher this class creates.
		/// </summary>
		[Tunable]
		[TunableComment("Pets will switch between the sitting and laydown on surface postures based on these tunable values.")]
		private static PostureSwitcherTuning kPostureSwitcherTuning = new PostureSwitcherTuning();

		/// <summary>
		/// Cached container. The Container property re-resolves it from mContainerGuid while it is
		/// null.
		/// </summary>
		private IGameObject mContainer;

		/// <summary>
		/// Kept alongside mContainer so Container can look the object up again through the
		/// simulator proxy.
		/// </summary>
		private ObjectGuid mContainerGuid;

		protected Sim mSim;

		/// <summary>
		/// Surface part the pet occupies. The constructor sets it, and LayDownHere leaves it null
		/// for floor jigs. TryParentToBedJig, TryUnparentFromBedJig and ReserveLandingFootprints
		/// read it without a null check.
		/// </summary>
		public PartReference<PetSurfaceData> Part;

		/// <summary>
		/// Exists only for cats and little dogs built with allowIdleSwitch. OnReset and
		/// OnExitPosture unhook and drop it.
		/// </summary>
		private PostureSwitcher mPostureSwitcher;

		/// <summary>
		/// Set only by the state-entered handlers and StartInLaydownIdle. Idle reads it to pick
		/// which state to request.
		/// </summary>
		private bool mIsLayingDown;

		/// <summary>
		/// DateAndTime.Invalid means there is no preference window.
		/// SetPreferSurfacePostureTimeStamp opens one, and GetAutonomyScoreMultiplierForInteraction
		/// clears it once it has expired.
		/// </summary>
		private DateAndTime mPreferSurfacePostureTimeStamp = DateAndTime.Invalid;

		/// <summary>
		/// Handle of the self-rearming loyal pet alarm. OnExitPosture removes it and resets it to
		/// kInvalidHandle.
		/// </summary>
		private AlarmHandle mLoyalDogAlarmHandle = AlarmHandle.kInvalidHandle;

		/// <summary>
		/// Jig at the pet's start position. Along with the two jigs below, it is created in
		/// ReserveLandingFootprints and destroyed in UnreserveFootprints.
		/// </summary>
		private GameObject mLandingSpace;

		/// <summary>
		/// Jig parented to the part's containment slot to claim the spot on the surface. Only cats
		/// on containers that are not beds, sittables or lounge chairs get one.
		/// </summary>
		private GameObject mReservedSpace;

		/// <summary>
		/// Jig placed halfway along the jump, cats only.
		/// </summary>
		private GameObject mMidJumpSpace;

		/// <summary>
		/// Read by PetOnSurface to set the IsMirrored animation parameter.
		/// </summary>
		public bool IsMirrored;

		/// <summary>
		/// Sim the loyal pet was last queued to lie down near. While that sim stays in the pet's
		/// room, the alarm callback does nothing but re-arm.
		/// </summary>
		private Sim LastSimToLayDownNear;

		/// <summary>
		/// Jig created by TryParentToBedJig to position the pet on a bed. OnExitPosture unparents
		/// the sim and destroys it.
		/// </summary>
		private IGameObject mBedJig;

		public Sim Sim
		{
			
            get
			{
                return mSim;
			}
		}

		/// <summary>
		/// True only when the container is a floor jig, which only LayDownHere creates in the shown
		/// code.
		/// </summary>
		public bool IsOnFloor
		{
			get
			{
				return Container is PetSurfaceFloorJig;
			}
		}

		/// <summary>
		/// Beds and floor jigs are excluded, so PetOnSurface is offered only on other surfaces.
		/// </summary>
		public virtual bool ICanBePetOnSurface
		{
			get
			{
				if (Container is IBed)
                {
                    return false;
                }
                else if (IsOnFloor)
                {
                    return false;
                }
                return true;
			}
		}

		public bool IsLayingDown
		{
			get
			{
                return mIsLayingDown;
			}
		}

		/// <summary>
		/// Leaves every field at its default. No handlers, alarms or switcher are set up.
		/// </summary>
		protected PetSurfacePosture()
		{
			
		}

		/// <summary>
		/// Same as the full constructor with no part, so no start or sitting positions are
		/// recorded.
		/// </summary>
		public PetSurfacePosture(IGameObject container, Sim sim, StateMachineClient smc, bool allowIdleSwitch) : this(container, sim, smc, null, allowIdleSwitch)
		{
			
		}

		/// <summary>
		/// Hooks the state machine, disables the dynamic footprint and sets up the optional
		/// switcher and loyal pet alarm. When a part is given, it also records where the jump
		/// starts and where the pet ends up.
		/// </summary>
		public PetSurfacePosture(IGameObject container, Sim sim, StateMachineClient smc, PetSurfaceData part, bool allowIdleSwitch) : base(smc)
		{
			
            
            // Both the reference and the guid are stored so Container can recover the object later
            // if the reference is lost.
            mContainer = container;
            mContainerGuid = container.ObjectId;
            mSim = sim;
            this.Part.SetTarget(part);
            // The handlers are persistent, so they fire on every later entry into these states,
            // not just the first one.
            smc.AddPersistentStateEnteredEventHandler("motiveDistress", sim.IdleManager.OnEnterDistressIdle);
            smc.AddPersistentStateEnteredEventHandler("Sit", this.CancelSittingOverlay);
            smc.AddPersistentStateEnteredEventHandler(PetSurfacePosture.kJazzStateIdle, this.OnIdleStateEntered);
            smc.AddPersistentStateEnteredEventHandler(PetSurfacePosture.kJazzStateLayDown, this.OnLayDownStateEntered);
            // Disabled for as long as the posture lasts. OnExitPosture turns it back on.
            this.mSim.SimRoutingComponent.DisableDynamicFootprint();
            if (allowIdleSwitch)
            {
                // Full-size dogs never get a switcher, so nothing toggles their pose.
                if (this.mSim.IsCat || this.mSim.IsLittleDog)
                {
                    this.mPostureSwitcher = new PostureSwitcher(this.mSim, this, PetSurfacePosture.kPostureSwitcherTuning);
                    this.mPostureSwitcher.OnSwitchPosture += new PostureSwitcher.SwitchPostureCallback(this.SwitchPosture);
                }
            }
            // The alarm runs LoyalDogLayDownCallback, which schedules the next alarm itself.
            if (this.mSim.TraitManager.HasElement(TraitNames.LoyalPet))
            {
                this.mLoyalDogAlarmHandle = sim.AddAlarm(TraitTuning.LoyalDogLayDownTimer, TimeUnit.Minutes, new AlarmTimerCallback(this.LoyalDogLayDownCallback), "loyal dog laydown alarm", AlarmType.AlwaysPersisted);
            }
            // Dogs on a bed start lying down. StartInLaydownIdle leaves the flag false for
            // full-size dogs.
            if (sim.IsADogSpecies && container is IBed)
            {
                this.StartInLaydownIdle();
            }
            if (part != null)
            {
                Vector3 position = sim.Position;
                Vector3 invalid = Vector3.Invalid;
                Vector3 forwardVector = sim.ForwardVector;
                // The offset is scaled per axis by the forward vector and y is kept. For example,
                // offset (0.4, 0.1, 0.6) with forward (0, 0, 1) gives (0, 0.1, 0.6) added to the
                // position.
                if (part.UsesOffset)
                {
                    Vector3 containmentOffset = part.ContainmentOffset;
                    containmentOffset.x = containmentOffset.x * forwardVector.x;
                    containmentOffset.z = containmentOffset.z * forwardVector.z;
                    invalid = containmentOffset + position;
                }
                else
                {
                    // Without an offset, the sitting position is the world position of the part's
                    // containment slot.
                    invalid = Slots.GetPositionOfSlot(container.ObjectId, (uint)part.GetContainmentSlot());
                    forwardVector = Slots.GetForwardOfSlot(container.ObjectId, part.GetContainmentSlot());
                }
                // ReserveLandingFootprints takes the midpoint of these two positions for the
                // mid-jump jig.
                part.StartPosition = position;
                part.SittingPosition = invalid;
            }
		}

		/// <summary>
		/// Runs each time the "Sit" state is entered.
		/// </summary>
		public void CancelSittingOverlay(StateMachineClient smc, IEvent evt)
		{
			this.mSim.OverlayComponent.StopAllOverlays();
		}

		/// <summary>
		/// Full-size dogs always use SleepBack, so they never get the sitting idle set.
		/// </summary>
		private ScriptPosture GetIdleScriptPosture()
		{
            if (this.IsLayingDown || this.mSim.IsFullSizeDog)
            {
                return ScriptPosture.SleepBack;
            }
            return ScriptPosture.Sit;
		}

		/// <summary>
		/// mIsLayingDown is cleared before the posture is chosen, so cats and little dogs get Sit
		/// here.
		/// </summary>
		public void OnIdleStateEntered(StateMachineClient smc, IEvent evt)
		{
            this.mIsLayingDown = false;
            ScriptPosture idleScriptPosture = this.GetIdleScriptPosture();
            this.SetIdleJazzParameters(smc, idleScriptPosture);
		}

		/// <summary>
		/// Lying always maps to SleepBack, whatever the species.
		/// </summary>
		public void OnLayDownStateEntered(StateMachineClient smc, IEvent evt)
		{
			this.mIsLayingDown = true;
			this.SetIdleJazzParameters(smc, ScriptPosture.SleepBack);
		}

		/// <summary>
		/// Puts either a buff-specific idle clip or the default idle parameters on the state
		/// machine.
		/// </summary>
		private void SetIdleJazzParameters(StateMachineClient smc, ScriptPosture scriptPosture)
		{
			bool flag = false;
            // The scan stops at the first buff that has idle animations registered.
            foreach (BuffInstance current in this.mSim.BuffManager.List)
            {
                if (IdleManager.sBuffIdleAnimations.ContainsKey((long)((ulong)current.Guid)))
                {
                    flag = true;
                    break;
                }
            }
            float buffIdleChance = IdleManager.GetBuffIdleChance();
            // Even with a matching buff, the buff idle is used only with probability
            // GetBuffIdleChance.
            if (flag && RandomUtil.RandomChance01(buffIdleChance))
            {
                string idleAnim = this.mSim.IdleManager.ChooseIdleFromType(scriptPosture, null, new IdleChance(IdleChanceType.Buff, 1), out string text, out Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonAxis thoughtBalloonAxis, out bool flag2, false, false, out bool flag3, out Sims3.SimIFace.ProductVersion productVersion, out int num);
                // When no clip is found, control falls through to the default parameters below.
                if (!string.IsNullOrEmpty(idleAnim))
                {
                    // These parameters tell the state machine to play the named clip. The thought
                    // balloon is shown at low priority.
                    smc.SetParameter("SpreadsheetAnimationSelected", true);
                    smc.SetParameter("AnimationName", idleAnim);
                    smc.SetProductVersion(productVersion);
                    this.mSim.DisplayIdleThoughtBalloon(text, thoughtBalloonAxis, Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonPriority.Low, false);
                    return;
                }
            }
            bool value = this.mIsLayingDown;
            // The default path reports the lying flag and clears any clip selected earlier, so a
            // previous buff clip does not replay.
            smc.SetParameter("IsLayingDown", value);
            smc.SetParameter("SpreadsheetAnimationSelected", false);
            smc.SetParameter("AnimationName", string.Empty);
		}

		/// <summary>
		/// Callback for PostureSwitcher. It queues a hidden SwitchIdlePose next, at autonomous
		/// priority.
		/// </summary>
		private void SwitchPosture()
		{
			InteractionPriority priority = new InteractionPriority(InteractionPriorityLevel.Autonomous);
			InteractionInstance interactionInstance = PetSurfacePosture.SwitchIdlePose.Singleton.CreateInstance(this.mSim, this.mSim, priority, false, false);
			interactionInstance.Hidden = true;
			this.mSim.InteractionQueue.AddNextIfPossible(interactionInstance);
		}

		/// <summary>
		/// Loyal pet alarm handler. When the pet's best friend, or the sim who likes it most, is on
		/// the same lot but in a different room, it queues a user-directed LayDownHere at that
		/// sim's position.
		/// </summary>
		private void LoyalDogLayDownCallback()
		{
			// If the last sim it lay down near is still in the pet's room, nothing is queued this
			// time.
			if (this.LastSimToLayDownNear == null || this.LastSimToLayDownNear.RoomId != this.mSim.RoomId)
            {
                Sim bFFOrSimWithHighestLikingForPet = Relationship.GetBFFOrSimWithHighestLikingForPet(this.mSim);
                // The favorite sim must be on the same lot but in another room. Otherwise the
                // memory is cleared so the next alarm can try again.
                if (bFFOrSimWithHighestLikingForPet != null && this.mSim.LotCurrent == bFFOrSimWithHighestLikingForPet.LotCurrent && this.mSim.RoomId != bFFOrSimWithHighestLikingForPet.RoomId)
                {
                    // Skips queuing while a LayDownHere is already queued, so the alarm does not
                    // stack copies.
                    if (!this.mSim.InteractionQueue.HasInteractionOfType(PetSurfacePosture.LayDownHere.Singleton))
                    {
                        // The explicit position makes CreateAndRouteToJig use the favorite sim's
                        // position instead of picking a spot.
                        PetSurfacePosture.LayDownHere.Definition interactionDefinition = new PetSurfacePosture.LayDownHere.Definition(PetSurfacePosture.LayDownHere.LayDownType.Laydown, bFFOrSimWithHighestLikingForPet.Position);
                        InteractionInstance interaction = interactionDefinition.CreateInstance(bFFOrSimWithHighestLikingForPet, this.mSim, new InteractionPriority(InteractionPriorityLevel.UserDirected), true, true);
                        // The sim is remembered only when the push succeeds. On failure the next
                        // alarm retries.
                        if (this.mSim.InteractionQueue.AddNext(interaction))
                        {
                            this.LastSimToLayDownNear = bFFOrSimWithHighestLikingForPet;
                        }
                        else
                        {
                            this.LastSimToLayDownNear = null;
                        }
                    }
                }
                else
                {
                    this.LastSimToLayDownNear = null;
                }
            }
			// Re-armed on every call, whichever branch ran.
			this.mLoyalDogAlarmHandle = this.mSim.AddAlarm(TraitTuning.LoyalDogLayDownTimer, TimeUnit.Minutes, new AlarmTimerCallback(this.LoyalDogLayDownCallback), "loyal dog laydown alarm", AlarmType.AlwaysPersisted);
		}

		/// <summary>
		/// Idle animations are handled by Idle and PlayScheduledIdle, so the posture reports false.
		/// </summary>
		public override bool PerformIdleLogic
		{
			get
			{
				    return false;
			}
		}

		protected override void PopulateInteractions()
		{
            AddInteraction( ShooOff.Singleton, this.mSim );
            AddInteraction( PetSurfacePosture.PetOnSurface.Singleton, this.mSim );
		}

		/// <summary>
		/// Reaction overlays are not allowed while in this posture.
		/// </summary>
		public override bool AllowsReactionOverlay()
		{
			
			return false;
		}

		public override bool AllowsNormalSocials()
		{
				
				return true;
		}

		/// <summary>
		/// The pet cannot route while in this posture. It has to leave through
		/// GetStandingTransition first.
		/// </summary>
		public override bool AllowsRouting()
		{
				
				return false;
		}

		/// <summary>
		/// Every actor is offered ShooOff and PetOnSurface on the pet. Only the pet itself gets
		/// sleep and nap on its container.
		/// </summary>
		public override void AddInteractions(IActor actor, IActor target, List<InteractionObjectPair> results)
		{
            results.Add(new InteractionObjectPair(Sims3.Gameplay.InteractionsShared.ShooOff.Singleton, this.mSim));
            results.Add(new InteractionObjectPair(PetSurfacePosture.PetOnSurface.Singleton, this.mSim));
            if (actor == this.mSim)
            {
                results.Add(new InteractionObjectPair(SleepAndNapOnObject.Singleton, this.Container));
				results.Add(new InteractionObjectPair(SleepAndNapOnObject.NapSingleton, this.Container));

			}
		}

		/// <summary>
		/// Resolves the container lazily from the guid when the cached reference is null.
		/// </summary>
		public override IGameObject Container
		{
			get
			{
				if (mContainer == null && mContainerGuid.IsValid)
				{
					IScriptProxy proxy = Simulator.GetProxy(mContainerGuid);
					if (proxy == null)
					{
						// A missing proxy returns null and leaves mContainer null, so a later call
						// looks it up again.
						return null;
					}
					mContainer = (proxy.Target as IGameObject);
				}
				return mContainer;
			}
		}

		/// <summary>
		/// Uses the cached mContainer directly rather than the Container property.
		/// </summary>
		public override string Name
		{
		    get
			{
				return Localization.LocalizeString("Gameplay/Actors/Postures:PetSitting", new object[]
				{
					mSim,
					mContainer
				});
			}
		}

		/// <summary>
		/// Tells autonomy how well this posture meets each condition, with 1 for met and 0 for not
		/// met. For example, a lying cat scores 0 for PetSurfaceSitting and 1 for
		/// PetSurfaceLieDown, while a full-size dog scores 1 for both.
		/// </summary>
		public override float Satisfaction(CommodityKind condition, IGameObject target)
		{
            switch (condition)
            {
                case CommodityKind.Sitting:
                    {
                        return 1f;
                    }
                case CommodityKind.PetSurfaceSitting:
                    {
                        if (mIsLayingDown && !mSim.IsFullSizeDog)
                        {
                            return 0f;
                        }
                        return 1f;
                    }
                case CommodityKind.PetSurfaceLieDown:
                    {
                        if (mIsLayingDown || mSim.IsFullSizeDog)
                        {
                            return 1f;
                        }
                        return 0f;
                    }
                // Dereferences target, so callers must pass one for this condition.
                case CommodityKind.InFrontOfSurfaceForTarget:
                    {
                        if (target.IsObjectInFrontOfMe(Container))
                        {
                            return 1f;
                        }
                        return 0f;
                    }
                case CommodityKind.IsTarget:
                    {
                        if (target == Container)
                        {
                            return 1f;
                        }
                        return 0f;
                    }
                // Returns the mutual-facing value as a float rather than a plain 0 or 1.
                case CommodityKind.MutualFacing:
                    {
                        return Sims3.Gameplay.Abstracts.GameObject.MutuallyFacing(Container, target);
                    }
                // Checks the sim's current posture, which may be a different object from this one.
                case CommodityKind.PreferIfCurrentPosture:
                    {
                        if (mSim.Posture is PetSurfacePosture)
                        {
                            return 1f;
                        }
                        return 0f;
                    }
            }
            // Any condition not listed scores 0.
            return 0f;
		}

		/// <summary>
		/// Floor jigs are left with ExitLayDown and raised surfaces with JumpOffObject, both at the
		/// sim's inherited priority.
		/// </summary>
		public override Sims3.Gameplay.Interactions.InteractionInstance GetStandingTransition()
		{
			if (this.IsOnFloor)
			{
                return Sims3.Gameplay.ActorSystems.PetSurfacePosture.ExitLayDown.Singleton.CreateInstance(this.Container, this.mSim, this.mSim.InheritedPriority(), false, false);
			}
            return Sims3.Gameplay.InteractionsShared.JumpOffObject.Singleton.CreateInstance(this.Container, this.mSim, this.mSim.InheritedPriority(), false, false);
		}

		/// <summary>
		/// Requests the idle or lay down state to match mIsLayingDown, restarts the switcher's
		/// monitor, and returns a bridge origin at the Sit state.
		/// </summary>
		public override BridgeOrigin Idle()
		{
			base.Idle();
			GameObject gameObject = this.Container as GameObject;
			// Without a GameObject container, no state is requested and the sim's current bridge
			// origin is returned.
			if (gameObject == null)
			{
				return this.mSim.BridgeOrigin;
			}
			if (this.mIsLayingDown)
			{
				// Immediate and Resume make the state machine switch right away, and
				// ResetCommodityContext clears the commodity context.
				this.CurrentStateMachine.RequestState(false, "x", PetSurfacePosture.kJazzStateLayDown, SACS.DriverRequestFlags.ResetCommodityContext | SACS.DriverRequestFlags.Immediate | SACS.DriverRequestFlags.Resume);
			}
			else
			{
				this.CurrentStateMachine.RequestState(false, "x", PetSurfacePosture.kJazzStateIdle, SACS.DriverRequestFlags.ResetCommodityContext | SACS.DriverRequestFlags.Immediate | SACS.DriverRequestFlags.Resume);
			}
			// The timing toward the next automatic pose switch starts over after each idle
			// request.
			if (this.mPostureSwitcher != null)
			{
				this.mPostureSwitcher.ResetMonitor();
			}
			return new BridgeOrigin(this.CurrentStateMachine, "x", true, new string[]
			{
				PetSurfacePosture.kJazzStateBridgeOrigin
			});
		}

		/// <summary>
		/// Only buff idle data is handled. Other idle types and the jazzStateNamePrefix are
		/// ignored.
		/// </summary>
		public override void PlayScheduledIdle(IdleAnimationData idleAnimData, string jazzStateNamePrefix, bool isDistressIdle)
		{
			BuffIdleAnimationData buffIdleAnimationData = idleAnimData as BuffIdleAnimationData;
			if (buffIdleAnimationData != null)
			{
				ScriptPosture idleScriptPosture = this.GetIdleScriptPosture();
				ProductVersion version;
				string buffIdleClipForPosture = this.mSim.IdleManager.GetBuffIdleClipForPosture(buffIdleAnimationData.BuffInstance.BuffGuid, idleScriptPosture, out version);
				// The CustomIdle state is requested only when a clip exists for this buff and
				// pose.
				if (!string.IsNullOrEmpty(buffIdleClipForPosture))
				{
					this.CurrentStateMachine.SetProductVersion(version);
					this.CurrentStateMachine.SetParameter("AnimationName", buffIdleClipForPosture);
					this.CurrentStateMachine.RequestState("x", "CustomIdle");
				}
			}
		}

		/// <summary>
		/// Reports Stand to the animation system even though the pet is on a surface.
		/// </summary>
		public override ScriptPosture GetSacsPostureParameter()
		{
			return ScriptPosture.Stand;
		}

		public override void Shoo(bool yield, List<Sim> shooedSims)
		{
			throw new global::System.Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Always uses the state machine the interaction supplies.
		/// </summary>
		public override StateMachineClient GetPostureStateMachine(PostureInteractions interaction, Posture.GetStateMachineDelegate GetInteractionStateMachine)
		{
			StateMachineClient result = GetInteractionStateMachine();
            return result;
		}

		/// <summary>
		/// Stops and unhooks the switcher, frees the part's slot, and resets the container if the
		/// sim is still using it.
		/// </summary>
		public override Posture OnReset(IGameObject objectBeingReset)
		{
            if (this.mPostureSwitcher != null)
            {
                this.mPostureSwitcher.StopMonitoring();
                this.mPostureSwitcher.OnSwitchPosture -= new PostureSwitcher.SwitchPostureCallback(this.SwitchPosture);
                this.mPostureSwitcher = null;
            }
            PetSurfaceData part = this.Part.Target;
            if (part != null && this.Container != null && this.Container.PartComponent != null)
            {
                // Passing null clears the part's contained sim so others can use the spot.
                part.SetContainedSim(null, this.Container.PartComponent);
            }
            if (this.Container != null && this.Container.IsActorUsingMe(this.Sim))
            {
                this.Container.SetObjectToReset();
            }
            return null;
		}

		/// <summary>
		/// Tears down everything the posture created before handing off to the base. Footprints and
		/// switcher go first, and the state machine is disposed before the bed jig is destroyed.
		/// </summary>
		public override void OnExitPosture()
		{
			this.UnreserveFootprints();
            if (this.mPostureSwitcher != null)
            {
                this.mPostureSwitcher.StopMonitoring();
                this.mPostureSwitcher.OnSwitchPosture -= new PostureSwitcher.SwitchPostureCallback(this.SwitchPosture);
                this.mPostureSwitcher = null;
            }
            // Clears the autonomy preference window so it does not carry into the next posture.
            this.mPreferSurfacePostureTimeStamp = DateAndTime.Invalid;
            // A floor jig exists only for this posture, so it is destroyed along with it.
            if (this.IsOnFloor)
            {
                this.Container.Destroy();
            }
            if (this.CurrentStateMachine != null)
            {
                this.CurrentStateMachine.Dispose();
                this.CurrentStateMachine = null;
            }
            if (this.mBedJig != null)
            {
                // The sim is unparented before its bed jig is destroyed.
                this.mSim.UnParent();
                this.mBedJig.Destroy();
                this.mBedJig = null;
            }
            // Restores what the constructor disabled.
            this.mSim.SimRoutingComponent.EnableDynamicFootprint();
            // The ComfyPet buff is removed whenever the posture ends.
            this.mSim.BuffManager.RemoveElement(BuffNames.ComfyPet);
            if (this.mLoyalDogAlarmHandle != AlarmHandle.kInvalidHandle)
            {
                this.mSim.RemoveAlarm(this.mLoyalDogAlarmHandle);
                this.mLoyalDogAlarmHandle = AlarmHandle.kInvalidHandle;
            }
            base.OnExitPosture();
		}

		public override bool ReactionAllowed()
		{
				
				return true;
		}

		/// <summary>
		/// Only Energy changes here, by a gain of kEnergyGainPerHour times the multiplier times the
		/// hours passed. For example, with a multiplier of 2 over 3 hours: 5 × 2 × 3 = 30. Every
		/// other commodity gets 0.
		/// </summary>
		public override float GetPostureMotiveDecayUpdate(float currentValue, CommodityKind commodity, float hoursPassed)
		{
            if (commodity == CommodityKind.Energy)
            {
                float num = (!this.mSim.HasTrait(TraitNames.HyperPet)) ? 1f : TraitTuning.HyperPetTraitSleepEnergyGainMultiplier;
                return PetSurfacePosture.kEnergyGainPerHour * num * hoursPassed;
            }
            return 0f;
		}

		/// <summary>
		/// While the preference window is open, only options that keep the pet in this pose score 1
		/// and everything else scores 0. After the window the base multiplier is used.
		/// </summary>
		public override float GetAutonomyScoreMultiplierForInteraction(Sim actor, IGameObject target, PosturePreconditionOptionsData options)
		{
			float result;
            if (mPreferSurfacePostureTimeStamp != DateAndTime.Invalid)
            {
                if (SimClock.ElapsedTime(TimeUnit.Minutes, mPreferSurfacePostureTimeStamp) < kTimeToStayInPeSurfacePosture)
                {
                    if (options != null)
                    {
                        // On the floor, exactly two entries must match Sitting or
                        // PetSurfaceLieDown. For example, options [Sitting, PetSurfaceLieDown]
                        // count 2 and score 1, while [Sitting] alone counts 1 and scores 0.
                        if (IsOnFloor)
                        {
                            int num2 = 0;
                            foreach (PosturePreconditionSetData current in options.Options)
                            {
                                if (current.Commodity == CommodityKind.Sitting || current.Commodity == CommodityKind.PetSurfaceLieDown)
                                {
                                    num2++;
                                }
                            }
                            return (num2 == 2) ? 1f : 0f;
                        }
                        // On a surface, any Sitting entry is enough to score 1.
                        foreach (PosturePreconditionSetData current in options.Options)
                        {
                            if (current.Commodity == CommodityKind.Sitting)
                            {
                                return 1f;
                            }
                        }
                    }
                    // A null options object, or one with no qualifying entry, scores 0 inside the
                    // window.
                    return 0f;
                }
                // Once the window has expired the timestamp is cleared, so later calls go straight
                // to the base.
                this.mPreferSurfacePostureTimeStamp = DateAndTime.Invalid;
                result = base.GetAutonomyScoreMultiplierForInteraction(actor, target, options);
            }
            else
            {
                result = base.GetAutonomyScoreMultiplierForInteraction(actor, target, options);
            }
			return result;
		}

		public override string ToString()
		{
			return "Pet sitting on " + this.mContainer;
		}

		/// <summary>
		/// Creates the start jig at the sim and, for cats, the reserved-slot jig and the mid-jump
		/// jig. Part must carry the StartPosition and SittingPosition set by the constructor.
		/// </summary>
		public void ReserveLandingFootprints(PetSurfaceData part)
		{
			this.mLandingSpace = (GlobalFunctions.CreateObject("genericCatSurfaceJig", ProductVersion.EP5, this.Sim.Position, this.Sim.Level, this.Sim.ForwardVector, null, null) as GameObject);
			this.mLandingSpace.DisableFootprint(PetSurfacePosture.kLandingJigPathingFootprintHash);
			if (this.Sim.IsCat)
			{
				if (!(this.Container is IBed) && !(this.Container is ISittable) && !(this.Container is IChairLounge))
				{
					// Created out of the world and then parented to the part's containment slot.
					// If parenting fails, the jig is destroyed and left null.
					this.mReservedSpace = (GlobalFunctions.CreateObject("genericCatSurfaceJig", ProductVersion.EP5, Vector3.OutOfWorld, 0, Vector3.UnitX, null, null) as GameObject);
					if (!this.mReservedSpace.ParentToSlot(part.Container, part.ContainmentSlot))
					{
						this.mReservedSpace.Destroy();
						this.mReservedSpace = null;
					}
				}
				// The XZ midpoint between start and sitting positions. For example, start (0,0,0)
				// and sitting (2,1,4) give (1,0.5,2), which becomes (1,0,2) after y is zeroed, so
				// the jig sits at (1,0,2) on the sim's level.
				Vector3 vector = (part.SittingPosition - part.StartPosition) / 2f;
				vector.y = 0f;
				this.mMidJumpSpace = (GlobalFunctions.CreateObject("genericCatSurfaceJig", ProductVersion.EP5, part.StartPosition + vector, this.Sim.Level, this.Sim.ForwardVector, null, null) as GameObject);
				this.mMidJumpSpace.DisableFootprint(PetSurfacePosture.kLandingJigPathingFootprintHash);
			}
		}

		/// <summary>
		/// Each jig is null-checked and set to null after being destroyed, so repeated calls do
		/// nothing more.
		/// </summary>
		public void UnreserveFootprints()
		{
			if (this.mLandingSpace != null)
			{
				this.mLandingSpace.Destroy();
				this.mLandingSpace = null;
			}
			if (this.mReservedSpace != null)
			{
				this.mReservedSpace.Destroy();
				this.mReservedSpace = null;
			}
			if (this.mMidJumpSpace != null)
			{
				this.mMidJumpSpace.Destroy();
				this.mMidJumpSpace = null;
			}
		}

		/// <summary>
		/// Sets only the flag. The matching state is requested later by Idle. Full-size dogs stay
		/// sitting.
		/// </summary>
		public void StartInLaydownIdle()
		{
			mIsLayingDown = !mSim.IsFullSizeDog;
		}

		/// <summary>
		/// Opens the preference window read by GetAutonomyScoreMultiplierForInteraction.
		/// </summary>
		public void SetPreferSurfacePostureTimeStamp()
		{
			mPreferSurfacePostureTimeStamp = SimClock.CurrentTime();
		}

		/// <summary>
		/// Always returns true. The Idle state is requested only when the pet is lying down.
		/// </summary>
		public bool ForceSitPosition()
		{
			if (IsLayingDown)
			{
				CurrentStateMachine.RequestState("x", kJazzStateIdle);
			}
			return true;
		}

		/// <summary>
		/// Enables each footprint to push sims away, mid-jump first and landing second. If any sim
		/// other than the pet still intersects, the footprints are disabled again, a route failure
		/// is played toward the first blocker, and false is returned. With no jigs it returns true.
		/// </summary>
		public bool PushSimsFromLandingFootprints()
		{
			List<Sim> list = null;
            if (this.mMidJumpSpace != null)
            {
                this.mMidJumpSpace.EnableFootprintAndPushSims(PetSurfacePosture.kLandingJigPathingFootprintHash, this.Sim, true);
                list = new List<Sim>(Queries.GetSimsIntersectingFootprint(this.mMidJumpSpace.ObjectId, PetSurfacePosture.kLandingJigPathingFootprintHash, 0.123f));
                // The pet's own footprint overlaps its jig, so the pet is dropped from the blocker
                // list.
                list.Remove(this.Sim);
                if (list.Count > 0)
                {
                    this.mMidJumpSpace.DisableFootprint(PetSurfacePosture.kLandingJigPathingFootprintHash);
                    this.Sim.PlayRouteFailure(list[0]);
                    return false;
                }
            }
            if (this.mLandingSpace != null)
            {
                this.mLandingSpace.EnableFootprintAndPushSims(PetSurfacePosture.kLandingJigPathingFootprintHash, this.Sim, true);
                list = new List<Sim>(Queries.GetSimsIntersectingFootprint(this.mLandingSpace.ObjectId, PetSurfacePosture.kLandingJigPathingFootprintHash, 0.123f));
                list.Remove(this.Sim);
                if (list.Count > 0)
                {
                    // A blocked landing also releases the mid-jump footprint enabled just before
                    // it.
                    if (this.mMidJumpSpace != null)
                    {
                        this.mMidJumpSpace.DisableFootprint(PetSurfacePosture.kLandingJigPathingFootprintHash);
                    }
                    this.mLandingSpace.DisableFootprint(PetSurfacePosture.kLandingJigPathingFootprintHash);
                    this.Sim.PlayRouteFailure(list[0]);
                    return false;
                }
            }
            return true;
		}

		/// <summary>
		/// Creates the bed jig at the part's first routing slot if needed, then places the pet at
		/// containment slot 0, or slot 1 for a part on the right side.
		/// </summary>
		public void TryParentToBedJig()
		{
            if (this.mBedJig == null)
            {
                Vector3 slotPosition = this.Container.GetSlotPosition(this.Part.Target.RoutingSlot[0]);
                this.mBedJig = GlobalFunctions.CreateObject("dogJumpOnBed", ProductVersion.EP5, slotPosition, this.Container.Level, this.Container.ForwardVector, null, null);
            }
            if (this.mBedJig != null)
            {
                Slot slotId = Slot.ContainmentSlot_0;
                if (this.Part.Target.Area == global::Sims3.Gameplay.ObjectComponents.PartArea.Right)
                {
                    slotId = Slot.ContainmentSlot_1;
                }
                this.mSim.SetPosition(this.mBedJig.GetSlotPosition(slotId));
            }
		}

		/// <summary>
		/// Moves the pet to the bed jig's routing slot 0, or slot 1 on the right side. Does nothing
		/// when no bed jig exists.
		/// </summary>
		public void TryUnparentFromBedJig()
		{
			if (this.mBedJig != null)
			{
				Slot slotId = Slot.RoutingSlot_0;
				if (this.Part.Target.Area == global::Sims3.Gameplay.ObjectComponents.PartArea.Right)
				{
					slotId = Slot.RoutingSlot_1;
				}
				Vector3 slotPosition = this.mBedJig.GetSlotPosition(slotId);
				this.mSim.SetPosition(slotPosition);
			}
		}

		/// <summary>
		/// Invisible one-person social jig that stands in as the container for lying on the floor.
		/// The pet is registered as SimA.
		/// </summary>
		public class PetSurfaceFloorJig : SocialJigOnePerson
		{
			public Sim ContainedSim
			{
				get
				{
					return SimA;
				}
			}

			public PetSurfaceFloorJig()
			{
				
			}

			/// <summary>
			/// Large and medium thumbnails both use the same lie-down icon.
			/// </summary>
			public override ThumbnailKey GetThumbnailKey()
			{
				return new ThumbnailKey(ResourceKey.CreatePNGKey("w_lie_down", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5)), ThumbnailSize.Large);
			}

			public override ThumbnailKey GetThoughtBalloonThumbnailKey()
			{
				return new ThumbnailKey(ResourceKey.CreatePNGKey("w_lie_down", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5)), ThumbnailSize.Medium);
			}
		}

		/// <summary>
		/// Makes the pet lie down on the floor, and optionally continue into sleep or a nap, by
		/// creating a floor jig, routing to it and entering PetSurfacePosture.
		/// </summary>
		public class LayDownHere : InteractionGameObjectHit<Sim, GameObject>
		{
			/// <summary>
			/// Decides the follow-up after lying down: nothing extra, SleepAndNapOnObject's sleep,
			/// or its nap.
			/// </summary>
			public enum LayDownType
			{
				Laydown,
				Sleep,
				Nap
			}

			public class Definition : InteractionDefinition<Sim, GameObject, PetSurfacePosture.LayDownHere>
			{
				public PetSurfacePosture.LayDownHere.LayDownType SelectedType;

				/// <summary>
				/// Vector3.Invalid means no explicit spot, so CreateAndRouteToJig picks one.
				/// </summary>
				public Vector3 LayDownPosition = new Vector3(Vector3.Invalid);

				public Definition()
				{
					
				}

				public Definition(PetSurfacePosture.LayDownHere.LayDownType layDownType)
				{
					SelectedType = layDownType;
				}

				public Definition(PetSurfacePosture.LayDownHere.LayDownType layDownType, Vector3 layDownPosition)
				{
					SelectedType = layDownType;
					LayDownPosition = layDownPosition;
				}

				/// <summary>
				/// A sim can be the target only when it is the actor itself and the run is
				/// autonomous. A pet already in this posture cannot target its own container.
				/// </summary>
				protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target is Sim)
					{
						if (a != target || !isAutonomous)
						{
							return false;
						}
					}
					PetSurfacePosture posture = a.Posture as PetSurfacePosture;
					return ((posture == null) || (posture.Container != target));
				}

				/// <summary>
				/// For user-directed runs, rejects bad hit types, slopes off-lot or on level 0,
				/// unroutable points and pools. For sleep it also requires low enough energy.
				/// </summary>
				public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					InteractionTestResult interactionTestResult = base.Test(ref parameters, ref greyedOutTooltipCallback);
					if (!IUtil.IsPass( interactionTestResult ) )
					{
						 return interactionTestResult;
					}
					if (!parameters.Autonomous)
					{

						switch (parameters.Hit.mType)
						{
							case GameObjectHitType.NoHit:
							case GameObjectHitType.Ocean:
							case GameObjectHitType.NotToScale:
							case GameObjectHitType.Underwater:
							case GameObjectHitType.FXBoundaryRegion:
							case GameObjectHitType.FXPlayRegion:
							case GameObjectHitType.FXOnlyRegion:
								return InteractionTestResult.Gen_BadTerrainType ;
							default:
								LotLocation invalid = default(LotLocation);
								// The lot location is computed for the clicked point. Its level
								// feeds the slope check below.
								ulong lotLocation = World.GetLotLocation(parameters.Hit.mPoint, ref invalid);
                                if (!parameters.Autonomous && (lotLocation == 0uL || invalid.mLevel == 0) && GlobalFunctions.IsPointOnHill(parameters.Hit.mPoint))
                                {
                                    greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(parameters.Actor.IsFemale, "Gameplay/Core/Terrain/LayDownHere:NotOnSlope", new object[]
                                    {
                                        parameters.Actor
                                    }));
                                    return InteractionTestResult.GenericFail;
                                }
                                Route route = parameters.Actor.CreateRoute();
                                if (!route.IsPointRoutable(parameters.Hit.mPoint))
                                {
                                    return InteractionTestResult.Gen_BadTerrainType;
                                }
                                LotLocation invalid2 = LotLocation.Invalid;
                                // The pool check uses the lot location at floor level.
                                ulong lotLocationAtFloor = World.GetLotLocationAtFloor(parameters.Hit.mPoint, ref invalid2);
                                if (World.HasPool(lotLocationAtFloor, invalid2))
                                {
                                    return InteractionTestResult.Gen_BadTerrainType;
                                }
                                break;
						}
					}
					Sim sim = parameters.Actor as Sim;
					if (sim != null && this.SelectedType == PetSurfacePosture.LayDownHere.LayDownType.Sleep)
					{
						int num;
						if (sim.IsCat)
						{
							num = SleepAndNapOnObject.kEnergyThresholdForSleepCat;
						}
						else
						{
							num = SleepAndNapOnObject.kEnergyThresholdForSleepDog;
						}
						// Energy above the species threshold fails. Energy equal to the threshold
						// passes.
						if (sim.Motives.GetValue(CommodityKind.Energy) > (float)num)
						{
							return InteractionTestResult.GenericFail;
						}
					}
					return InteractionTestResult.Pass;
				}

				/// <summary>
				/// Sleep and Nap have their own localized names. Laydown uses the base name.
				/// </summary>
				protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
				{
					switch (SelectedType)
					{
						case PetSurfacePosture.LayDownHere.LayDownType.Sleep:
							return Sim.LocalizeString(actor.IsFemale, "SleepOnSurface", new object[0]);
						case PetSurfacePosture.LayDownHere.LayDownType.Nap:
							return Sim.LocalizeString(actor.IsFemale, "NapOnSurface", new object[0]);
						case PetSurfacePosture.LayDownHere.LayDownType.Laydown:
						default:
							return base.GetInteractionName(actor, target, iop);
					}
				}
			}

			/// <summary>
			/// Fixes the type to Sleep so SleepSingleton needs no arguments.
			/// </summary>
			private class SleepDefinition : PetSurfacePosture.LayDownHere.Definition
			{
				public SleepDefinition() : base(PetSurfacePosture.LayDownHere.LayDownType.Sleep)
				{
				}
			}


			/// <summary>
			/// Fixes the type to Nap in the same way.
			/// </summary>
			private class NapDefinition : PetSurfacePosture.LayDownHere.Definition
			{
				public NapDefinition() : base(PetSurfacePosture.LayDownHere.LayDownType.Nap)
				{
				}
			}

			/// <summary>
			/// Default definition: Laydown type with no explicit position.
			/// </summary>
			public static readonly InteractionDefinition Singleton = new PetSurfacePosture.LayDownHere.Definition();

			public static readonly InteractionDefinition SleepSingleton = new PetSurfacePosture.LayDownHere.SleepDefinition();

			public static readonly InteractionDefinition NapSingleton = new PetSurfacePosture.LayDownHere.NapDefinition();

			/// <summary>
			/// Starts at 1. It becomes the favorite-spot multiplier when the pet has a favorite
			/// spot and is on its home lot, then is further multiplied for loyal pets whose
			/// favorite sim is in the same room. When both apply, the result is the product of the
			/// two tunables.
			/// </summary>
			[ScoringFunction]
			public static float LayDownScoringFunction(Sim actor, InteractionObjectPair interactionObjectPair)
			{
				float num = 1f;
				Vector3 favoriteSleepingSpotPosition = actor.SimDescription.PetManager.FavoriteSleepingSpotPosition;
				if (favoriteSleepingSpotPosition != Vector3.Invalid && actor.LotCurrent == actor.LotHome)
				{
					num = PetManager.kFavoriteSleepingSpotScoreMultiplier;
				}
				if (actor.HasTrait(TraitNames.LoyalPet))
				{
					Sim bFFOrSimWithHighestLikingForPet = Relationship.GetBFFOrSimWithHighestLikingForPet(actor);
					if (bFFOrSimWithHighestLikingForPet != null && bFFOrSimWithHighestLikingForPet.LotCurrent == actor.LotCurrent && bFFOrSimWithHighestLikingForPet.RoomId == actor.RoomId)
					{
						num *= TraitTuning.LoyalDogLayDownNearFavoriteSimScoringMultiplier;
					}
				}
				return num;
			}

			public override ThumbnailKey GetIconKey()
			{
				return new ThumbnailKey(ResourceKey.CreatePNGKey("w_lie_down", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5)), ThumbnailSize.Medium);
			}

			/// <summary>
			/// Creates and routes to the floor jig, plays Enter to Sit, installs a lying posture
			/// with no part and no switcher, idles it, then pushes any sleep or nap follow-up as a
			/// continuation.
			/// </summary>
			protected override bool Run()
			{
				Definition definition = InteractionDefinition as Definition;
				PetSurfacePosture.PetSurfaceFloorJig petSurfaceFloorJig = this.CreateAndRouteToJig(definition.LayDownPosition);
				if (petSurfaceFloorJig == null)
				{
					// Returns false when the jig could not be placed or reached.
					// CreateAndRouteToJig has already destroyed it by then.
					return false;
				}
				base.EnterStateMachine("pet_surface", "Enter", "x");
				base.SetParameter("petSurfaceType", PetSurfaceType.Rug);
				base.SetParameter("IsMirrored", false);
				base.BeginCommodityUpdates();
				base.AnimateSim(PetSurfacePosture.kJazzStateBridgeOrigin);
				// allowIdleSwitch is false, so floor lying never gets a PostureSwitcher.
				PetSurfacePosture petSurfacePosture = new PetSurfacePosture(petSurfaceFloorJig, this.Actor, this.mCurrentStateMachine, null, false);
				// Called before Idle so Idle requests the lay down state, except for full-size
				// dogs.
				petSurfacePosture.StartInLaydownIdle();
				if (base.Autonomous)
				{
					// Autonomous lying opens the window that keeps autonomy choosing
					// lie-down-compatible options.
					petSurfacePosture.SetPreferSurfacePostureTimeStamp();
				}
				this.Actor.Posture = petSurfacePosture;
				this.Actor.Posture.Idle();
				base.EndCommodityUpdates(true);
				InteractionInstance interactionInstance = null;
				if (definition.SelectedType == PetSurfacePosture.LayDownHere.LayDownType.Sleep)
				{
					interactionInstance = InteractionUtil.CreateInstance(this, SleepAndNapOnObject.Singleton, petSurfaceFloorJig);
				}
				else if (definition.SelectedType == PetSurfacePosture.LayDownHere.LayDownType.Nap)
				{
					interactionInstance = InteractionUtil.CreateInstance(this, SleepAndNapOnObject.NapSingleton, petSurfaceFloorJig);
				}
                else
                {
                    EventTracker.SendEvent(EventTypeId.kLieDown, Actor);
                }
                // Succeeds when there is no follow-up, or when the follow-up was accepted as a
                // continuation.
                return interactionInstance == null || this.Actor.InteractionQueue.TryPushAsContinuation(this, interactionInstance);
			}

			/// <summary>
			/// Chooses a spot, fits the jig near it, hides it, and routes the pet to its routing
			/// slot. Any failure after creation destroys the jig and returns null.
			/// </summary>
			private PetSurfacePosture.PetSurfaceFloorJig CreateAndRouteToJig(Vector3 layDownPosition)
			{
				// Full-size dogs use their own jig model. Everything else uses the small pet jig.
				string name = (this.Actor.IsFullSizeDog) ? "dogGenericIdleJig" : "smallPetGenericIdleJig";
				PetSurfacePosture.PetSurfaceFloorJig petSurfaceFloorJig = (PetSurfacePosture.PetSurfaceFloorJig)GlobalFunctions.CreateObjectOutOfWorld(name, ProductVersion.EP5);
				if (petSurfaceFloorJig != null)
				{
					petSurfaceFloorJig.RegisterParticipants(this.Actor, null);
					Vector3 invalid = Vector3.Invalid;
					Vector3 invalid2;
					// An explicit position gets a random facing. The other paths face along the
					// pet's current direction.
					if (layDownPosition != Vector3.Invalid)
					{
						invalid = layDownPosition;
						invalid2 = RandomUtil.GetRandomDirXZ();
					}
					else
					{
						if (base.Autonomous)
						{
							bool flag = this.Actor.LotCurrent == this.Actor.LotHome;
							Vector3 favoriteSleepingSpotPosition = this.Actor.SimDescription.PetManager.FavoriteSleepingSpotPosition;
							// On the home lot, the favorite spot is used with probability
							// kChanceToUseFavoriteSurfaceOrFloorSpot. Otherwise a special-case
							// spot is tried, and failing that the pet's current position is used.
							if (favoriteSleepingSpotPosition != Vector3.Invalid && flag && RandomUtil.RandomChance(PetManager.kChanceToUseFavoriteSurfaceOrFloorSpot))
							{
								invalid = favoriteSleepingSpotPosition;
							}
							else if (!flag || !this.Actor.SimDescription.PetManager.CheckForSpecialCaseSleepingSpot(ref invalid))
							{
								invalid = this.Actor.Position;
							}
						}
						else
						{
							// User-directed runs use the clicked point.
							invalid = base.Hit.mPoint;
						}
						invalid2 = this.Actor.ForwardVector;
					}
					FindGoodLocationBooleans findGoodLocationBooleans = FindGoodLocationBooleans.DefaultToClosestPoint;
					// Searches nearby for a valid placement and may move both the position and the
					// facing.
					if (GlobalFunctions.FindGoodLocationNearby(petSurfaceFloorJig, ref invalid, ref invalid2, 0f, GlobalFunctions.FindGoodLocationStrategies.All, findGoodLocationBooleans))
					{
						petSurfaceFloorJig.SetPosition(invalid);
						petSurfaceFloorJig.SetForward(invalid2);
						// Zero opacity keeps the jig invisible while it is in the world.
						petSurfaceFloorJig.SetOpacity(0f, 0f);
						petSurfaceFloorJig.AddToWorld();
						Route route = this.Actor.CreateRoute();
						route.DoRouteFail = false;
						// Both the jig and the pet are ignored so neither blocks the route to the
						// jig's slot.
						route.AddObjectToIgnoreForRoute(petSurfaceFloorJig.ObjectId);
						route.AddObjectToIgnoreForRoute(this.Actor.ObjectId);
						route.PlanToSlot( petSurfaceFloorJig, Slot.RoutingSlot_0);
						if (this.Actor.DoRoute(route))
						{
							return petSurfaceFloorJig;
						}
					}
					petSurfaceFloorJig.Destroy();
				}
				return null;
			}
		}

		/// <summary>
		/// Plays the Exit animation of a floor lie-down and pops the posture.
		/// </summary>
		public sealed class ExitLayDown : Interaction<Sim, GameObject>
		{
			private sealed class Definition : InteractionDefinition<Sim, GameObject, PetSurfacePosture.ExitLayDown>
			{
				protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Valid only when the pet's posture is on exactly this container.
					PetSurfacePosture posture = a.Posture as PetSurfacePosture;
					return posture != null && posture.Container == target;
				}
			}

			public static readonly InteractionDefinition Singleton = new PetSurfacePosture.ExitLayDown.Definition();

			/// <summary>
			/// Reuses the posture's own state machine to play Exit. Success means the posture
			/// actually changed after PopPosture.
			/// </summary>
			protected override bool Run()
			{
				 PetSurfacePosture petSurfacePosture = this.Actor.Posture as PetSurfacePosture;
                Actor.OverlayComponent.StopAllOverlays();
                mCurrentStateMachine = petSurfacePosture.CurrentStateMachine;
                AnimateSim("Exit");
                Actor.PopPosture();
                return Actor.Posture != petSurfacePosture;
			}
		}

		/// <summary>
		/// Sim side of the social where a sim pets a pet sitting on a raised surface.
		/// </summary>
		public class PetOnSurface : SocialInteractionA
		{
			public sealed class PetOnSurfaceDefinition : SocialInteractionA.Definition
			{
				public PetOnSurfaceDefinition() : base("Pet On Surface", new string[0], null, false)
				{
				}

				protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
				{
					PetSurfacePosture.PetOnSurface petOnSurface = new PetSurfacePosture.PetOnSurface();
					petOnSurface.Init(ref parameters);
					return petOnSurface;
				}

				/// <summary>
				/// Places the interaction under the GiveLove parent menu.
				/// </summary>
				public override string[] GetPath(bool isFemale)
				{
					return new string[]
				    {
                        Localization.LocalizeString(ActionData.GetParentMenuLocKey(ActionDataBase.ParentMenuType.GiveLove), new object[0])
				    };
				}

				/// <summary>
				/// The target must be in this posture, off the floor and on a pettable container,
				/// and the base social test must also pass.
				/// </summary>
				protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					PetSurfacePosture petSurfacePosture = target.Posture as PetSurfacePosture;
					return petSurfacePosture != null && !petSurfacePosture.IsOnFloor && petSurfacePosture.ICanBePetOnSurface && base.Test(actor, target, isAutonomous, ref greyedOutTooltipCallback);
				}
			}

			private const string kSocialKey = "Pet On Surface";

			public static readonly InteractionDefinition Singleton = new PetSurfacePosture.PetOnSurface.PetOnSurfaceDefinition();

			/// <summary>
			/// Order matters. The B side is pushed and synced before routing, then both sides wait
			/// for the Routed level before the social starts. Any failure returns false.
			/// </summary>
			protected override bool Run()
			{
				if (!this.SafeToSync())
				{
					return false;
				}
				if (!base.PushSocialB(new PetSurfacePosture.PetOnSurfaceSocialInteractionB.PetOnSurfaceSocialInteractionBDefinition(null, base.GetInteractionName(), false), 1f, true))
				{
					return false;
				}
				if (!this.StartSync(true))
				{
					return false;
				}
				if (!this.RouteToSurface())
				{
					return false;
				}
				this.Actor.SynchronizationLevel = Sim.SyncLevel.Routed;
				// Waits up to 40 for the pet to reach the Routed level too.
				if (!this.Actor.WaitForSynchronizationLevelWithSim(this.Target, Sim.SyncLevel.Routed, 40f))
				{
					return false;
				}
				base.StandardEntry(false);
				base.StartSocial("Pet On Surface");
				((SocialInteraction)base.LinkedInteractionInstance).Rejected = base.Rejected;
				this.Actor.LookAtManager.DisableLookAts();
				// x is the petting sim and y is the pet.
				base.EnterStateMachine("PetOnSurface", "Enter", new string[]
				{
					"x",
					"y"
				});
				base.SetParameter("IsMirrored", this.IsMirrored());
				base.BeginCommodityUpdates();


                // The state depends on the container type and on whether the pet rejected the
                // social.
                string jazzState = this.GetJazzState();
                base.AnimateJoinSims(jazzState);
                base.EndCommodityUpdates(true);
                base.AnimateJoinSims("Exit");
                base.FinishSocial("Pet On Surface", true);
                base.FinishLinkedInteraction();
                base.WaitForSyncComplete();
                // The LovedPet buff and the social events in both directions are sent only when
                // the pet accepted.
                if (!base.Rejected)
                {
                    this.Target.BuffManager.AddElement(BuffNames.LovedPet, Origin.FromBeingPetted);
                    EventTracker.SendEvent(new SocialEvent(EventTypeId.kSocialInteraction, this.Actor, this.Target, "Pet On Floor", false, true, false, (CommodityTypes)0));
                    EventTracker.SendEvent(new SocialEvent(EventTypeId.kSocialInteraction, this.Target, this.Actor, "Pet On Floor", true, true, false, (CommodityTypes)0));
                }
                base.StandardExit(false);

				return true;
			}

			/// <summary>
			/// Look-ats are disabled only after StandardEntry in Run, so they are re-enabled only
			/// when it was called.
			/// </summary>
			public override void Cleanup()
			{
				if (base.StandardEntryCalled)
				{
					this.Actor.LookAtManager.EnableLookAts();
				}
				base.Cleanup();
			}

			private bool IsMirrored()
			{
				PetSurfacePosture petSurfacePosture = this.Target.Posture as PetSurfacePosture;
				return petSurfacePosture != null && petSurfacePosture.IsMirrored;
			}

			/// <summary>
			/// Uses the seating routing slot when one exists. Otherwise routes to a counter surface
			/// slot.
			/// </summary>
			private bool RouteToSurface()
			{
				Slot seatingRoutingSlot = this.GetSeatingRoutingSlot();
				if (seatingRoutingSlot != Slot.Unset)
				{
					return this.Actor.RouteToSlot(this.Target.Posture.Container, seatingRoutingSlot);
				}
				return this.RouteToCounter();
			}

			/// <summary>
			/// For small pets, returns the part's north-facing routing slot. For full-size dogs,
			/// looks at the seats on either side of the part's seat and uses the north slot of
			/// whichever one holds the pet. Otherwise returns Slot.Unset.
			/// </summary>
			public Slot GetSeatingRoutingSlot()
			{
				Slot result = Slot.Unset;
				PetSurfacePosture petSurfacePosture = this.Target.Posture as PetSurfacePosture;
				if (petSurfacePosture != null)
				{
					SitData target = petSurfacePosture.Part.Target;
					if (target != null)
					{
						if (!this.Target.IsFullSizeDog)
						{
							result = target.GetRoutingSlotForDirection(SitDirection.N);
						}
						else
						{
							ISittable sittable = target.Sittable;
							if (sittable != null)
							{
								Seat seat = sittable.PartComponent.GetPart(target.RoutingSlot[0]) as Seat;
								if (seat != null)
								{
									Seat seat2 = seat.Left;
									if (seat2 != null && seat2.ContainedSim == this.Target)
									{
										result = seat2.GetRoutingSlotForDirection(SitDirection.N);
									}
									else
									{
										seat2 = seat.Right;
										if (seat2 != null && seat2.ContainedSim == this.Target)
										{
											result = seat2.GetRoutingSlotForDirection(SitDirection.N);
										}
									}
								}
							}
						}
					}
				}
				return result;
			}

			/// <summary>
			/// Works only for ISurface containers. Routes to the surface slot matching the part's
			/// containment slot and shows a route-failure balloon if that fails.
			/// </summary>
			private bool RouteToCounter()
			{
				PetSurfacePosture petSurfacePosture = this.Target.Posture as PetSurfacePosture;
				if (petSurfacePosture != null)
				{
					PetSurfaceData target = petSurfacePosture.Part.Target;
					if (target != null)
					{
						ISurface surface = target.Container as ISurface;
						if (surface != null)
						{
							SurfaceSlot surfaceSlotFromContainmentSlot = surface.Surface.GetSurfaceSlotFromContainmentSlot(target.GetContainmentSlot());
							if (surfaceSlotFromContainmentSlot != null && surfaceSlotFromContainmentSlot.RouteToSurfaceSlot(this.Actor, surface))
							{
								return true;
							}
							this.Actor.PlayRouteFailure(surface.GetThoughtBalloonThumbnailKey());
							return false;
						}
					}
				}
				return false;
			}

			/// <summary>
			/// Counters provide their own state for accept or reject. Every other container uses
			/// the sofa states.
			/// </summary>
			private string GetJazzState()
			{
				ICounter counter = this.Target.Posture.Container as ICounter;
				if (counter != null)
				{
					return counter.GetPetOnSurfaceJazzState(!this.Rejected);
				}
				if (!Rejected)
				{
					return "Accept Sofa";
				}
				return "Reject Sofa";
			}
		}

		/// <summary>
		/// Pet side of the petting social. It keeps the pet synchronized, makes it sit up, and
		/// loops until the petting sim finishes.
		/// </summary>
		private sealed class PetOnSurfaceSocialInteractionB : SocialInteractionB
		{
			public sealed class PetOnSurfaceSocialInteractionBDefinition : SocialInteractionB.Definition
			{
				public PetOnSurfaceSocialInteractionBDefinition()
				{
				}

				public PetOnSurfaceSocialInteractionBDefinition(string key, string name, bool allowCarryChild) : base(key, name, allowCarryChild)
				{
				}

				protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
				{
					SocialInteractionB socialInteractionB = new PetSurfacePosture.PetOnSurfaceSocialInteractionB();
					socialInteractionB.Init(ref parameters);
					return socialInteractionB;
				}
			}

			/// <summary>
			/// This side disables look-ats without calling StandardEntry, so the flag tells Cleanup
			/// to re-enable them.
			/// </summary>
			private bool mLookAtsDisabled;

			protected override bool Run()
			{
				this.Actor.OnSocializedWith();
				if (base.LinkedInteractionInstance == null)
				{
					return false;
				}
				// The petting sim's linked interaction must still be queued or in transition, or
				// else this side quits.
				if (!this.Target.InteractionQueue.HasInteraction(base.LinkedInteractionInstance) && this.Target.InteractionQueue.TransitionInteraction != base.LinkedInteractionInstance)
				{
					return false;
				}
				if (!this.StartSync(false))
				{
					// On failure the exit reason is passed back so the petting sim stops too.
					base.CopyExitReasonToLinkedInteraction();
					return false;
				}
				// Makes a lying pet sit up before it is petted.
				if (!ForceSitPoseIfNeeded())
				{
					base.CopyExitReasonToLinkedInteraction();
					return false;
				}
				this.Actor.SynchronizationLevel = Sim.SyncLevel.Routed;
				this.Actor.LookAtManager.DisableLookAts();
				this.mLookAtsDisabled = true;
				if (!this.Actor.WaitForSynchronizationLevelWithSim(this.Target, Sim.SyncLevel.Routed, 40f))
				{
					return false;
				}
				base.AddMotiveArrow(CommodityKind.Social, true);
				base.BeginCommodityUpdates();
				// Loops until the exit condition is met. The master interaction is then allowed to
				// finish before commodity updates end.
				bool flag = base.DoLoop(ExitReason.Default);
				base.CopyExitReasonToLinkedInteraction();
				base.WaitForMasterInteractionToFinish();
				base.EndCommodityUpdates(flag);
				base.WaitForSyncComplete();
				return flag;
			}

			public override void Cleanup()
			{
				if (base.StandardEntryCalled || this.mLookAtsDisabled)
				{
					this.Actor.LookAtManager.EnableLookAts();
				}
				base.Cleanup();
			}

			/// <summary>
			/// Always returns true. Full-size dogs are left as they are, and other pets sit up when
			/// they are lying down.
			/// </summary>
			private bool ForceSitPoseIfNeeded()
			{
				if (!this.Actor.IsFullSizeDog)
				{
					PetSurfacePosture petSurfacePosture = this.Actor.Posture as PetSurfacePosture;
					if (petSurfacePosture != null)
					{
						petSurfacePosture.ForceSitPosition();
					}
				}
				return true;
			}
		}

		/// <summary>
		/// Hidden interaction queued by SwitchPosture. It toggles between the idle and lay down
		/// states, and the state-entered handlers then update mIsLayingDown.
		/// </summary>
		private sealed class SwitchIdlePose : Interaction<Sim, Sim>
		{
			private sealed class Definition : InteractionDefinition<Sim, Sim, PetSurfacePosture.SwitchIdlePose>
			{
				/// <summary>
				/// No conditions. Run checks the posture itself.
				/// </summary>
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new PetSurfacePosture.SwitchIdlePose.Definition();

			protected override bool Run()
			{
				PetSurfacePosture petSurfacePosture = this.Actor.Posture as PetSurfacePosture;
				if (petSurfacePosture != null)
				{
					if (petSurfacePosture.IsLayingDown)
					{
						petSurfacePosture.CurrentStateMachine.RequestState("x", PetSurfacePosture.kJazzStateIdle);
					}
					else
					{
						petSurfacePosture.CurrentStateMachine.RequestState("x", PetSurfacePosture.kJazzStateLayDown);
					}
				}
				return true;
			}
		}
	}
}
