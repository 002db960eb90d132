/*
 * Runs a two-Sim social through the group-talk system, aimed at seated conversations and
 * long-range invites. Run checks snubs and sync, then lets PreRegisterGroupTalk route a standing
 * actor and registers group talk. Next, PushGroupChatB queues a linked GroupChatB on the target,
 * and Run waits for the target to commit, starts the social and picks a loop count. The DoLoop
 * callback trades speaking turns until it adds an exit reason, after which Run tears the talk down
 * and sends a social event for each Sim.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Actors;
using Sims3.UI;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.UI.CAS;
using Sims3.SimIFace;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.ChildAndTeenUpdates;

namespace Sims3.Gameplay.Socializing
{
	public class SeatedSocialInteractionA : SocialInteractionA
	{
		[Tunable]
		[TunableComment("Minimum number of talk loops to play.")]
		private static int kMinimumTalkLoops = 3;
		[TunableComment("Maximum number of talk loops to play.")]
		[Tunable]
		private static int kMaximumTalkLoops = 5;
		[Tunable]
		[TunableComment("Minutes to pause between loops.")]
		private static int kMidLoopPause = 0;

		public class SeatedDefinition : Definition
		{
			const string sLocalizationKey = "Gameplay/Socializing/SeatedSocialInteractionA/Seate";

			private bool mIsLongRange;

			private static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
			}

			public bool IsLongRange
			{
				get { return mIsLongRange; }
			}

			public SeatedDefinition(string name, string[] path, ActiveTopic topic, bool initialGreet, bool isLongRange)
				: base(name, path, topic, initialGreet)
			{
				mIsLongRange = isLongRange;
			}

			public SeatedDefinition(string name, string[] path, ActiveTopic topic, bool initialGreet, TraitNames trait, bool isLongRange)
				: base(name, path, topic, initialGreet, trait)
			{
				mIsLongRange = isLongRange;
			}

			protected SeatedDefinition()
			{ }

			protected override string GetInteractionName(Sim s, Sim target, InteractionObjectPair interaction)
			{
				string result = base.GetInteractionName(s, target, interaction);
				// A long-range social wraps the base name in the InviteOverSocial string.
				if (mIsLongRange)
				{
					return LocalizeString("InviteOverSocial", result);
				}
				else
				{
					return result;
				}
			}

			protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
			{
				SeatedSocialInteractionA instance = new SeatedSocialInteractionA();
				instance.Init(ref parameters);
				return instance;
			}

			protected override bool Test(Sim initiatingSim, Sim targetSim, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// The carrying-child check runs first and fails without setting a tooltip
				// callback.
				ActionData ad = ActionData.Get(ActionKey);
				if (ad != null
					&& ad.IsDisallowedWhileCarryingChild(initiatingSim, targetSim))
				{
					return false;
				}

				return base.Test(initiatingSim, targetSim, isAutonomous, ref greyedOutTooltipCallback) 
					&& IsValidToRun(initiatingSim, targetSim, isAutonomous, mIsLongRange);
			}
		}

		public virtual int MinimumTalkLoops { get { return kMinimumTalkLoops; } }
		public virtual int MaximumTalkLoops { get { return kMaximumTalkLoops; } }
		public virtual int MidLoopPause { get { return kMidLoopPause; } }

		private bool mbSimAnimated;
		private bool mbDoingReply;
		private int mRemainingLoops;
		private DateAndTime mLastLoopTime;

		/// <summary>
		/// Passes whenever both Sims can share a group talk. Otherwise only a user-directed social
		/// passes, and only if it is long range or the target is in a seated social posture.
		/// </summary>
		protected static bool IsValidToRun(Sim actor, Sim target, bool autonomous, bool isLongRange)
		{
			if (actor.CanBeInSameGroupTalkAsMe(target))
			{
				return true;
			}

			if (!autonomous)
			{
				if (isLongRange)
				{
					return true;
				}
				if (target.Posture is ISeatedSocialPosture)
				{
					return true;
				}
			}
			return false;
		}

		protected override bool Run()
		{
			if (SnubManager.InterruptSocial(this))
			{
				return false;
			}
			if (!SafeToSync())
			{
				return false;
			}

			// May route a standing actor to the target; a failure here returns before any group
			// talk is registered.
			if (!PreRegisterGroupTalk())
			{
				return false;
			}

			Actor.RegisterGroupTalk();
			PushGroupChatB();
			Actor.LoopIdle();

			Actor.GroupTalkCurrentSpeaker = Actor;
			Actor.SynchronizationRole = Sim.SyncRole.Initiator;
			Actor.SynchronizationTarget = Target;
			Actor.LoopIdle();
			Actor.SynchronizationLevel = Sim.SyncLevel.Committed;

			// LinkedInteractionInstance is set only when PushGroupChatB queued a GroupChatB. Only
			// then does the actor wait, up to 15, for the target to reach Committed.
			if (null != LinkedInteractionInstance
				&& false == Actor.WaitForSynchronizationLevelWithSim(Target, Sim.SyncLevel.Committed, 15f))
			{
				Actor.ClearSynchronizationData();
				return false;
			}

			StartSocialContext();
			
			string key = (InteractionDefinition as Definition).ActionKey;
			StartSocial(key);
			InitiateSocialUI(Actor, Target);

			BeginCommodityUpdates();
			Actor.GroupTalkCurrentSpeaker = Actor;
			Actor.GroupTalkSimToTalkTo = Target;

			// ActionData with a loop state picks the count between its MinNumLoops and
			// MaxNumLoops, and ActionData without one gives 0. With no ActionData the count falls
			// between MinimumTalkLoops and MaximumTalkLoops (3 and 5 as tuned). For a non-Ask
			// action a count of 0 still plays one counted turn: mRemainingLoops drops to -1 and
			// DoLoop finishes.
			if (ActionData != null)
			{
				if (ActionData.HasLoopState)
				{
					mNumLoops = RandomUtil.GetInt(ActionData.MinNumLoops, ActionData.MaxNumLoops);
				}
				else
				{
					mNumLoops = 0;
				}
			}
			else
			{
				mNumLoops = RandomUtil.GetInt(MinimumTalkLoops, MaximumTalkLoops);
			}

			mRemainingLoops = mNumLoops;

			Actor.LookAtManager.SetInteractionLookAt(Target, 90, LookAtJointFilter.Face);
			Target.LookAtManager.SetInteractionLookAt(Actor, 90, LookAtJointFilter.Face);

			mLastLoopTime = SimClock.CurrentTime();
			// Runs the inherited loop with this class's DoLoop as the per-turn callback; the
			// callback ends it by adding an exit reason.
			DoLoop(ExitReason.Default, new InsideLoopFunction(DoLoop), null);

			Actor.UnregisterGroupTalk();
			Actor.ClearSynchronizationData();
			PostUnregisterGroupTalk();

			EndCommodityUpdates(true);

			EventTracker.SendEvent(new SocialEvent(EventTypeId.kSocialInteraction, Actor, Target, this));
			EventTracker.SendEvent(new SocialEvent(EventTypeId.kSocialInteraction, Target, Actor, this));

			// True once the actor has spoken at least one turn, whether or not every planned loop
			// ran.
			return mbSimAnimated;
		}

		private void DoLoop(StateMachineClient smc, LoopData data)
		{
			bool waited = false;
			bool doLastLoop = false;

			if (Actor.GroupTalkIsValid)
			{
				if (Actor.GroupTalkCurrentSpeaker != Target)
				{
					Actor.GroupTalkCurrentSpeaker = Actor;
				}

				if (Actor.GroupTalkCurrentSpeaker == Actor)
				{
					Actor.GroupTalkSimToTalkTo = Target;
				}

				bool letOtherSimInitiateLoop = true;
				// For Ask actions the target may start a loop only until the actor has spoken. The
				// actor's last remaining loop becomes a hand-off so the target replies.
				if (ActionData != null && ActionData.Key.StartsWith("Ask"))
				{
					letOtherSimInitiateLoop = !mbSimAnimated;
					if (mRemainingLoops <= 1 && !mbDoingReply)
					{
						doLastLoop = true;
					}
				}

				waited = Actor.TryGroupTalk(letOtherSimInitiateLoop);
			}

			bool otherSimGroupTalk = Target.HasGroupTalk && Target.GroupTalkMembers.Contains(Actor);
			// Ends normally if the target has left the talk or the talk became invalid. Ends as a
			// failure if the two can no longer share a group talk.
			if (!otherSimGroupTalk || !Actor.GroupTalkIsValid)
			{
				Actor.AddExitReason(ExitReason.Finished);
				return;
			}

			if (!Actor.CanBeInSameGroupTalkAsMe(Target))
			{
				Actor.AddExitReason(ExitReason.SocializingFailed);
				return;
			}
			else
			{
				if (mbDoingReply)
				{
					if (Actor.GroupTalkLastSpeaker == Target)
					{
						Actor.AddExitReason(ExitReason.Finished);
						return;
					}
				}
				else if (waited || Actor.GroupTalkLastSpeaker == Actor)
				{
					// The check and the wait both read MidLoopPause.
					if (MidLoopPause > 0)
					{
						Actor.WaitForExitReason(MidLoopPause, ExitReason.Default);
					}

					// Records that the actor spoke; Run returns this flag and Cleanup keys the
					// social effect on it.
					mbSimAnimated = true;

					if (doLastLoop)
					{
						// Hands the floor to the target without counting this turn, so later
						// callbacks take the reply branch and finish once the target has spoken.
						mbDoingReply = true;
						Actor.GroupTalkCurrentSpeaker = Target;
						Actor.GroupTalkSimToTalkTo = Actor;
						return;
					}

					DateAndTime now = SimClock.CurrentTime();
					// A turn counts only if MinLoopTime minutes have passed since the last counted
					// one. The base MinLoopTime is 0, so every speaking turn counts, and with
					// mNumLoops = 3 the third such turn adds Finished.
					if (SimClock.ElapsedTime(TimeUnit.Minutes, mLastLoopTime, now) >= MinLoopTime)
					{
						mLastLoopTime = now;
						mRemainingLoops--;
					}

					if (mRemainingLoops <= 0)
					{
						Actor.AddExitReason(ExitReason.Finished);
					}
				}
			}
		}

		public override void Cleanup()
		{
			// A social in which the actor never got a turn skips the social effect.
			if (mbSimAnimated)
			{
				mTargetEffect = SocialEffect;

				if (mTargetEffect != null)
				{
					CallProceduralEffectAfterUpdate();
				}
			}

			base.Cleanup();
		}

		protected virtual float MinLoopTime
		{
			get { return 0f; }
		}

		protected virtual bool PreRegisterGroupTalk()
		{
			SeatedDefinition definition = (InteractionDefinition as SeatedDefinition);
			if (false == IsValidToRun(Actor, Target, Autonomous, definition.IsLongRange))
			{
				return false;
			}

			// Only a standing actor that cannot yet join the target's group talk routes there, and
			// a failed route aborts. A seated actor is never routed.
			if (Actor.Posture is Sim.StandingPosture
				&& false == Actor.CanBeInSameGroupTalkAsMe(Target)
				&& false == Sim.GroupChatB.RouteToGroupTalk(Actor, Target))
			{
				return false;
			}

			return true;
		}

		protected virtual void PushGroupChatB() {
			// If the target already talks with the actor, a GroupChatB is pushed only when the
			// target runs a SeatedSocialInteractionA whose own target is outside that talk.
			if (Target.HasGroupTalk && Target.GroupTalkMembers.Contains(Actor))
			{
				if (false == (Target.CurrentInteraction is SeatedSocialInteractionA))
				{
					return;
				}
				if (Target.GroupTalkMembers.Contains(Target.CurrentInteraction.Target as Sim))
				{
					// Target is talking to someone else already
					return;
				}
			}

			// A target running an IGroupTalk interaction gets its group talk registered; if that
			// talk already includes the actor, nothing is queued.
			if (Target.CurrentInteraction is IGroupTalk)
			{
				if (false == Target.HasGroupTalk)
				{
					Target.RegisterGroupTalk();
				}

				if (Target.HasGroupTalk && Target.GroupTalkMembers.Contains(Actor))
				{
					return;
				}
			}

			Sim.GroupChatB gi = Sim.GroupChatB.Singleton.CreateInstance(Actor, Target,
				this.GetPriority(), false, true) as Sim.GroupChatB;
			if (null != gi)
			{
				// Linked only when creation succeeds, which is what Run tests before waiting for
				// the target.
				LinkedInteractionInstance = gi;
				Target.InteractionQueue.Add(gi);
			}
		}

		/// <summary>
		/// Hook for subclasses, called by Run after the group talk is unregistered and the sync
		/// data cleared; the base does nothing.
		/// </summary>
		protected virtual void PostUnregisterGroupTalk()
		{
		}
	}
}
