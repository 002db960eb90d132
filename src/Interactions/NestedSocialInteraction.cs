/*
 * Lets a short social, such as a kiss, run between two Sims who are already in a longer paired
 * interaction, and then hands each Sim back to that interaction. The static Test checks that both
 * Sims are in the parent or in a nested social of the same parent type. DoResume relinks the two
 * parents through the remembered nested partner, resumes this Sim's parent and clears its queue
 * until that parent is at the front. NestedCuddleInteraction calls DoResume once from Cleanup
 * unless a subclass clears InvokeDoResumeOnCleanup.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Seating;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interactions
{
	public abstract class NestedSocialInteraction<ParentInteraction> : SocialInteractionBase
		where ParentInteraction : Interaction<Sim, Sim>
	{
		public ParentInteraction ReturnInstance;
		/// <summary>
		/// Last nested partner seen in LinkedInteractionInstance, kept so DoResume can relink the
		/// parents after the live link has been cleared.
		/// </summary>
		private NestedSocialInteraction<ParentInteraction> mPreviousLinkedInteractionInstance;
		public bool IsMaster = true;

		public override InteractionInstance LinkedInteractionInstance
		{
			get { return base.LinkedInteractionInstance; }
			set
			{
				base.LinkedInteractionInstance = value;
				// Only a non-null link replaces the remembered partner, so setting the link to
				// null leaves it intact.
				if (base.LinkedInteractionInstance != null)
				{
					mPreviousLinkedInteractionInstance = base.LinkedInteractionInstance as NestedSocialInteraction<ParentInteraction>;
				}
			}
		}

		protected static bool Test(Sim a, Sim target)
		{
			if (a.CurrentInteraction is ParentInteraction || a.CurrentInteraction is NestedSocialInteraction<ParentInteraction>)
			{
				if (target.CurrentInteraction is ParentInteraction || target.CurrentInteraction is NestedSocialInteraction<ParentInteraction>)
				{
					// Both Sims must already be in the parent or a nested one, and a Sim can never
					// target itself.
					return a != target;
				}
			}
			return false;
		}

		public override bool Test()
		{
			// Fails only when this instance is already at the head of the queue and has no parent
			// to return to.
			return Actor.InteractionQueue.GetHeadInteraction() != this || ReturnInstance != null;
		}

		protected bool StartSync()
		{
			return StartSync(IsMaster);
		}

		protected void DoResume()
		{
			if (ReturnInstance == null)
			{
				return;
			}
			
			// Removes the posture cancellation marks so they are not carried into the resumed
			// parent.
			if (Actor.IsSocializing)
			{
				Actor.RemoveExitReason(ExitReason.CancelledByPosture);
				Actor.Posture.HasBeenCanceled = false;
			}

			// Links this Sim's parent to the partner Sim's parent, read from the remembered nested
			// partner's ReturnInstance.
			if (ReturnInstance.LinkedInteractionInstance == null && mPreviousLinkedInteractionInstance != null)
			{
				ReturnInstance.LinkedInteractionInstance = mPreviousLinkedInteractionInstance.ReturnInstance as InteractionInstance;
			}

			ReturnInstance.Resume();

			InteractionInstance nextInteraction = Actor.InteractionQueue.GetNextInteraction();
			if (nextInteraction != null)
			{
				// Gives the parent the priority of whatever is queued next, so it is not placed
				// behind it.
				ReturnInstance.SetPriority(nextInteraction.GetPriority());
			}
			Actor.InteractionQueue.PushAsContinuation(ReturnInstance, true);

			ReturnInstance.Cancelled = false;

			// Drops queued interactions one by one until the parent is at the head or next in
			// line; if the queue runs empty first, the Sim is reset.
			while (true)
			{
				if (Actor.InteractionQueue.GetHeadInteraction() == ReturnInstance)
				{
					return;
				}

				nextInteraction = Actor.InteractionQueue.GetNextInteraction();
				if (nextInteraction == ReturnInstance)
				{
					return;
				}
				
				if (nextInteraction == null)
				{
					Actor.SetObjectToReset();
					return;
				}

				Actor.InteractionQueue.RemoveInteractionByRef(nextInteraction);
			}
		}
	}

	public abstract class NestedCuddleInteraction : NestedSocialInteraction<CuddleSeated>
	{
		public override void Cleanup()
		{
			if (InvokeDoResumeOnCleanup)
			{
				InvokeDoResumeOnCleanup = false;
				DoResume();
			}
			base.Cleanup();
		}

		/// <summary>
		/// Cleared once DoResume has run, or by a subclass, so Cleanup resumes the parent at most
		/// once.
		/// </summary>
		protected bool InvokeDoResumeOnCleanup = true;
	}
}
