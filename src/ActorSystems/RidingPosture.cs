/*
 * Models a sim sitting on a horse as a posture that shares one "HorsebackRiding" state machine
 * with the horse's BeingRiddenPosture, where actor "y" is the rider and "x" is the horse.
 * AnimateAndStartRiding acquires and configures that machine, queues the mount animations, and
 * then StartRiding attaches the rider to the saddle slot and installs both postures; if attaching
 * fails, the machine is disposed. While mounted, Idle requests the "Idles" state, and ChooseIdle,
 * which runs on every entry into that state, picks a horse idle and derives the matching rider
 * clip, unless a buff idle has claimed that cycle. A persisted alarm, started in the constructor,
 * repeatedly checks whether an NPC rider should dismount, and it is removed on exit or reset.
 * PostDismount restores standing postures and footprints afterwards.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.SACS;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Environment;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using System;
using System.Collections.Generic;
using Sims3.UI;
using Sims3.Gameplay.Rewards;
using Sims3.Metadata;
using ThoughtBalloonAxis = Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonAxis;
using ThoughtBalloonPriority = Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonPriority;

namespace Sims3.Gameplay.ActorSystems
{
	public class RidingPosture : Posture, IDoNotGoToStandingOnTransitionFailed, IHaveCustomTransitionForNullPosturePreconditions
	{
		/// <summary>
		/// Joins the class key path, a colon and the given name into one key, so
		/// "RidingPostureName" is looked up under this class's path, with the gender choosing the
		/// variant.
		/// </summary>
		public static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
		}

		#region Data


		/// <summary>
		/// Default horse idle clip; GetRiderAnimationName turns it into
		/// "a_idle_stand_breathe_rider_y" for the rider.
		/// </summary>
		private const string kDefaultIdleName = "ah_idle_stand_breathe_x";

		private static readonly string sLocalizationKey = "Sims3/Gameplay/ActorSystems/RidingPosture";

		/// <summary>
		/// Read as a [min, max] pair: AddDismountAlarm draws a random delay between element 0 and
		/// element 1, here 30 to 120 sim minutes, for the first alarm only.
		/// </summary>
		[Tunable, TunableComment("Time in sim minutes before an NPC will initially dismount a horse.")]
		private static float[] kNPCDismountInitialTimeRange = new float[] { 30, 120 };

		/// <summary>
		/// Same [min, max] form, used for every later alarm, including reschedules when a
		/// selectable sim is near or the rider is not an NPC.
		/// </summary>
		[Tunable, TunableComment("Time in sim minutes before an NPC will dismount a horse after initial time has expired, and sim is in range.")]
		private static float[] kNPCDismountRefreshTimeRange = new float[] { 15, 30 };

		/// <summary>
		/// Measured from the horse's position in DismountCallback.
		/// </summary>
		[TunableComment("Radius to check for player controlled sims.  If a player controlled sim is found, the NPC dismount alarm will reset.")]
		[Tunable]
		private static float kNPCPlayerSimRadius = 20f;

		#endregion
		#region Member variables

		/// <summary>
		/// The rider; also the owner of the dismount alarm and the source of the interaction queue
		/// read by Satisfaction.
		/// </summary>
		private Sim mSim;
		/// <summary>
		/// The horse; Container and Mount both return it, and it is the target of added
		/// interactions and the dismount transition.
		/// </summary>
		private Sim mContainer;
		public Sim Mount
		{
			get { return mContainer; }
		}

		/// <summary>
		/// Holds kInvalidHandle whenever no dismount alarm is scheduled; RemoveDismountAlarm
		/// restores that value.
		/// </summary>
		protected AlarmHandle mForceDismountAlarm = AlarmHandle.kInvalidHandle;

		#endregion

		#region Methods

		private RidingPosture()
		{ }

		/// <summary>
		/// The state machine passed in is the same one the horse's BeingRiddenPosture uses. Both
		/// animation parameters are seeded with the default breathe idle so that "Idles" has clips
		/// before ChooseIdle first runs, and the initial dismount alarm starts here.
		/// </summary>
		public RidingPosture(Sim mount, Sim sim, StateMachineClient smc)
			: base(smc)
		{
			mSim = sim;
			mContainer = mount;
			CurrentStateMachine.AddPersistentStateEnteredEventHandler("Idles", new SacsEventHandler(ChooseIdle));
			CurrentStateMachine.SetParameter("AnimationNameX", kDefaultIdleName);
			CurrentStateMachine.SetParameter("AnimationNameY", GetRiderAnimationName(kDefaultIdleName, ProductVersion.EP5));
			AddDismountAlarm(true);
		}

		public override bool AllowsReactionOverlay()
		{
			return false;
		}

		public override bool AllowsNormalSocials()
		{
			return true;
		}

		public override bool AllowsRouting()
		{
			return true;
		}

		public override bool PerformIdleLogic
		{//riders arn't supposed to idle
			get { return false; }
		}

		/// <summary>
		/// Both interactions target the horse, not the rider.
		/// </summary>
		protected override void PopulateInteractions()
		{
			AddInteraction(Sim.GiveFreeRein.Singleton, mContainer);
			AddInteraction(Sim.ThrowRiderInteractionProxy.Singleton, mContainer);
		}

		public override IGameObject Container
		{
			get { return mContainer; }
		}

		public override string Name
		{
			get { return LocalizeString(mSim.IsFemale, "RidingPostureName", mContainer); }
		}

		/// <summary>
		/// Keeps an interaction's autonomy score only when one of its posture options asks for the
		/// Riding commodity; null options or no Riding option yield 0, removing it from autonomous
		/// choice while mounted.
		/// </summary>
		public override float GetAutonomyScoreMultiplierForInteraction(Sim actor, IGameObject target, PosturePreconditionOptionsData options)
		{
			if (options != null)
				foreach (PosturePreconditionSetData pp in options.Options)
				{
					if (pp.Commodity == CommodityKind.Riding)
						return 1f;
				}

			return 0;
		}

		/// <summary>
		/// Riding is always satisfied. IsTarget is satisfied for a null target, the rider or the
		/// horse, unless the head interaction is a social whose action data forbids mounted horses;
		/// other targets fall through to 0. CanGroupChat fails only for a long-range mounted social
		/// at the head of the queue.
		/// </summary>
		public override float Satisfaction(CommodityKind condition, IGameObject target)
		{
			switch (condition)
			{
				case CommodityKind.Riding:
					return 1f;
				case CommodityKind.IsTarget:
					if (target == null || target == mSim || target == mContainer)
					{
						InteractionInstance current = mSim.InteractionQueue.GetHeadInteraction();
						if ((current != null) && (current is SocialInteractionA))
						{
							ActionData data = (current as SocialInteractionA).ActionData;
							if (data != null)
								if (!data.SocialCanBeDoneToMounedHorse)
									return 0;
						}
						return 1f;
					}
					break;
				case CommodityKind.CanGroupChat:
					InteractionInstance active = mSim.InteractionQueue.GetHeadInteraction();
					if (active != null)
					{
						MountedSocialInteractionA.MountedSocialDefinition def = active.InteractionDefinition as MountedSocialInteractionA.MountedSocialDefinition;
						if (def != null)
						{
							if (def.IsLongRange)
								return 0;
						}
					}
					return 1f;
			}

			return 0;
		}

		/// <summary>
		/// Interactions without posture preconditions always get the dismount transition; otherwise
		/// the base class chooses.
		/// </summary>
		public override InteractionInstance GetTransition(InteractionInstance interaction)
		{
			InteractionInstance transition = null;
			if (interaction.PosturePreconditions == null)
			{
				transition = GetStandingTransition();
			}
			else
			{
				transition = base.GetTransition(interaction);
			}

			// Hack to hard attach instance
			Sim.Dismount dismount = transition as Sim.Dismount;
			if (dismount != null)
			{  // For deferred requests.
				// Storing the requested interaction on the Dismount lets it run once the rider is
				// off the horse.
				dismount.NextInteraction = interaction;
			}
			return transition;
		}

		public override InteractionInstance GetStandingTransition()
		{
			// Shared by GetTransition, DismountCallback and PushRiderToDismount; the rider acts on
			// the horse at the rider's inherited priority.
			return Sim.Dismount.Singleton.CreateInstance(Container, mSim, mSim.InheritedPriority(), false, false);
		}

		public override ScriptPosture GetSacsPostureParameter()
		{
			return ScriptPosture.eRiding;
		}

		public override void Shoo(bool yield, List<Sim> shooedSims)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Requests "Idles" for horse and rider, then sets mIdling so PlayScheduledIdle starts
		/// accepting buff idles, and hands back a bridge origin at the "Mounted" state.
		/// </summary>
		public override BridgeOrigin Idle()
		{
			base.Idle();
			CurrentStateMachine.SetParameter("IsHorseOnSlope", World.IsSimOnHill(mContainer.ObjectId));  //do this every idle, incase plane height shifts by object destruction
			CurrentStateMachine.RequestState(false, "x", "Idles");
			CurrentStateMachine.RequestState(true, "y", "Idles");
			mIdling = true;
			return new BridgeOrigin(CurrentStateMachine, null, "Mounted");
		}

		/// <summary>
		/// mIdling stays true from the first Idle until OnExitPosture. mPlayingDistressIdle marks
		/// that a buff idle was written into the parameters, so the next ChooseIdle leaves them
		/// alone.
		/// </summary>
		private bool mIdling = false, mPlayingDistressIdle = false;

		/// <summary>
		/// Runs on each entry into "Idles". If a buff idle is pending, it only clears the flag, so
		/// that clip plays this time. Otherwise it picks the horse's next standing idle and thought
		/// balloon, shows a rider balloon, and writes the horse clip as X and the derived rider
		/// clip as Y.
		/// </summary>
		public void ChooseIdle(StateMachineClient smc, IEvent evt)
		{
			if (!mPlayingDistressIdle)
			{
				// Horse idle.
				string animationName;
				ProductVersion version;
				object thought;
				ThoughtBalloonAxis axis;
				bool isDistressIdle;
				GetNextPostureIdle(mContainer, ScriptPosture.eStanding, IdleManager.sStandingIdleAnimations, out animationName, out thought, out axis, out isDistressIdle, out version);
				mContainer.DisplayIdleThoughtBalloon(thought, axis, ThoughtBalloonPriority.Low, false);

				// Generic riding idle.
				object balloonTarget = mSim.IdleManager.ChooseBalloon();
				mSim.DisplayIdleThoughtBalloon(balloonTarget, ThoughtBalloonAxis.kNeutral, ThoughtBalloonPriority.Low, false);

				// An empty idle name leaves the previous clips in place, so the last pair replays.
				if (!string.IsNullOrEmpty(animationName))
				{
					smc.SetParameter("AnimationNameX", animationName);

					string rider = GetRiderAnimationName(animationName, version);
					smc.SetParameter("AnimationNameY", rider);
					smc.SetProductVersion(version);
				}
			}
			else
				mPlayingDistressIdle = false;
		}
		public override void PlayScheduledIdle(IdleAnimationData idleAnimData, string jazzStateNamePrefix, bool isDistressIdle)
		{
			PlayScheduledIdle(mSim, idleAnimData, jazzStateNamePrefix, isDistressIdle);
		}
		/// <summary>
		/// Ignored until Idle has run, while a buff idle is already pending, and for non-buff idle
		/// data. For the rider, the horse keeps the default breathe clip as X and the rider's
		/// riding-posture buff clip goes in Y. For the horse, its standing buff clip goes in X and
		/// the rider clip derived from it goes in Y. Nothing changes if no clip is found.
		/// </summary>
		public void PlayScheduledIdle(Sim actor, IdleAnimationData idleAnimData, string jazzStateNamePrefix, bool isDistressIdle)
		{
			if (!mIdling)
				return;
			if (mPlayingDistressIdle)
				return;

			BuffIdleAnimationData buffIdleAnimData = idleAnimData as BuffIdleAnimationData;
			if (buffIdleAnimData != null)
			{
				ProductVersion version;
				string clipNameX, clipNameY, animationName;

				if (actor == mSim)
				{// Sim riding a horse.
					clipNameX = actor.IdleManager.GetBuffIdleClipForPosture(buffIdleAnimData.BuffInstance.BuffGuid, ScriptPosture.eRiding, out version);
					clipNameY = clipNameX;
					animationName = kDefaultIdleName;
				}
				else
				{// Horse being ridden.
					clipNameX = actor.IdleManager.GetBuffIdleClipForPosture(buffIdleAnimData.BuffInstance.BuffGuid, ScriptPosture.eStanding, out version);
					animationName = clipNameX;
					clipNameY = string.IsNullOrEmpty(clipNameX) ? string.Empty : GetRiderAnimationName(clipNameX, version);
				}

				if (!string.IsNullOrEmpty(clipNameX))
				{
					CurrentStateMachine.SetProductVersion(version);
					CurrentStateMachine.SetParameter("AnimationNameX", animationName);
					CurrentStateMachine.SetParameter("AnimationNameY", clipNameY);
					mPlayingDistressIdle = true;
				}
			}
		}

		/// <summary>
		/// Replaces every "ah_" with "a_" and every "_x" with "_rider_y"; for example
		/// "ah_idle_stand_breathe_x" becomes "a_idle_stand_breathe_rider_y". If that clip does not
		/// exist for the product version, the rider breathe clip is used instead.
		/// </summary>
		private string GetRiderAnimationName(string horseIdleName, ProductVersion productVersion)
		{
			string riderRoot = horseIdleName.Replace("ah_", "a_");
			riderRoot = riderRoot.Replace("_x", "_rider_y");
			if (!Animation.ClipExists(riderRoot, productVersion))
				riderRoot = "a_idle_stand_breathe_rider_y";

			return riderRoot;
		}

		#region overriden methods
		/// <summary>
		/// Unparents the rider and flags it for reset, disposes the shared machine and cancels the
		/// alarm; returning null leaves no posture to continue with.
		/// </summary>
		public override Posture OnReset(IGameObject objectBeingReset)
		{
			if (Container != null)
			{
				mSim.UnParent();
				mSim.SetObjectToReset();
			}

			if (CurrentStateMachine != null)
			{
				CurrentStateMachine.Dispose();
				CurrentStateMachine = null;
			}

			RemoveDismountAlarm();
			return null;
		}

		public override void OnExitPosture()
		{
			// A rider that is routing when the posture ends has its exit reason changed from
			// CancelledByPosture to CanceledByScript.
			if (mSim.IsRouting && mSim.HasExitReason(ExitReason.CancelledByPosture))
			{
				mSim.RemoveExitReason(ExitReason.CancelledByPosture);
				mSim.AddExitReason(ExitReason.CanceledByScript);
			}

			if (CurrentStateMachine != null)
			{
				CurrentStateMachine.Dispose();
				CurrentStateMachine = null;
			}

			// Clearing mIdling makes PlayScheduledIdle ignore buff idles after exit.
			mIdling = false;
			BorrowHorseSituation.OnExitRidingPosture(mSim, mContainer);
			RemoveDismountAlarm();
			base.OnExitPosture();
		}

		/// <summary>
		/// Carrying a child or an object is always compatible with riding; anything else defers to
		/// the base check.
		/// </summary>
		public override bool Compatible(Posture currentPosture)
		{
			if (currentPosture.Satisfies(CommodityKind.CarryingChild, null) ||
				currentPosture.Satisfies(CommodityKind.CarryingObject, null))
				return true;

			return base.Compatible(currentPosture);
		}

		private bool SimIsTalkingToOtherSim
		{
			get
			{
				// False only when the rider is both the current speaker and its own talk target;
				// every other combination counts as talking to someone else.
				return !(mSim.GroupTalkCurrentSpeaker == mSim && mSim.GroupTalkSimToTalkTo == mSim);
			}
		}

		public override bool GroupTalkStartTalking()
		{
			if (SimIsTalkingToOtherSim)
			{
				// The bridge origin is taken off the sim before its request is made, so it is used
				// once, on this machine.
				BridgeOrigin origin = mSim.BridgeOrigin;
				if (origin != null)
				{
					mSim.BridgeOrigin = null;
					origin.MakeOrSkipRequest(true, CurrentStateMachine);
				}

				// Plays "Talk" once, skippable; true reports that talking was handled, while the
				// solo branch loops idle and returns false.
				CurrentStateMachine.RequestState(true, "x", "Talk", DriverRequestFlags.PlayOnceAndReturn | DriverRequestFlags.Skippable);
				return true;
			}
			else
			{
				mSim.LoopIdle();
				return false;
			}
		}

		/// <summary>
		/// Same bridge handling as GroupTalkStartTalking, then "Listen"; this method returns false
		/// on both paths.
		/// </summary>
		public override bool GroupTalkStartListening()
		{
			if (SimIsTalkingToOtherSim)
			{
				BridgeOrigin origin = mSim.BridgeOrigin;
				if (origin != null)
				{
					mSim.BridgeOrigin = null;
					origin.MakeOrSkipRequest(true, CurrentStateMachine);
				}

				CurrentStateMachine.RequestState("x", "Listen");
			}
			else
				mSim.LoopIdle();

			return false;
		}

		/// <summary>
		/// Responses are played only when the rider is talking with another sim.
		/// </summary>
		public override bool GroupTalkPlayResponse(ReactionTypes response)
		{
			if (SimIsTalkingToOtherSim)
				return true;
			return false;
		}

		/// <summary>
		/// Stopping talk returns actor "x" to "Listen" rather than idling, as long as the
		/// conversation is with another sim.
		/// </summary>
		public override void GroupTalkStopTalking()
		{
			if (SimIsTalkingToOtherSim)
			{
				BridgeOrigin origin = mSim.BridgeOrigin;
				if (origin != null)
				{
					mSim.BridgeOrigin = null;
					origin.MakeOrSkipRequest(true, CurrentStateMachine);
				}

				CurrentStateMachine.RequestState("x", "Listen");
			}
			else
				mSim.LoopIdle();
		}

		/// <summary>
		/// While the rider is talking with another sim, nothing changes; otherwise it falls back to
		/// the looping idle.
		/// </summary>
		public override void GroupTalkStopListening()
		{
			if (SimIsTalkingToOtherSim)
				return;
			else
				mSim.LoopIdle();
		}

		#endregion

		#region npc dismount rotations
		/// <summary>
		/// Removing first keeps at most one alarm pending. The alarm is set on the rider and always
		/// persisted, so it survives saves.
		/// </summary>
		private void AddDismountAlarm(bool initial)
		{
			RemoveDismountAlarm();

			float time = 0;
			if (initial)
				time = RandomUtil.GetFloat(kNPCDismountInitialTimeRange[0], kNPCDismountInitialTimeRange[1]);
			else
				time = RandomUtil.GetFloat(kNPCDismountRefreshTimeRange[0], kNPCDismountRefreshTimeRange[1]);

			mForceDismountAlarm = mSim.AddAlarm(time, TimeUnit.Minutes, new AlarmTimerCallback(DismountCallback), "NPC Horse Dismount", AlarmType.AlwaysPersisted);
		}

		private void RemoveDismountAlarm()
		{
			mSim.RemoveAlarm(mForceDismountAlarm);
			mForceDismountAlarm = AlarmHandle.kInvalidHandle;
		}

		/// <summary>
		/// For an NPC rider, finding any selectable sim within kNPCPlayerSimRadius of the horse
		/// reschedules with the refresh range; finding none queues a dismount next at
		/// CriticalNPCBehavior priority and schedules no new alarm. Non-NPC riders just reschedule,
		/// so the check repeats while they stay mounted.
		/// </summary>
		private void DismountCallback()
		{
			RemoveDismountAlarm();

			if (mSim.IsNPC)
			{
				bool found = false;
				Sim[] sims = Queries.GetObjects<Sim>(mContainer.Position, kNPCPlayerSimRadius);
				foreach (Sim sim in sims)
				{
					if (sim.IsSelectable)
					{
						found = true;
						break;
					}
				}

				if (found)
				{
					AddDismountAlarm(false);
				}
				else
				{
					InteractionInstance dismount = GetStandingTransition();
					dismount.SetPriority(InteractionPriorityLevel.CriticalNPCBehavior);
					mSim.InteractionQueue.AddNext(dismount);
				}
			}
			else
			{
				AddDismountAlarm(false);
			}
		}

		#endregion

		/// <summary>
		/// Attempts to push a Dismount interaction onto the Rider's interaction stack
		/// </summary>
		/// <returns>Success or failure of pushing the interaction on the rider's stack</returns>
		public bool PushRiderToDismount()
		{
			InteractionInstance instance = GetStandingTransition();
			return mSim.InteractionQueue.AddNext(instance);
		}

		/// <summary>
		/// The rider is actor "y" and the horse is "x". A HoverBot rider gets one out-of-world
		/// accessory bound to both stirrup actors. The mount skill level is set only for saddled
		/// mounts. Both actors enter "Enter Standing" and request "Mount Horse" before StartRiding
		/// attaches them; on failure, the acquired machine is disposed.
		/// </summary>
		public static bool AnimateAndStartRiding(Sim rider, Sim horse, bool isBareback, bool isMirrored)
		{
			StateMachineClient smc = StateMachineClient.Acquire(rider, "HorsebackRiding");

			if (rider.SimDescription.TraitManager.HasElement(TraitNames.HoverBot))
			{
				//Remove legs
				IGameObject accessory = GlobalFunctions.CreateObjectOutOfWorld("accessoryDewBubbleBind", ProductVersion.EP11);
				if (accessory != null)
				{
					smc.SetActor("stirrupL", accessory);
					smc.SetActor("stirrupR", accessory);
				}
			}
			smc.SetActor("y", rider);
			smc.SetActor("x", horse);
			smc.SetParameter("IsMirroredMount", isMirrored);
			smc.SetParameter("IsBarebackMount", isBareback);
			smc.SetParameter("IsUnicorn", horse.SimDescription.IsUnicorn);

			if (!isBareback)
				smc.SetParameter("MountSkillLevel", RidingSkill.GetRandomizedMountSkillLevel(rider.SimDescription));

			smc.EnterState("y", "Enter Standing");
			smc.EnterState("x", "Enter Standing");
			smc.RequestState(false, "y", "Mount Horse");
			smc.RequestState(true, "x", "Mount Horse");
			bool attachedToHorse = StartRiding(rider, horse, smc);

			if (!attachedToHorse)
				smc.Dispose();

			return attachedToHorse;
		}

		private static bool StartRiding(Sim rider, Sim horse, StateMachineClient smc)
		{
			// Everything below depends on the rider attaching to the horse's saddle slot; if that
			// fails, no posture or skill is changed.
			if (Slots.IsSuccess(Slots.AttachToSlot(rider.ObjectId, horse.ObjectId, (uint)Sim.ContainmentSlots.HorseSaddle, true, false)))
			{
				// Both postures share smc, so the horse and rider animate through one machine.
				BeingRiddenPosture BeingRidden = new BeingRiddenPosture(horse, rider, smc);
				horse.Posture = BeingRidden;

				rider.SimRoutingComponent.DisableDynamicFootprint();
				RidingPosture Riding = new RidingPosture(horse, rider, smc);
				rider.Posture = Riding;

				// The Jumping and Racing skills are added to the horse before being read, so each
				// can record this rider; the rider's Riding skill records the horse only if the
				// rider already has it.
				horse.SkillManager.AddElement(SkillNames.Jumping);
				Jumping HorseJumpingSkill = horse.SkillManager.GetSkill<Jumping>(SkillNames.Jumping);
				if (HorseJumpingSkill != null)
					HorseJumpingSkill.AddRiderIfNeccessary(rider.SimDescription);

				horse.SkillManager.AddElement(SkillNames.Racing);
				Racing HorseRacingSkill = horse.SkillManager.GetSkill<Racing>(SkillNames.Racing);
				if (HorseRacingSkill != null)
					HorseRacingSkill.AddRiderIfNeccessary(rider.SimDescription);

				RidingSkill RidingSkill = rider.SkillManager.GetSkill<RidingSkill>(SkillNames.Riding);
				if (RidingSkill != null)
					RidingSkill.AddHorseIfNeccessary(horse.SimDescription);

				EventTracker.SendEvent(EventTypeId.kSimMountsHorse, rider, horse);

				Tutorialette.TriggerLesson(Lessons.Riding, rider);

				return true;
			}

			return false;
		}

		/// <summary>
		/// Sets both sims back to standing, re-enables and refreshes both dynamic footprints,
		/// resumes a paused SaddleSore buff if the rider has one, and raises the dismount event.
		/// </summary>
		public static void PostDismount(Sim actor, Sim horse)
		{
			//This should put the old parent footprint back where it was.
			actor.RoutingComponent.RoutingParent = null;

			//These are normal idles, so just set the posture to standing
			actor.Posture = actor.Standing;
			horse.Posture = horse.Standing;

			actor.SimRoutingComponent.EnableDynamicFootprint();
			actor.SimRoutingComponent.ForceUpdateDynamicFootprint();
			horse.SimRoutingComponent.EnableDynamicFootprint();
			horse.SimRoutingComponent.ForceUpdateDynamicFootprint();

			BuffManager manager = actor.BuffManager;
			if (manager != null && actor.BuffManager.HasElement(BuffNames.SaddleSore))
				actor.BuffManager.UnpauseBuff(BuffNames.SaddleSore);

			EventTracker.SendEvent(EventTypeId.kSimDismountsHorse, actor, horse);
		}

		/// <summary>
		/// True only when the sim's current posture is RidingPosture and its riding skill allows
		/// the horse to gallop.
		/// </summary>
		public static bool SimIsRidingHorseAndCanGallop(Sim sim)
		{
			RidingPosture ridingPosture = sim.Posture as RidingPosture;

			if (ridingPosture == null)
				return false;

			return RidingSkill.CanHorseBeingRiddenGallop(sim.SimDescription);
		}

		#endregion

	}
}
