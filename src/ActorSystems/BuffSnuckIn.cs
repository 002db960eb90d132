/*
 * Handles a Sim who slipped into a VIP area past a bouncer. OnAddition gives the buff instance a
 * reaction broadcaster and raises kSnuckPastBouncer. Whenever another Sim enters the broadcaster's
 * range, OnEnterBroadcastCallback rolls a chance that this Sim notices the intruder. That chance
 * starts at kSnuckInNoticeBaseChance, shifts with traits, lucky buffs and celebrity levels, and is
 * clamped to 0–1. A successful roll shows a scream balloon and reaction, notifies the player,
 * queues CaughtSneaking on the intruder and, if a bouncer is on the lot, sends the nearest one to
 * kick the intruder out.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Services;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Queries = Sims3.Gameplay.Queries;
using Sims3.Metadata;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Roles;
using System.Collections.Generic;
using Sims3.Gameplay.CelebritySystem;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffSnuckIn : Buff
	{
		/// <summary>
		/// Per-Sim instance holding the broadcaster created in OnAddition, so it is released with
		/// that Sim's buff through Dispose.
		/// </summary>
		public class BuffInstanceBuffSnuckIn : BuffInstance
		{
			public ReactionBroadcaster SnuckInReactionBroadcaster;

			public BuffInstanceBuffSnuckIn()
				: base()
			{
			}

			public BuffInstanceBuffSnuckIn(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
				: base(buff, buffGuid, effectValue, timeoutCount)
			{
			}

			public override BuffInstance Clone()
			{
				// Only the base fields are copied, so the clone's broadcaster is null.
				return new BuffSnuckIn.BuffInstanceBuffSnuckIn(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
			}

			public override void Dispose(BuffManager bm)
			{
				if (SnuckInReactionBroadcaster != null)
				{
					SnuckInReactionBroadcaster.Dispose();
					SnuckInReactionBroadcaster = null;
				}
				base.Dispose(bm);
			}
		}

		[Tunable, TunableComment("Reaction Broadcaster turning for a Sim who snuck into a VIP area..")]
		private static ReactionBroadcasterParams kReactionParamsSnuckIn = new ReactionBroadcasterParams();

		[TunableComment("Reactions a VIP Sim might play when reacting to a Sim who snuck in."), Tunable]
		private static ReactionTypes[] kSnuckInReactions = new ReactionTypes[]
		{
			ReactionTypes.Boo,
			ReactionTypes.Annoyed,
			ReactionTypes.Awkward,
			ReactionTypes.Nauseous,
			ReactionTypes.SnobbyReject,
			ReactionTypes.FreakOut
		};

		[TunableComment("Range: 0.0 - 1.0.  Description:  Base chance a VIP will notice a Sim who snuck in."), Tunable]
		private static float kSnuckInNoticeBaseChance = 0.15f;

		[Tunable, TunableComment("If a Sim who snuck in has any of these traits, their chance of being noticed will increase.")]
		private static TraitNames[] kSnuckInActorTraitsIncrease = new TraitNames[]
		{
			TraitNames.Unlucky,
			TraitNames.Loser
		};

		[Tunable, TunableComment("Range: 0.0 - 1.0.  Description:  A Sim's chance of being noticed will increase by this much for each trait in kSnuckInActorTraits they have.")]
		private static float kSnuckInActorTraitsNoticeChanceIncrease = 0.05f;

		[Tunable, TunableComment("If a Sim who snuck in has any of these traits, their chance of being noticed will decrease.")]
		private static TraitNames[] kSnuckInActorTraitsDecrease = new TraitNames[]
		{
			TraitNames.Lucky,
			TraitNames.Charismatic,
			TraitNames.XFactor
		};

		[Tunable, TunableComment("Range: 0.0 - 1.0.  Description:  A Sim's chance of being noticed will decrease by this much for each trait in kSnuckInActorTraitsDecrease they have.")]
		private static float kSnuckInActorTraitsNoticeChanceDecrease = 0.05f;

		[Tunable, TunableComment("If a VIP has any of these traits, their chance to noticing a snuck-in Sim will increase.")]
		private static TraitNames[] kSnuckInVIPTraits = new TraitNames[]
		{
			TraitNames.MeanSpirited,
			TraitNames.Snob,
			TraitNames.Evil
		};

		[Tunable, TunableComment("Range: 0.0 - 1.0.  Description:  A Sim's chance of being noticed by a VIP will increase by this much for each trait in kSnuckInVIPTraits the VIP has.")]
		private static float kSnuckInVIPTraitsNoticeChance = 0.05f;

		[Tunable, TunableComment("Range: 0.0 - 1.0.  Description:  If a VIP's celebrity level is higher than a Sim who snuck in, the chance of being noticed by the VIP will increase by this much per celebrity level.")]
		private static float kSnuckInNoticeChancePerCelebLevel = 0.05f;

		/// <summary>
		/// Compared with the observer's LTR liking toward the intruder. At 75 or above, the
		/// callback returns before any roll.
		/// </summary>
		[Tunable, TunableComment("Range: -100 - 100.  Description:  A Sim who have an LTR >= to this with the Sim who snuck in will not react to their presence.")]
		public static int kSnuckInMinLTRToIgnore = 75;

		public BuffSnuckIn(BuffData info) : base(info)
		{
		}

		public override BuffInstance CreateBuffInstance()
		{
			return new BuffSnuckIn.BuffInstanceBuffSnuckIn(this, BuffGuid, EffectValue, TimeoutSimMinutes);
		}

		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			BuffInstanceBuffSnuckIn buffInstance = bi as BuffInstanceBuffSnuckIn;
			buffInstance.SnuckInReactionBroadcaster = new ReactionBroadcaster(bm.Actor, kReactionParamsSnuckIn, OnEnterBroadcastCallback);
			EventTracker.SendEvent(EventTypeId.kSnuckPastBouncer, bm.Actor);
			base.OnAddition(bm, bi, travelReaddition);
		}

		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			bi.Dispose(bm);
		}

		private static void OnEnterBroadcastCallback(Sim s, ReactionBroadcaster rb)
		{
			// The broadcaster belongs to the intruder. So buffHolder is the Sim who snuck in, and
			// s is the Sim who just came into range.
			Sim buffHolder = rb.BroadcastingObject as Sim;
			BuffManager buffManager = buffHolder.BuffManager;
			// The roll is skipped when the intruder is already kicked out, is already being kicked
			// out or caught, or when the observer also snuck in. Without this, each new Sim in
			// range could queue another CaughtSneaking and kick-out on an intruder already being
			// handled.
			if (buffManager.HasElement(BuffNames.KickedOut) || s.BuffManager.HasElement(BuffNames.SnuckIn) || buffHolder.InteractionQueue.HasInteractionOfType(Sim.BouncerKickSimOut.Singleton) || buffHolder.InteractionQueue.HasInteractionOfType(Sim.CaughtSneaking.Singleton))
			{
				return;
			}
			Relationship relationship = Relationship.Get(buffHolder, s, false);
			// A null relationship means there is no liking to compare, so the roll goes ahead.
			if (relationship != null && relationship.LTR.Liking >= kSnuckInMinLTRToIgnore)
			{
				return;
			}
			// Example: start at 0.15. An intruder with Unlucky (+0.05) and Lucky (-0.05) stays at
			// 0.15. An observer with Snob adds 0.05, and an observer two celebrity levels higher
			// adds 0.10, giving 0.30.
			float chance = kSnuckInNoticeBaseChance;
			TraitNames[] array = kSnuckInActorTraitsIncrease;
			for (int i = 0; i < array.Length; i++)
			{
				TraitNames traitNames = array[i];
				if (buffHolder.TraitManager.HasElement(traitNames))
				{
					chance += kSnuckInActorTraitsNoticeChanceIncrease;
				}
			}
			TraitNames[] array2 = kSnuckInActorTraitsDecrease;
			for (int j = 0; j < array2.Length; j++)
			{
				TraitNames traitNames2 = array2[j];
				if (buffHolder.TraitManager.HasElement(traitNames2))
				{
					chance -= kSnuckInActorTraitsNoticeChanceDecrease;
				}
			}
			// Having CheeryCherry, LuckyLime or both takes off a single step of
			// kSnuckInActorTraitsNoticeChanceDecrease, not one step per buff.
			if (buffManager.HasAnyElement(new BuffNames[]
			            {
				            BuffNames.CheeryCherry,
				            BuffNames.LuckyLime
			            }))
			{
				chance -= kSnuckInActorTraitsNoticeChanceDecrease;
			}
			// These traits are tested on the observer s, not on the intruder.
			TraitNames[] array3 = kSnuckInVIPTraits;
			for (int k = 0; k < array3.Length; k++)
			{
				TraitNames traitNames3 = array3[k];
				if (s.TraitManager.HasElement(traitNames3))
				{
					chance += kSnuckInVIPTraitsNoticeChance;
				}
			}
			// Only a higher observer level counts. An equal or lower level adds nothing and never
			// lowers the chance.
			int num = (int)s.CelebrityManager.Level - (int)buffHolder.CelebrityManager.Level;
			if (num > 0)
			{
				chance += (float)num * kSnuckInNoticeChancePerCelebLevel;
			}
			// Stacked modifiers can leave the valid range; for example, a raw -0.05 becomes 0, and
			// the intruder is then never noticed.
			chance = MathUtils.Clamp(chance, 0f, 1f);
			if (RandomUtil.RandomChance01(chance))
			{
				ThoughtBalloonManager.BalloonData bd = new ThoughtBalloonManager.BalloonData(buffHolder.GetThumbnailKey());
				bd.BalloonType = ThoughtBalloonTypes.kScreamBalloon;
				bd.HighAxis = ThoughtBalloonAxis.kDislike;
				s.ThoughtBalloonManager.ShowBalloon(bd);
				s.PlayReaction(kSnuckInReactions[RandomUtil.GetInt(0, kSnuckInReactions.Length - 1)], ReactionSpeed.Immediate);
				buffHolder.ShowTNSIfSelectable(Localization.LocalizeGenderString("Gameplay/Objects/Miscellaneous/VelvetRopes/SneakIn:GotCaughtTNS", new object[]
				    {
					    s, 
					    buffHolder
				    }), StyledNotification.NotificationStyle.kGameMessageNegative, ObjectGuid.InvalidObjectGuid, s.ObjectId);
				// CaughtSneaking is queued next on the intruder, targeting the intruder. While it
				// sits in the queue, the guard above makes later observers skip their roll.
				InteractionInstance interactionInstance = Sim.CaughtSneaking.Singleton.CreateInstance(buffHolder, buffHolder, new InteractionPriority(InteractionPriorityLevel.High), false, false);
				buffHolder.InteractionQueue.AddNext(interactionInstance);
				// Bouncers are found only among Sims on the intruder's current lot. With none
				// there, the intruder is still caught, but no kick-out or disgraceful-action event
				// follows.
				List<Sim> list = new List<Sim>(buffHolder.LotCurrent.GetSims(new Predicate<Sim>(BuffSnuckIn.IsSimBouncer)));
				if (list.Count > 0)
				{
					Sim closestObject = GlobalFunctions.GetClosestObject<Sim>(list, buffHolder);
					if (closestObject != null)
					{
						InteractionInstance interactionInstance2 = Sim.BouncerKickSimOut.Singleton.CreateInstance(buffHolder, closestObject, new InteractionPriority(InteractionPriorityLevel.High), false, false);
						closestObject.InteractionQueue.AddNext(interactionInstance2);
						DisgracefulActionEvent disgracefulActionEvent = new DisgracefulActionEvent(EventTypeId.kSimCommittedDisgracefulAction, buffHolder, DisgracefulActionType.InconsideratePatronsOfTheChurch);
						EventTracker.SendEvent(disgracefulActionEvent);
					}
				}
			}
		}

		private static bool IsSimBouncer(Sim sim)
		{
			// A Sim counts as a bouncer only when it has an active role whose type is Bouncer.
			return sim.SimDescription.HasActiveRole && sim.SimDescription.AssignedRole.Type == Role.RoleType.Bouncer;
		}
	}
}
