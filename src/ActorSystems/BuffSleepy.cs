/*
 * Sleepy buff with extra handling for vampires and toddlers. ShouldAdd refuses the buff while an
 * Exhausted buff is present or the Sim has buffs that prevent sleepiness. On addition it schedules
 * the lowest distress idle and looks for an evil Sim to laugh. For young adult or older vampires
 * it relabels the instance as Slow and lowers skill gain in five categories. For a toddler or
 * younger in a crib it queues sleep. OnRemoval undoes the skill change when the instance carries
 * the Slow name.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.EventSystem;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffSleepy : Buff
	{
		/// <summary>
		/// Each modifier is applied with 1 subtracted, so these five values are not used as they
		/// stand.
		/// </summary>
		[TunableComment("The vampire skill gain modifier for artistic skills."), Tunable]
		public static float kSkillGainModifierArtistic = -2f;
		[TunableComment("The vampire skill gain modifier for creative skills."), Tunable]
		public static float kSkillGainModifierCreative = -2f;
		[TunableComment("The vampire skill gain modifier for mental skills."), Tunable]
		public static float kSkillGainModifierMental = -2f;
		[TunableComment("The vampire skill gain modifier for musical skills."), Tunable]
		public static float kSkillGainModifierMusical = -2f;
		[TunableComment("The vampire skill gain modifier for physical skills."), Tunable]
		public static float kSkillGainModifierPhysical = -2f;
		/// <summary>
		/// Localization keys; OnRemoval compares the instance name against this one to decide
		/// whether modifiers were added.
		/// </summary>
		public const string kSlowBuffName = "Gameplay/ActorSystems/OccultVampire/Buffs:Slow";
		public const string kSlowBuffDescription = "Gameplay/ActorSystems/OccultVampire/Buffs:SlowDescription";

		public BuffSleepy(BuffData info) : base(info)
		{
		}

		public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
		{
			if (!base.ShouldAdd(bm, axisEffected, moodValue))
			{
				return false;
			}
			// Sleepy is refused while either Exhausted variant is present.
			if (bm.HasAnyElement(new BuffNames[]
			{
				BuffNames.Exhausted,
				BuffNames.ExhaustedPet
			}) || bm.Actor.HasBuffsToPreventSleepiness())
			{
				return false;
			}
			return true;
		}

		public override BuffInstance CreateBuffInstance()
		{
			return new BuffInstanceBuffSleepy(this, base.BuffGuid, this.EffectValue, base.TimeoutSimMinutes);
		}

		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			Sim actor = bm.Actor;
			actor.IdleManager.ScheduleIdle(bi.GetDistressIdlePriority(), bi);
			TraitFunctions.SearchForEvilSimToTriggerLaugh(bm.Actor);
			// Only this instance's name, description and icon change; the base name is not
			// touched.
			if (actor.SimDescription.IsVampire && actor.SimDescription.YoungAdultOrAbove)
			{
				bi.mBuffName = kSlowBuffName;
				bi.mDescription = kSlowBuffDescription;
				bi.mThumbKey = ResourceKey.CreatePNGKey("moodlet_slow", 0u);
				// Example: with the default tuning of -2, each category's gain modifier changes by
				// -3; OnRemoval subtracts the same -3 to restore it.
				actor.SkillManager.AddToCategoryGainModifier(SkillCategory.Artistic, kSkillGainModifierArtistic - 1f);
				actor.SkillManager.AddToCategoryGainModifier(SkillCategory.Creative, kSkillGainModifierCreative - 1f);
				actor.SkillManager.AddToCategoryGainModifier(SkillCategory.Mental, kSkillGainModifierMental - 1f);
				actor.SkillManager.AddToCategoryGainModifier(SkillCategory.Musical, kSkillGainModifierMusical - 1f);
				actor.SkillManager.AddToCategoryGainModifier(SkillCategory.Physical, kSkillGainModifierPhysical - 1f);
			}
			// All three must hold: toddler or younger, no Sleep already queued, and a posture
			// satisfying InCrib; the queued-Sleep check keeps a second one from being added.
			if (actor.SimDescription.ToddlerOrBelow && !actor.InteractionQueue.HasInteractionOfType(Sleep.Singleton) && actor.Posture.Satisfies(CommodityKind.InCrib, null))
			{
				InteractionInstance interaction = Sleep.Singleton.CreateInstance(actor, actor, new InteractionPriority(InteractionPriorityLevel.Zero), false, false);
				actor.InteractionQueue.Add(interaction);
			}
		}

		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			// Subtracts only when OnAddition added the modifiers, which it marks by setting the
			// Slow name on the instance.
			if (bi.mBuffName == kSlowBuffName)
			{
				SkillManager skillManager = bm.Actor.SkillManager;
				// These values must match the ones added in OnAddition so the modifiers cancel
				// out.
				skillManager.SubtractFromCategoryGainModifier(SkillCategory.Artistic, kSkillGainModifierArtistic - 1f);
				skillManager.SubtractFromCategoryGainModifier(SkillCategory.Creative, kSkillGainModifierCreative - 1f);
				skillManager.SubtractFromCategoryGainModifier(SkillCategory.Mental, kSkillGainModifierMental - 1f);
				skillManager.SubtractFromCategoryGainModifier(SkillCategory.Musical, kSkillGainModifierMusical - 1f);
				skillManager.SubtractFromCategoryGainModifier(SkillCategory.Physical, kSkillGainModifierPhysical - 1f);
			}
			// The base removal runs for every instance, whether Slow or not.
			base.OnRemoval(bm, bi);
		}

		public override IdleAnimationPriority GetDistressIdlePriority(float timeoutCount)
		{
			// Lowest distress priority, fixed whatever the remaining timeout.
			return IdleAnimationPriority.LowestDistressPriority;
		}

		public class BuffInstanceBuffSleepy : BuffInstance
		{
			public BuffInstanceBuffSleepy()
			{
			}

			public BuffInstanceBuffSleepy(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount)
			{
			}

			public override BuffInstance Clone()
			{
				// Does not copy mTargetSim, so the clone shows the base name and description until
				// SetTargetSim is called.
				return new BuffInstanceBuffSleepy(this.mBuff, this.mBuffGuid, this.mEffectValue, this.mTimeoutCount);
			}

			/// <summary>
			/// Set only through SetTargetSim; while it is null, the base name and description are
			/// returned.
			/// </summary>
			private SimDescription mTargetSim;

			public override void SetTargetSim(SimDescription targetSim)
			{
				mTargetSim = targetSim;
			}

			public override SimDescription TargetSim
			{
				get { return mTargetSim; }
			}

			/// <summary>
			/// Picks the Slow name from the target Sim's vampire state and age, independent of the
			/// mBuffName that OnAddition sets.
			/// </summary>
			public override string BuffName
			{
				get
				{
					if (TargetSim != null && TargetSim.IsVampire && TargetSim.YoungAdultOrAbove)
					{
						return BuffSleepy.kSlowBuffName;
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
						return BuffSleepy.kSlowBuffDescription;
					}
					else
					{
						return base.Description;
					}
				}
			}
		}
	}
}
