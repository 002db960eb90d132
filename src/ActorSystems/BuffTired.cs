/*
 * Controls when the Tired buff is added and how it appears. ShouldAdd refuses it while an
 * Exhausted or ExhaustedPet buff is present or while other buffs prevent sleepiness. Every
 * instance is a BuffInstanceBuffTired, which shows the Lethargic name and description when its
 * target Sim is a vampire aged young adult or older. OnAddition also writes those strings and a
 * lethargic thumbnail into the instance for such actors, then schedules a distress idle and, for
 * non-pets, starts energy-warning crying. OnRemoval stops that crying before running the base
 * removal.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Locations;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.TuningValues;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.BuildBuy;
using Sims3.Metadata;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Objects;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.ActorSystems;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffTired : global::Sims3.Gameplay.ActorSystems.Buff
	{
		public class BuffInstanceBuffTired : global::Sims3.Gameplay.ActorSystems.BuffInstance
		{
			/// <summary>
			/// Held by reference from SetTargetSim. BuffName and Description switch on it, so until
			/// it is set both fall back to the base text.
			/// </summary>
			SimDescription mTargetSim;

			public BuffInstanceBuffTired()
			{
			}

			public BuffInstanceBuffTired(global::Sims3.Gameplay.ActorSystems.Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount)
			{
			}

			public override global::Sims3.Gameplay.ActorSystems.BuffInstance Clone()
			{
				BuffInstanceBuffTired instance = new BuffInstanceBuffTired(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
				return instance;
			}

			public override void SetTargetSim(SimDescription targetSim)
			{
				mTargetSim = targetSim;
			}

			public override SimDescription TargetSim
			{
				get { return mTargetSim; }
			}

			public override string BuffName
			{
				get
				{
					// All three conditions must hold; a vampire child or a missing target keeps
					// the base name.
					if (TargetSim != null && TargetSim.IsVampire && TargetSim.YoungAdultOrAbove)
					{
						return kLethargicBuffName;
					}
					else
					{
						return base.BuffName;
					}
				}
			}

			public override string Description
			{
				get
				{
					if (TargetSim != null && TargetSim.IsVampire && TargetSim.YoungAdultOrAbove)
					{
						return kLethargicBuffDescription;
					}
					else
					{
						return base.Description;
					}
				}
			}
		}

		/// <summary>
		/// Keys that replace the normal name and description for adult vampires, both in the
		/// instance overrides and in OnAddition.
		/// </summary>
		public const string kLethargicBuffName = "Gameplay/ActorSystems/OccultVampire/Buffs:Lethargic";
		public const string kLethargicBuffDescription = "Gameplay/ActorSystems/OccultVampire/Buffs:LethargicDescription";

		public BuffTired(global::Sims3.Gameplay.ActorSystems.Buff.BuffData info) : base(info)
		{
		}

		// Methods

		public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
		{
			// Base checks run first, so any base refusal wins before the exhaustion checks.
			if (!base.ShouldAdd(bm, axisEffected, moodValue))
			{
				return false;
			}

			// if the buff manager already exhausted or exhausted pet or being disabled b/c of some other buffs,
			if (bm.HasAnyElement(BuffNames.Exhausted, BuffNames.ExhaustedPet) || bm.Actor.HasBuffsToPreventSleepiness())
			{
				return false;
			}

			return true;
		}

		public override BuffInstance CreateBuffInstance()
		{
			return new BuffInstanceBuffTired(this, BuffGuid, EffectValue, TimeoutSimMinutes);
		}

		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			Sim actor = bm.Actor;

			// Checks the actor at addition time and writes the fields straight into the instance,
			// including the thumbnail, which the BuffName and Description overrides do not touch.
			if (actor.SimDescription.IsVampire && actor.SimDescription.YoungAdultOrAbove)
			{
				bi.mBuffName = kLethargicBuffName;
				bi.mDescription = kLethargicBuffDescription;
				bi.mThumbKey = ResourceKey.CreatePNGKey("moodlet_lethargic", 0u);
			}

			// This class's GetDistressIdlePriority override returns DistressMedium whatever the
			// timeout.
			actor.IdleManager.ScheduleIdle(bi.GetDistressIdlePriority(), bi);

			// Pets are skipped here and in OnRemoval, so every StartCrying is paired with a
			// StopCrying.
			if (!actor.IsPet)
			{
				actor.IdleManager.StartCrying(IdleManager.CryingReasons.EnergyWarning);
			}
		}

		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			if (!bm.Actor.IsPet)
			{
				bm.Actor.IdleManager.StopCrying(IdleManager.CryingReasons.EnergyWarning);
			}

			base.OnRemoval(bm, bi);
		}

		/// <summary>
		/// timeoutCount is ignored; the priority stays DistressMedium for the buff's whole
		/// duration.
		/// </summary>
		public override IdleAnimationPriority GetDistressIdlePriority(float timeoutCount)
		{
			return IdleAnimationPriority.DistressMedium;
		}
	}
}
