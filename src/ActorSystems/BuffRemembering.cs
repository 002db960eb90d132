/*
 * Defines a buff whose instances record a videographer's SimDescription and return it as the
 * target sim. The videographer is assigned with SetVideographer after CreateBuffInstance.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects.Miscellaneous;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffRemembering : Buff
	{
		public class BuffInstanceRemembering : BuffInstance
		{
			/// <summary>
			/// Null until SetVideographer runs, in which case TargetSim is null too.
			/// </summary>
			private SimDescription mVideographerDesc;
			public BuffInstanceRemembering()
			{
			}
			public BuffInstanceRemembering(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
				: base(buff, buffGuid, effectValue, timeoutCount)
			{
			}
			public override SimDescription TargetSim
			{
				get
				{
					return mVideographerDesc;
				}
			}
			public override BuffInstance Clone()
			{
				// Without this initializer the clone would lose its videographer.
				return new BuffInstanceRemembering(mBuff, mBuffGuid, mEffectValue, mTimeoutCount)
				{
					mVideographerDesc = mVideographerDesc
				};
			}
			public void SetVideographer(Sim videographer)
			{
				// The videographer must be non-null, since its SimDescription is read directly.
				mVideographerDesc = videographer.SimDescription;
			}
		}
		public BuffRemembering(Buff.BuffData info) : base(info)
		{
		}
		public override BuffInstance CreateBuffInstance()
		{
			return new BuffInstanceRemembering(this, base.BuffGuid, base.EffectValue, base.TimeoutSimMinutes);
		}
	}
}
