/*
 * Defines the turbo sleep buff with a custom instance that can carry potion-specific name and
 * description keys, and plays a wear-off visual when an instance that came from a chemistry potion
 * is removed.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffTurboSleep : Buff
	{
		public class BuffInstanceTurboSleep : BuffInstance
		{
			public BuffInstanceTurboSleep()
			{
			}
			public BuffInstanceTurboSleep(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
				: base(buff, buffGuid, effectValue, timeoutCount)
			{
			}
			public override BuffInstance Clone()
			{
				return new BuffInstanceTurboSleep(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
			}
			/// <summary>
			/// Read from the instance, so each instance can show its own text once SetBuffType has
			/// set it.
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
			/// Only true changes the strings; false keeps whatever the instance already has.
			/// </summary>
			public void SetBuffType(bool isFromPotion)
			{
				if (isFromPotion)
				{
					mBuffName = "Gameplay/Excel/buffs/BuffList:TurboSleepPotion";
					mDescription = "Gameplay/Excel/buffs/BuffList:TurboSleepPotionDescription";
				}
			}
		}
		public BuffTurboSleep(Buff.BuffData info) : base(info)
		{
		}
		public override BuffInstance CreateBuffInstance()
		{
			return new BuffInstanceTurboSleep(this, base.BuffGuid, base.EffectValue, base.TimeoutSimMinutes);
		}
		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
            // Instances from any other origin are removed with no visual.
            if (bi.BuffOrigin == Origin.FromChemistryPotion)
            {
                Sim sim = bm.Actor;

                // Children get the child variant of the wear-off effect; every other age uses the
                // standard one.
                string EffectString = sim.SimDescription.Age == CASAgeGenderFlags.Child ? "ep4PotionWearOffChild" : "ep4PotionWearOff";
                VisualEffect visualEffect = VisualEffect.Create(EffectString);
                visualEffect.ParentTo(sim, Sim.FXJoints.Spine0);
                visualEffect.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);
            }
        }
	}
}
