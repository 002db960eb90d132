/*
 * Runs a social between sims when one is on horseback. If neither sim is in riding posture, Run
 * replaces the interaction with an ordinary SocialInteractionA continuation. Before group talk,
 * when the actor cannot yet share a group talk with the target, a rider's horse is given a
 * MountedSlaveSocialInteraction and the code waits until it runs. The pair is then routed into a
 * ring between kMinChatDistance and kMaxChatDistance of the target. The target is given a
 * GroupChatBWhileMounted unless it is already in a suitable group talk with the actor. On cleanup,
 * the exit reason is copied to the horse's interaction.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.RouteDestinations;
using Sims3.SimIFace.CAS;
using Sims3.UI;

namespace Sims3.Gameplay.Socializing
{
	public class MountedSocialInteractionA : SeatedSocialInteractionA
	{
		public class MountedSocialDefinition : SocialInteractionA.Definition
		{
			/// <summary>
			/// When set, the displayed name wraps the base name in the localized InviteOverSocial
			/// string. RouteToGroupTalk carries the flag into DismountFirst definitions.
			/// </summary>
			private bool mIsLongRange;

			public bool IsLongRange => mIsLongRange;

			public MountedSocialDefinition(string name, string[] path, ActiveTopic topic, bool initialGreet, bool isLongRange)
				: base(name, path, topic, initialGreet)
			{
				mIsLongRange = isLongRange;
			}

			public MountedSocialDefinition(string name, string[] path, ActiveTopic topic, bool initialGreet, TraitNames trait, bool isLongRange)
				: base(name, path, topic, initialGreet, trait)
			{
				mIsLongRange = isLongRange;
			}

			protected MountedSocialDefinition()
			{
			}

			private static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString("Gameplay/Socializing/MountedDefinition:" + name, parameters);
			}

			protected override string GetInteractionName(Sim s, Sim target, InteractionObjectPair interaction)
			{
				string interactionName = base.GetInteractionName(s, target, interaction);
				if (mIsLongRange)
				{
					return LocalizeString("InviteOverSocial", interactionName);
				}
				return interactionName;
			}

			protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
			{
				MountedSocialInteractionA mountedSocialInteractionA = new MountedSocialInteractionA();
				mountedSocialInteractionA.Init(ref parameters);
				return mountedSocialInteractionA;
			}

			protected override bool Test(Sim initiatingSim, Sim targetSim, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// Blocks the interaction only when action data exists and disallows it while
				// carrying a child. Riding posture is not checked here.
				ActionData actionData = ActionData.Get(ActionKey);
				if (actionData != null && actionData.IsDisallowedWhileCarryingChild(initiatingSim, targetSim))
				{
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Has constructors only. RouteToGroupTalk creates it when a horse initiator's fallback
		/// route is planned toward another horse.
		/// </summary>
		public class DismountFirstMountedSocialDefinition : MountedSocialDefinition
		{
			protected DismountFirstMountedSocialDefinition()
			{
			}

			public DismountFirstMountedSocialDefinition(string name, string[] path, ActiveTopic topic, bool initialGreet, TraitNames trait, bool isLongRange)
				: base(name, path, topic, initialGreet, trait, isLongRange)
			{
			}
		}

		[Tunable]
		[TunableComment("Minimum number of talk loops to play.")]
		public static int kMinimumMountedTalkLoops = 3;

		[Tunable]
		[TunableComment("Maximum number of talk loops to play.")]
		public static int kMaximumMountedTalkLoops = 5;

		[Tunable]
		[TunableComment("Minutes to pause between loops.")]
		public static int kMidLoopMountedPause;

		/// <summary>
		/// Together with kMaxChatDistance, this sets the inner and outer radius of the ring around
		/// the target that routing aims for.
		/// </summary>
		[Tunable]
		[TunableComment("Minimum distance for route to chatB")]
		public static float kMinChatDistance = 2f;

		[Tunable]
		[TunableComment("Maximum distance for route to chatB")]
		public static float kMaxChatDistance = 4f;

		/// <summary>
		/// Holds the horse's slave interaction. It is set in PreRegisterGroupTalk and cleared in
		/// PostUnregisterGroupTalk.
		/// </summary>
		private MountedSlaveSocialInteraction mHorseInteraction;

		public override int MinimumTalkLoops
		{
			get
			{
				return kMinimumMountedTalkLoops;
			}
		}

		public override int MaximumTalkLoops
		{
			get
			{
				return kMaximumMountedTalkLoops;
			}
		}

		public override int MidLoopPause
		{
			get
			{
				return kMidLoopMountedPause;
			}
		}

		protected override float MinLoopTime
		{
			get
			{
				return 3f;
			}
		}

		protected override bool Run()
		{
			// Applies only when neither sim is riding. The plain definition is rebuilt from the
			// same key, path, topic, greeting flag and trait, and the result of the continuation
			// push is returned.
			if (!Actor.IsInRidingPosture && !Target.IsInRidingPosture)
			{
				MountedSocialDefinition obj = InteractionDefinition as MountedSocialDefinition;
				SocialInteractionA.Definition definition = new SocialInteractionA.Definition(obj.ActionKey, obj.mPath, obj.Topic, obj.IsInitialGreeting, obj.mTrait);
				if (!TryPushAsContinuation(definition))
				{
					return false;
				}
				return true;
			}
			return base.Run();
		}

		public override void Cleanup()
		{
			// After the first call, mHorseInteraction is null, so any later call to
			// PostUnregisterGroupTalk does nothing.
			PostUnregisterGroupTalk();
			base.Cleanup();
		}

		protected override bool PreRegisterGroupTalk()
		{
			Sim sim = null;
			RidingPosture ridingPosture = Actor.RidingPosture;
			if (ridingPosture != null)
			{
				// A riding posture whose container is not a Sim makes the method return false.
				// Otherwise the horse's BridgeOrigin is cleared, and MakeRequest is called on it
				// if one was set.
				sim = (ridingPosture.Container as Sim);
				if (sim != null)
				{
					BridgeOrigin bridgeOrigin = sim.BridgeOrigin;
					sim.BridgeOrigin = null;
					if (bridgeOrigin != null)
					{
						bridgeOrigin.MakeRequest();
					}
				}
				else
				{
					return false;
				}
			}
			// When the actor can already be in the same group talk as the target, no horse
			// interaction is queued, no routing happens, and the method returns true.
			if (!Actor.CanBeInSameGroupTalkAsMe(Target))
			{
				if (sim != null)
				{
					MountedSlaveSocialInteraction mountedSlaveSocialInteraction = MountedSlaveSocialInteraction.SocialSingleton.CreateInstance(Actor, sim, GetPriority(), Autonomous, CancellableByPlayer) as MountedSlaveSocialInteraction;
					if (!sim.InteractionQueue.AddNext(mountedSlaveSocialInteraction))
					{
						return false;
					}
					mountedSlaveSocialInteraction.RiderInteraction = this;
					mHorseInteraction = mountedSlaveSocialInteraction;
					// The rider idles while this loop polls once per simulator yield. The loop
					// fails if the horse's queue disappears or loses the slave interaction, and it
					// succeeds once that interaction is running.
					Actor.LoopIdle();
					while (true)
					{
						if (sim.InteractionQueue == null || !sim.InteractionQueue.HasInteraction(mountedSlaveSocialInteraction))
						{
							return false;
						}
						if (sim.InteractionQueue.RunningInteraction == mountedSlaveSocialInteraction)
						{
							break;
						}
						Simulator.Sleep(0u);
					}
				}
				// An actor that is not mounted (sim is null) is still routed here whenever it
				// cannot yet join the target's group talk.
				if (!RouteToGroupTalk(Actor, Target, isInitiator: true))
				{
					return false;
				}
			}
			return true;
		}

		protected override void PostUnregisterGroupTalk()
		{
			if (mHorseInteraction != null)
			{
				CopyExitReasonToLinkedInteraction(Actor, mHorseInteraction);
				mHorseInteraction = null;
			}
		}

		protected override void PushGroupChatB()
		{
			// Returns early when the target already has a group talk that includes the actor,
			// unless the target is running a mounted social whose own target is outside that
			// group.
			if (Target.HasGroupTalk && Target.GroupTalkMembers.Contains(Actor) && 
				(!(Target.CurrentInteraction is MountedSocialInteractionA) ||
				 Target.GroupTalkMembers.Contains(Target.CurrentInteraction.Target as Sim)))
			{
				return;
			}
			// If the target is in a group-talk interaction, its group talk is registered if
			// needed. The method stops if the actor is then a member; otherwise it falls through
			// to queue the chat.
			if (Target.CurrentInteraction is IGroupTalk)
			{
				if (!Target.HasGroupTalk)
				{
					Target.RegisterGroupTalk();
				}
				if (Target.HasGroupTalk && Target.GroupTalkMembers.Contains(Actor))
				{
					return;
				}
			}
			// The queued chat is not autonomous, is cancellable, carries this social's passive
			// name, and becomes the linked interaction.
			Sim.GroupChatBWhileMounted groupChatBWhileMounted = Sim.GroupChatBWhileMounted.GroupChatBWhileMountedSingleton.CreateInstance(Actor, Target, GetPriority(), false, true) as Sim.GroupChatBWhileMounted;
			if (groupChatBWhileMounted != null)
			{
				SetupPassiveText(InteractionDefinition as SocialInteractionA.Definition);
				groupChatBWhileMounted.mPassiveName = mPassiveName;
				LinkedInteractionInstance = groupChatBWhileMounted;
				Target.InteractionQueue.Add(groupChatBWhileMounted);
			}
		}

		public static bool RouteToGroupTalk(Sim actor, Sim target, bool isInitiator)
		{
			// Each side resolves to its parent sim when it has one, so a mounted rider's route is
			// driven by the horse.
			Sim actualRider = actor.Parent as Sim ?? actor;
			Sim actualHorseOrMother = target.Parent as Sim ?? target;

			bool result;
			if (actualRider.IsHorse && actualHorseOrMother.IsHuman)
			{
				result = RouteToSocialArea(actualRider, actualHorseOrMother);
			}
			else
			{
				result = RouteToSocialAreaPreferringFrontOfTarget(actualRider, actualHorseOrMother);
			}
			bool routeFailed = !result;
			// The fallback applies only to an initiating horse. It plans a radial route between
			// the two positions without running it. If the plan succeeds and a mounted social is
			// running, a horse target gets a DismountFirst continuation, while any other target
			// gets a ForceSocial. Either success clears routeFailed, which skips the route-failure
			// reaction, but the original false result is still returned.
			if (!result && isInitiator && actualRider.IsHorse)
			{
				Route r = actor.CreateRoute();
				if (r.PlanToPointRadialRangeFromPoint(actualRider.Position, actualHorseOrMother.Position, kMinChatDistance, kMaxChatDistance).Succeeded())
				{
					MountedSocialInteractionA mountedSocialInteractionA = actor.InteractionQueue.RunningInteraction as MountedSocialInteractionA;
					if (mountedSocialInteractionA != null)
					{
						MountedSocialDefinition mountedSocialDefinition = mountedSocialInteractionA.InteractionDefinition as MountedSocialDefinition;
						if (actualHorseOrMother.IsHorse)
						{
							InteractionDefinition definition = new DismountFirstMountedSocialDefinition(mountedSocialDefinition.ActionKey, mountedSocialDefinition.mPath, mountedSocialDefinition.Topic, mountedSocialDefinition.IsInitialGreeting, mountedSocialDefinition.mTrait, mountedSocialDefinition.IsLongRange);
							InteractionInstance instance = definition.CreateInstance(target, actor, mountedSocialInteractionA.GetPriority(), mountedSocialInteractionA.Autonomous, mountedSocialInteractionA.CancellableByPlayer);
							if (actor.InteractionQueue.TryPushAsContinuation(mountedSocialInteractionA, instance))
							{
								routeFailed = false;
							}
						}
						else if (Sim.ForceSocial(actor, target, mountedSocialDefinition.ActionKey, mountedSocialInteractionA.GetPriority().Level, mountedSocialInteractionA.CancellableByPlayer, true, mountedSocialInteractionA.MustRun))
						{
							routeFailed = false;
						}
					}
				}
			}
			if (routeFailed)
			{
				actualRider.PlayRouteFailure(actualHorseOrMother);
			}
			return result;
		}

		/// <summary>
		/// Tries up to three routes, widening the cone around the target's forward vector from a
		/// quarter turn to three quarters and then the full circle. It returns true on the first
		/// route DoRoute completes. Non-horse actors prefer to face the target.
		/// </summary>
		private static bool RouteToSocialAreaPreferringFrontOfTarget(Sim actor, Sim target)
		{
			RadialRangeDestination radialRangeDestination = new RadialRangeDestination();
			radialRangeDestination.mCenterPoint = target.Position;
			radialRangeDestination.mfMinRadius = kMinChatDistance;
			radialRangeDestination.mfMaxRadius = kMaxChatDistance;
			radialRangeDestination.mfPreferredSpacing = 0.2f;
			radialRangeDestination.ScoreFunctionWeights[2u] = 1f;
			radialRangeDestination.mConeVector = target.ForwardVector;
			if (!actor.IsHorse)
			{
				radialRangeDestination.mFacingPreference = RouteOrientationPreference.Towards;
			}
			for (int i = 0; i < 3; i++)
			{
				switch (i)
				{
					case 0:
						radialRangeDestination.mfConeAngle = (float)Math.PI / 2f;
						break;
					case 1:
						radialRangeDestination.mfConeAngle = (float)Math.PI * 3f / 2f;
						break;
					default:
						radialRangeDestination.mfConeAngle = (float)Math.PI * 2f;
						break;
				}
				Route route = actor.CreateRoute();
				route.ExecutionFromNonSimTaskIsSafe = true;
				route.SetOption(Route.RouteOption.ForceProcByteCodeIgnoreDistance, true);
				route.SetOption(Route.RouteOption.ConsiderTargetsInUseByRoutingSim, true);
				route.SetOption(Route.RouteOption.ConsiderRoutingSimInUse, true);
				route.DoRouteFail = false;
				route.AddDestination(radialRangeDestination);
				route.Plan();
				if (actor.DoRoute(route))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Makes a single attempt over the full ring, with no cone and no facing preference.
		/// </summary>
		private static bool RouteToSocialArea(Sim actor, Sim target)
		{
			RadialRangeDestination radialRangeDestination = new RadialRangeDestination();
			radialRangeDestination.mCenterPoint = target.Position;
			radialRangeDestination.mfMinRadius = kMinChatDistance;
			radialRangeDestination.mfMaxRadius = kMaxChatDistance;
			radialRangeDestination.mfPreferredSpacing = 0.2f;
			radialRangeDestination.ScoreFunctionWeights[2u] = 1f;
			Route route = actor.CreateRoute();
			route.ExecutionFromNonSimTaskIsSafe = true;
			route.SetOption(Route.RouteOption.ForceProcByteCodeIgnoreDistance, true);
			route.SetOption(Route.RouteOption.ConsiderTargetsInUseByRoutingSim, true);
			route.SetOption(Route.RouteOption.ConsiderRoutingSimInUse, true);
			route.DoRouteFail = false;
			route.AddDestination(radialRangeDestination);
			route.Plan();
			return actor.DoRoute(route);
		}
	}
}
