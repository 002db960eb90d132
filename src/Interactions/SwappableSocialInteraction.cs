/*
 * Base for a long-running paired social in which each Sim runs its own Implementor instance and
 * the two instances point at each other. EnsureLinkedInteraction fills in whichever of
 * LinkedInteractionInstance and OtherBaseInteraction is missing from the other one. When a
 * higher-priority interaction interrupts the loop, OnHigherPriorityNext decides whether it is a
 * nested social to run inside this one or a real exit.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.ActorSystems;

namespace Sims3.Gameplay.Interactions
{
	public abstract class SwappableSocialInteraction<Implementor> : SocialInteractionBase
		where Implementor : SwappableSocialInteraction<Implementor>
	{
		/// <summary>
		/// The partner Sim's instance of the same interaction.
		/// </summary>
		protected Implementor OtherBaseInteraction;
		/// <summary>
		/// When set on either side, OnHigherPriorityNext treats the interruption as an exit instead
		/// of nesting.
		/// </summary>
		protected bool ForceExitNested;

		protected void EnsureLinkedInteraction()
		{
			if (LinkedInteractionInstance == null)
			{
				LinkedInteractionInstance = OtherBaseInteraction as InteractionInstance;
			}
			else if (OtherBaseInteraction == null)
			{
				OtherBaseInteraction = LinkedInteractionInstance as Implementor;
			}
			if (OtherBaseInteraction == null)
			{
				// Neither link yielded a partner, so the loop is told to exit.
				Actor.AddExitReason(ExitReason.NullValueFound);
			}
		}

		protected bool DoLoop()
		{
			// If the interruption is already pending, the loop is skipped and reported as
			// completed.
			if (Actor.HasExitReason(ExitReason.HigherPriorityNext))
			{
				return true;
			}

			return DoLoop(ExitReason.Default);
		}

		protected bool OnHigherPriorityNext()
		{
			if (ForceExitNested || OtherBaseInteraction.ForceExitNested)
			{
				return true; // Early exit is wanted
			}

			NestedSocialInteraction<Implementor> next = Actor.InteractionQueue.GetNextInteraction() as NestedSocialInteraction<Implementor>;
			// Only the master side of the nested social sets up the pair: it gets this instance as
			// its parent, and a matching non-master copy is queued next for Target with the
			// partner's instance as its parent.
			if (next != null && next.IsMaster)
			{
				Actor.SynchronizationLevel = Sim.SyncLevel.Started;
				next.ReturnInstance = this as Implementor;
				next.GroupId = GroupId;
				next.MustRun = true;
				NestedSocialInteraction<Implementor> other = next.InteractionDefinition.CreateInstance(Actor, Target, next.GetPriority(), false, this.CancellableByPlayer) as NestedSocialInteraction<Implementor>;
				other.IsMaster = false;
				other.ReturnInstance = OtherBaseInteraction;
				other.LinkedInteractionInstance = next;
				other.GroupId = OtherBaseInteraction.GroupId;
				other.MustRun = true;
				Target.InteractionQueue.AddNext(other);
			}

			// True (exit) only when nothing nested of this parent type is next; a nested social
			// that is not master also returns false.
			return next == null;
		}
	}
}
