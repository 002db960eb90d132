/*
 * Defines a buff whose instances store the owner's SimDescription, set through SetOwner after
 * CreateBuffInstance, and expose it as the buff's target sim.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Rewards;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffImaginaryFriendIAmReal : Buff
	{
		public class BuffInstanceImaginaryFriendIAmReal : BuffInstance
		{
			/// <summary>
			/// Stays null until SetOwner is called; only the description is kept, not the Sim
			/// object.
			/// </summary>
			private SimDescription mOwnerSimDesc;
			public BuffInstanceImaginaryFriendIAmReal()
			{
			}
			public BuffInstanceImaginaryFriendIAmReal(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
				: base(buff, buffGuid, effectValue, timeoutCount)
			{
			}
			public override SimDescription TargetSim
			{
				get
				{
					return mOwnerSimDesc;
				}
			}
			public override BuffInstance Clone()
			{
				// The initializer carries the owner over, since the base constructor takes only
				// buff data.
				return new BuffInstanceImaginaryFriendIAmReal(mBuff, mBuffGuid, mEffectValue, mTimeoutCount)
				{
					mOwnerSimDesc = mOwnerSimDesc
				};
			}
			public void SetOwner(Sim owner)
			{
				mOwnerSimDesc = owner.SimDescription;
			}
		}
		public BuffImaginaryFriendIAmReal(Buff.BuffData info) : base(info)
		{
		}
		public override BuffInstance CreateBuffInstance()
		{
			return new BuffInstanceImaginaryFriendIAmReal(this, base.BuffGuid, base.EffectValue, base.TimeoutSimMinutes);
		}
	}
}
