/*
 * Defines a buff whose instances can switch to potion-specific name and description strings, and
 * that plays a wear-off effect when an instance from a chemistry potion is removed.
 * CreateBuffInstance builds the custom instance, a caller then uses SetBuffType to choose the
 * text, and OnRemoval handles the visual.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffBrightenedDay : Buff
	{
		public class BuffInstanceBrightenedDay : BuffInstance
		{
			public BuffInstanceBrightenedDay()
			{
			}
			public BuffInstanceBrightenedDay(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
				: base(buff, buffGuid, effectValue, timeoutCount)
			{
			}
			public override BuffInstance Clone()
			{
				return new BuffInstanceBrightenedDay(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
			}
			/// <summary>
			/// Returns the per-instance field rather than shared buff data, so text set by
			/// SetBuffType shows for this instance only.
			/// </summary>
			public override string BuffName
			{
				get
				{
					return mBuffName;
				}
			}
			public override string Description
			{
				get
				{
					return mDescription;
				}
			}
			/// <summary>
			/// Passing false leaves the name and description as they are.
			/// </summary>
			public void SetBuffType(bool isFromPotion)
			{
				if (isFromPotion)
				{
					mBuffName = "Gameplay/Excel/buffs/BuffList:BrightenedDayPotion";
					mDescription = "Gameplay/Excel/buffs/BuffList:BrightenedDayPotionDescription";
				}
			}
		}
		public BuffBrightenedDay(Buff.BuffData info) : base(info)
		{
		}
		public override BuffInstance CreateBuffInstance()
		{
			return new BuffInstanceBrightenedDay(this, base.BuffGuid, base.EffectValue, base.TimeoutSimMinutes);
		}
		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
            // Only instances whose origin is a chemistry potion get the wear-off effect; other
            // origins end with no visual.
            if (bi.BuffOrigin == Origin.FromChemistryPotion)
            {
                Sim sim = bm.Actor;

                // Child sims use a separate effect name; every other age uses the standard one.
                string EffectString = sim.SimDescription.Age == CASAgeGenderFlags.Child ? "ep4PotionWearOffChild" : "ep4PotionWearOff";
                VisualEffect visualEffect = VisualEffect.Create(EffectString);
                visualEffect.ParentTo(sim, Sim.FXJoints.Spine0);
                visualEffect.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);
            }
        }
	}
}
