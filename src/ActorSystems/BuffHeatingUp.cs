/*
 * Models a vampire overheating in the sun. OnAddition attaches a sunburn smoke effect and a
 * reaction broadcaster to the Sim's buff instance, shows a notification and sends non-selectable
 * Sims home. The instance subclass owns those two objects and releases them in Dispose, which
 * OnRemoval calls. On timeout the buff adds KnockedOut and TooMuchSun, and GetDelayTimer swaps in
 * a separate delay when seasons are enabled and the weather is not sunny.
 */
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
	public class BuffHeatingUp : Buff
	{
		/// <summary>
		/// Per-Sim instance that holds the effect and broadcaster created in OnAddition, so each
		/// Sim's objects are released with that Sim's own instance.
		/// </summary>
		public class BuffInstanceHeatingUp : BuffInstance
		{
			public ReactionBroadcaster mHeatingUpBroadcaster;
			public VisualEffect mSmokeEffect;

			public BuffInstanceHeatingUp()
				: base()
			{
			}

			public BuffInstanceHeatingUp(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
				: base(buff, buffGuid, effectValue, timeoutCount)
			{
			}

			public override BuffInstance Clone()
			{
				// The copy carries only the base fields. The broadcaster and smoke effect are not
				// passed on, so a clone starts with both null.
				return new BuffHeatingUp.BuffInstanceHeatingUp(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
			}

			public override void Dispose(BuffManager bm)
			{
				// Each field is nulled after release, so a second Dispose call skips work already
				// done. The effect is stopped before it is disposed.
				if (mHeatingUpBroadcaster != null) 
				{
					mHeatingUpBroadcaster.Dispose();
					mHeatingUpBroadcaster = null;
				}

				if (mSmokeEffect != null)
				{
					mSmokeEffect.Stop();
					mSmokeEffect.Dispose();
					mSmokeEffect = null;
				}
				base.Dispose(bm);
			}
		}
		
		[Tunable, TunableComment("Reaction Broadcaster turning for a vampire who has the Heating Up buff.")]
		private static ReactionBroadcasterParams kReactionParamsHeatingUp = new ReactionBroadcasterParams();

		[TunableComment("Reactions a Sim might play when reacting to a vampire with the Heating Up buff."), Tunable]
		private static ReactionTypes[] kHeatingUpReactions = new ReactionTypes[] { ReactionTypes.Boo, ReactionTypes.LaughAt, ReactionTypes.PointLaugh, ReactionTypes.ThrowUp };

		public BuffHeatingUp(BuffData info) : base(info)
		{
		}

		public override BuffInstance CreateBuffInstance()
		{
			return new BuffHeatingUp.BuffInstanceHeatingUp(this, BuffGuid, EffectValue, TimeoutSimMinutes);
		}

		public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
		{
			// Refused if the Sim already has HeatingUp, TooMuchSun or Sparkly, is a teen or
			// younger, or has SuperVampire or ImmuneToHeat. Only when none of these apply does the
			// base check decide.
			if (!bm.HasAnyElement(new BuffNames[]
			    {
				    BuffNames.HeatingUp,
				    BuffNames.TooMuchSun,
				    BuffNames.Sparkly
			    }) && !bm.Actor.SimDescription.TeenOrBelow && !bm.Actor.TraitManager.HasAnyElement(new TraitNames[]
			    {
				    TraitNames.SuperVampire,
				    TraitNames.ImmuneToHeat
			    }))
			{
				return base.ShouldAdd(bm, axisEffected, moodValue);
			}
			return false;
		}

		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			Sim actor = bm.Actor;
			// The cast relies on CreateBuffInstance having produced a BuffInstanceHeatingUp. Any
			// other instance type would leave this null, and the next line would throw.
			BuffInstanceHeatingUp buffInstanceHeatchy = bi as BuffInstanceHeatingUp;
			buffInstanceHeatchy.mSmokeEffect = VisualEffect.Create("ep3VampireSunburn");
			buffInstanceHeatchy.mSmokeEffect.ParentTo(actor, Sim.FXJoints.Spine2);
			buffInstanceHeatchy.mSmokeEffect.Start();
			buffInstanceHeatchy.mHeatingUpBroadcaster = new ReactionBroadcaster(actor, kReactionParamsHeatingUp, OnEnterBroadcastCallback);
			actor.ShowTNSIfSelectable(Localization.LocalizeString(actor.IsFemale, "Gameplay/ActorSystems/OccultVampire:HeatingUpTNS", new object[]
			{
			    actor
			}), StyledNotification.NotificationStyle.kSystemMessage, ObjectGuid.InvalidObjectGuid, actor.ObjectId);
			// Only Sims the player cannot select are sent home, with high priority.
			if (!actor.IsSelectable)
			{
				Sim.MakeSimGoHome(actor, false, new InteractionPriority(InteractionPriorityLevel.High));
			}
			base.OnAddition(bm, bi, travelReaddition);
		}
		
		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			bi.Dispose(bm);
		}

		public override void OnTimeout(BuffManager bm, BuffInstance bi, OnTimeoutReasons reason)
		{
			// Timing out escalates the state. The Sim is knocked out and moves on to the
			// TooMuchSun buff, and both are tagged as coming from prolonged sun exposure.
			bm.AddElement(BuffNames.KnockedOut, Origin.FromProlongedSunExposure);
			bm.AddElement(BuffNames.TooMuchSun, Origin.FromProlongedSunExposure);
			base.OnTimeout(bm, bi, reason);
		}

		public override float GetDelayTimer(BuffManager bm, BuffInstance bi, Origin origin)
		{
			bool isNonSunnyWeather = SeasonsManager.Enabled && SeasonsManager.CurrentWeather != Weather.Sunny;
			if (isNonSunnyWeather)
			{
				// This replaces the base delay only when seasons are enabled and the current
				// weather is anything other than Sunny.
				return SimTemperature.kVampireHeatingUpNonSunnyBuffDelayTimer;
			}
			return base.GetDelayTimer(bm, bi, origin);
		}

		private static void OnEnterBroadcastCallback(Sim s, ReactionBroadcaster rb)
		{
			// s is the Sim that entered the broadcaster's range. It plays the entry of
			// kHeatingUpReactions at an index from 0 to Length - 1.
			s.PlayReaction(kHeatingUpReactions[RandomUtil.GetInt(0, kHeatingUpReactions.Length - 1)], ReactionSpeed.Immediate);
		}
	}

}
