/*
 * Shared logic for buffs that mark the skin, such as tans, burns, frostbite and spray tans. Each
 * subclass supplies a static Tuning and a discoloration. BuffBaseTan uses the tuning to refuse the
 * buff when a blocking buff is present and to strip listed buffs on addition. It also runs a
 * ReactionBroadcaster whose callback makes nearby Sims play a random reaction. The instance stores
 * the discoloration chosen at creation, applies it on addition and after load, and resets the skin
 * on removal. BuffSuntan also fires the Bronzed event once a tan has lasted long enough.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using System.Collections.Generic;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffBaseTan : Buff
	{
		/// <summary>
		/// Per-subclass tuning bundle. Every array starts empty, so an untuned buff blocks nothing,
		/// removes nothing and has no reactions to pick from.
		/// </summary>
		public class Tuning
		{
			[TunableComment("Broadcaster for nearby Sims reacting to a Sim with a tan.")]
			public ReactionBroadcasterParams kTanReactionBroadcasterParams = new ReactionBroadcasterParams();
			[TunableComment("List of reactions a Sim who doesn't have any buffs defined in 'kBuffsThatPreventReaction' might play when near a Sim who has this buff.")]
			public ReactionTypes[] kTanReactions = new ReactionTypes[0];
			[TunableComment("If a Sim with any of these will not be able to react to a Sim with this buff.  For example, for the 'Bad Spray Tan' buff, buffs that are worse like 'Uneven' and 'Discolored' should be listed.")]
			public BuffNames[] kBuffsThatPreventReaction = new BuffNames[0];
			[TunableComment("If a Sim has any of these buffs, this buff will not be added.")]
			public BuffNames[] kBuffsThatPreventAddition = new BuffNames[0];
			[TunableComment("Buffs to remove when the Sim receives this buff.")]
			public BuffNames[] kBuffsToRemoveOnAddition = new BuffNames[0];
		}
		public class BuffInstanceBaseTan : BuffInstance
		{
			public ReactionBroadcaster TanReactionBroadcaster;
			public eSkinDiscolorations SkinDiscoloration;

			public BuffInstanceBaseTan()
			{
			}
			public BuffInstanceBaseTan(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount, eSkinDiscolorations skinDiscoloration) : base(buff, buffGuid, effectValue, timeoutCount)
			{
				SkinDiscoloration = skinDiscoloration;
			}
			public override BuffInstance Clone()
			{
				eSkinDiscolorations skinDiscolorationType = (mBuff as BuffBaseTan).GetSkinDiscolorationType();
				return new BuffBaseTan.BuffInstanceBaseTan(mBuff, mBuffGuid, mEffectValue, mTimeoutCount, skinDiscolorationType);
			}
			public override bool OnLoadFixup(Sim actor)
			{
				// Reapplies the stored discoloration after a load, but only when the base fixup
				// succeeded.
				bool result = base.OnLoadFixup(actor);
				if (result)
				{
					SimTemperature.SetSkinColoration(actor, SkinDiscoloration, false);
				}
				return result;
			}
		}
		/// <summary>
		/// The base returns null, yet OnAddition, ShouldAdd and OnEnterBroadcastCallback read
		/// fields from it directly, so each subclass overrides it with its own tuning.
		/// </summary>
		public virtual BuffBaseTan.Tuning BuffTanTuning
		{
			get
			{
				return null;
			}
		}
		public BuffBaseTan(Buff.BuffData info) : base(info)
		{
		}
		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			// Runs before the coloration is applied; with the default empty list nothing is
			// removed.
			BuffNames[] kBuffsToRemoveOnAddition = BuffTanTuning.kBuffsToRemoveOnAddition;
			for (int i = 0; i < kBuffsToRemoveOnAddition.Length; i++)
			{
				BuffNames guid = kBuffsToRemoveOnAddition[i];
				bm.RemoveElement(guid);
			}
			BuffBaseTan.BuffInstanceBaseTan buffInstanceBaseTan = bi as BuffBaseTan.BuffInstanceBaseTan;
			SimTemperature.SetSkinColoration(bm.Actor, buffInstanceBaseTan.SkinDiscoloration, true);
			// Creates the broadcaster only when the instance has none, so a repeated OnAddition on
			// the same instance does not leave a second one running.
			if (buffInstanceBaseTan.TanReactionBroadcaster == null)
			{
				buffInstanceBaseTan.TanReactionBroadcaster = new ReactionBroadcaster(bm.Actor, BuffTanTuning.kTanReactionBroadcasterParams, new ReactionBroadcaster.BroadcastCallback(OnEnterBroadcastCallback));
			}
			base.OnAddition(bm, bi, travelReaddition);
		}
		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			BuffBaseTan.BuffInstanceBaseTan buffInstanceBaseTan = bi as BuffBaseTan.BuffInstanceBaseTan;
			if (buffInstanceBaseTan.TanReactionBroadcaster != null)
			{
				buffInstanceBaseTan.TanReactionBroadcaster.Dispose();
				buffInstanceBaseTan.TanReactionBroadcaster = null;
			}
			Sim actor = bm.Actor;
			// The skin is reset only while the actor's object still exists; the broadcaster is
			// disposed either way.
			if (Sims3.SimIFace.Objects.IsValid(actor.ObjectId))
			{
				bool isInstalled = GameUtils.IsInstalled(ProductVersion.EP8);
				SimTemperature.SetSkinColoration(actor, eSkinDiscolorations.None, isInstalled);
			}
			base.OnRemoval(bm, bi);
		}
		public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
		{
			// Refused when the Sim has any buff in kBuffsThatPreventAddition; with the default
			// empty list only the base check applies.
			return !bm.HasAnyElement(BuffTanTuning.kBuffsThatPreventAddition) && base.ShouldAdd(bm, axisEffected, moodValue);
		}
		public override BuffInstance CreateBuffInstance()
		{
			eSkinDiscolorations skinDiscolorationType = GetSkinDiscolorationType();
			return new BuffBaseTan.BuffInstanceBaseTan(this, BuffGuid, EffectValue, TimeoutSimMinutes, skinDiscolorationType);
		}
		public virtual eSkinDiscolorations GetSkinDiscolorationType()
		{
			return eSkinDiscolorations.None;
		}
		/// <summary>
		/// Called for each Sim the broadcaster reports. Sims holding any buff in
		/// kBuffsThatPreventReaction stay silent. Others play one reaction picked at random from
		/// kTanReactions toward the broadcasting Sim, so that list needs at least one entry.
		/// </summary>
		private void OnEnterBroadcastCallback(Sim s, ReactionBroadcaster rb)
		{
			if (!s.BuffManager.HasAnyElement(BuffTanTuning.kBuffsThatPreventReaction))
			{
				ReactionTypes reactionType = BuffTanTuning.kTanReactions[RandomUtil.GetInt(0, BuffTanTuning.kTanReactions.Length - 1)];
				s.PlayReaction(reactionType, rb.BroadcastingObject as GameObject, ReactionSpeed.NowOrLater);
			}
		}
	}
    /// <summary>
    /// Frostbite mark with its own tuning and the Frostbitten discoloration; all behavior comes
    /// from BuffBaseTan.
    /// </summary>
    public class BuffFrostbitten : BuffBaseTan
	{
		[Tunable]
		private static BuffBaseTan.Tuning kBuffTanTuning = new BuffBaseTan.Tuning();
		public override BuffBaseTan.Tuning BuffTanTuning
		{
			get
			{
				return BuffFrostbitten.kBuffTanTuning;
			}
		}
		public BuffFrostbitten(Buff.BuffData info) : base(info)
		{
		}
		public override eSkinDiscolorations GetSkinDiscolorationType()
		{
			return eSkinDiscolorations.Frostbitten;
		}
	}
	/// <summary>
	/// Sunburn mark, set up the same way with the Sunburnt discoloration.
	/// </summary>
	public class BuffSunburnt : BuffBaseTan
	{
		[Tunable]
		private static BuffBaseTan.Tuning kBuffTanTuning = new BuffBaseTan.Tuning();
		public override BuffBaseTan.Tuning BuffTanTuning
		{
			get
			{
				return BuffSunburnt.kBuffTanTuning;
			}
		}
		public BuffSunburnt(Buff.BuffData info) : base(info)
		{
		}
		public override eSkinDiscolorations GetSkinDiscolorationType()
		{
			return eSkinDiscolorations.Sunburnt;
		}
	}
	public class BuffSuntan : BuffBaseTan
	{
		public class BuffInstanceSuntan : BuffBaseTan.BuffInstanceBaseTan
		{
			/// <summary>
			/// Starts invalid and is set to the current time in BuffSuntan.OnAddition; the Bronzed
			/// check measures from it.
			/// </summary>
			public DateAndTime TimeAcquired = DateAndTime.Invalid;
			public bool BronzedEventSent;
			private SimDescription mTargetSim;

			public BuffInstanceSuntan()
			{
			}
			public BuffInstanceSuntan(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount, eSkinDiscolorations skinDiscoloration) : base(buff, buffGuid, effectValue, timeoutCount, skinDiscoloration)
			{
			}
			/// <summary>
			/// On each timeout update, checks whether the tan has lasted kDaysForBronzed days. The
			/// first time it has, kBronzed is sent for the Sim's created Sim, and BronzedEventSent
			/// stops repeats. With the default of 3, the event fires on the first update at or
			/// after three days.
			/// </summary>
			public override void OnTimeOutUpdated()
			{
				if (!BronzedEventSent && SimClock.ElapsedTime(TimeUnit.Days, TimeAcquired) >= BuffSuntan.kDaysForBronzed)
				{
					EventTracker.SendEvent(EventTypeId.kBronzed, TargetSim.CreatedSim);
					BronzedEventSent = true;
				}
				base.OnTimeOutUpdated();
			}
			public override BuffInstance Clone()
			{
				eSkinDiscolorations skinDiscolorationType = (mBuff as BuffBaseTan).GetSkinDiscolorationType();
				return new BuffSuntan.BuffInstanceSuntan(mBuff, mBuffGuid, mEffectValue, mTimeoutCount, skinDiscolorationType);
			}
			public override void SetTargetSim(SimDescription targetSim)
			{
				mTargetSim = targetSim;
			}
			public override SimDescription TargetSim
			{
				get
				{
					return mTargetSim;
				}
			}
		}
		[Tunable]
		private static BuffBaseTan.Tuning kBuffTanTuning = new BuffBaseTan.Tuning();
		[Tunable, TunableComment("Days required for 'Bronzed!' achievement.")]
		private static int kDaysForBronzed = 3;
		public override BuffBaseTan.Tuning BuffTanTuning
		{
			get
			{
				return BuffSuntan.kBuffTanTuning;
			}
		}
		public BuffSuntan(Buff.BuffData info) : base(info)
		{
		}
		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			BuffSuntan.BuffInstanceSuntan buffInstanceSuntan = bi as BuffSuntan.BuffInstanceSuntan;
			// Every addition, travel re-addition included, restarts the Bronzed clock.
			buffInstanceSuntan.TimeAcquired = SimClock.CurrentTime();
			base.OnAddition(bm, bi, travelReaddition);
		}
		public override eSkinDiscolorations GetSkinDiscolorationType()
		{
			return eSkinDiscolorations.Suntanned;
		}
		/// <summary>
		/// Overrides the base factory so the instance carries the fields used for the Bronzed
		/// check.
		/// </summary>
		public override BuffInstance CreateBuffInstance()
		{
			eSkinDiscolorations skinDiscolorationType = GetSkinDiscolorationType();
			return new BuffSuntan.BuffInstanceSuntan(this, BuffGuid, EffectValue, TimeoutSimMinutes, skinDiscolorationType);
		}
	}
}
