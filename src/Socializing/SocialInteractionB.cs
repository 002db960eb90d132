/*
 * Implements the receiving half of a two-Sim social and pairs with the initiating interaction
 * through LinkedInteractionInstance, whose ActionData it reads when that is a SocialInteractionA.
 * Run first handles a riding actor by queuing a slave interaction on the mount and waiting until
 * it runs. It then receives or syncs the social, loops until exit, and hands its exit reason back
 * to the linked interaction. The nested definitions vary age checks, closed-venue use, fire use
 * and forced running. Cleanup finishes the slave interaction.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Socializing
{
	public class SocialInteractionB : SocialInteraction, IOverrideGetSlaveInteractionName, Sim.IHasCustomDismountLocation
	{
		public new class Definition : SocialInteractionDefinition<SocialInteractionB>, IOverrideStartInteractionBehavior, IUseTargetForAutonomousIsAllowedInRoomCheck, IScubaDivingInteractionDefinition
		{
			public readonly string Name;

			public readonly string Key;

			public readonly float SocialDist;

			/// <summary>
			/// Key and Name are set only here. With the parameterless constructor both stay null,
			/// and GetInteractionName then returns null.
			/// </summary>
			public Definition(string key, string name, bool allowCarryChild)
			{
                this.Key = key;
                Name = name;
                AllowCarryChild = allowCarryChild;
			}

			public Definition()
			{
			}

			protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair interaction)
			{
				return Name;
			}

			protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// The actor and target must be two distinct, non-null Sims, and nothing else is
				// checked here.
				return actor != null && target != null && actor != target;
			}

			/// <summary>
			/// This is left empty, so starting the interaction does nothing extra.
			/// </summary>
			public void StartInteraction(Sim actor, IGameObject target)
			{
			}
		}

        public class NoAgeCheckDefinition : Definition, IOverridesAgeTests
		{
			/// <summary>
			/// Passes a null key to Definition.
			/// </summary>
			public NoAgeCheckDefinition(string name, bool allowCarryChild) : base(null, name, allowCarryChild)
			{
			}

			public NoAgeCheckDefinition()
			{
			}

			public SpecialCaseAgeTests GetSpecialCaseAgeTests()
			{
				return SpecialCaseAgeTests.None;
			}
		}

        public class NoAgeOrClosedVenueCheckDefinition : NoAgeCheckDefinition, IAllowedOnClosedVenues
		{
			public NoAgeOrClosedVenueCheckDefinition(string name, bool allowCarryChild) : base(name, allowCarryChild)
			{
            }
            public NoAgeOrClosedVenueCheckDefinition()
			{

			}
		}

        public class DefinitionDeathInteraction : Definition, Controllers.IUsableDuringFire
		{
			public DefinitionDeathInteraction(string name, bool allowCarryChild) : base(null, name, allowCarryChild)
			{
			}

			private DefinitionDeathInteraction()
			{
			}

			/// <summary>
			/// Because this social is tied to a death, it is forced to run and the player cannot
			/// cancel it.
			/// </summary>
			protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
			{
				InteractionInstance result = base.CreateInstance(ref parameters);
				result.MustRun = true;
				result.CancellableByPlayer = false;
				return result;
			}
		}

		public class SocialInteractionBDismountRider : Definition
		{
			public SocialInteractionBDismountRider(string key, string name, bool allowCarryChild) : base(key, name, allowCarryChild)
			{
			}

			private SocialInteractionBDismountRider()
			{
			}
		}

		public class SocialInteractionBWhileOnMountDefinition : Definition
		{
			public SocialInteractionBWhileOnMountDefinition(string key, string name, bool allowCarryChild) : base(key, name, allowCarryChild)
			{
			}

			private SocialInteractionBWhileOnMountDefinition()
			{
			}
		}

		public class SocialInteractionBAllowedInBoxStall : Definition
		{
			public SocialInteractionBAllowedInBoxStall(string key, string name, bool allowCarryChild) : base(key, name, allowCarryChild)
			{
			}

			private SocialInteractionBAllowedInBoxStall()
			{
			}
		}
		/// <summary>
		/// Holds the interaction queued on the mount while the actor rides. StartSlaveInteraction
		/// sets it and Cleanup finishes it.
		/// </summary>
		private MountedSlaveSocialInteraction mSlaveInteraction;

		/// <summary>
		/// This is null unless the linked interaction is a SocialInteractionA.
		/// </summary>
		public ActionData ActionData
		{
			get
			{
				if (LinkedInteractionInstance is SocialInteractionA socialInteractionA)
				{
					return socialInteractionA.ActionData;
				}
				return null;
			}
		}

        /// <summary>
        /// Gets a value indicating whether we should perform a fun exit when this
        /// interaction stops running.
        /// </summary>
        /// <returns>True if we should perform a fun exit, false otherwhise.</returns>
		public override bool DoFunExit()
		{
			return FunExit || base.DoFunExit();
		}

		/// <summary>
		/// A stress exit is considered only when this instance or the tuning's tradeoff asks for
		/// one. In that case the actor's motives make the final decision.
		/// </summary>
		public override bool DoStressExit()
		{
			Tradeoff mTradeoff = InteractionObjectPair.Tuning.mTradeoff;
			if (!StressExit && !mTradeoff.StressExit)
			{
				return false;
			}
			return InstanceActor.Motives.StressExitCheck();
		}

		public bool StressExit;

		public bool FunExit;

		public override bool Test()
		{
			// If the linked interaction no longer passes its own test, this interaction fails too.
			if (LinkedInteractionInstance != null && !LinkedInteractionInstance.Test())
			{
				InteractionInstance currentInteraction = LinkedInteractionInstance.InstanceActor.CurrentInteraction;
				return false;
			}
			return base.Test();
		}

		protected override bool Run()
		{
			bool result = false;
			// If the mount never starts the slave interaction, the social is abandoned before any
			// socializing happens.
			if (!StartSlaveInteraction())
			{
				return false;
			}
			base.Actor.OnSocializedWith();
			if (LinkedInteractionInstance == null)
			{
				return false;
			}
			// The linked interaction must still be queued on the target or be its transition
			// interaction. Otherwise the partner has dropped it.
			if (!Target.InteractionQueue.HasInteraction(LinkedInteractionInstance) && Target.InteractionQueue.TransitionInteraction != LinkedInteractionInstance)
			{
				return false;
			}
			bool flag;
			// When Target.IsRiding(Actor) holds and the action data allows socials to a mounted
			// horse, StartSync replaces ReceiveSocialInteraction.
			if (Target.IsRiding(Actor) && ActionData != null && ActionData.SocialCanBeDoneToMounedHorse)
			{
				flag = StartSync(false);
			}
			else
			{
				flag = ReceiveSocialInteraction();
			}
			AddMotiveArrow(CommodityKind.Social, true);
			BeginCommodityUpdates();
			// The socializing posture is entered only when the partner is a SocialInteractionA. A
			// failed start is recorded as RouteFailed.
			if (flag)
			{
				if (LinkedInteractionInstance is SocialInteractionA)
				{
					Actor.EnterSocializingPosture(Target);
				}
				result = DoLoop(ExitReason.Default);
			}
			else
			{
				Actor.AddExitReason(ExitReason.RouteFailed);
			}
			// These steps run whether or not the social started. The linked interaction gets the
			// exit reason, the master finishes first, commodity updates end with the result, and
			// the sync completes before returning.
			CopyExitReasonToLinkedInteraction();
			WaitForMasterInteractionToFinish();
			EndCommodityUpdates(result);
			WaitForSyncComplete();
			return result;
		}

		public override void Cleanup()
		{
			FinishWithSlaveInteraction();
			base.Cleanup();
		}

		private bool StartSlaveInteraction()
		{
			// Only a riding actor needs a slave interaction, and any other actor passes straight
			// through with true.
			if (Actor.Posture is RidingPosture ridingPosture)
			{
				Sim finalTargetForInteractionsOp = ridingPosture.Container as Sim;
				mSlaveInteraction = MountedSlaveSocialInteraction.SocialSingleton.CreateInstance(Actor, finalTargetForInteractionsOp, GetPriority(), Autonomous, CancellableByPlayer) as MountedSlaveSocialInteraction;
				mSlaveInteraction.RiderInteraction = this;
                finalTargetForInteractionsOp.InteractionQueue.Add(mSlaveInteraction);
				// The loop yields with Sleep(0) between checks until the mount runs the slave
				// interaction. It gives up if the actor gains an exit reason or the mount drops
				// the slave interaction from its queue.
				while (finalTargetForInteractionsOp.CurrentInteraction != mSlaveInteraction)
				{
					if (Actor.HasExitReason() || !finalTargetForInteractionsOp.InteractionQueue.HasInteraction(mSlaveInteraction))
					{
						return false;
					}
					Simulator.Sleep(0u);
				}
			}
			return true;
		}

		public void FinishWithSlaveInteraction()
		{
			if (mSlaveInteraction != null)
			{
				mSlaveInteraction.FinishLinkedInteraction();
			}
		}

		public string GetSlaveInteractionName()
		{
			return GetInteractionName();
		}

		/// <summary>
		/// The rider is placed at the horse's own position with a distance of zero, and
		/// footPrintToIgnore is left unchanged.
		/// </summary>
		public Vector3 GetDismountLocation(Sim rider, Sim horse, out float distanceAway, ref GameObject footPrintToIgnore)
		{
			distanceAway = 0f;
			return horse.Position;
		}

		public SocialInteractionB()
		{
		}
	}
}
