/*
 * Arranges a conversation's members, plus Sims queued to join it, by filling the base situation's
 * pending map with one interaction per Sim. CalcSocialPlacement builds routes to positions from
 * Route.PlaceGroupSocial when Sims are queued. Otherwise, it builds turns to face a social partner
 * or the conversation's centroid. Begin ignores its argument, so the running state forces every
 * pending interaction. Queued Sims leave the queue when they join the conversation or when running
 * finishes.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Situations
{
	public class SocialGroupInteractionSituation : GroupInteractionSituation
	{
		/// <summary>
		/// Routes the actor to the position and facing stored in its definition.
		/// </summary>
		public sealed class GoToGroupSocialPosition : Interaction<Sim, Sim>
		{
			public sealed class Definition : InteractionDefinition<Sim, Sim, GoToGroupSocialPosition>, IOverrideStartInteractionBehavior
			{
				public SocialInteraction.SocialPosition mSocialPosition;

				private Definition()
				{
				}

				public Definition(SocialInteraction.SocialPosition socialPos)
				{
					mSocialPosition = socialPos;
				}

				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				public void StartInteraction(Sim actor, IGameObject target)
				{
				}
			}

			public GoToGroupSocialPosition()
			{
			}

			/// <summary>
			/// Only runs for a Sim in the socializing posture. If the route fails, the Sim leaves
			/// the conversation, routes away at autonomous priority, and the interaction reports
			/// failure.
			/// </summary>
			protected override bool Run()
			{
				if (!(base.Actor.Posture is Sim.SocializingPosture))
				{
					return false;
				}
				Route route = base.Actor.CreateRoute();
				Matrix44 matrix = ((Definition)InteractionDefinition).mSocialPosition.GetMatrix();
				matrix.DebugDrawMatrixTimed(10f);
				route.PlanToMatrix(ref matrix);
				bool flag = base.Actor.DoRoute(route);
				if (!flag)
				{
					base.Actor.SocialComponent.LeaveConversation();
					base.Actor.RouteAway(SocialInteraction.SocialRouteRadiusMax, SocialInteraction.SocialRouteRadiusMax, true, new InteractionPriority(InteractionPriorityLevel.Autonomous), true, true, true, RouteDistancePreference.PreferNearestToRouteDestination);
				}
				return flag;
			}
		}

		[Tunable]
		[TunableComment("The desired separation in meters when Sims form a group conversation.")]
		private static float kGroupConversationSeparationDistance = 1f;

		/// <summary>
		/// Give-up time, in minutes, passed to the base alarm.
		/// </summary>
		private const float kGroupMoveGiveupTime = 45f;

		private Conversation mConversation;

		/// <summary>
		/// Sims waiting to join: they hold this situation's role but are not yet conversation
		/// members.
		/// </summary>
		private List<Sim> mQueuedSims = new List<Sim>();

		private SocialGroupInteractionSituation()
		{
		}

		private SocialGroupInteractionSituation(Conversation conversation, List<Sim> sims, List<InteractionObjectPair> iops, Lot lot, float giveupTime)
			: base(sims, iops, lot, giveupTime)
		{
			mConversation = conversation;
		}

		public override void Dispose()
		{
			Dispose(fromDtor: false);
			base.Dispose();
		}

		~SocialGroupInteractionSituation()
		{
			Dispose(fromDtor: true);
		}

		/// <summary>
		/// Suppresses finalization only on an explicit Dispose, not from the finalizer.
		/// </summary>
		private void Dispose(bool fromDtor)
		{
			if (!fromDtor)
			{
				GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// Returns null for an empty list. Each Sim starts with a null pending pair until
		/// CalcSocialPlacement refills the map, and the first Sim's current lot is used.
		/// </summary>
		public static SocialGroupInteractionSituation Create(Conversation conversation, List<Sim> sims)
		{
			int count = sims.Count;
			if (count > 0)
			{
				List<InteractionObjectPair> list = new List<InteractionObjectPair>(count);
				for (int i = 0; i < count; i++)
				{
					list.Add(null);
				}
				SocialGroupInteractionSituation situation = new SocialGroupInteractionSituation(conversation, sims, list, sims[0].LotCurrent, kGroupMoveGiveupTime);
				return situation;
			}
			return null;
		}

		/// <summary>
		/// Ignores Sims already in the conversation or already queued, so the role is assigned
		/// once.
		/// </summary>
		public void AddSim(Sim sim)
		{
			foreach (Sim member in mConversation.Members)
			{
				if (member == sim)
				{
					return;
				}
			}
			if (mQueuedSims.IndexOf(sim) >= 0)
			{
				return;
			}
			mQueuedSims.Add(sim);
			sim.AssignRole(this);
		}

		/// <summary>
		/// Hides the base overload for calls made through this type, making them do nothing. The
		/// base constructor still calls the base virtual AddSim.
		/// </summary>
		protected new void AddSim(Sim sim, InteractionObjectPair interaction)
		{
		}

		public void SimAddedToConversation(Sim sim)
		{
			mQueuedSims.Remove(sim);
		}

		/// <summary>
		/// Passes null so that no Sim yields and every pending interaction is forced.
		/// </summary>
		public override void Begin(Sim sim)
		{
			base.Begin(null);
		}

		/// <summary>
		/// Members are listed before queued Sims, and CalculateGroupPlacementInteractions relies on
		/// that order to split anchors from movers.
		/// </summary>
		public bool CalcSocialPlacement(Sim centerSim)
		{
			List<Sim> list = new List<Sim>(mConversation.Members.Count + mQueuedSims.Count);
			list.AddRange(mConversation.Members);
			list.AddRange(mQueuedSims);
			bool result = false;
			result = ((mQueuedSims.Count != 0) ? CalculateGroupPlacementInteractions(list, centerSim) : CalculateFaceConversationInteractions(list));
			return result;
		}

		/// <summary>
		/// Takes a Sim's pending interaction out of the map, so the running state will not force
		/// it.
		/// </summary>
		public bool TryRemovePendingSimInteraction(Sim sim, out InteractionObjectPair iop)
		{
			iop = null;
			if (mSimToInteractionDictionary.TryGetValue(sim.ObjectId, out iop))
			{
				mSimToInteractionDictionary.Remove(sim.ObjectId);
				return true;
			}
			return false;
		}

		private bool CalculateGroupPlacementInteractions(List<Sim> conversationSims, Sim overrideSim)
		{
			mSimToInteractionDictionary.Clear();
			int count = conversationSims.Count;
			ulong[] anchorIds;
			ulong[] movingIds;
			// Without an override, members stay put and queued Sims move; with 3 members and 2
			// queued, count is 5, giving 3 anchors and 2 movers.
			if (overrideSim == null)
			{
				int queuedCount = mQueuedSims.Count;
				int memberCount = count - queuedCount;
				anchorIds = new ulong[memberCount];
				int index = 0;
				foreach (Sim member in mConversation.Members)
				{
					anchorIds[index] = member.ObjectId.Value;
					index++;
				}
				movingIds = new ulong[queuedCount];
				index = 0;
				foreach (Sim queuedSim in mQueuedSims)
				{
					movingIds[index] = queuedSim.ObjectId.Value;
					index++;
				}
			}
			else
			{
				// The override Sim is the only anchor and every other listed Sim moves; if it is
				// not in the list, all count Sims move.
				anchorIds = new ulong[1];
				anchorIds[0] = overrideSim.ObjectId.Value;
				int overrideIndex = conversationSims.IndexOf(overrideSim);
				if (overrideIndex != -1)
				{
					movingIds = new ulong[count - 1];
				}
				else
				{
					movingIds = new ulong[count];
				}
				int movingIndex = 0;
				foreach (Sim conversationSim in conversationSims)
				{
					if (conversationSim != overrideSim)
					{
						movingIds[movingIndex++] = conversationSim.ObjectId.Value;
					}
				}
			}
			// Positions and forwards are paired with conversationSims by index, and they are used
			// only when both arrays have one entry per Sim.
			bool result = Route.PlaceGroupSocial(anchorIds, movingIds, out Vector3[] positions, out Vector3[] forwards, kGroupConversationSeparationDistance);
			if (result)
			{
				SocialGroupDiscourageRegion discourageRegion = mConversation.DiscourageRegion;
				count = conversationSims.Count;
				if (positions.Length == count && forwards.Length == count)
				{
					Dictionary<Sim, Sim> socialPairsFromList = GetSocialPairsFromList(conversationSims);
					for (int i = 0; i < count; i++)
					{
						Vector3 forward;
						if (TryGetSocialPartnerFromDict(socialPairsFromList, conversationSims[i], out Sim socialTarget))
						{
							int targetIndex = conversationSims.IndexOf(socialTarget);
							// A Sim placed at (0,0,0) whose partner is placed at (2,0,0) gets
							// forward (1,0,0); a partner outside the list leaves the placer's
							// forward.
							forward = ((targetIndex > -1) ? (positions[targetIndex] - positions[i]).Normalize() : forwards[i]);
						}
						else
						{
							forward = forwards[i];
						}
						SocialInteraction.SocialPosition socialPos = new SocialInteraction.SocialPosition(positions[i], forward);
						mSimToInteractionDictionary.Add(conversationSims[i].ObjectId, new InteractionObjectPair(new GoToGroupSocialPosition.Definition(socialPos), conversationSims[i]));
						// Each Sim's new position is added to the conversation's discourage region
						// when it has one.
						if (discourageRegion != null)
						{
							discourageRegion.AddMember(conversationSims[i], positions[i]);
						}
					}
				}
				else
				{
					result = false;
				}
			}
			return result;
		}

		/// <summary>
		/// Always returns true. Each Sim turns toward its partner's current position, or toward the
		/// centroid when it has no partner.
		/// </summary>
		private bool CalculateFaceConversationInteractions(List<Sim> conversationSims)
		{
			mSimToInteractionDictionary.Clear();
			Vector3 pos = mConversation.CalculateCentroid();
			Dictionary<Sim, Sim> socialPairsFromList = GetSocialPairsFromList(conversationSims);
			for (int i = 0; i < conversationSims.Count; i++)
			{
				conversationSims[i].InteractionQueue.GetCurrentInteraction();
				Vector3 pos2;
				if (TryGetSocialPartnerFromDict(socialPairsFromList, conversationSims[i], out Sim socialTarget))
				{
					pos2 = socialTarget.Position;
				}
				else
				{
					pos2 = pos;
				}
				mSimToInteractionDictionary.Add(conversationSims[i].ObjectId, new InteractionObjectPair(new Sim.TurnToFacePoint.Definition(pos2), conversationSims[i]));
			}
			return true;
		}

		/// <summary>
		/// Maps each Sim whose current interaction is social to that interaction's target, keeping
		/// the first entry per Sim.
		/// </summary>
		public Dictionary<Sim, Sim> GetSocialPairsFromList(List<Sim> sims)
		{
			int count = sims.Count;
			Dictionary<Sim, Sim> dictionary = new Dictionary<Sim, Sim>(2);
			for (int i = 0; i < count; i++)
			{
				SocialInteraction socialInteraction = sims[i].InteractionQueue.GetCurrentInteraction() as SocialInteraction;
				if (socialInteraction != null && !dictionary.ContainsKey(sims[i]))
				{
					dictionary.Add(sims[i], socialInteraction.Target);
				}
			}
			return dictionary;
		}

		/// <summary>
		/// Looks s up as a key first, then as a target, returning the first Sim found that targets
		/// it.
		/// </summary>
		public bool TryGetSocialPartnerFromDict(Dictionary<Sim, Sim> simDict, Sim s, out Sim socialTarget)
		{
			if (simDict.TryGetValue(s, out socialTarget))
			{
				return true;
			}
			foreach (KeyValuePair<Sim, Sim> item in simDict)
			{
				if (item.Value == s)
				{
					socialTarget = item.Key;
					return true;
				}
			}
			socialTarget = null;
			return false;
		}

		/// <summary>
		/// Clears the queue once the running state has handed back to idle.
		/// </summary>
		protected override void OnFinishedRunning()
		{
			mQueuedSims.Clear();
		}
	}
}
