/*
 * Marks a vampire who has had too much sun; BuffHeatingUp adds this buff when it times out.
 * ShouldAdd refuses Sims with Sparkly, teens and younger, and SuperVampire Sims before deferring
 * to the base check. OnAddition gives the buff instance a reaction broadcaster whose enter
 * callback makes the entering Sim play an entry from kTooMuchSunReactions. OnRemoval disposes the
 * instance, which releases the broadcaster.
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
using Sims3.Gameplay.Seasons;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffTooMuchSun : Buff
	{
		/// <summary>
		/// Per-Sim instance holding the broadcaster, so each Sim's broadcaster is released with
		/// that Sim's own buff.
		/// </summary>
		public class BuffInstanceBuffTooMuchSun : BuffInstance
		{
			public ReactionBroadcaster mTooMuchSunBroadcaster;

			public BuffInstanceBuffTooMuchSun()
				: base()
			{
			}

			public BuffInstanceBuffTooMuchSun(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
				: base(buff, buffGuid, effectValue, timeoutCount)
			{
			}

			public override BuffInstance Clone()
			{
				// Copies only the base fields, so the clone's broadcaster starts null.
				return new BuffTooMuchSun.BuffInstanceBuffTooMuchSun(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
			}

			public override void Dispose(BuffManager bm)
			{
				// Nulling after Dispose makes a repeated call do nothing.
				if (mTooMuchSunBroadcaster != null)
				{
					mTooMuchSunBroadcaster.Dispose();
					mTooMuchSunBroadcaster = null;
				}
				base.Dispose(bm);
			}
		}
		
		/// <summary>
		/// The default is -35 per sim hour, exposed read-only through TooMuchSunHungerPerHour.
		/// </summary>
		[Tunable, TunableComment("Range: Hunger per hour.  Description:  Stress per hour when a vampire has the Too Much Sun buff.")]
		private static float kTooMuchSunHungerPerHour = -35f;

		[TunableComment("Reaction Broadcaster turning for a vampire who has the T buff."), Tunable]
		private static ReactionBroadcasterParams kReactionParamsTooMuchSun = new ReactionBroadcasterParams();

		[Tunable, TunableComment("Reactions a Sim might play when reacting to a vampire with the Heating Up buff.")]
		private static ReactionTypes[] kTooMuchSunReactions = new ReactionTypes[] { ReactionTypes.Boo, ReactionTypes.LaughAt, ReactionTypes.PointLaugh, ReactionTypes.ThrowUp };

		public static float TooMuchSunHungerPerHour
		{
			get
			{
				return BuffTooMuchSun.kTooMuchSunHungerPerHour;
			}
		}

		public BuffTooMuchSun(BuffData info) : base(info)
		{
		}

		public override BuffInstance CreateBuffInstance()
		{
			return new BuffTooMuchSun.BuffInstanceBuffTooMuchSun(this, BuffGuid, EffectValue, TimeoutSimMinutes);
		}

		public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
		{
			// Unlike BuffHeatingUp, this check does not block ImmuneToHeat Sims or Sims already
			// holding HeatingUp.
			if (!bm.HasAnyElement(new BuffNames[]
			    {
				    BuffNames.Sparkly
			    }) && !bm.Actor.SimDescription.TeenOrBelow && !bm.Actor.HasTrait(TraitNames.SuperVampire))
			{
				return base.ShouldAdd(bm, axisEffected, moodValue);
			}
			return false;
		}

		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			Sim actor = bm.Actor;
			// The cast depends on CreateBuffInstance returning a BuffInstanceBuffTooMuchSun. Any
			// other type would make the next line throw.
			BuffInstanceBuffTooMuchSun buffInstanceTooSunny = bi as BuffInstanceBuffTooMuchSun;
			buffInstanceTooSunny.mTooMuchSunBroadcaster = new ReactionBroadcaster(actor, kReactionParamsTooMuchSun, OnEnterBroadcastCallback);
			base.OnAddition(bm, bi, travelReaddition);
		}
		
		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			bi.Dispose(bm);
		}

		private static void OnEnterBroadcastCallback(Sim s, ReactionBroadcaster rb)
		{
			// The index runs from 0 to Length - 1 of kTooMuchSunReactions, and s is the Sim that
			// entered range.
			s.PlayReaction(kTooMuchSunReactions[RandomUtil.GetInt(0, kTooMuchSunReactions.Length - 1)], ReactionSpeed.Immediate);
		}
	}

}
