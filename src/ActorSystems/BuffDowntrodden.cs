/*
 * Gives a Sim the downtrodden state, in which the Sim walks with the walk-of-shame style and a
 * repeating alarm calls PushDowntrodden on that Sim. OnAddition starts the walk style and the
 * alarm, and stores the alarm handle per Sim in mPushDowntroddenAlarms. OnRemoval looks up that
 * handle, removes the alarm, drops the walk style and calls CancelDowntrodden. The static
 * properties expose the social thresholds and the failed-flirt count as read-only values.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Services;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Skills;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffDowntrodden : Buff
	{
		/// <summary>
		/// Period of the repeating alarm set in OnAddition. With the default 5, PushDowntrodden
		/// runs at once and then every 5 sim minutes.
		/// </summary>
		[Tunable, TunableComment("Range: 0f+ Description: How often, in sim minutes, to push the downtrodden animation")]
		private static float kPushDowntroddenTime = 5f;

		[TunableComment("Range: 0f+ Description: Sim gains buff if social is below this number and then gets a drink."), Tunable]
		private static float kGainBuffFromDrinkingSocialThreshold = 20f;

		[Tunable, TunableComment("Range: 0f+ Description: Sim gains buff if social is below this number and then is either slapped or has failed flirting for X times.")]
		private static float kGainBuffFromSlapOrFailedFlirtsSocialThreshold = 40f;

		[TunableComment("Range: 0+ Description: Number of failed flirt attempts for sim to get buff (if social is low enough)."), Tunable]
		private static int kNumFailedFlirtsNeededForBuff = 2;

		/// <summary>
		/// Alarm handle for each Sim that currently has this buff.
		/// </summary>
		private Dictionary<Sim, AlarmHandle> mPushDowntroddenAlarms = new Dictionary<Sim, AlarmHandle>();

		public static float GainBuffFromDrinkingSocialThreshold
		{
			get
			{
				return BuffDowntrodden.kGainBuffFromDrinkingSocialThreshold;
			}
		}

		public static float GainBuffFromSlapOrFailedFlirtsSocialThreshold
		{
			get
			{
				return BuffDowntrodden.kGainBuffFromSlapOrFailedFlirtsSocialThreshold;
			}
		}

		public static int NumFailedFlirtsNeededForBuff
		{
			get
			{
				return BuffDowntrodden.kNumFailedFlirtsNeededForBuff;
			}
		}

		public BuffDowntrodden(BuffData info) : base(info)
		{
		}

		public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
		{
			// A refusal from the base check ends the test only when the Sim is away from home. In
			// every other case the answer rests solely on whether the current lot's meta autonomy
			// type counts as a nightlife venue.
			if (!base.ShouldAdd(bm, axisEffected, moodValue))
			{
				if (!bm.Actor.IsAtHome)
				{
					return false;
				}
			}
			if (Bartending.IsVenueNightlifeVenue(bm.Actor.LotCurrent.GetMetaAutonomyType))
			{
				return true;
			}
			return false;
		}

		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			base.OnAddition(bm, bi, travelReaddition);
			Sim actor = bm.Actor;
			actor.RequestWalkStyle(Sim.WalkStyle.WalkOfShameWalk);
			// The first call fires at 0 minutes, then every kPushDowntroddenTime minutes, and the
			// alarm is persisted. Assigning by index replaces any handle already stored for this
			// Sim instead of throwing.
			this.mPushDowntroddenAlarms[actor] = actor.AddAlarmRepeating(0f, TimeUnit.Minutes, new AlarmTimerCallback(actor.PushDowntrodden), kPushDowntroddenTime, TimeUnit.Minutes, "Push Downtrodden Interaction", AlarmType.AlwaysPersisted);
		}
		
		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			Sim actor = bm.Actor;
			AlarmHandle handle;
			// The alarm is removed and its entry dropped together, so the dictionary keeps no
			// handle for a Sim without the buff. A Sim with no entry goes straight to the cleanup
			// below.
			if (this.mPushDowntroddenAlarms.TryGetValue(actor, out handle))
			{
				actor.RemoveAlarm(handle);
				this.mPushDowntroddenAlarms.Remove(actor);
			}
			actor.UnrequestWalkStyle(Sim.WalkStyle.WalkOfShameWalk);
			actor.CancelDowntrodden();
			base.OnRemoval(bm, bi);
		}
	}
}
