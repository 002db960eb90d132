/*
 * Temperature buff base with two jobs. With Seasons enabled, it refuses buffs that are blocked for
 * Sims with the heat- or cold-immunity trait. It also triggers the temperature tutorial lesson
 * when a selectable Sim gets one of these buffs. BuffFrostyFace lowers the temperature motive by a
 * fixed amount on addition and raises it back on removal.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Tutorial;
using Sims3.SimIFace;
using System;

namespace Sims3.Gameplay.ActorSystems
{
	public class SharedTemperatureBuffs : Buff
	{
		public SharedTemperatureBuffs(Buff.BuffData info) : base(info)
		{
		}
		public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
		{
			if (Seasons.SeasonsManager.Enabled)
			{
				TraitManager traitManager = bm.Actor.TraitManager;
				// The buff's own id is looked up in SimTemperature's per-trait block lists;
				// IndexOf returns -1 when the id is absent.
				if (traitManager.HasElement(TraitNames.ImmuneToHeat) && Array.IndexOf<BuffNames>(SimTemperature.kImmuneToHeatTraitPreventsBuffs, this.BuffGuid) >= 0)
				{
					return false;
				}
				if (traitManager.HasElement(TraitNames.ImmuneToCold) && Array.IndexOf<BuffNames>(SimTemperature.kImmuneToColdTraitPreventsBuffs, this.BuffGuid) >= 0)
				{
					return false;
				}
			}
			return base.ShouldAdd(bm, axisEffected, moodValue);
		}
		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			base.OnAddition(bm, bi, travelReaddition);
			Sim actor = bm.Actor;
			if (actor != null && actor.IsSelectable)
			{
				Lessons instance = Lessons.SimTemperature;
				Tutorialette.TriggerLesson(instance, actor);
			}
		}
	}
	public class BuffFrostyFace : SharedTemperatureBuffs
	{
		public BuffFrostyFace(Buff.BuffData info) : base(info)
		{
		}
		/// <summary>
		/// Does not call the base hook, so no lesson is triggered. OnRemoval applies the opposite
		/// change, restoring the motive by the same amount.
		/// </summary>
		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			bm.Actor.Motives.ChangeValue(Autonomy.CommodityKind.Temperature, -SimTemperature.kTemperatureDeltaFrostyFace);
		}
		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			bm.Actor.Motives.ChangeValue(Autonomy.CommodityKind.Temperature, SimTemperature.kTemperatureDeltaFrostyFace);
		}
	}
}
