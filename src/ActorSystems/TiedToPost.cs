/*
 * Holds a horse tied to a hitching post. The constructor puts the horse on the post's use list,
 * and PopulateInteractions gives it the post's untie interaction. OnExitPosture disposes the state
 * machine, removes that interaction and takes the horse off the post. While tied, routing and
 * normal socials are refused and the post is the container. Idle requests the machine's "Idle"
 * state and returns a bridge out through "Exit".
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using System;
using System.Collections.Generic;

using Sims3.Gameplay.ActorSystems;

namespace Sims3.Gameplay.ActorSystems
{
	public class TiedToPost : Posture
	{
		private TiedToPost()
		{
		}

		public TiedToPost(Sim horse, IHitchingPost hitch, StateMachineClient smc)
			: base(smc)
		{
			this.mHitchedHorse = horse;
			this.mHitchingPost = hitch;
			// Checks first so that re-entering the posture does not add the horse to the use list
			// twice.
			if (!this.mHitchingPost.IsActorUsingMe(this.mHitchedHorse))
			{
				this.mHitchingPost.AddToUseList(this.mHitchedHorse);
			}
		}

		public override bool PerformIdleLogic
		{
			get
			{
				return false;
			}
		}

		public override bool AllowsReactionOverlay()
		{
			return true;
		}

		public override bool AllowsNormalSocials()
		{
			return false;
		}

		public override bool AllowsRouting()
		{
			return false;
		}

		protected override void PopulateInteractions()
		{
			this.mHitchedHorse.AddInteraction(this.mHitchingPost.GetUntieDefinition());
		}

		public override IGameObject Container
		{
			get
			{
				return this.mHitchingPost;
			}
		}

		/// <summary>
		/// Scores 1 only for a precondition set asking for TiedToPost; null options or no match
		/// score 0.
		/// </summary>
		public override float GetAutonomyScoreMultiplierForInteraction(Sim actor, IGameObject target, PosturePreconditionOptionsData options)
		{
			if (options != null)
			{
				foreach (PosturePreconditionSetData item in options.Options)
				{
					if (item.Commodity == CommodityKind.TiedToPost)
					{
						return 1f;
					}
				}
			}
			return 0f;
		}

		public override string Name
		{
			get
			{
				// Appends the horse's age to the key, so each age uses its own posture name.
				return Localization.LocalizeString("Gameplay/Actors/Postures:TiedToPost" + this.mHitchedHorse.SimDescription.Age, new object[]
				{
					this.mHitchedHorse
				});
			}
		}

		/// <summary>
		/// IsTarget is satisfied only by the hitching post.
		/// </summary>
		public override float Satisfaction(CommodityKind condition, IGameObject target)
		{
			CommodityKind commodityKind = condition;
			if (commodityKind != CommodityKind.IsTarget)
			{
				if (commodityKind == CommodityKind.TiedToPost)
				{
					return 1f;
				}
			}
			else if (target == this.Container)
			{
				return 1f;
			}
			return 0f;
		}

		public override InteractionInstance GetStandingTransition()
		{
			// Leaving is delegated to the post at High priority.
			return this.mHitchingPost.GetStandingTransition(this.mHitchingPost, this.mHitchedHorse, new InteractionPriority(InteractionPriorityLevel.High), false, false);
		}

		public override BridgeOrigin Idle()
		{
			base.Idle();
			base.CurrentStateMachine.RequestState(true, "x", new string[]
			{
				"Idle"
			});
			return new BridgeOrigin(base.CurrentStateMachine, null, true, new string[]
			{
				"Exit"
			});
		}

		public override void Shoo(bool yield, List<Sim> shooedSims)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public override ScriptPosture GetSacsPostureParameter()
		{
			return ScriptPosture.k4LeggedTiedToPostHitchingPost;
		}

		public override Posture OnReset(IGameObject objectBeingReset)
		{
			return null;
		}

		public override void OnExitPosture()
		{
			if (base.CurrentStateMachine != null)
			{
				base.CurrentStateMachine.Dispose();
				base.CurrentStateMachine = null;
			}
			this.mHitchedHorse.RemoveInteractionByType(this.mHitchingPost.GetUntieDefinition());
			this.mHitchingPost.RemoveHorseFromPost(this.mHitchedHorse);
		}

		private Sim mHitchedHorse;

		private IHitchingPost mHitchingPost;
	}
}
