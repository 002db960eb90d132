/*
 * Extends the went-to-location buff for adventurous sims and lets each instance show a name for
 * its destination. CreateBuffInstance makes the custom instance, whose world setter picks the
 * display key and whose Clone applies it again.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffWentToLocation : Buff
	{
		public const string kWentToEgypt = "Gameplay/Excel/buffs/BuffList:WentToEgypt";
		public const string kWentToChina = "Gameplay/Excel/buffs/BuffList:WentToChina";
		public const string kWentToFrance = "Gameplay/Excel/buffs/BuffList:WentToFrance";
		public BuffWentToLocation(Buff.BuffData info) : base(info)
		{
		}
		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			if (bm.Actor.TraitManager.HasElement(TraitNames.Adventurous))
			{
				// The remaining timeout is scaled in place before the base addition runs; a
				// multiplier of 1.5 would turn 480 minutes into 720.
				bi.mTimeoutCount *= TuningValues.TraitTuning.AdventurousWentToLocationLengthMultiplier;
			}
			base.OnAddition(bm, bi, travelReaddition);
		}
		public override BuffInstance CreateBuffInstance()
		{
			return new BuffWentToLocation.BuffInstanceWentToLocation(this, this.BuffGuid, this.EffectValue, this.TimeoutSimMinutes);
		}
		public class BuffInstanceWentToLocation : BuffInstance
		{
			/// <summary>
			/// Undefined until SetVacationWorldName is called, and the name key keeps its default
			/// until then.
			/// </summary>
			private WorldName VacationWorld = WorldName.Undefined;
			public BuffInstanceWentToLocation()
			{
			}
			public BuffInstanceWentToLocation(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount)
			{
			}
			public override BuffInstance Clone()
			{
				BuffWentToLocation.BuffInstanceWentToLocation copy = new BuffWentToLocation.BuffInstanceWentToLocation(this.mBuff, this.mBuffGuid, this.mEffectValue, this.mTimeoutCount);
				// Going through the setter instead of copying the field also copies the
				// destination name onto the clone.
				copy.SetVacationWorldName(this.VacationWorld);
				return copy;
			}
			public void SetVacationWorldName(WorldName worldName)
			{
				this.VacationWorld = worldName;
				// Only Egypt, China and France change mBuffName; any other world, Undefined
				// included, keeps the current name.
				switch (this.VacationWorld)
				{
					case WorldName.Egypt:
						this.mBuffName = "Gameplay/Excel/buffs/BuffList:WentToEgypt";
						break;
					case WorldName.China:
						this.mBuffName = "Gameplay/Excel/buffs/BuffList:WentToChina";
						break;
					case WorldName.France:
						this.mBuffName = "Gameplay/Excel/buffs/BuffList:WentToFrance";
						break;
				}
			}
		}
	}
}
