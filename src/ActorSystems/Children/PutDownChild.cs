/*
 * Lets a sim carrying a baby or toddler set the child down, either at a spot PutDownClass looks
 * for or at a given location. Run first pairs itself with an interaction on the child. That is
 * either the child's own put-down request already under way or a new "BePutDown" interaction
 * started through ChildUtils. If the carrier stands on a terrain listed in
 * PutDownChildHere.kProhibitedTerrainTypes, Run routes to a road point, then builds a two-person
 * social jig and hands the work to ChildUtils.PutDownClass. Callers such as LetChildOut and
 * PutDownChildHere set PutDownType and PutDownTargetLocation before queueing the instance.
 */
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.UI;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Socializing;

namespace Sims3.Gameplay.ActorSystems.Children
{
	public class PutDownChild : SocialInteraction
	{
		private sealed class Definition : InteractionDefinition<Sim, Sim, PutDownChild>, IUsableDuringBirthSequence, IUsableDuringFire, IOverridesAgeTests
		{
			protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// A sim never targets itself, and only the sim whose carrying posture holds the
				// target can put it down.
				if (a == target)
				{
					return false;
				}

				return a.CarryingChildPosture != null && a.CarryingChildPosture.Child == target;
			}

			protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
			{
				return ChildUtils.Localize(target.IsFemale, "PutDown" + target.SimDescription.Age, target);
			}

			public SpecialCaseAgeTests GetSpecialCaseAgeTests()
			{
				return SpecialCaseAgeTests.None;
			}
		}

		public static readonly InteractionDefinition Singleton = new Definition();

		/// <summary>
		/// Passed to PutDownClass when it looks for a place to set the child.
		/// </summary>
		public GlobalFunctions.FindGoodLocationStrategies FindGoodLocationStrategies = GlobalFunctions.FindGoodLocationStrategies.All;

		/// <summary>
		/// With SpecificSpot, GetTargetLot and GetTargetPosition report PutDownTargetLocation
		/// instead of the base values.
		/// </summary>
		public ChildUtils.Where PutDownType;

		public Vector3 PutDownTargetLocation;

		/// <summary>
		/// Passed to PutDownClass; if the linked interaction ends up using this definition, Run
		/// skips finishing the carried-child interaction.
		/// </summary>
		public InteractionDefinition mSocialToPushToTarget;

		private SocialJigTwoPerson SocialJigTwoPerson => SocialJig as SocialJigTwoPerson;

		public override Lot GetTargetLot()
		{
			if (PutDownType == ChildUtils.Where.SpecificSpot)
			{
				return LotManager.GetLotAtPoint(PutDownTargetLocation);
			}

			return base.GetTargetLot();
		}

		public override Vector3 GetTargetPosition()
		{
			if (PutDownType == ChildUtils.Where.SpecificSpot)
			{
				return PutDownTargetLocation;
			}

			return base.GetTargetPosition();
		}

		protected override void CleanupAfterExitReason()
		{
			base.CleanupAfterExitReason();
			// After the base cleanup, also cancels the child's transition interaction tied to this
			// one.
			Actor.InteractionQueue.CancelBabyOrToddlerTransitionTargetInteraction(this);
		}

		protected override bool Run()
		{
			BeingCarriedPosture.PushPutDownOnParent PushPutDownInteraction = null;
			// The child's request may sit in its transition slot or at the head of its queue. It
			// counts only if it targets the child itself and the child's posture container is the
			// actor.
			BeingCarriedPosture.PushPutDownOnParent pushPutDownOnParent = (Target.InteractionQueue.TransitionInteraction as BeingCarriedPosture.PushPutDownOnParent) ?? (Target.InteractionQueue.GetHeadInteraction() as BeingCarriedPosture.PushPutDownOnParent);
			bool childIsPushingPutDown = pushPutDownOnParent != null && pushPutDownOnParent.Target == Target && Target.Posture.Container == Actor;

			if (childIsPushingPutDown)
			{
				// Re-links to the child's own request, clearing that request's previous link
				// first.
				if (LinkedInteractionInstance != pushPutDownOnParent)
				{
					pushPutDownOnParent.LinkedInteractionInstance = null;
					LinkedInteractionInstance = pushPutDownOnParent;
				}
			}
			else
			{
				// The earlier linked request is kept aside so it can be restored as the link when
				// the "BePutDown" attempt fails or finishes.
				PushPutDownInteraction = LinkedInteractionInstance as BeingCarriedPosture.PushPutDownOnParent;
				LinkedInteractionInstance = null;

				if (!ChildUtils.StartInteractionWithCarriedChild(this, "BePutDown"))
				{
					if (PushPutDownInteraction != null)
					{
						// On failure, any interaction the start attempt left linked is cancelled
						// with this exit reason, and the saved request becomes the link again.
						if (LinkedInteractionInstance != null)
						{
							CopyExitReasonToLinkedInteraction();
							LinkedInteractionInstance.InstanceActor.InteractionQueue.CancelInteraction(LinkedInteractionInstance, false);
							LinkedInteractionInstance = null;
						}
						LinkedInteractionInstance = PushPutDownInteraction;
					}
					CopyExitReasonToLinkedInteraction();
					return false;
				}
			}

			TerrainType terrainType = World.GetTerrainType(Actor.Position);
			// Only the first matching terrain triggers the move. If FindPlaceOnRoad finds no point
			// or routing fails, Run fails before any jig is made.
			for (int i = 0; i < PutDownChildHere.kProhibitedTerrainTypes.Length; i++)
			{
				if (terrainType == PutDownChildHere.kProhibitedTerrainTypes[i])
				{
					Vector3 point = Vector3.Invalid;
					Quaternion orientation = Quaternion.Identity;

					if (!World.FindPlaceOnRoad(Actor.Proxy, Actor.Position, 2u, ref point, ref orientation))
					{
						return false;
					}

					if (!Actor.RouteToPoint(point))
					{
						return false;
					}

					break;
				}
			}

			CreateJig();
			ChildUtils.PutDownClass putDownChild = new ChildUtils.PutDownClass(Actor, Target, PutDownType, PutDownTargetLocation, mSocialToPushToTarget, SocialJig as SocialJigTwoPerson, FindGoodLocationStrategies);

			// A firefighter working at a job on the child's lot jogs fast.
			if (Actor.IsActiveFirefighter && Occupation.SimIsWorkingAtJobOnLot(Actor, Target.LotCurrent))
			{
				RequestWalkStyle(Sim.WalkStyle.FastJog);
			}

			bool succeeded = putDownChild.PutDownChild();

			// The carried-child interaction is finished here unless the child drove the put-down
			// or the link is the social to push. A failed finish turns the result into failure,
			// and the saved request becomes the link again.
			if (!childIsPushingPutDown && (mSocialToPushToTarget == null || LinkedInteractionInstance == null || LinkedInteractionInstance.InteractionDefinition != mSocialToPushToTarget))
			{
				if (!ChildUtils.FinishInteractionWithCarriedChild(this))
				{
					succeeded = false;
				}

				LinkedInteractionInstance = PushPutDownInteraction;
				CopyExitReasonToLinkedInteraction();
			}

			return succeeded;
		}

		protected virtual void CreateJig()
		{
			// Subclasses may override to build another jig. This one is created out of the world
			// and registers the carrier and child as its two participants.
			SocialJig = GlobalFunctions.CreateObjectOutOfWorld("SocialJigBabyToddler") as SocialJigTwoPerson;
			SocialJig.RegisterParticipants(Actor, Target);
		}
	}
}
